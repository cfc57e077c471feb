/*
 * A building's component in the village, the sibling of BuildingAttackBehaviour. It shows the
 * building's state: the progress bar of the action it runs (reading the progress is also what
 * completes the action), the scaffold, the hero on a throne and its trainer, the selection shadow,
 * the move arrows, the range and the name label. Selecting it goes through EditUIManager, which
 * builds its buttons; those buttons come back here to start an upgrade, a hero training, a boost
 * switch or a deletion through the player model, and a tap on a full factory collects it. Moving
 * it is tried on a copy of the map first (the shadow turns red or green) and only then written
 * into the player's map. When the building's actions end it frees the builder, updates its looks
 * and shows the popups that go with it; a gem tree cut down asks the server for its gems. In the
 * tutorial's fake attack (attackMode) the cannon shoots the zombies until none is left.
 */
using System.Collections;
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;

public class BuildingEditBehaviour : BuildingBehaviour
{
	/// <summary>
	/// Set while the tutorial's zombies attack: the building shoots them and clears it when the
	/// last one is dead.
	/// </summary>
	public bool attackMode;

	/// <summary>
	/// The building is being placed (bought, or put back from the architect stash) and is not in
	/// the player's map yet.
	/// </summary>
	public bool TryToBuyBuilding;

	private EditMapManager mapManager;
	private bool isSelected;
	private bool isBuyable = true;

	private GameObject progressBarObject;
	private UIProgressBar progressBar;
	private GameObject heroOnThrone;
	private GameObject heroTrainer;
	private GameObject moveArrows;
	private GameObject range;
	private Transform scaffold;

	private int lastShootingFrame;
	private Troop attackTarget;

	private readonly Color shadowGreen = new Color(0.5f, 1f, 0.5f, 1f);
	private readonly Color shadowRed = new Color(1f, 0.4f, 0.4f, 1f);

	/// <summary>
	/// Whether the position last tried is free for the building.
	/// </summary>
	public bool IsBuyable
	{
		get { return isBuyable; }
	}

	private EditUIManager GetUIManager()
	{
		return ImportantGameObjectHolder.editUIManager;
	}

	private Player GetPlayerData()
	{
		return GameManager.GetPlayerData();
	}

	public void Init(EditMapManager mapManager, Building building, bool isPlaceholder)
	{
		this.mapManager = mapManager;
		this.isPlaceholder = isPlaceholder;
		prefabName = gameObject.name;
		SetBuildingData(building);
		InitVisuals();
	}

	/// <summary>
	/// Shows another Building, as when the architect mode restores the saved map.
	/// </summary>
	public void SetBuildingData(Building newBuilding)
	{
		if (building != null)
		{
			UnlistenBuildingEvents();
		}
		building = newBuilding;
		if (building != null)
		{
			building.BuildingBuiltEvent += OnUpgradeBuilding;
			building.TroopUpgradedEvent += OnTroopUpgraded;
			building.BoostChangedEvent += OnBoostSwitched;
			building.BuildingDeletedEvent += OnBuildingDeleted;
			building.BuildingCancelEvent += OnActionCanceled;
			building.HeroTrainedBasicEvent += OnHeroTrained;
			building.HeroTrainedMasterEvent += OnHeroTrained;
			building.HeroChangedOnThroneEvent += UpdateHeroOnThrone;
		}
	}

	private void UnlistenBuildingEvents()
	{
		building.BuildingBuiltEvent -= OnUpgradeBuilding;
		building.TroopUpgradedEvent -= OnTroopUpgraded;
		building.BoostChangedEvent -= OnBoostSwitched;
		building.BuildingDeletedEvent -= OnBuildingDeleted;
		building.BuildingCancelEvent -= OnActionCanceled;
		building.HeroTrainedBasicEvent -= OnHeroTrained;
		building.HeroTrainedMasterEvent -= OnHeroTrained;
		building.HeroChangedOnThroneEvent -= UpdateHeroOnThrone;
	}

	public void ReinitVisuals()
	{
		base.ReinitVisuals();
		InitVisuals();
	}

