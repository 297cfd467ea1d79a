/*
 * Asks the player to confirm an amount held by ScreenManager. Yes and No both play the closing
 * animation, then call HandleConfirmationYes or HandleConfirmationNo, and Escape behaves as No.
 * The shared lock stops a second click or Escape from starting another handler while one is
 * running.
 */
using UnityEngine;
using System.Collections;


public class ConfirmPopup : MonoBehaviour
{
	[SerializeField] SpriteText Header;
	[SerializeField] SpriteText Body;
	[SerializeField] UIButton3D YesButton;
	[SerializeField] UIButton3D NoButton;

	private bool buttonLocked;
	private bool buttonPressed;
	private Vector3 buttonScale;

	void Start()
	{
		Header.Text = SaveController.Instance.GetText("confirm_header");
		YesButton.AddInputDelegate(YesDelegate);
		NoButton.AddInputDelegate(NoDelegate);
		// The Yes button's rest scale is used for both buttons.
		buttonScale = YesButton.transform.localScale;
	}

	public void Init()
	{
		// The body puts the amount between two localized pieces. "#,##0" groups thousands, so
		// 12500 shows as 12,500 under a culture that groups with commas.
		Body.Text = SaveController.Instance.GetText("confirm_body_1") + ScreenManager.Instance.GetConfirmAmount().ToString("#,##0") + SaveController.Instance.GetText("confirm_body_2");
	}

	void Update()
	{
		if (!buttonLocked && Input.GetKeyDown(KeyCode.Escape))
		{
			buttonLocked = true;
			StartCoroutine(HandleNoClicked());
		}
	}

	/// <summary>
	/// PRESS shrinks and marks the button. RELEASE or TAP after a press locks input and starts
	/// HandleYesClicked, and every release restores the scale.
	/// </summary>
	void YesDelegate(ref POINTER_INFO ptr)
	{
		if (!buttonLocked)
		{
			switch (ptr.evt)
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
					YesButton.transform.localScale = buttonScale;
					break;
			}
		}
	}

	IEnumerator HandleYesClicked()
	{
		yield return new WaitForSeconds(0.001f);

		GetComponent<Animator>().SetBool("easeIn", false);

		// Gives the closing animation 0.15 seconds before ScreenManager handles the answer, and
		// unlocks only after that.
		yield return new WaitForSeconds(0.15f);
		ScreenManager.Instance.HandleConfirmationYes();
		buttonLocked = false;
	}

	void NoDelegate(ref POINTER_INFO ptr)
	{
		if (!buttonLocked)
		{
			switch (ptr.evt)
			{
				case POINTER_INFO.INPUT_EVENT.PRESS:
					NoButton.transform.localScale = buttonScale * 0.8f;
					AudioController.Play("sfx_general_button");
					buttonPressed = true;
					break;
				case POINTER_INFO.INPUT_EVENT.RELEASE:
				case POINTER_INFO.INPUT_EVENT.TAP:
					if (buttonPressed) 
					{ 
						buttonPressed = false; 
						buttonLocked = true;
						StartCoroutine(HandleNoClicked());
					}
					NoButton.transform.localScale = buttonScale;
					break;
			}
		}
	}

	IEnumerator HandleNoClicked()
	{
		yield return new WaitForSeconds(0.001f);
		
		GetComponent<Animator>().SetBool("easeIn", false);
		
		yield return new WaitForSeconds(0.15f);
		ScreenManager.Instance.HandleConfirmationNo();
		buttonLocked = false;
	}
}
