/*
 * Drives the lobby page of the guild panel, and needs guild and guildPanel set before use.
 * FillLobbyInformation is the main refresh: it sorts and rebuilds the member rows, then fills the
 * name, emblem, war status, league and counters. Each member row shows buttons chosen by that
 * member's role and the local player's role. Most row handlers send network requests, and
 * OnGuildDataRequestCompleteHandler answers them by asking guildPanel to fetch the guild again.
 * playerIdScrollTo and honorToShow are one-shot inputs that the next FillList uses and then
 * resets.
 */
using System;
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;

public class GuildLobbyLogic {
 /// <summary>
 /// -1 means no target. A matching member id makes FillList scroll to that row, show it as donated
 /// and start the honor animation, then reset this to -1.
 /// </summary>
 public int playerIdScrollTo = -1;
    
    public UIScrollList selectableList;
    public UIButton SettingsButton;
    public UIButton MailboxButton;
    
    public UIButton SortHonorButton;
    public UIButton SortCrownsButton;
    public UIButton EditButton;
    public UIButton HoFButton;
    public UIButton GuildLogButton;
    public GameObject PageLobby;
    public GameObject GuildStats;
    
    public SpriteText GuildWarLabel;
    public SpriteText GuildWarTime;
    public SpriteText OfficerCount;
    public SpriteText GuildCrowns;
    public SpriteText GuildMembers;
    public SpriteText GuildRank;
    public SpriteText GuildCountryLabel;
    public SpriteText GuildLevel;
    public SpriteText GuildXpToNextLevel;
    public UIProgressBar GuildExperienceBar;
    public SpriteText LeagueName;
    public SpriteText LeagueSubName;
    public PackedSprite leagueIcon;
    
    public GameObject ListItemPrefab;
    /// <summary>
    /// Name colour for members whose guildRole is 1; everyone else gets white.
    /// </summary>
    private Color masterPlayerColor = new Color(255f / 255, 245f / 255, 104f / 255);
    public Guild guild;
    
    public PackedSprite hourglassIcon;
    public GameObject LobbyLoadingMessage;
    public GuildPanelPopupBehaviour guildPanel;
    /// <summary>
    /// Passed to the honor animation together with the scroll target and reset to 0 afterwards.
    /// </summary>
    public int honorToShow = 0;

    /// <summary>
    /// Stays null until OnIconHolderDownloadedInGuildLobby builds the emblem, so ShowEmblemIcon can
    /// tell whether to request the download or just set the frame.
    /// </summary>
    private PackedSprite guildEmblemIcon;

    public void SetGuild(Guild guild)
    {
        this.guild = guild;
    }
    
    /// <summary>
    /// The honor sort button starts disabled because honor is the default sort, matching the
    /// SortMemberList(true) call in FillLobbyInformation.
    /// </summary>
    public void InitButtonsDelegates()
    {
        SortHonorButton.AddValueChangedDelegate(OnSortHonorButton);
		SortCrownsButton.AddValueChangedDelegate(OnSortCrownsButton);
        SortHonorButton.controlIsEnabled = false;
        SortCrownsButton.controlIsEnabled = true;
        SettingsButton.AddValueChangedDelegate(OnSettings);
        EditButton.AddValueChangedDelegate(OnEdit);
        HoFButton.SetValueChangedDelegate(OnHoFButton);
        GuildLogButton.SetValueChangedDelegate(OnGuildLogButton);
    }
    
    public void Show()
    {
        ShowEmblemIcon();
    }

