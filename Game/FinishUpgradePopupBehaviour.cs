/*
 * Displays a forge's troop upgrade that is still in progress, with an option to pay gems to finish
 * it early. Display(Building) reads the forge's current upgrade stat and the player's upgrade
 * record for that troop type, and caches the current, maximum and next values. It then fills the
 * progress bars, labels, stat icon and troop image from those cached fields. FixedUpdate re-reads
 * the remaining time and gem price from the same forge about once a minute, so Display must run
 * before the popup is left updating. Accelerating hands the forge back to improvePopup, and
 * closing reopens improvePopup.
 */
using System.Collections.Generic;
using System.Text;
using SOLNOZO.Helpers;
using SOLNOZO.Model;
using UnityEngine;


public class FinishUpgradePopupBehaviour : GenericPopupBehaviour
{
	public GameObject Frame1;
	public PackedSprite Image;
	public SpriteText FinishLabel;
	public SpriteText Title;
	public SpriteText TrainingTime;
	public SpriteText UpgradeLabel;
	public SpriteText GemsLabel;
	public UIProgressBar CurrentProgressBar;
	public UIProgressBar UpgradeProgressBar;
	public PackedSprite ShadowBar;
	public PackedSprite StatIcon;
	
	private GameObject troop;
	public UIButton accelerateButton;
	
	private float nextValue;
	private float maxValue;
	private float currentValue;
	private UpgradeStats stats;
	private int troopType;
	private TroopUpgrade troopUpgrade;
	private Building forge;
	
	private float lastTextUpdate;
	
	public ImprovePopupBehaviour improvePopup; 
		
	/// <summary>
	/// Unwraps the edit-map behaviour into its Building data, so both entry points go through the
	/// same setup.
	/// </summary>
	public void  Display(BuildingEditBehaviour building)
	{
		Display(building.GetBuildingData());
	}
	
	public void  Display(Building building)
	{
		// The steps below must run in this order: the troop type comes from the stat, the upgrade
		// record from the troop type, and the three values from the record and the stat's ID.
		forge = building;
		stats = forge.GetCurrentUpgradeStat();
		troopType = stats.GetTroopType();
		troopUpgrade = GameManager.GetPlayerData().GetTroopUpgrade(troopType);
		currentValue = troopUpgrade.GetCurrentValue(stats.GetID());
		maxValue = troopUpgrade.GetMaxValue(stats.GetID());
		nextValue = stats.GetUpgradeValue();
		
		// Shows the popup through the base class before the helper methods fill in its content.
		Display();
		
		SetProgressBars();
		SetUpgradeIcon();
		SetTroopImage();
		
		TrainingTime.ResetText("[#fcffe5ff]{finish_upgrade_remaining} : [#ffffffff]" + WorldStats.ConvertSecondsToStringDHM(this.forge.GetCurrentActionTimeLeftInSeconds()));
		GemsLabel.ResetText(WorldStats.GetPriceForAccelerationInSeconds(this.forge, this.forge.GetCurrentActionTimeLeftInSeconds()).ToString());
		
		// Points the button at this script, so pressing it calls its configured method on this
		// popup.
		accelerateButton.scriptWithMethodToInvoke = this;
		
		// Starts the 60-second window that FixedUpdate uses before it refreshes the time and price
		// labels.
		lastTextUpdate = Time.realtimeSinceStartup;
	}
	
	private void SetProgressBars()
	{
		// Both bars use the same maximum as their scale. For example, with current 3, next 4 and
		// max 10, the bars read 0.3 and 0.4, so the upgrade bar reaches past the current one.
		CurrentProgressBar.Value = ((float)(currentValue)/(float)maxValue);
		UpgradeProgressBar.Value = ((float)(nextValue)/(float)maxValue);
		
		Title.ResetText(GetUpgradeTitle(stats, troopUpgrade));
		
		// Only these five upgrade types get a custom label. Every other type falls through to the
		// generic "{type} (value)" text at the end.
		if(stats.GetUpgradeType() == "DMU"
		   || stats.GetUpgradeType() == "EVA"
		   || stats.GetUpgradeType() == "CRI"
		   || stats.GetUpgradeType() == "ROR"
		   || stats.GetUpgradeType() == "BER")
		{
			if(stats.GetUpgradeType() == "DMU")
			{
				// For DMU, the label shows the title and the formatted value on two lines instead
				// of using a Forge_ template.
				UpgradeLabel.Text = GetUpgradeTitle(stats, troopUpgrade) + "\n" + GetUpgradeValue(stats);
			}			
			else
			{
				// Builds a localisation key such as {Forge_CRI}. The placeholders filled into the
				// dictionary below are substituted into that template.
				string strToTranslate = "{Forge_" +stats.GetUpgradeType()+"}";
				Dictionary<string,string> dict = new Dictionary<string, string>();
				if(stats.GetUpgradeType() == "CRI")
				{
					dict.Add("$p",stats.GetChanceText());
					dict.Add("$m","x"+stats.GetUpgradeValue());
				}
				else if(stats.GetUpgradeType() == "EVA")
				{
					dict.Add("$p",stats.GetChanceText());
				}
				else if(stats.GetUpgradeType() == "ROR")
{
					dict.Add("$p",stats.GetUpgradeValueText());
					dict.Add("$t","" + stats.GetChance());
					
				}
				else
				{
					// BER is the only type left in this branch. The activation level is multiplied
					// by 100, so a level of 0.3 is shown as "30%".
					dict.Add("$hl", "" + (WorldStats.GetInstance().GetTroopStats(troopType).GetBerserkActivationLevel() * 100) + "%");
					
				}
				UpgradeLabel.SetText(strToTranslate,dict,false);
			}
		}
		else
		{
			UpgradeLabel.Text = "{" + stats.GetUpgradeType() + "} (" + stats.GetUpgradeValueText() + ")";
		}
	}
	
