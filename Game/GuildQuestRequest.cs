/*
 * Builds and parses the guild quest server calls. One request object carries a method code in
 * Method plus the ids that call needs. GetRequestGETParams and GetRequestPOSTData turn these into
 * a query string and a body. OnDownloadCompleteHandler reads the reply into the public fields that
 * belong to that method. Callers set Method and the ids before sending, then read results from
 * RequestCompletedEvent, which fires once on both the error path and the success path. Every reply
 * starts with a status character; only '1' is success, and the payload is the rest of the string.
 */
using System.Collections.Generic;

public class GuildQuestRequest : Request
{
    /// <summary>
    /// Short method codes sent as the "m" query parameter; OnDownloadCompleteHandler and
    /// GetRequestGETParams both branch on Method by comparing it against these constants.
    /// </summary>
    public const string GET_GUILD_QUEST_LIST_METHOD_SIGNATURE = "ggql";
    public const string START_GUILD_QUEST_METHOD_SIGNATURE = "sgq";
    public const string CANCEL_GUILD_QUEST_METHOD_SIGNATURE = "cgq";
    public const string GET_CURRENT_GUILD_QUEST_PROGRESS_METHOD_SIGNATURE = "gcgqp";
    public const string GET_GUILD_QUEST_PROGRESS_METHOD_SIGNATURE = "ggqp";
    public const string GET_GUILD_QUEST_DATA_METHOD_SIGNATURE = "ggqd";
    public const string GET_GUILD_QUEST_MAP_METHOD_SIGNATURE = "ggqm";
    public const string GET_GUILD_QUEST_MAP_FOR_VISIT_METHOD_SIGNATURE = "ggqmv";
    public const string FINISH_GUILD_QUEST_MAP_METHOD_SIGNATURE = "fgqm";
    public const string CANCEL_GUILD_QUEST_MAP_LOCK_METHOD_SIGNATURE = "cgqml";
    public const string GET_GUILD_QUEST_MAP_LOCKS_LIST_METHOD_SIGNATURE = "ggqmll";
    public const string GET_GUILD_QUEST_INFO_METHOD_SIGNATURE = "ggqi";
    public const string GET_GUILD_QUEST_CHRONICLES_LIST_METHOD_SIGNATURE = "ggqcl";
    public const string GET_GUILD_QUEST_ATTACKS_LIST_METHOD_SIGNATURE = "ggqal";

    /// <summary>
    /// List of avaliable guild quests.
    /// This list is filled only after successful use of Method = GET_GUILD_QUEST_LIST_METHOD_SIGNATURE
    /// </summary>
    public List<SOLNOZO.Model.GuildQuestInfo> m_avaliableQuests;

    /// <summary>
    /// Object with information about guild quest.
    /// This variable is filled only after successful use of Method = GET_GUILD_QUEST_INFO_METHOD_SIGNATURE.
    /// </summary>
    public SOLNOZO.Model.GuildQuestInfo m_guildQuestInfo;

    /// <summary>
    /// List with all of quest chronicles.
    /// You can use this list after successful request with method GET_GUILD_QUEST_CHRONICLES_LIST_METHOD_SIGNATURE
    /// </summary>
    public List<SOLNOZO.Model.GuildQuestChronicle> m_chroniclesList;

    /// <summary>
    /// List of best quest chapters that player completed, using key(int) = quest chapter id, and value(int) = level(difficutlty) of quest chapter.
    /// </summary>
    public Dictionary<int, int> m_maxPreviousQuestDifficulty;

    /// <summary>
    /// Dictionary of list of attacks, using key = map id, value = list of attacks.
    /// </summary>
    public Dictionary<int, List<SOLNOZO.Model.GuildQuestAttack>> m_attacksDictionary;

    public string ServerResponse;

    /// <summary>
    /// Object that contain informaiton about quest progress.
    /// </summary>
    public SOLNOZO.Model.GuildQuestProgress m_questProgress;

    /// <summary>
    /// Filled only by GET_GUILD_QUEST_DATA_METHOD_SIGNATURE replies.
    /// </summary>
    public SOLNOZO.Model.GuildQuest m_guildQuest;
    /// <summary>
    /// Id of guild in which player wants to start quest.
    /// </summary>
    public int m_guildId = -1;
    /// <summary>
    /// Map id, which represent quest chapter(living map) id.
    /// </summary>
    public int m_mapId = -1;
    /// <summary>
    /// Quest map id, wich represent current chapter(living map) part id.
    /// </summary>
    public int m_questMapId = -1;
    /// <summary>
    /// Quest identifier, used to acces data of specyfic quest.
    /// </summary>
    public int m_questId = -1;

