/*
 * Fetches either the quest data or a single quest map from the server and parses the reply. The
 * constructor used decides the method code sent in the query string. The map constructor also
 * stores the map id, which is sent as a parameter and later stamped onto the parsed defender. On
 * completion the reply is checked for a leading '1' and split on '#'. It then becomes a Quest or a
 * quest-map BattleContext, or goes to the base error handler. The completion event fires in every
 * case.
 */
using System;
using UnityEngine;
using Model = SOLNOZO.Model;
using SharedConstants = TD.SharedConstants;

#region QuestRequest class

/// <summary>
/// Make the qest request from the server.
/// </summary>
public class QuestRequest : Request
{
    #region consts

    private const string GET_QUEST_DATA_METHOD_SIGNATURE = "gqm";
    private const string GET_MAP_METHOD_SIGNATURE = "gmm";

    #endregion

    #region propertes

    /// <summary>
    /// The event which is raised on complete.
    /// </summary>
    public event Action<QuestRequest> RequestCompletedEvent;
    /// <summary>
    /// The server response to original request
    /// </summary>
    public string ServerResponse { get; private set; }

    public Model.Quest RecievedData { get; private set; }
    public Model.BattleContext ReceivedBattle { get; private set; }
    #endregion

    #region private vars

    private int? m_mapId;

    #endregion
    #region ctor

    /// <summary>
    /// The constructor
    /// </summary>
    /// <param name="handler">The handler to add as uncompleted</param>
    /// <param name="mapId">the map id if the request is for a map</param>
    public QuestRequest(Action<QuestRequest> handler, int mapId)
    {
        // Only this constructor sets m_mapId, so only map requests add mapId to the query and
        // reach the map-parsing branch.
        Method = GET_MAP_METHOD_SIGNATURE;
        m_mapId = mapId;
        RequestCompletedEvent += handler;
    }

    public QuestRequest(Action<QuestRequest> handler)
    {
        Method = GET_QUEST_DATA_METHOD_SIGNATURE;
        RequestCompletedEvent += handler;
    }

    #endregion

    #region overrided methods

    /// <summary>
    /// A Event handler that is emit when the request complete.
    /// </summary>
    /// <param name="req"></param>
    public override void OnDownloadCompleteHandler(HTTPProtocol req)
    {
        string res = req.GetStringResponse();
        // A reply counts as success only when its first character is '1'; a null reply goes to
        // HandleError.
        if (res == null || res[0] != '1')
        {
            HandleError(res);
        }
        else
        {
            Result = ResultType.Success;
            ServerResponse = res.Substring(1);
            string[] tokens = ServerResponse.Split('#');

            // Quest data uses tokens 0, 1 and 3; token 2 is not read. Example: reply "1a#b#c#d"
            // gives tokens [a,b,c,d] and calls FromString("d","a","b").
            if (Method == GET_QUEST_DATA_METHOD_SIGNATURE)
                RecievedData = Model.Quest.FromString(tokens[3], tokens[0], tokens[1]);
            else
                if (!string.IsNullOrEmpty(ServerResponse))
                {
                    Model.Player p;

                    // In a map reply, token 0 is a date whose ticks create the battle context, and
                    // token 1 is the defending player.
                    p = Model.Player.FromStringV01(tokens[1], false);

                    p.CurrentLevelInfo = null;

                    ReceivedBattle = new Model.BattleContext(Model.WorldStats.ParseDateTime(tokens[0]).Ticks);
                    ReceivedBattle.isMission = true;
                    ReceivedBattle.isQuestMap = true;
                    ReceivedBattle.Defender = p;
                    // The cast cannot fail here, because this branch is reached only with the map
                    // method code, and the constructor that sets that code also sets m_mapId.
                    ReceivedBattle.Defender.id = ((int)this.m_mapId);
                }
                else
                {
                    Debug.LogError("Received empty map, id=" + m_mapId + ", content=" + (ServerResponse != null ? "empty string" : "null"));
                }
        }

        // Fires after both success and error, so handlers must check Result before reading the
        // parsed data.
        if (RequestCompletedEvent != null)
            RequestCompletedEvent(this);
    }

    public override string GetRequestGETParams()
    {
        // Example: a map request for id 7 gives "m=gmm&mapId=7"; a quest data request gives
        // "m=gqm".
        return "m=" + Method + (m_mapId.HasValue ? "&mapId=" + m_mapId.Value : string.Empty);
    }

    public override string GetRequestPOSTData()
    {
        return null;
    }
    #endregion
}
#endregion
