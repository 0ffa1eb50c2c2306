/*
 * Covers valuable fixes: which names count as Echohold valuables, moving their solid Default-layer
 * colliders to another layer, pushing stuck valuables out of geometry once the level is generated,
 * and laying tall ones down under low ceilings. Settings choose which valuables are unstuck and
 * how much ceiling gap triggers the lay-down, and only the master client moves valuables.
 */
using EchoholdFixPlus;
using Photon.Pun;
using UnityEngine;
using Xunit;

public class ValuableTests : LevelTest
{
    /// <summary>
    /// A 0.4 m cube, 0.2 m from its centre to each face.
    /// </summary>
    private static readonly Vector3 Cube = Vector3.one * 0.4f;

    private static void Floor() => Level.Box("Floor", new Vector3(0f, -0.5f, 0f), new Vector3(20f, 1f, 20f));

    private static int Layer(Component valuable) => VanillaTemplates.FindChild(valuable.transform, "Mesh").gameObject.layer;

    /// <summary>
    /// Allows 5 mm of error and prints the actual position when it fails.
    /// </summary>
    private static void AssertNear(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 0.005f, $"{actual}");

    /// <summary>
    /// EH must be a standalone token: "(EH)" and "EH_" match, but the EH inside "BEHEMOTH" does
    /// not.
    /// </summary>
    [Theory]
    [InlineData("Valuable Nice Artifact EH", true)]
    [InlineData("Valuable Ruby (EH)(Clone)", true)]
    [InlineData("EH_Lamp", true)]
    [InlineData("Valuable BEHEMOTH", false)]
    public void TheLevelsOwnValuablesCarryAStandaloneEH(string name, bool echohold) =>
        Assert.Equal(echohold, ValuableFixes.IsEchoholdValuable(Level.Make(name, Vector3.zero).transform));

    [Fact]
    public void EchoholdValuablesSolidDefaultCollidersMoveToTheGrabLayer()
    {
        var ruby = Level.Valuable("Valuable Ruby (EH)(Clone)", Vector3.zero, Cube);
        var copy = Level.Valuable("Valuable Ruby (EH)(Clone)", new Vector3(2f, 0f, 0f), Cube);
        // A trigger on the root stays on layer 0, and the handle already on layer 5 keeps it.
        ruby.gameObject.AddComponent<BoxCollider>().isTrigger = true;
        var handle = Level.Make("Handle", Vector3.zero, ruby.transform);
        handle.layer = 5;
        handle.AddComponent<BoxCollider>();
        var vase = Level.Valuable("Valuable Vase", new Vector3(-2f, 0f, 0f), Cube);

        EngineHost.Frame();

        Assert.Equal(new[] { 16, 16, 0, 5, 0 }, new[] { Layer(ruby), Layer(copy), ruby.gameObject.layer, handle.layer, Layer(vase) });
        Assert.Single(Log.Split("Valuable Ruby (EH): 1 collider(s) moved from Default to PhysGrabObject layer")[1..]);
    }

    [Fact]
    public void StuckValuablesMoveToTheNearestFreeSpotOnceTheLevelIsGenerated()
    {
        Floor();
        Level.Box("Wall", new Vector3(2.5f, 1.5f, 0f), new Vector3(1f, 3f, 6f));
        var sunk = Level.Valuable("Valuable Sunk EH", new Vector3(0f, -0.15f, 0f), Cube);
        var pushed = Level.Valuable("Valuable Pushed EH", new Vector3(2.05f, 0f, 0f), Cube);
        var wedged = Level.Valuable("Valuable Wedged EH", new Vector3(1.75f, 0f, 2f), new Vector3(1.2f, 0.4f, 0.3f));
        // A frame alone moves nothing; unsticking waits for Level.Run to generate the level.
        EngineHost.Frame();
        Assert.Equal(-0.15f, sunk.transform.position.y);

        Level.Run(Generator);

        // 0.15 m deep plus about 0.01 m of clearance gives the 0.16 m move.
        AssertNear(new Vector3(0f, 0.01f, 0f), sunk.transform.position);
        // The wall face is at x 2.0, so the cube spans 1.85 to 2.25, 0.25 m in; it ends at x 1.75,
        // 0.30 m away.
        AssertNear(new Vector3(1.75f, 0f, 0f), pushed.transform.position);
        Assert.Contains("Valuable Sunk EH: 0.15 m inside a wall/floor -> moved 0.16 m", Log);
        Assert.Contains("Valuable Pushed EH: 0.25 m inside a wall/floor -> moved 0.30 m", Log);
        // Turning costs less than the 0.4 m move it would take upright.
        Assert.Contains("Valuable Wedged EH: 0.35 m inside a wall/floor -> turned 90, moved 0.00 m", Log);
        Assert.Equal(Quaternion.AngleAxis(90f, Vector3.up), wedged.transform.rotation);
    }

