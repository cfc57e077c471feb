/*
 * Popup that introduces the current quest. Display(Quest) tints the banners, button and
 * backgrounds with the quest's colors, fills two reward previews (the first and the last chapter)
 * and writes the quest name. Update starts a one-time startup flow once the loading screen is
 * done. With a current quest it queues OnScreenIsEmpty on the notification manager; without one, a
 * player who is out of the tutorial and at level 5 or more requests a quest, and
 * OnQuestRequestFinished joins the same path. When the quest icon has loaded, a newly started
 * quest is queued for full display, while a quest already noticed only gets the info cloud half a
 * second later.
 */
using UnityEngine;
using System.Collections.Generic;
using SOLNOZO.Model;
using System.Collections;

public class QuestIntroPopupBehaviour : GenericPopupBehaviour
{
    [SerializeField]
    private UIButton m_buttonOk;
    [SerializeField]
    private PackedSprite m_introImage;
    [SerializeField]
    private PackedSprite m_titleBanner;
    [SerializeField]
    private PackedSprite m_bannerLeft;
    [SerializeField]
    private PackedSprite m_bannerRight;
    private PackedSprite m_shineLeft;
    private PackedSprite m_shineRight;
    [SerializeField]
    private PackedSprite m_backgroundLeft;
    [SerializeField]
    private PackedSprite m_backgroundRight;
    [SerializeField]
    private SpriteText m_questName;
    [SerializeField]
    private GameObject m_surBackground;
    [SerializeField]
    private GameObject m_firstRewardHolder;
    [SerializeField]
    private GameObject m_finalRewardHolder;
    [SerializeField]
    private GameObject m_questRewardPrefab;

    /// <summary>
    /// Set once the startup flow in Update has run, so that flow happens only once per instance;
    /// WaitAndPopupCloud also sets it.
    /// </summary>
    private bool m_shownAtStart;


    public void Awake()
    {
        // Paired with the removal in OnDestroy, so the callback is not left behind after the popup
        // is gone.
        LanguageHelper.Instance.AddLanguageChangeCallback(UpdateButtonName);
        base.Awake();
    }

    public void Start()
    {
        m_buttonOk.scriptWithMethodToInvoke = this;
        m_buttonOk.methodToInvoke = "OnOkButton";
        transform.localPosition = new Vector3(-2048.73f, 772, -2f);
        base.Start();
    }



    public void Display(Quest q)
    {
        QuestDiary diary = GameManager.GetPlayerData().Diary;

        GameManager.Instance.GetImagesForQuest(m_introImage, q, "_intro", true);

        m_titleBanner.SetColor(q.BannerColor);
        m_bannerLeft.SetColor(q.SideBannersColor);
        m_bannerRight.SetColor(q.SideBannersColor);
        m_buttonOk.SetColor(q.ButtonColor);
        m_backgroundLeft.SetColor(q.BackgroundColor);
        m_backgroundRight.SetColor(q.BackgroundColor);

        // Instantiate the two rewards
        if (m_finalRewardHolder.transform.childCount < 1)
        {
            GameObject temp = (GameObject)GameObject.Instantiate(m_questRewardPrefab);
            temp.transform.parent = m_finalRewardHolder.transform;
            temp.transform.localPosition = Vector3.zero;
            temp = (GameObject)GameObject.Instantiate(m_questRewardPrefab);
            temp.transform.parent = m_firstRewardHolder.transform;
            temp.transform.localPosition = Vector3.zero;
        }

        // The final preview uses the last chapter (index Count - 1), and the first preview uses
        // chapter 0, both resolved for the current player.
        m_finalRewardHolder.transform.GetChild(0).GetComponent<QuestRewardBehaviour>().Display(diary.GetChapter(q.Chapters.Count - 1).GetCorrectBonusList(GameManager.GetPlayerData()));
        m_firstRewardHolder.transform.GetChild(0).GetComponent<QuestRewardBehaviour>().Display(diary.GetChapter(0).GetCorrectBonusList(GameManager.GetPlayerData()));

        // Each reward instance must have a child named Glow whose own first child is also tinted,
        // so both layers of the shine take the quest color.
        m_shineRight = m_finalRewardHolder.transform.GetChild(0).FindChild("Glow").GetComponent<PackedSprite>();
        m_shineLeft = m_firstRewardHolder.transform.GetChild(0).FindChild("Glow").GetComponent<PackedSprite>();
        m_shineRight.SetColor(q.RewardShineColor);
        m_shineRight.transform.GetChild(0).GetComponent<PackedSprite>().SetColor(q.RewardShineColor);
        m_shineLeft.SetColor(q.RewardShineColor);
        m_shineLeft.transform.GetChild(0).GetComponent<PackedSprite>().SetColor(q.RewardShineColor);

        m_titleBanner.transform.GetChild(0).GetComponent<SpriteText>().Text = q.GetName();

        // The quest name, wrapped in a color tag and newlines, is passed with the label key for
        // the text to substitute.
        m_questName.SetText("{Quest_Participate_Label}", "$nl", "\n[#FFD008]" + q.GetName() + "[#]\n");

        Display();
    }

