/*
 * Runs the forge popup: it lists the player's troops, draws the chosen troop's upgrade tree, and
 * sends a purchase or speed-up to the player data, the shop transactions or a follow-up popup.
 * Display builds the screen in a fixed order: mode and buttons, tavern levels, troop list (which
 * sets selectedTroop), then the tree for that troop. Tree leaves, radio buttons and confirmation
 * popups call back into the private callbacks, which store the choice in selectedTroop,
 * selectedUpgrade or nextUpgrade and redraw. When a forge is already busy, the chosen upgrade
 * waits in nextUpgrade while a finish popup runs, and BuyUpgrade later uses it when
 * selectedUpgrade is null.
 */
using System.Collections.Generic;
using System.Text;
using SOLNOZO.Model;
using UnityEngine;

public class ImprovePopupBehaviour : GenericPopupBehaviour
{
  /// <summary>
  /// Vertical spacing per GetColumn step of a leaf; columns go downward, so column 3 sits 456 units
  /// below column 0.
  /// </summary>
  private const float Y_SPACE = 152;
  /// <summary>
  /// Horizontal spacing per GetLine step; it also sets the width of the level bands and lock areas.
  /// </summary>
  private const float X_SPACE = 321;
  /// <summary>
  /// Y of column 0 in the tree; a leaf's y is DELTA_Y minus column times Y_SPACE.
  /// </summary>
  private const float DELTA_Y = 240;
  private const float TITLE_Y = 390;
  /// <summary>
  /// Height of the level title strips; it is also used as the factor 100 that turns fractions into
  /// percentages.
  /// </summary>
  private const float TITLE_H = 100;
  private const float TREE_H = 880;
  private const float LOCKED_Y = 140;
  /// <summary>
  /// Spacing between troop buttons; the list frame width is also derived from it.
  /// </summary>
  private const float TROOPS_LIST_OFF_X = 171;
  /// <summary>
  /// Starts true so the first CloseDetailPanel call closes the panel and clears the selection.
  /// </summary>
  private bool detailPanelVisible = true;

  public GameObject troopSelectableListTemplatePrefab;
  public GameObject leafTemplatePrefab;
  public GameObject treeContainerPrefab;
  public ImproveDetailsBehaviour detailPanel;
  public UIButton detailPanelCloseButton;
  public UIButton detailPanelBuyButton;
  /// <summary>
  /// Discount labels of the detail panel, assigned in the inspector.
  /// </summary>
  [SerializeField] private SpriteText m_detailPanelDiscountValue = null;
  [SerializeField] private SpriteText m_detailPanelDiscountOldPrice = null;

  private Transform accelerateButton;

  public UIButton beerButton;
  public UIButton nectarButton;

  public Transform selectableList;
  public UIScrollList treeList;
  private BuildingEditBehaviour building;
  /// <summary>
  /// Troop type value (a TroopClassType cast to int) whose tree is drawn.
  /// </summary>
  private int selectedTroop;
  private UpgradeStats selectedUpgrade;
  /// <summary>
  /// Upgrade kept while a finish popup or purchase is pending; cleared after each buy attempt,
  /// cancel or transaction start.
  /// </summary>
  private UpgradeStats nextUpgrade;

  public FinishUpgradePopupBehaviour finishUpgradePopup;

  public bool reopenPopupAfterUpgrade = false;
  /// <summary>
  /// True when heroes and nectar tavern units are listed; it also picks the green palette over the
  /// orange one.
  /// </summary>
  private bool isNectarMode = false;

  public PackedSprite banner;

  /// <summary>
  /// Last leaf found in progress by UpdateTree, reopened in the detail panel after a redraw.
  /// </summary>
  private UpgradeStats currentUpgradeStat;
  
  [SerializeField] private GameObject m_levelTitlePrefab = null;

  [SerializeField] private GameObject m_levelBgPrefab = null;

  [SerializeField] private GameObject m_lockedTextPrefab = null;

  [SerializeField] private GameObject m_lockedBgPrefab = null;

  /// <summary>
  /// Four pieces of the troop list frame: 0 and 2 are stretched to the list length, 1 and 3 sit at
  /// its two ends.
  /// </summary>
  [SerializeField] private PackedSprite[] m_selectableTroopFame = null;

  /// <summary>
  /// Palettes: the green set is used in nectar mode, the orange set otherwise.
  /// </summary>
  private readonly Color lockedColor = new Color(0.5f, 0.5f, 0.5f, 1);
  private readonly Color greyGreen = new Color(0.4f, 0.6f, 0f);
  private readonly Color greyOrange = new Color(0.45f, 0.25f, 0.04f);
  private readonly Color darkGreen = new Color(0.4f, 0.6f, 0f);
  private readonly Color darkOrange = new Color(0.61f, 0.33f, 0f);
  private readonly Color lightGreen = new Color(0.6f, 0.9f, 0f);
  private readonly Color lightOrange = new Color(0.9f, 0.63f, 0f);
  
  public void Start()
  {
    // Lets these EZ GUI buttons call their methods on this script.
    detailPanelCloseButton.scriptWithMethodToInvoke = this;
    detailPanelBuyButton.scriptWithMethodToInvoke = this;
    beerButton.scriptWithMethodToInvoke = this;
    nectarButton.scriptWithMethodToInvoke = this;
    // Any press in the tree list goes to ListClickedCallback, which hides an open detail panel.
    treeList.AddInputDelegate(ListClickedCallback);

    base.Start();
  }

  /// <summary>
  /// Redraws with the building and troop from the last display.
  /// </summary>
  public void Display()
  {
    Display(building, selectedTroop);
  }

  /// <summary>
  /// Opens on the melee troop, unless notifications are on screen, in which case it returns without
  /// opening anything.
  /// </summary>
  public void Display(BuildingEditBehaviour building)
  {
    if (!GameManager.Instance.notificationManager.IsScreenEmpty())
    {
      return;
    }
    Display(building, TroopClassType.T_MELEE);
  }

