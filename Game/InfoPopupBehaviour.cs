/*
 * Shows an info popup for a single building, opened either from the shop or from the player's own
 * map. Display does nothing if a notification is on screen. Otherwise it stores the building and
 * its origin, looks up the stats for the building's current level and its top level, and then
 * fills the bars, texts, image and layout. Each progress bar shows a current-level value divided
 * by the top-level value, and ArrangeProgressBar spaces out the bars that are in use. Close sends
 * the player back to the shop details panel when the popup was opened from the shop.
 */
using System.Linq;
using SOLNOZO.Model;
using SOLNOZO.Helpers;
using UnityEngine;

public class InfoPopupBehaviour : GenericPopupBehaviour
{
	public GameObject Frame1;
	public GameObject DescriptionFrame;
	public GameObject DefenseInfoFrame;
	
	public SpriteText BuildingDescription;
	public SpriteText StatsDescription;
	public SpriteText TargetType;
	public SpriteText DamageType;
	public SpriteText Title;
	
	public UIProgressBar[] ProgressBars;
	
	public TroopListBehaviour troopList;
	
	private Building building;
	private BuildingStats maxLevelBuildingStats;
	private BuildingStats currentLevelBuildingStats;
	private GameObject building1;
	private bool fromShop;

	
	public void  Display(Building building, bool fromShop)
	{
		//Do not display if a message box is on screen!
		if(! GameManager.Instance.notificationManager.IsScreenEmpty())
		{
			// Returns before any field is assigned, so the popup keeps whatever building it showed
			// last.
			return;
		}
		this.building = building;
		//We came from the shop, or from the Empire
		this.fromShop = fromShop;
		
		
		// The level count is used as the top level, and its stats become the denominators for
		// every bar ratio.
		int maxLevel = WorldStats.GetInstance().CountBuildingLevels(building.GetType());
		maxLevelBuildingStats = WorldStats.GetInstance().GetBuildingStats(building.GetType(), maxLevel);
		currentLevelBuildingStats = WorldStats.GetInstance().GetBuildingStats(building.GetType(), building.GetLevel());
			
		// These helpers all read the fields set above, so they must run after the stat lookups.
		SetProgressBars();
		SetDescriptions();
		SetBuildingImages();
		SetLayout();
		
		// Shows the popup only after its content is filled in.
		this.Display();
	}

	private void SetLayout()
	{
		// Troop gatherers, and guild houses above level 1, show a troop list in place of the
		// description unless the popup was opened from the shop. The gatherer's list comes from
		// the player's total troops, while the guild house's list comes from the building's own
		// counts.
		if(building.IsTroopGatherer())
		{
			if(!fromShop)
			{
				DefenseInfoFrame.SetActive(false);
				troopList.gameObject.SetActive(true);
				// Registers the list's TransitionEnd as a temporary delegate on the panel's
				// transition, so the list is notified when that transition ends.
				this.panel.AddTempTransitionDelegate(troopList.TransitionEnd);
				troopList.Show(GameManager.GetPlayerData().GetTroopsCountPerType());
				BuildingDescription.Hide(true);
			}
			else
			{
				DefenseInfoFrame.SetActive(false);
				// When opened from the shop, the description frame is placed at y -300, the same
				// spot used for ordinary buildings.
				DescriptionFrame.transform.localPosition = new Vector3(DescriptionFrame.transform.localPosition.x, -300f, DescriptionFrame.transform.localPosition.z);
				BuildingDescription.Hide(false);
				
				troopList.gameObject.SetActive(false);
				troopList.Hide();
			}
		}
		else if(building.IsGuildHouse() &&  building.GetLevel() > 1)
		{
			if(!fromShop)
			{
				DefenseInfoFrame.SetActive(false);
				troopList.gameObject.SetActive(true);
				this.panel.AddTempTransitionDelegate(troopList.TransitionEnd);
				troopList.Show(building.GetTroopsCountPerType());
				BuildingDescription.Hide(true);
			}
			else
			{
				DefenseInfoFrame.SetActive(false);
				DescriptionFrame.transform.localPosition = new Vector3(DescriptionFrame.transform.localPosition.x, -300f, DescriptionFrame.transform.localPosition.z);
				BuildingDescription.Hide(false);
				
				troopList.gameObject.SetActive(false);
				troopList.Hide();
			}
		}
		else
		{
			// Defenses show the extra target and damage frame, and the description frame is pushed
			// further down to -410 to make room for it.
			if(building.IsDefense())
			{
				DefenseInfoFrame.SetActive(true);
				BuildingDescription.Hide(false);
				
				troopList.gameObject.SetActive(false);
				troopList.Hide();
				DescriptionFrame.transform.localPosition = new Vector3(DescriptionFrame.transform.localPosition.x, -410f, DescriptionFrame.transform.localPosition.z);
			}
			else
			{
				DefenseInfoFrame.SetActive(false);
				DescriptionFrame.transform.localPosition = new Vector3(DescriptionFrame.transform.localPosition.x, -300f, DescriptionFrame.transform.localPosition.z);
				BuildingDescription.Hide(false);
				
				troopList.gameObject.SetActive(false);
				troopList.Hide();
			}
		}
	}
	
