/*
 * Sets up a level when its scene loads. It places the player ship on a random point 280 units from
 * the node named Sun and spawns planets on rings around that Sun. It then scatters beacons and
 * sizes the ship's probe budget from the beacon counts. Optionally it shows a level message and
 * changes the Sun's gravity, tint and scale. A restart_level action reloads the current scene from
 * its file.
 */
using Godot;

/// <summary>
/// Level.cs Main script for levels that need contextual places to put solar objects and that display their message
/// </summary>
public partial class Level : Node2D
{
	[Export] private int NumPlanets;
	[Export] private int NumSurfaceBeacons;
	[Export] private int NumSpaceBeacons;
	[Export] private int NumDirectionalBeacons;
	[Export] public string NextLevel;
	[Export] public bool RandomizePlayerShipPosition = true;
	[Export] public string LevelMessage = null;
	[Export] public bool BigSun = false;
	[Export] public int ExtraProbes = 0;
	public override void _Ready()
	{
		base._Ready();
		LD59Utils.FixWindowSize(this);

		float radialAngle = Util.RandF(0, Mathf.Pi * 2);
		// The ship is used below even when its position is not randomized, so the current scene
		// must contain a PlayerShip.
		PlayerShip ship = Util.FindChildByType<PlayerShip>(GetTree().CurrentScene);
		if (RandomizePlayerShipPosition) ship.Position = Util.FindChildByName<CelestialBody>(GetTree().CurrentScene, "Sun").GlobalPosition + new Vector2(Mathf.Cos(radialAngle), Mathf.Sin(radialAngle)) * 280;

		float planetDistance = 60;
		for (int i = 0; i < NumPlanets; i++)
		{
			float angle = Util.RandF(0, Mathf.Pi * 2);
			Node2D planet = GD.Load<PackedScene>("res://actors/Planet1.tscn").Instantiate<Node2D>();
			GetTree().CurrentScene.AddChild(planet);
			// After ten failed tries the last angle is kept, so a planet can still end up within
			// 40 units of the ship.
			for (int j = 0; j < 10; j++) //Try to find a planet placement that doesn't overlap with player
			{
				planet.GlobalPosition = Util.FindChildByName<CelestialBody>(GetTree().CurrentScene, "Sun").GlobalPosition + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * planetDistance;
				if (ship.GlobalPosition.DistanceTo(planet.GlobalPosition) > 40) break;
				angle = Util.RandF(0, Mathf.Pi * 2);
			}
			// Each planet sits one ring further out: the first at 60 units, then 120, then 180.
			planetDistance += 60;
		}

		//Place beacons
		for (int i = 0; i < NumSurfaceBeacons; i++) LD59Utils.PlaceRandomBeacon(this);
		for (int i = 0; i < NumSpaceBeacons; i++) LD59Utils.PlaceRandomSpaceBeacon(this);
		for (int i = 0; i < NumDirectionalBeacons; i++) LD59Utils.PlaceRandomSpaceBeacon(this, true);
		// Integer division rounds half of BaseProbes down; with BaseProbes 10, two surface
		// beacons, one space beacon and no extras, the budget is 5 * 4 = 20.
		ship.LevelSpecificBaseProbes = (PlayerShip.BaseProbes / 2) * (1 + NumSurfaceBeacons + NumSpaceBeacons + NumDirectionalBeacons) + ExtraProbes;
		ship.ProbesLeft = ship.LevelSpecificBaseProbes;

		// Only null is skipped; an empty message still overwrites the label.
		if (LevelMessage != null)
		{
			Label levelInfoLabel = Util.FindChildByName<Label>(this, "LevelInfo");
			levelInfoLabel.Text = LevelMessage;
		}
		if (BigSun)
		{
			CelestialBody sun = Util.FindChildByName<CelestialBody>(GetTree().CurrentScene, "Sun");
			sun.Gravity = 25;
			sun.SelfModulate = new Color(1f, 0.64f, 0.64f); // Light red
			sun.Scale = new Vector2(0.3f, 0.3f);
		}
	}

	public override void _Input(InputEvent @event)
	{
		base._Input(@event);
		if (@event.IsActionPressed("restart_level"))
		{
			GD.Print("Reloading level, loading " + GetTree().CurrentScene.SceneFilePath);
			// Reloading from the scene file rebuilds the level, so ship position, planets and
			// beacons are randomized again.
			GetTree().ChangeSceneToFile(GetTree().CurrentScene.SceneFilePath);
		}
	}
}
