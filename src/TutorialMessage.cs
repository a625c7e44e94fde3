using Godot;

public partial class TutorialMessage : Label
{

}
