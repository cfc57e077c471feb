/*
 * The battle map, the sibling of EditMapManager on the battle side. Start builds the defender's
 * village from the battle context, one BuildingAttackBehaviour per building, and starts the
 * scouting countdown; the scene's loading panel shows until the resource manager has its
 * downloads. A tap on the map releases the selected troop or hero through BattleContext, or, once
 * the hero is out, gives it a building to attack or a tile to walk to; every released
 * unit gets a TroopAttackBehaviour that this map keeps in its lists until the unit is freed.
 * FixedUpdate advances the battle frame, ends a live battle once the village is destroyed or no
 * troop is left, and in a replay plays the recorded moves at their frames.
 * It also runs the hero's special attack and its cooldown, the units spawned by effects (dragons,
 * eggs, clones, zombies, subunits, guild defenders), the graves of the dead, the screen shakes, the
 * star sequences and the summary shown when the battle ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;

public class AttackMapManager : MapManager
{
	/// <summary>
	/// Ratio of a tile's height to its width on the screen, by which the battle behaviours scale
	/// heights when they measure distances on the isometric map.
	/// </summary>
	private const float TILE_HEIGHT_RATIO = 0.6969697f;

	/// <summary>
	/// A hero takes at most this many orders from the player; the attack cursor stops showing its
	/// crosshair once they are spent.
	/// </summary>
	private const int MAX_HERO_RETARGETING = 50;

	/// <summary>
	/// Whispering dragons and their eggs alive at once; a dragon lays no egg above it.
	/// </summary>
	private const int MAX_DRAGONS = 5;

	public GameObject LifebarPrefab;
	public GameObject DefendersLifebarPrefab;
	public GameObject HeroMarkerPrefab;
	public GameObject AbilityMarkerPrefab;
	public GameObject HeroDeathPrefab;
	public GameObject CourageMarkerPrefab;
	public GameObject TargetPrefab;
	public GameObject DrekiTimer;
	public GameObject AttackCursorPrefab;
	/// <summary>
	/// Marker of the building the hero was sent to attack, and marker of the tile it was sent to
	/// (a HeroTargetBehaviour with isPositionTarget set).
	/// </summary>
	public GameObject HeroTargetPrefab;
	public GameObject HeroMoveTargetPrefab;
	/// <summary>
	/// One prefab per special attack, indexed by SpecialAttackStats.Id; its root holds the
	/// attack's SpecialAttackBehaviour.
	/// </summary>
	public GameObject[] SpecialAttackPrefabs;
	/// <summary>
	/// Name of the component each building type gets in battle, indexed like
	/// BuildingsSpritesPrefabNames; an empty entry means BuildingAttackBehaviour.
	/// </summary>
	public string[] BuildingsAttackBehaviourNames;
	/// <summary>
	/// The black bars brought in at the top and bottom of the screen while the last star's
	/// cinematic plays.
	/// </summary>
	public UIPanel CinematicTopBar;
	public UIPanel CinematicBottomBar;

	public List<TroopAttackBehaviour> releasedTroops = new List<TroopAttackBehaviour>();
	public TroopAttackBehaviour releasedHeroBehaviour;
	public SpecialAttackBehaviour specialAttackBehaviour;
	/// <summary>
	/// Where ground troops died, oldest first; a dance of death raises its zombies from them.
	/// </summary>
	public List<Vector3> deadTroopsPosition = new List<Vector3>();

	private List<TroopAttackBehaviour> releasedDefenderTroops = new List<TroopAttackBehaviour>();
	private List<BuildingAttackBehaviour> buildingsList = new List<BuildingAttackBehaviour>();
	private List<RadiationZone> activeRadiationZones = new List<RadiationZone>();
	private List<TroopAttackBehaviour> eggs = new List<TroopAttackBehaviour>();
	private List<GameObject> graves = new List<GameObject>();
	private int dragonsCount;

	private enum TapMode
	{
		None,
		Troop,
		Hero,
		HeroTarget
	}

	private TapMode tapMode = TapMode.None;
	private int selectedTroopTypeToRelease = -1;
	private Hero selectedHeroToRelease;
	private Hero releasedHero;
	private int heroRetargetingCounter;

	private AttackCursorBehaviour attackCursor;
	private HeroTargetBehaviour heroBuildingTarget;
	private HeroTargetBehaviour heroPositionTarget;
	private UIPanel sequenceTitle;

	private int specialAttackCooldownFrames;
	private int specialAttackCooldownTotal;
	private int specialAttackCooldownShown = -1;
	private bool specialAttackLockForced;

	private int nextReplayMoveIndex;
	private bool zoneShown;
	private bool shaking;
	private bool initialized;

	/// <summary>
	/// The scene's loading panel, shown from Start while the resource manager downloads and
	/// closed by Update once it is ready, as EditMapManager does in the village.
	/// </summary>
	private LoadingPanel loadingPanel;

	public Hero ReleasedHero
	{
		get { return releasedHero; }
	}

	/// <summary>
	/// True in a replay once every recorded move has been played.
	/// </summary>
	public bool AllMovesExecuted
	{
		get
		{
			BattleContext context = GameManager.GetBattleContext();
			return context == null || nextReplayMoveIndex >= context.attackerMoves.Count;
		}
	}

	/// <summary>
	/// Called by AttackUIManager right after it creates this map, before the frame loop would;
	/// the second call does nothing.
	/// </summary>
	public void Start()
	{
		if (initialized)
		{
			return;
		}
		initialized = true;

		base.Start();
		name = "AttackMapManager";
		ImportantGameObjectHolder.attackMapManager = this;

		BattleContext context = GameManager.GetBattleContext();
		if (context == null || context.Defender == null)
		{
			return;
		}

		SoundManager.Instance.PlayMusic(101);

		// The drop checks of BattleContext read the cached zone, so it is built before any release.
		context.GetAttackZoneMap();

		// A replay plays the stored battle again from its start: the stars it won are won again as
		// its buildings fall, and the replay ends where the battle did.
		if (context.isReplay)
		{
			context.star50PercentEarned = context.star100PercentEarned = context.starTownhallEarned = false;
		}

		if (!context.isReplay && !context.isVisit && !context.isMission)
		{
			context.SetClientStartTime(GameManager.GetTimeNowInMiliseconds() * TimeSpan.TicksPerMillisecond);
		}

		GenerateMap(context.Defender.map);
		UpdateBoostEffects();

		if (context.Defender.mapType == MapType.Undead)
		{
			DownloadUndeadMap();
		}
		else
		{
			OnMapDownloaded(null, Map);
		}
		GenerateClouds();

		if (AttackCursorPrefab != null && !Device.IsMobile() && !context.isReplay && !context.isVisit)
		{
			GameObject cursorObject = Instantiate(AttackCursorPrefab) as GameObject;
			cursorObject.transform.parent = transform;
			attackCursor = cursorObject.GetComponent<AttackCursorBehaviour>();
		}

		this.StartSecureCoroutine(PlayScrollingIntroTransition());
		FadeBlackBackground(-1f, -1f, 0.4f, -1f, -1f, 0, false, string.Empty);

		GameObject panel = GameObject.Find("LoadingPanel");
		if (panel)
		{
			loadingPanel = panel.GetComponent<LoadingPanel>();
			loadingPanel.Display();
		}
	}

	public new void Update()
	{
		if (loadingPanel != null && GameManager.Instance.resourceManager.IsReady())
		{
			loadingPanel.Close();
			loadingPanel = null;
		}
		base.Update();
	}

	void OnEnable()
	{
		ImportantGameObjectHolder.attackMapManager = this;
	}

	void FixedUpdate()
	{
		BattleContext context = GameManager.GetBattleContext();
		if (context == null)
		{
			return;
		}

		if (context.isReplay)
		{
			PlayReplayMoves(context);
		}

		context.increaseFrameNumber();

		// A live battle ends once the village is destroyed, or once no troop is left to release or alive;
		// AttackUIManager ends it when the time is up and a replay when its moves are played.
		if (!context.isReplay && context.State == BattleContext.BattleState.Attacking
			&& (context.star100PercentEarned || (context.GetAttackerTotalTroopsCountLeft() == 0 && !context.IsOneTroopStillAlive())))
		{
			context.FinishBattle();
		}

		if (specialAttackCooldownFrames > 0)
		{
			--specialAttackCooldownFrames;
			UpdateSpecialAttackCooldown();
		}
	}

	#region Map

	private void GenerateMap(Building[,] map)
	{
		for (int i = 0; i < WorldStats.MAP_WIDTH; i++)
		{
			for (int j = 0; j < WorldStats.MAP_WIDTH; j++)
			{
				if (map[j, i] != null && map[j, i].IsRenderable())
				{
					InstantiateBuilding(map[j, i], j, i);
				}
			}
		}
	}

	private BuildingAttackBehaviour InstantiateBuilding(Building buildingData, int i, int j)
	{
		bool isPlaceholder = false;
		GameObject buildingPrefab = null;
		string prefabName = BuildingsSpritesPrefabNames[buildingData.GetType()];

		if (buildingData.IsGrave())
		{
			buildingPrefab = GravePrefab;
		}
		else
		{
			GetBuildingPrefab(prefabName, ref buildingPrefab, ref isPlaceholder);
		}

		GameObject buildingObject = new GameObject();
		BuildingAttackBehaviour building = null;
		if (BuildingsAttackBehaviourNames != null && buildingData.GetType() < BuildingsAttackBehaviourNames.Length
			&& !string.IsNullOrEmpty(BuildingsAttackBehaviourNames[buildingData.GetType()]))
		{
			building = buildingObject.AddComponent(BuildingsAttackBehaviourNames[buildingData.GetType()]) as BuildingAttackBehaviour;
		}
		if (building == null)
		{
			building = buildingObject.AddComponent<BuildingAttackBehaviour>();
		}

		building.name = prefabName;
		building.transform.parent = transform;
		building.transform.localPosition = WorldStats.MapToScreen(i, j, buildingData.GetWidth());

		GameObject buildingPrefabObject = Instantiate(buildingPrefab, Vector3.zero, transform.rotation) as GameObject;
		buildingPrefabObject.transform.parent = building.transform;
		buildingPrefabObject.transform.localPosition = Vector3.zero;
		buildingPrefabObject.name = prefabName;

		if (!buildingData.IsTree() && !buildingData.IsGrave())
		{
			GenerateGrass(building.transform, buildingData.GetWidth());
		}

		building.Init(this, buildingData, isPlaceholder);

		if (isPlaceholder)
		{
			RegisterBuildingToUpdate(building.gameObject, prefabName);
		}

		buildingsList.Add(building);
		return building;
	}

	public BuildingAttackBehaviour FindBuilding(Building b)
	{
		foreach (BuildingAttackBehaviour building in buildingsList)
		{
			if (building != null && building.GetBuildingData() == b)
			{
				return building;
			}
		}
		return null;
	}

	/// <summary>
	/// Gives every defender tower the boosts of the boost towers covering it, then redraws the
	/// orbs.
	/// </summary>
	public void UpdateBoostEffects()
	{
		foreach (BuildingAttackBehaviour building in buildingsList)
		{
			if (building != null && building.GetBuildingData() != null && building.GetBuildingData().GetBoostManager() != null)
			{
				building.GetBuildingData().GetBoostManager().ResetTowerBoost();
			}
		}

		foreach (BuildingAttackBehaviour boostTower in buildingsList)
		{
			Building tower = boostTower != null ? boostTower.GetBuildingData() : null;
			if (tower == null || !tower.IsBoostTower() || !tower.IsAlive() || tower.GetBoostType() == Building.BoostType.None)
			{
				continue;
			}
			foreach (BuildingAttackBehaviour boosted in buildingsList)
			{
				Building target = boosted != null ? boosted.GetBuildingData() : null;
				if (target != null && target.GetBoostManager() != null && target.isActive
					&& WorldStats.IsInScreenOval(tower.GetScreenPosition(), tower.GetShootingRange(), target.GetScreenPosition()))
				{
					target.GetBoostManager().Activate(tower.GetBoostType(), tower.GetLevel());
				}
			}
		}

		foreach (BuildingAttackBehaviour building in buildingsList)
		{
			if (building != null && building.GetBuildingData() != null)
			{
				RefreshBoostOrbs(building);
			}
		}
	}

	/// <summary>
	/// Puts the downloaded emblem holder where its placeholder stood, showing the given emblem.
	/// </summary>
	public static void ReplacePlaceholderWithGuildEmblem(GameObject placeholder, GameObject iconHolder, int emblemId)
	{
		if (placeholder == null || iconHolder == null)
		{
			return;
		}

		GameObject newHolder = Instantiate(iconHolder) as GameObject;
		newHolder.transform.parent = placeholder.transform.parent;
		newHolder.transform.localPosition = placeholder.transform.localPosition;
		newHolder.transform.localScale = placeholder.transform.localScale;
		newHolder.layer = placeholder.layer;
		newHolder.name = "IconHolder";

		Transform icon = newHolder.transform.FindChild("Icon");
		if (icon != null)
		{
			icon.gameObject.layer = placeholder.layer;
			icon.GetComponent<PackedSprite>().SetFrame((emblemId < 0) ? 0 : emblemId, (int)IconIndex.GUILDEMBLEM);
		}

		placeholder.transform.parent = null;
		Destroy(placeholder);
	}

	#endregion

	#region Player input

	protected override void HandleMouseDown(Vector3 mousePosition)
	{
		if (attackCursor != null && tapMode != TapMode.HeroTarget)
		{
			attackCursor.StartCharge();
		}
		base.HandleMouseDown(mousePosition);
	}

	void OnMouseUp()
	{
		if (attackCursor != null)
		{
			attackCursor.StopCharge();
		}

		if (WasAClick())
		{
			HandleTap(Input.mousePosition);
		}
	}

	private void HandleTap(Vector3 mousePosition)
	{
		BattleContext context = GameManager.GetBattleContext();
		if (context == null || context.isReplay || context.isVisit || context.isBattleFinished() || context.State == BattleContext.BattleState.Canceled)
		{
			return;
		}

		Vector3 position = transform.InverseTransformPoint(Camera.main.ScreenToWorldPoint(mousePosition));
		position.z = 0;

		switch (tapMode)
		{
			case TapMode.Troop:
				if (selectedTroopTypeToRelease > 0)
				{
					ReleaseSelectedTroop(position);
				}
				break;

			case TapMode.Hero:
				if (selectedHeroToRelease != null && releasedHero == null)
				{
					ReleaseHero(selectedHeroToRelease, position);
				}
				break;

			case TapMode.HeroTarget:
				if (heroRetargetingCounter < MAX_HERO_RETARGETING && OrderHero(position))
				{
					context.attackerMoves.Add(new Move(position.x, position.y, context.frameNumber));
					++heroRetargetingCounter;
					if (attackCursor != null)
					{
						attackCursor.SetCrosshair(releasedHero, specialAttackBehaviour, heroRetargetingCounter);
					}
				}
				break;
		}
	}

	public void SelectTroopTypeToRelease(int troopType)
	{
		tapMode = TapMode.Troop;
		selectedTroopTypeToRelease = troopType;
		selectedHeroToRelease = null;

		if (attackCursor != null)
		{
			attackCursor.SetCurrentTroop(troopType, GetTroopsLeft(troopType));
		}
	}

	public void SelectHeroToRelease(Hero hero)
	{
		tapMode = TapMode.Hero;
		selectedHeroToRelease = hero;
		selectedTroopTypeToRelease = -1;

		if (attackCursor != null)
		{
			attackCursor.SetCurrentHero(hero.GetHeroType());
		}
	}

	/// <summary>
	/// The next taps give the released hero its orders.
	/// </summary>
	public void PrepareTargetSelection()
	{
		tapMode = TapMode.HeroTarget;
		selectedTroopTypeToRelease = -1;

		if (attackCursor != null && releasedHero != null)
		{
			attackCursor.SetCrosshair(releasedHero, specialAttackBehaviour, heroRetargetingCounter);
		}
	}

	public bool WasHeroReleased()
	{
		return releasedHero != null;
	}

	public void ShowZone()
	{
		BattleContext context = GameManager.GetBattleContext();
		if (!zoneShown && context != null && !context.isBattleFinished())
		{
			GenerateAttackZone(context.GetAttackZoneMap());
			zoneShown = true;
		}
	}

	public void HideZone()
	{
		if (zoneShown)
		{
			CleanAttackZone();
			zoneShown = false;
		}
	}

	/// <summary>
	/// Brings the battle HUD and the attack cursor back once a tutorial hint is dismissed.
	/// </summary>
	public void ShowAttackUI()
	{
		if (ImportantGameObjectHolder.attackUIManager != null)
		{
			ImportantGameObjectHolder.attackUIManager.ShowHUD();
		}
		if (attackCursor != null)
		{
			attackCursor.ForceHide(false);
		}
	}

	private int GetTroopsLeft(int troopType)
	{
		Dictionary<int, int> troopsLeft = GameManager.GetBattleContext().GetAttackerTroopsCountLeftPerType();
		return (troopsLeft != null && troopsLeft.ContainsKey(troopType)) ? troopsLeft[troopType] : 0;
	}

	#endregion

	#region Releases

	private void ReleaseSelectedTroop(Vector3 position)
	{
		if (ReleaseTroopAt(selectedTroopTypeToRelease, position) != null)
		{
			HideZone();
		}
		else
		{
			ShowZone();
		}

		if (attackCursor != null)
		{
			attackCursor.SetCurrentTroop(selectedTroopTypeToRelease, GetTroopsLeft(selectedTroopTypeToRelease));
		}
	}

	/// <summary>
	/// Releases one troop of the attacker's army at a map position. A rangers pod and a wall
	/// breaker aimed at walls are dropped on the nearest free tile and walk to the tapped building;
	/// the others land where tapped. Replays release through here too, from the recorded position.
	/// </summary>
	private TroopAttackBehaviour ReleaseTroopAt(int troopType, Vector3 position)
	{
		BattleContext context = GameManager.GetBattleContext();
		bool wallBreakerSpecialTarget = troopType == TroopType.WALL_BREAKER && context.Attacker.wallBreakerSpecialTarget;
		bool specialTargeting = TroopStats.IsTypeWithSpecialTargeting(troopType);

		Troop troop;
		Vector3 destination = Vector3.zero;
		if (wallBreakerSpecialTarget || specialTargeting)
		{
			Point mapPosition = WorldStats.ScreenToMap(position);
			if (mapPosition.X < 0 || mapPosition.Y < 0 || mapPosition.X >= WorldStats.MAP_WIDTH || mapPosition.Y >= WorldStats.MAP_WIDTH)
			{
				return null;
			}
			Vector3 spawnPosition = context.FindSpecialSpawnWallBreaker(mapPosition);
			troop = context.ReleaseTroop(troopType, spawnPosition, position, wallBreakerSpecialTarget);
			destination = position;
		}
		else
		{
			troop = context.ReleaseTroop(troopType, position);
		}

		if (troop == null)
		{
			return null;
		}

		return InstantiateTroop(troop, destination, false, -1, null);
	}

	private bool ReleaseHero(Hero hero, Vector3 position)
	{
		BattleContext context = GameManager.GetBattleContext();
		if (!context.ReleaseHero(hero, position))
		{
			ShowZone();
			return false;
		}
		HideZone();

		releasedHero = hero;
		CreateSpecialAttack(hero, context);

		releasedHeroBehaviour = InstantiateTroop(hero, Vector3.zero, false, -1, null);

		heroBuildingTarget = CreateHeroTarget(HeroTargetPrefab, hero);
		heroPositionTarget = CreateHeroTarget(HeroMoveTargetPrefab, hero);

		if (!context.isReplay)
		{
			PrepareTargetSelection();

			if (ImportantGameObjectHolder.attackUIManager != null)
			{
				ImportantGameObjectHolder.attackUIManager.OnHeroReleased();
				if (specialAttackBehaviour != null)
				{
					ImportantGameObjectHolder.attackUIManager.UnlockSpecialAttackButton();
				}
			}
		}
		return true;
	}

	private HeroTargetBehaviour CreateHeroTarget(GameObject prefab, Hero hero)
	{
		if (prefab == null)
		{
			return null;
		}
		HeroTargetBehaviour target = (Instantiate(prefab) as GameObject).GetComponent<HeroTargetBehaviour>();
		if (target != null)
		{
			target.transform.parent = transform;
			target.SetHero(releasedHeroBehaviour, hero);
		}
		return target;
	}

	/// <summary>
	/// The hero's own special attack, or the one of its item set, or its default one, the first
	/// that the battle restrictions allow, as the hero buttons show it; none if all are blocked.
	/// </summary>
	private void CreateSpecialAttack(Hero hero, BattleContext context)
	{
		int attackId = hero.GetSpecialAttackId();
		bool itemAttack = attackId != hero.GetDefaultSpecialAttackId();
		if (context.IsSpecialAttackBlocked(attackId))
		{
			attackId = hero.GetSetSpecialAttackId();
			itemAttack = true;
			if (context.IsSpecialAttackBlocked(attackId))
			{
				attackId = hero.GetDefaultSpecialAttackId();
				itemAttack = false;
				if (context.IsSpecialAttackBlocked(attackId))
				{
					return;
				}
			}
		}

		GameObject prefab = GetSpecialAttackPrefab(attackId);
		if (prefab == null)
		{
			return;
		}

		if (attackId == (int)SpecialAttackStats.Id.ALCHEMIST_REACTION)
		{
			AlchemistReactionBehaviour.PrepareForBattle(context.GetNextRandom());
		}

		SpecialAttackBehaviour attack = (Instantiate(prefab) as GameObject).GetComponent<SpecialAttackBehaviour>();
		if (attack == null)
		{
			return;
		}
		attack.transform.parent = transform;
		attack.transform.position = Vector3.zero;
		attack.transform.localScale = Vector3.one;
		attack.ItemAttack = itemAttack;
		attack.Start();
		specialAttackBehaviour = attack;
	}

	/// <summary>
	/// A tap after the hero is out: a live building that can be attacked becomes its target,
	/// anywhere else on the map is a tile to walk to.
	/// </summary>
	private bool OrderHero(Vector3 position)
	{
		if (releasedHeroBehaviour == null || releasedHeroBehaviour.troop == null || !releasedHeroBehaviour.troop.IsAlive())
		{
			return false;
		}

		Point mapPosition = WorldStats.ScreenToMap(position);
		if (mapPosition.X < 0 || mapPosition.Y < 0 || mapPosition.X >= WorldStats.MAP_WIDTH || mapPosition.Y >= WorldStats.MAP_WIDTH)
		{
			return false;
		}

		Building building = GameManager.GetBattleContext().Defender.GetFullMapCache()[mapPosition.X, mapPosition.Y];
		if (building != null && building.IsAlive() && building.isActive && building.IsAttackable() && !building.IsWall() && !building.IsTrap())
		{
			releasedHeroBehaviour.SetHeroTargetBuilding(building);
		}
		else
		{
			if (specialAttackBehaviour != null && specialAttackBehaviour.ForceClassicTargeting())
			{
				return false;
			}
			releasedHeroBehaviour.MoveToPosition(mapPosition);
		}
		return true;
	}

	/// <summary>
	/// A troop spawned by an effect rather than taken from the army: no drop check, no move
	/// recorded. With a spawner the troop defends for that building.
	/// </summary>
	public Troop ReleaseTroopOnGroundWithoutCheck(int troopType, Vector3 position, int customAnimOnStart, BuildingAttackBehaviour spawner = null)
	{
		return ReleaseTroopWithoutCheck(troopType, position, true, customAnimOnStart, spawner);
	}

	public Troop ReleaseTroopWithoutCheck(int troopType, Vector3 position, bool spawnOnGround)
	{
		return ReleaseTroopWithoutCheck(troopType, position, spawnOnGround, -1, null);
	}

	private Troop ReleaseTroopWithoutCheck(int troopType, Vector3 position, bool spawnOnGround, int customAnimOnStart, BuildingAttackBehaviour spawner)
	{
		BattleContext context = GameManager.GetBattleContext();
		if (context == null)
		{
			return null;
		}

		Troop troop;
		if (TroopStats.IsSpecialAttackTroop(troopType))
		{
			Hero hero = spawner != null ? spawner.GetBuildingData().hero : releasedHero;
			bool itemAttack = spawner == null && specialAttackBehaviour != null && specialAttackBehaviour.ItemAttack;
			troop = new SpecialAttackTroop(troopType, SpecialAttackTroop.GetSpecialAttackStats(troopType), hero, itemAttack);
		}
		else
		{
			troop = new Troop(troopType);
			Player owner = spawner != null ? context.Defender : context.Attacker;
			if (owner != null && owner.GetTroopUpgrade(troopType) != null)
			{
				troop.SetUpgrade(owner.GetTroopUpgrade(troopType));
			}
		}

		if (spawner != null)
		{
			context.ReleaseDefenderTroop(troop, position);
		}
		else
		{
			troop.InitRandomGenerator(Math.Abs(context.Defender.id) + (context.troopSeedShift += 1));
			troop.SetScreenPosition(position);
			context.AddTroop(troop);
		}

		InstantiateTroop(troop, Vector3.zero, spawnOnGround, customAnimOnStart, spawner);
		return troop;
	}

	/// <summary>
	/// A guild troop leaving its building to defend.
	/// </summary>
	public TroopAttackBehaviour ReleaseDefenderTroop(Troop troop, Vector3 position, BuildingAttackBehaviour building)
	{
		GameManager.GetBattleContext().ReleaseDefenderTroop(troop, position);
		return InstantiateTroop(troop, Vector3.zero, true, -1, building);
	}

	private TroopAttackBehaviour InstantiateTroop(Troop troop, Vector3 destination, bool spawnOnGround, int customAnimOnStart, BuildingAttackBehaviour guildBuilding)
	{
		int troopType = troop.GetType();
		bool isPlaceholder = false;
		GameObject troopPrefab = null;
		GetUnitPrefab(troopType, ref troopPrefab, ref isPlaceholder);

		TroopAttackBehaviour behaviour = new GameObject().AddComponent<TroopAttackBehaviour>();
		behaviour.name = troop.isDefender ? "Defender" : "Troop";
		// the unit's sprite is its art, its first child (TroopBehaviour.Init): none before it
		if (behaviour.packedSprite != null)
		{
			behaviour.packedSprite.transform.parent = null;
			Destroy(behaviour.packedSprite.gameObject);
		}
		behaviour.transform.parent = transform;
		behaviour.transform.localPosition = troop.GetScreenPosition();

		// A new instance, since the downloaded prefab later replaces this one.
		GameObject troopPrefabObject = Instantiate(troopPrefab) as GameObject;
		troopPrefabObject.transform.parent = behaviour.transform;
		troopPrefabObject.transform.localPosition = Vector3.zero;

		behaviour.spawnOnGround = spawnOnGround;
		behaviour.customAnimOnStart = customAnimOnStart;
		behaviour.guildBuilding = guildBuilding;

		if (troop.isDefender)
		{
			releasedDefenderTroops.Add(behaviour);
		}
		else
		{
			releasedTroops.Add(behaviour);
		}

		// Troops sent to the same tile stand a little apart; the offset follows the troop id so a
		// replay draws them where the battle did.
		Vector3 deltaForDisplay = new Vector3(((troop.ID * 7) % 11 - 5) * 3f, ((troop.ID * 5) % 9 - 4) * 2f, 0f);
		behaviour.Init(this, troop, deltaForDisplay, isPlaceholder, destination);

		if (isPlaceholder)
		{
			RegisterTroopToUpdate(behaviour.gameObject, troopType);
		}
		return behaviour;
	}

	/// <summary>
	/// Forgets a troop that is gone from the battle.
	/// </summary>
	public void FreeReleasedTroop(TroopAttackBehaviour troopBehaviour)
	{
		releasedTroops.Remove(troopBehaviour);
		releasedDefenderTroops.Remove(troopBehaviour);
		eggs.Remove(troopBehaviour);
	}

	/// <summary>
	/// Loads the prefabs of every unit a replay is going to release.
	/// </summary>
	public void PreloadUnitsForReplay()
	{
		BattleContext context = GameManager.GetBattleContext();
		List<int> preloaded = new List<int>();
		foreach (Move move in context.attackerMoves)
		{
			if ((move.moveType == Move.MoveType.SpawnTroop || move.moveType == Move.MoveType.SpawnHero) && !preloaded.Contains(move.troopType))
			{
				preloaded.Add(move.troopType);
				PreloadUnitPrefab(move.troopType);
			}
		}
	}

	/// <summary>
	/// Plays the recorded moves due at the current frame: releases, hero orders and special
	/// attacks, and the kills and destructions the battle recorded, which are forced if the replay
	/// has not come to them by itself.
	/// </summary>
	private void PlayReplayMoves(BattleContext context)
	{
		while (nextReplayMoveIndex < context.attackerMoves.Count && context.attackerMoves[nextReplayMoveIndex].framePlayed <= context.frameNumber)
		{
			Move move = context.attackerMoves[nextReplayMoveIndex++];
			Vector3 position = new Vector3(move.screenPositionX, move.screenPositionY, 0f);

			switch (move.moveType)
			{
				case Move.MoveType.SpawnTroop:
					ReleaseTroopAt(move.troopType, position);
					break;

				case Move.MoveType.SpawnHero:
					Hero hero = FindAttackerHero(context, move.troopType);
					if (hero != null && releasedHero == null)
					{
						ReleaseHero(hero, position);
					}
					break;

				case Move.MoveType.MoveHero:
					OrderHero(position);
					break;

				case Move.MoveType.SpecialAttack:
					if (specialAttackBehaviour != null && releasedHeroBehaviour != null)
					{
						specialAttackBehaviour.Activate(this, releasedHeroBehaviour);
					}
					break;

				case Move.MoveType.KillTroop:
					foreach (TroopAttackBehaviour troopBehaviour in releasedTroops)
					{
						if (troopBehaviour.troop != null && troopBehaviour.troop.ID == move.killID && troopBehaviour.troop.IsAlive())
						{
							troopBehaviour.troop.hp = 0;
							break;
						}
					}
					break;

				case Move.MoveType.DestroyBuilding:
					foreach (BuildingAttackBehaviour building in buildingsList)
					{
						Building data = building != null ? building.GetBuildingData() : null;
						if (data != null && data.ID == move.killID && data.IsAlive())
						{
							data.ReceiveDamages(data.GetHP(), false);
							break;
						}
					}
					break;
			}
		}
	}

	private Hero FindAttackerHero(BattleContext context, int troopType)
	{
		foreach (Hero hero in context.Attacker.heroes)
		{
			if (hero.GetType() == troopType)
			{
				return hero;
			}
		}
		return null;
	}

	#endregion

	#region Hero and special attack

	public void OnHeroDied()
	{
		GameManager.GetBattleContext().OnHeroDied();
		HideHerosTarget();
		if (heroPositionTarget != null)
		{
			heroPositionTarget.Hide();
		}
		if (attackCursor != null)
		{
			attackCursor.HideCrosshair(heroRetargetingCounter);
		}
		if (ImportantGameObjectHolder.attackUIManager != null && specialAttackBehaviour != null)
		{
			ImportantGameObjectHolder.attackUIManager.LockSpecialAttackButton();
		}
	}

	public void HideHerosTarget()
	{
		if (heroBuildingTarget != null)
		{
			heroBuildingTarget.Hide();
		}
	}

	/// <summary>
	/// The special attack button: the hero's attack goes off if it is ready and its own conditions
	/// allow it, and the move is recorded for the replay; otherwise the reason is shown.
	/// </summary>
	public void ActivateSpecialAttack()
	{
		BattleContext context = GameManager.GetBattleContext();
		if (specialAttackBehaviour == null || releasedHeroBehaviour == null || releasedHeroBehaviour.troop == null || !releasedHeroBehaviour.troop.IsAlive()
			|| context == null || context.isReplay || context.isBattleFinished() || specialAttackCooldownFrames > 0 || specialAttackLockForced)
		{
			return;
		}

		if (!specialAttackBehaviour.CanActivate(this, releasedHeroBehaviour))
		{
			string reason = specialAttackBehaviour.GetFailureReason();
			if (!string.IsNullOrEmpty(reason) && ImportantGameObjectHolder.notificationPanel != null)
			{
				ImportantGameObjectHolder.notificationPanel.AddText(reason);
			}
			return;
		}

		context.attackerMoves.Add(new Move(context.frameNumber));
		specialAttackBehaviour.Activate(this, releasedHeroBehaviour);

		specialAttackCooldownTotal = specialAttackBehaviour.GetCooldownTime();
		specialAttackCooldownFrames = specialAttackCooldownTotal * WorldStats.FRAME_NUMBER_FOR_1000MS;
		specialAttackCooldownShown = -1;
		if (ImportantGameObjectHolder.attackUIManager != null)
		{
			ImportantGameObjectHolder.attackUIManager.LockSpecialAttackButton();
		}
		UpdateSpecialAttackCooldown();
	}

	private void UpdateSpecialAttackCooldown()
	{
		AttackUIManager ui = ImportantGameObjectHolder.attackUIManager;
		if (ui == null || GameManager.GetBattleContext().isReplay)
		{
			return;
		}

		if (specialAttackCooldownFrames <= 0)
		{
			if (!specialAttackLockForced && releasedHeroBehaviour != null && releasedHeroBehaviour.troop != null && releasedHeroBehaviour.troop.IsAlive())
			{
				ui.UnlockSpecialAttackButton();
			}
			return;
		}

		int secondsLeft = Mathf.CeilToInt((float)specialAttackCooldownFrames / WorldStats.FRAME_NUMBER_FOR_1000MS);
		if (secondsLeft != specialAttackCooldownShown && !specialAttackLockForced)
		{
			specialAttackCooldownShown = secondsLeft;
			ui.SetSpecialAttackCooldown(secondsLeft, Mathf.Max(specialAttackCooldownTotal, 1));
		}
	}

	/// <summary>
	/// Keeps the special attack locked with a message, as while the hero is trapped.
	/// </summary>
	public void ForceSpecialAttackLock(string text)
	{
		specialAttackLockForced = true;
		AttackUIManager ui = ImportantGameObjectHolder.attackUIManager;
		if (ui != null && specialAttackBehaviour != null)
		{
			ui.LockSpecialAttackButton();
			ui.SetSpecialAttackCustomText(text);
		}
	}

	public void StopForcingSpecialAttackLock()
	{
		specialAttackLockForced = false;
		specialAttackCooldownShown = -1;
		AttackUIManager ui = ImportantGameObjectHolder.attackUIManager;
		if (ui != null && specialAttackBehaviour != null)
		{
			ui.LockSpecialAttackButton();
		}
		UpdateSpecialAttackCooldown();
	}

	/// <summary>
	/// Index in WeaponsPrefab of the weapon of the special attack in use.
	/// </summary>
	public int GetSpecialAttackWeaponId()
	{
		if (specialAttackBehaviour == null)
		{
			return -1;
		}
		return WorldStats.GetInstance().GetSpecialAttackStats((int)specialAttackBehaviour.GetId()).GetWeaponPrefabId();
	}

	public GameObject GetSpecialAttackPrefab(int specialAttackId)
	{
		if (SpecialAttackPrefabs == null || specialAttackId < 0 || specialAttackId >= SpecialAttackPrefabs.Length)
		{
			return null;
		}
		return SpecialAttackPrefabs[specialAttackId];
	}

	#endregion

	#region Units

	/// <summary>
	/// True when someone aims at the troop: a unit of the other side or a defender building.
	/// </summary>
	public bool IsTroopTargeted(Troop troop)
	{
		foreach (TroopAttackBehaviour troopBehaviour in releasedTroops)
		{
			if (troopBehaviour.troop == troop)
			{
				if (troopBehaviour.attackers.Count > 0)
				{
					return true;
				}
				break;
			}
		}

		foreach (BuildingAttackBehaviour building in buildingsList)
		{
			if (building != null && building.GetBuildingData() != null && building.IsTroopInTargets(troop))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Registers an egg; of the eggs lying on the same tile only the first shows its countdown.
	/// </summary>
	public bool CheckCounterVisability(TroopAttackBehaviour egg)
	{
		bool visible = true;
		Point tile = egg.troop.GetMapPosition();
		foreach (TroopAttackBehaviour other in eggs)
		{
			if (other != egg && other.troop != null && Point.Compare(other.troop.GetMapPosition(), tile))
			{
				visible = false;
				break;
			}
		}

		if (!eggs.Contains(egg))
		{
			eggs.Add(egg);
			++dragonsCount;
		}
		return visible;
	}

	/// <summary>
	/// The egg hatches or dies; another egg on its tile shows its countdown instead.
	/// </summary>
	public void RemoveEgg(TroopAttackBehaviour egg)
	{
		eggs.Remove(egg);
		if (egg == null || egg.troop == null)
		{
			return;
		}

		Point tile = egg.troop.GetMapPosition();
		foreach (TroopAttackBehaviour other in eggs)
		{
			if (other.troop != null && Point.Compare(other.troop.GetMapPosition(), tile))
			{
				other.EnableEggCounter(true);
				break;
			}
		}
	}

	/// <summary>
	/// A whispering dragon dropped by the player.
	/// </summary>
	public void PlayerSpawnDragon()
	{
		++dragonsCount;
	}

	/// <summary>
	/// A whispering dragon or an egg is gone.
	/// </summary>
	public void DragonDead()
	{
		dragonsCount = Mathf.Max(0, dragonsCount - 1);
	}

	public bool CanSpawnDragon()
	{
		BattleContext context = GameManager.GetBattleContext();
		return context != null && !context.isBattleFinished() && dragonsCount < MAX_DRAGONS;
	}

	/// <summary>
	/// A ground troop leaves a grave where it died, unless a building stands on that tile.
	/// </summary>
	public void TryToPutGrave(TroopAttackBehaviour troopBehaviour)
	{
		if (troopBehaviour == null || troopBehaviour.troop == null || troopBehaviour.troop.IsFlying())
		{
			return;
		}

		Vector3 position = troopBehaviour.troop.GetScreenPosition();
		deadTroopsPosition.Add(position);

		Point tile = WorldStats.ScreenToMap(position);
		if (GravePrefab == null || tile.X < 0 || tile.Y < 0 || tile.X >= WorldStats.MAP_WIDTH || tile.Y >= WorldStats.MAP_WIDTH
			|| GameManager.GetBattleContext().Defender.GetFullMapCache()[tile.X, tile.Y] != null)
		{
			return;
		}

		GameObject grave = Instantiate(GravePrefab) as GameObject;
		grave.name = "Grave";
		grave.transform.parent = transform;
		grave.transform.localPosition = new Vector3(position.x, position.y, position.z + 0.01f);
		graves.Add(grave);
	}

	public void TryToHideGrave(Vector3 position)
	{
		for (int i = 0; i < graves.Count; ++i)
		{
			GameObject grave = graves[i];
			if (grave != null && Mathf.Approximately(grave.transform.localPosition.x, position.x) && Mathf.Approximately(grave.transform.localPosition.y, position.y))
			{
				graves.RemoveAt(i);
				Destroy(grave);
				return;
			}
		}
	}

	public List<RadiationZone> GetActiveRadiationZones()
	{
		return activeRadiationZones;
	}

	/// <summary>
	/// Squared distance from the position to the centre of the nearest radiation zone, with the
	/// height scaled as on the isometric map; the largest float when there is none.
	/// </summary>
	public float GetDistanceFromClosestRadiationZone(Vector3 position)
	{
		float closest = float.MaxValue;
		foreach (RadiationZone zone in activeRadiationZones)
		{
			if (zone == null)
			{
				continue;
			}
			float dx = zone.targetScreenPos.x - position.x;
			float dy = (zone.targetScreenPos.y - position.y) * TILE_HEIGHT_RATIO;
			closest = Mathf.Min(closest, dx * dx + dy * dy);
		}
		return closest;
	}

	/// <summary>
	/// The attackers dance when they won and stop when they lost; the defenders the other way.
	/// </summary>
	public void StartVictoryAnimationForTroops()
	{
		BattleContext context = GameManager.GetBattleContext();
		bool attackerWins = context != null && context.AttackerWins();

		foreach (TroopAttackBehaviour troopBehaviour in releasedTroops.ToArray())
		{
			if (troopBehaviour != null)
			{
				troopBehaviour.AnimateVictory(attackerWins);
			}
		}
		foreach (TroopAttackBehaviour troopBehaviour in releasedDefenderTroops.ToArray())
		{
			if (troopBehaviour != null)
			{
				troopBehaviour.AnimateVictory(!attackerWins);
			}
		}
	}

	#endregion

	#region Looks and sequences

	public void StartShakingScreen(float duration)
	{
		if (!shaking && duration > 0f)
		{
			this.StartSecureCoroutine(ShakeScreen(duration));
		}
	}

	private IEnumerator ShakeScreen(float duration)
	{
		shaking = true;
		float timeLeft = duration;
		while (timeLeft > 0f)
		{
			Vector3 offset = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), 0f) * 8f * (timeLeft / duration);
			transform.localPosition += offset;
			yield return null;
			transform.localPosition -= offset;
			timeLeft -= Time.deltaTime;
		}
		shaking = false;
	}

	/// <summary>
	/// Keeps the star sequence title centred on the screen horizontally.
	/// </summary>
	public void AlignHorizontalMovingObject(UIPanel movingObject)
	{
		sequenceTitle = movingObject;
		Camera guiCamera = Device.GetCamera(Device.Cameras.Gui);
		if (guiCamera == null || movingObject == null)
		{
			return;
		}
		Vector3 centre = guiCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, guiCamera.nearClipPlane));
		movingObject.transform.position = new Vector3(centre.x, movingObject.transform.position.y, movingObject.transform.position.z);
	}

	/// <summary>
	/// Puts the cinematic bars at the top and bottom edges of the screen.
	/// </summary>
	public void AlignCinematics()
	{
		Camera guiCamera = Device.GetCamera(Device.Cameras.Gui);
		if (guiCamera == null)
		{
			return;
		}
		if (CinematicTopBar != null)
		{
			Vector3 top = guiCamera.ViewportToWorldPoint(new Vector3(0.5f, 1f, guiCamera.nearClipPlane));
			CinematicTopBar.transform.position = new Vector3(top.x, top.y, CinematicTopBar.transform.position.z);
		}
		if (CinematicBottomBar != null)
		{
			Vector3 bottom = guiCamera.ViewportToWorldPoint(new Vector3(0.5f, 0f, guiCamera.nearClipPlane));
			CinematicBottomBar.transform.position = new Vector3(bottom.x, bottom.y, CinematicBottomBar.transform.position.z);
		}
	}

	private UIPanel GetSequenceTitle()
	{
		if (sequenceTitle == null)
		{
			GameObject title = GameObject.Find("Sequence Title");
			if (title != null)
			{
				sequenceTitle = title.GetComponent<UIPanel>();
			}
		}
		return sequenceTitle;
	}

	private IEnumerator ShowSequenceTitle(string text)
	{
		UIPanel title = GetSequenceTitle();
		if (title == null)
		{
			yield break;
		}

		SpriteText label = title.GetComponentInChildren<SpriteText>();
		if (label != null)
		{
			label.Text = text;
		}
		title.BringIn();
		yield return new WaitForSeconds(2f);
		if (title != null)
		{
			title.Dismiss();
		}
	}

	/// <summary>
	/// A star is earned: the star shows on the HUD and the reasons cross the screen.
	/// </summary>
	public IEnumerator StarEarnedSequence(BuildingAttackBehaviour building, string huds)
	{
		AttackUIManager ui = ImportantGameObjectHolder.attackUIManager;
		if (ui != null)
		{
			ui.ShowStar(GameManager.GetBattleContext().GetNumberOfStarsEarned());
		}
		yield return this.StartSecureCoroutine(ShowSequenceTitle(huds));
	}

	/// <summary>
	/// The third star: the battle slows down, the view closes on the last building between the
	/// cinematic bars, then everything comes back.
	/// </summary>
	public IEnumerator StarEarnedSequenceCinematic(BuildingAttackBehaviour building, string huds)
	{
		AttackUIManager ui = ImportantGameObjectHolder.attackUIManager;
		if (ui != null)
		{
			ui.HideHUD();
		}
		if (attackCursor != null)
		{
			attackCursor.ForceHide(true);
		}

		AlignCinematics();
		if (CinematicTopBar != null)
		{
			CinematicTopBar.BringIn();
		}
		if (CinematicBottomBar != null)
		{
			CinematicBottomBar.BringIn();
		}

		Time.timeScale = 0.3f;
		if (building != null)
		{
			yield return this.StartSecureCoroutine(ZoomToPosition(building.transform.localPosition, Vector3.zero, 0.5f));
		}

		if (ui != null)
		{
			ui.ShowStar(GameManager.GetBattleContext().GetNumberOfStarsEarned());
		}
		yield return this.StartSecureCoroutine(ShowSequenceTitle(huds));
		Time.timeScale = 1f;

		if (CinematicTopBar != null)
		{
			CinematicTopBar.Dismiss();
		}
		if (CinematicBottomBar != null)
		{
			CinematicBottomBar.Dismiss();
		}
		if (ui != null && !GameManager.GetBattleContext().isBattleFinished())
		{
			ui.ShowHUD();
		}
		if (attackCursor != null)
		{
			attackCursor.ForceHide(false);
		}
	}

	/// <summary>
	/// The battle is over: the units celebrate or give up, the map stops taking orders, then the
	/// summary screen comes in with the stars earned and the loot.
	/// </summary>
	public IEnumerator StarSummarySequence()
	{
		BattleContext context = GameManager.GetBattleContext();
		tapMode = TapMode.None;
		HideZone();
		HideHerosTarget();
		if (heroPositionTarget != null)
		{
			heroPositionTarget.Hide();
		}
		if (attackCursor != null)
		{
			attackCursor.Hide();
		}

		StartVictoryAnimationForTroops();
		Time.timeScale = 1f;

		AttackUIManager ui = ImportantGameObjectHolder.attackUIManager;
		if (ui != null)
		{
			ui.HideHUD();
		}

		yield return new WaitForSeconds(1.5f);

		if (ui == null || context == null)
		{
			yield break;
		}

		FadeBlackBackground(-1f, 0.6f, 0.2f, -1f, -1f, 1, true, string.Empty);
		ui.SummaryScreen.BringIn();

		int stars = context.GetNumberOfStarsEarned();
		SetSummaryText("Gold", context.TotalLootedGold);
		SetSummaryText("Beer", context.TotalLootedBeer);
		SetSummaryText("Nectar", context.TotalLootedNectar);
		SetSummaryText("Crowns", context.isMission ? 0 : context.GetAttackerTotalCrownsWon());

		for (int i = 1; i <= stars; ++i)
		{
			yield return new WaitForSeconds(0.4f);
			ui.ShowStar(i);
		}
	}

	private void SetSummaryText(string childName, int value)
	{
		Transform child = ImportantGameObjectHolder.attackUIManager.SummaryScreen.transform.FindChild(childName);
		if (child != null && child.GetComponent<SpriteText>() != null)
		{
			child.GetComponent<SpriteText>().Text = value.ToString();
		}
	}

	#endregion

	void OnDestroy()
	{
		Time.timeScale = 1f;

		foreach (BuildingAttackBehaviour building in buildingsList)
		{
			if (building != null)
			{
				Destroy(building.gameObject);
			}
		}
		buildingsList.Clear();

		foreach (TroopAttackBehaviour troopBehaviour in releasedTroops.ToArray())
		{
			if (troopBehaviour != null)
			{
				Destroy(troopBehaviour.gameObject);
			}
		}
		foreach (TroopAttackBehaviour troopBehaviour in releasedDefenderTroops.ToArray())
		{
			if (troopBehaviour != null)
			{
				Destroy(troopBehaviour.gameObject);
			}
		}
		releasedTroops.Clear();
		releasedDefenderTroops.Clear();
		eggs.Clear();
		graves.Clear();
		deadTroopsPosition.Clear();
		activeRadiationZones.Clear();

		releasedHeroBehaviour = null;
		releasedHero = null;
		specialAttackBehaviour = null;

		ImportantGameObjectHolder.attackMapManager = null;
		base.OnDestroy();
	}
}
