/*
 * Shows a guild-war season league table: league name, subname, icon, reward labels, a countdown
 * and a scroll list of ranked guilds with reward banners. The three Load overloads choose between
 * the bucket chooser (bucket id 0) and a bucket's table. InitVisuals fills the header from the
 * league stats and requests the table. The reply reaches FillList, which reuses pooled rows and
 * banners between fills. Update counts down the season and switches the popup to the lobby once it
 * ends.
 */
using UnityEngine;
using System.Collections.Generic;
using SOLNOZO.Model;

public class SeasonPage : MonoBehaviour {
    /// <summary>
    /// Added to the bonus place count to get the last rewarded rank shown in the reward labels.
    /// </summary>
    private const int TOP_GUILDS_SHOW = 5;
    /// <summary>
    /// Bounds how far past the player's guild position the top-guild slots may still be shown; see
    /// FillList.
    /// </summary>
    private const int DISPLAY_RANGE = 50;
    [SerializeField]
    private UIScrollList m_guildsList;
    [SerializeField]
    private UIListItemContainer m_guildPrefab;
    [SerializeField]
    private UIListItemContainer m_guildRewardedPrefab;
    [SerializeField]
    private UIListItemContainer m_rewardBannerPrefab;

    /// <summary>
    /// FillList uses these pools, so they exist only after Start has run.
    /// </summary>
    private PrefabPool<UIListItemContainer> m_guildItemPool;
    private PrefabPool<UIListItemContainer> m_guildRewardedPool;
    private PrefabPool<UIListItemContainer> m_rewardBannerPool;

    [SerializeField]
    private TopSeasonGuildItem[] m_topGuilds = new TopSeasonGuildItem[3];

    [SerializeField]
    private SpriteText m_bucketName;
    [SerializeField]
    private SpriteText m_seasonTimer;
    [SerializeField]
    private SpriteText m_subname;

    /// <summary>
    /// Rewarded rows and banners are kept here across fills. Rewarded rows are reused by their
    /// offset, and banners by their reward bucket number.
    /// </summary>
    private List<UIListItemContainer> m_rewardBanners = new List<UIListItemContainer>();
    private List<UIListItemContainer> m_guildRewardedItems = new List<UIListItemContainer>();
    [SerializeField]
    private SpriteText[] m_rewardLabels = new SpriteText[5];

    [SerializeField]
    private GameObject m_warsLoadingMessage;
    [SerializeField]
    private PackedSprite leagueIcon;

    /// <summary>
    /// Season end in milliseconds, compared with the current time every frame.
    /// </summary>
    private long m_endOfSeason;
    private Guild m_playerGuild;
    private GuildLeagueStats m_bucketStats;

    [SerializeField]
    private UIButton m_seeOtherButton;
    [SerializeField]
    private GameObject m_inBuckets;
    [SerializeField]
    private GameObject m_outsideBuckets;
    [SerializeField]
    private BucketVariant m_bucketVariant;

    /// <summary>
    /// Guild count of the last table, used for the top-guild rewards.
    /// </summary>
    private int bucketSize;

    void Start(){
        this.m_guildItemPool = new PrefabPool<UIListItemContainer>(this.m_guildPrefab);
        this.m_guildRewardedPool = new PrefabPool<UIListItemContainer>(this.m_guildRewardedPrefab);
        this.m_rewardBannerPool = new PrefabPool<UIListItemContainer>(this.m_rewardBannerPrefab);
        m_seeOtherButton.scriptWithMethodToInvoke = this;
        m_seeOtherButton.AddValueChangedDelegate(OnShowMoreButton);
    }

    public void Load() {
        this.m_outsideBuckets.SetActive(false);
        this.m_inBuckets.SetActive(false);
        this.m_bucketVariant.gameObject.SetActive(true);

        // DateTime ticks are 100 nanoseconds, so dividing by 10000 gives milliseconds, matching
        // GetTimeNowInMiliseconds.
        this.m_endOfSeason = WorldStats.GetInstance().CalculateCurrentSeasonEndDateTime().Ticks / 10000;
        this.m_bucketVariant.Load();
    }

