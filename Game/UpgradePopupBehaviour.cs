/*
 * Builds the upgrade (or repair) popup for one selected building or for several buildings upgraded
 * together. Each Display overload reads the building's data, looks up stats for the current, next
 * and maximum levels from WorldStats, and keeps them in fields. It then fills the stat bars, time
 * and price, before/after images and the availability message from those fields, and opens the
 * popup. Confirming calls ValidateUpgrade, which starts the upgrade and routes the -2 and -3
 * result codes to builder or currency purchases. A successful purchase redisplays the popup and
 * runs ValidateUpgrade again.
 */
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;

public class UpgradePopupBehaviour : GenericPopupBehaviour
{
	public GameObject Frame1;
	public GameObject Frame2;
	public SpriteText BuildingLabel1;
	public SpriteText BuildingLabel2;
	public SpriteText TimeLeft;
	public SpriteText Price;
	public UIButton UpgradeButton;
	public GameObject NotAvailableFrame;
	/// <summary>
	/// Bars and labels are matched by index: ProgressBars shows the current level's value,
	/// ProgressBarUpgrades the next level's value, and ProgressBarLabels the text for the same row.
	/// All three arrays need at least three entries, because indices 0 to 2 are used.
	/// </summary>
	public UIProgressBar[] ProgressBars;
	public UIProgressBar[] ProgressBarUpgrades;
	public SpriteText[] ProgressBarLabels;
	/// <summary>
	/// Shown only for boost towers; every other branch of SetProgressBars hides it with
	/// EnableAll(false).
	/// </summary>
	[SerializeField] private TripleUpgradeBarBehaviour TripleBar;
	public GameObject GuildHouseText;
	public UnlockListBehaviour UnlockList;
	/// <summary>
	/// The building that Display was last called with, or the first entry of the list in
	/// multi-selection. ValidateUpgrade and the purchase handlers act on it after the popup closes.
	/// </summary>
	private BuildingEditBehaviour buildingGameObject;
	/// <summary>
	/// Null in single-selection mode. Display(BuildingEditBehaviour) resets it to null so that
	/// isMultiselectionActive returns false afterwards.
	/// </summary>
	private List<BuildingEditBehaviour> listOfBuildings;
	/// <summary>
	/// The three stats fields are filled by Display before any Set* helper runs, and all the
	/// helpers read them.
	/// </summary>
	private BuildingStats maxLevelBuildingStats;
	private BuildingStats nextLevelBuildingStats;
	private BuildingStats currentLevelBuildingStats;
	private GameObject building1;
	private GameObject building2;
	public SpriteText Title;
	/// <summary>
	/// True only for a guild house whose stats level is 1. SetBuildingImages labels that state
	/// "{destroyed}", so the popup is titled as a repair and shows no stat bars.
	/// </summary>
	private bool repair;
	public Vector3 ButtonPositionSingleSelection;
	public Vector3 ButtonPositionMultiSelection;
	public Vector3 TimePositionSingleSelection;
	public Vector3 TimePositionMultiSelection;
	public GameObject Multiplicator;
	public GameObject Equation;

	// -1 : No triple bar display
	// 0 : First triple bar
	// 1 : Second triple bar
	// 2 : Third triple bar
	private int m_tripleBarIndex = -1;

	/// <summary>
	/// Stops before changing any state if the notification manager reports the screen is not empty,
	/// so the popup stays as it was.
	/// </summary>
	public void Display(BuildingEditBehaviour buildingGameObject)
	{
		if (!GameManager.Instance.notificationManager.IsScreenEmpty() )
			return;
		this.buildingGameObject = buildingGameObject;

		this.listOfBuildings = null;

		Building storageBuildingGameObject = buildingGameObject.GetBuildingData();

		int maxLevel = SOLNOZO.Model.WorldStats.GetInstance().CountBuildingLevels(storageBuildingGameObject.GetType());

		maxLevelBuildingStats = SOLNOZO.Model.WorldStats.GetInstance().GetBuildingStats( storageBuildingGameObject.GetType(), maxLevel );
		// The next level is clamped to maxLevel. At max level the next and current stats are the
		// same, so every diff is 0, the labels drop their " + n" part, and both bars are equal.
		nextLevelBuildingStats = SOLNOZO.Model.WorldStats.GetInstance().GetBuildingStats( storageBuildingGameObject.GetType(), storageBuildingGameObject.GetLevel() < maxLevel ? storageBuildingGameObject.GetLevel() + 1 : maxLevel );
		currentLevelBuildingStats = SOLNOZO.Model.WorldStats.GetInstance().GetBuildingStats( storageBuildingGameObject.GetType(), storageBuildingGameObject.GetLevel() );

		// For example, a guild house at stats level 1 sets repair, which changes the title, shows
		// GuildHouseText and makes SetProgressBars hide all bars.
		if (currentLevelBuildingStats.IsGuildHouse() && currentLevelBuildingStats.GetLevel() == 1)
		{
			repair = true;
		} else
		{
			repair = false;
		}
		// The order matters: SetProgressBars reads repair, and SetNextLevelAvailability may hide
		// TimeLeft and UpgradeButton after SetTimeAndPrice has filled them.
		SetProgressBars();
		SetTimeAndPrice();
		SetBuildingImages();
		SetNextLevelAvailability();
		if (currentLevelBuildingStats.IsTownhall())
		{
			GuildHouseText.SetActive(false);
			UnlockList.gameObject.SetActive(true);
			// The unlock list is told when the panel transition ends, so it can react after the
			// popup has finished animating in.
			panel.AddTempTransitionDelegate (UnlockList.TransitionEnd);
			UnlockList.Show( storageBuildingGameObject.GetLevel() );
		}
		else if (repair) {
			GuildHouseText.SetActive(true);
			UnlockList.gameObject.SetActive(false);
			UnlockList.Hide();

		}
		else
		{
			GuildHouseText.SetActive(false);
			UnlockList.gameObject.SetActive(false);
			UnlockList.Hide();
		}
		Title.Text = !repair ? "{upgrade_popup_upgrade}" : "{upgrade_popup_repair}";

		// Runs after SetNextLevelAvailability, so the single-selection positions here replace the
		// x positions that method set for TimeLeft and UpgradeButton.
		prepareLayoutToSingleSelection();

		Display();
	}

