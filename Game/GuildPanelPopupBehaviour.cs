/*
 * Runs the guild panel popup: Display picks which tabs the player may use from their guild state,
 * then either shows a page at once or fetches the guild and shows the stored pageToShow once the
 * "ggd" request succeeds. Each tab button carries its Page in Data, and only one page is active at
 * a time: HideActivePage switches off activePage and ShowPage switches on the next one. Leaving,
 * cancelling a request or disbanding goes through a confirmation popup, an optional guild war
 * lookup for the crowns penalty, and then the same request handler, which clears the player's
 * guild fields. The lobby tab's content is handled by a GuildLobbyLogic that Start creates and
 * feeds with this panel's references.
 */
using UnityEngine;
using System.Collections;
using SOLNOZO.Model;
using System.Collections.Generic;

public class GuildPanelPopupBehaviour : GenericPopupBehaviour
{
	public enum Page
	{
		Lobby,
		Vault,
		War,
		Season,
		Guilds,
		Quest,
	}

	public UIScrollList selectableList;
	public GameObject PageLobby;
	public GameObject PageVault;
	public GameObject PageWar;
	public GameObject PageSeason;
	public GameObject PageGuilds;
	public GameObject PageQuest;

	public GameObject GuildStats;

	public UIButton LobbyButton;
	public UIButton VaultButton;
	public UIButton WarsButton;
	public UIButton SeasonButton;
	public UIButton GuildsButton;
	public UIButton QuestButton;

	public UIPanel HonorPanel;
    public UIButton SettingsButton;
    public UIButton MailboxButton;
    public UIButton SortHonorButton;
    public UIButton SortCrownsButton;
    public UIButton EditButton;
    public UIButton HoFButton;
    public UIButton GuildLogButton;
		
	//Lobby elements
	public SpriteText GuildWarLabel;
	public SpriteText GuildWarTime;
	public SpriteText OfficerCount;
	public SpriteText GuildCrowns;
	public SpriteText GuildMembers;
	public SpriteText GuildCountryLabel;
	public GameObject LobbyLoadingMessage;
	public SpriteText GuildRank;
	public SpriteText LeagueName;
	public SpriteText LeagueSubName;
	public SpriteText GuildLevel;
	public SpriteText GuildXpToNextLevel;
	public UIProgressBar GuildExperienceBar;
	public PackedSprite leagueIcon;
	public SpriteText messageBoard;
	public UIButton leaveGuild;
	public PackedSprite messageBackground;
    public PackedSprite hourglassIcon;

    public GuildLogPopupBehaviour GuildLogPopup;

	/// <summary>
	/// Tint for tabs the player cannot use; enabled tabs are set back to white.
	/// </summary>
	private Color grayedButton = new Color(0.4f, 0.4f, 0.4f, 0.75f);

    public GameObject ListItemPrefab;
	/// <summary>
	/// Stays null until a "ggd" request succeeds, and is cleared again before each refetch; the
	/// lobby, vault, war, season and quest pages are loaded from it.
	/// </summary>
	protected Guild guild;
	public Page activePage = Page.Lobby;
	/// <summary>
	/// Page to open once guild data arrives; Display stores it before it may force the page to
	/// Lobby or Guilds.
	/// </summary>
	private Page pageToShow;
	/// <summary>
	/// True from Display until the panel transition ends; while set, Update refits the list cameras
	/// every frame so they follow the moving panel.
	/// </summary>
	private bool AdaptCameras = false;
	
	private GuildLobbyLogic lobbyLogic;
	/// <summary>
	/// Prepended to the pending request text on the message board.
	/// </summary>
	private Color messageBoardPendingColor = new Color32(255, 203, 45, 255);

	public GameObject honorParticlePrefab;
	public bool isPanelVisible = false;
	
