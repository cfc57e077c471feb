/*
 * Shows a crafting menu for one hero, with a basic item paid in nectar, a master item paid in gems
 * or crafting tokens, and a scrollable list of item sets. The selected set's special items and
 * bonus fill a frame. Display first yields to notifications and to pending skill or item reveals.
 * It then builds the set list once, selects the last chosen or featured set, and enables buttons
 * according to nectar capacity and free inventory space. A craft click asks Player.CraftItem; if
 * that fails, ProposeToBuyCurrency starts a transaction whose handler redisplays the menu and
 * retries the craft. A successful craft waits for a server reply in OnReceiveHashFromServer, and
 * Close reopens whichever panel the recorded state names.
 */
using System;
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;

public class ItemCraftMenuPopupBehaviour : GenericPopupBehaviour
{
    /// <summary>
    /// Shown only when the player has nectar capacity above zero and the hero's inventory is not
    /// full.
    /// </summary>
    public GameObject BasicItemBuyButton;

    /// <summary>
    /// Shown together with BasicItemBuyLockedText when nectar capacity is zero but the inventory
    /// still has room.
    /// </summary>
    public GameObject BasicItemShowButton;

    public GameObject BasicItemBuyLockedText;

    public GameObject BasicItemFrame;
    public GameObject MasterItemBuyButton;

    /// <summary>
    /// The no-discount and with-discount descriptions are switched against each other by
    /// AdaptMasterCraftingButton.
    /// </summary>
    [SerializeField]
    private GameObject m_masterDescNoDiscount;
    [SerializeField]
    private GameObject m_masterDescWithDiscount;
    [SerializeField]
    private SpriteText m_masterDescOldPrice;
    [SerializeField]
    private SpriteText m_masterDescDiscount;

    public SpriteText Subtitle;
    public SpriteText OfferTime;
    public SpriteText craftLevelLabel;
    public SpriteText masterCraftLevelLabel;
    public GameObject FullInventoryText;
    public ItemCraftPopupBehaviour ItemCraftPopup;
    public PackedSprite HeroIcon;

    /// <summary>
    /// Tints for the master buy button: gem price, master token and super token, chosen in
    /// AdaptMasterCraftingButton.
    /// </summary>
    [SerializeField]
    private Color masterCraftingGemColor;
    [SerializeField]
    private Color masterCraftingTokenColor;
    [SerializeField]
    private Color superCraftingTokenColor;
    [SerializeField]
    private SpriteText masterCraftingSubtext;
    [SerializeField]
    private GameObject masterCraftingShine;
    [SerializeField]
    private SpriteText masterCraftingLabel;

    [SerializeField]
    private ItemSetFrameContainer masterSetFrame;

    [SerializeField]
    private GameObject m_rarityLabelBasic;
    [SerializeField]
    private GameObject m_rarityLabelMaster;
    [SerializeField]
    private GameObject m_rarityLabelMasterDiscount;

    [SerializeField]
    private UIScrollList m_setIconsList;
    [SerializeField]
    private GameObject m_setIconPrefab;
    /// <summary>
    /// One button per entry of itemSets, in the same order, so a list index, a button's Data and an
    /// itemSets index all agree. Filled once by FillSetsList.
    /// </summary>
    private List<GameObject> m_itemSetsButtons = new List<GameObject>();
    private Hero currentHero;

    /// <summary>
    /// Zero means no set has been chosen yet, and Display then falls back to the featured set. The
    /// value survives between displays, so reopening the menu shows the last set picked.
    /// </summary>
    private int currentSetID = 0;
    private List<ItemSetStats> itemSets;
    /// <summary>
    /// Selection highlight, created on first use and then moved under whichever set button is
    /// selected.
    /// </summary>
    private GameObject m_listShadow = null;
    /// <summary>
    /// Gates the per-frame work in Update. Set when Display finishes and cleared by every path that
    /// closes the panel.
    /// </summary>
    private bool isPanelVisible = false;
    /// <summary>
    /// End of the current set offer, used for the countdown; recalculated in Display and whenever
    /// the countdown passes zero.
    /// </summary>
    private DateTime endOfSetDateTime = new DateTime();
    

    /// <summary>
    /// Reuses the state from the previous call. Before any two-argument call, the field holds the
    /// enum default, Inventory.
    /// </summary>
    public void Display(Hero hero)
    {
        this.Display(hero, state);
    }

    /// <summary>
    /// Records which screen opened the menu. Close reopens the Hero Info panel for Inventory and
    /// the Asgard Gate panel for AsgardGate, and nothing for Map.
    /// </summary>
    public enum From
    {
        Inventory,
        Map,
        AsgardGate
    }
    private From state;