	/// Called to display for multiple buildings upgrade
	public void Display(List<BuildingEditBehaviour> listOfBuildings)
	{
		this.listOfBuildings = listOfBuildings;
		
		// A list of one building falls back to the single overload. That overload resets
		// listOfBuildings to null.
		if (!isMultiselectionActive ())
		{
			Display (listOfBuildings [0]);
			return;
		}

		if (!GameManager.Instance.notificationManager.IsScreenEmpty() )
			return;		

		// Stats, images and bars for the whole selection come from the first building only. The
		// price is that building's next-level cost multiplied by the count.
		this.buildingGameObject = listOfBuildings [0];
		SOLNOZO.Model.Building storageBuildingGameObject = buildingGameObject.GetBuildingData();
		
		int maxLevel = SOLNOZO.Model.WorldStats.GetInstance().CountBuildingLevels(storageBuildingGameObject.GetType());
		
		maxLevelBuildingStats = SOLNOZO.Model.WorldStats.GetInstance().GetBuildingStats( storageBuildingGameObject.GetType(), maxLevel );
		nextLevelBuildingStats = SOLNOZO.Model.WorldStats.GetInstance().GetBuildingStats( storageBuildingGameObject.GetType(), storageBuildingGameObject.GetLevel() < maxLevel ? storageBuildingGameObject.GetLevel() + 1 : maxLevel );
		currentLevelBuildingStats = SOLNOZO.Model.WorldStats.GetInstance().GetBuildingStats( storageBuildingGameObject.GetType(), storageBuildingGameObject.GetLevel() );

		// This runs before SetNextLevelAvailability, so that method's positions apply here, and it
		// can hide Equation again when the upgrade is unavailable.
		prepareLayoutToMultiSelection ();

		SetProgressBars();
		SetTimeAndPriceForMultiselection();
		SetBuildingImages();
		SetNextLevelAvailability();

		GuildHouseText.SetActive(false);
		UnlockList.gameObject.SetActive(false);
		UnlockList.Hide();
		Title.Text = "{upgrade_popup_upgrade}";



		Display();
	}

	/// \brief Gets a value indicating whether we are in a multiselection upgrade case
	public bool isMultiselectionActive ()
	{
		// A list with exactly one entry counts as single selection.
		return this.listOfBuildings != null && this.listOfBuildings.Count > 1;
	}

	/// \brief Modifies objects positionning to fit with single selection.
	private void prepareLayoutToSingleSelection ()
	{
		Equation.SetActive (false);
		Multiplicator.SetActive (false);

		TimeLeft.gameObject.transform.localPosition = TimePositionSingleSelection;
		UpgradeButton.gameObject.transform.localPosition = ButtonPositionSingleSelection;
	}

	/// \brief Modifies objects positionning to fit with multiselection situation.
	private void prepareLayoutToMultiSelection ()
	{
		Equation.SetActive (true);
		Multiplicator.SetActive (true);

		TimeLeft.gameObject.transform.localPosition = TimePositionMultiSelection;
		UpgradeButton.gameObject.transform.localPosition = ButtonPositionMultiSelection;
	}


