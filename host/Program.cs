// The start of SpongeBob Bubble Party without Unity. This program plays the part of the Unity
// player and of the game's scenes: it builds the objects the scenes and prefabs held (Scene.cs) on
// the engine stand-in, runs the frames, and turns the commands a person types, one a line, into
// touches, key presses and the like (Game.cs), printing what the screen shows.
//
//   dotnet run --project host [-- [--data DIR] [--language LANGUAGE] [--screen WxH] [--seed N] [COMMANDFILE]]
//
// Settings, each also from an environment variable: BUBBLEPARTY_DATA, the data folder (Save.txt;
// default ~/.bubbleparty), BUBBLEPARTY_LANGUAGE, the system language (English, German, Dutch or
// French; default English), BUBBLEPARTY_SCREEN, the screen size in pixels (default 640x960), and
// BUBBLEPARTY_SEED, the seed of the game's random numbers (a run with the same seed and commands
// repeats; default: chosen, and printed). Commands come from COMMANDFILE, else standard input.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		Dictionary<string, string> settings = new Dictionary<string, string>();
		settings["data"] = Environment.GetEnvironmentVariable("BUBBLEPARTY_DATA") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".bubbleparty");
		settings["language"] = Environment.GetEnvironmentVariable("BUBBLEPARTY_LANGUAGE") ?? "English";
		settings["screen"] = Environment.GetEnvironmentVariable("BUBBLEPARTY_SCREEN") ?? "640x960";
		settings["seed"] = Environment.GetEnvironmentVariable("BUBBLEPARTY_SEED") ?? (Environment.TickCount & 0xffff).ToString();
		string commandFile = null;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i].StartsWith("--") && i + 1 < args.Length)
			{
				settings[args[i].Substring(2)] = args[++i];
			}
			else
			{
				commandFile = args[i];
			}
		}

		string[] size = settings["screen"].Split('x');
		SystemLanguage language = (SystemLanguage)Enum.Parse(typeof(SystemLanguage), settings["language"], true);
		Console.WriteLine("SpongeBob Bubble Party: data " + Path.GetFullPath(settings["data"]) + ", language " + language
			+ ", screen " + settings["screen"] + ", seed " + settings["seed"]);
		Console.WriteLine("commands: " + Game.Commands);
		Game game = new Game(Path.GetFullPath(settings["data"]), language, int.Parse(size[0]), int.Parse(size[1]), int.Parse(settings["seed"]));
		game.Start(Console.Out);

		TextReader input = commandFile == null ? Console.In : new StreamReader(commandFile);
		string line;
		while ((line = input.ReadLine()) != null && game.Run(line, Console.Out))
		{
		}
	}
}