	private void InitVisuals()
	{
		GameObject prefabObject = GetBuildingPrefabObject();
		if (prefabObject != null)
		{
			packedSprite = prefabObject.GetComponent<PackedSprite>();
			if (packedSprite == null)
			{
				packedSprite = prefabObject.GetComponentInChildren<PackedSprite>();
			}
		}

		Transform grass = transform.FindChild("Grass");
		scaffold = grass != null ? grass.FindChild("Scaffold") : null;

		AdaptVisibility();
		UpdateStateVisuals();
	}

	void Update()
	{
		if (building == null)
		{
			return;
		}

		if (building.HasActionInProgress())
		{
			// Reading the progress completes the action once its time is over, which raises the
			// building's events.
			float progress = building.GetCurrentActionProgress();
			if (building == null)
			{
				return;
			}
			if (building.IsUpgradingOrBuildingOrDeletingOrTrainingHero())
			{
				ShowProgressBar(progress);
			}
			else
			{
				HideProgressBar();
			}
		}
		else if (progressBarObject != null && progressBarObject.activeSelf)
		{
			HideProgressBar();
			UpdateStateVisuals();
		}
	}

	#region Looks

	private void ShowProgressBar(float progress)
	{
		if (progressBarObject == null && mapManager != null && mapManager.ActionProgressBarPrefab != null)
		{
			progressBarObject = Instantiate(mapManager.ActionProgressBarPrefab) as GameObject;
			progressBarObject.transform.parent = transform;
			progressBarObject.transform.localPosition = new Vector3(0, building.GetHeight() * 33f + 40f, -1f);
			progressBar = progressBarObject.GetComponent<UIProgressBar>();
		}
		if (progressBarObject != null)
		{
			if (!progressBarObject.activeSelf)
			{
				progressBarObject.SetActive(true);
			}
			if (progressBar != null)
			{
				progressBar.Value = progress;
				progressBar.Text = WorldStats.ConvertSecondsToString(building.GetCurrentActionTimeLeftInSecondsWithoutUpdate());
			}
		}
	}

	private void HideProgressBar()
	{
		if (progressBarObject != null)
		{
			progressBarObject.SetActive(false);
		}
	}

	/// <summary>
	/// The scaffold while the building is built or upgraded, the hero on its throne, the trainer
	/// while the hero trains, and the look of the level.
	/// </summary>
	private void UpdateStateVisuals()
	{
		if (building == null)
		{
			return;
		}

		if (scaffold != null)
		{
			bool showScaffold = building.IsUpgradingOrBuildingOrDeletingOrTrainingHero() && building.IsUsingScaffold();
			scaffold.gameObject.SetActive(showScaffold);
			isShowingScaffold = showScaffold;
		}

		UpdateHeroOnThrone();

		bool training = building.GetState() == Building.BuildingState.TrainingHeroBasic || building.GetState() == Building.BuildingState.TrainingHeroMaster;
		if (training && heroTrainer == null && mapManager != null && mapManager.HeroTrainerPrefab != null)
		{
			heroTrainer = Instantiate(mapManager.HeroTrainerPrefab) as GameObject;
			heroTrainer.transform.parent = transform;
			heroTrainer.transform.localPosition = new Vector3(building.GetWidth() * 24f, 0f, -0.5f);
		}
		else if (!training && heroTrainer != null)
		{
			Destroy(heroTrainer);
			heroTrainer = null;
		}

		if (!building.IsWall())
		{
			AdaptVisualBasedOnLevelAndQuantity();
		}
	}

	private void UpdateHeroOnThrone()
	{
		if (building == null || !building.IsHeroThrone())
		{
			return;
		}

		if (heroOnThrone != null)
		{
			Destroy(heroOnThrone);
			heroOnThrone = null;
		}

		if (building.hero != null && mapManager != null && mapManager.heroesOnThronePrefabs != null)
		{
			int heroIndex = (int)building.hero.GetHeroType();
			if (heroIndex >= 0 && heroIndex < mapManager.heroesOnThronePrefabs.Length && mapManager.heroesOnThronePrefabs[heroIndex] != null)
			{
				heroOnThrone = Instantiate(mapManager.heroesOnThronePrefabs[heroIndex]) as GameObject;
				heroOnThrone.transform.parent = transform;
				heroOnThrone.transform.localPosition = new Vector3(0f, 0f, -0.1f);
			}
		}
	}