	/// <summary>
	/// Picks one layout from the building's kind, checked in this order: factory, shooter (shooting
	/// damage above 0), townhall or repair, resource container, training camp or troop gatherer,
	/// boost tower, and anything else. Each bar value is a 0 to 1 fill relative to the max-level
	/// stat. The townhall/repair branch hides all bars and does not call ArrangeProgressBar.
	/// </summary>
	private void SetProgressBars()
	{
		if (buildingGameObject != null)
		{
			// Reset on every call so that only AdaptForBoostTower can reserve a slot for the
			// triple bar in ArrangeProgressBar.
			m_tripleBarIndex = -1;
			if( buildingGameObject.GetBuildingData().IsFactory() )
			{
				EnableProgressBar(0, true);
				// The cast to float keeps the division from being an integer division. For
				// example, 30 per hour now against a max of 120 fills 0.25.
				ProgressBars[0].Value = currentLevelBuildingStats.GetProductionRatePerHour() / (float)maxLevelBuildingStats.GetProductionRatePerHour();
				ProgressBarUpgrades[0].Value = nextLevelBuildingStats.GetProductionRatePerHour() / (float)maxLevelBuildingStats.GetProductionRatePerHour();
				int diff = (nextLevelBuildingStats.GetProductionRatePerHour() - currentLevelBuildingStats.GetProductionRatePerHour());
				ProgressBarLabels[0].Text = "{info_factory_pph} ("+currentLevelBuildingStats.GetProductionRatePerHour()+(diff  <= 0 ? string.Empty : " + " +diff)+")";

				EnableProgressBar(1, true);
				// Capacity uses AdaptRatio with midpoint 400 for STORAGE_BUILDING and 20000
				// otherwise. Capacities up to the midpoint fill the first half of the bar.
				ProgressBars[1].Value = UpgradePopupBehaviour.AdaptRatio (currentLevelBuildingStats.GetCapacity(), buildingGameObject.GetBuildingData().GetType() != ShopStats.StorageBuildingID.STORAGE_BUILDING ? 20000 : 400, maxLevelBuildingStats.GetCapacity ());
				ProgressBarUpgrades[1].Value = UpgradePopupBehaviour.AdaptRatio (nextLevelBuildingStats.GetCapacity (), buildingGameObject.GetBuildingData().GetType() != ShopStats.StorageBuildingID.STORAGE_BUILDING ? 20000 : 400, maxLevelBuildingStats.GetCapacity ());
				diff = (nextLevelBuildingStats.GetCapacity() - currentLevelBuildingStats.GetCapacity());
				ProgressBarLabels[1].Text = "{info_building_cap} ("+currentLevelBuildingStats.GetCapacity()+(diff <= 0 ? string.Empty : " + " + diff)+")";

				EnableProgressBar(2, true);
				ProgressBars[2].Value = currentLevelBuildingStats.GetMaxHP() / (float)maxLevelBuildingStats.GetMaxHP();
				ProgressBarUpgrades[2].Value = nextLevelBuildingStats.GetMaxHP() / (float)maxLevelBuildingStats.GetMaxHP();
				diff = (nextLevelBuildingStats.GetMaxHP() - currentLevelBuildingStats.GetMaxHP());
				ProgressBarLabels[2].Text = "{info_building_hp} ("+currentLevelBuildingStats.GetMaxHP()+(diff <= 0 ? string.Empty : " + " +diff)+")";

				TripleBar.EnableAll(false);
				ArrangeProgressBar(3);
			}
			else if( buildingGameObject.GetBuildingData().GetShootingDamages() > 0 )
			{
				EnableProgressBar(0, true);
				ProgressBars[0].Value = (float)currentLevelBuildingStats.GetExactDPS() / (float)maxLevelBuildingStats.GetExactDPS();
				ProgressBarUpgrades[0].Value = (float)nextLevelBuildingStats.GetExactDPS() / (float)maxLevelBuildingStats.GetExactDPS();
				float floatdiff  = (nextLevelBuildingStats.GetExactDPS() - currentLevelBuildingStats.GetExactDPS());
				// Values below 10 get one decimal and larger values none. For example, 7.5 shows
				// "7.5" and 12.4 shows "12". The diff uses the same rule and is only appended when
				// it is positive.
				string current = currentLevelBuildingStats.GetExactDPS() < 10.0f ? string.Format("{0:F1}", currentLevelBuildingStats.GetExactDPS()) : string.Format("{0:F0}", currentLevelBuildingStats.GetExactDPS());
				string diff = floatdiff < 10.0f ? string.Format("{0:F1}", floatdiff) : string.Format("{0:F0}", floatdiff);
				ProgressBarLabels[0].Text = "{info_tower_dps} ("+ current +(floatdiff > 0 ? " + " +diff : string.Empty)+")";
				
				EnableProgressBar(1, true);
				ProgressBars[1].Value = currentLevelBuildingStats.GetShootingRange() / (float)maxLevelBuildingStats.GetShootingRange();
				ProgressBarUpgrades[1].Value = nextLevelBuildingStats.GetShootingRange() / (float)maxLevelBuildingStats.GetShootingRange();
				floatdiff = (nextLevelBuildingStats.GetShootingRange() - currentLevelBuildingStats.GetShootingRange());
				ProgressBarLabels[1].Text = "{info_tower_range} ("+currentLevelBuildingStats.GetShootingRange()+(floatdiff > 0 ? " + " +floatdiff : string.Empty)+")";
				
				EnableProgressBar(2, true);
				ProgressBars[2].Value = currentLevelBuildingStats.GetMaxHP() / (float)maxLevelBuildingStats.GetMaxHP();
				ProgressBarUpgrades[2].Value = nextLevelBuildingStats.GetMaxHP() / (float)maxLevelBuildingStats.GetMaxHP();
				floatdiff = (nextLevelBuildingStats.GetMaxHP() - currentLevelBuildingStats.GetMaxHP());
				ProgressBarLabels[2].Text = "{info_building_hp} ("+currentLevelBuildingStats.GetMaxHP()+(floatdiff > 0 ? " + " +floatdiff : string.Empty)+")";

				TripleBar.EnableAll(false);
				ArrangeProgressBar(3);
			}
			else if( currentLevelBuildingStats.IsTownhall() || repair)
			{
				EnableProgressBar(0, false);
				EnableProgressBar(1, false);
				EnableProgressBar(2, false);
				TripleBar.EnableAll(false);
			}
			else if( buildingGameObject.GetBuildingData().IsResourceContainer() )
			{
				EnableProgressBar(0, true);
				// Mines use 15000 as the AdaptRatio midpoint and other containers use 75000.
				ProgressBars[0].Value = UpgradePopupBehaviour.AdaptRatio (currentLevelBuildingStats.GetCapacity(), !currentLevelBuildingStats.IsTownhall() ? (buildingGameObject.GetBuildingData().GetType() != ShopStats.StorageBuildingID.MINE ? 75000 : 15000) : 20000, maxLevelBuildingStats.GetCapacity());
				ProgressBarUpgrades[0].Value = UpgradePopupBehaviour.AdaptRatio (nextLevelBuildingStats.GetCapacity (), !currentLevelBuildingStats.IsTownhall () ? (buildingGameObject.GetBuildingData ().GetType () != ShopStats.StorageBuildingID.MINE ? 75000 : 15000) : 20000, maxLevelBuildingStats.GetCapacity ());
				int diff = (nextLevelBuildingStats.GetCapacity() - currentLevelBuildingStats.GetCapacity());
				ProgressBarLabels[0].Text = "{info_building_cap} ("+currentLevelBuildingStats.GetCapacity()+(diff <= 0 ? string.Empty : " + " +diff)+")";
				
				EnableProgressBar(1, true);
				ProgressBars[1].Value = currentLevelBuildingStats.GetMaxHP() / (float)maxLevelBuildingStats.GetMaxHP();
				ProgressBarUpgrades[1].Value = nextLevelBuildingStats.GetMaxHP() / (float)maxLevelBuildingStats.GetMaxHP();
				diff = (nextLevelBuildingStats.GetMaxHP() - currentLevelBuildingStats.GetMaxHP());
				ProgressBarLabels[1].Text = "{info_building_hp} ("+currentLevelBuildingStats.GetMaxHP()+(diff <= 0 ? string.Empty : " + " +diff)+")";
				
				EnableProgressBar(2, false);
				TripleBar.EnableAll(false);
				ArrangeProgressBar(2);
			}
			else if( buildingGameObject.GetBuildingData().IsTrainingCamp() || buildingGameObject.GetBuildingData().IsTroopGatherer() )
			{
				EnableProgressBar(0, true);
				ProgressBars[0].Value = currentLevelBuildingStats.GetCapacity() / (float)maxLevelBuildingStats.GetCapacity();
				ProgressBarUpgrades[0].Value = nextLevelBuildingStats.GetCapacity() / (float)maxLevelBuildingStats.GetCapacity();
				int diff = (nextLevelBuildingStats.GetCapacity() - currentLevelBuildingStats.GetCapacity());
				// A training camp gets the tavern capacity label and a troop gatherer the boat
				// capacity label. The generic capacity key is only the fallback.
				string cap = !buildingGameObject.GetBuildingData().IsTrainingCamp() ? !buildingGameObject.GetBuildingData().IsTroopGatherer() ? "{info_building_cap}" : "{info_boat_cap}" : "{info_tavern_cap}";
				ProgressBarLabels[0].Text = cap+" ("+currentLevelBuildingStats.GetCapacity()+(diff <= 0 ? string.Empty : " + " +diff)+")";
				
				EnableProgressBar(1, true);
				ProgressBars[1].Value = currentLevelBuildingStats.GetMaxHP() / (float)maxLevelBuildingStats.GetMaxHP();
				ProgressBarUpgrades[1].Value = nextLevelBuildingStats.GetMaxHP() / (float)maxLevelBuildingStats.GetMaxHP();
				diff = (nextLevelBuildingStats.GetMaxHP() - currentLevelBuildingStats.GetMaxHP());
				ProgressBarLabels[1].Text = "{info_building_hp} ("+currentLevelBuildingStats.GetMaxHP()+(diff <= 0 ? string.Empty : " + " +diff)+")";
				
				EnableProgressBar(2, false);
				TripleBar.EnableAll(false);
				ArrangeProgressBar(2);
			}
			else if( buildingGameObject.GetBuildingData().IsBoostTower() )
			{  
				AdaptForBoostTower ();
			}
			else
			{
				EnableProgressBar(0, true);
				ProgressBars[0].Value = currentLevelBuildingStats.GetMaxHP() / (float)maxLevelBuildingStats.GetMaxHP();
				ProgressBarUpgrades[0].Value = nextLevelBuildingStats.GetMaxHP() / (float)maxLevelBuildingStats.GetMaxHP();
				
				int diff = (nextLevelBuildingStats.GetMaxHP() - currentLevelBuildingStats.GetMaxHP());
				ProgressBarLabels[0].Text = "{info_building_hp} ("+currentLevelBuildingStats.GetMaxHP()+(diff <= 0 ? string.Empty : " + " +diff)+")";
				
				EnableProgressBar(1, false);
				EnableProgressBar(2, false);
				TripleBar.EnableAll(false);
				ArrangeProgressBar(1);
			}
		}
	}

