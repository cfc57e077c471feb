/*
 * Builds every account-linking call the client makes, each through a static factory that sets
 * Method and the fields that call needs. GetRequestGETParams and GetRequestPOSTData both branch on
 * Method to choose what to send, and they encrypt Facebook ids and game-account logins with
 * TripleDESCoder. OnDownloadCompleteHandler branches on Method again to fill the results: the
 * device id, player id and sessions on registration, and the session part on a Facebook id change.
 * It also fills the owner details on login checks and the linked-platform list. The completion
 * event fires after every reply, parsed or errored.
 */
using UnityEngine;
using TD.Encryption;

public delegate void OnMobileAccountModificationRequestCompleteHandler(MobileAccountModificationRequest req);

public class MobileAccountModificationRequest : Request
{
    public const string REGISTER_MOBILE_PLAYER_METHOD_SIGNATURE = "rmp";
	public const string MODIFY_MOBILE_FACEBOOKID_METHOD_SIGNATURE = "mmf";
	public const string STORE_DEVICE_TOKEN_METHOD_SIGNATURE = "sdt";
	public const string SET_CAMPAIGN_METHOD_SIGNATURE = "scamp";
	public const string CHECK_FB_LOGIN_METHOD_SIGNATURE = "cfb";
	public const string ADD_GA_LOGIN_METHOD_SIGNATURE = "agl";
	public const string LIST_GA_LOGINS_METHOD_SIGNATURE = "lga";
	public const string CHECK_GA_LOGIN_METHOD_SIGNATURE = "cgl";
	
	// Class variables.
	private string deviceid;
	private byte[] deviceToken;
	private string locale;
	private string loginTag;
	/// <summary>
	/// Filled only by a successful Facebook id change reply; null otherwise.
	/// </summary>
	private string sessionIdComponent = null;
	private string campaignSource;
	private string campaignData;
	private string session;
	private string gameAccountLogin;
	private string gameAccountTag;
	private string sessionFB;
	private string sessionGA;
	
	public string username;
	public string townhallLevel;
	public string[,] socialPlatforms;
	
	private bool chooseFacebookAccountWhenMerging = true;
	public string fbid {get; private set;}
	/// <summary>
	/// An empty string, not null, means no Android token, so GetRequestPOSTData skips the Android
	/// branch.
	/// </summary>
	private string androidDeviceToken = string.Empty;

	public int playerId {get; private set;}
	
	private OnMobileAccountModificationRequestCompleteHandler requestCompleteHandler;
	
	/// <summary>
	/// Only registration replies carry a device id, so every other method returns null here, even
	/// when a device id was passed to the constructor.
	/// </summary>
	public string GeneratedDeviceId {
		get {
			if (Method == REGISTER_MOBILE_PLAYER_METHOD_SIGNATURE) {
				return deviceid;
			}
			return null;
		}
	}
	
	public string GetFacebookSession {
		get {
			if (Method == REGISTER_MOBILE_PLAYER_METHOD_SIGNATURE) {
				return sessionFB;
			}
			return null;
		}
	}

	public string GetGameAccountSession {
		get {
			if (Method == REGISTER_MOBILE_PLAYER_METHOD_SIGNATURE) {
				return sessionGA;
			}
			return null;
		}
	}
	
	public string SessionIdComponent {
		get {
			return sessionIdComponent;
		}
	}

	public static MobileAccountModificationRequest UpdateFacebookIdRequest(string fbid) 
	{
		MobileAccountModificationRequest req = new MobileAccountModificationRequest(null, fbid);
		req.Method = MODIFY_MOBILE_FACEBOOKID_METHOD_SIGNATURE;
		// The current player's id is stored because the default query branch sends playerid only
		// when it is above 0.
		req.playerId = GameManager.GetPlayerData().id;
		return req;
	}

	public static MobileAccountModificationRequest StoreDeviceToken(string deviceid, byte[] deviceToken) 
	{
		// This byte token is hex-encoded in the POST body, while the string overload below sends
		// its token as given.
		MobileAccountModificationRequest request = new MobileAccountModificationRequest(deviceid, null);
		request.deviceToken = deviceToken;
		request.Method = STORE_DEVICE_TOKEN_METHOD_SIGNATURE;
		return request;
	}
	
