/*
 * Holds the boosts acting on one tower: the three boost tower effects (critical hits, damage,
 * protection), each at the level of the strongest boost tower covering the tower, and the guild
 * fight and guild quest damage boosts a battle switches on. The building asks it for the
 * multipliers it applies when it shoots and when it is hit; the village asks it which tower
 * effects are on, to draw the orbs.
 */
namespace SOLNOZO.Model
{
    using System;

    public class BoostManager
    {
        private Building owner;

        /// <summary>
        /// Level of the boost tower giving each tower effect, indexed by BoostType (Critical, Damage,
        /// Protection); 0 means the effect is off.
        /// </summary>
        private int[] towerBoostLevels = new int[Building.BOOST_TOWER_TYPE_COUNT + 1];

        private bool guildFightHard;
        private bool guildFightMaster;
        private bool guildQuestDamage;

        public float GuildFightHardShootingDamage = 1f;
        public float GuildFightMasterShootingDamage = 1f;
        public float GuildQuestShootingDamage = 1f;

        public BoostManager(Building owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Switches a boost on. A tower effect keeps the highest boost tower level it is given.
        /// </summary>
        public void Activate(Building.BoostType type, int boostTowerLevel = 1)
        {
            switch (type)
            {
                case Building.BoostType.Critical:
                case Building.BoostType.Damage:
                case Building.BoostType.Protection:
                    towerBoostLevels[(int)type] = Math.Max(towerBoostLevels[(int)type], boostTowerLevel);
                    break;
                case Building.BoostType.GuildFightHard:
                    guildFightHard = true;
                    break;
                case Building.BoostType.GuildFightMaster:
                    guildFightMaster = true;
                    break;
                case Building.BoostType.GuildQuestDamage:
                    guildQuestDamage = true;
                    break;
            }
        }

        /// <summary>
        /// Switches the boost tower effects off before the towers are looked at again.
        /// </summary>
        public void ResetTowerBoost()
        {
            for (int i = 0; i < towerBoostLevels.Length; ++i)
            {
                towerBoostLevels[i] = 0;
            }
        }

        public bool[] GetActiveBoostTowerEffectsArray()
        {
            bool[] active = new bool[Building.BOOST_TOWER_TYPE_COUNT];
            for (int i = 0; i < active.Length; ++i)
            {
                active[i] = towerBoostLevels[i + 1] > 0;
            }
            return active;
        }

        public bool IsAnyBoostTowerEffectActive()
        {
            for (int i = 1; i < towerBoostLevels.Length; ++i)
            {
                if (towerBoostLevels[i] > 0)
                {
                    return true;
                }
            }
            return false;
        }

        public float GetShootingDamageMod()
        {
            float mod = 1f;

            BoostStats damage = GetTowerBoostStats(Building.BoostType.Damage);
            if (damage != null)
            {
                mod *= damage.GetDmgMultiplier();
            }

            if (guildFightHard)
            {
                mod *= GuildFightHardShootingDamage;
            }
            if (guildFightMaster)
            {
                mod *= GuildFightMasterShootingDamage;
            }
            if (guildQuestDamage)
            {
                mod *= GuildQuestShootingDamage;
            }

            return mod;
        }

        /// <summary>
        /// Rolls the tower's own random sequence, so a replay hits the same criticals.
        /// </summary>
        public float GetCriticalDamageMod()
        {
            BoostStats critical = GetTowerBoostStats(Building.BoostType.Critical);
            if (critical != null && owner.GetNextRandom() < critical.GetCritChance())
            {
                return critical.GetCritMultiplier();
            }
            return 1f;
        }

        public float GetReceiveDamageMod()
        {
            BoostStats protection = GetTowerBoostStats(Building.BoostType.Protection);
            return protection != null ? protection.GetProtMultiplier() : 1f;
        }

        private BoostStats GetTowerBoostStats(Building.BoostType type)
        {
            int level = towerBoostLevels[(int)type];
            return level > 0 ? WorldStats.GetInstance().GetBoostStats(level) : null;
        }
    }
}
