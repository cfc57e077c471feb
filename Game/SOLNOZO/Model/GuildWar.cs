/*
 * Represents one guild war from the viewpoint of a given guild and computes how many war points an
 * attack is worth. FromStringV01 parses a '|'-separated record that lists attacker values and then
 * receiver values. It maps them onto the guild and oponent fields according to which side the
 * requesting guild id is on, so Win, Lost and Draw answer from that guild's side. All point
 * methods funnel into CalculatePointsToWin, which combines tuning values from WorldStats' guild
 * war stats with the town hall bonus table kept here. Gem and crown rewards are likewise delegated
 * to those stats, with this war passed in.
 */
using System;
using System.Globalization;
using UnityEngine;
using SOLNOZO.Model;


namespace SOLNOZO.Model
{
	///LOGIC

	public class GuildWar
	{
		public int warId;
		public bool attacker;

		public int guildId;
		public string guildName;
		public int guildEmblem;

		public int oponentGuildId;
		public string oponentGuildName;

		public int guildScore;
		public int oponentGuildScore;

		public int guildGemReward;
		public int oponentGemReward;

		public int oponentGuildEmblem;
		public DateTime endTimeStamp;

        public float guildPlaceInBucketSize;
        public float oponentGuildPlaceInBucketSize;

		public int guildCompass;
		public int oponentGuildCompass;

        /// <summary>
        /// Indexed by town hall level 0 to 14; levels below 4 earn no bonus.
        /// </summary>
        private static readonly int[] BONUS_TH_POINTS = new int[] {0, 0, 0, 0, 5, 10, 30, 60, 90, 120, 150, 180, 210, 250, 300};

        public static int GetBonusTHPoints(int thLvl)
        {
            // A negative level would index outside the table and throw.
            if (thLvl < BONUS_TH_POINTS.Length)
                return BONUS_TH_POINTS[thLvl];

            // Levels past the table continue from its last entry, 300. Levels 15 and 16 add 50 per
            // level counted from 14, giving 350 and 400. From 17 on, the step is 100 per level
            // counted from 15, so 17 gives 500 and 18 gives 600.
            int nOfPredefinedBonuses = BONUS_TH_POINTS.Length;

            // Add 100 points for every new th lvl that is not predefined plus 50pts if after a new gw difficulty
            return BONUS_TH_POINTS[nOfPredefinedBonuses - 1] + (thLvl >= nOfPredefinedBonuses + 2 ? (thLvl - nOfPredefinedBonuses) * 100 : (thLvl - nOfPredefinedBonuses + 1) * 50);
        }

		public GuildWar ()
		{

		}

        public bool IsActive(long timeInMiliseconds)
        {
			// Works in milliseconds on DateTime's tick scale, so timeInMiliseconds has to be
			// measured the same way, as GetTotalMiliseconds does. The remaining time is truncated
			// to whole seconds before the test, so 999 ms left already counts as inactive.
			return (int)((endTimeStamp.Ticks / 10000L - timeInMiliseconds) / 1000) > 0;
        }

		public int GetGemReward()
		{
			// Fetched from the WorldStats singleton on every call, so the result follows whichever
			// stats are currently loaded.
			return WorldStats.GetInstance().GetGuildWarsStats().GetGemsToWin(this);
		}

		public int GetCrownsReward()
        {
            return WorldStats.GetInstance().GetGuildWarsStats().GetCrownsToWin(this);
        }

		public int GetCrownsLost()
        {
            return WorldStats.GetInstance().GetGuildWarsStats().GetCrownsToLose(this);
        }

		public string GetCooldown()
        {
            return "null";
        }

		public string GetProtection()
        {
            return "null";
        }

		public bool Win()
		{
			// Exactly one of Win, Lost and Draw is true. They compare scores that FromStringV01
			// has already oriented to this guild.
			return guildScore > oponentGuildScore;
		}

		public bool Lost()
		{
			return guildScore < oponentGuildScore;
		}

