/*
 * Turns an artifact's loot effects into a bonus for each production type and into its description
 * text for gold, beer and nectar. GetResourceBonus gives each bonus as a fraction. The description
 * method builds a tag template that lists only the resources with a positive bonus, and the tags
 * method fills in the percentages that template shows.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

using UnityEngine;

namespace SOLNOZO.Model
{
    public class LootArtifact : Artifact
    {
        public LootArtifact() : base()
        {
        }
        
        public LootArtifact(Artifact artifact) : base(artifact)
        {
        }

        /// <summary>
        /// Gets the amount the artifact boosts loot production.
        /// </summary>
        public float GetResourceBonus(BuildingStats.BuildingProductionType lootType)
        {
            // Gives 0 when the artifact has no stats or no effect for that type. Otherwise it
            // takes the effect at PercentRoll, rounded to two decimals, so 0.1234 becomes 0.12.
            float bonus;   
            if(m_stats != null && m_stats.TryGetEffect((int)lootType, PercentRoll, out bonus))
            {
                return (float)Math.Round(bonus, 2);
            }
            return 0;
        }
        
        public override Type GetArtifactType()
        {
            return Type.Loot;
        }

        protected override string GetNonSpecialDescription()
        {
            string description = "{artifact_desc_loot_beginning}";
            float goldBoost = GetResourceBonus(BuildingStats.BuildingProductionType.Gold);
            float beerBoost = GetResourceBonus(BuildingStats.BuildingProductionType.Beer);
            float nectarBoost = GetResourceBonus(BuildingStats.BuildingProductionType.Nectar);
            // Records whether a resource was just written, so the separator and the $nl marker go
            // only between two listed resources. With gold and nectar but no beer, the text reads
            // gold, separator, nectar.
            bool lastAdded = false;
            if(goldBoost > 0)
            {
                description += " {artifact_desc_loot_gold}";
                lastAdded = true;
            }
            if(beerBoost > 0)
            {
                if(lastAdded)
                {
                    description += "{artifact_desc_loot_separator}$nl";
                    lastAdded = false;
                }
                description += " {artifact_desc_loot_beer}";
                lastAdded = true;
            }
            if(nectarBoost > 0)
            {
                if(lastAdded)
                {
                    description += "{artifact_desc_loot_separator}$nl";     
                }
                description += " {artifact_desc_loot_nectar}";
            }
            
            description += " {artifact_desc_loot_ending}";
            return description;
        }

        protected override Dictionary<string, string> GetNonSpecialDescriptionTags()
        {
            // Each fraction becomes a whole percent, so 0.12 gives 12. All three amounts are
            // filled in even when a resource is left out of the text, so the template can use any
            // of them.
            int goldPercent = Mathf.RoundToInt(GetResourceBonus(BuildingStats.BuildingProductionType.Gold) * 100);
            int beerPercent = Mathf.RoundToInt(GetResourceBonus(BuildingStats.BuildingProductionType.Beer) * 100);
            int nectarPercent = Mathf.RoundToInt(GetResourceBonus(BuildingStats.BuildingProductionType.Nectar) * 100);

            var tags = new Dictionary<string, string>();
            tags.Add("$amtgold", TEXT_COLOR.ToString() + goldPercent.ToString() + "%[#]");
            tags.Add("$amtbeer", TEXT_COLOR.ToString() + beerPercent.ToString() + "%[#]");
            tags.Add("$amtnectar", TEXT_COLOR.ToString() + nectarPercent.ToString() + "%[#]");
            tags.Add("$color", TEXT_COLOR.ToString());
            tags.Add("$white", "[#]");
            return tags;
        }
    }
}
