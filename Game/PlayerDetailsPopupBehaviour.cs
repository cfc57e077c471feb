/*
 * Shows a player's profile popup and the guild actions the local player may take on that player.
 * Display clears the fields, shows the popup and requests player data by id or name. The
 * completion handler fills the profile and star total, then chains guild and league requests whose
 * handlers fill the rest and lay out the buttons. Leaving, kicking, disbanding and promoting go
 * through a confirmation or straight to the network, with war data fetched first when leaving
 * during a war. OnGuildDataRequestCompleteHandler applies the results to the local player data,
 * and Close reopens whichever popup opened this one.
 */
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;

public class PlayerDetailsPopupBehaviour : GenericPopupBehaviour
{
	/// <summary>
	/// Starting value only; FillPersonalData(Guild) overwrites it with the guild's own limit before
	/// the buttons are laid out.
	/// </summary>
	int maxOfficerCount = 2;
	SOLNOZO.Model.Player player;
	int officerCount;
	int playersInGuild;
	public UIButton ButtonLeave;
	public SpriteText ButtonLeaveLabel;
	public UIButton ButtonPromote;
	public SpriteText ButtonPromoteLabel;
	public UIButton ButtonVisit;
	public UIButton ButtonGiveLead;
	public SpriteText Level;
	public SpriteText TownHall;
	public SpriteText Stars;
	public SpriteText Rank;
	public SpriteText Crowns;
	public SpriteText GuildName;
	public SpriteText GuildRank;
	public SpriteText PlayerName;
	public PackedSprite LeagueLogo;
	
	/// <summary>
	/// Static, so it outlives this popup: set before a role-1 player's leave or disband request is
	/// sent, and cleared when a guild request completes for the local player or fails.
	/// </summary>
	public static bool waitingForLeaveGuildConfirmation = false;
	/// <summary>
	/// While true, Close does not redisplay the caller, because the confirmation window has taken
	/// this popup's place.
	/// </summary>
	bool leaveGuildWindowOpened = false;
	/// <summary>
	/// 0 means no war penalty; 1 marks a leave during war, and after the war data arrives it holds
	/// the real number of crowns to deduct.
	/// </summary>
	int crownsPenalty = 0;
	/// <summary>
	/// Popup to reopen on Close; when null, Close uses the base close with its fade.
	/// </summary>
	GenericPopupBehaviour caller;
	/// <summary>
	/// Passed to GuildPanelPopupBehaviour.Display on Close; it is set only after a successful
	/// promotion.
	/// </summary>
	bool dataChanged = false;
	
	// Use this for initialization
	public new void Start () {
	 	ButtonLeave.AddValueChangedDelegate(OnLeaveGuildButton);
	 	ButtonVisit.AddValueChangedDelegate(OnVisit);
	 	ButtonPromote.AddValueChangedDelegate(OnPromoteButton);
		ButtonVisit.transform.FindChild("VisitLabel").GetComponent<SpriteText>().Text = "{Player_Details_Popup_Visit_Btn}";
		base.Start();
	}
		
	public void Display(int playerId, GenericPopupBehaviour caller)
	{
		// Another notification is on screen, so nothing is shown or requested.
		if(GameManager.Instance.notificationManager.IsScreenEmpty() == false)
				return;
				
		// Per-display state is reset before the request so that leftovers from the previous player
		// cannot leak into the buttons or the penalty.
		crownsPenalty = 0;
		dataChanged = false;
		this.caller = caller;
		ClearPersonalInfo();
		LoadPlayer(playerId);
		// The popup appears at once with placeholder text, and the asynchronous handlers fill it
		// in later.
		Display();
	}
	
	public void Display(string playerName, GenericPopupBehaviour caller)
	{
		if(GameManager.Instance.notificationManager.IsScreenEmpty() == false)
				return;
				
		crownsPenalty = 0;
		dataChanged = false;
		this.caller = caller;
		ClearPersonalInfo();
		LoadPlayer(playerName);
		Display();
	}
	
	public void LoadPlayer(string playerName)
	{
		GameManager.Instance.GetNetworkManager().GetPlayerData(playerName, OnPlayerDataRequestCompleteHandler);
	}
	
	public void LoadPlayer(int playerId)
	{
		GameManager.Instance.GetNetworkManager().GetPlayerData(playerId, OnPlayerDataRequestCompleteHandler);
	}
	
