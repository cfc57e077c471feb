// Stand-in for the Unity engine: assets built into the player, read from Game/Resources.
using System;
using System.IO;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public TextAsset(string name, byte[] bytes)
		{
			this.name = name;
			this.bytes = bytes;
		}

		public byte[] bytes { get; private set; }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
	}

	public static class Resources
	{
		static string s_root;

		/// <summary>
		/// The folder of the built-in assets: UNITY_RESOURCES if set, else the nearest
		/// Game/Resources above the program.
		/// </summary>
		public static string Root
		{
			get
			{
				if (s_root != null)
					return s_root;
				s_root = Environment.GetEnvironmentVariable("UNITY_RESOURCES");
				for (var dir = new DirectoryInfo(AppContext.BaseDirectory); s_root == null && dir != null; dir = dir.Parent)
					if (Directory.Exists(Path.Combine(dir.FullName, "Game", "Resources")))
						s_root = Path.Combine(dir.FullName, "Game", "Resources");
				return s_root;
			}
			set { s_root = value; }
		}

		static readonly System.Collections.Generic.Dictionary<string, GameObject> s_blankPrefabs = new System.Collections.Generic.Dictionary<string, GameObject>();

		/// <summary>
		/// Loads the asset at a path without extension, as a TextAsset; null if there is none. The
		/// prefabs (paths under Prefab/) are not in the repo: such a path gives a blank prefab, an
		/// inactive object kept across scenes, as missing art is a blank placeholder. The sounds (paths
		/// under Sounds/) are not in the repo either: such a path gives a blank clip of that name.
		/// </summary>
		public static Object Load(string path)
		{
			if (path.StartsWith("Prefab/"))
			{
				if (!s_blankPrefabs.TryGetValue(path, out GameObject prefab) || prefab == null)
				{
					prefab = new GameObject(Path.GetFileName(path));
					prefab.SetActive(false);
					Object.DontDestroyOnLoad(prefab);
					s_blankPrefabs[path] = prefab;
				}
				return prefab;
			}
			if (path.StartsWith("Sounds/"))
				return new AudioClip { name = Path.GetFileName(path) };
			if (Root == null)
				return null;
			string file = Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar));
			string dir = Path.GetDirectoryName(file);
			if (!Directory.Exists(dir))
				return null;
			foreach (string candidate in Directory.GetFiles(dir, Path.GetFileName(file) + ".*"))
				return new TextAsset(Path.GetFileName(path), File.ReadAllBytes(candidate));
			return null;
		}

		public static Object[] FindObjectsOfTypeAll(Type type) { return Object.AllOfType(type); }

		/// <summary>Assets are freed by the garbage collector when no longer referenced: done at once.</summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object o = Load(path);
			return o != null && systemTypeInstance.IsInstanceOfType(o) ? o : null;
		}
	}
}
