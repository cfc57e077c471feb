using System;
using System.Text;
#if !NETFX_CORE
using System.Security.Cryptography;
#endif
using SOLNOZO.Helpers;
using UnityEngine;
using SOLNOZO.Model;
using System.Runtime.CompilerServices;

namespace SOLNOZO.Model
{
    public class QuestDiary
    {
        private IntProtected m_questProgress;
        private IntProtected m_chapterId;
        private OnEditModeChapterProgress editModeChapterProgressDelegates;

        private QuestDiary()
        {

        }

        public QuestDiary(int questId, int questProgress, int chapterId, bool chapterRewardRedeemed)
        {
            QuestId = questId;
            m_questProgress = new IntProtected(questProgress);
            m_chapterId = new IntProtected(chapterId);
            ChapterRewardRedeemed = chapterRewardRedeemed;
            THLevelWhenQuestStarted = 0;
            NewQuestCommenced = false;
        }

        public event OnEditModeChapterProgress EditModeChapterProgressEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { editModeChapterProgressDelegates += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { editModeChapterProgressDelegates -= value; }
        }

        public int QuestId
        {
            get;
            private set;
        }

        public int QuestProgress
        {
            get
            {
                return m_questProgress.Get();
            }
            private set
            {
                m_questProgress.Set(value);
            }
        }

        public int ChapterId
        {
            get
            {
                return m_chapterId.Get();
            }
            private set
            {
                m_chapterId.Set(value);
            }
        }

        public bool ChapterRewardRedeemed
        {
            get;
            private set;
        }

        public bool NewQuestCommenced
        {
            get;
            private set;
        }

        public int THLevelWhenQuestStarted
        {
            get;
            private set;
        }

        public void ChapterIncr()
        {
            ChapterId = ChapterId + 1;
        }

        public Chapter GetCurrentChapter()
        {
            Quest actualQuest = WorldStats.GetInstance().CurrentQuest;            

            if (actualQuest != null && actualQuest.Chapters.Count > 0)
            {
                int currentChapterId = ChapterId;
                if (currentChapterId < actualQuest.Chapters.Count && currentChapterId >= 0)
                {
                    return actualQuest.Chapters[currentChapterId].GetChapter(THLevelWhenQuestStarted);
                }
                else
                {
                    return actualQuest.Chapters[actualQuest.Chapters.Count - 1].GetChapter(THLevelWhenQuestStarted);
                }
            }
            else
            {
                return null;
            }
        }

        public Chapter GetChapter(int id)
        {
            Quest actualQuest = WorldStats.GetInstance().CurrentQuest;

            if (actualQuest != null && actualQuest.Chapters.Count > 0)
            {
                if (id < actualQuest.Chapters.Count && id >= 0)
                {
                    return actualQuest.Chapters[id].GetChapter(THLevelWhenQuestStarted);
                }
            }

            return null;
        }

        public void MakeAchievementChapterProgress(int ID, int progress, bool isAdditive)
        {
            Chapter currentChapter = GetCurrentChapter();
            if (currentChapter != null)
            {
                if (currentChapter.GetChapterType() == Chapter.Type.Achievement)
                {
                    AchievementChapter achievementChapter = (AchievementChapter)currentChapter;
                    if (achievementChapter.AchievementID == ID && QuestProgress < currentChapter.GetRequirements())
                    {
                        if (isAdditive)
                        {
                            QuestProgress = Mathf.Clamp(QuestProgress + progress, 0, currentChapter.GetRequirements());
                        }
                        else
                        {
                            QuestProgress = Mathf.Clamp(progress, 0, currentChapter.GetRequirements());
                        }

                        if (editModeChapterProgressDelegates != null)
                        {
                            editModeChapterProgressDelegates(currentChapter);
                        }
                    }
                }
            }
        }

        public void MakeQuestProgress(Chapter c, int progress)
        {
            if (progress > 0 && QuestProgress < c.GetRequirements())
            {
                QuestProgress = Mathf.Clamp(QuestProgress + progress, 0, c.GetRequirements());
                if (editModeChapterProgressDelegates != null)
                {
                    editModeChapterProgressDelegates(c);
                }
            }
        }

        public bool SetChapterRewardTaken()
        {
            if (IsChapterFinished() && ChapterRewardRedeemed == false)
            {
                ChapterRewardRedeemed = true;
                return true;
            }
            return false;
        }

        public bool UnlockNextChapter(long timeInMilis)
        {
            if (IsChapterFinished() && IsNextChapterAvailable(timeInMilis) && ChapterRewardRedeemed)
            {
                ChapterId++;
                QuestProgress = 0;
                ChapterRewardRedeemed = false;
                PlayerPrefs.SetInt("QuestRewardSeen", 0);
                return true;
            }
            return false;
        }

        public bool IsChapterFinished()
        {
            return GetCurrentChapter().GetRequirements() <= QuestProgress;
        }

        public bool IsNextChapterAvailable(long timeInMilis)
        {
            Chapter chap = GetCurrentChapter();
            return (chap.TimeToEnter * 3600L * 1000L) + (chap.Duration * 3600L * 1000L) + WorldStats.GetInstance().CurrentQuest.StartDate.GetTotalMiliseconds() <= timeInMilis;
        }

        public bool IsChapterRewardTaken()
        {
            return IsChapterFinished() && ChapterRewardRedeemed;
        }

        public bool IsQuestFinished()
        {
            return WorldStats.GetInstance().CurrentQuest.Chapters.Count <= ChapterId;
        }

        public void CommenceNewQuest(Player p)
        {
            QuestId = WorldStats.GetInstance().CurrentQuest.Id;
            QuestProgress = 0;
            ChapterId = 0;
            ChapterRewardRedeemed = false;
            THLevelWhenQuestStarted = p.GetTownhallLevel();
            NewQuestCommenced = true;
        }

        public void NoticeNewQuest()
        {
            NewQuestCommenced = false;
        }

        public void SerializeToString(StringBuilder output)
        {
            string divider = "*";
            output.Append(QuestId.ToString());
            output.Append(divider);
            output.Append(m_questProgress.Get().ToString());
            output.Append(divider);
            output.Append(m_chapterId.Get().ToString());
            output.Append(divider);
            output.Append(ChapterRewardRedeemed == false ? "0" : "1");
            output.Append(divider);
            output.Append(THLevelWhenQuestStarted.ToString());

        }

        public static QuestDiary FromString(string data)
        {
            char divider = '*';

            string[] splitedData = data.Split(divider);

            int actualData = 0;

            QuestDiary p = new QuestDiary();

            p.QuestId = WorldStats.ParseInt(splitedData[actualData++]);
            p.m_questProgress = new IntProtected(WorldStats.ParseInt(splitedData[actualData++]));
            p.m_chapterId = new IntProtected(WorldStats.ParseInt(splitedData[actualData++]));
            p.ChapterRewardRedeemed = ("0" != splitedData[actualData++]);
            p.THLevelWhenQuestStarted = WorldStats.ParseInt(splitedData[actualData++]);
            p.NewQuestCommenced = false;
            return p;
        }
    }
}
