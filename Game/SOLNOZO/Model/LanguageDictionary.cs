/*
 * The game's texts: one key-to-text table per language, loaded from the tab-separated Dictionary
 * table (a header line, then a key and its text in each language in Language order). GetText answers
 * a key in the game language (falling back to English where a text is missing, and to the key itself
 * where the key is unknown); ConvertText replaces each "{key}" in a text by its text, then each token
 * by its value.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace SOLNOZO.Model
{
	public class LanguageDictionary
	{
		private static LanguageDictionary instance;

		/// <summary>
		/// One key-to-text table per language column, indexed by the Language value.
		/// </summary>
		protected List<Dictionary<string, string>> words = new List<Dictionary<string, string>>();

		public static LanguageDictionary Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new LanguageDictionary();
				}
				return instance;
			}
		}

		protected LanguageDictionary()
		{
		}

		protected void LoadFromResource(string path)
		{
			TextAsset data = Resources.Load(path) as TextAsset;
			Load(data.text);
		}

		/// <summary>
		/// Reads a tab-separated table into the language tables; a key read again overwrites the
		/// earlier text.
		/// </summary>
		public void Load(string data)
		{
			string[] lines = data.Split('\n');
			for (int i = 1; i < lines.Length; i++)
			{
				string[] fields = lines[i].Replace("\r", string.Empty).Split('\t');
				if (fields.Length < 2 || fields[0] == string.Empty)
				{
					continue;
				}
				for (int j = 1; j < fields.Length; j++)
				{
					while (words.Count < j)
					{
						words.Add(new Dictionary<string, string>());
					}
					words[j - 1][fields[0]] = fields[j];
				}
			}
		}

		public bool ContainsKey(string key)
		{
			return words.Count > 0 && words[(int)Language.English].ContainsKey(key);
		}

		public string GetText(string key)
		{
			return GetText(key, LanguageHelper.Instance.CurrentLanguage);
		}

		/// <summary>
		/// On mobile, the key's "_mobile" variant when there is one.
		/// </summary>
		public string GetText(string key, bool isMobile)
		{
			if (isMobile && ContainsKey(key + "_mobile"))
			{
				key = key + "_mobile";
			}
			return GetText(key);
		}

		public string GetText(string key, Language language)
		{
			string text;
			int index = (int)language;
			if (index < words.Count && words[index].TryGetValue(key, out text) && text != string.Empty)
			{
				return text;
			}
			if (words.Count > 0 && words[(int)Language.English].TryGetValue(key, out text))
			{
				return text;
			}
			return key;
		}

		public string ConvertText(string text, Dictionary<string, string> tokens = null, bool isMobile = false)
		{
			if (text == null)
			{
				return null;
			}

			StringBuilder result = new StringBuilder();
			int position = 0;
			while (position < text.Length)
			{
				int open = text.IndexOf('{', position);
				int close = open < 0 ? -1 : text.IndexOf('}', open + 1);
				if (close < 0)
				{
					result.Append(text, position, text.Length - position);
					break;
				}
				result.Append(text, position, open - position);
				result.Append(GetText(text.Substring(open + 1, close - open - 1), isMobile));
				position = close + 1;
			}

			if (tokens != null)
			{
				foreach (KeyValuePair<string, string> token in tokens)
				{
					if (!string.IsNullOrEmpty(token.Key))
					{
						result.Replace(token.Key, token.Value ?? string.Empty);
					}
				}
			}
			return result.ToString();
		}
	}
}
