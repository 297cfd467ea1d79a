/*
 * Drives the main menu popup, whose buttons open other popups, a platform service, a cheats toggle
 * or close the menu. Start reads the Google and Amazon flags once, registers one input delegate
 * per button, records the resting button scales and sets localized labels. On Google it also
 * relabels the platform button and rearranges the layout. Every delegate follows one pattern:
 * PRESS shrinks the button and arms the shared buttonPressed flag. A RELEASE or TAP after that
 * sets the shared buttonLocked flag and starts a coroutine, and any release or move-off restores
 * the scale. Each coroutine waits briefly, calls ScreenManager or SaveController, then unlocks, so
 * only one button action runs at a time.
 */
using UnityEngine;
using System.Collections;

public class MainMenuPopup : MonoBehaviour
{

	[SerializeField]
	UIButton3D CloseButton;

	[SerializeField]
	UIButton3D BuyKrabbyPattiesButton;
	
	[SerializeField]
	UIButton3D SettingsButton;

	[SerializeField]
	UIButton3D LanguageButton;

	[SerializeField]
	UIButton3D CreditsButton;

	[SerializeField]
	UIButton3D PPButton;

	[SerializeField]
	UIButton3D EULAButton;

	[SerializeField]
	UIButton3D MyStatsButton;

	[SerializeField]
	UIButton3D GameCenterButton;

	/// <summary>
	/// A UIButton rather than a UIButton3D; its delegate plays a sound but never rescales it.
	/// </summary>
	[SerializeField]
    UIButton CheatsButton;

	[SerializeField]
	SpriteText BuyKrabbyPattiesText;

	[SerializeField]
	SpriteText SettingsText;

	[SerializeField]
	SpriteText LanguageText;

	[SerializeField]
	SpriteText MyStatsText;

	[SerializeField]
	SpriteText CreditsText;

	[SerializeField]
	SpriteText PPText;

	[SerializeField]
	SpriteText EULAText;

	[SerializeField]
	SpriteText GameCenterText;


	[SerializeField]
	SpriteText CheatsText;



	/// <summary>
	/// Icons swapped onto the platform button's second child in Start and Init, depending on the
	/// Google or Amazon flag.
	/// </summary>
	[SerializeField]
	Sprite GooglePlaySprite;

	[SerializeField]
	Sprite AmazonStoreSprite;

	Vector3 CloseButtonScale;

	/// <summary>
	/// Resting scale taken from the purchase button and reused for the Settings, Language, Credits,
	/// MyStats and GameCenter buttons, so those buttons are expected to share it.
	/// </summary>
	Vector3 MenuButtonScale;
	/// <summary>
	/// Resting scale taken from the EULA button and shared with the PP button.
	/// </summary>
	Vector3 SmallMenuButtonScale;
	/// <summary>
	/// One lock shared by every button and the Escape key; while any handler coroutine runs, all
	/// other input is ignored.
	/// </summary>
	bool buttonLocked = false;
	bool buttonPressed = false;

	/// <summary>
	/// Read once in Start. Google is checked before Amazon everywhere, so if both are set the
	/// Google behaviour wins.
	/// </summary>
	bool Google;
	bool Amazon;


		