	/// <summary>
	/// 0 when no war penalty applies; OnLeaveGuildButton sets it to 1 as a marker for leaving
	/// during a war, and the war data handler replaces it with the crowns actually lost, which are
	/// taken from the player once the leave succeeds.
	/// </summary>
	private int crownsPenalty;
	
	public GameObject loadingMessage;
	
	/// <summary>
	/// All pages start hidden; the tab buttons share OnTabButton, which reads the Page stored in
	/// each button's Data below.
	/// </summary>
	public void Start()
	{
        PageLobby.SetActive(false);
        PageVault.SetActive(false);
        PageWar.SetActive(false);
        PageSeason.SetActive(false);
        PageGuilds.SetActive(false);
		PageQuest.SetActive(false);
		
		LobbyButton.SetValueChangedDelegate(OnTabButton);
		VaultButton.SetValueChangedDelegate(OnTabButton);
		WarsButton.SetValueChangedDelegate(OnTabButton);
		SeasonButton.SetValueChangedDelegate(OnTabButton);
		GuildsButton.SetValueChangedDelegate(OnTabButton);
		QuestButton.SetValueChangedDelegate(OnTabButton);

		lobbyLogic = new GuildLobbyLogic();
		lobbyLogic.ListItemPrefab = ListItemPrefab;
		lobbyLogic.selectableList = selectableList;
		lobbyLogic.PageLobby = PageLobby;
		lobbyLogic.GuildStats = GuildStats;
		lobbyLogic.guildPanel = this;
		lobbyLogic.SettingsButton = SettingsButton;
		lobbyLogic.MailboxButton = MailboxButton;
		lobbyLogic.SortCrownsButton = SortCrownsButton;
		lobbyLogic.SortHonorButton = SortHonorButton;
		lobbyLogic.EditButton = EditButton;
		lobbyLogic.GuildWarTime = GuildWarTime;
        lobbyLogic.GuildWarLabel = GuildWarLabel;
        lobbyLogic.GuildCountryLabel = GuildCountryLabel;
        lobbyLogic.hourglassIcon = hourglassIcon;
		lobbyLogic.OfficerCount = OfficerCount;
		lobbyLogic.GuildCrowns = GuildCrowns;
		lobbyLogic.GuildMembers = GuildMembers;
		lobbyLogic.LobbyLoadingMessage = LobbyLoadingMessage;
		lobbyLogic.HoFButton = HoFButton;
		lobbyLogic.GuildLogButton = GuildLogButton;
		lobbyLogic.LeagueName = LeagueName;
		lobbyLogic.LeagueSubName = LeagueSubName;
		lobbyLogic.leagueIcon = leagueIcon;
		lobbyLogic.GuildRank = GuildRank;
		lobbyLogic.GuildLevel = GuildLevel;
		lobbyLogic.GuildExperienceBar = GuildExperienceBar;
		lobbyLogic.GuildXpToNextLevel = GuildXpToNextLevel;
		// Called after every reference is handed to the lobby logic.
		lobbyLogic.InitButtonsDelegates();

		leaveGuild.SetValueChangedDelegate(OnLeaveGuildButton);

		LobbyButton.Data = Page.Lobby;
		VaultButton.Data = Page.Vault;
		WarsButton.Data = Page.War;
		SeasonButton.Data = Page.Season;
		GuildsButton.Data = Page.Guilds;
		QuestButton.Data = Page.Quest;

		base.Start();
	}
	
