/*
 * Drives the hero roster popup: a scroll list of hero icons in rows of three, and a detail pane
 * for the selected hero showing its price, lock reason and special attack, plus buttons to unlock,
 * craft, view stats or summon. Display and DisplayForDiscount open the popup and start the
 * FillListWithHeroIcons coroutine. That coroutine builds the icons once, then refreshes each one
 * from HeroStats.HeroOrder, the player data and any cached discount event. The selection is kept
 * in currentHeroButton, currentHeroType and currentHeroCurrency; SetHeroIconClicked sets them
 * through DisplayHeroInfo, and the button handlers act on them. Unlocking, summoning and a
 * finished purchase refill the list or reopen the popup so the icons show the new state.
 */
using System.Collections;
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;

public class HeroHotelPopupBehaviour : GenericPopupBehaviour
{
    public UIScrollList selectableList;
    public GameObject heroIconPrefab;
    public UIButton unlockButton;
    public UIButton craftButton;
    public UIButton heroStatsButton;
    /// <summary>
    /// Icon whose hero fills the detail pane. It is kept between fills, so a refill keeps the
    /// current selection instead of returning to the first icon.
    /// </summary>
    private UIButton currentHeroButton;
    public UIButton summonHeroButton;
    public SpriteText heroName;
    public SpriteText lockDescription;
    public SpriteText unlockPriceLabel;
    public SpriteText heroDescription;
    public PackedSprite heroBigPic;

    /// <summary>
    /// While true, Update re-aligns the list camera every frame. Opening the popup sets it; the end
    /// of the panel transition and both close paths clear it.
    /// </summary>
    private bool AdaptCameras;

    /// <summary>
    /// Built only by the first fill, in HeroStats.HeroOrder order, so index i here and in HeroOrder
    /// refer to the same hero.
    /// </summary>
    private List<GameObject> listOfHeroIcons;

    //Hero description special attack
    public PackedSprite specialAttackIcon;
    public PackedSprite specialAttackTint;
    public PackedSprite statsIcon;
    public SpriteText specialAttackLabel;
    
    /// <summary>
    /// Read by the unlock, purchase, summon and special-attack handlers, which have no other way to
    /// know the selected hero.
    /// </summary>
    private HeroStats.Type currentHeroType;
    private ShopStats.Currency currentHeroCurrency;

    public void Display()
    {
        AdaptCameras = true;
		summonHeroButton.SetValueChangedDelegate(OnSummonButton);
        base.Display();

        MonoBehaviorExt.StartSecureCoroutine(this, FillListWithHeroIcons(false), null);
    }

    public void DisplayForDiscount()
    {
        AdaptCameras = true;
        summonHeroButton.SetValueChangedDelegate(OnSummonButton);
        base.Display();
        
        // Passing true lets the first fill select the hero named by a Discount_Hero_Buy event
        // instead of the first icon.
        MonoBehaviorExt.StartSecureCoroutine(this, FillListWithHeroIcons(true), null);
    }

