/*
 * Drives the attack popup: a scrollable quest map of mission flags, a details panel for the
 * selected mission, and either a PvP page or a guild-war page chosen from the player's progress.
 * Start builds the background and one flag per levelPositions entry under the list's "Levels"
 * child, then SetMissionInfo reveals flags up to the next unplayed level. Display picks an
 * AttackPanelState, switches pages through UpdateState, hides the chat cameras and scrolls to the
 * latest mission; Close undoes this. selectedLevel is shared by flag selection, the quest attack
 * button and the close logic, with 0 meaning nothing is selected. Update runs a random zombie
 * animation timer and a special-event countdown.
 */
using System.Collections;
using UnityEngine;
using SOLNOZO.Model;
using System.Collections.Generic;

public class AttackPanelPopupBehaviour : GenericPopupBehaviour
{
	/// <summary>
	/// Shown whenever the state is not War; its attack button stays disabled until SetMissionInfo
	/// reaches the third level.
	/// </summary>
	[SerializeField]
	private AttackPanelPvpPageBehaviour m_pvpPage = null;
	[SerializeField]
	private AttackPanelWarPageBehaviour m_warPage = null;
	
    public GameObject LevelPrefab;
    public GameObject LastUnlockedLevelPrefab;
    public GameObject BackgroundTilePrefab;
    public UIPanel Zombie;
    public UIButton CloseCloudButton;
    public UIButton QButton;
    public SpriteText StarsCounterLabel; 
    public GameObject StarsCounterHandler;
    public GameObject PvpLockedHolder;
    public GameObject BackgroundHolder;
    public SpriteText QuestGoldText;
    public SpriteText QuestBeerText;
    public SpriteText QuestMapNameText;
    public SpriteText QuestNumberLabel;
    public UIPanel QuestDetailsPanel;
    public Transform Cloud;
    
    /// <summary>
    /// "Levels" child of the first list item; child index i holds the flag for level i+1, in the
    /// order of levelPositions.
    /// </summary>
    Transform LevelHolder;
    public UIScrollList selectableList;
    UIListItemContainer map;
	
    [System.Serializable]
    public class LevelPosition
    {
        /// <summary>
        /// Local x at [0] and y at [1] of one level's flag on the map.
        /// </summary>
        public float[] xy;
    }
    
    /// <summary>
    /// One entry per level, in level order; ScrollListToLastMission reads entries 0 and 59, so it
    /// needs at least 60 entries.
    /// </summary>
    public LevelPosition[] levelPositions;
	
    /// <summary>
    /// Indices into blackStripes; AlignBlackStripes uses only Right and Left.
    /// </summary>
    enum BlackStripe
    {
        Bottom = 0,
        Top = 1,
        Right = 2,
        Left = 3,
    };
    public GameObject[] blackStripes;
	
    /// <summary>
    /// 1-based level shown in the details panel, 0 when none; SetSelectedLevel's helpers read the
    /// old value before it is overwritten.
    /// </summary>
    int selectedLevel = 0;
    /// <summary>
    /// 0 means Update re-arms the timer next frame; otherwise seconds left before the zombie
    /// appears.
    /// </summary>
    float zombieTimer = 0;
	
    public enum AttackPanelState
    {
    	NoPvp,			// < 3 missions
    	NoGuildHouse,	// need to build guild house
        NoWar,			// no war this week
        NoLeague,		// have not gotten a league
    	War,
    }
    
    public AttackPanelState state = AttackPanelState.NoPvp;
    /// <summary>
    /// Set from GameManager at the end of Display and replaced by a successful war data request;
    /// passed to the PvP search coroutine and the guild attack panel.
    /// </summary>
    GuildWar war;
	/// <summary>
	/// Recorded in Display from the chat output camera; Close reactivates both chat cameras only
	/// when it is true.
	/// </summary>
	bool chatWasEnabled = false;
	
