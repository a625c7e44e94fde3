/*
 * Drives whole scenes through Game.Start and the same text commands the console program reads,
 * then checks node state, scene paths and the saved config file. Play starts a new tree and runs
 * commands on it, and Run continues an existing one. Find and Beacons look nodes up by type or
 * name in depth-first tree order. Each command also prints changed labels, so the console shows
 * what a player would read.
 */
using Godot;
using System;
using System.IO;
using System.Linq;
using Xunit;

// The scenes share the engine's static state (input held down, PlayerShip.BaseProbes, user://).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    private static SceneTree Play(string scene, params string[] commands)
    {
        var tree = Game.Start(scene);
        Run(tree, commands);
        return tree;
    }

    private static void Run(SceneTree tree, params string[] commands)
    {
        foreach (var command in commands) Game.Run(tree, command);
    }

    /// <summary>
    /// With no name this gives the first T in tree order, which for broad types like Label is
    /// whichever such node comes first under the root.
    /// </summary>
    private static T Find<T>(SceneTree tree, string name = null) where T : Node =>
        name == null ? Util.FindChildByType<T>(tree.Root) : Util.FindChildByName<T>(tree.Root, name);

    /// <summary>
    /// Invariant formatting keeps the decimal point in step with Run's invariant parsing.
    /// </summary>
    private static string Click(Vector2 at) => FormattableString.Invariant($"click {at.X} {at.Y}");

    /// <summary>
    /// Searches only the current scene, not other children of the root.
    /// </summary>
    private static Beacon[] Beacons(SceneTree tree) => Util.FindChildrenByType<Beacon>(tree.CurrentScene).ToArray();

    [Fact]
    public void TitleOpensMenuAfterDelayAndMusicOutlivesTheScene()
    {
        // The first Space leaves the title in place; the same key after 20 more frames opens the
        // menu, so the title takes keys only after a delay.
        var tree = Play("res://Title.tscn", "key Space");
        Assert.Equal("res://Title.tscn", tree.CurrentScene.SceneFilePath);
        // Depth 1 means a direct child of the root, beside the scene; the Same check below shows
        // the player survives the scene change.
        var music = Util.FindChildByName<AudioStreamPlayer>(tree.Root, "BGMPlayer", 1);
        Assert.True(music.Playing);

        Run(tree, "wait 20", "key Space");
        Assert.Equal("res://Menu.tscn", tree.CurrentScene.SceneFilePath);
        Assert.Same(music, Util.FindChildByName<AudioStreamPlayer>(tree.Root, "BGMPlayer", 1));

        // Key5 is the skip-to-level-5 cheat and works straight from the title.
        Assert.Equal("res://maps/Level5.tscn", Play("res://Title.tscn", "key Key5").CurrentScene.SceneFilePath);
    }

    [Fact]
    public void StartGameOpensTheTutorialOnceThenLevel1OrTheOverride()
    {
        var data = Directory.CreateTempSubdirectory().FullName;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);

        var tree = Play("res://Menu.tscn", "press StartGameButton");
        Assert.Equal("res://maps/Level0.tscn", tree.CurrentScene.SceneFilePath);
        // 6 is the MaxProbes given to the menu's button.
        Assert.Equal(6, PlayerShip.BaseProbes);
        Assert.Contains("\"HasSeenTutorial\":true", File.ReadAllText(Path.Combine(data, "godot/app_userdata/LD59/conf.json")));

        // The flag saved above now sends the second start to Level1.
        Assert.Equal("res://maps/Level1.tscn", Play("res://Menu.tscn", "press StartGameButton").CurrentScene.SceneFilePath);

        tree = Play("res://Menu.tscn");
        Find<StartGameButton>(tree).Set("FirstLevelOverride", "res://maps/Level3.tscn");
        Run(tree, "press StartGameButton");
        Assert.Equal("res://maps/Level3.tscn", tree.CurrentScene.SceneFilePath);
    }

    [Fact]
    public void LevelPlacesShipPlanetsHiddenBeaconsAndProbeAllowance()
    {
        // BaseProbes is static and another test sets it, so it is fixed here first.
        PlayerShip.BaseProbes = 6;
        var tree = Play("res://maps/Level5.tscn");
        var sun = Find<CelestialBody>(tree, "Sun");
        var ship = Find<PlayerShip>(tree);
        // The ship's spot may be random, but it must lie 280 from the sun, to 3 decimal places.
        Assert.Equal(280, ship.GlobalPosition.DistanceTo(sun.GlobalPosition), 3);
        var planets = Util.FindChildrenByType<CelestialBody>(tree.CurrentScene).Where(it => it != sun);
        Assert.Equal(new[] { 60f, 120f, 180f }, planets.Select(it => MathF.Round(it.GlobalPosition.DistanceTo(sun.GlobalPosition))));
        var beacons = Beacons(tree);
        Assert.Equal(2, beacons.Length);
        Assert.All(beacons, it => Assert.False(it.Visible));
        Assert.All(beacons, it => Assert.True(it.GlobalPosition.DistanceTo(ship.GlobalPosition) >= 200));
        Assert.Single(beacons, it => it.IsDirectional);
        Assert.Equal(3 * (1 + 2), ship.ProbesLeft);
        // BigSun turns the 100 gravity and 0.4 scale built by Sun() into 25 and 0.3.
        Assert.Equal((25f, 0.3f), (sun.Gravity, sun.Scale.X));

        tree = Play("res://maps/Level3.tscn");
        // The trailing 2 matches Level 3's ExtraProbes.
        Assert.Equal(3 * (1 + 1) + 2, Find<PlayerShip>(tree).LevelSpecificBaseProbes);
        Assert.Equal(100, Find<CelestialBody>(tree, "Sun").Gravity);

        tree = Play("res://maps/Level4.tscn");
        Assert.StartsWith("Level 4: this beacon", Find<Label>(tree, "LevelInfo").Text);
        // Level 0 turns randomising off, so the ship keeps its built position.
        Assert.Equal(new Vector2(296, 324), Find<PlayerShip>(Play("res://maps/Level0.tscn")).GlobalPosition);
    }

    [Fact]
    public void ProbesFallThrustRunDownAndGetLost()
    {
        var tree = Play("res://maps/Level1.tscn", "wait 1");
        var ship = Find<PlayerShip>(tree);
        var sun = Find<CelestialBody>(tree, "Sun");
        var status = Find<Label>(tree, "ProbeStatusLabel");
        // After one frame the ship faces the sun.
        Assert.Equal(ship.GlobalPosition.AngleToPoint(sun.GlobalPosition), ship.GlobalRotation, 3);
        Assert.EndsWith("Launch Probe with Spacebar", status.Text);

        Run(tree, "key Space");
        var probe = Find<Probe>(tree);
        Assert.Equal(ship.LevelSpecificBaseProbes - 1, ship.ProbesLeft);
        var start = probe.GlobalPosition.DistanceTo(sun.GlobalPosition);
        Run(tree, "wait 10");
        Assert.True(probe.GlobalPosition.DistanceTo(sun.GlobalPosition) < start);
        Assert.True(probe.BatterySeconds < 10);
        Assert.Contains("Battery: ", status.Text);

        // 0.05 s is three frames of 1/60 s: two frames of thrust leave fuel and the flare lit, and
        // three more use it up and put the flare out.
        probe.FuelSeconds = 0.05;
        Run(tree, "key Right 2");
        Assert.True(Find<Node2D>(tree, "EngineFlare").Visible);
        Assert.True(Util.FindChildByType<AudioStreamPlayer>(probe).Playing);
        Run(tree, "key Right 3");
        Assert.Equal(0, probe.FuelSeconds);
        Assert.False(Find<Node2D>(tree, "EngineFlare").Visible);

        // A probe left of the screen is gone after one frame; so is one 10 units from the sun's
        // centre.
        probe.GlobalPosition = new Vector2(-5, 100);
        Run(tree, "wait 1");
        Assert.Null(Find<Probe>(tree));
        Run(tree, "key Space");
        Find<Probe>(tree).GlobalPosition = sun.GlobalPosition + new Vector2(10, 0);
        Run(tree, "wait 1");
        Assert.Null(Find<Probe>(tree));

        // With no probes left, Space launches nothing.
        ship.ProbesLeft = 0;
        Run(tree, "key Space");
        Assert.Null(Find<Probe>(tree));

        sun.Gravity = 50;
        var pull = LD59Utils.ApplyGravity(sun, sun.GlobalPosition + new Vector2(10, 0));
        // At 10 units with gravity 50 the pull is -50 along X, toward the sun.
        Assert.Equal(-50, pull.X, 3);
    }

    [Fact]
    public void SignalMapShowsOnlyRevealedCellsUntilTheWholeMapIsRevealed()
    {
        var tree = Play("res://maps/Level1.tscn", "wait 1");
        var map = Find<SignalMap>(tree);
        Assert.False(Find<Control>(tree, "LoadingCover").Visible);
        // The map image is 256 cells wide, so one cell spans 1152 / 256 = 4.5 screen units.
        Assert.Equal(1152, map.Scale.X * 256, 1);
        var image = ((ImageTexture)map.Texture).GetImage();
        Assert.Equal(256, image.GetWidth());
        // The default Color is all zeros, so an unrevealed cell is transparent.
        Assert.Equal(default, image.GetPixel(10, 10));

        Run(tree, "key Space");
        // Screen to cell: divide by 1152 and multiply by 256, so x 576 becomes cell 128.
        var cell = Find<Probe>(tree).GlobalPosition / 1152 * 256;
        Assert.Equal(1, ((ImageTexture)map.Texture).GetImage().GetPixel(Mathf.RoundToInt(cell.X), Mathf.RoundToInt(cell.Y)).A);

        Run(tree, "key M");
        Assert.Equal(1, ((ImageTexture)map.Texture).GetImage().GetPixel(10, 10).A);
        Assert.All(Beacons(tree), it => Assert.True(it.Visible));
    }

    [Theory]
    [InlineData(false, 16, 16)]
    [InlineData(true, 1, 3)]
    public void BeaconSignalsGoAllRoundOrInAFan(bool directional, int least, int most)
    {
        var tree = Play("res://maps/Level1.tscn");
        var beacon = Beacons(tree)[0];
        // 200 / 4.5 ≈ 44.4 and 150 / 4.5 ≈ 33.3 put the beacon in cell (44, 33).
        beacon.GlobalPosition = new Vector2(200, 150);
        beacon.IsDirectional = directional;
        Find<CelestialBody>(tree, "Sun").Gravity = 0; // straight rays
        Run(tree, "wait 1", "key M");
        var image = ((ImageTexture)Find<SignalMap>(tree).Texture).GetImage();
        // A revealed cell that no signal reached is expected to hold this colour.
        var silent = Color.FromHsv(0, 0.6f, 0.8f);
        // 16 cells on a ring 6 cells (27 units) round the beacon's cell (44, 33).
        var reached = Enumerable.Range(0, 16).Select(i => i * Mathf.Tau / 16)
            .Count(a => image.GetPixel(44 + Mathf.RoundToInt(6 * Mathf.Cos(a)), 33 + Mathf.RoundToInt(6 * Mathf.Sin(a))) != silent);
        // An all-round beacon reaches all 16 ring cells; a directional one reaches only 1 to 3.
        Assert.InRange(reached, least, most);
    }

    [Fact]
    public void OneExpeditionToEachBeaconWinsAndOpensTheNextLevel()
    {
        // The 20 frames pass before any click; each beacon is then clicked at its screen position.
        var tree = Play("res://maps/Level2.tscn", "press ExpeditionButton", "wait 20");
        foreach (var beacon in Beacons(tree)) Run(tree, Click(beacon.GlobalPosition));
        Assert.Equal("Expeditions Successful!", Find<Label>(tree, "OutcomeLabel").Text);
        Assert.True(Find<Label>(tree, "ProceedLabel").Visible);
        // The outcome pauses the tree; the next level starts unpaused.
        Assert.True(tree.Paused);
        Assert.All(Beacons(tree), it => Assert.True(it.Visible));
        // Level 2's next level is Level 3; Level 5 leads to End instead.
        Run(tree, "key Space", "wait 20", "key Space");
        Assert.Equal("res://maps/Level3.tscn", tree.CurrentScene.SceneFilePath);
        Assert.False(tree.Paused);

        tree = Play("res://maps/Level5.tscn", "press ExpeditionButton", "wait 20");
        foreach (var beacon in Beacons(tree)) Run(tree, Click(beacon.GlobalPosition));
        Run(tree, "wait 20", "key Space");
        Assert.Equal("res://End.tscn", tree.CurrentScene.SceneFilePath);
    }

    [Fact]
    public void MissedExpeditionsFailAndReloadTheLevel()
    {
        var tree = Play("res://maps/Level2.tscn", "press ExpeditionButton", "click 5 5");
        var label = Find<Label>(tree, "ExpeditionLabel");
        // Level 2 has two beacons (one surface, one space), hence 0/2.
        Assert.Contains("0/2 expeditions", label.Text);

        var beacon = Beacons(tree)[0];
        // Escape cancels the expedition, so the later click changes nothing and both labels stay
        // hidden.
        Run(tree, "wait 20", Click(beacon.GlobalPosition), "key Escape", Click(Beacons(tree)[1].GlobalPosition));
        Assert.False(label.Visible);
        Assert.False(Find<Label>(tree, "OutcomeLabel").Visible);

        Run(tree, "press ExpeditionButton", "wait 20", Click(beacon.GlobalPosition));
        Run(tree, "press ExpeditionButton");
        // Markers are plain Node2D, which the exact type check picks out from subclasses; pressing
        // the button again leaves none visible.
        Assert.Empty(Util.FindChildrenByPredicate<Node2D>(tree.CurrentScene, it => it.GetType() == typeof(Node2D) && it.Visible));

        var level = tree.CurrentScene;
        // Clicking the same beacon twice uses both expeditions while finding only one of the two
        // beacons.
        Run(tree, "press ExpeditionButton", "wait 20", Click(beacon.GlobalPosition), Click(beacon.GlobalPosition));
        Assert.Equal("Expeditions Failed!", Find<Label>(tree, "OutcomeLabel").Text);
        // After the outcome a click reloads the level as a new scene object with the same path.
        Run(tree, "wait 20", "click 5 5");
        Assert.Equal("res://maps/Level2.tscn", tree.CurrentScene.SceneFilePath);
        Assert.NotSame(level, tree.CurrentScene);
    }

    [Fact]
    public void RReloadsTheLevel()
    {
        var tree = Play("res://maps/Level1.tscn");
        var level = tree.CurrentScene;
        Run(tree, "key R");
        Assert.Equal("res://maps/Level1.tscn", tree.CurrentScene.SceneFilePath);
        Assert.NotSame(level, tree.CurrentScene);
    }

    [Fact]
    public void TutorialShowsItsMessageAfterTheLevelInfoAndTheTriggerSetsItOnce()
    {
        // While the level info is up, the tutorial message stays hidden even though the trigger
        // has already set its text.
        var tree = Play("res://maps/Level0.tscn", "key Space");
        var message = Find<Label>(tree, "TutorialMessage");
        Assert.NotNull(Find<LevelInfo>(tree));
        Assert.False(message.Visible);
        Assert.Equal("Arrow keys thrust the probe while its fuel lasts", message.Text);

        Run(tree, "wait 10", "key Down");
        Assert.Null(Find<LevelInfo>(tree));
        Assert.True(message.Visible);

        // After the text is cleared, a new probe does not make the trigger set it again.
        message.Text = "";
        Run(tree, "key Space", "wait 1");
        Assert.Equal("", message.Text);
    }

    [Fact]
    public void Test1LeavesOneSurfaceBeacon()
    {
        var tree = Play("res://Test1.tscn", "wait 1");
        var sun = Find<CelestialBody>(tree, "Sun");
        // Test1's only beacon sits at 1.2 times the sun's radius from its centre.
        Assert.Equal(1.2f * sun.Radius, Assert.Single(Beacons(tree)).GlobalPosition.DistanceTo(sun.GlobalPosition), 3);
    }
}
