/*
 * Builds the query string and POST body for several gift and troop server calls and parses their
 * replies. Each constructor picks the method signature and sets only the fields that call later
 * reads. GetRequestGETParams and GetRequestPOSTData branch on Method to encode those fields.
 * OnDownloadCompleteHandler sets Result and the output fields from the reply, then raises
 * RequestCompletedEvent. SerializeIds and DeserializeIds convert id lists to and from a
 * pipe-delimited string.
 */
using SOLNOZO.Model;
using System.Collections.Generic;

public class GiftRequest : Request
{
	public delegate void OnGiftRequestCompleteHandler(GiftRequest req);
	
	public const string DONATE_TROOPS_METHOD_SIGNATURE = "dtm"; // "Donate troops" method signature.
	public const string REQUEST_TROOPS_METHOD_SIGNATURE = "rtm"; // "Request troops" method signature.
	public const string UPDATE_GIFTS_METHOD_SIGNATURE = "ugm"; // "Update gifts" method signature.
	public const string REQUEST_RESOURCES_METHOD_SIGNATURE = "rrm"; // "Requests resources" method signature.
	public const string GET_FACEBOOK_MESSAGES_METHOD_SIGNATURE = "ggm"; // "Get facebook gifts" method signature.
	public const string GET_REQUESTS_QUOTA_METHOD_SIGNATURE = "grm"; // "Get requests quota" method signature.
	
	private Player 	playerData;
	public Gift 	gift;
	private int 	troopsAmount;
	
	/// <summary>
	/// Set only when a troop call fails and the reply carries characters from index 3 onward.
	/// </summary>
	public int 	newRequestSize; // "Request troops" & "Donate troops".
	
	// "Request resources" only.
	private List<long> playersRequestedIds;
	private int amount;
	
	public List<Gift> gifts; // Received if "facebook gifts" & "requests quota" request completed.
	
	// "Get facebook gifts" only.
	private List<int> giftsToIgnore;
	
	public GiftRequest(Player playerData, Gift gift, OnGiftRequestCompleteHandler handler)
	{
		Method = DONATE_TROOPS_METHOD_SIGNATURE;
		RequestCompletedEvent += handler;
		
		this.playerData = playerData;
		this.gift = gift;
		troopsAmount = gift.troopsAmount;
		
		OrderingType = Request.Type.Essential;
	}
	
	public GiftRequest(Player playerData, OnGiftRequestCompleteHandler handler)
	{
		Method = UPDATE_GIFTS_METHOD_SIGNATURE;
		RequestCompletedEvent += handler;
		
		this.playerData = playerData;
		
		OrderingType = Request.Type.Essential;
	}
	
	public GiftRequest(Player playerData, int troopsAmount, OnGiftRequestCompleteHandler handler)
	{
		Method = REQUEST_TROOPS_METHOD_SIGNATURE;
		RequestCompletedEvent += handler;
		
		this.playerData = playerData;
		this.troopsAmount = troopsAmount;
		
		OrderingType = Request.Type.Essential;
	}
	
	public GiftRequest(List<long> playersRequestedIds, Gift.GiftType type, int amount, OnGiftRequestCompleteHandler handler)
	{
		Method = REQUEST_RESOURCES_METHOD_SIGNATURE;
		RequestCompletedEvent += handler;
		
		this.playersRequestedIds = playersRequestedIds;
		// Sent as its integer value in the "type" GET parameter; only this constructor assigns it.
		this.type = type;
		this.amount = amount;
	}
	
	public GiftRequest(List<int> giftsToIgnore, OnGiftRequestCompleteHandler handler)
	{
		RequestCompletedEvent += handler;
		
		this.giftsToIgnore = giftsToIgnore;
	}
	
	public event OnGiftRequestCompleteHandler RequestCompletedEvent;
	
	/// <summary>
	/// Stays at the enum default for every other constructor.
	/// </summary>
	public Gift.GiftType type
	{
		get;
		private set;
	}
	
