/*
 * Shows a native Android alert by passing the texts, the button titles and the name of a holder
 * GameObject and its OnButtonPressed method to a Java class, which answers with the pressed index
 * as a string. Callbacks are stacked on the holder's component, and each press calls and removes
 * the most recently added one. The static isShowed flag is set on every show and cleared on every
 * press, but only the single-button overload refuses to show while it is set. All texts pass
 * through LanguageDictionary first, and callers here pass brace-wrapped keys.
 */
using System;
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;

public class SystemAlertPopup : MonoBehaviour {
    private const string GAME_OBJECT_NAME = "SystemAlertPopupHolder";
    private const string METHOD_NAME = "OnButtonPressed";
    private const String ANDROID_CLASS_PATH = "com.gardetia.nativealert.VGWAlert";
    
    private static bool isShowed = false;
    public static bool IsShowed { get { return isShowed; } }

    List<Action<int>> buttonPressedAction;

    private static GameObject CreateGameObject() {
        // Reuses an existing holder found by name, so repeated shows share one component and one
        // callback stack.
        GameObject go = GameObject.Find(GAME_OBJECT_NAME);
        if (go == null) {
            go = new GameObject(GAME_OBJECT_NAME);
            go.AddComponent<SystemAlertPopup>();
        }

        if (go.GetComponent<SystemAlertPopup>().buttonPressedAction == null) {
            go.GetComponent<SystemAlertPopup>().buttonPressedAction = new List<Action<int>>();
        }

        return go;
    }

    void Start() {
        DontDestroyOnLoad(this);
    }

    public static void Show(string title, string message, string buttonTitle, Action<int> buttonPressedAction) {
        if (!isShowed) {
            Show(title, message, new string[] { buttonTitle }, buttonPressedAction);
        }
    }

    public static void Show(string title, string message, string[] buttonTitles, Action<int> buttonPressedAction) {
        title = LanguageDictionary.Instance.ConvertText(title);
        message = LanguageDictionary.Instance.ConvertText(message);
        // The caller's array is overwritten in place with the converted titles.
        for (int i = 0; i < buttonTitles.Length; i++)
            buttonTitles[i] = LanguageDictionary.Instance.ConvertText(buttonTitles[i]);
            
        GameObject go = CreateGameObject();
        go.GetComponent<SystemAlertPopup>().buttonPressedAction.Add(buttonPressedAction);
        isShowed = true;

        try {
            using (var pluginClass = new AndroidJavaClass(ANDROID_CLASS_PATH)) {
                pluginClass.CallStatic("vgwShowAlertView", title, message, GAME_OBJECT_NAME, METHOD_NAME, buttonTitles);
            }
        } catch (Exception e) {
            Debug.Log("Android Native Alert Exception: " + e.Message);
        }
    }

    private void OnButtonPressed(string buttonIndex)   {
        isShowed = false;
        if (buttonPressedAction.Count > 0 && buttonPressedAction[buttonPressedAction.Count - 1] != null) {
            // For example the string "2" parses to 2 and is passed to the top callback after it
            // is popped; a non-numeric string makes Int32.Parse throw.
            int index = Int32.Parse(buttonIndex);
            Action<int> action = buttonPressedAction[buttonPressedAction.Count - 1];
            buttonPressedAction.RemoveAt(buttonPressedAction.Count - 1);
            action(index);
        }
    }

    // Shows "Reconnect?"-popup. If user presses the button the game is restarted
    private static Action<int> reconnectActionStatic;
    public static void ShowReconnect(string message) {
        string title = "{NativeNotifications_Problem_Occured}";
        string popupMessage = message;
        string buttonTitle = "{NativeNotifications_Reconnect}";
        // Built once and reused; its only button has index 0, which restarts the game and loads
        // scene 0.
        if (reconnectActionStatic == null) {
            reconnectActionStatic = buttonIndex => {
                if (buttonIndex == 0) {
                    GameManager.RestartGame();
                    Application.LoadLevel(0);
                }
            };
        }
        Show(title, popupMessage, buttonTitle, reconnectActionStatic);
    }
}
