/*
 * Asks the server for its environment name, the game server URL, the chat server IP and whether
 * this client must update. The static factory builds the request and sets the method code. The
 * query sends the client version, a mobile flag, the environment and the protocol version. Reply
 * fields are read by position, and missing trailing fields are tolerated.
 */
using System;
using Model = SOLNOZO.Model;
using SharedConstants = TD.SharedConstants;

#region ServerInfoRequest class

/// <summary>
/// Information request from the server.
/// </summary>
public class ServerInfoRequest : Request
{
    #region consts

    public const string GET_SERVER_INFO_METHOD_SIGNATURE = "gsi";
    // ProtocolIDs:
    // 0: Initial version. High backward compatibility
    // 1: Includes the number of the oldest compatible version in the server info request response.
    // 2: Response string modified to include the client version check result and the chat server IP
    //    for this client.
    private const Int32 REQUEST_VERSION = 2;

    #endregion

    #region events
    /// <summary>
    /// The event which is raised on complete.
    /// </summary>
    public event OnServerInfoRequestCompleteHandler RequestCompletedEvent;

    #endregion

    #region public vars

    public string ChatServerIP { get; private set; }
    public string GameServerURL { get; private set; }
    public bool IsClientUpdateRequired { get; private set; }
    public string ServerEnvironment { get; private set; }

    #endregion
    #region private vars

    #endregion

    #region static ctors
    /// <summary>
    /// Creates a server info request.
    /// </summary>
    /// <returns></returns>
    public static ServerInfoRequest CreateGetServerInfoRequest()
    {
        // The factory sets Method. Without it, GetRequestGETParams returns null and the handler
        // skips parsing.
        ServerInfoRequest req = new ServerInfoRequest();
        req.Method = GET_SERVER_INFO_METHOD_SIGNATURE;
        return req;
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

            // Two characters are skipped here, not one as in the other requests. Example: reply
            // "1xA#B#1#C" gives environment "A", URL "B", update required true and chat IP "C".
            string[] tokens = res.Substring(2).Split('#');

            if (Method == GET_SERVER_INFO_METHOD_SIGNATURE)
            {
                ServerEnvironment = tokens[0];
                GameServerURL = tokens.Length > 1 ? tokens[1] : null;
                // A missing or empty third token leaves IsClientUpdateRequired false, and any
                // number other than 1 also means false.
                if (tokens.Length > 2 && tokens[2].Length > 0)
                    IsClientUpdateRequired = Int32.Parse(tokens[2]) == 1;
                ChatServerIP = (tokens.Length > 3) ? tokens[3] : null;
            }
        }

        // No subscriber is added by the factory, so the caller must attach a handler before
        // sending.
        if (RequestCompletedEvent != null)
            RequestCompletedEvent(this);
    }

    public override string GetRequestGETParams()
    {
        if (Method == GET_SERVER_INFO_METHOD_SIGNATURE)
        {
            // Example: version, mobile flag and environment fill in as
            // "m=gsi&v=<version>&mobile=1&env=<env>&requestVer=2".
            return "m=" + Method + "&v=" + Model.WorldStats.GetInstance().GetVersion() + "&mobile=" + (Device.IsMobile() ? 1 : 0) +
                   "&env=" + GameManager.GetEnvironment() + "&requestVer=" + REQUEST_VERSION;
        }

        return null;
    }

    public override string GetRequestPOSTData()
    {
        return null;
    }
    #endregion
}
#endregion
