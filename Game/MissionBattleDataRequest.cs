/*
 * Either loads a mission's defender for a battle or reports a finished mission battle; the
 * constructor used decides which. The load form sends only the mission id. It builds a
 * BattleContext whose Defender is the parsed player, stamped with that id and the given level
 * info. The update form sends battle state and units used in the query, with serialized battle and
 * mission data in the POST body, and reads back two random values. Both forms invoke the supplied
 * handler after parsing, whether or not it succeeded.
 */
using UnityEngine;

public delegate void OnMissionBattleDataRequestCompleteHandler(MissionBattleDataRequest req);
public class MissionBattleDataRequest : Request 
{
    public const string GET_MISSION_BATTLE_DATA_METHOD_SIGNATURE = "gmb";
    public const string UPDATE_MISSION_DATA_METHOD_SIGNATURE = "umd";
	
	private int missionId = 0;
	public SOLNOZO.Model.BattleContext BattleData = null;
	public SOLNOZO.Model.Missions MissionsData = null;
	public SOLNOZO.Model.Missions.LevelInfo CurrentLevelInfo = null;
    private int numOfUnits = 0;
	public int randomChance = 0;
	public int randomUnitsType = 0;
	
	private OnMissionBattleDataRequestCompleteHandler requestCompleteHandler;
	
	public MissionBattleDataRequest(int missionId, SOLNOZO.Model.Missions.LevelInfo levelInfo, OnMissionBattleDataRequestCompleteHandler handler)
	{
		this.Method = GET_MISSION_BATTLE_DATA_METHOD_SIGNATURE;
		this.CurrentLevelInfo = levelInfo;
		this.missionId = missionId;
		this.requestCompleteHandler += handler;
	}
	
	public MissionBattleDataRequest(SOLNOZO.Model.Missions missions, SOLNOZO.Model.BattleContext battleContext, OnMissionBattleDataRequestCompleteHandler handler)
	{
		this.Method = UPDATE_MISSION_DATA_METHOD_SIGNATURE;
		this.requestCompleteHandler += handler;
		this.MissionsData = missions;
		this.BattleData = battleContext;
		// The mission id is taken from the defender's id. The unit count is the size of the
		// rerecruitable troops list at construction time.
		this.missionId = battleContext.Defender.id;
        this.numOfUnits = battleContext.GetRerecruitableTroopsList().Count;
        OrderingType = Request.Type.Essential;
	}
	
	// Called when download is finished calls user downloadFinished method and 
	// supplied delegate.
	public override void OnDownloadCompleteHandler(HTTPProtocol req) {
		string response = req.GetStringResponse();
		
		if(response == null || response[0] != '1') {
			HandleError(response);
		} else {
			this.Result = ResultType.Success;
		
			if(this.Result == ResultType.Success && Method == GET_MISSION_BATTLE_DATA_METHOD_SIGNATURE)
			{
				string[] responseParts = response.Substring(1).Split('#');
				// The first field is a date whose ticks become the battle timestamp, and the
				// second is the defender in player string format.
				long timestamp = SOLNOZO.Model.WorldStats.ParseDateTime(responseParts[0]).Ticks;
				this.BattleData = new SOLNOZO.Model.BattleContext(timestamp);
				this.BattleData.isMission = true;
				SOLNOZO.Model.Player player = SOLNOZO.Model.Player.FromStringV01(responseParts[1], true);
				if(player == null)
				{
					// A player string that does not parse is reported as a data error, so no
					// defender is assigned.
					this.HandleError("03Data Corrupted");
				} else 
				{
					player.CurrentLevelInfo = CurrentLevelInfo;
					this.BattleData.Defender = player;
					((SOLNOZO.Model.Player)this.BattleData.Defender).id = missionId;
				}
			}
		}
		
		if(this.Result == ResultType.Success && Method == UPDATE_MISSION_DATA_METHOD_SIGNATURE)
		{
			string[] responseParts = response.Substring(1).Split('#');
			// Example: "1#40#2" splits into "", "40", "2", giving randomChance 40 and
			// randomUnitsType 2. With fewer than three parts, both stay 0.
			if (responseParts.Length > 2) {
				this.randomChance = int.Parse(responseParts[1]);
				this.randomUnitsType = int.Parse(responseParts[2]);
			}
			
		}

		if (requestCompleteHandler != null)
		    requestCompleteHandler(this);
		
		return;	
	}
	
	// Request parameters.
	public override string GetRequestGETParams() {
		if(Method == GET_MISSION_BATTLE_DATA_METHOD_SIGNATURE)
		{
				return "m=" + Method
				+ "&mid=" + missionId;
		}
		if(Method == UPDATE_MISSION_DATA_METHOD_SIGNATURE)
		{
			return "m=" + Method
				+ "&mid=" + missionId
				+ "&state=" + (int)BattleData.State
                + "&unitUsed=" + numOfUnits;
		}
		return string.Empty;
	}

	public override string GetRequestPOSTData() {
		// Only the update form has both battle and mission data, so the load form sends no body.
		// The two serialized fields are joined with '&'.
		if (BattleData != null && MissionsData != null) {
			string data = "data>" + BattleData.SerializeToStringV02();
			data += "&missionData>" + MissionsData.SerializeToStringV01();
			return data;
		}
		
		return null;
	}
	
	// on complete delegate 
	public event OnMissionBattleDataRequestCompleteHandler RequestCompletedEvent {
		add    { requestCompleteHandler += value; }
		remove { requestCompleteHandler -= value; }
	}
}