	void Start()
	{
		// The map container is hidden until Display activates it.
		this.map = selectableList.GetItem(0) as UIListItemContainer;
		map.gameObject.SetActive(false);
		this.LevelHolder = map.transform.FindChild("Levels");
		
        // Re-enabled by SetMissionInfo once level 3 is unlocked.
        m_pvpPage.EnableAttackButton(false);
        
        // Needs LevelHolder, found just above.
        ParseLevelPositions();
        
        QButton.AddValueChangedDelegate(QAttackButtonCallback);
        CloseCloudButton.AddValueChangedDelegate(CloseCloudButtonCallback);
        
        PrepareBackground();
		// On mobile devices other than the iPad the close button and its collider are scaled up by
		// 1.5.
		if (Device.IsMobile() && !Device.IsIPad())
		{
			Transform button = QuestDetailsPanel.transform.FindChild("CloseButtonContainer");
			button.localScale = new Vector3(1.5f, 1.5f, 1f);
			button.FindChild("Close Button").GetComponent<UIButton>().colliderScale = new Vector2(1.5f, 1.5f);
		}
	
		this.desactivateOnClose = false;
		base.Start();
	}
	
    private void PrepareBackground()
    {
        // Thirteen tiles at x = i*175-1000, from -1000 to 1100; odd tiles are turned 180° about Y
        // so neighbours mirror, and all are stretched 1.5 vertically.
        for (int i = 0; i < 13; i++)
        {
            GameObject bg = Instantiate(BackgroundTilePrefab) as GameObject;
            bg.transform.parent = BackgroundHolder.transform;
            if (i % 2 > 0)
            {
                bg.transform.eulerAngles = new Vector3(0, -180f, 0);
            }
            bg.transform.localPosition = new Vector3(i * 175 - 1000, 0, 0);
            bg.transform.localScale = new Vector3(1, 1.5f, 1);
        }
    }

	void ParseLevelPositions()
	{	
        // 1-based level number, matching the position of the entry in levelPositions plus one.
        int levelNumber = 1;
        
        foreach (LevelPosition level in levelPositions)
        {
        	GameObject levelOnMap = null;
      
            // The flag right after the last completed level uses LastUnlockedLevelPrefab, e.g.
            // GetLastLevel() 4 marks level 5; without mission data every flag uses LevelPrefab.
            if (GameManager.Instance.MissionsData != null && GameManager.Instance.MissionsData.GetLastLevel() + 1 == levelNumber)
             {
                 levelOnMap = Instantiate(LastUnlockedLevelPrefab) as GameObject;
            }
             else
             {      
                levelOnMap = Instantiate(LevelPrefab) as GameObject;
            }
            
            levelOnMap.name = "LevelOnMap" + levelNumber;
            
            // Renaming "Flag" to "LevelFlag" plus the number is what every later FindChild lookup
            // of a flag depends on.
            levelOnMap.transform.FindChild("Flag").name = "LevelFlag" + levelNumber;
            
            // Data carries the level number that LevelButtonClickedCallback casts back to int.
            levelOnMap.transform.FindChild("LevelFlag" + levelNumber).GetComponent<UIButton>().Data = levelNumber;
            levelOnMap.transform.FindChild("LevelFlag" + levelNumber).GetComponent<UIButton>().SetValueChangedDelegate(LevelButtonClickedCallback);
            // Every flag starts hidden with its skull shown and stars hidden; SetMissionInfo
            // reveals the unlocked ones.
            levelOnMap.transform.FindChild("LevelFlag" + levelNumber).GetComponent<UIButton>().Hide(true);
            levelOnMap.transform.FindChild("Skull").gameObject.SetActive(true);
        	
            // Child 0 of a flag holds the star sprites.
            SetLevelStars(levelOnMap.transform.FindChild("LevelFlag" + levelNumber).GetChild(0), true, 0);
            
           	// Parented before localPosition is set, so the position is relative to LevelHolder.
           	levelOnMap.transform.parent = LevelHolder;
           	
			levelOnMap.transform.localPosition= new Vector3(level.xy[0], level.xy[1], -0.1f);
            levelOnMap.transform.localScale = new Vector3(1, 1, 1);
            
            levelNumber++;
        }
        
        SetMissionInfo();
	}
	
