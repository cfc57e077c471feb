/*
 * Holds analytics event names and parameter keys, along with the Send entry points. Because both
 * Send overloads are conditional on a scripting symbol, any call to them is dropped where that
 * symbol is undefined. That includes evaluating the arguments, so building the parameters
 * dictionary at a call site costs nothing there. Callers are expected to build a parameters
 * dictionary from the public PARAM_ keys and pass it with an EVENT_ name.
 */
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Delta DNA events are wrapped here.
/// Send methods are compiled in only with the scripting symbol "______DELTA_DNA".
/// </summary>
public static class DDNAEvent
{
    /// <summary>
    /// Passed only to the second Send overload, to pick between a basic and a full parameter set.
    /// </summary>
    public enum ParamSet
    {
        Basic,
        Full
    }

    public const string EVENT_LOGGED_IN = "loggedIn";
    public const string EVENT_HERO_UNLOCKED = "heroUnlocked";
    public const string EVENT_HERO_USED = "heroUsed";
    public const string EVENT_ITEM_CRAFTED = "itemCrafted";
    public const string EVENT_ITEM_EQUIPPED = "itemEquipped";
    public const string EVENT_ITEM_SOLD = "itemSold";
    public const string EVENT_ITEM_STORED = "itemStored";
    public const string EVENT_TROOP_USED = "troopUsed";
    public const string EVENT_BATTLE_SUMMARY = "battleSummary";
    public const string EVENT_NEXT_BATTLE = "nextBattle";
    public const string EVENT_ASSET_BUNDLE_PROGRESS = "assetBundleProgress";
    /// <summary>
    /// The constant's name differs from the event string it sends, which is "transaction".
    /// </summary>
    public const string EVENT_BUY_GEMS = "transaction";

    /// <summary>
    /// These player-level keys are private, so only this class can add them; the public keys below
    /// are for callers building the parameters dictionary.
    /// </summary>
    private const string PARAM_PLAYER_ID = "playerID";
    private const string PARAM_DAYS_PLAYED = "daysPlayed";
    private const string PARAM_GEMS_STORED = "gemsStored";
    private const string PARAM_GUILDED = "guilded";
    private const string PARAM_TH_LEVEL = "townhallLevel";
    private const string PARAM_LEVEL = "userLevel";
    private const string PARAM_LOCALE = "locale";
    public const string PARAM_GAME_CURRENCY = "gameCurrency";
    public const string PARAM_HERO_TYPE = "heroType";
    public const string PARAM_IN_ADVENTURE = "inAdventure";
    public const string PARAM_ITEM_LEVEL = "itemLevel";
    public const string PARAM_ITEM_RARITY = "itemRarity";
    public const string PARAM_ITEM_SET = "itemSet";
    public const string PARAM_ITEM_SET_COUNT = "itemSetCount";
    public const string PARAM_TROOP_TYPE = "troopType";
    public const string PARAM_TROOP_COUNT_USED = "troopCountUsed";
    public const string PARAM_TROOP_TOTAL = "troopTotal";
    public const string PARAM_GOLD_LOOTED = "goldLooted";
    public const string PARAM_BEER_LOOTED = "beerLooted";
    public const string PARAM_NECTAR_LOOTED = "nectarLooted";
    public const string PARAM_CROWNS_AWARDED = "crownsAwarded";
    public const string PARAM_WAR_POINTS_AWARDED = "warPointsAwarded";
    public const string PARAM_DAMAGE_DONE = "damageDone";
    public const string PARAM_BATTLE_TIME = "battleTime";
    public const string PARAM_STARS_COUNT = "starsCount";
    public const string PARAM_PVP_BATTLE = "pvpBattle";
    public const string PARAM_NEXT_BATTLE_COUNT = "nextBattleCount";
    public const string PARAM_BUNDLES_COMPLETED = "bundlesCompleted";
    public const string PARAM_BUNDLES_COUNT = "bundlesCount";
    public const string PARAM_REAL_CURRENCY_AMOUNT = "realCurrencyAmount";
    public const string PARAM_REAL_CURRENCY_TYPE = "realCurrencyType";
    public const string PARAM_ITEM_SHOP_ID = "shopID";

    /// <summary>
    /// The parameters argument is optional, and calls may leave it null.
    /// </summary>
    [Conditional("______DELTA_DNA")]
    public static void Send(string name, Dictionary<string, object> parameters = null)
    {
    }

    /// <summary>
    /// Same as the first overload, with a parameter set chosen as well.
    /// </summary>
    [Conditional("______DELTA_DNA")]
    public static void Send(string name, ParamSet paramSet, Dictionary<string, object> parameters = null)
    {
    }
}
