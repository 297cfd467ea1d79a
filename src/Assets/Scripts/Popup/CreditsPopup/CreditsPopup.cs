/*
 * Shows a scrolling list of localized credits with a close button. Init fills each text and
 * scrolls to the top. Update turns scrolling on only when the text overflows the view and switches
 * the top and bottom bars to match the scroll position. Closing plays the ease-out animation and
 * reports PopupClosed.
 */
using UnityEngine;
using System.Collections;

public class CreditsPopup : MonoBehaviour
{
	[SerializeField] SpriteText Header;
	[SerializeField] UIButton3D CloseButton;
	[SerializeField] UIScrollList ScrollList;
	[SerializeField] GameObject TopBar;
	[SerializeField] GameObject BottomBar;
	[SerializeField] SpriteText[] CreditsText;

	
	private bool buttonLocked;
	private bool buttonPressed;
	private Vector3 CloseButtonScale;

	void Start()
	{
		CloseButton.AddInputDelegate(CloseDelegate);
		CloseButtonScale = CloseButton.transform.localScale;
		((BoxCollider)CloseButton.collider).size *= 1.5f;
		// After wiring its button, the popup deactivates itself, so it starts hidden.
		gameObject.SetActive(false);
	}
	
	public void Init()
	{
		for(int a = 0; a < CreditsText.Length; a++)
		{
			// Entry 0 gets "credits_body_1", entry 1 gets "credits_body_2", and so on.
			CreditsText[a].Text = SaveController.Instance.GetText("credits_body_" + (a + 1));
		}
		ScrollList.ScrollPosition = 0;
	}
	
	void Update()
	{
		if (!buttonLocked && Input.GetKeyDown(KeyCode.Escape))
		{
			buttonLocked = true;
			StartCoroutine(HandleCloseClicked());
		}

		// Scrolling is on only when the content is taller than the view, and the position is
		// clamped between 0 (top) and 1 (bottom). TopBar shows whenever the list is scrolled away
		// from the top, and BottomBar whenever it is not at the bottom.
		if (ScrollList.ContentExtents > ScrollList.viewableArea.y)
		{
			ScrollList.controlIsEnabled = true;
			if (ScrollList.ScrollPosition <= 0.0f)
			{
				ScrollList.ScrollPosition = 0.0f;
				TopBar.SetActive(false);
				BottomBar.SetActive(true);
			}
			else if (ScrollList.ScrollPosition >= 1.0f)
			{
				ScrollList.ScrollPosition = 1.0f;
				TopBar.SetActive(true);
				BottomBar.SetActive(false);
			}
			else
			{
				TopBar.SetActive(true);
				BottomBar.SetActive(true);
			}
		}
		else
		{
			ScrollList.controlIsEnabled = false;
			TopBar.SetActive(false);
			BottomBar.SetActive(false);
		}
	}

	void CloseDelegate(ref POINTER_INFO ptr)
	{
		if (!buttonLocked)
		{
			switch (ptr.evt)
			{
			case POINTER_INFO.INPUT_EVENT.PRESS:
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

	IEnumerator HandleCloseClicked()
	{
		yield return new WaitForSeconds(0.001f);

		GetComponent<Animator>().SetBool("easeIn", false);

		// Unlocks before reporting the close.
		yield return new WaitForSeconds(0.15f);
		buttonLocked = false;
		ScreenManager.Instance.PopupClosed();
	}
}
