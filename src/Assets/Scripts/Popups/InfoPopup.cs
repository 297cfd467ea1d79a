/*
 * Shows information about either a power player or a level area inside a scroll list. Init asks
 * ScreenManager which kind and item to show, then loads player sprites and one body text, or gives
 * the scroll sprites an area material and fills numbered body texts. Update keeps scrolling
 * enabled only when the content outgrows the view, clamps the scroll position and toggles the top
 * and bottom bars. The close button and Escape run HandleCloseClicked, which eases the Animator
 * out before reporting the popup closed.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class InfoPopup : MonoBehaviour
{
	[SerializeField]
	private UIButton3D CloseButton;
	[SerializeField]
	private SpriteText Header;
	[SerializeField]
	private SpriteText[] Body;
	[SerializeField]
	private SpriteRenderer[] Sprite;
	[SerializeField]
	private Material[] Materials;
	[SerializeField]
	private GameObject[] ScrollSprites;
	[SerializeField]
	private UIScrollList ScrollList;

	[SerializeField]
	private GameObject TopBar;
	[SerializeField]
	private GameObject BottomBar;

	private bool buttonLocked = false;
	private bool buttonPressed = false;
	private Vector3 CloseButtonScale;

	/// <summary>
	/// Update compares sprites with 4 and 3 to pick the scroll limit.
	/// </summary>
	private float maxSprites = 4F;
	private float sprites = 0F;
	private int bodies;
	private float screenPercentage;
	
	private void Start()
	{
		CloseButton.AddInputDelegate(CloseDelegate);
		CloseButtonScale = CloseButton.transform.localScale;
		
		((BoxCollider)CloseButton.collider).size *= 1.5F;
	}

	public void Init()
	{
		Debug.Log ("InfoPopup: Init");

		bool isPlayer = ScreenManager.Instance.GetInfoIsPlayer();
		string item = ScreenManager.Instance.GetInfoItem();

		// Player view: every sprite loads the resource "Choose_PowerPlayer_" + item, and every
		// body gets the same item + "_info" text.
		if (isPlayer) {
			sprites = maxSprites;
			for(int i = 0; i<Sprite.Length; i++){
				Sprite[i].sprite = Resources.Load<UnityEngine.Sprite>("Choose_PowerPlayer_" + item);
			}

			Header.Text = SaveController.Instance.GetText(item + "_menu_name");

			for(int i = 0; i<Body.Length; i++){
				Body[i].Text = SaveController.Instance.GetText(item + "_info");
			}

		} else {
			int levelArea = 0;
			// Unlisted items keep area 0 and the previous sprites and bodies values.
			switch(item) {
			case "BikiniBottom":
				levelArea = 0;
				sprites = 3;
				bodies = 4;
				break;
			case "JellyfishFields":
				levelArea = 1;
				sprites = 3;
				bodies = 4;
				break;
			}
			
			// Only the first sprites entries get the area material; the loop stops at the first
			// index past that count.
			for(int i=0; i<ScrollSprites.Length; i++){
				if(i < sprites){
					ScrollSprites[i].renderer.material = Materials[levelArea];
				} else {
					break;
				}
			}
			
			Header.Text = SaveController.Instance.GetText(item + "_menu_name");
			
			// Fills keys item_info_1 to item_info_<bodies>, clears the first slot past that and
			// stops; with bodies 4 and six slots, slots 0–3 are filled, slot 4 cleared, slot 5
			// untouched.
			for(int i=0; i<Body.Length; i++){
				if(i<bodies){
					Body[i].Text = SaveController.Instance.GetText(item + "_info_" + (i+1).ToString());
				} else {
					Body[i].Text = string.Empty;
					break;
				}
			}
		}
		
		// The scroll returns to the top before each ease-in.
		ScrollList.ScrollPosition = 0F;
		GetComponent<Animator>().SetBool("easeIn", true);
	}

	private void Update()
	{
		if (!buttonLocked && Input.GetKeyDown(KeyCode.Escape))
		{
			buttonLocked = true;
			StartCoroutine(HandleCloseClicked());
		}

		// Maximum scroll position: 1 for four sprites, 0.725 for three; any other count keeps the
		// previous value.
		if (sprites == 4F) {
			screenPercentage = 1F;
		} else if (sprites == 3F) {
			screenPercentage = 0.725F;
		}
		
		// Scrolling is enabled only when the content extents exceed the viewable height less a 0.2
		// margin.
		if(ScrollList.ContentExtents > (ScrollList.viewableArea.y - 0.2F)){
			ScrollList.controlIsEnabled = true;
			
			// At the top only the bottom bar shows, at the limit only the top bar, and in between
			// both.
			if(ScrollList.ScrollPosition <= 0F){
				ScrollList.ScrollPosition = 0F;
				
				TopBar.SetActive(false);
				BottomBar.SetActive(true);
			} else if(ScrollList.ScrollPosition >= screenPercentage){
				ScrollList.ScrollPosition = screenPercentage;
				
				TopBar.SetActive(true);
				BottomBar.SetActive(false);
			} else {
				TopBar.SetActive(true);
				BottomBar.SetActive(true);
			}
		} else {
			ScrollList.controlIsEnabled = false;
			TopBar.SetActive(false);
			BottomBar.SetActive(false);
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
		
		buttonLocked = false;

		GetComponent<Animator>().SetBool("easeIn", false);

		yield return new WaitForSeconds(0.15F);

		ScreenManager.Instance.PopupClosed();
	}
}
