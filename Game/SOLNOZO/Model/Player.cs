/*
 * Holds one player's town and account state and the rules that change it: a grid of Building
 * objects, gem balance in IntProtected fields, soft currencies summed from container buildings,
 * heroes, troop containers, achievements, quest diary, artifacts, gifts, online bonuses and
 * protection time. Most queries read lazily built caches: CreateListOfBuildingCache scans the grid
 * into category lists whenever lootableBuildingsCache is null, while GetFullMapCache,
 * GetAttackZoneMap and the pathfinding grid dictionaries hold per-cell data derived from the grid.
 * Code that edits the grid calls ClearBuildingsCache, ClearGridCache or both, so the next read
 * rebuilds. SerializeToStringV01 and FromStringV01 write and read the same '|'-separated field
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using SOLNOZO.Helpers;

using UnityEngine;
using SOLNOZO.Model;

/// <summary>
/// Signature of Player.TroopTrainedEvent: the building the troop came from (a tavern, the guild
/// house, or null for claimed troop bonuses), the container that StoreTroop placed it in, and the
/// new troop itself.
/// </summary>
public delegate void OnInsertTrainedTroopHandler(Building sourceBuilding, Building troopContainer, Troop troop);

namespace SOLNOZO.Model
{
    /// <summary>
    /// Instances are torn down by Destroy, which the finalizer at the bottom also calls, so
    /// buildings still referenced by the grid are destroyed when the player object is collected.
    /// </summary>
    public class Player
    {
        /// <summary>
        /// Written as the first serialized field. FromStringV01 takes the text from index 3 as an
        /// integer, so "V0.31" becomes 31; a number below 30 selects the older four-field diary
        /// layout on load.
        /// </summary>
        public static readonly string PLAYER_SERIALIZE_VERSION = "V0.31";
        /// <summary>
        /// Key of the shared wall-breaker grid in pathFinderGridCache. It must stay clear of the
        /// keys GetPathfindGrid(targetType, isFlying) builds, which are the target-type value plus
        /// 0 or 5.
        /// </summary>
        private const int WALLBREAKER_CACHE_INDEX = 200;
        /// <summary>
        /// On load, a building whose ID is at or above this value is left out of the highest-ID
        /// scan, logged, and later given a fresh sequential ID through RefreshBuildingId.
        /// </summary>
        private const int LAST_BUILDING_ID_LIMIT = 1000000;

        /// <summary>
        /// Only a building's anchor cell references it; cells with no building hold null or a
        /// Building made from just its coordinates. Placement treats a cell as free when it is null
        /// or not renderable, and GetFullMapCache expands footprints when per-cell occupancy is
        /// needed.
        /// </summary>
        public Building[,] map = new Building[WorldStats.MAP_WIDTH, WorldStats.MAP_HEIGHT];
        /// <summary>
        /// Filled by CreateAliveBuildingsCache from the targetable list; HasBuildingsAlive trims
        /// destroyed entries from its front each time it is asked.
        /// </summary>
        public List<Building> aliveBuildingsCache;
        public int id;
        public int gameCenterID;
        public long facebookID;
        public string pseudo;
        public int gid;
        public int guildRole;
        public int wid;
        public DateTime warTimestamp;
        public Missions.LevelInfo CurrentLevelInfo;
        public int mapType;
        /// <summary>
        /// ID counter: InsertBuilding pre-increments it for real buildings that arrive with ID 0,
        /// and FromStringV01 raises it to at least the highest valid ID found on the loaded grid.
        /// </summary>
        public int lastBuildingID;
        public string pdVersion;
        /// <summary>
        /// Second grid made by MakeMapCopy. While saveFromMapCopy is true the serializer writes
        /// this grid instead of map, and SetMapCopyAsDefault swaps the two.
        /// </summary>
        public Building[,] mapCopy;
        public SOLNOZO.Utils.PoolableArray<SOLNOZO.Utils.Tuple<int, int>> movedFromStash;

        /// <summary>
        /// serverLeagueType is parsed from server fields, clientLeagueType is the value the client
        /// has acknowledged and saves; HasNewLeagueType compares them. rewardLeagueType is 0 when
        /// no reward was read, positive while one is pending, and -1 after AcknowledgeReward pays
        /// it.
        /// </summary>
        public int serverLeagueType;
        public int clientLeagueType;
        public int rewardLeagueType;
        public int rewardLeagueRank;
        public int builderToken;

        public bool actionInOrganizeMode;

        public DateTime creationDateTime;
        /// <summary>
        /// Login times use the DateTime.Ticks / 10000 millisecond scale: the serializer falls back
        /// to UtcNow.Ticks / 10000, and the loader multiplies lastLoginDateTime by 10000 to compare
        /// it with ticks.
        /// </summary>
        public long lastLoginDateTime;
        public long currentLoginDateTime;
        public bool pseudoChanged;

        /// <summary>
        /// Per-gift claim choices keyed by gift ID. The property creates the dictionary on first
        /// access, and ClaimBonusesFromGifts falls back to a default choice for gifts not found
        /// here.
        /// </summary>
        private Dictionary<int, GiftBonusInfo> m_bonusGiftsToIgnore;
        public Dictionary<int, GiftBonusInfo> BonusGiftsToIgnore
        {
            get
            {
                if (m_bonusGiftsToIgnore == null)
                {
                    m_bonusGiftsToIgnore = new Dictionary<int, GiftBonusInfo>();
                }
                return m_bonusGiftsToIgnore;
            }
        }

        /// <summary>
        /// Rebuilds the building lists first, so the result reflects the current grid; reading the
        /// townHall field directly can return a reference from an earlier scan.
        /// </summary>
        public Building Townhall
        {
            get
            {
                CreateListOfBuildingCache();
                return townHall;
            }
        }
        /// <summary>
        /// Set by InsertBuilding and refreshed by CreateListOfBuildingCache. Neither step sets them
        /// back to null, so when the grid no longer holds such a building the previous reference
        /// stays in place.
        /// </summary>
        public Building townHall;
        public Building guildHouse;
        public Building asgardGate;
        public Building nectarTavern;
        public Building hallOfAncestors;

        /// <summary>
        /// FromStringV01 defaults missing values to 0 and 1 and clamps anything lower back up to
        /// those values.
        /// </summary>
        public IntProtected honorXp;
        public IntProtected honorLevel;

        public bool leveledUp;
        
        public string ad_id;

        private Achievements achievements = new Achievements();

        public int lastParticipatedSeasonID;
        public long treeTimestamp;

        public bool trapsAutoRearmAvailable;
        public bool isThereLockedTrap;

        /// <summary>
        /// Saved with AppendDateTime and read back with WorldStats.ParseDateTime.
        /// </summary>
        public DateTime currentEventIDTimestamp;
        public DateTime currentDiscountEventIDTimestamp;

        public int gemsToAnimateOnStart;

        private IntProtected warScore;
        /// <summary>
        /// The getter hands back a new zero IntProtected while warScore is null, so changes made to
        /// that object are not kept. The setter copies into the existing instance, which
        /// UpdateGuildWarAchievements creates, and needs it to exist.
        /// </summary>
        public IntProtected WarScore
        {
            get
            {
                if (warScore != null)
                {
                    return warScore;
                }
                else
                {
                    return new IntProtected(0);
                }
            }
            set
            {
                warScore.Set(value.Get());
            }
        }

        public int gemsTotalWithEventGift;

        /// <summary>
        /// Set by MakeMapCopy and cleared by ClearMapCopy; chooses which grid SerializeToStringV01
        /// writes.
        /// </summary>
        public bool saveFromMapCopy;

        public bool wallBreakerSpecialTarget;

        public bool newAchievements;

        /// <summary>
        /// Called by PrepareNewBonus and UpdateOnlineBonus with the bonus now on offer, or with
        /// null when none is left for today.
        /// </summary>
        public Action<OnlineBonusStats> OnOnlineBonusUpdate;

        /// <summary>
        /// -1 until a league is known; saved with the player and replaced by field 6 in
        /// UpdateExternalVariables.
        /// </summary>
        public int leagueID = -1;

        private bool boardGameContent;
        public bool BoardGameContent
        {
            get { return boardGameContent; }
            set { boardGameContent = value; }
        }

        private IntProtected defensiveScore = new IntProtected(0);
        /// <summary>
        /// Same pattern as WarScore, but the field starts at zero, so the setter always has an
        /// instance to copy into. ComputeDefensiveScore writes through the setter.
        /// </summary>
        public IntProtected DefensiveScore
        {
            get
            {
                if (defensiveScore != null)
                {
                    return defensiveScore;
                }
                else
                {
                    return new IntProtected(0);
                }
            }
            set
            {
                defensiveScore.Set(value.Get());
            }
        }

        private IntProtected crowns;
        /// <summary>
        /// Protection end time on the DateTime.Ticks / 10000 scale, as UpdateExternalVariables sets
        /// it; IsProtected compares it with GameManager.GetTimeNowInMiliseconds.
        /// </summary>
        private long protectionExpirationInMilliseconds = 0;

        private IntProtected xp;
        public IntProtected level;
        /// <summary>
        /// Gem balance. SpendHardCurrency, StoreHardCurrency, BuyCurrency, BuyProtection and field
        /// 4 of the server data in UpdateExternalVariables adjust it.
        /// </summary>
        private IntProtected hardCurrency = new IntProtected(0);

        /// <summary>
        /// Negative values mean the tutorial is over (see IsInTutorial); GetPlayerAchievementType
        /// checks for -2 specifically. The loader adds the saved value to this 0 default.
        /// </summary>
        public int tutorialStep = 0;
        /// <summary>
        /// Seen flags indexed by (int)HeroStats.Type and sized HeroStats.HeroTroopId.Length. It
        /// stays null until FromStringV01 or the serializer creates it, and WasHeroSeen and
        /// SetHeroSeen index it without a null check.
        /// </summary>
        private bool[] heroesAlreadySeen;

        /// <summary>
        /// Rebuilt from the grid by CreateListOfBuildingCache and appended to by InsertBuilding;
        /// the forge queries below read it as it stands without rebuilding.
        /// </summary>
        public List<Building> forges = new List<Building>();
        public List<string> ignoredOnChat = new List<string>();
        public List<Hero> heroes = new List<Hero>();

        /// <summary>
        /// gifts is replaced from server data by ReadGiftsList; ClearGifts moves accepted ones to
        /// giftsAccepted, and HaveGiftsToUpdate adds their IDs to giftsToIgnore so later
        /// deserialization skips them.
        /// </summary>
        public List<Gift> gifts = new List<Gift>();
        public List<Gift> giftsAccepted = new List<Gift>();
        public List<int> giftsToIgnore = new List<int>();

        /// <summary>
        /// Gift IDs queued by AcknowledgeReward(int); HaveGiftsToUpdate marks the matching gifts
        /// accepted and empties the queue.
        /// </summary>
        public List<int> rewardsToAcknowledge = new List<int>();

		public string NewsVersion = string.Empty;
		/// <summary>
		/// End of the news cooldown in minutes on the GameManager clock; set by SetNewsCooldown and
		/// UpdateNewsVersion and compared in IsChangelogOnCooldown.
		/// </summary>
		public int NewsTimestampInMinutes { get; private set; }
		public List<int> NewsSeen = new List<int>();
		public int NewsOrder = 0;

        /// <summary>
        /// Any step of 0 or more counts as still in the tutorial.
        /// </summary>
        public bool IsInTutorial()
        {
            if (tutorialStep < 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Daily guild quest attack count. Each read of the property first runs
        /// PrepareGuildQuestAttacks, which zeroes the counter when its timestamp is from an earlier
        /// day and then stamps the current time, so even a plain read moves the timestamp forward.
        /// </summary>
        private IntProtected m_GuildQuestAttacksCounter = new IntProtected(0);
        public int GuildQuestAttacksCounter
        {
            get
            {
                PrepareGuildQuestAttacks();
                return m_GuildQuestAttacksCounter.Get();
            }
            private set
            {
                m_GuildQuestAttacksCounter.Set(value);
            }
        }

        /// <summary>
        /// Kept in milliseconds but saved in seconds; the loader multiplies by 1000.
        /// </summary>
        public long GuildQuestAttackTimestampInMiliseconds { get; private set; }
        public int m_destroyedQuestMap = -1;
        public bool timeInChat;
        public List<Gift> m_guildQuestGifts = new List<Gift>();

        private IntProtected m_BonusCurrent = new IntProtected(0);
        /// <summary>
        /// Index of the online bonus currently on offer; PrepareNewBonus resets it to 0 on a new
        /// day, and collecting or dropping a bonus moves it up by one.
        /// </summary>
        public int BonusCurrent 
        {
            get
            {
                return m_BonusCurrent.Get();
            }
            private set
            {
                m_BonusCurrent.Set(value);
            }
        }
        public long BonusTimestampInMiliseconds { get; private set; }
        /// <summary>
        /// Both are created by FromStringV01 or lazily by the serializer. Building actions call
        /// Artifacts.GetActiveAcceleration without a null check, so they expect a loaded player.
        /// </summary>
        public QuestDiary Diary { get; private set; }
        public ArtifactStorage Artifacts { get; private set; }
        /// <summary>
        /// Crafting tokens spent one at a time by CraftItem and CraftArtifact and added by
        /// ClaimBonuses and CollectChapterReward; the setters are private, so outside code changes
        /// them only through those methods or server fields 18 and 19.
        /// </summary>
        private IntProtected masterCraftingTokens = new IntProtected(0);
        private IntProtected masterArtifactCraftingTokens = new IntProtected(0);

        public int MasterCraftingTokens {
            get
            {
                return masterCraftingTokens.Get();
            }
            private set
            {
                masterCraftingTokens.Set(value);
            }
        }

        public int MasterArtifactCraftingTokens {
            get
            {
                return masterArtifactCraftingTokens.Get();                
            }
            private set
            {
                masterArtifactCraftingTokens.Set(value);
            }
           
        }

        /// <summary>
        /// CraftItem spends a super token before a master token, and only charges gems when both
        /// counts are 0.
        /// </summary>
        private IntProtected m_superCraftingTokens = new IntProtected(0);
        public int SuperCraftingTokens {
            get
            {
                return m_superCraftingTokens.Get();
            }
            private set
            {
                m_superCraftingTokens.Set(value);
            }
        }

        /// <summary>
        /// Set from server field 24 and raised by ClaimBonuses.
        /// </summary>
        private IntProtected m_superArtifactCraftingTokens = new IntProtected(0);
        public int SuperArtifactCraftingTokens
        {
            get
            {
                return m_superArtifactCraftingTokens.Get();
            }
            private set
            {
                m_superArtifactCraftingTokens.Set(value);
            }
        }

        private IntProtected m_losesDuringSession = new IntProtected(0);
        public int LosesDuringSession
        {
            get
            {
                return m_losesDuringSession.Get();
            }
            set
            {
                m_losesDuringSession.Set(value);
            }
        }
        public int ConsecutiveNextBattles
        {
            get;
            set;
        }

        /// <summary>
        /// Stays null until UpdateExternalVariables reads field 20; later updates copy into the
        /// existing object with CopyVariables, so references held elsewhere see the new values.
        /// ApplyWarPenalty replaces it with a fresh object.
        /// </summary>
        public WarData War
        {
            get;
            private set;
        }

        /// <summary>
        /// Template lists keyed by tavern building ID. FromStringV01 and the serializer create the
        /// dictionary; BuyTemplate expects the tavern's key to exist, while GetTemplateCost and
        /// ApplyTemplate check for it.
        /// </summary>
        public Dictionary<int, List<ArmyTemplate>> ArmyTemplates
        {
            get;
            private set;
        }

        /// <summary>
        /// Used one-time event IDs, searched linearly and saved as a '*'-separated list.
        /// </summary>
        private List<IntProtected> oneTimeEventsIds = new List<IntProtected>();
        public bool HaveOneTimeEventBeenUsed(int id)
        {
            for (int i = 0; i < oneTimeEventsIds.Count; i++)
            {
                if (oneTimeEventsIds[i].Get() == id)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Adds the ID only when it is not already recorded, keeping the list free of repeats.
        /// </summary>
        public void SetOneTimeEventAsUsed(int id)
        {
            if(!HaveOneTimeEventBeenUsed(id))
            {
                oneTimeEventsIds.Add(new IntProtected(id));
            }
        }

        public IntProtected numOfBattlesInSpecialEvent =  new IntProtected(0);

        /// <summary>
        /// Passed to WorldStats price lookups for currency, nectar and trap rearm gem costs; set
        /// from server field 16.
        /// </summary>
        public AbTest.Group AbGroup
        {
            get
            {
                return abGroup;
            }
            set
            {
                abGroup = value;
            }
        }

        private AbTest.Group abGroup;

        public List<HeroBonus> BonusHeroGifts = new List<HeroBonus>();

        /// <summary>
        /// Which popup helps the player has seen, by PopupHelpStats.SerializeID.
        /// </summary>
        public bool[] PopupHelpSeen = new bool[64];

        /// <summary>
        /// warTimestamp.Ticks / 10000 turns the war end into milliseconds on the ticks scale. True
        /// only with a positive war ID and an end still ahead: an end 7,200,000 ms after the given
        /// time gives a positive difference.
        /// </summary>
        public bool IsAtWar(long timeInMiliseconds)
        {
            return (wid > 0 && warTimestamp.Ticks / 10000 - timeInMiliseconds > 0);
        }

        /// <summary>
        /// True once the server has sent the player's war data (compasses, war score).
        /// </summary>
        public bool IsActiveInWar()
        {
            return War != null;
        }

        /// <summary>
        /// Ticks / 10,000,000 gives whole seconds, from which the given time in seconds is
        /// subtracted. The result turns negative once the war end has passed and is not clamped.
        /// </summary>
        public int SecondsLeftInWar(long timeInMiliseconds)
        {
            return (int)(warTimestamp.Ticks / 10000000L - timeInMiliseconds / 1000);
        }

        /// <summary>
        /// Places a building without cost or builder checks. buildingExistInMap is false, so no
        /// origin is cleared; on success the building is inserted, its store is filled with
        /// 99999999 through StoreCurrencyInContainer, and both caches are dropped. Returns 1, or -1
        /// when the spot is taken or out of range.
        /// </summary>
        public int InsertBuildingEditorMode(Building buildingToBuy)
        {
            if(this.TryMoveBuilding(buildingToBuy.GetMapPosition(), 
                                    buildingToBuy.GetMapPosition(), 
                                    buildingToBuy.GetWidth(), 
                                    false, 
                                    buildingToBuy.IsTroopGatherer(), 
                                    buildingToBuy.IsTooBigForCorners()))
            {
                InsertBuilding(buildingToBuy);
                buildingToBuy.StoreCurrencyInContainer(99999999);
                ClearGridCache();
                ClearBuildingsCache();
                return 1;
            }
            return -1;
        }

        /// <summary>
        /// Accepts the building only if its anchor lies below the map size on both axes and that
        /// cell is empty or holds a non-renderable Building. Otherwise returns null without
        /// registering anything; FromStringV01 checks the result for null while loading.
        /// </summary>
        public Building InsertBuilding(Building building)
        {
            Point position = building.GetMapPosition();

            if (position.X < WorldStats.MAP_WIDTH && position.Y < WorldStats.MAP_HEIGHT && (map[position.X, position.Y] == null || (map[position.X, position.Y] != null && !map[position.X, position.Y].IsRenderable())))
            {
                // A live building is written to the grid and its events are routed to this
                // Player's handlers. A building already in the Deleted state is destroyed and
                // replaced by a coordinate-only Building, yet the steps below still run for it and
                // it is returned.
                if (building.GetState() != Building.BuildingState.Deleted)
                {
                    map[position.X, position.Y] = building;

                    //listen events
                    map[position.X, position.Y].TroopTrainedEvent += new OnTrainTroopHandler(OnTroopTrainedHandler);
                    map[position.X, position.Y].BuildingDeletedEvent += new OnDeleteBuildingHandler(OnBuildingDeletedHandler);
                    map[position.X, position.Y].BuildingDestroyedEvent += new OnDestroyBuildingHandler(OnBuildingDestroyedHandler);
                    map[position.X, position.Y].BuildingBuiltEvent += new OnBuildBuildingHandler(OnBuildingBuiltdHandler);
                    map[position.X, position.Y].TroopUpgradedEvent += new OnUpgradeTroopHandler(OnTroopUpgraded);
                }
                else //deleted 
                {
                    building.Destroy();
                    map[position.X, position.Y] = new Building(position.X, position.Y);
                }
            }
            else
            {
                return null;
            }
            // These references are updated for every accepted building, including one that was
            // just destroyed above; forges are appended to the list.
            if (building.IsTownhall())
            {
                townHall = building;
            }
            if(building.IsGuildHouse())
            {
                guildHouse = building;
            }
            if(building.IsForge())
            {
                forges.Add(building);
            }
            if(building.GetType() == BuildingStats.TYPE_ASGARD_GATE)
            {
                asgardGate = building;
            }
            if(building.IsNectarTavern())
            {
                nectarTavern = building;
            }
            if(building.IsHallOfAncestors())
            {
                hallOfAncestors = building;
            }
            // Only real buildings (type above 0) without an ID get one. With lastBuildingID at 41,
            // the new building receives 42 and the counter stays at 42.
            if (building.ID == 0 && building.GetType() > 0)
            {
                building.ID = ++lastBuildingID;
            }
            return building;
        }

        /// <summary>
        /// Writes the grave to both the grid and fullMapCache at the anchor cell only. fullMapCache
        /// is dereferenced directly, so GetFullMapCache must have run since the last
        /// ClearGridCache.
        /// </summary>
        public void InsertGrave(int x, int y, Building grave)
        {
            map[x, y] = grave;
            fullMapCache[x, y] = grave; //Fix glitch, because fullMapCache is generated earlier with DoomTombPlace
        }

        /// <summary>
        /// Checks in order: count limit (-3), a free builder unless the item is itself a builder
        /// (-4), placement (-1), then payment (-2). Returns 1 after inserting the building and
        /// dropping both caches.
        /// </summary>
        public int BuyAndInsertBuilding(ShopStats buildingShopStats, Building buildingToBuy)
        {
            if (HowManyWeCanBuild(buildingToBuy.GetType()) > 0)
            {
                if (GetBuildersAvailable() > 0 || buildingToBuy.IsBuilder())
                {
                    if (this.TryMoveBuilding(buildingToBuy.GetMapPosition(),
                                    buildingToBuy.GetMapPosition(),
                                    buildingToBuy.GetWidth(),
                                    false,
                                    buildingToBuy.IsTroopGatherer(),
                                    buildingToBuy.IsTooBigForCorners()))
                    {
                        // Gold, Beer and Nectar prices map onto the matching production type. The
                        // amount charged is the level-1 build cost of the item from BuildingStats,
                        // not the shop price.
                        if (buildingShopStats.GetPriceCurrency() == ShopStats.Currency.Gold
                                   || buildingShopStats.GetPriceCurrency() == ShopStats.Currency.Beer
                                   || buildingShopStats.GetPriceCurrency() == ShopStats.Currency.Nectar)
                        {
                            BuildingStats.BuildingProductionType type =
                                   buildingShopStats.GetPriceCurrency() == ShopStats.Currency.Gold ? BuildingStats.BuildingProductionType.Gold :
                                   (buildingShopStats.GetPriceCurrency() == ShopStats.Currency.Beer ? BuildingStats.BuildingProductionType.Beer : BuildingStats.BuildingProductionType.Nectar);//level is at 1 for 1st build all the time

                            if (SpendCurrency(type, WorldStats.GetInstance().GetBuildingStats(buildingShopStats.GetItemID(), 1).GetBuildCost()))
                            {
                                InsertBuilding(buildingToBuy);

                                ClearGridCache();
                                ClearBuildingsCache();

                                // Runs after the caches are cleared, so StoreCurrency rebuilds the
                                // container list with the new building in it and adds nectar equal
                                // to its capacity across the nectar stores. A new throne gets the
                                // first hero without a throne.
                                if (buildingToBuy.IsNectarContainer())
                                {
                                    this.StoreCurrency(BuildingStats.BuildingProductionType.Nectar, buildingToBuy.GetCapacity());
                                }
                                if (buildingToBuy.IsHeroThrone())
                                {
                                    AddHeroToNewThrone(buildingToBuy.ID);
                                }
                                return 1;
                            }
                        }
                        else if (buildingShopStats.GetPriceCurrency() == ShopStats.Currency.Gems)
                        {
                            // The gem price comes from the shop entry, except for item ID 8, which
                            // is priced by WorldStats.GetNextBuilderHousePrice. The gem path skips
                            // the nectar and throne steps of the branch above.
                            int price = (int)buildingShopStats.GetPrice(null);
                            if (buildingShopStats.GetItemID() == 8)
                            {
                                price = WorldStats.GetNextBuilderHousePrice(this, buildingShopStats);
                            }

                            if (SpendHardCurrency(price))
                            {
                                InsertBuilding(buildingToBuy);

                                ClearGridCache();
                                ClearBuildingsCache();

                                return 1;
                            }
                        }
                        // Reached when payment fails or the currency is none of the four handled
                        // above.
                        return -2;

                    }
                    return -1;//no place to build
                }
                return -4;//no more builders
            }
            return -3;//no more of this building
        }

        /// <summary>
        /// Checks a spot against the full-map cache and discards the resulting grid.
        /// </summary>
        public bool TryMoveBuilding(Point origin, Point destination, int size, bool buildingExistInMap, bool canBeAnywhereNearWater, bool nearWaterButNotOnCorners)
        {
            Building[,] updatedBuildingMap;
            return TryMoveBuilding(origin, destination, size, buildingExistInMap, canBeAnywhereNearWater, nearWaterButNotOnCorners, out updatedBuildingMap);
        }

        /// <summary>
        /// The static overload writes null over the moved building's cells in the array it
        /// receives, which here is fullMapCache itself. When the building is already on the grid
        /// that cached array no longer matches it, so it is dropped and regenerated on next use.
        /// </summary>
        public bool TryMoveBuilding(Point origin, Point destination, int size, bool buildingExistInMap, bool canBeAnywhereNearWater, bool nearWaterButNotOnCorners, out Building[,] updatedBuildingMap)
        {

            bool canInsert = TryMoveBuilding(origin, destination, size, buildingExistInMap, canBeAnywhereNearWater, nearWaterButNotOnCorners, GetFullMapCache(), out updatedBuildingMap);
            if(buildingExistInMap)
            {
                fullMapCache = null;
            }
            return canInsert;
        }

        /// <summary>
        /// Static placement check. It applies edge rules chosen by the two flags, optionally clears
        /// the origin footprint in oldBuildingMap (the same array is modified, not a copy), then
        /// tests a size by size square at destination for occupied cells. updatedBuildingMap is
        /// null after an early rejection and otherwise the input array.
        /// </summary>
        public static bool TryMoveBuilding(Point origin, Point destination, int size, bool buildingExistInMap, bool canBeAnywhereNearWater, bool nearWaterButNotOnCorners, Building[,] oldBuildingMap, out Building[,] updatedBuildingMap)
        {
            bool canInsert = true;
            updatedBuildingMap = null;

            // Inner buildings need a two-cell margin on every side: X must lie between 2 and
            // MAP_WIDTH - size - 2, so a 3-wide building may start no later than MAP_WIDTH - 5. Y
            // follows the same rule with MAP_HEIGHT.
            if (!canBeAnywhereNearWater && !nearWaterButNotOnCorners) //Building in the middle of the map
            {
                if (destination.X < 2 || destination.Y < 2 || destination.X > WorldStats.MAP_WIDTH - (size) - 2 || destination.Y > WorldStats.MAP_HEIGHT - (size) - 2)
                {
                    return false;
                }
            }

            // Water-edge buildings must lie inside the map and touch an edge: the spot is rejected
            // when X and Y are both strictly between 0 and their far limit. With size 2, X = 0
            // passes, as does X = MAP_WIDTH - 2.
            if (canBeAnywhereNearWater)
            {
                if (destination.X < 0 || destination.Y < 0 ||
                    destination.X > WorldStats.MAP_WIDTH - size || destination.Y > WorldStats.MAP_HEIGHT - size || //Check if border is not too big
                    (destination.X > 0 && destination.Y > 0 && destination.X < WorldStats.MAP_WIDTH - size && destination.Y < WorldStats.MAP_HEIGHT - size)) //Check if border is not in the middle
                {
                    return false;
                }
            }

            // Same edge rule, plus the anchor may not fall within 7 cells of any corner. When both
            // flags are set both checks apply, and the inner-margin check above is skipped.
            if (nearWaterButNotOnCorners)
            {
                if (destination.X < 0 || destination.Y < 0 ||
                    destination.X > WorldStats.MAP_WIDTH - size || destination.Y > WorldStats.MAP_HEIGHT - size || //Check if border is not too big
                    (destination.X > 0 && destination.Y > 0 && destination.X < WorldStats.MAP_WIDTH - size && destination.Y < WorldStats.MAP_HEIGHT - size) || //Check if border is not in the middle
                    (destination.X < 7 && destination.Y < 7) ||
                    (destination.X < 7 && destination.Y > WorldStats.MAP_HEIGHT - size - 7) ||
                    (destination.X > WorldStats.MAP_WIDTH - size - 7 && destination.Y < 7) ||
                    (destination.X > WorldStats.MAP_WIDTH - size - 7 && destination.Y > WorldStats.MAP_HEIGHT - size - 7))
                {
                    return false;
                }
            }
            Building[,] newBuildingMap = oldBuildingMap;
            // Clears the moving building's whole width by height footprint from the array so it
            // does not block its own new spot. An empty origin skips this step.
            if (buildingExistInMap)
            {
                Building movedBuilding = newBuildingMap[origin.X, origin.Y];
                if (movedBuilding != null)
                {
                    for (int i = 0; i < movedBuilding.GetWidth(); ++i)
                    {
                        for (int j = 0; j < movedBuilding.GetHeight(); ++j)
                        {
                            newBuildingMap[origin.X + i, origin.Y + j] = null;
                        }
                    }
                }
            }
            // Only a size by size square is tested, not separate width and height. Cells past the
            // map edge are not tested, and break leaves only the inner loop, though canInsert
            // stays false once set.
            for (int i = 0; i < size; i++)
            {
                for (int j = 0; j < size; j++)
                {
                    if (destination.X >= 0 && destination.Y >= 0 && destination.X + i < WorldStats.MAP_WIDTH && destination.Y + j < WorldStats.MAP_HEIGHT && newBuildingMap[destination.X + i, destination.Y + j] != null)
                    {
                        // bottom-left corner is proper, but larger buildings may collide with some building
                        canInsert = false;
                        break;
                    }
                }
            }

            updatedBuildingMap = newBuildingMap;
            return canInsert;
        }

        /// <summary>
        /// Reads the building at origin and calls GetWidth on it, so origin must hold a Building.
        /// On success the origin gets a coordinate-only Building, the object moves to destination
        /// with its position updated, and only grid caches are cleared: the category lists hold the
        /// same object and stay valid.
        /// </summary>
        public bool MoveBuilding(Point origin, Point destination)
        {
            Building movedBuilding = map[origin.X, origin.Y];
            bool canMove = TryMoveBuilding(origin, destination, movedBuilding.GetWidth(), true, movedBuilding.IsTroopGatherer(), movedBuilding.IsTooBigForCorners());
            if (canMove)
            {
                Building newOne = map[origin.X, origin.Y];
                map[origin.X, origin.Y] = new Building(origin.X, origin.Y);

                map[destination.X, destination.Y] = newOne;
                newOne.SetMapPosition(destination);
                ClearGridCache();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Subscribed in InsertBuilding. Raises the Player event first, grants experience from the
        /// deletion time in whole seconds, then empties the anchor cell, destroys the building and
        /// clears grid caches. The category lists are not rebuilt here.
        /// </summary>
        public void OnBuildingDeletedHandler(Building buildingDeleted)
        {
            if (BuildingDeletedEvent != null)
                this.BuildingDeletedEvent(buildingDeleted);

            int exp = WorldStats.GetInstance().GetExpForDeleting(buildingDeleted.GetDeleteTimeInMilliseconds() / 1000);
            if (exp > 0)
            {
                AddExperience(exp);
                if (ExperienceGainedEvent != null)
                    ExperienceGainedEvent(buildingDeleted, exp);
            }
            ClearBuildingDataFromMap(buildingDeleted);
            buildingDeleted.Destroy();
            ClearGridCache();
        }

        /// <summary>
        /// The map copy is only touched for gem trees because MakeMapCopy shares those objects with
        /// map instead of cloning them; other buildings in the copy are separate clones.
        /// </summary>
        public void ClearBuildingDataFromMap(Building building)
        {
            Point position = building.GetMapPosition();
            map[position.X, position.Y] = new Building(position.X, position.Y);

            if (mapCopy != null && mapCopy[position.X, position.Y] != null && Building.IsTreeWithGems(mapCopy[position.X, position.Y]))
            {
                mapCopy[position.X, position.Y] = new Building(mapCopy[position.X, position.Y].GetMapPosition().X, mapCopy[position.X, position.Y].GetMapPosition().Y);
            }
        }

        /// <summary>
        /// Allowed count at the level from GetRequiredBuildingLevel minus the count on the grid,
        /// buildings under construction included. A maximum of 4 with 3 placed gives 1; the result
        /// can go negative when more are placed than allowed.
        /// </summary>
        public int HowManyWeCanBuild(int buildingType)
        {
            int max = WorldStats.GetInstance().GetBuildingMaxQuantityAtTownhallLevel(buildingType, GetRequiredBuildingLevel(buildingType));
            int number = GetBuildingQuantity(buildingType);

            return (max - number);
        }

        /**
         * Returns townhall level, returns 1 if something is wrong
         */
        public int GetTownhallLevel()
        {
            CreateListOfBuildingCache();

            return townHall == null ? 1 : townHall.GetLevel();
        }

        /// <summary>
        /// Bunkers are limited by the guild house level and everything else by the townhall level;
        /// a missing building counts as level 1.
        /// </summary>
        public int GetRequiredBuildingLevel(int type)
        {
            CreateListOfBuildingCache();

            if (type == BuildingStats.TYPE_BUNKER)
            {
                return guildHouse == null ? 1 : guildHouse.GetLevel();
            }
            else
            {
                return townHall == null ? 1 : townHall.GetLevel();
            }
        }

        /// <summary>
        /// Highest forge level, 0 with no forges. Reads the forges list as it stands without
        /// rebuilding the caches.
        /// </summary>
        public int GetForgeMaxLevel()
        {
            int level = 0;
            foreach (Building forge in forges)
            {
                level = Mathf.Max(level, forge.GetLevel());
            }

            return level;
        }

        /// <summary>
        /// Troop types under upgrade in forges that have an action in progress; a type repeats if
        /// two forges upgrade it.
        /// </summary>
        public List<int> GetTroopsUpgradingNow()
        {
            List<int> res = new List<int>();
            foreach (Building forge in forges)
            {
                if (forge.HasActionInProgress() && forge.GetCurrentUpgradeStat() != null)
                {
                    res.Add(forge.GetCurrentUpgradeStat().GetTroopType());
                }
            }
            return res;
        }

        /// <summary>
        /// First forge whose current upgrade is for the type. Unlike GetTroopsUpgradingNow it does
        /// not require an action in progress.
        /// </summary>
        public Building GetForgeUpgradingTroopType(int troopType)
        {
            foreach (Building forge in forges)
            {
                if (forge.GetCurrentUpgradeStat() != null && forge.GetCurrentUpgradeStat().GetTroopType() == troopType)
                {
                    return forge;
                }
            }

            return null;
        }

        public List<UpgradeStats> GetAllUpgradesInProgress()
        {
            List<UpgradeStats> res = new List<UpgradeStats>();

            foreach (Building forge in forges)
            {
                if (forge.GetCurrentUpgradeStat() != null)
                {
                    res.Add(forge.GetCurrentUpgradeStat());
                }
            }

            return res;
        }

        /// <summary>
        /// Compares by reference, so an equal but separate UpgradeStats object does not match.
        /// </summary>
        public bool IsUpgradeInProgress(UpgradeStats upgrade)
        {
            foreach (Building forge in forges)
            {
                if (forge.GetCurrentUpgradeStat() == upgrade)
                {
                    return true;
                }
            }

            return false;
        }

        public Building GetForgeWithId(int id)
        {
            foreach (var forge in forges)
            {
                if (forge.ID == id)
                {
                    return forge;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns 0 without a guild house, unlike GetRequiredBuildingLevel, which uses 1.
        /// </summary>
        public int GetGuildHouseLevel()
        {
            return guildHouse == null ? 0 : guildHouse.GetLevel();
        }

        /// <summary>
        /// Counts anchor cells of the given type over the whole grid, whatever their state, without
        /// using the caches.
        /// </summary>
        public int GetBuildingQuantity(int buildingType)
        {
            int quantity = 0;

            for (int i = 0; i < WorldStats.MAP_WIDTH; ++i)
            {
                for (int j = 0; j < WorldStats.MAP_HEIGHT; ++j)
                {
                    if (map[i, j] != null && map[i, j].GetType() == buildingType)
                        quantity++;
                }
            }

            return quantity;
        }

        /// <summary>
        /// Counts renderable buildings of the type from the cache; with countOnlyBuilded, those
        /// whose state is Building are left out.
        /// </summary>
        public int GetBuildingQuantityOfBuildedBuildingsFromCache(int buildingType, bool countOnlyBuilded)
        {
            CreateListOfBuildingCache();

            int quantity = 0;

            for(int i = 0; i < allBuildingsCache.Count; ++i)
            {
                if(allBuildingsCache[i].GetType() == buildingType && (countOnlyBuilded == false || allBuildingsCache[i].GetState() != Building.BuildingState.Building))
                {
                    quantity++;
                }
            }

            return quantity;
        }

        /// <summary>
        /// Highest level among matching renderable buildings, 0 when there is none.
        /// </summary>
        public int GetBuildingHighestLevelFromCache(int buildingType, bool countOnlyBuilded)
        {
            CreateListOfBuildingCache();

            int level = 0;

            for (int i = 0; i < allBuildingsCache.Count; ++i)
            {
                if (allBuildingsCache[i].GetType() == buildingType && (countOnlyBuilded == false || allBuildingsCache[i].GetState() != Building.BuildingState.Building))
                {
                    if(allBuildingsCache[i].GetLevel() > level)
                    {
                        level = allBuildingsCache[i].GetLevel();
                    }
                }
            }

            return level;
        }

        /**
         * Returns 1: ok, -1: no builders available, -2: no current ressources sufficient
         */
        public int DeleteBuilding(Building building)
        {
            // The delete cost is checked against the balance of the building's build currency:
            // gold, nectar, and beer for any other currency. Once paid, StartDelete begins the
            // timed deletion; grid cleanup happens in OnBuildingDeletedHandler when the building
            // raises its deleted event.
            if (GetBuildersAvailable() > 0)
            {
                BuildingStats stat = WorldStats.GetInstance().GetBuildingStats(building.GetType(), building.GetLevel());

                if (stat.GetDeleteCost() <= (stat.GetBuildCurrency() == BuildingStats.BuildingProductionType.Gold ? GetGold() : (stat.GetBuildCurrency() == BuildingStats.BuildingProductionType.Nectar ? GetNectar() : GetBeer())))
                {
                    SpendCurrency(stat.GetBuildCurrency(), stat.GetDeleteCost());

                    building.StartDelete();

                    return 1; //everything is ok
                }
                return -2; // not enough resources
            }
            return -1; // no builder available
        }

        /// <summary>
        /// Townhalls skip the level-cap test. The next level's build cost is charged in the
        /// building's currency, the commenced event is raised, and StartUpgrade receives the active
        /// acceleration artifact. Returns 1, -1 at cap, -2 without a free builder, -3 when
        /// unaffordable.
        /// </summary>
        public int UpgradeBuilding(Building building)
        {
            if ((building.IsTownhall() || building.GetLevel() < WorldStats.GetInstance().GetBuildingMaxLevelAtTownhallLevel(building.GetType(), GetTownhallLevel())))
            {
                if (GetBuildersAvailable() > 0)
                {
                    BuildingStats stat = WorldStats.GetInstance().GetBuildingStats(building.GetType(), building.GetLevel() + 1);
                    if (SpendCurrency(building.GetBuildingCurrency(), stat.GetBuildCost()))
                    {
                        if (BuildingUpgradeCommencedEvent != null)
                        {
                            BuildingUpgradeCommencedEvent(building, stat);
                        }
                        
                        building.StartUpgrade(Artifacts.GetActiveAcceleration());

                        // Its return value is not used.
                        building.GetCurrentActionProgress();

                        return 1; //everything is ok
                    }
                    return -3; // not enough resources
                }
                return -2; // no builders available
            }
            return -1; // max level reach
        }

        /// <summary>
        /// Multi-upgrade uses the first building's type and level for the cap and cost, and
        /// Building.IsValidForMultiUpgrade for the set. One free builder is enough, and the cost is
        /// multiplied by the count: three buildings at 1000 each charge 3000 in one SpendCurrency
        /// call.
        /// </summary>
        public int UpgradeBuildings(Building[] buildings)
        {
            if (buildings[0].GetLevel() < WorldStats.GetInstance().GetBuildingMaxLevelAtTownhallLevel(buildings[0].GetType(), GetTownhallLevel()) && Building.IsValidForMultiUpgrade(buildings))
            {
                if (GetBuildersAvailable() > 0)
                {
                    BuildingStats stat = WorldStats.GetInstance().GetBuildingStats(buildings[0].GetType(), buildings[0].GetLevel() + 1);
                    if (SpendCurrency(buildings[0].GetBuildingCurrency(), stat.GetBuildCost() * buildings.Length))
                    {
                        for (int i = 0; i < buildings.Length; i++)
                        {
                            // Each nectar-priced building is logged separately with the
                            // single-building cost.
                            if (buildings[i].GetBuildingCurrency() == BuildingStats.BuildingProductionType.Nectar)
                            {
                                GameManager.Instance.GetNetworkManager().SendNectarLogRequest(NectarLogRequest.RequestForBuyingBuilding(this, buildings[i].GetType(), stat.GetBuildCost()));
                            }

                            buildings[i].StartUpgrade(Artifacts.GetActiveAcceleration());

                            buildings[i].GetCurrentActionProgress();
                        }
                        return 1; //everything is ok
                    }
                    return -3; // not enough resources
                }
                return -2; // no builders available
            }
            return -1; // max level reach
        }
        
        /// <summary>
        /// The throne's hero must be set. Its cap index selects the HeroThroneStats entry that
        /// gives both price and currency; an index at or past the end of the list means the cap is
        /// reached (-1). Returns 0 for buildings that are not thrones.
        /// </summary>
        public int TrainHeroBasic(Building building)
        {
            if (!building.IsHeroThrone())
            {
                return 0;
            }
            List<HeroThroneStats> heroThroneStats = WorldStats.GetInstance().GetHeroThroneStats();
            if (heroThroneStats.Count > (building.hero.GetHeroLevelCapIndex()))
            {
                if (GetBuildersAvailable() > 0)
                {
                    if (SpendCurrency(heroThroneStats[building.hero.GetHeroLevelCapIndex()].GetPriceCurrencyType(), heroThroneStats[building.hero.GetHeroLevelCapIndex()].GetPrice()))
                    {
                        building.StartTrainingHeroBasic(Artifacts.GetActiveAcceleration());

                        building.GetCurrentActionProgress();

                        return 1; //everything is ok
                    }
                    return -3; // not enough resources
                }
                return -2; // no builders available
            }
            return -1; // max level reach
        }

        /// <summary>
        /// Same checks as TrainHeroBasic without any payment: the target level is stored on the
        /// hero before training starts.
        /// </summary>
        public int TrainHeroMaster(Building building, int targetLevel)
        {
            if (!building.IsHeroThrone())
            {
                return 0;
            }
            List<HeroThroneStats> heroThroneStats = WorldStats.GetInstance().GetHeroThroneStats();
            if (heroThroneStats.Count > (building.hero.GetHeroLevelCapIndex()))
            {
                if (GetBuildersAvailable() > 0)
                {
                    building.hero.SetTargetLevel(targetLevel);

                    building.StartTrainingHeroMaster(Artifacts.GetActiveAcceleration());

                    building.GetCurrentActionProgress();

                    return 1; //everything is ok
                }
                return -2; // no builders available
            }
            return -1; // max level reach
        }

        /// <summary>
        /// Boost towers only (0 otherwise). Switching from BoostType.None is free; otherwise the
        /// level's switch cost is charged in nectar, and a cost of 0 passes SpendCurrency at once.
        /// Returns 1, -2 when unaffordable, -1 without a builder.
        /// </summary>
        public int ChangeBoost(Building building, Building.BoostType nextBoost)
        {
            if (!building.IsBoostTower())
            {
                return 0;
            }

            BoostStats stats = WorldStats.GetInstance().GetBoostStats(building.GetLevel());

            if (GetBuildersAvailable() > 0)
            {
                int nectarCost = building.GetBoostType() == Building.BoostType.None ? 0 : stats.GetSwitchCost();

                if (SpendCurrency(BuildingStats.BuildingProductionType.Nectar, nectarCost))
                {
                    building.StartChangingBoost(nextBoost);

                    return 1; //everything is ok
                }
                return -2; // not enough resources
            }
            return -1; // no builders available
        }

        /// <summary>
        /// Links each throne to the hero whose saved throne ID matches it, then sets the throne ID
        /// of every unmatched hero to -1. A throne with no matching hero keeps whatever hero
        /// reference it already had.
        /// </summary>
        public void AddHeroesReferenceToThrones()
        {
            CreateListOfBuildingCache();

            List<int> thronesIdToIgnore = new List<int>();

            for (int j = 0; j < heroThronesCache.Count; j++)
            {
                for (int i = 0; i < heroes.Count; i++)
                {
                    if (heroThronesCache[j].ID == heroes[i].GetThroneId())
                    {
                        heroThronesCache[j].hero = heroes[i];
                        thronesIdToIgnore.Add(heroThronesCache[j].ID);
                    }
                }
            }
            for (int i = 0; i < heroes.Count; i++)
            {
                if(!thronesIdToIgnore.Contains(heroes[i].GetThroneId()))
                {
                    heroes[i].SetThroneId(-1);
                }
            }
        }

        /// <summary>
        /// Heroes not seated on any throne carry -1.
        /// </summary>
        public int GetHeroesCountWithoutThrone()
        {
            int count = 0;
            for (int i = 0; i < heroes.Count; i++)
            {
                if (heroes[i].GetThroneId() == -1)
                {
                    count++;
                }
            }
            return count;
        }

        public int GetThronesCount()
        {
            CreateListOfBuildingCache();
            return heroThronesCache.Count;
        }

        /// <summary>
        /// heroIndex indexes the heroes list, while throneIndex is compared with throne building
        /// IDs. The hero previously on that throne is not updated.
        /// </summary>
        public void AddHeroToThrone(int heroIndex, int throneIndex)
        {
            CreateListOfBuildingCache();

            for (int j = 0; j < heroThronesCache.Count; j++)
            {
                if (heroThronesCache[j].ID == throneIndex)
                {
                    heroThronesCache[j].hero = heroes[heroIndex];
                    heroThronesCache[j].hero.SetThroneId(heroThronesCache[j].ID);
                    break;
                }
            }            
        }

        /// <summary>
        /// Makes sure at least one hero exists, then seats the first unseated hero on the throne
        /// with this ID; does nothing when every hero is seated.
        /// </summary>
        public void AddHeroToNewThrone(int throneIndex)
        {
            CreateListOfBuildingCache();
            InitHeroes();

            for (int i = 0; i < heroes.Count; i++)
            {
                if (heroes[i].GetThroneId() == -1)
                {
                    AddHeroToThrone(i, throneIndex);
                    break;
                }
            }         
        }

        /// <summary>
        /// Reads heroThronesCache without rebuilding it. A hero whose throne ID matches no throne
        /// counts as training, which keeps unseated heroes out of GetTotalHeroesCountThatCanFight.
        /// </summary>
        public bool IsHeroTraining(int heroIndex)
        {
            for (int j = 0; j < heroThronesCache.Count; j++)
            {
                if (heroThronesCache[j].ID == heroes[heroIndex].GetThroneId())
                {
                    return heroThronesCache[j].GetCurrentActionTimeLeftInSeconds() > 0;
                }
            }
            return true;
        }

        /// <summary>
        /// Notifies the server before activating locally; null is ignored.
        /// </summary>
        public void ActivateArtifact(Artifact artifact)
        {
            if (artifact == null) return;

            GameManager.Instance.GetNetworkManager().UseItem(this, artifact);
            Artifacts.Activate(this, artifact);
        }

        /// <summary>
        /// New artifacts are skipped. A non-special acceleration artifact is applied to every grid
        /// building with an action in progress; a special one runs its SpecialArtifactEffect. Other
        /// non-special kinds have no effect here.
        /// </summary>
        public void ApplyArtifactEffects(Artifact artifact)
        {
            if (artifact == null || artifact.IsNew()) return;

            if (!artifact.IsSpecial())
            {
                if (artifact is AccelerationArtifact)
                {
                    for (int i = 0; i < WorldStats.MAP_WIDTH; i++)
                    {
                        for (int j = 0; j < WorldStats.MAP_HEIGHT; j++)
                        {
                            if (map[i, j] != null && map[i, j].HasActionInProgress())
                            {
                                map[i, j].ApplyArtifactEffects(artifact);
                            }
                        }
                    }
                }
            }

            if (artifact.IsSpecial())
            {
                SpecialArtifactEffect effect = SpecialArtifactEffect.FromId(artifact.GetSpecialID());
                effect.OnActivate(this);
            }
        }

        public void DeactivateArtifact(Artifact artifact)
        {
            if (artifact == null) return;

            Artifacts.ManualDeactivate(this, artifact);
        }

        /// <summary>
        /// Counterpart of ApplyArtifactEffects without the IsNew check: acceleration artifacts are
        /// removed from busy buildings and production artifacts from factories.
        /// </summary>
        public void RemoveArtifactEffects(Artifact artifact)
        {
            if (artifact == null) return;

            if (artifact is AccelerationArtifact)
            {
                for (int i = 0; i < WorldStats.MAP_WIDTH; i++)
                {
                    for (int j = 0; j < WorldStats.MAP_HEIGHT; j++)
                    {
                        if (map[i, j] != null && map[i, j].HasActionInProgress())
                        {
                            map[i, j].RemoveArtifactEffects(artifact);
                        }
                    }
                }
            }
            else if (artifact is ProductionArtifact)
            {
                for (int i = 0; i < WorldStats.MAP_WIDTH; i++)
                {
                    for (int j = 0; j < WorldStats.MAP_HEIGHT; j++)
                    {
                        if (map[i, j] != null && map[i, j].IsFactory())
                        {
                            map[i, j].RemoveArtifactEffects(artifact);
                        }
                    }
                }
            }
        }

        #region heroes

        /// <summary>
        /// Guarantees a first hero of type Thor when the list is empty.
        /// </summary>
        public void InitHeroes()
        {
            if (heroes.Count == 0)
            {
                AddHero(HeroStats.Type.Thor);
            }
        }

        /// <summary>
        /// Does nothing when the hero is already owned. Thor starts at level 1; any other hero
        /// starts at 75% of the highest owned hero level, rounded, and one higher when that lands
        /// on a multiple of 10. Highest 12 gives 9; highest 40 gives 30, then 31. The third value
        /// is the throne stats index for that level.
        /// </summary>
        public void AddHero(HeroStats.Type heroType)
        {
            if (GetHero(heroType) == null)
            {
                int startLevel = 1;
                if (heroType != HeroStats.Type.Thor)
                {
                    int highestLevel = 1;
                    for (int i = 0; i < heroes.Count; i++)
                    {
                        if (heroes[i].GetLevel() > highestLevel)
                        {
                            highestLevel = heroes[i].GetLevel();
                        }
                    }
                    // Mathf.RoundToInt rounds halves to even, so a highest level of 2 gives 1.5,
                    // which becomes 2.
                    startLevel = Mathf.RoundToInt(highestLevel * 0.75f);
                    if (startLevel % 10 == 0)
                    {
                        startLevel++;
                    }
                }
                heroes.Add(new Hero(heroType, new IntProtected(0), new IntProtected(startLevel), new IntProtected(WorldStats.GetInstance().GetHeroThroneStatsIndexForLevel(startLevel))));
            }
        }

        /// <summary>
        /// Fails when the hero is owned or unaffordable. The price uses the cached discount event;
        /// gem prices go through SpendHardCurrency, gold and beer map to their production types,
        /// and any other currency is charged as nectar.
        /// </summary>
        public bool UnlockHero(HeroStats.Type heroType)
        {
            if (GetHero(heroType) == null)
            {
                ShopStats.Currency currency = WorldStats.GetInstance().GetHeroStats(heroType).GetCurrType();
                EventData discountEvent = GameManager.Instance.CachedDiscountEventData;
                if (currency == ShopStats.Currency.Gems)
                {
                    if (SpendHardCurrency(HeroStats.GetPriceForHero(heroType, discountEvent, false)))
                    {
                        UnlockHeroSuccessfull(heroType);
                        return true;
                    }
                }
                else
                {
                    BuildingStats.BuildingProductionType type = currency == ShopStats.Currency.Gold ? BuildingStats.BuildingProductionType.Gold :
                        (currency == ShopStats.Currency.Beer ? BuildingStats.BuildingProductionType.Beer : BuildingStats.BuildingProductionType.Nectar);
                    if (SpendCurrency(type, HeroStats.GetPriceForHero(heroType, discountEvent, false)))
                    {
                        UnlockHeroSuccessfull(heroType);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the hero, logs it, then seats heroes[Count - 1], the last hero in the list, on the
        /// first throne without a hero and tells that throne. If the hero was already owned,
        /// AddHero adds nothing and the last existing hero is the one seated.
        /// </summary>
        public void UnlockHeroSuccessfull(HeroStats.Type heroType)
        {
            AddHero(heroType);
            EventsManager.Instance.LogHeroUnlocked(heroType);

            CreateListOfBuildingCache();
            for (int i = 0; i < heroThronesCache.Count; i++)
            {
                if (heroThronesCache[i].hero == null)
                {
                    AddHeroToThrone(heroes.Count - 1, heroThronesCache[i].ID);
                    heroThronesCache[i].OnHeroChanged();
                    break;
                }
            }
        }

        /// <summary>
        /// Looks the throne up by building ID; an unknown ID reports false.
        /// </summary>
        public bool isThroneTrainingHero(int throneId)
        {
            CreateListOfBuildingCache();
            for (int i = 0; i < heroThronesCache.Count; i++)
            {
                if (heroThronesCache[i].ID == throneId)
                {
                    return heroThronesCache[i].IsUpgradingOrBuildingOrDeletingOrTrainingHero();
                }
            }
            return false;
        }

        public Building GetHeroThroneById(int throneId)
        {
            CreateListOfBuildingCache();
            for (int i = 0; i < heroThronesCache.Count; i++)
            {
                if (heroThronesCache[i].ID == throneId)
                {
                    return heroThronesCache[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Cancels any running action on the throne, seats the new hero, marks the previous hero
        /// unseated with -1 and notifies the throne. GetHero must find the new type. If that hero
        /// sat on another throne, that throne still references it.
        /// </summary>
        public void ChangeHeroOnThrone(int throneId, HeroStats.Type newHeroType)
        {
            CreateListOfBuildingCache();
            for (int i = 0; i < heroThronesCache.Count; i++)
            {
                if (heroThronesCache[i].ID == throneId)
                {
                    if (heroThronesCache[i].IsUpgradingOrBuildingOrDeletingOrTrainingHero())
                    {
                        heroThronesCache[i].CancelCurrentAction();
                    }

                    Hero newHero = GetHero(newHeroType);
                    newHero.SetThroneId(throneId);
                    if (heroThronesCache[i].hero != null)
                    {
                        heroThronesCache[i].hero.SetThroneId(-1);
                    }
                    heroThronesCache[i].hero = newHero;
                    heroThronesCache[i].OnHeroChanged();
                    break;
                }
            }
        }

        /// <summary>
        /// False while any throne has its changingHero flag raised.
        /// </summary>
        public bool CanChangeHero()
        {
            CreateListOfBuildingCache();
            for (int i = 0; i < heroThronesCache.Count; i++)
            {
                if (heroThronesCache[i].changingHero)
                {
                    return false;
                }
            }
            return true;
        }

        public void ClearChangeHeroFlag()
        {
            CreateListOfBuildingCache();
            for (int i = 0; i < heroThronesCache.Count; i++)
            {
                heroThronesCache[i].changingHero = false;
            }
        }

        /// <summary>
        /// Throne IDs minus those held by heroes, using LINQ Except, which also drops duplicates.
        /// Returns the first remaining ID in cache order, column by column across the grid, or -1.
        /// </summary>
        public int GetFreeThrone()
        {
            CreateListOfBuildingCache();

            List<int> occupiedThroneIds = new List<int>();
            List<int> throneIds = new List<int>();

            foreach (Hero hero in heroes)
            {
                occupiedThroneIds.Add(hero.GetThroneId());
            }

            foreach (Building throne in heroThronesCache)
            {
                throneIds.Add(throne.ID);
            }

            IEnumerator<int> freeThrones = throneIds.Except(occupiedThroneIds).GetEnumerator();
            return freeThrones.MoveNext() ? freeThrones.Current : -1;
        }

        public Hero GetHero(HeroStats.Type heroType)
        {
            for (int i = 0; i < heroes.Count; i++)
            {
                if (heroes[i].GetHeroType() == heroType)
                {
                    return heroes[i];
                }
            }
            return null;
        }

        /// <summary>
        /// First hero with the highest level; null with no heroes.
        /// </summary>
        public Hero GetMaxedHero()
        {
            int maxLevel = -1;
            Hero maxedHero = null;
            for (int i = 0; i < heroes.Count; i++)
            {
                if (heroes[i].GetLevel() > maxLevel)
                {
                    maxLevel = heroes[i].GetLevel();
                    maxedHero = heroes[i];
                }
            }
            return maxedHero;
        }

        #endregion heroes

        #region building actions

        /// <summary>
        /// Builder buildings may start without a free builder. No currency is taken here; for
        /// nectar-priced buildings only a log request is sent before StartBuild.
        /// </summary>
        public bool BuildBuilding(Building building)
        {
            if (GetBuildersAvailable() > 0 || building.IsBuilder())
            {
                if (building.GetBuildingCurrency() == BuildingStats.BuildingProductionType.Nectar)
                {
                    GameManager.Instance.GetNetworkManager().SendNectarLogRequest(NectarLogRequest.RequestForBuyingBuilding(this, building.GetType(), building.GetBuildCost()));
                }
                building.StartBuild(Artifacts.GetActiveAcceleration());
                return true;
            }
            return false;
        }

        /// <summary>
        /// The gem price depends on the building and its remaining seconds at the moment of the
        /// call.
        /// </summary>
        public bool AccelerateCurrentAction(Building building)
        {
            int price = WorldStats.GetPriceForAccelerationInSeconds(building, building.GetCurrentActionTimeLeftInSeconds());
            if (SpendHardCurrency(price))
            {
                building.AccelerateCurrentAction();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Needs a forge of at least the upgrade's unlock level (-1 otherwise). Nectar upgrades
        /// cost nectar and are logged; all others cost beer. Returns -2 when unaffordable.
        /// </summary>
        public int UpgradeTroopStats(Building building, UpgradeStats upgrade)
        {
            if (building.GetType() == BuildingStats.TYPE_FORGE && building.GetLevel() >= upgrade.GetUnlockLevelCondition())
            {
                BuildingStats.BuildingProductionType currency = upgrade.IsNectarUpgrade() ? BuildingStats.BuildingProductionType.Nectar : BuildingStats.BuildingProductionType.Beer;
                if (SpendCurrency(currency, upgrade.GetUpgradeCost()))
                {
                    if (upgrade.IsNectarUpgrade())
                    {
                        GameManager.Instance.GetNetworkManager().SendNectarLogRequest(NectarLogRequest.RequestForUpgradingTroop(this, upgrade.GetTroopType(), upgrade.GetID(), upgrade.GetUpgradeCost()));
                    }
                    building.StartTroopUpgrade(upgrade, Artifacts.GetActiveAcceleration());
                    return 1;
                }
                return -2; // not enough resources
            }
            return -1; // forge level too low
        }

        #endregion building actions

        #region troops

        /// <summary>
        /// Fails when the tavern lacks space. Beer taverns charge beer, the nectar tavern charges
        /// nectar and logs it; the cost is taken before StartTraining, whose result is returned as
        /// is. forceAtStart is passed through to StartTraining.
        /// </summary>
        public bool InsertTroopInTrainingQueue(Building trainCamp, int type, bool forceAtStart = false)
        {
            if (!trainCamp.HasTrainingSpaceFor(type))
                return false;
            if (!trainCamp.IsNectarTavern())
            {
                if (GetBeer() >= GetTroopUpgrade(type).GetTrainingCost())
                {
                    SpendCurrency(BuildingStats.BuildingProductionType.Beer, GetTroopUpgrade(type).GetTrainingCost());
                    return trainCamp.StartTraining(type, forceAtStart);
                }
            }
            else if (GetNectar() >= GetTroopUpgrade(type).GetTrainingCost())
            {
                GameManager.Instance.GetNetworkManager().SendNectarLogRequest(NectarLogRequest.RequestForBuyingTroop(this, type, GetTroopUpgrade(type).GetTrainingCost()));
                SpendCurrency(BuildingStats.BuildingProductionType.Nectar, GetTroopUpgrade(type).GetTrainingCost());
                return trainCamp.StartTraining(type, forceAtStart);
            }
            return false;
        }

        /// <summary>
        /// Refunds the current training cost of the type in the tavern's currency. StoreCurrency
        /// drops anything the stores cannot hold, so a full store loses part of the refund.
        /// </summary>
        public void RemoveTroopInTrainingQueue(Building trainCamp, int type)
        {
            BuildingStats.BuildingProductionType currency = trainCamp.IsNectarTavern() ? BuildingStats.BuildingProductionType.Nectar : BuildingStats.BuildingProductionType.Beer;
            StoreCurrency(currency, GetTroopUpgrade(type).GetTrainingCost());
            trainCamp.RemoveTroopFromTrainingQueue(type, false);
        }

        /// <summary>
        /// Subscribed to each building's troop-trained event. The type is first reduced modulo 41,
        /// so 45 becomes 4. If a container accepts the troop, listeners are told, the queue entry
        /// is removed, and a tavern whose recorded start state is Training remembers its first
        /// trained troop; with no room, training is paused.
        /// </summary>
        private void OnTroopTrainedHandler(Building sourceBuilding, int type)
        {
            type %= 41;
            Troop troop = new Troop(type);
            Building container = StoreTroop(troop, true);
            if (container != null)
            {
                if (TroopTrainedEvent != null)
                {
                    TroopTrainedEvent(sourceBuilding, container, troop);
                }
                sourceBuilding.RemoveTroopFromTrainingQueue(type, true);
                if (sourceBuilding.stateOnStart == Building.BuildingState.Training && sourceBuilding.lastTrainedTroop == null)
                {
                    sourceBuilding.lastTrainedTroop = troop;
                }
            }
            else
            {
                sourceBuilding.PauseTraining();
            }
        }

        /// <summary>
        /// Allowed only when stored troops plus the whole queue fit in the boats. The gem price
        /// covers the total remaining time; then each queue head is stored and removed until the
        /// queue is empty. A troop no container accepts is still removed from the queue.
        /// </summary>
        public bool AccelerateTraining(Building trainCamp)
        {
            if (!IsAccelerateTrainingAvailable(trainCamp))
            {
                return false;
            }

            int price = WorldStats.GetPriceForAccelerationInSeconds(trainCamp.GetTotalTrainingTimeLeftInSeconds());
            if (SpendHardCurrency(price))
            {
                while (trainCamp.GetTrainingQueue().Count >= 1)
                {
                    // Index [0][0] is read as the troop type of the first queue entry.
                    int type = trainCamp.GetTrainingQueue()[0][0].Get();
                    Troop troop = new Troop(type);
                    Building container = StoreTroop(troop, true);
                    if (TroopTrainedEvent != null && container != null)
                    {
                        TroopTrainedEvent(trainCamp, container, troop);
                    }
                    trainCamp.RemoveTroopFromTrainingQueue(type, false);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same test and price as AccelerateTraining, without paying or moving troops.
        /// </summary>
        public bool CanAccelerateTraining(Building trainCamp)
        {
            if (!IsAccelerateTrainingAvailable(trainCamp))
            {
                return false;
            }

            int price = WorldStats.GetPriceForAccelerationInSeconds(trainCamp.GetTotalTrainingTimeLeftInSeconds());
            return GetHardCurrency() >= price;
        }

        /// <summary>
        /// The tavern's ID must be a key in ArmyTemplates. The new template is named with the
        /// localization key and its 1-based number and given its 0-based index: with 2 templates,
        /// it becomes number 3 at index 2.
        /// </summary>
        public bool BuyTemplate(Building trainCamp)
        {
            int price = WorldStats.GetInstance().GetPriceForArmyTemplate(ArmyTemplates[trainCamp.ID], false);
            if (SpendHardCurrency(price))
            {
                ArmyTemplates[trainCamp.ID].Add(new ArmyTemplate("{tavern_template_new} " + (ArmyTemplates[trainCamp.ID].Count + 1), ArmyTemplates[trainCamp.ID].Count));
                return true;
            }
            return false;
        }

        /// <summary>
        /// One price for the whole pack; every tavern with fewer than 5 templates gains one, the
        /// others are left as they are.
        /// </summary>
        public bool BuyTemplatesPack()
        {
            int price = WorldStats.GetInstance().GetPriceForArmyTemplate(ArmyTemplates, false);
            if (SpendHardCurrency(price))
            {
                foreach (List<ArmyTemplate> templates in ArmyTemplates.Values)
                {
                    if (templates.Count < 5)
                    {
                        templates.Add(new ArmyTemplate("{tavern_template_new} " + (templates.Count + 1), templates.Count));
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Boat capacity is checked only for troops with positive size, so size-0 troops skip the
        /// limit. Containers are tried in grid scan order and the first that accepts wins. With
        /// countForQuest, a Training chapter advances by the troop size and recruit achievements
        /// update. Returns null when nothing accepts.
        /// </summary>
        public Building StoreTroop(Troop troop, bool countForQuest = true)
        {
            CreateListOfBuildingCache();

            if (troop.GetSize() > 0 && GetTotalStoredTroopsSpaceUsage() + troop.GetSize() > GetTotalBoatsCapacity())
            {
                return null;
            }

            foreach (Building container in troopContainerBuildingsCache)
            {
                if (container.StoreTroop(troop))
                {
                    Chapter current = Diary.GetCurrentChapter();
                    if (current != null && current.GetChapterType() == Chapter.Type.Training)
                    {
                        if (countForQuest)
                        {
                            Diary.MakeQuestProgress(current, troop.GetSize());
                        }
                    }
                    if (countForQuest)
                    {
                        UpdateRecruitAchievementsAndQuests(troop);
                    }
                    return container;
                }
            }
            return null;
        }

        /// <summary>
        /// Takes the first matching troop from any container and attaches the player's current
        /// upgrade for its type; null when none is stored.
        /// </summary>
        public Troop ReleaseTroop(int type)
        {
            CreateListOfBuildingCache();

            foreach (Building container in troopContainerBuildingsCache)
            {
                Troop troop = container.ReleaseTroop(type);
                if (troop != null)
                {
                    troop.SetUpgrade(GetTroopUpgrade(troop.GetType()));
                    return troop;
                }
            }
            return null;
        }

        /// <summary>
        /// Guild troops are limited by GetDefenseCapacity, which depends on honor level; returns
        /// null without a guild house or without space.
        /// </summary>
        public Building StoreGuildTroop(Troop troop)
        {
            if (guildHouse != null)
            {
                if (troop.GetSize() > 0 && GetGuildTroopsSpaceUsed() + troop.GetSize() > GetDefenseCapacity())
                {
                    return null;
                }
                if (guildHouse.StoreGuildTroop(troop))
                {
                    return guildHouse;
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// The cap is the value of the last entry in the guild donation stats list at index 1. Up
        /// to the room under that cap is added: with a cap of 5, 3 stored and a request of 4, two
        /// are stored. The guild house is reported as the source.
        /// </summary>
        public void AddWarHorns(int count)
        {
            int currentHorns = 0;
            if (GetTroopsCountPerType().ContainsKey(TroopStats.TROOP_TYPE_TRUMPETER))
            {
                currentHorns = GetTroopsCountPerType()[TroopStats.TROOP_TYPE_TRUMPETER];
            }

            int maxHorns = WorldStats.GetInstance().GetGuildDonationStats()[1][WorldStats.GetInstance().GetGuildDonationStats()[1].Count - 1].GetValue();
            for (int i = 0; i < Mathf.Min(maxHorns - currentHorns, count); i++)
            {
                Troop horn = new Troop(TroopStats.TROOP_TYPE_TRUMPETER);
                Building container = StoreTroop(horn, true);
                if (container != null && TroopTrainedEvent != null)
                {
                    TroopTrainedEvent(guildHouse, container, horn);
                }
            }
        }

        public void ResumeAllTrainingCamps()
        {
            CreateListOfBuildingCache();
            foreach (Building tavern in trainingBuildingsCache)
            {
                tavern.ResumeTraining();
            }
        }

        /// <summary>
        /// Returns the tavern's position in the cache list, or 0 when not found, which is also the
        /// first tavern's index.
        /// </summary>
        public int GetIndexOfTavern(int tavernID)
        {
            CreateListOfBuildingCache();
            for (int i = 0; i < trainingBuildingsCache.Count; i++)
            {
                if (trainingBuildingsCache[i].ID == tavernID)
                {
                    return i;
                }
            }
            return 0;
        }

        public int GetTotalTavernCount()
        {
            CreateListOfBuildingCache();
            return trainingBuildingsCache.Count;
        }

        public Building GetTavern(int index)
        {
            CreateListOfBuildingCache();
            if (index >= 0 && index < trainingBuildingsCache.Count)
            {
                return trainingBuildingsCache[index];
            }
            return null;
        }

        public Building GetAnyTavern(bool nectarTavern)
        {
            CreateListOfBuildingCache();
            foreach (Building tavern in trainingBuildingsCache)
            {
                if (tavern.IsNectarTavern() == nectarTavern)
                {
                    return tavern;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the cache list itself; a rebuild replaces it with a new list.
        /// </summary>
        public List<Building> GetTaverns()
        {
            CreateListOfBuildingCache();
            return trainingBuildingsCache;
        }

        public int GetTotalTroopsCount()
        {
            CreateListOfBuildingCache();
            int count = 0;
            foreach (Building container in troopContainerBuildingsCache)
            {
                count += container.GetTotalTroopsCount();
            }
            return count;
        }

        public int GetTotalTroopsCountThatCanFight(bool isMission = false)
        {
            CreateListOfBuildingCache();
            int count = 0;
            foreach (Building container in troopContainerBuildingsCache)
            {
                count += container.GetTotalTroopsCountThatCanFight(isMission);
            }
            return count;
        }

        /// <summary>
        /// Counts active heroes whose throne has no time left on its action; see IsHeroTraining for
        /// unseated heroes.
        /// </summary>
        public int GetTotalHeroesCountThatCanFight()
        {
            int count = 0;
            for (int i = 0; i < heroes.Count; i++)
            {
                count += heroes[i].IsActive() && !IsHeroTraining(i) ? 1 : 0;
            }
            return count;
        }

        /// <summary>
        /// Index in the heroes list by reference, or -1.
        /// </summary>
        public int GetHeroID(Hero hero)
        {
            for (int i = 0; i < heroes.Count; i++)
            {
                if (heroes[i] == hero)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// True when stored troops plus everything queued in this tavern fit into total boat
        /// capacity.
        /// </summary>
        public bool IsAccelerateTrainingAvailable(Building tavern)
        {
            return GetTotalStoredTroopsSpaceUsage() + tavern.GetTrainingQueueSpaceUsage() <= GetTotalBoatsCapacity();
        }

        public int GetTotalStoredTroopsSpaceUsage()
        {
            CreateListOfBuildingCache();
            int spaceUsed = 0;
            foreach (Building container in troopContainerBuildingsCache)
            {
                spaceUsed += container.GetTroopBoatSpaceUsage();
            }
            return spaceUsed;
        }

        public int GetTotalTrainingQueueSpaceUsage()
        {
            CreateListOfBuildingCache();
            int spaceUsed = 0;
            foreach (Building tavern in trainingBuildingsCache)
            {
                spaceUsed += tavern.GetTrainingQueueSpaceUsage();
            }
            return spaceUsed;
        }

        /// <summary>
        /// Sums free training space separately for the nectar tavern and the beer taverns; both
        /// outputs are reset first.
        /// </summary>
        public void GetTotalTrainingSpace(ref int beerSpace, ref int nectarSpace)
        {
            CreateListOfBuildingCache();
            beerSpace = 0;
            nectarSpace = 0;
            foreach (Building tavern in trainingBuildingsCache)
            {
                if (tavern.IsNectarTavern())
                {
                    nectarSpace += tavern.GetTrainingSpaceLeft();
                }
                else
                {
                    beerSpace += tavern.GetTrainingSpaceLeft();
                }
            }
        }

        /// <summary>
        /// Only containers reporting IsTroopGatherer add to the capacity.
        /// </summary>
        public int GetTotalBoatsCapacity()
        {
            CreateListOfBuildingCache();
            int capacity = 0;
            foreach (Building container in troopContainerBuildingsCache)
            {
                if (container.IsTroopGatherer())
                {
                    capacity += container.GetCapacity();
                }
            }
            return capacity;
        }

        public int GetGuildTroopsSpaceUsed()
        {
            if (guildHouse != null)
            {
                return guildHouse.GetGuildHouseSpaceUsage();
            }
            return 0;
        }

        /// <summary>
        /// Merges per-type counts from every gatherer: boats holding 3 and 2 of one type yield 5.
        /// </summary>
        public Dictionary<int, int> GetTroopsCountPerType()
        {
            CreateListOfBuildingCache();
            Dictionary<int, int> result = new Dictionary<int, int>();
            foreach (Building container in troopContainerBuildingsCache)
            {
                if (container.IsTroopGatherer())
                {
                    Dictionary<int, int> containerTroops = container.GetTroopsCountPerType();
                    foreach (int type in containerTroops.Keys)
                    {
                        result[type] = result.ContainsKey(type) ? result[type] + containerTroops[type] : containerTroops[type];
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// An empty dictionary without a guild house; otherwise whatever the guild house returns.
        /// </summary>
        public Dictionary<int, int> GetGuildTroopsCountPerType()
        {
            Dictionary<int, int> result = new Dictionary<int, int>();
            if (guildHouse != null)
            {
                result = guildHouse.GetTroopsCountPerType();
            }
            return result;
        }

        /// <summary>
        /// Traps do not count as live defenses here.
        /// </summary>
        private bool IsAnyDefenseAlive()
        {
            for (int i = 0; i < WorldStats.MAP_WIDTH; i++)
            {
                for (int j = 0; j < WorldStats.MAP_HEIGHT; j++)
                {
                    if (map[i, j] != null && map[i, j].IsDefense() && !map[i, j].IsTrap() && map[i, j].IsAlive())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool IsAnyWallAlive()
        {
            for (int i = 0; i < WorldStats.MAP_WIDTH; i++)
            {
                for (int j = 0; j < WorldStats.MAP_HEIGHT; j++)
                {
                    if (map[i, j] != null && map[i, j].IsWall() && map[i, j].IsAlive())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private void OnBuildingDestroyedHandler(Building building)
        {
            if (AnyBuildingDestroyedEvent != null)
            {
                AnyBuildingDestroyedEvent(building);
            }
        }

        /// <summary>
        /// Subscribed in InsertBuilding. Forwards the event, grants experience from the build time
        /// in whole seconds, updates building achievements once a townhall is known, and recomputes
        /// the defensive score.
        /// </summary>
        private void OnBuildingBuiltdHandler(Building building)
        {
            if (BuildingBuiltEvent != null)
            {
                BuildingBuiltEvent(building);
            }

            int exp = WorldStats.GetInstance().GetExpForBuilding(building.GetBuildTimeInMilliseconds() / 1000);
            if (exp > 0)
            {
                AddExperience(exp);
                if (ExperienceGainedEvent != null)
                {
                    ExperienceGainedEvent(building, exp);
                }
            }

            if (townHall != null)
            {
                UpdateBuildingAchievements();
            }

            ComputeDefensiveScore();
        }

        #endregion troops

        /// <summary>
        /// Grids are kept between calls and refilled only when their IsFilled flag is false;
        /// ClearGridCache calls ClearData on every entry. Keys are the target type plus 5 for
        /// flyers, and WALLBREAKER_CACHE_INDEX.
        /// </summary>
        private Dictionary<int, SOLNOZO.Pathfinder.PathfindGrid> pathFinderGridCache = new Dictionary<int, SOLNOZO.Pathfinder.PathfindGrid>();
        /// <summary>
        /// Keyed by the defender, flying and wall flags as bits 1, 2 and 4, giving values 0 to 7.
        /// </summary>
        private Dictionary<int, SOLNOZO.Pathfinder.PathfindGrid> noTargetsPathFinderGridCache = new Dictionary<int, SOLNOZO.Pathfinder.PathfindGrid>();

        #region PathfinderGridCache
        /// <summary>
        /// Cached grid for a target type and flying flag: key = (int)targetType + 5 when flying, so
        /// type value 2 for flyers uses key 7. Every in-map cell is dereferenced without a null
        /// check, so each grid cell must hold a Building.
        /// </summary>
        public SOLNOZO.Pathfinder.PathfindGrid GetPathfindGrid(TroopStats.TargetType targetType, bool isFlying)
        {
            int key = (int)targetType + (isFlying ? 5 : 0);
            if(!pathFinderGridCache.ContainsKey(key))
            {
                pathFinderGridCache[key] = new SOLNOZO.Pathfinder.PathfindGrid(WorldStats.MAP_PATHFIND_WIDTH, WorldStats.MAP_PATHFIND_HEIGHT);
            }

            if (pathFinderGridCache[key].IsFilled) 
            {
                return pathFinderGridCache[key];
            }

            SOLNOZO.Pathfinder.PathfindGrid result = pathFinderGridCache[key];
            for (int i = 0; i < WorldStats.MAP_PATHFIND_WIDTH; ++i)
            {
                for (int j = 0; j < WorldStats.MAP_PATHFIND_HEIGHT; ++j)
                {
                    // The pathfind grid can be larger than the map; the extra cells are blocked.
                    if (i >= WorldStats.MAP_WIDTH || j >= WorldStats.MAP_HEIGHT)
                    {
                        FillUpSquare(result, i, j, SOLNOZO.Pathfinder.CellContent.Blocked, null);
                        continue;
                    }

                    // A cell becomes a target when its building matches the type: any attackable
                    // non-wall for the random and all types, live walls for Wall, defenses not
                    // busy upgrading, building, deleting or training a hero for Defense, and
                    // resource containers other than the townhall for Resource. It must also be
                    // alive, active, and not a trap or grave.
                    if (
                        ((targetType == TroopStats.TargetType.Random
                        || targetType == TroopStats.TargetType.RandomDefense
                        || targetType == TroopStats.TargetType.All) 
                        && !map[i, j].IsWall() 
                        && map[i, j].IsAttackable())
                        || (targetType == TroopStats.TargetType.Wall 
                        && map[i, j].IsWall() 
                        && map[i, j].IsAlive())
                        || (targetType == TroopStats.TargetType.Defense
                        && map[i, j].IsDefense() 
                        && !map[i, j].IsUpgradingOrBuildingOrDeletingOrTrainingHero())
                        || (targetType == TroopStats.TargetType.Resource
                        && map[i, j].IsResourceContainer()
                        && !map[i, j].IsTownhall())
                        )
                    {
                        if (map[i, j].IsAlive() && !map[i, j].IsTrap() && !map[i, j].IsGrave() && map[i, j].isActive)
                        {
                            FillUpSquare(result, i, j, SOLNOZO.Pathfinder.CellContent.Target, map[i, j]);
                            continue;
                        }
                    }
                    // For ground troops, live walls are Easy when walls are the target and
                    // HardWall otherwise; other live obstacles of type above 0 block, except
                    // traps, troop gatherers and graves. Flyers get only targets marked.
                    if (!isFlying && map[i, j].IsWall() && map[i, j].IsAlive())
                    {
                        FillUpSquare(result, i, j, targetType == TroopStats.TargetType.Wall ? SOLNOZO.Pathfinder.CellContent.Easy : SOLNOZO.Pathfinder.CellContent.HardWall, map[i, j]);
                    }
                    else if (!isFlying && map[i, j].GetType() > 0 && map[i, j].IsAlive() && !map[i, j].IsTrap() && !map[i, j].IsTroopGatherer() && !map[i, j].IsGrave())
                    {
                        FillUpSquare(result, i, j, SOLNOZO.Pathfinder.CellContent.Blocked, map[i, j]);
                    }
                }
            }
            result.IsFilled = true;

            return result;
        }

        /// <summary>
        /// Built fresh on every call: only the given building is a target, live walls become Wall
        /// when goingThroughWalls is set and HardWall otherwise, and other live renderable
        /// obstacles block ground troops.
        /// </summary>
        public SOLNOZO.Pathfinder.PathfindGrid GetPathfindGrid(Building specificTarget, bool isFlying, bool goingThroughWalls)
        {
            CreateListOfBuildingCache();

            SOLNOZO.Pathfinder.PathfindGrid result = new SOLNOZO.Pathfinder.PathfindGrid(WorldStats.MAP_PATHFIND_WIDTH, WorldStats.MAP_PATHFIND_HEIGHT);
            for (int i = 0; i < WorldStats.MAP_PATHFIND_WIDTH; ++i)
            {
                for (int j = 0; j < WorldStats.MAP_PATHFIND_HEIGHT; ++j)
                {
                    if (i >= WorldStats.MAP_WIDTH || j >= WorldStats.MAP_HEIGHT)
                    {
                        FillUpSquare(result, i, j, SOLNOZO.Pathfinder.CellContent.Blocked, null);
                        continue;
                    }

                    if(map[i, j] == null)
                    {
                        continue;
                    }

                    if (map[i, j] == specificTarget)
                    {
                        FillUpSquare(result, i, j, SOLNOZO.Pathfinder.CellContent.Target, map[i, j]);
                        continue;
                    }
                    if (!isFlying && map[i, j].IsWall() && map[i, j].IsAlive())
                    {
                        FillUpSquare(result, i, j, goingThroughWalls ? SOLNOZO.Pathfinder.CellContent.Wall : SOLNOZO.Pathfinder.CellContent.HardWall, map[i, j]);
                    }
                    else if (!isFlying && map[i, j].IsRenderable() && !map[i, j].IsTrap() && !map[i, j].IsTroopGatherer() && !map[i, j].IsGrave() && map[i, j].IsAlive())
                    {
                        FillUpSquare(result, i, j, SOLNOZO.Pathfinder.CellContent.Blocked, map[i, j]);
                    }
                }
            }
            result.IsFilled = true;

            return result;
        }

        /// <summary>
        /// A fresh grid with one target cell at position, set to 1 directly rather than through
        /// FillUpSquare; live walls are Easy for ground troops. The position is only marked when
        /// that grid cell holds a Building.
        /// </summary>
        public SOLNOZO.Pathfinder.PathfindGrid GetPathfindGrid(Point position, bool isFlying = false)
        {
            SOLNOZO.Pathfinder.PathfindGrid result = new SOLNOZO.Pathfinder.PathfindGrid(WorldStats.MAP_PATHFIND_WIDTH, WorldStats.MAP_PATHFIND_HEIGHT);
            for (int i = 0; i < WorldStats.MAP_PATHFIND_WIDTH; ++i)
            {
                for (int j = 0; j < WorldStats.MAP_PATHFIND_HEIGHT; ++j)
                {
                    if (i >= WorldStats.MAP_WIDTH || j >= WorldStats.MAP_HEIGHT)
                    {
                        FillUpSquare(result, i, j, SOLNOZO.Pathfinder.CellContent.Blocked, null);
                        continue;
                    }

                    if (map[i, j] == null)
                    {
                        continue;
                    }

                    if (i == position.X && j == position.Y)
                    {
                        result.grid[i][j] = 1;
                        result.AddTarget(new Point(i, j));
                    }
                    else if (!isFlying && map[i, j].IsWall() && map[i, j].IsAlive())
                    {
                        FillUpSquare(result, i, j, SOLNOZO.Pathfinder.CellContent.Easy, map[i, j]);
                    }
                    else if (!isFlying && map[i, j].IsRenderable() && !map[i, j].IsTrap() && !map[i, j].IsTroopGatherer() && !map[i, j].IsGrave() && map[i, j].IsAlive())
                    {
                        FillUpSquare(result, i, j, SOLNOZO.Pathfinder.CellContent.Blocked, map[i, j]);
                    }
                }
            }
            result.IsFilled = true;

            return result;
        }

        /// <summary>
        /// The wall-breaker grid is filled once and reused, with live walls and other live
        /// obstacles Blocked. On every call the target's footprint is removed, and its anchor cell
        /// alone is set to 1 and added as a target.
        /// </summary>
        public SOLNOZO.Pathfinder.PathfindGrid GetPathfindForWallBreaker(Building target)
        {
            SOLNOZO.Pathfinder.PathfindGrid result = null;

            if(!pathFinderGridCache.ContainsKey(WALLBREAKER_CACHE_INDEX))
            {
                pathFinderGridCache[WALLBREAKER_CACHE_INDEX] = new SOLNOZO.Pathfinder.PathfindGrid(WorldStats.MAP_PATHFIND_WIDTH, WorldStats.MAP_PATHFIND_HEIGHT);
            }

            result = pathFinderGridCache[WALLBREAKER_CACHE_INDEX];

            if (!pathFinderGridCache[WALLBREAKER_CACHE_INDEX].IsFilled)
            {
                for (int i = 0; i < WorldStats.MAP_PATHFIND_WIDTH; ++i)
                {
                    for (int j = 0; j < WorldStats.MAP_PATHFIND_HEIGHT; ++j)
                    {
                        if (i >= WorldStats.MAP_WIDTH || j >= WorldStats.MAP_HEIGHT)
                        {
                            FillUpSquare(result, i, j, SOLNOZO.Pathfinder.CellContent.Blocked, null);
                        }
                        else if (map[i, j] == target)
                        {
                            FillUpSquare(result, i, j, SOLNOZO.Pathfinder.CellContent.Target, map[i, j]);
                        }
                        else if (map[i, j]?.IsLiveWall() == true)
                        {
                            FillUpSquare(result, i, j, SOLNOZO.Pathfinder.CellContent.Blocked, map[i, j]);
                        }
                        else if (map[i, j] != null && map[i, j].IsRenderable() && !map[i, j].IsTrap() && !map[i, j].IsTroopGatherer() && !map[i, j].IsGrave() && map[i, j].IsAlive())
                        {
                            FillUpSquare(result, i, j, SOLNOZO.Pathfinder.CellContent.Blocked, map[i, j]);
                        }
                    }
                }
                result.IsFilled = true;
            }

            Point position = target.GetMapPosition();
            // Removing the whole footprint first leaves the anchor as the single target cell of
            // this building.
            result.RemoveBuilding(target);
            result.grid[position.X][position.Y] = 1;
            result.AddTarget(position);
            return result;
        }

        /// <summary>
        /// Variant that builds a new grid on each call and makes non-wall obstacles Easy rather
        /// than Blocked; live walls stay Blocked.
        /// </summary>
        public SOLNOZO.Pathfinder.PathfindGrid GetPathfindForNewWallBreaker(Building target)
        {
            SOLNOZO.Pathfinder.PathfindGrid result = new SOLNOZO.Pathfinder.PathfindGrid(WorldStats.MAP_PATHFIND_WIDTH, WorldStats.MAP_PATHFIND_HEIGHT);
            if (!result.IsFilled)
            {
                for (int i = 0; i < WorldStats.MAP_PATHFIND_WIDTH; ++i)
                {
                    for (int j = 0; j < WorldStats.MAP_PATHFIND_HEIGHT; ++j)
                    {
                        if (i >= WorldStats.MAP_WIDTH || j >= WorldStats.MAP_HEIGHT)
                        {
                            FillUpSquare(result, i, j, SOLNOZO.Pathfinder.CellContent.Blocked, null);
                        }
                        else if (map[i, j]?.IsLiveWall() == true)
                        {
                            FillUpSquare(result, i, j, SOLNOZO.Pathfinder.CellContent.Blocked, map[i, j]);
                        }
                        else if (map[i, j] != null && map[i, j].IsRenderable() && !map[i, j].IsTrap() && !map[i, j].IsTroopGatherer() && !map[i, j].IsGrave() && map[i, j].IsAlive())
                        {
                            FillUpSquare(result, i, j, SOLNOZO.Pathfinder.CellContent.Easy, map[i, j]);
                        }
                    }
                }
                result.IsFilled = true;
            }

            Point position = target.GetMapPosition();
            result.RemoveBuilding(target);
            result.grid[position.X][position.Y] = 1;
            result.AddTarget(position);
            return result;
        }

        /// <summary>
        /// Alive targetable buildings paired with the squared distance between anchors, sorted
        /// nearest first. List.Sort is not stable, so equal distances can come back in any order.
        /// </summary>
        public List<KeyValuePair<int, Building>> GetBuildingsListByDistance(Point mapPosition)
        {
            // Create the list
            List<KeyValuePair<int, Building>> buildingDistances = new List<KeyValuePair<int, Building>>();

            CreateListOfBuildingCache();

            // Fill the list with all the buildings
            for (int i = 0; i < targetableBuildingsCache.Count; ++i)
            {
                if (targetableBuildingsCache[i].IsAlive())
                    buildingDistances.Add(new KeyValuePair<int, Building>(Point.SquaredDistance(mapPosition, targetableBuildingsCache[i].GetMapPosition()),
                        targetableBuildingsCache[i]));
            }

            // Sort by distance
            buildingDistances.Sort((KeyValuePair<int, Building> a, KeyValuePair<int, Building> b) => { return a.Key.CompareTo(b.Key); });

            // Return the sorted list
            return buildingDistances;
        }

        /// <summary>
        /// Marks the last target's footprint as blocked and clears the grid's targets. The grid is
        /// stored under the wall-breaker key only when that key is empty; otherwise the cached grid
        /// stays and the argument is only modified.
        /// </summary>
        public void StorePathfindGridForWallbreaker(SOLNOZO.Pathfinder.PathfindGrid grid, Building lastTarget)
        {
            Point mapPosition = lastTarget.GetMapPosition();

            FillUpSquare(grid, mapPosition.X, mapPosition.Y, SOLNOZO.Pathfinder.CellContent.Blocked, lastTarget);
            grid.ClearTargets();

            if(!pathFinderGridCache.ContainsKey(WALLBREAKER_CACHE_INDEX))
            {
                pathFinderGridCache[WALLBREAKER_CACHE_INDEX] = grid;
            }
        }

        #endregion


        /// <summary>
        /// Example key: a flying attacker that can break walls gives 0 + 2 + 4 = 6. Live walls
        /// block defenders and attackers that cannot break them, and are HardWall for wall-breaking
        /// attackers; other live obstacles block ground units.
        /// </summary>
        public SOLNOZO.Pathfinder.PathfindGrid GetPathfindGridWithoutTarget(bool isFlying, bool isDefender, bool canDestroyWalls)
        {
            int key = (isDefender ? 1: 0) + (isFlying ? 2 : 0) + (canDestroyWalls ? 4 : 0);
            if(!noTargetsPathFinderGridCache.ContainsKey(key))
            {
                noTargetsPathFinderGridCache[key] = new SOLNOZO.Pathfinder.PathfindGrid(WorldStats.MAP_PATHFIND_WIDTH, WorldStats.MAP_PATHFIND_HEIGHT);
            }
            if (noTargetsPathFinderGridCache[key].IsFilled)
            {
                return noTargetsPathFinderGridCache[key];
            }

            SOLNOZO.Pathfinder.PathfindGrid result = noTargetsPathFinderGridCache[key];

            for (int i = 0; i < WorldStats.MAP_PATHFIND_WIDTH; ++i)
            {
                for (int j = 0; j < WorldStats.MAP_PATHFIND_HEIGHT; ++j)
                {
                    if (i >= WorldStats.MAP_WIDTH || j >= WorldStats.MAP_HEIGHT)
                    {
                        FillUpSquare(result, i, j, SOLNOZO.Pathfinder.CellContent.Blocked, null);
                        continue;
                    }
                    else if (map[i, j] == null)
                    {
                        continue;
                    }

                    if (!isFlying && map[i, j].IsWall() && map[i, j].IsAlive())
                    {
                        FillUpSquare(result, i, j, isDefender ? SOLNOZO.Pathfinder.CellContent.Blocked : (canDestroyWalls ? SOLNOZO.Pathfinder.CellContent.HardWall : SOLNOZO.Pathfinder.CellContent.Blocked), map[i, j]);
                    }
                    else if (!isFlying && map[i, j].IsRenderable() && !map[i, j].IsTrap() && !map[i, j].IsTroopGatherer() && !map[i, j].IsGrave() && map[i, j].IsAlive())
                    {
                        FillUpSquare(result, i, j, SOLNOZO.Pathfinder.CellContent.Blocked, map[i, j]);
                    }
                }
            }
            result.IsFilled = true;

            return result;
        }

        /// <summary>
        /// Writes the building's footprint from the anchor, or a single cell for null, clipped to
        /// the pathfind grid. Blocked footprints wider than 1 get 255 inside and 2 on the border:
        /// for a 3 by 3 building only the centre is 255 and the eight border cells are 2.
        /// </summary>
        private void FillUpSquare(SOLNOZO.Pathfinder.PathfindGrid pathfindGrid, int x, int y, SOLNOZO.Pathfinder.CellContent val, Building building)
        {
            int width = building == null ? 1 : building.GetWidth();
            int height = building == null ? 1 : building.GetHeight();
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    if (x + i < WorldStats.MAP_PATHFIND_WIDTH && y + j < WorldStats.MAP_PATHFIND_HEIGHT)
                    {
                        if (val == SOLNOZO.Pathfinder.CellContent.Blocked && width > 1)
                        {
                            pathfindGrid.grid[x + i][y + j] = (i % (width - 1) != 0 && j % (height - 1) != 0) ? (byte)255 : (byte)2;
                        }
                        else
                        {
                            pathfindGrid.grid[x + i][y + j] = (byte)val;
                        }
                        
                        // Each footprint cell becomes its own target, flagged with whether the
                        // building is a defense.
                        if (val == SOLNOZO.Pathfinder.CellContent.Target)
                        {
                            pathfindGrid.AddTarget(new Point(x + i, y + j), building.IsDefense());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the building from every cached grid in both dictionaries.
        /// </summary>
        public void RemoveBuildingFromPathfindGrids(Building building)
        {
            foreach (var grid in pathFinderGridCache)
            {
                grid.Value.RemoveBuilding(building);
            }

            foreach (var grid in noTargetsPathFinderGridCache)
            {
                grid.Value.RemoveBuilding(building);
            }
        }
        
        /// <summary>
        /// Copies the current targetable list, dead buildings included.
        /// </summary>
        public void CreateAliveBuildingsCache()
        {
            CreateListOfBuildingCache();
            aliveBuildingsCache = new List<Building>();
            for (int i = 0; i < targetableBuildingsCache.Count; i++)
            {
                aliveBuildingsCache.Add(targetableBuildingsCache[i]);
            }
        }
        
        /// <summary>
        /// Drops destroyed entries only from the front of the list and stops at the first live one.
        /// For [dead, alive, dead] it removes one entry and returns true.
        /// </summary>
        public bool HasBuildingsAlive()
        {
            CreateListOfBuildingCache();
            if (aliveBuildingsCache == null)
                CreateAliveBuildingsCache();

            while (aliveBuildingsCache.Count > 0 && !aliveBuildingsCache[0].IsAlive())
            {
                aliveBuildingsCache.RemoveAt(0);
            }
            return !(aliveBuildingsCache.Count <= 0);
        }

        /// <summary>
        /// All-or-nothing test against free boat space: needed space is size times amount summed
        /// over both lists. With 20 free, three size-5 units plus one size-6 unit need 21 and fail.
        /// With putin false it only tests.
        /// </summary>
        public bool DistributeTroopsToBoats(List<TroopBonusElement> beerTroops, List<TroopBonusElement> nectarTroops, bool putin)
        {
            int availableCapacity = GetTotalBoatsCapacity() - GetTotalStoredTroopsSpaceUsage();
            int troopsSpaceNeeded = 0;

            for (int i = 0; i < beerTroops.Count; ++i)
            {
                troopsSpaceNeeded += beerTroops[i].stats.GetSize() * beerTroops[i].amount;
            }

            for (int i = 0; i < nectarTroops.Count; ++i)
            {
                troopsSpaceNeeded += nectarTroops[i].stats.GetSize() * nectarTroops[i].amount;
            }

            bool possible = troopsSpaceNeeded <= availableCapacity;
            if (possible)
            {
                if (putin)
                {
                    PutTroopsInBoats(beerTroops);
                    PutTroopsInBoats(nectarTroops);
                }
            }

            return possible;
        }

        /// <summary>
        /// Stores each unit without quest counting and, when a container accepts it, creates it
        /// through editMapManager.InstanciateTroop at the tavern building's local position. Units
        /// no container accepts are skipped.
        /// </summary>
        public void PutTroopsInBoats(List<TroopBonusElement> troops)
        {
            foreach (var element in troops)
            {
                int type = element.stats.GetType();
                int amount = element.amount;
                for (int j = 0; j < amount; j++)
                {
                    Troop troop = new Troop(type);

                    Building b = StoreTroop(troop, false);
                    if (b != null)
                    {
                        Vector3 position = ImportantGameObjectHolder.editMapManager.tavernBuilding.transform.localPosition;
                        ImportantGameObjectHolder.editMapManager.InstanciateTroop(troop, b, position);
                    }
                }
            }
        }

        /// <summary>
        /// First checks totals against free beer and nectar training space, then tries three
        /// placements in order: a whole-unit count for single-type lists, a round-robin pass with
        /// the largest units first, and a greedy fill into the roomiest taverns. Returns whether
        /// the troops fit; they are queued only with putin.
        /// </summary>
        public bool DistributeTroopsToTaverns(List<TroopBonusElement> beerTroops, List<TroopBonusElement> nectarTroops, bool putin)
        {
            int beerCost = 0;
            int nectarCost = 0;

            for (int i = 0; i < beerTroops.Count; ++i)
            {
                beerCost += beerTroops[i].stats.GetSize() * beerTroops[i].amount;
            }

            for (int i = 0; i < nectarTroops.Count; ++i)
            {
                nectarCost += nectarTroops[i].stats.GetSize() * nectarTroops[i].amount;
            }

            int availableBeerCapacity = 0;
            int availableNectarCapacity = 0;

            GetTotalTrainingSpace(ref availableBeerCapacity, ref availableNectarCapacity);

            if (nectarCost > availableNectarCapacity || beerCost > availableBeerCapacity)
            {
                return false;
            }

            bool fit = false;

            List<Building> beerTaverns = new List<Building>();
            List<Building> nectarTaverns = new List<Building>();

            CreateListOfBuildingCache();
            for (int i = 0; i < trainingBuildingsCache.Count; ++i)
            {
                if (trainingBuildingsCache[i].IsNectarTavern())
                    nectarTaverns.Add(trainingBuildingsCache[i]);
                else
                    beerTaverns.Add(trainingBuildingsCache[i]);
            }

            // If a troop list has a single troop type, scenario is simple
            if (beerTroops.Count < 2 && nectarTroops.Count < 2)
            {
                // Try to see if they fit
                fit = true;
                CheckPutTroopsInTavernsSimple(beerTroops, beerTaverns, ref fit);
                CheckPutTroopsInTavernsSimple(nectarTroops, nectarTaverns, ref fit);

                // IF they fit, put them all in
                if (fit)
                {
                    if (putin)
                    {
                        PutTroopsInTavernsSimple(beerTroops, beerTaverns);
                        PutTroopsInTavernsSimple(nectarTroops, nectarTaverns);
                    }

                    return true;
                }

                return false;
            }

            // In this case, troop lists have more than one troop type, so its more difficult
            // 1st model: try to see if we do not fragment types over multiple taverns
            beerTroops.Sort((TroopBonusElement a, TroopBonusElement b) => { return b.stats.GetSize().CompareTo(a.stats.GetSize()); });
            nectarTroops.Sort((TroopBonusElement a, TroopBonusElement b) => { return b.stats.GetSize().CompareTo(a.stats.GetSize()); });
            // fit is shared by ref, and the Bruteforce checks reset it to true when their list is
            // not empty, so the beer result is saved in beerFit and combined after the nectar
            // check.
            fit = true;
            CheckPutTroopsInTavernsBruteforce1(beerTroops, beerTaverns, ref fit);
            bool beerFit = fit;
            CheckPutTroopsInTavernsBruteforce1(nectarTroops, nectarTaverns, ref fit);
            fit = fit && beerFit;

            if (fit)
            {
                if (putin)
                {
                    PutTroopsInTavernsBruteforce1(beerTroops, beerTaverns);
                    PutTroopsInTavernsBruteforce1(nectarTroops, nectarTaverns);
                }

                return true;
            }

            // 2nd model: accept fragmentation. Naive brute force of troops into troop containers
            beerTaverns.Sort((Building a, Building b) => { return b.GetTrainingSpaceLeft().CompareTo(a.GetTrainingSpaceLeft()); });
            nectarTaverns.Sort((Building a, Building b) => { return b.GetTrainingSpaceLeft().CompareTo(a.GetTrainingSpaceLeft()); });

            fit = true;
            CheckPutTroopsInTavernsBruteforce2(beerTroops, beerTaverns, ref fit);
            beerFit = fit;
            CheckPutTroopsInTavernsBruteforce2(nectarTroops, nectarTaverns, ref fit);
            fit = fit && beerFit;

            if (fit && putin)
            {
                PutTroopsInTavernsBruteforce2(beerTroops, beerTaverns);
                PutTroopsInTavernsBruteforce2(nectarTroops, nectarTaverns);
            }

            return fit;
        }

        /// <summary>
        /// Acts only for exactly one troop type. Each tavern holds its free space divided by unit
        /// size, rounded down: free 7 and 4 with size 3 hold 2 + 1 = 3. Sets fit to false when that
        /// is below the amount and never sets it to true. Callers keep size-0 units out of these
        /// lists.
        /// </summary>
        private void CheckPutTroopsInTavernsSimple(List<TroopBonusElement> troops, List<Building> taverns, ref bool fit)
        {
            if (troops.Count == 1)
            {
                int trainingLeft = troops[0].amount;
                for (int i = 0; i < taverns.Count; ++i)
                {
                    trainingLeft -= taverns[i].GetTrainingSpaceLeft() / troops[0].stats.GetSize();
                }

                if (trainingLeft > 0)
                {
                    fit = false;
                }
            }
        }

        /// <summary>
        /// Queues up to each tavern's whole-unit room in turn until the amount is placed.
        /// </summary>
        private void PutTroopsInTavernsSimple(List<TroopBonusElement> troops, List<Building> taverns)
        {
            if (troops.Count == 1)
            {
                int trainingLeft = troops[0].amount;
                for (int i = 0; i < taverns.Count; ++i)
                {
                    int troopsToPlace = Mathf.Min(trainingLeft, taverns[i].GetTrainingSpaceLeft() / troops[0].stats.GetSize());
                    for (int j = 0; j < troopsToPlace; ++j)
                    {
                        taverns[i].StartTraining(troops[0].stats.GetType(), false);
                    }
                    trainingLeft -= troopsToPlace;

                    if (trainingLeft == 0)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Simulates placing one unit per tavern per pass, cycling while a pass still places
        /// something, with space used tracked in a local array. Two taverns with 6 and 3 free and
        /// four size-3 units: pass one places two, pass two places one, pass three places none, so
        /// one is left and fit becomes false.
        /// </summary>
        private void CheckPutTroopsInTavernsBruteforce1(List<TroopBonusElement> troops, List<Building> taverns, ref bool fit)
        {
            if (troops.Count > 0)
            {
                fit = true;
                int tavernsCount = taverns.Count;
                int[] trainingSpaceUsedInTavern = new int[tavernsCount];

                for (int i = 0; i < troops.Count; ++i)
                {
                    int amountToFit = troops[i].amount;
                    bool hasFit = true;
                    while (amountToFit > 0 && hasFit != false)
                    {
                        hasFit = false;
                        for (int j = 0; j < tavernsCount; ++j)
                        {
                            if (amountToFit > 0 && taverns[j].GetTrainingSpaceLeft() - trainingSpaceUsedInTavern[j] >= troops[i].stats.GetSize())
                            {
                                hasFit = true;
                                amountToFit--;
                                trainingSpaceUsedInTavern[j] += troops[i].stats.GetSize();
                            }
                        }
                    }

                    if (amountToFit > 0)
                    {
                        fit = false;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Real counterpart of the round-robin check; it reads each tavern's remaining space again
        /// after every StartTraining instead of keeping a local tally.
        /// </summary>
        private void PutTroopsInTavernsBruteforce1(List<TroopBonusElement> troops, List<Building> taverns)
        {
            if (troops.Count > 0)
            {
                int tavernsCount = taverns.Count;
                for (int i = 0; i < troops.Count; ++i)
                {
                    int amountToFit = troops[i].amount;
                    bool hasFit = true;
                    while (amountToFit > 0 && hasFit != false)
                    {
                        hasFit = false;
                        for (int j = 0; j < tavernsCount; ++j)
                        {
                            if (amountToFit > 0 && taverns[j].GetTrainingSpaceLeft() >= troops[i].stats.GetSize())
                            {
                                hasFit = true;
                                amountToFit--;
                                taverns[j].StartTraining(troops[i].stats.GetType(), false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Greedy simulation: for each tavern in order, fits as many units of each type as its
        /// remaining space allows, types in list order. Taverns with 10 and 4 free and types of
        /// size 4 (amount 2) and 2 (amount 2): the first holds two size-4 and one size-2, the
        /// second one size-2, so all fit.
        /// </summary>
        private void CheckPutTroopsInTavernsBruteforce2(List<TroopBonusElement> troops, List<Building> taverns, ref bool fit)
        {
            if (troops.Count > 0)
            {
                fit = true;
                int troopsCount = troops.Count;
                int[] amountToFit = new int[troopsCount];
                for (int i = 0; i < troopsCount; ++i)
                {
                    amountToFit[i] = troops[i].amount;
                }

                for (int j = 0; j < taverns.Count; ++j)
                {
                    int trainingSpace = taverns[j].GetTrainingSpaceLeft();
                    for (int i = 0; i < troopsCount; ++i)
                    {
                        int fitNumber = Mathf.Min(amountToFit[i], trainingSpace / troops[i].stats.GetSize());
                        trainingSpace -= fitNumber * troops[i].stats.GetSize();
                        amountToFit[i] -= fitNumber;
                    }
                }

                for (int i = 0; i < troopsCount; ++i)
                {
                    if (amountToFit[i] > 0)
                    {
                        fit = false;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Performs the same greedy fill, queueing each counted unit.
        /// </summary>
        private void PutTroopsInTavernsBruteforce2(List<TroopBonusElement> troops, List<Building> taverns)
        {
            if (troops.Count > 0)
            {
                int troopsCount = troops.Count;
                int[] amountToFit = new int[troopsCount];
                for (int i = 0; i < troopsCount; ++i)
                {
                    amountToFit[i] = troops[i].amount;
                }

                for (int j = 0; j < taverns.Count; ++j)
                {
                    int trainingSpace = taverns[j].GetTrainingSpaceLeft();
                    for (int i = 0; i < troopsCount; ++i)
                    {
                        int fitNumber = Mathf.Min(amountToFit[i], trainingSpace / troops[i].stats.GetSize());
                        trainingSpace -= fitNumber * troops[i].stats.GetSize();
                        amountToFit[i] -= fitNumber;

                        for(int k = 0; k < fitNumber; ++k)
                        {
                            taverns[j].StartTraining(troops[i].stats.GetType(), false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both ref totals are reset. Nectar-tavern units count only when the player has nectar
        /// storage; the rest always count. Time is summed as unit training time times amount, and
        /// the totals feed CountGemCost.
        /// </summary>
        public int GetInstantBattleCostInGems(Dictionary<int, int> troopsToRecruit, ref int beerSumPrice, ref int nectarSumPrice)
        {
            beerSumPrice = 0;
            nectarSumPrice = 0;

            int trainingTime = 0;

            foreach (KeyValuePair<int, int> troop in troopsToRecruit)
            {
                TroopStats ts = WorldStats.GetInstance().GetTroopStats(troop.Key);
                if (ts.IsNectarTavernUnit() && HasNectar())
                {
                    trainingTime += ts.GetTrainingTimeInSeconds() * troop.Value;
                    nectarSumPrice += GetTroopUpgrade(troop.Key).GetTrainingCost() * troop.Value;
                }
                else if (!ts.IsNectarTavernUnit())
                {
                    trainingTime += ts.GetTrainingTimeInSeconds() * troop.Value;
                    beerSumPrice += GetTroopUpgrade(troop.Key).GetTrainingCost() * troop.Value;
                }
            }
            int gemCost = CountGemCost(beerSumPrice, nectarSumPrice, trainingTime);

            return gemCost;
        }

        /// <summary>
        /// Gem price of the total training time plus the gem price of any beer and nectar
        /// shortfall: a beer cost of 5000 with 3000 stored adds the price of 2000 beer.
        /// </summary>
        private int CountGemCost(int beerSumPrice, int nectarSumPrice, int trainingTime)
        {
            int gemCost = WorldStats.GetPriceForAccelerationInSeconds(trainingTime);

            if(beerSumPrice > GetBeer())
            {
                gemCost += WorldStats.GetPriceForCurrencyQuantity(ShopStats.Currency.Beer, beerSumPrice - GetBeer(), abGroup);
            }
            if (nectarSumPrice > GetNectar())
            {
                gemCost += WorldStats.GetPriceForNectarQuantity(nectarSumPrice - GetNectar(), abGroup);
            }

            return gemCost;
        }

        /// <summary>
        /// Succeeds when the computed gem price does not exceed the gem balance.
        /// </summary>
        public bool RecruitInstantBattleTroopsForGems(Dictionary<int, int> troopsToRecruit)
        {
            int nectarPrice = 0;
            int beerPrice = 0;
            int gemPrice = GetInstantBattleCostInGems(troopsToRecruit, ref beerPrice, ref nectarPrice);

            if (gemPrice <= GetHardCurrency())
            {
                ApplyRecruitInstantBattleTroopsForGems(troopsToRecruit, nectarPrice, beerPrice, gemPrice);
                return true;
            }

            return false;
        }

        private void ApplyRecruitInstantBattleTroopsForGems(Dictionary<int, int> troopsToRecruit, int nectarPrice, int beerPrice, int gemPrice)
        {
            SpendSoftCurrenciesForInstantBattle(nectarPrice, beerPrice);
            SpendHardCurrency(gemPrice);

            foreach (KeyValuePair<int, int> troop in troopsToRecruit)
            {
                AddInstantBattleTroopsForGems(troop);
            }
        }

        /// <summary>
        /// Spends no more soft currency than is stored; the shortfall was already priced into the
        /// gem cost.
        /// </summary>
        private void SpendSoftCurrenciesForInstantBattle(int nectarPrice, int beerPrice)
        {
            if (beerPrice > 0)
            {
                SpendCurrency(BuildingStats.BuildingProductionType.Beer, Mathf.Min(GetBeer(), beerPrice));
            }

            if (nectarPrice > 0)
            {
                SpendCurrency(BuildingStats.BuildingProductionType.Nectar, Mathf.Min(GetNectar(), nectarPrice));
            }
        }

        /// <summary>
        /// Applies the same nectar filter as the cost calculation and stores units with quest
        /// counting; a unit no container accepts is not kept.
        /// </summary>
        private void AddInstantBattleTroopsForGems(KeyValuePair<int, int> troopsOfType)
        {
            TroopStats ts = WorldStats.GetInstance().GetTroopStats(troopsOfType.Key);
            if (ts.IsNectarTavernUnit() && HasNectar() || !ts.IsNectarTavernUnit())
            {
                for (int i = 0; i < troopsOfType.Value; i++)
                {
                    Troop t = new Troop(troopsOfType.Key);
                    StoreTroop(t);
                }
            }
        }

        public bool WasHeroSeen(HeroStats.Type heroType)
        {
            return heroesAlreadySeen[(int)heroType];
        }

        public void SetHeroSeen(HeroStats.Type heroType)
        {
            heroesAlreadySeen[(int)heroType] = true;
        }

        /// <summary>
        /// Level 1 is ignored. Clears the seen flag of every hero whose minimum Asgard gate level
        /// equals the given level.
        /// </summary>
        public void ResetHeroesSeenForAsgardGateLevel(int asgardGateLevel)
        {
            if(asgardGateLevel == 1)
            {
                return;
            }

            List<HeroStats> heroStats = WorldStats.GetInstance().GetHeroStats();
            for(int i = 0; i < heroStats.Count; i++)
            {
                HeroStats stat = heroStats[i];
                if(stat.GetMinAsgardGateLVL() == asgardGateLevel)
                {
                    heroesAlreadySeen[(int)stat.GetHeroType()] = false;
                }
            }
        }

        /// <summary>
        /// Clean invalid tavern IDs and create new empty templates lists.
        /// </summary>
        public void UpdateArmyTemplatesList()
        {
            // Reads trainingBuildingsCache directly, so the caches must already be built. Taverns
            // without a key get an empty list; the list of an ID no longer on the grid moves to
            // the first new ID, and each further vanished ID overwrites it again.
            List<int> validTavernIds = new List<int>();
            List<int> findNewIds = new List<int>();

            foreach (Building tavern in trainingBuildingsCache)
            {
                validTavernIds.Add(tavern.ID);

                if (!ArmyTemplates.ContainsKey(tavern.ID))
                {
                    ArmyTemplates[tavern.ID] = new List<ArmyTemplate>();
                    findNewIds.Add(tavern.ID);
                }
            }

            foreach (int tavernId in ArmyTemplates.Keys.ToList())
            {
                if (!validTavernIds.Contains(tavernId))
                {
                    if (findNewIds.Count > 0)
                    {
                        // Reasonably, we should not have more than 1 new ID popping out.
                        ArmyTemplates[findNewIds[0]] = ArmyTemplates[tavernId];
                    }
                    ArmyTemplates.Remove(tavernId);
                }
            }
        }

        /// <summary>
        /// Calculate total number of templates across all taverns.
        /// </summary>
        public int GetTemplatesCount()
        {
            int count = 0;
            foreach (List<ArmyTemplate> templates in ArmyTemplates.Values)
            {
                count += templates.Count;
            }

            return count;
        }

        /// <summary>
        /// Sums three parts over renderable buildings: 10% of max HP for the listed towers, type 1
        /// and the guild house; DPS times a per-type weight for towers; and flat points for traps
        /// (25 each), guild house levels 2 to 4 (50, 75, 100) and type 24 (50). A tower with 1000
        /// HP, 20 DPS and weight 1 adds 100 + 20 = 120. The total is truncated to int and stored.
        /// </summary>
        public int ComputeDefensiveScore()
        {
            CreateListOfBuildingCache();
            float hpPoints = 0;
            float dpsPoints = 0;
            float dpsWeight = 1;
            float unitPoints = 0;
            foreach(Building building in allBuildingsCache)
            {
                if(building.GetType() == BuildingStats.TYPE_CANON || building.GetType() == BuildingStats.TYPE_SHEEP_CANON || building.GetType() == BuildingStats.TYPE_CHICKEN_TOWER ||
                    building.GetType() == BuildingStats.TYPE_SORCERER_TOWER || building.GetType() == BuildingStats.TYPE_AIR_TOWER || building.GetType() == BuildingStats.TYPE_INVISIBLE_TOWER ||
                    building.GetType() == BuildingStats.TYPE_LOKIS_LENS || building.GetType() == BuildingStats.TYPE_SHOCKWAVE_TOWER)
                        {
                    // MaxHP * 10 is integer math before the float division, so 1005 HP gives 10050
                    // / 100 = 100.5 points.
                    hpPoints += building.GetMaxHP() * 10 / 100f;
                    switch (building.GetType())
                    {
                        case BuildingStats.TYPE_CANON: //Cannon
                            dpsWeight = 1;
                            break;
                        case BuildingStats.TYPE_CHICKEN_TOWER: //Archer Tower
                            dpsWeight = 1;
                            break;
                        case BuildingStats.TYPE_SHEEP_CANON: //Mortar
                            dpsWeight = 4;
                            break;
                        case BuildingStats.TYPE_AIR_TOWER: //Diviner Tower
                            dpsWeight = 2;
                            break;
                        case BuildingStats.TYPE_SORCERER_TOWER: //Wizard Tower
                            dpsWeight = 3;
                            break;
                        case BuildingStats.TYPE_LOKIS_LENS: //Everfrost Tower
                            dpsWeight = 8.5f;
                            break;
                        case BuildingStats.TYPE_SHOCKWAVE_TOWER: //Fire Spitter
                            dpsWeight = 4.5f;
                            break;
                        case BuildingStats.TYPE_INVISIBLE_TOWER: //Cult Temple
                            dpsWeight = 6;
                            break;
                    }
                    dpsPoints += building.GetDPS() * dpsWeight ;
                }
                else if(building.GetType() == BuildingStats.TYPE_TRAP_HAMMER || building.GetType() == BuildingStats.TYPE_TRAP_ICE || building.GetType() == BuildingStats.TYPE_TRAP_LIGHTNING || building.GetType() == BuildingStats.TYPE_TRAP_COW || building.GetType() == BuildingStats.TYPE_TRAP_ROCKET || building.GetType() == BuildingStats.TYPE_HERO_TRAP || building.GetType() == BuildingStats.TYPE_MOLE_TRAP)
                {
                    unitPoints += 25;
                }
                else if (building.GetType() == 1) //Walls
                {
                    hpPoints += building.GetMaxHP() * 10 / 100f;
                }
                else if (building.GetType() == BuildingStats.TYPE_GUILD_HOUSE) // Guild House
                {
                    hpPoints += building.GetMaxHP() * 10 / 100f;
                    switch (building.GetLevel())
                    {
                        case 1:
                            unitPoints = unitPoints;
                            break;
                        case 2:
                            unitPoints += 50;
                            break;
                        case 3:
                            unitPoints += 75;
                            break;
                        case 4:
                            unitPoints += 100;
                            break;
                    }
                }
                else if (building.GetType() == 24) //Towered catapult
                {
                    unitPoints += 50;
                }
            }

            // The setter copies the value into the existing defensiveScore instance.
            DefensiveScore = new IntProtected((int)(hpPoints + dpsPoints + unitPoints));
            return DefensiveScore.Get();
        }

        #region serialization

        /// <summary>
        /// V 0.0
        /// </summary>
        public string SerializeToStringV01()
        {
            // Field order must match FromStringV01 exactly. Values are separated by '|', and lists
            // inside a single field by '*'; the 40000 initial capacity only sizes the builder.
            string del = "|";
            string listDel = "*";

            StringBuilder sb = new StringBuilder(40000);
            sb.Append(PLAYER_SERIALIZE_VERSION);
            sb.Append(del);
            sb.Append(id.ToString());
            sb.Append(del);
            sb.Append(pseudo);
            sb.Append(del);
            sb.Append(hardCurrency.Get().ToString());
            sb.Append(del);
            sb.Append(xp.Get().ToString());
            sb.Append(del);
            sb.Append(level.Get().ToString());
            sb.Append(del);
            sb.Append(crowns.Get().ToString());
            sb.Append(del);

            sb.Append(protectionExpirationInMilliseconds.ToString());
            sb.Append(del);
            // Fixed marker in the slot after protection; the loader steps over this field without
            // reading it.
            sb.Append("V0.21");
            sb.Append(del);
            // When saveFromMapCopy is set, the copy is saved. Every cell is written, an empty one
            // as a coordinate-only Building, so the loader reads exactly width times height
            // entries.
            Building[,] sourceMap = saveFromMapCopy ? mapCopy : map;
            if (sourceMap != null)
            {
                sb.Append(sourceMap.GetLength(0).ToString());
                sb.Append(del);
                sb.Append(sourceMap.GetLength(1).ToString());
                sb.Append(del);
                for (int i = 0; i < sourceMap.GetLength(0); ++i)
                {
                    for (int j = 0; j < sourceMap.GetLength(1); ++j)
                    {
                        if (sourceMap[i, j] != null)
                        {
                            sourceMap[i, j].SerializeToString(sb);
                            sb.Append(del);
                        }
                        else
                        {
                            Building b = new Building(i, j);
                            b.SerializeToString(sb);
                            sb.Append(del);
                        }
                    }
                }
            }
            else
            {
                // No grid: width and height 0, so the loader reads no cells.
                sb.Append("0");
                sb.Append(del);
                sb.Append("0");
                sb.Append(del);
            }

            sb.Append(tutorialStep.ToString());
            sb.Append(del);
            sb.Append(mapType.ToString());
            sb.Append(del);
            // Replay count slot, always 0 here; FromStringV01 forwards any positive count of
            // entries to the server.
            sb.Append("0");
            sb.Append(del);
            
            // Count followed by one field per troop upgrade.
            if (upgrades != null)
            {
                sb.Append(upgrades.Count.ToString());
                sb.Append(del);
                foreach (int key in upgrades.Keys)
                {
                    sb.Append(upgrades[key].SerializeToStringV01());
                    sb.Append(del);
                }
            }
            else
            {
                sb.Append("0");
                sb.Append(del);
            }

            sb.Append(lastBuildingID.ToString());
            sb.Append(del);

            sb.Append(achievements.SerializeToString());
            sb.Append(del);

            //Pack the leagueID and add it to the string
            sb.Append(leagueID.ToString());
            sb.Append(del);

            //Pack the league Type
            sb.Append(clientLeagueType.ToString());
            sb.Append(del);

            //Append honor exp and honor level
            if (honorXp != null)
            {
                sb.Append(honorXp.Get().ToString());
                sb.Append(del);
            }

            if (honorLevel != null)
            {
                sb.Append(honorLevel.Get().ToString());
                sb.Append(del);
            }

            // Each ignored name is its own field; the extra separator after the loop makes an
            // empty field that ends the list when loading.
            for (int i = 0; i < ignoredOnChat.Count; ++i)
            {
                sb.Append(ignoredOnChat[i]);
                sb.Append(del);
            }
            sb.Append(del);
            // Saves the current login time, or else the last one, or else the present time on the
            // ticks / 10000 scale when both are 0.
            if (currentLoginDateTime != 0)
            {
                sb.Append(currentLoginDateTime.ToString());
                sb.Append(del);
            }
            else if (lastLoginDateTime != 0)
            {
                sb.Append(lastLoginDateTime.ToString());
                sb.Append(del);
            }
            else
            {
                sb.Append((DateTime.UtcNow.Ticks/10000).ToString());
                sb.Append(del);
            }
            sb.Append(heroes.Count.ToString());
            sb.Append(del);
            foreach (Hero hero in heroes)
            {
                hero.SerializeToString(sb);
                sb.Append(del);
            }

            sb.Append(lastParticipatedSeasonID);
            sb.Append(del);
            sb.Append(treeTimestamp.ToString());
            sb.Append(del);
            sb.Append(numOfBattlesInSpecialEvent.Get());
            sb.Append(del);
            AppendDateTime(sb, currentEventIDTimestamp);
            sb.Append(del);

            // Created here on first save, with every owned hero marked seen.
            if (heroesAlreadySeen == null)
            {
                heroesAlreadySeen = new bool[HeroStats.HeroTroopId.Length];
                foreach (Hero hero in heroes)
                {
                    heroesAlreadySeen[(int)hero.GetHeroType()] = true; // Heroes alive at release trigger of heroesAlreadySeen are considered as already seen
                }
            }

            sb.Append(heroesAlreadySeen.Length);
            sb.Append(del);

            for (int i = 0; i < heroesAlreadySeen.Length; ++i)
            {
                sb.Append(heroesAlreadySeen[i] ? 1 : 0);
                sb.Append(del);
            }

            sb.Append(wallBreakerSpecialTarget ? 1 : 0);
            sb.Append(del);

            sb.Append(DefensiveScore.Get().ToString());
            sb.Append(del);

			// news
			sb.Append(NewsVersion);
			sb.Append(del);
			sb.Append(NewsTimestampInMinutes);
			sb.Append(del);
			sb.Append(NewsOrder);
			sb.Append(del);
			// Each news ID is followed by '*', leaving an empty trailing entry that the loader
			// skips.
			foreach (int newsId in NewsSeen)
			{
				sb.Append(newsId);
				sb.Append(listDel);
			}
			sb.Append(del);

            sb.Append(newAchievements ? 1 : 0);
            sb.Append(del);

            sb.Append(BonusCurrent);
            sb.Append(del);

            //save the date when the bonus was last collected
            sb.Append((BonusTimestampInMiliseconds / 1000).ToString());
            sb.Append(del);

            if (Diary == null)
            {
                Diary = new QuestDiary(-1, 0, 0, false);
            }

            Diary.SerializeToString(sb);
            sb.Append(del);

            if (Artifacts == null)
            {
                Artifacts = new ArtifactStorage();
            }

            Artifacts.SerializeToString(sb);
            sb.Append(del);

            AppendDateTime(sb, currentDiscountEventIDTimestamp);
            sb.Append(del);

            // IDs are joined with '*' and no trailing separator.
            for(int i = 0; i < oneTimeEventsIds.Count; i++)
            {
                sb.Append(oneTimeEventsIds[i].Get());
                if(i < oneTimeEventsIds.Count - 1)
                {
                    sb.Append(listDel);
                }
            }
            sb.Append(del);

            sb.Append(timeInChat ? 1 : 0);
            sb.Append(del);

            // Layout: the tavern count, then per tavern its ID and its templates, each followed by
            // '*'. With no taverns the field reads just 0.
            if (ArmyTemplates == null)
            {
                ArmyTemplates = new Dictionary<int, List<ArmyTemplate>>();
            }

            sb.Append(ArmyTemplates.Keys.Count);

            foreach (int tavernId in ArmyTemplates.Keys)
            {
                List<ArmyTemplate> templates = ArmyTemplates[tavernId];
                sb.Append(del);
                sb.Append(tavernId);
                sb.Append(del);
                foreach (ArmyTemplate template in templates)
                {
                    template.ToString(sb);
                    sb.Append(listDel);
                }
            }
            sb.Append(del);

            sb.Append(boardGameContent ? 1 : 0);
            sb.Append(del);

            // Reading this property runs PrepareGuildQuestAttacks, so saving can reset a stale
            // counter and stamp the current time. The timestamp is saved in seconds and is the
            // last field, with no trailing separator.
            sb.Append(GuildQuestAttacksCounter);
            sb.Append(del);
            sb.Append((GuildQuestAttackTimestampInMiliseconds / 1000).ToString());

            return sb.ToString();
        }

        /// <summary>
        /// Writes the year with four digits and month, day, hour, minute and second with two each,
        /// joined by ':'; the loader reads these fields with WorldStats.ParseDateTime.
        /// </summary>
        private void AppendDateTime(StringBuilder output, DateTime timestamp)
        {
            output.Append(String.Format("{0:D4}:{1:D2}:{2:D2}:{3:D2}:{4:D2}:{5:D2}", timestamp.Year, timestamp.Month, timestamp.Day, timestamp.Hour, timestamp.Minute, timestamp.Second));
        }

        /// <summary>
        /// version V0.0
        /// </summary>
        public static Player FromStringV01(string data, bool processActionsInProgress)
        {
            // Rebuilds a Player from the serializer's output; any exception is logged and null is
            // returned. Fields after the map are read only while enough remain: most test
            // dataCounter + 1 < split.Length, so at least two fields must be left, while the later
            // ones test dataCounter < split.Length.
            try
            {
                Player player = new Player();

                char del = '|';
                char listDel = '*';
                string[] split = data.Split(del);
                int dataCounter = 0;

                player.pdVersion = split[dataCounter++];
                // "V0.31".Substring(3) is "31", parsed as 31; the diary branch compares this
                // number with 30.
                float pdVersion = int.Parse(player.pdVersion.Substring(3));

                player.id = int.Parse(split[dataCounter++]);
                player.pseudo = split[dataCounter++];
                player.hardCurrency = new IntProtected(int.Parse(split[dataCounter++]));
                player.xp = new IntProtected(int.Parse(split[dataCounter++]));
                player.level = new IntProtected(int.Parse(split[dataCounter++]));

                player.crowns = new IntProtected(int.Parse(split[dataCounter++]));
                player.protectionExpirationInMilliseconds = WorldStats.ParseLong(split[dataCounter++]);

                // Steps over the fixed marker written after protection.
                dataCounter++;

                int mapWidth = int.Parse(split[dataCounter++]);
                int mapHeight = int.Parse(split[dataCounter++]);

                player.map = new Building[WorldStats.MAP_WIDTH, WorldStats.MAP_HEIGHT];

                // A saved grid narrower than the current one is centred: a width 4 smaller gives
                // an offset of 2, and the grid is first filled with coordinate-only Buildings. The
                // same offset is also added to Y.
                int xOffset = mapWidth < WorldStats.MAP_WIDTH ? (WorldStats.MAP_WIDTH - mapWidth) / 2 : 0;

                if (mapWidth < WorldStats.MAP_WIDTH)
                {
                    for (int i = 0; i < WorldStats.MAP_WIDTH; ++i)
                    {
                        for (int j = 0; j < WorldStats.MAP_HEIGHT; ++j)
                        {
                            player.map[i, j] = new Building(i, j);
                        }
                    }
                }

                int buildingMaxId = 0;

                List<Building> buildingsWithInvalidId = new List<Building>();

                for (int i = 0; i < mapWidth; ++i)
                {
                    for (int j = 0; j < mapHeight; ++j)
                    {
                        // Each entry is placed through InsertBuilding, which wires events and
                        // assigns IDs; null means the anchor was taken. Graves are left out of the
                        // ID scan, and IDs at or over the limit are set aside for renumbering.
                        Building building = player.InsertBuilding(Building.FromStringV01(split[dataCounter++], (i + xOffset), (j + xOffset), player.pdVersion));
                        
                        if(building != null && !building.IsGrave() && building.ID > buildingMaxId)
                        {
                            if(building.ID >= LAST_BUILDING_ID_LIMIT)
                            {
                                GameManager.Instance.SendCustomLog("Last building id limit breached", null);
                                buildingsWithInvalidId.Add(building);
                            }
                            else
                            {
                                buildingMaxId = building.ID;
                            }
                        }                        
                    }
                }

                if (dataCounter + 1 < split.Length)
                {
                    // Added to the 0 default rather than assigned.
                    player.tutorialStep += int.Parse(split[dataCounter++]);
                }
                if (dataCounter + 1 < split.Length)
                {
                    player.mapType += int.Parse(split[dataCounter++]);
                }

                if (dataCounter + 1 < split.Length)
                {
                    // Any replay entries are joined back with '|' and sent to the server, not kept
                    // on the player.
                    int replayCount = int.Parse(split[dataCounter++]);
                    if (replayCount > 0)
                    {
                        string replayInfo = string.Empty;
                        for (int i = 0; i < replayCount; i++)
                        {
                            replayInfo += split[dataCounter++] + del;
                        }
                        // Drops the final '|' added in the loop.
                        replayInfo = replayInfo.Remove(replayInfo.Length - 1);
                        GameManager.Instance.GetNetworkManager().SendReplayData(replayInfo);
                    }
                }

                //number of upgraded troops parsed	//V0.11	
                if (dataCounter + 1 < split.Length)
                {
                    int numOfUpgrade = int.Parse(split[dataCounter++]);
                    // Upgrades are keyed by troop type; a repeated type keeps the last entry.
                    player.upgrades = new Dictionary<int, TroopUpgrade>();
                    for (int i = 0; i < numOfUpgrade; i++)
                    {
                        TroopUpgrade up = TroopUpgrade.FromStringV01(split[dataCounter++]);
                        player.upgrades[up.GetTroopType()] = up;
                    }
                }

                if (dataCounter + 1 < split.Length)
                {
                    player.lastBuildingID = int.Parse(split[dataCounter++]);
                    // The saved counter is raised to the highest valid building ID so new IDs
                    // cannot repeat a loaded one.
                    if (buildingMaxId > player.lastBuildingID)
                    {
                        player.lastBuildingID = buildingMaxId;
                        GameManager.Instance.SendCustomLog("Last building id corrected", null);
                    }
                } 
                if (dataCounter + 1 < split.Length)
                {
                    player.achievements = Achievements.FromString(split[dataCounter++]);
                }

                if (dataCounter + 1 < split.Length)
                {
                    player.leagueID = int.Parse(split[dataCounter++]);
                }

                if (dataCounter + 1 < split.Length)
                {
                    player.clientLeagueType = int.Parse(split[dataCounter++]);
                }
                if (dataCounter + 1 < split.Length)
                {
                    player.honorXp = new IntProtected(int.Parse(split[dataCounter++]));
                }
                else
                {
                    player.honorXp = new IntProtected(0);
                }

                if (dataCounter + 1 < split.Length)
                {
                    player.honorLevel = new IntProtected(int.Parse(split[dataCounter++]));
                }
                else
                {
                    player.honorLevel = new IntProtected(1);
                }

                // Clamps bad saved values: honor XP to at least 0 and honor level to at least 1.
                if(player.honorXp.Get() < 0)
                {
                    player.honorXp.Set(0);
                }
                if(player.honorLevel.Get() < 1)
                {
                    player.honorLevel.Set(1);
                }

                if (dataCounter + 1 < split.Length)
                {
                    // Reads names until the empty field the serializer writes after them; the
                    // counter ends one past that empty field.
                    while (split[dataCounter++] != string.Empty)
                    {
                        player.ignoredOnChat.Add(split[dataCounter - 1]);
                    }
                }
                if (dataCounter + 1 < split.Length)
                {
                    player.lastLoginDateTime = WorldStats.ParseLong(split[dataCounter++]);
                }

                if (dataCounter + 1 < split.Length)
                {
                    int numOfHeroes = int.Parse(split[dataCounter++]);
                    for (int i = 0; i < numOfHeroes; i++)
                    {
                        player.heroes.Add(Hero.FromString(split[dataCounter++], player.pdVersion, player.id));
                    }

                    // Renumbers set-aside buildings upward from the highest valid ID, keeping
                    // lastBuildingID at least as high, then links heroes to thrones;
                    // RefreshBuildingId moves a renumbered throne's hero along. This runs only
                    // when the heroes field is present.
                    foreach(var building in buildingsWithInvalidId)
                    {
                        player.RefreshBuildingId(building, ++buildingMaxId);
                        player.lastBuildingID = Mathf.Max(player.lastBuildingID, buildingMaxId);
                    }

                    player.AddHeroesReferenceToThrones();
                }

                if (dataCounter + 1 < split.Length)
                {
                    player.lastParticipatedSeasonID = int.Parse(split[dataCounter++]);
                }

                if (dataCounter + 1 < split.Length)
                {
                    player.treeTimestamp = WorldStats.ParseLong(split[dataCounter++]);
                }

                // A missing or zero tree timestamp becomes the current time.
                if (player.treeTimestamp == 0)
                {
                    player.treeTimestamp = GameManager.GetTimeNowInMiliseconds();
                }

                if (dataCounter + 1 < split.Length)
                {
                    player.numOfBattlesInSpecialEvent.Set(int.Parse(split[dataCounter++]));
                }

                if (dataCounter + 1 < split.Length)
                {
                    player.currentEventIDTimestamp = WorldStats.ParseDateTime(split[dataCounter++]);
                }

                // Sized from the current hero type count. With no saved flags, owned heroes count
                // as seen.
                player.heroesAlreadySeen = new bool[HeroStats.HeroTroopId.Length];
                if (dataCounter + 1 < split.Length)
                {
                    int heroesAlreadySeenCount = int.Parse(split[dataCounter++]);
                    for (int i = 0; i < heroesAlreadySeenCount; ++i)
                    {
                        if (i < HeroStats.HeroTroopId.Length)
                        {
                            player.heroesAlreadySeen[i] = int.Parse(split[dataCounter++]) == 1;
                        }
                    }
                }
                else
                {
                    foreach (Hero h in player.heroes)
                    {
                        player.heroesAlreadySeen[(int)h.GetHeroType()] = true;
                    }
                }

                if (dataCounter + 1 < split.Length)
                {
                    int parsedResult = 0;
                    if (Int32.TryParse(split[dataCounter++], out parsedResult))
                    {
                        player.wallBreakerSpecialTarget = (parsedResult == 1);
                    }
                }

                if (dataCounter + 1 < split.Length)
                {
                    player.defensiveScore.Set(int.Parse(split[dataCounter++]));
                }

                // news
                if (dataCounter < split.Length)
                {
					// News fields use the looser guard, so they can be read even as the final
					// fields of the string.
					player.NewsVersion = split[dataCounter++].Trim();
                }

                if (dataCounter < split.Length)
                {
                    player.NewsTimestampInMinutes = int.Parse(split[dataCounter++]);
                }

                if (dataCounter < split.Length)
                {
                    player.NewsOrder = int.Parse(split[dataCounter++]);
                }

                player.NewsSeen = new List<int>();
                if (dataCounter < split.Length)
                {
                    string[] ids = split[dataCounter++].Split(listDel);
                    Int32 currentId = 0;
                    foreach (string id in ids)
                    {
                        if (!String.IsNullOrEmpty(id))
                        {
                            if (Int32.TryParse(id, out currentId))
                            {
                                player.NewsSeen.Add(currentId);
                            }
                        }
                    }
                }

                if (dataCounter < split.Length)
                {
                    Int32 parsedResult = 0;
                    if (Int32.TryParse(split[dataCounter++], out parsedResult))
                    {
                    player.newAchievements = (parsedResult == 1);
	            }
	        }
	
	        // Also builds the building caches, through GetTownhallLevel.
	        player.achievements.Update(player.GetTownhallLevel());
	
	        if (dataCounter < split.Length)
	        {
	            Int32 parsedResult = 0;
	            if (Int32.TryParse(split[dataCounter++], out parsedResult))
	            {
	                player.BonusCurrent = parsedResult;
	            }
	        }
	
	        if (dataCounter < split.Length)
	        {
	            // Saved in seconds, kept in milliseconds.
	            player.BonusTimestampInMiliseconds = WorldStats.ParseLong(split[dataCounter++]) * 1000;
	        }
	
	        if (dataCounter < split.Length)
	        {
	            // Older saves (version number below 30) store the diary as four fields, read left
	            // to right in argument order; newer ones store a single field. Missing data gives
	            // an empty diary.
	            if (pdVersion < 30f)
	            {
	                player.Diary = new QuestDiary(WorldStats.ParseInt(split[dataCounter++]), WorldStats.ParseInt(split[dataCounter++]), WorldStats.ParseInt(split[dataCounter++]), ("0" != split[dataCounter++]));
	            }
	        else
	        {
	            player.Diary = QuestDiary.FromString(split[dataCounter++]);
	        }
	        }
	        else
	        {
	            player.Diary = new QuestDiary(-1, 0, 0, false);
	        }
	
	        // Always a fresh storage, filled from its field when present.
	        player.Artifacts = new ArtifactStorage();
	        if (dataCounter < split.Length)
	        {
	            player.Artifacts.FromString(split[dataCounter++]);
	        }
	        
	        if (dataCounter + 1 < split.Length)
	        {
	            player.currentDiscountEventIDTimestamp = WorldStats.ParseDateTime(split[dataCounter++]);
	        }
	
	        if (dataCounter < split.Length)
	        {
	            string[] oneTimeIds = split[dataCounter++].Split(listDel);
	            int currentId = 0;
	            foreach (string id in oneTimeIds)
	            {
	                if (!String.IsNullOrEmpty(id))
	                {
	                    if (Int32.TryParse(id, out currentId))
	                    {
	                        player.oneTimeEventsIds.Add(new IntProtected(currentId));
	                    }
	                }
	            }
	        }
	
            if (dataCounter < split.Length)
            {
                Int32 parsedResult = 0;
                if (Int32.TryParse(split[dataCounter++], out parsedResult))
                {
                    player.timeInChat = (parsedResult == 1);
                }
            }

            // Tavern count, then an ID field and a '*'-separated template field per tavern; empty
            // entries are skipped.
            player.ArmyTemplates = new Dictionary<int, List<ArmyTemplate>>();
            int templateTavernsCount = 0;
            if (dataCounter < split.Length)
            {
                if (Int32.TryParse(split[dataCounter++], out templateTavernsCount))
                {
                    for (int i = 0; i < templateTavernsCount; i++)
                    {
                        int tavernId = Int32.Parse(split[dataCounter++]);
                        string[] templates = split[dataCounter++].Split(listDel);

                        player.ArmyTemplates[tavernId] = new List<ArmyTemplate>();
                        foreach (string template in templates)
                        {
                            if (!String.IsNullOrEmpty(template))
                            {
                                player.ArmyTemplates[tavernId].Add(ArmyTemplate.FromString(template));
                            }
                        }
                    }
                }
            }

            if (dataCounter < split.Length)
            {
                Int32 val = 0;
                if (Int32.TryParse(split[dataCounter++], out val))
                {
                    player.boardGameContent = (val == 1);
                }
            }

            if (dataCounter + 1 < split.Length)
            {
                // Set through the private setter, which does not run PrepareGuildQuestAttacks; the
                // saved seconds become milliseconds.
                player.GuildQuestAttacksCounter = int.Parse(split[dataCounter++]);
                player.GuildQuestAttackTimestampInMiliseconds = WorldStats.ParseLong(split[dataCounter++]) * 1000;
            }

            DateTime lastSetEnd = WorldStats.GetInstance().CalculateCurrentEndOfSet();

	        // If the last login came more than 7 days before the end of the current set, each
	        // hero's recent craft count is reset. With the set ending on day 30 and a last login
	        // on day 20, day 23 is still after day 20, so the counts reset.
	        if (lastSetEnd.Ticks - WorldStats.DaysToTicks(7) > (player.lastLoginDateTime * 10000))
	        {
	            foreach (Hero h in player.heroes)
	            {
	                h.CraftsMadeRecentely = 0;
	            }
	        }
	
	        // Achievement progress now feeds the quest diary.
	        player.achievements.OnAchievementProgressEvent += player.Diary.MakeAchievementChapterProgress;

            // Replays in-progress actions last, once the grid and heroes are complete.
            if (processActionsInProgress)
            {
                player.ProcessAllActionsInProgress();
            }

            return player;
            }
            catch (Exception e)
            {
                GameManager.Instance.SendExceptionLog(e, null);
                return null;
            }
        }

        /// <summary>
        /// version V0.0
        /// </summary>
        public void ParseReplays(string data)
        {
            // Reads replay entries until an empty field or the end of the string, replacing any
            // previous list.
            string[] splits = data.Split('|');
            int curInd = 0;

            replays = new List<Replay>();
            while (curInd < splits.Length && splits[curInd] != string.Empty)
            {
                replays.Add(Replay.FromStringV01(splits[curInd++]));
            }
        }

        /// <summary>
        /// IDs of renderable buildings at 0% HP, joined by '|' with the trailing separator removed,
        /// such as "12|40".
        /// </summary>
        public string SerializeDamagedBuildingsString()
        {
            StringBuilder sb = new StringBuilder(string.Empty);

            CreateListOfBuildingCache();
            for (int i = 0; i < allBuildingsCache.Count; ++i)
            {
                if (allBuildingsCache[i].GetHpPercentage() == 0)
                {
                    sb.Append(allBuildingsCache[i].ID);
                    sb.Append('|');
                }
            }

            if (sb.Length > 0)
            {
                sb.Remove(sb.Length - 1, 1);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Maps positive IDs to buildings, the later one winning on a repeated ID, and marks each
        /// listed building destroyed. Unknown IDs are ignored; empty entries are dropped by the
        /// split, while non-numeric ones make int.Parse throw.
        /// </summary>
        public void DeserializeDamagedBuildingsString(string data)
        {
            CreateListOfBuildingCache();
            string[] splits = data.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            Dictionary<int, Building> buildingCache = new Dictionary<int, Building>();
            for (int i = 0; i < allBuildingsCache.Count; ++i)
            {
                if (allBuildingsCache[i].ID > 0)
                {
                    if (!buildingCache.ContainsKey(allBuildingsCache[i].ID))
                    {
                        buildingCache.Add(allBuildingsCache[i].ID, allBuildingsCache[i]);
                    }
                    else
                    {
                        buildingCache[allBuildingsCache[i].ID] = allBuildingsCache[i];
                    }
                }
            }

            for (int i = 0; i < splits.Length; ++i)
            {
                int id = int.Parse(splits[i]);
                if (buildingCache.ContainsKey(id))
                {
                    buildingCache[id].MakeBuildingDestroyed();
                }
            }
        }

        /// <summary>
        /// Applies positional server fields. Fields 1, 2 and 4 are read without a length check, so
        /// at least five entries are expected; field 3 is not used here. Guild listeners fire only
        /// on a change, and war listeners only when the war ID changes to a positive value.
        /// </summary>
        public void UpdateExternalVariables(string[] fields, bool updateGiftsAndLanguage)
        {
            if (fields.Length > 0)
            {
                // Protection end from a date string, converted to the ticks / 10000 millisecond
                // scale.
                protectionExpirationInMilliseconds = WorldStats.ParseDateTime(fields[0]).Ticks / 10000;
            }

            int oldGuildId = gid;
            int oldGuildRole = guildRole;

            int.TryParse(fields[1], out gid);
            int.TryParse(fields[2], out guildRole);

            int hardCurrency = 0;
            if (int.TryParse(fields[4], out hardCurrency))
            {
                this.hardCurrency.Set(hardCurrency);
            }


            if (oldGuildId != gid || oldGuildRole != guildRole)
            {
                if (GuildStatusChangedEvent != null)
                {
                    GuildStatusChangedEvent();
                }
            }

            if (fields.Length > 5)
            {
                int.TryParse(fields[5], out builderToken);
            }

            if (fields.Length > 6)
            {
                int.TryParse(fields[6], out leagueID);
            }

            if (fields.Length > 7)
            {
                UpdateLeagueType(fields[7]);
            }

            if (fields.Length > 8)
            {
                creationDateTime = WorldStats.ParseDateTime(fields[8]);
            }

            if (fields.Length > 9)
            {
                SetLeagueReward(fields[9]);
            }

            if (fields.Length > 10)
            {
                pseudoChanged = fields[10] == "1";
            }

            int oldWarId = wid;

            if (fields.Length > 12 && fields[12].Length > 0)
            {
                wid = int.Parse(fields[12]);
            }

            if (fields.Length > 13 && fields[13].Length > 0)
            {
                warTimestamp = WorldStats.ParseDateTime(fields[13]);
            }

            if (updateGiftsAndLanguage)
            {
                // Field 11 carries the gift list; it is read before the war event fires.
                ReadGiftsList(fields.Length > 11 ? fields[11] : string.Empty);
            }

            if (oldWarId != wid && wid > 0 && WarStatusChangedEvent != null)
            {
                WarStatusChangedEvent();
            }

            // Sets ad_id only for a two-part value split on '_' whose first part is "du".
            if (fields.Length > 14 && fields[14].Length > 0)
            {
                string[] temp = fields[14].Split('_');
                if (temp.Length == 2)
                {
                    if (temp[0] == "du")
                    {
                        ad_id = temp[1];
                    }
                }
            }

            if(fields.Length > 15 && fields[15].Length > 0)
            {
                // Serialization splits on '|' and '*', and these replacements turn such characters
                // in the name into '0' before it can be saved.
                pseudo = fields[15]
                .Replace('*', '0')
                .Replace('=', '0')
                .Replace('_', '0')
                .Replace('^', '0')
                .Replace('|', '0')
                .Replace(':', '0');
            }

            if(fields.Length > 16)
            {
                // Cast directly from the number, without a range check.
                abGroup = (AbTest.Group)int.Parse(fields[16]);
            }

            if (fields.Length > 17)
            {
                // Language fields apply only when updateGiftsAndLanguage is set; an empty field
                // falls back to the device locale.
                if (updateGiftsAndLanguage)
                {
                    if (fields[17] != string.Empty)
                    {
                        LanguageHelper.Instance.CurrentLanguage = (Language)int.Parse(fields[17]);
                    }
                    else
                    {
                        LanguageHelper.Instance.CurrentLanguage = LanguageHelper.GetGameLanguageFromShort(GameManager.Instance.locale);
                    }
                }
            }

            if (fields.Length > 18)
            {
                MasterCraftingTokens = int.Parse(fields[18]);
            }

            if (fields.Length > 19)
            {
                MasterArtifactCraftingTokens = int.Parse(fields[19]);
            }

            if (fields.Length > 20)
            {
                // An existing WarData is updated in place, so code holding it sees the new values.
                WarData newWar = WarData.FromString(fields[20]);
                if (War != null)
                {
                    War.CopyVariables(newWar);
                }
                else
                {
                    War = newWar;
                }
            }

            if(fields.Length>21)
            {
                if (updateGiftsAndLanguage)
                {
                    if (fields[21] != string.Empty)
                    {
                        LanguageHelper.Instance.CurrentChatLanguage = int.Parse(fields[21]);
                    }
                    else
                    {
                        LanguageHelper.Instance.CurrentChatLanguage = ChatPanel.GetDefaultChatLanguageId(GameManager.Instance.locale);
                    }
                }
            }

            if(fields.Length>22)
            {
                if (fields[22] != string.Empty)
                {
                    LanguageHelper.Instance.ChatLanguageCooldown = WorldStats.ParseLong(fields[22]);
                }
                else
                {
                    LanguageHelper.Instance.ChatLanguageCooldown = 0;
                }
            }

            if (fields.Length > 23)
            {
                SuperCraftingTokens = int.Parse(fields[23]);
            }

            if (fields.Length > 24)
            {
                SuperArtifactCraftingTokens = int.Parse(fields[24]);
            }
        }

        /// <summary>
        /// This method is used to restore the state of the actions in progress.
        /// E.g. UpgradingTroop, Deleting, Building, Training
        /// </summary>
        public void ProcessAllActionsInProgress()
        {
            // Records the state each busy building had on load, remembers the troop upgrade a
            // forge was running, and calls GetCurrentActionTimeLeftInSeconds, whose result is not
            // used. Then each hero is passed to Item.expendAlreadyGeneratedItems.
            for (int i = 0; i < WorldStats.MAP_WIDTH; ++i)
            {
                for (int j = 0; j < WorldStats.MAP_HEIGHT; ++j)
                {
                    if (map[i, j] != null && map[i, j].HasActionInProgress())
                    {
                        map[i, j].stateOnStart = map[i, j].GetState();
                        if (map[i, j].stateOnStart == Building.BuildingState.UpgradingTroop)
                        {
                            map[i, j].lastUpgradeStat = map[i, j].GetCurrentUpgradeStat();
                        }
                        map[i, j].GetCurrentActionTimeLeftInSeconds();
                    }
                }
            }
            foreach(Hero h in heroes)
            {
                Item.expendAlreadyGeneratedItems(h);
            }
        }

        #endregion serialization

        /// <summary>
        /// Progress values -2 and -1 are skipped; otherwise, when the social platform manager
        /// reports a linked account, the achievement is set to 1 with quest updates.
        /// </summary>
        public void UpdateMobileFacebookAchievement()
        {
            float percentageProgress = achievements.GetPercentageProgress(AchievementStats.ACHIEVEMENT_MOBILE_FACEBOOK_BONUS, 0);
            if (percentageProgress != -2f && percentageProgress != -1f)
            {
                if (GameManager.Instance.SocialPlatformsManager.IsFBLinked())
                {
                    UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_MOBILE_FACEBOOK_BONUS, 1, true);
                }
            }
        }

        /// <summary>
        /// Copies the grid: gem trees are shared with the copy, others cloned, and nulls stay null.
        /// The building caches are rebuilt from map, and saveFromMapCopy makes later saves use the
        /// copy.
        /// </summary>
        public void MakeMapCopy()
        {
            this.mapCopy = new Building[WorldStats.MAP_WIDTH, WorldStats.MAP_HEIGHT];
            for (int i = 0; i < map.GetLength(0); ++i)
            {
                for (int j = 0; j < map.GetLength(1); ++j)
                {
                    if (map[i, j] != null)
                    {
                        if (Building.IsTreeWithGems(map[i, j]))
                        {
                            mapCopy[i, j] = map[i, j];
                        }
                        else
                        {
                            mapCopy[i, j] = map[i, j].Clone();
                        }
                    }
                    else
                    {
                        mapCopy[i, j] = null;
                    }
                }
            }
            ClearBuildingsCache();
            CreateListOfBuildingCache();
            this.saveFromMapCopy = true;
        }

        /// <summary>
        /// Swaps the grids so the copy becomes live, rebuilds the caches, then ClearMapCopy
        /// destroys the old grid's buildings except shared gem trees. mapCopy must exist.
        /// </summary>
        public void SetMapCopyAsDefault()
        {
            Building[,] temp = map;
            map = mapCopy;
            mapCopy = temp;
            ClearGridCache();
            ClearBuildingsCache();
            CreateListOfBuildingCache();

            ClearMapCopy();
        }

        /// <summary>
        /// Stops saving from the copy, destroys every building in it except gem trees, which map
        /// may still hold, and drops the array.
        /// </summary>
        public void ClearMapCopy()
        {
            saveFromMapCopy = false;
            if (mapCopy != null)
            {
                for (int i = 0; i < mapCopy.GetLength(0); ++i)
                {
                    for (int j = 0; j < mapCopy.GetLength(1); ++j)
                    {
                        if (!Building.IsTreeWithGems(mapCopy[i, j]))
                        {
                            mapCopy[i, j].Destroy();
                        }
                    }
                }
            }

            this.mapCopy = null;
        }

        /// <summary>
        /// Drops every event subscriber and cache, destroys achievements and each grid building,
        /// then the map copy. It can run twice, from an explicit call and the finalizer; the null
        /// checks make the second pass do little.
        /// </summary>
        public void Destroy()
        {
            // clearing events reference
            this.TroopTrainedEvent = null;
            this.AnyBuildingDestroyedEvent = null;
            this.BuildingBuiltEvent = null;
            this.BuildingDeletedEvent = null;
            this.AchievementRewardEvent = null;
            this.ExperienceGainedEvent = null;
            this.LevelUpEvent = null;
            this.GuildStatusChangedEvent = null;
            this.WarStatusChangedEvent = null;
            this.BonusClaimedEvent = null;
            this.BuildingUpgradeCommencedEvent = null;
            this.OnOnlineBonusUpdate = null;

            ClearGridCache();
            ClearBuildingsCache();

            if (achievements != null)
            {
                achievements.Destroy();
                achievements = null;
            }

            if (map != null)
            {
                for (int i = 0; i < map.GetLength(0); ++i)
                {
                    for (int j = 0; j < map.GetLength(1); ++j)
                    {
                        if (map[i, j] != null)
                        {
                            map[i, j].Destroy();
                        }
                    }
                }
            }

            map = null;

            ClearMapCopy();
        }

        #region events

        public event OnInsertTrainedTroopHandler TroopTrainedEvent;
        public event OnDestroyBuildingHandler AnyBuildingDestroyedEvent;
        public event OnBuildBuildingHandler BuildingBuiltEvent;
        public event OnDeleteBuildingHandler BuildingDeletedEvent;


        public event OnAchievementReward AchievementRewardEvent;
        public event OnExperienceGained ExperienceGainedEvent;
        public event OnLevelUp LevelUpEvent;
        public event OnGuildStatusChange GuildStatusChangedEvent;
        public event OnWarStatusChange WarStatusChangedEvent;

        public event System.Action BonusClaimedEvent;
        public event System.Action<Building, BuildingStats> BuildingUpgradeCommencedEvent;

        #endregion events

        /// <summary>
        /// Returns 0, 1 or 2 from the new-achievements flag and a tutorial step of -2; the result
        /// is passed on to achievement counts.
        /// </summary>
        public int GetPlayerAchievementType()
        {
            if (newAchievements)
            {
                if (tutorialStep == -2)
                {
                    return 2;
                }
                return 1;
            }
            return 0;
        }

		#region pre-calculated caches

		/// <summary>
		/// Per-cell building reference covering every footprint cell, built by GetFullMapCache and
		/// dropped by ClearGridCache.
		/// </summary>
		private Building[,] fullMapCache;
        private bool[,] attackZoneMapCache;
        private List<Building> targetableBuildingsCache; //include wall
        private List<Building> lootableBuildingsCache;
        private List<Building> goldContainerBuildingsCache;
        private List<Building> beerContainerBuildingsCache;
        private List<Building> nectarContainerBuildingsCache;
        private List<Building> troopContainerBuildingsCache;
        private List<Building> trainingBuildingsCache;
        private List<Building> builderBuildingsCache;
        private List<Building> allBuildingsCache;
        private List<Building> heroThronesCache;
        private List<Building> trapsCache;

        public void RefreshBuildingId(Building building)
        {
            RefreshBuildingId(building, null);
        }

        /// <summary>
        /// Gives the building the next counter value or a forced ID. For a throne, the first hero
        /// pointing at the old ID is moved to the new one.
        /// </summary>
        public void RefreshBuildingId(Building building, int? forcedId)
        {
            int i = building.ID;
            building.ID = forcedId == null ? ++lastBuildingID : forcedId.Value;
            if (building.IsHeroThrone())
            {
                foreach (Hero h in heroes)
                {
                    if (h.GetThroneId() == i)
                    {
                        h.SetThroneId(building.ID);
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Drops the full-map and attack-zone arrays and clears the cached pathfinding grids
        /// without removing them from their dictionaries.
        /// </summary>
        public void ClearGridCache()
        {
            attackZoneMapCache = null;
            fullMapCache = null;
            foreach (var cache in pathFinderGridCache)
            {
                cache.Value.ClearData();
            }
            foreach (var cache in noTargetsPathFinderGridCache)
            {
                cache.Value.ClearData();
            }
        }

        /// <summary>
        /// Drops the lists; troopContainerBuildingsCache and heroThronesCache are not nulled, but
        /// CreateListOfBuildingCache rebuilds every list when lootableBuildingsCache is null.
        /// </summary>
        public void ClearBuildingsCache()
        {
            targetableBuildingsCache = null;
            lootableBuildingsCache = null;
            goldContainerBuildingsCache = null;
            beerContainerBuildingsCache = null;
            nectarContainerBuildingsCache = null;
            trainingBuildingsCache = null;
            builderBuildingsCache = null;
            allBuildingsCache = null;
            trapsCache = null;
        }

        /// <summary>
        /// Auto rearm is available when any trap has fewer lives than TRAPS_AUTO_REARM_MAX; a
        /// negative count marks a locked trap and ends the scan.
        /// </summary>
        public void ObtainTrapsRearmInformation()
        {
            trapsAutoRearmAvailable = false;
            isThereLockedTrap = false;

            CreateListOfBuildingCache();

            foreach (Building building in trapsCache)
            {
                if (building.LivesCounter < Building.TRAPS_AUTO_REARM_MAX)
                {
                    trapsAutoRearmAvailable = true;
                    if (building.LivesCounter < 0)
                    {
                        isThereLockedTrap = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Per trap type, true when at least one trap of that type has negative lives.
        /// </summary>
        public Dictionary<int, bool> QueryTrapsLockStatus()
        {
            Dictionary<int, bool> result = new Dictionary<int, bool>();
            int type = 0;

            CreateListOfBuildingCache();

            foreach (Building building in trapsCache)
            {
                type = building.GetType();

                if (!result.ContainsKey(type))
                {
                    result[type] = false;
                }

                if (building.LivesCounter < 0)
                {
                    result[type] = true;
                }
            }

            return result;
        }

        public List<Building> GetTraps()
        {
            CreateListOfBuildingCache();

            return trapsCache;
        }

        /// <summary>
        /// For each trap below the target, the missing lives times its rearm cost are priced in
        /// gems separately. The sum is scaled by the auto-rearm discount and the stats factor,
        /// floored and raised to at least 1, so 1 is returned even when nothing needs rearming.
        /// </summary>
        public int GetTrapsRearmCostInGems(int targetLives, EventData eventData = null, bool originally = false)
        {
            int result = 0;

            CreateListOfBuildingCache();

            foreach (Building trap in trapsCache)
            {
                if (trap != null)
                {
                    // Calculate the relative lives to trap cost
                    int livesDifference = targetLives - trap.LivesCounter;
                    if (livesDifference <= 0)
                    {
                        continue;
                    }

                    BuildingStats bStat = WorldStats.GetInstance().GetRearmBuildingStats(trap.GetType());
                    int trapRearmCost = livesDifference * bStat.GetBuildCost();
                    
                    ShopStats.Currency currency = BuildingStats.CastToCurrency(bStat.GetBuildCurrency());
                    result += WorldStats.GetPriceForCurrencyQuantity(currency, trapRearmCost, abGroup);
                }
            }

            result = Mathf.Max(1, Mathf.FloorToInt(result * EventData.GetDiscount(EventData.Type.Discount_Auto_Rearm, eventData, originally) * WorldStats.GetInstance().GetUncategorizedStats().RearmTrapsGemsCostFactor));

            return result;
        }

        /// <summary>
        /// Soft-currency cost of rearming the traps that pay in this currency: two traps each 2
        /// lives short at 100 each give 400.
        /// </summary>
        public int GetTrapsRearmCostInCurrency(int targetLives, BuildingStats.BuildingProductionType currency)
        {
            int result = 0;
            int livesDifference = 0;

            CreateListOfBuildingCache();

            foreach (Building trap in trapsCache)
            {
                BuildingStats bStat = WorldStats.GetInstance().GetRearmBuildingStats(trap.GetType());

                // Fill currency quantities depending on building stats
                if (bStat.GetBuildCurrency() == currency)
                {
                    // Calculate the relative lives to trap cost
                    livesDifference = targetLives - trap.LivesCounter;
                    if (livesDifference > 0)
                    {
                        result += livesDifference * bStat.GetBuildCost();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Raises lives to the target for traps paying in the filter currency, or for every trap
        /// with Nothing. No currency is spent here.
        /// </summary>
        public void RearmAllTraps(int targetLives, BuildingStats.BuildingProductionType filter)
        {
            CreateListOfBuildingCache();

            BuildingStats bStat;

            // Rearm the traps
            foreach (Building building in trapsCache)
            {
                // Check the price of the trap
                bStat = WorldStats.GetInstance().GetRearmBuildingStats(building.GetType());
                if (filter == BuildingStats.BuildingProductionType.Nothing || bStat.GetBuildCurrency() == filter)
                {

                    if (targetLives > building.LivesCounter)
                    {
                        building.LivesCounter = targetLives;
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when lootableBuildingsCache is null. One pass over the grid, columns outer,
        /// fills every category list and refreshes the special building references and forges.
        /// Tavern indices count from 1 in scan order, separately for beer and nectar taverns. When
        /// no renderable tree is left, the clear-trees achievement is updated on each rebuild.
        /// </summary>
        private void CreateListOfBuildingCache()
        {
            if (lootableBuildingsCache == null)
            {
                targetableBuildingsCache = new List<Building>();
                lootableBuildingsCache = new List<Building>();
                goldContainerBuildingsCache = new List<Building>();
                beerContainerBuildingsCache = new List<Building>();
                nectarContainerBuildingsCache = new List<Building>();
                troopContainerBuildingsCache = new List<Building>();
                builderBuildingsCache = new List<Building>();
                allBuildingsCache = new List<Building>();
                trainingBuildingsCache = new List<Building>();
                heroThronesCache = new List<Building>();
                trapsCache = new List<Building>();

                forges = new List<Building>();

                int baraqueIndice = 0;
                int baraqueNectarIndice = 0;
                int usedTreesCount = 0;

                Building currentBuilding;
                int currentBuildingType = -1;
                for (int i = 0; i < WorldStats.MAP_WIDTH; ++i)
                {
                    for (int j = 0; j < WorldStats.MAP_HEIGHT; ++j)
                    {
                        currentBuilding = map[i, j];
                        if(currentBuilding == null)
                        {
                            continue;
                        }
                        currentBuildingType = currentBuilding.GetType();
                        if (currentBuilding.IsTargetable())
                        {
                            targetableBuildingsCache.Add(currentBuilding);
                        }
                        if (currentBuilding.IsLootable())
                        {
                            lootableBuildingsCache.Add(currentBuilding);
                        }
                        if (currentBuildingType == BuildingStats.TYPE_NECTAR_CONTAINER) //nectar storage
                        {
                            nectarContainerBuildingsCache.Add(currentBuilding);
                        }
                        if (currentBuildingType == BuildingStats.TYPE_BEER_CONTAINER) //beer storage
                        {
                            beerContainerBuildingsCache.Add(currentBuilding);
                        }
                        if (currentBuildingType == BuildingStats.TYPE_GOLD_CONTAINER || currentBuilding.IsTownhall())//gold storage + townhall
                        {
                            goldContainerBuildingsCache.Add(currentBuilding);
                        }
                        if (currentBuildingType == BuildingStats.TYPE_TROUP_GATHERER) //boat
                        {
                            troopContainerBuildingsCache.Add(currentBuilding);
                        }
                        if (currentBuildingType == BuildingStats.TYPE_BUILDER)
                        {
                            builderBuildingsCache.Add(currentBuilding);
                        }
                        if (currentBuilding.IsRenderable())
                        {
                            allBuildingsCache.Add(currentBuilding);
                        }
                        if (currentBuilding.IsTrainingCamp())
                        {
                            trainingBuildingsCache.Add(currentBuilding);
                            if (currentBuildingType == BuildingStats.TYPE_TRAIN_CAMP)
                            {
                                currentBuilding.tavernIndex = ++baraqueIndice;
                            }
                            else
                            {
                                currentBuilding.tavernIndex = ++baraqueNectarIndice;
                            }
                        }
                        if (currentBuilding.IsHeroThrone())
                        {
                            heroThronesCache.Add(currentBuilding);
                        }
                        if (currentBuilding.IsTrap())
                        {
                            trapsCache.Add(currentBuilding);
                        }
                        if (map[i, j].IsTree() && map[i, j].IsRenderable())
                        {
                            usedTreesCount++;
                        }
                        if (currentBuilding.IsTownhall())
                        {
                            townHall = currentBuilding;
                        }
                        if (currentBuilding.IsGuildHouse())
                        {
                            guildHouse = currentBuilding;
                        }
                        if (currentBuilding.IsForge())
                        {
                            forges.Add(currentBuilding);
                        }
                        if (currentBuilding.GetType() == BuildingStats.TYPE_ASGARD_GATE)
                        {
                            asgardGate = currentBuilding;
                        }
                        if(currentBuilding.IsNectarTavern())
                        {
                            nectarTavern = currentBuilding;
                        }
                    }
                }

                if (usedTreesCount == 0)
                {
                    this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_CLEAR_TREES, 1);
                }
            }
        }
        /// <summary>
        /// Returns the cached array, or fills each renderable building's width by height footprint
        /// from its anchor: a 3 by 3 building at (10, 10) covers (10..12, 10..12). Footprints are
        /// expected to lie within the grid.
        /// </summary>
        public Building[,] GetFullMapCache()
        {
            if (fullMapCache != null)
            {
                return fullMapCache;
            }

            fullMapCache = new Building[WorldStats.MAP_WIDTH, WorldStats.MAP_HEIGHT];

            // generate full map cache
            for (int i = 0; i < WorldStats.MAP_WIDTH; ++i)
            {
                for (int j = 0; j < WorldStats.MAP_HEIGHT; ++j)
                {
                    if (map[i, j] != null && map[i, j].IsRenderable())
                    {
                        for (int w = 0; w < map[i, j].GetWidth(); ++w)
                        {
                            for (int h = 0; h < map[i, j].GetHeight(); ++h)
                            {
                                fullMapCache[i + w, j + h] = map[i, j];
                            }
                        }
                    }
                }
            }

            return fullMapCache;
        }
        /// <summary>
        /// Marks cells within one cell of the footprint of renderable buildings other than trees,
        /// traps, graves, invisible towers and LokisSon. Inside the band 2 to 39 on both axes cells
        /// are marked freely; outside it a cell is marked only where fullMapCache holds that same
        /// building, so the ring never spills past the band.
        /// </summary>
        public bool[,] GetAttackZoneMap()
        {
            if (attackZoneMapCache != null)
            {
                return attackZoneMapCache;
            }

            attackZoneMapCache = new bool[WorldStats.MAP_WIDTH, WorldStats.MAP_HEIGHT];

            // generate attack zone map cache
            for (int i = 0; i < WorldStats.MAP_WIDTH; ++i)
            {
                for (int j = 0; j < WorldStats.MAP_HEIGHT; ++j)
                {
                    if (map[i, j] != null && map[i, j].IsRenderable() && !map[i, j].IsTree() &&
                        !map[i, j].IsTrap() && !map[i, j].IsGrave() && !map[i, j].IsInvisibleTower() && !map[i, j].IsLokisSon())
                    {
                        for (int w = -1; w < map[i, j].GetWidth() + 1; ++w)
                        {
                            for (int h = -1; h < map[i, j].GetHeight() + 1; ++h)
                            {
                                if (i + w >= 2 && i + w < 40 && j + h >= 2 && j + h < 40)
                                {
                                    attackZoneMapCache[i + w, j + h] = true;
                                }
                                else if (i + w >= 0 && i + w < WorldStats.MAP_WIDTH && j + h >= 0 && j + h < WorldStats.MAP_HEIGHT)
                                {
                                    if (GetFullMapCache()[i + w, j + h] == map[i, j])
                                    {
                                        attackZoneMapCache[i + w, j + h] = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return attackZoneMapCache;
        }

        /// <summary>
        /// Among renderable buildings busy with an upgrade, build, delete or hero training, returns
        /// the one with the lowest acceleration price, the first on ties, or null.
        /// </summary>
        public Building GetCheapestAcceleration()
        {
            CreateListOfBuildingCache();

            Building retVal = null;
            int retPrice = int.MaxValue;

            int price;
            foreach (Building currentBuilding in allBuildingsCache)
            {
                price = WorldStats.GetPriceForAccelerationInSeconds(currentBuilding, currentBuilding.GetCurrentActionTimeLeftInSeconds());
                if (currentBuilding.IsUpgradingOrBuildingOrDeletingOrTrainingHero() && (WorldStats.GetPriceForAccelerationInSeconds(currentBuilding, currentBuilding.GetCurrentActionTimeLeftInSeconds())) < retPrice)
                {
                    retVal = currentBuilding;
                    retPrice = price;
                }
            }

            return retVal;
        }

        /// <summary>
        /// The townhall is part of the gold container list, so its stored gold counts.
        /// </summary>
        public int GetGold()
        {
            CreateListOfBuildingCache();
            int result = 0;
            for (int i = 0; i < goldContainerBuildingsCache.Count; ++i)
            {
                result += goldContainerBuildingsCache[i].GetQuantity();
            }
            return result;
        }

        public int GetGoldCapacity()
        {
            CreateListOfBuildingCache();
            int result = 0;
            for (int i = 0; i < goldContainerBuildingsCache.Count; ++i)
            {
                result += goldContainerBuildingsCache[i].GetCapacity();
            }
            return result;
        }

        public int GetBeer()
        {
            CreateListOfBuildingCache();
            int result = 0;
            foreach (Building building in beerContainerBuildingsCache)
            {
                result += building.GetQuantity();
            }
            return result;
        }

        public int GetBeerCapacity()
        {
            CreateListOfBuildingCache();
            int result = 0;
            foreach (Building building in beerContainerBuildingsCache)
            {
                result += building.GetCapacity();
            }
            return result;
        }

        public int GetNectar()
        {
            CreateListOfBuildingCache();
            int result = 0;
            foreach (Building building in nectarContainerBuildingsCache)
            {
                result += building.GetQuantity();
            }
            return result;
        }

        public int GetNectarCapacity()
        {
            CreateListOfBuildingCache();
            int result = 0;
            foreach (Building building in nectarContainerBuildingsCache)
            {
                result += building.GetCapacity();
            }
            return result;
        }

        /// <summary>
        /// Any nectar storage capacity counts, even with nothing stored.
        /// </summary>
        public bool HasNectar()
        {
            return GetNectarCapacity() > 0;
        }

        public int GetResourceCapacity(BuildingStats.BuildingProductionType resource)
        {
            switch (resource)
            {
                case BuildingStats.BuildingProductionType.Gold:
                    return GetGoldCapacity();
                case BuildingStats.BuildingProductionType.Beer:
                    return GetBeerCapacity();
                case BuildingStats.BuildingProductionType.Nectar:
                    return GetNectarCapacity();
                default:
                    return 0;
            }
        }

        public int GetResourceAmount(BuildingStats.BuildingProductionType resource)
        {
            switch (resource)
            {
                case BuildingStats.BuildingProductionType.Gold:
                    return GetGold();
                case BuildingStats.BuildingProductionType.Beer:
                    return GetBeer();
                case BuildingStats.BuildingProductionType.Nectar:
                    return GetNectar();
                default:
                    return 0;
            }
        }

        public int GetHardCurrency()
        {
            return hardCurrency.Get();
        }

        /// <summary>
        /// Fixed bonuses give their amount; anything else is treated as a percentage bonus, so the
        /// argument must be one of these two types.
        /// </summary>
        public int GetCurrencyAmountFromBonus(CurrencyBonus bonus)
        {
            FixedCurrencyBonus fixedCurrency = bonus as FixedCurrencyBonus;
            if (fixedCurrency != null)
            {
                return fixedCurrency.Amount;
            }

            PercentCurrencyBonus percentageCurrency = bonus as PercentCurrencyBonus;
            return GetCurrencyPercentageBonus(BuildingStats.CastToProductionType(percentageCurrency.Currency),
                                              percentageCurrency.Value,
                                              percentageCurrency.MinAmount,
                                              percentageCurrency.MaxAmount);
        }

        /// <summary>
        /// return the amount of a currency corresponding the a percentage of the capacity
        /// </summary>
        public int GetCurrencyPercentageBonus(BuildingStats.BuildingProductionType type,float percentage, int minimumValue = 0, int maximumValue = 0)
        {
            if ((type != BuildingStats.BuildingProductionType.Gold && type != BuildingStats.BuildingProductionType.Beer && type != BuildingStats.BuildingProductionType.Nectar))
            {
                return 0;
            }

            // Capacity of the chosen currency times the percentage, truncated, then clamped: below
            // the minimum gives the minimum, and a maximum above 0 caps it. Capacity 200000 at 0.1
            // with minimum 5000 and maximum 15000 gives 15000.
            int retVal = (int)((type != BuildingStats.BuildingProductionType.Gold ? (type != BuildingStats.BuildingProductionType.Beer ? this.GetNectarCapacity() : this.GetBeerCapacity()) : this.GetGoldCapacity()) * percentage);

            return retVal >= minimumValue ? (maximumValue <= 0 || retVal <= maximumValue ? retVal : maximumValue) : minimumValue;
        }

        /// <summary>
        /// Fills containers in cache order, each returning what it could not hold; anything left
        /// after the last one is dropped. Any type other than gold or beer uses the nectar list.
        /// The achievement update passes the beer total for beer and the gold total otherwise.
        /// </summary>
        public void StoreCurrency(BuildingStats.BuildingProductionType type, int quantity)
        {
            CreateListOfBuildingCache();
            List<Building> containers = type == BuildingStats.BuildingProductionType.Gold ? goldContainerBuildingsCache : (type == BuildingStats.BuildingProductionType.Beer ? beerContainerBuildingsCache : nectarContainerBuildingsCache);

            foreach (Building building in containers)
            {
                if (quantity > 0)
                {
                    quantity = building.StoreCurrencyInContainer(quantity);
                }
            }

            achievements.UpdateCurrentResourceAchievements(type, type != BuildingStats.BuildingProductionType.Beer ? GetGold() : GetBeer());
        }

        public bool SpendCurrency(BuildingStats.BuildingProductionType type, int quantity)
        {
            return SpendCurrency(type, quantity, false);
        }

        /// <summary>
        /// A quantity of 0 succeeds without touching containers. Without force, a balance below the
        /// quantity fails; with force, containers are drained as far as they go and true is still
        /// returned.
        /// </summary>
        public bool SpendCurrency(BuildingStats.BuildingProductionType type, int quantity, bool force)
        {
            if (quantity == 0)
            {
                return true;
            }

            CreateListOfBuildingCache();
            if (!force)
            {
                if ((type == BuildingStats.BuildingProductionType.Beer && GetBeer() < quantity)
                    || (type == BuildingStats.BuildingProductionType.Gold && GetGold() < quantity)
                    || (type == BuildingStats.BuildingProductionType.Nectar && GetNectar() < quantity))
                {
                    return false;
                }
            }

            List<Building> containers = type == BuildingStats.BuildingProductionType.Gold ? goldContainerBuildingsCache : (type == BuildingStats.BuildingProductionType.Beer ? beerContainerBuildingsCache : nectarContainerBuildingsCache);

            foreach (Building building in containers)
            {
                if (quantity > 0)
                {
                    quantity = building.SpendCurrencyInContainer(quantity);
                }
            }
            achievements.UpdateCurrentResourceAchievements(type, type != BuildingStats.BuildingProductionType.Beer ? GetGold() : GetBeer());

            return true;
        }

        /// <summary>
        /// Gems are priced for the full quantity even when the stores cannot hold all of it.
        /// </summary>
        public bool BuyCurrency(BuildingStats.BuildingProductionType type, int quantity)
        {
            int gemPrice = WorldStats.GetPriceForCurrencyQuantity(type.ToCurrency(), quantity, abGroup);
            if (hardCurrency.Get() >= gemPrice)
            {
                hardCurrency.Set(hardCurrency.Get() - gemPrice);
                StoreCurrency(type, quantity);
                return true;
            }
            return false;
        }

        public void StoreHardCurrency(int amount)
        {
            hardCurrency.Set(hardCurrency.Get() + amount);
        }

        /// <summary>
        /// Spends only when the balance covers the price.
        /// </summary>
        public bool SpendHardCurrency(int price)
        {
            if (hardCurrency.Get() >= price)
            {
                hardCurrency.Set(hardCurrency.Get() - price);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Collects only when the factory produces and its currency's stores are not full; the
        /// active production artifact is applied, and StoreCurrency drops what does not fit.
        /// </summary>
        public void Collect(Building factory)
        {
            CreateListOfBuildingCache();
            if (factory != null && factory.GetProductionRatePerHour() > 0)
            {
                if ((factory.GetProductionType() == BuildingStats.BuildingProductionType.Gold && GetGold() < GetGoldCapacity()) || (factory.GetProductionType() == BuildingStats.BuildingProductionType.Beer && GetBeer() < GetBeerCapacity()) ||
                    (factory.GetProductionType() == BuildingStats.BuildingProductionType.Nectar && GetNectar() < GetNectarCapacity()))
                {
                    int amount = factory.CollectCurrentProduction(Artifacts.GetActiveProduction());
                    EventsManager.Instance.LogCollect();
                    StoreCurrency(factory.GetProductionType(), amount);
                }
            }
        }

        public int GetBuildersMaxCount()
        {
            CreateListOfBuildingCache();
            return builderBuildingsCache.Count;
        }

        /// <summary>
        /// Builder houses minus renderable buildings busy with an upgrade, build, delete or hero
        /// training that still have time left.
        /// </summary>
        public int GetBuildersAvailable()
        {
            CreateListOfBuildingCache();
            int builderOnWork = 0;
            foreach (Building building in allBuildingsCache)
            {
                builderOnWork += (building.IsUpgradingOrBuildingOrDeletingOrTrainingHero() && building.GetCurrentActionTimeLeftInSeconds() > 0) ? 1 : 0;
            }
            return builderBuildingsCache.Count - builderOnWork;
        }
        
        public void ApplyWarPenalty()
        {
            War = WarData.GetPenaltedData();
        }

        #endregion pre-calculated caches

        #region GuildQuest

        /// <summary>
        /// GameManager.IsToday decides the day boundary; a stale stamp zeroes the counter, then the
        /// stamp moves to now.
        /// </summary>
        private void PrepareGuildQuestAttacks()
        {
            if (!GameManager.IsToday(GuildQuestAttackTimestampInMiliseconds))
            {
                GuildQuestAttacksCounter = 0;
            }

            GuildQuestAttackTimestampInMiliseconds = GameManager.GetTimeNowInMiliseconds();
        }

        public bool CanAttackInGuildQuest()
        {
            return GuildQuestAttacksCounter < WorldStats.GetInstance().GetUncategorizedStats().GuildQuestMaxAttacksPerDay;
        }

        public bool AttackInGuildQuest()
        {
            if (CanAttackInGuildQuest())
            {
                GuildQuestAttacksCounter += 1;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Lowers the used count by one after paying the refill price, giving one more attack under
        /// the daily limit.
        /// </summary>
        public bool BuyGuildQuestAttackRefill()
        {
            if (WorldStats.GetInstance().GetGuildQuestAttackRefillPrice() <= hardCurrency.Get())
            {
                SpendHardCurrency(WorldStats.GetInstance().GetGuildQuestAttackRefillPrice());
                GuildQuestAttacksCounter -= 1;
                return true;
            }

            return false;
        }

        #endregion

        #region online bonus

        /// <summary>
        /// Resets the index on a new day, looks up the bonus for the index, townhall level and
        /// whether nectar storage exists, then stamps now. A bonus whose cooldown would end after
        /// today is withheld. townHall must be set.
        /// </summary>
        private void PrepareNewBonus()
        {
            if (!GameManager.IsToday(BonusTimestampInMiliseconds))
            {
                BonusCurrent = 0;
            }

            OnlineBonusStats bonus = WorldStats.GetInstance().GetOnlineBonusStats(BonusCurrent, townHall.GetLevel(), GetNectarCapacity() > 0);

            BonusTimestampInMiliseconds = GameManager.GetTimeNowInMiliseconds();
            if (bonus != null)
            {
                if (!GameManager.IsToday(BonusTimestampInMiliseconds + bonus.GetCooldownInMilis()))
                {
                    bonus = null;
                }
            }
            if (OnOnlineBonusUpdate != null)
            {
                OnOnlineBonusUpdate(bonus);
            }
        }

        /// <summary>
        /// A zero stamp with progress, or a stamp in the future, is reset to now. A stamp from an
        /// earlier day prepares a fresh bonus; otherwise listeners get the current one.
        /// </summary>
        public void UpdateOnlineBonus()
        {
            if ((BonusCurrent > 0 && BonusTimestampInMiliseconds == 0) || BonusTimestampInMiliseconds > GameManager.GetTimeNowInMiliseconds())
            {
                BonusTimestampInMiliseconds = GameManager.GetTimeNowInMiliseconds();
            }

            if (!GameManager.IsToday(BonusTimestampInMiliseconds))
            {
                PrepareNewBonus();
            }
            else
            {
                OnlineBonusStats bonus = WorldStats.GetInstance().GetOnlineBonusStats(BonusCurrent, townHall.GetLevel(), GetNectarCapacity() > 0);
                if (OnOnlineBonusUpdate != null)
                {
                    OnOnlineBonusUpdate(bonus);
                }
            }
        }

        /// <summary>
        /// Accepts only the bonus on offer. Troops are converted or removed per the choice, the
        /// index advances and the next bonus is prepared before the reward is granted; the first
        /// entry decides the reward kind. Gem rewards go through GameManager.CollectOnlineBonusGem
        /// and skip the immediate save.
        /// </summary>
        public bool CollectOnlineBonus(OnlineBonusStats bonusStats, Bonus.TroopChoice troopChoice)
        {

            if (bonusStats == null || bonusStats.Id != BonusCurrent)
            {
                return false;
            }

            if (troopChoice == Bonus.TroopChoice.Resources)
            {
                bonusStats = OnlineBonusStats.ChangeTroopsToCurrency(bonusStats, this);
            }
            else if (troopChoice == Bonus.TroopChoice.Discard)
            {
                bonusStats = OnlineBonusStats.RemoveTroopsFromBonus(bonusStats);
            }

            BonusCurrent += 1;
            PrepareNewBonus();
            bool dontSaveNow = false; 

            if (bonusStats.Bonuses[0] is PercentCurrencyBonus)
            {
                PercentCurrencyBonus currencyBonus = bonusStats.Bonuses[0] as PercentCurrencyBonus;
                int amount = GetCurrencyPercentageBonus(BuildingStats.CastToProductionType(currencyBonus.Currency), currencyBonus.Value, currencyBonus.MinAmount, currencyBonus.MaxAmount);
                StoreCurrency(BuildingStats.CastToProductionType(currencyBonus.Currency), amount);
            }
            else if (bonusStats.Bonuses[0] is FixedCurrencyBonus)
            {
                FixedCurrencyBonus currencyBonus = bonusStats.Bonuses[0] as FixedCurrencyBonus;

                if (currencyBonus.Currency == ShopStats.Currency.Gems)
                {
                    StoreHardCurrency(currencyBonus.Amount);
                    GameManager.Instance.CollectOnlineBonusGem(currencyBonus.Amount);
                    dontSaveNow = true;
                }
                else
                {
                    StoreCurrency(BuildingStats.CastToProductionType(currencyBonus.Currency), currencyBonus.Amount);
                   
                }
            }
            else if (bonusStats.Bonuses[0] is TroopBonus)
            {
                // Size-0 troops go straight to boats; others are split by tavern kind and sent to
                // boats or taverns as chosen.
                var beerTroops = new List<TroopBonusElement>();
                var nectarTroops = new List<TroopBonusElement>();
                var bonusTroops = new List<TroopBonusElement>();

                for (int i = 0; i < bonusStats.Bonuses.Length; ++i)
                {
                    TroopBonus tb = bonusStats.Bonuses[i] as TroopBonus;
                    if (tb != null)
                    {
                        TroopStats stats = WorldStats.GetInstance().GetTroopStats(tb.Troop);
                        var element = new TroopBonusElement(stats, tb.Amount);
                        if (stats.GetSize() == 0)
                        {
                            bonusTroops.Add(element);
                        }
                        else if (stats.IsNectarTavernUnit())
                        {
                            nectarTroops.Add(element);
                        }
                        else
                        {
                            beerTroops.Add(element);
                        }
                    }
                }

                PutTroopsInBoats(bonusTroops);

                if (troopChoice == Bonus.TroopChoice.Boats)
                {
                    DistributeTroopsToBoats(beerTroops, nectarTroops, true);
                }
                else if (troopChoice == Bonus.TroopChoice.Taverns)
                {
                    DistributeTroopsToTaverns(beerTroops, nectarTroops, true);
                }
            }
            else if (bonusStats.Bonuses[0] is ArtifactBonus)
            {
                Artifacts.ClaimBonus(bonusStats.Bonuses[0] as ArtifactBonus);
            }

            if (!dontSaveNow)
            {
                GameManager.Instance.SavePlayerData();
            }

            return true;
        }

        /// <summary>
        /// Skips the bonus on offer: advances the index, prepares the next one and saves.
        /// </summary>
        public bool DropOnlineBonus(OnlineBonusStats bonusStats)
        {
            if (bonusStats == null || bonusStats.Id != BonusCurrent)
            {
                return false;
            }


            BonusCurrent += 1;
            PrepareNewBonus();

            GameManager.Instance.SavePlayerData();

            return true;
        }
        #endregion online bonus

        #region Chapter Reward

        /// <summary>
        /// True when any hero bonus names a hero already owned.
        /// </summary>
        public bool IsUnlockedHeroBonusPresent(List<Bonus> bonusList)
        {
            foreach (Bonus b in bonusList)
            {
                if (b is HeroBonus)
                {
                    HeroStats.Type hType = ((HeroBonus)b).Hero;
                    if (GetHero(hType) != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True when a special artifact bonus resolves to a stored artifact that is not special.
        /// </summary>
        public bool IsOwnedSpecialArtifactBonusPresent(List<Bonus> bonusList)
        {
            foreach (Bonus b in bonusList)
            {
                if (b is ArtifactBonus)
                {
                    ArtifactBonus artifactBonus = (ArtifactBonus)b;
                    Artifact artifactInStorage = artifactBonus.GetArtifact(Artifacts);
                    if (artifactBonus.IsSpecial() && (!artifactInStorage.IsSpecial()))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Fails with no chapter or when its reward was taken. Marks it taken and unlocks the next
        /// chapter first, then grants troops by the chosen route, currencies, crafting tokens,
        /// heroes and artifacts. The ref counters are added to, not reset.
        /// </summary>
        public bool CollectChapterReward(Chapter currentChapter, Bonus.TroopChoice troopChoice, ref int gemsToCollect, ref int craftHeroItemTokensToCollect, ref int craftArtifactTokensToCollect)
        {
            if (currentChapter == null || Diary.IsChapterRewardTaken())
            {
                return false;
            }

            Diary.SetChapterRewardTaken();
            Diary.UnlockNextChapter(GameManager.GetTimeNowInMiliseconds());

            List<Bonus> bonuses = currentChapter.GetCorrectBonusList(this);

            if (troopChoice == Bonus.TroopChoice.Resources)
            {
                bonuses = Bonus.ChangeTroopsToCurrency(bonuses, this);
            }
            else if (troopChoice == Bonus.TroopChoice.Discard)
            {
                bonuses = Bonus.RemoveTroopsFromBonus(bonuses);
            }

            var beerTroops = new List<TroopBonusElement>();
            var nectarTroops = new List<TroopBonusElement>();
            var bonusTroops = new List<TroopBonusElement>();

            for (int i = 0; i < bonuses.Count; ++i)
            {
                TroopBonus tb = bonuses[i] as TroopBonus;
                if (tb != null)
                {
                    TroopStats stats = WorldStats.GetInstance().GetTroopStats(tb.Troop);
                    var element = new TroopBonusElement(stats, tb.Amount);
                    if (stats.GetSize() == 0)
                    {
                        bonusTroops.Add(element);
                    }
                    else if (stats.IsNectarTavernUnit())
                    {
                        nectarTroops.Add(element);
                    }
                    else
                    {
                        beerTroops.Add(element);
                    }
                }
            }

            PutTroopsInBoats(bonusTroops);

            if (troopChoice == Bonus.TroopChoice.Boats)
            {
                DistributeTroopsToBoats(beerTroops, nectarTroops, true);
            }
            else if (troopChoice == Bonus.TroopChoice.Taverns)
            {
                DistributeTroopsToTaverns(beerTroops, nectarTroops, true);
            }

            foreach (Bonus b in bonuses)
            {
                if (b is CurrencyBonus)
                {
                    CurrencyBonus currencyBonus = b as CurrencyBonus;
                    int amount = GetCurrencyAmountFromBonus(currencyBonus);

                    if (currencyBonus.Currency == ShopStats.Currency.Gems)
                    {
                        StoreHardCurrency(amount);
                        gemsToCollect += amount;
                    }
                    else
                    {
                        StoreCurrency(BuildingStats.CastToProductionType(currencyBonus.Currency), amount);
                    }
                }
                else if (b is FreeHeroItemCraftBonus)
                {
                    FreeHeroItemCraftBonus craftBonus = b as FreeHeroItemCraftBonus;
                    this.masterCraftingTokens.Add(craftBonus.Amount);
                    craftHeroItemTokensToCollect += craftBonus.Amount;
                }
                else if (b is FreeArtifactCraftBonus)
                {
                    FreeArtifactCraftBonus artifactCraftBonus = b as FreeArtifactCraftBonus;
                    this.masterArtifactCraftingTokens.Add(artifactCraftBonus.Amount);
                    craftArtifactTokensToCollect += artifactCraftBonus.Amount;
                }
                else if (b is HeroBonus)
                {
                    UnlockHeroSuccessfull(((HeroStats.Type)((HeroBonus)b).Hero));
                }
                else if (b is ArtifactBonus)
                {
                    this.Artifacts.ClaimBonus(b as ArtifactBonus);
                }
            }

            return true;
        }
        #endregion Chapter Reward

        #region Attack

        /// <summary>
        /// Collects factory output and throws it away, then spends all gold, beer and nectar.
        /// </summary>
        public void SetResourcesToZero()
        {
            CreateListOfBuildingCache();

            foreach (Building building in lootableBuildingsCache)
            {
                if (building.IsFactory())
                {
                    building.CollectCurrentProduction(null);
                }
            }

            this.SpendCurrency(BuildingStats.BuildingProductionType.Beer, this.GetBeer());
            this.SpendCurrency(BuildingStats.BuildingProductionType.Gold, this.GetGold());
            this.SpendCurrency(BuildingStats.BuildingProductionType.Nectar, this.GetNectar());
        }

        /// <summary>
        /// True when any targetable building has HP above 0.
        /// </summary>
        public bool IsOneBuildingStillAlive()
        {
            CreateListOfBuildingCache();

            foreach (Building building in targetableBuildingsCache)
            {
                if (building.GetHP() > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Weights by max HP rather than current HP: buildings of 100, 200 and 700 max HP with the
        /// 700 one dead give 300 / 1000 = 0.3. With no targetables the ratio is 1.
        /// </summary>
        public float GetOverallHPLeftRatio()
        {
            CreateListOfBuildingCache();

            int sum = 0;
            int totalSum = 0;

            foreach (Building building in targetableBuildingsCache)
            {
                totalSum += building.GetMaxHP();

                if (building.IsAlive())
                {
                    sum += building.GetMaxHP();
                }
            }

            return totalSum > 0 ? sum / (float)totalSum : 1;
        }

        /// <summary>
        /// Reads targetableBuildingsCache without rebuilding it.
        /// </summary>
        public bool IsInTargetable(Building building)
        {
            foreach (Building tb in targetableBuildingsCache)
            {
                if (tb == building)
                {
                    return true;
                }
            }
            return false;
        }

        public void RepairAllBuildings()
        {
            for (int i = 0; i < WorldStats.MAP_WIDTH; ++i)
            {
                for (int j = 0; j < WorldStats.MAP_HEIGHT; ++j)
                {
                    if (map[i, j] != null)
                    {
                        map[i, j].RepairDamages(1.0f);
                    }
                }
            }
        }

        /// <summary>
        /// Each lootable building computes its loot for the battle with a ratio from the townhall
        /// level gap and the active production artifact, and the delegate is added to its loot
        /// event.
        /// </summary>
        public void PrepareDefenderForBattle(long battleStartTimeInMillisecond, int attackerTownhallLevel, OnLootStolenHandler onBuildingDamagedDelegate)
        {
            CreateListOfBuildingCache();

            float lootRatio = WorldStats.GetLootRatioFromTownhallLevelDiff(GetTownhallLevel(), attackerTownhallLevel);
            foreach (Building building in lootableBuildingsCache)
            {
                building.ComputeLootableForBattle(battleStartTimeInMillisecond, lootRatio, Artifacts.GetActiveProduction());

                building.LootStolenEvent += onBuildingDamagedDelegate;
            }
        }

        /// <summary>
        /// Removes the mission's beer and gold with force, then prepares lootable buildings for the
        /// mission.
        /// </summary>
        public void PrepareDefenderForMission(Missions.LevelInfo levelInfo, OnLootStolenHandler onBuildingDamagedDelegate)
        {
            if (levelInfo != null)
            {
                SpendCurrency(BuildingStats.BuildingProductionType.Beer, levelInfo.beerAmount, true);
                SpendCurrency(BuildingStats.BuildingProductionType.Gold, levelInfo.goldAmount, true);
            }

            CreateListOfBuildingCache();

            foreach (Building building in lootableBuildingsCache)
            {
                building.ComputeLootableForMission();

                building.LootStolenEvent += onBuildingDamagedDelegate;
            }
        }

        /// <summary>
        /// Resets container troop counts and puts each hero's battle grid cell at (-1, -1).
        /// </summary>
        public void CleanTroopCountPerTypeAndHeroes()
        {            
            CreateListOfBuildingCache();

            foreach(Building building in troopContainerBuildingsCache)
            {
                building.CleanTroopCount();
            }

            foreach(Hero hero in heroes)
            {
                hero.m_battleContextGridCell.X = -1;
                hero.m_battleContextGridCell.Y = -1;
            }
        }

        public int GetLootedGold()
        {
            CreateListOfBuildingCache();

            int qty = 0;
            foreach (Building building in lootableBuildingsCache)
            {
                if (building.GetProductionType() == BuildingStats.BuildingProductionType.Gold)
                {
                    qty += (building.GetTotalLooted());
                }
            }
            return qty;
        }

        public int GetLootableGold()
        {
            CreateListOfBuildingCache();

            int qty = 0;
            foreach (Building building in lootableBuildingsCache)
            {
                if (building.GetProductionType() == BuildingStats.BuildingProductionType.Gold)
                {
                    qty += (building.GetTotalLootable());
                }
            }
            return qty;
        }

        public int GetLootedBeer()
        {
            CreateListOfBuildingCache();

            int qty = 0;
            foreach (Building building in lootableBuildingsCache)
            {
                if (building.GetProductionType() == BuildingStats.BuildingProductionType.Beer)
                {
                    qty += (building.GetTotalLooted());
                }
            }
            return qty;
        }

        public int GetLootableBeer()
        {
            CreateListOfBuildingCache();

            int qty = 0;
            foreach (Building building in lootableBuildingsCache)
            {
                if (building.GetProductionType() == BuildingStats.BuildingProductionType.Beer)
                {
                    qty += (building.GetTotalLootable());
                }
            }
            return qty;
        }

        public int GetLootedNectar()
        {
            CreateListOfBuildingCache();

            int qty = 0;
            foreach (Building building in lootableBuildingsCache)
            {
                if (building.GetProductionType() == BuildingStats.BuildingProductionType.Nectar)
                {
                    qty += (building.GetTotalLooted());
                }
            }
            return qty;
        }

        public int GetLootableNectar()
        {
            CreateListOfBuildingCache();

            int qty = 0;
            foreach (Building building in lootableBuildingsCache)
            {
                if (building.GetProductionType() == BuildingStats.BuildingProductionType.Nectar)
                {
                    qty += (building.GetTotalLootable());
                }
            }
            return qty;
        }

        /// <summary>
        /// Up to four nectar factory levels in scan order; unused slots stay 0.
        /// </summary>
        public int[] GetAllNectarFactoryLevel()
        {
            int maxLvlIndice = 4;
            CreateListOfBuildingCache();

            int[] levels = new int[maxLvlIndice];
            int counter = 0;
            foreach (Building building in lootableBuildingsCache)
            {
                if (building.GetType() == BuildingStats.TYPE_NECTAR_FACTORY && counter < maxLvlIndice)
                {
                    levels[counter] = building.GetLevel();
                    counter++;
                }
            }

            return levels;
        }

        #endregion Attack

        #region protection

        public bool IsProtected()
        {
            return (protectionExpirationInMilliseconds - GameManager.GetTimeNowInMiliseconds() > 0);
        }

        public long GetProtectionExpirationInMilliseconds()
        {
            return protectionExpirationInMilliseconds;
        }

        /// <summary>
        /// Charges the shop price in gems and adds the item ID in days as milliseconds (an ID of 2
        /// adds 172,800,000 ms), counted from now when protection has lapsed, or from its current
        /// end otherwise.
        /// </summary>
        public bool BuyProtection(ShopStats stat)
        {
            if (hardCurrency.Get() >= stat.GetPrice(null))
            {
                hardCurrency.Set(hardCurrency.Get() - (int)stat.GetPrice(null));
                long diff = protectionExpirationInMilliseconds - GameManager.GetTimeNowInMiliseconds();
                if (diff < 0)
                {
                    protectionExpirationInMilliseconds = GameManager.GetTimeNowInMiliseconds() + stat.GetItemID() * 24 * 60 * 60 * 1000;
                }
                else
                {
                    protectionExpirationInMilliseconds += stat.GetItemID() * 24 * 60 * 60 * 1000;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same extension rule, with a duration already in milliseconds.
        /// </summary>
        public void AddProtection(long duration)
        {
            long diff = protectionExpirationInMilliseconds - GameManager.GetTimeNowInMiliseconds();
            if (diff < 0)
            {
                protectionExpirationInMilliseconds = GameManager.GetTimeNowInMiliseconds() + duration;
            }
            else
            {
                protectionExpirationInMilliseconds += duration;
            }
        }

        public void RemoveProtection()
        {
            protectionExpirationInMilliseconds = GameManager.GetTimeNowInMiliseconds();
        }

        #endregion protection
        #region changelog

        /// <summary>
        /// Cooldown end in minutes: now in minutes plus hours times 60.
        /// </summary>
        public void SetNewsCooldown(int hours)
        {
            NewsTimestampInMinutes = (int)(GameManager.GetTimeNowInMiliseconds() / 1000 / 60 + hours * 60);
        }

        public bool IsChangelogOnCooldown()
        {
            return GameManager.GetTimeNowInMiliseconds() / 1000 / 60 - NewsTimestampInMinutes < 0;
        }

        /// <summary>
        /// Records the ID once and always logs the view to the server.
        /// </summary>
        public void AcknowledgeNews(int id)
        {
            if (!NewsSeen.Contains(id))
            {
                NewsSeen.Add(id);
            }

            GameManager.Instance.GetNetworkManager().SendChangelogLogRequest(this, id);
        }
        
		/// <summary>
		/// resets the news cooldown, and parts of the news player data if the version is a new one
		/// </summary>
		/// <param name="currentVersion">the latest version (except patch)</param>
		public void UpdateNewsVersion(string currentVersion)
		{
			// Only a new version string resets the seen list and moves the cooldown end to now.
			if (currentVersion != NewsVersion)
			{
				NewsSeen = new List<int>();
				NewsTimestampInMinutes = (int)(GameManager.GetTimeNowInMiliseconds() / 1000 / 60);
				NewsVersion = currentVersion;
			}
		}

		#endregion
		
        /// <summary>
        /// Adds the pack size to super crafting tokens after paying its gem price.
        /// </summary>
        public bool BuyContentPack(EventData packEvent)
        {
            int price = packEvent.GetPackPrice(this);

            if (SpendHardCurrency(price))
            {
                SuperCraftingTokens += packEvent.packSize;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Basic items cost nectar by hero level and are logged. Master items use a super token,
        /// then a master token, then gems priced with the discount event and featured-set flag. The
        /// braces around the discount lookup form a plain block, so it always runs.
        /// </summary>
        public bool CraftItem(Hero creator, Craft.CraftingType craftingType)
        {
            EventData discEvt = null;
            bool isFeaturedSet = WorldStats.GetInstance().IsItemSetFeatured(WorldStats.GetInstance().ChosenSetOfferId);
            {
                discEvt = GameManager.Instance.CachedDiscountEventData;
            }


            ItemPriceBasedOnHeroLevelStats priceModifier = WorldStats.GetInstance().GetItemPriceStatsByHeroLevel(creator.GetLevel());
            int priceInCraftingCurrency = craftingType == Craft.CraftingType.BasicHeroItem ? priceModifier.GetPriceInNectar() : priceModifier.GetPriceInGems(discEvt, isFeaturedSet);

            if (craftingType == Craft.CraftingType.BasicHeroItem)
            {
                if (SpendCurrency(BuildingStats.BuildingProductionType.Nectar, priceInCraftingCurrency))
                {
                    GameManager.Instance.GetNetworkManager().SendNectarLogRequest(NectarLogRequest.RequestForCrafting(this, priceInCraftingCurrency));
                    Item newItem = new Item(craftingType);
                    creator.InsertItemInInventory(newItem);
                    return true;
                }
            }
            else if (craftingType == Craft.CraftingType.MasterHeroItem)
            {
                if (SuperCraftingTokens > 0)
                {
                    SuperCraftingTokens -= 1;
                    Item newItem = new Item(craftingType);
                    creator.InsertItemInInventory(newItem);
                    return true;
                }
                else if (MasterCraftingTokens > 0)
                {
                    MasterCraftingTokens -= 1;
                    Item newItem = new Item(craftingType);
                    creator.InsertItemInInventory(newItem);
                    return true;
                }
                else if (SpendHardCurrency(priceInCraftingCurrency))
                {
                    Item newItem = new Item(craftingType);
                    creator.InsertItemInInventory(newItem);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Basic artifacts cost nectar and are created with type -1; master artifacts use a master
        /// token, then gems, and keep the requested type.
        /// </summary>
        public bool CraftArtifact(Craft.CraftingType craftingType, int artifactType = -1)
        {
            EventData discEvt = null;
            {
                discEvt = GameManager.Instance.CachedDiscountEventData;
            }
            int priceInCraftingCurrency = craftingType == Craft.CraftingType.BasicArtifact ? WorldStats.GetInstance().GetArtifactPriceStats(Artifact.CurrentVersion).GetPriceInNectar() : WorldStats.GetInstance().GetArtifactPriceStats(Artifact.CurrentVersion).GetPriceInGems(discEvt);

            if (craftingType == Craft.CraftingType.BasicArtifact)
            {
                if (SpendCurrency(BuildingStats.BuildingProductionType.Nectar, priceInCraftingCurrency))
                {
                    GameManager.Instance.GetNetworkManager().SendNectarLogRequest(NectarLogRequest.RequestForCrafting(this, priceInCraftingCurrency));
                    Artifacts.Add(new Artifact(craftingType, -1));
                    return true;
                }
            }
            else if (craftingType == Craft.CraftingType.MasterArtifact)
            {
                if (MasterArtifactCraftingTokens > 0)
                {
                    MasterArtifactCraftingTokens -= 1;
                    Artifacts.Add(new Artifact(craftingType, artifactType));
                    return true;
                }
                else if (SpendHardCurrency(priceInCraftingCurrency))
                {
                    Artifacts.Add(new Artifact(craftingType, artifactType));
                    return true;
                }
            }

            return false;
        }


        #region level
        public int GetCrowns()
        {
            return crowns.Get();
        }

        /// <summary>
        /// Crowns times the guild share for honor level minus 1, truncated.
        /// </summary>
        public int GetGuildCrowns()
        {
            return (int)(crowns.Get() * WorldStats.GetInstance().GetPercentageOfCrownsInUseForGuilds(GetHonorLevel() - 1));
        }

        /// <summary>
        /// Negative requests are ignored and the count never drops below 0.
        /// </summary>
        public void RemoveCrowns(int numberToRemove)
        {
            if (numberToRemove < 0) return;

            crowns.Set(numberToRemove <= crowns.Get() ? crowns.Get() - numberToRemove : 0);
        }

        public void AddCrowns(int numberToAdd)
        {
            if (numberToAdd < 0) return;

            crowns.Set(crowns.Get() + numberToAdd);
        }

        public void AddExperienceForDestroyingTownhall(Building building)
        {
            if (building.IsTownhall())
            {
                int exp = WorldStats.GetInstance().GetExpForDestroying(building.GetLevel());
                if (exp > 0)
                {
                    AddExperience(exp);
                    if (ExperienceGainedEvent != null)
                        ExperienceGainedEvent(building, exp);
                }
            }
        }

        /// <summary>
        /// XP is cumulative. Level rises while XP reaches the current level's threshold, so one
        /// gain can pass several: thresholds 100 and 250, with a higher level-3 threshold, and 90
        /// XP plus 200 gives 290 and moves level 1 to 3. A level-up fires the event, refreshes
        /// achievements, and at level 10 with ad_id set calls EventsManager.TrackPixelEvent.
        /// </summary>
        public bool AddExperience(int exp)
        {
            bool leveledup = false;
            xp.Set(xp.Get() + exp);
            while (xp.Get() >= GetExpForLevel(level.Get()))
            {
                level.Set(level.Get() + 1);
                leveledup = true;
            }
            if (leveledup)
            {
                this.leveledUp = true;
                if (LevelUpEvent != null)
                    LevelUpEvent(level.Get());

                this.RefreshAchievementsWithTownHallLevel(GetTownhallLevel());

                if (level.Get() == 10 && ad_id != null)
                {
                    EventsManager.Instance.TrackPixelEvent(2);
                }
            }

            return leveledup;
        }

        public int GetExp()
        {
            return xp.Get();
        }

        /// <summary>
        /// XP earned inside the current level: with the level-2 threshold at 250 and 290 XP at
        /// level 3, this gives 40.
        /// </summary>
        public int GetSubstractedExp()
        {
            int previousLevelExpTotal = 0;
            if (GetLevel() > 1)
            {
                previousLevelExpTotal = GetExpForLevel(GetLevel() - 1);
            }

            return GetExp() - previousLevelExpTotal;
        }

        public int GetLevel()
        {
            return level.Get();
        }

        public int GetExpForLevel(int level)
        {
            return WorldStats.GetInstance().GetExpNeededForLevel(level);
        }

        /// <summary>
        /// XP span of the current level: this level's threshold minus the previous one's, or the
        /// full threshold at level 1.
        /// </summary>
        public int GetSubstractedExpForNextLevel()
        {
            int previousLevelExpTotal = 0;
            if (GetLevel() > 1)
            {
                previousLevelExpTotal = GetExpForLevel(GetLevel() - 1);
            }

            return GetExpForLevel(GetLevel()) - previousLevelExpTotal;
        }

        /// <summary>
        /// Honor version of AddExperience, without an event.
        /// </summary>
        public bool AddHonorExperience(int exp)
        {
            bool leveledup = false;

            honorXp.Set(honorXp.Get() + exp);
            while (honorXp.Get() >= GetHonorExpForLevel(honorLevel.Get()))
            {
                honorLevel.Set(honorLevel.Get() + 1);
                leveledup = true;
            }

            return leveledup;
        }

        /// <summary>
        /// Drops honor levels while XP sits below the previous level's threshold.
        /// </summary>
        public void SubstractHonorExp(int exp)
        {
            honorXp.Set(honorXp.Get() - exp);
            while (honorXp.Get() < GetHonorExpForLevel(honorLevel.Get() - 1))
            {
                honorLevel.Set(honorLevel.Get() - 1);
            }
        }

        public int GetHonorExp()
        {
            return honorXp.Get();
        }

        public int GetHonorLevel()
        {
            return honorLevel.Get();
        }

        public int GetHonorExpForLevel(int level)
        {
            return WorldStats.GetInstance().GetHonorExpNeededForLevel(level);
        }

        public int GetSubstractedHonorExpForNextLevel()
        {
            int previousLevelExpTotal = 0;
            if (GetHonorLevel() > 1)
            {
                previousLevelExpTotal = GetHonorExpForLevel(GetHonorLevel() - 1);
            }

            return GetHonorExpForLevel(GetHonorLevel()) - previousLevelExpTotal;
        }

        /// <summary>
        /// Guild troop capacity from the honor bonus table for honor level minus 1.
        /// </summary>
        public int GetDefenseCapacity()
        {
            return (int)WorldStats.GetInstance().GetHonorBonusValue(GetHonorLevel() - 1, 2);
        }
        #endregion level

        #region replay
        private List<Replay> replays;

        /// <summary>
        /// Newest replay first; the list is cut to 20.
        /// </summary>
        public void InsertReplay(Replay replay)
        {
            if (replays == null)
                replays = new List<Replay>();

            replays.Insert(0, replay);

            while (replays.Count > 20)
            {
                replays.RemoveAt(20);
            }
        }

        public List<Replay> GetReplays()
        {
            return replays;
        }

        public bool HasUnseenReplays()
        {
            if (replays != null)
            {
                for (int i = 0; i < replays.Count; ++i)
                {
                    if (replays[i].seen == false)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Marks unseen replays and tells the server for each one. Always returns false.
        /// </summary>
        public bool SetAllReplaysAsSeen()
        {
            if (replays != null)
            {
                for (int i = 0; i < replays.Count; ++i)
                {
                    if (replays[i].seen == false)
                    {
                        replays[i].seen = true;
                        GameManager.Instance.GetNetworkManager().MarkReplayAsSeen(replays[i].battleId);
                    }
                }
            }

            return false;
        }
        #endregion replay
        #region upgrade
        /// <summary>
        /// Lookups create a default TroopUpgrade for unknown types, so the dictionary grows with
        /// every type asked for, and all entries are saved.
        /// </summary>
        private Dictionary<int, TroopUpgrade> upgrades = new Dictionary<int, TroopUpgrade>();

        public TroopUpgrade GetTroopUpgrade(int troopType)
        {
            if (upgrades.ContainsKey(troopType))
            {
                return upgrades[troopType];
            }

            TroopUpgrade up = new TroopUpgrade(troopType);
            upgrades[troopType] = up;
            return up;
        }

        /// <summary>
        /// Subscribed in InsertBuilding; applies the finished upgrade and updates tech tree
        /// achievements.
        /// </summary>
        public void OnTroopUpgraded(UpgradeStats upgradedStat)
        {
            TroopUpgrade upToUpgrade = this.GetTroopUpgrade(upgradedStat.GetTroopType());
            upToUpgrade.Upgrade(upgradedStat);
            this.UpdateTechTreeAchievements();
        }

        #endregion upgrade

        #region league

        /// <summary>
        /// TryParse leaves 0 on bad input.
        /// </summary>
        public void UpdateLeagueType(string type)
        {
            serverLeagueType = 0;
            int.TryParse(type, out this.serverLeagueType);
        }

        public bool HasNewLeagueType()
        {
            return clientLeagueType != serverLeagueType;
        }

        public void AcknowledgeNewLeagueType()
        {
            if (this.clientLeagueType != this.serverLeagueType)
            {
                this.clientLeagueType = this.serverLeagueType;
            }
        }

        /// <summary>
        /// Takes "type_rank", so "3_12" gives type 3 and rank 12, but only while rewardLeagueType
        /// is 0 and the text is not "0"; after AcknowledgeReward sets -1, no new reward is read
        /// into this object.
        /// </summary>
        public void SetLeagueReward(string reward)
        {
            if (rewardLeagueType == 0 && reward != "0")
            {
                string[] splashedReward = reward.Split('_');

                this.rewardLeagueType = int.Parse(splashedReward[0]);
                this.rewardLeagueRank = int.Parse(splashedReward[1]);
            }
        }

        public bool HasLeagueReward()
        {
            return this.rewardLeagueType > 0;
        }

        /// <summary>
        /// Seen when the current season is not ahead of the last one played.
        /// </summary>
        public bool HasSeenSeasonSummary()
        {
            return WorldStats.GetInstance().GetCurrentSeasonID() - this.lastParticipatedSeasonID < 1;
        }

        /// <summary>
        /// Requires a guild and a last played season exactly one behind the current one.
        /// </summary>
        public bool IsEligableToSeeSeasonSummary()
        {
            if(gid <= 0)
            {
                return false;
            }

            return WorldStats.GetInstance().GetCurrentSeasonID() - this.lastParticipatedSeasonID == 1;
        }

        /// <summary>
        /// Pays the league reward in beer and sets the type to -1.
        /// </summary>
        public void AcknowledgeReward()
        {
            this.StoreCurrency(BuildingStats.BuildingProductionType.Beer, WorldStats.GetInstance().GetLeagueReward(this.rewardLeagueType, this.rewardLeagueRank));
            this.rewardLeagueType = -1;
        }
        #endregion league
        #region gift

        /// <summary>
        /// Replaces gifts from server text, skipping ignored IDs. Troop donations go into the guild
        /// house unit by unit; a gift is accepted once any of its units is stored.
        /// </summary>
        private void ReadGiftsList(string gifts)
        {
            this.gifts = Gift.DeserializeGifts(gifts, this.giftsToIgnore);
            for (int i = 0; i < this.gifts.Count; ++i)
            {
                if (this.gifts[i].type != Gift.GiftType.TroopsDonation)
                {
                    continue;
                }

                foreach (var troop in this.gifts[i].troops)
                {
                    for (int j = 0; j < troop.Value; ++j)
                    {
                        if (this.StoreGuildTroop(new Troop(troop.Key)) != null)
                        {
                            this.gifts[i].accepted = true;
                        }
                    }
                }
            }
        }

        public void AcknowledgeReward(int id)
        {
            if (!this.rewardsToAcknowledge.Contains(id))
            {
                this.rewardsToAcknowledge.Add(id);
            }
        }

        public void AcceptGiftFromMessageBox(Gift gift)
        {
            gift.accepted = true;
            this.gifts.Add(gift);
        }

        public void AddGiftToIgnored(int giftId)
        {
            if (!this.giftsToIgnore.Contains(giftId))
                this.giftsToIgnore.Add(giftId);
        }

        /// <summary>
        /// Applies queued acknowledgements, adds every accepted gift to the ignore list and empties
        /// the queue. With no gifts it returns false before touching the queue.
        /// </summary>
        public bool HaveGiftsToUpdate()
        {
            if (this.gifts == null || this.gifts.Count == 0)
            {
                return false;
            }

            bool haveUpdated = false;

            foreach (int id in this.rewardsToAcknowledge)
            {
                foreach (Gift gift in this.gifts)
                {
                    if (gift.giftId == id)
                    {
                        gift.accepted = true;
                        haveUpdated = true;
                    }
                }
            }

            foreach (Gift gift in this.gifts)
            {
                if (gift.accepted)
                {
                    haveUpdated = true;
                    AddGiftToIgnored(gift.giftId);
                }
            }
            this.rewardsToAcknowledge.Clear();
            return haveUpdated;
        }

        /// <summary>
        /// Moves accepted gifts to giftsAccepted; i-- keeps the index on the element that slides
        /// into the removed slot.
        /// </summary>
        public void ClearGifts()
        {
            for (int i = 0; i < this.gifts.Count; ++i)
            {
                if (this.gifts[i].accepted)
                {
                    this.giftsAccepted.Add(this.gifts[i]);
                    this.gifts.RemoveAt(i--);
                }
            }   
        }
        #endregion gift
        #region achievements

        #region update
        public void UpdateSpecificAchievement(int ID, int val, bool updateQuest = true)
        {
            this.achievements.UpdateSpecificAchievement(ID, val, updateQuest);
        }

        public int GetAchievementsNumberToCollect()
        {
            return this.achievements.GetAchievementsNumberToCollect(GetPlayerAchievementType());
        }

        public void RefreshAchievementsWithTownHallLevel(int playerTHLevel)
        {
            this.achievements.Update(playerTHLevel);
        }
        #endregion update
        public List<List<int>> GetAllAchievementsProgression()
        {
            return this.achievements.GetAllAchievementsProgression();
        }

        public List<short> GetNewUnlockedAchievements()
        {
            return this.achievements.GetNewUnlockedAchievements();
        }

        public int GetNumberOfNewAchievements()
        {
            return this.achievements.GetNumberOfNewAchievements();
        }

        public int GetNumberOfCollectedAchievements()
        {
            return this.achievements.GetNumberOfCollectedAchievements();
        }

        /// <summary>
        /// result[0] is added to gems and result[1] goes to the reward event.
        /// </summary>
        public int[] CollectReward(int ID)
        {
            int[] result = this.achievements.CollectReward(ID);
            this.StoreHardCurrency(result[0]);
            if (this.AchievementRewardEvent != null)
            {
                AchievementRewardEvent(result[1]);
            }
            return result;
        }

        #region occasional update

        /// <summary>
        /// Passes whole-tree completion, completion for two troop types and the total of completed
        /// upgrades.
        /// </summary>
        public void UpdateTechTreeAchievements()
        {
            this.achievements.UpdateTechTreeAchievements(IsTechTreeComplete(), (GetTroopUpgrade(TroopStats.TROOP_TYPE_PIG_TANK).IsUpgradeTreeCompleted()),
                                                         (GetTroopUpgrade(TroopStats.TROOP_TYPE_ARCHER).IsUpgradeTreeCompleted()), GetAmountOfCompletedUpgrades());
        }

        /// <summary>
        /// check if player model has done every upgrade on every troops
        /// </summary>
        /// <returns>true if all troops are upgraded</returns>
        private bool IsTechTreeComplete()
        {
            // Gathers both unlock-order lists and the upgradeable-only troops.
            var troopStats = new List<TroopStats>(WorldStats.GetInstance().GetTroopStatsPerUnlockOrder(false));
            troopStats.AddRange(WorldStats.GetInstance().GetTroopStatsPerUnlockOrder(true));

            troopStats.AddRange(WorldStats.GetInstance().GetUpgradeableOnlyTroopStats());

            for (int i = 0; i < troopStats.Count; ++i)
            {
                if (this.GetTroopUpgrade(troopStats[i].GetType()).IsUpgradeTreeCompleted() == false)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Types 0 to 40, each created on lookup if missing.
        /// </summary>
        private int GetAmountOfCompletedUpgrades()
        {
            int amount = 0;
            for (int i = 0; i < 41; ++i)
            {
                amount += this.GetTroopUpgrade(i).HowManyUpgradesTreeHave();
            }
            return amount;
        }

        /// <summary>
        /// The cache lists are read as arguments before CountBuildedBuildingsFromCache rebuilds
        /// anything, and a null list counts as 0.
        /// </summary>
        public void UpdateBuildingAchievements()
        {
            this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_HAVE_X_TAVERNS, this.CountBuildedBuildingsFromCache(this.trainingBuildingsCache));

            this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_BUILD_X_BOATS, this.CountBuildedBuildingsFromCache(this.troopContainerBuildingsCache));
            this.achievements.UpdateBuildingRelatedAchievements(this);
        }

        public void UpdateGuildAchievement()
        {
            this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_GET_IN_GUILD_OR_CREATE_GUILD, gid);
        }

        public void UpdateCrownsAchievement()
        {
            this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_GET_CROWNS, this.crowns.Get());
        }

        /// <summary>
        /// Highest beer tavern level, read from the cache as it is; nothing is updated at level 0.
        /// </summary>
        public void UpdateUnlockUnitAchievement()
        {
            int maxTrainingBuildingLevel = 0;
            for (int i = 0; i < this.trainingBuildingsCache.Count; ++i)
            {
                if (!this.trainingBuildingsCache[i].IsNectarTavern())
                {
                    maxTrainingBuildingLevel = Math.Max(maxTrainingBuildingLevel, this.trainingBuildingsCache[i].GetLevel());
                }
            }

            if (maxTrainingBuildingLevel > 0)
                this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_TAVERN_LVL, maxTrainingBuildingLevel);
        }

        /// <summary>
        /// Replaces warScore, which also gives the WarScore setter an object to copy into.
        /// </summary>
        public void UpdateGuildWarAchievements(int points)
        {
            this.warScore = new IntProtected(points);
            achievements.UpdateGuildWarAchievements(points);
        }

        public void UpdateHeroAchievements()
        {
            this.achievements.UpdateHeroAchievements(this);
        }

        #region quests
        public void UpdateAttackerAchievementsAndQuests(BattleContext battle)
        {
            this.achievements.UpdateAttackerBattleAchievements(battle);

            Chapter current = Diary.GetCurrentChapter();
            if (current != null)
            {
                current.UpdateProgressForAttacker(Diary, battle);
            }
        }

        public void UpdateRecruitAchievementsAndQuests(Troop troop)
        {
            this.achievements.UpdateTroopRecruitAchievement(troop.GetType());
        }

        public void UpdateDefenderAchievements(BattleContext battle)
        {
            this.achievements.UpdateDefenderBattleAchievements(battle);
        }

        public void UpdateRevengeAchievement()
        {
            this.achievements.UpdateRevengeAchievement();
        }

        public void UpdateCurrencyAchievements()
        {
            this.achievements.UpdateCurrentResourceAchievements(BuildingStats.BuildingProductionType.Beer, GetBeer());
            this.achievements.UpdateCurrentResourceAchievements(BuildingStats.BuildingProductionType.Gold, GetGold());
        }

        #endregion quests
        #endregion occasional update

        #endregion achievements

        /// <summary>
        /// Counts entries whose state is not Building, that is, finished buildings; a null list
        /// gives 0.
        /// </summary>
        public int CountBuildedBuildingsFromCache(List<Building> cache)
        {
            CreateListOfBuildingCache();

            int nb = 0;

            if (cache != null)
            {
                for (int i = 0; i < cache.Count; ++i)
                {
                    if (cache[i].GetState() != Building.BuildingState.Building)
                    {
                        nb++;
                    }
                }
            }

            return nb;
        }

        /// <summary>
        /// Rotates the grid by 180 degrees. The far corner of each building becomes its new anchor:
        /// a 2-wide building anchored at X = 0 moves to MAP_WIDTH - 2. Every cell must hold a
        /// Building; only renderable ones move, and the rest become coordinate-only.
        /// </summary>
        public void PivotMap()
        {
            Building[,] pivotedMap = new Building[WorldStats.MAP_WIDTH, WorldStats.MAP_HEIGHT];

            for (int i = 0; i < WorldStats.MAP_WIDTH; i++)
            {
                for (int j = 0; j < WorldStats.MAP_HEIGHT; j++)
                {
                    pivotedMap[i, j] = new Building(i, j);
                }
            }

            for (int i = 0; i < WorldStats.MAP_WIDTH; i++)
            {
                for (int j = 0; j < WorldStats.MAP_HEIGHT; j++)
                {
                    int oldMapI = WorldStats.MAP_WIDTH - i - 1;
                    int oldMapJ = WorldStats.MAP_HEIGHT - j - 1;
                    int pivotI = i - (map[oldMapI, oldMapJ].GetWidth() - 1);
                    int pivotJ = j - (map[oldMapI, oldMapJ].GetHeight() - 1);
                    if (map[oldMapI, oldMapJ].IsRenderable())
                    {
                        pivotedMap[pivotI, pivotJ] = map[oldMapI, oldMapJ];
                        pivotedMap[pivotI, pivotJ].SetMapPosition(new Point(pivotI, pivotJ));
                    }
                }
            }
            map = pivotedMap;
            ClearGridCache();
            ClearBuildingsCache();
        }

        public bool IsGuilded()
        {
            return gid > 0;
        }

        #region bonus claiming

        /// <summary>
        /// Judged by the first bonus: currency must fit the free capacity (gems always fit), troops
        /// all need free boat space, artifacts need storage that is not full, and other kinds pass.
        /// A troop-led array must hold only troop bonuses, since each entry is cast.
        /// </summary>
        public bool IsAbleToClaimWholeBonus(Bonus[] bonuses)
        {
            if (bonuses[0] is CurrencyBonus)
            {
                CurrencyBonus currencyBonus = bonuses[0] as CurrencyBonus;
                int amount = GetCurrencyAmountFromBonus(currencyBonus);
                switch (currencyBonus.Currency)
                {
                    case ShopStats.Currency.Beer:
                        return GetBeerCapacity() - GetBeer() >= amount;
                    case ShopStats.Currency.Gold:
                        return GetGoldCapacity() - GetGold() >= amount;
                    case ShopStats.Currency.Nectar:
                        return GetNectarCapacity() - GetNectar() >= amount;
                    case ShopStats.Currency.Gems:
                        return true;
                    default:
                        return true;
                }
            }

            if (bonuses[0] is TroopBonus)
            {
                int spaceNeeded = 0;
                foreach (Bonus bonus in bonuses)
                {
                    TroopBonus troopBonus = (TroopBonus)bonus;
                    spaceNeeded += WorldStats.GetInstance().GetTroopStats(troopBonus.Troop).GetSize() * troopBonus.Amount;
                }
                return spaceNeeded <= GetTotalBoatsCapacity() - GetTotalStoredTroopsSpaceUsage();
            }

            if (bonuses[0] is ArtifactBonus)
            {
                return !Artifacts.IsFull();
            }

            return true;
        }

        /// <summary>
        /// Claims accepted, unclaimed bonus gifts once each, with the saved choice or a default of
        /// boats with every bonus accepted.
        /// </summary>
        public void ClaimBonusesFromGifts()
        {
            foreach (Gift gift in gifts)
            {
                if (gift.type == Gift.GiftType.BonusGift || gift.type == Gift.GiftType.GuildmateBonusGift)
                {
                    if (gift.accepted && !gift.Claimed)
                    {
                        gift.Claimed = true;
                        ClaimBonuses(gift.bonuses, BonusGiftsToIgnore.ContainsKey(gift.giftId) ? BonusGiftsToIgnore[gift.giftId] : new GiftBonusInfo(null, Bonus.TroopChoice.Boats));
                    }
                }
            }
        }

        /// <summary>
        /// Entries whose accepted flag is false are skipped; missing flags count as accepted. Fixed
        /// troop bonuses follow the troop choice, and for the taverns choice a second pass queues
        /// troop bonuses of positive size into taverns. BonusClaimedEvent fires even when bonuses
        /// is null.
        /// </summary>
        public void ClaimBonuses(Bonus[] bonuses, GiftBonusInfo giftInfo)
        {
            List<bool> accepted = giftInfo.accepted;

            if (bonuses != null)
            {
                for (int i = 0; i < bonuses.Length; i++)
                {
                    Bonus bonus = bonuses[i];
                    if (accepted != null && accepted.Count > i && !accepted[i])
                    {
                        continue;
                    }

                    if (bonus is CurrencyBonus)
                    {
                        ClaimCurrencyBonus(bonus as CurrencyBonus);
                    }
                    else if (bonus is SuperHeroItemCraftBonus)
                    {
                        SuperCraftingTokens += (bonus as SuperHeroItemCraftBonus).Amount;
                    }
                    else if (bonus is FreeHeroItemCraftBonus)
                    {
                        MasterCraftingTokens += (bonus as FreeHeroItemCraftBonus).Amount;
                    }
                    else if (bonus is SuperArtifactCraftBonus)
                    {
                        SuperArtifactCraftingTokens += (bonus as SuperArtifactCraftBonus).Amount;
                    }
                    else if (bonus is FreeArtifactCraftBonus)
                    {
                        MasterArtifactCraftingTokens += (bonus as FreeArtifactCraftBonus).Amount;
                    }
                    else if (bonus is FixedTroopBonus)
                    {
                        if (giftInfo.troopChoice == Bonus.TroopChoice.Boats)
                        {
                            ClaimTroopBonus(bonus as FixedTroopBonus);
                        }
                        else if (giftInfo.troopChoice == Bonus.TroopChoice.Resources)
                        {
                            List<Bonus> single = new List<Bonus>();
                            single.Add(bonus);
                            List<Bonus> converted = Bonus.ChangeTroopsToCurrency(single, this);
                            if (converted[0] is CurrencyBonus)
                            {
                                ClaimCurrencyBonus(converted[0] as CurrencyBonus);
                            }
                            else if (converted[0] is FixedTroopBonus)
                            {
                                ClaimTroopBonus(converted[0] as FixedTroopBonus);
                            }
                        }
                        else if (giftInfo.troopChoice == Bonus.TroopChoice.Discard || giftInfo.troopChoice == Bonus.TroopChoice.Taverns)
                        {
                            List<Bonus> single = new List<Bonus>();
                            single.Add(bonus);
                            List<Bonus> remaining = Bonus.RemoveTroopsFromBonus(single);
                            if (remaining[0] is FixedTroopBonus)
                            {
                                ClaimTroopBonus(remaining[0] as FixedTroopBonus);
                            }
                        }
                    }
                    else if (bonus is HeroBonus)
                    {
                        UnlockHeroSuccessfull((bonus as HeroBonus).Hero);
                    }
                    else if (bonus is ArtifactBonus)
                    {
                        Artifacts.ClaimBonus(bonus as ArtifactBonus);
                    }
                }

                if (giftInfo.troopChoice == Bonus.TroopChoice.Taverns)
                {
                    List<TroopBonusElement> beerTroops = new List<TroopBonusElement>();
                    List<TroopBonusElement> nectarTroops = new List<TroopBonusElement>();

                    for (int i = 0; i < bonuses.Length; i++)
                    {
                        if (accepted != null && accepted.Count > i && !accepted[i])
                        {
                            continue;
                        }

                        TroopBonus troopBonus = bonuses[i] as TroopBonus;
                        if (troopBonus != null)
                        {
                            TroopStats stats = WorldStats.GetInstance().GetTroopStats(troopBonus.Troop);
                            TroopBonusElement element = new TroopBonusElement(stats, troopBonus.Amount);
                            if (stats.GetSize() == 0)
                            {
                                continue;
                            }

                            if (stats.IsNectarTavernUnit())
                            {
                                nectarTroops.Add(element);
                            }
                            else
                            {
                                beerTroops.Add(element);
                            }
                        }
                    }

                    DistributeTroopsToTaverns(beerTroops, nectarTroops, true);
                }
            }

            if (BonusClaimedEvent != null)
            {
                BonusClaimedEvent();
            }
        }

        /// <summary>
        /// Stores each unit with quest counting and reports it with a null source building.
        /// </summary>
        private void ClaimTroopBonus(FixedTroopBonus troopBonus)
        {
            for (int i = 0; i < troopBonus.Amount; i++)
            {
                Troop troop = new Troop(troopBonus.Troop);
                Building container = StoreTroop(troop, true);
                if (container != null && TroopTrainedEvent != null)
                {
                    TroopTrainedEvent(null, container, troop);
                }
            }
        }

        /// <summary>
        /// Gems go to the gem balance, other currencies into their stores.
        /// </summary>
        private void ClaimCurrencyBonus(CurrencyBonus bonus)
        {
            int amount = GetCurrencyAmountFromBonus(bonus);
            if (bonus.Currency == ShopStats.Currency.Gems)
            {
                StoreHardCurrency(amount);
            }
            else
            {
                StoreCurrency(bonus.Currency.ToBuildingProductionType(), amount);
            }
        }

        #endregion bonus claiming

        /// <summary>
        /// Fill percentages as "gold;beer;nectar", with -1 for nectar without storage: 500 of 1000
        /// gold and 1 of 3 beer give "50;33;-1".
        /// </summary>
        public string GetResourcesString()
        {
            int goldPercent = Mathf.RoundToInt(100f * GetGold() / GetGoldCapacity());
            int beerPercent = Mathf.RoundToInt(100f * GetBeer() / GetBeerCapacity());
            int nectarPercent = GetNectarCapacity() != 0 ? Mathf.RoundToInt(100f * GetNectar() / GetNectarCapacity()) : -1;
            return goldPercent + ";" + beerPercent + ";" + nectarPercent;
        }

        public string GetMaxResourcesString()
        {
            return string.Format("{0};{1};{2}", GetGoldCapacity(), GetBeerCapacity(), GetNectarCapacity());
        }

        /// <summary>
        /// Sums the resource amounts of guild war end gifts.
        /// </summary>
        public int GetUncollectedGems()
        {
            int gems = 0;
            foreach (Gift gift in gifts)
            {
                if (gift.type == Gift.GiftType.GuildWarEnd)
                {
                    gems += gift.resourceAmount;
                }
            }
            return gems;
        }

        #region army templates

        /// <summary>
        /// Creates the tavern's list if needed. An index at or past the end appends, so with 2
        /// templates index 5 lands at index 2.
        /// </summary>
        public void UpdateTemplate(int tavernId, int id, ArmyTemplate template)
        {
            if (!ArmyTemplates.ContainsKey(tavernId))
            {
                ArmyTemplates.Add(tavernId, new List<ArmyTemplate>());
            }

            List<ArmyTemplate> templates = ArmyTemplates[tavernId];
            if (id >= templates.Count)
            {
                templates.Add(template);
            }
            else
            {
                templates[id] = template;
            }
        }

        /// <summary>
        /// Empty means a cost of exactly 0; the -1 for a missing template or full tavern does not
        /// count as empty.
        /// </summary>
        public bool IsTemplateEmpty(Building tavern, int id)
        {
            return GetTemplateCost(tavern, id) == 0;
        }

        /// <summary>
        /// -1 for a missing template or a tavern with no free space; otherwise amount times
        /// training cost per bulk: 10 units at 25 and 2 at 300 cost 850.
        /// </summary>
        public int GetTemplateCost(Building tavern, int id)
        {
            if (!ArmyTemplates.ContainsKey(tavern.ID) || ArmyTemplates[tavern.ID].Count <= id)
            {
                return -1;
            }

            ArmyTemplate template = ArmyTemplates[tavern.ID][id];
            int cost = 0;
            for (int i = 0; i < template.Troops.Count; i++)
            {
                TroopBulk bulk = template.Troops[i];
                cost += bulk.Amount * GetTroopUpgrade(bulk.Troop).GetTrainingCost();
            }

            if (tavern.GetTrainingSpaceLeft() > 0)
            {
                return cost;
            }
            return -1;
        }

        /// <summary>
        /// Bulks are walked last to first and every unit goes in with forceAtStart set. Units that
        /// fail for space or cost are skipped, and true is still returned.
        /// </summary>
        public bool ApplyTemplate(Building tavern, int id)
        {
            if (!ArmyTemplates.ContainsKey(tavern.ID) || ArmyTemplates[tavern.ID].Count <= id || GetTemplateCost(tavern, id) < 0)
            {
                return false;
            }

            ArmyTemplate template = ArmyTemplates[tavern.ID][id];
            for (int i = template.Troops.Count - 1; i >= 0; i--)
            {
                TroopBulk bulk = template.Troops[i];
                for (int j = 0; j < bulk.Amount; j++)
                {
                    InsertTroopInTrainingQueue(tavern, bulk.Troop, true);
                }
            }
            return true;
        }

        #endregion army templates

        /// <summary>
        /// Calls Destroy when the object is collected.
        /// </summary>
        ~Player()
        {
            Destroy();
        }
    }
}
