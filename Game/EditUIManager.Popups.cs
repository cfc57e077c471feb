/*
 * Opens the edit screen's popups and manages its side and bottom buttons, as one part of the
 * EditUIManager partial class. Most popups are fetched by name through GenericPopupBehaviour, or
 * through serialized references, and are chosen from the selected building in currentBuilding or
 * from the player data. When no suitable building exists, the code falls back to the shop or moves
 * the map camera to a building. It also keeps a dictionary of gem tree animations keyed by
 * building ID, posts level-up and war-end messages to the FB feed, and rotates the promo and
 * redeem buttons on a repeating timer. OnEnable registers this instance in
 * ImportantGameObjectHolder, and OnDestroy unhooks its events and clears that registration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;
using Object = UnityEngine.Object;

public partial class EditUIManager : MonoBehaviour
{
  public enum SecondaryPanelType
  {
    /// <summary>
    /// RearmPanel follows BoostPanel, so it takes the value 1.
    /// </summary>
    BoostPanel = 0,
    RearmPanel,
  }

  public enum SideActivityButton
  {
    None,
    Quest,
    EventBattle,
    EventDiscount,
  }

  /// <summary>
  /// Serializable so Unity can show lists of these enum-to-object pairs in the inspector.
  /// </summary>
  [Serializable]
  public struct SideButtonActivityObject
  {
    public SideActivityButton  sideButton;
    public GameObject          go;
  }

  public enum SideOfferButton
  {
    None,
    OfferHouse,
    OfferLoki,
    OfferSale,
    OfferGold,
    OfferBeer,
    OfferNectar,
    OfferMasterCrafting,
    OfferMasterArtifactCrafting
  }

  [Serializable]
  public struct SideOfferButtonObject
  {
    public SideOfferButton  sideButton;
    public GameObject       go;
  }

  /// <summary>
  /// Opens training for the first tavern that is neither nectar nor busy. If no tavern qualifies,
  /// it either opens the shop or points the map at a busy tavern.
  /// </summary>
  public void DisplayAvailableBeerTavern(BattleRestrictions restrictions = null)
  {
    IsTutoTrainTroops = false;
    List<Building> taverns = GameManager.GetPlayerData().GetTaverns();
    foreach (Building building in taverns)
    {
      if (!building.IsNectarTavern() && !building.IsUpgradingOrBuildingOrDeletingOrTrainingHero())
      {
        TrainingPopupBehaviour behaviour = GenericPopupBehaviour.GetPopup("Training Panel").GetComponent<TrainingPopupBehaviour>();
        behaviour.Display(building, restrictions);
        // Returning here means only the first matching tavern gets a popup.
        return;
      }
    }

    EditMapManager manager = ImportantGameObjectHolder.editMapManager;
    BuildingEditBehaviour tavern = manager.FindAnyTavern(false);
    // Goes to the shop (Army item 2) when the map has no beer tavern, or when the player may still
    // build another train camp. Otherwise every tavern exists but is busy.
    if (tavern == null || GameManager.GetPlayerData().HowManyWeCanBuild(BuildingStats.TYPE_TRAIN_CAMP) > 0)
    {
      this.ShowItemInShop(2, ShopStats.Category.Army);
    }
    else
    {
      // The busy tavern is announced, marked with an arrow, zoomed to with a -150 y offset, and
      // selected.
      ImportantGameObjectHolder.notificationPanel.AddText("{Tavern_Upgrading}", null);

      this.StartSecureCoroutine(manager.ShowArrow(tavern.gameObject, 250));
      this.StartSecureCoroutine(manager.ZoomToPosition(tavern.transform.localPosition, new Vector3(0f, -150f, 0f), 0f));
      manager.SelectSpecificBuilding(tavern);
    }
  }

  /// <summary>
  /// Nectar twin of DisplayAvailableBeerTavern: it matches IsNectarTavern, searches with
  /// FindAnyTavern(true), checks TYPE_NECTAR_TAVERN and falls back to shop item 3.
  /// </summary>
  public void DisplayAvailableNectarTavern(BattleRestrictions restrictions = null)
  {
    IsTutoTrainTroops = false;
    List<Building> taverns = GameManager.GetPlayerData().GetTaverns();
    foreach (Building building in taverns)
    {
      if (building.IsNectarTavern() && !building.IsUpgradingOrBuildingOrDeletingOrTrainingHero())
      {
        TrainingPopupBehaviour behaviour = GenericPopupBehaviour.GetPopup("Training Panel").GetComponent<TrainingPopupBehaviour>();
        behaviour.Display(building, restrictions);
        return;
      }
    }

    EditMapManager manager     = ImportantGameObjectHolder.editMapManager;
    BuildingEditBehaviour    tavern      = manager.FindAnyTavern(true);
    if (tavern == null || GameManager.GetPlayerData().HowManyWeCanBuild(BuildingStats.TYPE_NECTAR_TAVERN) > 0)
    {
      ShowItemInShop(3, ShopStats.Category.Army);
    }
    else
    {
      ImportantGameObjectHolder.notificationPanel.AddText("{Tavern_Upgrading}", null);

      this.StartSecureCoroutine(manager.ShowArrow(tavern.gameObject, 250));
      this.StartSecureCoroutine(manager.ZoomToPosition(tavern.transform.localPosition, new Vector3(0f, -150f, 0f), 0f));
      manager.SelectSpecificBuilding(tavern);
    }
  }

  private void DisplayInfoPopup()
  {
    // Does nothing when no building is selected.
    if (currentBuilding != null)
    {
      InfoPopupBehaviour popup = GenericPopupBehaviour.GetPopup("Info Panel").GetComponent<InfoPopupBehaviour>();
      popup.Display(currentBuilding.GetBuildingData(), false);
    }
  }

  public void DisplayImprovePopup()
  {
    if (currentBuilding != null)
    {
      // A building with a last upgrade stat shows its own unit improve popup; any other building
      // gets the generic Improve Panel.
      if (currentBuilding.LastUpgradeStat() != null)
      {
        currentBuilding.DisplayUnitImprovePopup();
      }
      else
      {
        ImprovePopupBehaviour popup = GenericPopupBehaviour.GetPopup("Improve Panel").GetComponent<ImprovePopupBehaviour>();
        popup.Display(currentBuilding);
      }
    }
  }

  public void DisplayWarDetailsPopup()
  {
    GenericPopupBehaviour.GetPopup("Guild Panel").GetComponent<GuildPanelPopupBehaviour>().Display(GuildPanelPopupBehaviour.Page.War, true);
  }

  public void OnGuildWarDataRequestCompleteHandler(GuildDataRequest req)
  {
    // Failed requests change nothing. Success updates war data first, then guild war achievements
    // from the player's score, and only when both the manager and the player data exist.
    if (req.Result == Request.ResultType.Success)
    {
      if (GameManager.Instance != null && GameManager.GetPlayerData() != null)
      {
        GameManager.Instance.UpdateWarData(req.GuildWarData);
        GameManager.GetPlayerData().UpdateGuildWarAchievements(req.playerScore.Get());
      }
    }
  }

  public void DisplayOfferPopup()
  {
    OfferPopupBehaviour.DisplayCurrentOffer(this);
  }

  public void DisplaySalePopup()
  {
    // Stops coroutines from an earlier display so they don't run alongside the new one.
    ActiveSpecialOfferPopup.StopAllCoroutines();
    ActiveSpecialOfferPopup.Display();
  }

  public void DisplayHeroInfoPopup()
  {
    if (currentBuilding != null && heroInfoPopup != null)
    {
      heroInfoPopup.gameObject.SetActive(true);
      heroInfoPopup.Display(currentBuilding.GetBuildingData().hero);
    }
  }

  public void DisplaySummonHeroPopup()
  {
    if (currentBuilding != null && summonHeroPopup != null)
    {
      summonHeroPopup.gameObject.SetActive(true);
      summonHeroPopup.Display(currentBuilding.GetBuildingData().hero, currentBuilding.GetBuildingData().ID, null);
    }
  }
  
  /// <summary>
  /// Returns whether the popup opened. It returns false when the player data, the player's
  /// asgardGate or the popup reference is missing, so callers can react.
  /// </summary>
  public bool DisplayAsgardGatePopup()
  {
    Player player = GameManager.GetPlayerData();

    if (player != null && player.asgardGate != null && asgardGatePopup != null)
    {
      asgardGatePopup.gameObject.SetActive(true);
      asgardGatePopup.Display();

      return true;
    }

    return false;
  }

  public void DisplayTrainHeroPopup()
  {
    if (currentBuilding != null && heroTrainingPopup != null)
    {
      heroTrainingPopup.gameObject.SetActive(true);
      heroTrainingPopup.Display(currentBuilding.GetBuildingData().hero.GetHeroLevelCapIndex(), currentBuilding);
    }
  }

  public void DisplayCraftingPopup()
  {
    // Only a selected Hall of Ancestors leads to artifact crafting. Any other selection, or no
    // selection, leads to item crafting.
    if (currentBuilding != null && currentBuilding.GetBuildingData().IsHallOfAncestors())
    {
      this.DisplayArtifactCraftingPopup();
    }
    else
    {
      this.DisplayItemCraftingPopup();
    }
  }

  public void DisplayItemCraftingPopup()
  {
    if (craftingPopup == null)
    {
      return;
    }

    // If the selection is not a hero throne, the map manager is asked to select one. The Display
    // call below reads currentBuilding, so it depends on that selection updating currentBuilding.
    if (currentBuilding == null || !currentBuilding.GetBuildingData().IsHeroThrone())
    {
      ImportantGameObjectHolder.editMapManager.SelectHeroThrone();
    }
    craftingPopup.gameObject.SetActive(true);
    craftingPopup.Display(currentBuilding.GetBuildingData().hero, ItemCraftMenuPopupBehaviour.From.Map);
  }

  public void DisplayHeroTraining()
  {
    // The training popup opens only when a low-level hero throne was found and selected;
    // currentBuilding is then read as that throne.
    if (ImportantGameObjectHolder.editMapManager != null &&
      ImportantGameObjectHolder.editMapManager.SelectLowLevelHeroThrone())
    {
      heroTrainingPopup.gameObject.SetActive(true);
      heroTrainingPopup.Display(currentBuilding.GetBuildingData().hero.GetHeroLevelCapIndex(), currentBuilding);
    }
  }

  public void DisplayArtifactCraftingPopup()
  {
    if (artifactCraftingPopup == null)
    {
      return;
    }

    artifactCraftingPopup.gameObject.SetActive(true);
    // Artifact crafting is fed the player's whole artifact collection, not anything from the
    // selected building.
    artifactCraftingPopup.Display(GameManager.GetPlayerData().Artifacts, ArtifactCraftingPopupBehaviour.From.Map);
  }

  private void DisplayShopPopup()
  {
    ShopMenuPopupBehaviour popup = GenericPopupBehaviour.GetPopup("Shop Menu Panel").GetComponent<ShopMenuPopupBehaviour>();
    popup.Display(true);
  }

  public void DisplayGuildPopup()
  {
    Player player = GameManager.GetPlayerData();
    // Blocked while a leave-guild confirmation is pending.
    if (player != null && !PlayerDetailsPopupBehaviour.waitingForLeaveGuildConfirmation)
    {
      // A guild house at level 2 or more opens the guild panel: members (gid > 0) see the Lobby
      // and others see the Guilds list. Level 1 or lower shows the not-repaired panel.
      if (player.guildHouse.GetLevel() > 1)
      {
        if (player.gid > 0)
        {
          GuildPanelPopupBehaviour popup = GenericPopupBehaviour.GetPopupWithoutActivation("Guild Panel").GetComponent<GuildPanelPopupBehaviour>();
          popup.Display(GuildPanelPopupBehaviour.Page.Lobby, true);
        }
        else
        {
          GuildPanelPopupBehaviour popup = GenericPopupBehaviour.GetPopupWithoutActivation("Guild Panel").GetComponent<GuildPanelPopupBehaviour>();
          popup.Display(GuildPanelPopupBehaviour.Page.Guilds, true);
        }
      }
      else
      {
        GuildCastleIsNotBuiltBehaviour popup = GenericPopupBehaviour.GetPopup("GuildCastleNotRepairedPanel").GetComponent<GuildCastleIsNotBuiltBehaviour>();
        popup.Display();
      }
    }
  }

  public void DisplayLeaguesPopup()
  {
    LeaguesPopupBehaviour popup = GenericPopupBehaviour.GetPopup("League Panel").GetComponent<LeaguesPopupBehaviour>();
    popup.Display();
  }

  private void DisplayLeagueDetailsInfo()
  {
    LeaguesListPopupBehaviour popup = GenericPopupBehaviour.GetPopup("Leagues List Panel").GetComponent<LeaguesListPopupBehaviour>();
    popup.Display();
  }
  public void DisplayReplayPopup()
  {
    uberInfoPopup.Display(UberInfoPopupBehaviour.Page.Replays);
  }

  public void DisplayWarLogPopup()
  {
    uberInfoPopup.Display(UberInfoPopupBehaviour.Page.Wars);
  }

  public void DisplayChangelogPopup()
  {
    uberInfoPopup.Display(UberInfoPopupBehaviour.Page.Changelog);
  }

  /// <summary>
  /// ShowPage runs after Display, so the changelog is already the active page when it is moved to
  /// the requested page.
  /// </summary>
  public void DisplayChangelogPopup(int page)
  {
    uberInfoPopup.Display(UberInfoPopupBehaviour.Page.Changelog);
    uberInfoPopup.ChangelogPopup.ShowPage(page);
  }

  public void DisplaySpecialEventPopup()
  {
    ActivitiesPanel.Display(TabbedPopupBehaviour.PageType.SpecialEvent);
  }

  public void DisplayActivitiesPopup()
  {
    ActivitiesPanel.Display();
  }

  public void DisplayGuildBonusPopup()
  {
    uberInfoPopup.Display(UberInfoPopupBehaviour.Page.GuildBonus);
  }

  public void DisplayUnlockPvp()
  {
    // The lookup is tested through Unity object truthiness. The attack button's stamp is shown
    // whether or not the unlock panel exists.
    if (GenericPopupBehaviour.GetPopup("Pvp Unlock Panel"))
    {
      GenericPopupBehaviour.GetPopup("Pvp Unlock Panel").GetComponent<PvpUnlockPopupBehaviour>().Display();
    }
    AttackButton.transform.FindChild("ButtonStamp").gameObject.SetActive(true);
  }

  public void DisplayAchievementPopup()
  {
    AchievementPopupBehaviour popup = GenericPopupBehaviour.GetPopup("Achievements Panel").GetComponent<AchievementPopupBehaviour>();
    popup.Display();
  }

  public void DisplayArtifactStoragePopup()
  {
    ArtifactStoragePopupBehaviour popup = GenericPopupBehaviour.GetPopup("ArtifactStoragePanel").GetComponent<ArtifactStoragePopupBehaviour>();
    popup.Display(GameManager.GetPlayerData().Artifacts);
  }

  public void HidePvpStamp()
  {
    AttackButton.transform.FindChild("ButtonStamp").gameObject.SetActive(false);
  }

  public void ShowAchievementArrow()
  {
    AchievementButton.gameObject.SetActive(true);
    this.StartSecureCoroutine(GameManager.Instance.achievementHelper.ShowAchievementArrowSequence(AchievementButton.gameObject));
  }

  /// <summary>
  /// The stamp shows when either count is positive. The collect count wins because it is written
  /// last: 2 to collect and 1 new shows "2", while 0 to collect and 3 new shows "{new}". With both
  /// at zero the stamp hides and keeps its old text.
  /// </summary>
  public void DisplayAchievementsStamp(int achievementsToCollect, int newAchievements)
  {
    AchievementButton.transform.FindChild("AchievementStamp").gameObject.SetActive(achievementsToCollect > 0 || newAchievements > 0);
    SpriteText stampText = AchievementButton.transform.FindChild("AchievementStamp").transform.FindChild("AchievementStampLabel").GetComponent<SpriteText>();

    if (newAchievements > 0)
    {
      stampText.Text = "{new}";
    }
    if (achievementsToCollect > 0)
    {
      stampText.Text = achievementsToCollect.ToString();
    }
  }

  public void PointAtOrganize()
  {
    PointAtButton(OrganizeButton);
  }

  public void PointAtOnlineBonus()
  {
    PointAtButton(OnlineBonusButton);
  }

  /// <summary>
  /// Reveals the button's ShowMeArrow child, slides its panel in and schedules its hiding 10
  /// seconds later.
  /// </summary>
  private void PointAtButton(UIButton button)
  {
      Transform arrow = button.transform.Find("ShowMeArrow");
      arrow.GetComponent<PackedSprite>().Hide(false);
      arrow.GetComponent<UIPanel>().BringIn();

    this.StartSecureCoroutine(HideButtonArrowWithDelay(button));
  }

  private IEnumerator HideButtonArrowWithDelay(UIButton button)
  {
    yield return new WaitForSeconds(10);

    HideButtonArrow(button);
  }

  private void HideButtonArrow(UIButton button)
  {
    // The button or arrow may be gone by the time the 10-second wait ends. Unity's null comparison
    // also treats destroyed objects as null, so these checks skip them.
    if (button != null)
    {
      Transform arrow = button.transform.Find("ShowMeArrow");
      if (arrow != null)
      {
        arrow.GetComponent<PackedSprite>().Hide(true);
      }
    }
  }

  public void OnTutorialFinished()
  {
    SettingsPanel.GetComponent<SettingsPanel>().ShowSettingsButton();
    GenericPopupBehaviour.GetChatPanel().HideChatButton(false);
  }

  public void MakeAttackButtonBlink()
  {
    if (AttackButton.GetComponent<FadingSprite>() == null)
    {
      AttackButton.gameObject.AddComponent(typeof(FadingSprite));
      AttackButton.GetComponent<FadingSprite>().FadeToBlack();
      AttackButton.GetComponent<FadingSprite>().StartFade();
    }
  }

  public void StopAttackButtonBlink()
  {
    if (AttackButton.GetComponent<FadingSprite>() != null)
    {
      AttackButton.GetComponent<FadingSprite>().StopToNormal();
    }
  }

  /// <summary>
  /// Spawns the animation at the tree's screen position, starts it with the tree's shooting height
  /// and ID, then registers it under that ID.
  /// </summary>
  public void initGemTreeAnimation(Building buildingData)
  {
    GameObject treeAnim = ImportantGameObjectHolder.editMapManager.AddGemTreeAnimation(buildingData.GetScreenPosition());
    treeAnim.GetComponent<GemTreeAnimationBehaviour>().DisplayForTree(buildingData.GetShootingStartingHeight(), buildingData.ID);
    addGemTreeAnimation(buildingData.ID, treeAnim.GetComponent<GemTreeAnimationBehaviour>());
  }

  public void addGemTreeAnimation(int id, GemTreeAnimationBehaviour gemTreeAnim)
  {
    // Dictionary.Add throws on a duplicate key, so an ID must be removed or popped before it is
    // registered again.
    gemTreeAnimationDictionary.Add(id, gemTreeAnim);
  }

  public void RemoveTreeAnimFormDictionary(int id)
  {
    if (gemTreeAnimationDictionary.ContainsKey(id))
    {
      gemTreeAnimationDictionary.Remove(id);
    }
  }

  /// <summary>
  /// Removes the entry while returning it, so it can be taken only once. An unknown ID returns
  /// null.
  /// </summary>
  public GemTreeAnimationBehaviour PopTreeAnimFormDictionary(int id)
  {
    GemTreeAnimationBehaviour res = null;
    if (gemTreeAnimationDictionary.ContainsKey(id))
    {
      res = gemTreeAnimationDictionary[id];
      gemTreeAnimationDictionary.Remove(id);
    }
    return res;
  }

  /// <summary>
  /// Random.Range with integer bounds excludes the maximum, so every message and image index stays
  /// within 0..Length-1. The $lvl token becomes the level, so level 12 gives "12". Nothing is
  /// posted unless the FB session is logged in.
  /// </summary>
  public void PostLevelUpToWall()
  {
    int level = GameManager.GetPlayerData().level.Get();

    Dictionary<string, string> tokens = new Dictionary<string, string>();
    tokens.Add("$lvl", level.ToString());

    string message = levelUpMessages[UnityEngine.Random.Range(0, levelUpMessages.Length)];
    message = LanguageDictionary.Instance.ConvertText(message, tokens, false);

    int imageIndex = UnityEngine.Random.Range(0, levelUpImages.Length);
    string imageURL = "https://images.example/fb/open-graph/" + levelUpImages[imageIndex];

    imageIndex++;

    if (FB.IsLoggedIn)
    {
      string caption = LanguageDictionary.Instance.ConvertText("{fb_levelup_caption}", null, false);

      FB.Feed("",
      "https://apps.facebook.com/APP_NAMESPACE",
      caption,
      "",
      message,
      imageURL,
      "", "",
      "",
      "",
      null, null
      );
    }
  }

  /// <summary>
  /// Same flow as PostLevelUpToWall, with $myg replaced by the player's guild name and $opp by the
  /// opponent's name.
  /// </summary>
  public void PostWarEndToWall(string guildName, string opponentName)
  {
    Dictionary<string, string> tokens = new Dictionary<string, string>();
    tokens.Add("$myg", guildName);
    tokens.Add("$opp", opponentName);

    string message = WarEndMessages[UnityEngine.Random.Range(0, WarEndMessages.Length)];
    message = LanguageDictionary.Instance.ConvertText(message, tokens, false);

    int imageIndex = UnityEngine.Random.Range(0, WarEndImages.Length);
    string imageURL = "https://images.example/fb/open-graph/" + WarEndImages[imageIndex];

    imageIndex++;

    if (FB.IsLoggedIn)
    {
      string caption = LanguageDictionary.Instance.ConvertText("{fb_warend_caption}", null, false);

      FB.Feed("",
      "https://apps.facebook.com/APP_NAMESPACE",
      caption,
      "",
      message,
      imageURL,
      "", "",
      "",
      "",
      null, null
      );
    }
  }

  public void GetBonusOfferFromPack(int packId)
  {
    // No request is sent without a specialOfferPopup, because the response is handed to that
    // popup's handler.
    if (specialOfferPopup != null)
      GameManager.Instance.GetNetworkManager().GetSaleData(specialOfferPopup.OnSaleDataRequestCompleteHandler, packId);
  }

  /// <summary>
  /// Destroys every primary button, nulls the cached accelerate labels and empties the list, then
  /// clears the secondary buttons too.
  /// </summary>
  public void DestroyDisplayedBuildingButtons()
  {
    for (int i = 0; i < DisplayedButtons.Count; ++i)
    {
      Destroy(DisplayedButtons[i]);
    }

    accelerateButtonPriceLabel       = null;
    accelerateButtonDiscountLabel    = null;
    accelerateButtonOldPriceLabel    = null;

    DisplayedButtons.Clear();

    DestroyDisplayedSecondaryBuildingButtons();
  }

  public void DestroyDisplayedSecondaryBuildingButtons()
  {
    for (int i = 0; i < DisplayedSecondaryButtons.Count; ++i)
    {
      Destroy(DisplayedSecondaryButtons[i]);
    }

    DisplayedSecondaryButtons.Clear();
    // Resets the secondary buttons to hidden and moves the name label back to its primary
    // position.
    m_hideSecondaryButtons = true;

    BuildingNameLabel.transform.localPosition = m_buildingNamePositionPrimary;
  }

  private void OnDestroy()
  {
    // Cancels the 300-second repeat started by Arrange3ButtonRightBottomSide and drops its
    // subscriptions, so later calls don't reach this destroyed component.
    CancelInvoke("Arrange3ButtonRightBottomSide");
    Device.FullScreenChangedEvent -= FullScreenChangeEevent;
    Player player = GameManager.GetPlayerData();
    if (player != null)
    {
      // The online bonus callback is assigned null rather than unsubscribed, which clears every
      // handler on it.
      player.OnOnlineBonusUpdate = null;
      player.BonusClaimedEvent -= UpdatePlayerData;
      player.BuildingUpgradeCommencedEvent -= OnBuildingUpgradeCommenced;
    }

    if (notificationOnScreenIsEmpty != null)
    {
      GameManager.Instance.notificationManager.UnregisterFromQueue(notificationOnScreenIsEmpty);
    }

    gameObject.GetComponent<ResizeGuard>().ClearEvent();
    ImportantGameObjectHolder.editUIManager = null;
  }

  private void OnEnable()
  {
    // Registers this instance for other code. Only OnDestroy clears the registration again.
    ImportantGameObjectHolder.editUIManager = this;
  }

  // Common Button Callbacks

  public void ZoomIn(IUIObject obj)
  {
    var map = ImportantGameObjectHolder.editMapManager;
    // Unity's bool conversion is false for a missing or destroyed manager. A zoom target of 0
    // zooms in and 1 zooms out.
    if (map)
    {
      this.StartSecureCoroutine(map.Zoom(0f));
    }
  }

  public void ZoomOut(IUIObject obj)
  {
    var map = ImportantGameObjectHolder.editMapManager;
    if (map)
    {
      this.StartSecureCoroutine(map.Zoom(1f));
    }
  }

  /// <summary>
  /// Alternates the promo and redeem buttons on the parity of processRefreshButtons: even shows
  /// cross promo, odd shows redeem when it is enabled. The first call, at 0, starts a repeat every
  /// 300 seconds. The counter then runs 1, 2, … 100 and wraps from 101 to 1, so 0 never comes back
  /// and the repeat is never scheduled twice.
  /// </summary>
  public void Arrange3ButtonRightBottomSide()
  {
    if (SHOW_PROMO && processRefreshButtons % 2 == 0)
    {
      if (CrossPromoButton.gameObject.activeInHierarchy)
      {
        // Both early returns also skip the increment below, so the same button is tried again on
        // the next call.
        return;
      }

      activate3ButtonRightBottomSide(true);

      CrossPromoButton.GetComponent<UIPanel>().BringIn();

      if (processRefreshButtons == 0)
      {
        InvokeRepeating("Arrange3ButtonRightBottomSide", 300f, 300f);
     }
    }
    else if (SHOW_REDEEM_CODE)
    {
      if (RedeemCodeButton.gameObject.activeSelf)
      {
        return;
      }

      activate3ButtonRightBottomSide(false);
      RedeemCodeButton.GetComponent<UIPanel>().BringIn();
    }
    else if (!SHOW_PROMO)
    {
      hide3ButtonRightBottomSide();
    }
    
    if (SHOW_PROMO)
    {
      ++processRefreshButtons;
      if (processRefreshButtons > 100)
      {
        processRefreshButtons = 1;
      }
    }
  }

  /// <summary>
  /// Exactly one of the two buttons is active afterwards.
  /// </summary>
  private void activate3ButtonRightBottomSide(bool crossPromo)
  {
    CrossPromoButton.gameObject.SetActive(crossPromo);
    RedeemCodeButton.gameObject.SetActive(!crossPromo);
  }

  private void hide3ButtonRightBottomSide()
  {
    CrossPromoButton.gameObject.SetActive(false);
    RedeemCodeButton.gameObject.SetActive(false);
  }

  public void FindRedeemButton()
  {
    Transform trans = BottomUIPanel.transform.Find("ButtonsRightPanel");
    RedeemCodeButton = trans.Find("RedeemCodeButton").GetComponent<UIButton>();
  }

  public void SetPromoCode(bool enable)
  {
    Player player = GameManager.GetPlayerData();
    // The incoming flag can only be narrowed: a missing player or any board game content forces it
    // to false. The result goes to both the flag and the info popup.
    enable &=
      player != null &&
      !player.BoardGameContent &&
      !GameManager.Instance.IsExclusiveBoardgameContentPresent();

    SHOW_REDEEM_CODE = enable;
    uberInfoPopup.UnlockPromoCode(enable);
  }
}
