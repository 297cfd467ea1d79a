/*
 * Fills a stats popup with localized titles and saved values from SaveController, and drives its
 * close button, platform button and two cheat buttons. Start adapts the platform button for Amazon
 * or Google and registers the input delegates. Init is a separate call that fills in the texts and
 * numbers. Each button handles input the same way. On release or tap after a press, it sets
 * buttonLocked and starts a coroutine that clears the lock when it finishes, so further taps and
 * Escape are ignored until then.
 */
using UnityEngine;
using System.Collections;

public class MyStatsPopup : MonoBehaviour 
{
	[SerializeField] private SpriteText Header;
	[SerializeField] private SpriteText WeeklyTitle;
	[SerializeField] private SpriteText MonthlyTitle;
	[SerializeField] private SpriteText AllTimeTitle;
	[SerializeField] private SpriteText GamesPlayedTitle;
	[SerializeField] private SpriteText WeeklyAmount;
	[SerializeField] private SpriteText MonthlyAmount;
	[SerializeField] private SpriteText AllTimeAmount;
	[SerializeField] private SpriteText GamesPlayedAmount;
	[SerializeField] private SpriteText KrabbyPattyAmount;
	[SerializeField] private SpriteText CurrentLevelText;
	[SerializeField] private UIProgressBar LevelProgressBar;
	[SerializeField] private UIButton3D CloseButton;
	[SerializeField] private UIButton3D GameCenterButton;
	[SerializeField] private SpriteText CurrentExpText;
	[SerializeField] private Sprite AmazonStoreSprite;
	[SerializeField] private UIButton AddKrabbyPattyCheat;
	[SerializeField] private UIButton AddLevelCheat;
	/// <summary>
	/// Local scales are captured in Start so each button can be restored after the 0.8 shrink it
	/// gets on press.
	/// </summary>
	private Vector3 CloseButtonScale;
	private Vector3 GameCenterButtonScale;
	/// <summary>
	/// Set whenever an action coroutine starts and cleared at that coroutine's end; every delegate
	/// and the Escape check test it first.
	/// </summary>
	private bool buttonLocked;
	/// <summary>
	/// One flag is shared by all four buttons rather than kept per button.
	/// </summary>
	private bool buttonPressed;
	private float currentEXP;
	private bool Amazon;
	private bool Google;

	void Start () 
	{
		Amazon = SaveController.Instance.GetAmazon();
		Google = SaveController.Instance.GetGoogle();
		if(Amazon)
		{
			// On Amazon, child 1 of the platform button gets the store sprite and child 0 gets the
			// localized store label, so the prefab must keep that child order.
			GameCenterButton.transform.GetChild(1).GetComponent<SpriteRenderer>().sprite = AmazonStoreSprite;
			GameCenterButton.transform.GetChild(0).GetComponent<SpriteText>().Text = SaveController.Instance.GetText("amazon_store_header");
		}
		if(Google)
		{
			// On Google the button is deactivated, its parent is moved to y = -0.5, the parent's
			// first child is moved to y = 1.35 and scaled to 0.92 in y, and a nested child under
			// child 7 is hidden; every index here depends on the prefab hierarchy.
			GameCenterButton.active = false;
			GameCenterButton.transform.parent.transform.position = new Vector3(GameCenterButton.transform.parent.transform.position.x,(float)-.5,GameCenterButton.transform.parent.transform.position.z);
			GameCenterButton.transform.parent.transform.GetChild(0).localPosition = new Vector3(GameCenterButton.transform.parent.transform.GetChild(0).localPosition.x,(float)1.35,GameCenterButton.transform.parent.transform.GetChild(0).localPosition.z);
			GameCenterButton.transform.parent.transform.GetChild(0).localScale = new Vector3(GameCenterButton.transform.parent.transform.GetChild(0).localScale.x,.92f,GameCenterButton.transform.parent.transform.GetChild(0).localScale.z);
			GameCenterButton.transform.parent.transform.GetChild(7).GetChild(1).active = false;
		}
		CloseButton.AddInputDelegate(CloseDelegate);
		CloseButtonScale = CloseButton.transform.localScale;
		((BoxCollider)CloseButton.collider).size *= 1.5f;

		GameCenterButton.AddInputDelegate(GameCenterDelegate);
		GameCenterButtonScale = GameCenterButton.transform.localScale;

		AddKrabbyPattyCheat.AddInputDelegate(AddKrabbyPattyCheatDelegate);
		AddLevelCheat.AddInputDelegate(AddLevelCheatDelegate);
	}

