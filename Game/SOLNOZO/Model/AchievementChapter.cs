/*
 * A quest chapter whose goal comes from an achievement stat. FromString reads the achievement ID,
 * the goal and the rewards from a '*'-separated record. The text methods use a localization key
 * when one exists and fall back to the achievement's goal text otherwise. Battles never advance
 * this chapter, because UpdateProgressForAttacker does nothing.
 */
using System;

namespace SOLNOZO.Model
{
    class AchievementChapter : Chapter
    {
        public int AchievementID { get; private set; }

        public AchievementChapter()
            : base()
        {
        }

        public override Type GetChapterType()
        {
            return Type.Achievement;
        }

        private string GetAchievementDescription()
        {
            // Element 0 of GetGoalText for level 0 and the goal is used as the description;
            // GetAmountSymbolled takes element 1 of the same call.
            return AchievementStats.GetGoalText(AchievementID, 0, m_goal)[0];
        }

        public override string GetDescription()
        {
            // IDs are zero-based but keys are one-based, so AchievementID 4 looks up
            // "Ach_5_quest_desc". A found key is returned wrapped in braces, the same form the
            // other chapters return; otherwise the goal text is used.
            string locKey = "Ach_" + (AchievementID + 1) + "_quest_desc";
            if (LanguageDictionary.Instance.ContainsKey(locKey))
                return "{" + locKey + "}";
            return GetAchievementDescription();
        }

        public override string GetShortDescription()
        {
            string locKey = "Ach_" + (AchievementID + 1) + "_short_desc";
            if (LanguageDictionary.Instance.ContainsKey(locKey))
                return "{" + locKey + "}";
            return GetAchievementDescription();
        }

        public override string GetGoalTag()
        {
            return "$q";
        }

        public override string GetAmountSymbolled()
        {
            string text = AchievementStats.GetGoalText(AchievementID, 0, m_goal)[1];
            int n;
            // A purely numeric amount such as "25000" goes through AddSpacesForBigNumbers; any
            // other text is returned unchanged.
            if (int.TryParse(text, out n))
                return WorldStats.AddSpacesForBigNumbers(text);
            return text;
        }

        public override string GetAmountTexted()
        {
            return GetAmountSymbolled();
        }

        public override ShortcutButtonType GetShortcutType()
        {
            return WorldStats.GetInstance().GetAchievementStatByIDAndLevel(AchievementID, 0).GetShortcutType();
        }

        public override void UpdateProgressForAttacker(QuestDiary attackerDiary, BattleContext battle)
        {
        }

        public static AchievementChapter FromString(string data)
        {
            AchievementChapter achievementChapter = new AchievementChapter();
            string[] fields = data.Split(m_separator);
            int fieldIndex = 0;

            // Field order is ID, goal, then the reward lists read by LoadListOfRewards; a
            // malformed number makes int.Parse throw.
            achievementChapter.AchievementID = int.Parse(fields[fieldIndex++]);
            achievementChapter.m_goal = int.Parse(fields[fieldIndex++]);
            achievementChapter.LoadListOfRewards(fields, ref fieldIndex);

            return achievementChapter;
        }
    }
}
