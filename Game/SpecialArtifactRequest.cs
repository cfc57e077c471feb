/*
 * Activates an artifact on the server. The artifact's storage id goes in the query and the
 * serialized player is posted as the body. On success the reply, minus its status character, is
 * kept raw in ServerResponse. Completion is delivered through a private event, so only the handler
 * passed to the constructor is notified.
 */
using System;
using Model = SOLNOZO.Model;

public class SpecialArtifactRequest : Request {
	
    private const string ACTIVATE_SPECIAL_ARTIFACT_METHOD = "ala";
    private Model.Artifact m_artifact;
    private Model.Player m_player;

	#region events
    /// <summary>
    /// The event which is raised on complete.
    /// </summary>
    private event Action<SpecialArtifactRequest> m_requestCompletedEvent;
	#endregion

	/// <summary>
	/// The server response to original request
	/// </summary>
    public string ServerResponse { get; private set; }

	// constructor
    public SpecialArtifactRequest(Model.Player player, Model.Artifact artifact, Action<SpecialArtifactRequest> handler)
	{
        Method = ACTIVATE_SPECIAL_ARTIFACT_METHOD;
        m_requestCompletedEvent += handler;
        m_artifact = artifact;
        m_player = player;
        // Essential means the main task chain must finish this request before it moves on to the
        // next group.
        OrderingType = Type.Essential;
	}

	#region common methods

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

        if (m_requestCompletedEvent != null)
            m_requestCompletedEvent(this);
	}

	/// <summary>
	/// Gets the GET-parameters which correspond to this request.
	/// if we need to convert some param please do in this method.
	/// </summary>
	/// <returns></returns>
	public override string GetRequestGETParams()
	{
        // m_artifact must be set. Its StorageID picks which stored artifact is activated.
        return "m=" + Method + "&stid=" + m_artifact.StorageID;
	}

	/// <summary>
	/// Gets the POST-parameters (data string) which correspond to this request.
	/// if we need to convert some param please do in this method
	///
	/// </summary>
	/// <returns></returns>
	public override string GetRequestPOSTData()
	{
        // "data>" uses EQUAL_REPLACEMANT in place of '='. The player is serialized when the body
        // is built, not at construction, so later changes to the player are included.
        return "data>" + m_player.SerializeToStringV01();
	}
	#endregion
}
