/*
 * Battle-type artifact that turns its stats' effects for the current percent roll into troop
 * effects and into description text. Effects arrive as a dictionary keyed by TroopEffectType
 * values and holding multipliers. Damage and walk speed are shown as the excess over 100%, while
 * protection and attack speed are shown as the shortfall below 100%.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SOLNOZO.Model
{
    public class BattleArtifact : Artifact
    {
        public BattleArtifact() : base() { }
        public BattleArtifact(Artifact artifact) : base(artifact) { }

        /// <summary>
        /// Each effect value is passed as the only parameter of the matching troop effect, starting
        /// at the given frame.
        /// </summary>
        public void ActivateEffects(TroopEffectManager manager, int frame)
        {
            var effects = m_stats.GetEffects(PercentRoll);
            foreach (var type in effects)
            {
                manager.Activate((TroopEffectType)type.Key, frame, new float[] { type.Value });
            }
        }

        /// <summary>
        /// Fixed result, so a Battle instance ignores any forced or stored type.
        /// </summary>
        public override Type GetArtifactType()
        {
            return Type.Battle;
        }

        /// <summary>
        /// Adds a localisation tag for each effect above zero in the order damage, protection,
        /// attack speed, walk speed, with '$nl' between consecutive tags; returns an empty string
        /// when none apply. The values shown come from GetNonSpecialDescriptionTags.
        /// </summary>
        protected override string GetNonSpecialDescription()
        {
            string description = string.Empty;
            var effects = m_stats.GetEffects(PercentRoll);
            float damage = 0, protection = 0, ats = 0, speed = 0;
            effects.TryGetValue((int)TroopEffectType.ArtifactDamage, out damage);
            effects.TryGetValue((int)TroopEffectType.ArtifactReduction, out protection);
            effects.TryGetValue((int)TroopEffectType.ArtifactAttackSpeed, out ats);
            effects.TryGetValue((int)TroopEffectType.ArtifactWalkSpeed, out speed);

            bool added = false;
            if (damage > 0)
            {
                description = description + " {artifact_desc_battle_dmg}";
                added = true;
            }
            if (protection > 0)
            {
                if (added)
                {
                    description = description + "$nl";
                    added = false;
                }
                description = description + " {artifact_desc_battle_prot}";
                added = true;
            }
            if (ats > 0)
            {
                if (added)
                {
                    description = description + "$nl";
                    added = false;
                }
                description = description + " {artifact_desc_battle_ats}";
                added = true;
            }
            if (speed > 0)
            {
                if (added)
                {
                    description = description + "$nl";
                }
                description = description + " {artifact_desc_battle_speed}";
            }
            return description;
        }

        protected override Dictionary<string, string> GetNonSpecialDescriptionTags()
        {
            var effects = m_stats.GetEffects(PercentRoll);
            float damage = 0, protection = 0, ats = 0, speed = 0;
            effects.TryGetValue((int)TroopEffectType.ArtifactDamage, out damage);
            effects.TryGetValue((int)TroopEffectType.ArtifactReduction, out protection);
            effects.TryGetValue((int)TroopEffectType.ArtifactAttackSpeed, out ats);
            effects.TryGetValue((int)TroopEffectType.ArtifactWalkSpeed, out speed);
            // Multipliers are rounded to two decimals, then to whole percent: damage 1.25 gives
            // 125 - 100 = 25, protection 0.8 gives 100 - 80 = 20. A missing effect reads as 0 and
            // yields -100 or 100, a value the description does not show because it skips zero
            // effects.
            int dmgPrc = Mathf.RoundToInt((float)Math.Round(damage, 2) * 100) - 100;
            int protPrc = 100 - Mathf.RoundToInt((float)Math.Round(protection, 2) * 100);
            int atsPrc = 100 - Mathf.RoundToInt((float)Math.Round(ats, 2) * 100);
            int speedPrc = Mathf.RoundToInt((float)Math.Round(speed, 2) * 100) - 100;
            return new Dictionary<string, string>()
            {
                { "$dmg", Artifact.TEXT_COLOR.ToString() + dmgPrc + "%[#]"},
                { "$prot", Artifact.TEXT_COLOR.ToString() + protPrc + "%[#]"},
                { "$ats", Artifact.TEXT_COLOR.ToString() + atsPrc + "%[#]"},
                { "$speed", Artifact.TEXT_COLOR.ToString() + speedPrc + "%[#]"},
                { "$color", Artifact.TEXT_COLOR.ToString() },
                { "$white", "[#]"},
            };
        }

        /// <summary>
        /// Uses the same sign rules as the tags. Returns an empty string when the effect is absent
        /// or zero; types outside the four listed keep a percentage of 0 but still return text when
        /// their effect is non-zero.
        /// </summary>
        public string GetBonusPercentage(TroopEffectType type)
        {
            var effects = m_stats.GetEffects(PercentRoll);
            float effect = 0;
            effects.TryGetValue((int)type, out effect);

            int percentage = 0;
            if (type == TroopEffectType.ArtifactDamage || type == TroopEffectType.ArtifactWalkSpeed)
            {
                percentage = Mathf.RoundToInt((float)Math.Round(effect, 2) * 100) - 100;
            }
            else if (type == TroopEffectType.ArtifactReduction || type == TroopEffectType.ArtifactAttackSpeed)
            {
                percentage = 100 - Mathf.RoundToInt((float)Math.Round(effect, 2) * 100);
            }

            if (effect == 0)
                return string.Empty;

            return Artifact.TEXT_COLOR.ToString() + " +" + percentage.ToString() + "%[#]";
        }
    }
}