  /// <summary>
  /// Hero types and higher select nectar mode. Tavern max levels are refreshed before the list
  /// because the lock checks read them, and the list runs before UpdateTree because it sets
  /// selectedTroop.
  /// </summary>
  public void Display(BuildingEditBehaviour building, int troopType)
  {
    this.building = building;
    // A fresh display drops any upgrade left waiting from an earlier finish popup.
    nextUpgrade = null;
    detailPanel.Close();
    isNectarMode = troopType >= TroopClassType.T_HERO_1;
    SwitchButtonUpdate();
    base.Display();
    ImportantGameObjectHolder.editMapManager.CheckTavernsMaxLevels();
    UpdateSelectableList(troopType);
    UpdateTree();
    Device.AdjustListCameraToDestinationOnlyWidth(Device.GetCamera(Device.Cameras.List), treeList);
  }

  /// <summary>
  /// Flips between the beer and nectar lists and starts on the first troop of the new list (melee
  /// or second hero).
  /// </summary>
  public void SwitchMode()
  {
    isNectarMode = !isNectarMode;
    SwitchButtonUpdate();
    selectedTroop = !isNectarMode ? TroopClassType.T_MELEE : TroopClassType.T_HERO_2;
    UpdateSelectableList(selectedTroop);
    selectedTroop = !isNectarMode ? TroopClassType.T_MELEE : TroopClassType.T_HERO_2;
    UpdateTree();
  }

  /// <summary>
  /// The button for the active mode is disabled, so only the other mode can be chosen.
  /// </summary>
  public void SwitchButtonUpdate()
  {
    beerButton.controlIsEnabled = isNectarMode;
    nectarButton.controlIsEnabled = !isNectarMode;
    banner.Color = isNectarMode ? darkGreen : darkOrange;
  }

  /// <summary>
  /// Rebuilds the troop buttons from scratch; scrollSpeed is not read here.
  /// </summary>
  private void UpdateSelectableList(int troopType, float scrollSpeed = 0.5f)
  {
    // Old buttons are destroyed first so that a rebuild never stacks duplicates.
    foreach (Transform child in selectableList)
    {
      Destroy(child.gameObject);
    }

    List<TroopStats> troopStats = new List<TroopStats>();
    if (!isNectarMode)
    {
      // Beer mode lists only troops from the ordinary tavern, in unlock order.
      troopStats.AddRange(WorldStats.GetInstance().GetTroopStatsPerUnlockOrder(false));
    }
    else
    {
      troopStats.AddRange(
        WorldStats.GetInstance().GetTroopStatsPerUnlockOrder(true));

      // Get upgrade only units from Nectar tavern
      troopStats.AddRange(
        WorldStats.GetInstance().GetUpgradeableOnlyTroopStats());
    }

    // Order: lower forge unlock level first, then tavern troops before nectar troops, then lower
    // unlock order, then trainable troops first; a full tie returns 0.
    troopStats.Sort(delegate(TroopStats a, TroopStats b)
    {
      if (a.GetForgeUnlockLevel() != b.GetForgeUnlockLevel())
      {
        return a.GetForgeUnlockLevel() < b.GetForgeUnlockLevel() ? -1 : 1;
      }

      if (a.IsNectarTavernUnit() != b.IsNectarTavernUnit())
      {
        return a.IsNectarTavernUnit() ? 1 : -1;
      }
      if (a.GetUnlockOrder() != b.GetUnlockOrder())
      {
        return a.GetUnlockOrder() < b.GetUnlockOrder() ? -1 : 1;
      }

      if (a.IsTrainable() != b.IsTrainable())
      {
        return a.IsTrainable() ? -1 : 1;
      }

      return 0;
    });
    EditMapManager eMM = ImportantGameObjectHolder.editMapManager;

    int selectedIndex = 0;
    // The upgrade this building is currently running, or null; it drives the in-progress markers
    // and the grey tint below.
    UpgradeStats currentUpgrade = building.GetBuildingData().GetCurrentUpgradeStat();
    // Frame length: 5 troops give 5 × 171 + 10 = 865; the stretched pieces get 30 more units,
    // divided by the sprite height to get the scale.
    float imageSize = troopStats.Count * TROOPS_LIST_OFF_X + 10;
    float scaleX = (imageSize + 30) / m_selectableTroopFame[0].height;
    //We scale Y just because it's seamless, so when X becomes too, there won't be holes
    m_selectableTroopFame[0].transform.localScale = new Vector3(1, scaleX, 1);
    m_selectableTroopFame[2].transform.localScale = new Vector3(1, scaleX, 1);

    m_selectableTroopFame[1].transform.localPosition = new Vector3(imageSize / 2, 0, -0.1f);
    m_selectableTroopFame[3].transform.localPosition = new Vector3(-imageSize / 2, 0, -0.1f);

    // Even counts shift by half a step so the buttons stay centred: 4 troops land at -256.5,
    // -85.5, 85.5 and 256.5, while 5 land at -342 to 342 with the middle one at 0.
    float offCenter = troopStats.Count % 2 != 0 ? 0 : TROOPS_LIST_OFF_X / 2;

    for (int i = 0; i < troopStats.Count; i++)
    {
      bool selected = false;

      TroopStats localTroopStats = troopStats[i];
      // Only the button whose type matches troopType starts checked, and selectedTroop is set from
      // that match. If nothing matches, selectedTroop keeps its old value.
      if (localTroopStats.GetType() == troopType)
      {
        selected = true;
      }

      if (selected)
      {
        selectedTroop = localTroopStats.GetType();
        selectedIndex = i;
      }

      if (localTroopStats != null)
      {
        GameObject troopSelectableList = (GameObject) Instantiate(troopSelectableListTemplatePrefab);
        troopSelectableList.transform.parent = selectableList;
        troopSelectableList.transform.localScale = new Vector3(0.9f, 0.9f, 0.1f); // Mode local
        troopSelectableList.transform.localPosition = new Vector3(TROOPS_LIST_OFF_X * (i - troopStats.Count / 2) + offCenter, 10, -0.5f); //Mode local
        Transform thumbnail = troopSelectableList.gameObject.transform.FindChild("BigThumbTroops");
        troopSelectableList.SetActive(true);
        // Thumbnail frames are indexed by troop type minus one.
        thumbnail.GetComponent<PackedSprite>().SetFrame(0, localTroopStats.GetType() - 1);
        UIRadioBtn radioBtn = troopSelectableList.gameObject.transform.FindChild("RadioButton").GetComponent<UIRadioBtn>();
        // The radio button carries its TroopStats so TroopSelectedCallback can read the chosen
        // troop.
        radioBtn.Data = localTroopStats;
        radioBtn.Value = selected;
        radioBtn.SetValueChangedDelegate(TroopSelectedCallback);

        //InProgress
        bool isTrainingTroop = currentUpgrade != null && currentUpgrade.GetTroopType() == localTroopStats.GetType();
        bool isUpgradingTroop =
          GameManager.GetPlayerData().GetAllUpgradesInProgress().ContainsVW(upgrStats =>
            upgrStats.GetTroopType() == localTroopStats.GetType());
        troopSelectableList.transform.FindChild("InProgress").gameObject.SetActive(isTrainingTroop ||
                                                                          isUpgradingTroop);


        // Locked when the required tavern is below the troop's unlock order, or, for nectar units,
        // when no nectar tavern exists.
        if (!localTroopStats.IsNectarTavernUnit() && eMM.maxTavernLevel < localTroopStats.GetUnlockOrder() ||
            localTroopStats.IsNectarTavernUnit() && eMM.maxNectarTavernLevel < localTroopStats.GetUnlockOrder() ||
            localTroopStats.IsNectarTavernUnit() && eMM.maxNectarTavernLevel == 0)
        {
          thumbnail.GetComponent<PackedSprite>().Color = lockedColor;
          radioBtn.Color = lockedColor;
          SpriteText noLvl = troopSelectableList.gameObject.transform.FindChild("Locked").GetComponent<SpriteText>();
          if (!localTroopStats.IsNectarTavernUnit())
          {
            noLvl.SetText("{improve_tavern_required}", "$lvl", localTroopStats.GetUnlockOrder().ToString());
          }
          else
          {
            // Nectar units with unlock order below 2 ask for the nectar tavern to be built, not
            // for a tavern level.
            if (localTroopStats.GetUnlockOrder() < 2)
            {
              noLvl.Text = "{improve_build_nectar_tavern}";
            }
            else
            {
              noLvl.SetText("{improve_nectar_tavern_required}", "$lvl",
                localTroopStats.GetUnlockOrder().ToString());
            }
          }
        }
        else
        {
          // White when the forge is idle and the troop is not being upgraded elsewhere, or when
          // this forge is working on this troop; grey in every other case.
          Color defaultColor = (currentUpgrade == null || isTrainingTroop)
                               && (!isUpgradingTroop || isTrainingTroop) ? Color.white : Color.grey;
          thumbnail.GetComponent<PackedSprite>().Color = defaultColor;
          radioBtn.Color = defaultColor;
        }
      }
    }
  }