	public void RequestGuildInfo(int guildId)
	{
		// An id of 0 or less means no guild; the buttons are laid out right away because no guild
		// handler will run.
		if(guildId > 0)
		{
			GameManager.Instance.GetNetworkManager().GetGuildData(guildId, OnRequestGuildInfoRequestCompleteHandler);
		}
		else
		{
			GuildName.Text = "{player_guild_none}";	
			UpdateButtons();
		}
	}
	
	public void RequestLeagueInfo(int leagueId)
	{
		// -1 means no league, and the rank keeps the no-league text.
		if(leagueId != -1)
		{
			GameManager.Instance.GetNetworkManager().GetLeagueList(leagueId, OnLeagueInfoRequestCompleteHandler);
		}
		else
		{
			Rank.Text = "{player_pvp_noleague}";	
		}
	}

	private void FillPersonalData(SOLNOZO.Model.Player player)
	{
		// The previous model is destroyed unless it is the local player's, so the shared local
		// player data stays intact.
		if (this.player != null && GameManager.GetPlayerData() != null && this.player.id != GameManager.GetPlayerData().id)
			this.player.Destroy();
		
		this.player = player;
		PlayerName.Text = player.pseudo;
		Level.Text = player.level.Get().ToString();
		TownHall.Text = "{lvl}" + player.GetTownhallLevel().ToString();
		Crowns.Text = player.GetCrowns().ToString();
		
		// A league type of 0 hides the logo. Otherwise frame 6 - type is used, so type 1 shows
		// frame 5 and type 5 shows frame 1.
		if (player.serverLeagueType != 0)
		{
			LeagueLogo.Hide(false);
			// SetFrame runs only if the logo is really visible after Hide(false).
			if (!LeagueLogo.IsHidden())
				LeagueLogo.SetFrame(0, 6 - player.serverLeagueType);
		}
		else
			LeagueLogo.Hide(true);
	}
	
	private void FillPersonalData(SOLNOZO.Model.Missions missions)
	{
		int stars = 0;
		// Levels are 1-based in GetLevelInfo. With GetLastLevel() = 3, stars of levels 1 to 3 are
		// summed and shown against the fixed total of 180.
		for (int i = 0; i < missions.GetLastLevel(); ++i)
			stars += missions.GetLevelInfo(i+1).stars;
		Stars.Text = stars.ToString() + "/" + 180;
	}
	
	private void FillPersonalData(Guild guild)
	{
		GuildName.Text = guild.Name;
		officerCount = guild.officerCount;
		playersInGuild = guild.MembersCount;
		maxOfficerCount = guild.maxOfficersCount;
		UpdateButtons();
	}

	private void ClearPersonalInfo()
	{
		PlayerName.Text = "-";
		Level.Text = "-";
		TownHall.Text = "-";
		Rank.Text = "{player_pvp_noleague}";
		Crowns.Text = "-";
		Stars.Text = "-";
		GuildName.Text = "{player_guild_none}";
		ButtonLeave.gameObject.SetActive(false);
		ButtonVisit.gameObject.SetActive(false);
		ButtonPromote.gameObject.SetActive(false);
	}

