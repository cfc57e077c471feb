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

        public static UncategorizedStats LoadFromResource(string path)
        {
            TextAsset text = Resources.Load(path) as TextAsset;
            return Load(text.text);
        }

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
                        stats.RearmTrapsGemsCostFactor = float.Parse(fields[index++]);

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
                }
            }

            return stats;
        }
    }
}
