/*
 * Drives a character-selection carousel. Start moves owned players to the front of the player list
 * and builds one list entry per player. It also adds a copy of the last player in front and of the
 * first player at the end, so swipes can wrap. ListDelegate turns a horizontal swipe into a
 * one-step change of CurrentItem, and UpdateList recolors and scrolls to match. A tap on the
 * centered sprite either selects an owned player and moves to the Environment screen, or starts a
 * purchase through a confirmation popup whose answer HandleConfirmationFinished applies. All
 * button handlers share buttonPressed and buttonLocked: a press sets the first, the next release
 * or tap consumes it and sets the lock, and the coroutine that performs the action clears the
 * lock.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class PlayerMenu : MonoBehaviour
{
	/// <summary>
	/// Holds Players.Count + 2 entries: index 0 shows the last player, index i + 1 shows
	/// Players[i], and the final index shows Players[0] again.
	/// </summary>
	[SerializeField]
	private UIScrollList list;
	
	/// <summary>
	/// Sprite of the centered entry, reassigned whenever the current item changes; its bounds are
	/// the hit area for select and buy taps.
	/// </summary>
	[SerializeField]
	private SpriteRenderer SelectButton;
	
	/// <summary>
	/// Prefab instantiated for every carousel entry; the code expects its child 0 to contain
	/// Sprite, BuyItems and SelectItems children.
	/// </summary>
	[SerializeField]
	private GameObject ListObject;
	
	[SerializeField]
	private SpriteText Title;
	
	[SerializeField]
	private SpriteText Subtitle;
	
	[SerializeField]
	private SpriteText KrabbyPattyTotal;
	
	[SerializeField]
	private UIButton3D BackButton;
	
	/// <summary>
	/// Played after a confirmed purchase together with UnlockText, which is scaled to zero again
	/// once it has faded out.
	/// </summary>
	[SerializeField]
	private ParticleSystem UnlockParticle;
	
	[SerializeField]
	private SpriteText UnlockText;
	
	[SerializeField]
	private UIButton3D MenuButton;
	
	[SerializeField]
	private UIButton3D KrabbyPattyAddButton;
	
	[SerializeField]
	private UIButton3D GameCenterButton;
	
	/// <summary>
	/// Hidden in Init when SaveController reports GetRemoveAlpha.
	/// </summary>
	[SerializeField]
	private GameObject [] AlphaObjects;

	[SerializeField]
	private GameObject WeeklyObject;

	[SerializeField]
	private GameObject AllTimeObject;

	[SerializeField]
	private GameObject LevelUpObject;

	[SerializeField]
	private SpriteText WeeklyHeader;

	[SerializeField]
	private SpriteText AllTimeHeader;

	[SerializeField]
	private SpriteText WeeklyAmount;

	[SerializeField]
	private SpriteText AllTimeAmount;

	[SerializeField]
	private SpriteText CurrentLevelText;

	[SerializeField]
	private UIProgressBar LevelProgressBar;

	[SerializeField]
	private SpriteText CurrentExpText;

	[SerializeField]
	private GameObject ChooseContainer;

	[SerializeField]
	private GameObject ContainerBG;

	[SerializeField]
	private GameObject ContainerHeader;

	/// <summary>
	/// Replaces the GameCenterButton sprite in Start on Google builds; AmazonStoreSprite does the
	/// same on Amazon builds.
	/// </summary>
	[SerializeField]
	private Sprite GooglePlaySprite;
	
	[SerializeField]
	private Sprite AmazonStoreSprite;

	/// <summary>
	/// Reordered in Start so owned players come first; CurrentItem indexes it, one less than the
	/// matching index in list, buyItems and selectItems.
	/// </summary>
	private List<SaveController.Players> Players;
	
	/// <summary>
	/// Ids of the players the user owns; re-read from SaveController in Init and after each
	/// purchase.
	/// </summary>
	private List<int> UsersPlayers;
	
	private List<int> PlayerOrder;
	
	/// <summary>
	/// Parallel to the list entries: buyItems[n] and selectItems[n] are the purchase and selection
	/// panels of list item n, so index CurrentItem + 1 is the centered player.
	/// </summary>
	private List<GameObject> buyItems;
	
	private List<GameObject> selectItems;
	
	/// <summary>
	/// Screen-space distance from the press point that a drag must exceed to move by one entry.
	/// </summary>
	private int dragDistance = 100;
	
	/// <summary>
	/// Index into Players of the centered player, from 0 to list.Count - 3; wraps at both ends.
	/// </summary>
	private int CurrentItem;
	
	/// <summary>
	/// Rest scales captured in Start; pressed buttons are drawn at 0.8 times these and restored on
	/// release.
	/// </summary>
	private Vector3 ButtonScale;
	
	private Vector3 LockScale;
	
	private Vector3 BackButtonScale;
	
	private Vector3 InfoButtonScale;
	
	private Vector3 MenuButtonScale;
	
	private Vector3 CurrentItemSpriteScale;
	
	private Vector3 KrabbyPattyAddScale;
	
	private Vector3 GameCenterScale;
	
	private bool showPreview;
	
	/// <summary>
	/// Set on PRESS and cleared by UpdateList, so one press moves the carousel by at most one
	/// entry.
	/// </summary>
	private bool canDrag;
	
	private bool didDrag;
	
	private bool firstRun = true;
	
	/// <summary>
	/// Shared by every handler: set when an action starts and cleared by the coroutine that
	/// performs it, which blocks a second action in the meantime.
	/// </summary>
	private bool buttonLocked;
	
	/// <summary>
	/// Shared by every handler; set by a PRESS and consumed by the first following RELEASE,
	/// RELEASE_OFF or TAP, so one gesture triggers its action once.
	/// </summary>
	private bool buttonPressed;
	
	private int loopCounter;
	
	private int currentPatties;
	
	private int currentLevel;
	
	private int currentAllTime;
	
	private int currentWeekly;
	
	private int currentMonthly;

	/// <summary>
	/// Platform flags read once in Start; they choose the store button's sprite and the handler it
	/// opens, with Google checked before Amazon.
	/// </summary>
	private bool Google;

	private bool Amazon;

	private void Start ()
	{
		Google = SaveController.Instance.GetGoogle ();
		Amazon = SaveController.Instance.GetAmazon ();

		// Shifts the corner buttons outward by the screen offset; the store button moves by that
		// offset divided by 1.1.
		BackButton.transform.position = new Vector3 (BackButton.transform.position.x + SaveController.Instance.GetScreenOffset (), BackButton.transform.position.y, BackButton.transform.position.z);
		MenuButton.transform.position = new Vector3 (MenuButton.transform.position.x - SaveController.Instance.GetScreenOffset (), MenuButton.transform.position.y, MenuButton.transform.position.z);
		GameCenterButton.transform.position = new Vector3 (GameCenterButton.transform.position.x - SaveController.Instance.GetScreenOffset () / 1.1f, GameCenterButton.transform.position.y, GameCenterButton.transform.position.z);
		
		if (Amazon) {
			GameCenterButton.transform.GetComponent<SpriteRenderer> ().sprite = AmazonStoreSprite;
		}
		// When both flags are set this runs after the Amazon branch, so the Google sprite wins;
		// the add button is moved 0.5 units right.
		if (Google) {
			GameCenterButton.transform.GetComponent<SpriteRenderer> ().sprite = GooglePlaySprite;
			GameCenterButton.active = false;
			KrabbyPattyAddButton.transform.position = new Vector3 (KrabbyPattyAddButton.transform.position.x + 0.5f, KrabbyPattyAddButton.transform.position.y, KrabbyPattyAddButton.transform.position.z);
		} 

		// A zero-duration DOScale applies the screen scale immediately, to x and y only.
		WeeklyObject.transform.DOScale (new Vector3 (WeeklyObject.transform.localScale.x * SaveController.Instance.GetScreenScale (), WeeklyObject.transform.localScale.y * SaveController.Instance.GetScreenScale (), WeeklyObject.transform.localScale.z), 0.0f);
		AllTimeObject.transform.DOScale (new Vector3 (AllTimeObject.transform.localScale.x * SaveController.Instance.GetScreenScale (), AllTimeObject.transform.localScale.y * SaveController.Instance.GetScreenScale (), AllTimeObject.transform.localScale.z), 0.0f);
		LevelUpObject.transform.DOScale (new Vector3 (LevelUpObject.transform.localScale.x * SaveController.Instance.GetScreenScale (), LevelUpObject.transform.localScale.y * SaveController.Instance.GetScreenScale (), LevelUpObject.transform.localScale.z), 0.0f);
		WeeklyObject.transform.position = new Vector3 (WeeklyObject.transform.position.x + SaveController.Instance.GetScreenOffset2X () * 4, WeeklyObject.transform.position.y - SaveController.Instance.GetScreenOffset2Y () * 1.5f, WeeklyObject.transform.position.z);
		AllTimeObject.transform.position = new Vector3 (AllTimeObject.transform.position.x - SaveController.Instance.GetScreenOffset2X () * 2, AllTimeObject.transform.position.y - SaveController.Instance.GetScreenOffset2Y () * 1.5f, AllTimeObject.transform.position.z);
		LevelUpObject.transform.position = new Vector3 (LevelUpObject.transform.position.x + SaveController.Instance.GetScreenOffset2X () * 8, LevelUpObject.transform.position.y, LevelUpObject.transform.position.z);
		
		Title.Text = SaveController.Instance.GetText("selection_menu_title");
		// Keeps the displayed patty total in step after an in-app purchase.
		ScreenManager.Instance.PurchaseFinished += new Action<bool>(HandlePurchaseFinished);
		Subtitle.Text = SaveController.Instance.GetText("player_menu_title");
		UnlockText.Text = SaveController.Instance.GetText("unlocked");
		list.AddInputDelegate(ListDelegate);
		buyItems = new List<GameObject> ();
		selectItems = new List<GameObject> ();
		Players = SaveController.Instance.GetPlayers ();
		UsersPlayers = SaveController.Instance.GetUserPlayers ();
		// Moves owned players to the front of Players. UsersPlayers is walked from its end, and
		// each match is inserted at j, so owned players end up in reverse ownership order.
		// Example: UsersPlayers [0, 3] with Players ids [0, 1, 2, 3] gives [3, 0, 1, 2] after the
		// first pass, and the second pass keeps that order.
		int j = 0;
		for (int k = (UsersPlayers.Count - 1); k >= 0; k--) 
		{
			for (int l = 0; l < Players.Count; l++)
			{
				if (UsersPlayers [k] == Players [l].id)
				{
					SaveController.Players item = Players [l];
					Players.Remove (Players [l]);
					Players.Insert (j, item);
					j++;
					// Stops at the first match, because Remove and Insert have already shifted the
					// indices past l.
					break;
				}
			}
		}
		// Leading entry duplicating the last player, so the first real entry has a left-hand
		// neighbor; it is created inactive.
		list.AddItem((GameObject)Instantiate(ListObject));
		list.GetItem(list.Count-1).gameObject.SetActive(false);
		list.GetItem(list.Count-1).transform.GetChild (0).Find ("Sprite").GetComponent<SpriteRenderer>().sprite = Players[Players.Count-1].listImage;
		CurrentItemSpriteScale = list.GetItem(list.Count-1).transform.GetChild (0).Find ("Sprite").localScale;
		buyItems.Add(list.GetItem(list.Count-1).transform.GetChild (0).Find ("BuyItems").gameObject);
		buyItems[buyItems.Count-1].transform.Find("Title").GetComponent<SpriteText> ().Text = SaveController.Instance.GetText (Players [Players.Count - 1].playerName + "_menu_name");
		buyItems[buyItems.Count-1].transform.Find("Description").GetComponent<SpriteText> ().Text = SaveController.Instance.GetText (Players [Players.Count - 1].playerName + "_info");
		buyItems[buyItems.Count-1].transform.Find("Cost").Find("Price").GetComponent<SpriteText> ().Text = Players[Players.Count-1].cost.ToString ("#,##0");
		LockScale = buyItems[buyItems.Count-1].transform.Find("Lock").localScale;
		selectItems.Add (list.GetItem(list.Count-1).transform.GetChild (0).Find ("SelectItems").gameObject);
		selectItems[selectItems.Count-1].transform.Find("Title").GetComponent<SpriteText> ().Text = SaveController.Instance.GetText (Players [Players.Count - 1].playerName + "_menu_name");
		selectItems[selectItems.Count-1].transform.Find("Description").GetComponent<SpriteText> ().Text = SaveController.Instance.GetText (Players [Players.Count - 1].playerName + "_info");
		// Players the user does not own show the buy panel, and owned players show the select
		// panel. Every entry starts at half alpha, and only the centered one is later brightened.
		if (!UsersPlayers.Contains(Players[Players.Count-1].id)) {
			buyItems[buyItems.Count-1].SetActive (true);
			selectItems[selectItems.Count-1].SetActive (false);
			buyItems[buyItems.Count-1].transform.GetChild(0).GetComponent<SpriteText> ().Color = new Color (1f, 1f, 1f, 0.5f);
			buyItems[buyItems.Count-1].transform.GetChild(1).GetChild(0).GetComponent<SpriteText> ().Color = new Color (1f, 1f, 1f, 0.5f);
			buyItems[buyItems.Count-1].transform.GetChild(1).GetChild(1).GetComponent<SpriteRenderer> ().color = new Color (1f, 1f, 1f, 0.5f);
			buyItems[buyItems.Count-1].transform.GetChild(2).GetComponent<SpriteRenderer> ().color = new Color (1f, 1f, 1f, 0.5f);
		} else {
			buyItems[buyItems.Count-1].SetActive (false);
			selectItems[selectItems.Count-1].SetActive (true);
			selectItems[selectItems.Count-1].transform.GetChild(0).GetComponent<SpriteText> ().Color = new Color (1f, 1f, 1f, 0.5f);
		}
		list.GetItem(list.Count-1).transform.GetChild (0).Find ("Sprite").GetComponent<SpriteRenderer>().color = new Color (1f, 1f, 1f, 0.5f);
		
		// An id of -1 shows both panels, with the buy panel's cost, title and description hidden.
		if (Players[Players.Count-1].id == -1) {
			buyItems[buyItems.Count-1].transform.Find("Cost").gameObject.SetActive (false);
			buyItems[buyItems.Count-1].transform.Find("Title").gameObject.SetActive (false);
			buyItems[buyItems.Count-1].transform.Find("Description").gameObject.SetActive (false);
			buyItems[buyItems.Count-1].SetActive (true);
			selectItems[selectItems.Count-1].SetActive (true);
			selectItems[selectItems.Count-1].transform.GetChild(0).GetComponent<SpriteText> ().Color = new Color (1f, 1f, 1f, 0.5f);
		}
		// One entry per player, so list item i + 1 corresponds to Players[i]; the body repeats the
		// setup of the leading entry.
		for (int i = 0; i < Players.Count; i++) 
		{
			list.AddItem((GameObject)Instantiate(ListObject));
			list.GetItem(list.Count-1).transform.GetChild (0).Find ("Sprite").GetComponent<SpriteRenderer>().sprite = Players[i].listImage;
			buyItems.Add(list.GetItem(list.Count-1).transform.GetChild (0).Find ("BuyItems").gameObject);
			buyItems[buyItems.Count-1].transform.Find("Title").GetComponent<SpriteText> ().Text = SaveController.Instance.GetText (Players [i].playerName + "_menu_name");
			buyItems[buyItems.Count-1].transform.Find("Description").GetComponent<SpriteText> ().Text = SaveController.Instance.GetText (Players [i].playerName + "_info");
			buyItems[buyItems.Count-1].transform.Find("Cost").Find("Price").GetComponent<SpriteText> ().Text = Players[i].cost.ToString ("#,##0");
			selectItems.Add (list.GetItem(list.Count-1).transform.GetChild (0).Find ("SelectItems").gameObject);
			selectItems[selectItems.Count-1].transform.Find("Title").GetComponent<SpriteText> ().Text = SaveController.Instance.GetText (Players [i].playerName + "_menu_name");
			selectItems[selectItems.Count-1].transform.Find("Description").GetComponent<SpriteText> ().Text = SaveController.Instance.GetText (Players [i].playerName + "_info");
			if (!UsersPlayers.Contains(Players[i].id)) {
				buyItems[buyItems.Count-1].SetActive (true);
				selectItems[selectItems.Count-1].SetActive (false);
				buyItems[buyItems.Count-1].transform.GetChild(0).GetComponent<SpriteText> ().Color = new Color (1f, 1f, 1f, 0.5f);
				buyItems[buyItems.Count-1].transform.GetChild(1).GetChild(0).GetComponent<SpriteText> ().Color = new Color (1f, 1f, 1f, 0.5f);
				buyItems[buyItems.Count-1].transform.GetChild(1).GetChild(1).GetComponent<SpriteRenderer> ().color = new Color (1f, 1f, 1f, 0.5f);
				buyItems[buyItems.Count-1].transform.GetChild(2).GetComponent<SpriteRenderer> ().color = new Color (1f, 1f, 1f, 0.5f);
			} else {
				buyItems[buyItems.Count-1].SetActive (false);
				selectItems[selectItems.Count-1].SetActive (true);
				selectItems[selectItems.Count-1].transform.GetChild(0).GetComponent<SpriteText> ().Color = new Color (1f, 1f, 1f, 0.5f);
			}
			list.GetItem(list.Count-1).transform.GetChild (0).Find ("Sprite").GetComponent<SpriteRenderer>().color = new Color (1f, 1f, 1f, 0.5f);

			if (Players [i].id == -1) 
			{
				buyItems[buyItems.Count-1].transform.Find("Cost").gameObject.SetActive (false);
				buyItems[buyItems.Count-1].transform.Find("Title").gameObject.SetActive (false);
				buyItems[buyItems.Count-1].transform.Find("Description").gameObject.SetActive (false);
				buyItems[buyItems.Count-1].SetActive (true);
				selectItems[selectItems.Count-1].SetActive (true);
				selectItems[selectItems.Count-1].transform.GetChild(0).GetComponent<SpriteText> ().Color = new Color (1f, 1f, 1f, 0.5f);
			}
		}
		// Trailing entry duplicating Players[0], giving the last player a right-hand neighbor.
		list.AddItem((GameObject)Instantiate(ListObject));
		list.GetItem(list.Count-1).transform.GetChild (0).Find ("Sprite").GetComponent<SpriteRenderer>().sprite = Players[0].listImage;
		buyItems.Add(list.GetItem(list.Count-1).transform.GetChild (0).Find ("BuyItems").gameObject);
		buyItems[buyItems.Count-1].transform.Find("Title").GetComponent<SpriteText> ().Text = SaveController.Instance.GetText (Players [0].playerName + "_menu_name");
		buyItems[buyItems.Count-1].transform.Find("Description").GetComponent<SpriteText> ().Text = SaveController.Instance.GetText (Players [0].playerName + "_info");
		buyItems[buyItems.Count-1].transform.Find("Cost").Find("Price").GetComponent<SpriteText> ().Text = Players[0].cost.ToString ("#,##0");
		selectItems.Add (list.GetItem(list.Count-1).transform.GetChild (0).Find ("SelectItems").gameObject);
		selectItems[selectItems.Count-1].transform.Find("Title").GetComponent<SpriteText> ().Text = SaveController.Instance.GetText (Players [0].playerName + "_menu_name");
		selectItems[selectItems.Count-1].transform.Find("Description").GetComponent<SpriteText> ().Text = SaveController.Instance.GetText (Players [0].playerName + "_info");
		if (!UsersPlayers.Contains(Players[0].id)) {
			buyItems[buyItems.Count-1].SetActive (true);
			selectItems[selectItems.Count-1].SetActive (false);
			buyItems[buyItems.Count-1].transform.GetChild(0).GetComponent<SpriteText> ().Color = new Color (1f, 1f, 1f, 0.5f);
			buyItems[buyItems.Count-1].transform.GetChild(1).GetChild(0).GetComponent<SpriteText> ().Color = new Color (1f, 1f, 1f, 0.5f);
			buyItems[buyItems.Count-1].transform.GetChild(1).GetChild(1).GetComponent<SpriteRenderer> ().color = new Color (1f, 1f, 1f, 0.5f);
			buyItems[buyItems.Count-1].transform.GetChild(2).GetComponent<SpriteRenderer> ().color = new Color (1f, 1f, 1f, 0.5f);
		} else {
			buyItems[buyItems.Count-1].SetActive (false);
			selectItems[selectItems.Count-1].SetActive (true);
			selectItems[selectItems.Count-1].transform.GetChild(0).GetComponent<SpriteText> ().Color = new Color (1f, 1f, 1f, 0.5f);
		}
		list.GetItem(list.Count-1).transform.GetChild (0).Find ("Sprite").GetComponent<SpriteRenderer>().color = new Color (1f, 1f, 1f, 0.5f);

		// Centers Players[0] and forces its select panel visible whatever its ownership;
		// UpdateList later sets panels by ownership.
		list.ScrollToItem(1, 0);
		buyItems[1].SetActive(false);
		selectItems[1].SetActive(true);
		CurrentItem = 0;
		// Only the centered entry is drawn at full alpha.
		list.GetItem(CurrentItem+1).transform.GetChild (0).Find ("Sprite").GetComponent<SpriteRenderer>().color = new Color (1f, 1f, 1f, 1f);
		selectItems[CurrentItem+1].transform.GetChild(0).GetComponent<SpriteText> ().Color = new Color (1f, 1f, 1f, 1f);
		SelectButton = list.GetItem(CurrentItem+1).transform.GetChild (0).Find ("Sprite").GetComponent<SpriteRenderer>();

		// The rest scales must be captured here, before any press can shrink the buttons.
		BackButton.AddInputDelegate(BackDelegate); //BACK BUTTON
		BackButtonScale = BackButton.transform.localScale;
		MenuButton.AddInputDelegate(MenuDelegate);
		MenuButtonScale = MenuButton.transform.localScale;
		KrabbyPattyAddButton.AddInputDelegate(KrabbyPattyAddDelegate);
		KrabbyPattyAddScale = KrabbyPattyAddButton.transform.localScale;
		GameCenterButton.AddInputDelegate(GameCenterDelegate);
		GameCenterScale = GameCenterButton.transform.localScale;
		ButtonScale = SelectButton.transform.localScale;
		// Passing 1 makes the intro coroutine snap back to the first real entry once its animation
		// has played.
		StartCoroutine(PlaySwoopAnimations (1));

		// A user with no experience, no patties and at most one player and one environment sees
		// the IAP popup; anyone else is granted any pending free patties here.
		if (SaveController.Instance.GetCurrentEXP () == 0 && SaveController.Instance.GetCurrentPatties () == 0 && SaveController.Instance.GetUserPlayers ().Count < 2 && SaveController.Instance.GetUserEnvironments().Count < 2) {
			ScreenManager.Instance.ShowPopup ("IAPNotification");
		} else {
			Debug.Log ("MY CURRENT FREE KRABBY PATTIES INSIDE PLAYER MENU ARE: " + SaveController.Instance.GetFreeKrabbyPatties());
			if (SaveController.Instance.GetFreeKrabbyPatties () > 0) {
				Debug.Log ("It does have freeKrabbyPatties");
				SaveController.Instance.RewardFreeKrabbyPatties ();
			}
		}
	}

	/// <summary>
	/// Puts the three containers at their start positions and enables their Animators for 0.4
	/// seconds, then disables them again. Afterwards it installs SnapDone, snaps the list to entry
	/// c and resizes the back button's collider.
	/// </summary>
	private IEnumerator PlaySwoopAnimations(int c) {
		ChooseContainer.transform.localPosition = new Vector3 (7, 0, -1);
		ContainerBG.transform.localPosition = new Vector3 (0, -9.586365f, 0);
		ContainerHeader.transform.localPosition = new Vector3 (-7.750532f, 2.687195f, -1);
		yield return new WaitForSeconds (0.05f);
		ChooseContainer.GetComponent<Animator> ().enabled = true;
		ContainerBG.GetComponent<Animator> ().enabled = true;
		ContainerHeader.GetComponent<Animator> ().enabled = true;
		yield return new WaitForSeconds (0.4f);
		ChooseContainer.GetComponent<Animator> ().enabled = false;
		ContainerBG.GetComponent<Animator> ().enabled = false;
		ContainerHeader.GetComponent<Animator> ().enabled = false;

		// The snap callback is assigned only here, after the intro; Init clears it before its own
		// instant scroll.
		list.snapDoneDelegate = SnapDone;
		list.ScrollToItem (c, 0.0f);
		((BoxCollider)BackButton.collider).size = new Vector3 (2.0f, 2.0f, 0.2f);
	}

	/// <summary>
	/// Restarts the selection-clearing coroutine on each snap; both calls use the string name,
	/// because StopCoroutine by name only stops coroutines started by name.
	/// </summary>
	private void SnapDone(IUIListObject obj)
	{
		StopCoroutine ("HandlePreviewClicked");
		StartCoroutine ("HandlePreviewClicked");
	}
	
	private void Update ()
	{
		// Escape goes back only while no popup is open; it does not check buttonLocked.
		if (!ScreenManager.Instance.PopupActive()) {
			if (Input.GetKeyDown(KeyCode.Escape)) {
				StartCoroutine(HandleBackClicked());
			}
		}
		// Widens the character spacing as the total grows: below 100 uses 1.1, 100 to 999 uses
		// 1.2, and 1000 or more uses 1.3. The total is re-read every frame and shown with group
		// separators, so 12345 becomes 12,345 in a culture that groups with commas.
		if (SaveController.Instance.GetCurrentPatties() < 100)
		{
			KrabbyPattyTotal.CharacterSpacing = 1.1f;
		}
		else if (SaveController.Instance.GetCurrentPatties() < 1000)
		{
			KrabbyPattyTotal.CharacterSpacing = 1.2f;
		}
		else
		{
			KrabbyPattyTotal.CharacterSpacing = 1.3f;
		}
		KrabbyPattyTotal.Text = SaveController.Instance.GetCurrentPatties ().ToString ("#,##0");
	}
	
	/// <summary>
	/// Waits at least a frame, then clears the list selection that UpdateList set.
	/// </summary>
	private IEnumerator HandlePreviewClicked()
	{
		yield return new WaitForSeconds(0.001f);
		list.SelectedItem = null;
	}
		
	/// <summary>
	/// Handles touches on the carousel. PRESS arms the select sprite and dragging; DRAG moves one
	/// entry per press; TAP and the release events act on the centered player.
	/// </summary>
	private void ListDelegate(ref POINTER_INFO ptr)
	{
		switch (ptr.evt)
		{
		case POINTER_INFO.INPUT_EVENT.PRESS:
			canDrag = true;
			didDrag = false;
			// A press counts only inside the sprite's bounds inset by 0.25 world units on each
			// side, and never on an entry whose title equals the ComingSoon text. The release
			// cases test the full bounds.
			if (SelectButton.bounds.max.x - 0.25 > Camera.main.ScreenToWorldPoint (ptr.devicePos).x && SelectButton.bounds.min.x + 0.25 < Camera.main.ScreenToWorldPoint(ptr.devicePos).x && SelectButton.bounds.max.y - 0.25 > Camera.main.ScreenToWorldPoint(ptr.devicePos).y && SelectButton.bounds.min.y + 0.25 < Camera.main.ScreenToWorldPoint(ptr.devicePos).y && list.GetItem(CurrentItem+1).transform.GetChild(0).GetChild(1).Find("Title").GetComponent<SpriteText>().Text != SaveController.Instance.GetText("ComingSoon_menu_name")) 
			{
				SelectButton.transform.localScale = ButtonScale * 0.8f;
				buttonPressed = true;
			}
			break;
		case POINTER_INFO.INPUT_EVENT.DRAG:
			if (canDrag) {
				// A drag more than dragDistance left of the press point advances. CurrentItem
				// wraps from list.Count - 3, the last player, back to 0; with 5 players list.Count
				// is 7, so CurrentItem 4 becomes 0.
				if (ptr.devicePos.x < ptr.origPos.x - dragDistance) {
					if (buttonPressed) {
						buttonPressed = false;
						SelectButton.transform.localScale = ButtonScale;
					}
					didDrag = true;
					AudioController.Play("sfx_menu_woosh");
					// Activates the entry being left before moving.
					list.GetItem(CurrentItem+1).gameObject.SetActive(true);
					loopCounter ++;
					if (CurrentItem < list.Count-3) {
						CurrentItem++;
					} else {
						CurrentItem = 0;
					}
					UpdateList ();
				} else if (ptr.devicePos.x > ptr.origPos.x + dragDistance) {
					if (buttonPressed) {
						buttonPressed = false;
						SelectButton.transform.localScale = ButtonScale;
					}
					didDrag = true;
					AudioController.Play("sfx_menu_woosh");
					list.GetItem(CurrentItem+1).gameObject.SetActive(true);
					loopCounter --;
					if (CurrentItem > 0) {
						CurrentItem--;
					} else {
						CurrentItem = list.Count - 3;
					}	
					UpdateList ();
				}
			}
			break;
		// TAP, RELEASE and RELEASE_OFF are handled identically, and each clears buttonPressed, so
		// only the first of them in a gesture acts. An owned player is passed to ScreenManager and
		// the screen moves on; any other player goes to the purchase flow.
		case POINTER_INFO.INPUT_EVENT.TAP:
			if (SelectButton.bounds.max.x > Camera.main.ScreenToWorldPoint (ptr.devicePos).x && SelectButton.bounds.min.x < Camera.main.ScreenToWorldPoint(ptr.devicePos).x && SelectButton.bounds.max.y > Camera.main.ScreenToWorldPoint(ptr.devicePos).y && SelectButton.bounds.min.y < Camera.main.ScreenToWorldPoint(ptr.devicePos).y)
			{
				// Players[CurrentItem] is the centered player, shown by list item CurrentItem + 1.
				if (UsersPlayers.Contains(Players[CurrentItem].id))
				{
					if (!buttonLocked && buttonPressed) 
					{
						buttonPressed = false;
						buttonLocked = true;
						SelectButton.transform.localScale = ButtonScale;
						AudioController.Play ("sfx_general_button");
						ScreenManager.Instance.SetPlayer (Players [CurrentItem].playerName, Players [CurrentItem].activation);
						StartCoroutine (HandleSelectClicked ());
					}
				} 
				else 
				{
					if (!buttonLocked && buttonPressed) 
					{
						buttonPressed = false;
						buttonLocked = true;
						SelectButton.transform.localScale = ButtonScale;
						AudioController.Play ("sfx_general_button");
						StartCoroutine (HandleBuyClicked ());
					}
				}
			}
			else 
			{
				// Releasing outside the sprite cancels the press and restores its scale.
				buttonPressed = false;
				SelectButton.transform.localScale = ButtonScale;
			}
			break;
		// Same handling as TAP.
		case POINTER_INFO.INPUT_EVENT.RELEASE:
			if (SelectButton.bounds.max.x > Camera.main.ScreenToWorldPoint (ptr.devicePos).x && SelectButton.bounds.min.x < Camera.main.ScreenToWorldPoint(ptr.devicePos).x && SelectButton.bounds.max.y > Camera.main.ScreenToWorldPoint(ptr.devicePos).y && SelectButton.bounds.min.y < Camera.main.ScreenToWorldPoint(ptr.devicePos).y)
			{
				if (UsersPlayers.Contains(Players[CurrentItem].id))
				{
					if (!buttonLocked && buttonPressed) 
					{
						buttonPressed = false;
						buttonLocked = true;
						SelectButton.transform.localScale = ButtonScale;
						AudioController.Play ("sfx_general_button");
						ScreenManager.Instance.SetPlayer (Players [CurrentItem].playerName, Players [CurrentItem].activation);
						StartCoroutine (HandleSelectClicked ());
					}
				} 
				else 
				{
					if (!buttonLocked && buttonPressed) 
					{
						buttonPressed = false;
						buttonLocked = true;
						SelectButton.transform.localScale = ButtonScale;
						AudioController.Play ("sfx_general_button");
						StartCoroutine (HandleBuyClicked ());
					}
				}
			}
			else 
			{
				buttonPressed = false;
				SelectButton.transform.localScale = ButtonScale;
			}
			break;
		// Same handling as TAP, for a release that ends off the list.
		case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
			if (SelectButton.bounds.max.x > Camera.main.ScreenToWorldPoint (ptr.devicePos).x && SelectButton.bounds.min.x < Camera.main.ScreenToWorldPoint(ptr.devicePos).x && SelectButton.bounds.max.y > Camera.main.ScreenToWorldPoint(ptr.devicePos).y && SelectButton.bounds.min.y < Camera.main.ScreenToWorldPoint(ptr.devicePos).y)
			{
				if (UsersPlayers.Contains(Players[CurrentItem].id))
				{
					if (!buttonLocked && buttonPressed) 
					{
						buttonPressed = false;
						buttonLocked = true;
						SelectButton.transform.localScale = ButtonScale;
						AudioController.Play ("sfx_general_button");
						ScreenManager.Instance.SetPlayer (Players [CurrentItem].playerName, Players [CurrentItem].activation);
						StartCoroutine (HandleSelectClicked ());
					}
				} 
				else 
				{
					if (!buttonLocked && buttonPressed) 
					{
						buttonPressed = false;
						buttonLocked = true;
						SelectButton.transform.localScale = ButtonScale;
						AudioController.Play ("sfx_general_button");
						StartCoroutine (HandleBuyClicked ());
					}
				}
			}
			else 
			{
				buttonPressed = false;
				SelectButton.transform.localScale = ButtonScale;
			}
			break;
		}
	}
	
	/// <summary>
	/// Recolors the three entries around the center: list items CurrentItem and CurrentItem + 2 at
	/// half alpha, and CurrentItem + 1 at full alpha. CurrentItem is at most list.Count - 3, so
	/// CurrentItem + 2 is at most the final index, which the duplicate entries fill.
	/// </summary>
	private void UpdateList()
	{
		// Cancelling the pending click before restarting it means rapid swipes play a single
		// click, 0.25 seconds after the last swipe.
		StopCoroutine ("PlayMenuClickSFX");
		Debug.Log ("UpdateList");
		list.SelectedItem = list.GetItem(CurrentItem+1);
		SelectButton = list.GetItem(CurrentItem+1).transform.GetChild (0).Find ("Sprite").GetComponent<SpriteRenderer>();
		buyItems[CurrentItem].transform.GetChild(0).GetComponent<SpriteText> ().Color = new Color (1f, 1f, 1f, 0.5f);
		buyItems[CurrentItem].transform.GetChild(1).GetChild(0).GetComponent<SpriteText> ().Color = new Color (1f, 1f, 1f, 0.5f);
		buyItems[CurrentItem].transform.GetChild(1).GetChild(1).GetComponent<SpriteRenderer> ().color = new Color (1f, 1f, 1f, 0.5f);
		buyItems[CurrentItem].transform.GetChild(2).GetComponent<SpriteRenderer> ().color = new Color (1f, 1f, 1f, 0.5f);
		selectItems[CurrentItem].transform.GetChild(0).GetComponent<SpriteText> ().Color = new Color (1f, 1f, 1f, 0.5f);
		list.GetItem(CurrentItem).transform.GetChild (0).Find ("Sprite").GetComponent<SpriteRenderer>().color = new Color (1f, 1f, 1f, 0.5f);

		buyItems[CurrentItem+1].transform.GetChild(0).GetComponent<SpriteText> ().Color = new Color (1f, 1f, 1f, 1f);
		buyItems[CurrentItem+1].transform.GetChild(1).GetChild(0).GetComponent<SpriteText> ().Color = new Color (1f, 1f, 1f, 1f);
		buyItems[CurrentItem+1].transform.GetChild(1).GetChild(1).GetComponent<SpriteRenderer> ().color = new Color (1f, 1f, 1f, 1f);
		buyItems[CurrentItem+1].transform.GetChild(2).GetComponent<SpriteRenderer> ().color = new Color (1f, 1f, 1f, 1f);
		selectItems[CurrentItem+1].transform.GetChild(0).GetComponent<SpriteText> ().Color = new Color (1f, 1f, 1f, 1f);
		list.GetItem(CurrentItem+1).transform.GetChild (0).Find ("Sprite").GetComponent<SpriteRenderer>().color = new Color (1f, 1f, 1f, 1f);

		buyItems[CurrentItem+2].transform.GetChild(0).GetComponent<SpriteText> ().Color = new Color (1f, 1f, 1f, 0.5f);
		buyItems[CurrentItem+2].transform.GetChild(1).GetChild(0).GetComponent<SpriteText> ().Color = new Color (1f, 1f, 1f, 0.5f);
		buyItems[CurrentItem+2].transform.GetChild(1).GetChild(1).GetComponent<SpriteRenderer> ().color = new Color (1f, 1f, 1f, 0.5f);
		buyItems[CurrentItem+2].transform.GetChild(2).GetComponent<SpriteRenderer> ().color = new Color (1f, 1f, 1f, 0.5f);
		selectItems[CurrentItem+2].transform.GetChild(0).GetComponent<SpriteText> ().Color = new Color (1f, 1f, 1f, 0.5f);
		list.GetItem(CurrentItem+2).transform.GetChild (0).Find ("Sprite").GetComponent<SpriteRenderer>().color = new Color (1f, 1f, 1f, 0.5f);

		// Elastic scroll of 0.5 seconds to the new center.
		list.ScrollToItem (CurrentItem + 1, 0.5f, EZAnimation.EASING_TYPE.ElasticOut);
		StartCoroutine ("PlayMenuClickSFX");
		// A new press is required before the next move.
		canDrag = false;
		// Ownership decides the panels, except that id -1 always shows both.
		if (Players [CurrentItem].id != -1) {
			if (!UsersPlayers.Contains (Players [CurrentItem].id)) {
				buyItems[CurrentItem+1].SetActive(true);
				selectItems[CurrentItem+1].SetActive(false);
			} else {
				buyItems[CurrentItem+1].SetActive(false);
				selectItems[CurrentItem+1].SetActive(true);
			}
		} else {
			buyItems[CurrentItem+1].SetActive(true);
			selectItems[CurrentItem+1].SetActive(true);
		}
	}
	
	private IEnumerator PlayMenuClickSFX()
	{
		yield return new WaitForSeconds (0.25f);
		AudioController.Play ("sfx_menu_click");
	}
	
	/// <summary>
	/// After a short wait, switches to the Environment screen and then releases the lock.
	/// </summary>
	private IEnumerator HandleSelectClicked()
	{
		yield return new WaitForSeconds(0.001f);
		ScreenManager.Instance.GoToScreen("Environment");
		buttonLocked = false;
	}
	
	/// <summary>
	/// A player is affordable when the patties are at least the cost, so 500 patties buy a
	/// 500-patty player. Then it subscribes to ConfirmationFinished and shows the Confirmation
	/// popup with the name and cost. Otherwise it sends an Upsight content request and opens the
	/// Purchase popup. The lock is released either way, before the popup answers.
	/// </summary>
	private IEnumerator HandleBuyClicked()
	{
		yield return new WaitForSeconds(0.001f);
		if (SaveController.Instance.GetCurrentPatties() >= Players[CurrentItem].cost)
		{
			ScreenManager.Instance.ConfirmationFinished +=
				new Action<bool>(HandleConfirmationFinished);
			ScreenManager.Instance.SetConfirmObject (Players[CurrentItem].name);
			ScreenManager.Instance.SetConfirmAmount (Players[CurrentItem].cost);
			ScreenManager.Instance.ShowPopup("Confirmation");
		} else {
			Upsight.sendContentRequest("buy_button_not_enough_patties", false, true, null);
			ScreenManager.Instance.ShowPopup("Purchase");
		}
		buttonLocked = false;
	}
	
	/// <summary>
	/// Unsubscribes first, so each Confirmation popup delivers one result; removing a new Action
	/// works because delegates compare equal by target and method.
	/// </summary>
	private void HandleConfirmationFinished(bool confirmed)
	{
		ScreenManager.Instance.ConfirmationFinished -=
			new Action<bool>(HandleConfirmationFinished);
		
		if (confirmed)
		{
			int tempWeekly;
			int tempMonthly;
			int tempAll;
			// Only the all-time score goes into the event; the weekly and monthly values are read
			// and dropped.
			SaveController.Instance.GetHighScores(out tempWeekly, out tempMonthly, out tempAll);
			// Builds a DeltaDNA transaction that spends the player's cost in krabby_patties and
			// receives one character item.
			var productsSpent = new DeltaDNA.ProductBuilder()
				.AddVirtualCurrency("krabby_patties", "PREMIUM", Players[CurrentItem].cost);
			var productsReceived = new DeltaDNA.ProductBuilder()
				.AddItem(Players[CurrentItem].name, "CHARACTER", 1);
			var eventBuilder = new DeltaDNA.EventBuilder()
				.AddParam("productsSpent", productsSpent)
					.AddParam("productsReceived", productsReceived)
					.AddParam("transactionType", "PURCHASE")
					.AddParam("userScore", tempAll)
					.AddParam("userLevel", SaveController.Instance.GetLevel())
					.AddParam("userXP", SaveController.Instance.GetCurrentPatties())
					.AddParam("transactionName", "virtual_purchase");
			DeltaDNA.SDK.Instance.TriggerEvent("transaction", eventBuilder);
			// BoughtItem runs after the event is triggered; ownership is then re-read rather than
			// assumed, and the panels follow it.
			SaveController.Instance.BoughtItem(true, Players[CurrentItem].cost, Players[CurrentItem].id);
			KrabbyPattyTotal.Text = SaveController.Instance.GetCurrentPatties().ToString();
			UsersPlayers = SaveController.Instance.GetUserPlayers();
			if (!UsersPlayers.Contains(Players[CurrentItem].id)) {
				buyItems[CurrentItem+1].SetActive(true);
				selectItems[CurrentItem+1].SetActive(false);
			} else {
				buyItems[CurrentItem+1].SetActive(false);
				selectItems[CurrentItem+1].SetActive(true);
				// Pulses the select sprite between its rest scale and 0.8 times that, for 50 yoyo
				// loops of 0.5 seconds each.
				SelectButton.transform.DOScale(ButtonScale * 0.8f, 0.5f).SetLoops(50, LoopType.Yoyo).SetEase(Ease.Unset);
				
				// The last player is also shown by the leading duplicate at list index 0, so that
				// entry's panels are updated as well.
				if (CurrentItem >= list.Count - 3) {
					buyItems[0].SetActive(false);
					selectItems[0].SetActive(true);
				}
			}
			// The label fades in over 0.5 seconds, then after a 1 second delay fades out over 0.25
			// seconds; the completion callback hides it by zeroing its scale.
			AudioController.Play("sfx_unlocked");
			UnlockParticle.Play ();
			UnlockText.transform.DOScale (Vector3.one, 0.5f);
			UnlockText.Color = new Color (1f, 1f, 1f);
			DOTween.To(() => UnlockText.Color, x => UnlockText.Color = x, new Color(1f, 1f, 1f, 1f), 0.5f);
			DOTween.To(() => UnlockText.Color, x => UnlockText.Color = x, new Color(1f, 1f, 1f, 0f), 0.25f).SetDelay(1f).OnComplete (() => {
				FinishedUnlockParticle ();
			});
		}
	}
	
	private void FinishedUnlockParticle()
	{
		UnlockText.transform.localScale = Vector3.zero;
	}
	
	/// <summary>
	/// Ignores the purchase result and only refreshes the total.
	/// </summary>
	private void HandlePurchaseFinished(bool purchased)
	{
		KrabbyPattyTotal.Text = SaveController.Instance.GetCurrentPatties ().ToString ("#,##0");
	}
	
	public void HandleBack()
	{
		
	}
	
	/// <summary>
	/// Refreshes the screen. It grants pending free patties if no popup is open, re-reads owned
	/// players and restarts the intro at the current entry. It then fills in the scores and level
	/// progress.
	/// </summary>
	public void Init(){
		if (!ScreenManager.Instance.PopupActive()) {
			if (SaveController.Instance.GetFreeKrabbyPatties () > 0) {
				Debug.Log ("It does have freeKrabbyPatties");
				SaveController.Instance.RewardFreeKrabbyPatties ();
			}
		}
		firstRun = true;
		KrabbyPattyTotal.Text = SaveController.Instance.GetCurrentPatties ().ToString ("#,##0");
		UsersPlayers = SaveController.Instance.GetUserPlayers ();
		// Clearing the snap callback keeps this instant scroll from calling SnapDone;
		// PlaySwoopAnimations assigns it again.
		list.snapDoneDelegate = null;
		list.ScrollToItem (CurrentItem + 1, 0.0f);
		StartCoroutine (PlaySwoopAnimations (CurrentItem + 1));

		if (SaveController.Instance.GetRemoveAlpha ()) {
			for (int i = 0; i < AlphaObjects.Length; i++) {
				AlphaObjects [i].SetActive (false);
			}
		}

		// For a pending unlock k from 0 to 3, j counts the owned ids from 1 to k, and CurrentItem
		// becomes k + UsersPlayers.Count - j. Example: k 2 and UsersPlayers [0, 2] give j 1, from
		// id 2, so CurrentItem is 2 + 2 - 1 = 3.
		int j = 0;
		int k = SaveController.Instance.GetCurrentNewUnlock ();
		if (k >= 0 && k < 4)
		{
			for (int l = 1; l < Players.Count; l++) 
			{
				if (UsersPlayers.Contains(l))
				{
					if (l < (k+1))
					{
						j++;
					}
				}
			}
			CurrentItem = k+UsersPlayers.Count-j;
			list.ScrollToItem (CurrentItem + 1, 0.0f);
			// Starts another intro toward the new target and recolors around it; the unlock is
			// then reset, so it applies only once.
			StartCoroutine (PlaySwoopAnimations (CurrentItem + 1));
			UpdateList ();
			SaveController.Instance.ResetCurrentNewUnlock();
		}

		WeeklyHeader.Text = SaveController.Instance.GetText ("highscore_4");
		AllTimeHeader.Text = SaveController.Instance.GetText ("highscore_6");
		SaveController.Instance.GetHighScores (out currentWeekly, out currentMonthly, out currentAllTime);
		WeeklyAmount.Text = currentWeekly.ToString ("#,##0");
		AllTimeAmount.Text = currentAllTime.ToString ("#,##0");
		CurrentLevelText.Text = SaveController.Instance.GetLevel ().ToString ();
		// Progress is current experience times GetEXPIncrement(0, false). Exactly 1 is shown as
		// 0.99, so the label reads 99% rather than 100%. The label rounds, so 0.456 gives 46%.
		LevelProgressBar.Value = SaveController.Instance.GetCurrentEXP () * SaveController.Instance.GetEXPIncrement (0, false);
		if (LevelProgressBar.Value == 1) 
		{
			LevelProgressBar.Value = 0.99f;
		}
		CurrentExpText.Text = (LevelProgressBar.Value * 100).ToString ("##0") + "%";
	}
	
	/// <summary>
	/// Ignored while locked. A press shrinks the button and plays the click; a RELEASE or TAP after
	/// that press restores the scale, locks input and starts the back action.
	/// </summary>
	private void BackDelegate(ref POINTER_INFO ptr)
	{
		if (!buttonLocked) {
			switch (ptr.evt) {
			case POINTER_INFO.INPUT_EVENT.PRESS:
				BackButton.transform.localScale = BackButtonScale * 0.8f;
				buttonPressed = true;
				AudioController.Play ("sfx_general_button");
				break;
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.TAP:
				if (buttonPressed){
					buttonPressed = false;
					buttonLocked = true;
					BackButton.transform.localScale = BackButtonScale;
					StartCoroutine(HandleBackClicked ());
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// Clears the lock before switching to Splash, whereas the other handlers clear it after their
	/// action.
	/// </summary>
	private IEnumerator HandleBackClicked()
	{	
		yield return new WaitForSeconds (0.001f);
		buttonLocked = false;
		ScreenManager.Instance.GoToScreen("Splash");
	}
	
	/// <summary>
	/// Same press and release pattern without a scale change; opens the player info popup.
	/// </summary>
	private void InfoDelegate(ref POINTER_INFO ptr)
	{
		if (!buttonLocked) {
			switch (ptr.evt) {
			case POINTER_INFO.INPUT_EVENT.PRESS:
				buttonPressed = true;
				AudioController.Play ("sfx_general_button");
				break;
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.TAP:
				if (buttonPressed){
					buttonPressed = false;
					buttonLocked = true;
					StartCoroutine(HandleInfoClicked ());
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// Shows info for Players[CurrentItem], the centered player.
	/// </summary>
	private IEnumerator HandleInfoClicked()
	{	
		yield return new WaitForSeconds (0.001f);
		ScreenManager.Instance.SetInfoIsPlayer (true);
		ScreenManager.Instance.SetInfoItem (Players [CurrentItem].playerName, null);
		ScreenManager.Instance.ShowPopup("InfoPlayer");
		buttonLocked = false;
	}
	
	/// <summary>
	/// Same press and release pattern as BackDelegate; opens the main menu popup.
	/// </summary>
	private void MenuDelegate(ref POINTER_INFO ptr)
	{
		if (!buttonLocked) {
			switch (ptr.evt) {
			case POINTER_INFO.INPUT_EVENT.PRESS:
				MenuButton.transform.localScale = MenuButtonScale * 0.8f;
				buttonPressed = true;
				AudioController.Play ("sfx_general_button");
				break;
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.TAP:
				if (buttonPressed){
					buttonPressed = false;
					buttonLocked = true;
					MenuButton.transform.localScale = MenuButtonScale;
					StartCoroutine(HandleMenuClicked ());
				}
				break;
			}
		}
	}
	
	private IEnumerator HandleMenuClicked()
	{	
		yield return new WaitForSeconds (0.001f);
		ScreenManager.Instance.ShowPopup("MainMenu");
		buttonLocked = false;
	}
	
	/// <summary>
	/// Same press and release pattern as BackDelegate, for the add-patties button.
	/// </summary>
	private void KrabbyPattyAddDelegate(ref POINTER_INFO ptr)
	{
		if (!buttonLocked) {
			switch (ptr.evt) {
			case POINTER_INFO.INPUT_EVENT.PRESS:
				KrabbyPattyAddButton.transform.localScale = KrabbyPattyAddScale * 0.8f;
				buttonPressed = true;
				AudioController.Play ("sfx_general_button");
				break;
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.TAP:
				if (buttonPressed){
					buttonPressed = false;
					buttonLocked = true;
					KrabbyPattyAddButton.transform.localScale = KrabbyPattyAddScale;
					StartCoroutine(HandleKrabbyPattyAddClicked ());
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// Sends two Upsight content requests and flags that the add button opened the store, then
	/// shows the Purchase popup.
	/// </summary>
	private IEnumerator HandleKrabbyPattyAddClicked()
	{	
		yield return new WaitForSeconds (0.001f);
		Upsight.sendContentRequest("add_krabby_patties_plus_or_menu", false, true, null);
		Upsight.sendContentRequest("add_krabby_patties_plus_only", false, true, null);
		ScreenManager.Instance.SetKPMenuClicked (true);
		ScreenManager.Instance.ShowPopup ("Purchase");
		buttonLocked = false;
	}
	
	/// <summary>
	/// Store button: Google is checked before Amazon, and when neither flag is set, Game Center is
	/// opened.
	/// </summary>
	private void GameCenterDelegate(ref POINTER_INFO ptr)
	{
		if (!buttonLocked) {
			switch (ptr.evt) {
			case POINTER_INFO.INPUT_EVENT.PRESS:
				GameCenterButton.transform.localScale = GameCenterScale * 0.8f;
				buttonPressed = true;
				AudioController.Play ("sfx_general_button");
				break;
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.TAP:
				if (buttonPressed){
					buttonPressed = false;
					buttonLocked = true;
					GameCenterButton.transform.localScale = GameCenterScale;
					if (Google) {
						StartCoroutine(HandleGooglePlayClicked ());
					} else if (Amazon) {
						StartCoroutine(HandleAmazonStoreClicked ());
					} else {
						StartCoroutine(HandleGameCenterClicked ());
					}
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// Each store handler waits briefly, opens its service through SaveController and then releases
	/// the lock.
	/// </summary>
	private IEnumerator HandleGameCenterClicked()
	{	
		yield return new WaitForSeconds (0.001f);
		SaveController.Instance.OpenGameCenter ();
		buttonLocked = false;
	}

	private IEnumerator HandleGooglePlayClicked()
	{	
		yield return new WaitForSeconds (0.001f);
		SaveController.Instance.OpenGooglePlay ();
		buttonLocked = false;
	}

	private IEnumerator HandleAmazonStoreClicked()
	{	
		yield return new WaitForSeconds (0.001f);
		SaveController.Instance.OpenAmazonStore ();
		buttonLocked = false;
	}
}
