/*
 * Ship sprite that turns each frame to face the node named Sun and, on the launch action, spawns a
 * probe at its own position while probes remain.
 */
using Godot;

public partial class PlayerShip : Sprite2D
{
	public static int BaseProbes = 20;
    public int LevelSpecificBaseProbes;
	/// <summary>
	/// Decremented on each launch; once it reaches zero, further launch presses are ignored.
	/// </summary>
	public int ProbesLeft;
	public override void _Ready()
	{
		base._Ready();
	}

	public override void _Process(double delta)
	{
		base._Process(delta);
		
		// Always point towards the sun
		GlobalRotation = GlobalPosition.AngleToPoint(Util.FindChildByName<CelestialBody>(GetTree().CurrentScene, "Sun").GlobalPosition);
	}

	public override void _Input(InputEvent @event)
	{
		base._Input(@event);

		if (@event.IsActionPressed("launch_probe"))
		{
			if (ProbesLeft > 0)
			{
				GD.Print("Probe launch!");
                                Probe probe = GD.Load<PackedScene>("res://actors/Probe.tscn").Instantiate<Probe>();
                                // Added to the current scene rather than the ship, so the probe's
                                // motion doesn't follow the ship's rotation.
                                GetTree().CurrentScene.AddChild(probe);
                                probe.GlobalPosition = GlobalPosition;
                                ProbesLeft--;
			}
		}
		
	}

}
