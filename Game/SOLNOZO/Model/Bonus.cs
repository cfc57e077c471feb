/*
 * Parses a bonus from semicolon-separated text. The first field is a numeric Type code that picks
 * the subclass, and that subclass's constructor receives the whole field array. Static helpers
 * check lists for a kind of bonus and add up gem values. Other helpers rewrite troop bonuses:
 * troops with a nonzero size either become beer or nectar, or are removed, while zero-size troops
 * stay. CurrencyBonus gives a currency amount a gem value through WorldStats.
 */
using System;
using System.Collections.Generic;
namespace SOLNOZO.Model
{
	/// <summary>
	/// A bonus given to a player or cave from a cave, quest or for some other reason.
	/// </summary>
	public abstract class Bonus {
		public enum TroopChoice { Boats, Taverns, Resources, Discard };
		/// <summary>
		/// Each code maps to exactly one subclass in FromSeparatedString. An integer outside 0–9
		/// still casts to Type without error, but then reaches the default branch and throws.
		/// </summary>
		protected enum Type { 
			PercentCurrency = 0,
			Troop = 1,
			FixedCurrency = 2,
			Hero = 3,
			HeroItemCrafting  = 4,
			RandomTroop  = 5, 
			ArtifactCrafting = 6, 
			Artifact = 7, 
			SuperHeroItemCrafting = 8, 
			SuperArtifactCrafting = 9
 
		};//don't remove or change original values

        protected Bonus()
        {
        }

        /// <summary>
        /// Factory function to create a Bonus from its string representation.
        /// </summary>
        public static Bonus FromString(string rawText)
        {
            
            // Empty entries are removed, so "1;;5;" becomes ["1","5"]. An empty middle field
            // therefore moves every later field one index down, rather than leaving an empty slot.
            string[] elements = rawText.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            return Bonus.FromSeparatedString(elements);
        }

        public static Bonus FromSeparatedString(string[] separatedString)
        {
	  	// The type code at index 0 remains in the array passed to the subclass constructor. A
	  	// first field that is not a number makes int.Parse throw before any branch runs.
	  	Type type = (Type) int.Parse(separatedString[0]);
        switch (type)
        {
			 case Type.PercentCurrency:
                return new PercentCurrencyBonus(separatedString);

            case Type.Troop:
                return new FixedTroopBonus(separatedString);

            case Type.FixedCurrency:
                return new FixedCurrencyBonus(separatedString);

            case Type.Hero:
                return new HeroBonus(separatedString);

			 case Type.HeroItemCrafting:
                return new FreeHeroItemCraftBonus(separatedString);

             case Type.RandomTroop:
                return new RandomTroopBonus(separatedString);

             case Type.ArtifactCrafting:
                return new FreeArtifactCraftBonus(separatedString);

             case Type.Artifact:
                return new ArtifactBonus(separatedString);

             case Type.SuperHeroItemCrafting:
                return new SuperHeroItemCraftBonus(separatedString);

             case Type.SuperArtifactCrafting:
                return new SuperArtifactCraftBonus(separatedString);

            default :                
                  // The error text rebuilds the input from the fields after the split, so it no
                  // longer contains the empty entries that were removed.
                  throw new Exception("Trying to parse an unknown bonus type\n" +
                                  String.Join(";", separatedString));
         }
        }