    [Theory]
    [InlineData(Plugin.UnstickMode.All, true, true)]
    [InlineData(Plugin.UnstickMode.EchoholdOnly, true, false)]
    [InlineData(Plugin.UnstickMode.Off, false, false)]
    public void TheModeChoosesWhichValuablesAreUnstuck(Plugin.UnstickMode mode, bool echoholdMoved, bool vanillaMoved)
    {
        Set(Plugin.UnstickValuables, mode);
        Floor();
        var echohold = Level.Valuable("Valuable Sunk EH", new Vector3(0f, -0.15f, 0f), Cube);
        var vanilla = Level.Valuable("Valuable Vase", new Vector3(2f, -0.15f, 0f), Cube);

        Level.Run(Generator);

        Assert.Equal(echoholdMoved, echohold.transform.position.y > 0f);
        Assert.Equal(vanillaMoved, vanilla.transform.position.y > 0f);
    }

    [Fact]
    public void OnlyTheMasterClientMovesValuables()
    {
        // In a room but not master client; Dispose resets both flags.
        PhotonNetwork.InRoom = true;
        Floor();
        var sunk = Level.Valuable("Valuable Sunk EH", new Vector3(0f, -0.15f, 0f), Cube);

        Level.Run(Generator);

        Assert.Equal(-0.15f, sunk.transform.position.y);
    }

    [Fact]
    public void AValuableWithNoFreeSpotInReachIsLoggedAndLeft()
    {
        Floor();
        Level.Box("Rubble", new Vector3(6f, 1f, 6f), new Vector3(4f, 4f, 4f));
        var buried = Level.Valuable("Valuable Buried EH", new Vector3(6f, 0.5f, 6f), Cube);

        Level.Run(Generator);

        Assert.Equal(new Vector3(6f, 0.5f, 6f), buried.transform.position);
        // The message is matched only up to the depth.
        Assert.Contains("Valuable Buried EH: no free spot found (depth 1.90 m", Log);
    }

    [Theory]
    [InlineData(1.5f, 1.6f, "Level - Echohold", 0.3f, true)]
    [InlineData(1.0f, 1.1f, "Level - Echohold", 0.3f, false)]
    [InlineData(1.5f, 2.5f, "Level - Echohold", 0.3f, false)]
    [InlineData(1.5f, 1.6f, "Level - Echohold", 0.1f, false)]
    [InlineData(1.5f, 1.6f, "Level - Arctic", 0.3f, false)]
    public void TallValuablesCloseToTheCeilingAreLaidDownOnEchohold(float height, float ceiling, string level, float gap, bool laidDown)
    {
        Generator.levelName = level;
        Set(Plugin.LowCeilingGap, gap);
        Floor();
        Level.Box("Ceiling", new Vector3(0f, ceiling + 0.2f, 0f), new Vector3(4f, 0.4f, 4f));
        var statue = Level.Valuable("Valuable Statue EH", Vector3.zero, new Vector3(0.5f, height, 0.5f));

        Level.Run(Generator);

        Assert.Equal(!laidDown, statue.transform.rotation == Quaternion.identity);
        AssertNear(laidDown ? new Vector3(0f, 0.26f, -0.75f) : Vector3.zero, statue.transform.position);
        Assert.Equal(laidDown, Log.Contains("Valuable Statue EH: only 0.11 m to the ceiling -> laid down, moved 0.79 m"));
    }
}
