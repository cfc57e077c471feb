/*
 * A chapter won by earning battle stars. FromString reads the goal and the rewards. The amount
 * methods show the goal with a star symbol or a {stars} token. Each battle that is neither a
 * mission nor a guild quest map adds its earned stars.
 */
using System;

namespace SOLNOZO.Model
{
    class PvpStarChapter : Chapter
    {
        public PvpStarChapter()
            : base()
        {
        }

        public override Type GetChapterType()
        {
            return Type.PvpStar;
        }

        public override string GetDescription()
        {
            return "{Chapter_Pvp_Stars_Desc}";
        }

        public override string GetAmountSymbolled()
        {
            return m_goal + " " + 'Ω'.ToString();
        }

        public override string GetAmountTexted()
        {
            return m_goal.ToString() + " {stars}";
        }

        public override ShortcutButtonType GetShortcutType()
        {
            return ShortcutButtonType.Fight;
        }

        public override void UpdateProgressForAttacker(QuestDiary attackerDiary, BattleContext battle)
        {
            // There is no win check here: whatever GetNumberOfStarsEarned reports is added, so 2
            // stars move a goal of 30 to 2.
            if (!battle.isMission && !battle.isGuildQuestMap)
            {
                attackerDiary.MakeQuestProgress(this, battle.GetNumberOfStarsEarned());
            }
        }

        public static PvpStarChapter FromString(string data)
        {
            PvpStarChapter pvpStarChapter = new PvpStarChapter();
            string[] fields = data.Split(m_separator);
            int fieldIndex = 0;

            pvpStarChapter.m_goal = int.Parse(fields[fieldIndex++]);
            pvpStarChapter.LoadListOfRewards(fields, ref fieldIndex);

            return pvpStarChapter;
        }
    }
}
