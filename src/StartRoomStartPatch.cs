/*
 * Runs after StartRoom.Start on Echohold levels and gives each truck charging station's "Charge
 * Area" child the local scale, position and rotation of the vanilla template. Without a template
 * it only logs a warning, and any exception is caught and logged.
 */
using HarmonyLib;
using UnityEngine;

namespace EchoholdFixPlus;

[HarmonyPatch(typeof(StartRoom), "Start")]
internal static class StartRoomStartPatch
{
    [HarmonyPostfix, HarmonyPriority(Priority.Last)]
    private static void Postfix(StartRoom __instance)
    {
        if (__instance == null || !Plugin.IsEchoholdLevel())
            return;

        try
        {
            var template = VanillaTemplates.ChargeArea;
            if (template == null)
            {
                Plugin.Log.LogWarning("No vanilla charge area found; truck charger range is not fixed.");
                return;
            }

            // Inactive children are searched as well.
            foreach (var cs in __instance.GetComponentsInChildren<ChargingStation>(true))
            {
                // Only stations with this name, ignoring case, are adjusted.
                if (!cs.name.Equals("Charging Station New", System.StringComparison.OrdinalIgnoreCase))
                    continue;
                // Stations without a "Charge Area" child are skipped.
                var area = VanillaTemplates.FindChild(cs.transform, "Charge Area");
                if (area == null)
                    continue;

                // The old scale is kept only for the debug log.
                var oldScale = area.localScale;
                area.localScale = template.localScale;
                area.localPosition = template.localPosition;
                area.localRotation = template.localRotation;
                Plugin.Log.LogDebug($"Truck charge area: {oldScale} -> {area.localScale}");
            }
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogWarning("Fixing truck charger failed: " + e.Message);
        }
    }
}
