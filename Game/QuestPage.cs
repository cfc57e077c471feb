using System;
using System.Collections;
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;

public class QuestPage : Page
{
    private enum QuestPageState
    {
        Normal,
        Collect,
        Unavailable,
        Finished
    }

    private enum QuestPageVariant
    {
        Intro,
        Details,
        Finished
    }

    private const float HORIZONTAL_PANEL_TRUNCATE = 0.75f;

    public override bool Empty { get { return _currentQuest == null || _currentQuest.HasEnded(); } }

    private Quest _currentQuest;

    public GameObject QuestObject;
    public GameObject NoQuestObject;

    private QuestPageVariant _currentVariant;

    // this array will hold the 3 different versions of the quest page that is possible
    [SerializeField] private Vector3[] m_objectivePanelPositions;
    [SerializeField] private Vector3[] m_timeLeftPositions;
    [SerializeField] private Vector3[] m_questTitlePositions;

    // the reward prefab that I will be using - you better not change this for no reason at all!
    [SerializeField] private GameObject m_questRewardPrefab;

    [SerializeField] private GameObject m_objectivePanel;
    [SerializeField] private GameObject m_introPanel;
    [SerializeField] private GameObject m_detailsPanel;

    [SerializeField] private PackedSprite m_background;

    // holders for buttons in the objective panel
    [SerializeField] private UIButton m_buttonOk, m_buttonFight, m_buttonTrain, m_buttonCraft, m_buttonCollect;

    // object to display when the player is waiting for their next chapter
    [SerializeField] private GameObject m_chapterUnavailable;

    // the holders for the images
    [SerializeField] private PackedSprite m_mainImage, m_introImage;

    [SerializeField] private QuestProgressBarBehaviour m_questProgressBar;
    [SerializeField] private UIProgressBar m_chapterProgressBar;
    [SerializeField] private PackedSprite m_backgroundLeft, m_backgroundRight, m_titleBanner;

    // text output for the days left
    [SerializeField] private SpriteText m_questTimeLeft;

    // holders for the titles that I actually need the text for
    [SerializeField] private SpriteText m_titleMain, m_titleIntro;

    // holders for the image backgrounds
    [SerializeField] private GameObject m_mainImageBackground, m_introImageBackground;

    // holders for text descriptions of the objective tab
    [SerializeField] private SpriteText m_currentTarget, m_currentTitle;
    [SerializeField] private GameObject m_currentRewardHolder;

    // holders for text descriptions of the details tab
    [SerializeField] private SpriteText m_chapterDescriptionMain, m_chapterDescriptionIntro, m_chapterTarget, m_chapterTitle, m_chapterTitleIntro;
    [SerializeField] private GameObject m_chapterRewardHolder;

    // holders for buttons and close symbols
    [SerializeField] private GameObject m_detailsButton, m_hideButton;

    private Vector3 m_rewardStartPosition = Vector3.zero, m_rewardStartScale = Vector3.zero;

    // was written because the page got closed while still playing the animation (no idea how)
    private bool m_animationInProgress = false;

    public void Awake()
    {
        m_backgroundLeft.TruncateRight(HORIZONTAL_PANEL_TRUNCATE);
        m_backgroundRight.TruncateRight(HORIZONTAL_PANEL_TRUNCATE);
    }

    public override Page Init(TabbedPopupBehaviour parent)
    {
        _currentQuest = WorldStats.GetInstance().CurrentQuest;
        return base.Init(parent);
    }

    public void Show(Quest quest)
    {
        _currentQuest = quest;

        QuestObject.SetActive(!Empty);
        NoQuestObject.SetActive(Empty);

        if (Empty)
        {
            base.Show(false);
            return;
        }

        DisplayVariant(_currentVariant == QuestPageVariant.Finished ? QuestPageVariant.Intro : _currentVariant);
        SetupData();
    }

    public override void Show(bool reload = false)
    {
        if (reload || _currentQuest == null)
        {
            Init(Parent);
        }
        Show(_currentQuest);
    }

