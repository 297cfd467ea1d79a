using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

// Pause, the results, and the experience and levels they rest on
public class ResultsTests
{
	static string Text(string output, string name)
	{
		// The first match, unlike PopupTests.Text. An absent name gives "", which Number cannot
		// parse.
		return Regex.Match(output, name + ": \"([^\"]*)\"").Groups[1].Value;
	}

	static int Number(string output, string name)
	{
		// Thousands separators are read in the invariant culture: "5,600" is 5600.
		return int.Parse(Text(output, name), NumberStyles.AllowThousands, CultureInfo.InvariantCulture);
	}

	// pops chains until the score reaches at least this
	static int ScoreAtLeast(Play p, int score)
	{
		List<Bub> field = Field.Read(p);
		// At most 12 pops, so the score returned may still be below the one asked for.
		for (int i = 0; i < 12 && Field.Score(p) < score; i++)
		{
			field = Field.Pop(p, field);
		}
		return Field.Score(p);
	}

	[Fact]
	public void PauseHoldsTheRoundPlayResumesHomeLeaves()
	{
		using (Play p = new Play())
		{
			p.ToPlayerScreen();
			p.Do("pick\npick\ntap Play\nwait 4");
			Assert.Contains("popup Pause opens", p.Do("escape"));
			int time = Field.Time(p);
			int score = Field.Score(p);
			List<Bub> field = Field.Read(p);
			// time stands still and the bubbles take no touch
			p.Do(Field.Chain(Field.Longest(field, b => b.Type >= 7)) + "\nwait 2");
			Assert.Equal(time, Field.Time(p));
			Assert.Equal(score, Field.Score(p));
			Assert.Contains("popup Pause closes", p.Do("tap Play"));
			p.Do("wait 1.5");
			Assert.True(Field.Time(p) < time);

			Assert.Contains("popup Pause opens", p.Do("tap PauseButton"));
			Assert.Contains("popup Pause closes", p.Do("escape"));
			p.Do("tap PauseButton");
			string o = p.Do("tap Home");
			Assert.Contains("screen Player", o);
			Assert.Contains("popup Pause closes", o);
			// Leaving by Home does not count the game: games_played stays 0 on a first run.
			Assert.Equal(0, (int)JObject.Parse(p.Save)["games_played"]);

			// the round left in the middle leaves nothing behind: the next one starts afresh
			p.Do("pick\npick\ntap Play\nwait 4");
			Assert.Equal(0, Field.Score(p));
			// After the same 4 s wait the new round is back near its full time, not the time left
			// before.
			Assert.InRange(Field.Time(p), 57, 59);
			field = Field.Read(p);
			Assert.Equal(39, field.Count);
			List<Bub> chain = Field.Longest(field, b => b.Type >= 7);
			// The new round takes touches again: a chain scores its points.
			Assert.Contains(Field.Scored(Field.Points(chain)), p.Do(Field.Chain(chain)));
		}
	}

	// time's up: the patties won, the all-time high score (High Score popup, 100 patties), the level reached (Level
	// Up popup, 100 patties), the patties crossing Patrick's price (Unlock popup), all saved; "+" and Next
	[Fact]
	public void ResultsSaveHighScoreLevelAndPattiesAndShowTheirPopups()
	{
		// 1900 patties, 100 below Patrick's 2000. The patties won carry them over, which opens
		// Unlock.
		using (Play p = new Play(before: Play.Saved(DateTime.Now, 1900)))
		{
			p.Do("tap Play\npick\npick\ntap Play\nwait 4");
			// a Krabby Patty's chain pays 5 patties
			List<Bub> field = Field.Read(p);
			Func<List<Bub>, bool> patty = c => c.Any(b => b.Type == 0) && c.All(b => b.Type == 0 || b.Type >= 7);
			// Up to 12 pops to find a 3-bubble chain that pays patties.
			for (int i = 0; i < 12 && !Field.Paths(field, 3).Any(patty); i++)
			{
				field = Field.Pop(p, field);
			}
			p.Do(Field.Chain(Field.Paths(field, 3).First(patty)) + "\nwait 1.5");
			int score = ScoreAtLeast(p, 5000);
			// Level 1 needs 5000 and level 2 another 7500. Below 12500 the score raises exactly
			// one level.
			Assert.InRange(score, 5000, 12499);
			// The rest of the round plus 8 s for the results to show.
			string o = p.Do("wait " + (Field.Time(p) + 8));
			Assert.Contains("popup HighScore opens", o);
			o = p.Do("show");
			Assert.Equal("+100 Krabby Patties!", Text(o, "HighScore/PattyBonusText"));
			Assert.Equal(score, Number(o, "HighScore/NewHighScore"));
			// No level bonus at level 1.
			Assert.Equal(0, Number(o, "Bonus0_Tab/Score"));
			Assert.Equal(5, Number(o, "Bonus2_Tab/Score"));

			o = p.Do("tap Close\nwait 3");
			Assert.Contains("popup LevelUp opens", o);
			Assert.Equal("2", Text(p.Do("show"), "LevelUp/CurrentLevel"));
			o = p.Do("tap Close\nwait 3");
			Assert.Contains("popup Unlock opens", o);
			Assert.Equal("Patrick", Text(p.Do("show"), "Unlock/ObjectName"));
			p.Do("tap Close\nwait 1");

			JObject save = JObject.Parse(p.Save);
			Assert.Equal(2, (int)save["level"]);
			// The 5000 level 1 needed is used up; the rest carries.
			Assert.Equal(score - 5000, (int)save["current_score"]);
			Assert.Equal(score, (int)save["total_score"]);
			Assert.Equal(2, (int)save["games_played"]);
			Assert.Equal(score, (int)save["weekly"]);
			Assert.Equal(score, (int)save["monthly"]);
			Assert.Equal(score, (int)save["allTime"]);
			// 1900 + 5 from the chain + 100 high score + 100 level up = 2105.
			Assert.Equal(2105, (int)save["patties"]);
			Assert.Equal(2105, Number(p.Do("show"), "Amounts/Total"));

			Assert.Contains("popup Purchase opens", p.Do("tap ResultsPurchaseKrabbyPattiesButton"));
			p.Do("tap Close");
			Assert.Contains("screen Powerup", p.Do("tap Next"));
		}
	}

