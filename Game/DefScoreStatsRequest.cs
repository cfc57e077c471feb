/*
 * Downloads the defensive score stats. On success, the text after the status character is kept,
 * loaded with DefScoreMMStats and used to replace the stats held by WorldStats. The handler
 * receives true only on success and is also called after a failed reply.
 */
using System;
using SOLNOZO.Model;
using UnityEngine;

public class DefScoreStatsRequest : Request
{
    public const string GET_DEF_SCORE_STATS_METHOD_SIGNATURE = "gdss";

    /// <summary>
    /// The stats text without the status character; it stays null after a failure.
    /// </summary>
    public string ServerResponse;

    public event Action<bool> DefScoreStatsDownloadedEvent;

    public DefScoreStatsRequest(Action<bool> handler)
    {
        this.Method = GET_DEF_SCORE_STATS_METHOD_SIGNATURE;
        this.DefScoreStatsDownloadedEvent += handler;
    }

    public override void OnDownloadCompleteHandler(HTTPProtocol req)
    {
        string responseString = req.GetStringResponse();
        if (responseString == null || responseString[0] != SUCCESS)
        {
            this.HandleError(responseString);
        }
        else
        {
            this.Result = Request.ResultType.Success;
            this.ServerResponse = responseString.Substring(1);
            WorldStats.GetInstance().ReplaceDefScoreStats(DefScoreMMStats.Load(this.ServerResponse));
        }

        if (this.DefScoreStatsDownloadedEvent != null) { this.DefScoreStatsDownloadedEvent(this.Result == Request.ResultType.Success); }
    }

    public override string GetRequestGETParams()
    {
        return "m=" + this.Method;
    }

    public override string GetRequestPOSTData()
    {
        return null;
    }
}
