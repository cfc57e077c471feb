/*
 * Parses the troop table into lists grouped by troop type and exposes each row's combat, training,
 * sound and targeting values through getters. Load is the only writer. Integer stats sit in
 * IntProtected fields. The private float properties route every read and write of the speeds,
 * damage multiplier and berserk level through their SecureFloat fields, so the rest of the class
 * works with plain floats. The static checks classify type ids without needing a loaded row.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SOLNOZO.Helpers;
using UnityEngine;
using Random = UnityEngine.Random;

namespace SOLNOZO.Model
{
    public class TroopStats
    {
        /// <summary>
        /// One more than the highest type constant below, 40; type constants start at 1.
        /// </summary>
        public const int MAX_TROUPS_TYPE = 41;
        public const int TROOP_TYPE_WARRIOR = 1;
        public const int TROOP_TYPE_ARCHER = 2;
        public const int TROOP_TYPE_BEAR = 3;
        public const int TROOP_TYPE_ASSASSIN = 4;
        public const int TROOP_TYPE_FLYING_GOBLIN = 5;
        public const int TROOP_TYPE_BONE_CRUSHER = 6;
        public const int TROOP_TYPE_SHEEP = 7;
        public const int TROOP_TYPE_BUILDER = 8;
        public const int TROOP_TYPE_TUTO_BEAR = 9;
        public const int TROOP_TYPE_WALL_BREAKER = 10;
        public const int TROOP_TYPE_FAIRIES = 11;
        public const int TROOP_TYPE_SORCERESS = 12;
        public const int TROOP_TYPE_PIG_TANK = 13;
        public const int TROOP_TYPE_UNDEAD = 14;
        public const int TROOP_TYPE_PIG = 15;
        public const int TROOP_TYPE_LOKI = 16;
        public const int TROOP_TYPE_TRUMPETER = 17;
        public const int TROOP_TYPE_THOR = 18;
        public const int TROOP_TYPE_FENRIR = 19;
        public const int TROOP_TYPE_VALKYRIE = 20;
        public const int TROOP_TYPE_DWARF = 21;
        public const int TROOP_TYPE_SHAMAN = 22;
        public const int TROOP_TYPE_LOKI2 = 23;
        public const int TROOP_TYPE_RANGERS_POD = 24;
        public const int TROOP_TYPE_RANGER = 25;
        public const int TROOP_TYPE_RAGNAR = 26;
        public const int TROOP_TYPE_DRAGON = 27;
        public const int TROOP_TYPE_DRAGONEGG = 28;
        public const int TROOP_TYPE_MORTAR = 29;
        public const int TROOP_TYPE_ALVISS = 30;
        public const int TROOP_TYPE_DVERGAR = 31;
        public const int TROOP_TYPE_SIEGECANNON = 32;
        public const int TROOP_TYPE_GRENDEL = 33;
        public const int TROOP_TYPE_FREYA = 34;
        public const int TROOP_TYPE_LOKI_HERO = 35;
        public const int TROOP_TYPE_LOKI_CLONE = 36;
        public const int TROOP_TYPE_HEL = 37;
        public const int TROOP_TYPE_HEL_ZOMBIE = 38;
        public const int TROOP_TYPE_NIDHOGG = 39;
        public const int TROOP_TYPE_MJOLNIR = 40;

        public const int MAX_DRAGONS_ON_MAPS = 128;

        public enum TargetType
        {
            All = 0,
            Defense = 1,
            Resource = 2,
            Wall = 3,
            RandomDefense = 4,
            Random = 5,
            SpecificBuilding = 10,
        }

        public const float HP_REGEN_PERCENT_PER_SECOND = 0.16f;

        private string name;

        private int type;
        private int unlockOrder;
        private int forgeUnlockLevel;
        private int weaponResourceIndex;

        private DalviVan.SecureTypes.SecureFloat _walkingSpeed = new DalviVan.SecureTypes.SecureFloat(0f);
        private DalviVan.SecureTypes.SecureFloat _shootingSpeed = new DalviVan.SecureTypes.SecureFloat(0f);
        private DalviVan.SecureTypes.SecureFloat _weaponSpeed = new DalviVan.SecureTypes.SecureFloat(0f);

        private DalviVan.SecureTypes.SecureFloat _damageMultiplicator = new DalviVan.SecureTypes.SecureFloat(0f);

        private DalviVan.SecureTypes.SecureFloat _berserkActivationLevel = new DalviVan.SecureTypes.SecureFloat(0f);

        private SOLNOZO.Helpers.IntProtected maxHp;
        private SOLNOZO.Helpers.IntProtected size;
        private SOLNOZO.Helpers.IntProtected shootingRange;
        private int shootingStartingHeight;
        private int shootingMaxHeight;
        private SOLNOZO.Helpers.IntProtected damages;
        private SOLNOZO.Helpers.IntProtected damageRange;

        private Int16 impactEffect;
        private float impactShakeTime;

        private SOLNOZO.Helpers.IntProtected costToTrain;
        private SOLNOZO.Helpers.IntProtected timeToTrain;

        private bool isFlying;
        private bool isTrainable;
        private bool hasIdleAnimation;

        private TargetType targetType;
        private int distanceToBuilding;

        private int[] trainingSoundIndexes;
        private int[] attackSoundIndexes;

        private int explosionSoundIndex;

        private bool isNectarTavernTroop;

        private float walkingSpeed {
            get {
                return _walkingSpeed.GetValue();
            }
            set {
                _walkingSpeed.SetValue(value);
            }
        }
        private float shootingSpeed {
            get {
                return _shootingSpeed.GetValue();
            }
            set {
                _shootingSpeed.SetValue(value);
            }
        }
        private float weaponSpeed {
            get {
                return _weaponSpeed.GetValue();
            }
            set {
                _weaponSpeed.SetValue(value);
            }
        }

        private float damageMultiplicator {
            get {
                return _damageMultiplicator.GetValue();
            }
            set {
                _damageMultiplicator.SetValue(value);
            }
        }

        private float berserkActivationLevel {
            get {
                return _berserkActivationLevel.GetValue();
            }
            set {
                _berserkActivationLevel.SetValue(value);
            }
        }

        public int GetType()
        {
            return type;
        }

        public string GetName()
        {
            return name;
        }

        public int GetUnlockOrder()
        {
            return unlockOrder;
        }

        public int GetForgeUnlockLevel()
        {
            return forgeUnlockLevel;
        }

        public int GetWeaponResourceIndex()
        {
            return weaponResourceIndex;
        }

        public int GetMaxHP()
        {
            return maxHp.Get();
        }

        public int GetSize()
        {
            return size.Get();
        }

        public float GetWalkingSpeed()
        {
            return walkingSpeed;
        }

        public float GetShootingSpeed()
        {
            return shootingSpeed;
        }

        public int GetShootingRange()
        {
            return shootingRange.Get();
        }

        public int GetShootingStartingHeight()
        {
            return shootingStartingHeight;
        }

        public int GetShootingMaxHeight()
        {
            return shootingMaxHeight;
        }

        public float GetWeaponSpeed()
        {
            return weaponSpeed;
        }

        public int GetShootingDamages()
        {
            return damages.Get();
        }

        public int GetDamageRange()
        {
            return damageRange.Get();
        }

        public float GetDamageMultiplicator() {
            return damageMultiplicator;
        }

        public Int16 GetImpactEffect()
        {
            return impactEffect;
        }

        public float GetImpactShakeTime()
        {
            return impactShakeTime;
        }

        public int GetTrainingCost()
        {
            return costToTrain.Get();
        }

        public int GetTrainingTimeInSeconds()
        {
            return timeToTrain.Get();
        }

        public bool IsFlying()
        {
            return isFlying;
        }

        public bool IsTrainable()
        {
            return isTrainable;
        }

        public bool HasIdleAnimation()
        {
            return hasIdleAnimation;
        }

        public TargetType GetTargetType()
        {
            return targetType;
        }

        public int GetDistanceToBuilding()
        {
            return distanceToBuilding;
        }

        public int[] GetTrainingSoundIndexes()
        {
            return trainingSoundIndexes;
        }

        public int[] GetAttackSoundIndexes()
        {
            return attackSoundIndexes;
        }

        public int GetExplosionSoundIndex()
        {
            return explosionSoundIndex;
        }

        /// <summary>
        /// True for any troop with a positive shooting range, and also for the fairies type even
        /// when its range is 0.
        /// </summary>
        public bool CanAttackFlyingUnits()
        {
            return GetShootingRange() > 0 || GetType() == TROOP_TYPE_FAIRIES;
        }

        /// <summary>
        /// A berserk activation level of exactly 0 disables berserk; any other value, including a
        /// negative one, enables it.
        /// </summary>
        public bool CanGoBerserk()
        {
            return berserkActivationLevel != 0.0f;
        }

        public float GetBerserkActivationLevel()
        {
            return berserkActivationLevel;
        }

        public bool IsNectarTavernUnit()
        {
            return isNectarTavernTroop;
        }

        /// <summary>
        /// Only the rangers pod type has special targeting.
        /// </summary>
        public static bool IsTypeWithSpecialTargeting(int troopTypeId)
        {
            return
                troopTypeId == TROOP_TYPE_RANGERS_POD;
        }

        /// <summary>
        /// True only for the siege cannon, Loki clone and Hel zombie types.
        /// </summary>
        public static bool IsSpecialAttackTroop(int troopTypeId)
        {
            return
                troopTypeId == TROOP_TYPE_SIEGECANNON ||
                troopTypeId == TROOP_TYPE_LOKI_CLONE ||
                troopTypeId == TROOP_TYPE_HEL_ZOMBIE;
        }

        /// <summary>
        /// A missing or non-text asset leaves text null, so reading text.text throws
        /// NullReferenceException.
        /// </summary>
        public static List<List<TroopStats>> LoadFromResource(string path)
        {
            TextAsset text = Resources.Load(path) as TextAsset;
            return Load(text.text);
        }

        /// <summary>
        /// Skips the header line and parses each line with more than TROOP_TYPE_WALL_BREAKER (10)
        /// tab-separated fields. Each parsed row is read as 30 fixed columns, from the name at 0 to
        /// the nectar tavern flag at 29, so a row with 11 to 29 fields throws at the first missing
        /// index. Floats use the invariant culture, and flags are true only for the value 1. The
        /// result is indexed by type - 1, and each slot holds every row of that type.
        /// </summary>
        public static List<List<TroopStats>> Load(string data)
        {
            List<List<TroopStats>> troopsData = new List<List<TroopStats>>();

            string[] lines = data.Split('\n');
            for (int i = (1); i < lines.Length; ++i)
            {
                string line = lines[i];
                string[] fields = line.Split('\t');

                if (fields != null && fields.Length > TROOP_TYPE_WALL_BREAKER)
                {
                    TroopStats stats = new TroopStats();
                    int index = 0;

                    // Only the name is trimmed, which strips surrounding spaces from the text
                    // shown for the troop.
                    stats.name = fields[index++].Trim();

                    stats.type = int.Parse(fields[index++]);
                    stats.unlockOrder = int.Parse(fields[index++]);
                    stats.forgeUnlockLevel = int.Parse(fields[index++]);
                    stats.weaponResourceIndex = int.Parse(fields[index++]);

                    stats.maxHp = new IntProtected(int.Parse(fields[index++]));
                    stats.size = new IntProtected(int.Parse(fields[index++]));
                    stats.walkingSpeed = float.Parse(fields[index++], CultureInfo.InvariantCulture);
                    stats.shootingSpeed = float.Parse(fields[index++], CultureInfo.InvariantCulture);
                    stats.shootingRange = new IntProtected(int.Parse(fields[index++]));
                    stats.shootingStartingHeight = int.Parse(fields[index++]);
                    stats.shootingMaxHeight = int.Parse(fields[index++]);

                    stats.weaponSpeed = float.Parse(fields[index++], CultureInfo.InvariantCulture);
                    stats.damages = new IntProtected(int.Parse(fields[index++]));
                    stats.damageRange = new IntProtected(int.Parse(fields[index++]));

                    stats.damageMultiplicator = float.Parse(fields[index++], CultureInfo.InvariantCulture);

                    stats.impactEffect = Int16.Parse(fields[index++]);
                    stats.impactShakeTime = float.Parse(fields[index++], CultureInfo.InvariantCulture);

                    stats.costToTrain = new IntProtected(int.Parse(fields[index++]));
                    stats.timeToTrain = new IntProtected(int.Parse(fields[index++]));

                    stats.isFlying = int.Parse(fields[index++]) == 1;
                    stats.isTrainable = int.Parse(fields[index++]) == 1;
                    stats.hasIdleAnimation = int.Parse(fields[index++]) == 1;

                    // The integer is cast without a check, so a value from 6 to 9 yields a
                    // TargetType with no name.
                    stats.targetType = (TargetType)int.Parse(fields[index++]);
                    stats.distanceToBuilding = int.Parse(fields[index++]);
                    // Sound columns are comma-separated index lists. TryParse writes 0 on failure,
                    // so any entry that fails to parse becomes 0: "3,,7" gives [3, 0, 7], and an
                    // empty column gives [0].
                    string[] trainingSoundIndexesStr = fields[index++].Split(',');
                    stats.trainingSoundIndexes = new int[trainingSoundIndexesStr.Length];
                    for (int j = 0; j < trainingSoundIndexesStr.Length; ++j)
                    {
                        int.TryParse(trainingSoundIndexesStr[j], out stats.trainingSoundIndexes[j]);
                    }

                    string[] attackSoundIndexesStr = fields[index++].Split(',');
                    stats.attackSoundIndexes = new int[attackSoundIndexesStr.Length];
                    for (int j = 0; j < attackSoundIndexesStr.Length; ++j)
                    {
                        int.TryParse(attackSoundIndexesStr[j], out stats.attackSoundIndexes[j]);
                    }

                    // An empty or non-numeric explosion column likewise leaves the index at 0.
                    int.TryParse(fields[index++], out stats.explosionSoundIndex);
                    stats.berserkActivationLevel = float.Parse(fields[index++], CultureInfo.InvariantCulture);
                    stats.isNectarTavernTroop = int.Parse(fields[index++]) == 1;

                    // New stats list
                    while (troopsData.Count < stats.type)
                    {
                        troopsData.Add(new List<TroopStats>());
                    }
                    // The padding loop above makes slot type - 1 exist, so a first row of type 3
                    // creates slots 0 to 2 and lands in slot 2. A type of 0 or below gives a
                    // negative index, and the indexer throws ArgumentOutOfRangeException.
                    troopsData[stats.type - 1].Add(stats);
                }
            }

            return troopsData;
        }
    }
}
