/*
 * Lets the player pick the game language from a set of buttons. Init shows the localized header
 * and gives the current language's button the depressed sprite and the others the normal one. All
 * language buttons share LanguageDelegate, which passes the pressed button's GameObject name
 * straight to SaveController.SetLanguage, so button names must equal the language strings; Init
 * then runs again to move the highlight. The close button and Escape close through ScreenManager.
 * buttonLocked and buttonPressed are shared by every button here.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class LanguagePopup : MonoBehaviour
{
	[SerializeField]
	private UIButton3D CloseButton;
	[SerializeField]
	private UIButton3D[] LanguageButtons;
	[SerializeField]
	private SpriteText Header;
	[SerializeField]
	private Sprite ButtonNormal;
	[SerializeField]
	private Sprite ButtonDepressed;


	private Vector3 CloseButtonScale;
	private Vector3 MenuButtonScale;
	private bool buttonLocked = false;
	private bool buttonPressed = false;

	private void Start()
	{
		CloseButton.AddInputDelegate(CloseDelegate);
		CloseButtonScale = CloseButton.transform.localScale;
		// All language buttons take the first one's scale when pressed and released, so they are
		// expected to share it.
		MenuButtonScale = LanguageButtons[0].transform.localScale;

		for(int i=0; i<LanguageButtons.Length; i++){
			LanguageButtons[i].AddInputDelegate(LanguageDelegate);
		}
	}

	public void Init(){
		Header.Text = SaveController.Instance.GetText ("language_header");

		// Indexes 0 to 4 are used, so the array needs at least five buttons; english marks both 0
		// and 1. Any other language leaves the sprites as they were.
		switch(SaveController.Instance.GetLanguage()){
			case "english":
				LanguageButtons[0].GetComponent<SpriteRenderer>().sprite = ButtonDepressed;
				LanguageButtons[1].GetComponent<SpriteRenderer>().sprite = ButtonDepressed;
				LanguageButtons[2].GetComponent<SpriteRenderer>().sprite = ButtonNormal;
				LanguageButtons[3].GetComponent<SpriteRenderer>().sprite = ButtonNormal;
				LanguageButtons[4].GetComponent<SpriteRenderer>().sprite = ButtonNormal;
				break;
			case "german":
				LanguageButtons[0].GetComponent<SpriteRenderer>().sprite = ButtonNormal;
				LanguageButtons[1].GetComponent<SpriteRenderer>().sprite = ButtonNormal;
				LanguageButtons[2].GetComponent<SpriteRenderer>().sprite = ButtonDepressed;
				LanguageButtons[3].GetComponent<SpriteRenderer>().sprite = ButtonNormal;
				LanguageButtons[4].GetComponent<SpriteRenderer>().sprite = ButtonNormal;
				break;
			case "dutch":
				LanguageButtons[0].GetComponent<SpriteRenderer>().sprite = ButtonNormal;
				LanguageButtons[1].GetComponent<SpriteRenderer>().sprite = ButtonNormal;
				LanguageButtons[2].GetComponent<SpriteRenderer>().sprite = ButtonNormal;
				LanguageButtons[3].GetComponent<SpriteRenderer>().sprite = ButtonDepressed;
				LanguageButtons[4].GetComponent<SpriteRenderer>().sprite = ButtonNormal;
				break;
			case "french":
				LanguageButtons[0].GetComponent<SpriteRenderer>().sprite = ButtonNormal;
				LanguageButtons[1].GetComponent<SpriteRenderer>().sprite = ButtonNormal;
				LanguageButtons[2].GetComponent<SpriteRenderer>().sprite = ButtonNormal;
				LanguageButtons[3].GetComponent<SpriteRenderer>().sprite = ButtonNormal;
				LanguageButtons[4].GetComponent<SpriteRenderer>().sprite = ButtonDepressed;
				break;
		}
	}


	private void Update()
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
			
				    CloseButton.transform.localScale = CloseButtonScale * 0.8F;
				    buttonPressed = true;
				
				    AudioController.Play("sfx_close_button");
				
				    break;
				
			    case POINTER_INFO.INPUT_EVENT.RELEASE:
			    case POINTER_INFO.INPUT_EVENT.TAP:
			    if(buttonPressed)
			    {	
				    buttonPressed = false;
				    buttonLocked = true;

				    StartCoroutine(HandleCloseClicked());
			    }
				// Scale is restored on any release or tap, pressed or not.
				CloseButton.transform.localScale = CloseButtonScale;
				
				    break;
			}
		}
	}
	
	private IEnumerator HandleCloseClicked()
	{
		yield return new WaitForSeconds(0.001F);

		// No ease-out wait happens here before PopupClosed.
		ScreenManager.Instance.PopupClosed();
		
		buttonLocked = false;
	}

	/// <summary>
	/// One buttonPressed flag serves the close button and all language buttons.
	/// </summary>
	private void LanguageDelegate(ref POINTER_INFO ptr)
	{
		if (!buttonLocked)
		{
			switch(ptr.evt)
			{
			case POINTER_INFO.INPUT_EVENT.PRESS:	
				
				ptr.targetObj.transform.localScale = MenuButtonScale * 0.8F;
				buttonPressed = true;
				
				AudioController.Play("sfx_close_button");
				
				break;
				
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.TAP:
				if(buttonPressed)
				{	
					buttonPressed = false;
					buttonLocked = true;

					// The button object's name is the language string that HandleLanguageClicked
					// saves.
					StartCoroutine(HandleLanguageClicked(ptr.targetObj.name));
				}
				ptr.targetObj.transform.localScale = MenuButtonScale;
				
				break;
			}
		}
	}
	
	private IEnumerator HandleLanguageClicked(string language)
	{
		yield return new WaitForSeconds(0.001F);

		SaveController.Instance.SetLanguage(language);

		// Init runs after saving, so the header and highlight are redone against the new language.
		this.Init();

		buttonLocked = false;
	}
}
