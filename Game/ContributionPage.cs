/*
 * Shows the guild's honor rank and its three donation categories (guild size, guild wars, donation
 * size) as rows in a scroll list. Load stores the guild, refreshes the honor values, and raises
 * any donation levels the guild has reached. It builds the three rows once and then requests
 * donation timestamps. The reply sets each row's expiration labels and tick fields, and only when
 * all three succeed are the row values filled. Update pushes the stored ticks into the rows every
 * frame. The button handlers open the donation popup for their category.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SOLNOZO.Model;

public class ContributionPage: MonoBehaviour {

    public Guild PlayerGuild { get; private set; }

    [SerializeField]
    private UIProgressBar m_rankProgressBar;

    [SerializeField]
    private SpriteText m_goldLootBonus;

    [SerializeField]
    private SpriteText m_beerLootBonus;

    [SerializeField]
    private SpriteText m_defenseCapacityBonus;

    [SerializeField]
    private GameObject m_NextRankItems;

    [SerializeField]
    private GameObject m_honorCongratulations;

    [SerializeField]
    private PackedSprite m_honorRankIcon;

    [SerializeField]
    private SpriteText m_honorRankName;

    [SerializeField]
    private UIPanel m_honorPanel;

    /// <summary>
    /// Expiration tick values are written by the timestamp reply through ref arguments and pushed
    /// into the matching row every frame by Update. They stay 0 until that reply arrives.
    /// </summary>
    private long donationSizeTicks = 0L;
    private long guildSizeTicks = 0L;
    private long guildWarsTicks = 0L;
    /// <summary>
    /// Holds the three donation rows in creation order: index 0 is guild size, 1 is guild wars and
    /// 2 is donation size. Every other method indexes the rows by these positions.
    /// </summary>
    private List<ContributionListItem> m_contributionItems = new List<ContributionListItem>(3);

    [SerializeField]
    private UIScrollList m_contributionList;

    [SerializeField]
    private GameObject m_contributionItemPrefab;

    public void Load(Guild guild) {
        this.PlayerGuild = guild;

        // A null guild closes the whole guild panel instead of showing an empty page. PlayerGuild
        // is still set to null first, which makes the button handlers do nothing.
        if (guild == null) {
            var panel = GenericPopupBehaviour.GetPopup("Guild Panel");
            panel.GetComponent<GuildPanelPopupBehaviour>().Close();
            return;
        }

        this.UpdateHonorPageValues();
        this.UpdateReachedLevel();

        // Rows are built only while the scroll list is empty, so reloading the page reuses the
        // three existing rows instead of appending duplicates.
        if (this.m_contributionList.Count == 0) {
            var guildSizeDonateItem = (Instantiate(this.m_contributionItemPrefab) as GameObject).GetComponent<ContributionListItem>();
            this.m_contributionItems.Add(guildSizeDonateItem);
            guildSizeDonateItem.Init(GuildDonationStats.Type.GUILD_SIZE, this.OnGuildSizeButton, guild, "{guild_donation_page_guild_size}");
            this.m_contributionList.AddItem(guildSizeDonateItem.gameObject);

            var donateItem = (Instantiate(this.m_contributionItemPrefab) as GameObject).GetComponent<ContributionListItem>();
            this.m_contributionItems.Add(donateItem);
            donateItem.Init(GuildDonationStats.Type.GUILD_WARS, OnGuildWarsButton, guild, "{guild_donation_page_guild_wars}");
            this.m_contributionList.AddItem(donateItem.gameObject);

            var donationSizeDonateItem = (Instantiate(this.m_contributionItemPrefab) as GameObject).GetComponent<ContributionListItem>();
            this.m_contributionItems.Add(donationSizeDonateItem);
            donationSizeDonateItem.Init(GuildDonationStats.Type.DONATION_SIZE, this.OnDonationSizeButton, guild, "{guild_donation_page_donation_size}");
            this.m_contributionList.AddItem(donationSizeDonateItem.gameObject);
        }

        // Row values are filled only after this reply arrives, in
        // OnGuildDataRequestCompleteHandler.
        GameManager.Instance.GetNetworkManager().GetDonationTimestamps(this.OnGuildDataRequestCompleteHandler);
    }

    void Update() {
        // Runs every frame and needs Load to have created the three rows. Each row receives the
        // tick value of its own category.
        this.m_contributionItems[2].UpdateTimestampForDonationExpiration(this.donationSizeTicks);
        this.m_contributionItems[0].UpdateTimestampForDonationExpiration(this.guildSizeTicks);
        this.m_contributionItems[1].UpdateTimestampForDonationExpiration(this.guildWarsTicks);
    }

    public void UpdateHonorPageValues() {
        // The honor level is one-based, while the rank table and the icon frames are zero-based;
        // hence the minus one.
        int honorLevel = GameManager.GetPlayerData().GetHonorLevel() - 1;
        int myHonorXP = GameManager.GetPlayerData().GetHonorExp();
        List<HonorStats> ranks = WorldStats.GetInstance().GetHonorStats();

        m_goldLootBonus.Text = "+" + WorldStats.GetInstance().GetHonorBonusPercentageValue(honorLevel, 0).ToString() + "%";
        m_beerLootBonus.Text = "+" + WorldStats.GetInstance().GetHonorBonusPercentageValue(honorLevel, 1).ToString() + "%";
        m_defenseCapacityBonus.SetText("{guild_defense_capacity_bonus_slots}", "$d", WorldStats.GetInstance().GetHonorBonusValue(honorLevel, 2).ToString(), false);

        m_honorRankName.Text = "{honor_" + ranks[honorLevel].GetName() + "}";
        m_honorRankIcon.SetFrame(0, honorLevel);

        // At the last rank, the next-rank items give way to the congratulations object, and the
        // progress bar keeps its previous value.
        m_NextRankItems.SetActive(honorLevel < ranks.Count - 1);
        m_honorCongratulations.SetActive(honorLevel >= ranks.Count - 1);

        if (honorLevel < ranks.Count - 1) {
            // Progress is the XP earned since reaching the current rank over the XP gap to the
            // next rank. With 1300 XP, 1000 needed for the current rank and a gap of 600, the bar
            // is 300/600 = 0.5 and the label reads 300/600.
            m_rankProgressBar.Value = (myHonorXP - ranks[honorLevel].GetTotalXpNeededForThisLevel()) / (float)ranks[honorLevel + 1].GetXpDifferenceFromPreviuos();
            m_rankProgressBar.transform.FindChild("RankProgressLabel").GetComponent<SpriteText>().Text = (myHonorXP - ranks[honorLevel].GetTotalXpNeededForThisLevel()).ToString() + "/" + ranks[honorLevel + 1].GetXpDifferenceFromPreviuos().ToString();
        }
    }

    public void UpdateReachedLevel() {
        List<List<GuildDonationStats>> guildDonationStats = WorldStats.GetInstance().GetGuildDonationStats();
        // For each donation type that has a table entry beyond the current level, the guild's
        // donations above the previous level's total price are compared with that entry's price
        // step. With a previous total of 5000, donations of 7200 and a step of 2000, the surplus
        // of 2200 meets the step and the level rises. At most one level is added per type per
        // call.
        foreach (GuildDonationStats.Type donationType in System.Enum.GetValues(typeof(GuildDonationStats.Type))) {
            int currentLevel = this.PlayerGuild.GetDonationLevel(donationType);
            if (guildDonationStats[(int)donationType].Count > currentLevel) {
                long diffFromPreviousLevel = guildDonationStats[(int)donationType][currentLevel].GetPriceDiffFromPreviousLevel();
                long playerDonationDiffFromPreviousLevel = this.PlayerGuild.GetDonationValue(donationType) - guildDonationStats[(int)donationType][currentLevel - 1].GetTotalPrice();
                if (diffFromPreviousLevel <= playerDonationDiffFromPreviousLevel) {
                   this.PlayerGuild.BumpDonationLevel(donationType);
                }
            }
        }
    }

    /// <summary>
    /// Each button handler passes its category's currency, level and donated total. Guild size and
    /// guild wars are paid in gold; donation size is paid in beer.
    /// </summary>
    public void OnGuildSizeButton(IUIObject obj) {
        if (this.PlayerGuild != null) {
            DisplayDonateToGuild(ShopStats.Currency.Gold, GuildDonationStats.Type.GUILD_SIZE, this.PlayerGuild.Id, this.PlayerGuild.guildSizeDonationsLevel, this.PlayerGuild.guildSizeDonations);
        }
    }

    public void OnDonationSizeButton(IUIObject obj) {
        if (this.PlayerGuild != null) {
            DisplayDonateToGuild(ShopStats.Currency.Beer, GuildDonationStats.Type.DONATION_SIZE, this.PlayerGuild.Id, this.PlayerGuild.donationSizeDonationsLevel, this.PlayerGuild.donationSizeDonations);
        }
    }

    public void OnGuildWarsButton(IUIObject obj) {
        if (this.PlayerGuild != null) {
            DisplayDonateToGuild(ShopStats.Currency.Gold, GuildDonationStats.Type.GUILD_WARS, this.PlayerGuild.Id, this.PlayerGuild.guildWarsDonationsLevel, this.PlayerGuild.guildWarsDonations);
        }
    }

    private void DisplayDonateToGuild(ShopStats.Currency currency, GuildDonationStats.Type donationType, int guildId, int guildDonationLevel, long guildDonations) {
        // The donation popup opens only when the player holds at least 1000 of the category's
        // currency. Otherwise an error notice is shown whose text key ends in gold or beer.
        if ((currency == ShopStats.Currency.Gold ? GameManager.GetPlayerData().GetGold() : GameManager.GetPlayerData().GetBeer()) >= 1000) {
            GameObject panel = GenericPopupBehaviour.GetPopup("DonateToGuildPanel");
            if (panel) {
                // The guild panel is closed before the donation panel opens, and this page is
                // handed to the donation panel so it can call back into it.
                this.transform.parent.GetComponent<GuildPanelPopupBehaviour>().Close();
                panel.GetComponent<DonateToGuildPanelBehaviour>().Display(donationType, this.PlayerGuild.Id, guildDonationLevel, guildDonations, this);
            }
        }
        else {
            ImportantGameObjectHolder.notificationPanel.AddText("{guild_donation_not_enough_" + (currency == ShopStats.Currency.Gold ? "gold}" : "beer}"), NotificationPanel.NotificationType.Error, false);
        }
    }

    public void UpdateVaultPageValues() {
        if (this.PlayerGuild == null) {
            return;
        }

        var guildDonationStats = WorldStats.GetInstance().GetGuildDonationStats();

        m_contributionItems[0].UpdateValues(guildDonationStats, "{guild_donation_page_donation_guild_size_bonus}", this.PlayerGuild.guildSizeDonationsLevel, this.PlayerGuild.guildSizeDonations);
        m_contributionItems[2].UpdateValues(guildDonationStats, "{guild_donation_page_donation_donation_size_bonus}", this.PlayerGuild.donationSizeDonationsLevel, this.PlayerGuild.donationSizeDonations);
        m_contributionItems[1].UpdateValues(guildDonationStats, "{guild_donation_page_donation_wars_bonus}", this.PlayerGuild.guildWarsDonationsLevel, this.PlayerGuild.guildWarsDonations);

        // Re-fits the list camera after the row values change.
        Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), this.m_contributionList);
    }

    public void OnGuildDataRequestCompleteHandler(GuildDataRequest req) {
        // Only a successful reply for the expected method is used. Any other reply leaves the rows
        // without expiration labels or values.
        if (req.Result == Request.ResultType.Success && req.Method == "gdt") {

            bool allExpirationLabelsSet = true;

            // The non-short-circuit &= makes all three rows initialize their labels and write
            // their tick fields, even when an earlier call returns false. Values are refreshed
            // only if all three calls succeed.
            allExpirationLabelsSet &= m_contributionItems[1].InitDonationExpirationLabels(req.guildWarsDonationTimestamp, ref this.guildWarsTicks);
            allExpirationLabelsSet &= m_contributionItems[2].InitDonationExpirationLabels(req.donationSizeDonationTimestamp, ref this.donationSizeTicks);
            allExpirationLabelsSet &= m_contributionItems[0].InitDonationExpirationLabels(req.guildSizeDonationTimestamp, ref this.guildSizeTicks);

            if (allExpirationLabelsSet) {
                this.UpdateVaultPageValues();
            }
        }
    }

    public void StartHonorExpAnimation(int exp, GuildDonationStats.Type type) {
        // The row is chosen by the donation type's integer value, so the right button is found
        // only while that value matches the row's position in m_contributionItems.
        Transform startTransform = this.m_contributionItems[(int)type].m_button.transform;
        if (startTransform != null) {
            this.transform.parent.GetComponent<GuildPanelPopupBehaviour>().StartHonorExpAnimationWithDelay(exp, startTransform, this.m_honorPanel);
        }
    }    

    /// <summary>
    /// Each of the four Show…Details methods opens the shared details popup with a fixed text key.
    /// </summary>
    public void ShowHonorDetails() {
        DetailsPopupBehaviour.DisplayDetails("{HONOR_DETAILS}");
    }

    public void ShowBeerBonusDetails() {
        DetailsPopupBehaviour.DisplayDetails("{BEER_BONUS_DETAILS}");
    }

    public void ShowDefenseCapacityDetails() {
        DetailsPopupBehaviour.DisplayDetails("{DEFENSE_CAPACITY_DETAILS}");
    }

    public void ShowGoldBonusDetails() {
        DetailsPopupBehaviour.DisplayDetails("{GOLD_BONUS_DETAILS}");
    }
}
