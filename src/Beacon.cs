/*
 * Sprite that spins one radian per second, even while the scene tree is paused.
 */
using Godot;

public partial class Beacon : Sprite2D
{
    public bool IsDirectional;

    public override void _Ready()
    {
        base._Ready();
        ProcessMode = ProcessModeEnum.Always;
    }

    public override void _Process(double delta)
    {
        base._Process(delta);

        Rotate((float)delta);
    }
} 