	/// <summary>
	/// Does nothing while the notification manager's screen is not empty, though pageToShow is
	/// still updated. Guild role 1 gets the disband label, roles from 0 up get all tabs, a guilded
	/// player with a negative role is treated as a pending request and limited to Lobby, Season and
	/// Guilds, and a player with no guild gets only Season and Guilds.
	/// </summary>
	public void Display(Page page = Page.Lobby, bool refresh = true)
	{	
		pageToShow = page;
		
		if (GameManager.Instance.notificationManager.IsScreenEmpty() == false)
		{
			return;
		}

		EventsManager.Instance.LogGuildPanel();
		
		crownsPenalty = 0;
		
		if(ImportantGameObjectHolder.editUIManager)
		{
			ImportantGameObjectHolder.editUIManager.ShowTroopRequestsStamp(false);
		}
		
		isPanelVisible = true;
		
		if (GameManager.GetPlayerData().IsGuilded() && GameManager.GetPlayerData().guildRole >= 0)
		{
			if (GameManager.GetPlayerData().guildRole == 1)
			{
				leaveGuild.Text = "{Player_Details_Popup_Leave_Btn_Disband}";
			}
			else
			{
				leaveGuild.Text = "{guild_button_leave_guild}";
			}
			
			LobbyButton.controlIsEnabled = true;
			VaultButton.controlIsEnabled = true;
			WarsButton.controlIsEnabled = true;
			SeasonButton.controlIsEnabled = true;
			GuildsButton.controlIsEnabled = true;
			QuestButton.controlIsEnabled = true;
			
			LobbyButton.SetColor(Color.white);
			VaultButton.SetColor(Color.white);
			WarsButton.SetColor(Color.white);
			SeasonButton.SetColor(Color.white);
			GuildsButton.SetColor(Color.white);
			QuestButton.SetColor(Color.white);
            HoFButton.gameObject.SetActive(true);
		}
		else if (GameManager.GetPlayerData().IsGuilded())
		{
			leaveGuild.Text = "{guild_button_cancel_request}";
			
			LobbyButton.controlIsEnabled = true;
			VaultButton.controlIsEnabled = false;
			WarsButton.controlIsEnabled = false;
			SeasonButton.controlIsEnabled = true;
			GuildsButton.controlIsEnabled = true;
			QuestButton.controlIsEnabled = false;
			
			LobbyButton.SetColor(Color.white);
			VaultButton.SetColor(grayedButton);
			WarsButton.SetColor(grayedButton);
			SeasonButton.SetColor(Color.white);
			GuildsButton.SetColor(Color.white);
			QuestButton.SetColor(grayedButton);
            HoFButton.gameObject.SetActive(false);
			
			messageBoard.Text = messageBoardPendingColor + "{guild_pending_player_message}";
			
			page = Page.Lobby;
		}
		else
		{
			activePage = Page.Guilds;
			LobbyButton.controlIsEnabled = false;
			VaultButton.controlIsEnabled = false;
			WarsButton.controlIsEnabled = false;
			SeasonButton.controlIsEnabled = true;
			GuildsButton.controlIsEnabled = true;
			QuestButton.controlIsEnabled = false;
			
			LobbyButton.SetColor(grayedButton);
			VaultButton.SetColor(grayedButton);
			WarsButton.SetColor(grayedButton);
			SeasonButton.SetColor(Color.white);
			GuildsButton.SetColor(Color.white);
			QuestButton.SetColor(grayedButton);
            HoFButton.gameObject.SetActive(false);
			
			page = Page.Guilds;
		}
		
        // A cached guild with refresh off, or a player with no guild to fetch, shows the page now;
        // otherwise the cached guild is dropped, a loading message appears and the page waits for
        // OnGuildDataRequestCompleteHandler.
        if ((guild != null && !refresh) || !GameManager.GetPlayerData().IsGuilded())
        {
			ShowPage(page, refresh);
        }
        else
        {
            HideActivePage();
            guild = null;
        	loadingMessage.SetActive(true);
			pageToShow = page;
            GetGuildFormServer();
        }

        // Only role 1 can edit the guild; any role from 0 up sees the guild log.
        EditButton.gameObject.SetActive(GameManager.GetPlayerData().guildRole == 1);
        GuildLogButton.gameObject.SetActive(GameManager.GetPlayerData().guildRole >= 0);

		// AdaptListCameras runs every frame until PanelTransitionEnd clears this flag.
		AdaptCameras = true;
		panel.AddTempTransitionDelegate(PanelTransitionEnd);
		
		base.Display();
	}
	
