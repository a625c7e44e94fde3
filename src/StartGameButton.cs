using Godot;

public partial class StartGameButton : Button
{
	// Called when the node enters the scene tree for the first time.
	public override void _Ready()
	{
		base._Ready();

		
		Pressed += delegate
		{				
			// Set before any scene change, so the loaded level starts with this probe count.
			PlayerShip.BaseProbes = MaxProbes;
			GD.Print($"Max probes set to {MaxProbes}");

			// First time playing should load the tutorial level...
			var config = LD59Utils.LoadConfig(); 			
			// The flag is saved before loading the tutorial, so later presses skip it.
			if (!config.HasSeenTutorial){
				config.HasSeenTutorial = true;
				LD59Utils.SaveConfig(config);
				GetTree().ChangeSceneToFile("res://maps/Level0.tscn");
			}
			else if (FirstLevelOverride?.Length > 0){	
				GD.Print("FirstLevelOverride=" + FirstLevelOverride);
				GetTree().ChangeSceneToFile(FirstLevelOverride);
			}
			else
			{
				GD.Print("ChangeSceneToFile(res://maps/Level1.tscn)");
				GetTree().ChangeSceneToFile("res://maps/Level1.tscn");
			}		
		};
	}

	[Export]
	private int MaxProbes;

	[Export]
	private string FirstLevelOverride;
}
