/*
 * Drives the side and notification buttons of the edit HUD and the flows behind them.
 * OnNotificationButton and UpdateNotificationStamp read the same sources: unseen replays, the
 * changelog cooldown, new war log entries and new guild gifts. The first picks one popup and
 * queues it with the notification manager; the second shows the total on the stamp. Chapter
 * rewards go from a capacity check, through an optional confirmation and a troop choice panel, to
 * GameManager.CollectChapterReward. Trap rearming spends the trap's build currency for one trap,
 * or gems for all traps. DisplayCurrentOffer and DisplayActivities decide which side buttons are
 * visible and start their countdowns, and the file ends with the edit mode flags and toggles.
 */
using System;
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;

public partial class EditUIManager : MonoBehaviour
{
    /// <summary>
    /// Picks one popup to open and queues it with the notification manager. Returns early while
    /// IsLegitToDisplayUberInfoPopup is false.
    /// </summary>
    public void OnNotificationButton()
    {
        if (!IsLegitToDisplayUberInfoPopup())
            return;

        int newEventsNumber = 0;
        bool replayPresent = false;
        bool changelogPresent = false;
        bool warLogPresent = false;
        bool newGiftPresent = false;

        NotificationManager notificationManager = GameManager.Instance.notificationManager;

        // check if there are new replays
        if (GameManager.GetPlayerData() != null)
        {
            List<Replay> replays = GameManager.GetPlayerData().GetReplays();
            if (replays != null)
            {
                // Stops at the first unseen replay, so replays add at most one to newEventsNumber,
                // however many are unseen.
                for (int i = 0; i < replays.Count; i++)
                {
                    if (!replays[i].seen)
                    {
                        newEventsNumber += 1;
                        replayPresent = true;
                        break;
                    }
                }
            }
        }

        // check if the changelog is not on cooldown
        if (!GameManager.GetPlayerData().IsChangelogOnCooldown())
        {
            newEventsNumber += 1;
            changelogPresent = true;
        }

        // are there new WarLog items?
        if (uberInfoPopup.WarLogPopup.GetNewWarLogNumber() > 0)
        {
            warLogPresent = true;
            newEventsNumber += 1;
        }

        // are there new gifts?
        if (uberInfoPopup.GuildBonusPopup.GetNewGiftsNumber() > 0)
        {
            newGiftPresent = true;
            newEventsNumber += 1;
        }

        // make sure any previous event is not enqueued anymore
        if (notificationOnScreenIsEmpty != null)
        {
            GameManager.Instance.notificationManager.UnregisterFromQueue(notificationOnScreenIsEmpty);
        }

        // register in the right callback
        if (newEventsNumber == 0)
        {
            notificationOnScreenIsEmpty = DisplayReplayPopup;
        }
        else if (changelogPresent)
        {
            notificationOnScreenIsEmpty = DisplayChangelogPopup;
        }
        else if (warLogPresent)
        {
            notificationOnScreenIsEmpty = DisplayWarLogPopup;
        }
        else if (newGiftPresent)
        {
            notificationOnScreenIsEmpty = DisplayGuildBonusPopup;
        }
        else if (replayPresent)
        {
            notificationOnScreenIsEmpty = DisplayReplayPopup;
        }



        // only allow new notifications if not in the tutorial
        if (!GameManager.GetPlayerData().IsInTutorial())
        {
            notificationManager.RegisterInQueue(notificationOnScreenIsEmpty);
        }
    }

    /// <summary>
    /// Counts items rather than categories: one for an available changelog, one per unseen replay,
    /// plus the new war log and gift counts. For example, an available changelog, 2 unseen replays,
    /// 3 war log entries and no gifts give 6.
    /// </summary>
    public void UpdateNotificationStamp()
    {
        int stampNumber = 0;
        if (GameManager.GetPlayerData() != null && !GameManager.GetPlayerData().IsChangelogOnCooldown())
        {
            ++stampNumber;
            // autoShowChangelog is only ever set to true here; this method never clears it.
            autoShowChangelog = true;
        }

        if (GameManager.GetPlayerData() != null)
        {
            List<Replay> replays = GameManager.GetPlayerData().GetReplays();
            if (replays != null)
            {
                for (int i = 0; i < replays.Count; i++)
                {
                    if (!replays[i].seen)
                    {
                        ++stampNumber;
                    }
                }
            }
        }

        stampNumber += uberInfoPopup.WarLogPopup.GetNewWarLogNumber();

        stampNumber += uberInfoPopup.GuildBonusPopup.GetNewGiftsNumber();

        UpdateNotificationStamp(stampNumber);
    }

    /// <summary>
    /// The label text is written even at zero, when the stamp is hidden.
    /// </summary>
    public void UpdateNotificationStamp(int stampNumber)
    {
        // hide the stamp if the number is zero
        NotificationStamp.SetActive(stampNumber != 0);

        NotificationStamp.transform.Find("Label").GetComponent<SpriteText>().Text = stampNumber.ToString();
    }

