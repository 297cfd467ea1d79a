/*
 * Runs the level-up popup. Init fills the labels with localized text, the new level and the bonus
 * values from SaveController, and plays the popup sound. Start wires the close button. The popup
 * can be closed by a press-then-release on that button or by the Escape key. Either path sets
 * buttonLocked and starts HandleCloseClicked, which clears the animator's easeIn flag, asks
 * ScreenManager to close the level-up popup, reports it closed, and then unlocks input.
 */
using UnityEngine;
using System.Collections;

public class LevelUpPopup : MonoBehaviour
{
	[SerializeField]
	SpriteText Header;
	[SerializeField]
	SpriteText LevelBody1;
	[SerializeField]
	SpriteText LevelBody2;
	[SerializeField]
	SpriteText LevelBody3;
	[SerializeField]
	SpriteText ButtonText;
	[SerializeField]
	SpriteText LevelUpBonus;
	[SerializeField]
	SpriteText CurrentLevel;
	[SerializeField]
	SpriteText PattyBonusText;

	[SerializeField]
	UIButton3D CloseButton;

	[SerializeField]
	int PattyBonus;

	[SerializeField]
	GameObject LevelUpParticles;

	Vector3 CloseButtonScale;

	/// <summary>
	/// Set while HandleCloseClicked runs so that further Escape presses or button events can't
	/// start a second close; cleared as the coroutine's last step.
	/// </summary>
	bool buttonLocked = false;
	/// <summary>
	/// Set on PRESS, so a RELEASE or TAP only closes the popup if this button saw the press first.
	/// </summary>
	bool buttonPressed = false;

	// Use this for initialization
	void Start()
	{

		//--------  Assign Button Delegates ----------		
		CloseButton.AddInputDelegate(CloseDelegate);

		// Captured before any press shrinks the button, so the 80% press scale can be undone
		// exactly.
		CloseButtonScale = CloseButton.transform.localScale;

		((BoxCollider)CloseButton.collider).size *= 1.5f;
		
		//----------- End of Assigning Button Deleges ---------------
		
	}
	void Update()
	{
		if(!buttonLocked && Input.GetKeyDown(KeyCode.Escape))
		{
		buttonLocked = true;
		StartCoroutine(HandleCloseClicked());
		}
	}
	public void Init()
	{
		AudioController.Play("LevelUpPopUp");

		LevelBody1.Text = SaveController.Instance.GetText("levelup_body1");
		LevelBody2.Text = SaveController.Instance.GetText("levelup_body2");
		LevelBody3.Text = SaveController.Instance.GetText("results_score_header");
		ButtonText.Text = SaveController.Instance.GetText("collect_button");

		// Shows one above the stored level, e.g. GetLevel() returning 4 displays "5".
		CurrentLevel.Text = (SaveController.Instance.GetLevel() + 1).ToString();
		// Turns the bonus fraction into a whole-number percentage, e.g. 0.25 becomes "25%"; the
		// "##0" format always prints at least one digit and no decimals.
		LevelUpBonus.Text = (SaveController.Instance.GetNextLevelBonus() * 100f).ToString("##0") + "%";

		// Builds a line such as "+10 <localized patties text>!" from the PattyBonus value set in
		// the inspector.
		PattyBonusText.Text = "+" + PattyBonus + " " + SaveController.Instance.GetText("krabbypatties") +"!";
	}

	//--------- Menu Button Delegates
	void CloseDelegate(ref POINTER_INFO ptr)
	{
		if(!buttonLocked)
		{
		// PRESS only gives feedback: it shrinks the button, plays the click sound and arms
		// buttonPressed.
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
		{
			CloseButton.transform.localScale = CloseButtonScale * 0.8f;
			buttonPressed = true;
			AudioController.Play("sfx_close_button");
		}
		else if(ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			// Without a prior PRESS, a stray RELEASE or TAP is ignored.
			if(buttonPressed)
			{
				buttonPressed = false;
				buttonLocked = true;
				
				CloseButton.transform.localScale = CloseButtonScale;

				StartCoroutine(HandleCloseClicked());
			}
		}
		}
	}

	IEnumerator HandleCloseClicked()
	{

		yield return new WaitForSeconds(0.1f);
		
		// Clearing easeIn starts the animator's exit; the 0.15 s wait after it gives that time to
		// play before the popup is closed.
		GetComponent<Animator>().SetBool("easeIn",false);
		
		yield return new WaitForSeconds(0.15f);
		
		ScreenManager.Instance.CloseLevelupPopup();
		ScreenManager.Instance.PopupClosed();
		
		// Unlocked only after both ScreenManager calls have run.
		buttonLocked = false;
	}
}
