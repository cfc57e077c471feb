/*
 * Builds login and logout requests for the server. Each static factory sets only the fields its
 * login style needs and picks a method code, while the plain constructor on its own yields a
 * logout request. GetRequestGETParams chooses the query fields by that method code, encrypting the
 * game-account login, and no POST body is ever sent. On completion, a response starting with '1'
 * counts as success. For the login methods, or for admin auth, the rest of that response is split
 * on '#' into an AuthToken and account details. Handlers run whether or not the request succeeded.
 */
using System;
using System.Runtime.CompilerServices;
using TD.Encryption;
using SOLNOZO.Model;
using UnityEngine;

public class AuthRequest : Request
{	
	public const string AUTH_BY_USERNAME_METHOD_SIGNATURE = "abu";
	public const string AUTH_BY_FACEBOOK_METHOD_SIGNATURE = "abf";
	public const string AUTH_BY_DEVICE_METHOD_SIGNATURE = "abd";
    public const string AUTH_BY_ID_METHOD_SIGNATURE = "abi";
	public const string LOGOUT_USER_METHOD_SIGNATURE = "lou";
	public const string KICK_USER_METHOD_SIGNATURE = "kp";
	public const string AUTH_BY_GAME_ACCOUNT_METHOD_SIGNATURE = "abga";
	/// <summary>
	/// Fields a factory does not set stay null, and null concatenates as an empty string in the
	/// query, except fbid in the device query.
	/// </summary>
	private string fbid = null, username, pwd, loginTag, session, deviceId, platform, GALogin = null;
	public string gender;
	public bool chatBan = false;
	public int buys = 0;
	public int giftsCount = 0;
	public string locale;
	public string gameParams;
	public DateTime serverGlobalEndOfSeasonTime;
	private OnAuthRequestCompleteHandler completeHandler = null;
	public AuthToken Token;
	
	public AuthRequest(OnAuthRequestCompleteHandler handler) {
		// Logout is the default method code, and each factory replaces it after calling this
		// constructor.
		this.Method = LOGOUT_USER_METHOD_SIGNATURE;
		this.completeHandler += handler;
	}
	
	public event OnAuthRequestCompleteHandler RequestCompletedEvent {
		[MethodImpl(MethodImplOptions.Synchronized)]
		add{ completeHandler += value; }
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove { completeHandler -= value; }
	}
	
	public static AuthRequest UsernameAuthRequest(string username, string pwd, string tag, OnAuthRequestCompleteHandler handler) {
		var request = new AuthRequest(handler);
		request.username = username;
		request.pwd = pwd;
		request.loginTag = tag;
		request.Method = AUTH_BY_USERNAME_METHOD_SIGNATURE;
		return request;
	}
	
	public static AuthRequest FacebookAuthRequest(string fbid, string session, string tag, OnAuthRequestCompleteHandler handler) {
		var request = new AuthRequest(handler);
		request.fbid = fbid;
		request.loginTag = tag;
		request.session = session;
		request.Method = AUTH_BY_FACEBOOK_METHOD_SIGNATURE;
		return request;
	}
	
	public static AuthRequest DeviceAuthRequest(string deviceId, string facebookId, string tag, OnAuthRequestCompleteHandler handler) {
		var request = new AuthRequest(handler);
		request.deviceId = deviceId;
		request.fbid = facebookId;
		request.loginTag = tag;
		// The locale sent here is overwritten by the server's value when the login response is
		// parsed.
		request.locale = Locale.Identifier();
		request.Method = AUTH_BY_DEVICE_METHOD_SIGNATURE;
		return request;
	}
	
	public static AuthRequest SocialPlatformAuthRequest(string platform, string login, string session, string tag, OnAuthRequestCompleteHandler handler) {
		var request = new AuthRequest(handler);
		request.GALogin = login;
		request.platform = platform;
		request.loginTag = tag;
		request.session = session;
		request.locale = Locale.Identifier();
		request.Method = AUTH_BY_GAME_ACCOUNT_METHOD_SIGNATURE;
		return request;
	}

