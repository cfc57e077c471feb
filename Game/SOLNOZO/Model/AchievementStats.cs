/*
 * Parses a tab-separated achievement table into AchievementStats records and groups them in an
 * outer list by achievement ID, so every level row of one ID sits in the same inner list.
 * LoadFromResource reads a Unity TextAsset and passes its text to Load, which fills the private
 * fields straight from the columns. After that each record is read through its getters, with
 * rewards and the default value held in IntProtected wrappers and read back with Get().
 * GetGoalText and IsMobileAchievement compare the integer constants against achievement IDs, and
 * GetGoalText turns an ID, level and goal into a pair of braced text keys for display.
 */
using System;
using System.Collections.Generic;
using SOLNOZO.Helpers;
using UnityEngine;

namespace SOLNOZO.Model
{
    public class AchievementStats
    {
        /// <summary>
        /// Taken from the first column; Load stores the row at outer index ID - 1, so IDs in the
        /// table start at 1.
        /// </summary>
        private int ID;
        /// <summary>
        /// Several rows can share one ID with different levels, and all of them end up in the same
        /// inner list.
        /// </summary>
        private int level;
        /// <summary>
        /// Parsed from the third column with no range check, so values other than TYPE_ADDITIVE and
        /// TYPE_HIGHEST are kept as they are.
        /// </summary>
        private int conditionType;
        /// <summary>
        /// Parsed from a comma-separated column, e.g. "10,50,100" gives [10, 50, 100]; an empty
        /// column makes int.Parse throw.
        /// </summary>
        private int[] goals ;
        private int unlockLevelCondition;
        /// <summary>
        /// Parallel with unlockParentLevelCondition: entry g of both arrays comes from the g-th
        /// "parent#level" token of one column.
        /// </summary>
        private int[] unlockParentCondition;
        /// <summary>
        /// Holds the required parent level for each entry; a token without '#' gets 1.
        /// </summary>
        private int[] unlockParentLevelCondition;
        private bool displayProgressBar;
        private IntProtected gemsReward;
        private IntProtected xpReward;
        int order;
        /// <summary>
        /// Stays empty unless the optional last column holds text other than a lone carriage
        /// return.
        /// </summary>
        private string googleAchievementID = string.Empty;
        private IntProtected defaultVal;
        private AchievementType achievementType;
        /// <summary>
        /// Set to 0 when its optional column is absent.
        /// </summary>
        private int playerType;
        private Chapter.ShortcutButtonType shortcutType;