	/// <summary>
	/// Reads player and the guild counts, so it must run after FillPersonalData(player). It returns
	/// early if any button reference is missing.
	/// </summary>
	private void UpdateButtons()
	{
		if( ButtonVisit == null ||
		ButtonPromote == null ||
		ButtonLeave == null ||
		ButtonGiveLead == null)
			return;

		bool bGiveLeadVisible = false;
		// Viewing oneself: Visit and Promote are hidden, and Leave reads "Disband" for a role-1
		// player who is the guild's only member.
		if (player.id == GameManager.GetPlayerData().id)
		{
		    ButtonVisit.gameObject.SetActive(false);
		    ButtonPromote.gameObject.SetActive(false);
			if (player.gid > 0)
			{
				if (player.guildRole == 1 && playersInGuild == 1)
				{
					ButtonLeave.gameObject.SetActive(true);
					ButtonLeaveLabel.Text = "{Player_Details_Popup_Leave_Btn_Disband}";
				}
				else
				{	
					ButtonLeave.gameObject.SetActive(true);
					ButtonLeaveLabel.Text = "{Player_Details_Popup_Leave_Btn_Leave}";	
				}
			}
			else
			{
				ButtonLeave.gameObject.SetActive(false);
			}
		}
		else
		{
			// Visit is hidden while architect mode is on.
			if (ImportantGameObjectHolder.editUIManager.IsArchitectMode())
				ButtonVisit.gameObject.SetActive(false);
			else
				ButtonVisit.gameObject.SetActive(true);
			
			// Kick and promote need the same guild, a local role of at least 1, and architect mode
			// off.
			if (player.gid > 0 && GameManager.GetPlayerData().gid == player.gid && 
				GameManager.GetPlayerData().guildRole >= 1 && !ImportantGameObjectHolder.editUIManager.IsArchitectMode())
			{
				// A role-0 target can be kicked by any such player, while a local role-1 player
				// may kick any role.
				if (player.guildRole == 0 || GameManager.GetPlayerData().guildRole == 1)
				{
		    		ButtonLeave.gameObject.SetActive(true);
					ButtonLeaveLabel.Text = "{Player_Details_Popup_Leave_Btn_Kick}";
				}
				
				// Promotion needs a local role of 1 and a free officer slot, except for a role-2
				// target, which needs no slot because it can only be degraded or given the lead.
				if (GameManager.GetPlayerData().guildRole == 1 && 
					(officerCount < maxOfficerCount || player.guildRole == 2))
		    	{
		    		if (player.guildRole == 0)
		    		{
		    			ButtonPromote.gameObject.SetActive(true);
		    			ButtonPromoteLabel.Text = "{Player_Details_Popup_Promote_Btn_Promote}";
		    		}
		    		else if (player.guildRole == 2)
		    		{
		    			bGiveLeadVisible = true;
		    			ButtonPromote.gameObject.SetActive(true);
		    			ButtonPromoteLabel.Text = "{Player_Details_Popup_Promote_Btn_Degrade}";
		    		}
		    	}
		    	else
		    	{
		    		ButtonPromote.gameObject.SetActive(false);
		    	}
			}
			else
			{
				ButtonLeave.gameObject.SetActive(false);
				ButtonPromote.gameObject.SetActive(false);
			}
		}
		
		ButtonGiveLead.gameObject.SetActive(bGiveLeadVisible);
		
		// The order here is the left-to-right order on screen.
		List<UIButton> activeButtons = new List<UIButton>();
		
		if(bGiveLeadVisible)
			activeButtons.Add(ButtonGiveLead);
		if(ButtonPromote.gameObject.activeSelf)
			activeButtons.Add(ButtonPromote);
		if(ButtonVisit.gameObject.activeSelf)
			activeButtons.Add(ButtonVisit);
		if(ButtonLeave.gameObject.activeSelf)
			activeButtons.Add(ButtonLeave);

		// The row is centred on x = 0: with 3 buttons posX = -450 + 150 = -300, giving -300, 0 and
		// 300; a single button sits at 0. All buttons take y and z from ButtonVisit.
		float gapBetweenButtons = 300.0f;
		float posX = -gapBetweenButtons * activeButtons.Count * 0.5f + (gapBetweenButtons * 0.5f);
		for(int i = 0; i < activeButtons.Count; ++i)
		{
			activeButtons[i].transform.localPosition = new Vector3(posX + gapBetweenButtons * i, ButtonVisit.transform.localPosition.y, ButtonVisit.transform.localPosition.z);
		}
	}
	
	/// <summary>
	/// On success, personal and mission data are filled, then guild and league requests are
	/// chained. On failure, an error is shown and the popup closes.
	/// </summary>
	public void OnPlayerDataRequestCompleteHandler(PlayerDataRequest req)
	{
		if (req.Result == Request.ResultType.Success)
		{
			// Personal Info.
			FillPersonalData(req.PlayerData);
			
			// Missions Info.
			FillPersonalData(req.MissionsData);
			
			// Guild Info.
			RequestGuildInfo(req.PlayerData.gid);

			// League Info.
			RequestLeagueInfo(req.PlayerData.leagueID);
		}
		else
		{
			MessagePopupBehaviour.DisplayMessage("{error}", "{message_datacorrupted_text}", "{ok}", null);
			Close();
		}
	}
	