    public void SetMissionInfo()
    {
        Missions missions = GameManager.Instance.MissionsData;
        
        if (missions != null)
        {
            // Reveals levels 1 to GetLastLevel()+1, capped by the flag count: e.g. last level 4
            // reveals flags 0..4. Index 2 (level 3) is reached only when the last level is at
            // least 2, the same threshold Display uses for NoPvp.
            for (int i = 0; i < Mathf.Min(missions.GetLastLevel() + 1, LevelHolder.childCount); i++)
            {
				if (i == 2)
				{
					m_pvpPage.EnableAttackButton(true);
				}
				
                LevelHolder.GetChild(i).transform.FindChild("LevelFlag" + (i + 1)).GetComponent<UIButton>().Hide(false);
                LevelHolder.GetChild(i).transform.FindChild("LevelFlag" + (i + 1)).GetComponent<UIButton>().controlIsEnabled = true;
                
                // A level without info, such as the next unplayed one, shows 0 stars.
                int stars = 0;
                Missions.LevelInfo levelInfo = missions.GetLevelInfo(i + 1);
                if (levelInfo != null)
                {
                    stars = levelInfo.stars;
                }
                
                SetLevelStars(LevelHolder.GetChild(i).FindChild("LevelFlag" + (i + 1)).GetChild(0), false, stars);

               	// Hiding the skull marks the level as unlocked.
               	LevelHolder.GetChild(i).FindChild("Skull").gameObject.SetActive(false);
            }
        }
        else if (LevelHolder.transform.childCount > 0)
        {
   	        // Without mission data only the first flag's control is enabled; it is not unhidden
   	        // here.
   	        LevelHolder.transform.GetChild(0).transform.FindChild("LevelFlag1").GetComponent<UIButton>().controlIsEnabled = true;
        }
    }
    
    /// <summary>
    /// Order matters: both helpers read the previous selectedLevel, one to re-enable the old flag
    /// and the other to pick the panel transition, so selectedLevel must be updated after them.
    /// Level 0 clears the selection.
    /// </summary>
    void SetSelectedLevel(int level)
    {
        SetPlayerPositionOnQuestMap(level);

        AdjustQuestInfoPanelPosition(level);
        
        selectedLevel = level;
        Missions.LevelInfo levelInfo = (GameManager.Instance.MissionsData != null) ? GameManager.Instance.MissionsData.GetLevelInfo(selectedLevel) : null;
        
        int gold = 0;
        int beer = 0;
        
        // Fallback name key kept when no map asset exists for the level.
        QuestMapNameText.Text = "{quest}";
        // The map asset is looked up by the level number as text, e.g. "7", and parsed into a
        // defender whose lootable gold and beer are displayed.
        TextAsset map = WorldStats.GetInstance().GetMap(level.ToString());
        if (map != null)
        {
            Player defender = Player.FromStringV01(map.text, false);
            defender.PrepareDefenderForMission(levelInfo, null);
            if (defender != null)
            {
                gold = defender.GetLootableGold();
                beer = defender.GetLootableBeer();
                QuestMapNameText.Text = "{" + defender.pseudo + "}";
            }
        }
        
        if (levelInfo != null)
        {
            QuestGoldText.Text =  WorldStats.GetCurrencyCharacter(ShopStats.Currency.Gold) + " " + gold;
            QuestBeerText.Text =  WorldStats.GetCurrencyCharacter(ShopStats.Currency.Beer) + " " + beer;
        }
        else
        {
            QuestGoldText.Text =  WorldStats.GetCurrencyCharacter(ShopStats.Currency.Gold) + " " + gold;
            QuestBeerText.Text =  WorldStats.GetCurrencyCharacter(ShopStats.Currency.Beer) + " " + beer;
        }
        
        QuestNumberLabel.Text = level.ToString();
    }
    