	public override void OnDownloadCompleteHandler(HTTPProtocol req)
	{
		string response = req.GetStringResponse();
		
		// A first character other than '1' marks the whole call as failed, and HandleError
		// receives the raw reply.
		if (response == null || response[0] != '1')
		{
			HandleError(response);
		}
		else if (Method == REQUEST_TROOPS_METHOD_SIGNATURE || Method == DONATE_TROOPS_METHOD_SIGNATURE)
		{
			// For troop calls, the second character reports whether the operation was accepted. On
			// refusal, everything from index 3 onward is parsed as the new request size. For
			// example, "10x25" gives Error and a newRequestSize of 25.
			if (response.Substring(1)[0] != '1')
			{
				Result = Request.ResultType.Error;
				if (response.Substring(3).Length > 0)
				{
					newRequestSize = int.Parse(response.Substring(3));
				}
			}
			else
			{
				Result = Request.ResultType.Success;
			}
		}
		else if (Method == GET_FACEBOOK_MESSAGES_METHOD_SIGNATURE || Method == GET_REQUESTS_QUOTA_METHOD_SIGNATURE)
		{
			// Everything after the status character is deserialized, and giftsToIgnore is passed
			// along. For update-gifts and request-resources replies that start with '1', Result is
			// left unchanged here.
			gifts = Gift.DeserializeGifts(response.Substring(1), giftsToIgnore);
			Result = Request.ResultType.Success;
		}
		
		// Handlers run after every reply, including failed ones, so they need to check Result.
		if (RequestCompletedEvent != null)
		{
			RequestCompletedEvent(this);
		}
	}
	
	public override string GetRequestGETParams()
	{
		if (Method == REQUEST_TROOPS_METHOD_SIGNATURE)
		{
			return "m=" + Method + "&" + 			// Method signature.
				"troopsAmount=" + troopsAmount + "&" + 	// Troops amount. 
				"guildId=" + playerData.gid; 			// Guild ID.
		}
		else if (Method == DONATE_TROOPS_METHOD_SIGNATURE)
		{
			return "m=" + Method + "&" + 				// Method signature.
				"troopsAmount=" + gift.troopsAmount + "&" + 	// Troops amount. 
				"recipientId=" + gift.recipientId + "&" +		// Recipient ID. 
				"guildId=" + playerData.gid; 			// Guild ID.
		}
		else if (Method == REQUEST_RESOURCES_METHOD_SIGNATURE)
		{
			return "m=" + Method + "&" +						// Method signature.
				"type=" + (int)type + "&" +					// Type of necessary resources.
				"amount=" + amount; 							// Amount of necessary resources.
		}
		else if (Method == UPDATE_GIFTS_METHOD_SIGNATURE)
		{			
			// The crafting token counts are computed from the player's current gifts and sent as
			// GET parameters.
			Gift.GetCraftingTokensOutput output = Gift.GetAcceptedCraftingTokens(playerData.gifts);
			
			return "m=" + Method + "&" + 			// Method signature.
				"itemCraft=" + output.HeroItemTokens + "&" +
				"artifactCraft=" + output.ArtifactTokens;
		}
		else return "m=" + Method;
	}
	
	public override string GetRequestPOSTData()
	{
		if (Method == DONATE_TROOPS_METHOD_SIGNATURE || Method == UPDATE_GIFTS_METHOD_SIGNATURE)
		{
			string result = string.Empty;
			
			if (Method == DONATE_TROOPS_METHOD_SIGNATURE)
			{
				result += "gifts>" + gift.SerializeToStringV01();
			}
			else
			{
				// Bonuses are claimed before the player data is serialized on the next step, so
				// the data sent reflects whatever the claim changed.
				playerData.ClaimBonusesFromGifts();
				result += "gifts>" + Gift.SerializeAcceptedGiftsIds(playerData.gifts);
			}
			
			// Both donate and update-gifts calls append the full serialized player data after the
			// gifts section.
			result += "&data>" + playerData.SerializeToStringV01();

			return result;
		}
		else if (Method == REQUEST_RESOURCES_METHOD_SIGNATURE)
		{
			return "playersRequested>" +
					SerializeIds(playersRequestedIds);
		}
		else return null;
	}
	
	public static string SerializeIds(List<long> ids)
    {
        // Each id is followed by "|", including the last one. For example, [5, 7] gives "5|7|",
        // and an empty list gives an empty string.
        string resultString = string.Empty;
        string delim = "|";
        
        foreach (long id in ids)
        {
            resultString += id.ToString() + delim;
        }
        
        return resultString;
    }
	
    public static List<long> DeserializeIds(string ids)
    {
        List<long> result = new List<long>();
        char delim = '|';
        
        // The trailing "|" produced by SerializeIds leaves an empty last piece. The length check
        // below skips it, so "5|7|" gives [5, 7].
        string[] idsStr = ids.Split(delim);
        
        foreach (string idStr in idsStr)
        {
            if (idStr != null && idStr.Length > 0)
            {
            	// long.Parse throws if a non-empty piece is not a number.
            	result.Add(long.Parse(idStr));
            }
        }
        return result;
    }
}
