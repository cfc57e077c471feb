/*
 * Loads a weighted table that maps a random roll to a regain percentage, storing running totals of
 * the weights as thresholds.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SOLNOZO.Model
{
    public class RegainTroopsStats 
    {
        List<int> chance = new List<int>();
        List<int> regainedTroops = new List<int>();


        public RegainTroopsStats()
        {

        }

        public static RegainTroopsStats LoadFromResource(string path)
        {
            TextAsset asset = Resources.Load(path) as TextAsset;
            return Load(asset.text);
        }

        public static RegainTroopsStats Load( string data)
        {
            RegainTroopsStats stats = new RegainTroopsStats();
            int helpChance = 0;
            string[] lines = data.Split('\n');
            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i];
                string[] columns = line.Split('\t');

                if (columns != null && columns.Length == 2)
                {
                    int actualColumn = 0;

                    // Weights accumulate: rows weighted 50, 30 and 20 give thresholds of 50, 80
                    // and 100.
                    helpChance += int.Parse(columns[actualColumn++]);
                    stats.chance.Add(helpChance);
                    stats.regainedTroops.Add(int.Parse(columns[actualColumn++]));
                }

            }

            return stats;

        }

        /// <summary>
        /// Returns the percentage of the first row whose threshold exceeds the roll. With
        /// thresholds 50, 80 and 100, a roll of 65 picks the second row. A roll of 100 or more
        /// matches no row and gives 0, as does a roll of 0.
        /// </summary>
        public int RegainedTroopsProcent(int percent)
        {
            if (percent == 0)
            {
                return 0;
            }
            int regained = 0;
            for (int i = 0; i < chance.Count; i++)
            {
                if (chance[i] > percent)
                {
                    regained = regainedTroops[i];
                    break;
                }
            }
            return regained;
        }

        /// <summary>
        /// Runs the same search but returns the row index. It returns 0 for the first row, for a
        /// roll of 0 and when no row matches.
        /// </summary>
        public int RegainedTroopsType(int percent)
        {
            if (percent == 0)
            {
                return 0;
            }
            int type = 0;
            for (int i = 0; i < chance.Count; i++)
            {
                if (chance[i] > percent)
                {
                    type = i;
                    break;
                }
            }
            return type;
        }
    }
}
