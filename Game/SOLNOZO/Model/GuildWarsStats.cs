/*
 * Holds the tuning numbers for guild wars: crowns won or lost, which scale with the guild's place
 * in its bucket, plus difficulty multipliers, handicaps, attack scale factors and star modifiers.
 * Field initializers supply defaults. LoadFromResource then overwrites them from two tab-separated
 * text assets, a general sheet and a difficulty sheet, by calling Load once for each on the same
 * instance. The getters return stored fields directly, except that the crown getters interpolate
 * and GetStarModifier checks its range.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Globalization;
using DalviVan.SecureTypes;


namespace SOLNOZO.Model
{
	public class GuildWarsStats
	{
		private const int MINCROWNS = 15;
		private const int MAXCROWNS = 30;
		/// <summary>
		/// Used as a file-type selector for Load and as the index into the path array given to
		/// LoadFromResource.
		/// </summary>
		public static int GENERAL_STATS = 0;
		public static int DIFFICULTY_STATS = 1;
		
		private List<int> crownsToWin = new List<int>();
		private List<int> crownsToLose = new List<int>();
		
		/* General Stat */
		float power = 2;
		float scalePvP = 0.25f;
		float scaleGF = 5.0f;
		/// <summary>
		/// These arrays are indexed by difficulty level 0 to 2. Rows 1 to 3 of the difficulty sheet
		/// overwrite entries 0 to 2.
		/// </summary>
		SecureFloat[] difficultyModifier = {1f, 1.3f, 1.6f};
		SecureFloat[] difficultyTowerDamageMod = {1f, 1.1f, 1.2f};
		SecureFloat[] difficultyTroopDamageMod = {1f, 0.9f, 0.8f};
		
		float handicap = 0.15f;
		float guildFightHandicap = 0.05f;
		int handicapRange = 1;
		
		/// <summary>
		/// Indexed by star count 0 to 3. The general sheet's parameter row overwrites all four
		/// entries.
		/// </summary>
		SecureFloat[] starModifiers = {0f, 0.2f, 0.5f, 1f};
		
		
		public GuildWarsStats()
		{
		}

		public int GetCrownsToWin(GuildWar war)
		{
			// Lerps from 30 down to 15 by guildPlaceInBucketSize, and Mathf.Lerp clamps t to 0..1.
			// For example, 0.2 gives 30 + (15 - 30) * 0.2 = 27.
			return Mathf.RoundToInt(Mathf.Lerp(MAXCROWNS, MINCROWNS, war.guildPlaceInBucketSize));
		}

		public int GetCrownsToLose(GuildWar war)
		{
			// Goes in the opposite direction from GetCrownsToWin, so 0.2 gives 15 + 15 * 0.2 = 18.
			// The same place therefore wins fewer crowns as it loses more.
			return Mathf.RoundToInt(Mathf.Lerp(MINCROWNS, MAXCROWNS, war.guildPlaceInBucketSize));
		}

		public int GetGemsToWin(GuildWar war)
		{
			return war.guildGemReward;
		}

		public float GetPower()
		{
			return power;
		}
		
		/// <summary>
		/// There is no range check, so a level outside 0..2 throws IndexOutOfRangeException. The
		/// tower and troop getters below behave the same way.
		/// </summary>
		public float GetDifficultyModifier(int difficultyLevel)
		{
			return difficultyModifier[difficultyLevel];
		}
		
		public float GetDifficultyTowerDamageMod(int difficultyLevel)
		{
			return difficultyTowerDamageMod[difficultyLevel];
		}
		
		public float GetDifficultyTroopDamageMod(int difficultyLevel)
		{
			return difficultyTroopDamageMod[difficultyLevel];
		}
		
		public float GetHandicap(bool isGuildFight)
		{
			return isGuildFight ? guildFightHandicap : handicap;
		}
		
		public int GetHandicapRange()
		{
			return handicapRange;
		}

		public float GetScaleModifier(bool guildAttack)
		{
			return guildAttack ? scaleGF : scalePvP;
		}
		
		public float GetStarModifier(int stars)
		{
			// A star count outside 0..3 returns 0 instead of indexing the array.
			if(stars < 0 || stars > 3) return 0;
			return starModifiers[stars];
		}
		
		/* Load from source*/
		public static GuildWarsStats LoadFromResource(string[] path)
		{
			GuildWarsStats gw = new GuildWarsStats();

			// path[0] must be the general sheet and path[1] the difficulty sheet. Both are loaded
			// in that order into the same instance.
			TextAsset dat = Resources.Load(path[GENERAL_STATS]) as TextAsset;
			Load (gw, dat.text, GENERAL_STATS);
			dat = Resources.Load(path[DIFFICULTY_STATS]) as TextAsset;
			Load (gw, dat.text, DIFFICULTY_STATS);

			return gw;
		}
				
		public static GuildWarsStats Load(GuildWarsStats gw, string data, int fileType)
		{
			// Lines are split on '\n' only, so a trailing '\r' can remain. The int and float
			// parsers accept trailing whitespace, which covers it.
			string[] lines = data.Split(new char[]{'\n'});
		
			for(int i = 0 ; i < lines.Length ; i++)
			{
				string line = lines[i];
				string[] values = line.Split(new char[]{'\t'});
				if(fileType == GENERAL_STATS)
				{
					// In the general sheet, rows 0 and 1 are lists of crown numbers, and empty
					// cells are skipped. Later rows with more than 8 cells are parameter rows, and
					// each one overwrites the previous, so the last one wins.
					if(i < 2)
					{
						for(int j = 0 ; values != null && j < values.Length ; j++)
						{
							if(values[j].Length == 0) continue;
							
							if(i == 0)
							{
								gw.crownsToWin.Add(int.Parse(values[j]));
							}
							else if(i == 1)
							{
								gw.crownsToLose.Add(int.Parse(values[j]));
							}
						}
					}
					else if(values.Length > 8)
					{
						// Column order: power, guild-fight scale, PvP scale, handicap, guild-fight
						// handicap, handicap range, then the star modifiers for 0 to 3 stars.
						int pos = 0;
						gw.power = float.Parse(values[pos++], CultureInfo.InvariantCulture);
						gw.scaleGF = float.Parse(values[pos++], CultureInfo.InvariantCulture);
						gw.scalePvP = float.Parse(values[pos++], CultureInfo.InvariantCulture);
						gw.handicap = float.Parse(values[pos++], CultureInfo.InvariantCulture);
						gw.guildFightHandicap = float.Parse(values[pos++], CultureInfo.InvariantCulture);
						gw.handicapRange = int.Parse(values[pos++]);
						
						gw.starModifiers[0] = float.Parse(values[pos++], CultureInfo.InvariantCulture);
						gw.starModifiers[1] = float.Parse(values[pos++], CultureInfo.InvariantCulture);
						gw.starModifiers[2] = float.Parse(values[pos++], CultureInfo.InvariantCulture);
						gw.starModifiers[3] = float.Parse(values[pos++], CultureInfo.InvariantCulture);

					}
				}
				else if(fileType == DIFFICULTY_STATS && i > 0 && values.Length > 3)
				{
					// In the difficulty sheet, row 0 is a header and column 0 is skipped. Row i
					// fills difficulty index i - 1 with the overall, tower damage and troop damage
					// modifiers from columns 1 to 3.
					int pos = 1;
					gw.difficultyModifier[i-1] = float.Parse(values[pos++], CultureInfo.InvariantCulture);
					gw.difficultyTowerDamageMod[i-1] = float.Parse(values[pos++], CultureInfo.InvariantCulture);
					gw.difficultyTroopDamageMod[i-1] = float.Parse(values[pos++], CultureInfo.InvariantCulture);
					
				}
			}

			return gw;
		}
	}
}