	/// <summary>
	/// Row 0 keeps the HP bar, and the triple bar takes slot 1 (m_tripleBarIndex = 1).
	/// ArrangeProgressBar(2) then spaces the HP bar and the triple bar as two rows. Boost stats are
	/// looked up by the building's level, with the max taken from CountBuildingLevels for its type.
	/// </summary>
	void AdaptForBoostTower ()
	{
		EnableProgressBar(0, true);
		ProgressBars[0].Value = currentLevelBuildingStats.GetMaxHP() / (float)maxLevelBuildingStats.GetMaxHP();
		ProgressBarUpgrades[0].Value = nextLevelBuildingStats.GetMaxHP() / (float)maxLevelBuildingStats.GetMaxHP();
		
		int tempDiff = (nextLevelBuildingStats.GetMaxHP() - currentLevelBuildingStats.GetMaxHP());
		ProgressBarLabels[0].Text = "{info_building_hp} ("+currentLevelBuildingStats.GetMaxHP()+(tempDiff <= 0 ? string.Empty : " + " +tempDiff)+")";

		int maxBoostLevel = SOLNOZO.Model.WorldStats.GetInstance().CountBuildingLevels(buildingGameObject.GetBuildingData().GetType() );
		BoostStats currLevelBoostStats = SOLNOZO.Model.WorldStats.GetInstance().GetBoostStats(buildingGameObject.GetBuildingData().GetLevel());
		BoostStats nextLevelBoostStats = SOLNOZO.Model.WorldStats.GetInstance().GetBoostStats(buildingGameObject.GetBuildingData().GetLevel()+1);
		BoostStats maxLevelBoostStats = SOLNOZO.Model.WorldStats.GetInstance().GetBoostStats(maxBoostLevel);

		TripleBar.EnableAll(true);
		// The three sub-bars are coloured from entries 1 to 3 of BoostStats.UPGRADE_COLORS, in the
		// order crit, damage, protection.
		TripleBar.SetBarColor(0, BoostStats.UPGRADE_COLORS[1]);
		TripleBar.SetBarColor(1, BoostStats.UPGRADE_COLORS[2]);
		TripleBar.SetBarColor(2, BoostStats.UPGRADE_COLORS[3]);
		m_tripleBarIndex = 1;

		float crritCurr = (float)currLevelBoostStats.GetCritChance()/(float)maxLevelBoostStats.GetCritChance();
		float critInc = (float)nextLevelBoostStats.GetCritChance()/(float)maxLevelBoostStats.GetCritChance();
		float diff = nextLevelBoostStats.GetCritChance()-currLevelBoostStats.GetCritChance();
		// The increase is printed as a rounded percentage. For example, a crit chance going from
		// 0.10 to 0.15 gives diff 0.05 and the text " + 5%".
		string crittext = "{info_boost_crit}$nl"+currLevelBoostStats.GetCritChanceString() + " + " +Mathf.RoundToInt(diff*100) + "%";
		TripleBar.UpdateBar(0, crritCurr, critInc, crittext);

		// The damage multiplier is measured above 1.0. For example, a current 1.2 against a max of
		// 1.5 fills (0.2)/(0.5) = 0.4.
		crritCurr = ((float)currLevelBoostStats.GetDmgMultiplier()-1.0f)/((float)maxLevelBoostStats.GetDmgMultiplier()-1.0f);
		critInc = ((float)nextLevelBoostStats.GetDmgMultiplier()-1.0f)/((float)maxLevelBoostStats.GetDmgMultiplier()-1.0f);
		diff = nextLevelBoostStats.GetDmgMultiplier()-currLevelBoostStats.GetDmgMultiplier();
		crittext = "{info_boost_dmg}$nl"+currLevelBoostStats.GetDmgMultiplierString() + " + " +Mathf.RoundToInt(diff*100) + "%";
		TripleBar.UpdateBar(1, crritCurr, critInc, crittext);

		// A protection multiplier fills more as it gets smaller, so it is measured as 1 minus the
		// value. For example, 0.9 against a max-level 0.7 fills 0.1/0.3 ≈ 0.33. The diff is
		// current minus next, so a drop shows as a positive percentage.
		crritCurr = (1.0f-(float)currLevelBoostStats.GetProtMultiplier())/(1.0f-(float)maxLevelBoostStats.GetProtMultiplier());
		critInc = (1.0f-(float)nextLevelBoostStats.GetProtMultiplier())/(1.0f-(float)maxLevelBoostStats.GetProtMultiplier());
		diff = currLevelBoostStats.GetProtMultiplier()-nextLevelBoostStats.GetProtMultiplier();
		crittext = "{info_boost_prot}$nl"+currLevelBoostStats.GetProtMultiplierString() + " + " +Mathf.RoundToInt(diff*100) + "%";
		TripleBar.UpdateBar(2, crritCurr, critInc, crittext);

		EnableProgressBar(1, false);
		EnableProgressBar(2, false);

		ArrangeProgressBar(2);
	}

