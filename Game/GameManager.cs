/*
 * Coordinates one game session as a singleton MonoBehaviour kept across scenes: it finds the game
 * server, handles login, fetches player data and loads the edit scene, then starts battles,
 * missions, quests, replays and visits in the fight scene. Requests go through the NetworkManager
 * component, with handler methods here as callbacks. Failures are routed to HandleError, which may
 * retry, show alerts or restart the game through the loading scene. PlayerData,
 * CurrentBattleContext and the static BaseUrl are the shared state most methods read, and server
 * time is derived from clock anchors set at login. Player data is saved by a 30-second
 * InvokeRepeating; a battle start swaps it for a periodic battle save and the battle finish
 * restores it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

using SOLNOZO.Network;
using SOLNOZO.Model;
using static SOLNOZO.Model.Craft;
using TD.Session; 
using DalviVan;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

public class GameManager : MonoBehaviour {	
	/// <summary>
	/// Scene build indices passed to Application.LoadLevel and compared with
	/// Application.loadedLevel. Restarts and login prompts happen in LOADING_SCENE, the base view
	/// is EDIT_SCENE, and battles, missions, quests, replays and visits load FIGHT_SCENE.
	/// </summary>
	public const int LOADING_SCENE = 0;
	public const int EDIT_SCENE = 1;
	public const int FIGHT_SCENE = 2;
	public const int PAUSE_SCENE = 3;

	public enum eGameScreens
	{
		/// <summary>
		/// GameStage shares the edit scene index, so casting it to int gives the same value as
		/// EDIT_SCENE.
		/// </summary>
		GameStage = EDIT_SCENE
	}
	#region States
	private LogReporter logReporter;
	/// <summary>
	/// Delegate chain built in InitLogging from the console's handler; HandleAppLog invokes it for
	/// each Unity log message after any error forwarding.
	/// </summary>
	private Application.LogCallback OnAppLog;
	private Texture2D m_questIntroImage = null;
	private Texture2D m_questImage = null;
	private Texture2D m_questIcon = null;
	/// <summary>
	/// Bundles opened by LoadPictureFromAssetBundle, kept by id so several images can be read from
	/// one download; UnloadTextureAssetBundle releases and removes them.
	/// </summary>
	private Dictionary<int, AssetBundle> textureAssetBundles = new Dictionary<int, AssetBundle>();
	/// <summary>
	/// True while LoadQuestPictures runs. GetImagesForQuest uses it to start only one quest
	/// download at a time, and SetQuestPicture polls it before applying a texture.
	/// </summary>
	private bool m_downloadingQuestTextures = false;
	#endregion
		
	#region Settings & Properties
	/// <summary>
	/// Current game server root. ContinueToGetServerInfo restores it from InitialBaseUrl on each
	/// attempt, OnServerInfoRequestCompleted overwrites it with the server-reported game URL, and
	/// GetCDNUrl builds on it outside production.
	/// </summary>
	public static string BaseUrl = "http://game.example/";
    /// <summary>
    /// Copy of BaseUrl taken at the first Start, or at the first server-info request if that comes
    /// earlier; it is the reset point before each server-info attempt.
    /// </summary>
    public static string InitialBaseUrl;
    /// <summary>
    /// Message kept across a restart. HandleError sets it before RestartGame, a successful
    /// server-info answer and DestroyInstance clear it, and it gets an update-required key when the
    /// server demands a newer client.
    /// </summary>
    public static string lastError = string.Empty;
	
	public static bool forceBase64GetEncoding = true;
	public static bool forcePOSTXoring = true;
	
	/// <summary>
	/// Index of the fallback server being tried. GetServerInfo resets it to 0, and an ErrorOnServer
	/// failure advances it before asking LoadingBehaviour.UpdateBaseUrlFromList for the next
	/// address.
	/// </summary>
	int m_currentWWWID = 0;
	
    public string gender = "male";
    /// <summary>
    /// Environment name reported by the server; "prod" switches on the production analytics setup
    /// and CDN choice. It is written through ServerEnviroment so the log reporter stays in sync.
    /// </summary>
    private string serverEnviroment = string.Empty;
    /// <summary>
    /// Set from the auth response; GetLocaleNotEmpty substitutes a default when it is not exactly
    /// five characters long.
    /// </summary>
    public string locale = string.Empty;
    private bool isLoggedInFB = false;

    /// <summary>
    /// PlayerPrefs keys. The device id and the local-account flag use fixed keys. The FB-prefixed
    /// keys get the FB user id appended, so each FB user has separate stored values on one device.
    /// </summary>
    private const string PLAY_ON_FACEBOOK_PREFS_KEY = "POFB_PK";
    private const string DEVICE_ID_PREFS_KEY = "DEVID_PK";
    private const string FB_DEVICE_ID_PREFIX_PREFS_KEY = "FBDEVID_PK";
    private const string FACEBOOK_SESSION_ID_PREFIX_PREFS_KEY = "FBSID_PK";
    private const string LOCAL_ACCOUNT_CONNECTS_TO_FACEBOOK_KEY = "LACTF_PK";

    public static bool isQuitting = false;
    public static int retry = 0;
    public static bool debug = false;
    public static bool cheatTroop = false;
    public static bool forceLocalCdn = false;

    /// <summary>
    /// Rate paired with userCurrency; GetPlayerCurrencyData fills it from browser data and falls
    /// back to 1 when parsing fails.
    /// </summary>
    public static float userCurrencyExchangeRate = 1f;
	

	//MaintenanceMode
	public static bool isMaintenance; //if server is in maintenance mode
	/// <summary>
	/// Computed by PrepareMaintenanceTime from the error text whenever a server answer reports
	/// maintenance.
	/// </summary>
	public static DateTime timetoEndMaintenance; //when to start login again
	public bool isBannedFromChat = false; //if player is banned from chat
	
	public int totalBuys = 0;
	public int giftsCount = 0;
	
	public AsyncOperation currentLoadingOperation = null;
	
	public BrowserCommunicator browserCommunicator;
	
	public bool isActualGameShown = false;
	
	/// <summary>
	/// Static, so only the first Start after launch sees true; that Start records InitialBaseUrl
	/// and logs the application start, and managers created after a restart skip that block.
	/// </summary>
	public static bool loginAtStart = true;
	
	/// <summary>
	/// Static, so it survives a restart; when it is false, a successful login clears the
	/// PLAY_ON_FACEBOOK pref.
	/// </summary>
	private static bool loggedWithDeviceAccount = true;
	
	public bool giftModeEnabled = false;
	
	public bool isNectarIntroduced = false;
	
	public bool isPlayedInAdminTool = false;
	
	public bool guildChatPresenceSentInThisSession = false;
	#endregion
	
	#region Guild War
	public SOLNOZO.Model.GuildWar currentWarData = null;
	
	/// <summary>
	/// Dirty flag raised by UpdateWarData. GetWarData and WasGuildWarDataChanged both clear it, so
	/// only the first reader after an update sees it raised.
	/// </summary>
	public bool currentWarDataChange = false;
	
	/// <summary>
	/// Server-time milliseconds of the last web-triggered save; 0 means none yet.
	/// SavePlayerDataFromWeb uses it to throttle saves.
	/// </summary>
	private static long saveStamp;
	#endregion

    public  bool GardeFenInitialised = false;
    public bool GardeFenIsA = true;
    private bool dowloadingCurrentSetTextures = false;
    /// <summary>
    /// Textures by key: "q_" + quest id + suffix for quests, "smallSetBanner0" or "smallSetBanner1"
    /// for banners. A null value means a load started but produced no image, which SetPicture
    /// treats as absent.
    /// </summary>
    private Dictionary<string, Texture2D> m_downloadedImages = new Dictionary<string, Texture2D>();
    /// <summary>
    /// Last ItemSetWeekId whose banners were loaded; -1 marks that no week has been loaded yet.
    /// </summary>
    private int lastBannerSpriteTaken = -1;

    private bool DefensiveScoreAlreadyComputed = false;

    private string mapPath = null;

    private string mapFilename = null;

    private static GameObject consoleGameObject;

    public string currentEventId = null;

    private TutorialEngine tutorialEngine = null;

    public bool loadinScreenDone = false;

    private InternetConnectionMonitor connectionMonitor = null;

    /// <summary>
    /// Uses the player's locale only when it is exactly five characters, such as "de_DE"; null,
    /// empty or "de" give "en_US". It reads Instance, so calling it can create the singleton.
    /// </summary>
    public static string GetLocaleNotEmpty()
    {
        return !string.IsNullOrEmpty(Instance.locale) && Instance.locale.Length == 5 ? Instance.locale : "en_US";
    }

    /// <summary>
    /// Finds the scene object named "TutorialEngine" on first access and caches its component.
    /// OnLevelWasLoaded clears the cache so the next access searches the new scene. Returns null
    /// when no such object exists.
    /// </summary>
    public TutorialEngine TutorialEngine
    {
        get
        {
            if (tutorialEngine == null)
            {
                GameObject go = GameObject.Find("TutorialEngine");
                if (go != null)
                {
                    tutorialEngine = go.GetComponent<TutorialEngine>();
                }
            }
            return tutorialEngine;
        }
        set
        {
            tutorialEngine = value;
        }
    }

    /// <summary>
    /// Reuses a monitor already on this GameObject or adds one by type name, then caches it;
    /// HandleError reads its Availability to decide whether an error comes from a lost connection.
    /// </summary>
    public InternetConnectionMonitor internetConnectionMonitor
    {
        get
        {
            if (connectionMonitor == null)
            {
                InternetConnectionMonitor monitor = GetComponent<InternetConnectionMonitor>();
                if (monitor == null)
                {
                    gameObject.AddComponent("InternetConnectionMonitor");
                    connectionMonitor = gameObject.GetComponent<InternetConnectionMonitor>();
                }
                else
                {
                    connectionMonitor = monitor;
                }
            }
            return connectionMonitor;
        }
    }

    #region Singleton
    private static GameManager instance;
	/// <summary>
	/// The creation check uses this flag rather than the instance reference; DestroyInstance resets
	/// both together.
	/// </summary>
	private static bool instanceExists = false;
    
	private static bool restartInitiated = false;
	/// <summary>
	/// On first access, creates a new GameObject carrying a GameManager and initialises analytics.
	/// Once isQuitting is set it stops creating and returns whatever instance holds, which can be
	/// null after destruction; GetPlayerData and GetBattleContext check for that.
	/// </summary>
	public static GameManager Instance
	{
		get
		{
			if (!instanceExists && !GameManager.isQuitting)
			{
                instanceExists = true;
                instance = new GameObject("GameManager").AddComponent<GameManager>();
                UnityAnalyticsIntegration.Initialize();
			}
			return instance;
		}
	}

	/// <summary>
	/// Tears the singleton down for a restart. It stops coroutines and pending Invoke calls
	/// (autosave, battle save, relogin), destroys the object, and resets the static flags, the
	/// server clock anchor and the popup state, so the next Instance access builds a fresh manager.
	/// </summary>
	private void DestroyInstance()
	{
		if(instance != null){
			StopAllCoroutines();
	        EventsManager.Instance.LogPlayerLogout();
            GameManager.lastError = string.Empty;
            CancelInvoke();
			Destroy(gameObject);
			instance = null;
			instanceExists = false;
			GameManager.millisecondsOnServerAtLogin = 0;
            FB.isInitCalled = false;
            IsServerInfoAvailable = false;
            OfferPopupBehaviour.shownAtStart = false;
            OfferPopupBehaviour.selectedOffer = 0;
            InstantTrainingPopupBehviaour.shownAtStart = false;
			Debug.Log("Destroying GameManager instance");
		}
	}
	
	/// <summary>
	/// Already in the loading scene, the instance is destroyed at once. Otherwise the object holder
	/// is cleared and the loading scene is loaded, and restartInitiated stays set until
	/// CheckGameRestart runs there.
	/// </summary>
	public static void RestartGame()
	{
		restartInitiated = true;
		
		if (Application.loadedLevel == LOADING_SCENE)
		{
			GameManager.CheckGameRestart();
		}else{
            ImportantGameObjectHolder.Clear();
			Application.LoadLevel(LOADING_SCENE);
		}
	}

	/// <summary>
	/// Does nothing unless a restart was requested and the loading scene is active. The flag is
	/// cleared before destroying, so a second call does nothing.
	/// </summary>
	public static void CheckGameRestart()
	{
		if (restartInitiated && Application.loadedLevel == LOADING_SCENE)
		{
			GameManager.restartInitiated = false;
			GameManager.Instance.DestroyInstance();
		}
	}
	#endregion
	
	#region Data

	public SOLNOZO.Model.Player PlayerData = null;

    public SOLNOZO.Model.GuildWar GuildWarData = null;
	
	public Missions MissionsData = new Missions();
	
	public BattleContext CurrentBattleContext = null;

    public EventData CachedBattleEventData = null;

    public EventData CachedDiscountEventData = null;

    public EventData CachedEventData = null;

    public SOLNOZO.Model.GuildQuestInfo CurrentGuildQuest = null;

    public DateTime CurrentGuildQuestEndTime;
	
	/// <summary>
	/// Instance creates a manager when none exists and the app is not quitting, so this usually
	/// returns PlayerData, which is null before login and after ClearGameData.
	/// </summary>
	public static SOLNOZO.Model.Player GetPlayerData()
	{
		if (GameManager.Instance == null) {
			return null;
		}
		return GameManager.Instance.PlayerData;
	}
	
	public static BattleContext GetBattleContext()
	{
		if (GameManager.Instance == null) {
			return null;
		}
		return GameManager.Instance.CurrentBattleContext;
	}
	
	/// <summary>
	/// Created and started in Awake, pumped in Update and FixedUpdate, stopped and set to null in
	/// OnDestroy.
	/// </summary>
	public JobsManager JobsManager { 
		get { 
			return m_jobsManager; 
		} 
	}
	
	private JobsManager m_jobsManager = null;
	
	public ResourceManager resourceManager = null;
	
	private NetworkManager networkManager = null;

    /// <summary>
    /// Finds or adds the NetworkManager component on first use. Methods that read the
    /// networkManager field directly depend on Start having called InitializeNetworkManager, which
    /// it skips in the scene named "Editor".
    /// </summary>
    public NetworkManager GetNetworkManager()
    {
        if (networkManager == null)
        {
            InitializeNetworkManager();
        }
        return networkManager;
    }

    private void InitializeNetworkManager()
    {
        if (networkManager == null)
        {
            networkManager = this.gameObject.GetComponent<NetworkManager>();
            if (networkManager == null)
            {
                networkManager = this.gameObject.AddComponent<NetworkManager>();
            }
        }
    }

    private ExperienceHelper experienceHelper = null;

	public AchievementHelper achievementHelper = null;
	
	public NotificationManager notificationManager = null;
	
	public FriendsManager friendsManager = null;
	#endregion
	
	#region Login (old)
    /// <summary>
    /// Created anew for each "gpd" player-data answer; the "upd" branch calls it, so an update
    /// answer has to follow a get.
    /// </summary>
    public PlayerDataVerifier playerDataVerifier {get; private set;}
	
	/// <summary>
	/// Server clock anchors: the server time at login in milliseconds, and the app's realtime clock
	/// in milliseconds at that moment. GetTimeNowInMiliseconds combines the two.
	/// </summary>
	private static long millisecondsOnServerAtLogin = 0;
	private static long millisecondsFromApplicationStart = 0;
	/// <summary>
	/// End of the user lock in server milliseconds, from LockExpirationTick / 10000.
	/// </summary>
	private static long timeLockExpiration = 0;
	
    /// <summary>
    /// Returns null while FB reports no login, otherwise the FB user id.
    /// </summary>
    public static string GetFacebookID()
    {
        if (FB.IsLoggedIn == false)
        {
            return null;
        }

        return FB.UserId;
    }

    /// <summary>
    /// Chooses the key. With FB logged in it is the prefix plus the FB id, and there is no key if
    /// the id is empty; otherwise it is the local key. FacebookDeviceID and SessionID pass a null
    /// local key, so their reads return null while logged out. Example: prefix "FBSID_PK" and id
    /// "123" read the key "FBSID_PK123".
    /// </summary>
    private static string GetMobilePrefsString(string localPrefsKey, string facebookPrefsKeyPrefix)
    {
        string key = null;

        if (FB.IsLoggedIn == true)
        {
            if (GetFacebookID() != null && GetFacebookID().Length > 0)
            {
                key = facebookPrefsKeyPrefix + GetFacebookID();
            }
        }
        else
        {
            key = localPrefsKey;
        }

        if (key != null && PlayerPrefs.HasKey(key))
        {
            return PlayerPrefs.GetString(key);
        }
        return null;
    }

    /// <summary>
    /// Uses the same key choice as GetMobilePrefsString. When no key results, the value is dropped,
    /// so SessionID and FacebookDeviceID writes made while logged out have no effect. Prefs are
    /// saved immediately.
    /// </summary>
    private static void SetMobilePrefsString(string localPrefsKey, string facebookPrefsKeyPrefix, string value)
    {
        string key = null;

        if (FB.IsLoggedIn == true)
        {
            if (GetFacebookID() != null && GetFacebookID().Length > 0)
            {
                key = facebookPrefsKeyPrefix + GetFacebookID();
            }
        }
        else
        {
            key = localPrefsKey;
        }

        if (key != null)
        {
            PlayerPrefs.SetString(key, value);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Plain device-wide key, independent of FB login; it reads null until OnMobilePlayerRegistered
    /// stores a generated id.
    /// </summary>
    public static string DeviceID
    {
        get
        {
            if (PlayerPrefs.HasKey(DEVICE_ID_PREFS_KEY))
            {
                return PlayerPrefs.GetString(DEVICE_ID_PREFS_KEY);
            }
            return null;
        }
        set
        {
            PlayerPrefs.SetString(DEVICE_ID_PREFS_KEY, value);
            PlayerPrefs.Save();
        }
    }

    private static string FacebookDeviceID
    {
        get
        {
            return GetMobilePrefsString(null, FB_DEVICE_ID_PREFIX_PREFS_KEY);
        }
        set
        {
            SetMobilePrefsString(null, FB_DEVICE_ID_PREFIX_PREFS_KEY, value);
        }
    }

    public static string SessionID
    {
        get
        {
            return GetMobilePrefsString(null, FACEBOOK_SESSION_ID_PREFIX_PREFS_KEY);
        }
        set
        {
            SetMobilePrefsString(null, FACEBOOK_SESSION_ID_PREFIX_PREFS_KEY, value);
        }
    }

    /// <summary>
    /// True only when the stored int is 1; a missing key reads as false. The setter is private and
    /// writes 1 or 0.
    /// </summary>
    public bool LocalAccountConnectsToFacebook
    {
        get
        {
            return PlayerPrefs.HasKey(LOCAL_ACCOUNT_CONNECTS_TO_FACEBOOK_KEY) && PlayerPrefs.GetInt(LOCAL_ACCOUNT_CONNECTS_TO_FACEBOOK_KEY) == 1;
        }
        private set
        {
            PlayerPrefs.SetInt(LOCAL_ACCOUNT_CONNECTS_TO_FACEBOOK_KEY, value == true ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    private SocialPlatformsManager socialPlatformsManager = null;
    public SocialPlatformsManager SocialPlatformsManager
    {
        get
        {
            if (socialPlatformsManager == null)
            {
                socialPlatformsManager = new SocialPlatformsManager();
            }
            return socialPlatformsManager;
        }
    }
    
    public void MobileLoginWithDeviceId()
    {
       SocialPlatformsManager.RegisterNewAccount();
    }

    public void LoginByFacebook()
    {
        SocialPlatformsManager.LoginToFacebook();
    }

    private int loginRetries = 0;
    private const int MAX_LOGIN_RETRIES = 1;

    /// <summary>
    /// Clears the game data first, so PlayerData is null afterwards. With neglectLoginCounter
    /// false, the first call passes (the counter becomes 1) and the second falls through (2 exceeds
    /// MAX_LOGIN_RETRIES), which shows the auth prompt and resets the counter. The passing branch
    /// acts only when a login already succeeded in this process: it restarts the loading UI and
    /// shows the authentication prompt again.
    /// </summary>
    public void LoginRetry(bool neglectLoginCounter)
    {
        GameManager.isMaintenance = false;
        ClearGameData();
        if (neglectLoginCounter || ++loginRetries <= MAX_LOGIN_RETRIES)
        {
            if (successfulLogin)
            {
                if (Application.loadedLevel == LOADING_SCENE)
                {
                    GameObject go = GameObject.Find("LoadingLabel");
                    go.GetComponent<LoadingBehaviour>().HidePanels();
                    go.GetComponent<LoadingBehaviour>().StartLoading();
                }
                LoginWithPreviousChoice();
            }
        }
        else
        {
            GameObject go = GameObject.Find("LoadingLabel");

            if (go != null && go.GetComponent<LoadingBehaviour>() != null)
            {
                go.GetComponent<LoadingBehaviour>().PromptForAuthenticationMethod();
            }
            loginRetries = 0;
        }
    }

    public void LoginRetry()
    {
        LoginRetry(false);
    }

	public static void Relogin(bool neglectReloginCounter)
	{
        Instance.LoginRetry(neglectReloginCounter);
	}

    public static void Quit()
    {
        Application.Quit();
    }

    [NotRenamed]
    public static void SavePlayerDataFromWeb()
    {
        // Throttled to one save per 5000 ms of server time. With saveStamp at 1,000,000, a call at
        // 1,003,000 is ignored and one at 1,006,000 saves. After saving, it restarts the 30-second
        // autosave timer.
        if (saveStamp == 0 || GetTimeNowInMiliseconds() - saveStamp > 5000)
        {
            saveStamp = GetTimeNowInMiliseconds();
            Instance.SavePlayerData();
            Instance.ResumePlayerDataAutosave();
        }
    }
	
	/// <summary>
	/// Called by name through InvokeRepeating, so renaming it stops autosave. When gift mode is on
	/// and gifts are pending, the gift update replaces the plain data update, and the local gift
	/// list is cleared right after the request is sent. Without PlayerData or a network manager, it
	/// logs an analytics error instead of saving.
	/// </summary>
	public void SavePlayerData()
	{
		if (PlayerData != null && networkManager != null) {

			if (giftModeEnabled && PlayerData.HaveGiftsToUpdate())
			{		
				System.DateTime d = System.DateTime.Now;
				Debug.Log(d.ToString("MMM dd") + System.DateTime.Now.ToString("T") + " - Save player data (Update gifts)" );
				networkManager.UpdateGiftsData(PlayerData, OnUpdateGiftsDataRequestCompleteHandler);
				PlayerData.ClearGifts();
			}
			else
			{
				System.DateTime d = System.DateTime.Now;
				Debug.Log(d.ToString("MMM dd") + System.DateTime.Now.ToString("T") + " - Save player data" );
				networkManager.UpdatePlayerData(PlayerData, OnPlayerDataRequestCompleteHandler);
			}
		}else{
			System.DateTime d = System.DateTime.Now;
			Debug.Log(d.ToString("MMM dd") + System.DateTime.Now.ToString("T") + " - No player data to save" );
            EventsManager.Instance.LogPlayerDataError("PlayerDataIsNullOnSave");
		}
	}
	
	/// <summary>
	/// Purchase-style calls send the request and then restart the autosave timer, which pushes the
	/// next periodic save 30 seconds past the request.
	/// </summary>
	public void BuyItem(SOLNOZO.Model.ShopStats itemToBuy, int quantity, OnBuyRequestCompleteHandler handler = null)
	{
		if (PlayerData != null && networkManager != null) {
			networkManager.BuyItem(PlayerData, itemToBuy, quantity, OnBuyRequestCompleteHandler, handler);
            ResumePlayerDataAutosave(); // Buy request also saves player data
		}
	}
	
	public void AccelerateBuilding(SOLNOZO.Model.Building buildingData, int timeToAccelerate)
	{
		if (PlayerData != null && networkManager != null) {
			networkManager.AccelerateBuilding(PlayerData, buildingData, timeToAccelerate, OnBuyRequestCompleteHandler);
            ResumePlayerDataAutosave(); // Buy request also saves player data
		}
	}

    public void AccelerateGemTree(SOLNOZO.Model.Building buildingData, int timeToAccelerate)
    {
        if (PlayerData != null && networkManager != null)
        {
            // The server receives the gem price computed by WorldStats for the accelerated
            // seconds; the answer drives the gem tree animation through OnGetRandomGemNum.
            networkManager.AccelerateGemTree(buildingData, timeToAccelerate, SOLNOZO.Model.WorldStats.GetPriceForAccelerationInSeconds(timeToAccelerate), PlayerData, OnGetRandomGemNum);
            ResumePlayerDataAutosave(); // Buy request also saves player data
        }
    }

    public void CollectOnlineBonusGem(int gems)
    {
        if (PlayerData != null && networkManager != null)
        {
            networkManager.CollectOnlineBonusGems(gems, PlayerData, null);
            ResumePlayerDataAutosave(); // Buy request also saves player data
        }
    }

    public void CollectGem(int gemsMin, int gemsMax, int treeId, int posX, int posY)
    {
        if (PlayerData != null && networkManager != null)
        {
            networkManager.CollectGems(gemsMin, gemsMax, treeId, posX, posY, PlayerData, OnGetRandomGemNum);
            ResumePlayerDataAutosave(); // Buy request also saves player data
        }
    }
	
	public void FinalizeSuccessfulGemTransaction(SOLNOZO.Model.ShopStats item)
    {
        PlayerData.StoreHardCurrency(item.GetItemID());
        
		if (ImportantGameObjectHolder.editUIManager != null)
        {
            ImportantGameObjectHolder.editUIManager.UpdatePlayerData();
        }
        EventsManager.Instance.LogBuyGems(item);
    }

	/// <summary>
	/// Crafting, selling and hero purchases cancel autosave without resuming it here; resuming is
	/// left to the supplied handler or a later call.
	/// </summary>
	public void CraftHeroItem(Hero currentHero, CraftingType type, bool usedCraftingToken, OnBuyRequestCompleteHandler handler)
	{
		if (networkManager != null) {
			CancelPlayerDataAutoSave();
			networkManager.CraftItem(PlayerData, type, usedCraftingToken, handler, currentHero);
		}
	}
	
	public void CraftArtifact(CraftingType type, bool usedCraftingToken, OnBuyRequestCompleteHandler handler)
	{
		if (networkManager != null) {
			CancelPlayerDataAutoSave();
			networkManager.CraftItem(PlayerData, type, usedCraftingToken, handler, null);
		}
	}
	
	public void SellItem(OnBuyRequestCompleteHandler handler)
	{
		if (networkManager != null) {
			CancelPlayerDataAutoSave();
			networkManager.SellItem(PlayerData, handler);
		}
	}
	
	public void BuyHero(HeroStats.Type heroType, OnBuyRequestCompleteHandler handler)
	{
		if (networkManager != null) {
			CancelPlayerDataAutoSave();
			networkManager.BuyHero(PlayerData, heroType, handler);
		}
	}
	
	public void LogTownhallUpgrade(OnBuyRequestCompleteHandler handler = null)
    {
        if (networkManager != null)
        {
            networkManager.LogTownhallUpgrade(PlayerData, handler);
        }
    }
	
	/// <summary>
	/// Repeats every 30 seconds once OnBattleStartHandler schedules it. It saves only a non-test
	/// battle in the Attacking state, and saves player data as well. Passing GetWarData clears the
	/// war-changed flag.
	/// </summary>
	public void SaveBattleData()
	{
		if (CurrentBattleContext != null && 
		    CurrentBattleContext.State == BattleContext.BattleState.Attacking &&
		    CurrentBattleContext.isTestBattle == false) {
			GetNetworkManager().UpdateBattleData(CurrentBattleContext, false, GetTimeNowInMiliseconds(), GetWarData(), OnSaveBattleRequestCompleteHandler);
			SavePlayerData();
		}
	}
	
	public void RewardGemsAfterAchievement(int achievementID, int achievemenLevel, int gemReward, OnAchievementRewardRequestCompleteHandler handler)
	{
		if (PlayerData != null && networkManager != null) {
			networkManager.AchievementRewardUpdate(PlayerData, achievementID, achievemenLevel, gemReward, handler);
            ResumePlayerDataAutosave(); // Gem reward request also saves player data
		}
	}
	
	/// <summary>
	/// Sends mission progress with the current battle context; the answer handler copies the random
	/// reward fields back into the battle.
	/// </summary>
	public void SaveMissionData()
	{
		System.DateTime d = System.DateTime.Now;
		Debug.Log(d.ToString("MMM dd") + System.DateTime.Now.ToString("T") + " - Invoke SaveMissionData" );
		networkManager.UpdateMissionBattleData(MissionsData, CurrentBattleContext, OnSaveMissionRequestCompleteHandler);
	}
	
	public void ActivateSpecialArtifact(Artifact artifact, System.Action<SpecialArtifactRequest> handler)
	{
		networkManager.ActivateSpecialArtifact(PlayerData, artifact, handler);	
	}
	
	/// <summary>
	/// Cancelling first keeps repeating schedules from stacking. The first save comes 30 seconds
	/// after the call and then every 30 seconds. The logging is wrapped so a formatting failure
	/// cannot stop the method, and it returns true in every case.
	/// </summary>
	public bool ResumePlayerDataAutosave()
	{
		CancelPlayerDataAutoSave();
		InvokeRepeating("SavePlayerData", 30, 30);
		try
		{
			System.DateTime d = System.DateTime.Now;
			Debug.Log(d.ToString("MMM dd") + System.DateTime.Now.ToString("T") + " - Start SavePlayerData Invoke" );
		}catch (System.Exception)
		{

		}
		return true;
	}
	
	/// <summary>
	/// Stops only the SavePlayerData repetition; the battle save and other Invoke calls keep
	/// running.
	/// </summary>
	public void CancelPlayerDataAutoSave()
	{
		CancelInvoke("SavePlayerData");
		try
		{
			System.DateTime d = System.DateTime.Now;
			Debug.Log(d.ToString("MMM dd") + System.DateTime.Now.ToString("T") + " - Cancel SavePlayerData Invoke" );
		}catch (System.Exception)
		{
			
		}
	}

	/// <summary>
	/// Autosave stays off until OnInstantArmyRecruited resumes it, and a black loading overlay
	/// fades in while the request runs.
	/// </summary>
	public void RecruitInstantly(int price)
	{
		CancelPlayerDataAutoSave();
		MapManager.FadeBlackBackground(-1, -1, -1, -2.8f , 0.6f, -1, true, "{loading} ", LayerMask.NameToLayer("Top"));		
		networkManager.RecruitInstantly(PlayerData, price, OnInstantArmyRecruited);
	}

    public void CancelRecruitInstantly(int price)
    {
        networkManager.CancelRecruitInstantly(price);
    }
	
	public void CloseSpecialOfferPopup(int offerId)
	{
		networkManager.CloseSpecialOfferPopup(offerId);
	}

	/// <summary>
	/// Stores the war for IsGuildWarActive and for the war-point calculation in
	/// OnGetBattleRequestCompleteHandler, then asks for an opponent matched on crowns, townhall
	/// level and player level.
	/// </summary>
	public void LoadAttackModeSceneWithRandomBattleData(SOLNOZO.Model.GuildWar war)
	{
		GuildWarData = war;
		networkManager.GetRandomBattleData(
            PlayerData.GetCrowns(), PlayerData.GetTownhallLevel(), PlayerData.GetLevel(), OnGetBattleRequestCompleteHandler);
	}
	
	/// <summary>
	/// Each WithDelay variant waits 0.6 s, the same time the loading fades here use, before sending
	/// its request.
	/// </summary>
	public IEnumerator LoadAttackModeSceneWithRandomBattleDataWithDelay(SOLNOZO.Model.GuildWar war)
	{
		yield return new WaitForSeconds(0.6f);
		LoadAttackModeSceneWithRandomBattleData(war);
	}

    public void LoadAttackModeSceneWithSpecificBattleData(Replay replay, SOLNOZO.Model.GuildWar war)
    {
		GuildWarData = war;
        networkManager.GetSpecificBattleData(replay, OnGetBattleRequestCompleteHandler);
    }

    public IEnumerator LoadAttackModeSceneWithSpecificBattleDataWithDelay(Replay replay, SOLNOZO.Model.GuildWar war)
    {
        yield return new WaitForSeconds(0.6f);
        LoadAttackModeSceneWithSpecificBattleData(replay, war);
    }
	
	public void LoadAttackModeSceneWithWarBattleData(int enemyId, SOLNOZO.Model.GuildWar war)
	{
		GuildWarData = war;
		networkManager.GetWarBattleData(enemyId, OnGetBattleRequestCompleteHandler);
	}
	
	public IEnumerator LoadAttackModeSceneWithWarBattleDataWithDelay(int enemyId, SOLNOZO.Model.GuildWar war)
	{
		yield return new WaitForSeconds(0.6f);
		LoadAttackModeSceneWithWarBattleData(enemyId, war);
	}
	
	/// <summary>
	/// Passes the stored level info when mission data exists. After ClearGameData, MissionsData is
	/// null and null is sent instead.
	/// </summary>
	public void LoadAttackModeSceneForMission(int level)
	{
		EventsManager.Instance.LogMissionStarted(level);
		if (MissionsData != null)
        {
			networkManager.GetMissionBattleData(level, MissionsData.GetLevelInfo(level), OnGetMissionRequestCompleteHandler);
		}else
        {
			networkManager.GetMissionBattleData(level, null, OnGetMissionRequestCompleteHandler);
		}
	}
	
	public IEnumerator LoadAttackModeSceneForMissionWithDelay(int level)
	{
		yield return new WaitForSeconds(0.6f);
		LoadAttackModeSceneForMission(level);
	}
	
	public IEnumerator LoadAttackModeSceneForQuestWithDelay(BattleContext questBattleContext)
	{
		yield return new WaitForSeconds(0.6f);
		LoadAttackModeSceneForQuest(questBattleContext);
	}
	
	public void LoadAttackModeSceneForReplay(long battleId)
	{
		networkManager.GetBattleReplay(battleId, OnGetBattleReplayRequestCompleteHandler);
		EventsManager.Instance.LogReplayStarted();
	}
	
	public IEnumerator LoadAttackModeSceneForReplayWithDelay(long battleId)
	{
		yield return new WaitForSeconds(0.6f);
		LoadAttackModeSceneForReplay(battleId);
	}
	
	/// <summary>
	/// Visits need no server request. A local battle context with only a defender and isVisit set
	/// goes straight into the fight scene, with no battle event handlers attached.
	/// </summary>
	public void LoadAttackModeSceneForVisit(SOLNOZO.Model.Player visitedPlayer)
	{
		BattleContext battle = new BattleContext(0);
		battle.Defender = visitedPlayer;
		battle.isVisit = true;
		StartBattleMode(battle);
	}
	
	public IEnumerator LoadAttackModeSceneForVisitWithDelay(SOLNOZO.Model.Player visitedPlayer)
	{
		yield return new WaitForSeconds(0.6f);
		LoadAttackModeSceneForVisit(visitedPlayer);
	}

    /// <summary>
    /// Runs in two phases. With no player data it only asks the server for it, and the "gpd" answer
    /// starts this coroutine again. With data, it adds the experience and achievement helpers once,
    /// requests replays, drops the old battle context, waits until the edit scene can be streamed
    /// plus one more second, starts the async load and restarts autosave.
    /// </summary>
    private IEnumerator LoadEditModeScene()
    {
		if (PlayerData == null)
        {
			networkManager.GetPlayerData(networkManager.GetAuthToken().UserID, OnPlayerDataRequestCompleteHandler);
		}
        else
        {
			if (experienceHelper == null)
            {
				experienceHelper = gameObject.AddComponent<ExperienceHelper>();
                experienceHelper.Init();
            }
			if (achievementHelper == null)
            { 
				achievementHelper = gameObject.AddComponent<AchievementHelper>();
                achievementHelper.Init();
            }
			
			networkManager.GetReplayData(OnReplayDataRequestCompleteHandler);
			
			CleanupBattleContext();
			ImportantGameObjectHolder.Clear();
			
			while (Application.CanStreamedLevelBeLoaded(EDIT_SCENE) == false)
			{
				yield return null;
			}
			
			yield return new WaitForSeconds(1f);
			currentLoadingOperation = Application.LoadLevelAsync(EDIT_SCENE);
			
			ResumePlayerDataAutosave();
		}
	}
	
	/// <summary>
	/// Every handler that installs a new battle context calls this first, so the previous context
	/// is destroyed before its reference is replaced.
	/// </summary>
	private void CleanupBattleContext()
	{
		if (CurrentBattleContext != null)
		{
			CurrentBattleContext.Destroy();
			CurrentBattleContext = null;
		}
	}
	#endregion
	
	/// <summary>
	/// Whole days of server time; for example, 172,800 s becomes 172,800 / 3600 / 24 = 2.
	/// </summary>
	public static int GetTimeNowInDays()
	{
		return (int)(GetTimeNowInSeconds() / 3600 / 24);
	}

    public static long GetTimeNowInSeconds()
    {
        return GetTimeNowInMiliseconds() / 1000;
    }

	public static long GetTimeNowInMiliseconds()
	{
		// Example: login at 12.5 s of app time with the server at 1,000,000 ms; at 20 s this gives
		// 20,000 − 12,500 + 1,000,000 = 1,007,500 ms. Before login both anchors are 0, so the
		// result is just app uptime.
		return (long)(Time.realtimeSinceStartup * 1000) - millisecondsFromApplicationStart + millisecondsOnServerAtLogin;
	}
	
	public static long GetServerTimeZeroInSeconds()
	{
		return GetServerTimeZeroInMiliseconds()/1000;
	}
	
	public static long GetServerTimeZeroInMiliseconds()
	{
		// Ticks count 100 ns, so dividing by 10,000 gives milliseconds counted from year 1, here
		// 62,135,596,800,000 for the value built on this line.
		DateTime d = new DateTime(1970, 1, 1);
		return d.Ticks / 10000;
	}
	
	/// <summary>
	/// Compares day indexes from WorldStats.MillisecondsToDays, so the timestamp has to use the
	/// same millisecond scale as GetTimeNowInMiliseconds.
	/// </summary>
	public static bool IsToday(long timestamp)
	{
		return WorldStats.MillisecondsToDays(GetTimeNowInMiliseconds()) == WorldStats.MillisecondsToDays(timestamp);
	}
	
	public static long GetLockExpirationTimeInMiliseconds()
	{
		return timeLockExpiration;
	}
	
	/// <summary>
	/// Only a non-empty generated id is stored. With FB logged in it goes to both the FB-keyed slot
	/// and the plain device key.
	/// </summary>
	public void OnMobilePlayerRegistered(MobileAccountModificationRequest req) 
	{
		if (req.Result == Request.ResultType.Success)
		{
            if (req.GeneratedDeviceId != null && req.GeneratedDeviceId.Length > 0)
            {
                if (FB.IsLoggedIn)
                {
                    FacebookDeviceID = req.GeneratedDeviceId;
                }
                DeviceID = req.GeneratedDeviceId;
            }
		}else{
			HandleError(req);
		}
	}

	/// <summary>
	/// With a successful, unlocked answer, it starts the analytics session, cancels pending Login
	/// retries, removes the loading lock and marks the login as successful. The clock anchors,
	/// profile fields, game params and scene load below run for any successful answer. Dividing the
	/// server ticks by 10,000 gives milliseconds, and realtime is sampled right after, so
	/// GetTimeNowInMiliseconds counts from this moment.
	/// </summary>
	public void OnAuthRequestCompleteHandler(AuthRequest req)
	{
		if (req.Result == Request.ResultType.Success)
		{
			if (req.UserLocked == false) {

                EventsManager.Instance.StartSession();
                CancelInvoke("Login");
				if (Application.loadedLevel == LOADING_SCENE)
				{
					GameObject go = GameObject.Find("LoadingLabel");
					if (go != null)
					{
						go.GetComponent<LoadingBehaviour>().RemoveLock();
					}
					
				}
	            successfulLogin = true;
				if(loggedWithDeviceAccount == false)
				{
					PlayerPrefs.SetString(PLAY_ON_FACEBOOK_PREFS_KEY, String.Empty);
					PlayerPrefs.Save();
				}
				
                // Fetches the linked social accounts in the background; the result only updates
                // SocialPlatformsManager.
                GetNetworkManager().ListSocialPlatformAccounts((listRequest) =>
                { SocialPlatformsManager.UpdateAccounts(listRequest.fbid, listRequest.socialPlatforms); });
			}
			millisecondsOnServerAtLogin = req.Token.TicksOnServerTimeAtLogin / 10000;
			millisecondsFromApplicationStart = (long)(Time.realtimeSinceStartup * 1000);
			
			gender = req.gender;
			
			UnityAnalyticsIntegration.LogGender(gender);
			
			isBannedFromChat = req.chatBan;
			totalBuys = req.buys;
			giftsCount = req.giftsCount;
			locale = req.locale;
			
			WorldStats.GetInstance().SetSeasonEndDate(req.serverGlobalEndOfSeasonTime);
			WorldStats.GetInstance().SetSprintEndDate(req.serverGlobalEndOfSeasonTime);
			EventsManager.Instance.Initialize();
			GameParams.FromString(req.gameParams);
			ChartboostHandler.Initialize();
            if (FB.IsLoggedIn)
            {
                friendsManager.Initialize();
            }

			// When PlayerData is still null, as after ClearGameData, LoadEditModeScene requests it
			// instead of loading the scene.
			this.StartSecureCoroutine(LoadEditModeScene());
		}else{
			HandleError(req);
		}
	}
	
    /// <summary>
    /// Dispatches on the request method: "upd" acknowledges a save, and "gpd" installs fresh player
    /// and mission data. Gift sending, gift notices and the achievement refresh at the end run for
    /// both, unless the tutorial branch returns early.
    /// </summary>
    protected void OnPlayerDataRequestCompleteHandler(PlayerDataRequest req)
	{
		Debug.Log(System.DateTime.Now.ToString("MMM dd") + System.DateTime.Now.ToString("T") +  " - Answer from data update received! " + req.Result + " " + req.ErrorMessage);
		EditUIManager editUIManager = ImportantGameObjectHolder.editUIManager;

		if (req.Result == Request.ResultType.Success) {
			if (req.Method == "upd") { //update
				playerDataVerifier.SuccessfulServerUpdate();
                CheckConnectedToFacebookAchievement();
				if (editUIManager != null) {
					editUIManager.UpdatePlayerData();
				}
				System.DateTime d = System.DateTime.Now;
				Debug.Log(d.ToString("MMM dd") + System.DateTime.Now.ToString("T") +  " - Player Data Updated!" );
				
				
			}else if (req.Method == "gpd") { //get
	            PlayerData = req.PlayerData;
				MissionsData = req.MissionsData;

                if (PlayerData != null)
                {
                    EventsManager.Instance.SetAnalyticsUserId(PlayerData.id.ToString());
                    EventsManager.Instance.EnableConversionEvents(PlayerData.IsInTutorial());
                    if (Instance.ServerEnviroment == "prod")
                    {
                        AppsFlyer.playerID = PlayerData.id.ToString();
                        AppsFlyer.SetAppsFlyer();

                        UnityAnalyticsIntegration.Initialize();
                        UnityAnalyticsIntegration.LogGender(gender);
                    }
                }

                AndroidNativeNotivication.RequestToken();

				playerDataVerifier = new PlayerDataVerifier();

				InAppPurchaseManager.Instance.RequestStandardProducts();

				// Tutorial
				if (PlayerData.IsInTutorial()) {
					EventsManager.Instance.LogPlayerSignup();
					PlayerData.newAchievements = FeatureExtensions.IsEnabled(Feature.NewAchievements, PlayerData.AbGroup);
					if (FeatureExtensions.IsEnabled(Feature.NoTutorial, PlayerData.AbGroup))
					{
						PlayerData.tutorialStep = -2; // exit tutorial
					}
					else
					{
                        ResumePlayerDataAutosave();
                        LoadAttackModeSceneForMission(0);
						return;
					}
				}
				
				EventsManager.Instance.LogPlayerLogin();
				this.StartSecureCoroutine(LoadEditModeScene());
				
				// Subscribed here and fired once right away, so the guild emblem or troop-request
				// stamp matches the current state.
				PlayerData.GuildStatusChangedEvent += OnPlayerGuildChanged;
				PlayerData.WarStatusChangedEvent += OnPlayerWarChanged;
				OnPlayerGuildChanged();
				
				Check2ndDayRetention();
                if (!DefensiveScoreAlreadyComputed)
                {
                    PlayerData.ComputeDefensiveScore();
                } 
				
			}

            // Runs for both "upd" and "gpd" answers, so gifts accumulated since the last answer
            // are flushed without waiting for the autosave.
            TrySendGiftsUpdate();
			ShowGiftsNotifications();

            if (Application.loadedLevelName == "Edit")
            {
                UpdatePlayerDataAchievements();            
            }
		} else {
			HandleError(req);
		}
		
	}
	
	/// <summary>
	/// Failures are ignored here; success parses the replays and refreshes the notification stamp.
	/// </summary>
	protected void OnReplayDataRequestCompleteHandler(PlayerDataRequest req)
	{
		if (req.Result == Request.ResultType.Success)
		{
			PlayerData.ParseReplays(req.replayData);
			EditUIManager uiManager = ImportantGameObjectHolder.editUIManager;
			if (uiManager != null)
			{
				uiManager.UpdateNotificationStamp();
			}
		}
	}

    /// <summary>
    /// Records this login time. For players with an earlier login, it checks that the account is
    /// one day past creation and that this login's day index is exactly one more than the previous
    /// login's; only then is the pixel event with id 3 tracked.
    /// </summary>
    public void Check2ndDayRetention()
    {
        PlayerData.currentLoginDateTime = GetTimeNowInMiliseconds();

        if (PlayerData.lastLoginDateTime != 0)
        {
            long daysSinceRegistration = WorldStats.MillisecondsToDays(PlayerData.currentLoginDateTime - (PlayerData.creationDateTime.Ticks / 10000));
            if (daysSinceRegistration == 1) // Are still in 2nd day after registration
            {
                long currentLoginTimeInDays = WorldStats.MillisecondsToDays(PlayerData.currentLoginDateTime);
                long lastLoginTimeInDays = WorldStats.MillisecondsToDays(PlayerData.lastLoginDateTime);
                if (currentLoginTimeInDays - lastLoginTimeInDays == 1)
                {
                    EventsManager.Instance.TrackPixelEvent(3);
                }
            }
        }
    }

    /// <summary>
    /// Sends pending gifts once, clears them locally, then restarts the autosave timer.
    /// </summary>
    public void TrySendGiftsUpdate()
    {
        if (PlayerData != null && PlayerData.HaveGiftsToUpdate())
        {
            networkManager.UpdateGiftsData(PlayerData, OnUpdateGiftsDataRequestCompleteHandler);
            PlayerData.ClearGifts();
            ResumePlayerDataAutosave(); // Gift update request also saves player data
        }
    }

	/// <summary>
	/// Works only in the edit scene. Accepted gifts are shown once, and the list is replaced so
	/// they are not shown again. Then guild, war, quest and bonus gift types are queued for
	/// acknowledgement unless they are accepted or their id is already queued.
	/// </summary>
	private void ShowGiftsNotifications()
	{
		EditUIManager editUIManager = null;
		if(Application.loadedLevel == EDIT_SCENE){
			editUIManager = ImportantGameObjectHolder.editUIManager;	
		}
		if (editUIManager != null && PlayerData != null)
        {
			this.StartSecureCoroutine(editUIManager.ShowGiftsNotifications(PlayerData.giftsAccepted));
            PlayerData.giftsAccepted = new List<Gift>();
            
			foreach(Gift currentGift in PlayerData.gifts)
            {
				if(currentGift.type == Gift.GiftType.GuildLeagueEnd || 
				   currentGift.type == Gift.GiftType.GuildWarEnd ||
                   currentGift.type == Gift.GiftType.GuildmateBonusGift ||
				   currentGift.type == Gift.GiftType.GuildWarStart ||
				   currentGift.type == Gift.GiftType.BonusGift ||
                   currentGift.type == Gift.GiftType.GuildQuestEnd ||
				   currentGift.type == Gift.GiftType.GuildQuestStart )
                {
                    if (!currentGift.accepted && !PlayerData.rewardsToAcknowledge.Contains(currentGift.giftId))
                    {
                        editUIManager.AddRewardToAcknowledge(currentGift);
                    }
                }
            }
		}
	}

    /// <summary>
    /// Requires a guild id above 0 and a non-negative guild role.
    /// </summary>
    private void ShowTroopRequestsStamp()
    {
        if (PlayerData != null && PlayerData.gid > 0 && PlayerData.guildRole >= 0)
        {
            networkManager.GetGuildData(PlayerData.gid, OnGuildDataRequestCompleteHangler);
        }
    }
	
	/// <summary>
	/// Shows the troop-request stamp when at least one other member has open requests the player
	/// has not donated to, stopping at the first such member. The emblem is set for any guild
	/// answer received in the edit scene.
	/// </summary>
	protected void OnGuildDataRequestCompleteHangler(GuildDataRequest req)
    {
		if (req != null && req.GuildData != null && Application.loadedLevel == EDIT_SCENE)
        {
			// request stamp
			foreach (Guild.Member member in req.GuildData.Members)
			{
				if (member.id != PlayerData.id && member.requestedTroopsNumber > 0 && !member.donaters.Contains(PlayerData.id))
				{
					if(ImportantGameObjectHolder.editUIManager){
						ImportantGameObjectHolder.editUIManager.ShowTroopRequestsStamp(true);
					}
					break;
				}
			}
			
            if (ImportantGameObjectHolder.editUIManager)
            {
                ImportantGameObjectHolder.editUIManager.SetPlayerGuildEmlbemId(req.GuildData.EmblemId);
            }
		}
	}

    /// <summary>
    /// Outside the edit scene, or without a guild, the emblem is reset to -1.
    /// </summary>
    private void OnPlayerGuildChanged()
    {
        if (Application.loadedLevel == EDIT_SCENE && GetPlayerData().gid > 0 && GetPlayerData().guildRole >= 0)
        {
            ShowTroopRequestsStamp();
        }
        else if (ImportantGameObjectHolder.editUIManager)
        {
            ImportantGameObjectHolder.editUIManager.SetPlayerGuildEmlbemId(-1);
        }
    }
	
	/// <summary>
	/// Judges war state at the current server time and posts the matching notification text key.
	/// </summary>
	private void OnPlayerWarChanged()
	{
		if (Application.loadedLevel == EDIT_SCENE) {
			if (GetPlayerData().IsAtWar(GetTimeNowInMiliseconds())) {
				ImportantGameObjectHolder.notificationPanel.AddText("{notification_warstarted}");
			}else{
				ImportantGameObjectHolder.notificationPanel.AddText("{notification_warfinished}");
			}
		}
	}
	
	protected void OnUpdateGiftsDataRequestCompleteHandler(GiftRequest req)
	{
	}
	
    /// <summary>
    /// Shared by purchases, accelerations, gem collection and rewards. Success refreshes
    /// achievements in the scene named "Edit", and failure goes to HandleError.
    /// </summary>
    protected void OnBuyRequestCompleteHandler(BuyRequest req)
	{
		if (req.Result == Request.ResultType.Success) {
            Debug.Log("Item bought successfully");
            if (Application.loadedLevelName == "Edit")
            {
                UpdatePlayerDataAchievements();
            }
		}else{
			HandleError(req);
		}
	}

    /// <summary>
    /// Two overloads so both request types can drive the gem tree animation.
    /// </summary>
    protected void OnGetRandomGemNum(PlayerDataRequest req)
    {
        Debug.Log("req.collectedGems " + req.collectedGems);
        StartGemCollectAnimation(req.collectedGems, req.treeId);
    }

    protected void OnGetRandomGemNum(BuyRequest req)
    {
        Debug.Log("req.collectedGems " + req.collectedGems);
        StartGemCollectAnimation(req.collectedGems, req.treeId);
    }

    /// <summary>
    /// A negative gem count skips the animation; the animation is looked up in the edit UI by tree
    /// id.
    /// </summary>
    private void StartGemCollectAnimation(int collectedGems, int treeId)
    {
        if (collectedGems >= 0 && ImportantGameObjectHolder.editUIManager != null)
        {
            GemTreeAnimationBehaviour gemAnim =
                ImportantGameObjectHolder.editUIManager.PopTreeAnimFormDictionary(treeId);

            if (gemAnim != null)
            {
                gemAnim.SetGemValue(collectedGems);
            }
        }
    }

	/// <summary>
	/// On success it replaces the battle context, sets the player as attacker, fills war fields for
	/// the war method, computes war points while a war is active, hooks the start, finish and
	/// stop-save handlers, and fades to the fight scene. On failure it shows a message and fades in
	/// the overlay; the message buttons lead back to the edit scene or the HUD.
	/// </summary>
	public void OnGetBattleRequestCompleteHandler(BattleDataRequest req)
	{
		if (req.Result == Request.ResultType.Success) {
			CleanupBattleContext();
			CurrentBattleContext = req.Battle;
			CurrentBattleContext.Attacker = PlayerData;
            // For "gwbd" fetches, the difficulty comes from the player's war data for this
            // defender, and the war's current opponent id is stored as defenderRank.
            if (req.Method == "gwbd" && PlayerData.War != null)
            {
				CurrentBattleContext.guildBattleDifficulty = PlayerData.War.GetDifficulty(CurrentBattleContext.Defender.id);
				CurrentBattleContext.isGuildWarBattle = true;
                CurrentBattleContext.defenderRank = PlayerData.War.CurrentOpponentId;
            }

			if (Instance.IsGuildWarActive()) {
				CurrentBattleContext.CalculateWarPointsForAttacker(GuildWarData);
			}
			CurrentBattleContext.BattleStartedEvent += OnBattleStartHandler;
			CurrentBattleContext.BattleFinishedEvent += OnBattleFinishHandler;
            CurrentBattleContext.eventData = CachedBattleEventData;
            // For "gsbd", which the inline note marks as a revenge battle, the replay is marked as
            // revenged as soon as the battle loads, not after it finishes.
            if (req.Method == "gsbd")
            { // Revenge battle
                PlayerData.UpdateRevengeAchievement();

                long id = req.replay.battleId;
                GetNetworkManager().MarkReplayAsRevenged(id, null);
            }
            CurrentBattleContext.BattleStopSaveOnFinishEvent += OnBattleFinishStopSaveHandler;
			
			if (Application.loadedLevel == EDIT_SCENE) {
				// Starting a battle from the edit scene resets the run of consecutive next
				// battles.
				GetPlayerData().ConsecutiveNextBattles = 0;
			}
			
			this.StartSecureCoroutine(LoadPvPBattleWithDelay());
		} else {
			HandleError(req);
            if (req.Method == "gsbd")
            { // Revenge battle
                MessagePopupBehaviour.DisplayMessage("{message_protected_title}", req.ErrorMessage, "{ok}", ErrorMessageOkButtonCallbackForRevenge, ErrorMessageOkButtonCallbackForRevenge, LayerMask.NameToLayer("Top"));
            }
            else
            {
                MessagePopupBehaviour.DisplayMessage("{message_noplayers_title}", req.ErrorMessage, "{ok}", ErrorMessageOkButtonCallback, ErrorMessageOkButtonCallback, LayerMask.NameToLayer("Top"));
            }
			MapManager.FadeBlackBackground(-1, -1, -1, -2.8f , 0.6f, -1, true, "{loading} ", LayerMask.NameToLayer("Top"));
		}
	}
	
	/// <summary>
	/// Fades the music and hides the HUD of whichever scene is active, darkens the screen, waits
	/// 0.6 s, then clears ImportantGameObjectHolder and loads the fight scene synchronously.
	/// </summary>
	private IEnumerator LoadPvPBattleWithDelay()
	{
		SoundManager.Instance.FadeMusic(0f, 1f);
		
		if (Application.loadedLevel == EDIT_SCENE) {	
			ImportantGameObjectHolder.editUIManager.HideHUD(false, false);
		} else
		if (Application.loadedLevel == FIGHT_SCENE) {
			ImportantGameObjectHolder.attackUIManager.HideHUD();
		}
		MapManager.FadeBlackBackground(0.6f, 1f, 0.4f, -3.5f, -1, 1, true, "{loading} ");
		yield return new WaitForSeconds(0.6f);
		ImportantGameObjectHolder.Clear();
		
		Application.LoadLevel(FIGHT_SCENE);
	}
	
	/// <summary>
	/// Swaps the 30-second player autosave for a battle save that first runs after 0.01 s and then
	/// every 30 s.
	/// </summary>
	protected void OnBattleStartHandler()
	{
		CancelPlayerDataAutoSave();
		InvokeRepeating("SaveBattleData", 0.01f, 30);
	}
	
	/// <summary>
	/// Ends the periodic battle save; OnBattleFinishHandler is the one that resumes the player
	/// autosave.
	/// </summary>
	protected void OnBattleFinishStopSaveHandler()
	{
		CancelInvoke("SaveBattleData");
		
		UpdateBattleAchievements();
	}

	/// <summary>
	/// Sends a final battle update with the finished flag set, then restarts the player autosave;
	/// test battles send nothing.
	/// </summary>
	protected void OnBattleFinishHandler()
	{
		EventsManager.Instance.LogBattleFinished();
		
		if (CurrentBattleContext.isTestBattle == false) {
			networkManager.UpdateBattleData(CurrentBattleContext, true, GetTimeNowInMiliseconds(), null, OnSaveBattleRequestCompleteHandler);
		}
		ResumePlayerDataAutosave();
	}
	
	/// <summary>
	/// Copies the random reward fields from the answer, even a failed one, but only when the attack
	/// UI exists and the battle has finished.
	/// </summary>
	protected void OnSaveBattleRequestCompleteHandler(BattleDataRequest req)
	{
		if (req.Result != Request.ResultType.Success)
		{
			HandleError(req);
		}
		else
		{
			Debug.Log(DateTime.Now.ToString() +  "Battle Data Updated!");
		}

		if (ImportantGameObjectHolder.attackUIManager != null && GetBattleContext() != null && GetBattleContext().isBattleFinished())
		{
			CurrentBattleContext.randomChance = req.randomChance;
			CurrentBattleContext.randomUnitsType = req.randomUnitsType;
		}
	}
	
	/// <summary>
	/// Mission battles use the mission handlers. If the fight scene cannot be streamed yet, loading
	/// moves to a coroutine that polls every frame.
	/// </summary>
	protected void OnGetMissionRequestCompleteHandler(MissionBattleDataRequest req)
	{
		if (req.Result == Request.ResultType.Success) {
			CleanupBattleContext();
			CurrentBattleContext = req.BattleData;
			CurrentBattleContext.Attacker = PlayerData;
			
			CurrentBattleContext.BattleStartedEvent += OnMissionStartHandler;
			CurrentBattleContext.BattleFinishedEvent += OnMissionFinishHandler;
			CurrentBattleContext.BattleStopSaveOnFinishEvent += OnMissionFinishStopSaveHandler;
			if (Application.CanStreamedLevelBeLoaded(FIGHT_SCENE) == true) {
                ImportantGameObjectHolder.Clear();
				Application.LoadLevel(FIGHT_SCENE);
			}else{
				this.StartSecureCoroutine(LoadFightSceneWhenReady());
			}
			
		}else{
			HandleError(req);
			MessagePopupBehaviour.DisplayMessage("{Error}", req.ErrorMessage, "{ok}", ErrorMessageOkButtonCallback);
		}
	}
	
	/// <summary>
	/// The quest map comes from the caller, not from a request; finishing it only resumes autosave.
	/// </summary>
	protected void LoadAttackModeSceneForQuest(BattleContext questMap)
	{
		CleanupBattleContext();
		CurrentBattleContext = questMap;
		CurrentBattleContext.Attacker = PlayerData;
		
		CurrentBattleContext.BattleStartedEvent += OnMissionStartHandler;
		CurrentBattleContext.BattleFinishedEvent += OnQuestMapFinishHandler;
		CurrentBattleContext.BattleStopSaveOnFinishEvent += OnMissionFinishStopSaveHandler;
		if (Application.CanStreamedLevelBeLoaded(FIGHT_SCENE) == true) {
            ImportantGameObjectHolder.Clear();
			Application.LoadLevel(FIGHT_SCENE);
		}else{
			this.StartSecureCoroutine(LoadFightSceneWhenReady());
		}
	}
	
	private IEnumerator LoadFightSceneWhenReady()
	{
		while (Application.CanStreamedLevelBeLoaded(FIGHT_SCENE) == false)
		{
			yield return null;
		}
        ImportantGameObjectHolder.Clear();
		Application.LoadLevel(FIGHT_SCENE);
	}
	
	/// <summary>
	/// Copies the random reward fields only on success and only while a battle context exists.
	/// </summary>
	protected void OnSaveMissionRequestCompleteHandler(MissionBattleDataRequest req)
	{
		System.DateTime d = System.DateTime.Now;
		Debug.Log(d.ToString("MMM dd") + System.DateTime.Now.ToString("T") + " - Answer from mission data update received! " + req.Result + " " + req.ErrorMessage);
		if (req.Result != Request.ResultType.Success) {
			HandleError(req);
		} else {
			Debug.Log(DateTime.Now.ToString() + "Mission Data Updated!");
			if (CurrentBattleContext != null)
			{
				CurrentBattleContext.randomChance = req.randomChance;
				CurrentBattleContext.randomUnitsType = req.randomUnitsType;
			}
		}
	}
	
	public void OnGetBattleReplayRequestCompleteHandler(BattleDataRequest req)
	{
		if (req.Result == Request.ResultType.Success) {
			StartBattleMode(req.Battle);
		}else{
			HandleError(req);
			MessagePopupBehaviour.DisplayMessage("{message_noreplays_title}", req.ErrorMessage, "{ok}", ErrorMessageOkButtonCallbackForRevenge, ErrorMessageOkButtonCallbackForRevenge);
		}
	}
	
	/// <summary>
	/// Used for replays and visits. No event handlers are attached, so the periodic battle save is
	/// never scheduled for these.
	/// </summary>
	public void StartBattleMode(BattleContext battle)
	{
		CleanupBattleContext();
		CurrentBattleContext = battle;
        ImportantGameObjectHolder.Clear();
        Application.LoadLevel(FIGHT_SCENE);
	}
	
	/// <summary>
	/// Only logs. The player autosave keeps running during missions until
	/// OnMissionFinishStopSaveHandler cancels it.
	/// </summary>
	protected void OnMissionStartHandler()
	{
		System.DateTime d = System.DateTime.Now;
		Debug.Log(d.ToString("MMM dd") + System.DateTime.Now.ToString("T") + " - Start SaveMissionData Invoke" );
        
	}
	
	protected void OnMissionFinishStopSaveHandler()
	{
		System.DateTime d = System.DateTime.Now;
		Debug.Log(d.ToString("MMM dd") + System.DateTime.Now.ToString("T") + " - Cancel SaveMissionData Invoke" );
		CancelPlayerDataAutoSave();
		UpdateBattleAchievements();
	}
	
	/// <summary>
	/// The unlock popup is queued only when this finish moves the last level from below 2 to 2 or
	/// more. A last level of 1 before and 2 after queues it; 2 before does not.
	/// </summary>
	protected void OnMissionFinishHandler()
	{
		int numOfLevels = 2;
		
		bool showAchievement = false;
		
		if (MissionsData.GetLastLevel() < numOfLevels)
		{
			showAchievement = true;
		}
		
		MissionsData.Update(CurrentBattleContext);
		networkManager.UpdateMissionBattleData(MissionsData, CurrentBattleContext, OnSaveMissionRequestCompleteHandler);
		
		if (showAchievement && MissionsData.GetLastLevel() >= numOfLevels)
		{
            notificationManager.RegisterInQueue(new OnSceenIsEmpty(OnScreenIsEmpty));           
		}
		
		EventsManager.Instance.LogMissionFinished();
		ResumePlayerDataAutosave();
	}
	
	protected void OnQuestMapFinishHandler()
	{
		ResumePlayerDataAutosave();
	}

	/// <summary>
	/// Any failed request shows the fixed "Map is locked" text, whatever the error was.
	/// </summary>
	public void LoadAttackModeSceneForGuildQuest(GuildQuestRequest req)
	{
		if (req.Result == Request.ResultType.Success) {
			CleanupBattleContext();
			CurrentBattleContext = req.m_BattleContext;
			CurrentBattleContext.Attacker = PlayerData;
			
			CurrentBattleContext.BattleStartedEvent += OnMissionStartHandler;
			CurrentBattleContext.BattleFinishedEvent += OnGuildQuestMapFinishHandler;
			CurrentBattleContext.BattleStopSaveOnFinishEvent += OnMissionFinishStopSaveHandler;
			
			this.StartSecureCoroutine(LoadPvPBattleWithDelay());
		}else{
			ImportantGameObjectHolder.notificationPanel.AddText("Map is locked");
		}
	}
	
	public void GetGuildQuestMap(int mapId, int questMapId, int questId)
	{
		networkManager.GetGuildQuestsMap(questId, mapId, questMapId, LoadAttackModeSceneForGuildQuest);
	}
	
	/// <summary>
	/// Reports the quest, map and guild ids with the finish time and battle, then restarts
	/// autosave.
	/// </summary>
	protected void OnGuildQuestMapFinishHandler()
	{
		networkManager.FinishGuildQuestsMap(CurrentBattleContext.questId, CurrentBattleContext.mapId, CurrentBattleContext.questMapId, PlayerData.gid, GetTimeNowInMiliseconds(), CurrentBattleContext, OnSaveGuildQuestRequestCompleteHandler);
		ResumePlayerDataAutosave();
	}
	
	protected void OnSaveGuildQuestRequestCompleteHandler(GuildQuestRequest req)
	{
		System.DateTime d = System.DateTime.Now;
		Debug.Log(d.ToString("MMM dd") + System.DateTime.Now.ToString("T") + " - Answer from guild quest data update received! " + req.Result + " " + req.ErrorMessage);
		if (req.Result != Request.ResultType.Success) {
			HandleError(req);
		} else {
			Debug.Log(DateTime.Now.ToString() + "Guild quest Data Updated!");
			if (CurrentBattleContext != null)
			{
				CurrentBattleContext.randomChance = req.m_randomChance;
				CurrentBattleContext.randomUnitsType = req.m_randomUnitsType;
			}
		}
	}
	
	public void GetGuildQuestMapForVisit(int mapId, int questMapId, int questId, OnGuildQuestRequestCompleteHandler handler)
	{
		networkManager.GetGuildQuestsMapForVisit(questId, mapId, questMapId, handler);
	}
	
	public void LoadAttackModeSceneForVisitWithDelay(GuildQuestRequest req)
	{
		StartCoroutine(LoadAttackModeSceneForVisitWithDelayCoroutine(req));
	}
	
	/// <summary>
	/// Waits for the 0.6 s fade; when the request failed, nothing is loaded after the fade.
	/// </summary>
	public IEnumerator LoadAttackModeSceneForVisitWithDelayCoroutine(GuildQuestRequest req)
	{
		MapManager.FadeBlackBackground(0.6f, 1f, 0.4f, -3.5f , -1, 1, true, "{loading} ");
		yield return new WaitForSeconds(0.6f);
		
		if (req.Result == Request.ResultType.Success) {
			StartBattleMode(req.m_BattleContext);
		}
	}

    public void GetSpecialEventsData()
    {
        if (GetPlayerData() != null && !GetPlayerData().IsInTutorial())
        {
            GameManager.Instance.GetNetworkManager().GetSpecialEventData(OnSpecialEventDataRequestCompleteHandler);
        }
    }

    /// <summary>
    /// Events are parsed only when there is response text. For each kind, the last matching event
    /// in the array wins, and one event can fill more than one kind. Without a usable event list,
    /// both cached events are cleared. The activities display is refreshed at the end whenever the
    /// edit UI exists.
    /// </summary>
    public void OnSpecialEventDataRequestCompleteHandler(SpecialEventRequest req)
    {
        Debug.Log("Special events");
        EventData[] newEvents = null;
        if (!string.IsNullOrEmpty(req.ServerResponse))
        {
            newEvents = EventData.SpecialEventDataFromString(req.ServerResponse);
        }
        if (req.Result == Request.ResultType.Success && newEvents != null)
        {
            EventData arenaEvent = null;
            EventData discountEvent = null;
            EventData oneTimeEvent = null;
            for (int i = 0; i < newEvents.Length; i++)
            {
                if (newEvents[i] == null)
                {
                    continue;
                }
                if (newEvents[i].IsBattleEvent())
                {
                    arenaEvent = newEvents[i];
                }
                if (newEvents[i].IsDiscountEvent())
                {
                    discountEvent = newEvents[i];
                }
                if (newEvents[i].IsOneTimeEvent())
                {
                    oneTimeEvent = newEvents[i];
                }
            }

            if (arenaEvent != null && PlayerData != null)
            {
                CachedBattleEventData = arenaEvent;
                currentEventId = arenaEvent.endTimestamp + "#" + arenaEvent.type;
                // The end timestamp identifies an arena event; a new one resets the player's
                // battle counter for that event, and no arena event resets it too.
                if (PlayerData.currentEventIDTimestamp != arenaEvent.endTimestamp)
                {
                    PlayerData.currentEventIDTimestamp = arenaEvent.endTimestamp;
                    PlayerData.numOfBattlesInSpecialEvent.Set(0);
                }
            }
            else if (PlayerData != null)
            {
                PlayerData.numOfBattlesInSpecialEvent.Set(0);
                CachedBattleEventData = null;
            }

            if (discountEvent != null && PlayerData != null)
            {
                CachedDiscountEventData = discountEvent;
                if (PlayerData.currentDiscountEventIDTimestamp != discountEvent.endTimestamp)
                {
                    PlayerData.currentDiscountEventIDTimestamp = discountEvent.endTimestamp;
                }
				
				if (ImportantGameObjectHolder.editUIManager != null)
				{
					ImportantGameObjectHolder.editUIManager.DisplayActivities();
				}
            }
            else if (PlayerData != null)
            {
                CachedDiscountEventData = null;
            }
            
            // One-time Event
            if (oneTimeEvent != null && PlayerData != null) {
                CancelPlayerDataAutoSave();
                
                if (!PlayerData.HaveOneTimeEventBeenUsed(oneTimeEvent.id.Get()) && oneTimeEvent.type == EventData.Type.Add_Gem_Tree)
                {
                    if (ImportantGameObjectHolder.editMapManager.TrySpawnGemTree())
                    {
                        PlayerData.SetOneTimeEventAsUsed(oneTimeEvent.id.Get());
                        GetNetworkManager().OneTimeEventUpdate(PlayerData, GetTimeNowInMiliseconds(), null);
                    }
                }
                
                ResumePlayerDataAutosave();
            }
            
        }
        else if (PlayerData != null)
        {
            CachedBattleEventData = null;
            CachedDiscountEventData = null;
        }

        if (ImportantGameObjectHolder.editUIManager != null)
        {
            ImportantGameObjectHolder.editUIManager.DisplayActivities();
        }
    }

    public void OnScreenIsEmpty()
    {
        if (ImportantGameObjectHolder.editUIManager != null)
        {
            ImportantGameObjectHolder.editUIManager.DisplayUnlockPvp();
        }
    }

	/// <summary>
	/// Autosave resumes first in every case. On success the next step depends on the battle: guild
	/// war battles return to the edit scene, other non-mission battles refresh war data and fetch a
	/// new random opponent, and missions load level Defender.id + 1.
	/// </summary>
	public void OnInstantArmyRecruited(InstantRecruitmentRequest req)
	{	
		ResumePlayerDataAutosave();
		if (req.Result == Request.ResultType.Success) {
			if (CurrentBattleContext.isGuildWarBattle) {
				this.StartSecureCoroutine(LoadEditModeScene());
			}else if (CurrentBattleContext.isMission == false){
				
				networkManager.GetGuildWarData(PlayerData.wid, PlayerData.gid, this.RefreshWarDataAndStartBattle);
			}else{
				this.StartSecureCoroutine(LoadAttackModeSceneForMissionWithDelay(CurrentBattleContext.Defender.id + 1));
			}
		}else{
			this.StartSecureCoroutine(LoadEditModeScene());
		}
	}
	
	/// <summary>
	/// Starts the next battle even when the war refresh fails, using whatever currentWarData
	/// already held.
	/// </summary>
	private void RefreshWarDataAndStartBattle(GuildDataRequest req)
	{
		if (req.Result == Request.ResultType.Success){
			Instance.UpdateWarData(req.GuildWarData);
			PlayerData.UpdateGuildWarAchievements(req.playerScore.Get());
		}
		this.StartSecureCoroutine(LoadAttackModeSceneWithRandomBattleDataWithDelay(currentWarData));
	}
	
	/// <summary>
	/// When no clock was set yet, the lock answer's server time fills the anchors so the wait can
	/// be computed. Example: 7,500 ms left gives 7 s, while more than 10 s left or an expired lock
	/// gives the 3-second default. Mobile devices retry through LoginWithPreviousChoice and others
	/// through Login, both invoked by name.
	/// </summary>
	private void HandleUserLockedError(Request req)
	{
		if (req.UserLocked) {

            EventsManager.Instance.LogUserLocked();

			if (millisecondsOnServerAtLogin == 0)
			{
				millisecondsOnServerAtLogin = req.LockCurrentServerTimeTick / 10000;
				millisecondsFromApplicationStart = (long)(Time.realtimeSinceStartup * 1000);
			}
			timeLockExpiration = req.LockExpirationTick / 10000;

			GameObject go = GameObject.Find("LoadingLabel");

			// Without the loading label the lock screen cannot be shown, so the game restarts
			// instead.
			if (go == null)
			{
				GameManager.RestartGame();
			}
			else
			{
			    go.GetComponent<LoadingBehaviour>().DisplayLock();
                int waitTime = (int) ((GetLockExpirationTimeInMiliseconds() - GetTimeNowInMiliseconds()) / 1000);
				string relogin = Device.IsMobile() ? "LoginWithPreviousChoice" : "Login"; 
			    CancelInvoke(relogin);
			    Invoke(relogin, waitTime <= 10 && waitTime >= 0 ? waitTime : 3);
			}
		}
	}
	
	/// <summary>
	/// Exact type match, so subclasses of PlayerDataRequest do not count.
	/// </summary>
	private bool IsPlayerDataUpdateRequest(Request req)
	{
		return (req.GetType() == typeof(PlayerDataRequest) && (req.Method == "upd" || req.Method == "pdi"));
	}

    /// <summary>
    /// Returns null when no loading label exists in the scene.
    /// </summary>
    private LoadingBehaviour LoadingBehaviourOnScene
    {
        get
        {
            GameObject go = GameObject.Find("LoadingLabel");
            if (go != null)
            {
                return GameObject.Find("LoadingLabel").GetComponent<LoadingBehaviour>();
            }
            return null;
        }
    }

    /// <summary>
    /// Static, so it survives DestroyInstance; LoginRetry and the FB achievement check read it.
    /// </summary>
    private static bool successfulLogin = false;

	/// <summary>
	/// Checks run in priority order: a wrong-version message, a user lock, then session expiry,
	/// maintenance or a lost connection, and finally any other error. In the last case the
	/// loading-scene alert and relogin run only when the loading scene is active; elsewhere the
	/// error is only logged.
	/// </summary>
	private void HandleError(Request req)
	{
        if (req.ErrorMessage.Contains("Wrong game version"))
        {
            EventsManager.Instance.LogWrongGameVersion();
            GameUpdatePopup.ShowPopup();
        }
        else if (req.UserLocked)
		{
			HandleUserLockedError(req);
		}
		else if (req.SessionExpired || req.Maintenance || internetConnectionMonitor.Available != InternetConnectionMonitor.Availability.Connected)
		{
            EventsManager.Instance.LogServerError(req.ErrorMessage);
			if (Application.loadedLevel == LOADING_SCENE) {
				GameObject go = GameObject.Find("LoadingLabel");
				go.GetComponent<LoadingBehaviour>().StopLoading();
			}else{
				// Outside the loading scene, the message is kept in lastError and the game
				// restarts. restartInitiated is then cleared, so CheckGameRestart does not destroy
				// the instance for this restart.
				GameManager.lastError = req.ErrorMessage;
				GameManager.RestartGame();
			}
			GameManager.restartInitiated = false;
			if(req.Maintenance){
                timetoEndMaintenance = PrepareMaintenanceTime(req.ErrorMessage);
				// Server texts use "$n" as a line-break marker, replaced before display.
				SystemAlertPopup.ShowReconnect(LoadingBehaviour.CalculateMaintenenceEnd(req.ErrorMessage.Replace("$n", "\n")));
			}else{
				SystemAlertPopup.ShowReconnect(req.ErrorMessage.Replace("$n", "\n"));
			}
		}
		else{
            EventsManager.Instance.LogServerError(req.ErrorMessage);
			if (Application.loadedLevel == LOADING_SCENE) {
                EventsManager.Instance.LogServerError(req.ErrorMessage);
				if (req.FailedLogin) {
					socialPlatformsManager.Relogin();
				}
				
				LoadingBehaviour loadingBehaviour = LoadingBehaviourOnScene;
				if (loadingBehaviour != null)
				{
					loadingBehaviour.StopLoading();
					loadingBehaviour.DisplayPreviousError(req.ErrorMessage);
					loadingBehaviour.HidePanels();
					
					SystemAlertPopup.Show("{NativeNotifications_Problem_Occured}", req.ErrorMessage.Replace("$n", "\n"), "{OK}", (int buttonIndex) => {
						loadingBehaviour.DisplayPreviousError(string.Empty);
						loadingBehaviour.PromptForAuthenticationMethod();
						
					});
				}else{
					SystemAlertPopup.Show("{NativeNotifications_Problem_Occured}", req.ErrorMessage.Replace("$n", "\n"), "{OK}", (int buttonIndex) => {
					});
				}
			}
		}
	}
	
	/// <summary>
	/// Loads the edit scene only when no edit UI is registered.
	/// </summary>
	private void ErrorMessageOkButtonCallback(IUIObject obj)
	{
		// GameManager cannot catch EZGUI messages on message panel.
		MessagePopupBehaviour.Dismiss();
		if (ImportantGameObjectHolder.editUIManager == null)
		{
			this.StartSecureCoroutine(LoadEditModeSceneWithDelay(0.6f, 1f, 0.4f, -3.5f, 0.6f));
		}
	}
	
	/// <summary>
	/// For tutorial players it disables the tutorial camera. It then fades, waits 0.6 s, cleans up
	/// resources, waits another 0.6 s and runs LoadEditModeScene.
	/// </summary>
	public IEnumerator LoadEditModeSceneWithDelay(float minOpacity, float maxOpacity, float timeItTakesForFade, float zorder = -1f, float stopFadeAlpha = -1f)
	{
		if (PlayerData != null && PlayerData.IsInTutorial())
		{
            Camera tutoCam = Device.GetCamera(Device.Cameras.Tutorial);
            if (tutoCam != null && tutoCam.gameObject != null)
            {
                tutoCam.gameObject.SetActive(false);
            }
		}
		
		MapManager.FadeBlackBackground(minOpacity, maxOpacity, timeItTakesForFade, zorder, stopFadeAlpha, 1, true, "{loading} ");
		yield return new WaitForSeconds(0.6f);
		
        if (resourceManager != null)
        {
			resourceManager.CleanUp(true);
		}

        yield return new WaitForSeconds(0.6f);
		
        this.StartSecureCoroutine(LoadEditModeScene());
	}
	
	private void ErrorMessageOkButtonCallbackForRevenge(IUIObject obj)
	{
		// GameManager cannot catch EZGUI messages on message panel.
		MessagePopupBehaviour.Dismiss();
		ImportantGameObjectHolder.editUIManager.DisplayHUD(false);
	}
	#region Tutorial
	/// <summary>
	/// Acts only for a player still in the tutorial. It sets step -1, saves at once and restarts
	/// autosave; otherwise it returns false.
	/// </summary>
	public bool FinishTutorial()
	{
		if (PlayerData != null && PlayerData.IsInTutorial())
		{
			EventsManager.Instance.LogTutorialFinished();
			EventsManager.Instance.LogConversionEvent(EventsManager.ConversionEvent.TUTORIAL_FINISHED);
			PlayerData.tutorialStep = -1; 
			SavePlayerData();
			ResumePlayerDataAutosave();
			ImportantGameObjectHolder.editUIManager.OnTutorialFinished();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Step 1 preloads the tutorial bundles, step 2 logs the tutorial start and step 91 preloads
	/// the item bundle; other steps are only stored.
	/// </summary>
	public void SetTutorialCommandNumber(int command)
	{
		EventsManager.Instance.LogTutorialStep(command);
		PlayerData.tutorialStep = command;
		
		if (command == 1) {
			resourceManager.PreloadBundlesForTutorial();
			EventsManager.Instance.LogConversionEvent(EventsManager.ConversionEvent.EDIT_SCENE_DISPLAYED);
        } else if (command == 2) {
			EventsManager.Instance.LogConversionEvent(EventsManager.ConversionEvent.TUTORIAL_STARTED);
		} else if (command == 91) {
			resourceManager.PreloadItemsBundle();
		}
	}

	public int GetTutorialCommandNumber()
	{
		return PlayerData.tutorialStep;
	}
	#endregion
	
	#region Guild War
	/// <summary>
	/// GuildWarData is set by the battle-load methods; the war counts as active at the current
	/// server time.
	/// </summary>
	public bool IsGuildWarActive()
	{
		return GuildWarData != null && 
			GuildWarData.IsActive(GetTimeNowInMiliseconds());
	}
	
	public void OnFullscreenChange()
	{
        if (m_FullscreenChange != null)
        {
            m_FullscreenChange();
        }
	}
	#endregion
	
	#region Mobile Authentication
    /// <summary>
    /// Shows the authentication prompt when the loading label and its behaviour exist; LoginRetry
    /// calls it directly and the lock handler invokes it by name.
    /// </summary>
    private void LoginWithPreviousChoice()
    {
        GameObject go = GameObject.Find("LoadingLabel");

        if (go != null && go.GetComponent<LoadingBehaviour>() != null)
        {
			go.GetComponent<LoadingBehaviour>().PromptForAuthenticationMethod();
        }
    }

	#endregion

	public void UpdatePlayerDataAchievements()
    {
		if (achievementHelper != null)
        {
			achievementHelper.OnPlayerDataUpdate();
		}
	}
	
	public void UpdateBattleAchievements()
    {
		if (achievementHelper != null)
        {
			achievementHelper.OnBattleFinish();
		}
	}

	public void UpdateWarData(SOLNOZO.Model.GuildWar war)
	{
		currentWarData = war;
		currentWarDataChange = true;
	}

	/// <summary>
	/// Reading clears the change flag, so a later WasGuildWarDataChanged returns false.
	/// </summary>
	public SOLNOZO.Model.GuildWar GetWarData()
	{
		if (currentWarData == null)
		{
			return null;
		}
		currentWarDataChange = false;
		return currentWarData;
	}
	
	/// <summary>
	/// Read-and-clear: returns true once per UpdateWarData call.
	/// </summary>
	public bool WasGuildWarDataChanged()
	{
		if (currentWarDataChange)
		{
			currentWarDataChange = false;
			return true;
		}
		return false;
	}

    /// <summary>
    /// A missing "GemsConfim" pref reads as 0, so confirmation is shown by default. It also
    /// requires the feature for the player's group and a cost above 1 gem.
    /// </summary>
    public bool ShouldDisplayGemSpendingConfirmation(int gems)
    {
        return PlayerPrefs.GetInt("GemsConfim") == 0 && FeatureExtensions.IsEnabled(Feature.GemsConfirmation, PlayerData.AbGroup) && gems > 1;
    }

    private void CheckConnectedToFacebookAchievement()
    {
        if (Instance.SocialPlatformsManager.IsFBLinked() && successfulLogin)
        {
            PlayerData.UpdateMobileFacebookAchievement();
        }
    }
	
	/// <summary>
	/// Blanks the entry first so waiting code sees no image yet. It then downloads the bundle, or
	/// reads it from the cache by bundle version, retrying each second after a failure until a
	/// bundle arrives, and keeps the bundle for later images. The ".png" extension is removed
	/// before lookup, and an asset not found in the bundle leaves the entry null.
	/// </summary>
	private IEnumerator LoadPictureFromAssetBundle(int assetBundleID, string imageName, string dictName)
	{
		m_downloadedImages[dictName] = null;
		
		AssetBundle bundle = null;
		if (textureAssetBundles.ContainsKey(assetBundleID))
		{
			bundle = textureAssetBundles[assetBundleID];
		}
		else
		{
			while (bundle == null)
			{
				BundleInfo bundleInfo = WorldStats.GetInstance().GetBundleInfo(assetBundleID.ToString());
				WWW www = WWW.LoadFromCacheOrDownload(Instance.resourceManager.ConcatBundleName(assetBundleID), bundleInfo.Version);
				yield return www;
				
				if (www.error != null || www.assetBundle == null)
				{
					Debug.LogError("Error Downloading Assetbundle: " + www.error);
					www.Dispose();
					www = null;
					yield return new WaitForSeconds(1f);
				}
				else
				{
					bundle = www.assetBundle;
					textureAssetBundles.Add(assetBundleID, bundle);
					www.Dispose();
					www = null;
				}
			}
		}
		
		imageName = imageName.Replace(".png", string.Empty);
		if (bundle.Contains(imageName)) {
			m_downloadedImages[dictName] = bundle.Load(imageName) as Texture2D;
		}
	}

	/// <summary>
	/// Unload(false) frees the bundle but keeps textures already loaded from it, so cached images
	/// stay usable.
	/// </summary>
	public void UnloadTextureAssetBundle(int bundleID)
	{
		if (textureAssetBundles.ContainsKey(bundleID))
		{
			textureAssetBundles[bundleID].Unload(false);
			textureAssetBundles.Remove(bundleID);
		}
	}

	/// <summary>
	/// Starts a new diary quest when the server's quest id differs from the diary's; the finish
	/// handler runs after failures too.
	/// </summary>
	public void RequestCurrentQuest(System.Action onFinishHandler = null)
	{
		networkManager.GetQuest((QuestRequest request) =>
		{
			if (request.Result == Request.ResultType.Success)
			{
				WorldStats.GetInstance().CurrentQuest = request.RecievedData;
				if (WorldStats.GetInstance().CurrentQuest.Id != PlayerData.Diary.QuestId)
				{
					PlayerData.Diary.CommenceNewQuest(PlayerData);
				}
			}
			if (onFinishHandler != null)
			{
				onFinishHandler();
			}
		});
	}

	/// <summary>
	/// The handler runs only on success.
	/// </summary>
	public void RequestMapForQuest(int mapId, System.Action<BattleContext> onFinishHandler = null)
	{
		networkManager.GetMap(mapId, (QuestRequest request) =>
		{
			if (request.Result == Request.ResultType.Success)
			{
				BattleContext battle = request.ReceivedBattle;
				if (onFinishHandler != null)
				{
					onFinishHandler(battle);
				}
			}
		});
	}

	/// <summary>
	/// Collects the reward locally first; PlayerData fills the three reward values, which are sent
	/// to the server, and autosave resumes when that answer arrives.
	/// </summary>
	public bool CollectChapterReward(Chapter currentChapter, Bonus.TroopChoice troopChoice)
	{
		CancelPlayerDataAutoSave();
		int firstReward = 0;
		int secondReward = 0;
		int thirdReward = 0;
		if (PlayerData != null && PlayerData.CollectChapterReward(currentChapter, troopChoice, ref firstReward, ref secondReward, ref thirdReward))
		{
			networkManager.ProgressQuests(firstReward, secondReward, thirdReward, troopChoice, PlayerData, (PlayerDataRequest req) =>
			{
				ResumePlayerDataAutosave();
			});
			return true;
		}
		return false;
	}

	/// <summary>
	/// The key is "q_" + quest id + name, so name has to be "", "_intro" or "_icon" to match what
	/// LoadQuestPictures writes. A download starts only when the picture is absent and none is
	/// running; the picture setter waits for any running download.
	/// </summary>
	public void GetImagesForQuest(PackedSprite picture, Quest quest, string name, bool downloadIntro, System.Action onFinish = null)
	{
		if (m_downloadedImages.ContainsKey("q_" + quest.Id + name) == false || m_downloadedImages["q_" + quest.Id + name] == null)
		{
			if (m_downloadingQuestTextures == false)
			{
				this.StartSecureCoroutine(LoadQuestPictures(quest, downloadIntro));
				m_downloadingQuestTextures = true;
			}
		}
		this.StartSecureCoroutine(SetQuestPicture(picture, quest, name, onFinish));
	}
	
	private IEnumerator LoadQuestPictures(Quest quest, bool downloadIntro)
	{
		yield return this.StartSecureCoroutine(LoadPictureFromAssetBundle(quest.AssetBundleNum, quest.IntroImage, "q_" + quest.Id + "_intro"));
		yield return this.StartSecureCoroutine(LoadPictureFromAssetBundle(quest.AssetBundleNum, quest.MainImage, "q_" + quest.Id));
		yield return this.StartSecureCoroutine(LoadPictureFromAssetBundle(quest.AssetBundleNum, quest.IconImage, "q_" + quest.Id + "_icon"));

		UnloadTextureAssetBundle(quest.AssetBundleNum);
		m_downloadingQuestTextures = false;
	}
	
	/// <summary>
	/// Hides the picture and polls every 0.1 s until downloads finish, then applies the texture and
	/// calls onFinish.
	/// </summary>
	private IEnumerator SetQuestPicture(PackedSprite picture, Quest quest, string name, System.Action onFinish)
	{
		picture.Hide(true);
		while (m_downloadingQuestTextures)
		{
			yield return new WaitForSeconds(0.1f);
		}
		this.StartSecureCoroutine(SetPicture(picture, "q_" + quest.Id + name));
		if (onFinish != null)
		{
			onFinish();
		}
	}

    /// <summary>
    /// Skips when this behaviour or the sprite has been destroyed or the texture is absent. A
    /// texture of exactly 8 by 8 pixels is hidden again after being applied.
    /// </summary>
    private IEnumerator SetPicture(PackedSprite picture, string name)
    {
        if (this == null || picture == null || picture.renderer == null || !m_downloadedImages.ContainsKey(name) || m_downloadedImages[name] == null)
        {
            yield break;
        }
        picture.renderer.material.mainTexture = m_downloadedImages[name];
        picture.Hide(false);
        
		if (m_downloadedImages[name].width == 8 && m_downloadedImages[name].height == 8)
		{
			picture.Hide(true);
		}
    }
	
	/// <summary>
	/// Reloads both banners when the featured set week changes, then applies one of them.
	/// </summary>
	public void GetCurrentBanerForSets(PackedSprite picture)
	{
		if (lastBannerSpriteTaken != WorldStats.GetInstance().ItemSetWeekId)
		{
			lastBannerSpriteTaken = WorldStats.GetInstance().ItemSetWeekId;
			this.StartSecureCoroutine(LoadCurrentSetPictures());
			dowloadingCurrentSetTextures = true;
		}
		this.StartSecureCoroutine(SetPictureForSets(picture));
	}
	
	/// <summary>
	/// Loads banners 0 and 1 from their bundles one after the other, then unloads both bundles.
	/// </summary>
	private IEnumerator LoadCurrentSetPictures()
	{
		dowloadingCurrentSetTextures = true;
		yield return this.StartSecureCoroutine(LoadPictureFromAssetBundle(WorldStats.GetInstance().GetFeaturedItemSetStats(0).GetBundleID(), 
                                                                     WorldStats.GetInstance().GetFeaturedItemSetStats(0).GetPictureFileName(), "smallSetBanner0"));
		yield return this.StartSecureCoroutine(LoadPictureFromAssetBundle(WorldStats.GetInstance().GetFeaturedItemSetStats(1).GetBundleID(),
                                                                     WorldStats.GetInstance().GetFeaturedItemSetStats(1).GetPictureFileName(), "smallSetBanner1"));
		UnloadTextureAssetBundle(WorldStats.GetInstance().GetFeaturedItemSetStats(0).GetBundleID());
		UnloadTextureAssetBundle(WorldStats.GetInstance().GetFeaturedItemSetStats(1).GetBundleID());
		
        dowloadingCurrentSetTextures = false;
    }
	
	private IEnumerator SetPictureForSets(PackedSprite picture)
    {
        picture.Hide(true);
        while (dowloadingCurrentSetTextures)
        {
            yield return new WaitForSeconds(0.1f);
        }
        // Random.value lies between 0 and 1, so rounding picks banner 0 or 1.
        int randomBanner = Mathf.RoundToInt(UnityEngine.Random.value);
        this.StartSecureCoroutine(SetPicture(picture, "smallSetBanner" + randomBanner));
    }

    #region HoneyTracks

    /// <summary>
    /// Queues the send as a low-priority job on the main-thread update queue, which Update pumps
    /// each frame; nothing is sent once the jobs manager is gone.
    /// </summary>
    public void SendHoneyTrack(string url, string postData, List<List<KeyValuePair<string, string>>> eventData)
    {
        if (JobsManager != null)
        {
            Job job = new Job(resultFromPrevJob =>      
                    {
                        this.StartSecureCoroutine(SingleSend(url, postData, eventData));
                        return null;
                    }
                );
            job.JobPriority = JobPriority.Low;
            job.JobQueueType = JobQueueType.MainThread_Update;
            JobsManager.AddJob(job);
        }
    }

    /// <summary>
    /// Send data to Honeytracks and if unable to do so backup the events
    /// </summary>
    /// <param name="url">url to send</param>
    /// <param name="postData">data in form key=value&key2=value2</param>
    public IEnumerator SingleSend(string url, string postData, List<List<KeyValuePair<string, string>>> eventData)
    {
        // Makes up to three attempts. postData is split on '&' and then on '=', and pairs that do
        // not split into exactly two parts are dropped: "a=1&b&c=x=y" sends only a. Success sets
        // the counter to 3 so the increment ends the loop, and after three failures the events go
        // to backup.
        if (postData == string.Empty)
        {
            yield break;
        }
        
        int counter = 0;
        bool communicationError = false;
        
        while (counter < 3)
        {
            WWWForm data = new WWWForm();

            string[] splitedPOST = postData.Split('&');
            for (int i = 0; i < splitedPOST.Length; ++i)
            {
                if (splitedPOST[i] != string.Empty)
                {
                    string[] splitedFields = splitedPOST[i].Split('=');
                    if (splitedFields.Length == 2)
                    {
                        data.AddField(splitedFields[0], splitedFields[1]);
                    }
                }
            }

            WWW connection = new WWW(url, data.data, data.headers);

            Debug.Log("Honey Tracks data about to send");

            yield return connection;

            communicationError = connection.error != null && connection.error != string.Empty;
            if (communicationError)
            {
                EventsManager.Instance.LogHoneyTracksError(connection.error);
            }
            else
            {
                counter = 3;
                Debug.Log("Honey Tracks data send successfully");
            }
            connection.Dispose();
            counter++;
        }

        if (communicationError)
        {
            EventsManager.Instance.BackupHoneyTracksEvents(eventData);
        }
    }

    bool ShouldSendIdent()
    {
        return true;
    }

    #endregion

    /// <summary>
    /// Keeps the first two dot-separated parts, so "a.b.c" becomes "a.b"; the version needs at
    /// least one dot.
    /// </summary>
    public string GetVersionForChangelog()
    {
        string version = WorldStats.GetInstance().GetVersion();
        string[] split = version.Split('.');
        version = split[0] + "." + split[1];
        return version;
    }

    public void RegainTroops()
    {
        networkManager.RegainTroops(OnRegainTroopsCompleteHandler);
    }

    private void OnRegainTroopsCompleteHandler(RegainTroopsRequest req)
    {
        if (req.Result != Request.ResultType.Success)
        {
            HandleError(req);
        }
        else
        {
            Debug.Log("Troop Regained");
        }
    }

    /// <summary>
    /// Registered in Start and removed in OnDestroy; the new game language is sent only when a
    /// player is loaded.
    /// </summary>
    private void GameLanguageChanged()
    {
        if (PlayerData != null)
        {
            Instance.GetNetworkManager().ChangeLanguage((int)LanguageHelper.Instance.CurrentLanguage, null, null);
        }
    }

    /// <summary>
    /// Stores a positive cooldown returned by the server in LanguageHelper.
    /// </summary>
    private void ChatLanguageChanged()
    {
        if (PlayerData != null)
        {
            Instance.GetNetworkManager().ChangeLanguage(null, LanguageHelper.Instance.CurrentChatLanguage, (PlayerDataRequest req) =>
            {
                if (req.chatLanguageCooldown > 0)
                {
                    LanguageHelper.Instance.ChatLanguageCooldown = req.chatLanguageCooldown;
                }
            });
        }
    }

    public static string userCurrency
    {
        get { return InAppPurchaseManager.Instance.CurrencyCode; }
        set { }
    }

    /// <summary>
    /// Asks the browser for "code;rate" data and waits each frame until it is done; a parse failure
    /// falls back to USD and a rate of 1.
    /// </summary>
    private IEnumerator GetPlayerCurrencyData()
    {
        BrowserCommunicator bc = Instance.browserCommunicator;
        bc.callFromUnity("getCurrencyExchange", String.Empty, 0);
        while (!bc.isDone)
        {
            yield return null;
        }
        try
        {
            userCurrency = bc.returnedData.Split(';')[0];
            userCurrencyExchangeRate = float.Parse(bc.returnedData.Split(';')[1]);
        }
        catch
        {
            userCurrency = "USD";
            userCurrencyExchangeRate = 1f;
        }
    }

    /// <summary>
    /// Runs before Start. It caps the frame rate at 30, starts the jobs manager, creates the
    /// console once per process and hooks up logging.
    /// </summary>
    void Awake() {
        Application.targetFrameRate = 30;
        
        m_jobsManager = new JobsManager();
        m_jobsManager.Start(1);
        
        CreateConsole();
        InitLogging();
    }

    /// <summary>
    /// Undoes Start's registrations: the language callbacks and the certificate callback.
    /// </summary>
    void OnDestroy() {
        if (m_jobsManager != null)
        {
            m_jobsManager.Stop();
            m_jobsManager = null;
        }
		Flurry.StopSession();
        LanguageHelper.Instance.RemoveLanguageChangeCallback(GameLanguageChanged);
        LanguageHelper.Instance.RemoveChatLanguageChangeCallback(ChatLanguageChanged);
        ServicePointManager.ServerCertificateValidationCallback -= RemoteCertificateValidationCallback;
    }

    /// <summary>
    /// Pumps the per-frame job queue and the events manager; FixedUpdate pumps the fixed-step
    /// queue.
    /// </summary>
    void Update() {
        if (m_jobsManager != null)
        {
            m_jobsManager.Update();    
        }
        EventsManager.Instance.Update();
    }

    void FixedUpdate()
    {
        if (m_jobsManager != null)
        {
            m_jobsManager.FixedUpdate();    
        }
    }

    /// <summary>
    /// Keeps this object across scene loads. Network setup and the redirect to the loading scene
    /// are skipped in the scene named "Editor", and only the first Start in the process records
    /// InitialBaseUrl.
    /// </summary>
    void Start()
    {
        DontDestroyOnLoad(this);
        isMaintenance = false;
        resourceManager = gameObject.AddComponent<ResourceManager>();
        notificationManager = gameObject.AddComponent<NotificationManager>();
        friendsManager = gameObject.AddComponent<FriendsManager>();
        if (Application.loadedLevelName != "Editor")
        {
            FixHTTPS();
            InitializeNetworkManager();
            if (loginAtStart)
            {
                loginAtStart = false;
                InitialBaseUrl = string.Copy(BaseUrl);
                EventsManager.Instance.LogApplicationStarted();
            }
            if (!Application.loadedLevelName.Contains("Loading"))
            {
                Application.LoadLevel(LOADING_SCENE);
            }
        }
        SoundManager.cdnUrl = GetCDNUrl();
        browserCommunicator = new BrowserCommunicator();
        browserCommunicator.setupBlurAndQuitCallback();
        LanguageHelper.Instance.AddLanguageChangeCallback(GameLanguageChanged);
        LanguageHelper.Instance.AddChatLanguageChangeCallback(ChatLanguageChanged);
    }

    /// <summary>
    /// Resets per-scene caches. In the edit scene it shows gifts and the troop stamp and polls
    /// special events after 3 s and then every 900 s; other scenes stop the polling.
    /// </summary>
    void OnLevelWasLoaded(int level)
    {
        RuntimeAtlas.IsEnabled = Device.ShouldUseRuntimeAtlas();
        if (RuntimeAtlas.Instance != null)
        {
            RuntimeAtlas.Instance.Clear();
        }
        GenericPopupBehaviour.OnLevelLoaded();
        Device.ClearCameras();
        if (notificationManager != null)
        {
            notificationManager.OnLevelLoaded(level);
        }
        if (experienceHelper != null)
        {
            experienceHelper.OnLevelLoaded(level);
        }
        if (level == EDIT_SCENE)
        {
            ShowGiftsNotifications();
            ShowTroopRequestsStamp();
            InvokeRepeating("GetSpecialEventsData", 3f, 900f);
        }
        else
        {
            CancelInvoke("GetSpecialEventsData");
        }
        tutorialEngine = null;
        AndroidNativeNotivication.HideAndroidNavigations();
        if (PlayerData != null)
        {
            PlayerData.ClearChangeHeroFlag();
        }
    }

    /// <summary>
    /// Adds a validation callback to the process-wide ServicePointManager; OnDestroy removes it.
    /// </summary>
    private void FixHTTPS()
    {
        ServicePointManager.ServerCertificateValidationCallback += RemoteCertificateValidationCallback;
    }

    /// <summary>
    /// Accepts a certificate only when the SSL policy errors are None.
    /// </summary>
    private bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        return sslPolicyErrors == SslPolicyErrors.None;
    }

    /// <summary>
    /// The static guard creates one console object per process, kept across scenes and restarts.
    /// </summary>
    private void CreateConsole()
    {
        if (consoleGameObject != null)
        {
            return;
        }
        consoleGameObject = new GameObject();
        consoleGameObject.AddComponent<EngineConsole>();
        DontDestroyOnLoad(consoleGameObject);
        ConsoleCommands.Register();
    }

	/// <summary>
	/// The reporter is tagged with the platform, the server environment ("unknown" until server
	/// info arrives), a game tag and the client version. Asserts, errors and exceptions are
	/// forwarded to it.
	/// </summary>
	void InitLogging()
	{
        logReporter = new LogReporter(this, GetEnvironment(), !string.IsNullOrEmpty(serverEnviroment) ? serverEnviroment : "unknown", "vikings", WorldStats.GetInstance().GetVersion());
        Application.RegisterLogCallback(HandleAppLog);
        if (consoleGameObject != null)
        {
            OnAppLog += consoleGameObject.GetComponent<EngineConsole>().HandleLog;
        }
	}

    void HandleAppLog(string logString, string stackTrace, LogType logType) {
        if (logType == LogType.Assert || logType == LogType.Error || logType == LogType.Exception)
        {
            SendCustomLog(stackTrace, logString);
        }
        
        if (OnAppLog != null)
        {
            OnAppLog(logString, stackTrace, logType);
        }
    }

    public void SendExceptionLog(Exception e, string header = null)
    {
        SendCustomLog(e.ToString(), header);
    }

    /// <summary>
    /// Writes the header, a newline, then the content, skipping empty parts. Nothing is sent before
    /// InitLogging creates the reporter.
    /// </summary>
    public void SendCustomLog(string logContent, string header = null)
    {
        if (logReporter != null)
        {
            StringBuilder sb = new StringBuilder(1000);

            if (!String.IsNullOrEmpty(header))
            {
                sb.Append(header);
                sb.Append('\n');
            }

            if (!String.IsNullOrEmpty(logContent))
            {
                sb.Append(logContent);
            }

            logReporter.SendLog(sb.ToString());
        }
    }

    /// <summary>
    /// Uses a path under BaseUrl when forced or outside "prod"; production chooses by device type.
    /// It reads Instance, so it can create the singleton.
    /// </summary>
    public static string GetCDNUrl()
    {
        if (forceLocalCdn || Instance.ServerEnviroment != "prod")
        {
            return BaseUrl + "static/";
        }
        else if (Device.IsMobile())
        {
            return "http://cdn.example/static/";
        }
        else 
        {
            return "https://cdn.example/static/";
        }
    }

    public static string GetEnvironment()
    {
		return "android";
    }

    public string ServerEnviroment
    {
        get { return serverEnviroment; }
        set 
        { 
            serverEnviroment = value;
            if (logReporter != null)
            {
                logReporter.SetServerEnviroment(serverEnviroment);
            }
        }
    }

    /// <summary>
    /// A fresh start resets the fallback-server index; ContinueToGetServerInfo keeps it so
    /// fallbacks can advance.
    /// </summary>
    public void GetServerInfo(System.Action handler, string alternativeServer = "")
    {
		m_currentWWWID = 0;
		ContinueToGetServerInfo(handler, alternativeServer);
    }
	
	/// <summary>
	/// Restores BaseUrl from InitialBaseUrl, applies an alternative server if one is given, stores
	/// the handler (a null handler keeps the previous one) and requests server info.
	/// IsServerInfoAvailable stays false until an answer succeeds.
	/// </summary>
	public void ContinueToGetServerInfo(System.Action handler, string alternativeServer = "")
	{
		IsServerInfoAvailable = false;
		
        if (InitialBaseUrl != null)
        {
            GameManager.BaseUrl = string.Copy(InitialBaseUrl);
        }
        else
        {
            InitialBaseUrl = GameManager.BaseUrl;
        }

        if (alternativeServer != null && alternativeServer.Length > 0)
        {
            GameManager.BaseUrl = alternativeServer;
        }

        if (handler != null)
        {
            serverInfoReceivedEvent = handler;
        }

		GetNetworkManager().GetServerInfo(OnServerInfoRequestCompleted);
	}

    /// <summary>
    /// An answer naming a different game server restarts the query against that server and keeps
    /// the stored handler. Success needs both a chat IP and a game URL. When a client update is
    /// required the handler is not called and the loading screen shows the update error; otherwise
    /// the handler runs once and is cleared.
    /// </summary>
    public void OnServerInfoRequestCompleted(ServerInfoRequest req)
    {
        if (req.Result == Request.ResultType.Success)
        {
            if (GameManager.BaseUrl != req.GameServerURL)
            {
                GetServerInfo(null, req.GameServerURL);
                return;
            }

            ServerEnviroment = req.ServerEnvironment;

			EventsManager.Instance.InitializeDeltaDNA();

            bool success = req.ChatServerIP != null && req.ChatServerIP.Length > 0 && req.GameServerURL != null && req.GameServerURL.Length > 0;
            
            if (success)
            {
                ChatClient.serverIP = req.ChatServerIP;
                GameManager.BaseUrl = req.GameServerURL;
                
                GameManager.lastError = String.Empty;

                IsServerInfoAvailable = true;

                if (req.IsClientUpdateRequired)
                {
                    EventsManager.Instance.LogWrongGameVersion();
                    GameUpdatePopup.ShowPopup();
                    LoadingBehaviour loadingBehaviour = GameObject.Find("LoadingLabel").GetComponent<LoadingBehaviour>();

                    loadingBehaviour.StopLoading();
                    loadingBehaviour.DisplayPreviousError("{Error_PleaseUpdate}");
                    
                    GameManager.lastError = "{Error_PleaseUpdate}";
                }
                else
                {
                    if (serverInfoReceivedEvent != null)
                    {
                        serverInfoReceivedEvent();
                    }
                    serverInfoReceivedEvent = null;
                }
            }
            else
            {
                EventsManager.Instance.LogServerError("Missing server information");
                SystemAlertPopup.Show("{NativeNotifications_Problem_Occured}", 
                                      "{NativeNotifications_UnableToReceive}", 
                                      "{NativeNotifications_Retry}", 
                                      (buttonIndex) => {
                                          Instance.GetServerInfo(null);
                                      });
            }
        }
		else
		{
            EventsManager.Instance.LogServerError(req.ErrorMessage);
			string msg = req.ErrorMessage.Replace("$n", "\n");
			if (req.Maintenance){
                timetoEndMaintenance = PrepareMaintenanceTime(req.ErrorMessage);
				msg = LoadingBehaviour.CalculateMaintenenceEnd(msg);
			}

			// Only server-side errors try the next address from the loading screen's list. Other
			// failures, or an exhausted list, show a retry popup that starts again from the first
			// server.
			if(req.ErrorOnServer){ // In this case we can try to use next server
				LoadingBehaviour loadingBehaviour = LoadingBehaviourOnScene;
				if (loadingBehaviour != null)
				{
                    if (loadingBehaviour.UpdateBaseUrlFromList(++m_currentWWWID))
					{
						//It means that there other options to connect to
						ContinueToGetServerInfo(null);
						return;
					}
				}
			}
						
			SystemAlertPopup.Show("{NativeNotifications_Problem_Occured}", msg, "{NativeNotifications_Retry}", (buttonIndex) => {
				Instance.GetServerInfo(null);
			});
        }
    }

    private void WebPlayerLogin(string param)
    {
    }

    /// <summary>
    /// Invoked by name from the lock handler on non-mobile devices; it only shows the
    /// authentication prompt.
    /// </summary>
    private void Login()
    {
		GameObject go = GameObject.Find("LoadingLabel");

		if(go != null && go.GetComponent<LoadingBehaviour>() != null)
		{
			go.GetComponent<LoadingBehaviour>().PromptForAuthenticationMethod();
		}
    }
	
	public void StartAuthProcess()
	{			
		Login();
	}

    /// <summary>
    /// Saves synchronously because the process is ending, then logs out.
    /// </summary>
    protected void OnApplicationQuit()
    {
        GameManager.isQuitting = true;
        EventsManager.Instance.LogPlayerLogout();
		Flurry.StopSession();
        if (PlayerData != null)
        {
            networkManager.UpdatePlayerDataSynchronously(PlayerData, null);
        }

        networkManager.LogoutUser(null);
    }

    /// <summary>
    /// Leaves MissionsData null, a case LoadAttackModeSceneForMission handles.
    /// </summary>
    private void ClearGameData()
	{
		PlayerData = null;
		GuildWarData = null;
		MissionsData = null;
		CleanupBattleContext();
        CachedBattleEventData = null;
	}

    /// <summary>
    /// The text after the first '#' is the number of seconds left. Example: "...#120" adds 120 ×
    /// 10,000,000 ticks, or 120 s, to the base time. Non-numeric text adds 0, and with no '#' part
    /// the base time is returned unchanged.
    /// </summary>
    private DateTime PrepareMaintenanceTime(string maintenanceText)
    {
        DateTime time = WorldStats.ParseDateTime(null);

        string[] data = maintenanceText.Split('#');
        if (data.Length > 1 && !string.IsNullOrEmpty(data[1]))
        {
            long left = 0;
            long.TryParse(data[1], out left);
            long timeoutTicks = time.Ticks + left * 10000000;
            time = new DateTime(timeoutTicks);
        }

        return time;
    }

    /// <summary>
    /// Sends -2 when the guild's readyForWarStatus is 1 or more, otherwise 2.
    /// </summary>
    public void MakeReadyForWar(Guild guild, OnGuildDataRequestCompleteHandler handler)
    {
        if (PlayerData != null)
        {
            GetNetworkManager().MakeGuildReadyForWar(PlayerData.gid, guild.readyForWarStatus >= 1 ? -2 : 2, handler);
        }
    }

    public void GetGuildSeasonRewardsHelpPopup(OnGuildGemRewardHelpRequestCompleteHandler handler)
    {
        if (PlayerData != null)
        {
            GetNetworkManager().GetGuildGemRewardsHelp(handler);
        }
    }
	
	#region Unlock pl exclusive boardgames parts
    /// <summary>
    /// Returns true if player has building of type 42, that is required to unlock all exclusive boardgame content.
    /// </summary>
    public bool IsExclusiveBoardgameContentPresent()
    {
        if (PlayerData == null)
        {
            return false;
        }
        // Reads the building stats for type 42 at level 1, then compares the player's count of
        // that type with the maximum allowed at the required level.
        BuildingStats bType = WorldStats.GetInstance().GetBuildingStats(42, 1);
        return (PlayerData.GetBuildingQuantity(bType.GetType()) >= 
                       WorldStats.GetInstance().GetBuildingMaxQuantityAtTownhallLevel(bType.GetType(), PlayerData.GetRequiredBuildingLevel(bType.GetType())));
    }

    /// <summary>
    /// When the content is already present it shows the redeemed message; otherwise it starts
    /// buying shop item 42 on the edit map and rearranges the promo buttons.
    /// </summary>
    public void UnlockExclusiveBoardgameContent()
    {
        if (PlayerData == null)
        {
            return;
        }
        if (IsExclusiveBoardgameContentPresent())
        {
            MessagePopupBehaviour.DisplayMessageAndDismiss("{shopdetail_content_redeemed_title}", "{shopdetail_content_redeemed_msg}", "{OK}", LayerMask.NameToLayer("Message"));
        }
        else
        {
            ImportantGameObjectHolder.notificationPanel.AddText("{shopdetail_content_added}");
            ImportantGameObjectHolder.editMapManager.TryToBuyNewBuilding(WorldStats.GetInstance().GetShopStatsByItemId(42));
            ImportantGameObjectHolder.editUIManager.SetPromoCode(false);
            ImportantGameObjectHolder.editUIManager.Arrange3ButtonRightBottomSide();
        }
    }
	#endregion

    /// <summary>
    /// Set only after a complete server-info answer; reset by DestroyInstance and by each new
    /// request.
    /// </summary>
    public static bool IsServerInfoAvailable { get; private set; }

    /// <summary>
    /// One-shot handler: OnServerInfoRequestCompleted calls it once and clears it.
    /// </summary>
    private event Action serverInfoReceivedEvent = null;

	/// <summary>
	/// Public add and remove for the private event, which OnFullscreenChange raises.
	/// </summary>
	public event OnFullscreenChange FullscreenChange{
		add {
			m_FullscreenChange += value;
        }
        remove {
            m_FullscreenChange -= value;
        }
	}
    private event OnFullscreenChange m_FullscreenChange;
}
