/*
 * Defines the per-level stat rows for every building type and loads them from a tab-separated text
 * table. Load skips the header line, parses each remaining row field by field in a fixed column
 * order into a BuildingStats, and files it into an outer list indexed by type minus one, so all
 * levels of one type share an inner list in file order. The getters read the parsed fields back,
 * and a few give derived answers, such as GetExactDPS and the type checks built on the type field.
 * The static helpers translate between ShopStats.Currency and BuildingProductionType, and
 * TargetTypeExt decides whether a building's TargetType lets it shoot at a given troop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SOLNOZO.Helpers;
using DalviVan.SecureTypes;

namespace SOLNOZO.Model
{
    public class BuildingStats
    {
        /// <summary>
        /// Sizes the outer list built by Load; a row's type column must lie between 1 and this
        /// value, because the row is stored at index type - 1.
        /// </summary>
        public const int MAX_BUILDINGS_TYPE = 44;

        /// <summary>
        /// Type ids compared against the parsed type column; they start at 1 because Load subtracts
        /// one to find the list slot, so TYPE_TOWNHALL rows land in list[0].
        /// </summary>
        public const int TYPE_TOWNHALL = 1;
        public const int TYPE_GOLD_FACTORY = 2;
        public const int TYPE_BEER_FACTORY = 3;
        public const int TYPE_GOLD_CONTAINER = 4;
        public const int TYPE_BEER_CONTAINER = 5;
        public const int TYPE_TRAIN_CAMP = 6;
        public const int TYPE_TROUP_GATHERER = 7;
        public const int TYPE_BUILDER = 8;
        public const int TYPE_WALL = 9;
        public const int TYPE_CANON = 10;
        public const int TYPE_SHEEP_CANON = 11;
        public const int TYPE_CHICKEN_TOWER = 12;
        public const int TYPE_SORCERER_TOWER = 13;
        public const int TYPE_AIR_TOWER = 14;
        public const int TYPE_TREE1 = 15;
        public const int TYPE_FORGE = 16;
        public const int TYPE_UNDEAD_PROPS = 17;
        public const int TYPE_UNDEAD_2x2 = 18;
        public const int TYPE_TREE_2x2 = 19;
        public const int TYPE_TRAP_HAMMER = 20;
        public const int TYPE_TRAP_ICE = 21;
        public const int TYPE_CANON_TUTORIAL = 22;
        public const int TYPE_GRAVE = 23;
        public const int TYPE_GUILD_HOUSE = 24;
        public const int TYPE_BUNKER = 25;
        public const int TYPE_TRAP_LIGHTNING = 26;
        public const int TYPE_TRAP_COW = 27;
        public const int TYPE_TRAP_ROCKET = 28;
        public const int TYPE_INVISIBLE_TOWER = 29;
        public const int TYPE_NECTAR_FACTORY = 30;
        public const int TYPE_NECTAR_CONTAINER = 31;
        public const int TYPE_HERO_THRONE = 32;
        public const int TYPE_ASGARD_GATE = 33;
        public const int TYPE_NECTAR_TAVERN = 34;
        public const int TYPE_LOKIS_LENS = 35;
        public const int TYPE_HERO_TRAP = 36;
        public const int TYPE_SHOCKWAVE_TOWER = 37;
        public const int TYPE_GRENDEL_TOWER = 38;
        public const int TYPE_BOOST_TOWER = 39;
        public const int TYPE_HALL_OF_ANCESTORS = 40;
        public const int TYPE_MOLE_TRAP = 41;
        public const int TYPE_LOKIS_SON = 42;
        public const int TYPE_HEL_TOWER = 43;

        public const int INVISIBLE_TOWER_PIGATOR_DAMAGE_MULTIPLICATOR = 2;
        public const int LOKIS_LENS_HERO_DAMAGE_MULTIPLICATOR = 3;
        public const int CANNON_UNDEAD_DAMAGE_MULTIPLICATOR = 40;

        public const int TREEREGROWTH = 8 * 60;
        public const int MAXTREESONMAP = 25;
        public const int HALLOFANCESTORS_CORNER_GAP = 7;

        // Max capacity of gold/beer container and resources / gain per hour (it goes up for gold and beer mines and factories)
        public static readonly int[] PRODUCTION_MAX_CAPACITY = new int[]
        {
            0,              // 0 
            12000000,       // 1
            12000000,       // 2
            0,              // 3
            30000,          // 4
        };

        private string name;                                // name
        private IntProtected type;                          // type
        private IntProtected level;                         // evolution level  
        private int buildingSpriteIndex;                   // current sprite index         
        private int weaponSpriteIndex;                     // current weapon sprite index         
        private IntProtected maxHp;                         // max HP of current unit
        private int width;                                 // width (horizontal)
        private int height;                                // height (vertical)

        /// <summary>
        /// Currency charged for building, read from its column as the integer value of
        /// BuildingProductionType.
        /// </summary>
        private BuildingProductionType buildCurrency;
        private IntProtected buildCost;                     // total build cost  in orginal currency
        private IntProtected buildTime;                     // total build time          
        private int deleteCost;                            // total delete cost
        private int deleteTime;                            // total delete time
        private int cancelCost;                            

        private IntProtected capacity;                      // max capacity of building

        private BuildingProductionType productionType;     // production product type of building (gold or beer)
        private IntProtected productionRatePerHour;         // amount of product per hour
        private SecureFloat shootingSpeed;                  // speed of shooting
        private SecureInt shootingRange;                   // range of shooting


        // if we need different starting height for shooting
        private SecureInt shootingStartingHeight;          
        private SecureInt shootingMaxHeight;               

        private SecureFloat weaponSpeed;                    // speed of the bullet

        // damage of given object, it is a range, since number gets calculated everytime a new bullet is formed and creates a new damage you can not exactly make the dps until second shoot
        private IntProtected damages;                       // damage per shoot
        private IntProtected damageRange;                   // damage range - different damage can be done for given object : DAMAGE +- (RANDOM_RANGE / 2)          

        private short impactEffect;                        // type of efect after bullet collides with surface (for now only one)
        private SecureFloat impactShakeTime;

        private IntProtected townhallLevelRequired;         // required town hall level in order to create this structure

        private int bulletEjectionRadius;

        private bool usingScaffold;

        /// <summary>
        /// Consulted through TargetTypeExt.CanTarget to decide which troops this building may
        /// shoot.
        /// </summary>
        private TargetType targetType;
        
        private int minShootingRange;

        /// <summary>
        /// Multiplier in GetExactDPS; parsed from the last column as a short.
        /// </summary>
        private short targetsCount;

        /// <summary>
        /// Stored as the integer in its column, so column values follow this declaration order,
        /// starting at 0 for None.
        /// </summary>
        public enum TargetType
        {
            None,
            GroundOnly,
			AirOnly,
			GroundAndAir,
			FairiesCopters,
			CoptersAndTransporters,
			TanksOnly,
			HeroesOnly
        };


        /// <summary>
        /// Nothing is 0; both the buildCurrency and productionType columns hold these integers in
        /// declaration order.
        /// </summary>
        public enum BuildingProductionType
        {
            Nothing,
            Gold,
            Beer,
            Experience,
			Nectar,
            Gems,
            Vip,
            All
        };

		/// <summary>
		/// Maps only Beer, Gold and Nectar across; every other currency becomes Nothing. For those
		/// three it gives the same results as GetProductionTypeBasedOnCurrency.
		/// </summary>
		public static BuildingProductionType CastToProductionType(ShopStats.Currency currency) {
			if (currency == ShopStats.Currency.Beer) {
				return BuildingProductionType.Beer;
			} else if (currency == ShopStats.Currency.Gold) {
				return BuildingProductionType.Gold;
			} else if (currency == ShopStats.Currency.Nectar) {
				return BuildingProductionType.Nectar;
			}

			return BuildingProductionType.Nothing;
		}
		/// <summary>
		/// Beer and Gold map to their own currency, and every other production type, Nothing and
		/// Experience included, maps to Nectar.
		/// </summary>
		public static ShopStats.Currency CastToCurrency(BuildingProductionType productionType) {
			if (productionType == BuildingProductionType.Beer) {
				return ShopStats.Currency.Beer;
			} else if (productionType == BuildingProductionType.Gold) {
				return ShopStats.Currency.Gold;
			}

			return ShopStats.Currency.Nectar;
		}

        public string GetName()
        {
            return this.name;
        }

        /// <summary>
        /// Returns the building type id, not a System.Type; with this name and no parameters it
        /// hides object.GetType for callers holding a BuildingStats.
        /// </summary>
        public int GetType()
        {
            return this.type.Get();
        }


        public bool IsTownhall()
        {
            return this.type.Get() == TYPE_TOWNHALL;
        }

        public bool IsCowTrap()
        {
            return this.type.Get() == TYPE_TRAP_COW;
        }

        public bool IsTroopGatherer()
        {
            return this.type.Get() == TYPE_TROUP_GATHERER;
        }

        public bool IsHallOfAncestors()
        {
            return this.type.Get() == TYPE_HALL_OF_ANCESTORS;
        }

        public bool IsLokisSon()
        {
            return this.type.Get() == TYPE_LOKIS_SON;
        }

        /// <summary>
        /// True only for the TYPE_LOKIS_SON, TYPE_HALL_OF_ANCESTORS and TYPE_TROUP_GATHERER types.
        /// </summary>
        public bool IsPlacedOnEdge()
        {
            return IsLokisSon() || IsHallOfAncestors() || IsTroopGatherer();
        }

        /// <summary>
        /// Decided by the production rate rather than the type, so any level whose row has a rate
        /// above zero counts, and a zero or negative rate does not.
        /// </summary>
        public bool IsFactory()
        {
            return this.GetProductionRatePerHour() > 0;
        }

        public bool IsGuildHouse()
        {
            return this.type.Get() == TYPE_GUILD_HOUSE;
        }
        
        public bool IsHeroTrap()
        {
            return this.type.Get() == TYPE_HERO_TRAP;
        }

        public bool IsBoostTower()
        {
            return this.type.Get() == TYPE_BOOST_TOWER;
        }

        public int GetLevel()
        {
            return this.level.Get();
        }

        public int GetBuildingSpriteIndex()
        {
            return this.buildingSpriteIndex;
        }

        public int GetWeaponSpriteIndex()
        {
            return this.weaponSpriteIndex;
        }

        public int GetMaxHP()
        {
            return this.maxHp.Get();
        }

        public int GetWidth()
        {
            return this.width;
        }

        public int GetHeight()
        {
            return this.height;
        }

        public BuildingProductionType GetBuildCurrency()
        {
            return this.buildCurrency;
        }

        public int GetBuildCost()
        {
            return this.buildCost.Get();
        }

        public int GetBuildTimeInSeconds()
        {
            return this.buildTime.Get();
        }

        public int GetDeleteCost()
        {
            return this.deleteCost;
        }

        public int GetDeleteTime()
        {
            return this.deleteTime;
        }

        public int GetCancelCost()
        {
            return this.cancelCost;
        }

        public int GetCapacity()
        {
            return this.capacity.Get();
        }

        public BuildingProductionType GetProductionType()
        {
            return this.productionType;
        }

        public int GetProductionRatePerHour()
        {
            return this.productionRatePerHour.Get();
        }

        /// <summary>
        /// GetExactDPS uses the reciprocal of this value as the number of shots per unit time.
        /// </summary>
        public float GetShootingSpeed()
        {
            return (float)this.shootingSpeed;
        }

        public int GetShootingRange()
        {
            return (int)this.shootingRange;
        }

        public int GetMinShootingRange()
        {
            return this.minShootingRange;
        }

        public int GetShootingStartingHeight()
        {
            return (int)this.shootingStartingHeight;
        }

        public int GetShootingMaxHeight()
        {
            return (int)this.shootingMaxHeight;
        }

        public float GetWeaponSpeed()
        {
            return (float)this.weaponSpeed;
        }

        public int GetShootingDamages()
        {
            return this.damages.Get();
        }

        /// <summary>
        /// Damage per shot times shots per unit time (1 / shooting speed) times the number of
        /// targets. Example: damages 50, shooting speed 2.0 and targetsCount 3 give 50 × 0.5 × 3 =
        /// 75. A targetsCount of 0 gives 0. A shooting speed of 0 makes the float infinite, or NaN
        /// when the damage is also 0.
        /// </summary>
        public float GetExactDPS()
        {
            return (this.GetShootingDamages() * (1f / (float)(this.GetShootingSpeed()))) * targetsCount;
        }

        /// <summary>
        /// Truncates toward zero, so an exact value of 37.9 becomes 37.
        /// </summary>
        public int GetDPS()
        {
            return (int)GetExactDPS();
        }

        public int GetDamageRange()
        {
            return this.damageRange.Get();
        }

        public short GetImpactEffect()
        {
            return this.impactEffect;
        }

        public float GetImpactShakeTime()
        {
            return (float)this.impactShakeTime;
        }

        public int GetTownhallLevelRequired()
        {
            return this.townhallLevelRequired.Get();
        }

        public int GetBulletEjectionRadius()
        {
            return this.bulletEjectionRadius;
        }

        public bool GetUsingScaffold()
        {
            return this.usingScaffold;
        }

        public TargetType GetTargetType()
        {
            return this.targetType;
        }

        public short GetTargetsCount()
        {
            return this.targetsCount;
        }

        /// <summary>
        /// Same mapping as CastToProductionType, written as a switch; Gems, Crowns and any other
        /// value give Nothing.
        /// </summary>
        public static BuildingProductionType GetProductionTypeBasedOnCurrency(ShopStats.Currency currency)
        {
            switch (currency)
            {
                case ShopStats.Currency.Gold:
                    return BuildingProductionType.Gold;
                case ShopStats.Currency.Beer:
                    return BuildingProductionType.Beer;
                case ShopStats.Currency.Nectar:
                    return BuildingProductionType.Nectar;
                case ShopStats.Currency.Gems:
                case ShopStats.Currency.Crowns:
                default:
                    return BuildingProductionType.Nothing;
            }
        }



        /// <summary>
        /// Loads a TextAsset from a Resources path and passes its text to Load. The path must name
        /// a text asset, because a missing or non-text asset leaves asset null and reading
        /// asset.text then throws.
        /// </summary>
        public static List<List<BuildingStats>> LoadFromResource(string path)
        {
            TextAsset asset = Resources.Load(path) as TextAsset;
            return Load(asset.text);
        }
        /// <summary>
        /// Returns exactly MAX_BUILDINGS_TYPE inner lists, empty for types with no rows, so index
        /// type - 1 is valid for any id from 1 to 44 even when that type has no rows.
        /// </summary>
        public static List<List<BuildingStats>> Load(string data)
        {
            List<List<BuildingStats>> list = new List<List<BuildingStats>>();
            for (int i = 0; i < MAX_BUILDINGS_TYPE; ++i)
            {
                list.Add(new List<BuildingStats>());
            }

            // Splits only on '\n'. A trailing '\r' from CRLF files stays on the last field, where
            // the integer parse of targetsCount accepts it as trailing whitespace.
            string[] lines = data.Split(new char[] {'\n'});

            // Starts at 1 to skip the header line.
            for (int i=1; i < lines.Length; ++i)
            {
                string line = lines[i];

                string[] values = line.Split(new char[] { '\t' });
                
                // Rows with ten or fewer fields, such as blank lines, are skipped; TYPE_CANON is
                // used here only as the number 10. A row that passes must still hold all 32
                // columns read below, and any field that fails to parse throws out of Load.
                if (values == null || values.Length <= TYPE_CANON)
                    continue;

                BuildingStats temp = new BuildingStats();

                // Column cursor that every read advances, so the assignments below must stay in
                // column order; a column added to the file needs a read at the same position here.
                int lineIndex = 0;

                // The name is trimmed; the numeric columns rely on the parsers' own whitespace
                // handling.
                temp.name       = values[lineIndex++].Trim();
                temp.type       = new IntProtected(int.Parse(values[lineIndex++]));
                temp.level      = new IntProtected(int.Parse(values[lineIndex++]));
                temp.buildingSpriteIndex     = int.Parse(values[lineIndex++]);
                temp.weaponSpriteIndex = int.Parse(values[lineIndex++]);
                temp.maxHp      = new IntProtected(int.Parse(values[lineIndex++]));
                // Width and height are parsed as short, so values outside the 16-bit range throw
                // even though the fields are int.
                temp.width      = short.Parse(values[lineIndex++]);
                temp.height     = short.Parse(values[lineIndex++]);

                // Enum columns are cast from integers without a range check, so an unlisted number
                // becomes an undeclared enum value.
                temp.buildCurrency = (BuildingProductionType)int.Parse(values[lineIndex++]);
                temp.buildCost = new IntProtected(int.Parse(values[lineIndex++]));
                temp.buildTime = new IntProtected(int.Parse(values[lineIndex++]));
                temp.deleteCost = int.Parse(values[lineIndex++]);
                temp.deleteTime = int.Parse(values[lineIndex++]);
                temp.cancelCost = int.Parse(values[lineIndex++]);
                
                temp.capacity = new IntProtected(int.Parse(values[lineIndex++]));
                temp.productionType = (BuildingProductionType)int.Parse(values[lineIndex++]);
                temp.productionRatePerHour = new IntProtected(int.Parse(values[lineIndex++]));

                // Floats are parsed with the invariant culture, so '.' is the decimal separator
                // whatever the device locale; the integer columns use the current culture.
                temp.shootingSpeed = (SecureFloat)float.Parse(values[lineIndex++], System.Globalization.CultureInfo.InvariantCulture);
                temp.shootingRange = (SecureInt)int.Parse(values[lineIndex++]);

                // if we need different starting height for shooting
                temp.shootingStartingHeight = (SecureInt)int.Parse(values[lineIndex++]);
                temp.shootingMaxHeight = (SecureInt)int.Parse(values[lineIndex++]);

                temp.weaponSpeed = (SecureFloat)float.Parse(values[lineIndex++], System.Globalization.CultureInfo.InvariantCulture);

                // damage of given object, it is a range, since number gets calculated everytime a new bullet is formed and creates
                // a new damage you can not exactly make the dps until second shoot
                temp.damages = new IntProtected(int.Parse(values[lineIndex++]));
                temp.damageRange = new IntProtected(int.Parse(values[lineIndex++]));
                temp.impactEffect = short.Parse(values[lineIndex++]);
                temp.impactShakeTime = (SecureFloat)float.Parse(values[lineIndex++], System.Globalization.CultureInfo.InvariantCulture);

                 temp.townhallLevelRequired = new IntProtected(int.Parse(values[lineIndex++]));

                temp.bulletEjectionRadius = int.Parse(values[lineIndex++]);

                // Any non-zero integer turns the scaffold on.
                temp.usingScaffold = int.Parse(values[lineIndex++]) != 0;

                temp.targetType = (TargetType)int.Parse(values[lineIndex++]);
                temp.minShootingRange = int.Parse(values[lineIndex++]);
                temp.targetsCount = short.Parse(values[lineIndex++]);

                // Type 1 goes to slot 0, and a type of 0 or above MAX_BUILDINGS_TYPE throws. Rows
                // keep file order inside their type's list, so level order comes from the file.
                list[temp.type.Get()-1].Add(temp);
            }

            return list;
        }

    }
    public static class TargetTypeExt
    {
        /// <summary>
        /// None and any undeclared value reject every troop, GroundAndAir accepts every troop, and
        /// HeroesOnly looks only at isHero without reading troop. The other cases read troop
        /// fields, so troop must be non-null for them. Example: GroundOnly with a flying troop
        /// returns false, while FairiesCopters accepts its two listed troop types whatever their
        /// isFlying flag.
        /// </summary>
        public static bool CanTarget(this BuildingStats.TargetType targetType, Troop troop, bool isHero)
        {
            switch (targetType)
            {
                case BuildingStats.TargetType.None:
                    return false;
                case BuildingStats.TargetType.GroundOnly:
                    return !troop.isFlying;
                case BuildingStats.TargetType.AirOnly:
                    return troop.isFlying;
                case BuildingStats.TargetType.GroundAndAir:
                    return true;
                case BuildingStats.TargetType.FairiesCopters:
                    return (troop.type == TroopStats.TROOP_TYPE_FAIRIES) || (troop.type == TroopStats.TROOP_TYPE_FLYING_GOBLIN);
                case BuildingStats.TargetType.CoptersAndTransporters:
                    return (troop.type == TroopStats.TROOP_TYPE_FLYING_GOBLIN) || (troop.type == TroopStats.TROOP_TYPE_RANGERS_POD);
                case BuildingStats.TargetType.TanksOnly:
                    return (troop.IsTank());
                case BuildingStats.TargetType.HeroesOnly:
                    return isHero;
                default:
                    return false;
            }
        }
    }
}
