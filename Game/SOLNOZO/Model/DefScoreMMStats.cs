/*
 * Holds a matchmaking table that turns defensive score buckets into crown gains and losses. Load
 * reads bucket upper bounds from the header into a static list shared by all instances, then
 * builds one DefScoreMMStats from each later row. GetBucketID maps a score onto those shared
 * bounds, and the instance methods use the bucket id to offset a row's crowns from its perfect-fit
 * bucket. Load must run before GetBucketID, and each Load replaces the shared bounds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SOLNOZO.Model {
    public class DefScoreMMStats {
        public const int STARTING_OFFSET = 5;

        public static readonly int[] MINIMUM_CROWN_PER_TH = new int[]
        {
             0,
             0,
             51,
             51,
             51,
             151, 
             151,
             151,
             451,
             451,
             751,
             751,
        };

        private int maxCrown;    //maxCrowns needed to win if yours bucket is bigger     
        private int[] crownsWon;    //crowns needed to win if yours bucket is bigger      
        private int perfectFitBucketID;      

        /// <summary>
        /// Upper bound of each bucket, taken from the header row after its first cell; static, so
        /// the most recent Load wins.
        /// </summary>
        private static List<int> maxDefScore;

        /// <summary>
        /// Returns the first bucket whose bound is at least the score, capped at the last bucket.
        /// Example: with bounds 100, 200 and 300, score 100 gives 0, 150 gives 1, and 500 runs past
        /// the end and is capped to 2. With no bounds the result is -1.
        /// </summary>
        public static int GetBucketID(int defensiveScore) {
            int bucketIndex = 0;
            while (bucketIndex < maxDefScore.Count && defensiveScore > maxDefScore[bucketIndex])
                ++bucketIndex;
            return Mathf.Min(bucketIndex, maxDefScore.Count - 1);
        }

        public int GetMaxCrowns() {
            return this.maxCrown;
        }
        /// <summary>
        /// Ids are paired by clearing the low bit, so ids 4 and 5 both match a perfect fit of 4 and
        /// return crownsWon[perfectFitBucketID] unchanged. Lower buckets subtract their own entry
        /// and higher ones add it: with perfect fit 2, crownsWon[2] = 10 and crownsWon[0] = 3,
        /// bucket 0 wins 7.
        /// </summary>
        public int GetCrownsToWin(int bucketId) {
            if ((bucketId >> 1) * 2 == perfectFitBucketID) {
                return this.crownsWon[perfectFitBucketID];
            }
            if (bucketId < perfectFitBucketID) {
                return this.crownsWon[perfectFitBucketID] - this.crownsWon[bucketId];
            }
            return this.crownsWon[perfectFitBucketID] + this.crownsWon[bucketId];
        }
        /// <summary>
        /// Mirror of GetCrownsToWin with the signs swapped; in the same example bucket 0 loses 13.
        /// </summary>
        public int GetCrownsToLose(int bucketId) {
            if ((bucketId >> 1) * 2 == perfectFitBucketID) {
                return this.crownsWon[perfectFitBucketID];
            }
            if (bucketId < perfectFitBucketID) {
                return this.crownsWon[perfectFitBucketID] + this.crownsWon[bucketId];
            }

            return this.crownsWon[perfectFitBucketID] - this.crownsWon[bucketId];
        }

        public int GetPerfectFitBucketID() {
            return perfectFitBucketID;
        }

        public static List<DefScoreMMStats> LoadFromResource(string path) {
            TextAsset asset = Resources.Load(path) as TextAsset;
            return Load(asset.text);
        }
        public static List<DefScoreMMStats> Load(string data) {
            List<DefScoreMMStats> list = new List<DefScoreMMStats>();

            string[] lines = data.Split(new char[] { '\n' });

            maxDefScore = new List<int>();

            string[] values;
            values = lines[0].Split(new char[] { '\t' });

            for (int i = 1; i < values.Length; i++)
                maxDefScore.Add(int.Parse(values[i]));

            for (int i = 1; i < lines.Length; ++i) {
                string line = lines[i];
                values = line.Split(new char[] { '\t' });

                if (values != null && values.Length > 3) {
                    DefScoreMMStats temp = new DefScoreMMStats();

                    temp.crownsWon = new int[values.Length - 1];

                    if (!int.TryParse(values[0], out temp.maxCrown)) {
                        temp.maxCrown = int.MaxValue;
                        temp.perfectFitBucketID = (i - 2) * 2;
                    }
                    else
                        temp.perfectFitBucketID = (i - 1) * 2;

                    // Cells that do not parse are left at 0 by TryParse.
                    for (int j = 1; j < values.Length; j++)
                        int.TryParse(values[j], out temp.crownsWon[j - 1]);
                    list.Add(temp);
                }
            }
            return list;
        }

    }

}
