using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DG.Tweening;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// a bubble as the `bubbles` command prints it: number, kind, type, position, the neighbours it lists
public class Bub
{
	public int N;
	public string Kind;
	public int Type;
	public float X, Y;
	public List<int> Next;

	public float To(Bub b) { return (float)Math.Sqrt((X - b.X) * (X - b.X) + (Y - b.Y) * (Y - b.Y)); }
	public bool Power { get { return Type >= 4 && Type < 7; } }
	public override string ToString() { return N + " " + Kind + " (" + Type + ") at " + X + "," + Y + ": " + string.Join(" ", Next); }
}

// the field as a person reads it, and the chains the game's rules join (BubbleManager.GetBubbleNeighbors):
// one kind, with the Krabby Patty and the multipliers (types below MagnetPower, 4) joining any kind
public static class Field
{
	public static List<Bub> Read(Play p)
	{
		List<Bub> field = new List<Bub>();
		foreach (Match m in Regex.Matches(p.Do("bubbles"), @"^\s+(\d+) (\S+)\s+\(\s*(\d+)\) at\s*(-?[\d.]+),\s*(-?[\d.]+):(.*)$", RegexOptions.Multiline))
		{
			field.Add(new Bub
			{
				N = int.Parse(m.Groups[1].Value), Kind = m.Groups[2].Value, Type = int.Parse(m.Groups[3].Value),
				X = float.Parse(m.Groups[4].Value, CultureInfo.InvariantCulture), Y = float.Parse(m.Groups[5].Value, CultureInfo.InvariantCulture),
				Next = m.Groups[6].Value.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList()
			});
		}
		return field;
	}

	public static bool Joins(int current, int next)
	{
		// Same kind always joins; a patty or multiplier (below 4) joins anything; a wildcard-led
		// chain takes any character (7 and up); power-ups (4 to 6) join only their own type.
		return next == current || next < 4 || (current < 4 && next >= 7);
	}

	// the longest chain a finger can draw (up to max), every bubble in it passing ok
	public static List<Bub> Longest(List<Bub> field, Func<Bub, bool> ok, int max = 9)
	{
		List<Bub> best = new List<Bub>();
		foreach (Bub b in field.Where(b => !b.Power && ok(b)))
		{
			Walk(field, new List<Bub> { b }, b.Type, ok, max, ref best);
		}
		return best;
	}

	static void Walk(List<Bub> field, List<Bub> path, int current, Func<Bub, bool> ok, int max, ref List<Bub> best)
	{
		// The path is copied because it is changed again when the walk backtracks.
		if (path.Count > best.Count)
		{
			best = new List<Bub>(path);
		}
		// Stopping at max cuts the search short, which is otherwise exhaustive and grows quickly
		// with the length of the chain.
		if (best.Count >= max)
		{
			return;
		}
		foreach (int n in path[path.Count - 1].Next)
		{
			Bub b = field.Find(x => x.N == n);
			if (b != null && !path.Contains(b) && ok(b) && Joins(current, b.Type))
			{
				path.Add(b);
				// While the chain's kind is still a wildcard (below 4), the first bubble joined
				// sets it, so patty, 8, 9 is refused once 8 has fixed the kind.
				Walk(field, path, current < 4 ? b.Type : current, ok, max, ref best);
				path.RemoveAt(path.Count - 1);
			}
		}
	}

	// every chain of exactly this length a finger can draw
	public static IEnumerable<List<Bub>> Paths(List<Bub> field, int length)
	{
		foreach (Bub b in field.Where(b => !b.Power))
		{
			foreach (List<Bub> path in Extend(field, new List<Bub> { b }, b.Type, length))
			{
				yield return path;
			}
		}
	}

	static IEnumerable<List<Bub>> Extend(List<Bub> field, List<Bub> path, int current, int length)
	{
		if (path.Count == length)
		{
			yield return new List<Bub>(path);
			yield break;
		}
		foreach (int n in path[path.Count - 1].Next)
		{
			Bub b = field.Find(x => x.N == n);
			if (b != null && !path.Contains(b) && Joins(current, b.Type))
			{
				path.Add(b);
				foreach (List<Bub> longer in Extend(field, path, current < 4 ? b.Type : current, length))
				{
					yield return longer;
				}
				path.RemoveAt(path.Count - 1);
			}
		}
	}

