/*
 * A quest chapter completed on one quest map. FromString reads the map ID and the rewards, then
 * fixes the goal at 3. Each battle on that map adds only the stars beyond the progress already
 * recorded.
 */
using System;

namespace SOLNOZO.Model
{
    class AdventureChapter : Chapter
    {
        private int m_mapId;

        public AdventureChapter()
            : base()
        {
        }

        public override Type GetChapterType()
        {
            return Type.Adventure;
        }

        public override string GetDescription()
        {
            return "{Chapter_Adventure_Desc}";
        }

        public override string GetAmountSymbolled()
        {
            return "{Chapter_Adventure_Hax}";
        }

        public override string GetAmountTexted()
        {
            return string.Empty;
        }

        public override ShortcutButtonType GetShortcutType()
        {
            return ShortcutButtonType.Fight;
        }

        public int GetMapId()
        {
            return m_mapId;
        }

        public override void UpdateProgressForAttacker(QuestDiary attackerDiary, BattleContext battle)
        {
            // Only quest-map battles whose defender id equals the stored map ID count. The amount
            // added is stars earned minus the current QuestProgress, floored at 0: earning 3 after
            // 1 recorded adds 2, while earning 1 after 2 recorded adds 0.
            if (battle.isQuestMap && battle.Defender.id == GetMapId())
            {
                // Progress is one-off and can be only incremented
                attackerDiary.MakeQuestProgress(this, battle.GetNumberOfStarsEarned() <= attackerDiary.QuestProgress ? 0 : battle.GetNumberOfStarsEarned() - attackerDiary.QuestProgress);
            }
        }

        public static AdventureChapter FromString(string data)
        {
            AdventureChapter adventureChapter = new AdventureChapter();
            string[] fields = data.Split(m_separator);
            int fieldIndex = 0;

            adventureChapter.m_mapId = int.Parse(fields[fieldIndex++]);
            adventureChapter.LoadListOfRewards(fields, ref fieldIndex);
            // The goal is not part of the data; it is set here after the rewards are parsed.
            adventureChapter.m_goal = 3;

            return adventureChapter;
        }
    }
}
