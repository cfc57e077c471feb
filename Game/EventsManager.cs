/*
 * Tracks player actions, purchases, battles and errors and forwards them to several analytics back
 * ends. The back ends are Flurry, a HoneyTracks tracker, AdXManager, Unity analytics and the
 * Facebook SDK. One lazily created instance keeps per-session state (session start, last battle
 * time and result, whether a first action was logged) that the gem-spending events read back as
 * context. Flurry events are sent only after SetAnalyticsUserId has received a non-empty id, and
 * HoneyTracks calls are skipped until that same call has created the tracker. AdX events other
 * than the first-start one also need Initialize to have run.
 */
using UnityEngine;
using System.Collections.Generic;
using SOLNOZO.Model;
using HoneyTracks;
using DalviVan;
using Item = SOLNOZO.Model.Item;

public class EventsManager
{
	#region Events

	// Monetization events
	private const float PAYOUT_PERCENTAGE =         0.7f; // 70%
	private const string EVENT_MONETIZATION_GEMS_SPENT =									"Monetization - Gems Spent";
	private const string EVENT_MONETIZATION_GEMS_SPENT_ACCELERATION =						"Monetization - Gems Spent Acceleration";
	private const string EVENT_MONETIZATION_MOMENT_OF_GEMS_SPENDING =						"Monetization - Moment of Gems Spending";
	private const string EVENT_MONETIZATION_MOMENT_OF_GEMS_BUYING =							"Monetization - Moment of Gems Buying";
	private const string EVENT_MONETIZATION_BUNDLE_PREFIX = 								"Monetization - Buy Bundle: ";
	private const string EVENT_MONETIZATION_BUY_PROTECTION =								"Protection";
	private const string EVENT_MONETIZATION_BUY_BUILDER =									"Builder";
	private const string EVENT_MONETIZATION_BUY_CURRENCY =									"Currency";
	private const string EVENT_MONETIZATION_CRAFT_ITEM =									"Crafting";
	private const string EVENT_MONETIZATION_ACCELERATE_BUILDING =							"Accelerate";
	private const string EVENT_MONETIZATION_BUY_HERO =										"Hero";
	private const string EVENT_MONETIZATION_ADX_SALE =										"sale";

	// Gameplay events
	private const string EVENT_GAMEPLAY_BATTLE_STARTED =										"Gameplay - Battle Started";
	private const string EVENT_GAMEPLAY_BATTLE_FINISHED = 									"Gameplay - Battle Finished";
	private const string EVENT_GAMEPLAY_BATTLE_CANCELLED = 									"Gameplay - Battle Cancelled";
	private const string EVENT_GAMEPLAY_FIRST_ACTION =										"Gameplay - First Action";
	private const string EVENT_GAMEPLAY_FACEBOOK_GIFTS_SENT =								"Gameplay - Facebook Gifts Sent";
	private const string EVENT_GAMEPLAY_FACEBOOK_GIFTS_RECEIVED =							"Gameplay - Facebook Gifts Received";
	private const string EVENT_GAMEPLAY_TUTORIAL =											"Gameplay - Tutorial";
	private const string EVENT_GAMEPLAY_MISSION_STARTED =									"Gameplay - Mission Started";
	private const string EVENT_GAMEPLAY_MISSION_FINISHED = 									"Gameplay - Mission Finished";
	private const string EVENT_GAMEPLAY_REPLAY_STARTED =									"Gameplay - Replay Started";
	private const string EVENT_GAMEPLAY_CRAFT_ITEM =										"Gameplay - Item Crafting";
	private const string EVENT_GAMEPLAY_BUY_HERO =											"Gameplay - Buy Hero";
	private const string EVENT_GAMEPLAY_UPGRADE_BUILDING =									"Upgrade";
	private const string EVENT_GAMEPLAY_RECRUIT_TROOP =										"Recruit";
	private const string EVENT_GAMEPLAY_FINISH_BUILDING =									"Build";
	private const string EVENT_GAMEPLAY_REARM_TRAPS =										"Rearm";
	private const string EVENT_GAMEPLAY_GEM_REARM_TRAPS = 									"GemRearm";
	private const string EVENT_GAMEPLAY_ADX_APP_LAUNCH =										"app_launch";
	private const string EVENT_GAMEPLAY_ADX_TUTORIAL_FINISHED =								"tutorial_finished";
	private const string EVENT_GAMEPLAY_ADX_PLAYER_LEVEL_PREFIX =							"player_level_";
	private const string EVENT_GAMEPLAY_ADX_TOWNHALL_LEVEL_PREFIX =							"townhall_level_";
	private const string EVENT_GAMEPLAY_ADX_APP_FIRST_START =								"first_start";

	// Balancing events
	private const string EVENT_BALANCING_END_OF_BATTLE =									"Balancing - End of Battle";
	private const string EVENT_BALANCING_ATTACK =											"Balacing - Attack";

	// Quality events
	private const string EVENT_ERROR_HONEY_TRACKS =											"Error - HoneyTracks";
	private const string EVENT_ERROR_COROUTINE_CRASH =										"Error - Coroutine Crash";
	private const string EVENT_ERROR_CHAT =													"Error - Chat";
	private const string EVENT_ERROR_SERVER = 												"Error - Server";
	private const string EVENT_ERROR_PLAYER_DATA = 											"Error - Player Data";
	private const string EVENT_ERROR_WRONG_GAME_VERSION =									"Error - Wrong Game Version";
	private const string EVENT_ERROR_USER_LOCKED =											"Error - User Locked";
	private const string EVENT_ERROR_ADX_TRACKING =											"Error - AdX Tracking";
	private const string EVENT_ERROR_ON_TRANSACTION_VERIFICATION = 							"Error - Transaction Verification";
	#endregion