	/// <summary>
	/// Maps a value onto a two-part scale. Values up to middleValue fill 0 to 0.5 linearly, values
	/// above it add (value - middle) * 0.5 / maxValue, and exactly maxValue returns 1. For example,
	/// with middle 20000 and max 100000: 10000 gives 0.25, 60000 gives 0.5 + 40000 * 0.5 / 100000 =
	/// 0.7, and 100000 gives 1.0.
	/// </summary>
	public static float AdaptRatio(int value, int middleValue, int maxValue)
	{
		if(value <= middleValue)
		{
			return ((float)value*0.5f)/middleValue;
		}
		else if(value == maxValue)
		{
			return 1.0f;
		}
		else
		{
			return (0.5f + ((float)value-(float)middleValue)*0.5f/maxValue);
		}
	}

	private void SetTime()
	{
		SOLNOZO.Model.AccelerationArtifact artifact = GameManager.GetPlayerData().Artifacts.GetActiveAcceleration();
		// The build time shown is the next level's build time, passed through the player's active
		// acceleration artifact for the Build type.
		TimeLeft.Text = "$hg " + SOLNOZO.Model.AccelerationArtifact.GetTimeText (AccelerationArtifact.AccType.Build, artifact, nextLevelBuildingStats.GetBuildTimeInSeconds ());
	}

