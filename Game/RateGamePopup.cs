/*
 * Decides when to ask the player for a rating and shows a native three-button alert through
 * SystemAlertPopup. The three public entry points differ only in the minimum gap, in seconds,
 * since the popup was last shown. PlayerPrefs keeps the last-shown time, a permanent opt-out and
 * the game version that was rated. A first eligible call only records the time, and later calls
 * queue ShowRatePopup with the notification manager once the gap has passed. Because the rated
 * marker holds a version string, a new game version makes the player eligible again.
 */
using System;
using UnityEngine;
using SOLNOZO.Model;

public class RateGamePopup {
    private const string RATE_POPUP_SHOW_TIME_KEY = "RATE_POPUP_SHOW_TIME_KEY";
    private const string RATE_POPUP_DISABLED_KEY = "RATE_POPUP_DISABLED_KEY";
    private const string RATE_POPUP_ALREADY_RATED_KEY = "RATE_POPUP_ALREADY_RATED_KEY";

    /// <summary>
    /// 172800 and 86400 seconds, compared against differences of whole-second UTC timestamps.
    /// </summary>
    private const int SHOW_POPUP_GAMPLAY_DELAY = 2*24*60*60;// after two days popup
    private const int SHOW_POPUP_ON_TOWNHALL_DELAY = 24*60*60;// after one day popup
    
    /// <summary>
    /// Empty object registered as an on-screen panel while the native alert is open, so the
    /// notification manager sees the screen as occupied; the button callback removes it.
    /// </summary>
    private static GameObject fakeGameObject;

    public static void ForceShow() {
        ShowIfApplicable(0);
    }

    public static void ShowOnTowhhallUpgraded() {
        ShowIfApplicable(SHOW_POPUP_ON_TOWNHALL_DELAY);
    }

    public static void ShowDuringGameplay() {
        ShowIfApplicable(SHOW_POPUP_GAMPLAY_DELAY);
    }

    private static bool IsDisabled() {
        return PlayerPrefs.HasKey(RATE_POPUP_DISABLED_KEY);
    }

    private static bool IsAlreadyRated() {
        return PlayerPrefs.HasKey(RATE_POPUP_ALREADY_RATED_KEY) && PlayerPrefs.GetString(RATE_POPUP_ALREADY_RATED_KEY) == WorldStats.GetInstance().GetVersion();
    }

    private static void ShowIfApplicable(int delayFromPreviousShow) {
        if (!IsDisabled() && !IsAlreadyRated()) {
            if (PlayerPrefs.HasKey(RATE_POPUP_SHOW_TIME_KEY)) {
                int lastShownTime = PlayerPrefs.GetInt(RATE_POPUP_SHOW_TIME_KEY);
                int currentTime = Timestamp();
                
                // The test is strict: with the gameplay delay, a popup last shown at second T is
                // queued at T+172801 but not at T+172800, and ForceShow's zero delay still needs
                // at least one second to pass.
                if (currentTime - lastShownTime > delayFromPreviousShow) {
                    GameManager.Instance.notificationManager.RegisterInQueue(new OnSceenIsEmpty(ShowRatePopup));
                }
            } else {
                // On the very first call nothing is shown; only the clock starts.
                SaveCurrentTimestamp();
            }
        }
    }

    private static void ShowRatePopup() {
        fakeGameObject = new GameObject();
        GameManager.Instance.notificationManager.SetPanelOnScreen(fakeGameObject);

        SystemAlertPopup.Show(
                "{NativeNotifications_EnjoingGame}", 
                "{NativeNotifications_RateUs}", 
                new string[] {"{NativeNotifications_NoThanks}", "{NativeNotifications_RateNow}", "{NativeNotifications_RemindMe}"}, 
                (buttonIndex) => {
                    GameManager.Instance.notificationManager.SetPanelOffScreen(fakeGameObject);
                    UnityEngine.Object.Destroy(fakeGameObject);
                    fakeGameObject = null;

                    OnPopupButtonPressed(buttonIndex);
                });
        
        SaveCurrentTimestamp();
    }

    private static void OnPopupButtonPressed(int buttonIndex) {
        Debug.Log("rate popup button index: " + buttonIndex);

        switch (buttonIndex) {
        //no, thanks button
        case 0:
            Disable();
            break;

        //rate it button
        case 1:
            RateIt();
            break;

        //remind later
        case 2:
            break;
        }
    }

    private static void Disable() {
        PlayerPrefs.SetInt(RATE_POPUP_DISABLED_KEY, 1);
        PlayerPrefs.Save();
    }

    private static void MarkAsRated() {
        PlayerPrefs.SetString(RATE_POPUP_ALREADY_RATED_KEY, WorldStats.GetInstance().GetVersion());
        PlayerPrefs.Save();
    }

    private static void RateIt() {
        MarkAsRated();

        string url = "market://details?id=com.gardetia.vikingsgonewild";
        Application.OpenURL(url);
    }

    private static void SaveCurrentTimestamp() {
        PlayerPrefs.SetInt(RATE_POPUP_SHOW_TIME_KEY, Timestamp());
        PlayerPrefs.Save();
    }

    private static int Timestamp(){
        return (int) (DateTime.UtcNow - new DateTime(1970,1,1)).TotalSeconds;
    }
}
