/*
 * Drives the title, player, environment and boost screens through Play commands, checking which
 * popups open and close, the pages the WebViewObject stub records, Engine.QuitRequested, and the
 * patties and unlocks in the save. A first run passes an IAP notice and then a patty gift that
 * brings the patties to 600, which the boost test spends; the other tests start from a Play.Saved
 * save with set patties instead.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// the title screen and the three selection screens, the unlock thresholds and the boost costs
public class MenuTests
{
	[Fact]
	public void TitleScreenPlayMoreNickPrivacyAndExit()
	{
		using (Play p = new Play())
		{
			// Pages is static, so it is emptied before the privacy page is loaded, making the last
			// entry this test's.
			WebViewObject.Pages.Clear();
			Assert.Contains("screen Player", p.Do("tap Play"));
			// Two Yes taps and three seconds pass the IAP notice and the patty gift, as
			// ToPlayerScreen does, before Back returns to the title.
			Assert.Contains("screen Splash", p.Do("tap Yes\ntap Yes\nwait 3\ntap Back\nwait 1.5"));
			Assert.Contains("popup NoWifi opens", p.Do("tap MoreNick"));
			Assert.Contains("popup NoWifi closes", p.Do("tap Close"));
			Assert.Contains("popup PP opens", p.Do("tap Privacy"));
			Assert.Equal("file://" + p.DataPath + "/pp.htm", WebViewObject.Pages[WebViewObject.Pages.Count - 1]);
			Assert.Contains("popup PP closes", p.Do("tap Close"));
			Assert.Contains("popup ConfirmExit opens", p.Do("escape"));
			Assert.Contains("popup ConfirmExit closes", p.Do("tap No"));
			// No closes the exit prompt without asking to quit; only Yes sets the flag.
			Assert.False(Engine.QuitRequested);
			p.Do("escape\ntap Yes");
			Assert.True(Engine.QuitRequested);
		}
	}

	[Fact]
	public void PlayerScreenFirstRunGiftThenSwipeChooseAndTheButtons()
	{
		using (Play p = new Play())
		{
			Assert.Contains("popup IAPNotification opens", p.Do("tap Play"));
			string o = p.Do("tap Yes\ntap Yes\nwait 3");
			Assert.Contains("popup PattyGift opens", o);
			Assert.Contains("popup PattyGift closes", o);
			// The gift takes a first-run save from 0 to 600 patties.
			Assert.Equal(600, (int)JObject.Parse(p.Save)["patties"]);
			// Patrick is locked, so his screen shows BuyItems, and picking him with 600 patties,
			// below his 2000, opens Purchase.
			Assert.Contains("BuyItems/Title: \"Patrick\"", p.Do("swipe left\nshow"));
			Assert.Contains("popup Purchase opens", p.Do("pick"));
			p.Do("tap Close");
			Assert.Contains("SelectItems/Title: \"SpongeBob\"", p.Do("swipe right\nshow"));
			Assert.Contains("popup MainMenu opens", p.Do("tap Menu"));
			p.Do("tap Close");
			Assert.Contains("popup Purchase opens", p.Do("tap KrabbyPattyAdd"));
			p.Do("tap Close");
			Assert.Contains("screen Environment", p.Do("pick"));
			Assert.Equal("SpongeBob", ScreenManager.Instance.GetPlayer());
		}
	}

	// the back key pressed twice as the patty gift shows closes it once, with the gift given once
	[Fact]
	public void PattyGiftIsGivenOnceWhenBackIsPressedTwice()
	{
		using (Play p = new Play())
		{
			p.Do("tap Play\ntap Yes");
			// Both Escape presses land while the gift still shows, with one frame between them;
			// the save must still hold 600, not 1200.
			Engine.PressKey(KeyCode.Escape);
			Engine.Frame();
			Engine.PressKey(KeyCode.Escape);
			Assert.Contains("popup PattyGift closes", p.Do("wait 1"));
			Assert.Equal(600, (int)JObject.Parse(p.Save)["patties"]);
		}
	}

	[Fact]
	public void EnvironmentScreenInfoBackAndChoose()
	{
		using (Play p = new Play())
		{
			p.ToPlayerScreen();
			Assert.Contains("SelectItems/Title: \"Bikini Bottom\"", p.Do("pick\nshow"));
			Assert.Contains("InfoEnvironment/Header: \"Bikini Bottom\"", p.Do("tap Info\nshow"));
			p.Do("tap Close");
			Assert.Contains("InfoEnvironment/Header: \"Jellyfish Fields\"", p.Do("swipe left\ntap Info\nshow"));
			p.Do("tap Close\nswipe right");
			Assert.Contains("screen Player", p.Do("tap Back"));
			// Two picks pass the player screen and then the environment screen; GetEnvironment
			// answers the name without the space the title shows.
			Assert.Contains("screen Powerup", p.Do("pick\npick"));
			Assert.Equal("BikiniBottom", ScreenManager.Instance.GetEnvironment());
		}
	}

	// a locked item opens the confirmation from its cost up (which takes the patties and saves the unlock), the Purchase popup below it
	[Theory]
	[InlineData("swipe left", "userPlayers", 1999, "screen Environment")]
	[InlineData("swipe left", "userPlayers", 2000, "screen Environment")]
	[InlineData("pick\nswipe left", "userEnvironments", 9999, "screen Powerup")]
	[InlineData("pick\nswipe left", "userEnvironments", 10000, "screen Powerup")]
	public void BuyingALockedItemNeedsItsCost(string toItem, string owned, int patties, string next)
	{
		// A player costs 2000 and an environment 10000; the rows put the patties one below and
		// exactly at that cost.
		int cost = owned == "userPlayers" ? 2000 : 10000;
		using (Play p = new Play(before: Play.Saved(DateTime.Now, patties)))
		{
			// Environments are reached by picking the unlocked player first, so toItem begins with
			// pick for them.
			string o = p.Do("tap Play\n" + toItem + "\npick");
			if (patties < cost)
			{
				Assert.Contains("popup Purchase opens", o);
				Assert.DoesNotContain("Confirmation", o);
				Assert.Equal(patties, (int)JObject.Parse(p.Save)["patties"]);
				Assert.Equal(new int[] { 0 }, JObject.Parse(p.Save)[owned].ToObject<int[]>());
			}
			else
			{
				Assert.Contains("popup Confirmation opens", o);
				// The cost is written with group separators, e.g. 10000 as 10,000 in an English
				// culture.
				Assert.Contains("Confirmation/Body: \"Unlock this for " + cost.ToString("#,##0") + " Krabby Patties?\"", p.Do("show"));
				p.Do("tap Yes\nwait 2");
				JObject save = JObject.Parse(p.Save);
				Assert.Equal(patties - cost, (int)save["patties"]);
				// The bought item's index 1 is appended after the owned index 0.
				Assert.Equal(new int[] { 0, 1 }, save[owned].ToObject<int[]>());
				Assert.Contains(next, p.Do("pick"));
			}
		}
	}

	[Fact]
	public void BoostScreenTogglesShowTheRunningCostAndPlayTakesIt()
	{
		using (Play p = new Play())
		{
			p.ToPlayerScreen();
			p.Do("pick\npick");
			// From 600 patties the tally runs: time boost 200, the score boost adds 150 (350), the
			// special boost 150 (500), and turning the score boost off takes its 150 back (350).
			Assert.Contains("CurrentPattyTally: \"200\"", p.Do("tap TimeBoost\nshow"));
			Assert.Contains("CurrentPattyTally: \"350\"", p.Do("tap ScoreBoost\nshow"));
			Assert.Contains("CurrentPattyTally: \"500\"", p.Do("tap SpecialBoost\nshow"));
			Assert.Contains("CurrentPattyTally: \"350\"", p.Do("tap ScoreBoost\nshow"));
			Assert.Contains("screen Gameplay", p.Do("tap Play"));
			// Play takes the 350 shown, leaving 600 - 350 = 250.
			Assert.Equal(250, (int)JObject.Parse(p.Save)["patties"]);
			Assert.Contains("time left: 80", p.Do("wait 1\nshow"));
		}
	}

	// a boost is taken while the patties cover the running cost with it, exactly too; past that the Purchase popup opens and the boost stays off
	[Fact]
	public void BoostBeyondThePattiesOpensPurchase()
	{
		using (Play p = new Play(before: Play.Saved(DateTime.Now, 350)))
		{
			// With 350 patties, the time boost (200) and score boost (150) together cost exactly
			// 350, which is still allowed.
			p.Do("tap Play\npick\npick\ntap TimeBoost");
			Assert.Contains("CurrentPattyTally: \"350\"", p.Do("tap ScoreBoost\nshow"));
			// The special boost would raise the cost to 500, above 350, so Purchase opens and the
			// tally stays at 350.
			string o = p.Do("tap SpecialBoost\nshow");
			Assert.Contains("popup Purchase opens", o);
			Assert.Contains("CurrentPattyTally: \"350\"", o);
			p.Do("tap Close\ntap Play");
			// Play takes the 350, leaving 0.
			Assert.Equal(0, (int)JObject.Parse(p.Save)["patties"]);
		}
	}
}
