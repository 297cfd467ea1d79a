// A game on the engine stand-in: the scene built, the frames run, and the commands a person types
// turned into the input a device gives (EZ GUI pointer events, touches, keys, the accelerometer, the
// app going to the background). What opens, closes or is reported is written as it happens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

public class Game
{
	/// <summary>
	/// Help text that Program prints at start and Run prints for any unknown word; it names the
	/// words the switch in Run accepts.
	/// </summary>
	public const string Commands = "tap <button>, swipe left|right, pick, bubbles, chain <n> <n> <n>..., escape, shake, background, foreground, slider <name> <value>, type <text>, wait <seconds>, show, quit";

	/// <summary>
	/// Starts as TextWriter.Null, so anything the engine reports while the constructor loads the
	/// scene is dropped. Start and every Run replace it, and the Reported handler reads this field
	/// on each report, so lines go to the latest writer.
	/// </summary>
	TextWriter output = TextWriter.Null;
	/// <summary>
	/// The screen name Step last saw; null until the first GoToScreen, which Start waits for and
	/// Show prints as the company splash.
	/// </summary>
	string screen;
	/// <summary>
	/// Popup names as of the last frame, bottom first; Step compares each new stack against it.
	/// </summary>
	List<string> popups = new List<string>();
	/// <summary>
	/// Field numbers each bubble on first sight as the count so far plus one; nothing here removes
	/// entries, so no number is given twice.
	/// </summary>
	Dictionary<GameObject, int> numbers = new Dictionary<GameObject, int>();

	public Game(string dataPath, SystemLanguage language, int width, int height, int seed)
	{
		// Every setting is made before Engine.Load runs Scene.Build.
		Engine.Reset();
		Engine.DataPath = dataPath;
		Engine.Language = language;
		Engine.ScreenWidth = width;
		Engine.ScreenHeight = height;
		Engine.Seed(seed);
		Engine.Reported += line => output.WriteLine("  " + line);
		Engine.Load(Scene.Build);
	}

	// the company splash, then the title screen
	public void Start(TextWriter writer)
	{
		output = writer;
		output.WriteLine("  company splash (RenvoBex)");
		// as the app starts, a device's Unity player tells the objects, once they have started, that it is not paused
		Step(Engine.FrameStep);
		Engine.ApplicationPause(false);
		// Waits up to 300 frames for the first screen; if none comes, it goes on, and Show reports
		// the company splash.
		for (int i = 0; i < 300 && screen == null; i++)
		{
			Step(Engine.FrameStep);
		}
		Step(2f);
		Show();
	}

	// runs one command line; false once the game has quit
	public bool Run(string line, TextWriter writer)
	{
		output = writer;
		line = line.Trim();
		// Blank lines and lines starting with # are skipped without an echo, so a command file can
		// carry notes.
		if (line.Length == 0 || line.StartsWith("#"))
		{
			return true;
		}
		output.WriteLine("> " + line);
		string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		// The text after the first word, with its inner spacing kept, so "type a  b" types "a  b";
		// words[0] exists because the trimmed line is not empty.
		string rest = line.Substring(words[0].Length).Trim();
		try
		{
			switch (words[0].ToLowerInvariant())
			{
				case "tap":
					Tap(rest);
					break;
				case "swipe":
					Swipe(rest);
					break;
				case "pick":
					Pick();
					break;
				case "bubbles":
					Bubbles();
					break;
				case "chain":
					Chain(words);
					break;
				case "escape":
					Engine.PressKey(KeyCode.Escape);
					Step(0.5f);
					break;
				case "shake":
					Engine.Acceleration = new Vector3(2.5f, 0f, 0f);
					Step(Engine.FrameStep);
					Engine.Acceleration = Vector3.zero;
					Step(0.5f);
					break;
				case "background":
					Engine.ApplicationPause(true);
					Step(Engine.FrameStep);
					break;
				case "foreground":
					Engine.ApplicationPause(false);
					Step(0.5f);
					break;
				case "slider":
					Slider(words);
					break;
				case "type":
					Type(rest);
					break;
				case "wait":
					Step(float.Parse(rest, CultureInfo.InvariantCulture));
					break;
				case "show":
					Show();
					break;
				case "quit":
					return false;
				default:
					output.WriteLine("  commands: " + Commands);
					break;
			}
		}
		catch (Exception e)
		{
			// Code reached through reflection wraps its exception in TargetInvocationException, so
			// the inner one is printed instead. Frames containing " System." are dropped. An error
			// ends only this command, and the run goes on.
			Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
			output.WriteLine("  error: " + inner.GetType().Name + ": " + inner.Message);
			foreach (string frame in (inner.StackTrace ?? "").Split('\n'))
			{
				if (!frame.Contains(" System."))
				{
					output.WriteLine("    " + frame.Trim());
				}
			}
		}
		// Apart from quit, a run also ends once the game has asked the engine to quit.
		return !Engine.QuitRequested;
	}