	/// <summary>
	/// The hero and the scaffold come back when the building is put back on the map.
	/// </summary>
	public void ShowHeroAndScafoldAfterPuttingBackOnMap()
	{
		UpdateStateVisuals();
		if (heroOnThrone != null)
		{
			heroOnThrone.SetActive(true);
		}
	}

	/// <summary>
	/// Redraws the building for where it stands: a wall joins its neighbours, anything else
	/// shows its level.
	/// </summary>
	public void AdaptVisibility()
	{
		if (building == null)
		{
			return;
		}
		if (building.IsWall())
		{
			AdaptWallDirection(GetPlayerData().GetFullMapCache(), building.GetMapPosition());
		}
		else
		{
			AdaptVisualBasedOnLevelAndQuantity();
		}
	}

	private void SetShadowColor(Color color)
	{
		if (packedSprite != null)
		{
			packedSprite.SetColor(isSelected || TryToBuyBuilding ? color : Color.white);
		}
	}

	public void MakeShadowRed()
	{
		SetShadowColor(shadowRed);
	}

	public void MakeShadowGreen()
	{
		SetShadowColor(shadowGreen);
	}

	public void RefreshShadow()
	{
		if (isBuyable)
		{
			MakeShadowGreen();
		}
		else
		{
			MakeShadowRed();
		}
	}

	public void ShowMoveArrows()
	{
		if (moveArrows == null && mapManager != null && mapManager.buildingMoveArrowsPrefab != null)
		{
			moveArrows = Instantiate(mapManager.buildingMoveArrowsPrefab) as GameObject;
			moveArrows.transform.parent = transform;
			moveArrows.transform.localPosition = new Vector3(0f, 0f, -0.2f);
		}
		if (moveArrows != null)
		{
			moveArrows.SetActive(true);
			if (moveArrows.GetComponent<UIPanel>() != null)
			{
				moveArrows.GetComponent<UIPanel>().BringIn();
			}
		}
	}

	public void HideMoveArrows()
	{
		if (moveArrows != null)
		{
			moveArrows.SetActive(false);
		}
	}

	private void SetMoveArrowsColor(Color color)
	{
		if (moveArrows != null)
		{
			foreach (PackedSprite sprite in moveArrows.GetComponentsInChildren<PackedSprite>())
			{
				sprite.SetColor(color);
			}
		}
	}

	public void MakeMoveArrowsRed()
	{
		SetMoveArrowsColor(shadowRed);
	}

	public void MakeMoveArrowsGreen()
	{
		SetMoveArrowsColor(shadowGreen);
	}

	/// <summary>
	/// The circle of the building's range; a boost tower's is coloured by its boost.
	/// </summary>
	public void ShowRange()
	{
		if (building == null || building.GetShootingRange() <= 0 || mapManager == null || mapManager.RangePrefab == null)
		{
			return;
		}
		if (range == null)
		{
			range = Instantiate(mapManager.RangePrefab) as GameObject;
			range.transform.parent = transform;
			range.transform.localPosition = new Vector3(0f, 0f, 0.01f);
		}
		range.SetActive(true);
		float scale = building.GetShootingRange() / 100f;
		range.transform.localScale = new Vector3(scale, scale, 1f);

		PackedSprite rangeSprite = range.GetComponent<PackedSprite>();
		if (rangeSprite != null && building.IsBoostTower())
		{
			int boost = (int)building.GetBoostType();
			rangeSprite.SetColor(BoostStats.RANGE_COLORS[Mathf.Clamp(boost, 0, BoostStats.RANGE_COLORS.Length - 1)]);
		}
	}

	public void HideRange()
	{
		if (range != null)
		{
			range.SetActive(false);
		}
	}

	public void ShowBuildingNameLevel()
	{
		SpriteText label = mapManager != null ? mapManager.GetBuildingNameLevelLabel() : null;
		if (label == null || building == null)
		{
			return;
		}
		label.Text = "{" + building.GetName() + "} ({level} " + building.GetLevel() + ")";
		label.transform.position = new Vector3(transform.position.x, transform.position.y + building.GetHeight() * 33f + 60f, label.transform.position.z);
		label.Hide(false);
	}

