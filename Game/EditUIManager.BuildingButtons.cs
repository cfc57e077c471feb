/*
 * Drives the village edit screen's interface from Unity's per-frame Update and rebuilds the action
 * buttons of the selected building. Update runs a block every 10 seconds that refreshes timers,
 * war scores, the attack button, the offer popup, side buttons and the currency button. On every
 * frame it handles the online bonus, the at-war score text, queued button refreshes, one pending
 * gift and the Escape key. Pending gifts live in rewardsToAcknowledge, and waitingForAcknowledge
 * holds the queue still until a popup answers through FreeGiftAcknowledged and RewardAcknowledged.
 * RefreshCurrentButtons filters a per-type table of button prefabs against the building's state,
 * then lays the results out and labels the building. It also stores the accelerate price label
 * that Update later refreshes, and m_hideSecondaryButtons links DisplaySecondaryButtons with
 * AdjustBuildingNamePosition.
 */
using UnityEngine;
using System.Collections.Generic;
using SOLNOZO.Model;
using System;

public partial class EditUIManager : MonoBehaviour {
 
    /// <summary>
    /// The timed block and the online bonus check are gated on the playerData read here; later
    /// parts of the method read GameManager.GetPlayerData() again on their own.
    /// </summary>
    private void Update() 
    {
        Player playerData = GameManager.GetPlayerData();

        // Setting nextUIUpdateTimestamp to 0 elsewhere makes this block run on the very next
        // frame.
        if (playerData != null && nextUIUpdateTimestamp < GameManager.GetTimeNowInMiliseconds())
        {
            // updates only once in 10 seconds
            nextUIUpdateTimestamp = GameManager.GetTimeNowInMiliseconds() + 10000;

            {
                // displaying the village protection on UI          
                long remainingProtectionTimeMS = playerData.GetProtectionExpirationInMilliseconds() - GameManager.GetTimeNowInMiliseconds();
                // Example: protection ending 90,500 ms from now becomes 90 seconds after integer
                // division and is passed to ConvertSecondsToShortString; zero or negative shows
                // the {none} text key.
                if (remainingProtectionTimeMS <= 0)
                    ProtectionLabel.Text = "{none}";
                else
                    ProtectionLabel.Text = WorldStats.ConvertSecondsToShortString((int)(remainingProtectionTimeMS / 1000));
            }

            {                
                // getting at war panel guild war score updates
                if (AtWarBackground.activeSelf && nextWarScoreUpdateTimestamp < GameManager.GetTimeNowInMiliseconds())
                {
                    // updates only once in 60 seconds
                    nextWarScoreUpdateTimestamp = GameManager.GetTimeNowInMiliseconds() + 60000;                                        
                    // The reply arrives through OnGuildWarDataRequestCompleteHandler; the panel
                    // text itself is rebuilt further down only when GameManager reports the war
                    // data as changed.
                    GameManager.Instance.GetNetworkManager().GetGuildWarData(GameManager.GetPlayerData().wid, GameManager.GetPlayerData().gid, new OnGuildDataRequestCompleteHandler(OnGuildWarDataRequestCompleteHandler));
                }
            }
            
            {
                // showing the "almost full storage" when needed
                if (AttackButton.GetComponent<FadingSprite>() == null && GameManager.GetPlayerData().GetTotalStoredTroopsSpaceUsage() / (float)GameManager.GetPlayerData().GetTotalBoatsCapacity() > 0.9f)
                {
                    // Blinking needs three things at once: no FadingSprite on the button yet,
                    // troop space above 90% of boat capacity (for example 95 used of 100 gives
                    // 0.95), and at least one collected achievement.
                    if (GameManager.GetPlayerData().GetNumberOfCollectedAchievements() > 0) 
                    { // there are achievements for collection
                        MakeAttackButtonBlink();
                    }
                }
            }

            {
                // show the offers popup when needed
                if (ActiveSpecialOfferPopup != null
                    && ActiveSpecialOfferPopup.IsRequestCompleted
                    && playerData.GetLevel() >= 5
                    && !ActiveSpecialOfferPopup.IsSaleOngoing 
                    && OfferPopupBehaviour.IsCurrentOfferValid() 
                    && !OfferPopupBehaviour.shownAtStart)
                {
                    // These checks are only made on the 10-second tick, so the popup can appear up
                    // to 10 seconds after its conditions become true.
                    DisplayCurrentOffer();
                    DisplayOfferPopup();
                }
            }

            // this activity display needs to update continuously
            DisplayActivities();

            // setUI
            UpdateSideButtons();

            // lets refresh the texts on current buttons
            if (accelerateButtonPriceLabel != null)
            {
                // The label is only set while an accelerate button is displayed, so the
                // acceleration cost on that button is refreshed on each tick.
                UpdateAccelerateButtonPriceLabel();
            }


            // Takes the second entry of the Currencies shop stats list, so that list must hold at
            // least two entries.
            ShopStats totalCrystalNormalShopStat = WorldStats.GetInstance().GetShopStatsForCategory(ShopStats.Category.Currencies)[1];

            if (InAppPurchaseManager.IsInAppProduct(totalCrystalNormalShopStat) && InAppPurchaseManager.Instance.GetProduct(totalCrystalNormalShopStat.GetShopId()) == null) //if the store doesn't have the product we put the button inactive
            {
                Color color = Color.grey;
                UIButton button = RubyProgressBar.transform.FindChild("AddCurrencyButton").gameObject.GetComponent<UIButton>();
                button.Color = color;
                button.controlIsEnabled = false;
            }
            else
            {
                // The else branch re-enables the button, so it recovers on a later tick once the
                // store returns the product.
                Color color = Color.white;
                UIButton button = RubyProgressBar.transform.FindChild("AddCurrencyButton").gameObject.GetComponent<UIButton>();
                button.Color = color;
                button.controlIsEnabled = true;
            }
        }


        // Online bonus logic runs every frame, not on the 10-second tick, but only when
        // CheckForNewBonusSeconds reports new seconds.
        if (playerData != null && CheckForNewBonusSeconds() == true)
        {
            UpdateOnlineBonusLogic();
        }

        // checking for at war panel updates
        if (AtWarBackground != null && AtWarBackground.activeSelf == true && GameManager.Instance.WasGuildWarDataChanged() == true)
        {
            // update the panel with the current warring scores
            GuildWar guildWarInfo = GameManager.Instance.currentWarData;
            // Example with own score 5 and opponent 3: the own score gets the [#ceeb51] tag and
            // the opponent's gets [#ff3a0c], with [#ffffff] between them; equal scores get no
            // colour tag on either side, and 3 against 5 reverses the two tags.
            AtWarBackground.transform.FindChild("AtWar").GetComponent<SpriteText>().Text = "{edit_ui_at_war} " + (guildWarInfo.guildScore <= guildWarInfo.oponentGuildScore ? (guildWarInfo.guildScore >= guildWarInfo.oponentGuildScore ? String.Empty : "[#ff3a0c]") : "[#ceeb51]") + guildWarInfo.guildScore + "[#ffffff] : " + (guildWarInfo.guildScore >= guildWarInfo.oponentGuildScore ? (guildWarInfo.guildScore <= guildWarInfo.oponentGuildScore ? String.Empty : "[#ff3a0c]") : "[#ceeb51]") + guildWarInfo.oponentGuildScore;
        }

            // Refreshes requested elsewhere are done here once per frame and the flag is cleared,
            // so several requests in one frame rebuild the buttons only once.
            if (isRefreshCurrentButtonsQueued)
            {
                RefreshCurrentButtons();
                SoundManager.Instance.PlaySound(79);
                isRefreshCurrentButtonsQueued = false;
            }

        // get free gifts if any

        if (GameManager.GetPlayerData() != null)
        {
            // giftsAcknowledged is set on every frame that player data exists.
            giftsAcknowledged = true;
            // At most one gift, always the head of rewardsToAcknowledge, is handled per frame, and
            // only when no notification is on screen or queued and no popup is awaiting an answer;
            // a head gift that matches no branch, or whose popup is not found, stays and is
            // checked again next frame.
            if (rewardsToAcknowledge.Count > 0 && GameManager.Instance.notificationManager.IsScreenEmpty() && GameManager.Instance.notificationManager.IsQueueEmpty() && !waitingForAcknowledge)
            {
                if (rewardsToAcknowledge[0].type == Gift.GiftType.GuildLeagueEnd && GenericPopupBehaviour.GetPopup("SeasonRewardConfirmationPanel"))
                {
                    // waitingForAcknowledge stops further gift handling until the popup calls
                    // FreeGiftAcknowledged, which clears the flag through RewardAcknowledged and
                    // drops this head gift.
                    waitingForAcknowledge = true;
                    SeasonRewardPopupBehaviour popup = GenericPopupBehaviour.GetPopup("SeasonRewardConfirmationPanel").GetComponent<SeasonRewardPopupBehaviour>();
                    popup.Display(rewardsToAcknowledge[0].GetDisplayString(),
                        rewardsToAcknowledge[0].resourceAmount,
                        rewardsToAcknowledge[0].baseResourceAmount,
                        rewardsToAcknowledge[0].bucketType,
                        rewardsToAcknowledge[0].guildPlace,
                        rewardsToAcknowledge[0].giftId,
                        FreeGiftAcknowledged);
                }
                else
                if (rewardsToAcknowledge[0].type == Gift.GiftType.BonusGift && GenericPopupBehaviour.GetPopup("BonusConfirmationPanel"))
                {
                    // The flag is set before the bonus check; the direct FreeGiftAcknowledged call
                    // in the else branch clears it again in the same frame.
                    waitingForAcknowledge = true;
                    if (rewardsToAcknowledge[0].bonuses != null && rewardsToAcknowledge[0].bonuses.Length != 0)
                    {
                        BonusConfirmationPanelBehaviour popup = GenericPopupBehaviour.GetPopup("BonusConfirmationPanel").GetComponent<BonusConfirmationPanelBehaviour>();
						
						// A sender name is passed only when GetSenderType returns None; any other
						// sender type gives the popup null.
						string senderName = (rewardsToAcknowledge[0].GetSenderType() == Gift.SenderType.None)
							? rewardsToAcknowledge[0].senderName : null;
						
                        popup.Display(rewardsToAcknowledge[0].bonuses, rewardsToAcknowledge[0].giftId, FreeGiftAcknowledged, senderName);
                    }
                    else
                    {
                        // A bonus gift without bonuses is acknowledged at once, with no popup.
                        FreeGiftAcknowledged(rewardsToAcknowledge[0].giftId);
                    }    
                }
                else
                if (rewardsToAcknowledge[0].type == Gift.GiftType.GuildmateBonusGift)
                {
                    // Guildmate bonus gifts are handed to the guild bonus popup and removed here
                    // without RewardAcknowledged, so AcknowledgeReward is not called for them in
                    // this method.
                    uberInfoPopup.GuildBonusPopup.AddGift(rewardsToAcknowledge[0]);

                    rewardsToAcknowledge.RemoveAt(0);
                    UpdateNotificationStamp();
                }
                else
                if (rewardsToAcknowledge[0].type == Gift.GiftType.GuildWarEnd)
                {
                    // War end gifts go to the war log popup and leave the queue the same way,
                    // without an acknowledgement call here.
                    uberInfoPopup.WarLogPopup.AddGift(rewardsToAcknowledge[0]);

                    rewardsToAcknowledge.RemoveAt(0);
                }
                else
                if (rewardsToAcknowledge[0].type == Gift.GiftType.GuildWarStart)
                {
                    // A war start is kept in the war log only when its war id and guild id match
                    // the player's current wid and gid and the game is not played in the admin
                    // tool; otherwise it is acknowledged and a gift update is sent.
                    if (rewardsToAcknowledge[0].warId == GameManager.GetPlayerData().wid && rewardsToAcknowledge[0].gid == GameManager.GetPlayerData().gid && !GameManager.Instance.isPlayedInAdminTool)
                    {
                        uberInfoPopup.WarLogPopup.AddGift(rewardsToAcknowledge[0]);
                        rewardsToAcknowledge.RemoveAt(0);
                    }
                    else
                    {
                        RewardAcknowledged(rewardsToAcknowledge[0].giftId);
                        GameManager.Instance.TrySendGiftsUpdate(); // this is so the player receives the war start right away
                    }
                }
                else if(rewardsToAcknowledge[0].type == Gift.GiftType.GuildQuestEnd || rewardsToAcknowledge[0].type == Gift.GiftType.GuildQuestStart)
                {
                    // Guild quest start and end gifts are moved into the player's
                    // m_guildQuestGifts list.
                    playerData.m_guildQuestGifts.Add(rewardsToAcknowledge[0]);
                    rewardsToAcknowledge.RemoveAt(0);
                }
            }
        }
        // Get and parse Esc input
        if (Input.GetKeyDown(KeyCode.Escape) && GameManager.GetPlayerData() != null && !GameManager.GetPlayerData().IsInTutorial())
        {
            // Escape actions are tried in priority order and only the first match runs: leave
            // architect mode, cancel a purchase, close the message popup, unselect the building,
            // hide chat, and finally ask to quit.
            MessagePopupBehaviour test = GameObject.Find("Message Panel").GetComponent<MessagePopupBehaviour>();
            // if in architect mode, exit to normal
            if (architectMode)
            {
                // saveMap is cleared before ToggleArchitectMode, so the toggle runs with it set to
                // false.
                saveMap = false;
                ToggleArchitectMode();
            }
            // if currently buying a building, cancel the buy process
            else if (buyMode)
            {
                ImportantGameObjectHolder.editMapManager.CancelBuyBuilding();
            }
            //else if the message pop-up is open, close it
            else if (test.isVisible)
            {
                test.Close();
            }
            // if building is selected, unselect it
            else if (currentBuilding != null && !architectMode && !buyMode)
            {
                UnSelectBuilding();
            }
            else if (currentBuilding == null && !architectMode && !buyMode && GameManager.Instance.notificationManager.panelOnScreen == ChatPanel.FindChatPanel().gameObject)
            {
                // When the chat panel owns the screen, Escape hides it only if it is visible and
                // no on-screen keyboard is open; either way the quit dialog branch is not reached.
                ChatPanel chat = ChatPanel.FindChatPanel();
                if (chat.IsChatVisible() && UIManager.instance.iKeyboard == null)
                {
                    chat.Hide();
                } 
            }
            // if no building selected, open finish dialog
            else if (currentBuilding == null && !architectMode && !buyMode && GameManager.Instance.notificationManager.IsScreenEmpty() && !GameManager.GetPlayerData().IsInTutorial())
            {
                string title = "{loading_quit}";
                string message = "{loading_quit_message}";
                string[] buttonTexts = { "{yes}", "{no}" };

                Action<int> callback = delegate(int buttonIndex)
                {
                    // Index 0 is the first button text, {yes}, which quits; any other index only
                    // closes the alert.
                    if (buttonIndex == 0)
                    {
                        GameManager.Quit();
                    }
                };

                SystemAlertPopup.Show(title, message, buttonTexts, callback);
            }
        }
    }

