/*
 * Models one structure on the base map: its type, level, health, stored or produced resources,
 * battle loot, timed actions, training queue and garrisoned troops, and writes and reads all of it
 * as one '*'-delimited record. Every timed action shares one clock. A Start method sets the state
 * and actionStartedTimestampInMilliseconds, and acceleration artifacts add to
 * skippedActionTimeInMilliseconds. The progress and time-left getters then compare elapsed time
 * with the current state's total duration and call UpdateBuildingStateAfterActionIsComplete once
 * it is reached; that call changes the state and raises the matching event. Resource production is
 * never ticked: it is computed on demand from lastCollectedTimestampInMilliseconds plus skipped
 * production time. Before any damage is dealt, battle code must call ComputeLootableForBattle or
 * ComputeLootableForMission, because ReceiveDamages turns damage into loot against the
 * lootableQuantity those methods set.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using SOLNOZO.Helpers;

namespace SOLNOZO.Model
{
    public class Building : IAttackable, IAttacker
    {
        public bool changingHero;
        private Point position;
        private int type;
        /// <summary>
        /// Current level. When an upgrade completes, UpdateBuildingStateAfterActionIsComplete
        /// increments it and reloads stats for the new level.
        /// </summary>
        public IntProtected level;
        /// <summary>
        /// Resource amount held by containers and factories. Loot subtracts from it, and collecting
        /// or spending changes it. Empty tiles built by the two-argument constructor leave it null.
        /// </summary>
        private IntProtected quantity;
        /// <summary>
        /// lootableQuantity is the most loot this building can give up in the current battle; the
        /// ComputeLootable methods set it. lootedQuantity adds up what ReceiveDamages has already
        /// taken and is reset to 0 each time lootable is computed.
        /// </summary>
        private IntProtected lootableQuantity = new IntProtected(0);
        private IntProtected lootedQuantity = new IntProtected(0);
        /// <summary>
        /// Selects which duration GetTotalTimeToCompleteActionInMilliseconds uses and which branch
        /// runs when an action completes.
        /// </summary>
        private BuildingState state;

        /// <summary>
        /// Start of the current production window. Production accrues from this instant, and
        /// collection or battle preparation moves it forward.
        /// </summary>
        private long lastCollectedTimestampInMilliseconds;
        /// <summary>
        /// Extra production time in milliseconds counted on top of the real window. It is banked
        /// when a production artifact is removed and cleared on every collection.
        /// </summary>
        private long skippedProductionTimeInMilliseconds;
        /// <summary>
        /// Start of the current timed action. For training camps it is moved forward by one troop's
        /// training time each time a troop leaves the head of the queue.
        /// </summary>
        private long actionStartedTimestampInMilliseconds;
        /// <summary>
        /// Milliseconds treated as already elapsed, credited by acceleration artifacts. Every
        /// progress and time-left calculation adds this to real elapsed time.
        /// </summary>
        private long skippedActionTimeInMilliseconds;

        /// <summary>
        /// Ordered entries of two IntProtected values: index 0 is a troop type and index 1 its
        /// count. Entry 0 is the one currently training, and its training time is the Training
        /// action's duration. Allocated only for training camps and null for every other type.
        /// </summary>
        private List<IntProtected[]> trainingQueue; // [type, quantity]

        private UpgradeStats currentUpgradeStat;

        // Troop Boat
        private List<Troop> troopsStored;
        /// <summary>
        /// Count of stored troops per type. StoreTroop, StoreGuildTroop and both ReleaseTroop
        /// overloads keep it up to date. An entry can fall to zero and stays until CleanTroopCount
        /// removes it.
        /// </summary>
        private Dictionary<int, int> troopsCountCache; // <type, count >

        private bool isDestroyed;
        public BuildingStats stats;
        public IntProtected hp = new IntProtected(0);
        public bool isActive = true;
        public bool hasTargetShown = false;
        protected BoostManager boostManager;

        public int ID;
        public Hero hero;

        /// <summary>
        /// Building type ids under the names the village code uses for them.
        /// </summary>
        public static class Type
        {
            public const int ArmyCamp = 6;
            public const int BuilderHut = 8;
            public const int Grave = 23;
            public const int NECTAR_TANK = 31;
            public const int PoisonArmyCamp = 34;
            public const int TROPHY = 40;
            public const int OPEN_BOARD_GAME = 42;
        }

        /// <summary>
        /// Building type ids as indices of the table of buttons each building shows when selected.
        /// </summary>
        public enum BUILDING_TYPE
        {
            HABITAT_LEVEL0 = 1,
            RESOURCE_1 = 2,
            RESOURCE_2 = 3,
            RESOURCE_1_UPGRADE = 4,
            RESOURCE_2_UPGRADE = 5,
            ARMY_CAMP = 6,
            ARMY_CAMP_UPGRADE = 7,
            ARMY_CAMP_EXTERNAL = 8,
            WALL = 9,
            TOWER_HEAVY = 10,
            TOWER_HEAVY_UPGRADE = 11,
            TOWER2 = 12,
            TOWER2_UPGRADE = 13,
            WALL_UPGRADE = 14,
            OBSTACLE = 15,
            RADAR = 16,
            TRAP_FIRE = 17,
            ARTILLERY_TOWER = 18,
            MORTAR = 19,
            BLACK_SMITH = 20,
            COMMANDCENTER = 21,
            WORKER_LODGE_UPGRADE = 22,
            EBOLA_TOWER = 23,
            WORKER_LODGE = 24,
            GUILD_HALL = 25,
            FREYA_FARM = 26,
            GATE_BUILDING = 27,
            RADAR_GIANT = 28,
            GRAVEYARD = 29,
            RESOURCE_3 = 30,
            RESOURCE_3_UPGRADE = 31,
            VALHALLA = 32,
            BEER_TAP = 33,
            COFFIN = 34,
            ACID_POT = 35,
            BRIMSTONE_SILO = 36,
            TOWNHALL = 38,
            CRYSTALARIUM = 39,
            ARTIFACT_FACTORY = 40,
            CATAPULT = 41,
            TOMB_OF_RESURRECTION = 42,
            GATE_BUILDING_UPGRADE = 43,
            MAX_TYPE_OF_BUILDING = 44
        }

        public enum BoostType
        {
            None = 0,
            Critical,
            Damage,
            Protection,
            GuildFightHard,
            GuildFightMaster,
            GuildQuestDamage,
        }

        public IntProtected lives = new IntProtected(0);
        public static int TRAPS_AUTO_REARM_MAX = 5;
        public int tavernIndex = 0;
        public bool treeDeleteAccelerated = false;
        /// <summary>
        /// m_currentBoost is the boost in effect. m_nextBoost holds the boost being switched to
        /// during SwitchingBoost and is moved into m_currentBoost when that action completes.
        /// </summary>
        private BoostType m_currentBoost, m_nextBoost;
        public const int BOOST_TOWER_TYPE_COUNT = 3;

        protected System.Random randGen;
        /// <summary>
        /// Reports None while a switch or an upgrade is running, so callers apply no boost during
        /// those actions even though m_currentBoost still holds the old value.
        /// </summary>
        public BoostType GetBoostType() { return state == BuildingState.SwitchingBoost || state == BuildingState.Upgrading ? BoostType.None : m_currentBoost; }
        /// <summary>
        /// True while a switch is running even when no boost has been chosen yet, so the first
        /// choice already counts as chosen.
        /// </summary>
        public bool IsBoostChosen() { return m_currentBoost != BoostType.None || state == BuildingState.SwitchingBoost; }

        public int LivesCounter {
            get {
                return lives.Get();
            }
            set {
                // Clamps to the range -1 to TRAPS_AUTO_REARM_MAX. For example, 9 is stored as 5
                // and -3 is stored as -1.
                lives.Set(Mathf.Max(-1, Mathf.Min(value, TRAPS_AUTO_REARM_MAX))); //if trap has significantly more lives than normal, probably has no effect
            }
        }

        public UpgradeStats lastUpgradeStat;

        public enum BuildingState
        {
            Normal = 0,
            Deleting,
            Deleted,
            Building,
            Upgrading,
            Training,
            TrainingPaused,
            UpgradingTroop,
            TrainingHeroBasic,
            SwitchingBoost,
            TrainingHeroMaster
        }

        public BuildingState stateOnStart;
        public Troop lastTrainedTroop;

        /// <summary>
        /// Only the first building's stats and next-level upgrade time are consulted; any positive
        /// upgrade time rejects the whole group. Every other building must hold the same stats
        /// object by reference. The array must have at least one element, because index 0 is read
        /// unconditionally.
        /// </summary>
        public static bool IsValidForMultiUpgrade(Building[] buildings)
        {
			BuildingStats stats = buildings[0].stats;

            // check upgrade isn't already in progress
            if (buildings[0].GetUpgradeTimeInMilliseconds() > 0)
            {
                return false;
            }

            // check all selected buildings are the same type
            foreach (Building building in buildings)
            {
                if (building.stats != stats)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds an empty tile: type -1 and null stats, with level, quantity and the collections
        /// left unset. It therefore renders nothing and serializes as just its type.
        /// </summary>
        public Building(int x, int y)
        {
            this.position = new Point(x, y);
            this.type = -1;
            stats = null;
            ID = 0;
        }

        /// <summary>
        /// Main constructor, used by deserialization. The numeric state is cast straight to
        /// BuildingState. Which collections are created depends on the type: troop storage for
        /// gatherers, guild houses and bunkers; a queue for training camps; neither for the rest.
        /// </summary>
        public Building(int type, int level, int quantity, int x, int y, int state, long lastCollectedTimestampInMilliseconds, long actionStartedTimestampInMilliseconds, bool isDestroyed)
        {
            this.type = type;
            this.level = new IntProtected(level);
            this.quantity = new IntProtected(quantity);
            this.state = (BuildingState)state;
            // A zero timestamp means "never collected", so production starts counting from now
            // instead of from the epoch.
            this.lastCollectedTimestampInMilliseconds = lastCollectedTimestampInMilliseconds == 0 ? GameManager.GetTimeNowInMiliseconds() : lastCollectedTimestampInMilliseconds;
            this.actionStartedTimestampInMilliseconds = actionStartedTimestampInMilliseconds;
            skippedActionTimeInMilliseconds = 0;
            skippedProductionTimeInMilliseconds = 0;
            this.position = new Point(x, y);
            ID = 0;
            // Stats must be loaded before the HP and IsTower lines below, because GetMaxHP and
            // IsTower (through GetShootingDamages and IsTargetable) read stats.
            stats = WorldStats.GetInstance().GetBuildingStats(type, level);
            this.isDestroyed = isDestroyed;
            // A building restored as destroyed starts at 0 HP; otherwise it starts at the max HP
            // of its level.
            this.hp = new IntProtected(isDestroyed ? 0 : GetMaxHP());
            this.lives = new IntProtected(0);

            if (IsTroopGatherer() || IsGuildHouse() || IsBunker())
            {
                troopsStored = new List<Troop>();
                troopsCountCache = new Dictionary<int, int>();
            }
            else if (IsTrainingCamp())
            {
                trainingQueue = new List<IntProtected[]>();
            }
            else if (IsInvisibleTower())
            {
                isActive = false;
            }

            // Only structures that deal damage and are targetable get a BoostManager.
            // ReceiveDamages and Attack skip boost modifiers when it is null.
            if (IsTower())
            {
                boostManager = new BoostManager(this);
            }
        }

        #region Events / Delegates

        public event OnDeleteBuildingHandler BuildingDeletedEvent;

        public event OnBuildBuildingHandler BuildingBuiltEvent;

        public event OnLootStolenHandler LootStolenEvent;

        public event OnTrainTroopHandler TroopTrainedEvent;

        public event OnUpgradeTroopHandler TroopUpgradedEvent;

        public event OnDestroyBuildingHandler BuildingDestroyedEvent;

        public event OnCancelBuildingHandler BuildingCancelEvent;

        public event OnDamageReceivedHandler DamageReceivedEvent;

        public event OnHeroTrainedHandler HeroTrainedBasicEvent;
        public event OnHeroTrainedHandler HeroTrainedMasterEvent;
        public event OnHeroChangedHandler HeroChangedOnThroneEvent;

        public event Action<Building> BoostChangedEvent;

        public event Action<Troop.RandomAbility> AbilityActivatedEvent;
        #endregion

        #region Properties
        public int GetType() { return type; }

        public int GetLevel() { return level.Get(); }

        public int GetQuantity() { return quantity.Get(); }
        public BuildingState GetState() { return state; }

        public int GetHP() { return hp.Get(); }

        public float GetHpPercentage() { return (float)hp.Get() / GetMaxHP(); }

        public BoostManager GetBoostManager() { return boostManager; }
        #endregion

        #region Public functions
        public bool IsAlive() { return hp.Get() > 0; }
        public bool IsRenderable() { return type > 0 && stats != null && state != BuildingState.Deleted; }
        /// <summary>
        /// Attackable types are 1 to 16 excluding trees, plus a fixed list of higher types. Type 24
        /// counts only above level 1.
        /// </summary>
        public bool IsAttackable() { return !IsTree() && type > 0 && (type <= 16 || type == BuildingStats.TYPE_CANON_TUTORIAL || type == BuildingStats.TYPE_INVISIBLE_TOWER || type == BuildingStats.TYPE_NECTAR_CONTAINER || type == BuildingStats.TYPE_NECTAR_FACTORY || (type == BuildingStats.TYPE_GUILD_HOUSE && GetLevel() > 1) || type == BuildingStats.TYPE_BUNKER || type == BuildingStats.TYPE_HERO_THRONE || 
            type == BuildingStats.TYPE_ASGARD_GATE || type == BuildingStats.TYPE_NECTAR_TAVERN || type == BuildingStats.TYPE_LOKIS_LENS || type == BuildingStats.TYPE_SHOCKWAVE_TOWER || type == BuildingStats.TYPE_GRENDEL_TOWER || type == BuildingStats.TYPE_HEL_TOWER || type == BuildingStats.TYPE_BOOST_TOWER); }
        /// <summary>
        /// Walls can be attacked but are excluded from targeting.
        /// </summary>
        public bool IsTargetable() { return IsRenderable() && !IsWall() && IsAttackable(); }
        public bool IsInvisibleTower() { return type == BuildingStats.TYPE_INVISIBLE_TOWER; }
        public bool IsHeroThrone() { return type == BuildingStats.TYPE_HERO_THRONE; }
        public bool IsBoostTower() { return type == BuildingStats.TYPE_BOOST_TOWER; }
        /// <summary>
        /// A tower is any targetable building whose stats give positive shooting damage, so towers
        /// are identified from their stats rather than from a list of types.
        /// </summary>
        public bool IsTower() { return IsDefense() && IsTargetable(); }

        public bool IsWall() { return type == BuildingStats.TYPE_WALL; }
        public bool IsLiveWall() { if (type == BuildingStats.TYPE_WALL && hp.Get() > 0) return true; else return false; }
        public bool HasEffectManager() { return IsAttackable() && !IsWall(); }
        public bool IsWallOnTheSameLevel(Building building) { return IsWall() && building.IsWall() && GetLevel() == building.GetLevel(); }
        public bool IsTree() { return type == BuildingStats.TYPE_TREE1 || type == BuildingStats.TYPE_TREE_2x2; }
        public bool IsUndeadPropOrTreeOrGrave() { return type == BuildingStats.TYPE_TREE1 || type == BuildingStats.TYPE_TREE_2x2 || type == BuildingStats.TYPE_UNDEAD_PROPS || type == BuildingStats.TYPE_UNDEAD_2x2 || type == BuildingStats.TYPE_GRAVE; }
        public bool IsTrap() {
            return type == BuildingStats.TYPE_TRAP_ICE || type == BuildingStats.TYPE_TRAP_HAMMER || type == BuildingStats.TYPE_TRAP_COW || type == BuildingStats.TYPE_TRAP_ROCKET || type == BuildingStats.TYPE_TRAP_LIGHTNING ||
                   type == BuildingStats.TYPE_HERO_TRAP || type == BuildingStats.TYPE_MOLE_TRAP;
        }

        public bool IsAnimatedTrap() { 
            return type == BuildingStats.TYPE_MOLE_TRAP;
        }

        public bool ShowTrapAfterUse() { return type == BuildingStats.TYPE_TRAP_LIGHTNING || type == BuildingStats.TYPE_MOLE_TRAP; }
        public bool IsGrave() { return type == BuildingStats.TYPE_GRAVE; }
        public bool IsTownhall() { return type == BuildingStats.TYPE_TOWNHALL; }
        public bool IsGuildHouse() { return type == BuildingStats.TYPE_GUILD_HOUSE; }
        public bool IsBunker() { return type == BuildingStats.TYPE_BUNKER; }

        public bool IsCowTrap() { return type == BuildingStats.TYPE_TRAP_COW; }
        public bool IsLightningTrap() { return type == BuildingStats.TYPE_TRAP_LIGHTNING; }

        public bool IsNectarContainer() {return type == BuildingStats.TYPE_NECTAR_CONTAINER; }
        public bool IsNectarTavern() {return type == BuildingStats.TYPE_NECTAR_TAVERN; }
        #endregion

        #region Expirience/ExternalstatsGetter
        public Point GetMapPosition()
        {
            return position;
        }

        public void SetMapPosition(Point position)
        {
            this.position = position;
        }

        public Vector3 GetScreenPosition()
        {
            // Passes the footprint width so the screen anchor accounts for the building's size.
            return WorldStats.MapToScreen(position.X, position.Y, GetWidth());
        }

        public string GetName()
        {
            return stats == null ? string.Empty : stats.GetName();
        }

        public BuildingStats.BuildingProductionType GetBuildingCurrency()
        {
            return stats == null ? BuildingStats.BuildingProductionType.Nothing : stats.GetBuildCurrency();
        }

        public int GetBuildCost()
        {
            return stats == null ? 0 : stats.GetBuildCost();
        }

        public int GetBuildTimeInMilliseconds()
        {
            return stats == null ? 0 : stats.GetBuildTimeInSeconds() * 1000;
        }

        public int GetUpgradeCost()
        {
            // Cost and time come from the stats of the next level. When no such stats exist, as at
            // the final level, both return 0.
            BuildingStats buildingStats = WorldStats.GetInstance().GetBuildingStats(type, GetLevel() + 1);
            return buildingStats == null ? 0 : buildingStats.GetBuildCost();
        }

        public int GetUpgradeTimeInMilliseconds()
        {
            BuildingStats buildingStats = WorldStats.GetInstance().GetBuildingStats(type, GetLevel() + 1);
            return buildingStats == null ? 0 : buildingStats.GetBuildTimeInSeconds() * 1000;
        }

        public int GetDeleteCost()
        {
            return stats == null ? 0 : stats.GetDeleteCost();
        }

        public int GetDeleteTimeInMilliseconds()
        {
            return stats == null ? 0 : stats.GetDeleteTime() * 1000;
        }

        public int GetBuildingSpriteIndex()
        {
            return stats == null ? -1 : stats.GetBuildingSpriteIndex();
        }

        public int GetWeaponSpriteIndex()
        {
            return stats == null ? -1 : stats.GetWeaponSpriteIndex();
        }

        public int GetHeight()
        {
            return stats == null ? 1 : stats.GetHeight();
        }

        public int GetWidth()
        {
            return stats == null ? 1 : stats.GetWidth();
        }

        public int GetMaxHP()
        {
            return stats == null ? 0 : stats.GetMaxHP();
        }

        public int GetCapacity()
        {
            return stats == null ? 0 : stats.GetCapacity();
        }
        public int GetTrainingSpaceLeft()
        {
            // Returns 0 while upgrading, matching GetTrainingQueueSpaceUsage, which also reports 0
            // in that state. Example: capacity 50 with queued troops of total size 30 leaves 20.
            if (!IsTrainingCamp() || state == BuildingState.Upgrading)
                return 0;
            else
                return GetCapacity() - GetTrainingQueueSpaceUsage();

        }

        public BuildingStats.BuildingProductionType GetProductionType()
        {
            return stats == null ? BuildingStats.BuildingProductionType.Nothing : stats.GetProductionType();
        }

        public int GetProductionRatePerHour()
        {
            return stats == null ? 0 : stats.GetProductionRatePerHour();
        }

        //effects
        protected BuildingEffectManager effectManager;
        public void InstantiateEffectManager()
        {
            effectManager = new BuildingEffectManager(this);
        }
        public BuildingEffectManager Effects
        {
            get
            {
                return effectManager;
            }
        }

        /// <summary>
        /// Converts the shooting interval from seconds to frames by scaling with the frames in 1000
        /// ms, then applies the effect manager's speed modifier and truncates to an int.
        /// </summary>
        public int GetShootingSpeed()
        {
            float shootingSpeedMode = 1f;
            if (effectManager != null)
                shootingSpeedMode = effectManager.GetShootingSpeedMod();

            return (int) (stats == null ? 0 : stats.GetShootingSpeed() * WorldStats.FRAME_NUMBER_FOR_1000MS * shootingSpeedMode);
        }

        public int GetShootingSpeedSeconds()
        {
            return (int)(stats == null ? 0 : stats.GetShootingSpeed()); //in seconds
        }

        /// <summary>
        /// For type 43 the stats field normally read as production rate is used as the spawn range;
        /// every other type falls back to its shooting range.
        /// </summary>
        public int GetSpawnRange()
        {
            // To be safe we suppose that this function won't be called on others tower that the LockPicker, BUT the inverse is possible!
            // that's why I call this function here, even if it's the awfullest thing ever :s
            return type == BuildingStats.TYPE_HEL_TOWER ? GetProductionRatePerHour() : GetShootingRange();
        }

        /// <summary>
        /// For type 43 the value comes from the cancel-cost stats field. This path dereferences
        /// stats without a null check, so it needs loaded stats.
        /// </summary>
        public int GetSpawnCap()
        {
            // To be safe we suppose that this function won't be called on others tower that the LockPicker, BUT the inverse is possible!
            // that's why I call this function here, even if it's the awfullest thing ever :s
            return type == BuildingStats.TYPE_HEL_TOWER ? stats.GetCancelCost() : 0;
        }

        public int GetShootingRange()
        {
            return stats == null ? 0 : stats.GetShootingRange();
        }

        public int GetMinShootingRange()
        {
            return stats == null ? 0 : stats.GetMinShootingRange();
        }

        public int GetShootingStartingHeight()
        {
            return stats == null ? 0 : stats.GetShootingStartingHeight();
        }

        public int GetShootingMaxHeight()
        {
            return stats == null ? 0 : stats.GetShootingMaxHeight();
        }

        public float GetWeaponSpeed()
        {
            return stats == null ? 0f : stats.GetWeaponSpeed();
        }

        public int GetShootingDamages()
        {
            float shootingDamageMode = 1f;
            if (effectManager != null)
                shootingDamageMode = effectManager.GetShootingDamageMod();

            return (stats == null ? 0 : stats.GetShootingDamages());
        }

        public int GetDPS()
        {
            return stats == null ? 0 : stats.GetDPS();
        }

        public int GetDamageRange()
        {
            return stats == null ? 0 : stats.GetDamageRange(); //for Shooting
        }

        public short GetImpactEffect()
        {
            return stats == null ? (short)0 : stats.GetImpactEffect();
        }

        public float GetImpactShakeTime()
        {
            return stats == null ? 0 : stats.GetImpactShakeTime();
        }

        public int GetTownhallLevelRequired() //NOT YET IMPLEMENTED
        {
            return -1;
        }

        public int GetBulletEjectionRadius()
        {
            return stats == null ? 0 : stats.GetBulletEjectionRadius();
        }
        public float GetDamageOverTime()
        {
            return stats == null ? 0f : stats.GetWeaponSpeed();
        }

        public bool IsUsingScaffold()
        {
            return stats != null && stats.GetUsingScaffold();
        }

        public BuildingStats.TargetType GetTargetType()
        {
            return stats == null ? BuildingStats.TargetType.None : stats.GetTargetType();
        }

        public BuildingStats.TargetType GetIAttackerTargetType()
        {
            return GetTargetType();
        }

        public int GetTrainingHeroBasicTimeInMilliseconds()
        {
            if (hero == null)
                return 0;
            // Hero throne stats are indexed by the hero's level-cap index, so the basic training
            // time depends on how many caps have already been raised.
            HeroThroneStats heroStat = WorldStats.GetInstance().GetHeroThroneStats()[hero.GetHeroLevelCapIndex()];
            return heroStat == null ? 0 : heroStat.GetTimeInSecondsToCompleteBasic() * 1000;
        }

        public int GetTrainingHeroMasterTimeInMilliseconds()
        {
            if (hero == null)
                return 0;
            HeroThroneStats heroStat = WorldStats.GetInstance().GetHeroThroneStats()[hero.GetHeroLevelCapIndex()];
            if (heroStat == null)
                return 0;

            // The time is taken from the hero's current and target level, not from the throne
            // stats entry; that entry only has to be non-null.
            return WorldStats.GetInstance().GetHeroMasterTrainingTime(hero.GetLevel(), hero.GetTargetLevel()) * 1000;
        }

        public int GetChangingBoostTimeInMilliseconds()
        {
            // Choosing the first boost takes no time. With no current boost the duration is 0, so
            // the first progress query completes the switch at once.
            if (m_currentBoost == BoostType.None)
                return 0;
            BoostStats boostStat = WorldStats.GetInstance().GetBoostStats(GetLevel());
            return boostStat.GetSwitchTime() * 1000;
        }

        public int GetHeroLevelCap()
        {
            if (hero == null)
                return 0;
            return hero.GetHeroLevelCap();
        }

        public int GetHeroLevel()
        {
            if (hero == null)
                return 0;
            return hero.GetLevel();
        }



        public bool IsDestroyed()
        {
            return isDestroyed;
        }

        /// <summary>
        /// HP is set to that fraction of max HP, but the destroyed flag is cleared only at full
        /// recovery. For example, 0.5 on an 800-HP building gives 400 HP while it still counts as
        /// destroyed.
        /// </summary>
        public void RepairDamages(float recoveryPercent)
        {
            if (recoveryPercent >= 1f)
                isDestroyed = false;

            if (hp != null)
                hp.Set((int)(GetMaxHP() * recoveryPercent));
        }

        public bool IsBuilding()
        {
            return true;
        }

        public bool IsFlying()
        {
            return false;
        }

        public bool IsDefense()
        {
            // Defense status is derived from stats: any positive shooting damage qualifies.
            return GetShootingDamages() > 0;
        }

        /// <summary>
        /// A call on a building already at 0 HP does nothing. Otherwise the order is: apply
        /// modifiers, cap damage at remaining HP, subtract HP, take loot, then raise events.
        /// </summary>
        public void ReceiveDamages(int hpDamage, bool applyModifiers = true)
        {
            if (hp.Get() <= 0) // Building is already destroyed
            {
                return;
            }

            //modifiers
            if (applyModifiers)
            {
                // Modifiers multiply and truncate one after another. For example, 100 damage at a
                // 0.75 boost modifier gives 75, and a 0.9 effect modifier then gives int(67.5) =
                // 67.
                if (boostManager != null)
                    hpDamage = (int)(hpDamage * boostManager.GetReceiveDamageMod());
                if (effectManager != null)
                    hpDamage = (int)(hpDamage * effectManager.GetReceiveDamageMod());
            }

            // Damage actually applied is capped at current HP, so HP never goes below zero.
            int reallyTakenHPDamages = hp.Get() <= hpDamage ? hp.Get() : hpDamage;

            // increase lootable and decrease HP
            hp.Set(hp.Get() - reallyTakenHPDamages);

            // If there's still some loots to be looted from this building
            if (IsLootable() && reallyTakenHPDamages > 0)
            {
                // HP has already been lowered at this point. If the hit destroyed the building,
                // GetLootBasedOnDamages sees 0 HP and returns all loot not yet taken, so whatever
                // rounding left behind is handed out on the final blow.
                int looting = GetLootBasedOnDamages(hpDamage);
                quantity.Set(quantity.Get() - looting);
                lootedQuantity.Set(lootedQuantity.Get() + looting);

                // Network
                if (LootStolenEvent != null)
                    LootStolenEvent(hpDamage, looting, GetProductionType());
            }

            if (DamageReceivedEvent != null)
                DamageReceivedEvent();

            // BuildingDestroyedEvent fires before isDestroyed is set, so its listeners still see
            // IsDestroyed() return false.
            if (hp.Get() <= 0)// destroyed
            {
                if (BuildingDestroyedEvent != null)
                    BuildingDestroyedEvent(this);
                isDestroyed = true;
            }
        }

        /// <summary>
        /// Sets the destroyed condition directly: no loot is taken and no events are raised.
        /// </summary>
        public void MakeBuildingDestroyed()
        {
            hp.Set(0);
            isDestroyed = true;
        }

        /// <summary>
        /// Damage is the stats damage times the per-target multiplier, rounded, then scaled by the
        /// boost damage and critical modifiers and by the effect modifier, with truncation after
        /// each step. A Troop target with Reflection turns the hit back on this building instead.
        /// </summary>
        public void Attack(IAttackable target)
        {
            int shootingDamages = Mathf.RoundToInt(GetShootingDamages() * GetDamageMultiplicator(target as Troop));
			if (type == BuildingStats.TYPE_LOKIS_LENS && (target as Troop).Effects.IsActive(TroopEffectType.RadiationProtection)) {
				shootingDamages = 0;
			}
            if (boostManager != null)
                shootingDamages = (int)(shootingDamages * boostManager.GetShootingDamageMod() * boostManager.GetCriticalDamageMod());
            if (effectManager != null)
                shootingDamages = (int)(shootingDamages * effectManager.GetShootingDamageMod());
            
            // The reflected amount is scaled by the troop's multiplier and applied through
            // ReceiveDamages on this building, with this building's own receive modifiers. The
            // blink effect is shown only when there is an effect manager and a battle context.
            if (target is Troop && (target as Troop).Effects.IsActive(TroopEffectType.Reflection)) {

                if (HasEffectManager () && GameManager.GetBattleContext() != null) {
                    Effects.Activate (BuildingEffectType.ReflectionBlink,
                        GameManager.GetBattleContext ().frameNumber);
                }

                shootingDamages = (int)(shootingDamages * (target as Troop).Effects.ReflectedDamageMultiplier);
                ReceiveDamages(shootingDamages);
            } else {
                target.ReceiveDamages (shootingDamages);
            }
            
        }
        /// <summary>
        /// Per-pairing multipliers: type 29 against troop type 13 gives 2, type 35 against a Hero
        /// gives 3, type 10 against troop type 14 gives 40. Type 41 against any non-tank uses its
        /// weapon speed as the multiplier. Every other pairing gives 1.
        /// </summary>
        private float GetDamageMultiplicator(Troop target)
        {
            if (IsInvisibleTower() && target.GetType() == TroopStats.TROOP_TYPE_PIG_TANK)
                return 2f;
            else if (type == BuildingStats.TYPE_LOKIS_LENS && target is Hero)
                return 3f;
            else if (type == BuildingStats.TYPE_CANON && target.type == TroopStats.TROOP_TYPE_UNDEAD)
				return 40f;
            else if (type == BuildingStats.TYPE_MOLE_TRAP && !target.IsTank())
                return GetWeaponSpeed();

            return 1f;
        }
        #endregion

        #region BuildingAction
        /// <summary>
        /// Starts only from Normal. The artifact's Build modifier is applied after the timestamp is
        /// set, because IncreaseSkippedActionTime measures from that timestamp.
        /// </summary>
        public void StartBuild(AccelerationArtifact artifact)
        {
            if (state == BuildingState.Normal)
            {
                state = BuildingState.Building;
                actionStartedTimestampInMilliseconds = GameManager.GetTimeNowInMiliseconds();
                skippedActionTimeInMilliseconds = 0;
                
                // A zero build time, as for obstacles, puts the state straight back to Normal, so
                // no timer runs and no completion event fires.
                if (GetTotalTimeToCompleteActionInMilliseconds() <= 0)
                    state = BuildingState.Normal; // corner case, building is an obstacle

                if (artifact == null)
                    return;

                IncreaseSkippedActionTime(
                    artifact.GetExpirationTimeMillis(),
                    artifact.GetTimeModifier(AccelerationArtifact.AccType.Build));
            }
        }

        /// <summary>
        /// May also start from Training or TrainingPaused. During the upgrade, queue space reads as
        /// 0, and when it completes ResumeTraining puts the camp back into Training if its queue is
        /// not empty.
        /// </summary>
        public void StartUpgrade(AccelerationArtifact artifact)
        {
            if (state == BuildingState.Normal || state == BuildingState.Training || state == BuildingState.TrainingPaused)
            {
                state = BuildingState.Upgrading;
                actionStartedTimestampInMilliseconds = GameManager.GetTimeNowInMiliseconds();
                skippedActionTimeInMilliseconds = 0;
                
                if (artifact == null)
                    return;

                IncreaseSkippedActionTime(
                    artifact.GetExpirationTimeMillis(),
                    artifact.GetTimeModifier(AccelerationArtifact.AccType.Build));
            }
        }

        /// <summary>
        /// Hero training, like troop upgrades, uses the artifact's Upgrade modifier, not its Build
        /// modifier.
        /// </summary>
        public void StartTrainingHeroBasic(AccelerationArtifact artifact)
        {
            if (state == BuildingState.Normal)
            {
                state = BuildingState.TrainingHeroBasic;
                actionStartedTimestampInMilliseconds = GameManager.GetTimeNowInMiliseconds();
                skippedActionTimeInMilliseconds = 0;

                if (artifact == null)
                    return;

                IncreaseSkippedActionTime(
                    artifact.GetExpirationTimeMillis(),
                    artifact.GetTimeModifier(AccelerationArtifact.AccType.Upgrade));
            }
        }

        public void StartTrainingHeroMaster(AccelerationArtifact artifact)
        {
            if (state == BuildingState.Normal)
            {
                state = BuildingState.TrainingHeroMaster;
                actionStartedTimestampInMilliseconds = GameManager.GetTimeNowInMiliseconds();
                skippedActionTimeInMilliseconds = 0;

                if (artifact == null)
                    return;

                IncreaseSkippedActionTime(
                    artifact.GetExpirationTimeMillis(),
                    artifact.GetTimeModifier(AccelerationArtifact.AccType.Upgrade));
            }
        }

        /// <summary>
        /// Starts only from Normal and takes no artifact, so the delete timer is never accelerated
        /// when it starts.
        /// </summary>
        public void StartDelete()
        {
            if (state == BuildingState.Normal)
            {
                state = BuildingState.Deleting;
                actionStartedTimestampInMilliseconds = GameManager.GetTimeNowInMiliseconds();
                skippedActionTimeInMilliseconds = 0;
            }
        }

        /// <summary>
        /// Credits part of the remaining time as already elapsed. The skip ratio is m/(1+m), and
        /// the window runs from max(start, now) to whichever comes first, action end or artifact
        /// expiry. Example: m = 1 gives a ratio of 0.5; a 60000 ms action started now with an
        /// artifact expiring in 30000 ms yields a window of 30000 and a skip of 15000.
        /// </summary>
        private void IncreaseSkippedActionTime(long artifactExpirationTime, float effectModifier)
        {
            if (effectModifier == 0)
                return;

            long totalActionTime = LongMin(
                (long)GetTotalTimeToCompleteActionInMilliseconds() + actionStartedTimestampInMilliseconds,
                artifactExpirationTime);

            long beginTime = LongMax(actionStartedTimestampInMilliseconds, GameManager.GetTimeNowInMiliseconds());

            float skipProportion = effectModifier / (1f + effectModifier);

            // Reset timestamp
            actionStartedTimestampInMilliseconds -= skippedActionTimeInMilliseconds;

            // Add timestamp as if we were to pause it
            skippedActionTimeInMilliseconds = (long)((totalActionTime - beginTime) * skipProportion);
        }

        /// <summary>
        /// Recomputes the skip from the time the action ran while the artifact was active, times
        /// m/(1+m), and replaces the stored skip with it.
        /// </summary>
        private void ReduceSkippedActionTime(long artifactActivationTime, long artifactExpirationTime, float effectModifier)
        {
            float skipProportion = effectModifier / (1f + effectModifier);

            long actionTimeRun = GameManager.GetTimeNowInMiliseconds() - LongMax(artifactActivationTime, actionStartedTimestampInMilliseconds);

            long skippedTimeToRemove = (long)(actionTimeRun * skipProportion);

            // A negative value, which occurs when the activation time is in the future, leaves the
            // stored skip unchanged.
            if (skippedTimeToRemove < 0) return;

            skippedActionTimeInMilliseconds = skippedTimeToRemove;
        }

        private long LongMin(long a, long b)
        {
            return a < b ? a : b;
        }

        private long LongMax(long a, long b)
        {
            return a > b ? a : b;
        }

        /// <summary>
        /// A Build modifier only affects Building or Upgrading, and when it applies it returns
        /// early, so the Upgrade modifier is not applied as well. An Upgrade modifier affects troop
        /// upgrades and both kinds of hero training. Artifacts flagged new or special, and
        /// non-acceleration artifacts, are ignored.
        /// </summary>
        public void ApplyArtifactEffects(Artifact artifact)
        {
            if (artifact == null || artifact.IsNew() || artifact.IsSpecial()) return;

            if (artifact is AccelerationArtifact)
            {
                AccelerationArtifact acc = artifact as AccelerationArtifact;
                float buildingEffect = acc.GetTimeModifier(AccelerationArtifact.AccType.Build);
                float upgradeEffect = acc.GetTimeModifier(AccelerationArtifact.AccType.Upgrade);

                if (buildingEffect > 0)
                {
                    if (state == BuildingState.Building || state == BuildingState.Upgrading)
                    {
                        IncreaseSkippedActionTime(artifact.GetExpirationTimeMillis(), buildingEffect);
                        return;
                    }
                }

                if (upgradeEffect > 0)
                {
                    if (state == BuildingState.UpgradingTroop || state == BuildingState.TrainingHeroBasic || state == BuildingState.TrainingHeroMaster)
                        IncreaseSkippedActionTime(artifact.GetExpirationTimeMillis(), upgradeEffect);
                }

                return;
            }
        }

        /// <summary>
        /// Undoes acceleration with the same state rules as ApplyArtifactEffects. A production
        /// artifact instead banks the extra time it produced into
        /// skippedProductionTimeInMilliseconds, so that output survives after the artifact is gone.
        /// </summary>
        public void RemoveArtifactEffects(Artifact artifact)
        {
            if (artifact == null || artifact.IsNew() || artifact.IsSpecial()) return;

            if (artifact is AccelerationArtifact)
            {
                AccelerationArtifact acc = artifact as AccelerationArtifact;
                float buildingEffect = acc.GetTimeModifier(AccelerationArtifact.AccType.Build);
                float upgradeEffect = acc.GetTimeModifier(AccelerationArtifact.AccType.Upgrade);
                if (buildingEffect > 0)
                {
                    if (state == BuildingState.Building || state == BuildingState.Upgrading)
                    {
                        ReduceSkippedActionTime(
                            artifact.GetActivationTimeMillis(),
                            artifact.GetExpirationTimeMillis(),
                            buildingEffect);
                        return;
                    }
                }

                if (upgradeEffect > 0)
                {
                    if (state == BuildingState.UpgradingTroop || state == BuildingState.TrainingHeroBasic || state == BuildingState.TrainingHeroMaster)
                        ReduceSkippedActionTime(
                            artifact.GetActivationTimeMillis(),
                            artifact.GetExpirationTimeMillis(),
                            upgradeEffect);
                }

                return;
            }

            if (artifact is ProductionArtifact)
            {
                ProductionArtifact prod = artifact as ProductionArtifact;
                float productionEffect = prod.GetProductionBonus(GetProductionType());
                if (productionEffect > 0)
                {
                    long skipAdd = GetProductionTimeSkippedMillis(prod);
                    skippedProductionTimeInMilliseconds += skipAdd;
                }
            }
        }

        /// <summary>
        /// Starts only from Normal. The chosen boost waits in m_nextBoost, and GetBoostType reports
        /// None until the switch completes.
        /// </summary>
        public void StartChangingBoost(BoostType nextBoost)
        {
            if (state == BuildingState.Normal)
            {
                state = BuildingState.SwitchingBoost;
                m_nextBoost = nextBoost;
                actionStartedTimestampInMilliseconds = GameManager.GetTimeNowInMiliseconds();
                skippedActionTimeInMilliseconds = 0;
            }
        }

        /// <summary>
        /// TrainingPaused, Normal, Deleted and Building-with-no-timer count as idle. The time
        /// getters return 0 for them and never trigger completion.
        /// </summary>
        public bool HasActionInProgress()
        {
            return state == BuildingState.Deleting || state == BuildingState.Building ||
                state == BuildingState.Upgrading || state == BuildingState.Training ||
                state == BuildingState.UpgradingTroop || state == BuildingState.TrainingHeroBasic || state == BuildingState.SwitchingBoost
                || state == BuildingState.TrainingHeroMaster;
        }

        public bool IsUpgradingOrBuildingOrDeletingOrTrainingHero()
        {
            return state == BuildingState.Deleting || state == BuildingState.Building ||
                state == BuildingState.Upgrading || state == BuildingState.TrainingHeroBasic || state == BuildingState.SwitchingBoost ||
                state == BuildingState.TrainingHeroMaster;
        }

        /// <summary>
        /// Chooses the duration for the current state. Any state not listed, including Building and
        /// Normal, falls back to the build time. Returns -1 for Training with an empty queue or
        /// UpgradingTroop without a stat; the progress getter treats that as already complete.
        /// </summary>
        private float GetTotalTimeToCompleteActionInMilliseconds()
        {
            return state == BuildingState.Upgrading ? GetUpgradeTimeInMilliseconds() :
                (state == BuildingState.Deleting ? GetDeleteTimeInMilliseconds() :
                (state == BuildingState.Training ? GetNextTrainingTimeInMilliseconds() :
                (state == BuildingState.UpgradingTroop ? GetTroopUpgradingTimeInMilliseconds() :
                (state == BuildingState.TrainingHeroBasic ? GetTrainingHeroBasicTimeInMilliseconds() :
                (state == BuildingState.SwitchingBoost ? GetChangingBoostTimeInMilliseconds() :
                (state == BuildingState.TrainingHeroMaster ? GetTrainingHeroMasterTimeInMilliseconds() :
                GetBuildTimeInMilliseconds()))))));
        }

        public bool CanActionBeAccelerated()
        {
            return GetTotalTimeToCompleteActionInMilliseconds() > 0;
        }

        /// <summary>
        /// Has a side effect: once progress reaches 1 it completes the action. Example: total 10000
        /// ms, started 4000 ms ago, skip 1000 gives 0.5. A total of 0 or less yields 1 and
        /// completes immediately.
        /// </summary>
        public float GetCurrentActionProgress()
        {
            if (HasActionInProgress())
            {
                long timeElapsed = GameManager.GetTimeNowInMiliseconds() - actionStartedTimestampInMilliseconds + skippedActionTimeInMilliseconds;
                float totalTimeInMilliseconds = GetTotalTimeToCompleteActionInMilliseconds();
                float percentageDone = totalTimeInMilliseconds > 0 ? timeElapsed / totalTimeInMilliseconds : 1;
                if (percentageDone >= 1)
                {
                    UpdateBuildingStateAfterActionIsComplete();
                    return 1;
                }
                else
                    return percentageDone;
            }
            return 0;
        }

        /// <summary>
        /// The cast to int happens before dividing by 1000, and integer division truncates toward
        /// zero. An overrun under one second therefore gives 0 without completing; only a larger
        /// overrun triggers completion here.
        /// </summary>
        public int GetCurrentActionTimeLeftInSeconds()
        {
            if (HasActionInProgress())
            {
                float totalTimeInMilliseconds = GetTotalTimeToCompleteActionInMilliseconds();
                int timeLeftInSeconds = (int)(totalTimeInMilliseconds - (GameManager.GetTimeNowInMiliseconds() - actionStartedTimestampInMilliseconds + skippedActionTimeInMilliseconds)) / 1000;
                if (timeLeftInSeconds < 0)
                {
                    UpdateBuildingStateAfterActionIsComplete();
                    return 0;
                }
                else
                    return timeLeftInSeconds;
            }
            return 0;
        }

        /// <summary>
        /// Same calculation in milliseconds, so completion is triggered on any overrun.
        /// </summary>
        public int GetCurrentActionTimeLeftInMilliSeconds()
        {
            if (HasActionInProgress())
            {
                float totalTimeInMilliseconds = GetTotalTimeToCompleteActionInMilliseconds();
                int timeLeftInMilliSeconds = (int)(totalTimeInMilliseconds - (GameManager.GetTimeNowInMiliseconds() - actionStartedTimestampInMilliseconds + skippedActionTimeInMilliseconds));
                if (timeLeftInMilliSeconds < 0)
                {
                    UpdateBuildingStateAfterActionIsComplete();
                    return 0;
                }
                else
                    return timeLeftInMilliSeconds;
            }
            return 0;
        }

        /// <summary>
        /// Reads the remaining time without ever completing the action, for callers that must not
        /// change state.
        /// </summary>
        public int GetCurrentActionTimeLeftInSecondsWithoutUpdate()
        {
            if (HasActionInProgress())
            {
                long totalTimeInMilliseconds = (long)GetTotalTimeToCompleteActionInMilliseconds();
                if (GameManager.GetTimeNowInMiliseconds() - actionStartedTimestampInMilliseconds + skippedActionTimeInMilliseconds < totalTimeInMilliseconds)
                {
                    return (int)(totalTimeInMilliseconds - (GameManager.GetTimeNowInMiliseconds() - actionStartedTimestampInMilliseconds + skippedActionTimeInMilliseconds)) / 1000;
                }

                return 0;
            }
            return 0;
        }

        /// <summary>
        /// Applies the outcome of the action that just finished, using the state it finished in,
        /// and raises that state's event. It is reached from the progress and time-left getters and
        /// from AccelerateCurrentAction.
        /// </summary>
        private void UpdateBuildingStateAfterActionIsComplete()
        {
            if (state == BuildingState.Deleting)
            {
                // In the "Editor" scene, or for props, trees and graves, deletion removes the
                // building. Any other building goes back to Normal and stays on the map.
                if (Application.loadedLevelName == "Editor" || IsUndeadPropOrTreeOrGrave())
                {
                    state = BuildingState.Deleted;
                    if (BuildingDeletedEvent != null)
                        BuildingDeletedEvent(this);
                }
                else
                {
                    state = BuildingState.Normal;
                }
            }
            else if (state == BuildingState.Building || state == BuildingState.Upgrading)
            {
                // Upgrade completion raises the level, reloads stats and restores full HP for the
                // new level unless the building is marked destroyed.
                if(state == BuildingState.Upgrading)
                {
                    level.Set(GetLevel()+1);
                    stats = WorldStats.GetInstance().GetBuildingStats(type, GetLevel());
                    hp = new IntProtected(isDestroyed ? 0 : GetMaxHP());
                }

                state = BuildingState.Normal;
                if (IsTrainingCamp())
                {
                    ResumeTraining();
                }

                if (BuildingBuiltEvent != null)
                    BuildingBuiltEvent(this);
            }
            else if (state == BuildingState.Training)
            {
                // With troops queued, the state stays Training and the queue is not changed here;
                // only TroopTrainedEvent is raised with the head troop's type. An empty queue
                // returns the camp to Normal.
                if (trainingQueue.Count > 0)
                {
                    if (TroopTrainedEvent != null)
                        TroopTrainedEvent(this, trainingQueue[0][0].Get());
                }
                else
                {
                    state = BuildingState.Normal;
                }
            }
            else if (state == BuildingState.UpgradingTroop)
            {
                if (currentUpgradeStat != null)
                {
                    if (TroopUpgradedEvent != null)
                        TroopUpgradedEvent(currentUpgradeStat);
                    currentUpgradeStat = null;
                }

                state = BuildingState.Normal;
            }
            else if (state == BuildingState.TrainingHeroBasic)
            {
                // The state is reset before raising the level cap, so listeners of
                // HeroTrainedBasicEvent see a Normal building.
                state = BuildingState.Normal;
                
                if(hero!= null)
                    hero.IncrementHeroLevelCapIndex();

                if (HeroTrainedBasicEvent != null)
                    HeroTrainedBasicEvent(this);
            }
            else if (state == BuildingState.SwitchingBoost)
            {
                state = BuildingState.Normal;
                m_currentBoost = m_nextBoost;
                m_nextBoost = BoostType.None;
                
                if (BoostChangedEvent != null)
                    BoostChangedEvent(this);
            }
            else if (state == BuildingState.TrainingHeroMaster)
            {
                state = BuildingState.Normal;

                if (hero != null)
                    hero.IncreaseHeroLevelByTraining();

                if (HeroTrainedMasterEvent != null)
                    HeroTrainedMasterEvent(this);
            }
        }

        /// <summary>
        /// Completes the current action at once through the normal completion path. Gem trees are
        /// flagged first, so the deletion outcome can tell an accelerated removal apart.
        /// </summary>
        public void AccelerateCurrentAction()
        {
            if (IsTreeWithGems(this))
                treeDeleteAccelerated = true;
            UpdateBuildingStateAfterActionIsComplete();
        }

        /// <summary>
        /// Drops any pending boost and skip credit and sets Normal without applying any result. A
        /// training camp returns to Training if troops remain queued.
        /// </summary>
        public void CancelCurrentAction()
        {
            state = BuildingState.Normal;
            m_nextBoost = BoostType.None;
            skippedActionTimeInMilliseconds = 0;

            if (IsTrainingCamp())
            {
                ResumeTraining();
            }

            if (BuildingCancelEvent != null)
                BuildingCancelEvent(this);
        }
        public long GetActionStartedTimestampInMilliseconds() { return actionStartedTimestampInMilliseconds; }
        public long GetLastCollectedTimestampInMilliseconds() { return lastCollectedTimestampInMilliseconds; }
        #endregion

        #region Building ForgeSpecificFunctions
        public bool IsForge() { return type == BuildingStats.TYPE_FORGE; }

        /// <summary>
        /// The upgrade stat is kept until completion. It sets the action's duration and is passed
        /// to TroopUpgradedEvent.
        /// </summary>
        public void StartTroopUpgrade(UpgradeStats upgradeStat, AccelerationArtifact artifact)
        {
            if (state == BuildingState.Normal)
            {
                this.currentUpgradeStat = upgradeStat;
                state = BuildingState.UpgradingTroop;
                actionStartedTimestampInMilliseconds = GameManager.GetTimeNowInMiliseconds();
                skippedActionTimeInMilliseconds = 0;

                if (artifact == null)
                    return;

                IncreaseSkippedActionTime(
                    artifact.GetExpirationTimeMillis(),
                    artifact.GetTimeModifier(AccelerationArtifact.AccType.Upgrade));
            }
        }

        /// <summary>
        /// -1 makes the total duration non-positive, so a forge without a stat completes on the
        /// next progress query.
        /// </summary>
        private float GetTroopUpgradingTimeInMilliseconds()
        {
            if (IsForge() && currentUpgradeStat != null)
            {
                return currentUpgradeStat.GetUpgradeTimeInSeconds() * 1000;
            }
            return -1;
        }
        #endregion

        #region Building TrainingCampSpecificFunctions
        public bool IsTrainingCamp() { return type == BuildingStats.TYPE_TRAIN_CAMP || type == BuildingStats.TYPE_NECTAR_TAVERN; }

        public List<IntProtected[]> GetTrainingQueue() { return trainingQueue; }

        public UpgradeStats GetCurrentUpgradeStat() { return currentUpgradeStat; }

        /// <summary>Whether a troop of the type fits in the space the training queue leaves.</summary>
        public bool HasTrainingSpaceFor(int type)
        {
            return GetTrainingQueueSpaceUsage() + WorldStats.GetInstance().GetTroopStats(type).GetSize() <= GetCapacity();
        }

        /// <summary>
        /// Entering Training from Normal restarts the timer. A camp already training keeps its
        /// running timer while troops are added.
        /// </summary>
        public bool StartTraining(int type, bool prioritied = false)
        {
            if (IsTrainingCamp())
            {
                if (state == BuildingState.Normal)
                {
                    state = BuildingState.Training;
                    actionStartedTimestampInMilliseconds = GameManager.GetTimeNowInMiliseconds();
                }

                if (!HasTrainingSpaceFor(type))
                    return false;

                // One entry per troop type: a repeat increments the existing count. With
                // prioritied the entry moves to the head, which becomes the troop currently timed.
                for (int i = 0; i < trainingQueue.Count; i++)
                {
                    if (trainingQueue[i][0].Get() == type)
                    {
                        trainingQueue[i][1].Set(trainingQueue[i][1].Get() + 1);
                        if (prioritied)
                        {
                            var elt = trainingQueue[i];
                            trainingQueue.RemoveAt(i);
                            trainingQueue.Insert(0, elt);
                        }
                        return true;
                    }
                }

                IntProtected[] trainingPair = { new IntProtected(type), new IntProtected(1) };
                if (prioritied)
                    trainingQueue.Insert(0, trainingPair);
                else
                    trainingQueue.Add(trainingPair);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the state unconditionally. The paused state is outside HasActionInProgress, so the
        /// timer getters stop reporting and cannot complete it.
        /// </summary>
        public void PauseTraining()
        {
            state = BuildingState.TrainingPaused;
        }

        /// <summary>
        /// Resumes only from Paused or Normal, and only when the queue is not empty. The start
        /// timestamp is left untouched.
        /// </summary>
        public void ResumeTraining()
        {
            if (IsTrainingCamp())
            {
                if (state == BuildingState.TrainingPaused || state == BuildingState.Normal)
                {
                    if (trainingQueue != null)
                    {
                        if (trainingQueue.Count > 0)
                        {
                            state = BuildingState.Training;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The head entry counts one troop fewer, since its remaining time comes from the running
        /// action. Example: head 3 x 20 s, next 2 x 30 s, 5 s left gives 40 + 60 + 5 = 105. The
        /// final call can complete the current action.
        /// </summary>
        public int GetTotalTrainingTimeLeftInSeconds()
        {
            if (IsTrainingCamp())
            {
                int totalTimeLeftInSeconds = 0;
                for (int i = 0; i < trainingQueue.Count; i++)
                {
                    TroopStats trainingTroopStat = WorldStats.GetInstance().GetTroopStats(trainingQueue[i][0].Get());
                    totalTimeLeftInSeconds += trainingTroopStat.GetTrainingTimeInSeconds() * (trainingQueue[i][1].Get() - (i == 0 ? 1 : 0));
                }
                totalTimeLeftInSeconds += GetCurrentActionTimeLeftInSeconds();
                return totalTimeLeftInSeconds;
            }
            return 0;
        }

        /// <summary>
        /// Sums size times count. Example: 4 troops of size 2 plus 3 of size 5 use 23.
        /// </summary>
        public int GetTrainingQueueSpaceUsage()
        {
            if (IsTrainingCamp() && state != BuildingState.Upgrading)
            {
                int trainingQueueSpaceUsage = 0;
                for (int i = 0; i < trainingQueue.Count; i++)
                {
                    TroopStats trainingTroopStat = WorldStats.GetInstance().GetTroopStats(trainingQueue[i][0].Get());
                    trainingQueueSpaceUsage += trainingTroopStat.GetSize() * trainingQueue[i][1].Get();
                }
                return trainingQueueSpaceUsage;
            }
            return 0;
        }

        public bool IsTroopInTrainingQueue(int type)
        {
            if (IsTrainingCamp())
            {
                for (int i = 0; i < trainingQueue.Count; i++)
                {
                    if (trainingQueue[i][0].Get() == type)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes one troop of this type. If it was the head, the start timestamp can be moved
        /// forward by the head's training time so the next troop's timer continues without a gap.
        /// When the queue empties, the camp returns to Normal.
        /// </summary>
        public void RemoveTroopFromTrainingQueue(int type, bool increaseTimeStamp)
        {
            if (IsTrainingCamp())
            {
                for (int i = 0; i < trainingQueue.Count; i++)
                {
                    if (trainingQueue[i][0].Get() == type)
                    {
                        // Read before the count changes, because removing the entry can change
                        // which troop is at the head.
                        int nextTrainingTimeInMilliseconds = GetNextTrainingTimeInMilliseconds();
                        trainingQueue[i][1].Set(trainingQueue[i][1].Get() - 1);
                        if (trainingQueue[i][1].Get() <= 0)
                        {
                            trainingQueue.RemoveAt(i);
                        }

                        if (i == 0)
                        {
                            if (trainingQueue.Count > 0)
                            {
                                if (increaseTimeStamp)
                                    actionStartedTimestampInMilliseconds += nextTrainingTimeInMilliseconds;
                            }
                            else
                                state = BuildingState.Normal;
                        }
                    }
                }
            }
        }

        private int GetNextTrainingTimeInMilliseconds()
        {
            if (IsTrainingCamp() && trainingQueue.Count > 0)
            {
                TroopStats trainingTroopStat = WorldStats.GetInstance().GetTroopStats(trainingQueue[0][0].Get());
                return trainingTroopStat == null ? -1 : trainingTroopStat.GetTrainingTimeInSeconds() * 1000;
            }
            return -1;
        }
        #endregion

        #region TroopGathererIHallOfAncestorsSpecificFunctions

        public bool IsTroopGatherer() { return type == BuildingStats.TYPE_TROUP_GATHERER; }
        public bool IsHallOfAncestors() { return type == BuildingStats.TYPE_HALL_OF_ANCESTORS;  }
        public bool IsLokisSon() { return type == BuildingStats.TYPE_LOKIS_SON; }

        public bool IsPlacedOnEdge()
        { return IsTroopGatherer() || IsHallOfAncestors() || IsLokisSon(); }

        public bool IsTooBigForCorners()
        { return IsHallOfAncestors() || IsLokisSon(); }

        public List<Troop> GetStoredTroops() { return troopsStored; }

        /// <summary>
        /// Sums the sizes of stored troops. Only gatherers report usage; guild houses and bunkers
        /// use GetGuildHouseSpaceUsage.
        /// </summary>
        public int GetTroopBoatSpaceUsage()
        {
            if (IsTroopGatherer())
            {
                int troopBoatSpaceUsage = 0;
                foreach (Troop troop in troopsStored)
                {
                    troopBoatSpaceUsage += troop.GetSize();
                }
                return troopBoatSpaceUsage;
            }
            return 0;
        }

        /// <summary>
        /// Admits a troop while usage is below capacity, without checking that this troop fits, and
        /// always admits size-0 troops. For example, capacity 20 with usage 19 accepts a size-5
        /// troop.
        /// </summary>
        public bool StoreTroop(Troop troop)
        {
            if (IsTroopGatherer())
            {
                int spaceUsage = GetTroopBoatSpaceUsage();
                if (spaceUsage < GetCapacity() || troop.GetSize() == 0)
                {
                    // add troop to boat
                    int type = troop.GetType();
                    troopsCountCache[type] = (!troopsCountCache.ContainsKey(type)) ? 1 : troopsCountCache[type] + 1;
                    troopsStored.Add(troop);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A type of -1 releases the first stored troop of any type. Returning right after Remove
        /// ends the enumeration, so the list is not changed while it is being iterated.
        /// </summary>
        public Troop ReleaseTroop(int type)
        {
            if (IsTroopGatherer())
            {
                if (troopsStored != null)
                {
                    foreach (Troop troop in troopsStored)
                    {
                        if (troop.GetType() == type || type == -1)
                        {
                            troopsStored.Remove(troop);
						    troopsCountCache[troop.GetType()]--; // warning: works only if no mega archers on board
                            return troop;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Releases by reference, matching the exact Troop instance rather than its type.
        /// </summary>
        public Troop ReleaseTroop(Troop troop)
        {
            if (IsTroopGatherer())
            {
                if (troopsStored != null)
                {
                    foreach (Troop t in troopsStored)
                    {
                        if (t == troop)
                        {
                            troopsStored.Remove(t);
                            troopsCountCache[t.GetType()]--; // warning: works only if no mega archers on board
                            return t;
                        }
                    }
                }
            }

            return null;
        }

        public int GetTotalTroopsCount()
        {
            return troopsStored == null ? 0 : troopsStored.Count;
        }

        /// <summary>
        /// Troop type 17 never counts, and type 16 counts only when isMission is true.
        /// </summary>
        public int GetTotalTroopsCountThatCanFight(bool isMission)
        {
            int count = 0;
            if (troopsStored != null)
            {
                foreach (Troop troop in troopsStored)
                {
                    if (!isMission && troop.type == TroopStats.TROOP_TYPE_LOKI)
                        continue;
                    else if (troop.GetType() == TroopStats.TROOP_TYPE_TRUMPETER)
                        continue;
                    else
                        count++;
                }
            }
            return count;
        }

        public Dictionary<int, int> GetTroopsCountPerType()
        {
            return troopsCountCache;
        }

        /// <summary>
        /// Zero or negative keys are collected first and removed afterwards, because removing from
        /// a Dictionary while enumerating its keys throws.
        /// </summary>
        public void CleanTroopCount()
        {
            var emptyCount = new List<int>();
            if (troopsCountCache != null)
            {
                foreach (int type in troopsCountCache.Keys)
                {
                    if (troopsCountCache[type] <= 0)
                    {
                        emptyCount.Add(type);
                    }
                }
                for(int i=0; i<emptyCount.Count; i++)
                {
                    troopsCountCache.Remove(emptyCount[i]);
                }
            }
        }

        // Same as StoreTroop - since no capacity issue for the moment
        public bool StoreGuildTroop(Troop troop)
        {
            if (IsGuildHouse() || IsBunker())
            {
                // add troop to boat
                int type = troop.GetType();
                troopsCountCache[type] = (!troopsCountCache.ContainsKey(type)) ? 1 : troopsCountCache[type] + 1;
                troopsStored.Add(troop);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Releases the first troop matching the type, or any troop when the type is -1, without
        /// updating troopsCountCache.
        /// </summary>
        public Troop ReleaseGuildTroop(int type)
        {
            if (IsGuildHouse() || IsBunker())
            {
                foreach (Troop troop in troopsStored)
                {
                    if (troop.GetType() == type || type == -1)
                    {
                        troopsStored.Remove(troop);
                        return troop;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Picks troops greedily in stored order, skipping any that do not fit the remaining space.
        /// Example: space 10 with sizes 5, 8, 3 sends 5 and 3 and leaves 2. Removal waits until the
        /// scan ends, because a List cannot change during foreach.
        /// </summary>
        public List<Troop> GiveReinforcement(int maxCapacityOfBunkerRequesting)
        {
            List<Troop> reinforcementWillBeSent = new List<Troop>();
            if (IsGuildHouse())
            {
                foreach (Troop troop in troopsStored)
                {
                    // First in, first out
                    if (troop.GetSize() <= maxCapacityOfBunkerRequesting)
                    {
                        maxCapacityOfBunkerRequesting -= troop.GetSize();
                        reinforcementWillBeSent.Add(troop);
                    }
                }

                foreach (var troop in reinforcementWillBeSent)
                    troopsStored.Remove(troop);
            }

            return reinforcementWillBeSent;
        }

        public int GetGuildHouseSpaceUsage()
        {
            if (IsGuildHouse() || IsBunker())
            {
                int troopBoatSpaceUsage = 0;
                foreach (Troop troop in troopsStored)
                {
                    troopBoatSpaceUsage += troop.GetSize();
                }
                return troopBoatSpaceUsage;
            }
            return 0;
        }

        #endregion

        #region Functions For Resource Generator/Container
        /// <summary>
        /// Any building with a positive production rate counts as a factory.
        /// </summary>
        public bool IsFactory() { return GetProductionRatePerHour() > 0; }
        /// <summary>
        /// Type 1 counts as a container alongside types 4, 5 and 31.
        /// </summary>
        public bool IsResourceContainer() { return type == BuildingStats.TYPE_BEER_CONTAINER || type == BuildingStats.TYPE_GOLD_CONTAINER || type == BuildingStats.TYPE_NECTAR_CONTAINER || type == BuildingStats.TYPE_TOWNHALL; }

        public bool IsContainerFull() { return quantity.Get() >= GetCapacity(); }

        /// <summary>
        /// Extra production time from an artifact is the overlap of its active period with the
        /// current collection window, times its bonus. Example: bonus 1 over a 1-hour overlap adds
        /// 3600000 ms, doubling that hour's output.
        /// </summary>
        private long GetProductionTimeSkippedMillis(ProductionArtifact artifact)
        {
            if (artifact == null || artifact.IsNew() || artifact.IsSpecial()) return 0;

            float productionEffect = artifact.GetProductionBonus(GetProductionType());
            if (productionEffect == 0)
                return 0;

            long end = LongMin(GameManager.GetTimeNowInMiliseconds(), artifact.GetExpirationTimeMillis());
            long beg = LongMax(lastCollectedTimestampInMilliseconds, artifact.GetActivationTimeMillis());

            return (long)((end - beg) * productionEffect);
        }

        public bool IsFactoryFull(ProductionArtifact artifact) { return GetCurrentProductionQuantity(artifact) >= GetCapacity(); }

        /// <summary>
        /// Production is the stored quantity plus rate times hours since collection, including
        /// banked and artifact time, clamped to the range 0 to capacity. Example: 600 per hour for
        /// 30 minutes from 0 gives 300.
        /// </summary>
        public int GetCurrentProductionQuantity(ProductionArtifact artifact)
        {
            long skip = GetProductionTimeSkippedMillis(artifact);

            float productionTimeInHours = (GameManager.GetTimeNowInMiliseconds() - lastCollectedTimestampInMilliseconds + skippedProductionTimeInMilliseconds + skip) / 3600000f;

            int res = quantity.Get() + (int)(productionTimeInHours * GetProductionRatePerHour());

            return res >= 0 ? (res <= GetCapacity() ? res : GetCapacity()) : 0;
        }

        /// <summary>
        /// Capacity left divided by the hourly rate, in seconds. Example: 200 short at 600 per hour
        /// gives 1200.
        /// </summary>
        public int GetTimeToFillUpInSeconds(ProductionArtifact artifact)
        {
            int remainingProduction = GetCapacity() - GetCurrentProductionQuantity(artifact);
            if (remainingProduction > 0)
                return (int)(((double)remainingProduction / GetProductionRatePerHour()) * 3600.0);
            return 0;
        }

        /// <summary>
        /// Returns the clamped production and restarts the window at now. Artifact time is
        /// recomputed from the new window start, so it is not counted twice.
        /// </summary>
        public int CollectCurrentProduction(ProductionArtifact artifact)
        {
            int production = GetCurrentProductionQuantity(artifact);
            quantity.Set(0);
            lastCollectedTimestampInMilliseconds = GameManager.GetTimeNowInMiliseconds();
            skippedProductionTimeInMilliseconds = 0;
            return production;
        }

        /// <summary>
        /// Stores what fits and returns the overflow. Example: capacity 1000 holding 900, storing
        /// 250, keeps 100 and returns 150. Non-containers return the full amount.
        /// </summary>
        public int StoreCurrencyInContainer(int currencyToStore)
        {
            if (IsResourceContainer())
            {
                int capacityLeft = GetCapacity() - quantity.Get();
                int amountStored = (capacityLeft > currencyToStore) ? currencyToStore : capacityLeft;
                quantity.Set(quantity.Get() + amountStored);
                return currencyToStore - amountStored;
            }
            return currencyToStore;
        }

        /// <summary>
        /// Spends up to the stored quantity and returns the shortfall. Example: 300 stored with 500
        /// requested leaves 0 and returns 200; exactly 300 leaves 0 and returns 0.
        /// </summary>
        public int SpendCurrencyInContainer(int currencyToSpend) // return amount not spent
        {
            if (IsResourceContainer())
            {
                int amountNotSpent = (quantity.Get() > currencyToSpend) ? 0 : (currencyToSpend - quantity.Get());
                quantity.Set(quantity.Get() - ((amountNotSpent > 0) ? quantity.Get() : currencyToSpend));
                return amountNotSpent;
            }
            return currencyToSpend;
        }
        #endregion

        #region Loot Functions
        /// <summary>
        /// Any production type above the enum's zero value counts as lootable.
        /// </summary>
        public bool IsLootable() { return stats != null && stats.GetProductionType() > 0; } //Skull and bones included

        // Ratio is applied to BOTH the amount of damages done AND the loot's max HP
        // Damages are calculated "as if" (i.e. ratio not taken into account): the damages will really be applied
        // but loots returned won't be accurate. Loots will be accurate only if the AI was able to make its target
        // explode

        // lootRatio: how much of the loots of this building are accessible
        public void ComputeLootableForBattle(long battleStartTimeInMilliseconds, float lootRatio, ProductionArtifact artifact)
        {
            if (IsLootable())
            {
                if (IsFactory())
                {
                    long skip = GetProductionTimeSkippedMillis(artifact);
                    float productionTimeInHours = (battleStartTimeInMilliseconds - lastCollectedTimestampInMilliseconds + skippedProductionTimeInMilliseconds + skip) / 3600000f;
                    quantity.Set(quantity.Get() + (int)(productionTimeInHours * GetProductionRatePerHour())); // factory auto collects currency at the start of a battle and add it to its HP
                    lastCollectedTimestampInMilliseconds = battleStartTimeInMilliseconds;
                    skippedProductionTimeInMilliseconds = 0;
                }

                quantity.Set(quantity.Get() >= 0 ? (quantity.Get() >= GetCapacity() ? GetCapacity() : quantity.Get()) : 0); //assure correct quantity, empirically factory can go above capacity

                // Types 30 and 31 yield 10% of stock capped at 2500; others yield 20% capped at
                // 85000, both scaled by lootRatio. Example: 500000 stock at ratio 0.5 gives
                // min(100000, 85000) x 0.5 = 42500.
                if (type == BuildingStats.TYPE_NECTAR_CONTAINER || type == BuildingStats.TYPE_NECTAR_FACTORY)
                    lootableQuantity.Set((int)(Mathf.Min(quantity.Get() * 0.1f, 2500)* lootRatio)); //nectar extractor and its resource
                else
                    lootableQuantity.Set((int)(Mathf.Min(quantity.Get() * 0.2f, 85000) * lootRatio)); //other resource producers

                lootedQuantity.Set(0);
            }
        }

        /// <summary>
        /// For missions, factory output is discarded and the whole stored quantity becomes
        /// lootable, with no ratio or cap.
        /// </summary>
        public void ComputeLootableForMission()
        {
            if (IsLootable())
            {
                if (IsFactory())
                {
                    quantity.Set(0);
                }
                lootableQuantity.Set(quantity.Get());
                lootedQuantity.Set(0);
            }
        }

        public int GetTotalLootable() { return lootableQuantity.Get(); }
        public int GetTotalLooted() { return lootedQuantity.Get(); }

        /// <summary>
        /// A living building gives loot in proportion to damage over max HP. Example: max HP 1000,
        /// lootable 500, 100 damage gives 50. At 0 HP it returns everything not yet looted.
        /// </summary>
        public int GetLootBasedOnDamages(int hpDamage)
        {
            return hp.Get() > 0 ? hpDamage * lootableQuantity.Get() / GetMaxHP() : lootableQuantity.Get() - lootedQuantity.Get();
        }
        #endregion

        #region Multiplayer
        public void OnHeroChanged()
        {
            if (HeroChangedOnThroneEvent != null)
                HeroChangedOnThroneEvent();
        }

        public void RaiseAbilityActivatedEvent(Troop.RandomAbility ability)
        {
            if (AbilityActivatedEvent != null)
                AbilityActivatedEvent(ability);
        }
        #endregion
        #region removeThirdFromStart


        public bool IsBuilder()
        {
            return type == BuildingStats.TYPE_BUILDER;
        }
        #endregion removeThirdFromStart
        #region removeSecondFromStart

        /// <summary>
        /// Seeding makes the sequence repeatable for the same seed. GetNextRandom must not be
        /// called before this, because randGen starts null.
        /// </summary>
        public void InitRandomGenerator(int seed)
        {
            randGen= new System.Random(seed);
        }

        public double GetNextRandom()
        {
            return randGen.NextDouble();
        }
        #endregion removeSecondFromStart

        #region Serialization
        /// <summary>
        /// Writes the type, then for a real building a fixed field order, each followed by '*'. A
        /// non-camp holding no troops and no upgrade writes two zero counts and then -1*-1. Boost
        /// fields appear only for boost towers, so FromStringV01 must apply the same type test when
        /// reading.
        /// </summary>
        public void SerializeToString(StringBuilder output)
        {
            string delimiter = "*";
            output.Append(type.ToString());
            if (type > 0)
            {
                output.Append(delimiter);
                output.Append(level.Get().ToString());
                output.Append(delimiter);
                output.Append(quantity.Get().ToString());
                output.Append(delimiter);
                output.Append(((int)state).ToString());
                output.Append(delimiter);
                output.Append(lastCollectedTimestampInMilliseconds.ToString());
                output.Append(delimiter);
                output.Append(actionStartedTimestampInMilliseconds.ToString());
                output.Append(delimiter);
                output.Append((isDestroyed ? 1 : 0).ToString());
                output.Append(delimiter);
                if (trainingQueue != null)
                {
                    output.Append(trainingQueue.Count.ToString());
                    output.Append(delimiter);
                    for (int i = 0; i < trainingQueue.Count; i++)
                    {
                        output.Append(trainingQueue[i][0].Get().ToString());
                        output.Append(delimiter);
                        output.Append(trainingQueue[i][1].Get().ToString());
                        output.Append(delimiter);
                    }
                }
                else
                {
                    output.Append("0");
                    output.Append(delimiter);
                }

                // Each troop record has to take up exactly one field, because the reader parses
                // one split element per troop.
                if (troopsStored != null)
                {
                    output.Append(troopsStored.Count.ToString());
                    output.Append(delimiter);
                    foreach (Troop troop in troopsStored)
                    {
                        troop.SerializeToStringV01(output);
                        output.Append(delimiter);
                    }
                }
                else
                {
                    output.Append("0");
                    output.Append(delimiter);
                }

                if (currentUpgradeStat != null)
                {
                    output.Append(currentUpgradeStat.GetTroopType().ToString());
                    output.Append(delimiter);
                    output.Append(currentUpgradeStat.GetID().ToString());
                    output.Append(delimiter);
                }
                else
                {
                    output.Append("-1");
                    output.Append(delimiter);
                    output.Append("-1");
                    output.Append(delimiter);
                }

                output.Append(ID.ToString());
                output.Append(delimiter);

                output.Append(lives.Get().ToString());
                output.Append(delimiter);
                if (IsBoostTower())
                {
                    output.Append(((int)m_currentBoost).ToString());
                    output.Append(delimiter);
                    output.Append(((int)m_nextBoost).ToString());
                    output.Append(delimiter);
                }
                output.Append(skippedActionTimeInMilliseconds.ToString());
                output.Append(delimiter);

                output.Append(skippedProductionTimeInMilliseconds.ToString());
                output.Append(delimiter);
            }
        }

        /// <summary>
        /// Splits on '*' and reads fields in the writer's order. A type of 0 or less yields an
        /// empty tile. Trailing sections are read only when enough fields remain, so older, shorter
        /// records still load, and missing values keep their constructor defaults.
        /// </summary>
        public static Building FromStringV01(string data, int x, int y, string version)
        {
            char delimiter = '*';
            string[] buildingDataSplit = data.Split(delimiter);
            int buildingDataIndex = 0;
            int type = int.Parse(buildingDataSplit[buildingDataIndex++]);
            if (type > 0)
            {
                int level = int.Parse(buildingDataSplit[buildingDataIndex++]);//getLevel
                int quantity = int.Parse(buildingDataSplit[buildingDataIndex++]);//getQuantity
                int state = int.Parse(buildingDataSplit[buildingDataIndex++]);//getState
                // Any decimal part is cut off at '.'. The Substring receiver is read before the
                // increment inside its argument, so both refer to the same field and the index
                // advances once. Example: "1234.5" parses as 1234.
                long lastCollectedTimestampInMilliseconds = long.Parse(buildingDataSplit[buildingDataIndex].IndexOf('.') > 0 ?
                    (buildingDataSplit[buildingDataIndex].Substring(0, buildingDataSplit[buildingDataIndex++].IndexOf('.'))) : buildingDataSplit[buildingDataIndex++]);
                long actionStartedTimestampInMilliseconds = long.Parse(buildingDataSplit[buildingDataIndex].IndexOf('.') > 0 ?
                    (buildingDataSplit[buildingDataIndex].Substring(0, buildingDataSplit[buildingDataIndex++].IndexOf('.'))) : buildingDataSplit[buildingDataIndex++]);
                bool isDestroyed = int.Parse(buildingDataSplit[buildingDataIndex++]) == 1;

                // Timestamps in the future are pulled back to now, so elapsed time never comes out
                // negative.
                if (lastCollectedTimestampInMilliseconds > GameManager.GetTimeNowInMiliseconds())
                {
                    lastCollectedTimestampInMilliseconds = GameManager.GetTimeNowInMiliseconds();
                }

                if (actionStartedTimestampInMilliseconds > GameManager.GetTimeNowInMiliseconds())
                {
                    actionStartedTimestampInMilliseconds = GameManager.GetTimeNowInMiliseconds();
                }

                Building building = new Building(type, level, quantity, x, y, state, lastCollectedTimestampInMilliseconds, actionStartedTimestampInMilliseconds, isDestroyed);
                // The record ends with '*', so splitting leaves an empty last element. Requiring
                // Length > index + 1 therefore means at least one real field remains, and + 2
                // means two remain.
                if (buildingDataSplit.Length > buildingDataIndex + 1)
                {
                    int trainingQueueCount = int.Parse(buildingDataSplit[buildingDataIndex++]);
                    for (int j = 0; j < trainingQueueCount; j++)
                    {
                        IntProtected[] trainingPair = new IntProtected[3];
                        trainingPair[0] = new IntProtected(int.Parse(buildingDataSplit[buildingDataIndex++]));
                        trainingPair[1] = new IntProtected(int.Parse(buildingDataSplit[buildingDataIndex++]));
                        building.trainingQueue.Add(trainingPair);
                    }
                }

                if (buildingDataSplit.Length > buildingDataIndex + 1)
                {
                    int troopsStoredCount = int.Parse(buildingDataSplit[buildingDataIndex++]);
                    // Only types 7 and 24 get a fresh list and re-store their troops, which
                    // rebuilds troopsCountCache. For other types the troop records are parsed and
                    // discarded.
                    if (type == BuildingStats.TYPE_TROUP_GATHERER || type == BuildingStats.TYPE_GUILD_HOUSE)
                    {
                        building.troopsStored = new List<Troop>(troopsStoredCount);
                    }
                    for (int j = 0; j < troopsStoredCount; j++)
                    {
                        Troop troop = Troop.FromStringV01(buildingDataSplit[buildingDataIndex++]);
                        if (type == BuildingStats.TYPE_TROUP_GATHERER) // levelOfTroopBoat
                            building.StoreTroop(troop);
                        else if(type == BuildingStats.TYPE_GUILD_HOUSE)
							building.StoreGuildTroop(troop);
                    }
                }

                // The upgrade stat is looked up only when both stored values are non-negative, so
                // the -1 pair written for "none" leaves it null.
                if (buildingDataSplit.Length > buildingDataIndex + 2)
                {
                    int currentUpgradeStatTroopType = int.Parse(buildingDataSplit[buildingDataIndex++]);
                    int currentUpgradeStatID = int.Parse(buildingDataSplit[buildingDataIndex++]);
                    if (currentUpgradeStatTroopType >= 0 && currentUpgradeStatID >= 0)
                    {
                        building.currentUpgradeStat = WorldStats.GetInstance().GetTroopUpgradeStats(currentUpgradeStatTroopType, currentUpgradeStatID);
                    }
                }

                if (buildingDataSplit.Length > buildingDataIndex + 1)
                {
                    building.ID = int.Parse(buildingDataSplit[buildingDataIndex++]) ;
                }
                if (buildingDataSplit.Length > buildingDataIndex + 1)
                {
                    building.LivesCounter = int.Parse(buildingDataSplit[buildingDataIndex++]);
                }

                // Mirrors the writer's type test, reading the two boost fields only for boost
                // towers.
                if (building.IsBoostTower() && buildingDataSplit.Length > buildingDataIndex + 2)
                {
                    int currentBoost = int.Parse(buildingDataSplit[buildingDataIndex++]);
                    int nextBoost = int.Parse(buildingDataSplit[buildingDataIndex++]);
                    building.m_currentBoost = (BoostType)currentBoost;
                    building.m_nextBoost = (BoostType)nextBoost;
                }

                if (buildingDataSplit.Length > buildingDataIndex + 2)
                {
                    building.skippedActionTimeInMilliseconds = long.Parse(buildingDataSplit[buildingDataIndex].IndexOf('.') > 0 ?
                    (buildingDataSplit[buildingDataIndex].Substring(0, buildingDataSplit[buildingDataIndex++].IndexOf('.'))) : buildingDataSplit[buildingDataIndex++]);

                    building.skippedProductionTimeInMilliseconds = long.Parse(buildingDataSplit[buildingDataIndex].IndexOf('.') > 0 ?
                    (buildingDataSplit[buildingDataIndex].Substring(0, buildingDataSplit[buildingDataIndex++].IndexOf('.'))) : buildingDataSplit[buildingDataIndex++]);
                }
                return building;
            }
            // If type == 0
            return new Building(x, y);
        }
        #endregion Serialization
        #region removeFourthFromEnd
        /// <summary>
        /// Type 15 counts as a gem tree except at levels 4, 5 and above 16. Type 19 counts only at
        /// levels 1, 2 and 11. No other type qualifies.
        /// </summary>
        public static bool IsTreeWithGems(Building building)
        {
            if (building.GetType() == BuildingStats.TYPE_TREE1)
            {
                if (building.GetLevel() == 4 || building.GetLevel() == 5 || building.GetLevel()>16)
                {
                    return false;
                }
                else
                    return true;
            }
            else if (building.GetType() == BuildingStats.TYPE_TREE_2x2)
            {
                if (building.GetLevel() == 1 || building.GetLevel() == 2 || building.GetLevel()==11)
                    return true;
                else
                    return false;
            }
            return false;
        }
        #endregion removeFourthFromEnd

        #region removeSecondFromEnd

        /// <summary>
        /// Marks the building Deleted immediately and raises the delete event, with no timer.
        /// </summary>
        public void Remove()
        {
            this.state = BuildingState.Deleted;
            if (BuildingDeletedEvent != null)
                BuildingDeletedEvent(this);
        }
        #endregion removeSecondFromEnd
        #region removeFromEnd
        /// <summary>
        /// Clears every event subscription so listeners stop being notified.
        /// </summary>
        public void Destroy()
        {
        	BuildingDeletedEvent = null;
        	BuildingBuiltEvent = null;
        	LootStolenEvent = null;
        	TroopTrainedEvent = null;
        	BuildingDestroyedEvent = null;
        	TroopUpgradedEvent = null;
        	BuildingCancelEvent = null;
        	DamageReceivedEvent = null;
        	HeroTrainedBasicEvent = null;
        	HeroTrainedMasterEvent = null;
        	HeroChangedOnThroneEvent = null;
        	BoostChangedEvent = null;
        	AbilityActivatedEvent = null;
        }
       
        /// <summary>
        /// Copies the scalar state into new IntProtected values. The training queue, stored troops,
        /// count cache, stats and hero are assigned by reference, so changes to them through either
        /// object are seen by both.
        /// </summary>
        public Building Clone()
        {
            Building clone = new Building(position.X, position.Y);
            clone.type = type;
            clone.ID = ID;
            if (type > -1)
            {
                clone.level = new IntProtected(level.Get());
                clone.lives = new IntProtected(lives.Get());
                clone.quantity = new IntProtected(quantity.Get());
                clone.state = state;
                clone.hp = new IntProtected(hp.Get());
                clone.lastCollectedTimestampInMilliseconds = lastCollectedTimestampInMilliseconds;
                clone.actionStartedTimestampInMilliseconds = actionStartedTimestampInMilliseconds;
                clone.skippedActionTimeInMilliseconds = skippedActionTimeInMilliseconds;
                clone.skippedProductionTimeInMilliseconds = skippedProductionTimeInMilliseconds;
                clone.trainingQueue = trainingQueue;
                clone.currentUpgradeStat = currentUpgradeStat;
                clone.troopsStored = troopsStored;
                clone.troopsCountCache = troopsCountCache;
                clone.isDestroyed = isDestroyed;
                clone.stats = stats;
                clone.isActive = isActive;
                clone.hero = hero;
                clone.tavernIndex = tavernIndex;
                clone.treeDeleteAccelerated = treeDeleteAccelerated;
                clone.lastUpgradeStat = lastUpgradeStat;
                clone.stateOnStart = stateOnStart;
                clone.lastTrainedTroop = lastTrainedTroop;
                clone.m_currentBoost = m_currentBoost;
                clone.m_nextBoost = m_nextBoost;

                clone.BuildingDeletedEvent = BuildingDeletedEvent;
                clone.BuildingBuiltEvent = BuildingBuiltEvent;
                clone.LootStolenEvent = LootStolenEvent;
                clone.TroopTrainedEvent = TroopTrainedEvent;
                clone.TroopUpgradedEvent = TroopUpgradedEvent;
                clone.BuildingDestroyedEvent = BuildingDestroyedEvent;
                clone.BuildingCancelEvent = BuildingCancelEvent;
                clone.DamageReceivedEvent = DamageReceivedEvent;
                clone.HeroTrainedBasicEvent = HeroTrainedBasicEvent;
                clone.HeroTrainedMasterEvent = HeroTrainedMasterEvent;
                clone.HeroChangedOnThroneEvent = HeroChangedOnThroneEvent;
            }
            return clone;
        }
        #endregion removeFromEnd
    }
}
