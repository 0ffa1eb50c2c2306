/*
 * On Echohold, chargers under a StartRoom whose names match "Charging Station New" take the scale,
 * position and rotation of the game station's "Charge Area" after one frame.
 */
using EchoholdFixPlus;
using UnityEngine;
using Xunit;

public class StartRoomTests : LevelTest
{
    private static Transform Area(ChargingStation station) => VanillaTemplates.FindChild(station.transform, "Charge Area");

    [Fact]
    public void TruckChargersNamedNewTakeTheGamesRange()
    {
        var game = Area(Level.Station("Charging Station", null, prefab: true, range: 4f));
        // Rotates the template so that the test checks rotation is copied, not only scale.
        game.localRotation = Quaternion.AngleAxis(90f, Vector3.up);
        var truck = Level.Make("Truck", Vector3.zero).AddComponent<StartRoom>();
        var charger = Level.Station("Charging Station New", truck.transform, prefab: false, range: 1f);
        // A lower-case name created as a prefab is still fixed, so the name match ignores case.
        var inactive = Level.Station("charging station new", truck.transform, prefab: true, range: 1f);
        // A different suffix is not matched and keeps range 1.
        var other = Level.Station("Charging Station Old", truck.transform, prefab: false, range: 1f);

        EngineHost.Frame();

        foreach (var fixedStation in new[] { charger, inactive })
        {
            Assert.Equal(game.localScale, Area(fixedStation).localScale);
            Assert.Equal(game.localPosition, Area(fixedStation).localPosition);
            Assert.Equal(game.localRotation, Area(fixedStation).localRotation);
        }
        Assert.Equal(Vector3.one, Area(other).localScale);
        // The log gives the scale before and after.
        Assert.Contains("Truck charge area: (1.00, 1.00, 1.00) -> (4.00, 4.00, 4.00)", Log);
    }

    [Theory]
    [InlineData("Level - Echohold", "No vanilla charge area found")]
    [InlineData("Level - Arctic", "")]
    public void WithoutTheGamesStationOrOnAnotherLevelTheRangeStays(string level, string log)
    {
        Generator.levelName = level;
        // On Echohold no template is built, which logs a miss; on Arctic the expected log is
        // empty, so Assert.Contains always passes and only the scale is checked.
        if (log == "")
            Level.Station("Charging Station", null, prefab: true, range: 4f);
        var truck = Level.Make("Truck", Vector3.zero).AddComponent<StartRoom>();
        var charger = Level.Station("Charging Station New", truck.transform, prefab: false, range: 1f);

        EngineHost.Frame();

        Assert.Equal(Vector3.one, Area(charger).localScale);
        Assert.Contains(log, Log);
    }
}
