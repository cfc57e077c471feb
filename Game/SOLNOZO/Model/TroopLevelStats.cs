/*
 * Stores, for each troop id, an ordered list of upgrade levels, each a cost paired with a column
 * value. Load fills the table from tab-separated text. GetTroopLevels returns one troop's list,
 * and GetUpgradeLevel scans that list to count how many levels a column value reaches.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SOLNOZO.Model
{
    public class TroopLevelStats
    {
        public class Level
        {
            public Level(int cost, int column)
            {
                Cost = cost;
                Column = column;
            }

            public int Cost { get; private set; }
            public int Column { get; private set; }
        }

        private Dictionary<int, List<Level>> troopLevels = new Dictionary<int, List<Level>>();

        /// <summary>
        /// Returns null for a troop id that is absent from the data; GetUpgradeLevel throws if it
        /// is passed that null.
        /// </summary>
        public List<Level> GetTroopLevels(int troopId)
        {
            return
                !troopLevels.ContainsKey(troopId) ?
                    null : troopLevels[troopId];
        }

        /// <summary>
        /// Counts levels from the front until the first one whose Column exceeds column, which
        /// relies on columns ascending. Example: with columns 1, 3, 5, a column of 3 gives 2, a
        /// column of 0 gives 0 and a column of 9 gives 3.
        /// </summary>
        public static int GetUpgradeLevel(List<Level> stats, int column)
        {
            int upgradeLevel = 0;
            for (upgradeLevel = 0; upgradeLevel < stats.Count; upgradeLevel++)
            {
                Level upgradeCost = stats[upgradeLevel];
                if (upgradeCost.Column > column)
                {
                    break;
                }
            }

            return upgradeLevel;
        }

        public static TroopLevelStats LoadFromResource(string path)
        {
            TextAsset text = Resources.Load(path) as TextAsset;
            return Load(text.text);
        }

        public static TroopLevelStats Load(string data)
        {
            TroopLevelStats stats = new TroopLevelStats();
            string[] lines = data.Split('\n');

            for (int i = (1); i < lines.Length; ++i)
            {
                string line = lines[i];
                string[] fields = line.Split('\t');

                // Column 0 is ignored and column 1 is the troop id. From column 2 on, fields are
                // read as cost and column pairs until an empty field appears or fewer than two
                // fields remain. Each pass advances index twice, once inside the body and once in
                // the loop header. A repeated troop id replaces the earlier row's list.
                if (fields != null && fields.Length > 3)
                {
                    int index = 0;
                    int troopId = int.Parse(fields[1]);
                    List<Level> levels = stats.troopLevels[troopId] = new List<Level>();
                    for (index = 2; index < fields.Length - 1; ++index)
                    {
                        if (!string.IsNullOrEmpty(fields[index]))
                            levels.Add(new Level(int.Parse(fields[index++]), int.Parse(fields[index])));
                        else
                            break;
                    }
                }
            }

            return stats;
        }
    }
}
