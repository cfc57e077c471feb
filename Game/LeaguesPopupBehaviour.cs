/*
 * Shows the player's current league standings. Display loads the league from the server, and the
 * request's handler builds one scroll-list row per player, with rank, reward, crowns, level,
 * guild, progress arrow and guild emblem. The player's own row is moved to match their local crown
 * count and is highlighted. isPanelVisible is cleared when the panel closes, so a server reply
 * that arrives later is ignored. Guild emblems download asynchronously. guildEmblemIDs remembers
 * each row's emblem so that the download callback can swap the row's placeholder sprite for the
 * real icon. Tabs and buttons close this panel and open the Hall of Fame, guild Hall of Fame,
 * player details or league list panels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLNOZO.Model;
using UnityEngine;

/// <summary>
/// Class to hold everything having to do with the Leagues Panel.
/// </summary>
public class LeaguesPopupBehaviour : GenericPopupBehaviour
{
	/// <summary>
	/// Scroll list that holds one row per league member, rebuilt on every successful league
	/// request.
	/// </summary>
	public UIScrollList selectableList;
	public GameObject PageLeague;
	public GameObject PageNotInALeague;
    public GameObject LeagueIcon, NextLeague;
    public UIButton ButtonGeneral, ButtonLeague, ButtonGuilds;
	public GameObject ListLeagueItemPrefab;
    private DateTime sprintEndDateTime;
    public SpriteText sprintEndLabel;
	public SpriteText myReward; // the amount of gems player will win if season ended
	public SpriteText crownsForNextLeague; //the amount of crowns needed to reach leagues
	public SpriteText CloudText; //the text in default setting
	public SpriteText CloudCrownsText; //the text in default setting

	private List<LeaguesStats> leagueStats;
	/// <summary>
	/// True from Display until the panel's transition ends. While true, Update re-fits the list
	/// camera every frame.
	/// </summary>
	private bool AdaptCameras;
    private bool isPanelVisible;
    /// <summary>
    /// Maps a row index to its guild emblem id (negative means no emblem). It is filled while the
    /// rows are built and read when an emblem download finishes.
    /// </summary>
    private Dictionary<int, int> guildEmblemIDs = new Dictionary<int, int>();

    public new void Start()
	{
        PageLeague.SetActive(true);
        leagueStats = WorldStats.GetInstance().GetLeagueStats();

        ButtonGeneral.AddValueChangedDelegate(OnTabButton);
        ButtonGuilds.AddValueChangedDelegate(OnTabButton);
        // The Data values are what OnTabButton switches on: 0 opens the Hall of Fame, 1 the guild
        // Hall of Fame.
        ButtonGeneral.Data = 0;
        ButtonGuilds.Data = 1;
        base.Start();
	}

    public void Display()
    {
        // Does nothing while another notification is on screen.
        if (!GameManager.Instance.notificationManager.IsScreenEmpty())
        {
            return;
        }
        ButtonGeneral.controlIsEnabled = true;
        ButtonGuilds.controlIsEnabled = true;
        // The League tab is the current page, so only the other tabs stay clickable.
        ButtonLeague.controlIsEnabled = false;
        PageLeague.SetActive(true);
        PageNotInALeague.SetActive(false);
        selectableList.gameObject.SetActive(true);

        LoadLeague();
        AdaptCameras = true;
        this.GetComponent<UIPanel>().AddTempTransitionDelegate(PanelTransitionEnd);
        sprintEndDateTime = WorldStats.GetInstance().CalculateCurrentSprintEndDateTime();
        DisplayProperLeagueIcon();

        UIButton infoButton = LeagueIcon.transform.FindChild("InfoButton").GetComponent<UIButton>();
        // Set rather than added, so calling Display again replaces the handler instead of stacking
        // it.
        infoButton.SetValueChangedDelegate(OnInfoButton);
		base.Display();
    }

    /// <summary>
    /// Shows the large icon for the player's server league and the small icon for the next league
    /// up. Types run from 6 (Rookie) to 1 (Mighty). For example, type 4 shows the large Hard icon
    /// and the small Rock icon.
    /// </summary>
    public void DisplayProperLeagueIcon()
    {
        SOLNOZO.Model.Player playerData = GameManager.GetPlayerData();
        
        GameObject RookieLeagueIcon = LeagueIcon.transform.FindChild("RookieLeagueIcon").gameObject;
        GameObject RookieIconSmall = NextLeague.transform.FindChild("RookieLeagueIconSmall").gameObject;
        
        GameObject AdvancedLeagueIcon = LeagueIcon.transform.FindChild("AdvancedLeagueIcon").gameObject;
        GameObject AdvancedIconSmall = NextLeague.transform.FindChild("AdvancedLeagueIconSmall").gameObject;

        GameObject HardLeagueIcon = LeagueIcon.transform.FindChild("HardLeagueIcon").gameObject;
        GameObject HardIconSmall = NextLeague.transform.FindChild("HardLeagueIconSmall").gameObject;

        GameObject RockLeagueIcon = LeagueIcon.transform.FindChild("RockLeagueIcon").gameObject;
        GameObject RockIconSmall = NextLeague.transform.FindChild("RockLeagueIconSmall").gameObject;

        GameObject InvincibleLeagueIcon = LeagueIcon.transform.FindChild("InvincibleLeagueIcon").gameObject;
        GameObject InvincibleIconSmall = NextLeague.transform.FindChild("InvincibleLeagueIconSmall").gameObject;

        GameObject MightyLeagueIcon = LeagueIcon.transform.FindChild("MightyLeagueIcon").gameObject;
        GameObject MightyIconSmall = NextLeague.transform.FindChild("MightyLeagueIconSmall").gameObject;

        RookieLeagueIcon.SetActive(playerData.serverLeagueType == 6);
        AdvancedLeagueIcon.SetActive(playerData.serverLeagueType == 5);
        AdvancedIconSmall.SetActive(playerData.serverLeagueType == 6);

        HardLeagueIcon.SetActive(playerData.serverLeagueType == 4);
        HardIconSmall.SetActive(playerData.serverLeagueType == 5);

        RockLeagueIcon.SetActive(playerData.serverLeagueType == 3);
        RockIconSmall.SetActive(playerData.serverLeagueType == 4);

        InvincibleLeagueIcon.SetActive(playerData.serverLeagueType == 2);
        InvincibleIconSmall.SetActive(playerData.serverLeagueType == 3);

        MightyLeagueIcon.SetActive(playerData.serverLeagueType == 1);
        MightyIconSmall.SetActive(playerData.serverLeagueType == 2);

        // No league ranks below Rookie, so its small icon is never shown.
        RookieIconSmall.SetActive(false);

        // Type 1 is the highest league, so the next-league labels are hidden and replaced with
        // congratulation texts.
        if (playerData.serverLeagueType == 1) 
        {
            NextLeague.transform.FindChild("CongratsLabel").GetComponent<SpriteText>().Text = "{leagues_congrats}";
            NextLeague.transform.FindChild("Congrats2Label").GetComponent<SpriteText>().Text = "{leagues_keep_it_up}";
            NextLeague.transform.FindChild("NextLeagueLabel").gameObject.SetActive(false);
            NextLeague.transform.FindChild("NextLeagueCrownsLabel").gameObject.SetActive(false);
            NextLeague.transform.FindChild("InLeagueLabel").gameObject.SetActive(false);
        }
    }

    public override void Close()
    {
        // Clearing the flag makes OnLeagueDataRequestCompleteHandler ignore a reply that is still
        // in flight.
        isPanelVisible = false;
        selectableList.ClearList(true);
        base.Close();
    }

    public void CloseWithoutFading()
    {
        isPanelVisible = false;
        selectableList.ClearList(true);
        base.CloseWithoutFading();
    }

    public new void Update()
    {
        if (AdaptCameras)
        {
            Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), selectableList);
        }

        if (isPanelVisible && sprintEndLabel != null)
        {
            // Same countdown as in the league list, but for the sprint: ticks / 10000 gives
            // milliseconds, and the difference divided by 1000 gives seconds. A negative value
            // triggers a recalculation for the next sprint.
            int time = (int)((sprintEndDateTime.Ticks / 10000 - GameManager.GetTimeNowInMiliseconds()) / 1000);
            if (time < 0)
            {
                sprintEndDateTime = WorldStats.GetInstance().CalculateCurrentSprintEndDateTime();
                time = (int)((sprintEndDateTime.Ticks / 10000L - GameManager.GetTimeNowInMiliseconds()) / 1000L);
            }

            // The countdown string is passed together with the $time token that appears in the
            // label text.
            sprintEndLabel.SetText("$ex{guild_quest_finish_time} " + WorldStats.STANDARD_ORANGE + "{(time)_left}" + Color.white + "$hg", "$time", WorldStats.ConvertSecondsToStringDHM(time));
        }
        base.Update();
    }

    public void LoadLeague() 
    {
        SOLNOZO.Model.Player playerData = GameManager.GetPlayerData();
        // A leagueID of -1 means the player is in no league, so the "not in a league" page is
        // shown instead of asking the server.
        if (playerData.leagueID != -1)
        {
            isPanelVisible = true;
            // Request LeagueList from server.
            GameManager.Instance.GetNetworkManager().GetLeagueList(playerData.leagueID, OnLeagueDataRequestCompleteHandler);
        }
        else
            DisplayMessageIfPlayerIsInNoLeague(playerData.GetCrowns());
    }

    public void PanelTransitionEnd(UIPanelBase panel, EZTransition transition)
    {
        AdaptCameras = false;
        Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), selectableList);
    }
	
	/// <summary>
	/// Handler for league data request.
	/// If success, it will fill the left panel with the league list.
	/// </summary>
	/// <param name="req">Reference to the request, that holds results of request.</param>
	public void OnLeagueDataRequestCompleteHandler(LeagueRequest req)
	{
        // Failed requests are ignored and leave the panel as it was.
        if (req.Result == Request.ResultType.Success)
        {
            if (!isPanelVisible)
                return;
			SOLNOZO.Model.Player playerData = GameManager.GetPlayerData();

            selectableList.ClearList(true);

            List<LeagueRequest.LeagueItem> list = req.LeagueList;
            // An empty list is treated like being in no league.
            if (list.Count > 0)
            {
                // Fix the position of the player.
                RepositionPlayerIfExist(ref list);

                // Leagues 3 to 6 show the crowns needed to leave the current league, read at index
                // type - 1 (type 3 reads leagueStats[2]). Leagues 1 and 2 show the top-20 text
                // instead.
                if (playerData.serverLeagueType > 2)
                {
                    crownsForNextLeague.Text = leagueStats[playerData.serverLeagueType - 1].GetMinCrownsToLeave() + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Crowns);
                }
                else
                {
                    crownsForNextLeague.Text = "{leagues_be_in_top_20}";
                }
                LeagueIcon.transform.FindChild("LeagueIconBanner/LeagueLabelBaner").GetComponent<SpriteText>().Text = "{League_" + leagueStats[playerData.serverLeagueType - 1].GetLeagueType() + "}";
                // Row index of the player's own entry, or -1 if the player isn't in the list.
                int item_index = -1;
                
                for (int i = 0; i < list.Count; i++)
                {
                    GameObject item = Instantiate(ListLeagueItemPrefab) as GameObject;

                    item.transform.FindChild("Rank").GetComponent<SpriteText>().Text = (i + 1).ToString();
					guildEmblemIDs[i] = list[i].guildEmblemId;
					// Only the top five rows shine. Alpha falls as (5 - i) / 5, so i=0 gets 1.0
					// and i=4 gets 0.2.
					if (i < 5)
					{
                        item.transform.FindChild("RankShining").GetComponent<PackedSprite>().Color= new Color(1.0f,1.0f, 1.0f, ( 5 - i) / 5.0f);
                        item.transform.FindChild("Rank").GetComponent<SpriteText>().Color = GetColorForPlayerRank(i);
					}
					else
					{
                        item.transform.FindChild("RankShining").gameObject.SetActive(false);
					}
					//grab from constants rewards
					item.transform.FindChild("Reward").GetComponent<SpriteText>().Text = leagueStats[playerData.serverLeagueType - 1].GetRewards()[i] + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Beer);

					item.transform.FindChild("Crowns").GetComponent<SpriteText>().Text = list[i].crowns.ToString();
                    item.transform.FindChild("Name").GetComponent<SpriteText>().Text = list[i].name;

                    item.transform.FindChild("Details").GetComponent<UIButton>().AddValueChangedDelegate(OnDetailsButton);
                    // The player id stored here is read back by OnDetailsButton.
                    item.transform.FindChild("Details").GetComponent<UIButton>().Data = list[i].id;

                    item.transform.FindChild("LevelStar/Level").GetComponent<SpriteText>().Text = list[i].level.ToString();

                    item.transform.FindChild("GuildName").GetComponent<SpriteText>().Text = list[i].guildName;

                    setProperProgressIcon(item, list[i].progress);

                    selectableList.AddItem(item);
                    // Called after AddItem, so the emblem download callback can find this row in
                    // the list.
                    RefreshIcon(list[i], item.transform);

                    //Hilight player
                    if (list[i].id == GameManager.GetPlayerData().id)
                    {
                        item_index = i;
                        item.GetComponent<PackedSprite>().Color = new Color(0.5f, 1f, 0.5f);
						myReward.SetText(leagueStats[playerData.serverLeagueType - 1].GetRewards()[i] + " " + 
                                         WorldStats.GetCurrencyCharacter(ShopStats.Currency.Beer) + "\n({leagues_place_number})",
						                 "$q", (i + 1).ToString());
                    }
                }
                // Rows at index 0 and 1 are not scrolled to. Any lower position of the player is
                // scrolled into view.
                if (item_index > 1)
                {
                    selectableList.ScrollToItem(item_index, 0);
                }
				// The player wasn't in the list, so no reward is shown.
				if (item_index < 0)
				{
					myReward.Text = "0 " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Beer);
				}
            }
            else 
			{
				DisplayMessageIfPlayerIsInNoLeague(playerData.GetCrowns());
            }
        }
    }

	/// <summary>
	/// Text colours for ranks 0 to 4 go from gold to pale yellow. Every other rank is white.
	/// </summary>
	private Color GetColorForPlayerRank(int i)
	{
		switch (i)
		{
		case 0:
			return new Color(0.99215686f, 0.7490196f, 0.16470589f);
		case 1:
			return new Color(0.9882353f, 0.9098039f, 0.0f);
		case 2:
			return new Color(0.99215686f, 1.0f, 0.41960785f);
		case 3:
			return new Color(0.9882353f, 1.0f, 0.61960787f);
		case 4:
			return new Color(1.0f, 0.9843137f, 0.73333335f);
		default:
			return new Color(1.0f, 1.0f, 1.0f);
		}
	}
	
	/// <summary>
	/// A row that still has its Sprite placeholder either hides it (no emblem) or registers it for
	/// the emblem download. A row whose placeholder was already replaced has the
	/// "IconHolder(Clone)" child made by OnIconHolderDownloadedHallOfFame, and only its frame is
	/// updated.
	/// </summary>
	private void RefreshIcon(LeagueRequest.LeagueItem item, Transform itemTransform)
	{
		Transform sprite = itemTransform.FindChild("Sprite");
		if (sprite != null)
		{
			if (item.guildEmblemId < 0)
			{
				sprite.gameObject.SetActive(false);
			}
			else
			{
				GameManager.Instance.resourceManager.RegisterSpriteToUpdate(sprite.gameObject, "IconHolder", 
				                                                            OnIconHolderDownloadedHallOfFame);
			}
		}
		else
		{
			GameObject guildIcon = itemTransform.FindChild("IconHolder(Clone)").gameObject;
			if (item.guildEmblemId >= 0)
			{
				if (!guildIcon.activeSelf)
				{
					guildIcon.SetActive(true);
				}
				guildIcon.transform.FindChild("Icon").GetComponent<PackedSprite>().SetFrame(item.guildEmblemId, 0);
			}
			else
			{
				guildIcon.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Runs when an emblem holder has downloaded. It finds the row whose Sprite child is the given
	/// placeholder and reads that row's emblem from guildEmblemIDs by the same index.
	/// </summary>
	public void OnIconHolderDownloadedHallOfFame(GameObject placeholder, GameObject iconHolder)
	{
		if (!isVisible || selectableList == null)
			return;
		for (int i = 0; i < selectableList.Count; ++i)
		{
			GameObject obj = selectableList.GetItem(i).gameObject;
			if (obj == null) { return; }
			Transform t = obj.transform;
			Transform trans = t.FindChild("Sprite");
			if (trans && trans.gameObject == placeholder)
			{
				if (guildEmblemIDs[i] < 0)
				{
					trans.gameObject.SetActive(false);
				}
				else
				{
					/* now we got the model. lets place it into the scroll view */
					GameObject go = Instantiate(iconHolder) as GameObject;
					Transform goTransform = go.transform;
					goTransform.parent = t;
					obj.GetComponent<UIListItemContainer>().AddChild(go);
					Transform placeholderTransform = placeholder.transform;
					goTransform.localPosition = placeholderTransform.localPosition;
					goTransform.localScale = placeholderTransform.localScale;
					goTransform.FindChild("Icon").GetComponent<PackedSprite>().SetFrame(guildEmblemIDs[i], 0);
					placeholderTransform.parent = null;
					obj.GetComponent<UIListItemContainer>().RemoveChild(placeholder);
					Destroy(placeholder);
				}
				// Only one row can own a given placeholder, so the search stops here.
				break;
			}
		}
	}

    /// <summary>
    /// All four indicators are hidden first, then at most one is shown. OrangeArrow is only ever
    /// hidden here. For example, progress -3 shows the red arrow with the text "3", and progress 0
    /// shows the blue stripe with no text.
    /// </summary>
    public void setProperProgressIcon(GameObject listItem, int progress)
    {
        listItem.transform.FindChild("BlueStripe").gameObject.SetActive(false);
        listItem.transform.FindChild("GreenArrow").gameObject.SetActive(false);
        listItem.transform.FindChild("OrangeArrow").gameObject.SetActive(false);
        listItem.transform.FindChild("RedArrow").gameObject.SetActive(false);

        SpriteText progressLabel = listItem.transform.FindChild("Progress").GetComponent<SpriteText>();

        if (progress == 0)
        {
            listItem.transform.FindChild("BlueStripe").gameObject.SetActive(true);
            progressLabel.Text = string.Empty;
        }
        else if (progress > 0)
        {
            listItem.transform.FindChild("GreenArrow").gameObject.SetActive(true);
            progressLabel.Text = progress.ToString();
            progressLabel.Color = new Color(0.792156862f, 0.835294118f, 0.325490196f);
        }
        else
        {
            listItem.transform.FindChild("RedArrow").gameObject.SetActive(true);
            progressLabel.Text = Math.Abs(progress).ToString();
            progressLabel.Color = new Color(0.78823529f, 0.28235295f, 0.19607843f);
        } 
    }

	public void DisplayMessageIfPlayerIsInNoLeague(int crowns)
	{
		selectableList.ClearList(true);

		PageLeague.SetActive(false);
		PageNotInALeague.SetActive(true);
		// Below 100 crowns the player is told to earn crowns. With 100 or more they are told they
		// will be ranked.
		if (crowns < 100)
		{
			CloudText.Text = "{leagues_join_me}";
			CloudCrownsText.Text = "{leagues_get_100_crowns}";
		}
		else
		{
			CloudText.Text = "{leagues_you_will_be_ranked}";
			CloudCrownsText.Text = "{leagues_im_waiting_for_you}";
		}
    }
	
	/// <summary>
	/// Moves the player's row to match the local crown count, which can differ from the server's.
	/// The new position is just before the first other entry with no more crowns than the player.
	/// Example: list [A 500, B 300, P 200] with 350 local crowns gives indexToPlace 1; P is removed
	/// from 2 and inserted at 1, giving [A, P, B].
	/// </summary>
	public void RepositionPlayerIfExist(ref List<LeagueRequest.LeagueItem> list)
	{
		int playerCrowns = GameManager.GetPlayerData().GetCrowns();
		int playerPositionInList = -1;
		int indexToPlace = -1;
		// Check the playerCrowns, cause it should be the same value as number of crowns on the server.
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i].id == GameManager.GetPlayerData().id)
			{
				playerPositionInList = i;
			}
			else
			{
				// Only the first qualifying index is kept, because the list is ordered from most
				// to fewest crowns.
				if (indexToPlace == -1 && playerCrowns >= list[i].crowns)
				{
					indexToPlace = i;
				}
			}
		}

		if (playerPositionInList >= 0) // If exits, than remove the player.
		{
			LeagueRequest.LeagueItem player = list[playerPositionInList];
			player.crowns = playerCrowns;
			// If no other entry has fewer or equal crowns, the player stays where the server put
			// them.
			if (indexToPlace >= 0)
			{
				if (playerPositionInList > indexToPlace)
				{
					list.RemoveAt(playerPositionInList);
					list.Insert(indexToPlace, player);
				}
				else if (playerPositionInList < indexToPlace)
				{
					// Inserting before removing shifts the result by one. Example: [P, A 400, B
					// 300] with 350 crowns gives indexToPlace 2; inserting gives [P, A, P, B], and
					// removing index 0 gives [A, P, B].
					list.Insert(indexToPlace, player);
					list.RemoveAt(playerPositionInList);
				}
			}
		}
	}

    public void OnDetailsButton(IUIObject obj)
    {
		CloseWithoutFading();
		PlayerDetailsPopupBehaviour playerDetails = GetPopupWithoutActivation("Player Details Panel").GetComponent<PlayerDetailsPopupBehaviour>();
		playerDetails.Display((int)obj.gameObject.GetComponent<UIButton>().data, this);
    }

    public void OnTabButton(IUIObject obj)
    {
        CloseWithoutFading();
        switch ((int)obj.gameObject.GetComponent<UIButton>().Data)
        {
            case 0:
                HallOfFamePanelPopupBehaviour hofPanel = GetPopupWithoutActivation("Hall Of Fame Panel").GetComponent<HallOfFamePanelPopupBehaviour>();
                hofPanel.Display();
                break;
            case 1:
                GuildHallOfFamePanelPopupBehaviour guildHofPanel = GetPopupWithoutActivation("Guild Hall Of Fame Panel").GetComponent<GuildHallOfFamePanelPopupBehaviour>();
                guildHofPanel.Display();
                break;
        }
    }

    public void OnInfoButton(IUIObject obj)
    {
        CloseWithoutFading();
        LeaguesListPopupBehaviour leagueListPanel = GetPopup("Leagues List Panel").GetComponent<LeaguesListPopupBehaviour>();
        // false makes the list panel return to the League Panel when it closes.
        leagueListPanel.Display(false);
    }
   
}
