// The hosts' part: BepInEx loads the plugin, the game builds a small Echohold level and runs it, and
// the plugin's log (on the console) tells what it mended.
using System;
using System.Reflection;
using BepInEx.Bootstrap;
using UnityEngine;

Chainloader.LoadPlugins(Assembly.Load("EchoholdFixPlus"));

// The game's own prefabs, loaded but outside the running level.
Level.Point("Extraction Point", "Game", prefab: true, areaSize: 3f);
Level.Station("Charging Station", null, prefab: true, range: 4f);

// The Echohold level, with the faults the plugin mends.
var generator = Level.Generator("Level - Echohold");
var point = Level.Point("Extraction Point EH", "Echohold", prefab: false, areaSize: 1f);
point.localizedFocusFindNext = null;
var truck = Level.Make("Truck", new Vector3(-6f, 0f, 0f)).AddComponent<StartRoom>();
var charger = Level.Station("Charging Station New", truck.transform, prefab: false, range: 1f);
Level.Box("Floor", new Vector3(0f, -0.5f, 0f), new Vector3(20f, 1f, 20f));
Level.Box("Wall", new Vector3(2.5f, 1.5f, 0f), new Vector3(1f, 3f, 6f));
Level.Box("Low Ceiling", new Vector3(-2f, 1.8f, 4f), new Vector3(4f, 0.4f, 4f));
var cube = new Vector3(0.4f, 0.4f, 0.4f);
var valuables = new[]
{
    Level.Valuable("Valuable Ruby (EH)(Clone)", new Vector3(0f, -0.15f, 0f), cube), // sunk into the floor
    Level.Valuable("Valuable Ruby (EH)(Clone)", new Vector3(0f, 0f, -2f), cube), // a free copy
    Level.Valuable("Valuable Nice Artifact EH", new Vector3(2.05f, 0f, -1f), cube), // pushed into the wall
    Level.Valuable("Valuable Statue EH", new Vector3(-2f, 0f, 4f), new Vector3(0.5f, 1.5f, 0.5f)), // under the low ceiling
    Level.Valuable("Valuable Vase", new Vector3(-3f, -0.2f, -2f), cube), // the game's own, left alone by EchoholdOnly
};

Level.Run(generator);

Transform Child(Component c, string name) => Array.Find(c.GetComponentsInChildren<Transform>(true), t => t.name == name);
Console.WriteLine();
Console.WriteLine($"Extraction point: tube screen \"{point.tubeScreenText.text}\", haul goal font {point.haulGoalScreen.font.name}, " +
                  $"area {Child(point, "Extraction Area").localScale}");
Console.WriteLine($"Truck charger: charge area {Child(charger, "Charge Area").localScale}");
foreach (var v in valuables)
    Console.WriteLine($"{v.name}: at {v.transform.position}, upright {v.transform.rotation == Quaternion.identity}, " +
                      $"collider layer {v.GetComponentsInChildren<Collider>()[0].gameObject.layer}");