    /// <summary>
    /// Chooses between three states: at war, a war id still set but the war over (waiting for the
    /// result), or neither. Timestamps are DateTime ticks, so Ticks / 10000 gives milliseconds, and
    /// subtracting now and dividing by 1000 gives seconds left; an end 90,000 ms away shows 90
    /// seconds.
    /// </summary>
    public void UpdateWarInfoInLobby()
    {
        if(guild.IsAtWar(GameManager.GetTimeNowInMiliseconds()))
        {
            this.GuildWarLabel.Text = "{Guild_Panel_Lobby_Page_War_Info_At_War_With} " + guild.currentWarEnemyName;
            
            this.GuildWarTime.SetText("{Guild_Panel_Lobby_Page_War_Info_Time_Left}", "$t", WorldStats.ConvertSecondsToString((int)((guild.WarEndTimeStamp.Ticks / 10000 - GameManager.GetTimeNowInMiliseconds()) / 1000)).ToString());
            hourglassIcon.gameObject.SetActive(true);
        }
        else if(guild.currentWarId > 0)
        {
            this.GuildWarLabel.Text = "{guild_lobby_page_war_status}";
            this.GuildWarTime.Text  = "{Guild_Panel_Lobby_Page_War_Info_Wait_For_Result}";
            hourglassIcon.gameObject.SetActive(false);   
        }
        else
        {
            // Both timers can run at once. The label names the larger one and the shown time is
            // the larger value: protection 300 and cooldown 1200 shows the cooldown label with
            // 1200 seconds.
            int protectionTimeLeft = (int)((guild.ProtectionTimeStamp.Ticks / 10000 - GameManager.GetTimeNowInMiliseconds()) / 1000);
            int cooldownTimeLeft = (int)((guild.CooldownTimeStamp.Ticks / 10000 - GameManager.GetTimeNowInMiliseconds()) / 1000);
            if(protectionTimeLeft > 0 || cooldownTimeLeft > 0)
            {
                this.GuildWarLabel.Text = cooldownTimeLeft > protectionTimeLeft ? "{Guild_Panel_Lobby_Page_War_Info_Cooldown_Time}" : "{Guild_Panel_Lobby_Page_War_Info_Peace_Time}";
                this.GuildWarTime.SetText("{Guild_Panel_Lobby_Page_War_Info_Time_Left}", "$t", WorldStats.ConvertSecondsToString(protectionTimeLeft > cooldownTimeLeft ? protectionTimeLeft : cooldownTimeLeft).ToString());
                hourglassIcon.gameObject.SetActive(true);   
            }
            else
            {
                this.GuildWarLabel.Text = "{guild_lobby_page_war_status}";
                this.GuildWarTime.Text  = "{Guild_Panel_Lobby_Page_War_Info_Ready_To_War}";
                hourglassIcon.gameObject.SetActive(false);          
            }
            
        }
        
        // Places the hourglass by the text length, ten units per character, so it follows the time
        // string.
        if(hourglassIcon.gameObject.activeSelf)
        {
            hourglassIcon.transform.localPosition = new Vector3(GuildWarTime.GetLength()*10, hourglassIcon.transform.localPosition.y, hourglassIcon.transform.localPosition.z);                    
        }
        
        // The "/max" part appears only when the viewing player's guildRole is 1.
        OfficerCount.SetText(guild.officerCount.ToString() + (GameManager.GetPlayerData().guildRole != 1 ? string.Empty : "/" + guild.maxOfficersCount));        
        GuildCountryLabel.Text = "{country_" + guild.Country.ToString() + "}";
        GuildLevel.SetText(guild.level.ToString());
        
        // Progress is measured within the current level. With thresholds 1000 and 1500 and
        // experience 1200, the difference is 500 and the progress 200, so the bar shows 0.4 and
        // 300 XP remain.
        long expLevelDiff = WorldStats.GetGuildXpNeededForLevel(guild.level + 1) - WorldStats.GetGuildXpNeededForLevel(guild.level);
        long expLevelProgress = guild.experience - WorldStats.GetGuildXpNeededForLevel(guild.level);
        GuildExperienceBar.Value = (float)(expLevelProgress / (double)expLevelDiff);
        GuildXpToNextLevel.SetText((expLevelDiff - expLevelProgress).ToString());
    }
    
    public void FillLobbyInformation()
    {
        // Always sorts by honor, but does not reset the enabled state of the sort buttons.
        SortMemberList(true);
        
		PageLobby.transform.FindChild("GuildNameBackground").transform.FindChild("GuildNameLabel").GetComponent<SpriteText>().Text = guild.Name;       

        ShowEmblemIcon();        
        UpdateWarInfoInLobby();

        // A BucketID of 0 means no league: the icon is hidden and a grey "none" is shown.
        // GuildRank is written only in the league branch, so with no league it keeps its earlier
        // text. bucketType is 1-based, hence the frame bucketType - 1.
        leagueIcon.gameObject.SetActive(guild.BucketID > 0);
        if(guild.BucketID == 0)
        {
            LeagueName.Text = "[#888888]{none}";
            LeagueSubName.Text = string.Empty;
        }
        else
        {
            GuildLeagueStats leagueStats = WorldStats.GetInstance().GetGuildLeagueStatsByType( guild.bucketType );
            LeagueName.Text = leagueStats.GetName();
            LeagueSubName.Text = leagueStats.GetSubName( guild.bucketSubname );
            leagueIcon.SetFrame(0, guild.bucketType - 1);
            GuildRank.Text = guild.Rank.ToString();
        }
        GuildMembers.Text = guild.MembersCount.ToString() + "/" + guild.MaxMemberCount;
        GuildCrowns.Text = guild.Crowns.ToString();
    }
    
