/*
 * Builds and reads the server calls for battles: fetching an opponent at random, by a replay's
 * opponent or for a war, reporting a finished battle, and downloading a recorded replay. Each
 * constructor fixes Method and the fields that call needs. GetRequestGETParams and
 * GetRequestPOSTData turn those fields into the query and the body, and OnDownloadCompleteHandler
 * fills Battle or the random fields from the reply. The completion event fires last, on failure as
 * well, so handlers read Result and Battle from the request they receive.
 */
using System;
using SOLNOZO.Model;
using UnityEngine;

public delegate void OnBattleRequestCompleteHandler(BattleDataRequest req);

public class BattleDataRequest : Request
{
    public const string GET_RANDOM_BATTLE_DATA_METHOD_SIGNATURE = "grbd";
    public const string GET_SPECIFIC_BATTLE_DATA_METHOD_SIGNATURE = "gsbd";
    public const string GET_WAR_BATTLE_DATA_METHOD_SIGNATURE = "gwbd";
    public const string UPDATE_BATTLE_DATA_METHOD_SIGNATURE = "ubd";
    public const string GET_BATTLE_REPLAY_METHOD_SIGNATURE = "gbr";

    /// <summary>
    /// Set only by the replay-download constructor and sent as bid.
    /// </summary>
    long battleId;

    public Replay replay = null;

    private int opponentId;
    private int crowns = 0;
    private int townhallLevel = 0;
    private int level = 0;
    /// <summary>
    /// Supplied by the caller for the simulate and update calls. For the fetch and replay calls it
    /// comes from the reply. Whenever it is non-null it is serialized into the POST body.
    /// </summary>
    public BattleContext Battle = null;
    /// <summary>
    /// Non-null only for the update call, and it decides whether war points are computed.
    /// </summary>
    private GuildWar war = null;
    private long timeNow;

    public event OnBattleRequestCompleteHandler RequestCompletedEvent;

    /// <summary>
    /// Counted once, when the update request is built, from the battle's re-recruitable troops, and
    /// sent as unitUsed.
    /// </summary>
    private int numOfUnits = 0;
    /// <summary>
    /// Filled only by a successful update reply that has at least three '#'-separated fields.
    /// </summary>
    public int randomChance = 0;
    public int randomUnitsType = 0;

    /// <summary>
    /// False leaves the POST body as the bare "data&gt;" prefix, without the serialized battle.
    /// </summary>
    private bool sendData = true;

    /// <summary>
    /// Get random battle
    /// </summary>
    /// <param name="handler">Request completion event handler (Only has meaning when requesting battle data</param>
    public BattleDataRequest(int crowns, int townhallLevel, int level, OnBattleRequestCompleteHandler handler)
    {
        Method = GET_RANDOM_BATTLE_DATA_METHOD_SIGNATURE;
        this.crowns = crowns;
        this.townhallLevel = townhallLevel;
        this.level = level;
        RequestCompletedEvent += handler;
    }

    /// <summary>
    /// Simulate battle
    /// </summary>
    public BattleDataRequest(BattleContext battle)
    {
        Method = GET_RANDOM_BATTLE_DATA_METHOD_SIGNATURE;
        // Marked successful at once and given no handler, so the battle is used without a server
        // round trip.
        Result = ResultType.Success;
        Battle = battle;
    }

    /// <summary>
    /// Get data for replay
    /// </summary>
    /// <param name="replay">Replay (downloaded replay by getting the replay list)</param>
    /// <param name="handler">Request completion event handler (Only has meaning when requesting battle data</param>
    public BattleDataRequest(Replay replay, OnBattleRequestCompleteHandler handler)
    {
        Method = GET_SPECIFIC_BATTLE_DATA_METHOD_SIGNATURE;
        this.replay = replay;
        RequestCompletedEvent += handler;
    }

    /// <summary>
    /// Get a specific player as an opponent for a battle
    /// </summary>
    /// <param name="playerId">Current player ID</param>
    /// <param name="handler">Request completion event handler</param>
    public BattleDataRequest(int playerId, OnBattleRequestCompleteHandler handler)
    {
        Method = GET_WAR_BATTLE_DATA_METHOD_SIGNATURE;
        this.opponentId = playerId;
        RequestCompletedEvent += handler;
    }


    /// <summary>
    /// Update replay
    /// </summary>
    /// <param name="battle">Battle data</param>
    /// <param name="handler">Request completion event handler</param>
    public BattleDataRequest(BattleContext battle, OnBattleRequestCompleteHandler handler, bool sendData, GuildWar war, long timeNow)
    {
        Method = UPDATE_BATTLE_DATA_METHOD_SIGNATURE;
        RequestCompletedEvent += handler;
        Battle = battle;
        this.sendData = sendData;
        // The defender's id is the pid sent with the update, so Defender must be set before this
        // constructor runs.
        this.opponentId = battle.Defender.id;
        this.war = war;
        this.timeNow = timeNow;
        numOfUnits = battle.GetRerecruitableTroopsList().Count;

		OrderingType = Type.Essential;
    }

