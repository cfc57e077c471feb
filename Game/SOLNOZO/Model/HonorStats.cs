/*
 * Loads one HonorStats per honor level from a tab-separated sheet. Load skips the header row and
 * reads each row with more than 5 cells in a fixed column order into plain, IntProtected and
 * SecureFloat fields. The getters return these values, and GetBonus picks among gold, beer and
 * defense capacity by the constants below.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Globalization;
using SOLNOZO.Helpers;
using DalviVan.SecureTypes;

namespace SOLNOZO.Model
{
	public class HonorStats
	{
		/// <summary>
		/// Selectors for GetBonus.
		/// </summary>
		public const int GOLD_BONUS = 0;
		public const int BEER_BONUS = 1;
		public const int DEFENSE_CAPACITY_BONUS = 2;	
		
		private string name;
		private int level;
		private IntProtected totalXpNeededForThisLevel;
		private IntProtected xpNeededForThisLevelDifferenceFromPreviuos;
		private SecureFloat goldLoot;
		private SecureFloat beerLoot;
		private IntProtected defenseCapacity;
		private SecureFloat honorLostPercentageWhenLeavingTheGuild;
		private SecureFloat percentageOfCrownsInUse;
		
		public HonorStats()
		{
			
		}	
		
		public string GetName()
		{
			return name;
		}

		/// <summary>
		/// The level is stored as an int and returned widened to float.
		/// </summary>
		public float GetLevel()
		{
			return level;
		}
		
		public float GetGoldBonus()
		{
			// The SecureFloat is returned through its conversion to float.
			return goldLoot;
		}
		
		public float GetBeerBonus()
		{
			return beerLoot;
		}
		
		public int GetDefenseCapacityBonus()
		{
			return defenseCapacity.Get ();
		}
		
		public float GetBonus(int type)
		{
			// Any type other than gold or beer, including values above 2, returns the defense
			// capacity converted to float.
			if(type == GOLD_BONUS)
			{
				return GetGoldBonus();
			}
			else if(type == BEER_BONUS)
			{
				return GetBeerBonus();
			}
			else
			{
				return GetDefenseCapacityBonus();
			}
		}
		
		public float GetPercentageOfCrownsInUse()
		{
			return percentageOfCrownsInUse;
		}
		
		public int GetTotalXpNeededForThisLevel()
		{
			return totalXpNeededForThisLevel.Get();
		}
		
		public int GetXpDifferenceFromPreviuos()
		{
			return xpNeededForThisLevelDifferenceFromPreviuos.Get();
		}
		
		public float GetHonorLoss()
		{
			return honorLostPercentageWhenLeavingTheGuild;
		}

		public static List<HonorStats> LoadFromResource(string path)
		{
			TextAsset dat = Resources.Load(path) as TextAsset;
			
			return Load(dat.text);
		}

		public static List<HonorStats> Load(string data)
		{
			List<HonorStats> honorStats = new List<HonorStats>();
			
			string[] lines = data.Split(new char[]{'\n'});
			string[] values;
			
			for(int i = 1 ; i < lines.Length ; i++)
			{
				string line = lines[i];
				
				values = line.Split(new char[]{'\t'});
				
				if (values != null && values.Length > 5)
				{
					HonorStats honor = new HonorStats();
					int index = 0;
					
					// Column order: name, level, total XP, XP difference from the previous level,
					// gold loot, beer loot, defense capacity, honor lost on leaving the guild, and
					// the percentage of crowns in use.
					honor.name						= values[index++];
					honor.level						= int.Parse(values[index++]);
					honor.totalXpNeededForThisLevel = new IntProtected(int.Parse(values[index++]));
					honor.xpNeededForThisLevelDifferenceFromPreviuos = new IntProtected(int.Parse(values[index++]));
					honor.goldLoot					= float.Parse(values[index++], CultureInfo.InvariantCulture);
					honor.beerLoot					= float.Parse(values[index++], CultureInfo.InvariantCulture);
					honor.defenseCapacity			= new IntProtected(int.Parse(values[index++]));
					honor.honorLostPercentageWhenLeavingTheGuild = float.Parse(values[index++], CultureInfo.InvariantCulture);
					honor.percentageOfCrownsInUse    = float.Parse(values[index++], CultureInfo.InvariantCulture);

					honorStats.Add(honor);
				}
			}
			
			return honorStats;
		}

		
	}
}
