/*
 * Round body sprite whose radius scales with X, e.g. scale 0.5 gives 64.
 */
using Godot;

public partial class CelestialBody : Sprite2D
{
	public float Radius => Scale.X * 128;
	[Export] public float Gravity;
}
