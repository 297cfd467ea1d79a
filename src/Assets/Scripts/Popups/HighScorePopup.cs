/*
 * Announces a new weekly, monthly or all-time high score. Init reads which kind SaveController
 * recorded and the three stored highs, shows the matching score and bonus text, sends a DeltaDNA
 * achievement event, and fills the localized labels. The close button or Escape runs
 * HandleCloseClicked, which turns off the Animator's easeIn flag, waits for the ease-out, then has
 * ScreenManager close and release the popup. buttonLocked blocks further input until that
 * coroutine ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class HighScorePopup : MonoBehaviour
{
	[SerializeField]
	private SpriteText Header;
	[SerializeField]
	private SpriteText HighScoreBody;
	[SerializeField]
	private SpriteText ButtonText;
	[SerializeField]
	private SpriteText NewHighScore;
	[SerializeField]
	private SpriteText HighScoreType;
	[SerializeField]
	private SpriteText PattyBonusText;
	[SerializeField]
	private UIButton3D CloseButton;
	[SerializeField]
	private int PattyBonus;
	[SerializeField]
	private GameObject HighScoreParticles;

	private Vector3 CloseButtonScale;
	private bool buttonLocked = false;
	private bool buttonPressed = false;
	
	private void Start()
	{
		CloseButton.AddInputDelegate(CloseDelegate);
		CloseButtonScale = CloseButton.transform.localScale;
		
		((BoxCollider)CloseButton.collider).size *= 1.5F;
	}
	
	private void Update()
	{
		if (!buttonLocked && Input.GetKeyDown(KeyCode.Escape))
		{
			buttonLocked = true;
			StartCoroutine(HandleCloseClicked());
		}
	}
	
	public void Init(){
		
		AudioController.Play("HighScorePopUp");
		
				// Types other than 0, 1 and 2 match none of the blocks below, so score, bonus text
				// and analytics are left untouched; only the three labels at the end are set.
				int newHighscoreAmount= 0;
				int newHighScoreType;
				
				// get new high score
		newHighScoreType = SaveController.Instance.GetCurrentTypeOfHighScore();
				
				// get all types of highscores
		int weekHigh;
		int monthHigh;
		int allHigh;
		// All three highs are read at once; each block below uses only the one matching the new
		// type.
		SaveController.Instance.GetHighScores(out weekHigh, out monthHigh, out allHigh);
				
				// check which new high score was achieved
		if (newHighScoreType == 0)
		{
					// this week
					newHighscoreAmount = weekHigh;
					NewHighScore.Text = newHighscoreAmount.ToString("#,##0");

					// Payload is a nested reward of 50 premium krabby_patties with the weekly
					// score as item, plus achievement name, score, formatted score as ID, level,
					// and current patties as userXP.
					var rewardSummary = new DeltaDNA.EventBuilder()
					.AddParam("reward", new DeltaDNA.EventBuilder()
				          .AddParam("rewardProducts", new DeltaDNA.ProductBuilder()
				                    .AddVirtualCurrency("krabby_patties", "PREMIUM", 50)
				                    .AddItem("New High Score", "Weekly", weekHigh)
				                    )
				          .AddParam("rewardName", "High Score Krabby Patties")
				          )
					.AddParam ("achievementName", "Weekly High Score Reached")
					.AddParam ("userScore", weekHigh)
					.AddParam ("achievementID", weekHigh.ToString("#,##0"))
					.AddParam ("userLevel", SaveController.Instance.GetLevel())
					.AddParam ("userXP", SaveController.Instance.GetCurrentPatties());
					// Sent through the DeltaDNA SDK under the event name achievement.
					DeltaDNA.SDK.Instance.TriggerEvent("achievement", rewardSummary);

					string balance = SaveController.Instance.GetText("krabbypatties");
					// The bonus line joins the amount with the localized patty word, as "+50 " +
					// text + "!".
					PattyBonusText.Text = "+50 " + balance + "!";
				}
		// Monthly case, same event shape as the weekly one but with 75 patties.
		if (newHighScoreType == 1)
		{
					// this month
					newHighscoreAmount = monthHigh;
					NewHighScore.Text = newHighscoreAmount.ToString("#,##0");
					
					var rewardSummary = new DeltaDNA.EventBuilder()
					.AddParam("reward", new DeltaDNA.EventBuilder()
				          .AddParam("rewardProducts", new DeltaDNA.ProductBuilder()
				                    .AddVirtualCurrency("krabby_patties", "PREMIUM", 75)
				                    .AddItem("New High Score", "Monthly", monthHigh)
				                    )
				          .AddParam("rewardName", "High Score Krabby Patties")
				          )
					.AddParam ("achievementName", "Monthly High Score Reached")
					.AddParam ("userScore", monthHigh)
					.AddParam ("achievementID", monthHigh.ToString("#,##0"))
					.AddParam ("userLevel", SaveController.Instance.GetLevel())
					.AddParam ("userXP", SaveController.Instance.GetCurrentPatties());
					DeltaDNA.SDK.Instance.TriggerEvent("achievement", rewardSummary);

					string balance = SaveController.Instance.GetText("krabbypatties");
					PattyBonusText.Text = "+75 " + balance + "!";
				}
		// All-time case, same event shape with 100 patties.
		if (newHighScoreType == 2)
		{
					// all time
					newHighscoreAmount = allHigh;
					NewHighScore.Text = allHigh.ToString("#,##0");
			
					var rewardSummary = new DeltaDNA.EventBuilder()
					.AddParam("reward", new DeltaDNA.EventBuilder()
				          .AddParam("rewardProducts", new DeltaDNA.ProductBuilder()
				                    .AddVirtualCurrency("krabby_patties", "PREMIUM", 100)
				                    .AddItem("New High Score", "All Time", allHigh)
				                    )
				          .AddParam("rewardName", "High Score Krabby Patties")
				          )
					.AddParam ("achievementName", "All Time High Score Reached")
					.AddParam ("userScore", allHigh)
					.AddParam ("achievementID", allHigh.ToString("#,##0"))
					.AddParam ("userLevel", SaveController.Instance.GetLevel())
					.AddParam ("userXP", SaveController.Instance.GetCurrentPatties());
					DeltaDNA.SDK.Instance.TriggerEvent("achievement", rewardSummary);

			string balance = SaveController.Instance.GetText("krabbypatties");
					PattyBonusText.Text = "+100 " + balance + "!";
				}
		// These labels are filled after the type blocks, whatever type was recorded.
		HighScoreType.Text = SaveController.Instance.GetText("highscore_body");
		HighScoreBody.Text = SaveController.Instance.GetText("results_score_header");
		ButtonText.Text = SaveController.Instance.GetText("collect_button");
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
		
		// Clearing easeIn starts the Animator's ease-out; the 0.15 second wait below lets it play
		// before removal.
		GetComponent<Animator>().SetBool("easeIn", false);
		
		yield return new WaitForSeconds(0.15F);
		
		// CloseHighScorePopup is called before PopupClosed.
		ScreenManager.Instance.CloseHighScorePopup ();
		ScreenManager.Instance.PopupClosed();
		
		buttonLocked = false;
	}
	
}