    void AdjustQuestInfoPanelPosition(int level)
    {
        // Does nothing for level 0; callers dismiss the panel themselves. With no previous
        // selection the panel is brought in, otherwise it replays with BringInBack when switching
        // levels.
        if (level - 1 >= 0)
        {
        	if (selectedLevel == 0)
   	        {
   	        	QuestDetailsPanel.BringIn();
			}
 	        else
   	        {
				QuestDetailsPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInBack);
			}
        }
    }
    
    /// <summary>
    /// Disables the selected flag's button so it can't be clicked again;
    /// ResetPlayerPositionOnQuestMap re-enables the previous one first.
    /// </summary>
    void SetPlayerPositionOnQuestMap(int level)
    {
        ResetPlayerPositionOnQuestMap();
        
        level -= 1;
        if (level >= 0 && level < LevelHolder.childCount)
        {
            UIButton btn = LevelHolder.GetChild(level).transform.FindChild("LevelFlag" + (level + 1)).GetComponent<UIButton>();
            btn.controlIsEnabled = false;
        }
    }
    
    void ResetPlayerPositionOnQuestMap()
    {
        // selectedLevel still holds the previous selection here.
        int level = selectedLevel - 1;
        if (level >= 0 && level < LevelHolder.childCount)
        {
            UIButton btn = LevelHolder.GetChild(level).transform.FindChild("LevelFlag" + (level + 1)).GetComponent<UIButton>();
            btn.controlIsEnabled = true;
        }
    }
    
    /// <summary>
    /// hideEmptyStars hides the container sprite; child star i is shown when i &lt; numberOfStars,
    /// e.g. 2 shows children 0 and 1 and hides 2, and values above 3 show all three.
    /// </summary>
    void SetLevelStars(Transform level, bool hideEmptyStars, int numberOfStars)
    {
        level.GetComponent<PackedSprite>().Hide(hideEmptyStars);
        for (int starIndex = 0; starIndex < 3; starIndex++)
        {
            if (starIndex >= numberOfStars)
            {
                level.GetChild(starIndex).GetComponent<PackedSprite>().Hide(true);
            }
            else
            {
                level.GetChild(starIndex).GetComponent<PackedSprite>().Hide(false);
            }
        }
    }
    
   	public void PvPAttackButtonCallback()
    {
        // A protected player is asked to confirm first; confirming starts the same search
        // coroutine in RemoveProtectionConfirmationCallback.
        if (GameManager.GetPlayerData().IsProtected())
        {
            MessagePopupBehaviour.DisplayMessage("{message_activeprotection_title}", "{message_activeprotection_text}", "{yes}", RemoveProtectionConfirmationCallback, LayerMask.NameToLayer("GUI"));
            MapManager.FadeBlackBackground(-1, 0.6f, 0.2f, -2.8f, 0f , 1, true);
        }
        else
        {
            this.StartSecureCoroutine(GameManager.Instance.LoadAttackModeSceneWithRandomBattleDataWithDelay(war));
            MapManager.FadeBlackBackground(-1, 0.6f, 0.2f, -3.5f, -1f , 1, true, "{fade_searching}");
        }
    }
    
    void RemoveProtectionConfirmationCallback(object obj)
    {
        MessagePopupBehaviour.Dismiss();
        this.StartSecureCoroutine(GameManager.Instance.LoadAttackModeSceneWithRandomBattleDataWithDelay(war));
        MapManager.FadeBlackBackground(-1, -1, -1, -1, 0.6f, -1 , true, "{fade_searching}");
    }
    
    void QAttackButtonCallback(object obj)
    {
        // No mission selected, so the quest attack button does nothing.
        if(selectedLevel == 0)
            return;

        MapManager.FadeBlackBackground(-1, 1f, 0.2f, -3.5f, -1f , 1, true, "{loading} ");
        this.StartSecureCoroutine(GameManager.Instance.LoadAttackModeSceneForMissionWithDelay(selectedLevel));
    }
    
    void LevelButtonClickedCallback(object obj)
    {
        UIButton button = (UIButton)obj;
        
        SetSelectedLevel((int)button.Data);
    }
    
    void CloseCloudButtonCallback(object obj)
    {
        // Going through SetSelectedLevel(0) re-enables the previously selected flag.
        SetSelectedLevel(0);
        QuestDetailsPanel.Dismiss();
    }
    
    public void ScrollListToLastMission()
    {
        Missions missions = GameManager.Instance.MissionsData;
        if (missions != null)
        {
            // Scrolls to the top first; if the last mission index is below 5 the list stays there.
            selectableList.ScrollListTo(0);
            // Index is GetLastLevel()-1 clamped to 0..59; the scroll fraction is that entry's y
            // offset from the first entry over the span to entry 59, e.g. y values 0, -1500 and
            // -3000 give 0.5.
            int lastMissionIndex = Mathf.Clamp(missions.GetLastLevel() - 1, 0, 59);
            
            if (lastMissionIndex < 5)
                return;
            
            float yAll1 = levelPositions[0].xy[1];
            float yAll2 = levelPositions[59].xy[1];
            float yAllDelta = (yAll2 - yAll1);
            
            float scroll = (levelPositions[lastMissionIndex].xy[1] - yAll1) / yAllDelta;
            scroll = Mathf.Clamp(scroll, 0, 1);
            
            
            selectableList.ScrollListTo(scroll);
        }
    }
	
	public void OnLeagueInfoButton()
	{
        // Each navigation closes this popup before opening the next one.
        Close();
        LeaguesListPopupBehaviour scriptToFill = GenericPopupBehaviour.GetPopup("Leagues List Panel").GetComponent<LeaguesListPopupBehaviour>();
        scriptToFill.Display(true);
	}
 
    public void OnGuildFightButton()
    {
        Close();
        GenericPopupBehaviour.GetPopup("Guild Attack Panel").GetComponent<GuildAttackPanelBehaviour>().Display(war);
    }
 
    public override void Close()
    {
        if (chatWasEnabled == true)
        {
            if (Device.GetCamera(Device.Cameras.ChatInput))
                Device.GetCamera(Device.Cameras.ChatInput).gameObject.SetActive(true);
            if (Device.GetCamera(Device.Cameras.ChatOutput))
                Device.GetCamera(Device.Cameras.ChatOutput).gameObject.SetActive(true);
        }
        
        map.gameObject.SetActive(false);
        
        // The details panel is dismissed only when a level is selected; SetSelectedLevel(0)
        // afterwards re-enables the flag without bringing the panel back.
        if (selectedLevel > 0)
            QuestDetailsPanel.Dismiss();
        
        CloseWithoutFading();
        
        SetSelectedLevel(0);

        if (ImportantGameObjectHolder.editUIManager)
        {
            ImportantGameObjectHolder.editUIManager.DisplayHUD(false);
        }
        
        if(updateSpecialEvent)
        {
        	specialEventButton.SetActive(false);
        }
    }
    
    public void CloseWithBackButton()
    {
        // Back first leaves the quest details, then closes a visible message popup, and only then
        // closes the attack panel.
        if (selectedLevel > 0)
        {
            SetSelectedLevel(0);
            QuestDetailsPanel.Dismiss();
        }
        else
        {
           MessagePopupBehaviour messagePopup = GameObject.Find("Message Panel").GetComponent<MessagePopupBehaviour>();

           if (messagePopup.isVisible)
           {
               messagePopup.Close();
           }
           else
           {
               Close();
           }
        }
    }

    public void Display()
    {
        // Nothing happens while the notification manager reports a screen not empty.
        if (!GameManager.Instance.notificationManager.IsScreenEmpty())
            return;

        // States are checked in priority order: last level below 2 gives NoPvp, guild house level
        // 1 gives NoGuildHouse, being at war now gives War, a league id of 0 or more with
        // serverLeagueType above 0 gives NoWar, anything else NoLeague.
        if (GameManager.Instance.MissionsData == null || GameManager.Instance.MissionsData.GetLastLevel() < 2)
        {
            state = AttackPanelState.NoPvp;
        }
        else if (GameManager.GetPlayerData().guildHouse.GetLevel() == 1)
        {
            state = AttackPanelState.NoGuildHouse;
        }
		else if (GameManager.Instance.PlayerData.IsAtWar(GameManager.GetTimeNowInMiliseconds()))
        {
            state = AttackPanelState.War;
        }
        else if (GameManager.GetPlayerData().leagueID >= 0 && GameManager.GetPlayerData().serverLeagueType > 0)
        {
            state = AttackPanelState.NoWar;
        }
        else
        {
            state = AttackPanelState.NoLeague;
        }
        
        UpdateState();
        
        // Re-arms the zombie timer on the next Update.
        zombieTimer = 0;
        
        map.gameObject.SetActive(true);
        m_pvpPage.SetLeagueInfo();
        
        // Reset before FillStarsCounter adds its digit offset, so repeated Displays don't shift
        // the counter further.
        StarsCounterHandler.transform.localPosition = new Vector3(0, 0, -0.1f);
        FillStarsCounter(GameManager.Instance.MissionsData);
        
        // The input camera is always hidden; only the output camera's prior state is recorded for
        // Close.
        if (Device.GetCamera(Device.Cameras.ChatInput))
            Device.GetCamera(Device.Cameras.ChatInput).gameObject.SetActive(false);
        if (Device.GetCamera(Device.Cameras.ChatOutput))
        {
            chatWasEnabled = Device.GetCamera(Device.Cameras.ChatOutput).gameObject.activeSelf;
            Device.GetCamera(Device.Cameras.ChatOutput).gameObject.SetActive(false);
        }
        
        DisplayWithoutAppearing();
        
        if (ImportantGameObjectHolder.editUIManager != null)
        {
            ImportantGameObjectHolder.editUIManager.HideHUD(false);
        }

        ScrollListToLastMission();
        
        if(updateSpecialEvent)
        {
        	specialEventButton.SetActive(true);
        	specialEventButton.GetComponent<UIPanel>().BringIn();
        }
 		
        // In the War state the request sent by UpdateState may later replace this value when it
        // succeeds.
        war = GameManager.Instance.GetWarData();
    }
    
    public void OnCompassesHelp()
    {
        DetailsPopupBehaviour.DisplayDetails("{guild_compasses_help}", true);
    }
    
    public void UpdateState()
    {   
    	bool isWar = (state == AttackPanelState.War);
    	m_warPage.gameObject.SetActive(isWar);
    	m_pvpPage.gameObject.SetActive(!isWar);
    	
    	if (isWar)
    	{
    		m_warPage.Display(GameManager.GetPlayerData());
    		// The request is asynchronous; its result arrives in
    		// OnGuildDataRequestCompleteHandler.
    		GetWarData();
    	}
    	else
    	{
    		m_pvpPage.UpdateState(state);
    	}
    }
    
    private void FillStarsCounter(Missions missions)
    {
    	int nrOfStars = 0;
    	// get the stars
        for (int level = 0; missions != null && level < missions.GetLastLevel(); level++)
        {
            nrOfStars += missions.GetLevelInfo(level + 1).stars;
        }
        
        StarsCounterLabel.Text = "{attack_panel_stars_label}: " + nrOfStars + "/" + 180;
        float offset = 0;
        // Shifts the counter 15 units per extra digit: 7 gives 0, 42 gives 15, 123 gives 30.
        while (nrOfStars/10 >= 1)
        {
            offset += 15;
            nrOfStars /= 10;
        }
        StarsCounterHandler.transform.localPosition = StarsCounterHandler.transform.localPosition + new Vector3(offset, 0 ,0);
    }
    
    public void Update()
    {
        if (!isVisible)
            return;
        
        // The zombie timer runs only while this panel is the notification manager's panelOnScreen.
        if (GameManager.Instance.notificationManager.panelOnScreen == this.gameObject)
        {
            
             if (zombieTimer == 0)
            {
                // Arms a delay of 8 to 15 seconds.
                zombieTimer = Random.value * 7 + 8;
            }
            else
            {
                zombieTimer -= Time.deltaTime;
                if (zombieTimer < 0)
                {
                    // Back to 0 so the next frame arms a new delay while ShowZombie runs.
                    zombieTimer = 0;
                	this.StartSecureCoroutine(ShowZombie());
                }
            }
            
        }
        
        if(updateSpecialEvent)
        {
        	// Whole seconds left until endEventInMillis; once past, the button is disabled and the
        	// return skips base.Update for that frame.
        	int timeInSeconds = (int)((endEventInMillis - GameManager.GetTimeNowInMiliseconds()) / 1000);
        	
        	if(timeInSeconds < 0)
        	{
        		EnableSpecialEventButton(false);
        		return;
        	}
        	
        	speicalEventTime.SetText("{attack_panel_event_time}", "$time", WorldStats.ConvertSecondsToStringDHM(timeInSeconds), false);
        }

        base.Update();
    }
    
    public void GetWarData()
    {
        GameManager.Instance.GetNetworkManager().GetGuildWarData(GameManager.GetPlayerData().wid, GameManager.GetPlayerData().gid, OnGuildDataRequestCompleteHandler);   
    }
    
    public void OnGuildDataRequestCompleteHandler(GuildDataRequest req)
    {
		// Only a successful request changes anything; on failure war and the war page keep their
		// old data.
		if (req.Result == Request.ResultType.Success)
		{
			GameManager.Instance.UpdateWarData(req.GuildWarData);
            war = req.GuildWarData;
            m_warPage.FillWarData(war);
            GameManager.GetPlayerData().UpdateGuildWarAchievements(req.playerScore.Get());
		}
    }
    
    IEnumerator ShowZombie()
    {
        Zombie.BringIn();
        // The zombie stays on screen for 3 seconds.
        yield return new WaitForSeconds(3f);
        Zombie.Dismiss();
    }
    
    public void ShowGuildHouseToRepair()
    {
        Close();
        ImportantGameObjectHolder.editMapManager.PointAtGuildHouse();
    }
    
    public void ShowWarStatus()
    {
        Close();
        GenericPopupBehaviour.GetPopup("Guild Panel").GetComponent<GuildPanelPopupBehaviour>().Display(GuildPanelPopupBehaviour.Page.War);
    }
    
    public void ShowWarPointsDetails()
    {
        DetailsPopupBehaviour.DisplayDetails("{GUILD_WAR_POINTS_DETAILS}", true, 30, 1, 0.9f, "{HELP}");
    }
    
    /// <summary>
    /// While true, Display shows the event button and Update refreshes its countdown against
    /// endEventInMillis.
    /// </summary>
    public bool updateSpecialEvent = false;
    public long endEventInMillis;
    public GameObject specialEventButton;
    public SpriteText speicalEventTime;
    public void EnableSpecialEventButton(bool enableButton)
    {
    	// Enabling only sets the flag; the button becomes active on the next Display.
    	if(enableButton)
    	{
   			updateSpecialEvent = true;
    	}
    	else
    	{
   			updateSpecialEvent = false;
   			specialEventButton.SetActive(false);
    	}
    }
    
    public void ShowSpecialEventPopup()
    {
    	Close();
    	TabbedPopupBehaviour activitiesPopup = GenericPopupBehaviour.GetPopup("ActivitiesPanel").GetComponent<TabbedPopupBehaviour>();
    	activitiesPopup.Display(TabbedPopupBehaviour.PageType.SpecialEvent);
    }

    public void AlignBlackStripes(Camera camera)
    {
        // Aspects above 1.7 show the side stripes scaled by the excess over 1.6, e.g. aspect 2.0
        // gives 0.4*2.1 = 0.84; from 1.6 to 1.7 they stay hidden. Top and Bottom are never
        // touched.
        float maxAspect = 1.6f;

        if (camera.aspect > maxAspect + 0.1f)
        {
            float deltaAspect = camera.aspect - maxAspect;
            blackStripes[(int)BlackStripe.Right].SetActive(true);
            blackStripes[(int)BlackStripe.Left].SetActive(true);
            blackStripes[(int)BlackStripe.Right].transform.localScale = new Vector3(deltaAspect * 2.1f, 2.2f, 1);
            blackStripes[(int)BlackStripe.Left].transform.localScale = new Vector3(deltaAspect * 2.1f, 2.2f, 1);
        }
        else
        {
            blackStripes[(int)BlackStripe.Right].SetActive(false);
            blackStripes[(int)BlackStripe.Left].SetActive(false);
        }
    }
}
