// Stands in for the CameraFade community script: a colour laid over the whole screen that fades in
// or out. Nothing is drawn here, so a fade is taken and shows nothing.
using UnityEngine;

public static class CameraFade
{
	public static void StartAlphaFade(Color newScreenOverlayColor, bool isFadeIn, float fadeDuration)
	{
	}
}
