/*
 * Loads guild upgrade levels from a tab-separated table and groups them into a list of lists by
 * the integer type in the first column. Each entry keeps its value, its total price and its price
 * difference from the previous level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SOLNOZO.Helpers;

namespace SOLNOZO.Model
{
    public class GuildDonationStats
    {
        public enum Type {
            GUILD_SIZE,
            GUILD_WARS,
            DONATION_SIZE ,
        }
        private int type;            
        private IntProtected value;
        private long totalPrice;
        private long priceDiffFromPreviousLevel;

        public long GetPriceDiffFromPreviousLevel() {
            return this.priceDiffFromPreviousLevel;
        }
        public long GetTotalPrice() {
            return this.totalPrice;
        }
        public int GetValue()
        {
            return this.value.Get();
        }

        public static List<List<GuildDonationStats>> LoadFromResource(string path) {
            TextAsset asset = Resources.Load(path) as TextAsset;
            return Load(asset.text);

        }
        public static List<List<GuildDonationStats>> Load(string data) {
            List<List<GuildDonationStats>> list = new List<List<GuildDonationStats>>();

            string[] lines = data.Split(new char[] { '\n' });

            for (int i = 1; i < lines.Length; ++i) {
                string line = lines[i];
                string[] values = line.Split(new char[] { '\t' });

                // A row that passes needs five columns: type, an ignored column, value, total
                // price and price difference.
                if (values == null || values.Length <= 3)
                    continue;

                GuildDonationStats temp = new GuildDonationStats();

                int lineIndex = 0;

                temp.type = int.Parse(values[lineIndex++]);
                // Skips the second column without reading it.
                lineIndex++;
                temp.value = new IntProtected(int.Parse(values[lineIndex++]));
                temp.totalPrice = long.Parse(values[lineIndex++]);
                temp.priceDiffFromPreviousLevel = long.Parse(values[lineIndex++]);

                // Adds at most one inner list per row, so types must first appear in the order 0,
                // 1, 2 with no gap. A row whose type is more than one past the current count
                // throws at the next line.
                if (list.Count <= temp.type) {
                    list.Add(new List<GuildDonationStats>());
                }

                list[temp.type].Add(temp);
            }
            return list;
        }

    }
}