		// Helper methods to discover type of bonuses in a bonus list 
		public static bool IsNectarBonusPresent(List<Bonus> bonusList)
		{
			// Returns on the first CurrencyBonus whose Currency is Nectar. An empty list returns
			// false.
			foreach (Bonus bonus in bonusList)
			{
				if (bonus is CurrencyBonus && ((CurrencyBonus)bonus).Currency == ShopStats.Currency.Nectar)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// With the default true, any TroopBonus is enough. With false, a troop counts only if
		/// WorldStats reports a size above 0, so zero-size troops are ignored.
		/// </summary>
		public static bool IsTroopBonusPresent(List<Bonus> bonusList, bool countZeroSizeTroops = true)
		{
			foreach (Bonus b in bonusList)
			{
				if (b is TroopBonus)
				{
					if (countZeroSizeTroops == true)
					{
						return true;
					}
					else
					{
						TroopStats ts = WorldStats.GetInstance().GetTroopStats((b as TroopBonus).Troop);
						if (ts.GetSize() > 0)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		public static bool IsHeroBonusPresent(List<Bonus> bonusList)
		{
			foreach (Bonus bonus in bonusList)
			{
				if (bonus is HeroBonus)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Same check as the nectar helper, but it scans an array for Gems instead of a list.
		/// </summary>
		public static bool IsGemBonusPresent(Bonus[] bonusList)
		{
			for (int i = 0; i < bonusList.Length; i++)
			{
				if (bonusList[i] is CurrencyBonus && ((CurrencyBonus)bonusList[i]).Currency == ShopStats.Currency.Gems)
				{
					return true;
				}
			}
			return false;
		}

		// With checkForSpecialOnly set, only artifacts that report themselves as special count
		public static bool IsArtifactBonusPresent(List<Bonus> bonusList, bool checkForSpecialOnly)
		{
			foreach (Bonus bonus in bonusList)
			{
				if (bonus is ArtifactBonus)
				{
					if (!checkForSpecialOnly || ((ArtifactBonus)bonus).IsSpecial())
					{
						return true;
					}
				}
			}
			return false;
		}


        /// <summary>
        /// The total gem value of all the components of this bonus.
        /// </summary>
		public abstract int GetGemValue (Player player);


		/// <summary>
		/// Adds each bonus's own GetGemValue for the same player. An empty sequence gives 0.
		/// </summary>
		public static int GetGemValue(IEnumerable<Bonus> bonusList, Player p)
		{
			int value = 0;
			foreach (var bon in bonusList)
			{
				value += bon.GetGemValue(p);
			}
			return value;
		}

		/// <summary>
		/// Returns the amount of currency that should be displayed to the player if this bonus were to be given to them (for an upgrade loot overlay, for example).
		/// The amount is taken from the current player's data; bonuses that are not currency bonuses give 0.
		/// </summary>
		/// <returns>The bonus amount.</returns>
		public int GetDisplayedAmount()
		{
			// Reads from GameManager's current player data, whereas GetGemValue uses the player it
			// is given.
			if (this is CurrencyBonus)
			{
				return GameManager.GetPlayerData().GetCurrencyAmountFromBonus(this as CurrencyBonus);
			}
			return 0;
		}

		/// <summary>
		/// Troop bonuses of size 0 and all non-troop bonuses keep their order. For every other
		/// troop bonus, the player's training cost times Amount is added to a beer or a nectar
		/// total. Example: beer troops costing 10×3 and 20×1 become a single
		/// FixedCurrencyBonus(Beer, 50), appended after the kept bonuses. A null list returns null.
		/// </summary>
		public static List<Bonus> ChangeTroopsToCurrency(List<Bonus> original, Player playerData)
		{
			if (original == null) 
			{
				return null;
			}

			List<Bonus> newList = new List<Bonus>();
			int beerAmount = 0;
			int nectarAmount = 0;

			for (int i = 0; i < original.Count; i++)
			{
				TroopBonus tb = original[i] as TroopBonus;
				if (tb != null)
				{
					TroopStats ts = WorldStats.GetInstance().GetTroopStats(tb.Troop);
					if (ts.GetSize() == 0)
					{
						newList.Add(original[i]);
						continue;
					}

					if (ts.IsNectarTavernUnit())
					{
						nectarAmount += playerData.GetTroopUpgrade(tb.Troop).GetTrainingCost() * tb.Amount;
					}
					else
					{
						beerAmount += playerData.GetTroopUpgrade(tb.Troop).GetTrainingCost() * tb.Amount;
					}
				}
				else
				{
					newList.Add(original[i]);
				}
			}

			// A currency bonus is added only when its total is positive, so troops that cost
			// nothing add nothing.
			if (beerAmount > 0)
			{
				newList.Add(new FixedCurrencyBonus(ShopStats.Currency.Beer, beerAmount));
			}
			if (nectarAmount > 0)
			{
				newList.Add(new FixedCurrencyBonus(ShopStats.Currency.Nectar, nectarAmount));
			}
			return newList;
		}

		/// <summary>
		/// Uses the same filter as ChangeTroopsToCurrency, but troops with a nonzero size are
		/// removed without any currency given in their place.
		/// </summary>
		public static List<Bonus> RemoveTroopsFromBonus(List<Bonus> original)
		{
			if (original == null)
			{
				return null;
			}

			List<Bonus> newList = new List<Bonus>();

			for (int i = 0; i < original.Count; i++)
			{
				TroopBonus tb = original[i] as TroopBonus;
				if (tb != null)
				{
					TroopStats ts = WorldStats.GetInstance().GetTroopStats(tb.Troop);
					if (ts.GetSize() == 0)
					{
						newList.Add(original[i]);
						continue;
					}

				}
				else
				{
					newList.Add(original[i]);
				}
			}

				
			return newList;
		}
            


    }
    
    /// <summary>
    /// Subclasses set Currency through the protected setter.
    /// </summary>
    public abstract class CurrencyBonus : Bonus
    {
        protected CurrencyBonus()
        {  
        }

		public ShopStats.Currency Currency
        {
            get;
            protected set;
        }
        

        public override int GetGemValue(Player player) 
        { 
            // The amount comes from the player, not from a stored field. It is then priced in the
            // player's AbGroup.
            int amount = player.GetCurrencyAmountFromBonus(this);
            return WorldStats.GetPriceForCurrencyQuantity(this.Currency, amount, player.AbGroup, null, false); 
        }
    }
}
