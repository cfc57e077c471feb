/*
 * Sends a battle report made of a title and a description, sends a battle log that can be tied to
 * a battle id, or asks whether a report may be sent. Each constructor picks the method, and the
 * GET parameters carry only that method. The POST body carries the log or the title. The reply
 * handler sets canSendReport or an error code, then fires the completion event.
 */
using SOLNOZO.Model;
using UnityEngine;

public delegate void OnBattleReportRequestCompleteHandler(BattleReportRequest req);

public class BattleReportRequest : Request
{
    public const string SEND_BATTLE_REPORT = "sbr";
    public const string CHECK_BATTLE_REPORT = "cbr";
    public const string SEND_BATTLE_LOG = "sbl";

    private string title;
    private string description;
    public bool canSendReport = true;

    public event OnBattleReportRequestCompleteHandler RequestCompletedEvent;
    private string log = null;
    private long battleId;
    public int errorOutput = 0;

    public BattleReportRequest(string title, string description, OnBattleReportRequestCompleteHandler handler)
    {
        Method = SEND_BATTLE_REPORT;
        this.title = title;
        this.description = description;
        RequestCompletedEvent += handler;
    }

    public BattleReportRequest(OnBattleReportRequestCompleteHandler handler)
    {
        Method = CHECK_BATTLE_REPORT;
        RequestCompletedEvent += handler;
    }

    public BattleReportRequest(string log, OnBattleReportRequestCompleteHandler handler)
    {
        this.log = log;
        Method = SEND_BATTLE_LOG;
        RequestCompletedEvent += handler;
    }

    public BattleReportRequest(string log, long battleId, OnBattleReportRequestCompleteHandler handler)
    {
        this.log = log;
        this.battleId = battleId;
        Method = SEND_BATTLE_LOG;
        RequestCompletedEvent += handler;
    }

    public override void OnDownloadCompleteHandler(HTTPProtocol req)
    {
        string responseString = req.GetStringResponse();
        if (responseString == null || responseString[0] != SUCCESS)
        {
            HandleError(responseString);
        }
        else
        {
            Result = ResultType.Success;
            if (Method == CHECK_BATTLE_REPORT)
            {
                // For the check call, a second character of '0' allows a report, and any other
                // character clears canSendReport.
                canSendReport = responseString[1] == '0';
            }
        }

        if (RequestCompletedEvent != null)
        {
            RequestCompletedEvent(this);
        }
    }

    /// <summary>
    /// Hides the base HandleError, and calls made inside this class bind to this version. If the
    /// reply is longer than two characters and its second character parses to a non-zero digit such
    /// as '4', that digit goes to errorOutput. The base handler is then skipped and Result stays
    /// unchanged. Otherwise the base handles the reply.
    /// </summary>
    protected new void HandleError(string response)
    {
        if (response != null && response.Length > 2)
        {
            int errors = 0;
            int.TryParse(response.Substring(1, 1), out errors);

            if (errors != 0)
            {
                errorOutput = errors;
                return;
            }
        }

        base.HandleError(response);
    }

    public override string GetRequestGETParams()
    {
        if (Method == SEND_BATTLE_REPORT || Method == CHECK_BATTLE_REPORT || Method == SEND_BATTLE_LOG)
        {
            return "m=" + Method;
        }
        else
        {
            return string.Empty;
        }
    }

    public override string GetRequestPOSTData()
    {
        if (log != null && log != string.Empty)
        {
            // A log takes priority over a title. bid is appended only when battleId is positive,
            // so an id of 0 leaves it out.
            string logString = "log>" + log+ (battleId <= 0 ? string.Empty : "&bid>"+battleId);
            return logString;
        }
        else if (title != null && title != string.Empty)
        {
            string titlesString = "title>" + title + "&desc>" + description;

            return titlesString;
        }
        
        // The check call has neither a log nor a title, so it sends no body.
        return null;
    }
}
