/*
 * Carries every player-data call: loading a player by id or by name, saving the local player and
 * setting a pseudonym. It also covers a player-id call with no body, tree, bonus and quest gem
 * requests, language settings, and replay and one-time-event calls. Each constructor sets Method,
 * the fields that call needs and sometimes an ordering type. The two request builders and the
 * reply parser all switch on Method. Loaded players and missions, pseudonym verdicts, gem amounts,
 * replay data and the chat language cooldown come back through public fields. The completion
 * handler runs after every reply.
 */
using UnityEngine;
using SOLNOZO.Model;
using TD.Encryption;

public delegate void OnPlayerDataRequestCompleteHandler(PlayerDataRequest req);

public class PlayerDataRequest : Request
{
	// Method name for web service.
    public const string GET_PLAYER_DATA_METHOD_SIGNATURE = "gpd";
    public const string GET_PLAYER_DATA_BY_NAME_METHOD_SIGNATURE = "gpdbn";
    public const string UPDATE_PLAYER_DATA_METHOD_SIGNATURE = "upd";
    public const string SET_PSEUDO_SIGNATURE = "sps";
	public const string PLAYER_DATA_IDENTICAL_METHOD_SIGNATURE = "pdi";
	public const string ADD_TREE_GEMS_METHOD_SIGNATURE = "ctg";
    public const string ADD_BONUS_GEMS_METHOD_SIGNATURE = "cbg";
    public const string SET_PLAYER_GAME_LANGUAGE_METHOD = "sgl";
    public const string PROGRESS_QUEST_METHOD_SIGNATURE = "pqm";

    public const string ONE_TIME_EVENT_UPDATE = "oteu";

    // Class variables.
    public Player PlayerData = null;
    /// <summary>
    /// Set to 1 when the player was in organize mode at construction, else 0, and sent as the
    /// organizing query value.
    /// </summary>
    public int ActionInOrganizeMode;
	public Missions MissionsData = null;
	public int PlayerId = 0;
	public int collectedGemsMin = 0;
	public int collectedGemsMax = 0;
	public int collectedGems = 0;
    public int collectedHeroItemTokens = 0;
    public int collectedArtifactTokens = 0;
    public Bonus.TroopChoice collectedTroopChoice;
	public int posX = 0;
	public int posY = 0;
    public bool MainPlayer = false;
    public string pseudo = null;
    public bool isPseudoAccepted = false;
    public bool isPseudoOffending = false;
	public int treeId = 0;
    /// <summary>
    /// Set by GetRequestPOSTData when the verifier reports no update is required; the POST body is
    /// still returned.
    /// </summary>
    public bool playerUpdateRequestCancelled = false;
    public int? gameLanguage = null;
    public int? chatLanguage = null;
    public long chatLanguageCooldown = 0;

    public long time = 0;

    public const string REPLAY_SET_VALUES = "rsv";
    public const string REPLAY_SET_AS_SEEN = "rsas";
    public const string REPLAY_SET_AS_REVENGED = "rsar";
    public const string REPLAY_GET_DATA = "rgd";

    public long replayId = 0;
    public string replayData = null;

    private OnPlayerDataRequestCompleteHandler requestCompleteHandler;

    /// <summary>
    /// Leaves Method unset. The replay and one-time-event branches depend on replayId, replayData
    /// and time, which no constructor here fills.
    /// </summary>
    public PlayerDataRequest()
    {
    }
    
    // Request constructor.
    public PlayerDataRequest(int userId, bool mainPlayer, OnPlayerDataRequestCompleteHandler handler)
    {
        this.PlayerId = userId;
        this.MainPlayer = mainPlayer;
        this.Method = GET_PLAYER_DATA_METHOD_SIGNATURE;
        requestCompleteHandler += handler;
    }
	
	public PlayerDataRequest(string pseudo, bool mainPlayer, OnPlayerDataRequestCompleteHandler handler)
    {
        this.pseudo = pseudo;
        this.MainPlayer = mainPlayer;
        this.Method = GET_PLAYER_DATA_BY_NAME_METHOD_SIGNATURE;
        requestCompleteHandler += handler;
    }
    
    public PlayerDataRequest(Player playerData, OnPlayerDataRequestCompleteHandler handler)
    {
		this.PlayerData = playerData;
        this.Method = UPDATE_PLAYER_DATA_METHOD_SIGNATURE;
        requestCompleteHandler += handler;
        ActionInOrganizeMode = (playerData.actionInOrganizeMode? 1 : 0);
        // Saves and the player-id call use Skippable ordering, while the gem and quest
        // constructors below use Essential.
        this.OrderingType = Type.Skippable;
    }
    
    public PlayerDataRequest(string pseudo, OnPlayerDataRequestCompleteHandler handler)
    {
        this.pseudo = pseudo;
        this.Method = SET_PSEUDO_SIGNATURE;
        requestCompleteHandler += handler;
    }