    /// <summary>
    /// All of these must hold: the loading screen is done, the info popup is ready, gifts are
    /// acknowledged, and neither architect mode nor buy mode is active.
    /// </summary>
    private bool IsLegitToDisplayUberInfoPopup()
    {
        return GameManager.Instance.loadinScreenDone && uberInfoPopup.IsReady() && giftsAcknowledged && !IsArchitectMode() && !IsBuyMode();
    }

    /// <summary>
    /// Waits at least one second, then re-checks once a second until popups are allowed. After that
    /// it refreshes the stamp and opens the notification popup once.
    /// </summary>
    System.Collections.IEnumerator DisplayUberInfoPopupAtStart()
    {
        do
        {
            yield return new WaitForSeconds(1.0f);
        }
        while (!IsLegitToDisplayUberInfoPopup());

        UpdateNotificationStamp();

        // joinedPopupShownAtStart is set before the CanShowPopup check. If popups are blocked at
        // that moment, the automatic opening is skipped for good.
        if (!joinedPopupShownAtStart)
        {
            joinedPopupShownAtStart = true;
            if (GenericPopupBehaviour.CanShowPopup())
            {
                OnNotificationButton();
            }
        }
    }

    /// <summary>
    /// Pops the quest cloud in and registers the display with the activities panel, but only while
    /// a current quest exists.
    /// </summary>
    public void DisplayQuestPopup()
    {
        Quest quest = WorldStats.GetInstance().CurrentQuest;

        if (quest != null)
        {
            QuestCloud.PopIn();
            ActivitiesPanel.RegisterDisplay();
        }
    }

    /// <summary>
    /// Returns true only when the whole current chapter reward fits. Every beer, gold or nectar
    /// bonus must fit in the free capacity of that currency, and the artifact bonuses must fit in
    /// the free artifact slots. Other currencies are not checked.
    /// </summary>
    private bool IsAbleToClaimWholeChapterReward()
    {
        Player player = GameManager.GetPlayerData();
        Chapter chapter = player.Diary.GetCurrentChapter();
        List<Bonus> bonusesList = chapter.GetCorrectBonusList(player);

        int artifactCount = 0;

        foreach (Bonus bonus in bonusesList)
        {
            if (bonus is CurrencyBonus)
            {
                CurrencyBonus currencyBonus = (CurrencyBonus)bonus;
                int currencyAmount = player.GetCurrencyAmountFromBonus(currencyBonus);
                switch (currencyBonus.Currency)
                {
                    case SOLNOZO.Model.ShopStats.Currency.Beer:
                        // Free space is capacity minus the current amount. For example, a capacity
                        // of 1000 holding 900 fails for a 150 beer bonus.
                        if (player.GetBeerCapacity() - player.GetBeer() < currencyAmount)
                            return false;
                        break;
                    case SOLNOZO.Model.ShopStats.Currency.Gold:
                        if (player.GetGoldCapacity() - player.GetGold() < currencyAmount)
                            return false;
                        break;
                    case SOLNOZO.Model.ShopStats.Currency.Nectar:
                        if (player.GetNectarCapacity() - player.GetNectar() < currencyAmount)
                            return false;
                        break;
                }
            }
            else if (bonus is ArtifactBonus)
            {
                if (player.Artifacts.IsFull())
                    return false;
                ++artifactCount;
            }
        }

        // The artifact limit is 24 slots. For example, with 22 artifacts held, three artifact
        // bonuses give 3 > 2, so the check fails.
        if (artifactCount > 24 - player.Artifacts.GetList().Count)
            return false;

        return true;
    }

    /// <summary>
    /// Collects the current chapter reward with a troop choice. When part of the reward would not
    /// fit, the player is first asked to confirm; "no" reopens the quest page.
    /// </summary>
    public void CollectChapterReward(IUIObject obj)
    {
        Player player = GameManager.GetPlayerData();
        // Does nothing when there is no current chapter or its reward was already taken.
        if (player.Diary.GetCurrentChapter() == null || player.Diary.IsChapterRewardTaken())
            return;

        if (IsAbleToClaimWholeChapterReward())
            CollectChapterTroopReward(obj);
        else
        {
            ActivitiesPanel.Close();
            ConfirmationPopupBehaviour popup = GenericPopupBehaviour.GetPopupWithoutActivation(
                "ConfirmationPanel").GetComponent<ConfirmationPopupBehaviour>();

            popup.Display(
                "{newconfirm_title}",
                "{Chapter_Reward_Confirmation}",
                "{yes}",
                "{no}",
                CollectChapterTroopReward,
                (IUIObject o) =>
                {
                    ActivitiesPanel.Display(TabbedPopupBehaviour.PageType.Quest);
                },
                null,
                null);
        }
    }