  private void UpdateTree()
  {
    // Closing the panel also clears selectedUpgrade, which is why it is set again further down
    // when an upgrade is in progress.
    CloseDetailPanel();
    treeList.ClearList(true);

    EditMapManager eMM = ImportantGameObjectHolder.editMapManager;
    if (building != null)
    {
      TroopUpgrade troopUpgrade = GameManager.GetPlayerData().GetTroopUpgrade(selectedTroop);
      Dictionary<int, UpgradeStats> upgradeStats = WorldStats.GetInstance().GetTroopUpgradeStats(selectedTroop);

      GameObject troopUpgradeTree = Instantiate(treeContainerPrefab) as GameObject;

      // Nectar tavern units take their unlock limit from the nectar tavern; other units use the
      // ordinary tavern.
      int maxTavernLevel = eMM.maxTavernLevel;
      if (WorldStats.GetInstance().GetTroopStats(selectedTroop).IsNectarTavernUnit())
      {
        maxTavernLevel = eMM.maxNectarTavernLevel;
      }

      Vector3 topLeftUpgradeLocation = Vector3.zero;
      foreach (int localIndex in upgradeStats.Keys)
      {
        UpgradeStats localStats = upgradeStats[localIndex];
        // A parent id of -1 means no link; any other id must exist in the same dictionary, or the
        // lookup throws.
        UpgradeStats parentStats = localStats.GetParentID() == -1 ? null : upgradeStats[localStats.GetParentID()];
        UpgradeStats extraParentStats = localStats.GetExtraParentID() == -1 ? null : upgradeStats[localStats.GetExtraParentID()];

        GameObject upgradeStatsLeaf = Instantiate(leafTemplatePrefab) as GameObject;
        upgradeStatsLeaf.transform.parent = troopUpgradeTree.transform;
        upgradeStatsLeaf.transform.localPosition = new Vector3(0 + localStats.GetLine() * X_SPACE,
                                                   DELTA_Y + localStats.GetColumn() * -Y_SPACE, -0.1f);
        // Locked state depends on the forge level and on the highest tavern level found above.
        bool locked = troopUpgrade.IsUpgradeLocked(localStats.GetID(), building.GetBuildingData().GetLevel(), maxTavernLevel);
        bool done = troopUpgrade != null && troopUpgrade.HasUpgrade(localStats.GetID());
        PackedSprite thumb = upgradeStatsLeaf.gameObject.transform.FindChild("Thumb").GetComponent<PackedSprite>();
        // Picks the normal, done or locked icon frame (see SetUpgradeIcon).
        ImprovePopupBehaviour.SetUpgradeIcon(thumb, localStats, done, locked);
        upgradeStatsLeaf.gameObject.transform.FindChild("Title Label").GetComponent<SpriteText>().Text =
          GetUpgradeTitle(localStats, troopUpgrade);
        upgradeStatsLeaf.gameObject.transform.FindChild("Value Label").GetComponent<SpriteText>().Text =
          GetLeafTitle(localStats);
        // Title tint: gold when done, light grey when locked, white otherwise.
        upgradeStatsLeaf.gameObject.transform.FindChild("Title Label").GetComponent<SpriteText>().Color = done
                                                                                                            ? new Color(
                                                                                                              1, 0.75f,
                                                                                                              0.24f, 1)
                                                                                                            : locked
                                                                                                                ? new Color
                                                                                                                    (
                                                                                                                    0.8f,
                                                                                                                    0.8f,
                                                                                                                    0.8f,
                                                                                                                    8)
                                                                                                                : new Color
                                                                                                                    (1,
                                                                                                                     1,
                                                                                                                     1,
                                                                                                                     1);
        upgradeStatsLeaf.gameObject.transform.FindChild("Halo").renderer.enabled = done;
        UIButton leafBtn = upgradeStatsLeaf.GetComponent<UIButton>();
        // Shows a random one of the button's frames on each leaf.
        leafBtn.SetFrame(0, (int)(Random.value * 8));
        leafBtn.Data = localStats;
        // Only leaves not yet bought and within the forge level can be pressed.
        leafBtn.controlIsEnabled = !done && building.GetBuildingData().GetLevel() >= localStats.GetUnlockLevelCondition();
        leafBtn.SetValueChangedDelegate(UpgradeSelectedCallback);

        // Link lines use the same grid as the leaves; they are dark when the child is done or
        // unlocked and faint when the child is locked.
        if (parentStats != null)
        {
          Line line =
            LinesLR.CreateLine(
              new Vector3(0 + parentStats.GetLine() * X_SPACE, DELTA_Y + parentStats.GetColumn() * -Y_SPACE, 0.1f),
              new Vector3(0 + localStats.GetLine() * X_SPACE, DELTA_Y + localStats.GetColumn() * -Y_SPACE, 0.1f), 5,
              done ? new Color(0, 0, 0, 0.8f) : new Color(0, 0, 0, locked ? 0.2f : 0.8f),
              troopUpgradeTree.transform,
              eMM.LineShaderPrefab);

          line.layer = troopUpgradeTree.layer;
        }
        
        if (extraParentStats != null)
        {
          Line line =
            LinesLR.CreateLine(
              new Vector3(0 + extraParentStats.GetLine() * X_SPACE, DELTA_Y + extraParentStats.GetColumn() * -Y_SPACE,
                          0.1f),
              new Vector3(0 + localStats.GetLine() * X_SPACE, DELTA_Y + localStats.GetColumn() * -Y_SPACE, 0.1f), 5,
              done ? new Color(0, 0, 0, 0.8f) : new Color(0, 0, 0, locked ? 0.2f : 0.8f),
              troopUpgradeTree.transform,
              eMM.LineShaderPrefab);

          line.layer = troopUpgradeTree.layer;
        }

        // && binds before ||, so a leaf is in progress either when this forge is running it or
        // when the player has it running anywhere.
        if (building.GetBuildingData().GetState() == Building.BuildingState.UpgradingTroop &&
            building.GetBuildingData().GetCurrentUpgradeStat() == localStats ||
            GameManager.GetPlayerData().IsUpgradeInProgress(localStats))
        {
          // Leaf positions have z = -0.1, so any in-progress leaf makes this differ from
          // Vector3.zero and sets off the auto-scroll below.
          topLeftUpgradeLocation = upgradeStatsLeaf.transform.localPosition;
          upgradeStatsLeaf.gameObject.transform.FindChild("Sandglass").gameObject.SetActive(true);
          currentUpgradeStat = localStats;
        }
      }

      DrawTroopLevels(troopUpgradeTree,
                      WorldStats.GetInstance().GetTroopLevelStatsForType(selectedTroop),
                      troopUpgrade);
      DrawLocks(troopUpgradeTree, upgradeStats);

      treeList.AddItem(troopUpgradeTree);

      // Completion as a fraction of all upgrades: 6 of 20 gives 0.3, shown as "30 %".
      float completion = troopUpgrade.HowManyUpgradesTreeHave() / (float) upgradeStats.Count;
      SpriteText label = transform.FindChild("TreeCompletion").transform.FindChild("ProgressBarLabel").GetComponent<SpriteText>();
      if (label)
      {
        label.Text = (int) (completion * TITLE_H) + " %";
      }

      if (topLeftUpgradeLocation != Vector3.zero)
      {
        // Reopens the in-progress upgrade in the detail panel and scrolls so that its x, divided
        // by the list extents, is in view.
        selectedUpgrade = currentUpgradeStat;
        ShowUpgrade();
        treeList.ScrollListTo(topLeftUpgradeLocation.x / (treeList.ContentExtents));
      }
    }

    ImportantGameObjectHolder.editUIManager.UpdatePlayerData();
  }