    private void DisplayVariant(QuestPageVariant variant)
    {
        _currentVariant = variant;

        // roundabout way of finding the integer corresponding to the variant
        int variantAsInt = (int)_currentVariant;

        // rearrange positions appropriately for: objective panel, time left, and quest title
        m_objectivePanel.transform.localPosition = m_objectivePanelPositions[variantAsInt];
        m_questTimeLeft.transform.localPosition = m_timeLeftPositions[variantAsInt];
        m_titleBanner.transform.localPosition = m_questTitlePositions[variantAsInt];

        // set up the controls according to what we actually want to display
        // comes in three versions that need to be handled: Details = 1, Intro = 0, Finished = 2

        m_hideButton.SetActive(true);
        m_detailsButton.SetActive(true);

        if (_currentVariant == QuestPageVariant.Intro)
        {
            // the details panel should obviously be closed
            m_detailsPanel.SetActive(false);

            // but the intro panel is open; no control button
            m_introPanel.SetActive(true);
        }
        else if (_currentVariant == QuestPageVariant.Details)
        {
            m_introPanel.SetActive(false);
            m_detailsPanel.SetActive(true);

            // needed to reset position if the finished variant was opened first and then the details one afterwards, because it's a segue
            m_detailsPanel.transform.localPosition = Vector3.zero;
        }

        else // we're in the variant where the quest has finished and we're shown the finished message, move the panel to the left and away from the objective panel
        {
            m_introPanel.SetActive(false);
            m_detailsPanel.SetActive(true);

            m_hideButton.SetActive(false);
            m_detailsButton.SetActive(false);

            m_detailsPanel.transform.localPosition = new Vector3(-250f, 0f, 0f);
        }
    }

    public Quest QuestDisplayed { get; private set; }
    public int ChapterDisplayed { get; private set; }

    public void SetupData()
    {
        Hide();
        var player = GameManager.GetPlayerData();
        // update player diary to check if chapter is finished
        player.Diary.UnlockNextChapter(GameManager.GetTimeNowInMiliseconds());
        // persist changes
        GameManager.Instance.UpdatePlayerDataAchievements();

        var chapter = player.Diary.GetCurrentChapter();
        // get the correct chapter ID to display
        int chapterToDisplay = player.Diary.ChapterId;
        bool chapterFinished = player.Diary.IsChapterRewardTaken();

        QuestDisplayed = _currentQuest;

        m_titleMain.Text = _currentQuest.GetName();
        m_titleIntro.Text = _currentQuest.GetName();

        // in case a quest is complete but the quest diary is not yet updated, get the name of the last available chapter
        if (player.Diary.IsQuestFinished())
        {
            chapterToDisplay--;
        }

        m_currentTitle.SetText("{Quest_Chapter_Progress}", "$q", (chapterToDisplay + 1).ToString());
        string symbolledString = "\n[#FBDA66]" + chapter.GetAmountSymbolled() + "[#]\n";

        // Dictionary for doing replaces with SpriteText
        var dict = new Dictionary<string, string>
        {
            { " " + chapter.GetGoalTag() + " ", symbolledString },
            { " " + chapter.GetGoalTag(), symbolledString },
            { chapter.GetGoalTag() + " ", symbolledString },
            { chapter.GetGoalTag(), symbolledString },
        };

        m_currentTarget.SetText(chapter.GetShortDescription(), dict);

        m_titleBanner.SetColor(_currentQuest.BannerColor);
        m_buttonFight.SetColor(_currentQuest.ButtonColor);
        m_buttonTrain.SetColor(_currentQuest.ButtonColor);
        m_buttonCollect.SetColor(_currentQuest.ButtonColor);

        m_background.SetColor(_currentQuest.BackgroundColor);

        m_chapterProgressBar.Value = player.Diary.QuestProgress / (float)chapter.GetRequirements();
        m_chapterProgressBar.Text = player.Diary.QuestProgress + " / " + chapter.GetRequirements();

        m_chapterTitleIntro.Text = "{Quest_Chapter} " + (chapterToDisplay + 1);
        m_chapterDescriptionIntro.Text = chapter.GetStory();

        // in case the quest reward is currently shown on the screen or the animator moved it into a weird position, we need to reset it
        // in case it stays lifted off until the intro reward is collected, it is lifted way off the screen
        if (m_rewardStartPosition != Vector3.zero)
        {
            m_currentRewardHolder.transform.localPosition = m_rewardStartPosition;
            m_currentRewardHolder.transform.localScale = m_rewardStartScale;
            m_currentRewardHolder.transform.localEulerAngles = Vector3.zero;
        }

        if (m_currentRewardHolder.transform.childCount < 1)
        {
            // create two reward prefabs, currentReward and chapterReward
            GameObject newRewardPrefab;
            newRewardPrefab = Instantiate(m_questRewardPrefab) as GameObject;
            newRewardPrefab.transform.parent = m_currentRewardHolder.transform;
            newRewardPrefab.transform.localPosition = Vector3.zero;
            newRewardPrefab.transform.localScale = Vector3.one;

            newRewardPrefab = Instantiate(m_questRewardPrefab) as GameObject;
            newRewardPrefab.transform.parent = m_chapterRewardHolder.transform;
            newRewardPrefab.transform.localPosition = Vector3.zero;
            newRewardPrefab.transform.localScale = Vector3.one;
        }

        // call the reward panel setup
        QuestRewardBehaviour currentRewardBehaviour = m_currentRewardHolder.transform.GetChild(0).GetComponent<QuestRewardBehaviour>();
        currentRewardBehaviour.Display(chapter.GetCorrectBonusList(player));
        currentRewardBehaviour.ShowBackground(_currentQuest.RewardBackColor, 1.28f);

        m_questProgressBar.PrepareBar(_currentQuest, this, chapterToDisplay, chapterFinished);

        if (player.Diary.IsQuestFinished())
        {
            EnableButtons(QuestPageState.Finished);
        }
        else if (player.Diary.IsChapterFinished())
        {
            if (!chapterFinished)
            {
                // display a 'collect' button on the objective panel
                EnableButtons(QuestPageState.Collect);
            }
            else
            {
                // displays a symbol to let player know there is no more to do here
                m_chapterUnavailable.transform.GetChild(0).GetComponent<SpriteText>().Text = "{Quest_Wait_For_Next_Chapter}";
                EnableButtons(QuestPageState.Unavailable);
            }
        }
        else
        {
            // fine, display the button we associated with this challenge
            EnableButtons(QuestPageState.Normal, chapter.GetShortcutType());
        }

        GameManager.Instance.GetImagesForQuest(m_mainImage, _currentQuest, string.Empty, false, () =>
        {
            GameManager.Instance.GetImagesForQuest(m_introImage, _currentQuest, "_intro", true, OnImagesDownloaded);
        });
    }

