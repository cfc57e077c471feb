/*
 * Drives a hero details popup built on EZ GUI widgets. Display(hero) first hands off to a
 * skill-unlock or new-item popup if one is pending. Otherwise it fills the name, level, experience
 * progress and stat rows, lays out the top tab buttons and opens the stats page. ShowPage swaps
 * between the stats and equipment pages through the shared page field. The equipment page builds
 * its equipped-slot frames and scroll-list inventory frames once, then a coroutine places each
 * item into an equipped slot or the next inventory slot. Because frames persist, closing schedules
 * a reset that blanks them, and button callbacks close this popup and pass the current hero to
 * training, crafting, item-detail or summon popups.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HeroInfoPopupBehaviour : GenericPopupBehaviour {

    /// <summary>
    /// Inline colour tags prefixed to SpriteText text: UpdateStats uses sand for the base value,
    /// orange for the item bonus and green for next-level gains.
    /// </summary>
    public const string sandColor = "[#ffffc8]";
    public const string orangeColor = "[#ffdd08]";
    public const string greenColor = "[#9dff4b]";

    /// <summary>
    /// Page ids are stored in the tab buttons' Data. HidePage and ShowPage switch on the literals 0
    /// and 1, so these values must stay 0 and 1.
    /// </summary>
    public const int PAGE_STATS = 0;
    public const int PAGE_EQUIPMENT = 1;

    /// <summary>
    /// Prefabs instantiated by InitStats: five big rows in lines of three and five small rows in a
    /// single line.
    /// </summary>
    public GameObject HeroBigStatPrefab;
    public GameObject HeroSmallStatPrefab;

    public GameObject BigStatHolder;
    public GameObject SmallStatHolder;

    public SpriteText heroNameLabel;
    public SpriteText heroNameLabelEquipment;
    public SpriteText nextLevelLabel;
    public SpriteText congratulationsLabel;
    public PackedSprite heroPic;
    public PackedSprite heroPicEquipment;
    public UIProgressBar nextLevelProgressBar;
    public SpriteText nextLevelProgressLabel;
    public GameObject nextLevelHolder;
    public SpriteText heroLevelLabel;
    public SpriteText heroLevelLabelEquipment;
    public GameObject maxLevelRachedHolder;
    public SpriteText maxLevelReachedLabel;

    /// <summary>
    /// These objects are created once and reused across Display calls. Once built, equipedItemsList
    /// holds three frames indexed by equip slot, and inventoryItemsList holds one frame per
    /// maxInventorySize slot of the hero shown when it was built.
    /// </summary>
    private List<GameObject> bigStatsList;
    private List<GameObject> smallStatsList;
    private List<GameObject> equipedItemsList;
    private List<GameObject> inventoryItemsList;

    #region switch hero
    public UIButton switchHeroButton;
    #endregion

    #region Data
    /// <summary>
    /// Set by Display(hero, ...) and read by every update method and callback, so none of them may
    /// run before the first Display.
    /// </summary>
    public SOLNOZO.Model.Hero currentHero;
    #endregion

    // Page 0 -> Stats
    // Page 1 -> Equipment
    public GameObject statsPage;
    public GameObject equipmentPage;
    public GameObject equipedItemHolder1;
    public GameObject equipedItemHolder2;
    public GameObject equipedItemHolder3;
    public GameObject[] equipedItemFrame;
    public UIButton statsButton;
    public UIButton equipmentButton;
    public UIButton craftButton;
    public UIButton trainButton;
    public GameObject trainShine;
    public UIButton changeSpecialAttackButton;
    public GameObject buttonPanel;

    /// <summary>
    /// ShowPage hides this page before showing a new one. Update and PanelTransitionEnd only align
    /// the list camera while it is PAGE_EQUIPMENT.
    /// </summary>
    private int page = 0;


    /// <summary>
    /// White at 0.2 alpha; tints the thumb of a small stat row whose value does not grow at the
    /// next level.
    /// </summary>
    public Color black = new Color(1f, 1f, 1f, 0.2f);

    /// <summary>
    /// Concatenated in front of the set name in the unlock box progress label.
    /// </summary>
    private Color setLabelColor = new Color(0.976f, 0.961f, 0.718f);


    /// <summary>
    /// Layout used when the train button is hidden: two tabs at x -150 and 150.
    /// </summary>
    private static readonly Vector3 statsPositionOnMaxLevel     = new Vector3(-150,604.6f ,-0.2f);
    private static readonly Vector3 equipmentPositionOnMaxLevel = new Vector3(150 ,604.6f ,-0.2f);

    /// <summary>
    /// Layout used when the train button is shown: three buttons 300 apart at x -300, 0 and 300,
    /// all on the same y and z.
    /// </summary>
    private static readonly Vector3 statsPosition     = new Vector3(-300 ,604.6f ,-0.2f);
    private static readonly Vector3 equipmentPosition = new Vector3(0    ,604.6f ,-0.2f);
    private static readonly Vector3 trainPosition     = new Vector3(300  ,604.6f ,-0.2f);
    
	
	/// <summary>
	/// The four lists must exist before Display or ShowPage touch them. Big rows are laid out 190
	/// apart horizontally in lines of three, dropping 170 per line; small rows sit in a single line
	/// of five, 180 apart.
	/// </summary>
	public void Start () 
    {
		bigStatsList      = new List<GameObject>();
        smallStatsList    = new List<GameObject>();
        equipedItemsList  = new List<GameObject>();
        inventoryItemsList = new List<GameObject>();

        changeSpecialAttackButton.SetValueChangedDelegate(OnActivateItemSkillButton);
        specialAttackToggleButton.SetValueChangedDelegate(OnToggleItemSkillButton);

        InitStats(5, 3, 190, 170, HeroBigStatPrefab, BigStatHolder, bigStatsList);
        InitStats(5, 5, 180, 0, HeroSmallStatPrefab, SmallStatHolder, smallStatsList);

        desactivateOnClose = false;

        base.Start();
	}

    #region generic display

    /// <summary>
    /// Closes through the base popup, then blanks the reused frames after a short delay. If the
    /// popup was opened from the Asgard Gate panel, it reopens that panel and clears the flag so a
    /// later close does not.
    /// </summary>
    public override void Close()
    {
        base.Close();

        this.StartSecureCoroutine(ResetInventoryFrames());
        

        if (fromAsgardGate) // return to asgard gate popop
        {
            GenericPopupBehaviour.GetPopup("Asgard Gate Panel").GetComponent<HeroHotelPopupBehaviour>().Display();
            fromAsgardGate = false;
        }
    }

    /// <summary>
    /// Used when handing off to another popup. It schedules the same frame reset but never reopens
    /// the Asgard Gate panel and leaves fromAsgardGate as it is.
    /// </summary>
    public void CloseWithoutFading()
    {
        

        base.CloseWithoutFading();

        this.StartSecureCoroutine(ResetInventoryFrames());
        

    }

    /// <summary>
    /// After the delay, every inventory and equipped frame is returned to the empty state. The next
    /// hero's FillInventoryWithItems therefore only has to fill occupied slots.
    /// </summary>
    private IEnumerator ResetInventoryFrames()
    {
        //await for list to move
        yield return new WaitForSeconds(0.05f);

        for (int i = 0; i < inventoryItemsList.Count; i++)
        {
            ResetFramesAndItemsVisuals(inventoryItemsList[i]);
        }

        for (int i = 0; i < equipedItemsList.Count; i++)
        {
            ResetFramesAndItemsVisuals(equipedItemsList[i]);
        }
     
    }

   /// <summary>
   /// Rows are built only when statsHolder has no children, so later calls add nothing. Each line
   /// is centred on x = 0. At a line start, xPos = -0.5 * width * itemsInLine + 0.5 * width.
   /// Example with 5 items, limit 3, width 190: the first line gets xPos -285 + 95 = -190, giving
   /// -190, 0, 190. The second line holds 2 items, so xPos is -190 + 95 = -95, giving -95 and 95 at
   /// y -170.
   /// </summary>
   public void InitStats(int totalAmount, int lineLimit, float horizontalSize, float verticalSize, GameObject statPrefab, GameObject statsHolder, List<GameObject> list)
    {
        float xPos = 0;

        if (statsHolder.transform.childCount == 0)
        {
            int count = 0;
            float yPos = 0;

            for (int i = 0; i < totalAmount; i++)
            {
                if (count == 0)
                {
                    // The number of items in this line is the smaller of the remaining count and
                    // lineLimit, so a short last line is still centred.
                    xPos = horizontalSize * (totalAmount - i <= lineLimit ? totalAmount - i : lineLimit) * -0.5f + horizontalSize * 0.5f;
                }

                GameObject temp = Instantiate(statPrefab, Vector3.zero, Quaternion.identity) as GameObject;

                temp.transform.parent = statsHolder.transform;
                temp.transform.localPosition = new Vector3(xPos + (horizontalSize * count), yPos, -0.1f);
                temp.transform.localScale = new Vector3(1f, 1f, 1);

                list.Add(temp);
                count++;

                // A full line resets the column counter and moves the next line down by
                // verticalSize.
                if (count >= lineLimit)
                {
                    count = 0;
                    yPos -= verticalSize;
                }
            }
        }
    }


    /// <summary>
    /// Deactivates the page and re-enables its tab so it can be clicked again; ids other than 0 and
    /// 1 do nothing.
    /// </summary>
    public void HidePage(int page)
    {
        switch (page)
        {
            case 0:
                statsPage.SetActive(false);
                statsButton.controlIsEnabled = true;
                break;
            case 1:
                equipmentPage.SetActive(false);
                equipmentButton.controlIsEnabled = true;
               
                break;
        }
    }

    /// <summary>
    /// Hides the page recorded in page, even when it equals newpage, which is then shown again at
    /// once. The new tab is disabled so the active tab cannot be re-clicked. The stats page
    /// refreshes the special attack and the button panel. The equipment page sets the set banner,
    /// hero picture and set/skill boxes, then starts the filling coroutine.
    /// </summary>
    public void ShowPage(int newpage)
    {
        HidePage(page);
        switch(newpage)
        {
            case 0:
                statsPage.SetActive(true);
                statsButton.controlIsEnabled = false;
                UpdateSpecialAttack(currentHero.GetSpecialAttackId());
                UpdateButtonsPanel();
                break;
            case 1:
                equipmentPage.SetActive(true);
                equipmentButton.controlIsEnabled = false;
                GameManager.Instance.GetCurrentBanerForSets(setBanner);
                heroPicEquipment.SetFrame(0, (int)currentHero.GetHeroType());
                UpdateSpecialAttackBoxes();

                // Frames are filled only on the first equipment view after a Display, because the
                // coroutine sets inventorySeen.
                StartCoroutine("FillInventoryWithItems");
                break;

        }

        // Recorded after the switch so the next ShowPage hides this page.
        page = newpage;
    }

	#endregion
	
    public void Display(SOLNOZO.Model.Hero hero)
    {
        // Reuses the stored flag. A hero reopened from a child popup after CloseWithoutFading
        // therefore still returns to the Asgard Gate on a later Close.
        Display(hero, fromAsgardGate);
    }

    /// <summary>
    /// True when Close should reopen the Asgard Gate panel; only Close and the two-argument Display
    /// change it.
    /// </summary>
    bool fromAsgardGate = false;

    /// <summary>
    /// Pending notifications take precedence. A newly unlocked ability opens the skill popup and a
    /// new item opens item details, and in both cases this popup is not shown. The checks only peek
    /// at the hero's pending values.
    /// </summary>
    public void Display(SOLNOZO.Model.Hero hero, bool fromAsgardGate)
    {
        this.fromAsgardGate = fromAsgardGate;

        int popupSkillId = hero.PeekOnNewAbility();        
        if (popupSkillId > -1)
        {
            GenericPopupBehaviour.GetPopup("Skill Unlocked Panel").GetComponent<NewSkillPopupBehaviour>().Display(popupSkillId, hero, NewSkillPopupBehaviour.Situation.FromInventory);
            return;
        }

        SOLNOZO.Model.Item newItem = hero.PeekOnNewItem();
        if (newItem != null)
        {
            GenericPopupBehaviour.GetPopup("Item Details Panel").GetComponent<ItemDetailsPopupBehaviour>().Display(hero, newItem);
            return;
        }


        // Makes the next equipment page view refill the frames for this hero.
        inventorySeen = false;

		SOLNOZO.Model.WorldStats.GetInstance().CalculateCurrentEndOfSet();
        currentHero = hero;

        heroNameLabel.Text = "{Troop_Name_" + hero.type + "}";
        heroNameLabelEquipment.Text = "{Troop_Name_" + hero.type + "}";
        heroPic.SetFrame(0, (int)hero.GetHeroType());
        heroLevelLabel.Text = "{level} " + hero.GetLevel();
        heroLevelLabelEquipment.Text = "{level} " + hero.GetLevel();

		// At the global maximum level, only the big stats show: the small next-level rows and
		// label are hidden, the congratulations label shows, and the bar is forced full with the
		// max-level text.
		bool isHeroNotMaxLevel = currentHero.GetLevel() < SOLNOZO.Model.HeroStats.MaxHeroLevel;		
        SmallStatHolder.SetActive(isHeroNotMaxLevel);
        nextLevelLabel.gameObject.SetActive(isHeroNotMaxLevel);
        congratulationsLabel.gameObject.SetActive(!isHeroNotMaxLevel);

        if (isHeroNotMaxLevel)
        {
            // Below the global maximum but at the hero's own level cap, the progress bar is hidden
            // and the cap notice and train shine show instead.
            nextLevelHolder.SetActive(currentHero.GetLevel() < currentHero.GetHeroLevelCap());
            maxLevelRachedHolder.SetActive(currentHero.GetLevel() >= currentHero.GetHeroLevelCap());
            trainShine.SetActive(currentHero.GetLevel() >= currentHero.GetHeroLevelCap());
            if (currentHero.GetLevel() < currentHero.GetHeroLevelCap())
            {
                // The float cast keeps the ratio fractional; 150 of 600 exp gives 0.25 and the
                // label "150 / 600".
                nextLevelProgressBar.Value = (float)currentHero.GetExp() / currentHero.GetExpForNextLevel();
                nextLevelProgressLabel.Text = currentHero.GetExp().ToString() + " / " + currentHero.GetExpForNextLevel().ToString();
            }
        }
        else
        {
            nextLevelHolder.SetActive(true);
            nextLevelProgressBar.Value = 1;
            nextLevelProgressLabel.Text = "{hero_max_level_reached}";
            maxLevelRachedHolder.SetActive(false);
            trainShine.SetActive(false);
        }

        // At max level the train button is hidden and the two tabs move to the two-button layout.
        AdaptTopButtons(isHeroNotMaxLevel);

        // onlyBig is true at max level, so the small rows, which compare with level + 1, are not
        // filled.
        UpdateStats(!isHeroNotMaxLevel);

        statsButton.SetValueChangedDelegate(OnTabButton);
        equipmentButton.SetValueChangedDelegate(OnTabButton);

        switchHeroButton.SetValueChangedDelegate(OnSwitchButton);
        trainButton.SetValueChangedDelegate(OnTrainButton);

        // OnTabButton casts this Data back to int for ShowPage.
        statsButton.Data = PAGE_STATS;
        equipmentButton.Data = PAGE_EQUIPMENT;

        craftButton.SetValueChangedDelegate(OnCraftButton);

        // Every Display opens on the stats page, first hiding whichever page the previous Display
        // left open.
        ShowPage(PAGE_STATS);

        // Update keeps the list camera aligned until the panel transition ends; PanelTransitionEnd
        // clears the flag and aligns once more.
        AdaptCameras = true;
        panel.AddTempTransitionDelegate(PanelTransitionEnd); 

        Display();

    }

    /// <summary>
    /// The train button also hides while the hero's throne building is in either hero-training
    /// state. If no throne or building data is found, only the caller's level check applies.
    /// </summary>
    private void AdaptTopButtons(bool showAllButtons)
    {
        BuildingEditBehaviour throne = ImportantGameObjectHolder.editMapManager.FindBuildingById(currentHero.GetThroneId());
        if (throne != null && throne.GetBuildingData() != null)
        {
            showAllButtons &= throne.GetBuildingData().GetState() != SOLNOZO.Model.Building.BuildingState.TrainingHeroBasic && throne.GetBuildingData().GetState() != SOLNOZO.Model.Building.BuildingState.TrainingHeroMaster;
        }

        if (showAllButtons)
        {
            statsButton.transform.localPosition = statsPosition;
            equipmentButton.transform.localPosition = equipmentPosition;

            trainButton.gameObject.SetActive(true);
            trainButton.transform.localPosition = trainPosition;
        }
        else
        {
            statsButton.transform.localPosition = statsPositionOnMaxLevel;
            equipmentButton.transform.localPosition = equipmentPositionOnMaxLevel;

            trainButton.gameObject.SetActive(false);
            
        }
    }

    /// <summary>
    /// True only between Display and the end of the panel's transition.
    /// </summary>
    bool AdaptCameras = false;

    /// <summary>
    /// On each frame of the opening transition, the list camera is re-aligned to the scroll list if
    /// the equipment page is shown; base.Update runs afterwards.
    /// </summary>
    public void Update()
    {
        if(AdaptCameras && page == PAGE_EQUIPMENT)
            Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), selectableList);

        base.Update();
    }

    /// <summary>
    /// Returns a frame to empty: disabled button, hidden frame, null Data, icon visual destroyed
    /// and level text cleared. It expects children named "Item", which the fill methods add, and
    /// "Thumbnail", which must come with itemFramePrefab.
    /// </summary>
    private void ResetFramesAndItemsVisuals(GameObject listItem)
    {
        listItem.GetComponent<UIButton>().controlIsEnabled = false;
        listItem.GetComponent<ItemFrameBehaviour>().HideFrame();
        listItem.GetComponent<UIButton>().Data = null;
        listItem.transform.FindChild("Item").GetComponent<HeroItemIcon>().destroyVisual();
        listItem.transform.FindChild("Thumbnail").GetComponent<SpriteText>().Text = string.Empty;
    }
    /// <summary>
    /// Builds the three equipped frames once, one under each holder, each with a 0.6-scale "Item"
    /// icon child. Their order in equipedItemsList, holder 1 to 3, is the index
    /// FillInventoryWithItems gets from TranslateSlotIdToEquipId.
    /// </summary>
    private void FillEquipList()
    {
        if (equipedItemsList.Count == 0)
        {
            for (int i = 0; i < 3; i++)
            {
                GameObject temp = Instantiate(itemFramePrefab) as GameObject;
                temp.name += i;

                if (i == 0)
                {
                    temp.transform.parent = equipedItemHolder1.transform;
                }
                else if (i == 1)
                {
                    temp.transform.parent = equipedItemHolder2.transform;
                }
                else
                {
                    temp.transform.parent = equipedItemHolder3.transform;
                }

                temp.transform.localPosition = new Vector3(0f, 0f, -0.1f);

                temp.GetComponent<UIButton>().SetValueChangedDelegate(ItemClicked);


                GameObject tempicon = Instantiate(itemIconPrefab) as GameObject;
                tempicon.name = "Item";
                tempicon.transform.parent = temp.transform;
                tempicon.transform.localPosition = new Vector3(0f, 0f, -0.1f);
                tempicon.transform.localScale = new Vector3(0.6f, 0.6f, 1f);

                // All three frames take holder 1's layer, so the holders are expected to share it.
                temp.SetLayerRecursively(equipedItemHolder1.layer);

                equipedItemsList.Add(temp);
            }
        }

        
		// Runs on every call because the slot artwork depends on the current hero type. The hero's
		// used item types must have at least three entries.
		SOLNOZO.Model.HeroStats.ItemType[] usedItemTypes = SOLNOZO.Model.WorldStats.GetInstance().GetHeroStats(currentHero.GetHeroType()).GetUsedItemTypes();
        equipedItemHolder1.GetComponent<PackedSprite>().SetFrame(0, (int)usedItemTypes[0]);
        equipedItemHolder2.GetComponent<PackedSprite>().SetFrame(0, (int)usedItemTypes[1]);
        equipedItemHolder3.GetComponent<PackedSprite>().SetFrame(0, (int)usedItemTypes[2]);

        

        
    }

    /// <summary>
    /// Frames are built for the current hero's maxInventorySize; later heroes with no more slots
    /// reuse them, and a hero with more slots rebuilds them. Frames go three per
    /// UIListItemContainer at y 100, 0 and -100. Each full container is
    /// added to the scroll list, and a partial last one is added after the loop. Seven slots give
    /// containers of 3, 3 and 1. Six give exactly two. Zero still adds one empty container.
    /// </summary>
    private void FillInventoryList()
    {
        if (inventoryItemsList.Count != 0 && inventoryItemsList.Count < currentHero.maxInventorySize)
        {
            this.selectableList.ClearList(true);
            inventoryItemsList.Clear();
        }

        if (inventoryItemsList.Count == 0)
        {
            GameObject itemContainer = new GameObject("ItemContainer");
            itemContainer.AddComponent("UIListItemContainer");
            // Reset for each new container so its three frames again sit at 100, 0 and -100.
            float pos = 100f;

            bool addedList = false;
            for (int i = 0; i < currentHero.maxInventorySize; i++)
            {
                if (addedList == true)
                {
                    addedList = false;
                    itemContainer = new GameObject("ItemContainer");
                    itemContainer.AddComponent("UIListItemContainer");
                    pos = 100f;


                }

                GameObject temp = Instantiate(itemFramePrefab) as GameObject;
                temp.name += i;
                temp.transform.parent = itemContainer.transform;
                temp.transform.localPosition = new Vector3(0f, pos, -0.1f);


                temp.GetComponent<UIButton>().SetValueChangedDelegate(ItemClicked);


                GameObject tempicon = Instantiate(itemIconPrefab) as GameObject;
                tempicon.name = "Item";
                tempicon.transform.parent = temp.transform;
                tempicon.transform.localPosition = new Vector3(0f, 0f, -0.1f);
                tempicon.transform.localScale = new Vector3(0.6f, 0.6f, 0.1f);

                inventoryItemsList.Add(temp);

                pos -= 100f;

                temp.SetLayerRecursively(this.selectableList.gameObject.layer);


                if ((i + 1) % 3 == 0)
                {
                    this.selectableList.AddItem(itemContainer);
                    addedList = true;
                }

            }

            if (addedList == false)
            {
                this.selectableList.AddItem(itemContainer);
            }
            

            // New frames start empty and disabled. Equipped frames are reset here too, since
            // FillEquipList may have just built them.
            for (int i = 0; i < inventoryItemsList.Count; i++)
            {
                ResetFramesAndItemsVisuals(inventoryItemsList[i]);
            }

            for (int i = 0; i < equipedItemsList.Count; i++)
            {
                ResetFramesAndItemsVisuals(equipedItemsList[i]);
            }

            
        }
        
    }

    /// <summary>
    /// Cleared by Display and set by the first fill, so each Display fills the frames at most once.
    /// </summary>
    bool inventorySeen = false;

    /// <summary>
    /// Walks slot indices up to GetInventorySize; an index past the inventory list is an empty
    /// slot. An equipped item goes into the equipped frame that TranslateSlotIdToEquipId picks from
    /// its type and how many of that type were already placed. Any other item, or an empty slot,
    /// takes the next inventory frame. The camera alignment runs on every call, even when no
    /// filling is needed.
    /// </summary>
    public IEnumerator FillInventoryWithItems()
    {
		SOLNOZO.Model.HeroStats currentHeroStats = SOLNOZO.Model.WorldStats.GetInstance().GetHeroStats(currentHero.GetHeroType());
		SOLNOZO.Model.HeroStats.ItemType[] currentHeroItemTypes = currentHeroStats.GetUsedItemTypes();
		// Per-ItemType count of equipped items placed so far, indexed by the enum's integer value.
		int[] equippedItemTypesCount = new int[SOLNOZO.Model.EnumHelper<SOLNOZO.Model.HeroStats.ItemType>.ValuesCount];

		//adjust to start
		Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), selectableList);
        if (!inventorySeen)
        {
            inventorySeen = true;


            FillEquipList();
            FillInventoryList();
		
            int inventoryPlaceIndex = 0;
            List<SOLNOZO.Model.Item> inventory = currentHero.GetInventory();
			SOLNOZO.Model.Item currentItem = null;
			for (int i = 0; i < currentHero.GetInventorySize(); i++)
            {
                currentItem = null;

				if (i < inventory.Count)
					currentItem = inventory[i];

				// An empty slot gets 0 here, so the negative-index check below never dereferences
				// a null item.
				int indexOfWeapon = currentItem == null ? 0 : currentHero.TranslateSlotIdToEquipId(currentItem.Type, equippedItemTypesCount[(int)currentItem.Type]);
				
				// account for bug where the item moved from equip to inventory is lost
				if(indexOfWeapon < 0 && equippedItemTypesCount[(int)currentItem.Type] == 0)
				{
					continue;
				}
				
                // inventoryPlaceIndex must stay below inventoryItemsList.Count, the slot count the
                // frames were built for.
                GameObject listItem = currentItem != null && currentHero.IsItemEquiped(currentItem) ? equipedItemsList[indexOfWeapon] : inventoryItemsList[inventoryPlaceIndex];

				if(currentItem != null)
				{
					listItem.GetComponent<UIButton>().controlIsEnabled = true;
					listItem.GetComponent<UIButton>().Data = currentItem;
					listItem.GetComponent<ItemFrameBehaviour>().ShowFrame();
					listItem.GetComponent<ItemFrameBehaviour>().setFrameType(currentItem.ItemRarity);

                    // Legendary items get no level text, so their Thumbnail keeps the empty text
                    // from the last reset.
                    if (currentItem.ItemRarity != SOLNOZO.Model.Item.Rarity.Legendary)
                    {
                        listItem.transform.FindChild("Thumbnail").GetComponent<SpriteText>().Text = "{level} " + currentItem.Level;
                        // The label colour comes from TEXT_COLOR indexed by the rarity's integer
                        // value.
                        listItem.transform.FindChild("Thumbnail").GetComponent<SpriteText>().Color = SOLNOZO.Model.Item.TEXT_COLOR[(int)currentItem.ItemRarity];
                    }

                    listItem.transform.FindChild("Item").GetComponent<HeroItemIcon>().showItem(currentItem);
                    // Only unequipped items consume an inventory frame; equipped ones advance
                    // their type's counter so the next item of that type maps to the next equip
                    // slot.
                    if (currentHero.IsItemEquiped(currentItem) == false)
                    {
                        inventoryPlaceIndex++;
                    }
                    else
                    {
                        equippedItemTypesCount[(int)currentItem.Type]++;
                    }
				}
				else
				{
					inventoryPlaceIndex++;
				}

                // Each pass while twelve inventory frames are used waits 0.1 s; once the index
                // moves past 12, the rest of the slots are processed without waiting.
                if (inventoryPlaceIndex == 12)
                {
                    yield return new WaitForSeconds(0.1f);
                }
            }
        }
	}

    /// <summary>
    /// The layer is applied recursively so the item and its children match the slot.
    /// </summary>
    public void AddItemToEquipedSlots(GameObject item, GameObject slot)
    {
        item.transform.parent = slot.transform;
        item.SetLayerRecursively(slot.layer);
    }

    /// <summary>
    /// Unity's Destroy takes effect at the end of the frame. childCount does not shrink during the
    /// loop, so every child is visited, and the children remain present until then.
    /// </summary>
    public void RemoveChildren(GameObject holder)
    {
        if (holder.transform.childCount != 0)
        {
            for (int i = 0; i < holder.transform.childCount; i++)
            {
                Destroy(holder.transform.GetChild(i).gameObject);
            }
            
        }
    }

    /// <summary>
    /// Registered as a temporary transition delegate by Display; it stops the per-frame alignment
    /// in Update and aligns once at the end.
    /// </summary>
    public void PanelTransitionEnd(UIPanelBase panel, EZTransition transition)
    {
        AdaptCameras = false;
        if (page == PAGE_EQUIPMENT)
            Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), selectableList);
    }
	
	#region Stat update methods
	
	/// <summary>
	/// For the first five influenced stats, each big row shows the base value for the current level
	/// in sand, followed by the orange item bonus in brackets. Each small row shows the gain from
	/// level to level + 1 in green; a gain of zero or less hides the label and dims the thumb with
	/// the black tint. GetInfluencedStats must return at least five entries.
	/// </summary>
	public void UpdateStats(bool onlyBig)
    {
        int level = currentHero.GetLevel();

		SOLNOZO.Model.HeroStats currentHeroStats = SOLNOZO.Model.WorldStats.GetInstance().GetHeroStats(currentHero.GetHeroType());

        for (int i = 0; i < 5; i++)
        {
			SOLNOZO.Model.HeroStats.BonusType thisType = currentHero.GetInfluencedStats()[i];
            bigStatsList[i].transform.FindChild("Thumb").GetComponent<PackedSprite>().SetFrame(0, (int)thisType);
            bigStatsList[i].transform.FindChild("Title Label").GetComponent<SpriteText>().Text = SOLNOZO.Model.HeroStats.GetStatNameTag(thisType);
            
            // A base "120" with bonus "+ 35" gives "[#ffffc8]120 [#ffdd08]([#ffdd08]+ 35)", since
            // the bonus string carries its own orange prefix.
            bigStatsList[i].transform.FindChild("Value Label").GetComponent<SpriteText>().Text = sandColor + currentHeroStats.GetStatForLevelString(thisType, level) + " " + orangeColor + "(" + GetStatItemBonusValueString(thisType) + ")";

        }

        if (!onlyBig)
        {
            for (int i = 0; i < 5; i++)
            {
				SOLNOZO.Model.HeroStats.BonusType thisType = currentHero.GetInfluencedStats()[i];
                smallStatsList[i].transform.FindChild("Thumb").GetComponent<PackedSprite>().SetFrame(0, (int)thisType);
                smallStatsList[i].transform.FindChild("Title Label").GetComponent<SpriteText>().Text = SOLNOZO.Model.HeroStats.GetStatNameTag(thisType) + greenColor + currentHeroStats.GetStatDiffBetweenLevelsString(thisType, level, level + 1);

                smallStatsList[i].transform.FindChild("Title Label").GetComponent<SpriteText>().Hide(currentHeroStats.GetStatDiffBetweenLevels(thisType, level, level + 1) <= 0);

                smallStatsList[i].transform.FindChild("Thumb").GetComponent<PackedSprite>().Color = currentHeroStats.GetStatDiffBetweenLevels(thisType, level, level + 1) <= 0 ? black : Color.white;

            }
        }
    }

    /// <summary>
    /// specialAttackId picks both the icon frame and the stats record. The label wraps the attack's
    /// name plus "_nl" in braces like the other text keys, after the attack's colour. The tint
    /// sprite takes the icon colour.
    /// </summary>
    public void UpdateSpecialAttack(int specialAttackId)
    {
        SOLNOZO.Model.SpecialAttackStats specialAttack = SOLNOZO.Model.WorldStats.GetInstance().GetSpecialAttackStats(specialAttackId);

        Color mainColor = specialAttack.GetSpecialAttackColor();
        specialAttackIcon.SetFrame(0, specialAttackId);
        specialAttackLabel.Text = mainColor + "{" + specialAttack.GetName() + "_nl}";

        Color iconColor = specialAttack.GetIconColor();
        specialAttackTint.SetColor(iconColor);
        

    }

    /// <summary>
    /// The change-attack button shows only when an item skill is available. The switch button shows
    /// only when the hero has a throne (id not -1), the player has an Asgard Gate and at least one
    /// hero lacks a throne. The panel hides when neither shows. Change-attack sits at x -25 beside
    /// the switch button, or at 60 alone, keeping its y and z.
    /// </summary>
    public void UpdateButtonsPanel()
    {
        changeSpecialAttackButton.gameObject.SetActive(currentHero.HasItemSkillAvailable());

        switchHeroButton.gameObject.SetActive(currentHero.GetThroneId() != -1 && GameManager.GetPlayerData().asgardGate != null && GameManager.GetPlayerData().GetHeroesCountWithoutThrone() > 0);
        buttonPanel.SetActive(switchHeroButton.gameObject.activeSelf || changeSpecialAttackButton.gameObject.activeSelf);

        if (buttonPanel.activeSelf)
        {
            float switchHeroDefaultPositionX = 60;
            if (switchHeroButton.gameObject.activeSelf)
                switchHeroDefaultPositionX = -25;

            if (changeSpecialAttackButton.gameObject.activeSelf)
                changeSpecialAttackButton.transform.localPosition = new Vector3(switchHeroDefaultPositionX, changeSpecialAttackButton.transform.localPosition.y, changeSpecialAttackButton.transform.localPosition.z);
        }
    }

    /// <summary>
    /// Formats the equipment bonus by stat type, all after "+ ". AttackSpeed -0.15 becomes 0.3,
    /// doubled with its sign flipped. Health or Damage 35.8 becomes 35, truncated by the int cast.
    /// Roar 1.234 becomes 1.23. Any other 0.125 becomes 12.5%.
    /// </summary>
    public string GetStatItemBonusValueString(SOLNOZO.Model.HeroStats.BonusType StatType)
    {
        string returnValue = orangeColor + "+ ";

        if (StatType == SOLNOZO.Model.HeroStats.BonusType.AttackSpeed)
        { returnValue += System.Math.Round(currentHero.GetEquipmentBonus(StatType) * -2, 2); }
        else if (StatType == SOLNOZO.Model.HeroStats.BonusType.Health || StatType == SOLNOZO.Model.HeroStats.BonusType.Damage)
        { returnValue += ((int)currentHero.GetEquipmentBonus(StatType)).ToString(); }
        else if (StatType == SOLNOZO.Model.HeroStats.BonusType.Roar)
        { returnValue += System.Math.Round(currentHero.GetEquipmentBonus(StatType), 2); }
        else 
        { returnValue += (System.Math.Round(currentHero.GetEquipmentBonus(StatType) * 100, 1)) + "%"; }

        return returnValue;
    }

    #endregion


    #region EZ buttons callbacks

    /// <summary>
    /// Data holds the page id set in Display.
    /// </summary>
    public void OnTabButton(IUIObject obj)
    {
        ShowPage((int)obj.gameObject.GetComponent<UIButton>().Data);
    }

    #region Switch Hero Methods
    /// <summary>
    /// Closes without fade, then goes straight to the summon panel unless the hero's throne is
    /// training. In that case a confirmation asks first: Yes opens the summon panel, and No
    /// re-shows this popup with the data already filled.
    /// </summary>
    public void OnSwitchButton(IUIObject obj)
    {
        CloseWithoutFading();

        if (!GameManager.GetPlayerData().isThroneTrainingHero(currentHero.GetThroneId()))
        {
            OnConfirmSwitch(null);
        }
        else
        {

            ConfirmationPopupBehaviour.DisplayWindow(
            "{hero_switch_training_title}",
            "[#fcffe4]{hero_switch_training_text}",
            "{Yes}",
            "{No}",
            OnConfirmSwitch,
            OnCancelSwitch,
            null,
            null);
        }
    }

    /// <summary>
    /// Passes the hero, its throne id and this popup to the summon panel.
    /// </summary>
    public void OnConfirmSwitch(IUIObject obj)
    {
        GenericPopupBehaviour.GetPopup("Summon Hero Panel").GetComponent<SummonHeroPopupBehaviour>().Display(
        currentHero,
        currentHero.GetThroneId(),
        this);
        
    }

    /// <summary>
    /// Calls the base Display(), which shows the popup again without refilling any fields.
    /// </summary>
    public void OnCancelSwitch(IUIObject obj)
    {
        inventorySeen = false;
        Display();
    }
    #endregion

    /// <summary>
    /// Finds the throne building through player data. Only when both the building and the train
    /// popup exist does it close this popup, activate the train popup and display it with the
    /// hero's level-cap index.
    /// </summary>
    public void OnTrainButton(IUIObject obj)
    {
        BuildingEditBehaviour throne = ImportantGameObjectHolder.editMapManager.FindBuilding(GameManager.GetPlayerData().GetHeroThroneById(currentHero.GetThroneId()));
        HeroTrainPopupBehaviour trainPopup = GenericPopupBehaviour.GetPopupWithoutActivation("Hero Train Panel").GetComponent<HeroTrainPopupBehaviour>();
        if (throne != null && trainPopup != null)
        {
            CloseWithoutFading();

            trainPopup.gameObject.SetActive(true);
            trainPopup.Display(currentHero.GetHeroLevelCapIndex(),throne);
        }
    }

    public void ShowHeroStatsDetails()
    {
        DetailsPopupBehaviour.DisplayDetails("{HERO_STATS_DETAILS}", false);
    }


    /// <summary>
    /// The details key is built from the current special attack's name.
    /// </summary>
    public void ShowHeroSpecialAttackDetails()
    {
        DetailsPopupBehaviour.DisplayDetails("{HERO_SPECIAL_ATTACK_DETAILS-" + SOLNOZO.Model.WorldStats.GetInstance().GetSpecialAttackStats(currentHero.GetSpecialAttackId()).GetName() + "}", false);
    }

    /// <summary>
    /// Data is the Item placed by FillInventoryWithItems; frames without an item are disabled and
    /// carry null Data.
    /// </summary>
    public void ItemClicked(IUIObject obj)
    {
        CloseWithoutFading();
        GenericPopupBehaviour.GetPopup("Item Details Panel").GetComponent<ItemDetailsPopupBehaviour>().Display(currentHero, ((SOLNOZO.Model.Item)obj.gameObject.GetComponent<UIButton>().Data));
    }

    /// <summary>
    /// Closes without fade and opens the craft menu for this hero, marked as coming from the
    /// inventory.
    /// </summary>
    public void OnCraftButton(IUIObject obj)
    {
        CloseWithoutFading();
        GenericPopupBehaviour.GetPopup("Item Craft Menu Panel").GetComponent<ItemCraftMenuPopupBehaviour>().Display(
            currentHero,
            ItemCraftMenuPopupBehaviour.From.Inventory);
    }

    /// <summary>
    /// Flips whether the hero's special attack is replaced, then redraws the icon and label from
    /// the id the hero now returns.
    /// </summary>
    public void OnActivateItemSkillButton(IUIObject obj)
    {
        currentHero.ReplaceSpecialAttack = !currentHero.ReplaceSpecialAttack;
        UpdateSpecialAttack(currentHero.GetSpecialAttackId());
    }

    #endregion
    #region  Sets and Skills
    /// <summary>
    /// Scroll list holding the inventory containers. Inventory frames take its layer, and the list
    /// camera is aligned to it.
    /// </summary>
    public UIScrollList selectableList;

    public GameObject itemFramePrefab;

    public GameObject itemIconPrefab;


    public PackedSprite specialAttackIcon;
    public PackedSprite specialAttackTint;
    public PackedSprite setBanner;

    public SpriteText specialAttackLabel;

    public Transform specialAttackActivationBox;
    public Transform specialAttackUnlockBox;

    /// <summary>
    /// With an item skill available the toggle box shows; otherwise the box showing progress toward
    /// a skill set does.
    /// </summary>
    private void UpdateSpecialAttackBoxes()
    {
        List<SOLNOZO.Model.Item> equippedItems = currentHero.GetEquippedItems();
        SOLNOZO.Model.WorldStats worldStats = SOLNOZO.Model.WorldStats.GetInstance();

        if (currentHero.HasItemSkillAvailable())
        {
            UpdateSpecialAttackActivationBox(worldStats, equippedItems);
        }
        else
        {
            UpdateSpecialAttackUnlockBox(worldStats, equippedItems);           
        }
    }

    public UIButton specialAttackToggleButton;
    public GameObject specialAttackToggleTick;

    /// <summary>
    /// Reads the skill set from the first equipped item, so equippedItems must be non-empty and its
    /// first item must belong to the set granting the skill. The tick mirrors ReplaceSpecialAttack.
    /// </summary>
    private void UpdateSpecialAttackActivationBox(SOLNOZO.Model.WorldStats worldStats, List<SOLNOZO.Model.Item> equippedItems)
    {
        specialAttackActivationBox.gameObject.SetActive(true);
        specialAttackUnlockBox.gameObject.SetActive(false);

        SOLNOZO.Model.ItemSetStats setWithSkill = worldStats.GetItemSetStats(equippedItems[0].SpecialSetID);
        SOLNOZO.Model.SpecialAttackStats skillUnlocked = worldStats.GetSpecialAttackStats(setWithSkill.GetSpecialAttackID());
        specialAttackActivationBox.FindChild("SpecialAttackLabel").GetComponent<SpriteText>().Text = "{" + skillUnlocked.GetName() + "}";
        specialAttackToggleTick.SetActive(currentHero.ReplaceSpecialAttack);
    }	
	
    /// <summary>
    /// Toggles through the same path as the change-attack button and then syncs the tick.
    /// </summary>
    public void OnToggleItemSkillButton(IUIObject obj)
    {
        OnActivateItemSkillButton(obj);
        specialAttackToggleTick.SetActive(currentHero.ReplaceSpecialAttack);
    }

    /// <summary>
    /// Both boxes start hidden. Equipped items are counted per set id, skipping -1, and sorted by
    /// count, highest first. Progress is shown for the most complete Skill-type set as "name:
    /// count/3". Sets 4, 4 and 7 give counts 2 and 1; if set 4 is a Skill set, the label ends
    /// "2/3". With no Skill set equipped, the unlock box stays hidden.
    /// </summary>
    private void UpdateSpecialAttackUnlockBox(SOLNOZO.Model.WorldStats worldStats, List<SOLNOZO.Model.Item> equippedItems)
    {
        specialAttackActivationBox.gameObject.SetActive(false);
        specialAttackUnlockBox.gameObject.SetActive(false);

        // First count sets
        Dictionary<int, int> equippedSets = new Dictionary<int, int>();
        foreach (SOLNOZO.Model.Item item in equippedItems)
        {
            int setID = item.SpecialSetID;
            if (setID > -1)
            {
                if (equippedSets.ContainsKey(setID))
                    equippedSets[setID]++;
                else
                    equippedSets[setID] = 1;
            }
        }

        // Then sort from biggest to lowest
        List<KeyValuePair<int, int>> sortedSets = new List<KeyValuePair<int, int>>();
        foreach (KeyValuePair<int, int> pair in equippedSets)
        {
            sortedSets.Add(pair);
        }
        // Multiplying CompareTo by -1 sorts descending. List.Sort is not stable, so the order of
        // two sets with equal counts is not fixed.
        sortedSets.Sort((s1, s2) => { return s1.Value.CompareTo(s2.Value) * -1; });

        // Then create the progress text of the biggest skill set
        foreach (KeyValuePair<int, int> pair in sortedSets)
        {
            // Non-Skill sets are passed over, so a larger non-Skill set never hides a smaller
            // Skill set.
            SOLNOZO.Model.ItemSetStats set = worldStats.GetItemSetStats(pair.Key);
            if (set.GetSetType() == SOLNOZO.Model.ItemSetStats.SetType.Skill)
            {
                specialAttackUnlockBox.gameObject.SetActive(true);
                SpriteText progressLabel = specialAttackUnlockBox.FindChild("ProgressLabel").GetComponent<SpriteText>();
                progressLabel.Text = setLabelColor + set.GetNameTag() + ": " + Color.white + pair.Value + "/3";

                break;
            }

        }
    }
    #endregion

}
