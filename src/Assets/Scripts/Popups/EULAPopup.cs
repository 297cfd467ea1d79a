/*
 * Shows the end-user licence agreement in a native web view, in the player's language. Start moves
 * the close button, enlarges its hit box and calls Init. Init picks a localized file name and asks
 * the PageUpdater on the same object to update that page. OnPageUpdated then opens the web view on
 * the copy in persistent data. The close button and the Escape key both go through
 * HandleCloseClicked, which destroys the web view before reporting the popup closed; buttonLocked
 * blocks repeated closes meanwhile.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using DG.Tweening;

public class EULAPopup : MonoBehaviour
{
	public WebViewFactory webViewFactory;
	private string fileName;
	/// <summary>
	/// Null when no web view is open; initWebView only creates one while this is null, so repeated
	/// calls cannot stack views.
	/// </summary>
	private WebViewObject webViewObject;

	[SerializeField]
	private UIButton3D CloseButton;
	private Vector3 CloseButtonScale;
	private bool buttonLocked = false;
	private bool buttonPressed = false;

	
	public void Start()
	{
		// Shifts the button left by SaveController's screen offset, keeping y and z unchanged.
		CloseButton.transform.position = new Vector3(CloseButton.transform.position.x - SaveController.Instance.GetScreenOffset(),
			CloseButton.transform.position.y, CloseButton.transform.position.z);

		CloseButton.AddInputDelegate(CloseDelegate);
		CloseButtonScale = CloseButton.transform.localScale;

		((BoxCollider)CloseButton.collider).size *= 1.5F;

		Init();
	}

	private void Update()
	{
		if (!buttonLocked && Input.GetKeyDown(KeyCode.Escape))
		{
			buttonLocked = true;
			StartCoroutine(HandleCloseClicked());
		}
	}

	public void initWebView(string pagePath){
		Debug.Log ("Init web view");
		// Needs a factory and no current view; otherwise the call does nothing at all.
		if (webViewFactory != null && webViewObject == null)
		{
			webViewObject = webViewFactory.CreateWebViewObject();
			// Only the top margin is non-zero: 7.5% of the camera's pixel height, e.g. 144 pixels
			// on a 1920-pixel-high screen.
			webViewObject.SetMargins(
				(int)(Camera.main.pixelWidth *0.0f),
				(int)(Camera.main.pixelHeight * 0.075f),
				(int)(Camera.main.pixelWidth * 0.0f),
				(int)(Camera.main.pixelHeight * 0.0f));
			webViewObject.SetVisibility(true);
			if (File.Exists(pagePath))
			{
				Debug.Log ("Load file");
				webViewObject.LoadURL("file://" + pagePath);
			}
			else
			{
				Debug.Log ("Load failed");
				// A missing file falls back to an error page in the Android assets folder.
				webViewObject.LoadURL("file:///android_asset/error.htm");
			}
		}
	}
	
	public void closeWebView(){
		if (webViewObject != null)
		{
			webViewObject.Destroy();
			webViewObject = null;
		}
	}

	public void OnPageUpdated(bool success)
	{
		// The success flag is ignored: the page is loaded from persistent data either way, and
		// initWebView shows the error page if no file is there.
		initWebView(Application.persistentDataPath + "/" + fileName);
	}
	
	public void Init(){
		Debug.Log ("Init: EULA");
		if (webViewObject != null){
			closeWebView();
			webViewObject = null;
		}
		else{

			// A language outside these four leaves fileName at its previous value.
			switch(SaveController.Instance.GetLanguage()){
			    case "english":
				    fileName = "eula.htm";
				    break;
			    case "german":
				    fileName = "de_eula.htm";
				    break;
			    case "dutch":
				    fileName = "nl_eula.htm";
				    break;
			    case "french":
				    fileName = "fr_eula.htm";
				    break;
			}

			Debug.Log("Start Updater");
			PageUpdater pageUpdater = GetComponent<PageUpdater>();
			pageUpdater.pageName = fileName;
			pageUpdater.UpdatePage();
		}
	}
	
	/// <summary>
	/// Press shrinks the button to 80% and plays a sound; a release or tap acts only after a seen
	/// press, and locks input until HandleCloseClicked clears buttonLocked.
	/// </summary>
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
				    CloseButton.transform.localScale = CloseButtonScale;
				
				    StartCoroutine(HandleCloseClicked());
			    }
				
				    break;
			}
		}
	}
	
	private IEnumerator HandleCloseClicked()
	{
		yield return new WaitForSeconds(0.001F);

		// The web view is destroyed before PopupClosed, so the native view is gone when the screen
		// manager moves on.
		closeWebView ();

		ScreenManager.Instance.PopupClosed();
		
		buttonLocked = false;
	}
}
