/*
 * Shows the player's patty total and a free amount, then on collect counts the free amount down
 * into the total and saves the sum. Init stores the start values, works out the final total and
 * scales the popup in; FinishedEaseIn sizes the button collider once scaling ends. Pressing
 * collect sets collecting, Update runs the count over maxTime seconds and then starts
 * WaitForFinish, which saves and scales the popup out. Escape skips the count and goes straight to
 * WaitForFinish, so the same summed total is still saved.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System.Security.Cryptography;

public class FreeCollectionPopup : MonoBehaviour
{
	[SerializeField]
	private UIButton3D CollectButton;
	[SerializeField]
	private SpriteText TotalPatties;
	[SerializeField]
	private SpriteText FreePatties;

	private Vector3 CollectButtonScale;
	private bool buttonLocked = false;
	private bool buttonPressed = false;

	/// <summary>
	/// Set by HandleCollectClicked; while true, Update advances the count each frame.
	/// </summary>
	private bool collecting = false;
	private int totalPatties = 0;
	private int freePatties = 0;
	private int newPattyAmount = 0;
	private float timer = 0;
	private float maxTime = 1;

	private void Start()
	{
		CollectButton.AddInputDelegate(CollectDelegate);
		CollectButtonScale = CollectButton.transform.localScale;
	}

	private void Update()
	{
		if (!buttonLocked && Input.GetKeyDown(KeyCode.Escape))
		{
			buttonLocked = true;
			StartCoroutine(WaitForFinish());
		}

		if (collecting) {
			timer += Time.deltaTime;
				
			// Lerps from the currently shown value toward its target by timer/maxTime and
			// truncates to int; with 300 free at timer 0.5 this gives 150.
			freePatties = (int)Mathf.Lerp(freePatties, 0, timer / maxTime);
			totalPatties = (int)Mathf.Lerp(totalPatties, newPattyAmount, timer / maxTime);
			
			TotalPatties.Text = totalPatties.ToString("#,##0");
			FreePatties.Text = freePatties.ToString("#,##0");
			
			// After a full maxTime the values snap to their exact targets, as the truncated lerp
			// can stop short.
			if (timer / maxTime >= 1) {
				collecting = false;
				
				freePatties = 0;
				totalPatties = newPattyAmount;
				
				TotalPatties.Text = totalPatties.ToString("#,##0");
				FreePatties.Text = freePatties.ToString("#,##0");

				StartCoroutine(WaitForFinish());
			}
		}
	}
	
	public void Init(int total, int free)
	{
		totalPatties = total;
		freePatties = free;
		// The final total is fixed here, e.g. Init(1200, 300) stores 1500, which WaitForFinish
		// saves however the popup is closed.
		newPattyAmount = total + free;
		
		TotalPatties.Text = total.ToString("#,##0");
		FreePatties.Text = free.ToString("#,##0");
		
		transform.localScale = Vector3.zero;
		transform.DOScale(Vector3.one, 0.5F).SetEase(Ease.InElastic).OnComplete(FinishedEaseIn);
	}

	/// <summary>
	/// Runs when the scale-in tween completes, so the collider takes the button's settled scale and
	/// is centred on it.
	/// </summary>
	void FinishedEaseIn () {
		((BoxCollider)CollectButton.collider).size = CollectButton.transform.localScale;
		((BoxCollider)CollectButton.collider).center = Vector3.zero;
	}
	
	private void CollectDelegate(ref POINTER_INFO ptr)
	{
		if (!buttonLocked)
		{
			switch(ptr.evt)
			{
			    case POINTER_INFO.INPUT_EVENT.PRESS:
				
				    CollectButton.transform.localScale = CollectButtonScale * 0.8F;
				    buttonPressed = true;
				
				    AudioController.Play("sfx_general_button");
				
				    break;
				
			    case POINTER_INFO.INPUT_EVENT.RELEASE:
			    case POINTER_INFO.INPUT_EVENT.TAP:
			    if(buttonPressed)
			    {	
				    buttonPressed = false;
				    buttonLocked = true;
				    CollectButton.transform.localScale = CollectButtonScale;
				
				    StartCoroutine(HandleCollectClicked());
			    }
				
				    break;
			}
		}
	}
	
	private IEnumerator HandleCollectClicked()
	{
		yield return new WaitForSeconds(0.001F);
		collecting = true;
	}
	
	private IEnumerator WaitForFinish()
	{
				// set saved values
		SaveController.Instance.SetCurrentPatties(newPattyAmount);
		
		// The saved total is already written before the 0.5 second scale-out, and the wait below
		// matches it before PopupClosed.
		transform.DOScale(Vector3.zero, 0.5F).SetEase(Ease.InElastic);
		
		yield return new WaitForSeconds(0.5F);
		
		buttonLocked = false;
		ScreenManager.Instance.PopupClosed();
	}
}
