/*
 * Fades the camera in from black over two seconds, fades it back to black, then switches to the
 * "Splash" screen through ScreenManager.
 */
using UnityEngine;
using System.Collections;

public class RenvoBexSplash : MonoBehaviour
{
	IEnumerator Start()
	{
		CameraFade.StartAlphaFade(Color.black, true, 2.0f);
		yield return new WaitForSeconds(2.5f);
		CameraFade.StartAlphaFade(Color.black, false, 2.0f);
		yield return new WaitForSeconds(0.5f);
		ScreenManager.Instance.GoToScreen("Splash");
	}
	
	IEnumerator GoToSplash()
	{
		yield return new WaitForSeconds(3.0f);
		ScreenManager.Instance.GoToScreen("Splash");
	}
	
	void Update()
	{
	}
}
