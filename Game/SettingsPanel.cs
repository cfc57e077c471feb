/*
 * Drives the settings popup. Start wires the toggle buttons by method name, reads the sound, music
 * and gem-confirmation choices from PlayerPrefs and hides the zoom and fullscreen controls.
 * OnSettingsButton shows the popup and, on its first opening only, lays out the option rows and
 * looks up the social-account widgets. Each toggle flips a stored 0/1 value in which 0 means on,
 * updates the matching disabled overlay and saves. Update greys out the chat-language button while
 * its cooldown runs. Linking Facebook or a game account closes the popup, fades in a wait screen
 * and reopens the settings from the login callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SettingsPanel : MonoBehaviour
{
	public UIButton FullscreenHUDButton;
	public UIButton SettingsButton;
	public UIButton SoundButton;
	public UIButton MusicButton;
	public UIButton GemButton;
	public UIButton HeadTrackingButton;
	public UIButton LogoutButton;
	public UIButton HelpButton;
	public UIButton ChatTimeButton;
	public GameObject Settings;
	public PackedSprite DisableSound;
	public PackedSprite DisableMusic;
	public PackedSprite DisableGem;
	public PackedSprite DisableHeadTracking;
	public PackedSprite DisableChatTime;
	public GameObject GemsContainer;
	public GameObject MusicContainer;
	public GameObject SoundContainer;
	public GameObject HeadTrackingContainer;
	public GameObject HelpContainerContainer;
	public GameObject ChatTimeContainer;
	private bool layoutUpdated;

	public UIButton GAConnectionButton;
	public UIButton FBConnectionButton;
	private SpriteText GAConnectionStatus;
	private SpriteText FBConnectionStatus;

	private PackedSprite GADisabled;
	private PackedSprite FBDisabled;

	public GameObject MobilePanel;
	public GameObject MainPanel;

	[SerializeField]
	private LanguagePopupBehaviour m_languagePopup;

	private bool tryToConnectToGA;

	private Color m_chatLanguageColor;
	private UIButton m_chatLanguageButton;

	private MapManager privateMapMgr;

	public UIButton ZoomIn;
	public UIButton ZoomOut;
	public GameObject titleLabel;
	public GameObject blackBack;
	public GameObject exitButton;

	/// <summary>
	/// Caches the edit map manager, or the attack map manager if there is no edit one. It stays
	/// null and is looked up again on the next access if neither exists. OnDestroy clears the
	/// cache.
	/// </summary>
	private MapManager mapManager
	{
		get
		{
			if (privateMapMgr == null)
			{
				if (ImportantGameObjectHolder.editMapManager != null)
				{
					privateMapMgr = ImportantGameObjectHolder.editMapManager;
				}
				else if (ImportantGameObjectHolder.attackMapManager)
				{
					privateMapMgr = ImportantGameObjectHolder.attackMapManager;
				}
			}
			return privateMapMgr;
		}
	}

	public void Start()
	{
		SettingsButton.AddValueChangedDelegate(OnSettingsButton);
        ZoomIn.AddValueChangedDelegate(OnZoomIn);
        ZoomOut.AddValueChangedDelegate(OnZoomOut);
		// The method names given as strings must match the handler methods below, or the button is
		// left unbound.
		SoundButton.methodToInvoke = "OnSoundButton";
		SoundButton.scriptWithMethodToInvoke = this;
		MusicButton.methodToInvoke = "OnMusicButton";
		MusicButton.scriptWithMethodToInvoke = this;
		GemButton.methodToInvoke = "OnGemButton";
		GemButton.scriptWithMethodToInvoke = this;
		HeadTrackingButton.methodToInvoke = "OnHeadTrackButton";
		HeadTrackingButton.scriptWithMethodToInvoke = this;
		HelpButton.methodToInvoke = "OnHelpButton";
		HelpButton.scriptWithMethodToInvoke = this;
		ChatTimeButton.methodToInvoke = "OnChatTimeButton";
		ChatTimeButton.scriptWithMethodToInvoke = this;

        ZoomIn.gameObject.SetActive(false);
        ZoomOut.gameObject.SetActive(false);
		
		if (LogoutButton != null)
		{
			LogoutButton.methodToInvoke = "OnLogoutButton";
			LogoutButton.scriptWithMethodToInvoke = this;
			LogoutButton.gameObject.SetActive(true);
		}

        titleLabel.transform.localPosition = new Vector3(5f, 467f, -0.1f);
        blackBack.transform.localPosition = new Vector3(-3f, 121f, -0.1f);
        exitButton.transform.localPosition = new Vector3(562f, 360f, -0.15f);
		
        FullscreenHUDButton.gameObject.SetActive(false);

        if (this.ZoomIn.gameObject.activeSelf)
        {
            this.ZoomIn.transform.localPosition = new Vector3(this.ZoomIn.transform.localPosition.x, -128f, this.ZoomIn.transform.localPosition.z);
            this.ZoomOut.transform.localPosition = new Vector3(this.ZoomOut.transform.localPosition.x, -128f, this.ZoomOut.transform.localPosition.z);
        }

        // A missing key reads as 0, so sound and music default to on. Inside the admin tool both
        // are always off.
        SoundManager.playSound = PlayerPrefs.GetInt("Sound") == 0 && !GameManager.Instance.isPlayedInAdminTool;

        SoundManager.playMusic = PlayerPrefs.GetInt("Music") == 0 && !GameManager.Instance.isPlayedInAdminTool;
		
		// The disabled overlays are hidden while the option is on.
		DisableSound.Hide(SoundManager.playSound);
		DisableMusic.Hide(SoundManager.playMusic);
		DisableGem.Hide(PlayerPrefs.GetInt("GemsConfim") == 0);

        if (GameManager.Instance.PlayerData != null)
        {
            DisableChatTime.Hide(GameManager.Instance.PlayerData.timeInChat);
        }

        if (!IsEligableToSeeSettingsPanel())
        {
            SettingsButton.gameObject.SetActive(false);
        }
        

        // The button's original colour is saved so that LockChatLanguageButton(false) can restore
        // it after a cooldown.
        this.m_chatLanguageButton = MobilePanel.transform.Find("Chat Language Set").GetComponent<UIButton>();
        this.m_chatLanguageColor = m_chatLanguageButton.Color;
	}

	private void Update()
	{
        // The cooldown is only checked while the settings popup is visible.
        if (this.Settings.GetComponent<GenericPopupBehaviour>().isVisible)
        {
            // The current time is measured from the server's zero time, the same base as
            // ChatLanguageCooldown. For example, a cooldown of 1000 and a time of 940 show a
            // remaining 60 seconds.
            long timeNowInSeconds = GameManager.GetTimeNowInSeconds() - GameManager.GetServerTimeZeroInSeconds();
            if (SOLNOZO.Model.LanguageHelper.Instance.ChatLanguageCooldown > timeNowInSeconds)
            {
                // The button is locked and unlocked only when its state changes, not on every
                // frame. The label is refreshed every frame.
                if (m_chatLanguageButton.controlIsEnabled)
                {
                    this.LockChatLanguageButton(true);
                }
                int cooldown = (int)(SOLNOZO.Model.LanguageHelper.Instance.ChatLanguageCooldown - timeNowInSeconds);
                this.m_chatLanguageButton.transform.Find("CooldownLabel").GetComponent<SpriteText>().Text = SOLNOZO.Model.WorldStats.ConvertSecondsToLongString(cooldown);
            }
            else if (!m_chatLanguageButton.controlIsEnabled) {
                this.LockChatLanguageButton(false);
            }
        }
	}

	/// <summary>
	/// The layoutUpdated flag makes the row setup run once. Without it buttonsList would grow on
	/// each opening. The login callbacks call this method again with a null object to refresh the
	/// popup.
	/// </summary>
	public void OnSettingsButton(IUIObject obj)
	{
		Settings.GetComponent<GenericPopupBehaviour>().Display();

        if (!layoutUpdated)
        {
            buttonsList.Add(MusicContainer);
            buttonsList.Add(SoundContainer);
            buttonsList.Add(ChatTimeContainer);
			buttonsList.Add(HelpContainerContainer);

			// When the gem-confirmation feature is enabled there are five rows, otherwise four.
			// The count sets the layout used in UpdateButtonsPositionsAndScale.
			if (Feature.GemsConfirmation.IsEnabled(GameManager.GetPlayerData().AbGroup))
			{
				buttonsList.Add(GemsContainer);
			    GemsContainer.SetActive(true);
				DisableGem.Hide(PlayerPrefs.GetInt("GemsConfim") == 0);
			}
			else
			{
				GemsContainer.SetActive(false);
			}
            
            HeadTrackingContainer.SetActive(false);

            UpdateButtonsPositionsAndScale();

            MobilePanel.SetActive(true);
            MainPanel.SetActive(false);

		    GAConnectionButton.scriptWithMethodToInvoke = this;
            FBConnectionButton.scriptWithMethodToInvoke = this;
            // These widgets are only found here, so UpdateFacebookButton and
            // UpdateGameAccountButton rely on the popup having been opened once.
            GADisabled = GAConnectionButton.transform.GetChild(0).Find("GADisable").GetComponent<PackedSprite>();
            FBDisabled = FBConnectionButton.transform.GetChild(0).Find("FBDisable").GetComponent<PackedSprite>();
            GAConnectionStatus = MobilePanel.transform.Find("GALabel").GetComponent<SpriteText>();
            FBConnectionStatus = MobilePanel.transform.Find("FBLabel").GetComponent<SpriteText>();
            GAConnectionButton.transform.GetChild(0).Find("Icon").GetComponent<PackedSprite>().SetFrame(0, (int) SocialPlatformPopupBehaviour.DevicePlatform);
        }
		
        // The language labels are refreshed on every opening, so a change made in the language
        // popup shows the next time settings open.
        UpdateLanguageButtons();

        layoutUpdated = true;
        UpdateFacebookButton(GameManager.Instance.SocialPlatformsManager.IsFBSet());
        UpdateGameAccountButton(GameManager.Instance.SocialPlatformsManager.IsGASet());
	}

    /// <summary>
    /// Scene index 2 never shows the button. Missing player data counts as eligible; a player in
    /// the tutorial does not.
    /// </summary>
    private bool IsEligableToSeeSettingsPanel()
    {
        return Application.loadedLevel != 2 
               && (GameManager.GetPlayerData() == null || !GameManager.GetPlayerData().IsInTutorial());
    }
    
    private void UpdateLanguageButtons()
    {
        string gameLanguageString = SOLNOZO.Model.LanguageHelper.GetShortFromLanguage(SOLNOZO.Model.LanguageHelper.Instance.CurrentLanguage);
        // CurrentChatLanguage is used as an index into ChatPanel.LANG_SUPPORTED.
        string chatLanguageString = ChatPanel.LANG_SUPPORTED[SOLNOZO.Model.LanguageHelper.Instance.CurrentChatLanguage].ToUpper();
        // The label is found by child position (second child, then its first child) under each
        // language row, so it depends on that hierarchy order.
        this.MobilePanel.transform.Find("Game Language Set").GetChild(1).GetChild(0).GetComponent<SpriteText>().Text = gameLanguageString;
        this.MobilePanel.transform.Find("Chat Language Set").GetChild(1).GetChild(0).GetComponent<SpriteText>().Text = chatLanguageString;
    }

    /// <summary>
    /// Passing true shows the cooldown label, greys the button and its name to half alpha and
    /// disables input. Passing false hides the label and restores the saved colour and full alpha.
    /// </summary>
    private void LockChatLanguageButton(bool tf)
    {
        this.m_chatLanguageButton.transform.Find("CooldownLabel").gameObject.SetActive(tf);
        this.m_chatLanguageButton.SetColor(!tf ? m_chatLanguageColor : new Color(0.5f, 0.5f, 0.5f, 0.5f));
        this.m_chatLanguageButton.transform.Find("Name").GetComponent<SpriteText>().SetColor(!tf ? new Color(1f, 1f, 1f, 1f) : new Color(1f, 1f, 1f, 0.5f));
        this.m_chatLanguageButton.controlIsEnabled = !tf;
    }

    /// <summary>
    /// Eligibility is checked again because the button may have been hidden in Start.
    /// </summary>
    public void ShowSettingsButton()
    {
        if (IsEligableToSeeSettingsPanel())
        {
            SettingsButton.gameObject.SetActive(true);
        }
    }
	
	public void OnSettingPopupCloseButton()
	{
		GenericPopupBehaviour generic = Settings.GetComponent<GenericPopupBehaviour>();
		if (generic.isVisible)
		{
			generic.Close();
		}
	}
    
	public void OnZoomIn(IUIObject obj)
	{
        MapManager mapManager = this.mapManager;
        this.StartSecureCoroutine(mapManager.Zoom(0.0f), null);
	}

	public void OnZoomOut(IUIObject obj)
	{
        MapManager mapManager = this.mapManager;
        this.StartSecureCoroutine(mapManager.Zoom(1.0f), null);
	}
	
	/// <summary>
	/// Adding 1 modulo 2 flips the stored value: 0 (on) becomes 1 (off) and 1 becomes 0.
	/// </summary>
	public void OnSoundButton()
	{
		int sound = PlayerPrefs.GetInt("Sound");
		sound = (sound + 1) % 2;
		SoundManager.playSound = sound == 0;
		PlayerPrefs.SetInt("Sound", sound);
		DisableSound.Hide(SoundManager.playSound);
        PlayerPrefs.Save();
	}
    
    /// <summary>
    /// The flag is kept on the player data rather than in PlayerPrefs, and the chat panel is told
    /// to redraw its timestamps.
    /// </summary>
    public void OnChatTimeButton()
    {
        GameManager.Instance.PlayerData.timeInChat = !GameManager.Instance.PlayerData.timeInChat;
        DisableSound.Hide(SoundManager.playSound);
        DisableChatTime.Hide(GameManager.Instance.PlayerData.timeInChat);
        ChatPanel.FindChatPanel().ChangeShowTimeInChat();
    }
	
    public void OnMusicButton()
    {
	    int music = PlayerPrefs.GetInt("Music");
	    music = (music + 1) % 2;
	    SoundManager.playMusic = music == 0;
	    PlayerPrefs.SetInt("Music", music);
	    DisableMusic.Hide(SoundManager.playMusic);
        // Turning music off fades it to 0 over 0.5 seconds. Turning it on starts track 100 in the
        // Edit scene and 101 in any other scene.
        if (!SoundManager.playMusic)
        {
            SoundManager.Instance.FadeMusic(0, 0.5f);
        }
        else
        {
            SoundManager.Instance.PlayMusic(Application.loadedLevelName == "Edit" ? 100 : 101);
        }
        PlayerPrefs.Save();
    }

    public void OnGemButton()
    {
        // The value defaults to 0, which hides the overlay and means confirmation is on.
        int gems = PlayerPrefs.GetInt("GemsConfim", 0);
        gems = (gems + 1) % 2;
        PlayerPrefs.SetInt("GemsConfim", gems);
		
        DisableGem.Hide(gems == 0);
        PlayerPrefs.Save();
    }
    
    public void OnHeadTrackButton()
    {
        int headTrack = PlayerPrefs.GetInt("HeadTracking", 0);
        headTrack = (headTrack + 1) % 2;
        PlayerPrefs.SetInt("HeadTracking", headTrack);
        DisableHeadTracking.Hide(headTrack == 0);
        // The value also sets the map manager's head tracking directly, with 0 meaning enabled.
        this.mapManager.IsHeadTracking = (headTrack == 0);
        PlayerPrefs.Save();
    }
    
    public void ChangeLanguage(SOLNOZO.Model.Language gameLanguage)
    {
        SOLNOZO.Model.LanguageHelper.Instance.CurrentLanguage = gameLanguage;
    }

    public void DisplayGameLanguagePopup()
    {
        // The settings popup is closed before the language popup opens. The panel passes itself to
        // the language popup.
        this.Settings.GetComponent<GenericPopupBehaviour>().Close();
        m_languagePopup.Display(this, LanguagePopupBehaviour.State.GameLanguage);
    }

    public void DisplayChatLanguagePopup()
    {
        this.Settings.GetComponent<GenericPopupBehaviour>().Close();
        m_languagePopup.Display(this, LanguagePopupBehaviour.State.ChatLanguage);
    }

    private void UpdateGameAccountButton(bool active)
    {
        // The overlay shows while no game account is linked.
        this.GADisabled.gameObject.SetActive(!active);

        if (active)
		{
			this.GAConnectionStatus.Text = "{settings_connected}";
		}
		else
		{
			this.GAConnectionStatus.Text = "{settings_disconnected}";
		}
    }

    private void UpdateFacebookButton(bool active)
    {
        this.FBDisabled.gameObject.SetActive(!active);

        if (active)
        {
            this.FBConnectionStatus.Text = "{settings_connected}";
        }
        else
        {
            this.FBConnectionStatus.Text = "{settings_disconnected}";
        }
    }

    /// <summary>
    /// If Facebook is already set this unlinks it at once. Otherwise it starts a login. The
    /// tryToConnectToGA flag is shared with ConnectToGA and is cleared at the end of this method,
    /// before the login callback runs.
    /// </summary>
    public void ConnectToFB()
    {
        if (tryToConnectToGA) return;
        this.tryToConnectToGA = true;
        if (GameManager.Instance.SocialPlatformsManager.IsFBSet())
        {
            GameManager.Instance.SocialPlatformsManager.IGFacebookLogoff();
            this.UpdateFacebookButton(false);
        }
        else
        {
            // The force-login key stays 1 while the login runs and is set back to 0 in the
            // callback, whether or not the login succeeded.
            PlayerPrefs.SetInt(SocialPlatformsManager.FB_FORCE_LOGIN_KEY, 1);
            PlayerPrefs.Save();
            this.OnSettingPopupCloseButton();
            MapManager.FadeBlackBackground(0f, 0.6f, 0.2f, -1f, -1f, 1, true, "{settings_connecting_please_wait}");

            GameManager.Instance.SocialPlatformsManager.IGFacebookLogin(delegate(bool success)
                {
                    PlayerPrefs.SetInt(SocialPlatformsManager.FB_FORCE_LOGIN_KEY, 0);
                    PlayerPrefs.Save();
                    if (success)
                    {
                        // On success the label follows IsFBLogged rather than IsFBSet. On failure
                        // it is refreshed when OnSettingsButton runs.
                        UpdateFacebookButton(GameManager.Instance.SocialPlatformsManager.IsFBLogged());
                    }
                        
                    // The wait screen fades out with an empty message, then the settings reopen
                    // and both account labels are refreshed from IsFBSet and IsGASet.
                    MapManager.FadeBlackBackground(0f, 0.6f, 0.2f, -1.7f, -1f, 1, true, string.Empty);
					this.OnSettingsButton(null);
                    
                    return;
                });
        }
        this.tryToConnectToGA = false;
    }

    /// <summary>
    /// Works like ConnectToFB, without the force-login key.
    /// </summary>
    public void ConnectToGA()
    {
        if (tryToConnectToGA) return;
        this.tryToConnectToGA = true;
        if (GameManager.Instance.SocialPlatformsManager.IsGASet())
        {
            GameManager.Instance.SocialPlatformsManager.IGGameAccountLogoff();
            this.UpdateGameAccountButton(false);
        }
        else
        {
            this.OnSettingPopupCloseButton();
            MapManager.FadeBlackBackground(0f, 0.6f, 0.2f, -1f, -1f, 1, true, "{settings_connecting_please_wait}");

            GameManager.Instance.SocialPlatformsManager.IGGameAccountLogin(delegate(bool success)
                {
                    if (success)
                    {
                        UpdateGameAccountButton(GameManager.Instance.SocialPlatformsManager.IsGALogged());
                    }
                    
                    MapManager.FadeBlackBackground(0f, 0.6f, 0.2f, -1.7f, -1f, 1, true, string.Empty);
				    this.OnSettingsButton(null);
					
					return;
                });
        }
        this.tryToConnectToGA = false;
    }

    public void OnLogoutButton()
    {
        // Logout does nothing while the player is in the tutorial.
        if (GameManager.GetPlayerData().IsInTutorial())
        {
            return;
        }

        SystemAlertPopup.Show("{Logout}", "{settings_logout_message}", new [] { "{yes}", "{no}"}, delegate(int buttonIndex) 
        {
            // Index 0 is the first button, "{yes}".
            if (buttonIndex == 0) 
		    {
                GameManager.Quit();
            }

			return;
        });
    }

    /// <summary>
    /// Quits straight away, with no confirmation dialog.
    /// </summary>
    public static void OnConfirmLogout(IUIObject obj)
    {
        GameManager.Quit();
    }

    private List<GameObject> buttonsList = new List<GameObject>();
    /// <summary>
    /// The default layout (scale 1.35, rows 170 apart) applies to any count other than 4 or 5. With
    /// five rows, row i sits at y = 190 − 100·i, giving 190, 90, −10, −110 and −210 at scale 0.82.
    /// With four rows the positions are 171.5, 49.5, −72.5 and −194.5 at scale 1.
    /// </summary>
    private void UpdateButtonsPositionsAndScale()
    {
        Vector3 initialButtonPosition = new Vector3(-453f, 155f, -0.1f);
        Vector3 buttonOffset = new Vector3(0f, -170f, 0f);
        Vector3 buttonScale = new Vector3(1.35f, 1.35f, 1.35f);

        switch (buttonsList.Count)
        {
		    case 4:
		        initialButtonPosition = new Vector3(-476.9f, 171.5f, -0.1f);
                buttonOffset = new Vector3(0f, -122f, 0f);
		        buttonScale = new Vector3(1f, 1f, 1f);
                break;
            case 5:
		        initialButtonPosition = new Vector3(-493f, 190f, -0.1f);
		        buttonOffset = new Vector3(0f, -100f, 0f);
		        buttonScale = new Vector3(0.82f, 0.82f, 0.82f);
                break;
        }

        for (int i = 0; i < buttonsList.Count; i++)
        {
            buttonsList[i].transform.localPosition = initialButtonPosition + buttonOffset * i;
            buttonsList[i].transform.localScale = buttonScale;
        }
    }

    public void OnHelpButton()
    {
        // The settings popup closes without fading, then the help popup opens on its Basics page.
        Settings.GetComponent<GenericPopupBehaviour>().CloseWithoutFading();
        GenericPopupBehaviour.GetPopup("Help Panel").GetComponent<HelpPopupBehaviour>().Display(HelpPopupBehaviour.Page.Basics);
    }

    private void OnDestroy()
    {
        // Clearing the cache means a later instance looks up the current map manager instead of
        // reusing this one.
        this.privateMapMgr = null;
    }
}
