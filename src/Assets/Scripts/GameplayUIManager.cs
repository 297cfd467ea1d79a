/*
 * Drives the in-game HUD and the results sequence for one timed bubble-matching round. Init
 * rebuilds the level art, resets state from the previous round and starts DoCountdown, whose final
 * tween calls FinishedDoingGo(true) to start the clock. Update then runs the timer, score count-up
 * and background blink. When time reaches zero it starts the ShowResults coroutine, which fills
 * resultCountDownList and hands entries one at a time to the count-up block in Update through
 * ScoreTweenFinished and currentResultIndex. Popups reached through ScreenManager (pause,
 * level-up, high score) report back through subscribed callbacks, and all buttons share the
 * buttonLocked and buttonPressed flags.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// A MonoBehaviour that expects InputManager and BubbleManager on the same GameObject, since Start
/// fetches both with GetComponent and later calls them without null checks. Other gameplay code
/// feeds it through UpdateScore, AddTime, AddKrabbyPatties, AddVolcanoSauceScore, AddBombScore and
/// ShookPhone.
/// </summary>
public class GameplayUIManager : MonoBehaviour {
	[SerializeField] private SpriteText LevelLanguageText = null;
	[SerializeField] private SpriteText BoostLanguageText = null;
	[SerializeField] private SpriteText ScoreText = null;
	[SerializeField] private Transform TimerRightHalf = null;
	[SerializeField] private Transform TimerLeftHalf = null;
	[SerializeField] private Transform TimerRightHalfBG = null;
	[SerializeField] private SpriteText TimerText = null;
	[SerializeField] private GameObject ScoreFeedback = null;
	[SerializeField] private UIButton3D PowerPlayerButton = null;
	[SerializeField] private Material PowerPlayerCircleBar = null;
	[SerializeField] private ParticleSystem PowerPlayerReadyParticle = null;
	[SerializeField] private GameObject NiceParticle = null;
	[SerializeField] private GameObject WowParticle = null;
	[SerializeField] private GameObject InsaneParticle = null;
	[SerializeField] private GameObject TextBGParticle = null;
	[SerializeField] private GameObject TimesUp = null;
	[SerializeField] private GameObject KrabbyPattyResultTotal = null;
	[SerializeField] private GameObject Results = null;
	[SerializeField] private UIButton3D ReplayButton = null;
	[SerializeField] private UIButton3D HomeButton = null;
	[SerializeField] private GameObject StartEndParticle = null;
	[SerializeField] private GameObject RedFirework = null;
	[SerializeField] private GameObject BlueFirework = null;
	[SerializeField] private GameObject LevelArt = null;
	[SerializeField] private SpriteRenderer Background = null;
	[SerializeField] private UIButton3D PauseButton = null;
	[SerializeField] private  ParticleSystem HighScoreBreakParticle = null;
	[SerializeField] private GameObject PlanktonParticle = null;
	[SerializeField] private GameObject BottomBlocker = null;
	[SerializeField] private GameObject GoodClockTrailParticle = null;
	[SerializeField] private GameObject BadClockTrailParticle = null;
	[SerializeField] private GameObject GoodClockParticle = null;
	[SerializeField] private GameObject BadClockParticle = null;
	[SerializeField] private ParticleSystem ScoreCountup = null;
	[SerializeField] private ParticleSystem ScoreCountup2 = null;
	[SerializeField] private ParticleSystem ScoreCountup3 = null;
	[SerializeField] private ParticleSystem KrabbyPattyBonusParticle = null;
	[SerializeField] private UIProgressBar LevelProgressBar = null;
	[SerializeField] private SpriteText LevelStartNumberText = null;
	[SerializeField] private ParticleSystem[] LevelUpParticles = null;
	[SerializeField] private SpriteText[] BonusHeaders = null;
	[SerializeField] private ParticleSystem ConfettiParticle = null;
	[SerializeField] private ParticleSystem KrabbyPattyLevelUpParticle = null;
	[SerializeField] private SpriteText GameplayCurrentLevelText = null;
	[SerializeField] private GameObject[] Waves = null;
	[SerializeField] private GameObject ResultsContainer = null;
	[SerializeField] private GameObject MultiplierScore = null;
	[SerializeField] private UIButton3D ResultsPurchaseKrabbyPattiesButton = null;
	[SerializeField] private ParticleSystem BubblePop = null;
	[SerializeField] private SpriteText CurrentLevelProgressText = null;
	[SerializeField] private Transform CurrentLevelProgressParticle = null;
	[SerializeField] private ParticleSystem TimesUpParticle = null;
	[SerializeField] private SpriteText CurrentLevelBonusText = null;
	[SerializeField] private GameObject[] WavesAnimators = null;
	[SerializeField] private GameObject[] AlphaObjects = null;
	[SerializeField] private UIButton ScoreCheatButton = null;
	[SerializeField] private UIButton TimeCheatButton = null;
	
	/// <summary>
	/// True while the Escape key or an app pause must not open the pause popup. Init sets it,
	/// FinishedDoingGo(true) clears it, and the timer sets it again in the last 0.1 seconds. Once
	/// it is set, Escape can only trigger replay.
	/// </summary>
	private bool finishedGameplay = false;
	/// <summary>
	/// Set only at the very end of ShowResults. Until then Escape on the results screen does
	/// nothing, so the player cannot leave while totals are still counting.
	/// </summary>
	private bool finishedShowingScore = false;
	
	private Vector3 ReplayButtonScale = Vector3.zero;
	/// <summary>
	/// Remembers, per bonus tab index, whether ShowResults has already nudged that tab 0.33 units.
	/// The next round can then move it back instead of stacking offsets, since tabs are never reset
	/// to a stored position.
	/// </summary>
	private bool[] alreadyMoved = null;
	/// <summary>
	/// textScore is the value shown during the count-up, currentScore is the real total, and
	/// lerpScore is where the current count-up began. Update interpolates from lerpScore to
	/// currentScore over scoreAnimationTime.
	/// </summary>
	private int textScore = 0;
	private int currentScore = 0;
	private int lerpScore = 0;
	private bool animateScore = false;
	private float scoreTimer = 0f;
	/// <summary>
	/// Length of the score count-up. Each score call overwrites it, for example 0.075 × combo in
	/// UpdateScore, so a 6-match rolls up over 0.45 seconds.
	/// </summary>
	private float scoreAnimationTime = 1f;
	/// <summary>
	/// Base points per counted bubble. UpdateScore multiplies it by the adjusted combo size, and
	/// the bomb and sauce paths use their own flat values instead.
	/// </summary>
	private int scoreMultiplier = 500;
	private int startingTime = 60;
	private int boostTime = 20;
	private int boostScore = 0;
	private float boostBonus = 0.1f;
	private float levelBonus = 0f;
	private int levelScore = 0;
	/// <summary>
	/// Set in Init to startingTime / 2, which is 30 with the default 60 seconds. It splits the
	/// circular timer into a right half that drains first and a left half that drains second.
	/// </summary>
	private int halfTime = 0;
	private float currentTime = 0f;
	private InputManager inputManager = null;
	private BubbleManager bubbleManager = null;
	/// <summary>
	/// Number of power-player-coloured bubbles needed to arm the power button. Init overwrites it
	/// with the value from ScreenManager.GetPlayerActivation.
	/// </summary>
	private int totalPowerPlayerMatchActivation = 12;
	private int currentPowerPlayerMatchActivation = 0;
	private Vector3 PowerPlayerButtonScale = Vector3.zero;
	/// <summary>
	/// Bubble type index whose matches fill the power bar. Start fixes it at 11, and matches of
	/// other types never advance the bar.
	/// </summary>
	private int powerPlayerIndex = -1;
	/// <summary>
	/// Shared by every button delegate in this class. A press on any button sets buttonPressed, and
	/// the following release or tap on any button starts that button's handler and locks all of
	/// them until the handler clears the lock.
	/// </summary>
	private bool buttonLocked = false;
	private bool buttonPressed = false;
	
	/// <summary>
	/// Patties earned in the current round only. UpdateScore and AddKrabbyPatties add to it, and
	/// ShowResults adds it into totalKrabbyPatties before saving.
	/// </summary>
	private int currentKrabbyPatties = 0;
	private int bonusScore = 0;
	private bool timesUp = false;
	
	/// <summary>
	/// Running patty balance for display and saving. Init loads it from SaveController, and
	/// ShowResults adds round patties, the high-score bonus and the level-up reward before
	/// SetCurrentPatties stores it.
	/// </summary>
	private int totalKrabbyPatties = 0;
	private int krabbyPattyMultiplier = 5;
	private float backgroundBlinkTimer = 0f;
	private bool backgroundBlinkRed = true;
	private bool countDownPoints = false;
	private float resultTimer = 0f;
	/// <summary>
	/// Duration of each results count-up step in seconds. Every entry in resultCountDownList
	/// animates over this same 0.5 seconds.
	/// </summary>
	private float maxResultCountTimer = 0.5f;
	private int currentResultPoints = 0;
	private int currentTotalResultScore = 0;
	private Vector3 pauseButtonScale = Vector3.zero;
	/// <summary>
	/// Patty rewards indexed by highScoreWinningsIndex. A new weekly best uses index 0, worth 50,
	/// and a new all-time best uses index 2, worth 100.
	/// </summary>
	private int[] krabbyPattyHighScoreBonuses = new int[] { 50, 75, 100 };
	/// <summary>
	/// Switches the count-up block in Update from number counting to filling the level progress
	/// bar. ShowResults sets it for the final level entry, and Update clears it when that fill
	/// finishes.
	/// </summary>
	private bool showingLevelScore = false;
	
	/// <summary>
	/// Base shader _Speed of each wave, captured in Start. Pause sets the live speeds to 0 and
	/// resume restores these values, so they must be read before any pause or shake.
	/// </summary>
	private float[] waveSpeeds = null;
	/// <summary>
	/// Set by ShookPhone. While true, Update eases each wave's speed and height back toward its
	/// base over maxWaveTime seconds.
	/// </summary>
	private bool didShakePhone = false;
	private float waveTimer = 0f;
	private float maxWaveTime = 60f;
	
	private Vector3 ResultsPurchaseKrabbyPattiesScale = Vector3.zero;
	
	/// <summary>
	/// False on the first Init and true after every later one. Reset therefore runs only when a
	/// previous round left state and result-screen offsets to undo.
	/// </summary>
	private bool needReset = false;
	private int volcanoSauceScore = 100;
	private int bombScore = 250;
	
	/// <summary>
	/// Index into krabbyPattyHighScoreBonuses for the record beaten this round, or -1 for none.
	/// PlayFireworks and HighScorePopupClosed read it, so it must be set before either runs.
	/// ShowResults sets it back to -1 at the end.
	/// </summary>
	private int highScoreWinningsIndex = -1;
	
	/// <summary>
	/// Set by CompleteLevelUp after the level-up popup closes. While set, Update also animates the
	/// bar from 0 up to the progress carried into the new level.
	/// </summary>
	private bool dinged = false;
	/// <summary>
	/// True while a high-score or level-up popup opened here is showing. ShowResults polls it every
	/// 0.1 seconds and pauses its sequence until a close callback clears it.
	/// </summary>
	private bool popupActive = false;
	
	/// <summary>
	/// One step of the results count-up. In number mode currentTotalResultScore is the starting
	/// total and currentResultPoints the amount to add. In level-bar mode they are the target and
	/// starting bar fractions. currentTotalResultScoreText2 is an optional second label kept in
	/// sync.
	/// </summary>
	private struct ResultCountDown {
		public float currentResultPoints;
		public SpriteText currentScoreSpriteText;
		public SpriteText currentTotalResultScoreText;
		public SpriteText currentTotalResultScoreText2;
		public float currentTotalResultScore;
	}
	
	/// <summary>
	/// Queue of count-up steps consumed in order by currentResultIndex. Each entry must be added
	/// before ScoreTweenFinished reads it at that index, and Init clears the list for the next
	/// round.
	/// </summary>
	private List<ResultCountDown> resultCountDownList = null;
	private int currentResultIndex = 0;
	
	/// <summary>
	/// Gates the countdown clock in Update. FinishedDoingGo(true) and FinishedPause set it, and
	/// pause, Reset and Init clear it.
	/// </summary>
	private bool startGameTimer = false;

	/// <summary>
	/// One-time wiring. It captures the base wave speeds and button scales that later pause, resume
	/// and press effects restore, and it subscribes to the ScreenManager popup-closed events and
	/// button input delegates.
	/// </summary>
	void Start() {
		waveSpeeds = new float[Waves.Length];
		alreadyMoved = new bool[5];
		for(int i = 0; i < 5; i++) {
			alreadyMoved[i] = false;
		}
		for(int i = 0; i < Waves.Length; i++) {
			waveSpeeds[i] = Waves[i].renderer.material.GetFloat("_Speed");
		}
		
		// Bubble type 11 counts toward the power bar in UpdateScore, AddVolcanoSauceScore and
		// AddBombScore.
		powerPlayerIndex = 11;
		
		// These subscriptions are made once and never removed here, so every later level-up or
		// high-score popup close reaches this instance.
		ScreenManager.Instance.LevelupClosed += LevelupPopupClosed;
		ScreenManager.Instance.HighScoreClosed += HighScorePopupClosed;

		inputManager = GetComponent<InputManager>();
		bubbleManager = GetComponent<BubbleManager>();
		
		PowerPlayerButton.AddInputDelegate(PowerPlayerDelegate);
		PowerPlayerButtonScale = PowerPlayerButton.transform.localScale;
		
		resultCountDownList = new List<ResultCountDown>();
		
		ReplayButton.AddInputDelegate(ReplayDelegate);
		HomeButton.AddInputDelegate(HomeDelegate);
		ReplayButtonScale = ReplayButton.transform.localScale;
		
		for(int i = 0; i < BonusHeaders.Length; i++) {
			BonusHeaders[i].Text = SaveController.Instance.GetText("results_score_header");
		}
		
		ResultsPurchaseKrabbyPattiesButton.AddInputDelegate(ResultsPurchaseKrabbyPattiesDelegate);
		ResultsPurchaseKrabbyPattiesScale = ResultsPurchaseKrabbyPattiesButton.transform.localScale;
		
		ScoreCheatButton.AddInputDelegate(ScoreCheatDelegate);
		
		TimeCheatButton.AddInputDelegate(TimeCheatDelegate);
		
		((BoxCollider) PowerPlayerButton.collider).size *= 1.5f;
	}
	
	/// <summary>
	/// Runs when each countdown number finishes fading. It hides the TimesUp text by zeroing its
	/// scale and alpha and strips any TextColorChanger left from a high-score flash. Only the final
	/// "go" tween passes true, which starts the clock, unpauses the game, shows the pause button
	/// and sends a DeltaDNA missionStarted event.
	/// </summary>
	private void FinishedDoingGo(bool start) {
		TimesUp.transform.localScale = Vector3.zero;
		if(TimesUp.GetComponentInChildren<TextColorChanger>() != null) {
			Destroy(TimesUp.GetComponentInChildren<TextColorChanger>());
		}
		TimesUp.GetComponentInChildren<SpriteText>().Color = new Color(1f, 1f, 1f, 0f);
		
		// The mission name is the games-played count plus one, so the first game reports "1". The
		// score sent is the stored all-time high, not this round's score.
		if(start) {
			startGameTimer = true;
			finishedGameplay = false;
			finishedShowingScore = false;
			SaveController.Instance.setGamePaused(false);
			PauseButton.gameObject.SetActive(true);
			
			int wk, mo, allTime;
			SaveController.Instance.GetHighScores(out wk, out mo, out allTime);												
			DeltaDNA.EventBuilder eventParams = new DeltaDNA.EventBuilder()
				.AddParam("missionName", (SaveController.Instance.GetGamesPlayed()+1).ToString())
				.AddParam("isTutorial", false)
				.AddParam("userLevel", SaveController.Instance.GetLevel())
				.AddParam("userScore", allTime)
				.AddParam("userXP", SaveController.Instance.GetCurrentPatties());							
			DeltaDNA.SDK.Instance.TriggerEvent("missionStarted", eventParams);
		}
	}

	/// <summary>
	/// Per-frame work in a fixed order: Escape handling, the HUD score count-up, the round clock,
	/// the results count-up, then wave recovery after a shake.
	/// </summary>
	void Update() {
		// Escape is ignored while any ScreenManager popup is open. During play it pauses. After
		// the round it acts as replay only once finishedShowingScore is true, and before that it
		// does nothing.
		if (!ScreenManager.Instance.PopupActive() && Input.GetKeyDown(KeyCode.Escape)) {
			if(!finishedGameplay) {
				StartCoroutine(HandlePauseClicked());
			}
			else {
				if(finishedShowingScore) {
					StartCoroutine(HandleReplayClicked());
				}
			}
		}
		
		if(animateScore) {
			scoreTimer += Time.deltaTime;
			textScore = (int) Mathf.Lerp(lerpScore, currentScore, scoreTimer / scoreAnimationTime);
			ScoreText.Text = textScore.ToString("#,##0");
			if(scoreTimer >= scoreAnimationTime) {
				animateScore = false;
				scoreTimer = 0f;
				ScoreText.Text = currentScore.ToString("#,##0");
			}
		}
		
		// The clock is clamped at 0 and shown rounded to whole seconds. Time added by AddTime or
		// the time cheat can push it back above any threshold below, so each band re-applies its
		// visuals every frame.
		if(startGameTimer) {
			currentTime -= Time.deltaTime;
			currentTime = Mathf.Max(currentTime, 0f);
			TimerText.Text = currentTime.ToString("#0");
			
			// First half of the dial: the right half turns from 0 to -180 degrees. With halfTime
			// 30 and 45 seconds left, t is (45−30)/30 = 0.5, giving -90. With boost time, for
			// example 80 seconds, t is above 1 and clamps, so the dial stays full until 60.
			if(currentTime > halfTime) {
				TimerRightHalf.gameObject.SetActive(true);
				TimerRightHalfBG.gameObject.SetActive(false);
				TimerRightHalf.localEulerAngles = new Vector3(0f, 0f, Mathf.Lerp(-180f, 0f, (currentTime - halfTime) / halfTime));
			}
			
			// Normal second half: it restores the white dial and background, switches back to the
			// normal music loop and stops the warning sound and flash. This also undoes the red
			// state if added time lifts the clock back above 10.
			if(currentTime <= halfTime && currentTime > 10f) {
				TimerLeftHalf.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f);
				TimerRightHalf.gameObject.SetActive(false);
				TimerRightHalfBG.gameObject.SetActive(true);
				// The left half uses currentTime / halfTime directly. At 20 seconds that is
				// Lerp(-180, 0, 0.667) = -60 degrees.
				TimerLeftHalf.localEulerAngles = new Vector3(0f, 0f, Mathf.Lerp(-180f, 0f, currentTime / halfTime));
				Background.color = new Color(1f, 1f, 1f);
				
				if(!AudioController.IsPlaying("music_" + ScreenManager.Instance.GetEnvironment() + "_loop")) {
					AudioController.StopMusic(1f);
					AudioController.PlayMusic("music_" + ScreenManager.Instance.GetEnvironment() + "_loop");
				}
				
				if(AudioController.IsPlaying("sfx_time_running_out_loop")) {
					AudioController.Stop("sfx_time_running_out_loop", 1f);
				}
				
				if(GameplayConstants.Instance.getFlash()) {
					GameplayConstants.Instance.StopFlash();
				}
			}
			
			// Last 10 seconds: it turns the dial red, pulses the background and switches to the
			// frantic music and warning loop. The IsPlaying checks stop the tracks from restarting
			// every frame.
			if(currentTime <= 10f && currentTime > 0f) {
				TimerLeftHalf.localEulerAngles = new Vector3(0f, 0f, Mathf.Lerp(-180f, 0f, currentTime / halfTime));
				TimerLeftHalf.GetComponent<SpriteRenderer>().color = new Color(1f, 0f, 0f);
				backgroundBlinkTimer += Time.deltaTime;
				// Each 0.5-second leg fades green and blue together between 1 and 0.5, so the
				// background swings between white and pink. backgroundBlinkRed flips the direction
				// at the end of each leg.
				float bgHue = backgroundBlinkRed ? Mathf.Lerp(1f, 0.5f, backgroundBlinkTimer / 0.5f) : Mathf.Lerp(0.5f, 1f, backgroundBlinkTimer / 0.5f);
				Background.color = new Color(1f, bgHue, bgHue);
				if(backgroundBlinkTimer >= 0.5f) {
					backgroundBlinkTimer = 0f;
					backgroundBlinkRed = !backgroundBlinkRed;
				}
				
				if(!AudioController.IsPlaying("music_" + ScreenManager.Instance.GetEnvironment() + "_frantic_loop")) {
					AudioController.StopMusic(1f);
					AudioController.PlayMusic("music_" + ScreenManager.Instance.GetEnvironment() + "_frantic_loop");
				}
				
				if(!AudioController.IsPlaying("sfx_time_running_out_loop")) {
					AudioController.Play("sfx_time_running_out_loop");
				}
			}
	
			// StartFlash is called every frame in the last 5 seconds, and finishedGameplay is
			// cleared again so added time keeps pause available.
			if(currentTime <= 5f && currentTime > 0f) {
				GameplayConstants.Instance.StartFlash(); 
				PauseButton.gameObject.SetActive(true);
				finishedGameplay = false;
			}
			
			// The 0.1-second window hides pause and blocks Escape and app-pause from opening the
			// pause popup right as the round ends.
			if(currentTime <= 0.1f && currentTime > 0f) {
				PauseButton.gameObject.SetActive(false);
				finishedGameplay = true;
			}
			
			// The timesUp guard makes this block run once per round. It stops input, the flash and
			// the music, zeroes the clock and starts ShowResults. Reset clears the guard for the
			// next round.
			if(currentTime <= 0f && !timesUp) {
				bubbleManager.UnselectedBubble(false);
				GameplayConstants.Instance.StopFlash();
				AudioController.Stop("sfx_time_running_out_loop", 1f);
				AudioController.StopMusic(1f);
				AudioController.Play("music_" + ScreenManager.Instance.GetEnvironment() + "_stinger_loop");
				Background.color = new Color(1f, 1f, 1f);
				timesUp = true;
				TimerLeftHalf.gameObject.SetActive(false);
				currentTime = 0f;
				inputManager.SetActiveGamePlayControls(false);
				StartCoroutine(ShowResults());
			}
		}
		
		// Results count-up, driven by the entry at currentResultIndex. ScoreTweenFinished or the
		// level-up and fireworks paths set countDownPoints, and each finished step clears it and
		// advances the index.
		if(countDownPoints) {
			resultTimer += Time.deltaTime;
			if(!showingLevelScore) {
				// Over 0.5 seconds the tab's points fall from P to 0 while the total rises from T
				// to T+P. With T 12000 and P 1200 at t 0.25 seconds, the total shows 12600.
				currentResultPoints = (int) Mathf.Lerp(resultCountDownList[currentResultIndex].currentResultPoints, 0f, resultTimer / maxResultCountTimer);
				currentResultPoints = Mathf.Max(currentResultPoints, 0);
				currentTotalResultScore = (int) Mathf.Lerp(resultCountDownList[currentResultIndex].currentTotalResultScore, resultCountDownList[currentResultIndex].currentTotalResultScore + resultCountDownList[currentResultIndex].currentResultPoints, resultTimer / maxResultCountTimer);
				resultCountDownList[currentResultIndex].currentTotalResultScoreText.Text = currentTotalResultScore.ToString("#,##0");
				
				if(resultCountDownList[currentResultIndex].currentTotalResultScoreText2 != null) {			
					resultCountDownList[currentResultIndex].currentTotalResultScoreText2.Text = currentTotalResultScore.ToString("#,##0");
				}
				
				// At the end the exact total T+P is written, since the int cast during the lerp
				// can stop one short.
				if(resultTimer >= maxResultCountTimer) {
					resultCountDownList[currentResultIndex].currentTotalResultScoreText.Text = (resultCountDownList[currentResultIndex].currentTotalResultScore + resultCountDownList[currentResultIndex].currentResultPoints).ToString("#,##0");
					if(resultCountDownList[currentResultIndex].currentTotalResultScoreText2 != null) {
						resultCountDownList[currentResultIndex].currentTotalResultScoreText2.Text = (resultCountDownList[currentResultIndex].currentTotalResultScore + resultCountDownList[currentResultIndex].currentResultPoints).ToString("#,##0");
					}
					countDownPoints = false;					
					// After a level-up the step just finished is the level-up patty reward. The
					// bar is then set to the leftover progress of the entry before it, which is
					// the level-bar entry.
					if(dinged) {
						dinged = false;
						// The part of the level-bar target above 1, scaled by two SaveController
						// increment factors, gives the bar fill carried into the new level.
						float progressValue = ((resultCountDownList[currentResultIndex-1].currentTotalResultScore - 1f) * SaveController.Instance.GetEXPIncrement(-1, true)) * SaveController.Instance.GetEXPIncrement(0, false);
						
						LevelProgressBar.Value = progressValue;
						// Capped at 0.99 so a carried-over value of exactly 1 does not show as a
						// full bar or retrigger the level-up check.
						if(LevelProgressBar.Value == 1f) {
							LevelProgressBar.Value = 0.99f;
						}
												
						// The progress marker slides between two fixed local x positions. Bar
						// value 0 puts it at 1.660055 and 1 puts it at -1.773010.
						CurrentLevelProgressParticle.localPosition = new Vector3(Mathf.Lerp(1.660055f, -1.773010f, LevelProgressBar.Value), CurrentLevelProgressParticle.localPosition.y, CurrentLevelProgressParticle.localPosition.z);
						resultCountDownList[currentResultIndex-1].currentTotalResultScoreText.Text = (LevelProgressBar.Value * 100).ToString("##0") + "%";	
					}			
					
					CurrentLevelProgressParticle.particleSystem.Stop();
					resultTimer = 0f;
					// Advancing the index means the next ScoreTweenFinished or PlayFireworks call
					// reads the following entry. It also stops the count-up particles and sounds,
					// which every number step shares.
					currentResultIndex++;
					ScoreCountup.Stop();
					ScoreCountup2.Stop();
					ScoreCountup3.Stop();
					AudioController.Stop("sfx_krabby_patty_countup");
					AudioController.Stop("sfx_score_countup");
				}
			}
			else {
				// Level-bar mode: the bar fills from the starting fraction (currentResultPoints)
				// to the target fraction (currentTotalResultScore). From 0.4 toward 0.9, at t 0.25
				// seconds the bar shows 0.65 and "65%".
				CurrentLevelProgressParticle.particleSystem.Play();
				LevelProgressBar.Value = Mathf.Lerp(resultCountDownList[currentResultIndex].currentResultPoints, resultCountDownList[currentResultIndex].currentTotalResultScore, resultTimer / maxResultCountTimer);
				CurrentLevelProgressParticle.localPosition = new Vector3(Mathf.Lerp(1.660055f, -1.773010f, LevelProgressBar.Value), CurrentLevelProgressParticle.localPosition.y, CurrentLevelProgressParticle.localPosition.z);
				resultCountDownList[currentResultIndex].currentTotalResultScoreText.Text = (LevelProgressBar.Value * 100).ToString("##0") + "%";	
				if(resultTimer >= maxResultCountTimer) {
					LevelProgressBar.Value = resultCountDownList[currentResultIndex].currentTotalResultScore;
					CurrentLevelProgressParticle.localPosition = new Vector3(Mathf.Lerp(1.660055f, -1.773010f, LevelProgressBar.Value), CurrentLevelProgressParticle.localPosition.y, CurrentLevelProgressParticle.localPosition.z);
					
					// Only an exact final value of 1 opens the level-up popup. It queues a patty
					// step for the level reward, which waits until LevelupPopupClosed starts
					// CompleteLevelUp.
					if(LevelProgressBar.Value == 1f) {
						ScreenManager.Instance.ShowPopup("LevelUp");
						popupActive = true;
						
						// Starting from the current totalKrabbyPatties keeps this step consistent
						// with the patty label, which earlier steps have already counted up.
						ResultCountDown rcd = new ResultCountDown();
						rcd.currentTotalResultScoreText = KrabbyPattyResultTotal.transform.GetChild(1).GetChild(0).GetComponent<SpriteText>();
						rcd.currentTotalResultScoreText2 = KrabbyPattyResultTotal.transform.GetChild(1).GetChild(1).GetComponent<SpriteText>();
						rcd.currentTotalResultScore = totalKrabbyPatties;
						rcd.currentResultPoints = SaveController.Instance.GetLevelKrabbyPatties();
						resultCountDownList.Add(rcd);
					}
					else {
						CurrentLevelProgressParticle.particleSystem.Stop();
					}
					
					showingLevelScore = false;
					countDownPoints = false;
					currentResultIndex++;
					resultTimer = 0f;
				}
			}
			// Runs each frame while dinged is set. It animates the bar from 0 up to the
			// carried-over fraction in step with the patty reward count-up.
			if(dinged) {
				float progressValue = ((resultCountDownList[currentResultIndex-1].currentTotalResultScore - 1f) * SaveController.Instance.GetEXPIncrement(-1, true)) * SaveController.Instance.GetEXPIncrement(0, false);
				
				LevelProgressBar.Value = Mathf.Lerp(0f, progressValue, resultTimer / maxResultCountTimer);
				if(LevelProgressBar.Value == 1f) {
					LevelProgressBar.Value = 0.99f;
				}
				
				CurrentLevelProgressParticle.localPosition = new Vector3(Mathf.Lerp(1.660055f, -1.773010f, LevelProgressBar.Value), CurrentLevelProgressParticle.localPosition.y, CurrentLevelProgressParticle.localPosition.z);
				resultCountDownList[currentResultIndex-1].currentTotalResultScoreText.Text = (LevelProgressBar.Value * 100).ToString("##0") + "%";	
			}	
		}
		
		// Shake recovery. Each frame lerps from the current value toward the base with the growing
		// t = waveTimer/60, so most of the easing happens early and the values reach the base
		// exactly at 60 seconds.
		if(didShakePhone) {
			waveTimer += Time.deltaTime;
			for(int i = 0; i < Waves.Length; i++) {
				// The base wave y scale is 0.27, and ShookPhone raises it to 1.
				Waves[i].renderer.material.SetFloat("_Speed", Mathf.Lerp(Waves[i].renderer.material.GetFloat("_Speed"), waveSpeeds[i], waveTimer / maxWaveTime));
				Waves[i].transform.localScale = new Vector3(Waves[i].transform.localScale.x, Mathf.Lerp(Waves[i].transform.localScale.y, 0.27f, waveTimer / maxWaveTime), Waves[i].transform.localScale.z);
			}
			
			if(waveTimer / maxWaveTime >= 1f) {
				didShakePhone = false;
			}
		}
	}
	
	/// <summary>
	/// Started when the level-up popup closes. It resumes the count-up, which by now points at the
	/// level-reward patty entry, and sets dinged so the bar refills. It shows the new level number
	/// and, after 0.75 seconds, pulses the level badge.
	/// </summary>
	private IEnumerator CompleteLevelUp() {
		countDownPoints = true;
		dinged = true;
		AudioController.Play("sfx_krabby_patty_countup");
		
		// The level-up sound is played once per particle system inside the loop.
		for(int i = 0; i < LevelUpParticles.Length; i++) {
			AudioController.Play("sfx_level_up");
			LevelUpParticles[i].Play();
		}
		
		LevelStartNumberText.Text = SaveController.Instance.GetLevel().ToString();
		LevelProgressBar.Value = 0f;
		yield return new WaitForSeconds(0.75f);
		
		CurrentLevelProgressParticle.localPosition = new Vector3(Mathf.Lerp(1.660055f, -1.773010f, LevelProgressBar.Value), CurrentLevelProgressParticle.localPosition.y, CurrentLevelProgressParticle.localPosition.z);
		// The negative x scale in this tween, also used for the power button and tabs, matches how
		// these sprites are set up to face. A positive scale would mirror them.
		LevelStartNumberText.transform.parent.DOScale(new Vector3(-1.1f, 1.1f, 1.1f), 0.25f).SetLoops(2, LoopType.Yoyo).SetDelay(0.25f);
	}
	
	/// <summary>
	/// Callback for ScreenManager.LevelupClosed. It clears popupActive so a waiting ShowResults can
	/// continue, and it floats the level reward above the progress bar. The floating label fades
	/// its text and child sprite and is destroyed after 1.5 seconds.
	/// </summary>
	public void LevelupPopupClosed() {
		popupActive = false;
		StartCoroutine(CompleteLevelUp());
		KrabbyPattyLevelUpParticle.Play();
		
		// The same MultiplierScore prefab serves all floating numbers. The -4 z offset draws it in
		// front of the results panel.
		GameObject multiplierScore = (GameObject) Instantiate(MultiplierScore);
		multiplierScore.transform.position = LevelProgressBar.transform.position + new Vector3(0f, 0f, -4f);
		
		multiplierScore.GetComponent<SpriteText>().Text = SaveController.Instance.GetLevelKrabbyPatties().ToString("#,##0");
		multiplierScore.transform.DOMove(multiplierScore.transform.position + new Vector3(0f, 0.5f, 0f), 1f);
		multiplierScore.transform.DOScale(new Vector3(0.75f, 0.75f, 0.75f), 0.25f);
		SpriteText st = multiplierScore.GetComponent<SpriteText>();
		SpriteRenderer sr = multiplierScore.transform.GetChild(0).GetComponent<SpriteRenderer>();
		DOTween.To(()=> st.Color, x=> st.Color = x, new Color(1f, 1f, 1f, 0f), 0.5f).SetDelay(0.25f);
		DOTween.To(()=> sr.color, x=> sr.color = x, new Color(1f, 1f, 1f, 0f), 0.5f).SetDelay(0.25f);
		
		Destroy(multiplierScore, 1.5f);
	}
	
	/// <summary>
	/// Callback for ScreenManager.HighScoreClosed. It releases the ShowResults wait and floats the
	/// high-score patty bonus. highScoreWinningsIndex must still be set, and ShowResults resets it
	/// to -1 only after its own sequence ends.
	/// </summary>
	public void HighScorePopupClosed() {
		popupActive = false;
		
		GameObject multiplierScore = (GameObject) Instantiate(MultiplierScore);
		multiplierScore.transform.position = LevelProgressBar.transform.position + new Vector3(0f, 0f, -4f);
		
		multiplierScore.GetComponent<SpriteText>().Text = krabbyPattyHighScoreBonuses[highScoreWinningsIndex].ToString("#,##0");
		multiplierScore.transform.DOMove(multiplierScore.transform.position + new Vector3(0f, 0.5f, 0f), 1f);
		multiplierScore.transform.DOScale(new Vector3(0.75f, 0.75f, 0.75f), 0.25f);
		SpriteText st = multiplierScore.GetComponent<SpriteText>();
		SpriteRenderer sr = multiplierScore.transform.GetChild(0).GetComponent<SpriteRenderer>();
		DOTween.To(()=> st.Color, x=> st.Color = x, new Color(1f, 1f, 1f, 0f), 0.5f).SetDelay(0.25f);
		DOTween.To(()=> sr.color, x=> sr.color = x, new Color(1f, 1f, 1f, 0f), 0.5f).SetDelay(0.25f);
		
		Destroy(multiplierScore, 1.5f);
	}
	
	/// <summary>
	/// Scores a match of combo bubbles. It shows praise for big combos, advances the power bar for
	/// the power type, floats the multiplier bonus and patty reward, then starts the HUD count-up.
	/// Example: combo 5, enlarged 1, multiplier 2 gives base 500 × ((5−2) + 3) = 3000, and 6000 is
	/// added.
	/// </summary>
	public void UpdateScore(int combo, int type, int multiplier = 1, bool krabbyPatty = false, int enlarged = 0, Vector3 multiplierPos = default(Vector3), Vector3 krabbyPattyPos = default(Vector3)) {
		// Praise tiers: combos 5–6 get the first feedback text, 7–8 the second, and 9 or more the
		// third. Combos of 4 or fewer show nothing.
		if(combo > 4) {
			GameObject scoreFeedback = (GameObject) Instantiate(ScoreFeedback);
			scoreFeedback.transform.position += new Vector3(0f, 0f, -1f);
			SpriteText ScoreFeedbackText = scoreFeedback.transform.GetChild(0).GetComponent<SpriteText>();
			ScoreFeedbackText.Color = new Color(1f, 1f, 1f, 0f);
			GameObject description = null;
			switch (combo) {
				case 5:
				case 6:
					description = (GameObject) Instantiate(NiceParticle);
					ScoreFeedbackText.Text = SaveController.Instance.GetText("gameplay_feedback_1");
					AudioController.Play("sfx_nice_match");
					break;
				case 7:
				case 8:
					description = (GameObject) Instantiate(WowParticle);
					ScoreFeedbackText.Text = SaveController.Instance.GetText("gameplay_feedback_2");
					AudioController.Play("sfx_wow_match");
					break;
				default:
					description = (GameObject) Instantiate(InsaneParticle);
					ScoreFeedbackText.Text = SaveController.Instance.GetText("gameplay_feedback_3");
					AudioController.Play("sfx_incredible_match");
					break;
			}
			description.transform.position = scoreFeedback.transform.position + new Vector3(0f, 0f, 1f);
			Destroy(description, 2f);
			
			scoreFeedback.gameObject.SetActive(true);
			// The feedback grows and fades in over 1 second, then FadeText fades it out over 0.5
			// seconds. The object is destroyed at 2 seconds, after both tweens.
			scoreFeedback.transform.DOScale(new Vector3(1f, 1f, 1f), 1f).OnComplete(()=>FadeText(ScoreFeedbackText));
			DOTween.To(()=> ScoreFeedbackText.Color, x=> ScoreFeedbackText.Color = x, new Color(1f, 1f, 1f, 0.85f), 1f);
			
			Destroy(scoreFeedback, 2f);
		}
		
		// Every bubble of the power type counts. With a total of 12 and a count of 3, barFill is
		// 9/12 = 0.75 and the texture offset tweens to 0.375. A full count gives offset 0, and
		// Mathf.Max stops overshoot from going negative.
		if(type == powerPlayerIndex) {
			currentPowerPlayerMatchActivation += combo;
			
			float barFill = (float) (totalPowerPlayerMatchActivation - currentPowerPlayerMatchActivation) / (float) totalPowerPlayerMatchActivation;
			barFill = Mathf.Max(barFill, 0f);
			
			DOTween.To(()=> PowerPlayerCircleBar.mainTextureOffset, x=> PowerPlayerCircleBar.mainTextureOffset = x, new Vector2(barFill/2f, 0f), 0.5f);
			// The controlIsEnabled check arms the button once. Without it each extra match would
			// stack another looping scale tween and replay the ready sound.
			if(currentPowerPlayerMatchActivation >= totalPowerPlayerMatchActivation && !PowerPlayerButton.controlIsEnabled) {
				PowerPlayerButton.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 1f);
				PowerPlayerButton.transform.DOScale(new Vector3(-1.2f, 1.2f, 1.2f), 0.5f).SetLoops(-1, LoopType.Yoyo);
				AudioController.Play("sfx_power_player_ready");
				PowerPlayerReadyParticle.Play();
				PowerPlayerButton.controlIsEnabled = true;
			}
		}
		
		// The floating number is only the extra points from the multiplier: 500 × ((combo−2) +
		// enlarged × 3) × (multiplier−1). Combo 5, enlarged 0, multiplier 3 shows 3000.
		if(multiplier > 1) {
			GameObject multiplierScore = (GameObject) Instantiate(MultiplierScore);
			multiplierScore.transform.position = multiplierPos + new Vector3(0f, 0f, -1f);
			// The x position is clamped to ±(MULTIPLIER_TEXT_MAX_X − screen offset) so the label
			// stays on screen near the edges.
			if(multiplierScore.transform.position.x > GameplayConstants.MULTIPLIER_TEXT_MAX_X - SaveController.Instance.GetScreenOffset()) {
				multiplierScore.transform.position = new Vector3(GameplayConstants.MULTIPLIER_TEXT_MAX_X - SaveController.Instance.GetScreenOffset(), multiplierScore.transform.position.y, multiplierScore.transform.position.z);
			}
			else if(multiplierScore.transform.position.x < -GameplayConstants.MULTIPLIER_TEXT_MAX_X + SaveController.Instance.GetScreenOffset()) {
				multiplierScore.transform.position = new Vector3(-GameplayConstants.MULTIPLIER_TEXT_MAX_X + SaveController.Instance.GetScreenOffset(), multiplierScore.transform.position.y, multiplierScore.transform.position.z);
			}
			
			SpriteText st = multiplierScore.GetComponent<SpriteText>();
			
			int score = scoreMultiplier * ((combo-2) + (enlarged * 3)) * (multiplier-1);
			st.Text = score.ToString("#,##0");
			
			multiplierScore.transform.DOMove(multiplierScore.transform.position + new Vector3(0f, 0.5f, 0f), 1f);
			multiplierScore.transform.DOScale(Vector3.one, 0.25f);
			st = multiplierScore.GetComponent<SpriteText>();
			DOTween.To(()=> st.Color, x=> st.Color = x, new Color(1f, 1f, 1f, 0f), 0.5f).SetDelay(0.25f);
			
			Destroy(multiplierScore, 1.5f);
		}
		
		if(krabbyPatty) {
			// Patty rewards rise with combo size: 5 for 3 or fewer, then 10, 15, 19, 22 for 4–7,
			// and 2 more per bubble after 7. Combo 9 gives 26.
			int score = 5;
			if(combo == 4) { score = 10; } 
			if(combo == 5) { score = 15; } 
			if(combo == 6) { score = 19; }
			if(combo == 7) { score = 22; }
			if(combo > 7) { score = 22 + ((combo-7) * 2); }
			currentKrabbyPatties += score;
			
			GameObject krabbyPattyScore = (GameObject) Instantiate(MultiplierScore);
			krabbyPattyScore.transform.position = krabbyPattyPos + new Vector3(0f, 0f, -1f);
			if(krabbyPattyScore.transform.position.x > GameplayConstants.MULTIPLIER_TEXT_MAX_X - SaveController.Instance.GetScreenOffset()) {
				krabbyPattyScore.transform.position = new Vector3(GameplayConstants.MULTIPLIER_TEXT_MAX_X - SaveController.Instance.GetScreenOffset(), krabbyPattyScore.transform.position.y, krabbyPattyScore.transform.position.z);
			}
			else if(krabbyPattyScore.transform.position.x < -GameplayConstants.MULTIPLIER_TEXT_MAX_X + SaveController.Instance.GetScreenOffset()) {
				krabbyPattyScore.transform.position = new Vector3(-GameplayConstants.MULTIPLIER_TEXT_MAX_X + SaveController.Instance.GetScreenOffset(), krabbyPattyScore.transform.position.y, krabbyPattyScore.transform.position.z);
			}
			
			krabbyPattyScore.GetComponent<SpriteText>().Text = score.ToString("#,##0");
			krabbyPattyScore.transform.DOMove(krabbyPattyScore.transform.position + new Vector3(0f, 0.5f, 0f), 1f);
			krabbyPattyScore.transform.DOScale(Vector3.one, 0.25f);
			SpriteText st = krabbyPattyScore.GetComponent<SpriteText>();
			DOTween.To(()=> st.Color, x=> st.Color = x, new Color(1f, 1f, 1f, 0f), 0.5f).SetDelay(0.25f);
			
			Destroy(krabbyPattyScore, 1.5f);			
		}
		
		// Combos above 2 score (combo − 2) units plus 3 per enlarged bubble. Combos of 2 or fewer
		// score combo units and ignore enlarged, so combo 2 gives 1000 while combo 3 gives only
		// 500.
		int finalScore = 0;
		if(combo > 2) {
			finalScore = scoreMultiplier * ((combo-2) + (enlarged * 3));
		}
		else {
			finalScore = scoreMultiplier * combo;
		}
		currentScore += finalScore * multiplier;
		// Restarting from the displayed value rather than the old total keeps the count-up
		// continuous when scores arrive mid-animation.
		lerpScore = textScore;
		scoreAnimationTime = 0.075f * combo;
		scoreTimer = 0f;
		animateScore = true;
	}
	
	private void FadeText(SpriteText ScoreFeedbackText) {
		DOTween.To(()=> ScoreFeedbackText.Color, x=> ScoreFeedbackText.Color = x, new Color(1f, 1f, 1f, 0f), 0.5f);
	}
	
	/// <summary>
	/// Press shrinks the button to 80% and arms it, and release or tap fires only if a press came
	/// first. The scale is restored on release in either case. A press slid off and released
	/// elsewhere still counts, because buttonPressed is shared.
	/// </summary>
	private void PowerPlayerDelegate(ref POINTER_INFO ptr) {
		if(!buttonLocked) {
			switch(ptr.evt) {
				case POINTER_INFO.INPUT_EVENT.PRESS:
					PowerPlayerButton.transform.localScale = PowerPlayerButtonScale * 0.8f;
					AudioController.Play("sfx_general_button");
					buttonPressed = true;
					break;
				case POINTER_INFO.INPUT_EVENT.RELEASE:
				case POINTER_INFO.INPUT_EVENT.TAP:
					if(buttonPressed) {
						buttonPressed = false;
						buttonLocked = true;
						StartCoroutine(HandlePowerPlayerClicked());
					}
					PowerPlayerButton.transform.localScale = PowerPlayerButtonScale;
					break;
			}
		}
	}
	
	/// <summary>
	/// The lock is released at the start, because this handler yields only one short frame. The
	/// handler disarms the button, zeroes the count, resets the bar offset to 0.51 (just past the
	/// 0.5 of an empty bar) and tells BubbleManager which player's power to apply.
	/// </summary>
	private IEnumerator HandlePowerPlayerClicked() {
		buttonLocked = false;
		AudioController.Play("sfx_activate_power_player");
						
		// The short yield moves the rest of the handler to a later frame, after the input callback
		// that started it has returned.
		yield return new WaitForSeconds(0.001f);				
		
		PowerPlayerButton.transform.DOKill();
		ConfettiParticle.Play();
		
		PowerPlayerButton.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0.75f);
		PowerPlayerButton.transform.localScale = PowerPlayerButtonScale;
		PowerPlayerButton.controlIsEnabled = false;
		currentPowerPlayerMatchActivation = 0;
		PowerPlayerCircleBar.mainTextureOffset = new Vector2(0.51f, 0f);
		bubbleManager.PowerPlayerActivated(ScreenManager.Instance.GetPlayer());
		if(ScreenManager.Instance.GetPlayer() == "Plankton") {
			GameObject plankton = (GameObject) Instantiate(PlanktonParticle);
			plankton.transform.position = PowerPlayerButton.transform.position;
			Destroy(plankton, 2f);
		}
		PowerPlayerReadyParticle.Stop();
	}
	
	/// <summary>
	/// Same press-and-release pattern as the power button. The replay itself happens in
	/// HandleReplayClicked after a short yield.
	/// </summary>
	private void ReplayDelegate(ref POINTER_INFO ptr) {
		if(!buttonLocked) {
			switch(ptr.evt) {
				case POINTER_INFO.INPUT_EVENT.PRESS:
					ReplayButton.transform.localScale = ReplayButtonScale * 0.8f;
					AudioController.Play("sfx_general_button");
					buttonPressed = true;
					break;
				case POINTER_INFO.INPUT_EVENT.RELEASE:
				case POINTER_INFO.INPUT_EVENT.TAP:
					if(buttonPressed) {
						buttonPressed = false;
						buttonLocked = true;
						StartCoroutine(HandleReplayClicked());
					}
					ReplayButton.transform.localScale = ReplayButtonScale;
					break;
			}
		}
	}
	
	/// <summary>
	/// Plays the results stinger and goes to the Powerup screen. Update also starts this coroutine
	/// when Escape is pressed after the results finish.
	/// </summary>
	private IEnumerator HandleReplayClicked() {
		yield return new WaitForSeconds(0.001f);
		AudioController.PlayMusic("music_results_stinger");
		buttonLocked = false;
		ScreenManager.Instance.GoToScreen("Powerup");
	}
	
	/// <summary>
	/// Home button: the same pattern, going to the Player screen through HandleHomeClicked. It
	/// scales with ReplayButtonScale.
	/// </summary>
	private void HomeDelegate(ref POINTER_INFO ptr) {
		if(!buttonLocked) {
			switch(ptr.evt) {
				case POINTER_INFO.INPUT_EVENT.PRESS:
					HomeButton.transform.localScale = ReplayButtonScale * 0.8f;
					AudioController.Play("sfx_general_button");
					buttonPressed = true;
					break;
				case POINTER_INFO.INPUT_EVENT.RELEASE:
				case POINTER_INFO.INPUT_EVENT.TAP:
					if(buttonPressed) {
						buttonPressed = false;
						buttonLocked = true;
						StartCoroutine(HandleHomeClicked());
					}
					HomeButton.transform.localScale = ReplayButtonScale;
					break;
			}
		}
	}
	
	private IEnumerator HandleHomeClicked() {
		yield return new WaitForSeconds(0.001f);
		buttonLocked = false;
		ScreenManager.Instance.GoToScreen("Player");
	}
	
	/// <summary>
	/// Changes the clock immediately, so a negative value can hit zero and end the round before the
	/// trail particle arrives. The particle only shows the change, flying from pos to the dial in
	/// 0.5 seconds.
	/// </summary>
	public void AddTime(int time, Vector3 pos) {
		GameObject particle = null;
		if(time > 0) {
			particle = (GameObject) Instantiate(GoodClockTrailParticle, pos, Quaternion.identity);
		}
		else {
			particle = (GameObject) Instantiate(BadClockTrailParticle, pos, Quaternion.identity);
		}
		currentTime += time;
		// The trail ends 0.5 units in front of pos in z. The arrival callback gets the original
		// amount so it picks the good or bad burst.
		particle.transform.DOMove(new Vector3(TimerRightHalf.position.x, TimerRightHalf.position.y, pos.z - 0.5f), 0.5f).OnComplete(()=>FinishedTimeParticleMove(time));
		Destroy(particle, 2f);
	}
	
	/// <summary>
	/// Plays the arrival burst at the dial, but only while time remains. A round that already ended
	/// shows no burst.
	/// </summary>
	private void FinishedTimeParticleMove(int time) {
		if(currentTime > 0f) {
			GameObject clockParticle = null;
			if(time > 0) {
				clockParticle = (GameObject) Instantiate(GoodClockParticle, TimerRightHalf.position + new Vector3(0f, 0f, -0.5f), Quaternion.identity);
			}
			else {
				clockParticle = (GameObject) Instantiate(BadClockParticle, TimerRightHalf.position + new Vector3(0f, 0f, -0.5f), Quaternion.identity);
			}
			Destroy(clockParticle, 2f);
			
			if(currentTime <= 0f) {
				currentTime = 0f;
				inputManager.SetActiveGamePlayControls(false);
			}
		}
	}
	
	public void AddKrabbyPatties(int patties) {
		currentKrabbyPatties += patties;
	}
	
	/// <summary>
	/// End-of-round sequence. It animates the HUD away and clears the board, then counts up the
	/// level bonus, the boost bonus and patties tab by tab. It checks and saves the weekly, monthly
	/// and all-time bests, fills the level bar, saves patties and EXP, and finally reveals the next
	/// and menu buttons. Each pause lets the previous tween or count-up finish first.
	/// </summary>
	private IEnumerator ShowResults() {
		LevelLanguageText.Text = SaveController.Instance.GetText("results_score_header");
		BoostLanguageText.Text = SaveController.Instance.GetText("results_score_header");
		PauseButton.gameObject.SetActive(false);
		AudioController.PlayMusic("music_results_loop");
		int weekly = 0;
		int monthly = 0;
		int allTime = 0;
		
		// The high scores are read before any are updated, so the comparisons below use the
		// pre-round records.
		SaveController.Instance.GetHighScores(out weekly, out monthly, out allTime);
		PowerPlayerReadyParticle.Stop();
		
		TimesUp.GetComponentInChildren<SpriteText>().Text = SaveController.Instance.GetText("gameplay_end");
		TimesUp.transform.DOScale(new Vector3(1f, 1f, 1f), 1f);
		DOTween.To(()=> TimesUp.GetComponentInChildren<SpriteText>().Color, x=> TimesUp.GetComponentInChildren<SpriteText>().Color = x, new Color(0.169f, 0.525f, 0.855f, 1f), 1f);
		
		yield return new WaitForSeconds(0.5f);
		
		TimesUpParticle.Play();
		
		yield return new WaitForSeconds(0.5f);
		
		DOTween.To(()=> TimesUp.GetComponentInChildren<SpriteText>().Color, x=> TimesUp.GetComponentInChildren<SpriteText>().Color = x, new Color(1f, 1f, 1f, 0f), 0.5f);
		DOTween.To(()=> TimesUp.transform.GetChild(3).GetComponent<SpriteRenderer>().color, x=> TimesUp.transform.GetChild(3).GetComponent<SpriteRenderer>().color = x, new Color(1f, 1f, 1f, 0f), 0.5f);
		
		// The timer and power button move up 2 units and the score moves down and grows. Reset
		// applies exactly the opposite offsets, so the two must stay in step.
		TimerRightHalf.parent.DOMove(TimerRightHalf.parent.position + new Vector3(0f, 2f, 0f), 0.5f);
		
		PowerPlayerButton.transform.parent.DOMove(PowerPlayerButton.transform.parent.position + new Vector3(0f, 2f, 0f), 0.5f);
		
		ScoreText.transform.parent.DOMove(ScoreText.transform.parent.position + new Vector3(0f, -0.6463127f, 0f), 0.5f);
		ScoreText.transform.parent.DOScale(ScoreText.transform.parent.localScale + new Vector3(0.6f, 0.6f, 0f), 0.5f);
		
		// Matched bubbles and untyped tagged objects are destroyed at once. Unmatched bubbles lose
		// their collider and physics and slide 10 units right before their Bubble component is
		// removed after 1 second.
		bubbleManager.GameOver();
		GameObject[] bubbles = GameObject.FindGameObjectsWithTag("Bubble");
		foreach(GameObject go in bubbles) {
			Bubble b = null;
			b = go.GetComponent<Bubble>();
			if(b != null) {
				if(!b.GetMatched()) {
					b.collider2D.enabled = false;
					Destroy(b.rigidbody2D);
					if(b is NastyPattyBubble || b is JellyfishBubble) {
						Destroy(b.transform.GetChild(1).GetChild(0).gameObject);
					}
					b.transform.DOMove(b.transform.position + new Vector3(10f, 0f, 0f), 0.5f);
					b.UnselectedBubble();
					Destroy(b, 1f);
				}
				else {
					Destroy(go);
				}
			}
			else {
				Destroy(go);
			}
		}
		
		// Objects tagged Danger are removed outright at round end.
		GameObject[] volcanos = GameObject.FindGameObjectsWithTag("Danger");
		foreach(GameObject go in volcanos) {
			Destroy(go);
		}
		
		ResultCountDown rcd = new ResultCountDown();
		
		yield return new WaitForSeconds(0.5f);
		
		TimesUp.transform.GetChild(3).gameObject.SetActive(false);
		TimesUp.transform.localScale = Vector3.zero;
		
		// TimesUp is forced to zero scale again across several frames. This holds it hidden even
		// if an earlier scale tween on it is still running.
		yield return new WaitForSeconds(0.0001f);
		
		TimesUp.transform.localScale = Vector3.zero;
		TimesUp.GetComponentInChildren<SpriteText>().Color = new Color(1f, 1f, 1f, 0f);
		
		AudioController.Play("sfx_results_swoosh");
		KrabbyPattyResultTotal.SetActive(true);
		KrabbyPattyResultTotal.transform.DOMove(KrabbyPattyResultTotal.transform.position + new Vector3(0f, -1.171201f, 0f), 0.5f).SetEase(Ease.OutQuad);
		
		TimesUp.transform.localScale = Vector3.zero;
		
		yield return new WaitForSeconds(0.5f);
		
		TimesUp.transform.localScale = Vector3.zero;
		
		// The level tab is prepared first so the bar shows the stored EXP before this round's
		// score is applied. A stored value of exactly 1 is shown as 99%.
		Transform tab = Results.transform.FindChild("Bonus3_Tab");
		tab.GetChild(3).GetComponent<ParticleSystem>().Stop();

		LevelProgressBar.Value = SaveController.Instance.GetCurrentEXP() * SaveController.Instance.GetEXPIncrement(0, false);
		CurrentLevelProgressText.Text = (LevelProgressBar.Value * 100).ToString("##0") + "%";
		if(LevelProgressBar.Value == 1f) {
			CurrentLevelProgressText.Text = "99%";
		}
		LevelStartNumberText.Text = SaveController.Instance.GetLevel().ToString();
		
		AudioController.Play("sfx_results_swoosh");
		tab.DOMove(tab.position + new Vector3(9f, 0f, 0f), 0.5f).SetEase(Ease.OutQuad);
		
		yield return new WaitForSeconds(0.5f);
		
		AudioController.Play("sfx_results_swoosh");
		ResultsContainer.transform.DOMove(ResultsContainer.transform.position + new Vector3(9f, 0f, 0f), 0.5f).SetEase(Ease.OutQuad);
		
		yield return new WaitForSeconds(0.5f);
		
		// Three bonus tabs: 0 is the level bonus on score, 1 is the boost bonus on score (only
		// with powerup 1), and 2 is the round's patties. Tab 0 runs before tab 1, so the boost
		// percentage applies to the score including the level bonus.
		for(int i = 0; i < 3; i++) {
			tab = Results.transform.FindChild("Bonus" + i + "_Tab");
			SpriteText score = null;
			rcd = new ResultCountDown();
			
			int scoreCountup = 0;
			
			switch(i) {
				case 0:
					score = tab.FindChild("Score").GetComponent<SpriteText>();
					rcd.currentScoreSpriteText = score;
					levelBonus = SaveController.Instance.GetLevelBonus();
					CurrentLevelBonusText.Text = (SaveController.Instance.GetLevelBonus() * 100f).ToString("##0") + "%";
					// Rounded up: a score of 12345 with a 10% bonus gives ceil(1234.5) = 1235.
					levelScore = (int) Mathf.Ceil(((float) currentScore) * levelBonus);
					score.Text = levelScore.ToString("#,##0");
					
					rcd.currentTotalResultScoreText = ScoreText;
					rcd.currentTotalResultScore = currentScore;
					rcd.currentResultPoints = levelScore;

					// scoreCountup chooses which count-up particle ScoreTweenFinished plays: 2 for
					// the level bonus and 3 for the boost. The patty tab keeps 0 and starts its
					// own sound here.
					if(rcd.currentResultPoints > 0f) {
						scoreCountup = 2;
					}
					
					currentScore += levelScore;
					break;
				case 1:
					if(ScreenManager.Instance.GetPowerup(1)) {
						score = tab.FindChild("Score").GetComponent<SpriteText>();
						tab.GetChild(2).GetChild(1).GetChild(0).GetChild(0).GetChild(0).particleSystem.Play();
						tab.GetChild(2).GetChild(1).GetChild(1).GetChild(0).GetChild(0).particleSystem.Play();
						rcd.currentScoreSpriteText = score;
						boostScore = 0;
						// boostBonus is a fixed 10%, so 13580 gives ceil(1358.0) = 1358.
						boostScore = (int) Mathf.Ceil(((float) currentScore) * boostBonus);
						score.Text = boostScore.ToString("#,##0");
						
						rcd.currentTotalResultScoreText = ScoreText;
						rcd.currentTotalResultScore = currentScore;
						rcd.currentResultPoints = boostScore;
						if(rcd.currentResultPoints > 0f) {
							scoreCountup = 3;
						}
						currentScore += boostScore;
					}
					break;
				case 2:
					score = tab.FindChild("Score").GetComponent<SpriteText>();
					rcd.currentScoreSpriteText = score;
					score.Text = currentKrabbyPatties.ToString("#,##0");
					
					rcd.currentTotalResultScoreText = KrabbyPattyResultTotal.transform.GetChild(1).GetChild(0).GetComponent<SpriteText>();
					rcd.currentTotalResultScoreText2 = KrabbyPattyResultTotal.transform.GetChild(1).GetChild(1).GetComponent<SpriteText>();
					rcd.currentTotalResultScore = totalKrabbyPatties;
					rcd.currentResultPoints = currentKrabbyPatties;
					
					if(rcd.currentResultPoints > 0f) {
						AudioController.Play("sfx_krabby_patty_countup");
					}
					break;
			}
			
			// Only tabs with something to add join the count-up list. Their ScoreTweenFinished
			// call then fires when the flip tween completes, and the list order must match that
			// call order.
			if(rcd.currentResultPoints > 0f || i == 3) {
				// With the boost active all three tabs show, and any 0.33 nudge from an earlier
				// round without boost is undone. Without the boost tab 1 is skipped, and tabs 0
				// and 2 shift 0.33 toward each other to close the gap.
				if(ScreenManager.Instance.GetPowerup(1)) {
					resultCountDownList.Add(rcd);
					if(i == 2) {
						KrabbyPattyBonusParticle.Play();
					}
					
					AudioController.Play("sfx_results_swoosh");
					tab.DOScale(new Vector3(-1f, 1f, 1f), 0.5f).SetEase(Ease.OutQuad).OnComplete(()=>ScoreTweenFinished(scoreCountup));
					if(alreadyMoved[i]) {
						if(i == 0) {
							tab.DOMove(tab.position + new Vector3(0f, 0.33f, 0f), 0.5f).SetEase(Ease.OutQuad);
						}
						if(i == 2) {
							KrabbyPattyBonusParticle.transform.DOMove(KrabbyPattyBonusParticle.transform.position + new Vector3(0f, -0.33f, 0f), 0f);
							tab.DOMove(tab.position + new Vector3(0f, -0.33f, 0f), 0.5f).SetEase(Ease.OutQuad);
						}
						alreadyMoved[i] = false;
					}
				}
				else if(i != 1) {
					resultCountDownList.Add(rcd);
					if(i == 2) {
						KrabbyPattyBonusParticle.Play();
					}
					
					AudioController.Play("sfx_results_swoosh");
					tab.DOScale(new Vector3(-1f, 1f, 1f), 0.5f).SetEase(Ease.OutQuad).OnComplete(()=>ScoreTweenFinished(scoreCountup));
					if(!alreadyMoved[i]) {
						if(i == 0) {
							tab.DOMove(tab.position + new Vector3(0f, -0.33f, 0f), 0.5f).SetEase(Ease.OutQuad);
						}
						if(i == 2) {
							KrabbyPattyBonusParticle.transform.DOMove(KrabbyPattyBonusParticle.transform.position + new Vector3(0f, 0.33f, 0f), 0f);
							tab.DOMove(tab.position + new Vector3(0f, 0.33f, 0f), 0.5f).SetEase(Ease.OutQuad);
						}
						alreadyMoved[i] = true;
					}
				}
				
				// Gives the 0.5-second flip and the 0.5-second count-up time to finish before the
				// next tab starts.
				yield return new WaitForSeconds(1f);
				
				if(i > 2 && rcd.currentTotalResultScore == 1f) {
					yield return new WaitForSeconds(1f);
				}
			}
			else {
				// Tabs with zero points still flip into view with the same layout shift, but they
				// add no count-up step, so currentResultIndex stays aligned with the list.
				AudioController.Play("sfx_results_swoosh");
				
				if(ScreenManager.Instance.GetPowerup(1)) {
					if(alreadyMoved[i]) {
						if(i == 0) {
							tab.DOMove(tab.position + new Vector3(0f, 0.33f, 0f), 0.5f).SetEase(Ease.OutQuad);
						}
						if(i == 2) {
							KrabbyPattyBonusParticle.transform.DOMove(KrabbyPattyBonusParticle.transform.position + new Vector3(0f, -0.33f, 0f), 0f);
							tab.DOMove(tab.position + new Vector3(0f, -0.33f, 0f), 0.5f).SetEase(Ease.OutQuad);
						}
						alreadyMoved[i] = false;
					}
					tab.DOScale(new Vector3(-1f, 1f, 1f), 0.5f).SetEase(Ease.OutQuad);
					yield return new WaitForSeconds(0.5f);
				}
				else if(i != 1) {
					if(!alreadyMoved[i]) {
						if(i == 0) {
							tab.DOMove(tab.position + new Vector3(0f, -0.33f, 0f), 0.5f).SetEase(Ease.OutQuad);
						}
						if(i == 2) {
							KrabbyPattyBonusParticle.transform.DOMove(KrabbyPattyBonusParticle.transform.position + new Vector3(0f, 0.33f, 0f), 0f);
							tab.DOMove(tab.position + new Vector3(0f, 0.33f, 0f), 0.5f).SetEase(Ease.OutQuad);
						}
						alreadyMoved[i] = true;
					}
					tab.DOScale(new Vector3(-1f, 1f, 1f), 0.5f).SetEase(Ease.OutQuad);
					yield return new WaitForSeconds(0.5f);
					if(i == 3) {
						yield return new WaitForSeconds(1f);
					}
				}
			}
		}
		
		// This runs after tab 2 has shown, so later count-ups start from a patty total that
		// already includes the round's patties.
		totalKrabbyPatties += currentKrabbyPatties;
		int totalScore = currentScore;
		
		Transform fireworkTab = null;

		// High-score tabs 0 (weekly) and 2 (all-time) are displayed. Monthly is only compared and
		// saved, and never shown.
		for(int i = 0; i < 3; i++) {
			bool addFireworks = false;
			tab = Results.transform.FindChild("High" + i + "_Tab");
			string score = string.Empty;
			
			switch(i) {
				case 0:
					score = weekly.ToString("#,##0");
					// A new weekly best gets the popup and bonus only when it does not also beat
					// the monthly or all-time record, so a higher record is not celebrated twice.
					// NewHighScore is still saved in every case where the score is beaten.
					if(totalScore > weekly) {
						score = totalScore.ToString("#,##0");	
						SaveController.Instance.NewHighScore(i, totalScore);
						if(totalScore <= monthly && totalScore <= allTime) {
							highScoreWinningsIndex = 0;
							addFireworks = true;
							fireworkTab = Results.transform.FindChild("High" + i + "_Tab");
							tab.FindChild("Score").DOScale(tab.FindChild("Score").localScale * 1.1f, 0.5f).SetLoops(-1, LoopType.Yoyo);
							tab.FindChild("Score").gameObject.AddComponent<TextColorChanger>();
							ScoreText.gameObject.AddComponent<TextColorChanger>();
							ScreenManager.Instance.ShowPopup("HighScore");
							popupActive = true;
							// Holds the sequence until HighScorePopupClosed clears popupActive.
							// The fireworks below therefore start only after the popup is
							// dismissed.
							while(popupActive) {
								yield return new WaitForSeconds(0.1f);
							}
						}
					}
					break;
				case 1:
					score = monthly.ToString("#,##0");
					if(totalScore > monthly) {
						score = totalScore.ToString("#,##0");
						SaveController.Instance.NewHighScore(i, totalScore);
					}
					break;
				case 2:
					score = allTime.ToString("#,##0");
					// An all-time record always triggers the celebration and sets the bonus index
					// to 2. This overrides a weekly index only in theory, since the weekly branch
					// requires the all-time record to be unbeaten.
					if(totalScore > allTime) {
						score = totalScore.ToString("#,##0");						
						SaveController.Instance.NewHighScore(i, totalScore);
						highScoreWinningsIndex = 2;
						addFireworks = true;
						fireworkTab = Results.transform.FindChild("High" + i + "_Tab");
						tab.FindChild("Score").DOScale(tab.FindChild("Score").localScale * 1.1f, 0.5f).SetLoops(-1, LoopType.Yoyo);
						tab.FindChild("Score").gameObject.AddComponent<TextColorChanger>();
						ScoreText.gameObject.AddComponent<TextColorChanger>();
						ScreenManager.Instance.ShowPopup("HighScore");
						popupActive = true;
						while(popupActive) {
							yield return new WaitForSeconds(0.1f);
						}
					}
					break;
			}
			
			if(i != 1) {
				tab.FindChild("Score").GetComponent<SpriteText>().Text = score;
				tab.FindChild("Title").GetComponent<SpriteText>().Text = SaveController.Instance.GetText("highscore_" + (i+1));			
				if(!addFireworks) {
					AudioController.Play("sfx_results_swoosh");
					tab.DOScale(new Vector3(1.22f, 1.22f, 1f), 0.5f).SetEase(Ease.OutQuad);
				}
				else {
					AudioController.Play("sfx_results_swoosh");
					tab.DOScale(new Vector3(1.22f, 1.22f, 1f), 0.5f).SetEase(Ease.OutQuad);
					// PlayFireworks is started by name as a separate coroutine. It queues the
					// bonus patty count-up while this loop waits 0.5 more seconds.
					StartCoroutine("PlayFireworks", fireworkTab);
					yield return new WaitForSeconds(0.5f);
				}
				
				yield return new WaitForSeconds(0.25f);
			}
		}
		
		// The bonus is added to the running total after the fireworks count-up has displayed it,
		// so the saved balance matches the label.
		if(highScoreWinningsIndex != -1) {
			totalKrabbyPatties += krabbyPattyHighScoreBonuses[highScoreWinningsIndex];
			yield return new WaitForSeconds(0.75f);
		}
		
		tab = Results.transform.FindChild("Bonus3_Tab");
		rcd = new ResultCountDown();
		showingLevelScore = true;
		rcd.currentTotalResultScoreText = CurrentLevelProgressText;
		// Target bar fraction is (stored EXP + round score) × the per-level increment. The start
		// fraction is the stored EXP alone. For example, with an increment of 1/10000, 4000 stored
		// EXP and 5000 scored, the bar goes from 0.4 to 0.9.
		rcd.currentTotalResultScore = (SaveController.Instance.GetCurrentEXP() + totalScore) * SaveController.Instance.GetEXPIncrement(0, false);
		
		rcd.currentResultPoints = SaveController.Instance.GetCurrentEXP() * SaveController.Instance.GetEXPIncrement(0, false);
		
		LevelProgressBar.Value = rcd.currentResultPoints;
		
		resultCountDownList.Add(rcd);
					
		// Starts the level-bar step directly, with no particle index. The showingLevelScore flag
		// set above routes Update to the bar branch and plays the bar-growth sound.
		ScoreTweenFinished(0);
		yield return new WaitForSeconds(1f);
		
		// A target of 1 or more means a level-up. This sends the DeltaDNA levelUp event with the
		// next level number and adds the level's patty reward to the running total.
		if(rcd.currentTotalResultScore >= 1f) {
			DeltaDNA.EventBuilder levelParams = new DeltaDNA.EventBuilder()
				.AddParam("userLevel", SaveController.Instance.GetLevel()+1)
				.AddParam("levelUpName", (SaveController.Instance.GetLevel()+1).ToString())
				.AddParam("userScore", totalScore)
				.AddParam("reward", new DeltaDNA.EventBuilder()
					.AddParam("rewardProducts", new DeltaDNA.ProductBuilder()
						.AddVirtualCurrency("krabby_patties", "PREMIUM", SaveController.Instance.GetLevelKrabbyPatties()))
					.AddParam("rewardName", "Level Up Krabby Patties"))
				.AddParam("userXP", SaveController.Instance.GetCurrentPatties());							
			DeltaDNA.SDK.Instance.TriggerEvent("levelUp", levelParams);
			yield return new WaitForSeconds(0.5f);
			totalKrabbyPatties += SaveController.Instance.GetLevelKrabbyPatties();
		}
				
		// The reward reported is the total minus the saved balance, so it covers the round,
		// high-score and level-up patties before they are saved below.
		DeltaDNA.EventBuilder eventParams = new DeltaDNA.EventBuilder()
			.AddParam("missionName", (SaveController.Instance.GetGamesPlayed()+1).ToString())
			.AddParam("isTutorial", false)
			.AddParam("userLevel", SaveController.Instance.GetLevel())
			.AddParam("userScore", totalScore)
			.AddParam("reward", new DeltaDNA.EventBuilder()
				.AddParam("rewardProducts", 
					new DeltaDNA.ProductBuilder()
				    	.AddVirtualCurrency("krabby_patties", "PREMIUM", (totalKrabbyPatties-SaveController.Instance.GetCurrentPatties())))
				.AddParam("rewardName", "gameplay patties"))
			.AddParam("userXP", SaveController.Instance.GetCurrentPatties());							
		DeltaDNA.SDK.Instance.TriggerEvent("missionCompleted", eventParams);
		
		// previousPatties is read before SetCurrentPatties overwrites it, so GetNewUnlock can
		// compare the balance before and after this round.
		int previousPatties = SaveController.Instance.GetCurrentPatties(); 
		
		SaveController.Instance.SetCurrentPatties(totalKrabbyPatties);
		SaveController.Instance.SaveEXP(totalScore);	
		
		// Waits for a level-up popup opened by the bar fill to close before continuing.
		while(popupActive) {
			yield return new WaitForSeconds(0.1f);
		}
		
		// After a level-up the patty count-up gets an extra second to finish before its looping
		// sound is stopped.
		if(dinged || LevelProgressBar.Value == 1f || LevelProgressBar.Value == 0.99f) { 			
			yield return new WaitForSeconds(1f);
			AudioController.Stop("sfx_krabby_patty_countup");
		}
		
		// -1 means no new unlock. Any other value opens the Unlock popup before the buttons
		// appear.
		int newUnlock = SaveController.Instance.GetNewUnlock(totalKrabbyPatties, previousPatties);
		if(newUnlock != -1) {
			ScreenManager.Instance.ShowPopup("Unlock");
		}
		
		AudioController.Play("sfx_results_swoosh");
		tab = Results.transform.FindChild("NextButton");
		tab.DOMove(tab.position + new Vector3(0f, 3f, 0f), 0.5f).SetEase(Ease.OutQuad);
		
		tab = Results.transform.FindChild("MenuButton");
		tab.DOMove(tab.position + new Vector3(0f, 3f, 0f), 0.5f).SetEase(Ease.OutQuad);
		
		// The boost powerup is consumed here, so the next round starts without it unless it is
		// bought again.
		ScreenManager.Instance.SetPowerup(1, false);
		
		// Cleared last so that Escape-to-replay and the popup callbacks see the final state only
		// when the whole sequence is done.
		highScoreWinningsIndex = -1;
		finishedShowingScore = true;
	}
	
	/// <summary>
	/// High-score celebration: a floating bonus label, then red, blue and red fireworks at random
	/// spots on the tab 0.25 seconds apart. Between them it queues and starts a patty count-up step
	/// for the bonus, which needs highScoreWinningsIndex set beforehand.
	/// </summary>
	private IEnumerator PlayFireworks(Transform tab) {
		AudioController.Play("sfx_break_highscore");
		HighScoreBreakParticle.Play();
		
		GameObject multiplierScore = (GameObject) Instantiate(MultiplierScore);
		multiplierScore.transform.position = tab.position + new Vector3(0f, 0f, -4f);
		
		multiplierScore.GetComponent<SpriteText>().Text = krabbyPattyHighScoreBonuses[highScoreWinningsIndex].ToString("#,##0");
		multiplierScore.transform.DOMove(multiplierScore.transform.position + new Vector3(0f, 0.5f, 0f), 1f);
		multiplierScore.transform.DOScale(new Vector3(0.75f, 0.75f, 0.75f), 0.25f);
		SpriteText st = multiplierScore.GetComponent<SpriteText>();
		SpriteRenderer sr = multiplierScore.transform.GetChild(0).GetComponent<SpriteRenderer>();
		DOTween.To(()=> st.Color, x=> st.Color = x, new Color(1f, 1f, 1f, 0f), 0.5f).SetDelay(0.25f);
		DOTween.To(()=> sr.color, x=> sr.color = x, new Color(1f, 1f, 1f, 0f), 0.5f).SetDelay(0.25f);
		
		Destroy(multiplierScore, 1.5f);
		
		yield return new WaitForSeconds(0.25f);
		
		GameObject particle = (GameObject) Instantiate(RedFirework);
		particle.transform.parent = tab;
		particle.transform.localPosition = new Vector3(Random.Range(-1.6f, 1.6f), Random.Range(-0.4f, 0.4f), 0f);
		Destroy(particle, 1f);
		
		yield return new WaitForSeconds(0.25f);
		
		// The step starts from the current totalKrabbyPatties, which does not yet include the
		// bonus. That lets the count-up show the bonus being added before ShowResults adds it for
		// real.
		ResultCountDown rcd = new ResultCountDown();
		rcd.currentScoreSpriteText = null;
		rcd.currentTotalResultScoreText = KrabbyPattyResultTotal.transform.GetChild(1).GetChild(0).GetComponent<SpriteText>();
		rcd.currentTotalResultScoreText2 = KrabbyPattyResultTotal.transform.GetChild(1).GetChild(1).GetComponent<SpriteText>();
		rcd.currentTotalResultScore = totalKrabbyPatties;
		rcd.currentResultPoints = krabbyPattyHighScoreBonuses[highScoreWinningsIndex];
		resultCountDownList.Add(rcd);
		// Reads the entry at currentResultIndex, which is the one just added, provided every
		// earlier step has finished and advanced the index.
		currentResultPoints = (int) resultCountDownList[currentResultIndex].currentResultPoints;
		currentTotalResultScore = (int) resultCountDownList[currentResultIndex].currentTotalResultScore;
		countDownPoints = true;
		AudioController.Play("sfx_krabby_patty_countup");
		
		yield return new WaitForSeconds(0.25f);
		
		particle = (GameObject) Instantiate(BlueFirework);
		particle.transform.parent = tab;
		particle.transform.localPosition = new Vector3(Random.Range(-1.6f, 1.6f), Random.Range(-0.4f, 0.4f), 0f);
		Destroy(particle, 1f);
		
		yield return new WaitForSeconds(0.25f);
		
		particle = (GameObject) Instantiate(RedFirework);
		particle.transform.parent = tab;
		particle.transform.localPosition = new Vector3(Random.Range(-1.6f, 1.6f), Random.Range(-0.4f, 0.4f), 0f);
		Destroy(particle, 1f);	
		
		yield return new WaitForSeconds(0.25f);
	}
	
	/// <summary>
	/// Starts the count-up for the entry at currentResultIndex. Update then runs it and advances
	/// the index when done. The argument only chooses the particle effect: 1, 2 or 3 for the three
	/// count-up systems, 0 for none.
	/// </summary>
	private void ScoreTweenFinished(int scoreCountup) {
		currentResultPoints = (int) resultCountDownList[currentResultIndex].currentResultPoints;
		currentTotalResultScore = (int) resultCountDownList[currentResultIndex].currentTotalResultScore;
		countDownPoints = true;
		
		if(scoreCountup == 1) {
			ScoreCountup.Play();
			AudioController.Play("sfx_score_countup");
		}
		if(scoreCountup == 2) {
			ScoreCountup2.Play();
			AudioController.Play("sfx_score_countup");
		}
		if(scoreCountup == 3) {
			ScoreCountup3.Play();
			AudioController.Play("sfx_score_countup");
		}
		
		// The level-bar step also gets a growth sound, because showingLevelScore is set just
		// before it starts.
		if(showingLevelScore) {
			AudioController.Play("sfx_level_bar_grow");
		}
	}
	
	/// <summary>
	/// Undoes a finished round before the next Init continues. It zeroes scores, the clock and
	/// count-up state, and resets the dial and power button. If the round reached results, it
	/// applies the exact opposite of each ShowResults offset with zero-duration tweens so the
	/// layout returns to its starting place.
	/// </summary>
	private void Reset() {
		Debug.Log("GameplayUIManager: Reset");
		startGameTimer = false;
		
		// The game stays paused until the next countdown's final tween calls
		// FinishedDoingGo(true).
		SaveController.Instance.setGamePaused(true);
		
		textScore = 0;
		currentScore = 0;
		lerpScore = 0;
		ScoreText.Text = "0";
		
		animateScore = false;
		scoreTimer = 0f;
		
		currentPowerPlayerMatchActivation = 0;
		currentKrabbyPatties = 0;
		bonusScore = 0;
		
		TimerText.Text = startingTime.ToString();
		
		backgroundBlinkTimer = 0f;
		countDownPoints = false;
		resultTimer = 0f;
		currentResultPoints = 0;
		currentTotalResultScore = 0;
		currentTime = startingTime;	
		currentResultIndex = 0;
		
		PowerPlayerCircleBar.mainTextureOffset = new Vector2(0.51f, 0f);
		
		TimesUp.transform.localScale = Vector3.zero;
		
		TimerRightHalf.gameObject.SetActive(true);
		TimerRightHalfBG.gameObject.SetActive(false);
		TimerLeftHalf.gameObject.SetActive(true);
		TimerRightHalf.localEulerAngles = new Vector3(0f, 0f, 0f);
		TimerLeftHalf.localEulerAngles = new Vector3(0f, 0f, 0f);
		TimerLeftHalf.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f);
		PowerPlayerButton.transform.DOKill();
		PowerPlayerButton.transform.localScale = PowerPlayerButtonScale;
		
		PowerPlayerReadyParticle.Stop();
		
		PowerPlayerButton.controlIsEnabled = false;
		
		// Only a round that reached results moved the HUD and tabs. Skipping this after a round
		// left from the pause popup avoids shifting them a second time.
		if(timesUp) {
			TimerRightHalf.parent.DOMove(TimerRightHalf.parent.position + new Vector3(0f, -2f, 0f), 0f);
			
			PowerPlayerButton.transform.parent.DOMove(PowerPlayerButton.transform.parent.position + new Vector3(0f, -2f, 0f), 0f);
			
			ScoreText.transform.parent.DOMove(ScoreText.transform.parent.position + new Vector3(0f, 0.6463127f, 0f), 0f);
			ScoreText.transform.parent.DOScale(ScoreText.transform.parent.localScale + new Vector3(-0.6f, -0.6f, 0f), 0f);					
			
			if(ScoreText.gameObject.GetComponent<TextColorChanger>() != null) {
				Destroy(ScoreText.gameObject.GetComponent<TextColorChanger>());
				ScoreText.Color = new Color(1f, 0.988f, 0.808f, 1f);
			}
			
			// Once the patty panel is back in place it is hidden through
			// FinishedKrabbyPattyVanish, and ShowResults shows it again next round.
			KrabbyPattyResultTotal.transform.DOMove(KrabbyPattyResultTotal.transform.position + new Vector3(0f, 1.171201f, 0f), 0f).OnComplete(FinishedKrabbyPattyVanish);
			
			ResultsContainer.transform.DOMove(ResultsContainer.transform.position + new Vector3(-9f, 0f, 0f), 0f);
			
			Transform tab;
			// Bonus tabs 0–2 are collapsed to zero scale to be flipped open again. Tab 3, the
			// level tab, is moved back 9 units instead, because ShowResults slides it in.
			for(int i = 0; i < 4; i++) {
				tab = Results.transform.FindChild("Bonus" + i + "_Tab");
				
				if(i > 2) {
					tab.DOMove(tab.position + new Vector3(-9f, 0f, 0f), 0f);
				}
				else {
					tab.DOScale(new Vector3(0f, 0f, 0f), 0f);
				}
			}
			
			// The record tabs lose their looping pulse and colour changer, and the score text gets
			// its default colour and scale back.
			for(int i = 0; i < 3; i++) {
				tab = Results.transform.FindChild("High" + i + "_Tab");
				if(i != 1) {
					tab.FindChild("Score").DOKill();
					tab.DOScale(new Vector3(0f, 0f, 0f), 0f);
					
					if(tab.FindChild("Score").GetComponent<TextColorChanger>() != null) {
						Destroy(tab.FindChild("Score").GetComponent<TextColorChanger>());
						tab.FindChild("Score").GetComponent<SpriteText>().Color = new Color(0.992f, 0.961f, 0.671f, 1f);
						tab.FindChild("Score").localScale = new Vector3(0.5822803f, 0.6798604f, 1f);
					}
				}
			}
			
			tab = Results.transform.FindChild("NextButton");
			tab.DOMove(tab.position + new Vector3(0f, -3f, 0f), 0f);
			
			tab = Results.transform.FindChild("MenuButton");
			tab.DOMove(tab.position + new Vector3(0f, -3f, 0f), 0f);
		} 
		
		timesUp = false;
		needReset = false;
	}
	
	/// <summary>
	/// Called on entering gameplay. It resets any previous round, loads a random level art variant,
	/// rewires the pause button on the new art, applies the player's power settings and the boost
	/// time, then starts the 3-2-1 countdown. The game stays paused until that countdown finishes.
	/// </summary>
	public void Init() {
		if(!AudioController.IsPlaying("music_" + ScreenManager.Instance.GetEnvironment() + "_loop")) {
			AudioController.StopMusic(1f);
			AudioController.PlayMusic("music_" + ScreenManager.Instance.GetEnvironment() + "_loop");
		}
		
		// needReset is set at the end of this method, so the first Init skips Reset and every
		// later one runs it.
		if(needReset) {
			Reset();
			GameplayConstants.Instance.Reset();
			inputManager.SetActiveGamePlayControls(true);
		}
		
		PowerPlayerReadyParticle.Stop();
		Debug.Log("GameplayUIManager: Init");
		GameplayCurrentLevelText.Text = SaveController.Instance.GetLevel().ToString();
		TimesUp.transform.localPosition = new Vector3(-0.6188706f, -2.113693f, TimesUp.transform.localPosition.z);
		
		ScoreCountup.Stop();
		ScoreCountup2.Stop();
		ScoreCountup3.Stop();
		
		// Old level art is destroyed and a random variant is loaded from Resources. Random.Range
		// with ints excludes the maximum, giving variants 0 to 3 for the environment.
		Transform par = LevelArt.transform.parent;
		Destroy(LevelArt);
		LevelArt = (GameObject) Instantiate(Resources.Load("LevelArt_" + ScreenManager.Instance.GetEnvironment() + "_" + Random.Range(0, 4)));
		LevelArt.transform.parent = par;
		LevelArt.transform.localPosition = Vector3.zero;
		
		Background = LevelArt.transform.FindChild("BG").GetComponent<SpriteRenderer>();
		
		GameplayConstants.Instance.SetSky(LevelArt.transform.FindChild("Sky"));
		
		// The pause button lives inside the level art, so a new UIButton3D is added and wired each
		// time the art is replaced. Its scale is captured for the press effect.
		PauseButton = LevelArt.transform.FindChild("Pause").GetChild(0).gameObject.AddComponent<UIButton3D>();
		PauseButton.AddInputDelegate(PauseDelegate);
		pauseButtonScale = PauseButton.transform.localScale;
		PauseButton.gameObject.SetActive(false);
		
		// When SaveController reports alpha effects removed, two siblings of the level art and the
		// alpha objects are hidden, and ambient bubbles and caustics are paused.
		if(SaveController.Instance.GetRemoveAlpha()) {
			par.GetChild(1).gameObject.SetActive(false);
			par.GetChild(2).gameObject.SetActive(false);
		}

		CurrentLevelProgressParticle.particleSystem.Play();
		BottomBlocker.SetActive(true);
		
		startGameTimer = false;
		
		SaveController.Instance.setGamePaused(true);
		
		// The power button sprite is loaded by player name plus "_Bubble", and the number of
		// matches needed to arm it comes from the player too.
		PowerPlayerButton.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>(ScreenManager.Instance.GetPlayer() + "_Bubble");
		totalPowerPlayerMatchActivation = ScreenManager.Instance.GetPlayerActivation();
		
		totalKrabbyPatties = SaveController.Instance.GetCurrentPatties();
		KrabbyPattyResultTotal.transform.GetChild(1).GetChild(0).GetComponent<SpriteText>().Text = totalKrabbyPatties.ToString();
		KrabbyPattyResultTotal.transform.GetChild(1).GetChild(1).GetComponent<SpriteText>().Text = totalKrabbyPatties.ToString();
		
		currentScore = 0;
		ScoreText.Text = "0";
		
		// The boost powerup adds boostTime of 20 seconds for an 80-second round, then is consumed.
		// halfTime still uses startingTime, so the dial stays full for the first 20 seconds.
		currentTime = startingTime;
		if(ScreenManager.Instance.GetPowerup(0)) {
			currentTime += boostTime;
			TimerText.Text = currentTime.ToString();
			ScreenManager.Instance.SetPowerup(0, false);
		}
		
		PowerPlayerButton.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0.75f);
		
		PowerPlayerButton.controlIsEnabled = false;
		
		halfTime = startingTime / 2;
		
		PowerPlayerCircleBar.mainTextureOffset = new Vector2(0.51f, 0f);
		
		// Clearing here, rather than in Reset, also covers the first round and any list entries
		// left when the player left a round from the pause popup.
		if(resultCountDownList != null) {
			resultCountDownList.Clear();
		}
		
		// Blocks Escape and app-pause pausing during the countdown. FinishedDoingGo(true) clears
		// it.
		finishedGameplay = true;
		
		finishedShowingScore = false;
		
		StartCoroutine(DoCountdown());
		
		needReset = true;
		
		if(SaveController.Instance.GetRemoveAlpha()) {
			for(int i = 0; i < AlphaObjects.Length; i++) {
				AlphaObjects[i].SetActive(false);
			}
			
			GameObject[] fizzyBubbles = GameObject.FindGameObjectsWithTag("FizzyBubble");
			foreach(GameObject go in fizzyBubbles) {
				go.GetComponent<ParticleSystem>().Pause();
			}
			GameObject[] caustics = GameObject.FindGameObjectsWithTag("Caustics");
			foreach(GameObject go in caustics) {
				go.GetComponent<MeshRenderer>().enabled = false;
			}
		}
	}
	
	private void FinishedKrabbyPattyVanish() {
		KrabbyPattyResultTotal.SetActive(false);
	}
	
	/// <summary>
	/// The 3, 2, 1 countdown: each number scales in, fades in over 0.5 seconds, then fades out with
	/// a FinishedDoingGo(false) callback. After a 0.25-second bubble pop the next number starts.
	/// The final start text uses larger particles and lifts the bottom blocker so play can begin.
	/// </summary>
	private IEnumerator DoCountdown() {
		AudioController.Play("sfx_countdown");
		TimesUp.transform.GetChild(1).gameObject.SetActive(true);
		TimesUp.transform.GetChild(1).localScale = new Vector3(0.5f, 0.5f, 1f);
		TimesUp.transform.GetChild(2).particleSystem.startSize = 1.2f;
		TimesUp.transform.GetChild(2).GetChild(0).particleSystem.startSize = 1.2f;
		
		TimesUp.GetComponentInChildren<SpriteText>().Text = "3";
		TimesUp.transform.DOScale(Vector3.one, 0.5f);
		DOTween.To(()=> TimesUp.GetComponentInChildren<SpriteText>().Color, x=> TimesUp.GetComponentInChildren<SpriteText>().Color = x, new Color(1f, 1f, 1f, 1f), 0.5f);
		// The fade-out is delayed 0.5 seconds so it follows the fade-in tween above on the same
		// text colour.
		DOTween.To(()=> TimesUp.GetComponentInChildren<SpriteText>().Color, x=> TimesUp.GetComponentInChildren<SpriteText>().Color = x, new Color(1f, 1f, 1f, 0f), 0.25f).SetDelay(0.5f).OnComplete(()=>FinishedDoingGo(false));
		
		yield return new WaitForSeconds(0.5f);
		AudioController.Play("sfx_countdown_pop");
		TimesUp.transform.GetChild(1).gameObject.SetActive(false);
		
		BubblePop.Play();
		yield return new WaitForSeconds(0.25f);
		
		TimesUp.transform.GetChild(1).gameObject.SetActive(true);
		AudioController.Play("sfx_countdown");
		TimesUp.GetComponentInChildren<SpriteText>().Text = "2";
		TimesUp.transform.DOScale(Vector3.one, 0.5f);
		DOTween.To(()=> TimesUp.GetComponentInChildren<SpriteText>().Color, x=> TimesUp.GetComponentInChildren<SpriteText>().Color = x, new Color(1f, 1f, 1f, 1f), 0.5f);
		DOTween.To(()=> TimesUp.GetComponentInChildren<SpriteText>().Color, x=> TimesUp.GetComponentInChildren<SpriteText>().Color = x, new Color(1f, 1f, 1f, 0f), 0.25f).SetDelay(0.5f).OnComplete(()=>FinishedDoingGo(false));
		
		yield return new WaitForSeconds(0.5f);
		AudioController.Play("sfx_countdown_pop");
		TimesUp.transform.GetChild(1).gameObject.SetActive(false);
		
		BubblePop.Play();
		yield return new WaitForSeconds(0.25f);
		
		TimesUp.transform.GetChild(1).gameObject.SetActive(true);
		AudioController.Play("sfx_countdown");
		TimesUp.GetComponentInChildren<SpriteText>().Text = "1";
		TimesUp.transform.DOScale(Vector3.one, 0.5f);
		DOTween.To(()=> TimesUp.GetComponentInChildren<SpriteText>().Color, x=> TimesUp.GetComponentInChildren<SpriteText>().Color = x, new Color(1f, 1f, 1f, 1f), 0.5f);
		DOTween.To(()=> TimesUp.GetComponentInChildren<SpriteText>().Color, x=> TimesUp.GetComponentInChildren<SpriteText>().Color = x, new Color(1f, 1f, 1f, 0f), 0.25f).SetDelay(0.5f).OnComplete(()=>FinishedDoingGo(false));
		
		yield return new WaitForSeconds(0.5f);		
		AudioController.Play("sfx_countdown_pop");
		TimesUp.transform.GetChild(1).gameObject.SetActive(false);
		
		BubblePop.Play();
		yield return new WaitForSeconds(0.25f);
		
		TimesUp.transform.GetChild(1).gameObject.SetActive(true);
		TimesUp.transform.GetChild(1).localScale = Vector3.one;
		TimesUp.transform.GetChild(2).particleSystem.startSize = 4.8f;
		TimesUp.transform.GetChild(2).GetChild(0).particleSystem.startSize = 4.8f;
		AudioController.Play("sfx_go");
		
		BottomBlocker.SetActive(false);
		
		TimesUp.GetComponentInChildren<SpriteText>().Text = SaveController.Instance.GetText("gameplay_start");
		TimesUp.transform.DOScale(Vector3.one * 2f, 0.5f);
		DOTween.To(()=> TimesUp.GetComponentInChildren<SpriteText>().Color, x=> TimesUp.GetComponentInChildren<SpriteText>().Color = x, new Color(0.898f, 0.192f, 0.741f, 1f), 0.5f);
		// This is the only countdown tween whose completion starts the round, 0.75 seconds after
		// the start text appears.
		DOTween.To(()=> TimesUp.GetComponentInChildren<SpriteText>().Color, x=> TimesUp.GetComponentInChildren<SpriteText>().Color = x, new Color(0.898f, 0.192f, 0.741f, 0f), 0.25f).SetDelay(0.5f).OnComplete(()=>FinishedDoingGo(true));
		
		yield return new WaitForSeconds(0.15f);
		
		GameObject go = (GameObject) Instantiate(StartEndParticle);
		go.transform.position = TimesUp.transform.position + new Vector3(0f, -1f, 5f);
		Destroy(go, 2f);
		
		yield return new WaitForSeconds(0.25f);
				
		AudioController.Play("sfx_countdown_pop");
		TimesUp.transform.GetChild(1).gameObject.SetActive(false);
		BubblePop.Play();
	}
	
	/// <summary>
	/// Sending the app to the background pauses the round, but only during active play.
	/// </summary>
	private void OnApplicationPause(bool pauseStatus) {
		if(pauseStatus == true && !finishedGameplay) {
			StartCoroutine(HandlePauseClicked());
		}
	}
	
	/// <summary>
	/// Pause button press and release. Unlike the others, it restores the scale only when a press
	/// came first.
	/// </summary>
	private void PauseDelegate(ref POINTER_INFO ptr) {
		if(!buttonLocked) {
			switch(ptr.evt) {
				case POINTER_INFO.INPUT_EVENT.PRESS:
					PauseButton.transform.localScale = pauseButtonScale * 0.8f;
					buttonPressed = true;
					AudioController.Play("sfx_general_button");
					break;
				case POINTER_INFO.INPUT_EVENT.RELEASE:
				case POINTER_INFO.INPUT_EVENT.TAP:
					if(buttonPressed) {
						buttonPressed = false;
						buttonLocked = true;
						PauseButton.transform.localScale = pauseButtonScale;
						StartCoroutine(HandlePauseClicked());
					}
					break;
			}
		}
	}
	
	/// <summary>
	/// Freezes the round. It stops the clock and flash, stops the waves and ambient effects and the
	/// power button animation, then makes every bubble kinematic, pauses sauce explosions and SFX,
	/// and shows the Pause popup.
	/// </summary>
	private IEnumerator HandlePauseClicked() {
		startGameTimer = false;
		SaveController.Instance.setGamePaused(true);
		GameplayConstants.Instance.StopFlash();
		for(int i = 0; i < Waves.Length; i++) {
			Waves[i].renderer.material.SetFloat("_Speed", 0f);
		}
		for(int i = 0; i < WavesAnimators.Length; i++) {
			WavesAnimators[i].GetComponent<Animator>().enabled = false;
		}
		GameObject[] fizzyBubbles = GameObject.FindGameObjectsWithTag("FizzyBubble");
		foreach(GameObject go in fizzyBubbles) {
			go.GetComponent<ParticleSystem>().Pause();
		}
		GameObject[] caustics = GameObject.FindGameObjectsWithTag("Caustics");
		foreach(GameObject go in caustics) {
			go.GetComponent<MeshRenderer>().enabled = false;
		}
		
		PowerPlayerReadyParticle.Stop();
		PowerPlayerButton.transform.DOKill();
		PowerPlayerButton.transform.localScale = PowerPlayerButtonScale;
		
		// The frozen bubbles and the popup are handled on a later frame, after the input callback
		// that started the pause has returned.
		yield return new WaitForSeconds(0.001f);
		
		BottomBlocker.SetActive(true);
		GameObject[] bubbles = GameObject.FindGameObjectsWithTag("Bubble");
		foreach(GameObject go in bubbles) {
			Bubble b = null;
			b = go.GetComponent<Bubble>();
			if(b != null) {
				b.rigidbody2D.isKinematic = true;
				b.SetPause(true);
			}
		}
		
		GameObject[] volcanos = GameObject.FindGameObjectsWithTag("Danger");
		foreach(GameObject go in volcanos) {
			go.GetComponent<VolcanoSauceExplosion>().SetPause(true);
		}
		
		AudioController.PauseCategory("SFX", 0f);
		
		inputManager.SetActiveGamePlayControls(false);
		
		// Subscribed on every pause and removed in FinishedPause, so each resume runs
		// FinishedPause once.
		ScreenManager.Instance.PauseFinished += FinishedPause;
		ScreenManager.Instance.LeftGameplay += LeftGameplay;
		
		ScreenManager.Instance.ShowPopup("Pause");
		
		buttonLocked = false;
	}
	
	/// <summary>
	/// Resume from the Pause popup: the mirror of HandlePauseClicked. Ambient effects return only
	/// when alpha effects are not removed, and the power button's ready animation restarts if it
	/// was armed.
	/// </summary>
	private void FinishedPause() {
		// The flash was stopped on pause, so it restarts when the pause came in the last 5
		// seconds.
		if(currentTime <= 5f && currentTime > 0f) {
			GameplayConstants.Instance.StartFlash(); 
		}
		
		GameObject[] bubbles = GameObject.FindGameObjectsWithTag("Bubble");
		foreach(GameObject go in bubbles) {
			Bubble b = null;
			b = go.GetComponent<Bubble>();
			if(b != null) {
				b.rigidbody2D.isKinematic = false;
				b.SetPause(false);
			}
		}
		
		GameObject[] volcanos = GameObject.FindGameObjectsWithTag("Danger");
		foreach(GameObject go in volcanos) {
			go.GetComponent<VolcanoSauceExplosion>().SetPause(false);
		}
				
		ScreenManager.Instance.PauseFinished -= FinishedPause;
		ScreenManager.Instance.LeftGameplay -= LeftGameplay;
		
		AudioController.UnpauseCategory("SFX", 0f);
		
		inputManager.SetActiveGamePlayControls(true);
		startGameTimer = true;
		SaveController.Instance.setGamePaused(false);
		for(int i = 0; i < Waves.Length; i++) {
			Waves[i].renderer.material.SetFloat("_Speed", waveSpeeds[i]);
		}
		for(int i = 0; i < WavesAnimators.Length; i++) {
			WavesAnimators[i].GetComponent<Animator>().enabled = true;
		}
		if(!SaveController.Instance.GetRemoveAlpha()) {
			GameObject[] fizzyBubbles = GameObject.FindGameObjectsWithTag("FizzyBubble");
			foreach(GameObject go in fizzyBubbles) {
				go.GetComponent<ParticleSystem>().Play();
			}
			GameObject[] caustics = GameObject.FindGameObjectsWithTag("Caustics");
			foreach(GameObject go in caustics) {
				go.GetComponent<MeshRenderer>().enabled = true;
			}
		}
		
		if(PowerPlayerButton.controlIsEnabled) {
			PowerPlayerReadyParticle.Play();
			PowerPlayerButton.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 1f);
			PowerPlayerButton.transform.DOScale(new Vector3(-1.2f, 1.2f, 1.2f), 0.5f).SetLoops(-1, LoopType.Yoyo);
		}
		BottomBlocker.SetActive(false);
	}
	
	/// <summary>
	/// Called when the player quits from the Pause popup. It clears the board like the end of a
	/// round, then unfreezes the remaining bubbles and sauce explosions, SFX, waves and ambient
	/// effects that the pause froze.
	/// </summary>
	private void LeftGameplay() {
		bubbleManager.GameOver();
		GameObject[] bubbles = GameObject.FindGameObjectsWithTag("Bubble");
		foreach(GameObject go in bubbles) {
			Bubble b = null;
			b = go.GetComponent<Bubble>();
			if(b != null) {
				// Unmatched bubbles get their own LeftGameplay handling, and their Bubble
				// component is removed after 1 second. Everything else tagged Bubble is destroyed
				// at once.
				if(!b.GetMatched()) {
					Destroy(b, 1f);
					b.LeftGameplay();
				}
				else {
					Destroy(go);
				}
			}
			else {
				Destroy(go);
			}
		}
		
		GameObject[] volcanos = GameObject.FindGameObjectsWithTag("Danger");
		foreach(GameObject go in volcanos) {
			Destroy(go);
		}
		
		AudioController.UnpauseCategory("SFX", 0f);
		
		if(AudioController.IsPlaying("sfx_time_running_out_loop")) {
			AudioController.Stop("sfx_time_running_out_loop");
		}
		
		// The board is searched again so bubbles still present after the clean-up above are
		// unfrozen.
		GameObject[] actualBubbles = GameObject.FindGameObjectsWithTag("Bubble");
		foreach(GameObject go in actualBubbles) {
			Bubble b = null;
			b = go.GetComponent<Bubble>();
			if(b != null) {
				b.rigidbody2D.isKinematic = false;
				b.SetPause(false);
			}
		}
		
		GameObject[] remainingVolcanos = GameObject.FindGameObjectsWithTag("Danger");
		foreach(GameObject go in remainingVolcanos) {
			go.GetComponent<VolcanoSauceExplosion>().SetPause(false);
		}
		
		for(int i = 0; i < Waves.Length; i++) {
			Waves[i].renderer.material.SetFloat("_Speed", waveSpeeds[i]);
		}
		for(int i = 0; i < WavesAnimators.Length; i++) {
			WavesAnimators[i].GetComponent<Animator>().enabled = true;
		}
		
		if(!SaveController.Instance.GetRemoveAlpha()) {
			GameObject[] fizzyBubbles = GameObject.FindGameObjectsWithTag("FizzyBubble");
			foreach(GameObject go in fizzyBubbles) {
				go.GetComponent<ParticleSystem>().Play();
			}
			GameObject[] caustics = GameObject.FindGameObjectsWithTag("Caustics");
			foreach(GameObject go in caustics) {
				go.GetComponent<MeshRenderer>().enabled = true;
			}
		}
	}
	
	/// <summary>
	/// A sauce hit adds a flat 100 points and counts as one power-type bubble when its type
	/// matches. The HUD count-up runs for a fixed 0.075 seconds.
	/// </summary>
	public void AddVolcanoSauceScore(int type) {
		currentScore += volcanoSauceScore;
		
		if(type == powerPlayerIndex) {
			currentPowerPlayerMatchActivation++;
			
			float barFill = (float) (totalPowerPlayerMatchActivation - currentPowerPlayerMatchActivation) / (float) totalPowerPlayerMatchActivation;
			barFill = Mathf.Max(barFill, 0f);
			
			DOTween.To(()=> PowerPlayerCircleBar.mainTextureOffset, x=> PowerPlayerCircleBar.mainTextureOffset = x, new Vector2(barFill/2f, 0f), 0.5f);
			if(currentPowerPlayerMatchActivation >= totalPowerPlayerMatchActivation && !PowerPlayerButton.controlIsEnabled) {
				PowerPlayerButton.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 1f);
				PowerPlayerButton.transform.DOScale(new Vector3(-1.2f, 1.2f, 1.2f), 0.5f).SetLoops(-1, LoopType.Yoyo);
				AudioController.Play("sfx_power_player_ready");
				PowerPlayerReadyParticle.Play();
				PowerPlayerButton.controlIsEnabled = true;
			}
		}
		
		lerpScore = textScore;
		scoreAnimationTime = 0.075f;
		scoreTimer = 0f;
		animateScore = true;
	}
	
	/// <summary>
	/// Adds 250 points per bubble caught in the blast, so 4 bubbles give 1000. Each power-type
	/// bubble in the list advances the power bar once, and the floating total is clamped on screen
	/// like the match labels.
	/// </summary>
	public void AddBombScore(List<Bubble> bubbles, Vector3 pos, bool bomb) {
		currentScore += (bubbles.Count * bombScore);
		
		foreach(Bubble b in bubbles) {
			if(b.GetBubbleType() == powerPlayerIndex) {
				currentPowerPlayerMatchActivation++;
				
				float barFill = (float) (totalPowerPlayerMatchActivation - currentPowerPlayerMatchActivation) / (float) totalPowerPlayerMatchActivation;
				barFill = Mathf.Max(barFill, 0f);
				
				DOTween.To(()=> PowerPlayerCircleBar.mainTextureOffset, x=> PowerPlayerCircleBar.mainTextureOffset = x, new Vector2(barFill/2f, 0f), 0.5f);
				if(currentPowerPlayerMatchActivation >= totalPowerPlayerMatchActivation && !PowerPlayerButton.controlIsEnabled) {
					PowerPlayerButton.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 1f);
					PowerPlayerButton.transform.DOScale(new Vector3(-1.2f, 1.2f, 1.2f), 0.5f).SetLoops(-1, LoopType.Yoyo);
					AudioController.Play("sfx_power_player_ready");
					PowerPlayerReadyParticle.Play();
					PowerPlayerButton.controlIsEnabled = true;
				}
			}
		}
		
		GameObject multiplierScore = (GameObject) Instantiate(MultiplierScore);
		multiplierScore.transform.position = pos + new Vector3(0f, 0f, -4f);
		
		if(multiplierScore.transform.position.x > GameplayConstants.MULTIPLIER_TEXT_MAX_X - SaveController.Instance.GetScreenOffset()) {
			multiplierScore.transform.position = new Vector3(GameplayConstants.MULTIPLIER_TEXT_MAX_X - SaveController.Instance.GetScreenOffset(), multiplierScore.transform.position.y, multiplierScore.transform.position.z);
		}
		else if(multiplierScore.transform.position.x < -GameplayConstants.MULTIPLIER_TEXT_MAX_X + SaveController.Instance.GetScreenOffset()) {
			multiplierScore.transform.position = new Vector3(-GameplayConstants.MULTIPLIER_TEXT_MAX_X + SaveController.Instance.GetScreenOffset(), multiplierScore.transform.position.y, multiplierScore.transform.position.z);
		}
		
		multiplierScore.GetComponent<SpriteText>().Text = (bubbles.Count * bombScore).ToString("#,##0");
		multiplierScore.transform.DOMove(multiplierScore.transform.position + new Vector3(0f, 0.5f, 0f), 1f);
		multiplierScore.transform.DOScale(new Vector3(0.75f, 0.75f, 0.75f), 0.25f);
		SpriteText st = multiplierScore.GetComponent<SpriteText>();
		DOTween.To(()=> st.Color, x=> st.Color = x, new Color(1f, 1f, 1f, 0f), 0.5f).SetDelay(0.25f);
		Destroy(multiplierScore, 1.5f);
		
		lerpScore = textScore;
		scoreAnimationTime = 0.075f;
		scoreTimer = 0f;
		animateScore = true;
	}
	
	/// <summary>
	/// Ignored while the game is paused. Each wave is pushed 0.75 past its base speed in the
	/// direction of its current sign and raised to full height. Update then eases it back over 60
	/// seconds.
	/// </summary>
	public void ShookPhone(Vector3 input) {
		if(!SaveController.Instance.getGamePaused()) {
			didShakePhone = true;
			waveTimer = 0f;
			for(int i = 0; i < Waves.Length; i++) {
				// A wave with speed 0 or below gets base − 0.75, so waves moving the other way are
				// sped up in their own direction.
				if(Waves[i].renderer.material.GetFloat("_Speed") > 0f) {
					Waves[i].renderer.material.SetFloat("_Speed", waveSpeeds[i] + 0.75f);
				}
				else {
					Waves[i].renderer.material.SetFloat("_Speed", waveSpeeds[i] - 0.75f);
				}
				Waves[i].transform.localScale = new Vector3(Waves[i].transform.localScale.x, 1f, Waves[i].transform.localScale.z);
			}
		}
	}
	
	/// <summary>
	/// Cheat button input: the same press-and-release pattern, without a scale or sound effect.
	/// </summary>
	private void ScoreCheatDelegate(ref POINTER_INFO ptr) {
		if(!buttonLocked) {
			switch(ptr.evt) {
				case POINTER_INFO.INPUT_EVENT.PRESS:
					buttonPressed = true;
					break;
				case POINTER_INFO.INPUT_EVENT.RELEASE:
				case POINTER_INFO.INPUT_EVENT.TAP:
					if(buttonPressed) {
						buttonPressed = false;
						buttonLocked = true;
						StartCoroutine(HandleScoreCheatClicked());
					}
					break;
			}
		}
	}
	
	private IEnumerator HandleScoreCheatClicked() {
		yield return new WaitForSeconds(0.001f);
		// Adds 10000 points only when SaveController reports cheats on. The text is set directly,
		// with no separator and no count-up.
		if(SaveController.Instance.GetCheats()) {
			currentScore += 10000;
			ScoreText.Text = currentScore.ToString();
		}
		buttonLocked = false;
	}
	
	/// <summary>
	/// Time cheat button input, using the same shared press and lock flags.
	/// </summary>
	private void TimeCheatDelegate(ref POINTER_INFO ptr) {
		if(!buttonLocked) {
			switch(ptr.evt) {
				case POINTER_INFO.INPUT_EVENT.PRESS:
					buttonPressed = true;
					break;
				case POINTER_INFO.INPUT_EVENT.RELEASE:
				case POINTER_INFO.INPUT_EVENT.TAP:
					if(buttonPressed) {
						buttonPressed = false;
						buttonLocked = true;
						StartCoroutine(HandleTimeCheatClicked());
					}
					break;
			}
		}
	}
	
	/// <summary>
	/// Adds 10 seconds only when cheats are on. Update applies the dial and music bands on the next
	/// frame.
	/// </summary>
	private IEnumerator HandleTimeCheatClicked() {
		yield return new WaitForSeconds(0.001f);
		if(SaveController.Instance.GetCheats()) {
			currentTime += 10f;
			TimerText.Text = currentTime.ToString("#0");
		}
		buttonLocked = false;
	}
	
	/// <summary>
	/// Results screen button that opens the patty purchase flow, using the same press-and-release
	/// pattern.
	/// </summary>
	private void ResultsPurchaseKrabbyPattiesDelegate(ref POINTER_INFO ptr) {
		if(!buttonLocked) {
			switch(ptr.evt) {
				case POINTER_INFO.INPUT_EVENT.PRESS:
					ResultsPurchaseKrabbyPattiesButton.transform.localScale = ResultsPurchaseKrabbyPattiesScale * 0.8f;
					buttonPressed = true;
					AudioController.Play("sfx_general_button");
					break;
				case POINTER_INFO.INPUT_EVENT.RELEASE:
				case POINTER_INFO.INPUT_EVENT.TAP:
					if(buttonPressed) {
						buttonPressed = false;
						buttonLocked = true;
						StartCoroutine(HandleResultsPurchaseKrabbyPattiesClicked());
					}
					ResultsPurchaseKrabbyPattiesButton.transform.localScale = ResultsPurchaseKrabbyPattiesScale;
					break;
			}
		}
	}
	
	/// <summary>
	/// Requests two Upsight content placements, flags the patty menu as clicked in ScreenManager,
	/// then shows the Purchase popup on a later frame.
	/// </summary>
	private IEnumerator HandleResultsPurchaseKrabbyPattiesClicked() {		
		yield return new WaitForSeconds(0.001f);
		Upsight.sendContentRequest("add_krabby_patties_plus_or_menu", false, true, null);
		Upsight.sendContentRequest("add_krabby_patties_plus_only", false, true, null);
		
		ScreenManager.Instance.SetKPMenuClicked(true);
		
		yield return new WaitForSeconds(0.001f);
		ScreenManager.Instance.ShowPopup("Purchase");
		
		buttonLocked = false;
	}
}
