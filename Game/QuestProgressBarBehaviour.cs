/*
 * Lays out a quest timeline on a UIProgressBar: one totem per chapter, placed along the bar width
 * at the time that chapter starts. Each totem is sized, colored and faded by the player's progress
 * and the time elapsed. PrepareBar reuses existing totems, destroys extra ones and creates missing
 * ones, and it records each chapter's start offset in seconds and the first chapter still locked.
 * UpdateBar, called again and again by its owner, advances the fill and the countdown from those
 * offsets. OnTotemPressed sends the chapter index stored in each button's Data to the QuestPage.
 */
using UnityEngine;
using System.Collections.Generic;
using SOLNOZO.Model;

class QuestProgressBarBehaviour : MonoBehaviour
{
    [SerializeField]
    private WarTotemBehaviour m_chapterTotemPrefab;
    [SerializeField]
    private SpriteText m_chapterTimeLeft;

    private const float TOTEM_SCALE_SMALL = 0.75f;
    private const float TOTEM_SCALE_BIG = 1.1f;

    private Quest m_quest;
    private QuestPage m_questPage;
    private List<WarTotemBehaviour> m_chapterTotems;
    /// <summary>
    /// Start offset in seconds of each chapter, counted from the quest start. For example, chapter
    /// durations of 24, 48 and 24 hours give 0, 86400 and 259200.
    /// </summary>
    private List<int> m_totalDurationForChapter;

    private readonly Color DONE_COLOR = new Color(0.20784314f, 0.56078434f, 0.6431373f);
    private readonly Color UNDONE_COLOR = new Color(0.92156863f, 0.29411766f, 0.003921569f);
    private readonly Color FINAL_COLOR = new Color(1f, 0.69803923f, 0.25882354f);

    /// <summary>
    /// Index of the first chapter whose start time has not yet passed, or -1 when every chapter is
    /// unlocked.
    /// </summary>
    private int m_chapterToBeUnlocked = -1;

    public void PrepareBar(Quest quest, QuestPage panel, int progress, bool currRewardTaken)
    {
        m_quest = quest;
        m_questPage = panel;
        float width = GetComponent<UIProgressBar>().width;
        int totalChapters = quest.Chapters.Count;
        // Despite its name, endTime holds the quest start in milliseconds, so currTime is the time
        // elapsed since the quest started.
        long endTime = quest.StartDate.GetTotalMiliseconds();
        long currTime = GameManager.GetTimeNowInMiliseconds() - endTime;

        m_totalDurationForChapter = new List<int>();
        m_chapterToBeUnlocked = -1;

        // Quest was changed, clean up old totems and modify/add new totems.
        if (m_chapterTotems == null)
        {
            m_chapterTotems = new List<WarTotemBehaviour>();
        }

        // Extra totems are removed from the end down to the chapter count; for example, 5 totems
        // and 3 chapters destroys indexes 4 and then 3.
        for (int i = m_chapterTotems.Count - 1; i > totalChapters - 1; i--)
        {
            Destroy(m_chapterTotems[i].gameObject);
            m_chapterTotems.RemoveAt(i);
        }

        int totalChaptersDuration = 0;
        // The last chapter is left out of the sum, so the last chapter's start lands at the right
        // edge of the bar. For example, 24, 48 and 24 hours give 259200 seconds, and the last
        // totem sits at 259200 / 259200 = 1.
        for (int i = 0; i < totalChapters-1; i++)
        {
            totalChaptersDuration += quest.Chapters[i].Duration * 3600;
        }

        int duration = 0;
        for (int i = 0; i < totalChapters; i++)
        {
            long compareCurrTime = duration * 1000L;
            m_totalDurationForChapter.Add(duration);

            WarTotemBehaviour newTotem;

            if (i >= m_chapterTotems.Count)
            {
                newTotem = GenerateNewTotem(i);
            } 
            else
            {
                newTotem = m_chapterTotems[i];
            }

            // Display totem and set the custom value
            newTotem.transform.parent = transform;
            // Maps the chapter start onto the bar; with the example durations, the second totem
            // sits at 86400 / 259200 = 1/3 of the way from -width/2 to width/2.
            newTotem.transform.localPosition = new Vector3(Mathf.Lerp(-width / 2, width / 2, ((float)duration) / totalChaptersDuration), 0, -1);

            // The first, current and final chapters get large totems, and all others get small
            // ones.
            if (i == 0 || i == progress || i == totalChapters - 1)
            {
                newTotem.transform.localScale = new Vector3(TOTEM_SCALE_BIG, TOTEM_SCALE_BIG, 1);
            }
            else
            {
                newTotem.transform.localScale = new Vector3(TOTEM_SCALE_SMALL, TOTEM_SCALE_SMALL, 1);
            }

            if (i == progress)
            {
                // The chapter selection that follows reads m_questPage, which is why the page is
                // assigned at the top before this loop.
                newTotem.ShowGlow(true);

                // Auto select if this is the quest to show on startup.
                OnTotemPressed(newTotem.GetComponent<UIButton>());
            }
            else
            {
                newTotem.ShowGlow(false);
            }

            if (i == totalChapters - 1)
            {
                newTotem.ShowWings(true);
            }
            else
            {
                newTotem.ShowWings(false);
            }

            // Color and symbols
            if (i < progress || (i == progress && currRewardTaken == true))
            {
                // A chapter counts as done if it comes before progress, or if it is the current
                // one and its reward was taken. Other chapters get symbol 1, with the final
                // chapter in its own color.
                newTotem.SetSymbol(0);
                newTotem.SetColor(DONE_COLOR);
            }
            else
            {
                newTotem.SetSymbol(1);

                if (i < totalChapters - 1)
                {
                    newTotem.SetColor(UNDONE_COLOR);
                }
                else
                {
                    newTotem.SetColor(FINAL_COLOR);
                }
            }

            // A chapter is unlocked once the elapsed time passes its start. For example, at 30
            // hours elapsed with starts at 0, 24 and 72 hours, the third totem fades to 0.4 and
            // becomes m_chapterToBeUnlocked = 2.
            if (currTime > compareCurrTime)
            {
                newTotem.SetOpacity(1f);
            }
            else
            {
                newTotem.SetOpacity(0.4f);

                // Find which chapter should be unlocked next
                if (m_chapterToBeUnlocked == -1)
                {
                    m_chapterToBeUnlocked = i;
                }
            }

            duration += quest.Chapters[i].Duration * 3600;
        }

        long questDurationMs = totalChaptersDuration * 1000L;
        // Mathf.Lerp clamps its factor, so the fill stays between empty and full; 30 hours of 72
        // gives about 0.417.
        GetComponent<UIProgressBar>().Value = Mathf.Lerp(0, 1, currTime / (float)questDurationMs);

        if (m_chapterToBeUnlocked == -1)
        {
            m_chapterTimeLeft.gameObject.SetActive(false);
        }
        else
        {
            m_chapterTimeLeft.gameObject.SetActive(true);
        }
    }