        public const int ACHIEVEMENT_ADVENTURES = 0;
        public const int ACHIEVEMENT_DESTROY_X_PLAYER_TOWNHALL = 1;
        public const int ACHIEVEMENT_HAVE_X_GOLD_UNITS_STORED = 2;
        public const int ACHIEVEMENT_HAVE_X_BEER_UNITS_STORED = 3;
        public const int ACHIEVEMENT_RECRUIT_X_WALKING_UNITS = 4;
        public const int ACHIEVEMENT_RECRUIT_X_MOUNTED_UNITS = 5;
        public const int ACHIEVEMENT_RECRUIT_X_FLYING_UNITS = 6;
        public const int ACHIEVEMENT_RECRUIT_X_POWERFUL_UNITS = 7;
        public const int ACHIEVEMENT_KILL_X_UNITS_ON_TRAPS = 8;
        public const int ACHIEVEMENT_REVENGE_X_TIMES= 9;
        public const int ACHIEVEMENT_KILL_X_UNITS_ATTACKING = 10;
        public const int ACHIEVEMENT_UNLOCK_TOWNHALL_LEVEL_X = 11;
        public const int ACHIEVEMENT_BUILD_X_BOATS = 12;
        public const int ACHIEVEMENT_BUILD_X_WORKERS_HOUSE = 13;
        public const int ACHIEVEMENT_HAVE_A_X_LEVEL_FORGE = 14;
        public const int ACHIEVEMENT_HAVE_X_TAVERNS = 15;
        public const int ACHIEVEMENT_HAVE_X_GOLD_FACTORY = 16;
        public const int ACHIEVEMENT_HAVE_X_BEER_FACTORY = 17;
        public const int ACHIEVEMENT_HAVE_X_WALLS = 18;
        public const int ACHIEVEMENT_COMPLETE_X_FORGE_UPGRADES = 19;
        public const int ACHIEVEMENT_COMPLETE_PIGATOR_TECH_TREE = 20;
        public const int ACHIEVEMENT_COMPLETE_ARCHER_TECH_TREE = 21;
        public const int ACHIEVEMENT_COMPLETE_ALL_TECH_TREE = 22;
        public const int ACHIEVEMENT_COMPLETE_LAST_ROW_UPGRADE = 23;
        public const int ACHIEVEMENT_GET_IN_GUILD_OR_CREATE_GUILD = 24;
        public const int ACHIEVEMENT_DESTROY_ENEMY_TOWNHALL_IN_LESS_THAN_MINUTE = 25;
        public const int ACHIEVEMENT_KEEP_FIRST_SPWANED_UNIT_ALIVE_UNTIL_THE_END = 26;
        public const int ACHIEVEMENT_GET_3_TOWERS_ATTACK_BEAR = 27;
        public const int ACHIEVEMENT_WIN_WITH_4_UNITS_LEFT = 28;
        public const int ACHIEVEMENT_CLEAR_X_OBJECTS_ON_MAP = 29;
        public const int ACHIEVEMENT_NO_BUILDING_DESTROYED_DURING_DEFENCE = 30;
        public const int ACHIEVEMENT_MOVE_ALL_BUILDINGS_AT_LEAST_ONCE = 31;
        public const int ACHIEVEMENT_COMBINE_BEARS_AND_ARCHERS = 32;
        public const int ACHIEVEMENT_COMBINE_WALLBREAKERS_AND_VIKINGS = 33;
        public const int ACHIEVEMENT_COMBINE_FARRIES_AND_SPY = 34;
        public const int ACHIEVEMENT_COMBINE_PIGATOR_AND_HELICOPTER = 35;
        public const int ACHIEVEMENT_MOBILE_FACEBOOK_BONUS = 36;
        public const int ACHIEVEMENT_REPAIR_GUILD_HOUSE = 37;
        public const int ACHIEVEMENT_ADVENTURES_ADVANCED = 38;
        public const int ACHIEVEMENT_3_STAR_VICTORIES = 39;
        public const int ACHIEVEMENT_ADVANCED_3_STAR_VICTORIES = 40;
        public const int ACHIEVEMENT_HERO_LEVEL = 41;
        public const int ACHIEVEMENT_HERO_LEVEL_ADVANCED = 42;
        public const int ACHIEVEMENT_HERO_FULLY_EQUIPED = 43;
        public const int ACHIEVEMENT_ITEM_RARITY = 44;
        public const int ACHIEVEMENT_WAR_POINTS = 45;
        public const int ACHIEVEMENT_WAR_POINTS_ADVANCED = 46;
        public const int ACHIEVEMENT_GET_CROWNS = 47;
        public const int ACHIEVEMENT_LOOT_GOLD = 48;
        public const int ACHIEVEMENT_TAVERN_LVL = 49;
        public const int ACHIEVEMENT_CLEAR_TREES = 50;
        public const int ACHIEVEMENT_BUILD_X_CANNONS = 51;
        public const int ACHIEVEMENT_RECRUIT_X_ARCHERS = 52;
        public const int ACHIEVEMENT_WIN_ADVENTURE_MODE = 53;
        public const int ACHIEVEMENT_BUILD_GOLD_MINE = 54;
        public const int ACHIEVEMENT_BUILD_BEER_FACTORY = 55;
        public const int ACHIEVEMENT_UPGRADE_GOLD_MINE_TO_LEVEL = 56;
        public const int ACHIEVEMENT_UPGRADE_BEER_FACTORY_TO_LEVEL = 57;
        public const int ACHIEVEMENT_UPGRADE_TAVERN_TO_LEVEL = 58;
        public const int ACHIEVEMENT_RECRUIT_X_VIKINGS = 59;
        public const int ACHIEVEMENT_UPGRADE_YOUR_GOLD_CONTAINER_TO_LEVEL_X = 60;
        public const int ACHIEVEMENT_RECRUIT_X_WALL_BREAKERS = 61;
        public const int ACHIEVEMENT_BUILD_CHICKEN_TOWER = 62;
        public const int ACHIEVEMENT_BUILD_HAMMER_TRAP = 63;
        public const int ACHIEVEMENT_UPGRADE_TH_TO_LEVEL_3 = 64;
        public const int ACHIEVEMENT_BUILD_SHEEP_TOWER = 65;
        public const int ACHIEVEMENT_BUILD_ASGARD_GATE = 66;
        public const int ACHIEVEMENT_WIN_X_PVP_BATTLES = 67;
        public const int ACHIEVEMENT_BUILD_SECON_GOLD_CONTAINER = 68;
        public const int ACHIEVEMENT_BUILD_THUNDER_TRAP = 69;
        public const int UPGRADE_BEER_CONTAINER_TO_LEVEL_X_NEWMISSIONS = 70;
        public const int ACHIEVEMENT_BUILD_NECTAR_CONTAINER = 71;
        public const int ACHIEVEMENT_BUILD_NECTAR_FACTORY = 72;
        public const int ACHIEVEMENT_UPGRADE_NECTAR_CONTAINER = 73;
        public const int ACHIEVEMENT_UPGRADE_ASGARD_GATE_TO_LVL_2 = 74;
        public const int ACHIEVEMENT_BUILD_NECTAR_TAVERN = 75;
        public const int ACHIEVEMENT_BUILD_X_NECTAR_UNITS = 76;

