/*
 * Holds the game's balance tables and shared helper functions behind one lazily created instance.
 * Its private constructor reads the stats tables from built-in resources, and
 * ReadDataFromAssetBundle can later replace them with text assets from a downloaded data bundle.
 * Many instance methods look up those tables: 1-based type and level arguments become 0-based list
 * indexes, and some tables are keyed by a data version resolved through GetVersionedStats.
 * Seasons, sprints and the weekly item-set rotation are derived from the current time and stored
 * anchor times, and CalculateCurrentEndOfSet refreshes the featured-set state that several lookups
 * read. Static helpers convert between map tiles and isometric screen coordinates, price
 * accelerations and currencies along piecewise-linear curves, and format times, prices and large
 * numbers, passing brace tokens to LanguageDictionary for translation.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace SOLNOZO.Model
{

/// <summary>
/// The constructor is private, so GetInstance is the only way to create the object; it also runs
/// ComputeMatrix, which fills the static worldMatrix used by ScreenToWorld and WorldToScreen.
/// </summary>
public class WorldStats
{
    /// <summary>
    /// The tile grid is MAP_WIDTH by MAP_HEIGHT, which is why ScreenToMapSafe clamps tile
    /// coordinates to 0..41.
    /// </summary>
    public const int MAP_WIDTH = 42;
    public const int MAP_HEIGHT = 42;
    public const int MAP_PATHFIND_WIDTH = 64;
    public const int MAP_PATHFIND_HEIGHT = 64;
    public const int MAX_TOWNHALL_LEVEL = 14;
    public const int SPRINT_LENGTH = 2;
    public const char starChar = (char)937;
    public const char hourglassChar = (char)956;
    public const char exclamationChar = (char)960;
    /// <summary>
    /// GetCurrencyCharacter returns beerChar, goldChar, gemChar, crownChar and nectarChar as the
    /// glyph for each in-game currency, and EURChar or GBPChar for real money when the user's
    /// currency matches.
    /// </summary>
    public const char beerChar = (char)8224;
    public const char goldChar = (char)8225;
    public const char gemChar = (char)8226;
    public const char crownChar = (char)8240;
    public const char nectarChar = (char)916;
    public const char EURChar = (char)8364;
    public const char GBPChar = (char)163;
    public const int ADVENTURES_COUNT = 60;
    /// <summary>
    /// 24 hours × 3600 seconds × 10,000,000 ticks per second, the 100-nanosecond unit of
    /// DateTime.Ticks.
    /// </summary>
    private const long oneDayInTick = 864000000000;
    public const string BUNDLE_ROOT_URL = "http://bundles.example/";
    public static string TEXTURE_DIRECTORY = "Assets/Textures";
    public static string RESOURCES_DIRECTORY = "Assets/Resources/Stats";
    public static int NECTAR_TO_BEER_MODIFIER = 10;

    public static float BASE_DPI = 100.0f;

    public static AssetBundle dataBundle = null;
    public static AssetBundle mapBundle = null;

    /// <summary>
    /// Captured once when the class is first initialised. Static initializers run in textual order,
    /// so this field must stay above the FRAME_NUMBER_* fields that divide by it.
    /// </summary>
    private static float FIXED_DELTA_TIME = Time.fixedDeltaTime;
    public static readonly Color STANDARD_BLUE_BANNER = new Color(0.2f, 0.4f, 0.66f, 1.0f);
	public static readonly Color ARTIFACT_CYAN_BANNER = new Color(0.0f, 0.57f, 0.57f, 1.0f);
    public static readonly Color BUTTON_ACTIVE = new Color(0.875f, 0.71f, 0.55f, 1.0f);
    public static readonly Color BUTTON_DISABLED = new Color(0.875f, 0.71f, 0.55f, 0.5f);

    public static readonly Color STANDARD_YELLOW = new Color(0.98039216f, 0.76470590f, 0.0f, 1.0f);
    public static readonly Color STANDARD_ORANGE = new Color(0.96862745f, 0.38431373f, 0.08627451f, 1.0f);

    /// <summary>
    /// Each FRAME_NUMBER_* value is the number of fixed-update steps in that many milliseconds,
    /// rounded and never below 1. With a fixed delta of 0.02 s, 100 ms gives 5 and 1000 ms gives
    /// 50. They are not recomputed if Time.fixedDeltaTime changes later; SecondsToFrameNumbers
    /// reads the live value instead.
    /// </summary>
    public static int FRAME_NUMBER_FOR_50MS = (int)Mathf.Max(1.0f, Mathf.RoundToInt(0.05f / FIXED_DELTA_TIME));
    public static int FRAME_NUMBER_FOR_100MS = (int)Mathf.Max(1.0f, Mathf.RoundToInt(0.1f / FIXED_DELTA_TIME));
    public static int FRAME_NUMBER_FOR_150MS = (int)Mathf.Max(1.0f, Mathf.RoundToInt(0.15f / FIXED_DELTA_TIME));
    public static int FRAME_NUMBER_FOR_200MS = (int)Mathf.Max(1.0f, Mathf.RoundToInt(0.2f / FIXED_DELTA_TIME));
    public static int FRAME_NUMBER_FOR_250MS = (int)Mathf.Max(1.0f, Mathf.RoundToInt(0.25f / FIXED_DELTA_TIME));
    public static int FRAME_NUMBER_FOR_300MS = (int)Mathf.Max(1.0f, Mathf.RoundToInt(0.3f / FIXED_DELTA_TIME));
    public static int FRAME_NUMBER_FOR_400MS = (int)Mathf.Max(1.0f, Mathf.RoundToInt(0.4f / FIXED_DELTA_TIME));
    public static int FRAME_NUMBER_FOR_500MS = (int)Mathf.Max(1.0f, Mathf.RoundToInt(0.5f / FIXED_DELTA_TIME));
    public static int FRAME_NUMBER_FOR_600MS = (int)Mathf.Max(1.0f, Mathf.RoundToInt(0.6f / FIXED_DELTA_TIME));
    public static int FRAME_NUMBER_FOR_700MS = (int)Mathf.Max(1.0f, Mathf.RoundToInt(0.7f / FIXED_DELTA_TIME));
    public static int FRAME_NUMBER_FOR_800MS = (int)Mathf.Max(1.0f, Mathf.RoundToInt(0.8f / FIXED_DELTA_TIME));
    public static int FRAME_NUMBER_FOR_1000MS = (int)Mathf.Max(1.0f, Mathf.RoundToInt(1.0f / FIXED_DELTA_TIME));
    public static int FRAME_NUMBER_FOR_1100MS = (int)Mathf.Max(1.0f, Mathf.RoundToInt(1.1f / FIXED_DELTA_TIME));
    public static int FRAME_NUMBER_FOR_1200MS = (int)Mathf.Max(1.0f, Mathf.RoundToInt(1.2f / FIXED_DELTA_TIME));
    public static int FRAME_NUMBER_FOR_1300MS = (int)Mathf.Max(1.0f, Mathf.RoundToInt(1.3f / FIXED_DELTA_TIME));
    public static int FRAME_NUMBER_FOR_2000MS = (int)Mathf.Max(1.0f, Mathf.RoundToInt(2.0f / FIXED_DELTA_TIME));
    public static int FRAME_NUMBER_FOR_3000MS = (int)Mathf.Max(1.0f, Mathf.RoundToInt(3.0f / FIXED_DELTA_TIME));
    public static int FRAME_NUMBER_FOR_4000MS = (int)Mathf.Max(1.0f, Mathf.RoundToInt(4.0f / FIXED_DELTA_TIME));
    public static int FRAME_NUMBER_FOR_10000MS = (int)Mathf.Max(1.0f, Mathf.RoundToInt(10.0f / FIXED_DELTA_TIME));

    /// <summary>
    /// Holds the single instance that GetInstance creates on its first call.
    /// </summary>
    private static WorldStats instance;

    /// <summary>
    /// Tables shaped List&lt;List&lt;...&gt;&gt; are indexed by type and then level, and are looked
    /// up with 1-based type and level numbers minus one, as GetBuildingStats and GetTroopStats
    /// show.
    /// </summary>
    private List<List<BuildingStats>> buildingStats;
    private List<BoostStats> boostStats;
    private List<List<TroopStats>> troopStats;
    private List<HeroStats> heroStats;
    private List<SpecialAttackStats> specialAttackStats;
    private List<List<ShopStats>> shopStats;
    /// <summary>
    /// One dictionary per troop type, keyed by upgrade id; see GetTroopUpgradeStats.
    /// </summary>
    private List<Dictionary<int, UpgradeStats>> upgradeStats;
    private MaxLevelStats maxLevelStats;
    private MaxQuantityStats maxQuantityStats;
    private ExperienceStats experienceStats;
    private GuildLeaguesRewardsStats guildRewardsStats;
    private AssetBundlesStats assetBundlesStats;
    /// <summary>
    /// Caches that FillTroopUnlockOrder fills on first request and keeps afterwards.
    /// </summary>
    private List<TroopStats> troopStatsPerUnlockOrder;
    private List<TroopStats> troopStatsPerUnlockOrderNoTraining;
    private List<TroopStats> nectarTavernTroopStatsPerUnlockOrder;

    private string version;
    private string bundleVersion;
    private List<List<AchievementStats>> achievementStats;
    private List<int> orderAchievements;
    private OpenGraphStats openGraphStats;
    private List<LeaguesStats> leagueStats;
    private List<HonorStats> honorStats;

    private List<List<GuildDonationStats>> guildDonationStats;
    private GuildWarsStats guildWarsStats;

    private List<WarBucketsStats> warBucketsStats;

    private List<HeroThroneStats> heroThroneStats;
    private List<ItemSetStats> itemSetStats;
    private List<ItemRarityStats> itemRarityStats;
    private List<ItemAttributesStats> itemAttributesStats;
    private List<ItemGemCraftingStats> itemGemCraftingStats;
    private List<ItemPriceBasedOnHeroLevelStats> itemPriceStats;

    private List<DefScoreMMStats> defensiveScoreStats;

    private List<OnlineBonusStats> onlineBonusStats;
    private RegainTroopsStats regainTroopsStats;
    private RegainTroopsMaxBeer regainTroopsMaxBeer;
    private HelpTextsData helpTextsData;

	/// <summary>
	/// Indexed [artifact type, rarity]. Each cell maps a data version to its stat list, and
	/// GetVersionedStats resolves the version.
	/// </summary>
	private Dictionary<int, List<ArtifactStats>>[,] artifactStats;
	private Dictionary<int, ArtifactSpecialStats> artifactSpecialStatsV01;
	/// <summary>
	/// The same source as artifactSpecialStatsV01, parsed the second way: grouped per artifact type
	/// and addressed by position in the list instead of by id.
	/// </summary>
	private Dictionary<Artifact.Type, List<ArtifactSpecialStats>> artifactSpecialStatsV02;
	private Dictionary<int, List<ArtifactRarityStats>> artifactRarityStats;
	private Dictionary<int, ArtifactPriceStats> artifactPriceStats;

    /// <summary>
    /// Two-dimensional grid of premade item lists, filled from the legendary and special
    /// premade-item tables.
    /// </summary>
    private List<PremadeItem>[,] listOfPremadesItems;
	private List<PremadeItemsModsStats> premadeItemsModsStats;

    private List<GuildLeagueStats> guildLeagueStats;
    private List<CountriesStats> countriesStats;
    private List<PlayerRankStats> playerRankStats;

    private TroopLevelStats troopLevelStats;

    /// <summary>
    /// Static, so every caller shares it. InitBundleInfo fills it from PlayerPrefs, and it is
    /// refilled whenever a lookup asks for a name it does not hold.
    /// </summary>
    private static Dictionary<string, BundleInfo>  bundleInfo = null;

    private UncategorizedStats uncategorizedStats;

    /// <summary>
    /// Anchor times from which sprint and item-set periods are counted forward. SetSprintEndDate
    /// replaces the sprint anchor, and the season anchor keeps its default value until
    /// SetSeasonEndDate is called.
    /// </summary>
    private DateTime globalSprintEndDateTime = new DateTime(2013, 9, 25);
    private DateTime globalSeasonEndDateTime;
    private DateTime globalSetEndDateTime = new DateTime(2014, 2, 17);

    /// <summary>
    /// Parsed with the colon-separated year:month:day:hour:minute:second format of ParseDateTime.
    /// </summary>
    private DateTime endOfNoTimeTrainingDateTime = ParseDateTime("2014:4:5:14:00:00");

    /// <summary>
    /// Indexes into itemSetStats of the sets active in the current rotation week, together with
    /// that week number; every CalculateCurrentEndOfSet call rewrites both.
    /// </summary>
    private List<int> m_currentSetsIds;
    /// <summary>
    /// The constructor replaces this initial value with GetFeaturedItemSetID(0).
    /// </summary>
    private int m_chosenSetOfferId = 11;
    private int m_setWeekId;

    private CrossPromoStats m_crossPromoStats;
    private ShopExtraStats m_shopExtraStats;

    /// <summary>
    /// Alternative troop and upgrade tables read from the -No_Training files. The getters pick them
    /// instead of the normal tables when IsNoTraingTimeEvent returns true.
    /// </summary>
    private List<List<TroopStats>> troopStatsNoTraining;
    private List<Dictionary<int, UpgradeStats>> upgradeStatsNoTraining;

    public Quest CurrentQuest;

    public int ChosenSetOfferId
    {
        get { return m_chosenSetOfferId; }
        set { m_chosenSetOfferId = value; }
    }

    /// <summary>
    /// Reflects the week computed by the most recent CalculateCurrentEndOfSet call, not the current
    /// time directly.
    /// </summary>
    public int ItemSetWeekId
    {
        get { return m_setWeekId; }
    }

    public CrossPromoStats CrossPromoStats
    {
        get { return m_crossPromoStats; }
        set { m_crossPromoStats = value; }
    }

    public ShopExtraStats ShopExtraStatsInst
    {
        get { return m_shopExtraStats; }
        set { m_shopExtraStats = value; }
    }

    private WorldStats()
    {
        // Maps a duration value to the experience that GetExpForDeleting awards; only these exact
        // keys earn experience.
        experienceTableDelete = new Dictionary<int, int>()
        {
            {5, 2},
            {10, 4},
            {15, 6},
            {18, 8},
            {20, 10},
            {30, 15},
            {40, 20},
            {45, 25},
            {50, 30},
            {60, 40},
            {90, 60},
            {120, 150},
        };

        assetBundlesStats = AssetBundlesStats.LoadFromResource("Stats/AssetBundlesStats");
       
       
        version = VersionStats.LoadFromResource("Version");
        bundleVersion = VersionStats.LoadFromResource("BundleVersion");
        // Troop stats are read before hero stats because HeroStats.LoadFromResource receives the
        // loaded troop table.
        troopStats = TroopStats.LoadFromResource("Stats/TroopStats");
        troopStatsNoTraining = TroopStats.LoadFromResource("Stats/TroopStats-No_Training");
        heroStats = HeroStats.LoadFromResource("Stats/HeroStats", troopStats);
        specialAttackStats = SpecialAttackStats.LoadFromResource("Stats/SpecialAttackStats");
        buildingStats = BuildingStats.LoadFromResource("Stats/BuildingStats");
        boostStats = BoostStats.LoadFromResource("Stats/BoostStats");
        shopStats = ShopStats.LoadFromResource("Stats/ShopStats");
        maxLevelStats = MaxLevelStats.LoadFromResource("Stats/MaxLevelStats");
        maxQuantityStats = MaxQuantityStats.LoadFromResource("Stats/MaxQuantityStats");
        upgradeStats = UpgradeStats.LoadFromResource("Stats/UpgradeStats");
        upgradeStatsNoTraining = UpgradeStats.LoadFromResource("Stats/UpgradeStats-No_Training");

        experienceStats = ExperienceStats.LoadFromResource("Stats/ExperienceStats");
        achievementStats = AchievementStats.LoadFromResource("Stats/AchievementsStats");
        leagueStats = LeaguesStats.LoadFromResource("Stats/LeagueStats");
        honorStats = HonorStats.LoadFromResource("Stats/HonorStats");

        guildDonationStats = GuildDonationStats.LoadFromResource("Stats/GuildDonationStats");

        // Guild wars stats merge two files, general stats and difficulty stats, into one object.
        guildWarsStats = GuildWarsStats.LoadFromResource(
            new string[] { "Stats/GuildWarsStats", "Stats/GuildWarsDifficultyStats" }
            );
        warBucketsStats = WarBucketsStats.LoadFromResource("Stats/WarBucketsStats");

        heroThroneStats = HeroThroneStats.LoadFromResource("Stats/HeroThroneStats");
        itemRarityStats = ItemRarityStats.LoadFromResource("Stats/ItemRarityStats");
        itemSetStats = ItemSetStats.LoadFromResource("Stats/ItemSetStats");
        itemAttributesStats = ItemAttributesStats.LoadFromResource("Stats/ItemAttributesStats");
        itemGemCraftingStats = ItemGemCraftingStats.LoadFromResource("Stats/ItemGemCraftingStats");
        itemPriceStats = ItemPriceBasedOnHeroLevelStats.LoadFromResource("Stats/ItemPriceBasedOnHeroLevelStats");

        uncategorizedStats = UncategorizedStats.LoadFromResource("Stats/UncategorizedStats");

        defensiveScoreStats = DefScoreMMStats.LoadFromResource("Stats/DefensiveScoreStats");

        onlineBonusStats = OnlineBonusStats.LoadFromResource("Stats/OnlineBonusStats");
        regainTroopsStats = RegainTroopsStats.LoadFromResource("Stats/RegainTroopsStats");
        regainTroopsMaxBeer = RegainTroopsMaxBeer.LoadFromResource("Stats/RegainTroopsMaxBeer");

        helpTextsData = HelpTextsData.LoadFromResource("Stats/HelpTextsData");

		// Legendary and special premade items are read from two files into one grid.
		listOfPremadesItems = PremadeItem.LoadFromResource(new string[] {"Stats/PremadeItems","Stats/PremadeSpecialItems"});

        tutorialCommands = TutorialEngine.LoadFromResource("Stats/TutorialScript");

        artifactStats = ArtifactStats.LoadFromResource("Stats/ArtifactStats");
        artifactSpecialStatsV01 = ArtifactSpecialStats.LoadFromResourceV01("Stats/ArtifactSpecialStats");
        artifactSpecialStatsV02 = ArtifactSpecialStats.LoadFromResourceV02("Stats/ArtifactSpecialStats");
		artifactRarityStats = ArtifactRarityStats.LoadFromResource("Stats/ArtifactRarityStats");
        artifactPriceStats = ArtifactPriceStats.LoadFromResource("Stats/ArtifactPriceStats");
        premadeItemsModsStats = PremadeItemsModsStats.LoadFromResource("Stats/PremadeSpecialItemsMods");

        guildLeagueStats = GuildLeagueStats.LoadFromResource("Stats/GuildLeagueStats");
        countriesStats = CountriesStats.LoadFromResource("Stats/CountriesStats");
        playerRankStats = PlayerRankStats.LoadFromResource("Stats/PlayerRankStats");

        assetBundlesStats = AssetBundlesStats.LoadFromStats("Stats/AssetBundlesStats");

        troopLevelStats = TroopLevelStats.LoadFromResource("Stats/TroopLevelStats");

        // Must run after itemSetStats is loaded, because GetFeaturedItemSetID calls
        // CalculateCurrentEndOfSet, which walks that list.
        ChosenSetOfferId = GetFeaturedItemSetID(0);
    }

    public void SetSeasonEndDate(DateTime enddate)
    {
        globalSeasonEndDateTime = enddate;
    }

    public void SetSprintEndDate(DateTime endDate)
    {
        globalSprintEndDateTime = endDate;
    }

    /// <summary>
    /// On the first call this creates the instance, which loads the tables from resources, and then
    /// builds the world rotation matrix. Later calls return the same object.
    /// </summary>
    public static WorldStats GetInstance()
    {
        if (instance == null)
        {
            instance = new WorldStats();
            instance.ComputeMatrix();
        }

        return instance;
    }

    public UncategorizedStats GetUncategorizedStats()
    {
        return uncategorizedStats;
    }

    private Dictionary<int, int> experienceTableDelete;


    /// <summary>
    /// Looks up the exact duration in experienceTableDelete: 45 gives 25, while 0 or any value that
    /// is not a key, such as 12, gives 0.
    /// </summary>
    public int GetExpForDeleting(int time)
    {
        if (time == 0)
        {
            return 0;
        }


        if (!experienceTableDelete.ContainsKey(time))
        {
            return 0;
        }

        return experienceTableDelete[time];
    }

    public int GetExpForBuilding(int time)
    {
        // Square root of the duration scaled by 1.2, rounded up, with a floor of 1: 100 gives
        // ceil(12.0) = 12, 50 gives ceil(8.49) = 9, and 0 gives 1.
        return Mathf.Max(1, (int)Mathf.Ceil(Mathf.Sqrt(time) * 1.2f));
    }

    public int GetExpForDestroying(int level)
    {
        // Truncates level × 1.2 toward zero, so level 7 gives 8 and level 1 gives 1.
        return (int)(level * 1.2f);
    }

    /// <summary>
    /// Resolves a versioned table by stepping down from the requested version to the nearest
    /// version that has an entry. With keys {1, 3}, version 5 returns stats[3] and version 2
    /// returns stats[1]. If no key at or below the version exists, the loop stops at 0 and the
    /// indexer throws KeyNotFoundException unless 0 is a key.
    /// </summary>
    public T GetVersionedStats<T>(Dictionary<int, T> stats, int version)
    {
        int myVersion = version;
        while(myVersion > 0 && !stats.ContainsKey(myVersion))
        {
            myVersion--;
        }
        return stats[myVersion];
    }
    public GuildWarsStats GetGuildWarsStats()
    {
        return guildWarsStats;
    }

    public GuildLeaguesRewardsStats GetGuildLeaguesRewardsStats()
    {
        return guildRewardsStats;
    }

    public List<WarBucketsStats> getWarBucketsStats()
    {
        return warBucketsStats;
    }

    /// <summary>
    /// id is a position in itemSetStats, the same kind of value that GetFeaturedItemSetID returns.
    /// </summary>
    public ItemSetStats GetItemSetStats(int id)
    {
        return itemSetStats[id];
    }

    public ItemSetStats GetCurrentItemSetStats()
    {
        return itemSetStats[GetCurrentItemSetID()];
    }

    public ItemSetStats GetFeaturedItemSetStats(int offerId)
    {
        return itemSetStats[GetFeaturedItemSetID(offerId)];
    }

    /// <summary>
    /// Collects the skill-type sets and puts the sets featured in offers 0 and 1 first. The list is
    /// walked from the end. Featured sets are inserted at the front, so they end up in ascending
    /// index order; the rest are appended and end up in descending index order. Each
    /// GetFeaturedItemSetID call recomputes the rotation through CalculateCurrentEndOfSet.
    /// </summary>
    public List<ItemSetStats> GetItemSetStatsWithSkill()
    {
        List<ItemSetStats> available = new List<ItemSetStats>();
        for (int i = itemSetStats.Count - 1; i >= 0; i--)
        {
            if (itemSetStats[i].GetSetType() == ItemSetStats.SetType.Skill)
            {
                if (itemSetStats[i].GetSetID() == GetFeaturedItemSetID(0) ||
                    itemSetStats[i].GetSetID() == GetFeaturedItemSetID(1))
                {
                    available.Insert(0, itemSetStats[i]);
                }
                else
                {
                    available.Add(itemSetStats[i]);
                }
            }
        }
        return available;
    }

    public HelpTextsData GetHelpTextsData() { return helpTextsData; }

    private Dictionary<string, PopupHelpStats> popupHelpStats;

    /// <summary>
    /// The help steps shown over a popup, by the popup's name (null when it has none), read from
    /// the built-in PopupHelpStats table on first use.
    /// </summary>
    public PopupHelpStats GetPopupHelpStats(string popupName)
    {
        if (popupHelpStats == null)
        {
            popupHelpStats = PopupHelpStats.LoadFromResource("Stats/PopupHelpStats", "Stats/PopupHelp/");
        }
        PopupHelpStats stats;
        popupHelpStats.TryGetValue(popupName, out stats);
        return stats;
    }

    public List<ArtifactStats> GetArtifactStats(Artifact.Type type, Artifact.Rarity rarity, int version)
    {
        // Casts type and rarity to enum positions to pick the grid cell, then takes the closest
        // version at or below the given one.
        return GetVersionedStats<List<ArtifactStats>>(artifactStats[(int)type, (int)rarity], version);
    }

	public ArtifactSpecialStats GetArtifactSpecialStats(int id)
	{
		ArtifactSpecialStats result;
		artifactSpecialStatsV01.TryGetValue(id, out result);
		return result;
	}

	/// <summary>
	/// Returns null when the type has no list or when id is not below the list's count.
	/// </summary>
	public ArtifactSpecialStats GetArtifactSpecialStats(Artifact.Type type, int id)
	{
		List<ArtifactSpecialStats> list;
		artifactSpecialStatsV02.TryGetValue(type, out list);

		if(list != null && id < list.Count)
		{
			return list[id];
		}
		
		return null;

	}

	public int GetArtifactSpecialCount()
	{
		return artifactSpecialStatsV01.Count;
	}

	public int GetArtifactSpecialCountByType(Artifact.Type type)
	{
		// Unlike the lookup above, this indexes the dictionary directly, so a type with no entry
		// throws KeyNotFoundException.
		return artifactSpecialStatsV02[type].Count;
	}

	/// <summary>
	/// Maps a roll onto cumulative rarity bands in enum order, using master or basic generation
	/// probabilities depending on craftingType. Rarities with probability 0 get no band and are
	/// skipped. With probabilities 0.6, 0.3 and 0.1, a roll of 0.75 passes the first band edge
	/// (0.6) and falls under the second (0.9), returning rarity 1. A roll above the total falls
	/// through to Uncommon.
	/// </summary>
	public Artifact.Rarity GetArtifactRarityFromARoll(float roll, Craft.CraftingType craftingType, int version)
	{

		float sum = 0.0f;

		List<ArtifactRarityStats> list = GetVersionedStats<List<ArtifactRarityStats>>(artifactRarityStats, version);

		// The versioned list must hold at least one entry per Artifact.Rarity name, because it is
		// indexed at every enum position.
		for (int i = 0; i < System.Enum.GetNames(typeof(Artifact.Rarity)).Length; i++)
		{
			float val;

			if (craftingType == Craft.CraftingType.MasterArtifact)
			{
				val = list[i].GetMasterGenerationProbablility();
			}
			else
			{
				val = list[i].GetBasicGenerationProbablility();	
			}
			
			if (val == 0)
			{
				continue;
			}
			else
			{
				sum += val;
				// The running sum is rounded to five decimals before the comparison, so tiny float
				// error in the accumulated sum does not shift a band edge such as 1.0.
				if (roll <= Mathf.Round(sum * 100000) / 100000)
				{
					return (Artifact.Rarity)i;
				}
			}
		}

		return Artifact.Rarity.Uncommon;
	}

	/// <summary>
	/// The inverse of GetArtifactRarityFromARoll: it returns the lower edge of the rarity's band,
	/// which is the sum of the probabilities of all rarities before it. With 0.6, 0.3 and 0.1,
	/// rarity 2 gives 0.9 and rarity 0 gives 0. Unlike the roll lookup, this sum is not rounded.
	/// </summary>
	public float GetArtifactRollFromRarity(Artifact.Rarity rarity, Craft.CraftingType craftingType, int version)
	{
		float sum = 0.0f;
		
		List<ArtifactRarityStats> list = GetVersionedStats<List<ArtifactRarityStats>>(artifactRarityStats, version);

		for (int i = 0; i < Enum.GetNames(typeof(Artifact.Rarity)).Length; i++)
		{
			if (rarity == (Artifact.Rarity)i)
			{
				return sum;
			}
			float val;

			if (craftingType == Craft.CraftingType.MasterArtifact)
			{
				val = list[i].GetMasterGenerationProbablility();
			}
			else
			{
				val = list[i].GetBasicGenerationProbablility();	
			}

			if (val == 0)
			{
				continue;
			}
			else
			{
				sum += val;
			}
		}

		return sum;
	}

	public float GetArtifactSellMultiplier(Artifact.Rarity rarity, int version)
	{
		// Both lookups index the versioned rarity list by the rarity's enum position.
		return GetVersionedStats<List<ArtifactRarityStats>>(artifactRarityStats, version)[(int)rarity].GetSellMultipiler();
	}

	public int GetArtifactGemValue(Artifact.Rarity rarity, int version)
	{
		return GetVersionedStats<List<ArtifactRarityStats>>(artifactRarityStats, version)[(int)rarity].GetGemCost();
	}

    public ArtifactPriceStats GetArtifactPriceStats(int version) {
        return GetVersionedStats<ArtifactPriceStats>(artifactPriceStats, version);
    }

    public int GetArtifactSellPriceInNectar(Artifact artifact) {
        // Resolves the price table by the artifact's own Version, so an artifact made under older
        // data is priced with that version's rules.
        return GetVersionedStats<ArtifactPriceStats>(artifactPriceStats, artifact.Version).GetSellPriceInNectar(artifact);
    }

    /// <summary>
    /// The current set is whatever ChosenSetOfferId holds; it is not recomputed from the date.
    /// </summary>
    public int GetCurrentItemSetID()
    {
        return ChosenSetOfferId;
    }

    /// <summary>
    /// Refreshes the rotation first, then returns the set index for that offer slot. A missing list
    /// or an out-of-range slot gives 0, the first set.
    /// </summary>
    public int GetFeaturedItemSetID(int offerId)
    {   
        CalculateCurrentEndOfSet();
        return (m_currentSetsIds == null || offerId >= m_currentSetsIds.Count || offerId < 0) ? 0 : m_currentSetsIds[offerId];
    }

    /// <summary>
    /// Also refreshes the rotation first; returns true when setID equals one of the active set
    /// indexes.
    /// </summary>
    public bool IsItemSetFeatured(int setID)
    {
        CalculateCurrentEndOfSet();
        if (m_currentSetsIds == null)
        {
            return false;
        }

        for (int i = 0; i < m_currentSetsIds.Count; i++)
        {
            if (m_currentSetsIds[i] == setID)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A set counts as new only when it is the last entry of itemSetStats; an empty or missing list
    /// gives false.
    /// </summary>
    public bool IsItemSetNew(int setID)
    {
        if (itemSetStats == null || itemSetStats.Count == 0)
        {
            return false;
        }
        return setID == itemSetStats[itemSetStats.Count - 1].GetSetID();
    }

    /// <summary>
    /// The same rule for heroes: only the hero type of the last heroStats entry is new.
    /// </summary>
    public bool IsHeroNew(HeroStats.Type heroType)
    {
        if (heroStats == null || heroStats.Count == 0)
        {
            return false;
        }
        return heroType == heroStats[heroStats.Count - 1].GetHeroType();
    }

    public ItemRarityStats GetItemRarityStatsByRarity(Item.Rarity rarity)
    {
        return itemRarityStats[(int)rarity];
    }

    /// <summary>
    /// A cumulative walk like the artifact version, but every rarity adds to the sum, nothing is
    /// rounded, and a roll above the total returns Common.
    /// </summary>
    public Item.Rarity GetBasicItemRarityFromARoll(float roll)
    {
        float sum = 0.0f;

        for (int i = 0; i < Enum.GetNames(typeof(Item.Rarity)).Length; i++)
        {
            sum += itemRarityStats[i].GetGenerationProbablility();
            if (roll <= sum)
            {
                return (Item.Rarity)i;
            }
        }
        return Item.Rarity.Common;
    }

    public ItemAttributesStats GetItemAttributesStatsByRarityAndBonusType(Item.Rarity rarity, HeroStats.BonusType attribute)
    {
        // The attributes table holds three rarity rows per bonus type, grouped by bonus type, so
        // bonus type 2 with rarity 1 reads row 3 × 2 + 1 = 7.
        return itemAttributesStats[3 * (int)attribute + (int)rarity];
    }

    public ItemGemCraftingStats GetItemGemCraftingStatsByUnlockedItems(int unlockedItems)
    {
        return itemGemCraftingStats[unlockedItems];
    }

    public ItemPriceBasedOnHeroLevelStats GetItemPriceStatsByHeroLevel(int heroLevel)
    {
        // Hero level 1 is row 0.
        return itemPriceStats[heroLevel - 1];
    }

    public int GetItemSellPriceInNectar(int heroLevel, Item.Rarity rarity)
    {
        // The rarity's sell multiplier times the level's nectar price, truncated toward zero.
        return (int)((float)itemRarityStats[(int)rarity].GetSellMultipiler() * itemPriceStats[heroLevel - 1].GetPriceInNectar());
    }

    public int GetItemSellPriceInBeer(int heroLevel, Item.Rarity rarity)
    {
        // Takes one eighth of the rarity-scaled gem price and converts those gems to a currency
        // amount on the standard curve. A gem price of 40 with multiplier 1 gives 5 gems, which
        // lies between the 3-gem and 6-gem points and maps to 1500 + 2 / (3 / 1500) = 2500.
        return GetCurrencyForGemsQuantity((int)((float)itemRarityStats[(int)rarity].GetSellMultipiler() * itemPriceStats[heroLevel - 1].GetPriceInGems(null, true) * 0.125f));
    }

    public DefScoreMMStats GetDefensiveScoreStats(int crowns, int thLevel)
    {
        int index = 0;
        // Townhall levels outside the MINIMUM_CROWN_PER_TH table use its last entry.
        int minCrownsNeeded = (thLevel < 0 || thLevel >= DefScoreMMStats.MINIMUM_CROWN_PER_TH.Length) 
            ? DefScoreMMStats.MINIMUM_CROWN_PER_TH[DefScoreMMStats.MINIMUM_CROWN_PER_TH.Length - 1] 
            : DefScoreMMStats.MINIMUM_CROWN_PER_TH[thLevel];

        // Crowns below the townhall's minimum are raised to that minimum, so a low-crown player is
        // matched as if holding the minimum.
        int myCrowns = Mathf.Max(crowns, minCrownsNeeded);

        // Finds the first bracket whose max crowns is at least myCrowns. The walk stops at the
        // last bracket, so that bracket takes every higher crown count.
        while (myCrowns > defensiveScoreStats[index].GetMaxCrowns())
        {
            index++;
            if (index == defensiveScoreStats.Count - 1)
            {
                break;
            }
        }

        return defensiveScoreStats[index];
    }

    public int GetCrownsToWin(int crownsAtStart, int attackerTownhallLevel, int opponentDefensiveScore)
    {
        // Picks the bracket from the attacker's crowns and townhall, then the column for the
        // defender's score bucket.
        return GetDefensiveScoreStats(crownsAtStart, attackerTownhallLevel).GetCrownsToWin(DefScoreMMStats.GetBucketID(opponentDefensiveScore));
    }

    public int GetCrownsToLose(int crownsAtStart, int attackerTownhallLevel, int opponentDefensiveScore)
    {
        return GetDefensiveScoreStats(crownsAtStart, attackerTownhallLevel).GetCrownsToLose(DefScoreMMStats.GetBucketID(opponentDefensiveScore));
    }

    public WarBucketsStats getWarBucketsStats(int guildCrowns)
    {
        int index = getWarBucketsID(guildCrowns);
        if (index >= 0)
        {
            return warBucketsStats[index];
        }
        return null;
    }

    /// <summary>
    /// Walks from the highest bucket down and returns the first bucket whose minimum crowns the
    /// guild has reached.
    /// </summary>
    public int getWarBucketsID(int guildCrowns)
    {
        for (int i = warBucketsStats.Count - 1; i >= 0; i--)
        {
            if (guildCrowns >= warBucketsStats[i].GetMinCrownVal())
            {
                return i;
            }
        }
        // Should not happen, since at zero crowns, the first bucket should have been found above.
        return -1;
    }

    /// <summary>
    /// Tells whether a guild's crowns already put it beyond its bucket. Below the second-to-last
    /// bucket, this is true when crowns exceed the next bucket's maximum. In the second-to-last
    /// bucket, it is true when crowns exceed 1.2 times the last bucket's minimum, for example more
    /// than 1200 if that minimum is 1000. The last bucket and a negative id give false.
    /// </summary>
    public bool shouldGuildAdvanceImmedietelyToNextBucket(int bucketId, int crowns)
    {
        return bucketId >= 0 &&
            ((bucketId < warBucketsStats.Count - 2 && crowns > warBucketsStats[bucketId + 1].GetMaxCrownVal())
             || (bucketId == warBucketsStats.Count - 2 && crowns > 1.2f * warBucketsStats[bucketId + 1].GetMinCrownVal()));
    }

    public List<List<AchievementStats>> GetAchievementStats()
    {
        return achievementStats;
    }

    public AchievementStats GetAchievementStatByIDAndLevel(int ID, int level)
    {
        // ID selects the achievement's level list and level indexes within it; both are 0-based.
        return achievementStats[ID][level];
    }

    /// <summary>
    /// Rows are scanned in list order, and consecutive rows with the same ID act as tiers. A row
    /// whose first bonus is a nectar CurrencyBonus is skipped when nectar is not available. A row
    /// with a nonzero level requirement is passed over when the next row has the same ID and the
    /// townhall meets that next row's requirement. With rows for ID 3 at levels 1, 5 and 9 and
    /// townhall 6, the level-1 row is passed over and the level-5 row is returned. No match gives
    /// null.
    /// </summary>
    public OnlineBonusStats GetOnlineBonusStats(int ID, int townhallLvl, bool isNectarAvailable) {
        for (int i = 0; i < onlineBonusStats.Count; i++) {
            OnlineBonusStats currStats = onlineBonusStats[i];
            if (ID == currStats.Id) {
                CurrencyBonus cb = currStats.Bonuses[0] as CurrencyBonus;
                if (!isNectarAvailable && cb != null && cb.Currency == ShopStats.Currency.Nectar) {
                    continue;
                }

                if (i + 1 < onlineBonusStats.Count && currStats.LevelRequired != 0) {
                    OnlineBonusStats nextStats = onlineBonusStats[i + 1];
                    if (nextStats != null && ID == nextStats.Id && townhallLvl >= nextStats.LevelRequired) {
                        continue;
                    }
                }
                return currStats;
            }
        }
        return null;
    }

    public List<LeaguesStats> GetLeagueStats()
    {
        return leagueStats;
    }

    /// <summary>
    /// leagueType is 1-based. A rank at or beyond the league's player count is lowered to the last
    /// rank and so gets the last reward; a negative rank gives 0.
    /// </summary>
    public int GetLeagueReward(int leagueType, int rank)
    {
        rank = (rank >= leagueStats[leagueType - 1].GetMaxNumberOfPLayers()) ? leagueStats[leagueType - 1].GetMaxNumberOfPLayers() - 1 : rank;
        if (rank < leagueStats[leagueType - 1].GetMaxNumberOfPLayers() && rank >= 0 && leagueType >= 1)
        {
            return leagueStats[leagueType - 1].GetRewards()[rank];
        }
        return 0; 
    }

    /// <summary>
    /// Reads the text asset named after the gender plus _viking_names from Resources, using male
    /// for a null or empty gender.
    /// </summary>
    public string GetVikingNames(string gender)
    {
        if (gender == null || gender == string.Empty)
        {
            gender = "male";
        }

        var namesAsset = Resources.Load(gender + "_viking_names") as TextAsset;
        return namesAsset.text;
    }


    public int GetGuildQuestAttackRefillPrice()
    {
        return uncategorizedStats.GuildQuestAttackRefillPrice;
    }


    public DateTime GetGlobalSprintEndDateTime()
    {
        return globalSprintEndDateTime;
    }

    public DateTime GetGlobalSeasonEndDateTime()
    {
        return globalSeasonEndDateTime;
    }

    /// <summary>
    /// Both times are in milliseconds from the DateTime.Ticks origin (Ticks / 10000). Whole days
    /// since the season anchor are divided by SeasonLength with integer division, giving the number
    /// of completed seasons.
    /// </summary>
    public int GetSeasonIdForTime(long timeInMiliseconds)
    {
        return (WorldStats.MillisecondsToDays(timeInMiliseconds - globalSeasonEndDateTime.Ticks / 10000L) / GetUncategorizedStats().SeasonLength);
    }

    public int GetWarIdForTime(long milisecondsTillStartOfSeason)
    {
        // Counts the complete war cycles, each WarLength plus WarCooldownLength hours, before the
        // given offset. With 24-hour wars and 24-hour cooldowns a cycle is 172,800,000 ms, so
        // 200,000,000 ms gives 1.
        return (int)(milisecondsTillStartOfSeason / WorldStats.HourToMiliseconds(GetUncategorizedStats().WarLength + GetUncategorizedStats().WarCooldownLength));
    }

    public float GetMinutesFromWarIdForTime(long minutesTillStartOfSeason, int seasonID)
    {
        // Minutes left after removing seasonID whole war cycles: with a 48-hour cycle (2880
        // minutes), 3000 minutes and id 1 give 120.
        return minutesTillStartOfSeason - ((GetUncategorizedStats().WarLength * 60 + GetUncategorizedStats().WarCooldownLength * 60) * seasonID);
    }

    public int GetCurrentSeasonID()
    {
        return GetSeasonIdForTime(GameManager.GetTimeNowInMiliseconds());
    }

    public DateTime CalculateCurrentSeasonEndDateTime()
    {
        // Counts whole seasons since the anchor and adds one to get the index of the season in
        // progress, then returns the anchor plus that many seasons. With SeasonLength 14 and 30
        // days elapsed, floor(30 / 14) + 1 = 3, so the end is the anchor plus 42 days.
        var dayID = Math.Floor((float)WorldStats.MillisecondsToDays(GameManager.GetTimeNowInMiliseconds() - globalSeasonEndDateTime.Ticks / 10000L) / GetInstance().GetUncategorizedStats().SeasonLength) + 1;
        return new DateTime(globalSeasonEndDateTime.Ticks + DaysToTicks((int)(dayID * GetInstance().GetUncategorizedStats().SeasonLength)));
    }

    public DateTime CalculateCurrentSprintEndDateTime()
    {
        // The same arithmetic with SPRINT_LENGTH days: 5 days after the anchor gives floor(2.5) +
        // 1 = 3, so the sprint ends 6 days after the anchor.
        var dayID = Math.Floor((float)WorldStats.MillisecondsToDays(GameManager.GetTimeNowInMiliseconds() - globalSprintEndDateTime.Ticks / 10000L) / SPRINT_LENGTH) + 1;
        return new DateTime(globalSprintEndDateTime.Ticks + DaysToTicks((int)dayID * SPRINT_LENGTH));
    }

    public int GetCurrentWeekIDOfSetRotation()
    {
        // Gives the rotation week in 1..MaxWeek: weeks since the set anchor plus one, clamped to
        // at least 0, taken modulo MaxWeek, plus one. If MaxWeek were 4, 20 days after the anchor
        // gives floor(2.86) + 1 = 3, then 3 % 4 + 1 = 4.
        var dayID = Math.Floor((float)WorldStats.MillisecondsToDays(GameManager.GetTimeNowInMiliseconds() - globalSetEndDateTime.Ticks / 10000L) / 7) + 1;
        return (Math.Max((int)dayID, 0) % ItemSetStats.MaxWeek) + 1;
    }

    /// <summary>
    /// Recomputes the rotation week into m_setWeekId, rebuilds m_currentSetsIds from the sets whose
    /// IsActive accepts that week, and returns the end of the current week. Several lookups call
    /// it, so it runs on every featured-set query.
    /// </summary>
    public DateTime CalculateCurrentEndOfSet()
    {
        var dayID = Math.Floor((float)WorldStats.MillisecondsToDays(GameManager.GetTimeNowInMiliseconds() - globalSetEndDateTime.Ticks / 10000L) / 7) + 1;
        m_setWeekId = (Math.Max((int)dayID, 0) % ItemSetStats.MaxWeek) + 1;

        m_currentSetsIds = new List<int>();
        for (int i = 0; i < itemSetStats.Count; i++) 
        {
            if (itemSetStats[i].IsActive(m_setWeekId)) 
            {
                m_currentSetsIds.Add(i);
            }
        }

        // Before the anchor the week index is clamped to 0, so the returned end is the anchor
        // itself.
        return new DateTime(globalSetEndDateTime.Ticks + DaysToTicks(Math.Max((int)dayID, 0) * 7));
    }

    public bool IsNoTraingTimeEvent() {
        
        return false;
         
    }

    public int GetTimeInSecondsTillTheEndOfNoTrainingTimeEvent() {
        // Milliseconds from now to the event end, converted to whole seconds; the result turns
        // negative once the end has passed.
        return (int)((endOfNoTimeTrainingDateTime.Ticks / 10000L - GameManager.GetTimeNowInMiliseconds())/1000);
    }

    public List<List<GuildDonationStats>> GetGuildDonationStats()
    {
        return guildDonationStats;
    }

    public List<HonorStats> GetHonorStats()
    {
        return honorStats;
    }

    public float GetHonorBonusValue(int level, int type)
    {
        // Honor tables are indexed by level directly, so level 0 is the first row.
        return honorStats[level].GetBonus(type);
    }

    public int GetHonorBonusPercentageValue(int level, int type)
    {
        // The bonus fraction as a whole percentage: 0.15 gives 15.
        return Mathf.RoundToInt(honorStats[level].GetBonus(type) * 100.0f);
    }

    public float GetHonorBonusDiffBetweenLevels(int level, int type)
    {
        // Needs a row for level + 1 as well as for level.
        return honorStats[level + 1].GetBonus(type) - honorStats[level].GetBonus(type);
    }

    public int GetHonorExpNeededForLevel(int level)
    {
        return honorStats[level].GetTotalXpNeededForThisLevel();
    }

    public float GetPercentageOfCrownsInUseForGuilds(int level)
    {
        return honorStats[level].GetPercentageOfCrownsInUse();
    }
    public string GetVersion()
    {
        return version;
    }

    public string GetBundleVersion()
    {
        return bundleVersion;
    }

    public int GetBundleIdForAsset(string name)
    {
        return assetBundlesStats.GetBundleIdForAsset(name);
    }

    public List<string> GetAssetsForBundleId(int bundleId)
    {
        return assetBundlesStats.GetAssetsForBundleId(bundleId);
    }

    public List<string> GetTextureAssetsForBundleId(int bundleId)
    {
        return assetBundlesStats.GetTextureAssetsForBundleId(bundleId);
    }

    public List<string> GetDataAssetsForBundleId(int bundleId)
    {
        return assetBundlesStats.GetDataAssetsForBundleId(bundleId);
    }

    public List<string> GetBaseAssetsForBundleId(int bundleId)
    {
        return assetBundlesStats.GetBaseAssetsForBundleId(bundleId);
    }

    public int GetExpNeededForLevel(int level)
    {
        return experienceStats.GetExpNeededForLevel(level);
    }

    public int CountBuildingLevels(int type)
    {
        // type is 1-based; a type outside the table or a missing table gives 0 levels.
        if (buildingStats == null || type - 1 < 0 || type - 1 >= buildingStats.Count)
        {
            return 0;
        }
        return buildingStats[type - 1].Count;
    }

    /// <summary>
    /// Both type and level are 1-based; any index outside the table gives null rather than
    /// throwing.
    /// </summary>
    public BuildingStats GetBuildingStats(int type, int level)
    {
        if (buildingStats != null && type - 1 >= 0 && type - 1 < buildingStats.Count &&
            level - 1 >= 0 && level - 1 < buildingStats[type-1].Count)
        {
            return buildingStats[type - 1][level - 1];
        }
        return null;
    }

    public BuildingStats GetRearmBuildingStats(int type)
    {
        // Rearm data is read from level 1 of the building type.
        return GetBuildingStats(type, 1);
    }

    public BoostStats GetBoostStats(int level)
    {
        if (boostStats != null && level - 1 >= 0 && level - 1 < boostStats.Count)
        {
            return boostStats[level - 1];
        }
        return null;
    }

    // load lists of items based on their unlock order, so that they can be easily displayed with headers
    private void FillTroopUnlockOrder(List <List<TroopStats>> sourceList ,ref List<TroopStats> orderedList, bool nectarTavern)
    {
        if (orderedList == null)
        {
            orderedList = new List<TroopStats>();
            for (int i = 1; i < sourceList.Count; i++)
            {
                for (int j = 0; j < sourceList.Count; j++)
                {
                    if (sourceList[j][0].GetUnlockOrder() == i && sourceList[j][0].IsTrainable())
                    {
                        if ((nectarTavern && sourceList[j][0].IsNectarTavernUnit()) || !nectarTavern && !sourceList[j][0].IsNectarTavernUnit())
                        {
                            orderedList.Add(sourceList[j][0]);
                            break;
                        }
                        
                    }
                }
            }
        }
    }

    public List<TroopStats> GetTroopStatsPerUnlockOrder(bool nectarTavern)
    {
        if (!nectarTavern)
        {
            if (IsNoTraingTimeEvent())
            {
                FillTroopUnlockOrder(troopStatsNoTraining, ref troopStatsPerUnlockOrderNoTraining, false);
                return troopStatsPerUnlockOrderNoTraining;
            }
            else
            {
                FillTroopUnlockOrder(troopStats, ref troopStatsPerUnlockOrder, false);
                return troopStatsPerUnlockOrder;
            }
        }
        else
        {
            // Tavern troops always come from the normal troop table.
            FillTroopUnlockOrder(troopStats, ref nectarTavernTroopStatsPerUnlockOrder, true);
            return nectarTavernTroopStatsPerUnlockOrder;
        }
    }

    private List<TroopStats> troopStatsUpgradeableOnly;

    /// <summary>
    /// Lists troops that cannot be trained but have a forge unlock level above zero, built once
    /// from the first-level entries and then cached.
    /// </summary>
    public List<TroopStats> GetUpgradeableOnlyTroopStats() {
        if (troopStatsUpgradeableOnly == null) {
            troopStatsUpgradeableOnly = new List<TroopStats>();
            var list = !IsNoTraingTimeEvent() ? troopStats : troopStatsNoTraining;
            for (int i = 0; i < list.Count; ++i) {
                var troopStat = list[i][0];
                if (!troopStat.IsTrainable() && troopStat.GetForgeUnlockLevel() > 0) {
                    troopStatsUpgradeableOnly.Add(troopStat);
                }
            }
        }

        return troopStatsUpgradeableOnly;
    }

    /// <summary>
    /// Builds, once, the achievement IDs sorted by order number 1..Count, taking the first
    /// achievement with each number; numbers outside that range are left out.
    /// </summary>
    public List<int> GetAchievementOrder() {
        if (orderAchievements == null) {
            orderAchievements = new List<int>();
            for (int i = 1 ; i <= achievementStats.Count ; i++) {
                for (int j = 0 ; j < achievementStats.Count ; j++) {
                    if (achievementStats[j][0].GetOrderNumber() == i) {
                        orderAchievements.Add(achievementStats[j][0].GetID());
                        break;
                    }
                }
            }
        }
        return orderAchievements;
    }

    public int GetAchievementType(int ID) {
        return achievementStats[ID][0].GetAchevementType();
    }

    public TroopStats GetTroopStats(int type)
    {
        // type is 1-based; this returns the first-level entry of that troop type, or null outside
        // the table.
        var stats = !IsNoTraingTimeEvent() ? troopStats : troopStatsNoTraining;
        if (stats != null && type - 1 >= 0 && type - 1 < stats.Count)
        {
            return stats[type - 1][0];
        }
        return null;
    }

    public HeroStats GetHeroStats(HeroStats.Type type)
    {
        // Indexed by the hero type's enum position.
        return heroStats[(int)type];
    }

    public List<HeroStats> GetHeroStats()
    {
        return heroStats;
    }

    public List<HeroThroneStats> GetHeroThroneStats()
    {
        return heroThroneStats;
    }

    /// <summary>
    /// Returns the first throne tier whose hero max level reaches the given level, or -1 when the
    /// level exceeds every tier.
    /// </summary>
    public int GetHeroThroneStatsIndexForLevel(int level)
    {
        for (int i = 0; i < heroThroneStats.Count; i++) {
            if(heroThroneStats[i].GetHeroMaxLevel() >= level) {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Computes the time for master training from level to targetLevel. Each throne tier covers
    /// MasterTrainingLevelIncrease levels and has a full-tier time. Within one tier, the time is
    /// the fraction of the tier covered. When the target is in a later tier, the rest of the
    /// current tier and the part reached in the next tier are each charged at their own tier's
    /// rate. With a step of 10, levels 7 to 13 cost 0.3 of tier 0's time plus 0.3 of tier 1's, and
    /// levels 2 to 5 cost 0.3 of tier 0's.
    /// </summary>
    public int GetHeroMasterTrainingTime(int level, int targetLevel)
    {
        int step = HeroStats.MasterTrainingLevelIncrease;
        int currentIndex = level / step;
        int targetIndex = targetLevel / step;
        if (currentIndex < targetIndex)
        {
            float leftoverCurrent = step - level % step;
            float leftoverTarget = targetLevel % step;
            // When no tier follows the current one, the part in the next tier adds nothing.
            return Mathf.RoundToInt(leftoverCurrent / step * heroThroneStats[currentIndex].GetTimeInSecondsToCompleteMaster()
                + (currentIndex + 1 < heroThroneStats.Count ? leftoverTarget / step * heroThroneStats[currentIndex + 1].GetTimeInSecondsToCompleteMaster() : 0));
        }
        return Mathf.RoundToInt((targetLevel - level) / (float)step * heroThroneStats[currentIndex].GetTimeInSecondsToCompleteMaster());
    }

    public List<SpecialAttackStats> GetSpecialAttackStats() {
        return specialAttackStats;
    }

    public SpecialAttackStats GetSpecialAttackStats(int specialAttackId)
    {
        // Returns null when the id is not below the list's count.
        if (specialAttackStats != null && specialAttackStats.Count > specialAttackId)
        {
            return specialAttackStats[specialAttackId];
        }

        return null;
    }

    public Dictionary<int, UpgradeStats> GetTroopUpgradeStats(int troopType)
    {
        // The same 1-based type rule; the returned dictionary is keyed by upgrade id.
        var stats = !IsNoTraingTimeEvent() ? upgradeStats : upgradeStatsNoTraining;
        if (stats != null && troopType - 1 >= 0 && troopType - 1 < stats.Count)
        {
            return stats[troopType - 1];
        }
        return null;
    }

    public UpgradeStats GetTroopUpgradeStats(int troopType, int upgradeId)
    {
        var stats = !IsNoTraingTimeEvent() ? upgradeStats : upgradeStatsNoTraining;
        if (stats != null && troopType - 1 >= 0 && troopType - 1 < stats.Count)
        {
            // A missing upgrade id yields null instead of a KeyNotFoundException.
            return !stats[troopType - 1].ContainsKey(upgradeId) ? null : stats[troopType - 1][upgradeId];
        }

        return null;
    }

    public int GetBuildingMaxQuantityAtTownhallLevel(int type, int townhallLevel)
    {
        // A missing table gives 0.
        return maxQuantityStats == null ? 0 : maxQuantityStats.GetMaxQuantity(type, townhallLevel);
    }

    public int GetBuildingMaxLevelAtTownhallLevel(int type, int townhallLevel)
    {
        return maxLevelStats == null ? 0 : maxLevelStats.GetMaxLevel(type, townhallLevel);
    }

    public List<TroopLevelStats.Level> GetTroopLevelStatsForType(int type)
    {
        return troopLevelStats == null ? null : troopLevelStats.GetTroopLevels(type);
    }

    public List<ShopStats> GetShopStatsForCategory(ShopStats.Category category)
    {
        // The category's enum position is the list index; an out-of-range category gives null.
        int index = (int)category;
        if (shopStats != null && index >= 0 && index < shopStats.Count)
        {
            return shopStats[index];
        }
        return null;
    }

    /// <summary>
    /// Scans every category in order; the first row with the shop id wins, and no match gives null.
    /// </summary>
    public ShopStats GetShopStatsByShopId(int shopId)
    {
        for (int i = 0 ; i < shopStats.Count ; i++)
        {
            for (int j = 0; j < shopStats[i].Count; j++)
            {
                if (shopStats[i][j].GetShopId() == shopId)
                {
                    return shopStats[i][j];
                }
            }
        }

        return null;
    }

    public ShopStats GetShopStatsByItemId(int itemId)
    {
        for (int i = 0; i < shopStats.Count; i++)
        {
            for (int j = 0; j < shopStats[i].Count; j++)
            {
                if (shopStats[i][j].GetItemID() == itemId)
                {
                    return shopStats[i][j];
                }
            }
        }

        return null;
    }

    public int GetGuildLeagueCount()
    {
        return guildLeagueStats.Count;
    }

    public GuildLeagueStats GetGuildLeagueStatsByType(int type)
    {
        // type is 1-based; 0 or a negative type maps to the first league.
        return guildLeagueStats[Mathf.Max(type - 1, 0)];
    }

    public List<GuildLeagueStats> GetGuildLeagueStats()
    {
        return guildLeagueStats;
    }

    /// <summary>
    /// Sums the league weights from startIndex to the end, then subtracts 0.003 for every league
    /// skipped, so startIndex 2 lowers the sum by 0.006.
    /// </summary>
    public float GetGuildLeagueStatsWeightSum(int startIndex = 0)
    {
        float weightSum = 0;
        for (int i = startIndex; i < guildLeagueStats.Count; i++)
        {
            weightSum += guildLeagueStats[i].GetWeight();
        }
        weightSum -= startIndex * 0.003f;
        return weightSum;
    }

    public List<CountriesStats> GetCountriesStats()
    {
        return countriesStats;
    }

    public string GetCountryName(int orderId)
    {
        return countriesStats[orderId].GetName();
    }

    public string GetCountryNameShort(int orderId)
    {
        return countriesStats[orderId].GetNameShort();
    }

    public int GetCountryId(int orderId)
    {
        return countriesStats[orderId].GetCountryId();
    }

    /// <summary>
    /// Returns the country's position in countriesStats; an unknown id returns 0, the same as the
    /// first country.
    /// </summary>
    public int GetCountryOrderId(int countryId)
    {
        for (int i = 0; i < countriesStats.Count; i++) {
            if(countriesStats[i].GetCountryId() == countryId)
                return i;
        }

        return 0;
    }

    public List<PlayerRankStats> GetPlayerRankStats()
    {
        return playerRankStats;
    }

    public OpenGraphStats GetOpenGraphStats()
    {
        return openGraphStats;
    }

    #region Geometry Functions

    public static Point ScreenToMap(Vector3 position)
    {
        Point mapPoint = new Point(0, 0);
        return ScreenToMap(position, ref mapPoint);
    }

    /// <summary>
    /// Inverts MapToScreen for footprints of size 0. The screen point is shifted by the same
    /// offsets (+2024, -53), and its isometric diagonals are then measured per tile: 96 pixels wide
    /// and 66 high. For tile (10, 4), MapToScreen gives (-1352, 251). Shifted, this is (672, 198),
    /// and 198/66 + 672/96 = 10 while 672/96 - 198/66 = 4.
    /// </summary>
    public static Point ScreenToMap(Vector3 position, ref Point mapPoint)
    {
        position.x += 2024.0f;
        position.y += -53.0f;

        float x = position.y / 66.0f + position.x / 96.0f;
        float y = position.x / 96.0f - position.y / 66.0f;

        // The int cast truncates toward zero, so negative coordinates are moved down by one first:
        // -0.5 becomes -1.5 and then tile -1 rather than tile 0.
        if (x < 0.0f)
        {
            x -= 1.0f;
        }
        if (y < 0.0f)
        {
            y -= 1.0f;
        }

        mapPoint.X = (int)x;
        mapPoint.Y = (int)y;

        return mapPoint;
    }

    public static Point ScreenToMapSafe(Vector3 position)
    {
        Point mapPoint = new Point(0, 0);
        return ScreenToMapSafe(position, ref mapPoint);
    }

    public static Point ScreenToMapSafe(Vector3 position, ref Point mapPoint)
    {
        ScreenToMap(position, ref mapPoint);
        // Clamps into the 42 × 42 map, 0..MAP_WIDTH-1.
        mapPoint.X = Mathf.Clamp(mapPoint.X, 0, 41);
        mapPoint.Y = Mathf.Clamp(mapPoint.Y, 0, 41);

        return mapPoint;
    }

    /// <summary>
    /// The same transform as ScreenToMap without truncation, giving fractional tile coordinates.
    /// </summary>
    public static Vector2 ScreenToMapVector(Vector3 position)
    {
        position.x += 2024.0f;
        position.y += -53.0f;
        return new Vector2(position.y / 66.0f + position.x / 96.0f, position.x / 96.0f - position.y / 66.0f);
    }

    public static Vector3 MapToScreen(int i, int j, int size)
    {
        return MapToScreen(i, j, size, true);
    }

    public static Vector3 MapToScreen(int i, int j, int size, bool updateZ)
    {
        // Each step in i or j moves 48 pixels horizontally; a step in i raises y by 33 and a step
        // in j lowers it by 33. Adding 48 × size moves the point to the centre of a size × size
        // footprint, which ScreenToMap reads as size/2 tiles further along both axes.
        float x = i * 48 + j * 48 + 48 * size - 2024;
        float y = -(j * 33) + i * 33 - -53;
        // Depth grows more negative as y falls, so objects lower on the screen get a smaller z.
        // With updateZ false, a fixed -0.001 is used.
        float z = updateZ ? -(1483.0f - y) / 1000.0f : -0.001f;
        return new Vector3(x, y, z);
    }

    /// <summary>
    /// Stays zero until ComputeMatrix runs, which GetInstance does when it first creates the
    /// instance; ScreenToWorld and WorldToScreen depend on it.
    /// </summary>
    private static Matrix4x4 worldMatrix = Matrix4x4.zero;

    /// <summary>
    /// Builds the isometric view rotation: 45 degrees about Z followed by -30 degrees about X. The
    /// product is rotateAroundX × rotateAroundZ, so a vector is turned about Z first. The result is
    /// written to a static field, so every call replaces the shared matrix.
    /// </summary>
    public void ComputeMatrix()
    {
        float angleZ = 45.0f * Mathf.Deg2Rad;
        float sinZ = Mathf.Sin(angleZ);
        float cosZ = Mathf.Cos(angleZ);

        Matrix4x4 rotateAroundZ = new Matrix4x4();
        rotateAroundZ.SetRow(0, new Vector4(cosZ, sinZ, 0, 0));
        rotateAroundZ.SetRow(1, new Vector4(-sinZ, cosZ, 0, 0));
        rotateAroundZ.SetRow(2, new Vector4(0, 0, 1, 0));
        rotateAroundZ.SetRow(3, new Vector4(0, 0, 0, 1));

        float angleX = -30.0f * Mathf.Deg2Rad;
        float sinX = Mathf.Sin(angleX);
        float cosX = Mathf.Cos(angleX);

        Matrix4x4 rotateAroundX = new Matrix4x4();
        rotateAroundX.SetRow(0, new Vector4(1, 0, 0, 0));
        rotateAroundX.SetRow(1, new Vector4(0, cosX, sinX, 0));
        rotateAroundX.SetRow(2, new Vector4(0, -sinX, cosX, 0));
        rotateAroundX.SetRow(3, new Vector4(0, 0, 0, 1));

        worldMatrix = rotateAroundX * rotateAroundZ;
    }

    public static Vector3 ScreenToWorld(Vector3 position)
    {
        // z is dropped before inverting, so only the screen plane is mapped back. The inverse is
        // recomputed on each call, and MultiplyVector ignores translation.
        position.z = 0;
        return worldMatrix.inverse.MultiplyVector(position);
    }

    public static Vector3 WorldToScreen(Vector3 position)
    {
        Vector3 result = worldMatrix.MultiplyVector(position);
        // z is replaced by the same depth rule as UpdateZPosition, computed from the input's y.
        result.z = -(1483.0f - position.y) / 1000.0f;
        return result;
    }

    /// <summary>
    /// Gives the position at time t on a ballistic arc from start to target that takes total time,
    /// with z as height. Horizontal velocity is constant. The vertical launch speed and gravity g
    /// are solved so the arc peaks exactly at height and lands on target.z at t = total: the peak
    /// rise a.z² / (2g) equals height - start.z, and the rise and fall times sum to total. height
    /// must be above start.z and not below target.z, or the divisions and the square root fail.
    /// </summary>
    public static Vector3 WorldFlyTowards(Vector3 start, Vector3 target, float height, float total, float t)
    {
        Vector3 a = (target - start) / total;
        a.z = 2.0f * (1 + Mathf.Sqrt((height - target.z) / (height - start.z))) * (height - start.z) / total;
        float g = 0.5f * a.z * a.z / (height - start.z);
        return start + a * t - new Vector3(0, 0, 0.5f * g * t * t);
    }

    public static bool IsInScreenOval(Vector2 center, float radius, Vector2 point)
    {
        // The oval is 33 pixels wide and 23 high per unit of radius, and a point on its edge
        // counts as inside.
        float width = radius * 33.0f;
        float height = radius * 23.0f;

        float relativeX = point.x - center.x;
        float relativeY = point.y - center.y;
        return relativeX * relativeX / (width * width) + relativeY * relativeY / (height * height) <= 1.0f;
    }

    public static bool IsInScreenOval(float center_x, float center_y, float radius, float point_x, float point_y)
    {
        float width = radius * 33.0f;
        float height = radius * 23.0f;

        float relativeX = point_x - center_x;
        float relativeY = point_y - center_y;
        return relativeX * relativeX / (width * width) + relativeY * relativeY / (height * height) <= 1.0f;
    }

    public static bool IsInMapCircle(int centerX, int centerY, int radius, int pointX, int pointY)
    {
        // The comparison is strict: with radius 3, a point exactly 3 tiles away is outside.
        return (pointX - centerX) * (pointX - centerX) + (pointY - centerY) * (pointY - centerY) < radius * radius;
    }

    public static bool IsInMapCircle(Vector2 center, float radiusSquared, int pointX, int pointY, bool melee = false)
    {
        // Measures to the centre of tile (pointX, pointY), half a tile in from its corner. Melee
        // ranges include the edge; others exclude it.
        float squaredDistance = (center.x - pointX - 0.5f) * (center.x - pointX - 0.5f) +
            (center.y - pointY - 0.5f) * (center.y - pointY - 0.5f);
        if(melee)
        {
            return squaredDistance <= radiusSquared;
        }

        return squaredDistance < radiusSquared;
    }

    public static Vector3 UpdateZPosition(Vector3 position)
    {
        position.z = -(1483.0f - position.y) / 1000.0f;
        return position;
    }

    public static bool IsInAngle(Vector2 direction, float angle, Vector2 point)
    {
        return WorldStats.IsInAngle(Vector2.zero, direction, angle, point);
    }

    public static bool IsInAngle(Vector2 center, Vector2 direction, float angle, Vector2 point)
    {
        // Vector2.Angle is unsigned, so angle is the half-width: 45 accepts points within a
        // 90-degree cone around direction.
        return Vector2.Angle(direction, point - center) <= angle;
    }
    #endregion Geometry Functions

    #region DateTimeAndConversion functions.
    /// <summary>
    /// Shows minutes and leftover seconds: 125000 ms gives "2{minutes_cut} 5{seconds_cut}". When
    /// the leftover seconds are 0, the seconds part is empty and the trailing space stays. The
    /// brace tokens are passed to LanguageDictionary.ConvertText.
    /// </summary>
    public static string ConvertMilisecondsToString(long miliseconds)
    {
        int seconds = (int)(miliseconds / 1000);
        int minutes = seconds / 60;
        if (minutes > 0)
        {
            return LanguageDictionary.Instance.ConvertText(
                +(minutes)
                + "{minutes_cut} "
                + ((seconds % 60) > 0 ? (seconds % 60) + "{seconds_cut}" : string.Empty)
                );
        }
        return LanguageDictionary.Instance.ConvertText(
                (seconds % 60) + "{seconds_cut}");
    }

    /// <summary>
    /// Shows only the two largest units starting from the first nonzero one: 90061 seconds is 1
    /// day, 1 hour and 1 minute and gives "1{days_short} 1{hours_short}".
    /// </summary>
    public static string ConvertSecondsToString(int seconds)
    {
        int minutes = seconds / 60;
        int hours = minutes / 60;
        int days = hours / 24;
        if (days > 0)
        {
            return LanguageDictionary.Instance.ConvertText(
                +(days)
                + "{days_short} "
                + ((hours % 24) > 0 ? (hours % 24) + "{hours_short}" : string.Empty)
                );
        }
        if (hours > 0)
        {
            return LanguageDictionary.Instance.ConvertText(
                +(hours)
                + "{hours_short} "
                + ((minutes % 60) > 0 ? (minutes % 60) + "{minutes_short}" : string.Empty)
                );
        }
        if (minutes > 0)
        {
            return LanguageDictionary.Instance.ConvertText(
                +(minutes)
                + "{minutes_short} "
                + ((seconds % 60) > 0 ? (seconds % 60) + "{seconds_short}" : string.Empty)
                );
        }
        return LanguageDictionary.Instance.ConvertText(
                (seconds % 60) + "{seconds_short}");
    }

    /// <summary>
    /// Like ConvertSecondsToString, but the minute case drops seconds and anything under a minute
    /// prints "&lt; 1{minutes_short}".
    /// </summary>
    public static string ConvertSecondsToShortString(int seconds)
    {
        int minutes = seconds / 60;
        int hours = minutes / 60;
        int days = hours / 24;
        if (days > 0)
        {
            return LanguageDictionary.Instance.ConvertText(
                +(days)
                + "{days_short} "
                + ((hours % 24) > 0 ? (hours % 24) + "{hours_short}" : string.Empty)
                );
        }
        if (hours > 0)
        {
            return LanguageDictionary.Instance.ConvertText(
                +(hours)
                + "{hours_short} "
                + ((minutes % 60) > 0 ? (minutes % 60) + "{minutes_short}" : string.Empty)
                );
        }
        if (minutes > 0)
        {
            return LanguageDictionary.Instance.ConvertText(
                +(minutes)
                + "{minutes_short}"
                );
        }
        return LanguageDictionary.Instance.ConvertText("< 1{minutes_short}");
    }
    /// <summary>
    /// Stops at hours: anything under an hour prints "&lt; 1{hours_short}".
    /// </summary>
    public static string ConvertSecondsToShortStringHours(int seconds)
    {
        int minutes = seconds / 60;
        int hours = minutes / 60;
        int days = hours / 24;
        if (days > 0)
        {
            return LanguageDictionary.Instance.ConvertText(
                +(days)
                + "{days_short} "
                + ((hours % 24) > 0 ? (hours % 24) + "{hours_short}" : string.Empty)
                );
        }
        if (hours > 0)
        {
            return LanguageDictionary.Instance.ConvertText(
                +(hours)
                + "{hours_short} "
                + ((minutes % 60) > 0 ? (minutes % 60) + "{minutes_short}" : string.Empty)
                );
        }
        return LanguageDictionary.Instance.ConvertText("< 1{hours_short}");
    }
    /// <summary>
    /// Always prints three consecutive units, zeros included: 3605 seconds gives "1{hours_short}
    /// 0{minutes_short}".
    /// </summary>
    public static string ConvertSecondsToStringDHM(int seconds)
    {
        int minutes = seconds / 60;
        int hours = minutes / 60;
        int days = hours / 24;
        if (days > 0)
        {
            return LanguageDictionary.Instance.ConvertText(
                new System.Text.StringBuilder().Append(days).Append("{days_short} ").Append(hours % 24).Append("{hours_short} ").Append(minutes % 60).Append("{minutes_short}").ToString()
                );
        }
        if (hours > 0)
        {
            return LanguageDictionary.Instance.ConvertText(
                new System.Text.StringBuilder().Append(hours).Append("{hours_short} ").Append(minutes % 60).Append("{minutes_short}").ToString()
                );
        }
        if (minutes > 0)
        {
            return LanguageDictionary.Instance.ConvertText(
                new System.Text.StringBuilder().Append(minutes).Append("{minutes_short} ").Append(seconds % 60).Append("{seconds_short}").ToString()
                );
        }
        return LanguageDictionary.Instance.ConvertText(
                new System.Text.StringBuilder().Append(seconds % 60).Append("{seconds_short}").ToString());
    }

    /// <summary>
    /// Hours are not wrapped into days, and the tokens are returned without ConvertText: 90061
    /// seconds gives "25{hours_short} 1{minutes_short} 1{seconds_short}".
    /// </summary>
    public static string ConvertSecondsToLongString(int seconds)
    {
        int minutes = seconds / 60;
        int hours = minutes / 60;
        var result = new System.Text.StringBuilder();
        return result.Append(hours).Append("{hours_short} ").Append(minutes % 60).Append("{minutes_short} ").Append(seconds % 60).Append("{seconds_short}").ToString();
    }

    /// <summary>
    /// Trees use the plain acceleration curve with no event discount. Other buildings use the
    /// building curve and then the acceleration discount from eventData.
    /// </summary>
    public static int GetPriceForAccelerationInSeconds(Building building, int seconds, EventData eventData = null, bool originally = false)
    {
        if (building.IsTree())
        {
            return GetPriceForAccelerationInSeconds(seconds);
        }

        return EventData.ApplyDiscount(EventData.Type.Discount_Acceleration, eventData, originally, GetPriceForBuildingAccelerationInSeconds(seconds));
    }

    /// <summary>
    /// A piecewise-linear gem cost through 15 minutes, 1 hour, 1 day and 1 week at 1, 20, 260 and
    /// 1000 gems, with anything up to 15 minutes free. The divisions are integer, so each segment
    /// charges one gem per whole step: 2700 / 19 = 142 seconds below an hour, 82800 / 240 = 345
    /// below a day, and 518400 / 740 = 700 beyond. 2000 seconds gives 1100 / 142 + 1 = 8. Past a
    /// week the last segment keeps extending.
    /// </summary>
    public static int GetPriceForBuildingAccelerationInSeconds(int seconds)
    {
        int[] stage = { 15 * 60/*15min*/, 3600 /*1h*/, 86400 /*24h*/, 604800  /*1 week*/};
        int[] gems = { 1, 20, 260, 1000 };

        int diff = 0;

        if (seconds <= stage[0])
        {
            diff = 0;
        }
        else if (seconds <= stage[1])
        {
            diff = Mathf.FloorToInt(((seconds - stage[0]) / ((stage[1] - stage[0]) / (gems[1] - gems[0])) + gems[0]));
        }
        else if (seconds <= stage[2])
        {
            diff = Mathf.FloorToInt(((seconds - stage[1]) / ((stage[2] - stage[1]) / (gems[2] - gems[1])) + gems[1]));
        }
        else
        {
            diff = Mathf.FloorToInt(((seconds - stage[2]) / ((stage[3] - stage[2]) / (gems[3] - gems[2])) + gems[2]));
        }

        return diff;
    }

    /// <summary>
    /// The same curve starting at one minute. 0 or less is free, up to 60 seconds costs 1, and the
    /// first segment's step is 3540 / 19 = 186 seconds, so 600 seconds gives 540 / 186 + 1 = 3.
    /// </summary>
    public static int GetPriceForAccelerationInSeconds(int seconds)
    {
        int[] stage = { 60 /*1 minute*/, 3600 /*1 hour*/, 86400 /*1 day*/, 604800  /*1 week*/};
        int[] gems = { 1, 20, 260, 1000 };

        int diff = 0;

        if (seconds < 0 || seconds == 0)
        {
            diff = 0;
        }
        else if (seconds <= stage[0])
        {
            diff = 1;
        }
        else if (seconds <= stage[1])
        {
            diff = Mathf.FloorToInt(((seconds - stage[0]) / ((stage[1] - stage[0]) / (gems[1] - gems[0])) + gems[0]));
        }
        else if (seconds <= stage[2])
        {
            diff = Mathf.FloorToInt(((seconds - stage[1]) / ((stage[2] - stage[1]) / (gems[2] - gems[1])) + gems[1]));
        }
        else
        {
            diff = Mathf.FloorToInt(((seconds - stage[2]) / ((stage[3] - stage[2]) / (gems[3] - gems[2])) + gems[2]));
        }

        return diff;
    }

    public static int GetPriceForCurrencyQuantityOld(int quantity)
    {
        // One gem plus one per full 500 units: 1200 gives 3.
        return 1 + quantity / 500;
    }

    /// <summary>
    /// Only nectar, beer and gold have a gem price; every other currency gives 0.
    /// </summary>
    public static int GetPriceForCurrencyQuantity(ShopStats.Currency currency, int quantity, AbTest.Group abGroup, EventData eventData = null, bool original = false)
    {
        if (currency == ShopStats.Currency.Nectar)
        {
            return GetPriceForNectarQuantity(quantity, abGroup, eventData, original);
        }
        else if (currency == ShopStats.Currency.Beer || currency == ShopStats.Currency.Gold)
        {
            return GetPriceForBeerGoldQuantity(currency, quantity, abGroup, eventData, original);
        }

        return 0;
    }

    /// <summary>
    /// Breakpoints of the piecewise-linear gem prices: a quantity of ranges[i] costs gems[i]. The
    /// AB arrays are the price points used when Feature.DiscoutedPrices is enabled for the player's
    /// group. GetCurrencyForGemsQuantity reads the standard arrays in reverse.
    /// </summary>
    private static int[] nectarCurrencyRanges = { 1, 4, 64, 512, 8388608 };
    private static int[] gemsForNectar = { 1, 4, 28, 126, 475420 };
	private static int[] gemsForNectarAB = { 1, 3, 20, 88, 332794 };

    private static int[] standardCurrencyRanges = { 300, 750, 1500, 3000, 7500, 15000, 22500, 180000, 300000, 1500000, 3000000, 30000000 };
    private static int[] gemsForStandardCurrency = { 1, 2, 3, 6, 14, 25, 35, 220, 300, 1200, 3000, 20000 };
	private static int[] gemsForStandardCurrencyAB = { 1, 2, 3, 6, 14, 25, 35, 220, 300, 900, 1650, 11000 };

    public static int GetPriceForNectarQuantity(int quantity, AbTest.Group abGroup, EventData eventData = null, bool original = false)
    {
        // Takes the nectar price from the AB or the standard table, then applies the nectar event
        // discount through EventData.ApplyDiscount.
        if (Feature.DiscoutedPrices.IsEnabled(abGroup))
        {
            return EventData.ApplyDiscount(EventData.Type.Discount_Nectar, eventData, original, countPriceForCurrencyQuantity(quantity, nectarCurrencyRanges, gemsForNectarAB));
        }

        return EventData.ApplyDiscount(EventData.Type.Discount_Nectar, eventData, original, countPriceForCurrencyQuantity(quantity, nectarCurrencyRanges, gemsForNectar));
    }

    public static int GetPriceForBeerGoldQuantity(ShopStats.Currency currency, int quantity, AbTest.Group abGroup, EventData eventData = null, bool original = false)
    {
        if (Feature.DiscoutedPrices.IsEnabled(abGroup))
        {
            // Beer and gold multiply by the discount factor from EventData.GetDiscount and
            // truncate, instead of calling ApplyDiscount.
            return (int)(EventData.GetDiscount(currency == ShopStats.Currency.Beer ? EventData.Type.Discount_Beer : EventData.Type.Discount_Gold, eventData, original) * countPriceForCurrencyQuantity(quantity, standardCurrencyRanges, gemsForStandardCurrencyAB));
        }

        return (int)(EventData.GetDiscount(currency == ShopStats.Currency.Beer ? EventData.Type.Discount_Beer : EventData.Type.Discount_Gold, eventData, original) * countPriceForCurrencyQuantity(quantity, standardCurrencyRanges, gemsForStandardCurrency));
    }

    /// <summary>
    /// Interpolates linearly between breakpoints with float division, then floors. Quantities up to
    /// the first range cost the first gem value, exact breakpoints return their table value, and
    /// past the last range the last segment is extended. For 5000 on the standard table the segment
    /// is 3000..7500 at 6..14 gems: 2000 / (4500 / 8) + 6 = 9.56, floored to 9.
    /// </summary>
    private static int countPriceForCurrencyQuantity(int quantity, int[] currencyRanges, int[] gemsForCurrency)
    {
        if (quantity < 0 || quantity == 0)
        {
            return 0;
        }
        if (quantity <= currencyRanges[0])
        {
            return gemsForCurrency[0];
        }

        int i = 1;

        for (; i < currencyRanges.Length; i++)
        {
            if (quantity == currencyRanges[i])
            {
                return gemsForCurrency[i];
            }
            else if (quantity < currencyRanges[i])
            {
                return Mathf.FloorToInt((quantity - currencyRanges[i - 1]) / ((currencyRanges[i] - currencyRanges[i - 1]) / ((float)(gemsForCurrency[i] - gemsForCurrency[i - 1]))) + gemsForCurrency[i - 1]);
            }
        }

        int lastIndex = currencyRanges.Length - 1;

        return Mathf.FloorToInt((quantity - currencyRanges[lastIndex - 1]) / ((currencyRanges[lastIndex] - currencyRanges[lastIndex - 1]) / ((float)(gemsForCurrency[lastIndex] - gemsForCurrency[lastIndex - 1]))) + gemsForCurrency[lastIndex - 1]);
    }

    // we take the same ranges for currency as for gem, so we can count it that way, but the ranges is shifted to the right
    public static int GetCurrencyForGemsQuantity(int quantity)
    {
        return countCurrencyForGemsQuantity(quantity, standardCurrencyRanges, gemsForStandardCurrency);
    }

    /// <summary>
    /// The inverse lookup, from gems to currency. Because the first gem entry is 1, any positive
    /// quantity equals or passes it at i = 0, so the i - 1 index used for interpolation is never
    /// negative. Past the last gem entry the last segment is extended.
    /// </summary>
    private static int countCurrencyForGemsQuantity(int quantity, int[] currencyRanges, int[] gemsForCurrency)
    {
        if (quantity < 0 || quantity == 0)
        {
            return 0;
        }

        int i = 0;
        for (; i < gemsForCurrency.Length; i++)
        {
            if (quantity == gemsForCurrency[i])
            {
                return currencyRanges[i];
            }
            else if (quantity < gemsForCurrency[i])
            {
                return Mathf.FloorToInt((quantity - gemsForCurrency[i - 1]) / ((gemsForCurrency[i] - gemsForCurrency[i - 1]) / ((float)(currencyRanges[i] - currencyRanges[i - 1]))) + currencyRanges[i - 1]);
            }
        }
        int lastIndex = gemsForCurrency.Length - 1;
        return Mathf.FloorToInt((quantity - gemsForCurrency[lastIndex - 1]) / ((gemsForCurrency[lastIndex] - gemsForCurrency[lastIndex - 1]) / ((float)(currencyRanges[lastIndex] - currencyRanges[lastIndex - 1]))) + currencyRanges[lastIndex - 1]);
    }

    public int GetPriceForArmyTemplate(List<ArmyTemplate> templates, bool postFactum = false)
    {
        // Shop row 60 holds the template price. With no existing template, FIRST_TEMPLATE_DISCOUNT
        // is taken off; with exactly 5 existing templates the price is 0; otherwise the full price
        // is paid. postFactum prices a template already added to the list by counting one fewer.
        ShopStats stats = GetShopStatsByShopId(60);

        int templateCount = templates.Count - (postFactum ? 1 : 0);
        float coeff = templateCount == 0 ? 1.0f - ArmyTemplate.FIRST_TEMPLATE_DISCOUNT : (templateCount == 5 ? 0.0f : 1.0f);

        return (int)(coeff * stats.GetPrice(null));
    }

    /// <summary>
    /// Sums the single-list price over each list in the dictionary.
    /// </summary>
    public int GetFullPriceForArmyTemplate(Dictionary<int, List<ArmyTemplate>> allTemplates, bool postFactum = false)
    {
        int result = 0;

        foreach (var templates in allTemplates.Values)
        {
            result += GetPriceForArmyTemplate(templates, postFactum);
        }

        return result;
    }

    /// <summary>
    /// Shop row 61's price is used as a fraction taken off the full price: 0.2 charges 80% of
    /// GetFullPriceForArmyTemplate.
    /// </summary>
    public int GetPriceForArmyTemplate(Dictionary<int, List<ArmyTemplate>> allTemplates, bool postFactum = false)
    {
        ShopStats stats = GetShopStatsByShopId(61);
        return (int)((1.0f - stats.GetPrice(null)) * GetFullPriceForArmyTemplate(allTemplates, postFactum));
    }

    /// <summary>
    /// Other currencies, such as real money, fall back to the user's currency symbol: EUR, GBP or
    /// "$".
    /// </summary>
    public static string GetCurrencyCharacter(ShopStats.Currency currency)
    {
        return currency == ShopStats.Currency.Beer ? beerChar.ToString() : currency == ShopStats.Currency.Gold ? goldChar.ToString() :
            currency == ShopStats.Currency.Nectar ? nectarChar.ToString() : currency == ShopStats.Currency.Gems ? gemChar.ToString() : currency == ShopStats.Currency.Crowns ? crownChar.ToString() :
                GameManager.userCurrency == "EUR" ? EURChar.ToString() : GameManager.userCurrency == "GBP" ? GBPChar.ToString() : "$";
    }

    /// <summary>
    /// Returns brace tokens for in-game currencies and the real-money symbol otherwise.
    /// </summary>
    public static string GetCurrencyText(ShopStats.Currency currency)
    {
        return currency == ShopStats.Currency.Beer ? "{beer}" : currency == ShopStats.Currency.Gold ? "{gold}" :
            currency == ShopStats.Currency.Nectar ? "{nectar}" : currency == ShopStats.Currency.Gems ? "{Gem}" : currency == ShopStats.Currency.Crowns ? "{Crown}" :
                GameManager.userCurrency == "EUR" ? EURChar.ToString() : GameManager.userCurrency == "GBP" ? GBPChar.ToString() : "$";
    }

    /// <summary>
    /// String.Format patterns keyed by the user's currency code; {0} receives the price text.
    /// </summary>
    public static Dictionary <string, string> currencyPriceFormat = new Dictionary<string, string>() {
        { "USD", "${0}" },
        { "EUR", "{0}" + EURChar.ToString() },
        { "GBP", "{0}" + GBPChar.ToString() },
        { "AED", "{0} UAED" },
        { "ARS", "${0}" },
        { "AUD", "${0}" },
        { "BGN", "{0} BL" },
        { "BND", "${0}" },
        { "BOB", "{0} $b" },
        { "BRL", "{0} R$" },
        { "CAD", "${0}" },
        { "CHF", "{0} CHF" },
        { "CLP", "${0}" },
        { "CNY", "{0} CNY" },
        { "COP", "${0}" },
        { "CZK", "{0} Kc" },
        { "DKK", "{0} kr" },
        { "EGP", "{0}" + GBPChar.ToString() },
        { "FJD", "${0}" },
        { "HKD", "{0} HK$" },
        { "HRK", "{0} kn" },
        { "HUF", "{0} Ft" },
        { "IDR", "{0} Rp" },
        { "ILS", "{0} IS" },
        { "INR", "{0} INR" },
        { "JPY", "{0} JPY" },
        { "KES", "{0} KSh" },
        { "KRW", "{0} KRW" },
        { "MAD", "{0} MAD" },
        { "MXN", "${0}" },
        { "MYR", "{0} RM" },
        { "NOK", "{0} kr" },
        { "NZD", "${0}" },
        { "PEN", "{0} S/." },
        { "PHP", "{0} PHP" },
        { "PKR", "{0} Rs" },
        { "PLN", "{0} zł" },
        { "RON", "{0} kr" },
        { "RSD", "{0} RSD" },
        { "RUB", "{0} ру" },
        { "SAR", "{0} SAR" },
        { "SEK", "{0} kr" },
        { "SGD", "${0}" },
        { "THB", "{0} THB" },
        { "TWD", "{0} NT$" },
        { "UAH", "{0} UAH" },
        { "VEF", "{0} Bs." },
        { "VND", "{0} VND" }
    };

    private static List<string> currenciesDefinedInProducts = new List<string>() { "USD", "GBP", "EUR" };

    public static string GetCurrencyCharacterAndPrice(ShopStats.Currency currency, float price)
    {
        // Real-money prices use the user's currency pattern and are divided by
        // userCurrencyExchangeRate unless the currency is in currenciesDefinedInProducts. An
        // unknown currency code falls back to "$" with the unconverted price. Other currencies
        // print the price followed by their glyph.
        return currency == ShopStats.Currency.Money ? (currencyPriceFormat.ContainsKey(GameManager.userCurrency) ? String.Format(currencyPriceFormat[GameManager.userCurrency], PriceToString(price / (currenciesDefinedInProducts.Contains(GameManager.userCurrency) ? 1 : GameManager.userCurrencyExchangeRate))) : "$" + PriceToString(price)) : 
            PriceToString(price) + GetCurrencyCharacter(currency);
    }

    public static string PriceToString(float val)
    {
        // Floors and appends ".99": both 4.5 and 4.0 give "4.99".
        return Mathf.FloorToInt(val) + ".99";
    }

    public static int GetNextBuilderHousePrice(Player player, ShopStats builderShopStat)
    {
        // With at least two builder slots and no builder token, this costs the base price times
        // one less than the slot count, so 3 slots at 250 give 500; otherwise it is 0.
        return (int)((player.GetBuildersMaxCount() >= 2 && player.builderToken <= 0) ? (player.GetBuildersMaxCount() - 1) * builderShopStat.GetPrice(null) : 0);
    }

    public static int GetPreviousBuilderHousePrice(Player player, ShopStats builderShopStat)
    {
        // The same rule applied one slot earlier: the price of the purchase that produced the
        // current slot count.
        return (int)((player.GetBuildersMaxCount() - 1 >= 2 && player.builderToken <= 0) ? (player.GetBuildersMaxCount() - 2) * builderShopStat.GetPrice(null) : 0);
    }

    /// <summary>
    /// Parses components from 0 to 255 separated by 'x'. Fewer than three parts give white, three
    /// give an opaque color, and a fourth sets alpha; parts after the fourth are ignored.
    /// "255x128x0" gives (1, 0.502, 0).
    /// </summary>
    public static Color GetColorFromString(string colorSerialized)
    {
        char[] delimiter = new char[1] { 'x' };
        string[] colors = colorSerialized.Split(delimiter);
        if (colors.Length < 3)
        {
            return Color.white;
        }
        else if (colors.Length < 4)
        {
            return new Color(ParseInt(colors[0]) / 255f, ParseInt(colors[1]) / 255f, ParseInt(colors[2]) / 255f);
        }
        else
        {
            return new Color(ParseInt(colors[0]) / 255f, ParseInt(colors[1]) / 255f, ParseInt(colors[2]) / 255f, ParseInt(colors[3]) / 255f);
        }


    }

    public static string GetTimeStringShort(DateTime date)
    {
        return CheckAndChangeTimeToProperFormat(date.Hour) + ":" + CheckAndChangeTimeToProperFormat(date.Minute);
    }

    public static string GetTimeStringLong(DateTime date)
    {
        return CheckAndChangeTimeToProperFormat(date.Day) + "." + CheckAndChangeTimeToProperFormat(date.Month) + " " + CheckAndChangeTimeToProperFormat(date.Hour) + ":" + CheckAndChangeTimeToProperFormat(date.Minute);
    }

    private static string CheckAndChangeTimeToProperFormat(int time)
    {
        // Integer division by 10 is 0 only for 0..9, which gain a leading zero, so hour 9 and
        // minute 5 print "09:05".
        if (time / 10 == 0)
            return "0" + time;
        return time.ToString();
    }

    /// <summary>
    /// Expects six colon-separated fields, year:month:day:hour:minute:second. Date fields use
    /// int.Parse; time fields use ParseInt, so a decimal part is dropped. The ticks come from
    /// DateToTicks plus TimeToTicks, so the DateTime has Unspecified kind. A null string returns
    /// DateTime.UtcNow.
    /// </summary>
    public static DateTime ParseDateTime(string datetime)
    {
        if (datetime != null)
        {
            string[] times = datetime.Split(':');
            long ticks = WorldStats.DateToTicks(int.Parse(times[0]), int.Parse(times[1]), int.Parse(times[2])) + WorldStats.TimeToTicks(ParseInt(times[3]), ParseInt(times[4]), ParseInt(times[5]));
            return new DateTime(ticks);
        }
        return DateTime.UtcNow;
    }

    /// <summary>
    /// Days from the start of the year to the end of the given month: month 0 gives 0, and month 12
    /// gives 365 or 366. The leap day follows the Gregorian rule (divisible by 4, except centuries
    /// not divisible by 400) and counts only after February, so month 2 in a leap year gives 60.
    /// </summary>
    public static int MonthToDays(int year, int month)
    {
        int leapDay = 0;
        int days = 0;

        if (year % 4 == 0)
        {
            if (year % 100 != 0 || year % 100 == 0 && year % 400 == 0)
            {
                leapDay = 1;
            }
        }

        switch (month)
        {
            case 0:
                return 0;
            case 1:
                days = 31;
                break;
            case 2:
                days = 31 + 28;
                break;
            case 3:
                days = 31 + 28 + 31;
                break;
            case 4:
                days = 31 + 28 + 31 + 30;
                break;
            case 5:
                days = 31 + 28 + 31 + 30 + 31;
                break;
            case 6:
                days = 31 + 28 + 31 + 30 + 31 + 30;
                break;
            case 7:
                days = 31 + 28 + 31 + 30 + 31 + 30 + 31;
                break;
            case 8:
                days = 31 + 28 + 31 + 30 + 31 + 30 + 31 + 31;
                break;
            case 9:
                days = 31 + 28 + 31 + 30 + 31 + 30 + 31 + 31 + 30;
                break;
            case 10:
                days = 31 + 28 + 31 + 30 + 31 + 30 + 31 + 31 + 30 + 31;
                break;
            case 11:
                days = 31 + 28 + 31 + 30 + 31 + 30 + 31 + 31 + 30 + 31 + 30;
                break;
            case 12:
                days = 31 + 28 + 31 + 30 + 31 + 30 + 31 + 31 + 30 + 31 + 30 + 31;
                break;
        }

        if (month > 1)
        {
            days += leapDay;
        }
        return days;
    }

    public static int MillisecondsToDays(long milliseconds)
    {
        // Integer division truncates toward zero, so negative spans round toward zero rather than
        // down.
        return (int)(milliseconds / 86400000);
    }

    public static int MillisecondsToSeconds(long milliseconds)
    {
        return (int)(milliseconds / 1000);
    }

    public static int MillisecondsToHours(long milliseconds)
    {
        return (int)(milliseconds / 3600000);
    }

    public static long HourToMiliseconds(int hours)
    {
        // The multiplication is done in int before widening, so hours above 596 exceed int range.
        return hours * 3600000;
    }

    public static int MillisecondsToMinutess(long milliseconds)
    {
        return (int)(milliseconds / 60000);
    }

    public static long DaysToTicks(int days)
    {
        return days * WorldStats.oneDayInTick;
    }

    /// <summary>
    /// Counts days from the origin of DateTime.Ticks: 365 per prior year, plus every fourth year,
    /// minus every hundredth, plus every four-hundredth. It then adds the days before the month
    /// from MonthToDays(year, month - 1) and day - 1. For a valid date this equals the Ticks of new
    /// DateTime(year, month, day).
    /// </summary>
    public static long DateToTicks(int year, int month, int day)
    {
        int daysInPriorYears = (year - 1) * 365;
        int yearsDivisibleBy4 = (year - 1) / 4;
        int yearsDivisibleBy100 = (year - 1) / 100;
        int daysWithCenturyRule = daysInPriorYears + yearsDivisibleBy4 - yearsDivisibleBy100;
        int yearsDivisibleBy400 = (year - 1) / 400;
        int daysBeforeYear = daysWithCenturyRule + yearsDivisibleBy400;
        int daysBeforeMonth = MonthToDays(year, month - 1);
        int dayNumber = daysBeforeYear + daysBeforeMonth + day;
        int daysBeforeDate = dayNumber - 1;
        return daysBeforeDate * oneDayInTick;
    }

    public static long TimeToTicks(int hour, int minute, int second)
    {
        // The parentheses are evaluated in int, so the long factor applies only after the seconds
        // total is formed; a day's worth of seconds fits easily.
        return (hour * 3600 + minute * 60 + second) * 10000000L;
    }

    public enum TimeConversionApproximation
    {
        Round,
        Floor,
        Ceil,
    }

    /// <summary>
    /// Converts seconds to fixed-update steps using the current Time.fixedDeltaTime, never less
    /// than 1. At 0.02 s, 0.045 s is 2.25 steps: Round and Floor give 2 and Ceil gives 3; 0.01 s
    /// gives 1 in every mode.
    /// </summary>
    public static long SecondsToFrameNumbers(float sec, TimeConversionApproximation approx = TimeConversionApproximation.Round)
    {
        float frameNumber = sec / Time.fixedDeltaTime;
        if(approx == TimeConversionApproximation.Round)
        {
            return Math.Max(1,(long)Mathf.RoundToInt(frameNumber));

        }
        else if(approx == TimeConversionApproximation.Floor)
        {
            return Math.Max(1, (long)Mathf.FloorToInt(frameNumber));

        }
        else
        { 
            return Math.Max(1, (long)Mathf.CeilToInt(frameNumber));
        }
    }

    #endregion DateTimeAndConversion functions.

    #region PvpRules
    /// <summary>
    /// Indexed by townhall level minus one, for levels 1..15.
    /// </summary>
    private static int[] pvpMatchCost = { 15, 75, 110, 170, 250, 350, 550, 750, 1000, 1500, 2000, 2500, 3000, 3500, 4000 };
    private static float[] pvpLootRatio = { 0.1f, 0.2f, 0.7f, 0.9f, 1.0f, 1.1f, 1.3f, 1.6f, 2.0f, 2.5f };

    /// <summary>
    /// Returns -1 for townhall levels outside 1..15.
    /// </summary>
    public static int GetPriceForNextOpponent(int townhallLevel)
    {
        if (townhallLevel - 1 >= 0 && townhallLevel - 1 < pvpMatchCost.Length)
        {
            return pvpMatchCost[townhallLevel - 1];
        }
        return -1;
    }

    public static float GetLootRatioFromTownhallLevelDiff(int townhallLevelDefender, int townhallLevelAttacker)
    {
        // The level difference is clamped to -4..4 and shifted to an index. A defender two levels
        // above the attacker reads index 6, ratio 1.3; equal levels read index 4, ratio 1.0.
        int diff = townhallLevelDefender - townhallLevelAttacker;
        diff = diff > 4 ? 4 : (diff < -4 ? -4 : diff);
        return pvpLootRatio[diff + 4];
    }
    #endregion PvpRules

    #region Global Tools

    /* Format the resource in number with a space every 3 digits */
    public static string AddSpacesForBigNumbers(long number)
    {
        return AddSpacesForBigNumbers(number.ToString());
    }

    /// <summary>
    /// Only strings longer than four characters are grouped. Spaces go in from the right every
    /// three characters, so "12345" becomes "12 345" while "1234" stays.
    /// </summary>
    public static string AddSpacesForBigNumbers(string number)
    {
        if (number.Length > 4)
        {
            for (int i = number.Length - 3; i > 0; i -= 3)
            {
                number = number.Insert(i, " ");
            }
        }
        return number;
    }

    /// <summary>
    /// Billions keep a decimal part via float division, trimmed to at least three characters:
    /// 1,234,567,890 gives "1.23 B" and 123,456,789,012 gives "123 B". Millions and thousands use
    /// integer division and so truncate: 1,234,567 gives "1 M" and 2500 gives "2 K". Negative
    /// numbers get a leading "-".
    /// </summary>
    public static string ShortenBigNumber(long number)
    {
        string result = string.Empty;

        if (number < 0)
        {
            result += "-";
            number *= -1;
        }

        if (number >= 1000000000)
        {
            result += RemoveFloatPartWithMinDigitNumberGiven(((float)(number / 1000000000.0f)).ToString(), 3) + " B";
        }
        else if (number >= 1000000)
        {
            result += RemoveFloatPart((number / 1000000).ToString()) + " M";
        }
        else if (number >= 1000)
        {
            result += RemoveFloatPart((number / 1000).ToString()) + " K";
        }
        else
        {
            result += RemoveFloatPart(number.ToString());
        }

        return result;
    }

    public static long ParseLong(string source)
    {
        // Cuts the string at the first '.' when it is not the first character, then parses, so
        // "12.9" gives 12. A string starting with '.' reaches long.Parse unchanged.
        return long.Parse(source.IndexOf('.') > 0 ? source.Substring(0, source.IndexOf('.')) : source);
    }

    public static int ParseInt(string source)
    {
        return int.Parse(source.IndexOf('.') > 0 ? source.Substring(0, source.IndexOf('.')) : source);
    }

    public static string RemoveFloatPartWithMinDigitNumberGiven(string rawNumber, int minDigits)
    {
        int pointIndex = rawNumber.IndexOf('.');
        // Keeps the integer part, but when that part is shorter than minDigits it keeps minDigits
        // + 1 characters, counting the point: "1.2345" with 3 gives "1.23" and "123.4" gives
        // "123".
        return pointIndex > 0 ? rawNumber.Substring(0, Mathf.Max(minDigits + (pointIndex >=  minDigits ? 0 : 1), pointIndex)) : rawNumber;
    }

    public static string RemoveFloatPart(string rawNumber)
    {
        return rawNumber.IndexOf('.') > 0 ? rawNumber.Substring(0, rawNumber.IndexOf('.')) : rawNumber;
    }

    /// <summary>
    /// The Replace methods swap a table at runtime. Featured-set lookups pick up a new item set
    /// list on their next call, because each runs CalculateCurrentEndOfSet.
    /// </summary>
    public void ReplaceDefScoreStats(List<DefScoreMMStats> newStats)
    {
        defensiveScoreStats = newStats;
    }

    public void ReplaceItemSetStats(List<ItemSetStats> newStats)
    {
        itemSetStats = newStats;
    }

    public void ReplaceHelpTextsData(HelpTextsData newData)
    {
        helpTextsData = newData;
    }

    public RegainTroopsMaxBeer GetRegainTroopsMaxBeer()
    {
        return regainTroopsMaxBeer;
    }

    public RegainTroopsStats GetRegainTroopsStats()
    {
        return regainTroopsStats;
    }

    public List<PremadeItem>[,] GetListOfPremadesItems()
    {
        return listOfPremadesItems;
    }

    public List<PremadeItemsModsStats> GetPremadeItemsModsStats()
    {
      
        return premadeItemsModsStats;

    }

    public float GetPremadeItemBonusMod(HeroStats.Type heroType, HeroStats.BonusType bonusType)
    {
        // Indexed by the hero type's enum position.
        return premadeItemsModsStats[(int)heroType].GetBonusMod(bonusType);
    }

    public static long GetGuildXpNeededForLevel(int level) {
        long currentXpNeeded = 0;

        // 1000 times the sum of squares 1² .. (level - 1)², so level 3 needs 1000 × (1 + 4) =
        // 5000. The product is computed in int before being stored in the long, so it exceeds int
        // range from level 103.
        currentXpNeeded = (level - 1) * level * ((level - 1) * 2 + 1) * 1000 / 6;

        return currentXpNeeded;
    }


    #endregion Global Tools.

	/// <summary>
	/// Rebuilds the map from the BundleInfo string in PlayerPrefs, replacing any earlier map.
	/// Dictionary.Add throws if two entries share a name.
	/// </summary>
	public static void InitBundleInfo() {
        bundleInfo = new Dictionary<string, BundleInfo>();

        List<BundleInfo> infos = BundleInfo.DeserializeBundelInfos(PlayerPrefs.GetString("BundleInfo"));
        if (infos != null) {
            foreach (var item in infos) {
                bundleInfo.Add(item.Name, item);
            }
        }
    }

    /// <summary>
    /// A name missing from the map triggers a reload from PlayerPrefs before the lookup gives up.
    /// </summary>
    public string GetBundleInfoURL(string name) {
        if (bundleInfo == null || !bundleInfo.ContainsKey(name)) {
            InitBundleInfo();
        }
        if (!bundleInfo.ContainsKey(name)) {
            return string.Empty; // an asset in no bundle (id -1): DownloadAssetPrefab gives it up
        }
        return bundleInfo[name].Url;
    }

    /// <summary>
    /// Also reloads on a miss, but indexes directly, so a name that is still missing throws
    /// KeyNotFoundException.
    /// </summary>
    public BundleInfo GetBundleInfo(string name) {
        if (bundleInfo == null || !bundleInfo.ContainsKey(name)) {
            InitBundleInfo();
        }
        return bundleInfo[name];
    }

    /// <summary>
    /// Replaces the tables with versions parsed from text assets in dataBundle and also reloads the
    /// language dictionary. Tables are assigned one by one, so if a load throws partway, the
    /// exception is logged, false is returned, and the tables assigned before the failure stay
    /// replaced. Without a bundle it returns false and changes nothing.
    /// </summary>
    public bool ReadDataFromAssetBundle()
    {
        if (dataBundle != null)
        {
            try
            {
                troopStats = TroopStats.Load((dataBundle.Load("TroopStats") as TextAsset).text);
                troopStatsNoTraining = TroopStats.Load((dataBundle.Load("TroopStats-No_Training") as TextAsset).text);

                heroStats = HeroStats.Load((dataBundle.Load("HeroStats") as TextAsset).text, troopStats);
                specialAttackStats = SpecialAttackStats.Load((dataBundle.Load("SpecialAttackStats") as TextAsset).text);
                buildingStats = BuildingStats.Load((dataBundle.Load("BuildingStats") as TextAsset).text);
                boostStats = BoostStats.Load((dataBundle.Load("BoostStats") as TextAsset).text);
                shopStats = ShopStats.Load((dataBundle.Load("ShopStats") as TextAsset).text);
                maxLevelStats = MaxLevelStats.Load((dataBundle.Load("MaxLevelStats") as TextAsset).text);
                maxQuantityStats = MaxQuantityStats.Load((dataBundle.Load("MaxQuantityStats") as TextAsset).text);
                upgradeStats = UpgradeStats.Load((dataBundle.Load("UpgradeStats") as TextAsset).text);
                upgradeStatsNoTraining = UpgradeStats.Load((dataBundle.Load("UpgradeStats-No_Training") as TextAsset).text);

                experienceStats = ExperienceStats.Load((dataBundle.Load("ExperienceStats") as TextAsset).text);

                achievementStats = AchievementStats.Load((dataBundle.Load("AchievementsStats") as TextAsset).text);

                leagueStats = LeaguesStats.Load((dataBundle.Load("LeagueStats") as TextAsset).text);

                honorStats = HonorStats.Load((dataBundle.Load("HonorStats") as TextAsset).text);

                guildDonationStats = GuildDonationStats.Load((dataBundle.Load("GuildDonationStats") as TextAsset).text);

                warBucketsStats = WarBucketsStats.Load((dataBundle.Load("WarBucketsStats") as TextAsset).text);

                heroThroneStats = HeroThroneStats.Load((dataBundle.Load("HeroThroneStats") as TextAsset).text);

                itemRarityStats = ItemRarityStats.Load((dataBundle.Load("ItemRarityStats") as TextAsset).text);

                itemSetStats = ItemSetStats.Load((dataBundle.Load("ItemSetStats") as TextAsset).text);

                itemAttributesStats = ItemAttributesStats.Load((dataBundle.Load("ItemAttributesStats") as TextAsset).text);

                itemGemCraftingStats = ItemGemCraftingStats.Load((dataBundle.Load("ItemGemCraftingStats") as TextAsset).text);

                itemPriceStats = ItemPriceBasedOnHeroLevelStats.Load((dataBundle.Load("ItemPriceBasedOnHeroLevelStats") as TextAsset).text);

                uncategorizedStats = UncategorizedStats.Load((dataBundle.Load("UncategorizedStats") as TextAsset).text);

                defensiveScoreStats = DefScoreMMStats.Load((dataBundle.Load("DefensiveScoreStats") as TextAsset).text);

                onlineBonusStats = OnlineBonusStats.Load((dataBundle.Load("OnlineBonusStats") as TextAsset).text);

                regainTroopsStats = RegainTroopsStats.Load((dataBundle.Load("RegainTroopsStats") as TextAsset).text);
                regainTroopsMaxBeer = RegainTroopsMaxBeer.Load((dataBundle.Load("RegainTroopsMaxBeer") as TextAsset).text);

                helpTextsData = HelpTextsData.Load((dataBundle.Load("HelpTextsData") as TextAsset).text);

                LanguageDictionary.Instance.Load((dataBundle.Load("Dictionary") as TextAsset).text);

                // Guild wars stats start from an empty object and are filled by two loads, general
                // stats first and then difficulty stats.
                guildWarsStats = new GuildWarsStats();
                guildWarsStats = GuildWarsStats.Load(guildWarsStats, (dataBundle.Load("GuildWarsStats") as TextAsset).text, GuildWarsStats.GENERAL_STATS);
                guildWarsStats = GuildWarsStats.Load(guildWarsStats, (dataBundle.Load("GuildWarsDifficultyStats") as TextAsset).text, GuildWarsStats.DIFFICULTY_STATS);

                artifactStats = ArtifactStats.Load((dataBundle.Load("ArtifactStats") as TextAsset).text);
				// The same ArtifactSpecialStats asset is parsed twice, once keyed by id and once
				// grouped per artifact type.
				artifactSpecialStatsV01 = ArtifactSpecialStats.LoadV01((dataBundle.Load("ArtifactSpecialStats") as TextAsset).text);
				artifactSpecialStatsV02 = ArtifactSpecialStats.LoadV02((dataBundle.Load("ArtifactSpecialStats") as TextAsset).text);
				artifactRarityStats = ArtifactRarityStats.Load((dataBundle.Load("ArtifactRarityStats") as TextAsset).text);
				artifactPriceStats = ArtifactPriceStats.Load((dataBundle.Load("ArtifactPriceStats") as TextAsset).text);

                // Premade items start from an empty grid, then legendary items and special items
                // are added to it.
                listOfPremadesItems = PremadeItem.InitParsedData();
                listOfPremadesItems = PremadeItem.Load(listOfPremadesItems, (dataBundle.Load("PremadeItems") as TextAsset).text, PremadeItem.LEGENDARY_ITEMS);
                listOfPremadesItems = PremadeItem.Load(listOfPremadesItems, (dataBundle.Load("PremadeSpecialItems") as TextAsset).text, PremadeItem.SPECIAL_ITEMS);
                tutorialCommands = TutorialEngine.Load((dataBundle.Load("TutorialScript") as TextAsset).text);
				premadeItemsModsStats = PremadeItemsModsStats.Load((dataBundle.Load("PremadeSpecialItemsMods") as TextAsset).text);

                guildLeagueStats = GuildLeagueStats.Load((dataBundle.Load("GuildLeagueStats") as TextAsset).text);
                countriesStats = CountriesStats.Load((dataBundle.Load("CountriesStats") as TextAsset).text);
                playerRankStats = PlayerRankStats.Load((dataBundle.Load("PlayerRankStats") as TextAsset).text);

                troopLevelStats = TroopLevelStats.Load((dataBundle.Load("TroopLevelStats") as TextAsset).text);

                assetBundlesStats = AssetBundlesStats.Load((dataBundle.Load("AssetBundlesStats") as TextAsset).text);

                // Recomputed because itemSetStats was just replaced.
                ChosenSetOfferId = GetFeaturedItemSetID(0);

                // Unload(false) frees the bundle but keeps the text assets already loaded from it.
                // The field is cleared, so a later call returns false.
                dataBundle.Unload(false);
                dataBundle = null;

                return true;
            }
            catch (Exception e)
            {
                GameManager.Instance.SendExceptionLog(e, "ReadDataFromAssetBundle");
                return false;
            }
        } else {
            return false;
        }
    }

    /// <summary>
    /// Unload(true) also destroys every object loaded from the bundles.
    /// </summary>
    public void UnloadBundles()
    {
        if (dataBundle != null)
        {
            dataBundle.Unload(true);
        }
        if (mapBundle != null)
        {
            mapBundle.Unload(true);
        }
    }

    public string GetVersionFolder()
    {
        return GameManager.GetCDNUrl() + "versions/";
    }

    private List<Command> tutorialCommands = new List<Command>();

    /// <summary>
    /// Returns a copy, so callers can change the list without altering the stored script.
    /// </summary>
    public List<Command> GetTurorialCommands()
    {
        return new List<Command>(tutorialCommands);
    }

    public TextAsset GetMap(string mapName)
    {
        // mapBundle must already be loaded; the map is read from it as a text asset by name.
        return mapBundle.Load(mapName) as TextAsset;
    }
    public delegate int CompareDelegate<t1>(t1 obj);
    /// <summary>
    /// Orders by checker value from high to low, with nulls last: a null a with a non-null b gives
    /// 1, and Compare returns 1 when a is smaller.
    /// </summary>
    public static int CompareObject<T>(T a, T b, CompareDelegate<T> checker)
    {
        int? cmp = CompareNull(a, b);
        return (cmp == null ? Compare(checker(a), checker(b)) : cmp.Value);
    }

    public static int? CompareNull(object a, object b)
    {
        if (a == null)
        {
            return (b == null ? 0 : 1);
        }
        else if (b == null)
        {
            return -1;
        }

        return null;
    }

    public static int Compare(int a, int b)
    {
        // An inverted comparison: a smaller a returns 1, so sorting with it puts larger values
        // first.
        return (a == b ? 0 : (a <= b ? 1 : -1));
	}
}
}
