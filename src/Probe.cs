/*
 * Launched probe that each frame falls under gravity, steers with four directional inputs while
 * fuel lasts, and reveals the signal map at its position. It is freed when its battery runs out,
 * when it leaves the 1152x648 area, or when it enters a celestial body.
 */
using Godot;

public partial class Probe : Sprite2D
{
	private Vector2 Velocity;
	[Export] public float ThrustMultiplier; 
	[Export] public float GravityMultiplier = 1.0f;
	
	
	[Export] public double FuelSeconds;
	[Export] public double BatterySeconds;

    public override void _Ready()
    {
        base._Ready();
        Util.SpawnOneShotSound("res://sounds/probe_launch.wav", this, 0f);
    }

    public override void _Process(double delta)
	{
		base._Process(delta);
		// Leaving the screen rectangle zeroes the battery, so the check below frees the probe in
		// this same frame.
		if (GlobalPosition.X < 0 || GlobalPosition.Y < 0 || GlobalPosition.X > 1152 || GlobalPosition.Y > 648)
		{
			BatterySeconds = 0;
		}
		// Gravity updates the velocity before the move, so the pull already acts in this frame.
		Velocity += LD59Utils.ApplyGravity(this, GlobalPosition) * (float)delta * GravityMultiplier;
		GlobalPosition += Velocity * (float)delta * 160;
		BatterySeconds -= delta;

		if (BatterySeconds <= 0)
		{
			QueueFree();
			Util.SpawnOneShotSound("res://sounds/probe_lost2.wav", this, 0f);
		}

		var thrustVelocity = new Vector2(
			Input.GetAxis("t_left", "t_right"), 
			Input.GetAxis("t_up", "t_down"));
		var flare = Util.FindChildByName<Node2D>(this, "EngineFlare");
		if (thrustVelocity.Length() > 0 && FuelSeconds > 0)
		{
			// Normalizing keeps diagonal thrust as strong as straight thrust, e.g. (1,1) becomes
			// about (0.71,0.71).
			thrustVelocity = thrustVelocity.Normalized();

			Velocity += thrustVelocity * ThrustMultiplier * (float)delta;
			FuelSeconds -= delta;

			// engine sound on
			if (!Util.FindChildByType<AudioStreamPlayer>(this).Playing)
			{
				Util.FindChildByType<AudioStreamPlayer>(this).Playing = true;
			}

			// flare on
			flare.Visible = true;
			flare.GlobalRotation = Vector2.Zero.AngleToPoint(thrustVelocity);
		}
		else // no input, turn sounds off
		{

			Util.FindChildByType<AudioStreamPlayer>(this).Playing = false;
			flare.Visible = false;

		}

		// Fuel can dip below zero by one frame's delta, so clamp it back to zero.
		if (FuelSeconds < 0)
		{
			FuelSeconds = 0;
		}

		var map = Util.FindChildByType<SignalMap>(GetTree().CurrentScene);
		if (map != null)
		{
			map.RevealLocation(GlobalPosition);
		}

		// check collisions
		var bodies = Util.FindChildrenByType<CelestialBody>(GetTree().CurrentScene);
		foreach (var body in bodies)
		{
			if (body.GlobalPosition.DistanceTo(GlobalPosition) < body.Radius)
			{
                Util.SpawnOneShotSound("res://sounds/collision.wav", this, 0f);
                QueueFree();
			}
		}
		
		GlobalRotation = Vector2.Zero.AngleToPoint(Velocity);
    }
}