        /// <summary>
        /// Same value as ACHIEVEMENT_BUILD_X_CANNONS, the first constant in the run from 51 upward.
        /// </summary>
        public const int FIRST_NEW_ACHIEVEMENT = 51;

        // condition types: progress adds up, or keeps the highest value reached
        public const int TYPE_ADDITIVE = 0;
        public const int TYPE_HIGHEST = 1;

        // an unlocked achievement's flag once the player has seen it
        public const int ACHIEVEMENT_SEEN = 0;

         /// <summary>
         /// Read from the optional column after order, and rows without that column get None; any
         /// int in the column is cast without a range check.
         /// </summary>
         public enum AchievementType
         {
             None = 0,
             Economic = 1,
             Village = 2,
             Military = 3,
             Other = 4
         }
        public AchievementStats()
        {
            
        }

        public int GetID()
        {
            return ID;
        }

        public int GetLevel()
        {
            return level;
        }

        public int GetConditionType()
        {
            return conditionType;
        }

        /// <summary>
        /// Returns the enum as its int, so a value outside the named members comes back unchanged.
        /// </summary>
        public int GetAchevementType()
        {
            return (int)achievementType;
        }

        public int GetAchievementPlayerType()
        {
            return playerType;
        }

        public string GetGooogleAchievementID()
        {
            return googleAchievementID;
        }
        /// <summary>
        /// Returns the stored array itself, so a change made by one caller is seen by every later
        /// caller.
        /// </summary>
        public int[] GetGoals()
        {
            return goals;
        }

        public int GetDefaultValue()
        {
            return defaultVal.Get();
        }

        public int GetUnlockLevelCondition()
        {
            return unlockLevelCondition;
        }

        public int[] GetUnlockParentCondition()
        {
            return unlockParentCondition;
        }

        public int[] GetUnlockParentLevelCondition()
        {
            return unlockParentLevelCondition;
        }

        public bool GetDisplayProgressBar()
        {
            return displayProgressBar;
        }

        public int GetGemsReward()
        {
            return gemsReward.Get();
        }

        public int GetXpReward()
        {
            return xpReward.Get();
        }

        public int GetOrderNumber()
        {
            return order;
        }

        public Chapter.ShortcutButtonType GetShortcutType()
        {
            return shortcutType;
        }

        /// <summary>
        /// Returns a two-element array holding a braced description key and the text for the goal
        /// value; the branch is chosen by ID, and for ID 51 also by level.
        /// </summary>
        public static string[] GetGoalText(int ID, int level, int goal)
        {
            // The key number is ID + 1, e.g. ID 48 gives {Ach_49_desc}.
            string description = "{Ach_" + (ID + 1) + "_desc}";
            string goalText;
            if (ID == ACHIEVEMENT_ITEM_RARITY)
            {
                // The goal is cast to Item.Rarity and the member name goes into the key; a number
                // with no matching member is written out as digits.
                goalText = "{item_rarity_" + (Item.Rarity)goal + "}";
            }            
            else if (ID == ACHIEVEMENT_TAVERN_LVL)
            {
                // The goal is a 1-based position in the troop list ordered by unlock, so goal 1
                // names the first troop; goal 0 or a goal past the end of the list throws.
                goalText = "{Troop_Name_" + WorldStats.GetInstance().GetTroopStatsPerUnlockOrder(false)[goal - 1].GetType() + "}";
            }
            else if (level == 0 && ID == 51)
            {
                description = "{Ach_" + (ID + 1) + "_desc0}";
                goalText = "{Troop_Name_" + WorldStats.GetInstance().GetTroopStatsPerUnlockOrder(false)[goal - 1].GetType() + "}";
            }
            else
            {
                // Any other ID shows the goal as digits, e.g. goal 5000 becomes "5000".
                goalText = "" + goal;
            }

            return new string[] { description, goalText };
        }

        public static List<List<AchievementStats>> LoadFromResource(string path)
        {
            // Resources.Load returns null for a missing asset, and the as cast gives null for a
            // non-text asset; in either case reading data.text throws.
            TextAsset data = Resources.Load(path) as TextAsset;

            return Load(data.text);
        }