	// runs frames for that much game time, saying what opens and closes
	void Step(float seconds)
	{
		// Runs whole frames; half a frame comes off the limit so float drift adds no extra frame.
		// With seconds equal to FrameStep, t is 0 on the first pass and then FrameStep, which is
		// not below half a frame, so exactly one frame runs. Zero or negative seconds run none.
		for (float t = 0f; t < seconds - Engine.FrameStep / 2f; t += Engine.FrameStep)
		{
			Engine.Frame();
			string now = ScreenManager.Instance.GetCurrentScreen();
			if (now != screen)
			{
				screen = now;
				output.WriteLine("  screen " + screen);
			}
			// Popups are compared by name, with closes printed before opens; a popup that closes
			// and opens again within one frame prints nothing.
			List<string> stack = PopupStack().ConvertAll(p => p.name);
			foreach (string popup in popups)
			{
				if (!stack.Contains(popup))
				{
					output.WriteLine("  popup " + popup + " closes");
				}
			}
			foreach (string popup in stack)
			{
				if (!popups.Contains(popup))
				{
					output.WriteLine("  popup " + popup + " opens");
				}
			}
			popups = stack;
		}
	}

	static List<GameObject> PopupStack()
	{
		// Reads ScreenManager's private popupStack by reflection and copies it, so later pushes
		// and pops leave the caller's list unchanged.
		FieldInfo stack = typeof(ScreenManager).GetField("popupStack", BindingFlags.Instance | BindingFlags.NonPublic);
		return new List<GameObject>((List<GameObject>)stack.GetValue(ScreenManager.Instance));
	}

	// what the person sees and touches: the top popup, else the current screen
	GameObject Front()
	{
		// Returns null before any screen has been shown.
		List<GameObject> stack = PopupStack();
		if (stack.Count > 0)
		{
			return stack[stack.Count - 1];
		}
		return Array.Find(Scene.Screens, s => s.name == screen);
	}

	// EZ GUI's tap: a press, then the tap when the finger lifts on the control
	void Tap(string name)
	{
		MonoBehaviour button = FindButton(name);
		if (button == null)
		{
			return;
		}
		// Press and tap come at the same point, the button's screen position, so no movement is
		// seen. After FindButton's note, a disabled button still gets both events.
		POINTER_INFO ptr = new POINTER_INFO();
		ptr.targetObj = (IUIObject)button;
		ptr.devicePos = ScreenPoint(button.transform.position);
		ptr.origPos = ptr.devicePos;
		ptr.evt = POINTER_INFO.INPUT_EVENT.PRESS;
		Send(button, ref ptr);
		Step(Engine.FrameStep);
		ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
		Send(button, ref ptr);
		Step(0.5f);
	}

	/// <summary>
	/// Only these three control types get input; any other MonoBehaviour gets nothing.
	/// </summary>
	static void Send(MonoBehaviour control, ref POINTER_INFO ptr)
	{
		if (control is UIButton3D)
		{
			((UIButton3D)control).OnInput(ref ptr);
		}
		else if (control is UIButton)
		{
			((UIButton)control).OnInput(ref ptr);
		}
		else if (control is UIScrollList)
		{
			((UIScrollList)control).OnInput(ref ptr);
		}
	}

	MonoBehaviour FindButton(string name)
	{
		GameObject front = Front();
		List<MonoBehaviour> buttons = front == null ? new List<MonoBehaviour>() : Buttons(front);
		// Tries the exact name, then the name plus Button, both ignoring case, so "tap play" finds
		// PlayButton. Buttons puts enabled controls first, so an enabled one wins over a disabled
		// one of the same name.
		MonoBehaviour found = buttons.Find(b => string.Equals(b.name, name, StringComparison.OrdinalIgnoreCase))
			?? buttons.Find(b => string.Equals(b.name, name + "Button", StringComparison.OrdinalIgnoreCase));
		if (found == null)
		{
			// Only enabled buttons are offered as choices.
			output.WriteLine("  no button " + name + " here; buttons: " + string.Join(", ", buttons.FindAll(b => ButtonEnabled(b)).ConvertAll(b => b.name)));
		}
		else if (!ButtonEnabled(found))
		{
			output.WriteLine("  " + found.name + " is not enabled");
		}
		return found;
	}

