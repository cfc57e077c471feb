/*
 * Loads two player records, one for facebookUserId and one for deviceUserId, and fills two columns
 * of labels so the player can compare them before picking one. The two choice buttons are enabled
 * only once both columns are filled. Loading is a chain of network callbacks: StartVerification
 * logs in by device ID, then each completion handler starts the next request, fetching the
 * Facebook player, its guild, the device player and its guild. Every branch of the chain ends in
 * LogoutUser, whose handler either fills the labels or cancels back to the authentication prompt.
 * The four cached model fields are the shared state, and they are cleared before each fetch and on
 * every close.
 */
using UnityEngine;

public class MergeAccountsChoicePanelBehaviour : GenericPopupBehaviour
{
	/// <summary>
	/// -1 means unset. Display needs both ids above zero, so 0 is treated as unset too.
	/// </summary>
	public int facebookUserId = -1; 
	public int deviceUserId = -1; 
	public UIButton ChooseFacebookButton;
	public UIButton ChooseLocalButton;

	private SOLNOZO.Model.Player facebookPlayerData;
	private SOLNOZO.Model.Player devicePlayerData;
	private SOLNOZO.Model.Guild facebookGuildData;
	private SOLNOZO.Model.Guild deviceGuildData;
	/// <summary>
	/// Set only by Display and cleared only by the two close methods, so a second Display or Close
	/// in a row does nothing.
	/// </summary>
	private bool isDisplayed = false; 
	
	public SpriteText devicePlayerName;
	public SpriteText deviceLevel;
	public SpriteText deviceCrowns;
	public SpriteText deviceGuild;
	public SpriteText deviceTownhall;
	public SpriteText deviceWorkers;
	public SpriteText deviceGems;
	
	public SpriteText facebookPlayerName;
	public SpriteText facebookLevel;
	public SpriteText facebookCrowns;
	public SpriteText facebookGuild;
	public SpriteText facebookTownhall;
	public SpriteText facebookWorkers;
	public SpriteText facebookGems;
	
	private void Awake() 
	{
		// The class's own Start hides the base Start and only wires the buttons, so the base setup
		// is run from Awake instead.
		this.desactivateOnClose = false;
		base.Start();
	}

	private void Start() 
	{
		// The buttons call these methods by name, so renaming ChooseFacebookAccount or
		// ChooseLocalAccount breaks them without a compile error.
		this.ChooseFacebookButton.scriptWithMethodToInvoke = this;
		this.ChooseLocalButton.scriptWithMethodToInvoke = this;
		this.ChooseFacebookButton.methodToInvoke = "ChooseFacebookAccount";
		this.ChooseLocalButton.methodToInvoke = "ChooseLocalAccount";
	}
	
	public void Display() 
	{
		if(!this.isDisplayed)	
		{
			// For example, if deviceUserId is still -1, the popup is not shown and the player goes
			// straight back to the authentication prompt.
			if(this.facebookUserId > 0 && this.deviceUserId > 0)
			{
				// The buttons stay disabled until UpdateGUIElements has filled both columns, so no
				// choice can be made on empty labels.
				this.ChooseFacebookButton.controlIsEnabled = false;
				this.ChooseLocalButton.controlIsEnabled = false;
				Debug.Log("DISPLAY MERGE");
				this.isDisplayed = true;
				base.Display();
			}
			else
			{
				// The "LoadingLabel" object is looked up by name on each call, and the same lookup
				// is repeated in CancelChoice.
				GameObject.Find("LoadingLabel").GetComponent<LoadingBehaviour>().PromptForAuthenticationMethod();
			}
		}
	}
	
	/// <summary>
	/// Display does not start loading; this call must be made separately to run the request chain
	/// that ends in UpdateGUIElements.
	/// </summary>
	public void StartVerification()
	{
		GetPlayersData();
	}

	private void GetPlayersData()
	{
		// Clearing first matters because OnLogoutCompleteHandler decides by whether both player
		// fields are non-null, so leftovers from an earlier run could pass that check.
		ClearPlayerData();
		
		GameManager.Instance.GetNetworkManager().LoginUserByDeviceId(GameManager.DeviceID, null, string.Empty, new OnAuthRequestCompleteHandler(this.OnAuthRequestCompleteHandler));
	}
	
	private void ClearPlayerData()
	{
		this.devicePlayerData = null;
		this.deviceGuildData = null;
		
		this.facebookPlayerData = null;
		this.facebookGuildData = null;
	}
	