		public bool Draw()
		{
			return guildScore == oponentGuildScore;
		}

        public static int GetMaxPointsToWin(int thLvl, int enemyThLvl, bool guildAttack, int difficultyLevel, WarData attackerWarData = null)
        {
            // The maximum is the three-star result computed with gid 0. Without WarData, the
            // compass multiplier stays at its default of 1.
            if (attackerWarData != null)
            {
                // If attacker object is passed, then COMPASS modifier is taken into calculation
                return CalculatePointsToWin(0, thLvl, enemyThLvl, 3, guildAttack, difficultyLevel, attackerWarData.GetWarScoreMultiplier());
            }

            return CalculatePointsToWin(0, thLvl, enemyThLvl, 3, guildAttack, difficultyLevel);
        }

        public static int GetPointsToWin(BattleContext battle, int stars, WarData attackerWarData)
        {
            // A null attackerWarData falls back to a multiplier of 1. Town hall levels are read
            // through level.Get() on each side.
            return CalculatePointsToWin(battle.Attacker.gid, battle.Attacker.townHall.level.Get(), battle.Defender.townHall.level.Get(), stars, battle.isGuildWarBattle, battle.guildBattleDifficulty, attackerWarData != null ? attackerWarData.GetWarScoreMultiplier() : 1.0f);
        }

		public static int GetPointsToWin(int gid, int thLvl, int enemyThLvl, int stars, bool guildAttack, int difficultyLevel, WarData attackerWarData)
		{
            // Unlike the BattleContext overload, this one dereferences attackerWarData without a
            // null check, so it must not be null.
            return CalculatePointsToWin(gid, thLvl, enemyThLvl, stars, guildAttack, difficultyLevel, attackerWarData.GetWarScoreMultiplier());
		}

        public static int CalculatePointsToWin(int gid, int thLvl, int enemyThLvl, int stars, bool guildAttack, int difficultyLevel, float compassCapBonus = 1.0f)
        {
            SOLNOZO.Model.GuildWarsStats guildWarsStats = WorldStats.GetInstance().GetGuildWarsStats();
            // The steps are: enemyThLvl raised to GetPower(); times 1 minus GetHandicap multiplied
            // by how far thLvl exceeds enemyThLvl beyond GetHandicapRange (never below 0); times
            // the scale and difficulty modifiers; plus GetBonusTHPoints only for guild attacks;
            // times the star modifier; then rounded up and floored at 0. For example, with power
            // 2, handicap 0.1, range 1 and every other modifier 1, an enemy at level 10 and an own
            // level of 12 give 100 x 0.9 = 90.
            int warCalcResult = Mathf.Max(0, Mathf.CeilToInt((Mathf.Pow(enemyThLvl, guildWarsStats.GetPower()) * (1 - (guildWarsStats.GetHandicap(guildAttack) * Mathf.Max(0, thLvl - enemyThLvl - guildWarsStats.GetHandicapRange()))) * guildWarsStats.GetScaleModifier(guildAttack) * guildWarsStats.GetDifficultyModifier(difficultyLevel) + (!guildAttack ? 0 : GetBonusTHPoints(thLvl))) * guildWarsStats.GetStarModifier(stars)));
            // The compass multiplier applies only when guildAttack is false, and the product is
            // truncated, so 90 x 1.15 gives 103.
            return (int) ((!guildAttack ? compassCapBonus : 1.0f) * warCalcResult);
        }

		public static int GetPointsToLose(int gid, int thLvl)
		{
            return 0;
		}

