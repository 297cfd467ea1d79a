/*
 * Drives the boost-selection screen shown before a run: players toggle three paid boosts, watch
 * their running cost count up or down, then start play, go back, or open purchase, menu and store
 * popups. Each button sends its input to a delegate. On press the delegate shrinks the button. On
 * release or tap it locks input and starts a coroutine that does the work after a brief wait.
 * Toggling a boost updates ScreenManager at once and sets a flag that Update uses to animate the
 * cost tally; the lock is released when that animation ends. Pressing Play deducts the tally from
 * the saved patty count, sends DeltaDNA analytics events and loads gameplay.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class PowerupMenu : MonoBehaviour 
{
	[SerializeField]
	private UIButton3D PlayButton;
	[SerializeField]
	private UIButton3D TimeBoostButton;
	[SerializeField]
	private UIButton3D ScoreBoostButton;
	[SerializeField]
	private UIButton3D SpecialBoostButton;
	/// <summary>
	/// Containers whose sprite swaps between SelectedButton and UnselectedButton to show whether
	/// each boost is chosen.
	/// </summary>
	[SerializeField]
	private SpriteRenderer TimeBoostButtonContainer;
	[SerializeField]
	private SpriteRenderer ScoreBoostButtonContainer;
	[SerializeField]
	private SpriteRenderer SpecialBoostButtonContainer;
	[SerializeField]
	private UIButton3D BackButton;
	[SerializeField]
	private UIButton3D MenuButton;
	[SerializeField]
	private UIButton3D KrabbyPattyAddButton;
	[SerializeField]
	private UIButton3D GameCenterButton;
	[SerializeField]
	private SpriteText KrabbyPattyTotal;
	[SerializeField]
	private SpriteText BoostDescription;
	[SerializeField]
	private SpriteText PlayButtonText;
	[SerializeField]
	private SpriteText Title;
	[SerializeField]
	private SpriteText Subtitle;
	[SerializeField]
	private SpriteText CurrentPattyTally;
	[SerializeField]
	private SpriteText TotalText;
	/// <summary>
	/// Objects that Init deactivates when SaveController reports the remove-alpha flag.
	/// </summary>
	[SerializeField]
	private GameObject[] AlphaObjects;
	[SerializeField]
	private Sprite SelectedButton;
	[SerializeField]
	private Sprite UnselectedButton;
	/// <summary>
	/// Update shows this panel at 0.66 scale while the tally is non-zero and scales it to zero
	/// otherwise.
	/// </summary>
	[SerializeField]
	private GameObject TotalObject;
	[SerializeField]
	private GameObject WeeklyObject;
	[SerializeField]
	private GameObject AllTimeObject;
	[SerializeField]
	private GameObject LevelUpObject;
	[SerializeField]
	private SpriteText WeeklyHeader;
	[SerializeField]
	private SpriteText AllTimeHeader;
	[SerializeField]
	private SpriteText WeeklyAmount;
	[SerializeField]
	private SpriteText AllTimeAmount;
	[SerializeField]
	private SpriteText CurrentLevelText;
	[SerializeField]
	private UIProgressBar LevelProgressBar;
	[SerializeField]
	private SpriteText CurrentExpText;
	[SerializeField]
	private Sprite GooglePlaySprite;
	[SerializeField]
	private Sprite AmazonStoreSprite;

	/// <summary>
	/// Set when a release or tap starts a handler coroutine; while it is true every button delegate
	/// ignores input. The handler clears it, or for boost toggles Update clears it once the tally
	/// animation finishes.
	/// </summary>
	private bool buttonLocked = false;
	/// <summary>
	/// One press flag shared by all buttons; a release or tap only acts if a press was seen first.
	/// </summary>
	private bool buttonPressed = false;
	/// <summary>
	/// Selection state per boost, indexed like boostCosts; allocated in Start with three false
	/// entries.
	/// </summary>
	private bool[] powerupSelected = null;
	/// <summary>
	/// Set by a boost handler so that Update animates CurrentPattyTally toward the new total.
	/// </summary>
	private bool updateKrabbyPattyTotal = false;
	/// <summary>
	/// Play button's resting scale, captured in Start so the press shrink can be undone exactly.
	/// </summary>
	private Vector3 buttonSize;
	/// <summary>
	/// Length in seconds of the tally count animation.
	/// </summary>
	private float maxCountTime = 0.15f;
	private float timer = 0.0f;
	/// <summary>
	/// Costs in patties of the time, score and special boosts, matching indexes 0, 1 and 2 of
	/// powerupSelected.
	/// </summary>
	private int[] boostCosts = { 200, 150, 150 };
	/// <summary>
	/// Index of the boost most recently toggled; Update reads it to pick the cost and direction of
	/// the animation.
	/// </summary>
	private int boostIndex = 0;
	private int tempPatties = 0;
	/// <summary>
	/// Total cost of the selected boosts. Update commits a change to it only after the animation
	/// ends, and HandlePlayClicked deducts it.
	/// </summary>
	private int tempTally = 0;
	/// <summary>
	/// Resting scale of the score boost button, used to restore all three boost buttons after a
	/// press.
	/// </summary>
	private Vector3 myScale;
	/// <summary>
	/// Store flags read once in Start; they choose the corner button's sprite and which store its
	/// tap opens.
	/// </summary>
	private bool Google;
	private bool Amazon;
	
	void Start () 
	{
		// Read before any press can shrink the button.
		buttonSize = PlayButton.transform.localScale;
		Google = SaveController.Instance.GetGoogle ();
		Amazon = SaveController.Instance.GetAmazon ();
		tempTally = 0;
		CurrentPattyTally.Text = "0";
		// Side buttons shift horizontally by the screen offset from SaveController: Back to the
		// right, Menu to the left, and the store button to the left by that offset divided by 1.1.
		BackButton.transform.position = new Vector3 (BackButton.transform.position.x + SaveController.Instance.GetScreenOffset(), BackButton.transform.position.y, BackButton.transform.position.z);
		MenuButton.transform.position = new Vector3 (MenuButton.transform.position.x - SaveController.Instance.GetScreenOffset(), MenuButton.transform.position.y, MenuButton.transform.position.z);
		GameCenterButton.transform.position = new Vector3 (GameCenterButton.transform.position.x - SaveController.Instance.GetScreenOffset() / 1.1f, GameCenterButton.transform.position.y, GameCenterButton.transform.position.z);
		// Google is checked after Amazon, so if both flags are set the Google sprite is the one
		// kept.
		if(Amazon)
		{
			GameCenterButton.transform.GetComponent<SpriteRenderer>().sprite = AmazonStoreSprite;		
		}
		if (Google) 
		{
			GameCenterButton.transform.GetComponent<SpriteRenderer>().sprite = GooglePlaySprite;		
			// With Google the store button is deactivated and the add-patties button moves 0.5
			// units right.
			GameCenterButton.active = false;
			KrabbyPattyAddButton.transform.position = new Vector3 (KrabbyPattyAddButton.transform.position.x + 0.5f, KrabbyPattyAddButton.transform.position.y, KrabbyPattyAddButton.transform.position.z);
		}
		// Panels are scaled in x and y by the screen scale through a zero-duration tween, so they
		// resize without visible animation; z keeps its scale.
		WeeklyObject.transform.DOScale(new Vector3(WeeklyObject.transform.localScale.x * SaveController.Instance.GetScreenScale(), WeeklyObject.transform.localScale.y * SaveController.Instance.GetScreenScale(), WeeklyObject.transform.localScale.z), 0.0f);	
		AllTimeObject.transform.DOScale(new Vector3(AllTimeObject.transform.localScale.x * SaveController.Instance.GetScreenScale(), AllTimeObject.transform.localScale.y * SaveController.Instance.GetScreenScale(), AllTimeObject.transform.localScale.z), 0.0f);	
		LevelUpObject.transform.DOScale(new Vector3(LevelUpObject.transform.localScale.x * SaveController.Instance.GetScreenScale(), LevelUpObject.transform.localScale.y * SaveController.Instance.GetScreenScale(), LevelUpObject.transform.localScale.z), 0.0f);	
		// Panels move by multiples of the second screen offset: weekly right by 4x and all-time
		// left by 2x, both down by 1.5x, and the level panel right by 8x.
		WeeklyObject.transform.position = new Vector3 (WeeklyObject.transform.position.x + SaveController.Instance.GetScreenOffset2X() * 4, WeeklyObject.transform.position.y - SaveController.Instance.GetScreenOffset2Y() * 1.5f, WeeklyObject.transform.position.z);
		AllTimeObject.transform.position = new Vector3 (AllTimeObject.transform.position.x - SaveController.Instance.GetScreenOffset2X() * 2, AllTimeObject.transform.position.y - SaveController.Instance.GetScreenOffset2Y() * 1.5f, AllTimeObject.transform.position.z);
		LevelUpObject.transform.position = new Vector3 (LevelUpObject.transform.position.x + SaveController.Instance.GetScreenOffset2X() * 8, LevelUpObject.transform.position.y, LevelUpObject.transform.position.z);
		myScale = new Vector3 (ScoreBoostButton.transform.localScale.x, ScoreBoostButton.transform.localScale.y, ScoreBoostButton.transform.localScale.z);

		// Each delegate handles press, release and tap for its button.
		PlayButton.AddInputDelegate(PlayDelegate);
		TimeBoostButton.AddInputDelegate(TimeBoostDelegate);
		ScoreBoostButton.AddInputDelegate(ScoreBoostDelegate);
		SpecialBoostButton.AddInputDelegate(SpecialBoostDelegate);
		BackButton.AddInputDelegate(BackDelegate);
		MenuButton.AddInputDelegate(MenuDelegate);
		KrabbyPattyAddButton.AddInputDelegate(KrabbyPattyAddDelegate);
		GameCenterButton.AddInputDelegate(GameCenterDelegate);

		// Keeps the patty label in step after a purchase made from a popup.
		ScreenManager.Instance.PurchaseFinished += HandlePurchaseFinished;

		powerupSelected = new bool[3];
	}
	
	void Update () 
	{
		// The hardware back key (Escape) acts like the Back button, but only when no popup is
		// open.
		if (!ScreenManager.Instance.PopupActive()) 
		{
			if (Input.GetKeyDown (KeyCode.Escape))
			{
				StartCoroutine(HandleBackClicked());
			}
		}

		// Character spacing widens as the patty count gains digits: under 100, under 1000, and
		// 1000 or more.
		if (SaveController.Instance.GetCurrentPatties() < 100) 
		{
			KrabbyPattyTotal.CharacterSpacing = 1.1f;
		} 
		else if (SaveController.Instance.GetCurrentPatties() < 1000) 
		{
			KrabbyPattyTotal.CharacterSpacing = 1.2f;		
		}
		else 
		{
			KrabbyPattyTotal.CharacterSpacing = 1.3f;		
		}

		// The total is rewritten every frame, so changes made elsewhere show without an explicit
		// refresh.
		KrabbyPattyTotal.Text = SaveController.Instance.GetCurrentPatties().ToString("#,##0");

		// Each frame lerps from the value currently shown toward the committed tally plus or minus
		// the toggled boost's cost. Lerp clamps t at 1, so once timer reaches maxCountTime the
		// text equals the target. Example: tally 0 and the time boost selected gives a target of
		// 200, and after 0.15 s the text reads 200.
		if (updateKrabbyPattyTotal)
		{
			timer += Time.deltaTime;

			// A newly selected boost counts up; a deselected one counts down.
			if (powerupSelected[boostIndex])
			{
				CurrentPattyTally.Text = Mathf.Lerp(int.Parse(CurrentPattyTally.Text), tempTally + boostCosts[boostIndex], timer/maxCountTime).ToString("#,##0");
			}
			else
			{
				CurrentPattyTally.Text = Mathf.Lerp(int.Parse(CurrentPattyTally.Text), tempTally - boostCosts[boostIndex], timer/maxCountTime).ToString("#,##0");
			}
			
			// The new tally is committed only once the animation completes. Then the input lock
			// left set by the boost handler is released.
			if(timer >= maxCountTime)
			{
				timer = 0.0f;
				updateKrabbyPattyTotal = false;

				if (powerupSelected[boostIndex])
				{
					tempTally = tempTally + boostCosts[boostIndex];
				}
				else 
				{
					tempTally = tempTally - boostCosts[boostIndex];

				}
				buttonLocked = false;
			}
		}

		// The total panel is hidden while no boost is chosen.
		if (tempTally == 0) 
		{
			TotalObject.transform.localScale = new Vector3 (0.0f, 0.0f, 0.0f);
		}
		else 
		{
			TotalObject.transform.localScale = new Vector3 (0.66f, 0.66f, 1.0f);
		}
	}

	/// <summary>
	/// Fills the screen's labels from SaveController: localized text, the current patty total,
	/// weekly and all-time high scores, the level and level progress. Free patties are granted
	/// first, but only when no popup is open.
	/// </summary>
	public void Init()
	{
		if (!ScreenManager.Instance.PopupActive()) 
		{
			if (SaveController.Instance.GetFreeKrabbyPatties() > 0)
			{
				Debug.Log("It does have freeKrabbyPatties");
				SaveController.Instance.RewardFreeKrabbyPatties();
			}
		}
		
		if (SaveController.Instance.GetRemoveAlpha()) 
		{
			for (int i = 0; i < AlphaObjects.Length; i++) 
			{
				AlphaObjects[i].SetActive(false);
			}		
		}

		TotalText.Text = SaveController.Instance.GetText ("totaltext");
		KrabbyPattyTotal.Text = SaveController.Instance.GetCurrentPatties ().ToString("#,##0");
		WeeklyHeader.Text = SaveController.Instance.GetText ("highscore_4");
		AllTimeHeader.Text = SaveController.Instance.GetText ("highscore_6");
		int weekly = 0; int monthly = 0; int allTime = 0;
		SaveController.Instance.GetHighScores (out weekly, out monthly, out allTime);
		WeeklyAmount.Text = weekly.ToString("#,##0");
		AllTimeAmount.Text = allTime.ToString("#,##0");
		CurrentLevelText.Text = SaveController.Instance.GetLevel().ToString();
		
		// Progress is the current EXP times the value from GetEXPIncrement(0, false). A product of
		// exactly 1 is shown as 0.99, so the label reads 99% rather than 100%.
		LevelProgressBar.Value = SaveController.Instance.GetCurrentEXP() * SaveController.Instance.GetEXPIncrement(0, false);
		if(LevelProgressBar.Value == 1)
		{
			LevelProgressBar.Value = 0.99f;
		}
		// Example: a value of 0.456 gives 45.6, which formats as "46%".
		CurrentExpText.Text = (LevelProgressBar.Value * 100).ToString("##0") + "%";
		
		Title.Text = SaveController.Instance.GetText ("selection_menu_title2");
		Subtitle.Text = SaveController.Instance.GetText ("powerup_menu_title");
		PlayButtonText.Text = SaveController.Instance.GetText ("playbutton");
		BoostDescription.Text = SaveController.Instance.GetText ("boost_body");
	}

	/// <summary>
	/// Shrinks the play button to 80% of its stored size on press. On release or tap it restores
	/// that exact size before starting HandlePlayClicked.
	/// </summary>
	void PlayDelegate(ref POINTER_INFO ptr)
	{
		if (!buttonLocked)
		{
			switch( ptr.evt )
			{
			    case POINTER_INFO.INPUT_EVENT.PRESS:
					ptr.targetObj.transform.localScale = buttonSize * 0.8f;
					buttonPressed = true;
					AudioController.Play("sfx_general_button");
					break;
			    case POINTER_INFO.INPUT_EVENT.RELEASE:
			    case POINTER_INFO.INPUT_EVENT.TAP:
					if (buttonPressed) 
					{
						buttonPressed = false;
						buttonLocked = true;
						ptr.targetObj.transform.localScale = buttonSize;
						StartCoroutine(HandlePlayClicked());
					}
					break;
			}
		}
	}
	/// <summary>
	/// Play only proceeds when the saved patty count covers tempTally. Otherwise it sends the
	/// not-enough-patties content request and opens the Purchase popup.
	/// </summary>
	IEnumerator HandlePlayClicked()
	{
		if (SaveController.Instance.GetCurrentPatties() >= tempTally) 
		{
			// Level and patty count are captured before the deduction below, so the player and
			// environment events report pre-purchase values.
			int currentLevel = SaveController.Instance.GetLevel();
			int currentPatties = SaveController.Instance.GetCurrentPatties();
			int weekly = 0; int monthly = 0; int allTime = 0;
			SaveController.Instance.GetHighScores (out weekly, out monthly, out allTime);
			DeltaDNA.EventBuilder eventParams = null;
			DeltaDNA.EventBuilder transactionParams = null;
			
			// For each selected boost, a uiInteraction event and a transaction event are sent; the
			// transaction spends that boost's cost in krabby_patties.
			if (powerupSelected[0])
			{
				eventParams = new DeltaDNA.EventBuilder()
					.AddParam("UIName", "Add Time")
					.AddParam("UILocation", "Choose Boosts")
					.AddParam("UIAction", "Buy Boost")
					.AddParam("UIType", "Button")
					.AddParam("userScore", allTime)
					.AddParam("userLevel", SaveController.Instance.GetLevel())
					.AddParam("userXP", SaveController.Instance.GetCurrentPatties());
				DeltaDNA.SDK.Instance.TriggerEvent("uiInteraction", eventParams);
				
				transactionParams = new DeltaDNA.EventBuilder()
					.AddParam("productsSpent", new DeltaDNA.ProductBuilder()
					          .AddVirtualCurrency("krabby_patties", "PREMIUM", boostCosts[0]))
					.AddParam("productsReceived", new DeltaDNA.ProductBuilder()
					          .AddItem("Add Time", "BOOST", 1))
					.AddParam("transactionType", "PURCHASE")
					.AddParam("userScore", allTime)
					.AddParam("userLevel", SaveController.Instance.GetLevel())
					.AddParam("userXP", SaveController.Instance.GetCurrentPatties())
					.AddParam("transactionName", "virtual_purchase");
				DeltaDNA.SDK.Instance.TriggerEvent("transaction", transactionParams);
			}
			if (powerupSelected[1])
			{
				eventParams = new DeltaDNA.EventBuilder()
					.AddParam("UIName", "Score Multiplier")
					.AddParam("UILocation", "Choose Boosts")
					.AddParam("UIAction", "Buy Boost")
					.AddParam("UIType", "Button")
					.AddParam("userScore", allTime)
					.AddParam("userLevel", SaveController.Instance.GetLevel())
					.AddParam("userXP", SaveController.Instance.GetCurrentPatties());
				DeltaDNA.SDK.Instance.TriggerEvent("uiInteraction", eventParams);
				
				transactionParams = new DeltaDNA.EventBuilder()
					.AddParam("productsSpent", new DeltaDNA.ProductBuilder()
					          .AddVirtualCurrency("krabby_patties", "PREMIUM", boostCosts[1]))
					.AddParam("productsReceived", new DeltaDNA.ProductBuilder()
					          .AddItem("Score Multiplier", "BOOST", 1))
					.AddParam("transactionType", "PURCHASE")
					.AddParam("userScore", allTime)
					.AddParam("userLevel", SaveController.Instance.GetLevel())
					.AddParam("userXP", SaveController.Instance.GetCurrentPatties())
					.AddParam("transactionName", "virtual_purchase");
				DeltaDNA.SDK.Instance.TriggerEvent("transaction", transactionParams);
			}
			if (powerupSelected[2])
			{
				eventParams = new DeltaDNA.EventBuilder()
					.AddParam("UIName", "Increase PowerUp Chances")
					.AddParam("UILocation", "Choose Boosts")
					.AddParam("UIAction", "Buy Boost")
					.AddParam("UIType", "Button")
					.AddParam("userScore", allTime)
					.AddParam("userLevel", SaveController.Instance.GetLevel())
					.AddParam("userXP", SaveController.Instance.GetCurrentPatties());
				DeltaDNA.SDK.Instance.TriggerEvent("uiInteraction", eventParams);
				
				transactionParams = new DeltaDNA.EventBuilder()
					.AddParam("productsSpent", new DeltaDNA.ProductBuilder()
					          .AddVirtualCurrency("krabby_patties", "PREMIUM", boostCosts[2]))
					.AddParam("productsReceived", new DeltaDNA.ProductBuilder()
					          .AddItem("Increase PowerUp Chances", "BOOST", 1))
					.AddParam("transactionType", "PURCHASE")
					.AddParam("userScore", allTime)
					.AddParam("userLevel", SaveController.Instance.GetLevel())
					.AddParam("userXP", SaveController.Instance.GetCurrentPatties())
					.AddParam("transactionName", "virtual_purchase");
				DeltaDNA.SDK.Instance.TriggerEvent("transaction", transactionParams);
			}
			
			// Two more uiInteraction events report the player and environment that ScreenManager
			// holds, whether or not any boost was chosen.
			eventParams = new DeltaDNA.EventBuilder()
				.AddParam("UIName", ScreenManager.Instance.GetPlayer())
				.AddParam("UILocation", "Switch Power Player")
				.AddParam("UIAction", "Switch Power Player")
				.AddParam("UIType", "Button")
				.AddParam("userScore", allTime)
				.AddParam("userLevel", currentLevel)
				.AddParam("userXP", currentPatties);
			DeltaDNA.SDK.Instance.TriggerEvent("uiInteraction", eventParams);
			
			eventParams = new DeltaDNA.EventBuilder()
				.AddParam("UIName", ScreenManager.Instance.GetEnvironment())
				.AddParam("UILocation", "Switch Environment")
				.AddParam("UIAction", "Switch Environment")
				.AddParam("UIType", "Button")
				.AddParam("userScore", allTime)
				.AddParam("userLevel", currentLevel)
				.AddParam("userXP", currentPatties);
			DeltaDNA.SDK.Instance.TriggerEvent("uiInteraction", eventParams);
			
			// Only the committed tally is deducted here; boost choices were already passed to
			// ScreenManager.SetPowerup when they were toggled.
			SaveController.Instance.SetCurrentPatties (SaveController.Instance.GetCurrentPatties () - tempTally);

			// Selections, button sprites, the tally and the description are reset, so the screen
			// starts with no boosts chosen if shown again.
			for (int i = 0; i < 3; i ++)
			{
				powerupSelected[i] = false;
			}

			TimeBoostButtonContainer.GetComponent<SpriteRenderer>().sprite = UnselectedButton;
			ScoreBoostButtonContainer.GetComponent<SpriteRenderer>().sprite = UnselectedButton;
			SpecialBoostButtonContainer.GetComponent<SpriteRenderer>().sprite = UnselectedButton;
			CurrentPattyTally.Text = "0";
			tempTally = 0;
			BoostDescription.Text = SaveController.Instance.GetText ("boost_body");
			
			// The lock is released only after the screen change is requested.
			yield return new WaitForSeconds(0.001f);
			ScreenManager.Instance.GoToScreen("Gameplay");	
			buttonLocked = false;
		}
		else 
		{
			Upsight.sendContentRequest("buy_button_not_enough_patties", false, true, null);
			ScreenManager.Instance.ShowPopup("Purchase");
			// The lock is released here because no tally animation follows.
			buttonLocked = false;

		}
	}

	/// <summary>
	/// On press the current scale shrinks to 80%, and the select or unselect sound plays based on
	/// the boost's present state. Release or tap restores myScale and starts
	/// HandleTimeBoostClicked.
	/// </summary>
	void TimeBoostDelegate(ref POINTER_INFO ptr)
	{
		if (!buttonLocked)
		{
			switch( ptr.evt )
			{
			    case POINTER_INFO.INPUT_EVENT.PRESS:
					ptr.targetObj.transform.localScale = ptr.targetObj.transform.localScale * 0.8f;
					buttonPressed = true;
					if (powerupSelected[0])
					{
						AudioController.Play("UnselectPowerUpButton");				
					}
					else 
					{
						AudioController.Play("SelectPowerUpButton");
					}
					break;
			    case POINTER_INFO.INPUT_EVENT.RELEASE:
			    case POINTER_INFO.INPUT_EVENT.TAP:
					if (buttonPressed) 
					{
						buttonPressed = false;
						buttonLocked = true;
						ptr.targetObj.transform.localScale = myScale;
						StartCoroutine(HandleTimeBoostClicked());
					}
					break;
				}
			}
	}
	/// <summary>
	/// Toggles boost 0. Selecting needs the patty count to cover the displayed tally plus 200. If
	/// it does, the sprite, description and ScreenManager powerup are set, the count animation
	/// starts, and buttonLocked stays set for Update to clear. If it does not, the toggle is
	/// undone, the Purchase popup opens and the lock is released. Deselecting has no check and
	/// animates the tally down.
	/// </summary>
	IEnumerator HandleTimeBoostClicked()
	{
		// The tiny wait moves the work off the input callback to a later frame.
		yield return new WaitForSeconds(0.001f);
		boostIndex = 0;
		powerupSelected[boostIndex] = !powerupSelected[boostIndex];
		
		if (powerupSelected[boostIndex]) 
		{
			// Example: 250 patties with 100 shown gives 250 >= 300, which fails, so the popup
			// opens.
			if (SaveController.Instance.GetCurrentPatties() >= int.Parse(CurrentPattyTally.Text) + 200) 
			{
				TimeBoostButtonContainer.GetComponent<SpriteRenderer> ().sprite = SelectedButton;
				BoostDescription.Text = SaveController.Instance.GetText ("boostdescription_1");
				ScreenManager.Instance.SetPowerup(boostIndex, powerupSelected[boostIndex]);
				updateKrabbyPattyTotal = true;
			}
			else 
			{
				Upsight.sendContentRequest("buy_button_not_enough_patties", false, true, null);
				ScreenManager.Instance.ShowPopup("Purchase");
				powerupSelected[boostIndex] = !powerupSelected[boostIndex]; 
				buttonLocked = false;
			}
		} 
		else 
		{
			TimeBoostButtonContainer.GetComponent<SpriteRenderer> ().sprite = UnselectedButton;
			BoostDescription.Text = SaveController.Instance.GetText ("boost_body");
			ScreenManager.Instance.SetPowerup(boostIndex, powerupSelected[boostIndex]);
			updateKrabbyPattyTotal = true;
		}
	}

	/// <summary>
	/// Same press handling as TimeBoostDelegate, keyed to boost 1.
	/// </summary>
	void ScoreBoostDelegate(ref POINTER_INFO ptr)
	{
		if (!buttonLocked)
		{
			switch( ptr.evt )
			{
			    case POINTER_INFO.INPUT_EVENT.PRESS:
					ptr.targetObj.transform.localScale = ptr.targetObj.transform.localScale * 0.8f;
					buttonPressed = true;
					if (powerupSelected[1])
					{
						AudioController.Play("UnselectPowerUpButton");				
					}
					else 
					{
						AudioController.Play("SelectPowerUpButton");
					}
					break;
			    case POINTER_INFO.INPUT_EVENT.RELEASE:
			    case POINTER_INFO.INPUT_EVENT.TAP:
					if (buttonPressed) 
					{
						buttonPressed = false;
						buttonLocked = true;
						ptr.targetObj.transform.localScale = myScale;
						StartCoroutine(HandleScoreBoostClicked());
					}
					break;
				}
			}
	}
	/// <summary>
	/// Same flow as HandleTimeBoostClicked, for boost 1 with a 150-patty check and the
	/// boostdescription_2 text.
	/// </summary>
	IEnumerator HandleScoreBoostClicked()
	{
		yield return new WaitForSeconds(0.001f);
		boostIndex = 1;
		powerupSelected[boostIndex] = !powerupSelected[boostIndex];
		
		if (powerupSelected[boostIndex]) 
		{
			if (SaveController.Instance.GetCurrentPatties() >= int.Parse(CurrentPattyTally.Text) + 150) 
			{
				ScoreBoostButtonContainer.GetComponent<SpriteRenderer> ().sprite = SelectedButton;
				BoostDescription.Text = SaveController.Instance.GetText ("boostdescription_2");
				ScreenManager.Instance.SetPowerup(boostIndex, powerupSelected[boostIndex]);
				updateKrabbyPattyTotal = true;
			}
			else 
			{
				Upsight.sendContentRequest("buy_button_not_enough_patties", false, true, null);
				ScreenManager.Instance.ShowPopup("Purchase");
				powerupSelected[boostIndex] = !powerupSelected[boostIndex]; 
				buttonLocked = false;
			}
		} 
		else 
		{
			ScoreBoostButtonContainer.GetComponent<SpriteRenderer> ().sprite = UnselectedButton;
			BoostDescription.Text = SaveController.Instance.GetText ("boost_body");
			ScreenManager.Instance.SetPowerup(boostIndex, powerupSelected[boostIndex]);
			updateKrabbyPattyTotal = true;
		}
	}

	/// <summary>
	/// Same press handling as TimeBoostDelegate, keyed to boost 2.
	/// </summary>
	void SpecialBoostDelegate(ref POINTER_INFO ptr)
	{
		if (!buttonLocked)
		{
			switch( ptr.evt )
			{
			    case POINTER_INFO.INPUT_EVENT.PRESS:
					ptr.targetObj.transform.localScale = ptr.targetObj.transform.localScale * 0.8f;
					buttonPressed = true;
					if (powerupSelected[2])
					{
						AudioController.Play("UnselectPowerUpButton");				
					}
					else 
					{
						AudioController.Play("SelectPowerUpButton");
					}
					break;
			    case POINTER_INFO.INPUT_EVENT.RELEASE:
			    case POINTER_INFO.INPUT_EVENT.TAP:
					if (buttonPressed) 
					{
						buttonPressed = false;
						buttonLocked = true;
						ptr.targetObj.transform.localScale = myScale;
						StartCoroutine(HandleSpecialBoostClicked());
					}
					break;
				}
			}
	}
	/// <summary>
	/// Same flow as HandleTimeBoostClicked, for boost 2 with a 150-patty check and the
	/// boostdescription_3 text.
	/// </summary>
	IEnumerator HandleSpecialBoostClicked()
	{
		yield return new WaitForSeconds(0.001f);
		boostIndex = 2;
		powerupSelected[boostIndex] = !powerupSelected[boostIndex];
		
		if (powerupSelected[boostIndex]) 
		{
			if (SaveController.Instance.GetCurrentPatties() >= int.Parse(CurrentPattyTally.Text) + 150) 
			{
				SpecialBoostButtonContainer.GetComponent<SpriteRenderer> ().sprite = SelectedButton;
				BoostDescription.Text = SaveController.Instance.GetText ("boostdescription_3");
				ScreenManager.Instance.SetPowerup(boostIndex, powerupSelected[boostIndex]);
				updateKrabbyPattyTotal = true;
			}
			else 
			{
				Upsight.sendContentRequest("buy_button_not_enough_patties", false, true, null);
				ScreenManager.Instance.ShowPopup("Purchase");
				powerupSelected[boostIndex] = !powerupSelected[boostIndex]; 
				buttonLocked = false;
			}
		} 
		else 
		{
			SpecialBoostButtonContainer.GetComponent<SpriteRenderer> ().sprite = UnselectedButton;
			BoostDescription.Text = SaveController.Instance.GetText ("boost_body");
			ScreenManager.Instance.SetPowerup(boostIndex, powerupSelected[boostIndex]);
			updateKrabbyPattyTotal = true;
		}
	}

	/// <summary>
	/// On press the current scale shrinks to 80%. On release or tap it is divided by 0.8 to undo
	/// the shrink, then HandleBackClicked starts.
	/// </summary>
	void BackDelegate(ref POINTER_INFO ptr)
	{
		if (!buttonLocked)
		{
			switch( ptr.evt )
			{
			    case POINTER_INFO.INPUT_EVENT.PRESS:
					ptr.targetObj.transform.localScale = ptr.targetObj.transform.localScale * 0.8f;
					buttonPressed = true;
					AudioController.Play("sfx_general_button");
					break;
			    case POINTER_INFO.INPUT_EVENT.RELEASE:
			    case POINTER_INFO.INPUT_EVENT.TAP:
					if (buttonPressed) 
					{
						buttonPressed = false;
						buttonLocked = true;
						ptr.targetObj.transform.localScale = ptr.targetObj.transform.localScale / 0.8f;
						StartCoroutine(HandleBackClicked());
					}
					break;
				}
			}
	}
	/// <summary>
	/// Releases the lock, resets the description and returns to the Environment screen. Update also
	/// starts it directly on Escape, without setting the lock.
	/// </summary>
	IEnumerator HandleBackClicked()
	{
		yield return new WaitForSeconds(0.001f);
		buttonLocked = false;
		BoostDescription.Text = SaveController.Instance.GetText ("boost_body");
		ScreenManager.Instance.GoToScreen("Environment");
	}
	
	/// <summary>
	/// Same press handling as BackDelegate, leading to HandleMenuClicked.
	/// </summary>
	void MenuDelegate(ref POINTER_INFO ptr)
	{
		if (!buttonLocked)
		{
			switch( ptr.evt )
			{
			    case POINTER_INFO.INPUT_EVENT.PRESS:
					ptr.targetObj.transform.localScale = ptr.targetObj.transform.localScale * 0.8f;
					buttonPressed = true;
					AudioController.Play("sfx_general_button");
					break;
			    case POINTER_INFO.INPUT_EVENT.RELEASE:
			    case POINTER_INFO.INPUT_EVENT.TAP:
					if (buttonPressed) 
					{
						buttonPressed = false;
						buttonLocked = true;
						ptr.targetObj.transform.localScale = ptr.targetObj.transform.localScale / 0.8f;
						StartCoroutine(HandleMenuClicked());
					}
					break;
				}
			}
	}
	/// <summary>
	/// Opens the MainMenu popup over this screen and releases the lock.
	/// </summary>
	IEnumerator HandleMenuClicked()
	{
		yield return new WaitForSeconds(0.001f);
		ScreenManager.Instance.ShowPopup("MainMenu");
		buttonLocked = false;
	}

	void KrabbyPattyAddDelegate(ref POINTER_INFO ptr)
	{
		if (!buttonLocked)
		{
			switch( ptr.evt )
			{
			    case POINTER_INFO.INPUT_EVENT.PRESS:
					ptr.targetObj.transform.localScale = ptr.targetObj.transform.localScale * 0.8f;
					buttonPressed = true;
					AudioController.Play("sfx_general_button");
					break;
			    case POINTER_INFO.INPUT_EVENT.RELEASE:
			    case POINTER_INFO.INPUT_EVENT.TAP:
					if (buttonPressed) 
					{
						buttonPressed = false;
						buttonLocked = true;
						ptr.targetObj.transform.localScale = ptr.targetObj.transform.localScale / 0.8f;
						StartCoroutine(HandleKrabbyPattyAddClicked());
					}
					break;
				}
			}
	}
	/// <summary>
	/// Sends two Upsight content requests, then marks in ScreenManager that the purchase popup came
	/// from the add-patties button before opening it.
	/// </summary>
	IEnumerator HandleKrabbyPattyAddClicked()
	{
		yield return new WaitForSeconds(0.001f);
		Upsight.sendContentRequest ("add_krabby_patties_plus_or_menu", false, true, null);
		Upsight.sendContentRequest ("add_krabby_patties_plus_only", false, true, null);
		ScreenManager.Instance.SetKPMenuClicked (true);
		ScreenManager.Instance.ShowPopup("Purchase");
		buttonLocked = false;
	}

	/// <summary>
	/// Release or tap picks the store action from the flags read in Start: Google first, then
	/// Amazon, otherwise Game Center.
	/// </summary>
	void GameCenterDelegate(ref POINTER_INFO ptr)
	{
		if (!buttonLocked)
		{
			switch( ptr.evt )
			{
			    case POINTER_INFO.INPUT_EVENT.PRESS:
					ptr.targetObj.transform.localScale = ptr.targetObj.transform.localScale * 0.8f;
					buttonPressed = true;
					AudioController.Play("sfx_general_button");
					break;
			    case POINTER_INFO.INPUT_EVENT.RELEASE:
			    case POINTER_INFO.INPUT_EVENT.TAP:
					if (buttonPressed) 
					{
						buttonPressed = false;
						buttonLocked = true;
						// The restored scale is written to GameCenterButton itself, computed from
						// the pressed object's scale.
						GameCenterButton.transform.localScale = ptr.targetObj.transform.localScale / 0.8f;
						if (Google)
						{
							StartCoroutine(HandleGooglePlayClicked());
						}
						else if (Amazon)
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
	/// Each store handler waits briefly, asks SaveController to open its service, then releases the
	/// lock.
	/// </summary>
	IEnumerator HandleGameCenterClicked()
	{
		yield return new WaitForSeconds(0.001f);
		
		SaveController.Instance.OpenGameCenter ();
		buttonLocked = false;
	}
	IEnumerator HandleGooglePlayClicked()
	{
		yield return new WaitForSeconds(0.001f);
		SaveController.Instance.OpenGooglePlay();
		buttonLocked = false;
	}
	IEnumerator HandleAmazonStoreClicked()
	{
		yield return new WaitForSeconds(0.001f);
		SaveController.Instance.OpenAmazonStore();
		buttonLocked = false;
	}
	
	/// <summary>
	/// Subscribed in Start. It refreshes the patty label whenever ScreenManager reports a finished
	/// purchase, whatever the value of purchased.
	/// </summary>
	void HandlePurchaseFinished(bool purchased)
	{
		KrabbyPattyTotal.Text = SaveController.Instance.GetCurrentPatties ().ToString("#,##0");
	}
}
