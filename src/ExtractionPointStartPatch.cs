/*
 * Runs after ExtractionPoint.Start on Echohold levels and overwrites the point's localized text
 * assets, screen text layout and emoji sprite asset with those of a vanilla extraction point
 * template. When no template exists, only the emoji sprite asset is fixed, by looking it up by
 * name among loaded assets. The Copy results are summed so that RefreshLocalizations runs only
 * when at least one asset changed. Any exception is caught and logged as a warning, so it does not
 * leave the postfix.
 */
using System.Linq;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace EchoholdFixPlus;

[HarmonyPatch(typeof(ExtractionPoint), "Start")]
internal static class ExtractionPointStartPatch
{
    /// <summary>
    /// Priority.Last makes Harmony run this postfix after other postfixes on Start, so the values
    /// set here are the ones left in place.
    /// </summary>
    [HarmonyPostfix, HarmonyPriority(Priority.Last)]
    private static void Postfix(ExtractionPoint __instance)
    {
        // Extraction points on other levels keep their own settings.
        if (__instance == null || !Plugin.IsEchoholdLevel())
            return;

        try
        {
            var template = VanillaTemplates.ExtractionPoint;
            if (template == null)
            {
                Plugin.Log.LogWarning("No vanilla extraction point found; extraction texts are not fixed.");
                // Without a template there is nothing to copy texts or layout from, so only the
                // emoji fallback runs.
                FixEmojiSpritesByName(__instance);
                return;
            }

            int copied = 0;
            // Each Copy adds 1 only when it replaces a differing, non-null asset; if three of
            // these twelve differ, copied ends at 3.
            copied += Copy(ref __instance.localizedExtractionCompleted, template.localizedExtractionCompleted);
            copied += Copy(ref __instance.localizedExtractionExtracting, template.localizedExtractionExtracting);
            copied += Copy(ref __instance.localizedExtractionLocked, template.localizedExtractionLocked);
            copied += Copy(ref __instance.localizedExtractionReady, template.localizedExtractionReady);
            copied += Copy(ref __instance.localizedExtractionActive, template.localizedExtractionActive);
            copied += Copy(ref __instance.localizedExtractionTaxReturn, template.localizedExtractionTaxReturn);
            copied += Copy(ref __instance.localizedBigMessageExtractionActivated, template.localizedBigMessageExtractionActivated);
            copied += Copy(ref __instance.localizedBigMessageExtractionCompleted, template.localizedBigMessageExtractionCompleted);
            copied += Copy(ref __instance.localizedFocusFillValuables, template.localizedFocusFillValuables);
            copied += Copy(ref __instance.localizedFocusAvoidGrenades, template.localizedFocusAvoidGrenades);
            copied += Copy(ref __instance.localizedFocusFindNext, template.localizedFocusFindNext);
            copied += Copy(ref __instance.localizedFocusBackToTruck, template.localizedFocusBackToTruck);

            // Refreshing only after a change avoids redrawing texts that already match the
            // template.
            if (copied > 0)
                __instance.RefreshLocalizations();

            // Only the tube screen also takes the template's rect size and pivot; the haul goal
            // screen keeps its own rect and gets font and spacing settings.
            CopyTextLayout(__instance.haulGoalScreen, template.haulGoalScreen, false);
            CopyTextLayout(__instance.tubeScreenText, template.tubeScreenText, true);

            // Area fix is optional through the config entry.
            if (Plugin.FixExtractionArea.Value)
                ExtractionAreaFix.Apply(__instance, template);

            bool emojiFixed = false;
            // The sprite asset is swapped only when both screens exist, the template has one and
            // it is a different asset.
            if (__instance.emojiScreen != null && template.emojiScreen != null && template.emojiScreen.spriteAsset != null
                && __instance.emojiScreen.spriteAsset != template.emojiScreen.spriteAsset)
            {
                __instance.emojiScreen.spriteAsset = template.emojiScreen.spriteAsset;
                emojiFixed = true;
            }

            Plugin.Log.LogDebug(
                $"Extraction point '{__instance.name}': {copied} localized text(s) copied, " +
                $"emoji sprites fixed={emojiFixed}");
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogWarning("Fixing extraction point failed: " + e.Message);
        }
    }

    /// <summary>
    /// A null target or source leaves everything unchanged; copyRect decides whether size and pivot
    /// are copied before the font settings.
    /// </summary>
    private static void CopyTextLayout(TMPro.TMP_Text target, TMPro.TMP_Text source, bool copyRect)
    {
        if (target == null || source == null)
            return;

        if (copyRect)
        {
            target.rectTransform.sizeDelta = source.rectTransform.sizeDelta;
            target.rectTransform.pivot = source.rectTransform.pivot;
        }

        target.font = source.font;
        target.fontSharedMaterial = source.fontSharedMaterial;
        target.enableAutoSizing = source.enableAutoSizing;
        target.fontSize = source.fontSize;
        target.fontSizeMin = source.fontSizeMin;
        target.fontSizeMax = source.fontSizeMax;
        target.alignment = source.alignment;
        target.characterSpacing = source.characterSpacing;
        target.wordSpacing = source.wordSpacing;
        target.lineSpacing = source.lineSpacing;
        target.textWrappingMode = source.textWrappingMode;
        target.overflowMode = source.overflowMode;
        target.margin = source.margin;
    }

    // Without a vanilla template, the game's emoji sprite asset is looked up by name.
    private static void FixEmojiSpritesByName(ExtractionPoint ep)
    {
        if (ep.emojiScreen == null)
            return;

        var current = ep.emojiScreen.spriteAsset;
        // FindObjectsOfTypeAll also returns loaded assets that are not in the scene; the first
        // asset with this name, ignoring case and other than the current one, is used.
        var emoji = Resources.FindObjectsOfTypeAll<TMPro.TMP_SpriteAsset>()
            .FirstOrDefault(s => s != null && s != current && s.name.Equals("emojis Extraction Point", System.StringComparison.OrdinalIgnoreCase));
        if (emoji != null)
        {
            ep.emojiScreen.spriteAsset = emoji;
            Plugin.Log.LogDebug($"Extraction point '{ep.name}': emoji sprites fixed by name");
        }
        else
        {
            Plugin.Log.LogWarning($"Extraction point '{ep.name}': game emoji sprites not found");
        }
    }

    /// <summary>
    /// A null source leaves the target as it was, and an already equal reference counts as 0, so
    /// the sum counts real replacements only.
    /// </summary>
    private static int Copy(ref LocalizedAsset target, LocalizedAsset source)
    {
        if (source == null || target == source)
            return 0;

        target = source;
        return 1;
    }
}
