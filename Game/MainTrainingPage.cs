/*
 * Builds and runs a tavern training page: grids of troop cards for the regular and nectar troop
 * sets, a scroll list that mirrors the building's training queue, and controls to queue, remove or
 * instantly finish training, or to apply saved army templates. DisplayPage builds both grids,
 * shows the grid for the current tavern kind and subscribes to the building's TroopTrainedEvent,
 * which ClosePage removes. UpdateTrainingQueue is the central refresh: it resizes the queue list
 * and then recomputes the labels, card states and template buttons. Update refreshes timers each
 * frame and drives press-and-hold repeats, which the pointer handlers start and stop. Purchases
 * that need more currency close the panel and start a transaction, and its handler reopens the
 * panel and retries the stored troop or template.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;

/// <summary>
/// Works through m_parentPanel, inherited from TrainingPage, for the current building, its
/// restrictions, the tavern id and whether templates are available.
/// </summary>
public class MainTrainingPage : TrainingPage {
    #region Serialized Attribtes
    #region Widgets
    /// <summary>
    /// Cloned once per troop card by UpdateTroopsList. The clone is searched by child name for
    /// BigThumbTroops, ButtonAddTroop with its Price, Frame, InfoButtonContainer/InfoButton,
    /// SpecialInfoButtonContainer, QuestionMark, Locked and LockedIcon, so the prefab needs all of
    /// them.
    /// </summary>
    [SerializeField] private GameObject m_troopSelectableListTemplatePrefab;
    /// <summary>
    /// Cloned by UpdateTrainingQueue for each queue row; it must carry a QueuedTroopItemBehaviour,
    /// whose remove button and frame get the remove callbacks.
    /// </summary>
    [SerializeField] private GameObject m_troopQueuedListTemplatePrefab;

    /// <summary>
    /// Parents of the regular and nectar card grids; ShowProperListOfTroops makes exactly one of
    /// the two active.
    /// </summary>
    [SerializeField] private GameObject m_troopIconsHolder;
    [SerializeField] private GameObject m_nectarTroopIconsHolder;
   
    /// <summary>
    /// Scroll list of queued troops. Many refreshes run only while its GameObject is active, and
    /// the no-space window hides it.
    /// </summary>
    [SerializeField] private UIScrollList m_queuedList;
    [SerializeField] private SpriteText m_tutorialLabel;
    #endregion
    /// <summary>
    /// Set every frame by Update: either the total remaining training time or a boats-full message
    /// while training is paused.
    /// </summary>
    [SerializeField] private SpriteText m_globalTimeLeftLabel;

    /// <summary>
    /// Gem price for finishing the whole queue at once, greyed in Update when acceleration is
    /// unavailable.
    /// </summary>
    [SerializeField] private SpriteText m_instantPriceLabel;
    [SerializeField] private SpriteText m_boatSpaceLabel;
    [SerializeField] private SpriteText m_beerLeftLabel;

    /// <summary>
    /// Caption of the buy-all button, switched by Update between the train-all text and the
    /// won't-fit text.
    /// </summary>
    [SerializeField] private SpriteText m_trainAllNowLabel;
    [SerializeField] private UIButton m_buyButton;
    [SerializeField] private PackedSprite m_messageFrame;

    /// <summary>
    /// Indexed in step with m_templateLocks: RefreshTemplate loops over the lock count and uses the
    /// same index here, and Start stores each index as the button's Data.
    /// </summary>
    [SerializeField] private ArmyTemplateButton[] m_templateButtons;
    [SerializeField] private GameObject[] m_templateLocks;
    #endregion

    /// <summary>
    /// Tints that ChangeSelectableItemColors applies to a card: locked for a card above the tavern
    /// level, full when the troop would overflow the queue, neutral otherwise.
    /// </summary>
    [SerializeField] private Color m_lockedColor = new Color(1f, 1f, 1f, 0.8f);
    [SerializeField] private Color m_neutralColor = new Color(1f, 1f, 1f, 1f);
    [SerializeField] private Color m_fullColor = new Color(0.5f, 0.5f, 0.5f, 0.8f);
    /// <summary>
    /// Cards of each grid, kept in the same order as GetTroopStatsPerUnlockOrder so that index i is
    /// both the stats index and the suffix of the card's TrainUnit and FrameTrainUnit children.
    /// </summary>
    private List<UIListItemContainer> m_listOfTroops = new List<UIListItemContainer>();
    private List<UIListItemContainer> m_listOfNectarTroops = new List<UIListItemContainer>();
    /// <summary>
    /// Remembers the troop whose purchase started a currency transaction, so
    /// OnTransactionFinishedHandler can retry it. It is cleared afterwards.
    /// </summary>
    private TroopStats troopToBuy;
    /// <summary>
    /// Non-null while a troop card is held down; Update then calls TryToBuy with it repeatedly.
    /// </summary>
    private TroopStats troopMouseOver;
    /// <summary>
    /// Hold timer shared by the add and remove holds. It is reset on press and rewound after each
    /// repeat.
    /// </summary>
    private float timerToBuyTroops;
    /// <summary>
    /// Set when a hold repeat has fired, so that the click event raised on release is swallowed
    /// instead of adding or removing one more troop.
    /// </summary>
    private bool ignoreOneBuyClick;
    /// <summary>
    /// Queue scroll position at the moment a remove button was pressed; Update cancels the hold
    /// once the list has moved more than 0.025 from it.
    /// </summary>
    private float xListPos;
    /// <summary>
    /// Troop id of the queue row being held for repeated removal; -1 means no removal hold.
    /// </summary>
    private int removeTroopIdMouseOver = -1;
    /// <summary>
    /// Chooses the grid, the currency (nectar or beer) and the title. It is set only by
    /// ShowProperListOfTroops, so it must run before anything that reads this flag.
    /// </summary>
    private bool isNectarTavern;

    [SerializeField]
    private UnityEngine.GameObject m_templateNotAvailable;
    [SerializeField]
    private UnityEngine.GameObject m_templateDetails;
    [SerializeField]
    private UnityEngine.GameObject m_templateInfo;
    /// <summary>
    /// Template index waiting on a currency transaction; -1 when none is pending.
    /// </summary>
    private  int  m_templateToBuy  =  -1;
    /// <summary>
    /// Status markers stored in each card's Data and compared by reference, so that
    /// UpdateSelectableListStatus recolours a card only when its state actually changes.
    /// </summary>
    private System.Object normalStatus = new System.Object();
    private System.Object needTownhallStatus = new System.Object();
    private System.Object lockedStatus = new System.Object();
    private bool toggleBackChatPanel;
    /// <summary>
    /// Card for the wall breaker troop, remembered by ProcessSpecialTargetIcon. It stays null until
    /// a grid containing that troop is built.
    /// </summary>
    private UIListItemContainer wallBreakerIcon;

    [SerializeField] private UIPanel m_noSpaceWindow;
    /// <summary>
    /// Template buttons carry their index as Data, and OnApplyTemplateButton casts it back to pick
    /// the template.
    /// </summary>
    private void Start() {
        m_buyButton.AddValueChangedDelegate(OnBuyInstantTrainings);
        for (int i = 0; i < m_templateButtons.Length; ++i) {
            m_templateButtons[i].Button.AddValueChangedDelegate(OnApplyTemplateButton);
            m_templateButtons[i].Button.Data = i;
        }
    }

    /// <summary>
    /// Both grids are built every time, but UpdateTroopsList adds nothing once a list holds at
    /// least as many cards as there are stats. The grid choice comes before UpdateTrainingQueue
    /// because the status and label refreshes read isNectarTavern.
    /// </summary>
    public override void DisplayPage() {
        UpdateTroopsList(false);
        UpdateTroopsList(true);
        ShowProperListOfTroops(m_parentPanel.CurrentBuilding.IsNectarTavern());
        UpdateTrainingQueue();
        UpdateCurrencyLeftLabel();
        // Paired with the removal in ClosePage, so the queue refreshes whenever this building
        // finishes a troop.
        m_parentPanel.CurrentBuilding.TroopTrainedEvent += OnTroopTrainedEvent;
        RefreshTemplate();
        // Runs PanelTransitionEnd once the panel's transition ends, so the list camera is fitted
        // to the list's final placement.
        AddTempTransitionDelegate(PanelTransitionEnd);
    }

    private void PanelTransitionEnd(UIPanelBase panel, EZTransition transition) {
        Device.AdjustListCameraToDestinationOnlyWidth(Device.GetCamera(Device.Cameras.List2), m_queuedList);
    }

    public override void ClosePage() {
        // The building can already be cleared when the page closes, so the event is removed only
        // when one is present.
        if (m_parentPanel.CurrentBuilding != null) {
            m_parentPanel.CurrentBuilding.TroopTrainedEvent -= OnTroopTrainedEvent;
        }
    }

    /// <summary>
    /// Waits the given delay after a full-screen change, then refits the List2 camera, but only if
    /// the queue list is visible.
    /// </summary>
    public override IEnumerator FullScreenChangeEvent(float listRefreshDelay) {
        yield return new WaitForSeconds(listRefreshDelay);
        if (m_queuedList.gameObject.activeSelf) {
            Device.AdjustListCameraToDestinationOnlyWidth(Device.GetCamera(Device.Cameras.List2), m_queuedList);
        }
    }

    /// <summary>
    /// Does nothing until a grid containing the wall breaker has been built.
    /// </summary>
    public void RefreshWallBreakerIcon() {
        if (wallBreakerIcon == null) {
            return;
        }
        UpdateWallBreakerIcons(wallBreakerIcon);
    }

    /// <summary>
    /// Shows nectar or beer according to the tavern kind, as the currency character followed by the
    /// player's balance.
    /// </summary>
    private void UpdateCurrencyLeftLabel() {
        m_beerLeftLabel.Text = WorldStats.GetCurrencyCharacter(isNectarTavern ? ShopStats.Currency.Nectar : ShopStats.Currency.Beer)
            + " " + (isNectarTavern ? GameManager.GetPlayerData().GetNectar().ToString() : GameManager.GetPlayerData().GetBeer().ToString());
    }

    private void ShowProperListOfTroops(bool isNectarTavern) {
        this.isNectarTavern = isNectarTavern;
        m_nectarTroopIconsHolder.SetActive(isNectarTavern);
        m_troopIconsHolder.SetActive(!isNectarTavern);
    }

    /// <summary>
    /// Lays out one grid, centred row by row, with cards xOffset apart and rows yOffset apart; real
    /// troops come first and placeholders follow. For example, the regular grid with 12 troops
    /// gives rows of 5, 5 and 2, and the last row starts at -143 so its two cards sit at -143 and
    /// 143.
    /// </summary>
    private void UpdateTroopsList(bool nectarTroops) {
        List<TroopStats> sortedStats = WorldStats.GetInstance().GetTroopStatsPerUnlockOrder(nectarTroops);
        float xPos = 0;
        int col = 0;
        float yPos = 0;
        float xOffset = nectarTroops ? 325 : 286;
        float yOffset = 325;
        int width = nectarTroops ? 3 : 5;
        // The nectar grid is padded with placeholder cards up to six slots; the regular grid has
        // one slot per troop.
        int maxSize = nectarTroops ? 6 : sortedStats.Count;
        List<UIListItemContainer> listOfTroops = nectarTroops ? m_listOfNectarTroops : m_listOfTroops;
        GameObject iconsHolder = nectarTroops ? m_nectarTroopIconsHolder : m_troopIconsHolder;
        for (int i = 0; i < sortedStats.Count; i++) {
            TroopStats stats = sortedStats[i];
            // Skips null stats, and skips every entry once the list already holds a card per stat,
            // which makes repeated calls add nothing.
            if ((stats == null) || (listOfTroops.Count >= sortedStats.Count))
                continue;
            if (col == 0) {
                // At the start of each row, centres the cards that remain for it, up to the width.
                // For the first regular row, 286*5*-0.5+143 = -572, giving cards at -572, -286, 0,
                // 286 and 572.
                xPos = (xOffset * (maxSize - i <= width ? maxSize - i : width)) * -0.5f + xOffset * 0.5f;
            }
            GameObject newObject = Instantiate(m_troopSelectableListTemplatePrefab) as GameObject;
            UIListItemContainer newItem = newObject.GetComponent<UIListItemContainer>();
            newItem.transform.parent = iconsHolder.transform;
            newItem.transform.localPosition = new Vector3(xPos + xOffset * col, yPos, -0.1f);
            listOfTroops.Add(newItem);

            Transform packedThumb = newItem.gameObject.transform.Find("BigThumbTroops");

            newItem.gameObject.SetActive(true);
            ((PackedSprite)packedThumb.GetComponent(typeof(PackedSprite))).SetFrame(0, stats.GetType() - 1);
            newItem.transform.localScale = new Vector3(0.8f, 0.8f, 1);

            // Every new card starts in the normal state, so the first status pass recolours only
            // the cards that are locked or full.
            newItem.Data = normalStatus;

            //button add troop
            Transform button = newItem.transform.Find("ButtonAddTroop");
            ((UIActionBtn)button.GetComponent(typeof(UIActionBtn))).SetValueChangedDelegate(AddTroopCallback);
            ((UIActionBtn)button.GetComponent(typeof(UIActionBtn))).Data = stats;
            ((UIActionBtn)button.GetComponent(typeof(UIActionBtn))).SetInputDelegate(ButtonInputMouseInput);
            
            //frame
            Transform troopFrame = newItem.transform.Find("Frame");
            // The frame gets the same add callback and hold handler as the add button, so pressing
            // anywhere on the card queues the troop.
            UIButton addTroopButton = (UIButton)troopFrame.GetComponent(typeof(UIButton));
            addTroopButton.SetValueChangedDelegate(AddTroopCallback);
            addTroopButton.Data = stats;
            addTroopButton.SetInputDelegate(ButtonInputMouseInput);

            Transform infoButtonContainer = newItem.transform.Find("InfoButtonContainer");
            UIButton infoButton = (UIButton)infoButtonContainer.Find("InfoButton").GetComponent(typeof(UIButton));
            // The info button carries the troop type as an int, and OnInfoButton casts it back.
            infoButton.Data = stats.GetType();
            infoButton.SetValueChangedDelegate(OnInfoButton);

            ProcessSpecialTargetIcon(stats, newItem);

            // On mobile devices other than iPad, the info button and its collider are enlarged 1.5
            // times.
            if (Device.IsMobile() && !Device.IsIPad()) { 
                infoButton.transform.parent.localScale = new Vector3(1.5f, 1.5f, 1);
                infoButton.colliderScale = new Vector2(1.5f, 1.5f);
            }

            // These names, suffixed with the card's list index, are how UpdateSelectableListStatus
            // and ChangeSelectableItemColors find the button and the frame again.
            button.name = "TrainUnit" + (listOfTroops.Count - 1);
            troopFrame.name = "FrameTrainUnit" + (listOfTroops.Count - 1);

            //training cost
            int upgradeCost = GameManager.GetPlayerData().GetTroopUpgrade(stats.GetType()).GetTrainingCost();
            Transform price = button.transform.Find("Price");
            // The price shown is the player's current training cost for this troop type, in the
            // tavern's currency.
            price.GetComponent<SpriteText>().Text = upgradeCost + " " + WorldStats.GetCurrencyCharacter(nectarTroops ? ShopStats.Currency.Nectar : ShopStats.Currency.Beer);

            // Moves to the next column, and after width cards wraps to column 0 one row lower.
            col++;
            if (col >= width) {
                col = 0;
                yPos -= yOffset;
            }
        }
        // Fills the remaining slots with question-mark placeholders that have no add or info
        // buttons and no thumbnail, keeping the same row centring.
        if (listOfTroops.Count < maxSize) {
            for (int i = listOfTroops.Count; i < maxSize; i++) {
                if (col == 0) {
                    xPos = (xOffset * (maxSize - i <= width ? maxSize - i : width)) * -0.5f + xOffset * 0.5f;
                }
                GameObject newObject = Instantiate(m_troopSelectableListTemplatePrefab) as GameObject;
                UIListItemContainer newItem = newObject.GetComponent<UIListItemContainer>();
                newItem.transform.parent = iconsHolder.transform;
                newItem.transform.localPosition = new Vector3(xPos + xOffset * col, yPos, -0.1f);
                listOfTroops.Add(newItem);

                newItem.gameObject.SetActive(true);
                newItem.transform.localScale = new Vector3(0.8f, 0.8f, 1);

                newItem.transform.Find("ButtonAddTroop").gameObject.SetActive(false);
                newItem.transform.Find("InfoButtonContainer").gameObject.SetActive(false);
                newItem.transform.Find("SpecialInfoButtonContainer").gameObject.SetActive(false);
                newItem.transform.Find("QuestionMark").gameObject.SetActive(true);
                Transform packedThumb = newItem.gameObject.transform.Find("BigThumbTroops");
                packedThumb.gameObject.SetActive(false);

                col++;
                if (col >= width) {
                    col = 0;
                    yPos -= yOffset;
                }
            }
        }
    }

    /// <summary>
    /// Cards for troops other than the wall breaker hide both special buttons. The wall breaker
    /// card is remembered, both of its variants open troop info, and their visibility is set by
    /// UpdateWallBreakerIcons.
    /// </summary>
    private void ProcessSpecialTargetIcon(TroopStats stats, UIListItemContainer newItem) {
        UIButton infoButtonWall = (UIButton)newItem.transform.Find("SpecialInfoButtonContainer/InfoButton").GetComponent(typeof(UIButton));
        UIButton infoButtonWallBlack = (UIButton)newItem.transform.Find("SpecialInfoButtonContainer/InfoButtonBlack").GetComponent(typeof(UIButton));

        if (stats.GetType() != TroopStats.TROOP_TYPE_WALL_BREAKER) {
            infoButtonWall.gameObject.SetActive(false);
            infoButtonWallBlack.gameObject.SetActive(false);
        } else {
            wallBreakerIcon = newItem;
            infoButtonWall.Data = stats.GetType();
            infoButtonWall.SetValueChangedDelegate(OnInfoButton);

            infoButtonWallBlack.Data = stats.GetType();
            infoButtonWallBlack.SetValueChangedDelegate(OnInfoButton);

            UpdateWallBreakerIcons(newItem);
        }
    }

    /// <summary>
    /// At most one of the two special buttons ends up visible. The normal one shows when a TAR
    /// upgrade is owned and the player's wallBreakerSpecialTarget flag is set, the black one when
    /// one is owned and the flag is off, and neither when none is owned.
    /// </summary>
    private void UpdateWallBreakerIcons(UIListItemContainer newItem) {
        UIButton infoButtonWall = (UIButton)newItem.transform.Find("SpecialInfoButtonContainer/InfoButton").GetComponent(typeof(UIButton));
        UIButton infoButtonWallBlack = (UIButton)newItem.transform.Find("SpecialInfoButtonContainer/InfoButtonBlack").GetComponent(typeof(UIButton));

        Dictionary<int, UpgradeStats> wallBreakerUpgradesStats = WorldStats.GetInstance().GetTroopUpgradeStats(TroopStats.TROOP_TYPE_WALL_BREAKER);
        TroopUpgrade wallBreakerPlayerUpgrades = GameManager.GetPlayerData().GetTroopUpgrade(TroopStats.TROOP_TYPE_WALL_BREAKER);
        bool wallBreakerUpgradesBought = false;

        foreach (int key in wallBreakerUpgradesStats.Keys) {
            // Any owned upgrade whose type is TAR counts; if the player has no upgrade record for
            // this troop, the upgrade is treated as not bought.
            if (wallBreakerUpgradesStats[key].GetUpgradeType() == "TAR" && wallBreakerPlayerUpgrades != null && wallBreakerPlayerUpgrades.HasUpgrade(wallBreakerUpgradesStats[key].GetID())) {
                wallBreakerUpgradesBought = true;
            }
        }

        if (wallBreakerUpgradesBought) {
            infoButtonWall.gameObject.SetActive(true);
            infoButtonWallBlack.gameObject.SetActive(false);
            if (!GameManager.GetPlayerData().wallBreakerSpecialTarget) {
                infoButtonWall.gameObject.SetActive(false);
                infoButtonWallBlack.gameObject.SetActive(true);
            }
        } else {
            infoButtonWall.gameObject.SetActive(false);
            infoButtonWallBlack.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Refreshes each card of the visible grid: its price, the restriction lock icon, the count
    /// already in boats, and one of three states. Cards are matched to stats by index, so the grid
    /// must already be built in unlock order.
    /// </summary>
    private void UpdateSelectableListStatus() {
        List<TroopStats> sortedStats = WorldStats.GetInstance().GetTroopStatsPerUnlockOrder(isNectarTavern);
        Dictionary<int, int> troopsPerType = GameManager.GetPlayerData().GetTroopsCountPerType();
        List<UIListItemContainer> listOfTroops = isNectarTavern ? m_listOfNectarTroops : m_listOfTroops;
        for (int i = 0; i < sortedStats.Count; i++) {
            UIListItemContainer newItem = listOfTroops[i];
            TroopStats stats = sortedStats[i];
            SpriteText locked = (SpriteText)newItem.transform.Find("Locked").GetComponent(typeof(SpriteText));
            
	        Transform troopUnitButton = newItem.transform.Find("TrainUnit" + i);                
       	    Transform price = troopUnitButton.transform.Find("Price");
       	    int upgradeCost = GameManager.GetPlayerData().GetTroopUpgrade(stats.GetType()).GetTrainingCost();
            price.GetComponent<SpriteText>().Text = upgradeCost + " " + WorldStats.GetCurrencyCharacter(isNectarTavern ? ShopStats.Currency.Nectar : ShopStats.Currency.Beer);

            // With no restrictions on the panel, no troop is blocked.
            bool isTroopBlocked = m_parentPanel.Restrictions != null && m_parentPanel.Restrictions.IsTroopBlocked(stats.GetType());
            newItem.transform.Find("LockedIcon").gameObject.SetActive(isTroopBlocked);

            // Card i needs a tavern level of at least i+1. At level 3, cards 0 to 2 are usable and
            // card 3 asks for an upgrade to 4. TryToBuy gates purchases separately, by the troop's
            // unlock order.
            if (m_parentPanel.CurrentBuilding.GetLevel() < i + 1) {
                if (newItem.Data != needTownhallStatus) {
                    newItem.Data = needTownhallStatus;
                    locked.Text = "{training_upgrade_tavern} " + (i + 1);
                                        
                    ChangeSelectableItemColors(newItem, m_lockedColor, i);
                }
                // Locked cards keep the upgrade text and skip the boat count and the capacity
                // check.
                continue;
            }
            // Clears any earlier upgrade text, then shows how many of this troop are already in
            // boats, if any.
            locked.Text = string.Empty;            
            if (troopsPerType.ContainsKey(stats.GetType()) && troopsPerType[stats.GetType()] > 0) {                
                locked.SetText("\n\n{training_troops_in_boat}", "$q", troopsPerType[stats.GetType()].ToString());                
            }
            // A card is marked full when adding one more would exceed the queue capacity. For
            // example, with 18 of 20 used, a size-3 troop gives 21 > 20.
            if (m_parentPanel.CurrentBuilding.GetTrainingQueueSpaceUsage() + stats.GetSize() > m_parentPanel.CurrentBuilding.GetCapacity()) {
                if (newItem.Data != lockedStatus) {
                    newItem.Data = lockedStatus;

                    ChangeSelectableItemColors(newItem, m_fullColor, i);
                }
                continue;
            } else {
                if (newItem.Data != normalStatus) {
                    ChangeSelectableItemColors(newItem, m_neutralColor, i);                                         
                    newItem.Data = normalStatus;
                }
            }
        }
    }

    /// <summary>
    /// Applies one tint to the card background, its thumbnail, its train button and price, and its
    /// frame. The button and frame are looked up by the index-suffixed names set in
    /// UpdateTroopsList.
    /// </summary>
    private void ChangeSelectableItemColors(UIListItemContainer item, Color color, int i) {
        ((PackedSprite)item.GetComponent(typeof(PackedSprite))).Color = color;
        Transform packedThumb = item.transform.Find("BigThumbTroops");
        Transform troopUnitButton = item.transform.Find("TrainUnit" + i);                
       	Transform price = troopUnitButton.transform.Find("Price");
        Transform buttonAddTroop = item.transform.Find("FrameTrainUnit" + i);
	    ((UIActionBtn)troopUnitButton.GetComponent(typeof(UIActionBtn))).Color = color;		
        price.GetComponent<SpriteText>().Color = color;
        ((PackedSprite)packedThumb.GetComponent(typeof(PackedSprite))).Color = color;
        ((UIButton)buttonAddTroop.GetComponent(typeof(UIButton))).Color = color;
    }

    /// <summary>
    /// Does nothing while the queue list is hidden. Otherwise it makes the list exactly as long as
    /// the building's queue, rebinds every row to its entry, and then refreshes the labels, the
    /// card states and the templates.
    /// </summary>
    private void UpdateTrainingQueue() {
        Building building = m_parentPanel.CurrentBuilding;
        if (building != null && m_queuedList.gameObject.activeSelf) {
            List<SOLNOZO.Helpers.IntProtected[]> troopTypeList = building.GetTrainingQueue();
            
            // Each new row wires its remove button and its frame to the same remove callback and
            // hold handler.
            while (troopTypeList.Count > m_queuedList.Count) {
                UIListItemContainer newItem = (UIListItemContainer)m_queuedList.CreateItem(m_troopQueuedListTemplatePrefab);
                ((UIButton)newItem.GetComponent<QueuedTroopItemBehaviour>().ButtonRemoveTroop).SetValueChangedDelegate(RemoveTroopCallback);
                ((UIButton)newItem.GetComponent<QueuedTroopItemBehaviour>().ButtonRemoveTroop).SetInputDelegate(RemoveButtonMouseInput);
                ((UIButton)newItem.GetComponent<QueuedTroopItemBehaviour>().Frame).SetValueChangedDelegate(RemoveTroopCallback);
                ((UIButton)newItem.GetComponent<QueuedTroopItemBehaviour>().Frame).SetInputDelegate(RemoveButtonMouseInput);
            }

            // Extra rows are dropped from the front; this is harmless because all remaining rows
            // are rebound right after.
            while (troopTypeList.Count < m_queuedList.Count) {
                m_queuedList.RemoveItem(0, true);
            }

            for (int i = 0; i < troopTypeList.Count; i++) {
                m_queuedList.GetItem(i).gameObject.GetComponent<QueuedTroopItemBehaviour>().UpdateData(troopTypeList[i]);
                // Only the first row is given the remaining time here, and Update keeps it current
                // every frame.
                if (i == 0) {
                    m_queuedList.GetItem(i).gameObject.GetComponent<QueuedTroopItemBehaviour>().UpdateTimeLeft(building);
                }
            }
            ActivateGlobalTimeAndPrice();
            UpdateSelectableListStatus();
            RefreshTemplate();
        }
    }

    /// <summary>
    /// Raised by the building when a troop finishes training, which shortens the queue.
    /// </summary>
    private void OnTroopTrainedEvent(SOLNOZO.Model.Building sourceBuilding, int type) {
        UpdateTrainingQueue();
    }

    /// <summary>
    /// A press starts a hold on the card's TroopStats with a fresh timer; a tap or any release ends
    /// the hold.
    /// </summary>
    private void ButtonInputMouseInput(ref POINTER_INFO pointer) {
        if (pointer.evt == POINTER_INFO.INPUT_EVENT.PRESS) {
            troopMouseOver = pointer.targetObj.Data as TroopStats;
            timerToBuyTroops = 0;
            ignoreOneBuyClick = false;
        } else if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP || pointer.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF || pointer.evt == POINTER_INFO.INPUT_EVENT.RELEASE) {
            ClearHoldMouseInfo();
        } 
    }

    /// <summary>
    /// A press starts a removal hold on the row's id and records the scroll position, so that a
    /// scroll can cancel the hold; a tap or any release ends it.
    /// </summary>
    private void RemoveButtonMouseInput(ref POINTER_INFO pointer) {
        if (pointer.evt == POINTER_INFO.INPUT_EVENT.PRESS) {
            removeTroopIdMouseOver = (int) pointer.targetObj.Data;
            timerToBuyTroops = 0;
            ignoreOneBuyClick = false;
            xListPos = m_queuedList.ScrollPosition;
        } else if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP || pointer.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF || pointer.evt == POINTER_INFO.INPUT_EVENT.RELEASE) {
            ClearHoldMouseInfo();
        }
    }

    /// <summary>
    /// Ends both kinds of hold and gives touch scrolling back to the queue list, which a removal
    /// hold turns off.
    /// </summary>
    public void ClearHoldMouseInfo() {
        troopMouseOver = null;
        removeTroopIdMouseOver = -1;
        m_queuedList.touchScroll = true;
    }
    #region token events

    /// <summary>
    /// The click that follows a fired hold repeat is consumed here, so the hold's last purchase
    /// isn't followed by one more.
    /// </summary>
    private void AddTroopCallback(IUIObject obj) {
        if (ignoreOneBuyClick) {
            ignoreOneBuyClick = false;
            return;
        }
        TroopStats baseStats = obj.Data as TroopStats;
        // Stats are fetched again from WorldStats by type, instead of using the object attached to
        // the button.
        TroopStats metricStats = WorldStats.GetInstance().GetTroopStats(baseStats.GetType());
        TryToBuy(metricStats);
    }

    /// <summary>
    /// Checks run in order: queue capacity, then tavern level against unlock order, then the insert
    /// into the queue; an insert that fails leads to a currency purchase offer. Error notices are
    /// suppressed during the tutorial. Any outcome other than a purchase ends the hold so it stops
    /// retrying, and the currency label is refreshed in every case.
    /// </summary>
    private void TryToBuy(SOLNOZO.Model.TroopStats stats) {
        bool bought = false;
        if (m_parentPanel.CurrentBuilding.GetTrainingQueueSpaceUsage() + stats.GetSize() > m_parentPanel.CurrentBuilding.GetCapacity()) {
			if (!GameManager.GetPlayerData().IsInTutorial()) {
				GameObject.Find("Notification").GetComponent<NotificationPanel>().AddText("{notification_queuefull}", NotificationPanel.NotificationType.Error);
			}
        } else if (m_parentPanel.CurrentBuilding.GetLevel() < stats.GetUnlockOrder()) {
			if (!GameManager.GetPlayerData().IsInTutorial()) {
            	GameObject.Find("Notification").GetComponent<NotificationPanel>().AddText("{notification_cantrecruityet}", NotificationPanel.NotificationType.Error);
			}
        } else if (GameManager.GetPlayerData().InsertTroopInTrainingQueue(m_parentPanel.CurrentBuilding, stats.GetType(), false)) {
            // Advances the tutorial when a troop is queued during it.
            if (GameManager.GetPlayerData().IsInTutorial() && GameManager.Instance.TutorialEngine != null) {
                GameManager.Instance.TutorialEngine.UnitQueuedTraining();
            }
            UpdateTrainingQueue();
            bought = true;
        } else {
            ProposeToBuyCurrency(stats);
        }
        if (!bought) {
            ClearHoldMouseInfo();
        }
        UpdateCurrencyLeftLabel();
    }

    /// <summary>
    /// Closes the panel and starts a transaction in the tavern's currency for this troop's training
    /// cost. The troop is kept in troopToBuy for the retry.
    /// </summary>
    public void ProposeToBuyCurrency(TroopStats stats) {
        m_parentPanel.Close();
        troopToBuy = stats;
        TransactionsHelper.StartTransaction(isNectarTavern ? ShopStats.Currency.Nectar : ShopStats.Currency.Beer, GameManager.GetPlayerData().GetTroopUpgrade(stats.GetType()).GetTrainingCost(), OnTransactionFinishedHandler, null, TransactionsHelper.TransactionType.Currencies);
    }

    /// <summary>
    /// Reopens the panel on cancel or success, retries the stored troop only on success, and then
    /// forgets it.
    /// </summary>
    public void OnTransactionFinishedHandler(TransactionsHelper helper) {
        if(helper.Canceled || helper.Success) {
            m_parentPanel.Display(m_parentPanel.CurrentBuilding, m_parentPanel.Restrictions);
        }
        if (helper.Success) {
            TryToBuy(troopToBuy);
        }
        troopToBuy = null;
    }

    /// <summary>
    /// Ignored during the tutorial. Otherwise it closes the panel without resetting it and opens
    /// the troop info popup for the type carried in the button's Data.
    /// </summary>
    private void OnInfoButton(IUIObject obj) {
        if (GameManager.GetPlayerData().IsInTutorial()) {
            return;
        }
        m_parentPanel.CloseWithoutResetting();
        TroopInfoPopupBehaviour troopInfoScript = GenericPopupBehaviour.GetPopup("Troop Info Panel").GetComponent<TroopInfoPopupBehaviour>();
        troopInfoScript.Display((int)obj.Data);
    }

    /// <summary>
    /// Ends the hold once the held id is no longer in the building's queue, so repeats stop when
    /// the last one is gone.
    /// </summary>
    private void RemoveTroopHolding(int troopType) {
        if (!m_parentPanel.CurrentBuilding.IsTroopInTrainingQueue(removeTroopIdMouseOver)) {
            ClearHoldMouseInfo();
            return;
        }
        RemoveTroop(troopType);
    }
    /// <summary>
    /// Removes one queued troop through the player data, then refreshes the queue and the currency
    /// label, since removal changes the balance shown.
    /// </summary>
    private void RemoveTroop(int troopType) {
		GameManager.GetPlayerData().RemoveTroopInTrainingQueue(m_parentPanel.CurrentBuilding, troopType);
        UpdateTrainingQueue();  
        UpdateCurrencyLeftLabel();
    }

    /// <summary>
    /// Swallows the click after a removal hold, as AddTroopCallback does for purchases.
    /// </summary>
    private void RemoveTroopCallback(IUIObject obj) {
        if (ignoreOneBuyClick) {
            ignoreOneBuyClick = false;
            return;
        }
        int troopType = (int)((UIButton)obj).data;
        RemoveTroop(troopType);
    }

    /// <summary>
    /// Reads this tavern's templates; a missing or null entry is treated as an empty list. When
    /// templates are unavailable, every button and lock is hidden. Otherwise slot i is filled if i
    /// is below the template count. With 2 templates and 3 slots, slots 0 and 1 are initialised and
    /// slot 2 is inactive with its lock shown.
    /// </summary>
    private void RefreshTemplate() {
        Player player = GameManager.GetPlayerData();
        int tavernID = m_parentPanel.CurrentTavernId;
        var allTemplates = player.ArmyTemplates.ContainsKey(tavernID) ?
            player.ArmyTemplates[tavernID] : new List<ArmyTemplate>();
        if (allTemplates == null)
            allTemplates = new List<ArmyTemplate>();
        if (!m_parentPanel.IsTemplateAvailable) {
            m_templateNotAvailable.SetActive(true);
            m_templateDetails.SetActive(false);
            m_templateInfo.SetActive(false);
            foreach(var button in m_templateButtons) {
                button.gameObject.SetActive(false);
            }
            foreach(var lockObj in m_templateLocks) {
                lockObj.SetActive(false);
            }
        } else {
            m_templateNotAvailable.SetActive(false);
            m_templateDetails.SetActive(true);
            m_templateInfo.SetActive(true);
            foreach(var button in m_templateButtons) {
                button.gameObject.SetActive(true);
            }
            for(int i = 0; i < m_templateLocks.Length; ++i) {
                bool isAvailable = i < allTemplates.Count;
                // A negative template cost marks the slot as NoSpace; ApplyTemplate treats the
                // same sign as having no room.
                bool canAfford = player.GetTemplateCost(m_parentPanel.CurrentBuilding, i) >= 0;
                if (isAvailable) {
                    m_templateButtons[i].Init(allTemplates[i]);
                }
                m_templateButtons[i].SetState(isAvailable ? (
                    canAfford ?
                        ArmyTemplateButton.State.Active :
                        ArmyTemplateButton.State.NoSpace) :
                    ArmyTemplateButton.State.Inactive);
                m_templateLocks[i].SetActive(!isAvailable);
            }
        }
    }

    /// <summary>
    /// The price comes from the total remaining training time. When a confirmation is needed, a
    /// short gem balance opens a gem transaction, and otherwise a confirmation popup leads to
    /// OnAccelerationConfirm. Without a confirmation, the coroutine runs directly and handles a
    /// short balance itself.
    /// </summary>
    private void OnBuyInstantTrainings(IUIObject obj) {
        int price = WorldStats.GetPriceForAccelerationInSeconds(m_parentPanel.CurrentBuilding.GetTotalTrainingTimeLeftInSeconds());
        if(GameManager.Instance.ShouldDisplayGemSpendingConfirmation(price)) {
            if (price > GameManager.GetPlayerData().GetHardCurrency()) {
                m_parentPanel.Close();
                TransactionsHelper.StartTransaction(ShopStats.Currency.Gems, price, OnTransactionGemsFinishedHandler, null, TransactionsHelper.TransactionType.Currencies);
            } else {
                NewConfirmationPopupBehaviour confirmationPanel = GenericPopupBehaviour.GetPopupWithoutActivation("NewConfirmationPanel").GetComponent<NewConfirmationPopupBehaviour>();
                string title = "{newconfirm_title}";
                string description = "{newconfirm_troop_text}";
                EZValueChangedDelegate callback = OnAccelerationConfirm;
                bool hasCancel = true;
                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                // Fills the $amount placeholder of the confirmation text with the gem price.
                dictionary.Add("$amount", price.ToString());
                confirmationPanel.Display(title, description, callback, null, hasCancel, dictionary);
            }
        } else if (gameObject.activeSelf) {
            this.StartSecureCoroutine(BuyInstantTrainingsWithNotification(), null);
        }
    }

    /// <summary>
    /// Mutes the map's training sounds while it runs and posts the deployed notice first, when
    /// acceleration is possible. After two frames it recomputes the time and price, accelerates, or
    /// falls back to a gem transaction, and restores the sound flag on both paths.
    /// </summary>
    private IEnumerator BuyInstantTrainingsWithNotification() {
        var mapManager = ImportantGameObjectHolder.editMapManager;
        Building building = m_parentPanel.CurrentBuilding;
        mapManager.dontPlayTrainingSounds = true;
        if (GameManager.GetPlayerData().CanAccelerateTraining(building)) {
            GameObject.Find("Notification").GetComponent<NotificationPanel>().AddText("{notification_troopsdeployed}");
        }
        yield return null;
        yield return null;

        int timeToAccelerate = building.GetTotalTrainingTimeLeftInSeconds();
        int price = WorldStats.GetPriceForAccelerationInSeconds(timeToAccelerate);
        if (!GameManager.GetPlayerData().AccelerateTraining(building)) {
            m_parentPanel.Close();
            TransactionsHelper.StartTransaction(ShopStats.Currency.Gems, price, OnTransactionGemsFinishedHandler, null, TransactionsHelper.TransactionType.Currencies);
        } else {
            SoundManager.Instance.PlaySound(76);
            // The building's stateOnStart is set to Training only for the AccelerateBuilding call
            // and put back to Normal right after it.
            building.stateOnStart = Building.BuildingState.Training;
            GameManager.Instance.AccelerateBuilding(building, timeToAccelerate);
            building.stateOnStart = Building.BuildingState.Normal;
            UpdateTrainingQueue();
        }
        mapManager.dontPlayTrainingSounds = false;
    }

    /// <summary>
    /// Starts the acceleration coroutine only while this page's GameObject is active.
    /// </summary>
    public void OnAccelerationConfirm(IUIObject obj) {
        if(gameObject.activeSelf) {
            this.StartSecureCoroutine(BuyInstantTrainingsWithNotification(), null);
        }
    }

    /// <summary>
    /// Reopens the panel only on cancel; after a successful gem purchase the panel stays closed.
    /// </summary>
    public void OnTransactionGemsFinishedHandler(TransactionsHelper helper) {
        if(helper.Canceled) {
            m_parentPanel.Display(m_parentPanel.CurrentBuilding, m_parentPanel.Restrictions);
        }
    }

    /// <summary>
    /// Same pricing as OnBuyInstantTrainings; Update calls it every frame for the price label.
    /// </summary>
    private int GetCurrentInstantPrice() {
        return WorldStats.GetPriceForAccelerationInSeconds(m_parentPanel.CurrentBuilding.GetTotalTrainingTimeLeftInSeconds());
    }
    #endregion

    /// <summary>
    /// spaceLeft counts boat room minus stored troops, and actualSpaceLeft also subtracts every
    /// queue. For example, capacity 100, stored 70 and queued 40 give 30 and -10, so the label
    /// shows 0 while spaceLeft stays positive. It then picks one of three modes: boats full, empty
    /// queue (tutorial text), or timer and buy button.
    /// </summary>
    private void ActivateGlobalTimeAndPrice() {
        UpdateCurrencyLeftLabel();
        int spaceLeft = GameManager.GetPlayerData().GetTotalBoatsCapacity() - GameManager.GetPlayerData().GetTotalStoredTroopsSpaceUsage();
        int actualSpaceLeft = spaceLeft - GameManager.GetPlayerData().GetTotalTrainingQueueSpaceUsage();
        Building building = m_parentPanel.CurrentBuilding;
        m_boatSpaceLabel.SetText("{training_slots_left}", "$q", (actualSpaceLeft >= 0 ? actualSpaceLeft : 0).ToString());
        // When queue usage exceeds capacity, the usage text is wrapped between STANDARD_YELLOW and
        // Color.white as strings.
        string unitCount = building.GetTrainingQueueSpaceUsage() <= building.GetCapacity() ? building.GetTrainingQueueSpaceUsage().ToString() : WorldStats.STANDARD_YELLOW.ToString() + building.GetTrainingQueueSpaceUsage() + UnityEngine.Color.white;
        m_parentPanel.Title.Text = (isNectarTavern ? "{Nectar Tavern}" : "{Tavern} " + building.tavernIndex)
            + " (" + unitCount +"/" + building.GetCapacity() + ")";
        

        if (spaceLeft <= 0) {
            m_messageFrame.gameObject.SetActive(true);
            m_messageFrame.transform.Find("Message Label").GetComponent<SpriteText>().Text = "{training_boats_are_full}";
            m_globalTimeLeftLabel.gameObject.SetActive(false);
            m_buyButton.gameObject.SetActive(false);
            m_tutorialLabel.gameObject.SetActive(false);
        } else if (m_queuedList.Count == 0) {
            m_messageFrame.gameObject.SetActive(false);
            m_globalTimeLeftLabel.gameObject.SetActive(false);
            m_buyButton.gameObject.SetActive(false);
            m_tutorialLabel.gameObject.SetActive(true);
        } else {
            m_messageFrame.gameObject.SetActive(false);
            m_globalTimeLeftLabel.gameObject.SetActive(true);
            m_buyButton.gameObject.SetActive(true);
            m_tutorialLabel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The button's Data is the template index set in Start.
    /// </summary>
    public void OnApplyTemplateButton(IUIObject obj) {
        ApplyTemplate((int)obj.Data);
    }

    /// <summary>
    /// Checks run in order: an empty template gives a notice; a non-negative and affordable cost
    /// applies it; an unaffordable cost offers currency. Otherwise the no-space window opens. For
    /// example, a cost of -1 counts as affordable against any balance of zero or more, so it
    /// reaches the no-space window.
    /// </summary>
    public void ApplyTemplate(int i) {
        Player player = GameManager.GetPlayerData();
        int cost = player.GetTemplateCost(m_parentPanel.CurrentBuilding, i);
        bool hasStock = cost >= 0;
        bool hasEnoughCurrency = cost <= (isNectarTavern ? player.GetNectar() : player.GetBeer());
        if(player.IsTemplateEmpty(m_parentPanel.CurrentBuilding, i)) {
            ImportantGameObjectHolder.notificationPanel.AddText("{notification_templateempty}");
        }
        else if(hasStock && hasEnoughCurrency) {
            player.ApplyTemplate(m_parentPanel.CurrentBuilding, i);
            UpdateTrainingQueue();
            RefreshTemplate();
        } else if(!hasEnoughCurrency) {
            ProposeToBuyCurrency(i, cost);
        } else if (gameObject.activeSelf) {
            OpenNoSpaceWindow();
        }
    }

    /// <summary>
    /// Closes the panel and starts a tavern-currency transaction for the template cost. The index
    /// is kept in m_templateToBuy for the retry.
    /// </summary>
    public void ProposeToBuyCurrency(int templateId, int templateCost) {
        m_parentPanel.Close();
        m_templateToBuy = templateId;
        TransactionsHelper.StartTransaction(isNectarTavern ? ShopStats.Currency.Nectar : ShopStats.Currency.Beer, templateCost, OnArmyTemplateTransactionFinishedHandler, null, TransactionsHelper.TransactionType.Currencies);
    }

    /// <summary>
    /// Reopens the panel on cancel or success, or when no template is pending, and applies the
    /// pending template only on success. The pending index is then reset to -1.
    /// </summary>
    public void OnArmyTemplateTransactionFinishedHandler(TransactionsHelper helper) {
        if(helper.Canceled || helper.Success || m_templateToBuy < 0) {
            m_parentPanel.Display(m_parentPanel.CurrentBuilding);
        }
        
        if (helper.Success) {
            ApplyTemplate(m_templateToBuy);
        }
        
        m_templateToBuy = -1;
    }

    public void ShowTemplateInfo() {
        DetailsPopupBehaviour.DisplayDetails("{tavern_template_help_recruit}", false);
    }

    /// <summary>
    /// Hides the queue list while the window is shown, and darkens the background behind it.
    /// </summary>
    private void OpenNoSpaceWindow() {
        m_noSpaceWindow.BringIn();
        m_queuedList.gameObject.SetActive(false);
        MapManager.FadeBlackBackground(-1, 0.6f, 0.2f, -3.7f);
    }

    /// <summary>
    /// Reverses OpenNoSpaceWindow: dismisses the window, shows the list again and fades the
    /// background with a different depth value.
    /// </summary>
    void CloseNoSpaceWindow()
    {
        m_noSpaceWindow.Dismiss();
        m_queuedList.gameObject.SetActive(true);
        MapManager.FadeBlackBackground(-1, 0.6f, 0.2f, -1.7f);
    }

    /// <summary>
    /// Per frame: refreshes the first queue row, the total-time label and the instant-price
    /// controls, then runs the holds. A hold fires first after 0.5 s. The timer is then rewound to
    /// 0.4 for purchases (a repeat every 0.1 s) or to 0.45 for removals (every 0.05 s).
    /// </summary>
    private void Update() {
        Building building = m_parentPanel.CurrentBuilding;
        if (m_queuedList.gameObject.activeSelf && m_queuedList.Count > 0) {
            m_queuedList.GetItem(0).gameObject.GetComponent<QueuedTroopItemBehaviour>().UpdateTimeLeft(building);
            if (building.GetState() == SOLNOZO.Model.Building.BuildingState.TrainingPaused) {
                m_globalTimeLeftLabel.Text = "{training_boats_full}";
                // Character sizes are set only when they differ, to avoid resizing the text every
                // frame.
                if (m_globalTimeLeftLabel.characterSize != 30f) {
                    m_globalTimeLeftLabel.SetCharacterSize(30f);
                }
            } else {
                m_globalTimeLeftLabel.Text = SOLNOZO.Model.WorldStats.ConvertSecondsToString(building.GetTotalTrainingTimeLeftInSeconds());
                if (m_globalTimeLeftLabel.characterSize != 40.4f) {
                    m_globalTimeLeftLabel.SetCharacterSize(40.4f);
                }
            }
            m_instantPriceLabel.Text = GetCurrentInstantPrice() + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Gems);
            // When the whole queue can't be accelerated, the price is greyed, the button is
            // disabled and the won't-fit text is shown.
            if (!GameManager.GetPlayerData().IsAccelerateTrainingAvailable(building)) {
                m_instantPriceLabel.Color = new Color(0.7f, 0.7f, 0.7f, 0.8f);
                m_buyButton.controlIsEnabled = false;
                m_trainAllNowLabel.Text = "{training_wont_fit}";
                if (m_trainAllNowLabel.characterSize != 18f) {
                    m_trainAllNowLabel.SetCharacterSize(18f);
                }
            } else {
                m_instantPriceLabel.Color = new Color(1f, 1f, 1f, 1f);
                m_buyButton.controlIsEnabled = true;
                m_trainAllNowLabel.Text = "{training_train_all}";
                if (m_trainAllNowLabel.characterSize != 20.9f) {
                    m_trainAllNowLabel.SetCharacterSize(20.9f);
                }
            }
        }
        // A removal hold is dropped once the list has scrolled past the threshold since the press,
        // so dragging the list doesn't delete troops.
        if (removeTroopIdMouseOver != -1 && Mathf.Abs(xListPos - m_queuedList.ScrollPosition) > 0.025f) {
            removeTroopIdMouseOver = -1;
        }
        if (troopMouseOver != null) {
            timerToBuyTroops += Time.deltaTime;           
            if (timerToBuyTroops >= 0.5f) {
                ignoreOneBuyClick = true;
                TryToBuy(troopMouseOver);
                timerToBuyTroops = 0.4f;
            }
        }
        if (removeTroopIdMouseOver != -1) {
            timerToBuyTroops += Time.deltaTime;
            if (timerToBuyTroops >= 0.5f) {
                ignoreOneBuyClick = true;
                RemoveTroopHolding(removeTroopIdMouseOver);
                timerToBuyTroops = 0.45f;
                // Touch scrolling stays off during repeated removal until ClearHoldMouseInfo turns
                // it back on.
                m_queuedList.touchScroll = false;
            }
        }
    }
}