	// the buttons in view, those that answer first
	static List<MonoBehaviour> Buttons(GameObject root)
	{
		List<MonoBehaviour> buttons = new List<MonoBehaviour>();
		List<MonoBehaviour> disabled = new List<MonoBehaviour>();
		foreach (Transform t in Tree(root.transform))
		{
			UIButton3D button3D = t.GetComponent<UIButton3D>();
			UIButton button = t.GetComponent<UIButton>();
			// A UIButton directly under a scroll list is one of the list's items and is left to
			// Pick; a UIButton3D there is still kept.
			if (button != null && t.parent != null && t.parent.GetComponent<UIScrollList>() != null)
			{
				button = null;
			}
			if (button3D != null)
			{
				(button3D.controlIsEnabled ? buttons : disabled).Add(button3D);
			}
			else if (button != null)
			{
				(button.controlIsEnabled ? buttons : disabled).Add(button);
			}
		}
		// Enabled buttons come first, and each group keeps tree order.
		buttons.AddRange(disabled);
		return buttons;
	}

	// the objects under root that are active and in view; of a list, only the item scrolled to
	static List<Transform> Tree(Transform root)
	{
		List<Transform> tree = new List<Transform>();
		// An inactive object hides its whole subtree.
		if (!root.gameObject.activeInHierarchy)
		{
			return tree;
		}
		UIScrollList list = root.parent == null ? null : root.parent.GetComponent<UIScrollList>();
		// Of a scroll list's children, only the middle item is walked; the others are skipped with
		// everything under them.
		if (list != null && root != Middle(list))
		{
			return tree;
		}
		// An object out of view is not listed, but its children are still searched.
		if (InView(root))
		{
			tree.Add(root);
		}
		for (int i = 0; i < root.childCount; i++)
		{
			tree.AddRange(Tree(root.GetChild(i)));
		}
		return tree;
	}

	// the item the list has scrolled to
	static Transform Middle(UIScrollList list)
	{
		// The scroll position times Count - 1, rounded, picks the item. For example, 5 items at
		// 0.5 give 2.0, the third item; 4 items at 0.5 give 1.5, which Math.Round takes to the
		// even 2.
		return list.GetItem((int)Math.Round(list.ScrollPosition * (list.Count - 1))).transform;
	}

	static bool InView(Transform t)
	{
		Camera camera = Camera.main;
		Vector3 d = t.position - camera.transform.position;
		float halfHeight = camera.orthographicSize + 0.01f;
		float halfWidth = camera.orthographicSize * Screen.width / Screen.height + 0.01f;
		// Treats the main camera as orthographic: the half height is orthographicSize and the half
		// width is that times the aspect, each with 0.01 to spare. At size 5 on 640x960 the half
		// width is 3.33 plus 0.01. A zero scale on x or y counts as not in view.
		return Math.Abs(d.x) <= halfWidth && Math.Abs(d.y) <= halfHeight && t.lossyScale.x != 0f && t.lossyScale.y != 0f;
	}

	static Vector3 ScreenPoint(Vector3 world)
	{
		Vector3 p = Camera.main.WorldToScreenPoint(world);
		// Depth is dropped, so only the screen position is passed on.
		return new Vector3(p.x, p.y, 0f);
	}

	// the selection list of the power player and environment screens
	UIScrollList List()
	{
		// Any open popup blocks the list commands, because the list lies on the screen beneath it.
		if (PopupStack().Count > 0)
		{
			output.WriteLine("  the " + Front().name + " popup is in the way");
			return null;
		}
		// Takes the first scroll list found under the front screen.
		UIScrollList list = Front() == null ? null : Front().GetComponentInChildren<UIScrollList>();
		if (list == null)
		{
			output.WriteLine("  no list here");
		}
		return list;
	}

	// a finger drawn across the list: left brings the next item, right the one before
	void Swipe(string direction)
	{
		UIScrollList list = List();
		if (list == null)
		{
			return;
		}
		POINTER_INFO ptr = new POINTER_INFO();
		ptr.targetObj = list;
		ptr.origPos = ScreenPoint(list.transform.position);
		ptr.devicePos = ptr.origPos;
		ptr.evt = POINTER_INFO.INPUT_EVENT.PRESS;
		list.OnInput(ref ptr);
		Step(Engine.FrameStep);
		// A drag of 150 pixels: "right" moves right, and any other word moves left.
		ptr.devicePos = ptr.origPos + new Vector3(direction == "right" ? 150f : -150f, 0f, 0f);
		ptr.evt = POINTER_INFO.INPUT_EVENT.DRAG;
		list.OnInput(ref ptr);
		Step(Engine.FrameStep);
		ptr.evt = POINTER_INFO.INPUT_EVENT.RELEASE;
		list.OnInput(ref ptr);
		Step(0.75f);
	}

