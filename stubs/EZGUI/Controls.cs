// Stands in for EZ GUI's controls: UIButton3D, UIButton, UISlider, UIProgressBar and UIScrollList.
// Nothing is drawn and nothing is hit-tested here: the start (host/) finds the control a touch
// falls on and hands it a POINTER_INFO through OnInput(ref POINTER_INFO), which passes it to each
// input delegate while controlIsEnabled. UIButton is also a list item (IUIListObject), as EZ GUI's
// UIListButton is: a UIScrollList holds the UIButton on the root of each object it is given.
using UnityEngine;
using System.Collections.Generic;

public class UIButton3D : MonoBehaviour, IUIObject
{
	public bool controlIsEnabled = true;
	EZInputDelegate inputDelegate;

	public void AddInputDelegate(EZInputDelegate del)
	{
		inputDelegate += del;
	}

	public void OnInput(ref POINTER_INFO ptr)
	{
		if (controlIsEnabled && inputDelegate != null)
			inputDelegate(ref ptr);
	}
}

public class UIButton : MonoBehaviour, IUIListObject
{
	public bool controlIsEnabled = true;
	EZInputDelegate inputDelegate;

	public void AddInputDelegate(EZInputDelegate del)
	{
		inputDelegate += del;
	}

	public void OnInput(ref POINTER_INFO ptr)
	{
		if (controlIsEnabled && inputDelegate != null)
			inputDelegate(ref ptr);
	}
}

// The start moves the knob by setting Value.
public class UISlider : MonoBehaviour, IUIObject
{
	float sliderValue;
	EZValueChangedDelegate changeDelegate;

	public float Value
	{
		get { return sliderValue; }
		set
		{
			if (sliderValue == value)
				return;
			sliderValue = value;
			if (changeDelegate != null)
				changeDelegate(this);
		}
	}

	public void AddValueChangedDelegate(EZValueChangedDelegate del)
	{
		changeDelegate += del;
	}

	// IUIObject asks for it; no touch reaches a slider
	public void AddInputDelegate(EZInputDelegate del)
	{
	}
}

public class UIProgressBar : MonoBehaviour
{
	float barValue;

	// a fraction: kept within 0 and 1, as EZ GUI does
	public float Value
	{
		get { return barValue; }
		set { barValue = Mathf.Clamp01(value); }
	}
}

// Items are not laid out or drawn: each object added is put under the list, at its place.
// ScrollPosition is the fraction of the way along the list (item i of n at i / (n - 1)).
// ContentExtents and viewableArea are the sizes the scene gives the list; the start sets them.
public class UIScrollList : MonoBehaviour, IUIObject
{
	public ItemSnappedDelegate snapDoneDelegate;
	public bool controlIsEnabled = true;
	public float ScrollPosition;
	public float ContentExtents;
	public Vector2 viewableArea;
	public IUIListObject SelectedItem;
	List<IUIListObject> items = new List<IUIListObject>();
	EZInputDelegate inputDelegate;
	IUIListObject scrollItem;
	float scrollFrom;
	float scrollTo;
	float scrollTime;
	float scrollElapsed;

	public int Count
	{
		get { return items.Count; }
	}

	public void AddInputDelegate(EZInputDelegate del)
	{
		inputDelegate += del;
	}

	public void OnInput(ref POINTER_INFO ptr)
	{
		if (controlIsEnabled && inputDelegate != null)
			inputDelegate(ref ptr);
	}

	public void AddItem(GameObject itemGO)
	{
		itemGO.transform.parent = transform;
		itemGO.transform.localPosition = Vector3.zero;
		items.Add(itemGO.GetComponent<IUIListObject>());
	}

	public IUIListObject GetItem(int index)
	{
		return items[index];
	}

	public void ScrollToItem(int index, float scrollTime)
	{
		if (index < 0 || index >= items.Count)
			return;
		scrollItem = items[index];
		scrollFrom = ScrollPosition;
		scrollTo = items.Count > 1 ? (float)index / (items.Count - 1) : 0f;
		this.scrollTime = scrollTime;
		scrollElapsed = 0f;
		Engine.Tweens -= Scroll;
		Engine.Tweens += Scroll;
	}

	public void ScrollToItem(int index, float scrollTime, EZAnimation.EASING_TYPE easing)
	{
		ScrollToItem(index, scrollTime);
	}

	// a frame of the scroll; at its end the list snaps to the item and says so
	void Scroll()
	{
		scrollElapsed += Time.deltaTime;
		if (scrollElapsed < scrollTime - Time.deltaTime / 2f)
		{
			ScrollPosition = scrollFrom + (scrollTo - scrollFrom) * scrollElapsed / scrollTime;
			return;
		}
		ScrollPosition = scrollTo;
		Engine.Tweens -= Scroll;
		if (snapDoneDelegate != null)
			snapDoneDelegate(scrollItem);
	}
}