    public void UpdateChapterProgress(QuestDiary diary)
    {
        if (diary.IsQuestFinished())
        {
            return;
        }

        Quest quest = WorldStats.GetInstance().CurrentQuest;
        int chapterToDisplay = diary.ChapterId;
        Chapter chapterData = diary.GetCurrentChapter();

        this.StartSecureCoroutine(ChapterProgress(m_chapterProgressBar.Value, diary.QuestProgress / (float)chapterData.GetRequirements(), 0.5f));
        m_chapterProgressBar.Text = diary.QuestProgress + " / " + chapterData.GetRequirements();

        if (diary.QuestProgress == chapterData.GetRequirements())
        {
            SetupData();
        }
    }

    private IEnumerator ChapterProgress(float from, float to, float duration)
    {
        float time = 0;

        while (time < duration)
        {
            time += Time.deltaTime;
            m_chapterProgressBar.Value = Mathf.Lerp(from, to, time / duration);

            yield return new WaitForEndOfFrame();
        }

        m_chapterProgressBar.Value = to;
    }

    public void Update()
    {
        if (_currentQuest == null)
        {
            return;
        }

        var player = GameManager.GetPlayerData();

        var now = GameManager.GetTimeNowInSeconds();
        var t = (int)_currentQuest.EndDate.GetTotalSeconds() - (int)now;
        if (t < 0)
        {
            t = 0;
        }
        m_questTimeLeft.Text = WorldStats.ConvertSecondsToString(t);

        #region Quest Progress Bar
        if (m_questProgressBar.UpdateBar())
        {
            var unlocked = player.Diary.UnlockNextChapter(GameManager.GetTimeNowInMiliseconds());
            if (unlocked && !m_animationInProgress)
            {
                Show(true);
            }
        }
        #endregion Quest Progress Bar

        //Auto refresh of the Quest Panel something went wrong
        if (player.Diary.IsChapterFinished() && !player.Diary.IsChapterRewardTaken())
        {
            // we do not want the page to refresh if a player is in the middle of a reward animation
            return;
        }

        if (t <= 0 && !m_animationInProgress)
        {
            ImportantGameObjectHolder.editUIManager.DisplayActivities();
            Show(true);
        }

    }