	// a tap on the picture of the item in the middle of the list
	void Pick()
	{
		UIScrollList list = List();
		if (list == null)
		{
			return;
		}
		Transform item = Middle(list);
		POINTER_INFO ptr = new POINTER_INFO();
		ptr.targetObj = list;
		// Aims at the Sprite under the middle item's first child, but the event is sent to the
		// list itself, not to the item.
		ptr.devicePos = ScreenPoint(item.GetChild(0).Find("Sprite").position);
		ptr.origPos = ptr.devicePos;
		ptr.evt = POINTER_INFO.INPUT_EVENT.PRESS;
		list.OnInput(ref ptr);
		Step(Engine.FrameStep);
		ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
		list.OnInput(ref ptr);
		Step(0.5f);
	}

	// the bubbles in play, each with a number that stays its own while it lives
	List<Bubble> Field()
	{
		List<Bubble> field = new List<Bubble>();
		foreach (GameObject g in GameObject.FindGameObjectsWithTag("Bubble"))
		{
			Bubble b = g.GetComponent<Bubble>();
			// Matched bubbles are left out. The result is sorted by number, so the order stays the
			// same from call to call.
			if (b != null && !b.GetMatched())
			{
				if (!numbers.ContainsKey(g))
				{
					numbers[g] = numbers.Count + 1;
				}
				field.Add(b);
			}
		}
		field.Sort((a, b) => numbers[a.gameObject] - numbers[b.gameObject]);
		return field;
	}

	void Bubbles()
	{
		List<Bubble> field = Field();
		output.WriteLine("  " + field.Count + " bubbles (number kind (type) at x,y: neighbours)");
		foreach (Bubble b in field)
		{
			List<string> neighbours = new List<string>();
			foreach (Bubble n in b.GetNeighbors())
			{
				// Only neighbours that already have a number are listed.
				if (n != null && numbers.ContainsKey(n.gameObject))
				{
					neighbours.Add(numbers[n.gameObject].ToString());
				}
			}
			Vector3 p = b.transform.position;
			output.WriteLine(string.Format(CultureInfo.InvariantCulture, "  {0,3} {1,-14} ({2,2}) at {3,5:0.00},{4,5:0.00}: {5}",
				numbers[b.gameObject], Kind(b), b.GetBubbleType(), p.x, p.y, string.Join(" ", neighbours)));
		}
	}

	static string Kind(Bubble b)
	{
		if (b is TreasureBubble)
		{
			// A treasure bubble shows as x and twice its type: type 1 gives x2, and type 3 gives
			// x6.
			return "x" + 2 * b.GetBubbleType();
		}
		// Other kinds show as the class name without Bubble, so BombBubble becomes Bomb; character
		// bubbles are named by their sprite instead.
		string kind = b.GetType().Name.Replace("Bubble", "");
		if (b is CharacterBubble)
		{
			Sprite sprite = b.GetComponent<SpriteRenderer>().sprite;
			kind = sprite == null ? "?" : sprite.name.Replace("_Bubble", "");
		}
		return kind;
	}

	// a finger put on the first bubble, drawn over the others one a frame, then lifted
	void Chain(string[] words)
	{
		List<Bubble> field = Field();
		List<Bubble> chain = new List<Bubble>();
		// Every number is looked up before any touch is sent, so one unknown number sends nothing;
		// a word that is not a number throws, and Run prints the error.
		for (int i = 1; i < words.Length; i++)
		{
			int number = int.Parse(words[i]);
			Bubble b = field.Find(x => numbers[x.gameObject] == number);
			if (b == null)
			{
				output.WriteLine("  no bubble " + number);
				return;
			}
			chain.Add(b);
		}
		if (chain.Count == 0)
		{
			return;
		}
		for (int i = 0; i < chain.Count; i++)
		{
			if (chain[i] != null)
			{
				// The first bubble begins the touch and each later bubble moves it, one frame
				// apart.
				Engine.Touch(ScreenPoint(chain[i].transform.position), i == 0 ? TouchPhase.Began : TouchPhase.Moved);
				Step(Engine.FrameStep);
			}
		}
		// Lifts the finger at the position Input reports.
		Engine.Touch(Input.mousePosition, TouchPhase.Ended);
		Step(0.5f);
		// The rising score texts are printed after half a second, while they still show; the score
		// follows after another 0.2 seconds for each bubble in the chain.
		Texts(Loose(), "  ");
		Step(0.2f * chain.Count);
		output.WriteLine("  score " + Scene.ScoreText.Text);
	}

