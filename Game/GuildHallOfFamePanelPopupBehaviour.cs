/*
 * Shows a ranking of guilds in a popup. The list is fetched from the server for a global or a
 * national scope and sorted by crowns or by war score. Display resets the panel to global and
 * crowns, and the first fetch starts only once the panel's opening transition ends; until then
 * Update keeps the list camera aligned. Each server reply refills the scroll list, reusing
 * existing rows, adding or removing rows to match, and queuing emblem downloads whose callback
 * swaps placeholder sprites for real icons. The scope and sort buttons change the shared
 * RankingType, RankingOrder and CountryId fields and fetch again, while the other buttons close
 * this popup and open a sibling one.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class GuildHallOfFamePanelPopupBehaviour : GenericPopupBehaviour
{
	public UIScrollList selectableList;
	
	public UIButton ButtonGeneral;
	public UIButton ButtonLeague;
	public UIButton ButtonGuilds;
	
	public UIButton ButtonGlobal;
	public UIButton ButtonNational;
	public SpriteText NationLabel;
	public UIButton ButtonSort;
	public SpriteText SortButtonText;
	public SpriteText SortHeaderText;

    /// <summary>
    /// Scope, sort order and country are sent with every fetch. CountryId is learned from the
    /// player's own guild row in a reply, and after Display ButtonNational is enabled only by a
    /// reply that contains that row.
    /// </summary>
    private HallOfFameDataRequest.RankingType RankingType;
	private HallOfFameDataRequest.RankingOrder RankingOrder;
	private int CountryId;
	
	public GameObject ListItemPrefab;
	public GameObject LoadingMessage;
	
	/// <summary>
	/// True from Display until the opening transition ends; while it is set, Update realigns the
	/// list camera every frame.
	/// </summary>
	private bool AdaptCameras;
	
	/// <summary>
	/// Emblem frame for each row, keyed by row index. FillInItem fills it, and it is read when a
	/// downloaded icon holder replaces a row's placeholder.
	/// </summary>
	private Dictionary<int,int> icons = new Dictionary<int, int>();
	
	#region initialization

    public void Start()
    {
		// The list stays hidden until a successful reply in
		// OnGuildHallOfFameDataRequestCompleteHandler activates it.
		selectableList.gameObject.SetActive(false);
		selectableList.repositionOnEnable = false;
		
		ButtonLeague.AddValueChangedDelegate( OnLeaguesButton );
		ButtonGeneral.AddValueChangedDelegate( OnGeneralButton );
		ButtonGlobal.SetValueChangedDelegate( OnGlobalButton );
		ButtonNational.SetValueChangedDelegate( OnNationalButton );
		ButtonSort.SetValueChangedDelegate( OnSortButton );
		
		base.Start();
    }

    public void Display()
    {
		if ( GameManager.Instance.notificationManager.IsScreenEmpty() == false)
		{
            // there is a blocking popup behind, don't show this one (example: player retires from war, or war victory/defeat for attacker and gets notified when war is over)
            return;
		}

		//show loading
		ButtonGeneral.controlIsEnabled = true;//activate general button
		ButtonLeague.controlIsEnabled = true;//activate league button
		// The guild button is disabled because it is the tab for the page already shown.
		ButtonGuilds.controlIsEnabled = false;
		
		RankingType = HallOfFameDataRequest.RankingType.Global;
		RankingOrder = HallOfFameDataRequest.RankingOrder.Crowns;
		SortButtonText.Text = "{show_warscore}";
		SortHeaderText.Text = "{crowns}";
		// Both scope buttons start disabled: Global because it is the active scope, and National
		// because no country is known until a reply contains the player's guild.
		ButtonGlobal.controlIsEnabled = false;
		ButtonNational.controlIsEnabled = false;
		NationLabel.Text = "...";
		CountryId = 0;
		
		LoadingMessage.SetActive(true);
		selectableList.gameObject.SetActive(false);
		
		AdaptCameras = true;
		// The fetch is deferred to PanelTransitionEnd, which runs when the panel's transition
		// finishes. The delegate is temporary, so each Display registers it afresh.
		GetComponent<UIPanel>().AddTempTransitionDelegate(PanelTransitionEnd);
		
		base.Display();		
    }
	
	public override void Close()
	{
		selectableList.gameObject.SetActive(false);
		base.Close ();
	}
	
	#endregion
	
	#region update
	
	public void Update()
	{
		if ( ! isVisible )
            return;
		
		//adapt the container of the collection list
		//we change the list container size and its camera, so it's centered exactly where it has to be
		if( AdaptCameras )
		{
			Device.AdjustListCameraToDestination( Device.GetCamera( Device.Cameras.List ), selectableList );
		}
		
        base.Update();
	}
	#endregion
	
	#region leaguelist
	/// <summary>
	/// Counts fetches. Each request captures its own number, and its reply is handled only if no
	/// newer fetch has started since. Example: tapping sort twice quickly issues requests 1 and 2,
	/// and the reply to 1 is dropped because the counter is already 2.
	/// </summary>
	private int guildHallOfFameRequestId;
	public void LoadGuildHallOfFame() {
		int requestId = ++guildHallOfFameRequestId;
		GameManager.Instance.GetNetworkManager().GetGuildHallOfFame( req => { if( requestId == guildHallOfFameRequestId ) OnGuildHallOfFameDataRequestCompleteHandler( req ); }, RankingType, RankingOrder, GameManager.GetPlayerData().gid, CountryId );
	}
	
	public void PanelTransitionEnd( UIPanelBase panel, EZTransition transition )
	{
		AdaptCameras = false;
		Device.AdjustListCameraToDestination( Device.GetCamera( Device.Cameras.List ), selectableList );
		
		LoadGuildHallOfFame();
	}
	
	public void OnGuildHallOfFameDataRequestCompleteHandler(HallOfFameDataRequest req) {
		// Replies are ignored when the popup object is inactive or the request failed; on failure
		// the loading message stays in place.
		if( gameObject.activeSelf && req.Result == Request.ResultType.Success) {
			LoadingMessage.SetActive(false);
			selectableList.gameObject.SetActive(true);
			
			List<HallOfFameDataRequest.GuildHallOfFameItem> guilds = HallOfFameDataRequest.GuildHallOfFameItem.listFromString(req.ServerResponse, GameManager.GetPlayerData().gid);
            // Finding the player's guild in the reply sets CountryId for later national fetches.
            // The National button is enabled only when National is not already the active scope.
            bool found = false;
            for (int i = 0; i < guilds.Count; i++)
            {
                if (guilds[i].id == GameManager.GetPlayerData().gid)
                {
                    if (RankingType != HallOfFameDataRequest.RankingType.National)
                        ButtonNational.controlIsEnabled = true;

                    //if our own guild is in the list, then our guild has a country associated
                    CountryId = guilds[i].country;
                    NationLabel.Text = "{country_" + CountryId.ToString() + "}";
                    found = true; break;
                }
            }
            // When the player's guild is not in the reply, CountryId keeps its previous value,
            // which is 0 right after Display.
            if (!found) NationLabel.Text = "{ranking_local}";
			// Existing rows are refilled in place first. The number of rows reused is the smaller
			// of the reply size and the current row count.
			for(int i = 0; i < guilds.Count && i < selectableList.Count; i++) {
				GameObject listItem = selectableList.GetItem(i).gameObject;
				FillInItem( guilds[i], listItem, i );
				
				if(guilds[i].id != -1) 
					RefreshIcon(guilds[i], listItem.transform);
			}
		
			if( guilds.Count > selectableList.Count ) {
				//create any remaining item
				for(int i = selectableList.Count; i < guilds.Count; i++) {
					GameObject listItem = Instantiate(ListItemPrefab) as GameObject;
					FillInItem( guilds[i], listItem, i );
					selectableList.AddItem(listItem);
					
					if(guilds[i].id != -1)
						RefreshIcon(guilds[i], listItem.transform);
				}
			} else if ( selectableList.Count > guilds.Count ) {
				// Rows are removed from the end backwards so lower indexes stay valid while the
				// list shrinks. Example: 12 rows and 10 guilds remove index 11, then index 10.
				for(int i = selectableList.Count - 1; i >= guilds.Count; i--) {
					//remove any remaining item
					selectableList.RemoveItem( i, true );
				}
			}
		}
	}

	/// <summary>
	/// Rows with id -1 show only the Dots child on a fully transparent background. Every other row
	/// shows Data with rank, name, members and the score that matches the current RankingOrder.
	/// </summary>
	private void FillInItem( HallOfFameDataRequest.GuildHallOfFameItem item, GameObject listItem, int index ) {
		Transform dataRoot = listItem.transform;
		dataRoot.FindChild("Dots").gameObject.SetActive( item.id == -1 );
		dataRoot.FindChild("Data").gameObject.SetActive( item.id != -1 );
					
		if( item.id != -1 )
		{
			// if guild is ours then highlight it
			if( item.id == GameManager.GetPlayerData().gid ) {
				listItem.GetComponent<PackedSprite>().Color = new Color(0.5f, 1f, 0.5f);
			} else {
				listItem.GetComponent<PackedSprite>().Color = new Color(1f, 1f, 1f, 1f);
			}
			
			// A nonzero playerGuildRank is shown as is; otherwise the position in the reply is
			// used, so index 0 shows 1.
			dataRoot.FindChild("Data/Rank").GetComponent<SpriteText>().Text = (item.playerGuildRank != 0 ? item.playerGuildRank.ToString() : ( index + 1 ).ToString());
			
			dataRoot.FindChild("Data/Name").GetComponent<SpriteText>().Text = item.name;
			dataRoot.FindChild("Data/Members").GetComponent<SpriteText>().Text = item.members + "/" + item.membersMax;
            
            // Crowns and Warscore are mutually exclusive
			if ( RankingOrder == HallOfFameDataRequest.RankingOrder.Crowns ) {
				dataRoot.FindChild("Data/CrownsIcon").gameObject.SetActive(true);
				dataRoot.FindChild("Data/Crowns").GetComponent<SpriteText>().Text = item.crowns.ToString();
				SetProperProgressIcon( listItem, item.progressCrowns );
			}
			else {
				dataRoot.FindChild("Data/CrownsIcon").gameObject.SetActive(false);
				dataRoot.FindChild("Data/Crowns").GetComponent<SpriteText>().Text = item.warscore.ToString();
				SetProperProgressIcon( listItem, item.progressWarscore );
			}
			
			// The guild id is carried in the button's Data so OnDetailsButton can open that guild
			// without looking up the row.
			UIButton detailsButton = dataRoot.FindChild("Data/Details").GetComponent<UIButton>();
			detailsButton.SetValueChangedDelegate(OnDetailsButton);
			detailsButton.Data = item.id;
			
			// Stored per index so the emblem can be applied once the icon holder for this row
			// finishes downloading.
			icons[index] = item.emblemId;	
		} else {
			listItem.GetComponent<PackedSprite>().Color = new Color(0f, 0f, 0f, 0f);
		}
		
		if( ! listItem.activeSelf ) {
			listItem.SetActive( true );
		}
	}
	
	/// <summary>
	/// Hides the blue stripe and both arrows of the row and empties its progress text.
	/// </summary>
	public void SetProperProgressIcon(GameObject listItem, int progress)
	{
		listItem.transform.FindChild("Data/BlueStripe").gameObject.SetActive(false);
		listItem.transform.FindChild("Data/GreenArrow").gameObject.SetActive(false);
		listItem.transform.FindChild("Data/RedArrow").gameObject.SetActive(false);
		SpriteText progressText= listItem.transform.FindChild("Data/Progress").GetComponent<SpriteText>();
		progressText.Text = "";
    }

    public void OnIconHolderDownloadedGuildHallOfFame(GameObject placeholder, GameObject iconHolder) {
		
		// Called by the resource manager after an icon holder download. It does nothing once the
		// popup is hidden or the list is gone.
		if( ! isVisible || selectableList == null ) {
			return;
		}
		
		for(int i = 0; i < selectableList.Count; i++) {
			
			
			GameObject listItem = selectableList.GetItem(i).gameObject;
			
			if(listItem  == null) {
				return;
			}
			
			Transform dataRoot = listItem.transform.FindChild("Data");
			
			Transform icon = dataRoot.FindChild("Sprite");
			
			// Only the row whose Data/Sprite is the registered placeholder is changed. The clone
			// is parented under Data and added to the row container so the list treats it as part
			// of the row.
			if( icon && icon.gameObject == placeholder ) {
				GameObject spawn = Instantiate( iconHolder ) as GameObject;
				Transform t = spawn.transform;
				t.parent = dataRoot;
				listItem.GetComponent<UIListItemContainer>().AddChild(spawn);
				
				Transform placeholderTransform = placeholder.transform;
				t.localPosition = placeholderTransform.localPosition;
				t.localScale = placeholderTransform.localScale;
				//setting proper icon
				t.FindChild("Icon").GetComponent<PackedSprite>().SetFrame(icons[i]);
				
				// remove to avoid changes being propagated to the prefab
				placeholderTransform.parent = null;
				listItem.GetComponent<UIListItemContainer>().RemoveChild(placeholder);
				// Once the placeholder is destroyed, the next RefreshIcon for this row finds no
				// Data/Sprite and sets the frame on IconHolder(Clone) directly.
				Destroy(placeholder);
				break;
			}
		}
	}
	
	/// <summary>
	/// Called only for rows with a real guild id. It chooses between queuing a download and
	/// updating an icon that was already swapped in.
	/// </summary>
	private void RefreshIcon(HallOfFameDataRequest.GuildHallOfFameItem item, Transform itemTransform) {
		// Load icon
		Transform iconPlaceholder = itemTransform.FindChild("Data/Sprite");
		
		if( iconPlaceholder != null ) //if new, the icon is a placeholder that needs to be swapped with a real one
			GameManager.Instance.resourceManager.RegisterSpriteToUpdate( iconPlaceholder.gameObject, "IconHolder", OnIconHolderDownloadedGuildHallOfFame );
		else //if it was in the list, then only the frame has to be updated
			itemTransform.FindChild("Data/IconHolder(Clone)/Icon").GetComponent<PackedSprite>().SetFrame(item.emblemId);
	}
	#endregion
	


	#region callbacks
	private void SelectRankingType(HallOfFameDataRequest.RankingType rankingType)
	{
		RankingType = rankingType;
		// The button for the active scope is disabled so it reads as selected; the other one stays
		// clickable.
		ButtonGlobal.controlIsEnabled = rankingType != HallOfFameDataRequest.RankingType.Global;
		ButtonNational.controlIsEnabled = rankingType != HallOfFameDataRequest.RankingType.National;
		LoadGuildHallOfFame();
	}
	
	public void OnGlobalButton(IUIObject obj)
	{
		SelectRankingType(HallOfFameDataRequest.RankingType.Global);
	}
	
	public void OnNationalButton(IUIObject obj)
	{
		SelectRankingType(HallOfFameDataRequest.RankingType.National);
	}
	
	/// <summary>
	/// Toggles between crowns and war points, swaps the button and column captions to match, and
	/// fetches again. FillInItem reads RankingOrder to pick which score each row shows.
	/// </summary>
	public void OnSortButton(IUIObject obj)
	{
		if (RankingOrder == HallOfFameDataRequest.RankingOrder.Crowns)
		{
			RankingOrder = HallOfFameDataRequest.RankingOrder.WarPoints;
			SortButtonText.Text = "{show_crowns}";
			SortHeaderText.Text = "{war_score}";
		}
		else
		{
			RankingOrder = HallOfFameDataRequest.RankingOrder.Crowns;
			SortButtonText.Text = "{show_warscore}";
			SortHeaderText.Text = "{crowns}";
		}
		LoadGuildHallOfFame();
	}
	
	public void OnDetailsButton(IUIObject obj)
	{
		// Hides the list and closes without a fade before opening the guild detail popup. The id
		// comes from the Data set in FillInItem, and passing GuildHoF makes that popup reopen this
		// one when it closes.
		selectableList.gameObject.SetActive(false);
		CloseWithoutFading();
		GuildJoinPanelPopupBehaviour guildPopup = GenericPopupBehaviour.GetPopupWithoutActivation("Guild Join Panel").GetComponent<GuildJoinPanelPopupBehaviour>();
		guildPopup.Display( (int)obj.gameObject.GetComponent<UIButton>().Data, GuildJoinPanelPopupBehaviour.From.GuildHoF );
	}
	
	public void OnLeaguesButton(IUIObject obj)
	{
		// Same hand-off as OnDetailsButton, but to the league popup.
		selectableList.gameObject.SetActive(false);
		CloseWithoutFading();
		LeaguesPopupBehaviour leaguePopup = GenericPopupBehaviour.GetPopupWithoutActivation("League Panel").GetComponent<LeaguesPopupBehaviour>();
		leaguePopup.Display();
	}

	public void OnGeneralButton(IUIObject obj)
	{
		// Same hand-off as OnDetailsButton, but to the general hall of fame popup.
		selectableList.gameObject.SetActive(false);
		CloseWithoutFading();
		HallOfFamePanelPopupBehaviour hallOfFamePopup = GenericPopupBehaviour.GetPopupWithoutActivation("Hall Of Fame Panel").GetComponent<HallOfFamePanelPopupBehaviour>();
		hallOfFamePopup.Display();
	}
	#endregion
}
