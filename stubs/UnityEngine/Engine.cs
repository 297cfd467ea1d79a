// Stand-in for the Unity player's frame loop: the few entry points that the start (host/)
// uses to make a scene, run frames at a fixed step of 1/30 s, give input and read back what
// the stand-ins report. Not part of Unity's API.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		public static float FrameStep = 1f / 30f;
		public static string DataPath = Path.Combine(Path.GetTempPath(), "bubbleparty");
		public static SystemLanguage Language = SystemLanguage.English;
		public static int ScreenWidth = 640;
		public static int ScreenHeight = 960;
		public static Vector3 Acceleration;
		public static List<string> OpenedUrls = new List<string>();
		public static bool QuitRequested;
		public static TouchScreenKeyboard Keyboard;

		public static event Action Tweens;
		public static event Action<string> Reported;

		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<KeyValuePair<float, Object>> destroys = new List<KeyValuePair<float, Object>>();
		internal static Dictionary<string, Object> prefabs = new Dictionary<string, Object>();
		internal static bool loading;
		internal static float time;
		internal static System.Random random = new System.Random(0);
		internal static List<Touch> touches = new List<Touch>();
		internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

		public static void Report(string line)
		{
			if (Reported != null)
				Reported(line);
		}

		// As in Unity, an exception in a script is logged and the frame goes on.
		internal static void Fault(Exception e)
		{
			string where = e.StackTrace == null ? "" : e.StackTrace.Split('\n')[0].Trim();
			Report("error: " + e.GetType().Name + ": " + e.Message + " " + where);
		}

		public static void Seed(int seed)
		{
			random = new System.Random(seed);
		}

		public static void RegisterPrefab(string name, Object prefab)
		{
			prefabs[name] = prefab;
		}

		public static GameObject MakePrefab(GameObject go)
		{
			go.transform.parent = null;
			go.isAsset = true;
			List<GameObject> tree = new List<GameObject>();
			go.transform.Collect(tree);
			objects.RemoveAll(tree.Contains);
			return go;
		}

		// Builds a scene as Unity loads one: every Awake runs after the whole build, then OnEnable.
		public static void Load(Action build)
		{
			loading = true;
			int first = objects.Count;
			build();
			loading = false;
			foreach (GameObject g in objects.GetRange(first, objects.Count - first))
				if (g.activeInHierarchy)
					foreach (MonoBehaviour mb in Behaviours(g))
						mb.Wake();
		}

		public static void Touch(Vector3 screenPos, TouchPhase phase, int fingerId = 0)
		{
			// One touch at a time: a new touch replaces any finger held, while Unity lists every
			// finger down.
			touches.Clear();
			touches.Add(new Touch(fingerId, phase, screenPos));
		}

		public static void PressKey(KeyCode key)
		{
			keysDown.Add(key);
		}

		public static void ApplicationPause(bool paused)
		{
			foreach (MonoBehaviour mb in ActiveBehaviours())
				mb.Send("OnApplicationPause", paused);
		}

		public static void Reset()
		{
			foreach (GameObject g in objects)
			{
				g.destroyed = true;
				foreach (Component c in g.components)
					c.destroyed = true;
			}
			objects.Clear();
			destroys.Clear();
			prefabs.Clear();
			touches.Clear();
			keysDown.Clear();
			OpenedUrls.Clear();
			QuitRequested = false;
			Keyboard = null;
			Tweens = null;
			Reported = null;
			foreach (Type t in typeof(Engine).Assembly.GetTypes())
				foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
					if (typeof(Delegate).IsAssignableFrom(f.FieldType) && !f.IsInitOnly && !t.IsGenericTypeDefinition)
						f.SetValue(null, null);
			Physics2D.Reset();
			time = 0f;
		}

		static IEnumerable<MonoBehaviour> Behaviours(GameObject g)
		{
			foreach (Component c in g.components.ToArray())
				if (c is MonoBehaviour)
					yield return (MonoBehaviour)c;
		}

		static List<MonoBehaviour> ActiveBehaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject g in objects.ToArray())
				if (g.activeInHierarchy)
					foreach (MonoBehaviour mb in Behaviours(g))
						if (mb.enabled && mb.awoken && !mb.destroyed)
							list.Add(mb);
			return list;
		}

		static bool Live(MonoBehaviour mb)
		{
			return !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy;
		}

		public static void Frame()
		{
			time += FrameStep;
			List<MonoBehaviour> behaviours = ActiveBehaviours();
			foreach (MonoBehaviour mb in behaviours)
				if (!mb.started && Live(mb))
				{
					mb.started = true;
					object r = mb.Send("Start");
					if (r is System.Collections.IEnumerator)
						mb.StartCoroutine((System.Collections.IEnumerator)r);
				}
			Physics2D.Step();
			foreach (MonoBehaviour mb in behaviours)
				if (Live(mb))
					mb.Send("Update");
			foreach (MonoBehaviour mb in behaviours)
				foreach (Coroutine c in mb.routines.ToArray())
					if (c.Ready && Live(mb))
					{
						try
						{
							c.Step();
						}
						catch (Exception e)
						{
							c.done = true;
							Fault(e);
						}
					}
			foreach (MonoBehaviour mb in behaviours)
			{
				mb.routines.RemoveAll(c => c.done);
				if (Live(mb))
					mb.Send("LateUpdate");
			}
			if (Tweens != null)
				foreach (Action tween in Tweens.GetInvocationList())
				{
					try
					{
						tween();
					}
					catch (Exception e)
					{
						Fault(e);
					}
				}
			foreach (KeyValuePair<float, Object> d in destroys.ToArray())
				if (d.Key <= time + FrameStep / 2f)
				{
					destroys.Remove(d);
					DestroyNow(d.Value);
				}
			keysDown.Clear();
			for (int i = 0; i < touches.Count; i++)
			{
				if (touches[i].phase == TouchPhase.Ended || touches[i].phase == TouchPhase.Canceled)
					touches.RemoveAt(i--);
				else
					touches[i] = new Touch(touches[i].fingerId, TouchPhase.Stationary, touches[i].position);
			}
		}

		static void DestroyNow(Object obj)
		{
			if (obj.destroyed)
				return;
			GameObject g = obj as GameObject;
			if (g == null)
			{
				Component c = (Component)obj;
				// A destroyed component gets no OnDisable or OnDestroy here, unlike Unity, which
				// sends them to an enabled, awoken script.
				if (c is MonoBehaviour)
					((MonoBehaviour)c).StopAllCoroutines();
				c.destroyed = true;
				c.gameObject.components.Remove(c);
				return;
			}
			List<GameObject> tree = new List<GameObject>();
			g.transform.Collect(tree);
			foreach (GameObject t in tree)
				foreach (MonoBehaviour mb in Behaviours(t))
				{
					mb.StopAllCoroutines();
					// Only OnDestroy is sent; Unity sends OnDisable first to the enabled scripts
					// of an active object.
					if (t.activeInHierarchy && mb.awoken)
						mb.Send("OnDestroy");
				}
			g.transform.parent = null;
			foreach (GameObject t in tree)
			{
				t.destroyed = true;
				foreach (Component c in t.components)
					c.destroyed = true;
				objects.Remove(t);
			}
		}
	}

	// Instantiate: copies a whole object tree. Game scripts get their serialized fields copied (as Unity
	// does), engine and plug-in components all their state; references inside the tree point at the copies.
	static class Cloner
	{
		internal static Object Clone(Object original)
		{
			GameObject root = original is GameObject ? (GameObject)original : ((Component)original).gameObject;
			Dictionary<object, object> map = new Dictionary<object, object>();
			bool wasLoading = Engine.loading;
			Engine.loading = true;
			GameObject copy = CopyTree(root, null, map);
			copy.name = root.name + "(Clone)";
			foreach (KeyValuePair<object, object> pair in map)
				if (pair.Key is Component)
					CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map);
			Engine.loading = wasLoading;
			if (copy.activeInHierarchy && !wasLoading)
			{
				List<GameObject> tree = new List<GameObject>();
				copy.transform.Collect(tree);
				foreach (GameObject g in tree)
					if (g.activeInHierarchy)
						foreach (Component c in g.components.ToArray())
							if (c is MonoBehaviour)
								((MonoBehaviour)c).Wake();
			}
			return original is GameObject ? copy : (Object)map[original];
		}

		static GameObject CopyTree(GameObject g, Transform parent, Dictionary<object, object> map)
		{
			GameObject copy = new GameObject(g.name);
			copy.tag = g.tag;
			copy.layer = g.layer;
			if (!g.activeSelf)
				copy.SetActive(false);
			map[g] = copy;
			map[g.transform] = copy.transform;
			foreach (Component c in g.components)
				if (!(c is Transform))
					map[c] = copy.Add(c.GetType());
			copy.transform.parentTransform = parent;
			if (parent != null)
				parent.children.Add(copy.transform);
			foreach (Transform child in g.transform.children)
				CopyTree(child.gameObject, copy.transform, map);
			return copy;
		}

		static void CopyFields(object from, object to, Type type, Dictionary<object, object> map)
		{
			bool engineType = type.Assembly == typeof(Object).Assembly;
			for (Type t = type; t != typeof(Object) && t != null; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
#pragma warning disable SYSLIB0050
					if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || typeof(Delegate).IsAssignableFrom(f.FieldType))
#pragma warning restore SYSLIB0050
						continue;
					if (!engineType && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
						continue;
					if (!engineType && t.Assembly == typeof(Object).Assembly && t != typeof(Behaviour))
						continue;
					f.SetValue(to, Remap(f.GetValue(from), map));
				}
		}

		static object Remap(object value, Dictionary<object, object> map)
		{
			if (value == null)
				return null;
			object mapped;
			if (map.TryGetValue(value, out mapped))
				return mapped;
			if (value is Array)
			{
				Array a = (Array)((Array)value).Clone();
				for (int i = 0; i < a.Length; i++)
					a.SetValue(Remap(a.GetValue(i), map), i);
				return a;
			}
			// A dictionary field is copied with its entries here; Unity does not serialize
			// dictionaries, so its copy keeps the field's initial value.
			if (value is System.Collections.IDictionary)
			{
				System.Collections.IDictionary d = (System.Collections.IDictionary)Activator.CreateInstance(value.GetType());
				foreach (System.Collections.DictionaryEntry e in (System.Collections.IDictionary)value)
					d[e.Key] = Remap(e.Value, map);
				return d;
			}
			if (value is System.Collections.IList && value.GetType().IsGenericType)
			{
				System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance(value.GetType());
				foreach (object o in (System.Collections.IList)value)
					list.Add(Remap(o, map));
				return list;
			}
			// An object of any other class is shared by original and copy here, while Unity copies
			// a [Serializable] class's object by value.
			return value;
		}
	}
}
