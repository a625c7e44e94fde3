/*
 * Builds every scene the game loads as a PackedScene factory in GD.Resources, points each sound
 * path at one shared AudioStream, and fills InputMap with the actions and their keys or button.
 * All of this happens once, in the static constructor. Start creates a SceneTree on a scene path
 * and prints its labels. Run turns one text command into pushed input events and stepped frames,
 * then prints the labels whose text changed, tracked in Shown across calls.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

/// <summary>
/// Plays the engine's part: builds the game's scenes in code (blank art, no scene files), fills
/// the input map as project.godot would, and turns typed commands into frames and input.
/// </summary>
public static class Game
{
    /// <summary>
    /// Keyed by the Label object, so a label in a freshly loaded scene is printed even when its
    /// text matches a label from an earlier scene.
    /// </summary>
    private static readonly Dictionary<Label, string> Shown = new();

    /// <summary>
    /// Runs before Start or Run first touches Game, so every path below is in GD.Resources before
    /// the SceneTree constructor loads the main scene.
    /// </summary>
    static Game()
    {
        // One AudioStream object serves all four paths; players here keep only state, so nothing
        // needs to tell them apart.
        var sound = new AudioStream();
        foreach (var path in new[] { "res://music/bgm.ogg", "res://sounds/probe_launch.wav", "res://sounds/probe_lost2.wav", "res://sounds/collision.wav" })
        {
            GD.Resources[path] = sound;
        }
        // Each call stores a builder, not a node, so every Instantiate builds a new tree;
        // reloading a level therefore gives new objects.
        Scene("res://actors/Beacon.tscn", () => new Beacon());
        Scene("res://actors/Planet1.tscn", () => new CelestialBody { Scale = Vector2.One * 0.15f, Gravity = 10 });
        Scene("res://actors/ExpeditionMarker.tscn", () => new Node2D());
        // With adds the flare and player before the Probe is returned, so they are already
        // children when the Probe's _Ready runs after entering the tree.
        Scene("res://actors/Probe.tscn", () => With(
            new Probe { ThrustMultiplier = 2, FuelSeconds = 2, BatterySeconds = 10 },
            new Node2D { Name = "EngineFlare", Visible = false }, new AudioStreamPlayer()));

        // Set goes through Node.Set's reflection, so NextScreen may be a private field; an unknown
        // name throws ArgumentException only when the scene is instantiated.
        Scene("res://Title.tscn", () => With(Set(new ModalScreen(), "NextScreen", "res://Menu.tscn"),
            new Label { Name = "Title", Text = "LD59: probes, sub-space signals and hidden beacons. Press any key" }));
        Scene("res://Menu.tscn", () => With(new Control(), Set(new StartGameButton { Name = "StartGameButton" }, "MaxProbes", 6)));
        Scene("res://End.tscn", () => With(new ModalScreen(), new Label { Name = "End", Text = "Every beacon found. Thanks for playing!" }));
        Scene("res://Test1.tscn", () => With(new Test1(), Sun(), SignalMap(), new Control { Name = "LoadingCover" }, new Beacon()));

        // Arguments are number, planets, surface, space and directional beacons; Level 2, for
        // example, asks for 1 planet, 1 surface beacon, 1 space beacon and no directional one.
        Level(0, 0, 1, 0, 0, level =>
        {
            level.RandomizePlayerShipPosition = false;
            level.AddChild(new TutorialMessage { Name = "TutorialMessage", Text = "Press Space to launch a probe", Visible = false });
            level.AddChild(new TutorialTrigger { Message = "Arrow keys thrust the probe while its fuel lasts", Position = new(316, 324) });
        });
        Level(1, 0, 0, 1, 0);
        Level(2, 1, 1, 1, 0);
        Level(3, 2, 0, 0, 1, level => level.ExtraProbes = 2);
        Level(4, 2, 1, 0, 1, level => level.LevelMessage = "Level 4: this beacon sends its signal one way only");
        Level(5, 3, 0, 1, 1, level =>
        {
            level.BigSun = true;
            level.NextLevel = "res://End.tscn";
        });

        foreach (var (action, @event) in new (string, InputEvent)[]
        {
            ("launch_probe", Press(Key.Space)), ("t_left", Press(Key.Left)), ("t_right", Press(Key.Right)),
            ("t_up", Press(Key.Up)), ("t_down", Press(Key.Down)), ("cancel_expedition", Press(Key.Escape)),
            ("finish_sending_expedition", new InputEventMouseButton { ButtonIndex = MouseButton.Left }),
            ("restart_level", Press(Key.R)), ("cheat_reveal_whole_map", Press(Key.M)), ("cheat_skip_to_level_5", Press(Key.Key5)),
        })
        {
            // AddAction has to come first, because ActionAddEvent indexes the action list
            // directly.
            InputMap.AddAction(action);
            InputMap.ActionAddEvent(action, @event);
        }
    }

    public static SceneTree Start(string scene)
    {
        // The constructor already swaps in the scene and runs _Ready, but steps no _Process frame;
        // the labels printed here are the ones set up by then.
        var tree = new SceneTree(scene);
        ShowLabels(tree);
        return tree;
    }

    /// <summary>
    /// Runs one command: key NAME [FRAMES], click X Y, press NAME or wait FRAMES; then prints each
    /// visible label whose text changed.
    /// </summary>
    public static void Run(SceneTree tree, string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Stays 1 for "key NAME" with no count; the guard's int.TryParse overwrites it only when a
        // third word exists.
        int frames = 1;
        float x = 0, y = 0;
        switch (words)
        {
            // "key Right 2" pushes a Right press, steps 2 frames with Right held, then pushes the
            // release; an unparsable key name or count falls through to default.
            case ["key", var name, ..] when Enum.TryParse<Key>(name, out var key) && (words.Length == 2 || int.TryParse(words[2], out frames)):
                // Each PushInput runs _Input on every node and ends a frame, so a press can free
                // nodes or change scene before any waiting.
                tree.Root.PushInput(Press(key));
                Wait(tree, frames);
                tree.Root.PushInput(new InputEventKey { Keycode = key });
                break;
            // Invariant parsing makes "click 5.5 3" read the same under any locale.
            case ["click", var left, var top] when float.TryParse(left, CultureInfo.InvariantCulture, out x) && float.TryParse(top, CultureInfo.InvariantCulture, out y):
                // Press and release come at the same point with no frame in between; PushInput
                // also records the position as the viewport's mouse position.
                tree.Root.PushInput(new InputEventMouseButton { ButtonIndex = MouseButton.Left, Position = new(x, y), Pressed = true });
                tree.Root.PushInput(new InputEventMouseButton { ButtonIndex = MouseButton.Left, Position = new(x, y) });
                break;
            // Emits pressed straight on the first Button with that name under the root, then steps
            // one frame so a scene change the handler asked for is applied.
            case ["press", var name] when Util.FindChildByName<Button>(tree.Root, name) is { } button:
                button.EmitSignal("pressed");
                Wait(tree, 1);
                break;
            case ["wait", var count] when int.TryParse(count, out frames):
                Wait(tree, frames);
                break;
            default:
                // Returns before ShowLabels, so a skipped command prints only this line.
                Console.WriteLine($"Unknown command, skipped: {line}");
                return;
        }
        ShowLabels(tree);
    }

    // Each frame takes 1/60 s of real time, so the scripts' DateTime delays behave as in the game.
    private static void Wait(SceneTree tree, int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            tree.Step();
            // 1000 / 60 is integer division, giving 16 ms, slightly under the 1/60 s delta that
            // Step passes.
            Thread.Sleep(1000 / 60);
        }
    }

    private static void ShowLabels(SceneTree tree)
    {
        // Labels that are hidden or empty are skipped; one shown again with its last printed text
        // is not printed twice.
        foreach (var label in Util.FindChildrenByType<Label>(tree.Root).Where(it => it.Visible && it.Text != ""))
        {
            // A label never printed gives null, which differs from any non-empty text, so its
            // first appearance always prints.
            if (Shown.GetValueOrDefault(label) != label.Text)
            {
                Shown[label] = label.Text;
                Console.WriteLine($"{label.Name}: {label.Text}");
            }
        }
    }

    private static void Level(int number, int planets, int surfaceBeacons, int spaceBeacons, int directionalBeacons, Action<Level> configure = null) =>
        Scene($"res://maps/Level{number}.tscn", () =>
        {
            // The ship at (296, 324) sits 280 units left of the sun at (576, 324).
            var level = With(new Level(), Sun(), new PlayerShip { Position = new(296, 324) }, SignalMap(), new Control { Name = "LoadingCover" },
                new ExpeditionButton { Name = "ExpeditionButton" }, new Label { Name = "ExpeditionLabel", Visible = false },
                new Label { Name = "OutcomeLabel", Visible = false }, new Label { Name = "ProceedLabel", Text = "Press any key to continue", Visible = false },
                new LevelInfo { Name = "LevelInfo", Text = $"Level {number}: launch probes, read the signal map, then send expeditions to the beacons" },
                new ProbeStatusLabel { Name = "ProbeStatusLabel" });
            // Counts are set by name before configure runs and before the scene enters the tree,
            // so configure can override them and _Ready sees the final values.
            level.Set("NumPlanets", planets);
            level.Set("NumSurfaceBeacons", surfaceBeacons);
            level.Set("NumSpaceBeacons", spaceBeacons);
            level.Set("NumDirectionalBeacons", directionalBeacons);
            configure?.Invoke(level);
            return level;
        });

    /// <summary>
    /// (576, 324) is the centre of the 1152 by 648 window.
    /// </summary>
    private static CelestialBody Sun() => new() { Name = "Sun", Position = new(576, 324), Scale = Vector2.One * 0.4f, Gravity = 100 };

    // The 4096-wide placeholder art is scaled to span the 1152-wide screen.
    private static SignalMap SignalMap() => new() { Texture = new PlaceholderTexture2D { Size = new(4096, 4096) }, Scale = Vector2.One * 1152 / 4096 };

    private static InputEventKey Press(Key key) => new() { Keycode = key, Pressed = true };

    /// <summary>
    /// The path goes into the factory so that Instantiate stamps it as SceneFilePath, which scene
    /// checks compare.
    /// </summary>
    private static void Scene(string path, Func<Node> build) => GD.Resources[path] = new PackedScene(path, build);

    private static T Set<T>(T node, string property, object value) where T : Node
    {
        node.Set(property, value);
        return node;
    }

    /// <summary>
    /// The node is in no tree yet, so no _Ready runs here; children get theirs before the parent
    /// once the scene joins the root.
    /// </summary>
    private static T With<T>(T node, params Node[] children) where T : Node
    {
        foreach (var child in children) node.AddChild(child);
        return node;
    }
}
