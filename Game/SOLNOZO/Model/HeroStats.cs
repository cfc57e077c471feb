/*
 * Defines heroes. Load turns each row of a tab-separated sheet into a HeroStats whose Type is its
 * row number minus one, and links it to a troop entry through HeroTroopId. A hero has up to five
 * influenced stats, each with an optional constant and polynomial coefficients that
 * MathUtilities.Horner evaluates at a level. The stat getters find a stat's slot with
 * Array.IndexOf and fall back to troop stats or zero when the hero lacks that stat. Static tables
 * map hero types, troop ids, stat codes and conversion weights. Prices combine event discounts
 * with the hero's base price through the shared WorldStats instance.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Globalization;
using SOLNOZO.Helpers;
using DalviVan.SecureTypes;

namespace SOLNOZO.Model
{
	public class HeroStats {
		public enum Pet
		{
			None,
			Whog,
			Jaws
		}

		/// <summary>
		/// Numeric values matter: Load assigns the type by row position, so sheet row 1 becomes
		/// Thor (0) and the sheet order must follow this enum.
		/// </summary>
		public enum Type {
			Unknown = -1, Thor = 0, Fenrir = 1, Valkyrie = 2, Ragnar, Alviss, Dvergar, Grendel, Freya, Loki, Hel, Nidhogg, Mjolnir
		}
		
		public static List<Type> HeroOrder = new List<Type>() { Type.Thor, Type.Mjolnir, Type.Nidhogg, Type.Fenrir, Type.Hel, Type.Freya, Type.Ragnar, Type.Dvergar, Type.Alviss, Type.Loki, Type.Grendel, Type.Valkyrie, Type.Unknown, Type.Unknown, Type.Unknown };
		/// <summary>
		/// Listed in Type order (Thor 0 maps to 18, and so on). Load subtracts 1 from the value to
		/// index the troop list. TroopIdHero holds the same pairs in reverse.
		/// </summary>
		public static int[] HeroTroopId = { 18, 19, 20, 26, 30, 31, 33, 34, 35, 37, 39, 40 };
		public static Dictionary<int, HeroStats.Type> TroopIdHero = new Dictionary<int, HeroStats.Type> {{18, HeroStats.Type.Thor}, {19, HeroStats.Type.Fenrir}, {20, HeroStats.Type.Valkyrie}, {26, HeroStats.Type.Ragnar},
			{30, HeroStats.Type.Alviss}, {31, HeroStats.Type.Dvergar}, {33, HeroStats.Type.Grendel}, {34, HeroStats.Type.Freya}, {35, HeroStats.Type.Loki}, {37, HeroStats.Type.Hel}, {39, HeroStats.Type.Nidhogg}, {40, HeroStats.Type.Mjolnir}};

		public enum BonusType {
			Armor = 0, AttackSpeed = 1, Berserk = 2, Critical = 3, Damage = 4, Evasion = 5, Health = 6, Roar = 7
		}
		/// <summary>
		/// Codes are in BonusType order, so a code's position is its enum value. Load maps sheet
		/// codes this way, and an unrecognized code becomes -1.
		/// </summary>
		public static readonly string[] BonusTypesIds = { "ARM", "ATS", "BER", "CRI", "DAM", "EVA", "HP", "ROR"};
		/// <summary>
		/// Conversion weights, also in BonusType order, used only by ConvertStat.
		/// </summary>
		private static readonly float[] BonusTypesWeights = { 1f,  -1.5f,  7f,     1f,    450f,  1f,    3500,    90 };

		public enum ItemType {
			Belt, Hammer, Pendant, FenrirWeapon, Shield, Rod, Wand
		}

		private static readonly string[] ItemTypesIds = {"BEL", "HAM", "PEN", "FEN", "SHI", "ROD", "WAN"};
		
		/// <summary>
		/// Has twelve entries, as many as the Type values other than Unknown.
		/// </summary>
		public static readonly int[] StartingLevel = {1, 11, 21, 31, 41, 61, 81, 101, 121, 151, 151, 151 };
		public static readonly int MasterTrainingLevelIncrease = 10;

		public static readonly int MaxHeroLevel = 200;

		public static int GetPriceForHero (Type type, EventData eventData, bool original = false)
		{
			// During a hero-buy discount for a different hero, the original price is forced, so
			// the discount applies only to the hero named in discountType.
			if (	eventData != null
				&& 		eventData.type == EventData.Type.Discount_Hero_Buy
				&&		eventData.discountType != (int)type)
			{
				original = true;
			}
				
			return WorldStats.GetInstance ().GetHeroStats (type).GetBuyPrice (eventData, original);
		}
		
		public static float ConvertStat (float originValue, BonusType originType, BonusType destinyType)
		{
			// Converts through the ratio of weights. For example, 900 Damage to Health gives 900 /
			// 450 * 3500 = 7000.
			return originValue / BonusTypesWeights [(int)originType] * BonusTypesWeights [(int)destinyType];
		}
			

		private Type type;
		private string name;
		/// <summary>
		/// Five slots run parallel with statsConstantValues and statsBonusCoeffs, so slot j in each
		/// array describes influencedStats[j].
		/// </summary>
		private HeroStats.BonusType[] influencedStats = new HeroStats.BonusType[5];
		private HeroStats.ItemType[] usedItemTypes    = new HeroStats.ItemType[3];

		private TroopStats troopStats;
		
		/// <summary>
		/// Polynomial coefficients for XP by level, evaluated with Horner.
		/// </summary>
		private double[] xpCoeffs;
		private SecureFloat[] statsConstantValues = new SecureFloat[5];
		private double[][] statsBonusCoeffs = new double[5][];
		
		private int specialAttackId;
		private int minAsgardGateLevel;
		private IntProtected buyPrice;
		private ShopStats.Currency currType;
		private float wallDamageMod;
		
		public int BuyPrice
		{
			get
			{
				return buyPrice.Get();
			}
		}

		public string GetName()
		{
			return name;
		}
		
		public int GetXpForLevel(int level)
		{
			return (int) MathUtilities.Horner(xpCoeffs, level);
		}
		
		public int GetHP(int level)
		{
			// If Health is not among the influenced stats, this returns the troop's max HP.
			// Otherwise it evaluates the polynomial at the level and truncates to int.
			int f = Array.IndexOf(influencedStats, BonusType.Health);
			return f < 0 ? troopStats.GetMaxHP() : (int)MathUtilities.Horner(statsBonusCoeffs[f], level);
		}
		
		public float GetAttackSpeed(int level)
		{
			int f = Array.IndexOf(influencedStats, BonusType.AttackSpeed);
			// Falls back to the troop's shooting speed, and otherwise rounds to 2 decimals.
			return f < 0 ? troopStats.GetShootingSpeed() : RoundStatValue( MathUtilities.Horner(statsBonusCoeffs[f], level), BonusType.AttackSpeed);
		}
		
		public float GetArmor(int level)
		{
			int f = Array.IndexOf(influencedStats, BonusType.Armor);
			// Armor, evasion, critical, roar and berserk all return 0 when the hero lacks that
			// stat.
			return  f < 0 ? (float)0f : RoundStatValue( MathUtilities.Horner(statsBonusCoeffs[f], level), BonusType.Armor);
		}
		
		public int GetDamageDealt(int level)
		{
			int f = Array.IndexOf(influencedStats, BonusType.Damage);
			// Falls back to the troop's shooting damage, and otherwise truncates the polynomial
			// value to int.
			return f < 0 ? troopStats.GetShootingDamages() : (int) MathUtilities.Horner(statsBonusCoeffs[f], level);
		}
		
		public float GetEvasionChance(int level)
		{
			int f = Array.IndexOf(influencedStats, BonusType.Evasion);
			return f < 0 ? (float)0f : RoundStatValue( MathUtilities.Horner(statsBonusCoeffs[f], level), BonusType.Evasion);
		}

		public float GetCriticalChance(int level)
		{
			int f = Array.IndexOf(influencedStats, BonusType.Critical);
			return  f < 0 ? (float)0f : RoundStatValue( MathUtilities.Horner(statsBonusCoeffs[ f ], level), BonusType.Critical);
		}
		
		public float GetRoarBonus(int level)
		{
			int f = Array.IndexOf(influencedStats, BonusType.Roar);
			return  f < 0 ? (float)0f : RoundStatValue( MathUtilities.Horner(statsBonusCoeffs[f], level), BonusType.Roar);
		}
		

		public float GetBerserkBonus(int level)
		{
			int f = Array.IndexOf(influencedStats, BonusType.Berserk);
			return  f < 0 ? (float)0f : RoundStatValue( MathUtilities.Horner(statsBonusCoeffs[f], level), BonusType.Berserk);
		}

		public float GetWallDamageMod()
		{
			return wallDamageMod;
		}
		
		
		public float GetStat(BonusType stat, int level)
		{
			// Every BonusType has a case, so the default is reached only by a value outside the
			// enum.
			switch (stat)
			{
			case BonusType.Health:
				return GetHP(level);
			case BonusType.Armor:
				return GetArmor(level);
			case BonusType.Evasion:
				return GetEvasionChance(level);
			case BonusType.Damage:
				return GetDamageDealt(level);
			case BonusType.AttackSpeed:
				return GetAttackSpeed(level);
			case BonusType.Roar:
				return GetRoarBonus(level);
			case BonusType.Critical:
				return GetCriticalChance(level);
			case BonusType.Berserk:
				return GetBerserkBonus(level);
			default:
				return 0;
			}
		}
		
		public float GetStatValue (int level, BonusType statType)
		{
			// Unlike the Get* getters, this has no fallback. The stat must be influenced, or
			// IndexOf returns -1 and the array access throws.
			return RoundStatValue(MathUtilities.Horner (statsBonusCoeffs [Array.IndexOf (influencedStats, statType)], level), statType);
		}
		
		
		public float GetStatConstant(BonusType stat)
		{
			// Has the same precondition as GetStatValue. The constant stays at its default when
			// the sheet cell was empty.
			return (float)statsConstantValues[Array.IndexOf(influencedStats, stat)];
		}
		
		public bool IsStatInfluenced(BonusType stat)
		{
			return Array.IndexOf(influencedStats, stat) >= 0;
		}

		public HeroStats.Type GetHeroType()
		{
			return type;
		}
		
		public int GetTroopType ()
		{
			return troopStats.GetType ();
		}
		
		public int GetSpecialAttackId()
		{
			return specialAttackId;
		}
		
		public int GetMinAsgardGateLVL()
		{
			return minAsgardGateLevel;
		}
		
		private int GetBuyPrice(EventData eventData, bool original = false)
		{
			if (currType == ShopStats.Currency.Gems)
			{
				// Gem prices multiply both discount factors into the base price and then floor the
				// result. For example, factors 0.8 and 0.5 on 1000 give 400. Other currencies
				// ignore events.
				return Mathf.FloorToInt (EventData.GetDiscount (EventData.Type.Discount_All_Heroes, eventData, original) * EventData.GetDiscount (EventData.Type.Discount_Hero_Buy, eventData, original) * buyPrice.Get ());
			}
			else
			{
				return buyPrice.Get ();
			}
		}

		public ShopStats.Currency GetCurrType()
		{
			return currType;
		}

		/// <summary>
		/// Damage and Health round to whole numbers, AttackSpeed and Roar to 2 decimals, and
		/// everything else to 3. For example, a Critical value of 0.12345 becomes 0.123.
		/// </summary>
		public static float RoundStatValue (double value, BonusType statType)
		{
			switch (statType)
			{
			case BonusType.Damage:
			case BonusType.Health:
				return (float)Math.Round (value, 0);
				
			case BonusType.AttackSpeed:
			case BonusType.Roar:
				return (float)Math.Round (value, 2);

			default:
				return (float)Math.Round (value, 3);
			}
		}

		public float GetStatDiffBetweenLevels(BonusType statType, int lowLevel, int highLevel)
		{
			//special case
			if (statType == BonusType.AttackSpeed)
			{
				// Attack speed is compared through reciprocals. For example, values 0.5 at the low
				// level and 0.4 at the high level give 1/0.4 - 1/0.5 = 0.5.
				return RoundStatValue ( 1 / GetStatValue (highLevel, statType) - 1 / GetStatValue (lowLevel, statType), statType);
			}
			else
			{
				return RoundStatValue ( GetStatValue(highLevel, statType) -  GetStatValue(lowLevel, statType), statType);
			}
		}
		
		public string GetStatDiffBetweenLevelsString(BonusType statType, int lowLevel, int highLevel)
		{
			// For attack speed this takes 1/diff, and GetStatValueString takes the reciprocal
			// again, so the diff of 0.5 from above shows as "+0.5".
			return "+" + GetStatValueString(statType, statType == BonusType.AttackSpeed ? (1/GetStatDiffBetweenLevels(statType, lowLevel,highLevel)) : GetStatDiffBetweenLevels(statType, lowLevel,highLevel));
		}
		
		public static string GetStatNameTag(BonusType type)
		{
			return "{" + BonusTypesIds[(int)type] + "}";
		}
		
		public string GetStatForLevelString(BonusType statType, int level)
		{
			return GetStatValueString(statType, GetStatValue(level, statType));
		}

		public static string GetStatValueString(BonusType statType, float value)
		{
			if(statType == BonusType.AttackSpeed)
			{
				// Attack speed is shown as its reciprocal at 2 decimals.
				return Math.Round((1f/value),2).ToString();
			}
			
			if(statType == BonusType.Health || statType == BonusType.Damage || statType == BonusType.Roar)
			{
				return value.ToString();
			}
			else
			{
				// Stats other than Health, Damage and Roar are shown as percentages to one
				// decimal. For example, 0.1234 becomes "12.3%".
				return Math.Round(value * 100, 1).ToString() + "%";
			}
		}

		public bool IsTroopType (int type)
		{
			return (type == troopStats.GetType ());
		}
		
		public static List<HeroStats> LoadFromResource(string path, List<List<TroopStats>> troopStats)
		{
			TextAsset dat = Resources.Load(path) as TextAsset;
			return Load(dat.text, troopStats);
		}
		
		public HeroStats.BonusType[] GetInfluencedStats()
		{
			return influencedStats;
		}
		
		public ItemType[] GetUsedItemTypes()
		{
			return usedItemTypes;
		}
		
		public static List<HeroStats> Load(string data, List<List<TroopStats>> troopStats)
		{
			List<HeroStats> heroStats = new List<HeroStats>();
			// Row 0 is a header. Rows with more than 10 cells are parsed in this column order:
			// name, three item codes, XP coefficients, five groups of (stat code, optional
			// constant, coefficients), special attack id, minimum gate level, price, currency and
			// wall damage modifier.
			string[] lines = data.Split(new char[]{'\n'});
			string[] values;
			
			for(int i = 1 ; i < lines.Length ; i++)
			{
				string line = lines[i];
				
				values = line.Split(new char[]{'\t'});
				if (values != null && values.Length > 10)
				{
					HeroStats heroStat = new HeroStats();
					
					int index = 0;
					// The type comes from the row number, so a skipped short row still uses up a
					// type value.
					heroStat.type = (Type)(i - 1);
					heroStat.name = values[index++];
					// HeroTroopId gives a 1-based troop id, which is reduced by 1 for the list
					// index. The hero takes the first entry of that troop's list.
					heroStat.troopStats = troopStats[HeroTroopId[i-1]-1][0];
					
					for(int j = 0 ; j < 3 ; j++)
					{	
						// An item code that is not recognized is stored as -1 cast to ItemType.
						heroStat.usedItemTypes[j] = (ItemType)Array.IndexOf(ItemTypesIds, values[index++]);
					}
			
					heroStat.xpCoeffs = MathUtilities.ReadCoeffictients (values[index++]);
					
					for(int j = 0 ; j < 5 ; j ++)
					{
						// A stat code is trimmed before lookup. An empty constant cell leaves the
						// constant at its default and only advances past the column.
						heroStat.influencedStats [j] = (BonusType)Array.IndexOf (BonusTypesIds, values[index++].Trim ());
						
						//constant first
						if (values[index].Length > 0)
						{
							heroStat.statsConstantValues [j] = float.Parse (values[index++], CultureInfo.InvariantCulture);
						}
						else
						{
							index++;
						}
						
						heroStat.statsBonusCoeffs [j] = MathUtilities.ReadCoeffictients (values [index++]);
					}
					
					heroStat.specialAttackId = int.Parse (values[index++]);
				
					heroStat.minAsgardGateLevel = int.Parse (values[index++]);
					
					heroStat.buyPrice = new IntProtected(int.Parse(values[index++]));
					heroStat.currType = (ShopStats.Currency)(int.Parse(values[index++]));
					heroStat.wallDamageMod = float.Parse (values[index++], CultureInfo.InvariantCulture);
					
					heroStats.Add(heroStat);
				}
			}
			
			return heroStats;
		}
	}
}