    private void ShowEmblemIcon()
    {
        // Until the emblem exists, the placeholder sprite is registered for the download callback
        // below; after that only the frame is updated.
        if(guildEmblemIcon == null)
        {
            GameManager.Instance.resourceManager.RegisterSpriteToUpdate(
                ((GameObject)PageLobby.transform.FindChild("GuildNameBackground").transform.FindChild("Sprite").gameObject),
                "IconHolder",
                OnIconHolderDownloadedInGuildLobby
            );
        }
        else
        {
            guildEmblemIcon.SetFrame(guild.EmblemId, 0);
        }
    }

    /// <summary>
    /// Both comparers compare y against x, so the order is descending: by honor level with crowns
    /// breaking ties, or by crowns with honor level breaking ties.
    /// </summary>
    private static Comparison<Guild.Member> memberSortByHonor = 
        delegate(Guild.Member x, Guild.Member y) 
        {
            int res = y.honorLevel.CompareTo(x.honorLevel);
            return res == 0 ? y.crowns.CompareTo(x.crowns) : res;
        };

    private static Comparison<Guild.Member> memberSortByGold = 
        delegate(Guild.Member x, Guild.Member y) 
        {
            int res = y.crowns.CompareTo(x.crowns);
            return res == 0 ? y.honorLevel.CompareTo(x.honorLevel) : res;
        };
    
    public void SortMemberList(bool byHonor)
    {
        // When the panel is inactive nothing is filled and the loading message stays as it is.
        if(guildPanel.gameObject.activeSelf)
        {
            FillList (byHonor);
            LobbyLoadingMessage.SetActive (false);
            SettingsButton.gameObject.SetActive(GameManager.GetPlayerData ().guildRole == 1);
        }
    }
    
