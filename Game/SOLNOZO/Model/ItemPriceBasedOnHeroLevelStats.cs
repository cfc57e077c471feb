using UnityEngine;
using System.Collections.Generic;
using DalviVan.SecureTypes;

namespace SOLNOZO.Model
{
	/// <summary>
	/// Item price based on hero level stats, [LEVEL -> priceInGems, priceInNectar].
	/// </summary>
	public class ItemPriceBasedOnHeroLevelStats
	{
		/// <summary>
		/// The price based on the hero level.
		/// </summary>
		private SecureInt priceInGems;

		private SecureInt priceInNectar;

		#region Entity packaging

		public ItemPriceBasedOnHeroLevelStats()
		{

		}

		/// <summary>
		/// Gets the price in gems.
		/// </summary>
		/// <returns>The price in gem.</returns>
		public int GetPriceInGems(global::EventData discountEvent, bool featured)
		{
			float factor = featured ? 1 : 2f;
			if (discountEvent == null || discountEvent.type != global::EventData.Type.Discount_Craft_Item)
			{
				return Mathf.RoundToInt(priceInGems * factor);
			} 
			else
			{
				return Mathf.RoundToInt(priceInGems * (1 - discountEvent.lootMultiplier) * factor);
			}
		}

		public int GetPriceInNectar()
		{
			return priceInNectar;
		}

		/// <summary>
		/// Loads the item price based on hero level stats from a text file.
		/// </summary>
		/// <returns>The item prices.</returns>
		/// <param name="path">The resource path to the text file.</param>
		public static List<ItemPriceBasedOnHeroLevelStats> LoadFromResource(string path)
		{
			TextAsset res = Resources.Load(path) as TextAsset;
			return ItemPriceBasedOnHeroLevelStats.Load(res.text);
		}

		/// <summary>
		/// Loads the item price based on hero level stats from a text file.
		/// </summary>
		/// <returns>The item prices.</returns>
		/// <param name="data">The file content.</param>
		public static List<ItemPriceBasedOnHeroLevelStats> Load(string data)
		{
			List<ItemPriceBasedOnHeroLevelStats> retVal = new List<ItemPriceBasedOnHeroLevelStats>();

			//separate lines from the whole file
			string[] Lines = data.Split('\n');

			//take each line and setup the stats
			for (int i = 1; i < Lines.Length; i++)
			{
				string line = Lines[i];
				string[] split = line.Split('\t');
				if (split != null && split.Length > 1)
				{
					ItemPriceBasedOnHeroLevelStats ks = new ItemPriceBasedOnHeroLevelStats();
					int index = 1;
					ks.priceInGems = int.Parse(split[index++]);
					ks.priceInNectar = int.Parse(split[index++]);
					retVal.Add(ks);
				}
			}
			return retVal;
		}
		#endregion Entity packaging
	}
}
