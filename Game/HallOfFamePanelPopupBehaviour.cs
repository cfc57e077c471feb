/*
 * Shows a ranked list of players fetched from the server and keeps it in step with the local
 * player's current crowns. Display prepares the panel and hooks PanelTransitionEnd. That callback
 * ends the per-frame camera adjustment done in Update and requests the global ranking. The ranking
 * buttons go through SelectRankingType to LoadHallOfFame, whose callback reaches
 * OnHallOfFameDataRequestCompleteHandler only for the newest request. The handler moves the
 * player's entry with RepositionPlayerIfExist, then reuses, adds or removes list rows, filling
 * each through FillInItem and RefreshIcon. Guild emblems arrive later, and guildEmblemIDs, keyed
 * by row index, lets OnIconHolderDownloadedHallOfFame fill the matching row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/** Main behavior for the hall of fame panel.
	Loads the rankings from the server and fills the scroll list with them. The buttons at the bottom of the
	screen switch between global, national and friends rankings or open the league and guild panels.
*/
public class HallOfFamePanelPopupBehaviour:GenericPopupBehaviour
{
	/// <summary>
	/// Leaderboard key used both to submit the player's crowns in Start and to open the leaderboard
	/// in ShowGoogleLeaderboard.
	/// </summary>
	private const string LEADERBOARD_CROWNS_GOOGLE_ID = "LEADERBOARD_ID_PLACEHOLDER";

	public UIScrollList selectableList;
	public UIButton ButtonGeneral;
	public UIButton ButtonLeague;
	public UIButton ButtonGuilds;
	public UIButton ButtonGlobal;
	public UIButton ButtonLocal;
	public UIButton ButtonFriends;
    public SpriteText LocaleLabel;
    public GameObject ListItemPrefab;
    public GameObject LoadingMessage;

	/// <summary>
	/// True only while the panel's opening transition runs, and Update re-aligns the list camera
	/// every frame while it is set.
	/// </summary>
	bool AdaptCameras;
	public UIButton googleAchievementsButton;

    /// <summary>
    /// Guild emblem frame per list row index, written by FillInItem and read by the emblem download
    /// callback, which receives only the placeholder object and so looks up the row's emblem here.
    /// </summary>
    private Dictionary<int, int> guildEmblemIDs = new Dictionary<int, int>();
	/// <summary>
	/// Counter of issued ranking requests; a response is applied only if its id still equals this
	/// value, so a late reply for a previously selected tab is dropped.
	/// </summary>
	private int hallOfFameRequestId;
	// Use this for initialization
	public void Start()
	{
		// The list stays hidden until a ranking response arrives and
		// OnHallOfFameDataRequestCompleteHandler shows it.
		selectableList.gameObject.SetActive(false);
        selectableList.repositionOnEnable = false;

		// League and guild buttons add their delegate, while the three ranking buttons replace any
		// existing one with Set.
		ButtonLeague.AddValueChangedDelegate(OnLeaguesButton);
		ButtonGuilds.AddValueChangedDelegate(OnGuildsButton);
		ButtonGlobal.SetValueChangedDelegate(OnGlobalButton);
		ButtonLocal.SetValueChangedDelegate(OnLocalButton);
		ButtonFriends.SetValueChangedDelegate(OnFriendsButton);

		base.Start();

		// The leaderboard button calls ShowGoogleLeaderboard by method name on this behaviour and
		// starts hidden; Display shows it only when the social platform is linked.
		if (googleAchievementsButton != null)
		{
			UIButton button = googleAchievementsButton.GetComponent<UIButton>();
			if (button)
			{
				button.methodToInvoke = "ShowGoogleLeaderboard";
				button.scriptWithMethodToInvoke = this;
			}
			googleAchievementsButton.gameObject.SetActive(false);
		}

		//Update google leaderboard value
		if (GameManager.GetPlayerData() != null)
		{
			// Submits the player's current crown count each time Start runs, provided player data
			// is loaded.
			GooglePlayGameServices.SetLeaderboardValue(LEADERBOARD_CROWNS_GOOGLE_ID, GameManager.GetPlayerData().GetCrowns());
		}
	}