        public static List<List<AchievementStats>> Load(string data)
        {
            List<List<AchievementStats>> dataList = new List<List<AchievementStats>>();
            // Splitting on '\n' leaves a trailing '\r' on each row of a CRLF file; int.Parse
            // accepts it as trailing white space, and the last column is cleaned separately below.
            string[] dataArr = data.Split('\n');

            // Starts at 1 to skip the header row.
            for (int i = 1; i < dataArr.Length; ++i)
            {
                string[] stats = dataArr[i].Split('\t');

                // Rows with 8 fields or fewer are skipped, which also drops blank lines and the
                // empty string after a final newline.
                if (stats != null && stats.Length > 8)
                {
                    AchievementStats achievement = new AchievementStats();
                    int statsIndex = 0;

                    // The fixed columns come in this order: ID, level, condition type, goals,
                    // progress bar flag, unlock level, unlock parents, gems, xp, default value,
                    // order.
                    achievement.ID = int.Parse(stats[statsIndex++]);
                    achievement.level = int.Parse(stats[statsIndex++]);
                    achievement.conditionType = int.Parse(stats[statsIndex++]);

                    string goalString = stats[statsIndex++];
                    string[] goalArr = goalString.Split(',');

                    achievement.goals = new int[goalArr.Length];

                    for (int g = 0; g < goalArr.Length; ++g)
                    {
                        achievement.goals[g] = int.Parse(goalArr[g]);
                    }

                    // Only the value 1 turns the progress bar on; any other number turns it off.
                    achievement.displayProgressBar = (int.Parse(stats[statsIndex++]) == 1) ? true : false;
                    achievement.unlockLevelCondition = int.Parse(stats[statsIndex++]);

                    string unlockConditionString = stats[statsIndex++];
                    string[] unlockConditionArr = unlockConditionString.Split(',');

                    achievement.unlockParentCondition = new int[unlockConditionArr.Length];
                    achievement.unlockParentLevelCondition = new int[unlockConditionArr.Length];

                    // Example: "3#2,5" gives parents [3, 5] and levels [2, 1].
                    for (int g = 0; g < unlockConditionArr.Length; ++g)
                    {
                        string[] splitUnlockCondition = unlockConditionArr[g].Split('#');

                        achievement.unlockParentCondition[g] = int.Parse(splitUnlockCondition[0]);

                        if (splitUnlockCondition.Length > 1)
                        {
                            achievement.unlockParentLevelCondition[g] = int.Parse(splitUnlockCondition[1]);
                        }
                        else
                        {
                            achievement.unlockParentLevelCondition[g] = 1;
                        }
                    }

                    // The rewards and the default value are wrapped in IntProtected here and
                    // unwrapped with Get() in the getters.
                    achievement.gemsReward = new IntProtected(int.Parse(stats[statsIndex++]));
                    achievement.xpReward = new IntProtected(int.Parse(stats[statsIndex++]));
                    achievement.defaultVal = new IntProtected(int.Parse(stats[statsIndex++]));
                    achievement.order = int.Parse(stats[statsIndex++]);

                    // The next four columns are optional and read in order, so a later one is only
                    // picked up when all earlier ones are present.
                    if (stats.Length > statsIndex)
                    {
                        achievement.achievementType = (AchievementType)int.Parse(stats[statsIndex++]);
                    }
                    else
                    {
                        achievement.achievementType = AchievementType.None;
                    }

                    if (stats.Length > statsIndex)
                    {
                        achievement.playerType = int.Parse(stats[statsIndex++]);
                    }
                    else
                    {
                        achievement.playerType = 0;
                    }

                    if (stats.Length > statsIndex)
                    {
                        achievement.shortcutType = (Chapter.ShortcutButtonType)int.Parse(stats[statsIndex++]);
                    }
                    else
                    {
                        achievement.shortcutType = Chapter.ShortcutButtonType.Ok;
                    }

                    // A field that is only the carriage return left by the line split counts as
                    // absent; any other text has its '\r' stripped.
                    if (stats.Length > statsIndex && stats[statsIndex] != "\r")
                    {
                        achievement.googleAchievementID = stats[statsIndex++].Replace("\r", string.Empty);
                    }
                    // Adds one inner list when the ID exceeds the current count, so a row's ID may
                    // be at most one above the number of lists so far; e.g. with lists for IDs 1
                    // and 2, an ID 3 row opens index 2, while a later row with ID 1 goes to index
                    // 0.
                    if (dataList.Count < achievement.ID)
                    {
                        dataList.Add(new List<AchievementStats>());
                    }
                    dataList[achievement.ID - 1].Add(achievement);
                }
            }

            return dataList;
        }
        /// <summary>
        /// True only for the ID whose constant has the value 36.
        /// </summary>
        public static bool IsMobileAchievement(int achievementID)
        {
            return achievementID == ACHIEVEMENT_MOBILE_FACEBOOK_BONUS;
        }
    }
}
