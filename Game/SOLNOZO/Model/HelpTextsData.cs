/*
 * Parses a tab-separated help sheet into parallel lists of icon id, title tag and text tag, plus a
 * map from a sheet id to a position in those lists. Load skips the header row and blank lines.
 * Each data row appends one entry to every list, so a position returned by GetIndex is valid for
 * GetIcon, GetTitle and GetText.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace SOLNOZO.Model
{
	public class HelpTextsData
	{
		private Dictionary<int, int> m_aliases = new Dictionary<int, int>();
		private List<int> m_icon = new List<int>();
		private List<string> m_title = new List<string>();
		private List<string> m_texts = new List<string>();
		
		
		public HelpTextsData ()
		{
		}
		
		public static HelpTextsData LoadFromResource(string path)
		{
			TextAsset dat = Resources.Load(path) as TextAsset;
			
			return Load(dat.text);
		}
		
		public static HelpTextsData Load(string data)
		{
			HelpTextsData helpTextsData = new HelpTextsData();

			string[] lines;
			string[] values;
			
			lines = data.Split(new char[]{'\n'});
			
			for(int lineIndex = 1 ; lineIndex < lines.Length ; lineIndex++)
			{
				string line = lines[lineIndex];
				
				if (string.IsNullOrEmpty (line.Trim ()))
				{
					continue;
				}

				
				values = line.Split(new char[]{'\t'});
				
				int index = 0;
				// The key is the id in column 0, and the value is the list count before appending,
				// which is the new entry's position. A repeated id makes Dictionary.Add throw.
				helpTextsData.m_aliases.Add(int.Parse(values[index++]),helpTextsData.m_icon.Count);
				
				helpTextsData.m_icon.Add(int.Parse(values[index++]));
				// Titles and texts are wrapped in braces as tags, for example "{ABC}". The text is
				// trimmed so a trailing '\r' does not end up inside the tag.
				helpTextsData.m_title.Add("{" + values[index++] + "}");
				helpTextsData.m_texts.Add("{" + values[index].Trim() + "}");
				
			}
			
			return helpTextsData;

		}
		
		public int ItemsCount()
		{
			return m_icon.Count;
		}
		
		public int GetIcon(int item)
		{
			return m_icon[item];
		}
		
		public string GetTitle(int item)
		{
			return m_title[item];
		}
		
		public string GetText(int item)
		{
			return m_texts[item];
		}
		
		public int GetIndex (int item)
		{
			return m_aliases [item];
		}
		
	}
}