    /// <summary>
    /// Get a replay for a specific replay
    /// </summary>
    public BattleDataRequest(long battleId, OnBattleRequestCompleteHandler handler)
    {
        this.Method = GET_BATTLE_REPLAY_METHOD_SIGNATURE;
        this.RequestCompletedEvent += handler;
        this.battleId = battleId;
    }

    public override void OnDownloadCompleteHandler(HTTPProtocol req)
    {
        string responseString = req.GetStringResponse();
        
        // The first character of the reply is the status flag. Any other value goes to
        // HandleError, and the event below still fires.
        if (responseString == null || responseString[0] != SUCCESS)
        {
            HandleError(responseString);
        }
        else
        {
            Result = ResultType.Success;
            // The second character '1' marks a fake opponent. The rest is split on '#', so a body
            // "A#B#7" gives three fields.
            bool isFake = responseString[1] == '1';
            string[] response = responseString.Substring(2).Split('#');
            
            if (Method == GET_RANDOM_BATTLE_DATA_METHOD_SIGNATURE || Method == GET_SPECIFIC_BATTLE_DATA_METHOD_SIGNATURE || Method == GET_WAR_BATTLE_DATA_METHOD_SIGNATURE)
            {
                // Field 0 is a date whose ticks seed the battle context, and field 1 holds the
                // defender's player data.
                Battle = new BattleContext(WorldStats.ParseDateTime(response[0]).Ticks);

                Battle.Defender = Player.FromStringV01(response[1], false);
                if (Battle.Defender != null)
                {
                    int defGid = Battle.Defender.gid;
                    // An optional third field overrides the defender's guild id. int.TryParse
                    // writes 0 when the text is not a number, so a non-empty, non-numeric field
                    // sets the id to 0 instead of keeping the parsed one.
                    if (response.Length > 2 && response[2].Length > 0)
                    {
                        int.TryParse(response[2], out defGid);
                    }
                    Battle.Defender.gid = defGid;
                }

                if (Battle.Defender == null)
                {
                    HandleError("03Data Corrupted");
                }
                else if (replay != null) //Check if it is for revenge
                {
                    Battle.isRevenge = true;
                    replay.revenged = true;
                }

                if (isFake && Battle.Defender != null)
                {
					Battle.isFakeBattle = true;
					// A fake opponent's id is negated, so 57 becomes -57.
					Battle.Defender.id = -Battle.Defender.id;
                }
            }
            else if (Method == GET_BATTLE_REPLAY_METHOD_SIGNATURE)
            {
                Battle = BattleContext.FromString(response[0]);
                if (Battle.Defender == null)
                {
                    HandleError("03Data Corrupted");
                }
                else if (Battle.version == "V0.1")
                {
                    HandleError("03Replay not available");
                }
                else
                {
                    Battle.isReplay = true;
                }
            }
            else if (Method == UPDATE_BATTLE_DATA_METHOD_SIGNATURE && response.Length >= 3)
            {
                // int.Parse throws on non-numeric text. Field 0 of the update reply is not read.
                randomChance = int.Parse(response[1]);
                randomUnitsType = int.Parse(response[2]);
            }
        }

        if (RequestCompletedEvent != null)
        {
            RequestCompletedEvent(this);
        }
    }

    public override string GetRequestGETParams()
    {
        if (Method == GET_RANDOM_BATTLE_DATA_METHOD_SIGNATURE)
        {
            return "m=" + Method + "&crowns=" + crowns + 
                "&thl=" + townhallLevel +
                "&lvl=" + level;
        }
        else if (Method == GET_SPECIFIC_BATTLE_DATA_METHOD_SIGNATURE)
        {
            // The pid comes from the replay's opponent, so replay must be non-null for this call.
            return "m=" + Method + "&pid=" + replay.opponentId;
        }
        else if (Method == GET_WAR_BATTLE_DATA_METHOD_SIGNATURE)
        {
            return "m=" + Method + "&pid=" + opponentId;
        }
        else if (Method == UPDATE_BATTLE_DATA_METHOD_SIGNATURE)
        {
            // The state enum is sent as its integer, and p is the war points to lose plus 123, so
            // without a war p=123.
            return "m=" + Method + "&pid=" + opponentId + "&state=" + ((int)Battle.State) + "&p=" + (GetWarPointsForAttackerLoose()+123) +
                "&tn=" + timeNow + "&unitUsed=" + numOfUnits;
        }
        else if (Method == GET_BATTLE_REPLAY_METHOD_SIGNATURE)
        {
            return "m=" + Method + "&bid=" + battleId;
        }
        else
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Returns 0 when no war is set. Otherwise it asks GuildWar using the defender's guild id and
    /// the attacker's town-hall level, so Battle, its Defender and its Attacker must all be set.
    /// </summary>
    public int GetWarPointsForAttackerLoose()
    {
        if (war != null)
        {
            return GuildWar.GetPointsToLose(Battle.Defender.gid, Battle.Attacker.townHall.level.Get());
        }
        return 0;
    }

    public override string GetRequestPOSTData()
    {
        if (Battle != null)
        {
            string replayString = "data>" + (!sendData ? string.Empty : Battle.SerializeToStringV02());
            return replayString;
        }

        // Calls that carry no battle, such as a fetch before its reply, send no body.
        return null;
    }
}