	// Use this for initialization
	void Start()
	{

		// Read first because the label and layout branches below and GameCenterDelegate depend on
		// them.
		Google = SaveController.Instance.GetGoogle();
		Amazon = SaveController.Instance.GetAmazon();
		//--------  Assign Button Delegates ----------		

		CloseButton.AddInputDelegate(CloseDelegate);

		// Captured before the first press so the 80% press scale can be reverted exactly.
		CloseButtonScale = CloseButton.transform.localScale;
		
		((BoxCollider)CloseButton.collider).size *= 1.5f;
		
		BuyKrabbyPattiesButton.AddInputDelegate(BuyKrabbyPattiesDelegate);

		SettingsButton.AddInputDelegate(SettingsDelegate);

		LanguageButton.AddInputDelegate(LanguageDelegate);

		MyStatsButton.AddInputDelegate(MyStatsDelegate);

		CreditsButton.AddInputDelegate(CreditsDelegate);
		
		PPButton.AddInputDelegate(PPDelegate);
		
		EULAButton.AddInputDelegate(EULADelegate);

		GameCenterButton.AddInputDelegate(GameCenterDelegate);
		
        CheatsButton.AddInputDelegate(CheatsDelegate);
		//----------- End of Assigning Button Deleges ---------------

		MenuButtonScale = BuyKrabbyPattiesButton.transform.localScale;

		SmallMenuButtonScale = EULAButton.transform.localScale;

		BuyKrabbyPattiesText.Text = SaveController.Instance.GetText("purchase_header");
		SettingsText.Text = SaveController.Instance.GetText("settings_header");
		LanguageText.Text = SaveController.Instance.GetText("language_header");
		CreditsText.Text = SaveController.Instance.GetText("credits_header");
		PPText.Text = SaveController.Instance.GetText("pp_header");
		EULAText.Text = SaveController.Instance.GetText("eula_header");
		MyStatsText.Text = SaveController.Instance.GetText("my_stats_header");
		// On Google the platform button gets the Google label and icon, and its active flag is set
		// to false. The MyStats and purchase buttons move down 0.5 units, and Settings, Credits,
		// EULA and PP move up 0.8 units.
		if(Google){
						GameCenterText.Text = SaveController.Instance.GetText("google_play_header");
						// Relies on the icon's SpriteRenderer being the button's child at index 1.
						GameCenterButton.transform.GetChild(1).GetComponent<SpriteRenderer>().sprite = GooglePlaySprite;
						GameCenterButton.active = false;
						// These position shifts are relative to the current position, so they must
						// run only once; Start runs once per component, and Init does not repeat
						// them.
						MyStatsButton.transform.position = new Vector3(MyStatsButton.transform.position.x,MyStatsButton.transform.position.y - 0.5f,MyStatsButton.transform.position.z);
						BuyKrabbyPattiesButton.transform.position = new Vector3(BuyKrabbyPattiesButton.transform.position.x,BuyKrabbyPattiesButton.transform.position.y - 0.5f,BuyKrabbyPattiesButton.transform.position.z);
						SettingsButton.transform.position = new Vector3(SettingsButton.transform.position.x,SettingsButton.transform.position.y + 0.8f,SettingsButton.transform.position.z);
						CreditsButton.transform.position = new Vector3(CreditsButton.transform.position.x,CreditsButton.transform.position.y + 0.8f,CreditsButton.transform.position.z);
						EULAButton.transform.position = new Vector3(EULAButton.transform.position.x,EULAButton.transform.position.y + 0.8f,EULAButton.transform.position.z);
						PPButton.transform.position = new Vector3(PPButton.transform.position.x,PPButton.transform.position.y + 0.8f,PPButton.transform.position.z);

			}else if(Amazon){
						GameCenterText.Text = SaveController.Instance.GetText("amazon_store_header");
						GameCenterButton.transform.GetChild(1).GetComponent<SpriteRenderer>().sprite = AmazonStoreSprite;

			}else{
			GameCenterText.Text = SaveController.Instance.GetText("game_center_header");
			}
		
	}

