/*
 * A pause menu with resume and home buttons. Play and Escape just close the popup. Home leaves
 * gameplay, updates timed events, closes the popup and switches to the "Player" screen. Both
 * buttons share one lock, one press flag and one scale captured from PlayButton.
 */
using UnityEngine;
using System.Collections;

public class PausePopup : MonoBehaviour 
{
	[SerializeField] private UIButton3D PlayButton;
	[SerializeField] private UIButton3D HomeButton;
	private Vector3 ButtonScale;
	private bool buttonLocked;
	private bool buttonPressed;

	void Start () 
	{
		PlayButton.AddInputDelegate(PlayDelegate);
		HomeButton.AddInputDelegate(MenuDelegate);
		// HomeButton is also restored to PlayButton's scale, so both buttons are expected to share
		// the same scale.
		ButtonScale = PlayButton.transform.localScale;
	}

	void Update () 
	{
		if (!buttonLocked && Input.GetKeyDown(KeyCode.Escape))
		{
			buttonLocked = true;
			StartCoroutine(HandlePlayClicked());
		}
	}

	private void PlayDelegate(ref POINTER_INFO ptr)
	{
		if (!buttonLocked)
		{
			switch(ptr.evt)
			{
			case POINTER_INFO.INPUT_EVENT.PRESS:
				PlayButton.transform.localScale = ButtonScale * 0.8f;
				buttonPressed = true;
				AudioController.Play("sfx_general_button");
				break;
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.TAP:
				if (buttonPressed)
				{
					buttonPressed = false;
					buttonLocked = true;
					PlayButton.transform.localScale = ButtonScale;
					StartCoroutine(HandlePlayClicked());
				}
				break;
			}
		}
	}
	private IEnumerator HandlePlayClicked()
	{
		yield return new WaitForSeconds(.001f);
		ScreenManager.Instance.PopupClosed();
		buttonLocked = false;
	}

	private void MenuDelegate(ref POINTER_INFO ptr)
	{
		if (!buttonLocked)
		{
			switch(ptr.evt)
			{
			case POINTER_INFO.INPUT_EVENT.PRESS:
				HomeButton.transform.localScale = ButtonScale * 0.8f;
				buttonPressed = true;
				AudioController.Play("sfx_general_button");
				break;
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.TAP:
				if (buttonPressed)
				{
					buttonPressed = false;
					buttonLocked = true;
					HomeButton.transform.localScale = ButtonScale;
					StartCoroutine(HandleMenuClicked());
				}
				break;
			}
		}
	}
	private IEnumerator HandleMenuClicked()
	{
		yield return new WaitForSeconds(.001f);
		// Here the lock is cleared before the screen calls. Their order is: leave gameplay, update
		// timed events, close the popup, then go to the "Player" screen.
		buttonLocked = false;
		ScreenManager.Instance.PauseLeftGameplay();
		SaveController.Instance.UpdateTimedEvents();
		ScreenManager.Instance.PopupClosed();
		ScreenManager.Instance.GoToScreen("Player");
	}
}
