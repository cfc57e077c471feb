/*
 * Shows a guild's war lobby page: the list of guilds in the same war bucket that can be attacked,
 * with the bucket's crown range and top-three prizes. LoadListOfGuildsForWar picks the lobby page
 * or the cannot-join page and asks the network manager for the bucket's guild list.
 * OnGuildWarsDataRequestCompleteHandler parses the reply into guildsList, finds the player's guild
 * in it and starts FillList through guildPanel. FillList fills rows around that guild, and the
 * button handlers read guildsList, guildPosition and endOfSeason as the last fill left them.
 * Clicks on a row open the guild details, the war start popup or the current war panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SOLNOZO.Model;
using System;

public class GuildWarsPageLogic {
    public static int warLockHoursTillEndOfSeason = 4;
    public static int warLockMinutesAfterEndOfSeason = 10;

    /// <summary>
    /// Scroll list whose rows are reused between fills; FillList grows or shrinks it to the window
    /// it needs.
    /// </summary>
    public UIScrollList warsSelectableList;
    public GameObject GuildWarsListItemPrefab;
    public GameObject GuildWarsEmptyListItemPrefab;

    public SpriteText warRangeText;
    public SpriteText warRangeLabel;
    public SpriteText warMessageBanerText;
    public SpriteText[] warPrizeLabel;
    /// <summary>
    /// Banner copy made by OnPictureDownloaded; once set, later downloads create no more copies.
    /// </summary>
    public PackedSprite downloadedPicture;

    /// <summary>
    /// Crown range of the guild's bucket, set from the bucket stats; rangeTop becomes int.MaxValue
    /// when the guild has more than 35000 crowns.
    /// </summary>
    public int rangeTop = 1000;
    public int rangeBottom;
    /// <summary>
    /// Number of top-ranked guilds shown above the separator when the player's guild is far down
    /// the list.
    /// </summary>
    public int topGuilds = 5;
    /// <summary>
    /// Maps a list row index (not a guildsList index) to the emblem id, so
    /// OnIconHolderDownloadedOnWarsPage can set the icon once its holder arrives.
    /// </summary>
    private Dictionary<int, int> icons = new Dictionary<int, int>();

    public GameObject CantJoinPage;
    public GameObject WarListPage;
    public GuildPanelPopupBehaviour guildPanel;

    /// <summary>
    /// Background that marks the player's own guild row; other rows are set back to white only if
    /// they still have this color.
    /// </summary>
    public Color greenBackground = new Color(0.5f, 1, 0.5f);
    private DateTime endOfSeason;

    /// <summary>
    /// Guilds of the bucket in server order; a row's rank is its index plus one.
    /// </summary>
    private List<GuildDataRequest.GuildForWarItem> guildsList;
    private SOLNOZO.Model.Guild guild;
    /// <summary>
    /// Index of the player's guild in guildsList; if the guild is not found, the value from the
    /// previous load is kept.
    /// </summary>
    private int guildPosition;
    /// <summary>
    /// Empty row between the top guilds and the window around the player's guild; FillList removes
    /// it first and adds it again if needed.
    /// </summary>
    private IUIListObject listSeparator;
    public GameObject WarsLoadingMessage;

    /// <summary>
    /// The lobby is shown only with bucket stats, at least 5 members and a player active in war.
    /// </summary>
    private bool shouldWarListLoad(WarBucketsStats warStats, SOLNOZO.Model.Guild guild) {
        return warStats != null &&
                guild.MembersCount >= 5 &&
                GameManager.Instance.PlayerData.IsActiveInWar();
    }

	public void LoadListOfGuildsForWar(SOLNOZO.Model.Guild guild) {
        this.guild = guild;
        WarsLoadingMessage.SetActive(true);
        endOfSeason = WorldStats.GetInstance().CalculateCurrentSeasonEndDateTime();
        // A bucket id outside the stats list leaves the loading message up with an error text and
        // shows neither page.
        if(guild.BucketID < 0 || guild.BucketID >= WorldStats.GetInstance().getWarBucketsStats().Count) { 
            WarsLoadingMessage.GetComponent<SpriteText>().Text = "Something went terribly wrong! Please contact Alex!"; 
            return;
        }
        WarBucketsStats warStats = WorldStats.GetInstance().getWarBucketsStats()[guild.BucketID];
        CantJoinPage.SetActive(!shouldWarListLoad(warStats, guild));
        WarListPage.SetActive(shouldWarListLoad(warStats, guild));
        // Called three times with the same arguments, so both pages and the branch below agree.
        if(shouldWarListLoad(warStats, guild)) {
            rangeTop = warStats.GetMaxCrownVal();
            rangeBottom = warStats.GetMinCrownVal();
            warRangeLabel.Text = Dictionary.Instance._("Guild_Panel_War_Page_War_Range_Label");
            warMessageBanerText.Text = Dictionary.Instance._("Guild_Panel_War_Page_War_Banner_Message").Replace("$n", "\n");
            // Above 35000 crowns the range is shown as open-ended, so rangeTop is lifted to
            // int.MaxValue.
            if(guild.Crowns > 35000) { 
                warRangeText.Text = rangeBottom.ToString() + "+ " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Crowns);
                rangeTop = int.MaxValue;
            }
            else
                warRangeText.Text = rangeBottom.ToString() + " to " + rangeTop.ToString() + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Crowns);
            warPrizeLabel[0].Text = "1st Guild: " + warStats.GetTop3SeasonReward(1) + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Gems);
            warPrizeLabel[1].Text = "2nd Guild: " + warStats.GetTop3SeasonReward(2) + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Gems);
            warPrizeLabel[2].Text = "3rd Guild: " + warStats.GetTop3SeasonReward(3) + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Gems);
            GameManager.Instance.GetNetworkManager().GetListOfGuildsForWars(guild.BucketID,
                                                                new OnGuildDataRequestCompleteHandler(OnGuildWarsDataRequestCompleteHandler));
        } else {
            // Guilds that cannot join get the downloaded banner instead; no list request is sent.
            GameManager.Instance.resourceManager.RegisterSpriteToUpdate(CantJoinPage.transform.FindChild("Sprite").gameObject,
                                                                        "GuildWarBanner",
                                                                        OnPictureDownloaded);
        }        
	}

    public void OnPictureDownloaded(GameObject oldSprite, GameObject newSprite) {
        if(downloadedPicture == null) { 
            downloadedPicture = (GameObject.Instantiate(newSprite) as GameObject).GetComponent<PackedSprite>();
            downloadedPicture.transform.parent = oldSprite.transform.parent;
            // The copy takes the placeholder's parent, position and scale, moved -0.5 on local z.
            downloadedPicture.transform.localPosition = oldSprite.transform.localPosition + new Vector3(0, 0, -0.5f);
            downloadedPicture.transform.localScale = oldSprite.transform.localScale;
        }
    }

    public void OnGuildWarsDataRequestCompleteHandler(GuildDataRequest req) {
        if(req.Result == Request.ResultType.Success) {
           guildsList = GuildDataRequest.GuildForWarItem.listFromString(req.ServerResponse);

            // pid holds the player's guild id, compared with each entry's id to find
            // guildPosition.
            int pid = GameManager.Instance.PlayerData.gid;

            for (int i = 0; i < guildsList.Count; i++)
			{
                if(guildsList[i].id == pid) {
                    guildPosition = i;
                    break;
                }
			}
            warsSelectableList.gameObject.SetActive(true);
            warsSelectableList.SetupCameraAndSizes();
            // The class is not a MonoBehaviour, so the coroutine runs on guildPanel.
            guildPanel.StartCoroutine(FillList(guildPosition));
        } else {
            WarsLoadingMessage.SetActive(false);
            GameObject.Find("Notification").GetComponent<NotificationPanel>().AddText("Could not load the guild war list, please try again");
        }
    }

    /// <summary>
    /// Fills the list with a window of up to 100 guilds on each side of guildPosition, plus up to
    /// topGuilds top rows and a separator. With guildPosition 250 and 400 guilds: listIndexOffset
    /// 150, listLastIndex 350, listBonusElements 5, so 205 rows plus the separator at index 5. The
    /// only yield is after the loop, so the whole fill runs in one step.
    /// </summary>
    public IEnumerator FillList(int guildPosition) {

        bool playerIsAdmin = GameManager.Instance.PlayerData.guildRole > 0;
        bool playerIsAtWar = GameManager.Instance.PlayerData.IsActiveInWar() &&
                             GameManager.Instance.PlayerData.IsAtWar(GameManager.GetTimeNowInMiliseconds());

        // Ticks are 100 ns units, so milliseconds times 10000 become ticks and dividing by
        // 10,000,000 gives seconds; a stamp 30 s ahead gives 300,000,000 ticks and so 30.
        int guildCooldownTimeLeftInSeconds = (int)((guild.CooldownTimeStamp.Ticks - GameManager.GetTimeNowInMiliseconds() * 10000) / 10000000);

        // Attack buttons need an admin whose guild is not at war, has no current war and has no
        // cooldown left.
        bool showFightButtons = playerIsAdmin && !playerIsAtWar && guild.currentWarId == 0 && !(guildCooldownTimeLeftInSeconds > 0);

        int offsetUpAndDown = 100;
        // The clamp keeps the start at 0 when the guild is within the first 100 entries.
        int listIndexOffset = Mathf.Clamp(guildPosition - offsetUpAndDown, 0, guildPosition);
        int listLastIndex = Mathf.Min(guildsList.Count, guildPosition + offsetUpAndDown);
        // When listIndexOffset is at most topGuilds the window reaches the top, so these bonus
        // rows line up with entries 0 to offset-1 and no separator is added.
        int listBonusElements = Mathf.Min(listIndexOffset, topGuilds);

        GameObject listItem = null;

        if(listSeparator != null) {
            warsSelectableList.RemoveItem(listSeparator.Index, true);
            listSeparator = null;
        }
        // Rows are added or removed, from the front, until the count matches the window; existing
        // rows are refilled below.
        while(warsSelectableList.Count < listLastIndex - listIndexOffset + listBonusElements) {
            listItem = GameObject.Instantiate(GuildWarsListItemPrefab) as GameObject;
            warsSelectableList.AddItem(listItem);
        }
        while(warsSelectableList.Count > listLastIndex - listIndexOffset + listBonusElements) {
            warsSelectableList.RemoveItem(0, true);
        }
        if(listIndexOffset > topGuilds) {
            // The separator is inserted at row topGuilds, after the count was matched, so it is an
            // extra row.
            listSeparator = warsSelectableList.CreateItem(GuildWarsEmptyListItemPrefab, topGuilds);
        }
        int counter = 0;

        // Ticks divided by 10000 give milliseconds, and the difference divided by 60000 gives
        // whole minutes; 250 minutes gives hoursTillTheEndOfSeason 4, 239 gives 3.
        int minutesTillTheEndOfSeason = (int)((endOfSeason.Ticks / 10000L - GameManager.GetTimeNowInMiliseconds()) / 60000L);
        int hoursTillTheEndOfSeason = minutesTillTheEndOfSeason / 60;
        // Derived from the minutes left; values below 30 lock wars, like fewer than 4 hours left.
        int minutesSinceTheStartOfSeason = (11520 - minutesTillTheEndOfSeason);
        
        for (int i = 0; i < listLastIndex; i++) {
            
            if(listSeparator != null && listSeparator.Index == i) {
                // At the separator, i jumps so the next pass reads entry listIndexOffset; in the
                // example, rows 0-4 get entries 0-4, row 5 is the separator and row 6 gets entry
                // 150.
                counter++; i = listIndexOffset-1; continue; //make top List starts on the right place
            }
            
            listItem = warsSelectableList.GetItem(counter).gameObject;
            UIButton fightButton = listItem.transform.FindChild("FightButton").GetComponent<UIButton>();
            SpriteText status = listItem.transform.FindChild("Status").GetComponent<SpriteText>();
            
            listItem.transform.FindChild("Rank").GetComponent<SpriteText>().Text = (i + 1).ToString();
            listItem.transform.FindChild("Crowns").GetComponent<SpriteText>().Text = (guildsList[i].score < 0 ? '\u00AD'.ToString() : string.Empty) + guildsList[i].score.ToString();
            listItem.transform.FindChild("Name").GetComponent<SpriteText>().Text = guildsList[i].name;
            listItem.transform.FindChild("Details").GetComponent<UIButton>().SetValueChangedDelegate(OnDetailsButton);
            // Data keeps the guildsList index that OnDetailsButton reads.
            listItem.transform.FindChild("Details").GetComponent<UIButton>().Data = i;
            
            int protectionTimeLeftInSeconds = (int)((guildsList[i].protectionEnd.Ticks - GameManager.GetTimeNowInMiliseconds() * 10000) / 10000000);
            int cooldownTimeLeftInSeconds = (int)((guildsList[i].cooldonwEnd.Ticks - GameManager.GetTimeNowInMiliseconds() * 10000) / 10000000);
            
            // The button starts hidden on each reused row and is shown only by the branches below.
            fightButton.gameObject.SetActive(false);
            if(protectionTimeLeftInSeconds > 0) {
                // This protection text can be replaced further down for the player's own guild.
                status.Text = Dictionary.Instance._("Guild_Panel_War_Page_Protection_Left") + "\n" + WorldStats.ConvertSecondsToString(protectionTimeLeftInSeconds);
            }

            if(guildsList[i].id == GameManager.Instance.PlayerData.gid) {
                if(this.greenBackground != listItem.GetComponent<PackedSprite>().Color)
                    listItem.GetComponent<PackedSprite>().Color = this.greenBackground;
                // Without protection or cooldown, the own row shows the war details button, a
                // wait-for-result note, or the lock or ready text.
                if(protectionTimeLeftInSeconds <= 0 && cooldownTimeLeftInSeconds <= 0) {
                    if(guild.IsAtWar(GameManager.GetTimeNowInMiliseconds())) {
                        fightButton.gameObject.SetActive(true);
                        fightButton.SetValueChangedDelegate(OnWarStatusButton);
                        fightButton.transform.FindChild("RequestLabel").GetComponent<SpriteText>().Text = "Details";
                        status.Text = string.Empty;
                    } else if(guild.currentWarId > 0) {
                        status.Text = Dictionary.Instance._("Guild_Panel_Lobby_Page_War_Info_Wait_For_Result");
                    } else {
                        // Same time window as the attack button check for other guilds.
                        status.Text = minutesSinceTheStartOfSeason < 30 ? Dictionary.Instance._("Guild_Panel_War_Page_War_Info_End_Of_Season_Lock") :
                                       hoursTillTheEndOfSeason < 4 ?          Dictionary.Instance._("Guild_Panel_War_Page_War_Info_End_Of_Season_Lock") :
                                      Dictionary.Instance._("Guild_Panel_War_Page_War_Info_Ready_For_War");
                    }
                } else if(cooldownTimeLeftInSeconds > 0) {
                    status.Text = Dictionary.Instance._("Guild_Panel_War_Page_Cooldown_Left") + "\n" + WorldStats.ConvertSecondsToString(cooldownTimeLeftInSeconds);
                }
            } else {
                if(this.greenBackground == listItem.GetComponent<PackedSprite>().Color)
                    listItem.GetComponent<PackedSprite>().Color = Color.white;
                if(protectionTimeLeftInSeconds <= 0) {
                    // An attack needs the player's rights, a target not in a war and the open
                    // season window.
                    if(showFightButtons && guildsList[i].currentWarId <= 0 &&
                       hoursTillTheEndOfSeason >= 4 && minutesSinceTheStartOfSeason >= 30) {
                        fightButton.gameObject.SetActive(true);
                        fightButton.SetValueChangedDelegate(OnFightButton);
                        // Data keeps the target's guildsList index for OnFightButton.
                        fightButton.Data = i;
                        fightButton.transform.FindChild("RequestLabel").GetComponent<SpriteText>().Text = "Attack!";
                        status.Text = string.Empty;
                    } else {
                        status.Text = guildsList[i].currentWarId > 0 ?
                                      Dictionary.Instance._("Guild_Panel_War_Page_War_Info_At_War_With_XXX") + "\n[#fff1b2]" + guildsList[i].currentWarEnemyName :
                                      minutesSinceTheStartOfSeason < 30 ? Dictionary.Instance._("Guild_Panel_War_Page_War_Info_End_Of_Season_Lock") :
                                      hoursTillTheEndOfSeason < 4 ?          Dictionary.Instance._("Guild_Panel_War_Page_War_Info_End_Of_Season_Lock") :
                                      Dictionary.Instance._("Guild_Panel_War_Page_War_Info_Ready_For_War");
                    }
                }
            }
            icons[counter] = guildsList[i].emblemId;
            // Rows still holding the "Sprite" placeholder wait for the icon holder download; rows
            // that already have one just get their frame set.
            if((bool)listItem.transform.FindChild("Sprite")) {
                GameManager.Instance.resourceManager.RegisterSpriteToUpdate(listItem.transform.FindChild("Sprite").gameObject,
                                        "IconHolder", OnIconHolderDownloadedOnWarsPage);
            } else {
                listItem.transform.FindChild("IconHolder(Clone)").transform.FindChild("Icon").GetComponent<PackedSprite>().SetFrame(guildsList[i].emblemId, 0);
            }
            counter++;
            // True once the fill passes two rows beyond the player's guild; the loading message is
            // then hidden and, if the guild is more than two rows into the window, the list
            // scrolls to it, counting the bonus rows and separator.
            if(guildPosition - listIndexOffset - counter < -2) {
                WarsLoadingMessage.SetActive(false);
                if(guildPosition - listIndexOffset > 2)
                    warsSelectableList.ScrollToItem(guildPosition - listIndexOffset + listBonusElements + (listSeparator != null ? 1 : 0), 0);
            }
        }
        
        WarsLoadingMessage.SetActive(false);
        yield return null;
    }

    /// <summary>
    /// Swaps each row's placeholder for a copy of the downloaded holder, at the placeholder's
    /// position and scale, with the emblem from icons; nothing happens once the panel is hidden.
    /// </summary>
    public void OnIconHolderDownloadedOnWarsPage(GameObject placeholder, GameObject iconHolder) {
        if(guildPanel == null || !guildPanel.isVisible)
            return;
        for (int i = 0; i < warsSelectableList.Count; i++) {
            GameObject listItem = warsSelectableList.GetItem(i).gameObject;
            if(listItem.transform.FindChild("Sprite") && listItem.transform.FindChild("Sprite").gameObject == placeholder) {
                GameObject icon = GameObject.Instantiate(iconHolder) as GameObject;
                icon.transform.parent = listItem.transform;
                warsSelectableList.GetItem(i).gameObject.GetComponent<UIListItemContainer>().AddChild(icon);
                icon.transform.localPosition = placeholder.transform.localPosition; icon.transform.localScale = placeholder.transform.localScale;
                icon.transform.FindChild("Icon").GetComponent<PackedSprite>().SetFrame(icons[i], 0);
                placeholder.transform.parent = null;
                listItem.gameObject.GetComponent<UIListItemContainer>().RemoveChild(placeholder);
                GameObject.Destroy(placeholder);
            }
        }
    }

    /// <summary>
    /// Clears the list and closes the guild panel before opening the join popup for the chosen
    /// guild.
    /// </summary>
    public void OnDetailsButton(IUIObject obj) {
        warsSelectableList.ClearList(true);
        guildPanel.CloseWithoutFading();
        
        GuildJoinPanelPopupBehaviour panel = GenericPopupBehaviour.GetPopupWithoutActivation("Guild Join Panel").GetComponent<GuildJoinPanelPopupBehaviour>();
        panel.Display(guildsList[(int)((IEZDragDrop)obj).Data].id, GuildJoinPanelPopupBehaviour.From.GuildWars);
    }

    /// <summary>
    /// Time can pass between filling and clicking, so the season window is checked again; outside
    /// it the player is told to wait and the list is reloaded.
    /// </summary>
    public void OnFightButton(IUIObject obj) {
       int minutesTillTheEndOfSeason = (int)((endOfSeason.Ticks / 10000L - GameManager.GetTimeNowInMiliseconds()) / 60000L);
       int hoursTillTheEndOfSeason = minutesTillTheEndOfSeason / 60;
       int minutesSinceTheStartOfSeason = (11520 - minutesTillTheEndOfSeason);
       
       if(hoursTillTheEndOfSeason >= 4 && minutesSinceTheStartOfSeason >= 30) {
            int protectionTimeLeftInSeconds = (int)((guildsList[guildPosition].protectionEnd.Ticks - GameManager.GetTimeNowInMiliseconds() * 10000) / 10000000);
            
            // Turns a rank into a tenth of the list: the player's rank plus one divided by the
            // guild count.
            int bucketFactorP = RoundUpBucketFactor((guildPosition + 1) / (float)guildsList.Count);
            int bucketFactorE = RoundUpBucketFactor(((int)((IEZDragDrop)obj).Data + 1) / (float)guildsList.Count);
            
            GuildWarsStart warStartPage = GenericPopupBehaviour.GetPopup("Guild War Start").GetComponent<GuildWarsStart>();
            warStartPage.Display(guild,
                                 protectionTimeLeftInSeconds > 0,
                                 bucketFactorP,
                                 guildsList[(int)((IEZDragDrop)obj).Data].name,
                                 guildsList[(int)((IEZDragDrop)obj).Data].emblemId,
                                 guildsList[(int)((IEZDragDrop)obj).Data].id,
                                 guildsList[(int)((IEZDragDrop)obj).Data].score,
                                 null
                                 );
        } else {
            GameObject.Find("Notification").GetComponent<NotificationPanel>().AddText("Wait till the end of season to start a war");
            GameManager.Instance.GetNetworkManager().GetListOfGuildsForWars(guild.BucketID, new OnGuildDataRequestCompleteHandler(OnGuildWarsDataRequestCompleteHandler));
        }
    }

    /// <summary>
    /// Shows a waiting overlay on the "Top" layer while the current war's data is fetched.
    /// </summary>
    public void OnWarStatusButton(IUIObject obj) {
        MapManager.FadeBlackBackground(-1f, -1f, -1f, -1f, -1f, -1, true, "Waiting for server response, please wait...", LayerMask.NameToLayer("Top"));
        GameManager.Instance.GetNetworkManager().GetGuildWarData(guild.currentWarId, guild.Id, new OnGuildDataRequestCompleteHandler(this.OnGuildDataRequestCompleteHandler));
    }
    
    /// <summary>
    /// Whatever the result, the list is cleared, the guild panel closed and the overlay called
    /// again on the "GUI" layer with no text; only a successful reply updates war data and opens
    /// the war panel.
    /// </summary>
    public void OnGuildDataRequestCompleteHandler(GuildDataRequest req) {
        warsSelectableList.ClearList(true);
        guildPanel.CloseWithoutFading();
        MapManager.FadeBlackBackground(-1f, -1f, -1f, -1f, -1f, -1, true, string.Empty, LayerMask.NameToLayer("GUI"));
        if(req.Result == Request.ResultType.Success) {
			GameManager.Instance.UpdateWarData(req.GuildWarData);
            GuildWarPopupBehaviour panel = GenericPopupBehaviour.GetPopup("Guild War Panel").GetComponent<GuildWarPopupBehaviour>();
            panel.Display(req.GuildWarData, false, guildPanel);
            GameManager.Instance.PlayerData.UpdateGuildWarAchievements(req.playerScore.Get());
        }
    }

    /// <summary>
    /// Returns the first j whose threshold (0.1 times j+1) is at least factor: 0.35 passes 0.1, 0.2
    /// and 0.3 and returns 3 at 0.4. A factor above every threshold returns 0.
    /// </summary>
    public int RoundUpBucketFactor(float factor) {
        float threshold = 0.1f;
        for (int j = 0; j < 10; j++)
		{
            if(factor <= threshold)
                return j;
            threshold += 0.1f;
        }
        return 0;
	}
}