    public override void OnDownloadCompleteHandler(HTTPProtocol req)
    {
        string res = req.GetStringResponse();
        if (res == null || res.Length == 0 || res[0] != '1') {
            this.HandleError(res);
        }
        else
        {
            this.Result = Request.ResultType.Success;
            // Logout replies carry no payload, so only login codes or admin auth reach the
            // parsing.
            if (Method == AUTH_BY_USERNAME_METHOD_SIGNATURE || Method == AUTH_BY_FACEBOOK_METHOD_SIGNATURE ||
                Method == AUTH_BY_DEVICE_METHOD_SIGNATURE || Method == AUTH_BY_GAME_ACCOUNT_METHOD_SIGNATURE ||
                this.AdminAuth)
            {
                // The character '1' is dropped before splitting. At least ten '#'-separated fields
                // are required: index 0 is the numeric user id, 1 the session, 2 the server time,
                // and so on. With fewer fields the indexing throws, and int.Parse throws on
                // non-numeric text.
                string[] response = res.Substring(1).Split('#');
                this.Token = new AuthToken();
                this.Token.UserID = int.Parse(response[0]);
                this.Token.SessionID = response[1];
                // The server time at login is stored as ticks rather than as a DateTime.
                this.Token.TicksOnServerTimeAtLogin = WorldStats.ParseDateTime(response[2]).Ticks;
                this.gender = response[3];
                // The chat ban is set only when the field is exactly 1; any other number clears
                // it.
                this.chatBan = int.Parse(response[4]) == 1;
                this.buys = int.Parse(response[5]);
                this.giftsCount = int.Parse(response[6]);
				this.locale = response[7];
                this.serverGlobalEndOfSeasonTime = WorldStats.ParseDateTime(response[8]);
                this.gameParams = response[9];
				// An optional eleventh field carries forced feature settings, which are loaded
				// globally through FeatureExtensions.
				if (response.Length > 10)
				{
					FeatureExtensions.LoadForcedFromString(response[10]);
				}
            }
        }
		// The handler runs after errors too, so callers must check Result before reading Token.
		if(completeHandler != null) completeHandler.Invoke(this);
	}

	public override string GetRequestGETParams()
	{
		if(Method == AUTH_BY_USERNAME_METHOD_SIGNATURE) {
			return "m="+Method+"&v="+WorldStats.GetInstance().GetVersion()+"&username="+this.username+"&pwd="+this.pwd+"&t="+this.loginTag+"&mobile="+((Device.IsMobile())?1:0);
		} else if(Method == AUTH_BY_FACEBOOK_METHOD_SIGNATURE) {
			return "m="+Method+"&v="+WorldStats.GetInstance().GetVersion()+"&fbid="+this.fbid+"&t="+this.loginTag+"&session="+this.session+"&mobile="+((Device.IsMobile())?1:0);
		} else if(Method == AUTH_BY_DEVICE_METHOD_SIGNATURE) {			
			// A device login without a Facebook id sends "-1" instead of an empty value.
			return "m="+Method+"&v="+WorldStats.GetInstance().GetVersion()+"&deviceid="+this.deviceId+"&fbid="+((this.fbid == null)?"-1":this.fbid)+"&locale="+this.locale+"&t="+this.loginTag+"&mobile="+((Device.IsMobile())?1:0);
		} else if(Method == AUTH_BY_GAME_ACCOUNT_METHOD_SIGNATURE) {
			// Only the game-account login is encrypted; the session and other values go into the
			// query unchanged.
			string login = TripleDESCoder.Encrypt(GALogin);
			return "m="+Method+"&v="+WorldStats.GetInstance().GetVersion()+"&platform="+this.platform+"&login="+login+"&locale="+this.locale+"&session="+this.session+"&t="+this.loginTag+"&mobile="+((Device.IsMobile())?1:0);
		}
		// Logout and any other method code send just the method code and the client version.
		return "m="+Method+"&v="+WorldStats.GetInstance().GetVersion();
	}
	
    public override string GetRequestPOSTData()
	{
		return null;
	}
}