	/// <summary>
	/// The multiselection is cleared before the edit map manager releases the building.
	/// </summary>
	public void UnSelectBuilding()
	{
		ClearMultiselection();
		ImportantGameObjectHolder.editMapManager.ReleaseBuilding();
	}

    /// <summary>
    /// Passed as the answer callback to the gift popups; after the local acknowledgement it asks
    /// GameManager to send the gift update.
    /// </summary>
    public void FreeGiftAcknowledged(int id)
    {
        RewardAcknowledged(id);
        GameManager.Instance.TrySendGiftsUpdate();
    }

    public void RewardAcknowledged(int id)
    {
        // An id of -1 is ignored and nothing is changed, including waitingForAcknowledge.
        if (id == -1)
        {
            return;
        }
        
        GameManager.GetPlayerData().AcknowledgeReward(id);
        waitingForAcknowledge = false;

        // The queue head is removed only if its giftId matches, so acknowledging a gift that is
        // not at the head leaves the queue as it is.
        if (rewardsToAcknowledge.Count > 0 && rewardsToAcknowledge[0].giftId == id)
        {
            rewardsToAcknowledge.Remove(rewardsToAcknowledge[0]);
        }
    }
    /// <summary>
    /// Gifts are compared by giftId, so adding the same gift twice keeps a single entry.
    /// </summary>
    public void AddRewardToAcknowledge(Gift gift)
    {
        if (rewardsToAcknowledge.Find(_gift => _gift.giftId == gift.giftId) == null)
        {
            rewardsToAcknowledge.Add(gift);
        }
    }