	public void HideBuildingNameLevel()
	{
		SpriteText label = mapManager != null ? mapManager.GetBuildingNameLevelLabel() : null;
		if (label != null)
		{
			label.Hide(true);
		}
	}

	/// <summary>
	/// A boost tower's range and orbs follow its boost.
	/// </summary>
	public void UpdateBoostTowerVisuals()
	{
		if (building == null || !building.IsBoostTower())
		{
			return;
		}
		if (range != null && range.activeSelf)
		{
			ShowRange();
		}
		if (mapManager != null)
		{
			mapManager.RefreshBoostOrbs(this);
		}
	}

	/// <summary>
	/// Every tower in this boost tower's range gets its boost.
	/// </summary>
	public void DetermineBuildingsToBoost(Building[,] map)
	{
		if (building == null || !building.IsBoostTower() || building.GetBoostType() == Building.BoostType.None)
		{
			return;
		}

		List<Building> boosted = new List<Building>();
		for (int i = 0; i < map.GetLength(0); i++)
		{
			for (int j = 0; j < map.GetLength(1); j++)
			{
				Building tower = map[i, j];
				if (tower != null && !boosted.Contains(tower) && tower.GetBoostManager() != null
					&& WorldStats.IsInScreenOval(building.GetScreenPosition(), building.GetShootingRange(), tower.GetScreenPosition()))
				{
					boosted.Add(tower);
					tower.GetBoostManager().Activate(building.GetBoostType(), building.GetLevel());
				}
			}
		}
	}

	#endregion

	#region Selection and moves

	public void Select()
	{
		isSelected = true;
		RefreshShadow();
		ShowBuildingNameLevel();
		if (building != null && building.IsAttackable())
		{
			ShowRange();
		}

		EditUIManager ui = GetUIManager();
		if (ui == null)
		{
			return;
		}
		ui.SelectBuilding(this);

		// A tap on a factory with something to collect collects it.
		if (!ui.IsArchitectMode() && !ui.IsBuyMode() && !ui.IsMoveMode() && building != null && building.IsFactory()
			&& !building.HasActionInProgress() && building.GetCurrentProductionQuantity(GetPlayerData().Artifacts.GetActiveProduction()) > 0
			&& ui.IsSpaceToCollect())
		{
			ui.Collect();
		}
	}

	public void UnSelect()
	{
		isSelected = false;
		SetShadowColor(Color.white);
		HideBuildingNameLevel();
		HideMoveArrows();
		HideRange();

		EditUIManager ui = GetUIManager();
		if (ui == null)
		{
			return;
		}
		if (ui.GetWholeSelection() != null && ui.GetWholeSelection().Contains(this))
		{
			ui.RemoveFromSelection(this);
		}
		else if (ui.GetSelectedBuilding() == this)
		{
			ui.SelectBuilding(null);
		}
	}

	public void AddToSelection()
	{
		isSelected = true;
		RefreshShadow();
		if (Device.IsMobile() && GetUIManager().IsArchitectMode())
		{
			ShowMoveArrows();
		}
		GetUIManager().AddToSelection(this);
	}

	public void RemoveFromSelection()
	{
		isSelected = false;
		SetShadowColor(Color.white);
		HideMoveArrows();
		HideBuildingNameLevel();
		GetUIManager().RemoveFromSelection(this);
	}

	/// <summary>
	/// Shows the building at a map position and tells whether it may stand there, on a copy of
	/// the player's map.
	/// </summary>
	public bool TryMoveTo(Point position)
	{
		Building[,] map = (Building[,])GetPlayerData().GetFullMapCache().Clone();
		bool inMap = !TryToBuyBuilding && map[building.GetMapPosition().X, building.GetMapPosition().Y] == building;
		Building[,] updatedMap;
		bool free = Player.TryMoveBuilding(building.GetMapPosition(), position, building.GetWidth(), inMap, building.IsTroopGatherer(), building.IsTooBigForCorners(), map, out updatedMap);
		PlaceAt(position, free);
		return free;
	}

	/// <summary>
	/// Same on a map the caller prepared without this building in it (the rest of a
	/// multiselection lifted); the map is handed back for the walls to be redrawn.
	/// </summary>
	public bool TryMoveTo(Point position, Building[,] map, out Building[,] updatedMap)
	{
		bool free = Player.TryMoveBuilding(building.GetMapPosition(), position, building.GetWidth(), false, building.IsTroopGatherer(), building.IsTooBigForCorners(), map, out updatedMap);
		PlaceAt(position, free);
		return free;
	}