	public void OnLeaveGuildButton(IUIObject obj)
	{
		// A role-1 player cannot leave while officerCount is 1 and the guild has other members, so
		// a message is shown and the flow stops.
		if(player.guildRole == 1 && officerCount == 1 && playersInGuild > 1)
		{
			MessagePopupBehaviour.DisplayMessage("{Leave_Guild_Cant_Leave}", "{Leave_Guild_Cant_Leave_Message}", "{ok}", null);
			Close();
			MapManager.FadeBlackBackground(-1.0f, -1.0f, -1.0f, -1.0f, 0.6f, -1, true, string.Empty);
			return;
		}
		
		// The message text is chosen from the viewer's relation to the player, and the same
		// confirmation window is used for every case.
		string text = string.Empty;
		if (player.id == GameManager.GetPlayerData().id)
		{
			if(player.guildRole == 1)
			{
				if(playersInGuild == 1)
				{
					// Disbanding during a war is refused with a notification, and this popup stays
					// open.
					if(GameManager.GetPlayerData().IsAtWar(GameManager.GetTimeNowInMiliseconds()))
					{
						ImportantGameObjectHolder.notificationPanel.AddText("{Leave_Guild_Cannot_Disband_During_War}", null);
						return;
					}
					text += "{Leave_Guild_Guild_Master_Leave}";
				}
				else if(GameManager.GetPlayerData().IsAtWar(GameManager.GetTimeNowInMiliseconds()))
				{
					// Marker value: OnLeaveGuild sees it and fetches the war data to get the real
					// penalty before leaving.
					crownsPenalty = 1;
					text += "{GUILD_WAR_LEAVE_MESSAGE}";
				}
				else
				{
					text += "{Leave_Guild_Disband}";
				}
			}
			else if (player.guildRole >= 0)
			{
				if(GameManager.GetPlayerData().IsAtWar(GameManager.GetTimeNowInMiliseconds()))
				{
					crownsPenalty = 1;
					text += "{GUILD_WAR_LEAVE_MESSAGE}";
				}
				else
				{
					text += "{Leave_Guild_Leave}";
				}
			}
			else
			{
				// A negative role gets the cancel-request text.
				text += "{Leave_Guild_Cancel_Request}";
			}
		}
		else if (player.gid > 0 && player.gid == GameManager.GetPlayerData().gid && GameManager.GetPlayerData().guildRole >= 1)
		{
			// If no branch matched, the text stays empty.
			text += "{Leave_Guild_Kick}";
		}
		
		ConfirmationPopupBehaviour.DisplayWindow("{Confirm}", text, "{Yes}", "{No}", new EZValueChangedDelegate(OnLeaveGuild), new EZValueChangedDelegate(OnCancelLeaveGuild));
		// Set before Close so that Close does not reopen the caller over the confirmation window.
		leaveGuildWindowOpened = true;
		
		Close();
		MapManager.FadeBlackBackground(-1.0f, -1.0f, -1.0f, -1.0f, 0.6f, -1, true, string.Empty);
	}
	
	public void OnLeaveGuild(IUIObject obj)
	{
		// War path: the leave request is sent from OnGuildWarDataRequestCompleteHandler once the
		// crowns lost are known.
		if(crownsPenalty > 0)
		{
			CloseWithoutFading();
			MapManager.FadeBlackBackground(-1.0f, -1.0f, -1.0f, -1.0f, -1.0f, -1, true, "{fade_waiting_long}");
			GameManager.Instance.GetNetworkManager().GetGuildWarData(GameManager.GetPlayerData().wid, GameManager.GetPlayerData().gid, OnGuildWarDataRequestCompleteHandler);
			return;
		}
		// A local role-1 player leaving disbands a single-member guild, otherwise transfers out.
		// Every other case, whether leaving oneself or kicking, is a LeaveGuild with the viewed
		// player's id.
		if(player.id == GameManager.GetPlayerData().id && GameManager.GetPlayerData().guildRole == 1)
		{
			waitingForLeaveGuildConfirmation = true;
			if(playersInGuild == 1)
			{
				GameManager.Instance.GetNetworkManager().DisbandGuild(GameManager.GetPlayerData().gid, OnGuildDataRequestCompleteHandler);
			}
			else
			{
				GameManager.Instance.GetNetworkManager().GuildMasterLeaveGuild(GameManager.GetPlayerData().id,
					GameManager.GetPlayerData().gid, OnGuildDataRequestCompleteHandler);
			}
		}
		else
		{
			GameManager.Instance.GetNetworkManager().LeaveGuild(player.id, player.gid, OnGuildDataRequestCompleteHandler);
		}
		// Clearing the caller keeps a later Close from reopening the guild panel.
		if(caller is GuildPanelPopupBehaviour)
			caller = null;
			
		leaveGuildWindowOpened = false;
	}
	
