/*
 * Reads honor bonus rows from tab-separated text and groups them into one inner list per ID. The
 * outer list is indexed by ID minus one, and each inner list holds that ID's rows in file order,
 * one row per level. LoadFromResource fetches a TextAsset from Resources and passes its text to
 * Load. Load does all the parsing.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SOLNOZO.Model
{
public class HonorBonusStats
{
	public const int GOLD_BONUS = 0;
	public const int BEER_BONUS = 1;
	public const int DEFENSE_CAPACITY_BONUS = 2;

	int ID;

	int level;
	
	float bonusValue;

	public HonorBonusStats() {}

	public int GetLevel()
	{
		return level;
	}

	public float GetBonusValue()
	{
		return bonusValue;
	}

	/// <summary>
	/// Scales the stored fraction, so a bonus value of 0.15 gives 15.
	/// </summary>
	public float GetBonusValueInPercents()
	{
		return bonusValue * 100;
	}

	public static List<List<HonorBonusStats>> LoadFromResource(string path)
	{
		TextAsset stats = (Resources.Load (path)) as TextAsset;
		return Load(stats.text);
	}

	public static List<List<HonorBonusStats>> Load(string data)
	{
		List<List<HonorBonusStats>> listOfStats = new List<List<HonorBonusStats>>();
		string[] lines = data.Split('\n');
		// Starts at 1 so the first line, the header, is never parsed.
		for(int lineIndex = 1; lineIndex < lines.Length; lineIndex++)
		{
			string line = lines[lineIndex];
			string[] values = line.Split('\t');
			// Rows with four or fewer tab fields are skipped. Column 0 is ignored, and columns 1
			// to 3 hold ID, level and bonus value.
			if(values == null || values.Length <= 3) continue;
			
			var stats = new HonorBonusStats();
			int index = 1;
			stats.ID = int.Parse(values[index++]);
			stats.level = int.Parse(values[index++]);
			stats.bonusValue = float.Parse(values[index++], System.Globalization.CultureInfo.InvariantCulture);

			
			// Adds an inner list when the count has not yet reached the ID. For a first row with ID
			// 1, the count goes from 0 to 1 and the row lands at index 0.
			if(listOfStats.Count < stats.ID)
			{
				listOfStats.Add(new List<HonorBonusStats>());
			}
			
			listOfStats[stats.ID-1].Add(stats);
		}
		
		return listOfStats;
	}

}
}
