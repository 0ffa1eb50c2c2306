/*
 * On the Echohold level, the plugin makes the level's own "Extraction Point EH" take the texts,
 * screen fonts, emoji sprites and area size of the game's prefab point during one engine frame.
 * Each test builds points with Level.Point, zeroes the refresh counter, runs EngineHost.Frame and
 * then checks the point's fields and the captured Log. The Harmony prefix installed in the static
 * constructor counts RefreshLocalizations calls: 2 means the plugin asked for a refresh after
 * copying, 1 means it did not. Further cases cover the area setting turned off, a level with no
 * game point, and another level.
 */
using System.Linq;
using EchoholdFixPlus;
using HarmonyLib;
using TMPro;
using UnityEngine;
using Xunit;

public class ExtractionPointTests : LevelTest
{
    /// <summary>
    /// Static and shared by every test in this class, so each test zeroes it just before the frame;
    /// refreshes made while building the level are not counted.
    /// </summary>
    private static int refreshes;

    // Counts the refreshes, to tell whether the plugin asked for one after the game's own Start.
    static ExtractionPointTests() => new Harmony("tests").Patch(AccessTools.Method(typeof(ExtractionPoint), "RefreshLocalizations"),
        prefix: new HarmonyMethod(typeof(ExtractionPointTests), nameof(CountRefresh)));

    /// <summary>
    /// A void prefix lets the original method run after it, so counting changes nothing else.
    /// </summary>
    private static void CountRefresh() => refreshes++;

    /// <summary>
    /// Reads every public LocalizedAsset field by reflection; both points use the same type, so the
    /// two arrays can be compared position by position.
    /// </summary>
    private static LocalizedAsset[] Texts(ExtractionPoint point) =>
        typeof(ExtractionPoint).GetFields().Where(f => f.FieldType == typeof(LocalizedAsset)).Select(f => (LocalizedAsset)f.GetValue(point)).ToArray();

    /// <summary>
    /// Level.Point's areaSize shows up here as a uniform scale, so areaSize 1 gives Vector3.one.
    /// </summary>
    private static Vector3 Area(ExtractionPoint point) => VanillaTemplates.FindChild(point.transform, "Extraction Area").localScale;

    [Fact]
    public void EchoholdPointTakesTheGamesTextsLayoutSpritesAndArea()
    {
        var template = Level.Point("Extraction Point", "Game", prefab: true, areaSize: 3f);
        template.localizedFocusFindNext = null;
        var point = Level.Point("Extraction Point EH", "Echohold", prefab: false, areaSize: 1f);
        var own = point.localizedFocusFindNext;
        refreshes = 0;

        EngineHost.Frame();

        Assert.Equal(Texts(template).Select(t => t ?? own), Texts(point));
        // One refresh comes from the game's own Start, the second from the plugin after it copied
        // texts.
        Assert.Equal(2, refreshes);
        // The tube screen already shows the template's locked text, so the extra refresh ran after
        // the copy.
        Assert.Equal("Game: localizedExtractionLocked", point.tubeScreenText.text);
        Assert.Same(template.haulGoalScreen.font, point.haulGoalScreen.font);
        Assert.Same(template.haulGoalScreen.fontSharedMaterial, point.haulGoalScreen.fontSharedMaterial);
        Assert.Equal(48f, point.haulGoalScreen.fontSize);
        Assert.Equal(template.haulGoalScreen.margin, point.haulGoalScreen.margin);
        Assert.Equal(new Vector2(20f, 20f), point.haulGoalScreen.rectTransform.sizeDelta);
        Assert.Equal(new Vector2(32f, 32f), point.tubeScreenText.rectTransform.sizeDelta);
        Assert.Same(template.emojiScreen.spriteAsset, point.emojiScreen.spriteAsset);
        Assert.Equal(Vector3.one * 3f, Area(point));
        // Matches the count of texts that were actually replaced and whether the emoji sprites
        // were fixed.
        Assert.Contains("'Extraction Point EH': 11 localized text(s) copied, emoji sprites fixed=True", Log);
    }

    [Fact]
    public void NothingToCopyAsksForNoRefresh()
    {
        var template = Level.Point("Extraction Point", "Game", prefab: true, areaSize: 3f);
        var point = Level.Point("Extraction Point EH", "Echohold", prefab: false, areaSize: 1f);
        // Gives the point the template's own assets first, so nothing differs and nothing gets
        // copied.
        foreach (var field in typeof(ExtractionPoint).GetFields().Where(f => f.FieldType == typeof(LocalizedAsset)))
            field.SetValue(point, field.GetValue(template));
        refreshes = 0;

        EngineHost.Frame();

        // Only the refresh from the game's Start remains.
        Assert.Equal(1, refreshes);
        Assert.Contains("0 localized text(s) copied", Log);
    }

    [Fact]
    public void AreaStaysWhenItsSettingIsOff()
    {
        // Set restores the old value when the test is disposed.
        Set(Plugin.FixExtractionArea, false);
        var template = Level.Point("Extraction Point", "Game", prefab: true, areaSize: 3f);
        var point = Level.Point("Extraction Point EH", "Echohold", prefab: false, areaSize: 1f);

        EngineHost.Frame();

        Assert.Equal(Vector3.one, Area(point));
        // Texts are still copied, so the setting only governs the area.
        Assert.Same(template.localizedExtractionLocked, point.localizedExtractionLocked);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void WithoutTheGamesPointOnlyTheEmojiSpritesAreFoundByName(bool gameSpritesLoaded)
    {
        // No game point exists, so only sprites can be found, by the asset's name.
        var point = Level.Point("Extraction Point EH", "Echohold", prefab: false, areaSize: 1f);
        var own = point.emojiScreen.spriteAsset;
        // The sprite asset exists only when the case says the game's sprites are loaded.
        var game = gameSpritesLoaded ? new TMP_SpriteAsset { name = "Emojis Extraction Point" } : null;
        var text = point.localizedExtractionLocked;

        EngineHost.Frame();

        Assert.Contains("No vanilla extraction point found", Log);
        Assert.Same(game ?? own, point.emojiScreen.spriteAsset);
        Assert.Equal(!gameSpritesLoaded, Log.Contains("game emoji sprites not found"));
        // With no template, the texts stay as built.
        Assert.Same(text, point.localizedExtractionLocked);
    }

    [Fact]
    public void OnAnotherLevelNothingIsTouched()
    {
        // A template point exists, yet off Echohold the plugin leaves everything alone and writes
        // no log.
        Generator.levelName = "Level - Arctic";
        Level.Point("Extraction Point", "Game", prefab: true, areaSize: 3f);
        var point = Level.Point("Extraction Point EH", "Echohold", prefab: false, areaSize: 1f);
        var texts = Texts(point);

        EngineHost.Frame();

        Assert.Equal(texts, Texts(point));
        Assert.Equal("Echohold font", point.haulGoalScreen.font.name);
        Assert.Equal(Vector3.one, Area(point));
        Assert.Equal("", Log);
    }
}
