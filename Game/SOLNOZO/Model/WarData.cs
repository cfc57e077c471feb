/*
 * Tracks a player's war progress: the star level and leftover stars, current and total tickets,
 * TownhallLevelOnStart, and the best stars per opponent at three difficulties. Values sit in
 * IntProtected fields and are read through properties. FromString and AttacksFromString parse the
 * '|' record and the '*' attack list, and SerializeAttacks writes that list back. AcknowledgeStars
 * and AcknowledgeGuildFight update the state after fights.
 */
using System.Text;
using System.Collections.Generic;
using SOLNOZO.Helpers;

namespace SOLNOZO.Model
{
    public class WarData
    {
        private IntProtected m_starsEarned = new IntProtected(0);
        private IntProtected m_starsLevel = new IntProtected(0);
        private IntProtected m_ticketsCurrent = new IntProtected(0);
        private IntProtected m_ticketsAll = new IntProtected(0);
        private IntProtected m_townhallLevelOnStart = new IntProtected(0);

        /// <summary>
        /// Maps an opponent id to three slots, one per difficulty, each holding the best stars; -1
        /// is the value for no recorded fight.
        /// </summary>
        private Dictionary<int, IntProtected[]> m_attacksMade;

        private const float WAR_SCORE_BONUS_ON_CAP = 1.5f;
        /// <summary>
        /// Once TicketsAll reaches 10, AcknowledgeStars stops granting stars and the war score
        /// multiplier becomes 1.5.
        /// </summary>
        private const int COMPASS_CAP = 10;

        public WarData(string attacksSerialized, int starsEarned, int ticketsCurrent, int ticketsAll, int townhallLevelOnStart)
        {
            UpdateVariables(AttacksFromString(attacksSerialized), starsEarned, ticketsCurrent, ticketsAll, townhallLevelOnStart);
        }

        public int StarsEarned
        {
            get { return m_starsEarned.Get(); }
            private set { m_starsEarned.Set(value); }
        }

        public int StarsLevel
        {
            get { return m_starsLevel.Get(); }
            private set { m_starsLevel.Set(value); }
        }

        public int StarsToNextLevel
        {
            get { return GetStarsRequiredToLevel(StarsLevel); }
        }

        public int TicketsCurrent
        {
            get { return m_ticketsCurrent.Get(); }
            private set { m_ticketsCurrent.Set(value); }
        }

        public int TicketsAll
        {
            get { return m_ticketsAll.Get(); }
            private set { m_ticketsAll.Set(value); }
        }

        public int TownhallLevelOnStart
        {
            get { return m_townhallLevelOnStart.Get(); }
            private set { m_townhallLevelOnStart.Set(value); }
        }

        public List<GuildDataRequest.GuildMemberWithWarData> GuildFightOpponents { get; set; }
        public int CurrentOpponentId { get; set; }

        /// <summary>
        /// Indexes GuildFightOpponents by CurrentOpponentId as a list position, then MaxPointsToGet
        /// by that opponent's CurrentDifficulty. The constructor leaves GuildFightOpponents null,
        /// so it must be assigned first.
        /// </summary>
        public int CurrentOponentBattlePoints()
        {
            return GuildFightOpponents[CurrentOpponentId].MaxPointsToGet[GuildFightOpponents[CurrentOpponentId].CurrentDifficulty];
        }

        public int OponentBattlePoints(int playerOnListID)
        {
            return GuildFightOpponents[playerOnListID].MaxPointsToGet[GuildFightOpponents[playerOnListID].CurrentDifficulty];
        }

        public void UpdateVariables(Dictionary<int, IntProtected[]> attacksMade, int starsEarned, int ticketsCurrent, int ticketsAll, int townhallLevelOnStart)
        {
            m_attacksMade = attacksMade;
            ReadStars(starsEarned);
            TicketsCurrent = ticketsCurrent;
            TicketsAll = ticketsAll;
            TownhallLevelOnStart = townhallLevelOnStart;
        }

        /// <summary>
        /// UpdateVariables is passed 0 stars, which sets level 1 with 0 earned; level and earned
        /// stars are then overwritten directly instead of being recounted. The attacks dictionary
        /// is shared rather than copied, so later guild fights change both instances.
        /// </summary>
        public void CopyVariables(WarData war)
        {
            UpdateVariables(war.m_attacksMade, 0, war.TicketsCurrent, war.TicketsAll, war.TownhallLevelOnStart);

            StarsLevel = war.StarsLevel;
            StarsEarned = war.StarsEarned;
        }

        /// <summary>
        /// The cost of level n is 1 + n(1.5 + 0.5n), truncated: level 1 needs 3, level 2 needs 6
        /// and level 3 needs 10.
        /// </summary>
        public static int GetStarsRequiredToLevel(int level)
        {
            return (int)(1d + level * (1.5d + 0.5d * level));
        }

        /// <summary>
        /// Turns a lifetime star total into a level and a remainder, starting at level 1. For 10
        /// stars, level 1 takes 3 and level 2 takes 6, leaving level 3 with 1 star earned.
        /// </summary>
        private void ReadStars(int starsTotal)
        {
            int lvl = 1;
            int n;

            while ((n = GetStarsRequiredToLevel(lvl)) <= starsTotal)
            {
                starsTotal -= n;
                ++lvl;
            }
            StarsLevel = lvl;
            StarsEarned = starsTotal;
        }

        /// <summary>
        /// Returns a new array holding the three difficulty results, or all -1 for an unknown id.
        /// </summary>
        public int[] GetStarsEarnedOnPlayer(int pid)
        {
            if (!m_attacksMade.ContainsKey(pid))
            {
                return new int[] { -1, -1, -1 };
            }
            else
            {
                return new int[] { m_attacksMade[pid][0].Get(), m_attacksMade[pid][1].Get(), m_attacksMade[pid][2].Get() };
            }
        }

