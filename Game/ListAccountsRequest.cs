/*
 * Asks the server which accounts belong to a device id and a Facebook id, and exposes the answer
 * as public fields. The GET query carries both ids and the game version, and there is no POST
 * body. OnDownloadCompleteHandler parses the '#'-separated reply into the ids and flags, then
 * raises RequestCompletedEvent; the event fires on failed replies too.
 */
using UnityEngine;

public delegate void OnListAccountsRequestCompleteHandler(ListAccountsRequest req);

public class ListAccountsRequest : Request
{
	// Method name for web service.
	public const string LIST_ACCOUNTS_METHOD_SIGNATURE = "lsa";

	// Class variables.
	private string fbid;
	private string deviceid;
	
	public bool isFacebookIdSet = false;
	public bool isDeviceIdSet = false;
	public int facebookPlayerId = 0;
	public string devicePlayerId = null;
	/// <summary>
	/// Stays -1 unless a successful reply is parsed.
	/// </summary>
	public int playersCount = -1;
	public string mobileFacebookId = null;
	public string sessionIdComponent = string.Empty;
	
	private OnListAccountsRequestCompleteHandler requestCompleteHandler;
	
	public ListAccountsRequest(string deviceid, string fbid) {
		this.deviceid = deviceid;
		this.fbid = fbid;
		this.Method = LIST_ACCOUNTS_METHOD_SIGNATURE;
	}
	
	// Called when download is finished calls user downloadFinished method and 
	// supplied delegate.
	public override void OnDownloadCompleteHandler(HTTPProtocol req) {
		string response = req.GetStringResponse();

		// A null reply, or one whose first character is not '1', goes to HandleError; the
		// completion handler below still runs.
		if(response == null || response[0] != '1') {
			HandleError(response);
		}
		else {
			this.Result = ResultType.Success;
			if (this.Method == LIST_ACCOUNTS_METHOD_SIGNATURE) {
				// Example: "1#3#57#abc#1234" splits after the status character into "", "3", "57",
				// "abc", "1234". That gives playersCount 3, facebookPlayerId 57, devicePlayerId
				// "abc" and mobileFacebookId "1234".
				string[] responseParts = response.Substring(1).Split('#');
				playersCount = int.Parse(responseParts[1]);
				facebookPlayerId = int.Parse(responseParts[2]);
				devicePlayerId = responseParts[3];
				
				isFacebookIdSet = facebookPlayerId > 0;
				// A device player id counts as set only when it is longer than one character.
				isDeviceIdSet = (devicePlayerId.Length > 1);

				if (isDeviceIdSet && responseParts.Length > 4 && IsProperFacebookID(responseParts[4])) {
					mobileFacebookId = responseParts[4];
				}
				
				// Field 5 is kept only when a Facebook player was found and the field is
				// non-empty; otherwise sessionIdComponent stays empty.
				if (isFacebookIdSet && responseParts.Length > 5 && responseParts[5].Length > 0) {
					sessionIdComponent = responseParts[5];
				}
			}
		}
		
		if (requestCompleteHandler != null)
		    requestCompleteHandler(this);
    
		return;	
	}

	// Request parameters.
	public override string GetRequestGETParams() {
		return "m=" + this.Method
            + "&v=" + SOLNOZO.Model.WorldStats.GetInstance().GetVersion()
			+ "&deviceid=" + this.deviceid
			+ "&fbid=" + this.fbid;
	}

	public override string GetRequestPOSTData() {
		return null;
	}
	
	// on complete delegate 
	public event OnListAccountsRequestCompleteHandler RequestCompletedEvent {
		add    { requestCompleteHandler += value; }
		remove { requestCompleteHandler -= value; }
	}
	
	/// <summary>
	/// Accepts only strings of at least two characters that are all digits, so "7" and "12a" are
	/// both rejected.
	/// </summary>
	private bool IsProperFacebookID(string facebookId) {
		if (facebookId == null || facebookId.Length <= 1) {
			return false;
		}
		foreach (char currentChar in facebookId) {
			if (!char.IsDigit(currentChar)) {
				return false;
			}
		}
		return true;
	}
}