	private void SetProgressBars()
	{
		// The categories are checked in order and each one returns. A building that matches
		// several categories gets only the first match, so factories are handled before containers
		// and towers.
		if(building != null)
		{
			if(building.IsFactory())
			{
				EnableProgressBar(0, true);
				// Production is compared with the top level's rate, so a rate of 100 against a
				// maximum of 400 fills a quarter of the bar.
				ProgressBars[0].Value = currentLevelBuildingStats.GetProductionRatePerHour() / ((float)maxLevelBuildingStats.GetProductionRatePerHour());
				ProgressBars[0].Text = ProductionArtifact.GetProductionText(building.GetProductionType(), GameManager.GetPlayerData().Artifacts.GetActiveProduction(), building.GetProductionRatePerHour());
				
				EnableProgressBar(1, true);
				// Capacity goes through UpgradePopupBehaviour.AdaptRatio with an extra argument of
				// 400 for nectar factories and 20000 for other factories, instead of a plain
				// division.
				ProgressBars[1].Value = UpgradePopupBehaviour.AdaptRatio(currentLevelBuildingStats.GetCapacity(), (building.GetType() == BuildingStats.TYPE_NECTAR_FACTORY ? 400 : 20000), maxLevelBuildingStats.GetCapacity());
				ProgressBars[1].Text = "{info_building_cap} (" + currentLevelBuildingStats.GetCapacity() + ")";
					
				EnableProgressBar(2, true);
				ProgressBars[2].Value = currentLevelBuildingStats.GetMaxHP() / ((float)maxLevelBuildingStats.GetMaxHP());
				ProgressBars[2].Text = "{info_building_hp} (" + currentLevelBuildingStats.GetMaxHP() + ")";
				
				// Only three bars are used here, so the fourth is hidden and the layout is spread
				// over three.
				EnableProgressBar(3, false);
				ArrangeProgressBar(3);
				
				return;
			}
			
			if(building.IsResourceContainer() || building.IsTrainingCamp() || building.IsTroopGatherer())
			{
				EnableProgressBar(0, true);
				if(building.IsResourceContainer())
				{
					// Container capacity also goes through AdaptRatio. The extra argument is 20000
					// for the town hall, 15000 for nectar containers and 75000 for everything
					// else.
					ProgressBars[0].Value = UpgradePopupBehaviour.AdaptRatio(currentLevelBuildingStats.GetCapacity(), (currentLevelBuildingStats.IsTownhall() ? 20000 : (currentLevelBuildingStats.GetType() == BuildingStats.TYPE_NECTAR_CONTAINER ? 15000 : 75000)), maxLevelBuildingStats.GetCapacity());
				}
				else
				{
					ProgressBars[0].Value = currentLevelBuildingStats.GetCapacity() / ((float)maxLevelBuildingStats.GetCapacity());
				}
				// The training camp check wins over the gatherer check, and any other building
				// gets the generic capacity label.
				string strLabel = (building.IsTrainingCamp()? "{info_tavern_cap}" : building.IsTroopGatherer() ? "{info_boat_cap}" : "{info_building_cap}");
				ProgressBars[0].Text = strLabel + " (" + currentLevelBuildingStats.GetCapacity() + ")"; 
					
				EnableProgressBar(1, true);
				ProgressBars[1].Value = currentLevelBuildingStats.GetMaxHP() / ((float)maxLevelBuildingStats.GetMaxHP());
				ProgressBars[1].Text = "{info_building_hp} (" + currentLevelBuildingStats.GetMaxHP() + ")";
				
				EnableProgressBar(2, false);
				EnableProgressBar(3, false);
				ArrangeProgressBar(2);
				
				return;
			}
			
			if(building.IsGuildHouse())
			{
				// Slot capacity comes from the honor bonus table at the player's honor level minus
				// one, in column 2. For example, 6 slots used out of 10 gives a bar of 0.6 and the
				// text "(6/10)", with the capacity truncated to an int.
				float slotCapacity = WorldStats.GetInstance().GetHonorBonusValue(GameManager.GetPlayerData().GetHonorLevel() -1, 2);
				EnableProgressBar(0, true);
				ProgressBars[0].Value = building.GetGuildHouseSpaceUsage() / slotCapacity;
				ProgressBars[0].Text = "{info_guildhouse_slots} (" + building.GetGuildHouseSpaceUsage() + "/" + (int)slotCapacity + ")";
					
				EnableProgressBar(1, true);
				ProgressBars[1].Value = currentLevelBuildingStats.GetMaxHP() / ((float)maxLevelBuildingStats.GetMaxHP());
				ProgressBars[1].Text = "{info_building_hp} (" + currentLevelBuildingStats.GetMaxHP() + ")";
				
				EnableProgressBar(2, false);
				EnableProgressBar(3, false);
				ArrangeProgressBar(2);
				
				return;
			}
			
			// Any building that deals shooting damage gets DPS, range and HP bars.
			if(building.GetShootingDamages() > 0)
			{
				EnableProgressBar(0, true);
				ProgressBars[0].Value = currentLevelBuildingStats.GetDPS() / ((float)maxLevelBuildingStats.GetDPS());
				ProgressBars[0].Text = "{info_tower_dps} (" + currentLevelBuildingStats.GetDPS() + ")"; 
					
				EnableProgressBar(1, true);
				ProgressBars[1].Value = currentLevelBuildingStats.GetShootingRange() / ((float)maxLevelBuildingStats.GetShootingRange());
				ProgressBars[1].Text = "{info_tower_range} (" + currentLevelBuildingStats.GetShootingRange() + ")";
				
				EnableProgressBar(2, true);
				ProgressBars[2].Value = currentLevelBuildingStats.GetMaxHP() / ((float)maxLevelBuildingStats.GetMaxHP());
				ProgressBars[2].Text = "{info_building_hp} (" + currentLevelBuildingStats.GetMaxHP() + ")";
				
				EnableProgressBar(3, false);
				ArrangeProgressBar(3);
				
				return;
			}
			
			if(building.IsBoostTower())
			{
				// Boost towers use their own boost stats and fill all four bars.
				AdaptForBoostTower();
				return;
			}
			
			//Anything else
			EnableProgressBar(0, true);
			// Buildings that match no earlier category get a single HP bar.
			ProgressBars[0].Value = currentLevelBuildingStats.GetMaxHP() / ((float)maxLevelBuildingStats.GetMaxHP());
			ProgressBars[0].Text = "{info_building_hp} (" + currentLevelBuildingStats.GetMaxHP() + ")";
			
			EnableProgressBar(1, false);
			EnableProgressBar(2, false);
			EnableProgressBar(3, false);
			ArrangeProgressBar(1);
			
		}
	}
	