    public void FillList(bool byHonor)
    {        
        GameObject element = null;
        // Rows are reused: instances are added or removed until the count matches the member
        // count, and every row is rewritten below, so it does not matter which rows are removed.
        while (selectableList.Count < guild.Members.Count)
        {
            element = GameObject.Instantiate (ListItemPrefab) as GameObject;
            selectableList.AddItem (element);
            element.gameObject.SetActive(true);
        }
        
        while (selectableList.Count > guild.Members.Count)
        {
            selectableList.RemoveItem(0, true);
        }
        
        // These describe the viewing player, not the row's member: a role of at least 1 counts as
        // accepted and -1 as having left.
        bool isAcceptedToGuild = GameManager.GetPlayerData().guildRole >= 1;
        bool isLeftGuild = GameManager.GetPlayerData().guildRole == -1;
        
        if(byHonor)
        {
            // Sorting changes guild.Members in place, so the new order persists and each row's
            // rank number is just its sorted position plus one.
            guild.Members.Sort(memberSortByHonor);
        }
        else
        {
            guild.Members.Sort(memberSortByGold);
        }
        
        List<HonorStats> honorStats = WorldStats.GetInstance().GetHonorStats();

        int scrollTo = -1;
        
        for(int i = 0; i < guild.Members.Count; ++i)
        {
            element = ((IUIObject)selectableList.GetItem(i)).gameObject;
            element.transform.FindChild("RankIcon").GetComponent<PackedSprite>().SetFrame(0, guild.Members[i].honorLevel - 1);
            SpriteText honorName = element.transform.FindChild("HonorTitle").GetComponent<SpriteText>();//SpriteText
            // The index into honorStats is clamped to 0, so honor level 0 uses the first entry.
            honorName.Text = "{honor_" + honorStats[Mathf.Max(guild.Members[i].honorLevel - 1, 0)].GetName() + "}";
            SpriteText crowns = element.transform.FindChild("Crowns").GetComponent<SpriteText>();//SpriteText
            crowns.Text =  guild.Members[i].crowns.ToString();
            SpriteText rank = element.transform.FindChild("Rank").GetComponent<SpriteText>();//SpriteText
            rank.Text = (i + 1).ToString();
            SpriteText name = element.transform.FindChild("Name").GetComponent<SpriteText>();//SpriteText
            name.Text =  guild.Members[i].name;
            PackedSprite state = element.transform.FindChild("OnlineStatus").GetComponent<PackedSprite>();//PackedSprite
            // The local player's own row always uses the current time, so it shows the freshest
            // status.
            long timestampMember = guild.Members[i].id == GameManager.Instance.PlayerData.id ? GameManager.GetTimeNowInSeconds() : guild.Members[i].updateTimestamp.GetTotalSeconds();
            state.SetColor(this.GetOnlineStatus(timestampMember));
            // The colour is set only when it differs from the current one.
            if(name.Color != (guild.Members[i].guildRole != 1 ? Color.white : masterPlayerColor))
            {
                name.SetColor(guild.Members[i].guildRole != 1 ? Color.white : masterPlayerColor);
            }


            element.transform.FindChild("Details").GetComponent<UIButton>().SetValueChangedDelegate(OnDetailsButton);
            element.transform.FindChild("Details").GetComponent<UIButton>().Data = guild.Members[i].id;
            
            element.transform.FindChild("OfficerIcon").gameObject.SetActive(guild.Members[i].guildRole == 2 || guild.Members[i].guildRole == 1);
            
            
            bool Focus = false;
            if(playerIdScrollTo == guild.Members[i].id)
            {
                scrollTo = i;
                Focus = true;
            }
            
            
            // Every optional control is hidden first because rows are reused, and an earlier fill
            // may have shown it.
            UIButton requestButton = element.transform.FindChild("RequestButton").GetComponent<UIButton>();//UIButton
            requestButton.gameObject.SetActive(false);
            
            SpriteText stateLabel = element.transform.FindChild("StateLabel").GetComponent<SpriteText>();//SpriteText
            stateLabel.gameObject.SetActive(false);
            
            UIButton donateButton = element.transform.FindChild("DonateButton").GetComponent<UIButton>();//UIButton
            donateButton.gameObject.SetActive(false);
            
            UIButton acceptButton = element.transform.FindChild("AcceptButton").GetComponent<UIButton>();//UIButton
            acceptButton.gameObject.SetActive(false);
            
            UIButton denyButton = element.transform.FindChild("DenyButton").GetComponent<UIButton>();//UIButton
            denyButton.gameObject.SetActive(false);
            
            SpriteText thanks = element.transform.FindChild("ThanksLabel").GetComponent<SpriteText>();//SpriteText
            thanks.gameObject.SetActive(false);
            
            // Only the first matching branch applies: pending members, then the local player's own
            // row, then rows already donated to (or the focused row), then open troop requests.
            if(guild.Members[i].guildRole == -1)
            {
                // Accepted viewers get accept and deny buttons carrying the member id; other
                // viewers see the pending text instead.
                acceptButton.gameObject.SetActive(isAcceptedToGuild);
                denyButton.gameObject.SetActive(isAcceptedToGuild);
                thanks.gameObject.SetActive(!isAcceptedToGuild);
                if(isAcceptedToGuild)
                {
                    acceptButton.SetValueChangedDelegate(OnAcceptButton);
                    acceptButton.Data = guild.Members[i].id;
                    denyButton.SetValueChangedDelegate(OnDenyButton);
                    denyButton.Data = guild.Members[i].id;
                }
                else
                {
                    thanks.Text = "{guildjoin_pending}";
                }
            }
            else if(!isLeftGuild && guild.Members[i].id == GameManager.GetPlayerData().id)
            {
                // A requestedTroopsNumber of 0 or more counts as an open request. When the used
                // guild troop space has reached the defense capacity, a request is not offered at
                // all.
                if(guild.Members[i].requestedTroopsNumber >= 0)
                {
                    stateLabel.gameObject.SetActive(true);
                    stateLabel.GetComponent<SpriteText>().Text = "{guild_lobby_page_troops_requested}";//SpriteText
                }
                else if(GameManager.GetPlayerData().GetGuildTroopsSpaceUsed() >= GameManager.GetPlayerData().GetDefenseCapacity())
                {
                    stateLabel.gameObject.SetActive(true);
                    stateLabel.GetComponent<SpriteText>().Text = "{guild_lobby_page_troops_request_unavailable}";//SpriteText
                }
                else
                {
                    requestButton.gameObject.SetActive(true);
                    requestButton.SetValueChangedDelegate(OnRequestButton);
                    requestButton.Data = guild.Members[i].id;
                }                
            }
            else if(Focus || (!isLeftGuild && guild.Members[i].donaters.Contains(GameManager.GetPlayerData().id)))
            {
                stateLabel.gameObject.SetActive(true);
                stateLabel.GetComponent<SpriteText>().Text = "{guild_lobby_page_troops_donated}";//SpriteText
            }
            else if(!isLeftGuild && guild.Members[i].requestedTroopsNumber > 0)
            {
                // The button data is a pair of member id and requested count, which OnDonateButton
                // unpacks.
                donateButton.gameObject.SetActive(true);
                donateButton.SetValueChangedDelegate(OnDonateButton);
                donateButton.Data = new KeyValuePair<int, int>(guild.Members[i].id, guild.Members[i].requestedTroopsNumber);
            }
            
            // The local player's own row never offers donation, gets a tint, and takes its honor
            // from the local player data rather than from the member entry.
            if(guild.Members[i].id == GameManager.GetPlayerData().id)
            {
                donateButton.gameObject.SetActive(false);
                element.GetComponent<PackedSprite>().Color = new Color(0.5f, 1f, 0.5f);
                element.transform.FindChild("HonorTitle").GetComponent<SpriteText>().Text = "{honor_" + honorStats[GameManager.GetPlayerData().GetHonorLevel() - 1].GetName() + "}";
                element.transform.FindChild("RankIcon").GetComponent<PackedSprite>().SetFrame(0, GameManager.GetPlayerData().GetHonorLevel() - 1);

            }
            else
            {
                element.GetComponent<PackedSprite>().Color = Color.white;
            }

            PackedSprite leagueIcon = element.transform.FindChild("LeagueIcon").GetComponent<PackedSprite>();//PackedSprite
            if(guild.Members[i].leagueType != -1)
            {
                leagueIcon.Hide(false);
                // Frames run in reverse of leagueType: type 1 uses frame 5 and type 6 uses frame
                // 0. A value of -1 hides the icon.
                leagueIcon.SetFrame(0, 6 - guild.Members[i].leagueType );
            }
            else
            {
                leagueIcon.Hide(true);
            }
        }
        
        // Targets below index 3 scroll to item 2, the same position used when there is no target.
        // The animation is anchored to the DonateButton of the focused row.
        if(scrollTo >= 0)
        {
            //scroll to item
            if(scrollTo > 2)
            {
                selectableList.ScrollToItem(scrollTo, 0);
            }
            else
            {
                selectableList.ScrollToItem(2, 0);
            }
            guildPanel.StartHonorExpAnimationWithDelay(honorToShow, selectableList.GetItem(scrollTo).transform.FindChild("DonateButton"));
            playerIdScrollTo = -1;
            honorToShow = 0;
        }
        else
        {
            selectableList.ScrollToItem(2, 0);
        }
    }
    
