/*
 * Grants a fixed patty gift. Tapping Yes sets collecting, and Update then runs a one-second
 * count-up that drains the free count and raises the displayed total. When the count ends, Update
 * starts WaitForFinish, which adds 600 to the saved patties, plays the exit animation and closes.
 * Escape skips the count and goes straight to WaitForFinish. Init must be called to show the
 * starting total.
 */
using UnityEngine;
using System.Collections;

public class PattyGiftPopup : MonoBehaviour {

	[SerializeField] private SpriteText Body;
	[SerializeField] private SpriteText Body2;
	[SerializeField] private SpriteText TotalPatties;
	[SerializeField] private UIButton3D YesButton;
	[SerializeField] private SpriteText FreePatties;
	[SerializeField] private SpriteText Header;
	private bool buttonLocked;
	private bool buttonPressed;
	private Vector3 buttonScale;
	private bool collecting;
	private int totalPatties;
	/// <summary>
	/// The displayed free count starts at 601 and is counted down to 0 while collecting.
	/// </summary>
	private int freePatties = 601;
	private float timer;
	private float maxTime = 1f;

	void Start () 
	{
		Body.Text = SaveController.Instance.GetText("pattygift_body");
		Body2.Text = SaveController.Instance.GetText("pattygift_body2");
		Header.Text = SaveController.Instance.GetText("krabbypatties");
		YesButton.AddInputDelegate(YesDelegate);
		buttonScale = YesButton.transform.localScale;
	}

	public void Init()
	{
		totalPatties = SaveController.Instance.GetCurrentPatties();
		TotalPatties.Text = totalPatties.ToString();
	}

	void Update()
	{
		// Yes sets buttonLocked and only WaitForFinish clears it, so Escape works only before Yes
		// is tapped.
		if (!buttonLocked && Input.GetKeyDown(KeyCode.Escape))
		{
			buttonLocked = true;
			StartCoroutine(WaitForFinish());
		}

		if(collecting)
		{
			timer += Time.deltaTime;
			// Each frame lerps from the already-moved value with t = timer/maxTime, so steps get
			// larger as t grows, and the int cast truncates. For example, at t = 0.5 starting from
			// 601, the free count becomes 300.
			freePatties = (int)Mathf.Lerp(freePatties, 0, timer/maxTime);
			totalPatties = (int)Mathf.Lerp(totalPatties, SaveController.Instance.GetCurrentPatties() + 601, timer/maxTime);
			TotalPatties.Text = totalPatties.ToString("#,##0");
			FreePatties.Text = freePatties.ToString("#,##0");
			// At t >= 1 the values are set exactly: free to 0 and total to the saved count plus
			// 600. Collecting then stops and WaitForFinish starts.
			if(timer/maxTime >= 1)
			{
				collecting = false;
				freePatties = 0;
				totalPatties = SaveController.Instance.GetCurrentPatties() + 600;
				TotalPatties.Text = totalPatties.ToString("#,##0");
				FreePatties.Text = freePatties.ToString("#,##0");
				StartCoroutine(WaitForFinish());
			}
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
	private IEnumerator HandleYesClicked()
	{
		yield return new WaitForSeconds(.001f);
		collecting = true;
	}
	private IEnumerator WaitForFinish()
	{
		// The 600 patties are saved before the exit animation wait, at the very start of the
		// close.
		SaveController.Instance.SetCurrentPatties(SaveController.Instance.GetCurrentPatties() + 600);
		GetComponent<Animator>().SetBool("easeIn", false);
		yield return new WaitForSeconds(.15f);
		ScreenManager.Instance.PopupClosed();
		buttonLocked = false;
	}
}