	private void SetTimeAndPrice()
	{
		SetTime ();
		// The price turns red when the cost is more than the player holds of the matching currency
		// (gold, beer or nectar).
		bool priceIsRed = (nextLevelBuildingStats.GetBuildCurrency() == BuildingStats.BuildingProductionType.Gold && nextLevelBuildingStats.GetBuildCost() > GameManager.GetPlayerData().GetGold()) 
			|| (nextLevelBuildingStats.GetBuildCurrency() == BuildingStats.BuildingProductionType.Beer && nextLevelBuildingStats.GetBuildCost() > GameManager.GetPlayerData().GetBeer()) 
			|| (nextLevelBuildingStats.GetBuildCurrency() == BuildingStats.BuildingProductionType.Nectar && nextLevelBuildingStats.GetBuildCost() > GameManager.GetPlayerData().GetNectar()); 
		// The currency character is chosen from the build currency: beer and nectar map to their
		// own, and anything else maps to gold.
		Price.Text = (priceIsRed ? "[#D12F1FFF]" : "[#FFFFFFFF]") + nextLevelBuildingStats.GetBuildCost() + "[#FFFFFFFF] " + SOLNOZO.Model.WorldStats.GetCurrencyCharacter(nextLevelBuildingStats.GetBuildCurrency() == BuildingStats.BuildingProductionType.Beer ? ShopStats.Currency.Beer : (nextLevelBuildingStats.GetBuildCurrency() == BuildingStats.BuildingProductionType.Nectar ? ShopStats.Currency.Nectar : ShopStats.Currency.Gold));
	}

	private void SetTimeAndPriceForMultiselection ()
	{
		SetTime ();
		// The same check as in SetTimeAndPrice, against the total for the selection. For example,
		// 3 buildings at 500 gold each are checked against 1500 gold.
		bool priceIsRed = (nextLevelBuildingStats.GetBuildCurrency() == BuildingStats.BuildingProductionType.Gold && nextLevelBuildingStats.GetBuildCost() * listOfBuildings.Count > GameManager.GetPlayerData().GetGold()) 
			|| (nextLevelBuildingStats.GetBuildCurrency() == BuildingStats.BuildingProductionType.Beer && nextLevelBuildingStats.GetBuildCost() * listOfBuildings.Count > GameManager.GetPlayerData().GetBeer()) 
			|| (nextLevelBuildingStats.GetBuildCurrency() == BuildingStats.BuildingProductionType.Nectar && nextLevelBuildingStats.GetBuildCost() * listOfBuildings.Count > GameManager.GetPlayerData().GetNectar()); 

		Multiplicator.GetComponent<SpriteText>().Text = "x" + listOfBuildings.Count;
		// Produces text like "3 x 500 <currency> =", which sits in front of the total that Price
		// shows.
		Equation.GetComponent<SpriteText>().Text = listOfBuildings.Count.ToString() + " x "+ nextLevelBuildingStats.GetBuildCost ().ToString () +" " + SOLNOZO.Model.WorldStats.GetCurrencyCharacter(nextLevelBuildingStats.GetBuildCurrency() == BuildingStats.BuildingProductionType.Beer ? ShopStats.Currency.Beer : (nextLevelBuildingStats.GetBuildCurrency() == BuildingStats.BuildingProductionType.Nectar ? ShopStats.Currency.Nectar : ShopStats.Currency.Gold)) +" =";
		Price.Text = (priceIsRed ? "[#D12F1FFF]" : "[#FFFFFFFF]") + nextLevelBuildingStats.GetBuildCost() * listOfBuildings.Count + "[#FFFFFFFF] " + SOLNOZO.Model.WorldStats.GetCurrencyCharacter(nextLevelBuildingStats.GetBuildCurrency() == BuildingStats.BuildingProductionType.Beer ? ShopStats.Currency.Beer : (nextLevelBuildingStats.GetBuildCurrency() == BuildingStats.BuildingProductionType.Nectar ? ShopStats.Currency.Nectar : ShopStats.Currency.Gold));
	}