    public void OnRequestTroopsRequestCompleteHandler(GiftRequest req)
    {
        // A failed request closes the panel before showing the message.
        if(req.Result == Request.ResultType.Success)
        {
            ImportantGameObjectHolder.notificationPanel.AddText("{guild_lobby_page_troops_requested} !");
            ChatPanel panel = ChatPanel.FindChatPanel();
            if(panel != null)
            {
                panel.SendRequestTroopsMessage();
            }
        }
        else
        {
            guildPanel.CloseWithoutFading();
            MessagePopupBehaviour.DisplayMessage("{req_failed}", "{guild_lobby_page_troops_already_requested}", "{ok}", null);
        }
    }
    
    public void OnIconHolderDownloadedInGuildLobby(GameObject placeholder, GameObject iconHolder)
    {
        // Downloads that finish after the panel has been hidden are ignored.
        if(guildPanel == null || !guildPanel.isVisible)
        {
            return;
        }
        
        Transform emblem = PageLobby.transform.FindChild("GuildNameBackground");
        
        // The icon is built only if the placeholder is still the Sprite child under the name
        // background.
        if(emblem != null && emblem.FindChild("Sprite") && emblem.FindChild("Sprite").gameObject == placeholder)
        {
            GameObject icon = GameObject.Instantiate(iconHolder) as GameObject;
            guildEmblemIcon = icon.transform.FindChild("Icon").GetComponent<PackedSprite>();
            // Storing the icon lets later ShowEmblemIcon calls only change its frame.
            guildEmblemIcon.SetFrame(guild.EmblemId, 0);
            //Change the parent
            icon.transform.parent = emblem;
            icon.transform.localPosition = placeholder.transform.localPosition;
            icon.layer = placeholder.layer;
            guildEmblemIcon.gameObject.layer = placeholder.layer;
            icon.transform.localScale = new Vector3(1.3f, 1.3f, 1.0f);
            // Unity destroys objects at the end of the frame, so detaching first removes the
            // placeholder from the hierarchy at once.
            placeholder.transform.parent = null;
            GameObject.Destroy(placeholder);
        }
    }
    
