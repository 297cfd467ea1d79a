using UnityEngine;

public class WebViewFactory : MonoBehaviour
{
	/// <summary>
	/// Each call creates a new scene object; nothing here destroys it.
	/// </summary>
	public WebViewObject CreateWebViewObject()
	{
		return new GameObject("WebViewObject").AddComponent<WebViewObject>();
	}
}
