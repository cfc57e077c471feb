/*
 * Abstract base for quest chapters. It holds the numeric goal, a primary and a secondary reward
 * list, and a reference to the owning ChaptersBulk, from which the story, duration and entry time
 * are read. Each subclass parses its own leading fields and then calls LoadListOfRewards with the
 * shared field index. It also supplies the description, amount, shortcut and progress methods.
 * SetChaptersBulk must run before Story, Duration or TimeToEnter are read.
 */
using System;
using System.Collections.Generic;

namespace SOLNOZO.Model
{
    public abstract class Chapter
    {
        public enum Type
        {
            PvpLoot,
            PvpStar,
            PvpCrown,
            Adventure,
            Training,
            Achievement,
        };

        public enum ShortcutButtonType
        {
            Ok,
            Fight,
            Train,
            Craft,
        };

        /// <summary>
        /// Separates a chapter's own fields; ChaptersBulk and Quest split their story and name
        /// lists on the same '*' character.
        /// </summary>
        public const char m_separator = '*';

        protected ChaptersBulk m_chaptersBulk;

        /// <summary>
        /// The target amount; subclasses set it in FromString, and GetRequirements returns it.
        /// </summary>
        protected int m_goal = 0;

        private List<int> m_rewardsReqs;
        private List<Bonus> m_rewardsList;
        private List<Bonus> m_secondaryRewardsList;

        protected string[] Story
        {
            get
            {
                return m_chaptersBulk.Story;
            }
        }

        public int Duration
        {
            get
            {
                return m_chaptersBulk.Duration;
            }
        }

        public int TimeToEnter
        {
            get
            {
                return m_chaptersBulk.TimeToEnter;
            }
        }

        public int THLevelRequired { get; set; }

        public string GetStory()
        {
            return LanguageHelper.Instance.GetStringByLanguage(Story);
        }

        public int GetRequirements()
        {
            return m_goal;
        }

        protected void LoadListOfRewards(string[] fields, ref int fieldIndex)
        {
            m_rewardsList = new List<Bonus>();
            m_secondaryRewardsList = new List<Bonus>();
            // Each list is a count followed by that many bonus strings, so "2*a*b" adds two
            // rewards and leaves fieldIndex after "b".
            int n = int.Parse(fields[fieldIndex++]);
            for (int i = 0; i < n; ++i)
            {
                m_rewardsList.Add(Bonus.FromString(fields[fieldIndex++]));
            }

            // The secondary list is read only when at least two fields remain; otherwise it stays
            // empty.
            if (fieldIndex < fields.Length - 1) // Old quest bundles does not have secondary bonus list
            {
                n = int.Parse(fields[fieldIndex++]);
                for (int i = 0; i < n; ++i)
                {
                    m_secondaryRewardsList.Add(Bonus.FromString(fields[fieldIndex++]));
                }
            }
        }

        /// <summary>
        /// Needed to access common and easy to share Chapter properties
        /// </summary>
        /// <param name="c">ChaptersBulk instance which is composed of this one.</param>
        public void SetChaptersBulk(ChaptersBulk c)
        {
            m_chaptersBulk = c;
        }

        /// <summary>
        /// The secondary list is chosen when the primary list holds nectar the player lacks, or
        /// when the player's checks report an unlocked hero or owned special artifact bonus in it.
        /// Because &amp;&amp; binds tighter than ||, the nectar test is a single condition.
        /// </summary>
        public List<Bonus> GetCorrectBonusList(Player player)
        {
            List<Bonus> bonusList = m_rewardsList;
            if (Bonus.IsNectarBonusPresent(bonusList) && !player.HasNectar() ||
                player.IsUnlockedHeroBonusPresent(bonusList) || player.IsOwnedSpecialArtifactBonusPresent(bonusList))
                bonusList = m_secondaryRewardsList;

            return bonusList;
        }

        public abstract Type GetChapterType();

        public abstract string GetDescription();

        /// <summary>
        /// The goal token used in text; AchievementChapter overrides it with "$q".
        /// </summary>
        public virtual string GetGoalTag()
        {
            return "$amount";
        }

        public virtual string GetShortDescription()
        {
            return GetDescription();
        }
        public abstract string GetAmountSymbolled();

        public abstract string GetAmountTexted();

        public abstract ShortcutButtonType GetShortcutType();

        public abstract void UpdateProgressForAttacker(QuestDiary attackerDiary, BattleContext battle);
    }
}