	// the bubbles joined to a character bubble, as the idle hint counts them
	public static List<Bub> Group(List<Bub> field, Bub start)
	{
		// The group grows as it is walked. Joins are checked against the start's kind, so
		// wildcards join but never change that kind.
		List<Bub> group = new List<Bub> { start };
		for (int i = 0; i < group.Count; i++)
		{
			foreach (int n in group[i].Next)
			{
				Bub b = field.Find(x => x.N == n);
				if (b != null && !group.Contains(b) && Joins(start.Type, b.Type))
				{
					group.Add(b);
				}
			}
		}
		return group;
	}

	// pairs that touch and that the neighbour checkers should have joined, but do not list each other
	public static List<string> Missed(List<Bub> field)
	{
		List<string> missed = new List<string>();
		foreach (Bub a in field)
		{
			// Each pair is checked once (b.N > a.N), and it counts as missed if either side fails
			// to list the other. Any pair with a bubble below 7 is expected to be joined.
			foreach (Bub b in field.Where(b => b.N > a.N && a.To(b) < 1.02f && (a.Type == b.Type || a.Type < 7 || b.Type < 7)))
			{
				if (!a.Next.Contains(b.N) || !b.Next.Contains(a.N))
				{
					missed.Add(a + " / " + b);
				}
			}
		}
		return missed;
	}

	public static string Chain(IEnumerable<Bub> chain)
	{
		return "chain " + string.Join(" ", chain.Select(b => b.N));
	}

	// what a popped chain scores: 500 x (n - 2), three more steps for each giant bubble, times the multiplier in it
	public static int Points(List<Bub> chain, int giants = 0)
	{
		Bub multiplier = chain.LastOrDefault(b => b.Type >= 1 && b.Type <= 3);
		// Example: five bubbles with a type 2 multiplier pay 500 x 3 x 4 = 6000; four bubbles, one
		// of them giant, pay 500 x 5 = 2500. Only the last multiplier in the chain counts.
		return 500 * (chain.Count - 2 + 3 * giants) * (multiplier == null ? 1 : 2 * multiplier.Type);
	}

	// the line a chain ends with
	public static string Scored(int score)
	{
		// Example: 1500 prints as "score 1,500", whatever the machine's culture.
		return "score " + score.ToString("#,##0", CultureInfo.InvariantCulture);
	}

	public static int Score(Play p)
	{
		// The pattern backs off to the comma after the value, so a thousands separator stays in
		// the number.
		return int.Parse(Regex.Match(p.Do("show"), @"score: ([\d,]+),").Groups[1].Value, NumberStyles.AllowThousands, CultureInfo.InvariantCulture);
	}

	public static int Time(Play p)
	{
		return int.Parse(Regex.Match(p.Do("show"), @"time left: (\d+)").Groups[1].Value);
	}

	// the game's bubble objects behind the printed numbers (found where they were printed, no frame having run since)
	public static Bubble Object(Bub b)
	{
		foreach (GameObject g in GameObject.FindGameObjectsWithTag("Bubble"))
		{
			Bubble bubble = g.GetComponent<Bubble>();
			// Printed positions are rounded, hence the 0.006 tolerance; matched bubbles still in
			// the scene are skipped so that a popped bubble is not found.
			if (bubble != null && !bubble.GetMatched() && Math.Abs(g.transform.position.x - b.X) < 0.006f && Math.Abs(g.transform.position.y - b.Y) < 0.006f)
			{
				return bubble;
			}
		}
		return null;
	}

