/*
 * Maps each level to the experience it requires, loaded from two tab-separated columns into a
 * dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SOLNOZO.Model
{
    public class ExperienceStats
    {
        private Dictionary<int, int> experienceNeededForLevel = new Dictionary<int, int>();

        /// <summary>
        /// Levels missing from the table return int.MaxValue instead of throwing.
        /// </summary>
        public int GetExpNeededForLevel(int level)
        {
            if (this.experienceNeededForLevel.ContainsKey(level))
            {
                return this.experienceNeededForLevel[level];
            }
            return int.MaxValue;
        }

        public static ExperienceStats LoadFromResource(string path)
        {
            TextAsset asset = Resources.Load(path) as TextAsset;
            return Load(asset.text);
        }
        public static ExperienceStats Load(string data)
        {
            string[] lines = data.Split(new char[]{'\n'});
            string[] values;

            ExperienceStats newExperienceStats = new ExperienceStats();

            for (int i=0; i < lines.Length; ++i)
            {
                string line = lines[i];
                values = line.Split('\t');

                if (values == null || values.Length <= 1)
                    continue;

                newExperienceStats.experienceNeededForLevel.Add(int.Parse(values[0]), int.Parse(values[1]));
            }

            return newExperienceStats;
        }
    }
}
