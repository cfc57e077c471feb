/*
 * Loads one HeroThroneStats per sheet row, each holding a max hero level, an upgrade price with
 * its currency, and basic and master completion times. Load skips the header row, strips '\r',
 * ignores column 0 and reads every row with more than one cell. Rows are priced in Gems until the
 * first price cell that starts with 'n'. That row's price is read after the 'n', and that row and
 * every later row are priced in Vip.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using SOLNOZO.Helpers;

namespace SOLNOZO.Model
{
	public class HeroThroneStats
	{
		public static readonly int LEVEL_CAP_VERSION = 1;

		/// <summary>
		/// Values are held in IntProtected and read back through Get.
		/// </summary>
		private IntProtected maxHeroLevel;
		private IntProtected price;
		private BuildingStats.BuildingProductionType currencyType;
		private IntProtected timeInSecondsToCompleteBasic;
		private IntProtected timeInSecondsToCompleteMaster;

		public int GetHeroMaxLevel()
		{
			return maxHeroLevel.Get();
		}

		public int GetPrice()
		{
			return price.Get();
		}

		public BuildingStats.BuildingProductionType GetPriceCurrencyType()
		{
			return currencyType;
		}
		
		public int GetTimeInSecondsToCompleteBasic()
		{
			return timeInSecondsToCompleteBasic.Get();
		}
		
		public int GetTimeInSecondsToCompleteMaster()
		{
			return timeInSecondsToCompleteMaster.Get();
		}
		
		public static List<HeroThroneStats> LoadFromResource(string path)
		{
			TextAsset dat = Resources.Load(path) as TextAsset;
			
			return Load(dat.text);
		}
		
		public static List<HeroThroneStats> Load(string data)
		{
			List<HeroThroneStats> heroThroneStats = new List<HeroThroneStats>();
			
			string[] lines = data.Split(new char[]{'\n'});
			string[] values;
			
			// Stays true once set, which is what makes every row after the first 'n' price Vip.
			bool vipCosted = false;

			for(int lineIndex = 1 ; lineIndex < lines.Length ; lineIndex++)
			{
				string line = lines[lineIndex].Replace("\r", string.Empty);
				values = line.Split(new char[]{'\t'});
				
				if (values != null && values.Length > 1)
				{
					HeroThroneStats heroThroneStat = new HeroThroneStats();
					int column = 0;
					column++;
					
					heroThroneStat.maxHeroLevel 					= new IntProtected(int.Parse(values[column++]));
					if (vipCosted == false && values[column][0] == 'n')
					{
						// For example, "n500" gives a price of 500.
						heroThroneStat.price = new IntProtected(int.Parse(values[column++].ToString().Substring(1))); 
						vipCosted = true;
					}
					else
					{
						heroThroneStat.price 							= new IntProtected(int.Parse(values[column++]));
					}
					heroThroneStat.currencyType 					= (BuildingStats.BuildingProductionType)(vipCosted ? (int)BuildingStats.BuildingProductionType.Vip : (int)BuildingStats.BuildingProductionType.Gems);
					heroThroneStat.timeInSecondsToCompleteBasic 	= new IntProtected(int.Parse(values[column++]));
					heroThroneStat.timeInSecondsToCompleteMaster 	= new IntProtected(int.Parse(values[column++]));
					
					heroThroneStats.Add(heroThroneStat);
				}
			}
			
			return heroThroneStats;
		}
	}
}
