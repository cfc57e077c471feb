/*
 * Updates a quest side button: Init tints its sprites from the current quest and caches the
 * chapter duration in seconds, and each Update then picks the label from elapsed time since the
 * quest start.
 */
using SOLNOZO.Model;
using UnityEngine;

public class QuestSideButtonController : SideButtonController
{
  /// <summary>
  /// Stays zero until Init runs, so an Update before Init shows the countdown as soon as any time
  /// has passed.
  /// </summary>
  private long _questTotalDuration;

  public PackedSprite QuestShine;
  public PackedSprite QuestIconRim;

  public void Init()
  {
    QuestShine.SetColor(WorldStats.GetInstance().CurrentQuest.ShineColor);
    QuestIconRim.SetColor(WorldStats.GetInstance().CurrentQuest.IconRimColor);

    CalculateQuestDuration();
  }

  private void CalculateQuestDuration()
  {
    Quest quest = WorldStats.GetInstance().CurrentQuest;
   
    _questTotalDuration = 0;
    for (int i = 0; i < quest.Chapters.Count - 1; i++)
    {
      _questTotalDuration += quest.Chapters[i].Duration;
    }
    //convert
    _questTotalDuration *= GameConstants.SECONDS_IN_HOUR;
  }

  public void Update()
  {
    int seconds = (int)GameManager.GetTimeNowInSeconds() -
                  (int)WorldStats.GetInstance().CurrentQuest.StartDate.GetTotalSeconds();

    // An ended quest takes priority over both label cases.
    if (WorldStats.GetInstance().CurrentQuest.HasEnded())
    {
      ImportantGameObjectHolder.editUIManager.DisplayActivities();
    }
    else if (_questTotalDuration < seconds)
    {
      int del = (int)WorldStats.GetInstance().CurrentQuest.EndDate.GetTotalSeconds()
                - (int)GameManager.GetTimeNowInSeconds();
      // Clamped so a passed end date shows zero rather than a negative time.
      if (del < 0)
      {
        del = 0;
      }
      Name.Text = "{time_left}:\n[#FF9027FF]" +
                  WorldStats.ConvertSecondsToString(del);
    }
    else
    {
      Name.Text = WorldStats.GetInstance().CurrentQuest.IconTextColor +
                  WorldStats.GetInstance().CurrentQuest.GetName();
    }
  }
}
