using UnityEngine;
using System.Collections.Generic;
using SOLNOZO.Model;
using SOLNOZO.Helpers;

namespace SOLNOZO.Model
{
	public class PlayerRankStats
	{
		private int rankMin;
		private int rankMax;
		private string description;

		public PlayerRankStats()	
		{
			
		}

		public int GetRankMin()
		{
			return this.rankMin;
		}

		public int GetRankMax()
		{
			return this.rankMax;
		}

		public string GetDescription()
		{
			return this.description;
		}
		
		#region Entity packaging
		
		/// <summary>
		/// Loads the Player Ranks Stats from a text file.
		/// </summary>
		/// <returns>The player rank stats.</returns>
		/// <param name="path">The resource path to the text file.</param>
		public static List<PlayerRankStats> LoadFromResource(string path)
		{
			TextAsset res = Resources.Load(path) as TextAsset;
			return PlayerRankStats.Load(res.text);
		}
		
		/// <summary>
		/// Loads the Player Ranks Stats from a text file.
		/// </summary>
		/// <returns>The player rank stats.</returns>
		/// <param name="data">The file content.</param>
		public static List<PlayerRankStats> Load(string data)
		{
			List<PlayerRankStats> retVal = new List<PlayerRankStats>();
			
			//separate lines from the whole file
			string[] Lines = data.Split('\n');
			
			//take each line and setup the stats
			for (int i = 1; i < Lines.Length; i++) 
			{
				string line = Lines[i];
				string[] split = line.Split('\t');
				if (split != null && split.Length > 2)
				{
					PlayerRankStats ks = new PlayerRankStats();
					int index = 0;
					ks.rankMin = int.Parse(split[index++]);
					ks.rankMax = int.Parse(split[index++]);
					ks.description = split[index++];
					retVal.Add(ks);
				}
			}
			return retVal;
		}
		#endregion Entity packaging
	}
}