	private void  SetTroopImage()
	{
		// Frames are zero-based and troop types start at 1, so type 1 shows frame 0.
		Image.SetFrame(0, troopType - 1);
	}
	
	private void  SetUpgradeIcon()
	{
		// Each upgrade type has a block of three frames, so ID 4 starts at frame 12. DMU is
		// shifted by 3 for the Airship and by 6 for the Shaman. Any other type with an ID above 10
		// is shifted by 6, so ID 11 gives frame 39.
		int typeFrame = stats.GetUpgradeTypeId() * 3;
		//Change of air and sea units icons
		if(stats.GetUpgradeType() == "DMU")
		{
			if(stats.GetTroopType() == TroopType.Airship)
			{
				typeFrame += 3;
			}
			else if(stats.GetTroopType() == TroopType.Shaman)
			{
				typeFrame += 6;
			}
		}
		else if(stats.GetUpgradeTypeId() > 10)
		{
			typeFrame += 6;
		}
			
		
		StatIcon.SetFrame(0, typeFrame);
	}
	
	private void OnAccelerate()
	{
		// Lets improvePopup perform the acceleration on this forge, then closes without reopening
		// it, unlike Close.
		improvePopup.Accelerate(forge);
		CloseWithoutFading();
	}
	
	public override void  Close()
	{
		// Returns the player to the improve popup rather than just hiding this one.
		improvePopup.Display();
		CloseWithoutFading();
	}
	
	private void FixedUpdate()
	{
		// Real time is not affected by the time scale, and the labels only show days, hours and
		// minutes, so one refresh per minute is enough.
		if(Time.realtimeSinceStartup - lastTextUpdate >= 60)
		{
			TrainingTime.ResetText("[#fcffe5ff]{finish_upgrade_remaining} : [#ffffffff]" + WorldStats.ConvertSecondsToStringDHM(this.forge.GetCurrentActionTimeLeftInSeconds()));
			GemsLabel.ResetText(WorldStats.GetPriceForAccelerationInSeconds(this.forge, this.forge.GetCurrentActionTimeLeftInSeconds()).ToString());
			
			lastTextUpdate = Time.realtimeSinceStartup;
		}
	}
	
	private string GetUpgradeTitle(UpgradeStats stat, TroopUpgrade troopUpgrade)
	{
		if(stat.GetUpgradeType() == "DMU")
		{
			if(troopUpgrade.GetTroopType() == TroopType.Shaman)
			{
				return "{" + stat.GetUpgradeType() + "_Shaman}";
			}
			else
			{
				return "{" + stat.GetUpgradeType() + troopUpgrade.GetMultiplicatorLabel() + "}";
			}
		}
		else if(stat.GetUpgradeType() == "BER")
		{
			StringBuilder sb = new StringBuilder("{" + stat.GetUpgradeType() + "}");
			// BER stats with an ID of 10 or more get a Roman numeral equal to 1 plus the last
			// digit, so ID 12 gives "III".
			if(stat.GetID() >= 10)
			{
				sb.Append(" ");
				ImprovePopupBehaviour.AppendRomanNumeral(sb, 1 + (stat.GetID() % 10));
			}
			return sb.ToString();
		}
		else
		{
			return "{" + stat.GetUpgradeType() + "}";
		}
	}
	
	private string GetUpgradeValue(UpgradeStats stat)
	{
		if(stat.GetUpgradeType() == "EVA" || stat.GetUpgradeType() == "CRI")
		{
			return stat.GetChanceText();
		}
		else if(stat.GetUpgradeType() == "DMU")
		{
			if(stat.GetTroopType() == TroopType.Shaman)
			{
				// For the Shaman, the value is a factor below 1 that is shown as a percentage
				// gain: 0.75 becomes "+25%". The cast to int truncates any fraction.
				return "+" + ((int)((1 - (stat.GetUpgradeValue())) * 100)) + "%";
			}
			else
			{
				return "x" + stat.GetUpgradeValue();
			}
		}
		else if(stat.GetUpgradeType() == "BER")
		{
			// BER returns no value text, so the DMU-style two-line label would end with an empty
			// line.
			return string.Empty;
		}
		else
		{
			return stat.GetUpgradeValueText();
		}
	}
	
	private void OnDestroy()
	{
		// Drops the forge reference when the popup object is destroyed.
		forge = null;
	}
}