  /// <summary>
  /// Draws a titled band for each troop level. The bands are kept in order, and each one runs from
  /// the end of the one before it up to its own Column value.
  /// </summary>
  private void DrawTroopLevels(GameObject tree, List<TroopLevelStats.Level> levelStats,
                               TroopUpgrade troop)
  {
    if (levelStats == null || tree == null)
    {
      return;
    }

    // Muted background tint and bright title tint follow the mode's palette.
    Color grey = isNectarMode ? greyGreen : greyOrange;
    Color colorLevel = isNectarMode ? lightGreen : lightOrange;
    // titles for areas
    Color tempGray = Color.gray;
    Color colorTitle = new Color(tempGray.r, Color.gray.g, Color.gray.b, 0.4f);

    // gradients for background
    Color[] colorsBg = new Color[]
                       {
                         new Color(grey.r, grey.g, grey.b, 0.5f), new Color(grey.r, grey.g, grey.b, 0.5f),
                         new Color(grey.r, grey.g, grey.b, 0), new Color(grey.r, grey.g, grey.b, 0)
                       };

    int lastColumn = 0;
    for (int i = 0; i < levelStats.Count; i++)
    {
      TroopLevelStats.Level lvlStats = levelStats[i];

      GameObject levelTitle = Instantiate(m_levelTitlePrefab) as GameObject;
      levelTitle.transform.parent = tree.transform;
      // Leaf centres sit on whole grid steps, hence the -0.5 offset to the band edge: lastColumn 0
      // and Column 3 centre the band at (-0.5 + 1.5) × 321 = 321, spanning 963 units.
      levelTitle.transform.localPosition = new Vector3((lastColumn - 0.5f + (lvlStats.Column - lastColumn) / 2f) * X_SPACE, TITLE_Y, -0.05f);
      SpriteText levelTitleText = levelTitle.GetComponent<SpriteText>();
      // Levels are numbered from 1 by position in the list.
      levelTitleText.Text = "{level} " + (i + 1);
      GameObject levelBg = Instantiate(m_levelBgPrefab) as GameObject;
      levelBg.transform.parent = tree.transform;
      levelBg.transform.localPosition = new Vector3((lastColumn - 0.5f + (lvlStats.Column - lastColumn) / 2f) * X_SPACE, 0, 0.15f);
      SolidRect solidRect = levelBg.transform.GetChild(0).GetComponent<SolidRect>();
      solidRect.transform.localPosition = new Vector3(0, TITLE_Y, 0.05f);
      solidRect.SetSize(new Vector2((lvlStats.Column - lastColumn) * X_SPACE, TITLE_H));
      solidRect.SetColor(colorTitle);

      // Levels above the troop's current level get the tinted fade and coloured title; reached
      // levels hide the background and use white.
      if (i > troop.Level)
      {
        GradientRect gradientRect = levelBg.GetComponent<GradientRect>();
        gradientRect.SetColor(colorsBg);
        gradientRect.SetSize(new Vector2((lvlStats.Column - lastColumn) * X_SPACE, TREE_H));
        levelTitleText.Color = colorLevel;
      }
      else
      {
        levelBg.GetComponent<MeshRenderer>().enabled = false;
        levelTitleText.Color = Color.white;
      }

      lastColumn = lvlStats.Column;
    }
  }