	/// <summary>
	/// Refreshes only labels and icons, not layout or the cheats label. It uses the Google and
	/// Amazon flags, which are only set once Start has run.
	/// </summary>
	public void Init()
	{
	

				//sets the texts again (in case it's been opened once before)
				BuyKrabbyPattiesText.Text = SaveController.Instance.GetText("purchase_header");
				SettingsText.Text = SaveController.Instance.GetText("settings_header");
				LanguageText.Text = SaveController.Instance.GetText("language_header");
				CreditsText.Text = SaveController.Instance.GetText("credits_header");
				PPText.Text = SaveController.Instance.GetText("pp_header");
				EULAText.Text = SaveController.Instance.GetText("eula_header");
				MyStatsText.Text = SaveController.Instance.GetText("my_stats_header");
				if(Google){
						GameCenterText.Text = SaveController.Instance.GetText("google_play_header");
						GameCenterButton.transform.GetChild(1).GetComponent<SpriteRenderer>().sprite = GooglePlaySprite;
						
					}else if(Amazon){
						GameCenterText.Text = SaveController.Instance.GetText("amazon_store_header");

						GameCenterButton.transform.GetChild(1).GetComponent<SpriteRenderer>().sprite = AmazonStoreSprite;
						
					}else{
						GameCenterText.Text = SaveController.Instance.GetText("game_center_header");
					}
					


	}

	void Update()
	{
		// Escape closes the menu through the same coroutine as the close button, unless another
		// action holds the lock.
		if(!buttonLocked && Input.GetKeyDown(KeyCode.Escape))
		{
		buttonLocked = true;
		StartCoroutine(HandleCloseClicked());
		}
	}

	void CloseDelegate(ref POINTER_INFO ptr)
	{

		if(!buttonLocked)
		{	
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
		{
			CloseButton.transform.localScale = CloseButtonScale * 0.8f;
			buttonPressed = true;
			AudioController.Play("sfx_close_button");
		}
		else if(ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP || ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF)
		{
			// Only RELEASE or TAP after a seen PRESS triggers the close; MOVE_OFF and RELEASE_OFF
			// reach just the scale reset below, cancelling the press visually.
			if(buttonPressed && (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP))
			{
			buttonPressed = false;
			buttonLocked = true;
				
			StartCoroutine(HandleCloseClicked());
			}
			// Runs for every release or move-off event, whether or not the close was triggered.
			CloseButton.transform.localScale = CloseButtonScale;
				
		}
		}
	}

	IEnumerator HandleCloseClicked()
	{
		// WaitForSeconds resumes no earlier than the next frame, so the action runs outside the
		// input callback.
		yield return new WaitForSeconds(0.001f);

		ScreenManager.Instance.PopupClosed();

		
		// Unlocked after PopupClosed so a second close can't begin before the first finishes.
		buttonLocked = false;
	}


	void BuyKrabbyPattiesDelegate(ref POINTER_INFO ptr)
	{
		
		if(!buttonLocked)
		{						
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
		{
						BuyKrabbyPattiesButton.transform.localScale = MenuButtonScale * 0.8f;
						buttonPressed = true;
						AudioController.Play("sfx_general_button");
					}
					else if (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP || ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF) {
						if (buttonPressed && (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)) {
								buttonPressed = false;
								buttonLocked = true;
				
								StartCoroutine (HandleBuyKrabbyPattiesClicked ());
						}

						BuyKrabbyPattiesButton.transform.localScale = MenuButtonScale;
				
				}
		}
	}


	IEnumerator HandleBuyKrabbyPattiesClicked()
	{
		yield return new WaitForSeconds(0.001f);

				// Sends two Upsight content requests with these placement names and marks the
				// patty menu as clicked in ScreenManager before the Purchase popup is shown.
				Upsight.sendContentRequest( "add_krabby_patties_plus_or_menu", false, true, null);
                Upsight.sendContentRequest( "add_krabby_patties_menu_only", false, true, null);
                ScreenManager.Instance.SetKPMenuClicked(true);


		yield return new WaitForSeconds(0.001f);

		// A second short wait separates the requests from showing the Purchase popup.
		ScreenManager.Instance.ShowPopup("Purchase");


		
		// Each handler of this kind, e.g. Settings, Credits, PP, EULA, MyStats and Language,
		// follows the same wait, ShowPopup by name, unlock sequence.
		buttonLocked = false;
	}


