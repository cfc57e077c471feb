/*
 * Drives the on-screen HUD of an attack battle, from the scouting phase through the fight to
 * leaving the scene. Start creates the map manager if none exists and calls Init, which subscribes
 * to the BattleContext events and builds the troop and hero buttons. Init also adapts the HUD for
 * replay, visit, mission or guild war battles. Context events only raise flags such as
 * troopLeftChanged and lootLeftChanged, and Update redraws timers, troop counts, loot bars and
 * damage from those flags each frame. Button and key presses are passed to the AttackMapManager
 * held in ImportantGameObjectHolder. The finish, leave and next-opponent paths end in scene loads
 * started as coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SOLNOZO;
using SOLNOZO.Model;
using static SOLNOZO.Model.BattleRestrictions;
using UnityEngine;
using static SOLNOZO.Model.BattleContext;

public class AttackUIManager : MonoBehaviour
{
    /// <summary>
    /// Count labels of the troop buttons, indexed by sorted button position rather than by troop
    /// id; with 41 slots, at most 41 troop types can get a button.
    /// </summary>
    private SpriteText[] troopLeftTexts = new SpriteText[41];
    /// <summary>
    /// Last count drawn on each troop button, at the same index as troopLeftTexts;
    /// RedrawTroopsCount compares against it so a label is rewritten only when its count differs,
    /// and blocked troops stay at 0.
    /// </summary>
    private int[] troopLeft = new int[41];
    /// <summary>
    /// Troop radio buttons in sorted position order, filled by GenerateTroopButtons; slots past the
    /// last troop stay null, which OnGUI and OnSelectHeroClick check before use.
    /// </summary>
    private UIRadioBtn[] buttons = new UIRadioBtn[41];
    /// <summary>
    /// Hero buttons are filled from index 0 with the usable heroes only, so index i is the i-th
    /// active, non-training hero and not a fixed hero slot.
    /// </summary>
    public UIRadioBtn[] heroButtons = new UIRadioBtn[3];
    /// <summary>
    /// Fade components of the hero faces, set only for heroes that are not blocked; blocked or
    /// unused slots stay null, hence the null checks wherever they are toggled.
    /// </summary>
    private FadingSprite[] heroButtonsFaders = new FadingSprite[3];

    /// <summary>
    /// Set by the AttackerReleasedTroopEvent handler and read by Update, which calls
    /// RedrawTroopsCount while it is true.
    /// </summary>
    private bool troopLeftChanged = false;
    /// <summary>
    /// Starts at -1 so the first Update always sees a change, because real damage (1 -
    /// defenderHPLeftRatio) is never negative for ratios up to 1.
    /// </summary>
    private float lastDamage = -1;
    /// <summary>
    /// Shared by TransitionUIToFightMode, whose draining loop runs while it is true, and
    /// UpdateLoots, which clears it once any loot has been taken so the real values take over the
    /// bars.
    /// </summary>
    private bool transitioningAnimation = false;
    private CenteredButtonLayout troopButtonsContainer;

    public SpriteText TimeLeftLabel;
    public SpriteText BattleStartingLabel;
    public GameObject WarBanner;
    public GameObject WarSubBanner;
    public SpriteText AtWarWith;
    public SpriteText VictoryPoints;
    public SpriteText DefeatPoints;

    public SpriteText LootablesLabel;
    public SpriteText OpponentNameLabel;
    public SpriteText OpponentLevelLabel;
    public SpriteText LeftToLootLabel;
    public SpriteText OpponentCrowns;
    public GameObject Countdown;
    public SpriteText BattleArtifactInfo;

    public GameObject OpponentCrownsIcon;
    public GameObject OpponentLevelIcon;

    public UIProgressBar GoldProgressBar;
    public UIProgressBar BeerProgressBar;
    public UIProgressBar NectarProgressBar;

    public SpriteText DamageLabel;
    public UIButton NextButton;
    public UIButton FinishBattleButton;
    public UIButton ReportBattleButton;
    public SpriteText FinishBattleButtonLabel;

    public GameObject FinishBattleButtonIcon;

    public UIButton ReplayButton;
    public UIPanel[] TopPanels;
    public UIPanel ActionsButtonsPanel;
    public UIPanel SettingsPanel;
    public UIPanel SummaryScreen;

    public UIPanel HeroPanel;

    public GameObject AddUnitButtonPrefab;
    public GameObject StarEarnedPanel;
    [SerializeField]
    private GameObject m_worthyOpponnentIcon;

    public ReportBattlePopupBehaviour reportBattlePanel;
    public InstantBattlePopupBehaviour instantBattlePanel;
    public RegainTroopsPopupBehaviour regainTroopsPanel;
    public GameObject compassesPanel;
    public SpriteText compassesText;
    public UIPanel guildWarPanel;
    public GameObject battleCostLabel;

    public GameObject[] stars;
    public GameObject[] starsBackground;

    [SerializeField]
    public ReplayRecording m_replayRecording;
    public UIButton NextOponentButton;
    public UIButton PrevOponentButton;

    public UIPanel heroCirclePanel;
    public SpriteText heroHint;

    public UIPanel specialAttackPanel;
    public UIButton specialAttackButton;
    public UIProgressBar specialAttackCooldown;
    public SpriteText specialAttackLablel;
    public PackedSprite specialAttackIcon;
    public GameObject specialAttackLock;
    /// <summary>
    /// Colour of the special attack button while usable, chosen in AdaptSpecialAttackButton and
    /// reapplied by UnlockSpecialAttackButton after a lock has greyed it.
    /// </summary>
    private Color specialAttackIconActiveColor;
    /// <summary>
    /// Read every 3 seconds by PulseSpecialAttackButton; UnlockSpecialAttackButton sets it and
    /// LockSpecialAttackButton clears it.
    /// </summary>
    private bool specialAttackButtonPulse = false;
    /// <summary>
    /// Health bar of the released hero's button, set in AnimateHeroButtons and refreshed by
    /// RefreshHealthBar from the hero's damage and heal events.
    /// </summary>
    private UIProgressBar activeHeroHealthBar;

    private Color Green = new Color(0.80784315f, 0.92156863f, 0.31764707f, 1f);
    private Color Red = new Color(1f, 0.22745098f, 0.047058824f, 1f);
    private Color White = new Color(1f, 1f, 1f, 1f);

    public GameObject VikingsMapManager;
    public GameObject UndeadsMapManager;

    public bool star50PercentDisplayed = false;
    public bool starTownhallDisplayed = false;
    public bool star100PercentDisplayed = false;

    /// <summary>
    /// True while the leave confirmation popup is open, so FinishBattle knows to close it before
    /// finishing.
    /// </summary>
    private bool isLeaveConfirmationShowed = false;
    /// <summary>
    /// Lets a replay show the battle artifact bonus only once, the first frame after playback
    /// starts.
    /// </summary>
    private bool isBattleArtifactBonusDisplayed = false;

    public delegate void OnEndBattleExithandler();

    /// <summary>
    /// Raised once by LeaveBattle and then cleared, so listeners are called at most once per exit
    /// and are not kept across scenes.
    /// </summary>
    public event OnEndBattleExithandler OnEndBattleExitEvent;

    /// <summary>
    /// Tints a worthy opponent star with the Gold or Silver palette, doing nothing when starObject
    /// is null. With onlyStar the PackedSprite on starObject is recoloured and keeps its current
    /// alpha, so a star that is fading keeps its transparency. Otherwise three children are
    /// recoloured at full colour: "Star", "Glow" and the nested "Glow/Glow" for the flare. Those
    /// children must exist, or Find returns null and the call throws.
    /// </summary>
    public static void PrepareWorthOpponentStar(GameObject starObject,bool isGold,bool onlyStar)
    {
        Color Silver = new Color(0.91764706f,0.5882353f,0.5882353f);
        Color Gold = new Color(0.7019608f,0.23137255f, 1f);

        Color SilverGlow = new Color(0.95686275f,0.6f,0.3254902f);
        Color GoldGlow = new Color(0.95686275f,0.3254902f,0.8862745f);

        Color SilverFlare = new Color(0.8627451f,0.3764706f,0.023529412f);
        Color GoldFlare = new Color(0.5803922f,0.023529412f,0.8627451f);

        if (starObject==null)
            return;

        if (isGold)
        {
            if (onlyStar)
            {
                float alpha = starObject.GetComponent<PackedSprite>().Color.a;
                starObject.GetComponent<PackedSprite>().SetColor(new Color(Gold.r,Gold.g,Gold.b,alpha));

            }
            else
            {
                starObject.transform.Find("Star").GetComponent<PackedSprite>().SetColor(Gold);
                starObject.transform.Find("Glow").GetComponent<PackedSprite>().SetColor(GoldGlow);
                starObject.transform.Find("Glow").Find("Glow").GetComponent<PackedSprite>().SetColor(GoldFlare);
            }
        }
        else
        {
            if (onlyStar)
            {
                float alpha = starObject.GetComponent<PackedSprite>().Color.a;
                starObject.GetComponent<PackedSprite>().SetColor(new Color(Silver.r,Silver.g,Silver.b,alpha));
            }
            else
            {
                starObject.transform.Find("Star").GetComponent<PackedSprite>().SetColor(Silver);
                starObject.transform.Find("Glow").GetComponent<PackedSprite>().SetColor(SilverGlow);
                starObject.transform.Find("Glow").Find("Glow").GetComponent<PackedSprite>().SetColor(SilverFlare);
            }
        }

    }

    // Use this for initialization
    public void Start()
    {
        // Any exception in setup, including one caused by a missing battle context, is sent
        // through SendExceptionLog instead of breaking the scene.
        try
        {
            // Resets the time scale, because FastForwardReplay may have left it at 2 or 4 from an
            // earlier replay.
            Time.timeScale = 1f;
            BattleContext context = GameManager.GetBattleContext();
            // The map manager is created only once per scene; when one already exists, Init is not
            // called again from here.
            if (ImportantGameObjectHolder.attackMapManager == null && context != null)
            {
                switch (context.Defender.mapType)
                {
                    case MapType.Viking:
                        ImportantGameObjectHolder.attackMapManager =
                        (Instantiate(VikingsMapManager) as GameObject).GetComponent<AttackMapManager>();
                        break;

                    case MapType.Undead:
                        ImportantGameObjectHolder.attackMapManager =
                        (Instantiate(UndeadsMapManager) as GameObject).GetComponent<AttackMapManager>();
                        break;

                    default:
                        ImportantGameObjectHolder.attackMapManager =
                        (Instantiate(VikingsMapManager) as GameObject).GetComponent<AttackMapManager>();
                        break;
                }
                // Parenting to this object ties the map manager's lifetime to the HUD, and its
                // Start is called directly so it is ready before Init uses it for replay preload
                // or troop selection.
                ImportantGameObjectHolder.attackMapManager.transform.parent = transform;
                ImportantGameObjectHolder.attackMapManager.Start();
                Init();
            }


            if (context.isMission)
            {
                TimeLeftLabel.Hide(true);
                BattleStartingLabel.Hide(true);
            }

            // The paid next-opponent button appears only for ordinary random attacks, and it is
            // hidden for replays, visits, revenges, missions, guild war battles and guild quest
            // maps.
            NextButton.gameObject.SetActive(!context.isReplay && !context.isVisit && !context.isRevenge && !context.isMission && !context.isGuildWarBattle && !context.isGuildQuestMap);
            ReplayButton.gameObject.SetActive(context.isReplay);
            FinishBattleButton.gameObject.SetActive(!GameManager.GetPlayerData().IsInTutorial());
            ReportBattleButton.gameObject.SetActive(!context.isMission);
            ResizeGuard rg = gameObject.GetComponent<ResizeGuard>();
            // AlignUI runs again on every resize reported by the ResizeGuard; OnDestroy clears
            // that event.
            rg.OnResize += AlignUI;

            if (regainTroopsPanel == null)
            {
                // Looked up by name without activating it, so the popup exists before
                // CheckRegainPanel may need it.
                regainTroopsPanel = GenericPopupBehaviour.GetPopupWithoutActivation("Troops Regained Panel").GetComponent<RegainTroopsPopupBehaviour>();
            }
            regainTroopsPanel.showFirstTime = true;
        }
        catch (Exception e)
        {
            GameManager.Instance.SendExceptionLog(e);
        }
    }

    /// <summary>
    /// Chooses the HUD variant, subscribes to the battle events that feed Update, and builds the
    /// controls for the battle type. Level 1 of the level switchers is used when nectar is not yet
    /// introduced or the battle is a mission, and level 2 otherwise. This decides whether the
    /// nectar parts of the top panel and summary screen are shown. The four event subscriptions
    /// made here are removed again in OnDestroy.
    /// </summary>
    public void Init()
    {
        BattleContext context = GameManager.GetBattleContext();
        SummaryScreen.GetComponent<LevelSwitcherBehaviour>().UpdateToLevel(!GameManager.Instance.isNectarIntroduced || context.isMission ? 1 : 2);
        UITools.UpdateAllChildrenLevelSwitcherBehaviour(SummaryScreen.transform, !GameManager.Instance.isNectarIntroduced || context.isMission ? 1 : 2);

        TopPanels[0].GetComponent<LevelSwitcherBehaviour>().UpdateToLevel(!GameManager.Instance.isNectarIntroduced || context.isMission ? 1 : 2);
        UITools.UpdateAllChildrenLevelSwitcherBehaviour(TopPanels[0].transform, !GameManager.Instance.isNectarIntroduced || context.isMission ? 1 : 2);

        context.AttackerReleasedTroopEvent += UpdateAllTroopsCount;
        context.BattleStartedEvent += OnBattleStartHandler;
        context.BattleFinishedEvent += OnBattleFinishHandler;
        context.AttackerReceivedLootEvent += UpdateLootsHandler;

        // Binding the buttons to this component lets the method names assigned to methodToInvoke,
        // such as "ConfirmFinishBattle" or "LeaveBattleButtonPress", resolve to methods of this
        // class.
        NextButton.scriptWithMethodToInvoke = this;
        FinishBattleButton.scriptWithMethodToInvoke = this;
        ReplayButton.scriptWithMethodToInvoke = this;

        // Forces the first Update to draw troop counts, and lastDamage -1 forces the damage label
        // to be drawn.
        troopLeftChanged = true;
        lastDamage = -1;
        if (context.isReplay)
        {
            AdaptHUDToReplay();
            // Replays load every unit type up front, since no troop buttons are generated for
            // them.
            ImportantGameObjectHolder.attackMapManager.PreloadUnitsForReplay();
            ShowWarBanner(false);
        }
        else if (context.isVisit)
        {
            AdaptHUDToVisit();
            ShowWarBanner(false);
        }
        else
        {
            // Normal, mission and guild war attacks get full controls; UpdateHeroButtons relies on
            // the troop buttons existing, since hero selection clears them.
            GenerateTroopButtons();
            UpdateLoots();
            UpdateOpponentDataAndNextButton();
            ShowWarBanner(!context.isMission);
            UpdateHeroButtons();
        }

        // Found by name in the scene, so an object named "Countdown" must exist for Update's
        // scouting countdown.
        Countdown = GameObject.Find("Countdown");

        if (context.isGuildWarBattle && !context.isReplay)
        {
            // During guild war scouting the top-left area shows available loot instead of the
            // opponent; TransitionUIToFightMode switches it back to loot and restores the stars
            // and damage label.
            OpponentNameLabel.Text = "{AvailableLoot}";

            compassesPanel.SetActive(true);
            DamageLabel.gameObject.SetActive(false); //this is set only when a percentage starts
            LootablesLabel.gameObject.SetActive(false);
            EnableDisableStars(false);
            OpponentLevelIcon.SetActive(false);

            guildWarPanel.GetComponent<GuildAttackVisualsFiller>().InitMainPanel();

            Player player = context.Attacker;
            compassesText.SetText(player.War.TicketsCurrent + " $co");

            NextButton.gameObject.SetActive(false);
            NextOponentButton.gameObject.SetActive(true);
            NextOponentButton.GetComponent<GuildAttackVisualsFiller>().SetPrevNextButton(false);
            PrevOponentButton.gameObject.SetActive(true);
            PrevOponentButton.GetComponent<GuildAttackVisualsFiller>().SetPrevNextButton(true);

            // SetPrevNextButton may deactivate the previous button; in that case the next button
            // moves to its position so no gap is left.
            if (!PrevOponentButton.gameObject.activeSelf)
            {
                NextOponentButton.transform.localPosition = PrevOponentButton.transform.localPosition;
            }
        }

        // Initialised for every battle type, after the HUD is set up, so OnBattleStarted and
        // OnBattleFinished have a prepared recording.
        m_replayRecording.Init();
    }

    private void EnableDisableStars(bool enable)
    {
        foreach (GameObject star in stars)
            star.SetActive(enable);

        foreach (GameObject starBgn in starsBackground)
            starBgn.SetActive(enable);
    }

    /// <summary>
    /// Sets the war banner and moves the two timer labels according to the battle type. A guild war
    /// battle clears both labels, pins them at fixed heights and hides the banner. When a guild war
    /// is running against any guild, the banner shows guild points plus crowns for a win and crowns
    /// lost for a defeat. In other cases show raises the labels 30 units and the banner 35 units
    /// and shows crowns only. With show false the labels go to fixed lower heights and the banner
    /// is hidden.
    /// </summary>
    public void ShowWarBanner(bool show)
    {
        if (show && GameManager.GetBattleContext().isGuildWarBattle)
        {
            TimeLeftLabel.transform.localPosition = new Vector3(TimeLeftLabel.transform.localPosition.x, -125, TimeLeftLabel.transform.localPosition.z);
            TimeLeftLabel.SetText(string.Empty);
            BattleStartingLabel.transform.localPosition = new Vector3(BattleStartingLabel.transform.localPosition.x, -98, BattleStartingLabel.transform.localPosition.z);
            BattleStartingLabel.SetText(string.Empty);
            WarBanner.SetActive(false);
        }
        else
            if (show && GameManager.Instance.IsGuildWarActive())
            {
                SOLNOZO.Model.WarData war = GameManager.GetPlayerData().War;
                AtWarWith.Text = "{attack_ui_war_against} " + GameManager.Instance.GuildWarData.oponentGuildName ;
                // Green and White are Color values turned to strings inside the text, so the
                // label's markup colours the heading and the amount; 3 is passed to GetPointsToWin
                // together with the context and war data.
                VictoryPoints.Text = Green.ToString() + "{Victory}:\n" + White + "+" + GuildWar.GetPointsToWin(GameManager.GetBattleContext(), 3, war) + " {points}" +
                    " +" + GetCrownsToWin() + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Crowns);
                DefeatPoints.Text = Red.ToString() + "{Defeat}:\n" + White + "-" + GetCrownsToLose() + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Crowns);
            }
            else
            {
                if (show)
                {
                    // These offsets are relative to the current position, so each call with show
                    // true in this branch moves the labels again.
                    TimeLeftLabel.transform.localPosition = new Vector3(TimeLeftLabel.transform.localPosition.x, TimeLeftLabel.transform.localPosition.y + 30, TimeLeftLabel.transform.localPosition.z);
                    BattleStartingLabel.transform.localPosition = new Vector3(BattleStartingLabel.transform.localPosition.x, BattleStartingLabel.transform.localPosition.y + 30, BattleStartingLabel.transform.localPosition.z);
                    WarBanner.transform.localPosition = new Vector3(WarBanner.transform.localPosition.x, WarBanner.transform.localPosition.y + 35, WarBanner.transform.localPosition.z);
                    VictoryPoints.SetCharacterSize(28);
                    DefeatPoints.SetCharacterSize(28);
                    VictoryPoints.Text = Green.ToString() + "{Victory}:\n" + White + "+" + GetCrownsToWin() + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Crowns);
                    DefeatPoints.Text = Red.ToString() + "{Defeat}:\n" + White + "-" + GetCrownsToLose() + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Crowns);
                    WarSubBanner.SetActive(false);
                }
                else
                {
                    TimeLeftLabel.transform.localPosition = new Vector3(TimeLeftLabel.transform.localPosition.x, -30, TimeLeftLabel.transform.localPosition.z);
                    BattleStartingLabel.transform.localPosition = new Vector3(BattleStartingLabel.transform.localPosition.x, -7, BattleStartingLabel.transform.localPosition.z);
                    WarBanner.SetActive(false);
                }
            }
    }

    public int GetCrownsToLose()
    {
        return GameManager.GetBattleContext().GetCrownsIfDefenderWins();
    }

    /// <summary>
    /// Crowns a win is worth. When the attacker started with more than 25000 crowns and the
    /// defender started with fewer than the attacker, the value is fixed at 3; otherwise the
    /// context's maximum applies. For example, 26000 against 20000 gives 3, while 26000 against
    /// 27000 falls through to GetMaxCrownsIfAttackerWins.
    /// </summary>
    public int GetCrownsToWin()
    {
        if (GameManager.GetBattleContext().attackerCrownsAtStartOfBattle.Get() > 25000 &&
            GameManager.GetBattleContext().defenderCrownsAtStartOfBattle.Get() < GameManager.GetBattleContext().attackerCrownsAtStartOfBattle.Get())
            return 3;
        else
            return GameManager.GetBattleContext().GetMaxCrownsIfAttackerWins();
    }

    public void ShowDoubleWarPointsIfNeeded()
    {
        // Runs only while a guild war is active, the war banner is visible, and the defender
        // belongs to the guild the war is against.
        if (GameManager.Instance.IsGuildWarActive() && WarBanner.activeSelf && GameManager.Instance.GuildWarData.oponentGuildId == GameManager.GetBattleContext().Defender.gid)
        {
            MonoBehaviorExt.StartSecureCoroutine(this, ShowDoubleWarPoints(), null);
        }
    }

    /// <summary>
    /// Animates the banner values doubling. It waits for the frames of one second, posts the enemy
    /// guild notice, and waits for the frames of 400 ms. Then it redraws both labels 11 times, with
    /// i/10 going from 0 to 1, and waits the frames of 150 ms between steps. For example, starting
    /// victory points of 40 show 40, 44, 48 and so on up to 80; the defeat value, taken from
    /// GetPointsToLose, is shown with its own sign and doubled the same way.
    /// </summary>
    private IEnumerator ShowDoubleWarPoints()
    {
        int startingVictoryPoints = GuildWar.GetPointsToWin(GameManager.GetBattleContext(), 3, GameManager.GetPlayerData().War);
        int startingDefeatPoints = GuildWar.GetPointsToLose(-1, GameManager.GetPlayerData().townHall.level.Get());

        for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_1000MS; i++) { yield return new WaitForFixedUpdate(); }

        ImportantGameObjectHolder.notificationPanel.AddText("{notification_enemyguild}");

        for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_400MS; i++) { yield return new WaitForFixedUpdate(); }

        for (int i = 0; i <= 10; i++)
        {
            VictoryPoints.Text = Green.ToString() + "{Victory}:\n" + White + "+" + (int)Mathf.Lerp(startingVictoryPoints, startingVictoryPoints * 2, i / 10f) + " {points}" +
                " +" + GetCrownsToWin() + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Crowns);
            DefeatPoints.Text = Red.ToString() + "{Defeat}:\n" + White + (int)Mathf.Lerp(startingDefeatPoints, startingDefeatPoints * 2, i / 10f) + " {points}" + " -" + GetCrownsToLose() + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Crowns);
            for (int j = 0; j < WorldStats.FRAME_NUMBER_FOR_150MS; j++) { yield return new WaitForFixedUpdate(); }
        }

        yield break;
    }

    /// <summary>
    /// Runs once when the battle starts, switching the HUD from scouting to fighting. It shows or
    /// hides the war sub panel, swaps the guild war scouting widgets for the fight ones, hides the
    /// next button, and turns the finish button into a confirmed leave. Then, while
    /// transitioningAnimation stays true, it lowers each loot bar by 0.05 per frame. Each bar is
    /// floored at the value the defender's GetLooted call returns. From a full bar at 1 that takes
    /// about 20 frames when nothing is looted. The loop ends when all three bars reach 0, or when
    /// UpdateLoots clears the flag because loot has been taken.
    /// </summary>
    private IEnumerator TransitionUIToFightMode()
    {
        transitioningAnimation = true;

        if (WarBanner.activeSelf == true)
        {
            // Only one panel in the scene
            // So just search for the object
            foreach (UIPanel panel in TopPanels)
            {
                if (panel.gameObject.name == "Top Panel")
                {
                    if (WarSubBanner.activeSelf == true)
                    {
                        // With the sub banner active the inner panel is brought in; otherwise it
                        // is dismissed so only the timer remains.
                        panel.transform.FindChild("Panel").GetComponent<UIPanel>().BringIn();
                    }
                    else
                    {
                        panel.transform.FindChild("Panel").GetComponent<UIPanel>().Dismiss();
                    }
                }
            }
        }

        BattleContext context = GameManager.GetBattleContext();

        if (context.isGuildWarBattle)
        {
            OpponentNameLabel.Text = "{attackui_loot}";

            battleCostLabel.transform.parent.gameObject.SetActive(false);
            EnableDisableStars(true);
            compassesPanel.SetActive(false);
            DamageLabel.gameObject.SetActive(true);
            NextOponentButton.SetState((int)UIButton.CONTROL_STATE.DISABLED);
            NextOponentButton.GetComponent<UIPanel>().BringIn();
            PrevOponentButton.SetState((int)UIButton.CONTROL_STATE.DISABLED);
            PrevOponentButton.GetComponent<UIPanel>().BringIn();
        }
        ShowBattleArtifactBonus();

        Player defender = GameManager.GetBattleContext().Defender;
        NextButton.GetComponent<UIPanel>().Dismiss();
        if (!GameManager.GetBattleContext().isMission && !GameManager.GetBattleContext().isGuildQuestMap)
        {
            // Missions and guild quest maps keep the finish button's original action; other
            // battles ask for confirmation before leaving.
            FinishBattleButton.Color = new Color(0.82f, 0.5f, 0.41f);
            FinishBattleButton.methodToInvoke = "ConfirmFinishBattle";
        }
        BattleStartingLabel.Text = "{attack_ui_battle_end}";

        while (transitioningAnimation)
        {
            NectarProgressBar.Value = ((NectarProgressBar.Value - 0.05f) < defender.GetLootedNectar()) ? defender.GetLootedNectar() : NectarProgressBar.Value - 0.05f;
            // Without this check a defender with no lootable nectar still shows "0" instead of a
            // product with zero.
            if (defender.GetLootableNectar() > 0)
            {
                NectarProgressBar.Text = ((int)(defender.GetLootableNectar() * NectarProgressBar.Value)).ToString();
            }
            else
            {
                NectarProgressBar.Text = "0";
            }

            BeerProgressBar.Value = ((BeerProgressBar.Value - 0.05f) < defender.GetLootedBeer()) ? defender.GetLootedBeer() : BeerProgressBar.Value - 0.05f;
            BeerProgressBar.Text = ((int)(defender.GetLootableBeer() * BeerProgressBar.Value)).ToString();

            GoldProgressBar.Value = ((GoldProgressBar.Value - 0.05f) < defender.GetLootedGold()) ? defender.GetLootedGold() : GoldProgressBar.Value - 0.05f;
            GoldProgressBar.Text = ((int)(defender.GetLootableGold() * GoldProgressBar.Value)).ToString();

            if (NectarProgressBar.Value <= 0 && BeerProgressBar.Value <= 0f && GoldProgressBar.Value <= 0f)
            {
                transitioningAnimation = false;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Shows the attacker's active battle artifact, chosen for the server battle start time rather
    /// than the current time, so live attacks and replays pick the same artifact.
    /// </summary>
    private void ShowBattleArtifactBonus()
    {
        Artifact battleArtifact = GameManager.GetBattleContext().Attacker.Artifacts.GetActive(Artifact.Type.Battle, GameManager.GetBattleContext().GetServerBattleStartTimeInMillisecond());
        if (battleArtifact != null)
        {
            MonoBehaviorExt.StartSecureCoroutine(this, AnimateBattleArtifact(battleArtifact), null);
        }
    }

    private IEnumerator AnimateBattleArtifact(Artifact artifact)
    {
        // In replays the heading gets a red colour tag; in live battles no prefix is added. The
        // panel stays up 4 seconds.
        BattleArtifactInfo.SetText((GameManager.GetBattleContext().isReplay == false ? string.Empty : "[#FF0000]") + "{Loot_Artifact_Bonus}[#]$nl" + artifact.GetDescription(), artifact.GetDescriptionTags());
        BattleArtifactInfo.GetComponent<UIPanel>().BringIn();
        yield return new WaitForSeconds(4);
        BattleArtifactInfo.GetComponent<UIPanel>().Dismiss();
    }

    /// <summary>
    /// Fills the opponent name, level and crowns and the next-opponent price for the battle type.
    /// Missions on a quest map store the name as '*'-separated entries that LanguageHelper resolves
    /// for the current language. Other missions wrap the name in braces so it is used as a text
    /// key. The worthy opponent star appears only outside guild wars, for even fights, when the
    /// attacker is in a guild (gid &gt; 0).
    /// </summary>
    protected void UpdateOpponentDataAndNextButton()
    {
        BattleContext context = GameManager.GetBattleContext();
        Player defender = GameManager.GetBattleContext().Defender;
        //depending on battle type here we can switch
        if (context.isMission)
        {
            string labelText = defender.pseudo;
            if (context.isQuestMap)
            {
                string[] parsedNames = labelText.Split('*');
                labelText = LanguageHelper.Instance.GetStringByLanguage(parsedNames);
            }
            else
            {
                labelText = "{"+defender.pseudo+"}";
            }

            OpponentNameLabel.Text = labelText;
            OpponentCrownsIcon.SetActive(false);
            OpponentLevelIcon.SetActive(false);
        }
        else if (context.isGuildQuestMap)
        {
            OpponentNameLabel.Text = defender.pseudo;
            OpponentCrownsIcon.SetActive(false);
            OpponentLevelIcon.SetActive(false);
        }
        else
        {
            OpponentNameLabel.Text = defender.pseudo;
            OpponentCrownsIcon.SetActive(false);
            OpponentLevelIcon.SetActive(true);
            OpponentLevelLabel.Text = defender.level.Get().ToString();
            OpponentCrowns.Text = (defender.GetCrowns()).ToString();
            if (!context.isGuildWarBattle && context.IsAnEvenFight && context.Attacker.gid > 0)
            {
                m_worthyOpponnentIcon.SetActive(true);
                PrepareWorthOpponentStar(m_worthyOpponnentIcon, context.IsAttackerGoldWorthy, false);
            }
        }

        int price = WorldStats.GetPriceForNextOpponent(context.Attacker.GetTownhallLevel());
        // The price is drawn white when the attacker has at least that much gold and red
        // otherwise; for example, a price of 500 against 400 gold is shown in red.
        NextButton.Text = (price <= context.Attacker.GetGold() ? "[#FFFFFFFF]" : "[#D12F1FFF]") + price + " [#FFFFFFFF]" + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Gold);
    }

    /// <summary>
    /// Only raises a flag; Update calls UpdateLoots on the next frame, so a burst of loot events
    /// costs one redraw per frame.
    /// </summary>
    protected void UpdateLootsHandler()
    {
        lootLeftChanged = true;
    }

    private bool lootLeftChanged;

    /// <summary>
    /// Redraws the three loot bars. While scouting, each bar is full and shows the defender's whole
    /// lootable amount. Once the fight has started, the text shows the amount looted and the bar
    /// shows it as a fraction of the lootable amount. A lootable amount of 0 gives an empty bar
    /// instead of a division by zero. For example, 300 looted of 1200 lootable gold shows "300"
    /// with the bar at 0.25.
    /// </summary>
    protected void UpdateLoots()
    {
        lootLeftChanged = false;
        Player defender = GameManager.GetBattleContext().Defender;
        if (GameManager.GetBattleContext().State == BattleState.Scooting)
        {
            NectarProgressBar.Text = defender.GetLootableNectar().ToString();
            NectarProgressBar.Value = 1f;
            BeerProgressBar.Text = defender.GetLootableBeer().ToString();
            BeerProgressBar.Value = 1f;
            GoldProgressBar.Text = defender.GetLootableGold().ToString();
            GoldProgressBar.Value = 1f;
        }
        else
        {
            if (transitioningAnimation)
            {
                // The first real loot ends the draining animation, so the bars are not pulled down
                // again over the real values.
                if (defender.GetLootedNectar() > 0 || defender.GetLootedBeer() > 0 || defender.GetLootedGold() > 0)
                {
                    transitioningAnimation = false;
                }
            }
            // Nectar text is capped at the lootable amount and uses the absolute value of the
            // looted amount, unlike beer and gold, which print the looted value as it is.
            NectarProgressBar.Text = Math.Min(defender.GetLootableNectar(),Math.Abs(defender.GetLootedNectar())).ToString();
            NectarProgressBar.Value = defender.GetLootableNectar() > 0 ? (float)defender.GetLootedNectar() / defender.GetLootableNectar() : 0f;

            BeerProgressBar.Text = defender.GetLootedBeer().ToString();
            BeerProgressBar.Value = defender.GetLootableBeer() > 0 ? (float)defender.GetLootedBeer() / defender.GetLootableBeer() : 0f;

            GoldProgressBar.Text = defender.GetLootedGold().ToString();
            GoldProgressBar.Value = defender.GetLootableGold() > 0 ? (float)defender.GetLootedGold() / defender.GetLootableGold() : 0f;
        }
    }

    /// <summary>
    /// In replays the top-left shows who attacked instead of the loot bars, and the finish button
    /// leaves directly without confirmation.
    /// </summary>
    private void AdaptHUDToReplay()
    {
        OverrideTopLeftContent("{attack_from}\n" + GameManager.GetBattleContext().Attacker.pseudo);

        NextButton.gameObject.SetActive(false);
        FinishBattleButton.methodToInvoke = "LeaveBattleButtonPress";
        BattleStartingLabel.Text = "{attack_ui_replay_end}";

        GameObject.Find("Hero Panel Container").SetActive(false);
    }

    /// <summary>
    /// Visits only show whose village it is and a two-line return home label. Finish leaves
    /// directly, and the top, top right and hero containers are turned off by name, so they must be
    /// active when this runs or Find will not return them.
    /// </summary>
    private void AdaptHUDToVisit()
    {
        OverrideTopLeftContent("{visiting}\n" + GameManager.GetBattleContext().Defender.pseudo);
        NextButton.gameObject.SetActive(false);
        ReplayButton.gameObject.SetActive(false);
        FinishBattleButton.methodToInvoke = "LeaveBattleButtonPress";

        GameObject.Find("Top Panel").SetActive(false);
        GameObject.Find("Top Right Container").SetActive(false);
        GameObject.Find("Hero Panel Container").SetActive(false);
        FinishBattleButtonLabel.Text = "{atack_ui_return_home_line1}\n{attack_ui_return_home_line2}";
        FinishBattleButtonLabel.transform.localPosition = new Vector3(7.5f, FinishBattleButtonLabel.transform.localPosition.y - 3, FinishBattleButtonLabel.transform.localPosition.z);
        FinishBattleButtonIcon.SetActive(false);
    }

    /// <summary>
    /// Hides the opponent icons and loot bars and puts the given text at y 0 with unit scale in the
    /// top-left label, for replays and visits.
    /// </summary>
    private void OverrideTopLeftContent(string newLabelText)
    {
        OpponentCrownsIcon.SetActive(false);
        OpponentLevelIcon.SetActive(false);
        LeftToLootLabel.gameObject.SetActive(false);
        NectarProgressBar.gameObject.SetActive(false);
        BeerProgressBar.gameObject.SetActive(false);
        GoldProgressBar.gameObject.SetActive(false);
        OpponentNameLabel.Text = newLabelText;
        OpponentNameLabel.transform.localPosition = new Vector3(OpponentNameLabel.transform.localPosition.x, 0, OpponentNameLabel.transform.localPosition.z);
        OpponentNameLabel.transform.localScale = new Vector3(1, 1, 1);
    }

    // Update is called once per frame
    void Update()
    {
        if (GameManager.GetBattleContext() != null)
        {
            BattleContext context = GameManager.GetBattleContext();
            // Replay branch: counts down whole seconds to the recorded end frame and finishes the
            // replay itself. The end comes when the frame passes clientEndBattleFrame + 1, when
            // 100 percent was earned, or when every recorded move ran and no troop is alive. It
            // also restores normal speed at that point.
            if (context.isReplay)
            {
                var magager = ImportantGameObjectHolder.attackMapManager;
                // Remaining frames divided by the frames per second constant and cast to int; a
                // negative result before the finish check is shown as 0 below.
                var left = (int)((context.clientEndBattleFrame - context.frameNumber) / WorldStats.FRAME_NUMBER_FOR_1000MS);
                bool replayFinished = false;

                // Nothing is judged before playback begins, so a replay is not ended at frame 0.
                if (context.frameNumber > 0)
                {
                    if ((context.frameNumber > context.clientEndBattleFrame + 1) || context.star100PercentEarned ||
                        (magager.AllMovesExecuted && !context.IsOneTroopStillAlive()))
                    {
                        BattleStartingLabel.Text = string.Empty;
                        TimeLeftLabel.Text = "{attack_ui_replay_finished}";

                        magager.StartVictoryAnimationForTroops();
                        context.FinishBattle();
                        Time.timeScale = 1f;
                        replayFinished = true;
                    }
                }

                if (!replayFinished)
                {
                    TimeLeftLabel.Text = (left >= 0 ? left : 0) + "{seconds_short}";

                    // Display the battle artifact bonus once the replay has started
                    if (isBattleArtifactBonusDisplayed == false && context.frameNumber > 0)
                    {
                        isBattleArtifactBonusDisplayed = true;
                        ShowBattleArtifactBonus();
                    }
                }
            }
            else if (!context.isMission && !context.isVisit)   // display time left before battle and "before battle ends" time
            {
                if (context.State == BattleState.Scooting)
                {
                    int timeBeforeBattleStarts = context.GetTimeLeftBeforeBattleStarts();

                    string timeLeftText = timeBeforeBattleStarts < 0 ? "" : context.GetTimeLeftBeforeBattleStarts() + "{seconds_short}";

                    TimeLeftLabel.Text = timeLeftText;

                    // The big countdown shows only for 3, 2 and 1 seconds before the start. The
                    // number on the label is parsed back and the panel is brought in only when it
                    // differs, so the entry animation plays once per second and not every frame.
                    if (context.GetTimeLeftBeforeBattleStarts() > 0 && context.GetTimeLeftBeforeBattleStarts() <= 3)
                    {
                        int textToCompare = 0;
                        Int32.TryParse(Countdown.GetComponent<SpriteText>().Text, out textToCompare);

                        if (textToCompare != context.GetTimeLeftBeforeBattleStarts())
                        {
                            Countdown.GetComponent<SpriteText>().Text = context.GetTimeLeftBeforeBattleStarts() + "";
                            Countdown.GetComponent<UIPanel>().BringIn();
                        }
                    }
                    else
                    {
                        Countdown.GetComponent<SpriteText>().Text = string.Empty;
                    }
                }
                else
                {
                    TimeLeftLabel.Text = WorldStats.ConvertSecondsToString(context.GetTimeLeftBeforeBattleEnds());

                    // In the last 30 seconds the timer pulses: on even seconds green and blue drop
                    // by the frame time and on odd seconds they rise, each clamped to 0..1. A
                    // white label therefore swings toward red and back roughly once per second
                    // pair.
                    if (context.GetTimeLeftBeforeBattleEnds() <= 30)
                    {
                        Color timeColor = TimeLeftLabel.Color;
                        if (context.GetTimeLeftBeforeBattleEnds() % 2 == 0)
                        {
                            timeColor.g -= Time.deltaTime;
                            timeColor.b -= Time.deltaTime;
                        }
                        else
                        {
                            timeColor.g += Time.deltaTime;
                            timeColor.b += Time.deltaTime;
                        }
                        timeColor.g = Mathf.Clamp(timeColor.g, 0, 1);
                        timeColor.b = Mathf.Clamp(timeColor.b, 0, 1);
                        TimeLeftLabel.Color = timeColor;
                    }
                }
            }

            if (troopLeftChanged)
            {
                RedrawTroopsCount();
            }
            if (lootLeftChanged)
            {
                UpdateLoots();
            }

            // Damage is the share of defender HP destroyed; for a defenderHPLeftRatio of 0.37 the
            // label reads 63%.
            float currentDamage = 1 - context.defenderHPLeftRatio;

            if (currentDamage != lastDamage)
            {
                DamageLabel.Text = (int)(currentDamage * 100) + "%";
            }

            // Keeps the report button in step with the report panel: the button is visible exactly
            // while no report has been sent, and it is corrected whenever its state matches
            // reportSent. Missions never show it.
            if (ReportBattleButton.gameObject.activeSelf == reportBattlePanel.reportSent && !context.isMission)
            {
                ReportBattleButton.gameObject.SetActive(!reportBattlePanel.reportSent && !context.isMission);
            }

            lastDamage = currentDamage;
        }
    }

    /// <summary>
    /// Keyboard shortcuts during a live battle that has not finished. Digits 1 to 9 select troop
    /// buttons 0 to 8 and 0 selects button 9. Q/A, W/Z and E pick hero buttons 0, 1 and 2, covering
    /// both QWERTY and AZERTY layouts. Space fires the special attack if its button is enabled.
    /// Setting a radio button's Value triggers the same handlers as clicking it.
    /// </summary>
    public void OnGUI()
    {
        BattleContext context = GameManager.GetBattleContext();

        if (context != null && !context.isVisit && !context.isReplay && !context.isBattleFinished())
        {
            if (Event.current.type == EventType.KeyDown)
            {
                KeyCode code = Event.current.keyCode;
                if (code >= KeyCode.Alpha0 && code <= KeyCode.Alpha9)
                {
                    // KeyCode digits are consecutive, so subtracting Alpha1 turns Alpha1..Alpha9
                    // into 0..8; Alpha0 would give -1 and is remapped to slot 9.
                    int index = code - KeyCode.Alpha1;
                    if (code == KeyCode.Alpha0)
                        index = 9;

                    if (buttons[index] != null)
                        buttons[index].Value = true;
                }
                else
                {
                    switch (code)
                    {
                        case KeyCode.Q:
                        case KeyCode.W:
                        case KeyCode.E:
                        case KeyCode.A:
                        case KeyCode.Z:
                            // After release only the released hero's button stays visible, so any
                            // hero key selects the first visible button, which OnSelectHeroClick
                            // turns into target selection.
                            if (ImportantGameObjectHolder.attackMapManager.WasHeroReleased())
                            {
                                foreach (UIRadioBtn btn in heroButtons)
                                {
                                    if (btn.gameObject.activeSelf)
                                    {
                                        btn.Value = true;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                int index;
                                switch (code)
                                {
                                    case KeyCode.Q:
                                    case KeyCode.A:
                                        index = 0;
                                        break;

                                    case KeyCode.W:
                                    case KeyCode.Z:
                                        index = 1;
                                        break;

                                    default:
                                        index = 2;
                                        break;
                                }

                                if (heroButtons[index].gameObject.activeSelf)
                                {
                                    heroButtons[index].Value = true;
                                }
                            }
                            break;

                        case KeyCode.Space:
                            if (specialAttackButton.controlState != UIButton.CONTROL_STATE.DISABLED)
                            {
                                OnSpecialAttackClick(null);
                            }
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Selects the troop button at a sorted button position, which is not the troop id; the value
    /// change runs OnSelectTroopClick as a click would.
    /// </summary>
    public void SelectTroopButton(int id)
    {
        buttons[id].Value = true;
    }

    public void ShowHUD()
    {
        BringTopPanelsIn();
        ActionsButtonsPanel.BringIn();
        HeroPanel.BringIn();
        SettingsPanel.BringIn();
    }

    public void HideHUD()
    {
        DismissTopPanels();
        ActionsButtonsPanel.Dismiss();
        HeroPanel.Dismiss();
        SettingsPanel.Dismiss();
    }

    public void BringTopPanelsIn()
    {
        foreach (UIPanel topPanel in TopPanels)
            topPanel.BringIn();
    }

    public void DismissTopPanels()
    {
        foreach (UIPanel topPanel in TopPanels)
            topPanel.Dismiss();
    }

    /// <summary>
    /// Pins the HUD containers to the edges of the GUI camera view. In Unity viewport (0,0) is the
    /// bottom-left corner, (1,0) bottom-right and (1,1) top-right; the variables are named after
    /// their own use. Below an aspect ratio of 1.6 the action, hero and bottom-right containers are
    /// shrunk. Full-screen sprites are resized to the current aspect.
    /// </summary>
    public void AlignUI()
    {
        Camera guiCamera = Device.GetCamera(Device.Cameras.Gui);
        Vector3 topLeft = guiCamera.ViewportToWorldPoint(new Vector3(0, 0, guiCamera.nearClipPlane));
        Vector3 bottomRight = guiCamera.ViewportToWorldPoint(new Vector3(1, 0, guiCamera.nearClipPlane));
        Vector3 topRight = guiCamera.ViewportToWorldPoint(new Vector3(1, 1, guiCamera.nearClipPlane));
        // Objects found here by name without a null check must exist in the scene; the hero,
        // bottom right and top right containers may be missing and are skipped.
        GameObject setTooltip = GameObject.Find("SettingsPanel Container");
        setTooltip.transform.position = new Vector3(topRight.x, setTooltip.transform.position.y, setTooltip.transform.position.z);
        GameObject heroPanel = GameObject.Find("Hero Panel Container");
        Transform heroTransform = null;
        if (heroPanel != null)
        {
            heroTransform = heroPanel.transform;
            heroTransform.position = new Vector3(topLeft.x, topLeft.y, heroTransform.position.z);
        }
        GameObject trChild = GameObject.Find("Bottom Right Container");
        Transform trChildTransform = null;
        if (trChild != null)
        {
            trChildTransform = trChild.transform;
            trChildTransform.position = new Vector3(bottomRight.x, bottomRight.y, trChildTransform.position.z);
        }
        GameObject tooltip = GameObject.Find("ActionsButtonsPanel");
        if (guiCamera.aspect < 1.60f)
        {
            // Equals aspect / 1.6 because pixelWidth/pixelHeight is the aspect: at 1024x768,
            // (1024/960)*600/768 = 0.833, so the panels shrink in proportion to how much narrower
            // than 16:10 the screen is.
            float scale = (guiCamera.pixelWidth / 960f) * 600f / guiCamera.pixelHeight;
            tooltip.transform.localScale = new Vector3(scale, scale, 1);
            if (heroTransform != null)
                heroTransform.localScale = new Vector3(scale, scale, 1);
            if (trChildTransform != null)
                trChildTransform.localScale = new Vector3(scale, scale, 1);
        }
        else
        {
            tooltip.transform.localScale = Vector3.one;
            if (heroTransform != null)
                heroTransform.localScale = Vector3.one;
            if (trChildTransform != null)
                trChildTransform.localScale = Vector3.one;
        }
        GameObject uiChild = GameObject.Find("Top Left Container");
        uiChild.transform.position = new Vector3(topLeft.x, topRight.y, uiChild.transform.position.z);
        GameObject tlrChild = GameObject.Find("Top Right Container");
        if (tlrChild != null)
        {
            tlrChild.transform.position = new Vector3(topRight.x, topRight.y, tlrChild.transform.position.z);
        }

        Transform attackResultBackgroundStars = SummaryScreen.transform.Find("Summary Background");

        if (attackResultBackgroundStars != null)
            AlignSpriteToScreen(attackResultBackgroundStars.GetComponent<PackedSprite>());

        GameObject whiteSplash = GameObject.Find("WhiteSplash");
        PackedSprite whiteSplashSprite = whiteSplash.GetComponent<PackedSprite>();
        if (whiteSplashSprite != null)
        {
            AlignSpriteToScreen(whiteSplashSprite);
        }

        // Cinematic and sequence title alignment is handed to the map manager, and only when one
        // exists.
        AttackMapManager attackMapManager = ImportantGameObjectHolder.attackMapManager;
        if (attackMapManager != null)
        {
            GameObject sequenceTitle = GameObject.Find("Sequence Title");
            UIPanel sequenceTitleSprite = sequenceTitle.GetComponent<UIPanel>();

            if (sequenceTitleSprite != null)
            {
                attackMapManager.AlignHorizontalMovingObject(sequenceTitleSprite);
            }

            attackMapManager.AlignCinematics();
        }
    }

    /// <summary>
    /// Fits a sprite to the 600-unit high GUI space: at an aspect of 1.7778 the width is
    /// ceil(1066.7) = 1067, set as 1070 by 600 with the 3 extra units of margin.
    /// </summary>
    private void AlignSpriteToScreen(PackedSprite sprite)
    {
        float width = Mathf.Ceil(Device.GetCamera(Device.Cameras.Gui).aspect * 600);
        sprite.SetSize(width + 3, 600);
    }

    /// <summary>
    /// Reveals Star1 to StarN on the star earned panel; stars already shown stay as they are, so
    /// calling it again with a higher count only adds the new stars.
    /// </summary>
    public void ShowStar(int numberOfStars)
    {
        for (int i = 1; i < numberOfStars + 1; i++)
        {
            if (StarEarnedPanel.transform.Find("Star" + i).GetComponent<PackedSprite>().IsHidden())
            {
                StarEarnedPanel.transform.Find("Star" + i).GetComponent<PackedSprite>().Hide(false);
            }
        }
    }

    public void CollectExperience(Building building, int exp)
    {
        TriggerCollectExperienceAnimation(building, exp);
    }

    /// <summary>
    /// Spawns 20 pooled reward objects of the map manager's third reward prefab at the building's
    /// screen position, each falling to the side toward a point 15 units to the right at depth -2.
    /// </summary>
    private void TriggerCollectExperienceAnimation(Building building, int exp)
    {
        float numberOfObjects = 20.0f;
        AttackMapManager magager = ImportantGameObjectHolder.attackMapManager;
        for (int i = 0; i < numberOfObjects; i++)
        {
            RewardBehaviour rewardBehaviour =
                GameManager.Instance.resourceManager.GetObjectFromPool(magager.RewardsPrefab[2].name,
                                                    magager.RewardsPrefab[2],
                                                    magager.transform).GetComponent<RewardBehaviour>();

            rewardBehaviour.transform.localPosition = building.GetScreenPosition();
            rewardBehaviour.fallOnSide = true;

            rewardBehaviour.Init(new Vector3(rewardBehaviour.transform.localPosition.x + 15,
                                             rewardBehaviour.transform.localPosition.y,
                                             -2.0f),
                                 0,
                                 true);

        }
    }

    /// <summary>
    /// Creates one radio button per troop type the attacker still has, in CompareTroopsOrder order.
    /// The button position is the index into buttons, troopLeftTexts and troopLeft. Each button
    /// stores the troop id in Data and uses icon frame id - 1. Blocked troops get a lock, grey
    /// icon, empty text and no click handlers. The first button is selected and its troop is passed
    /// to the map manager; with no troops, nothing is built.
    /// </summary>
    public void GenerateTroopButtons()
    {
        BattleContext context = GameManager.GetBattleContext();
        Dictionary<int, int> troopsLeft = context.GetAttackerTroopsCountLeftPerType();

        if (troopsLeft.Count > 0)
        {
            AttackMapManager mapManager = ImportantGameObjectHolder.attackMapManager;

            troopButtonsContainer = ActionsButtonsPanel.transform.FindChild("TroopButtonsContainer").GetComponent<CenteredButtonLayout>();

            int index = 0;

            // Create "fake" keys to match button position
            List<int> keys = new List<int>(troopsLeft.Keys);
            // RedrawTroopsCount sorts the same way, and that shared order is what lets a count be
            // matched to its button by position.
            keys.Sort(CompareTroopsOrder);

            foreach (int key in keys)
            {
                GameObject obj = Instantiate(AddUnitButtonPrefab) as GameObject;
                obj.name = "Button" + index;
                obj.transform.parent = troopButtonsContainer.transform;

                buttons[index] = obj.GetComponent<UIRadioBtn>();
                buttons[index].Value = (index == 0);
                buttons[index].Data = key;

                troopLeftTexts[index] = obj.transform.FindChild("Left").GetComponent<SpriteText>();

                PackedSprite icon = obj.transform.FindChild("Icon").GetComponent<PackedSprite>();
                icon.SetFrame(0, key - 1);

                if (context.IsTroopBlocked(key))
                {
                    obj.transform.FindChild("Locked").gameObject.SetActive(true);
                    troopLeftTexts[index].Text = string.Empty;
                    buttons[index].controlIsEnabled = false;
                    troopLeft[index] = 0;
                    icon.Color = Color.gray;
                }
                else
                {
                    buttons[index].AddValueChangedDelegate(OnSelectTroopClick);
                    buttons[index].AddInputDelegate(OnTroopButtonInput);
                    troopLeftTexts[index].Text = "x" + troopsLeft[key];
                    troopLeft[index] = troopsLeft[key];
                }

                // We want first troop to be selected by default
                if (index == 0)
                {
                    mapManager.SelectTroopTypeToRelease(key);
                }

                index++;

                // Handling wall breaker special target icon
                if (key == 10)
                {
                    ProcessWallBreakerIcon(obj);
                }
            }
            // Called once after all buttons exist so the layout can centre the whole row.
            troopButtonsContainer.AlignButtons();
        }
    }

    /// <summary>
    /// Shared by troop and hero buttons: dragging or releasing a finger off the button shows the
    /// map's release zone, and any other pointer event hides it.
    /// </summary>
    private void OnTroopButtonInput(ref POINTER_INFO pointer)
    {
        AttackMapManager mapManager = ImportantGameObjectHolder.attackMapManager;
        if (pointer.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF || pointer.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF)
        {
            mapManager.ShowZone();
        }
        else
        {
            mapManager.HideZone();
        }
    }

    /// <summary>
    /// Rewrites counts that changed since the last draw, matching counts to buttons by the sorted
    /// position used in GenerateTroopButtons. Blocked troops are skipped so their empty text stays.
    /// Replays and visits have no troop buttons and return at once.
    /// </summary>
    private void RedrawTroopsCount()
    {
        BattleContext context = GameManager.GetBattleContext();

        if (context == null || context.isReplay || context.isVisit)
            return;

        Dictionary<int, int> troop = context.GetAttackerTroopsCountLeftPerType();

        if (troop != null)
        {
            int index = 0;

            // Create "fake" keys to match button position
            List<int> keys = new List<int>(troop.Keys);
            keys.Sort(CompareTroopsOrder);

            foreach (int key in keys)
            {
                if (context.IsTroopBlocked(key) == false && troop[key] != troopLeft[index])
                {
                    troopLeftTexts[index].Text = "x" + troop[key];
                    // The flag is cleared only when at least one label was rewritten; if no count
                    // differs, Update keeps calling this each frame until one does.
                    troopLeftChanged = false;
                    troopLeft[index] = troop[key];
                }
                index++;
            }
        }
    }

    /// <summary>
    /// Sort order for troop buttons: troops are first split by whether they are nectar tavern
    /// units, as MathUtilities.CompareBool orders the two flags, and then ordered by unlock order
    /// within each group.
    /// </summary>
    private static int CompareTroopsOrder(int id1, int id2)
    {
        WorldStats ws = WorldStats.GetInstance();
        TroopStats stats1 = ws.GetTroopStats(id1);
        TroopStats stats2 = ws.GetTroopStats(id2);

        if (stats1.IsNectarTavernUnit() != stats2.IsNectarTavernUnit())
            return MathUtilities.CompareBool(stats1.IsNectarTavernUnit(), stats2.IsNectarTavernUnit());

        return stats1.GetUnlockOrder().CompareTo(stats2.GetUnlockOrder());
    }

    private void UpdateAllTroopsCount()
    {
        troopLeftChanged = true;
    }

    /// <summary>
    /// Radio buttons raise this on both selection and deselection, so only the newly selected
    /// button acts. Selecting a troop clears any selected hero without resetting the map. While no
    /// hero has been released the hero face fades are switched back on.
    /// </summary>
    private void OnSelectTroopClick(IUIObject obj)
    {
        var button = obj as UIRadioBtn;
        if (button.Value)
        {
            AttackMapManager mapManager = ImportantGameObjectHolder.attackMapManager;

            // Disable hero button but don't reset map so it won't displayer zone
            foreach (UIRadioBtn heroButton in heroButtons)
            {
                if (heroButton.Value)
                {
                    heroButton.Value = false;
                }
            }

            if (!mapManager.WasHeroReleased())
            {
                // Restore faders on hero avatars
                foreach (FadingSprite fader in heroButtonsFaders)
                {
                    if (fader != null)
                    {
                        fader.enabled = true;
                    }
                }
            }

            int troopTypeId = (int)button.Data;
            mapManager.SelectTroopTypeToRelease(troopTypeId);
        }
    }

    /// <summary>
    /// Selecting a hero deselects troop buttons without resetting the map. Before release it picks
    /// the hero stored in Data to release; after release it starts target selection for the hero
    /// already on the map. The hero faces stop fading and are set back to white so the choice reads
    /// clearly.
    /// </summary>
    private void OnSelectHeroClick(IUIObject obj)
    {
        var button = obj as UIRadioBtn;
        if (button.Value)
        {
            AttackMapManager mapManager = ImportantGameObjectHolder.attackMapManager;

            // Disable other buttons but don't reset map so it won't update zone and target
            foreach (UIRadioBtn troopButton in buttons)
            {
                if (troopButton != null && troopButton.Value)
                {
                    troopButton.Value = false;
                }
            }

            if (mapManager.WasHeroReleased())
            {
                mapManager.PrepareTargetSelection();
            }
            else
            {
                Hero heroType = (Hero)button.Data;
                mapManager.SelectHeroToRelease(heroType);
            }

            // Remove faders on hero avatars
            foreach (FadingSprite fader in heroButtonsFaders)
            {
                if (fader != null)
                {
                    fader.enabled = false;

                    if (fader.spriteRoot != null)
                    {
                        fader.spriteRoot.Color = Color.white;
                    }
                }
            }
        }
    }

    private void OnSpecialAttackClick(IUIObject obj)
    {
        ImportantGameObjectHolder.attackMapManager.ActivateSpecialAttack();
    }

    /// <summary>
    /// Reached through BattleStartedEvent. For ordinary attacks, the run of paid next-opponent
    /// searches is logged and reset. The fight mode transition then starts, and the countdown and
    /// worthy opponent icon leave the screen. In live guild war battles the guild war panel and the
    /// inner top panel are dismissed as well.
    /// </summary>
    protected void OnBattleStartHandler()
    {
        BattleContext context = GameManager.GetBattleContext();
        if (!context.isVisit && !context.isReplay && !context.isRevenge && !context.isMission)
        {
            EventsManager.Instance.LogConsecutiveNextBattles(GameManager.GetPlayerData().ConsecutiveNextBattles);
            GameManager.GetPlayerData().ConsecutiveNextBattles = 0;
        }

        MonoBehaviorExt.StartSecureCoroutine(this, TransitionUIToFightMode(), null);
        Countdown.GetComponent<UIPanel>().Dismiss();
        m_replayRecording.OnBattleStarted();
        m_worthyOpponnentIcon.GetComponent<UIPanel>().Dismiss();

        if (GameManager.GetBattleContext().isGuildWarBattle && !GameManager.GetBattleContext().isReplay)
        {
            guildWarPanel.Dismiss();
            foreach (UIPanel panel in TopPanels)
                if (panel.gameObject.name == "Top Panel")
                {
                    panel.transform.FindChild("Panel").GetComponent<UIPanel>().Dismiss();
                }
        }
    }

    /// <summary>
    /// Reached through BattleFinishedEvent. If the battle never began, the player is taken back to
    /// edit mode after a short delay with no summary. Otherwise a loss is counted for the session,
    /// and the star summary runs as a coroutine on the map manager, not on this component.
    /// </summary>
    protected void OnBattleFinishHandler()
    {
        if (GameManager.Instance.TutorialEngine != null)
        {
            GameManager.Instance.TutorialEngine.EndOfBattle();
        }

        AttackMapManager mapManager = ImportantGameObjectHolder.attackMapManager;
        if (GameManager.GetBattleContext().BattleStarted == false)
        {
            // Force transition to edit mode
            MonoBehaviorExt.StartSecureCoroutine(this, GameManager.Instance.LoadEditModeSceneWithDelay(-1, 1, 0.4f), null);
        }
        else
        {
            if (!GameManager.GetBattleContext().AttackerWins())
            {
                GameManager.GetPlayerData().LosesDuringSession += 1;
            }

            MonoBehaviorExt.StartSecureCoroutine(mapManager, mapManager.StarSummarySequence(), null);
            m_replayRecording.OnBattleFinished();
        }
    }

    /// <summary>
    /// Gold is spent before anything else, and the current battle is cancelled and a new random
    /// opponent loaded only if the payment succeeds. The count of consecutive searches goes up here
    /// and is logged and reset by OnBattleStartHandler when a real fight begins.
    /// </summary>
    private void NextBattle()
    {
        Player player = GameManager.GetPlayerData();

        int price = WorldStats.GetPriceForNextOpponent(player.GetTownhallLevel());
        // shows a notification if you don't have gold to refresh
        if (player.SpendCurrency(BuildingStats.BuildingProductionType.Gold, price))
        {
            player.ConsecutiveNextBattles += 1;

            if (GameManager.GetBattleContext() != null)
            {
                GameManager.GetBattleContext().CancelBattle();
            }

            MapManager.FadeBlackBackground(-1, 0.6f, 0.2f, -3.5f, -1, 1, true, "{fade_searching}");

            MonoBehaviorExt.StartSecureCoroutine(this, GameManager.Instance.LoadAttackModeSceneWithRandomBattleDataWithDelay(GameManager.Instance.GuildWarData), null);
        }
        else
        {
            ImportantGameObjectHolder.notificationPanel.AddText("{notification_nogold}", NotificationPanel.NotificationType.Error, false, null);
        }
    }


    /// <summary>
    /// Bound to the finish button through methodToInvoke once the fight starts, so leaving
    /// mid-fight needs a Yes on the popup.
    /// </summary>
    public void ConfirmFinishBattle()
    {
        isLeaveConfirmationShowed = true;
        ConfirmationPopupBehaviour.DisplayWindow("{battle_leave_title}", "{battle_leave_text}", "{Yes}", "{No}", FinishBattleConfirmed, null);
    }

    public void FinishBattleConfirmed(IUIObject obj)
    {
        isLeaveConfirmationShowed = false;
        FinishBattle();
    }

    /// <summary>
    /// Closes the confirmation popup if it is open. If the battle has started it is finished
    /// through the context; otherwise the guild quest map lock is released before leaving, since no
    /// battle result will release it.
    /// </summary>
    private void FinishBattle()
    {
        if (isLeaveConfirmationShowed)
        {
            ConfirmationPopupBehaviour.CloseWindow();
        }

        if (GameManager.GetBattleContext().BattleStarted)
        {
            GameManager.GetBattleContext().FinishBattle();
        }
        else
        {
            GameManager.GetBattleContext().CancelGuildQuestMapLock();
            LeaveBattle();
        }
    }

    /// <summary>
    /// Decides what follows a leave or instant battle press. Players in the tutorial skip troop
    /// regain and go straight on. When randomChance is positive and the regain roll passes, the
    /// regained troops are computed, stored on the context and shown in the regain panel, which is
    /// told whether an instant battle follows. Otherwise an instant battle press opens a popup, the
    /// regain panel's own when randomChance is -1, and a leave press leaves.
    /// </summary>
    private void CheckRegainPanel(bool instantBattle)
    {
        Player player = GameManager.GetPlayerData();

        if (player.IsInTutorial())
        {
            if (instantBattle)
            {
                ShowInstantBattlePopup();
            }
            else
            {
                LeaveBattle();
            }

            return;
        }

        if (regainTroopsPanel == null)
        {
            regainTroopsPanel = GenericPopupBehaviour.GetPopupWithoutActivation("Troops Regained Panel").GetComponent<RegainTroopsPopupBehaviour>();
        }

        BattleContext context = GameManager.GetBattleContext();
        if (context.randomChance > 0 && RegainTroopsLogic.CheckRegainTroop(player, context.randomChance))
        {
            Dictionary<int, int> tuple = (RegainTroopsLogic.CalculateRegainTroops(context.GetRerecruitableTroopsList(), context.randomChance, context.randomUnitsType, GameManager.GetPlayerData()));
            context.regainedTroops = tuple;

            regainTroopsPanel.Display(tuple, instantBattle, WorldStats.GetInstance().GetRegainTroopsStats().RegainedTroopsType(context.randomChance));
        }
        else if (instantBattle)
        {
            if (context.randomChance == -1)
            {
                regainTroopsPanel.ShowInstantBattlePopup();
            }
            else
            {
                ShowInstantBattlePopup();
            }
        }
        else
        {
            LeaveBattle();
        }
    }

    public void LeaveBattleButtonPress()
    {
        CheckRegainPanel(false);
    }

    public void InstantBattleButtonPress()
    {
        CheckRegainPanel(true);
    }

    /// <summary>
    /// Notifies and then drops all exit listeners so none runs twice. It stops the map manager's
    /// coroutines so none keeps running during the transition, then loads edit mode after a short
    /// delay.
    /// </summary>
    public void LeaveBattle()
    {
        if (OnEndBattleExitEvent != null)
        {
            OnEndBattleExitEvent();
        }

        OnEndBattleExitEvent = null;

        ImportantGameObjectHolder.attackMapManager.StopAllCoroutines();
        MonoBehaviorExt.StartSecureCoroutine(this, GameManager.Instance.LoadEditModeSceneWithDelay(-1, 1, 0.4f, -4), null);
    }

    /// <summary>
    /// Cycles replay speed 1, 2, 4 and back to 1: doubling 4 gives 8, which is above the limit and
    /// resets to 1. The button shows the new factor, such as "x2".
    /// </summary>
    private void FastForwardReplay()
    {
        Time.timeScale *= 2f;
        if (Time.timeScale > 4f)
        {
            Time.timeScale = 1f;
        }
        ReplayButton.Text = "x" + Time.timeScale;
    }

    /// <summary>
    /// Fills the hero buttons in order with the player's active heroes, skipping those in training,
    /// so button index and hero list index can differ. Each button shows face, name, level and a
    /// hidden health bar. Its special attack icon falls back from the current attack to the set
    /// attack and then to the default one when the restrictions block them. Unblocked heroes get
    /// click handlers, the Hero in Data and a fader; blocked ones are greyed and locked. Unused
    /// buttons are hidden, and with no usable hero a hint says whether all heroes are training or
    /// none exist.
    /// </summary>
    private void UpdateHeroButtons()
    {
        int activeHeroes = 0;
        bool trainingHero = false;

        BattleContext context = GameManager.GetBattleContext();
        List<Hero> playerHeroes = GameManager.GetPlayerData().heroes;

        for (int i = 0; i < playerHeroes.Count; i++)
        {
            Hero heroObj = playerHeroes[i];
            if (heroObj.IsActive())
            {
                if (GameManager.GetPlayerData().IsHeroTraining(i))
                {
                    trainingHero = true;
                    continue;
                }

                Transform t = heroButtons[activeHeroes].transform;

                Transform heroFace = t.Find("Hero Face");
                heroFace.GetComponent<PackedSprite>().SetFrame(0, (int)heroObj.GetHeroType());
                t.Find("Hero Name").GetComponent<SpriteText>().Text = "{Troop_Name_" + heroObj.type + "}";
                t.Find("Hero Level").GetComponent<SpriteText>().Text = "{level} " + heroObj.GetLevel();
                UIProgressBar heroHealth = t.Find("Hero Health").GetComponent<UIProgressBar>();

                // Health as a fraction of max HP; the label rounds up, so 1 HP of 300 shows 1
                // rather than 0.
                float ratio = heroObj.GetHP() / (float)(heroObj.GetMaxHP());

                heroHealth.Value = ratio;
                heroHealth.Text = Mathf.CeilToInt(ratio * 100).ToString();
                heroHealth.gameObject.SetActive(false);

                // Feedback to specify blocked hero for battle
                GameObject blockedFeedback = t.FindChild("Locked").gameObject;
                MiniSpecialAttackRestrictionItem specialAttack = t.FindChild("SpecialAttack").GetComponent<MiniSpecialAttackRestrictionItem>();

                if (context.IsSpecialAttackBlocked(heroObj.GetSpecialAttackId()))
                {
                    // use default special attack as alternative
                    if (!context.IsSpecialAttackBlocked(heroObj.GetSetSpecialAttackId()))
                    {
                        specialAttack.Init(heroObj.GetSetSpecialAttackId(), context.battleRestrictions);
                    }
                    else
                    {
                        specialAttack.Init(heroObj.GetDefaultSpecialAttackId(), context.battleRestrictions);
                    }
                }
                else
                {
                    specialAttack.Init(heroObj.GetSpecialAttackId(), context.battleRestrictions);
                }


                if (context.IsHeroBlocked(heroObj.GetHeroType()) == false)
                {
                    blockedFeedback.SetActive(false);
                    heroButtons[activeHeroes].AddValueChangedDelegate(OnSelectHeroClick);
                    heroButtons[activeHeroes].AddInputDelegate(OnTroopButtonInput);
                    heroButtons[activeHeroes].Data = heroObj;
                    // usefull for dim effect

                    heroButtonsFaders[activeHeroes] = heroFace.GetComponent<FadingSprite>();
                }
                else
                {
                    blockedFeedback.SetActive(true);
                    heroButtons[activeHeroes].Color = Color.gray;
                    heroFace.GetComponent<PackedSprite>().Color = Color.gray;
                    heroFace.GetComponent<FadingSprite>().enabled = false;
                }

                activeHeroes++;
            }
        }

        if (activeHeroes == 0)
        {
            if (trainingHero)
            {
                heroHint.Text = "{Hero_Spawn_All_Training}";
            }
            else
            {
                heroHint.Text = "{Hero_Spawn_No_Heroes}";
            }
            heroCirclePanel.BringIn();
        }
        else
        {
            heroHint.gameObject.SetActive(false);

            // Selects the first unblocked hero so a hero is ready to release; setting Value also
            // runs OnSelectHeroClick, which deselects the default troop button.
            for (int i = 0; i < activeHeroes; i++)
            {
                if (heroButtons[i].Data != null && !context.IsHeroBlocked(((Hero)heroButtons[i].Data).GetHeroType()))
                {
                    heroButtons[i].Value = true;
                    break;
                }
            }
        }

        for (int i = heroButtons.Length - 1; i >= activeHeroes; i--)
        {
            heroButtons[i].gameObject.SetActive(false);
        }

        // Init special attack button
        specialAttackButton.AddValueChangedDelegate(OnSpecialAttackClick);

        specialAttackCooldown.gameObject.SetActive(false);
        specialAttackPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Switches the hero area to the released hero: the buttons animate down to the active one, and
    /// the health bar follows the hero's damage and heal events. The special attack panel then
    /// appears and starts pulsing when unlocked. ReleasedHero must be set on the map manager before
    /// this is called.
    /// </summary>
    public void OnHeroReleased()
    {
        Hero heroObj = ImportantGameObjectHolder.attackMapManager.ReleasedHero;

        MonoBehaviorExt.StartSecureCoroutine(this, AnimateHeroButtons(), null);
        heroHint.gameObject.SetActive(false);

        heroObj.DamageReceivedEvent += RefreshHealthBar;
        heroObj.HealedEvent += RefreshHealthBar;

        specialAttackPanel.gameObject.SetActive(true);
        AdaptSpecialAttackButton();

        specialAttackPanel.BringIn();
        MonoBehaviorExt.StartSecureCoroutine(this, PulseSpecialAttackButton(), null);
    }

    /// <summary>
    /// With a special attack behaviour, it is started here and the button takes its icon frame,
    /// name key and the icon colour from the stats. Without one, the hero's special attack is shown
    /// as disabled with its linear icon colour, a restriction label and the lock.
    /// </summary>
    public void AdaptSpecialAttackButton()
    {
        AttackMapManager magager = ImportantGameObjectHolder.attackMapManager;
        if (magager.specialAttackBehaviour != null)
        {
            magager.specialAttackBehaviour.Start();
            // Must initialize here because some tutorial needs it.
            int frameId = (int)magager.specialAttackBehaviour.GetId();
            specialAttackIcon.SetFrame(0, frameId);
            specialAttackLablel.Text = "{" + magager.specialAttackBehaviour.GetName() + "_nl}";
            specialAttackIconActiveColor = WorldStats.GetInstance().GetSpecialAttackStats(frameId).GetIconColor();
            specialAttackButton.SetColor(specialAttackIconActiveColor);
        }
        else
        {
            int frameId = magager.ReleasedHero.GetSpecialAttackId();
            specialAttackButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
            specialAttackIcon.SetFrame(0, frameId);
            specialAttackIconActiveColor = WorldStats.GetInstance().GetSpecialAttackStats(frameId).GetIconColor().linear;
            specialAttackButton.SetColor(specialAttackIconActiveColor);
            specialAttackLablel.Text = "{restriction_special_attack_disabled_button}";
            specialAttackLock.SetActive(true);
        }
    }

    /// <summary>
    /// Runs for the rest of the scene and checks every 3 seconds; the panel pulses only while
    /// UnlockSpecialAttackButton has set the flag.
    /// </summary>
    private IEnumerator PulseSpecialAttackButton()
    {
        while (true)
        {
            yield return new WaitForSeconds(3);
            if (specialAttackButtonPulse)
            {
                specialAttackPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInBack);
            }
        }
    }

    /// <summary>
    /// Keeps the hero button whose Value is true and dismisses the other visible ones. It hides
    /// that button's special attack icon, waits 0.4 seconds for the panels to move, shows its
    /// health bar, and then deactivates every other hero button.
    /// </summary>
    private IEnumerator AnimateHeroButtons()
    {

        UIRadioBtn activeButton = null;
        foreach (UIRadioBtn heroButton in heroButtons)
        {
            if (heroButton.Value)
            {
                activeButton = heroButton;
                activeButton.GetComponent<UIPanel>().BringIn();
            }
            else if (heroButton.gameObject.activeSelf)
            {
                heroButton.GetComponent<UIPanel>().Dismiss();
            }
        }

        activeButton.transform.Find("SpecialAttack").gameObject.SetActive(false);
        activeHeroHealthBar = activeButton.transform.Find("Hero Health").GetComponent<UIProgressBar>();

        yield return new WaitForSeconds(0.4F);

        activeHeroHealthBar.gameObject.SetActive(true);

        // Hide every hero button except the active one
        foreach (UIRadioBtn heroButton in heroButtons)
        {
            if (heroButton != activeButton)
            {
                heroButton.gameObject.SetActive(false);
            }
        }
    }

    private void OnHelpClose(IUIObject button)
    {
        MessagePopupBehaviour.Dismiss();
        SummaryScreen.BringIn();
        MapManager.FadeBlackBackground(-1f, 0.6f, 0.2f, -1f);
    }

    public void OnWorthyOpponentHelp()
    {
        SummaryScreen.Dismiss();
        MessagePopupBehaviour.DisplayMessage("{guild_worthyopponent_help_title}", "{guild_worthyopponent_help_text}",
            "{OK}", OnHelpClose, OnHelpClose, LayerMask.NameToLayer("GUI"));

    }

    /// <summary>
    /// Refresh health bar (percentage and bar) based on current hero health
    /// </summary>
    /// <param name="heroHealedSelf">ignored</param>
    private void RefreshHealthBar(bool heroHealedSelf)
    {
        RefreshHealthBar();
    }

    /// <summary>
    /// Updates the released hero's bar from current HP; a dead hero's label is forced to "0"
    /// whatever the ratio rounds to.
    /// </summary>
    private void RefreshHealthBar()
    {
        Hero hero = ImportantGameObjectHolder.attackMapManager.ReleasedHero;

        float ratio = hero.GetHP() / (float)(hero.GetMaxHP());

        activeHeroHealthBar.Value = ratio;
        activeHeroHealthBar.Text = hero.IsAlive() == false?"0":Mathf.CeilToInt(ratio * 100).ToString();
    }

    /// <summary>
    /// Greys and disables the special attack button and stops its pulse; UnlockSpecialAttackButton
    /// undoes each of these, restoring the colour chosen in AdaptSpecialAttackButton.
    /// </summary>
    public void LockSpecialAttackButton()
    {
        specialAttackCooldown.gameObject.SetActive(false);
        specialAttackButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);

        Color gray = new Color(0.5f, 0.5f, 0.5f, 1f);
        specialAttackButton.SetColor(gray);
        specialAttackIcon.SetColor(gray);
        specialAttackLablel.SetColor(gray);

        specialAttackButtonPulse = false;
    }

    public void UnlockSpecialAttackButton()
    {
        specialAttackCooldown.gameObject.SetActive(false);
        specialAttackButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);

        Color white = Color.white;
        specialAttackButton.SetColor(specialAttackIconActiveColor);
        specialAttackIcon.SetColor(white);
        specialAttackLablel.SetColor(white);

        specialAttackButtonPulse = true;
    }

    /// <summary>
    /// The bar fills as the cooldown runs out: with 3 seconds left of 10 the value is 1 - 0.3 =
    /// 0.7.
    /// </summary>
    public void SetSpecialAttackCooldown(int left, int total)
    {
        specialAttackCooldown.gameObject.SetActive(true);

        specialAttackCooldown.Value = 1.0f - (left / (float)total);
        specialAttackCooldown.Text = left + "{seconds_left}";
    }

    public void SetSpecialAttackCustomText(string customText)
    {
        specialAttackCooldown.gameObject.SetActive(true);

        specialAttackCooldown.Value = 0.0f;
        specialAttackCooldown.Text = customText;
    }

    public void DisplayReportBattle()
    {
        reportBattlePanel.Display();
    }

    public void ShowInstantBattlePopup()
    {
        instantBattlePanel.Display(GameManager.GetBattleContext().GetRerecruitableTroopsList());
    }

    /// <summary>
    /// Removes the four context subscriptions made in Init so the battle context does not keep
    /// calling a destroyed HUD. It also drops exit listeners and resize handlers, and clears the
    /// global reference set in OnEnable.
    /// </summary>
    private void OnDestroy()
    {
        if (GameManager.GetBattleContext() != null)
        {
            GameManager.GetBattleContext().AttackerReleasedTroopEvent -= UpdateAllTroopsCount;
            GameManager.GetBattleContext().BattleStartedEvent -= OnBattleStartHandler;
            GameManager.GetBattleContext().BattleFinishedEvent -= OnBattleFinishHandler;
            GameManager.GetBattleContext().AttackerReceivedLootEvent -= UpdateLootsHandler;
        }

        OnEndBattleExitEvent = null;

        if (gameObject != null && gameObject.GetComponent<ResizeGuard>() != null)
        {
            gameObject.GetComponent<ResizeGuard>().ClearEvent();
        }
        ImportantGameObjectHolder.attackUIManager = null;
    }

    private void OnEnable()
    {
        ImportantGameObjectHolder.attackUIManager = this;
    }

    /// <summary>
    /// Shows the wall breaker's special target icon when the player owns any of its upgrades whose
    /// type is "TAR". Frame 1 is used when the attacker's special target flag is on, and the search
    /// stops at the first matching upgrade. With no such upgrade, or no upgrade data for the
    /// player, the icon is hidden.
    /// </summary>
    private void ProcessWallBreakerIcon(GameObject button)
    {
        PackedSprite specialTargetIcon = button.transform.FindChild("SpecialTargetIcon").GetComponent<PackedSprite>();

        Dictionary<int, UpgradeStats> upgradeStats = WorldStats.GetInstance().GetTroopUpgradeStats(10); // 10 is wall breaker unitType
        TroopUpgrade troopUpgrade = GameManager.GetPlayerData().GetTroopUpgrade(10); // 10 is wall breaker unitType

        foreach (int key in upgradeStats.Keys)
        {
            if (upgradeStats[key].GetUpgradeType() == "TAR" && troopUpgrade != null && troopUpgrade.HasUpgrade(upgradeStats[key].GetID()))
            {
                specialTargetIcon.gameObject.SetActive(true);
                if (GameManager.GetBattleContext().Attacker.wallBreakerSpecialTarget)
                    specialTargetIcon.SetFrame(1, 0);
                return;
            }
        }
        specialTargetIcon.gameObject.SetActive(false);
    }

    /// <summary>
    /// Only live guild war battles have this panel; the parent panel is brought in, not the guild
    /// war panel itself.
    /// </summary>
    public void BringInGuildWarPanel()
    {
        if (GameManager.GetBattleContext().isGuildWarBattle && !GameManager.GetBattleContext().isReplay)
        {
            guildWarPanel.transform.parent.GetComponent<UIPanel>().BringIn();
        }
    }
}
