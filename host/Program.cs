// The start: loads the Home scene, runs frames until the game is idle, prints the screen, then
// reads one tap a line from standard input (see Game.Command) until the input ends or the game
// quits.
using System;
using UnityEngine;

public static class Program
{
	public static int Main()
	{
		Game.Start();
		Game.Settle();
		Console.WriteLine(Game.Screen());
		string line;
		while (!Player.QuitRequested && (line = Console.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) { continue; }
			Console.WriteLine("> " + line);
			string problem = Game.Command(line);
			if (problem != null) { Console.WriteLine("! " + problem); }
			Console.WriteLine(Game.Screen());
		}
		if (Player.QuitRequested) { Console.WriteLine("[quit]"); }
		return 0;
	}
}
