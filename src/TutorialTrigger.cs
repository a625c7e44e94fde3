/*
 * When any Probe comes within 25 units, puts Message into the TutorialMessage label and frees this
 * trigger.
 */
using Godot;

public partial class TutorialTrigger : Node2D
{
	[Export]
	public string Message;
	public override void _Process(double delta)
	{
		base._Process(delta);

		foreach (var it in Util.FindChildrenByPredicate<Probe>(GetTree().CurrentScene, it => it.GlobalPosition.DistanceTo(this.GlobalPosition) < 25, 10))
		{			
			var tutorial_message = Util.FindChildByName<Label>(GetTree().CurrentScene, "TutorialMessage", 10);
			tutorial_message.Text = Message;
			// Deferred, so the loop still finishes this frame.
			QueueFree();
		}
	}
}