    public void RefreshCurrentButtons()
    {
        // Old buttons are destroyed first; with no building selected none are rebuilt, and a type
        // outside 1 to buttonsPerType.Length - 1 returns before the name label, the online bonus
        // bar and the architect-mode refresh.
        DestroyDisplayedBuildingButtons();

        // If not in architect mode build the buildings buttons
        if (currentBuilding != null && !architectMode && !buyMode)
        {
            // get the current building data
            Building building = currentBuilding.GetBuildingData();

            // check if the building type number does not correspond to any type
            if (building.GetType() < 1 || building.GetType() >= buttonsPerType.Length)
                return;

			// Each slot of the type's prefab list passes through the checks below in order:
			// continue drops the slot, and reassigning buttonPrefab swaps in another button that
			// the later checks then test. The first check turns a repair slot into upgrade for
			// levels above 1.
			EditMapManager editMapManager = ImportantGameObjectHolder.editMapManager;

            // add a button for every possible action for that building             
            for (int i = 0; i < buttonsPerType[building.GetType()].Length; i++)
            {
                // get the prefab of the button to be used
                GameObject buttonPrefab = buttonsPerType[building.GetType()][i];

                // is repair button? choose between repair and upgrade button
                if (buttonPrefab == RepairButtonPrefab && building.GetLevel() > 1)
                    buttonPrefab = UpgradeButtonPrefab;

                // if no button to put it means we dont use an ubgrade button for that type of building
                if (buttonPrefab == null)
                    continue;

                // guild house in a destroyed state does not have a corresponding level stats
                if (building.IsGuildHouse() && building.GetLevel() == 1 && (buttonPrefab == TroopButtonPrefab || buttonPrefab == GuildButtonPrefab))
                    continue;

                // if the button is either not upgrade or delete button and the building is already in the middle of an action, replace the button by accelerate or take off the button depending on the situation
                if (buttonPrefab == UpgradeButtonPrefab
                    || buttonPrefab == DeleteButtonPrefab
                    || buttonPrefab == RepairButtonPrefab
                    || buttonPrefab == TrainHeroButtonPrefab) // activated upon train hero button because if the building is training a hero it should, in change of training a new hero, show the accelerate button to finish the training process
                {
                    // For upgrade, delete, repair and hero-training slots, a running action that
                    // can be accelerated and is not a boost switch turns the slot into the
                    // accelerate button.
                    if (building.IsUpgradingOrBuildingOrDeletingOrTrainingHero()
                        && building.GetState() != Building.BuildingState.SwitchingBoost
						&& building.CanActionBeAccelerated())
                    {
                        // get the accelerate button
                        buttonPrefab = AccelerateButtonPrefab;

                        // add the cancel button if the building is upgrading (not building)
                        if (building.GetState() == Building.BuildingState.Upgrading && buttonPrefab != null)
                        {
                            // The cancel button is added to DisplayedButtons before the accelerate
                            // button, so after CenterCurrentButtons it sits to its left.
                            GameObject cancelButtonGO = Instantiate(CancelButtonPrefab) as GameObject;
                            UIButton cancelButton = cancelButtonGO.GetComponent<UIButton>();
                            cancelButton.scriptWithMethodToInvoke = this;
                            DisplayedButtons.Add(cancelButtonGO);
                        }
                    }
                }

                // if the button is upgrade and the building has already the last level then no button to be created
                if (buttonPrefab == UpgradeButtonPrefab
                    && building.GetLevel() >= WorldStats.GetInstance().CountBuildingLevels(building.GetType()))
                    continue;

                // if the button is repair and the building has already the last level then no button to be created
                if (buttonPrefab == RepairButtonPrefab
                    && building.GetLevel() >= WorldStats.GetInstance().CountBuildingLevels(building.GetType()))
                    continue;

                // The two checks above drop upgrade and repair once the level reaches
                // CountBuildingLevels (level 10 of a 10-level building, for example); this one
                // drops hero training once the hero level reaches HeroStats.MaxHeroLevel.
                if (buttonPrefab == TrainHeroButtonPrefab && building.GetHeroLevel() >= HeroStats.MaxHeroLevel)
                    continue;

                // Training, improving, collecting, boost, artifact and craft buttons are hidden
                // while the building itself is being built or upgraded.
                if ((buttonPrefab == TrainButtonPrefab
                    || buttonPrefab == ImproveButtonPrefab
                    || buttonPrefab == CollectBeerButtonPrefab
                    || buttonPrefab == CollectGoldButtonPrefab
                    || buttonPrefab == CollectNectarButtonPrefab
                    || buttonPrefab == BoostButtonPrefab
                    || buttonPrefab == ArtifactsButtonPrefab
                    || buttonPrefab == CraftButtonPrefab)
                    && (building.GetState() == Building.BuildingState.Building || building.GetState() == Building.BuildingState.Upgrading))
                {
                    continue;
                }

                // While in UpgradingTroop, improve becomes accelerate, upgrade is dropped and
                // show-improves is kept; in any other state show-improves is dropped.
                if (building.GetState() == Building.BuildingState.UpgradingTroop && buttonPrefab == ImproveButtonPrefab)
                {
                    // building level is about to improve, no improve button but an accelerate button to finish it
                    buttonPrefab = AccelerateButtonPrefab;
                }

                if (building.GetState() == Building.BuildingState.UpgradingTroop && buttonPrefab == UpgradeButtonPrefab)
                {
                    // building level is about to improve, no upgrade button
                    continue;
                }

                if (buttonPrefab == ShowImprovesButtonPrefab && building.GetState() != Building.BuildingState.UpgradingTroop)
                {
                    // no show improves button if not improving level
                    continue;
                }

                // Because && binds tighter than ||, hero training is dropped either for a hero
                // throne without a hero, or for any hero whose level cap index has reached the
                // number of hero throne stats entries.
                if (buttonPrefab == TrainHeroButtonPrefab &&
                    ( building.IsHeroThrone() && building.hero == null  || building.hero != null && building.hero.GetHeroLevelCapIndex() >= WorldStats.GetInstance().GetHeroThroneStats().Count))
                {
                    continue;
                }

                // No craft button until access to hero
                if (buttonPrefab == CraftButtonPrefab && building.IsHeroThrone() && building.hero == null)
                {
                    continue;
                }

                // Hide hero button until there's a hero
                if (buttonPrefab == HeroButtonPrefab && building.hero == null)
                {
                    continue;
                }

                // Upgrade is dropped during a boost switch, since the switch itself is handled by
                // the boost slot further down.
                if (buttonPrefab == UpgradeButtonPrefab && building.GetState() == Building.BuildingState.SwitchingBoost)
                {
                    continue;
                }

                // The rearm menu is dropped while the building upgrades.
                if (buttonPrefab == RearmMenuButtonPrefab && building.GetState() == Building.BuildingState.Upgrading)
                {
                    continue;    
                }

                // A boost switch in progress turns the boost slot into accelerate plus cancel, in
                // the same order as the upgrade case.
                if (buttonPrefab == BoostButtonPrefab && building.GetState() == Building.BuildingState.SwitchingBoost)
                {
                    buttonPrefab = AccelerateButtonPrefab;

                    // add the cancel button if the building is switching boost
                    if (buttonPrefab != null)
                    {
                        GameObject cancelButtonGO = Instantiate(CancelButtonPrefab) as GameObject;
                        UIButton cancelButton = cancelButtonGO.GetComponent<UIButton>();
                        cancelButton.scriptWithMethodToInvoke = this;
                        DisplayedButtons.Add(cancelButtonGO);
                    }
                }

				// Every slot that gets this far becomes an instance wired to this manager for its
				// click handler.
				GameObject go = Instantiate(buttonPrefab) as GameObject;
                UIButton button = go.GetComponent<UIButton>();
                button.scriptWithMethodToInvoke = this;
                DisplayedButtons.Add(go);     

                // update extra info for the delete button
                if (buttonPrefab == DeleteButtonPrefab)
                {
                    // Example: a delete cost of 500 with gold as build currency gives the previous
                    // text, a newline, then "500 " and the gold character; nectar maps to nectar
                    // and any other production type to beer. A cost of 0 or less leaves the text
                    // unchanged.
                    BuildingStats buildingStats = WorldStats.GetInstance().GetBuildingStats(building.GetType(), building.GetLevel());
                    if (buildingStats.GetDeleteCost() > 0)
                    {
                        SpriteText spriteText = button.spriteText;
                        String previousButtonText = spriteText.Text;

                        // get the delete cost for the building and set it on the delete button
                        spriteText.Text = previousButtonText + "\n" + buildingStats.GetDeleteCost() + " " + WorldStats.GetCurrencyCharacter((buildingStats.GetBuildCurrency() == BuildingStats.BuildingProductionType.Gold) ? ShopStats.Currency.Gold : ((buildingStats.GetBuildCurrency() == BuildingStats.BuildingProductionType.Nectar) ? ShopStats.Currency.Nectar : ShopStats.Currency.Beer));
                    }
                }

                // Check if accelerate button was added
                if (buttonPrefab == AccelerateButtonPrefab)
                {
                    // Keeping these references lets Update refresh the price, and resetting
                    // nextUIUpdateTimestamp makes that refresh happen on the next frame.
                    accelerateButtonPriceLabel = button.spriteText;
                    accelerateButtonDiscountLabel = button.transform.Find("discount").gameObject;
                    accelerateButtonOldPriceLabel = button.transform.Find("oldPrice").gameObject;
                    nextUIUpdateTimestamp = 0;
                }

                // Check if tuto trainBuilding
                // Make the tuto arrow, to make the player possible to understand what to do
                if (IsTutoTrainTroops && buttonPrefab == TrainButtonPrefab )
                {
					// The tutorial arrow is shown once; the flag is cleared so later refreshes do
					// not add it again.
					this.StartSecureCoroutine(editMapManager.ShowArrow(go,370));
                    IsTutoTrainTroops = false;
                }

                if (buttonPrefab == BoostButtonPrefab || buttonPrefab == RearmMenuButtonPrefab)
                {
                    // The arrow is taken from the boost or rearm button so DisplaySecondaryButtons
                    // can flip it, and the name label is placed for the panel type, passing 0 for
                    // boost and 1 for rearm cast to SecondaryPanelType.
                    SecondaryPanelArrow = go.transform.FindChild("Arrow");
                    int index = buttonPrefab == BoostButtonPrefab ? 0 : 1;
                    AdjustBuildingNamePosition((SecondaryPanelType)index);
                }

                // hero button needs different icon depending on what hero type it should show
                if (buttonPrefab == HeroButtonPrefab)
                {
                    PackedSprite icon = go.transform.FindChild("Icon").GetComponent<PackedSprite>();
                    // The icon frame is picked by the hero type's integer value.
                    icon.SetFrame(0, (int)building.hero.GetHeroType());
                }

                if (buttonPrefab == CraftButtonPrefab && building.IsHallOfAncestors()) {
                    PackedSprite icon = go.transform.FindChild("Icon").GetComponent<PackedSprite>();
                    // Craft buttons on a hall of ancestors use frame 1 of the icon.
                    icon.SetFrame(0, 1);
                }

                // Clearing scriptWithMethodToInvoke as well as controlIsEnabled keeps the greyed
                // button from calling any handler.
                if (buttonPrefab == SelectRowOfWallPrefab && !editMapManager.CanSelectMoreWalls())
                {
                    button.Color = m_buttonColorInactive;
                    go.transform.FindChild("control_text").GetComponent<SpriteText>().Color = Color.gray;
                    button.scriptWithMethodToInvoke = null;
                    button.controlIsEnabled = false;
                }

                if (buttonPrefab == RearmMenuButtonPrefab)
                {
                    BuildingStats stats = WorldStats.GetInstance().GetBuildingStats(building.GetType(), building.GetLevel());

                    // Trap information is refreshed before isThereLockedTrap is read, so the rearm
                    // menu reflects the current traps; without player data it is shown disabled.
                    if (GameManager.GetPlayerData() != null) GameManager.GetPlayerData().ObtainTrapsRearmInformation();

                    if (GameManager.GetPlayerData() == null || !GameManager.GetPlayerData().isThereLockedTrap)
                    {
                        button.Color = m_buttonColorInactive;
                        go.transform.FindChild("control_text").GetComponent<SpriteText>().Color = Color.gray;
                        go.transform.FindChild("Arrow").GetComponent<PackedSprite>().Color = Color.gray;
                        go.transform.FindChild("Icon").GetComponent<PackedSprite>().Color = Color.gray;
                        button.scriptWithMethodToInvoke = null;
                        button.controlIsEnabled = false;
                    }
                }
            }

            // The colour prefix is empty unless an active artifact affects what the building is
            // doing, as worked out in GetBuildingNameColor.
            string color = GetBuildingNameColor(building);

            // Guild houses show their level minus one, with level 1 meaning destroyed; for example
            // level 3 shows "({level} 2)". Hero thrones with a hero show the hero's name and
            // level, and trees show only their name, without colour.
            if (building.IsGuildHouse())
                BuildingNameLabel.Text = color + "{" + building.GetName() + "}" + ((building.GetLevel() != 1) ? " ({level} " + (building.GetLevel() - 1) + ")" : " ({destroyed})");
            else if (building.IsHeroThrone())
				BuildingNameLabel.Text = color + (building.hero != null 
					? ("{Troop_Name_" + building.hero.type + "} ({level} " + building.hero.GetLevel() + ")")
					: ("{" + building.GetName() + "} ({level} " + building.GetLevel() + ")"));
            else if (building.IsTree())
                BuildingNameLabel.Text = "{" + building.GetName() + "}";
            else
                BuildingNameLabel.Text = color + "{" + building.GetName() + "} ({level} " + building.GetLevel() + ")";


            // Centering runs only after all buttons, cancel buttons included, are in
            // DisplayedButtons.
            CenterCurrentButtons();
        }  

        // and show the online bonus bar if the conditions are met
        if (!architectMode && !buyMode && !Device.IsWidescreen())
        {
            // The argument is true when no building is selected.
            ShowOnlineBonusBar(currentBuilding == null);
        }

        // or the architect
        if (IsArchitectMode())
        {
            // lets update the state of the two architect mode buttons related with walls selection
            if (AMSelectRowButton != null)
            {
                // The select-row button is used only while just walls are selected, and is greyed
                // and disabled when no more walls can be selected.
                if (OnlyWallSelected())
                {
                    AMSelectRowButton.enabled = true;
                    if (!ImportantGameObjectHolder.editMapManager.CanSelectMoreWalls())
                    {
                        AMSelectRowButton.Color = m_buttonColorInactive;

                        ((Transform)AMSelectRowButton.transform.GetChild(0)).GetComponent<SpriteText>().Color = Color.gray;
                        AMSelectRowButton.controlIsEnabled = false;
                    }
                    else
                    {
                        AMSelectRowButton.Color = m_buttonColorNormal;
                        ((Transform)AMSelectRowButton.transform.GetChild(0)).GetComponent<SpriteText>().Color = Color.white;
                        AMSelectRowButton.controlIsEnabled = true;
                    }
                }
                else
                {
                    // Any other selection resets the button through its LevelSwitcherBehaviour
                    // instead.
                    AMSelectRowButton.GetComponent<LevelSwitcherBehaviour>().UpdateToLevel(1, 0, false);
                }
            }

            if (AMFlipRowButton != null)
            {

                // The flip button follows CanFlipWalls with the same grey or normal styling as the
                // select-row button.
                if (!ImportantGameObjectHolder.editMapManager.CanFlipWalls())
                {
                    AMFlipRowButton.Color = m_buttonColorInactive;
                    ((Transform)AMFlipRowButton.transform.GetChild(0)).GetComponent<SpriteText>().Color = Color.gray;
                    AMFlipRowButton.controlIsEnabled = false;
                }
                else
                {
                    AMFlipRowButton.Color = m_buttonColorNormal;
                    ((Transform)AMFlipRowButton.transform.GetChild(0)).GetComponent<SpriteText>().Color = Color.white;
                    AMFlipRowButton.controlIsEnabled = true;
                }
            }
            
            // The save and remove-all buttons are refreshed on every button refresh while in
            // architect mode.
            RefreshSaveButton();

            RefreshRemoveAllButton();
        }
    }

