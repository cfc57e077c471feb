/// <summary>
/// Asks the server to complete troop recruitment instantly for a given price. The constructor fixes
/// the method, subscribes the handler and marks the request Essential. The price goes in the query
/// and the serialized player in the POST body. A successful reply only sets Result to Success
/// before listeners are notified; its payload is not read.
/// </summary>
public class InstantRecruitmentRequest : Request
{
    public const string INSTANT_RECRUITMENT_METHOD_SIGNATURE = "irt";

    SOLNOZO.Model.Player playerData;
    int price;

    /// <summary>
    /// Handlers list. Each method of a specified delegate type is called by the invocation list
    /// when the request is completed.
    /// </summary>
    public event OnInstantRecruitmentRequestCompleteHandler RequestCompletedEvent;

    public InstantRecruitmentRequest(SOLNOZO.Model.Player playerData, int price, OnInstantRecruitmentRequestCompleteHandler handler)
    {
        this.playerData = playerData;
        this.price = price;
        Method = INSTANT_RECRUITMENT_METHOD_SIGNATURE;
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

        if (RequestCompletedEvent != null)
            RequestCompletedEvent(this);
    }

    public override string GetRequestGETParams()
    {
        return "m=" + Method + "&price=" + price;
    }


    public override string GetRequestPOSTData()
    {
        // The body is sent only when player data was given; with null, no body is sent.
        if (playerData != null)
        {
            return "data>" + playerData.SerializeToStringV01();
        }

        return null;
    }
}
