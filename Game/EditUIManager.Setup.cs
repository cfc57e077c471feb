/*
 * Builds the edit-mode HUD. Start looks up the widgets of the top and bottom panels by child name,
 * points their buttons at this component, creates two button holder panels, records the building
 * name label positions and hooks the resize and full-screen events. CreateMapManager instantiates
 * a map manager for the map type, but only when none exists yet. Init then binds the HUD to a
 * Player by subscribing to its bonus, upgrade and online bonus callbacks and refreshing the shown
 * values. InitButtonsPerType fills the table that maps each building type to the action button
 * prefabs offered for it. All widget lookups go by hierarchy names, so renaming a child in the
 * scene stops the matching lookup.
 */
using System;

using SOLNOZO.Model;
using UnityEngine;

public partial class EditUIManager : MonoBehaviour
{
    /// <summary>
    /// Mirrors continuousPuting on the architect-mode button: green with the {on} key when it is
    /// set, the normal colour with {off} otherwise. Does nothing while the button reference is
    /// null.
    /// </summary>
    public void ContinuousPuttingButtonRefresh()
    {
        if (AMContinuousPuttingButton != null)
        {
            AMContinuousPuttingButton.Color = !continuousPuting ? m_buttonColorNormal : m_buttonColorGreen;
            AMContinuousPuttingButton.Text = continuousPuting ? "{on}" : "{off}";
        }
    }

