// Stands in for EZ GUI's (AnBSoft) input types: POINTER_INFO with its INPUT_EVENT, the input,
// value-changed and item-snapped delegates, the IUIObject and IUIListObject interfaces, and
// EZAnimation's easing names. The start (host/) fills a POINTER_INFO for a touch and hands it to
// a control's OnInput.
using UnityEngine;

public delegate void EZInputDelegate(ref POINTER_INFO ptr);
public delegate void EZValueChangedDelegate(IUIObject obj);
public delegate void ItemSnappedDelegate(IUIListObject item);

public struct POINTER_INFO
{
	public enum INPUT_EVENT
	{
		PRESS,
		RELEASE,
		TAP,
		MOVE_OFF,
		RELEASE_OFF,
		DRAG
	}

	public INPUT_EVENT evt;
	// the control touched
	public IUIObject targetObj;
	// where the finger is now, and where it first touched (screen pixels)
	public Vector3 devicePos;
	public Vector3 origPos;
}

public interface IUIObject
{
	Transform transform { get; }
	GameObject gameObject { get; }
	string name { get; }
	void AddInputDelegate(EZInputDelegate del);
}

public interface IUIListObject : IUIObject
{
}

public class EZAnimation
{
	public enum EASING_TYPE
	{
		ElasticOut
	}
}