    /// <summary>
    /// Opens the troop choice panel when the bonus list holds troops. Each button leads to
    /// FinalizeCollectChapterReward with its own choice, and cancel leads back to the quest page.
    /// Without troops the reward is collected directly with Discard.
    /// </summary>
    private void CollectChapterTroopReward(IUIObject obj)
    {
        Player player = GameManager.GetPlayerData();
        Chapter chapter = player.Diary.GetCurrentChapter();

        List<Bonus> bonusesList = chapter.GetCorrectBonusList(player);

        if (Bonus.IsTroopBonusPresent(bonusesList))
        {
            ActivitiesPanel.Close();
            GenericPopupBehaviour.GetPopupWithoutActivation(
                "Bonus Troops Panel").GetComponent<BonusTroopChoicePanel>().
                    Display(
                        bonusesList,
                        ChapterTroopBonusBoats,
                        ChapterTroopBonusTaverns,
                        ChapterTroopBonusResources,
                        ChapterTroopBonusDiscard,
                        ChapterTroopBonusCancel);
        }
        else
            FinalizeCollectChapterReward(Bonus.TroopChoice.Discard);
    }

    /// <summary>
    /// QuestPage is taken from the activities panel before the panel is shown again on the quest
    /// tab. The reward is animated only when GameManager accepts the collection.
    /// </summary>
    private void FinalizeCollectChapterReward(Bonus.TroopChoice troopChoice)
    {
        Player player = GameManager.GetPlayerData();
        QuestPage questPage = ActivitiesPanel.GetComponentInChildren<QuestPage>();
        ActivitiesPanel.Display(TabbedPopupBehaviour.PageType.Quest);

        Chapter chapter = player.Diary.GetCurrentChapter();

        List<Bonus> bonusesList = chapter.GetCorrectBonusList(player);
        // With the Resources choice, the list used for the animation has its troops converted to
        // currency, so the animation shows the resources granted instead of troops.
        if (troopChoice == Bonus.TroopChoice.Resources)
        {
            bonusesList = Bonus.ChangeTroopsToCurrency(bonusesList, player);
        }

        if (GameManager.Instance.CollectChapterReward(chapter, troopChoice))
        {
            this.StartSecureCoroutine(questPage.NotSoFancyAnimation(bonusesList, false));

        }
    }

    /// <summary>
    /// Same gate as CollectChapterReward, but troops are always discarded and no troop choice panel
    /// is shown.
    /// </summary>
    public void DropChapterReward(IUIObject obj)
    {
        Player player = GameManager.GetPlayerData();
        if (player.Diary.GetCurrentChapter() == null || player.Diary.IsChapterRewardTaken())
            return;

        if (IsAbleToClaimWholeChapterReward())
            FinalizeDropChapterReward(obj);
        else
        {
            ActivitiesPanel.Close();
            ConfirmationPopupBehaviour popup = GenericPopupBehaviour.GetPopupWithoutActivation(
                "ConfirmationPanel").GetComponent<ConfirmationPopupBehaviour>();

            popup.Display(
                "{newconfirm_title}",
                "{Chapter_Reward_Confirmation}",
                "{yes}",
                "{no}",
                FinalizeDropChapterReward,
                (IUIObject o) =>
                {
                    ActivitiesPanel.Display(TabbedPopupBehaviour.PageType.Quest);
                },
                null,
                null);
        }
    }

    private void FinalizeDropChapterReward(IUIObject obj)
    {
        Player player = GameManager.GetPlayerData();

        QuestPage questPage = ActivitiesPanel.GetComponentInChildren<QuestPage>();
        ActivitiesPanel.Display(TabbedPopupBehaviour.PageType.Quest);

        Chapter chapter = player.Diary.GetCurrentChapter();

        List<Bonus> bonusesList = chapter.GetCorrectBonusList(player);

        if (GameManager.Instance.CollectChapterReward(chapter, Bonus.TroopChoice.Discard))
        {
            // The true flag separates this animation from the collect path, which passes false.
            this.StartSecureCoroutine(questPage.NotSoFancyAnimation(bonusesList, true));
        }
    }

    /// <summary>
    /// Each troop choice callback forwards one fixed TroopChoice to FinalizeCollectChapterReward.
    /// </summary>
    private void ChapterTroopBonusBoats(IUIObject obj)
    {
        FinalizeCollectChapterReward(Bonus.TroopChoice.Boats);
    }

    private void ChapterTroopBonusTaverns(IUIObject obj)
    {
        FinalizeCollectChapterReward(Bonus.TroopChoice.Taverns);
    }

    private void ChapterTroopBonusResources(IUIObject obj)
    {
        FinalizeCollectChapterReward(Bonus.TroopChoice.Resources);
    }

    private void ChapterTroopBonusDiscard(IUIObject obj)
    {
        FinalizeCollectChapterReward(Bonus.TroopChoice.Discard);
    }

    /// <summary>
    /// Cancel collects nothing and only returns to the quest tab, so the reward stays available.
    /// </summary>
    private void ChapterTroopBonusCancel(IUIObject obj)
    {
        ActivitiesPanel.Display(TabbedPopupBehaviour.PageType.Quest);
    }

    private void DisplayRearmButtons()
    {
        DisplaySecondaryButtons(true, SecondaryPanelType.RearmPanel);
    }