	public void OnGuildWarDataRequestCompleteHandler(GuildDataRequest req)
	{
		if (req.Result == Request.ResultType.Success)
		{
			// Replaces the marker with the real loss, which OnGuildDataRequestCompleteHandler
			// deducts after the leave succeeds.
			crownsPenalty = req.GuildWarData.GetCrownsLost();
			if(player.id == GameManager.GetPlayerData().id && GameManager.GetPlayerData().guildRole == 1)
			{
				// No request is sent for a role-1 player alone in the guild; that case was refused
				// earlier because disbanding during war is blocked.
				if(playersInGuild != 1)
				{
					GameManager.Instance.GetNetworkManager().GuildMasterLeaveGuild(GameManager.GetPlayerData().id,
						GameManager.GetPlayerData().gid, OnGuildDataRequestCompleteHandler);
				}
			}
			else
			{
				GameManager.Instance.GetNetworkManager().LeaveGuild(player.id, player.gid, OnGuildDataRequestCompleteHandler);
			}
			GameManager.GetPlayerData().UpdateGuildWarAchievements(req.playerScore.Get());
		}
		else
		{
			MessagePopupBehaviour.DisplayMessage("{error}", "{message_guilddatacorrupted_text}", "{ok}", null);
			MapManager.FadeBlackBackground(-1.0f, -1.0f, -1.0f, -1.0f, 0.6f, -1, true, string.Empty);
		}
	}
	
	public void OnPromoteButton(IUIObject obj)
	{
		// Role 0 is raised to officer, and any other role is set back to member.
		GameManager.Instance.GetNetworkManager().SetPlayerPromotion(player.id, player.guildRole == 0 ? (int)SOLNOZO.ROLE.OFFICER : (int)SOLNOZO.ROLE.MEMBER, player.gid, OnGuildDataRequestCompleteHandler);
	}
	
	public void OnGiveLeadButton()
	{
		// Handing the lead to the viewed player; on success the handler drops the local player to
		// officer.
		MapManager.FadeBlackBackground(-1.0f, -1.0f, -1.0f, -2.7f, -1.0f, -1, true, "{fade_waiting_long}");
		GameManager.Instance.GetNetworkManager().SetPlayerPromotion(player.id, (int)SOLNOZO.ROLE.GUILD_MASTER, player.gid, OnGuildDataRequestCompleteHandler);
	}

	public void OnCancelLeaveGuild(IUIObject obj)
	{
		// The viewed player is reloaded and the popup is shown again after declining.
		Display(player.id, caller);
		MapManager.FadeBlackBackground(-1.0f, -1.0f, -1.0f, -1.0f, 0.6f, -1, true, string.Empty);
		leaveGuildWindowOpened = false;
	}
	
	public void OnVisit(IUIObject obj)
	{
		// The popup closes without its own fade because the loading fade covers the scene change
		// to the visit.
		CloseWithoutFading();
		MapManager.FadeBlackBackground(0.6f, 1.0f, 0.4f, -3.5f, -1.0f, 1, true, "{loading} ");
		GameManager.Instance.StartSecureCoroutine(GameManager.Instance.LoadAttackModeSceneForVisitWithDelay(player));
	}
	