        /// <summary>
        /// Returns true only on a level-up, and even fights double the stars. At most one level is
        /// gained per call. At level 1 (needs 3) with 2 earned, an even fight worth 3 raises earned
        /// to 8, then to 5 at level 2, against the 6 needed.
        /// </summary>
        public bool AcknowledgeStars(int stars, bool isEvenFight)
        {
            if (IsOnCompassCap())
            {
                return false;
            }

            stars = (int)(stars * (isEvenFight ? 2.0 : 1.0));

            // Each level-up also adds one to both ticket counters, and TicketsAll is what reaches
            // the cap.
            if ((StarsEarned += stars) >= StarsToNextLevel)
            {
                StarsEarned -= StarsToNextLevel;
                ++StarsLevel;
                ++TicketsCurrent;
                ++TicketsAll;
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Keeps only the best stars per opponent and difficulty; difficulty must be 0 to 2 or
        /// indexing throws. A new id starts with -1 in every slot, so even a 0-star result is
        /// recorded.
        /// </summary>
        public void AcknowledgeGuildFight(int id, int difficulty, int stars)
        {
            if (!m_attacksMade.ContainsKey(id))
            {
                m_attacksMade.Add(id, new IntProtected[] { new IntProtected(-1), new IntProtected(-1), new IntProtected(-1) });
            }

            if (m_attacksMade[id][difficulty].Get() < stars)
            {
                m_attacksMade[id][difficulty].Set(stars);
            }
        }

        public void PayTicket()
        {
            --TicketsCurrent;
        }

        /// <summary>
        /// Subtracts the unused tickets from the level and adds the passed count: level 5 with 2
        /// current tickets and 3 previous gives 6.
        /// </summary>
        public int CountStarsLevelOnPreviousCompasses(int previousCompasses)
        {
            return StarsLevel - TicketsCurrent + previousCompasses;
        }

        /// <summary>
        /// Reads one id and three results per group of four fields. The loop needs c + 3 &lt;
        /// Length, so an incomplete tail group and the empty field after the final '*' are ignored.
        /// An empty string yields an empty dictionary, and a duplicate id makes Dictionary.Add
        /// throw.
        /// </summary>
        public static Dictionary<int, IntProtected[]> AttacksFromString(string data)
        {
            char sep = '*';
            string[] fields = data.Split(sep);

            int c = 0;
            Dictionary<int, IntProtected[]> attacksMade = new Dictionary<int, IntProtected[]> ();

            while (c + 3 < fields.Length)
            {
                attacksMade.Add(WorldStats.ParseInt(fields[c++]), new IntProtected[]
                {
                    new IntProtected(WorldStats.ParseInt(fields[c++])),
                    new IntProtected(WorldStats.ParseInt(fields[c++])),
                    new IntProtected(WorldStats.ParseInt(fields[c++]))
                });
            }
            return attacksMade;
        }

        public string SerializeAttacks()
        {
            char sep = '*';
            StringBuilder sb = new StringBuilder();

            // Every entry ends with '*', which produces the trailing empty field that
            // AttacksFromString skips.
            foreach (KeyValuePair<int, IntProtected[]> attack in m_attacksMade)
            {
                sb.Append(attack.Key);
                sb.Append(sep);
                sb.Append(attack.Value[0].Get());
                sb.Append(sep);
                sb.Append(attack.Value[1].Get());
                sb.Append(sep);
                sb.Append(attack.Value[2].Get());
                sb.Append(sep);
            }
            return sb.ToString();
        }

        /// <summary>
        /// A negative id is treated as its absolute value. The count runs from difficulty 0 and
        /// stops at the first result of 0 or -1: results 3, 1, -1 give 2, and 0, 2, 2 give 0.
        /// </summary>
        public int GetDifficulty(int opponentID)
        {
            if (opponentID < 0)
                opponentID = -opponentID;
            int diff = 0;
            if (m_attacksMade.ContainsKey(opponentID))
            {
                foreach(IntProtected diffResult in m_attacksMade[opponentID])
                {
                    if (diffResult.Get() <= 0)
                        break;
                    diff++;
                }
            }
            return diff;
        }

        public bool IsOnCompassCap()
        {
            return TicketsAll >= COMPASS_CAP;
        }

        public static float GetWarScoreMultiplier(bool isCapped)
        {
            return isCapped ? WAR_SCORE_BONUS_ON_CAP : 1f;
        }

        public float GetWarScoreMultiplier()
        {
            return GetWarScoreMultiplier(IsOnCompassCap());
        }

        /// <summary>
        /// The fallback has 119 lifetime stars, no tickets and TownhallLevelOnStart 1; ReadStars
        /// turns 119 into exactly level 8 with 0 stars earned.
        /// </summary>
        public static WarData GetPenaltedData()
        {
            return new WarData(string.Empty, 119, 0, 0, 1);
        }

        public static WarData FromString(string data)
        {
            char sep = '|';
            string[] fields = data.Split(sep);

            // Fewer than five fields falls back to GetPenaltedData. The field order differs from
            // the constructor's: 0 is current tickets, 1 is all tickets, 2 is the attack list, 3
            // is lifetime stars and 4 is TownhallLevelOnStart.
            if (fields.Length < 5)
            {
                return GetPenaltedData();
            }
            else
            {
                return new WarData(fields[2], WorldStats.ParseInt(fields[3]), WorldStats.ParseInt(fields[0]), WorldStats.ParseInt(fields[1]), WorldStats.ParseInt(fields[4]));
            }
        }
    }
}