    /// <summary>
    /// Sent as "diff" only when starting a quest.
    /// </summary>
    public int m_difficulty = -1;
    /// <summary>
    /// Object containing all battle data, which sumarize battle on server side.
    /// </summary>
    public SOLNOZO.Model.BattleContext m_BattleContext;
    /// <summary>
    /// Sent as "unitUsed" only with FINISH_GUILD_QUEST_MAP_METHOD_SIGNATURE.
    /// </summary>
    public int m_numOfUnits;
    /// <summary>
    /// Set from fields 1 and 2 of a finish reply; if the reply has fewer than three '#' fields,
    /// they keep their previous values.
    /// </summary>
    public int m_randomChance;
    public int m_randomUnitsType;

    /// <summary>
    /// Sent as "tn" only with the finish call.
    /// </summary>
    public long timeNow;

    /// <summary>
    /// Map ids posted colon-joined for the map locks list call; when null, that call sends no body.
    /// </summary>
    public List<int> mapIds;
    /// <summary>
    /// Raw payload of the map locks list reply, stored unparsed.
    /// </summary>
    public string mapLocksString;

    /// <summary>
    /// Handlers list. Each method of a specified delegate type is called by the invocation list
    /// when the request is completed.
    /// </summary>
    public event OnGuildQuestRequestCompleteHandler RequestCompletedEvent;