    /// <summary>
    /// Builds the auto-rearm button into DisplayedSecondaryButtons, showing the remaining lives and
    /// the gem cost for Building.TRAPS_AUTO_REARM_MAX, and disables it when auto-rearm is not
    /// available.
    /// </summary>
    private void PrepareRearmAllButton(Building building)
    {
        Player playerData = GameManager.GetPlayerData();

        if (building == null || playerData == null)
        {
            return;
        }

        GameObject buttonGO = Instantiate(AutoRearmButtonPrefab) as GameObject;
        UIButton button = buttonGO.GetComponent<UIButton>();

        button.scriptWithMethodToInvoke = this;

        string livesLeft = building.LivesCounter.ToString();
        // A LivesCounter below 1 leaves the lives text empty; otherwise the count replaces $v in
        // the {Auto_Rearm_Left} text.
        if (building.LivesCounter < 1)
        {
            buttonGO.transform.FindChild("left_text").GetComponent<SpriteText>().Text = String.Empty;
        }
        else
        {
            buttonGO.transform.FindChild("left_text").GetComponent<SpriteText>().SetText("{Auto_Rearm_Left}", "$v", livesLeft);
        }

        int costTrapGems = playerData.GetTrapsRearmCostInGems(Building.TRAPS_AUTO_REARM_MAX);
        buttonGO.transform.FindChild("cost_text").GetComponent<SpriteText>().Text = costTrapGems.ToString();

        // The button is listed before its availability is checked, so a disabled button is still
        // displayed.
        DisplayedSecondaryButtons.Add(buttonGO);

        playerData.ObtainTrapsRearmInformation(); // doing this here because is the one place that appears always on updates and scrolls, so we don't risk to do this too many times
        
        if (!playerData.trapsAutoRearmAvailable)
        {
            buttonGO.GetComponent<UIButton>().Color = Color.gray;
            buttonGO.transform.FindChild("control_text").GetComponent<SpriteText>().Color = Color.gray;
            buttonGO.transform.FindChild("cost_text").GetComponent<SpriteText>().Color = Color.gray;
            buttonGO.transform.FindChild("Icon").GetComponent<PackedSprite>().Color = Color.gray;
            button.scriptWithMethodToInvoke = null;
            button.controlIsEnabled = false;
        }
        else
        {
            // Only an available button can show a discount, and only when the cached event is of
            // type Discount_Auto_Rearm.
            EventData eventData = GameManager.Instance.CachedDiscountEventData;

            // DISCOUNT LOGIC
            if (eventData != null && eventData.type == EventData.Type.Discount_Auto_Rearm) // applies to this correct type
            {
                // The cost text and icon are moved to make room before AlignDiscountedPriceButton
                // gets the discount percent and a second cost figure computed with extra
                // arguments.
                buttonGO.transform.FindChild("cost_text").localPosition = new Vector3(-7.36f, 92.76f, -0.1f);
                buttonGO.transform.FindChild("Icon").localPosition = new Vector3(0, 40.75f, -0.05f);
                AlignDiscountedPriceButton(buttonGO, true, eventData.GetDiscountProcent(), playerData.GetTrapsRearmCostInGems(Building.TRAPS_AUTO_REARM_MAX, null, true));
            }
        }
    }

