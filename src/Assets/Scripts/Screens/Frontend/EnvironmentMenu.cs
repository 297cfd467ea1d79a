/*
 * Drives a carousel screen where the player browses game environments, buys locked ones with
 * krabby patties and picks one to play. Start reorders the environment catalog so owned entries
 * come first. It then fills a UIScrollList with one card per environment plus a wrap-around copy
 * at each end, keeping buyItems and selectItems parallel to the list. Pointer delegates turn
 * horizontal drags into one-step moves of CurrentItem and hand them to UpdateList, which
 * re-highlights the centre card and scrolls to it; taps on the centred sprite start either a
 * select or a buy coroutine. Every button shares buttonPressed and buttonLocked, so one action is
 * accepted at a time, and Init refreshes totals, scores and level progress each time the screen is
 * entered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DeltaDNA;

public class EnvironmentMenu : MonoBehaviour
{
	/// <summary>
	/// Carousel of environment cards. After Start it holds Environments.Count + 2 items: item 0
	/// repeats the last environment, items 1..Count hold each environment in order, and the final
	/// item repeats the first, so list index = environment index + 1.
	/// </summary>
	[SerializeField]
	private UIScrollList list;
	/// <summary>
	/// Horizontal travel in screen pixels a drag must exceed, measured from the press point, before
	/// the carousel moves one card; e.g. pressing at x=500 and dragging to x=390 passes 390 &lt;
	/// 400 and steps forward.
	/// </summary>
	private int dragDistance = 100;

	/// <summary>
	/// Sprite of the currently centred card, reassigned in Start and UpdateList; its world bounds
	/// are the hit area for select and buy presses, and its scale shows press feedback and the
	/// purchase pulse.
	/// </summary>
	[SerializeField]
	private SpriteRenderer SelectButton;

	/// <summary>
	/// Prefab cloned for every carousel card; the code expects child 0 to hold Sprite, InfoButton
	/// and BuyItems, and child 0's child 2 to hold SelectItems.
	/// </summary>
	[SerializeField]
	private GameObject ListObject;

	[SerializeField]
	private SpriteText Title;

	[SerializeField]
	private SpriteText Subtitle;

	/// <summary>
	/// Patty balance label, rewritten each frame in Update with spacing picked by the size of the
	/// number.
	/// </summary>
	[SerializeField]
	private SpriteText KrabbyPattyTotal;
	
	[SerializeField]
	private UIButton3D BackButton;
	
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
	/// Objects hidden in Init when SaveController reports GetRemoveAlpha.
	/// </summary>
	[SerializeField]
	private GameObject[] AlphaObjects;
	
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
	private Sprite GooglePlaySprite;
	
	[SerializeField]
	private Sprite AmazonStoreSprite;
	
	[SerializeField] 
	private GameObject ChooseContainer; 

	[SerializeField] 
	private GameObject ContainerBG; 
	
	[SerializeField] 
	private GameObject ContainerHeader; 
	
	/// <summary>
	/// Environment catalog from SaveController, reordered in Start so owned entries come first;
	/// CurrentItem indexes it.
	/// </summary>
	private List<SaveController.Environments> Environments;
	/// <summary>
	/// Ids of environments the player owns; re-read in Init and after a confirmed purchase so card
	/// states follow the save data.
	/// </summary>
	private List<int> UsersEnvironments;
	private List<int> EnvironmentOrder;
	
	/// <summary>
	/// Buy and select overlays of each card, added in the same order as list items, so buyItems[k]
	/// and selectItems[k] belong to list item k and the centred card sits at CurrentItem+1.
	/// </summary>
	private List<GameObject> buyItems;
	private List<GameObject> selectItems;
	
	private bool firstRun = true;
	
	/// <summary>
	/// Index into Environments of the centred card, kept in 0..Environments.Count-1 by the wrap
	/// rules in ListDelegate.
	/// </summary>
	private int CurrentItem;
	
	/// <summary>
	/// Rest scales captured in Start; press feedback shrinks a control to 0.8 times these and
	/// release restores them.
	/// </summary>
	private Vector3 ButtonScale;
	private Vector3 BuyTextScale;
	private Vector3 BackButtonScale;
	private Vector3 MenuButtonScale;
	private Vector3 InfoButtonScale;
	private Vector3 CurrentItemSpriteScale;
	private Vector3 KrabbyPattyAddScale;
	private Vector3 GameCenterScale;
	private Vector3 LockScale;
	
	private bool showPreview = false;
	
	/// <summary>
	/// canDrag is set on press and cleared by UpdateList, so a single press moves the carousel at
	/// most one card; didDrag records that a step happened.
	/// </summary>
	private bool canDrag;
	private bool didDrag;
	
	/// <summary>
	/// buttonLocked blocks new actions from the moment one is accepted until its coroutine
	/// finishes. buttonPressed is shared by every button on the screen and must be set by a press
	/// before a release or tap counts.
	/// </summary>
	private bool buttonLocked = false;
	private bool buttonPressed;
	
	/// <summary>
	/// Net number of forward minus backward steps since Start; together with CurrentItem it decides
	/// when UpdateList hides the leading wrap copy.
	/// </summary>
	private int loopCounter = 0;
	private int currentPatties;

	private int currentLevel;
	private int currentAllTime;
	private int currentMonthly;
	private int currentWeekly;

	/// <summary>
	/// Store flags read once in Start; they choose the sprite of the platform button and, with
	/// Google checked first, which service it opens.
	/// </summary>
	private bool Google;
	private bool Amazon;

	/// <summary>
	/// Replays the entrance animation: the three containers snap to fixed start positions, their
	/// Animators run for 0.4 seconds and are then disabled, and only afterwards is the snap
	/// callback installed and the list jumped to item c. Init clears snapDoneDelegate before
	/// starting this, so SnapDone cannot fire during the animation. The back button collider is
	/// enlarged at the end.
	/// </summary>
	IEnumerator PlaySwoopAnimations(int c)
	{
		ChooseContainer.transform.localPosition = new Vector3(7.0f, 0.0f, -1.0f); 
		ContainerBG.transform.localPosition = new Vector3(0.0f, -9.586365f, 0.0f); 
		ContainerHeader.transform.localPosition = new Vector3(-7.750532f, 2.687195f, -1.0f); 
		
		// Short wait so the reset positions are applied before the Animators take over.
		yield return new WaitForSeconds (0.05f);
		
		ChooseContainer.GetComponent<Animator>().enabled = true;
		ContainerBG.GetComponent<Animator>().enabled = true;
		ContainerHeader.GetComponent<Animator>().enabled = true;
		
		yield return new WaitForSeconds (0.4f);
		
		ChooseContainer.GetComponent<Animator>().enabled = false;
		ContainerBG.GetComponent<Animator>().enabled = false;
		ContainerHeader.GetComponent<Animator>().enabled = false;
		
		list.snapDoneDelegate = SnapDone;
		list.ScrollToItem(c, 0.0f);
		
		BackButton.GetComponent<BoxCollider>().size = new Vector3(2.0f, 2.0f, 0.2f);
	}
	
	/// <summary>
	/// Builds the whole screen once: positions edge buttons for the screen size, picks the store
	/// sprite, reorders the catalog, creates all carousel cards, centres the first environment and
	/// starts the entrance animation. Cards and the buyItems/selectItems lists are built only here,
	/// so all later index math relies on them lining up with Environments.
	/// </summary>
	void Start ()
	{
		Google = SaveController.Instance.GetGoogle();
		Amazon = SaveController.Instance.GetAmazon();
		
		// Edge buttons are pushed outward by the screen offset; the platform button uses
		// offset/1.1, so an offset of 0.55 moves it 0.5 instead.
		BackButton.transform.position = new Vector3(BackButton.transform.position.x + SaveController.Instance.GetScreenOffset(), BackButton.transform.position.y, BackButton.transform.position.z);
		MenuButton.transform.position = new Vector3(MenuButton.transform.position.x - SaveController.Instance.GetScreenOffset(), MenuButton.transform.position.y, MenuButton.transform.position.z);
		GameCenterButton.transform.position = new Vector3(GameCenterButton.transform.position.x - SaveController.Instance.GetScreenOffset()/1.1f, GameCenterButton.transform.position.y, GameCenterButton.transform.position.z);
		
		if(Amazon)
		{
			GameCenterButton.transform.GetComponent<SpriteRenderer>().sprite = AmazonStoreSprite;
		}
		
		// Checked after Amazon, so when both flags are set the Google sprite wins; the button's
		// active flag is cleared and the patty add button is shifted right by 0.5.
		if(Google)
		{
			GameCenterButton.transform.GetComponent<SpriteRenderer>().sprite = GooglePlaySprite;
			GameCenterButton.active = false;
			
			KrabbyPattyAddButton.transform.position = new Vector3(KrabbyPattyAddButton.transform.position.x + 0.5f, KrabbyPattyAddButton.transform.position.y, KrabbyPattyAddButton.transform.position.z);
		}
		
		// Zero-duration DOScale applies the screen scale to x and y at once while leaving z
		// unchanged.
		WeeklyObject.transform.DOScale(new Vector3(WeeklyObject.transform.localScale.x * SaveController.Instance.GetScreenScale(),WeeklyObject.transform.localScale.y * SaveController.Instance.GetScreenScale(),WeeklyObject.transform.localScale.z), 0.0f);
		AllTimeObject.transform.DOScale(new Vector3(AllTimeObject.transform.localScale.x * SaveController.Instance.GetScreenScale(),AllTimeObject.transform.localScale.y * SaveController.Instance.GetScreenScale(),AllTimeObject.transform.localScale.z), 0.0f);
		LevelUpObject.transform.DOScale(new Vector3(LevelUpObject.transform.localScale.x * SaveController.Instance.GetScreenScale(),LevelUpObject.transform.localScale.y * SaveController.Instance.GetScreenScale(),LevelUpObject.transform.localScale.z), 0.0f);
		
		// Score and level panels are shifted by multiples of the second screen offset: weekly
		// right 4x and down 1.5x, all-time left 2x and down 1.5x, level-up right 8x.
		WeeklyObject.transform.position = new Vector3(WeeklyObject.transform.position.x + (SaveController.Instance.GetScreenOffset2X() * 4.0f), WeeklyObject.transform.position.y - (SaveController.Instance.GetScreenOffset2Y() * 1.5f), WeeklyObject.transform.position.z);
		AllTimeObject.transform.position = new Vector3(AllTimeObject.transform.position.x - (SaveController.Instance.GetScreenOffset2X() * 2.0f), AllTimeObject.transform.position.y - (SaveController.Instance.GetScreenOffset2Y() * 1.5f), AllTimeObject.transform.position.z);
		LevelUpObject.transform.position = new Vector3(LevelUpObject.transform.position.x + (SaveController.Instance.GetScreenOffset2X() * 8.0f), LevelUpObject.transform.position.y, LevelUpObject.transform.position.z);
		
		// Keeps the patty label in step after a purchase popup reports back.
		ScreenManager.Instance.PurchaseFinished += HandlePurchaseFinished; 
	
		Title.Text = SaveController.Instance.GetText("selection_menu_title");
		Subtitle.Text = SaveController.Instance.GetText("environment_menu_title");
		
		UnlockText.Text = SaveController.Instance.GetText("unlocked");
		
		list.AddInputDelegate(ListDelegate);
		
		buyItems = new List<GameObject>();
		selectItems = new List<GameObject>();
		
		Environments = SaveController.Instance.GetEnvironments();
		UsersEnvironments = SaveController.Instance.GetUserEnvironments();
		
		// Moves every owned environment to the front. UsersEnvironments is walked from its last id
		// to its first while the insert slot grows, so owned entries end up in reverse save order
		// and unowned ones keep their relative order behind them. Example: owned [3,5] and catalog
		// ids [1,3,5] give 5 at slot 0 ([5,1,3]), then 3 at slot 1 ([5,3,1]).
		int index = 0;
		
		for(int i=UsersEnvironments.Count-1; i>-1; i--)
		{
			for(int j=0; j<Environments.Count; j++)
			{
				if(UsersEnvironments[i] == Environments[j].id)
				{
					SaveController.Environments tmpEnv = Environments[j];
					Environments.Remove(Environments[j]);
					Environments.Insert(index, tmpEnv);
					index ++;
					break;
				}
			}
		}
		
		// Leading wrap copy of the last environment. It starts inactive and gets no ListDelegate;
		// it shows the last environment to the left of the first one.
		list.AddItem((GameObject)Instantiate(ListObject));
		
		list.GetItem(list.Count-1).gameObject.SetActive(false);
		
		list.GetItem(list.Count-1).transform.GetChild(0).Find("Sprite").GetComponent<SpriteRenderer>().sprite = Environments[Environments.Count-1].listImage;
		
		list.GetItem(list.Count-1).transform.GetChild(0).Find("InfoButton").GetComponent<UIButton3D>().AddInputDelegate(InfoDelegate);
		
		// Info buttons start disabled on every card; UpdateList enables only the centred card's
		// button, so HandleInfoClicked can read Environments[CurrentItem].
		list.GetItem(list.Count-1).transform.GetChild(0).Find("InfoButton").GetComponent<UIButton3D>().controlIsEnabled = false;
		list.GetItem(list.Count-1).transform.GetChild(0).Find("InfoButton").GetComponent<BoxCollider>().size *= 1.5f;
		
		// All cards are clones of ListObject, so rest scales for the info button, card sprite and
		// lock are sampled once from this first card.
		InfoButtonScale = list.GetItem(list.Count-1).transform.GetChild(0).Find("InfoButton").localScale;
		CurrentItemSpriteScale = list.GetItem(list.Count-1).transform.GetChild(0).Find("Sprite").localScale;
		
		buyItems.Add(list.GetItem(list.Count-1).transform.GetChild(0).Find("BuyItems").gameObject);
		
		buyItems[buyItems.Count-1].transform.Find("Title").GetComponent<SpriteText>().Text = SaveController.Instance.GetText(Environments[Environments.Count-1].levelName + "_menu_name");
		buyItems[buyItems.Count-1].transform.Find("Cost").Find("Price").GetComponent<SpriteText>().Text = Environments[Environments.Count-1].cost.ToString("#,##0");
		
		LockScale = buyItems[buyItems.Count-1].transform.Find("Lock").localScale;
		
		selectItems.Add(list.GetItem(list.Count-1).transform.GetChild(0).GetChild(2).Find("SelectItems").gameObject);
		
		selectItems[selectItems.Count-1].transform.Find("Title").GetComponent<SpriteText>().Text = SaveController.Instance.GetText(Environments[Environments.Count-1].levelName + "_menu_name");
		
		// Locked environments show the buy overlay, owned ones the select overlay; both start
		// dimmed to half alpha because this card is not centred.
		if(!UsersEnvironments.Contains(Environments[Environments.Count-1].id)) 
		{
			buyItems[buyItems.Count-1].SetActive(true);
			selectItems[selectItems.Count-1].SetActive(false);
			
			buyItems[buyItems.Count-1].transform.GetChild(0).GetComponent<SpriteText>().Color = new Color(0.988f, 0.894f, 0.012f, 0.5f);
			buyItems[buyItems.Count-1].transform.GetChild(1).GetChild(0).GetComponent<SpriteText>().Color = new Color(0.988f, 0.894f, 0.012f, 0.5f);
			buyItems[buyItems.Count-1].transform.GetChild(1).GetChild(1).GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
			buyItems[buyItems.Count-1].transform.GetChild(2).GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
		}
		else 
		{
			buyItems[buyItems.Count-1].SetActive(false);
			selectItems[selectItems.Count-1].SetActive(true);
			
			selectItems[selectItems.Count-1].transform.GetChild(0).GetComponent<SpriteText>().Color = new Color(0.988f, 0.894f, 0.012f, 0.5f);
		}
		
		list.GetItem(list.Count-1).transform.GetChild(0).Find("InfoButton").GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
		list.GetItem(list.Count-1).transform.GetChild(0).Find("Sprite").GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
		
		// Id -1 hides the info button, cost and title and shows both overlays together; UpdateList
		// repeats this overlay rule whenever such a card is centred.
		if(Environments[Environments.Count-1].id == -1)
		{
			list.GetItem(list.Count-1).transform.GetChild(0).Find("InfoButton").gameObject.SetActive(false);
			buyItems[buyItems.Count-1].transform.Find("Cost").gameObject.SetActive(false);
			buyItems[buyItems.Count-1].transform.Find("Title").gameObject.SetActive(false);
			
			buyItems[buyItems.Count-1].SetActive(true);
			selectItems[selectItems.Count-1].SetActive(true);
			
			selectItems[selectItems.Count-1].transform.GetChild(0).GetComponent<SpriteText>().Color = new Color(0.988f, 0.894f, 0.012f, 0.5f);
		}
		
		// One card per environment in the reordered catalog order, set up like the wrap copy plus
		// the carousel input delegate on each card.
		for(int i=0; i<Environments.Count; i++)
		{
			list.AddItem((GameObject)Instantiate(ListObject));
			list.GetItem(list.Count-1).AddInputDelegate(ListDelegate);
			
			list.GetItem(list.Count-1).transform.GetChild(0).Find("Sprite").GetComponent<SpriteRenderer>().sprite = Environments[i].listImage; 
		
			list.GetItem(list.Count-1).transform.GetChild(0).Find("InfoButton").GetComponent<UIButton3D>().AddInputDelegate(InfoDelegate);
			
			list.GetItem(list.Count-1).transform.GetChild(0).Find("InfoButton").GetComponent<UIButton3D>().controlIsEnabled = false;
			list.GetItem(list.Count-1).transform.GetChild(0).Find("InfoButton").GetComponent<BoxCollider>().size *= 1.5f;
			
			buyItems.Add(list.GetItem(list.Count-1).transform.GetChild(0).Find("BuyItems").gameObject);
			
			buyItems[buyItems.Count-1].transform.Find("Title").GetComponent<SpriteText>().Text = SaveController.Instance.GetText(Environments[i].levelName + "_menu_name");
			buyItems[buyItems.Count-1].transform.Find("Cost").Find("Price").GetComponent<SpriteText>().Text = Environments[i].cost.ToString("#,##0");
		
			selectItems.Add(list.GetItem(list.Count-1).transform.GetChild(0).GetChild(2).Find("SelectItems").gameObject);
			
			selectItems[selectItems.Count-1].transform.Find("Title").GetComponent<SpriteText>().Text = SaveController.Instance.GetText(Environments[i].levelName + "_menu_name");
			
			if(!UsersEnvironments.Contains(Environments[i].id)) 
			{
				buyItems[buyItems.Count-1].SetActive(true);
				selectItems[selectItems.Count-1].SetActive(false);
				
				buyItems[buyItems.Count-1].transform.GetChild(0).GetComponent<SpriteText>().Color = new Color(0.988f, 0.894f, 0.012f, 0.5f);
				buyItems[buyItems.Count-1].transform.GetChild(1).GetChild(0).GetComponent<SpriteText>().Color = new Color(0.988f, 0.894f, 0.012f, 0.5f);
				buyItems[buyItems.Count-1].transform.GetChild(1).GetChild(1).GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
				buyItems[buyItems.Count-1].transform.GetChild(2).GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
			}
			else 
			{
				buyItems[buyItems.Count-1].SetActive(false);
				selectItems[selectItems.Count-1].SetActive(true);
				
				selectItems[selectItems.Count-1].transform.GetChild(0).GetComponent<SpriteText>().Color = new Color(0.988f, 0.894f, 0.012f, 0.5f);
			}
			
			list.GetItem(list.Count-1).transform.GetChild(0).Find("InfoButton").GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
			list.GetItem(list.Count-1).transform.GetChild(0).Find("Sprite").GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
			
			if(Environments[i].id == -1)
			{
				list.GetItem(list.Count-1).transform.GetChild(0).Find("InfoButton").gameObject.SetActive(false);
				buyItems[buyItems.Count-1].transform.Find("Cost").gameObject.SetActive(false);
				buyItems[buyItems.Count-1].transform.Find("Title").gameObject.SetActive(false);
				
				buyItems[buyItems.Count-1].SetActive(true);
				selectItems[selectItems.Count-1].SetActive(true);
				
				selectItems[selectItems.Count-1].transform.GetChild(0).GetComponent<SpriteText>().Color = new Color(0.988f, 0.894f, 0.012f, 0.5f);
			}
		}
		
		// Trailing wrap copy of the first environment, added after the loop so it sits to the
		// right of the last one.
		list.AddItem((GameObject)Instantiate(ListObject));
		
		list.GetItem(list.Count-1).transform.GetChild(0).Find("Sprite").GetComponent<SpriteRenderer>().sprite = Environments[0].listImage; 
		
		list.GetItem(list.Count-1).transform.GetChild(0).Find("InfoButton").GetComponent<UIButton3D>().AddInputDelegate(InfoDelegate);
		
		list.GetItem(list.Count-1).transform.GetChild(0).Find("InfoButton").GetComponent<UIButton3D>().controlIsEnabled = false;
		list.GetItem(list.Count-1).transform.GetChild(0).Find("InfoButton").GetComponent<BoxCollider>().size *= 1.5f;
		
		buyItems.Add(list.GetItem(list.Count-1).transform.GetChild(0).Find("BuyItems").gameObject);
			
		buyItems[buyItems.Count-1].transform.Find("Title").GetComponent<SpriteText>().Text = SaveController.Instance.GetText(Environments[0].levelName + "_menu_name");
		buyItems[buyItems.Count-1].transform.Find("Cost").Find("Price").GetComponent<SpriteText>().Text = Environments[0].cost.ToString("#,##0");
	
		selectItems.Add(list.GetItem(list.Count-1).transform.GetChild(0).GetChild(2).Find("SelectItems").gameObject);
		
		selectItems[selectItems.Count-1].transform.Find("Title").GetComponent<SpriteText>().Text = SaveController.Instance.GetText(Environments[0].levelName + "_menu_name");
		
		if(!UsersEnvironments.Contains(Environments[0].id)) 
		{
			buyItems[buyItems.Count-1].SetActive(true);
			selectItems[selectItems.Count-1].SetActive(false);
			
			buyItems[buyItems.Count-1].transform.GetChild(0).GetComponent<SpriteText>().Color = new Color(0.988f, 0.894f, 0.012f, 0.5f);
			buyItems[buyItems.Count-1].transform.GetChild(1).GetChild(0).GetComponent<SpriteText>().Color = new Color(0.988f, 0.894f, 0.012f, 0.5f);
			buyItems[buyItems.Count-1].transform.GetChild(1).GetChild(1).GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
			buyItems[buyItems.Count-1].transform.GetChild(2).GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
		}
		else 
		{
			buyItems[buyItems.Count-1].SetActive(false);
			selectItems[selectItems.Count-1].SetActive(true);
			
			selectItems[selectItems.Count-1].transform.GetChild(0).GetComponent<SpriteText>().Color = new Color(0.988f, 0.894f, 0.012f, 0.5f);
		}
		
		list.GetItem(list.Count-1).transform.GetChild(0).Find("InfoButton").GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
		list.GetItem(list.Count-1).transform.GetChild(0).Find("Sprite").GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
		
		// Centres list item 1, the first environment, with no animation; the swoop coroutine snaps
		// to it again once the animation ends.
		list.ScrollToItem(1, 0.0f);
		
		// Forces the first environment's card into the select state, independent of the ownership
		// check made while building it.
		buyItems[1].gameObject.SetActive(false);
		selectItems[1].gameObject.SetActive(true);
		
		CurrentItem = 0;
		
		list.GetItem(CurrentItem+1).transform.GetChild(0).Find("InfoButton").GetComponent<UIButton3D>().controlIsEnabled = true;
		list.GetItem(CurrentItem+1).transform.GetChild(0).Find("InfoButton").GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		list.GetItem(CurrentItem+1).transform.GetChild(0).Find("Sprite").GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		selectItems[CurrentItem+1].transform.GetChild(0).GetComponent<SpriteText>().Color = new Color(0.988f, 0.894f, 0.012f, 1.0f);
		
		// The centred card sprite becomes the hit area; ButtonScale below is read from it, so this
		// assignment must come first.
		SelectButton = list.GetItem(CurrentItem+1).transform.GetChild(0).Find("Sprite").GetComponent<SpriteRenderer>();
		
		BackButton.AddInputDelegate(BackDelegate);
		MenuButton.AddInputDelegate(MenuDelegate);
		
		MenuButtonScale = MenuButton.transform.localScale;
		BackButtonScale = BackButton.transform.localScale;
		
		KrabbyPattyAddButton.AddInputDelegate(KrabbyPattyAddDelegate);
		KrabbyPattyAddScale = KrabbyPattyAddButton.transform.localScale;
		
		GameCenterButton.AddInputDelegate(GameCenterDelegate);
		GameCenterScale = GameCenterButton.transform.localScale;
		
		ButtonScale = SelectButton.transform.localScale;
		
		// Overlay rest scale is taken from the leading wrap copy's buy overlay; press feedback
		// applies it to whichever card is centred.
		BuyTextScale = buyItems[0].transform.localScale;
		
		StartCoroutine(PlaySwoopAnimations(1));
	}
	
	/// <summary>
	/// Called by the list when a snap finishes; restarts HandlePreviewClicked by name, which clears
	/// the list's selection shortly after. Stopping first keeps a single pending clear.
	/// </summary>
	void SnapDone(IUIListObject obj)
	{
		StopCoroutine("HandlePreviewClicked");
		StartCoroutine("HandlePreviewClicked");
	}
	
	/// <summary>
	/// Runs every frame: Escape goes back unless a popup is open, and the patty label is rebuilt
	/// from the save data, so it stays current even without purchase events.
	/// </summary>
	void Update ()
	{
		if(!ScreenManager.Instance.PopupActive())
		{
			if(Input.GetKeyDown(KeyCode.Escape))		
	        {			
	            StartCoroutine(HandleBackClicked());			
	        }	
		}
		
		// Spacing grows with digit count: below 100 gives 1.1, 100 to 999 gives 1.2, 1000 or more
		// gives 1.3.
		if(SaveController.Instance.GetCurrentPatties() < 100)
			KrabbyPattyTotal.CharacterSpacing = 1.1f;
		else if(SaveController.Instance.GetCurrentPatties() < 1000)
			KrabbyPattyTotal.CharacterSpacing = 1.2f;
		else
			KrabbyPattyTotal.CharacterSpacing = 1.3f;
		
		KrabbyPattyTotal.Text = SaveController.Instance.GetCurrentPatties().ToString("#,##0");
		
		currentLevel = SaveController.Instance.GetLevel();
	}
	
	IEnumerator HandlePreviewClicked()
	{
		// Yields before clearing so the clear lands on a later frame than the snap callback.
		yield return new WaitForSeconds(0.001f);
		list.SelectedItem = null;
	}
	
	/// <summary>
	/// Input handler of the carousel and its cards. PRESS arms a drag and, when the pointer is
	/// inside the centred sprite, shows press feedback. DRAG moves one card once the pointer passes
	/// dragDistance. TAP, RELEASE and RELEASE_OFF share the same logic: inside the sprite and after
	/// a valid press they select an owned environment or start buying a locked one; outside they
	/// cancel the press.
	/// </summary>
	void ListDelegate(ref POINTER_INFO ptr)
	{
		switch (ptr.evt)
		{
			case POINTER_INFO.INPUT_EVENT.PRESS:
				canDrag = true;
				didDrag = false;
				
				// Hit test in world space on x and y only, with strict bounds, against the centred
				// card's sprite.
				if(SelectButton.bounds.max.x > Camera.main.ScreenToWorldPoint(ptr.devicePos).x)
				{
					if(SelectButton.bounds.min.x < Camera.main.ScreenToWorldPoint(ptr.devicePos).x)
					{
						if(SelectButton.bounds.max.y > Camera.main.ScreenToWorldPoint(ptr.devicePos).y)
						{
							if(SelectButton.bounds.min.y < Camera.main.ScreenToWorldPoint(ptr.devicePos).y)
							{
								// A card whose title reads the localized ComingSoon name gets no
								// press feedback and does not set buttonPressed, which the release
								// handlers require.
								if(list.GetItem(CurrentItem+1).transform.GetChild(0).GetChild(0).Find("Title").GetComponent<SpriteText>().Text != SaveController.Instance.GetText("ComingSoon_menu_name"))
								{
									SelectButton.transform.localScale = ButtonScale * 0.8f;
									
									buyItems[CurrentItem+1].transform.localScale = BuyTextScale * 0.8f;
									
									buttonPressed = true;
								}
							}
						}
					}
				}
				
				break;
				
			// Only acts while canDrag is true; UpdateList clears it, so dragging further during
			// the same press does not step again.
			case POINTER_INFO.INPUT_EVENT.DRAG:
				if(canDrag)
				{
					// Dragging left moves forward. Any pending press is cancelled first.
					// CurrentItem wraps from the last environment (list.Count-3) to 0; e.g. with 5
					// environments the list has 7 items and CurrentItem goes 3, 4, 0.
					if(ptr.devicePos.x < ptr.origPos.x - dragDistance)
					{
						if(buttonPressed)
						{
							buttonPressed = false;
							
							SelectButton.transform.localScale = ButtonScale;
							
							buyItems[CurrentItem+1].transform.localScale = BuyTextScale;
						}
						
						didDrag = true;
						
						AudioController.Play("sfx_menu_woosh");
						
						list.GetItem(CurrentItem+1).gameObject.SetActive(true);
						
						loopCounter ++;
						
						if(CurrentItem < list.Count-3)
						{
							CurrentItem++;
						}else{
							CurrentItem = 0;
						}
						
						UpdateList();
					}else
					if(ptr.devicePos.x > ptr.origPos.x + dragDistance)
					{
						if(buttonPressed)
						{
							buttonPressed = false;
							
							SelectButton.transform.localScale = ButtonScale;
							
							buyItems[CurrentItem+1].transform.localScale = BuyTextScale;
						}
						
						didDrag = true;
						
						AudioController.Play("sfx_menu_woosh");
						
						list.GetItem(CurrentItem+1).gameObject.SetActive(true);
						
						loopCounter --;
						
						if(CurrentItem > 0)
						{
							CurrentItem--;
						}else{
							CurrentItem = list.Count-3;
						}
						
						UpdateList();
					}
				}
				
				break;
				
			case POINTER_INFO.INPUT_EVENT.TAP:
			
				// Tap inside the centred sprite: ownership of Environments[CurrentItem] decides
				// between selecting and buying. Both paths need !buttonLocked and buttonPressed;
				// clearing buttonPressed and setting buttonLocked lets the first of TAP, RELEASE
				// or RELEASE_OFF act and the others do nothing.
				if(SelectButton.bounds.max.x > Camera.main.ScreenToWorldPoint(ptr.devicePos).x)
				{
					if(SelectButton.bounds.min.x < Camera.main.ScreenToWorldPoint(ptr.devicePos).x)
					{
						if(SelectButton.bounds.max.y > Camera.main.ScreenToWorldPoint(ptr.devicePos).y)
						{
							if(SelectButton.bounds.min.y < Camera.main.ScreenToWorldPoint(ptr.devicePos).y)
							{
								if(UsersEnvironments.Contains(Environments[CurrentItem].id))
								{
									if(!buttonLocked && buttonPressed)
									{
										buttonPressed = false;
										
										buttonLocked = true;
										
										SelectButton.transform.localScale = ButtonScale;
										
										buyItems[CurrentItem+1].transform.localScale = BuyTextScale;
										
										AudioController.Play("sfx_general_button");
										
										// The chosen level name is handed to ScreenManager before
										// HandleSelectClicked moves to the Powerup screen.
										ScreenManager.Instance.SetEnvironment(Environments[CurrentItem].levelName);
										
										StartCoroutine(HandleSelectClicked());
									}
								}else
								{
									if(!buttonLocked && buttonPressed)
									{
										buttonPressed = false;
										
										buttonLocked = true;
										
										SelectButton.transform.localScale = ButtonScale;
										
										buyItems[CurrentItem+1].transform.localScale = BuyTextScale;
										
										AudioController.Play("sfx_general_button");
										
										StartCoroutine(HandleBuyClicked());
									}
								}
																
								// Returns so the press-cancel code below runs only for pointers
								// outside the sprite.
								return;
							}
						}
					}
				}
		
				// Outside the sprite: drop the pending press and restore the card sprite's size.
				buttonPressed = false;
				
				SelectButton.transform.localScale = ButtonScale;
				
				break;
				
			// Same decision as TAP, applied when the pointer is released.
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			
				if(SelectButton.bounds.max.x > Camera.main.ScreenToWorldPoint(ptr.devicePos).x)
				{
					if(SelectButton.bounds.min.x < Camera.main.ScreenToWorldPoint(ptr.devicePos).x)
					{
						if(SelectButton.bounds.max.y > Camera.main.ScreenToWorldPoint(ptr.devicePos).y)
						{
							if(SelectButton.bounds.min.y < Camera.main.ScreenToWorldPoint(ptr.devicePos).y)
							{
								if(UsersEnvironments.Contains(Environments[CurrentItem].id))
								{
									if(!buttonLocked && buttonPressed)
									{
										buttonPressed = false;
										
										buttonLocked = true;
										
										SelectButton.transform.localScale = ButtonScale;
										
										buyItems[CurrentItem+1].transform.localScale = BuyTextScale;
										
										AudioController.Play("sfx_general_button");
										
										ScreenManager.Instance.SetEnvironment(Environments[CurrentItem].levelName);
										
										StartCoroutine(HandleSelectClicked());
									}
								}else
								{
									if(!buttonLocked && buttonPressed)
									{
										buttonPressed = false;
										
										buttonLocked = true;
										
										SelectButton.transform.localScale = ButtonScale;
										
										buyItems[CurrentItem+1].transform.localScale = BuyTextScale;
										
										AudioController.Play("sfx_general_button");
										
										StartCoroutine(HandleBuyClicked());
									}
								}
								
								return;
							}
						}
					}
				}
		
				buttonPressed = false;
				
				SelectButton.transform.localScale = ButtonScale;
				
				break;
				
			// Same decision again for RELEASE_OFF; the sprite bounds test, not the event type,
			// decides whether it acts.
			case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
			
				if(SelectButton.bounds.max.x > Camera.main.ScreenToWorldPoint(ptr.devicePos).x)
				{
					if(SelectButton.bounds.min.x < Camera.main.ScreenToWorldPoint(ptr.devicePos).x)
					{
						if(SelectButton.bounds.max.y > Camera.main.ScreenToWorldPoint(ptr.devicePos).y)
						{
							if(SelectButton.bounds.min.y < Camera.main.ScreenToWorldPoint(ptr.devicePos).y)
							{
								if(UsersEnvironments.Contains(Environments[CurrentItem].id))
								{
									if(!buttonLocked && buttonPressed)
									{
										buttonPressed = false;
										
										buttonLocked = true;
										
										SelectButton.transform.localScale = ButtonScale;
										
										buyItems[CurrentItem+1].transform.localScale = BuyTextScale;
										
										AudioController.Play("sfx_general_button");
										
										ScreenManager.Instance.SetEnvironment(Environments[CurrentItem].levelName);
										
										StartCoroutine(HandleSelectClicked());
									}
								}else
								{
									if(!buttonLocked && buttonPressed)
									{
										buttonPressed = false;
										
										buttonLocked = true;
										
										SelectButton.transform.localScale = ButtonScale;
										
										buyItems[CurrentItem+1].transform.localScale = BuyTextScale;
										
										AudioController.Play("sfx_general_button");
										
										StartCoroutine(HandleBuyClicked());
									}
								}
								
								return;
							}
						}
					}
				}
		
				buttonPressed = false;
				
				SelectButton.transform.localScale = ButtonScale;
				
				break;
		}
	}
	
	/// <summary>
	/// Re-centres the carousel on CurrentItem. It dims the neighbours at list indices CurrentItem
	/// and CurrentItem+2 to half alpha, brightens the centre at CurrentItem+1, moves the
	/// info-button enable and SelectButton to the centre, and scrolls with an elastic ease over 0.5
	/// seconds. The wrap copies at both ends keep both neighbours in range: with 5 environments and
	/// CurrentItem 4 the neighbours are items 4 and 6 of 7.
	/// </summary>
	void UpdateList()
	{
		// Cancels a pending click sound so fast repeated moves play only the latest one.
		StopCoroutine("PlayMenuClickSFX");
		
		// Selection follows the new centre; SnapDone clears it again once snapping ends.
		list.SelectedItem = list.GetItem(CurrentItem+1);
				
		SelectButton = list.GetItem(CurrentItem+1).transform.GetChild(0).Find("Sprite").GetComponent<SpriteRenderer>();
		
		list.GetItem(CurrentItem).transform.GetChild(0).Find("InfoButton").GetComponent<UIButton3D>().controlIsEnabled = false;
		list.GetItem(CurrentItem+1).transform.GetChild(0).Find("InfoButton").GetComponent<UIButton3D>().controlIsEnabled = true;
		list.GetItem(CurrentItem+2).transform.GetChild(0).Find("InfoButton").GetComponent<UIButton3D>().controlIsEnabled = false;
		
		buyItems[CurrentItem].transform.GetChild(0).GetComponent<SpriteText>().Color = new Color(0.988f, 0.894f, 0.012f, 0.5f);
		buyItems[CurrentItem].transform.GetChild(1).GetChild(0).GetComponent<SpriteText>().Color = new Color(0.988f, 0.894f, 0.012f, 0.5f);
		buyItems[CurrentItem].transform.GetChild(1).GetChild(1).GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
		buyItems[CurrentItem].transform.GetChild(2).GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
		
		selectItems[CurrentItem].transform.GetChild(0).GetComponent<SpriteText>().Color = new Color(0.988f, 0.894f, 0.012f, 0.5f);
		
		list.GetItem(CurrentItem).transform.GetChild(0).Find("InfoButton").GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
		list.GetItem(CurrentItem).transform.GetChild(0).Find("Sprite").GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
		
		buyItems[CurrentItem+1].transform.GetChild(0).GetComponent<SpriteText>().Color = new Color(0.988f, 0.894f, 0.012f, 1.0f);
		buyItems[CurrentItem+1].transform.GetChild(1).GetChild(0).GetComponent<SpriteText>().Color = new Color(0.988f, 0.894f, 0.012f, 1.0f);
		buyItems[CurrentItem+1].transform.GetChild(1).GetChild(1).GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		buyItems[CurrentItem+1].transform.GetChild(2).GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		
		selectItems[CurrentItem+1].transform.GetChild(0).GetComponent<SpriteText>().Color = new Color(0.988f, 0.894f, 0.012f, 1.0f);
		
		list.GetItem(CurrentItem+1).transform.GetChild(0).Find("InfoButton").GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		list.GetItem(CurrentItem+1).transform.GetChild(0).Find("Sprite").GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		
		buyItems[CurrentItem+2].transform.GetChild(0).GetComponent<SpriteText>().Color = new Color(0.988f, 0.894f, 0.012f, 0.5f);
		buyItems[CurrentItem+2].transform.GetChild(1).GetChild(0).GetComponent<SpriteText>().Color = new Color(0.988f, 0.894f, 0.012f, 0.5f);
		buyItems[CurrentItem+2].transform.GetChild(1).GetChild(1).GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
		buyItems[CurrentItem+2].transform.GetChild(2).GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
		
		selectItems[CurrentItem+2].transform.GetChild(0).GetComponent<SpriteText>().Color = new Color(0.988f, 0.894f, 0.012f, 0.5f);
		
		list.GetItem(CurrentItem+2).transform.GetChild(0).Find("InfoButton").GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
		list.GetItem(CurrentItem+2).transform.GetChild(0).Find("Sprite").GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
		
		list.ScrollToItem((CurrentItem+1), 0.5f, EZAnimation.EASING_TYPE.ElasticOut);
		
		// Plays the click sound 0.25 seconds into the 0.5-second scroll.
		StartCoroutine("PlayMenuClickSFX");
		
		// Ends the current drag gesture; the next PRESS re-arms it.
		canDrag = false;
		
		Debug.Log(CurrentItem);
		Debug.Log(loopCounter);
		
		// Back at the first environment with no net travel, the leading wrap copy is hidden again,
		// matching its state after Start.
		if(CurrentItem == 0 && loopCounter == 0)
		{
			list.GetItem(0).gameObject.SetActive(false);
		}
		
		// Ownership decides which overlay the centred card shows; id -1 shows both, as set up in
		// Start.
		if(Environments[CurrentItem].id != -1)
		{
			if(!UsersEnvironments.Contains(Environments[CurrentItem].id)) 
			{
				buyItems[CurrentItem+1].SetActive(true);
				selectItems[CurrentItem+1].SetActive(false);
			}
			else 
			{
				buyItems[CurrentItem+1].SetActive(false);
				selectItems[CurrentItem+1].SetActive(true);
			}
		}else
		{
			buyItems[CurrentItem+1].SetActive(true);
			selectItems[CurrentItem+1].SetActive(true);
		}
	}
	
	/// <summary>
	/// Started and stopped by name in UpdateList, which is what lets StopCoroutine cancel it.
	/// </summary>
	IEnumerator PlayMenuClickSFX()
	{
		yield return new WaitForSeconds(0.25f);
		AudioController.Play("sfx_menu_click");
	}
	
	/// <summary>
	/// Deferred select action: waits at least a frame, switches to the Powerup screen, then unlocks
	/// buttons. ScreenManager already holds the chosen environment from ListDelegate.
	/// </summary>
	IEnumerator HandleSelectClicked()
	{
		yield return new WaitForSeconds(0.001f);

		ScreenManager.Instance.GoToScreen("Powerup");
			
		buttonLocked = false;
	}
	
	/// <summary>
	/// Deferred buy action for the centred environment. With enough patties it subscribes
	/// HandleConfirmationFinished and opens the Confirmation popup with the environment and its
	/// cost; e.g. balance 1,500 against cost 1,500 passes because the test is &gt;=. Otherwise it
	/// sends an Upsight content request and opens the Purchase popup. Buttons unlock right after
	/// the popup is shown.
	/// </summary>
	IEnumerator HandleBuyClicked()
	{
		yield return new WaitForSeconds(0.001f);

		if(SaveController.Instance.GetCurrentPatties() >= Environments[CurrentItem].cost)
		{
			ScreenManager.Instance.ConfirmationFinished += HandleConfirmationFinished;
			ScreenManager.Instance.SetConfirmObject(Environments[CurrentItem].levelName);
			ScreenManager.Instance.SetConfirmAmount(Environments[CurrentItem].cost);
			
			ScreenManager.Instance.ShowPopup("Confirmation");
		}else{
			Upsight.sendContentRequest("buy_button_not_enough_patties", false, true);
			
			ScreenManager.Instance.ShowPopup("Purchase");
		}
		
		buttonLocked = false;
	}
	
	/// <summary>
	/// Result of the Confirmation popup opened by HandleBuyClicked. It unsubscribes first, so this
	/// handler runs once per subscription. On confirm it logs a DeltaDNA transaction, charges the
	/// cost through SaveController.BoughtItem, re-reads ownership, flips the centred card to its
	/// select state and plays the unlock effect.
	/// </summary>
	void HandleConfirmationFinished(bool confirmed)
	{
		ScreenManager.Instance.ConfirmationFinished -= HandleConfirmationFinished;
		
		if(confirmed)
		{
			int weekly;
			int monthly;
			int allTime;
						
			SaveController.Instance.GetHighScores(out weekly, out monthly, out allTime);
			
			// Transaction event: the cost spent as krabby_patties virtual currency and one
			// ENVIRONMENT item received, with the all-time score, level and current patty balance
			// sent as user parameters.
			EventBuilder builder = new EventBuilder()
				.AddParam("productsSpent", new ProductBuilder()
					.AddVirtualCurrency("krabby_patties", "PREMIUM", Environments[CurrentItem].cost))
				.AddParam("productsReceived", new ProductBuilder()
					.AddItem(Environments[CurrentItem].name, "ENVIRONMENT", 1))
				.AddParam("transactionType", "PURCHASE")
				.AddParam("userScore", allTime)
				.AddParam("userLevel", SaveController.Instance.GetLevel())
				.AddParam("userXP", SaveController.Instance.GetCurrentPatties())
				.AddParam("transactionName", "virtual_purchase");
			
			DeltaDNA.Singleton<SDK>.Instance.TriggerEvent("transaction", builder);
						
			SaveController.Instance.BoughtItem(false, Environments[CurrentItem].cost, Environments[CurrentItem].id);
			
			// Written without grouping; Update rewrites it in #,##0 form on the next frame.
			KrabbyPattyTotal.Text = SaveController.Instance.GetCurrentPatties().ToString();
			
			// Re-read rather than patched locally, so the card state reflects whatever BoughtItem
			// saved.
			UsersEnvironments = SaveController.Instance.GetUserEnvironments();
			
			if(!UsersEnvironments.Contains(Environments[CurrentItem].id))
			{
				buyItems[CurrentItem+1].SetActive(true);
				selectItems[CurrentItem+1].SetActive(false);
			}else{
				
				buyItems[CurrentItem+1].SetActive(false);
				selectItems[CurrentItem+1].SetActive(true);
				
				// Pulses the centred sprite between its rest size and 0.8x: 50 yoyo loops of 0.5
				// seconds, about 25 seconds in all.
				SelectButton.transform.DOScale(ButtonScale*0.8f, 0.5f).SetLoops(50, LoopType.Yoyo).SetEase(Ease.Linear);
				
				// When the last environment (CurrentItem = list.Count-3) is bought, the leading
				// wrap copy at list item 0 shows the same environment, so its overlays are
				// switched too.
				if(CurrentItem >= list.Count-3)
				{
					buyItems[0].SetActive(false);
					selectItems[0].SetActive(true);
				}
			}
			
			
			// Unlock feedback: the text scales up over 0.5 s and fades in, then after a 1 s delay
			// fades out over 0.25 s, and FinishedUnlockParticle shrinks it back to zero.
			AudioController.Play("sfx_unlocked");
			
			UnlockParticle.Play();
			UnlockText.transform.DOScale(Vector3.one, 0.5f);
			
			// The three-argument Color has alpha 1, so the first tween keeps it opaque; the
			// visible entrance comes from the scale tween.
			UnlockText.Color = new Color(1.0f, 1.0f, 1.0f);
			
			DOTween.To(() => UnlockText.Color, 
	           x => UnlockText.Color = x, 
	           new Color(1.0f, 1.0f, 1.0f, 1.0f),
	           0.5f);
			
			// Both color tweens start now; the 1 s delay keeps the fade-out from starting until
			// the 0.5 s fade-in has finished.
			DOTween.To(() => UnlockText.Color, 
	           x => UnlockText.Color = x, 
	           new Color(1.0f, 1.0f, 1.0f, 0.0f), 0.25f).SetDelay(1.0f).OnComplete(() => FinishedUnlockParticle());
		}
	}
	
	/// <summary>
	/// Hides the unlock text by zero scale once the fade-out completes; the next unlock scales it
	/// back to one.
	/// </summary>
	void FinishedUnlockParticle()
	{
		UnlockText.transform.localScale = Vector3.zero;
	}
	
	/// <summary>
	/// Refreshes the balance whether or not the purchase succeeded.
	/// </summary>
	void HandlePurchaseFinished(bool purchased)
	{		
		KrabbyPattyTotal.Text = SaveController.Instance.GetCurrentPatties().ToString("#,##0");
	}
	
	public void HandleBack()
	{
		
	}
	
	/// <summary>
	/// Prepares the screen each time it is entered: grants pending free patties if no popup is
	/// open, refreshes balance and ownership, restores the carousel to CurrentItem with the
	/// entrance animation, and fills in titles, high scores and level progress. The snap delegate
	/// is cleared before the immediate scroll so SnapDone stays silent until PlaySwoopAnimations
	/// re-installs it.
	/// </summary>
	public void Init() 
	{
		if(!ScreenManager.Instance.PopupActive())
		{
			if(SaveController.Instance.GetFreeKrabbyPatties() > 0)
			{
				Debug.Log("It does have freeKrabbyPatties");
				SaveController.Instance.RewardFreeKrabbyPatties();
			}
		}
		
		firstRun = true;
	
		KrabbyPattyTotal.Text = SaveController.Instance.GetCurrentPatties().ToString("#,##0");
		
		UsersEnvironments = SaveController.Instance.GetUserEnvironments();
		
		list.snapDoneDelegate = null;
		list.ScrollToItem(CurrentItem+1, 0.0f);
		
		StartCoroutine(PlaySwoopAnimations(CurrentItem+1));
		
		Title.Text = SaveController.Instance.GetText("selection_menu_title");
		Subtitle.Text = SaveController.Instance.GetText("environment_menu_title");
		
		if(SaveController.Instance.GetRemoveAlpha())
		{
			for(int i=0; i<AlphaObjects.Length; i++)
			{
				AlphaObjects[i].SetActive(false);
			}
		}
		
		// A pending new unlock of 4 or more moves the carousel there: CurrentItem = value - 3,
		// e.g. 5 gives CurrentItem 2 and list item 3. A second swoop starts for the new position
		// alongside the one above, and the unlock is reset so it is applied once.
		int tmpNewUnlock = SaveController.Instance.GetCurrentNewUnlock();

		if(tmpNewUnlock >= 4)
		{
			CurrentItem = tmpNewUnlock-3;
			
			list.ScrollToItem(CurrentItem+1, 0.0f);
		
			StartCoroutine(PlaySwoopAnimations(CurrentItem+1));
			
			UpdateList();
			
			SaveController.Instance.ResetCurrentNewUnlock();
		}
		
		WeeklyHeader.Text = SaveController.Instance.GetText("highscore_4");
		AllTimeHeader.Text = SaveController.Instance.GetText("highscore_6");
		
		// Monthly is read as well, but only weekly and all-time are shown.
		SaveController.Instance.GetHighScores(out currentWeekly, out currentMonthly, out currentAllTime);
		
		WeeklyAmount.Text = currentWeekly.ToString("#,##0");
		AllTimeAmount.Text = currentAllTime.ToString("#,##0");
		
		CurrentLevelText.Text = SaveController.Instance.GetLevel().ToString();
		// Progress is the current EXP times the increment SaveController returns, used as a 0-1
		// fraction below.
		LevelProgressBar.Value = SaveController.Instance.GetCurrentEXP() * SaveController.Instance.GetEXPIncrement(0, false);
		
		// A bar at exactly 1.0 is held at 0.99, so the label reads 99% rather than 100%.
		if(LevelProgressBar.Value == 1.0f)
			LevelProgressBar.Value = 0.99f;
		
		// ##0 rounds to a whole percent: 0.456 gives 45.6, shown as 46%.
		CurrentExpText.Text = (LevelProgressBar.Value*100.0f).ToString("##0") + "%";
		
	}
	
	/// <summary>
	/// Back button: PRESS shrinks it, plays the button sound and arms buttonPressed; RELEASE or TAP
	/// then locks buttons and starts HandleBackClicked. Whichever of RELEASE and TAP comes first
	/// clears buttonPressed, so the action runs once. The menu, info, patty-add and platform
	/// buttons follow the same pattern.
	/// </summary>
	void BackDelegate(ref POINTER_INFO ptr)
	{	
		if(!buttonLocked)
		{
			switch (ptr.evt)
			{
				case POINTER_INFO.INPUT_EVENT.PRESS:
					BackButton.transform.localScale = BackButtonScale*0.8f;
					
					buttonPressed = true;
					
					AudioController.Play("sfx_general_button");
					
					break;
				case POINTER_INFO.INPUT_EVENT.RELEASE:
				case POINTER_INFO.INPUT_EVENT.TAP:
					if(buttonPressed)
					{
						buttonPressed = false;
						
						buttonLocked = true;
						
						BackButton.transform.localScale = BackButtonScale;
						
						StartCoroutine(HandleBackClicked());
					}
					
					break;
			}
		}
	}
	
	/// <summary>
	/// Unlocks before leaving for the Player screen; also started by Escape in Update, where no
	/// lock was taken.
	/// </summary>
	IEnumerator HandleBackClicked()
	{
		yield return new WaitForSeconds(0.001f);
		
		buttonLocked = false;
			
		ScreenManager.Instance.GoToScreen("Player");
	}
	
	/// <summary>
	/// Info buttons are enabled only on the centred card; the pressed object comes from
	/// ptr.targetObj and is scaled from the shared InfoButtonScale.
	/// </summary>
	void InfoDelegate(ref POINTER_INFO ptr)
	{	
		if(!buttonLocked)
		{
			switch (ptr.evt)
			{
				case POINTER_INFO.INPUT_EVENT.PRESS:
					ptr.targetObj.transform.localScale = InfoButtonScale*0.8f;
					
					buttonPressed = true;
					
					AudioController.Play("sfx_general_button");
					
					break;
				case POINTER_INFO.INPUT_EVENT.RELEASE:
				case POINTER_INFO.INPUT_EVENT.TAP:
					if(buttonPressed)
					{
						buttonPressed = false;
						
						buttonLocked = true;
						
						ptr.targetObj.transform.localScale = InfoButtonScale;
						
						StartCoroutine(HandleInfoClicked());
					}
					
					break;
			}
		}
	}
	
	/// <summary>
	/// Opens the environment info popup for Environments[CurrentItem], passing its level name and
	/// powerup sprites, with the player-info flag off.
	/// </summary>
	IEnumerator HandleInfoClicked()
	{
		yield return new WaitForSeconds(0.001f);
		
		ScreenManager.Instance.SetInfoIsPlayer(false);
		ScreenManager.Instance.SetInfoItem(Environments[CurrentItem].levelName, Environments[CurrentItem].powerupSprites);
		
		ScreenManager.Instance.ShowPopup("InfoEnvironment");
		
		buttonLocked = false;
	}
	
	/// <summary>
	/// Menu button, same press and release pattern; leads to the MainMenu popup.
	/// </summary>
	void MenuDelegate(ref POINTER_INFO ptr)
	{	
		if(!buttonLocked)
		{
			switch (ptr.evt)
			{
				case POINTER_INFO.INPUT_EVENT.PRESS:
					MenuButton.transform.localScale = MenuButtonScale*0.8f;
					
					buttonPressed = true;
					
					AudioController.Play("sfx_general_button");
					
					break;
				case POINTER_INFO.INPUT_EVENT.RELEASE:
				case POINTER_INFO.INPUT_EVENT.TAP:
					if(buttonPressed)
					{
						buttonPressed = false;
						
						buttonLocked = true;
						
						MenuButton.transform.localScale = MenuButtonScale;
						
						StartCoroutine(HandleMenuClicked());
					}
					
					break;
			}
		}
	}
	
	IEnumerator HandleMenuClicked()
	{
		yield return new WaitForSeconds(0.001f);
		
		ScreenManager.Instance.ShowPopup("MainMenu");
		
		buttonLocked = false;
	}
	
	/// <summary>
	/// Patty add button, same press and release pattern; leads to the Purchase popup.
	/// </summary>
	void KrabbyPattyAddDelegate(ref POINTER_INFO ptr)
	{	
		if(!buttonLocked)
		{
			switch (ptr.evt)
			{
				case POINTER_INFO.INPUT_EVENT.PRESS:
					KrabbyPattyAddButton.transform.localScale = KrabbyPattyAddScale*0.8f;
					
					buttonPressed = true;
					
					AudioController.Play("sfx_general_button");
					
					break;
				case POINTER_INFO.INPUT_EVENT.RELEASE:
				case POINTER_INFO.INPUT_EVENT.TAP:
					if(buttonPressed)
					{
						buttonPressed = false;
						
						buttonLocked = true;
						
						KrabbyPattyAddButton.transform.localScale = KrabbyPattyAddScale;
						
						StartCoroutine(HandleKrabbyPattyAddClicked());
					}
					
					break;
			}
		}
	}
	
	/// <summary>
	/// Sends two Upsight content requests and flags ScreenManager before showing the Purchase
	/// popup, then unlocks buttons.
	/// </summary>
	IEnumerator HandleKrabbyPattyAddClicked()
	{
		yield return new WaitForSeconds(0.001f);
		
		Upsight.sendContentRequest("add_krabby_patties_plus_or_menu", false, true);
		Upsight.sendContentRequest("add_krabby_patties_plus_only", false, true);
		
		ScreenManager.Instance.SetKPMenuClicked(true);
		
		ScreenManager.Instance.ShowPopup("Purchase");
		
		buttonLocked = false;
	}
	
	/// <summary>
	/// Platform button: the store flags pick Google Play first, then Amazon, else Game Center,
	/// matching the sprite chosen in Start.
	/// </summary>
	void GameCenterDelegate(ref POINTER_INFO ptr)
	{	
		if(!buttonLocked)
		{
			switch (ptr.evt)
			{
				case POINTER_INFO.INPUT_EVENT.PRESS:
					GameCenterButton.transform.localScale = GameCenterScale*0.8f;
					
					buttonPressed = true;
					
					AudioController.Play("sfx_general_button");
					
					break;
				case POINTER_INFO.INPUT_EVENT.RELEASE:
				case POINTER_INFO.INPUT_EVENT.TAP:
					if(buttonPressed)
					{
						buttonPressed = false;
						
						buttonLocked = true;
						
						GameCenterButton.transform.localScale = GameCenterScale;
						
						if(Google)
						{
							StartCoroutine(HandleGooglePlayClicked());
						}else
						if(Amazon)
						{
							StartCoroutine(HandleAmazonStoreClicked());
						}else{
							StartCoroutine(HandleGameCenterClicked());
						}
					}
					
					break;
			}
		}
	}
	
	/// <summary>
	/// Each platform coroutine defers by at least a frame, asks SaveController to open its service,
	/// and then unlocks buttons.
	/// </summary>
	IEnumerator HandleGameCenterClicked()
	{
		yield return new WaitForSeconds(0.001f);
		
		SaveController.Instance.OpenGameCenter();
		
		buttonLocked = false;
	}
	
	IEnumerator HandleGooglePlayClicked()
	{
		yield return new WaitForSeconds(0.001f);
		
		SaveController.Instance.OpenGooglePlay();
		
		buttonLocked = false;
	}
	
	IEnumerator HandleAmazonStoreClicked()
	{
		yield return new WaitForSeconds(0.001f);
		
		SaveController.Instance.OpenAmazonStore();
		
		buttonLocked = false;
	}
}
