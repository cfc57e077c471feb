/*
 * Abstract base for every server request. Subclasses supply GET params and POST data and parse the
 * reply in OnDownloadCompleteHandler. The shared HandleError decodes failure replies into public
 * flags, an error code and a message. Result starts as Error, so a request reports success only
 * when a subclass sets it. OrderingType tells the caller how the request fits into the main task
 * chain.
 */
using System;
using SOLNOZO.Model;

#region Request class

/// <summary>
/// Base class for all requests.
/// </summary>
public abstract class Request {
    #region Error constants

    /// <summary>
    /// These codes are compared, as decimal strings, with the single character after the status in
    /// a failure reply, so only values 0 to 9 can ever match.
    /// </summary>
    public const Int32 ERROR_SESSION_EXPIRED = 0;
    public const Int32 ERROR_USER_OR_PASSWORD_INCORRECT = 1;
    public const Int32 ERROR_PLAYER_LOCKED = 2;
    public const Int32 ERROR_MESSAGE = 3;
    public const Int32 ERROR_MAINTENANCE = 4;
    public const Int32 ERROR_NO_DATA = 5;
    public const Int32 ERROR_TOO_MANY_REQUESTS = 6;

    /// <summary>
    /// First character of a success reply.
    /// </summary>
    public const char SUCCESS = '1';

    // DO NOT USE the following character in the URL param values
    public const string EQUAL_REPLACEMANT = ">";
    #endregion

    #region public vars
    /// <summary>
    /// Stays Error unless a subclass sees a success reply.
    /// </summary>
    public ResultType Result = ResultType.Error;
    public Boolean FailedLogin = false;
    public Boolean SessionExpired = false;
    public Boolean UserLocked = false;
    public Boolean Maintenance = false;
    public Boolean FBLogin = false;
    public Boolean AdminAuth = false;
    public bool TooManyRequests = false;
    public bool ErrorOnServer = false;
    public Int32 ErrorCode;
    public String ErrorMessage;
    public String Method;
    public long LockExpirationTick;
    public long LockCurrentServerTimeTick;

    #endregion

    #region protected vars
    public bool encodePostEnabled = true;
    #endregion

    #region properties

    /// <summary>
    /// The type of request which we want to create
    /// </summary>
    public Request.Type OrderingType { get; protected set; }

    #region enums

    /// <summary>
    /// result type of request
    /// </summary>
    public enum ResultType { Error = 0, Success = 1 }

    /// <summary>
    /// The enum that declear the oreder type on the main task chain.
    /// </summary>
    public enum Type
    {
        /// <summary>
        /// Independent is 0, so it is the OrderingType of any request whose constructor does not
        /// set one.
        /// </summary>
        Independent = 0,
        /// <summary>
        /// The status which is ignore group, we can skip or cancel it without affecting game.
        /// </summary>
        Skippable = 1,
        /// <summary>
        /// The status that must be done before the game task run to proceed the next group in main task.
        /// </summary>
        Essential = 2
    }

    #endregion

    #endregion

    #region ctor

    /// <summary>
    /// Constructor. Do not call it directly, use factory method instead.
    /// </summary>
    protected Request()
	{
	}

	#endregion
	
	#region common methods

	/// <summary>
	/// Fills in the request fields from the server response
	/// </summary>
	/// <param name="response">Full response string received from the server</param>
	protected void HandleError(string response)
	{
		Result = ResultType.Error;
		// A null or one-character reply has no error digit, so only the generic message is set and
		// every flag stays false.
		if (response == null || response.Length < 2)
		{
			ErrorMessage = "Error On Server";
			return;
		}
		// Character 0 is the status, character 1 is the error code and the rest is extra text.
		// Example: "04Down" sets Maintenance, ErrorCode 4 and ErrorMessage "Down".
		string error = response.Substring(1, 1);
		string extra = response.Substring(2);
		SessionExpired = error == ERROR_SESSION_EXPIRED.ToString();
		FailedLogin = error == ERROR_USER_OR_PASSWORD_INCORRECT.ToString();
		UserLocked = error == ERROR_PLAYER_LOCKED.ToString();
		Maintenance = error == ERROR_MAINTENANCE.ToString();
		TooManyRequests = error == ERROR_TOO_MANY_REQUESTS.ToString();
		ErrorOnServer = error == ERROR_MESSAGE.ToString();
		
		// When the code character is not a digit, the message stays generic and the whole reply is
		// sent to the server error log.
		if (!Int32.TryParse(error, out ErrorCode))
		{
			ErrorMessage = "Error On Server";
			EventsManager.Instance.LogServerError(response);
		}
		else
		{
			ErrorMessage = extra;
		}

		// A locked-player reply carries two '#'-separated dates in the extra text. Both are stored
		// as ticks so the caller can work out how long the lock lasts.
		if (UserLocked)
		{
			//extra is a string <Current Server Time>#<Expiration Date>
			string[] date = extra.Split('#');
			LockCurrentServerTimeTick = WorldStats.ParseDateTime(date[0]).Ticks;
			LockExpirationTick = WorldStats.ParseDateTime(date[1]).Ticks;
		}
	}
	#endregion

	#region abstract methods

	/// <summary>
	/// A Event handler that is emit when the request complete.
	/// </summary>
	/// <param name="req"></param>
	public abstract void OnDownloadCompleteHandler(HTTPProtocol req);
	
	/// <summary>
	/// Gets the GET-parameters which correspond to this request.
	/// if we need to convert some param please do in this method.
	/// </summary>
	/// <returns></returns>
	public abstract string GetRequestGETParams();

	/// <summary>
	/// Gets the POST-parameters (data string) which correspond to this request.
	/// if we need to convert some param please do in this method
	///
	/// </summary>
	/// <returns></returns>
	public abstract string GetRequestPOSTData();
	#endregion
}
#endregion