	private void SetBuildingImages()
	{
		// Frame1 shows the current level and Frame2 the next level. Both use the same building
		// data and differ only in the stats passed in.
		Frame1.InstanciateBuildingImage(building1, currentLevelBuildingStats, this.buildingGameObject.GetBuildingData(), true);


		if( buildingGameObject.GetBuildingData().IsGuildHouse() )
		{
			// Guild house labels show the stats level minus one, so stats level 2 reads "level 1"
			// and stats level 1 reads "{destroyed}".
			if (currentLevelBuildingStats.GetLevel () != 1) {
				BuildingLabel1.Text = "{level} " + (currentLevelBuildingStats.GetLevel () - 1);
			} else {
				BuildingLabel1.Text = "{destroyed}";
			}
		}
		else
		{
			BuildingLabel1.Text = "{level} " + currentLevelBuildingStats.GetLevel();
		}

		Frame2.InstanciateBuildingImage(building2, nextLevelBuildingStats, this.buildingGameObject.GetBuildingData(), true);
		
		if( buildingGameObject.GetBuildingData().IsGuildHouse() )
		{
			BuildingLabel2.Text = "{level} " + (nextLevelBuildingStats.GetLevel()-1);
		}
		else
		{
			BuildingLabel2.Text = "{level} " + nextLevelBuildingStats.GetLevel();
		}
	}

	private void ReinitVisuals(GameObject obj)
	{
		SetBuildingImages();
	}

	/// <summary>
	/// The upgrade is allowed for the townhall in any case. Any other building needs a max level at
	/// the player's townhall level that is above its current level. A NECTAR_DEPOSIT also needs the
	/// player to have nectar capacity above 0. Otherwise the button and time are hidden and a
	/// message explains why.
	/// </summary>
	public void SetNextLevelAvailability()
	{
		int maxLevel = WorldStats.GetInstance().GetBuildingMaxLevelAtTownhallLevel(this.buildingGameObject.GetBuildingData().GetType(), GameManager.GetPlayerData().GetTownhallLevel());
		if (this.buildingGameObject.GetBuildingData().IsTownhall() ||
		    maxLevel > this.buildingGameObject.GetBuildingData().GetLevel() && (this.buildingGameObject.GetBuildingData().GetType() != ShopStats.StorageBuildingID.NECTAR_DEPOSIT || GameManager.GetPlayerData().GetNectarCapacity() > 0)) {
			NotAvailableFrame.SetActive (false);
			TimeLeft.gameObject.SetActive (true);
			UpgradeButton.gameObject.SetActive (true);
		} else {
			NotAvailableFrame.SetActive (true);
			Equation.SetActive (false);
			TimeLeft.gameObject.SetActive (false);
			UpgradeButton.gameObject.SetActive (false);
			int requiredTHlevel;
			// When the townhall cap is the blocker, this scans townhall levels up to 14 for the
			// first one that allows a higher level. For example, at townhall 5 with the building
			// at level 4 and caps 4, 4, 5 for townhall 5, 6, 7, it finds 7. If nothing is found,
			// it falls back to the next townhall level.
			if (maxLevel <= this.buildingGameObject.GetBuildingData().GetLevel()) {
				requiredTHlevel = GameManager.GetPlayerData ().GetTownhallLevel () + 1;
				for (int i = GameManager.GetPlayerData ().GetTownhallLevel (); i <= 14; i++) {
					if (WorldStats.GetInstance ().GetBuildingMaxLevelAtTownhallLevel (buildingGameObject.GetBuildingData ().GetType (), i) > buildingGameObject.GetBuildingData ().GetLevel ()) {
						requiredTHlevel = i;
						break;
					}
				}
			} else {
				// Reaching here means the townhall cap allows the upgrade, so only the nectar
				// condition failed. requiredTH is false and the nectar message is shown.
				requiredTHlevel = GameManager.GetPlayerData ().GetTownhallLevel ();
			}
			bool requiredTH = requiredTHlevel > GameManager.GetPlayerData ().GetTownhallLevel ();
			// Expects a child object named "Message Label" with a SpriteText under
			// NotAvailableFrame.
			SpriteText text = NotAvailableFrame.transform.FindChild ("Message Label").GetComponent<SpriteText> ();
			if (requiredTH)
				text.SetText ("{upgrade_popup_th_lvl}", "$lvl", requiredTHlevel.ToString(), false);
			else
				text.Text = "{upgrade_popup_nectar}";
		}

		// Update positions
		TimeLeft.transform.localPosition = new Vector3 (390, TimeLeft.transform.localPosition.y, TimeLeft.transform.localPosition.z);
		// The townhall's button gets a different x from other buildings.
		UpgradeButton.transform.localPosition = new Vector3 (!buildingGameObject.GetBuildingData().IsTownhall() ? 380 : 396, UpgradeButton.transform.localPosition.y, UpgradeButton.transform.localPosition.z);
	}

	/// <summary>
	/// Shows or hides a whole row at index id, meaning the current bar, the upgrade bar and the
	/// label together.
	/// </summary>
	private void EnableProgressBar(int id, bool enabled)
	{
		ProgressBars[id].Hide(!enabled);
		ProgressBarUpgrades[id].Hide(!enabled);
		ProgressBarLabels[id].Hide(!enabled);
	}

