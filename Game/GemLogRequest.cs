/*
 * Logs whether the confirmation box's checkbox was ticked, sent as enabled=1 or enabled=0, with no
 * body, and the reply is ignored.
 */
using SOLNOZO.Model;

public delegate void OnGemLogRequestCompleteHandler(GemLogRequest request);

public class GemLogRequest : Request
{
    private const string CONFIRMATION_BOX_LOG_METHOD_SIGNATURE = "cblm";
    private bool isCheckboxTicked;
    
    public GemLogRequest(bool isCheckboxTicked)
    {
        this.isCheckboxTicked = isCheckboxTicked;
    }

    public override string GetRequestGETParams()
    {
        return "m="+GemLogRequest.CONFIRMATION_BOX_LOG_METHOD_SIGNATURE + "&enabled="+(isCheckboxTicked ? "1" : "0");
    }

    public override string GetRequestPOSTData()
    {
        return null;
    }

    public override void OnDownloadCompleteHandler(HTTPProtocol req)
    {
        //Nothing to do
    }
}