	public void OnAuthRequestCompleteHandler(AuthRequest req)
	{
		// On failure the chain stops here; the logout handler then finds both players null and
		// calls CancelChoice, so the alert and the auth prompt both appear.
		if(req.Result == Request.ResultType.Success)
		{
			//Get Facebook player
			GameManager.Instance.GetNetworkManager().GetPlayerData(this.facebookUserId, new OnPlayerDataRequestCompleteHandler(this.OnFacebookPlayerDataRequestCompleteHandler));
		}
		else
		{
			//Logout anyway
			GameManager.Instance.GetNetworkManager().LogoutUser(new OnAuthRequestCompleteHandler(this.OnLogoutCompleteHandler));
		
			//Notify the player something went wrong
			SystemAlertPopup.Show("{NativeNotifications_Problem_Occured}", "{NativeNotifications_CantGetPlayerInfo}", "{OK}",
			                      (int button) =>
								  	{
								  	}
								  );
		}
	}
	
	public void OnFacebookPlayerDataRequestCompleteHandler(PlayerDataRequest req)
	{
		if(req.Result == Request.ResultType.Success)
		{
			this.facebookPlayerData = req.PlayerData;
			
			//Get the corresponding guild
			if(this.facebookPlayerData.gid > 0)
			{
				GameManager.Instance.GetNetworkManager().GetGuildData(this.facebookPlayerData.gid, new OnGuildDataRequestCompleteHandler(this.OnFacebookGuildDataRequestCompleteHandler));
			}
			else
			{
				//Get device player
				GameManager.Instance.GetNetworkManager().GetPlayerData(this.deviceUserId, new OnPlayerDataRequestCompleteHandler(this.OnDevicePlayerDataRequestCompleteHandler));
			}
		}
		else
		{
			//Logout anyway
			GameManager.Instance.GetNetworkManager().LogoutUser(new OnAuthRequestCompleteHandler(this.OnLogoutCompleteHandler));
		
			//Notify the player something went wrong
			SystemAlertPopup.Show("{NativeNotifications_Problem_Occured}", "{NativeNotifications_CantGetPlayerInfo}", "{OK}",
			                      (int button) =>
								  	{
								  	}
								  );
		}
	}
	
	public void OnFacebookGuildDataRequestCompleteHandler(GuildDataRequest req)
	{
		if(req.Result == Request.ResultType.Success)
		{
			this.facebookGuildData = req.GuildData;
			
			//Get device player
			GameManager.Instance.GetNetworkManager().GetPlayerData(this.deviceUserId, new OnPlayerDataRequestCompleteHandler(this.OnDevicePlayerDataRequestCompleteHandler));
		}
		else
		{
			//Logout anyway
			GameManager.Instance.GetNetworkManager().LogoutUser(new OnAuthRequestCompleteHandler(this.OnLogoutCompleteHandler));
		
			//Notify the player something went wrong
			SystemAlertPopup.Show("{NativeNotifications_Problem_Occured}", "{NativeNotifications_CantGetGuildInfo}", "{OK}",
			                      (int button) =>
								  	{
								  	}
								  );
		}
	}
	
	public void OnDevicePlayerDataRequestCompleteHandler(PlayerDataRequest req)
	{
		if(req.Result == Request.ResultType.Success)
		{
			this.devicePlayerData = req.PlayerData;
			
			//Get the corresponding guild
			if(this.devicePlayerData.gid > 0)
			{
				GameManager.Instance.GetNetworkManager().GetGuildData(this.devicePlayerData.gid, new OnGuildDataRequestCompleteHandler(this.OnDeviceGuildDataRequestCompleteHandler));
			}
			else
			{
				//Logout anyway
				GameManager.Instance.GetNetworkManager().LogoutUser(new OnAuthRequestCompleteHandler(this.OnLogoutCompleteHandler));
			}
		}
		else
		{
			//Logout anyway
			GameManager.Instance.GetNetworkManager().LogoutUser(new OnAuthRequestCompleteHandler(this.OnLogoutCompleteHandler));
		
			//Notify the player something went wrong
			SystemAlertPopup.Show("{NativeNotifications_Problem_Occured}", "{NativeNotifications_CantGetPlayerInfo}", "{OK}",
			                      (int button) =>
								  	{
								  	}
								  );
		}
	}

