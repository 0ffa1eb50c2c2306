/*
 * Loading the plugin, which LevelTest does once per run, binds the default settings and adds
 * Plugin.Guid postfixes to three Start methods. One frame then gives a truck's new charger the
 * game station's charge area.
 */
using EchoholdFixPlus;
using HarmonyLib;
using UnityEngine;
using Xunit;

public class PluginTests : LevelTest
{
    [Fact]
    public void LoadingBindsTheDefaultsAndPatchesTheThreeStarts()
    {
        Assert.True(Plugin.FixExtractionArea.Value);
        Assert.True(Plugin.FixDroneTargeting.Value);
        Assert.Equal(Plugin.UnstickMode.EchoholdOnly, Plugin.UnstickValuables.Value);
        Assert.True(Plugin.LayDownUnderLowCeiling.Value);
        Assert.Equal(0.3f, Plugin.LowCeilingGap.Value);
        foreach (var type in new[] { typeof(ExtractionPoint), typeof(StartRoom), typeof(ValuableObject) })
            Assert.Contains(Harmony.GetPatchInfo(AccessTools.Method(type, "Start")).Postfixes, p => p.owner == Plugin.Guid);

        // The prefab station with range 4 is the template; the truck's own charger starts at 1.
        Level.Station("Charging Station", null, prefab: true, range: 4f);
        var truck = Level.Make("Truck", Vector3.zero).AddComponent<StartRoom>();
        var charger = Level.Station("Charging Station New", truck.transform, prefab: false, range: 1f);
        EngineHost.Frame();

        Assert.Equal(Vector3.one * 4f, VanillaTemplates.FindChild(charger.transform, "Charge Area").localScale);
    }
}
