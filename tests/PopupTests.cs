using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The main menu and its popups, the purchase popup, the ad service's rewards, and the popups and
// danger bubbles that no screen opens or spawns.
public class PopupTests
{
	/// <summary>
	/// Read from the copy beside the test build, not from src/.
	/// </summary>
	static readonly JObject Languages = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "LanguageData.json")));

	// the last value the named text showed in this output
	static string Text(string output, string name)
	{
		MatchCollection m = Regex.Matches(output, Regex.Escape(name) + ": \"([^\"]*)\"");
		// The last match, since the output may show a text before and after it changes. Null when
		// it never showed.
		return m.Count == 0 ? null : m[m.Count - 1].Groups[1].Value;
	}

	static string German(string key)
	{
		// Null when the German texts lack the key.
		return (string)Languages["german"][key];
	}

	// the main menu: Settings saves the volumes; Language switches the texts of what opens after it
	[Fact]
	public void MainMenuSavesTheVolumesAndSwitchesTheLanguage()
	{
		using (Play p = new Play())
		{
			p.ToPlayerScreen();
			string o = p.Do("tap Menu\ntap Settings\nslider MusicSlider 0.3\nslider SFXSlider 0.6\ntap Close\nshow");
			// a Google build hides the Game Center button
			Assert.Contains("MyStatsButton", o);
			Assert.DoesNotContain("GameCenterButton", o);
			Assert.Contains("\"music\": 0.3", p.Save);
			Assert.Contains("\"sfx\": 0.6", p.Save);
			// German is chosen first, so every popup opened after it must show German text.
			o = p.Do("tap Language\ntap german\nshow\ntap Close\ntap Credits\nshow\ntap Close\ntap MyStats\nshow\ntap Close\ntap BuyKrabbyPatties\nshow");
			Assert.Equal(German("language_header"), Text(o, "Language/Header"));
			Assert.Equal(German("credits_body_1"), Text(o, "Credits/CreditsText0"));
			Assert.Equal(German("my_stats_header"), Text(o, "MyStats/Header"));
			Assert.Equal(German("purchase_header"), Text(o, "Purchase/Header"));
		}
	}

	// the EULA and privacy popups show the page of the game's language, written to the data folder
	[Theory]
	[InlineData(SystemLanguage.English, "EULA", "eula.htm")]
	[InlineData(SystemLanguage.German, "EULA", "de_eula.htm")]
	[InlineData(SystemLanguage.French, "EULA", "fr_eula.htm")]
	[InlineData(SystemLanguage.French, "PP", "fr_pp.htm")]
	public void PagePopupShowsItsLanguagesPageUntilClosed(SystemLanguage language, string popup, string page)
	{
		// Cleared before the game starts, so exactly one page is expected.
		WebViewObject.Pages.Clear();
		using (Play p = new Play(language))
		{
			p.ToPlayerScreen();
			p.Do("tap Menu\ntap " + popup);
			// English has no prefix; German and French pages take "de_" and "fr_".
			Assert.Equal(new[] { "file://" + p.DataPath + "/" + page }, WebViewObject.Pages);
			Assert.True(File.Exists(Path.Combine(p.DataPath, page)));
			Assert.True(WebViewObject.Visible);
			string o = p.Do("tap Close");
			Assert.Contains("popup " + popup + " closes", o);
			Assert.False(WebViewObject.Visible);
		}
	}

	// the hidden buttons of My Stats and of the round add only once the main menu's hidden button turned cheats on,
	// and its label says so
	[Fact]
	public void CheatButtonsAddOnlyWithCheatsOn()
	{
		using (Play p = new Play())
		{
			p.ToPlayerScreen();
			string o = p.Do("tap Menu\ntap MyStats\ntap AddKrabbyPattyCheat\ntap AddLevelCheat\nshow\ntap Close");
			// With cheats off the hidden buttons change nothing: still 600 patties and level 1.
			Assert.Equal("600", Text(o, "MyStats/KrabbyPattyAmount"));
			Assert.Equal("1", Text(o, "MyStats/CurrentLevelText"));
			o = p.Do("tap Cheats\nshow\ntap MyStats\ntap AddKrabbyPattyCheat\ntap AddLevelCheat\nshow\ntap Close\ntap Close");
			Assert.Equal("Cheats On", Text(o, "MainMenu/CheatsText"));
			// Each cheat tap adds 10000 patties and one level: 600 + 10000 = 10600.
			Assert.Equal("10600", Text(o, "MyStats/KrabbyPattyAmount"));
			Assert.Equal("2", Text(o, "MyStats/CurrentLevelText"));
			Assert.Contains("\"patties\": 10600", p.Save);
			o = p.Do("pick\npick\ntap Play\nwait 4\nshow");
			int time = int.Parse(Text(o, "Timer/TimerText"));
			o = p.Do("tap ScoreCheat\ntap TimeCheat\nshow");
			Assert.Equal("10000", Text(o, "Score/ScoreText"));
			// The time cheat adds about 10 s. The range allows for time passing between the two
			// reads.
			Assert.InRange(int.Parse(Text(o, "Timer/TimerText")), time + 8, time + 10);
		}
	}

	// a pack goes to the store; unpaid, the product is given back, the popup closes, the No Wi-Fi popup tells
	// of the shop and the patties stay; the popup is left ready for the next purchase, which fails once too
	[Fact]
	public void BuyingAPackAsksTheStoreAndUnpaidShowsTheStoresNoWifi()
	{
		// Static lists shared by all games. Cleared so they hold only this test's two asks.
		GoogleIAB.Purchases.Clear();
		GoogleIAB.Consumed.Clear();
		using (Play p = new Play())
		{
			p.ToPlayerScreen();
			string o = p.Do("tap KrabbyPattyAdd\ntap 1\nshow\ntap Close");
			Assert.Contains("popup Purchase closes", o);
			Assert.Equal((string)Languages["english"]["no_wifi_body_IAP"], Text(o, "NoWifi/Body"));
			o = p.Do("tap KrabbyPattyAdd\ntap 3\nshow");
			// Product ids exactly as the store is asked for them. An unpaid product is consumed
			// too, so it can be bought again.
			string[] asked = { "com.brimevex.bubbleparty.krabbypattiespack1", "com.brimevex.bubbleparty.krabbypattypack3" };
			Assert.Equal(asked, GoogleIAB.Purchases);
			Assert.Equal(asked, GoogleIAB.Consumed);
			// The second failure opens NoWifi once, and it is then the only popup open.
			Assert.Single(Regex.Matches(o, "popup NoWifi opens"));
			// Carriage returns are dropped so the line check holds with Windows line ends.
			Assert.Contains("popups: NoWifi\n", o.Replace("\r", ""));
			Assert.Contains("patties: 600", o);
			Assert.Contains("\"patties\": 600", p.Save);
		}
	}

	// a pack the store sells (only a test's own call makes it sell) adds its patties once the purchase is consumed
	[Fact]
	public void SoldPackAddsItsPatties()
	{
		using (Play p = new Play())
		{
			p.ToPlayerScreen();
			// Only the next purchase sells, so this must come before the tap.
			GoogleIABManager.SellNextPurchase("order-1", "token-1");
			string o = p.Do("tap KrabbyPattyAdd\ntap 2\nwait 3.5\nshow");
			Assert.Contains("popup Purchase closes", o);
			// Pack 2 adds 5000 to the gift's 600, shown as "5,600". The wait lets the consume
			// finish first.
			Assert.Contains("\"patties\": 5600", p.Save);
			Assert.Equal("5,600", Text(o, "Player/KrabbyPattyTotal"));
		}
	}

	// a pack whose price the store's inventory gives as pending shows the Pending popup instead of the store
	[Fact]
	public void PendingPackShowsThePendingPopup()
	{
		GoogleIAB.Purchases.Clear();
		// Three store items; the second's price is the pending header text, which marks that pack
		// pending. The inventory is static, so it is cleared in finally for the other tests.
		GoogleIABEventListener.AvailableItems.AddRange(new[] { new GoogleSkuInfo("$1.99"), new GoogleSkuInfo((string)Languages["english"]["pending_header"]), new GoogleSkuInfo("$6.99") });
		try
		{
			using (Play p = new Play())
			{
				p.ToPlayerScreen();
				string o = p.Do("tap KrabbyPattyAdd\ntap 2\nshow");
				Assert.Contains("popup Pending opens", o);
				Assert.Equal((string)Languages["english"]["pending_body"], Text(o, "Pending/Body"));
				// The store was never asked.
				Assert.Empty(GoogleIAB.Purchases);
				o = p.Do("tap Yes\nshow");
				// Yes closes Pending and leaves Purchase open.
				Assert.Contains("popups: Purchase\n", o.Replace("\r", ""));
			}
		}
		finally
		{
			GoogleIABEventListener.AvailableItems.Clear();
		}
	}

	// the ad service's reward and purchase events grant a character, Jellyfish Fields and patties, saved and shown
	[Fact]
	public void UpsightRewardsAndPurchasesAreGrantedAndSaved()
	{
		using (Play p = new Play())
		{
			p.ToPlayerScreen();
			UpsightManager.FireUnlockedReward("character_sandy", 1);
			UpsightManager.FireUnlockedReward("environment_jellyfishfield", 1);
			UpsightManager.FireUnlockedReward("single_krabby_patty", 250);
			UpsightManager.FireMakePurchase("com.brimevex.BubbleParty.krabbypatty2.discount1");
			JObject save = JObject.Parse(p.Save);
			Assert.Equal(new[] { 0, 2 }, save["userPlayers"].ToObject<int[]>());
			Assert.Equal(new[] { 0, 1 }, save["userEnvironments"].ToObject<int[]>());
			// The gift's 600, plus the 250 of the reward's quantity, plus 5000 from the discounted
			// pack: 5850.
			Assert.Equal(600 + 250 + 5000, (int)save["patties"]);
			// Sandy is player 2, two swipes left of SpongeBob.
			string o = p.Do("tap Back\ntap Play\nswipe left\nswipe left\nshow");
			Assert.Equal("Sandy", Text(o, "SelectItems/Title"));
		}
	}

	// the Age Gate asks for a product: a wrong answer asks again, the right one confirms; three wrong answers close it
	[Fact]
	public void AgeGateConfirmsTheRightAnswerOnly()
	{
		using (Play p = new Play())
		{
			p.ToPlayerScreen();
			int confirmed = 0;
			ScreenManager.Instance.AgeGateConfirmed += () => confirmed++;
			ScreenManager.Instance.ShowPopup("AgeGate");
			string o = p.Do("show\ntype 99\nwait 0.5\nshow");
			Assert.Equal(0, confirmed);
			Assert.DoesNotContain("popup AgeGate closes", o);
			// After a wrong answer the text box must be tapped again before typing.
			o = p.Do("tap TextBox\ntype " + Answer(Text(o, "AgeGate/CurrentQuestion")));
			Assert.Contains("popup AgeGate closes", o);
			Assert.Equal(1, confirmed);
			ScreenManager.Instance.ShowPopup("AgeGate");
			// Three wrong answers close it without raising the event, so confirmed stays 1.
			o = p.Do("wait 0.1\ntype 99\nwait 0.5\ntap TextBox\ntype 99\nwait 0.5\ntap TextBox\ntype 99\nwait 0.5");
			Assert.Contains("popup AgeGate closes", o);
			Assert.Equal(1, confirmed);
		}
	}

	static string Answer(string question)
	{
		// E.g. "7 x 8 = ?" answers "56". A question in another form fails to parse.
		Match m = Regex.Match(question, @"(\d+) x (\d+) = \?");
		return (int.Parse(m.Groups[1].Value) * int.Parse(m.Groups[2].Value)).ToString();
	}

	// the Rating popup asks to rate in the store: Sure opens the store page, No Thanks does not
	[Theory]
	[InlineData("Sure", 1)]
	[InlineData("NoThanks", 0)]
	public void RatingOpensTheStoreOnlyOnSure(string button, int urls)
	{
		using (Play p = new Play())
		{
			p.ToPlayerScreen();
			Engine.OpenedUrls.Clear();
			ScreenManager.Instance.ShowPopup("Rating");
			string o = p.Do("wait 0.1\nshow\ntap " + button + "\nshow");
			Assert.Contains("buttons: SureButton, NoThanksButton", o);
			Assert.Equal(urls, Engine.OpenedUrls.Count);
		}
	}

	// the danger bubbles, made as BubbleManager makes its special bubbles (DANGER_COUNT is 0, so it makes
	// none): a copy of its Bubble prefab with the kind's script and the level's danger sprite, risen from a
	// spawner into its list. The type is a special one (below the characters), as power-ups have.
	static void MakeDangerBubble<T>() where T : DangerBubble
	{
		BubbleManager manager = GameObject.FindGameObjectWithTag("GameController").GetComponent<BubbleManager>();
		GameObject bubble = (GameObject)UnityEngine.Object.Instantiate((GameObject)Field(manager, "Bubble"));
		bubble.AddComponent<T>();
		// First danger sprite; MagnetPower supplies the special type.
		bubble.GetComponent<Bubble>().Init((int)GameConstants.BubbleTypes.MagnetPower, ((Sprite[])Field(manager, "DangerBubbleSprites"))[0]);
		bubble.transform.parent = manager.transform;
		bubble.transform.position = ((Transform[])Field(manager, "BubbleSpawners"))[2].position;
		((List<Bubble>)Field(manager, "bubbles")).Add(bubble.GetComponent<Bubble>());
	}

	static object Field(object target, string name)
	{
		// A name that is no private instance field makes GetField return null, and this throws.
		return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
	}

	static string Number(string bubbles, string kind)
	{
		// The bubble's number from a "<n> <kind> " entry, or null when none of that kind is left.
		Match m = Regex.Match(bubbles, @"(\d+) " + kind + " ");
		return m.Success ? m.Groups[1].Value : null;
	}

	// touching the Jellyfish stuns the touch for 5 s; touching the Nasty Patty then takes 10 s and it goes
	[Fact]
	public void DangerBubblesStunTheTouchAndTakeTime()
	{
		using (Play p = new Play())
		{
			p.ToPlayerScreen();
			p.Do("pick\npick\ntap Play\nwait 4");
			MakeDangerBubble<JellyfishBubble>();
			MakeDangerBubble<NastyPattyBubble>();
			string o = p.Do("wait 1\nbubbles");
			string jellyfish = Number(o, "Jellyfish");
			string nastyPatty = Number(o, "NastyPatty");
			// The Jellyfish pops and stuns the touch, so the Nasty Patty chain that follows is
			// ignored.
			o = p.Do("chain " + jellyfish + "\nchain " + nastyPatty + "\nbubbles\nshow");
			Assert.Null(Number(o, "Jellyfish"));
			Assert.Equal(nastyPatty, Number(o, "NastyPatty"));
			int time = int.Parse(Text(o, "Timer/TimerText"));
			// Past the stun, the Nasty Patty chain is taken.
			o = p.Do("wait 4\nchain " + nastyPatty + "\nbubbles\nshow");
			Assert.Null(Number(o, "NastyPatty"));
			// 4 s waited plus 10 taken is time − 14. One more second is allowed for rounding, e.g.
			// 50 gives 34 to 36.
			Assert.InRange(int.Parse(Text(o, "Timer/TimerText")), time - 16, time - 14);
		}
	}
}