    public void Update()
    {
        if (AdaptCameras)
        {
            Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), selectableList);
        }
        base.Update ();
    }

    public void PanelTransitionEnd(UIPanelBase panel, EZTransition transition)
    {
        // Stops the per-frame alignment and makes one last alignment once the panel has finished
        // moving.
        AdaptCameras = false;
        Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), selectableList);
    }

    public override void Close()
    {
        base.Close ();
        AdaptCameras = false;
    }

    public void CloseWithoutFading()
    {
        base.CloseWithoutFading();
        AdaptCameras = false;
    }

    public IEnumerator FillListWithHeroIcons(bool forHeroDiscount)
    {
        // 2 rows * 3 columns * X rows.
        int heroIconCount = HeroStats.HeroOrder.Count;

        // Icons are created only while the list is empty; later fills reuse listOfHeroIcons and
        // only refresh their contents.
        if (selectableList.Count == 0)
        {
            // Each container holds three icons at x = -120, 0 and 120. After the third icon (i =
            // 2, 5, ...) the container is added and a new one is started. With 7 heroes, icons 0-2
            // and 3-5 fill two rows, and icon 6 is left in a third container that the check after
            // the loop adds.
            float position = -120f;
            bool lastContainerAdded = false;
            GameObject tempContainer = new GameObject("ItemContainer");
            tempContainer.AddComponent("UIListItemContainer");
            listOfHeroIcons = new List<GameObject>();

            for (int i = 0; i < heroIconCount; i++)
            {
                if (lastContainerAdded == true)
                {
                    lastContainerAdded = false;
                    tempContainer = new GameObject("ItemContainer");
                    tempContainer.AddComponent("UIListItemContainer");
                    position = -120f;
                }
                
                GameObject listItem = (GameObject)Instantiate(heroIconPrefab);
                listItem.transform.parent = tempContainer.transform;
                listItem.transform.localPosition = new Vector3(position, 0f, -0.1f);
                position += 120f;
                if ((i + 1) % 3 == 0)
                {
                    selectableList.AddItem(tempContainer);
                    lastContainerAdded = true;
                }

                listOfHeroIcons.Add(listItem);
            }

            if (lastContainerAdded == false)
            {
                selectableList.AddItem(tempContainer);
            }
        }

        HeroStats currentHeroStats = null;
        Hero currentHero = null;
        
        // A Discount_All_Heroes event shows the discount stamp with its percentage on the whole
        // popup; any other state hides it.
        EventData eventData = GameManager.Instance.CachedDiscountEventData;
        if (eventData != null && eventData.type == EventData.Type.Discount_All_Heroes)
        {            
            EditUIManager.AlignDiscountedStamp(this.gameObject, true, eventData.GetDiscountProcent());
        }
        else
        {
            EditUIManager.AlignDiscountedStamp(this.gameObject, false, string.Empty);
        }

        for (int i = 0; i < listOfHeroIcons.Count; i++)
        {
            GameObject listItem = listOfHeroIcons[i];
            
            HeroStats.Type heroType = HeroStats.HeroOrder[i];
            
            // Unknown entries in HeroOrder become disabled empty slots with null Data, so they can
            // never be selected.
            if (heroType != HeroStats.Type.Unknown)
            {
                currentHeroStats = WorldStats.GetInstance().GetHeroStats(heroType);
                currentHero = GameManager.GetPlayerData().GetHero(currentHeroStats.GetHeroType());

                listItem.GetComponent<UIButton>().SetValueChangedDelegate(ItemClicked);
                listItem.GetComponent<UIButton>().Data = currentHeroStats;

                bool isHeroAvailable = currentHero != null;
                // Locked when the player's gate level is below the hero's minimum, even if the
                // hero is owned. It is also locked when the hero is not owned and has Currency
                // None, meaning it cannot be bought. Example: minimum 5 and gate level 3 gives
                // locked.
                bool isHeroLocked = currentHeroStats.GetMinAsgardGateLVL() > GameManager.GetPlayerData().asgardGate.GetLevel() ||
                    (!isHeroAvailable && currentHeroStats.GetCurrType() == ShopStats.Currency.None);

                listItem.GetComponent<HeroIconBehaviour>().Display(isHeroAvailable, isHeroLocked,
                                                                   "{Troop_Name_" + currentHeroStats.GetTroopType() + "}",
                                                                   HeroStats.GetPriceForHero(heroType, eventData),
                                                                   currentHeroStats.GetCurrType(),
                                                                   (int)currentHeroStats.GetHeroType(),
                                                                   isHeroAvailable ? currentHero.GetLevel() : 0, "{asgard_unlock}", false);

                // For a gem hero the player does not own, the undiscounted price is shown next to
                // the discounted one. This applies to every such hero under Discount_All_Heroes,
                // or only to the hero whose type equals discountType under Discount_Hero_Buy. All
                // other icons clear that display.
                if (IsGemHero(currentHeroStats) && isHeroAvailable == false && eventData != null && eventData.type == EventData.Type.Discount_All_Heroes)
                {
                    EditUIManager.AlignDiscountedPrice(listItem, true, HeroStats.GetPriceForHero(heroType, null, true));
                }
                else if (IsGemHero(currentHeroStats) && isHeroAvailable == false && eventData != null && eventData.type == EventData.Type.Discount_Hero_Buy && (int)heroType == eventData.discountType)
                {
                    EditUIManager.AlignDiscountedPriceButton(listItem, true, eventData.GetDiscountProcent(), HeroStats.GetPriceForHero(heroType, null, true));
                }
                else
                {
                    EditUIManager.AlignDiscountedPriceButton(listItem, false, string.Empty, 0);    
                }

                // An icon is chosen only when nothing is selected yet. In discount mode it is the
                // icon matching discountType; otherwise it is the first icon.
                if (currentHeroButton == null)
                {
                    if (forHeroDiscount && eventData != null && eventData.type == EventData.Type.Discount_Hero_Buy)
                    {
                        if ((int)heroType == eventData.discountType)
                        {
                            currentHeroButton = listItem.GetComponent<UIButton>();
                        }
                    }
                    else if (i == 0)
                    {
                        currentHeroButton = listItem.GetComponent<UIButton>();
                    }
                }
            }
            else
            {
                listItem.GetComponent<UIButton>().controlIsEnabled = false;
                listItem.GetComponent<UIButton>().Data = null;
                listItem.GetComponent<HeroIconBehaviour>().DisplayEmpty();
            }

            // Waits 0.1 seconds once, after the last icon, before the selection is applied.
            if(i == listOfHeroIcons.Count - 1)
            {
                yield return new WaitForSeconds(0.1f);
            }
        }

        // Selects the icon again so the detail pane shows the refreshed data.
        SetHeroIconClicked(currentHeroButton);
    }
    
    private bool IsGemHero(HeroStats hero)
    {
        // A gem hero is one priced in gems with a BuyPrice above zero.
        return hero.GetCurrType() == ShopStats.Currency.Gems &&  hero.BuyPrice > 0;
    }
    
    public void ItemClicked(IUIObject obj)
    {
        SetHeroIconClicked((UIButton)obj);
    }

    public void SetHeroIconClicked(UIButton button)
    {
        // The previous icon is enabled again and shown with frame 0. The new icon is disabled, so
        // clicking it again does nothing, and it is marked with frame 1.
        if (currentHeroButton != null)
        {
            currentHeroButton.controlIsEnabled = true;
            currentHeroButton.transform.FindChild("Frame").GetComponent<PackedSprite>().SetFrame(0, 0);
        }

        currentHeroButton = button;
        currentHeroButton.controlIsEnabled = false;
        currentHeroButton.transform.FindChild("Frame").GetComponent<PackedSprite>().SetFrame(0, 1);
        currentHeroButton.GetComponent<HeroIconBehaviour>().HideStamp();
        // Data is the HeroStats that the fill attached to this icon.
        DisplayHeroInfo((HeroStats)button.Data);
    }

    public void DisplayHeroInfo(HeroStats heroStats)
    {
        heroName.Text = "{Troop_Name_" + heroStats.GetTroopType() + "}";
        bool isHeroAvailable = GameManager.GetPlayerData().GetHero(heroStats.GetHeroType()) != null;
        bool isHeroFromQuest = heroStats.GetCurrType() == ShopStats.Currency.None;
        bool isHeroLocked = heroStats.GetMinAsgardGateLVL() > GameManager.GetPlayerData().asgardGate.GetLevel() || 
            (!isHeroAvailable && isHeroFromQuest);

        EventData eventData = GameManager.Instance.CachedDiscountEventData;
        int buyPrice = HeroStats.GetPriceForHero(heroStats.GetHeroType(), eventData);
        // HeroLocked sets which of the unlock, craft and stats buttons are visible first; the
        // owned and throne branch below can hide craft and stats again.
        HeroLocked(isHeroLocked, isHeroAvailable, heroStats.GetMinAsgardGateLVL(), isHeroFromQuest);
		
		heroBigPic.SetFrame(0, (int)heroStats.GetHeroType());
		
		string currencySymbol = WorldStats.GetCurrencyCharacter(heroStats.GetCurrType());
        // If hero cannot be bought.
        if (buyPrice == 0)
        {
            // A price of 0 shows the plain unlock label with no amount.
            unlockPriceLabel.Text = "{asgard_unlock}";
        }
        else
        {
            // The price, with spaces added by AddSpacesForBigNumbers, plus the currency symbol
            // replaces $price in the localized label.
            string buyBtnText = WorldStats.AddSpacesForBigNumbers(buyPrice.ToString()) + " " + currencySymbol;
            unlockPriceLabel.SetText("{asgard_unlock_price}", "$price", buyBtnText);
            
            if (eventData != null && 
                (eventData.type == EventData.Type.Discount_All_Heroes || 
                (eventData.type == EventData.Type.Discount_Hero_Buy && eventData.discountType == (int)heroStats.GetHeroType())))
            {
                EditUIManager.AlignDiscountedPriceButton(unlockButton.gameObject, true, eventData.GetDiscountProcent(), HeroStats.GetPriceForHero(heroStats.GetHeroType(), null, true));
            }
            else
            {
                EditUIManager.AlignDiscountedPriceButton(unlockButton.gameObject, false, string.Empty, 0); 
            }
        }
		
		UpdateSpecialAttack(heroStats.GetSpecialAttackId());
		heroDescription.Text = "{HERO_ASGARD_GATE_DESC_" + heroStats.GetHeroType() + "}";
        statsIcon.SetFrame(0, (int)heroStats.GetHeroType());
		
        currentHeroType = heroStats.GetHeroType();
        currentHeroCurrency = heroStats.GetCurrType();
		
        // Owned heroes on a throne (ThroneId not -1) get craft and stats handlers with the Hero as
        // Data, and summon is hidden. Owned heroes off a throne get only summon. Heroes not owned
        // hide all three buttons and attach the unlock handler.
        if (isHeroAvailable)
        {
            Hero hero = GameManager.GetPlayerData().GetHero(heroStats.GetHeroType());
            if (hero.GetThroneId() != -1)
            {
                craftButton.SetValueChangedDelegate(OnCraftButton);
                craftButton.Data = hero;
                
                heroStatsButton.SetValueChangedDelegate(OnHeroStatsButton);
                heroStatsButton.Data = hero;
                
                summonHeroButton.gameObject.SetActive(false);
            }
            else
            {
                craftButton.gameObject.SetActive(false);
                heroStatsButton.gameObject.SetActive(false);
                summonHeroButton.gameObject.SetActive(true);
            }
        }
        else
        {
            craftButton.gameObject.SetActive(false);
            heroStatsButton.gameObject.SetActive(false);
            summonHeroButton.gameObject.SetActive(false);
            unlockButton.SetValueChangedDelegate(OnUnlockButton);
        }

        // Viewing a hero's details marks it as seen in the player data.
        GameManager.GetPlayerData().SetHeroSeen(heroStats.GetHeroType());
    }
    
    public void UpdateSpecialAttack(int specialAttackId)
    {
        SpecialAttackStats specialAttackStats = WorldStats.GetInstance().GetSpecialAttackStats(specialAttackId);
        Color iconColor = specialAttackStats.GetSpecialAttackColor();
        
        specialAttackIcon.SetFrame(0, specialAttackId);
        specialAttackLabel.Text = "{asgard_special_label}\n" + iconColor + "{" + specialAttackStats.GetName() + "}";

        Color tintColor = specialAttackStats.GetIconColor();
        specialAttackTint.SetColor(tintColor);
    }

    public void HeroLocked(bool isHeroLocked, bool isHeroAvailable, int asgardGateMinLevel, bool isHeroFromQuest)
    {
        // Unlock is shown only for unlocked heroes the player does not own; craft and stats are
        // shown only for unlocked heroes the player owns. A locked hero shows none of the three.
        unlockButton.gameObject.SetActive(!isHeroLocked && !isHeroAvailable);
        craftButton.gameObject.SetActive(!isHeroLocked && isHeroAvailable);
        heroStatsButton.gameObject.SetActive(!isHeroLocked && isHeroAvailable);

        if (isHeroLocked)
        {
            // Quest heroes get the quest text; other heroes get the required gate level in place
            // of $level.
            if (isHeroFromQuest)
            {
                lockDescription.Text = "{asgard_quest_description}";
            }
            else
            {
                lockDescription.SetText("{asgard_unlock_description}", "$level", asgardGateMinLevel.ToString());
            }
        }
        else
        {
            lockDescription.Text = string.Empty;
        }
    }

    public void OnCraftButton(IUIObject obj)
    {
        // Closes without fading before opening the next popup and passes it the Hero stored in the
        // button's Data.
        CloseWithoutFading();
        GenericPopupBehaviour.GetPopup("Item Craft Menu Panel").GetComponent
            <ItemCraftMenuPopupBehaviour>().Display((Hero)obj.Data, ItemCraftMenuPopupBehaviour.From.AsgardGate);
    }
    
    public void OnHeroStatsButton(IUIObject obj)
    {
        CloseWithoutFading();
        GenericPopupBehaviour.GetPopup("Hero Info Panel").GetComponent
            <HeroInfoPopupBehaviour>().Display((Hero)obj.Data, true);
    }

    public void OnUnlockButton(IUIObject obj)
    {
        // If hero is unlocked.
        if (GameManager.GetPlayerData().UnlockHero(currentHeroType) && this.gameObject.activeSelf)
        {
            GameManager.Instance.BuyHero(currentHeroType, null);
            MonoBehaviorExt.StartSecureCoroutine(this, FillListWithHeroIcons(false), null);
            ImportantGameObjectHolder.editUIManager.UpdatePlayerData();
        }
        // If we need to buy currency.
        else
        {
            ProposeToBuyCurrency(currentHeroType, currentHeroCurrency);
        }
    }

    public void ProposeToBuyCurrency(HeroStats.Type heroType, ShopStats.Currency currType)
    {
        // The popup closes before the transaction starts. The amount asked for is the hero price
        // after any current discount.
        Close();
        EventData eventData = GameManager.Instance.CachedDiscountEventData;
        TransactionsHelper.StartTransaction(currType,
                                            HeroStats.GetPriceForHero(heroType, eventData),
                                            OnTransactionFinishedHandler,
                                            null,
                                            TransactionsHelper.TransactionType.Currencies);
    }

    public void OnTransactionFinishedHandler(TransactionsHelper helper)
    {
        if (helper.Success)
        {
            // After a successful purchase, unlocking is tried again for the same hero.
            GameManager.GetPlayerData().UnlockHero(currentHeroType);
        }
        if (helper.Canceled || helper.Success)
        {
            // Reason the transaction was cancelled was not because of capacity.
            if (helper.CancellingReason != TransactionsHelper.Reason.CapacityExceeded)
            {
                Display();
            }
        }
    }

    public void ShowHeroSpecialAttackDetails()
    {
        string text = "{HERO_SPECIAL_ATTACK_DETAILS-"
            + WorldStats.GetInstance().GetSpecialAttackStats(WorldStats.GetInstance().GetHeroStats(currentHeroType).GetSpecialAttackId()).GetName()
            + "}";
        DetailsPopupBehaviour.DisplayDetails(text, false);
    }
    
    void CloseAndAskToSummonHero()
    {
        CloseWithoutFading ();
        // If the player has fewer thrones than the maximum WorldStats returns for 32 at the level
        // GetRequiredBuildingLevel(32) gives, the shop opens on the Army category with item 0
        // blinking. Otherwise the summon panel opens for the current hero.
        if (GameManager.GetPlayerData().GetThronesCount() < WorldStats.GetInstance().GetBuildingMaxQuantityAtTownhallLevel(32, GameManager.GetPlayerData().GetRequiredBuildingLevel(32)))
        {
            ImportantGameObjectHolder.editUIManager.ShowItemInShopAndMakeButtonBlink(0, ShopStats.Category.Army);
        }
        else
            GenericPopupBehaviour.GetPopup("Summon Hero Panel").GetComponent<SummonHeroPopupBehaviour>().Display(GameManager.GetPlayerData().GetHero(currentHeroType), this);
    }

    public void OnSummonButton(IUIObject obj)
    {
        int tronoID = GameManager.GetPlayerData().GetFreeThrone();
        // A negative id means no throne is free.
        if (tronoID >= 0)
        {
            // Puts the hero on the free throne, then refills the icons so the change is shown.
            GameManager.GetPlayerData().ChangeHeroOnThrone(tronoID, currentHeroType);
            MonoBehaviorExt.StartSecureCoroutine(this, FillListWithHeroIcons(false), null);
        }
        else
        {
            CloseAndAskToSummonHero();
        }
    }
}