	// pops the longest chain of character bubbles (shaking first if there is none), lets the field settle, reads it again
	public static List<Bub> Pop(Play p, List<Bub> field)
	{
		List<Bub> chain = Longest(field, b => b.Type >= 7);
		// Up to three shakes; after that the assert dumps the field.
		for (int i = 0; i < 3 && chain.Count < 3; i++)
		{
			// nothing to join: a person shakes the bubbles about
			p.Do("shake\nwait 1.5");
			field = Read(p);
			chain = Longest(field, b => b.Type >= 7);
		}
		Assert.True(chain.Count >= 3, "no chain to pop in\n" + string.Join("\n", field));
		p.Do(Chain(chain) + "\nwait 1.5");
		return Read(p);
	}

	// swipes the selection list to the item with this title and picks it
	public static string Choose(Play p, string title)
	{
		// Up to six swipes, then picks whatever item is shown.
		for (int i = 0; i < 6 && !p.Do("show").Contains("SelectItems/Title: \"" + title + "\""); i++)
		{
			p.Do("swipe left");
		}
		return p.Do("pick");
	}

	public static bool Enabled(Play p, string button)
	{
		return Regex.Match(p.Do("show"), "buttons: (.*)").Groups[1].Value.Split(new string[] { ", " }, StringSplitOptions.None).Contains(button);
	}

	// a save as the game writes it, changed before the game reads it
	public static Action<string> Saved(int patties, Action<JObject> change)
	{
		return dataPath =>
		{
			// The game's save is written first; only then is it changed.
			Play.Saved(DateTime.Now, patties)(dataPath);
			string path = Path.Combine(dataPath, "Save.txt");
			JObject save = JObject.Parse(File.ReadAllText(path));
			change(save);
			File.WriteAllText(path, save.ToString());
		};
	}
}

// the round, the special bubbles, the power players, and the chain, score and timer rules
public class RoundTests
{
	static List<Bubble> Blinking()
	{
		// Infinite-loop tweens aimed at a bubble; a bubble with several tweens is counted once.
		return DOTween.Running.Where(t => t.loops == -1 && t.target is Bubble).Select(t => (Bubble)t.target).Distinct().ToList();
	}

	[Fact]
	public void RoundCountsDownPopsChainsRefillsHintsAndShakes()
	{
		using (Play p = new Play())
		{
			p.ToPlayerScreen();
			string o = p.Do("pick\npick\ntap Play\nshow");
			Assert.Contains("screen Gameplay", o);
			Assert.Contains("TimesUp/Text: \"3\"", o);
			Assert.Contains("TimesUp/Text: \"1\"", p.Do("wait 1.5\nshow"));
			p.Do("wait 2.5");
			Assert.InRange(Field.Time(p), 57, 59);

			// left alone for 4 s, the largest joined group blinks
			p.Do("wait 3.5");
			List<Bub> field = Field.Read(p);
			Assert.Equal(39, field.Count);
			Assert.Empty(Field.Missed(field));
			List<Bubble> blinking = Blinking();
			// The hint blinks the largest joined group of one character kind, wildcards included.
			Assert.Equal(field.Where(b => b.Type >= 7).Max(b => Field.Group(field, b).Count), blinking.Count);
			Assert.Single(blinking.Where(b => b.GetBubbleType() >= 7).Select(b => b.GetBubbleType()).Distinct());

			// two bubbles do not pop; touching stops the hint
			List<Bub> two = Field.Longest(field, b => b.Type >= 7, 2);
			Assert.Contains("score 0", p.Do(Field.Chain(two)));
			Assert.Empty(Blinking());

			// three or more pop: 500 x (n - 2), and from five on the praise
			List<Bub> chain = Field.Longest(field, b => b.Type >= 7);
			Assert.True(chain.Count >= 5, string.Join("\n", field));
			o = p.Do(Field.Chain(chain));
			Assert.Contains(Field.Scored(Field.Points(chain)), o);
			// Longest stops at nine: five or six gives Nice, seven or eight gives Wow, nine gives
			// Incredible.
			Assert.Contains(chain.Count < 7 ? "\"Nice!\"" : chain.Count < 9 ? "\"Wow!\"" : "\"Incredible!\"", o);

			// the popped bubbles are replaced from below: they rise into the field and find their neighbours
			p.Do("wait 1.5");
			field = Field.Read(p);
			Assert.Equal(39, field.Count);
			// New bubbles are numbered after the first 39.
			List<Bub> risen = field.Where(b => b.N > 39).ToList();
			Assert.Equal(chain.Count, risen.Count);
			Assert.All(risen, b => Assert.True(b.Y > -3f, b.ToString()));
			Assert.Empty(Field.Missed(field));

			// a shake jolts the bubbles, and they settle again
			p.Do("shake");
			List<Bub> shaken = Field.Read(p);
			// Needs every number in the shaken field to be in the one read before the shake.
			Assert.True(shaken.Count(b => b.To(field.Find(x => x.N == b.N)) > 0.2f) > 20, string.Join("\n", shaken));
			p.Do("wait 2");
			field = Field.Read(p);
			Assert.Equal(39, field.Count);
			Assert.Empty(Field.Missed(field));
		}
	}

