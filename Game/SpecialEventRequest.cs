/*
 * Fetches special event data. It sends only the method code and keeps the reply, minus its status
 * character, unparsed in ServerResponse for the completion handler to read. The event fires after
 * both success and failure.
 */
using Model = SOLNOZO.Model;


public class SpecialEventRequest : Request
{

	#region consts

	public const string GET_SPECIAL_EVENT_DATA_METHOD_SIGNATURE = "sed";

	#endregion
	#region events
    /// <summary>
    /// The event which is raised on complete.
    /// </summary>
    public event OnSpecialEventRequestCompleteHandler RequestCompletedEvent;

	#endregion

	#region public vars

    /// <summary>
    /// Stays null when the request fails, so handlers should check Result first.
    /// </summary>
    public string ServerResponse;

    #endregion
	
	#region private vars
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
		}

		if (RequestCompletedEvent != null)
			RequestCompletedEvent(this);
	}

	#endregion
	
	#region ctor
	public SpecialEventRequest(OnSpecialEventRequestCompleteHandler handler)
    {
        Method = GET_SPECIAL_EVENT_DATA_METHOD_SIGNATURE;
		RequestCompletedEvent += handler;
	}
	#endregion
	

	#region overrided


	public override string GetRequestGETParams()
	{
        // Always "m=sed"; the request carries no other parameters.
        return "m=" + Method;
	}

	public override string GetRequestPOSTData()
	{
        return null;
	}

	#endregion
}