    /// <summary>
    /// Returns the artifact text colour as a prefix when an active artifact helps the building's
    /// current activity, and an empty string in every other case, including a null building.
    /// </summary>
    private string GetBuildingNameColor(Building building)
    {
        if (building == null)
        {
            return string.Empty;
        }

        Player player = GameManager.GetPlayerData();

        // Building or upgrading is checked first, so a factory under construction is judged by the
        // build acceleration and not by production bonuses.
        if (building.GetState() == Building.BuildingState.Building || building.GetState() == Building.BuildingState.Upgrading)
        {
            AccelerationArtifact accArtifact = player.Artifacts.GetActiveAcceleration();
            if (accArtifact != null && accArtifact.GetTimeModifier(AccelerationArtifact.AccType.Build) > 0)
            {
                return Artifact.TEXT_COLOR.ToString();
            }
        }
        else if (building.IsFactory())
        {
            // An idle factory is coloured when the active production artifact gives a bonus to its
            // production type.
            ProductionArtifact prodArtifact = player.Artifacts.GetActiveProduction();
            if (prodArtifact != null && prodArtifact.GetProductionBonus(building.GetProductionType()) > 0)
            {
                return Artifact.TEXT_COLOR.ToString();
            }
        }
        else if (building.IsForge() || building.IsHeroThrone())
        {
            // Forges and hero thrones are coloured when the acceleration artifact shortens
            // upgrades.
            AccelerationArtifact accArtifact = player.Artifacts.GetActiveAcceleration();
            if (accArtifact != null && accArtifact.GetTimeModifier(AccelerationArtifact.AccType.Upgrade) > 0)
            {
                return Artifact.TEXT_COLOR.ToString();
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// When the flag says hidden, the panel is prepared and shown, and otherwise it is hidden; swap
    /// only decides whether the flag is flipped so the new state is remembered.
    /// </summary>
    private void DisplaySecondaryButtons(bool swap, SecondaryPanelType type)
    {
        // By default set button panel minimized
        if (m_hideSecondaryButtons)
        {
            // Open and maintain open
            if (swap)
            {
                m_hideSecondaryButtons = false;
            }

            // A negative x scale mirrors the arrow while the panel is open, and the close branch
            // restores the positive scale.
            SecondaryPanelArrow.localScale = new Vector3(-0.5f, 0.5f, 1);

            // Prepare content
            if (type == SecondaryPanelType.BoostPanel)
            {
                PrepareBoostButtons();
            }
            else if (type == SecondaryPanelType.RearmPanel)
            {
                PrepareRearmTrapsButtons();
            }

            // Display panel
            ShowSecondaryButtons(type);
        }
        else
        {
            // Close
            if (swap)
            {
                m_hideSecondaryButtons = true;
            }

            SecondaryPanelArrow.localScale = new Vector3(0.5f, 0.5f, 1);
            HideSecondaryButtons(type);
        }
    }

    private void CenterCurrentButtons()
    {
        // Buttons are 120 units apart around the holder's centre; with 3 buttons, width is 360 and
        // x positions are -106, 14 and 134 (i * 120 - 180 + 74).
        int width = DisplayedButtons.Count * 120;
        ButtonHolder.transform.localScale = new Vector3(1, 1, 1);

        for (int i = 0; i < DisplayedButtons.Count; i++)
        {
            DisplayedButtons[i].transform.parent = ButtonHolder.transform;
            DisplayedButtons[i].transform.localPosition = new Vector3(i * 120 - width / 2 + 74, 0, -1f);
        }

        // Scale is reset to 1 while children are parented and placed, then set to 0.8 before the
        // holder is brought in.
        ButtonHolder.transform.localScale = new Vector3(.8f, .8f, .8f);
        ButtonHolder.BringIn();
    }

    /// <summary>
    /// Uses the primary name position raised by 15 while the secondary panel is hidden, and the
    /// secondary position otherwise, plus an extra offset only for the boost panel.
    /// </summary>
    private void AdjustBuildingNamePosition(SecondaryPanelType type)
    {
        if (m_hideSecondaryButtons)
        {
            BuildingNameLabel.transform.localPosition = m_buildingNamePositionPrimary + new Vector3(0, 15, 0);
        }
        else
        {
            BuildingNameLabel.transform.localPosition = m_buildingNamePositionSecondary +
                                                        (type != SecondaryPanelType.BoostPanel ? Vector3.zero : m_buildingNamePositionSecondaryBoostOffset);
        }
    }
}