	// the time boost makes the round 80 s; a chain of five or more gives 2 s back, a shorter one none
	[Fact]
	public void TimeBoostGivesEightySecondsAndLongChainsAddTime()
	{
		using (Play p = new Play())
		{
			p.ToPlayerScreen();
			string o = p.Do("pick\npick\ntap TimeBoost\ntap Play\nwait 4\nshow");
			Assert.Contains("patties: 400", o);
			Assert.InRange(Field.Time(p), 77, 79);

			// drawing a chain of n takes n frames, 0.5 s and 0.2 s a bubble: 1.7 s for five, 1.2 s for three
			List<Bub> field = Field.Read(p);
			List<Bub> chain = Field.Longest(field, b => b.Type >= 7);
			Assert.True(chain.Count >= 5);
			int time = Field.Time(p);
			// Any prefix of a drawn chain is itself a valid chain.
			p.Do(Field.Chain(chain.Take(5)));
			// The 1.7 s spent drawing five is covered only by the bonus.
			Assert.True(Field.Time(p) >= time, "no bonus seconds for five");
			p.Do("wait 1.5");
			field = Field.Read(p);
			time = Field.Time(p);
			p.Do(Field.Chain(Field.Longest(field, b => b.Type >= 7).Take(3)));
			// Three bubbles take 1.2 s with no bonus, so the whole-second clock drops at least
			// one.
			Assert.True(Field.Time(p) <= time - 1, "bonus seconds for three");
		}
	}

	// two of a kind and, touching the second, a bubble that ends passes
	static List<Bub> TwoAnd(List<Bub> field, Func<Bub, Bub, bool> ends)
	{
		foreach (Bub a in field.Where(b => b.Type >= 7))
		{
			foreach (Bub a2 in field.Where(b => b.Type == a.Type && a.Next.Contains(b.N)))
			{
				// The end touches a2 but not a, so it can only come third, reached through a2.
				foreach (Bub end in field.Where(b => ends(a, b) && b.To(a2) < 1.05f && b.To(a) > 1.05f))
				{
					return new List<Bub> { a, a2, end };
				}
			}
		}
		return null;
	}