  /// <summary>
  /// Shades the columns the forge cannot unlock yet and labels each forge level those columns need.
  /// </summary>
  private void DrawLocks(GameObject tree, Dictionary<int, UpgradeStats> upgradeStats)
  {
    if (upgradeStats == null || tree == null)
    {
      return;
    }

    Color lockTextColor = isNectarMode ? lightGreen : lightOrange;
    float shade = 0.15f;
    Color[] colorsBg = new Color[]
                       {
                         new Color(shade, shade, shade, 0.8f), new Color(shade, shade, shade, 0.8f), new Color(shade, shade, shade, 0),
                         new Color(shade, shade, shade, 0)
                       };


    // For each forge unlock level, stores the largest GetLine of the upgrades that need it, which
    // is the right edge of that level's area.
    Dictionary<int, int> lockLevels = new Dictionary<int, int>();
    foreach (UpgradeStats stat in upgradeStats.Values)
    {
      int level = stat.GetUnlockLevelCondition();
      if (lockLevels.ContainsKey(level))
      {
        lockLevels[level] = Mathf.Max(stat.GetLine(), (lockLevels[level]));
      }
      else
      {
        lockLevels[level] = stat.GetLine();
      }
    }


    int currentForgeLevel = building.GetBuildingData().GetLevel();
    int lastColumn = !lockLevels.ContainsKey(currentForgeLevel) ? 0 : lockLevels[currentForgeLevel];
    int firstColumn = lastColumn;
    // Walks the forge levels above the current one for as long as each has upgrades; the first
    // level with none ends the walk.
    for (int i = currentForgeLevel + 1; lockLevels.ContainsKey(i); ++i)
    {
      int column = lockLevels[i];

      GameObject levelTitle = Instantiate(m_lockedTextPrefab) as GameObject;
      levelTitle.transform.localScale = new Vector3(0.8f, 0.8f, 1);
      levelTitle.transform.parent = tree.transform;
      levelTitle.transform.localPosition = new Vector3((lastColumn + 0.5f + (column - lastColumn) / 2f) * X_SPACE, LOCKED_Y, -0.75f);

      SpriteText lockedText = levelTitle.GetComponent<SpriteText>();
      lockedText.SetColor(lockTextColor);
      lockedText.Text = "{improve_unlock_at_forge} " + i;

      lastColumn = column;
    }

    // One background covers everything from the current level's edge to the last locked edge; with
    // no locked levels its width is zero.
    GameObject levelBg = Instantiate(m_lockedBgPrefab) as GameObject;
    levelBg.transform.parent = tree.transform;
    levelBg.transform.localPosition = new Vector3((firstColumn + 0.5f + (lastColumn - firstColumn) / 2f) * X_SPACE, -50, -0.7f);
    GradientRect gradientRect = levelBg.GetComponent<GradientRect>();
    gradientRect.SetColor(colorsBg);
    gradientRect.SetSize(new Vector2((lastColumn - firstColumn) * X_SPACE, 780));
  }