	/// <summary>
	/// Handles promotion, leave, kick and disband results alike, and tells them apart by request
	/// method and by who was targeted.
	/// </summary>
	void OnGuildDataRequestCompleteHandler(GuildDataRequest req)
	{
		if (req.Result == Request.ResultType.Success)
		{	
			// "spp" marks a SetPlayerPromotion result.
			if(req.Method == "spp")//SetPlayerPromotion
			{
				if(req.promotion == (int)SOLNOZO.ROLE.GUILD_MASTER)
				{
					GameManager.GetPlayerData().guildRole = (int)SOLNOZO.ROLE.OFFICER;
				}
				dataChanged = true;
				
				Close();
			}
			else if(GameManager.GetPlayerData().id == player.id)
			{
				// The local player left or disbanded, so guild id, role and war id are reset and
				// the guild chat is disconnected.
				GameManager.GetPlayerData().gid = 0;
				// Uses the role and member count from when the popup was filled to choose between
				// the disbanded and the left message.
				if(player.guildRole == 1 && playersInGuild == 1)
				{
					MessagePopupBehaviour.DisplayMessage("{success}", "{message_guilddisbanded_text}", "{ok}", null);
				}
				else
				{
					// Only a leave during war carries a penalty above 0, and the crowns are
					// removed locally once the server has accepted the leave.
					if(crownsPenalty > 0)
					{
						GameManager.GetPlayerData().RemoveCrowns(crownsPenalty);
						ImportantGameObjectHolder.editUIManager.UpdatePlayerData();
					}
						
					MessagePopupBehaviour.DisplayMessage("{success}", "{message_guildleft_text}", "{ok}", null);
				}	
				GameManager.GetPlayerData().guildRole = 0;
				GameManager.GetPlayerData().wid = 0;
				ChatPanel chatPanel = ChatPanel.FindChatPanel();
				if(chatPanel != null)
				{
					chatPanel.DisconnectGuild();
				}
				
				waitingForLeaveGuildConfirmation = false;	
			}
			else
			{
				// Another player was kicked.
				MessagePopupBehaviour.DisplayMessage("{success}", "{message_guildkick_text}", "{ok}", null);
			}
		}
		else
		{
			// The flag is cleared on failure too, so it never stays set after an error.
			waitingForLeaveGuildConfirmation = false;
			MessagePopupBehaviour.DisplayMessage("{error}", "{message_guilddatacorrupted_text}", "{ok}", null);
			MapManager.FadeBlackBackground(-1.0f, -1.0f, -1.0f, -1.0f, 0.6f, -1, true, string.Empty);
		}
	}
	
	void OnLeagueInfoRequestCompleteHandler(LeagueRequest req)
	{
		if (req.Result == Request.ResultType.Success)
		{
			// The rank is the 1-based list position, so index 0 becomes "#1". If the player is not
			// in the list, Rank keeps the placeholder.
			for(int i = 0; i < req.LeagueList.Count; ++i)
			{
				if(req.LeagueList[i].id == player.id)
				{
					Rank.Text = "#" + (i+1).ToString();
				}
			}
		}
		else
		{
			MessagePopupBehaviour.DisplayMessage("{Error}", "{message_leaguedatacorrupted_text}", "{ok}", null);
			Close();
		}
	}
	
	void OnRequestGuildInfoRequestCompleteHandler(GuildDataRequest req)
	{
		if (req.Result == Request.ResultType.Success)
		{
			// Fills the guild fields, which also lays out the buttons.
			FillPersonalData(req.GuildData);
		}
		else
		{
			MessagePopupBehaviour.DisplayMessage("{Error}", "{message_guilddatacorrupted_text}", "{ok}", null);
			Close();
		}
	}
	
	/// <summary>
	/// With a caller, the popup closes without fading because the caller is shown next. Unless the
	/// leave confirmation is open, the caller is then redisplayed according to its type.
	/// </summary>
	public new void Close() 
	{
		if(caller == null)
		{
			base.Close();
		}
		else
		{
			CloseWithoutFading();	
		}
		if(!leaveGuildWindowOpened)
		{
			if (caller is HallOfFamePanelPopupBehaviour)
			{
				((HallOfFamePanelPopupBehaviour)caller).Display();
			}
			else if(caller is GuildJoinPanelPopupBehaviour)
			{
				((GuildJoinPanelPopupBehaviour)caller).Display();
			}
			else if(caller is GuildPanelPopupBehaviour)
			{
				((GuildPanelPopupBehaviour)caller).Display(((GuildPanelPopupBehaviour)caller).activePage, dataChanged);	
			}
			else if(caller is LeaguesPopupBehaviour)
			{
				((LeaguesPopupBehaviour)caller).Display();	
			}
			else if(caller is UberInfoPopupBehaviour)
			{
				((UberInfoPopupBehaviour)caller).Display(UberInfoPopupBehaviour.Page.Replays);	
			}
			else if(caller is GuildMemberHallOfFamePopupBehaviour && GameManager.GetPlayerData() != null)
			{
				((GuildMemberHallOfFamePopupBehaviour)caller).Display(GameManager.GetPlayerData().gid);	
			}
		}
	}
	
	public void CloseWithBackButton()
	{
		Close();
	}	
	
	/// <summary>
	/// Drops the model reference without destroying it.
	/// </summary>
	void OnDestroy()
	{
		player = null;
	}
}
