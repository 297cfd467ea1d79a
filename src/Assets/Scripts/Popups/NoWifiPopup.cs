/*
 * Shows a no-connection message and closes on its button or on Escape. The Init argument decides
 * whether the message is about an in-app purchase or about more games. The close button uses the
 * same press/release gesture and buttonLocked guard, so only one close coroutine runs at a time.
 */
using UnityEngine;
using System.Collections;

public class NoWifiPopup : MonoBehaviour 
{
	[SerializeField] private SpriteText Header;
	[SerializeField] private SpriteText Body;
	[SerializeField] private UIButton3D CloseButton;
	private bool buttonLocked;
	private bool buttonPressed;
	private Vector3 CloseButtonScale;
	
	void Start () 
	{
		CloseButton.AddInputDelegate(CloseDelegate);
		CloseButtonScale = CloseButton.transform.localScale;
	}

	/// <summary>
	/// True selects the in-app purchase text keys, and false selects the more-games keys.
	/// </summary>
	public void Init(bool IAP)
	{
		if(IAP)
		{
			Header.Text = SaveController.Instance.GetText("no_wifi_header_IAP");
			Body.Text = SaveController.Instance.GetText("no_wifi_body_IAP");
		}
		else
		{
			Header.Text = SaveController.Instance.GetText("no_wifi_header_more_games");
			Body.Text = SaveController.Instance.GetText("no_wifi_body_more_games");
		}
	}
	
	void Update () 
	{
		if (!buttonLocked && Input.GetKeyDown(KeyCode.Escape))
		{
			buttonLocked = true;
			StartCoroutine(HandleCloseClicked());
		}
	}
	
	private void CloseDelegate(ref POINTER_INFO ptr)
	{
		if (!buttonLocked)
		{
			switch(ptr.evt)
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
	private IEnumerator HandleCloseClicked()
	{
		// There is no exit animation step here; the popup reports closed right after the short
		// wait.
		yield return new WaitForSeconds(.001f);
		ScreenManager.Instance.PopupClosed();
		buttonLocked = false;
	}
}