	void Slider(string[] words)
	{
		GameObject front = Front();
		UISlider slider = null;
		foreach (Transform t in front == null ? new List<Transform>() : Tree(front.transform))
		{
			// When several sliders share the name, the last one in tree order wins.
			if (t.GetComponent<UISlider>() != null && string.Equals(t.name, words.Length > 1 ? words[1] : "", StringComparison.OrdinalIgnoreCase))
			{
				slider = t.GetComponent<UISlider>();
			}
		}
		if (slider == null || words.Length < 3)
		{
			output.WriteLine("  usage: slider <name> <value from 0 to 1>, with a slider of that name in view");
			return;
		}
		// The value is set directly, then a tenth of a second of frames runs.
		slider.Value = float.Parse(words[2], CultureInfo.InvariantCulture);
		Step(0.1f);
	}

	// the on-screen keyboard: the text typed, then Done
	void Type(string text)
	{
		TouchScreenKeyboard keyboard = Engine.Keyboard;
		if (keyboard == null || !keyboard.active)
		{
			output.WriteLine("  no keyboard is open");
			return;
		}
		// The text is set and one frame runs with the keyboard still open; then the keyboard is
		// marked done and closed.
		keyboard.text = text;
		Step(Engine.FrameStep);
		keyboard.done = true;
		keyboard.active = false;
		Step(0.5f);
	}

	void Show()
	{
		output.WriteLine("  screen: " + (screen ?? "company splash"));
		List<GameObject> stack = PopupStack();
		output.WriteLine("  popups: " + (stack.Count == 0 ? "none" : string.Join(" > ", stack.ConvertAll(p => p.name))));
		output.WriteLine("  patties: " + SaveController.Instance.GetCurrentPatties().ToString("#,##0", CultureInfo.InvariantCulture));
		if (screen == "Gameplay")
		{
			output.WriteLine("  score: " + Scene.ScoreText.Text + ", time left: " + Scene.TimerText.Text);
		}
		GameObject front = Front();
		List<Transform> view = new List<Transform>();
		// With a popup open, the screen behind it is listed too, before the popup's own texts.
		if (stack.Count > 0 && screen != null)
		{
			view.AddRange(Tree(Array.Find(Scene.Screens, s => s.name == screen).transform));
		}
		if (front != null)
		{
			view.AddRange(Tree(front.transform));
		}
		view.AddRange(Loose());
		Texts(view, "    ");
		if (front != null)
		{
			// Only the front object's enabled buttons are listed.
			output.WriteLine("  buttons: " + string.Join(", ", Buttons(front).FindAll(b => ButtonEnabled(b)).ConvertAll(b => b.name)));
		}
	}

	// the texts (and sliders) that show among these objects
	void Texts(List<Transform> view, string indent)
	{
		foreach (Transform t in view)
		{
			SpriteText text = t.GetComponent<SpriteText>();
			// An empty text, or one with alpha at or below 0.01, counts as not showing.
			if (text != null && !string.IsNullOrEmpty(text.Text) && text.Color.a > 0.01f)
			{
				output.WriteLine(indent + (t.parent == null ? "" : t.parent.name + "/") + t.name + ": \"" + text.Text + "\"");
			}
			UISlider slider = t.GetComponent<UISlider>();
			if (slider != null)
			{
				output.WriteLine(indent + t.name + ": " + slider.Value.ToString("0.00", CultureInfo.InvariantCulture));
			}
		}
	}

	// what the game made outside the screens and popups, as the score texts that rise and fade
	static List<Transform> Loose()
	{
		List<Transform> loose = new List<Transform>();
		foreach (GameObject g in GameObject.FindGameObjectsWithTag("Untagged"))
		{
			// Root objects tagged Untagged that are neither screens nor popups; they are searched
			// with Tree, so the same view rules apply.
			if (g.transform.parent == null && Array.IndexOf(Scene.Screens, g) < 0 && Array.IndexOf(Scene.Popups, g) < 0)
			{
				loose.AddRange(Tree(g.transform));
			}
		}
		return loose;
	}

	static bool ButtonEnabled(MonoBehaviour b)
	{
		// Anything that is not a UIButton3D is cast to UIButton, so only objects from Buttons may
		// be passed in.
		return b is UIButton3D ? ((UIButton3D)b).controlIsEnabled : ((UIButton)b).controlIsEnabled;
	}
}
