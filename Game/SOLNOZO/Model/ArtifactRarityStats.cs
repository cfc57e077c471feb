using DalviVan.SecureTypes;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace SOLNOZO.Model
{
    public class ArtifactRarityStats
    {
        private SecureFloat sellMultipiler;
        private SecureFloat generationProbablility;
        private SecureFloat generationMasterProbablility;
        private SecureInt gemCost;

        public ArtifactRarityStats()
        {

        }

        /// <summary>
        /// Returns artifact sell multiplier for current version and rarity
        /// </summary>
        /// <returns></returns>
        public float GetSellMultipiler()
        {
            return (float)sellMultipiler;
        }

        /// <summary>
        /// Returns artifact probability in art of loot after first charge is done
        /// </summary>
        /// <returns></returns>
        public float GetBasicGenerationProbablility()
        {
            return (float)generationProbablility;
        }

        /// <summary>
        /// Returns artifact probability in art of loot after all charges are done
        /// </summary>
        /// <returns></returns>
        public float GetMasterGenerationProbablility()
        {
            return (float)generationMasterProbablility;
        }

        /// <summary>
        /// Returns gem price for accelerating artifacts of current version and rarity
        /// </summary>
        /// <returns></returns>
        public int GetGemCost()
        {
            return (int)gemCost;
        }


        public static Dictionary<int, List<ArtifactRarityStats>> LoadFromResource(string path)
        {
            TextAsset data = Resources.Load(path) as TextAsset;

            return Load(data.text);
        }

        public static Dictionary<int, List<ArtifactRarityStats>> Load(string data)
        {
            Dictionary<int, List<ArtifactRarityStats>> dataList = new Dictionary<int, List<ArtifactRarityStats>>();

            string[] dataArr = data.Split('\n');

            for (int i = 1; i < dataArr.Length; ++i)
            {
                string[] stats = dataArr[i].Split('\t');

                if (stats != null && stats.Length > 3)
                {
                    ArtifactRarityStats artifactRarityStats = new ArtifactRarityStats();
                    int statsIndex = 0;
                   
                    int version = int.Parse(stats[statsIndex++]);
                    statsIndex++;//artifact rarity is no longer used here
                    artifactRarityStats.sellMultipiler = float.Parse(stats[statsIndex++], CultureInfo.InvariantCulture);
                    artifactRarityStats.generationProbablility = float.Parse(stats[statsIndex++], CultureInfo.InvariantCulture);
                    artifactRarityStats.generationMasterProbablility = float.Parse(stats[statsIndex++], CultureInfo.InvariantCulture);
                    artifactRarityStats.gemCost = int.Parse(stats[statsIndex++]);

                    if (!dataList.ContainsKey(version))
                    {
                        dataList.Add(version, new List<ArtifactRarityStats>());                        
                    }
                    dataList[version].Add(artifactRarityStats);
                    Artifact.AcknlowledgeVersion(version);
                }
            }

            return dataList;
        }
    }
}
