// Stand-in for Unity's assets and their loading (Resources, TextAsset, Sprite, Texture, Material,
// WWW): data files come from the game's Resources folder, prefabs from what the host registers,
// and any other name is missing art, given as a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public class Sprite : Object
	{
	}

	public class Texture : Object
	{
	}

	public class Material : Object
	{
		Dictionary<string, float> floats = new Dictionary<string, float>();
		Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public Texture mainTexture { get; set; }
		public Vector2 mainTextureOffset { get; set; }

		public void SetColor(string propertyName, Color color) { colors[propertyName] = color; }
		public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
		public float GetFloat(string propertyName) { float f; floats.TryGetValue(propertyName, out f); return f; }
	}

	public static class Resources
	{
		internal static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		public static Object Load(string path)
		{
			return Load(path, typeof(GameObject));
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object found;
			if (Engine.prefabs.TryGetValue(path, out found))
				return found;
			if (Directory.Exists(Folder))
				foreach (string file in Directory.GetFiles(Folder, path + ".*"))
					if (Path.GetFileNameWithoutExtension(file) == path)
						return new TextAsset { name = path, text = File.ReadAllText(file) };
			if (systemTypeInstance == typeof(Sprite))
				return new Sprite { name = path };
			if (systemTypeInstance == typeof(Texture))
				return new Texture { name = path };
			if (systemTypeInstance == typeof(TextAsset))
				return null;
			return Engine.MakePrefab(new GameObject(path));
		}
	}

	// No network here: an address ends in an error.
	public class WWW
	{
		public WWW(string url)
		{
			error = "Could not resolve host: no network";
		}

		public string error { get; private set; }
	}
}