	void Update () 
	{
		// Escape goes through the same lock, so it cannot start a second close while one is
		// already running.
		if (!buttonLocked && Input.GetKeyDown(KeyCode.Escape))
		{
			buttonLocked = true;
			StartCoroutine(HandleCloseClicked());
		}
	}

	/// <summary>
	/// Reads every value fresh from SaveController, so calling it again refreshes the popup. Counts
	/// use "#,##0", which adds group separators; for example, 1234567 shows as 1,234,567 under an
	/// English culture.
	/// </summary>
	public void Init()
	{
		Header.Text = SaveController.Instance.GetText("my_stats_header");
		WeeklyTitle.Text = SaveController.Instance.GetText("highscore_1");
		MonthlyTitle.Text = SaveController.Instance.GetText("highscore_2");
		AllTimeTitle.Text = SaveController.Instance.GetText("highscore_3");
		GamesPlayedTitle.Text = SaveController.Instance.GetText("my_stats_games_played_header");
		int Weekly, Monthly, AllTime;
		SaveController.Instance.GetHighScores(out Weekly, out Monthly, out AllTime);
		WeeklyAmount.Text = Weekly.ToString("#,##0");
		MonthlyAmount.Text = Monthly.ToString("#,##0");
		AllTimeAmount.Text = AllTime.ToString("#,##0");
		GamesPlayedAmount.Text = SaveController.Instance.GetGamesPlayed().ToString("#,##0");
		KrabbyPattyAmount.Text = SaveController.Instance.GetCurrentPatties().ToString("#,##0");
		
		CurrentLevelText.Text = SaveController.Instance.GetLevel().ToString();
		// The bar value is the product of the current EXP and the value returned by
		// GetEXPIncrement(0, false).
		LevelProgressBar.Value = SaveController.Instance.GetCurrentEXP() * SaveController.Instance.GetEXPIncrement(0,false);
		// A value of exactly 1 is shown as 0.99, so the bar never displays as full, and the text
		// below reads "99%".
		if(LevelProgressBar.Value == 1){
			LevelProgressBar.Value = (float).99;
		}
		// The percentage comes from the adjusted bar value and "##0" rounds it; for example, 0.456
		// becomes 45.6 and shows as "46%".
		CurrentExpText.Text = (LevelProgressBar.Value*100).ToString("##0") + "%";
	}
	
	private void CloseDelegate(ref POINTER_INFO ptr)
	{
		if (!buttonLocked)
		{
			switch(ptr.evt)
			{
			case POINTER_INFO.INPUT_EVENT.PRESS:
				// Press shrinks the button to 80% and plays the close sound. Release or tap acts
				// only if a press was seen first.
				CloseButton.transform.localScale = CloseButtonScale * 0.8f;
				buttonPressed = true;
				AudioController.Play("sfx_close_button");
				break;
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.TAP:
				if (buttonPressed)
				{
					buttonPressed = false;
					buttonLocked = true;
					CloseButton.transform.localScale = CloseButtonScale;
					StartCoroutine(HandleCloseClicked());
				}
				break;
			}
		}
	}
	/// <summary>
	/// The first short wait defers the work out of the input callback. Clearing "easeIn" starts the
	/// exit animation, and the 0.15 s wait lets it play before ScreenManager is told the popup
	/// closed.
	/// </summary>
	private IEnumerator HandleCloseClicked()
	{
		yield return new WaitForSeconds(.001f);
        GetComponent<Animator>().SetBool("easeIn", false);
		yield return new WaitForSeconds(.15f);
		ScreenManager.Instance.PopupClosed();
		buttonLocked = false;
	}

