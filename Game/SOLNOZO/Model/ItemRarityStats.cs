using SOLNOZO.Helpers;
using UnityEngine;
using System.Collections.Generic;
using DalviVan.SecureTypes;

namespace SOLNOZO.Model
{
	/// <summary>
	/// Item rarity stats, [RARITY -> Multiplier, ChanceOfGeneration]
	/// </summary>
	public class ItemRarityStats
	{
		/// <summary>
		/// How much the Item's sell value is multiplied.
		/// </summary>
		private SecureFloat sellMultipiler;

		/// <summary>
		/// The generation probablility.
		/// </summary>
		private SecureFloat generationProbablility;

		public ItemRarityStats()
		{

		}

		/// <summary>
		/// Gets the sell multipiler.
		/// </summary>
		/// <returns>The sell multipiler.</returns>
		public float GetSellMultipiler()
		{
			return sellMultipiler;
		}

		/// <summary>
		/// Gets the generation probablility.
		/// </summary>
		/// <returns>The generation probablility.</returns>
		public float GetGenerationProbablility()
		{
			return generationProbablility;
		}

		#region Package the entity


		/// <summary>
		/// Loads the item rarity stats from a text file.
		/// </summary>
		/// <returns>The rarity item stats.</returns>
		/// <param name="path">The resource path to the text file.</param>
		public static List<ItemRarityStats> LoadFromResource(string path)
		{
			TextAsset res = Resources.Load(path) as TextAsset;
			return ItemRarityStats.Load(res.text);
		}

		/// <summary>
		/// Loads the item rarity stats from a text file.
		/// </summary>
		/// <returns>A list containing the item rarity stats.</returns>
		/// <param name="data">Text file's content.</param>
		public static List<ItemRarityStats> Load(string data)
		{
			List<ItemRarityStats> retVal = new List<ItemRarityStats>();

			//separate lines from the whole file
			string[] Lines = data.Split('\n');

			//take each line and setup the stats
			for (int i = 1; i < Lines.Length; i++)
			{
				string line = Lines[i];
				string[] split = line.Split('\t');
				if (split != null && split.Length > 1)
				{
					ItemRarityStats ks = new ItemRarityStats();
					int index = 1;
					ks.sellMultipiler = float.Parse(split[index++], System.Globalization.CultureInfo.InvariantCulture);
					ks.generationProbablility = float.Parse(split[index++], System.Globalization.CultureInfo.InvariantCulture);
					retVal.Add(ks);
				}
			}
			return retVal;
		}
		#endregion Package the entity
	}
}
