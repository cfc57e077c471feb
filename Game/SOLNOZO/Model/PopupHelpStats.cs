/*
 * Loads the help popup index from a tab-separated table whose header line is skipped and whose
 * rows give a numeric SerializeID and a popup name. LoadFromResource then fills each entry's Nodes
 * from a second resource at nodePath plus that name. SerializeID is the index PopupHelpBehaviour
 * uses in the player's PopupHelpSeen.
 */
using System;
using System.Collections.Generic;

namespace SOLNOZO.Model
{
	public class PopupHelpStats
	{		
		public int SerializeID { get; private set; }		
		public List<PopupHelpNodeStats> Nodes { get; private set; }

		public static Dictionary<string, PopupHelpStats> LoadFromResource(string path, string nodePath) {
			UnityEngine.TextAsset asset = UnityEngine.Resources.Load(path) as UnityEngine.TextAsset;
			Dictionary<string, PopupHelpStats> allStats = Load(asset.text);

			foreach (KeyValuePair<string, PopupHelpStats> entry in allStats) {
				entry.Value.Nodes = PopupHelpNodeStats.LoadFromResource(nodePath + entry.Key);
			}

			return allStats;
		}

		public static Dictionary<string, PopupHelpStats> Load(string data) {
			Dictionary<string, PopupHelpStats> allStats = new Dictionary<string, PopupHelpStats>();
	
			string[] lines = data.Split(new char[] { '\n' });

			for (int i = 1; i < lines.Length; i++) {
				string [] columns = lines[i].Split(new char[] { '\t' });

				// Rows need at least two columns, and a repeated name makes Dictionary.Add throw
				// ArgumentException.
				if (columns != null && columns.Length > 1) {
					PopupHelpStats stats = new PopupHelpStats();

					int curr = 0;
					stats.SerializeID = int.Parse(columns[curr++]);
					// Trimming drops trailing whitespace such as '\r', so the row "3\tShopHelp\r"
					// maps "ShopHelp" to ID 3, and its steps load from nodePath + "ShopHelp".
					allStats.Add(columns[curr++].Trim(), stats);
				}
			}

			return allStats;			
		}		
	}
}
