/*
 * Handles player sign-in and account linking through a Google game account, Facebook or a bare
 * device ID, and keeps the chosen identity in PlayerPrefs so the next start can resume it. Login
 * is the entry point: it picks a saved forced-Facebook request, a saved game-account session, a
 * saved Facebook session, the device ID or a first-time flow, in that order. Each path ends in a
 * NetworkManager login call whose result goes to GameManager's auth handler, or in a registration
 * followed by a game restart. The IG methods link or switch accounts during play and report back
 * through a callback, while UpdateAccounts feeds in the server's view of which platforms the
 * player already has. Relogin wipes the saved session keys so a restart begins from the state the
 * caller has just written.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using SOLNOZO.Model;

public class SocialPlatformsManager
{
	private const string ACTIVE_FID_PREFS_KEY = "SP_LOGGED_FID";
	private const string FB_SESSION_PREFS_KEY = "SP_SESSION_FB";
	private const string ACTIVE_GA_PREFS_KEY = "SP_LOGGED_GA";
	private const string GA_SESSION_PREFS_KEY = "SP_SESSION_GA";
	private const string REGISTER_COUNTER_PREFS_KEY = "SP_REGISTERS";
	private const string FB_CONNECTING = "FB_CONNECTING";
	private const string GA_CONNECTING = "GA_CONNECTING";
	/// <summary>
	/// Holds 0, 1 or 2: Login treats 1 as a request to sign in with Facebook and turns it into 2,
	/// the Facebook paths treat 2 as that forced login being under way, and FinalizeLoggingByFB
	/// resets it to 0.
	/// </summary>
	public static readonly string FB_FORCE_LOGIN_KEY = "SP_FORCE_FB_LOGIN";
    /// <summary>
    /// Checked with &lt;=, so stored counter values 0 through 5 pass and up to six registrations
    /// can start within one minute before the error popup appears instead.
    /// </summary>
    private const int MAX_NEW_ACC_PER_MINUTE = 5;

	public ISocialPlatformConnector GameAccountConnector { get { return gameAccountConnector; } }
	public const string PLATFORM = "google";

    public string GetFacebookID { get { return linkedFB; } }

	/// <summary>
	/// True while a saved session is being resumed, so FinalizeLoggingByGA and FinalizeLoggingByFB
	/// do not rewrite the CONNECTING markers from saved data.
	/// </summary>
	private bool inLoginProcess = false;

	private ISocialPlatformConnector gameAccountConnector;
	/// <summary>
	/// Set whenever a game account ID is known; RegisterNewAccount uses a non-null value to offer
	/// creating an account for it.
	/// </summary>
	private string gameAccountID;
	
	private ISocialPlatformConnector facebookConnector;
	private string facebookID;
	private string deviceID;
	private string sessionID;

	/// <summary>
	/// Server-reported linked accounts, each entry holding the platform name at index 0 and the
	/// account ID at index 1; null until UpdateAccounts or AddGameAccount fills it.
	/// </summary>
	private List<string[]> socialPlatforms;
	public ISocialPlatformConnector FacebookConnector { get { return facebookConnector; } }


	/// <summary>
	/// Facebook ID the server reports as linked to the current player, which is separate from the
	/// ID the connector is signed in with.
	/// </summary>
	private string linkedFB;

	

	public SocialPlatformsManager()
	{
		gameAccountConnector = new GooglePlusConnector();
		facebookConnector = new FacebookConnector();


	}
	private SocialPlatformPopupBehaviour popupCache;
	/// <summary>
	/// Looks up the popup panel by scene object name, falling back to the loading variant, and
	/// caches the component; Unity's overloaded == makes a destroyed cached component compare as
	/// null, so the lookup runs again after a scene change.
	/// </summary>
	private SocialPlatformPopupBehaviour Popup
	{
		get
		{
			if ( popupCache == null )
			{
				GameObject tempgo = GameObject.Find( "Social Platform Panel" );
				
				if( tempgo == null )
				{
					tempgo = GameObject.Find( "Social Platform Panel Loading" );
				}
				popupCache = tempgo.GetComponent<SocialPlatformPopupBehaviour>();
			}
			return popupCache;
		}
	}
	
	
	/// <summary>
	/// Stored as "minute#count", with the minute taken as GetTotalSeconds() / 60 in UTC; for
	/// example "100#3" reads as 3 during minute 100 and as 0 during minute 101, so the limit starts
	/// over each minute.
	/// </summary>
	private int RegisterCounter 
	{
        get
        {
            if (!PlayerPrefs.HasKey(REGISTER_COUNTER_PREFS_KEY)) return 0;

            string[] tmp = PlayerPrefs.GetString(REGISTER_COUNTER_PREFS_KEY).Split('#');

            long timeStamp = long.Parse(tmp[0]);
            
            if (timeStamp != DateTime.UtcNow.GetTotalSeconds() / 60) return 0;
            return int.Parse(tmp[1]);
        }
        set {
            // Always stamps the current minute, so RegisterCounter++ reads 0 in a new minute and
            // writes "minute#1".
            PlayerPrefs.SetString(REGISTER_COUNTER_PREFS_KEY, DateTime.UtcNow.GetTotalSeconds() / 60 + "#" + value);
            PlayerPrefs.Save();
        }
	}
	/// <summary>
	/// Reflects only whether the connector currently has an ID, not whether the server has that
	/// account linked to the player.
	/// </summary>
	public bool IsGALogged()
    {
		if (!string.IsNullOrEmpty(gameAccountConnector.GetID()))
			return true;
		else
			return false;
    }
    public bool IsFBLogged()
    {
        if (!string.IsNullOrEmpty(facebookConnector.GetID()))
            return true;
        else
            return false;
    }

	public bool IsFBSet()
	{
		// PlayerPrefs.GetString returns an empty string for a missing key, so a key that was never
		// written or was deleted both read as not set.
		string fid = PlayerPrefs.GetString(FB_CONNECTING);
		if(string.IsNullOrEmpty(fid))
			return false;
		else
			return true;
	}

	public bool IsGASet()
	{
		string gid = PlayerPrefs.GetString(GA_CONNECTING);
		if(string.IsNullOrEmpty(gid))
			return false;
		else
			return true;		
	}

	public bool IsGuestPlayer()
	{
		// Relies on server-side link data (socialPlatforms and linkedFB), so a player signed in on
		// a connector without a server link still counts as a guest.
		if(IsGALinked() || IsFBLinked())
			return false;
		return true;
	}

	public bool IsGALinked()
	{
		if( socialPlatforms != null )
		{
			foreach( string[] account in socialPlatforms )
			{
				if( account[0] == PLATFORM )
				{
					return true;
				}
			}
		}
		return false;
	}

	public bool IsFBLinked()
	{
		if ( linkedFB == null )
		{
			return false;
		}
		if ( linkedFB.Length <= 0 )
		{
			return false;
		}
		return true;
	}

	
	public void UpdateAccounts( string fid, string[,] accounts )
	{
		// A null or empty fid keeps the previous linkedFB, so this call cannot clear an existing
		// Facebook link.
		if ( !string.IsNullOrEmpty( fid ) )
		{
			linkedFB = fid;
		}
		// Length counts every cell of the 2D array while GetLength(0) counts rows; an empty or
		// null array leaves the old list in place, and a non-empty one replaces it completely.
		if ( accounts != null && accounts.Length > 0 )
		{
			socialPlatforms = new List<string[]>();
			for ( int i = 0; i < accounts.GetLength( 0 ); i++ )
			{
				// Only the first two columns of each row are copied, matching the platform/ID
				// layout IsGALinked expects.
				socialPlatforms.Add( new string[] { accounts[i, 0], accounts[i, 1] } );
			}
		}
	}
	
	public void AddGameAccount( string gaid, Action<bool> handler )
	{
		GameManager.Instance.GetNetworkManager().AddSocialPlatformAccount( PLATFORM, gaid, ( req ) =>
		{
            if (req.Result == Request.ResultType.Success)
            {
				// Adds to the local list on success so IsGALinked becomes true right away without
				// waiting for another UpdateAccounts.
				if( socialPlatforms == null )
				{
					socialPlatforms = new List<string[]>();
				}

                socialPlatforms.Add(new string[] { PLATFORM, gaid });
				SaveGALoggingData();
            }
            // The handler runs on failure as well, with false, so callers always receive an
            // answer.
            handler.Invoke( req.Result == Request.ResultType.Success );
		} );
	}
	
	public void AddFBAccount( string fbid, Action<bool> handler )
	{
		GameManager.Instance.GetNetworkManager().UpdateMobileAccountFacebookId( fbid, ( req ) =>
		{
            if( req.Result == Request.ResultType.Success )
            {
                // Updating linkedFB here makes IsFBLinked and IsGuestPlayer reflect the new link
                // immediately.
                linkedFB = fbid;
				SaveFBLoggingData( true );
            }
            handler.Invoke( req.Result == Request.ResultType.Success );
		} );
	}
	

    private void FinalizeLoggingByDeviceID(string id)
    {
        // With a device ID, logs in with it; without one, registers a new mobile player within the
        // per-minute limit and, once the server returns a generated device ID, stores it and calls
        // itself again so the second pass takes the login branch.
        if( id != null )
        {
            GameManager.Instance.GetNetworkManager().LoginUserByDeviceId( id, null, GameManager.GetEnvironment(), GameManager.Instance.OnAuthRequestCompleteHandler );
        }
        else if (RegisterCounter <= MAX_NEW_ACC_PER_MINUTE)
        {
            RegisterCounter++;
            GameManager.Instance.GetNetworkManager().RegisterMobilePlayer(
                    Locale.Identifier(),
                    GameManager.GetEnvironment(),
                    ( req ) =>
                    {
                        // Called before checking the result, so GameManager sees every
                        // registration outcome; a failed or empty response ends the flow here with
                        // no further login call.
                        GameManager.Instance.OnMobilePlayerRegistered(req);
                        if (req.Result == Request.ResultType.Success && req.GeneratedDeviceId != null &&
                                req.GeneratedDeviceId.Length > 0)
                        {
                            GameManager.DeviceID = req.GeneratedDeviceId;
                            FinalizeLoggingByDeviceID(GameManager.DeviceID);
                        }
                    });
        }
        else
        {
            ShowErrorOnServerAndClose();
        }
    }

	private void FinalizeLoggingByGA(string id, string session)
	{
		// Signs out of Facebook first so only the game-account session is active when the server
		// login runs.
		if ( facebookConnector != null )
        {
            facebookConnector.Disconnect(); //oturum kapatiliyor.
        }
		
		PlayerPrefs.SetString(ACTIVE_GA_PREFS_KEY, id);
		PlayerPrefs.SetString(GA_SESSION_PREFS_KEY, session);
		// Outside a resumed login this marks the account as the one chosen on this device; Login
		// later compares it with the connector's signed-in ID.
		if(!inLoginProcess)
			PlayerPrefs.SetString(GA_CONNECTING, id);
		PlayerPrefs.Save();
		
		gameAccountID = id;
		
		GameManager.Instance.GetNetworkManager().LoginUserBySocialPlatform( PLATFORM, id, session, GameManager.GetEnvironment(), GameManager.Instance.OnAuthRequestCompleteHandler );
	}
	
	private void FinalizeLoggingByFB(string id, string session)
	{
        if (gameAccountConnector != null)
        {
            gameAccountConnector.Disconnect(); //oturum kapatiliyor.
        }
		
		// A forced Facebook login (value 2) first wipes every saved session key, so the Facebook
		// keys written below become the only saved identity.
		if(PlayerPrefs.HasKey(FB_FORCE_LOGIN_KEY) && PlayerPrefs.GetInt(FB_FORCE_LOGIN_KEY) == 2)
		{
			Relogin();
		}
		PlayerPrefs.SetString(ACTIVE_FID_PREFS_KEY, id);
		PlayerPrefs.SetString(FB_SESSION_PREFS_KEY, session);
		// The CONNECTING marker is written for a fresh login or a forced one, but not when
		// CheckFacebookSession is only resuming saved data.
		if(!inLoginProcess || (PlayerPrefs.HasKey(FB_FORCE_LOGIN_KEY) && PlayerPrefs.GetInt(FB_FORCE_LOGIN_KEY) == 2))
			PlayerPrefs.SetString(FB_CONNECTING, id);
		
		// Cleared after it has been read both times above, so a forced login is handled once.
		PlayerPrefs.SetInt(FB_FORCE_LOGIN_KEY, 0);
		PlayerPrefs.Save();

		facebookID = id;
				
		GameManager.Instance.GetNetworkManager().LoginUserByFacebookId( id, session, GameManager.GetEnvironment(), GameManager.Instance.OnAuthRequestCompleteHandler );
	}

	public void SaveFBLoggingData( bool saveSession )
	{
		// Needs both a signed-in Facebook ID and loaded player data, because the session value is
		// built from the player's ID together with the Facebook ID.
		if( facebookConnector == null || string.IsNullOrEmpty( facebookConnector.GetID() ) || GameManager.GetPlayerData() == null )
		{
			return;
		}
		
		PlayerPrefs.SetString( ACTIVE_FID_PREFS_KEY, facebookConnector.GetID() );
		PlayerPrefs.SetString( FB_CONNECTING, facebookConnector.GetID() );
		// Passing false refreshes only the ID and CONNECTING keys and leaves any saved session
		// untouched.
		if ( saveSession )
		{
			PlayerPrefs.SetString( FB_SESSION_PREFS_KEY, FacebookSession.GenerateID( GameManager.GetPlayerData().id.ToString(), facebookConnector.GetID() ) );
		}
		PlayerPrefs.Save();
	}
	
	public void SaveGALoggingData()
	{
		if( gameAccountConnector == null || gameAccountConnector.GetID() == string.Empty || GameManager.GetPlayerData() == null)
		{
			return;
		}
		
		PlayerPrefs.SetString( ACTIVE_GA_PREFS_KEY, gameAccountConnector.GetID() );
		// The game-account session is built from the player ID and the game-account ID, the same
		// way FinalizeLoggingByGA receives it elsewhere.
		PlayerPrefs.SetString( GA_SESSION_PREFS_KEY, FacebookSession.GenerateIDForGA( GameManager.GetPlayerData().id.ToString(), gameAccountConnector.GetID() ) );
		PlayerPrefs.SetString( GA_CONNECTING, gameAccountConnector.GetID() );
		PlayerPrefs.Save();
	}
	
	/// <summary>
	/// Saves the Facebook identity, then restarts and reloads scene 0; if the game-account keys are
	/// absent, as after Relogin, the next Login reaches CheckFacebookSession and resumes this saved
	/// session.
	/// </summary>
	private void ReloginOnFacebook( string id, string session )
	{
		PlayerPrefs.SetString( ACTIVE_FID_PREFS_KEY, id );
		PlayerPrefs.SetString( FB_SESSION_PREFS_KEY, session );
		PlayerPrefs.SetString( FB_CONNECTING, id );
		PlayerPrefs.Save();

		// facebookID is taken from the connector rather than the id argument.
		facebookID = facebookConnector == null ? null : facebookConnector.GetID();

		GameManager.RestartGame();
		Application.LoadLevel(0);
	}

	/// <summary>
	/// Saves the game-account identity before restarting, so the next Login takes its saved
	/// game-account branch.
	/// </summary>
	private void ReloginOnGameAccount( string id, string session )
	{
		PlayerPrefs.SetString( ACTIVE_GA_PREFS_KEY, id );
		PlayerPrefs.SetString( GA_SESSION_PREFS_KEY, session );
		PlayerPrefs.SetString( GA_CONNECTING, id );
		PlayerPrefs.Save();
		
		facebookID = facebookConnector == null ? null : facebookConnector.GetID();
		gameAccountID = id;
		
		GameManager.RestartGame();
		Application.LoadLevel(0);
	}

    private void RegisterNewAccountByGA(string id)
    {
		if (RegisterCounter <= MAX_NEW_ACC_PER_MINUTE)
        {
			RegisterCounter++;
			
			gameAccountID = id;
				
			// Registers with no Facebook ID, the game-account ID and the platform name; a session
			// is expected back in GetGameAccountSession.
			GameManager.Instance.GetNetworkManager().RegisterMobilePlayer(
					null,
					id,
					PLATFORM,
					Locale.Identifier(),
					GameManager.GetEnvironment(),
					( req ) =>
					{
						GameManager.Instance.OnMobilePlayerRegistered( req );
						// Only a response with a generated device ID and a non-empty session
						// triggers the restart; any other result leaves the game where it is after
						// OnMobilePlayerRegistered.
						if ( req.Result == Request.ResultType.Success && req.GeneratedDeviceId != null &&
								req.GeneratedDeviceId.Length > 0 && req.GetGameAccountSession.Length > 0 )
						{
							ReloginOnGameAccount( id , req.GetGameAccountSession );
						}
					} );
        }
        else
        {
            // Over the per-minute limit, shows the server error popup, which quits the game.
            ShowErrorOnServerAndClose();
        }
    }

	private void RegisterNewAccountByFB( string id )
	{
        if (RegisterCounter <= MAX_NEW_ACC_PER_MINUTE)
        {
			RegisterCounter++;

            facebookID = id;

			// Passes the Facebook ID in the first slot and null for the game-account ID and
			// platform, the reverse of RegisterNewAccountByGA.
			GameManager.Instance.GetNetworkManager().RegisterMobilePlayer(
					id,
					null,
					null,
					Locale.Identifier(),
					GameManager.GetEnvironment(),
					( req ) =>
					{
						GameManager.Instance.OnMobilePlayerRegistered( req );
						if ( req.Result == Request.ResultType.Success && req.GeneratedDeviceId != null &&
								req.GeneratedDeviceId.Length > 0 && req.GetFacebookSession.Length > 0 )
						{
							ReloginOnFacebook( id, req.GetFacebookSession );
						}
					} );
        }
        else
        {
            ShowErrorOnServerAndClose();
        }
	}
	
	public void RegisterNewAccount()
	{
		// Only offers creating a game-account-based player when a game-account ID was seen
		// earlier; declining, or having no ID, falls back to the device ID path.
		if ( gameAccountID != null )
		{
			Popup.Display( true, SocialPlatformPopupBehaviour.State.Create, null, 0, ( isConfirmed ) =>
			{
				if ( isConfirmed )
				{
					RegisterNewAccountByGA( gameAccountID );
				}
				else
				{
					FinalizeLoggingByDeviceID( GameManager.DeviceID );
				}
			} );
		}
		else
		{
			FinalizeLoggingByDeviceID( GameManager.DeviceID );
		}
	}

	public void LoginToFacebook()
	{
		// Not connected leads to RegisterNewAccount; a Facebook ID already linked on the server
		// offers to load that player; an unlinked ID registers a new player for it.
		facebookConnector.CheckConnection( ( isConnected ) =>
		{
            if (isConnected)
            {
                facebookConnector.Authenticate((isLinked, mamRequest) =>
                {
                    if (isLinked)
                    {
                        Popup.Display(false, SocialPlatformPopupBehaviour.State.Load, mamRequest.username,
                            TownhallLevelOf(mamRequest), (isConfirmed) =>
                            {
                                if (isConfirmed)
                                {
                                    // The session is generated from the linked player's ID taken
                                    // from the server response, not from the current player.
                                    FinalizeLoggingByFB(facebookConnector.GetID(), FacebookSession.GenerateID(
                                            mamRequest.playerId.ToString(), facebookConnector.GetID()));
                                }
                                else
                                {
                                    // Declining during a forced login resets the flag to 0 and
                                    // reruns Login, which then skips the forced branch and resumes
                                    // a saved session or the device ID.
                                    if(PlayerPrefs.HasKey(FB_FORCE_LOGIN_KEY) && PlayerPrefs.GetInt(FB_FORCE_LOGIN_KEY) == 2)
									{
										PlayerPrefs.SetInt(FB_FORCE_LOGIN_KEY, 0);
										PlayerPrefs.Save();
										Login();
									}
									else
									{
										FinalizeLoggingByDeviceID(GameManager.DeviceID);
									}
                                }
                            });
                    }
                    else
                    {
						RegisterNewAccountByFB(facebookConnector.GetID());
                    }
                });
            }
            else
            {
				RegisterNewAccount();				
            }
        });
		}

	/// <summary>The linked account's town hall level, 1 when it came back empty or missing.</summary>
	private static int TownhallLevelOf(MobileAccountModificationRequest mamRequest)
	{
		return int.Parse(string.IsNullOrEmpty(mamRequest.townhallLevel) ? "1" : mamRequest.townhallLevel);
	}

	public void LoginFirstTime()
	{
		// Same structure as LoginToFacebook but through the game account; when there is no
		// connection the player is shown the authentication choice panel instead of being
		// registered.
		gameAccountConnector.CheckConnection( ( isConnected ) =>
		{
			if ( isConnected )
			{
				gameAccountConnector.Authenticate( ( isLinked, mamRequest ) =>
				{
					if( isLinked )
					{
						Popup.Display( true, SocialPlatformPopupBehaviour.State.Load, mamRequest.username,
								TownhallLevelOf(mamRequest), ( isConfirmed ) =>
						{
							if( isConfirmed )
							{
								FinalizeLoggingByGA( gameAccountConnector.GetID(), FacebookSession.GenerateIDForGA( 
										mamRequest.playerId.ToString(), gameAccountConnector.GetID() ) );
							}
							else
							{
								FinalizeLoggingByDeviceID( GameManager.DeviceID );
							}
						} );
					}
					else
					{
						// Stored before registering so RegisterNewAccount can reuse the ID if this
						// flow is entered again.
						gameAccountID = gameAccountConnector.GetID();
						RegisterNewAccountByGA( gameAccountConnector.GetID() );
					}
				} );
			}
			else
			{
                ShowAuthChoicePopup();
			}
		} );
	}


    private void ShowAuthChoicePopup()
    {
        GameObject go = GameObject.Find("Authentication Choice Panel");

        // Does nothing if the panel or its component is missing from the scene.
        if (go)
        {
            AuthenticationChoicePopupBehaviour popup = go.GetComponent<AuthenticationChoicePopupBehaviour>();

            if (popup)
            {
                popup.Display();
            }
        }
    }

    private void CheckFacebookSession()
    {
        // Both keys must exist; a saved ID without a session falls through to the device ID.
        if( PlayerPrefs.HasKey( ACTIVE_FID_PREFS_KEY ) && PlayerPrefs.HasKey(FB_SESSION_PREFS_KEY))
        {
							// Marks this as a resumed session so FinalizeLoggingByFB does not
							// rewrite FB_CONNECTING unless the forced flag is 2.
							inLoginProcess = true;
							FinalizeLoggingByFB(PlayerPrefs.GetString(ACTIVE_FID_PREFS_KEY), 
									PlayerPrefs.GetString(FB_SESSION_PREFS_KEY));
							inLoginProcess = false;
        }
        else if(GameManager.DeviceID != null)
        {
            GameManager.Instance.GetNetworkManager().LoginUserByDeviceId(GameManager.DeviceID, null, 
						GameManager.GetEnvironment(), GameManager.Instance.OnAuthRequestCompleteHandler );
        }
        else
        {
         LoginFirstTime();
        }
    }
    
    public void Login()
	{
			// A pending forced Facebook login takes precedence over any saved session.
			if( PlayerPrefs.HasKey(FB_FORCE_LOGIN_KEY) && PlayerPrefs.GetInt(FB_FORCE_LOGIN_KEY) == 1)
			{
				PlayerPrefs.SetInt(FB_FORCE_LOGIN_KEY, 2);
				PlayerPrefs.Save();
				LoginToFacebook();
			}
        else if( PlayerPrefs.HasKey( ACTIVE_GA_PREFS_KEY ) && PlayerPrefs.HasKey(GA_SESSION_PREFS_KEY))
        {
				inLoginProcess = true;
				gameAccountConnector.CheckConnection( ( isConnected ) =>
				{
					string gaId = PlayerPrefs.GetString(ACTIVE_GA_PREFS_KEY);
					string session = PlayerPrefs.GetString(GA_SESSION_PREFS_KEY);

					if ( isConnected )
					{
						// Resumes the saved session when no CONNECTING marker exists or when the
						// connector is signed in with that same ID; a different signed-in account
						// is sent to the authentication step below.
						if((PlayerPrefs.HasKey(GA_CONNECTING) && gaId == gameAccountConnector.GetID())
								|| !PlayerPrefs.HasKey(GA_CONNECTING))
						{
							FinalizeLoggingByGA( gaId, session);
								
						}
						else
						{	
							// Cleared before authenticating so a login chosen from the popup
							// records GA_CONNECTING as a new choice.
							inLoginProcess = false;
							gameAccountConnector.Authenticate( ( isLinked, mamRequest ) =>
							{
								// A linked account reported without a username or town hall level
								// is not offered; the CONNECTING marker is dropped and the
								// Facebook or device path runs instead.
								if ( isLinked && ( mamRequest.username == null || mamRequest.townhallLevel == null ) )
								{
									PlayerPrefs.DeleteKey(GA_CONNECTING);
									PlayerPrefs.Save();
									CheckFacebookSession();
								}
								else
								{
									// LoadWarning offers switching to the other account's existing
									// player, Link offers registering a new player for the
									// unlinked account; declining keeps the saved session but
									// forgets the CONNECTING marker.
									Popup.Display( true, isLinked ? SocialPlatformPopupBehaviour.State.LoadWarning : SocialPlatformPopupBehaviour.State.Link, 
											mamRequest.username, isLinked ? TownhallLevelOf(mamRequest) : 0, (isConfirmed) =>
									{
										if ( isConfirmed )
										{
											if ( isLinked )
											{
												FinalizeLoggingByGA( gameAccountConnector.GetID(), FacebookSession.GenerateIDForGA(
														mamRequest.playerId.ToString(), gameAccountConnector.GetID() ) );
											}
											else
											{
												gameAccountID = gameAccountConnector.GetID();
												RegisterNewAccountByGA( gameAccountConnector.GetID() );
											}
										}
										else
										{
											PlayerPrefs.DeleteKey(GA_CONNECTING);
											PlayerPrefs.Save();
											FinalizeLoggingByGA(gaId, session);
										}
									} );
								}
							} );
						}
					}
					else
					{
							// Without a connection the saved session is still resumed, but the
							// marker is dropped so the next Login does not compare IDs against it.
							PlayerPrefs.DeleteKey(GA_CONNECTING);
							PlayerPrefs.Save();
	

						FinalizeLoggingByGA(gaId, session);
					}
					// Cleared inside the callback because the resumed-session finalize above runs
					// from here.
					inLoginProcess = false;
				} );
        }
        else
        {
          CheckFacebookSession();	
        }
    }

	public void IGFacebookLogin( Action<bool> onFinish )
	{
		// Set before the Facebook flow starts; that flag's meaning lies in
		// ApplicationPauseHandler.
		ApplicationPauseHandler.isBuyingGems = true;
		
		facebookConnector.CheckConnection( ( isConnected ) =>
		{
            if (isConnected)
            {
                facebookConnector.Authenticate((isLinked, mamRequest) =>
                {
                    if (isLinked)
                    {
                        // Facebook linked to a different player: switching wipes every saved
                        // session, signs out of the game account and restarts on that player.
                        if (GameManager.GetPlayerData().id != mamRequest.playerId) //kullanici bulunuyor fb de.
                        {
                            // Shown as LoadWarning when the current player has any server link and
                            // as Load for a guest.
                            Popup.Display(false, (!IsGuestPlayer()? SocialPlatformPopupBehaviour.State.LoadWarning: SocialPlatformPopupBehaviour.State.Load), mamRequest.username,
                                isLinked ? TownhallLevelOf(mamRequest) : 0, (isConfirmed) =>
                                {
                                    if (isConfirmed)
                                    {
                                        //oturumu yenilemek gerekiyor.
										Relogin();
										gameAccountConnector.Disconnect();
										ReloginOnFacebook( facebookConnector.GetID(), FacebookSession.GenerateID(
												mamRequest.playerId.ToString(), facebookConnector.GetID() ) );
                                    }
                                    else
                                    {
										facebookConnector.Disconnect();
                                        onFinish( false ); //devam edilmiyor.
                                    }
                                } );

                        }
                        else //kullanici hesabi ile fb ciktisi ayni kisi.
                        {
							// Same player as the one already loaded, so only the local keys are
							// refreshed and the flow reports success.
							SaveFBLoggingData( true );
                            onFinish( true );
                        }
                    }
                    else
                    {
                        // Shows Create when the current player has no Facebook link and Link when
                        // it does; confirming links the ID to the current player in the first case
                        // and registers a new player in the second.
                        Popup.Display( false, !IsFBLinked() ? SocialPlatformPopupBehaviour.State.Create : SocialPlatformPopupBehaviour.State.Link, null, 0, (isConfirmed) =>
                        {
                            if ( isConfirmed )
                            {
                                if( IsFBLinked() ) //switch account.
                                {
									Relogin();
									gameAccountConnector.Disconnect();
									RegisterNewAccountByFB( facebookConnector.GetID() );
                                }
                                else //link account.
                                {
									// onFinish is passed through so the server result of the link
									// call decides success.
									AddFBAccount( facebookConnector.GetID(), onFinish );
                                }
                            }
                            else
                            {
								// Declining signs out of Facebook so the connector does not keep
								// an ID the player rejected.
								facebookConnector.Disconnect();
                                onFinish( false );
                            }
                        } );

                    }

                });
            }
            else
            {
                onFinish(false); // Login failed. So not register. User stays in hes account.
            }
        });


	}

	public void IGGameAccountLogin( Action<bool> onFinish )
	{
		// Mirrors IGFacebookLogin for the game account, with the same popup states and the same
		// switch, link and decline outcomes.
		ApplicationPauseHandler.isBuyingGems = true;
		
		gameAccountConnector.CheckConnection( ( isConnected ) =>
		{
            if (isConnected)
            {
                gameAccountConnector.Authenticate((isLinked, mamRequest) =>
                {
                    if (isLinked)
                    {
                        if (GameManager.GetPlayerData().id != mamRequest.playerId)
                        {
                            Popup.Display(true, !IsGuestPlayer() ? SocialPlatformPopupBehaviour.State.LoadWarning : SocialPlatformPopupBehaviour.State.Load, mamRequest.username,
                                              TownhallLevelOf(mamRequest), (isConfirmed) =>
                                              {
                                                  if (isConfirmed)
                                                  {
														Relogin();
														// Also signs out of the Facebook SDK directly before
														// the connector, so no Facebook session survives the
														// switch to the game account.
														if(FB.IsLoggedIn)
														{
															FB.Logout();
														}
														facebookConnector.Disconnect();
														ReloginOnGameAccount( gameAccountConnector.GetID(), FacebookSession.GenerateIDForGA(
															mamRequest.playerId.ToString(), gameAccountConnector.GetID()));
                                                  }
                                                  else
                                                  {
													gameAccountConnector.Disconnect();
                                                      onFinish(false);
                                                  }
                                              });
                        }
                        else
                        {
                            // Same player on both sides, so only the saved game-account keys are
                            // refreshed.
                            SaveGALoggingData();                            
                            onFinish(true);
                        }
                    }
                    else
                    {
                        // Create is shown when the player has no server game-account link;
                        // confirming then adds this account to the player, while with an existing
                        // link confirming registers a new player and restarts.
                        Popup.Display(true, !IsGALinked() ? SocialPlatformPopupBehaviour.State.Create : SocialPlatformPopupBehaviour.State.Link, null, 0, (isConfirmed) =>
                        {
                            if (isConfirmed)
                            {
                                if (IsGALinked())
                                {
									Relogin();
									facebookConnector.Disconnect();
									RegisterNewAccountByGA( gameAccountConnector.GetID());
                                }
                                else
                                {
                                    AddGameAccount(gameAccountConnector.GetID(), onFinish);
                                }
                            }
                            else
                            {
								gameAccountConnector.Disconnect();
                                onFinish(false);
                            }
                        });

                    }
                });
            }
            else
            {
				onFinish(false); // Login failed. So not register. User stays in hes account.
            }
        });
	}

    private void ShowErrorOnServerAndClose()
    {
        string title = "{NativeNotifications_Problem_Occured}";
        string message = "{NativeNotifications_Error_On_Server}";
        string button1 = "{OK}";

        // Whichever button is pressed, the game quits.
        SystemAlertPopup.Show(title, message, button1, (int buttonIndex) =>
        {
            GameManager.Quit();
        });
    }
	public void IGFacebookLogoff()
	{
	    // Only the CONNECTING marker is removed; the saved ID and session stay, so a later Login
	    // can still resume them.
	    PlayerPrefs.DeleteKey(FB_CONNECTING);
		PlayerPrefs.Save();
		facebookConnector.Disconnect();
	}

	public void IGGameAccountLogoff()
	{
	    PlayerPrefs.DeleteKey(GA_CONNECTING);
		PlayerPrefs.Save();
		gameAccountConnector.Disconnect();
	}
	
	/// <summary>
	/// Clears the six saved session and CONNECTING keys but leaves the forced-login flag and the
	/// registration counter, so callers write the new identity after this and then restart.
	/// </summary>
	public void Relogin()
	{
		PlayerPrefs.DeleteKey(ACTIVE_FID_PREFS_KEY);
		PlayerPrefs.DeleteKey(FB_SESSION_PREFS_KEY);
		PlayerPrefs.DeleteKey(ACTIVE_GA_PREFS_KEY);
		PlayerPrefs.DeleteKey(GA_SESSION_PREFS_KEY);
		PlayerPrefs.DeleteKey(GA_CONNECTING);
	    PlayerPrefs.DeleteKey(FB_CONNECTING);
		PlayerPrefs.Save();
	}
}