	// Specify the number of bars you want to display. In some you can have 3, some 2...
	private void ArrangeProgressBar(int number)
	{
		// Spreads `number` rows over 380 units with equal gaps, using integer division. For
		// example, with a bar height of 40 and 3 rows, space = (380 - 120) / 4 = 65, which puts
		// the rows at y = -225, -330 and -435. The triple bar is moved in place of the row at
		// m_tripleBarIndex.
		int height = 380;
		int barSize = (int)ProgressBars[0].height;
		int space = (height - (barSize * number)) / (number + 1);
		int upo = -160;
		for(int i = 0; i < number; i++)
		{
			if(i == m_tripleBarIndex)
			{
				TripleBar.gameObject.transform.localPosition = new Vector3(ProgressBars[i].gameObject.transform.localPosition.x, upo - (barSize * i + space * (i + 1)), ProgressBars[i].gameObject.transform.localPosition.z);
			}
			else
			{
				ProgressBars[i].gameObject.transform.localPosition = new Vector3(ProgressBars[i].gameObject.transform.localPosition.x, upo - (barSize * i + space * (i + 1)), ProgressBars[i].gameObject.transform.localPosition.z);
				ProgressBarUpgrades[i].gameObject.transform.localPosition = new Vector3(ProgressBarUpgrades[i].gameObject.transform.localPosition.x, upo - (barSize * i + space * (i + 1)), ProgressBarUpgrades[i].gameObject.transform.localPosition.z);
			}
		}
	}

	/// <summary>
	/// StartUpgrade or StartUpgradeMultipleSelection returns a code: -2 leads to the builder
	/// purchase and -3 to the currency purchase. Any other value is handled as a started upgrade.
	/// The popup is closed first in every case, and the edit UI buttons are refreshed at the end.
	/// </summary>
	private void ValidateUpgrade()
	{
		int res;
		if (isMultiselectionActive())
			res = this.buildingGameObject.StartUpgradeMultipleSelection (this.listOfBuildings);
		else
			res = this.buildingGameObject.StartUpgrade();
		
		Close();

		if(res == -2)
		{
			ProposeToBuyBuilder();
		}
		else if(res == -3)
		{
			ProposeToBuyCurrency();
		}
		else
		{
			SoundManager.Instance.PlaySound(SoundManager.SOUND_BUILDER_BUILD);
			
			if(buildingGameObject.GetBuildingData().IsTownhall())
			{
				// After a townhall upgrade starts, the save reminder popup is asked to check the
				// village save, if that popup can be found.
				if(GenericPopupBehaviour.GetPopupWithoutActivation("Save Reminder Panel") != null)
					GenericPopupBehaviour.GetPopupWithoutActivation("Save Reminder Panel").GetComponent<SaveReminderPopupBehaviour>().CheckForVillageSave();
			}
		}
		
		ImportantGameObjectHolder.editUIManager.RefreshCurrentButtons();
	}
	
	public void ProposeToBuyBuilder()
	{
		Close();
		
		SoundManager.Instance.PlaySound(SoundManager.SOUND_BUILDER_BUSY);
		// Uses the building's level + 1 directly rather than the clamped nextLevelBuildingStats. A
		// build currency other than gold is offered as beer.
		BuildingStats nextLevel = WorldStats.GetInstance().GetBuildingStats(buildingGameObject.GetBuildingData().GetType(), buildingGameObject.GetBuildingData().GetLevel()+1);

		ShopStats.Currency type = ShopStats.Currency.Gold;
		if (nextLevel.GetBuildCurrency () == BuildingStats.BuildingProductionType.Gold) {
			type = ShopStats.Currency.Gold;
		} else {
			type = ShopStats.Currency.Beer;
		}
		// On success this callback redisplays the popup and calls ValidateUpgrade again.
		TransactionsHelper.StartTransaction( type, nextLevel.GetBuildCost(), OnTransactionCurrencyFinishedHandler, null, TransactionsHelper.TransactionType.Builder);
	}
	
	/// <summary>
	/// Reopens the single-building popup only when the builder transaction was canceled.
	/// </summary>
	public void OnTransactionBuilderFinishedHandler(TransactionsHelper helper)
	{
		if(helper.Canceled)
		{
			Display (buildingGameObject);
		}
	}
	
	public void ProposeToBuyCurrency()
	{
		Close();
		BuildingStats nextLevel = WorldStats.GetInstance().GetBuildingStats(buildingGameObject.GetBuildingData().GetType(), buildingGameObject.GetBuildingData().GetLevel()+1);
		// The amount requested is the full next-level cost, multiplied by the selection size in
		// multi-selection mode.
		TransactionsHelper.StartTransaction( nextLevel.GetBuildCurrency () == BuildingStats.BuildingProductionType.Gold ? ShopStats.Currency.Gold : nextLevel.GetBuildCurrency () == BuildingStats.BuildingProductionType.Nectar ? ShopStats.Currency.Nectar : ShopStats.Currency.Beer, !isMultiselectionActive () ? nextLevel.GetBuildCost() : nextLevel.GetBuildCost()*this.listOfBuildings.Count, OnTransactionCurrencyFinishedHandler, null, TransactionsHelper.TransactionType.Currencies);
	}
	
	public void OnTransactionCurrencyFinishedHandler(TransactionsHelper helper)
	{
		if(helper.Success)
		{
			// Display refreshes the stats fields and the layout for the same selection before
			// ValidateUpgrade retries the upgrade. ValidateUpgrade then closes the popup again.
			if (isMultiselectionActive ())
				Display (this.listOfBuildings);
			else
				Display (buildingGameObject);
		}
		
		if(helper.Success)
		{
			ValidateUpgrade();
		}
	}

	// Use this for initialization
	void Start () {
		base.Start();
	}

	void OnDestroy()
	{
		// Drops the reference to the building when the popup object is destroyed.
		buildingGameObject = null;
	}
}