    private WarTotemBehaviour GenerateNewTotem(int i)
    {
        WarTotemBehaviour newTotem = (WarTotemBehaviour)Instantiate(m_chapterTotemPrefab);

        // Set its current value as a parameter for the call
        UIButton button = newTotem.GetComponent<UIButton>();
        button.AddValueChangedDelegate(OnTotemPressed);
        // Data carries the chapter index that OnTotemPressed reads. Since new totems are created
        // only when i equals the list count, the appended totem sits at index i.
        button.Data = i;

        m_chapterTotems.Add(newTotem);
        return newTotem;
    }

    public bool UpdateBar()
    {
        // Runs only while a chapter is waiting to unlock and the countdown label is still visible.
        if (m_chapterToBeUnlocked >= 0 && m_chapterTimeLeft.gameObject.activeSelf)
        {
            int currTime = (int)(GameManager.GetTimeNowInSeconds() - m_quest.StartDate.GetTotalSeconds());
            // Update progressbar value
            GetComponent<UIProgressBar>().Value = Mathf.Lerp(0, 1f, currTime / ((float)m_totalDurationForChapter[m_totalDurationForChapter.Count-1]));

            // Update chapterBeingUnlocked's value
            int timeLeft = m_totalDurationForChapter[m_chapterToBeUnlocked] - currTime;

            // Once the awaited start has passed, that totem turns opaque and the next chapter is
            // checked by recursion, so several chapters that unlocked while idle are handled in
            // one call. When the last chapter unlocks, the label is hidden, and that stops the
            // recursion before the index goes past the list.
            if (timeLeft < 0)
            {
                // All chapters have been unlocked, hide timer to next chapter.
                if (m_chapterToBeUnlocked == m_totalDurationForChapter.Count - 1)
                {
                    m_chapterTimeLeft.gameObject.SetActive(false);
                }

                m_chapterTotems[m_chapterToBeUnlocked].SetOpacity(1);
                m_chapterToBeUnlocked++;

                UpdateBar();

                // True tells the caller that at least one chapter unlocked during this call.
                return true;
            }
            else
            {
                m_chapterTimeLeft.Text = WorldStats.ConvertSecondsToString(timeLeft);
            }
        }

        return false;
    }

    /// <summary>
    /// The button of the chapter currently displayed is re-enabled before the pressed one is
    /// disabled. So pressing the chapter already shown leaves it disabled, and
    /// m_questPage.ChapterDisplayed must already index an existing totem.
    /// </summary>
    public void OnTotemPressed(IUIObject obj)
    {
        // Set the displayed object's ActionButton's enabled boolean to TRUE, in case it was false before
        m_chapterTotems[m_questPage.ChapterDisplayed].GetComponent<UIButton>().controlIsEnabled = true;
        // Switch the pressed object's ActionButton's enabled boolean to false, to disable double presses.
        m_chapterTotems[((int)(obj.Data))].GetComponent<UIButton>().controlIsEnabled = false;

        m_questPage.SetChapter((int)obj.Data);
    }
}
