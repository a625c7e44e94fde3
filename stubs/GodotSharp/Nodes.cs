// Stands in for Godot's engine and C# API: the node tree, the scene tree and its frame and input walks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Godot;

public class Node
{
    public enum ProcessModeEnum { Inherit, Pausable, Always }

    internal Node Parent;
    internal SceneTree Tree;
    private readonly List<Node> Children = new();
    private bool IsReady;

    public StringName Name { get; set; }
    public ProcessModeEnum ProcessMode { get; set; }
    public string SceneFilePath { get; set; } = "";

    public Node() => Name = GetType().Name;

    public List<Node> GetChildren() => new(Children);
    public SceneTree GetTree() => Tree;
    public Viewport GetViewport() => Tree?.Root;
    public Window GetWindow() => Tree?.Root;

    public void AddChild(Node node)
    {
        node.Parent = this;
        Children.Add(node);
        if (Tree != null) node.Enter(Tree);
    }

    public void QueueFree()
    {
        if (Tree != null) Tree.FreeQueue.Add(this);
        else Free();
    }

    public virtual void _Ready() { }
    public virtual void _Process(double delta) { }
    public virtual void _Input(InputEvent @event) { }

    /// <summary>
    /// Sets an exported field or property, private ones too, as the scene loader does.
    /// </summary>
    public void Set(string property, object value)
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        for (var type = GetType(); type != null; type = type.BaseType)
        {
            if (type.GetField(property, Flags) is { } field) { field.SetValue(this, value); return; }
            if (type.GetProperty(property, Flags) is { } prop) { prop.SetValue(this, value); return; }
        }
        throw new ArgumentException($"{GetType().Name} has no property {property}");
    }

    // A node gets _Ready once, after its children have had theirs.
    internal void Enter(SceneTree tree)
    {
        Tree = tree;
        foreach (var child in GetChildren()) child.Enter(tree);
        if (!IsReady)
        {
            IsReady = true;
            _Ready();
        }
    }

    internal void Free()
    {
        Parent?.Children.Remove(this);
        Parent = null;
        foreach (var node in Walk()) node.Tree = null;
    }

    internal IEnumerable<Node> Walk() => Children.SelectMany(child => child.Walk()).Prepend(this);

    internal bool CanProcess()
    {
        var node = this;
        while (node.ProcessMode == ProcessModeEnum.Inherit && node.Parent != null) node = node.Parent;
        return !Tree.Paused || node.ProcessMode == ProcessModeEnum.Always;
    }
}

public class CanvasItem : Node
{
    public bool Visible { get; set; } = true;
    public Color Modulate { get; set; } = Colors.White;
    public Color SelfModulate { get; set; } = Colors.White;
}

/// <summary>
/// The global position and rotation add the parent Node2D's; its rotation and scale don't turn or
/// stretch the child.
/// </summary>
public class Node2D : CanvasItem
{
    public Vector2 Position { get; set; }
    public float Rotation { get; set; }
    public Vector2 Scale { get; set; } = Vector2.One;

    public Vector2 GlobalPosition
    {
        get => Position + ((Parent as Node2D)?.GlobalPosition ?? Vector2.Zero);
        set => Position = value - ((Parent as Node2D)?.GlobalPosition ?? Vector2.Zero);
    }

    public float GlobalRotation
    {
        get => Rotation + ((Parent as Node2D)?.GlobalRotation ?? 0);
        set => Rotation = value - ((Parent as Node2D)?.GlobalRotation ?? 0);
    }

    public void Rotate(float radians) => Rotation += radians;
}

public class Sprite2D : Node2D
{
    public Texture2D Texture { get; set; }
}

public class Control : CanvasItem { }

public class Label : Control
{
    public string Text { get; set; } = "";
}

public class Button : Control
{
    public event Action Pressed;

    public void EmitSignal(StringName signal)
    {
        if (signal.ToString() == "pressed") Pressed?.Invoke();
    }
}

/// <summary>
/// There is no sound device: a player keeps its state and nothing more.
/// </summary>
public class AudioStreamPlayer : Node
{
    public AudioStream Stream { get; set; }
    public float VolumeDb { get; set; }
    public bool Playing { get; set; }
#pragma warning disable CS0067 // no sound ever finishes here
    public event Action Finished;
#pragma warning restore CS0067

    public void Play() => Playing = true;
}

public class Viewport : Node
{
    private Vector2 MousePosition;

    public Vector2 GetMousePosition() => MousePosition;

    public void PushInput(InputEvent @event)
    {
        if (@event is InputEventMouseButton button) MousePosition = button.Position;
        Input.Track(@event);
        Tree.Dispatch(Walk().Reverse(), node => node._Input(@event));
    }
}

public class Window : Viewport
{
    public Vector2I Size { get; set; } = new(1152, 648);

    public void MoveToCenter() { }
}

public class SceneTree
{
    internal readonly List<Node> FreeQueue = new();
    private string PendingScene;

    public Window Root { get; } = new() { Name = "root" };
    public Node CurrentScene { get; set; }
    public bool Paused { get; set; }

    /// <summary>
    /// Starts with the main scene loaded, as the engine does.
    /// </summary>
    public SceneTree(string mainScene)
    {
        Root.Enter(this);
        ChangeSceneToFile(mainScene);
        EndFrame();
    }

    public void ChangeSceneToFile(string path) => PendingScene = path;

    /// <summary>
    /// One frame: _Process on each node in tree order.
    /// </summary>
    public void Step(double delta = 1.0 / 60) => Dispatch(Root.Walk(), node => node._Process(delta));

    /// <summary>
    /// Calls each node that is still in the tree and may process, over a snapshot taken first, so
    /// nodes added or freed meanwhile don't break the walk; then ends the frame.
    /// </summary>
    internal void Dispatch(IEnumerable<Node> nodes, Action<Node> call)
    {
        foreach (var node in nodes.ToList())
        {
            if (node.Tree == this && node.CanProcess()) call(node);
        }
        EndFrame();
    }

    private void EndFrame()
    {
        FreeQueued();
        if (PendingScene == null) return;
        CurrentScene?.Free();
        CurrentScene = GD.Load<PackedScene>(PendingScene).Instantiate<Node>();
        PendingScene = null;
        Root.AddChild(CurrentScene);
        FreeQueued();
    }

    private void FreeQueued()
    {
        foreach (var node in FreeQueue.ToList()) node.Free();
        FreeQueue.Clear();
    }
}
