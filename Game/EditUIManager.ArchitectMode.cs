/*
 * Runs the edit screen's HUD and its architect (organize) mode. Entering architect mode snapshots
 * the player's map with MakeMapCopy. Buildings taken off the map go into buildingStash, keyed by
 * type and level, and appear as counted items in OrganizeModeBuildingList. Tapping an item brings
 * the last stashed building of that key back in move mode. Leaving the mode either keeps the edits
 * (SaveMap, then ClearMapCopy) or restores the snapshot through ReinitOldMap. The same partial
 * class also refreshes the resource and guild-war labels, runs buy mode and the count of buildings
 * still available to buy, and keeps the list camera fitted to the organize list through Device.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class EditUIManager : MonoBehaviour
{
    /// <summary>
    /// Fills the acceleration button's price for the selected building's remaining action time,
    /// where a price of 0 shows as the "{free}" key.
    /// </summary>
    void UpdateAccelerateButtonPriceLabel()
    {
        if (currentBuilding == null || accelerateButtonPriceLabel == null)
            return;

        SOLNOZO.Model.Building buildingData = currentBuilding.GetBuildingData();

        if (buildingData == null) return;

        EventData discountEventData = GameManager.Instance.CachedDiscountEventData;

        // This price is the one charged now. Under an acceleration discount, the old price shown
        // beside it is the same call with the extra (null, true) arguments.
        int price = SOLNOZO.Model.WorldStats.GetPriceForAccelerationInSeconds(buildingData, buildingData.GetCurrentActionTimeLeftInSeconds());

        // The discount labels are only switched on here, and only for an acceleration discount
        // event. The old price is shown only when something is still charged.
        if (
            (discountEventData != null) &&
            (discountEventData.type == EventData.Type.Discount_Acceleration)
            )
        {
            accelerateButtonDiscountLabel.SetActive(true);
            accelerateButtonDiscountLabel.GetComponent<SpriteText>().Text = discountEventData.GetDiscountProcent();

            if (price > 0)
            {
                accelerateButtonOldPriceLabel.SetActive(true);
                accelerateButtonOldPriceLabel.GetComponent<SpriteText>().Text = SOLNOZO.Model.WorldStats.GetPriceForAccelerationInSeconds(buildingData, buildingData.GetCurrentActionTimeLeftInSeconds(), null, true) + " $ge";
            }
        }

        if (price == 0) accelerateButtonPriceLabel.Text = "{free}";
        else accelerateButtonPriceLabel.Text = price.ToString();

    }

    //reinit everything on EditMenu when player properties are changed
    public void UpdatePlayerData()
    {
        // Rebuilds every HUD value from the current player data and returns early when there is no
        // player yet.
        SOLNOZO.Model.Player player = GameManager.GetPlayerData();

        if (player == null)
            return;

        //resources
        BeerProgressBar.Value = player.GetBeer() / (float)player.GetBeerCapacity();
        BeerProgressBar.Text = SOLNOZO.Model.WorldStats.AddSpacesForBigNumbers(player.GetBeer().ToString());
        BeerProgressBarMax.Text = "{max} " + SOLNOZO.Model.WorldStats.AddSpacesForBigNumbers(player.GetBeerCapacity().ToString());

        // Only the nectar bar guards against a zero capacity, which would otherwise divide by
        // zero. A zero nectar capacity gives an empty bar.
        NectarProgressBar.Value = (player.GetNectarCapacity() == 0) ? 0.0f : player.GetNectar() / (float)player.GetNectarCapacity();
        NectarProgressBar.Text = SOLNOZO.Model.WorldStats.AddSpacesForBigNumbers(player.GetNectar().ToString());
        NectarProgressBarMax.Text = "{max} " + SOLNOZO.Model.WorldStats.AddSpacesForBigNumbers(player.GetNectarCapacity().ToString());

        GoldProgressBar.Value = player.GetGold() / (float)player.GetGoldCapacity();
        GoldProgressBar.Text = SOLNOZO.Model.WorldStats.AddSpacesForBigNumbers(player.GetGold().ToString());
        GoldProgressBarMax.Text = "{max} " + SOLNOZO.Model.WorldStats.AddSpacesForBigNumbers(player.GetGoldCapacity().ToString());

        //workers
        WorkersLabel.Text = player.GetBuildersAvailable().ToString() + "/" + player.GetBuildersMaxCount().ToString();

        // The gem bar is always shown full and carries only the count as text.
        RubyProgressBar.Value = 1.0f;

        //number of gems
        int rubyCount = (GameManager.GetPlayerData().gemsToAnimateOnStart <= 0) ? (player.GetHardCurrency()) : (player.gemsTotalWithEventGift - player.gemsToAnimateOnStart);
        
        // The shown gem count leaves out gems still waiting to be animated in and gems not yet
        // collected. For example, a total of 500 with 50 to animate and 20 uncollected shows 430.
        // With nothing to animate, the count starts from the hard currency instead.
        rubyCount -= GameManager.GetPlayerData().GetUncollectedGems();
        RubyProgressBar.Text = SOLNOZO.Model.WorldStats.AddSpacesForBigNumbers(rubyCount.ToString());

        // The protection time left is in milliseconds and is turned into whole seconds for the
        // short string. A value of zero or below means no protection.
        long protectionExpiration = (player.GetProtectionExpirationInMilliseconds() - GameManager.GetTimeNowInMiliseconds());
        ProtectionLabel.Text = (protectionExpiration <= 0) ? "{none}" : (SOLNOZO.Model.WorldStats.ConvertSecondsToShortString((int)(protectionExpiration / 1000)));

        Level.Text = player.GetLevel().ToString();

        PlayerLabel.Text = player.pseudo;
        CrownsLabel.Text = SOLNOZO.Model.WorldStats.AddSpacesForBigNumbers(player.GetCrowns().ToString());

        //if need show war
        if (GameManager.GetPlayerData().IsAtWar(GameManager.GetTimeNowInMiliseconds()))
        {
            // The guild war data is requested only when the war background turns on, not on every
            // refresh. nextUIUpdateTimestamp is then pushed one minute (60000 ms) ahead.
            if (!AtWarBackground.activeSelf)
            {
                AtWarBackground.SetActive(true);
                //request guild data
                GameManager.Instance.GetNetworkManager().GetGuildWarData(GameManager.GetPlayerData().wid, GameManager.GetPlayerData().gid, OnGuildWarDataRequestCompleteHandler);
                nextUIUpdateTimestamp = GameManager.GetTimeNowInMiliseconds() + 60000;
                UpdatePlayerGuildEmlbem();
                
            }


            
        }
        else { AtWarBackground.SetActive(false); }
        
        

        //update achievements
        GameManager.Instance.UpdatePlayerDataAchievements();
    }

    /// <summary>
    /// Stores the emblem frame to show and refreshes the emblem at once.
    /// </summary>
    public void SetPlayerGuildEmlbemId(int guildEmblemId)
    {
        this.guildEmblemId = guildEmblemId;

        UpdatePlayerGuildEmlbem();
    }

    /// <summary>
    /// Does nothing while the player's wid is 0 or below, or while no emblem id is set (negative).
    /// </summary>
    public void UpdatePlayerGuildEmlbem()
    {
         if (GameManager.GetPlayerData().wid <= 0 || guildEmblemId < 0)
            return;


        // Until the emblem object has been replaced by a downloaded holder named "IconHolder", it
        // is a placeholder. The resource manager is asked to swap it through OnIconDownloaded.
        // After the swap, only the frame of the "Icon" child changes.
        if (AtWarGuildEmblem.name != "IconHolder")
            GameManager.Instance.resourceManager.RegisterSpriteToUpdate(AtWarGuildEmblem.gameObject, "IconHolder", OnIconDownloaded);
        else
            AtWarGuildEmblem.transform.FindChild("Icon").GetComponent<PackedSprite>().SetFrame(guildEmblemId, (int)IconIndex.GUILDEMBLEM);
                
    }

     /// <summary>
     /// Replaces the placeholder with a copy of the downloaded holder at the same parent, local
     /// position and layer. Naming the copy "IconHolder" sends later calls of
     /// UpdatePlayerGuildEmlbem to the direct frame path. A negative emblem id falls back to frame
     /// 0.
     /// </summary>
     public void OnIconDownloaded(GameObject placeholder, GameObject iconHolder)
    {
        GameObject newHolder = Instantiate(iconHolder) as GameObject;
        newHolder.transform.parent = placeholder.transform.parent;
        newHolder.transform.localPosition = placeholder.transform.localPosition;
        newHolder.transform.FindChild("Icon").GetComponent<PackedSprite>().SetFrame((guildEmblemId < 0) ? 0 : guildEmblemId, (int)IconIndex.GUILDEMBLEM);
        newHolder.layer = placeholder.layer;
        newHolder.transform.FindChild("Icon").gameObject.layer = placeholder.layer;
        newHolder.transform.localScale = new Vector3(0.4f, 0.4f, 1.0f);
        newHolder.name = "IconHolder";
        // The placeholder is detached before Destroy, which only takes effect at the end of the
        // frame, so it leaves its parent's hierarchy at once.
        placeholder.transform.parent = null;
        Destroy(placeholder);
        AtWarGuildEmblem = newHolder.GetComponent<PackedSprite>();

    }

    /// <summary>
    /// Leaves architect mode keeping the edits. This is refused while buildings are still in the
    /// stash, while any building is off the map, or while one is being placed.
    /// </summary>
    public void SaveMap()
    {
        if (OrganizeModeBuildingList.Count > 0 || !ImportantGameObjectHolder.editMapManager.AreAllBuildingOnMap())
        {
            ImportantGameObjectHolder.notificationPanel.AddText("{notification_placebuildings}");
            return;
        }

        if (IsMoveMode())
        {
            ImportantGameObjectHolder.notificationPanel.AddText("{notification_cantsavewhileput}");
            return;
        }

        saveMap = true;
        ToggleArchitectMode();
    }

    /// <summary>
    /// Leaves architect mode throwing the edits away. When the map was modified outside the
    /// "Editor" scene, the player must confirm first, and the popup's Yes calls OnExitConfirm.
    /// </summary>
    public void RestoreOriginalMap()
    {
        if (IsMoveMode())
        {
            ImportantGameObjectHolder.notificationPanel.AddText("{notification_cantsavewhileput}");
            return;
        }

        if (mapModified && Application.loadedLevelName!="Editor")
        {
            ConfirmationPopupBehaviour.DisplayWindow("{organize_exit_title}", "{organize_exit_text}", "{Yes}", "{No}", OnExitConfirm, null, null, null);

            return;
        }

        OnExitConfirm(null);
    }

    /// <summary>
    /// True only when a multiselection exists and all its buildings are walls. An empty list also
    /// gives true, and no multiselection gives false.
    /// </summary>
    public bool OnlyWallSelected()
    {
        if (currentMultiselection != null)
        {
            BuildingEditBehaviour[] buildings = currentMultiselection.ToArray();
            foreach (BuildingEditBehaviour building in buildings)
            {
                if (!building.GetBuildingData().IsWall())
                    return false;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Move mode is checked again here because the player can start placing a building while the
    /// confirmation popup is open.
    /// </summary>
    public void OnExitConfirm(IUIObject obj)
    {
        if (IsMoveMode())
            return;

        saveMap = false;
        ToggleArchitectMode();
    }

    /// <summary>
    /// Flips architect mode on or off. saveMap must be set before the call, because leaving the
    /// mode reads it to choose between keeping the map and restoring the snapshot.
    /// </summary>
    public void ToggleArchitectMode()
    {
        architectMode = !architectMode;

        if (Application.loadedLevelName != "Editor")
        {
            ChatPanel chatPanel = ChatPanel.FindChatPanel();
            chatPanel.AdjustToArchitectMode(architectMode);
        }

        SOLNOZO.Model.Player player = GameManager.GetPlayerData();
        EditMapManager editMapManager = ImportantGameObjectHolder.editMapManager;

        if (architectMode)
        {
            

            mapModified = false;

            ArchitectUIPanel.transform.FindChild("BuildingNameLabel").GetComponent<SpriteText>().SetText("{architect_tap_and_hold}");

            HideHUD(false);
            SetArchitectModeButtons(1);
            ArchitectUIPanel.GetComponent<UIPanel>().BringIn();
            // The list camera is fitted again when the panel's transition ends, because the list
            // only reaches its final place then.
            ArchitectUIPanel.GetComponent<UIPanel>().AddTempTransitionDelegate(PanelTransitionEnd);

            editMapManager.GenerateGrid(currentBuilding);            //showhide grid

            editMapManager.CleanAttackZone();
            editMapManager.HideObjectsForArchitectMode(true);
            editMapManager.PrepareBuildingListForArchitectMode();  //hides the buildings on map

            if (isRemoveMode)
                ToggleRemoveMode();

            RefreshRemoveAllButton();

            // The snapshot taken here is what ReinitOldMap restores when the player leaves without
            // saving.
            player.MakeMapCopy();
            Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), OrganizeModeBuildingList);

            RefreshSaveButton();
            currentBuilding = null;
        }
        else
        {
            //restore original buildings' parent
            if (saveMap)
            {
                // Saving resets movedFromStash to a single (-1, -1) entry and drops the snapshot,
                // so the edited map stays as it is.
                player.movedFromStash = new SOLNOZO.Utils.PoolableArray<SOLNOZO.Utils.Tuple<int, int>>(new SOLNOZO.Utils.Tuple<int, int>(-1, -1));

                player.ClearMapCopy();
            }
            else
                this.StartSecureCoroutine(ReinitOldMap()); 

           
            // The stash list items are hidden and their counters zeroed, but they stay in
            // buildingStashKeyToListItem. AddBuildingToStash reuses them the next time the mode is
            // entered.
            buildingStash.Clear();
            OrganizeModeBuildingList.ClearList(false);

            foreach (KeyValuePair<string,BuildingStashItemBehaviour> kvp in buildingStashKeyToListItem)
            {
                kvp.Value.ZeroCounter();
                kvp.Value.gameObject.SetActive(false);
            }

            //restore HUD buttons
            DisplayHUD(false);

            ArchitectUIPanel.GetComponent<UIPanel>().Dismiss();

            //turn off grid
            editMapManager.HideGrid(true);
            editMapManager.GenerateAttackZone(player.GetAttackZoneMap());
            editMapManager.HideObjectsForArchitectMode(false);
            player.ClearGridCache();
        }

        // These steps run on both entry and exit, so no selection, grabbed building or building
        // button carries over between modes.
        DestroyDisplayedBuildingButtons();
        ClearMultiselection();
        editMapManager.ReleaseBuilding();

        OrganizeButton.transform.Find("ShowMeArrow").GetComponent<PackedSprite>().Hide(true);
    }

    /// <summary>
    /// Makes the snapshot the player's map, then rebuilds the scene from it behind a black fade.
    /// The 0.1 s wait lets the fade and its message appear before the rebuild starts.
    /// </summary>
    IEnumerator ReinitOldMap()
    {
        GameManager.GetPlayerData().SetMapCopyAsDefault();

        MapManager.FadeBlackBackground(0.0f, 0.6f, 0.1f, -2.8f, -1f, 1, true, "{architect_wait_putting_old_map}");

        yield return new WaitForSeconds(0.1f);

        ImportantGameObjectHolder.editMapManager.ReinitMap();

        MapManager.FadeBlackBackground(-1.0f, -1.0f, 0.1f, -1.7f, -1f, 0, false, string.Empty);
    }

    public void PanelTransitionEnd(UIPanelBase panel, EZTransition transition)
    {
        Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), OrganizeModeBuildingList);
    }

    /// <summary>
    /// Clears any multiselection. In architect mode, currentBuilding always ends up null: with
    /// remove mode on, a tapped building goes straight to the stash, and otherwise only its
    /// coloured name and level are shown. Outside architect mode, the tapped building becomes
    /// current.
    /// </summary>
    public void SelectBuilding(BuildingEditBehaviour building)
    {
        currentMultiselection = null;


        if (architectMode)
        {
            EditMapManager editMapManager = ImportantGameObjectHolder.editMapManager;

            if (isRemoveMode && building!=null)
            {
                AddBuildingToStash(building);
                editMapManager.RemoveBuildingFromArchitectModeBuildingList(building);
            }
            else
            {
                string buildingColor=string.Empty;

                if (building != null && building.GetBuildingData()!=null)
                {
                    buildingColor=GetBuildingNameColor(building.GetBuildingData());

                }

                // The building name is a localization key wrapped in braces, followed by the
                // level. A null building clears the label.
                ArchitectLabel.Text = (building == null) ? string.Empty : (buildingColor + "{" + building.GetBuildingData().GetName() + "} ({level} " + building.GetBuildingData().GetLevel() + ")");

                SetArchitectModeButtons(1);
                editMapManager.GenerateGrid(building);       //showhide grid
            }
            currentBuilding = null;
        }
        else
        {
            BuildingNameLabel.Text = string.Empty;
            currentBuilding = building;
            currentMultiselection = null;
            RefreshCurrentButtons();
        }
    }

    /// <summary>
    /// The first call starts the list with the current building and shows button level 2. Later
    /// calls show level 3. Shadows are refreshed for the members already in the list, before the
    /// new building joins it.
    /// </summary>
    public void AddToSelection(BuildingEditBehaviour building)
    {
        if (currentMultiselection == null)
        {
            currentMultiselection = new List<BuildingEditBehaviour>();
            SetArchitectModeButtons(2);

            if (currentBuilding != null)
            {
                currentMultiselection.Add(currentBuilding);
            }
        }
        else
        {
            SetArchitectModeButtons(3);
        }

        foreach (BuildingEditBehaviour beb in currentMultiselection)
        {
            if (beb != null)
                beb.RefreshShadow();
        }

        currentMultiselection.Add(building);
        // The button refresh is only queued here, not run at once.
        isRefreshCurrentButtonsQueued = true;
    }

    /// <summary>
    /// When the removed building was the current one, the first remaining member becomes current
    /// and the root of the multiselection.
    /// </summary>
    public void RemoveFromSelection(BuildingEditBehaviour building)
    {
        if (currentMultiselection != null)
        {
            currentMultiselection.Remove(building);

            if (currentBuilding == building && currentMultiselection.Count > 0)
            {
                currentBuilding = currentMultiselection[0];
                ImportantGameObjectHolder.editMapManager.ChangeMultiselectionRoot(currentMultiselection[0]);
            }

            // The point where the selection collapses depends on the device and the mode. Off
            // mobile, and on mobile outside architect mode, the selection ends when one building
            // is left. On mobile in architect mode, it ends only when none is left.
            if (!Device.IsMobile())
            {
                if (currentMultiselection.Count == 1)
                    currentMultiselection = null;
            }
            else
            {
                if (!IsArchitectMode() && currentMultiselection.Count == 1)
                    currentMultiselection = null;
                else if (IsArchitectMode() && currentMultiselection.Count == 0)
                    currentMultiselection = null;
            }
            RefreshCurrentButtons();
        }
    }

    /// <summary>
    /// Greys the save button in the same cases SaveMap refuses for the stash and for move mode.
    /// </summary>
    public void RefreshSaveButton()
    {
        if (AMSaveButton != null)
        {
            if (OrganizeModeBuildingList.Count > 0 || IsMoveMode())
                AMSaveButton.Color = Color.gray;
            else
                AMSaveButton.Color = new Color(1f, 1f, 1f);
        }
    }

    /// <summary>
    /// Disables and dims the remove-all button while no building is left on the architect map.
    /// </summary>
    public void RefreshRemoveAllButton()
    {
        if (AMRemoveAllButton != null)
        {
            EditMapManager editMapManager = ImportantGameObjectHolder.editMapManager;

            AMRemoveAllButton.controlIsEnabled = !editMapManager.IsArchitectModeBuildingListEmpty();
            AMRemoveAllButton.Color = (editMapManager.IsArchitectModeBuildingListEmpty() ? m_buttonColorInactive : m_buttonColorNormal);
        }
    }

    /// <summary>
    /// Expects a multiselection to exist. Each member is stashed and taken off the architect list,
    /// then all are unselected.
    /// </summary>
    public void AddMultipleBuildingsToStash()
    {
        for (int i = 0; i < currentMultiselection.Count; i++)
        {
            AddBuildingToStash(currentMultiselection[i]);
            ImportantGameObjectHolder.editMapManager.RemoveBuildingFromArchitectModeBuildingList(currentMultiselection[i]);
        }
        ClearMultiselection();
    }

    public void AddAllBuildingsToStash()
    {
        this.StartSecureCoroutine(AddAllBuildingsToStashCoroutine());
    }

    /// <summary>
    /// The 0.1 s wait lets the black fade and its message show before every building is stashed at
    /// once. The building and grid caches are cleared because the map changed wholesale.
    /// </summary>
    IEnumerator AddAllBuildingsToStashCoroutine()
    {
        MapManager.FadeBlackBackground(0.0f, 0.6f, 0.1f, -2.8f, -1f, 1, true, "{architect_wait_putting_buildings}");

        yield return new WaitForSeconds(0.1f);

        SOLNOZO.Model.Player player = GameManager.GetPlayerData();

        ImportantGameObjectHolder.editMapManager.AddAllBuildingsTostash();
        player.ClearBuildingsCache();
        player.ClearGridCache();

        RefreshRemoveAllButton();

        MapManager.FadeBlackBackground(-1.0f, -1.0f, 0.1f, -1.7f, -1f, 0, false, string.Empty);
    }

    /// <summary>
    /// Takes one building off the map into the stash. The key joins the building's type and level,
    /// so type 5 at level 3 gives "5_3".
    /// </summary>
    public void AddBuildingToStash(BuildingEditBehaviour building)
    {
        MarkMapAsModified();
        SOLNOZO.Model.Player player = GameManager.GetPlayerData();

        int buildingType = building.GetBuildingData().GetType();
        string key = buildingType.ToString() + "_" + building.GetBuildingData().GetLevel().ToString();
        BuildingStashItemBehaviour listItem = null;

        if (!buildingStash.ContainsKey(key))
        {
            buildingStash.Add(key, new List<BuildingEditBehaviour>());

            // A new key's list item goes before the first item with a higher organize order, or
            // with the same order and a higher level. This keeps the list sorted by order, then by
            // level. For example, with items (order 1, level 1), (order 1, level 3) and (order 3,
            // level 1), a new (order 1, level 2) is inserted at index 1.
            int insertIndex = 0;
            Dictionary<int, int> organizeOrder = SOLNOZO.Model.ShopStats.OrganizeOrder;
            for (; insertIndex < OrganizeModeBuildingList.Count; insertIndex++)
            {
                SOLNOZO.Model.Building protoBuilding = building.GetBuildingData();
                BuildingStashItemBehaviour stashItemBeh = OrganizeModeBuildingList.GetItem(insertIndex).transform.gameObject.GetComponent<BuildingStashItemBehaviour>();
                SOLNOZO.Model.Building stashItemBuildingRef = stashItemBeh.BuildingData;

                if ((organizeOrder[protoBuilding.GetType()] < organizeOrder[stashItemBuildingRef.GetType()]) || (organizeOrder[protoBuilding.GetType()] == organizeOrder[stashItemBuildingRef.GetType()] && protoBuilding.GetLevel() < stashItemBuildingRef.GetLevel()))
                {
                    break;
                }
            }

            // A list item hidden earlier for this key is shown and reinserted. Otherwise a new
            // item is made from the prefab, and its button carries the key back to
            // ClickOnStashItem.
            if (buildingStashKeyToListItem.ContainsKey(key))
            {
                listItem = buildingStashKeyToListItem[key];
                listItem.gameObject.SetActive(true);
                OrganizeModeBuildingList.InsertItem(listItem.gameObject, insertIndex);
                //bring back item to shop list if 0
            }
            else
            {
                listItem = OrganizeModeBuildingList.CreateItem(OrganizeModeBuildingItemPrefab, insertIndex).transform.gameObject.GetComponent<BuildingStashItemBehaviour>();
                buildingStashKeyToListItem.Add(key, listItem);
                listItem.Init(building.GetBuildingData());
                listItem.button.Data = key;
                listItem.button.SetValueChangedDelegate(ClickOnStashItem);
            }
        }
        else
        {
            listItem = buildingStashKeyToListItem[key];
        }
        // A building already in its stash list is not counted twice. A building still marked for
        // purchase keeps its data on the player's map.
        if (!buildingStash[key].Contains(building))
        {
            if (!building.TryToBuyBuilding)
            {
                player.ClearBuildingDataFromMap(building.GetBuildingData());
            }

            // A stashed wall resets the wall position kept by the edit map manager.
            if (building.GetBuildingData().IsWall())
                ImportantGameObjectHolder.editMapManager.RevertWallPosition();

            listItem.IncrementCounter();
            buildingStash[key].Add(building);
            building.gameObject.SetActive(false);

            RefreshSaveButton();
            RefreshRemoveAllButton();
        }
        // This flag is set even when the building was already stashed.
        player.actionInOrganizeMode = true;
    }

    /// <summary>
    /// Sends the building being placed back to the stash. moveMode is cleared first so the save
    /// button refresh sees the new state. TryToBuyBuilding is read inside AddBuildingToStash before
    /// it is reset here.
    /// </summary>
    public void PutBuildingBackToStash()
    {
        if (currentBuilding != null)
        {
            moveMode = false;
            AddBuildingToStash(currentBuilding);
            currentBuilding.TryToBuyBuilding = false;

            ImportantGameObjectHolder.editMapManager.ReleaseBuilding();

            currentBuilding = null;

            SetArchitectModeButtons(1);

            RefreshSaveButton();
        }
    }

    public void ToggleShowRanges()
    {
        ImportantGameObjectHolder.editMapManager.ToggleShowRanges();
    }

    /// <summary>
    /// The level picks which architect panel buttons show. This file uses 1 for no selection, 2 and
    /// 3 for a growing multiselection, and 5 while a stashed building is being placed.
    /// </summary>
    public void SetArchitectModeButtons(int level)
    {
        ArchitectUIPanel.GetComponent<LevelSwitcherBehaviour>().UpdateChildrenToLevel(level);
    }

    /// <summary>
    /// The key comes from the button's Data, set when the list item was created in
    /// AddBuildingToStash.
    /// </summary>
    void ClickOnStashItem(IUIObject obj)
    {
        string key = (string)obj.gameObject.GetComponent<UIButton>().Data;
        PutBuildingBackOnMap(key);
    }

    /// <summary>
    /// Puts the last stashed building of the key back on the map in move mode. A building already
    /// being placed goes back to the stash first, so only one is placed at a time.
    /// </summary>
    public void PutBuildingBackOnMap(string key)
    {
        if (IsMoveMode())
            PutBuildingBackToStash();

        currentBuilding = null;
        if (buildingStash.ContainsKey(key))
        {
            if (isRemoveMode)
                ToggleRemoveMode();

            BuildingStashItemBehaviour myListItem = buildingStashKeyToListItem[key];
            myListItem.DecrementCounter();


            



            List<BuildingEditBehaviour> myBuildingList = buildingStash[key];
            BuildingEditBehaviour buildingToRestore = myBuildingList[myBuildingList.Count - 1];
            buildingToRestore.gameObject.SetActive(true);
            ImportantGameObjectHolder.editMapManager.TryToPutBuildingOnMap(buildingToRestore);
            myBuildingList.RemoveAt(myBuildingList.Count - 1);

            moveMode = true;

            currentBuilding = buildingToRestore;
            SetArchitectModeButtons(5);

            // An emptied key is removed from the stash and from the list. Its item is only hidden
            // and stays registered, so it can be reused later.
            if (myListItem.IsEmpty())
            {
                buildingStash.Remove(key);
                OrganizeModeBuildingList.RemoveItem(myListItem.GetComponent<UIListItemContainer>(), false);
                buildingStashKeyToListItem[key].gameObject.SetActive(false);
            }
        }
    }

    public BuildingEditBehaviour GetSelectedBuilding()
    {
        return currentBuilding;
    }

    /// <summary>
    /// Returns the live list, which is null when there is no multiselection.
    /// </summary>
    public List<BuildingEditBehaviour> GetWholeSelection()
    {
        return currentMultiselection;
    }

    /// <summary>
    /// Unselects every member but leaves the list itself in place. It loops over a copy, so changes
    /// made to currentMultiselection during UnSelect do not break the loop.
    /// </summary>
    public void ClearMultiselection()
    {
        if (currentMultiselection != null)
        {
            BuildingEditBehaviour[] buildings = currentMultiselection.ToArray();
            foreach (BuildingEditBehaviour building in buildings)
            {
                if (building != null)
                    building.UnSelect();
                }
        }
    }

    /// <summary>
    /// Flips buy mode. The buy panel is moved in or out except during the tutorial off mobile,
    /// unless the scene is "Editor". Leaving the mode recounts the buildings still available.
    /// </summary>
    public void ToggleBuyMode()
    {
        buyMode = !buyMode;

        EditMapManager editMapManager = ImportantGameObjectHolder.editMapManager;

        if (buyMode)
        {
            HideHUD(false);

            ChatPanel chatPanel = ChatPanel.FindChatPanel();
            if (chatPanel.IsChatVisible())
                chatPanel.Hide();

            if (Device.IsMobile() || !GameManager.GetPlayerData().IsInTutorial() || Application.loadedLevelName == "Editor")
                BuyUIPanel.GetComponent<UIPanel>().BringIn();

            editMapManager.GenerateGrid(currentBuilding);       //showhide grid
        }
        else
        {
            DisplayHUD(false);
            if (Device.IsMobile() || !GameManager.GetPlayerData().IsInTutorial() || Application.loadedLevelName == "Editor")
                BuyUIPanel.GetComponent<UIPanel>().Dismiss();
            editMapManager.HideGrid(true);
            RefreshNumberOfBuildingsToBuy();
        }

        DestroyDisplayedBuildingButtons();

        BuyModeLabel.Text = (buyMode) ? "{edit_ui_place_building}" : string.Empty;
        editMapManager.ReleaseBuilding();
    }

    /// <summary>
    /// Buys only a building that is marked buyable, then refreshes the HUD for the spent resources.
    /// </summary>
    public void AcceptBuy()
    {
        if (currentBuilding != null && currentBuilding.IsBuyable)
        {
            ImportantGameObjectHolder.editMapManager.AcceptBuyBuilding();
            UpdatePlayerData();
        }
    }

    public void AcceptPutting()
    {
        if (currentBuilding != null)
        {
            ImportantGameObjectHolder.editMapManager.AcceptPuttingBuilding();
        }
    }

    public void CancelAction()
    {
        ConfirmationPopupBehaviour.DisplayWindow("{confirmation_default_title}", "{confirmation_default_text}", "{Yes}", "{No}", OnConfirm, null, null, null);
    }

    /// <summary>
    /// Cancels the action of whichever building is current when the player confirms, which may
    /// differ from the one current when the popup opened.
    /// </summary>
    public void OnConfirm(IUIObject obj)
    {
        if (currentBuilding != null)
        {
            currentBuilding.GetBuildingData().CancelCurrentAction();
        }
    }

    public void CancelBuy()
    {
        ImportantGameObjectHolder.editMapManager.CancelBuyBuilding();
        UpdatePlayerData();
    }

    /// <summary>
    /// Off mobile, the accept button is hidden and the refuse button is centred at x = 0. On
    /// mobile, the accept button is half transparent and disabled while the building can't be
    /// bought.
    /// </summary>
    public void UpdateBuyButton()
    {
        if (currentBuilding != null)
        {
            UIButton buyButton = GameObject.Find("AcceptBuyButton").GetComponent<UIButton>();

            if (!Device.IsMobile())
            {
                buyButton.Hide(true);
                UIButton refuseButton = GameObject.Find("RefuseBackModeButton").GetComponent<UIButton>();
                refuseButton.transform.localPosition = new Vector3(0, refuseButton.transform.localPosition.y, refuseButton.transform.localPosition.z);
            }
            else
            {
                Color c = m_buttonColorNormal;
                c.a = (!currentBuilding.IsBuyable) ? 0.5f : 1.0f;
                buyButton.Color = c;
                buyButton.spriteText.Color = new Color(1, 1, 1, (!currentBuilding.IsBuyable) ? 0.5f : 1.0f);
                buyButton.controlIsEnabled = currentBuilding.IsBuyable;
                buyButton.Hide(false);
            }
        }
    }

    /// <summary>
    /// For each shop category up to Special, adds up how many more of each building (shop type 0,
    /// trophy excluded) may still be built: the maximum at the player's required level minus those
    /// already built. For example, a maximum of 4 with 3 built adds 1.
    /// </summary>
    public void RefreshNumberOfBuildingsToBuy()
    {
        int sum = 0;

        Dictionary<int, int> numberOfBuildingsByCategory = new Dictionary<int, int>();
        for (int i = 0; i <= (int)SOLNOZO.Model.ShopStats.Category.Special; i++)
        {
            numberOfBuildingsByCategory[i] = 0;

            List<SOLNOZO.Model.ShopStats> protoBuildings = SOLNOZO.Model.WorldStats.GetInstance().GetShopStatsForCategory((SOLNOZO.Model.ShopStats.Category)i);
            if (protoBuildings != null)
            {
                for (int j = 0; j < protoBuildings.Count; j++)
                {
                    SOLNOZO.Model.ShopStats sstats = protoBuildings[j];
                    if (sstats != null)
                    {
                        if (sstats.GetType() == 0)
                        {
                            if (sstats.GetItemID() == SOLNOZO.Model.Building.Type.TROPHY)
                                continue;
                            SOLNOZO.Model.BuildingStats bstats = SOLNOZO.Model.WorldStats.GetInstance().GetBuildingStats(sstats.GetItemID(), 1);
                            int max = SOLNOZO.Model.WorldStats.GetInstance().GetBuildingMaxQuantityAtTownhallLevel(bstats.GetType(), GameManager.GetPlayerData().GetRequiredBuildingLevel(bstats.GetType()));

                            // Nectar tanks count as unavailable while the player has no nectar
                            // capacity, and board games while BoardGameContent is off.
                            if (bstats.GetType() == SOLNOZO.Model.Building.Type.NECTAR_TANK && GameManager.GetPlayerData().GetNectarCapacity() == 0)
                                max = 0;

                            //hide board game if  boardGameContent=false
                            if (bstats.GetType() == SOLNOZO.Model.Building.Type.OPEN_BOARD_GAME && GameManager.GetPlayerData()!=null && !GameManager.GetPlayerData().BoardGameContent)
                                max = 0;

                            numberOfBuildingsByCategory[i] += max - GameManager.GetPlayerData().GetBuildingQuantityOfBuildedBuildingsFromCache(bstats.GetType(), false);
                        }
                    }
                }
            }

            sum += numberOfBuildingsByCategory[i];
        }

        // The stamp is looked up once under the buy button. It shows the total and stays hidden
        // when nothing can be bought.
        if (BuyStamp == null)
        {
            BuyStamp = BuyButton.transform.Find("ButtonStamp").gameObject;
        }

        if (BuyStamp != null)
        {
            BuyStamp.SetActive(sum > 0);
            BuyStamp.transform.Find("control_text").GetComponent<SpriteText>().Text = sum.ToString();
        }

        if (shopMenuPopup != null)
            shopMenuPopup.ShowAvaiableBuildings(numberOfBuildingsByCategory);
    }

    /// <summary>
    /// After HideHUD(..., true), the HUD stays hidden until this is called with unBlockForTutorial
    /// true. Any call that does bring the HUD back also clears the block.
    /// </summary>
    public void DisplayHUD(bool unBlockForTutorial)
    {
        //special case when we block the HUD generally for tutorials to say box ...
        if (!blockPanelForTutorial || unBlockForTutorial)
        {
            TopUIPanel.GetComponent<UIPanel>().BringIn();
            BottomUIPanel.GetComponent<UIPanel>().BringIn();
            SettingsPanel.GetComponent<UIPanel>().BringIn();
            BottomCenterUIPanel.GetComponent<UIPanel>().BringIn();
            blockPanelForTutorial = false;
        }
    }

    /// <summary>
    /// A true blockForTutorial holds the HUD hidden against later DisplayHUD(false) calls.
    /// fadeToBlack also darkens the screen.
    /// </summary>
    public void HideHUD(bool fadeToBlack, bool blockForTutorial = false)
    {
        //special case when we block the HUD generally for tutorials to say box ...
        if (blockForTutorial)
            blockPanelForTutorial = true;

        TopUIPanel.GetComponent<UIPanel>().Dismiss();
        BottomUIPanel.GetComponent<UIPanel>().Dismiss();
        SettingsPanel.GetComponent<UIPanel>().Dismiss();
        BottomCenterUIPanel.GetComponent<UIPanel>().Dismiss();

        if (fadeToBlack)
            MapManager.FadeBlackBackground(-1.0f, 1.0f, 0.4f, -3.5f, -1f, 1, true, string.Empty);

    }

    /// <summary>
    /// Refits the list camera half a second after the change, using the screen size at that time.
    /// </summary>
    public void FullScreenChangeEevent(bool fullscreen)
    {
        this.StartSecureCoroutine(AlignUIDelayed());
    }

    public IEnumerator AlignUIDelayed()
    {
        yield return new WaitForSeconds(0.5f);
        Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), OrganizeModeBuildingList);
    }
}