	/// <summary>
	/// Shared by both close paths, so the next Display starts from the lobby with no pending scroll
	/// target or honor animation.
	/// </summary>
	private void PrepareToClose()
	{
		isPanelVisible = false;
		selectableList.gameObject.SetActive(false);
		HideActivePage();
		activePage = Page.Lobby;
		if(lobbyLogic != null)
		{
			lobbyLogic.playerIdScrollTo = -1;
			lobbyLogic.honorToShow = 0;
		}
	}
	
	public override void Close()
	{
		PrepareToClose();
		base.Close();
	}
	
	public void CloseWithoutFading()
	{
		PrepareToClose();
		base.CloseWithoutFading();
	}
	
	public void Update()
	{
		if (AdaptCameras)
		{
			AdaptListCameras();
		}
		
		if (isPanelVisible && guild != null)
		{		
			// The lobby's war information is refreshed every frame, but only while the lobby is
			// shown and guild data is loaded.
			if (activePage == Page.Lobby)
			{
				lobbyLogic.UpdateWarInfoInLobby();
			}
		}
		base.Update();
	}
	
	public void Pause()
	{
		HideActivePage();
	}
	
	/// <summary>
	/// Reshows the page that Pause hid, without asking it to refresh.
	/// </summary>
	public void Focus()
	{
		ShowPage(activePage, false);
	}
	
	/// <summary>
	/// Re-enables the tab button of the page being hidden, since ShowPage disables the button of
	/// the page it shows so the current tab cannot be pressed again.
	/// </summary>
	public void HideActivePage()
	{
        switch (activePage)
        {
            case Page.Lobby:
                PageLobby.SetActive(false);
                LobbyButton.controlIsEnabled = true;
                selectableList.gameObject.SetActive(false);
                break;
            case Page.Vault:
                PageVault.SetActive(false);
                VaultButton.controlIsEnabled = true;
                break;
            case Page.War:
                PageWar.SetActive(false);
                WarsButton.controlIsEnabled = true;
                break;
            case Page.Season:
                PageSeason.SetActive(false);
                SeasonButton.controlIsEnabled = true;
                break;
            case Page.Guilds:
                PageGuilds.SetActive(false);
                GuildsButton.controlIsEnabled = true;
                break;
			case Page.Quest:
				PageQuest.SetActive(false);
				QuestButton.controlIsEnabled = true;
				break;
        }
	}
	