    public override void OnDownloadCompleteHandler(HTTPProtocol req)
    {
        string responseString = req.GetStringResponse();

        // An empty reply or any first character other than '1' takes the error path, and listeners
        // are still notified so they can read Result.
        if (string.IsNullOrEmpty(responseString) || responseString[0] != '1')
        {
            HandleError(responseString);
            if (RequestCompletedEvent != null)
                RequestCompletedEvent(this);
            return;
        }

        //Success
        Result = ResultType.Success;
        if (Method == GET_GUILD_QUEST_LIST_METHOD_SIGNATURE)
        {
            m_avaliableQuests = new List<SOLNOZO.Model.GuildQuestInfo>();
            m_maxPreviousQuestDifficulty = new Dictionary<int, int>();
            // The payload has two '#' parts: quests separated by '%', then "chapterId|difficulty"
            // pairs separated by '%'. Any other part count leaves both collections empty but
            // non-null.
            string[] questsInfo = responseString.Substring(1).Split('#');
            if (questsInfo.Length == 2)
            {
                string[] quests = questsInfo[0].Split('%');
                for (int i = 0; i < quests.Length; i++)
                {
                    m_avaliableQuests.Add(SOLNOZO.Model.GuildQuestInfo.fromString(quests[i]));
                }
                // An empty second part means no previous results, so the dictionary stays empty. A
                // repeated chapter id would make Dictionary.Add throw.
                if (!string.IsNullOrEmpty(questsInfo[1]))
                {
                    string[] rankingInfo = questsInfo[1].Split('%');
                    foreach (string str in rankingInfo)
                    {
                        string[] splits = str.Split('|');
                        m_maxPreviousQuestDifficulty.Add(int.Parse(splits[0]), int.Parse(splits[1]));
                    }
                }
            }
        }
        else if (Method == GET_GUILD_QUEST_INFO_METHOD_SIGNATURE)
        {
            m_guildQuestInfo = SOLNOZO.Model.GuildQuestInfo.fromString(responseString.Substring(1));
        }
        else if (Method == START_GUILD_QUEST_METHOD_SIGNATURE)
        {
            // Only a negative id parsed from the reply turns this otherwise successful reply into
            // an error.
            m_questId = -1;
            int.TryParse(responseString.Substring(1), out m_questId);
            if (m_questId < 0)
            {
                Result = ResultType.Error;
            }
        }
        else if (Method == GET_CURRENT_GUILD_QUEST_PROGRESS_METHOD_SIGNATURE || Method == GET_GUILD_QUEST_PROGRESS_METHOD_SIGNATURE)
        {
            // The first reply creates the progress object; later replies on the same request
            // update it in place, so references held by listeners stay current.
            if (m_questProgress == null)
            {
                m_questProgress = SOLNOZO.Model.GuildQuestProgress.FromString(responseString.Substring(1));
            }
            else
            {
                m_questProgress.UpdateProgress(responseString.Substring(1));
            }
        }
        else if (Method == GET_GUILD_QUEST_DATA_METHOD_SIGNATURE)
        {
            m_guildQuest = SOLNOZO.Model.GuildQuest.FromString(responseString.Substring(1));
        }
        else if (Method == GET_GUILD_QUEST_MAP_METHOD_SIGNATURE)
        {
            // The payload is '%'-separated: [0] a date-time whose ticks seed the battle context,
            // [1] the defender player, [2] initial damage (may be empty). Fewer than three parts
            // would throw on indexing.
            string[] stringArr = responseString.Substring(1).Split('%');

            // Parse battle context:
            m_BattleContext = new SOLNOZO.Model.BattleContext(SOLNOZO.Model.WorldStats.ParseDateTime(stringArr[0]).Ticks);
            m_BattleContext.Defender = SOLNOZO.Model.Player.FromStringV01(stringArr[1], false);
            m_BattleContext.isGuildQuestMap = true;
            // The ids are copied from this request, so m_questId, m_mapId and m_questMapId must be
            // set before the reply arrives.
            m_BattleContext.questId = m_questId;
            m_BattleContext.mapId = m_mapId;
            m_BattleContext.questMapId = m_questMapId;

            m_BattleContext.Defender.SetResourcesToZero();

            // apply initial damage
            if (stringArr[2].Length > 0)
            {
                // Damage is applied only when the third field is non-empty. It runs after
                // SetResourcesToZero, so it acts on the zeroed defender.
                m_BattleContext.ApplyDamageOnDefender(stringArr[2]);
            }
        }
        else if (Method == GET_GUILD_QUEST_MAP_FOR_VISIT_METHOD_SIGNATURE)
        {
            string[] stringArr = responseString.Substring(1).Split('%');

            // Parse battle context:
            m_BattleContext = new SOLNOZO.Model.BattleContext(SOLNOZO.Model.WorldStats.ParseDateTime(stringArr[0]).Ticks);
            m_BattleContext.Defender = SOLNOZO.Model.Player.FromStringV01(stringArr[1], false);
            // The visit variant marks the context as a visit and, unlike the map call, does not
            // copy m_questMapId.
            m_BattleContext.isVisit = true;
            m_BattleContext.isGuildQuestMap = true;
            m_BattleContext.questId = m_questId;
            m_BattleContext.mapId = m_mapId;

            m_BattleContext.Defender.SetResourcesToZero();

            // apply initial damage
            if (stringArr[2].Length > 0)
            {
                m_BattleContext.ApplyDamageOnDefender(stringArr[2]);
            }
        }
        else if (Method == FINISH_GUILD_QUEST_MAP_METHOD_SIGNATURE)
        {
            // Field 0 of the '#'-separated reply is not read here.
            string[] questmapResult = responseString.Substring(1).Split('#');
            if (questmapResult.Length >= 3)
            {
                m_randomChance = int.Parse(questmapResult[1]);
                m_randomUnitsType = int.Parse(questmapResult[2]);
            }
        }
        else if (Method == GET_GUILD_QUEST_MAP_LOCKS_LIST_METHOD_SIGNATURE)
        {
            mapLocksString = responseString.Substring(1);
        }
        else if (Method == GET_GUILD_QUEST_CHRONICLES_LIST_METHOD_SIGNATURE)
        {
            string[] chronicles = responseString.Substring(1).Split('%');
            m_chroniclesList = new List<SOLNOZO.Model.GuildQuestChronicle>();
            for (int i = 0; i < chronicles.Length; i++)
            {
                // Empty segments, such as the one after a trailing '%', are skipped.
                if (!string.IsNullOrEmpty(chronicles[i]))
                {
                    m_chroniclesList.Add(SOLNOZO.Model.GuildQuestChronicle.fromString(chronicles[i]));
                }
            }
        }
        else if (Method == GET_GUILD_QUEST_ATTACKS_LIST_METHOD_SIGNATURE)
        {
            // Attacks are grouped by their m_mId. The first attack seen for an id creates that
            // id's list, so for ids 4, 4, 9 the result is {4: two attacks, 9: one}.
            m_attacksDictionary = new Dictionary<int, List<SOLNOZO.Model.GuildQuestAttack>>();
            string[] chronicles = responseString.Substring(1).Split('%');
            m_chroniclesList = new List<SOLNOZO.Model.GuildQuestChronicle>();
            for (int i = 0; i < chronicles.Length; i++)
            {
                if (!string.IsNullOrEmpty(chronicles[i]))
                {
                    SOLNOZO.Model.GuildQuestAttack attack = SOLNOZO.Model.GuildQuestAttack.FromString(chronicles[i]);
                    if (!m_attacksDictionary.ContainsKey(attack.m_mId))
                    {
                        m_attacksDictionary.Add(attack.m_mId, new List<SOLNOZO.Model.GuildQuestAttack>());
                    }
                    m_attacksDictionary[attack.m_mId].Add(attack);
                }
            }
        }

        // The success path notifies listeners here after parsing. If parsing throws first, the
        // event is not raised.
        if (RequestCompletedEvent != null)
            RequestCompletedEvent(this);
    }

