// Stand-in for Unity's device and player statics (Time, Input, Touch, Gyroscope, Screen,
// SystemInfo, Application, Debug, TouchScreenKeyboard): their values come from Engine's settings
// and the input the host gives. The gyroscope reports no turn, and Debug.Log writes nowhere.
using System;
using System.IO;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum KeyCode { None, Escape, Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9 }

	public enum SystemLanguage { English, Dutch, French, German, Unknown }

	public enum TouchScreenKeyboardType { Default, NumberPad, EmailAddress }

	public static class Time
	{
		public static float deltaTime { get { return Engine.FrameStep; } }
		public static float time { get { return Engine.time; } }
	}

	public struct Touch
	{
		public Touch(int fingerId, TouchPhase phase, Vector3 position)
		{
			this.fingerId = fingerId;
			this.phase = phase;
			this.position = position;
		}

		public int fingerId { get; private set; }
		public TouchPhase phase { get; private set; }
		public Vector2 position { get; private set; }
	}

	public class Gyroscope
	{
		public bool enabled { get; set; }
		public Vector3 rotationRateUnbiased { get { return Vector3.zero; } }
	}

	public static class Input
	{
		static Gyroscope gyroscope = new Gyroscope();

		public static bool GetKeyDown(KeyCode key) { return Engine.keysDown.Contains(key); }
		public static int touchCount { get { return Engine.touches.Count; } }
		public static Touch[] touches { get { return Engine.touches.ToArray(); } }
		public static Vector3 mousePosition { get { return Engine.touches.Count > 0 ? (Vector3)Engine.touches[0].position : Vector3.zero; } }
		public static Vector3 acceleration { get { return Engine.Acceleration; } }
		public static Gyroscope gyro { get { return gyroscope; } }
	}

	public static class Screen
	{
		public static int width { get { return Engine.ScreenWidth; } }
		public static int height { get { return Engine.ScreenHeight; } }
	}

	public static class SystemInfo
	{
		/// <summary>
		/// Unlike Unity, which gives the device's model, this stub gives the name of the machine it
		/// runs on.
		/// </summary>
		public static string deviceModel { get { return Environment.MachineName; } }
	}

	public static class Application
	{
		public static int targetFrameRate { get; set; }
		public static SystemLanguage systemLanguage { get { return Engine.Language; } }

		public static string persistentDataPath
		{
			get
			{
				Directory.CreateDirectory(Engine.DataPath);
				return Engine.DataPath;
			}
		}

		public static void OpenURL(string url)
		{
			// Unity hands the address to the system to open; this stub only records and reports
			// it.
			Engine.OpenedUrls.Add(url);
			Engine.Report("open URL " + url);
		}

		public static void Quit()
		{
			// Unity closes the player; this stub only sets a flag and reports it.
			Engine.QuitRequested = true;
			Engine.Report("the game quits");
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
		}
	}

	public class TouchScreenKeyboard
	{
		public static bool hideInput { get; set; }
		public string text { get; set; }
		public bool active { get; set; }
		public bool done { get; set; }
		public bool wasCanceled { get; set; }

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType)
		{
			Engine.Keyboard = new TouchScreenKeyboard { text = text, active = true };
			Engine.Report("the on-screen keyboard opens (" + keyboardType + ")");
			return Engine.Keyboard;
		}
	}
}
