/*
 * Shows a localized pending message with an OK button. OK or Escape plays the exit animation and
 * then closes the popup. All texts are set in Start, and Init does nothing.
 */
using UnityEngine;
using System.Collections;

public class PendingPopup : MonoBehaviour {

	[SerializeField] private SpriteText Header;
	[SerializeField] private SpriteText ButtonText;
	[SerializeField] private SpriteText Body;
	[SerializeField] private UIButton3D YesButton;
	private bool buttonLocked;
	private bool buttonPressed;
	private Vector3 buttonScale;

	void Start () 
	{
		Header.Text = SaveController.Instance.GetText("pending_header");
		Body.Text = SaveController.Instance.GetText("pending_body");
		ButtonText.Text = SaveController.Instance.GetText("ok_button");
		YesButton.AddInputDelegate(YesDelegate);
		buttonScale = YesButton.transform.localScale;
	}

	public void Init()
	{
	}

	void Update()
	{
		if (!buttonLocked && Input.GetKeyDown(KeyCode.Escape))
		{
			buttonLocked = true;
			StartCoroutine(HandleYesClicked());
		}
	}
	
	private void YesDelegate(ref POINTER_INFO ptr)
	{
		if (!buttonLocked)
		{
			switch(ptr.evt)
			{
			case POINTER_INFO.INPUT_EVENT.PRESS:
				YesButton.transform.localScale = buttonScale * 0.8f;
				AudioController.Play("sfx_general_button");
				buttonPressed = true;
				break;
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.TAP:
				if (buttonPressed)
				{
					buttonPressed = false;
					buttonLocked = true;
					StartCoroutine(HandleYesClicked());
				}
				// The scale is restored on every release or tap, even without a prior press.
				YesButton.transform.localScale = buttonScale;
				break;
			}
		}
	}
	/// <summary>
	/// Clearing "easeIn" starts the exit animation, and the 0.15 s wait lets it play before the
	/// popup reports closed.
	/// </summary>
	private IEnumerator HandleYesClicked()
	{
		yield return new WaitForSeconds(.001f);
		GetComponent<Animator>().SetBool("easeIn", false);
		yield return new WaitForSeconds(.15f);
		ScreenManager.Instance.PopupClosed();
		buttonLocked = false;
	}
}
