/*
 * Guild quest ranking tab. Load requests the rank table, and on success the callback shows the
 * list, sets up its camera and fills it. FillList puts the first three guilds in fixed top slots
 * and the rest in a scroll list. It inserts a reward banner wherever the reward changes and one
 * m_threeDots row for entries whose GuildID is -1. Rows are reused from the list or taken from
 * pools made in Start, so Start must run before any fill. Tapping details closes the guild panel
 * and opens the join panel.
 */
using System.Collections.Generic;
using UnityEngine;
using SOLNOZO.Model;

class QuestRankingVariant : GuildQuestVariant
{
    const int DISPLAY_RANGE = 10;

    [SerializeField]
    private UIScrollList m_guildsList;
    [SerializeField]
    private UIListItemContainer m_threeDots;
    [SerializeField]
    private UIListItemContainer m_guildPrefab;
    [SerializeField]
    private UIListItemContainer m_guildRewardedPrefab;
    [SerializeField]
    private UIListItemContainer m_rewardBannerPrefab;
    PrefabPool<UIListItemContainer> m_guildItemPool;
    PrefabPool<UIListItemContainer> m_guildRewardedPool;
    PrefabPool<UIListItemContainer> m_rewardBannerPool;
    [SerializeField]
    private TopExpeditionGuildItem[] m_topGuilds = new TopExpeditionGuildItem[3];

    [SerializeField]
    private GameObject m_loadingMessage;

    List<UIListItemContainer> m_rewardBanners = new List<UIListItemContainer>();
    List<UIListItemContainer> m_guildRewardedItems = new List<UIListItemContainer>();
    int m_bucketSize;
    Guild m_playerGuild;

    void Start()
    {
        m_guildItemPool = new PrefabPool<UIListItemContainer>(m_guildPrefab, 0);
        m_guildRewardedPool = new PrefabPool<UIListItemContainer>(m_guildRewardedPrefab, 0);
        m_rewardBannerPool = new PrefabPool<UIListItemContainer>(m_rewardBannerPrefab, 0);
    }

    public override void Load(Guild guild, GuildQuestProgress progress)
    {
        m_playerGuild = guild;
        GameManager.Instance.GetNetworkManager().GetGuildQuestRankTable(OnRequestComplete);
    }

    void OnRequestComplete(GuildDataRequest req)
    {
        if (req.Result == Request.ResultType.Success)
        {
            // On any other result nothing changes here.
            m_loadingMessage.SetActive(false);
            m_guildsList.gameObject.SetActive(true);
            m_guildsList.Start();
            m_guildsList.SetupCameraAndSizes();
            AdjustListCamera();
            // The list is filled only if this tab is still active when the reply arrives.
            if (gameObject.activeInHierarchy)
            {
                m_bucketSize = req.ExpeditionRanking.Count;
                FillList(req.ExpeditionRanking, req.bucketID);
            }
        }
    }

