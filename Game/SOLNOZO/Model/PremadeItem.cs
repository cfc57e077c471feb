/*
 * A hero item made from a row of the premade item tables instead of from rolls: the legendary items
 * (PremadeItems) and the set items (PremadeSpecialItems). The tables are tab-separated with a header
 * line; a bonus list is "ID:coefficients|ID:coefficients", ID one of HeroStats.BonusTypesIds and the
 * coefficients (';'-separated) a polynomial of the hero's level; a look is eight hexadecimal digits,
 * sprite id then colour for each of the four parts.
 *   PremadeItems:        id, item type, minimum hero level, name tag, look, bonuses
 *   PremadeSpecialItems: set id, item type, bonus item (1) or set item (0), name tag, look, bonuses
 * ListOfPremades[rarity, item type] holds the rows: legendary items in table order, set items at
 * their set id. An item made for a hero takes the hero's level, each bonus scaled by the hero's
 * premade item mods.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SOLNOZO.Model
{
	public class PremadeItem : Item
	{
		public const int LEGENDARY_ITEMS = 0;
		public const int SPECIAL_ITEMS = 1;

		private string m_nameTag;
		private HeroStats.BonusType[] m_bonusTypes = new HeroStats.BonusType[0];
		private double[][] m_bonusCoeffs = new double[0][];

		public static List<PremadeItem>[,] ListOfPremades
		{
			get { return WorldStats.GetInstance().GetListOfPremadesItems(); }
		}

		/// <summary>
		/// The lowest hero level that can get this legendary item.
		/// </summary>
		public int MinLevel { get; private set; }

		public override string Name
		{
			get { return "{" + m_nameTag + "}"; }
		}

		public override string FullName
		{
			get { return Name; }
		}

		private PremadeItem()
		{
		}

		/// <summary>
		/// The premade item made for a hero.
		/// </summary>
		public PremadeItem(PremadeItem premade, Hero hero)
		{
			hash = premade.hash;
			ItemRarity = premade.ItemRarity;
			Type = premade.Type;
			SpecialSetID = premade.SpecialSetID;
			MinLevel = premade.MinLevel;
			m_nameTag = premade.m_nameTag;
			m_bonusTypes = premade.m_bonusTypes;
			m_bonusCoeffs = premade.m_bonusCoeffs;
			for (int i = 0; i < PARTS_COUNT; i++)
			{
				Parts[i] = new Part(premade.Parts[i].id, premade.Parts[i].color);
			}

			Level = hero.GetLevel();
			bonuses = new Bonus[m_bonusTypes.Length];
			for (int i = 0; i < m_bonusTypes.Length; i++)
			{
				float value = (float)MathUtilities.Horner(m_bonusCoeffs[i], Level) * WorldStats.GetInstance().GetPremadeItemBonusMod(hero.GetHeroType(), m_bonusTypes[i]);
				bonuses[i] = new Bonus(m_bonusTypes[i], HeroStats.RoundStatValue(value, m_bonusTypes[i]));
			}
		}

		/// <summary>
		/// The legendary item at that index, or the set or bonus item of that set, made for a hero.
		/// </summary>
		public PremadeItem(Item.Rarity rarity, HeroStats.ItemType type, int id, Hero hero)
			: this(ListOfPremades[(int)rarity, (int)type][id], hero)
		{
		}

		public static List<PremadeItem>[,] InitParsedData()
		{
			List<PremadeItem>[,] list = new List<PremadeItem>[Enum.GetNames(typeof(Item.Rarity)).Length, Enum.GetNames(typeof(HeroStats.ItemType)).Length];
			for (int i = 0; i < list.GetLength(0); i++)
				for (int j = 0; j < list.GetLength(1); j++)
					list[i, j] = new List<PremadeItem>();
			return list;
		}

		public static List<PremadeItem>[,] LoadFromResource(string[] paths)
		{
			List<PremadeItem>[,] list = InitParsedData();
			list = Load(list, (Resources.Load(paths[0]) as TextAsset).text, LEGENDARY_ITEMS);
			list = Load(list, (Resources.Load(paths[1]) as TextAsset).text, SPECIAL_ITEMS);
			return list;
		}

		public static List<PremadeItem>[,] Load(List<PremadeItem>[,] list, string data, int kind)
		{
			string[] lines = data.Split('\n');
			for (int i = 1; i < lines.Length; i++)
			{
				string[] split = lines[i].Replace("\r", string.Empty).Split('\t');
				if (split.Length < 6)
					continue;

				PremadeItem item = new PremadeItem();
				int index = 0;
				int id = int.Parse(split[index++]);
				item.Type = (HeroStats.ItemType)Enum.Parse(typeof(HeroStats.ItemType), split[index++].Trim());
				if (kind == LEGENDARY_ITEMS)
				{
					item.ItemRarity = Item.Rarity.Legendary;
					item.MinLevel = int.Parse(split[index++]);
				}
				else
				{
					item.ItemRarity = int.Parse(split[index++]) == 1 ? Item.Rarity.BonusSpecial : Item.Rarity.Special;
					item.SpecialSetID = id;
				}
				item.m_nameTag = split[index++].Trim();
				item.ReadLook(split[index++].Trim());
				item.ReadBonuses(split[index++].Trim());

				List<PremadeItem> premades = list[(int)item.ItemRarity, (int)item.Type];
				if (kind == LEGENDARY_ITEMS)
				{
					premades.Add(item);
				}
				else
				{
					while (premades.Count <= id)
						premades.Add(null);
					premades[id] = item;
				}
			}
			return list;
		}

		private void ReadLook(string look)
		{
			for (int i = 0; i < PARTS_COUNT && 2 * i + 1 < look.Length; i++)
			{
				Parts[i] = new Part((int)Craft.GetNumberFromHex(look.Substring(2 * i, 1)), (int)(Craft.GetNumberFromHex(look.Substring(2 * i + 1, 1)) % COLORS_COUNT));
			}
		}

		private void ReadBonuses(string text)
		{
			string[] entries = text.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
			m_bonusTypes = new HeroStats.BonusType[entries.Length];
			m_bonusCoeffs = new double[entries.Length][];
			for (int i = 0; i < entries.Length; i++)
			{
				string[] pair = entries[i].Split(':');
				m_bonusTypes[i] = (HeroStats.BonusType)Array.IndexOf(HeroStats.BonusTypesIds, pair[0].Trim());
				m_bonusCoeffs[i] = MathUtilities.ReadCoeffictients(pair[1]);
			}
		}
	}
}