	public static MobileAccountModificationRequest StoreDeviceToken(string deviceid, string deviceToken) 
	{
		MobileAccountModificationRequest request = new MobileAccountModificationRequest(deviceid, null);
		request.androidDeviceToken = deviceToken;
		request.Method = STORE_DEVICE_TOKEN_METHOD_SIGNATURE;
		return request;
	}
	
	// Register user method.
	public static MobileAccountModificationRequest RegisterMobilePlayer(
	    string locale,
	    string loginTag,
	    string fbid = null,
	    string gaid = null,
	    string platform = null) {

	    // The Facebook id goes through the constructor. The game-account login and platform tag
	    // are sent only when both are given.
	    MobileAccountModificationRequest request = new MobileAccountModificationRequest(null, fbid);
		request.locale = locale;
		request.loginTag = loginTag;
		request.gameAccountLogin = gaid;
		request.gameAccountTag = platform;
		request.Method = REGISTER_MOBILE_PLAYER_METHOD_SIGNATURE;
		return request;
	}

	public static MobileAccountModificationRequest SetCampaign(string source, string data) {
		MobileAccountModificationRequest request = new MobileAccountModificationRequest(null, null);
		request.campaignSource = source;
		request.campaignData = data;
		request.Method = SET_CAMPAIGN_METHOD_SIGNATURE;
		return request;
	}
	
	public static MobileAccountModificationRequest AddGALogin(string tag, string login) {
		MobileAccountModificationRequest request = new MobileAccountModificationRequest(null, null);
		request.gameAccountLogin = login;
		request.gameAccountTag = tag;
		request.Method = ADD_GA_LOGIN_METHOD_SIGNATURE;
		return request;
	}
	
	public static MobileAccountModificationRequest ListGALogins() {
		MobileAccountModificationRequest request = new MobileAccountModificationRequest(null, null);
		request.Method = LIST_GA_LOGINS_METHOD_SIGNATURE;
		return request;
	}
	
	public static MobileAccountModificationRequest CheckGALogin(string tag, string login) {
		MobileAccountModificationRequest request = new MobileAccountModificationRequest(null, null);
		request.gameAccountLogin = login;
		request.gameAccountTag = tag;
		request.Method = CHECK_GA_LOGIN_METHOD_SIGNATURE;
		return request;
	}
	
	public static MobileAccountModificationRequest CheckFBLogin(string login) {
		MobileAccountModificationRequest request = new MobileAccountModificationRequest(null, login);
		request.Method = CHECK_FB_LOGIN_METHOD_SIGNATURE;
		return request;
	}
	
	// Constructor
	public MobileAccountModificationRequest(string deviceid, string fbid)
	{
		this.deviceid = deviceid;
		this.fbid     = fbid;
	}
	
	// Called when download is finished calls user downloadFinished method and 
	// supplied delegate.
	public override void OnDownloadCompleteHandler(HTTPProtocol req) {
		string response = req.GetStringResponse();

		if(response == null || response[0] != '1') {
			HandleError(response);
		}
		else {
			this.Result = ResultType.Success;
			
			// Substring(0) keeps the status character, so responseParts[0] holds it and the data
			// fields start at index 1.
			string[] responseParts = response.Substring(0).Split('#');
			
			if (Method == REGISTER_MOBILE_PLAYER_METHOD_SIGNATURE) {
				// Registration fields are read only when at least five parts arrived. Otherwise
				// deviceid stays null and both sessions stay null.
				if(responseParts.Length > 4) {
					deviceid = responseParts[1];  // device id generated sometimes, even for registered users
					playerId = int.Parse(responseParts[2]);
                    sessionFB = responseParts[3];
                    sessionGA = responseParts[4];
				}
			} else if (Method == MODIFY_MOBILE_FACEBOOKID_METHOD_SIGNATURE) {
				sessionIdComponent = responseParts[1];
			} else if (Method == CHECK_GA_LOGIN_METHOD_SIGNATURE || Method == CHECK_FB_LOGIN_METHOD_SIGNATURE) {
				// Both login checks read the owning player's id, name and town hall level from
				// fields 1 to 3.
				playerId = int.Parse(responseParts[1]);
				username = responseParts[2];
				townhallLevel = responseParts[3];
			} else if (Method == LIST_GA_LOGINS_METHOD_SIGNATURE) {
				if (responseParts.Length > 1) {
					fbid = TripleDESCoder.Decrypt(responseParts[1]);
					// A decrypted value of "-1" means no Facebook id is linked, and it is stored
					// as null.
					if (fbid == "-1")
						fbid = null;
					// Field 1 is the Facebook id, and the rest are pairs of a tag and an encrypted
					// login. For example, 6 parts give 6 / 2 - 1 = 2 platforms, read from indices
					// 2-3 and 4-5. With 7 parts, the odd last field is ignored.
					int numOfPlatforms = responseParts.Length / 2 - 1;
					socialPlatforms = new string[numOfPlatforms, 2];
					for (int i = 0; i < numOfPlatforms; i++) {
						socialPlatforms[i, 0] = responseParts[2*i + 2];
						socialPlatforms[i, 1] = TripleDESCoder.Decrypt(responseParts[2*i + 3]);
					}
				}
			}
			
		}
		
		if (requestCompleteHandler != null)
		    requestCompleteHandler(this);
    
		return;	
	}