    /// <summary>
    /// Static flag that is cleared just before a quest request and set when its callback runs,
    /// whether or not a quest came back.
    /// </summary>
    public static bool QuestRequestFinished = false;
    [SerializeField]
    private SpriteText QuestName;
    [SerializeField]
    private PackedSprite QuestIcon;

    /// <summary>
	/// The quest request finished callback.
	/// </summary>
    private void OnQuestRequestFinished()
    {
        // Icon loading is queued only if the request actually produced a quest.
        if (WorldStats.GetInstance().CurrentQuest != null)
            GameManager.Instance.notificationManager.RegisterInQueue(OnScreenIsEmpty);

        QuestRequestFinished = true;
    }

    private void OnScreenIsEmpty()
    {
        GameManager.Instance.GetImagesForQuest(QuestIcon, WorldStats.GetInstance().CurrentQuest, "_icon", false, OnImagesDownloaded);
    }

    private void OnImagesDownloaded()
    {
        // Unity's overloaded null check catches a callback that arrives after this popup was
        // destroyed.
        if (this == null) return;

        ImportantGameObjectHolder.editUIManager.GetSideActivityButton(EditUIManager.SideActivityButton.Quest).GetComponent<UIPanel>().BringIn();

        if (WorldStats.GetInstance().CurrentQuest != null)
        {
            ImportantGameObjectHolder.editUIManager.QuestIconDownloaded = true;
            ImportantGameObjectHolder.editUIManager.DisplayActivities();

            Player player = GameManager.GetPlayerData();
            // A quest the player has not seen yet gets the full intro popup and is then marked as
            // noticed. Otherwise only the info cloud is shown after a short delay.
            if (player.Diary.NewQuestCommenced)
            {
                RegisterDisplay();
                player.Diary.NoticeNewQuest();
            }
            else
            {
                this.StartSecureCoroutine(WaitAndPopupCloud());
            }
        }
    }

    /// <summary>
    /// Static entry point: it finds the popup by its object name and queues its display for when
    /// the screen is empty, but only if CanShowPopup allows it.
    /// </summary>
    public static void RegisterDisplay()
    {
        if (CanShowPopup())
        {
            QuestIntroPopupBehaviour popup = GetPopup("Quest Introduction Panel").GetComponent<QuestIntroPopupBehaviour>();
            GameManager.Instance.notificationManager.RegisterInQueue(popup.DisplayOnScreenEmpty);
        }
    }

    private void DisplayOnScreenEmpty()
    {
        Quest q = WorldStats.GetInstance().CurrentQuest;
        // The current quest is read again at display time, because it may have changed since the
        // call was queued.
        if (q != null)
        {
            Display(q);
        }
    }

    private IEnumerator WaitAndPopupCloud()
    {
        yield return new WaitForSeconds(0.5f);
        if (WorldStats.GetInstance().CurrentQuest != null)
        {
            m_shownAtStart = true;
            ImportantGameObjectHolder.editUIManager.RotateActivities.ShowQuestInfoCloud();
        }
    }

    public void OnOkButton()
    {
        Close();
        // After closing, the activities panel is queued to follow.
        GetPopup("ActivitiesPanel").GetComponent<TabbedPopupBehaviour>().RegisterDisplay();
    }

    public void OnDestroy()
    {
        LanguageHelper.Instance.RemoveLanguageChangeCallback(UpdateButtonName);
    }

    public void UpdateButtonName()
    {
        if (WorldStats.GetInstance().CurrentQuest != null)
        {
            QuestName.SetText(WorldStats.GetInstance().CurrentQuest.GetName());
        }
    }

    /// <summary>
    /// Hides the base Update with new; base.Update is still called at the end, so the base class
    /// keeps running its own per-frame work.
    /// </summary>
    public new void Update()
    {
        if(!m_shownAtStart && GameManager.Instance.loadinScreenDone)
        {
            m_shownAtStart = true;

            if (WorldStats.GetInstance().CurrentQuest != null)
            {
                GameManager.Instance.notificationManager.RegisterInQueue(OnScreenIsEmpty);
            } else if (!GameManager.GetPlayerData().IsInTutorial() && GameManager.GetPlayerData().GetLevel() >= 5)
            {
                // The static flag is reset before the request, so readers can tell that a request
                // is pending.
                QuestRequestFinished = false;
                GameManager.Instance.RequestCurrentQuest(OnQuestRequestFinished);
            }
        }

        // Update coroutines & timers
        base.Update();
    }
}