	// the level's bonus (1% at level 2) and the score boost's (10% more) are added to the score that is saved
	// and that counts for the level; a weekly best below the monthly one pays 50 patties; Menu goes home
	[Fact]
	public void LevelAndBoostBonusesCountAndTheWeeklyBestPaysFifty()
	{
		using (Play p = new Play(before: Field.Saved(1000, s =>
		{
			s["level"] = 2;
			s["current_score"] = 7000;
			s["monthly"] = 1000000;
			s["allTime"] = 1000000;
		})))
		{
			p.Do("tap Play\npick\npick\ntap ScoreBoost");
			// The score boost's 150 is taken at Play: 1000 − 150 = 850.
			Assert.Contains("patties: 850", p.Do("tap Play\nwait 4\nshow"));
			int score = ScoreAtLeast(p, 1000);
			string o = p.Do("wait " + (Field.Time(p) + 9));
			Assert.Contains("popup HighScore opens", o);
			o = p.Do("show");
			int level = (int)Math.Ceiling(score * 0.01);
			// E.g. score 1200: level bonus 12, boost ceil(1212 × 0.1) = 122, total 1334.
			int boost = (int)Math.Ceiling((score + level) * 0.1f);
			int total = score + level + boost;
			Assert.Equal(level, Number(o, "Bonus0_Tab/Score"));
			Assert.Equal(boost, Number(o, "Bonus1_Tab/Score"));
			// The weekly best is beaten but not the monthly one of 1000000: 50 patties.
			Assert.Equal("+50 Krabby Patties!", Text(o, "HighScore/PattyBonusText"));
			Assert.Equal(total, Number(o, "HighScore/NewHighScore"));

			Assert.Contains("popup LevelUp opens", p.Do("tap Close\nwait 3"));
			Assert.Equal("3", Text(p.Do("show"), "LevelUp/CurrentLevel"));
			o = p.Do("tap Close\nwait 3");
			// Nothing is unlocked: 1000 patties are below Jellyfish Fields' 10000, and Patrick's
			// 2000 is not reached.
			Assert.DoesNotContain("popup Unlock opens", o);
			JObject save = JObject.Parse(p.Save);
			Assert.Equal(3, (int)save["level"]);
			// Level 2 needs 7500. A score of at least 1000 makes 7000 + total reach it, with the
			// rest carried.
			Assert.Equal(7000 + total - 7500, (int)save["current_score"]);
			Assert.Equal(total, (int)save["weekly"]);
			Assert.Equal(1000000, (int)save["monthly"]);
			Assert.Equal(1000000, (int)save["allTime"]);
			// 850 + 50 weekly + 100 level up = 1000.
			Assert.Equal(1000, (int)save["patties"]);
			Assert.Contains("screen Player", p.Do("tap Menu"));
		}
	}

	// experience: below the level's need it adds up, reaching it goes up one level with the rest carried,
	// and at level 100 it no longer counts
	[Theory]
	[InlineData(1, 0, 4999, 1, 4999)]
	[InlineData(1, 4000, 3000, 2, 2000)]
	[InlineData(100, 0, 300000, 100, 0)]
	public void ExperienceRaisesOneLevelAtItsNeedUpToOneHundred(int level, int current, int score, int newLevel, int newCurrent)
	{
		using (Play p = new Play(before: Field.Saved(100, s =>
		{
			s["level"] = level;
			s["current_score"] = current;
		})))
		{
			// Called directly, so it saves at once without a round.
			SaveController.Instance.SaveEXP(score);
			JObject save = JObject.Parse(p.Save);
			Assert.Equal(newLevel, (int)save["level"]);
			Assert.Equal(newCurrent, (int)save["current_score"]);
			Assert.Equal(newLevel, SaveController.Instance.GetLevel());
		}
	}
}
