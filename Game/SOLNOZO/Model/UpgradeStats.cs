/*
 * Parses a tab-separated upgrade table into UpgradeStats rows grouped by troop type, and formats
 * their values as display text. Load skips the header line and fills a new instance from each
 * row's columns. It maps the type code to its position in upgradeTypeIds and files the row under
 * its troop type, keyed by ID. Numeric values sit in SecureFloat and IntProtected wrappers and are
 * read back through the getters.
 */
using System.Collections.Generic;
using UnityEngine;
using SOLNOZO.Helpers;
using System;
using System.Globalization;
using DalviVan.SecureTypes;

namespace SOLNOZO.Model
{
    public class UpgradeStats
    {
        public enum UpgradeType
        {
            Armor,
            AttackSpeed,
            Berserk,
            Critical,
            Damage,
            Evasion,
            Health, SDR, ROR,
            Speed, DMU, TAR
        }
        /// <summary>
        /// Order must match the UpgradeType enum, because a code's index here is stored as
        /// upgradeTypeId and compared with enum values; for example "CRI" is at index 3, which
        /// equals UpgradeType.Critical.
        /// </summary>
        private string[] upgradeTypeIds = new string[]{
            "ARM", "ATS", "BER", "CRI", "DAM", "EVA", "HP", "SDR", "ROR",  "SPE", "DMU", "TAR"};

        private int troopType;
        private int ID;
        private int parentID;
        private int extraParentID;
        private int column;
        private int line;
        private string upgradeType;
        private int upgradeTypeId;

        private SecureFloat _upgradeValue = new SecureFloat(0);
        private float upgradeValue
        {
            get
            {
                return (float) _upgradeValue.GetValue();
            }
            set
            {
                _upgradeValue.SetValue(value);
            }
        }
        private SecureFloat _chance=new SecureFloat(0);
        private float chance
        {
            get
            {
                return (float)_chance.GetValue();
            }
            set
            {
                _chance.SetValue(value);
            }
        }

        private IntProtected upgradeCost;
        private IntProtected upgradeTime;
        private IntProtected unlockLevelCondition;
        private IntProtected extraTrainingCost;
        private IntProtected xpForUpgrade;

        public int GetTroopType() { return troopType; }
        public int GetID() { return ID; }
        public int GetParentID() { return parentID; }
        public int GetExtraParentID() { return extraParentID; }
        public int GetColumn() { return column; }
        public int GetLine() { return line; }
        public string GetUpgradeType() { return upgradeType; }
        public int GetUpgradeTypeId() { return upgradeTypeId; }
        public float GetUpgradeValue() { return upgradeValue; }
        /// <summary>
        /// Treats the value as a multiplier around 1, so 1.25 gives (1.25 - 1) * 100 = 25, shown as
        /// "+25%".
        /// </summary>
        public string GetUpgradeValueText() { return "+" + (Mathf.Round((upgradeValue - 1) * 100)) + "%"; }

        /// <summary>
        /// Any negative argument, including the default -1, falls back to the stored upgrade value;
        /// otherwise the given value is formatted by the rule for this upgrade's type.
        /// </summary>
        public string GetUpgradeValueTextExtended(float value = -1)
        {
            float res = value < 0 ? upgradeValue : value;

            if(upgradeTypeId == (int) UpgradeType.ROR)
            {
                // Shows the raw number followed by the literal token "{seconds_short}", with no
                // percentage conversion.
                return res + "{seconds_short}";
            }
            else if (upgradeTypeId == (int)UpgradeType.Critical)
            {
                // Critical shows the multiplier itself, so 1.5 becomes "x1.5".
                return "x" + res;
            }
            else if (upgradeTypeId == (int) UpgradeType.DMU && GetTroopType() == TroopStats.TROOP_TYPE_SHAMAN) //Scales negative
            {
                // For shamans a value below 1 is the gain, so the sign is flipped: 0.8 gives -(0.8
                // - 1) * 100 = 20, shown as "+20%".
                return "+" + (-Mathf.Round((res - 1) * 100)) + "%";
            }
            return "+" + (Mathf.Round((res - 1) * 100)) + "%";
        }

