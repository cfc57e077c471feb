/*
 * Requests player or guild rankings and keeps the payload after the status character in
 * ServerResponse. The constructor chooses the player or guild call and stores only the parameters
 * that call uses, and GetRequestGETParams builds the matching query. The nested item classes turn
 * a '%'-separated ranking payload into rows of '^'-separated fields. Both parsers treat the last
 * row specially, as a possible extra row for the given player or guild. If that row is not already
 * in the list, they append it after a placeholder row with id -1.
 */
using System.Collections.Generic;

public class HallOfFameDataRequest : Request
{
    public const string GET_HALL_OF_FAME_DATA_METHOD_SIGNATURE = "ghf";
    public const string GET_GUILD_HALL_OF_FAME_DATA_METHOD_SIGNATURE = "ggh";

    /// <summary>
    /// Ranking type between Global, National or Friends
    /// (works with Method = GET_HALL_OF_FAME_DATA_METHOD_SIGNATURE)
    /// </summary>
    public RankingType rankingType;

    /// <summary>
    /// Ranking order between war points or crowns
    /// (works with Method = GET_GUILD_HALL_OF_FAME_DATA_METHOD_SIGNATURE)
    /// </summary>
    public RankingOrder rankingOrder;
    /// <summary>
    /// Sent only with the guild call.
    /// </summary>
    public int guildId;
    /// <summary>
    /// Sent only with the guild call, and only when the ranking type is National.
    /// </summary>
    public int countryId;

    /// <summary>
    /// Server response for get hall of fame request.
    /// </summary>
    public string ServerResponse;

    /// <summary>
    /// Handlers list. Each method of a specified delegate type is called by the invocation list
    /// when the request is completed.
    /// </summary>
    public event OnHallOfFameDataRequestCompleteHandler RequestCompletedEvent;

    /// <summary>
    /// Ranking type (also work with separate signatures).
    /// </summary>
    public enum RankingType
    {
        Global = 0,
        National = 1,
        Friends = 2
    }

    /// <summary>
    /// Order of ranking (work with separate signature)
    /// </summary>
    public enum RankingOrder
    {
        WarPoints = 0,
        Crowns = 1
    }

    /// <summary>
    /// The guild flag picks the method code. The player call stores only rankingType, so
    /// rankingOrder, guildId and countryId keep their field defaults (0, which is WarPoints for the
    /// order). The handler is subscribed here, so it is notified whatever the outcome.
    /// </summary>
    public HallOfFameDataRequest(bool guild, OnHallOfFameDataRequestCompleteHandler handler, RankingType rankingType, RankingOrder rankingOrder = RankingOrder.Crowns, int guildId = 0, int countryId = 0)
    {
        if (guild)
        {
            Method = GET_GUILD_HALL_OF_FAME_DATA_METHOD_SIGNATURE;
            this.rankingType = rankingType;
            this.rankingOrder = rankingOrder;
            this.guildId = guildId;
            this.countryId = countryId;
        }
        else
        {
            Method = GET_HALL_OF_FAME_DATA_METHOD_SIGNATURE;
            this.rankingType = rankingType;

        }

        RequestCompletedEvent += handler;
    }

    public override void OnDownloadCompleteHandler(HTTPProtocol req)
    {
        string responseString = req.GetStringResponse();

        if (string.IsNullOrEmpty(responseString) || responseString[0] != '1')
        {
            HandleError(responseString);
            if (RequestCompletedEvent != null)
                RequestCompletedEvent(this);
            return;
        }

        //Success
        Result = ResultType.Success;
        // Only the status character is stripped; the payload is kept unparsed for the caller.
        ServerResponse = responseString.Substring(1);

        if (RequestCompletedEvent != null)
            RequestCompletedEvent(this);
    }

    public override string GetRequestGETParams()
    {
        // The guild query sends the type and order as their enum integers plus guildId, adding
        // countryId only for National. The player query sends the type and, for National only, the
        // locale from GameManager.
        if (Method == GET_GUILD_HALL_OF_FAME_DATA_METHOD_SIGNATURE)
        {
            // Data:
            // "m=ggh&rType=1&rOrder=1&guildId=1"
            return "m=" + Method + "&rType=" + ((int)rankingType).ToString() + "&rOrder=" + ((int)rankingOrder).ToString() + "&guildId=" + guildId.ToString() + (rankingType == RankingType.National ? "&countryId=" + countryId : string.Empty);
        }

        // Data:
        // "m=ghf&rType=1"
        return "m=" +  Method +  "&rType=" + ((int)rankingType).ToString() + (rankingType == RankingType.National ? "&rLocale=" + GameManager.GetLocaleNotEmpty() : string.Empty);
    }

    public override string GetRequestPOSTData()
    {
        // Both ranking calls are GET-only.
        return null;
    }

    public class PlayerHallOfFameItem
    {
        public int id;
        public string name;
        public int crowns;
        public int leagueType;
        public int progress;
        public int level = 1;
        public int guildEmblemId = -1;
        public string guildName = "-";
        public string playerRank = string.Empty;