	private void PlaceAt(Point position, bool free)
	{
		isBuyable = free;
		Vector3 pos = WorldStats.MapToScreen(position.X, position.Y, building.GetWidth());
		transform.localPosition = new Vector3(pos.x, pos.y, TryToBuyBuilding || isSelected ? -2.5f : pos.z);
		if (free)
		{
			MakeShadowGreen();
			MakeMoveArrowsGreen();
		}
		else
		{
			MakeShadowRed();
			MakeMoveArrowsRed();
		}
		if (GetUIManager() != null && GetUIManager().GetSelectedBuilding() == this)
		{
			GetUIManager().UpdateBuyButton();
		}
	}

	/// <summary>
	/// Puts the building at a map position for good: one being placed only takes the position,
	/// one already on the map is moved in the player's map if the place is free and stays where
	/// it was otherwise.
	/// </summary>
	public void MoveTo(Point position)
	{
		if (TryToBuyBuilding)
		{
			building.SetMapPosition(new Point(position.X, position.Y));
		}
		else
		{
			Point origin = building.GetMapPosition();
			if ((origin.X != position.X || origin.Y != position.Y) && GetPlayerData().map[origin.X, origin.Y] == building)
			{
				GetPlayerData().MoveBuilding(origin, position);
				GetPlayerData().ClearGridCache();
				GetPlayerData().ClearBuildingsCache();
			}
		}
		RecalculatePosition();
	}

	/// <summary>
	/// Back to where the building's data says it stands.
	/// </summary>
	public void RecalculatePosition()
	{
		Point position = building.GetMapPosition();
		Vector3 pos = WorldStats.MapToScreen(position.X, position.Y, building.GetWidth());
		transform.localPosition = TryToBuyBuilding ? new Vector3(pos.x, pos.y, -2.5f) : pos;
		isBuyable = true;
		SetShadowColor(isSelected ? shadowGreen : Color.white);
		MakeMoveArrowsGreen();
		AdaptVisibility();
	}

	#endregion

	#region Actions

	public void StartBuild()
	{
		TryToBuyBuilding = false;
		building.StartBuild(GetPlayerData().Artifacts.GetActiveAcceleration());
		building.GetCurrentActionProgress();
		if (building.IsUpgradingOrBuildingOrDeletingOrTrainingHero())
		{
			mapManager.AssignBuilderToBuilding(this);
		}
		RecalculatePosition();
		UpdateStateVisuals();
	}

	/// <summary>
	/// 1 when the upgrade started, -2 without a free builder, -3 without enough currency, -1 at
	/// the highest level.
	/// </summary>
	public int StartUpgrade()
	{
		int result = GetPlayerData().UpgradeBuilding(building);
		if (result == 1)
		{
			OnActionStarted();
		}
		return result;
	}

	public int StartUpgradeMultipleSelection(List<BuildingEditBehaviour> buildings)
	{
		Building[] data = new Building[buildings.Count];
		for (int i = 0; i < buildings.Count; i++)
		{
			data[i] = buildings[i].GetBuildingData();
		}

		int result = GetPlayerData().UpgradeBuildings(data);
		if (result == 1)
		{
			foreach (BuildingEditBehaviour b in buildings)
			{
				b.OnActionStarted();
			}
		}
		return result;
	}

	public int StartHeroBasicTraining()
	{
		int result = GetPlayerData().TrainHeroBasic(building);
		if (result == 1)
		{
			OnActionStarted();
		}
		return result;
	}

	public int StartHeroMasterTraining(int targetLevel)
	{
		int result = GetPlayerData().TrainHeroMaster(building, targetLevel);
		if (result == 1)
		{
			OnActionStarted();
		}
		return result;
	}

	/// <summary>
	/// 1 when the switch started, -1 without a free builder, -2 without enough nectar.
	/// </summary>
	public int StartChangingBoost(Building.BoostType nextBoost)
	{
		int result = GetPlayerData().ChangeBoost(building, nextBoost);
		if (result == 1)
		{
			OnActionStarted();
		}
		return result;
	}