	/// <summary>
	/// A null guild or a negative bucket id becomes 0 and shows the bucket chooser; any other id
	/// shows that bucket's table.
	/// </summary>
	public void Load(Guild guild) {
        short bucketId = 0;
        if (guild != null) {
            bucketId = (short)Mathf.Max(0,guild.BucketID);
        }

        this.m_bucketVariant.gameObject.SetActive(bucketId == 0);
        this.m_inBuckets.SetActive(bucketId != 0);
        this.m_outsideBuckets.SetActive(false);

        this.m_playerGuild = guild;

        if (bucketId == 0) {
            this.Load();
        }
        else {
            InitVisuals(bucketId, guild.bucketType, guild.bucketSubname);
        }
    }

    /// <summary>
    /// Shows the in-bucket view for an explicit bucket. With bucket id 0 the view is shown but
    /// nothing is loaded.
    /// </summary>
    public void Load(short bucketId, short bucketType, short bucketSubname) {
        this.m_outsideBuckets.SetActive(false);
        this.m_inBuckets.SetActive(true);
        this.m_bucketVariant.gameObject.SetActive(false);
        if (bucketId != 0) {
            this.InitVisuals(bucketId, bucketType, bucketSubname);
        }
    }

    private void InitVisuals(short bucketId, short bucketType, short bucketSubname) {
        // The type is raised to at least 1 because the icon frame is the type minus one.
        bucketType = (short)Mathf.Max(1, bucketType);
        Debug.Log(bucketType);
        this.m_bucketStats = WorldStats.GetInstance().GetGuildLeagueStatsByType(bucketType);

        this.m_endOfSeason = WorldStats.GetInstance().CalculateCurrentSeasonEndDateTime().Ticks / 10000;
        this.m_warsLoadingMessage.SetActive(true);

        this.m_guildsList.gameObject.SetActive(false);

        this.m_bucketName.SetText(this.m_bucketStats.GetFullName(), null, false);
        // A negative subname selects the special bucket name key.
        if (bucketSubname >= 0) {
            this.m_subname.SetText(this.m_bucketStats.GetSubName(bucketSubname), null, false);
        }
        else {
            this.m_subname.SetText("{special_bucket_name}", null, false);
        }

        this.leagueIcon.SetFrame(0, bucketType - 1);

        // The labels show rewards for ranks 1 to 4 and for the last rewarded rank. With 3 bonus
        // places, the last label is rank 8 of 8.
        int rewardGuildsCount = this.m_bucketStats.GetBonusPlacesCount() + TOP_GUILDS_SHOW;

        this.m_rewardLabels[0].Text = this.m_bucketStats.GetReward(1, rewardGuildsCount) + " $ge";
        this.m_rewardLabels[1].Text = this.m_bucketStats.GetReward(2, rewardGuildsCount) + " $ge";
        this.m_rewardLabels[2].Text = this.m_bucketStats.GetReward(3, rewardGuildsCount) + " $ge";
        this.m_rewardLabels[3].Text = this.m_bucketStats.GetReward(4, rewardGuildsCount) + " $ge";
        this.m_rewardLabels[4].Text = this.m_bucketStats.GetReward(rewardGuildsCount, rewardGuildsCount) + " $ge";

        // The list stays hidden behind the loading message until OnRequestComplete runs.
        GameManager.Instance.GetNetworkManager().GetGuildSeasonTable(bucketId, this.OnRequestComplete);
    }

    private void OnRequestComplete(GuildDataRequest req) {
        if (req.Result == Request.ResultType.Success) {
            this.m_warsLoadingMessage.SetActive(false);

            this.m_guildsList.gameObject.SetActive(true);
            // The scroll list is started and sized before filling. The fill is skipped if the page
            // was hidden in the meantime, and a failed reply leaves the loading message up.
            this.m_guildsList.Start();
            this.m_guildsList.SetupCameraAndSizes();

            this.AdjustListCamera();

            if (this.gameObject.activeInHierarchy) {
                this.bucketSize = req.GuildList.Count;
                this.FillList(req.GuildList, req.bucketID);
            }
        }
    }

