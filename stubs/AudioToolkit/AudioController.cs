// Stands in for ClockStone's Audio Toolkit (AudioController, AudioObject). No sound is made; the
// controller keeps what plays, for the game's IsPlaying checks: Playing (every sound playing, music
// too) and Music (the one music). Category volumes and pauses are taken and change nothing.
// The clips' lengths are not known here. A sound named "..._loop" and the music play until they
// are stopped; any other sound is a one-shot, heard in the frame it starts (after its delay, if it
// has one): it ends at the next Engine.Tweens step, so a check made later in that frame still
// finds it playing. A stop with a fade ends the sound when the fade has run out.
using System.Collections.Generic;
using UnityEngine;

public class AudioObject : MonoBehaviour
{
	public string audioID;
	public float volume = 1f;
	public float pitch = 1f;
	// a one-shot: the time before it ends; a sound fading out: the fade left
	internal float timeLeft;
	internal bool loop;
	internal bool stopping;
}

public static class AudioController
{
	public static List<AudioObject> Playing = new List<AudioObject>();
	public static AudioObject Music;

	public static AudioObject Play(string audioID)
	{
		return Play(audioID, 1f, 0f, 0f);
	}

	// each sound is an object of its own, as in the toolkit
	public static AudioObject Play(string audioID, float volume, float delay, float startTime)
	{
		AudioObject sound = new GameObject(audioID).AddComponent<AudioObject>();
		sound.audioID = audioID;
		sound.volume = volume;
		sound.timeLeft = delay;
		sound.loop = audioID.EndsWith("_loop");
		Playing.Add(sound);
		// once, even after Engine.Reset has emptied the event
		Engine.Tweens -= Step;
		Engine.Tweens += Step;
		return sound;
	}

	public static void PlayMusic(string audioID)
	{
		if (Music != null)
			End(Music);
		Music = Play(audioID);
		Music.loop = true;
	}

	public static bool IsPlaying(string audioID)
	{
		return Playing.Exists(s => s.audioID == audioID);
	}

	public static void Stop(string audioID)
	{
		foreach (AudioObject sound in Playing.FindAll(s => s.audioID == audioID))
			End(sound);
	}

	public static void Stop(string audioID, float fadeOutLength)
	{
		foreach (AudioObject sound in Playing.FindAll(s => s.audioID == audioID))
			FadeOut(sound, fadeOutLength);
	}

	public static void StopMusic(float fadeOut)
	{
		if (Music != null)
			FadeOut(Music, fadeOut);
	}

	public static void SetCategoryVolume(string name, float volume)
	{
	}

	public static void PauseCategory(string categoryName, float fadeOut)
	{
	}

	public static void UnpauseCategory(string categoryName, float fadeIn)
	{
	}

	static void FadeOut(AudioObject sound, float fadeOutLength)
	{
		if (fadeOutLength <= 0f)
			End(sound);
		else if (!sound.stopping)
		{
			sound.stopping = true;
			sound.timeLeft = fadeOutLength;
		}
	}

	static void End(AudioObject sound)
	{
		Playing.Remove(sound);
		if (Music == sound)
			Music = null;
		Object.Destroy(sound.gameObject);
	}

	static void Step()
	{
		foreach (AudioObject sound in Playing.ToArray())
			if (!sound.loop || sound.stopping)
			{
				sound.timeLeft -= Time.deltaTime;
				if (sound.timeLeft < Time.deltaTime / 2f)
					End(sound);
			}
	}
}
