/*
 * Tells the server that a news item was seen by sending its id as a GET parameter, taking the
 * method code straight from the constant. No body is sent, and the reply is ignored, so Result is
 * not set here.
 */
using SOLNOZO.Model;

public delegate void OnChangelogLogRequestCompleteHandler(ChangelogLogRequest request);

public class ChangelogLogRequest : Request
{
    public const string CHANGELOG_LOG_METHOD_SIGNATURE = "clm";

    private Player playerData;
    private int newsId;

    public ChangelogLogRequest(Player playerData, int newsId)
    {
        this.playerData = playerData;
        this.newsId = newsId;
    }

    public override string GetRequestGETParams()
    {
        return "m=" + CHANGELOG_LOG_METHOD_SIGNATURE + "&newsId=" +newsId;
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