        /// <summary>
        /// Each '%' row needs id, name, crowns and leagueType; level, progress, guild emblem, guild
        /// name and rank are optional trailing fields. A missing field keeps its default (level 1,
        /// emblem -1, guild name "-", empty rank).
        /// </summary>
        public static List<PlayerHallOfFameItem> listFromString(string text, int playerId)
        {
            // Stays true until the player's id shows up in any row before the last. It then
            // decides whether the last row is kept.
            bool isPlayerInList = true;

            List<PlayerHallOfFameItem> list = new List<PlayerHallOfFameItem>();
            char[] delimiters = new char[] { '%' };
            // RemoveEmptyEntries drops empty rows, such as one after a trailing '%', so the last
            // element is always a real row.
            string[] rankingInfo = text.Split(delimiters, System.StringSplitOptions.RemoveEmptyEntries);
            for(int i = 0; i < rankingInfo.Length; i++)
            {
                string[] splits = rankingInfo[i].Split('^');
                PlayerHallOfFameItem user = new PlayerHallOfFameItem();
                int split = 0;
                user.id = int.Parse( splits[split++] );
                user.name = splits[split++];
                user.crowns = int.Parse(splits[split++]);
                user.leagueType = int.Parse(splits[split++]);
                if(split < splits.Length)
                {
                    user.level = int.Parse(splits[split++]);
                }
                if(split < splits.Length)
                {
                    user.progress = int.Parse(splits[split++]);
                }
                if (split < splits.Length)
                {
                    user.guildEmblemId = int.Parse(splits[split++]);
                }
                if (split < splits.Length)
                {
                    user.guildName = splits[split++];
                }
                if (split < splits.Length)
                {
                    user.playerRank = splits[split++];
                }

                // The last row is excluded from this check because it is the candidate extra row.
                if (i < rankingInfo.Length - 1 && user.id == playerId)
                {
                    isPlayerInList = false;
                }

                // When the player was not among the earlier rows, a placeholder with id -1 and
                // crowns one above the last row is added before it.
                if (i == rankingInfo.Length - 1)
                {
                    if (isPlayerInList)
                    {
                        PlayerHallOfFameItem user2 = new PlayerHallOfFameItem();
                        user2.id = -1;
                        user2.guildEmblemId = -1;
                        user2.crowns = user.crowns + 1;
                        list.Add(user2);
                    }
                }
                // Earlier rows are always kept. The last row is kept only when it is the player's
                // and the player was not already listed. For rows A, B, P with P the player, the
                // result is A, B, placeholder, P. For rows A, P, P, it is A, P.
                if (i < rankingInfo.Length - 1 || (user.id == playerId && isPlayerInList))
                {
                    list.Add(user);
                }
            }
            return list;
        }
    }
    public class GuildHallOfFameItem
    {
        public int id;
        public int emblemId;
        public string name;
        public int crowns;
        public int progressCrowns;
        public int members;
        public int membersMax;
        public int warscore;
        public int progressWarscore;
        public int country;
        public int playerGuildRank;
        public int level = 1;

        /// <summary>
        /// Needs id, name, emblem and crowns; the eight later fields are optional and keep their
        /// defaults (level 1, others 0) when missing.
        /// </summary>
        public static List<GuildHallOfFameItem> listFromString(string text, int playerGuildId)
        {
            bool isPlayerInList = true;

            List<GuildHallOfFameItem> list = new List<GuildHallOfFameItem>();
            char[] delimiters = new char[] { '%' };
            string[] rankingInfo = text.Split(delimiters, System.StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < rankingInfo.Length; i++)
            {
                string[] splits = rankingInfo[i].Split('^');
                GuildHallOfFameItem user = new GuildHallOfFameItem();
                int split = 0;
                user.id = int.Parse(splits[split++]);
                user.name = splits[split++];
                user.emblemId = int.Parse(splits[split++]);
                user.crowns = int.Parse(splits[split++]);
                if (split < splits.Length)
                {
                    user.progressCrowns = int.Parse(splits[split++]);
                }
                if (split < splits.Length)
                {
                    user.members = int.Parse(splits[split++]);
                }
                if (split < splits.Length)
                {
                    user.membersMax = int.Parse(splits[split++]);
                }
                if (split < splits.Length)
                {
                    user.warscore = int.Parse(splits[split++]);
                }
                if (split < splits.Length)
                {
                    user.progressWarscore = int.Parse(splits[split++]);
                }
                if (split < splits.Length)
                {
                    user.country = int.Parse(splits[split++]);
                }
                if (split < splits.Length)
                {
                    user.level = int.Parse(splits[split++]);
                }
                if (split < splits.Length)
                {
                    // The server rank is stored one higher, so a sent 0 becomes rank 1.
                    user.playerGuildRank = int.Parse(splits[split++]) + 1;
                }

                if (i < rankingInfo.Length - 1 && user.id == playerGuildId)
                {
                    isPlayerInList = false;
                }

                if (i == rankingInfo.Length - 1)
                {
                    // Unlike the player list, the placeholder is added only when the guild's rank
                    // is not right after the rows already listed. With 10 rows, a sent rank of 10
                    // gives 11, which equals Count + 1, so no placeholder is added. A sent rank of
                    // 14 gives 15, so one is added.
                    if (isPlayerInList && user.playerGuildRank > list.Count + 1)
                    {
                        GuildHallOfFameItem user2 = new GuildHallOfFameItem();
                        user2.id = -1;
                        user2.emblemId = -1;
                        user2.crowns = user.crowns + 1;
                        user2.warscore = user.warscore + 1;
                        list.Add(user2);
                    }
                }
                // The same keep rule as the player list: earlier rows always, and the last row
                // only if it is the player's guild and that guild was not already listed.
                if (i < rankingInfo.Length - 1 || (user.id == playerGuildId && isPlayerInList))
                {
                    list.Add(user);
                }
            }
            return list;
        }
    }
}
