/*
 * Sends a gift code to the server and reports whether it was accepted and which gift type it
 * grants. The handler first sets the status to Error. It changes it to WrongCode or Activated only
 * when a success reply splits into exactly two '#' fields.
 */
using System;
using Model = SOLNOZO.Model;

public class RedeemCodeRequest : Request {
	public const string REDEEM_CODE_METHOD_SIGNATURE = "rcm";
	
	#region private vars
	private string m_code;
	#endregion

	public event Action<RedeemCodeRequest> RequestCompletedEvent;

	/// <summary>
	/// The server response to original request
	/// </summary>
    public string ServerResponse { get; private set; }

	public RedeemCodeStatus ActivationStatus { get; private set; }
	
	public int GiftType { get; private set; }
	
	// constructor
	public RedeemCodeRequest(Action<RedeemCodeRequest> handler, string code)
	{
		// -1 marks "no gift" until an activated reply sets a real type.
		GiftType = -1;
		m_code = code;
		RequestCompletedEvent += handler;
	}
	
	public override string GetRequestGETParams()
	{
		// The code is appended as given.
		return "m=rcm&code=" + m_code;
	}
	
	public override string GetRequestPOSTData()
	{
		return null;
	}
	

	public override void OnDownloadCompleteHandler(HTTPProtocol req)
	{
		ActivationStatus = RedeemCodeStatus.Error;
		
		string res = req.GetStringResponse();
		if (res == null || res[0] != '1')
		{
			HandleError(res);
		}
		else
		{
			Result = ResultType.Success;
			
			ServerResponse = res.Substring(1);
			
			string[] response = ServerResponse.Split('#');
			
			// Example: reply "1x#3" splits into ["x","3"] and gives Activated with GiftType 3. A
			// second field of "-1" gives WrongCode. A success reply with any other field count
			// keeps status Error, even though Result is Success.
			if(response.Length == 2)
			{
				int giftType = -1;
				Int32.TryParse(response[1], out giftType);
				
				if(giftType == -1)
				{
					ActivationStatus = RedeemCodeStatus.WrongCode;
				}
				else
				{
					ActivationStatus = RedeemCodeStatus.Activated;
					GiftType = giftType;
				}
			}
		}
		
		if (RequestCompletedEvent != null)
			RequestCompletedEvent(this);
	}

}
