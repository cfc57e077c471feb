/*
 * Holds online bonus tiers read from a tab-separated table. Each has an id, a required level, a
 * cooldown, and one or two Bonus objects built by Bonus.FromSeparatedString. Load creates one
 * instance per row after the header. ChangeTroopsToCurrency and RemoveTroopsFromBonus each build a
 * new instance with a new Bonuses array from a loaded one, and the original's array is left as it
 * was.
 */
using UnityEngine;

using System.Collections.Generic;

namespace SOLNOZO.Model
{
	public class OnlineBonusStats
	{
		/// <summary>
		/// Every parsed row reassigns this, so it holds the Id of the last row in the table.
		/// </summary>
		public static int MaxId { get; private set; }

		public int Id { get; private set; }

		public int LevelRequired { get; private set; }

		public int Cooldown { get; private set; }

		public Bonus[] Bonuses { get; private set; }

		/// <summary>
		/// Treats Cooldown as minutes: 90 becomes 90 * 60 * 1000 = 5,400,000 ms.
		/// </summary>
		public long GetCooldownInMilis()
		{
			return Cooldown * 60 * 1000L;
		}

		public static List<OnlineBonusStats> LoadFromResource(string path)
		{
			TextAsset res = Resources.Load(path) as TextAsset;
			return OnlineBonusStats.Load(res.text);
		}

		public static List<OnlineBonusStats> Load(string data)
		{
			List<OnlineBonusStats> retVal = new List<OnlineBonusStats>();
			
			//separate lines from the whole file
			string[] Lines = data.Split('\n');
			
			//take each line and setup the stats
			for (int i = 1; i < Lines.Length; i++) 
			{
				string line = Lines[i];
				string[] split = line.Split('\t');
				if (split != null && split.Length > 3)
				{
					OnlineBonusStats stats = new OnlineBonusStats();
					int index = 0;
					stats.Id = int.Parse(split[index++]);
					stats.LevelRequired = int.Parse(split[index++]);
					stats.Cooldown = int.Parse(split[index++]);

					// Column 3 goes into slot 0 and the four columns after it into slots 1 to 4,
					// so a row needs at least eight columns here.
					string[] extractedSplit = new string[5];
					extractedSplit[0] = split[index++];
					System.Array.Copy(split, index, extractedSplit, 1, 4);

					Bonus first = Bonus.FromSeparatedString(extractedSplit);
					index += 4;

					// A second bonus is read only when column 8 exists and is non-empty. It reuses
					// the same array, refilling slots 1 to 4 from columns 8 to 11, while slot 0
					// keeps column 3.
					if (index < split.Length && !string.IsNullOrEmpty(split[index]))
					{
						System.Array.Copy(split, index, extractedSplit, 1, 4);
						stats.Bonuses = new Bonus[2]{ first, Bonus.FromSeparatedString(extractedSplit) };
					}
					else
					{
						stats.Bonuses = new Bonus[1]{ first };
					}
					index += 4;

					MaxId = stats.Id;

					retVal.Add(stats);
				}
			}
			return retVal;
		}

		public static OnlineBonusStats ChangeTroopsToCurrency(OnlineBonusStats original, Player playerData)
		{
			OnlineBonusStats retVal = new OnlineBonusStats();

			retVal.Id = original.Id;
			retVal.LevelRequired = original.LevelRequired;
			retVal.Cooldown = original.Cooldown;

			int totalBeerCost = 0;
			int totalNectarCost = 0;
			List<Bonus> transformingBonusList = new List<Bonus>();

			// Troops of size 0 stay as troop bonuses. Every other troop bonus is replaced by the
			// player's training cost for that troop times its amount, summed per currency.
			// Example: 3 beer troops costing 20 each and 2 nectar troops costing 50 each give a 60
			// beer bonus and a 100 nectar bonus.
			for (int i = 0; i < original.Bonuses.Length; i++)
			{
				TroopBonus tBonus = original.Bonuses[i] as TroopBonus;

				if (tBonus != null)
				{
					TroopStats stats = WorldStats.GetInstance().GetTroopStats(tBonus.Troop);

					if (stats.GetSize() == 0)
					{
						transformingBonusList.Add(original.Bonuses[i]);
					}

					else if (stats.IsNectarTavernUnit())
					{
						totalNectarCost += playerData.GetTroopUpgrade(tBonus.Troop).GetTrainingCost() * tBonus.Amount;
					}
					else
					{
						totalBeerCost += playerData.GetTroopUpgrade(tBonus.Troop).GetTrainingCost() * tBonus.Amount;
					}
				}
				else
				{
					transformingBonusList.Add(original.Bonuses[i]);
				}
			}

			// Currency bonuses are added after the kept bonuses, beer before nectar, and only for
			// totals above zero.
			if (totalBeerCost > 0)
				transformingBonusList.Add(new FixedCurrencyBonus(ShopStats.Currency.Beer, totalBeerCost));
			if (totalNectarCost > 0)
				transformingBonusList.Add(new FixedCurrencyBonus(ShopStats.Currency.Nectar, totalNectarCost));

			retVal.Bonuses = new Bonus[transformingBonusList.Count];

			for (int i = 0; i < transformingBonusList.Count; i++)
			{
				retVal.Bonuses[i] = transformingBonusList[i];
			}

			return retVal;
		}

		/// <summary>
		/// Filters the same way as ChangeTroopsToCurrency, but drops troop bonuses with a nonzero
		/// size and puts no currency in their place.
		/// </summary>
		public static OnlineBonusStats RemoveTroopsFromBonus(OnlineBonusStats original)
		{
			OnlineBonusStats retVal = new OnlineBonusStats();
			
			retVal.Id = original.Id;
			retVal.LevelRequired = original.LevelRequired;
			retVal.Cooldown = original.Cooldown;
			
			List<Bonus> transformingBonusList = new List<Bonus>();
			
			for (int i = 0; i < original.Bonuses.Length; i++)
			{
				TroopBonus tBonus = original.Bonuses[i] as TroopBonus;
				
				if (tBonus != null)
				{
					TroopStats stats = WorldStats.GetInstance().GetTroopStats(tBonus.Troop);
					
					if (stats.GetSize() == 0)
					{
						transformingBonusList.Add(original.Bonuses[i]);
					}
				}
				else
				{
					transformingBonusList.Add(original.Bonuses[i]);
				}
			}

			retVal.Bonuses = new Bonus[transformingBonusList.Count];
			
			for (int i = 0; i < transformingBonusList.Count; i++)
			{
				retVal.Bonuses[i] = transformingBonusList[i];
			}
			
			return retVal;
		}
	}
}