	public PlayerDataRequest(int userId, OnPlayerDataRequestCompleteHandler handler)
	{
		this.PlayerId = userId;
		this.Method = PLAYER_DATA_IDENTICAL_METHOD_SIGNATURE;
		requestCompleteHandler += handler;
        OrderingType = Type.Skippable;
	}

    /// <summary>
    /// Either language may be null, and a null language is left out of the query.
    /// </summary>
    public PlayerDataRequest(int? gameLanguage, int? chatLanguage, OnPlayerDataRequestCompleteHandler handler)
	{
        this.gameLanguage = gameLanguage;
        this.chatLanguage = chatLanguage;
		this.Method = SET_PLAYER_GAME_LANGUAGE_METHOD;
		requestCompleteHandler += handler;
	}

	public PlayerDataRequest(OnPlayerDataRequestCompleteHandler handler, int gemsToAddMin, int gemsToAddMax, int treeId, int posX, int posY, Player playerData)
	{
		this.PlayerData = playerData;
		this.collectedGemsMin = gemsToAddMin;
		this.collectedGemsMax = gemsToAddMax;
		this.treeId = treeId;
		this.posX = posX;
		this.posY = posY;
		this.Method = ADD_TREE_GEMS_METHOD_SIGNATURE;
		requestCompleteHandler += handler;
		OrderingType = Type.Essential;
	}

	public PlayerDataRequest(OnPlayerDataRequestCompleteHandler handler, int gemsToAdd, Player playerData)
	{
		this.PlayerData = playerData;
		this.collectedGems = gemsToAdd;
		this.Method = ADD_BONUS_GEMS_METHOD_SIGNATURE;
		requestCompleteHandler += handler;
		OrderingType = Type.Essential;
	}

    public PlayerDataRequest(OnPlayerDataRequestCompleteHandler handler, int gemsToAdd, int heroItemTokensToAdd, 
                int artifactTokensToAdd, Bonus.TroopChoice troopChoice, Player playerData)
	{
		this.PlayerData = playerData;
		this.collectedGems = gemsToAdd;
        this.collectedHeroItemTokens = heroItemTokensToAdd;
        this.collectedArtifactTokens = artifactTokensToAdd;
        this.collectedTroopChoice = troopChoice;
		this.Method = PROGRESS_QUEST_METHOD_SIGNATURE;
		this.requestCompleteHandler += handler;
		OrderingType = Type.Essential;
	}
	
	// Called when download is finished calls user downloadFinished method and 
	// supplied delegate.
	public override void OnDownloadCompleteHandler(HTTPProtocol req) {
		string response = req.GetStringResponse();

		if (response == null || response[0] != '1') {
			HandleError(response);
		} else {
			this.Result = ResultType.Success;
			char[] seperator = { '#' };
			string[] temps = response.Substring(1).Split(seperator);
			if (Method == GET_PLAYER_DATA_METHOD_SIGNATURE || Method == GET_PLAYER_DATA_BY_NAME_METHOD_SIGNATURE) {
				if (temps != null) {
					// The player and missions strings are always the last two fields, and all
					// fields go to UpdateExternalVariables. A missions string of four characters
					// or fewer becomes an empty Missions.
					this.PlayerData = Player.FromStringV01(temps[temps.Length-2], true);
					this.MissionsData = (temps[temps.Length-1].Length > 4  ? Missions.FromStringV01(temps[temps.Length-1]) : new Missions());
					if (this.PlayerData == null) {
						HandleError("03Data Corrupted");
					}
					else {
                        //LocalPlayerCheck
                        bool mainPlayerCheck = false;
                        // The player counts as the main player only when its id equals the
                        // authenticated user id and the world map scene is not loaded.
                        mainPlayerCheck = (this.PlayerData.id == GameManager.Instance.GetNetworkManager().GetAuthToken().UserID) &&
                            (Application.loadedLevel != (int)ApplicationManager.LevelIndex.WORLD_MAP);
						this.PlayerData.UpdateExternalVariables(temps, mainPlayerCheck);
						
						if(this.PlayerData.tutorialStep > 0) {
							// don't use remote stored value - continue from latest tutorial step we managed to reach
							this.PlayerData.tutorialStep = -2;
						}
					}
				}
			} else if (Method == UPDATE_PLAYER_DATA_METHOD_SIGNATURE) {
				if (this.PlayerData != null) {
					// After a save, the reply's fields update the local player. The organize-mode
					// flag is cleared so a later save built from this player sends organizing=0.
					this.PlayerData.UpdateExternalVariables(temps, true);
					this.PlayerData.actionInOrganizeMode = false;
				}
			} else if (Method == SET_PSEUDO_SIGNATURE) {
                // Example: "11" marks the name accepted and "12" marks it offending; any other
                // reply leaves both false.
                isPseudoAccepted = (response.Substring(1) == "1");
                isPseudoOffending = (response.Substring(1) == "2");
			} else if (Method == ADD_TREE_GEMS_METHOD_SIGNATURE) {
				// The server picks the amount within the sent range; a reply of "137" sets
				// collectedGems to 37.
				this.collectedGems = int.Parse(response.Substring(1));
			} else if (Method == REPLAY_GET_DATA) {
				this.replayData =  temps[0];
			} else if (Method == SET_PLAYER_GAME_LANGUAGE_METHOD) {
				if (temps.Length > 0 && temps[0].Length > 0) {
                    // The first field is parsed as a long cooldown; an empty or missing field
                    // stores 0.
                    this.chatLanguageCooldown = SOLNOZO.Model.WorldStats.ParseLong(temps[0]);
                } else {
                    this.chatLanguageCooldown = 0;
                }
			}
		}

		if (requestCompleteHandler != null)
		    requestCompleteHandler(this);
    
        return;
    }
	
