/*
 * A quest chapter of the training type. It shows its goal as a plain number in both amount forms,
 * links to the Train shortcut, and gets no progress from the attacker's side of a battle.
 */
using System;
using SOLNOZO.Model;
using UnityEngine;

namespace SOLNOZO.Model
{
    internal class TrainingChapter : Chapter
    {
        public TrainingChapter()
            : base()
        {
        }


        public override Type GetChapterType()
        {
            return Type.Training;
        }

        public override string GetDescription()
        {
            return "{Chapter_Training_Desc}";
        }

        public override string GetAmountSymbolled()
        {
            return m_goal.ToString();
        }

        public override string GetAmountTexted()
        {
            return m_goal.ToString();
        }

        public override ShortcutButtonType GetShortcutType()
        {
            return ShortcutButtonType.Train;
        }

        public override void UpdateProgressForAttacker(QuestDiary attackerDiary, BattleContext battle)
        {
            // do nothing
        }

        public static TrainingChapter FromString(string data)
        {
            TrainingChapter chapter = new TrainingChapter();

            string divider = "*";

            string[] splitedData = data.Split(divider[0]);

            int actualData = 0;

            // The goal is the first '*'-separated field, and LoadListOfRewards reads the rewards
            // from the second field on. For example, data starting "50*" gives a goal of 50.
            chapter.m_goal = int.Parse(splitedData[actualData++]);

            chapter.LoadListOfRewards(splitedData, ref actualData);

            return chapter;
        }
    }
}