	// Request parameters.
	public override string GetRequestGETParams() {
		string parameters = null;
		if (Method == REGISTER_MOBILE_PLAYER_METHOD_SIGNATURE) {
			parameters = "m=" + Method
                         + "&v=" + SOLNOZO.Model.WorldStats.GetInstance().GetVersion()
					     + "&locale=" + locale
					     + "&t=" + loginTag
                         + (fbid == null ? string.Empty : "&fbid=" + TripleDESCoder.Encrypt(fbid))
					     + (gameAccountLogin == null || gameAccountTag == null // the pair of params needs to be set together
					     		? string.Empty : "&gaid=" + TripleDESCoder.Encrypt(gameAccountLogin) + "&platform=" + gameAccountTag);
		}
		else if(Method == ADD_GA_LOGIN_METHOD_SIGNATURE || Method == CHECK_GA_LOGIN_METHOD_SIGNATURE) {
			parameters = "m=" + Method
				+ "&platform=" + gameAccountTag
				+ "&login=" + TripleDESCoder.Encrypt(gameAccountLogin);
        }
		else if(Method == CHECK_FB_LOGIN_METHOD_SIGNATURE) {
			parameters = "m=" + Method
				+ "&fbid=" + TripleDESCoder.Encrypt(fbid);
		}
		else if(Method == LIST_GA_LOGINS_METHOD_SIGNATURE) {
			parameters = "m=" + Method;
		}
        else {
    		// Covers Facebook id changes, token storage and campaign setting. Each optional field
    		// is appended only when set, so a token request sends deviceid but no fbid or
    		// playerid.
    		parameters = "m=" + Method
                         + "&v=" + SOLNOZO.Model.WorldStats.GetInstance().GetVersion()
    					 + (deviceid == null ? string.Empty : "&deviceid=" + deviceid)
                         + (fbid == null ? string.Empty : "&fbid=" + TripleDESCoder.Encrypt(fbid))
    					 + (playerId <= 0 ? string.Empty : "&playerid=" + playerId.ToString())
                         + (campaignSource == null ? string.Empty : "&campaign=" + campaignSource)
						     ;
		}

		return parameters;
	}

	public override string GetRequestPOSTData() {

		// A byte token is checked before every other body. BitConverter gives "0A-FF" for bytes
		// 0x0A and 0xFF, and removing the dashes sends "0AFF".
		if (deviceToken != null) {
			string deviceTokenString = System.BitConverter.ToString(deviceToken).Replace("-", string.Empty);
			return "data>" + deviceTokenString;
		}
		if (androidDeviceToken != null && androidDeviceToken != string.Empty) {
			return "data>" + androidDeviceToken;
		}
		if (Method == SET_CAMPAIGN_METHOD_SIGNATURE) {
			// '&' separates POST fields, so each '&' in the campaign data is replaced with
			// CAMPAIGN_PARAMS_SEPARATOR_REPLACEMENT before sending.
			return "data>" + campaignData.Replace("&", CAMPAIGN_PARAMS_SEPARATOR_REPLACEMENT);
		}
		return null;

	}
	
	// on complete delegate 
	public event OnMobileAccountModificationRequestCompleteHandler RequestCompletedEvent {
		add    { requestCompleteHandler += value; }
		remove { requestCompleteHandler -= value; }
	}
	
	private const string CAMPAIGN_PARAMS_SEPARATOR_REPLACEMENT = "__next_param__";

}
