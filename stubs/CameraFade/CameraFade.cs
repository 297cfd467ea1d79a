// Stands in for the CameraFade community script: a colour laid over the whole screen that fades in
// or out. Nothing is drawn; the fade's colour, direction, length and the time it has run (counted
// at each Engine.Tweens step, up to its length) are kept for the start (host/) and the tests.
// A fade in goes from the colour to a clear screen; a fade out from a clear screen to the colour.
using UnityEngine;

public static class CameraFade
{
	public static Color OverlayColor;
	public static bool IsFadeIn;
	public static float Duration;
	public static float TimePassed;

	public static void StartAlphaFade(Color newScreenOverlayColor, bool isFadeIn, float fadeDuration)
	{
		OverlayColor = newScreenOverlayColor;
		IsFadeIn = isFadeIn;
		Duration = fadeDuration;
		TimePassed = 0f;
		// once, even after Engine.Reset has emptied the event
		Engine.Tweens -= Step;
		Engine.Tweens += Step;
	}

	static void Step()
	{
		TimePassed = Mathf.Min(TimePassed + Time.deltaTime, Duration);
		if (TimePassed == Duration)
			Engine.Tweens -= Step;
	}
}
