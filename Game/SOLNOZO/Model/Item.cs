/*
 * A hero item: its type, rarity, level, the bonuses it adds to the hero's stats and the look of its
 * parts. A crafted item starts as a placeholder holding only the new-item hash and its crafting type;
 * generateFromHash fills it from the hash the server sends, reading the hash as hexadecimal fields in
 * the way artifact hashes are read (Craft.GetRollFromHex / GetNumberFromHex):
 *   [0,7)   rarity roll: the item rarity stats for a basic craft, the gem crafting stats (by the
 *           number of set items the hero already has) for a master craft
 *   [7,8)   type number: index into the hero's item types
 *   [8,10)  forced type roll: on a master craft, whether the type is one the hero still needs for
 *           the set
 *   [10,14) legendary roll: which premade legendary item of the hero's level
 *   [14,20) three attribute numbers (two digits each): which of the hero's stats each bonus raises
 *   [20,26) three attribute rolls (two digits each): where each bonus lies between the minimum and
 *           maximum of the item attributes stats at the item's level
 *   [26,34) four parts (two digits each): the part's sprite id, then its colour
 * Common, uncommon and rare items get one, two and three bonuses at the hero's level when crafted;
 * legendary and set items are PremadeItems, at the hero's current level. The item is written into the hero's data as
 * hash:craftingType:rarity:type:level:setId:premadeIndex and read back by FromString.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace SOLNOZO.Model
{
	public class Item
	{
		public enum Rarity { Common, Uncommon, Rare, Legendary, Special, BonusSpecial }

		/// <summary>
		/// One stat bonus of an item.
		/// </summary>
		public class Bonus
		{
			public HeroStats.BonusType type;
			public float value;

			public Bonus(HeroStats.BonusType type, float value)
			{
				this.type = type;
				this.value = value;
			}
		}

		/// <summary>
		/// The look of one part of the item: its sprite frame and colour.
		/// </summary>
		public class Part
		{
			public int id;
			public int color;

			public Part(int id, int color)
			{
				this.id = id;
				this.color = color;
			}
		}

		/// <summary>
		/// Text colour of each rarity, indexed by the rarity value.
		/// </summary>
		public static readonly Color[] TEXT_COLOR = new Color[]
		{
			new Color(1.0f, 1.0f, 1.0f),
			new Color(0.45f, 0.9f, 0.2f),
			new Color(0.25f, 0.6f, 1.0f),
			new Color(1.0f, 0.55f, 0.1f),
			new Color(0.75f, 0.35f, 1.0f),
			new Color(1.0f, 0.77f, 0.0f)
		};

		public static readonly char Separator = ':';
		protected const int PARTS_COUNT = 4;
		protected const int COLORS_COUNT = 13;

		public string hash;
		protected Craft.CraftingType craftingType;
		protected int premadeIndex = -1;
		protected Bonus[] bonuses = new Bonus[0];

		public int Id { get; set; }

		public HeroStats.ItemType Type { get; protected set; }

		public Rarity ItemRarity { get; protected set; }

		/// <summary>
		/// The item set of a set item, -1 for any other item.
		/// </summary>
		public int SpecialSetID { get; protected set; }

		public int Level { get; protected set; }

		public Part[] Parts { get; protected set; }

		public virtual string Name
		{
			get { return "{item_name_" + Type + "}"; }
		}

		public virtual string FullName
		{
			get { return "{item_rarity_" + ItemRarity + "} " + Name; }
		}

		protected Item()
		{
			SpecialSetID = -1;
			Parts = new Part[PARTS_COUNT];
			for (int i = 0; i < PARTS_COUNT; i++)
				Parts[i] = new Part(0, 0);
		}

		/// <summary>
		/// A newly crafted item whose hash has not come from the server yet.
		/// </summary>
		public Item(Craft.CraftingType craftingType)
			: this()
		{
			hash = Craft.NEW_ITEM_HASH;
			this.craftingType = craftingType;
		}

		/// <summary>
		/// A look-alike of an item in another rarity, without bonuses, whose parts all take the given
		/// sprite id and colour (shown while the crafting animation runs).
		/// </summary>
		public Item(Item item, Rarity rarity, int partId, int colorId)
			: this()
		{
			hash = item.hash;
			craftingType = item.craftingType;
			Type = item.Type;
			Level = item.Level;
			SpecialSetID = item.SpecialSetID;
			ItemRarity = rarity;
			for (int i = 0; i < PARTS_COUNT; i++)
				Parts[i] = new Part(partId, colorId);
		}

		public float GetStatBonus(HeroStats.BonusType stat)
		{
			float value = 0f;
			for (int i = 0; i < bonuses.Length; i++)
				if (bonuses[i].type == stat)
					value += bonuses[i].value;
			return value;
		}

		public Bonus[] GetBonuses()
		{
			return bonuses;
		}

		public int getAmountOfBonuses()
		{
			return bonuses.Length;
		}

		public int GetSellPrice(bool inNectar)
		{
			int level = Mathf.Max(1, Level);
			return inNectar ? WorldStats.GetInstance().GetItemSellPriceInNectar(level, ItemRarity) : WorldStats.GetInstance().GetItemSellPriceInBeer(level, ItemRarity);
		}

		public void SerializeToString(StringBuilder output)
		{
			output.Append(hash);
			output.Append(Separator);
			output.Append(((int)craftingType).ToString());
			output.Append(Separator);
			output.Append(((int)ItemRarity).ToString());
			output.Append(Separator);
			output.Append(((int)Type).ToString());
			output.Append(Separator);
			output.Append(Level.ToString());
			output.Append(Separator);
			output.Append(SpecialSetID.ToString());
			output.Append(Separator);
			output.Append(premadeIndex.ToString());
		}

		public static Item FromString(string data, Hero hero, string playerDataVersion)
		{
			string[] fields = data.Split(Separator);
			int k = 0;
			string itemHash = fields[k++];
			Craft.CraftingType itemCraftingType = (Craft.CraftingType)int.Parse(fields[k++]);
			if (itemHash == Craft.NEW_ITEM_HASH)
			{
				return new Item(itemCraftingType);
			}

			Rarity rarity = (Rarity)int.Parse(fields[k++]);
			HeroStats.ItemType type = (HeroStats.ItemType)int.Parse(fields[k++]);
			int level = int.Parse(fields[k++]);
			int setId = int.Parse(fields[k++]);
			int premade = int.Parse(fields[k++]);
			return Build(itemHash, itemCraftingType, rarity, type, level, setId, premade, hero);
		}

		/// <summary>
		/// Reads again the bonuses and look of every item the hero holds, from its hash or its
		/// premade item, with the tables as they are now; ids, rarity, type and level stay.
		/// </summary>
		public static void expendAlreadyGeneratedItems(Hero hero)
		{
			List<Item> inventory = hero.GetInventory();
			for (int i = 0; i < inventory.Count; i++)
			{
				Item item = inventory[i];
				if (item.hash == Craft.NEW_ITEM_HASH)
					continue;
				Item expanded = Build(item.hash, item.craftingType, item.ItemRarity, item.Type, item.Level, item.SpecialSetID, item.premadeIndex, hero);
				expanded.Id = item.Id;
				inventory[i] = expanded;
			}
		}

		/// <summary>
		/// Fills the hero's new item of that crafting type from the hash the server sent and
		/// returns it; null when the hero holds no such new item.
		/// </summary>
		public static Item generateFromHash(string hash, Craft.CraftingType craftingType, Hero hero, int setOfferId)
		{
			List<Item> inventory = hero.GetInventory();
			for (int i = 0; i < inventory.Count; i++)
			{
				Item newItem = inventory[i];
				if (newItem.hash == Craft.NEW_ITEM_HASH && newItem.craftingType == craftingType)
				{
					Item item = Decode(hash, craftingType, hero, setOfferId);
					item.Id = newItem.Id;
					inventory[i] = item;
					return item;
				}
			}
			return null;
		}

		/// <summary>
		/// The index, in the premade legendary items of that type, of the one the roll picks among
		/// those the hero's level allows.
		/// </summary>
		public static int getLegendaryForLevel(HeroStats.ItemType type, float roll, int heroLevel)
		{
			List<PremadeItem> legendaries = PremadeItem.ListOfPremades[(int)Rarity.Legendary, (int)type];
			List<int> allowed = new List<int>();
			for (int i = 0; i < legendaries.Count; i++)
				if (legendaries[i].MinLevel <= heroLevel)
					allowed.Add(i);
			if (allowed.Count == 0)
				return 0;
			return allowed[Mathf.Min((int)(roll * allowed.Count), allowed.Count - 1)];
		}

		private static Item Decode(string hash, Craft.CraftingType craftingType, Hero hero, int setId)
		{
			WorldStats worldStats = WorldStats.GetInstance();
			HeroStats.ItemType[] heroItemTypes = worldStats.GetHeroStats(hero.GetHeroType()).GetUsedItemTypes();
			double rarityRoll = Craft.GetRollFromHex(hash.Substring(0, 7));
			uint typeNumber = Craft.GetNumberFromHex(hash.Substring(7, 1));

			Rarity rarity;
			HeroStats.ItemType type = heroItemTypes[typeNumber % heroItemTypes.Length];
			if (craftingType == Craft.CraftingType.MasterHeroItem)
			{
				ItemGemCraftingStats gemStats = worldStats.GetItemGemCraftingStatsByUnlockedItems(hero.CountSpecialItemsFromSet(setId));
				rarity = hero.CraftsMadeRecentely >= gemStats.GetMaximumCraftingAttempts() ? Rarity.Special : gemStats.GetRarityFromARoll(rarityRoll);
				hero.CraftsMadeRecentely = rarity == Rarity.Special ? 0 : hero.CraftsMadeRecentely + 1;

				if (rarity == Rarity.Special && gemStats.IsItemForced(Craft.GetRollFromHex(hash.Substring(8, 2))))
				{
					List<HeroStats.ItemType> missing = new List<HeroStats.ItemType>();
					foreach (HeroStats.ItemType heroItemType in heroItemTypes)
						if (hero.NeedsItemToFinishSet(heroItemType, setId) && !missing.Contains(heroItemType))
							missing.Add(heroItemType);
					if (missing.Count > 0)
						type = missing[(int)(typeNumber % missing.Count)];
				}
			}
			else
			{
				rarity = worldStats.GetBasicItemRarityFromARoll((float)rarityRoll);
			}

			int premade = -1;
			if (rarity == Rarity.Legendary)
			{
				premade = getLegendaryForLevel(type, (float)Craft.GetRollFromHex(hash.Substring(10, 4)), hero.GetLevel());
			}
			return Build(hash, craftingType, rarity, type, hero.GetLevel(), rarity >= Rarity.Special ? setId : -1, premade, hero);
		}

		private static Item Build(string hash, Craft.CraftingType craftingType, Rarity rarity, HeroStats.ItemType type, int level, int setId, int premade, Hero hero)
		{
			Item item;
			if (rarity == Rarity.Legendary)
			{
				item = new PremadeItem(rarity, type, premade, hero);
			}
			else if (rarity >= Rarity.Special)
			{
				item = new PremadeItem(rarity, type, setId, hero);
			}
			else
			{
				item = new Item();
				item.ItemRarity = rarity;
				item.Type = type;
				item.Level = level;
				item.ReadAttributes(hash, hero);
				item.ReadParts(hash);
			}
			item.hash = hash;
			item.craftingType = craftingType;
			item.premadeIndex = premade;
			return item;
		}

		/// <summary>
		/// One bonus per rarity step, each on a different stat of the hero, valued between the
		/// attribute stats' minimum and maximum at the item's level.
		/// </summary>
		private void ReadAttributes(string hash, Hero hero)
		{
			List<HeroStats.BonusType> stats = new List<HeroStats.BonusType>(WorldStats.GetInstance().GetHeroStats(hero.GetHeroType()).GetInfluencedStats());
			int count = Mathf.Min((int)ItemRarity + 1, stats.Count);
			bonuses = new Bonus[count];
			for (int i = 0; i < count; i++)
			{
				HeroStats.BonusType stat = stats[(int)(Craft.GetNumberFromHex(hash.Substring(14 + 2 * i, 2)) % stats.Count)];
				stats.Remove(stat);
				ItemAttributesStats attributes = WorldStats.GetInstance().GetItemAttributesStatsByRarityAndBonusType(ItemRarity, stat);
				double roll = Craft.GetRollFromHex(hash.Substring(20 + 2 * i, 2));
				float min = attributes.GetMinimumValue(Level);
				float max = attributes.GetMaximumValue(Level);
				bonuses[i] = new Bonus(stat, HeroStats.RoundStatValue(min + (max - min) * roll, stat));
			}
		}

		private void ReadParts(string hash)
		{
			for (int i = 0; i < PARTS_COUNT; i++)
			{
				Parts[i] = new Part((int)Craft.GetNumberFromHex(hash.Substring(24 + 2 * i, 1)), (int)(Craft.GetNumberFromHex(hash.Substring(25 + 2 * i, 1)) % COLORS_COUNT));
			}
		}
	}
}
