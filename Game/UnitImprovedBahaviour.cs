/*
 * Shows the result popup for a troop upgrade bought at a building. Display stores the upgrade, its
 * troop type and the player's upgrade record for that troop in fields, fills the bars, leaf icon,
 * texts and troop image from them, shows the popup, then plays the experience-collect effect and
 * adds the upgrade's XP to the player. Close reads the same fields, so Display must run first.
 */
using SOLNOZO.Model;
using UnityEngine;
using System.Text;

public class UnitImprovedBahaviour : GenericPopupBehaviour
{
	public GameObject Frame1;
	public PackedSprite Image;
	public SpriteText xpTekst;
	public SpriteText improveTekst;
	public SpriteText progressBarLabel;
	public UIProgressBar progressBar;
	public UIProgressBar progressBarImproves;
	public PackedSprite leaf;

	private int troopTypeTMP;
	private UpgradeStats upgradeTMP;
	private TroopUpgrade troopUpgradeTMP;
	private BuildingEditBehaviour forge;

	/// <summary>
	/// troopUpgradeTMP is set before SetImproveBar and SetDescriptions because both read it.
	/// </summary>
	public void Display(UpgradeStats upgrade, BuildingEditBehaviour building)
	{
		forge = building;
		transform.localPosition = new Vector3(transform.localPosition.x, 610, transform.localPosition.z);
		troopTypeTMP = upgrade.GetTroopType();
		upgradeTMP = upgrade;
		System.Collections.Generic.Dictionary<int, UpgradeStats> troopUpgradeStats = WorldStats.GetInstance().GetTroopUpgradeStats(troopTypeTMP);
		troopUpgradeTMP = GameManager.GetPlayerData().GetTroopUpgrade(troopTypeTMP);
		SetImproveBar(troopUpgradeStats);
		SetUpgradeIcon();
		
		SetDescriptions();
		SetTroopImage();
		
		Display();

		EditUIManager mgr = ImportantGameObjectHolder.editUIManager;
		mgr.CollectExperience(new Vector3(950f, -300f, 0f), upgradeTMP.GetXpForUpgrade());
		GameManager.GetPlayerData().AddExperience(upgradeTMP.GetXpForUpgrade());
	}
	
	private void SetDescriptions()
	{
		xpTekst.Text = "+"+upgradeTMP.GetXpForUpgrade()+" {xp}";
		improveTekst.Text = GetUpgradeTitle(upgradeTMP)+" "+GetUpgradeValue(upgradeTMP);
	}

	private void SetImproveBar(System.Collections.Generic.Dictionary<int, UpgradeStats> stats)
	{
		// val is the share of the tree's upgrades the troop owns, and progressBar shows one step
		// less. With 3 of 10 owned, progressBarImproves gets 0.3, progressBar 0.2 and the label
		// "30 %".
		float val = troopUpgradeTMP.HowManyUpgradesTreeHave() / (float)stats.Count;

		progressBar.Value = (troopUpgradeTMP.HowManyUpgradesTreeHave() - 1) / (float)stats.Count;
		progressBarImproves.Value = val;
		progressBarLabel.Text = (int)(val*100) + " %";
	}
	
	private void SetTroopImage()
	{
		// Troop type 1 takes frame 0.
		Image.SetFrame(0, troopTypeTMP-1);
	}

	private void SetUpgradeIcon()
	{
		// Each upgrade type id owns three frames; a DMU upgrade shifts by 3 for troop type 21 or 6
		// for 22, and other types with an id above 10 shift by 6. A DMU with id 2 on troop type 22
		// gets frame 12.
		int frame = upgradeTMP.GetUpgradeTypeId()*3;
		if (upgradeTMP.GetUpgradeType() == "DMU")
		{
			if (troopTypeTMP == 21)
			{
				frame += 3;
			}
			else if (troopTypeTMP == 22)
			{
				frame += 6;
			}
		}
		else if(upgradeTMP.GetUpgradeTypeId() > 10)
		{
			frame += 6;
		}
		leaf.SetFrame(0, frame);
	}
	
	/// <summary>
	/// When the building is idle and a next upgrade exists, Close buys it and sets the reopen flag;
	/// otherwise it shows the Improve Panel again for this troop type.
	/// </summary>
	private void Close()
	{
		base.Close();

		transform.localPosition = new Vector3(transform.localPosition.x, 610, transform.localPosition.z);
		ImprovePopupBehaviour popupBeh = GenericPopupBehaviour.GetPopup("Improve Panel").GetComponent<ImprovePopupBehaviour>();
		if(!forge.GetBuildingData().HasActionInProgress() && popupBeh.HaveNextUpgradeToBuy())
		{
			popupBeh.reopenPopupAfterUpgrade = true;
			popupBeh.BuyUpgrade(true, forge.GetBuildingData().ID);
		}
		else
		{
			popupBeh.Display(forge, troopTypeTMP);
		}
	}

	private string GetUpgradeTitle(UpgradeStats stat)
	{
		if (stat.GetUpgradeType() == "DMU")
		{
			if (troopUpgradeTMP.GetTroopType() == TroopStats.TROOP_TYPE_SHAMAN)
			{
				return "{"+stat.GetUpgradeType()+"_Shaman}";
			}
			return "{"+stat.GetUpgradeType()+troopUpgradeTMP.GetMultiplicatorLabel()+"}";
		}
		if (stat.GetUpgradeType() == "BER")
		{
			StringBuilder builder = new StringBuilder("{"+stat.GetUpgradeType() + "}");
			// BER ids of 10 and up get a numeral for 1 + ID % 10, so ID 12 gives 3.
			if (stat.GetID() >= 10)
			{
				builder.Append(" ");
				ImprovePopupBehaviour.AppendRomanNumeral(builder, 1 + (stat.GetID() % 10));
			}
			
			return builder.ToString();
		}
		return "{"+stat.GetUpgradeType()+"}";
	}

	private string GetUpgradeValue(UpgradeStats stat)
	{
		if (stat.GetUpgradeType() == "EVA" || stat.GetUpgradeType() == "CRI")
		{
			return stat.GetChanceText();
		}
		if (stat.GetUpgradeType() == "DMU")
		{
			if (stat.GetTroopType() == TroopStats.TROOP_TYPE_SHAMAN)
			{
				// For the shaman the value shows as a percent gain: 0.8 gives "+20%".
				return "+"+(int)((1-stat.GetUpgradeValue())*100)+"%";
			}
			return "x"+stat.GetUpgradeValue();
		}
		// BER and TAR show only their title.
		if (stat.GetUpgradeType() == "BER" || stat.GetUpgradeType() == "TAR")
		{
			return string.Empty;
		}
		return stat.GetUpgradeValueText();
	}
}