    /// <summary>
    /// Returns the index of the player's guild in the table, or -1 when it is absent. m_playerGuild
    /// must not be null.
    /// </summary>
    private int GetPlayerGuildPosition(List<Guild> guildsList) {
        for (int i = 0; i < guildsList.Count; i++) {
            if (guildsList[i].Id == this.m_playerGuild.Id) {
                return i;
            }
        }

        return -1;
    }

    private int GetRewardGroupPos(WarBucketsStats.RewardGroup rewardGroup, int listIndexOffset, int listCount) {
        if (TOP_GUILDS_SHOW >= rewardGroup.GetTopRank(listCount)) {
            return rewardGroup.GetTopRank(listCount) - 1;
        }
        else if (listIndexOffset + 1 <= rewardGroup.GetBottomRank(listCount)) {
            return Mathf.Max(listIndexOffset, rewardGroup.GetTopRank(listCount) - 1);
        }

        return -1;
    }

    private void FillList(List<Guild> guildsList, short bucketId) {        
        bool isPlayerInGuild = GameManager.Instance.PlayerData.guildRole >= 0;
        // The player's position is looked up only when their guild belongs to the displayed
        // bucket; otherwise it stays -1.
        int playerGuildPos = this.m_playerGuild != null && this.m_playerGuild.BucketID == bucketId ? this.GetPlayerGuildPosition(guildsList) : -1;        
        int listCount = guildsList.Count;

        int displayStart = Mathf.Max(TOP_GUILDS_SHOW, (playerGuildPos - DISPLAY_RANGE));
        // With no player position, displayEnd is at most 49. Top slots at or past displayEnd are
        // hidden; for example, a table of two guilds hides the third slot.
        int displayEnd = Mathf.Min(listCount, (playerGuildPos + DISPLAY_RANGE));

        bool wtLock = WorldStats.GetInstance().GetUncategorizedStats().IsWarSeasonLockActive();

        // Top guilds here
        for (int i = 0; i < this.m_topGuilds.Length; i++) {
            if (i < displayEnd) {
                this.m_topGuilds[i].gameObject.SetActive(true);
                // Each top slot shows the reward for rank i + 1 out of bucketSize guilds.
                this.m_topGuilds[i].Fill(guildsList[i], this.m_playerGuild, isPlayerInGuild, wtLock, this.ShowDetails, this.m_bucketStats.GetReward(i + 1, this.bucketSize));
            }
            else {
                this.m_topGuilds[i].gameObject.SetActive(false);
            }
        }

        // Insertion into the scroll list starts after as many positions as there are top slots.
        int uiIndex = this.m_topGuilds.Length;

        // Remove from the scroll all special items.
        this.RemoveSpecialItems();

        int currentBanner = -1;
        int rewardBucket = -1;
        UIListItemContainer playerGuildItem = null;

        // Guilds from rank 4 on go into the scroll list. The first bonus-place guilds get rewarded
        // rows with no banner. Later guilds get a banner whenever their reward bucket changes,
        // followed by a plain row. With 2 bonus places, ranks 4 and 5 get rewarded rows and rank 6
        // opens the first banner.
        for (int i = 3; i < guildsList.Count; i++) {
            UIListItemContainer item = null;
            int offetedIndex = i - 3;

            if (offetedIndex < this.m_bucketStats.GetBonusPlacesCount()) {
                // Guild with rewards. Doesn't need a banner.
                if (this.m_guildRewardedItems.Count > offetedIndex) {
                    item = this.m_guildRewardedItems[offetedIndex];
                }
                else {
                    item = this.m_guildRewardedPool.Get();
                    this.m_guildRewardedItems.Add(item);
                }

                item.GetComponent<RankedSeasonGuildItem>().Fill(guildsList[i], this.m_playerGuild, isPlayerInGuild, wtLock, this.ShowDetails, i + 1, this.m_bucketStats.GetReward(i + 1, guildsList.Count));

                this.m_guildsList.InsertItem(item, uiIndex++);
            }
            else {
                rewardBucket = this.m_bucketStats.GetRewardBucket(i + 1, guildsList.Count);

                if (rewardBucket != currentBanner) {
                    currentBanner = rewardBucket;
                    UIListItemContainer banner = null;

                    if (this.m_rewardBanners.Count > currentBanner) {
                        banner = this.m_rewardBanners[currentBanner];
                    }
                    else {
                        banner = this.m_rewardBannerPool.Get();
                        this.m_rewardBanners.Add(banner);
                    }

                    banner.GetComponent<SeasonRanksItem>().Fill(this.m_bucketStats.GetReward(i + 1, guildsList.Count));

                    this.m_guildsList.InsertItem(banner.GetComponent<UIListItemFixedContainer>(), uiIndex++);
                }

                // Plain rows left in the list from the last fill are reused in place. A pooled row
                // is inserted only where the list has run out.
                item = this.m_guildsList.GetItem(uiIndex++) as UIListItemContainer;

                if (item == null) {
                    item = this.m_guildItemPool.Get();
                    this.m_guildsList.InsertItem(item, uiIndex - 1);
                }

                item.GetComponent<RankedSeasonGuildItem>().Fill(guildsList[i], this.m_playerGuild, isPlayerInGuild, wtLock, this.ShowDetails, i + 1);
            }

            if (i == playerGuildPos) {
                playerGuildItem = item;
            }
        }

        // Rows past the last used position go back to the pool.
        this.RemoveUnusedItems(uiIndex);

        // Scrolls to the player's row when it is in the scroll list; otherwise scrolls to the top
        // when the table has any guild.
        if (playerGuildItem != null) {
            this.m_guildsList.ScrollToItem(playerGuildItem, 0.0f);
        }
        else if (listCount > 0) {
            this.m_guildsList.ScrollToItem(0, 0.0f);
        }
    }