	public void StartDelete()
	{
		int result = GetPlayerData().DeleteBuilding(building);
		if (result == 1)
		{
			OnActionStarted();
		}
		else if (result == -1)
		{
			ImportantGameObjectHolder.notificationPanel.AddText("{notification_nobuilder}");
		}
		else if (result == -2)
		{
			// the missing currency is offered (bought with gems), then the removal goes on
			BuildingStats stat = WorldStats.GetInstance().GetBuildingStats(building.GetType(), building.GetLevel());
			TransactionsHelper.StartTransaction(BuildingStats.CastToCurrency(stat.GetBuildCurrency()), stat.GetDeleteCost(), OnDeleteTransactionFinishedHandler);
		}
	}

	public void OnDeleteTransactionFinishedHandler(TransactionsHelper helper)
	{
		if (helper.Success)
		{
			StartDelete();
			GetUIManager().RefreshCurrentButtons();
		}
	}

	private void OnActionStarted()
	{
		mapManager.AssignBuilderToBuilding(this);
		HideRange();
		UpdateStateVisuals();
		if (GetUIManager() != null)
		{
			GetUIManager().UpdatePlayerData();
		}
	}

	public UpgradeStats LastUpgradeStat()
	{
		return building.GetCurrentUpgradeStat();
	}

	/// <summary>
	/// A forge improving a troop shows the improvement under way, an idle one the list of
	/// improvements; neither while the list does not open (another popup on screen).
	/// </summary>
	public void DisplayUnitImprovePopup()
	{
		ImprovePopupBehaviour popup = GenericPopupBehaviour.GetPopup("Improve Panel").GetComponent<ImprovePopupBehaviour>();
		popup.Display(this);
		if (popup.isVisible && LastUpgradeStat() != null)
		{
			// As ImprovePopupBehaviour's own way to it: the list has this forge for the finish popup's speed-up and close.
			popup.CloseWithoutFading();
			popup.finishUpgradePopup.Display(this);
		}
	}

	#endregion

	#region Building events

	/// <summary>
	/// The building is built or upgraded: the builder is free and the new level shows; a new
	/// townhall level is announced.
	/// </summary>
	public void OnUpgradeBuilding(Building builtBuilding)
	{
		mapManager.SetBuilderFree(builtBuilding);
		HideProgressBar();
		UpdateStateVisuals();
		AdaptVisibility();

		if (builtBuilding.IsTownhall() && builtBuilding.GetLevel() > 1)
		{
			TownhallUpPopupBehaviour popup = FindObjectOfType(typeof(TownhallUpPopupBehaviour)) as TownhallUpPopupBehaviour;
			if (popup != null)
			{
				popup.Display(this);
			}
		}
		if (builtBuilding.IsBoostTower())
		{
			mapManager.UpdateBoostEffects();
		}
		if (GetUIManager() != null)
		{
			GetUIManager().UpdatePlayerData();
			if (GetUIManager().GetSelectedBuilding() == this)
			{
				GetUIManager().RefreshCurrentButtons();
			}
		}
	}

	/// <summary>
	/// The forge finished improving a troop: the improvement is shown.
	/// </summary>
	public void OnTroopUpgraded(UpgradeStats upgradeStat)
	{
		mapManager.SetBuilderFree(building);
		HideProgressBar();
		if (upgradeStat == null)
		{
			return;
		}

		UnitImprovedBahaviour popup = FindObjectOfType(typeof(UnitImprovedBahaviour)) as UnitImprovedBahaviour;
		if (popup != null)
		{
			popup.Display(upgradeStat, this);
		}
		if (GetUIManager() != null && GetUIManager().GetSelectedBuilding() == this)
		{
			GetUIManager().RefreshCurrentButtons();
		}
	}

	public void OnBoostSwitched(Building boostTower)
	{
		mapManager.SetBuilderFree(boostTower);
		HideProgressBar();
		UpdateBoostTowerVisuals();
		mapManager.UpdateBoostEffects();
		if (GetUIManager() != null && GetUIManager().GetSelectedBuilding() == this)
		{
			GetUIManager().RefreshCurrentButtons();
		}
	}

