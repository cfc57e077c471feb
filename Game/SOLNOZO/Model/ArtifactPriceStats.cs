/*
 * Holds the gem and nectar price of artifacts for each artifact version, loaded from a
 * tab-separated table into a dictionary keyed by version. From these base prices it derives a
 * discounted gem price and a nectar sell price. Load passes each newly added version to
 * Artifact.AcknlowledgeVersion.
 */
using System;
using System.Collections.Generic;
using SOLNOZO.Helpers;
using UnityEngine;

namespace SOLNOZO.Model
{
    public class ArtifactPriceStats
    {
        private int priceInGems;
        private int priceInNectar;


        public ArtifactPriceStats()
        {

        }

        /// <summary>
        /// Only a Discount_Craft_Artifact event lowers the price, by the fraction in
        /// lootMultiplier: 100 gems with 0.25 gives RoundToInt(75) = 75.
        /// </summary>
        public int GetPriceInGems(EventData discountEvent)
        {
            if (discountEvent == null || discountEvent.type != EventData.Type.Discount_Craft_Artifact)
            {
                return priceInGems;
            }

            return Mathf.RoundToInt(priceInGems * (1 - discountEvent.lootMultiplier));
        }

        public int GetPriceInNectar()
        {
            return priceInNectar;
        }
        public int GetSellPriceInNectar(Artifact artifact)
        {
            float sellMultiplier = WorldStats.GetInstance().GetArtifactSellMultiplier(artifact.GetRarity(), artifact.Version);
            // The fraction of uses left, computed in float so it isn't truncated; 2 of 4 gives
            // 0.5.
            float modifier = (float)artifact.GetUsesLeft() / artifact.GetMaxUses();
            long currentTime = GameManager.GetTimeNowInMiliseconds();

            if (artifact.IsActive(currentTime))
            {
                //Scaled remaining turns between 0 and 1
                float usedForCurrentTimeActivation = (artifact.GetRemainingTime(currentTime) / (float)artifact.GetDuration()) / artifact.GetMaxUses();
                // Adds the unspent part of the running activation as a share of one use: with half
                // the duration left and 4 uses, 0.5 / 4 adds 0.125.
                modifier += usedForCurrentTimeActivation;
            }

            // Example: 300 nectar, multiplier 0.5 and modifier 0.625 give 93.75, which rounds to
            // 94.
            float y = priceInNectar * sellMultiplier * modifier;
            return Mathf.RoundToInt(y);
        }


        public static Dictionary<int, ArtifactPriceStats> LoadFromResource(string path)
        {
            TextAsset data = Resources.Load(path) as TextAsset;

            return Load(data.text);
        }

        public static Dictionary<int, ArtifactPriceStats> Load(string data)
        {
            Dictionary<int, ArtifactPriceStats> dataList = new Dictionary<int, ArtifactPriceStats>();

            string[] dataArr = data.Split('\n');

            for (int i = 1; i < dataArr.Length; ++i)
            {
                string[] stats = dataArr[i].Split('\t');
                ArtifactPriceStats artifactPriceStats = new ArtifactPriceStats();
                int version = 1;
                // Rows with fewer than three fields are skipped, so a blank line adds nothing.
                if (stats != null && stats.Length > 2)
                {
                    int statsIndex = 0;

                    version = int.Parse(stats[statsIndex++]);
                    artifactPriceStats.priceInNectar = int.Parse(stats[statsIndex++]);
                    artifactPriceStats.priceInGems = int.Parse(stats[statsIndex++]);
                }

                // The first row for a version wins; later rows with the same version are dropped
                // and don't trigger AcknlowledgeVersion again.
                if (stats != null && stats.Length > 2 && !dataList.ContainsKey(version))
                {
                    dataList.Add(version, artifactPriceStats);
                    Artifact.AcknlowledgeVersion(version);
                }
            }

            return dataList;
        }
    }
}
