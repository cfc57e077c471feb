using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using DalviVan;

namespace SOLNOZO.Model
{
	/// <summary>
	/// Item gem crafting stats, holds the information for crafting the item in the gem.
	/// </summary>
	public class ItemGemCraftingStats
	{
		/// <summary>
		/// The special item chance.
		/// </summary>
		private float specialChance;
		/// <summary>
		/// The legendary item chance.
		/// </summary>
		private float legendaryChance;
		/// <summary>
		/// The rare item chance.
		/// </summary>
		private float rareChance;
		/// <summary>
		/// The forced item chance.
		/// </summary>
		private float forceTypeChance;
		/// <summary>
		/// Maximum crafting attempts with this setup.
		/// </summary>
		private int maxCrafts;

		public ItemGemCraftingStats()
		{

		}

		/// <summary>
		/// Gets the percentage of crafting chance.
		/// </summary>
		/// <returns>The percentage of crafting chance.</returns>
		/// <param name="rarity">The rarity of the item.</param>
		public float GetCraftingChanceByRarity(Item.Rarity rarity)
		{
			switch (rarity)
			{
			case Item.Rarity.Rare:
				return rareChance;
			case Item.Rarity.Legendary:
				return legendaryChance;
			case Item.Rarity.Special:
				return specialChance;
			}
			return 0;
		}

		/// <summary>
		/// Gets the maximum crafting attempts.
		/// </summary>
		/// <returns>The maximum crafting attempts.</returns>
		public int GetMaximumCraftingAttempts()
		{
			return maxCrafts;
		}

		/// <summary>
		/// Determines whether this instance is item forced the specified roll.
		/// </summary>
		/// <returns><c>true</c> if this instance is item forced the specified roll; otherwise, <c>false</c>.</returns>
		/// <param name="roll">Roll.</param>
		public bool IsItemForced(double roll)
		{
			if (roll < 0 || roll > 1) return false;
			if (roll < forceTypeChance)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// needs the ROLL#, return the rarity that was supposed to be (and is written in options)
		/// </summary>
		/// <returns></returns>
		public Item.Rarity GetRarityFromARoll(double roll)
		{
			// roll needs to be between 0 to 1 (inclusive), anything else is FUBAR
			if ((roll < 0) || (roll>1)) return Item.Rarity.Common;

			// compare against the different chance probablilites.
			
			// I HAVE A SPECIAL
			if (roll < specialChance) return Item.Rarity.Special;

			// i have a legendary
			if (roll < (specialChance+legendaryChance)) return Item.Rarity.Legendary;

			// no special, no legendary, I have a Rare.
			return Item.Rarity.Rare;
		}

		#region Package the entity


		/// <summary>
		/// Loads the item crafting stats from a text file.
		/// </summary>
		/// <returns>A list containing the item crafting stats.</returns>
		/// <param name="path">The resource path to the text file.</param>
		public static List<ItemGemCraftingStats> LoadFromResource(string path)
		{
			TextAsset res = Resources.Load(path) as TextAsset;
			return ItemGemCraftingStats.Load(res.text);
		}

		/// <summary>
		/// Loads the item crafting stats from a text file.
		/// </summary>
		/// <returns>A list containing the item crafting stats.</returns>
		/// <param name="data">Text file's content.</param>
		public static List<ItemGemCraftingStats> Load(string data)
		{
			List<ItemGemCraftingStats> retVal = new List<ItemGemCraftingStats>();

			// separate lines from the whole file
			string[] Lines = data.Split('\n');

			// take each line and setup the stats
			for (int i = 1; i < Lines.Length; i++)
			{
				string line = Lines[i];
				string[] split = line.Split('\t');
				if (split != null && split.Length > 3)
				{
					ItemGemCraftingStats ks = new ItemGemCraftingStats();
					int index = 1;
					ks.specialChance = float.Parse(split[index++], CultureInfo.InvariantCulture);
					ks.legendaryChance = float.Parse(split[index++], CultureInfo.InvariantCulture);
					ks.rareChance = float.Parse(split[index++], CultureInfo.InvariantCulture);
					ks.forceTypeChance = float.Parse(split[index++], CultureInfo.InvariantCulture);
					ks.maxCrafts = int.Parse(split[index++]);
					if (ks.maxCrafts == -1)
					{
						ks.maxCrafts = int.MaxValue;
					}
					retVal.Add(ks);
				}
			}
			return retVal;
		}
		#endregion Package the entity
	}
}
