/*
 * Checks identity with a request that carries no query parameters and no POST body. When the
 * download completes, the response sets Result, and then the handler passed to the constructor is
 * raised with this request.
 */
using UnityEngine;

using SOLNOZO.Network;

public class IdentRequest : Request 
{
	private event OnIdentRequestCompleteHandler requestCompletedEvent;
	public event OnIdentRequestCompleteHandler RequestCompletedEvent
	{
		add { requestCompletedEvent += value; }
		remove { requestCompletedEvent -= value; }
	}

	public IdentRequest(OnIdentRequestCompleteHandler handler)
	{
		this.requestCompletedEvent += handler;
	}

	public override void OnDownloadCompleteHandler(HTTPProtocol req)
	{
		string response = req.GetStringResponse();
		
		// Success needs a response whose first character is '1'. A null or any other reply counts
		// as an error.
		if(response == null || response[0] != '1')
		{
			this.Result = Request.ResultType.Error;
		}
		else
		{
			this.Result = Request.ResultType.Success;
		}
		
		if(requestCompletedEvent != null)
		{
			requestCompletedEvent(this);
		}
	}

	public override string GetRequestGETParams()
	{
		string paramString = string.Empty;
		return paramString;
	}

	public override string GetRequestPOSTData()
	{
		return null;
	}
}
