// Stands in for Godot's engine and C# API: input events, the input map and the keys held down.
using System.Collections.Generic;
using System.Linq;

namespace Godot;

/// <summary>
/// Members number from 0 here, while Godot's Key values are key codes (Space is 32), so a Key cast
/// to int differs.
/// </summary>
public enum Key { Space, Escape, R, M, Key5, Left, Right, Up, Down }

public enum MouseButton { Left = 1 }

public class InputEvent : Resource
{
    public bool IsActionPressed(StringName action) => IsDown && InputMap.Events(action).Any(IsLike);

    internal virtual bool IsDown => false;
    internal virtual bool IsLike(InputEvent other) => false;
}

public class InputEventKey : InputEvent
{
    public Key Keycode { get; set; }
    public bool Pressed { get; set; }

    internal override bool IsDown => Pressed;
    internal override bool IsLike(InputEvent other) => other is InputEventKey key && key.Keycode == Keycode;
}

public class InputEventMouseButton : InputEvent
{
    public MouseButton ButtonIndex { get; set; }
    public Vector2 Position { get; set; }
    public bool Pressed { get; set; }

    internal override bool IsDown => Pressed;
    internal override bool IsLike(InputEvent other) => other is InputEventMouseButton button && button.ButtonIndex == ButtonIndex;
}

/// <summary>
/// The actions and their events, as project.godot would hold them; the start fills it.
/// </summary>
public static class InputMap
{
    private static readonly Dictionary<string, List<InputEvent>> Actions = new();

    public static void AddAction(StringName action) => Actions.TryAdd(action, new());
    /// <summary>
    /// Adding an event to an action not yet added throws KeyNotFoundException here; Godot reports
    /// an error instead.
    /// </summary>
    public static void ActionAddEvent(StringName action, InputEvent @event) => Actions[action].Add(@event);

    internal static IEnumerable<InputEvent> Events(StringName action) => Actions.GetValueOrDefault(action) ?? new();
}

public static class Input
{
    private static readonly HashSet<Key> Held = new();

    public static float GetAxis(StringName negativeAction, StringName positiveAction) => Strength(positiveAction) - Strength(negativeAction);

    private static float Strength(StringName action) =>
        InputMap.Events(action).Any(it => it is InputEventKey key && Held.Contains(key.Keycode)) ? 1 : 0;

    internal static void Track(InputEvent @event)
    {
        if (@event is InputEventKey { Pressed: true } down) Held.Add(down.Keycode);
        else if (@event is InputEventKey up) Held.Remove(up.Keycode);
    }
}
