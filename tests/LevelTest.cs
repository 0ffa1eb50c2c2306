using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using EchoholdFixPlus;
using Photon.Pun;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The plugin and the engine stand-in hold static state, as in the game.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Loads the plugin once per run, as BepInEx does, and gives each test an Echohold level of its own,
/// destroyed after it with the settings it changed put back.
/// </summary>
public abstract class LevelTest : IDisposable
{
    private static readonly StringWriter Console = new();

    static LevelTest()
    {
        System.Console.SetOut(Console);
        Chainloader.LoadPlugins(typeof(Plugin).Assembly);
    }

    private readonly Object[] before = Resources.FindObjectsOfTypeAll<Object>();
    private Action restore = () => { };
    protected readonly LevelGenerator Generator = Level.Generator("Level - Echohold");

    protected LevelTest() => Console.GetStringBuilder().Clear();

    protected static string Log => Console.ToString();

    protected void Set<T>(ConfigEntry<T> entry, T value)
    {
        var old = entry.Value;
        restore += () => entry.Value = old;
        entry.Value = value;
    }

    public void Dispose()
    {
        restore();
        PhotonNetwork.InRoom = PhotonNetwork.IsMasterClient = false;
        foreach (var o in Resources.FindObjectsOfTypeAll<Object>().Except(before))
            Object.DestroyImmediate(o);
    }
}