	#region Event parametrs
	private const string EVENT_PARAM_SHOP_ITEM_ID =											"Item ID";
	private const string EVENT_PARAM_SHOP_ITEM_NAME	=										"Item Name";
	private const string EVENT_PARAM_SHOP_ITEM_PRICE =										"Price";
	private const string EVENT_PARAM_GOLD_BUCKET =											"Gold Bucket";
	private const string EVENT_PARAM_BEER_BUCKET =											"Beer Bucket";
	private const string EVENT_PARAM_BUILDERS_AVAILABLE	=									"Builders Available";
	private const string EVENT_PARAM_PLAYER_IS_PROTECTED = 									"Player is Protected";
	private const string EVENT_PARAM_LAST_BATTLE_STATUS =									"Last Battle";
	private const string EVENT_PARAM_SESSION_TIME =											"Session Time";
	private const string EVENT_PARAM_PLAYER_AT_WAR =										"Player at War";
	private const string EVENT_PARAM_ACCELERATE_BUILDING_ID	=								"Building ID";
	private const string EVENT_PARAM_ACCELERATE_BUILDING_STATE =							"Building State";
	private const string EVENT_PARAM_BATTLE_RESULT =										"Battle Won";
	private const string EVENT_PARAM_ENVIRONMENT =											"Environment";
	private const string EVENT_PARAM_PVP =													"PvP";
	private const string EVENT_PARAM_TOWNHALL_LEVEL =										"Townhall Level";
	private const string EVENT_PARAM_FIRST_ACTION =											"Action";
	private const string EVENT_PARAM_GIFTS_COUNT =											"Gifts Count";
	private const string EVENT_PARAM_TUTORIAL_STEP =										"Step";
	private const string EVENT_PARAM_TROOP_COUNT =											"Troop";
	private const string EVENT_PARAM_BATTLE_STARS_WON =										"Stars Won";
	private const string EVENT_PARAM_ATTACKER_LEVEL =										"Attacker Level";
	private const string EVENT_PARAM_DEFENDER_LEVEL =										"Defender Level";
	private const string EVENT_PARAM_MISSION_LEVEL =                                        "Mission Level";
	private const string EVENT_PARAM_TUTORIAL_CHECKPOINT =                                  "Checkpoint";
	private const string EVENT_PARAM_TUTORIAL_FINISHED =                                    "Finished";
	private const string EVENT_PARAM_CRAFT_ITEM_TYPE =										"Item Type";
	private const string EVENT_PARAM_PLAYER_LEVEL =											"Player Level";
	private const string EVENT_PARAM_HERO_TYPE =											"Hero Type";
	private const string EVENT_PARAM_PRODUCT_ID = 											"ProductID";
	private const string EVENT_PARAM_TRANSACTION_ID = 										"TransactionID";
	#endregion
	#region Event param values
	private const string EVENT_VALUE_BATTLE_NOT_PRESENT =									"no battle";
	private const string EVENT_VALUE_BATTLE_WON =											"won";
	private const string EVENT_VALUE_BATTLE_LOST =											"lost";
	private const string EVENT_VALUE_ACTION_ATTACK =										"attack";
	private const string EVENT_VALUE_ACTION_COLLECT =										"collect";
	private const string EVENT_VALUE_ACTION_BUILD =											"build";
	private const string EVENT_VALUE_ACTION_GUILD_PANEL =									"guild panel";
	private const string EVENT_VALUE_GEMS =													"gems";
	private const string EVENT_VALUE_NECTAR =												"nectar";
	private const string EVENT_VALUE_BEER =													"beer";
	private const string EVENT_VALUE_GOLD =													"gold";
	#endregion

	/// <summary>
	/// Window in seconds within which the last finished battle still counts as recent context for a
	/// gem event; older or missing battles are reported as "no battle".
	/// </summary>
	private const float LAST_BATTLE_TIMEFRAME = 300f; // 5 minutes

	/// <summary>
	/// Stays null until SetAnalyticsUserId creates it, and is set back to null if creation throws,
	/// so every HoneyTracks call below is guarded by a null check.
	/// </summary>
	private HoneyTracks.Tracking honeyTracking = null;

	/// <summary>
	/// Becomes true only in SetAnalyticsUserId with a non-empty id; until then LogFlurryEvent drops
	/// every event without queuing it.
	/// </summary>
	private bool userIdSet = false;

	// used for player level in ADX
	private static readonly List<int> adxPlayerLevelToLog = new List<int>() {
		3, 6, 10
	};

	public enum ConversionEvent
	{
		EDIT_SCENE_DISPLAYED			= 3,
		TUTORIAL_STARTED				= 4,
		TUTORIAL_FINISHED				= 5
	}

	/// <summary>
	/// Created on first read of Instance and kept for the life of the process.
	/// </summary>
	private static EventsManager instance = null;

	/// <summary>
	/// The bucket edges are ascending thresholds used by CalculateBucket: fractions of capacity for
	/// gold and beer, and minutes for session time.
	/// </summary>
	private EventsManager() {
		resourceQuantityBuckets = new List<float>() { 0.1f, 0.5f };
		sessionTimeBuckets = new List<float>() { 1, 5, 10, 20 };
	}

	/// <summary>
	/// Lazily creates the single instance on first access; the constructor is private, so this is
	/// the only way to obtain one.
	/// </summary>
	public static EventsManager Instance
	{
		get
		{
			if(instance == null)
			{
				instance = new EventsManager();
			}
			return instance;
		}
	}

	private bool logConversionEvents;

	/// <summary>
	/// Guards Initialize so Flurry and AdXManager are started once, and gates the AdX events for
	/// app launch, tutorial end and level-ups.
	/// </summary>
	private bool isInitialized = false;

	/// <summary>
	/// Safe to call repeatedly; only the first call starts the Flurry session and initializes
	/// AdXManager.
	/// </summary>
	public void Initialize()
	{
		if(!isInitialized)
		{
			isInitialized = true;

			Flurry.StartSession ();

			AdXManager.Initialize();
		}
	}

	/// <summary>
	/// The first successful call builds the tracker from the game settings, the current locale and
	/// the world stats version, then records a login. Later calls only update the customer id and
	/// language on the existing config, so switching accounts reuses one tracker.
	/// </summary>
	private void InitializeHoneyTracks(string userId)
	{
		if(this.honeyTracking == null)
		{
			try
			{
				Config HoneyTracksConfig = new Config();
				HoneyTracksConfig.ApiKey = GameSettings.HoneyTracksApiKey;
				HoneyTracksConfig.Language = Locale.Identifier();
				HoneyTracksConfig.Space = "Default";
				HoneyTracksConfig.UniqueCustomerIdentifier = userId;
				HoneyTracksConfig.Version = WorldStats.GetInstance().GetVersion().ToString();
				HoneyTracksConfig.AutoCommitCycle = 10;
				
				this.honeyTracking = Tracking.Create(HoneyTracksConfig);
				
				if(this.honeyTracking != null)
				{
					this.honeyTracking.TrackLogin();
				}
			}
			catch (System.Exception e)
			{
				// If creation throws, the tracker is set to null before the error is logged.
				// LogHoneyTracksError then reaches LogQualityEvent with no tracker, so the error
				// goes only to Flurry and the Unity console.
				this.honeyTracking = null;
				LogHoneyTracksError(e.GetType().ToString() + " " + e.Message);
			}
		}
		else
		{
			this.honeyTracking.GetConfig().UniqueCustomerIdentifier = userId;
			this.honeyTracking.GetConfig().Language = Locale.Identifier();
		}
	}

	/// <summary>
	/// Passes event data through to the tracker; does nothing while no tracker exists.
	/// </summary>
	public void BackupHoneyTracksEvents(List<List<KeyValuePair<string, string>>> eventData)
	{
		if (this.honeyTracking != null)
		{
			this.honeyTracking.BackupEvents(eventData);
		}
	}
	
	public void InitializeDeltaDNA()
	{
	}

	/// <summary>
	/// Forwards the per-frame update to AdXManager, so the owner must call it regularly.
	/// </summary>
	public void Update()
	{
		AdXManager.Update();
	}

	public void EnableConversionEvents(bool enable)
	{
		this.logConversionEvents = enable;
	}

	/// <summary>
	/// Null or empty ids are ignored, leaving Flurry logging off. A valid id sets the Flurry user,
	/// enables Flurry events and creates or updates the HoneyTracks tracker.
	/// </summary>
	public void SetAnalyticsUserId(string userId)
	{
		if(userId == null || userId.Length == 0)
		{
			return;
		}
		
		Flurry.SetUserId(userId);
		this.userIdSet = true;

		InitializeHoneyTracks(userId);
	}
	
	/// <summary>
	/// The LogDesignEvent overloads all end in LogFlurryEvent, turning a single name/value pair
	/// into a one-entry dictionary; nothing is sent until a user id is set.
	/// </summary>
	private void LogDesignEvent(string name)
	{
		LogFlurryEvent(name);
	}
	
