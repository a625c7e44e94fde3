// Starts the game at res://Title.tscn, or at the scene named, and reads one command a line.
var tree = Game.Start(args.Length > 0 ? args[0] : "res://Title.tscn");
string line;
while ((line = System.Console.ReadLine()) != null)
{
    Game.Run(tree, line);
}