		public static GuildWar FromStringV01(string data, int gid)
		{
			GuildWar guildWar = new GuildWar ();

			char sep = '|';
			int partIndex = 0;

			string[] split = data.Split (sep);

			int warId = 0;
			int attackerId = 0;
			int reciverId = 0;

			int attackerEmblem = 0;
			int reciverEmblem = 0;

			string attackerName;
			string reciverName;

			int attackerScore = 0;
			int reciverScore = 0;

			int attackerReward = 0;
			int reciverReward = 0;

			float attackerPointsVsAll = 0;
			float reciverPointsVsAll = 0;

			int attackerCompass = 0;
			int reciverCompass = 0;

		    DateTime timeStamp = new DateTime(1970, 1, 1);
			// Field order is: war id, attacker id, receiver id, attacker name, receiver name, then
			// attacker/receiver pairs for score, reward, points-vs-all, emblem and compass, then
			// the end time. TryParse leaves 0 for an unparsable number instead of throwing, and
			// float.TryParse uses the invariant culture. Fewer than 16 fields still throws
			// IndexOutOfRangeException.
			int.TryParse (split [partIndex++], out warId);

			int.TryParse (split [partIndex++], out attackerId);
			int.TryParse (split [partIndex++], out reciverId);

			attackerName = split [partIndex++];
			reciverName = split [partIndex++];

			int.TryParse (split [partIndex++], out attackerScore);
			int.TryParse (split [partIndex++], out reciverScore);

			int.TryParse (split [partIndex++], out attackerReward);
			int.TryParse (split [partIndex++], out reciverReward);

			float.TryParse (split [partIndex++], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out attackerPointsVsAll);
			float.TryParse (split [partIndex++], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out reciverPointsVsAll);

			int.TryParse (split [partIndex++], out attackerEmblem);
			int.TryParse (split [partIndex++], out reciverEmblem);
			int.TryParse (split [partIndex++], out attackerCompass);
			int.TryParse (split [partIndex++], out reciverCompass);
			
			// An empty end-time field keeps the default timestamp set above. The index advances
			// either way, so any later field stays aligned.
			if (split[partIndex].Length > 0)
				timeStamp = WorldStats.ParseDateTime (split [partIndex++]);
			else
				partIndex++;

			// Any gid other than the attacker's, including one that matches neither side, is
			// treated as the receiver.
			if (gid == attackerId)
			{
				guildWar.guildId = attackerId;
				guildWar.guildName = attackerName;
				guildWar.warId = warId;
				guildWar.oponentGuildId = reciverId;
				guildWar.oponentGuildName = reciverName;
				guildWar.guildScore = attackerScore;
				guildWar.oponentGuildScore = reciverScore;
				guildWar.guildGemReward = attackerReward;
				guildWar.oponentGemReward = reciverReward;
				// The points-vs-all values arrive as percentages and are stored as fractions, so
				// 75 becomes 0.75.
				guildWar.guildPlaceInBucketSize = attackerPointsVsAll / 100;
				guildWar.oponentGuildPlaceInBucketSize = reciverPointsVsAll / 100;
				guildWar.guildEmblem = attackerEmblem;
				guildWar.oponentGuildEmblem = reciverEmblem;
				guildWar.guildCompass = attackerCompass;
				guildWar.oponentGuildCompass = reciverCompass;
				guildWar.endTimeStamp = timeStamp;
				guildWar.attacker = true;
			}else
			{
				guildWar.guildId = reciverId;
				guildWar.guildName = reciverName;
				guildWar.warId = warId;
				guildWar.oponentGuildId = attackerId;
				guildWar.oponentGuildName = attackerName;
				guildWar.guildScore = reciverScore;
				guildWar.oponentGuildScore = attackerScore;
				guildWar.guildGemReward = reciverReward;
				guildWar.oponentGemReward = attackerReward;
				guildWar.guildPlaceInBucketSize = reciverPointsVsAll / 100;
				guildWar.oponentGuildPlaceInBucketSize = attackerPointsVsAll / 100;
				guildWar.guildEmblem = reciverEmblem;
				guildWar.oponentGuildEmblem = attackerEmblem;
				guildWar.guildCompass = reciverCompass;
				guildWar.oponentGuildCompass = attackerCompass;
				guildWar.endTimeStamp = timeStamp;
				guildWar.attacker = false;
			}

			return guildWar;
		}

	}
}
