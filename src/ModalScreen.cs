using Godot;
using System;

/// <summary>
/// ModalScreen.cs Dismissable modal
/// </summary>
public partial class ModalScreen : Control
{
	[Export] private string NextScreen; // Path to next level
	private DateTime StartTime; //Used to defer showing screen until sufficient time has passed to prevent instantly skipping modal if you still mouse clicking on something

	public override void _Ready()
	{
		base._Ready();
		// Always keeps input handled while the scene tree is paused.
		ProcessMode = ProcessModeEnum.Always;
		StartTime = DateTime.Now;
		LD59Utils.FixWindowSize(this);
	}

	public override void _Input(InputEvent @event)
	{
		base._Input(@event);
		if (@event is InputEventMouseButton || @event is InputEventKey)
		{
			if (NextScreen?.Length > 0) 
			{
				// Input within 0.3 seconds of appearing is ignored, so a click still held from the
				// previous screen does not skip this one.
				if ((DateTime.Now - StartTime).TotalSeconds > 0.3) 
				{
					GD.Print("Go to next level "+NextScreen);
					GetTree().ChangeSceneToFile(NextScreen);
				}
			}
			LD59Utils.PlayMusicIfNeeded(this);
		}
		if (OS.IsDebugBuild() && @event.IsActionPressed("cheat_skip_to_level_5"))
		{
			GetTree().ChangeSceneToFile("res://maps/Level5.tscn");
		}
	}

}