    public void OnGuildDataRequestCompleteHandler(GuildDataRequest req)
    {
        // Failed results are ignored here. A leave or an accept both refetch the guild, and a
        // leave by the local player also disconnects guild chat.
        if(req.Result == Request.ResultType.Success)
        {
            if(req.Method == "lg")//leave guild
            {
                ChatPanel panel = ChatPanel.FindChatPanel();
                if(GameManager.GetPlayerData().id == req.PlayerId && panel != null)
                {
                    panel.DisconnectGuild();
                }
                guildPanel.GetGuildFormServer();
            }
            if(req.Method == "ag")
            {
                guildPanel.GetGuildFormServer();
            }
        }
    }

    public void OnDetailsButton(IUIObject obj)
    {
        guildPanel.CloseWithoutFading();
        PlayerDetailsPopupBehaviour playerDetailsPopup = GenericPopupBehaviour.GetPopupWithoutActivation("Player Details Panel").GetComponent<PlayerDetailsPopupBehaviour>();
        // The button data holds the member id written in FillList.
        playerDetailsPopup.Display((int)obj.gameObject.GetComponent<UIButton>().data, (GenericPopupBehaviour)guildPanel);
    }
    
    public void OnAcceptButton(IUIObject obj)
    {
        GameManager.Instance.GetNetworkManager().AcceptPlayerForGuild((int)((IEZDragDrop)obj).Data, guild.Id, OnGuildDataRequestCompleteHandler);
    }

    public void OnDenyButton(IUIObject obj)
    {
        // Deny sends a leave-guild request for the pending member's id.
        GameManager.Instance.GetNetworkManager().LeaveGuild((int)((IEZDragDrop)obj).Data, guild.Id, OnGuildDataRequestCompleteHandler);
    }

    public void OnRequestButton(IUIObject obj)
    {
        // The row switches to the requested state before the server answers; the completion
        // handler only reports success or failure.
        obj.gameObject.SetActive(false);
        ((GameObject)obj.transform.parent.FindChild("StateLabel").gameObject).SetActive(true);
        ((GameObject)obj.transform.parent.FindChild("StateLabel").gameObject).GetComponent<SpriteText>().Text = "{guild_lobby_page_troops_requested}";
        // The amount requested is the defense capacity bonus for the current honor level minus the
        // guild troop space already used: a bonus of 40 with 15 used requests 25.
        GameManager.Instance.GetNetworkManager().RequestTroops(GameManager.GetPlayerData(), 
            (int)WorldStats.GetInstance().GetHonorBonusValue(GameManager.GetPlayerData().GetHonorLevel() - 1, HonorStats.DEFENSE_CAPACITY_BONUS) 
                - GameManager.GetPlayerData().GetGuildTroopsSpaceUsed(), OnRequestTroopsRequestCompleteHandler);
        GameManager.Instance.ResumePlayerDataAutosave();
    }
    