	private void AdaptForBoostTower()
	{
		int maxLevel = WorldStats.GetInstance().CountBuildingLevels(building.GetType());
		// Boost stats are looked up by level alone, with the top level taken from the building's
		// level count.
		BoostStats currentBoost = WorldStats.GetInstance().GetBoostStats(building.GetLevel());
		BoostStats maxBoost = WorldStats.GetInstance().GetBoostStats(maxLevel);
		
		EnableProgressBar(0, true);
		ProgressBars[0].Value = ((float)currentBoost.GetCritChance()) / ((float)maxBoost.GetCritChance());
		// Each value is wrapped in TEXT_COLORS entries, with entry 0 following every value.
		ProgressBars[0].Text = "{info_boost_crit} (" + BoostStats.TEXT_COLORS[1] + currentBoost.GetCritChanceString() + BoostStats.TEXT_COLORS[0] + ", {DAM} " + BoostStats.TEXT_COLORS[1] + currentBoost.GetCritMultiplierString() + BoostStats.TEXT_COLORS[0] + ")"; 
			
		EnableProgressBar(1, true);
		// The damage bar measures how far the multiplier is above 1. For example, 1.2 against a
		// maximum of 1.5 gives 0.2 / 0.5 = 0.4.
		ProgressBars[1].Value = ((((float)currentBoost.GetDmgMultiplier()) - 1) / ((((float)maxBoost.GetDmgMultiplier())) - 1));
		ProgressBars[1].Text = "{info_boost_dmg} (" + BoostStats.TEXT_COLORS[2] + currentBoost.GetDmgMultiplierString() + BoostStats.TEXT_COLORS[0] + ")";
		
		EnableProgressBar(2, true);
		// The protection bar measures how far the multiplier is below 1. For example, 0.9 against
		// a maximum of 0.7 gives 0.1 / 0.3, about 0.33.
		ProgressBars[2].Value = ((1 - ((float)currentBoost.GetProtMultiplier())) / (1 - ((float)maxBoost.GetProtMultiplier())));
		ProgressBars[2].Text = "{info_boost_prot} (" + BoostStats.TEXT_COLORS[3] + currentBoost.GetProtMultiplierString() + BoostStats.TEXT_COLORS[0] + ")";
		
		EnableProgressBar(3, true);
		ProgressBars[3].Value = currentLevelBuildingStats.GetMaxHP() / ((float)maxLevelBuildingStats.GetMaxHP());
		ProgressBars[3].Text = "{info_building_hp} (" + currentLevelBuildingStats.GetMaxHP() + ")";
		
		// All four bars are visible, so all four are spaced out.
		ArrangeProgressBar(4);
	}
	
