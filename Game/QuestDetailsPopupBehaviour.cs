/*
 * Drives the quest details popup for the player's current quest. Display reads the player's quest
 * diary and the quest's chapters to fill the current-chapter panel, the reward previews and both
 * progress bars, then picks one of the PanelState layouts through EnableButtons. Update refreshes
 * at most once per change of the whole-second clock: it updates the remaining-time text, reopens
 * the popup when a new chapter unlocks, and closes it when quest time runs out.
 * NotSoFancyAnimation plays the reward-collection sequence, and its m_animationInProgress flag
 * stops Update from closing or reopening the popup meanwhile. RegisterDisplay queues the popup
 * with the notification manager, which later calls OnScreenIsEmpty to show the current quest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SOLNOZO.Model;
using SOLNOZO.Network;
using UnityEngine;

public class QuestDetailsPopupBehaviour : GenericPopupBehaviour
{
    #region Constants

    private const float VERTICAL_PANEL_TRUNCATE = 0.826f;
    /// <summary>
    /// Fraction passed to TruncateRight on both the left and right background sprites in Start.
    /// </summary>
    private const float HORIZONTAL_PANEL_TRUNCATE = 0.71f;

    #endregion

    #region Types

    /// <summary>
    /// Button and panel layouts; Display picks one and EnableButtons applies it.
    /// </summary>
    private enum PanelState
    {
        Fight,
        Train,
        Collect,
        CollectDrop,
        Unavailable,
        Finished
    }

    #endregion

    #region SerializeFields

    [SerializeField] private GameObject m_questRewardPrefab;
    [SerializeField] private GameObject m_leftPanel;
    [SerializeField] private GameObject m_rightPanel;
    [SerializeField] private PackedSprite m_background;

    [SerializeField] private UIButton m_buttonFight;
    [SerializeField] private UIButton m_buttonTrain;
    [SerializeField] private UIButton m_buttonCollect;
    [SerializeField] private UIButton m_buttonDrop;
    [SerializeField] private GameObject m_chapterUnavailable;

    [SerializeField] private PackedSprite m_mainImage;

    [SerializeField] private QuestProgressBarBehaviour m_questProgressBar;
    [SerializeField] private UIProgressBar m_chapterProgressBar;

    [SerializeField] private PackedSprite m_backgroundLeft;
    [SerializeField] private PackedSprite m_backgroundRight;
    [SerializeField] private PackedSprite m_backgroundBottom;
    [SerializeField] private PackedSprite m_backgroundTop;
    [SerializeField] private PackedSprite m_titleBanner;

    [SerializeField] private SpriteText m_questTimeLeft;
    [SerializeField] private SpriteText m_title;
    [SerializeField] private SpriteText m_topBanner;

    [SerializeField] private GameObject m_surBackground;

    [SerializeField] private SpriteText m_currentTarget;
    [SerializeField] private SpriteText m_currentValue;
    [SerializeField] private SpriteText m_currentTitle;
    [SerializeField] private GameObject m_currentRewardHolder;

    [SerializeField] private SpriteText m_chapterDescription;
    [SerializeField] private SpriteText m_chapterTarget;
    [SerializeField] private SpriteText m_chapterTitle;
    [SerializeField] private GameObject m_chapterRewardHolder;

    [SerializeField] private GameObject m_star;

    #endregion

    #region Fields

    /// <summary>
    /// Whole-second timestamp (milliseconds divided by 1000) of the last refresh; Update refreshes
    /// whenever the current second differs from it.
    /// </summary>
    private long m_lastRefreshed;
    /// <summary>
    /// True while NotSoFancyAnimation runs; Update checks it before closing or reopening the popup
    /// so the reward sequence is not cut off.
    /// </summary>
    private bool m_animationInProgress;

    /// <summary>
    /// Vector3.zero means no pose has been recorded yet; NotSoFancyAnimation stores the reward
    /// holder's pose here before moving it, and Display restores it only when it is non-zero, so a
    /// genuine zero start position would never be restored.
    /// </summary>
    private Vector3 m_rewardStartPosition = Vector3.zero;
    private Vector3 m_rewardStartScale = Vector3.zero;

    #endregion

    #region Properties

    /// <summary>
    /// Set by Display; SetChapter indexes its chapters, so Display must run before SetChapter.
    /// </summary>
    public Quest QuestDisplayed { get; private set; }

    /// <summary>
    /// Index of the chapter last shown by SetChapter in the chapter detail panel.
    /// </summary>
    public int ChapterDisplayed { get; private set; }

    #endregion

    #region Methods

    #region Interface

    /// <summary>
    /// The buttons invoke their handlers by name, so these strings must stay equal to the handler
    /// method names below; wiring happens before base.Start runs.
    /// </summary>
    public void Start()
    {
        m_buttonFight.scriptWithMethodToInvoke = this;
        m_buttonFight.methodToInvoke = "OnFightButton";

        m_buttonTrain.scriptWithMethodToInvoke = this;
        m_buttonTrain.methodToInvoke = "OnTrainButton";

        m_buttonCollect.scriptWithMethodToInvoke = this;
        m_buttonCollect.methodToInvoke = "OnCollectButton";

        m_buttonDrop.scriptWithMethodToInvoke = this;
        m_buttonDrop.methodToInvoke = "OnDropButton";

        m_backgroundLeft.TruncateRight(HORIZONTAL_PANEL_TRUNCATE);
        m_backgroundRight.TruncateRight(HORIZONTAL_PANEL_TRUNCATE);

        base.Start();
	}

    public void Display(Quest q)
    {
        Player player = GameManager.Instance.PlayerData;

        // Unlocks any chapter due by now before ChapterId and the reward flag are read, so the
        // panel reflects the current time.
        player.Diary.UnlockNextChapter(GameManager.GetTimeNowInMiliseconds());

        int chapterId = player.Diary.ChapterId;
        bool rewardTaken = player.Diary.IsChapterRewardTaken();

        QuestDisplayed = q;

        m_title.Text = q.GetName();
        m_topBanner.SetText
        (
            "{Quest_Players_Title}",
            "$player",
            player.pseudo
        );

        // When the whole quest is finished, the previous chapter index is shown; for example
        // ChapterId 5 becomes index 4 and the title reads chapter 5.
        if (player.Diary.IsQuestFinished())
        {
            chapterId--;
        }

        m_currentTitle.SetText
        (
            "{Quest_Chapter_Progress}",
            "$q",
            (chapterId + 1).ToString()
        );

        // Here $amount is replaced by a line break because the amount itself is shown separately
        // in m_currentValue.
        m_currentTarget.SetText
        (
            q.Chapters[chapterId].GetDescription(),
            "$amount",
            "\n"
        );
        m_currentValue.Text = q.Chapters[chapterId].GetAmountSymbolled();

        m_titleBanner.SetColor(q.BannerColor);

        m_buttonFight.SetColor(q.ButtonColor);
        m_buttonTrain.SetColor(q.ButtonColor);
        m_buttonCollect.SetColor(q.ButtonColor);

        m_background.SetColor(q.BackgroundColor);

        // The float cast avoids integer division: progress 3 of requirement 10 gives 0.3 rather
        // than 0.
        m_chapterProgressBar.Value =
            (float)player.Diary.QuestProgress / q.Chapters[chapterId].GetRequirements();
        m_chapterProgressBar.Text =
            player.Diary.QuestProgress + " / " + q.Chapters[chapterId].GetRequirements();

        // Puts the reward holder back where it was before a previous collection animation moved,
        // scaled and centred it.
        if (m_rewardStartPosition != Vector3.zero)
        {
            m_currentRewardHolder.transform.localPosition = m_rewardStartPosition;
            m_currentRewardHolder.transform.localScale = m_rewardStartScale;
            m_currentRewardHolder.transform.localEulerAngles = Vector3.zero;
        }

        // Reward prefabs are created once, on the first Display, with one child in each holder;
        // every later use reads GetChild(0), so SetChapter also depends on a Display having run
        // first.
        if (m_currentRewardHolder.transform.childCount < 1)
        {
            GameObject go = (GameObject)Instantiate(m_questRewardPrefab);
            go.transform.parent = m_currentRewardHolder.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;

            go = (GameObject)Instantiate(m_questRewardPrefab);
            go.transform.parent = m_chapterRewardHolder.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
        }

        m_currentRewardHolder.transform.GetChild(0).GetComponent<QuestRewardBehaviour>()
            .Display(q.Chapters[chapterId].GetCorrectBonusList(player));
        m_currentRewardHolder.transform.GetChild(0).GetComponent<QuestRewardBehaviour>()
            .ShowBackground(q.RewardBackColor, 1.28f);

        // The reward-taken flag passed here was read before QuestDisplayed and the chapter index
        // were adjusted.
        m_questProgressBar.PrepareBar(q, this, chapterId, rewardTaken);

        // Layout order: finished quest first; then a finished chapter, showing Collect plus Drop
        // when its rewards contain a troop bonus, Collect alone otherwise, or the wait message
        // once its reward is taken; then Train for training chapters; Fight for everything else.
        if (player.Diary.IsQuestFinished())
        {
            EnableButtons(PanelState.Finished);
        }
        else if (player.Diary.IsChapterFinished())
        {
            if (rewardTaken == false)
            {
                List<Bonus> currBonus = q.Chapters[chapterId].GetCorrectBonusList(player);
                if (Bonus.IsTroopBonusPresent(currBonus))
                {
                    EnableButtons(PanelState.CollectDrop);
                }
                else
                {
                    EnableButtons(PanelState.Collect);
                }
            }
            else
            {
                m_chapterUnavailable.transform.GetChild(0).GetComponent<SpriteText>().Text =
                    "{Quest_Wait_For_Next_Chapter}";
                EnableButtons(PanelState.Unavailable);
            }
        }
        else if (q.Chapters[chapterId].GetType() == Chapter.Type.Training)
        {
            EnableButtons(PanelState.Train);
        }
        else
        {
            EnableButtons(PanelState.Fight);
        }

        // The popup is shown only after the quest images arrive, through OnImagesDownloaded
        // calling the parameterless Display.
        GameManager.Instance.GetImagesForQuest(m_mainImage, q, string.Empty, false, OnImagesDownloaded);
    }

    /// <summary>
    /// Reads the quest from WorldStats rather than QuestDisplayed and does nothing once the quest
    /// is finished. The bar animates from its current value to the new ratio over 0.5 seconds while
    /// the text changes at once; only exact equality with the requirement triggers a full redraw
    /// into the collect layout, so a progress value that jumps past the requirement does not.
    /// </summary>
    public void UpdateChapterProgress(QuestDiary diary)
    {
        if(diary.IsQuestFinished()) { return; }

        Quest quest = WorldStats.GetInstance().CurrentQuest;
        int chapterId = diary.ChapterId;

        this.StartSecureCoroutine(ChapterProgress(
            m_chapterProgressBar.Value, 
            (float)diary.QuestProgress/quest.Chapters[chapterId].GetRequirements(), 
            0.5f));

        m_chapterProgressBar.Text =
            diary.QuestProgress + " / " + quest.Chapters[chapterId].GetRequirements();

        if(diary.QuestProgress == quest.Chapters[chapterId].GetRequirements())
        {
            Display(quest);
        }
    }

    /// <summary>
    /// Mathf.Lerp clamps time/duration to 1, so an overshooting last frame stays at the target;
    /// with 0.5 seconds and 0.2-second frames the values reach 40%, 80% and 100% of the way, and
    /// the final assignment sets the exact target.
    /// </summary>
    private IEnumerator ChapterProgress(float from, float to, float duration)
    {
        float time = 0f;
        while(time < duration)
        {
            time += Time.deltaTime;

            m_chapterProgressBar.Value = Mathf.Lerp(from, to, time/duration);

            yield return new WaitForEndOfFrame();
        }

        m_chapterProgressBar.Value = to;
    }

    public void Update()
    {
        // Refresh work runs only while visible and only when the whole-second clock value has
        // changed since m_lastRefreshed.
        if (isVisible && m_lastRefreshed != GameManager.GetTimeNowInMiliseconds() / 1000)
        {
            Player player = GameManager.Instance.PlayerData;
            long now = GameManager.GetTimeNowInSeconds();

            // Remaining time is end date minus now in seconds, clamped at zero once the quest has
            // ended.
            int questRemainingSeconds =
                (int)WorldStats.GetInstance().CurrentQuest.EndDate.GetTotalSeconds() - (int)now;

            if (questRemainingSeconds < 0)
            {
                questRemainingSeconds = 0;
            }

            m_questTimeLeft.Text = WorldStats.ConvertSecondsToString(questRemainingSeconds);

            // Short-circuit order matters: UnlockNextChapter is only attempted when UpdateBar
            // returns true, and the popup is closed and queued again to show the newly unlocked
            // chapter unless an animation is running.
            if (m_questProgressBar.UpdateBar() &&
                player.Diary.UnlockNextChapter(GameManager.GetTimeNowInMiliseconds()) &&
                m_animationInProgress == false)
            {
                Close();
                RegisterDisplay();
            }

            // When time has run out, the popup closes and the quest button panel is dismissed,
            // except while a finished chapter still has an uncollected reward, so the player can
            // still collect it.
            if (player.Diary.IsChapterFinished() == false ||
                player.Diary.IsChapterRewardTaken())
            {
                if (questRemainingSeconds == 0 &&
                    m_animationInProgress == false)
                {
                    ImportantGameObjectHolder.editUIManager.QuestButton
                        .GetComponent<UIPanel>().Dismiss();

                    Close();
                }
            }

            m_lastRefreshed = GameManager.GetTimeNowInMiliseconds() / 1000;
        }

        // The base update runs every frame, even when the refresh above is skipped.
        base.Update();
    }

    /// <summary>
    /// The id indexes QuestDisplayed.Chapters. With diary ChapterId 2, chapters 0 and 1 show their
    /// reward as taken, chapter 2 shows it as taken only if ChapterRewardRedeemed is true, and
    /// chapters 3 and later preview their bonus list.
    /// </summary>
    public void SetChapter(int id)
    {
        ChapterDisplayed = id;
        Chapter chapter = QuestDisplayed.Chapters[id];

        // Chapter titles are 1-based: id 0 is shown as chapter 1.
        m_chapterTitle.Text = "{Quest_Chapter} " + (id + 1);

        m_chapterDescription.Text = chapter.GetStory();
        m_chapterTarget.SetText
        (
            chapter.GetDescription(),
            "$amount",
            chapter.GetAmountSymbolled()
        );
        
        QuestDiary diary = GameManager.Instance.PlayerData.Diary;

        if
        (
            (diary.ChapterId == id && diary.ChapterRewardRedeemed == true) ||
            diary.ChapterId > id
        )
        {
            m_chapterRewardHolder.transform.GetChild(0).GetComponent<QuestRewardBehaviour>()
                .DisplayRewardTaken();
        }
        else
        {
            m_chapterRewardHolder.transform.GetChild(0).GetComponent<QuestRewardBehaviour>()
                .Display(chapter.GetCorrectBonusList(GameManager.Instance.PlayerData));
        }

        m_chapterRewardHolder.transform.GetChild(0).GetComponent<QuestRewardBehaviour>()
            .ShowBackground(QuestDisplayed.RewardBackColor, 0.8f);
    }

    #endregion

    #region Callbacks

    /// <summary>
    /// Adventure chapters need at least one troop able to fight: with none, the recruit prompt
    /// appears and the popup stays open; otherwise the chapter's map is requested and
    /// OnMapRequestFinished loads the battle. Any other chapter type closes the popup and goes
    /// straight to attack mode.
    /// </summary>
    private void OnFightButton()
    {
        Chapter chapter = GameManager.Instance.PlayerData.Diary.GetCurrentChapter();
        if (chapter.GetType() == Chapter.Type.Adventure)
        {
            if (GameManager.Instance.PlayerData.GetTotalTroopsCountThatCanFight() == 0)
            {
                ImportantGameObjectHolder.editMapManager.ShowRecruitTroopsBeforeFight();
            }
            else
            {
                GameManager.Instance.RequestMapForQuest(((AdventureChapter)chapter).GetMapId(), OnMapRequestFinished);
            }
        }
        else
        {
            Close();
            ImportantGameObjectHolder.editMapManager.GoToAttackMode();
        }
    }

    /// <summary>
    /// Closes the popup before opening the tavern view.
    /// </summary>
    private void OnTrainButton()
    {
        Close();
        ImportantGameObjectHolder.editUIManager.DisplayAvailableBeerTavern();
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Collect and CollectDrop leave the drop button and the collect button position to
    /// EnableDropButton instead of setting them directly like the other states.
    /// </summary>
    private void EnableButtons(PanelState state)
    {
        switch (state)
        {
            case PanelState.Fight:
                m_buttonFight.gameObject.SetActive(true);
                m_buttonTrain.gameObject.SetActive(false);
                m_buttonCollect.gameObject.SetActive(false);
                m_buttonDrop.gameObject.SetActive(false);
                m_chapterUnavailable.gameObject.SetActive(false);
                EnableChapterInfo(true);
                EnableLeftPanel(true);
                break;
            case PanelState.Train:
                m_buttonFight.gameObject.SetActive(false);
                m_buttonTrain.gameObject.SetActive(true);
                m_buttonCollect.gameObject.SetActive(false);
                m_buttonDrop.gameObject.SetActive(false);
                m_chapterUnavailable.gameObject.SetActive(false);
                EnableChapterInfo(true);
                EnableLeftPanel(true);
                break;
            case PanelState.CollectDrop:
                m_buttonFight.gameObject.SetActive(false);
                m_buttonTrain.gameObject.SetActive(false);
                m_buttonCollect.gameObject.SetActive(true);
                m_chapterUnavailable.gameObject.SetActive(false);
                EnableChapterInfo(true);
                EnableLeftPanel(true);
                EnableDropButton(true);
                break;
            case PanelState.Collect:
                m_buttonFight.gameObject.SetActive(false);
                m_buttonTrain.gameObject.SetActive(false);
                m_buttonCollect.gameObject.SetActive(true);
                m_chapterUnavailable.gameObject.SetActive(false);
                EnableChapterInfo(true);
                EnableLeftPanel(true);
                EnableDropButton(false);
                break;
            case PanelState.Unavailable:
                m_buttonFight.gameObject.SetActive(false);
                m_buttonTrain.gameObject.SetActive(false);
                m_buttonCollect.gameObject.SetActive(false);
                m_buttonDrop.gameObject.SetActive(false);
                m_chapterUnavailable.gameObject.SetActive(true);
                // The wait-for-next-chapter state hides the current-chapter info but keeps the
                // left panel.
                EnableChapterInfo(false);
                EnableLeftPanel(true);
                break;
            case PanelState.Finished:
                m_buttonFight.gameObject.SetActive(false);
                m_buttonTrain.gameObject.SetActive(false);
                m_buttonCollect.gameObject.SetActive(false);
                m_buttonDrop.gameObject.SetActive(false);
                m_chapterUnavailable.gameObject.SetActive(false);
                // A finished quest hides both the chapter info and the left panel, leaving only
                // the shifted right panel.
                EnableChapterInfo(false);
                EnableLeftPanel(false);
                break;
        }
    }

    /// <summary>
    /// Shows or hides the current-chapter progress, texts and reward holder together.
    /// </summary>
    private void EnableChapterInfo(bool enabled)
    {
        m_chapterProgressBar.gameObject.SetActive(enabled);
        m_currentTarget.gameObject.SetActive(enabled);
        m_currentValue.gameObject.SetActive(enabled);
        m_currentTitle.gameObject.SetActive(enabled);
        m_currentRewardHolder.SetActive(enabled);
    }

    /// <summary>
    /// Hiding the left panel shifts the right panel to local x -82; showing it puts the right panel
    /// back at the origin.
    /// </summary>
    private void EnableLeftPanel(bool enabled)
    {
        if (enabled)
        {
            m_leftPanel.SetActive(true);
            m_rightPanel.transform.localPosition = Vector3.zero;
        }
        else
        {
            m_leftPanel.SetActive(false);
            m_rightPanel.transform.localPosition = new Vector3(-82, 0, 0);
        }
    }

    /// <summary>
    /// With the drop button visible, the collect button moves left to x -44 to share the row;
    /// without it, it is centred at x 0, with the same y and z in both cases.
    /// </summary>
    private void EnableDropButton(bool enabled)
    {
        if (enabled)
        {
            m_buttonDrop.gameObject.SetActive(true);
            m_buttonCollect.transform.localPosition = new Vector3(-44.0f, -256.0f, -1.36f);
        }
        else
        {
            m_buttonDrop.gameObject.SetActive(false);
            m_buttonCollect.transform.localPosition = new Vector3(0.0f, -256.0f, -1.36f);
        }
    }

    /// <summary>
    /// Hands the collect button to the UI manager, then reactivates the popup's game object after
    /// that call.
    /// </summary>
    private void OnCollectButton()
    {
        ImportantGameObjectHolder.editUIManager.CollectChapterReward(m_buttonCollect);
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Coroutine for the reward-collection sequence; m_animationInProgress is set for its whole run
    /// and cleared only at its end. When dropTroops is true the caller's bonus list is changed in
    /// place, losing its troop bonuses.
    /// </summary>
    public IEnumerator NotSoFancyAnimation(List<Bonus> bonus, bool dropTroops)
    {
        m_animationInProgress = true;

        yield return new WaitForSeconds(0.5f);
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so
            // the sequence stops if the popup was destroyed during the wait.
            if (this == null)
            {
                yield break;
            }
        }
        
        if (dropTroops)
        {
            // Iterating backwards keeps RemoveAt from skipping items: removing index 0 of [troop,
            // troop, currency] going forward would move the second troop to index 0 after the loop
            // had passed it.
            for (int i = bonus.Count - 1; i >= 0; i--)
            {
                if (bonus[i] is FixedTroopBonus)
                {
                    bonus.RemoveAt(i);
                }
            }

            m_currentRewardHolder.transform.GetChild(0).GetComponent<QuestRewardBehaviour>()
                .Display(bonus);
        }

        //Set background to black mask
        MapManager.FadeBlackBackground(-1.0f, 0.6f, 0.2f, -2.9f, -1.0f, 1, true, string.Empty);

        // Records the pose so it can be restored at the end here and by Display.
        m_rewardStartPosition = m_currentRewardHolder.transform.localPosition;
        m_rewardStartScale = m_currentRewardHolder.transform.localScale;

        //Compute position of center of screen
        Camera guiCamera = Device.GetCamera(Device.Cameras.Gui);
        // The screen centre, taken at the GUI camera's near clip plane, is converted into the
        // holder parent's local space; worldPos is reused later as the origin of the collect
        // animations.
        Vector3 worldPos = guiCamera.ViewportToWorldPoint(
            new Vector3(0.5f, 0.5f, guiCamera.nearClipPlane));
        Vector3 centeredPos = m_currentRewardHolder.transform.parent.InverseTransformPoint(worldPos);
        centeredPos.z = -2.55f;

        // Pulls the holder forward to the same depth as the target before it starts moving.
        m_currentRewardHolder.transform.localPosition = new Vector3(
            m_currentRewardHolder.transform.localPosition.x,
            m_currentRewardHolder.transform.localPosition.y,
            -2.55f
        );

        //Animate the reward panel to the center of the screen
        this.StartSecureCoroutine(AnimationManager.MoveToPosition(
            m_currentRewardHolder,
            0.3f,
            centeredPos
        ));
        // The move and the scale run side by side over 0.3 seconds each; only the scale is
        // awaited.
        yield return this.StartSecureCoroutine(AnimationManager.SetToScale(
            m_currentRewardHolder,
            0.3f,
            Vector3.one
        ));

        //Play sound effect
        SoundManager.Instance.PlaySound(SoundList.SfxTavernRewardDisplay);

        // The reward panel is brought in twice, each followed by a one-second pause, then
        // dismissed.
        m_currentRewardHolder.GetComponent<UIPanel>().BringIn();
        yield return new WaitForSeconds(1.0f);

        m_currentRewardHolder.GetComponent<UIPanel>().BringIn();
        yield return new WaitForSeconds(1.0f);

        m_currentRewardHolder.GetComponent<UIPanel>().Dismiss();
        yield return new WaitForSeconds(0.12f);
        //Fake particle collects

        EditUIManager uiManager = ImportantGameObjectHolder.editUIManager;
        {
            // Each currency bonus launches its collect animation from the screen centre, 0.3
            // seconds apart; other bonus types get no animation, and player data is refreshed once
            // afterwards.
            for (int i = 0; i < bonus.Count; i++)
            {
                if (bonus[i] is CurrencyBonus)
                {
                    CurrencyBonus currBonus = bonus[i] as CurrencyBonus;
                    int amount = GameManager.Instance.PlayerData.GetCurrencyAmountFromBonus(currBonus);
                    
                    this.StartSecureCoroutine(uiManager.TriggerCollectAnimationWithUpdateData(
                        worldPos,
                        BuildingStats.CastToProductionType(currBonus.Currency),
                        amount,
                        "GUI",
                        false
                    ));
                    yield return new WaitForSeconds(0.3f);
                }
            }
        }
        uiManager.UpdatePlayerData();

        // Restores the recorded pose so the holder sits correctly the next time the popup is
        // shown.
        m_currentRewardHolder.transform.localPosition = m_rewardStartPosition;
        m_currentRewardHolder.transform.localScale = m_rewardStartScale;
        m_currentRewardHolder.transform.localEulerAngles = Vector3.zero;

        Close();
        yield return new WaitForSeconds(0.5f);

        // After closing and waiting 0.5 seconds, queues the quest-finish popup if the quest is
        // done, otherwise this popup again for the next chapter.
        if (GameManager.Instance.PlayerData.Diary.IsQuestFinished())
        {
            QuestFinishPopupBehaviour.RegisterDisplay();
        }
        else
        {
            RegisterDisplay();
        }

        m_animationInProgress = false;
    }

    /// <summary>
    /// Hands the drop button to the UI manager, then reactivates the popup's game object after that
    /// call.
    /// </summary>
    private void OnDropButton()
    {
        ImportantGameObjectHolder.editUIManager.DropChapterReward(m_buttonDrop);
        gameObject.SetActive(true);
    }
    #endregion

    /// <summary>
    /// Finds the popup by its registered name and queues it only when it is not already the panel
    /// on screen, so a showing popup is not queued a second time.
    /// </summary>
    public static void RegisterDisplay()
    {
        QuestDetailsPopupBehaviour popup =
            GenericPopupBehaviour.GetPopup("Quest Details Panel")
                .GetComponent<QuestDetailsPopupBehaviour>();

        if (GameManager.Instance.notificationManager.panelOnScreen != popup.gameObject)
        {
            GameManager.Instance.notificationManager.RegisterInQueue
            (
                popup.OnScreenIsEmpty
            );
        }
    }

    /// <summary>
    /// Called from the notification queue; nothing is shown when there is no current quest.
    /// </summary>
    public void OnScreenIsEmpty()
    {
        Quest quest = WorldStats.GetInstance().CurrentQuest;
        if (quest != null)
        {
            Display(quest);
        }
    }

    #region CallBacks

    /// <summary>
    /// Shows the loading fade, then starts loading the attack scene for the quest battle.
    /// </summary>
    void OnMapRequestFinished(BattleContext questBattleContext)
    {
        MapManager.FadeBlackBackground(-1.0f, 1f, 0.2f, -3.5f, -1.0f, 1, true, "{loading} ");
        
        this.StartSecureCoroutine(GameManager.Instance.LoadAttackModeSceneForQuestWithDelay(questBattleContext));
    }

    /// <summary>
    /// Shows the popup once the quest images have been applied.
    /// </summary>
    private void OnImagesDownloaded()
    {
        Display();
    }

    #endregion

    #endregion
}