	private void LogDesignEvent(string name, float val)
	{
		LogDesignEvent(name, "value", val);
	}

	/// <summary>
	/// A null paramValue throws here on ToString before anything is sent.
	/// </summary>
	private void LogDesignEvent(string eventName, string paramName, string paramValue)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add(paramName, paramValue.ToString());
		LogFlurryEvent(eventName, parameters);
	}
	
	private void LogDesignEvent(string eventName, string paramName, float paramValue)
	{
		LogDesignEvent(eventName, paramName, paramValue.ToString());
	}
	
	private void LogDesignEvent(string name, Dictionary<string, string> parameters)
	{
		LogFlurryEvent(name, parameters);
	}

	/// <summary>
	/// Records a real-money purchase twice: as an AdX sale carrying the price string and the store
	/// currency code, and as a HoneyTracks purchase whose payout is PAYOUT_PERCENTAGE of the price.
	/// For example, a price of 10 reports a payout of 7.
	/// </summary>
	private void LogBusinessEvent(string name, int amount, float price)
	{
		AdXManager.LogEvent (EVENT_MONETIZATION_ADX_SALE, price.ToString(), InAppPurchaseManager.Instance.CurrencyCode);

		if(this.honeyTracking != null)
		{
			this.honeyTracking.TrackVirtualCurrencyPurchase(amount, EVENT_VALUE_GEMS, name, price, GameManager.userCurrency, PAYOUT_PERCENTAGE * price, GameManager.userCurrency);
		}
	}
	
	/// <summary>
	/// A null name or message skips both Flurry and HoneyTracks, but the console line is still
	/// written. An empty message is not null, so it is still sent.
	/// </summary>
	private void LogQualityEvent(string name, string message)
	{
		if(name != null && message != null)
		{
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters.Add("message", message);
			LogFlurryEvent(name, parameters);
		}
		
		if(this.honeyTracking != null && name != null && message != null)
		{
			this.honeyTracking.TrackFeatureUsage("Error", name, message, 1);
		}
		
		Debug.Log("ERROR "+name+" : "+message);
	}

	/// <summary>
	/// Only TUTORIAL_STARTED has an effect; it fires pixel type 1, and the other enum values do
	/// nothing here.
	/// </summary>
	public void LogConversionEvent(ConversionEvent eventId)
	{
		// If TUTORIAL_STARTED event was triggered then track pixel event
		if ( eventId == ConversionEvent.TUTORIAL_STARTED)
		{
			this.TrackPixelEvent(1);
		}
	}

	public void TrackPixelEvent(int pixelType)
	{
	}
	
	/// <summary>
	/// Passes the parameter dictionary only when one is given, otherwise logs the bare event name.
	/// Nothing is logged before userIdSet is true.
	/// </summary>
	private void LogFlurryEvent( string name, System.Collections.Generic.Dictionary<string, string> parameters = null )
	{
		if(userIdSet)
		{
			if(parameters != null)
			{
				Flurry.LogEvent( name, parameters );
			}
			else
			{
				Flurry.LogEvent( name );
			}
		}
	}

	#region timing
	/// <summary>
	/// Stored as seconds since session start, not as absolute Time.time; -1 means no battle has
	/// finished this session, which the "&gt; 0" test in LogMomentOfGemsChange treats as absent.
	/// </summary>
	private DalviVan.SecureTypes.SecureFloat lastBattleTime = -1; // in seconds
	private DalviVan.SecureTypes.SecureFloat sessionStartTime = 0; // in seconds
	/// <summary>
	/// Resets per-session state, so the first-action event can fire again and an earlier battle no
	/// longer counts as recent.
	/// </summary>
	public void StartSession() {
		sessionStartTime = Time.time;
		lastBattleTime = -1;
		firstActionPerformed = false;
	}
	/// <summary>
	/// Seconds elapsed since StartSession, measured on Unity's Time.time clock.
	/// </summary>
	private float SessionLength() {
		return Time.time - sessionStartTime;
	}
	#endregion

	#region resources buckets
	private List<float> resourceQuantityBuckets;
	private List<float> sessionTimeBuckets;

	/// <summary>
	/// Returns the index of the first edge greater than value, or Count when value reaches every
	/// edge. With edges {0.1, 0.5}, 0.05 gives 0, 0.3 gives 1 and 0.7 gives 2. NaN fails every
	/// comparison, so it also lands in bucket Count.
	/// </summary>
	private int CalculateBucket(List<float> bucketsDefinition, float value) {
		int bucket;
		for(bucket = 0; bucket < bucketsDefinition.Count; bucket ++) {
			if(value < bucketsDefinition[bucket])
				break;
		}

		return bucket;
	}
	#endregion
	
	#region gemsSpent
	// shop buy
	private void LogGemsSpent(string eventName, ShopStats stats) {
		// The same three values go out twice: as strings to Flurry through LogDesignEvent, and in
		// an object-valued dictionary to UnityAnalyticsIntegration, which is not gated on the user
		// id.
		string id = stats.GetItemID().ToString();
		string name = stats.GetName().ToString();
		string price = stats.GetPrice().ToString();

		Dictionary<string, string>parameters = new Dictionary<string, string>() {
			{ EVENT_PARAM_SHOP_ITEM_PRICE, price } ,
			{ EVENT_PARAM_SHOP_ITEM_ID, id },
			{ EVENT_PARAM_SHOP_ITEM_NAME, name }
		};
		LogDesignEvent(EVENT_MONETIZATION_GEMS_SPENT, parameters);

		Dictionary<string, object> per_event_parameters = new Dictionary<string, object>() {
			{ EVENT_PARAM_SHOP_ITEM_PRICE, price } ,
			{ EVENT_PARAM_SHOP_ITEM_ID, id },
			{ EVENT_PARAM_SHOP_ITEM_NAME, name }
		};
		UnityAnalyticsIntegration.LogCustomEvent(EVENT_MONETIZATION_GEMS_SPENT, per_event_parameters);
	}

	// acceleration
	private void LogGemsSpent(string eventName, int buildingID, int buildingState, int price) {
		Dictionary<string, string>parameters = new Dictionary<string, string>() {
			{ EVENT_PARAM_SHOP_ITEM_PRICE, price.ToString() },
			{ EVENT_PARAM_ACCELERATE_BUILDING_ID, buildingID.ToString() },
			{ EVENT_PARAM_ACCELERATE_BUILDING_STATE, buildingState.ToString() }
		};
		LogDesignEvent(eventName, parameters);

		Dictionary<string, object> per_event_parameters = new Dictionary<string, object>() {
			{ EVENT_PARAM_SHOP_ITEM_PRICE, price.ToString() },
			{ EVENT_PARAM_ACCELERATE_BUILDING_ID, buildingID.ToString() },
			{ EVENT_PARAM_ACCELERATE_BUILDING_STATE, buildingState.ToString() }
		};
		UnityAnalyticsIntegration.LogCustomEvent(eventName, per_event_parameters);
	}

	/// <summary>
	/// Snapshot of the player's situation at the moment gems are spent or bought, sent as bucket
	/// labels so values group into a few ranges.
	/// </summary>
	private void LogMomentOfGemsChange(string eventName) {
		Player player = GameManager.GetPlayerData();
		// Resource fill is amount divided by capacity. For example, 300 gold in a 1000 capacity is
		// 0.3, which gives bucket 1 and is labelled "10-50%". A zero capacity gives infinity or
		// NaN, which falls into the top bucket, ">50%".
		int goldBucket = CalculateBucket(resourceQuantityBuckets, player.GetGold()/(float) player.GetGoldCapacity());
		int beerBucket = CalculateBucket(resourceQuantityBuckets, player.GetBeer()/(float)player.GetBeerCapacity());
		int builders = player.GetBuildersAvailable();
		bool isProtected = player.IsProtected();
		bool playerAtWar = player.IsAtWar(GameManager.GetTimeNowInMiliseconds());

		string lastBattleStatus = EVENT_VALUE_BATTLE_NOT_PRESENT;
		// Needs lastBattleTime set by LogBattleFinished. A battle that ended 120 s into the
		// session, viewed at 400 s, is 280 s old, which is within 300, so its won or lost result
		// is reported. Viewed at 500 s it is 380 s old, so "no battle" is sent instead.
		if(lastBattleTime > 0 && SessionLength() - lastBattleTime <= LAST_BATTLE_TIMEFRAME)
			lastBattleStatus = lastBattleWon ? EVENT_VALUE_BATTLE_WON : EVENT_VALUE_BATTLE_LOST;

		// Session length is turned into minutes before bucketing; 7 minutes falls between the
		// edges 5 and 10, giving bucket 2 and the label "5-10min".
		int sessionTimeValue = CalculateBucket(sessionTimeBuckets, SessionLength()/60f);

		Dictionary<string, string>parameters = new Dictionary<string, string>() {
			{ EVENT_PARAM_GOLD_BUCKET, FormatBucketName(resourceQuantityBuckets, goldBucket, 100) + "%" } ,
			{ EVENT_PARAM_BEER_BUCKET, FormatBucketName(resourceQuantityBuckets, beerBucket, 100) + "%" } ,
			{ EVENT_PARAM_BUILDERS_AVAILABLE, builders.ToString() } ,
			{ EVENT_PARAM_PLAYER_IS_PROTECTED, isProtected.ToString() },
			{ EVENT_PARAM_PLAYER_AT_WAR, playerAtWar.ToString() },
			{ EVENT_PARAM_LAST_BATTLE_STATUS, lastBattleStatus },
			{ EVENT_PARAM_SESSION_TIME, FormatBucketName(sessionTimeBuckets, sessionTimeValue, 1) + "min" }
		};
		LogDesignEvent(eventName, parameters);
	}

	/// <summary>
	/// Builds a range label from the bucket index and the multiplier: index 0 gives "&lt;first",
	/// index Count gives "&gt;last", and anything else gives "lower-upper". The edge list must be
	/// non-empty, since index 0 reads its first element.
	/// </summary>
	private string FormatBucketName(List<float> bucketsDefinition, int bucket, float multiplier) {
		string name = string.Empty;

		if(bucket == 0) {
			name = "<" + (bucketsDefinition[bucket] * multiplier);
		} else if(bucket == bucketsDefinition.Count) {
			name = ">" + (bucketsDefinition[bucket - 1] * multiplier);
		} else {
			name = (bucketsDefinition[bucket - 1] * multiplier) + "-" + (bucketsDefinition[bucket] * multiplier);
		}

		return name;
	}
	#endregion
	
	#region troopsCount
	/// <summary>
	/// Cap on the total number of parameters in one event, counting the ones already present before
	/// troop counts are added.
	/// </summary>
	private static int MAX_EVENT_PARAMETRS = 10;
	/// <summary>
	/// Adds troop counts from the largest value down until the target dictionary holds
	/// MAX_EVENT_PARAMETRS entries. An attack event starting with 3 parameters can therefore take
	/// at most 7 troop entries, and the smallest counts are dropped.
	/// </summary>
	private void AddEventParameters(Dictionary<string, string> eventParametrs, Dictionary<string, int> additionalParameters)
	{
		List<KeyValuePair<string, int>> sortedParameters = new List<KeyValuePair<string, int>>();
		foreach (var parameter in additionalParameters)
		{
			sortedParameters.Add(parameter);
		}
		// Negating the comparison sorts in descending order. List.Sort is not stable, so which of
		// two equal counts survives the cap is not fixed.
		sortedParameters.Sort((p1, p2) => p1.Value.CompareTo(p2.Value) * -1);

		for (int i = 0; i < sortedParameters.Count; i++) {
			if (eventParametrs.Count < MAX_EVENT_PARAMETRS) 
			{
				// Dictionary.Add throws on a duplicate key, so troop keys must not collide with
				// the event's existing parameter names; the "Troop N" keys used by callers do not.
				eventParametrs.Add(sortedParameters [i].Key, sortedParameters [i].Value.ToString());
			} 
			else 
			{
				break;	
			}
		}
	}
	
	#endregion
	
	#region battle

	/// <summary>
	/// Only gem-priced shop items are logged; purchases in any other currency are ignored here.
	/// </summary>
	public void LogBuyRequest(ShopStats stats)
	{
		if (stats.GetPriceCurrency () == ShopStats.Currency.Gems) {
			LogGemsSpent (EVENT_MONETIZATION_GEMS_SPENT, stats);
			LogMomentOfGemsChange (EVENT_MONETIZATION_MOMENT_OF_GEMS_SPENDING);
		}
	}

	/// <summary>
	/// The building type is sent as the building id parameter, and HoneyTracks receives the same
	/// type as the feature detail.
	/// </summary>
	public void LogAccelerateBuilding(int buildingType, int buildingState, int price)
	{
		LogGemsSpent (EVENT_MONETIZATION_GEMS_SPENT_ACCELERATION, buildingType, buildingState, price);
		LogMomentOfGemsChange (EVENT_MONETIZATION_MOMENT_OF_GEMS_SPENDING);

		if (this.honeyTracking != null) 
		{
			this.honeyTracking.TrackVirtualGoodsFeaturePurchase(EVENT_MONETIZATION_ACCELERATE_BUILDING, buildingType.ToString(), price, EVENT_VALUE_GEMS, null, 1, false);
		}
	}

	/// <summary>
	/// Only items priced in real money count as a gem bundle purchase. The bundle name is appended
	/// to the prefix, so each bundle becomes its own event name.
	/// </summary>
	public void LogBuyGems(ShopStats stats)
	{
		if (stats.GetPriceCurrency () == ShopStats.Currency.Money) {
			LogBusinessEvent (EVENT_MONETIZATION_BUNDLE_PREFIX + stats.GetName(), stats.GetItemID(), stats.GetPrice());
			LogMomentOfGemsChange (EVENT_MONETIZATION_MOMENT_OF_GEMS_BUYING);

			LogBuyGemsToDeltaDNA(stats.GetShopId().ToString(), "SHOP", stats.GetPrice(), 0);
		}
	}

	/// <summary>
	/// Variant for offers not backed by ShopStats; it takes the amount and price directly.
	/// </summary>
	public void LogBuyGems(string offer, int amount, float price)
	{
		LogBusinessEvent (EVENT_MONETIZATION_BUNDLE_PREFIX + offer, amount, price);
		LogMomentOfGemsChange (EVENT_MONETIZATION_MOMENT_OF_GEMS_BUYING);
	}
	
	public void LogBuyGemsToDeltaDNA(string transaction, string type, float price, int ammount = 0)
	{
	}

	/// <summary>
	/// Sent only when both ids are present, because Dictionary initialization would throw on a null
	/// value.
	/// </summary>
	public void LogUnsuccessfulTransactionVerification(string productId, string transactionId)
	{
		if (productId != null && transactionId != null) {
			Dictionary<string, string> parameters = new Dictionary<string, string> () {
				{ EVENT_PARAM_PRODUCT_ID, productId },
				{ EVENT_PARAM_TRANSACTION_ID, transactionId },
			};
			LogFlurryEvent (EVENT_ERROR_ON_TRANSACTION_VERIFICATION, parameters);
		}
	}
	
	/// <summary>
	/// Replays, visits and calls with no battle context are skipped entirely, so only real attacks
	/// are counted and can become the session's first action.
	/// </summary>
	public void LogBattleStarted()
	{
		BattleContext battleContext = GameManager.GetBattleContext();

		if (battleContext == null || battleContext.isReplay || battleContext.isVisit)
			return;

		if(!firstActionPerformed)
		{
			firstActionPerformed = true;
			LogDesignEvent(EVENT_GAMEPLAY_FIRST_ACTION, EVENT_PARAM_FIRST_ACTION, EVENT_VALUE_ACTION_ATTACK);
		}
		string environment = GameManager.GetEnvironment();
		bool playerAtWar = GameManager.GetPlayerData().IsAtWar(GameManager.GetTimeNowInMiliseconds());
		// PvP here means only "not a mission"; quest maps are counted as PvP by this event, unlike
		// LogBattleSummary.
		bool playerBasePvE = battleContext.isMission;
		int townhallLevel = GameManager.GetPlayerData().GetTownhallLevel();
		Dictionary<string, string>parameters = new Dictionary<string, string>() {
			{ EVENT_PARAM_ENVIRONMENT, environment} ,
			{ EVENT_PARAM_PLAYER_AT_WAR, playerAtWar.ToString() } ,
			{ EVENT_PARAM_PVP, (!playerBasePvE).ToString() }  ,
			{ EVENT_PARAM_TOWNHALL_LEVEL, townhallLevel.ToString() }
		};
		LogDesignEvent(EVENT_GAMEPLAY_BATTLE_STARTED, parameters);

		int attackerLevel = GameManager.GetPlayerData().GetLevel();
		int defenderLevel = battleContext.Defender.GetLevel();
		parameters = new Dictionary<string, string>() {
			{ EVENT_PARAM_PVP, (!playerBasePvE).ToString() }  ,
			{ EVENT_PARAM_ATTACKER_LEVEL, attackerLevel.ToString() }  ,
			{ EVENT_PARAM_DEFENDER_LEVEL, defenderLevel.ToString() } 
		};
		
		// Walks every troop type id from warrior to pig tank inclusive and keeps only the types
		// present in the context's per-type count, keyed as "Troop N".
		Dictionary<string, int> attackerTroopsCountLeftPerType = new Dictionary<string, int>();
		for (int i = SOLNOZO.Model.TroopStats.TROOP_TYPE_WARRIOR; 
		     i <= SOLNOZO.Model.TroopStats.TROOP_TYPE_PIG_TANK; i++) 
		{
			if (battleContext.GetAttackerTroopsCountLeftPerType().ContainsKey(i))
			{
				string key = "Troop " + i.ToString();
				attackerTroopsCountLeftPerType.Add(key, battleContext.GetAttackerTroopsCountLeftPerType () [i]);
			}
		}
		AddEventParameters(parameters, attackerTroopsCountLeftPerType);
		
		LogDesignEvent(EVENT_BALANCING_ATTACK, parameters);
	}
	
	/// <summary>
	/// Result of the last counted battle, read by LogMomentOfGemsChange only while lastBattleTime
	/// is recent.
	/// </summary>
	private bool lastBattleWon;
	/// <summary>
	/// Set by the first of attack, collect, build or guild panel after StartSession, so only one
	/// First Action event is sent per session.
	/// </summary>
	private bool firstActionPerformed;

	/// <summary>
	/// Uses the same skip rules as LogBattleStarted. It stores the result and time for later gem
	/// events, logs the result, then a balancing event split by townhall level, then a summary.
	/// </summary>
	public void LogBattleFinished()
	{
		BattleContext battleContext = GameManager.GetBattleContext ();

		if (battleContext == null || battleContext.isReplay || battleContext.isVisit)
			return;

		this.lastBattleWon = battleContext.AttackerWins ();
		// Stored relative to session start, to match SessionLength when the recency check is made.
		this.lastBattleTime = Time.time - sessionStartTime;
		LogDesignEvent (EVENT_GAMEPLAY_BATTLE_FINISHED, EVENT_PARAM_BATTLE_RESULT, lastBattleWon.ToString());

		// Each star flag adds one, giving 0 to 3 stars.
		int starsEarned = (battleContext.starTownhallEarned ? 1 : 0) +
			(battleContext.star50PercentEarned ? 1 : 0) +
				(battleContext.star100PercentEarned ? 1 : 0);

		Dictionary<string, string> parameters = new Dictionary<string, string>() {
			{ EVENT_PARAM_BATTLE_STARS_WON, starsEarned.ToString() }
		};

		// Counts released troops per type id; the first troop of a type sets the count to 1, and
		// each later one increments it.
		Dictionary<int,int> releasedTroopsPerType = new Dictionary<int, int> ();
		foreach (var troop in battleContext.GetReleasedTroops()) {
			if(releasedTroopsPerType.ContainsKey(troop.GetType()))
				releasedTroopsPerType[troop.GetType()]++;
			else
				releasedTroopsPerType[troop.GetType()] = 1;
		}

		Dictionary<string, int> attackerTroopsCountLeftPerType = new Dictionary<string, int>();
		Dictionary<int, int> attackerTroopsCount = battleContext.Attacker.GetTroopsCountPerType();
		// For each troop type in the warrior to pig tank range, the released count becomes a
		// "Troop N" parameter. Every type the attacker either released or still holds is also
		// passed on to LogTroopUsed, unless it is a hero troop.
		for (int i = SOLNOZO.Model.TroopStats.TROOP_TYPE_WARRIOR; 
		     i <= SOLNOZO.Model.TroopStats.TROOP_TYPE_PIG_TANK; i++) 
		{
			string key = "Troop " + i.ToString();
			if(releasedTroopsPerType.ContainsKey(i))
			{
				attackerTroopsCountLeftPerType.Add(key, releasedTroopsPerType[i]);
			}
			
			if(releasedTroopsPerType.ContainsKey(i) || attackerTroopsCount.ContainsKey(i))
			{
				if(!releasedTroopsPerType.ContainsKey(i))
				{
					// A type the attacker holds but never released gets a released count of 0,
					// because LogTroopUsed reads troops[troopType] directly and would throw on a
					// missing key.
					releasedTroopsPerType[i] = 0;
				}

				// Linear scan of the hero troop ids; a match excludes the type from per-troop
				// usage logging.
				bool isHeroType = false;
				foreach (int heroTroopId in HeroStats.HeroTroopId)
				{
					if (heroTroopId == i)
					{
						isHeroType = true;
						break;
					}
				}

				// PvP here excludes missions, quest maps and guild quest maps.
				if (!isHeroType)
				{
					LogTroopUsed(releasedTroopsPerType, attackerTroopsCount, i, !(battleContext.isMission || battleContext.isQuestMap || battleContext.isGuildQuestMap));
				}
			}
		}
		// Only one parameter exists yet, so up to 9 troop counts fit under the cap.
		AddEventParameters(parameters, attackerTroopsCountLeftPerType);

		// The townhall level is appended to the name, so townhall 4 yields "Balancing - End of
		// Battle THL4" and each level is a separate event.
		string eventName = "Balancing - End of Battle THL" + GameManager.GetPlayerData().GetTownhallLevel();
		LogDesignEvent(eventName, parameters);

		LogBattleSummary(battleContext);
	}

	private static void LogTroopUsed(Dictionary<int, int> troops, Dictionary<int, int> troopsLeft, int troopType, bool isPvp)
	{
		// The total is troops released plus troops the attacker still has of that type, with 0 for
		// a type absent from troopsLeft. For example, 4 released and 6 left gives 10.
		int troopTotal = troops[troopType] + (troopsLeft.ContainsKey(troopType) ? troopsLeft[troopType] : 0);

		Dictionary<string, object> troopInfo = new Dictionary<string, object>
		{
			{"troopType", troopType},
			{"troopCountUsed", troops[troopType] },
			{"troopTotal", troopTotal},
			{"pvpBattle", isPvp },
		}; 
	}

	private static void LogBattleSummary(BattleContext battleContext)
	{
		// PvP means none of the mission, quest map or guild quest map flags is set.
		bool isPvp = !(battleContext.isGuildQuestMap || battleContext.isQuestMap || battleContext.isMission);
		Dictionary<string, object> summaryInfo = new Dictionary<string, object>
		{
			{"goldLooted", battleContext.TotalLootedGold},
			{"beerLooted", battleContext.TotalLootedBeer},
			{"nectarLooted", battleContext.TotalLootedNectar},
			{"damageDone", Mathf.RoundToInt((1f - battleContext.defenderHPLeftRatio)*100f)},
			{"battleTime", (battleContext.clientEndBattleFrame / WorldStats.FRAME_NUMBER_FOR_1000MS)},
			{"starsCount", battleContext.GetNumberOfStarsEarned()},
			{"pvpBattle", isPvp },
		};

		// Crowns apply only to PvP. War points are added only when guild war data and player data
		// both exist.
		if (isPvp) {
			summaryInfo.Add ("crownsAwarded", battleContext.TotalCrownsAwarded);

			if(GameManager.Instance.GuildWarData != null && GameManager.GetPlayerData() != null)
			{
				summaryInfo.Add ("warPointsAwarded", battleContext.GetWarPointsForAttacker ());
			}
		}
	}

	public void LogConsecutiveNextBattles(int consecutiveNextBattles)
	{
	}
	
	
	/// <summary>
	/// Reads the current battle context directly, so it must be called while one exists.
	/// </summary>
	public void LogBattleCancelled()
	{
		LogDesignEvent(EVENT_GAMEPLAY_BATTLE_CANCELLED, EVENT_PARAM_PVP, (!GameManager.GetBattleContext().isMission).ToString());
	}

	#endregion

	#region mission
	/// <summary>
	/// Reported straight to Flurry with the level as a string parameter.
	/// </summary>
	public void LogMissionStarted(int level)
	{
		LogDesignEvent(EVENT_GAMEPLAY_MISSION_STARTED, EVENT_PARAM_MISSION_LEVEL, level.ToString());
	}

	/// <summary>
	/// Reads the result from the current battle context, so it must be called before that context
	/// is cleared.
	/// </summary>
	public void LogMissionFinished()
	{
		LogDesignEvent(EVENT_GAMEPLAY_MISSION_FINISHED, EVENT_PARAM_BATTLE_RESULT, GameManager.GetBattleContext().AttackerWins().ToString());
	}
	
	#endregion
	
	#region resourcePanel
	
	/// <summary>
	/// The collect, build and guild panel handlers only claim the session's first action; once any
	/// first action is logged they do nothing.
	/// </summary>
	public void LogCollect()
	{
		if(!firstActionPerformed)
		{
			firstActionPerformed = true;
			LogDesignEvent(EVENT_GAMEPLAY_FIRST_ACTION, EVENT_PARAM_FIRST_ACTION, EVENT_VALUE_ACTION_COLLECT);
		}
	}
	
	public void LogBuild()
	{
		if(!firstActionPerformed)
		{
			firstActionPerformed = true;
			LogDesignEvent(EVENT_GAMEPLAY_FIRST_ACTION, EVENT_PARAM_FIRST_ACTION, EVENT_VALUE_ACTION_BUILD);
		}
	}

	public void LogGuildPanel()
	{
		if(!firstActionPerformed)
		{
			firstActionPerformed = true;
			LogDesignEvent(EVENT_GAMEPLAY_FIRST_ACTION, EVENT_PARAM_FIRST_ACTION, EVENT_VALUE_ACTION_GUILD_PANEL);
		}
	}
	
	#endregion
	#region facebook
	/// <summary>
	/// A zero or negative count sends nothing to either back end.
	/// </summary>
	public void LogFacebookGiftsSent(int count, int requestType)
	{
		if(count > 0)
		{
			LogDesignEvent(EVENT_GAMEPLAY_FACEBOOK_GIFTS_SENT, EVENT_PARAM_GIFTS_COUNT, count);

			if(this.honeyTracking != null)
			{
				this.honeyTracking.TrackViralityInvitation(EVENT_GAMEPLAY_FACEBOOK_GIFTS_SENT, requestType.ToString(), count);
			}
		}
	}
	
	/// <summary>
	/// As with sent gifts, nothing is logged unless count is positive; the sender id is passed to
	/// HoneyTracks as a string.
	/// </summary>
	public void LogFacebookGiftsReceived(int count, int requestType, int senderId)
	{
		if(count > 0)
		{
			LogDesignEvent(EVENT_GAMEPLAY_FACEBOOK_GIFTS_RECEIVED, EVENT_PARAM_GIFTS_COUNT, count);

			if(this.honeyTracking != null)
			{
				this.honeyTracking.TrackViralityInviteAcceptance(EVENT_GAMEPLAY_FACEBOOK_GIFTS_RECEIVED, requestType.ToString(), senderId.ToString());
			}
		}
	}
	#endregion
	#region tutorial

	/// <summary>
	/// Tutorial steps go only to HoneyTracks, each as one feature use with the step number as its
	/// value.
	/// </summary>
	public void LogTutorialStep(int step)
	{
		if(this.honeyTracking != null)
		{
			this.honeyTracking.TrackFeatureUsage(EVENT_GAMEPLAY_TUTORIAL, EVENT_PARAM_TUTORIAL_CHECKPOINT, step.ToString(), 1);
		}
	}

	/// <summary>
	/// HoneyTracks needs only a tracker. The AdX event also requires Initialize to have run.
	/// </summary>
	public void LogTutorialFinished()
	{
		if(this.honeyTracking != null)
		{
			this.honeyTracking.TrackFeatureUsage(EVENT_GAMEPLAY_TUTORIAL, EVENT_PARAM_TUTORIAL_FINISHED, string.Empty, 1);
		}

		// AdX events are sent only after Initialize has started AdXManager.
		if(isInitialized) {
			AdXManager.LogEvent (EVENT_GAMEPLAY_ADX_TUTORIAL_FINISHED, string.Empty, string.Empty);
		}
	}
	#endregion
	
	#region replays
	
	public void LogReplayStarted()
	{
		LogDesignEvent (EVENT_GAMEPLAY_REPLAY_STARTED);
	}	
	#endregion
	#region application
	/// <summary>
	/// Tracks app start as app install/activation in Facebook
	/// </summary>
	public void TrackFacebookStart()
	{
		// Activation is attempted only after the Facebook SDK's init has been called.
		if (FB.isInitCalled) {
			FB.ActivateApp();
		}
	}

	/// <summary>
	/// Logs an app launch to AdX on each resume once initialized.
	/// </summary>
	public void LogApplicationResumed() {
		if(isInitialized) {
			AdXManager.LogEvent (EVENT_GAMEPLAY_ADX_APP_LAUNCH, string.Empty, string.Empty);
		}
	}

	/// <summary>
	/// The PlayerPrefs flag makes the first-start event fire once per install. AdXManager is
	/// initialized here directly, because this can run before Initialize.
	/// </summary>
	public void LogApplicationStarted() {
		if(!PlayerPrefs.HasKey("analytics_first_start_key")) {
			AdXManager.Initialize();
			AdXManager.LogEvent (EVENT_GAMEPLAY_ADX_APP_FIRST_START, string.Empty, string.Empty);

			// Saving immediately keeps the flag even if the app is closed before PlayerPrefs would
			// otherwise be written.
			PlayerPrefs.SetInt("analytics_first_start_key", 1);
			PlayerPrefs.Save();
		}
	}

	#endregion
	
	#region account
    /// <summary>
    /// The account events go only to HoneyTracks and are skipped before a tracker exists.
    /// </summary>
    public void LogPlayerLogin()
	{
		if(this.honeyTracking != null)
		{
			this.honeyTracking.TrackLogin();
		}
	}
	
	public void LogPlayerLogout()
	{
		if(this.honeyTracking != null)
		{
			this.honeyTracking.TrackLogout();
		}
	}
	
	public void LogPlayerSignup()
	{
		if(this.honeyTracking != null)
		{
			this.honeyTracking.TrackSignup(GameManager.GetEnvironment());
		}
	}
	#endregion
	#region gemsPurchase
	
	/// <summary>
	/// The protection duration in days is sent as the purchase detail, priced in gems.
	/// </summary>
	public void LogBuyProtection (int days, int price)
	{
		if(this.honeyTracking != null)
		{
			this.honeyTracking.TrackVirtualGoodsFeaturePurchase(EVENT_MONETIZATION_BUY_PROTECTION, days.ToString(), price, EVENT_VALUE_GEMS, null, 1, false); 
		}
	}
	
	public void LogBuyBuilder (int price)
	{
		if(this.honeyTracking != null)
		{
			this.honeyTracking.TrackVirtualGoodsFeaturePurchase(EVENT_MONETIZATION_BUY_BUILDER, string.Empty, price, EVENT_VALUE_GEMS, null, 1, false); 
		}
	}	

	/// <summary>
	/// The shop item's id and name become the purchased HoneyTracks item, priced in gems.
	/// </summary>
	public void LogBuyCurrency (ShopStats item, int price)
	{
		if (this.honeyTracking != null) {
			HoneyTracks.Item bundle = new HoneyTracks.Item(item.GetItemID().ToString(), item.GetName(), string.Empty);
			this.honeyTracking.TrackVirtualGoodsItemPurchase (EVENT_MONETIZATION_BUY_CURRENCY, bundle, price,
			                                                   EVENT_VALUE_GEMS, null, 1, false);
		}
	}

	/// <summary>
	/// Master hero items cost gems, with the price taken from the cached discount event data and
	/// the featured flag. Other crafts cost nectar. Only the gem path is reported to HoneyTracks,
	/// while Flurry gets both with the currency named in the item type.
	/// </summary>
	public void LogCraftingItem(Craft.CraftingType itemType, int heroLevel, bool featured)
	{
		int price = 0;
		if (itemType == Craft.CraftingType.MasterHeroItem)
		{
			price = WorldStats.GetInstance().GetItemPriceStatsByHeroLevel(heroLevel).GetPriceInGems(GameManager.Instance.CachedDiscountEventData, featured);

			if(this.honeyTracking != null)
			{
				this.honeyTracking.TrackVirtualGoodsFeaturePurchase(EVENT_MONETIZATION_CRAFT_ITEM, string.Empty, price, EVENT_VALUE_GEMS, null, 1, false); 
			}
		}
		else
		{
			price = WorldStats.GetInstance().GetItemPriceStatsByHeroLevel(heroLevel).GetPriceInNectar();
		}

		Dictionary<string, string> parameters = new Dictionary<string, string>()
		{
			{EVENT_PARAM_CRAFT_ITEM_TYPE, itemType == Craft.CraftingType.MasterHeroItem ? EVENT_VALUE_GEMS : EVENT_VALUE_NECTAR},
			{EVENT_PARAM_SHOP_ITEM_PRICE, price.ToString()},
			{EVENT_PARAM_PLAYER_LEVEL, GameManager.GetPlayerData().GetLevel().ToString()}
		};

		LogFlurryEvent(EVENT_GAMEPLAY_CRAFT_ITEM, parameters);
	}

	/// <summary>
	/// Sent to HoneyTracks as a gem purchase, and to Flurry with the hero type, the price and the
	/// player's level.
	/// </summary>
	public void LogBuyHero(HeroStats.Type heroType, int price)
	{
		if (this.honeyTracking != null) 
		{
			this.honeyTracking.TrackVirtualGoodsFeaturePurchase(EVENT_MONETIZATION_BUY_HERO, string.Empty, price, EVENT_VALUE_GEMS, null, 1, false); 
		}

		Dictionary<string, string> parameters = new Dictionary<string, string>()
		{
			{EVENT_PARAM_HERO_TYPE, heroType.ToString()},
			{EVENT_PARAM_SHOP_ITEM_PRICE, price.ToString()},
			{EVENT_PARAM_PLAYER_LEVEL, GameManager.GetPlayerData().GetLevel().ToString()}
		};

		LogFlurryEvent(EVENT_GAMEPLAY_BUY_HERO, parameters);
	}

	/// <summary>
	/// HoneyTracks gets every level-up. AdX gets one only for the levels listed in
	/// adxPlayerLevelToLog (3, 6 and 10), and only after Initialize.
	/// </summary>
	public void LogPlayerLevelUp(int level)
	{
		if(this.honeyTracking != null)
		{
			this.honeyTracking.TrackLevelup(level);
		}

		if(isInitialized && adxPlayerLevelToLog.Contains(level)) {
			AdXManager.LogEvent (EVENT_GAMEPLAY_ADX_PLAYER_LEVEL_PREFIX + level.ToString(), string.Empty, string.Empty);
		}
	}

	/// <summary>
	/// Every townhall level becomes its own AdX event name, so level 5 yields "townhall_level_5".
	/// </summary>
	public void LogTownhallLevelUp(int level) {
		if(isInitialized) {
			AdXManager.LogEvent (EVENT_GAMEPLAY_ADX_TOWNHALL_LEVEL_PREFIX + level.ToString(), string.Empty, string.Empty);
		}
	}
	#endregion
	
	#region errors

	/// <summary>
	/// The current world stats version is sent as the error message.
	/// </summary>
	public void LogWrongGameVersion()
	{
		LogQualityEvent(EVENT_ERROR_WRONG_GAME_VERSION, WorldStats.GetInstance().GetVersion().ToString());
	}
	
	/// <summary>
	/// The empty message is non-null, so the event still reaches Flurry and HoneyTracks.
	/// </summary>
	public void LogUserLocked()
	{
		LogQualityEvent(EVENT_ERROR_USER_LOCKED, string.Empty);
	}
	
	public void LogHoneyTracksError(string message)
	{
		LogQualityEvent(EVENT_ERROR_HONEY_TRACKS, message);
	}
	
	public void LogCoroutineCrash(string message)
	{
		LogQualityEvent(EVENT_ERROR_COROUTINE_CRASH, message);
	}
	
	public void LogChatError(string message)
	{
		LogQualityEvent(EVENT_ERROR_CHAT, message);
	}
	
	public void LogServerError(string message)
	{
		LogQualityEvent (EVENT_ERROR_SERVER, message);
	}

	public void LogPlayerDataError(string message) {
		LogQualityEvent (EVENT_ERROR_PLAYER_DATA, message);
	}

	public void LogAdXTrackingError (string message)
	{
		LogQualityEvent (EVENT_ERROR_ADX_TRACKING, message);
	}

	/// <summary>
	/// The building's build cost and its production currency are reported as the purchase.
	/// </summary>
	public void LogBuildingFinished(Building finishedBuilding)
	{
		if (this.honeyTracking != null)
		{
			this.honeyTracking.TrackVirtualGoodsFeaturePurchase(EVENT_GAMEPLAY_FINISH_BUILDING, finishedBuilding.GetName(), finishedBuilding.GetBuildCost(), ToEventCurrency(finishedBuilding.GetBuildingCurrency()), null, 1, false); 
		}
	}

	public void LogBuildingUpgraded(Building upgradedBuilding)
	{
		if(this.honeyTracking != null)
		{
			// The name and level are joined with no separator, so each building level is a
			// separate item in HoneyTracks.
			this.honeyTracking.TrackVirtualGoodsFeaturePurchase(EVENT_GAMEPLAY_UPGRADE_BUILDING, upgradedBuilding.GetName() + upgradedBuilding.GetLevel(), upgradedBuilding.GetBuildCost(), ToEventCurrency(upgradedBuilding.GetBuildingCurrency()), null, 1, false); 
		}
	}
	
	public void LogTroopRecruited(Troop recruitedTroop, int trainingCost, bool isNectarTroop)
	{
		// Only the rangers pod troop type is reported; recruitment of any other troop type returns
		// here.
		if (recruitedTroop.type != TroopStats.TROOP_TYPE_RANGERS_POD)
		{
			return;
		}

		if(this.honeyTracking != null)
		{
			this.honeyTracking.TrackVirtualGoodsFeaturePurchase(EVENT_GAMEPLAY_RECRUIT_TROOP, recruitedTroop.GetName(), trainingCost, isNectarTroop ? EVENT_VALUE_NECTAR : EVENT_VALUE_BEER, null, 1, false); 
		}
	}
	
	/// <summary>
	/// Each currency with a positive cost becomes a separate purchase, so both are sent when both
	/// costs are positive and none when both are zero.
	/// </summary>
	public void LogRearmTraps(int goldCost, int nectarCost)
	{
		if(this.honeyTracking != null)
		{
			if(goldCost > 0)
			{
				this.honeyTracking.TrackVirtualGoodsFeaturePurchase(EVENT_GAMEPLAY_REARM_TRAPS, string.Empty, goldCost, EVENT_VALUE_GOLD, null, 1, false); 
			}

			if(nectarCost > 0)
			{
				this.honeyTracking.TrackVirtualGoodsFeaturePurchase(EVENT_GAMEPLAY_REARM_TRAPS, string.Empty, nectarCost, EVENT_VALUE_NECTAR, null, 1, false); 
			}
		}
	}
	
	public void LogRearmTrapsForGems(int gemsSpent)
	{
		if(this.honeyTracking != null)
		{
			this.honeyTracking.TrackVirtualGoodsFeaturePurchase(EVENT_GAMEPLAY_GEM_REARM_TRAPS, string.Empty, gemsSpent, EVENT_VALUE_GEMS, null, 1, false); 
		}
	}
	
	/// <summary>
	/// Maps a building's production type to the currency names used in events.
	/// </summary>
	private string ToEventCurrency(BuildingStats.BuildingProductionType currency)
	{
		switch (currency) 
		{
		case BuildingStats.BuildingProductionType.Beer: return EVENT_VALUE_BEER;
		case BuildingStats.BuildingProductionType.Gold: return EVENT_VALUE_GOLD;
		case BuildingStats.BuildingProductionType.Nectar: return EVENT_VALUE_NECTAR;
		}

		// Any production type other than beer, gold or nectar maps to an empty currency name.
		return string.Empty;
	}

	#endregion

	#region items
	public void LogItemCrafted(Item item, Hero hero, bool masterCrafting) {
		int craftingCost = masterCrafting ? 2 : 5; // gems : nectar

		Dictionary<string, object> itemInfo = GetItemEventParams(item);
		itemInfo.Add("gameCurrency", craftingCost);

		if(item.ItemRarity == Item.Rarity.Special) {
			itemInfo.Add("itemSet", item.SpecialSetID);
			itemInfo.Add("itemSetCount", hero.CountSpecialItemsFromSet(item.SpecialSetID));
		}
	}

	public void LogItemStored(Item item) {
		Dictionary<string, object> itemInfo = GetItemEventParams(item);
	}

	public void LogItemSold(Item item) {
		Dictionary<string, object> itemInfo = GetItemEventParams(item);
	}

	public void LogItemEquipped(Item item) {
		Dictionary<string, object> itemInfo = GetItemEventParams(item);
	}

	/// <summary>
	/// Shared base parameters: the item level and the rarity as its integer value. Callers receive
	/// a new dictionary each time and may add keys to it.
	/// </summary>
	private static Dictionary<string, object> GetItemEventParams (Item item)
	{
		Dictionary<string, object> itemInfo = new Dictionary<string, object> { 
			{ "itemLevel", item.Level }, 
			{ "itemRarity", (int)item.ItemRarity }, 
		};
		return itemInfo;
	}
	#endregion

	#region heroes
	public void LogHeroUnlocked(HeroStats.Type heroType) {
		Dictionary<string, object> heroInfo = new Dictionary<string, object> { 
			{ "heroType", (int)heroType }
		};
	}

	public void LogHeroUsed(Hero hero, bool inAdventure) {
		Dictionary<string, object> heroInfo = new Dictionary<string, object> { 
			{ "heroType", (int)hero.GetHeroType() }, 
			{ "inAdventure", inAdventure }, 
		};

		if(hero.HasItemSkillAvailable()) {
			heroInfo.Add("itemSet", hero.GetEquippedItems()[0].SpecialSetID);
		}
	}
	#endregion

	#region download
	public void LogAssetBundleProgress(int completed, int count) 
	{
	}
	#endregion
}
