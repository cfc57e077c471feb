/*
 * A chapter won by gaining crowns in battle. FromString reads the goal and the rewards. The amount
 * methods pair the goal with the crown currency's symbol or name. UpdateProgressForAttacker adds
 * the crowns from each qualifying win.
 */
using System;

namespace SOLNOZO.Model
{
    class PvpCrownChapter : Chapter
    {
        public PvpCrownChapter()
            : base()
        {
        }

        public override Type GetChapterType()
        {
            return Type.PvpCrown;
        }

        public override string GetDescription()
        {
            return "{Chapter_Pvp_Crowns_Desc}";
        }

        public override string GetAmountSymbolled()
        {
            return m_goal + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Crowns);
        }

        public override string GetAmountTexted()
        {
            return m_goal + " " + WorldStats.GetCurrencyText(ShopStats.Currency.Crowns);
        }

        public override ShortcutButtonType GetShortcutType()
        {
            return ShortcutButtonType.Fight;
        }

        public override void UpdateProgressForAttacker(QuestDiary attackerDiary, BattleContext battle)
        {
            // Missions and guild quest maps never count, and losses add nothing; each win adds its
            // total crowns, so 12 crowns move a goal of 100 to 12.
            if (!battle.isMission && !battle.isGuildQuestMap && battle.AttackerWins())
            {
                attackerDiary.MakeQuestProgress(this, battle.GetAttackerTotalCrownsWon());
            }
        }

        public static PvpCrownChapter FromString(string data)
        {
            PvpCrownChapter pvpCrownChapter = new PvpCrownChapter();
            string[] fields = data.Split(m_separator);
            int fieldIndex = 0;

            pvpCrownChapter.m_goal = int.Parse(fields[fieldIndex++]);
            pvpCrownChapter.LoadListOfRewards(fields, ref fieldIndex);

            return pvpCrownChapter;
        }
    }
}
