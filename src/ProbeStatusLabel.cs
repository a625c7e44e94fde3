/*
 * Rewrites the label every frame with the probe counts, plus the live probe's battery and fuel or
 * a launch hint.
 */
using Godot;

/// <summary>
/// ProbeStatusLabel.cs Displays information about the probe
/// </summary>
public partial class ProbeStatusLabel : Label
{
	public override void _Process(double delta)
	{
		base._Process(delta);
		PlayerShip ship = Util.FindChildByType<PlayerShip>(GetTree().CurrentScene);
		string probeInfo = $"Probe Status\nProbes Remaining: {ship.ProbesLeft}/{ship.LevelSpecificBaseProbes}\n";
		Probe probe = Util.FindChildByType<Probe>(GetTree().CurrentScene);
		if (probe != null) 
		{ 
			// The 0.# format shows at most one decimal, so 4.56 displays as 4.6 and 12.0 as 12.
			Text = $"{probeInfo}Battery: {probe.BatterySeconds:0.#}s\nFuel: {probe.FuelSeconds:0.#}s";
		}
		else 
		{ 
			Text = $"{probeInfo}Launch Probe with Spacebar";
		}
	}
}