    /// <summary>
    /// Runs the panel lookups, creates the button holders and subscriptions, and starts the
    /// coroutine that waits before opening the notification popup. Player-bound wiring is left to
    /// Init.
    /// </summary>
    public void Start()
    {
        if (AMSelectRowButton != null)
        {
            // The flip button, the remove-mode label and the continuous-putting label are only set
            // up when the select-row button exists. Each of these buttons calls its method on this
            // component.
            AMSelectRowButton.scriptWithMethodToInvoke = this;

            if (AMFlipRowButton != null)
            {
                AMFlipRowButton.scriptWithMethodToInvoke = this;
                // On mobile devices the flip button's label is replaced with the {flip}
                // localisation key.
                if(Device.IsMobile())
                {
                    AMFlipRowButton.Text = "{flip}";
                }
            }
            // Brings both toggle labels in line with the current isRemoveMode and continuousPuting
            // values.
            RemoveModeButtonRefresh();
            ContinuousPuttingButtonRefresh();
        }

        // These lookups must run before the lines below that use what they find: NotificationStamp
        // comes from the bottom panel and RubyProgressBar from the top panel.
        SetupTopUIPanelInformation();
        SetupBottomUIPanelInformation();
        NotificationStamp.SetActive(false);

        // Both holders come from the same prefab and are parented under the scene object named
        // UIManager. The secondary one sits 95 units above the primary one (-155 against -250).
        ButtonHolder = (Instantiate(ButtonHolderPrefab) as GameObject).GetComponent<UIPanel>();
        ButtonHolder.transform.parent = GameObject.Find("UIManager").transform;
        ButtonHolder.transform.localPosition = new Vector3(32.0f, -250.0f, 0.0f);

        SecondaryButtonHolder = (Instantiate(ButtonHolderPrefab) as GameObject).GetComponent<UIPanel>();
        SecondaryButtonHolder.transform.parent = GameObject.Find("UIManager").transform;
        SecondaryButtonHolder.transform.localPosition = new Vector3(32.0f, -155.0f, 0.0f);

        // The secondary name position is 100 units above the label's current position, and the
        // boost offset adds a further 50 units on y.
        m_buildingNamePositionPrimary = BuildingNameLabel.transform.localPosition;
        m_buildingNamePositionSecondary = m_buildingNamePositionPrimary + new Vector3(0.0f, 100.0f, 0.0f);
        m_buildingNamePositionSecondaryBoostOffset = new Vector3(0.0f, 50.0f, 0.0f);

        ActivateOnlineBonusShine(false);
        ShowTroopRequestsStamp(false);
        nextUIUpdateTimestamp = 0;
        nextWarScoreUpdateTimestamp = 0;

        // ResizeGuard must be on this same GameObject, or the subscription line throws. After
        // that, AlignUI runs on every resize and FullScreenChangeEevent on every full-screen
        // switch.
        ResizeGuard resizeHandler = gameObject.GetComponent<ResizeGuard>();
        resizeHandler.OnResize += AlignUI;
        Device.FullScreenChangedEvent += FullScreenChangeEevent;

        // When gems are waiting to be animated, the bar first shows the total minus those gems and
        // minus the uncollected gems. For example, a total of 500, 100 to animate and 20
        // uncollected shows "380".
        if (GameManager.GetPlayerData() != null && GameManager.GetPlayerData().gemsToAnimateOnStart > 0)
        {
            RubyProgressBar.Text = "" + (GameManager.GetPlayerData().gemsTotalWithEventGift - GameManager.GetPlayerData().gemsToAnimateOnStart - GameManager.GetPlayerData().GetUncollectedGems());
        }

        // The coroutine re-checks once a second, so it is started here and does not block Start.
        this.StartSecureCoroutine(DisplayUberInfoPopupAtStart());

        // The zoom buttons are searched under AMRightButtons and hidden; a missing child is
        // skipped.
        AMZoomIn = AMRightButtons.transform.FindChild("ZoomIn");
        if (AMZoomIn != null)
        {
           AMZoomIn.gameObject.SetActive(false);
        }

        AMZoomOut = AMRightButtons.transform.FindChild("ZoomOut");
        if (AMZoomOut != null)
        {
            AMZoomOut.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Creates the shared edit map manager only once; later calls do nothing while
    /// ImportantGameObjectHolder.editMapManager is set, whatever mapType they pass.
    /// </summary>
    public void CreateMapManager(int mapType)
    {
        if (ImportantGameObjectHolder.editMapManager == null)
        {
            switch (mapType)
            {
                case MapType.Undead:
                    ImportantGameObjectHolder.editMapManager = (Instantiate(UndeadMapManager) as GameObject).GetComponent<EditMapManager>();
                    break;
                case MapType.Viking:
                // Any map type other than Undead, including unknown values, gets the Viking map
                // manager.
                default:
                    ImportantGameObjectHolder.editMapManager = (Instantiate(VikingsMapManager) as GameObject).GetComponent<EditMapManager>();
                    break;
            }
            // Parenting under this UI manager's transform keeps the map manager inside the same
            // hierarchy.
            ImportantGameObjectHolder.editMapManager.transform.parent = transform;
        }
    }

    /// <summary>
    /// Binds the HUD to a player. It fills the building button table, refreshes the shown values
    /// and subscribes to the player's events.
    /// </summary>
    public void Init(Player playerData)
    {
        InitButtonsPerType();
        UpdatePlayerData();

        // These are additive event subscriptions, so calling Init twice with the same Player runs
        // each handler twice per event.
        playerData.BonusClaimedEvent += UpdatePlayerData;
        playerData.BuildingUpgradeCommencedEvent += OnBuildingUpgradeCommenced;

        // These invoke targets match the ones SetupBottomUIPanelInformation assigns to the same
        // buttons.
        OrganizeButton.scriptWithMethodToInvoke = this;
        GuildButton.scriptWithMethodToInvoke = this;
        LeaguesButton.scriptWithMethodToInvoke = this;

        UpdateExperienceProgressBar();

        // The achievement button is only hidden here, during the tutorial; nothing in this method
        // shows it again.
        if (GameManager.GetPlayerData().IsInTutorial()) AchievementButton.gameObject.SetActive(false);

        // The nectar entry is added to the top panel only once the player has a positive nectar
        // capacity. The call goes to the EditUIManager found on this GameObject.
        if (GameManager.GetPlayerData().GetNectarCapacity() > 0)
        {
            this.GetComponent<EditUIManager>().AddNectarToTopUIPanel(false);
        }

        RefreshNumberOfBuildingsToBuy();

        // This is an assignment, not a subscription, so it replaces any earlier online bonus
        // callback. UpdateOnlineBonus is called after it so the new callback can receive the
        // update.
        playerData.OnOnlineBonusUpdate = StartNewBonusCountdown;
        playerData.UpdateOnlineBonus();
    }

    /// <summary>
    /// The fill is experience gained within the level divided by experience needed for the next
    /// level, computed as a float. For example, 300 of 1200 gives 0.25, and the label shows the
    /// remaining 900 formatted with AddSpacesForBigNumbers.
    /// </summary>
    public void UpdateExperienceProgressBar()
    {
        Player playerData = GameManager.GetPlayerData();
        ExperienceProgressBar.Value = playerData.GetSubstractedExp() / (float)playerData.GetSubstractedExpForNextLevel();
        ExperienceProgressBar.Text = SOLNOZO.Model.WorldStats.AddSpacesForBigNumbers((playerData.GetSubstractedExpForNextLevel() - playerData.GetSubstractedExp()).ToString());
    }

    /// <summary>
    /// Caches the widgets of the top panel and registers this component as the target of its
    /// buttons.
    /// </summary>
    private void SetupTopUIPanelInformation()
    {
        // A serialized TopUIPanel reference wins; otherwise the panel is found in the scene by
        // name.
        if (TopUIPanel == null) TopUIPanel = GameObject.Find("Top UI Panel");

        TopUIPanelBehaviour topUIPanelScript = TopUIPanel.GetComponent<TopUIPanelBehaviour>();

        // Progress bars
        GameObject resourcePanel = topUIPanelScript.ResourcePanel;
        BeerProgressBar = resourcePanel.transform.FindChild("BeerProgressBar").gameObject.GetComponent<UIProgressBar>();
        GoldProgressBar = resourcePanel.transform.FindChild("GoldProgressBar").gameObject.GetComponent<UIProgressBar>();
        NectarProgressBar = resourcePanel.transform.FindChild("NectarProgressBar").gameObject.GetComponent<UIProgressBar>();
        // The gems bar is looked up under the name GemsProgressBar but stored as RubyProgressBar.
        RubyProgressBar = resourcePanel.transform.FindChild("GemsProgressBar").gameObject.GetComponent<UIProgressBar>();

        BeerProgressBarMax = BeerProgressBar.transform.FindChild("PlayerBeerMaxLabel").gameObject.GetComponent<SpriteText>();
        GoldProgressBarMax = GoldProgressBar.transform.FindChild("PlayerGoldMaxLabel").gameObject.GetComponent<SpriteText>();
        NectarProgressBarMax = NectarProgressBar.transform.FindChild("PlayerNectarMaxLabel").gameObject.GetComponent<SpriteText>();

        // The war, protection and worker widgets all live under CenteredResourcesPanel inside the
        // resource panel.
        TopCenterUIPanel = resourcePanel.transform.Find("CenteredResourcesPanel").gameObject;

        AtWarBackground = TopCenterUIPanel.transform.FindChild("AtWarBackground").gameObject;
        AtWarGuildEmblem = AtWarBackground.transform.FindChild("PlaceholderSprite").gameObject.GetComponent<PackedSprite>();
        ProtectionLabel = TopCenterUIPanel.transform.FindChild("ProtectionBar").transform.FindChild("PlayerProtectionLabel").gameObject.GetComponent<SpriteText>();
        WorkersLabel = TopCenterUIPanel.transform.FindChild("WorkerBar").transform.FindChild("WorkerNumberLabel").gameObject.GetComponent<SpriteText>();

        // Each of these buttons calls its method on this component, including the add-currency
        // buttons of all four resource bars and of the protection and worker bars.
        AtWarBackground.transform.FindChild("Details").gameObject.GetComponent<UIButton>().scriptWithMethodToInvoke = this;

        BeerProgressBar.transform.FindChild("AddCurrencyButton").gameObject.GetComponent<UIButton>().scriptWithMethodToInvoke = this;
        GoldProgressBar.transform.FindChild("AddCurrencyButton").gameObject.GetComponent<UIButton>().scriptWithMethodToInvoke = this;
        NectarProgressBar.transform.FindChild("AddCurrencyButton").gameObject.GetComponent<UIButton>().scriptWithMethodToInvoke = this;
        RubyProgressBar.transform.FindChild("AddCurrencyButton").gameObject.GetComponent<UIButton>().scriptWithMethodToInvoke = this;

        TopCenterUIPanel.transform.FindChild("ProtectionBar").transform.FindChild("AddCurrencyButton").gameObject.GetComponent<UIButton>().scriptWithMethodToInvoke = this;
        TopCenterUIPanel.transform.FindChild("WorkerBar").transform.FindChild("AddCurrencyButton").gameObject.GetComponent<UIButton>().scriptWithMethodToInvoke = this;

        //Stacked top UI personal part
        Transform personalPart = topUIPanelScript.transform.Find("BackgroundPersonal");

        // The child names used here, including their spelling, must match the hierarchy exactly.
        ExperienceProgressBar = personalPart.Find("ExpierienceProgressBar").GetComponent<UIProgressBar>();
        PlayerLabel = ExperienceProgressBar.transform.Find("PlayerLabel").GetComponent<SpriteText>();
        Level = ExperienceProgressBar.transform.Find("PlayerLevelLabel").GetComponent<SpriteText>();

        CrownsLabel = personalPart.Find("CrownsProgressBar").transform.Find("PlayerCrownsLabel").GetComponent<SpriteText>();

        Transform offerButtons = personalPart.Find("OfferButtons");
        // Each offer entry is stored at the index of its own SideOfferButton value.
        // GetSideOfferButton searches by the stored sideButton field, not by index.
        SideOfferButtonList = new SideOfferButtonObject[9];
        SideOfferButtonList[(int)SideOfferButton.OfferHouse] = new SideOfferButtonObject() { go = offerButtons.Find("SpecialOfferButton").gameObject, sideButton = SideOfferButton.OfferHouse };
        SideOfferButtonList[(int)SideOfferButton.OfferSale] = new SideOfferButtonObject() { go = offerButtons.Find("SpecialOfferButtonSale").gameObject, sideButton = SideOfferButton.OfferSale };
        SideOfferButtonList[(int)SideOfferButton.OfferLoki] = new SideOfferButtonObject() { go = offerButtons.Find("SpecialOfferButtonLoki").gameObject, sideButton = SideOfferButton.OfferLoki };

        SideOfferButtonList[(int)SideOfferButton.OfferBeer] = new SideOfferButtonObject() { go = offerButtons.Find("BeerOfferButtonSale").gameObject, sideButton = SideOfferButton.OfferBeer };
        SideOfferButtonList[(int)SideOfferButton.OfferGold] = new SideOfferButtonObject() { go = offerButtons.Find("GoldOfferButtonSale").gameObject, sideButton = SideOfferButton.OfferGold };
        SideOfferButtonList[(int)SideOfferButton.OfferNectar] = new SideOfferButtonObject() { go = offerButtons.Find("NectarOfferButtonSale").gameObject, sideButton = SideOfferButton.OfferNectar };

        SideOfferButtonList[(int)SideOfferButton.OfferMasterCrafting] = new SideOfferButtonObject() { go = offerButtons.Find("MasterCraftingOfferButtonSale").gameObject, sideButton = SideOfferButton.OfferMasterCrafting };
        SideOfferButtonList[(int)SideOfferButton.OfferMasterArtifactCrafting] = new SideOfferButtonObject() { go = offerButtons.Find("MasterArtifactCraftingOfferButtonSale").gameObject, sideButton = SideOfferButton.OfferMasterArtifactCrafting };

        Transform activityButtons = personalPart.Find("ActivitiesButtons");
        // Activity entries are indexed by SideActivityButton. The ActivitiesButton entry is placed
        // at None's index but does not set its sideButton field.
        SideActivityButtonList = new SideButtonActivityObject[4];
        SideActivityButtonList[(int)SideActivityButton.EventDiscount] = new SideButtonActivityObject() { go = activityButtons.Find("SpecialEventButtonDiscount").gameObject, sideButton = SideActivityButton.EventDiscount };
        SideActivityButtonList[(int)SideActivityButton.Quest] = new SideButtonActivityObject() { go = activityButtons.Find("QuestButton").gameObject, sideButton = SideActivityButton.Quest };
        SideActivityButtonList[(int)SideActivityButton.EventBattle] = new SideButtonActivityObject() { go = activityButtons.Find("BattleEventButton").gameObject, sideButton = SideActivityButton.EventBattle };
        SideActivityButtonList[(int)SideActivityButton.None] = new SideButtonActivityObject() { go = activityButtons.Find("ActivitiesButton").gameObject };
    }

    /// <summary>
    /// Caches the bottom-left and bottom-right buttons and sets the component and method each one
    /// calls.
    /// </summary>
    private void SetupBottomUIPanelInformation()
    {
        // Left buttons
        Transform leftTransform = BottomUIPanel.transform.Find("ButtonsLeftPanel");
        OrganizeButton = leftTransform.Find("OrganizeButton").GetComponent<UIButton>();
        BuyButton = leftTransform.Find("BuildButton").GetComponent<UIButton>();
        EventsButton = leftTransform.Find("EventsButton").GetComponent<UIButton>();
        OnlineBonusButton = leftTransform.Find("BonusButton").GetComponent<UIButton>();

        OrganizeButton.scriptWithMethodToInvoke = this;
        BuyButton.scriptWithMethodToInvoke = this;
        EventsButton.scriptWithMethodToInvoke = this;
        // The events and online bonus buttons get explicit method names here; the other buttons
        // only get a target.
        EventsButton.methodToInvoke = "OnNotificationButton";
        OnlineBonusButton.scriptWithMethodToInvoke = this;
        OnlineBonusButton.methodToInvoke = "OnOnlineBonusButton";

        m_onlineBonusBar = OnlineBonusButton.transform.Find("Bar").gameObject;
        m_onlineBonusButtonTimeLabel = m_onlineBonusBar.transform.Find("time_text").GetComponent<SpriteText>();
        m_onlineBonusIcon = OnlineBonusButton.transform.Find("Icon").GetComponent<UIPanel>();
        m_onlineBonusShiny = OnlineBonusButton.transform.Find("SkillShining").GetComponent<UIPanel>();

        // The stamp sits under the events button and is what UpdateNotificationStamp shows, hides
        // and labels.
        NotificationStamp = EventsButton.transform.Find("Stamp").gameObject;

        // Right buttons
        Transform rightTransform = BottomUIPanel.transform.Find("ButtonsRightPanel");
        LeaguesButton = rightTransform.Find("HallOfFameButton").GetComponent<UIButton>();
        AttackButton = rightTransform.Find("AttackButton").GetComponent<UIButton>();
        GuildButton = rightTransform.Find("GuildButton").GetComponent<UIButton>();
        CrossPromoButton = rightTransform.Find("CrossPromoButton").GetComponent<UIButton>();
        RedeemCodeButton = rightTransform.Find("RedeemCodeButton").GetComponent<UIButton>();

        LeaguesButton.scriptWithMethodToInvoke = this;
        // The attack button takes whatever editMapManager holds when Start runs. A map manager
        // created after that is not picked up by this button.
        AttackButton.scriptWithMethodToInvoke = ImportantGameObjectHolder.editMapManager;
        GuildButton.scriptWithMethodToInvoke = this;
        CrossPromoButton.scriptWithMethodToInvoke = this;
    }

    /// <summary>
    /// Fills the lookup from building type to the button prefabs offered for that type.
    /// </summary>
    private void InitButtonsPerType()
    {
        // The table is a jagged array sized by MAX_TYPE_OF_BUILDING. Building types without a line
        // below keep a null entry.
        buttonsPerType = new GameObject[(int)Building.BUILDING_TYPE.MAX_TYPE_OF_BUILDING][];

        buttonsPerType[(int)Building.BUILDING_TYPE.HABITAT_LEVEL0] = new GameObject[3] { InfoButtonPrefab, UpgradeButtonPrefab, MailButtonPrefab };

        buttonsPerType[(int)Building.BUILDING_TYPE.RESOURCE_1] = new GameObject[3] { InfoButtonPrefab, UpgradeButtonPrefab, CollectGoldButtonPrefab };
        buttonsPerType[(int)Building.BUILDING_TYPE.RESOURCE_2] = new GameObject[3] { InfoButtonPrefab, UpgradeButtonPrefab, CollectBeerButtonPrefab };
        buttonsPerType[(int)Building.BUILDING_TYPE.RESOURCE_3] = new GameObject[3] { InfoButtonPrefab, UpgradeButtonPrefab, CollectNectarButtonPrefab };

        buttonsPerType[(int)Building.BUILDING_TYPE.RESOURCE_1_UPGRADE] = new GameObject[2] { InfoButtonPrefab, UpgradeButtonPrefab };
        buttonsPerType[(int)Building.BUILDING_TYPE.RESOURCE_2_UPGRADE] = new GameObject[2] { InfoButtonPrefab, UpgradeButtonPrefab };
        buttonsPerType[(int)Building.BUILDING_TYPE.RESOURCE_3_UPGRADE] = new GameObject[2] { InfoButtonPrefab, UpgradeButtonPrefab };

        buttonsPerType[(int)Building.BUILDING_TYPE.ARMY_CAMP] = new GameObject[3] { InfoButtonPrefab, UpgradeButtonPrefab, TrainButtonPrefab };
        buttonsPerType[(int)Building.BUILDING_TYPE.ARMY_CAMP_UPGRADE] = new GameObject[2] { UpgradeButtonPrefab, TroopButtonPrefab };
        buttonsPerType[(int)Building.BUILDING_TYPE.ARMY_CAMP_EXTERNAL] = new GameObject[1] { InfoButtonPrefab };

        buttonsPerType[(int)Building.BUILDING_TYPE.WALL] = new GameObject[3] { InfoButtonPrefab, UpgradeButtonPrefab, SelectRowOfWallPrefab };
        buttonsPerType[(int)Building.BUILDING_TYPE.WALL_UPGRADE] = new GameObject[2] { InfoButtonPrefab, UpgradeButtonPrefab };

        buttonsPerType[(int)Building.BUILDING_TYPE.TOWER_HEAVY] = new GameObject[2] { InfoButtonPrefab, UpgradeButtonPrefab };
        buttonsPerType[(int)Building.BUILDING_TYPE.TOWER_HEAVY_UPGRADE] = new GameObject[2] { InfoButtonPrefab, UpgradeButtonPrefab };

        buttonsPerType[(int)Building.BUILDING_TYPE.TOWER2] = new GameObject[2] { InfoButtonPrefab, UpgradeButtonPrefab };
        buttonsPerType[(int)Building.BUILDING_TYPE.TOWER2_UPGRADE] = new GameObject[2] { InfoButtonPrefab, UpgradeButtonPrefab };

        buttonsPerType[(int)Building.BUILDING_TYPE.TRAP_FIRE] = new GameObject[1] { DeleteButtonPrefab };

        buttonsPerType[(int)Building.BUILDING_TYPE.RADAR] = new GameObject[4] { InfoButtonPrefab, UpgradeButtonPrefab, ImproveButtonPrefab, ShowImprovesButtonPrefab };
        buttonsPerType[(int)Building.BUILDING_TYPE.ARTILLERY_TOWER] = new GameObject[1] { DeleteButtonPrefab };
        buttonsPerType[(int)Building.BUILDING_TYPE.MORTAR] = new GameObject[1] { DeleteButtonPrefab };
        buttonsPerType[(int)Building.BUILDING_TYPE.EBOLA_TOWER] = new GameObject[1] { DeleteButtonPrefab };

        buttonsPerType[(int)Building.BUILDING_TYPE.BLACK_SMITH] = new GameObject[3] { InfoButtonPrefab, UpgradeButtonPrefab, RearmMenuButtonPrefab };

        buttonsPerType[(int)Building.BUILDING_TYPE.COMMANDCENTER] = new GameObject[3] { InfoButtonPrefab, UpgradeButtonPrefab, RearmMenuButtonPrefab };

        buttonsPerType[(int)Building.BUILDING_TYPE.TOWNHALL] = new GameObject[1] { InfoButtonPrefab };

        buttonsPerType[(int)Building.BUILDING_TYPE.WORKER_LODGE] = new GameObject[3] { RepairButtonPrefab, TroopButtonPrefab, GuildButtonPrefab };
        buttonsPerType[(int)Building.BUILDING_TYPE.WORKER_LODGE_UPGRADE] = new GameObject[2] { InfoButtonPrefab, UpgradeButtonPrefab };

        buttonsPerType[(int)Building.BUILDING_TYPE.FREYA_FARM] = new GameObject[3] { InfoButtonPrefab, UpgradeButtonPrefab, RearmMenuButtonPrefab };
        buttonsPerType[(int)Building.BUILDING_TYPE.GATE_BUILDING] = new GameObject[3] { InfoButtonPrefab, UpgradeButtonPrefab, RearmMenuButtonPrefab };

        buttonsPerType[(int)Building.BUILDING_TYPE.RADAR_GIANT] = new GameObject[3] { InfoButtonPrefab, UpgradeButtonPrefab, RearmMenuButtonPrefab };

        buttonsPerType[(int)Building.BUILDING_TYPE.GUILD_HALL] = new GameObject[2] { InfoButtonPrefab, UpgradeButtonPrefab };

        buttonsPerType[(int)Building.BUILDING_TYPE.VALHALLA] = new GameObject[3] { CraftButtonPrefab, TrainHeroButtonPrefab, HeroButtonPrefab };

        buttonsPerType[(int)Building.BUILDING_TYPE.BEER_TAP] = new GameObject[2] { UpgradeButtonPrefab, AsgardButtonPrefab };

        buttonsPerType[(int)Building.BUILDING_TYPE.COFFIN] = new GameObject[3] { InfoButtonPrefab, UpgradeButtonPrefab, TrainButtonPrefab };

        buttonsPerType[(int)Building.BUILDING_TYPE.GRAVEYARD] = new GameObject[2] { InfoButtonPrefab, UpgradeButtonPrefab };

        buttonsPerType[(int)Building.BUILDING_TYPE.BRIMSTONE_SILO] = new GameObject[3] { InfoButtonPrefab, UpgradeButtonPrefab, RearmMenuButtonPrefab };

        buttonsPerType[(int)Building.BUILDING_TYPE.ACID_POT] = new GameObject[2] { InfoButtonPrefab, UpgradeButtonPrefab };

        buttonsPerType[(int)Building.BUILDING_TYPE.OBSTACLE] = new GameObject[1] { DeleteButtonPrefab };

        buttonsPerType[(int)Building.BUILDING_TYPE.CRYSTALARIUM] = new GameObject[3] { InfoButtonPrefab, BoostButtonPrefab, UpgradeButtonPrefab };

        buttonsPerType[(int)Building.BUILDING_TYPE.ARTIFACT_FACTORY] = new GameObject[4] { InfoButtonPrefab, CraftButtonPrefab, ArtifactsButtonPrefab, UpgradeButtonPrefab };

        buttonsPerType[(int)Building.BUILDING_TYPE.CATAPULT] = new GameObject[3] { InfoButtonPrefab, UpgradeButtonPrefab, RearmMenuButtonPrefab };

        buttonsPerType[(int)Building.BUILDING_TYPE.TOMB_OF_RESURRECTION] = new GameObject[1] { InfoButtonPrefab };

        buttonsPerType[(int)Building.BUILDING_TYPE.GATE_BUILDING_UPGRADE] = new GameObject[1] { DeleteButtonPrefab };
    }
}
