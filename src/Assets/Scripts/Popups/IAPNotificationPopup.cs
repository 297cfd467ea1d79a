/*
 * Tells the player about an in-app purchase and, once dismissed, opens the PattyGift popup. Start
 * fills the localized header, button and body text, the android body key being the last one
 * written, and hooks the single button. The button or Escape runs HandleYesClicked, which eases
 * out, closes this popup and shows the next.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class IAPNotificationPopup : MonoBehaviour
{
	[SerializeField]
	private SpriteText Header;
	[SerializeField]
	private SpriteText ButtonText;
	[SerializeField]
	private SpriteText Body;
	[SerializeField]
	private UIButton3D YesButton;
	private bool buttonLocked = false;
	private bool buttonPressed = false;
	private Vector3 buttonScale;

	private void Start()
	{
		Header.Text = SaveController.Instance.GetText("iapNotification_header");
		Body.Text = SaveController.Instance.GetText("iapNotification_body");
		ButtonText.Text = SaveController.Instance.GetText("ok_button");
		
		YesButton.AddInputDelegate(YesDelegate);
		buttonScale = YesButton.transform.localScale;
	
		Body.Text = SaveController.Instance.GetText ("iapNotification_body_android");

	}

	/// <summary>
	/// Empty; all setup happens in Start.
	/// </summary>
	public void Init(){

	}

	private void Update()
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
			
				    YesButton.transform.localScale = buttonScale * 0.8F;
				AudioController.Play("sfx_general_button");
			
				    buttonPressed = true;
				
				    break;
				
			    case POINTER_INFO.INPUT_EVENT.RELEASE:
			    case POINTER_INFO.INPUT_EVENT.TAP:
				    if(buttonPressed)
				    {	
					    buttonPressed = false;
					    buttonLocked = true;
					
					    StartCoroutine(HandleYesClicked());
				    }
				    // Scale is restored on every release or tap, even without a matching press.
				    YesButton.transform.localScale = buttonScale;
				
				    break;
			}
		}
	}
	
	private IEnumerator HandleYesClicked()
	{
		yield return new WaitForSeconds (0.001F);
		
		GetComponent<Animator>().SetBool("easeIn", false);
		
		yield return new WaitForSeconds (0.15F);
		
		// PopupClosed runs before ShowPopup, so PattyGift opens after this popup is released.
		ScreenManager.Instance.PopupClosed ();
		ScreenManager.Instance.ShowPopup ("PattyGift");
		
		buttonLocked = false;
	}
}
