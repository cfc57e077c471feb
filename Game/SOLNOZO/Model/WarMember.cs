/*
 * Extends MemberPoints with rank, honor, crowns, guild role and league type, each starting at -1.
 */
using UnityEngine;

namespace SOLNOZO.Model 
{
    public class WarMember : global::GuildDataRequest.MemberPoints
    {
        public int rank = -1;
        public int honor = -1;
        public int crowns = -1;
        public int guildRole = -1;
        public int leagueType = -1;
    }
}
