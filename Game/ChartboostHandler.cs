/*
 * Drives the Chartboost ad SDK through its CBBinding and CBManager wrappers. Initialize starts the
 * SDK with the ID and signature from GameSettings and keeps one handler object alive across scene
 * loads. Only when visualsEnabled is true does it also create a CBManager and subscribe to its
 * twelve static interstitial and more-apps events. A show request either displays cached content
 * or starts caching it, and the cache callbacks then display it when no other impression is
 * visible. The handler component forwards pause, destroy and the back key to the SDK.
 */
using ZaltaRix;
//analysis disable once CSharpWarnings::CS0236
using UnityEngine;

public class ChartboostHandler : MonoBehaviour
{
	private static CBManager cbManager;
	private static ChartboostHandler instance;
	
    /// <summary>
    /// Private and assigned only here, so as written CreateGameObject adds no CBManager, no event
    /// handlers are attached, and both Show methods return at once.
    /// </summary>
    private static bool visualsEnabled = false;
	
	static ChartboostHandler()
	{
	}
	
	/// <summary>
	/// CBBinding.init runs on every call, while the persistent handler is created only once.
	/// CreateGameObject also runs every time, so with visuals on, each extra call would add another
	/// CBManager and another set of subscriptions.
	/// </summary>
	public static void Initialize()
	{
		CBBinding.init(GameSettings.ChartboostAppID, GameSettings.ChartboostAppSignature);
		if (instance == null)
		{
			GameObject handlerObject = new GameObject("ChartboostHandler");
			DontDestroyOnLoad(handlerObject);
			instance = handlerObject.AddComponent<ChartboostHandler>();
		}
		CreateGameObject();
	}
	
	private static void CreateGameObject()
	{
		if (visualsEnabled)
		{
			cbManager = new GameObject("Chartboost").AddComponent<CBManager>();
			if (cbManager != null)
			{
				StartListeningToEvents();
			}
			else
			{
				Debug.LogError("Cannot create Chartboost game object");
			}
		}
	}
	
	private static void StartListeningToEvents()
	{
		
		CBManager.didFailToLoadInterstitialEvent += OnDidFailToLoadInterstitialEvent;
		CBManager.didDismissInterstitialEvent += OnDidDismissInterstitialEvent;
		CBManager.didCloseInterstitialEvent += OnDidCloseInterstitialEvent;
		CBManager.didClickInterstitialEvent += OnDidClickInterstitialEvent;
		CBManager.didCacheInterstitialEvent += OnDidCacheInterstitialEvent;
		CBManager.didShowInterstitialEvent += OnDidShowInterstitialEvent;
		
		CBManager.didFailToLoadMoreAppsEvent += OnDidFailToLoadMoreAppsEvent;
		CBManager.didDismissMoreAppsEvent += OnDidDismissMoreAppsEvent;
		CBManager.didCloseMoreAppsEvent += OnDidCloseMoreAppsEvent;
		CBManager.didClickMoreAppsEvent += OnDidClickMoreAppsEvent;
		CBManager.didCacheMoreAppsEvent += OnDidCacheMoreAppsEvent;
		CBManager.didShowMoreAppsEvent += OnDidShowMoreAppsEvent;
	}
	
	/// <summary>
	/// Removes exactly the twelve handlers that StartListeningToEvents adds, so the two lists must
	/// stay in step.
	/// </summary>
	private static void StopListeningToEvents()
	{
		CBManager.didFailToLoadInterstitialEvent -= OnDidFailToLoadInterstitialEvent;
		CBManager.didDismissInterstitialEvent -= OnDidDismissInterstitialEvent;
		CBManager.didCloseInterstitialEvent -= OnDidCloseInterstitialEvent;
		CBManager.didClickInterstitialEvent -= OnDidClickInterstitialEvent;
		CBManager.didCacheInterstitialEvent -= OnDidCacheInterstitialEvent;
		CBManager.didShowInterstitialEvent -= OnDidShowInterstitialEvent;
		
		CBManager.didFailToLoadMoreAppsEvent -= OnDidFailToLoadMoreAppsEvent;
		CBManager.didDismissMoreAppsEvent -= OnDidDismissMoreAppsEvent;
		CBManager.didCloseMoreAppsEvent -= OnDidCloseMoreAppsEvent;
		CBManager.didClickMoreAppsEvent -= OnDidClickMoreAppsEvent;
		CBManager.didCacheMoreAppsEvent -= OnDidCacheMoreAppsEvent;
		CBManager.didShowMoreAppsEvent -= OnDidShowMoreAppsEvent;
	}
	
