/*
 * Turns the first touch into bubble selection calls on a BubbleManager on the same object, and
 * strong device acceleration into shake calls. A touch that begins on a collider tagged Bubble
 * selects it, and moving updates the selection. Ending, cancelling or switching fingers releases
 * it. Shake detection runs every frame, even when touch controls are switched off.
 */
using UnityEngine;

public class InputManager : MonoBehaviour
{
	/// <summary>
	/// Bubble held since the touch began; every release path calls UnselectedBubble and then sets
	/// this to null.
	/// </summary>
	private Transform selectedBubble;
	private BubbleManager bubbleManager;
	private GameplayUIManager gameplayUIManager;
	private bool gameplayControls = true;
	private int lastFingerID;

	void Start()
	{
		bubbleManager = GetComponent<BubbleManager>();
		gameplayUIManager = GetComponent<GameplayUIManager>();
	}

	void Update()
	{
		if(gameplayControls)
		{
			bool touchBegin = false;
			bool touchMove = false;
			bool touchEnd = false;
		
			if(Input.touchCount > 0)
			{
				touchBegin = Input.touches[0].phase == TouchPhase.Began;
				touchMove = Input.touches[0].phase == TouchPhase.Moved;
				touchEnd = Input.touches[0].phase == TouchPhase.Ended;
				// A different finger now in slot zero ends the held gesture, so the selection is
				// dropped before this frame's phase is handled.
				if(Input.touches[0].fingerId != lastFingerID && selectedBubble != null)
				{
					bubbleManager.UnselectedBubble(false);
					selectedBubble = null;
				}
				
				// True for the Ended and Canceled phases; Began, Moved and Stationary keep the
				// selection.
				if((touchBegin == false && touchMove == false && Input.touches[0].phase != TouchPhase.Stationary) ||
					Input.touches[0].phase == TouchPhase.Canceled)
				{
					if(selectedBubble != null)
					{
						bubbleManager.UnselectedBubble(false);
						selectedBubble = null;
					}
				}
				lastFingerID = Input.touches[0].fingerId;
			}
			
			if(touchBegin)
			{
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				RaycastHit2D[] hits = Physics2D.RaycastAll(ray.origin,ray.direction,20f);
				foreach (RaycastHit2D hit in hits)
				{
					if (hit.collider.transform.tag == "Bubble")
					{
						selectedBubble = hit.transform;
						bubbleManager.SelectedBubble(selectedBubble.GetComponent<Bubble>());
						break;
					}
				}
			}
			else if(touchMove)
			{
				// selectedBubble stays unchanged; the manager is only told which bubble is now
				// under the finger.
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				RaycastHit2D[] hits = Physics2D.RaycastAll(ray.origin,ray.direction,20f);
				foreach (RaycastHit2D hit in hits)
				{
					
					if (hit.collider.transform.tag == "Bubble")
					{
						bubbleManager.UpdateSelection(hit.transform.GetComponent<Bubble>());
						break;
					}
				}
			}
			else if(touchEnd)
			{
				if(selectedBubble != null)
				{
					bubbleManager.UnselectedBubble(false);
					selectedBubble = null;
				}
			}
		}
		// With x = 1.8 only the bubble manager reacts; with x = -2.3 the UI reacts as well.
		if(Mathf.Abs(Input.acceleration.x) > 1.5f || Mathf.Abs(Input.acceleration.y) > 1.5f)
		{
			bubbleManager.ShookPhone(Input.acceleration); 
			if(Mathf.Abs(Input.acceleration.x) > 2f || Mathf.Abs(Input.acceleration.y) > 2f)
			{
				gameplayUIManager.ShookPhone(Input.acceleration); 
			}
		}
	}

	/// <summary>
	/// Only gates touch handling; it does not clear a current selection.
	/// </summary>
	public void SetActiveGamePlayControls(bool b)
	{
		gameplayControls = b;
	}
}
