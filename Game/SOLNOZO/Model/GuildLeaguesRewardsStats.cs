/*
 * Holds per-member season rewards for the top three guild positions, keyed by guild size, plus a
 * static bonus curve for player scores. Load fills one dictionary per position from consecutive
 * table rows. GetRewardForMember looks up a reward and answers 0 for anything outside the table.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SOLNOZO.Model
{
    public class GuildLeaguesRewardsStats
    {
        //rewards[#bucket][#guildsize][#index]            
        private List<Dictionary<int, List<int>>> rewards = new List<Dictionary<int, List<int>>>();

        /// <summary>
        /// Zero below the bucket average. At or above it, the Smoothstep factor between the average
        /// and the maximum picks a value between the GameParams min and max season bonus, and any
        /// negative result is raised to 0.
        /// </summary>
        public static float GetBonusValue(int avarageScoreInBucket, int maxScoreInBucket, int playerScore) {
            float bonus = 0f;

            if (playerScore >= avarageScoreInBucket) {
                float tFactor = MathUtilities.Smoothstep(avarageScoreInBucket, maxScoreInBucket, playerScore);
                bonus = MathUtilities.Lerp(GameParams.MinSeasonBonus(), GameParams.MaxSeasonBonus(), tFactor);
            }

            if (bonus < 0) {
                bonus = 0.0f;
            }
            return bonus;
        }

        /// <summary>
        /// Only positions 0 to 2 are looked up, member is a 0-based index below guildSize, and
        /// missing sizes or short lists give 0.
        /// </summary>
        public int GetRewardForMember(int position, int guildSize, int member) {
            if (position > 2 || position < 0) {
                return 0;
            }

            if (guildSize <= member) {
                return 0;
            }

            if (rewards[position].ContainsKey(guildSize)) {
                if (rewards[position][guildSize].Count > member) {
                    return rewards[position][guildSize][member];
                }
            }

            return 0;
        }

        public static GuildLeaguesRewardsStats LoadFromResource(string path)
        {
            TextAsset asset = Resources.Load(path) as TextAsset;
            return Load(asset.text);

        }
        public static GuildLeaguesRewardsStats Load(string data)
        {
            string[] lines = data.Split(new char[]{'\n'});
            string[] values;

            GuildLeaguesRewardsStats newGuildLeaguesRewardsStats = new GuildLeaguesRewardsStats();
            newGuildLeaguesRewardsStats.rewards.Add(new Dictionary<int, List<int>>());
            newGuildLeaguesRewardsStats.rewards.Add(new Dictionary<int, List<int>>());
            newGuildLeaguesRewardsStats.rewards.Add(new Dictionary<int, List<int>>());

            // Row i is data line i + 1, so the header is skipped. Rows cycle through positions 0,
            // 1 and 2, and every three rows lower the guild size by one: rows 0 to 2 are size 60,
            // and row 3 is position 0 at size 59. A skipped line still advances i, so later rows
            // keep their place.
            for (int i = 0; i < lines.Length - 1; ++i)
            {
                string line = lines[((i + 1))];
                values = line.Split(new char[] { '\t' });

                if (values == null || values.Length <= 2)
                    continue;

                int bucketSize = 60 - (int)Mathf.Ceil(i / 3);
                newGuildLeaguesRewardsStats.rewards[(i % 3)].Add(bucketSize, new List<int>());
                // The first column is ignored; the rest are per-member rewards in order.
                for(int j = 1; j < values.Length; ++j)
                {
                    newGuildLeaguesRewardsStats.rewards[(i % 3)][bucketSize].Add(int.Parse(values[j]));
                }
            }

            return newGuildLeaguesRewardsStats;
        }
    }
}
