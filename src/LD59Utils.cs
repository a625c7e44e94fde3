/*
 * Static helpers shared by the game's scenes. They sum the gravitational pull of every
 * CelestialBody in the current scene, spawn hidden Beacon instances either just outside a body or
 * at a free spot near the "Sun", keep one background-music player under the tree root, store a
 * tutorial flag as JSON in the user directory, and enlarge the window during editor debug runs.
 * Each helper takes a Node only to reach the scene tree or the window.
 */
using System.Text.Json;
using Godot;

public static class LD59Utils {
    private const string CONFIG_FILE_NAME = "user://conf.json";

    public class LD59Config {
        public bool HasSeenTutorial { get; set; }
    }

    /// <summary>
    /// Acceleration is the sum over bodies of Gravity / squared distance * 100, directed toward
    /// each body. For example, Gravity 5 at distance 10 gives 5 / 100 * 100 = 5.
    /// </summary>
    public static Vector2 ApplyGravity(Node ctx, Vector2 pos) {
        Vector2 acc = new(0, 0);
        var C = 100;
        foreach (var body in Util.FindChildrenByType<CelestialBody>(ctx.GetTree().CurrentScene)) {
            var dist = pos.DistanceSquaredTo(body.GlobalPosition);
            var strength = body.Gravity / dist * C;
            acc += (body.GlobalPosition - pos).Normalized() * strength;
        }
        return acc;
    }

    public static void PlaceRandomBeacon(Node ctx) {
        var bodies = Util.FindChildrenByType<CelestialBody>(ctx.GetTree().CurrentScene);
        var celestialBody = Util.Choice(bodies);

        var beaconAngle = Util.RandF(0, Mathf.Tau);

        var beaconPrefab = GD.Load<PackedScene>("res://actors/Beacon.tscn");
        var beacon = beaconPrefab.Instantiate<Beacon>();
        ctx.GetTree().CurrentScene.AddChild(beacon);
        // Places the beacon at 1.2 times the body's radius from its centre, in the random
        // direction, so it sits just outside the surface.
        beacon.GlobalPosition =
            celestialBody.GlobalPosition +
            new Vector2(Mathf.Cos(beaconAngle), Mathf.Sin(beaconAngle)) * celestialBody.Radius * 1.2f;
        // Beacons spawn hidden.
        beacon.Visible = false;
    }

    public static void PlaceRandomSpaceBeacon(Node ctx, bool IsDirectional = false) {
        Vector2 beaconPos;

        bool tooNear;
        // Samples a point within ±200 on each axis around the Sun. The point is rejected if it
        // lies inside any body's radius, within 100 of an existing beacon, or within 200 of any
        // player ship. The loop repeats until a point passes and has no attempt limit.
        do {
            beaconPos = Util.FindChildByName<CelestialBody>(ctx.GetTree().CurrentScene, "Sun").GlobalPosition + new Vector2(Util.RandF(-200, 200), Util.RandF(-200, 200));
            tooNear = false;
            foreach (var body in Util.FindChildrenByType<CelestialBody>(ctx.GetTree().CurrentScene)) {
                if (body.GlobalPosition.DistanceTo(beaconPos) < body.Radius) {
                    tooNear = true;
                    break;
                }
            }
            foreach (var _beacon in Util.FindChildrenByType<Beacon>(ctx.GetTree().CurrentScene)) {
                if (_beacon.GlobalPosition.DistanceTo(beaconPos) < 100) {
                    tooNear = true;
                    break;
                }
            }
            foreach (var player in Util.FindChildrenByType<PlayerShip>(ctx.GetTree().CurrentScene)) {
                if (player.GlobalPosition.DistanceTo(beaconPos) < 200) {
                    tooNear = true;
                    break;
                }
            }
        } while (tooNear);

        var beaconPrefab = GD.Load<PackedScene>("res://actors/Beacon.tscn");
        var beacon = beaconPrefab.Instantiate<Beacon>();
        ctx.GetTree().CurrentScene.AddChild(beacon);
        beacon.GlobalPosition = beaconPos;
        beacon.Visible = false;
        beacon.IsDirectional = IsDirectional;
    }
    public static void PlayMusicIfNeeded(Node ctx) {
        var BGMPlayerName = "BGMPlayer";
        // The player is looked up under Root rather than the current scene, so a single instance
        // is found again and reused across scenes. ProcessMode Always keeps it running while the
        // tree is paused.
        var BGMPlayer = Util.FindChildByName<AudioStreamPlayer>(ctx.GetTree().Root, BGMPlayerName);
        if (BGMPlayer == null) {
            BGMPlayer = new();
            BGMPlayer.Name = BGMPlayerName;
            BGMPlayer.ProcessMode = Node.ProcessModeEnum.Always;
            ctx.GetTree().Root.AddChild(BGMPlayer);
            BGMPlayer.Stream = GD.Load<AudioStream>("res://music/bgm.ogg");
            BGMPlayer.Play();
        }
        else {
            // A player that is already playing is left alone, so the track does not restart.
            if (BGMPlayer.Playing) { return; }
            BGMPlayer.Play();
        }
    }

    public static LD59Config LoadConfig() {
        // When the file cannot be opened, Open returns null and the defaults are returned, with
        // HasSeenTutorial false.
        using var file = FileAccess.Open(CONFIG_FILE_NAME, FileAccess.ModeFlags.Read);
        if (file != null) {
            var json = file.GetAsText(false);
            return JsonSerializer.Deserialize<LD59Config>(json);
        }


        return new LD59Config();
    }

    public static void SaveConfig(LD59Config conf) {
        using var file = FileAccess.Open(CONFIG_FILE_NAME, FileAccess.ModeFlags.Write);
        // Write mode replaces the file's contents with the fully serialized config on every save.
        file.StoreString(JsonSerializer.Serialize(conf));
    }

    public static void FixWindowSize(Node ctx) {
        // Resizing happens only in debug builds running with the editor feature; other builds keep
        // the project's window size.
        if (OS.IsDebugBuild() && OS.HasFeature("editor")) {
            ctx.GetWindow().Size = new Vector2I(3000, 1500);
            ctx.GetWindow().MoveToCenter();
        }
    }
}
