/*
 * Parses a help popup's steps from tab-separated text. The first line is skipped as a header. Each
 * later line with at least six columns becomes one step: position x and y, size x and y, arrow
 * value and text.
 */
using System;
using System.Globalization;
using UnityEngine;
using System.Collections.Generic;

namespace SOLNOZO.Model
{
	public class PopupHelpNodeStats
	{
		public Vector2 Size { get; private set; }
		public Vector2 Position { get; private set; }
		public float Arrow { get; private set; }
		public string Text { get; private set; }

		public static List<PopupHelpNodeStats> LoadFromResource(string path) {
			// path must name a TextAsset under Resources.
			TextAsset asset = Resources.Load(path) as TextAsset;
			return Load(asset.text);
		}

		public static List<PopupHelpNodeStats> Load(string data) {
			List<PopupHelpNodeStats> allNodeStats = new List<PopupHelpNodeStats>();
	
			string[] lines = data.Split(new char[] { '\n' });

			for (int i = 1; i < lines.Length; i++) {
				string [] columns = lines[i].Split(new char[] { '\t' });

				// Shorter lines, such as a blank last line, are skipped. Numbers are parsed in the
				// invariant culture, so the decimal separator is always '.', and a malformed
				// number throws FormatException.
				if (columns != null && columns.Length > 5) {
					PopupHelpNodeStats nodeStats = new PopupHelpNodeStats();

					int curr = 0;
					nodeStats.Position = new Vector2(float.Parse(columns[curr++], CultureInfo.InvariantCulture), float.Parse(columns[curr++], CultureInfo.InvariantCulture));
					nodeStats.Size = new Vector2(float.Parse(columns[curr++], CultureInfo.InvariantCulture), float.Parse(columns[curr++], CultureInfo.InvariantCulture));
					nodeStats.Arrow = float.Parse(columns[curr++], CultureInfo.InvariantCulture);
					// The text column is taken as is, and any columns after the sixth are ignored.
					nodeStats.Text = columns[curr++];
					allNodeStats.Add(nodeStats);
				}
			}

			return allNodeStats;
		}
	}	
}
