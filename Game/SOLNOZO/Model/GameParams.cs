using UnityEngine;
using System.Globalization;

using DalviVan.SecureTypes;

namespace SOLNOZO.Model {
	/// <summary>
	/// Due to difficult way to retrieve game param in other way then from server 
	/// (objects should be destructed to fill caches), I'll use static class heres 
	/// since it's easier. If the class should be exteded, the father design should
	/// be in progress.
	/// </summary>
	public static class GameParams {

		private static SecureFloat minWarBonus = 0F;
		private static SecureFloat maxWarBonus = 0F;
		private static SecureFloat minSeasonBonus = 0F;
		private static SecureFloat maxSeasonBonus = 0F;
		private static SecureInt maxLevelDiffForEvenFight = 1;
		private static SecureInt minGoldWorthyLevel = 13;

		public static float MinWarBonus () {
			return (float)minWarBonus;
		}

		public static float MaxWarBonus () {
			return (float)maxWarBonus;
		}

		public static float MinSeasonBonus () {
			return (float)minSeasonBonus;
		}

		public static float MaxSeasonBonus () {
			return (float)maxSeasonBonus;
		}

		public static int MaxLevelDifferenceForEvenFight () {
			return (int) maxLevelDiffForEvenFight;
		}

		public static int MinGoldWorthyLevel () {
			return (int) minGoldWorthyLevel;
		}

		public static void FromString(string gameParams) {
			char ITEM_SEPARATOR = '^';
			string[] items = gameParams.Split(ITEM_SEPARATOR);

			int it = 0;
			minWarBonus = float.Parse(items[it++], CultureInfo.InvariantCulture);
			maxWarBonus = float.Parse(items[it++], CultureInfo.InvariantCulture);
			minSeasonBonus = float.Parse(items[it++], CultureInfo.InvariantCulture);
			maxSeasonBonus = float.Parse(items[it++], CultureInfo.InvariantCulture);
			maxLevelDiffForEvenFight = WorldStats.ParseInt(items[it++]);
			minGoldWorthyLevel = WorldStats.ParseInt(items[it++]);
		}
	}
}
