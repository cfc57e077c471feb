/*
 * Reports a premium-currency purchase to the server without reading any answer. The factories set
 * the transaction type and the item and upgrade ids, using -1 for ids a transaction lacks. The
 * query carries the player id and the cost figures, and the POST body carries the serialized
 * player.
 */
using SOLNOZO.Model;
using UnityEngine;

public class NectarLogRequest : Request
{
    public const string NECTAR_LOG_METHOD_SIGNATURE = "nlm";
	
	public const int TRANSACTION_TYPE_BUY_TROOP = 1;
	public const int TRANSACTION_TYPE_CRAFTING = 2;
	public const int TRANSACTION_TYPE_BUY_BUILDING = 3;
	public const int TRANSACTION_TYPE_UPGRADE_TROOP = 4;
	
	// Class variables.
	private Player playerData;
	private int nectarCost;
	private int transactionType;
	// either of itemToBuy/upgradeToBuy is used depending on transaction type and the other is used for logging purpose
	private int itemId;
	private int upgradeId;

	public NectarLogRequest(Player playerData, int transactionType, int itemToBuy, int upgradeId, int cost)
	{
	    this.playerData = playerData;
		this.transactionType = transactionType;
		this.itemId = itemToBuy;
		this.upgradeId = upgradeId;
		this.nectarCost = cost;
	}

	public static NectarLogRequest RequestForBuyingTroop(Player playerData, int troopId, int cost) {
		// Example: troop 12 at cost 50 sends "m=nlm&uid=<player
		// id>&transactionType=1&itemId=12&upgradeId=-1&nectarCost=50".
		return new NectarLogRequest(playerData, NectarLogRequest.TRANSACTION_TYPE_BUY_TROOP, troopId, -1, cost);
	}

	public static NectarLogRequest RequestForUpgradingTroop(Player playerData, int troopId, int upgradeId, int cost) {
		return new NectarLogRequest(playerData, NectarLogRequest.TRANSACTION_TYPE_UPGRADE_TROOP, troopId, upgradeId, cost);
	}
	
	public static NectarLogRequest RequestForBuyingBuilding(Player playerData, int buildingId, int cost) {
		return new NectarLogRequest(playerData, NectarLogRequest.TRANSACTION_TYPE_BUY_BUILDING, buildingId, -1, cost);
	}

	public static NectarLogRequest RequestForCrafting(Player playerData, int cost) {
		return new NectarLogRequest(playerData, NectarLogRequest.TRANSACTION_TYPE_CRAFTING, -1, -1, cost);
	}
	
	// Request parameters.
	public override string GetRequestGETParams()
    {
		// The method name is written straight into the query rather than read from Method.
		return "m=nlm&uid=" + playerData.id
            + "&transactionType=" + transactionType
			+ "&itemId=" + itemId
			+ "&upgradeId=" + upgradeId
			+ "&nectarCost=" + nectarCost;
	}

	public override string GetRequestPOSTData()
    {
        if(playerData != null) {
            return "data>" + playerData.SerializeToStringV01();
		}
        
		return null;
	}
	
	/// <summary>
	/// The reply is not read, and this class has no completion event, so callers get no outcome
	/// back.
	/// </summary>
	public override void OnDownloadCompleteHandler(HTTPProtocol req)
    {
		
	}
	

}
