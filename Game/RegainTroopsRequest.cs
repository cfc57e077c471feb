/*
 * Asks the server to regain troops. It sends only the method code and reads nothing from the reply
 * beyond success or failure, raising its completion event either way.
 */
using System;
using Model = SOLNOZO.Model;

/// <summary>
/// Request for needed for start requests loading
/// </summary>
public class RegainTroopsRequest : Request
{
	#region consts

	public const string REGAIN_TROOPS_METHOD_SIGNATURE = "ret";

	#endregion
	#region events
	/// <summary>
	/// The event which is raised on complete.
	/// </summary>
	public event OnRegainTroopsRequestCompleteHandler RequestCompletedEvent;

	/// <summary>
	/// A Event handler that is emit when the level request complete.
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
		}


		if (RequestCompletedEvent != null)
			RequestCompletedEvent(this);
	}

	#endregion

	#region ctor

	public RegainTroopsRequest(OnRegainTroopsRequestCompleteHandler handler)
	{
		Method = REGAIN_TROOPS_METHOD_SIGNATURE;
		RequestCompletedEvent += handler;
		// Essential means the main task chain must finish this request before it moves on to the
		// next group.
		OrderingType = Type.Essential;
	}
	#endregion

	#region overrided

	public override string GetRequestGETParams()
	{
		// The constructor always sets this code, so the result is "m=ret". The empty string is
		// returned only if the public Method field is changed afterwards.
		if (Method == REGAIN_TROOPS_METHOD_SIGNATURE)
		{
			return "m=" + Method;
		}
		return string.Empty;
	}

	public override string GetRequestPOSTData()
	{
		return null;
	}

	#endregion
}
