/*
 * Loads special offer data, optionally for one pack, and parses it into a SpecialOffer. The pack
 * constructor chains to the plain one, so the method code and handler are set in one place, and
 * then adds the pack id to the query. A success reply, minus its status character, is kept raw and
 * parsed; the completion event fires in every case.
 */
using System;
using Model = SOLNOZO.Model;

#region SpecialOfferRequest class

/// <summary>
/// Make the special offer request from the server.
/// </summary>
public class SpecialOfferRequest : Request
{
	#region consts

	private const string GET_SPECIAL_OFFER_DATA_METHOD_SIGNATURE = "spo";

	#endregion

	#region propertes

	/// <summary>
	/// The event which is raised on complete.
	/// </summary>
    public event Action<SpecialOfferRequest> RequestCompletedEvent;
	/// <summary>
	/// The server response to original request
	/// </summary>
	public string ServerResponse { get; private set; }

    public SpecialOffer RecievedData { get; private set; }
	#endregion

    #region private vars

    private int? m_packId;
    
    #endregion
    #region ctor

    /// <summary>
    /// The constructor
    /// </summary>
    /// <param name="handler">The handler to add as uncompleted</param>
    /// <param name="packId">the pack id if the request is for a pack</param>
	public SpecialOfferRequest(Action<SpecialOfferRequest> handler, int packId)
	: this(handler)
	{		
		// Runs after the chained constructor has already set Method and subscribed the handler.
		m_packId = packId;
	}

	public SpecialOfferRequest(Action<SpecialOfferRequest> handler)
	{
		Method = GET_SPECIAL_OFFER_DATA_METHOD_SIGNATURE;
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
		if (res == null || res[0] != '1')
		{
			HandleError(res);
		}
		else
		{
			Result = ResultType.Success;
			ServerResponse = res.Substring(1);
			
	        // Parsing happens only on success, so RecievedData stays null after an error.
	        RecievedData  = SpecialOffer.FromString(ServerResponse);
		}
		
		if (RequestCompletedEvent != null)
			RequestCompletedEvent(this);
	}

	public override string GetRequestGETParams()
	{
        // Example: pack 12 gives "m=spo&pack=12"; without a pack id the query is just "m=spo".
        return "m=" + Method + (m_packId.HasValue ? "&pack=" + m_packId.Value : string.Empty);
	}

	public override string GetRequestPOSTData()
	{
	    return null;
	}
	#endregion
}
#endregion