    private void DisplayRearmAllPopup()
    {
        // The dialog is looked up by name and only used when it carries a
        // RearmTrapsDialogBehaviour.
        GameObject rearmTrapsDisplayObj = GenericPopupBehaviour.GetPopup("RearmTrapsDialog");
        if (rearmTrapsDisplayObj != null && rearmTrapsDisplayObj.GetComponent<RearmTrapsDialogBehaviour>() != null)
        {
            GenericPopupBehaviour.GetPopup("RearmTrapsDialog").GetComponent<RearmTrapsDialogBehaviour>().DisplayIfNecessary();
        }
    }

    /// <summary>
    /// Creates the rearm button for the selected trap and the rearm-all button, and adds both to
    /// DisplayedSecondaryButtons. It then sets the cost, icon and enabled state of each.
    /// </summary>
    private void PrepareRearmTrapsButtons()
    {
        GameObject rearmButtonGo = Instantiate(RearmButtonPrefab) as GameObject;
        GameObject rearmAllButtonGo = Instantiate(RearmAllButtonPrefab) as GameObject;

        Player data = GameManager.GetPlayerData();

        DisplayedSecondaryButtons.Add(rearmButtonGo);
        DisplayedSecondaryButtons.Add(rearmAllButtonGo);

        rearmButtonGo.GetComponent<UIButton>().scriptWithMethodToInvoke = this;
        rearmAllButtonGo.GetComponent<UIButton>().scriptWithMethodToInvoke = this;

        Building kindaTrap = currentBuilding.GetBuildingData();

        var buildingStats = WorldStats.GetInstance().GetRearmBuildingStats(kindaTrap.GetType());
        int currency;
        // A nectar cost hides the gold icon; any other cost is shown as gold and hides the nectar
        // icon.
        if (buildingStats.GetBuildCurrency() == BuildingStats.BuildingProductionType.Nectar)
        {
            currency = data.GetNectar();
            rearmButtonGo.transform.FindChild("IconGold").gameObject.SetActive(false);
        }
        else
        {
            currency = data.GetGold();
            rearmButtonGo.transform.FindChild("IconNectar").gameObject.SetActive(false);
        }

        int rearmCost = buildingStats.GetBuildCost();

        {
            SpriteText costText = rearmButtonGo.transform.FindChild("cost_text").GetComponent<SpriteText>();
            costText.Text = rearmCost.ToString();
            // The cost turns red when it exceeds the player's balance. For example, a cost of 500
            // against 300 gold is red.
            if (rearmCost > currency)
                costText.SetColor(Color.red);
            else
                costText.SetColor(Color.white);
        }

        // The single rearm button stays active only when LivesCounter is below -1+1, that is
        // negative, which matches the condition InstantRearmSelectedTrap requires. Otherwise the
        // button is greyed and both its target and control are disabled.
        if (kindaTrap.LivesCounter > -1)
        {
            UIButton rearmButton = rearmButtonGo.GetComponent<UIButton>();
            rearmButton.Color = Color.gray;
            rearmButtonGo.transform.FindChild("control_text").GetComponent<SpriteText>().Color = Color.gray;
            rearmButtonGo.transform.FindChild("cost_text").GetComponent<SpriteText>().Color = Color.gray;
            rearmButtonGo.transform.FindChild("IconGold").GetComponent<PackedSprite>().Color = Color.gray;
            rearmButtonGo.transform.FindChild("IconNectar").GetComponent<PackedSprite>().Color = Color.gray;
            rearmButton.scriptWithMethodToInvoke = null;
            rearmButton.controlIsEnabled = false;
        }

        // Refreshes the player's trap rearm information before isThereLockedTrap is read below.
        if (GameManager.GetPlayerData() != null)
            GameManager.GetPlayerData().ObtainTrapsRearmInformation();

        // Without player data, or with no locked trap, the rearm-all button is greyed and
        // disabled.
        if (GameManager.GetPlayerData() == null || !GameManager.GetPlayerData().isThereLockedTrap)
        {
            UIButton rearmButton = rearmAllButtonGo.GetComponent<UIButton>();
            rearmButton.Color = Color.gray;
            rearmAllButtonGo.transform.FindChild("control_text").GetComponent<SpriteText>().Color = Color.gray;
            rearmButton.scriptWithMethodToInvoke = null;
            rearmButton.controlIsEnabled = false;
        }

        PrepareRearmAllButton(kindaTrap);
    }

    /// <summary>
    /// Rearms the selected building only when it is a trap with a negative LivesCounter. A gold
    /// cost pays in gold, nectar in nectar, and any other production type in beer.
    /// </summary>
    public void InstantRearmSelectedTrap()
    {
        if (currentBuilding == null)
            return;
        Building kindaTrap = currentBuilding.GetBuildingData();
        if (kindaTrap == null)
            return;
        if (kindaTrap.IsTrap() && kindaTrap.LivesCounter < 0)
        {
            var buildingStats = WorldStats.GetInstance().GetRearmBuildingStats(kindaTrap.GetType());
            if (buildingStats != null)
            {
                ShopStats.Currency currency = buildingStats.GetBuildCurrency() == BuildingStats.BuildingProductionType.Gold
                    ? ShopStats.Currency.Gold
                    : buildingStats.GetBuildCurrency() == BuildingStats.BuildingProductionType.Nectar
                        ? ShopStats.Currency.Nectar
                        : ShopStats.Currency.Beer;
                // The trap is passed as transaction data so the handler can read its type and
                // reset it.
                TransactionsHelper.StartTransaction(currency, buildingStats.GetBuildCost(), OnInstantRearmHandler, kindaTrap,
                    TransactionsHelper.TransactionType.Currencies);
            }
        }
    }

