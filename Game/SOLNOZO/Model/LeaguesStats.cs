/*
 * Holds one league's crown thresholds, reward list and player cap, read from a tab-separated
 * table. Load turns each row after the header into one instance, and LoadFromResource feeds it a
 * Unity text asset. Only Load sets the fields, so an instance made with the public constructor
 * keeps zero values and a null rewards array.
 */
using SOLNOZO.Model;

using UnityEngine;
using System.Collections.Generic;

namespace SOLNOZO.Model
{
	public class LeaguesStats  {
		
		public const int LEAGUE_MIGHTY = 1;
		public const int LEAGUE_INVINCIBLE = 2;
		public const int LEAGUE_ROCK_HARD = 3;
		public const int LEAGUE_HARD = 4;
		public const int LEAGUE_ADVANCED = 5;
		public const int LEAGUE_ROOKIE = 6;

		
		private int type;
		private int minCrownsToEnter;
		private int minCrownsToGoToNextLeague;
		private int crownsToDropFromLeague;
		private int[] rewards;
		private int maxNumberOfPlayers;
		private string name;

		public LeaguesStats ()
		{


		}

		public string GetName(){
			return this.name;
		}

		public int GetLeagueType(){
			return this.type;
		}

		public int GetMinCrownsToEnter(){
			return this.minCrownsToEnter;
		}

		/// <summary>
		/// Returns minCrownsToGoToNextLeague, the value read from the fourth column.
		/// </summary>
		public int GetMinCrownsToLeave(){
			return this.minCrownsToGoToNextLeague;
		}

		public int GetCrownsToDropFromLeague(){
			return this.crownsToDropFromLeague;
		}
		
		public int [] GetRewards(){
			return this.rewards;
		}

		public int GetMaxNumberOfPLayers(){
			return maxNumberOfPlayers;
		}
		
		/// <summary>
		/// Loads the leagues stats from a text file.
		/// </summary>
		/// <returns>The leagues stats.</returns>
		/// <param name="path">The resource path to the text file.</param>
		public static List<LeaguesStats> LoadFromResource(string path)
		{
			TextAsset res = Resources.Load(path) as TextAsset;
			return LeaguesStats.Load(res.text);
		}

		/// <summary>
		/// Adds up every reward entry. A rewards column of "100,50,25" gives 175, and an empty
		/// column gives 0.
		/// </summary>
		public int GetSumOfrewards(){
			int	aux = 0;

			for(int i=0; i<rewards.Length; i++){
				aux+=rewards[i];
			}

			return aux;
		}
		
		/// <summary>
		/// Loads the leagues stats from a text file.
		/// </summary>
		/// <returns>The leagues stats.</returns>
		/// <param name="data">Text file's content.</param>
		public static List<LeaguesStats> Load(string data)
		{
			List<LeaguesStats> retVal = new List<LeaguesStats>();
			
			//separate lines from the whole file
			string[] Lines = data.Split('\n');
			
			//take each line and setup the stats
			for (int i = 1; i < Lines.Length; i++) 
			{
				string line = Lines[i];
				string[] split = line.Split('\t');			
				// A row needs seven columns: name, type, min crowns to enter, min crowns for the
				// next league, crowns to drop, comma-separated rewards and max players. Shorter
				// rows, such as a trailing empty line, are skipped.
				if (split != null && split.Length > 6)
				{
				
					LeaguesStats ks = new LeaguesStats();
					int index = 0;
					ks.name = split[index++];
					ks.type = int.Parse ( split[index++]);
					ks.minCrownsToEnter = int.Parse ( split[index++]);
					ks.minCrownsToGoToNextLeague = int.Parse ( split[index++]);
					ks.crownsToDropFromLeague = int.Parse(split[index++]);
					string rewardsString = split[index++];
					// Empty entries are dropped, so "10,,20," yields two rewards.
					string[] splitRewards = rewardsString.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
					ks.rewards = new int[splitRewards.Length];
					for (int j = 0; j < splitRewards.Length; j++)
					{	
						ks.rewards[j] = int.Parse (splitRewards[j]);
					}
					// The last column may still end in a carriage return, which int.Parse accepts
					// as trailing white space.
					ks.maxNumberOfPlayers = int.Parse(split[index++]);
					retVal.Add(ks);
				}
			}
			return retVal;
		}
		

	}
}