    public void Display(Hero hero, From state)
    {
        // OnCraftClicked and OnGemCraftClicked register this panel with the notification manager
        // until the server answers, and Display does nothing while the screen is not empty.
        if ( !GameManager.Instance.notificationManager.IsScreenEmpty() )
        {
            //noop when notification exist
            return;
        }
        
        if (hero == null)
        {
            // Reached, for example, when DisplayForDiscount finds no hero on the throne.
            MessagePopupBehaviour.DisplayMessage("{oh_no}", "{message_nohero_text}", "{ok}", null, false);
            return;
        }
        Player playerData = GameManager.GetPlayerData();
        // state and currentHero are stored before the early returns below, so a later Close or
        // Display(hero) still refers to this hero.
        this.state = state;
        currentHero = hero;
        itemSets = SOLNOZO.Model.WorldStats.GetInstance().GetItemSetStatsWithSkill();
        // A pending ability reveal takes priority: this menu is hidden and the skill panel opens
        // in its place.
        int unlockedSpecialAttack = hero.PeekOnNewAbility();
        if (unlockedSpecialAttack > -1)
        {
            gameObject.SetActive(false);
            GenericPopupBehaviour.GetPopup( "Skill Unlocked Panel" ).GetComponent<NewSkillPopupBehaviour>().Display(unlockedSpecialAttack, hero, NewSkillPopupBehaviour.Situation.FromCraft);
            return;
        }
        // A pending new item is handled the same way, through the item details panel.
        Item newItem = hero.PeekOnNewItem();
        if (newItem != null)
        {
            gameObject.SetActive(false);
            GenericPopupBehaviour.GetPopup("Item Details Panel").GetComponent<ItemDetailsPopupBehaviour>().Display(hero, newItem, ItemDetailsPopupBehaviour.Situation.FromCraft);
            return;
        }
        //*****************************
        // fills and displays the list
        //*****************************
        FillSetsList();
        //********************************
        // init spec attack info
        craftLevelLabel.SetText("{item_craft_label}", "$q", hero.GetLevel().ToString());
        masterCraftLevelLabel.SetText("{item_craft_label}", "$q", hero.GetLevel().ToString());

        //*****************************
        // current set choosing region
        int currentSetIndex = 0;
        // On first load, when currentSetID is zero, the set featured under type 0 is used. If that
        // set is not in itemSets, the index stays at 0 and the first set is selected.
        int currentSet = (currentSetID != 0) ? (currentSetID) : (WorldStats.GetInstance().GetFeaturedItemSetID(0)); //display featured set on first page load
        for (int i = 0; i < itemSets.Count; ++i)
        {
            if (itemSets[i].GetSetID() == currentSet)
            {
                currentSetIndex = i;
                break;
            }
        }
        // refresh is true so the frame is rebuilt even for the same set, because the hero's
        // inventory may have changed since the last display.
        SelectSet(currentSetIndex, true);
        //*****************************

        BasicItemBuyButton.GetComponent<UIButton>().scriptWithMethodToInvoke = this;
        MasterItemBuyButton.GetComponent<UIButton>().scriptWithMethodToInvoke = this;
        BasicItemShowButton.GetComponent<UIButton>().scriptWithMethodToInvoke = this;
        HeroStats.ItemType[] itemTypes = WorldStats.GetInstance().GetHeroStats(currentHero.GetHeroType()).GetUsedItemTypes();
        
        endOfSetDateTime = WorldStats.GetInstance().CalculateCurrentEndOfSet();

        Subtitle.SetText("{item_craft_for_hero_" + hero.GetName() + "}", "$q", hero.GetLevel().ToString());

        // Basic crafting is offered only with nectar capacity and free space. In the else branch,
        // a full inventory hides the locked text, the show button and the rarity label, leaving
        // only FullInventoryText. With room but no capacity, those three are shown. Either way the
        // frame is greyed to 0.44.
        if (playerData.GetNectarCapacity() > 0 && !hero.isInventoryFull())
        {
            BasicItemBuyButton.SetActive(true);
            BasicItemBuyLockedText.SetActive(false);
            BasicItemShowButton.SetActive(false);

            m_rarityLabelBasic.SetActive(true);
            BasicItemFrame.GetComponent<PackedSprite>().SetColor(new Color(1.0f, 1.0f, 1.0f));
        }
        else
        {
            BasicItemBuyButton.SetActive(false);
            BasicItemBuyLockedText.SetActive(!hero.isInventoryFull());
            BasicItemShowButton.SetActive(!hero.isInventoryFull());

            m_rarityLabelBasic.SetActive(!hero.isInventoryFull());

            BasicItemFrame.GetComponent<PackedSprite>().SetColor(new Color(0.44f, 0.44f, 0.44f));
        }

        FullInventoryText.SetActive(hero.isInventoryFull());

        // The master option is hidden only for a full inventory. Otherwise
        // AdaptMasterCraftingButton decides between the token label and the gem price.
        if (!hero.isInventoryFull())
        {
            MasterItemBuyButton.SetActive(true);
            m_rarityLabelMaster.SetActive(true);
            this.AdaptMasterCraftingButton();
        }
        else
        {
            MasterItemBuyButton.SetActive(false);
            m_rarityLabelMaster.SetActive(false);
        }

        // The price label is the nectar price for the hero's level followed by the currency
        // character; a price of 250 gives "250 " plus that character.
        BasicItemBuyButton.transform.GetChild(0).GetComponent<SpriteText>().Text = WorldStats.GetInstance().GetItemPriceStatsByHeroLevel(currentHero.GetLevel()).GetPriceInNectar() + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Nectar);