    /// <summary>
    /// On success, the handler looks the stats up again from the trap's type and spends that
    /// currency and cost. It then sets LivesCounter to 0 and refreshes the visuals, player data and
    /// buttons. On failure nothing changes.
    /// </summary>
    void OnInstantRearmHandler(TransactionsHelper helper)
    {
        if (helper.Success)
        {
            Building data = (Building)helper.Data;
            var stats = WorldStats.GetInstance().GetRearmBuildingStats(data.GetType());
            GameManager.GetPlayerData().SpendCurrency(stats.GetBuildCurrency(), stats.GetBuildCost());
            data.LivesCounter = 0;
            currentBuilding.ReinitVisuals();
            UpdatePlayerData();

            RefreshCurrentButtons();
        }
    }

    /// <summary>
    /// Rearms all traps for gems. When a confirmation is needed and the gems fall short, buying
    /// gems is proposed instead. When they are enough, a confirmation popup shows the amount
    /// through the $amount placeholder.
    /// </summary>
    public void AutoRearmAllTraps()
    {
        Player data = GameManager.GetPlayerData();
        if (data == null)
            return;
        int gemAmount = data.GetTrapsRearmCostInGems(Building.TRAPS_AUTO_REARM_MAX);
        if (GameManager.Instance.ShouldDisplayGemSpendingConfirmation(gemAmount))
        {
            if (gemAmount > data.GetHardCurrency())
            {
                ProposeToBuyGems();
            }
            else
            {
                NewConfirmationPopupBehaviour newConfirmationPopup = GenericPopupBehaviour.GetPopupWithoutActivation(
                    "NewConfirmationPanel").GetComponent<NewConfirmationPopupBehaviour>();

                newConfirmationPopup.Display(
                    "{newconfirm_title}",
                    "{newconfirm_rearm_text}",
                    OnAutoRearmAllConfirm,
                    null,
                    false,
                    new Dictionary<string, string>() { { "$amount", gemAmount.ToString() } }
                );
            }
        }
        else
        {
            AutoRearmAllTrapsWithoutConfirmation();
        }

    }

    /// <summary>
    /// SpendHardCurrency decides the path. On success, the traps are rearmed locally, the purchase
    /// is sent to the network manager, autosave is resumed, and the trap visuals and buttons are
    /// refreshed. On failure, a gem transaction is started with no callback, so nothing is rearmed
    /// here.
    /// </summary>
    public void AutoRearmAllTrapsWithoutConfirmation()
    {
        Player data = GameManager.GetPlayerData();
        if (data == null)
            return;
        int gemAmount = data.GetTrapsRearmCostInGems(Building.TRAPS_AUTO_REARM_MAX);
        if (data.SpendHardCurrency(gemAmount))
        {
            data.RearmAllTraps(Building.TRAPS_AUTO_REARM_MAX, BuildingStats.BuildingProductionType.Nothing);
            GameManager.Instance.GetNetworkManager().BuyTrapRearm(data, gemAmount);
            GameManager.Instance.ResumePlayerDataAutosave();
            ImportantGameObjectHolder.editMapManager.ReinitVisualsAllTraps();
            UpdatePlayerData();

            RefreshCurrentButtons();
        }
        else
        {
            TransactionsHelper.StartTransaction(ShopStats.Currency.Gems, gemAmount, null, null,
                TransactionsHelper.TransactionType.Currencies);
        }
    }

    public void OnAutoRearmAllConfirm(IUIObject obj)
    {
        AutoRearmAllTrapsWithoutConfirmation();
    }

