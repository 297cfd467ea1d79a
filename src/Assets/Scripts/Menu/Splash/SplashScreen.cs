/*
 * Runs the title splash: Start fades in from black, reveals the logo objects, wires press and
 * release handlers onto the play, more and privacy buttons, and starts DoButtonTween to slide the
 * buttons into place. Each button shrinks on press, and on release starts a short coroutine that
 * stops the slide-in and opens a screen or popup. buttonLocked and buttonPressed are shared by all
 * three buttons, so one accepted click blocks the others until its coroutine finishes. Init puts
 * the buttons back at the positions Start recorded and replays the slide-in.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;


public class SplashScreen : MonoBehaviour
{
	[SerializeField] GameObject LogoStars;
	[SerializeField] GameObject Splash_SB;
	[SerializeField] GameObject Splash_Logo_Bubble;
	[SerializeField] GameObject Splash_Rainbow;
	[SerializeField] GameObject RainbowStars;
	
	[SerializeField] UIButton3D PlayButton;
	[SerializeField] UIButton3D MoreNickButton;
	[SerializeField] UIButton PrivacyButton;

	[SerializeField] GameObject[] AlphaObjects;

	[SerializeField] Sprite[] MoreNickSprites;

	private bool buttonLocked;
	private bool buttonPressed;
	private Vector3 PlayButtonScale;
	private Vector3 GameCenterButtonScale;
	private Vector3 HomeButtonScale;
	private Vector3 MoreNickButtonScale;
	private Vector3 PrivacyButtonScale;

	private Vector3 PlayButtonStartPos;
	private Vector3 HomeButtonStartPos;
	private Vector3 MoreNickButtonStartPos;
	private Vector3 PrivacyButtonStartPos;

	IEnumerator Start()
	{
		// Sets up DOTween with recycling off, safe mode on and only errors logged, before any
		// tween below is created.
		DOTween.Init(false, true, LogBehaviour.ErrorsOnly);
		for(int a = 0; a < AlphaObjects.Length; a++)
		{
			AlphaObjects[a].SetActive(false);
		}

		// Start positions are read before DoButtonTween moves anything, so Init and the tween
		// targets work from the untouched layout.
		PlayButtonStartPos = PlayButton.transform.position;
		MoreNickButtonStartPos = MoreNickButton.transform.position;
		PrivacyButtonStartPos = PrivacyButton.transform.position;

		// Fades in from black over two seconds, and the logo appears half a second into the fade.
		CameraFade.StartAlphaFade(Color.black, true, 2.0f);
		yield return new WaitForSeconds(0.5f);
		AudioController.Play("sfx_splash_sb_swoosh");
		if (!AudioController.IsPlaying("sfx_bubble_launch"))
		{
			AudioController.Play("sfx_bubble_launch");
		}

		Splash_SB.SetActive(true);
		LogoStars.SetActive(true);
		
		Splash_Logo_Bubble.SetActive(true);
		Splash_Rainbow.SetActive(true);
		RainbowStars.SetActive(true);

		PlayButton.AddInputDelegate(PlayDelegate);
		// This rest scale is what a press shrinks to 80 percent of and a release restores.
		PlayButtonScale = PlayButton.transform.localScale;

		MoreNickButton.AddInputDelegate(MoreNickDelegate);
		MoreNickButtonScale = MoreNickButton.transform.localScale;

		PrivacyButton.AddInputDelegate(PrivacyDelegate);
		PrivacyButtonScale = PrivacyButton.transform.localScale;

		// Started by name so the click handlers can stop it with StopCoroutine("DoButtonTween").
		StartCoroutine("DoButtonTween");

		yield return new WaitForSeconds(0.25f);
		// The privacy button's first child holds its label text.
		PrivacyButton.transform.GetChild(0).GetComponent<SpriteText>().Text = SaveController.Instance.GetText("pp_splash");
		// Chooses the more button artwork by language: english 0, german 1, dutch 2, french 3. Any
		// other language keeps the sprite it already has.
		switch(SaveController.Instance.GetLanguage())
		{
			case "english":
				MoreNickButton.GetComponent<SpriteRenderer>().sprite = MoreNickSprites[0];
				break;
			case "german":
				MoreNickButton.GetComponent<SpriteRenderer>().sprite = MoreNickSprites[1];
				break;
			case "dutch":
				MoreNickButton.GetComponent<SpriteRenderer>().sprite = MoreNickSprites[2];
				break;
			case "french":
				MoreNickButton.GetComponent<SpriteRenderer>().sprite = MoreNickSprites[3];
				break;
		}

		yield return new WaitForSeconds(1.0f);

		// Title music is left alone if it is already looping; otherwise the current music fades
		// out over one second and the title loop starts.
		if (!AudioController.IsPlaying("music_title_loop"))
		{
			AudioController.StopMusic(1.0f);
			AudioController.PlayMusic("music_title_loop");
		}

		Debug.Log("It finishes the splash screen");
	}

	void Update()
	{
		// Escape opens the exit confirmation only when no popup is showing, so it cannot open on
		// top of another popup.
		if ((!ScreenManager.Instance.PopupActive()) && (Input.GetKeyDown(KeyCode.Escape)))
		{
			ScreenManager.Instance.ShowPopup("ConfirmExit");
		}
	}

	/// <summary>
	/// PRESS shrinks the button, kills its tweens so the pulsing scale cannot overwrite the shrink,
	/// and marks a press. RELEASE or TAP acts only after such a press: it locks all buttons,
	/// restores the scale and starts HandlePlayClicked.
	/// </summary>
	void PlayDelegate(ref POINTER_INFO ptr)
	{
		if (!buttonLocked)
		{
			switch (ptr.evt)
			{
				case POINTER_INFO.INPUT_EVENT.PRESS:
					PlayButton.transform.localScale = PlayButtonScale * 0.8f;
					PlayButton.transform.DOKill();
					buttonPressed = true;
					AudioController.Play("sfx_play_button");
					break;
				case POINTER_INFO.INPUT_EVENT.RELEASE:
				case POINTER_INFO.INPUT_EVENT.TAP:
					if (buttonPressed) 
					{ 
						buttonPressed = false; 
						buttonLocked = true;
						PlayButton.transform.localScale = PlayButtonScale;
						StartCoroutine(HandlePlayClicked());
					}
					break;
			}
		}
	}

	/// <summary>
	/// Waits briefly, stops the slide-in and switches to the Player screen, then unlocks the
	/// buttons.
	/// </summary>
	IEnumerator HandlePlayClicked()
	{
		yield return new WaitForSeconds(0.001f);
		StopCoroutine("DoButtonTween");
		ScreenManager.Instance.GoToScreen("Player");
		buttonLocked = false;
	}
	
	void HomeDelegate(ref POINTER_INFO ptr)
	{
	}

	/// <summary>
	/// Follows the same steps as HandlePlayClicked, but opens the MainMenu popup instead of
	/// switching screens.
	/// </summary>
	IEnumerator HandleHomeClicked()
	{
		yield return new WaitForSeconds(0.001f);
		StopCoroutine("DoButtonTween");
		
		ScreenManager.Instance.ShowPopup("MainMenu");
		
		buttonLocked = false;
	}
	
	/// <summary>
	/// Sets world positions from the values Start recorded, then replays the slide-in.
	/// </summary>
	public void Init()
	{
		PlayButton.transform.position = PlayButtonStartPos;
		MoreNickButton.transform.position = MoreNickButtonStartPos;
		PrivacyButton.transform.position = PrivacyButtonStartPos;
		StartCoroutine("DoButtonTween");
	}

	/// <summary>
	/// The two secondary buttons first jump to their start x plus the screen offset. Then Play
	/// slides right, and a quarter second later the other two rise, each step with its own swoosh.
	/// </summary>
	IEnumerator DoButtonTween()
	{
		MoreNickButton.transform.position = new Vector3(MoreNickButtonStartPos.x + SaveController.Instance.GetScreenOffset(), MoreNickButtonStartPos.y, MoreNickButtonStartPos.z);
		PrivacyButton.transform.position = new Vector3(PrivacyButtonStartPos.x + SaveController.Instance.GetScreenOffset(), PrivacyButtonStartPos.y, PrivacyButtonStartPos.z);

		yield return new WaitForSeconds(0.25f);
		AudioController.Play("sfx_splash_button_swoosh");
		// Moves Play 3 units plus the screen offset along local x over half a second; with an
		// offset of 0 it ends 3 units right of where it started.
		PlayButton.transform.DOLocalMove(PlayButton.transform.localPosition + new Vector3(3.0f + SaveController.Instance.GetScreenOffset(), 0.0f, 0.0f), 0.5f, false)
			.SetEase(Ease.InElastic, 0f);
		// Pulses between the current scale and 110 percent forever, until a press handler calls
		// DOKill.
		PlayButton.transform.DOScale(PlayButton.transform.localScale * 1.1f, 0.5f).SetLoops(-1, LoopType.Yoyo);

		yield return new WaitForSeconds(0.25f);
		AudioController.Play("sfx_splash_button_swoosh");
		// Both secondary buttons end 2 units above their start y, shifted by the screen offset,
		// with an elastic ease.
		MoreNickButton.transform.DOLocalMove(new Vector3(MoreNickButtonStartPos.x + SaveController.Instance.GetScreenOffset(), MoreNickButtonStartPos.y + 2.0f, MoreNickButtonStartPos.z), 0.5f, false).SetEase(Ease.InElastic, 0f, 0.5f);
		PrivacyButton.transform.DOLocalMove(new Vector3(PrivacyButtonStartPos.x + SaveController.Instance.GetScreenOffset(), PrivacyButtonStartPos.y + 2.0f, PrivacyButtonStartPos.z), 0.5f, false).SetEase(Ease.InElastic, 0f, 0.5f);
	}
	
	/// <summary>
	/// Logs only on success; a failure does nothing.
	/// </summary>
	void FinishedAuthentication(bool success)
	{
		if (success)
		{
			Debug.Log("Showing UI");
		}
	}

	/// <summary>
	/// Uses the same press and release rules as PlayDelegate and ends in HandleMoreNickClicked.
	/// </summary>
	void MoreNickDelegate(ref POINTER_INFO ptr)
	{
		if (!buttonLocked)
		{
			switch (ptr.evt)
			{
				case POINTER_INFO.INPUT_EVENT.PRESS:
					MoreNickButton.transform.localScale = MoreNickButtonScale * 0.8f;
					MoreNickButton.transform.DOKill();
					buttonPressed = true;
					AudioController.Play("sfx_play_button");
					break;
				case POINTER_INFO.INPUT_EVENT.RELEASE:
				case POINTER_INFO.INPUT_EVENT.TAP:
					if (buttonPressed) 
					{ 
						buttonPressed = false; 
						buttonLocked = true;
						MoreNickButton.transform.localScale = MoreNickButtonScale;
						StartCoroutine(HandleMoreNickClicked());
					}
					break;
			}
		}
	}

	/// <summary>
	/// Checks for a connection (passing false), stops the slide-in and sends the "more_nick_click"
	/// content request before unlocking the buttons.
	/// </summary>
	IEnumerator HandleMoreNickClicked()
	{
		yield return new WaitForSeconds(0.001f);
		SaveController.Instance.CheckForInternet(false);
		StopCoroutine("DoButtonTween");
		Upsight.sendContentRequest("more_nick_click", false, true, null);
		buttonLocked = false;
	}

	/// <summary>
	/// Uses the same press and release rules as PlayDelegate and ends in HandlePrivacyClicked.
	/// </summary>
	void PrivacyDelegate(ref POINTER_INFO ptr)
	{
		if (!buttonLocked)
		{
			switch (ptr.evt)
			{
				case POINTER_INFO.INPUT_EVENT.PRESS:
					PrivacyButton.transform.localScale = PrivacyButtonScale * 0.8f;
					PrivacyButton.transform.DOKill();
					buttonPressed = true;
					AudioController.Play("sfx_play_button");
					break;
				case POINTER_INFO.INPUT_EVENT.RELEASE:
				case POINTER_INFO.INPUT_EVENT.TAP:
					if (buttonPressed) 
					{ 
						buttonPressed = false; 
						buttonLocked = true;
						PrivacyButton.transform.localScale = PrivacyButtonScale;
						StartCoroutine(HandlePrivacyClicked());
					}
					break;
			}
		}
	}
	
	/// <summary>
	/// Stops the slide-in, opens the "PP" popup, then unlocks the buttons.
	/// </summary>
	IEnumerator HandlePrivacyClicked()
	{
		yield return new WaitForSeconds(0.001f);
		StopCoroutine("DoButtonTween");
		ScreenManager.Instance.ShowPopup("PP");
		buttonLocked = false;
	}
}