  /// <summary>
  /// Builds a localisation key from the upgrade type code; DMU uses a shaman key for the second
  /// hero and the troop's multiplicator label for the others.
  /// </summary>
  public static string GetUpgradeTitle(UpgradeStats stat, TroopUpgrade troopUpgrade)
  {
    if (stat.GetUpgradeType() == "DMU")
    {
      if(troopUpgrade.GetTroopType()==(int)TroopClassType.T_HERO_2)
      {
        return "{" + stat.GetUpgradeType() + "_Shaman}";
      }else
        return "{" + stat.GetUpgradeType() + troopUpgrade.GetMultiplicatorLabel() + "}";
    }
    else if (stat.GetUpgradeType() == "BER")
    {
      StringBuilder stringBuilder = new StringBuilder("{" + stat.GetUpgradeType() + "}");
      // BER upgrades with id 10 or more get a numeral from the last digit: id 12 gives 1 + 2 = 3,
      // shown as "III".
      if (stat.GetID() >= 10)
      {
        stringBuilder.Append(" ");
        AppendRomanNumeral(stringBuilder, 1 + (stat.GetID() % 10));
      }
      return stringBuilder.ToString();
    }
    return "{" + stat.GetUpgradeType() + "}";
  }

  /// <summary>
  /// Appends numerals by repeatedly taking the largest of 10, 9, 5, 4 or 1 that fits: 6 gives "V"
  /// then "I", 9 gives "IX"; zero or negative input appends nothing. The upgrade popups' titles
  /// number the berserk upgrades with it.
  /// </summary>
  public static void AppendRomanNumeral(StringBuilder stringBuilder, int number)
  {
    if (number >= 10)
    {
      stringBuilder.Append("X");
      AppendRomanNumeral(stringBuilder, number - 10);
    }
    else if (number >= 9)
    {
      stringBuilder.Append("IX");
      AppendRomanNumeral(stringBuilder, number - 9);
    }
    else if (number >= 5)
    {
      stringBuilder.Append("V");
      AppendRomanNumeral(stringBuilder, number - 5);
    }
    else if (number >= 4)
    {
      stringBuilder.Append("IV");
      AppendRomanNumeral(stringBuilder, number - 4);
    }
    else if (number >= 1)
    {
      stringBuilder.Append("I");
      AppendRomanNumeral(stringBuilder, number - 1);
    }
    else
    {
      return;
    }
  }

  public static void SetUpgradeIcon(PackedSprite thumb, UpgradeStats upgrade, bool done, bool locked)
  {
    // Each upgrade type id owns three icon frames in a row: normal, done, locked.
    int row = upgrade.GetUpgradeTypeId() * 3;

    if (upgrade.GetUpgradeType() == "DMU")
    {
      // DMU icons are moved further along for the two hero types, and type ids above 10 are moved
      // by 6; type id 2 done gives 6 + 1 = 7.
      if (upgrade.GetTroopType() == TroopClassType.T_HERO_1)
      {
        row += 3;
      }
      else if (upgrade.GetTroopType() == TroopClassType.T_HERO_2)
      {
        row += 6;
      }
    }
    else if (upgrade.GetUpgradeTypeId() > 10)
    {
      row += 6;
    }

    thumb.SetFrame(0, row + (done ? 1 : locked ? 2 : 0));
  }

  public static string GetLeafTitle(UpgradeStats stat)
  {
    if (stat.GetUpgradeType() == "CRI")
    {
      // Critical upgrades show the multiplier and the chance text joined by the "$nl" token.
      return "x" + stat.GetUpgradeValue() + "$nl" + stat.GetChanceText();
    }
    else
    {
      return GetUpgradeValue(stat);
    }
  }
  public static string GetUpgradeValue(UpgradeStats stat)
  {
    if(stat.GetUpgradeType()=="EVA"||stat.GetUpgradeType()=="CRI")
    {
      return stat.GetChanceText();
    }
    else if(stat.GetUpgradeType()=="DMU")
    {
      if (stat.GetTroopType()==((int)TroopClassType.T_HERO_2))
      {
        // The second hero's DMU value is shown as a reduction: 0.8 gives (1 - 0.8) × 100 = "+20%".
        return "+" + (int)((1 - stat.GetUpgradeValue()) * TITLE_H) + "%";
      }else
        return "x" + stat.GetUpgradeValue();

    }else if(stat.GetUpgradeType()=="BER")
    {
      // BER and TAR leaves show no value text.
      return string.Empty;
    }else if(stat.GetUpgradeType()=="TAR")
    {
      return string.Empty;
    }
    else
    {
      return stat.GetUpgradeValueText();
    }
  }

  private void ListClickedCallback(ref POINTER_INFO dest)
  {
    if (dest.evt == POINTER_INFO.INPUT_EVENT.PRESS && detailPanelVisible)
    {
      CloseDetailPanel();
    }
  }

  private void TroopSelectedCallback(IUIObject obj)
  {
    UIRadioBtn radioBtn = (UIRadioBtn) obj;
    // Checks and unchecks both raise this callback; only the checked button redraws the tree.
    if (!radioBtn.Value)
    {
      return;
    }
    TroopStats stats = (TroopStats) radioBtn.data;

    selectedTroop = stats.GetType();
    UpdateTree();
  }

  private void UpgradeSelectedCallback(IUIObject obj)
  {
    selectedUpgrade = (UpgradeStats) ((UIButton) obj).data;
    ShowUpgrade();
  }

  /// <summary>
  /// Needs selectedUpgrade; when it is null the panel stays as it is.
  /// </summary>
  private void ShowUpgrade()
  {
    TroopUpgrade troopUpgrade = GameManager.GetPlayerData().GetTroopUpgrade(selectedTroop);
    if (selectedUpgrade != null)
    {
      // Places the panel just above the tree list and in front of it on z.
      detailPanel.transform.position = new Vector3(treeList.transform.position.x,
                                                   treeList.transform.position.y + 50f, -2.7f);
      detailPanel.Show(troopUpgrade, selectedUpgrade, WorldStats.GetInstance().GetTroopStats(selectedTroop), building.GetBuildingData());
      detailPanelVisible = true;
    }
  }

