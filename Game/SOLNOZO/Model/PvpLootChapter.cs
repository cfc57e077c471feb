/*
 * A chapter won by looting one resource type in battle. FromString reads the resource type number,
 * the goal and the rewards. The amount strings map that type to a currency through
 * BuildingStats.CastToCurrency. UpdateProgressForAttacker adds the looted amount of that resource.
 */
using System;

namespace SOLNOZO.Model
{
    class PvpLootChapter : Chapter
    {
        /// <summary>
        /// Set only from data in FromString; it decides which looted total counts toward the goal.
        /// </summary>
        private BuildingStats.BuildingProductionType m_resourceType;

        public PvpLootChapter()
            : base()
        {
        }

        public BuildingStats.BuildingProductionType GetLootType()
        {
            return m_resourceType;
        }

        public override Type GetChapterType()
        {
            return Type.PvpLoot;
        }

        public override string GetDescription()
        {
            return "{Chapter_Pvp_Loot_Desc}";
        }

        public override string GetAmountSymbolled()
        {
            return m_goal + " " + WorldStats.GetCurrencyCharacter(BuildingStats.CastToCurrency(m_resourceType));
        }

        public override string GetAmountTexted()
        {
            return m_goal + " " + WorldStats.GetCurrencyText(BuildingStats.CastToCurrency(m_resourceType));
        }

        public override ShortcutButtonType GetShortcutType()
        {
            return ShortcutButtonType.Fight;
        }

        public override void UpdateProgressForAttacker(QuestDiary attackerDiary, BattleContext battle)
        {
            BuildingStats.BuildingProductionType resType = GetLootType();
            // Missions and guild quest maps are excluded; unlike the crown chapter, loot counts
            // whether or not the attacker wins.
            if (!battle.isMission && !battle.isGuildQuestMap)
            {
                // Only beer, gold and nectar are tracked, so any other type makes no progress.
                if (resType == BuildingStats.BuildingProductionType.Beer)
                {
                    attackerDiary.MakeQuestProgress(this, battle.GetBeerLooted());
                }
                else if (resType == BuildingStats.BuildingProductionType.Gold)
                {
                    attackerDiary.MakeQuestProgress(this, battle.GetGoldLooted());
                }
                else if (resType == BuildingStats.BuildingProductionType.Nectar)
                {
                    attackerDiary.MakeQuestProgress(this, battle.GetNectarLooted());
                }
            }
        }

        public static PvpLootChapter FromString(string data)
        {
            PvpLootChapter pvpLootChapter = new PvpLootChapter();
            string[] fields = data.Split(m_separator);
            int fieldIndex = 0;

            // The type is cast from its number without a range check.
            pvpLootChapter.m_resourceType = (BuildingStats.BuildingProductionType)int.Parse(fields[fieldIndex++]);
            pvpLootChapter.m_goal = int.Parse(fields[fieldIndex++]);
            pvpLootChapter.LoadListOfRewards(fields, ref fieldIndex);

            return pvpLootChapter;
        }
    }
}