        // The icon frame index is the hero type's numeric value.
        HeroIcon.SetFrame(0, (int)hero.GetHeroType());
        isPanelVisible = true;
        // Shows the popup through the inherited parameterless Display once every element is set.
        Display();
    }
    
    /// <summary>
    /// Opens the menu for the highest-level hero on the throne. For throne heroes at levels 5, 8
    /// and 8 in list order, the first is taken at level 5, and the second replaces it because 8
    /// &gt; 5. The third does not, since 8 &gt; 8 is false, so ties keep the earlier hero. With no
    /// throne hero, crafting stays null and Display shows the no-hero message. From.Map means
    /// closing reopens nothing.
    /// </summary>
    public void DisplayForDiscount()
    {
        List<Hero> heroes = GameManager.GetPlayerData().heroes;
        Hero crafting = null;
        for ( int i = 0; i < heroes.Count; i++ )
        {
            if (crafting == null)
            {
                if (heroes[i] != null && heroes[ i ].IsOnThrone() )
                {
                    crafting = heroes[ i ];
                }
            }
            if (crafting != null)
            {
                if ( heroes[ i ] != null && heroes[ i ].IsOnThrone() && heroes[ i ].GetLevel() > crafting.GetLevel() )
                {
                    crafting = heroes[ i ];
                }
            }
        }
        this.Display(crafting, From.Map);
    }
    

    /// <summary>
    /// Fills the master set frame with one slot per item type the hero uses. Each slot shows the
    /// Special premade of that type at position setId, so premade lists are indexed by set ID. The
    /// button colour and price are refreshed first because they depend on whether currentSetID,
    /// already updated by SelectSet, is featured.
    /// </summary>
    private void UpdateSetFrame(int setId, ItemSetStats setStats, HeroStats.ItemType[] itemTypes, Hero hero)
    {
        Item itemAsBonus = null;
        masterSetFrame.gameObject.SetActive(true);
        masterSetFrame.ItemSetNameText.Text = setStats.GetNameTag();
        masterSetFrame.ItemSetNameText.Color = WorldStats.GetInstance().GetSpecialAttackStats(setStats.GetSpecialAttackID()).GetSpecialAttackColor();
        AdaptMasterCraftingButton();
        // Counts slots seen so far per item type. If two slots share a type, the first is checked
        // against owned copy 0 and the second against copy 1, because of the post-increment below.
        int[] itemCounters = new int[Enum.GetValues(typeof(SOLNOZO.Model.HeroStats.ItemType)).Length];
        for (int index = 0; index < itemTypes.Length; ++index)
        {
            // Slots whose type has no Special premades are skipped and keep whatever they showed
            // before.
            if (PremadeItem.ListOfPremades[(int)SOLNOZO.Model.Item.Rarity.Special, (int)itemTypes[index]].Count > 0) 
            {
                HeroItemIcon icon = masterSetFrame.SpecialItemList[index].transform.Find("Hero Item Icon").gameObject.GetComponent<HeroItemIcon>();
                SOLNOZO.Model.Item item = new PremadeItem(PremadeItem.ListOfPremades[(int)SOLNOZO.Model.Item.Rarity.Special, (int)itemTypes[index]][setId], currentHero);
                icon.showItem(item);
                masterSetFrame.SpecialItemList[index].GetComponent<UIButton>().SetValueChangedDelegate(OnSpecialItemClicked);
                masterSetFrame.SpecialItemList[index].GetComponent<UIButton>().Data = item;

                Hero checkedHero = hero;
                SOLNOZO.Model.Item checkedItem = item;
                int typeCounter = itemCounters[((int)item.Type)]++;

                bool hasItem = checkedHero.CheckIfSpecialItemIsInInventory(checkedItem, typeCounter);

                // A missing item gets a lock, a darkened icon and grey side frames. An owned one
                // has its frames reset to white, undoing an earlier darkening of that slot.
                masterSetFrame.Locks[index].SetActive(!hasItem);
                if (!hasItem)
                {
                    icon.Darken(0.5f, 1f);
                    masterSetFrame.SpecialItemList[index].transform.Find("BetterFrameLeft").GetComponent<PackedSprite>().SetColor(new Color(0.5f, 0.5f, 0.5f));
                    masterSetFrame.SpecialItemList[index].transform.Find("BetterFrameRight").GetComponent<PackedSprite>().SetColor(new Color(0.5f, 0.5f, 0.5f));
                }
                else
                {
                    masterSetFrame.SpecialItemList[index].transform.Find("BetterFrameLeft").GetComponent<PackedSprite>().SetColor(Color.white);
                    masterSetFrame.SpecialItemList[index].transform.Find("BetterFrameRight").GetComponent<PackedSprite>().SetColor(Color.white);
                }
            }
        }

        // For an Item-type set the bonus is a BonusSpecial premade taken from the first used item
        // type that has any, after which the loop stops. Other sets show the set's special attack
        // as a skill bonus.
        if (setStats.GetSetType() == ItemSetStats.SetType.Item)
        {
            masterSetFrame.BonusText.Text = "{Item_Craft_Bonus_Item}";
            masterSetFrame.BonusSkillIcon.SetActive(false);
            masterSetFrame.BonusItemIcon.SetActive(true);
            masterSetFrame.BonusInfoButton.SetActive(true);
            masterSetFrame.BonusInfoButton.GetComponent<UIButton>().scriptWithMethodToInvoke = this;
            for (int index = 0; index < itemTypes.Length; ++index)
            {
                if (PremadeItem.ListOfPremades[(int)SOLNOZO.Model.Item.Rarity.BonusSpecial, (int)itemTypes[index]].Count > 0)
                {
                    itemAsBonus = new PremadeItem(PremadeItem.ListOfPremades[(int)SOLNOZO.Model.Item.Rarity.BonusSpecial, (int)itemTypes[index]][setId], currentHero);
                    masterSetFrame.AttackNameText.SetText(itemAsBonus.Name);
                    masterSetFrame.AttackNameText.SetColor(Item.TEXT_COLOR[(int)SOLNOZO.Model.Item.Rarity.BonusSpecial]);
                    masterSetFrame.BonusItemButton.SetValueChangedDelegate(OnSpecialItemClicked);
                    masterSetFrame.BonusItemButton.Data = itemAsBonus;
                    break;
                }
            }
            // When no used type has BonusSpecial premades, the bonus icon is not updated.
            if (itemAsBonus != null)
            {
                masterSetFrame.BonusItemIcon.transform.Find("Hero Item Icon").GetComponent<HeroItemIcon>().showItem(itemAsBonus);
            }
        }
        else 
        {
            masterSetFrame.BonusText.Text = "{Item_Craft_Bonus_Skill}";
            masterSetFrame.BonusSkillIcon.SetActive(true);
            masterSetFrame.BonusItemIcon.SetActive(false);
            masterSetFrame.BonusInfoButton.SetActive(false);
            masterSetFrame.BonusSkillIcon.GetComponent<UIButton>().scriptWithMethodToInvoke = this;
            this.UpdateSpecialAttack(setStats.GetSpecialAttackID(), masterSetFrame.AttackIcon, masterSetFrame.AttackNameText, masterSetFrame.AttackTint);
        }
    }

    /// <summary>
    /// Builds the list only on the first call; later calls leave it as is, even if itemSets holds
    /// different sets.
    /// </summary>
    private void FillSetsList()
    {
        if (m_itemSetsButtons.Count == 0)
        {
            for (int index = 0; index < itemSets.Count; ++index)
            {
                GameObject container = new GameObject("ItemContainer");
                // Each button is wrapped in its own container because m_setIconsList.AddItem takes
                // the container object.
                container.AddComponent("UIListItemContainer");

                GameObject newButton = Instantiate(m_setIconPrefab) as GameObject;
                newButton.name += " " + itemSets[index].GetNameTag();
                newButton.transform.parent = container.transform;
                newButton.transform.localPosition = new Vector3(0, 0, -0.1f);
                // The index stored here is read back by OnSetButtonClicked to select the set.
                newButton.GetComponent<UIButton>().Data = index;
                newButton.GetComponent<UIButton>().SetValueChangedDelegate(OnSetButtonClicked);
                ItemSetButtonContainer tempContainer = newButton.GetComponent<ItemSetButtonContainer>();
                this.UpdateSpecialAttack(itemSets[index].GetSpecialAttackID(), tempContainer.AttackIcon, null, tempContainer.AttackTint);
                // Checks both featured-set types, 0 and 1. A set featured under either one gets
                // the shine and the featured caption.
                for (int type = 0; type < 2; ++type)
                {
                    int id = WorldStats.GetInstance().GetFeaturedItemSetID(type);
                    if (id == itemSets[index].GetSetID())
                    {
                        tempContainer.BackgroundShine.SetActive(true);
                        tempContainer.ButtonText.gameObject.SetActive(true);
                        tempContainer.ButtonText.Text = "{item_menu_featured}";
                    }
                }
                if (WorldStats.GetInstance().IsItemSetNew(itemSets[index].GetSetID()))
                {
                    tempContainer.ButtonTextNew.gameObject.SetActive(true);
                }

                m_itemSetsButtons.Add(newButton);

                // Matches the list's layer so the button is drawn by the same camera as the list.
                newButton.SetLayerRecursively(m_setIconsList.gameObject.layer);
                m_setIconsList.AddItem(container);
            }
        }
    }

    /// <summary>
    /// Ignores a click on the already selected set unless refresh is forced. Otherwise it records
    /// the set as the chosen offer in WorldStats, rebuilds the frame and moves the highlight.
    /// </summary>
    private void SelectSet(int index, bool refresh)
    {
        int setID = itemSets[index].GetSetID();
        if (setID == currentSetID && !refresh)
        {
            return;
        }
        this.currentSetID = setID;
        WorldStats.GetInstance().ChosenSetOfferId = setID;
        HeroStats.ItemType[] itemTypes = WorldStats.GetInstance().GetHeroStats(currentHero.GetHeroType()).GetUsedItemTypes();
        UpdateSetFrame(setID, WorldStats.GetInstance().GetItemSetStats(setID), itemTypes, currentHero);
        AdaptListShadow(m_itemSetsButtons[index]);
    }

    /// <summary>
    /// The highlight is a copy of the prefab's tint child. Its UIButton is destroyed so the copy
    /// does not act as a button, and it fades over one second, started only when first created.
    /// </summary>
    private void AdaptListShadow(GameObject obj)
    {
        if (obj == null)
        {
            return;
        }
        if (m_listShadow == null)
        {
            m_listShadow = Instantiate(m_setIconPrefab.transform.FindChild("ItemSpecial/ItemSpecialTint").gameObject) as GameObject;
            Destroy(m_listShadow.GetComponent<UIButton>());
            m_listShadow.SetLayerRecursively(obj.gameObject.layer);
            FadingSprite fadingComponent = m_listShadow.AddComponent<FadingSprite>();
            fadingComponent.timeItTakesToFade = 1f;
            fadingComponent.StartFade();
        }
        else
        {
            m_listShadow.SetActive(true);
        }
        
        // Reparenting moves the highlight with the selected button. The z of -0.49 places it in
        // front of the button, and the prefab child's scale is copied so it matches the icon size.
        m_listShadow.transform.parent = obj.transform;
        m_listShadow.transform.localPosition = new Vector3(0, 0, -0.49f);
        m_listShadow.transform.localScale = m_setIconPrefab.transform.FindChild("ItemSpecial/ItemSpecialTint").localScale;
    }

    /// <summary>
    /// Tokens take precedence over gems. Super tokens are checked before master tokens and label
    /// the button as free, while with neither the gem price for the hero's level applies. That
    /// price depends on the cached discount event and on whether the current set is featured.
    /// </summary>
    private void AdaptMasterCraftingButton()
    {
        Player player = GameManager.GetPlayerData();
        int masterCraftingTokens = player.MasterCraftingTokens;
        int superCraftingTokens = player.SuperCraftingTokens;

        var eventData = GameManager.Instance.CachedDiscountEventData;
        bool isMaster = WorldStats.GetInstance().IsItemSetFeatured(currentSetID);
        int basePrice = WorldStats.GetInstance().GetItemPriceStatsByHeroLevel(currentHero.GetLevel()).GetPriceInGems(eventData, isMaster);
        if (superCraftingTokens > 0 || masterCraftingTokens > 0)
        {
            masterCraftingLabel.Text = "{FREE}";
            masterCraftingShine.SetActive(true);
            masterCraftingSubtext.gameObject.SetActive(true);

            if (superCraftingTokens > 0)
            {
                masterCraftingSubtext.SetText("{item_super_crafting}", "$qt", superCraftingTokens.ToString());
                MasterItemBuyButton.GetComponent<UIButton>().SetColor(superCraftingTokenColor);
            }
            else
            {
                masterCraftingSubtext.SetText("{free_crafting}", "$qt", masterCraftingTokens.ToString());
                MasterItemBuyButton.GetComponent<UIButton>().SetColor(masterCraftingTokenColor);
            }
        }
        else
        {
            masterCraftingLabel.Text = basePrice + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Gems);
            masterCraftingShine.SetActive(false);
            masterCraftingSubtext.gameObject.SetActive(false);
            MasterItemBuyButton.GetComponent<UIButton>().SetColor(masterCraftingGemColor);
        }

        // The discount description appears only when no token of either kind is left and the
        // cached event is a craft discount. The old price is computed with null event data, so it
        // shows the undiscounted gem price, and the shine is switched back on.
        if (player.MasterCraftingTokens <= 0 && player.SuperCraftingTokens <= 0 && eventData != null && eventData.type == EventData.Type.Discount_Craft_Item)
        {
            m_masterDescNoDiscount.SetActive(false);
            m_masterDescWithDiscount.SetActive(true);
            masterCraftingShine.SetActive(true);
            m_masterDescOldPrice.Text = WorldStats.GetInstance().GetItemPriceStatsByHeroLevel(currentHero.GetLevel()).GetPriceInGems(null, isMaster) + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Gems);
            m_masterDescDiscount.Text = (eventData.GetDiscountProcent());
        }
        else
        {
            m_masterDescNoDiscount.SetActive(true);
            m_masterDescWithDiscount.SetActive(false);
        }
    }

    /// <summary>
    /// Runs each frame while visible, then always calls base.Update.
    /// </summary>
    public void Update()
    {
        if (this.isPanelVisible)
        {
            Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), m_setIconsList);

            if (OfferTime != null)
            {
                // Ticks are 100 ns, so Ticks/10000 is milliseconds. After subtracting the current
                // time, dividing by 1000 gives seconds, so 90,000 ms left becomes 90.
                int countdown = (int) ((endOfSetDateTime.Ticks/10000L - GameManager.GetTimeNowInMiliseconds())/1000L);
                // Once the offer has ended, the end time is recalculated once and the countdown
                // recomputed from it.
                if (countdown < 0)
                {
                    endOfSetDateTime = WorldStats.GetInstance().CalculateCurrentEndOfSet();
                    countdown = (int) ((endOfSetDateTime.Ticks/10000L - GameManager.GetTimeNowInMiliseconds())/1000L);
                }
                OfferTime.Text = "{item_craft_timestamp}   [#F96A00]" + WorldStats.ConvertSecondsToStringDHM(countdown);
            }

            EventData cachedData = GameManager.Instance.CachedDiscountEventData;
            if (cachedData != null && cachedData.type == EventData.Type.Discount_Craft_Item)
            {
                var countTime = (int) ((GameManager.Instance.CachedDiscountEventData.GetEndTimeInMiliseconds() - GameManager.GetTimeNowInMiliseconds()) / 1000L);
                // When the craft discount expires, the cached event is cleared and the menu
                // closes, so no stale discounted price stays on screen.
                if (countTime < 0)
                {
                    GameManager.Instance.CachedDiscountEventData = null;
                    this.Close();
                }
            }
        }
        base.Update();
    }

    /// <summary>
    /// isPanelVisible is cleared first so Update stops. The return panel is chosen from state; Map
    /// reopens nothing.
    /// </summary>
    public override void Close()
    {
        isPanelVisible = false;
        base.Close();
        if (state == From.Inventory)
        {
            HeroInfoPopupBehaviour panel = GenericPopupBehaviour.GetPopup( "Hero Info Panel" ).GetComponent<HeroInfoPopupBehaviour>();
            panel.Display(currentHero);
            // Page 1 is shown only when the Hero Info panel actually became visible.
            if ( panel.isVisible )
            {
                panel.ShowPage(1);
            }
        }
        else
            if (state == From.AsgardGate)
            {
                GenericPopupBehaviour.GetPopup("Asgard Gate Panel").GetComponent<HeroHotelPopupBehaviour>().Display();
            }
    }

    /// <summary>
    /// The icon frame index equals the special attack ID. text may be null, as for the list
    /// buttons, in which case only icon and tint are set.
    /// </summary>
    public void UpdateSpecialAttack(int specialAttackId, PackedSprite icon, SpriteText text, PackedSprite tint)
    {
        SpecialAttackStats spStats = WorldStats.GetInstance().GetSpecialAttackStats(specialAttackId);
        Color color = spStats.GetSpecialAttackColor();
        icon.SetFrame(0, specialAttackId);
        if (text != null)
        {
            text.Text = "{" + spStats.GetName() + "}";
            text.SetColor(color);
        }
        Color iconColor = spStats.GetIconColor();
        tint.SetColor(iconColor);
    }

    /// <summary>
    /// Hides the panel with base.Close rather than Close, so no previous panel reopens, and state
    /// is kept for the redisplay. The transaction asks for the nectar price for basic crafting or
    /// the discounted gem price for master crafting, and wires the matching handler.
    /// </summary>
    public void ProposeToBuyCurrency(bool forMaster)
    {
        isPanelVisible = false;
        base.Close();

        var isItemSetFeatured = WorldStats.GetInstance().IsItemSetFeatured(currentSetID);
        TransactionsHelper.StartTransaction(

            forMaster ? ShopStats.Currency.Gems : ShopStats.Currency.Nectar,
            !forMaster ? WorldStats.GetInstance().GetItemPriceStatsByHeroLevel(currentHero.GetLevel()).GetPriceInNectar() : WorldStats.GetInstance().GetItemPriceStatsByHeroLevel(currentHero.GetLevel()).GetPriceInGems(GameManager.Instance.CachedDiscountEventData, isItemSetFeatured),
            (!forMaster) ? new OnTransactionFinishedHandler(OnTransactionCurrencyForBasicFinishedHandler) : new OnTransactionFinishedHandler(OnTransactionCurrencyForMasterFinishedHandler),
            null,
            TransactionsHelper.TransactionType.Currencies);
    }

    /// <summary>
    /// Redisplays the menu after a cancel or success unless the cancel was for exceeded capacity.
    /// On success it retries the basic craft now that currency was bought.
    /// </summary>
    public void OnTransactionCurrencyForBasicFinishedHandler(TransactionsHelper helper)
    {
        if (helper.Canceled || helper.Success)
        {
            if (helper.CancellingReason != TransactionsHelper.Reason.CapacityExceeded)
            {
                this.Display(currentHero);
            }
        }
        if (helper.Success)
        {
            OnCraftClicked();
        }
    }

    /// <summary>
    /// Same as the basic handler, but retries the master craft.
    /// </summary>
    public void OnTransactionCurrencyForMasterFinishedHandler(TransactionsHelper helper)
    {
        if (helper.Canceled || helper.Success)
        {
            if (helper.CancellingReason != TransactionsHelper.Reason.CapacityExceeded)
            {
                this.Display(currentHero);
            }
        }
        if (helper.Success)
        {
            OnGemCraftClicked();
        }        
    }

    /// <summary>
    /// Player.CraftItem decides whether the basic craft goes ahead; when it returns false, the
    /// player is offered nectar instead. On success, the server is asked for the item and the panel
    /// closes at once. The panel is registered with the notification manager while the background
    /// shows the preparing text until OnReceiveHashFromServer.
    /// </summary>
    public void OnCraftClicked()
    {
        if (currentHero.isInventoryFull())
        {
            DetailsPopupBehaviour.DisplayDetails("{Item_Craft_InventoryFull}");
            return;
        }
        if (GameManager.GetPlayerData().CraftItem(currentHero, SOLNOZO.Model.Craft.CraftingType.BasicHeroItem))
        {
            GameManager.Instance.CraftHeroItem(currentHero, SOLNOZO.Model.Craft.CraftingType.BasicHeroItem, false, OnReceiveHashFromServer);

            CloseWithoutFading();
        
            if (GameManager.Instance.notificationManager != null) {
                GameManager.Instance.notificationManager.SetPanelOnScreen(gameObject);
            }
            MapManager.FadeBlackBackground( 0.0f, 0.6f, 0.2f, -1.0f, -1.0f, 1, true, "{item_craft_preparing}" );
        }
        else
        {
            this.ProposeToBuyCurrency(false);
        }
    }

    public void OnGemCraftClicked()
    {
        // Refuses when every inventory slot is taken.
        if (currentHero.GetInventorySize() <= currentHero.GetInventory().Count)
        {
            // too many items, show message
            MessagePopupBehaviour.DisplayMessage("{message_inventoryfull_title}", "{message_inventoryfull_text}", "{ok}", null);
            return;
        }
        ItemSetStats set = WorldStats.GetInstance().GetItemSetStats( currentSetID );
        // For an Item-type set where the hero already has more than one special item of the set,
        // one free slot is not enough. With size 20 and 19 items, 20 <= 20 holds, so the
        // nearly-full message is shown and crafting stops.
        if ( set.GetSetType() == ItemSetStats.SetType.Item && currentHero.CountSpecialItemsFromSet( currentSetID ) > 1 && currentHero.GetInventorySize() <= currentHero.GetInventory().Count+1)
        {
            // there is no place - last saving item
            MessagePopupBehaviour.DisplayMessageAndDismiss("{message_inventorynearlyfull_title}", "{message_inventorynearlyfull_text}", "{ok}", 8);
            return;
        }

        Player player = GameManager.GetPlayerData();
        int masterCraftingTokens = player.MasterCraftingTokens;
        int superCraftingTokens = player.SuperCraftingTokens;

        if (player.CraftItem(currentHero, SOLNOZO.Model.Craft.CraftingType.MasterHeroItem))
        {
            // Token counts are compared before and after CraftItem, so the server is told whether
            // the craft consumed a master or super token.
            bool tokenUsed = (masterCraftingTokens != player.MasterCraftingTokens || superCraftingTokens != player.SuperCraftingTokens);
            GameManager.Instance.CraftHeroItem(currentHero, SOLNOZO.Model.Craft.CraftingType.MasterHeroItem, tokenUsed, OnReceiveHashFromServer);

            CloseWithoutFading();

            if (GameManager.Instance.notificationManager != null) {
                GameManager.Instance.notificationManager.SetPanelOnScreen(gameObject);
            }
            MapManager.FadeBlackBackground( 0.0f, 0.6f, 0.2f, -1.0f, -1.0f, 1, true, "{item_craft_preparing}" );
        }
        else
        {
            this.ProposeToBuyCurrency(true);
        }
    }
    
    /// <summary>
    /// Takes the panel off the notification screen and fades the background out. The crafted item
    /// is logged and shown only when the request succeeded and returned an item. Player data is
    /// refreshed and autosave resumed whatever the result.
    /// </summary>
    public void OnReceiveHashFromServer( BuyRequest request )
    {
        if ( GameManager.Instance.notificationManager != null )
        {
            GameManager.Instance.notificationManager.SetPanelOffScreen( gameObject );
        }

        MapManager.FadeBlackBackground( 0.0f, 0.6f, 0.2f, -(1.7f * 1), -1.0f, 1, true, string.Empty );
        if ( request.Result == Request.ResultType.Success && request.heroItem != null )
        {
            EventsManager.Instance.LogItemCrafted( request.heroItem, currentHero, request.craftingType == SOLNOZO.Model.Craft.CraftingType.MasterHeroItem);
            ItemCraftPopup.Display( currentHero, request.craftingType == SOLNOZO.Model.Craft.CraftingType.MasterHeroItem, request.heroItem );
        }
        
        ImportantGameObjectHolder.editUIManager.UpdatePlayerData();
        GameManager.Instance.ResumePlayerDataAutosave();
    }
    public void OnShowMeNectarClicked()
    {
        // Setting state to Map first means a later Close on this menu will not reopen the Hero
        // Info panel.
        this.state = From.Map;

        isPanelVisible = false;
        base.Close();

        ImportantGameObjectHolder.editUIManager.ShowItemInShop((int)ShopStats.Currency.Nectar, ShopStats.Category.Resources);
    }
    /// <summary>
    /// An Item-type set shows the generic set help. A Skill-type set shows the details text keyed
    /// by its special attack's name.
    /// </summary>
    public void OnBonusInfoClicked()
    {
        SOLNOZO.Model.ItemSetStats.SetType type = WorldStats.GetInstance().GetItemSetStats(currentSetID).GetSetType();
        switch (type)
        {
            case ItemSetStats.SetType.Item:
                MessagePopupBehaviour.DisplayMessage( "{help}", "{Set_Info}", "{ok}" );
                break;
            case ItemSetStats.SetType.Skill:
                DetailsPopupBehaviour.DisplayDetails("{HERO_SPECIAL_ATTACK_DETAILS-" + WorldStats.GetInstance().GetSpecialAttackStats(WorldStats.GetInstance().GetItemSetStats(currentSetID).GetSpecialAttackID()).GetName() + "}");
                break;
            default:
                Debug.LogWarning("Unknown set bonus item type");
                break;
        }
    }

    public void OnSetButtonClicked(IUIObject obj)
    {
        // Data holds the itemSets index stored by FillSetsList; refresh is false so re-clicking
        // the current set does nothing.
        SelectSet((int)((IEZDragDrop)obj).Data, false);
    }

    public void OnSpecialItemClicked(IUIObject obj)
    {
        // Data holds the Item stored by UpdateSetFrame. The menu closes without fading before the
        // details panel opens in its Bonus situation.
        CloseWithoutFading();
        GenericPopupBehaviour.GetPopup("Item Details Panel").GetComponent<ItemDetailsPopupBehaviour>().Display(currentHero, (Item)((IEZDragDrop)obj).Data, ItemDetailsPopupBehaviour.Situation.Bonus);
    }
}
