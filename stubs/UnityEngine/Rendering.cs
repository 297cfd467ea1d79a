// Stand-in for Unity's rendering components (Camera, Renderer, SpriteRenderer, MeshRenderer,
// LineRenderer, ParticleSystem, Animator): nothing is drawn. Renderers keep the state the game sets
// and reads back (the host names a bubble by its sprite); a line's points, a particle system's
// playing and an animator's values are taken and change nothing. The camera is orthographic and
// maps screen pixels to world units.

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;

		public static Camera main
		{
			get
			{
				GameObject g = GameObject.FindGameObjectWithTag("MainCamera");
				return g == null ? null : g.GetComponent<Camera>();
			}
		}

		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }

		float UnitsPerPixel { get { return 2f * orthographicSize / Screen.height; } }

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector3 c = transform.position;
			return new Vector3(c.x + (position.x - Screen.width / 2f) * UnitsPerPixel, c.y + (position.y - Screen.height / 2f) * UnitsPerPixel, c.z + position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 c = transform.position;
			return new Vector3((position.x - c.x) / UnitsPerPixel + Screen.width / 2f, (position.y - c.y) / UnitsPerPixel + Screen.height / 2f, position.z - c.z);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return new Ray(ScreenToWorldPoint(position), new Vector3(0f, 0f, 1f));
		}
	}

	public class Renderer : Component
	{
		[System.NonSerialized] Material sharedMaterial;

		public bool enabled = true;

		public Material material
		{
			get
			{
				if (sharedMaterial == null)
					sharedMaterial = new Material { name = name };
				return sharedMaterial;
			}
			set { sharedMaterial = value; }
		}

		public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class MeshRenderer : Renderer
	{
	}

	public class LineRenderer : Renderer
	{
		public void SetPosition(int index, Vector3 position)
		{
		}
	}

	public class ParticleSystem : Component
	{
		public float startSize = 1f;

		public void Play() { }
		public void Stop() { }
		public void Pause() { }
	}

	public class Animator : Behaviour
	{
		public void SetBool(string name, bool value) { }
	}
}