    /// <summary>
    /// Hides every offer button first, so at most the button chosen below is visible. Then either a
    /// running non-one-time sale or a valid regular offer picks the button to show.
    /// </summary>
    public void DisplayCurrentOffer()
    {
        // reset offer buttons
        for (int i = 0; i < SideOfferButtonList.Length; i++)
        {
            GameObject go = SideOfferButtonList[i].go;

            if (go != null)
            {
                go.SetActive(false);
            }
        }

        SpecialOffer saleData = null;

        // Sale data is only read while a sale is running and the player is at level 5 or higher.
        if (ActiveSpecialOfferPopup.IsSaleOngoing && GameManager.GetPlayerData().GetLevel() >= 5)
        {
            saleData = SpecialOfferPopupBehaviour.CachedSaleData;
        }

        if (saleData != null && !saleData.IsOneTimeOffer())
        {
            // When the store has no product for the sale's price, the method returns with every
            // offer button still hidden.
            if (!MobileCheckProductExists(saleData))
            {
                return;
            }

            // The first bonus of the first option picks the button. Gold, nectar and beer bonuses
            // get their own buttons, other currencies get none, and a sale without bonuses gets
            // the generic sale button.
            if (saleData.Options[0].Bonuses != null)
            {
                Bonus bonus = saleData.Options[0].Bonuses[0];
                if (bonus is CurrencyBonus)
                {
                    CurrencyBonus currencyBonus = (CurrencyBonus)saleData.Options[0].Bonuses[0];
                    switch (currencyBonus.Currency)
                    {
                        case ShopStats.Currency.Gold:
                            GetSideOfferButton(SideOfferButton.OfferGold).SetActive(true);
                            break;
                        case ShopStats.Currency.Nectar:
                            GetSideOfferButton(SideOfferButton.OfferNectar).SetActive(true);
                            break;
                        case ShopStats.Currency.Beer:
                            GetSideOfferButton(SideOfferButton.OfferBeer).SetActive(true);
                            break;
                    }
                }
                else if (bonus is MasterCraftingBonus)
                {
                    // Free hero item crafting gets the master crafting button; any other master
                    // crafting bonus gets the artifact crafting button.
                    if (bonus is FreeHeroItemCraftBonus)
                        GetSideOfferButton(SideOfferButton.OfferMasterCrafting).SetActive(true);
                    else
                        GetSideOfferButton(SideOfferButton.OfferMasterArtifactCrafting).SetActive(true);
                }
            }
            else
            {
                GetSideOfferButton(SideOfferButton.OfferSale).SetActive(true);
            }

            GameManager.Instance.achievementHelper.HideGreenArrow();

            // Only the button activated above is still active after the reset. Its countdown
            // starts from the sale's end time and its title comes from the sale.
            for (int i = 0; i < SideOfferButtonList.Length; i++)
            {
                GameObject go = SideOfferButtonList[i].go;

                if (go != null && go.activeSelf)
                {
                    go.GetComponent<SideButtonController>().Init(ActiveSpecialOfferPopup.EndOfOfferInMillis, "$value");
                    go.GetComponent<SideButtonController>().Name.SetText(saleData.IconTitle());
                }
            }
        }
        else if (OfferPopupBehaviour.IsCurrentOfferValid())
        {
            // A valid regular offer shows the Loki button for a Loki offer and the house button
            // otherwise. Its countdown starts from the offer's expiration time.
            if (OfferPopupBehaviour.IsCurrentOfferLoki())
                GetSideOfferButton(SideOfferButton.OfferLoki).SetActive(true);
            else
                GetSideOfferButton(SideOfferButton.OfferHouse).SetActive(true);

            GameManager.Instance.achievementHelper.HideGreenArrow();

            for (int i = 0; i < SideOfferButtonList.Length; i++)
            {
                GameObject go = SideOfferButtonList[i].go;
                if (go != null && go.activeSelf)
                {
                    go.GetComponent<SideButtonController>().Init(OfferPopupBehaviour.expirationTime.GetTotalMiliseconds(), "$value");
                    // Here saleData is only non-null for a one-time sale, whose icon title is then
                    // used as the button name.
                    if (saleData != null)
                    {
                        go.GetComponent<SideButtonController>().Name.SetText(saleData.IconTitle());
                    }
                }
            }
        }
    }

