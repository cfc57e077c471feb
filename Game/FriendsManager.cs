/*
 * Keeps the player's Facebook friends and sends them gold and beer requests or gifts. Initialize
 * starts GetFriendsList, whose API callback parses the response through ParseFriendsList and
 * AddFriend and then puts friends who have the game installed first. LoadRequestsFromServer asks
 * the network manager which requests already exist. Its handler sets the ready flag, marks those
 * friends as requested and raises OnFriendsLoadedEvent. SendRequestsToFriends joins the ids and
 * starts SendFacebookRequests, which waits while another send is in flight, sends an app request
 * and reports the outcome to the caller's handler.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using SOLNOZO.Model;

public class FriendsManager : MonoBehaviour 
{
	public delegate void OnRequestsSentDelegate(bool cancelled, List<long> idsList, RequestType requestType, System.Object data);
	public delegate void OnFriendsLoaded();
	
	private List<Friend> friends = new List<Friend>();
	/// <summary>
	/// Set only by SetReady, which the server quota handler calls on success.
	/// </summary>
	private bool fullyInitialized = false;
	/// <summary>
	/// True from the moment a send starts until its Facebook callback returns, so later sends wait
	/// their turn.
	/// </summary>
	private bool sendingRequest = false;
	
	/// <summary>
	/// AddFriend increments these for each new id and does not count duplicates.
	/// </summary>
	public int  playingFriendsCount = 0;
	public int  friendsCount = 0;
	public bool beerRequestSent = false;
	public bool goldRequestSent = false;
	
	public enum RequestType
	{
		GoldRequest		= 0,
		BeerRequest		= 1,
		GoldGift		= 2,
		BeerGift		= 3,
		MysteryGift     = 4,
	}
	
	public class Friend 
	{
		public long fbid;
		public string name;
		public string pictureURL;
		public bool isPlaying;
		/// <summary>
		/// Indexed by a RequestType cast to int; slot 0 is GoldRequest and slot 1 is BeerRequest.
		/// </summary>
		public bool[] requested = {false, false};
		public bool selected = true;
		
		public Friend(long fbid, string name, string pictureURL, bool isPlaying)
		{
			this.fbid = fbid;
			this.name = name;
			this.pictureURL = pictureURL;
			this.isPlaying = isPlaying;
		}
	}
	
	public event OnFriendsLoaded OnFriendsLoadedEvent;

	public void Start () 
    {
	}

    public void Initialize()
    {
        //Load Friends List form Facebook async.
		StartCoroutine("GetFriendsList");
       
    }
	
	private IEnumerator GetFriendsList()
	{
		//If we are logged into Facebook, get the friends list in JSON format (utilizing Facebook SDK)
        if(FB.IsLoggedIn)
        {
           	FB.API ("/me/friends?fields=id,first_name,picture,installed", Facebook.HttpMethod.GET, 
			(result) => 
			{
				// A null or empty Error means success; on error the list is left as it is and
				// nothing is reported.
				if(result.Error == null || result.Error.Length == 0)
				{
					var dict = Facebook.MiniJSON.Json.Deserialize(result.Text) as Dictionary<string, object>;   
					ParseFriendsList(dict["data"] as List<object>);
					SortPlayingFriendsFirst();
				}
			});
		}

		return null;
	}

	private void ParseFriendsList(List<object> friendsList)
	{
		if(friendsList != null)
		{
			// Each entry needs id, first_name and picture.data.url; id arrives as a string and is
			// parsed to a long, and a missing installed key counts as false.
			foreach(Dictionary<string, object> friend in friendsList)
			{
				Dictionary<string, object> picture = friend["picture"] as Dictionary<string, object>;
				picture = picture["data"] as Dictionary<string, object>;
				AddFriend(long.Parse((string)friend["id"]), (string)friend["first_name"], (string)picture["url"], (friend.ContainsKey("installed") && (bool)friend["installed"]));
			}
		}
	}

	private void ParseFriendsList(string friendsJsonData)
	{
		try
		{
			// This overload expects the whole text to be a JSON array; a parse failure is logged
			// and the list is still sorted.
			var friendsList = MiniJSON.Json.Deserialize(friendsJsonData) as List<object>;
			ParseFriendsList(friendsList);
		}
		catch (System.Exception ex)
		{
			Debug.Log("Friends list parsing error: " + ex.Message + "\n" + ex.StackTrace);
		}

		SortPlayingFriendsFirst();
	}

	private void SortPlayingFriendsFirst()
	{
		//Move the friends installed the game to the front.
		friends.Sort(delegate(Friend f1, Friend f2) 
		{
			if (f1.isPlaying == f2.isPlaying) return 0;
			return f1.isPlaying ? -1 : 1;
		});
	}
	
	public bool IsReady()
	{
		return this.fullyInitialized;
	}
	public void SetReady()
	{
		this.fullyInitialized = true;
	}
	
	public void AddFriend(long id, string name, string pictureURL, bool isPlaying)
	{
		// Duplicate ids are ignored, which keeps both counters tied to unique entries.
		if(GetFriend(id) == null)
		{
			friends.Add(new Friend(id, name, pictureURL, isPlaying));
			
			if(isPlaying)
			{
				playingFriendsCount++;
			}
			friendsCount++;
		}
	}
	public void SetFriendRequested(long id, RequestType request, bool requested)
	{
		Friend f = GetFriend(id);
		if(f != null)
		{
			f.requested[(int)request] = requested;
		}
	}
	public void SetFriendSelected(long id, bool selected)
	{
		Friend f = GetFriend(id);
		if(f != null)
		{
			f.selected = selected;
		}
	}
	
	public void SetSelectedAll(bool selected)
	{
		foreach(Friend friend in friends)
		{
			friend.selected = selected;
		}
	}
	
	public Friend GetFriend(long fbid)
	{
		// A linear search that returns null when no friend has this id; the setters above rely on
		// that null.
		return friends.Find(friendToCompare => friendToCompare.fbid == fbid);
	}
	
	public List<Friend> GetFriendsForRequest(RequestType request, bool playingFriendsOnly)
	{
		// 700 only sets the starting capacity; the list grows past it if needed.
		List<Friend> tempFriends = new List<Friend>(700);
		
		foreach(Friend friend in friends)
		{
			// Keeps friends not yet sent this request type and, when playingFriendsOnly is set,
			// only those who have the game installed.
			if(!friend.requested[(int)request] && (!playingFriendsOnly || friend.isPlaying))
			{
				tempFriends.Add(friend);
			}
		}
		
		return tempFriends;
	}
	
	public List<Friend> GetFriends()
	{
		// Returns the live list, so changes a caller makes affect this manager.
		return friends;
	}
	
	public void SendRequestsToFriends(List<long> idsList, RequestType requestType, OnRequestsSentDelegate handler, System.Object data)
	{
		// These flags are set before sending and stay set even if the send later fails or is
		// cancelled.
		if(requestType == RequestType.BeerRequest)
		{
			beerRequestSent = true;
		}
		if(requestType == RequestType.GoldRequest)
		{
			goldRequestSent = true;
		}
		
		StringBuilder buffer = new StringBuilder(1000);
		
		foreach (long id in idsList)
		{
			buffer.Append(id.ToString());
			buffer.Append(',');
		}
		// Drops the trailing comma: for ids 12 and 34 the buffer goes from "12,34," to "12,34".
		if (buffer.Length > 0)
		{
			buffer.Length = buffer.Length - 1;
		}

		this.StartSecureCoroutine (SendFacebookRequests (buffer.ToString (), idsList, requestType, handler, data));
	}

	IEnumerator SendFacebookRequests(string buffer, List<long> idsList, RequestType requestType, OnRequestsSentDelegate handler, System.Object data)
	{
		// Checks once per frame until the previous request's callback clears sendingRequest.
		while (sendingRequest) {
			yield return null;
		}

		// Logged before sending, so it counts attempts rather than confirmed sends.
		EventsManager.Instance.LogFacebookGiftsSent(idsList.Count, (int)requestType);

		sendingRequest = true;
		string message = null;
		switch (requestType) 
		{
		case RequestType.GoldRequest:
			message = "Can you send me some gold?";
			break;
		case RequestType.BeerRequest:
			message = "Can you send me some beer?";
			break;
		case RequestType.GoldGift:
			message = "Here is the gold you asked!";
			break;
		case RequestType.BeerGift:
			message = "Here is the beer you asked!";
			break;
		case RequestType.MysteryGift:
			message = "Here is Mystery Gift! Send me one back!";
			break;
		}
		if (message != null) 
		{
			string[] receivers = new string[idsList.Count];
			for (int i = 0; i < idsList.Count; i ++)
			{
				receivers [i] = idsList [i].ToString ();
			}
			FB.AppRequest(message, receivers, null, null, null, string.Empty, string.Empty, (result) => {
				// Any error text reaches the handler as cancelled = true; otherwise the handler
				// gets false and the Android navigation bar is hidden again.
				if (result.Error != null && result.Error.Length > 0) {
					handler (true, idsList, requestType, data);
				} else {
					handler(false, idsList, requestType, data);
					AndroidNativeNotivication.HideAndroidNavigations();
				}
				
				// Cleared in both branches so that a waiting SendFacebookRequests can go ahead.
				sendingRequest = false;
			});
		}
		yield return null;
	}
	
	#region Server_Calls
	public void LoadRequestsFromServer(OnFriendsLoaded handler)
	{
		// Each call adds another subscriber, and every one of them fires on each later completion.
		OnFriendsLoadedEvent += handler;
		GameManager.Instance.GetNetworkManager().GetPlayerRequestsQuota(GameManager.GetPlayerData().giftsToIgnore, OnPlayerRequestsCompleteHandler);
	}
	
	public void OnPlayerRequestsCompleteHandler(GiftRequest req)
    {
		if(req.Result == Request.ResultType.Success)
        {
          	this.SetReady();

           	foreach(Gift gift in req.gifts)
            {
                // Any gift type other than BeerRequest is recorded as a GoldRequest.
                this.SetFriendRequested(gift.recipientFBID, (gift.type == Gift.GiftType.BeerRequest) ? FriendsManager.RequestType.BeerRequest : FriendsManager.RequestType.GoldRequest, true);
				
				EventsManager.Instance.LogFacebookGiftsReceived(1, (int)gift.type, gift.senderId);
            }
        }

		// Raised even when the request failed, so listeners must check IsReady to tell the two
		// cases apart.
		if(OnFriendsLoadedEvent != null)
    	{
            OnFriendsLoadedEvent();
        }
    } 
	#endregion
}    	