	/** This function is called when the hall of fame panel is to be displayed. The rankings are loaded from the
		server once the panel transition has ended.
	*/
	public void Display()
	{
		// Returns without showing anything while another notification occupies the screen.
		if (!GameManager.Instance.notificationManager.IsScreenEmpty())
		{
			return;
		}
        // The general tab is the one being shown, so its button is disabled while the league and
        // guild buttons stay usable.
        ButtonGeneral.controlIsEnabled = false;

		ButtonLeague.controlIsEnabled = true;
		ButtonGuilds.controlIsEnabled = true;

		if (GameManager.Instance.SocialPlatformsManager != null && GameManager.Instance.SocialPlatformsManager.IsGALinked())
		{
			googleAchievementsButton.gameObject.SetActive(true);
		}
		else
		{
			googleAchievementsButton.gameObject.SetActive(false);
		}

        // The loading message takes the list's place until the response handler swaps them back.
        LoadingMessage.SetActive(true);
        selectableList.gameObject.SetActive(false);

		// Keeps the locale from its fourth character on; Substring throws if the locale is shorter
		// than three characters.
		LocaleLabel.Text = GameManager.GetLocaleNotEmpty().Substring(3);
		AdaptCameras = true;
        // Ranking data is requested only from PanelTransitionEnd, after the panel has finished
        // moving in.
        GetComponent<UIPanel>().AddTempTransitionDelegate(PanelTransitionEnd);
		
		base.Display();
	}
	
	public override void Close()
	{
        selectableList.gameObject.SetActive(false);
		base.Close();
	}

