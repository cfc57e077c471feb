/*
 * A timed quest event parsed from a '|'-separated record. The record holds the ID, the name list,
 * an asset bundle number, three image names, nine colours, then a count and that many ChaptersBulk
 * records. FromString chains the bulks in order: each gets a TimeToEnter equal to the summed
 * durations before it, and the last one is marked. Start and end dates come from separate strings.
 * HasEnded compares EndDate with the game's current time in milliseconds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SOLNOZO.Model
{
    public class Quest
    {
        public const string QUEST_REWARD_SEEN_PREFS_KEY = "QuestRewardSeen";

        protected const char m_listSeparator = '*';

        private string[] m_name;

        public Quest()
        {
        }

        public int Id { get; private set; }

        public int AssetBundleNum { get; private set; }

        public string IntroImage { get; private set; }

        public string MainImage { get; private set; }

        public string IconImage { get; private set; }

        public List<ChaptersBulk> Chapters { get; private set; }

        public DateTime StartDate { get; private set; }

        public DateTime EndDate { get; private set; }

        public Color BannerColor { get; private set; }

        public Color BackgroundColor { get; private set; }

        public Color ShineColor { get; private set; }

        public Color ButtonColor { get; private set; }

        public Color IconTextColor { get; private set; }

        public Color IconRimColor { get; private set; }

        public Color SideBannersColor { get; private set; }

        public Color RewardShineColor { get; private set; }

        public Color RewardBackColor { get; private set; }

        public string GetName()
        {
            return LanguageHelper.Instance.GetStringByLanguage(m_name);
        }

        public bool HasEnded()
        {
            // The ticks are converted with TicksPerMillisecond to match the game time; the test is
            // strict, so an EndDate equal to now still counts as not ended.
            return EndDate.Ticks / TimeSpan.TicksPerMillisecond < GameManager.GetTimeNowInMiliseconds();
        }

        public static Quest FromString(string data, string startDate, string endDate)
        {
            Quest quest = new Quest();
            char sep = '|';
            string[] fields = data.Split(sep);
            int fieldIndex = 0;

            quest.Id = int.Parse(fields[fieldIndex++]);
            quest.m_name = fields[fieldIndex++].Split(m_listSeparator);
            quest.AssetBundleNum = int.Parse(fields[fieldIndex++]);
            quest.IntroImage = fields[fieldIndex++];
            quest.MainImage = fields[fieldIndex++];
            quest.IconImage = fields[fieldIndex++];
            quest.BannerColor = WorldStats.GetColorFromString(fields[fieldIndex++]);
            // Three colours get a suffix appended before parsing: "x200" for the background and
            // reward back, "x90" for the reward shine. The other six are parsed as given.
            quest.BackgroundColor = WorldStats.GetColorFromString(fields[fieldIndex++] + "x200");
            quest.ShineColor = WorldStats.GetColorFromString(fields[fieldIndex++]);
            quest.ButtonColor = WorldStats.GetColorFromString(fields[fieldIndex++]);
            quest.IconTextColor = WorldStats.GetColorFromString(fields[fieldIndex++]);
            quest.IconRimColor = WorldStats.GetColorFromString(fields[fieldIndex++]);
            quest.SideBannersColor = WorldStats.GetColorFromString(fields[fieldIndex++]);
            quest.RewardShineColor = WorldStats.GetColorFromString(fields[fieldIndex++] + "x90");
            quest.RewardBackColor = WorldStats.GetColorFromString(fields[fieldIndex++] + "x200");
            quest.Chapters = new List<ChaptersBulk>();
            // Every earlier field is read by position, so one missing colour shifts all later
            // fields, including this count.
            int questsCount = int.Parse(fields[fieldIndex++]);
            int timeToEnter = 0;
            for (int i = 0; i < questsCount; ++i)
            {
                ChaptersBulk chaptersBulk = ChaptersBulk.FromString(fields[fieldIndex++]);
                if (chaptersBulk != null)
                {
                    // Entry times accumulate: durations 60, 120 and a final bulk give TimeToEnter
                    // 0, 60 and 180. The final bulk is marked before its duration is added, so it
                    // contributes 0.
                    if (i == questsCount - 1)
                    {
                        chaptersBulk.MarkLastChapter();
                    }
                    chaptersBulk.TimeToEnter = timeToEnter;
                    timeToEnter += chaptersBulk.Duration;

                    quest.Chapters.Add(chaptersBulk);
                }
            }

            // The dates come from the method's arguments, not from the record, and are parsed
            // after the chapters.
            quest.StartDate = WorldStats.ParseDateTime(startDate);
            quest.EndDate = WorldStats.ParseDateTime(endDate);

            return quest;
        }
    }
}
