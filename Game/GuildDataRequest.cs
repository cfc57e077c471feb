/*
 * Builds query strings for guild-related server calls and parses their replies into public fields
 * that the completion handlers read. A constructor picks the short method code, either from an
 * Action value or from which overload is used. The caller then fills any further input fields
 * before the request is sent. GetRequestGETParams turns the method code and those fields into
 * "m=..." parameters, and GetRequestPOSTData adds a serialized player only when playerData is set.
 * OnDownloadCompleteHandler treats a reply starting with '1' as success, hands the rest to the
 * parser chosen by the same method code, and then invokes the completion handlers whether or not
 * the call succeeded. Most payloads use '%' between records, '^' between fields and '#' between
 * sections.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SOLNOZO.Model;

public class GuildDataRequest : Request
{
    #region Constants

    /// <summary>
    /// Each code is sent as the "m" parameter and compared again in OnDownloadCompleteHandler, so
    /// changing a code changes both the request sent and which parser reads its reply.
    /// </summary>
    public const string GET_GUILD_DATA_METHOD_SIGNATURE = "ggd";
    public const string GET_GUILD_LIST_METHOD_SIGNATURE = "ggl";
    public const string CREATE_GUILD_DATA_METHOD_SIGNATURE = "cgd";
    public const string UPDATE_GUILD_DATA_METHOD_SIGNATURE = "ugd";
    public const string JOIN_GUILD_METHOD_SIGNATURE = "jg";
    public const string LEAVE_GUILD_METHOD_SIGNATURE = "lg";
    public const string FIND_GUILD_METHOD_SIGNATURE = "fg";
    public const string DISBAND_GUILD_METHOD_SIGNATURE = "dg";
    public const string ACCEPT_PLAYER_METHOD_SIGNATURE = "ag";
    public const string DONATE_METHOD_SIGNATURE = "dong";
    public const string GET_GUILD_DONATION_TIMESTAMP_METHOD_SIGNATURE = "gdt";
    public const string SET_GUILD_MESSAGE = "sgm";
    public const string CREATE_GUILD_WAR = "cgw";
    public const string GET_ALL_WAR_DATA = "gaw";
    public const string GET_GUILD_WAR_DATA = "ggw";
    public const string GET_GUILD_MEMBERS_WAR_DATA = "ggmwd";
    public const string GET_GUILD_WAR_MEMBER_POINTS = "gwmp";
    public const string GET_GUILD_WAR_SINGLE_MEMBER_POINTS = "gsmp";
    public const string GET_LIST_OF_GUILD_TO_WAR_WITH = "gtw";
    public const string SET_PLAYER_PROMOTION = "spp";
    public const string GUILD_MASTER_LEAVE_GUILD_METHOD = "gmlg";
    public const string GET_SEASON_WINNERS = "gsw";
    public const string GET_GUILD_HALL_OF_FAME = "gghf";
    public const string GET_SEASON_TABLE = "gst";
    public const string GET_BUCKET_SIZE_INFO = "gls";
    public const string GET_GUILD_LOG = "gglog";
    public const string SET_GUILD_READY_FOR_WAR = "grfw";
    public const string GET_GUILD_QUEST_RANK_TABLE = "ggqrt";
    #endregion

    #region Guild find constants
    /// <summary>
    /// HandleError compares this, as a string, with the third character of a failed find reply.
    /// </summary>
    public const int FIND_GUILD_METHOD_TOO_MANY_REQUESTS_CODE = 0;
    #endregion

    #region Public fields

    public enum ErrorMessageType
    {
        None,
        TooManyRequests
    }
    /// <summary>
    /// Only HandleError sets this, to TooManyRequests, and only for a failed find; nothing here
    /// sets it back to None.
    /// </summary>
    public ErrorMessageType ErrorMessageState = ErrorMessageType.None;

    public Guild GuildData;
    public GuildWar GuildWarData;
    /// <summary>
    /// Cleared and refilled by the all-wars parse, so the same list object is kept across replies.
    /// </summary>
    public List<GuildWar> AllGuildWarsForGuild = new List<GuildWar>();
    /// <summary>
    /// ReadGuildList, ReadOpponentsList and ReadSeasonList all fill this list, and each clears it
    /// first, so its content belongs to whichever method was parsed last.
    /// </summary>
    public List<Guild> GuildList = new List<Guild>();
    public String GuildName;
    public int EmblemId;
    public int MaxMemberCount;
    public int MinCrowns;
    public Boolean PrivateGuild;
    public int PreviousCountry;
    public int Country;
    public Boolean ApplyPrivateGuildsFilter;
    public Boolean WarParticipation;
    public int donationType;
    public long donationValue;
    public int donationLevel;
    public Player playerData;
    public int playerCrowns;
    public int GuildId;
    public int PlayerId;
    public int StartIndex;
    public int Number;
    public string timeOfNextDonation;
    public string message;
    
    public bool searchForWar;
    public int guildReadyForWarStatus;
    public SearchGuildResponse searchForGuildResponse;
    public string guildSizeDonationTimestamp;
    public string guildWarsDonationTimestamp;
    public string donationSizeDonationTimestamp;
    public int warId;
    public int gid1;
    public int gid2;
    public int crowns1; 
    public int crowns2;
    public int bucketFactor1; 
    public int bucketFactor2;
    public SOLNOZO.Helpers.IntProtected playerScore;
    public GuildCreationResult guildCreateResult;
    public int guildSizeInBucketForSeason;
    /// <summary>
    /// The numeric values match the strings that the guild list and find queries send as
    /// privateGuild: -1, 0 or 1.
    /// </summary>
    public enum PrivateGuildsFilter
    {
        All = -1,
        NotPrivate = 0,
        Private = 1
    }

    public class MemberPoints
    {
        /// <summary>
        /// The server does not send finalScore; DeserializeMemberPoints computes it as attackScore
        /// plus defenseScore.
        /// </summary>
        public int id, attackScore, defenseScore, finalScore;
        public string username;
        public int compassesLeft, compassesAll;
    }
    public List<MemberPoints> membersPoints;

    public class GuildMemberWithWarData
    {
        public WarData War { get; set; }
        public string Name { get; set; }
        public int Level { get; set; }
        public int ID { get; set; }
        public int[] MaxPointsToGet { get; set; }
        public int CurrentDifficulty { get; set; }
        int currentDifficulty = 3;
    }
    public List<GuildMemberWithWarData> membersWarData;
    public int singleMemberPoints;

    /// <summary>
    /// One guild's line of the expedition (guild quest) ranking.
    /// </summary>
    public class ExpeditionRecord
    {
        public int GuildID { get; set; }
        public string Name { get; set; }
        public int EmblemId { get; set; }
        public int Rank { get; set; }
        public int Difficulty { get; set; }
        public int Time { get; set; }

        /// <summary>
        /// Reads '%'-separated records of '^'-separated fields: guild id, name, emblem, rank,
        /// difficulty and time in seconds.
        /// </summary>
        public static List<ExpeditionRecord> listFromString(string text)
        {
            List<ExpeditionRecord> list = new List<ExpeditionRecord>();
            // RemoveEmptyEntries drops empty records, so an empty text or a trailing '%' adds
            // nothing. Each record needs six fields with numeric values where parsed, or indexing
            // or int.Parse throws. Example: "12^Alpha^3^1^2^95%" gives one record: guild 12, name
            // Alpha, emblem 3, rank 1, difficulty 2, time 95.
            foreach (string entry in text.Split(new char[] { '%' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] fields = entry.Split('^');
                int i = 0;
                ExpeditionRecord record = new ExpeditionRecord();
                record.GuildID = int.Parse(fields[i++]);
                record.Name = fields[i++];
                record.EmblemId = int.Parse(fields[i++]);
                record.Rank = int.Parse(fields[i++]);
                record.Difficulty = int.Parse(fields[i++]);
                record.Time = int.Parse(fields[i++]);
                list.Add(record);
            }
            return list;
        }
    }
    /// <summary>
    /// Filled from the second '#' section of the quest rank table reply.
    /// </summary>
    public List<ExpeditionRecord> ExpeditionRanking;

    /// <summary>
    /// A guild that can be fought in a guild war, read from '%'-separated entries of
    /// '^'-separated fields: emblem, id, name, score, current war id, protection end, cooldown end
    /// and current enemy's name (the order Guild.FromStringForSeason reads).
    /// </summary>
    public class GuildForWarItem
    {
        public int emblemId;
        public int id;
        public string name;
        public int score;
        public int currentWarId;
        public DateTime protectionEnd;
        public DateTime cooldonwEnd;
        public string currentWarEnemyName;

        /// <summary>
        /// Works like the expedition parser, with empty records dropped. It needs eight fields per
        /// record, and the two dates are read by WorldStats.ParseDateTime. A record with fewer
        /// fields throws at the index that is missing.
        /// </summary>
        public static List<GuildForWarItem> listFromString(string text)
        {
            List<GuildForWarItem> list = new List<GuildForWarItem>();
            foreach (string entry in text.Split(new char[] { '%' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] fields = entry.Split('^');
                int i = 0;
                GuildForWarItem item = new GuildForWarItem();
                item.emblemId = int.Parse(fields[i++]);
                item.id = int.Parse(fields[i++]);
                item.name = fields[i++];
                item.score = int.Parse(fields[i++]);
                item.currentWarId = int.Parse(fields[i++]);
                item.protectionEnd = WorldStats.ParseDateTime(fields[i++]);
                item.cooldonwEnd = WorldStats.ParseDateTime(fields[i++]);
                item.currentWarEnemyName = fields[i++];
                list.Add(item);
            }
            return list;
        }
    }

    #endregion Public fields
    public string ServerResponse;
    public int promotion;

    #region Private fields

    /// <summary>
    /// A multicast delegate fed by every constructor and by RequestCompletedEvent. It is invoked
    /// once, at the end of OnDownloadCompleteHandler.
    /// </summary>
    private OnGuildDataRequestCompleteHandler m_OnComplete;

    #endregion Private fields

/// <summary>
/// One hall of fame member: id, username and honour level, plus two nested values that
/// GuildMemberListHoF parsers build from the fourth and fifth fields.
/// </summary>
public class MemberForHoFItem
{

    public int id;
    public string username;
    public int honourLevel;
    public GuildMemberListHoF HoFList;
    public GuildMemberListHoF.GuildSeasonHoF guildSeasonHoF; 
    /// <summary>
    /// Empty records are dropped. Each record must have at least five '^' fields, so the nested
    /// hall of fame strings can contain neither '^' nor '%' without shifting the fields.
    /// </summary>
    public static List<MemberForHoFItem> listFromString(string text)
    {
        char[] spliter = { '%' };
        string[] pieces = text.Split(spliter, StringSplitOptions.RemoveEmptyEntries);

        List<MemberForHoFItem> list = new List<MemberForHoFItem>();
        foreach (string str in pieces)
        {
            string[] localPieces = str.Split('^');
            MemberForHoFItem item = new MemberForHoFItem();
            int localPieceCounter = 0 ;
            item.id = Int32.Parse(localPieces[localPieceCounter++]);
            item.username = localPieces[localPieceCounter++];
            item.honourLevel = Int32.Parse(localPieces[localPieceCounter++]);
            item.HoFList = GuildMemberListHoF.FromString(localPieces[localPieceCounter++]);
            item.guildSeasonHoF = GuildMemberListHoF.GuildSeasonHoF.FromString(localPieces[localPieceCounter++]);
            list.Add(item);
        }
        return list;
    }
}

/// <summary>
/// Replaced on each successful hall of fame reply.
/// </summary>
public List<MemberForHoFItem> membersForHallOfFameList;



/// <summary>
/// The season table query reads this as input. The first '#' section of a quest rank table reply
/// overwrites it as output.
/// </summary>
public short bucketID;

    #region Constructors

    /// <summary>
    /// Maps an Action to its method code. The input fields that GetRequestGETParams reads, such as
    /// GuildId, PlayerId or warId, must be set on the object after construction and before sending.
    /// </summary>
    public GuildDataRequest(GuildDataRequest.Action action, OnGuildDataRequestCompleteHandler handler)
    {
        switch (action)
        {
            case GuildDataRequest.Action.GetData:
                Method = GET_GUILD_DATA_METHOD_SIGNATURE;
                break;
            case GuildDataRequest.Action.GetList:
                Method = GET_GUILD_LIST_METHOD_SIGNATURE;
                break;
            case GuildDataRequest.Action.Create:
                Method = CREATE_GUILD_DATA_METHOD_SIGNATURE;
                break;
            case GuildDataRequest.Action.Update:
                Method = UPDATE_GUILD_DATA_METHOD_SIGNATURE;
                break;
            case GuildDataRequest.Action.Join:
                Method = JOIN_GUILD_METHOD_SIGNATURE;
                break;
            case GuildDataRequest.Action.Leave:
                Method = LEAVE_GUILD_METHOD_SIGNATURE;
                break;
            case GuildDataRequest.Action.Find:
                Method = FIND_GUILD_METHOD_SIGNATURE;
                break;
            case GuildDataRequest.Action.Disband:
                Method = DISBAND_GUILD_METHOD_SIGNATURE;
                break;
            case GuildDataRequest.Action.Accept:
                Method = ACCEPT_PLAYER_METHOD_SIGNATURE;
                break;
            case GuildDataRequest.Action.DonationTimestamps:
                Method = GET_GUILD_DONATION_TIMESTAMP_METHOD_SIGNATURE;
                break;
            case GuildDataRequest.Action.CreateWar:
                Method = CREATE_GUILD_WAR;
                break;
            case GuildDataRequest.Action.GetWar:
                Method = GET_GUILD_WAR_DATA;
                break;
            case GuildDataRequest.Action.GetGuildMemberWarData:
                Method = GET_GUILD_MEMBERS_WAR_DATA;
                break;
            case GuildDataRequest.Action.GetGuildWarMemberPoints:
                Method = GET_GUILD_WAR_MEMBER_POINTS;
                break;
            case GuildDataRequest.Action.GetGuildWarSingleMemberPoints:
                Method = GET_GUILD_WAR_SINGLE_MEMBER_POINTS;
                break;
            case GuildDataRequest.Action.Promote:
                Method = SET_PLAYER_PROMOTION;
                break;
            case GuildDataRequest.Action.GuildMasterLeave:
                Method = GUILD_MASTER_LEAVE_GUILD_METHOD;
                break;
            case GuildDataRequest.Action.GetSeasonWinners:
                Method = GET_SEASON_WINNERS;
                break;
            case GuildDataRequest.Action.GetSeasonTable:
                Method = GET_SEASON_TABLE;
                break;
            case GuildDataRequest.Action.GetBucketList:
                Method = GET_BUCKET_SIZE_INFO;
                break;
            case GuildDataRequest.Action.GetAllWars:
                Method = GET_ALL_WAR_DATA;
                break;
            case GuildDataRequest.Action.GetGuildLog:
                Method = GET_GUILD_LOG;
                break;
            case GuildDataRequest.Action.GetQuestRankTable:
                Method = GET_GUILD_QUEST_RANK_TABLE;
                break;
        }
        // The handler is added rather than assigned, so handlers added later through
        // RequestCompletedEvent run alongside it.
        this.m_OnComplete += handler;
    }

    /// <summary>
    /// Only this constructor stores playerData, which makes GetRequestPOSTData send the serialized
    /// player. It also gives the donation the Essential ordering type.
    /// </summary>
    public GuildDataRequest(SOLNOZO.Model.Player playerData, int guildId, int donationType, long donationValue, int donationLevel, OnGuildDataRequestCompleteHandler handler)
    {
        this.Method = GuildDataRequest.DONATE_METHOD_SIGNATURE;
        this.playerData = playerData;
        this.GuildId = guildId;
        this.donationType = donationType;
        this.donationValue = donationValue;
        this.donationLevel = donationLevel;

        this.m_OnComplete += handler;

        this.OrderingType = Type.Essential;
    }

    /// <summary>
    /// The 3-argument overloads differ only in the type of the second argument: string gives the
    /// guild message, bool the war opponent search, and int the ready-for-war status. The
    /// 2-argument form gives the hall of fame.
    /// </summary>
    public GuildDataRequest(int guildId, string message, OnGuildDataRequestCompleteHandler handler)
    {
        this.Method = GuildDataRequest.SET_GUILD_MESSAGE;
        this.GuildId = guildId;
        this.message = message;

        this.m_OnComplete += handler;
    }

    public GuildDataRequest(int guildId, bool search, OnGuildDataRequestCompleteHandler handler)
    {
        this.Method = GET_LIST_OF_GUILD_TO_WAR_WITH;
        this.GuildId = guildId;
        this.searchForWar = search;
        this.m_OnComplete += handler;
    }

    public GuildDataRequest(int guildId, OnGuildDataRequestCompleteHandler handler)
    {
        this.Method = GET_GUILD_HALL_OF_FAME;
        this.GuildId = guildId;
        this.m_OnComplete += handler;
    }

    public GuildDataRequest(int guildId, int status, OnGuildDataRequestCompleteHandler handler)
    {
        this.Method = SET_GUILD_READY_FOR_WAR;
        this.GuildId = guildId;
        this.guildReadyForWarStatus = status;
        this.m_OnComplete += handler;
    }
        #endregion Constructors

    /// <summary>
    /// Adding or removing here goes to the same delegate as the constructor's handler.
    /// </summary>
    public event OnGuildDataRequestCompleteHandler RequestCompletedEvent
    {
        add
        {
            this.m_OnComplete += value;
        }
        remove
        {
            this.m_OnComplete -= value;
        }
    }

    /// <summary>
    /// Declared with new, so calls made through this type, such as the one in
    /// OnDownloadCompleteHandler, reach it, while code in the base class calling HandleError
    /// reaches only the base version. For a find request whose error reply is longer than two
    /// characters, the third character is checked; for example, "xy0" sets TooManyRequests. The
    /// base handling runs in every case.
    /// </summary>
    protected new void HandleError(string response)
    {
        if (this.Method == GuildDataRequest.FIND_GUILD_METHOD_SIGNATURE
            && response != null
            && response.Length > 2)
        {
            string code = response.Substring(2, 1);
            if (code == FIND_GUILD_METHOD_TOO_MANY_REQUESTS_CODE.ToString())
            {
                this.ErrorMessageState = ErrorMessageType.TooManyRequests;
            }
        }
        base.HandleError(response);
    }

    #region Overriding

    /// <summary>
    /// Handle the response from the server
    /// </summary>
    /// <param name="req"></param>
    public override void OnDownloadCompleteHandler(HTTPProtocol req)
    {
        String result = req.GetStringResponse();
        // The status character is stripped before the check. A null or empty reply yields an empty
        // payload and takes the error branch.
        String responseWithoutFirstOption = String.IsNullOrEmpty(result) ? String.Empty : result.Substring(1);
        if (String.IsNullOrEmpty(result)
            || (result[0] != '1'))
        {
            this.HandleError(result);
        }
        else
        {
            // Result is set before parsing. If a parser throws, the exception leaves this method
            // before the handlers run.
            this.Result = ResultType.Success;

            if (this.Method == GuildDataRequest.GET_GUILD_DATA_METHOD_SIGNATURE)
            {
                this.GuildData = Guild.FromStringV01(responseWithoutFirstOption);
            }
            else if (this.Method == GuildDataRequest.FIND_GUILD_METHOD_SIGNATURE)
            {
                ReadGuildList(responseWithoutFirstOption);
            }
            else if (this.Method == GuildDataRequest.CREATE_GUILD_DATA_METHOD_SIGNATURE)
            {
                this.GuildId = int.Parse(responseWithoutFirstOption);
            }
            else if (this.Method == GuildDataRequest.GET_GUILD_LIST_METHOD_SIGNATURE)
            {
                ReadGuildList(responseWithoutFirstOption);
            }
            else if (this.Method == GuildDataRequest.JOIN_GUILD_METHOD_SIGNATURE
                || this.Method == GuildDataRequest.LEAVE_GUILD_METHOD_SIGNATURE
                || this.Method == GuildDataRequest.DISBAND_GUILD_METHOD_SIGNATURE
                || this.Method == GuildDataRequest.SET_PLAYER_PROMOTION)
            {
            }
            else if (this.Method == GuildDataRequest.DONATE_METHOD_SIGNATURE)
            {
                // Stored as the raw payload string, unparsed.
                this.timeOfNextDonation = responseWithoutFirstOption;
            }
            else if (this.Method == GuildDataRequest.GET_GUILD_DONATION_TIMESTAMP_METHOD_SIGNATURE)
            {
                // Three '^' fields in fixed order, stored as raw strings: guild size, guild wars
                // and donation size timestamps. A reply with fewer fields throws at the missing
                // index.
                string[] times = responseWithoutFirstOption.Split('^');
                this.guildSizeDonationTimestamp = times[0];
                this.guildWarsDonationTimestamp = times[1];
                this.donationSizeDonationTimestamp = times[2];
            }
            else if (this.Method == GuildDataRequest.CREATE_GUILD_WAR)
            {
                // Only the first character is cast. For example, payload "3" gives YouAreAtWar,
                // the fourth value of GuildCreationResult. A two-digit code would be read as its
                // first digit only.
                this.guildCreateResult = (GuildCreationResult)int.Parse(responseWithoutFirstOption.Substring(0, 1));
            }
            else if (this.Method == GuildDataRequest.GET_GUILD_WAR_DATA)
            {
                // The first '^' field is the war, parsed together with this request's GuildId. The
                // second is the player's score, wrapped in IntProtected.
                string[] guildData = responseWithoutFirstOption.Split('^');
                this.GuildWarData = GuildWar.FromStringV01(guildData[0], GuildId);
                this.playerScore = new SOLNOZO.Helpers.IntProtected(int.Parse(guildData[1]));
            }
            else if (this.Method == GuildDataRequest.GET_GUILD_MEMBERS_WAR_DATA)
            {
                DeserializeMemberWarData(responseWithoutFirstOption);
            }
            else if (this.Method == GuildDataRequest.GET_GUILD_WAR_MEMBER_POINTS)
            {
                DeserializeMemberPoints(responseWithoutFirstOption);
            }
            else if (this.Method == GuildDataRequest.GET_GUILD_WAR_SINGLE_MEMBER_POINTS)
            {
                this.singleMemberPoints = int.Parse(responseWithoutFirstOption);
            }
            else if (Method == GET_SEASON_WINNERS)
            {
                ReadSeasonRewards(responseWithoutFirstOption);
            }
            else if (this.Method == GuildDataRequest.GET_LIST_OF_GUILD_TO_WAR_WITH)
            {
                // The first character is cast to SearchGuildResponse. Only GuildsListReceived (0)
                // carries more. The rest splits on '|' into place in bucket, search expiry time
                // and the opponent list. The float is parsed with the invariant culture, so "0.25"
                // reads the same in every locale.
                this.searchForGuildResponse = (SearchGuildResponse)int.Parse(responseWithoutFirstOption.Substring(0, 1));
                if (this.searchForGuildResponse == SearchGuildResponse.GuildsListReceived)
                {
                    string[] timePieces = responseWithoutFirstOption.Substring(1).Split('|');
                    this.guildPlaceInBucketSize = float.Parse(timePieces[0], CultureInfo.InvariantCulture);
                    this.guildsWarSearchExpTime = WorldStats.ParseDateTime(timePieces[1]);
                    ReadOpponentsList(timePieces[2]);
                }
            }
            else if (this.Method == GuildDataRequest.GET_GUILD_HALL_OF_FAME)
            {
                this.membersForHallOfFameList = MemberForHoFItem.listFromString(responseWithoutFirstOption);
            }
            else if (this.Method == GuildDataRequest.GET_SEASON_TABLE)
            {
                // Only the first '#' section is read; any later sections are ignored.
                string[] pieces = responseWithoutFirstOption.Split('#');
                ReadSeasonList(pieces[0]);
            }
            else if(Method == GET_ALL_WAR_DATA)
            {
                // Each '#' section is one war, and only its first '^' field is parsed. An empty
                // payload still produces one empty section, which is passed to
                // GuildWar.FromStringV01.
                this.AllGuildWarsForGuild.Clear();
                String[] dataForWars = responseWithoutFirstOption.Split('#');
                foreach (var warString in dataForWars)
                {
                    String[] guildWarsData = warString.Split('^');
                    GuildWar wardata = GuildWar.FromStringV01(guildWarsData[0], GuildId);
                    this.AllGuildWarsForGuild.Add(wardata);
                }
            }
            else if(Method == GET_BUCKET_SIZE_INFO)
            {
                ReadGuildBuckets(responseWithoutFirstOption);
            }
            else if (Method == GET_GUILD_LOG)
            {
                this.guildLog = GuildLog.FromString(responseWithoutFirstOption);
            }
            else if (Method == GET_GUILD_QUEST_RANK_TABLE)
            {
                // The bucket id comes first, then the ranking. A payload without '#' throws at
                // pieces[1].
                string[] pieces = responseWithoutFirstOption.Split('#');
                this.bucketID = short.Parse(pieces[0]);
                this.ExpeditionRanking = ExpeditionRecord.listFromString(pieces[1]);
            }
        }
        // This runs after both the success and error branches, so subscribers must check Result
        // before trusting the parsed fields.
        if (this.m_OnComplete != null)
        {
            this.m_OnComplete(this);
        }
    }

    /// <summary>
    /// Replaces membersWarData. Empty records and records with fewer than seven fields are skipped.
    /// Field 0 is the id, fields 1 to 4 build WarData with an empty string first, field 5 is the
    /// name and field 6 the level.
    /// </summary>
    private void DeserializeMemberWarData(string response)
    {
        membersWarData = new List<GuildMemberWithWarData>();
        String[] datasForPlayers = response.Split('%');
        for (int playerCount = 0; playerCount < datasForPlayers.Length; playerCount++)
        {
            if (datasForPlayers[playerCount].Length > 0)
            {
                string[] playerData = datasForPlayers[playerCount].Split('^');
                if (playerData.Length > 6)
                {
                    GuildMemberWithWarData member = new GuildMemberWithWarData();
                    member.ID = int.Parse(playerData[0]);
                    member.War = new WarData(string.Empty, int.Parse(playerData[1]), int.Parse(playerData[2]), int.Parse(playerData[3]), int.Parse(playerData[4]));
                    member.Name = playerData[5];
                    member.Level = int.Parse(playerData[6]);
                    membersWarData.Add(member);
                }
            }
        }
    }

    private void DeserializeMemberPoints(string response)
    {
        // Records with at least three fields are kept. A parse or index error on any field is
        // logged, and the member is still added with what was read up to that point; for example,
        // a missing fifth field leaves both compass counts at 0. Example: "7^120^80^Ann^2;5" gives
        // finalScore 200, compassesLeft 2 and compassesAll 5.
        membersPoints = new List<GuildDataRequest.MemberPoints>();
        String[] datasForPlayers = response.Split('%');
        for (int playerCount = 0; playerCount < datasForPlayers.Length; playerCount++)
        {
            if (datasForPlayers[playerCount].Length > 0)
            {
                string[] playerData = datasForPlayers[playerCount].Split('^');
                if (playerData.Length > 2)
                {
                    MemberPoints member = new MemberPoints();
                    try
                    {
                        member.id = int.Parse(playerData[0]);
                        member.attackScore = int.Parse(playerData[1]);
                        member.defenseScore = int.Parse(playerData[2]);
                        member.finalScore = member.attackScore + member.defenseScore;
                        member.username = playerData[3];
                        member.compassesLeft = int.Parse(playerData[4].Split(';')[0]);
                        member.compassesAll = int.Parse(playerData[4].Split(';')[1]);
                    }
                    catch (System.Exception exp)
                    { UnityEngine.Debug.LogError(exp); }
                    membersPoints.Add(member);
                }
            }
        }
    }

    /// <summary>
    /// Each non-empty '%' record becomes one Guild through Guild.FromStringV01. The list is then
    /// sorted by the comparison below.
    /// </summary>
    private void ReadGuildList(String response)
    {
        this.GuildList.Clear();
        String[] guildsData = response.Split('%');
        for (int guildCount = 0; guildCount < guildsData.Length; guildCount++)
        {
            if (guildsData[guildCount].Length > 0)
            {
                this.GuildList.Add(Guild.FromStringV01(guildsData[guildCount]));
            }
        }
        // Larger MaxMemberCount comes first; ties put the guild with fewer free slots first.
        // Example: A (30 max, 10 members), B (30 max, 25 members) and C (20 max) sort as B, A, C.
        this.GuildList.Sort(delegate(Guild g1, Guild g2)
        {
            int result = g1.MaxMemberCount.CompareTo(g2.MaxMemberCount) * -1;
            if (result == 0)
            {
                return (g1.MaxMemberCount - g1.MembersCount).CompareTo(g2.MaxMemberCount - g2.MembersCount);
            }
            return result;
        });
    }

    /// <summary>
    /// Opponent records for a war search, with empty ones dropped, each parsed by
    /// Guild.FromStringForWar into the shared GuildList.
    /// </summary>
    private void ReadOpponentsList(string response)
    {
        this.GuildList.Clear();
        char[] dataForOneOpponentSpliter = new char[] { '%' };
        string[] dataForOpponents = response.Split(dataForOneOpponentSpliter, StringSplitOptions.RemoveEmptyEntries);
        for (int opponentCount = 0; opponentCount < dataForOpponents.Length; ++opponentCount)
        {
            GuildList.Add(Guild.FromStringForWar(dataForOpponents[opponentCount]));
        }
    }
    

    /// <summary>
    /// The same pattern for the season table, using Guild.FromStringForSeason.
    /// </summary>
    private void ReadSeasonList(string response)
    {
        this.GuildList.Clear();
        char[] dataForOneOpponentSpliter = new char[] { '%' };
        string[] dataForOpponents = response.Split(dataForOneOpponentSpliter, StringSplitOptions.RemoveEmptyEntries);
        for (int opponentCount = 0; opponentCount < dataForOpponents.Length; ++opponentCount)
        {
            GuildList.Add(Guild.FromStringForSeason(dataForOpponents[opponentCount]));
        }
    }
    /// <summary>
    /// set reward name for guild
    /// </summary>
    /// <param name="response"></param>
    private void ReadSeasonRewards( String response)
    {
        // A payload shorter than five characters leaves SeasonRewardValues unchanged. Otherwise
        // its first character is skipped and the rest split on '#'; for example, "x10#20" gives
        // ["10", "20"].
        if (response == null || response == string.Empty || response.Length < 5)
        {
            return;
        }
        char[] delimeter = { '#' };
        this.SeasonRewardValues = response.Substring(1).Split(delimeter);
    }
    /// <summary>
    /// Starts as an empty array, so readers see no rewards rather than null before a parse.
    /// </summary>
    public string[] SeasonRewardValues = new string[]{};

    public class GuildBucketData
    {
        public GuildBucketData() { }
        public int ID { get; set; }
        public int SubnameIndex { get; set; }
        public int Size { get; set; }
    }

    /// <summary>
    /// Null until a non-empty bucket reply, and then replaced as a whole. It is keyed by the second
    /// field of each record.
    /// </summary>
    public Dictionary<int, List<GuildBucketData>> guildBucketData;

    /// <summary>
    /// Set only by a successful war opponent search, together with guildPlaceInBucketSize.
    /// </summary>
    public DateTime guildsWarSearchExpTime;
    public float guildPlaceInBucketSize;
    /// <summary>
    /// Records with fewer than four '^' fields are skipped. Example: "5^2^7^40" is stored under key
    /// 2 as ID 5, SubnameIndex 7, Size 40. Records sharing a key are appended to the same list in
    /// reply order.
    /// </summary>
    private void ReadGuildBuckets( string response)
    {
        if (String.IsNullOrEmpty(response))
        {
            return;
        }
        Char delimeter = '%';
        Char okruginkaDelim = '^';

        String[] components = response.Split(delimeter);
        this.guildBucketData = new Dictionary<int, List<GuildBucketData>>();
        for (int i = 0; i < components.Length; ++i)
        {
            string[] secondParams = components[i].Split(okruginkaDelim);
            if (secondParams.Length > 3)
            {
                GuildBucketData bucketData = new GuildBucketData();
                bucketData.ID = WorldStats.ParseInt(secondParams[0]);
                bucketData.SubnameIndex = WorldStats.ParseInt(secondParams[2]);
                bucketData.Size = WorldStats.ParseInt(secondParams[3]);
                int subnameIndex = WorldStats.ParseInt(secondParams[1]);
                if (!this.guildBucketData.ContainsKey(subnameIndex))
                {
                    guildBucketData[subnameIndex] = new List<GuildBucketData>();
                }
                this.guildBucketData[subnameIndex].Add(bucketData);
            }
        }
    }
    /// <summary>
    /// Read by the first constructor. SetReadyForWarStatus has no case there; the status request is
    /// made with the (guildId, status, handler) constructor.
    /// </summary>
    public enum Action
    {
        GetData,
        GetList,
        Create,
        Update,
        Join,
        Leave,
        Find,
        Disband,
        Accept,
        DonationTimestamps,
        CreateWar,
        GetWar,
        GetGuildMemberWarData,
        GetGuildWarMemberPoints,
        GetGuildWarSingleMemberPoints,
        Promote,
        GuildMasterLeave,
        GetSeasonWinners,
        GetSeasonTable,
        GetBucketList,
        GetAllWars,
        SetReadyForWarStatus,
        GetGuildLog,
        GetQuestRankTable
    }

    /// <summary>
    /// The order matters because the reply's first digit is cast to this type: 0 is
    /// GuildsListReceived and 4 is NoGuildsFound.
    /// </summary>
    public enum SearchGuildResponse
    {
        GuildsListReceived, WarGuildListEmpty, SearchInProgress, YourGuildIsAtWar, NoGuildsFound
    }

    /// <summary>
    /// The order matters because the first digit of a create-war reply is cast to this type: 0 is
    /// Success and 7 is YouGuildHasProtection.
    /// </summary>
    public enum GuildCreationResult
    {
        Success,
        ErrorGettingGuildData,
        OpponentInvalid,
        YouAreAtWar,
        OpponentIsAtWar,
        YourGuildIsOnCooldown,
        ThereIsAWarsLock,
        YouGuildHasProtection
    }

    /// <summary>
    /// Picks a branch by Method and appends the fields by string concatenation, with booleans sent
    /// as "0" or "1". A method with no branch, such as update's counterpart codes not listed here,
    /// yields an empty string.
    /// </summary>
    public override string GetRequestGETParams()
    {
        if (this.Method == GuildDataRequest.GET_GUILD_DATA_METHOD_SIGNATURE)
        {
            return "m=" + GuildDataRequest.GET_GUILD_DATA_METHOD_SIGNATURE
                + "&guildId=" + this.GuildId;
        }

        if (this.Method == GuildDataRequest.GET_GUILD_LIST_METHOD_SIGNATURE)
        {
            // privateGuild has three states: filter off gives "-1", filter on and not private
            // gives "0", otherwise "1". The find query uses the same rule.
            return "m=" + GuildDataRequest.GET_GUILD_LIST_METHOD_SIGNATURE
                + "&start=" + this.StartIndex
                + "&number=" + this.Number
                + "&crowns=" + this.playerCrowns
                + "&privateGuild=" + (!this.ApplyPrivateGuildsFilter ? "-1" : !this.PrivateGuild ? "0" : "1");
        }

        if (this.Method == GuildDataRequest.UPDATE_GUILD_DATA_METHOD_SIGNATURE)
        {
            return "m=" + GuildDataRequest.UPDATE_GUILD_DATA_METHOD_SIGNATURE
                + "&guildName=" + this.GuildName
                + "&guildId=" + this.GuildId
                + "&emblemId=" + this.EmblemId
                + "&wars=" + (!this.WarParticipation ? "0" : "1")
                + "&minCrowns=" + this.MinCrowns
                + "&privateGuild=" + (!this.PrivateGuild ? "0" : "1")
                + "&previousCountry=" + this.PreviousCountry
                + "&country=" + this.Country;
        }

        if (this.Method == GuildDataRequest.DONATE_METHOD_SIGNATURE)
        {
            return "m=" + GuildDataRequest.DONATE_METHOD_SIGNATURE
                + "&guildId=" + this.GuildId
                + "&donationtType=" + this.donationType
                + "&donationValue=" + this.donationValue
                + "&donationLevel=" + this.donationLevel;
        }

        if (this.Method == GuildDataRequest.JOIN_GUILD_METHOD_SIGNATURE)
        {
            return "m=" + GuildDataRequest.JOIN_GUILD_METHOD_SIGNATURE
                 + "&guildId=" + this.GuildId;
        }

        // Leave, accept and guild master leave share one parameter shape: playerId and guildId.
        if (this.Method == GuildDataRequest.LEAVE_GUILD_METHOD_SIGNATURE
            || this.Method == GuildDataRequest.ACCEPT_PLAYER_METHOD_SIGNATURE
            || this.Method == GuildDataRequest.GUILD_MASTER_LEAVE_GUILD_METHOD)
        {
            return "m=" + this.Method
                 + "&playerId=" + this.PlayerId
                 + "&guildId=" + this.GuildId;
        }

        if (this.Method == GuildDataRequest.CREATE_GUILD_DATA_METHOD_SIGNATURE)
        {
            return "m=" + GuildDataRequest.CREATE_GUILD_DATA_METHOD_SIGNATURE
                + "&guildName=" + this.GuildName
                + "&emblemId=" + this.EmblemId
                + "&minCrowns=" + this.MinCrowns
                + "&privateGuild=" + (!this.PrivateGuild ? "0" : "1")
                + "&country=" + this.Country;
        }

        if (this.Method == GuildDataRequest.FIND_GUILD_METHOD_SIGNATURE)
        {
            return "m=" + GuildDataRequest.FIND_GUILD_METHOD_SIGNATURE
                + "&guildName=" + this.GuildName
                + "&privateGuild=" + (!this.ApplyPrivateGuildsFilter ? "-1" : !this.PrivateGuild ? "0" : "1");
        }

        // Disband and hall of fame both send only the guildId.
        if (this.Method == GuildDataRequest.DISBAND_GUILD_METHOD_SIGNATURE
            || this.Method == GET_GUILD_HALL_OF_FAME)
        {
            return "m=" + this.Method
                + "&guildId=" + this.GuildId;
        }

        if (this.Method == GuildDataRequest.SET_GUILD_MESSAGE)
        {
            return "m=" + GuildDataRequest.SET_GUILD_MESSAGE
                + "&guildId=" + this.GuildId
                + "&message=" + this.message;
        }

        if (this.Method == GuildDataRequest.GET_GUILD_DONATION_TIMESTAMP_METHOD_SIGNATURE)
        {
            return "m=" + GuildDataRequest.GET_GUILD_DONATION_TIMESTAMP_METHOD_SIGNATURE;
        }

        if (this.Method == GuildDataRequest.CREATE_GUILD_WAR)
        {
            return "m=" + GuildDataRequest.CREATE_GUILD_WAR
            + "&gid1=" + gid1
            + "&gid2=" + gid2;
        }

        if (this.Method == GuildDataRequest.GET_GUILD_WAR_DATA)
        {
            return "m=" + GuildDataRequest.GET_GUILD_WAR_DATA
                + "&guildId=" + this.GuildId
                + "&warId=" + this.warId;
        }

        if (this.Method == GuildDataRequest.GET_GUILD_MEMBERS_WAR_DATA)
        {
            return "m=" + GuildDataRequest.GET_GUILD_MEMBERS_WAR_DATA
                + "&guildId=" + this.GuildId;
        }

        if (this.Method == GuildDataRequest.GET_GUILD_WAR_MEMBER_POINTS)
        {
            return "m=" + GuildDataRequest.GET_GUILD_WAR_MEMBER_POINTS
                + "&guildId=" + this.GuildId
                + "&warId=" + this.warId;
        }

        if (this.Method == GuildDataRequest.GET_GUILD_WAR_SINGLE_MEMBER_POINTS)
        {
            return "m=" + GuildDataRequest.GET_GUILD_WAR_SINGLE_MEMBER_POINTS
                + "&guildId=" + this.GuildId
                + "&warId=" + this.warId
                + "&playerId=" + this.PlayerId;
        }

        if (this.Method == GET_LIST_OF_GUILD_TO_WAR_WITH)
        {
            return "m=" + GuildDataRequest.GET_LIST_OF_GUILD_TO_WAR_WITH
                + "&guildID=" + this.GuildId
                + "&search=" + (!this.searchForWar ? "0" : "1");
        }

        if (this.Method == GuildDataRequest.SET_PLAYER_PROMOTION)
        {
            return "m=" + GuildDataRequest.SET_PLAYER_PROMOTION
                + "&playerId=" + this.PlayerId
                + "&promotion=" + this.promotion
                + "&guildId=" + this.GuildId;
        }

        if (Method == GET_SEASON_WINNERS)
        {
            return "m=" + Method + "&gid="
                + this.GuildId;
        }
        if (Method == GET_SEASON_TABLE)
        {
            return "m=" + Method + "&bucketId="
                + this.bucketID;
        }
        // Bucket info and the quest rank table need no parameter besides the method.
        if (Method == GET_BUCKET_SIZE_INFO || Method == GET_GUILD_QUEST_RANK_TABLE)
        {
            return "m=" + Method;
        }
        if (this.Method == GuildDataRequest.GET_ALL_WAR_DATA)
        {
            return "m=" + GuildDataRequest.GET_ALL_WAR_DATA + "&guildId=" + this.GuildId;
        }
        if (this.Method == GuildDataRequest.SET_GUILD_READY_FOR_WAR)
        {
            return "m=" + GuildDataRequest.SET_GUILD_READY_FOR_WAR + "&guildID=" + this.GuildId + "&status=" + this.guildReadyForWarStatus;
        }
        if (Method == GET_GUILD_LOG)
        {
            return "m=" + Method;
        }
        return String.Empty;
    }

    public GuildLog guildLog;

    /// <summary>
    /// The body is sent only when playerData is set, prefixed with "data&gt;"; otherwise null.
    /// </summary>
    public override string GetRequestPOSTData()
    {
        if (this.playerData != null)
        {
            String data = "data>" + this.playerData.SerializeToStringV01();
            return data;
        }
        return null;
    }

    #endregion
}
