// Stand-in for the Chartboost SDK (CBBinding, CBManager): takes the calls (its start is logged), shows and sends nothing; its events never fire.
using System;
using UnityEngine;

/// <summary>Calls into the Chartboost SDK: nothing is ever cached or shown.</summary>
public static class CBBinding
{
	public static void init(string appId, string appSignature) { Debug.Log("Chartboost: init, app id '" + appId + "'"); }

	public static void cacheInterstitial(string location) { }

	public static bool hasCachedInterstitial(string location) { return false; }

	public static void showInterstitial(string location) { }

	public static void cacheMoreApps() { }

	public static bool hasCachedMoreApps() { return false; }

	public static void showMoreApps() { }

	public static bool isImpressionVisible() { return false; }

	/// <summary>True when Chartboost took the Back key to close what it showed: it shows nothing.</summary>
	public static bool onBackPressed() { return false; }

	public static void pause(bool paused) { }

	public static void destroy() { }
}

/// <summary>Chartboost's events: none of them fires.</summary>
public class CBManager : MonoBehaviour
{
	public enum CBImpressionError
	{
		Internal,
		InternetUnavailable,
		NoAdFound
	}

	public static event Action<string, CBImpressionError> didFailToLoadInterstitialEvent;
	public static event Action<string> didDismissInterstitialEvent;
	public static event Action<string> didCloseInterstitialEvent;
	public static event Action<string> didClickInterstitialEvent;
	public static event Action<string> didCacheInterstitialEvent;
	public static event Action<string> didShowInterstitialEvent;
	public static event Action<CBImpressionError> didFailToLoadMoreAppsEvent;
	public static event Action didDismissMoreAppsEvent;
	public static event Action didCloseMoreAppsEvent;
	public static event Action didClickMoreAppsEvent;
	public static event Action didCacheMoreAppsEvent;
	public static event Action didShowMoreAppsEvent;

	public static bool isImpressionVisible() { return false; }
}
