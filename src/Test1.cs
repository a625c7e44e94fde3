/*
 * Removes every Beacon from the current scene after fixing the window size, then places one random
 * beacon.
 */
using Godot;

public partial class Test1 : Node2D
{
	public override void _Ready()
	{
		base._Ready();
		LD59Utils.FixWindowSize(this);

		foreach (var b in Util.FindChildrenByType<Beacon>(GetTree().CurrentScene))
		{
			b.QueueFree();
		}
		LD59Utils.PlaceRandomBeacon(this);
	}

}
