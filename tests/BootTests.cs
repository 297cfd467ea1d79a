/*
 * Each test starts a fresh game in its own data folder through Play, sometimes seeded with
 * Play.Saved so that the save's lastTime sets how long ago the app was last seen. Assertions read
 * the printed output of typed commands and the Save.txt the game writes. The ELANNotification and
 * Upsight stubs keep static state across tests, so a test clears or snapshots it before the step
 * it checks. AwayFor rewrites the save during a run to fake time away before a foreground.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

// the boot, free Krabby Patties after days away, the app to the background and back,
// and the rules under them: the free patties by days away, the weekly and monthly high score resets
public class BootTests
{
	[Fact]
	public void BootMakesTheSaveSchedulesTheNotificationsAndShowsTheTitle()
	{
		// Scheduled is static and still holds what earlier games scheduled, so it is emptied
		// before this boot fills it.
		ELANNotification.Scheduled.Clear();
		using (Play p = new Play())
		{
			Assert.Contains("screen Splash", p.All);
			Assert.Contains("PrivacyButton/Text: \"Privacy\"", p.All);
			JObject save = JObject.Parse(p.Save);
			Assert.Equal(0, (int)save["patties"]);
			Assert.Equal(1, (int)save["level"]);
			Assert.Equal(new int[] { 0 }, save["userPlayers"].ToObject<int[]>());
			Assert.Equal(new int[] { 1, 20, 300, 4000, 50000 }, ELANNotification.Scheduled.ConvertAll(n => n.ID).ToArray());
			Assert.Contains("50 free Krabby Patties", ELANNotification.Scheduled[0].message);
			Assert.Contains("SelectItems/Title: \"SpongeBob\"", p.Do("tap Play\nshow"));
		}
	}

	[Fact]
	public void FreeKrabbyPattiesAfterDaysAwayAreCountedIntoTheTotal()
	{
		using (Play p = new Play(before: Play.Saved(DateTime.Now.AddDays(-7), 100)))
		{
			string o = p.Do("tap Play\nshow");
			Assert.Contains("popup FreeCollection opens", o);
			Assert.Contains("FreeCollection/TotalPatties: \"100\"", o);
			Assert.Contains("FreeCollection/FreePatties: \"100\"", o);
			o = p.Do("tap Collect\nwait 2\nshow");
			Assert.Contains("popup FreeCollection closes", o);
			Assert.Contains("patties: 200", o);
			Assert.Equal(200, (int)JObject.Parse(p.Save)["patties"]);
		}
	}

	// 50 a day away, 100 from 6 days, 200 from 13, 500 from 29
	[Theory]
	[InlineData(0, 0)]
	[InlineData(1, 50)]
	[InlineData(5, 50)]
	[InlineData(6, 100)]
	[InlineData(12, 100)]
	[InlineData(13, 200)]
	[InlineData(28, 200)]
	[InlineData(29, 500)]
	public void FreePattiesByDaysAway(int days, int free)
	{
		// The two extra hours keep the time away a little past whole days, so 6 days away is
		// counted as 6 (100 free) and not one short.
		using (Play p = new Play(before: Play.Saved(DateTime.Now.AddDays(-days).AddHours(-2), 100)))
		{
			string o = p.Do("tap Play\nshow");
			// With no day away no FreeCollection popup opens at all; there is no popup showing
			// zero.
			if (free == 0)
			{
				Assert.DoesNotContain("FreeCollection", o);
			}
			else
			{
				Assert.Contains("FreeCollection/FreePatties: \"" + free + "\"", o);
			}
		}
	}

	// the weekly best resets once a new week (from Sunday) has begun since the last play, the monthly best in a new month; the all-time best stays
	[Theory]
	[InlineData("start of this week", 1000, null)]
	[InlineData("end of last week", 0, null)]
	[InlineData("start of this month", null, 2000)]
	[InlineData("end of last month", null, 0)]
	public void HighScoresResetAtBootWhenDue(string last, int? weekly, int? monthly)
	{
		// DayOfWeek counts Sunday as 0, so on a Wednesday (3) this goes back 3 days to Sunday; the
		// month line goes back Day minus 1 days, e.g. 14 days on the 15th, to the 1st.
		DateTime week = DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek);
		DateTime month = DateTime.Today.AddDays(1 - DateTime.Today.Day);
		// Each case sits one minute on either side of a week or month boundary.
		DateTime lastTime = last == "start of this week" ? week.AddMinutes(1) : last == "end of last week" ? week.AddMinutes(-1)
			: last == "start of this month" ? month.AddMinutes(1) : month.AddMinutes(-1);
		using (Play p = new Play(before: Play.Saved(lastTime, 100, 1000, 2000, 3000)))
		{
			JObject save = JObject.Parse(p.Save);
			// Each row checks only one of the two scores, because a week boundary can fall in
			// another month than today, so the other reset is not fixed by the case.
			if (weekly != null)
			{
				Assert.Equal(weekly, (int)save["weekly"]);
			}
			if (monthly != null)
			{
				Assert.Equal(monthly, (int)save["monthly"]);
			}
			Assert.Equal(3000, (int)save["allTime"]);
		}
	}

	[Fact]
	public void BackgroundAndBackChecksFreePattiesAndAppOpenAndPausesARound()
	{
		using (Play p = new Play(before: Play.Saved(DateTime.Now, 100)))
		{
			p.Do("tap Play\nbackground");
			AwayFor(p, 2);
			// Both counters are static and already hold the boot's requests, so one is cleared and
			// the other snapshotted to see only what the foreground adds.
			Upsight.ContentRequests.Clear();
			int opens = Upsight.AppOpenRequests;
			string o = p.Do("foreground\nshow");
			Assert.Contains("popup FreeCollection opens", o);
			Assert.Contains("FreeCollection/FreePatties: \"50\"", o);
			Assert.Equal(opens + 1, Upsight.AppOpenRequests);
			Assert.Contains("app_resume", Upsight.ContentRequests);

			// Collect, choose player and environment, and start a round, so the next background
			// happens with a round running.
			p.Do("tap Collect\nwait 2\npick\npick\ntap Play\nwait 4");
			Assert.Contains("popup Pause opens", p.Do("background"));
			AwayFor(p, 2);
			o = p.Do("foreground\nshow");
			Assert.DoesNotContain("FreeCollection", o);
			Assert.Contains("popups: Pause", o);
		}
	}

	// the save as if the app had last been seen that many days ago
	static void AwayFor(Play p, int days)
	{
		JObject save = JObject.Parse(p.Save);
		// The game stores times as DateTime.ToBinary text; dailyTime gets the same value so both
		// read as the same time away.
		save["lastTime"] = DateTime.Now.AddDays(-days).ToBinary().ToString();
		save["dailyTime"] = save["lastTime"];
		// Overwrites Save.txt directly, so the next foreground reads the faked times.
		File.WriteAllText(Path.Combine(p.DataPath, "Save.txt"), save.ToString());
	}
}