    public void SetChapter(int id)
    {
        ChapterDisplayed = id;

        var player = GameManager.GetPlayerData();
        var chapter = QuestDisplayed.Chapters[id].GetChapter(player.Diary.THLevelWhenQuestStarted);

        m_chapterTitle.Text = "{Quest_Chapter} " + (id + 1);

        m_chapterDescriptionMain.Text = chapter.GetStory();
        m_chapterTarget.SetText(chapter.GetDescription(), chapter.GetGoalTag(), chapter.GetAmountSymbolled());

        // target data and reward are applied to two entirely different parts of the chapter panel - for the time being both are applied whenever a new chapter is displayed

        // in case the player has finished the chapter already and collected their rewards, we do not display the rewards again
        // in case the player has already collected the rewards for the current chapter, display the rewards taken symbol 
        QuestDiary questStats = player.Diary;
        if ((questStats.ChapterId == id && questStats.ChapterRewardRedeemed) || (questStats.ChapterId > id))
        {
            m_chapterRewardHolder.transform.GetChild(0).GetComponent<QuestRewardBehaviour>().DisplayRewardTaken();
        }
        else
        {
            m_chapterRewardHolder.transform.GetChild(0).GetComponent<QuestRewardBehaviour>().Display(chapter.GetCorrectBonusList(player));
        }
        m_chapterRewardHolder.transform.GetChild(0).GetComponent<QuestRewardBehaviour>().ShowBackground(QuestDisplayed.RewardBackColor, .8f);
    }

    private void OnFightButton()
    {
        var chapter = GameManager.GetPlayerData().Diary.GetCurrentChapter();
        if (chapter.GetChapterType() == Chapter.Type.Adventure)
        {
#if UNITY_IPHONE && !UNITY_EDITOR
            return;
#endif
            if (GameManager.GetPlayerData().GetTotalTroopsCountThatCanFight() == 0)
            {
                Parent.Close();
                ImportantGameObjectHolder.editMapManager.ShowRecruitTroopsBeforeFight();
            }
            else
            {
                GameManager.Instance.RequestMapForQuest(((AdventureChapter)chapter).GetMapId(), OnMapRequestFinished);
            }
        }
        else
        {
            Parent.Close();
            ImportantGameObjectHolder.editMapManager.GoToAttackMode();
        }
    }

    private void OnTrainButton()
    {
        Parent.Close();
        ImportantGameObjectHolder.editUIManager.DisplayAvailableBeerTavern();
    }

    private void OnCraftButton()
    {
        Parent.Close();
        ImportantGameObjectHolder.editMapManager.PointAtHeroThrone();
    }

    private void EnableButtons(QuestPageState state, Chapter.ShortcutButtonType shortcutType = Chapter.ShortcutButtonType.Ok)
    {
        switch (state)
        {
            case QuestPageState.Normal:
                m_buttonOk.gameObject.SetActive(shortcutType == Chapter.ShortcutButtonType.Ok);
                m_buttonFight.gameObject.SetActive(shortcutType == Chapter.ShortcutButtonType.Fight);
                m_buttonTrain.gameObject.SetActive(shortcutType == Chapter.ShortcutButtonType.Train);
                m_buttonCraft.gameObject.SetActive(shortcutType == Chapter.ShortcutButtonType.Craft);
                m_buttonCollect.gameObject.SetActive(false);
                m_chapterUnavailable.gameObject.SetActive(false);

                EnableChapterInfo(true);

                break;

            case QuestPageState.Collect:
                m_buttonOk.gameObject.SetActive(false);
                m_buttonFight.gameObject.SetActive(false);
                m_buttonTrain.gameObject.SetActive(false);
                m_buttonCraft.gameObject.SetActive(false);
                m_buttonCollect.gameObject.SetActive(true);

                m_chapterUnavailable.gameObject.SetActive(false);

                EnableChapterInfo(true);

                break;

            case QuestPageState.Unavailable:
                m_buttonOk.gameObject.SetActive(false);
                m_buttonFight.gameObject.SetActive(false);
                m_buttonTrain.gameObject.SetActive(false);
                m_buttonCraft.gameObject.SetActive(false);
                m_buttonCollect.gameObject.SetActive(false);

                m_chapterUnavailable.gameObject.SetActive(true);

                EnableChapterInfo(false);
                break;

            case QuestPageState.Finished:
                DisplayVariant(QuestPageVariant.Finished);
                m_buttonOk.gameObject.SetActive(false);
                m_buttonFight.gameObject.SetActive(false);
                m_buttonTrain.gameObject.SetActive(false);
                m_buttonCraft.gameObject.SetActive(false);
                m_buttonCollect.gameObject.SetActive(false);

                m_chapterUnavailable.gameObject.SetActive(false);

                EnableChapterInfo(false);
                break;
        }
    }

    private void EnableChapterInfo(bool enabled)
    {
        m_chapterProgressBar.gameObject.SetActive(enabled);
        m_currentTarget.gameObject.SetActive(enabled);
        m_currentTitle.gameObject.SetActive(enabled);
        m_currentRewardHolder.SetActive(enabled);
    }