	/// <summary>
	/// Shows a cached interstitial at once; otherwise it only starts caching, and
	/// OnDidCacheInterstitialEvent shows the ad when caching completes, so it may appear later.
	/// Null is passed as the location in every call here.
	/// </summary>
	public static void ShowInterstitial()
	{
		if (visualsEnabled)
		{
			Debug.Log("Chartboost: Show Interstitial");
			if (CBBinding.hasCachedInterstitial(null))
			{
				CBBinding.showInterstitial(null);
			}
			else
			{
				CBBinding.cacheInterstitial(null);
			}
		}
	}
	
	public static void ShowMoreApps()
	{
		if (visualsEnabled)
		{
			Debug.Log("Chartboost: Show More Apps");
			if (CBBinding.hasCachedMoreApps())
			{
				CBBinding.showMoreApps();
			}
			else
			{
				CBBinding.cacheMoreApps();
			}
		}
	}
	
	public static bool IsImpressionVisible()
	{
		return CBManager.isImpressionVisible();
	}
	
	
	private static void OnDidFailToLoadInterstitialEvent(string param, CBManager.CBImpressionError error)
	{
		Debug.Log("OnDidFailToLoadInterstitialEvent " + error);
	}
	
	private static void OnDidDismissInterstitialEvent(string param)
	{
		Debug.Log("OnDidDismissInterstitialEvent");
	}
	
	private static void OnDidCloseInterstitialEvent(string param)
	{
		Debug.Log("OnDidCloseInterstitialEvent");
	}
	
	private static void OnDidClickInterstitialEvent(string param)
	{
		Debug.Log("OnDidClickInterstitialEvent");
	}
	
	/// <summary>
	/// Completes a deferred show, skipped if another impression is already on screen.
	/// </summary>
	private static void OnDidCacheInterstitialEvent(string param)
	{
		Debug.Log("OnDidCacheInterstitialEvent");
		
		if (!CBBinding.isImpressionVisible())
		{
			CBBinding.showInterstitial(null);
		}
	}
	
	private static void OnDidShowInterstitialEvent(string param)
	{
		Debug.Log("OnDidShowInterstitialEvent");
	}
	
	
	private static void OnDidFailToLoadMoreAppsEvent(CBManager.CBImpressionError error)
	{
		Debug.Log("OnDidFailToLoadMoreAppsEvent " + error);
	}
	
	private static void OnDidDismissMoreAppsEvent()
	{
		Debug.Log("OnDidDismissMoreAppsEvent");
	}
	
	private static void OnDidCloseMoreAppsEvent()
	{
		Debug.Log("OnDidCloseMoreAppsEvent");
	}
	
	private static void OnDidClickMoreAppsEvent()
	{
		Debug.Log("OnDidClickMoreAppsEvent");
	}
	
	private static void OnDidCacheMoreAppsEvent()
	{
		Debug.Log("OnDidCacheMoreAppsEvent");
		if (!CBBinding.isImpressionVisible())
		{
			CBBinding.showMoreApps();
		}
	}
	
	private static void OnDidShowMoreAppsEvent()
	{
		Debug.Log("OnDidShowMoreAppsEvent");
	}
	
	/// <summary>
	/// Forwards Unity pause and resume to the SDK, independently of ApplicationPauseHandler.
	/// </summary>
	void OnApplicationPause(bool paused)
	{
		CBBinding.pause(paused);
	}
	
	void OnDestroy()
	{
		CBBinding.destroy();
	}
	
	/// <summary>
	/// Each frame, passes the Escape key (the Android back button) to the SDK; a false result is
	/// only logged, and the key is not handled further here.
	/// </summary>
	public void Update()
	{
		if(Input.GetKeyUp(KeyCode.Escape))
		{
			if (CBBinding.onBackPressed())
				return;
			else
			{
				Debug.Log("ChartBoost - Error on back pressed");
				return;
			}
		}
	}
}