	private void SetDescriptions()
	{
		
		if( building.IsGuildHouse())
		{
			// Guild house levels are shown one lower, and level 1 is shown as destroyed, so level
			// 3 reads "({level} 2)".
			Title.Text = "{" + currentLevelBuildingStats.GetName() + "} " + (currentLevelBuildingStats.GetLevel() != 1 ? "({level} " + (currentLevelBuildingStats.GetLevel() -1) + ")" : "({destroyed})");
		}
		else 
		{
			if( building.IsTree() )
			{
				// Trees show only their name, with no level.
				Title.Text = "{" + currentLevelBuildingStats.GetName() + "}";
			}
			else 
			{
				Title.Text = "{" + currentLevelBuildingStats.GetName() + "} ({level} " + currentLevelBuildingStats.GetLevel() + ")";
			}
			
		}
		// Uses a description key for each building type.
		BuildingDescription.Text = "{Description_" + building.GetType() + "}";
		
		if(building.IsDefense())
		{
			// A target type not listed here leaves the TargetType text as it was.
			switch(building.GetTargetType())
			{
			case BuildingStats.TargetType.AirOnly:
				TargetType.Text = "{info_target_air}";
				break;
			case BuildingStats.TargetType.GroundAndAir:
				TargetType.Text = "{info_target_ground_air}";
				break;
			case BuildingStats.TargetType.GroundOnly:
				TargetType.Text = "{info_target_ground}";
				break;
			case BuildingStats.TargetType.FairiesCopters:
				TargetType.Text = "{info_target_fairy_copter}";
				break;
			case BuildingStats.TargetType.CoptersAndTransporters:
				TargetType.Text = "{info_target_copter_transport}";
				break;
			case BuildingStats.TargetType.TanksOnly:
				TargetType.Text = "{info_target_big}";
				break;
			}
			
			// Any positive damage range counts as splash damage.
			if(building.GetDamageRange() > 0)
			{
				DamageType.Text = "{info_damage_splash}";
			}
			else
			{
				DamageType.Text = "{info_damage_single}";
			}
		}
	}
	
