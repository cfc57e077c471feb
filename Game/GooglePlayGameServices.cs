/*
 * Forwards achievement and leaderboard requests to an Android Java activity object through Unity's
 * JNI bridge. Every public method first calls CheckPluginSet, which fetches that object on first
 * use and keeps it in the static _plugin field. Off Android the field stays null, so every call
 * returns silently. Achievement updates also require VerifyAccount to find a non-null game account
 * ID, while showing screens and setting leaderboard scores do not. Java-side exceptions are caught
 * and logged rather than rethrown, so callers get no failure signal.
 */
using System;
using UnityEngine;

public class GooglePlayGameServices
{
    private const string ANDROID_CLASS_PATH = "com.gardetia.vikings.VGWActivity";

    /// <summary>
    /// Shared by all static methods; null until GetPlugin succeeds, and it stays null outside
    /// Android.
    /// </summary>
    private static AndroidJavaObject _plugin;

    private static GooglePlayGameServices instance;

    public GooglePlayGameServices()
    {
    }

    public static GooglePlayGameServices GetInstance()
    {
        if (GooglePlayGameServices.instance == null)
        {
            GooglePlayGameServices.instance = new GooglePlayGameServices();
        }
        return GooglePlayGameServices.instance;
    }

    /// <summary>
    /// Calls GetPlugin again on each request while the field is null, so a failed lookup is retried
    /// later rather than remembered as a failure.
    /// </summary>
    private static bool CheckPluginSet()
    {
        if (GooglePlayGameServices._plugin == null)
        {
            GooglePlayGameServices.GetPlugin();
        }
        if (GooglePlayGameServices._plugin == null)
        {
            return false;
        }
        return true;
    }

    private static void GetPlugin()
    {
        // Skips creating an AndroidJavaClass in the editor or on other platforms, where the JNI
        // bridge is not available.
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }
        try
        {
            // The using block disposes only the class handle; the activity object it returns is
            // kept in _plugin.
            using (AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.gardetia.vikings.VGWActivity"))
            {
                GooglePlayGameServices._plugin = androidJavaClass.CallStatic<AndroidJavaObject>("GetVGWActivity", new object[0]);
            }
        }
        catch (Exception ex)
        {
            Debug.Log("DEBUGTAG Android set SDK Exception: " + ex.Message);
        }
    }

    private static bool VerifyAccount()
    {
        // Each link in the chain is null-checked, so a missing manager or connector counts as no
        // account instead of throwing.
        return GameManager.Instance.SocialPlatformsManager != null && GameManager.Instance.SocialPlatformsManager.GameAccountConnector != null && GameManager.Instance.SocialPlatformsManager.GameAccountConnector.GetID() != null;
    }

    public static void UnlockAchievement(string achievementID)
    {
        if (!GooglePlayGameServices.CheckPluginSet() || !GooglePlayGameServices.VerifyAccount())
        {
            return;
        }
        try
        {
            GooglePlayGameServices._plugin.Call("UnlockAchievement", new object[] { achievementID });
        }
        catch (Exception ex)
        {
            Debug.Log("DEBUGTAG  Android Unlock Achievement Exception: " + ex.Message);
        }
    }

    public static void IncrementAchievement(string achievementID, int incrementValue)
    {
        if (!GooglePlayGameServices.CheckPluginSet() || !GooglePlayGameServices.VerifyAccount())
        {
            return;
        }
        try
        {
            GooglePlayGameServices._plugin.Call("IncrementAchievement", new object[] { achievementID, incrementValue });
        }
        catch (Exception ex)
        {
            Debug.Log("DEBUGTAG Android Increment Achievement Exception: " + ex.Message);
        }
    }

    public static void SetAchievement(string achievementID, int incrementValue)
    {
        if (!GooglePlayGameServices.CheckPluginSet() || !GooglePlayGameServices.VerifyAccount())
        {
            return;
        }
        try
        {
            // Unlike IncrementAchievement, this calls the Java SetAchievementStep method and
            // passes incrementValue as the step to set.
            GooglePlayGameServices._plugin.Call("SetAchievementStep", new object[] { achievementID, incrementValue });
        }
        catch (Exception ex)
        {
            Debug.Log("DEBUGTAG Android Set Achievement Exception: " + ex.Message);
        }
    }

    public static void ShowAchievements()
    {
        if (!GooglePlayGameServices.CheckPluginSet())
        {
            return;
        }
        // Raised before the native call and not cleared here, even when the call throws.
        ApplicationPauseHandler.isShowingNativeWindow = true;
        try
        {
            GooglePlayGameServices._plugin.Call("ShowAchievements", new object[0]);
        }
        catch (Exception ex)
        {
            Debug.Log("DEBUGTAG Android Show Achievements Exception: " + ex.Message);
        }
    }

    public static void SetLeaderboardValue(string leaderboardID, long incrementValue)
    {
        if (!GooglePlayGameServices.CheckPluginSet())
        {
            return;
        }
        try
        {
            // The score is boxed as a long, so it reaches the Java method as a long argument.
            GooglePlayGameServices._plugin.Call("SetLeaderboard", new object[] { leaderboardID, incrementValue });
        }
        catch (Exception ex)
        {
            Debug.Log("DEBUGTAG Android Set Leaderboard Value Exception: " + ex.Message);
        }
    }

    public static void ShowLeaderboard(string leaderboardID)
    {
        if (!GooglePlayGameServices.CheckPluginSet())
        {
            return;
        }
        ApplicationPauseHandler.isShowingNativeWindow = true;
        try
        {
            GooglePlayGameServices._plugin.Call("ShowLeaderboard", new object[] { leaderboardID });
        }
        catch (Exception ex)
        {
            Debug.Log("DEBUGTAG Android Show Leaderboards Exception: " + ex.Message);
        }
    }
}
