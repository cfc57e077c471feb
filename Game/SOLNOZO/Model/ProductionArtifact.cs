/*
 * Works like the loot artifact, but for building production. GetProductionBonus reads the
 * artifact's effect for gold, beer or nectar as a fraction. The description methods turn the
 * positive ones into a tag template and its percentage values. GetProductionText shows a factory's
 * hourly output with that bonus applied.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

using UnityEngine;

namespace SOLNOZO.Model
{
    public class ProductionArtifact : Artifact
    {
        public ProductionArtifact() : base()
        {
        }
        
        public ProductionArtifact(Artifact artifact) : base(artifact)
        {
        }

        /// <summary>
        /// Gets the amount the artifact boosts production.
        /// </summary>
        public float GetProductionBonus(BuildingStats.BuildingProductionType boostType)
        {
            float bonus; 
            // Returns 0 when there are no stats or no effect for this production type. A found
            // effect is rounded to two decimals, so every caller sees the same value.
            if(m_stats != null && m_stats.TryGetEffect((int)boostType, PercentRoll, out bonus))
            {
				return (float)Math.Round(bonus, 2);
            }
            return 0;
        }

        public override Type GetArtifactType()
        {
            return Type.Production;
        }

        protected override string GetNonSpecialDescription()
        {
            string description = "{artifact_desc_production_beginning}";
            float goldBoost = GetProductionBonus(BuildingStats.BuildingProductionType.Gold);
            float beerBoost = GetProductionBonus(BuildingStats.BuildingProductionType.Beer);
            float nectarBoost = GetProductionBonus(BuildingStats.BuildingProductionType.Nectar);
            // Set after each listed resource, so a separator and $nl go in only between two of
            // them. Gold, beer and nectar together give gold, separator, beer, separator, nectar;
            // the text always ends with the ending tag.
            bool lastAdded = false;
            if(goldBoost > 0)
            {
                description += " {artifact_desc_production_gold}";
                lastAdded = true;
            }
            if(beerBoost > 0)
            {
                if(lastAdded)
                {
                    description += "{artifact_desc_production_separator}$nl";
                    lastAdded = false;
                }
                description += " {artifact_desc_production_beer}";
                lastAdded = true;
            }
            if(nectarBoost > 0)
            {
                if(lastAdded)
                {
                    description += "{artifact_desc_production_separator}$nl";     
                }
                description += " {artifact_desc_production_nectar}";
            }
            
            description += " {artifact_desc_production_ending}";
            return description;
        }

        protected override Dictionary<string, string> GetNonSpecialDescriptionTags()
        {
            // Percent values for the tags, so 0.25 gives 25. Each amount sits between TEXT_COLOR
            // and "[#]", the same string the $white tag gives.
            int goldPercent = Mathf.RoundToInt(GetProductionBonus(BuildingStats.BuildingProductionType.Gold) * 100);
            int beerPercent = Mathf.RoundToInt(GetProductionBonus(BuildingStats.BuildingProductionType.Beer) * 100);
            int nectarPercent = Mathf.RoundToInt(GetProductionBonus(BuildingStats.BuildingProductionType.Nectar) * 100);

            var tags = new Dictionary<string, string>();
            tags.Add("$amtgold", TEXT_COLOR.ToString() + goldPercent.ToString() + "%[#]");
            tags.Add("$amtbeer", TEXT_COLOR.ToString() + beerPercent.ToString() + "%[#]");
            tags.Add("$amtnectar", TEXT_COLOR.ToString() + nectarPercent.ToString() + "%[#]");
            tags.Add("$color", TEXT_COLOR.ToString());
            tags.Add("$white", "[#]");
            return tags;
        }
        
        /// <summary>
        /// Gets a bonus production per hour string to be displayed for factories.
        /// </summary>
        public static string GetProductionText(BuildingStats.BuildingProductionType prodType, ProductionArtifact artifact, int prodPerHour)
        {
            // With no artifact, no stats or zero production, the plain hourly figure is shown
            // uncoloured.
            if(artifact == null || prodPerHour == 0 || artifact.m_stats == null)
                return "{info_factory_pph} (" + prodPerHour + ")";
    
            float bonus;
            if(artifact.m_stats.TryGetEffect((int)prodType, artifact.PercentRoll, out bonus))
            {
                // Applies the rounded bonus to the base rate, then rounds to a whole number. For
                // example, 200 per hour with a 0.12 bonus gives 200 × 1.12 = 224, shown in
                // TEXT_COLOR.
                int totalPPH = Mathf.RoundToInt(prodPerHour * (1 + (float)Math.Round(bonus, 2)));
                return "{info_factory_pph} (" + Artifact.TEXT_COLOR + totalPPH + Color.white + ")";
            }
            // Reached when the artifact has no effect for this production type, so the base figure
            // is shown unchanged.
            return "{info_factory_pph} (" + prodPerHour + ")";
        }
    }
}