	/// <summary>
	/// Same press/release pattern as the close button. On release, Google is checked before Amazon,
	/// so if both flags are set the Google Play path runs; with neither set, Game Center opens.
	/// </summary>
	private void GameCenterDelegate(ref POINTER_INFO ptr)
	{
		if (!buttonLocked)
		{
			switch(ptr.evt)
			{
			case POINTER_INFO.INPUT_EVENT.PRESS:
				GameCenterButton.transform.localScale = GameCenterButtonScale * 0.8f;
				buttonPressed = true;
				AudioController.Play("sfx_close_button");
				break;
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.TAP:
				if (buttonPressed)
				{
					buttonPressed = false;
					buttonLocked = true;
					GameCenterButton.transform.localScale = GameCenterButtonScale;
					if(Google)
					{
						StartCoroutine(HandleGooglePlayClicked());
					}
					else if(Amazon)
					{
						StartCoroutine(HandleAmazonStoreClicked());
					}
					else
					{
						StartCoroutine(HandleGameCenterClicked());
					}
				}
				break;
			}
		}
	}
	/// <summary>
	/// Each platform handler opens its service through SaveController and closes the popup straight
	/// away, without the exit animation used by HandleCloseClicked.
	/// </summary>
	private IEnumerator HandleGameCenterClicked()
	{
		yield return new WaitForSeconds(.001f);
		SaveController.Instance.OpenGameCenter();
		ScreenManager.Instance.PopupClosed();
		buttonLocked = false;
	}
	
	
	private IEnumerator HandleGooglePlayClicked()
	{
		yield return new WaitForSeconds(.001f);
		SaveController.Instance.OpenGooglePlay();
		ScreenManager.Instance.PopupClosed();
		buttonLocked = false;
	}
	
	private IEnumerator HandleAmazonStoreClicked()
	{
		yield return new WaitForSeconds(.001f);
		SaveController.Instance.OpenAmazonStore();
		ScreenManager.Instance.PopupClosed();
		buttonLocked = false;
	}

	private void AddKrabbyPattyCheatDelegate(ref POINTER_INFO ptr)
	{
		if (!buttonLocked)
		{
			switch(ptr.evt)
			{
			case POINTER_INFO.INPUT_EVENT.PRESS:
				buttonPressed = true;
				break;
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.TAP:
				if (buttonPressed)
				{
					buttonPressed = false;
					buttonLocked = true;
					StartCoroutine(HandleAddKrabbyPattyCheatDelegateClicked());
				}
				
				break;
			}
		}
	}
	/// <summary>
	/// Adds 10000 patties only when SaveController reports cheats enabled. The lock is cleared
	/// either way.
	/// </summary>
	private IEnumerator HandleAddKrabbyPattyCheatDelegateClicked()
	{
		yield return new WaitForSeconds(.001f);
		if(SaveController.Instance.GetCheats())
		{
			SaveController.Instance.SetCurrentPatties(SaveController.Instance.GetCurrentPatties() + 10000);
			// This text is written without the "#,##0" grouping that Init uses.
			KrabbyPattyAmount.Text = SaveController.Instance.GetCurrentPatties().ToString();
		}
		buttonLocked = false;
	}

	private void AddLevelCheatDelegate(ref POINTER_INFO ptr)
	{
		if (!buttonLocked)
		{
			switch(ptr.evt)
			{
			case POINTER_INFO.INPUT_EVENT.PRESS:
				buttonPressed = true;
				break;
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.TAP:
				if (buttonPressed)
				{
					buttonPressed = false;
					buttonLocked = true;
					StartCoroutine(HandleAddLevelCheatClicked());
				}
				
				break;
			}
		}
	}
	/// <summary>
	/// Only the level text is refreshed here. The progress bar and EXP percentage keep their old
	/// values until Init runs again.
	/// </summary>
	private IEnumerator HandleAddLevelCheatClicked()
	{
		yield return new WaitForSeconds(.001f);
		if(SaveController.Instance.GetCheats())
		{
			SaveController.Instance.AddCheatLevel();
			CurrentLevelText.Text = SaveController.Instance.GetLevel().ToString();
		}
		buttonLocked = false;
	}
}
