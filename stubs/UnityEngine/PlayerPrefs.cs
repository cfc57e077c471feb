// Stand-in for the Unity engine: PlayerPrefs, kept in a file under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Named ints and strings, read from PlayerPrefs.txt in the data folder when first used and
	/// written back by Save (and when the application quits). One line a key: type, key, value,
	/// tab-separated and escaped.
	/// </summary>
	public static class PlayerPrefs
	{
		const string FileName = "PlayerPrefs.txt";

		static readonly object s_lock = new object();
		static Dictionary<string, object> s_values;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, FileName); } }

		static Dictionary<string, object> Values
		{
			get
			{
				if (s_values == null)
					s_values = Read();
				return s_values;
			}
		}

		static Dictionary<string, object> Read()
		{
			var values = new Dictionary<string, object>();
			string path = FilePath;
			if (!File.Exists(path))
				return values;
			foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
			{
				string[] parts = line.Split('\t');
				if (parts.Length != 3)
					continue;
				string key = Uri.UnescapeDataString(parts[1]);
				string value = Uri.UnescapeDataString(parts[2]);
				if (parts[0] == "int" && int.TryParse(value, out int i))
					values[key] = i;
				else if (parts[0] == "string")
					values[key] = value;
			}
			return values;
		}

		/// <summary>Forgets the values read, so that they are read again from the (new) data folder.</summary>
		internal static void Unload()
		{
			lock (s_lock)
				s_values = null;
		}

		public static void Save()
		{
			lock (s_lock)
			{
				var text = new StringBuilder();
				foreach (var pair in Values)
				{
					text.Append(pair.Value is int ? "int" : "string").Append('\t');
					text.Append(Uri.EscapeDataString(pair.Key)).Append('\t');
					text.Append(Uri.EscapeDataString(pair.Value is int i ? i.ToString(System.Globalization.CultureInfo.InvariantCulture) : (string)pair.Value)).Append('\n');
				}
				string path = FilePath;
				File.WriteAllText(path + ".tmp", text.ToString(), Encoding.UTF8);
				File.Move(path + ".tmp", path, true);
			}
		}

		public static bool HasKey(string key)
		{
			lock (s_lock)
				return Values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			lock (s_lock)
				Values.Remove(key);
		}

		public static void SetInt(string key, int value)
		{
			lock (s_lock)
				Values[key] = value;
		}

		public static void SetString(string key, string value)
		{
			lock (s_lock)
				Values[key] = value ?? string.Empty;
		}

		/// <summary>The int stored under the key; the default when there is none or it is not an int.</summary>
		public static int GetInt(string key, int defaultValue)
		{
			lock (s_lock)
				return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
		}

		public static int GetInt(string key) { return GetInt(key, 0); }

		/// <summary>The string stored under the key; empty when there is none or it is not a string.</summary>
		public static string GetString(string key)
		{
			lock (s_lock)
				return Values.TryGetValue(key, out object v) && v is string s ? s : string.Empty;
		}
	}
}