  /// <summary>
  /// True while an upgrade chosen during a busy forge is still waiting to be bought.
  /// </summary>
  public bool HaveNextUpgradeToBuy()
  {
    return nextUpgrade != null;
  }

  /// <summary>
  /// Moves to the forge that is upgrading the selected upgrade's troop type and reopens this popup
  /// there for the same troop.
  /// </summary>
  private void SwitchToForgeWithThisUpgradeInProgress(IUIObject obj)
  {
    EditMapManager eMM = ImportantGameObjectHolder.editMapManager;
    Close();

    BuildingEditBehaviour forge = eMM.FindForge(GameManager.GetPlayerData().GetForgeUpgradingTroopType(selectedUpgrade.GetTroopType()).ID);
    eMM.SelectSpecificBuilding(forge);
    Display(forge, selectedTroop);
  }

  private void CancelSwitchToForgeWithThisUpgradeInProgress(IUIObject obj)
  {
    Display(building, selectedTroop);
  }

  private void Buy()
  {
    // Four cases in order: the troop is upgrading elsewhere while this forge runs another troop,
    // so the player is asked to switch forge; this forge is busy, so the finish popup runs for it;
    // the troop is upgrading in another forge, so the finish popup runs for that one; otherwise
    // the purchase is made now.
    if (GameManager.GetPlayerData().GetTroopsUpgradingNow().Contains(selectedTroop) &&
        building.GetBuildingData().GetState() == Building.BuildingState.UpgradingTroop &&
        selectedTroop != building.GetBuildingData().GetCurrentUpgradeStat().GetTroopType())
    {
      Close();
      ConfirmationPopupBehaviour.DisplayWindow("{forge_switch_title}", "{forge_switch_text}", "{Yes}",
                                               "{No}", SwitchToForgeWithThisUpgradeInProgress,
                                               CancelSwitchToForgeWithThisUpgradeInProgress);
    }
    else if (building.GetBuildingData().GetState() == Building.BuildingState.UpgradingTroop)
    {
      CloseWithoutFading();
      // The choice moves to nextUpgrade so that BuyUpgrade can use it after the finish popup.
      nextUpgrade = selectedUpgrade;
      selectedUpgrade = null;
      finishUpgradePopup.Display(building);
    }
    else if (GameManager.GetPlayerData().GetTroopsUpgradingNow().Contains(selectedTroop))
    {
      CloseWithoutFading();
      nextUpgrade = selectedUpgrade;
      selectedUpgrade = null;
      finishUpgradePopup.Display(GameManager.GetPlayerData().GetForgeUpgradingTroopType(selectedTroop));
    }
    else
    {
      BuyUpgrade(true, building.GetBuildingData().ID);
    }
  }

  /// <summary>
  /// Uses selectedUpgrade, or nextUpgrade when none is selected. Result -1 shows the unlock
  /// message, -2 offers currency, and any other result counts as success; forgeId is only used to
  /// reopen the popup.
  /// </summary>
  public void BuyUpgrade(bool close, int forgeId)
  {
    if (building != null && (selectedUpgrade != null || nextUpgrade != null))
    {
      int forgeResult = GameManager.GetPlayerData().UpgradeTroopStats(building.GetBuildingData(), selectedUpgrade == null ? nextUpgrade : selectedUpgrade);

      if (forgeResult == -1)
      {
        MessagePopupBehaviour.DisplayMessageAndDismiss("{message_unlockrequired_title}",
                                                       "{message_unlockrequired_text}", "{OK}",
                                                       treeList.gameObject.layer);
        nextUpgrade = null;
      }
      else if (forgeResult == -2)
      {
        ProposeToBuyCurrency();
      }
      else
      {
        ImportantGameObjectHolder.editUIManager.UpdatePlayerData();
        // Starts animation 1 on the forge worker sprite as feedback for the purchase.
        building.transform.FindChild("Forge").FindChild("Forgerer").GetComponent<PackedSprite>().PlayAnim(1);
        ImportantGameObjectHolder.editUIManager.RefreshCurrentButtons();
        nextUpgrade = null;

        // A one-time reopen request takes priority over closing and is reset once used.
        if (reopenPopupAfterUpgrade)
        {
          BuildingEditBehaviour forge = ImportantGameObjectHolder.editMapManager.FindForge(forgeId);
          forge.DisplayUnitImprovePopup();
          reopenPopupAfterUpgrade = false;
        }
        else if (close)
        {
          Close();
        }
      }
    }
  }

  private void ProposeToBuyCurrency()
  {
    Close();
    // The troop and upgrade go into the transaction data so that OnTransactionFinishedHandler can
    // restore them, since nextUpgrade is cleared just after.
    UpgradeStats upgrade = selectedUpgrade == null ? nextUpgrade : selectedUpgrade;
    TransactionsHelper.StartTransaction(upgrade.IsNectarUpgrade() ? ShopStats.Currency.Nectar : ShopStats.Currency.Beer,
      upgrade.GetUpgradeCost(),
      OnTransactionFinishedHandler, new KeyValuePair<int, UpgradeStats>(selectedTroop, upgrade),
      TransactionsHelper.TransactionType.Currencies);
    nextUpgrade = null;
  }

