/*
 * Asks the server for a guild gem reward score, sending only the method code and no POST body. A
 * reply starting with '1' has its remainder parsed into TotalScore, and then RequestCompletedEvent
 * is invoked. Any other reply goes to HandleError, and the callback is not invoked then.
 * RequestCompletedEvent must be assigned before sending.
 */
using System;
using SOLNOZO.Model;
using UnityEngine;

public class GuildGemRewardHelpRequest : Request
{
    #region Constants

    public const string GUILD_GEM_REWARD_METHOD_SIGNATURE = "ggr";
    #endregion

    #region Public fields
    
    public OnGuildGemRewardHelpRequestCompleteHandler RequestCompletedEvent;

    #endregion Public fields

    #region Constructors

    public GuildGemRewardHelpRequest()
    {
        this.Method = GUILD_GEM_REWARD_METHOD_SIGNATURE;
    }

    public int TotalScore { get; private set; }

    #endregion Constructors

    #region Overriding

    /// <summary>
    /// Handle the response from the server
    /// </summary>
    /// <param name="req"></param>
    public override void OnDownloadCompleteHandler(HTTPProtocol req)
    {
        String result = req.GetStringResponse();
        if ((result == null) || (result[0] != '1'))
        {
            this.HandleError(result);
        }
        else
        {
            this.Result = ResultType.Success;
            this.TotalScore = WorldStats.ParseInt(result.Substring(1));
            this.RequestCompletedEvent(this);
        }
    }

    public override string GetRequestGETParams()
    {
        return "m=" + this.Method;
    }

    public override string GetRequestPOSTData()
    {
        return null;
    }

    #endregion
}
