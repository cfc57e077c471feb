/*
 * Shows a small cloud with the current chapter of a QuestDiary: a title with the chapter number, a
 * description, an optional currency symbol and a progress bar. After showing it, the cloud either
 * closes itself after five seconds or closes at once and queues the activities panel. PopIn is the
 * single close path. The closed flag makes repeated calls do nothing, and closeCount lets a
 * pending WaitAndPopIn tell whether the cloud was closed during its wait.
 */
using System.Collections;
using SOLNOZO.Model;
using UnityEngine;

public class QuestInfoCloudBehaviour : MonoBehaviour
{
    [SerializeField] private UIProgressBar m_progressBar;

    [SerializeField] private SpriteText m_symbol;

    [SerializeField] private SpriteText m_title;

    [SerializeField] private SpriteText m_description;

    [SerializeField] private UIButton m_close;

    private bool closed = true;

    /// <summary>
    /// Raised on each real close. WaitAndPopIn compares it with its own snapshot, so a timer
    /// started for an earlier showing never closes a later one.
    /// </summary>
    private int closeCount = 0;

    public void PopUp(QuestDiary diary)
    {
        int questRewardSeen = PlayerPrefs.GetInt("QuestRewardSeen", 0);

        // Nothing is shown when the quest is finished. It is also skipped when the chapter is
        // finished and either its reward was taken or the PlayerPrefs flag shows the finished
        // cloud was already seen once.
        if (diary.IsQuestFinished() || (diary.IsChapterFinished() && (diary.IsChapterRewardTaken() || questRewardSeen == 1)))
            return;

        GameManager.Instance.UpdatePlayerDataAchievements();

        // Marks the finished state as seen, so the next call with a finished chapter returns at
        // the check above.
        if (diary.IsQuestFinished() || diary.IsChapterFinished())
            PlayerPrefs.SetInt("QuestRewardSeen", 1);

        closed = false;
        int currChapter = diary.ChapterId;
        Chapter chapter = diary.GetCurrentChapter();

        m_close.scriptWithMethodToInvoke = this;
        m_title.Text = "{Quest_Chapter} " + (currChapter + 1);
        m_description.SetText(chapter.GetDescription(), chapter.GetGoalTag(), chapter.GetAmountSymbolled(), false);

        if (chapter.GetChapterType() == Chapter.Type.PvpLoot)
        {
            m_symbol.gameObject.SetActive(true);
            // Only PvP loot chapters show a symbol, which is the currency character for the
            // chapter's loot type.
            m_symbol.Text = WorldStats.GetCurrencyCharacter(BuildingStats.CastToCurrency(((PvpLootChapter)chapter).GetLootType()));
        }
        else
        {
            m_symbol.gameObject.SetActive(false);
        }

        // The bar fills as progress over requirements; for example, 3 of 10 gives 0.3, and the
        // text shows "3 / 10".
        m_progressBar.Value = diary.QuestProgress / (float)chapter.GetRequirements();
        m_progressBar.Text = diary.QuestProgress + " / " + chapter.GetRequirements();

        GetComponent<UIPanel>().StartTransition(UIPanelManager.SHOW_MODE.BringInForward);

        // Close after 5 seconds if chapter is incomplete or reward already taken, else close now and show the activities panel
        if (diary.QuestProgress < chapter.GetRequirements() || diary.IsChapterRewardTaken())
        {
            this.StartSecureCoroutine(WaitAndPopIn(5.0f));
        }
        else
        {
            GenericPopupBehaviour.GetPopup("ActivitiesPanel").GetComponent<TabbedPopupBehaviour>().RegisterDisplay();
            PopIn();
        }
    }

    private IEnumerator WaitAndPopIn(float time)
    {
        int startCloseCount = closeCount;
        yield return new WaitForSeconds(time);
        // The cloud closes only if no PopIn ran during the wait. For example, a manual close at 2
        // seconds raises closeCount from 0 to 1, and the timer then skips.
        if (startCloseCount == closeCount)
            PopIn();
    }

    public void PopIn()
    {
        if (!closed)
        {
            // The close count must rise together with the flag so that any waiting coroutine sees
            // the change.
            closed = true;
            closeCount++;
            GetComponent<UIPanel>().StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
            ImportantGameObjectHolder.editUIManager.RotateActivities.QuestInfoCloudClosed();
        }
    }
}
