/*
 * Loads, from a tab-separated table, the cap on the regained-troops beer budget for each town hall
 * level, and looks the cap up by level.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SOLNOZO.Model
{
    public class RegainTroopsMaxBeer
    {
        private List<int> maxBeer = new List<int>();


        public RegainTroopsMaxBeer()
        {
            
        }

        public static RegainTroopsMaxBeer LoadFromResource(string path)
        {
            TextAsset asset = Resources.Load(path) as TextAsset;
            return Load(asset.text);
        }

        public static RegainTroopsMaxBeer Load( string data)
        {
            RegainTroopsMaxBeer stats = new RegainTroopsMaxBeer();

            string[] lines = data.Split('\n');
            // The first line is a header. Only lines with exactly two tab-separated columns are
            // kept, and the second column holds the cap.
            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i];
                string[] columns = line.Split('\t');

                if (columns != null && columns.Length == 2)
                {

                    stats.maxBeer.Add(int.Parse(columns[1]));
                }

            }

            return stats;
        
        }

        public int MaxBeer(int playerTH)
        {
            // Row order is level order: level 1 reads the first kept row, so the table needs one
            // row per level with no gaps.
            return maxBeer[playerTH -1];
        }
    }
}
