using UnityEngine;
using System.Collections.Generic;
using SOLNOZO.Helpers;
using DalviVan.SecureTypes;

namespace SOLNOZO.Model
{
    public class PremadeItemsModsStats
    {
        private IntProtected m_heroId;
        private SecureFloat[] m_bonusMultiplier;

        public PremadeItemsModsStats()
        {
            
        }

        public float GetBonusMod(HeroStats.BonusType bonusType)
        {
            if ((int)bonusType < m_bonusMultiplier.Length)
            {
                return m_bonusMultiplier[(int)bonusType];
            }

            return 1.0f;
        }

        #region Package the entity

        /// <summary>
        /// Loads the premade items mods stats from a text file.
        /// </summary>
        /// <returns>The list of stats.</returns>
        /// <param name="path">The resource path to the text file.</param>
        public static List<PremadeItemsModsStats> LoadFromResource(string path)
        {
            TextAsset res = Resources.Load(path) as TextAsset;
            return PremadeItemsModsStats.Load(res.text);
        }

        /// <summary>
        /// Loads the premade items mods stats from a text file.
        /// </summary>
        /// <returns>The list of stats.</returns>
        /// <param name="data">The file content.</param>
        public static List<PremadeItemsModsStats> Load(string data)
        {
            List<PremadeItemsModsStats> retVal = new List<PremadeItemsModsStats>();

            //separate lines from the whole file
            string[] Lines = data.Split('\n');

            string[] split;
            int bonusQuantity = System.Enum.GetNames(typeof(HeroStats.BonusType)).Length;

            //take each line and setup the stats
            for (int i = 1; i < Lines.Length; i++)
            {
                string line = Lines[i];
                split = line.Split('\t');
                if (split != null && split.Length > bonusQuantity)
                {
                    PremadeItemsModsStats ks = new PremadeItemsModsStats();
                    int index = 0;
                    ks.m_heroId = new IntProtected(int.Parse(split[index++]));
                    ks.m_bonusMultiplier = new SecureFloat[bonusQuantity];
                    for (int bonusIndex = 0; bonusIndex < bonusQuantity; bonusIndex++)
                    {
                        ks.m_bonusMultiplier[bonusIndex] = float.Parse(split[index++], System.Globalization.CultureInfo.InvariantCulture);
                    }

                    retVal.Add(ks);
                }
            }
            return retVal;
        }

        #endregion Package the entity
    }
}
