/*
 * Keeps per-guild donation and war counters for up to three guilds, most recently used first, plus
 * a separate per-season counter type. GetGuildHoF moves or creates the requested guild's record at
 * the front and evicts the last record when a new one pushes the count over three. The list is
 * stored as records joined with '$', each record's fields joined with ':', and FromString reads
 * that format back in the same field order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SOLNOZO.Model 
{
    public class GuildMemberListHoF
    {
        /// <summary>
        /// Lifetime counters for one guild; lastWarId stays 0 until a war is recorded.
        /// </summary>
        public class GuildHoF
        {
            public int guildId;
            public int lastWarId;
            public int warsFougth;
            public long goldDonated;
            public long beerDonated;
            public int unitsDonated;

            public GuildHoF(int guildId)
            {
                this.guildId = guildId;
                warsFougth = 0;
                goldDonated = 0;
                beerDonated = 0;
                unitsDonated = 0;
            }

            /// <summary>
            /// A war is counted only when its id is positive and differs from the last one seen:
            /// UpdateWar(5) twice gives 1 war, then 6 gives 2, then 5 again gives 3, since only the
            /// previous id is compared.
            /// </summary>
            public bool UpdateWar(int warId)
            {
                if(warId != lastWarId && warId > 0)
                {
                    lastWarId = warId;
                    warsFougth++;
                    return true;
                }
                return false;
            }
            public void AddGold(long value)
            {
                goldDonated += value;
            }
            public void AddBeer(long value)
            {
                beerDonated += value;
            }
            public void AddUnits(int value)
            {
                unitsDonated += value;
            }

            /// <summary>
            /// Field order here must match FromString:
            /// guildId:lastWarId:warsFougth:gold:beer:units, e.g. "12:5:3:1000:40:7".
            /// </summary>
            public string SerializeToString()
            {
                StringBuilder sb = new StringBuilder();
                char splitChar = ':';
                sb.Append(guildId.ToString() + splitChar);
                sb.Append(lastWarId.ToString() + splitChar);
                sb.Append(warsFougth.ToString() + splitChar);
                sb.Append(goldDonated.ToString() + splitChar);
                sb.Append(beerDonated.ToString() + splitChar);
                sb.Append(unitsDonated.ToString());
                return sb.ToString();
            }

            /// <summary>
            /// Reads the six ':' fields in the order SerializeToString writes them.
            /// </summary>
            public static GuildHoF FromString(string input)
            {
                char splitChar = ':';
                string[] s = input.Split(splitChar);
                int i = 0;
                int guildId = int.Parse(s[i++]);
                GuildHoF guildHof = new GuildHoF(guildId);
                guildHof.lastWarId = int.Parse(s[i++]);
                guildHof.warsFougth = int.Parse(s[i++]);
                guildHof.goldDonated = long.Parse(s[i++]);
                guildHof.beerDonated = long.Parse(s[i++]);
                guildHof.unitsDonated = int.Parse(s[i++]);
                return guildHof;
            }
        }

        
        /// <summary>
        /// Season totals for the guild; ResetSeasonValues zeroes all four counters and is also used
        /// by the constructor.
        /// </summary>
        public class GuildSeasonHoF
        {
            public int seasonPoints;
            public int prevWarPoints;
            public int CurrentSeasonBattles;
            public int CurrentSeasonCrowns;

            public GuildSeasonHoF()
            {
                ResetSeasonValues();
            }

            public void ResetSeasonValues()
            {
                seasonPoints = 0;
                prevWarPoints = 0;
                CurrentSeasonBattles = 0;
                CurrentSeasonCrowns = 0;
            }

            /// <summary>
            /// Adds the war's points to the season total and keeps them as the previous war's
            /// points, e.g. 30 then 20 gives seasonPoints 50 and prevWarPoints 20.
            /// </summary>
            public void UpdateWar(int currentWarPoints)
            {
                seasonPoints += currentWarPoints;
                prevWarPoints = currentWarPoints;
            }

            /// <summary>
            /// Each call counts one battle and adds its crowns.
            /// </summary>
            public void UpdateBattle(int crowns)
            {
                CurrentSeasonBattles += 1;
                CurrentSeasonCrowns += crowns;
            }

            public string SerializeToString()
            {
                StringBuilder sb = new StringBuilder();
                char splitChar = ':';
                sb.Append(seasonPoints.ToString() + splitChar);
                sb.Append(prevWarPoints.ToString() + splitChar);
                sb.Append(CurrentSeasonBattles.ToString() + splitChar);
                sb.Append(CurrentSeasonCrowns.ToString());
                return sb.ToString();
            }

            /// <summary>
            /// A null or empty input gives all-zero values; otherwise four ':' fields in
            /// serialization order.
            /// </summary>
            public static GuildSeasonHoF FromString(string input)
            {
                char splitChar = ':';
                int i = 0;
                GuildSeasonHoF guildSeasonHof = new GuildSeasonHoF();
                if (input != null && input != string.Empty)
                {
                    string[] s = input.Split(splitChar);
                    guildSeasonHof.seasonPoints = int.Parse(s[i++]);
                    guildSeasonHof.prevWarPoints = int.Parse(s[i++]);
                    guildSeasonHof.CurrentSeasonBattles = int.Parse(s[i++]);
                    guildSeasonHof.CurrentSeasonCrowns = int.Parse(s[i++]);
                }
                return guildSeasonHof;
            }
        }

        #region Variables

        /// <summary>
        /// Cap on records kept by GetGuildHoF when it creates a new one.
        /// </summary>
        private const int maxListLength = 3;

        private List<GuildHoF> listOfGuildHoF;

        #endregion

        #region Constructors

        public GuildMemberListHoF()
        {
            listOfGuildHoF = new List<GuildHoF>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Always returns the record at index 0 after ensuring it belongs to guildId. With list
        /// [A,B,C], asking for B gives [B,A,C]; asking for a new D gives [D,A,B,C], then C is
        /// dropped. Moving an existing record never changes the count.
        /// </summary>
        public GuildHoF GetGuildHoF(int guildId)
        {
            if(listOfGuildHoF.Count == 0)
            {
                listOfGuildHoF.Insert(0, new GuildHoF(guildId));
            }
            else if(listOfGuildHoF[0].guildId != guildId)
            {
                int id = GetIdOfHoFForGuild(guildId);
                if(id >= 0)
                {
                    GuildHoF guildHof = listOfGuildHoF[id];
                    listOfGuildHoF.RemoveAt(id);
                    listOfGuildHoF.Insert(0, guildHof);
                }
                else
                {
                    listOfGuildHoF.Insert(0, new GuildHoF(guildId));
                    if(listOfGuildHoF.Count > maxListLength)
                    {
                        listOfGuildHoF.RemoveAt(listOfGuildHoF.Count - 1);
                    }
                }
            }

            return listOfGuildHoF[0];
        }

        /// <summary>
        /// Returns the list index of the guild's record, or -1 when absent.
        /// </summary>
        private int GetIdOfHoFForGuild(int guildId)
        {
            for(int i = 0; i < listOfGuildHoF.Count; i++)
            {
                if(listOfGuildHoF[i].guildId == guildId)
                {
                    return i;
                }
            }
            return -1;
        }

        #endregion

        /// <summary>
        /// Records are separated by '$' with no trailing separator; an empty list gives an empty
        /// string.
        /// </summary>
        public string SerializeToString()
        {
            StringBuilder sb = new StringBuilder();
            char separatorChar = '$';
            for(int i = 0; i < listOfGuildHoF.Count; i++)
            {
                sb.Append(listOfGuildHoF[i].SerializeToString());
                if(i < listOfGuildHoF.Count - 1)
                {
                    sb.Append(separatorChar);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Null or empty input gives an empty list; every '$' part is parsed as one record, in
        /// stored order.
        /// </summary>
        public static GuildMemberListHoF FromString(string input)
        {
            GuildMemberListHoF memberListHof = new GuildMemberListHoF();
            if(input != null && input != string.Empty)
            {
                char splitChar = '$';
                string[] s = input.Split(splitChar);
                for(int i = 0; i < s.Length; i++)
                {
                    memberListHof.listOfGuildHoF.Add(GuildHoF.FromString(s[i]));
                }
            }
            return memberListHof;
        }
    }
}
