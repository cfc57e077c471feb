/*
 * Lets the player choose an amount of beer or gold to donate toward one guild upgrade track, shows
 * the current and next level of that track, and sends the donation to the server. Display reads
 * the track data for entries level-1 and level, then fills the icons, stars, bars and texts of
 * both frames. The plus and minus buttons change donationValue in steps of minDonationStep.
 * Holding a button speeds this up in Update, and every change is clamped by DonationSubstractCheck
 * and DonationAddCheck and then redrawn by UpdateProgressBar. OnButtonDonate spends the currency
 * and adds honor before the request is answered, and OnGuildDataRequestCompleteHandler either
 * keeps those changes or gives them back.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using SOLNOZO.Model;

public class DonateToGuildPanelBehaviour : GenericPopupBehaviour
{
	public GameObject starPrefab;
	public UIButton donateButton;
	public UIButton plusButton;
	public UIButton minusButton;
	
	/// <summary>
	/// Pending donation amount, read and written only through Get and Set. Start creates it at
	/// 1000, and it keeps its value between Display calls, so Display clamps it again each time.
	/// </summary>
	private SOLNOZO.Helpers.LongProtected donationValue;
	public SpriteText donationValueLabel;
	public SpriteText frame1Description;
	public SpriteText frame2Description;
	public SpriteText honorToGain;
	
	public PackedSprite beerIcon;
	public PackedSprite goldIcon;
	
	public UIProgressBar [] contributeBar;
	public UIProgressBar [] valueBar;
	
	public GameObject CurrentFrame;
	public GameObject NextFrame;
	
	/// <summary>
	/// Seconds the plus or minus button has been held. Any single click and any clamp reset it to
	/// 0, which stops the acceleration in Update.
	/// </summary>
	public float buttonTimer = 0;
	/// <summary>
	/// Indexes into both bar arrays: 0 shows the state already reached and 1 shows the preview that
	/// includes the pending donation.
	/// </summary>
	public const int PROGRESSBAR_CURRENT = 0;
	public const int PROGRESSBAR_UPDATE = 1;
	
	/// <summary>
	/// Amount already donated inside the current level, not the total for the track.
	/// </summary>
	private long CurrentDonation = 0;
	private int minDonationStep = 1000;
	/// <summary>
	/// Cost of the current level step. Display replaces this starting value before it is used.
	/// </summary>
	private long MaxDonationForThisLevel = 100000; 
	/// <summary>
	/// Upper limit for a single donation, applied in DonationAddCheck on top of the balance and
	/// level limits.
	/// </summary>
	private long MaxDonation = 8640000;
	
	private GuildDonationStats.Type type;
	private int guildId;
	private int donationLevel;
	/// <summary>
	/// showLevelUp and honorGained are set when donating, read in the request handler, and reset
	/// there.
	/// </summary>
	private bool showLevelUp;
	private int honorGained;
	
	private ContributionPage contributionPage;

	public void Start()
	{
		// Plus and minus share one handler, and the Data flag tells it whether to add (true) or
		// subtract (false).
		donateButton.AddValueChangedDelegate(OnButtonDonate);
		plusButton.AddValueChangedDelegate(OnDonationValueButton);
		plusButton.Data = true;
		minusButton.AddValueChangedDelegate(OnDonationValueButton);
		minusButton.Data = false;

		
		donationValue = new SOLNOZO.Helpers.LongProtected( 1000 );
		base.Start();
		
		
	}
	public void Display( GuildDonationStats.Type type, int guildId, int level, long TotalCurrentDonation, ContributionPage contributionPage)
	{
		var data = WorldStats.GetInstance().GetGuildDonationStats();
		this.type = type;
		this.guildId = guildId;
		donationLevel = level;
		donateButton.controlIsEnabled = true;
		showLevelUp = false;
		honorGained = 0;
		this.contributionPage = contributionPage;
		
		// In both frames only the icon group that matches the donation type stays active.
		CurrentFrame.transform.FindChild("DonationIcon").gameObject.SetActive(type == GuildDonationStats.Type.DONATION_SIZE);
		CurrentFrame.transform.FindChild("GuildSizeIcon").gameObject.SetActive(type == GuildDonationStats.Type.GUILD_SIZE);
		NextFrame.transform.FindChild("DonationIcon").gameObject.SetActive(type == GuildDonationStats.Type.DONATION_SIZE);
		NextFrame.transform.FindChild("GuildSizeIcon").gameObject.SetActive(type == GuildDonationStats.Type.GUILD_SIZE);
		
		CurrentFrame.transform.FindChild("WarIcon").gameObject.SetActive(type == GuildDonationStats.Type.GUILD_WARS);
		NextFrame.transform.FindChild("WarIcon").gameObject.SetActive(type == GuildDonationStats.Type.GUILD_WARS);
		
		if (type == GuildDonationStats.Type.DONATION_SIZE)
		{
			// Extra figures appear from level 6 and from level 11. For example, level 5 shows one
			// in the current frame and two in the next frame, which stands for level 6.
			CurrentFrame.transform.FindChild("DonationIcon").transform.FindChild("OrangeGuyIcon2").gameObject.SetActive(level > 5);
			CurrentFrame.transform.FindChild("DonationIcon").transform.FindChild("OrangeGuyIcon3").gameObject.SetActive(level > 10);
			NextFrame.transform.FindChild("DonationIcon").transform.FindChild("OrangeGuyIcon2").gameObject.SetActive((level+1) > 5);
			NextFrame.transform.FindChild("DonationIcon").transform.FindChild("OrangeGuyIcon3").gameObject.SetActive((level+1) > 10);
		}
		
		if (type == GuildDonationStats.Type.GUILD_SIZE)
		{
			// The frame index goes up once per five levels. At level 5 the current frame uses
			// (5-1)/5 = 0 and the next frame uses 5/5 = 1.
			CurrentFrame.transform.FindChild("GuildSizeIcon").GetComponent<PackedSprite>().SetFrame(0, (level-1)/5);
			NextFrame.transform.FindChild("GuildSizeIcon").GetComponent<PackedSprite>().SetFrame(0, level/5);
			
		}
		
		if(type == GuildDonationStats.Type.GUILD_WARS)
		{
			// The sprite loads through a callback, so the horns are set once loading completes,
			// for level in the current frame and level+1 in the next.
			CurrentFrame.transform.FindChild("WarIcon").GetComponent<SpriteLoader>().Load(delegate (GameObject iconRoot) {
				SetWarhornIcons(iconRoot, level);
			}, false);
			
			NextFrame.transform.FindChild("WarIcon").GetComponent<SpriteLoader>().Load(delegate (GameObject iconRoot) {
				SetWarhornIcons(iconRoot, level + 1);
			}, false);
		}
		
		// Entry level describes the level being worked toward and entry level-1 the level already
		// reached, so level must be at least 1 and less than the entry count. If entry level-1 has
		// a total price of 300000 and the guild total is 350000, CurrentDonation is 50000.
		MaxDonationForThisLevel = data[(int)type][level].GetPriceDiffFromPreviousLevel();
		CurrentDonation = TotalCurrentDonation - data[(int)type][level-1].GetTotalPrice();
		
		// Limits the amount to the player's balance rounded down to a multiple of 1000 (a balance
		// of 12345 gives 12000), and then to what is left of the level.
		if(donationValue.Get() > (type == GuildDonationStats.Type.DONATION_SIZE? GameManager.GetPlayerData().GetBeer() : GameManager.GetPlayerData().GetGold() ))
			donationValue.Set((type == GuildDonationStats.Type.DONATION_SIZE? GameManager.GetPlayerData().GetBeer() : GameManager.GetPlayerData().GetGold() )/1000*1000);
		if(donationValue.Get() > MaxDonationForThisLevel - CurrentDonation)
		{
			donationValue.Set(MaxDonationForThisLevel - CurrentDonation );
		}
		
		donationValueLabel.Text = "" + donationValue.Get();
		
		if (type == GuildDonationStats.Type.GUILD_WARS)
		{
			// Guild wars cycles through 1 to 3 stars and the other types through 1 to 5. At guild
			// wars level 4 the current frame gets (4-1)%3+1 = 1 star and the next frame 4%3+1 = 2.
			// At level 5 of another type the counts are 5 and 1.
			ShowStars((level-1)%3+1, CurrentFrame.transform.FindChild("StarsList").gameObject);
			ShowStars((level)%3+1, NextFrame.transform.FindChild("StarsList").gameObject);
		}
		else
		{
			ShowStars((level-1)%5+1, CurrentFrame.transform.FindChild("StarsList").gameObject);
			ShowStars((level)%5+1, NextFrame.transform.FindChild("StarsList").gameObject);
		}
		
		// Both bars show fractions of the level cost. With 50000 of 100000 done and 10000 pending,
		// the bars are at 0.5 and 0.6, and the label shows 60000 over 100000.
		contributeBar[PROGRESSBAR_CURRENT].Value = CurrentDonation/(float)MaxDonationForThisLevel;
		contributeBar[PROGRESSBAR_UPDATE].Value = contributeBar[0].Value + donationValue.Get()/(float)MaxDonationForThisLevel;
		contributeBar[PROGRESSBAR_UPDATE].transform.FindChild("Label").GetComponent<SpriteText>().Text = WorldStats.AddSpacesForBigNumbers((CurrentDonation + donationValue.Get()).ToString()) + "/" + WorldStats.AddSpacesForBigNumbers(MaxDonationForThisLevel.ToString());
		
		// The value bars are scaled against the value of the last entry in the track. The label
		// shows the current value and the increase the next level brings.
		valueBar[PROGRESSBAR_CURRENT].Value = data[(int)type][level-1].GetValue()/(float)data[(int)type][data[(int)type].Count-1].GetValue();
		valueBar[PROGRESSBAR_UPDATE].Value = data[(int)type][level].GetValue()/(float)data[(int)type][data[(int)type].Count-1].GetValue();		
		valueBar[PROGRESSBAR_UPDATE].transform.FindChild("Label").GetComponent<SpriteText>().Text = data[(int)type][level-1].GetValue() + "(+" + (data[(int)type][level].GetValue() - data[(int)type][level-1].GetValue()) + ")";
		
		valueBar[PROGRESSBAR_CURRENT].transform.FindChild("ProgressBar2Label").GetComponent<SpriteText>().Text = type == GuildDonationStats.Type.DONATION_SIZE? "{guild_donation_page_donation_size}" : type == GuildDonationStats.Type.GUILD_WARS ? "{guild_donation_page_war_horns}" : "{guild_donation_page_guild_size}";
		transform.FindChild("TitleBack").transform.FindChild("Title").GetComponent<SpriteText>().Text = type == GuildDonationStats.Type.DONATION_SIZE? "{guild_donation_page_donation_size}" : type == GuildDonationStats.Type.GUILD_WARS ? "{guild_donation_page_guild_wars}" : "{guild_donation_page_guild_size}";
		
		Color Yellow = new Color(255.0f / 255.0f, 250.0f / 255.0f, 188.0f / 255.0f);
		string description = Yellow+ "{guild_donation_page_donation_level}\n" +Color.white + (type == GuildDonationStats.Type.DONATION_SIZE? " {guild_donation_page_donation_donation_size_bonus}" : type == GuildDonationStats.Type.GUILD_WARS ? "{guild_donation_page_donation_wars_bonus}" : "{guild_donation_page_donation_guild_size_bonus}");

		// $l and $d are filled with the level number and that level's value: the current level in
		// the first frame, the next level in the second.
		frame1Description.SetText(description,new Dictionary<string, string> { { "$l", level.ToString() } , { "$d", data[(int)type][level-1].GetValue().ToString() }}, false);
		frame2Description.SetText(description, new Dictionary<string, string> { { "$l", (level+1).ToString() } , { "$d", data[(int)type][level].GetValue().ToString() }}, false);
		
		// The honor preview is 0.2% of the amount, rounded; 10000 shows 20. OnButtonDonate uses
		// the same formula.
		honorToGain.SetText( "{guild_donation_progressbar}", "$honor", Mathf.RoundToInt(donationValue.Get() * 0.002f).ToString(), false);
		
		goldIcon.gameObject.SetActive(type != GuildDonationStats.Type.DONATION_SIZE);
		beerIcon.gameObject.SetActive(type == GuildDonationStats.Type.DONATION_SIZE);
		
		
		DisplayWithoutAppearing();
		MapManager.FadeBlackBackground(-1, 0.6f, 0.2f, -2.8f, -1.0f, 1, true, string.Empty);
	}

	/// <summary>
	/// iconRoot needs at least three children. The second horn shows above level 3 and the third
	/// above level 6. Levels 4 to 6 centre two horns at -25 and 25, while other levels place the
	/// first two at 0 and 50. At level 7 all three show, with the first two at 0 and 50.
	/// </summary>
	private void SetWarhornIcons(GameObject iconRoot, int donationLevel)
	{
		GameObject[] warhorns = new GameObject[3]{iconRoot.transform.GetChild(0).gameObject,
			iconRoot.transform.GetChild(1).gameObject,
			iconRoot.transform.GetChild(2).gameObject 
		};
		warhorns[1].SetActive(donationLevel > 3);
		warhorns[2].SetActive(donationLevel > 6);

		if (donationLevel > 3.0f && donationLevel <= 6.0f)
		{
			warhorns[0].transform.localPosition = new Vector3(-25,0,0);
			warhorns[1].transform.localPosition = new Vector3(25,0,0);
		}
		else
		{
			warhorns[0].transform.localPosition = new Vector3(0,0,0);
			warhorns[1].transform.localPosition = new Vector3(50,0,0);
		}
	}
	
	/// <summary>
	/// Stars are 50 apart and centred on 0, so three stars sit at -50, 0 and 50. The row is rebuilt
	/// only when the child count differs, and Unity's Destroy takes effect at the end of the frame,
	/// so childCount does not shrink during the loop.
	/// </summary>
	public void ShowStars(int amount, GameObject listOfStars)
	{
		float SPACE = 50.0f;
		float firstStarPos= SPACE*amount*-0.5f + SPACE*0.5f;
		
		if(listOfStars.transform.childCount!= amount)
		{
			for(int i=0; i<listOfStars.transform.childCount; ++i)
			{
				Destroy(listOfStars.transform.GetChild(i).gameObject);
			}
			
			for(int i=0; i<amount; ++i)
			{
				GameObject star = Instantiate(starPrefab, Vector3.zero, Quaternion.identity) as GameObject;
				star.transform.parent = listOfStars.transform;
				star.transform.localPosition = new Vector3(firstStarPos+SPACE*i, 0, -0.1f );
			}
		}
		
		
	}
	
	/// <summary>
	/// Three clamps run in this order: the balance (rounded down to 1000s), the remainder of the
	/// level, and MaxDonation. Each one that fires posts an error and resets buttonTimer, and a
	/// later clamp can lower the value further. The level remainder is not rounded to 1000.
	/// </summary>
	public void DonationAddCheck()
	{
		if( donationValue.Get() > (type == GuildDonationStats.Type.DONATION_SIZE? GameManager.GetPlayerData().GetBeer() : GameManager.GetPlayerData().GetGold() )) //Can't donate more than player has
		{
			buttonTimer = 0.0f;
			string notification = string.Empty;
			if(type == GuildDonationStats.Type.DONATION_SIZE)
			{
				notification = "{notification_nobeertodonate}" ;
			}
			else
			{
				notification = "{notification_nogoldtodonate}" ;		
			}
			ImportantGameObjectHolder.notificationPanel.AddText(notification, NotificationPanel.NotificationType.Error );
			donationValue.Set( (type == GuildDonationStats.Type.DONATION_SIZE? GameManager.GetPlayerData().GetBeer() : GameManager.GetPlayerData().GetGold() )/1000*1000 ); //Set to Max avaible
		}
		if(donationValue.Get() > MaxDonationForThisLevel - CurrentDonation) //can't donate more than to complete the level
		{
			buttonTimer = 0.0f;
			ImportantGameObjectHolder.notificationPanel.AddText("{notification_donationlevelexceeded}", NotificationPanel.NotificationType.Error );
			donationValue.Set(MaxDonationForThisLevel - CurrentDonation);
		}
		if(donationValue.Get() > MaxDonation) //can't donate more than 24 hours can
		{
			buttonTimer = 0.0f;
			ImportantGameObjectHolder.notificationPanel.AddText("{notification_maxdailydonation}", NotificationPanel.NotificationType.Error );
			donationValue.Set(MaxDonation);
		}
	}
	
	/// <summary>
	/// Raises any amount below one step to exactly one step.
	/// </summary>
	public void DonationSubstractCheck()
	{
		if(donationValue.Get() < minDonationStep)
		{
			buttonTimer = 0.0f;
			ImportantGameObjectHolder.notificationPanel.AddText("{notification_cantdonateless}", NotificationPanel.NotificationType.Error );
			donationValue.Set(minDonationStep);
		}
	}
	
	/// <summary>
	/// Redraws the preview bar from the current bar value, so it depends on Display having run
	/// first.
	/// </summary>
	public void UpdateProgressBar(){
		contributeBar[PROGRESSBAR_UPDATE].Value = contributeBar[PROGRESSBAR_CURRENT].Value + donationValue.Get()/(float)MaxDonationForThisLevel;
		contributeBar[PROGRESSBAR_UPDATE].transform.FindChild("Label").GetComponent<SpriteText>().Text = WorldStats.AddSpacesForBigNumbers((CurrentDonation + donationValue.Get()).ToString()) + "/" + WorldStats.AddSpacesForBigNumbers(MaxDonationForThisLevel.ToString());
		
		
		honorToGain.SetText( "{guild_donation_progressbar}", "$honor", Mathf.RoundToInt(donationValue.Get() * 0.002f).ToString(), false);
		
	}
	
	/// <summary>
	/// After 0.6 s of holding, each frame adds one step plus floor(held-0.6) further steps; at 1.7
	/// s that is 2000 per frame. The rate therefore depends on frame rate. Minus runs only the
	/// lower clamp.
	/// </summary>
	public void Update(){
		//Buttons
		if(plusButton.controlState == UIButton.CONTROL_STATE.PRESSED)
		{
			buttonTimer += Time.deltaTime;
			if(buttonTimer > 0.6f )
			{
				donationValue.Set( donationValue.Get() + minDonationStep + Mathf.FloorToInt(buttonTimer-0.6f) * minDonationStep ); //fast donation feature, after some time clicking faster and faster
				DonationAddCheck();
				donationValueLabel.Text = "" + donationValue.Get();
				
				UpdateProgressBar();
			}
		}
		
		if(minusButton.controlState == UIButton.CONTROL_STATE.PRESSED)
		{
			buttonTimer += Time.deltaTime;
			if(buttonTimer > 0.6f )
			{
				donationValue.Set( donationValue.Get() - minDonationStep  - Mathf.FloorToInt(buttonTimer-0.6f) * minDonationStep  ); //fast donation feature, after some time clicking faster and faster
			
				DonationSubstractCheck();
				donationValueLabel.Text = "" + donationValue.Get();
				
				UpdateProgressBar();
			}
		}

		base.Update();
		
	}
	
	/// <summary>
	/// Closing returns to the Vault page of the guild panel.
	/// </summary>
	public void Close(){
		base.Close();
		GuildPanelPopupBehaviour guildPanelPopup = (GuildPanelPopupBehaviour)GenericPopupBehaviour.GetPopupWithoutActivation("Guild Panel").GetComponent<GuildPanelPopupBehaviour>();
		guildPanelPopup.Display( GuildPanelPopupBehaviour.Page.Vault, true);
	}
	
	// Closes the popup when the back hardware button is pressed.
	public void CloseWithBackButton()
	{
		Close();
	}


	/// <summary>
	/// Applies one step, then the lower clamp, then the upper clamps, so the upper limits win when
	/// both apply.
	/// </summary>
	public void OnDonationValueButton( IUIObject obj )
	{
		buttonTimer = 0.0f;
		bool SumToDonationValue = (bool)(  ((IEZDragDrop)obj).Data );
		donationValue.Set( donationValue.Get() + (SumToDonationValue? minDonationStep : -minDonationStep) );
		DonationSubstractCheck();
		DonationAddCheck();
		donationValueLabel.Text = "" + donationValue.Get();
		

		UpdateProgressBar();
	}
	
	/// <summary>
	/// Clamps once more and sends the request only if at least one step remains. tempLevel is the
	/// level expected after this donation: it goes up by one when the amount completes the level.
	/// Autosave is paused while the currency is spent, honor is added and the request is queued.
	/// Honor is added only while the honor level is below the number of honor entries, and a true
	/// result from AddHonorExperience marks a level-up for the handler.
	/// </summary>
	public void OnButtonDonate( IUIObject button )
	{
		DonationSubstractCheck();
		DonationAddCheck();
		donationValueLabel.Text = "" + donationValue.Get();
		
		UpdateProgressBar();
		
		//Ask to server
		if(donationValue.Get() >= minDonationStep)
		{
			donateButton.controlIsEnabled = false;
			int tempLevel = donationLevel;
			if (MaxDonationForThisLevel <= donationValue.Get()+ CurrentDonation)
			{
				tempLevel++;
			}
			
			GameManager.Instance.CancelPlayerDataAutoSave();
			GameManager.GetPlayerData().SpendCurrency( (type == GuildDonationStats.Type.DONATION_SIZE ? BuildingStats.BuildingProductionType.Beer : BuildingStats.BuildingProductionType.Gold), (int) donationValue.Get() );
			honorGained = Mathf.RoundToInt(donationValue.Get() * 0.002f);
			if(GameManager.GetPlayerData().GetHonorLevel() < WorldStats.GetInstance().GetHonorStats().Count && GameManager.GetPlayerData().AddHonorExperience(honorGained))
			{
				showLevelUp = true;
			}

			GameManager.Instance.GetNetworkManager().DonateToTheGuild (GameManager.GetPlayerData(), guildId, (int) type, donationValue.Get(),tempLevel,OnGuildDataRequestCompleteHandler);

			GameManager.Instance.ResumePlayerDataAutosave();
		}
	}
	
	/// <summary>
	/// On success of method "dong", an empty timeOfNextDonation means the donation was accepted:
	/// the popup closes and either the honor level-up popup or the honor animation follows. A
	/// non-empty value means it was refused: currency and honor are given back, and "1" shows a
	/// generic error. Any other value is parsed as a date, and Ticks/10000 gives milliseconds, so a
	/// time 90 s ahead shows 90 seconds. A failed request also refunds and re-enables the donate
	/// button.
	/// </summary>
	public void OnGuildDataRequestCompleteHandler( GuildDataRequest req )
	{
		if(req.Result == Request.ResultType.Success && req.Method == "dong")
		{
			Close();
			if(req.timeOfNextDonation == null || req.timeOfNextDonation == string.Empty) //we are donating
			{
				if(ImportantGameObjectHolder.editUIManager)
				{
					ImportantGameObjectHolder.editUIManager.UpdatePlayerData();
				}
				MapManager.FadeBlackBackground(-1, 0.6f, 0.2f, -1.7f, -1.0f, 1, true, string.Empty);
				if(GameManager.GetPlayerData().GetHonorLevel() < WorldStats.GetInstance().GetHonorStats().Count)
				{
					if(showLevelUp)
					{
						HonorLevelUpBehaviour honorLevelUp = GenericPopupBehaviour.GetPopup("HonorLevelUp").GetComponent<HonorLevelUpBehaviour>();
						// The level-up popup gets the new honor level minus one.
						honorLevelUp.Display(GameManager.GetPlayerData().GetHonorLevel()-1);
					}
					else
					{
						contributionPage.StartHonorExpAnimation(honorGained, type);
					}
				}
				
			}
			else //we did not donate because we were in cooldown, so get everything back
			{
				GameManager.GetPlayerData().StoreCurrency((type == GuildDonationStats.Type.DONATION_SIZE ? BuildingStats.BuildingProductionType.Beer : BuildingStats.BuildingProductionType.Gold), (int)donationValue.Get());
				if(GameManager.GetPlayerData().GetHonorLevel() < WorldStats.GetInstance().GetHonorStats().Count)
				{
					GameManager.GetPlayerData().SubstractHonorExp(honorGained);
				}
				if(req.timeOfNextDonation!= "1")
				{


					int Timetoshow = (int)(WorldStats.ParseDateTime(req.timeOfNextDonation).Ticks/10000 - GameManager.GetTimeNowInMiliseconds())/1000 ;
					string timeAsString = WorldStats.ConvertSecondsToString(Timetoshow);
					
					MessagePopupBehaviour.DisplayMessage("{message_toomanydonations_title}", "{message_toomanydonations_text}" + timeAsString, "{ok}", OnMessageConfirmed, OnMessageConfirmed );
					MapManager.FadeBlackBackground(-1, 0.6f, 0.2f, -1.7f, -1.0f, 1, true, string.Empty);
				}
				else
				{
					MessagePopupBehaviour.DisplayMessage("{Error}", "{message_error_text}", "{ok}", OnMessageConfirmed, OnMessageConfirmed );
					MapManager.FadeBlackBackground(-1, 0.6f, 0.2f, -1.7f, -1.0f, 1, true, string.Empty);
				}
				
			}
			
		}
		
		if(req.Result != Request.ResultType.Success) //request failed, so get everything back
		{
			GameManager.GetPlayerData().StoreCurrency((type == GuildDonationStats.Type.DONATION_SIZE ? BuildingStats.BuildingProductionType.Beer : BuildingStats.BuildingProductionType.Gold), (int)donationValue.Get());
			if(GameManager.GetPlayerData().GetHonorLevel() < WorldStats.GetInstance().GetHonorStats().Count)
			{
				GameManager.GetPlayerData().SubstractHonorExp(honorGained);
			}
			donateButton.controlIsEnabled = true;
		}
		// Resets the honor state and resumes autosave for every outcome, including when Result is
		// Success but Method is something other than "dong".
		showLevelUp = false;
		honorGained = 0;
		GameManager.Instance.ResumePlayerDataAutosave();
	}
	
	/// <summary>
	/// Dismisses the message and reopens the guild Vault page, as Close does.
	/// </summary>
	public void OnMessageConfirmed( IUIObject obj )
	{
		MessagePopupBehaviour.Dismiss();
		GuildPanelPopupBehaviour guildPanelPopup = (GuildPanelPopupBehaviour)GenericPopupBehaviour.GetPopupWithoutActivation("Guild Panel").GetComponent<GuildPanelPopupBehaviour>();
		guildPanelPopup.Display( GuildPanelPopupBehaviour.Page.Vault, true );
		MapManager.FadeBlackBackground(-1, 0.6f, 0.2f, -1.7f, -1.0f, 1, true, string.Empty);
	}
	
}