    private void RemoveSpecialItems() {
        // Rewarded rows and banners are taken out before each fill so they can be re-inserted at
        // new positions without duplicates. Plain rows stay in place and are reused.
        for (int i = 0; i < this.m_guildRewardedItems.Count; i++) {
            this.m_guildsList.RemoveItem(this.m_guildRewardedItems[i], false);
        }

        for (int i = 0; i < this.m_rewardBanners.Count; i++) {
            this.m_guildsList.RemoveItem(this.m_rewardBanners[i], false);
        }
    }

    private void RemoveUnusedItems(int uiIndex) {
        // Walks from the end so that removals do not shift the indices still to be visited.
        for (int listIndex = this.m_guildsList.Count - 1; listIndex >= uiIndex; listIndex--) {
            this.m_guildItemPool.Add(this.m_guildsList.GetItem(listIndex) as UIListItemContainer);
            this.m_guildsList.RemoveItem(listIndex, false);
        }
    }

    private void ShowDetails(int guildId) {
        // The guild panel closes without fading before the selected guild's join panel opens from
        // the season page.
        this.transform.parent.GetComponent<GuildPanelPopupBehaviour>().CloseWithoutFading();
        GuildJoinPanelPopupBehaviour panel = GenericPopupBehaviour.GetPopupWithoutActivation("Guild Join Panel").GetComponent<GuildJoinPanelPopupBehaviour>();
        panel.Display(guildId, GuildJoinPanelPopupBehaviour.From.GuildSeason);
    }

    public void AdjustListCamera() {
        Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), this.m_guildsList);
    }

    /// <summary>
    /// Both overloads return to the bucket chooser. Start registers the overload that takes an
    /// IUIObject with the button.
    /// </summary>
    public void OnShowMoreButton() {
        this.Load();
    }

    public void OnShowMoreButton(IUIObject obj) {
        this.Load();
    }


    void Update() {
        // Remaining time in whole seconds. Once it goes negative, the popup switches to the lobby
        // page, and the timer label is still set in that frame.
        int secondsRemaning = (int)((this.m_endOfSeason - GameManager.GetTimeNowInMiliseconds()) / 1000);
        if (secondsRemaning < 0) {
            this.transform.parent.GetComponent<GuildPanelPopupBehaviour>().ShowPage(GuildPanelPopupBehaviour.Page.Lobby, true);
        }

        m_seasonTimer.SetText("{guild_season_time_left}", "$t", WorldStats.ConvertSecondsToStringDHM(secondsRemaning), false);
    }
}
