// Stand-in for the Unity engine's object model (UnityEngine.Object, Component, Behaviour,
// MonoBehaviour, GameObject, Transform): objects in a scene, their components and messages.
// The frame loop that drives them is in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute
	{
	}

	public class Object
	{
		[NonSerialized] internal bool destroyed;
		[NonSerialized] string objectName;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = (object)x == null || x.destroyed;
			bool yNull = (object)y == null || y.destroyed;
			if (xNull || yNull)
				return xNull && yNull;
			return (object)x == (object)y;
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public static implicit operator bool(Object exists)
		{
			return exists != null;
		}

		public override string ToString()
		{
			return name;
		}

		public static Object Instantiate(Object original)
		{
			return Cloner.Clone(original);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object copy = Cloner.Clone(original);
			Transform t = copy is GameObject ? ((GameObject)copy).transform : ((Component)copy).transform;
			t.position = position;
			t.rotation = rotation;
			return copy;
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (obj != null)
				Engine.destroys.Add(new KeyValuePair<float, Object>(Time.time + t, obj));
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject owner;

		public override string name { get { return owner.name; } set { owner.name = value; } }
		public GameObject gameObject { get { return owner; } }
		public Transform transform { get { return owner.transform; } }
		public string tag { get { return owner.tag; } set { owner.tag = value; } }
		public bool active { get { return owner.activeSelf; } set { owner.SetActive(value); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Rigidbody2D rigidbody2D { get { return GetComponent<Rigidbody2D>(); } }
		public Collider2D collider2D { get { return GetComponent<Collider2D>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		public T GetComponent<T>() { return owner.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }

		/// <summary>
		/// Scripts get the message even when the object is inactive, and a name no script has is
		/// silently skipped, unlike Unity, which sends nothing to inactive objects and by default
		/// logs an error when no script receives the message.
		/// </summary>
		public void SendMessage(string methodName, object value)
		{
			foreach (Component c in owner.components.ToArray())
				if (c is MonoBehaviour)
					((MonoBehaviour)c).Send(methodName, value);
		}
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;

		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value)
					return;
				isEnabled = value;
				MonoBehaviour mb = this as MonoBehaviour;
				if (mb != null && owner.activeInHierarchy && mb.awoken)
					mb.Send(value ? "OnEnable" : "OnDisable");
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awoken;
		[NonSerialized] internal bool started;
		[NonSerialized] internal List<Coroutine> routines = new List<Coroutine>();

		static Dictionary<Type, Dictionary<string, MethodInfo>> messages = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		internal static MethodInfo FindMethod(Type type, string method)
		{
			Dictionary<string, MethodInfo> known;
			if (!messages.TryGetValue(type, out known))
				messages[type] = known = new Dictionary<string, MethodInfo>();
			MethodInfo found;
			if (!known.TryGetValue(method, out found))
			{
				for (Type t = type; t != null && found == null; t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.Name == method && found == null)
							found = m;
				known[method] = found;
			}
			return found;
		}

		internal object Send(string method, params object[] args)
		{
			MethodInfo m = FindMethod(GetType(), method);
			if (m == null)
				return null;
			try
			{
				return m.Invoke(this, m.GetParameters().Length == 0 ? null : args);
			}
			catch (TargetInvocationException e)
			{
				Engine.Fault(e.InnerException);
				return null;
			}
		}

		internal void Wake()
		{
			if (awoken)
				return;
			awoken = true;
			Send("Awake");
			if (enabled && !destroyed)
				Send("OnEnable");
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return StartCoroutine(routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine((IEnumerator)Send(methodName), methodName);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			return StartCoroutine((IEnumerator)Send(methodName, value), methodName);
		}

		Coroutine StartCoroutine(IEnumerator routine, string methodName)
		{
			Coroutine c = new Coroutine(routine, methodName);
			routines.Add(c);
			c.Step();
			return c;
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in routines)
				if (c.methodName == methodName)
					c.done = true;
			routines.RemoveAll(c => c.done);
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in routines)
				c.done = true;
			routines.Clear();
		}
	}

	public sealed class GameObject : Object
	{
		[NonSerialized] internal List<Component> components = new List<Component>();
		[NonSerialized] internal bool isAsset;
		[NonSerialized] bool selfActive = true;
		public string tag = "Untagged";
		public int layer;

		public GameObject(string name)
		{
			this.name = name;
			Add(typeof(Transform));
			Engine.objects.Add(this);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return selfActive; } }
		public bool activeInHierarchy
		{
			get
			{
				if (!selfActive || isAsset || destroyed)
					return false;
				Transform p = transform.parent;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}
		public Collider2D collider2D { get { return GetComponent<Collider2D>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		public void SetActive(bool value)
		{
			if (selfActive == value)
				return;
			List<GameObject> tree = new List<GameObject>();
			transform.Collect(tree);
			List<bool> was = tree.ConvertAll(g => g.activeInHierarchy);
			selfActive = value;
			for (int i = 0; i < tree.Count; i++)
			{
				if (was[i] == tree[i].activeInHierarchy)
					continue;
				foreach (Component c in tree[i].components)
					if (c is Collider2D)
						((Collider2D)c).fresh = value;
				foreach (MonoBehaviour mb in tree[i].components.FindAll(c => c is MonoBehaviour).ConvertAll(c => (MonoBehaviour)c))
				{
					if (value && !Engine.loading)
					{
						if (!mb.awoken)
							mb.Wake();
						else if (mb.enabled)
							mb.Send("OnEnable");
					}
					else if (!value)
					{
						mb.StopAllCoroutines();
						if (mb.awoken && mb.enabled)
							mb.Send("OnDisable");
					}
				}
			}
		}

		internal Component Add(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.owner = this;
			components.Add(c);
			return c;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			Component c = Add(type);
			if (c is MonoBehaviour && activeInHierarchy && !Engine.loading)
				((MonoBehaviour)c).Wake();
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
				if (c is T && !c.destroyed)
					return (T)(object)c;
			return default(T);
		}

		/// <summary>
		/// The object itself is searched even when it is inactive, unlike Unity, which returns a
		/// component only from an active GameObject.
		/// </summary>
		public T GetComponentInChildren<T>()
		{
			T found = GetComponent<T>();
			if (found != null)
				return found;
			for (int i = 0; i < transform.childCount; i++)
			{
				GameObject child = transform.GetChild(i).gameObject;
				if (child.activeSelf)
				{
					found = child.GetComponentInChildren<T>();
					if (found != null)
						return found;
				}
			}
			return default(T);
		}

		/// <summary>
		/// A tag that was never defined just matches nothing here, while Unity throws for an
		/// undefined tag.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag)
		{
			return Engine.objects.Find(g => g.tag == tag && g.activeInHierarchy);
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return Engine.objects.FindAll(g => g.tag == tag && g.activeInHierarchy).ToArray();
		}
	}

	public class Transform : Component
	{
		[NonSerialized] internal Transform parentTransform;
		[NonSerialized] internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		public Vector3 localEulerAngles;

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value); }
		}

		/// <summary>
		/// Only the world position is kept, so the world rotation and scale change with the new
		/// parent, unlike Unity's SetParent, which keeps all three.
		/// </summary>
		public void SetParent(Transform p)
		{
			Vector3 world = position;
			if (parentTransform != null)
				parentTransform.children.Remove(this);
			parentTransform = p;
			if (p != null)
				p.children.Add(this);
			position = world;
		}

		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index)
		{
			return children[index];
		}

		/// <summary>
		/// Only an exact name among direct children matches, unlike Unity's Find, which also
		/// follows paths separated by '/'.
		/// </summary>
		public Transform Find(string name)
		{
			return children.Find(c => c.name == name);
		}

		public Transform FindChild(string name)
		{
			return Find(name);
		}

		internal void Collect(List<GameObject> tree)
		{
			tree.Add(gameObject);
			foreach (Transform c in children)
				c.Collect(tree);
		}

		public Vector3 lossyScale
		{
			get
			{
				Vector3 s = localScale;
				for (Transform p = parentTransform; p != null; p = p.parentTransform)
					s = new Vector3(s.x * p.localScale.x, s.y * p.localScale.y, s.z * p.localScale.z);
				return s;
			}
		}

		/// <summary>
		/// Only this transform's own scale and z rotation are applied, not those of its parents,
		/// unlike Unity, which uses the full world matrix in three dimensions.
		/// </summary>
		public Vector3 TransformPoint(Vector3 local)
		{
			float a = localEulerAngles.z * Mathf.Deg2Rad;
			Vector3 s = new Vector3(local.x * localScale.x, local.y * localScale.y, local.z * localScale.z);
			Vector3 r = new Vector3(s.x * (float)Math.Cos(a) - s.y * (float)Math.Sin(a), s.x * (float)Math.Sin(a) + s.y * (float)Math.Cos(a), s.z);
			return position + r;
		}

		public Vector3 InverseTransformPoint(Vector3 world)
		{
			float a = -localEulerAngles.z * Mathf.Deg2Rad;
			Vector3 d = world - position;
			Vector3 r = new Vector3(d.x * (float)Math.Cos(a) - d.y * (float)Math.Sin(a), d.x * (float)Math.Sin(a) + d.y * (float)Math.Cos(a), d.z);
			return new Vector3(Div(r.x, localScale.x), Div(r.y, localScale.y), Div(r.z, localScale.z));
		}

		static float Div(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}

		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
			set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get
			{
				Vector3 e = localEulerAngles;
				for (Transform p = parentTransform; p != null; p = p.parentTransform)
					e = e + p.localEulerAngles;
				return new Quaternion(e);
			}
			set
			{
				Vector3 e = value.eulerAngles;
				for (Transform p = parentTransform; p != null; p = p.parentTransform)
					e = e - p.localEulerAngles;
				localEulerAngles = e;
			}
		}
	}

	public class Coroutine
	{
		internal string methodName;
		internal bool done;
		Stack<IEnumerator> stack = new Stack<IEnumerator>();
		float waitUntil;
		Coroutine waitFor;

		internal Coroutine(IEnumerator routine, string methodName)
		{
			this.methodName = methodName;
			stack.Push(routine);
		}

		internal bool Ready { get { return !done && Time.time >= waitUntil && (waitFor == null || waitFor.done); } }

		internal void Step()
		{
			waitFor = null;
			while (!done)
			{
				if (stack.Count == 0)
				{
					done = true;
					return;
				}
				IEnumerator top = stack.Peek();
				if (!top.MoveNext())
				{
					stack.Pop();
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator)
				{
					stack.Push((IEnumerator)current);
					continue;
				}
				if (current is WaitForSeconds)
					waitUntil = Time.time + ((WaitForSeconds)current).seconds - Engine.FrameStep / 2f;
				else if (current is Coroutine)
					waitFor = (Coroutine)current;
				return;
			}
		}
	}

	public sealed class WaitForSeconds
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}
}
