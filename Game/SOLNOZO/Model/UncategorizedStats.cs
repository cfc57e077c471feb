/*
 * Reads a key/value settings table into typed properties and derives two values from them: a guild
 * quest reward for a ranking place, and whether the war season lock is active. Load sets the
 * properties once. IsWarSeasonLockActive combines SeasonLength and the two lock thresholds with
 * the current time and the season end reported by WorldStats.
 */
using System;
using System.Linq;
using UnityEngine;

namespace SOLNOZO.Model
{
    public class UncategorizedStats
    {
        public float RearmTrapsGemsCostFactor { private set; get; }
        public int SeasonLength { private set; get; }
        public int WarLockMinutesAfterEndOfSeason { private set; get; }
        public int WarLockHoursTillEndOfSeason { private set; get; }
        public int GuildQuestMaxAttacksPerDay { private set; get; }
        public int GuildQuestAttackRefillPrice { private set; get; }
        public int WarLength { private set; get; }
        public int WarCooldownLength { private set; get; }
        /// <summary>
        /// Gems a guild wins for its place in a guild quest's ranking: one value for each top
        /// place, then one for every place after them.
        /// </summary>
        public int[] GuildQuestRewards { private set; get; }

        public static UncategorizedStats LoadFromResource(string path)
        {
            TextAsset text = Resources.Load(path) as TextAsset;
            return Load(text.text);
        }

        /// <summary>
        /// The reward of a place (0 is the first) in a ranking whose first topPlaces places have a
        /// reward each; 0 when the table has none.
        /// </summary>
        public int GetGuildQuestRewardForPlace(int place, int topPlaces)
        {
            if (GuildQuestRewards == null || GuildQuestRewards.Length == 0)
                return 0;
            // First clamps place to topPlaces, so every place past the top ones shares the value
            // at index topPlaces, then clamps to the last element. With rewards [500, 300, 200,
            // 50] and topPlaces 3, place 0 gives 500 and places 3 and up give 50. A negative place
            // throws.
            return GuildQuestRewards[Math.Min(Math.Min(place, topPlaces), GuildQuestRewards.Length - 1)];
        }

        /// <summary>
        /// DateTime ticks are 100 ns, so dividing by 10000 gives milliseconds, and the remaining
        /// time is truncated to whole minutes and then whole hours. Elapsed minutes are
        /// SeasonLength, taken as days and converted to minutes, minus the minutes remaining. With
        /// SeasonLength 14 (20160 minutes) and 20150 remaining, 10 have elapsed, so a threshold of
        /// 60 locks. The lock also applies once fewer whole hours remain than
        /// WarLockHoursTillEndOfSeason.
        /// </summary>
        public bool IsWarSeasonLockActive()
        {
            long now = GameManager.GetTimeNowInMiliseconds();

            long endSeasonTicks = WorldStats.GetInstance().CalculateCurrentSeasonEndDateTime().Ticks;

            long endSeasonMiliseconds = endSeasonTicks / 10000;

            int minutesTillEndOfSeason = (int)((endSeasonMiliseconds - now) / 60l / 1000l);

            int hoursTillEndOfSeason = minutesTillEndOfSeason / 60;

            int minutesAfterTheSeason = SeasonLength * 24 * 60 - minutesTillEndOfSeason;

            return
                hoursTillEndOfSeason < WarLockHoursTillEndOfSeason ||
                minutesAfterTheSeason < WarLockMinutesAfterEndOfSeason;
        }

        /// <summary>
        /// Every line, the first included, is read as a key in column 0 and a value in column 1.
        /// Lines with unknown keys are ignored, a repeated key overwrites the earlier value, and
        /// keys absent from the data leave 0 or null.
        /// </summary>
        public static UncategorizedStats Load(string data)
        {
            UncategorizedStats stats = new UncategorizedStats();

            foreach (string line in data.Split('\n'))
            {
                string[] fields = line.Split('\t');

                if (fields != null && fields.Length > 1)
                {
                    int length = fields.Length;
                    int index = 0;

                    string type = fields[index++].Trim();
                    if (type == "RearmTrapsGemsCostFactor" && length >= 2)
                        stats.RearmTrapsGemsCostFactor = float.Parse(fields[index++], System.Globalization.CultureInfo.InvariantCulture);

                    // The season length is matched only on the exact key SeasonLenght.
                    if (type == "SeasonLenght" && length >= 2)
                        stats.SeasonLength = int.Parse(fields[index++]);

                    if (type == "WarLockMinutesAfterEndOfSeason" && length >= 2)
                        stats.WarLockMinutesAfterEndOfSeason = int.Parse(fields[index++]);

                    if (type == "WarLockHoursTillEndOfSeason" && length >= 2)
                        stats.WarLockHoursTillEndOfSeason = int.Parse(fields[index++]);

                    if (type == "GuildQuestMaxAttacksPerDay" && length >= 2)
                        stats.GuildQuestMaxAttacksPerDay = int.Parse(fields[index++]);

                    if (type == "GuildQuestAttackRefillPrice" && length >= 2)
                        stats.GuildQuestAttackRefillPrice = int.Parse(fields[index++]);

                    if (type == "WarLength" && length >= 2)
                        stats.WarLength = int.Parse(fields[index++]);

                    if (type == "WarCooldownLength" && length >= 2)
                        stats.WarCooldownLength = int.Parse(fields[index++]);

                    // Takes every column after the key, trims it, drops empty ones and parses the
                    // rest, so trailing tabs or a carriage return add no entries.
                    if (type == "GuildQuestRewards" && length >= 2)
                        stats.GuildQuestRewards = Array.ConvertAll(fields, f => f.Trim()).Skip(1).Where(f => f.Length > 0).Select(int.Parse).ToArray();
                }
            }

            return stats;
        }
    }
}