	void SettingsDelegate(ref POINTER_INFO ptr)
	{
		
		if(!buttonLocked)
		{						
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
		{
			SettingsButton.transform.localScale = MenuButtonScale * 0.8f;
			buttonPressed = true;
			AudioController.Play("sfx_general_button");
		}
		else if(ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP || ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF)
		{
			if(buttonPressed && (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP))
			{
				buttonPressed = false;
				buttonLocked = true;
				
				StartCoroutine(HandleSettingsClicked());
			}
			
			SettingsButton.transform.localScale = MenuButtonScale;
			
		}
		}
	}


	IEnumerator HandleSettingsClicked()
	{
		yield return new WaitForSeconds(0.001f);
		
		ScreenManager.Instance.ShowPopup("Settings");
		
		buttonLocked = false;
	}



	void CreditsDelegate(ref POINTER_INFO ptr)
	{
		
		if(!buttonLocked)
		{						
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
		{
			CreditsButton.transform.localScale = MenuButtonScale * 0.8f;
			buttonPressed = true;
			AudioController.Play("sfx_general_button");
		}
		else if(ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP || ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF)
		{
			if(buttonPressed && (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP))
			{
				buttonPressed = false;
				buttonLocked = true;
				
				StartCoroutine(HandleCreditsClicked());
			}
			
			CreditsButton.transform.localScale = MenuButtonScale;
			
		}
		}
	}


	IEnumerator HandleCreditsClicked()
	{
		yield return new WaitForSeconds(0.001f);
		
		ScreenManager.Instance.ShowPopup("Credits");
		
		buttonLocked = false;
	}


	void PPDelegate(ref POINTER_INFO ptr)
	{
		
		if(!buttonLocked)
		{						
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
		{
			// PP and EULA use the smaller shared scale instead of MenuButtonScale.
			PPButton.transform.localScale = SmallMenuButtonScale * 0.8f;
			buttonPressed = true;
			AudioController.Play("sfx_general_button");
		}
		else if(ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP || ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF)
		{
			if(buttonPressed && (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP))
			{
				buttonPressed = false;
				buttonLocked = true;
				
				StartCoroutine(HandlePPClicked());
			}
			
			PPButton.transform.localScale = SmallMenuButtonScale;
			
		}
		}
	}


	IEnumerator HandlePPClicked()
	{
		yield return new WaitForSeconds(0.001f);
		
		ScreenManager.Instance.ShowPopup("PP");
		
		buttonLocked = false;
	}

	void EULADelegate(ref POINTER_INFO ptr)
	{
		
		if(!buttonLocked)
		{						
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
		{
			EULAButton.transform.localScale = SmallMenuButtonScale * 0.8f;
			buttonPressed = true;
			AudioController.Play("sfx_general_button");
		}
		else if(ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP || ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF)
		{
			if(buttonPressed && (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP))
			{
				buttonPressed = false;
				buttonLocked = true;
				
				StartCoroutine(HandleEULAClicked());
			}
			
			EULAButton.transform.localScale = SmallMenuButtonScale;
			
		}
		}
	}
	
	
	IEnumerator HandleEULAClicked()
	{
		yield return new WaitForSeconds(0.001f);
		
		ScreenManager.Instance.ShowPopup("EULA");
		
		buttonLocked = false;
	}

	void MyStatsDelegate(ref POINTER_INFO ptr)
	{
		
		if(!buttonLocked)
		{						
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
		{
			MyStatsButton.transform.localScale = MenuButtonScale * 0.8f;
			buttonPressed = true;
			AudioController.Play("sfx_general_button");
		}
		else if(ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP || ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF)
		{
			if(buttonPressed && (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP))
			{
				buttonPressed = false;
				buttonLocked = true;
				
				StartCoroutine(HandleMyStatsClicked());
			}
			
			MyStatsButton.transform.localScale = MenuButtonScale;
			
		}
		}
	}
	
	
	IEnumerator HandleMyStatsClicked()
	{
		yield return new WaitForSeconds(0.001f);
		
		ScreenManager.Instance.ShowPopup("MyStats");
		
		buttonLocked = false;
	}