	// one kind a chain; the Krabby Patty and the multipliers join any kind (a multiplier pays twice, four or six
	// times the points), the power-ups join none; the Krabby Patty pays patties
	[Fact]
	public void ChainsJoinOneKindWithKrabbyPattiesAndMultipliersAsWildcards()
	{
		using (Play p = new Play())
		{
			p.ToPlayerScreen();
			p.Do("pick\npick\ntap Play\nwait 4");
			List<Bub> field = Field.Read(p);
			// A chain with a multiplier and no patty, and a chain with a patty and only characters
			// besides.
			Func<List<Bub>, bool> multiplier = c => c.Any(b => b.Type >= 1 && b.Type <= 3) && c.All(b => b.Type != 0);
			Func<List<Bub>, bool> patty = c => c.Any(b => b.Type == 0) && c.All(b => b.Type == 0 || b.Type >= 7);
			// Pops until the field offers a power-up behind two of a kind, a multiplier chain and
			// a patty chain; gives up after 15 pops.
			for (int i = 0; i < 15 && !(TwoAnd(field, (a, b) => b.Power) != null && Field.Paths(field, 3).Any(multiplier) && Field.Paths(field, 3).Any(patty)); i++)
			{
				field = Field.Pop(p, field);
			}

			int score = Field.Score(p);
			List<Bub> mixed = TwoAnd(field, (a, b) => b.Type >= 7 && b.Type != a.Type);
			// An unchanged score means the chain was refused.
			Assert.Contains(Field.Scored(score), p.Do(Field.Chain(mixed)));
			List<Bub> power = TwoAnd(field, (a, b) => b.Power);
			Assert.Contains(Field.Scored(score), p.Do(Field.Chain(power)));
			Assert.Contains(Field.Read(p), b => b.N == power[2].N);

			List<Bub> chain = Field.Paths(field, 3).First(multiplier);
			score += Field.Points(chain);
			Assert.Contains(Field.Scored(score), p.Do(Field.Chain(chain)));
			// At least 1000, because three bubbles pay 500 and a multiplier at least doubles that.
			Assert.True(Field.Points(chain) >= 1000);

			p.Do("wait 1.5");
			field = Field.Read(p);
			chain = Field.Paths(field, 3).First(patty);
			string o = p.Do(Field.Chain(chain));
			Assert.Contains(Field.Scored(score + 500), o);
			Assert.Contains("MultiplierScore(Clone): \"5\"", o);
		}
	}

	// the kind a magnet pulls: of the most common kinds, the one seen first in the order the game keeps them
	static int Pulled(List<Bub> field)
	{
		int most = field.GroupBy(b => b.Type).Max(g => g.Count());
		// Ties go to the first in field order. Every type is counted here, not only characters.
		return field.First(b => field.Count(x => x.Type == b.Type) == most).Type;
	}

	// the kind a lazy connector joins: the first to lead the count of the character bubbles
	static int MostCommon(IEnumerable<Bub> bubbles)
	{
		Dictionary<int, int> counts = new Dictionary<int, int>();
		int most = 0, type = 0;
		foreach (Bub b in bubbles)
		{
			counts[b.Type] = counts.ContainsKey(b.Type) ? counts[b.Type] + 1 : 1;
			// Only a strictly higher count changes the leader, so ties go to the kind that reached
			// the count first: 7, 8, 8, 7 gives 8.
			if (counts[b.Type] > most)
			{
				most = counts[b.Type];
				type = b.Type;
			}
		}
		return type;
	}

