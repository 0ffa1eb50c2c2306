using UnityEngine;

namespace EchoholdFixPlus;

/// <summary>
/// Gives a level's extraction point the area of the game's own, the way StartRoomStartPatch gives the
/// truck charger the game's charge area.
/// </summary>
internal static class ExtractionAreaFix
{
    private const string AreaName = "Extraction Area";

    internal static void Apply(ExtractionPoint point, ExtractionPoint template)
    {
        var area = VanillaTemplates.FindChild(point.transform, AreaName);
        var source = VanillaTemplates.FindChild(template.transform, AreaName);
        if (area == null || source == null)
            return;

        var oldScale = area.localScale;
        area.localScale = source.localScale;
        area.localPosition = source.localPosition;
        area.localRotation = source.localRotation;
        Plugin.Log.LogDebug($"Extraction point '{point.name}' area: {oldScale} -> {area.localScale}");
    }
}
