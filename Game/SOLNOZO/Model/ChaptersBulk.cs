/*
 * A group of alternative chapters that share one story, duration and entry time. GetChapter picks
 * the chapter that matches a thLevel. FromString parses a '^'-separated record, hands each entry
 * to the subclass parser chosen by its type number, and links every parsed chapter back to this
 * bulk. Quest later sets TimeToEnter and marks the final bulk.
 */
using System;
using System.Collections.Generic;

namespace SOLNOZO.Model
{
    public class ChaptersBulk
    {
        private const char m_separator = '^';

        public ChaptersBulk()
        {
        }

        public List<Chapter> Chapters { get; private set; }

        public string[] Story { get; private set; }

        public int Duration { get; private set; }

        public int TimeToEnter { get; set; }

        public void MarkLastChapter()
        {
            Duration = 0; // Special flag for Last Chapter in Quest
        }

        public Chapter GetChapter(int thLevel)
        {
            // The scan gives the highest qualifying chapter only if requirements rise in list
            // order. With requirements 0, 5 and 10, thLevel 7 returns index 1. Chapter 0 is
            // returned even when thLevel is below its requirement, and an empty list throws.
            int level = 0;
            while (Chapters.Count > level + 1 && thLevel >= Chapters[level + 1].THLevelRequired)
                ++level;

            return Chapters[level];
        }

        public static ChaptersBulk FromString(string data)
        {
            ChaptersBulk chaptersBulk = new ChaptersBulk();
            string[] fields = data.Split(m_separator);
            int fieldIndex = 0;

            chaptersBulk.Chapters = new List<Chapter> ();

            // The layout is: duration, chapter count, then for each chapter its minimum thLevel,
            // type number and '*'-separated body, and finally the story list.
            chaptersBulk.Duration = int.Parse(fields[fieldIndex++]);
            int chaptersCount = int.Parse(fields[fieldIndex++]);
            for (int i = 0; i < chaptersCount; ++i)
            {
                int minTHLevel = int.Parse(fields[fieldIndex++]);
                Chapter.Type questType = (Chapter.Type)int.Parse(fields[fieldIndex++]);
                Chapter chapter;
                switch (questType)
                {
                    case Chapter.Type.PvpLoot: chapter = PvpLootChapter.FromString(fields[fieldIndex++]); break;
                    case Chapter.Type.PvpStar: chapter = PvpStarChapter.FromString(fields[fieldIndex++]); break;
                    case Chapter.Type.PvpCrown: chapter = PvpCrownChapter.FromString(fields[fieldIndex++]); break;
                    case Chapter.Type.Adventure: chapter = AdventureChapter.FromString(fields[fieldIndex++]); break;
                    case Chapter.Type.Training: chapter = TrainingChapter.FromString(fields[fieldIndex++]); break;
                    case Chapter.Type.Achievement: chapter = AchievementChapter.FromString(fields[fieldIndex++]); break;
                    // An unknown type still consumes its body field so the fields after it stay
                    // aligned; that chapter is dropped.
                    default: chapter = null; ++fieldIndex; break;
                }

                if (chapter != null)
                {
                    chapter.THLevelRequired = minTHLevel;
                    chapter.SetChaptersBulk(chaptersBulk);
                    chaptersBulk.Chapters.Add(chapter);
                }
            }

            // The story list is split on '*' and later resolved through LanguageHelper in
            // Chapter.GetStory.
            chaptersBulk.Story = fields[fieldIndex++].Split('*');

            return chaptersBulk;
        }
    }
}
