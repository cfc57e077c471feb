/*
 * Reports that the special offer popup with the given id was closed, as a GET parameter with no
 * body. A reply starting with the success flag sets Result to success, any other reply goes to
 * HandleError, and no event is raised, so callers check Result.
 */
using SOLNOZO.Model;

public delegate void OnCloseSpecialOfferPopupRequestCompleteHandler(CloseSpecialOfferPopupRequest request);

public class CloseSpecialOfferPopupRequest : Request
{
    public const string CLOSE_SPECIAL_OFFER_POPUP_METHOD_SIGNATURE = "cso";

    private int offerId;

    public CloseSpecialOfferPopupRequest(int offerId)
    {
        this.offerId = offerId;
        Method = CLOSE_SPECIAL_OFFER_POPUP_METHOD_SIGNATURE;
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
        return "m=" + Method + "&offerId=" + offerId;
    }

    public override string GetRequestPOSTData()
    {            
        return null;
    }
}
