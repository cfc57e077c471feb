/*
 * Describes each guild league: its weight among leagues, war prize range, names, and the reward
 * paid for each final place. Places 1 to 3 have fixed rewards and the next places take theirs from
 * a bonus list. Every later place falls into one of otherRewardDivisions buckets that step down
 * from otherMaxReward by rewardBucketDifference. Load parses one league per table row and computes
 * that step once per league, after the fields it needs are set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace SOLNOZO.Model
{
    public class GuildLeagueStats
    {
        private int type;
        private float weight;
        private int minWarPrize;
        private int maxWarPrize;
        private int firtstPlaceReward;
        private int secondPlaceReward;
        private int thirdPlaceReward;
        private List<int> listOfFirstRewards;
        private int otherMaxReward;
        private int otherMinReward;
        private int otherRewardDivisions;
        private int rewardBucketDifference;
        private string name;
        private string fullName;
        private List<string> listOfSubNames;

        public int GetLeagueType()
        {
            return this.type;
        }

        public float GetWeight()
        {
            return this.weight;
        }

        /// <summary>
        /// This league's share of the given weight total; 0 when the total is 0.
        /// </summary>
        public float GetPercentageOfGuilds(float weightSum)
        {
            if(weightSum != 0) {
                return weight / weightSum;
            }
            return 0.0f;
        }

        public int GetBonusPlacesCount()
        {
            return listOfFirstRewards == null ? 0 : listOfFirstRewards.Count;
        }

        public int GetMinWarPrize()
        {
            return minWarPrize;
        }

        public int GetMaxWarPrize()
        {
            return maxWarPrize;
        }

        public string GetName()
        {
            return this.name;
        }

        public string GetFullName()
        {
            return this.fullName;
        }
        /// <summary>
        /// Negative indices give a placeholder key. Otherwise the names cycle, and from the second
        /// pass on a number is appended: with three names, index 2 gives the third name, index 4
        /// the second name plus " 1", and index 7 the second name plus " 2". index / Count is
        /// integer division, so the Ceil does not change it.
        /// </summary>
        public string GetSubName(int index) {
            if (index < 0) {
                return "{special_bucket_name}";
            }
            return listOfSubNames[index % listOfSubNames.Count] + (index < listOfSubNames.Count ? "" : " " + ((int) Mathf.Ceil(index / listOfSubNames.Count)));
        }

        public List<string> GetSubNames() {
            return listOfSubNames;
        }

        /// <summary>
        /// Places are 1-based. Place 4 reads listOfFirstRewards[0]; with two bonus places, place 6
        /// is the first to use the bucket formula.
        /// </summary>
        public int GetReward(int place, int totalGuilds) {
            if (place == 1) {
                return firtstPlaceReward;
            }
            if (place == 2) {
                return secondPlaceReward;
            }
            if (place == 3) {
                return thirdPlaceReward;
            }
            if (place - 4 < GetBonusPlacesCount()) {
                return listOfFirstRewards[(place - 4)];
            }

            return otherMaxReward - rewardBucketDifference * GetRewardBucket(place, totalGuilds);
        }

        /// <summary>
        /// Linear share of the place among the guilds left after the first three and the bonus
        /// places, times the number of divisions, capped at the last bucket. Example: with two
        /// bonus places, 26 guilds and 5 divisions the denominator is 20; place 16 gives floor(10 /
        /// 20 × 5) = 2, and place 26 gives 5, capped to 4.
        /// </summary>
        public int GetRewardBucket(int place, int totalGuilds) {
            int skippedPlaces = GetBonusPlacesCount();
            return Mathf.Min(Mathf.FloorToInt((place - 4 - skippedPlaces) / Math.Max(1, (float)totalGuilds - 4 - skippedPlaces) * otherRewardDivisions), otherRewardDivisions - 1);
        }

        /// <summary>
        /// Integer step that takes the last bucket close to otherMinReward: max 1000, min 200 and 5
        /// divisions give a step of 200, and bucket 4 pays 200. With one division the step is the
        /// whole range, but the bucket is then always 0.
        /// </summary>
        public int CalculateRewardBucketDifference() {
            return (otherMaxReward - otherMinReward) / Mathf.Max(1, otherRewardDivisions - 1);
        }

        public static List<GuildLeagueStats> LoadFromResource(string path)
        {
            TextAsset asset = Resources.Load(path) as TextAsset;
            return Load(asset.text);

        }

        public static List<GuildLeagueStats> Load(string data)
        {
            List<GuildLeagueStats> list = new List<GuildLeagueStats>();

            string[] lines = data.Split(new char[] { '\n' });

            for (int i = 1; i < lines.Length; ++i)
            {
                string line = lines[i];
                string[] values = line.Split(new char[] { '\t' });

                if (values == null || values.Length <= 5)
                    continue;

                GuildLeagueStats temp = new GuildLeagueStats();

                int lineIndex = 0;

                temp.type = int.Parse(values[lineIndex++]);
                temp.minWarPrize = int.Parse(values[lineIndex++]);
                temp.maxWarPrize = int.Parse(values[lineIndex++]);
                temp.firtstPlaceReward = int.Parse(values[lineIndex++]);
                temp.secondPlaceReward = int.Parse(values[lineIndex++]);
                temp.thirdPlaceReward = int.Parse(values[lineIndex++]);
                temp.listOfFirstRewards = new List<int>();
                // Comma-separated bonus rewards; empty items are dropped, so an empty cell gives
                // no bonus places.
                string[] otherRewards = values[lineIndex++].Split(new char[] { ',' });
                for(int j = 0; j < otherRewards.Length; j++) {
                    if(!string.IsNullOrEmpty(otherRewards[j])) {
                        temp.listOfFirstRewards.Add(int.Parse(otherRewards[j].Trim()));
                    }
                }
                temp.otherMaxReward = int.Parse(values[lineIndex++]);
                temp.otherMinReward = int.Parse(values[lineIndex++]);
                temp.weight = float.Parse(values[lineIndex++], CultureInfo.InvariantCulture);
                temp.name = values[lineIndex++];
                temp.otherRewardDivisions = int.Parse(values[lineIndex++]);
                temp.fullName = values[lineIndex++];
                // Sub names are kept untrimmed and empty items stay; Split always yields at least
                // one entry, which the modulo in GetSubName needs.
                string[] subNames = values[lineIndex++].Split(new char[] { ',' });
                temp.listOfSubNames = new List<string>();
                for (int k = 0; k < subNames.Length; k++) {
                    temp.listOfSubNames.Add(subNames[k]);
                } 
                    
                // Must run after otherMaxReward, otherMinReward and otherRewardDivisions are set.
                temp.rewardBucketDifference = temp.CalculateRewardBucketDifference();
                list.Add(temp);
            }

            return list;
        }
    
    }
}