	private void SetBuildingImages()
	{
		// Places the building's image into Frame1 through the shared helper, passing the building
		// and its stats.
		GameObjectExt.InstanciateBuildingImage(Frame1, building1, building.stats, building, true);
	}
	
	/// <summary>
	/// Puts the image object at a fixed local offset, with lightning traps moved further forward on
	/// z. Gatherers and cow traps update their Thumbnail child. All other buildings update the root
	/// sprite, copy its layer to the children and add grass.
	/// </summary>
	private void ReinitVisuals(GameObject obj)
	{
		obj.transform.localPosition = new Vector3(15f, -18f, building.IsLightningTrap() ? -0.51f : -0.02f);

		if(building.IsTroopGatherer() || building.IsCowTrap())
		{
			
			Transform highChild = obj.transform.FindChild("Thumbnail");
			
			BuildingBehaviour.AdaptVisualBasedOnLevelAndQuantity(highChild.GetComponent<PackedSprite>(), building, building.GetLevel(), false);
			
			highChild.GetComponent<PackedSprite>().Hide(false);
		}
		else
		{
			BuildingBehaviour.AdaptVisualBasedOnLevelAndQuantity(obj.GetComponent<PackedSprite>(), building, building.GetLevel(), false);
			
			for(int i = 0; i < obj.transform.childCount; ++i)
			{
				// Gives each child the root's layer, so the whole image is drawn on the same
				// layer.
				obj.transform.GetChild(i).gameObject.layer = obj.gameObject.layer;
			}
			
			GameObject grass = ImportantGameObjectHolder.editMapManager.GenerateGrass(obj.transform, building.GetWidth());
			
			if(grass != null)
			{
				grass.layer = obj.gameObject.layer;
				// Buildings of width 4 get grass at twice the scale, and all others at normal
				// scale.
				grass.transform.localScale = building.GetWidth() == 4 ? new Vector3(2f, 2f, 1f) : new Vector3(1f, 1f, 1f);
				grass.transform.localPosition = new Vector3(0f, 0f, 0.01f);
			}
		}
	}
	
	private void EnableProgressBar(int id, bool enabled)
	{
		// Hide takes the opposite flag, so enabled = true makes the bar visible.
		ProgressBars[id].Hide(!enabled);
	}
	
	private void ArrangeProgressBar(int number)
	{
		// Spreads the first `number` bars evenly over a 450-unit area that starts at y 350, using
		// bar 0's height for every bar. For example, with a height of 50 and 3 bars the gap is
		// (450 - 150) / 4 = 75, which puts the bars at y 275, 150 and 25. Bars from index `number`
		// onward are not moved.
		int barAreaHeight = 450;
		int barHeight = (int)ProgressBars[0].height;
		int space = (barAreaHeight - barHeight * number) / (number + 1);
		
		int barY = 350;
		
		for(int i = 0; i < number; ++i)
		{
			ProgressBars[i].gameObject.transform.localPosition = new Vector3(ProgressBars[i].gameObject.transform.localPosition.x, barY - (barHeight * i + space * (i + 1)), ProgressBars[i].gameObject.transform.localPosition.z);
		}
	}
	
	public override void Close()
	{
		// From the shop, this popup closes without fading and the shop details panel, found by
		// name, is shown again.
		if(fromShop)
		{
			CloseWithoutFading();
			ShopDetailPopupBehaviour popup = GenericPopupBehaviour.GetPopup("Shop Details Panel").GetComponent<ShopDetailPopupBehaviour>();
			popup.Display();
		}
		else
		{
			base.Close();
		}
	}
	
	private void Validate()
	{
		// Goes through Close, so the return to the shop still applies.
		Close();
	}
	
	
	void Start()
	{
		// Runs the base popup's start-up.
		base.Start();
	}

	private void OnDestroy()
	{
		// Drops the building reference when the popup object is destroyed.
		building = null;
	}
}