    private void OnCollectButton()
    {
        // moved the reward collection onto its own method
        ImportantGameObjectHolder.editUIManager.CollectChapterReward(m_buttonCollect);
        gameObject.SetActive(true);
    }

    private void OnDetailsButton()
    {
        DisplayVariant(QuestPageVariant.Details);
    }

    private void OnHideButton()
    {
        DisplayVariant(QuestPageVariant.Intro);
    }

    public IEnumerator NotSoFancyAnimation(List<Bonus> bonus, bool dropTroops)
    {
        DisplayVariant(QuestPageVariant.Intro);
        m_animationInProgress = true;

        yield return new WaitForSeconds(.5f);
        if (this == null) { yield break; }

        // hide all dropped troops
        if (dropTroops)
        {
            for (int i = bonus.Count - 1; i >= 0; i--)
            {
                if (bonus[i] is FixedTroopBonus)
                {
                    bonus.RemoveAt(i);
                }
            }
            // update the reward display
            m_currentRewardHolder.transform.GetChild(0).GetComponent<QuestRewardBehaviour>().Display(bonus);
        }

        MapManager.FadeBlackBackground(-1, .6f, .2f, -2.9f, -1);

        // animate the reward jumping into the center of the screen at an increased scale, shake it, and then transfer it to the gold bar
        m_rewardStartPosition = m_currentRewardHolder.transform.localPosition;
        m_rewardStartScale = m_currentRewardHolder.transform.localScale;

        // the current (bonius) reward holder does not currently exist on the followd nature of the items on the screen, so we need to create it
        // it begins at a z of -5, so it has to remain in the same place and be brought up
        Camera guiCamera = Device.GetCamera(Device.Cameras.Gui);
        Vector3 worldPos = guiCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, guiCamera.nearClipPlane));

        // need z position for animation that moves it onto the page itself
        Vector3 centeredPos = m_currentRewardHolder.transform.parent.InverseTransformPoint(worldPos);
        centeredPos.z = -20f;
        m_currentRewardHolder.transform.localPosition = new Vector3(m_currentRewardHolder.transform.localPosition.x, m_currentRewardHolder.transform.localPosition.y, -20f);
        this.StartSecureCoroutine(AnimationManager.MoveToPosition(m_currentRewardHolder, .3f, centeredPos));

        yield return this.StartSecureCoroutine(AnimationManager.SetToScale(m_currentRewardHolder, .3f, Vector3.one));

        SoundManager.Instance.PlaySound(104);
        m_currentRewardHolder.GetComponent<UIPanel>().BringIn();
        yield return new WaitForSeconds(1f);
        m_currentRewardHolder.GetComponent<UIPanel>().BringIn();
        yield return new WaitForSeconds(1f);
        m_currentRewardHolder.GetComponent<UIPanel>().Dismiss();

        yield return new WaitForSeconds(.12f);

        EditUIManager uiManager = ImportantGameObjectHolder.editUIManager;
        //  animate for currency bonuses only
        {
            int index = 0;
            while (index < bonus.Count)
            {
                if (bonus[index] is CurrencyBonus)
                {
                    CurrencyBonus currBonus = bonus[index] as CurrencyBonus;
                    int amount = GameManager.GetPlayerData().GetCurrencyAmountFromBonus(currBonus);

                    this.StartSecureCoroutine(uiManager.TriggerCollectAnimationWithUpdateData(worldPos, BuildingStats.CastToProductionType(currBonus.Currency), amount));

                    yield return new WaitForSeconds(.3f);
                }
                ++index;
            }
        }

        uiManager.UpdatePlayerData();

        m_currentRewardHolder.transform.localPosition = m_rewardStartPosition;
        m_currentRewardHolder.transform.localScale = m_rewardStartScale;
        m_currentRewardHolder.transform.localEulerAngles = Vector3.zero;

        MapManager.FadeBlackBackground(-1, .6f, .2f, -1.7f, -1);

        yield return new WaitForSeconds(.5f);

        // we need to update the quests - load a new quest page!
        Show(true);
        if (GameManager.GetPlayerData().Diary.IsQuestFinished())
        {
            QuestFinishPopupBehaviour.RegisterDisplay();
        }

        m_animationInProgress = false;
    }

    private void OnMapRequestFinished(BattleContext questBattleContext)
    {
        Parent.Close();
        MapManager.FadeBlackBackground(-1, 1.0f, 0.2f, -3.5f, -1, 1, true, "{loading} ");
        this.StartSecureCoroutine(GameManager.Instance.LoadAttackModeSceneForQuestWithDelay(questBattleContext));
    }

    private void OnImagesDownloaded()
    {
        base.Show(false);
    }
}
