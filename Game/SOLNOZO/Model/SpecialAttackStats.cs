/*
 * Parses the special-attack table into a list with one entry per data row. Each entry holds a
 * name, fatigue and cooldown times, a coefficient array, weapon and impact prefab ids, a
 * hero-animation flag and three colours. Load sets every field, and callers then read them through
 * getters. AttackId comes from the row's position in the text rather than from its first column.
 */
using System;
using System.Collections.Generic;
using SOLNOZO.Helpers;
using UnityEngine;

namespace SOLNOZO.Model
{
    public class SpecialAttackStats
    {
        public enum Id
        {
            THUNDER_GROUND =        0,
            DEATH_SPIN =            1,
            NATURE_HEALING =        2,
            VOLCANO =               3,
            SHEEP_STORM =           4,
            BLOOD_RAGE =            5,
            DEATH_TOUCH =           6,
            TOWER_FREEZE =          7,
            ANCIENT_MIST =          8,
            MINING_TUNNEL =         9,
            SIEGE_CANNON =          10,
            GRENDEL_SMASH =         11,
            FEAST_FOR_CROWS =       12,
            ALCHEMIST_REACTION =    13,
            POISON_CLOUD =          14,
            LOKI_CLONE =            15,
            CHRONO_TRIGGER =        16,
            DANCE_OF_DEATH =        17,
            REFLECTION =            18,
            HIGH_FLAME =            19,
            OVERCHARGE =            20
        }

        private string name;

        private DalviVan.SecureTypes.SecureFloat fatigue;
        private IntProtected cooldown;

        private double[] values;

        private int weaponPrefabId = -1;
        private int impactPrefabId = -1;

        private bool playHeroAnim;

        private Color specialAttackColor;
        private Color iconColor;
        private Color backgroundColor;

        /// <summary>
        /// Assigned in Load from the line number, so it matches the Id enum only when rows follow
        /// enum order directly after the header.
        /// </summary>
        public Id AttackId { get; private set; }
        public static List<SpecialAttackStats> LoadFromResource(string path)
        {
            TextAsset text = Resources.Load(path) as TextAsset;
            return Load(text.text);
        }

        public string GetName()
        {
            return name;
        }

        public float GetFatigueTime()
        {
            return (float)fatigue;
        }

        public int GetCooldownTime()
        {
            return cooldown.Get();
        }

        public bool ShouldPlayHeroAnim() {
            return playHeroAnim;
        }

        /// <summary>
        /// Valid indexes run from 0 to GetValuesCount() - 1; any other index throws
        /// IndexOutOfRangeException.
        /// </summary>
        public double GetValue(int index)
        {
            return values[index];
        }

        public int GetValuesCount()
        {
            return values.Length;
        }

        public int GetWeaponPrefabId()
        {
            return weaponPrefabId;
        }

        public int GetImpactPrefabId()
        {
            return impactPrefabId;
        }

        public Color GetSpecialAttackColor() {
            return specialAttackColor;
        }

        public Color GetIconColor() {
            return iconColor;
        }

        public Color GetBackgroundColor() {
            return backgroundColor;
        }

        /// <summary>
        /// These attacks aim at the selected buildings when the targeting mode is classic.
        /// </summary>
        public static bool IsIdWithClassicTargeting(int specialAttackId)
        {
            // Only SHEEP_STORM qualifies; every other id returns false.
            return
                specialAttackId == (int) Id.SHEEP_STORM;
        }

        public static List<SpecialAttackStats> Load(string data)
        {
            List<SpecialAttackStats> statsList = new List<SpecialAttackStats>();

            string[] lines = data.Split('\n');
            for (int i = (1); i < lines.Length; ++i)
            {
                string line = lines[i];
                string[] fields = line.Split('\t');

                if (fields != null && fields.Length > 2)
                {
                    SpecialAttackStats stats = new SpecialAttackStats();
                    stats.AttackId = (Id)(i - 1);

                    int index = 0;
                    index++; // skip id, should be the same as stats.AttackId

                    stats.name = fields[index++];

                    stats.fatigue = (DalviVan.SecureTypes.SecureFloat)float.Parse(fields[index++], System.Globalization.CultureInfo.InvariantCulture);
                    stats.cooldown = new IntProtected(int.Parse(fields[index++]));

                    stats.values = MathUtilities.ReadCoeffictients(fields[index++]);

                    // Only the value 1 reads as true; 0, 2 or any other integer reads as false.
                    stats.playHeroAnim = int.Parse(fields[index++]) == 1;
                    stats.weaponPrefabId = int.Parse(fields[index++]);
                    stats.impactPrefabId = int.Parse(fields[index++]);

                    // Each colour column holds "r,g,b" with integers from 0 to 255, scaled to
                    // Unity's 0 to 1 range, so "255,128,0" becomes (1, 0.502, 0). The
                    // three-argument Color constructor sets alpha to 1, and any components after
                    // the third are ignored.
                    string[] colorComponents = fields[index++].Split(',');
                    stats.specialAttackColor = new Color(
                        int.Parse(colorComponents[0])/255.0f,
                        int.Parse(colorComponents[1])/255.0f,
                        int.Parse(colorComponents[2])/255.0f);

                    colorComponents = fields[index++].Split(',');
                    stats.iconColor = new Color(
                        int.Parse(colorComponents[0])/255.0f,
                        int.Parse(colorComponents[1])/255.0f,
                        int.Parse(colorComponents[2])/255.0f);

                    colorComponents = fields[index++].Split(',');
                    stats.backgroundColor = new Color(
                        int.Parse(colorComponents[0])/255.0f,
                        int.Parse(colorComponents[1])/255.0f,
                        int.Parse(colorComponents[2])/255.0f);

                    statsList.Add(stats);
                }
            }

            return statsList;
        }
    }
}
