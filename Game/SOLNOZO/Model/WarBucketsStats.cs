/*
 * Loads reward brackets from a tab-separated table, one WarBucketsStats per row, and works out the
 * reward for a rank within a bucket of a given size. Places 1 to 3 take fixed season rewards. From
 * rank 4 on, two RewardGroup ranges follow, each covering a share of the bucket size rounded up.
 * Load gives the second group the first group's share as its offset, so its range begins right
 * after the first.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace SOLNOZO.Model
{
    public class WarBucketsStats
    {
        /// <summary>
        /// Holds one inclusive rank range whose start and length scale with the bucket size, and
        /// the reward paid inside it.
        /// </summary>
        public class RewardGroup
        {
            private float m_percentShift;
            public float PercentAwarded { get; private set; }
            public int Reward { get; private set; }

            public RewardGroup(int reward, float percentShift, float percentAwarded)
            {
                Reward = reward;
                m_percentShift = percentShift;
                PercentAwarded = percentAwarded;
            }

            public int GetTopRank(int bucketSize)
            {
                // The 4 keeps ranks 1 to 3 for the season rewards.
                return 4 + Mathf.CeilToInt(m_percentShift * bucketSize);
            }
            public int GetBottomRank(int bucketSize)
            {
                // Example with bucket size 20: shift 0 and share 0.25 span ranks 4 to 4 + 5 - 1 =
                // 8, while shift 0.25 and share 0.5 span 4 + 5 = 9 to 9 + 10 - 1 = 18.
                return GetTopRank(bucketSize) + Mathf.CeilToInt(PercentAwarded * bucketSize) - 1;
            }

            public int CheckGuildReward(int rank, int bucketSize)
            {
                // Both ends are inclusive, and any rank outside the range earns 0.
                if (rank <= GetBottomRank(bucketSize) && rank >= GetTopRank(bucketSize))
                {
                    return Reward;
                }
                return 0;
            }
        }

        public const int PLACES_AWARDED = 3;
        public const float LAST_BUCKET_PUSH_MULTIPLIER = 1.2f;

        private int minCrownVal;
        private int maxCrownVal;
        private int minReward;
        private int maxReward;

        /// <summary>
        /// Rewards for places 1 to PLACES_AWARDED, stored at index place minus 1.
        /// </summary>
        private int[] seasonReward = new int[PLACES_AWARDED];

        public RewardGroup TopRewardGroup { get; private set; }
        public RewardGroup NextRewardGroup { get; private set; }

        public int GetMinCrownVal() { return minCrownVal; }
        public int GetMaxCrownVal() { return maxCrownVal; }
        public int GetMinReward() { return minReward; }
        public int GetMaxReward() { return maxReward; }
        /// <summary>
        /// Places 1 to 3 read the array and higher places give 0, while place 0 or below indexes
        /// out of range and throws.
        /// </summary>
        public int GetTop3SeasonReward(int place)
        {
            if (place <= seasonReward.Length)
            {
                return seasonReward[place - 1];
            }
            return 0;
        }
        /// <summary>
        /// Needs TopRewardGroup and NextRewardGroup, which only Load sets. If the top share rounds
        /// to 0 ranks, its bottom rank is 3, so place 4 falls through to the next group, which pays
        /// 0 beyond its own range.
        /// </summary>
        public int GetSeasonReward(int place, int bucketSize)
        {
            if (place <= seasonReward.Length)
            {
                return seasonReward[place - 1];
            }
            if (place <= TopRewardGroup.GetBottomRank(bucketSize))
            {
                return TopRewardGroup.Reward;
            }
            return NextRewardGroup.CheckGuildReward(place, bucketSize);
        }

        public static List<WarBucketsStats> LoadFromResource(string path)
        {
            // A missing or non-text asset gives null, and data.text then throws
            // NullReferenceException.
            TextAsset data = Resources.Load(path) as TextAsset;
            return Load(data.text);
        }
        public static List<WarBucketsStats> Load(string data)
        {
            List<WarBucketsStats> currentChallengeCrowns = new List<WarBucketsStats>();

            string[] lines = data.Split('\n');

            // Starts at 1 to skip the header row.
            for (int i = 1; i < lines.Length; ++i)
            {
                string line = lines[i];
                string[] values = line.Split('\t');
                if (values != null && values.Length > 3)
                {
                    WarBucketsStats stats = new WarBucketsStats();
                    // Columns are read from 0: min and max crowns, min and max reward, three
                    // season rewards, then the share and reward of the top group and then of the
                    // next group, eleven in all.
                    int index = 0;

                    stats.minCrownVal = int.Parse(values[index++]);
                    stats.maxCrownVal = int.Parse(values[index++]);
                    stats.minReward = int.Parse(values[index++]);
                    stats.maxReward = int.Parse(values[index++]);
                    for (int j = 0; j < stats.seasonReward.Length; j++)
                    {
                        stats.seasonReward[j] = int.Parse(values[index++]);
                    }
                    float topAwarded = float.Parse(values[index++], CultureInfo.InvariantCulture);
                    int topReward = int.Parse(values[index++]);
                    float nextAwarded = float.Parse(values[index++], CultureInfo.InvariantCulture);
                    int nextReward = int.Parse(values[index++]);
                    // The top group has no shift, and the next group is shifted by the top share
                    // so the two ranges follow one another.
                    stats.TopRewardGroup = new RewardGroup(topReward, 0, topAwarded);
                    stats.NextRewardGroup = new RewardGroup(nextReward, topAwarded, nextAwarded);

                    currentChallengeCrowns.Add(stats);
                }
            }

            return currentChallengeCrowns;
        }
    } // WarBucketsStats
}
