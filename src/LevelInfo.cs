using Godot;
using System;

public partial class LevelInfo : Label
{
	bool StartTimeSet;
	DateTime StartTime;
	// Called when the node enters the scene tree for the first time.
	public override void _Ready()
	{
		base._Ready();
	}

	// Called every frame. 'delta' is the elapsed time since the previous frame.
	public override void _Process(double delta)
	{
		base._Process(delta);

		// The start time is taken on the first processed frame, so input arriving before then is
		// ignored.
		if (!StartTimeSet) {
			StartTime = DateTime.Now;
			StartTimeSet = true;
		}
	}

	public override void _Input(InputEvent @event)
	{
		base._Input(@event);

		if (StartTimeSet)
		{
			var diff = DateTime.Now - StartTime;
			// Input within 0.1 s of that first frame doesn't dismiss the label, so input arriving
			// as the level opens is skipped.
			if (diff.TotalSeconds > 0.1) {
				if (@event is InputEventKey || @event is InputEventMouseButton) {
					QueueFree();
					
					// Not every scene has a hint label, so a missing one is skipped.
					var tutorial_message = Util.FindChildByName<Label>(GetTree().CurrentScene, "TutorialMessage", 10);
					if (tutorial_message != null){
						tutorial_message.Visible = true;
					}
				}
			}
		}
	}

}
