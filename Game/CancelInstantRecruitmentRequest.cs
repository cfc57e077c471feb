/*
 * Sends the gem price of a cancelled instant recruitment as a single GET parameter with no body. A
 * reply starting with the success flag sets Result to success, and any other reply goes to
 * HandleError. There is no completion event, so callers must read Result.
 */
using SOLNOZO.Model;

public delegate void OnCancelInstantRequestCompleteHandler(CancelInstantRecruitmentRequest request);

public class CancelInstantRecruitmentRequest : Request
{
    public const string CANCEL_INSTANT_RECRUITMENT_METHOD_SIGNATURE = "cir";

    private int price;
    
    public CancelInstantRecruitmentRequest(int price)
    {
        this.price = price;
        Method = CANCEL_INSTANT_RECRUITMENT_METHOD_SIGNATURE;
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
        }
    }

    public override string GetRequestGETParams()
    {
        return "m=" + Method + "&price=" + price;
    }

    public override string GetRequestPOSTData()
    {            
        return null;
    }
}