        public float GetChance() { return chance; }
        /// <summary>
        /// Chance is a fraction of 1, so 0.15 becomes "15%".
        /// </summary>
        public string GetChanceText() { return "" + (Mathf.Round(chance * 100)) + "%"; }
        public int GetUpgradeCost() { return upgradeCost.Get() ; }
        public int GetUpgradeTimeInSeconds() { return upgradeTime.Get() ; }
        public int GetUnlockLevelCondition() { return unlockLevelCondition.Get() ; }
        public int GetExtraTrainingCost() { return extraTrainingCost.Get() ; }
        public int GetXpForUpgrade() { return xpForUpgrade.Get() ; }
        /// <summary>
        /// Needs the WorldStats singleton to already hold stats for this troop type.
        /// </summary>
        public bool IsNectarUpgrade()
        {
            return WorldStats.GetInstance().GetTroopStats(this.troopType).IsNectarTavernUnit();
        }

        /// <summary>
        /// Returns -1 for a code not in upgradeTypeIds, which matches no UpgradeType value.
        /// </summary>
        private int GetUpgradeTypeIDFromString(string upgradeType)
        {
            return Array.IndexOf(upgradeTypeIds, upgradeType);
        }

        /// <summary>
        /// Resources.Load gives null for a missing or non-text asset, and reading data.text then
        /// throws NullReferenceException.
        /// </summary>
        public static List<Dictionary<int, UpgradeStats>> LoadFromResource(string path)
        {
            TextAsset data = Resources.Load(path) as TextAsset;
            return Load(data.text);
        }

        /// <summary>
        /// The list index is troop type minus 1, and each dictionary key is an upgrade ID.
        /// </summary>
        public static List<Dictionary<int, UpgradeStats>> Load(string data)
        {
            List<Dictionary<int, UpgradeStats>> troopsUpgrades = new List<Dictionary<int, UpgradeStats>>();
            // Creates 41 empty dictionaries up front so troop types 1 to 41 index directly; troop
            // type 0 or above 41 throws ArgumentOutOfRangeException.
            for (int i = 0; i < 41; i++)
            {
                troopsUpgrades.Add(new Dictionary<int, UpgradeStats>());
            }

            string[] lines = data.Split('\n');

            // Starts at 1 to skip the header row.
            for (int i = 1; i < lines.Length; ++i)
            {
                string line = lines[i];
                string[] values = line.Split('\t');
                if (values != null && values.Length > 10)
                {
                    UpgradeStats upgradeStats = new UpgradeStats();
                    // Column 0 is skipped, and columns 1 to 15 are read in this fixed order, so a
                    // column added or moved in the table must be matched here.
                    int index = 1;

                    upgradeStats.troopType = int.Parse(values[index++]);
                    upgradeStats.ID = int.Parse(values[index++]); ;
                    upgradeStats.parentID = int.Parse(values[index++]);
                    upgradeStats.extraParentID = int.Parse(values[index++]);
                    upgradeStats.column = int.Parse(values[index++]);
                    upgradeStats.line = int.Parse(values[index++]);
                    upgradeStats.upgradeType = values[index++].Trim();
                    upgradeStats.upgradeTypeId = upgradeStats.GetUpgradeTypeIDFromString(upgradeStats.upgradeType);
                    upgradeStats.upgradeValue = float.Parse(values[index++], CultureInfo.InvariantCulture);
                    upgradeStats.chance = float.Parse(values[index++], CultureInfo.InvariantCulture);
                    upgradeStats.upgradeCost =  new IntProtected(int.Parse(values[index++])); ;
                    upgradeStats.upgradeTime =  new IntProtected(int.Parse(values[index++])); ;
                    upgradeStats.unlockLevelCondition =  new IntProtected(int.Parse(values[index++]));
                    upgradeStats.extraTrainingCost =  new IntProtected(int.Parse(values[index++]));
                    upgradeStats.xpForUpgrade =  new IntProtected(int.Parse(values[index++]));

                    // Dictionary.Add throws ArgumentException if two rows share an ID within one
                    // troop type.
                    troopsUpgrades[upgradeStats.troopType - 1].Add(upgradeStats.ID, upgradeStats);
                }
            }

            return troopsUpgrades;
        }
    }
}