	public void OnDeviceGuildDataRequestCompleteHandler(GuildDataRequest req)
	{
		// Both branches log out; a failed guild fetch still leaves both players loaded, so the
		// comparison is filled in behind the alert.
		if(req.Result == Request.ResultType.Success)
		{
			this.deviceGuildData = req.GuildData;
	
			//Logout
			GameManager.Instance.GetNetworkManager().LogoutUser(new OnAuthRequestCompleteHandler(this.OnLogoutCompleteHandler));
		}
		else
		{
			//Logout anyway
			GameManager.Instance.GetNetworkManager().LogoutUser(new OnAuthRequestCompleteHandler(this.OnLogoutCompleteHandler));
		
			//Notify the player something went wrong
			SystemAlertPopup.Show("{NativeNotifications_Problem_Occured}", "{NativeNotifications_CantGetGuildInfo}", "{OK}",
			                      (int button) =>
								  	{
								  	}
								  );
		}
	}
	
	/// <summary>
	/// This is the single end point of every path through the chain. It ignores the logout result
	/// itself and looks only at which player records arrived.
	/// </summary>
	public void OnLogoutCompleteHandler(AuthRequest req)
	{
		if(this.facebookPlayerData != null && this.devicePlayerData != null)
		{
			UpdateGUIElements();
		}
		else
		{
			CancelChoice();
		}
	}
	
	
	
	private void UpdateGUIElements()
	{
		this.devicePlayerName.Text = this.devicePlayerData.pseudo;
		this.deviceLevel.Text = this.devicePlayerData.level.Get().ToString();
		this.deviceCrowns.Text = "{merge_accounts_crowns} " + this.devicePlayerData.GetCrowns() + " " + SOLNOZO.Model.WorldStats.GetCurrencyCharacter(SOLNOZO.Model.ShopStats.Currency.Crowns);
		// Without guild data the label is emptied; the same holds for the
		// Facebook column below.
		if(this.deviceGuildData != null)
		{
			this.deviceGuild.Text = "{guild}: " + this.deviceGuildData.Name;
		}
		else
		{
			this.deviceGuild.Text = string.Empty;
		}
		this.deviceTownhall.Text = "{merge_accounts_townhall} " + this.devicePlayerData.townHall.level.Get();
		this.deviceWorkers.Text = "{merge_accounts_workers} x" + this.devicePlayerData.GetBuildersMaxCount();
		this.deviceGems.Text = "{merge_accounts_gems} " + this.devicePlayerData.GetHardCurrency() + " " + SOLNOZO.Model.WorldStats.GetCurrencyCharacter(SOLNOZO.Model.ShopStats.Currency.Gems);
		
		
		this.facebookPlayerName.Text = this.facebookPlayerData.pseudo;
		this.facebookLevel.Text = this.facebookPlayerData.level.Get().ToString();
		this.facebookCrowns.Text = "{merge_accounts_crowns} " + this.facebookPlayerData.GetCrowns() + " " + SOLNOZO.Model.WorldStats.GetCurrencyCharacter(SOLNOZO.Model.ShopStats.Currency.Crowns);
		if(this.facebookGuildData != null)
		{
			this.facebookGuild.Text = "{guild}: " + this.facebookGuildData.Name;
		}
		else
		{
			this.facebookGuild.Text = string.Empty;
		}
		this.facebookTownhall.Text = "{merge_accounts_townhall} " + this.facebookPlayerData.townHall.level.Get();
		this.facebookWorkers.Text = "{merge_accounts_workers} x" + this.facebookPlayerData.GetBuildersMaxCount();
		this.facebookGems.Text = "{merge_accounts_gems} " + this.facebookPlayerData.GetHardCurrency() + " " + SOLNOZO.Model.WorldStats.GetCurrencyCharacter(SOLNOZO.Model.ShopStats.Currency.Gems);
		
		
		
		this.ChooseFacebookButton.controlIsEnabled = true;
		this.ChooseLocalButton.controlIsEnabled = true;
	}
	
	public override void Close()
	{
		// The isDisplayed guard stops base.Close from running for a popup that was never shown, or
		// for one already closed.
		if(this.isDisplayed)
		{
			ClearPlayerData();
			this.isDisplayed = false;
			base.Close();
		}
	}
	
	public void CloseWithoutFading()
	{
		if(this.isDisplayed)
		{
			ClearPlayerData();
			this.isDisplayed = false;
			base.CloseWithoutFading();
		}
	}
	
	/// <summary>
	/// CloseWithoutFading does nothing if the popup was not displayed, so this also works when
	/// called from the loading chain before Display.
	/// </summary>
	public void CancelChoice()
	{
		CloseWithoutFading();
		GameObject.Find("LoadingLabel").GetComponent<LoadingBehaviour>().PromptForAuthenticationMethod();	
	}
}