	/// <summary>
	/// Always hides the current page first, so only one page is active, and activePage is updated
	/// last so the next HideActivePage targets the page shown here.
	/// </summary>
	public void ShowPage(Page page, bool refresh = true)
	{
		HideActivePage();
		loadingMessage.SetActive(false);
		switch (page)
		{
			case Page.Lobby:
				PageLobby.SetActive(true);
				LobbyButton.controlIsEnabled = false;
				selectableList.gameObject.SetActive(true);

				// The lobby list scrolls to the player's own entry by default.
				lobbyLogic.playerIdScrollTo = GameManager.GetPlayerData().id;

				Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), selectableList);
				lobbyLogic.Show();
				break;
			case Page.Vault:
				PageVault.SetActive(true);
				VaultButton.controlIsEnabled = false;
				PageVault.GetComponent<ContributionPage>().Load(guild);
				break;
			case Page.War:			
				PageWar.SetActive(true);
				WarsButton.controlIsEnabled = false;
				// Only the war page receives the refresh flag.
				PageWar.GetComponent<WarPage>().Load(guild, refresh);
				break;
			case Page.Season:			
				PageSeason.SetActive(true);
				PageSeason.GetComponent<SeasonPage>().Load(guild);
				SeasonButton.controlIsEnabled = false;
				break;
			case Page.Guilds:			
				PageGuilds.SetActive(true);
				PageGuilds.GetComponent<GuildsPage>().Load();
				GuildsButton.controlIsEnabled = false;
				break;
			case Page.Quest:
				PageQuest.SetActive(true);
				PageQuest.GetComponent<GuildQuestPage>().Load(guild);
				QuestButton.controlIsEnabled = false;
				break;
		}
		activePage = page;
	}
	
	public void GetGuildFormServer()
	{
		GameManager.Instance.GetNetworkManager().GetGuildData(GameManager.GetPlayerData().gid, OnGuildDataRequestCompleteHandler);
	}
	
	/// <summary>
	/// On success, "ggd" fills the lobby and opens pageToShow, while "lg", "gmlg" and "dg" remove
	/// the player from the guild; a failed "ggd" falls back to the guild list.
	/// </summary>
	public void OnGuildDataRequestCompleteHandler(GuildDataRequest req)
    {
        if (req.Result == Request.ResultType.Success)
        {
			if (req.Method == "ggd")
        	{
                guild = req.GuildData;
				lobbyLogic.guild = guild;
       			LobbyLoadingMessage.SetActive(true);
				// The lobby is briefly made active so FillLobbyInformation runs on active objects,
				// then returned to its earlier state.
				bool wasActive = PageLobby.activeSelf;
                PageLobby.SetActive(true);
                lobbyLogic.FillLobbyInformation();
                PageLobby.SetActive(wasActive);

                if (GameManager.GetPlayerData().guildRole >= 0)
                {
                	// An empty guild message shows the no message text instead.
                	messageBoard.Text = guild.guildMessage != string.Empty ? guild.guildMessage : "{guild_no_message}";
                }
                // Role 1 as the only member gets the disband label, as leaving would empty the
                // guild.
                if (GameManager.GetPlayerData().guildRole == 1 && guild.MembersCount == 1)
                {
					leaveGuild.Text = "{guild_button_disband}";
				}
				else if (GameManager.GetPlayerData().guildRole >= 0)
				{
					leaveGuild.Text = "{guild_button_leave_guild}";
				}
        		ShowPage(pageToShow);
        	}
			if (req.Method == "lg" || req.Method == "gmlg" || req.Method == "dg")
			{
		        // The player's gid, guildRole and wid are all reset to 0, and the deferred war
		        // penalty is taken from their crowns.
		        GameManager.GetPlayerData().gid = 0;
		     	string message = "{guild_left_guild}";
			    // This reads the guild cached before the request, so a role 1 player who was the
			    // only member is told the guild was disbanded.
			    if (GameManager.GetPlayerData().guildRole == 1 && guild.MembersCount == 1)
		     	{
		        	message = "{guild_disbanded}";
			    }
				MessagePopupBehaviour.DisplayMessage("{success}", message, "{ok}");
		        GameManager.GetPlayerData().guildRole = 0;
			    GameManager.GetPlayerData().wid = 0;
				
				if (crownsPenalty > 0)
				{
					GameManager.GetPlayerData().RemoveCrowns(crownsPenalty);
				}
				
				ImportantGameObjectHolder.editUIManager.UpdatePlayerData();
				ChatPanel chatPanel = ChatPanel.FindChatPanel();
				if(chatPanel != null)
				{
					chatPanel.DisconnectGuild();
				}
				// Cleared here after OnLeaveGuild set it for a role 1 player.
				PlayerDetailsPopupBehaviour.waitingForLeaveGuildConfirmation = false;
			}
		}
		else if (req.Method == "ggd")
			{
			ShowPage(Page.Guilds, true);
		}
	}
	
	/// <summary>
	/// Replaces a placeholder with an instance of the loaded object under the same parent and at
	/// the same local position. The placeholder is detached before Destroy, which only takes effect
	/// at the end of the frame, so it leaves the hierarchy at once.
	/// </summary>
	public void OnPageLoaded(GameObject placeholder, GameObject obj)
	{
		
		GameObject newObj = Instantiate(obj) as GameObject;
		newObj.transform.parent = placeholder.transform.parent;
		newObj.transform.localPosition = placeholder.transform.localPosition;
		placeholder.transform.parent = null;
		Destroy(placeholder);
	}

	public void DisplayGuildCrownsInfo()
	{
		GameObject crownsPopup = GetPopup("GuildCrownsPanel");
        crownsPopup.GetComponent<GuildCrownsCalculationPopupBehaviour>().Display();
	}

	/// <summary>
	/// Picks the confirmation text from the role and the war state. Role 1 as the only officer of a
	/// guild with other members cannot leave, and a role 1 sole member cannot disband while at war;
	/// both cases stop before the confirmation popup.
	/// </summary>
	public void OnLeaveGuildButton(IUIObject obj)
	{
		int role = GameManager.GetPlayerData().guildRole;
		
		if (role == 1 && guild.officerCount == 1 && guild.Members.Count > 1)
		{
			MessagePopupBehaviour.DisplayMessage("{Leave_Guild_Cant_Leave}", "{Leave_Guild_Cant_Leave_Message}", "{ok}");
			Close();
		}
		else
		{
			string message = string.Empty;
			
			if (role == 1)
			{
				if (guild.Members.Count == 1)
				{	
					if (GameManager.GetPlayerData().IsAtWar(GameManager.GetTimeNowInMiliseconds()))
					{
						ImportantGameObjectHolder.notificationPanel.AddText("{Leave_Guild_Cannot_Disband_During_War}", null);
						return;
					}
					
					message += "{Leave_Guild_Disband}";
				}
				else
				{
                    if (GameManager.GetPlayerData().IsAtWar(GameManager.GetTimeNowInMiliseconds()))
                    {
						// 1 only marks that leaving happens during a war; OnLeaveGuild then
						// fetches the real penalty before sending the leave request.
						crownsPenalty = 1;
						message += "{GUILD_WAR_LEAVE_MESSAGE}";
                    }
                    else
                    {
                        message += "{Leave_Guild_Guild_Master_Leave}";
                    }
				}
			}
			else if (role >= 0)
			{
                if (GameManager.GetPlayerData().IsAtWar(GameManager.GetTimeNowInMiliseconds()))
                {
					crownsPenalty = 1;
                    message += "{GUILD_WAR_LEAVE_MESSAGE}";
                }
                else
                {
                    message += "{Leave_Guild_Leave}";
                }
			}
			else
			{
				// A negative role means a pending request, so leaving cancels it.
				message += "{Leave_Guild_Cancel_Request}";
			}

			// The panel closes behind the confirmation; Yes leads to OnLeaveGuild and No to
			// OnCancelLeaveGuild, which reopens it.
			ConfirmationPopupBehaviour.DisplayWindow("{Confirm}", message, "{Yes}", "{No}", OnLeaveGuild, OnCancelLeaveGuild);
			Close();
			MapManager.FadeBlackBackground();
		}
	}
	
	public void OnMessagePopupClosed(IUIObject obj)
	{
		MapManager.FadeBlackBackground(-1f, -1f, -1f, -1f, -1f, -1, true, string.Empty, LayerMask.NameToLayer("GUI"));
	}

	public void OnLeaveGuild(IUIObject obj)
	{
		// With a war penalty, the leave request waits for the guild war data, which supplies the
		// crowns lost, behind a waiting overlay.
		if (crownsPenalty > 0)
		{
			CloseWithoutFading();
			MapManager.FadeBlackBackground(-1f, -1f, -1f, -1f, -1f, 1, true, "{waiting_for_server}");
			GameManager.Instance.GetNetworkManager().GetGuildWarData(GameManager.GetPlayerData().wid, GameManager.GetPlayerData().gid, OnGuildWarDataRequestCompleteHandler);
			return;
		}
		
		// Role 1 disbands when it is the only member and otherwise uses the master leave request;
		// any other role sends a plain leave.
		if (GameManager.GetPlayerData().guildRole == 1)
		{
			if (guild.MembersCount == 1)
			{
				GameManager.Instance.GetNetworkManager().DisbandGuild(GameManager.GetPlayerData().gid, OnGuildDataRequestCompleteHandler);
			}
			else
			{
				GameManager.Instance.GetNetworkManager().GuildMasterLeaveGuild(GameManager.GetPlayerData().id, GameManager.GetPlayerData().gid, OnGuildDataRequestCompleteHandler);
			}

			PlayerDetailsPopupBehaviour.waitingForLeaveGuildConfirmation = true;
		}
		else
		{
			GameManager.Instance.GetNetworkManager().LeaveGuild(GameManager.GetPlayerData().id, GameManager.GetPlayerData().gid, OnGuildDataRequestCompleteHandler);
		}
	}
	
	/// <summary>
	/// Replaces the marker in crownsPenalty with the crowns lost, then sends the same request
	/// OnLeaveGuild would have sent. A failed lookup reopens the lobby as if the player had said
	/// No.
	/// </summary>
	public void OnGuildWarDataRequestCompleteHandler(GuildDataRequest req)
	{
		if (req.Result == Request.ResultType.Success)
		{
			crownsPenalty = req.GuildWarData.GetCrownsLost();
			if (GameManager.GetPlayerData().guildRole == 1)
			{
				if (guild.MembersCount == 1)
				{
					GameManager.Instance.GetNetworkManager().DisbandGuild(GameManager.GetPlayerData().gid, OnGuildDataRequestCompleteHandler);
				}
				else
				{
					GameManager.Instance.GetNetworkManager().GuildMasterLeaveGuild(GameManager.GetPlayerData().id, GameManager.GetPlayerData().gid, OnGuildDataRequestCompleteHandler);
				}
			}
			else
			{
				GameManager.Instance.GetNetworkManager().LeaveGuild(GameManager.GetPlayerData().id, GameManager.GetPlayerData().gid, OnGuildDataRequestCompleteHandler);
			}
		}
		else
		{
			OnCancelLeaveGuild(null);
		}
	}

	/// <summary>
	/// Reopens the panel on the lobby with fresh guild data.
	/// </summary>
	public void OnCancelLeaveGuild(IUIObject obj)
	{
		Display(Page.Lobby);
		MapManager.FadeBlackBackground();
	}
	
	/// <summary>
	/// Casts the Page that Start stored in the button's Data.
	/// </summary>
	public void OnTabButton(IUIObject obj)
	{
		UIButton btn = obj.gameObject.GetComponent<UIButton>();
		ShowPage((Page)btn.Data);
	}
	
	public void PanelTransitionEnd(UIPanelBase panel, EZTransition transition)
	{
		AdaptCameras = false;
		AdaptListCameras();
	}

	/// <summary>
	/// The season page fits its own list camera; every other page fits the List camera to
	/// selectableList. The List2 camera always frames the message board: its centre is raised 10
	/// units and it covers 63% of the background's scaled height, so a background 100 high at scale
	/// 1 gives a 63 high view.
	/// </summary>
	private void AdaptListCameras()
	{
		if(activePage == Page.Season)
		{
			PageSeason.GetComponent<SeasonPage>().AdjustListCamera();
		}
		else
		{
			Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), selectableList);
		}
		Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List2), messageBackground.transform.position + new Vector3(0, 10, 0), new Vector3(messageBackground.width * messageBackground.transform.localScale.x, messageBackground.height * messageBackground.transform.localScale.y * 0.63f, 0));
	}

	/// <summary>
	/// Only stores the player and honor amount for the lobby logic, and starts no animation.
	/// </summary>
	public void StartHonorExpAnimationFromTroopDonation(int exp, int playerId)
	{
		lobbyLogic.playerIdScrollTo = playerId;
		lobbyLogic.honorToShow = exp;
	}

	/// <summary>
	/// Starts only while this object is active, falling back to HonorPanel as the target and
	/// waiting 0.2 seconds.
	/// </summary>
	public void StartHonorExpAnimationWithDelay(int honorToShow, Transform transform, UIPanel panel = null)
	{
		if(gameObject.activeSelf)
		{
			this.StartSecureCoroutine(TriggerCollectHonorExperienceAnimation(honorToShow, transform, panel != null ? panel : HonorPanel, 0.2f));
		}
	}

	/// <summary>
	/// Splits exp over at most 10 pooled icons spaced 0.05 seconds apart, and the last icon takes
	/// whatever remains. With 25 exp, 10 icons get expPerStar 2: the first nine carry 2 each, which
	/// leaves 7 for the last. The panel's scale is saved at the start and restored at the end, as
	/// the icons animate the panel when they reach it.
	/// </summary>
	public IEnumerator TriggerCollectHonorExperienceAnimation(int exp, Transform startTransform, UIPanel panel, float delay)
	{
		yield return new WaitForSeconds(delay);

		float numberOfLootIcons = Mathf.Min(exp, 10);
		int expPerStar = (int)(exp / numberOfLootIcons);
		Vector3 scale = panel.transform.localScale;	
		
		for (int i=0; i<numberOfLootIcons; ++i)
		{
			RewardBehaviour rb = GameManager.Instance.resourceManager.GetObjectFromPool(honorParticlePrefab.name, honorParticlePrefab, transform).GetComponent<RewardBehaviour>();		
			rb.transform.position = startTransform.position;
			rb.fallOnSide = true;
			rb.gameObject.layer = LayerMask.NameToLayer("Top");
			rb.transform.GetChild(0).gameObject.layer = LayerMask.NameToLayer("Top");
			rb.transform.localScale = new Vector3(0.6f, 0.6f, 1f);
			rb.targetObject = panel.transform;
			rb.animateObject = panel;
			rb.Init(rb.transform.localPosition, i == numberOfLootIcons - 1 ? exp : Mathf.Min(expPerStar, exp));
			
			exp -= expPerStar;

			yield return new WaitForSeconds(0.05f);
		}
	
		panel.transform.localScale = scale;
	}

	public void ShowGuildCrownsCalculation()
	{
		DetailsPopupBehaviour.DisplayDetails("{guild_hall_statistics_help}");
	}

	/// <summary>
	/// Queues, in this order, a reopening of the panel on the season page and the war rewards popup
	/// with the notification manager, then closes the panel.
	/// </summary>
	public void ShowGuildWarRanges()
	{
		GameManager.Instance.notificationManager.ForceInQueue(()=>{Display(page:Page.Season);});
		GameManager.Instance.notificationManager.ForceInQueue(OnScreenEmptyShowWarReward);
		Close();
	}

	private void OnScreenEmptyShowWarReward()
	{
		GameObject warRewardsPopup = GetPopup("Guild War Gem Rewards");
        warRewardsPopup.GetComponent<GuildWarsGemRewards>().Display(guild);
	}

	/// <summary>
	/// Closes the panel without fading and sets the leagues popup to call DisplayBack when it
	/// closes.
	/// </summary>
	public void ShowGuildBuckets()
	{
		GuildLeaguesPopupBehaviour leaguesPopup = GetPopup("Guild Leagues").GetComponent<GuildLeaguesPopupBehaviour>();
		CloseWithoutFading();
		leaguesPopup.OnCloseEvent = DisplayBack;
        leaguesPopup.Display();
	}

	/// <summary>
	/// Reopens the last page without refresh, so a cached guild is shown without a new request.
	/// </summary>
	public void DisplayBack()
	{
		Display(activePage, false);
	}
}
