using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A game started as the host starts it, in a fresh data folder, driven by typed commands.
public class Play : IDisposable
{
	/// <summary>
	/// A new folder per game, so no Save.txt carries from one test to the next.
	/// </summary>
	public readonly string DataPath = Path.Combine(Path.GetTempPath(), "bubbleparty-tests", Guid.NewGuid().ToString("N"));
	public Game Game;
	StringWriter output = new StringWriter();

	public Play(SystemLanguage language = SystemLanguage.English, int seed = 1, Action<string> before = null)
	{
		Directory.CreateDirectory(DataPath);
		// `before` runs after the folder exists and before the game starts, so a Save.txt it
		// writes is read at start.
		if (before != null)
		{
			before(DataPath);
		}
		// A fixed seed, 1 by default, keeps the bubble field the same from run to run.
		Game = new Game(DataPath, language, 640, 960, seed);
		Game.Start(output);
	}

	// runs the commands, one a line, and answers what they printed
	public string Do(string commands)
	{
		StringWriter writer = new StringWriter();
		foreach (string line in commands.Split('\n'))
		{
			Game.Run(line, writer);
		}
		// Everything every Do printed is also kept for All.
		output.Write(writer.ToString());
		// A command that prints "error:" fails the test at that call.
		Assert.DoesNotContain("error:", writer.ToString());
		return writer.ToString();
	}

	public string All { get { return output.ToString(); } }

	public string Save { get { return File.ReadAllText(Path.Combine(DataPath, "Save.txt")); } }

	// from the title screen to the power player screen on a first run, past the IAP notice and the patty gift
	public void ToPlayerScreen()
	{
		Do("tap Play\ntap Yes\ntap Yes\nwait 3");
	}

	// for `before`: a Save.txt as the game writes it, last played at lastTime, with these patties and weekly, monthly and all-time high scores
	public static Action<string> Saved(DateTime lastTime, int patties, int weekly = 0, int monthly = 0, int allTime = 0)
	{
		// ToBinary stores the DateTime as the long that DateTime.FromBinary reads back. Only index
		// 0 of players and environments is owned.
		return dataPath => File.WriteAllText(Path.Combine(dataPath, "Save.txt"), "{ \"settings\": {\"music\": 1, \"sfx\": 1}, \"level\": 1, \"current_score\": 0, \"total_score\": 0, \"games_played\": 1, \"lastTime\": "
			+ lastTime.ToBinary() + ", \"dailyTime\": " + lastTime.ToBinary() + ", \"weekly\": " + weekly + ", \"monthly\": " + monthly + ", \"allTime\": " + allTime
			+ ", \"userEnvironments\": [0], \"userPlayers\": [0], \"patties\": " + patties + " }");
	}

	public void Dispose()
	{
		// Removes the folder with everything the game wrote into it.
		Directory.Delete(DataPath, true);
	}
}
