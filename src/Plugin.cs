/*
 * Binds the plugin's settings and applies its Harmony patches when BepInEx creates the plugin and
 * runs Awake; IsEchoholdLevel gives false when there is no LevelGenerator instance or its level
 * name is null, because the null-conditional result is compared with true.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace EchoholdFixPlus;

/// <summary>
/// The class BepInEx creates. It binds the settings the patches read and applies the patches.
/// </summary>
[BepInPlugin(Guid, "Echohold Fix Plus", "1.0.0")]
public class Plugin : BaseUnityPlugin
{
    /// <summary>
    /// The same string is the plugin's ID in the BepInPlugin attribute and the Harmony ID used in
    /// Awake.
    /// </summary>
    internal const string Guid = "EchoholdFixPlus";

    public enum UnstickMode { All, EchoholdOnly, Off }

    internal static ManualLogSource Log;
    internal static ConfigEntry<bool> FixExtractionArea;
    internal static ConfigEntry<bool> FixDroneTargeting;
    internal static ConfigEntry<UnstickMode> UnstickValuables;
    internal static ConfigEntry<bool> LayDownUnderLowCeiling;
    internal static ConfigEntry<float> LowCeilingGap;

    private void Awake()
    {
        // Log and all five settings are assigned before PatchAll, so any patched method, which
        // runs through its patch only after that call, finds them set.
        Log = Logger;
        FixExtractionArea = Config.Bind("Extraction", nameof(FixExtractionArea), true,
            "Give Echohold's extraction points the area of the game's own.");
        FixDroneTargeting = Config.Bind("Valuables", nameof(FixDroneTargeting), true,
            "Move Echohold valuables' solid Default-layer colliders to the PhysGrabObject layer so drones can target them.");
        UnstickValuables = Config.Bind("Valuables", nameof(UnstickValuables), UnstickMode.EchoholdOnly,
            "Which valuables are moved out of walls and floors once the level is generated: All, EchoholdOnly or Off.");
        LayDownUnderLowCeiling = Config.Bind("Valuables", nameof(LayDownUnderLowCeiling), true,
            "On Echohold, lay valuables at least 1.2 m tall on their side when their top is close to the ceiling.");
        LowCeilingGap = Config.Bind("Valuables", nameof(LowCeilingGap), 0.3f,
            "Metres between a tall valuable's top and the ceiling under which it is laid down.");

        // PatchAll applies every Harmony patch class found in this plugin's own assembly.
        new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);
        Log.LogInfo("Echohold Fix Plus loaded");
    }

    // Told by the name of the level being played, which holds "Echohold" in any case.
    internal static bool IsEchoholdLevel() =>
        LevelGenerator.Instance != null &&
        LevelGenerator.Instance.levelName?.Contains("Echohold", System.StringComparison.OrdinalIgnoreCase) == true;
}
