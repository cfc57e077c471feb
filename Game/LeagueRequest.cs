/*
 * Handles four league calls: the player list for a league, a progress change, league data, and a
 * reward claim. Each constructor overload fixes the method code and stores only that call's
 * parameters. GetRequestGETParams and OnDownloadCompleteHandler branch on that code. Every success
 * keeps the payload after the status character in ServerResponse, but only the list and data calls
 * parse it further.
 */
using System.Collections.Generic;

public class LeagueRequest : Request
{
    public const string GET_LEAGUES_LIST_METHOD = "llm";
    public const string SET_PROGRESS_DATA_METHOD = "spm";
    public const string GET_LEAGUES_DATA_METHOD = "glm";
    public const string CLAIM_LEAGUE_REWARD_SIGNATURE = "cls";

    public string ServerResponse;
    public List<LeagueItem> LeagueList;
    public LeagueInformation LeagueInfo;

    public int leagueID;
    public int playerId;
    public int difference;
    public int reward;
    public SOLNOZO.Model.Player playerData;

    /// <summary>
    /// Handlers list. Each method of a specified delegate type is called by the invocation list
    /// when the request is completed.
    /// </summary>
    public event OnLeagueDataRequestCompleteHandler RequestCompletedEvent;

    public LeagueRequest(int leagueID, OnLeagueDataRequestCompleteHandler handler)
    {
        Method = GET_LEAGUES_LIST_METHOD;
        this.leagueID = leagueID;
        RequestCompletedEvent += handler;
    }

    public LeagueRequest(int playerId, int difference, OnLeagueDataRequestCompleteHandler handler)
    {
        Method = SET_PROGRESS_DATA_METHOD;
        this.playerId = playerId;
        this.difference = difference;
        RequestCompletedEvent += handler;
    }

    /// <summary>
    /// The bool only selects this overload over the league-list constructor and is otherwise
    /// ignored.
    /// </summary>
    public LeagueRequest(int leagueID, bool filler, OnLeagueDataRequestCompleteHandler handler)
    {
        Method = GET_LEAGUES_DATA_METHOD;
        this.leagueID = leagueID;
        RequestCompletedEvent += handler;
    }

    /// <summary>
    /// The only constructor that sets playerData, so this is the path that sends a POST body; it
    /// also marks the request Essential.
    /// </summary>
    public LeagueRequest(SOLNOZO.Model.Player playerData, int reward, OnLeagueDataRequestCompleteHandler handler)
    {
        this.playerData = playerData;
        this.reward = reward;
        Method = CLAIM_LEAGUE_REWARD_SIGNATURE;
        RequestCompletedEvent += handler;
        OrderingType = Type.Essential;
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
        // Progress and claim replies are left in this raw form.
        ServerResponse = responseString.Substring(1);

        if(Method == GET_LEAGUES_LIST_METHOD)
        {
            LeagueList = LeagueItem.listFromString(ServerResponse);
        }

        if(Method == GET_LEAGUES_DATA_METHOD)
        {
            LeagueInfo = new LeagueInformation();
            // The data payload is '^'-separated with at least two integer fields, league type then
            // count.
            string[] splits = ServerResponse.Split('^');

            LeagueInfo.leagueType = int.Parse(splits[0]);
            LeagueInfo.count = int.Parse(splits[1]);
        }

        if (RequestCompletedEvent != null)
            RequestCompletedEvent(this);
    }

    public override string GetRequestGETParams()
    {
        if(Method == GET_LEAGUES_LIST_METHOD)
        {
            return "m=" + Method + "&leagueID=" + leagueID;
        }

        if (Method == SET_PROGRESS_DATA_METHOD)
        {
            return "m=" + Method + "&playerId=" + playerId + "&difference=" + difference;
        }

        if (Method == GET_LEAGUES_DATA_METHOD)
        {
            return "m=" + Method + "&leagueID=" + leagueID;
        }

        if (Method == CLAIM_LEAGUE_REWARD_SIGNATURE)
        {
            return "m=" + Method + "&reward=" + reward;
        }

        // A method code with no branch produces an empty query.
        return string.Empty;
    }


    public override string GetRequestPOSTData()
    {
        if (playerData != null)
        {
            return "data>" + playerData.SerializeToStringV01();
        }

        return null;
    }

    public class LeagueItem
    {
        public int id;
        public string name;
        public int crowns;
        public int progress;
        public int level = 1;
        public int guildEmblemId = -1;
        public string guildName = "-";

        /// <summary>
        /// Rows are '%'-separated, and RemoveEmptyEntries drops empty ones. Each row needs id,
        /// name, crowns and progress, then optional level, emblem and guild name, which default to
        /// 1, -1 and "-". Unlike the ranking lists, every row is kept and no placeholder is
        /// inserted.
        /// </summary>
        public static List<LeagueItem> listFromString(string text)
        {
            List<LeagueItem> list = new List<LeagueItem>();
            char[] delimiters = new char[] { '%' };
            string[] leagueInfo = text.Split(delimiters, System.StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < leagueInfo.Length; i++)
            {
                string[] splits = leagueInfo[i].Split('^');
                LeagueItem user = new LeagueItem();
                int split = 0;
                user.id = int.Parse(splits[split++]);
                user.name = splits[split++];
                user.crowns = int.Parse(splits[split++]);
                user.progress = int.Parse(splits[split++]);
                if (split < splits.Length)
                {
                    user.level = int.Parse(splits[split++]);
                }
                if (split < splits.Length)
                {
                    user.guildEmblemId = int.Parse(splits[split++]);
                }
                if (split < splits.Length)
                {
                    user.guildName = splits[split++];
                }
                list.Add(user);
            }
            return list;
        }
    }
    public class LeagueInformation
    {
        public int leagueType;
        public int count;
    }
}
