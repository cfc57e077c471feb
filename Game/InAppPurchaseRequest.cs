/// <summary>
/// Confirms a store purchase with the server. VerifyTransaction builds the store-receipt
/// confirmation, filling the price, currency, quantity and special-offer ids. The GET query carries
/// those values, leaving out any offer id that equals -1, and the POST body carries the purchase
/// data and signature. The reply's '#' fields set transactionSuccessfull and, for that confirmation
/// method, addHCTMP.
/// </summary>
public class InAppPurchaseRequest : Request
{
    public const string IN_APP_PURCHASE_CONFIRM_METHOD_SIGNATURE = "iapc";
    public const string IN_APP_PURCHASE_ANDROID_CONFIRM_METHOD_SIGNATURE = "iapac";
    public const string IN_APP_PURCHASE_AMAZON_CONFIRM_METHOD_SIGNATURE = "iapkc";

    int playerId;
    string price;
    string currency;
    int hcQuantity;
    int offerId;
    int optionId;
    int guildBonusClaimed;

    /// <summary>
    /// Copied from the caller; this class stores it without reading it.
    /// </summary>
    public bool secondRequest = false;
    public SOLNOZO.Model.ShopStats itemToBuy;
    public GoogleTransaction transaction;
    public int addHCTMP;
    public bool transactionSuccessfull;

    /// <summary>
    /// Handlers list. Each method of a specified delegate type is called by the invocation list
    /// when the request is completed.
    /// </summary>
    public event OnInAppPurchaseRequestCompleteHandler RequestCompletedEvent;

    /// <summary>
    /// Uses the Android confirmation code and turns off encodePostEnabled for this request. The
    /// offer ids are looked up from the product id, so transaction must not be null.
    /// </summary>
    public static InAppPurchaseRequest VerifyTransaction(int playerId, string price, string currency, GoogleTransaction transaction, int hcQuantity, bool secondRequest)
    {
        InAppPurchaseRequest request = new InAppPurchaseRequest();
        request.Method = IN_APP_PURCHASE_ANDROID_CONFIRM_METHOD_SIGNATURE;
        request.playerId = playerId;
        request.price = price;
        request.currency = currency;
        request.transaction = transaction;
        request.hcQuantity = hcQuantity;
        request.encodePostEnabled = false;
        request.secondRequest = secondRequest;
        request.SetSpecialOfferDetails(transaction.ProductId);
        return request;
    }

    /// <summary>
    /// The three lookups may return -1, which GetRequestGETParams treats as "leave this parameter
    /// out".
    /// </summary>
    private void SetSpecialOfferDetails(string productId)
    {
        offerId = InAppPurchaseManager.GetSpecialOfferId(productId);
        optionId = InAppPurchaseManager.GetSpecialOfferOptionId(productId);
        guildBonusClaimed = InAppPurchaseManager.GetSpecialOfferGuildBonusClaimed(productId);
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

        if(Method == IN_APP_PURCHASE_CONFIRM_METHOD_SIGNATURE || Method == IN_APP_PURCHASE_ANDROID_CONFIRM_METHOD_SIGNATURE || Method == IN_APP_PURCHASE_AMAZON_CONFIRM_METHOD_SIGNATURE)
        {
            string[] info = responseString.Substring(1).Split('#');
            // Field 1 of the '#'-separated payload must exist; only the value 1 marks the
            // transaction successful.
            transactionSuccessfull = int.Parse(info[1]) == 1;
            // addHCTMP is read only for the Android confirmation, and only when the payload has
            // exactly three fields.
            if (Method == IN_APP_PURCHASE_ANDROID_CONFIRM_METHOD_SIGNATURE && info.Length == 3)
            {
                addHCTMP = int.Parse(info[2]);
            }
        }

        if (RequestCompletedEvent != null)
            RequestCompletedEvent(this);
    }

    public override string GetRequestGETParams()
    {
        // Offer, option and guildmate bonus are appended only when they are not -1.
        return "m=" + Method + "&price=" + price + "&currency=" + currency + "&quantity=" + hcQuantity + "&uid=" + playerId +
            (offerId == -1? string.Empty : "&offer=" + offerId) +
            (optionId == -1? string.Empty : "&option=" + optionId) +
            (guildBonusClaimed == -1? string.Empty : "&guildmateBonus=" + guildBonusClaimed);
    }

    public override string GetRequestPOSTData()
    {
        // The check is on RawPurchaseData, but the body sends PurchaseData and Signature. With no
        // transaction, no body is sent.
        if (transaction != null && transaction.RawPurchaseData != null)
        {
            return "data>" + transaction.PurchaseData + "&signature>" + transaction.Signature;
        }

        return null;
    }
}