	void GameCenterDelegate(ref POINTER_INFO ptr)
	{
		
		if(!buttonLocked)
		{						
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
		{
			GameCenterButton.transform.localScale = MenuButtonScale * 0.8f;
			buttonPressed = true;
			AudioController.Play("sfx_general_button");
		}
		else if(ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP || ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF)
		{
			if(buttonPressed && (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP))
			{
				buttonPressed = false;
				buttonLocked = true;
				// Picks the handler with the same Google-then-Amazon priority used to label the
				// button in Start.
				if(Google){
					StartCoroutine(HandleGooglePlayClicked());
				}else if(Amazon){
						StartCoroutine(HandleAmazonStoreClicked());
				}else{
						
						StartCoroutine(HandleGameCenterClicked());
				}
			}
			
			GameCenterButton.transform.localScale = MenuButtonScale;
			
		}
		}
	}


	/// <summary>
	/// Unlike the Google and Amazon handlers, this closes the popup and unlocks before calling
	/// OpenGameCenter.
	/// </summary>
	IEnumerator HandleGameCenterClicked()
	{

		yield return new WaitForSeconds(0.001f);

		ScreenManager.Instance.PopupClosed();
		
		buttonLocked = false;
		SaveController.Instance.OpenGameCenter();
	}
	IEnumerator HandleGooglePlayClicked()
	{
		
		
		yield return new WaitForSeconds(0.001f);
		
		// The store is opened first, then the popup is reported closed and input unlocked.
		SaveController.Instance.OpenGooglePlay();
		
		ScreenManager.Instance.PopupClosed();
		
		
		buttonLocked = false;
	}
	IEnumerator HandleAmazonStoreClicked()
	{
		
		
		yield return new WaitForSeconds(0.001f);
		
		SaveController.Instance.OpenAmazonStore();
		
		ScreenManager.Instance.PopupClosed();
		
		
		buttonLocked = false;
	}

	void CheatsDelegate(ref POINTER_INFO ptr)
	{
		
		if(!buttonLocked)
		{						
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
		{
			
			// No scale feedback here, so the release branch below has no scale to restore.
			buttonPressed = true;
			AudioController.Play("sfx_general_button");
		}
		else if(ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP || ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF)
		{
			if(buttonPressed && (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP))
			{
				buttonPressed = false;
				buttonLocked = true;
				StartCoroutine(HandleCheatsClicked());
			}

			
		}
		}
	}
	
	
	IEnumerator HandleCheatsClicked()
	{

		yield return new WaitForSeconds(0.001f);
			// Toggles the label by comparing its current text: any value other than "Cheats Off",
			// including "Cheats On", becomes "Cheats Off". The label is not read from
			// SaveController state, and ActivateCheats is called on every tap regardless of which
			// text results.
			if(CheatsText.Text == "Cheats Off"){
				CheatsText.Text = "Cheats On";

			}else{

				CheatsText.Text = "Cheats Off";
			}
        SaveController.Instance.ActivateCheats();
		
		buttonLocked = false;
	}
	void LanguageDelegate(ref POINTER_INFO ptr)
	{
		
		if(!buttonLocked)
		{						
			if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
			{
				LanguageButton.transform.localScale = MenuButtonScale * 0.8f;
				buttonPressed = true;
				AudioController.Play("sfx_general_button");
			}
			else if(ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP || ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF)
			{
				// As with the other buttons, MOVE_OFF and RELEASE_OFF only restore the scale, and
				// the Language popup opens only on RELEASE or TAP after a PRESS.
				if(buttonPressed && (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP))
				{
					buttonPressed = false;
					buttonLocked = true;
					
					StartCoroutine(HandleLanguageClicked());
				}
				
				LanguageButton.transform.localScale = MenuButtonScale;
			}
		}
	}


	IEnumerator HandleLanguageClicked()
	{
		yield return new WaitForSeconds(0.001f);
		
		ScreenManager.Instance.ShowPopup("Language");
		
		buttonLocked = false;
	}
}