    public override string GetRequestGETParams()
    {
        string str = "m=" + Method;
        // Builds the query string from Method. Each branch appends exactly the ids that call uses,
        // and a method with no branch sends only "m=".
        if (Method == GET_GUILD_QUEST_LIST_METHOD_SIGNATURE
            || Method == GET_CURRENT_GUILD_QUEST_PROGRESS_METHOD_SIGNATURE
            || Method == GET_GUILD_QUEST_CHRONICLES_LIST_METHOD_SIGNATURE)
        {
            str = str + "&gid=" + m_guildId;
        }
        else if (Method == START_GUILD_QUEST_METHOD_SIGNATURE)
        {
            str = str + "&gid=" + m_guildId + "&qid=" + m_questId + "&diff=" + m_difficulty;
        }
        else if (Method == CANCEL_GUILD_QUEST_METHOD_SIGNATURE)
        {
            str = str + "&gid=" + m_guildId + "&qid=" + m_questId;
        }
        else if (Method == GET_GUILD_QUEST_DATA_METHOD_SIGNATURE
            || Method == GET_GUILD_QUEST_MAP_LOCKS_LIST_METHOD_SIGNATURE
            || Method == GET_GUILD_QUEST_INFO_METHOD_SIGNATURE
            || Method == GET_GUILD_QUEST_PROGRESS_METHOD_SIGNATURE
            || Method == GET_GUILD_QUEST_ATTACKS_LIST_METHOD_SIGNATURE)
        {
            str = str + "&qid=" + m_questId;
        }
        else if (Method == CANCEL_GUILD_QUEST_MAP_LOCK_METHOD_SIGNATURE)
        {
            str = str + "&qid=" + m_questId + "&qmid=" + m_questMapId;
        }
        else if (Method == GET_GUILD_QUEST_MAP_METHOD_SIGNATURE
            || Method == GET_GUILD_QUEST_MAP_FOR_VISIT_METHOD_SIGNATURE)
        {
            str = str + "&qid=" + m_questId + "&mid=" + m_mapId + "&qmid=" + m_questMapId;
        }
        else if (Method == FINISH_GUILD_QUEST_MAP_METHOD_SIGNATURE)
        {
            // Finish sends every id plus the units used and the client time. Its battle result
            // goes in the POST body.
            str = str + "&qid=" + m_questId + "&mid=" + m_mapId + "&qmid=" + m_questMapId + "&gid=" + m_guildId + "&unitUsed=" + m_numOfUnits + "&tn=" + timeNow.ToString();
        }
        return str;
    }

    public override string GetRequestPOSTData()
    {
        // The finish body is the serialized battle context, so m_BattleContext must be set before
        // sending or no body is produced.
        if (m_BattleContext != null && Method == FINISH_GUILD_QUEST_MAP_METHOD_SIGNATURE)
        {
            return "data>" + m_BattleContext.SerializeToStringV02();
        }

        if (mapIds != null && Method == GET_GUILD_QUEST_MAP_LOCKS_LIST_METHOD_SIGNATURE)
        {
            string str = "data>";
            // Joins the ids with ':'. For mapIds [3, 7, 9] the body is "data>3:7:9", and an empty
            // list gives just "data>".
            for (int i = 0; i < mapIds.Count; i++)
            {
                if (i > 0)
                {
                    str += ":";
                }
                str += mapIds[i].ToString();
            }
            return str;
        }
        // Every other method sends no POST body.
        return null;
    }
}
