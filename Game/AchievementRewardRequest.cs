/*
 * Reports an achievement reward to the server as an essential request. The constructor fixes the
 * method code and stores the achievement id, level and gem amount; GetRequestGETParams puts these
 * in the query string, and GetRequestPOSTData sends a serialized snapshot of the player. When the
 * download finishes, a response whose first character is '1' marks success and anything else goes
 * to HandleError. The registered handlers are called in both cases.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using SOLNOZO.Model;
public class AchievementRewardRequest : Request {

	public const string ACHIEVEMENT_REWARD_METHOD_SIGNATURE = "arm";
	
	public SOLNOZO.Model.Player PlayerData;
	public int achievementID, achievementLevel, gemReward;

	private OnAchievementRewardRequestCompleteHandler completeHandler = null;
	
	public AchievementRewardRequest(SOLNOZO.Model.Player playerData, int achID, 
		int achLevel, int gemReward, OnAchievementRewardRequestCompleteHandler handler) {
		this.PlayerData = playerData;
		this.achievementID = achID;
		this.gemReward = gemReward;
		this.achievementLevel = achLevel;
		this.Method = ACHIEVEMENT_REWARD_METHOD_SIGNATURE;
		// The constructor's handler is combined with any handlers added later through
		// RequestCompletedEvent, so all of them fire once on completion.
		this.completeHandler += handler; 
		this.OrderingType = Request.Type.Essential;
	}
	
	public event OnAchievementRewardRequestCompleteHandler RequestCompletedEvent {
		[MethodImpl(MethodImplOptions.Synchronized)]
		add{ completeHandler += value; }
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove { completeHandler -= value; }
	}

    public override void OnDownloadCompleteHandler(HTTPProtocol req)
    {
    	string res = req.GetStringResponse();
        if(res != null && res.Length > 0 && res[0] == '1') {
            this.Result = Request.ResultType.Success;
        }
        else {
			this.HandleError(res);
        }
		// Handlers run after both success and error, so they must check Result themselves.
		if(completeHandler != null) completeHandler(this);
	}

	public override string GetRequestGETParams()
	{
		// For example, achievement 7 at level 2 with 50 gems gives
		// "m=arm&achId=7&achLevel=2&reward=50".
		if(this.Method == AchievementRewardRequest.ACHIEVEMENT_REWARD_METHOD_SIGNATURE) { return "m="+this.Method+"&achId="+this.achievementID+"&achLevel="+this.achievementLevel+"&reward="+this.gemReward; }
		return string.Empty;
	}
	
    public override string GetRequestPOSTData()
	{
		// With no player data, no POST body is built and null is returned.
		if(this.PlayerData != null) {
			var param = "data>" + this.PlayerData.SerializeToStringV01();
			return param;
		}
		return null;
	}
}