	private void OnHeroTrained(Building heroThrone)
	{
		mapManager.SetBuilderFree(heroThrone);
		HideProgressBar();
		UpdateStateVisuals();
		if (GetUIManager() != null && GetUIManager().GetSelectedBuilding() == this)
		{
			GetUIManager().RefreshCurrentButtons();
		}
	}

	private void OnActionCanceled(Building canceledBuilding)
	{
		mapManager.SetBuilderFree(canceledBuilding);
		HideProgressBar();
		UpdateStateVisuals();
		if (GetUIManager() != null)
		{
			GetUIManager().UpdatePlayerData();
		}
	}

	/// <summary>
	/// The building is removed; a gem tree cut down in its own time gives its gems, asked from
	/// the server (an accelerated one was already paid out).
	/// </summary>
	private void OnBuildingDeleted(Building deletedBuilding)
	{
		mapManager.SetBuilderFree(deletedBuilding);

		if (Building.IsTreeWithGems(deletedBuilding) && !deletedBuilding.treeDeleteAccelerated && GetUIManager() != null)
		{
			GetUIManager().initGemTreeAnimation(deletedBuilding);
			Point position = deletedBuilding.GetMapPosition();
			GameManager.Instance.CollectGem(deletedBuilding.GetShootingStartingHeight(), deletedBuilding.GetShootingMaxHeight(), deletedBuilding.ID, position.X, position.Y);
		}

		if (GetUIManager() != null && (GetUIManager().GetSelectedBuilding() == this || (GetUIManager().GetWholeSelection() != null && GetUIManager().GetWholeSelection().Contains(this))))
		{
			GetUIManager().UnSelectBuilding();
		}

		UnlistenBuildingEvents();
		mapManager.RemoveBuildingFromList(this);
		building = null;
		Destroy(gameObject);
	}

	#endregion

	#region Tutorial attack

	/// <summary>
	/// In attackMode the building shoots the nearest living zombie in its range at its own pace.
	/// </summary>
	void FixedUpdate()
	{
		if (!attackMode || building == null)
		{
			return;
		}

		BattleContext context = GameManager.GetBattleContext();
		if (context == null)
		{
			attackMode = false;
			return;
		}

		bool anyAlive = false;
		foreach (Troop troop in context.releasedTroops)
		{
			if (troop.IsAlive())
			{
				anyAlive = true;
				break;
			}
		}
		if (!anyAlive)
		{
			attackMode = false;
			attackTarget = null;
			return;
		}

		if (attackTarget == null || !attackTarget.IsAlive() || !WorldStats.IsInScreenOval(building.GetScreenPosition(), building.GetShootingRange(), attackTarget.GetScreenPosition()))
		{
			attackTarget = null;
			float closest = float.MaxValue;
			foreach (Troop troop in context.releasedTroops)
			{
				if (troop.IsAlive() && WorldStats.IsInScreenOval(building.GetScreenPosition(), building.GetShootingRange(), troop.GetScreenPosition()))
				{
					float distance = (troop.GetScreenPosition() - building.GetScreenPosition()).sqrMagnitude;
					if (distance < closest)
					{
						closest = distance;
						attackTarget = troop;
					}
				}
			}
		}

		if (attackTarget != null && context.frameNumber - lastShootingFrame > building.GetShootingSpeed())
		{
			lastShootingFrame = context.frameNumber;
			int weapon = building.GetWeaponSpriteIndex();
			if (weapon >= 0 && weapon < mapManager.WeaponsPrefab.Length)
			{
				GameObject bullet = GameManager.Instance.resourceManager.GetObjectFromPool(mapManager.WeaponsPrefab[weapon].name, mapManager.WeaponsPrefab[weapon], mapManager.transform, false);
				bullet.transform.localPosition = WorldStats.UpdateZPosition(transform.localPosition + new Vector3(0f, building.GetShootingStartingHeight(), 0f));
				bullet.GetComponent<BulletBehaviour>().Init(mapManager, building, attackTarget, attackTarget.GetScreenPosition());
			}
		}
	}

	#endregion

	void OnDestroy()
	{
		if (building != null)
		{
			UnlistenBuildingEvents();
		}
		if (mapManager != null && building != null)
		{
			mapManager.SetBuilderFree(building);
		}
		mapManager = null;
		attackTarget = null;
	}
}