	// each environment's three power-ups come up among the new bubbles; touched, each does its own thing
	[Theory]
	[InlineData("Bikini Bottom", 3)]
	[InlineData("Jellyfish Fields", 1)]
	public void PowerUpsOfEachEnvironment(string environment, int seed)
	{
		using (Play p = new Play(seed: seed, before: Field.Saved(1000, s => s["userEnvironments"] = new JArray(0, 1))))
		{
			p.Do("tap Play\npick");
			Field.Choose(p, environment);
			p.Do("tap Play\nwait 4");
			List<Bub> field = Field.Read(p);
			// the environment's own characters, whichever environments are owned
			string[] elsewhere = environment == "Bikini Bottom" ? new string[] { "MrsPuff", "Larry", "MermaidMan" } : new string[] { "MrKrabs", "Gary", "Pearl" };
			// Characters of the other environment must not appear, though both environments are
			// owned.
			Assert.DoesNotContain(field, b => elsewhere.Contains(b.Kind));
			HashSet<string> used = new HashSet<string>();
			// Up to 30 turns to use three different power-ups, popping a chain whenever none is on
			// the field.
			for (int i = 0; i < 30 && used.Count < 3; i++)
			{
				Bub power = field.FirstOrDefault(b => b.Power);
				if (power == null)
				{
					field = Field.Pop(p, field);
					continue;
				}
				int score = Field.Score(p);
				int time = Field.Time(p);
				switch (power.Kind)
				{
					case "Magnet":
						// the most common kind is pulled to the magnet for a second, then the magnet goes
						List<Bub> pulled = field.Where(b => b.Type == Pulled(field)).ToList();
						// Matched by number, so the same bubbles are measured after they have
						// moved.
						Func<List<Bub>, double> distance = f => f.Where(b => pulled.Any(x => x.N == b.N)).Average(b => b.To(power));
						double before = distance(field);
						p.Do("chain " + power.N + "\nwait 1");
						List<Bub> after = Field.Read(p);
						Assert.DoesNotContain(after, b => b.N == power.N);
						Assert.True(distance(after) < 0.6 * before, before + " -> " + distance(after));
						break;
					case "TimeShifter":
						p.Do("chain " + power.N);
						Assert.True(Field.Time(p) >= time + 9, time + " -> " + Field.Time(p));
						break;
					case "Bomb":
						// its neighbours burst, 250 points each
						Assert.NotEmpty(power.Next);
						Assert.Contains(Field.Scored(score + 250 * power.Next.Count), p.Do("chain " + power.N));
						Assert.DoesNotContain(Field.Read(p), b => power.Next.Contains(b.N));
						break;
					case "TurboBlaster":
						// drawn onto a bubble: every bubble of that kind bursts with it, 250 points each
						Bub target = field.First(b => b.Type == MostCommon(field.Where(x => x.Type >= 7)));
						// One more than the bubbles of the target's kind, because the blaster in
						// the chain is paid too.
						int blasted = field.Count(b => b.Type == target.Type) + 1;
						Assert.Contains(Field.Scored(score + 250 * blasted), p.Do("chain " + power.N + " " + target.N));
						break;
					case "LazyConnector":
						// joins every bubble of the most common kind, touching or not
						List<Bub> kind = field.Where(b => b.Type == MostCommon(field.Where(x => x.Type >= 7))).ToList();
						// The chain is the connector plus the kind, so 500 x (n - 2) is 500 x
						// (kind - 1): six of the kind pay 2500.
						Assert.Contains(Field.Scored(score + 500 * (kind.Count - 1)), p.Do("chain " + power.N + " " + string.Join(" ", kind.Select(b => b.N))));
						break;
					case "VolcanoSauce":
						// what is near it heats up and bursts a second later, 100 points each
						int near = field.Count(b => b != power && b.To(power) <= 1.5f);
						Assert.True(near > 0);
						p.Do("chain " + power.N + "\nwait 3");
						int burst = Field.Score(p) - score;
						// Heated bubbles can set off more, so only a lower bound holds, in whole
						// hundreds.
						Assert.True(burst >= 100 * near && burst % 100 == 0, near + " near, " + burst + " points");
						break;
					default:
						Assert.Fail(power.Kind + " in " + environment);
						break;
				}
				used.Add(power.Kind);
				p.Do("wait 1.5");
				field = Field.Read(p);
				Assert.Equal(39, field.Count);
			}
			Assert.Equal(3, used.Count);
		}
	}

	// popping the player's own bubbles fills the meter; full, the power player button wakes, and SpongeBob
	// turns a third of the bubbles into his own
	[Fact]
	public void PowerPlayerMeterFillsAndSpongeBobTakesAThird()
	{
		using (Play p = new Play())
		{
			p.ToPlayerScreen();
			p.Do("pick\npick\ntap Play\nwait 4");
			Assert.Contains("PowerPlayerButton is not enabled", p.Do("tap PowerPlayerButton"));
			List<Bub> field = Field.Read(p);
			int own = 0;
			for (int i = 0; i < 20 && own < 12; i++)
			{
				List<Bub> chain = Field.Longest(field, b => b.Type == 11);
				// This runs only while fewer than 12 own bubbles are popped, so the button must
				// stay off below 12.
				Assert.False(Field.Enabled(p, "PowerPlayerButton"), own + " of 12");
				if (chain.Count >= 3)
				{
					p.Do(Field.Chain(chain) + "\nwait 1.5");
					own += chain.Count;
					field = Field.Read(p);
				}
				else
				{
					field = Field.Pop(p, field);
				}
			}
			Assert.True(Field.Enabled(p, "PowerPlayerButton"));
			int before = field.Count(b => b.Type == 11);
			p.Do("tap PowerPlayerButton");
			field = Field.Read(p);
			// At least 12 own bubbles, and at least one more than before the tap.
			Assert.True(field.Count(b => b.Type == 11) >= Math.Max(12, before + 1), before + " -> " + field.Count(b => b.Type == 11));
			Assert.False(Field.Enabled(p, "PowerPlayerButton"));
		}
	}