	public void Update()
	{
		if (AdaptCameras)
		{
			Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), selectableList);
		}
		base.Update();
	}
	


	// Helper function that initiates a communcation with the user's game server to grab information about
	// who is in the hall of fame. The request type used for the communication is different depending on
	// how the rankings should be displayed.
	public void LoadHallOfFame(HallOfFameDataRequest.RankingType rankingType)
	{
		// Pre-increment gives each call a new id captured by the closure; e.g. choosing Global
		// then Friends issues ids 1 and 2, and if the Global reply arrives last, its id 1 no
		// longer matches 2 and it is ignored.
		int requestId = ++hallOfFameRequestId;
        GameManager.Instance.GetNetworkManager().GetHallOfFame(req =>
		{
			if (requestId == hallOfFameRequestId)
			{
				OnHallOfFameDataRequestCompleteHandler(req);
			}
		}, rankingType);
	}

	void SelectRankingType(HallOfFameDataRequest.RankingType rankingType)
	{
		// Disables only the button of the ranking now selected, so it acts as the active tab while
		// the other two stay clickable.
		ButtonGlobal.controlIsEnabled = rankingType != HallOfFameDataRequest.RankingType.Global;
		ButtonLocal.controlIsEnabled = rankingType != HallOfFameDataRequest.RankingType.National;
		ButtonFriends.controlIsEnabled = rankingType != HallOfFameDataRequest.RankingType.Friends;

		LoadHallOfFame(rankingType);
	}

    public void PanelTransitionEnd(UIPanelBase panel, EZTransition transition)
    {
		// Clears the per-frame adjustment and aligns the camera once more at the panel's final
		// position before loading the default global ranking.
		AdaptCameras = false;
        Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), selectableList);

		SelectRankingType(HallOfFameDataRequest.RankingType.Global);
      }
      
	public void OnHallOfFameDataRequestCompleteHandler(HallOfFameDataRequest req)
	{
		// A failed request, or a reply arriving after the panel object was deactivated, leaves the
		// rows and the loading message as they were.
		if (gameObject.activeSelf && req.Result == Request.ResultType.Success)
		{
            LoadingMessage.SetActive(false);
            selectableList.gameObject.SetActive(true);

			List<HallOfFameDataRequest.PlayerHallOfFameItem> list = HallOfFameDataRequest.PlayerHallOfFameItem.listFromString(req.ServerResponse, GameManager.GetPlayerData().id);
			RepositionPlayerIfExist(ref list);

			// Existing rows are reused in place for as many entries as both the list and the
			// response have.
			for (int i = 0; i < list.Count && i < selectableList.Count; ++i)
			{
                GameObject item = selectableList.GetItem(i).gameObject;
			    FillInItem(list[i], item, i);
                RefreshIcon(list[i], item.transform);
			}

			if (list.Count > selectableList.Count)
			{
				// Extra entries get new rows from ListItemPrefab; each row is filled before
				// AddItem and gets its icon refreshed after it.
				for (int i = selectableList.Count; i < list.Count; ++i)
				{
                    GameObject newItem = Instantiate(ListItemPrefab) as GameObject;
					FillInItem(list[i], newItem, i);
					selectableList.AddItem(newItem);
					RefreshIcon(list[i], newItem.transform);
				}
			}
			else if (selectableList.Count > list.Count)
			{
				// Surplus rows are removed from the end downward, so every index still points at a
				// row when it is removed.
				for (int i = selectableList.Count - 1; i >= list.Count; --i)
				{
					selectableList.RemoveItem(i, true);
				}
			}
		}
	}

	/** This function's purpose is to populate the list with player data. It fills a list item with the
		hall of fame entry of one player, or with dots for a gap in the rankings.
	*/
	private void FillInItem(HallOfFameDataRequest.PlayerHallOfFameItem item, GameObject listItem, int index)
	{
        // An id of -1 marks a gap in the rankings, shown as a row of dots.
        if (item.id == -1) {
            FillItemDots(listItem);
        } else {
            FillItemData(item, listItem, index);
        }

        // Recorded for every row, gaps included, because emblem downloads finish later and are
        // matched back by row index.
        guildEmblemIDs[index] = item.guildEmblemId;
        // The player's own row is tinted light green, a gap row's background turns fully
        // transparent and other rows are white; rows are reused, so every branch must set the
        // colour.
        if (item.id == GameManager.GetPlayerData().id)
        {
            listItem.GetComponent<PackedSprite>().Color = new Color(0.5f, 1.0f, 0.5f);
        }
        else if (item.id == -1)
        {
            listItem.GetComponent<PackedSprite>().Color = new Color(0, 0, 0, 0);
        }
		else
		{
			listItem.GetComponent<PackedSprite>().Color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		}

        if (!listItem.activeSelf)
        {
            listItem.SetActive(true);
        }
    }

    private void FillItemData(HallOfFameDataRequest.PlayerHallOfFameItem item, GameObject listItem, int index) {
        Transform listItemTransform = listItem.transform;
        // Shows every child except Dots, undoing what FillItemDots hid if this row was last used
        // as a gap.
        for (int i = 0; i < listItemTransform.childCount; i++) {
            if (listItemTransform.GetChild(i).name == "Dots") {
                listItemTransform.GetChild(i).gameObject.SetActive(false);
            } else {
                listItemTransform.GetChild(i).gameObject.SetActive(true);
            }
        }

        // An empty rank falls back to the 1-based row position, e.g. index 4 shows 5;
        // RepositionPlayerIfExist empties the player's rank to get this.
        listItemTransform.FindChild("Rank").GetComponent<SpriteText>().Text = string.IsNullOrEmpty(item.playerRank) ? (index + 1).ToString() : item.playerRank;
        listItemTransform.FindChild("Crowns").GetComponent<SpriteText>().Text = item.crowns.ToString();
        listItemTransform.FindChild("PlayerName").GetComponent<SpriteText>().Text = item.name;
        listItemTransform.FindChild("GuildName").GetComponent<SpriteText>().Text = item.guildName;
        listItemTransform.FindChild("LevelStar/Level").GetComponent<SpriteText>().Text = item.level.ToString();
        SetProperProgressIcon(listItem, item.progress);

        UIButton viewDetailsButton = listItemTransform.FindChild("DetailsButton").GetComponent<UIButton>();
        // The button carries the player id in Data, which OnDetailsButton reads back to open that
        // player's details.
        viewDetailsButton.SetValueChangedDelegate(OnDetailsButton);
        viewDetailsButton.Data = item.id;
        
        PackedSprite leagueIcon = listItemTransform.FindChild("LeagueIcon").GetComponent<PackedSprite>();
        
        // League types above zero pick a frame counted down from 6, e.g. type 1 uses frame 5 and
        // type 5 uses frame 1; zero or less hides the icon.
        if (item.leagueType > 0) {
            leagueIcon.Hide(false);
            leagueIcon.SetFrame(0, 6 - item.leagueType);
        } else {
            leagueIcon.Hide(true);
        }
    }

    private void FillItemDots(GameObject listItem) {
        for (int i = 0; i < listItem.transform.childCount; i++) {
            if (listItem.transform.GetChild(i).name == "Dots") {
                listItem.transform.GetChild(i).gameObject.SetActive(true);
            } else {
                listItem.transform.GetChild(i).gameObject.SetActive(false);
            }
        }
    }

	/// <summary>
	/// Moves the local player's entry to where the player's current local crowns place it, and
	/// updates that entry's crowns and league. Example: crowns 500, 300, 200, 150 with the player
	/// last and now at 350 become 500, player, 300, 200; because the player was last and moved up,
	/// the trailing 200 is dropped and the player's rank is cleared, so the row shows position 2.
	/// </summary>
	public void RepositionPlayerIfExist(ref List<HallOfFameDataRequest.PlayerHallOfFameItem> list)
	{
		int crowns = GameManager.GetPlayerData().GetCrowns();
		int playerIndex = -1;
		int newPlayerIndex = -1;

		for (int i=0; i < list.Count; ++i)
		{
			// The first gap row gets crowns one above the player's, so the crowns >= test below
			// can never choose the gap as the player's new place.
			if (list[i].id == -1)
			{
				list[i].crowns = GameManager.GetPlayerData().GetCrowns() + 1;
				break;
			}
		}

		// Finds the first player row and, among the other rows, the first whose crowns do not
		// exceed the player's, which is the slot the player belongs in.
		for (int i = 0; i < list.Count; ++i)
		{
			if (playerIndex == -1 && list[i].id == GameManager.GetPlayerData().id)
			{
				playerIndex = i;
			}
			else if (newPlayerIndex == -1 && crowns >= list[i].crowns)
			{
				newPlayerIndex = i;
			}
		}

		if (playerIndex >= 0)
		{
			HallOfFameDataRequest.PlayerHallOfFameItem playerData = list[playerIndex];
			// Entries are class instances, so updating playerData also changes the entry held in
			// the list.
			playerData.crowns = crowns;
			playerData.leagueType = GameManager.GetPlayerData().serverLeagueType;

			if (newPlayerIndex >= 0)
			{
				if (playerIndex > newPlayerIndex)
				{
					list.RemoveAt(playerIndex);
					list.Insert(newPlayerIndex, playerData);
				}
				else if (playerIndex < newPlayerIndex)
				{
					// Moving down inserts before the target first and then removes the old entry,
					// so the player ends just above it; e.g. player at 0 with new 250 in player,
					// 300, 200 gives target 2 and the result 300, player, 200.
					list.Insert(newPlayerIndex, playerData);
					list.RemoveAt(playerIndex);
				}

				// Tests the player's old index: when the player was the last row and moved up, one
				// entry is removed from the end and the player's blanked rank is taken from its
				// row position instead.
				if (playerIndex == list.Count - 1 && newPlayerIndex < playerIndex)
				{
					playerData.playerRank = string.Empty;
					list.RemoveAt(list.Count-1);
				}
			}
		}
	}
	
	/// <summary>
	/// A row still holding the Sprite placeholder registers it for the icon holder download, and a
	/// row that already got a downloaded holder only has its emblem frame set; a negative emblem id
	/// hides either one.
	/// </summary>
	private void RefreshIcon(HallOfFameDataRequest.PlayerHallOfFameItem item, Transform itemTransform)
	{
		Transform resource = itemTransform.FindChild("Sprite");
		if (resource != null)
		{
			if (item.guildEmblemId < 0)
			{
				resource.gameObject.SetActive(false);
			}
			else
			{
				GameManager.Instance.resourceManager.RegisterSpriteToUpdate(resource.gameObject, "IconHolder", OnIconHolderDownloadedHallOfFame);
			}
		}
		else
		{
			GameObject icon = itemTransform.FindChild("IconHolder(Clone)").gameObject;
			if (item.guildEmblemId >= 0)
			{
				if (!icon.activeSelf) {
                    icon.SetActive(true);
                }

				icon.transform.FindChild("Icon").GetComponent<PackedSprite>().SetFrame(item.guildEmblemId, 0);
			}
			else
			{
				icon.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Hides the stripe and both arrows and clears the progress text on every row.
	/// </summary>
	public void SetProperProgressIcon(GameObject listItem, int progress)
	{
        listItem.transform.FindChild("BlueStripe").gameObject.SetActive(false);
        listItem.transform.FindChild("GreenArrow").gameObject.SetActive(false);
        listItem.transform.FindChild("RedArrow").gameObject.SetActive(false);

        SpriteText progressIcon = listItem.transform.FindChild("Progress").GetComponent<SpriteText>();
        progressIcon.Text = string.Empty;
	}

	public void OnIconHolderDownloadedHallOfFame(GameObject placeholder, GameObject iconHolder)
	{
		// Ignores downloads that finish while the panel is hidden.
		if (!isVisible || selectableList == null)
		{
			return;
		}

		for (int i = 0; i < selectableList.Count; i++)
		{
			GameObject child = selectableList.GetItem(i).gameObject;
			if (child == null)
			{
				return;
			}
			
			Transform childTransform = child.transform;
			Transform childResource = childTransform.FindChild("Sprite");
			
			// Only the row whose placeholder this download belongs to gets the new holder.
			if (childResource != null && childResource.gameObject == placeholder)
			{
				if (guildEmblemIDs[i] < 0)
				{
					childResource.gameObject.SetActive(false);
				}
				else
				{
					// Copies the downloaded holder into the row at the placeholder's position and
					// scale, and shows that row's emblem frame.
					GameObject iconHolderInstance = Instantiate(iconHolder) as GameObject;
					Transform iconHolderInstanceTransform = iconHolderInstance.transform;
					iconHolderInstanceTransform.parent = childTransform;
					
					child.GetComponent<UIListItemContainer>().AddChild(iconHolderInstance);
					
					Transform placeholderTransform = placeholder.transform;
					iconHolderInstanceTransform.localPosition = placeholderTransform.localPosition;
					iconHolderInstanceTransform.localScale = placeholderTransform.localScale;
                    iconHolderInstanceTransform.FindChild("Icon").GetComponent<PackedSprite>().SetFrame(guildEmblemIDs[i], 0);
					
					// The placeholder is detached before Destroy, which Unity defers to the end of
					// the frame, so a later FindChild("Sprite") on this row misses it and
					// RefreshIcon takes the clone branch.
					placeholderTransform.parent = null;
					child.GetComponent<UIListItemContainer>().RemoveChild(placeholder);
                    Destroy(placeholder);
				}
				break;
			}
		}
	}

	public void OnDetailsButton(IUIObject obj)
	{
        // Hides the list and closes without fading before opening the details popup, passing this
        // panel and the player id from the button's data.
        selectableList.gameObject.SetActive(false);
		CloseWithoutFading();
		PlayerDetailsPopupBehaviour popupBehaviour = 
			(PlayerDetailsPopupBehaviour) GetPopupWithoutActivation("Player Details Panel").GetComponent<PlayerDetailsPopupBehaviour>();
		popupBehaviour.Display((int) (obj.gameObject.GetComponent<UIButton>().data), this);
	}

	public void OnGlobalButton(IUIObject obj)
	{
		SelectRankingType(HallOfFameDataRequest.RankingType.Global);
	}

	public void OnLocalButton(IUIObject obj)
	{
		SelectRankingType(HallOfFameDataRequest.RankingType.National);
	}

	public void OnFriendsButton(IUIObject obj)
	{
		SelectRankingType(HallOfFameDataRequest.RankingType.Friends);
	}

	public void OnLeaguesButton(IUIObject obj)
	{
		// Same hand-off as the details button but to the league panel, also hiding the leaderboard
		// button.
		googleAchievementsButton.gameObject.SetActive(false);
        selectableList.gameObject.SetActive(false);
		CloseWithoutFading();
		LeaguesPopupBehaviour popupBehaviour = (LeaguesPopupBehaviour) GetPopupWithoutActivation("League Panel").GetComponent<LeaguesPopupBehaviour>();
		popupBehaviour.Display();
	}
	
	public void OnGuildsButton(IUIObject obj)
	{
		// Same hand-off, this time to the guild ranking panel.
		googleAchievementsButton.gameObject.SetActive(false);
        selectableList.gameObject.SetActive(false);
		CloseWithoutFading();
		GuildHallOfFamePanelPopupBehaviour popupBehaviour = (GuildHallOfFamePanelPopupBehaviour) GetPopupWithoutActivation("Guild Hall Of Fame Panel").GetComponent<GuildHallOfFamePanelPopupBehaviour>();
		popupBehaviour.Display();
	}

	public void ShowGoogleLeaderboard()
	{
		GooglePlayGameServices.ShowLeaderboard(LEADERBOARD_CROWNS_GOOGLE_ID);
	}
}