  /// <summary>
  /// Transactions with null data are ignored. A success buys the stored upgrade without closing. A
  /// cancel, unless it is for exceeded capacity, reopens the popup on the stored troop and shows
  /// that upgrade.
  /// </summary>
  private void OnTransactionFinishedHandler(TransactionsHelper transaction)
  {
    if (transaction.Data == null)
    {
      return;
    }
    if (transaction.Success)
    {
      selectedTroop = ((KeyValuePair<int, UpgradeStats>) transaction.Data).Key;
      selectedUpgrade = ((KeyValuePair<int, UpgradeStats>) transaction.Data).Value;
      BuyUpgrade(false, building.GetBuildingData().ID);
    }
    if (transaction.Canceled && transaction.CancellingReason != TransactionsHelper.Reason.CapacityExceeded)
    {
      selectedTroop = ((KeyValuePair<int, UpgradeStats>) transaction.Data).Key;
      selectedUpgrade = ((KeyValuePair<int, UpgradeStats>) transaction.Data).Value;

      Display(building, selectedTroop);
      ShowUpgrade();
    }
  }

  /// <summary>
  /// Does nothing when the panel is already hidden, so selectedUpgrade is kept.
  /// </summary>
  public void CloseDetailPanel()
  {
    if (detailPanelVisible)
    {
      selectedUpgrade = null;
      detailPanel.Close();
      detailPanelVisible = false;
    }
  }

  public override void Close()
  {
    // Detaches the selection callback from every troop button before the base close runs.
    foreach (Transform child in selectableList)
    {
      UIRadioBtn radioBtn = child.FindChild("RadioButton").GetComponent<UIRadioBtn>();
      radioBtn.RemoveValueChangedDelegate(TroopSelectedCallback);
    }

    base.Close();
  }

  /// <summary>
  /// Speeds up the forge that is upgrading the selected upgrade's troop type; selectedUpgrade must
  /// be set.
  /// </summary>
  public void Accelerate()
  {
    Accelerate(GameManager.GetPlayerData().GetForgeUpgradingTroopType(selectedUpgrade.GetTroopType()));
  }

  public void Accelerate(Building forge, bool closeDetailPanel = true)
  {
    if (building != null && forge != null)
    {
      // Price comes from the forge's remaining time. When the game asks for confirmation, too few
      // gems leads to the gem shop and enough gems opens a confirmation showing the amount;
      // otherwise it speeds up at once.
      int price =
        WorldStats.GetPriceForAccelerationInSeconds(forge, forge.GetCurrentActionTimeLeftInSeconds());
      if (GameManager.Instance.ShouldDisplayGemSpendingConfirmation(price))
      {
        if (price > GameManager.GetPlayerData().GetHardCurrency())
        {
          ProposeToBuyGems();
        }
        else
        {
          var confirmationPopup = GetPopupWithoutActivation("NewConfirmationPanel").GetComponent<NewConfirmationPopupBehaviour>();
          confirmationPopup.Display("{newconfirm_title}", "{newconfirm_text}", OnAccelerationConfirm, OnAccelerationCancel, false, new Dictionary<string, string>(){{"$amount", price.ToString()}});
        }
      }
      else
      {
        AccelerateWithoutConfirmation(forge, closeDetailPanel);
      }
    }
  }

  private void AccelerateWithoutConfirmation(Building forge, bool closeDetailPanel = true)
  {
    if (building != null && forge != null)
    {
      // Remaining time is read before the speed-up, which ends the action, and is then passed to
      // AccelerateBuilding.
      int secondsPassed = forge.GetCurrentActionTimeLeftInSeconds();

      if (!GameManager.GetPlayerData().AccelerateCurrentAction(forge))
      {
        ProposeToBuyGems();
      }
      else
      {
        GameManager.Instance.AccelerateBuilding(forge, secondsPassed);
      }

      if (closeDetailPanel)
      {
        ShowUpgrade();
        CloseDetailPanel();
        UpdateTree();
      }

      // The popup always closes and reopens on the forge that was sped up, so the list and tree
      // show that forge's state.
      Close();
      //Open the popup again with the proper data this time for the current forge
      ImportantGameObjectHolder.editMapManager.FindForge(forge.ID).DisplayUnitImprovePopup();
      if (ImportantGameObjectHolder.editUIManager)
      {
        ImportantGameObjectHolder.editUIManager.RefreshCurrentButtons();
      }
    }
  }

  public void OnAccelerationConfirm(IUIObject obj)
  {
    // Looks up the forge again from selectedUpgrade, so the selection must still be set when the
    // player confirms.
    AccelerateWithoutConfirmation(GameManager.GetPlayerData().GetForgeUpgradingTroopType(selectedUpgrade.GetTroopType()));
  }

  public void OnAccelerationCancel(IUIObject obj) { nextUpgrade = null; }



  /// <summary>
  /// Opens a gem purchase for the speed-up price of this popup's building, with no completion
  /// handler, then closes.
  /// </summary>
  private void ProposeToBuyGems()
  {
    int price =
      WorldStats.GetPriceForAccelerationInSeconds(building.GetBuildingData(),
                                                  building.GetBuildingData().GetCurrentActionTimeLeftInSeconds());
    TransactionsHelper.StartTransaction(ShopStats.Currency.Gems, price, null, null,
      TransactionsHelper.TransactionType.Currencies);
    nextUpgrade = null;
    Close();
  }

  /// <summary>
  /// Jumps to the troop this forge is working on, first switching mode when its currency differs
  /// from the list shown; nothing happens when the forge is idle.
  /// </summary>
  public void SelectTroopButton()
  {
    UpgradeStats currentUpgrade = building.GetBuildingData().GetCurrentUpgradeStat();
    if (currentUpgrade != null)
    {
      if (currentUpgrade.IsNectarUpgrade() != isNectarMode)
      {
        SwitchMode();
      }
      UpdateSelectableList(currentUpgrade.GetTroopType(), 0.01f);
      selectedTroop = currentUpgrade.GetTroopType();
      UpdateTree();
    }
  }

  private void OnDestroy()
  {
    // Releases the building reference when the popup is destroyed.
    building = null;
  }
}