    public void OnDonateButton(IUIObject obj)
    {
        guildPanel.CloseWithoutFading();
        KeyValuePair<int, int> dataForDonation = (KeyValuePair<int, int>)obj.gameObject.GetComponent<UIButton>().data;
        DonateTroopsPopupBehaviour donatePopup = GenericPopupBehaviour.GetPopup("DonateTroopsPopup").GetComponent<DonateTroopsPopupBehaviour>();
        // The donation is capped by the third table from GetGuildDonationStats at index
        // donationSizeDonationsLevel - 1. A request of 30 with a cap of 20 opens the popup with
        // 20.
        donatePopup.Display(dataForDonation.Key, 
            Mathf.Min(dataForDonation.Value, 
                WorldStats.GetInstance().GetGuildDonationStats()[2][guild.donationSizeDonationsLevel - 1].GetValue()));    
    }
    
    public void OnMailBox(IUIObject obj)
	{
        Debug.Log("Mailbox button was pressed");
    }
    
    public void OnSettings(IUIObject obj)
    {
        CreateGuildPanelPopupBehaviour createPopup = GenericPopupBehaviour.GetPopup("Create Guild Panel").GetComponent<CreateGuildPanelPopupBehaviour>();
        // The guild panel closes after the settings popup opens, and the Lobby page is passed
        // along with the guild.
        createPopup.Display(guild, GuildPanelPopupBehaviour.Page.Lobby);
        guildPanel.CloseWithoutFading();
    }
    
    public void OnEdit(IUIObject obj)
    {
        CreateMessagePopupBehaviour createMsgPopup = GenericPopupBehaviour.GetPopup("CreateMessage").GetComponent<CreateMessagePopupBehaviour>();
        createMsgPopup.Display(guildPanel, guild);
        guildPanel.CloseWithoutFading();
    }
    
    public void OnSortHonorButton(IUIObject obj)
    {
        // The button of the active sort is disabled so that only the other sort can be chosen.
        SortMemberList(true);
        SortHonorButton.controlIsEnabled = false;
        SortCrownsButton.controlIsEnabled = true;
    }
    
    public void OnSortCrownsButton(IUIObject obj)
    {
        SortMemberList(false);
        SortHonorButton.controlIsEnabled = true;
        SortCrownsButton.controlIsEnabled = false;
    }

    public void OnHoFButton(IUIObject obj)
    {
        // If either reference is missing the button does nothing; a missing Hall of Fame popup
        // returns only after the panel has closed.
        if (guildPanel == null || guild == null) { return; }
        guildPanel.Close();
        GameObject go =  GenericPopupBehaviour.GetPopup("Guild Member Hall Of Fame Panel");
        if ((go == null) || go.GetComponent<GuildMemberHallOfFamePopupBehaviour>() == null) { return; }
        go.GetComponent<GuildMemberHallOfFamePopupBehaviour>().Display(guild.Id);
    }
    
    public void OnGuildLogButton(IUIObject obj)
    {
        if(guildPanel == null || guild == null) { return; }
        // The panel is paused behind a loading fade, and OnGuildLogReceived shows the log once the
        // request returns.
        guildPanel.Pause();
        MapManager.FadeBlackBackground(-1, 0.6f, 0.2f, -3.2f, -1.0f, 1, true, "{Loading}");
        GameManager.Instance.GetNetworkManager().GetGuildLog(OnGuildLogReceived);
    }
    
    public void OnGuildLogReceived(GuildDataRequest req)
    {
        guildPanel.GuildLogPopup.Display(req.guildLog);
    }
    
    /// <summary>
    /// Returns one of four colours by how recent the last update is: within 15 minutes, within a
    /// day, within two days, or older. A timestamp two hours old gets the second colour.
    /// </summary>
    private Color GetOnlineStatus(long timestamp)
    {
        long currentSeconds = GameManager.GetTimeNowInSeconds();
        if(timestamp > currentSeconds - 15*60/*15 min*/)
        {
            return new Color(186f/255, 225.0f/255f, 26.0f/255f, 1);
        }
        if(timestamp > currentSeconds - 24 * 3600/*1 day*/)
        {
            return new Color(254f/255, 191f/255, 47f/255, 1);
        }
        if(timestamp > currentSeconds - 48 * 3600/*2 days*/)
        {
            return new Color(210f/255, 47f/255, 30f/255, 1);
        }
        return new Color(204f/255, 187f/255, 161f/255, 1);;
    }
}
