/*
 * Shows a native alert asking the player to update, with localization keys for its title, message
 * and single button, and opens the store page when that button is pressed.
 */
using UnityEngine;

public class GameUpdatePopup
{
    public GameUpdatePopup()
    {
    }

    public static void ShowPopup()
    {
        SystemAlertPopup.Show(
            "{NativeNotifications_NewVersion}",
            "{NativeNotifications_PleaseUpdate}",
            new string[] { "{NativeNotifications_Update}" },
            delegate(int buttonIndex) {
                // There is only one button, so the index is not checked.
                GameUpdatePopup.GoToUpdatePage();
            }
        );
    }

    public static void GoToUpdatePage()
    {
        Debug.Log("Going to update page");
        string text = "market://details?id=com.gardetia.vikingsgonewild";
        Application.OpenURL(text);
    }
}