    /// <summary>
    /// True when any offer button is present and active.
    /// </summary>
    public bool IsOfferButtonActive()
    {
        for (int i = 0; i < SideOfferButtonList.Length; i++)
        {
            if (SideOfferButtonList[i].go != null && SideOfferButtonList[i].go.activeSelf)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Recomputes which activity buttons the rotation shows. It starts from all four flags false
    /// and falls back to None when nothing else is active.
    /// </summary>
    public void DisplayActivities()
    {
        if (_activeActivities == null)
        {
            _activeActivities = new Dictionary<SideActivityButton, bool>();
        }

        // The loop resets flags for enum values 0 through 3 and relies on SideActivityButton
        // having exactly those values.
        for (int i = 0; i < 4; i++)
        {
            _activeActivities[(SideActivityButton)i] = false;
        }

        bool isNonePresent = false;
        // The quest button counts only after its icon has downloaded and while the quest has not
        // ended. isNonePresent becomes true as soon as any activity is shown.
        if (WorldStats.GetInstance().CurrentQuest != null && ImportantGameObjectHolder.editUIManager.QuestIconDownloaded)
        {
            if (!WorldStats.GetInstance().CurrentQuest.HasEnded())
            {
                isNonePresent = true;
                _activeActivities[SideActivityButton.Quest] = true;
                GetSideActivityButton(SideActivityButton.Quest).GetComponent<QuestSideButtonController>().Init(WorldStats.GetInstance().CurrentQuest.EndDate.GetTotalMiliseconds(), "{time_left}:$nl[#FF9027FF]$value");
                GetSideActivityButton(SideActivityButton.Quest).GetComponent<QuestSideButtonController>().Name.SetText(WorldStats.GetInstance().CurrentQuest.GetName());
            }
        }

        if (QuestIntroPopupBehaviour.QuestRequestFinished)
        {
            // Event buttons wait for the quest request to finish, and, when a quest exists, for
            // its icon as well.
            if (WorldStats.GetInstance().CurrentQuest == null || (WorldStats.GetInstance().CurrentQuest != null && ImportantGameObjectHolder.editUIManager.QuestIconDownloaded))
            {
                if (GameManager.Instance.CachedBattleEventData != null && IsBattleEventActive())
                {
                    isNonePresent = true;
                    _activeActivities[SideActivityButton.EventBattle] = true;
                    EventData eventData = GameManager.Instance.CachedBattleEventData;
                    GetSideActivityButton(SideActivityButton.EventBattle).GetComponent<SideButtonController>().Init(eventData.endTimestamp.GetTotalMiliseconds(),
                        "{time_left}:$nl[#FF9027FF]$value");
                    GetSideActivityButton(SideActivityButton.EventBattle).GetComponent<SideButtonController>().Name.SetText("{Event_Popup_Text_" + (int)eventData.type + "}",
                        "$multi", eventData.lootMultiplier.ToString());
                }

                if (GameManager.Instance.CachedDiscountEventData != null && IsDiscountEventActive())
                {
                    isNonePresent = true;
                    _activeActivities[SideActivityButton.EventDiscount] = true;
                    EventData discountEventData = GameManager.Instance.CachedDiscountEventData;
                    GetSideActivityButton(SideActivityButton.EventDiscount).GetComponent<EventDiscoutButtonController>().Init(discountEventData, discountEventData.endTimestamp.GetTotalMiliseconds(), "[#FF9027FF]$value");
                    // The discount label shows the multiplier as a whole percentage. For example,
                    // a lootMultiplier of 0.25 gives "-25%".
                    GetSideActivityButton(SideActivityButton.EventDiscount).GetComponent<EventDiscoutButtonController>().Name.SetText("-" + (int)(discountEventData.lootMultiplier * 100) + "%$nl[#b4ff00]{discount}");
                }
            }
        }

        if (!isNonePresent)
        {
            _activeActivities[SideActivityButton.None] = true;
        }

        // The rotation is only updated outside the tutorial, so during it the flags are computed
        // but not applied.
        if (!GameManager.Instance.PlayerData.IsInTutorial())
        {
            RotateActivities.SetActivitiesToRotate(_activeActivities);
        }
    }

    /// <summary>
    /// Maps the price of the first sale option to a store product id. Returns false when the store
    /// has no product with that id.
    /// </summary>
    private bool MobileCheckProductExists(SpecialOffer saleData)
    {
        string productId = InAppPurchaseManager.SpecialOfferIDFromPrice(saleData.Options[0].Price);
        IAPProduct product = InAppPurchaseManager.Instance.GetProduct(productId);

        if (product == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// True while the end time is strictly later than now. The cached battle event data must be
    /// non-null, as DisplayActivities ensures before calling.
    /// </summary>
    public bool IsBattleEventActive()
    {
        return GameManager.Instance.CachedBattleEventData.GetEndTimeInMiliseconds() > GameManager.GetTimeNowInMiliseconds();
    }

    public bool IsDiscountEventActive()
    {
        return GameManager.Instance.CachedDiscountEventData.GetEndTimeInMiliseconds() > GameManager.GetTimeNowInMiliseconds();
    }

    /// <summary>
    /// Clears the cached discount event once it has expired. It also deselects any building and
    /// closes whichever popup that discount type was shown in.
    /// </summary>
    private void UpdateSideButtons()
    {
        // check for active discount events
        if (GameManager.Instance.CachedDiscountEventData != null)
        {
            // Remaining time is in whole seconds, truncated toward zero. For example, 999 ms past
            // the end gives 0, which is not below 0, so expiry is only seen once a full second has
            // passed.
            int remainingTime = (int)((GameManager.Instance.CachedDiscountEventData.GetEndTimeInMiliseconds() - GameManager.GetTimeNowInMiliseconds()) / 1000);
            if (remainingTime < 0)
            {
                EventData cache = GameManager.Instance.CachedDiscountEventData;
                GameManager.Instance.CachedDiscountEventData = null;
                ImportantGameObjectHolder.editMapManager.SelectSpecificBuilding(null);

                // close expired discount
                if (cache != null)
                {
                    if (cache.type == EventData.Type.Discount_Auto_Rearm)
                    {
                        RearmTrapsDialogBehaviour rearmTrapsDialogBehaviour = GenericPopupBehaviour.GetPopupWithoutActivation(
                            "RearmTrapsDialog").GetComponent<RearmTrapsDialogBehaviour>();
                        if (rearmTrapsDialogBehaviour.isVisible)
                        {
                            rearmTrapsDialogBehaviour.Close();
                        }
                    }
                    else if (cache.type == EventData.Type.Discount_Protection ||
                             cache.type == EventData.Type.Discount_Gold ||
                             cache.type == EventData.Type.Discount_Beer ||
                             cache.type == EventData.Type.Discount_Nectar)
                    {
                        ShopDetailPopupBehaviour shoPopupBehaviour = GenericPopupBehaviour.GetPopupWithoutActivation(
                            "Shop Details Panel").GetComponent<ShopDetailPopupBehaviour>();
                        if (shoPopupBehaviour.isVisible)
                        {
                            shoPopupBehaviour.Close();
                        }
                    }
                }
            }
        }
    }

    public void DisplayCrossPromoPopup()
    {
        GenericPopupBehaviour.GetPopup("Cross Promo Panel").GetComponent<CrossPromotionPopup>().Display();
    }

    public void DisplayCurrentDiscount()
    {
        ActivitiesPanel.Display(TabbedPopupBehaviour.PageType.Discount);
    }

    /// <summary>
    /// When visible, the stamp text is read from the cached discount event, which must be set at
    /// that point. The button must have a child named discount.
    /// </summary>
    public static void AlignDiscountedStamp(GameObject button, bool isVisible, string discountValue = "")
    {
        SpriteText discountStamp = button.transform.Find("discount").GetComponent<SpriteText>();
        if (isVisible)
        {
            if (discountStamp != null)
            {
                discountStamp.gameObject.SetActive(true);
                discountStamp.Text = GameManager.Instance.CachedDiscountEventData.GetDiscountProcent();
            }
        }
        else
        {
            if (discountStamp != null) discountStamp.gameObject.SetActive(false);
        }
    }

    public static void AlignDiscountedPrice(GameObject button, bool isVisible, int oldPrice = 0)
    {
        SpriteText discountPrice = button.transform.Find("oldPrice").GetComponent<SpriteText>();
        if (isVisible)
        {
            if (discountPrice != null)
            {
                discountPrice.gameObject.SetActive(true);
                // The old price is shown with the $ge suffix. For example, 120 gives "120 $ge".
                discountPrice.Text = string.Format("{0} $ge", oldPrice);
            }
        }
        else
        {
            if (discountPrice != null) discountPrice.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows or hides the old price and the discount stamp together.
    /// </summary>
    public static void AlignDiscountedPriceButton(GameObject button, bool isVisible, string discountValue = "", int oldPrice = 0)
    {
        AlignDiscountedPrice(button, isVisible, oldPrice);
        AlignDiscountedStamp(button, isVisible, discountValue);
    }

    /// <summary>
    /// The cached sale popup, when set, wins over this manager's own specialOfferPopup.
    /// </summary>
    public SpecialOfferPopupBehaviour ActiveSpecialOfferPopup
    {
        get
        {
            if (SpecialOfferPopupBehaviour.CachedSaleDataPopup != null)
            {
                return SpecialOfferPopupBehaviour.CachedSaleDataPopup;
            }
            else
            {
                return specialOfferPopup;
            }
        }
    }

    /// <summary>
    /// Linear search by the stored sideButton field; returns null when no entry matches.
    /// </summary>
    public GameObject GetSideOfferButton(SideOfferButton type)
    {
        for (int i = 0; i < SideOfferButtonList.Length; i++)
        {
            if (SideOfferButtonList[i].sideButton == type)
            {
                return SideOfferButtonList[i].go;
            }
        }
        return null;
    }

    public GameObject GetSideActivityButton(SideActivityButton type)
    {
        for (int i = 0; i < SideActivityButtonList.Length; i++)
        {
            if (SideActivityButtonList[i].sideButton == type)
            {
                return SideActivityButtonList[i].go;
            }
        }
        return null;
    }

    #region shop quest/chapter

    public bool AutoShowChangelog
    {
        get { return autoShowChangelog; }
        set { autoShowChangelog = value; }
    }

    public bool IsArchitectMode()
    {
        return architectMode;
    }

    public void MarkMapAsModified()
    {
        mapModified = true;
    }

    /* --- Architect mode -- */
    public bool IsRemoveMode()
    {
        return isRemoveMode;
    }

    /// <summary>
    /// Flips remove mode and updates the button's colour and label to match.
    /// </summary>
    public void ToggleRemoveMode()
    {
        isRemoveMode = !isRemoveMode;
        RemoveModeButtonRefresh();
    }

    public void RemoveModeButtonRefresh()
    {
        if (AMRemoveModeButton != null)
        {
            AMRemoveModeButton.Color = isRemoveMode ? m_buttonColorGreen : m_buttonColorNormal; AMRemoveModeButton.Text = isRemoveMode ? "{on}" : "{off}";
        }
    }

    public bool IsMoveMode()
    {
        return moveMode;
    }

    /// <summary>
    /// Move mode has no button, so toggling it refreshes nothing.
    /// </summary>
    public void ToggleMoveMode()
    {
        moveMode = !moveMode;
    }

    public bool IsContinuousPuting()
    {
        return continuousPuting;
    }

    public void ToggleContinuousPuting()
    {
        continuousPuting = !continuousPuting;
        ContinuousPuttingButtonRefresh();
    }

    public bool IsBuyMode()
    {
        return buyMode;
    }
    #endregion
}