    void FillList(List<GuildDataRequest.ExpeditionRecord> guildsList, short bucketId)
    {
        UncategorizedStats stats = WorldStats.GetInstance().GetUncategorizedStats();

        // The result is -1 when there is no player guild or it sits in another bucket.
        int playerGuildPosition = (m_playerGuild == null || m_playerGuild.BucketID != bucketId) ? -1 : GetPlayerGuildPosition(guildsList);
        int guildsCount = guildsList.Count;
        // displayTo only decides which top slots are shown; e.g. with no player guild and 2 guilds
        // it is min(2, -1 + 10) = 2, so slot 2 is hidden.
        int displayTo = Mathf.Min(guildsCount, playerGuildPosition + DISPLAY_RANGE);
        int uiIndex;

        // Fill Top3
        for (uiIndex = 0; uiIndex < m_topGuilds.Length; ++uiIndex)
        {
            if (uiIndex < displayTo)
            {
                m_topGuilds[uiIndex].gameObject.SetActive(true);
                m_topGuilds[uiIndex].Fill(guildsList[uiIndex], m_playerGuild, ShowDetails, stats.GetGuildQuestRewardForPlace(uiIndex, 3));
            }
            else
            {
                m_topGuilds[uiIndex].gameObject.SetActive(false);
            }
        }

        // uiIndex leaves the top loop equal to m_topGuilds.Length, and the scroll list is written
        // from that index on. Banners, rewarded rows and m_threeDots are taken out first, so items
        // left from an earlier fill are guild rows that can be refilled in place.
        RemoveSpecialItems();

        int currentReward = -1;
        int reward = -1;
        UIListItemContainer playerItem = null;
        bool threeDotsAdded = false;
        for (int listIndex = m_topGuilds.Length; listIndex < guildsList.Count; listIndex++)
        {
            // GuildID -1 marks a gap in the ranking, and a run of gaps yields only one m_threeDots
            // row.
            if (guildsList[listIndex].GuildID == -1)
            {
                if (threeDotsAdded)
                    continue;
                m_threeDots.gameObject.SetActive(true);
                m_guildsList.InsertItem(m_threeDots, uiIndex);
                threeDotsAdded = true;
                ++uiIndex;
            }
            else
            { 
                UIListItemContainer guildItem = null;

                // A banner goes before each row whose reward differs from the previous row's.
                // currentReward starts at -1, so the first ranked row gets a banner unless its
                // reward is itself -1.
                reward = stats.GetGuildQuestRewardForPlace(guildsList[listIndex].Rank, 3);
                if (reward != currentReward)
                {
                    currentReward = reward;
                    UIListItemContainer rewardBanner = null;
                    // Banners are cached in m_rewardBanners by the reward value as an index; when
                    // the list is shorter than that, a pooled banner is appended.
                    if (m_rewardBanners.Count > currentReward)
                    {
                        rewardBanner = m_rewardBanners[currentReward];
                    }
                    else
                    {
                        rewardBanner = m_rewardBannerPool.Get();
                        m_rewardBanners.Add(rewardBanner);
                    }

                    rewardBanner.GetComponent<SeasonRanksItem>().Fill(reward);
                    m_guildsList.InsertItem(rewardBanner.GetComponent<UIListItemFixedContainer>(), uiIndex++);
                }
                
                // The row already at this position is reused if it is a UIListItemContainer;
                // otherwise one is pulled from the pool. uiIndex has already been advanced, hence
                // uiIndex - 1.
                guildItem = m_guildsList.GetItem(uiIndex++) as UIListItemContainer;

                if (guildItem == null)
                {
                    guildItem = m_guildItemPool.Get();
                    m_guildsList.InsertItem(guildItem, uiIndex - 1);
                }

                // The overload without a reward is used, so these rows get the regular or player
                // tint.
                guildItem.GetComponent<RankedExpeditionGuildItem>().Fill(guildsList[listIndex], m_playerGuild, ShowDetails, guildsList[listIndex].Rank);

                if (listIndex == playerGuildPosition)
                {
                    playerItem = guildItem;
                }
            }
        }

        // Items from uiIndex on are left over from an earlier, longer fill, and each one goes back
        // to the guild pool.
        RemoveUnusedItems(uiIndex);

        if (!threeDotsAdded)
        {
            m_threeDots.gameObject.SetActive(false);
        }

        // The list scrolls to the player's row, or to the top when there is any data.
        if (playerItem != null)
        {
            m_guildsList.ScrollToItem(playerItem, 0f);
        }
        else if (guildsCount > 0)
        {
            m_guildsList.ScrollToItem(0, 0f);
        }
    }

    void RemoveSpecialItems()
    {
        for (int i = 0; i < m_guildRewardedItems.Count; ++i)
        {
            m_guildsList.RemoveItem(m_guildRewardedItems[i], false);
        }

        for (int i = 0; i < m_rewardBanners.Count; ++i)
        {
            m_guildsList.RemoveItem(m_rewardBanners[i], false);
        }

        m_guildsList.RemoveItem(m_threeDots, false);
    }

    void RemoveUnusedItems(int uiIndex)
    {
        for (int i = m_guildsList.Count - 1; i >= uiIndex; --i)
        {
            m_guildItemPool.Add(m_guildsList.GetItem(i) as UIListItemContainer);
            m_guildsList.RemoveItem(i, false);
        }
    }

    int GetPlayerGuildPosition(List<GuildDataRequest.ExpeditionRecord> guildsList)
    {
        for (int i = 0; i < guildsList.Count; ++i)
        {
            if (guildsList[i].GuildID == m_playerGuild.Id)
            {
                return i;
            }
        }

        return -1;
    }

    void ShowDetails(int guildId)
    {
        // The grandparent transform must carry GuildPanelPopupBehaviour; that panel closes before
        // the join panel opens for the chosen guild.
        transform.parent.parent.GetComponent<GuildPanelPopupBehaviour>().CloseWithoutFading();
        GuildJoinPanelPopupBehaviour panel = GenericPopupBehaviour.GetPopupWithoutActivation("Guild Join Panel").GetComponent<GuildJoinPanelPopupBehaviour>();
        panel.Display(guildId, GuildJoinPanelPopupBehaviour.From.ExpeditionRanking);
    }

    public void AdjustListCamera()
    {
        Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), m_guildsList);
    }
}