	// the other power players, each with the meter filled by GameplayUIManager.UpdateScore, called as for
	// a chain of the player's bubbles (type 11) as long as its activation asks
	[Theory]
	[InlineData("Patrick")]
	[InlineData("Sandy")]
	[InlineData("Plankton")]
	[InlineData("Squidward")]
	public void PowerPlayersChangeTheField(string player)
	{
		using (Play p = new Play(before: Field.Saved(1000, s => s["userPlayers"] = new JArray(0, 1, 2, 3, 4))))
		{
			p.Do("tap Play");
			Field.Choose(p, player);
			p.Do("pick\ntap Play\nwait 4");
			// Fills the meter directly instead of playing chains of the player's bubbles.
			GameObject.FindGameObjectWithTag("GameController").GetComponent<GameplayUIManager>().UpdateScore(ScreenManager.Instance.GetPlayerActivation(), 11);
			p.Do("wait 1.5");
			List<Bub> field = Field.Read(p);
			Assert.Equal(player, field.First(b => b.Type == 11).Kind);
			int score = Field.Score(p);
			p.Do("tap PowerPlayerButton");
			List<Bub> after = Field.Read(p);
			switch (player)
			{
				case "Patrick":
					// ten bubbles grow to giants, each worth three more steps in a chain
					List<Bubble> giants = after.Select(Field.Object).Where(b => b.GetEnlarged()).ToList();
					Assert.Equal(10, giants.Count);
					p.Do("wait 1.5");
					field = Field.Read(p);
					List<Bub> chain = Field.Paths(field, 3).Concat(Field.Paths(field, 4)).Where(c => c.All(b => b.Type >= 7)).OrderByDescending(c => c.Count(b => Field.Object(b).GetEnlarged())).First();
					// Counted before drawing, on the field the chain was read from.
					int big = chain.Count(b => Field.Object(b).GetEnlarged());
					Assert.True(big > 0);
					score = Field.Score(p);
					// Example: three bubbles with one giant pay 500 x (1 + 3) = 2000.
					Assert.Contains(Field.Scored(score + Field.Points(chain, big)), p.Do(Field.Chain(chain)));
					break;
				case "Sandy":
					// two to four bubbles become power-ups
					Assert.InRange(after.Count(b => b.Power) - field.Count(b => b.Power), 2, 4);
					break;
				case "Plankton":
					// every chain on the field pops at once
					Assert.True(after.Count < 39);
					foreach (Bub b in field.Where(b => b.Type >= 7 && Field.Group(field, b).Count >= 3))
					{
						Assert.DoesNotContain(after, x => x.N == b.N);
					}
					p.Do("wait 2");
					Assert.True(Field.Score(p) > score);
					Assert.Equal(39, Field.Read(p).Count);
					break;
				case "Squidward":
					// the character bubbles at the top all turn to one kind, not his own
					List<int> top = field.Where(b => b.Type >= 7 && b.Y > 2.55f).Select(b => b.N).ToList();
					// The top must hold several kinds first, or turning to one kind would show
					// nothing.
					Assert.True(field.Where(b => top.Contains(b.N)).Select(b => b.Type).Distinct().Count() > 1);
					List<int> kinds = after.Where(b => top.Contains(b.N)).Select(b => b.Type).Distinct().ToList();
					Assert.Single(kinds);
					Assert.NotEqual(11, kinds[0]);
					break;
			}
			Assert.False(Field.Enabled(p, "PowerPlayerButton"));
		}
	}
}
