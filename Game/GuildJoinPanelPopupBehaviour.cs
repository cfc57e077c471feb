/*
 * Shows one guild's details and member list in a popup and lets the player ask to join it. Display
 * records the guild id and the popup it was opened from, then starts the guild data request. On
 * reply, the guild fields, the member list and the join button's visibility are updated; a
 * coroutine fills the list in batches of five. The emblem starts as a placeholder that is swapped
 * for a downloaded icon holder, and its frame is set by whichever of the download or the data
 * reply arrives last. Closing reopens the popup named by fromCase, and a successful join updates
 * the local player data and opens the guild lobby.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using SOLNOZO.Model;

public class GuildJoinPanelPopupBehaviour : GenericPopupBehaviour
{
	public UIScrollList selectableList;
	
	public UIButton JoinGuildButton;
	public SpriteText Members;
	public PackedSprite Emblem;
	public PackedSprite EmblemIcon;
	public SpriteText Title;
	public SpriteText MinCrowns;
	public SpriteText Private;
	public SpriteText PrivateLabel;
	public GameObject ListItemPrefab;
	
	/// <summary>
	/// Last loaded guild. It is kept after the popup closes so the parameterless Display can reopen
	/// it.
	/// </summary>
	private SOLNOZO.Model.Guild guild;
	private int guildId;
	
	public GameObject loading;
	private bool AdaptCameras;
	
	/// <summary>
	/// Where this popup was opened from; Close uses it to choose which popup to show next.
	/// </summary>
	private GuildJoinPanelPopupBehaviour.From fromCase;

	public void Start()
    {
		JoinGuildButton.AddValueChangedDelegate( OnJoinGuildButton );
		base.Start();
    }
	
	public void Display()
	{
		// Reopens the last loaded guild with its original origin. It does nothing if no guild data
		// has arrived yet.
		if(guild != null)
		{
			Display(guild.Id, this.fromCase);
		}
	}
	
	public void Display( int guildId, GuildJoinPanelPopupBehaviour.From fromCase )
    {
		loading.SetActive(true);
		this.fromCase = fromCase;
		this.guildId = guildId;
		
		AdaptCameras = true;
		GetComponent<UIPanel>().AddTempTransitionDelegate(PanelTransitionEnd);
		
		Members.Text = string.Empty;
		Title.Text = string.Empty;
		// Only the currency symbol is shown until the data reply fills in the minimum.
		MinCrowns.Text = string.Empty + SOLNOZO.Model.WorldStats.GetCurrencyCharacter( ShopStats.Currency.Crowns );
		Private.Text = string.Empty;
		PrivateLabel.Text = string.Empty;
		
		JoinGuildButton.controlIsEnabled = true;
		
		base.Display();		
		
		LoadMembers();
		
		// The download is registered again on each Display until InitEmblemInGuildJoin has swapped
		// the placeholder and set EmblemIcon.
		if(EmblemIcon == null)
			GameManager.Instance.resourceManager.RegisterSpriteToUpdate(Emblem.gameObject, "IconHolder", InitEmblemInGuildJoin);
	}
	
	public override void Close()
    {
		CloseAndClearList();
		
		// GuildHoF reopens the guild ranking, and Season, Wars and Search open the matching Guild
		// Panel page. ExpeditionRanking matches no branch, so nothing further is displayed.
		if (fromCase == GuildJoinPanelPopupBehaviour.From.GuildHoF)
		{
			GuildHallOfFamePanelPopupBehaviour hallOfFamePopup = GenericPopupBehaviour.GetPopupWithoutActivation("Guild Hall Of Fame Panel").GetComponent<GuildHallOfFamePanelPopupBehaviour>();
			hallOfFamePopup.Display();
		}
		else
		{
			GuildPanelPopupBehaviour guildPopup = GenericPopupBehaviour.GetPopupWithoutActivation("Guild Panel").GetComponent<GuildPanelPopupBehaviour>();
			if (fromCase == GuildJoinPanelPopupBehaviour.From.GuildSeason)
			{
				guildPopup.Display(GuildPanelPopupBehaviour.Page.Season, false);
			}
			else if (fromCase == GuildJoinPanelPopupBehaviour.From.GuildWars)
			{
				guildPopup.Display(GuildPanelPopupBehaviour.Page.War, false);
			}
			else if (fromCase == GuildJoinPanelPopupBehaviour.From.GuildSearch)
			{
				guildPopup.Display(GuildPanelPopupBehaviour.Page.Guilds, true);
			}
		}
    }

    /// <summary>
    /// Clears rows and closes without reopening the origin popup. Joining uses it because the next
    /// screen is chosen elsewhere.
    /// </summary>
    public void CloseAndClearList()
    {
        ((UIScrollList)selectableList).ClearList(true);
        base.Close();
    }
	
	/// <summary>
	/// Replaces the Emblem placeholder with a clone of the downloaded icon holder, copying
	/// position, scale and layer so the clone renders where the placeholder did.
	/// </summary>
	public void InitEmblemInGuildJoin(GameObject placeholder, GameObject iconHolder)
	{
		if( ! isVisible ) {
			return;
		}
		
    	GameObject spawn = Instantiate( iconHolder ) as GameObject;
    	spawn.transform.parent = transform;
		spawn.transform.localPosition = placeholder.transform.localPosition;
		spawn.transform.localScale = placeholder.transform.localScale;
		spawn.gameObject.layer = placeholder.gameObject.layer;
		// The first child's layer is set separately because a GameObject's layer does not
		// propagate to its children.
		spawn.transform.GetChild(0).gameObject.layer = placeholder.gameObject.layer;
		EmblemIcon = spawn.transform.GetChild(0).GetComponent<PackedSprite>();
		
		if(guild != null) {
			EmblemIcon.SetFrame(guild.EmblemId );
		}
		
		// Afterwards Emblem and EmblemIcon refer to the clone, and a non-null EmblemIcon stops
		// later Displays from registering the download again.
		Emblem.transform.parent = null;
		Destroy( Emblem.gameObject );
		Emblem = spawn.GetComponent<PackedSprite>();
	}
	#region update
	public void Update()
	{		
		//adapt the container of the collection list
		//we change the list container size and its camera, so it's centered exactly where it has to be
		if( AdaptCameras )
		{
			Device.AdjustListCameraToDestination( Device.GetCamera( Device.Cameras.List ), selectableList );
		}
		
        base.Update();
	}
	#endregion
	
	#region guild
	
	public void DisplayGuildInfo()
    {
		if (guild == null)
            return;

			
        Members.Text = guild.MembersCount + "/" + guild.MaxMemberCount;
		
        Title.Text = guild.Name;

        // Minimum crowns turn red when the player has fewer crowns than the guild requires.
        if(GameManager.GetPlayerData().GetCrowns() < guild.MinCrowns)
        {
            MinCrowns.Text = "[#ff0000]" + guild.MinCrowns + "[#ffffff] "
						+ SOLNOZO.Model.WorldStats.GetCurrencyCharacter( ShopStats.Currency.Crowns );
        }
        else
        {
            MinCrowns.Text = guild.MinCrowns + " " + SOLNOZO.Model.WorldStats.GetCurrencyCharacter( ShopStats.Currency.Crowns );
        }

        Private.Text = (guild.PrivateGuild == false) ? "[#aed024]{guildjoin_free_to_join}" : "[#fcb84b]{Guild_Join_requires_confirm}";
        PrivateLabel.Text = (guild.PrivateGuild == false) ? "{guildjoin_public}" : "{create_guild_private_title}";
    }

    public void LoadMembers() 
	{
		GameManager.Instance.GetNetworkManager().GetGuildData(guildId, OnGuildDataRequestCompleteHandler);
	}
    public void OnGuildDataRequestCompleteHandler(GuildDataRequest req) {
        if(req.Result == Request.ResultType.Success) {
            // Stored before the active check, so the data is kept even if the popup closed before
            // the reply arrived.
            guild = req.GuildData;
			
			
			if(!gameObject.activeSelf || !gameObject.activeInHierarchy)
				return;
			
			this.StartSecureCoroutine(FillList());
			
			DisplayGuildInfo();
			
            // The level is shifted down by one to index the first donation stats table. Example:
            // level 3 reads entry 2, whose value is compared with the member count below.
            int guildSizeDonationsLevel = guild.guildSizeDonationsLevel - 1;

				
			// The join button is hidden when that value is at or below the member count, when the
			// player already has a guild id above 0, when the player lacks the minimum crowns, or
			// when the guild house is at level 1 or lower.
			if(WorldStats.GetInstance ().GetGuildDonationStats()[0][guildSizeDonationsLevel].GetValue() <= guild.Members.Count || GameManager.GetPlayerData().gid > 0 || guild.MinCrowns > GameManager.GetPlayerData().GetCrowns() || GameManager.GetPlayerData().guildHouse.GetLevel() <= 1) 
			{
				JoinGuildButton.Hide(true);
			} 
			else 
			{
				JoinGuildButton.Hide(false);
			}

			//update the emblem when the server sends the data
			
			if(EmblemIcon != null) EmblemIcon.SetFrame(guild.EmblemId);
        } else {
           	// On failure the popup closes back to its origin and a not-found notice is queued.
           	Close(); 
			ImportantGameObjectHolder.notificationPanel.AddText("{notification_guildnotfound}", null);
        }
    }
	
	/// <summary>
	/// Sorts members by crowns, highest first, so each rank is the list position plus one, then
	/// builds one row per member.
	/// </summary>
	public IEnumerator FillList()
	{
		guild.Members.Sort(delegate (SOLNOZO.Model.Guild.Member x, SOLNOZO.Model.Guild.Member y) { return y.crowns.CompareTo(x.crowns); });
		
		loading.SetActive(false);
		
		((UIScrollList)selectableList).ClearList(true);
		
		for(int i = 0; i < guild.Members.Count; i++)
		{
			GameObject listItem = Instantiate(ListItemPrefab) as GameObject;
            SpriteText rank = listItem.transform.FindChild("Rank").GetComponent<SpriteText>();
			SpriteText crowns = listItem.transform.FindChild("Crowns").GetComponent<SpriteText>();
			SpriteText name = listItem.transform.FindChild("Name").GetComponent<SpriteText>();
			SpriteText level = listItem.transform.FindChild("Level").GetComponent<SpriteText>();
			rank.Text = (i + 1).ToString();
			crowns.Text = guild.Members[i].crowns.ToString();
			name.Text = guild.Members[i].name;
			// Role 1 tints the name gold, and role -1 shows the pending text in the Level field.
			// Other roles leave both as they are in the prefab.
			if(guild.Members[i].guildRole == 1)//leader
				name.SetColor(new Color(1, 245/255f, 104/255f, 1));
			if(guild.Members[i].guildRole == -1) {//pending
				level.gameObject.SetActive(true);
				level.Text = "{guildjoin_pending}";
			}
			
			UIButton details = listItem.transform.FindChild("Details").GetComponent<UIButton>();
			
			details.AddValueChangedDelegate( OnDetailsButton );
			
			details.Data =  guild.Members[i].id ;
			
			// A league type of -1 hides the icon. Otherwise the frame index is 6 minus the type,
			// so type 2 selects 4.
			if((guild.Members[i] as SOLNOZO.Model.Guild.Member).leagueType != -1) {
				listItem.transform.FindChild("LeagueIcon").GetComponent<PackedSprite>().Hide( false );
				listItem.transform.FindChild("LeagueIcon").GetComponent<PackedSprite>().SetFrame(0,6-guild.Members[i].leagueType);	
			}else
			{
				listItem.transform.FindChild("LeagueIcon").GetComponent<PackedSprite>().Hide( true );
			}
			
			( selectableList as UIScrollList ).AddItem(listItem);
			// The coroutine pauses after every fifth row: 0.5 s after the first five (i is 4),
			// then 0.05 s after each later batch (i is 9, 14, ...).
			if( (i+1) % 5 == 0 ) {
				//wait to not freeze the scroll list
				yield return new WaitForSeconds((i>5?0.05f:0.5f));
			}
		}
	}
	#endregion
	
	#region callbacks
	/// <summary>
	/// The member id that FillList placed in Data is passed, together with this panel, to the
	/// player details popup.
	/// </summary>
	public void OnDetailsButton(IUIObject obj)
	{
        selectableList.ClearList(true);
		CloseWithoutFading(); // the popup we're opening has a transition)
		
		PlayerDetailsPopupBehaviour playerPopup = GenericPopupBehaviour.GetPopupWithoutActivation("Player Details Panel").GetComponent<PlayerDetailsPopupBehaviour>();
		playerPopup.Display((int)obj.gameObject.GetComponent<UIButton>().data, this);
	}
	
	public void OnJoinGuildButton(IUIObject obj)
	{
		
		// Returns if the component has been destroyed or the guild data has not loaded yet.
		if(this == null || this.guild == null)
			return;
			
		// Disabled before sending so this button does not send the join request twice.
		JoinGuildButton.controlIsEnabled = false;
		
		GameManager.Instance.GetNetworkManager().JoinGuild(guild.Id, OnJoinGuildRequestCompleteHandler);
		
		// we go back to the lobby to avoid displaying the 'no guild' panel when pending for approval.
        CloseAndClearList();
		// the fade at -3.5 will prevent the click outside behaviour like closing popups.
		MapManager.FadeBlackBackground( -1, 0.6f, 0.2f, -3.5f, -1, 1, true, "{guildjoin_wait_for_server_response}" );
	}
	
    public void OnJoinGuildRequestCompleteHandler(GuildDataRequest req)
    {
		MapManager.FadeBlackBackground(-1, 0.6f, 0.2f, -3.5f, -1, 0, false,""); // disable black fading

        if (req.Result == Request.ResultType.Success)
        {
			// With fromCase set to GuildSearch, a later Close of this popup opens the Guild Panel
			// search page.
			fromCase = GuildJoinPanelPopupBehaviour.From.GuildSearch;

            // Public guilds report the join with the guild name, and private ones report that the
            // application was sent. Both buttons confirm through OnMessageConfirmed.
            MessagePopupBehaviour.DisplayMessage(
                "{success}",
                (guild.PrivateGuild == false) ? "{message_guildjoined_text}" + "\n" + guild.Name : "{message_applicationsent_text}", //sending to call for approval
                "{ok}",
                OnMessageConfirmed,
                OnMessageConfirmed
            );
        }
        else
        {
            MessagePopupBehaviour.DisplayMessage("{Error}!", "{message_cantjoinguild_text}", "{ok}");
        }
    }
	
	public void OnMessageConfirmed(IUIObject obj)
	{
        MessagePopupBehaviour.Dismiss();
		//we've joined the guild! let's change the panel to display the guild.

		var player = GameManager.GetPlayerData();
		// Updates the local player data directly: gid becomes this guild, and the role is 0 for a
		// public guild or -1 (pending) for a private one.
		player.gid = this.guild.Id;
		player.guildRole = guild.PrivateGuild == false ? 0 : -1;
		player.ApplyWarPenalty();

		GuildPanelPopupBehaviour guildPopup = GenericPopupBehaviour.GetPopupWithoutActivation ("Guild Panel").GetComponent<GuildPanelPopupBehaviour> ();
		guildPopup.Display(GuildPanelPopupBehaviour.Page.Lobby, true);
		// Guild chat is connected only if a chat panel exists.
		ChatPanel chatPanel = ChatPanel.FindChatPanel();
		if (chatPanel != null) {
			chatPanel.ConnectGuild();
		}
		
		guildPopup.Display(GuildPanelPopupBehaviour.Page.Lobby, true);
	}
	
	public void PanelTransitionEnd( UIPanelBase panel, EZTransition transition )
	{
		// Final camera alignment once the opening transition ends. No fetch starts here because
		// Display has already started it.
		AdaptCameras = false;
		Device.AdjustListCameraToDestination( Device.GetCamera( Device.Cameras.List ), selectableList );
	}
	#endregion

	/// <summary>
	/// Origins of this popup, with int values 0 to 4 in declaration order.
	/// </summary>
	public enum From : int {
		GuildSearch,
		GuildHoF,
		GuildSeason,
		GuildWars,
		ExpeditionRanking,
	}
}
