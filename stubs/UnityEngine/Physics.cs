// Stand-in for Unity's 2D physics (Physics2D, Rigidbody2D, Collider2D, CircleCollider2D, BoxCollider2D,
// Collision2D, RaycastHit2D) and the 3D colliders that EZ GUI buttons carry (Collider, BoxCollider).
// A small solver: bodies move by gravity and forces, overlapping solid circles are pushed apart and
// kept out of static boxes; touching solids get OnCollisionEnter2D, and a trigger that starts or stops
// overlapping a solid collider sends OnTriggerEnter2D/OnTriggerExit2D to the scripts on its object.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode2D { Force, Impulse }

	public class Rigidbody2D : Component
	{
		public bool isKinematic;
		public float mass = 1f;
		public Vector2 velocity;
		[NonSerialized] internal Vector2 force;
		[NonSerialized] internal float stillTime;

		public void AddForce(Vector2 force)
		{
			AddForce(force, ForceMode2D.Force);
		}

		public void AddForce(Vector2 force, ForceMode2D mode)
		{
			if (mode == ForceMode2D.Impulse)
				velocity = velocity + force * (1f / mass);
			else
				this.force = this.force + force;
			stillTime = 0f;
		}

		public bool IsSleeping() { return stillTime > 0.5f; }
		public void WakeUp() { stillTime = 0f; }
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger;
		[NonSerialized] internal bool fresh;
		[NonSerialized] internal Rigidbody2D body;

		internal Rigidbody2D Body
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody2D b = t.GetComponent<Rigidbody2D>();
					if (b != null)
						return b;
				}
				return null;
			}
		}

		internal bool Moves { get { return body != null && !body.isKinematic && body.transform == transform; } }
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;

		/// <summary>
		/// Only the x scale sizes the circle, unlike Unity, which uses the larger of the x and y
		/// scales.
		/// </summary>
		internal float WorldRadius { get { return radius * Math.Abs(transform.lossyScale.x); } }
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = new Vector2(1f, 1f);
		public Vector2 offset;
	}

	public class Collision2D
	{
		public Collider2D collider { get; internal set; }
		public Transform transform { get { return collider.transform; } }
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }
		public Transform transform { get { Rigidbody2D b = collider.Body; return b != null ? b.transform : collider.transform; } }
	}

	public class Collider : Component
	{
	}

	public class BoxCollider : Collider
	{
		public Vector3 size = Vector3.one;
		public Vector3 center;
	}

	public static class Physics2D
	{
		public static Vector2 gravity = new Vector2(0f, -9.81f);

		static HashSet<Tuple<Collider2D, Collider2D>> touching = new HashSet<Tuple<Collider2D, Collider2D>>();
		static HashSet<Tuple<Collider2D, Collider2D>> overlapping = new HashSet<Tuple<Collider2D, Collider2D>>();
		static HashSet<Tuple<int, int>> ignored = new HashSet<Tuple<int, int>>();

		internal static void Reset()
		{
			gravity = new Vector2(0f, -9.81f);
			touching.Clear();
			overlapping.Clear();
			ignored.Clear();
		}

		static List<Collider2D> Colliders()
		{
			List<Collider2D> list = new List<Collider2D>();
			foreach (GameObject g in Engine.objects)
				if (g.activeInHierarchy)
					foreach (Component c in g.components)
						if (c is Collider2D && ((Collider2D)c).enabled && !c.destroyed)
						{
							((Collider2D)c).body = ((Collider2D)c).Body;
							list.Add((Collider2D)c);
						}
			return list;
		}

		// How far b reaches into circle a (positive when they overlap), and the direction from b to a.
		static float Depth(CircleCollider2D a, Collider2D b, out Vector3 normal)
		{
			Vector3 p = a.transform.position;
			normal = Vector3.zero;
			if (b is CircleCollider2D)
			{
				Vector3 d = p - b.transform.position;
				d.z = 0f;
				float dist = d.magnitude;
				normal = dist > 1e-5f ? d / dist : new Vector3(0f, 1f, 0f);
				return a.WorldRadius + ((CircleCollider2D)b).WorldRadius - dist;
			}
			BoxCollider2D box = b as BoxCollider2D;
			if (box == null)
				return -1f;
			Vector3 s = box.transform.lossyScale;
			Vector3 c = box.transform.position + new Vector3(box.offset.x * s.x, box.offset.y * s.y, 0f);
			float hx = Math.Abs(box.size.x * s.x) / 2f, hy = Math.Abs(box.size.y * s.y) / 2f;
			float dx = p.x - c.x, dy = p.y - c.y;
			if (Math.Abs(dx) <= hx && Math.Abs(dy) <= hy)
			{
				if (hx - Math.Abs(dx) < hy - Math.Abs(dy))
				{
					normal = new Vector3(Math.Sign(dx) == 0 ? 1f : Math.Sign(dx), 0f, 0f);
					return hx - Math.Abs(dx) + a.WorldRadius;
				}
				normal = new Vector3(0f, Math.Sign(dy) == 0 ? 1f : Math.Sign(dy), 0f);
				return hy - Math.Abs(dy) + a.WorldRadius;
			}
			Vector3 near = new Vector3(c.x + Math.Max(-hx, Math.Min(hx, dx)), c.y + Math.Max(-hy, Math.Min(hy, dy)), 0f);
			Vector3 away = new Vector3(p.x - near.x, p.y - near.y, 0f);
			float m = away.magnitude;
			normal = away / m;
			return a.WorldRadius - m;
		}

		// Colliders that never meet: parts of one body, two static colliders, or layers set to ignore each other.
		static bool SameBody(Collider2D a, Collider2D b)
		{
			return a.gameObject == b.gameObject || (object)a.body == b.body || ignored.Contains(Tuple.Create(a.gameObject.layer, b.gameObject.layer));
		}

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
		{
			if (ignore)
			{
				ignored.Add(Tuple.Create(layer1, layer2));
				ignored.Add(Tuple.Create(layer2, layer1));
			}
			else
			{
				ignored.Remove(Tuple.Create(layer1, layer2));
				ignored.Remove(Tuple.Create(layer2, layer1));
			}
		}

		internal static void Step()
		{
			float dt = Time.deltaTime;
			List<Collider2D> all = Colliders();
			List<Collider2D> solids = all.FindAll(c => !c.isTrigger);
			foreach (Collider2D c in solids)
			{
				if (!c.Moves)
					continue;
				Rigidbody2D b = c.body;
				// Each step keeps 98% of the velocity even with no drag set, unlike Unity's
				// Rigidbody2D, whose linear drag is 0 by default.
				b.velocity = (b.velocity + (gravity + b.force * (1f / b.mass)) * dt) * 0.98f;
				b.force = Vector2.zero;
				b.transform.position = b.transform.position + (Vector3)(b.velocity * dt);
				b.stillTime = ((Vector3)b.velocity).magnitude < 0.05f ? b.stillTime + dt : 0f;
			}
			for (int iteration = 0; iteration < 4; iteration++)
				for (int i = 0; i < solids.Count; i++)
					for (int j = 0; j < solids.Count; j++)
						Separate(solids[i], solids[j], i < j);

			HashSet<Tuple<Collider2D, Collider2D>> nowTouching = new HashSet<Tuple<Collider2D, Collider2D>>();
			for (int i = 0; i < solids.Count; i++)
				for (int j = i + 1; j < solids.Count; j++)
				{
					Collider2D a = solids[i], b = solids[j];
					if (!(a is CircleCollider2D) && b is CircleCollider2D)
					{
						a = solids[j];
						b = solids[i];
					}
					Vector3 n;
					if (a is CircleCollider2D && !SameBody(a, b) && Depth((CircleCollider2D)a, b, out n) > -0.01f)
						nowTouching.Add(Tuple.Create(a, b));
				}
			foreach (Tuple<Collider2D, Collider2D> pair in nowTouching)
				if (!touching.Contains(pair) || pair.Item1.fresh || pair.Item2.fresh)
				{
					Send(pair.Item1.gameObject, "OnCollisionEnter2D", new Collision2D { collider = pair.Item2 });
					Send(pair.Item2.gameObject, "OnCollisionEnter2D", new Collision2D { collider = pair.Item1 });
				}
			touching = nowTouching;

			HashSet<Tuple<Collider2D, Collider2D>> nowOverlapping = new HashSet<Tuple<Collider2D, Collider2D>>();
			// Only circle triggers are tested, and only against solid colliders, so box triggers
			// never report, unlike Unity.
			foreach (Collider2D t in all)
				if (t.isTrigger && t is CircleCollider2D)
					foreach (Collider2D s in solids)
					{
						Vector3 n;
						if (!SameBody(t, s) && Depth((CircleCollider2D)t, s, out n) > 0f)
							nowOverlapping.Add(Tuple.Create(t, s));
					}
			// Only the trigger's own object gets the enter and exit messages, unlike Unity, which
			// sends them to both objects.
			foreach (Tuple<Collider2D, Collider2D> pair in nowOverlapping)
				if ((!overlapping.Contains(pair) || pair.Item1.fresh || pair.Item2.fresh) && Alive(pair))
					Send(pair.Item1.gameObject, "OnTriggerEnter2D", pair.Item2);
			foreach (Tuple<Collider2D, Collider2D> pair in overlapping)
				if (!nowOverlapping.Contains(pair) && Alive(pair) && pair.Item1.gameObject.activeInHierarchy && pair.Item2.gameObject.activeInHierarchy)
					Send(pair.Item1.gameObject, "OnTriggerExit2D", pair.Item2);
			overlapping = nowOverlapping;
			foreach (Collider2D c in all)
				c.fresh = false;
		}

		static bool Alive(Tuple<Collider2D, Collider2D> pair)
		{
			return pair.Item1 != null && pair.Item2 != null;
		}

		/// <summary>
		/// Only a moving circle is pushed, so two boxes never push apart and never touch, unlike
		/// Unity's solver.
		/// </summary>
		static void Separate(Collider2D a, Collider2D b, bool once)
		{
			if (!a.Moves || a == b || !(a is CircleCollider2D) || SameBody(a, b))
				return;
			bool both = b.Moves && b is CircleCollider2D;
			if (both && !once)
				return;
			Vector3 n;
			float depth = Depth((CircleCollider2D)a, b, out n);
			if (depth <= 0f)
				return;
			float share = both ? depth / 2f : depth;
			Push(a.body, n * share, n);
			if (both)
				Push(b.body, n * -share, -n);
		}

		static void Push(Rigidbody2D body, Vector3 by, Vector3 normal)
		{
			body.transform.position = body.transform.position + by;
			Vector3 v = body.velocity;
			float into = v.x * normal.x + v.y * normal.y;
			if (into < 0f)
				body.velocity = v - normal * into;
		}

		/// <summary>
		/// Disabled scripts get no message here, while Unity also sends collision and trigger
		/// messages to disabled MonoBehaviours.
		/// </summary>
		static void Send(GameObject g, string message, object arg)
		{
			if (g.destroyed || !g.activeInHierarchy)
				return;
			foreach (Component c in g.components.ToArray())
				if (c is MonoBehaviour && ((MonoBehaviour)c).awoken && ((MonoBehaviour)c).enabled)
					((MonoBehaviour)c).Send(message, arg);
		}

		/// <summary>
		/// Only colliders at the origin point are hit, because direction and distance are ignored,
		/// unlike Unity, which casts along the ray.
		/// </summary>
		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance)
		{
			List<RaycastHit2D> hits = new List<RaycastHit2D>();
			GameObject probe = new GameObject("probe");
			Engine.objects.Remove(probe);
			CircleCollider2D point = probe.AddComponent<CircleCollider2D>();
			point.radius = 0f;
			probe.transform.position = origin;
			foreach (Collider2D c in Colliders())
			{
				Vector3 n;
				if (Depth(point, c, out n) >= 0f)
					hits.Add(new RaycastHit2D { collider = c });
			}
			return hits.ToArray();
		}
	}
}
