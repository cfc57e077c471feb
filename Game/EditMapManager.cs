/*
 * Drives the player's own village view. Start builds a BuildingEditBehaviour for each renderable
 * building found in the player's map grid and keeps them in buildingsList. Mouse and touch input
 * are routed into selecting, dragging, buying and putting back buildings, including multi-selected
 * walls in architect mode. A drag only previews placement through TryMoveTo against the player
 * data's map cache; the release path (OnMouseUp, then TryToPlaceBuilding) commits it, buys through
 * AcceptBuyBuilding, or puts back through AcceptPuttingBuilding. Selection lives in
 * selectedBuilding plus the UI manager's whole-selection list, and walls are re-oriented with
 * ReorderAllBuildingsInSelection after moves. Troops, trees, graves, tutorial camera moves and a
 * scripted defence are also spawned here.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EditMapManager : MapManager
{
	// Side of the square village map, in tiles.
	private const int WIDTH = SOLNOZO.Model.WorldStats.MAP_WIDTH;

	/// <summary>
	/// Prefab references assigned in the inspector. Within this class, only FloatingCashPrefab,
	/// InGameArrowPrefab and GemTreeAnimPrefab are instantiated.
	/// </summary>
	public GameObject [] IconsPrefab;
	public GameObject [] heroesOnThronePrefabs;
	public GameObject GemTreeAnimPrefab;
	public GameObject ActionProgressBarPrefab;
	public GameObject LifeProgressBarPrefab;
	public GameObject HeroTrainerPrefab;
	public GameObject FloatingCashPrefab;
	public GameObject InGameArrowPrefab;
	public GameObject CloudActionPrefab;
	public GameObject LockedTrapIconPrefab;

	//fake button to fool unity mapping buttons without script
	public SpriteText BuildingNameLevel;

	/// <summary>
	/// Cell under the last click. SelectBuilding and HandleMobileWallsSelection write it, and
	/// SearchForBuilding then moves it to the neighbour cell where a building was actually found.
	/// </summary>
	private SOLNOZO.Model.Point selectedMapPoint;
	/// <summary>
	/// The single selected building, or the building following the pointer in buy and move mode.
	/// ReleaseBuilding refuses to clear it in those modes.
	/// </summary>
	private BuildingEditBehaviour selectedBuilding;

	// cache building gameobject
	public BuildingEditBehaviour townhallBuilding;
	/// <summary>
	/// Filled by InstantiateBuilding. tavernBuilding keeps the first army camp and canonBuilding
	/// the last defense instantiated. Each container field keeps the lowest-level container of its
	/// resource, and heroThroneBuilding keeps the throne with the highest-level hero.
	/// </summary>
	public BuildingEditBehaviour tavernBuilding;
	public BuildingEditBehaviour canonBuilding;
	public BuildingEditBehaviour guildBuilding;
	public BuildingEditBehaviour goldContainerBuilding;
	public BuildingEditBehaviour beerContainerBuilding;
	public BuildingEditBehaviour nectarContainerBuilding;
	public BuildingEditBehaviour heroThroneBuilding;
	public BuildingEditBehaviour lowLevelHeroThroneBuilding;
	
	//private
	private SOLNOZO.Model.ShopStats buildingBeingBuy;

	/// <summary>
	/// Set while a currency or builder purchase popup is open. UpdateBuildingPositionToMouse stops
	/// moving the building until OnTransactionFinishedHandler clears it.
	/// </summary>
	private bool transactionInProgress;
	
	/// <summary>
	/// Per selected building, the cell offset between the pressed cell and that building's origin,
	/// indexed like the whole-selection array. Rebuilt by RecreateMultiselectionDragOffset.
	/// </summary>
	private SOLNOZO.Model.Point[] MultiselectionDraggedOffset;
	/// <summary>
	/// Target cells computed during a multi-selection drag, with the same indexing.
	/// TryToPlaceBuilding consumes them and resets the array to null.
	/// </summary>
	private SOLNOZO.Model.Point[] MultiselectionNewPosition;
	/// <summary>
	/// False when any building of the selection could not move to its target on the last drag step;
	/// TryToPlaceBuilding then refuses to commit.
	/// </summary>
	private bool isMultiselectionMovePossible;

	public bool dontPlayTrainingSounds;

	private ChatPanel chatPanel;

	/// <summary>
	/// True from DelayedCheckForSelectedBuilding until the invoked CheckForSelectedBuilding runs or
	/// is cancelled.
	/// </summary>
	private bool delayedSelecteBuildingInProgress;

	/// <summary>
	/// Running maxima raised by CheckTavernsMaxLevels; this class never lowers them.
	/// </summary>
	public int maxTavernLevel;
	public int maxNectarTavernLevel;
	
	/// <summary>
	/// Every building behaviour created by InstantiateBuilding. FindBuilding, FindBuildingById and
	/// the boost and wall loops scan it linearly.
	/// </summary>
	private List<BuildingEditBehaviour> buildingsList = new List<BuildingEditBehaviour>();
	/// <summary>
	/// Architect-mode working set keyed by building data ID, so a building appears in it at most
	/// once.
	/// </summary>
	private Dictionary<int, BuildingEditBehaviour> tempArchitectModebuildingsList = new Dictionary<int, BuildingEditBehaviour>();
	
	/** The BuildingBehaviours of forges to get a direct reference! */
	public List<BuildingEditBehaviour> forgeBuildings = new List<BuildingEditBehaviour>();
	/** The BuildingBehaviours of BoostTowers to get a direct reference! */
	public List<BuildingEditBehaviour> boostTowerBuildings = new List<BuildingEditBehaviour>();

	/// <summary>
	/// Cell offset between the grabbed cell and the building's origin. It is subtracted from the
	/// pointer cell while dragging so the grabbed cell stays under the pointer.
	/// </summary>
	private SOLNOZO.Model.Point BuildingDraggedOffset = new SOLNOZO.Model.Point(0, 0);
	/// <summary>
	/// (-1,-1) means no wall has been put yet. NextWallPosition stores the last wall spot here, and
	/// RevertWallPosition restores it from previousTempWallPosition.
	/// </summary>
	private SOLNOZO.Model.Point previousWallPosition = new SOLNOZO.Model.Point(-1, -1);
	private SOLNOZO.Model.Point previousTempWallPosition = new SOLNOZO.Model.Point(-1, -1);
	/// <summary>
	/// Origin and width of the last building put during continuous putting, so the next one can be
	/// offered beside it.
	/// </summary>
	private SOLNOZO.Model.Point previousBuildingPos = new SOLNOZO.Model.Point(-1, -1);
	private int prevBuildingSize = 1;
	private bool isZooming = false;

	/// <summary>
	/// Troop behaviours grouped by troop type; ReinitMap walks it to re-point troops at their
	/// buildings.
	/// </summary>
	private Dictionary<int, List<TroopEditBehaviour>> troops = new Dictionary<int, List<TroopEditBehaviour>>();

	/// <summary>
	/// Static flag that Update polls every frame until the resource manager reports ready.
	/// </summary>
	static public bool WaitForResourceManager = false;

	/// <summary>
	/// Cells a click tests, in order: the clicked cell, then the neighbours at (-1,+1), (-1,0) and
	/// (0,+1). The first cell holding a building wins.
	/// </summary>
	static SOLNOZO.Model.Point[] clickSearchOffset =
	{
		new SOLNOZO.Model.Point(0,0),
		new SOLNOZO.Model.Point(-1,1),
		new SOLNOZO.Model.Point(-1,0),
		new SOLNOZO.Model.Point(0,1),
	};

	/// <summary>
	/// The four axis neighbours of a cell, used for wall adjacency tests and for walking rows of
	/// walls.
	/// </summary>
	static SOLNOZO.Model.Point[] roseDirection =
	{
		new SOLNOZO.Model.Point(1,0),
		new SOLNOZO.Model.Point(-1,0),
		new SOLNOZO.Model.Point(0,-1),
		new SOLNOZO.Model.Point(0,1),
	};
	private bool duringStartup = false;

	/// <summary>
	/// Screen position of the last press. Vector3.zero doubles as "no pending press" in
	/// HandleMouseDrag.
	/// </summary>
	private Vector3 mouseDownPosition = Vector3.zero;

	/// <summary>
	/// Map offset subtracted from a world point before ScreenToMap, so the picked cell does not
	/// shift when the map is panned.
	/// </summary>
	private Vector3 FixedLocalPosition
	{
		get
		{
			return transform.localPosition;
		} 
	}

	public EditUIManager GetUIManager()
	{
		return ImportantGameObjectHolder.editUIManager;
	}

	/// <summary>
	/// Builds the village from player data. Builders and the map come first; boost effects, event
	/// subscriptions, decorations, map download and the resource check follow.
	/// </summary>
	public void Start ()
	{
		Time.timeScale = 1;
		base.Start ();

		name = "EditMapManager";

		// Everything below needs player data; without it, only the chat panel is looked up.
		if (GetPlayerData () != null)
		{
			duringStartup = true;
			GetPlayerData ().CleanTroopCountPerTypeAndHeroes ();

			SoundManager.Instance.PlayMusic( GetPlayerData().IsInTutorial() && GetPlayerData().tutorialStep < 10 ? 101 : 100);

			GetUIManager ().Init (GetPlayerData ());
			GenerateBuilder (GetPlayerData ().GetBuildersMaxCount (), true);
			
			GenerateMap (GetPlayerData ().map);
			
			// GenerateMap fills boostTowerBuildings, so boost effects can only be computed after
			// it.
			if (boostTowerBuildings.Count > 0)
			{
				UpdateBoostEffects();
			}
			
			// These three subscriptions are removed again in OnDestroy and must stay paired with
			// it.
			GetPlayerData ().TroopTrainedEvent += OnTroopTrainedEvent;
			SOLNOZO.Model.SpecialArtifactEffect.TroopTrainedEvent += OnTroopTrainedEvent;
			GetPlayerData().Diary.EditModeChapterProgressEvent += OnEditModeChapterProgress;

			// Clouds, animals and trees are not generated in the Editor scene.
			if(Application.loadedLevelName != "Editor")
			{
				GenerateClouds();
				GenerateSheeps();
				GeneratePigs();
				ReplenishTree();
			}

			if (!GetPlayerData().IsInTutorial())
			{
				GameManager.Instance.resourceManager.PreloadItemsBundle();
			}

			// Map type 1 first downloads a map; any other type calls OnMapDownloaded directly with
			// the current Map.
			if (GetPlayerData().mapType == 1)
			{
				DownloadUndeadMap();
			}
			else
			{
				OnMapDownloaded(null, Map);
			}

			// Runs the post-load setup now if resources are loaded; otherwise it sets the flag
			// that Update keeps polling.
			CheckIfResourceManagerIsReady();
			
			if(GameObject.Find("LoadingPanel"))
			{
				LoadingPanel loadingPanel = GameObject.Find("LoadingPanel").GetComponent<LoadingPanel>();
                loadingPanel.Display();
			}
		}

        chatPanel = ChatPanel.FindChatPanel();
	}

	/// <summary>
	/// Rebinds every existing building behaviour to fresh data from the full map cache instead of
	/// creating new objects. Non-grave buildings are collected by ID; the first cell seen wins, so
	/// a building found in several cells is taken once. Graves are handed out in grid order
	/// instead: the next grave behaviour in buildingsList gets the next grave found scanning the
	/// grid. Troops are then re-pointed at their buildings by ID, and walls are re-oriented.
	/// </summary>
	public void ReinitMap ()
	{
		ReleaseBuilding();
		Dictionary<int, SOLNOZO.Model.Building> buildings = new Dictionary<int, SOLNOZO.Model.Building> ();
		List<SOLNOZO.Model.Building> graves = new List<SOLNOZO.Model.Building> ();

		SOLNOZO.Model.Building[,] map = GetPlayerData ().GetFullMapCache ();
		for (int i = 0; i < WIDTH; i++)
		{
			for (int j = 0; j < WIDTH; j++)
			{
				SOLNOZO.Model.Building building = map [i, j];
				if (building == null || !building.IsRenderable ())
				{
					continue;
				}
				if (building.IsGrave ())
				{
					graves.Add (building);
				}
				else if (!buildings.ContainsKey (building.ID))
				{
					buildings.Add (building.ID, building);
				}
			}
		}

		SOLNOZO.Model.Building thisMapBuilding = null;
		for (int i = 0; i < buildingsList.Count; i++)
		{
			thisMapBuilding = buildingsList[i].GetBuildingData();
		    if (!thisMapBuilding.IsRenderable())
		        continue;

			SOLNOZO.Model.Building thisGameBuilding;
			if (thisMapBuilding.IsGrave ())
			{
				thisGameBuilding = graves [0];
				graves.RemoveAt (0);
			}
			else
			{
				thisGameBuilding = buildings [thisMapBuilding.ID];
			}
			// Behaviours hidden while stashed are reactivated before their data and position are
			// restored.
			if (!buildingsList[i].gameObject.activeSelf)
			{
				buildingsList [i].gameObject.SetActive (true);
			}
			buildingsList [i].ShowHeroAndScafoldAfterPuttingBackOnMap ();
			buildingsList[i].SetBuildingData(thisGameBuilding);
			buildingsList[i].MoveTo (buildingsList[i].GetBuildingData().GetMapPosition ());
		}

		for (int i = 0; i < TroopType.QtyTroopTypes; i++)
		{
			if (troops.ContainsKey (i))
			{
				for (int j = 0; j < troops [i].Count; j++)
				{
					TroopEditBehaviour troopBehaviour = troops [i] [j];
					// Each troop's target building ID must be present among the collected
					// non-grave buildings.
					troopBehaviour.SetContainingBuilding (buildings [troopBehaviour.GetTargetBuildingId ()]);
				}
			}
		}
		ReorderAllBuildingsInSelection(map);
	}

	/// <summary>
	/// Checks that the current map holds the same number of buildings per type as the copy taken at
	/// start. Empty cells, trees, graves and negative types are ignored, and counts are per
	/// non-null cell. Example: start counts {type 3: 2, type 7: 1} against current {type 3: 2}
	/// differ in key count and return false; equal keys with counts 1 and 2 also return false.
	/// </summary>
	public bool AreAllBuildingOnMap()
	{
		SOLNOZO.Model.Building[,] mapOnStart = GetPlayerData().mapCopy;
		SOLNOZO.Model.Building[,] mapCharacterized = GetPlayerData().map;
		
		Dictionary<int, int> bldgDictOnStart = new Dictionary<int, int>();
		Dictionary<int, int> bldgDictCharacterized = new Dictionary<int, int>();
		int i, j;
		// Both grids are walked with the dimensions of the start copy.
		for (i = 0; i < mapOnStart.GetLength(0); i++)
		{
			for (j = 0; j < mapOnStart.GetLength(1); j++)
			{
				if (mapOnStart[i, j] != null && mapOnStart[i, j].GetType() > -1 && !mapOnStart[i, j].IsTree() && !mapOnStart[i, j].IsGrave())
				{
					if (bldgDictOnStart.ContainsKey(mapOnStart[i, j].GetType()))
					{
						bldgDictOnStart[mapOnStart[i, j].GetType()] = bldgDictOnStart[mapOnStart[i, j].GetType()] + 1;
					}
					else
					{
						bldgDictOnStart.Add(mapOnStart[i, j].GetType(), 1);
					}
				}
				if (mapCharacterized[i, j] != null && mapCharacterized[i, j].GetType() > -1 && !mapCharacterized[i, j].IsTree() && !mapCharacterized[i, j].IsGrave())
				{
					if (bldgDictCharacterized.ContainsKey(mapCharacterized[i, j].GetType()))
					{
						bldgDictCharacterized[mapCharacterized[i, j].GetType()] = bldgDictCharacterized[mapCharacterized[i, j].GetType()] + 1;
					}
					else
					{
						bldgDictCharacterized.Add(mapCharacterized[i, j].GetType(), 1);
					}
				}
			}
		}
		if (bldgDictOnStart.Keys.Count != bldgDictCharacterized.Keys.Count)
		{
			return false;
		}
		foreach (KeyValuePair<int, int> pair in bldgDictOnStart)
		{
			if (!bldgDictCharacterized.ContainsKey(pair.Key) || bldgDictCharacterized[pair.Key] != pair.Value)
			{
				return false;
			}
		}

		return true;
	}
	/// <summary>
	/// Polls resources first, then moves any dragged building to the pointer before the base update
	/// runs.
	/// </summary>
	private void Update ()
	{
		if (WaitForResourceManager)
		{
			CheckIfResourceManagerIsReady();
		}

		HandleMouseInput();
		base.Update();
	}

	/// <summary>
	/// Advances the battle frame counter at the fixed time step while a battle context exists, as
	/// during StartDefendMode.
	/// </summary>
	void FixedUpdate ()
	{
		if (GameManager.GetBattleContext() != null)
		{
			GameManager.GetBattleContext().increaseFrameNumber();
		}
	}
	
	/// <summary>
	/// Once the resource manager is ready, this runs the post-load setup once and clears the static
	/// flag. While it is not ready, the flag stays set and Update calls back every frame.
	/// </summary>
	void CheckIfResourceManagerIsReady()
	{
		WaitForResourceManager = !GameManager.Instance.resourceManager.IsReady();
		if (!WaitForResourceManager)
		{
			this.StartSecureCoroutine (PlayZoomInIntroTransition (townhallBuilding));
			
			GetUIManager().DisplayHUD(false);

			// We need to make sure that we have finished initializing  visual before displaying the popup
			RearmTrapsDialogBehaviour dialog = (RearmTrapsDialogBehaviour)FindObjectOfType(typeof(RearmTrapsDialogBehaviour));
			if (dialog != null)
			{
				dialog.Start();
			}
			// Update Boost orbs colors after map init
			if (boostTowerBuildings.Count > 0)
			{
				foreach (BuildingEditBehaviour boostTowerBehaviour in boostTowerBuildings)
				{
					boostTowerBehaviour.UpdateBoostTowerVisuals();
				}
				UpdateBoostEffects();
			}
			
			//delete loading screen
			if(GameObject.Find("LoadingPanel"))
			{
				LoadingPanel loadingPanel = GameObject.Find("LoadingPanel").GetComponent<LoadingPanel>();
				loadingPanel.Close();
			}
			else
			{
				//in case loading pictures aren't downloaded, this will make sure assets are still loaded
				GameManager.Instance.loadinScreenDone = true;
			}
            // Start chat event
            ChatPanel chatPanel = ChatPanel.FindChatPanel();
            if (chatPanel != null)
            {
                chatPanel.StartChat();
            }
		}
	}
	
	private void HandleMouseInput ()
	{
		UpdateBuildingPositionToMouse ();
	}

	/// <summary>
	/// In buy or move mode, snaps the selected building to the cell under the pointer each frame.
	/// This happens on desktop, and on mobile only while dragging is disabled. Nothing moves while
	/// a transaction popup is open.
	/// </summary>
	void UpdateBuildingPositionToMouse()
	{
		// If on mobile device using buttons to move a building, stops dragging function.
		if (!Device.IsMobile() || (Device.IsMobile() && !enableDragging))
		{
			if (GetUIManager())
			{
				if (GetUIManager().IsBuyMode() || GetUIManager().IsMoveMode())
				{
					// manipulate the building itself
					if (selectedBuilding != null && !transactionInProgress)
					{
						SOLNOZO.Model.Point point = SOLNOZO.Model.WorldStats.ScreenToMap(Camera.main.ScreenToWorldPoint(Input.mousePosition) - FixedLocalPosition);
						
						point.X -= BuildingDraggedOffset.X;
						point.Y -= BuildingDraggedOffset.Y;
						
						SOLNOZO.Model.Building[,] map;
						// TryMoveTo previews the move. A non-null out map is the preview grid used
						// to orient walls. Otherwise the unchanged cache is used, and a wall being
						// moved is re-oriented at the pointer cell.
						selectedBuilding.TryMoveTo(point, GetPlayerData().GetFullMapCache(), out map);
						if (map != null)
						{
							ReorderAllBuildingsInSelection(map);
						}
						else
						{
							ReorderAllBuildingsInSelection(GetPlayerData().GetFullMapCache());
						    if (selectedBuilding.GetBuildingData().IsWall())
						    {
						        selectedBuilding.AdaptWallDirection(GetPlayerData().GetFullMapCache(), point);
						    }
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Records the press and cancels any selection still pending from an earlier press. With at
	/// most one touch, buy and move mode (or a near-zero delay) select at once. Otherwise selection
	/// is delayed, so a quick pan can cancel it before anything is selected.
	/// </summary>
	protected override void HandleMouseDown (Vector3 mousePosition)
	{
		mouseDownPosition = mousePosition;
		CancelDelayedCheckForSelectedBuilding();
		if (Input.touchCount <= 1)
		{
			if ((GetUIManager() != null && (GetUIManager().IsBuyMode() || GetUIManager().IsMoveMode())) || BUILDING_SELECTION_DELAY < 0.01f)
				CheckForSelectedBuilding();
			else
				DelayedCheckForSelectedBuilding();
		}
		base.HandleMouseDown(mousePosition);
	}

	/// <summary>
	/// Chooses between panning through the base handler, dragging one selected building, and
	/// dragging a whole wall selection.
	/// </summary>
	protected override void HandleMouseDrag (Vector3 mousePosition)
	{
		// Once the pointer travels past the drag threshold with nothing selected, the pending
		// selection is dropped and the press forgotten, so the gesture stays a pan.
		if (selectedBuilding == null && mouseDownPosition != Vector3.zero && mouseTraveledDistance > mouseDragDiff)
		{
			CancelDelayedCheckForSelectedBuilding();
			mouseDownPosition = Vector3.zero;
		}
		if (GetUIManager() != null && GetUIManager().IsBuyMode() && !Device.IsMobile())
		{
			// manipulate the building itself
			base.HandleMouseDrag(mousePosition);
		}
		else if (GetUIManager().IsArchitectMode() && !GetUIManager().IsMoveMode() && selectedBuilding != null
			 || ((GetUIManager().IsBuyMode() || GetUIManager().IsMoveMode()) && !enableDragging))
		{
			// Mouse axis deltas are accumulated into dragPosition at a fixed scale before the
			// building follows the pointer cell.
			dragPosition.x += Input.GetAxis ("Mouse X") * 15f;
			dragPosition.y += Input.GetAxis ("Mouse Y") * 15f;
			SOLNOZO.Model.Point point = SOLNOZO.Model.WorldStats.ScreenToMap(Camera.main.ScreenToWorldPoint(mousePosition) - FixedLocalPosition);
			point.X -= BuildingDraggedOffset.X;
			point.Y -= BuildingDraggedOffset.Y;
			
			selectedBuilding.TryMoveTo(point);
		}
		else if (GetUIManager().IsArchitectMode() && GetUIManager().GetWholeSelection() != null
			&& ShouldMoveSelectedWalls())
		{
			dragPosition.x += Input.GetAxis("Mouse X") * 15f;
			dragPosition.y += Input.GetAxis("Mouse Y") * 15f;

			// Each selected building's footprint is first cleared in the map from GetFullMapCache,
			// so members of the selection do not block each other while new positions are tested.
			BuildingEditBehaviour[] selectedBuildings = GetUIManager().GetWholeSelection().ToArray();
			SOLNOZO.Model.Building[,] map = GetPlayerData().GetFullMapCache();
			
			// clean previous elements on occupied map
			MultiselectionNewPosition = new SOLNOZO.Model.Point[selectedBuildings.Length];
			foreach (BuildingEditBehaviour building in selectedBuildings)
			{
				SOLNOZO.Model.Building dataFromMap = map[building.GetBuildingData().GetMapPosition().X, building.GetBuildingData().GetMapPosition().Y];
				if (dataFromMap != null)
				{
					for (int i = 0; i < dataFromMap.GetWidth(); i++)
					{
						for (int j = 0; j < dataFromMap.GetHeight(); j++)
						{
							if (building.GetBuildingData().GetMapPosition().X + i >= 0 && building.GetBuildingData().GetMapPosition().X + i < map.Length &&
							    building.GetBuildingData().GetMapPosition().Y + j >= 0 && building.GetBuildingData().GetMapPosition().Y + j < map.Length)
							{
								map[building.GetBuildingData().GetMapPosition().X + i, building.GetBuildingData().GetMapPosition().Y + j] = null;
							}
						}
					}
				}
			}
			
			isMultiselectionMovePossible = true;
			
			SOLNOZO.Model.Point point = SOLNOZO.Model.WorldStats.ScreenToMap(Camera.main.ScreenToWorldPoint(mousePosition) - FixedLocalPosition);
			// Each building keeps its grab offset: target = pointer cell minus its
			// MultiselectionDraggedOffset. Example: pointer on (20,15) with offset (2,-1) gives
			// (18,16). The map returned by each TryMoveTo is fed into the next call.
			for (int i = 0; i < selectedBuildings.Length; ++i)
			{
				MultiselectionNewPosition[i] = new SOLNOZO.Model.Point(point.X - MultiselectionDraggedOffset[i].X,
					point.Y - MultiselectionDraggedOffset[i].Y);
				if (!selectedBuildings[i].TryMoveTo(MultiselectionNewPosition[i], map, out map))
				{
					isMultiselectionMovePossible = false;
				}
			}
			// A single failed building turns the whole selection's shadows and arrows red.
			if (!isMultiselectionMovePossible)
			{
				foreach (BuildingEditBehaviour building in selectedBuildings)
				{
					building.MakeShadowRed();
					building.MakeMoveArrowsRed();
				}
			}
			// Writes every selected building back into the map at its current origin.
			if (map != null)
			{
				dropTheSelectionOnMap(map);
			}
		}
		else
		{
			base.HandleMouseDrag(mousePosition);
		}
	}

	/// <summary>
	/// Tutorial releases go through OnMouseUpAsButton, which Unity sends only when the release is
	/// over the collider that was pressed. Outside the tutorial OnMouseUp is used, so each release
	/// is handled once.
	/// </summary>
	void OnMouseUpAsButton()
	{
		if (GetPlayerData().IsInTutorial())
		{
			OnMouseUpInternal ();
		}
	}

	void OnMouseUp()
	{
		if (!GetPlayerData().IsInTutorial())
		{
			OnMouseUpInternal ();
		}
	}
	
	/// <summary>
	/// On a click that ends while a delayed selection is still pending in architect mode, toggles a
	/// wall in the multi-selection. Removing the last wall clears the selection, and drag offsets
	/// are rebuilt either way. Returns true only when the selection changed, so the caller stops
	/// there.
	/// </summary>
	bool HandleMobileWallsSelection()
	{
		// Read before cancelling, because cancelling resets the flag.
		bool delayedSelection = delayedSelecteBuildingInProgress;
		CancelDelayedCheckForSelectedBuilding();
		
		if (WasAClick())
		{
			if (delayedSelection && GetUIManager().IsArchitectMode())
			{
				Vector3 fixedMousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition) - FixedLocalPosition;
				selectedMapPoint = SOLNOZO.Model.WorldStats.ScreenToMap(fixedMousePos);
				BuildingEditBehaviour building = SearchForBuilding(selectedMapPoint);
				if (building == null || !building.GetBuildingData().IsWall())
				{
					return false;
				}
				
				if (GetUIManager().GetWholeSelection() != null && GetUIManager().GetWholeSelection().Contains(building))
				{
					if (GetUIManager().GetWholeSelection().Count == 1)
					{
						GetUIManager().ClearMultiselection();
					}
					else
					{
						building.RemoveFromSelection();
					}
					
					RecreateMultiselectionDragOffset();
					return true;
				}
				
				// A wall is added only to an existing selection; a lone wall is not turned into a
				// selection here.
				if (GetUIManager().GetWholeSelection() != null)
				{
					building.AddToSelection();
					RecreateMultiselectionDragOffset();
					return true;
				}
			}
		}
		
		return false;
	}
	
	private void OnMouseUpInternal ()
	{
		if (HandleMobileWallsSelection())
		{
			enableDragging = true;
			return;
		}
		
		bool isThisCloseToOriginalMousePos = true;
		
		// We need to make sure the mouse position is close enough to the original one in order to show the UpDown menu
		// for mobile devices.
		isThisCloseToOriginalMousePos = !(multiTouch);
		
		// Outside the Editor scene, a release first tries to place. If nothing was placed, it
		// selects on a plain click or re-checks the architect selection on mobile. A mobile tap in
		// buy or move mode moves the building to the tap and places it.
		if (Application.loadedLevelName != "Editor")
		{
			if (isThisCloseToOriginalMousePos && !TryToPlaceBuilding())
			{
				if (!GetUIManager().IsBuyMode() && WasAClick() && !GetUIManager().IsArchitectMode())
				{
					SelectBuilding ();
				}
				else if (Device.IsMobile() && GetUIManager().IsArchitectMode() && !GetUIManager().IsBuyMode() && !GetUIManager().IsMoveMode() && WasAClick())
				{
					CheckForSelectedBuilding ();
				}
				else if (Device.IsMobile())
				{
					if (GetUIManager().IsBuyMode() || GetUIManager().IsMoveMode())
					{
						if (WasAClick() && selectedBuilding != null)
						{
							// to prevent OnMouseDrag calling HandleMouseDrag To modify position of building
							enableDragging = false;
							// With dragging disabled, the buy and move condition in
							// TryToPlaceBuilding also holds on mobile, so the tap places the
							// building.
							OnMouseDrag();
							TryToPlaceBuilding();
							enableDragging = true;
						}
					}
				}
			}
			else if (Device.IsMobile() && GetUIManager().IsArchitectMode() && !GetUIManager().IsBuyMode() && !GetUIManager().IsMoveMode() && WasAClick())
			{
				CheckForSelectedBuilding();
			}
		}
		else
		{
			if (!GetUIManager().IsBuyMode() && !GetUIManager().IsArchitectMode() && WasAClick())
			{
				SelectBuilding();
			}
		}

		// Dragging is re-enabled after every release, whichever branch ran.
		enableDragging = true;
	}
	
	/// <summary>
	/// Commits a pointer release. A single selected building moves to the release cell and is then
	/// bought (desktop buy mode), put back (desktop move mode) or released. Otherwise a wall
	/// multi-selection is committed. Returns true when either case handled the release, false when
	/// nothing was placed.
	/// </summary>
	bool TryToPlaceBuilding()
	{
		// Any modification of the map requires to save it
		if (GetUIManager().IsArchitectMode())
		{
			GetUIManager().MarkMapAsModified();
		}
		if((GetUIManager().IsArchitectMode() && !GetUIManager().IsMoveMode()) 
		   || ((GetUIManager().IsBuyMode() || GetUIManager().IsMoveMode()) && (!enableDragging || !Device.IsMobile())))
		{
			if(selectedBuilding != null)
			{
				// Uses the first touch when there is one, otherwise the mouse position.
				Vector3 point = Input.touchCount > 0 ? (Vector3)Input.touches[0].position : Input.mousePosition;
				SOLNOZO.Model.Point mapPosition = SOLNOZO.Model.WorldStats.ScreenToMap(Camera.main.ScreenToWorldPoint(point) - FixedLocalPosition);
				mapPosition.X -= BuildingDraggedOffset.X;
				mapPosition.Y -= BuildingDraggedOffset.Y;
				selectedBuilding.TryMoveTo(mapPosition);
				selectedBuilding.MoveTo(mapPosition);
				selectedBuilding.TryToBuyBuilding = true;
				
				if (selectedBuilding.GetBuildingData().IsWall() && !GetUIManager().IsBuyMode())
				{
					ReorderAllBuildingsInSelection(GetPlayerData().map);
				}
				
				if (selectedBuilding.GetBuildingData().IsTower() || selectedBuilding.GetBuildingData().IsBoostTower())
				{
					UpdateBoostEffects();
				}
				
				GetPlayerData().actionInOrganizeMode = true;
				// The building is bought only if IsBuyable, but the release counts as handled
				// either way.
				if(GetUIManager().IsBuyMode() && !Device.IsMobile())
				{
					if (selectedBuilding.IsBuyable)
					{
						AcceptBuyBuilding();
					}
					return true;
				}
				else if(GetUIManager().IsMoveMode() && !Device.IsMobile())
				{
					AcceptPuttingBuilding();
					return true;
				}
				else
				{
					ReleaseBuilding();
					return true;
				}
			}
		}
		// Replays the drag at the release point to refresh the target cells before committing.
		if (GetUIManager().IsArchitectMode() && GetUIManager().GetWholeSelection() != null)
		{
			Vector3 point = Input.touchCount > 0 ? (Vector3)Input.touches[0].position : Input.mousePosition;
			HandleMouseDrag(point);
			BuildingEditBehaviour[] selectedBuildings = GetUIManager().GetWholeSelection().ToArray();
			// Commits only when the last drag was fully possible and the first building's target
			// differs from its current cell.
			if(isMultiselectionMovePossible && selectedBuildings.Length > 0 && MultiselectionNewPosition != null
				&& MultiselectionNewPosition.Length > 0 && selectedBuildings[0].GetBuildingData().GetMapPosition() != null && MultiselectionNewPosition[0] != null
			    && !SOLNOZO.Model.Point.Compare(selectedBuildings[0].GetBuildingData().GetMapPosition(), MultiselectionNewPosition[0]))
			{
				int xInitial, yInitial;
				bool[] buildingHasMoved = new bool[selectedBuildings.Length];
				// Up to one pass per selected building. A building whose move did not take effect,
				// for instance because its target is still held by another selected building, is
				// retried in the next pass.
				for(int i = 0; i < selectedBuildings.Length; ++i)
				{
					for(int j = 0; j < selectedBuildings.Length; ++j)
					{
						if(!buildingHasMoved[j])
						{
							xInitial = selectedBuildings[j].GetBuildingData().GetMapPosition().X;
							yInitial = selectedBuildings[j].GetBuildingData().GetMapPosition().Y;
							selectedBuildings[j].TryMoveTo(MultiselectionNewPosition[j]);
							selectedBuildings[j].MoveTo(MultiselectionNewPosition[j]);
							if (xInitial != selectedBuildings[j].GetBuildingData().GetMapPosition().X 
							    || yInitial != selectedBuildings[j].GetBuildingData().GetMapPosition().Y)
							{
								buildingHasMoved[j] = true;
							}
						}
					}
				}
				// On mobile, a selection of one is dissolved after the move.
				if (Device.IsMobile() && GetUIManager().GetWholeSelection() != null && GetUIManager().GetWholeSelection().Count == 1)
				{
					GetUIManager().ClearMultiselection();
				}
			}
			else
			{
				// When nothing moved, the grid cache is cleared and the selection is shown green
				// again after the red drag feedback.
				GetPlayerData().ClearGridCache();
				foreach (BuildingEditBehaviour building in selectedBuildings)
				{
					building.MakeShadowGreen();
					building.MakeMoveArrowsGreen();
				}
			}
			MultiselectionNewPosition = null;
			
			
			foreach (BuildingEditBehaviour building in selectedBuildings)
			{
				building.RecalculatePosition();
			}
			ReorderAllBuildingsInSelection(GetPlayerData().map);
			
			GetUIManager().RefreshCurrentButtons();
			
			// Boost effects are recomputed only when the first selected building is a tower or a
			// boost tower.
			if (selectedBuildings.Length > 0 && (selectedBuildings[0].GetBuildingData().IsTower() || selectedBuildings[0].GetBuildingData().IsBoostTower()))
			{
				UpdateBoostEffects();
				GetPlayerData().ClearGridCache();
			}
			GetPlayerData().actionInOrganizeMode = true;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Schedules CheckForSelectedBuilding by name after BUILDING_SELECTION_DELAY seconds.
	/// CancelDelayedCheckForSelectedBuilding must cancel the same method name.
	/// </summary>
	void DelayedCheckForSelectedBuilding()
	{
		Invoke("CheckForSelectedBuilding", BUILDING_SELECTION_DELAY);
		delayedSelecteBuildingInProgress = true;
	}
	
	void CancelDelayedCheckForSelectedBuilding()
	{
		CancelInvoke("CheckForSelectedBuilding");
		delayedSelecteBuildingInProgress = false;
	}
	
	/// <summary>
	/// Selects at the press position, not the current one. Example: pressing cell (12,8) on a
	/// building whose origin is (11,7) gives BuildingDraggedOffset (1,1).
	/// </summary>
	void CheckForSelectedBuilding()
	{
		delayedSelecteBuildingInProgress = false;
		if (GetUIManager() && GetUIManager().IsArchitectMode() && !GetUIManager().IsMoveMode())
		{
			SelectBuilding(mouseDownPosition);
			if (selectedBuilding != null)
			{
				enableDragging = false;
				BuildingDraggedOffset = SOLNOZO.Model.WorldStats.ScreenToMap(Camera.main.ScreenToWorldPoint(mouseDownPosition) - FixedLocalPosition);
				BuildingDraggedOffset.X -= selectedBuilding.GetBuildingData().GetMapPosition().X;
				BuildingDraggedOffset.Y -= selectedBuilding.GetBuildingData().GetMapPosition().Y;
			}
			else if (GetUIManager().GetWholeSelection() != null)
			{
				enableDragging = false;
				RecreateMultiselectionDragOffset();
			}
		}
		if (GetUIManager())
		{
			// In buy or move mode on mobile, pressing the building being placed disables dragging
			// so the on-screen buttons move it instead.
			if (GetUIManager().IsBuyMode() || GetUIManager().IsMoveMode())
			{
				// deselect the building in case we're in mobile mode
				if (Device.IsMobile() && ClickedOnBuildingBeingBuy(mouseDownPosition))
				{
					// we don't want any drag when using buttons to move a building if device is mobile
					enableDragging = false;
				}
			}
		}
	}
	
	/// <summary>
	/// Does nothing in buy or move mode, where the building being placed must stay selected.
	/// </summary>
	public void ReleaseBuilding ()
	{
		if (GetUIManager() == null || GetUIManager().IsBuyMode() || GetUIManager().IsMoveMode())
		{
			return;
		}
		if (selectedBuilding != null)
		{
			// this un-select built building (on buy redefine alpha and colors)
			selectedBuilding.UnSelect ();
		}
		selectedBuilding = null;
	}

	public BuildingEditBehaviour GetSelectedBuilding ()
	{
		return selectedBuilding;
	}

	void SelectBuilding ()
	{
		SelectBuilding (Input.mousePosition);
	}

	/// <summary>
	/// Empties the origin cell of every selected building except building, which is written back.
	/// This lets building be tested against the grid without the rest of the selection.
	/// </summary>
	private void liftTheSelectionOnMap (SOLNOZO.Model.Building[,] map, BuildingEditBehaviour building)
	{
		if (GetUIManager().GetWholeSelection() != null)
		{
			foreach (BuildingEditBehaviour otherBuilding in GetUIManager().GetWholeSelection())
			{
				if(otherBuilding != building)
				{
					map [otherBuilding.GetBuildingData().GetMapPosition().X, otherBuilding.GetBuildingData().GetMapPosition().Y] = null;
				}
				else
				{
					map [otherBuilding.GetBuildingData().GetMapPosition().X, otherBuilding.GetBuildingData().GetMapPosition().Y] = otherBuilding.GetBuildingData();
				}
			}
		}
	}
	
	/// <summary>
	/// Empties the origin cell of each selected building in map.
	/// </summary>
	private void liftTheSelectionOnMap (SOLNOZO.Model.Building[,] map)
	{
		if (GetUIManager().GetWholeSelection() != null)
		{
			foreach (BuildingEditBehaviour otherBuilding in GetUIManager().GetWholeSelection())
			{
				map [otherBuilding.GetBuildingData().GetMapPosition().X, otherBuilding.GetBuildingData().GetMapPosition().Y] = null;
			}
		}
	}

	/// <summary>
	/// Writes each selected building's data back at its origin cell; the inverse of
	/// liftTheSelectionOnMap.
	/// </summary>
	private void dropTheSelectionOnMap (SOLNOZO.Model.Building[,] map)
	{
		if (GetUIManager().GetWholeSelection() != null)
		{
			foreach (BuildingEditBehaviour otherBuilding in GetUIManager().GetWholeSelection())
			{
				map [otherBuilding.GetBuildingData().GetMapPosition().X, otherBuilding.GetBuildingData().GetMapPosition().Y] = otherBuilding.GetBuildingData();
			}
		}
	}

	/// <summary>
	/// Returns the behaviour of the first building found at the clicked cell or its click-search
	/// neighbours, skipping cells outside the map. On a hit, selectedMapPoint becomes that cell; on
	/// a miss it is left unchanged and null is returned.
	/// </summary>
	BuildingEditBehaviour SearchForBuilding(SOLNOZO.Model.Point selectedPoint)
	{
		SOLNOZO.Model.Building[,] map = GetPlayerData().GetFullMapCache();
		for (int i=0; i<clickSearchOffset.Length; i++)
		{
			SOLNOZO.Model.Point testPoint = new SOLNOZO.Model.Point(selectedPoint.X+clickSearchOffset[i].X, selectedPoint.Y+clickSearchOffset[i].Y);
			if (testPoint.X >= 0 && testPoint.X < WIDTH && testPoint.Y >= 0 && testPoint.Y < WIDTH)
			{
				//building coordinates
				BuildingEditBehaviour result = FindBuilding(map[testPoint.X, testPoint.Y]);
				if (result)
				{
					//new building selected
					selectedMapPoint = testPoint;
					return result;
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Resolves a click into selection changes. Architect mode builds or keeps a multi-selection.
	/// Otherwise graves trigger collection, walls on the same level chain into a selection, and any
	/// other click replaces the single selection.
	/// </summary>
	void SelectBuilding (Vector3 mousePosition)
	{
		//check if we're not using the multitouch functionality
		if (multiTouch || Input.touchCount > 1)
		{
			return;
		}
		//get the point clicked
		Vector3 fixedMousePos = Camera.main.ScreenToWorldPoint (mousePosition) - FixedLocalPosition;
		selectedMapPoint = SOLNOZO.Model.WorldStats.ScreenToMap(fixedMousePos);
		
		// Pulls near-misses just beyond the map edge back onto it, so a click slightly off the
		// border still hits edge buildings.
		ClampSelectedMapPoint(10);
		
		BuildingEditBehaviour building = SearchForBuilding(selectedMapPoint);
		
		if (GetUIManager().IsArchitectMode())
		{
			// ARCHITECT MODE CASE
			if (GetUIManager().GetWholeSelection() != null && GetUIManager().GetWholeSelection().Contains(building))
			{
				// we will not change selection building visual feedbacks
			    if (Device.IsMobile())
			    {
			        AnimateSelectedWallsMoveArrows();
			    }
			}
			else
			{
				if (Application.loadedLevelName != "Editor" && building != null)
				{
					// if we are visiting another city, trees shall not be touchable
					if (building.GetBuildingData().IsTree() || building.GetBuildingData().IsGrave())
					{
						building = null;
					}
				}
			    //in case of building clicked
			    if (building != null && !GetUIManager().IsRemoveMode())
			    {
			        //new selection : clear multiselection selection
			        GetUIManager().ClearMultiselection();
			        building.Select();
			        building.AddToSelection();
			    }
			    else
				{
					//in case of no building clicked or removal mode ON
					if (GetUIManager().GetWholeSelection() != null)
					{
						GetUIManager().ClearMultiselection();
					}
					
					selectedBuilding = building;
					if (selectedBuilding != null)
					{
						selectedBuilding.Select();
					}
				}
			}
		}
		else
		{
			// NOT ARCHITECT MODE CASE
			// close panels on click map
			GameManager.Instance.notificationManager.ClosePanel(true);

			// Tapping a grave starts collecting all graves, unless a collection is already
			// running, and never selects the grave.
			if (building != null && building.GetBuildingData().IsGrave())
			{
				if (!collectingGraves)
				{
					this.StartSecureCoroutine (CollectGraves (building));
				}
				building = null;
			}

			if (GetUIManager().GetWholeSelection() != null && building != null
			    && GetUIManager().GetWholeSelection().Count > 1 && GetUIManager().GetWholeSelection().Contains(building))
			{
				// if click on a wall already part of the multiselection
				// AND this is not the last one
				// i have to remove it from selection
				building.RemoveFromSelection();
			}
			else
			{
				//not architect mode case
				if (building != selectedBuilding)
				{
					// Clicking a wall on the same level as the selected wall adds it to the
					// selection instead of replacing it.
					if (!GetUIManager().IsArchitectMode() && building != null && selectedBuilding != null
					    && building.GetBuildingData().IsWallOnTheSameLevel(selectedBuilding.GetBuildingData()))
					{
						// add current building and last selected wall to multiselection
						building.AddToSelection();
					}
					else
					{
						//in case a building have been clicked or if no selection is active
						if (selectedBuilding != null)
						{
							if (GetUIManager().GetWholeSelection() != null)
							{
								// if we click on a wall already part of the multiselection
								// AND this is the last one (see the previous if)
								GetUIManager().ClearMultiselection();
							}
							else
							{
								selectedBuilding.UnSelect ();
							}
						}
						
						selectedBuilding = building;
						if (selectedBuilding != null)
						{
							selectedBuilding.Select ();
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Acts only when at least one coordinate lies inside the map. Each outside coordinate less
	/// than clampRange cells beyond an edge is set to that edge. Example with clampRange 10: X = -3
	/// becomes 0, X = -10 stays, and X = WIDTH + 2 becomes WIDTH - 1.
	/// </summary>
	void ClampSelectedMapPoint (int clampRange)
	{
		if ((selectedMapPoint.X >= 0 && selectedMapPoint.X < WIDTH)
		    || (selectedMapPoint.Y >= 0 && selectedMapPoint.Y < WIDTH))
		{
			//in case of unselected building
			if (selectedMapPoint.X < 0 && selectedMapPoint.X > -clampRange)
			{
				selectedMapPoint.X = 0;
			}
			else if (selectedMapPoint.X >= WIDTH && selectedMapPoint.X < WIDTH+clampRange)
			{
				selectedMapPoint.X = WIDTH-1;	
			}
			if (selectedMapPoint.Y < 0 && selectedMapPoint.Y > -clampRange)
			{
				selectedMapPoint.Y = 0;
			}
			else if (selectedMapPoint.Y >= WIDTH && selectedMapPoint.Y < WIDTH+clampRange)
			{
				selectedMapPoint.Y = WIDTH-1;
			}
		}
	}

	/// <summary>
	/// Replaces the selection with building; null clears it. With a multi-selection every member is
	/// unselected, otherwise only the previous single building.
	/// </summary>
	public void SelectSpecificBuilding (BuildingEditBehaviour building)
	{
		//new selection : clear previous selection
		if (selectedBuilding != null)
		{
			if (GetUIManager().GetWholeSelection() != null)
			{
				foreach (BuildingEditBehaviour selected in GetUIManager().GetWholeSelection())
				{
					selected.UnSelect();
				}
			}
			else
			{
				selectedBuilding.UnSelect();
			}
		}
		
		selectedBuilding = building;
		if (selectedBuilding != null)
		{
			selectedBuilding.Select ();
		}
	}

	/// <summary>
	/// Moves every architect-mode building to the UI stash, resetting TryToBuyBuilding first, then
	/// empties the working set.
	/// </summary>
	public void AddAllBuildingsTostash ()
	{
		foreach (BuildingEditBehaviour building in tempArchitectModebuildingsList.Values)
		{
			building.TryToBuyBuilding = false;
			GetUIManager().AddBuildingToStash (building);
		}
		tempArchitectModebuildingsList.Clear ();
	}

	/// <summary>
	/// Rebuilds the architect-mode working set from buildingsList, leaving out trees and graves.
	/// </summary>
	public void PrepareBuildingListForArchitectMode ()
	{
		tempArchitectModebuildingsList.Clear ();
		for (int i = 0; i < buildingsList.Count; i++)
		{
			if (!buildingsList [i].GetBuildingData ().IsTree () && !buildingsList [i].GetBuildingData ().IsGrave ())
			{
				AddBuildingToArchitectModeBuildingList (buildingsList [i]);
			}
		}
	}

	/// <summary>
	/// Removes the behaviour from buildingsList only; its GameObject is not touched.
	/// </summary>
	public void RemoveBuildingFromList (BuildingEditBehaviour building)
	{
		buildingsList.Remove (building);
	}

	public bool IsArchitectModeBuildingListEmpty ()
	{
		return (tempArchitectModebuildingsList.Count == 0);
	}

	/// <summary>
	/// Duplicate IDs are logged and ignored. A boost tower is added to boostTowerBuildings once,
	/// and any tower triggers a boost recompute.
	/// </summary>
	public void AddBuildingToArchitectModeBuildingList (BuildingEditBehaviour building)
	{
		if (!tempArchitectModebuildingsList.ContainsKey (building.GetBuildingData ().ID))
		{
			tempArchitectModebuildingsList.Add (building.GetBuildingData ().ID, building);
			if (building.GetBuildingData ().IsTower () || building.GetBuildingData ().IsBoostTower ())
			{
				if (building.GetBuildingData ().IsBoostTower() && !boostTowerBuildings.Contains(building))
				{
					boostTowerBuildings.Add(building);
				}
				UpdateBoostEffects ();
			}
		}
		else
		{
			Debug.Log ("Building with that id already exists in dictionary");
		}
	}
	
	/// <summary>
	/// Destroys the stored entry's data before dropping it; IDs not in the set are ignored.
	/// </summary>
	public void RemoveBuildingFromArchitectModeBuildingList (BuildingEditBehaviour building)
	{
		if (tempArchitectModebuildingsList.ContainsKey (building.GetBuildingData ().ID))
		{
			tempArchitectModebuildingsList [building.GetBuildingData ().ID].GetBuildingData ().Destroy ();
			tempArchitectModebuildingsList.Remove (building.GetBuildingData ().ID);

			if (building.GetBuildingData ().IsTower () || building.GetBuildingData ().IsBoostTower ())
			{
				if (building.GetBuildingData ().IsBoostTower() && boostTowerBuildings.Contains(building))
				{
					boostTowerBuildings.Remove(building);
				}

				UpdateBoostEffects ();
			}
		}
	}

    bool showRange = false;

    /// <summary>
    /// Toggles range display for every attackable building; buildings created after a toggle are
    /// not updated.
    /// </summary>
    public void ToggleShowRanges()
    {
        showRange = !showRange;
        if (showRange)
        {
            for (int i = 0; i < buildingsList.Count; i++)
            {
                if (buildingsList[i].GetBuildingData().IsAttackable())
                {
                    buildingsList[i].ShowRange();
                }
            }
        }
        else
        {
            for (int i = 0; i < buildingsList.Count; i++)
            {
                if (buildingsList[i].GetBuildingData().IsAttackable())
                {
                    buildingsList[i].HideRange();
                }
            }
        }
    }

	/// <summary>
	/// Moves the name and level label to building and makes it selectedBuilding; null leaves
	/// everything unchanged.
	/// </summary>
	public void ChangeMultiselectionRoot (BuildingEditBehaviour building)
	{
		if (building != null)
		{
			if (selectedBuilding != null)
			{
				selectedBuilding.HideBuildingNameLevel ();
			}
			selectedBuilding = building;
			selectedBuilding.ShowBuildingNameLevel ();
		}
	}

	/// <summary>
	/// Reflects position across the line x + y = c, where c = origin.X + origin.Y, giving (c - y, c
	/// - x). Example: origin (5,5) and position (4,7) give transX = 10 - 7 = 3 and transY = 7 + 3 -
	/// 4 = 6, so (3,6).
	/// </summary>
	private SOLNOZO.Model.Point makeFlipTranslation (SOLNOZO.Model.Point position, SOLNOZO.Model.Point origin)
	{
		int transX = origin.X+origin.Y-position.Y;
		int transY = position.Y+transX-position.X;
		return new SOLNOZO.Model.Point (transX, transY);
	}
	
	/// <summary>
	/// True when each wall shares X, or each shares Y, with the running minimum. Returns false for
	/// a null or empty list, or once a wall differs on the other axis. Example: (5,2),(5,3),(5,4)
	/// set type 2 and return true. With (5,2),(6,2),(6,3), the third wall differs in Y after X
	/// already did, so it returns false.
	/// </summary>
	private bool AreSelectedWallsInLine (List<BuildingEditBehaviour> selectionList)
	{
		if (selectionList == null || selectionList.Count == 0)
		{
			return false;
		}
		SOLNOZO.Model.Point firstPosition = selectionList[0].GetBuildingData().GetMapPosition();
		SOLNOZO.Model.Point selectionMinCoordinates = new SOLNOZO.Model.Point(firstPosition.X, firstPosition.Y);
		SOLNOZO.Model.Point selectionMaxCoordinates = new SOLNOZO.Model.Point(firstPosition.X, firstPosition.Y);
		byte wallType = 0;
		//wallType==0 : walls as diagonals of the iso, e.g : |\ /|
		//wallType==1 : walls in a row "||", "/" if you tilt your head
		//wallType==2 : walls in a column "=", "\" if you tilt your head
		foreach (BuildingEditBehaviour building in selectionList)
		{
			SOLNOZO.Model.Point scannedCoordinates = building.GetBuildingData().GetMapPosition();
			//finding wallType
			if (scannedCoordinates.X != selectionMinCoordinates.X)
			{
				if (wallType == 2)
				{
					//in case of new wallType
					return false;
				}
				wallType = 1;
			}
			if (scannedCoordinates.Y != selectionMinCoordinates.Y)
			{
				if (wallType == 1)
				{
					return false;
				}
				wallType = 2;
			}
			//finding the limits of the walls lying along |\ /| line
			if (scannedCoordinates.Y < selectionMinCoordinates.Y )
			{
				selectionMinCoordinates.Y = scannedCoordinates.Y;
			}
			if (scannedCoordinates.Y > selectionMaxCoordinates.Y)
			{
				selectionMaxCoordinates.Y = scannedCoordinates.Y;
			}
			if (scannedCoordinates.X < selectionMinCoordinates.X)
			{
				selectionMinCoordinates.X = scannedCoordinates.X;
			}
			if (scannedCoordinates.X > selectionMaxCoordinates.X)
			{
				selectionMaxCoordinates.X = scannedCoordinates.X;
			}
		}
		return true;
	}

	/// <summary>
	/// Tests each selected wall's reflected target with TryMoveBuilding, stopping at the first
	/// refusal. On desktop the walls must first lie in one line. A missing or empty selection
	/// returns false.
	/// </summary>
	public bool CanFlipWalls ()
	{
		bool areFlipsPossible = true;

		List<BuildingEditBehaviour> selectionList = GetUIManager().GetWholeSelection();
		if (selectionList != null && selectionList.Count > 0)
		{
		    if (!Device.IsMobile() && !AreSelectedWallsInLine(selectionList))
		    {
		        return false;
		    }
		    //FlipWalls
			SOLNOZO.Model.Point selectionMiddlePoint = GetSelectionMiddlePoint(selectionList);
			foreach (BuildingEditBehaviour building in selectionList)
			{
				SOLNOZO.Model.Building wall = building.GetBuildingData();
				SOLNOZO.Model.Building[,] map;
				if (!GetPlayerData().TryMoveBuilding(wall.GetMapPosition(), makeFlipTranslation(wall.GetMapPosition(), selectionMiddlePoint), wall.GetWidth(), true, wall.IsTroopGatherer(), wall.IsTooBigForCorners(), out map))
				{
					areFlipsPossible = false;
					break;
				}
			}
		}
		else
		{
			areFlipsPossible = false;
		}

		return areFlipsPossible;
	}
	
	/// <summary>The point the selected walls are flipped around: the middle of their limits.</summary>
	private SOLNOZO.Model.Point GetSelectionMiddlePoint (List<BuildingEditBehaviour> selectionList)
	{
		SOLNOZO.Model.Point firstPosition = selectionList[0].GetBuildingData().GetMapPosition();
		SOLNOZO.Model.Point selectionMinCoordinates = new SOLNOZO.Model.Point(firstPosition.X, firstPosition.Y);
		SOLNOZO.Model.Point selectionMaxCoordinates = new SOLNOZO.Model.Point(firstPosition.X, firstPosition.Y);
		foreach (BuildingEditBehaviour building in selectionList)
		{
			SOLNOZO.Model.Point scannedCoordinates = building.GetBuildingData().GetMapPosition();
			//finding the limits of the wall lying along |\ /| line
			if (scannedCoordinates.Y < selectionMinCoordinates.Y)
			{
				selectionMinCoordinates.Y = scannedCoordinates.Y;
			}
			if (scannedCoordinates.Y > selectionMaxCoordinates.Y)
			{
				selectionMaxCoordinates.Y = scannedCoordinates.Y;
			}
			if (scannedCoordinates.X < selectionMinCoordinates.X)
			{
				selectionMinCoordinates.X = scannedCoordinates.X;
			}
			if (scannedCoordinates.X > selectionMaxCoordinates.X)
			{
				selectionMaxCoordinates.X = scannedCoordinates.X;
			}
		}
		// Integer division truncates toward zero. Example: walls spanning X 2..6 and Y 3..3 give X
		// = 6 + (-5)/2 = 4 and Y = 3 + 1/2 = 3.
		return new SOLNOZO.Model.Point(selectionMaxCoordinates.X + (-selectionMaxCoordinates.X+selectionMinCoordinates.X-1)/2,
			selectionMinCoordinates.Y + (selectionMaxCoordinates.Y-selectionMinCoordinates.Y+1)/2);
	}
	
	/// <summary>
	/// Moves each selected wall to its reflection around the selection's middle, then rebuilds
	/// frames and wall orientation. Placement is not tested here; CanFlipWalls performs that test.
	/// </summary>
	public void FlipRowOfWalls ()
	{
		List<BuildingEditBehaviour> selectionList = GetUIManager().GetWholeSelection();
		if (selectionList != null && selectionList.Count > 0)
		{
			selectionList = GetUIManager().GetWholeSelection();
			//FlipWalls
			SOLNOZO.Model.Point selectionMiddlePoint = GetSelectionMiddlePoint(selectionList);
			//moving the walls
			SOLNOZO.Model.Point flipedMapPosition;
			foreach (BuildingEditBehaviour building in selectionList)
			{
				SOLNOZO.Model.Building wall = building.GetBuildingData();
				//looking for the new point where the building should go
				flipedMapPosition = makeFlipTranslation(wall.GetMapPosition(), selectionMiddlePoint);
				building.MoveTo(flipedMapPosition);
			}

			//re-making the walls' frames
			foreach (BuildingEditBehaviour building in selectionList)
			{
				building.RecalculatePosition();
			}
			
			ReorderAllBuildingsInSelection(GetPlayerData().map);
		}
	}

	/// <summary>
	/// True when some selected wall has a same-level wall among its four neighbours that is not yet
	/// selected. With no multi-selection, the single selected building is checked instead. Returns
	/// false when nothing is selected.
	/// </summary>
	public bool CanSelectMoreWalls ()
	{
		BuildingEditBehaviour[] selectedBuildings = null;
		List<BuildingEditBehaviour> selectionList = null;
		
		//get the current selection of buildings in the map
		if (GetUIManager().GetWholeSelection() != null)
		{
			selectedBuildings = GetUIManager().GetWholeSelection().ToArray();
			selectionList = GetUIManager().GetWholeSelection();
		}
		
		else if (GetUIManager().GetSelectedBuilding() != null)
		{
			selectedBuildings = new BuildingEditBehaviour[] 
					{
						GetUIManager().GetSelectedBuilding()
					};
			selectionList = new List<BuildingEditBehaviour>();
			selectionList.Add(GetUIManager().GetSelectedBuilding());
		}
		
		// in case no building is currently selected or if it is not a wall, we get out of the function
		else return false;
		
		
		for (int i = 0; i < selectedBuildings.Length; ++i)
		{
			BuildingEditBehaviour building = selectedBuildings[i];
			SOLNOZO.Model.Point buildingMapPosition = building.GetBuildingData().GetMapPosition();
			
			// get the map and check if there's a wall around it
			SOLNOZO.Model.Building[,] map = GetPlayerData().GetFullMapCache();
			
			// we go round the full building and check 4 points around
			for (int j = 0; j < roseDirection.Length; ++j)
			{
				SOLNOZO.Model.Point testedPoint = buildingMapPosition + roseDirection[j];
				if (testedPoint.X >= 0 && testedPoint.X < WIDTH && testedPoint.Y >= 0 && testedPoint.Y < WIDTH
				    && map[testedPoint.X, testedPoint.Y] != null && map[testedPoint.X, testedPoint.Y].IsWallOnTheSameLevel(building.GetBuildingData())
				    && !selectionList.Contains(FindBuilding (map[testedPoint.X, testedPoint.Y])))
				{
					return true;
				}
			}
		}
		
		return false;
	}

	/// <summary>
	/// Bounds-checked map read; returns null outside the grid.
	/// </summary>
	private SOLNOZO.Model.Building GetMapBuildingOrNull (SOLNOZO.Model.Building[,] map, int x, int y)
	{
		if (x < 0 || x >= WIDTH || y < 0 || y >= WIDTH)
		{
			return null;
		}
		return map[x, y];
	}

	/// <summary>
	/// From building, walks outward in each of the four directions, adding every consecutive
	/// same-level wall to the selection. A direction ends at the first cell without such a wall, or
	/// right after adding a wall that has any wall beside it across the direction, so a row stops
	/// at a junction.
	/// </summary>
	public void SelectRowOfWalls (BuildingEditBehaviour building)
	{
		SOLNOZO.Model.Point buildingMapPosition = building.GetBuildingData().GetMapPosition();
		SOLNOZO.Model.Point testedPoint;
		SOLNOZO.Model.Building[,] map = GetPlayerData().GetFullMapCache();

		for (int i = 0; i < roseDirection.Length; ++i)
		{
			int factor = 1;
			testedPoint = buildingMapPosition + (factor * roseDirection[i]);
			
			// Perpendicular offsets made by swapping X and Y: direction (1,0) tests (0,1) and
			// (0,-1).
			SOLNOZO.Model.Point[] wallOffsets = new SOLNOZO.Model.Point[]
			{
			    new SOLNOZO.Model.Point(roseDirection[i].Y, roseDirection[i].X),
			    new SOLNOZO.Model.Point(-roseDirection[i].Y, -roseDirection[i].X)
			};
			
			while (testedPoint.X >= 0 && testedPoint.X < WIDTH && testedPoint.Y >= 0 && testedPoint.Y < WIDTH
			    && map[testedPoint.X, testedPoint.Y] != null && map[testedPoint.X, testedPoint.Y].IsWallOnTheSameLevel(building.GetBuildingData()))
			{
				BuildingEditBehaviour wall = FindBuilding(map[testedPoint.X, testedPoint.Y]);
				if (wall != null)
				{
					if (GetUIManager().GetWholeSelection() == null || !GetUIManager().GetWholeSelection().Contains(wall))
					{
						wall.AddToSelection();
					}
				}

				factor++;
			    SOLNOZO.Model.Building[] testWallOffsets = new []
			    {
			        GetMapBuildingOrNull(map, testedPoint.X + wallOffsets[0].X, testedPoint.Y + wallOffsets[0].Y),
			        GetMapBuildingOrNull(map, testedPoint.X + wallOffsets[1].X, testedPoint.Y + wallOffsets[1].Y),
			    };
				
				if (testWallOffsets[0] != null && testWallOffsets[0].IsWall())
				{
					break;
				}
				if (testWallOffsets[1] != null && testWallOffsets[1].IsWall())
				{
					break;
				}
				
				testedPoint = buildingMapPosition + (factor * roseDirection[i]);
			}
		}
	}

	/// <summary>
	/// Extends the selection along the rows of each building selected when the call starts, then
	/// rebuilds drag offsets for the grown selection.
	/// </summary>
	public void SelectAllRowsOfWalls ()
	{
		BuildingEditBehaviour[] selectedBuildings = null;
		
		//get the current selection of buildings in the map
		if (GetUIManager().GetWholeSelection() != null)
		{
			selectedBuildings = GetUIManager().GetWholeSelection().ToArray();
		}
		
		else if (GetUIManager().GetSelectedBuilding() != null)
		{
			selectedBuildings = new BuildingEditBehaviour[] 
					{
						GetUIManager().GetSelectedBuilding()
					};
		}
		
		// in case no building is currently selected, we get out of the function
		else return;
		
		for (int i = 0; i < selectedBuildings.Length; ++i)
		{
			SelectRowOfWalls(selectedBuildings[i]);
		}
		
		RecreateMultiselectionDragOffset();
	}

	/// <summary>
	/// On desktop the selection is always dragged. On mobile it is dragged only when no delayed
	/// selection is pending and either dragging is disabled or the gesture was a click.
	/// </summary>
	private bool ShouldMoveSelectedWalls()
	{
	    if (!Device.IsMobile())
	    {
	        return true;
	    }
	    else
	    {
	        return (!delayedSelecteBuildingInProgress && (!enableDragging || WasAClick()));
	    }
	}

    /// <summary>
    /// Hiding and then showing restarts the arrow animation of each selected wall.
    /// </summary>
    private void AnimateSelectedWallsMoveArrows()
    {
		if (GetUIManager() != null && GetUIManager().GetWholeSelection() != null)
		{
			foreach (BuildingEditBehaviour selectedWall in GetUIManager().GetWholeSelection())
			{
				selectedWall.HideMoveArrows();
				selectedWall.ShowMoveArrows();
			}
		}
    }

	/// <summary>
	/// Offsets are taken from mouseDownPosition, so this must run after a press has been recorded.
	/// A missing selection clears them.
	/// </summary>
	private void RecreateMultiselectionDragOffset()
	{
		if (GetUIManager().GetWholeSelection() == null)
		{
			MultiselectionDraggedOffset = null;
		} 
		else
		{
			MultiselectionDraggedOffset = new SOLNOZO.Model.Point[GetUIManager().GetWholeSelection().Count];
			BuildingEditBehaviour[] selectedBuildings = GetUIManager().GetWholeSelection().ToArray();
			for (int i = 0; i < selectedBuildings.Length; ++i)
			{
				MultiselectionDraggedOffset[i] = SOLNOZO.Model.WorldStats.ScreenToMap(Camera.main.ScreenToWorldPoint(mouseDownPosition) - FixedLocalPosition);
				MultiselectionDraggedOffset[i].X -= selectedBuildings[i].GetBuildingData().GetMapPosition().X;
				MultiselectionDraggedOffset[i].Y -= selectedBuildings[i].GetBuildingData().GetMapPosition().Y;
			}
		}
	}
	
	/// <summary>
	/// Buys at level 1.
	/// </summary>
	public void TryToBuyNewBuilding (SOLNOZO.Model.ShopStats shopBuildingStats)
	{
		TryToBuyNewBuilding (shopBuildingStats, 1);
	}
	
	// allow to specify level of building
	public void TryToBuyNewBuilding (SOLNOZO.Model.ShopStats shopBuildingStats, int level)
	{
		// Creates a new building of the shop item at the cell under the world origin, offset by
		// the map's current position. It is raised to z -2.5, marked for purchase, selected, and
		// buy mode is entered. The pointer then drags it until the release path buys or cancels
		// it.
		buildingBeingBuy = shopBuildingStats;

		SOLNOZO.Model.Point point;
		SOLNOZO.Model.Building building;
		BuildingEditBehaviour buildingBehaviour;

		// Can be useful in case the architect mode position has been changed.
		Vector3 zeroVector = transform.position;
		point = SOLNOZO.Model.WorldStats.ScreenToMap(new Vector3(-zeroVector.x, -transform.position.y, 1f));

		building = new SOLNOZO.Model.Building (shopBuildingStats.GetItemID (), level, 0, point.X, point.Y, 0, 0, 0, false);

		buildingBehaviour = InstantiateBuilding (building, point.X, point.Y);
		buildingBehaviour.transform.position = new Vector3 (buildingBehaviour.transform.position.x, buildingBehaviour.transform.position.y, -2.5f);
		buildingBehaviour.TryToBuyBuilding = true;

		// Buildings wider than 2 cells are grabbed one cell in from their origin on both axes.
		if (building.GetWidth () > 2)
		{
			BuildingDraggedOffset.X = 1;
			BuildingDraggedOffset.Y = 1;
		}
		else
		{
			BuildingDraggedOffset.X = 0;
			BuildingDraggedOffset.Y = 0;
		}
		
		SelectSpecificBuilding (buildingBehaviour);
				
		if (!GetUIManager().IsBuyMode())
		{
			GetUIManager ().ToggleBuyMode ();
		}
		
		GetUIManager ().DestroyDisplayedBuildingButtons ();
	}

	/// <summary>
	/// Offers a stashed building for putting. During continuous putting (walls always, other
	/// buildings only on desktop) the spot is next to the last put building; otherwise it is the
	/// cell under the world origin. The building is then raised, marked for placement and selected.
	/// </summary>
	public void TryToPutBuildingOnMap(BuildingEditBehaviour buildingToPut)
	{
		SOLNOZO.Model.Point point = null;
		if ((buildingToPut.GetBuildingData().IsWall() && GetUIManager().IsContinuousPuting())
			|| (GetUIManager().IsContinuousPuting() && !Device.IsMobile()))
		{
			if (previousBuildingPos.X != -1 && previousBuildingPos.Y != -1)
			{
				point = new SOLNOZO.Model.Point(previousBuildingPos.X, previousBuildingPos.Y);
				if (buildingToPut.GetBuildingData().IsWall())
				{
					NextWallPosition(ref point);
				}
				else
				{
					NextBuildingPosition(ref point);
				}
			}
		}
		if (point == null)
		{
			// Can be useful in case the architect mode position has been changed.
			Vector3 zeroVector = transform.position;
			point = SOLNOZO.Model.WorldStats.ScreenToMap(new Vector3(-zeroVector.x, -transform.position.y, 1f));
		}

		buildingToPut.GetBuildingData().SetMapPosition(point);
		buildingToPut.transform.position = new Vector3 (buildingToPut.transform.position.x, buildingToPut.transform.position.y, -2.5f);
		buildingToPut.TryToBuyBuilding = true;
		if (buildingToPut.GetBuildingData().GetWidth () > 2)
		{
			BuildingDraggedOffset.X = 1;
			BuildingDraggedOffset.Y = 1;
		}
		else
		{
			BuildingDraggedOffset.X = 0;
			BuildingDraggedOffset.Y = 0;
		}
		SelectSpecificBuilding (buildingToPut);
	}

	/// <summary>
	/// Restores the last-wall marker from the snapshot AcceptPuttingBuilding took, undoing a
	/// NextWallPosition step.
	/// </summary>
	public void RevertWallPosition()
	{
		previousWallPosition.X = previousTempWallPosition.X;
		previousWallPosition.Y = previousTempWallPosition.Y;
	}

	/// <summary>
	/// Continues a wall line. If position is adjacent to the previous wall, diagonals included, it
	/// steps again by the same difference. Example: previous (10,10) and position (10,11) give
	/// (10,12). With no previous wall, or when not adjacent, it falls back to NextBuildingPosition.
	/// The old position then becomes previousWallPosition.
	/// </summary>
	void NextWallPosition(ref SOLNOZO.Model.Point position)
	{
		SOLNOZO.Model.Point testPoint = new SOLNOZO.Model.Point(position.X, position.Y);
		if (previousWallPosition.X == -1 && previousWallPosition.Y == -1)
		{
			NextBuildingPosition(ref testPoint);
		}
		else if (Mathf.Abs(position.X - previousWallPosition.X) <= 1 && Mathf.Abs (position.Y - previousWallPosition.Y) <= 1)
		{
			testPoint.X += (position.X - previousWallPosition.X);
			testPoint.Y += (position.Y - previousWallPosition.Y);
		}
		else
		{
			NextBuildingPosition(ref testPoint);
		}
		if (previousWallPosition.X != position.X || previousWallPosition.Y != position.Y)
		{
			previousWallPosition.X = position.X;
			previousWallPosition.Y = position.Y;
		}
		position.X = testPoint.X;
		position.Y = testPoint.Y;
	}
	
	/// <summary>
	/// Offers the spot prevBuildingSize cells further along Y, or as many cells back when that
	/// would reach WIDTH. Example: size 2 at Y 5 gives 7, or 3 when 7 is not below WIDTH.
	/// </summary>
	void NextBuildingPosition(ref SOLNOZO.Model.Point position)
	{
		if (position.Y + prevBuildingSize < WIDTH)
		{
			position.Y += prevBuildingSize;
		}
		else
		{
			position.Y -= prevBuildingSize;
		}
	}
	
	/// <summary>
	/// Creates an unbuilt copy of building's type and level beside it, selects it and re-enters buy
	/// mode. This is how wall and trap purchases chain.
	/// </summary>
	public void DuplicateBuilding (SOLNOZO.Model.Building building)
	{
		SOLNOZO.Model.Point point;
		point = new SOLNOZO.Model.Point(building.GetMapPosition().X, building.GetMapPosition().Y);
		
		if (building.IsWall())
		{
			NextWallPosition(ref point);
		}
		else
		{
			NextBuildingPosition(ref point);
		}
		
		SOLNOZO.Model.Building buildingAsPoint = new SOLNOZO.Model.Building (building.GetType(), building.GetLevel(), 0, point.X, point.Y, 0, 0, 0, false);
		
		BuildingEditBehaviour buildingBehaviour = InstantiateBuilding (buildingAsPoint, point.X, point.Y);
		buildingBehaviour.transform.position = new Vector3 (buildingBehaviour.transform.position.x, buildingBehaviour.transform.position.y, -2.5f);
		buildingBehaviour.TryToBuyBuilding = true;
		if (buildingAsPoint.GetWidth () > 2)
		{
			BuildingDraggedOffset.X = 1;
			BuildingDraggedOffset.Y = 1;
		}
		else
		{
			BuildingDraggedOffset.X = 0;
			BuildingDraggedOffset.Y = 0;
		}
		
		SelectSpecificBuilding (buildingBehaviour);
		
		if (!GetUIManager().IsBuyMode())
		{
			GetUIManager ().ToggleBuyMode ();
		}
		
		GetUIManager ().DestroyDisplayedBuildingButtons ();
	}
	
	/// <summary>
	/// For walls and traps, starts another purchase of the same type and level while
	/// HowManyWeCanBuild still allows one. Returns true when it did so.
	/// </summary>
	private bool CheckIfNeedToDuplicate(BuildingEditBehaviour buildingBehaviour, SOLNOZO.Model.ShopStats buildingShopStats)
	{
		if (buildingBehaviour != null)
		{
			if (buildingBehaviour.GetBuildingData().IsWall() || buildingBehaviour.GetBuildingData().IsTrap())
			{
				if (GetPlayerData().HowManyWeCanBuild(buildingBehaviour.GetBuildingData().GetType()) > 0)
				{
					buildingBeingBuy = buildingShopStats;
					DuplicateBuilding(buildingBehaviour.GetBuildingData());
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Puts the selected stashed building back when its footprint is free, registers it in the
	/// architect working set, clears caches and leaves move mode.
	/// </summary>
	public void AcceptPuttingBuilding ()
	{
		SOLNOZO.Model.Building building = selectedBuilding.GetBuildingData ();
		// Moving from the building's position to that same position only tests whether its
		// footprint is free.
		if (GetPlayerData().TryMoveBuilding (building.GetMapPosition(), building.GetMapPosition(), building.GetWidth (), false, building.IsTroopGatherer(), building.IsTooBigForCorners()))
		{
			GetPlayerData ().InsertBuilding (building);
			GetPlayerData ().ClearGridCache ();
			GetPlayerData ().ClearBuildingsCache ();
			
			// Key made of the type and level joined by an underscore, handed to
			// PutBuildingBackOnMap.
			string scaffoldKey = building.GetType () + "_" + building.GetLevel ();

			AddBuildingToArchitectModeBuildingList (selectedBuilding);

			selectedBuilding.ShowHeroAndScafoldAfterPuttingBackOnMap ();
			selectedBuilding.UnSelect ();
			selectedBuilding = null;
			GetUIManager().SetArchitectModeButtons (1);
			GetUIManager().ToggleMoveMode ();
			// For walls and continuous putting, the spot and width are remembered so the next put
			// starts beside it, and previousWallPosition is snapshotted for RevertWallPosition.
			if (building.IsWall() || GetUIManager().IsContinuousPuting())
			{
				previousBuildingPos = building.GetMapPosition();
				previousTempWallPosition.X = previousWallPosition.X;
				previousTempWallPosition.Y = previousWallPosition.Y;
				prevBuildingSize = building.GetWidth();
				
				GetUIManager ().PutBuildingBackOnMap (scaffoldKey);
				if (building.IsWall())
				{
					ReorderAllBuildingsInSelection(GetPlayerData().map);
				}
			}
			GetUIManager ().RefreshRemoveAllButton ();
			GetUIManager ().RefreshSaveButton ();
		}
	}

	/// <summary>
	/// Buys the building under placement through the player data and reacts to the result code.
	/// Success builds it and may chain another purchase. Bad placement or full capacity shows a
	/// message and cancels. Missing cash or builders opens a transaction that later calls back.
	/// </summary>
	public void AcceptBuyBuilding ()
	{
		// Kept because selectedBuilding and buildingBeingBuy are cleared on success but are still
		// needed for chaining and reselection.
		BuildingEditBehaviour lastBuilding = selectedBuilding;
		SOLNOZO.Model.ShopStats lastBuyBuildingStat = buildingBeingBuy;
		int buyBuildingResult = 0;

		if (selectedBuilding != null)
		{
			buyBuildingResult = GetPlayerData().BuyAndInsertBuilding(buildingBeingBuy, selectedBuilding.GetBuildingData());
			
			// Codes as named in the branches: 1 success, -1 bad placement, -2 not enough cash, -3
			// no resource capacity, -4 no free builder. Any other value cancels.
			if (buyBuildingResult == 1)
			{
				EventsManager.Instance.LogBuild();
				// A builder hut adds a builder at once and shows a gem cost from the previous
				// builder house price, because BuyItem triggers a purchase that shows nothing
				// itself.
				if (selectedBuilding.GetBuildingData().GetType () == SOLNOZO.Model.Building.Type.BuilderHut)
				{
					GenerateBuilder (1, false);
					
					//Price to show in a floating cash goes by builder count (type cast)
					if (buildingBeingBuy != null)
					{
						int cost = SOLNOZO.Model.WorldStats.GetPreviousBuilderHousePrice(GetPlayerData(), buildingBeingBuy);
						ShowFloatingCash (SOLNOZO.Model.ShopStats.Currency.Gems, cost);
					}
					
					GameManager.Instance.BuyItem (buildingBeingBuy, 1);
					// this will trigger an automatic building purchase (that shall not trigger any floating displays)
				}
				else
				{
					ShowFloatingCash (buildingBeingBuy.GetPriceCurrency (), SOLNOZO.Model.WorldStats.GetInstance ().GetBuildingStats (selectedBuilding.GetBuildingData ().GetType (), 1).GetBuildCost ());
				}
				
				selectedBuilding.StartBuild ();
				selectedBuilding.UnSelect ();
				selectedBuilding = null;
				buildingBeingBuy = null;
				GetUIManager ().RefreshNumberOfBuildingsToBuy ();
			}
			else if (buyBuildingResult == -1)
			{
				MessagePopupBehaviour.DisplayMessage ("{message_badplacement_title}", "{message_badplacement_text}", "{ok}");
				
				//bad placement for a building
				CancelBuyBuilding ();
				return;
			}
			else if (buyBuildingResult == -2)
			{
				//not enough cash
				
				ProposeToBuyCurrency (lastBuyBuildingStat);
				// Buy mode stays on while the popup is open; OnTransactionFinishedHandler retries
				// this method or cancels.
				return;
			}
			else if (buyBuildingResult == -3)
			{
				MessagePopupBehaviour.DisplayMessage ("{message_toomanyresouces_title}", "{message_toomanyresouces_text}", "{ok}");

				//not enough resource capacity
				CancelBuyBuilding ();
				return;
			}
			else if (buyBuildingResult == -4)
			{
				//not enough builder
				ProposeToBuyBuilder (lastBuyBuildingStat);
				return;
			}
			else
			{
				CancelBuyBuilding ();
			}
		}

		// After a successful buy, walls and traps chain into another copy while more can be built.
		// Otherwise buy mode ends and, outside the tutorial, the new building is selected.
		if (buyBuildingResult == 1)
		{
			if (!CheckIfNeedToDuplicate (lastBuilding, lastBuyBuildingStat))
			{
				GetUIManager ().ToggleBuyMode ();

				if (!GameManager.GetPlayerData ().IsInTutorial ())
				{
					SelectSpecificBuilding (lastBuilding);
				}
			}
		}
		else
		{
			GetUIManager ().ToggleBuyMode ();
		}
	}

	/// <summary>
	/// Discards the unplaced building, removing it from buildingsList, and always toggles buy mode,
	/// even with nothing selected.
	/// </summary>
	public void CancelBuyBuilding ()
	{
		if (selectedBuilding != null)
		{
			buildingsList.Remove (selectedBuilding);
			Destroy (selectedBuilding.gameObject);
			selectedBuilding.UnSelect ();
			selectedBuilding = null;
			buildingBeingBuy = null;
		}
		GetUIManager ().ToggleBuyMode ();
	}

	/// <summary>
	/// Opens a builder transaction priced at the item's level-1 build cost. transactionInProgress
	/// freezes the dragged building until the handler runs.
	/// </summary>
	public void ProposeToBuyBuilder (SOLNOZO.Model.ShopStats buildingShopStats)
	{
		transactionInProgress = true;
		SoundManager.Instance.PlaySound (31);
		TransactionsHelper.StartTransaction (buildingShopStats.GetPriceCurrency (), SOLNOZO.Model.WorldStats.GetInstance ().GetBuildingStats (buildingShopStats.GetItemID(), 1).GetBuildCost (), OnTransactionFinishedHandler, null, TransactionsHelper.TransactionType.Builder);
	}
	
	/// <summary>
	/// Builder huts are priced at the next builder house price in gems; other items at their
	/// level-1 build cost in their own currency.
	/// </summary>
	public void ProposeToBuyCurrency (SOLNOZO.Model.ShopStats buildingShopStats)
	{
		transactionInProgress = true;
		if (buildingShopStats.GetItemID() == SOLNOZO.Model.Building.Type.BuilderHut)
		{
			int nextPrice = SOLNOZO.Model.WorldStats.GetNextBuilderHousePrice(GameManager.GetPlayerData(), buildingShopStats);
			TransactionsHelper.StartTransaction(SOLNOZO.Model.ShopStats.Currency.Gems, nextPrice, OnTransactionFinishedHandler, null, TransactionsHelper.TransactionType.Currencies);   
		}
		else
		{
			TransactionsHelper.StartTransaction (buildingShopStats.GetPriceCurrency (), SOLNOZO.Model.WorldStats.GetInstance ().GetBuildingStats (buildingShopStats.GetItemID(), 1).GetBuildCost (), OnTransactionFinishedHandler, null, TransactionsHelper.TransactionType.Currencies);
		}
	}
	
	/// <summary>
	/// On success, retries AcceptBuyBuilding with the same selected building; on failure, discards
	/// it.
	/// </summary>
	public void OnTransactionFinishedHandler (TransactionsHelper helper)
	{
		transactionInProgress = false;
		if (helper.Success)
		{
			AcceptBuyBuilding ();
		}
		else
		{
			// If player not earn enough money (doesn't want to spent some money for the transaction)
			CancelBuyBuilding ();
		}
	}

	/// <summary>
	/// True when the press cell, or one of its three click-search neighbours, falls inside the
	/// selected building's footprint, taken as a square of its width.
	/// </summary>
	private bool ClickedOnBuildingBeingBuy (Vector3 mousePosition)
	{
		if (selectedBuilding != null && selectedBuilding.GetBuildingData() != null && selectedBuilding.GetBuildingData().GetMapPosition() != null)
		{
			Vector3 fixedMousePos = Camera.main.ScreenToWorldPoint (mousePosition) - FixedLocalPosition;
			SOLNOZO.Model.Point selectedMapPoint = SOLNOZO.Model.WorldStats.ScreenToMap(fixedMousePos);
			
			SOLNOZO.Model.Point buildingPos = selectedBuilding.GetBuildingData().GetMapPosition();
			
			// Compare mouse with Map point
			for (int i = 0; i < clickSearchOffset.Length; ++i)
			{
				SOLNOZO.Model.Point searchPoint = new SOLNOZO.Model.Point(selectedMapPoint.X + clickSearchOffset[i].X, selectedMapPoint.Y + clickSearchOffset[i].Y);
				if (searchPoint.X >= buildingPos.X && searchPoint.X < buildingPos.X + selectedBuilding.GetBuildingData().GetWidth()
					&& searchPoint.Y >= buildingPos.Y && searchPoint.Y < buildingPos.Y + selectedBuilding.GetBuildingData().GetWidth() )
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Matches by reference to the data object, not by ID; returns null when no behaviour wraps it.
	/// </summary>
	public BuildingEditBehaviour FindBuilding(SOLNOZO.Model.Building buildingData)
	{
		foreach (BuildingEditBehaviour building in buildingsList)
		{
			if (building.GetBuildingData() == buildingData)
			{
				return building;
			}
		}
		return null;
	}
	
	public BuildingEditBehaviour FindBuildingById(int id)
	{
		foreach (BuildingEditBehaviour building in buildingsList)
		{
			if (building.GetBuildingData().ID == id)
			{
				return building;
			}
		}
		return null;
	}

	/// <summary>
	/// Instantiates a behaviour for each renderable cell, reading map[j,i] so j is passed as X and
	/// i as Y. For each building whose state changed since its data was loaded, it then replays the
	/// matching completion event and logs a troop trained meanwhile. Finally it resets stateOnStart
	/// to Normal so nothing is replayed twice.
	/// </summary>
	protected void GenerateMap (SOLNOZO.Model.Building[,] map)
	{
		//create new objects
		for (int i = 0; i < WIDTH; i++)
		{
			for (int j = 0; j < WIDTH; j++)
			{
				if (map[j,i] != null && map[j,i].IsRenderable ())
				{
					InstantiateBuilding(map[j,i],j,i);
				}
			}
		}

		foreach (BuildingEditBehaviour building in buildingsList)
		{
			SOLNOZO.Model.Building.BuildingState stateOnStart = building.GetBuildingData().stateOnStart;
			if (stateOnStart != building.GetBuildingData().GetState())
			{
				switch (stateOnStart)
				{
					case SOLNOZO.Model.Building.BuildingState.Normal:
						break;
				case SOLNOZO.Model.Building.BuildingState.Upgrading:
					building.OnUpgradeBuilding(building.GetBuildingData());
					EventsManager.Instance.LogBuildingUpgraded(building.GetBuildingData());
					break;
				case SOLNOZO.Model.Building.BuildingState.UpgradingTroop:
					building.OnTroopUpgraded(building.GetBuildingData().lastUpgradeStat);
					building.GetBuildingData().lastUpgradeStat = null;
					break;
				case SOLNOZO.Model.Building.BuildingState.Building:
					EventsManager.Instance.LogBuildingFinished(building.GetBuildingData());
					break;
				case SOLNOZO.Model.Building.BuildingState.SwitchingBoost:
					building.OnBoostSwitched(building.GetBuildingData());
					break;
				}
			}
			if (building.GetBuildingData().lastTrainedTroop != null)
			{
				SOLNOZO.Model.Troop troop = building.GetBuildingData().lastTrainedTroop;
				EventsManager.Instance.LogTroopRecruited(building.GetBuildingData().lastTrainedTroop, GetPlayerData().GetTroopUpgrade(troop.type).GetTrainingCost(), SOLNOZO.Model.WorldStats.GetInstance().GetTroopStats(troop.type).IsNectarTavernUnit());
				building.GetBuildingData().lastTrainedTroop = null;
			}

			if (building.GetBuildingData().IsBoostTower())
			{
				building.UpdateBoostTowerVisuals();
			}
			building.GetBuildingData().stateOnStart = SOLNOZO.Model.Building.BuildingState.Normal;
		}
	}

	/// <summary>
	/// Creates the behaviour and sprite for buildingData at cell (i, j), registers animated ones
	/// for updates, records special buildings in the cached fields and lists, and adds it to
	/// buildingsList.
	/// </summary>
	public BuildingEditBehaviour InstantiateBuilding(SOLNOZO.Model.Building buildingData, int i, int j)
	{
		bool animated = false; 		// set the building "animated" if one of its sprite is AnimationController
		
		GameObject buildingPrefab = null;
		
		string prefabName = BuildingsSpritesPrefabNames[buildingData.GetType ()];

		if (buildingData.IsGrave())
		{
			buildingPrefab = GravePrefab;
		}
		else
		{
			GetBuildingPrefab (prefabName, ref buildingPrefab, ref animated);
		}

		Vector3 pos = SOLNOZO.Model.WorldStats.MapToScreen(i, j, buildingData.GetWidth());
		
		// An empty GameObject carries the behaviour and the prefab is its child at the local
		// origin, so moving the behaviour moves the sprite.
		BuildingEditBehaviour building = new GameObject().AddComponent<BuildingEditBehaviour>();
		building.name = prefabName;
		building.transform.parent = transform;
		building.transform.localPosition = pos;
		GameObject buildingPrefabObject = Instantiate (buildingPrefab, Vector3.zero, transform.rotation) as GameObject;
		buildingPrefabObject.transform.parent = building.transform;
		buildingPrefabObject.transform.localPosition = Vector3.zero;
		buildingPrefabObject.name = prefabName;
		
		if (!buildingData.IsTree () && !buildingData.IsGrave())
		{
			GenerateGrass(building.transform, buildingData.GetWidth());
		}

		building.Init(this, buildingData, animated);
		
		// if the building is animated, must register it to the update loop
		if (animated)
		{
			RegisterBuildingToUpdate(building.gameObject, prefabName);
		}

		// cache building
		if(buildingData.IsTownhall())
			townhallBuilding = building;
		else if(buildingData.GetType() == SOLNOZO.Model.Building.Type.ArmyCamp && tavernBuilding == null)
			tavernBuilding = building;
		else if(buildingData.IsResourceContainer() && buildingData.GetProductionType() == SOLNOZO.Model.BuildingStats.BuildingProductionType.Gold)
		{
			// Keep lowest level container as behaviour. This little optimisation is done because lowest level containers give direct access
			// to building behaviour scripts, while highest level ones are very deep in building's hierarchy.
			if (goldContainerBuilding == null || goldContainerBuilding.GetBuildingData().GetLevel() > buildingData.GetLevel())
				goldContainerBuilding = building;
		}
		else if(buildingData.IsResourceContainer() && buildingData.GetProductionType() == SOLNOZO.Model.BuildingStats.BuildingProductionType.Beer)
		{
			if (beerContainerBuilding == null || beerContainerBuilding.GetBuildingData().GetLevel() > buildingData.GetLevel())
				beerContainerBuilding = building;
		}
		else if(buildingData.IsResourceContainer() && buildingData.GetProductionType() == SOLNOZO.Model.BuildingStats.BuildingProductionType.Nectar)
		{
			if (nectarContainerBuilding == null || nectarContainerBuilding.GetBuildingData().GetLevel() > buildingData.GetLevel())
				nectarContainerBuilding = building;
		}
		else if(buildingData.IsDefense())
			canonBuilding = building;
		else if(buildingData.IsGuildHouse())
			guildBuilding = building;
		else if (buildingData.IsForge())
			forgeBuildings.Add(building);
		else if (buildingData.IsBoostTower())
		{
			boostTowerBuildings.Add(building);
			building.UpdateBoostTowerVisuals();
		}
		else if(buildingData.IsHeroThrone())
		{
			// Keeps the throne whose hero has the highest level; a throne is taken first only if
			// it has a hero.
			if (heroThroneBuilding == null ? buildingData.hero != null :
				(heroThroneBuilding.GetBuildingData().hero != null && buildingData.hero != null && 
					buildingData.hero.GetLevel() > heroThroneBuilding.GetBuildingData().hero.GetLevel()))
			{
				heroThroneBuilding = building;
			}
		}

		// Seeded from the highest-level throne, then replaced by any throne whose hero has a lower
		// level.
		if (lowLevelHeroThroneBuilding == null)
			lowLevelHeroThroneBuilding = heroThroneBuilding;
		if (buildingData.IsHeroThrone())
		{
			if (lowLevelHeroThroneBuilding == null ? buildingData.hero != null :
				(lowLevelHeroThroneBuilding.GetBuildingData().hero != null && buildingData.hero != null && 
					buildingData.hero.GetLevel() < lowLevelHeroThroneBuilding.GetBuildingData().hero.GetLevel()))
			{
				lowLevelHeroThroneBuilding = building;
			}
		}

		buildingsList.Add (building);

		return (building);
	}
	
	public bool collectingGraves = false;
	/// <summary>
	/// Collects all graves in waves by distance from the tapped grave. Each grave goes into a
	/// bucket by its floored Euclidean distance in cells; for example offset (3,4) has distance 5.
	/// Buckets are played in increasing order, 0.1 s apart when non-empty. A grave with a
	/// PackedSprite plays its animation, adds 30 beer and triggers a collect animation. Afterwards
	/// every bucketed grave's data is removed and its object destroyed.
	/// </summary>
	public IEnumerator CollectGraves (BuildingEditBehaviour building)
	{
		collectingGraves = true;
		Dictionary<int, List<BuildingEditBehaviour>> graveDistanceWithListSpawner = new Dictionary<int, List<BuildingEditBehaviour>> ();
		SOLNOZO.Model.Building[,] map = GetPlayerData ().map;
		if (building != null && building.GetBuildingData().GetMapPosition() != null)
		{
			SOLNOZO.Model.Point spawnerMapPos = building.GetBuildingData().GetMapPosition();
			for (int i = 0; i < WIDTH; i++)
			{
				for (int j = 0; j < WIDTH; j++)
				{
					if (map[j, i] != null && map[j, i].GetType() == SOLNOZO.Model.Building.Type.Grave)
					{
						SOLNOZO.Model.Point graveMapPos = new SOLNOZO.Model.Point(spawnerMapPos.X - map[j, i].GetMapPosition().X, spawnerMapPos.Y - map[j, i].GetMapPosition().Y);
						float dist = Mathf.Sqrt(graveMapPos.X * graveMapPos.X + graveMapPos.Y * graveMapPos.Y);
						int distFloored = (int)dist;
						if (!graveDistanceWithListSpawner.ContainsKey(distFloored))
						{
							graveDistanceWithListSpawner.Add(distFloored, new List<BuildingEditBehaviour>());
						}
						// The behaviour is looked up through the full map cache at the same cell;
						// a cell without one stores null, which later steps skip.
						graveDistanceWithListSpawner[distFloored].Add(FindBuilding(GetPlayerData().GetFullMapCache()[j,i]));
					}
				}
			}
		}
		
		for (int i = 0; i < 84; i++)
		{
			if (graveDistanceWithListSpawner.ContainsKey(i))
			{
				for (int j = 0; j < graveDistanceWithListSpawner[i].Count; j++)
				{
					if (graveDistanceWithListSpawner[i][j] != null)
					{
						PackedSprite grvSprt = graveDistanceWithListSpawner[i][j].GetBuildingPrefabObject().GetComponent<PackedSprite>();
						if (grvSprt != null)
						{
							grvSprt.PlayAnim(0);
							GetPlayerData().StoreCurrency (SOLNOZO.Model.BuildingStats.BuildingProductionType.Beer, 30);

							if (graveDistanceWithListSpawner[i][j] != null)
							{
								this.StartSecureCoroutine (GetUIManager().TriggerCollectAnimation (graveDistanceWithListSpawner[i][j], SOLNOZO.Model.BuildingStats.BuildingProductionType.Beer, 30));
							}
						}
					}
				}
				yield return new WaitForSeconds (0.1f);
			}
		}
		
		foreach (KeyValuePair<int, List<BuildingEditBehaviour>> pair in graveDistanceWithListSpawner)
		{
			foreach (BuildingEditBehaviour grave in pair.Value)
			{
				if (grave != null)
				{
					SOLNOZO.Model.Building data = grave.GetBuildingData();
					if (data != null)
					{
						data.Remove();
						
					}
					grave.transform.parent = null;
					Destroy (grave.gameObject);
				}
			}
		}
		graveDistanceWithListSpawner.Clear();
		
		collectingGraves = false;
		
		yield break;
	}
	
	/// <summary>
	/// Shows "-cost symbol" above the selected building, centred by half its text width and raised
	/// 33 units per height cell, and destroys it after one second. Nothing appears without a
	/// selected building.
	/// </summary>
	public void ShowFloatingCash (SOLNOZO.Model.ShopStats.Currency currency, int cost)
	{
		if (FloatingCashPrefab != null && selectedBuilding != null)
		{
			GameObject cost0 = Instantiate (FloatingCashPrefab) as GameObject;
			cost0.transform.parent = transform;
			cost0.GetComponent<SpriteText> ().Text = "-" + cost + " " + SOLNOZO.Model.WorldStats.GetCurrencyCharacter(currency);
			Vector3 decal = new Vector3 (-cost0.GetComponent<SpriteText> ().GetWidth (cost0.GetComponent<SpriteText> ().Text) * 0.5f, selectedBuilding.GetBuildingData().GetHeight() * 33f, -0.1f);
			cost0.transform.position = selectedBuilding.transform.position + decal;
			cost0.GetComponent<UIPanel>().BringIn();
			Destroy (cost0, 1f);
		}
	}

	public void OnTroopTrainedEvent (SOLNOZO.Model.Building trainingCamp, SOLNOZO.Model.Building finalContainer, SOLNOZO.Model.Troop troop)
	{
		// Spawns the trained troop 90 units right of the training camp's screen position, bound to
		// finalContainer. With no camp, tavern 0 is the spawn point, and sound, achievements and
		// logging are skipped.
		bool containerExistsInMap = (trainingCamp != null);
		
		// in the case of the special artifact, or other future improvements (that can produce troops without barrels)
		// we will have a null reference for training building.
		if (!containerExistsInMap)
		{
			trainingCamp = GetPlayerData().GetTavern(0);
		}
		
		InstanciateTroop (troop, finalContainer, trainingCamp.GetScreenPosition () + new Vector3 (90, 0, 0));
		
		// in case the referencing building isn't the training building
		// both are different but will have the same TrainedTroopType to help preview building get the sprite icon!
		if (containerExistsInMap)
		{
			// play training sound
			int[] trainedTroopSoundIndexes = troop.GetTrainingSoundIndexes ();
			if (trainedTroopSoundIndexes != null && trainedTroopSoundIndexes.Length > 0 && !dontPlayTrainingSounds)
			{
				SoundManager.Instance.PlayRandomSound(trainedTroopSoundIndexes, false);
			}
			GameManager.Instance.UpdatePlayerDataAchievements();
			EventsManager.Instance.LogTroopRecruited(troop, GetPlayerData().GetTroopUpgrade(troop.type).GetTrainingCost(), SOLNOZO.Model.WorldStats.GetInstance().GetTroopStats(troop.type).IsNectarTavernUnit());
		}
	}
	
	/// <summary>
	/// For training and achievement chapters, opens the quest page when the diary's progress equals
	/// the chapter requirement. It then refreshes the quest page if one exists, or otherwise shows
	/// the quest info cloud on completion.
	/// </summary>
	public void OnEditModeChapterProgress (SOLNOZO.Model.Chapter chapter)
	{
		if(chapter.GetChapterType () == SOLNOZO.Model.Chapter.Type.Training || chapter.GetChapterType () == SOLNOZO.Model.Chapter.Type.Achievement)
		{
			if (GetUIManager() != null)
			{
				SOLNOZO.Model.QuestDiary diary = GetPlayerData().Diary;
				TabbedPopupBehaviour activitiesPanelBehaviour = GenericPopupBehaviour.GetPopup("ActivitiesPanel").GetComponent<TabbedPopupBehaviour>();

				if (diary.QuestProgress == chapter.GetRequirements())
				{
					// Display quests
					activitiesPanelBehaviour.Display(TabbedPopupBehaviour.PageType.Quest);
				}
				
				QuestPage page = activitiesPanelBehaviour.GetComponentInChildren<QuestPage>();
				if (page != null)
				{
					page.UpdateChapterProgress(diary);
				}
				else if (diary.QuestProgress == chapter.GetRequirements())
				{
					ImportantGameObjectHolder.editUIManager.RotateActivities.ShowQuestInfoCloud();
				}
			}
		}
	}

	/// <summary>
	/// Creates a troop behaviour and prefab at position under this map and records it by type. The
	/// z is derived from position.y, growing more negative by 1/1000 per unit as the troop sits
	/// lower relative to the map's transform.
	/// </summary>
	public void InstanciateTroop (SOLNOZO.Model.Troop troop, SOLNOZO.Model.Building sourceBuilding, Vector3 position)
	{
		position = new Vector3 (position.x, position.y, -0.1f - (1483 + (transform.position.y - position.y)) / 1000f);

		int type = troop.GetType();

		bool animated = false; 		// set the building "animated" if one of its sprite is AnimationController
		GameObject troopPrefab = null;
		GetUnitPrefab(type, ref troopPrefab, ref animated);

		TroopEditBehaviour behaviour = (new GameObject()).AddComponent<TroopEditBehaviour>();
		behaviour.transform.parent = transform;
		behaviour.transform.localPosition = position;
		behaviour.name = "Troop";
		
		GameObject troopPrefabObject = Instantiate (troopPrefab) as GameObject;
		troopPrefabObject.transform.parent = behaviour.transform;
		troopPrefabObject.transform.localPosition = Vector3.zero;

		troop.SetScreenPosition(position);

		behaviour.Init(troop, sourceBuilding, animated);

		// if the troop is animated, must register it to the update loop
		if (animated)
		{
			RegisterTroopToUpdate(behaviour.gameObject, type);
		}

		// Grouping by type lets ReinitMap re-point each troop at its building.
		if (!troops.ContainsKey(troop.GetType()))
		{
			troops[troop.GetType()] = new List<TroopEditBehaviour>();
		}
		troops[troop.GetType()].Add(behaviour);
	}

	/// <summary>
	/// Destroys the first behaviour holding this troop object and drops its type's list once it is
	/// empty.
	/// </summary>
	public void RemoveTroop (SOLNOZO.Model.Troop troop)
	{
		bool troopFound = false;
		foreach (KeyValuePair<int, List<TroopEditBehaviour>> pair in troops)
		{
			foreach (TroopEditBehaviour ensemble in pair.Value)
			{
				if (ensemble.troop == troop)
				{
					Destroy (ensemble.gameObject);
					pair.Value.Remove (ensemble);
					troopFound = true;
					break;
				}
			}
			if (pair.Value.Count == 0)
			{
				troops.Remove (pair.Key);
			}
			if (troopFound)
			{
				break;
			}
		}
	}
	
	/// <summary>
	/// Re-orients every wall against map, except the building being bought. The selection is then
	/// oriented at its pending drag targets when their count matches the selection size; otherwise
	/// only its visibility is refreshed.
	/// </summary>
	public void ReorderAllBuildingsInSelection (SOLNOZO.Model.Building[,] map)
	{
		foreach (BuildingEditBehaviour building in buildingsList)
		{
			if (building.GetBuildingData().IsWall())
			{
				if (building != selectedBuilding || !GetUIManager().IsBuyMode())
				{
					building.AdaptWallDirection(map, building.GetBuildingData().GetMapPosition());
				}
			}
		}

		if (GetUIManager().GetWholeSelection() != null)
		{
			BuildingEditBehaviour[] selectedBuildings = GetUIManager().GetWholeSelection().ToArray();
			
			if (MultiselectionNewPosition != null && GetUIManager().GetWholeSelection().Count == MultiselectionNewPosition.Length)
			{
				for (int i = 0; i < selectedBuildings.Length; ++i)
				{
					selectedBuildings[i].AdaptWallDirection(map, MultiselectionNewPosition[i]);
				}
			}
			else
			{
				for (int i = 0; i < selectedBuildings.Length; ++i)
				{
					selectedBuildings[i].AdaptVisibility();
				}
			}
		}
	}
	
	public void ReinitVisualsAllTraps ()
	{
		foreach (BuildingEditBehaviour building in buildingsList)
		{
			if (building.GetBuildingData().IsTrap())
			{
				building.ReinitVisuals();
			}
		}
	}

	/// <summary>
	/// Resets every building's tower boost before the boost towers reapply theirs on the current
	/// grid, so a moved or removed tower leaves no stale boost. Orbs are refreshed last.
	/// </summary>
	public void UpdateBoostEffects ()
	{
		foreach (BuildingEditBehaviour building in buildingsList)
		{
			if (building.GetBuildingData() != null && building.GetBuildingData().GetBoostManager() != null)
			{
				building.GetBuildingData().GetBoostManager().ResetTowerBoost ();
			}
		}
		foreach (BuildingEditBehaviour boostTower in boostTowerBuildings)
		{
			boostTower.DetermineBuildingsToBoost (GetPlayerData().GetFullMapCache());
		}
		RefreshBoostOrbsVisuals ();
	}

	private void RefreshBoostOrbsVisuals ()
	{
		foreach (BuildingEditBehaviour building in buildingsList)
		{
			RefreshBoostOrbs(building);
		}
	}
	
	/// <summary>
	/// With no troop able to fight, the player is pointed at the tavern instead of being shown the
	/// attack panel.
	/// </summary>
	public void GoToAttackMode()
	{
		GetUIManager().StopAttackButtonBlink();
		if (GetPlayerData().GetTotalTroopsCountThatCanFight(false) == 0)
		{
			ShowRecruitTroopsBeforeFight();
		}
		else
		{
			//we display the attack panel
			AttackPanelPopupBehaviour popup = GameObject.Find("Attack Panel").GetComponent<AttackPanelPopupBehaviour>();
			popup.Display();
		}
	}

	/// <summary>
	/// Needs tavernBuilding to be set; the tutorial flag, arrow and zoom all target it.
	/// </summary>
	public void ShowRecruitTroopsBeforeFight ()
	{
		GetUIManager().IsTutoTrainTroops = true;
		this.StartSecureCoroutine (ShowArrow (tavernBuilding.gameObject, 250));
		this.StartSecureCoroutine (ZoomToPosition(this.tavernBuilding.transform.localPosition, new Vector3(0, -150, 0)));
	}

	public void PointAtTownhall ()
	{
		this.StartSecureCoroutine(ShowArrow(townhallBuilding.gameObject, 250));
		this.StartSecureCoroutine(ZoomToPosition(this.townhallBuilding.transform.localPosition, new Vector3(0, -150, 0)));
		SelectSpecificBuilding(townhallBuilding);
	}

	/// <summary>
	/// Gold and beer use their cached container when one exists. Every other case, including a
	/// missing gold or beer container, falls back to the nectar container. Nothing happens if that
	/// is missing too.
	/// </summary>
	public void PointAtContainer (SOLNOZO.Model.BuildingStats.BuildingProductionType resourceType, bool selectBuilding)
	{
		GameObject resourceContainer = (resourceType == SOLNOZO.Model.BuildingStats.BuildingProductionType.Gold && goldContainerBuilding != null) ? goldContainerBuilding.gameObject
			: ((resourceType == SOLNOZO.Model.BuildingStats.BuildingProductionType.Beer && beerContainerBuilding != null) ? beerContainerBuilding.gameObject : ((nectarContainerBuilding != null) ? nectarContainerBuilding.gameObject : null));

		if (resourceContainer == null)
		{
			return;
		}

		this.StartSecureCoroutine (ShowArrow (resourceContainer, 200));
		this.StartSecureCoroutine (ZoomToPosition (resourceContainer.transform.localPosition, new Vector3 (0, -150, 0)));
		if (selectBuilding)
		{
			SelectSpecificBuilding (resourceContainer.GetComponent<BuildingEditBehaviour>());
		}
	}

	public void SelectHeroThrone ()
	{
		if(heroThroneBuilding != null)
			SelectSpecificBuilding(heroThroneBuilding);
	}

	public bool SelectLowLevelHeroThrone ()
	{
		if (lowLevelHeroThroneBuilding != null)
		{
			SelectSpecificBuilding(lowLevelHeroThroneBuilding);
			return true;
		}
		return false;
	}

	public void PointAtHeroThrone ()
	{
		if(heroThroneBuilding!=null)
			this.StartSecureCoroutine(ZoomToPosition(this.heroThroneBuilding.transform.localPosition, new Vector3(0, -150, 0)));
	}

	public void PointAtGuildHouse ()
	{
		this.StartSecureCoroutine(ShowArrow(guildBuilding.gameObject, 250));
		this.StartSecureCoroutine(ZoomToPosition(this.guildBuilding.transform.localPosition, new Vector3(0, -150, 0)));
	}

	/// <summary>
	/// With notWorking, picks the first forge with no action in progress, or failing that the first
	/// forge. Otherwise it picks the highest-level forge.
	/// </summary>
	public void PointAtForge (bool notWorking = false)
	{
		BuildingEditBehaviour forgeToPoint = null;
		foreach(BuildingEditBehaviour forge in forgeBuildings)
		{
			if (notWorking)
			{
				// we search for the first one that is not upgrading
				if (forge != null && !forge.GetBuildingData().HasActionInProgress())
				{
					// we found one that is not upgrading
					forgeToPoint = forge;
					break;
				}
			}
			else
			{
				// The strict comparison keeps the first forge among forges of equal level.
				if(forgeToPoint == null || forgeToPoint.GetBuildingData().GetLevel() < forge.GetBuildingData().GetLevel())
				{
					forgeToPoint = forge;
				}
			}
		}
		if (notWorking && forgeToPoint == null)
		{
			// all forges are WORKING
			// force to point on a forge whatever
			if (forgeBuildings.Count > 0)
			{
				forgeToPoint = forgeBuildings[0];
			}
		}
		if(forgeToPoint != null)
		{
			this.StartSecureCoroutine(ShowArrow(forgeToPoint.gameObject, 250));
			this.StartSecureCoroutine(ZoomToPosition(forgeToPoint.transform.localPosition, new Vector3(0, -150, 0)));
			SelectSpecificBuilding(forgeToPoint);
		}
		else
		{
			// With no forge at all, the shop is opened on the Army category instead.
			GetUIManager().ShowItemInShopAndMakeButtonBlink(4, SOLNOZO.Model.ShopStats.Category.Army);
		}
	}

	public BuildingEditBehaviour GetForgeWithHighestLevel()
	{
		BuildingEditBehaviour forgeToPoint = null;
		foreach (BuildingEditBehaviour forge in forgeBuildings)
		{
			if(forgeToPoint == null || forgeToPoint.GetBuildingData().GetLevel() < forge.GetBuildingData().GetLevel())
			{
				forgeToPoint = forge;
			}
		}
		return forgeToPoint;
	}

	/// <summary>
	/// Scripted tutorial defence. Any battle context is replaced by one seeded from the current
	/// time, with the player as defender. Four rogues spawn a few cells from canonBuilding, with
	/// coordinates clamped to 0..41. The map then scrolls onto one rogue and follows it until the
	/// canon finishes, and the battle context is destroyed afterwards.
	/// </summary>
	public IEnumerator StartDefendMode ()
	{
		if (GameManager.GetBattleContext () != null)
		{
			GameManager.GetBattleContext ().Destroy ();
		}

		GameManager.Instance.CurrentBattleContext = new SOLNOZO.Model.BattleContext(GameManager.GetTimeNowInMiliseconds () * 10000);
		
		GameManager.GetBattleContext ().Defender = GetPlayerData();

		GameManager.GetBattleContext ().increaseFrameNumber();

		GameManager.GetBattleContext ().State = SOLNOZO.Model.BattleContext.BattleState.Attacking;

		GameObject targetTroop;
		SOLNOZO.Model.Point buildingPosition = this.canonBuilding.GetBuildingData ().GetMapPosition ();

		InstanciateZombie (Mathf.Clamp (buildingPosition.X + 8, 0, 41), Mathf.Clamp (buildingPosition.Y + 4, 0, 41), TroopType.Rogue);
		InstanciateZombie (Mathf.Clamp (buildingPosition.X + 9, 0, 41), Mathf.Clamp (buildingPosition.Y + 4, 0, 41), TroopType.Rogue);
		InstanciateZombie (Mathf.Clamp (buildingPosition.X + 9, 0, 41), Mathf.Clamp (buildingPosition.Y + 6, 0, 41), TroopType.Rogue);
		targetTroop = InstanciateZombie (Mathf.Clamp (buildingPosition.X + 9, 0, 41), Mathf.Clamp (buildingPosition.Y + 5, 0, 41), TroopType.Rogue);
		
		Vector3 originalPosition = transform.localPosition;
		float stepToScrollToTarget = 10f;
		// Eleven frames (i from 0 to 10) ease toward the target with ratio (i/10)^4: i = 5 covers
		// 0.0625 of the way and i = 10 the whole distance. The target is re-read every frame.
		for (float i = 0; i <= stepToScrollToTarget; i++)
		{
			float ratio = Mathf.Pow (i / stepToScrollToTarget, 4);
			Vector3 targetPos = targetTroop.transform.localPosition;
			Vector3 targetPosition = new Vector3(-targetPos.x, -targetTroop.transform.localPosition.y, 0);
			transform.localPosition = originalPosition - (originalPosition - targetPosition) * ratio;
			yield return null;
		}

		canonBuilding.attackMode = true;
		// The map then follows the target troop every frame until the canon leaves attack mode.
		do
		{
			transform.localPosition = new Vector3(-targetTroop.transform.localPosition.x, -targetTroop.transform.localPosition.y, 0);
			yield return null;
		} while (canonBuilding.attackMode);

		yield return new WaitForSeconds (1);

		if (GameManager.Instance.TutorialEngine != null)
		{
			GameManager.Instance.TutorialEngine.EndOfFakeAttack ();
		}

		if (GameManager.GetBattleContext () != null)
		{
			GameManager.GetBattleContext ().Destroy ();
			GameManager.Instance.CurrentBattleContext = null;
		}
	}

	/// <summary>
	/// Unlike InstanciateTroop, this adds the troop to the battle context's released troops,
	/// targets canonBuilding and places the behaviour in world space.
	/// </summary>
	public GameObject InstanciateZombie (int x, int y, int type)
	{
		SOLNOZO.Model.Troop troop = new SOLNOZO.Model.Troop (type);
		
		troop.SetScreenPosition(SOLNOZO.Model.WorldStats.MapToScreen(x, y, 1));
		
		GameManager.GetBattleContext().releasedTroops.Add (troop);

		GameObject troopPrefab = null;
		bool animated = false;
		GetUnitPrefab(type, ref troopPrefab, ref animated);

		TutoTroopBehaviour behaviour = (new GameObject()).AddComponent<TutoTroopBehaviour>();
		behaviour.transform.parent = transform;
		behaviour.transform.position = troop.GetScreenPosition();
		behaviour.transform.localRotation = transform.rotation;
		behaviour.name = "Zombie";

		GameObject troopPrefabObject = Instantiate (troopPrefab) as GameObject;
		troopPrefabObject.transform.parent = behaviour.transform;
		troopPrefabObject.transform.localPosition = Vector3.zero;

		behaviour.Init(this, troop, canonBuilding, animated);
		
		// if the troop is animated, must register it to the update loop
		if (animated)
		{
			GameManager.Instance.resourceManager.RegisterTroopToUpdate(behaviour.gameObject, type);
		}

		return behaviour.gameObject;
	}

	/// <summary>
	/// Pulses the arrow four times, 0.7 s apart. The null checks stop the pulses if the arrow has
	/// been destroyed meanwhile.
	/// </summary>
	public IEnumerator ShowArrow(GameObject parent, int yDelta)
	{
		GameObject arrow = Instantiate(InGameArrowPrefab, parent.transform.position, InGameArrowPrefab.transform.rotation) as GameObject;
		arrow.transform.parent = parent.transform;
		arrow.transform.localPosition += new Vector3(0, yDelta, -1.4f);
		arrow.layer = parent.layer;
		if (arrow != null)
			arrow.GetComponent<UIPanel>().BringIn();
		yield return new WaitForSeconds(0.7f);
		if (arrow != null)
			arrow.GetComponent<UIPanel>().BringIn();
		yield return new WaitForSeconds(0.7f);
		if (arrow != null)
			arrow.GetComponent<UIPanel>().BringIn();
		yield return new WaitForSeconds(0.7f);
		if (arrow != null)
			arrow.GetComponent<UIPanel>().BringIn();
		yield return new WaitForSeconds(0.7f);
	}
	
	public SpriteText GetBuildingNameLevelLabel()
	{
		return BuildingNameLevel;
	}

	/// <summary>
	/// Removes exactly the three handlers added in Start and destroys troop objects. It drops all
	/// cached references and clears the global editMapManager before the base cleanup.
	/// </summary>
	void OnDestroy ()
	{
		//Clear troops
		troops.Clear ();

		if (GetPlayerData () != null)
		{
			GetPlayerData ().TroopTrainedEvent -= OnTroopTrainedEvent;
			SOLNOZO.Model.SpecialArtifactEffect.TroopTrainedEvent -= OnTroopTrainedEvent;
			GetPlayerData ().Diary.EditModeChapterProgressEvent -= OnEditModeChapterProgress;
		}

		//Clear building list
		if (buildingsList != null)
		{
			for(int i = 0; i < buildingsList.Count; i++)
			{
				if (buildingsList[i] != null)
				{
					Destroy(buildingsList[i]);
				}
			}
			buildingsList.Clear ();
			buildingsList = null;
		}

		if (troops != null)
		{
			List<int> keys = new List<int>(troops.Keys);
			for (int i = 0; i < keys.Count; i++)
			{
				List<TroopEditBehaviour> troopsOfType = troops [keys [i]];
				for (int j = 0; j < troopsOfType.Count; j++)
				{
					if (troopsOfType[j] != null)
					{
						Destroy(troopsOfType[j].gameObject);
					}
				}
				troopsOfType.Clear ();
			}
			troops.Clear ();
			troops = null;
		}
		
		townhallBuilding = null;
		tavernBuilding = null;
		canonBuilding = null;
		guildBuilding = null;

		if (forgeBuildings != null)
		{
			forgeBuildings.Clear ();
		}
		forgeBuildings = null;
		
		if(boostTowerBuildings != null)
		{
			boostTowerBuildings.Clear();
		}
		boostTowerBuildings = null;
		
		goldContainerBuilding = null;
		beerContainerBuilding = null;
		nectarContainerBuilding = null;
		heroThroneBuilding = null;
		lowLevelHeroThroneBuilding = null;
		ImportantGameObjectHolder.editMapManager = null;
		
		base.OnDestroy ();
	}
	
	/// <summary>
	/// Text grid for debugging: one line per first index, with '#' for a wall cell and '.' for
	/// anything else.
	/// </summary>
	static string drawMap (SOLNOZO.Model.Building[,] map)
	{
		string result = string.Empty;
		if (map != null)
		{
			for (int i = 0; i < map.GetLength(0); i++)
			{
				for (int j = 0; j < map.GetLength(1); j++)
				{
					if (map [i, j] != null && map [i, j].IsWall ())
					{
						result += "#";
					}
					else
					{
						result += ".";
					}
				}
				result += "\n";
			}
		}
		return result;
	}

	/// <summary>
	/// All buildings whose data reports a training camp, in buildingsList order.
	/// </summary>
	public List<BuildingEditBehaviour> FindTaverns ()
	{
		List<BuildingEditBehaviour> taverns = new List<BuildingEditBehaviour>();
		foreach (BuildingEditBehaviour building in buildingsList)
		{
			if (building.GetBuildingData().IsTrainingCamp())
			{
				taverns.Add(building);
			}
		}
		return taverns;
	}

	/// <summary>
	/// First army camp, or the first poison army camp when nectarTavern is true; null when none
	/// exists.
	/// </summary>
	public BuildingEditBehaviour FindAnyTavern (bool nectarTavern)
	{
		int type = nectarTavern ? SOLNOZO.Model.Building.Type.PoisonArmyCamp : SOLNOZO.Model.Building.Type.ArmyCamp;
		foreach (BuildingEditBehaviour building in buildingsList)
		{
			if (building.GetBuildingData().GetType() == type)
			{
				return building;
			}
		}
		return null;
	}
    
	/// <summary>
	/// Adds one tree when fewer than MAXTREESONMAP gem trees are on the map. A weighted roll picks
	/// between a 1-cell bush and a 2-cell tree and keeps the remainder for choosing its level in
	/// SpawnTree.
	/// </summary>
	public void TrySpawnTree ()
	{
		SOLNOZO.Model.Building[,] map = GameManager.GetPlayerData ().map;
		int treeCount = 0;
		// count number of trees on the map
		for (int i = 0; i < WIDTH; i++)
		{
			for (int j = 0; j < WIDTH; j++)
			{
				if (map[j, i] != null && map[j, i].IsRenderable() // so it isn't a wall nor is destroyed
				    && SOLNOZO.Model.Building.IsTreeWithGems (map [j, i]))
				{
					treeCount++;
				}
			}
		}
		// don't spawn more tree when a certain amount are already om the map
		if (treeCount >= SOLNOZO.Model.BuildingStats.MAXTREESONMAP)
		{
			return;
		}

		bool foundEmptySpace = false;
		SOLNOZO.Model.WorldStats worldstats = SOLNOZO.Model.WorldStats.GetInstance ();
		SOLNOZO.Model.BuildingStats stats;

		// choose what bush to build
		float maxtrees = 0f; //building 15
		// Bush weights: levels 1 to 16 of type 15, except 4, 5, 8 and 9, each weighted by its
		// stats' shooting speed value.
		for (int i = 1; i <= 16; i++)
		{
			if (i == 4 || i == 5 || i == 8 || i == 9)
				continue;
			stats = worldstats.GetBuildingStats (15, i);
			maxtrees += stats.GetShootingSpeed ();
		}
		// choose what tree to build
		float maxfirs = 0f; //building 19
		stats = worldstats.GetBuildingStats (19, 1);
		maxfirs += stats.GetShootingSpeed ();
		stats = worldstats.GetBuildingStats (19, 2);
		maxfirs += stats.GetShootingSpeed ();
		stats = worldstats.GetBuildingStats (19, 11);
		maxfirs += stats.GetShootingSpeed ();

		// A roll above the bush total picks a 2-cell tree, and the remainder selects the level.
		// Example with bush total 10 and tree total 6: roll 12 gives size 2 and remainder 2.
		float roll = Random.Range (0f, maxtrees + maxfirs);
		float rolrem = roll;
		int size = 1;
		if (roll > maxtrees)
		{
			size = 2;
			rolrem = roll - maxtrees;
		}

		// choose a spot to build
		int i0 = Random.Range (0, WIDTH);
		int j0 = Random.Range (0, WIDTH);
		for (int i = i0; i < WIDTH; i++)
		{
			for (int j = j0; j < WIDTH; j++)
			{
				if (GameManager.GetPlayerData().TryMoveBuilding(new SOLNOZO.Model.Point(0,0), new  SOLNOZO.Model.Point(i,j), size, false, false, false))
				{
					SpawnTree (i, j, size, rolrem);
					foundEmptySpace = true;
					return;
				}
			}
		}
		if (!foundEmptySpace)
		{
			for (int i = i0; i >= 0; i--)
			{
				for (int j = j0; j >= 0; j--)
				{
					if (GameManager.GetPlayerData().TryMoveBuilding(new SOLNOZO.Model.Point(0,0), new  SOLNOZO.Model.Point(i,j), size, false, false, false))
					{
						SpawnTree (i, j, size, rolrem);
						foundEmptySpace = true;
						return;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Same spot search as TrySpawnTree for a 2-cell building of type 19 at level 11. Returns
	/// whether one was placed.
	/// </summary>
	public bool TrySpawnGemTree ()
	{
		SOLNOZO.Model.Building [,] map = GameManager.GetPlayerData ().map;
		bool foundEmptySpace = false;
		SOLNOZO.Model.WorldStats worldstats = SOLNOZO.Model.WorldStats.GetInstance ();
		
		// choose a spot to build
		int i0 = UnityEngine.Random.Range (0, WIDTH);
		int j0 = UnityEngine.Random.Range (0, WIDTH);
		for (int i = i0; i < WIDTH; i++)
		{
			for (int j = j0; j < WIDTH; j++)
			{
				if (GameManager.GetPlayerData().TryMoveBuilding(new SOLNOZO.Model.Point(0,0), new SOLNOZO.Model.Point(i,j), 2, false, false, false))
				{
					SpawnBuilding (i, j, 19, 11);
					foundEmptySpace = true;
					return true;
				}
			}
		}
		if (!foundEmptySpace)
		{
			for (int i = i0; i >= 0; i--)
			{
				for (int j = j0; j >= 0; j--)
				{
					if (GameManager.GetPlayerData().TryMoveBuilding(new SOLNOZO.Model.Point(0,0), new  SOLNOZO.Model.Point(i,j), 2, false, false, false))
					{
						SpawnBuilding(i, j, 19, 11);
						foundEmptySpace = true;
						return true;
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Plays the gem tree animation at position on the map's layer, at z -2.
	/// </summary>
	public GameObject AddGemTreeAnimation (Vector3 position)
	{
		GameObject plop = Instantiate(GemTreeAnimPrefab) as GameObject;
		plop.transform.parent = this.transform;
		plop.transform.localPosition = new Vector3(position.x, position.y, -2f);
		return plop;
	}
	
	/// <summary>
	/// Variant moved to the named layer and placed at z -3.
	/// </summary>
	public GameObject AddGemAnimation (Vector3 position, string layerName)
	{
		GameObject plop = Instantiate(GemTreeAnimPrefab) as GameObject;
		ChangeLayer(plop, LayerMask.NameToLayer(layerName));
		plop.transform.parent = this.transform;
		plop.transform.localPosition = new Vector3(position.x, position.y, -3f);
		return plop;
	}
    
    
	/// <summary>
	/// Turns the remainder of the weighted roll into a level. Size 2 tests the remainder against
	/// level 11's weight, then level 2's, and falls to level 1 beyond both. Size 1 tests bush
	/// levels from 16 downward, skipping 4, 5, 8 and 9, until the remainder is used up, with level
	/// 1 as fallback.
	/// </summary>
	void SpawnTree (int x, int y, int size, float treesCount)
	{
		SOLNOZO.Model.WorldStats worldstats = SOLNOZO.Model.WorldStats.GetInstance ();
		SOLNOZO.Model.BuildingStats stats;
		if (size == 2)
		{
			// choose what tree to build: building 19
			int type0 = 3;
			stats = worldstats.GetBuildingStats (19, 11);
			treesCount -= stats.GetShootingSpeed ();
			if (treesCount > 0f)
			{
				stats = worldstats.GetBuildingStats (19, 2);
				treesCount -= stats.GetShootingSpeed ();
				type0--;
				if (treesCount > 0f)
				{
					type0--;
				}
			}
			
			if(type0 == 3) type0 = 11;
			
			SpawnBuilding (x, y, 19, type0);
		}
		else
		{
			
			// choose what bush to build: building 15
			for (int type0 = 16; type0 >= 1; type0--)
			{
				if (type0 == 4 || type0 == 5 || type0 == 8 || type0 == 9)
					continue;
				stats = worldstats.GetBuildingStats (15, type0);
				treesCount -= stats.GetShootingSpeed ();
				if (treesCount <= 0f || type0 == 1)
				{
					SpawnBuilding (x, y, 15, type0);
					break;
				}
			}
			
		}
	}
    
	/// <summary>
	/// Inserts the building into player data before instantiating, so the behaviour wraps the
	/// object InsertBuilding returns. Both caches are then cleared so later grid reads see it.
	/// </summary>
	void SpawnBuilding (int x, int y, int type, int level)
	{
		SOLNOZO.Model.Building theTree = GameManager.GetPlayerData ().InsertBuilding (new SOLNOZO.Model.Building (type, level, 1, x, y, 0, 0, 0, false));
		
		InstantiateBuilding (theTree, x, y);
		GameManager.GetPlayerData ().ClearGridCache ();
		GameManager.GetPlayerData ().ClearBuildingsCache ();
	}

	/// <summary>
	/// Raises the two maxima to the highest normal and nectar tavern levels found; as they are
	/// never lowered, a higher earlier value stays.
	/// </summary>
	public void CheckTavernsMaxLevels ()
	{
		
		
		List<BuildingEditBehaviour> taverns = FindTaverns ();
		
		foreach (BuildingEditBehaviour tavern in taverns)
		{
			if (tavern.GetBuildingData().IsNectarTavern ())
			{
				if (tavern.GetBuildingData().GetLevel () > maxNectarTavernLevel)
					maxNectarTavernLevel = tavern.GetBuildingData().GetLevel ();
			}
			else
			{
				if (tavern.GetBuildingData().GetLevel () > maxTavernLevel)
					maxTavernLevel = tavern.GetBuildingData().GetLevel ();
			}
		}
	
	}
	
    /// <summary>
    /// Registers this instance globally; OnDestroy clears the reference.
    /// </summary>
    void OnEnable()
    {
		ImportantGameObjectHolder.editMapManager = this;
    }

	/// <summary>
	/// The int overload of FindBuilding compares the value with building types. This therefore
	/// points at, and selects, the first building of that type.
	/// </summary>
	public void PointAtBuilding (int buildingID)
	{
		BuildingEditBehaviour building = FindBuilding (buildingID);
		if (building != null)
		{
			this.StartSecureCoroutine (ShowArrow (building.gameObject, 250));
			this.StartSecureCoroutine (ZoomToPosition (building.transform.localPosition, new Vector3 (0, -150, 0)));
			SelectSpecificBuilding (building);
		}
	}
	
	/// <summary>
	/// Returns the first building in buildingsList whose type equals the argument, or null.
	/// </summary>
	public BuildingEditBehaviour FindBuilding (int buildingID)
	{
		foreach (BuildingEditBehaviour building in buildingsList)
		{
			if (building.GetBuildingData().GetType() == buildingID)
			{
				return building;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Searches only forgeBuildings, matching by data ID.
	/// </summary>
	public BuildingEditBehaviour FindForge (int forgeID)
	{
		foreach (BuildingEditBehaviour building in forgeBuildings)
		{
			if (building.GetBuildingData().ID == forgeID)
			{
				return building;
			}
		}
		return null;
	}
}