	// Request parameters.
	public override string GetRequestGETParams()
	{
		if(Method == GET_PLAYER_DATA_METHOD_SIGNATURE)
		{
			return "m=" + Method
                + "&playerId=" + PlayerId;
		}
		else if (Method == GET_PLAYER_DATA_BY_NAME_METHOD_SIGNATURE)
		{
			return "m=" + Method
				+ "&playerName=" + pseudo;
		}
		else if(Method == UPDATE_PLAYER_DATA_METHOD_SIGNATURE)
		{
			return "m=" + Method
				+ "&organizing=" + ActionInOrganizeMode;
		}
        else if (Method == SET_PSEUDO_SIGNATURE)
        {
            return "m=" + Method
                + "&pseudo=" + pseudo;
        }
        else if (Method == PLAYER_DATA_IDENTICAL_METHOD_SIGNATURE)
        {
            return "m=" + Method
                + "&playerId=" + PlayerId;
        }
		else if (Method == ADD_TREE_GEMS_METHOD_SIGNATURE)
		{
			return "m=" + Method
				+ "&collectedGemsMin=" + collectedGemsMin
				+ "&collectedGemsMax=" + collectedGemsMax
				+ "&posX=" + posX
				+ "&posY=" + posY;
		}
		else if (Method == ADD_BONUS_GEMS_METHOD_SIGNATURE)
		{
			return "m=" + Method
				+ "&collectedGems=" + collectedGems;
		}
        else if (Method == SET_PLAYER_GAME_LANGUAGE_METHOD)
        {
            // Example: gameLanguage 3 with chatLanguage null gives "m=sgl&gameLanguage=3".
            return "m=" + Method
                + (gameLanguage.HasValue ? "&gameLanguage=" + gameLanguage.Value : string.Empty)
                + (chatLanguage.HasValue ? "&chatLanguage=" + chatLanguage.Value : string.Empty);
        }
        else if (Method == PROGRESS_QUEST_METHOD_SIGNATURE)
        {
            // The troop choice is sent as the integer value of its enum.
            return "m=" + Method
                + "&collectedGems=" + collectedGems
                + "&collectedHeroItemTokens=" + collectedHeroItemTokens
                + "&collectedArtifactTokens=" + collectedArtifactTokens
                + "&collectedTroopChoice=" + ((int)collectedTroopChoice).ToString();
        } else if (Method == REPLAY_SET_AS_REVENGED 
			|| Method == REPLAY_SET_AS_SEEN
			|| Method == REPLAY_SET_VALUES 
			|| Method == REPLAY_GET_DATA) {
            return "m=" + Method;
        } else if(Method == ONE_TIME_EVENT_UPDATE) {
            return "m=" + Method
                    + "&t=" + time;
        }
		return string.Empty;
	}

	public override string GetRequestPOSTData() {
		// Every method holding PlayerData sends it serialized, except the player-id call, which
		// sends only its query. The replay branches are reached only when PlayerData is null.
		if (PlayerData != null && Method != PLAYER_DATA_IDENTICAL_METHOD_SIGNATURE) {
			string data = PlayerData.SerializeToStringV01();
			if (Method == UPDATE_PLAYER_DATA_METHOD_SIGNATURE) {
				PlayerDataVerifier playerDataVerifier = GameManager.Instance.playerDataVerifier;
				if (playerDataVerifier != null) {
					byte[] digest = null;
					// For saves, the verifier checks the serialized data and returns a digest.
					// When an update is required, the digest is recorded as about to be sent;
					// otherwise the cancel flag is set.
					if (playerDataVerifier.IsUpdateRequired(data,out digest)) {
						playerDataVerifier.PlayerDataAboutToSend(digest);
					} else {
						playerUpdateRequestCancelled = true;
					}
				}
			}
			data = "data>" + data;
			return data;
		} else if (Method == REPLAY_SET_AS_REVENGED ||
                  Method == REPLAY_SET_AS_SEEN) {
            // Marking a replay as seen or revenged sends only the replay id, while setting values
            // sends the stored replayData.
            return "rid>" + replayId;
        } else if(Method == REPLAY_SET_VALUES) {
			return "data>" + replayData;
		}

		return null;
	}
	
	// on complete delegate 
	public event OnPlayerDataRequestCompleteHandler RequestCompletedEvent {
		add    { requestCompleteHandler += value; }
		remove { requestCompleteHandler -= value; }
	}
}
