/*
 * Runs one defender building during an attack battle. Init links it to the map manager and the
 * building model, sizes the per-turret arrays, sets up visuals, health bar and boosts, and
 * subscribes to the building's loot and damage events. Each FixedUpdate, a building with a
 * shooting range steps every turret through a cycle: find a target through the battle context's
 * area query, rotate the turret sprite toward it, then fire. Guild houses and bunkers release
 * stored troops instead. Update blends the turret frames between orientations. Attacks run as
 * coroutines that count fixed frames and recheck `building`, because CleanupBuilding sets it to
 * null; BattleExit stops them all.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SOLNOZO.Model;

public class BuildingAttackBehaviour : BuildingBehaviour
{
	/**
	 *	Attributes
	 */
	private AttackMapManager mapManager;
	/// <summary>
	/// Created in Init only for attackable buildings and left null otherwise, so every use checks
	/// it first.
	/// </summary>
	private HealthBar		lifeBar;
	/// <summary>
	/// Created only for towers; Init places it relative to lifeBar, so a tower is expected to also
	/// be attackable.
	/// </summary>
	private AbilityMarker	abilityMarker;
	
	/// <summary>
	/// Overwritten in Init with the stats' target count; every per-turret array below is sized from
	/// it, and index i always means the same turret sprite across them.
	/// </summary>
	private short targetsCount = 1;
	/// <summary>
	/// One target slot per turret; a null slot makes FixedUpdate search for a new target on that
	/// turret's next tick.
	/// </summary>
	private Troop[] targets;

	/// <summary>
	/// Screen position captured once in Init; every range oval and distance in this class is
	/// measured from it, not from the transform.
	/// </summary>
	private Vector3 buildingPosition;
	/// <summary>
	/// Orientation frame (0 to 47) each turret currently shows; RotateTowardTarget moves it one
	/// step at a time around the 48-step ring.
	/// </summary>
	private int[] currentOrientations;
	/// <summary>
	/// Orientation each turret should reach, written by SetTargetOrientation; FixedUpdate fires
	/// only once current equals target.
	/// </summary>
	protected int[] targetOrientations;
	/// <summary>
	/// Battle frame of each turret's last shot; AttackTarget compares the frames elapsed since then
	/// with the building's shooting speed.
	/// </summary>
	private int[] lastShootingFrames;
	/// <summary>
	/// Set by CheckForStarEarned when the third star is earned; TriggerExplosion reads it after one
	/// fixed frame and then holds the explosion for 600 ms worth of frames.
	/// </summary>
	private bool delayBuildingExplosion = false;
	private bool isDefensive;
	/// <summary>
	/// Also true for the hel tower, which both releases troops and attacks.
	/// </summary>
	private bool isGuildHouseOrBunker;
	/// <summary>
	/// False for guild houses and bunkers, true for everything else including the hel tower.
	/// </summary>
	private bool isAbleToAttack;
	private bool isIceTrap;
	/// <summary>
	/// Set by FreezeTower; while true FixedUpdate skips the whole targeting loop and the invisible
	/// tower's fire loop ends.
	/// </summary>
	protected bool isTowerFrozen;
	/// <summary>
	/// Vertical offset from the building position to the aiming pivot, used by
	/// SetTargetOrientation, FireBullet and the invisible tower's hit test.
	/// </summary>
	public int heightOfAngle;
	/// <summary>
	/// Horizontal offset of the same aiming pivot; chosen per building type in Init.
	/// </summary>
	public int deltaXOfAngle;
	/// <summary>
	/// Once a trap or the hero trap triggers, this stays true and FixedUpdate stops normal
	/// targeting; only the hero trap's dormant path sets it back to false.
	/// </summary>
	private bool trapIsDisplayed = false;
	
	/// <summary>
	/// Shared gate: the invisible tower sets it after its opening animation and clears it while
	/// firing, and guild buildings set it after the doors open and clear it for a delay after each
	/// release.
	/// </summary>
	private bool canPerformActions = false;
	/// <summary>
	/// Set when the invisible tower or guild doors start opening and not cleared afterwards in this
	/// class, so each opening sequence starts once.
	/// </summary>
	private bool playingOpeningAnimation = false;
	
	/// <summary>
	/// Rebuilt from scratch on every DetermineTargetToReleaseTroops call; holds the attacking
	/// troops considered in range.
	/// </summary>
	public List<TroopAttackBehaviour> attackerTroopsInRange = new List<TroopAttackBehaviour>();
	/// <summary>
	/// Subset of attackerTroopsInRange holding only the non-flying troops.
	/// </summary>
	public List<TroopAttackBehaviour> attackerGroundTroopsInRange = new List<TroopAttackBehaviour>();
	/// <summary>
	/// Behaviours of defender troops this building has released; ReleaseGuildUnits adds and
	/// reactivates them and FreeTroop removes them.
	/// </summary>
	public List<TroopAttackBehaviour> releasedGuildTroops = new List<TroopAttackBehaviour>();
	/// <summary>
	/// Copied from buildingPosition in Init for guild houses, bunkers and hel towers; centre of the
	/// oval that triggers troop release.
	/// </summary>
	private Vector3 guildBuildingPosition;
	/// <summary>
	/// Shooting range reused as the radius that triggers troop release.
	/// </summary>
	private int guildBuildingTriggerRange;

	private int[] m_prevOrientations;			// Previous Orientation for each turret sprite
	/// <summary>
	/// Seconds since each turret's last rotation step; RotateToTargetSmooth uses it to interpolate
	/// the displayed frame.
	/// </summary>
	private float[] m_orientaionBlendTimes;
	private bool[] m_shouldRotates;				// Does any turret sprite need to rotate?	

	/// <summary>
	/// Child sprites tinted by FreezeTower, gathered on its first call and reused afterwards.
	/// </summary>
	private PackedSprite[] childrenSprites;
	private bool childrenSpritesAssigned = false;

	/// <summary>
	/// Last battle frame on which targeting ran; DetermineTarget pushes it one second of frames
	/// into the future when it finds nothing, which throttles searches for most towers.
	/// </summary>
	private int determineTargetFrameCalled = 0;
	private Transform cachedTransform;
	/// <summary>
	/// Cached building.Effects, taken once a battle context exists and its replay has not finished.
	/// </summary>
	private BuildingEffectManager effects = null;
	/// <summary>
	/// Set by BattleExit to stop both update loops; OnEnable clears it.
	/// </summary>
	private bool stopUpdate;

	/**
	 *	Public Methods
	 */
	public void Awake()
	{
		// Cached here so Init, which reads cachedTransform, always runs after it is set.
		cachedTransform = transform;
	}

	/// <summary>
	/// Must be called once after instantiation, before the update loops do useful work: until then
	/// `building` and the per-turret arrays are unset.
	/// </summary>
	public void Init(AttackMapManager mapManager, Building building, bool isPlaceholder)
	{
		this.mapManager  = mapManager;
		this.building    = building;
		this.isPlaceholder = isPlaceholder;

		// Attacking target
		targetsCount = building.stats.GetTargetsCount();
		targets = new Troop[targetsCount];
		currentOrientations = new int[targetsCount];
		targetOrientations  = new int[targetsCount];
		lastShootingFrames  = new int[targetsCount];
		m_prevOrientations = new int[targetsCount];
		m_orientaionBlendTimes = new float[targetsCount];
		m_shouldRotates = new bool[targetsCount];
		for (int i = 0; i < targetsCount; ++i)
		{
			// Each turret starts on a different frame: turret 0 on frame 0, turret 1 on frame 1,
			// and so on, while every target orientation starts at 0.
			currentOrientations [i] = i;
			targetOrientations [i] = 0;
			m_prevOrientations [i] = 0;
			m_orientaionBlendTimes [i] = 0;
			m_shouldRotates [i] = false;
		}

		buildingPosition = building.GetScreenPosition();
		
		ReinitEffects();


		// Kept so AnimateSorceressTowerAttack can later find the building's own child by this
		// name.
		prefabName = gameObject.name;
		// Only buildings with a positive shooting range enter the targeting branch of FixedUpdate.
		isDefensive = building.GetShootingRange() > 0;
		isGuildHouseOrBunker = building.IsGuildHouse() || building.IsBunker() || building.GetType() == BuildingStats.TYPE_HEL_TOWER;
		isAbleToAttack = !isGuildHouseOrBunker || building.GetType() == BuildingStats.TYPE_HEL_TOWER;
		isIceTrap = (building.GetType() == BuildingStats.TYPE_TRAP_ICE);
		
		// When the battle heals buildings on start, the dead-building check at the end of Init is
		// skipped.
		if (GameManager.GetBattleContext().healDamagedBuildingsOnStart)
			building.RepairDamages(1);
		
		// Loot events are only observed outside replays, so replays never show the loot pickup
		// animation.
		if (GameManager.GetBattleContext() != null && !GameManager.GetBattleContext().isReplay)
			building.LootStolenEvent += OnLootStolen;
		// Removed again in CleanupBuilding, which runs when the building is destroyed and in
		// OnDestroy.
		building.DamageReceivedEvent += OnDamageReceived;
		
		// Edge-placed buildings swap to a direction-specific prefab; the child holding the level
		// sprite is picked by building kind and moved up to this object's parent before its level
		// visual is set.
		if (building.IsPlacedOnEdge())
		{
			hasMultiDirectionSprite = true;
			
			// Fences
			GameObject go = AdaptSpriteDirection(GetBuildingPrefabObject(), building.GetMapPosition());
			if (go != null)
			{
				Transform levelTransform;
				if (building.IsTroopGatherer())
				{
					levelTransform = go.transform.FindChild("Boat");
				}
				else if (building.IsLokisSon())
				{
					levelTransform = go.transform.FindChild("SelectShadow/Dragon");
				}
				else
				{
					levelTransform = go.transform.FindChild("SelectShadow/Building");
				}
				levelTransform.parent = cachedTransform.parent;
				
				AdaptVisualBasedOnLevelAndQuantity(levelTransform.GetComponent<PackedSprite>(), building, building.GetLevel());
			}
		}		
		
		Transform grass = cachedTransform.FindChild("Grass");
		if (grass != null)
		{
			// While the building is busy, the scaffold shows the last frame of its first
			// animation; otherwise the scaffold object is turned off.
			if (building.IsUpgradingOrBuildingOrDeletingOrTrainingHero())
			{
				if (building.IsUsingScaffold() && grass != null)
				{
					PackedSprite sprite = grass.transform.FindChild("Scaffold").GetComponent<PackedSprite>();
					
					sprite.SetFrame (0,sprite.animations[0].GetFrameCount() - 1);
					sprite.enabled = true;
					sprite.Hide (false);
				
					// Displays the scaffold on top of the building
					sprite.transform.localPosition = new Vector3(sprite.transform.localPosition.x, sprite.transform.localPosition.y, cachedTransform.localPosition.z - 0.011f);
				}
			}
			else
			{
				grass.FindChild("Scaffold").gameObject.SetActive(false);
			}

			// The invisible tower hides its grass patch so nothing marks its position.
			if (building.IsInvisibleTower())
			{
				grass.GetComponent<PackedSprite>().Hide(true);
			}
		}
		
		InitVisuals();
		
		if (building.IsWall())
			AdaptWallDirection(GameManager.GetBattleContext().Defender.map, building.GetMapPosition());
		else
			AdaptVisualBasedOnLevelAndQuantity();

		// Aiming pivot per type: cannons use (1, 40), invisible towers (1, 30), all others (30,
		// 60) as (deltaX, height).
		deltaXOfAngle = building.GetType() != BuildingStats.TYPE_CANON && building.GetType () != BuildingStats.TYPE_CANON_TUTORIAL && !building.IsInvisibleTower() ? 30 : 1;
		heightOfAngle = building.GetType() != BuildingStats.TYPE_CANON && building.GetType () != BuildingStats.TYPE_CANON_TUTORIAL ? (!building.IsInvisibleTower() ? 60 : 30) : 40;
		
		// Guild houses, bunkers and hel towers keep their own copies of the position and range for
		// the release trigger.
		if (isGuildHouseOrBunker)
		{
			guildBuildingPosition = buildingPosition;
			guildBuildingTriggerRange = building.GetShootingRange();
		}
		
		for (int i = 0; i < targetsCount; ++i) 
		{
			// Seeding with minus the speed lets the first shot happen as soon as the frame number
			// is positive; with speed 30, frame 1 gives 1 - (-30) = 31 > 30.
			lastShootingFrames [i] = -building.GetShootingSpeed();
		}
		
		
		// The bar is parented to the building, raised 100 units (70 for walls), started hidden,
		// and only shown by UpdateHealthBar once HP drops below max.
		if (building.IsAttackable() && lifeBar == null)
		{
			GameObject go = Instantiate(mapManager.LifebarPrefab, new Vector3(0, 0, 0), new Quaternion(0, 0, 0, 0)) as GameObject;
			lifeBar = go.GetComponent<HealthBar>();
			lifeBar.transform.parent = cachedTransform;
			lifeBar.transform.localPosition = new Vector3(0, (!building.IsWall() ? 100 : 70), -1.51f);
			lifeBar.gameObject.SetActive(false);
			lifeBar.MaximumValue = building.GetMaxHP();
		}

		if (building.IsTower())
		{
			// The marker sits 0.5 in front of the health bar and shows each ability activation
			// through the building's event.
			GameObject go = Instantiate (mapManager.AbilityMarkerPrefab) as GameObject;
			abilityMarker = go.GetComponent<AbilityMarker>();
			abilityMarker.transform.parent = transform;
			Vector3 v = lifeBar.transform.localPosition;
			abilityMarker.transform.localPosition = new Vector3(v.x, v.y, v.z - 0.5f);
			building.AbilityActivatedEvent += abilityMarker.ShowAbility;
		}

		// Guild battle difficulty 1 activates the hard boost and any higher value the master
		// boost; both multipliers are written first so whichever boost is activated has its value.
		if (building.IsTower() && GameManager.GetBattleContext().guildBattleDifficulty > 0)
		{
			building.GetBoostManager().GuildFightHardShootingDamage =  WorldStats.GetInstance().GetGuildWarsStats().GetDifficultyTowerDamageMod(1);
			building.GetBoostManager().GuildFightMasterShootingDamage = WorldStats.GetInstance().GetGuildWarsStats().GetDifficultyTowerDamageMod(2);
			
			if (GameManager.GetBattleContext().guildBattleDifficulty == 1)
				building.GetBoostManager().Activate(Building.BoostType.GuildFightHard);
			else
				building.GetBoostManager().Activate(Building.BoostType.GuildFightMaster);
		}
		else if (building.IsTower() && GameManager.GetBattleContext().isGuildQuestMap)
		{
			// Guild quest maps instead scale tower damage by the quest multiplier; this branch
			// only runs when there is no guild battle difficulty.
			building.GetBoostManager().GuildQuestShootingDamage = (float)GameManager.GetBattleContext().guildQuestBuildingDamageMultipiler;
			building.GetBoostManager().Activate(Building.BoostType.GuildQuestDamage);
		}

		// Activate effect
		if (building.HasEffectManager())
			building.InstantiateEffectManager();
	
		// A building that starts this battle with no HP is removed from pathfinding and cleaned up
		// immediately; a living one shows its bar if already damaged.
		if (!GameManager.GetBattleContext().healDamagedBuildingsOnStart)
		{
			if (!building.IsAlive())
				DestroyBuilding();
			else
				UpdateHealthBar();
		}
	}
	
	/// <summary>
	/// Reapplies the base visuals and then this class's sprite, animation and orientation setup.
	/// </summary>
	public void ReinitVisuals()
	{
		base.ReinitVisuals();
		InitVisuals();
	}	
	
	/// <summary>
	/// Looks up missing turret sprites named "Animation", "Animation2", "Animation3" and so on,
	/// starting after those already in the list. With targetsCount 2 and an empty list it tries
	/// "Animation" then "Animation2". Children that are not found are not added, so the list can be
	/// shorter than targetsCount; every user checks Count before indexing.
	/// </summary>
	private void InitAnimation()
	{
		Transform animationChild;
		// If we only have one animation, just get the main Animation
		// if we still don't have a specified Animation, then just leave it at 0
		for (int i = animationPackedSprites.Count; i < targetsCount; ++i)
		{
			animationChild = GetBuildingPrefabObject().transform.Find("Animation" + ((i == 0)?string.Empty:(i + 1).ToString() ));

			if (animationChild != null)
			{
				animationPackedSprites.Add(animationChild.GetComponent<PackedSprite>());
			}
		}
	}
	
	private void InitVisuals()
	{
		// The cow trap's sprite sits deeper in its hierarchy, so it is searched among the children
		// instead of on the named child itself.
		if (building.IsCowTrap())
		{
			packedSprite = cachedTransform.FindChild(this.gameObject.name).GetComponentInChildren<PackedSprite>();
		}
		else
		{
			packedSprite = cachedTransform.FindChild(this.gameObject.name).GetComponent<PackedSprite>();
		}
		
		// The prefab's particle generator is stopped so it emits nothing until FireBullet or
		// GenerateParticleCloud asks for a cloud.
		ParticleGenerator partGenerator = GetBuildingPrefabObject().GetComponent<ParticleGenerator>();
		if (partGenerator != null)
			partGenerator.Stop();
		
		InitAnimation();
	
		if (building.IsWall())
			AdaptWallDirection(GameManager.GetBattleContext().Defender.map, building.GetMapPosition());
		else
			AdaptVisualBasedOnLevelAndQuantity();
		
		// Guild houses above level 1 show the bridge animation for their level (index level - 1)
		// held on its last frame.
		if (building.IsGuildHouse() && building.GetLevel() > 1)
		{
			Transform temp = GetBuildingPrefabObject().transform.Find("SelectShadow/Bridge");
			if (temp != null)
				temp.GetComponent<PackedSprite>().SetFrame(building.GetLevel() - 1, temp.GetComponent<PackedSprite>().GetCurAnim().GetFrameCount() - 1);
		}

		// An idle invisible tower hides its whole prefab until ShowInvisibleTower reveals it; a
		// busy one is flagged active instead. Its first turret is fixed on orientation 42.
		if (building.IsInvisibleTower())
		{
			if (!building.IsUpgradingOrBuildingOrDeletingOrTrainingHero())
				GetBuildingPrefabObject().SetActive(false);
			else
				building.isActive = true;
			
			targetOrientations[0] = currentOrientations[0] = 42;
		}

		// Shows each turret's starting orientation as a frame of animation 0; the i < targetsCount
		// guard skips any extra sprites.
		for (int i = 0; i < animationPackedSprites.Count; ++i)
		{
			if (animationPackedSprites[i] != null && i < targetsCount)
			{
				animationPackedSprites[i].SetFrame(0, currentOrientations[i]);
			}
		}
	}
	
	private void FixedUpdate()
	{
		if (stopUpdate) {
			return;
		}
		
		BattleContext battleContext = GameManager.GetBattleContext();
		// Effects are ticked every fixed frame while the building is alive, whether or not it can
		// attack, tinting its sprite and health bar border.
		if (building != null && building.IsAlive() && building.Effects != null) {
			if (effects == null) {
				if (battleContext == null || battleContext.IsReplayFinished()) {
					return;
				}
				effects = building.Effects;
			}
			
			if (effects != null) {
				int frameNumber = battleContext.frameNumber;
				effects.CheckedInFixedUpdate(frameNumber);
				if (lifeBar != null) {
					effects.UpdateLifeBarBorder(lifeBar, frameNumber);
				}
				
				effects.RecolorSprite(packedSprite, frameNumber);
			}
		}
		
		if (isDefensive && building != null)
		{
			// A trap whose lives count has dropped below zero does nothing further.
			if (building.IsTrap() && building.lives.Get() < 0)
				return;
			
			if (battleContext == null || battleContext.IsReplayFinished())
				return;
			
			// Runs once per battle frame at most. After a failed search DetermineTarget pushes the
			// counter about a second ahead, so ordinary towers wait that long before searching
			// again. Traps, invisible towers and shockwave towers skip this throttle.
			if (determineTargetFrameCalled >= battleContext.frameNumber && !building.IsTrap() && building.GetType() != BuildingStats.TYPE_INVISIBLE_TOWER && building.GetType () != BuildingStats.TYPE_SHOCKWAVE_TOWER)
				return;
			
			determineTargetFrameCalled = battleContext.frameNumber;
			// Before a trap triggers, normal targeting runs; once triggered, only the ice trap
			// keeps acting, freezing troops in range every tick.
			if (!trapIsDisplayed)
			{
				// Guild buildings check for attackers to release troops against, but not while
				// being built, upgraded or deleted.
				if (isGuildHouseOrBunker && building.IsAlive() && !building.IsUpgradingOrBuildingOrDeletingOrTrainingHero())
				{
					DetermineTargetToReleaseTroops(false);
				}
				
				// Per-turret state machine: no target means search; a turret sprite that is not
				// yet facing its target rotates one step; otherwise the turret attacks. Turrets
				// without a sprite skip rotation and attack straight away.
				if (isAbleToAttack && building.hp.Get() > 0 && !building.IsUpgradingOrBuildingOrDeletingOrTrainingHero() && !isTowerFrozen)
				{
					for (int i = 0; i < targetsCount; ++i) 
					{
						if (GetTarget (i) == null)
						{
							DetermineTarget(i);
						}
						else if (animationPackedSprites.Count > i && animationPackedSprites[i] != null && currentOrientations[i] != targetOrientations[i])
						{
							RotateTowardTarget(i);
						}
						else
						{
							AttackTarget(i);
						}
					}
					
					// Hook for subclasses, called only on ticks where this building is allowed to
					// attack.
					TowerSpecialBehaviourUpdate();
				}
			}
			else if (isIceTrap && building.IsAlive())
			{
				DetermineTargetToFreeze();
			}
		}
		else
		{
			// Buildings without a shooting range that have released troops only refresh the
			// in-range lists and never release more from here.
			if (releasedGuildTroops.Count > 0)
				DetermineTargetToReleaseTroops(true);
		}
	}
	
	void Update()
	{
		if (stopUpdate) {
			return;
		}
		
		// If the building was cleaned up while frozen, the tint is reset to white once and the
		// cache is dropped.
		if (building == null && childrenSpritesAssigned)
		{
			packedSprite.Color = new Color (1, 1, 1, packedSprite.color.a);
			foreach (PackedSprite s in childrenSprites)
				s.Color = new Color (1, 1, 1, s.color.a);
			
			childrenSpritesAssigned = false;
		}
		
		// Runs every rendered frame so turret sprites blend smoothly between the steps made in
		// FixedUpdate.
		for (int i = 0; i < targetsCount; ++i) 
		{
			RotateToTargetSmooth(i);
		}
	}
	
	IEnumerator TriggerExplosion()
	{
		// Read before the first wait because DestroyBuilding, which runs right after this
		// coroutine starts, clears `building` through CleanupBuilding.
		bool isTownhall = building.IsTownhall();
		
		// Let the star check run before deciding on the delay
		yield return YieldExtension.WaitForFixedUpdateOnce;
		
		// Wait 0.6 seconds if any hud star was just earned
		if (delayBuildingExplosion)
		{
			// Holds the explosion for 600 ms worth of fixed frames when the third star just
			// triggered the star cinematic.
			for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_600MS; ++i)
			{
				yield return YieldExtension.WaitForFixedUpdateOnce;
			}
		}

		// Trigger explosion
		SoundManager.Instance.PlaySound(74);
		// Explosion prefab 0 comes from the shared pool and is placed on the building, with a
		// screen shake.
		ExplosionGenerator explosion = GameManager.Instance.resourceManager.GetObjectFromPool(mapManager.ExplosionPrefab[0].name, mapManager.ExplosionPrefab[0], mapManager.transform).GetComponent<ExplosionGenerator>();
		explosion.transform.localPosition = cachedTransform.localPosition;
		mapManager.StartShakingScreen(1.2f);
		
		// A townhall on a Viking map gets an explosion 1.5 times wider and taller.
		if (isTownhall && (GameManager.GetBattleContext().Defender.mapType == MapType.Viking))
			explosion.transform.localScale = new Vector3(explosion.transform.localScale.x * 1.5f, explosion.transform.localScale.y * 1.5f, 1);

		for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_100MS; ++i)
		{
			yield return YieldExtension.WaitForFixedUpdateOnce;
		}
		// The explosion fires 100 ms after it is placed, then the building sprite is hidden and
		// the ground shows burn marks.
		explosion.Explode(WorldStats.ScreenToWorld(cachedTransform.localPosition));

		if (packedSprite != null)
			packedSprite.Hide(true);
		
		ShowBurnOnGrass();
	}
	
	/// <summary>
	/// Turns off every direct child except "Grass"; inside Grass it turns off the scaffold and
	/// shows the "Explosion" sprite on a random frame. The frame is (r * 6 + 1) % 6 truncated,
	/// always 0 to 5: r = 0.5 gives 4 and r = 0.9 gives 6.4 % 6, which truncates to 0.
	/// </summary>
	public void ShowBurnOnGrass()
	{
		for (int i = 0; i < cachedTransform.childCount; ++i)
		{
			GameObject child = cachedTransform.GetChild(i).gameObject;
			if (child == null)
				break;
			else if (child.name == "Grass")
			{
				Transform explosionObject = child.transform.FindChild("Scaffold");
				if (explosionObject != null)
					explosionObject.gameObject.SetActive(false);
				
				PackedSprite explosionSprite = child.transform.FindChild("Explosion").GetComponent<PackedSprite>();
				if (explosionSprite != null)
				{
					explosionSprite.Hide(false);
					explosionSprite.hideAtStart = false;

					explosionSprite.SetFrame(0, (int)(((UnityEngine.Random.value * 6) + 1) % 6));
				}
				else
					child.SetActive(false);
			}
			else
				child.SetActive(false);
		}
	}
	
	/// <summary>
	/// Null-safe only while the arrays are unset; after Init, i must be below targetsCount.
	/// </summary>
	public Troop GetTarget (int i) { return targets == null ? null : targets [i]; }
	public void SetTarget (int i, Troop troop) { if (targets != null) targets [i] = troop; }
	public void ClearTarget (int i) { if (targets != null) targets [i] = null; }

	/// <summary>
	/// Keeps turrets from picking the same troop. The loop bound comes from the stats, which is the
	/// same value Init used to size targets.
	/// </summary>
	public bool IsTroopInTargets (Troop troop) 
	{
		for (int i = 0; i < building.stats.GetTargetsCount(); ++i)
		{
			if (targets [i] == troop)
				return true;
		}
		return false;
	}


	
	/**
	 *	Private Methods
	 */
	private Vector3 GetTargetPosition (int i) { return targets == null || targets.Length <= i ? Vector3.zero : building.GetType() == BuildingStats.TYPE_SHEEP_CANON && targets[i].isFalling ? targets[i].landingPosition : targets[i].screenPosition; }
	
	/**
	 * Using the radius and position of the building, determine the position of the enemy Troop closest to the building but outside of the clipped range of the structure
	 */
	private void DetermineTarget(int index)
	{
		if (isDefensive)
		{
			int buildingShootingRange = building.GetShootingRange();
			int buildingMinShootingRange = building.GetMinShootingRange();
			bool buildingIsInvisibleTower = building.IsInvisibleTower();
			
			// With active radiation zones, Loki's lens prefers targets away from existing zones
			// instead of the closest ones.
			bool lookForRadiationFreeTarget = building.GetType () == BuildingStats.TYPE_LOKIS_LENS && mapManager.GetActiveRadiationZones().Count > 0;
			
			BuildingStats.TargetType buildingTargetType = building.GetTargetType();
			
			// Damage range times 66, squared: a damage range of 2 gives 132 and then 17424. Only
			// compared against the radiation distance below.
			float damageRangeDiameterSquared = building.GetDamageRange() * 66;
			damageRangeDiameterSquared *= damageRangeDiameterSquared;
			
			// Query centre is the building's map position plus half its footprint, using integer
			// halving: a 3x3 building at (10,10) queries around (11,11).
			Point centerOfTarget = new Point(building.GetMapPosition());
			centerOfTarget.X += building.GetWidth() >> 1;
			centerOfTarget.Y += building.GetHeight() >> 1;
				
			Troop fallbackTarget = null;
			float bestTargetDistance = -1;
			GameManager.GetBattleContext().DetermineTarget(buildingShootingRange, centerOfTarget, false, (troopsStack, troppStackLengths, troopStackCount) =>
			   {
					for (int i = 0; i < troopStackCount; ++i)
					{
						if (i < troopsStack.Length)
						{
							Troop[] troops = troopsStack[i];
						
							for (int j = 0; j < troppStackLengths[i]; ++j)
							{
								if (j >= troops.Length)
									break;
								
								Troop attackable = troops[j];

								// Skips dead and invisible troops and troops another turret
								// already targets.
								if (attackable != null && attackable.hp > 0 && !attackable.Effects.IsActive(TroopEffectType.Invisible) && !IsTroopInTargets(attackable)) 
								{
									bool attackableIsHero = attackable is Hero;
									// Falling troops are judged by where they will land.
									Vector3 aPos = (!attackable.isFalling ? attackable.screenPosition : attackable.landingPosition);

									if (buildingTargetType.CanTarget(attackable, attackableIsHero) &&
									    WorldStats.IsInScreenOval(buildingPosition.x, buildingPosition.y, buildingShootingRange, aPos.x, aPos.y))
									{
										// A minimum range makes the area a ring: the troop must be
										// inside the outer oval and outside the inner one.
										if (buildingMinShootingRange == 0 || !WorldStats.IsInScreenOval(buildingPosition.x, buildingPosition.y, buildingMinShootingRange, aPos.x, aPos.y))
										{
											// The first valid troop makes the hidden invisible
											// tower start opening; until that animation sets
											// canPerformActions, the callback returns true without
											// choosing anything.
											if (buildingIsInvisibleTower)
											{
												// Play Claw open transition animation
												if (!playingOpeningAnimation)
													ShowInvisibleTower(true);
												
												// Return early if the invisible tower is not ready to attack yet
												if (!canPerformActions)
													return true;
											}

											float distanceSquared = 0;
											if (lookForRadiationFreeTarget)
											{
												distanceSquared = mapManager.GetDistanceFromClosestRadiationZone(aPos);
											}
											else
											{
												// The vertical difference is scaled down before
												// squaring, so candidates are ranked by a flattened
												// distance rather than plain screen distance.
												float dx = buildingPosition.x - aPos.x;
												float dy = (buildingPosition.y - aPos.y) * 0.6969697f;
												distanceSquared = dx * dx + dy * dy;
											}

											bool replaceHunterWithHog = false;
											// The invisible tower prioritises TROOP_TYPE_PIG_TANK:
											// while it holds one, other types are skipped, and a
											// new one replaces any other type regardless of
											// distance.
											if (buildingIsInvisibleTower && GetTarget(index) != null)
											{
												if (GetTarget (index).GetType() == TroopStats.TROOP_TYPE_PIG_TANK && attackable.type != TroopStats.TROOP_TYPE_PIG_TANK) continue;
												if (GetTarget (index).GetType() != TroopStats.TROOP_TYPE_PIG_TANK && attackable.type == TroopStats.TROOP_TYPE_PIG_TANK) replaceHunterWithHog = true;
											}
											
											// The first accepted candidate is always taken; later
											// ones must be strictly nearer (or strictly farther
											// from radiation for the lens) unless they are a
											// priority replacement. Example: distances 400 then
											// 100: 400 is taken first, then 100 replaces it.
											if (GetTarget (index) != null || fallbackTarget != null)
											{
												if (!(lookForRadiationFreeTarget ? distanceSquared > bestTargetDistance : distanceSquared < bestTargetDistance) && !replaceHunterWithHog)
													continue;
											}
											
											// For the lens, troops whose value falls below the
											// damage-range square only become the fallback;
											// bestTargetDistance is updated either way, so later
											// troops must still beat it.
											if (!lookForRadiationFreeTarget || distanceSquared >= damageRangeDiameterSquared) {
												SetTarget (index, attackable);
											} else {
												fallbackTarget = attackable;
											}
											bestTargetDistance = distanceSquared;
										}
									}
								}
							}
						}
					}
					return GetTarget (index) != null;
			   });

			// A multi-turret building whose search failed shares another turret's living target if
			// it is still inside the firing ring.
			if (targetsCount > 1 && GetTarget(index) == null)
			{
				for (int i = 0; i < targetsCount; ++i)
				{
					Troop attackable = GetTarget(i);
					if (attackable == null)
						continue;

					if (attackable.hp > 0 &&
					    WorldStats.IsInScreenOval(buildingPosition.x, buildingPosition.y, buildingShootingRange, attackable.screenPosition.x, attackable.screenPosition.y))
					{
						if (buildingMinShootingRange == 0 || !WorldStats.IsInScreenOval(buildingPosition.x, buildingPosition.y, buildingMinShootingRange, attackable.screenPosition.x, attackable.screenPosition.y))
						{
							SetTarget(index, attackable);
							break;
						}
					}
				}
			}
			
			// The lens uses a troop near radiation only when nothing better was found.
			if (GetTarget(index) == null && fallbackTarget != null) {
				SetTarget(index, fallbackTarget);
			}
		}

		if (GetTarget (index) != null)
		{
			SetTargetOrientation(index);
		}
		else
		{
			// No target: the throttle in FixedUpdate now skips about one second of searches for
			// this building.
			determineTargetFrameCalled += WorldStats.FRAME_NUMBER_FOR_1000MS;
		}
	}
	
	/// <summary>
	/// Started by DetermineTarget the first time a troop enters the invisible tower's range.
	/// </summary>
	public void ShowInvisibleTower(bool refreshBoost)
	{
		this.StartSecureCoroutine(ShowInvisibleTowerCoroutine(refreshBoost));
	}
	
	/// <summary>
	/// Reveals the invisible tower. It flags the building active, refreshes boosts if asked, and
	/// clears the defender's grid and building caches. It plays the appear animation over the
	/// hidden sprites, restores them after 400 ms at the current orientation, and after 200 ms more
	/// enables attacks. The null checks after each wait cover the building being cleaned up
	/// meanwhile.
	/// </summary>
	IEnumerator ShowInvisibleTowerCoroutine(bool refreshBoost)
	{
		if (building != null)
			building.isActive = true;
		
		if (mapManager != null)
		{
			if (refreshBoost)
				mapManager.UpdateBoostEffects();
		}
		
		if (GameManager.GetBattleContext() != null)
		{
			GameManager.GetBattleContext().Defender.ClearGridCache();
			GameManager.GetBattleContext().Defender.ClearBuildingsCache();
		}
		
		playingOpeningAnimation = true;
		
		// Play Claw open transition animation
		GetBuildingPrefabObject().SetActive(true);
		GetBuildingPrefabObject().GetComponent<PackedSprite>().Hide(true);
		PackedSprite anim = GetBuildingPrefabObject().transform.FindChild("Animation").GetComponent<PackedSprite>();
		anim.Hide(true);
		PackedSprite appear = GetBuildingPrefabObject().transform.FindChild("Appear").GetComponent<PackedSprite>();
		appear.Hide(false);
		appear.PlayAnim(0);
		SoundManager.Instance.PlaySound(127);
		
		for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_400MS; ++i)
		{
			yield return YieldExtension.WaitForFixedUpdateOnce;
		}
		
		if (building == null) 
			yield break;
		
		// Bring back main sprite
		GetBuildingPrefabObject().GetComponent<PackedSprite>().Hide(false);
		anim.Hide(false);
		anim.SetFrame(0, currentOrientations[0]);
		
		for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_200MS; ++i)
		{
			yield return YieldExtension.WaitForFixedUpdateOnce;
		}
		
		if (building == null) 
			yield break;
		
		appear.Hide(true);
		canPerformActions = true;
	}
	
	// Determine what targets are in range
	private void DetermineTargetToFreeze()
	{
		GameManager.GetBattleContext().DetermineTarget(building.GetShootingRange(), building.GetMapPosition(), false, (troopsStack, troppStackLengths, troopStackCount) => 
		   {
				for (int i = 0; i < troopStackCount; ++i)
				{
					if (i < troopsStack.Length)
					{
		               Troop[] troops = troopsStack[i];
		
		               for (int j = 0; j < troppStackLengths[i]; ++j)
		               {
							if (j >= troops.Length)
								break;
							
		                  Troop attackable = troops[j];
		                  if (attackable != null && attackable.IsAlive() && attackable.GetType() != TroopStats.TROOP_TYPE_ALVISS && 
		                      !attackable.Effects.IsActive(TroopEffectType.Freeze, GameManager.GetBattleContext().frameNumber) &&
		                      WorldStats.IsInScreenOval(buildingPosition.x, buildingPosition.y, building.GetShootingRange(), attackable.screenPosition.x, attackable.screenPosition.y))
		                  {
		                     attackable.Effects.Activate(TroopEffectType.Freeze, GameManager.GetBattleContext().frameNumber);
		                  }
		               }
					}
				}
				return false;
		  });
	}
	
	/// <summary>
	/// With updateTargetsOnly, it only rebuilds the attacker lists from all living, visible
	/// released troops, with no range check. Otherwise, the first troop inside the trigger oval
	/// starts the doors opening if units are stored or a bunker gets reinforcements. Later passes
	/// release a unit for each troop in range, matched to that troop being airborne or not.
	/// </summary>
	private void DetermineTargetToReleaseTroops(bool updateTargetsOnly)
	{
		// While the doors or claw are still opening, release passes wait for them to finish.
		if (!canPerformActions && !updateTargetsOnly && playingOpeningAnimation)
			return;
		
		attackerTroopsInRange.Clear();
		attackerGroundTroopsInRange.Clear();
		
		List<TroopAttackBehaviour> attackables = mapManager.releasedTroops;
		for (int i = 0, iMax = attackables.Count; i < iMax; ++i)
		{
			Troop attackable = attackables[i].troop;
			
			if (attackable != null && attackable.hp > 0 && !attackable.Effects.IsActive(TroopEffectType.Invisible))
			{
				if (updateTargetsOnly || WorldStats.IsInScreenOval(guildBuildingPosition.x, guildBuildingPosition.y, guildBuildingTriggerRange, attackable.screenPosition.x, attackable.screenPosition.y))
				{
					if (!updateTargetsOnly && !playingOpeningAnimation)
					{
						// Returns at once after starting OpenDoors; OpenDoors sets
						// playingOpeningAnimation, so later passes skip this branch.
						if (building.GetGuildHouseSpaceUsage() > 0 || (building.IsBunker() && GetReinforcments()))
						{
							this.StartSecureCoroutine(OpenDoors());
							return;
						}
					}
					
					attackerTroopsInRange.Add (attackables[i]);
					if (!attackable.isFlying)
					{
						attackerGroundTroopsInRange.Add (attackables[i]);
					}
					
					// A flying attacker asks only for units that can hit air. A successful release
					// blocks further releases for one second of frames.
					if (!updateTargetsOnly && ReleaseGuildUnits(attackable.isFlying))
					{
						canPerformActions = false;
						this.StartSecureCoroutine(AllowUnitsDeployment(WorldStats.FRAME_NUMBER_FOR_1000MS));
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Moves up to this bunker's capacity of troops from the defender's guild house into its
	/// storage; returns false when there is no usable guild house or none were given.
	/// </summary>
	private bool GetReinforcments() 
	{
		Building guildHouse = GameManager.GetBattleContext().Defender.guildHouse;
		if (guildHouse != null && !guildHouse.IsUpgradingOrBuildingOrDeletingOrTrainingHero())
		{
			List<Troop> reinforcements = GameManager.GetBattleContext().Defender.guildHouse.GiveReinforcement(building.GetCapacity());
			if (reinforcements.Count == 0)
				return false;
			
			foreach (Troop t in reinforcements)
				building.StoreGuildTroop(t);
			
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Guild houses play the bridge backwards and the wheel for their level (index level - 1), wait
	/// 1.2 s and reset the wheel; bunkers play their doors for 0.7 s. Setting canPerformActions at
	/// the end unblocks troop release.
	/// </summary>
	private IEnumerator OpenDoors()
	{
		playingOpeningAnimation = true;
		
		if (building.IsGuildHouse())
		{
			GetBuildingPrefabObject().transform.Find("SelectShadow/Bridge").GetComponent<PackedSprite>().PlayAnimInReverse(building.GetLevel() - 1);
			GetBuildingPrefabObject().transform.Find("SelectShadow/Wheel").GetComponent<PackedSprite>().PlayAnim(building.GetLevel() - 1);
			for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_1200MS; ++i)
			{
				yield return YieldExtension.WaitForFixedUpdateOnce;
			}
			GetBuildingPrefabObject().transform.Find("SelectShadow/Wheel").GetComponent<PackedSprite>().SetFrame(building.GetLevel() - 1, 0);
		}
		else
		{
			GetBuildingPrefabObject().transform.Find("SelectShadow/Doors").GetComponent<PackedSprite>().PlayAnim(0);
			for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_700MS; ++i)
			{
				yield return YieldExtension.WaitForFixedUpdateOnce;
			}
		}
		
		canPerformActions = true;
	}
	
	/// <summary>
	/// Re-enables releasing after the given number of fixed frames.
	/// </summary>
	private IEnumerator AllowUnitsDeployment(int frames)
	{
		for (int i = 0; i < frames; ++i)
		{
			yield return YieldExtension.WaitForFixedUpdateOnce;
		}
		canPerformActions = true;
	}
	
	/// <summary>
	/// Screen offset from the building position where released troops appear: left and down for
	/// guild houses, right and down for bunkers.
	/// </summary>
	public Vector3 GetDoorScreenPositionOffset()
	{
		if (building.IsGuildHouse())
			return new Vector3(-30, -20, 0);
		else
			return new Vector3(45, -25, 0);
	}
	
	/// <summary>
	/// Door tile on the map: one up and one left of the building origin for guild houses, two up
	/// for others.
	/// </summary>
	public Point GetDoorPosition()
	{
		Point p = new Point (building.GetMapPosition().X, building.GetMapPosition().Y);
		if (building.IsGuildHouse())
		{
			p.Y = p.Y + 1;
			p.X = p.X - 1;
		}
		else
		{
			p.Y += 2;
		}
		return p;
	}
	
	/// <summary>
	/// Reuses an inactive behaviour from releasedGuildTroops before taking a new troop from
	/// storage. New troops are tried by troop type ids 1 to 40 and appear at the door. Returns true
	/// after releasing exactly one unit, false if nothing matches antiAirOnly.
	/// </summary>
	private bool ReleaseGuildUnits(bool antiAirOnly)
	{
		Vector3 doorPos = buildingPosition;
		doorPos += GetDoorScreenPositionOffset();
		
		foreach (TroopAttackBehaviour tab in releasedGuildTroops)
		{
			if (!tab.gameObject.activeSelf)
			{
				// Guild troops were already added to releasedGuildTroop pool, no need to repeat it
				if (!antiAirOnly || tab.troop.CanAttackFlyingUnits())
				{
					tab.gameObject.SetActive (true);
					tab.troop.Effects.Deactivate(TroopEffectType.Invisible);
					return true;
				}
			}
		}
		
		if (building.GetGuildHouseSpaceUsage() > 0)
		{
			for (int i = 1; i < 41; ++i)
			{
				if (!antiAirOnly || SOLNOZO.Model.WorldStats.GetInstance().GetTroopStats(i).CanAttackFlyingUnits())
				{
					Troop troop = null;
					// Returns on the first stored troop found, so at most one troop of each type
					// is taken per call.
					do
					{
						troop = building.ReleaseGuildTroop(i);
						
						if (troop != null)
						{
							releasedGuildTroops.Add(mapManager.ReleaseDefenderTroop(troop, doorPos, this));
							return true;
						}
						
					} while (troop != null);
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Drops the troop from the reuse pool so ReleaseGuildUnits no longer reactivates it.
	/// </summary>
	public void FreeTroop(TroopAttackBehaviour troopBehaviour)
	{
		releasedGuildTroops.Remove(troopBehaviour);
	}

	/// <summary>
	/// Converts the direction from the aiming pivot to the target into one of 48 frames. Flying
	/// targets are aimed 70 units higher. Adding PI maps atan2 into 0 to 2PI, then into 0 to 48
	/// steps. The result is mirrored and shifted by 12.
	/// </summary>
	private void SetTargetOrientation(int index)
	{
		if (GetTarget(index) == null)
			return;

		int orientation = Mathf.RoundToInt((Mathf.PI +
		                                    Mathf.Atan2(GetTarget(index).screenPosition.y + (!GetTarget(index).IsFlying () ? 0 : 70) - (cachedTransform.localPosition.y + heightOfAngle),
		                                                GetTarget(index).screenPosition.x - cachedTransform.localPosition.x - deltaXOfAngle)) * 48 / (2 * Mathf.PI));
		
		// Example: a target straight to the right gives atan2 0, step 24 and frame (48 - 24 + 12)
		// % 48 = 36; straight left gives step 48 and frame 12, and step 0 also gives 12, so the
		// result stays 0 to 47.
		targetOrientations[index] = (48 - orientation + 12) % 48;
	}

	/**
	 * Go in smooth animation to target
	 */
	private void RotateTowardTarget(int index)
	{
		int maximumRotationsPerFrame = (int)(25 * Time.fixedDeltaTime);
		if (maximumRotationsPerFrame < 1)
			maximumRotationsPerFrame = 1;

		m_orientaionBlendTimes [index] = 0.0f;
		m_prevOrientations [index] = currentOrientations [index];
		
		while (currentOrientations[index] != targetOrientations[index] && maximumRotationsPerFrame > 0)
		{
			--maximumRotationsPerFrame;
			
			if (currentOrientations[index] < targetOrientations[index])
				currentOrientations[index] += (targetOrientations[index] - currentOrientations[index] < 24 ? 1 : -1);
			else
				currentOrientations[index] += (currentOrientations[index] - targetOrientations[index] < 24 ? -1 : 1);
			
			if (currentOrientations[index] < 0)
				currentOrientations[index] = 47;
			if (currentOrientations[index] > 47)
				currentOrientations[index] = 0;
		}
		
		// Tells RotateToTargetSmooth to blend from the previous to the new frame during the
		// following rendered frames.
		m_shouldRotates [index] = true;
	}

	/**
	 * Go frame by frame to target
	 */
	protected virtual void RotateToTargetSmooth(int index)
	{
		if (animationPackedSprites.Count > index && animationPackedSprites[index] != null && m_shouldRotates[index])
		{
			m_orientaionBlendTimes[index] += Time.deltaTime;
			int diff = currentOrientations [index] - m_prevOrientations [index];
			float rotationSpeed = 25 * diff;
			int turnValue = (int)(m_prevOrientations [index] + (25) * rotationSpeed * m_orientaionBlendTimes [index]);
			if ((turnValue > currentOrientations [index] && m_prevOrientations [index] < currentOrientations [index]) ||
			    (turnValue < currentOrientations [index] && m_prevOrientations [index] > currentOrientations [index]))
			{
				m_shouldRotates [index] = false;
				turnValue = currentOrientations [index];
			}

			// The invisible tower keeps whichever animation is playing (closed, open or firing)
			// and only changes the frame; other turrets use animation 0.
			bool isAnimatedInvisibleTower = building != null && building.IsInvisibleTower();
			if (isAnimatedInvisibleTower && animationPackedSprites [index].GetCurAnim() != null)
				animationPackedSprites [index].SetFrame (animationPackedSprites [index].GetCurAnim().index, turnValue);
			else
				animationPackedSprites [index].SetFrame (0, turnValue);

		}
	}

	/// <summary>
	/// Fires when the slot's target is alive and inside the firing ring and the cooldown has
	/// passed; otherwise it clears the slot and searches again at once. Once the battle has
	/// finished, or its replay has, it does nothing.
	/// </summary>
	private void AttackTarget(int index)
	{
		// Return early if target is invalid or the battle is over
		if (GetTarget (index) == null || (GameManager.GetBattleContext().State == BattleContext.BattleState.Finished && !GameManager.GetBattleContext().isReplay) ||
		    (GameManager.GetBattleContext().isReplay && GameManager.GetBattleContext().IsReplayFinished()))
			return;
		
		// Only attack a living target that is within shooting range
		if (GetTarget (index).IsAlive () &&
		    WorldStats.IsInScreenOval(buildingPosition, building.GetShootingRange(), GetTargetPosition(index)))
		{
			if (building.GetMinShootingRange() == 0 || !WorldStats.IsInScreenOval(buildingPosition, building.GetMinShootingRange(), GetTargetPosition(index)))
			{
				SetTargetOrientation(index);
				// Cooldown needs more than shooting-speed frames since the last shot: speed 30 and
				// last shot at 100 allow the next at 131. The invisible tower ignores the cooldown
				// whenever canPerformActions is true, since its fire coroutine clears that flag
				// while it runs.
				if (GameManager.GetBattleContext().frameNumber - lastShootingFrames[index] > building.GetShootingSpeed() || (building.IsInvisibleTower() && canPerformActions))
				{
					lastShootingFrames [index] = GameManager.GetBattleContext().frameNumber;
					if (building.IsTrap())
					{
						// Heartwood Tower
						if (building.GetType() == BuildingStats.TYPE_HERO_TRAP)
						{
							// The hero trap starts only if the troop in slot 0, treated as a hero,
							// is not already marked by a trap.
							if (!(GetTarget(0) as Hero).TrapMark)
								this.StartSecureCoroutine(ActivateHeroTrap()); 
						}
						// Normal Traps
						else
						{
							this.StartSecureCoroutine(AnimateTrap());
						}
					}
					else if (building.GetType() == BuildingStats.TYPE_SORCERER_TOWER)
					{
						this.StartSecureCoroutine(FireBulletSorceressTower());
					}
					else if (building.GetType() == BuildingStats.TYPE_INVISIBLE_TOWER)
					{
						this.StartSecureCoroutine(AnimateInvisibleTowerFireAttack());
					}
					else if (building.GetType() == BuildingStats.TYPE_LOKIS_LENS)
					{
						this.StartSecureCoroutine(FireLokisLens());
					}
					else if (building.GetType() == BuildingStats.TYPE_SHOCKWAVE_TOWER)
					{
						this.StartSecureCoroutine(HitWithShockwave());
					}
					else
					{
						FireBullet(index);	
					}
				}
				return;
			}
		}
		
		// Clear target if not in range
		ClearTarget (index);
		// Searching right away means an escaped target is replaced in the same tick.
		DetermineTarget(index);
	}

	/**
	 * Virtual so a bullet can be fired, or something else can be filled up --> Hog Rider's Attack
	 */
	protected virtual void FireBullet(int index)
	{
		if (building == null || !building.IsAlive())
			return;
		
		// Instantiate a Weapon Prefab
		int iWeaponSpriteIndex = building.GetWeaponSpriteIndex();
		if (iWeaponSpriteIndex >= 0 && GetTarget (index) != null && GetTarget (index).IsAlive ())
		{
			GameObject weaponGameObject = GameManager.Instance.resourceManager.GetObjectFromPool(mapManager.WeaponsPrefab[iWeaponSpriteIndex].name, mapManager.WeaponsPrefab[iWeaponSpriteIndex], mapManager.transform, false);

			// Set the Position of the bullets
			float rAngle = Mathf.PI + Mathf.Atan2(GetTargetPosition(index).y + (!GetTarget (index).IsFlying () ? 0 : 70) - (cachedTransform.localPosition.y + heightOfAngle), GetTarget(index).GetScreenPosition().x - cachedTransform.localPosition.x - deltaXOfAngle);

			// Ejection point on an ellipse whose vertical radius is the horizontal one divided by
			// 1.8; the offset is negated and nudged 5 units right when applied.
			float bulletXSpawn = building.GetBulletEjectionRadius() * Mathf.Cos(rAngle);
			float bulletYSpawn = building.GetBulletEjectionRadius() / 1.8f * Mathf.Sin(rAngle);

			weaponGameObject.transform.localPosition = WorldStats.UpdateZPosition(cachedTransform.localPosition + new Vector3(-bulletXSpawn + 5,  -bulletYSpawn, 0));

			if (building.GetType() == BuildingStats.TYPE_CANON || building.GetType() == BuildingStats.TYPE_CANON_TUTORIAL)
			{
				// Play Cannon animation
				bulletXSpawn = (building.GetBulletEjectionRadius () + 15) * Mathf.Cos (rAngle);
				bulletYSpawn = (building.GetBulletEjectionRadius () + 15) / 1.8f * Mathf.Sin (rAngle);
				this.StartSecureCoroutine(AnimateCanonFire(bulletXSpawn, bulletYSpawn, index));
			}
			
			if (building.GetType() == BuildingStats.TYPE_CHICKEN_TOWER)
			{
				// Kickstart particle effect
				float xb = 40 * Mathf.Cos (rAngle);
				// The cloud height is lowered by a third of the shooting start height.
				GenerateParticleCloud(xb, bulletYSpawn - building.GetShootingStartingHeight () / 3);
				
				// Play Chicken animation
				this.StartSecureCoroutine(AnimateChickenFire());
			}
			
			// Placeholder buildings skip the sound and the animation on the nested child.
			if (building.GetType() == BuildingStats.TYPE_SHEEP_CANON && !isPlaceholder)
			{
				SoundManager.Instance.PlaySound(9);
				
				// Play Barbarian Hut animation
				packedSprite.transform.GetChild(0).GetChild(0).gameObject.GetComponent<PackedSprite>().PlayAnim(building.GetLevel() - 1);
				GenerateParticleCloud(0, 20);
			}
			
			if (building.GetType() == BuildingStats.TYPE_AIR_TOWER)
			{
				// Play Pig animation
				AnimatePigFire();
			}
			
			if (building.GetType() == BuildingStats.TYPE_TRAP_HAMMER)
			{
				// Use a placeholder troop at the building as target
				SetTarget(index, new Troop(TroopStats.TROOP_TYPE_WARRIOR));
				GetTarget(index).SetScreenPosition(buildingPosition);
			}
			
			// Send reference of Defense Building to each bullet
			BulletBehaviour bulletB = weaponGameObject.GetComponent<BulletBehaviour>();
			bulletB.Init (mapManager, building, GetTarget(index), GetTargetPosition(index));
		}
	}
	
	// Use the two packed sprites during fire
	IEnumerator AnimateCanonFire(float x, float y, int index)
	{
		GameObject explosionPrefab = mapManager.ExplosionPrefab[5];
		if (explosionPrefab == null)
			yield break;
		
		GameObject explosion = Instantiate (explosionPrefab) as GameObject;
		explosion.transform.parent = cachedTransform;
		explosion.transform.localPosition = new Vector3(-x, -y + building.GetShootingStartingHeight () / 2, -0.002f);
		SoundManager.Instance.PlaySound(1);
		if (animationPackedSprites.Count > index && animationPackedSprites[index] != null)
			animationPackedSprites[index].SetFrame(1, animationPackedSprites[index].GetCurAnim().GetCurPosition());
		
		for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_200MS; ++i)
		{
			yield return YieldExtension.WaitForFixedUpdateOnce;
		}
		if (animationPackedSprites.Count > index && animationPackedSprites[index] != null)
			animationPackedSprites[index].SetFrame(0, animationPackedSprites[index].GetCurAnim().GetCurPosition());
	}
	
	/// <summary>
	/// Switches turret 0 to its firing animation for 400 ms on the same orientation frame.
	/// </summary>
	private IEnumerator AnimateChickenFire()
	{
		SoundManager.Instance.PlaySound(5);
		
		if (animationPackedSprites.Count > 0 && animationPackedSprites[0] != null)
			animationPackedSprites[0].SetFrame(1, animationPackedSprites[0].GetCurAnim().GetCurPosition());
		
		for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_400MS; ++i)
		{
			yield return YieldExtension.WaitForFixedUpdateOnce;
		}
		if (animationPackedSprites.Count > 0 && animationPackedSprites[0] != null)
			animationPackedSprites[0].SetFrame(0, animationPackedSprites[0].GetCurAnim().GetCurPosition());
	}
	
	/// <summary>
	/// Spawns explosion prefab 6 as a smoke puff over the building and, except on placeholders,
	/// plays the "Clock" child animation.
	/// </summary>
	private void AnimatePigFire()
	{
		GameObject smokePrefab = mapManager.ExplosionPrefab[6];
		if (smokePrefab == null)
			return;
		
		
		SoundManager.Instance.PlaySound(106);
		GameObject smokeObject = Instantiate(smokePrefab) as GameObject;
		smokeObject.transform.parent = cachedTransform;
		smokeObject.transform.localPosition = new Vector3(0, 0, -0.3f);
		if (!isPlaceholder)
			packedSprite.transform.FindChild("Clock").GetComponent<PackedSprite>().PlayAnim(0);
	}
	
	/// <summary>
	/// Only non-trap defences with a sprite get tinted; the flag itself is set for any building.
	/// The first call caches every child sprite except the one named "Grass", sized one smaller
	/// than the full list for that single exclusion. Frozen uses blue (0, 0.5, 1) and unfrozen
	/// white, always keeping each sprite's alpha.
	/// </summary>
	public virtual void FreezeTower(bool freeze)
	{
		isTowerFrozen = freeze;
		if (building != null && packedSprite != null && building.IsDefense() && !building.IsTrap())
		{
			if (!childrenSpritesAssigned)
			{
				PackedSprite[] childs = gameObject.GetComponentsInChildren<PackedSprite>(true);
				childrenSprites = new PackedSprite[childs.Length - 1];
				int v = 0, r = 0;
				for (; v < childs.Length; ++v)
				{
					if (!childs[v].name.Equals("Grass"))
					{
						childrenSprites[r] = childs[v];
						++r;
					}
				}
				
				childrenSpritesAssigned = true;
			}
			
			if (isTowerFrozen)
			{
				packedSprite.Color = new Color (0, 0.5f, 1, packedSprite.color.a);
				foreach (PackedSprite s in childrenSprites)
					s.Color = new Color (0, 0.5f, 1, s.color.a);
			}
			else
			{
				packedSprite.Color = new Color (1, 1, 1, packedSprite.color.a);
				foreach (PackedSprite s in childrenSprites)
					s.Color = new Color (1, 1, 1, s.color.a);
			}
			
		}
	}
	
	/// <summary>
	/// Runs a trap's one-time trigger. It marks it displayed, which stops normal targeting, and
	/// does the type's pre-step. It fades the trap in, except for lightning, and runs the type's
	/// effect. It then hides the trap unless it stays visible after use, and destroys it. Waits are
	/// counted in fixed frames and each resumption rechecks `building`.
	/// </summary>
	private IEnumerator AnimateTrap()
	{
		trapIsDisplayed = true;
		TroopAttackBehaviour targetBehaviour = null;
		GameObject smokeObject = null;
		
		if (building == null)
			yield break;
		
		if (building.GetType() == BuildingStats.TYPE_TRAP_HAMMER)
		{
			FireBullet(0);
		}
		else if (building.GetType() == BuildingStats.TYPE_TRAP_ICE)
		{
			FireIceTrap();
		}
		else if (building.GetType() == BuildingStats.TYPE_TRAP_LIGHTNING)
		{
			// Move the lightning trap onto its victim
			foreach(TroopAttackBehaviour t in mapManager.releasedTroops)
			{
				if (t != null && t.troop != null && IsTroopInTargets(t.troop))
				{
					// The lightning trap jumps onto the first released troop it targets and waits
					// until that troop has landed.
					cachedTransform.localPosition = t.transform.localPosition;
					targetBehaviour = t;
					break;
				}
			}
			
			while (targetBehaviour != null && targetBehaviour.IsFalling())
				yield return YieldExtension.WaitForFixedUpdateOnce;
		}
		
		if (building == null)
			yield break;
		
		// Show trap explosion
		if (building.GetType() != BuildingStats.TYPE_TRAP_LIGHTNING)
		{
			packedSprite.Hide(false);
			packedSprite.Color = new Color (1, 1, 1, 0);
			this.StartSecureCoroutine(AnimationManager.FadeIn(packedSprite.gameObject, 0.2f, 1));
			for (int i = 0 ; i < WorldStats.FRAME_NUMBER_FOR_200MS; ++i)
			{
				yield return YieldExtension.WaitForFixedUpdateOnce;
				
				if (building == null)
					yield break;
			}
			packedSprite.Color = new Color (1, 1, 1, 1);
		}

		if (building == null)
			yield break;
		
		// Hammer traps stay visible 8 seconds and ice traps 5 seconds before fading out over 200
		// ms.
		if (building.GetType() == BuildingStats.TYPE_TRAP_HAMMER || building.GetType() == BuildingStats.TYPE_TRAP_ICE) 
		{
			// Wait a while before triggering explosion
			int delay = building.GetType() == BuildingStats.TYPE_TRAP_HAMMER ? (8 * WorldStats.FRAME_NUMBER_FOR_1000MS) : (5 * WorldStats.FRAME_NUMBER_FOR_1000MS);
			for (int i = 0 ; i < delay; ++i)
			{
				yield return YieldExtension.WaitForFixedUpdateOnce;
			}
			
			if (building == null)
				yield break;
			
			// Show trap explosion
			packedSprite.Color = new Color (1, 1, 1, 1);
			this.StartSecureCoroutine(AnimationManager.Fade(packedSprite.gameObject, 0.2f));
			
			for (int i = 0 ; i < WorldStats.FRAME_NUMBER_FOR_200MS; ++i)
			{
				yield return YieldExtension.WaitForFixedUpdateOnce;
				
				if (building == null)
					yield break;
			}
		}
		else if (building.GetType() == BuildingStats.TYPE_TRAP_COW)
		{
			// The remaining trap types run their own coroutine and this one waits for it to
			// finish.
			yield return this.StartSecureCoroutine(AnimateCowTrap());
		}
		else if (building.GetType() == BuildingStats.TYPE_TRAP_ROCKET)
		{
			yield return this.StartSecureCoroutine(AnimateRocketTrap());
		}
		else if (building.GetType() == BuildingStats.TYPE_TRAP_LIGHTNING)
		{
			smokeObject = packedSprite.transform.FindChild("Smoke").gameObject;
			yield return this.StartSecureCoroutine(AnimateLightningTrap(targetBehaviour, smokeObject));
		}
		else if (building.GetType() == BuildingStats.TYPE_MOLE_TRAP)
		{
			yield return this.StartSecureCoroutine(ActivateMoleTrap());
		}
		
		if (building == null)
			yield break;
		
		if (!building.ShowTrapAfterUse())
		{
			packedSprite.Color = new Color (1, 1, 1, 0);
			packedSprite.Hide(true);
		}
		// Traps are ignored by OnDamageReceived, so self-destruction does not clear `building`
		// here, and the lightning check below still sees the trap.
		Selfdestruct();

		// Stop the smoke particles later so that they stay visible for a while
		if (building.GetType () == BuildingStats.TYPE_TRAP_LIGHTNING)
		{
			// Lightning smoke keeps emitting for 3 more seconds so it stays visible after the trap
			// is gone.
			for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_3000MS; ++i)
			{
				yield return YieldExtension.WaitForFixedUpdateOnce;
			}
			if (building != null && smokeObject != null && smokeObject.GetComponent<ParticleGenerator>() != null)
				smokeObject.GetComponent<ParticleGenerator>().Stop();
		}
	}
	
	/// <summary>
	/// Spawns the building's impact effect on the trap and freezes every living troop within damage
	/// range of the trap, except TROOP_TYPE_ALVISS.
	/// </summary>
	private void FireIceTrap()
	{
		GameObject explosionPrefab = mapManager.ExplosionPrefab[building.GetImpactEffect()];
		if (explosionPrefab == null)
			return;
		
		GameObject explosionObj = Instantiate (explosionPrefab) as GameObject;
		explosionObj.transform.parent = cachedTransform;
		explosionObj.transform.localPosition = new Vector3(0, 0, -cachedTransform.localPosition.z);
		
		int damageRange = building.GetDamageRange();
		GameManager.GetBattleContext().DetermineTarget(damageRange, building.GetMapPosition(), false, (troopsStack, troppStackLengths, troopStackCount) => 
		   {
				for (int i = 0; i < troopStackCount; ++i)
				{
					if (i < troopsStack.Length)
					{
		               Troop[] troops = troopsStack[i];
		
		               for (int j = 0; j < troppStackLengths[i]; ++j)
		               {
							if (j >= troops.Length)
								break;
							
		                  Troop attackable = troops[j];
		                  if (attackable != null && attackable.hp > 0 && attackable.GetType() != TroopStats.TROOP_TYPE_ALVISS)
		                  {
		                     Vector3 position = cachedTransform.localPosition;
		                     if (WorldStats.IsInScreenOval(position.x, cachedTransform.localPosition.y, damageRange, attackable.screenPosition.x, attackable.screenPosition.y))
		                     {
		                        attackable.Effects.Activate(TroopEffectType.Freeze, GameManager.GetBattleContext().frameNumber);
		                     }
		                  }
		               }
		            }
				}
				return false;
		   });
		
	}
	
	/**
	 *	We know there's only one target at a time, so there's no need for a loop
	 */
	private IEnumerator AnimateLightningTrap(TroopAttackBehaviour targetBehaviour, GameObject smokeObject)
	{
		if (targetBehaviour == null)
			yield break;
		
		SoundManager.Instance.PlaySound(130);
		
		PackedSprite lightningSprite = packedSprite.transform.FindChild("Lightning").GetComponent<PackedSprite>();
		lightningSprite.Hide(false);
		Vector3 scale = lightningSprite.transform.localScale;
		scale.y += 2.7f;
		this.StartSecureCoroutine(AnimationManager.SetToScale(lightningSprite.gameObject, 0.2f, scale));
				
		for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_200MS; ++i)
		{
			cachedTransform.localPosition = targetBehaviour.transform.localPosition;
			yield return YieldExtension.WaitForFixedUpdateOnce;
			
			if (targetBehaviour == null || building == null)
				yield break;
		}
		
		targets[0].Effects.Activate(TroopEffectType.Immobilize, GameManager.GetBattleContext().frameNumber);
		targetBehaviour.packedSprite.Hide(true);
		
		PackedSprite shockedUnit = packedSprite.transform.FindChild("Shocked Unit").GetComponent<PackedSprite>();
		shockedUnit.Hide (false);
		switch (targets[0].GetType())
		{
		case TroopStats.TROOP_TYPE_BEAR:
			shockedUnit.SetOffset(new Vector3(0, 30, 0));
			shockedUnit.PlayAnim(0);
			break;
		case TroopStats.TROOP_TYPE_BONE_CRUSHER:
			shockedUnit.SetOffset(new Vector3(0, 30, 0));
			shockedUnit.PlayAnim(1);
			break;
		case TroopStats.TROOP_TYPE_PIG_TANK:
			shockedUnit.SetOffset(new Vector3(0, 50, 0));
			shockedUnit.PlayAnim(2);
			break;
		case TroopStats.TROOP_TYPE_MORTAR:
			shockedUnit.SetOffset(new Vector3(0, 30, 0));
			shockedUnit.PlayAnim(3);
			break;
		}
		
		SoundManager.Instance.PlaySound(131);
		
		lightningSprite.Color = new Color(1, 1, 1, 1);
		this.StartSecureCoroutine(AnimationManager.Fade(lightningSprite.gameObject, 0.5f));
		for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_500MS; ++i)
		{
			yield return YieldExtension.WaitForFixedUpdateOnce;
		}
		
		// If the victim or smoke is gone by now, the victim's hidden sprite and immobilise effect
		// are left as they are.
		if (building == null || targetBehaviour == null || smokeObject == null)
			yield break;
		
		lightningSprite.Hide (true);
		shockedUnit.Hide(true);
		targetBehaviour.packedSprite.Hide (false);
		targets[0].Effects.Deactivate(TroopEffectType.Immobilize);
		targets[0].ReceiveDamages(building.GetShootingDamages(), true);
		smokeObject.SetActive(true);
		
		packedSprite.Hide(false);
		packedSprite.Color = new Color (1, 1, 1, 0);
		this.StartSecureCoroutine(AnimationManager.FadeIn(packedSprite.gameObject, 0.2f, 1));
		for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_200MS; ++i)
		{
			yield return YieldExtension.WaitForFixedUpdateOnce;
		}
	}
	
	/// <summary>
	/// Inflates the cow by 4.25 over one second, shrinks it 0.3 and wobbles it three times by 0.21
	/// at 50 ms each, then hides it and spawns its impact effect at 1.2 times scale. The damage
	/// hits only TROOP_TYPE_FAIRIES and TROOP_TYPE_FLYING_GOBLIN inside the damage range.
	/// </summary>
	private IEnumerator AnimateCowTrap()
	{
		GameObject explosionPrefab = mapManager.ExplosionPrefab[building.GetImpactEffect()];
		if (explosionPrefab == null)
			yield break;
		
		SoundManager.Instance.PlaySound(129);
		
		Transform cowSpriteTransform = packedSprite.transform;
		
		// Inflate the cow
		Vector3 currentScale = cowSpriteTransform.localScale;
		currentScale.x += 4.25f;
		currentScale.y += 4.25f;
		this.StartSecureCoroutine(AnimationManager.SetToScale(cowSpriteTransform.gameObject, 1, currentScale));
		
		for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_1000MS; ++i)
		{
			yield return YieldExtension.WaitForFixedUpdateOnce;
		}
		currentScale.x -= 0.3f;
		currentScale.y -= 0.3f;
		this.StartSecureCoroutine(AnimationManager.SetToScale(cowSpriteTransform.gameObject, 0.2f, currentScale));
		
		for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_200MS; ++i)
		{
			yield return YieldExtension.WaitForFixedUpdateOnce;
		}
		
		// Small inflation vibration
		for (int i = 0; i < 3; ++i)
		{
			currentScale.x -= 0.21f;
			currentScale.y -= 0.21f;
			this.StartSecureCoroutine(AnimationManager.SetToScale(cowSpriteTransform.gameObject, 0.1f, currentScale));
			for (int j = 0; j < WorldStats.FRAME_NUMBER_FOR_50MS; ++j)
			{
				yield return YieldExtension.WaitForFixedUpdateOnce;
			}
			currentScale.x += 0.21f;
			currentScale.y += 0.21f;
			this.StartSecureCoroutine(AnimationManager.SetToScale(cowSpriteTransform.gameObject, 0.1f, currentScale));
			for (int j = 0; j < WorldStats.FRAME_NUMBER_FOR_50MS; ++j)
			{
				yield return YieldExtension.WaitForFixedUpdateOnce;
			}
		}
		
		// Hide cow and explode
		packedSprite.Color = new Color (1, 1, 1, 0);
		packedSprite.Hide (true);
		
		GameObject explosionObj = Instantiate (explosionPrefab) as GameObject;
		explosionObj.transform.parent = cachedTransform;
		explosionObj.transform.localPosition = new Vector3(0, cowSpriteTransform.localPosition.y, cowSpriteTransform.transform.localPosition.z);
		explosionObj.transform.localScale = new Vector3(1.2f, 1.2f, 1);
		
		if (building == null)
			yield break;
		
		// Damage other troops
		int damageRange = building.GetDamageRange();
		int shootingDamages = building.GetShootingDamages();
		GameManager.GetBattleContext().DetermineTarget(damageRange, building.GetMapPosition(), false, (troopsStack, troppStackLengths, troopStackCount) => 
		   {
				for (int i = 0; i < troopStackCount; ++i)
				{
					if (i < troopsStack.Length)
					{
		               Troop[] troops = troopsStack[i];
		
		               for (int j = 0; j < troppStackLengths[i]; ++j)
		               {
							if (j >= troops.Length)
								break;
							
		                  Troop attackable = troops[j];
		                  if (attackable != null && attackable.hp > 0)
						   {
							   if (attackable.type == TroopStats.TROOP_TYPE_FAIRIES || attackable.type == TroopStats.TROOP_TYPE_FLYING_GOBLIN)
							   {
								   Vector3 position = cachedTransform.localPosition;
								   if (WorldStats.IsInScreenOval(position.x, cachedTransform.localPosition.y, damageRange, attackable.screenPosition.x, attackable.screenPosition.y))
								   {
									   attackable.ReceiveDamages(shootingDamages, true);
								   }
							   }
						   }
		               }
		            }
					else break;
				}
				return false;		
		   });
	}
	
	/// <summary>
	/// Flickers the sprite red and white three times, 100 ms per half, then fires at slot 0.
	/// </summary>
	private IEnumerator AnimateRocketTrap()
	{
		SoundManager.Instance.PlaySound(132);
		Color heightlightColor = new Color(1, 1, 1, 1);
		Color redTint = new Color(1, 0, 0, 1);
		for (int flickerTime = 0; flickerTime < 3; ++flickerTime)
		{
			for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_100MS; ++i)
			{
				yield return YieldExtension.WaitForFixedUpdateOnce;
			}	
			packedSprite.Color = redTint;
			
			for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_100MS; ++i)
			{
				yield return YieldExtension.WaitForFixedUpdateOnce;
			}
			packedSprite.Color = heightlightColor;
		}
		
		FireBullet(0);
	}
	
	/// <summary>
	/// Marks the hero, locks the special attack UI, and grows the trap for its shooting speed in
	/// frames. It then searches again, since the hero may have left. If a target is found, it is
	/// immobilised, dragged to the trap and gripped, and the trap destroys itself. If not, the trap
	/// goes dormant and can trigger again.
	/// </summary>
	private IEnumerator ActivateHeroTrap()
	{
		trapIsDisplayed = true;
		
		Troop target = GetTarget(0);
		(target as Hero).TrapMark = true;
		
		mapManager.ForceSpecialAttackLock("{attack_ui_hero_trapped}");
		
		packedSprite.Hide(false);
		if (packedSprite.animations.Length > 0)
			packedSprite.PlayAnim(0);  // sprout animation
		
		this.StartSecureCoroutine(AnimateHeroTrapZone());
		
		int framesBeforeGrabing = building.GetShootingSpeed();
		// Sprout length in seconds turned into fixed frames; if it exceeds the shooting speed, the
		// idle wait that follows runs zero times.
		int sproutTime = Mathf.RoundToInt(packedSprite.GetCurAnim().GetLength() * WorldStats.FRAME_NUMBER_FOR_1000MS);
		for (int i = 0; i < sproutTime; ++i)
		{
			yield return YieldExtension.WaitForFixedUpdateOnce;
		}
		packedSprite.PlayAnim(5); // idle animation
		
		for (int i = 0; i < framesBeforeGrabing - sproutTime; ++i)
		{
			yield return YieldExtension.WaitForFixedUpdateOnce;
		}
		
		ClearTarget(0);
		DetermineTarget(0);
		
		if (GetTarget(0) != null)
		{
			target = GetTarget(0);
			target.Effects.Activate(TroopEffectType.Immobilize, GameManager.GetBattleContext().frameNumber);
			
			// The dragged behaviour is the map manager's single released hero, regardless of which
			// troop the search returned.
			TroopAttackBehaviour targetBehaviour = mapManager.releasedHeroBehaviour;
			
			targetBehaviour.StartDraggingTowardsPosition(building.GetScreenPosition());
			
			for (int i = 0 ; i < WorldStats.FRAME_NUMBER_FOR_300MS; ++i)
			{
				yield return YieldExtension.WaitForFixedUpdateOnce;
			}
			
			packedSprite.PlayAnim(1); // Handcuff anim
			for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_200MS; ++i)
			{
				yield return YieldExtension.WaitForFixedUpdateOnce;
			}
			
			packedSprite.PlayAnim(4); // Grip anim
			
			int gripTime = Mathf.RoundToInt(WorldStats.FRAME_NUMBER_FOR_1000MS * building.GetWeaponSpeed());
			
			// Shooting damage is a percentage of the target's max HP spread over the grip. The
			// running total is rounded against what has already been dealt, so per-frame rounding
			// does not drift. Example: 7% of 1000 over 60 frames adds about 1.17 per frame,
			// dealing 1, 1, 2, and so on, ending near 70.
			float damagePerFixedFrame = (target.GetMaxHP() * (float)building.GetShootingDamages() * 0.01f) / gripTime;
			int damageIntCounter = 0;
			float damageFloatCounter = 0;
			for (int i = 0 ; i < gripTime; ++i)
			{
				if (target != null && target.IsAlive())
				{
					damageFloatCounter += damagePerFixedFrame;
					int damageThisFrame = Mathf.RoundToInt(damageFloatCounter - damageIntCounter);
					if (damageThisFrame > 0)
					{
						target.ReceiveDamages(damageThisFrame, true);
						damageIntCounter += damageThisFrame;
					}
					
					yield return YieldExtension.WaitForFixedUpdateOnce;
				}
				else
				{
					break;
				}
			}
			
			packedSprite.PlayAnim(3); // Jagged earth collapsing
			
			// Wait for final crumble
			for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_400MS; ++i)
			{
				yield return YieldExtension.WaitForFixedUpdateOnce;
			}
			
			Selfdestruct();
			packedSprite.Hide(true);
			
			if (target != null && target.IsAlive())
				target.Effects.Deactivate(TroopEffectType.Immobilize);
		}
		else
		{
			packedSprite.PlayAnim(2); // dormant animation
			for (int i = 0 ; i < WorldStats.FRAME_NUMBER_FOR_200MS; ++i)
			{
				yield return YieldExtension.WaitForFixedUpdateOnce;
			}
			
			packedSprite.Hide(true);
			// Clearing the flag lets FixedUpdate target again and ends AnimateHeroTrapZone.
			trapIsDisplayed = false;
		}
		
		// The mark and UI lock are released only while the hero is alive.
		if (target != null && target.IsAlive())
		{
			(target as Hero).TrapMark = false;
			mapManager.StopForcingSpecialAttackLock();
		}
	}
	
	/// <summary>
	/// Every half second, one zone child is set to the shooting range scale and shrinks to zero
	/// over one second. The children take turns in a cycle while the trap is displayed and the
	/// building is alive, and the zone hides when the loop ends.
	/// </summary>
	private IEnumerator AnimateHeroTrapZone()
	{
		Transform zoneContainer = packedSprite.transform.Find("Zone");
		zoneContainer.gameObject.SetActive(true);
		
		int buildingRange = building.GetShootingRange();
		Vector3 rangeScale = new Vector3(buildingRange, buildingRange, 1);
		
		for (int i = 0; i < zoneContainer.childCount; ++i)
		{
			Transform zoneSprite = zoneContainer.GetChild(i);
			zoneSprite.localScale = new Vector3(0, 0, 1);
		}
		
		for (int it = 0; trapIsDisplayed && building != null && building.IsAlive();)
		{
			Transform zoneSprite = zoneContainer.GetChild(it);
			zoneSprite.localScale = rangeScale;
			
			this.StartSecureCoroutine(AnimationManager.SetToScale(zoneSprite.gameObject, 1.0f, new Vector3(0,0,1)));
			
			yield return new WaitForSeconds(0.5f);
			
			++it;
			if (it >= zoneContainer.childCount)
				it = 0;
		}
		
		zoneContainer.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Digs toward the target from the building. Twenty holes appear 50 ms apart, each a step
	/// further along the line from the building to the target's latest position. The last living
	/// position is kept if the target dies. It ends in a big explosion that damages ground troops
	/// around the end point.
	/// </summary>
	private IEnumerator ActivateMoleTrap()
	{
		Vector3 buildingScreenPos = building.GetScreenPosition();
		Vector3 lastTargetLocation = buildingScreenPos;
		Troop target = GetTarget(0);
		
		AnimateExplosion (buildingScreenPos, 0.1f);
		
		yield return YieldExtension.WaitForFixedUpdateOnce;
		
		if (building == null)
			yield break;
		
		// Animate hole towards target - progressive generation/move of the holes every few frames
		int totalHoles = 20;
		for (int i = 0; i < totalHoles; ++i)
		{
			for (int j = 0; j < WorldStats.FRAME_NUMBER_FOR_50MS; ++j)
			{
				yield return YieldExtension.WaitForFixedUpdateOnce;
			}
			
			if (building == null)
				yield break;
			
			// Hole i sits at (i + 1) / 20 of the way: hole 9 is halfway, hole 19 is on the target.
			float ratio = (float)(i + 1) / totalHoles;
			if (target != null && target.IsAlive())
				lastTargetLocation = target.GetScreenPosition();
			
			Vector3 holePos = Vector3.Lerp(buildingScreenPos, lastTargetLocation, ratio);
			HoleDig holeDig = GameManager.Instance.resourceManager.GetObjectFromPool(mapManager.WeaponsPrefab[building.GetWeaponSpriteIndex()].name, mapManager.WeaponsPrefab[building.GetWeaponSpriteIndex()], mapManager.transform).GetComponent<HoleDig>();
			
			holeDig.transform.localPosition = holePos;
			holeDig.Restart();
			
			// Sound
			if ((i % 3) == 0)
				SoundManager.Instance.PlaySound(12);
		}
		
		// Ultimate explosion
		AnimateExplosion (lastTargetLocation, 1);
		
		SoundManager.Instance.PlaySound(107);
		mapManager.StartShakingScreen(building.GetImpactShakeTime());
		
		// Damage
		int killedCounter = 0;
		Point lastTargetMapPosition = WorldStats.ScreenToMap (lastTargetLocation);
		int attackerDamageRange = building.GetDamageRange();
		BuildingStats.TargetType attackerTargetType = building.GetIAttackerTargetType();
		GameManager.GetBattleContext().DetermineTarget(attackerDamageRange, lastTargetMapPosition, false, (troopsStack, troppStackLengths, troopStackCount) => 
		   {
				for (int i = 0; i < troopStackCount; ++i)
				{
					if (i >= troopsStack.Length)
						continue;
					
		            Troop[] troops = troopsStack[i];
		
		            for (int j = 0; j < troppStackLengths[i]; ++j)
		            {
						if (j >= troops.Length)
							break;
						
		               Troop attackable = troops[j];
						// Ignore flying troops
		               if (attackable != null && attackable.hp > 0 && WorldStats.IsInScreenOval(lastTargetLocation.x, lastTargetLocation.y, attackerDamageRange, attackable.screenPosition.x, attackable.screenPosition.y))
		               {
							if (!attackable.isFlying && !GameManager.GetBattleContext().isBattleFinished())
							{
								building.Attack(attackable);
							}
							
							// Flying troops are never hit, so the count only includes troops this
							// blast brought to zero HP.
							if (attackable.hp <= 0) killedCounter++;
		               }
		            }
				}
				return false;
		   });
		
		// Achievement track
		if (!GameManager.GetBattleContext().isReplay)
			GameManager.GetBattleContext().Defender.UpdateSpecificAchievement(Achievement.AchievementType.MATCH_KILL_COUNT, killedCounter, true);
	}
	
	/// <summary>
	/// Pulls the building's impact effect from the pool, places it slightly in front of pos,
	/// multiplies its scale and explodes it.
	/// </summary>
	private void AnimateExplosion(Vector3 pos, float scale)
	{
		ExplosionGenerator explosion = GameManager.Instance.resourceManager.GetObjectFromPool(mapManager.ExplosionPrefab[building.GetImpactEffect()].name, mapManager.ExplosionPrefab[building.GetImpactEffect()], mapManager.transform).GetComponent<ExplosionGenerator>();
		explosion.transform.localPosition = pos - new Vector3(0, 0, 0.02f);
		explosion.transform.localScale = new Vector3(explosion.transform.localScale.x * scale, explosion.transform.localScale.y * scale, 1);
		explosion.Explode(WorldStats.ScreenToWorld(pos));
	}

	/// <summary>
	/// Plays the sorceress animation, then fires three shots at slot 0: after 400 ms, then 100 ms
	/// apart.
	/// </summary>
	private IEnumerator FireBulletSorceressTower() 
	{
		this.StartSecureCoroutine(AnimateSorceressTowerAttack());
		for (int i = 0 ; i < WorldStats.FRAME_NUMBER_FOR_400MS; ++i)
		{
			yield return YieldExtension.WaitForFixedUpdateOnce;
		}
		FireBullet(0);
		
		for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_100MS; ++i)
		{
			yield return YieldExtension.WaitForFixedUpdateOnce;
		}
		FireBullet(0);
		
		for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_100MS; ++i)
		{
			yield return YieldExtension.WaitForFixedUpdateOnce;
		}
		FireBullet(0);
	}
	
	/// <summary>
	/// Uses the "Sorceress", "Sky Shot" and "Light" children only when all three exist. The light
	/// grows from 0.6 to 1 at 4 per second (about 0.1 s). The sky shot then stretches to 15 times
	/// height while it and the light fade out over about 0.3 s. It advances per rendered frame, not
	/// per fixed frame.
	/// </summary>
	IEnumerator AnimateSorceressTowerAttack ()
	{
		SoundManager.Instance.PlaySound(109);
		
		PackedSprite sorceress = null, skyShot = null, light = null;
		if (cachedTransform != null)
		{
			Transform sorc = cachedTransform.FindChild(prefabName);
			if (sorc != null)
			{
				Transform sorcT = sorc.FindChild("Sorceress");
				Transform skyT = sorc.FindChild("Sky Shot");
				Transform lightT = sorc.FindChild("Light");
				if (sorcT != null && skyT != null && lightT != null)
				{
					sorceress = sorcT.GetComponent<PackedSprite>();
					skyShot = skyT.GetComponent<PackedSprite>();
					light = lightT.GetComponent<PackedSprite>();
				}
			}
		}
		
		if (sorceress != null)
			sorceress.PlayAnim(0);
		
		if (light != null)
			light.Hide(false);
		for (float scale = 0.6f; scale < 1.0f; scale += Time.deltaTime * 4.0f) 
		{
			if (building == null) 
				break;
			
			if (light != null)
				light.transform.localScale = new Vector3(scale, scale, 1);
			yield return null;
		}
		
		if (skyShot != null)
			skyShot.Hide(false);
		for (float scale = 0.0f; scale < 1.0f; scale += Time.deltaTime * 3.33f) 
		{
			if (building == null) 
				break;
			
			if (skyShot != null)
			{
				skyShot.transform.localScale = new Vector3(0.5f, 15 * scale, 1);
				skyShot.Color = new Color(1, 1, 1, 1 - scale);
			}
			if (light != null)
				light.Color = new Color (1, 1, 1, 1 - scale);
			yield return null;
		}
		
		if (light != null)
			light.Hide(true);
		if (skyShot != null)
			skyShot.Hide(true);
	}
	
	/// <summary>
	/// Runs the invisible tower's flame attack. It clears canPerformActions so AttackTarget cannot
	/// start a second copy and opens the claw, switching to the firing animation after 200 ms. Each
	/// fixed frame it turns toward the target and spawns a flame particle. Every shooting-speed
	/// frames it damages and sets on fire the troops roughly in front of the claw. It ends when the
	/// target is gone, the building dies or the tower is frozen.
	/// </summary>
	private IEnumerator AnimateInvisibleTowerFireAttack()
	{
		if (!canPerformActions || building == null)
			yield break;
		
		canPerformActions = false;
		// Open Claw and activate fire
		if (animationPackedSprites.Count > 0 && animationPackedSprites[0] != null)
			animationPackedSprites[0].SetFrame(1, animationPackedSprites[0].GetCurAnim().GetCurPosition());
		
		for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_200MS; ++i)
		{
			yield return YieldExtension.WaitForFixedUpdateOnce;
		}
		
		if (building == null)
			yield break;
		
		if (animationPackedSprites.Count > 0 && animationPackedSprites[0] != null)
			animationPackedSprites[0].SetFrame(2, animationPackedSprites[0].GetCurAnim().GetCurPosition());
		
		// Determine innput stuff
		float elipseWidth = 1;
		float elipseHeight = 0.85f;
		float speed = -15;
		int frame = 0;
		
		SoundManager.Instance.PlayLoopedSound(128);
		Vector3 cachedVector = new Vector3();
		float elipseWidthXelipseHeight = elipseWidth * elipseHeight;
		float elipseWidthSqr = elipseWidth * elipseWidth;
		float elipseHeightSqr = elipseHeight * elipseHeight;

		BuildingStats.TargetType targetType = building.GetTargetType();
		int shootingRange = building.GetShootingRange();
		while (GetTarget(0) != null && building != null && building.IsAlive() && GameManager.GetBattleContext() != null && !isTowerFrozen)
		{
			// Spawn Fire
			SmokeParticle fire = GameManager.Instance.resourceManager.GetObjectFromPool(mapManager.WeaponsPrefab[building.GetWeaponSpriteIndex()].name, mapManager.WeaponsPrefab[building.GetWeaponSpriteIndex()], mapManager.transform).GetComponent<SmokeParticle>();
			// The tower turns itself here instead of waiting for FixedUpdate, at most one rotation
			// step per fixed frame.
			SetTargetOrientation(0);
			
			RotateTowardTarget(0);
			// Converts the frame to an angle: frame 12 gives -PI/2 + PI/2 = 0, which keeps the (1,
			// 0) flame direction.
			float angle = currentOrientations[0] / 48.0f * Mathf.PI * -2 + Mathf.PI / 2;
			float angleSqr = angle * angle;
			Vector3 fireOffset = Vector3.zero;
			fireOffset.x = 1;
			if (angle != 0)
			{
				fireOffset.x = elipseWidthXelipseHeight / Mathf.Sqrt((elipseHeightSqr + elipseWidthSqr) * angleSqr);
				fireOffset.y = elipseWidthXelipseHeight * Mathf.Tan (angle) / Mathf.Sqrt((elipseHeightSqr + elipseWidthSqr) * angleSqr);
				
				// Determine proper flipping
				if (currentOrientations[0] > 23 || currentOrientations[0] == 0 || currentOrientations[0] == 47)
				{
					fireOffset.x = -fireOffset.x;
					fireOffset.y = -fireOffset.y;
				}
			}
			fireOffset.Normalize();
			// Flames start around a point 7 right and 80 above the building with ±10 jitter, then
			// move back 90 units along the direction.
			cachedVector.x = transform.localPosition.x + 7 + (Random.value * 20 - 10);
			cachedVector.y = transform.localPosition.y + 80 + (Random.value * 20 - 10);
			cachedVector.z = transform.localPosition.z - 1;
			fire.transform.localPosition = cachedVector - 90 * fireOffset; 
			
			// Direction gets ±0.1 jitter per axis before the particle speeds are set; lifetime is
			// 1.5 times the shooting range.
			fireOffset.y += Random.value * 0.2f - 0.1f;
			fireOffset.x += Random.value * 0.2f - 0.1f;
			fireOffset.Normalize();
			fire.flyInitialSpeed = fireOffset.y * speed;
			fire.windInitialSpeed = fireOffset.x * speed;
			fire.maxLife = building.GetShootingRange() * 1.5f;
			
			// Iterate through all targets
			++frame;
			if (frame >= building.GetShootingSpeed())
			{
				GameManager.GetBattleContext().DetermineTarget(shootingRange, building.GetMapPosition(), false, (troopsStack, troppStackLengths, troopStackCount) => 
				  {
						for (int i = 0; i < troopStackCount; ++i)
						{
							if (i < troopsStack.Length)
							{
			                  Troop[] troops = troopsStack[i];
			
			                  for (int j = 0; j < troppStackLengths[i]; ++j)
			                  {
								if (j >= troops.Length)
									break;
								
			                     Troop attackable = troops[j];
			
			                     if (attackable != null && attackable.hp > 0)
			                     {
										if (targetType == BuildingStats.TargetType.GroundAndAir || (attackable.isFlying && targetType == BuildingStats.TargetType.AirOnly) ||
										    (!attackable.isFlying && targetType == BuildingStats.TargetType.GroundOnly))
				                   {
				                      if (WorldStats.IsInScreenOval(buildingPosition.x, buildingPosition.y, shootingRange, attackable.screenPosition.x, attackable.screenPosition.y))
				                      {
				                         int orientation;
										// Drop the current target if a priority unit appears
										if (GetTarget (0) != null)
										{
											// A TROOP_TYPE_PIG_TANK entering range clears the
											// current target, which ends this loop so the next
											// search can pick the priority target.
											if (GetTarget (0).type != TroopStats.TROOP_TYPE_PIG_TANK && attackable.type == TroopStats.TROOP_TYPE_PIG_TANK)
											{
												ClearTarget(0);
											}
										}
				                         orientation = Mathf.RoundToInt((Mathf.PI + Mathf.Atan2(attackable.screenPosition.y + (!attackable.isFlying ? 0 : 70) - (transform.localPosition.y + heightOfAngle),
				                                                                                                                            attackable.screenPosition.x - transform.localPosition.x - deltaXOfAngle)) * 48 / (2 * Mathf.PI));
				                         int currentOrientation = (48 - orientation + 12) % 48;
				
				                         // Hits only troops whose own orientation is the claw's or
				                         // one step either side, cyclically: claw 47 also hits a
				                         // troop at 0.
				                         if (currentOrientations[0] == currentOrientation || ((currentOrientations[0] + 1) % 48 == currentOrientation) || ((currentOrientation + 1) % 48 == currentOrientations[0]))
				                         {
				                            building.Attack(attackable);
				                            attackable.Effects.Activate(TroopEffectType.OnFire, GameManager.GetBattleContext().frameNumber);
				                         }
				                      }
				                   }
			                     }
			                  }
			               }
						}
						return false;
				  });
				
				frame = 0;
			}
			
			if (GetTarget(0) == null)
				break;
			
			yield return YieldExtension.WaitForFixedUpdateOnce;
		}
		SoundManager.Instance.StopLoopedSound(128);
		
		// Close Claw
		if (animationPackedSprites.Count > 0 && animationPackedSprites[0] != null)
			animationPackedSprites[0].SetFrame(0, animationPackedSprites[0].GetCurAnim().GetCurPosition());
		
		canPerformActions = true;
	}
	
	/**
	 * Makes lens glow, fire and damage
	 */
	private IEnumerator FireLokisLens() 
	{
		this.StartSecureCoroutine(AnimateLokisLensRay());
		
		// Store target position and time it
		Vector3 targetScreenPos = GetTarget(0).GetScreenPosition();
		Point targetMapPos = GetTarget(0).GetMapPosition();
		for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_300MS; ++i)
		{
			yield return YieldExtension.WaitForFixedUpdateOnce;
		}
		
		if (building == null || building.hp.Get() <= 0)
			yield break;
		
		if (GetTarget(0) != null)
		{
			targetScreenPos = GetTarget(0).GetScreenPosition();
			targetMapPos = GetTarget(0).GetMapPosition();
		}
		
		// Hit the area around the last position of the target
		int damageRange = building.GetDamageRange();
		BattleContext battleContext = GameManager.GetBattleContext();
		battleContext.DetermineTarget(damageRange, targetMapPos, false, (troopsStack, troppStackLengths, troopStackCount) => 
		    {
				for (int i = 0; i < troopStackCount; ++i)
				{
					if (i < troopsStack.Length)
					{
		              Troop[] troops = troopsStack[i];
		
		              for (int j = 0; j < troppStackLengths[i]; ++j)
		              {
						if (j >= troops.Length)
							break;
						
		                 Troop attackable = troops[j];

		                 if (attackable != null && attackable.hp > 0 &&
		                     WorldStats.IsInScreenOval(targetScreenPos.x, targetScreenPos.y, damageRange, attackable.screenPosition.x, attackable.screenPosition.y) &&
							 !battleContext.isBattleFinished())
		                 {
		                    building.Attack(attackable);
		                 }
		              }
		           }
				}
				return false;
		   });
		
		// Glowy glowy zone
		int zoneIndex = building.GetImpactEffect();
		GameObject zoneObject = GameManager.Instance.resourceManager.GetObjectFromPool(mapManager.ExplosionPrefab[zoneIndex].name, mapManager.ExplosionPrefab[zoneIndex], mapManager.transform, false);
		RadiationZone zone = zoneObject.GetComponent<RadiationZone>();
		zone.Init(mapManager, building, targetScreenPos, targetMapPos);
		
		ClearTarget(0);
	}
	
	/// <summary>
	/// Aims the ray at the target, 110 units higher for flyers, re-reading the position after 0.2
	/// s. The ray is rotated toward the target, then its length (local y) grows to 0.01 per screen
	/// unit of distance in 0.1 s. A ray 250 units long ends at scale 2.5. Then its width collapses
	/// over 0.7 s while the hit blast shows on the target.
	/// </summary>
	private IEnumerator AnimateLokisLensRay()
	{
		SoundManager.Instance.PlaySound(144);
		
		Vector3 targetPos = GetTarget(0).screenPosition;
		if (GetTarget(0).isFlying)
			targetPos.y += 110;
		
		Transform spriteTransform = packedSprite.transform;
		UIPanel blast = spriteTransform.FindChild("Blast").GetComponent<UIPanel>();
		UIPanel energyCircle = spriteTransform.FindChild("EnergyCircle").GetComponent<UIPanel>();
		UIPanel hitBlast = spriteTransform.FindChild("HitBlast").GetComponent<UIPanel>();
		
		hitBlast.GetComponent<PackedSprite>().Color = Color.white;
			
		blast.gameObject.SetActive(true);
		energyCircle.gameObject.SetActive(true);
		blast.Dismiss();
		energyCircle.BringIn();
		yield return new WaitForSeconds(0.2f);
		
		// Adjust target position very slightly
		if (GetTarget(0) != null)
		{
			targetPos = GetTarget(0).screenPosition;
			if (GetTarget(0).isFlying)
				targetPos.y += 110;
		}

		Transform rayTransform = spriteTransform.FindChild("Ray");
		PackedSprite ray = rayTransform.GetComponent<PackedSprite>();

		Vector3 rayOriginPos = transform.localPosition + rayTransform.localPosition;
		Vector2 direction = targetPos - rayOriginPos;
		rayTransform.localEulerAngles = new Vector3(0, 0, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90);
		
		Vector3 targetScale = new Vector3(1, Vector2.Distance((Vector2)rayOriginPos, (Vector2)targetPos) * 0.01f, 1);
		rayTransform.localScale = new Vector3(1, 0, 1);
		
		ray.gameObject.SetActive(true);
		yield return this.StartSecureCoroutine(AnimationManager.SetToScale(ray.gameObject, 0.1f, targetScale)); // Grow
		
		targetScale.x = 0;
		
		energyCircle.Dismiss();
		hitBlast.transform.localPosition = new Vector3(targetPos.x - cachedTransform.localPosition.x, targetPos.y - cachedTransform.localPosition.y, -4);
		
		hitBlast.gameObject.SetActive(true);
		hitBlast.BringIn();
		
		yield return this.StartSecureCoroutine(AnimationManager.SetToScale(ray.gameObject, 0.7f, targetScale)); // Time it so that it matches the Skyshot
		
		ray.gameObject.SetActive(false);
		energyCircle.gameObject.SetActive(false);
		blast.gameObject.SetActive(false);
		hitBlast.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// 10000 damage is applied to end the building; for traps OnDamageReceived returns early, so
	/// `building` remains set.
	/// </summary>
	private void Selfdestruct()
	{
		// Kaboom!
		building.ReceiveDamages (10000, true);
		
		// Remove healthbar
		if (lifeBar != null && lifeBar.gameObject != null)
			lifeBar.gameObject.SetActive(false);
	}
	
	/**
	 * Smashes the ground and slows and damages every troop around the building
	 */
	private IEnumerator HitWithShockwave()
	{
		float duration = building.GetShootingSpeedSeconds();
		int durationFrames = building.GetShootingSpeed();
		long delay = WorldStats.SecondsToFrameNumbers(duration * 0.12f, WorldStats.TimeConversionApproximation.Floor);
		AnimateShockwaveHit(duration);
		
		// Wait for the fist to smack downward
		for (long i=0; i < delay; ++i)
		{
			yield return YieldExtension.WaitForFixedUpdateOnce;
		}
		
		if (building == null || building.hp.Get() <= 0)
			yield break;
		
		// Animate the waves
		if (packedSprite != null)
			packedSprite.GetComponent<ShockwaveWave>().AnimateShockwaveWaves(duration, building.GetDamageRange());
		
		// Store target position and time it
		Vector3 targetScreenPos = building.GetScreenPosition();
		Point targetMapPos = building.GetMapPosition();
		
		// Hit everything around
		int damageRange = building.GetDamageRange();
		float weaponSpeed = building.GetWeaponSpeed();
		BattleContext battleContext = GameManager.GetBattleContext();
		battleContext.DetermineTarget(damageRange, targetMapPos, false, (troopsStack, troppStackLengths, troopStackCount) => 
		    {
				for (int i = 0; i < troopStackCount; ++i)
				{
					if (i < troopsStack.Length)
					{
		              Troop[] troops = troopsStack[i];
		
		              for (int j = 0; j < troppStackLengths[i]; ++j)
		              {
						if (j >= troops.Length)
							break;
						
		                 Troop attackable = troops[j];

		                 if (attackable != null && attackable.hp > 0 &&
		                     WorldStats.IsInScreenOval(targetScreenPos.x, targetScreenPos.y, damageRange, attackable.screenPosition.x, attackable.screenPosition.y) &&
							 !battleContext.isBattleFinished())
		                 {
		                    building.Attack(attackable);
		                    attackable.Effects.Activate(TroopEffectType.Slow, GameManager.GetBattleContext().frameNumber, durationFrames + 1, weaponSpeed);
		                 }
		              }
		           }
				}
				return false;
		   });
		
		ClearTarget(0);
	}
	
	/**
	 * Jabs downwards at target, shake them and then draws back in
	 */
	private void AnimateShockwaveHit(float duration)
	{
		this.StartSecureCoroutine(AnimateShockwaveFist(duration));
		this.StartSecureCoroutine(AnimateShockwaveStone(duration));
		SoundManager.Instance.PlaySound(145);
	}
	
	/// <summary>
	/// Moves the fist in five steps taking 0.59 of the duration. It drops 19.8 units (0.3 of 66),
	/// shakes 3.3 up and back, rises to 19.8 above idle, and returns to idle. After each step it
	/// stops if the object is gone.
	/// </summary>
	private IEnumerator AnimateShockwaveFist(float duration)
	{
		if (packedSprite == null || packedSprite.transform == null)
			yield break;
		
		Transform towerTransform = packedSprite.transform;
		Transform fistTransform = towerTransform.Find ("SelectShadow/Fist");
		
		if (fistTransform == null || fistTransform.gameObject == null)
			yield break;
		
		GameObject fist = fistTransform.gameObject;
		Vector3 diffPos = new Vector3(0, 66, 0);
		Vector3 idlePos = fistTransform.localPosition;
		Vector3 upPos = idlePos + diffPos * 0.3f;
		Vector3 downPos = idlePos - diffPos * 0.3f;
		Vector3 downShakePos = downPos + diffPos * 0.05f;
		
		// Send arm down
		yield return this.StartSecureCoroutine(AnimationManager.MoveToPosition(fist, duration * 0.12f, downPos, AnimationManager.Pow4));
		if (fist == null)
			yield break;
		
		// Tremble
		yield return this.StartSecureCoroutine(AnimationManager.MoveToPosition(fist, duration * 0.05f, downShakePos, AnimationManager.Pow3));
		if (fist == null)
			yield break;
		yield return this.StartSecureCoroutine(AnimationManager.MoveToPosition(fist, duration * 0.05f, downPos, AnimationManager.Pow3));
		if (fist == null)
			yield break;
		
		// Retract arm a bit
		yield return this.StartSecureCoroutine(AnimationManager.MoveToPosition(fist, duration * 0.25f, upPos, AnimationManager.Pow2));
		if (fist == null)
			yield break;

		yield return this.StartSecureCoroutine(AnimationManager.MoveToPosition(fist, duration * 0.12f, idlePos, AnimationManager.Pow2));
	}
	
	/// <summary>
	/// Mirrors the fist. It rises 13.2 units (0.2 of 66), shakes 3.3 down and back, drops to 14.85
	/// below idle, and returns, over 0.59 of the duration.
	/// </summary>
	private IEnumerator AnimateShockwaveStone(float duration)
	{
		if (packedSprite == null || packedSprite.transform == null)
			yield break;
		
		Transform towerTransform = packedSprite.transform;
		Transform stoneTransform = towerTransform.Find ("SelectShadow/Stone");

		if (stoneTransform == null || stoneTransform.gameObject == null)
			yield break;
		
		GameObject stone = stoneTransform.gameObject;
		Vector3 diffPos = new Vector3(0, 66, 0);
		Vector3 idlePos = stoneTransform.localPosition;
		Vector3 upPos = idlePos + diffPos * 0.2f;
		Vector3 downPos = idlePos - diffPos * 0.225f;
		Vector3 upShakePos = upPos - diffPos * 0.05f;
		
		// Slam stone and shake
		yield return this.StartSecureCoroutine(AnimationManager.MoveToPosition(stone, duration * 0.12f, upPos, AnimationManager.Pow4));
		if (stone == null)
			yield break;
		
		yield return this.StartSecureCoroutine(AnimationManager.MoveToPosition(stone, duration * 0.05f, upShakePos, AnimationManager.Pow3));
		if (stone == null)
			yield break;
		
		yield return this.StartSecureCoroutine(AnimationManager.MoveToPosition(stone, duration * 0.05f, upPos, AnimationManager.Pow3));
		if (stone == null)
			yield break;
		
		// Retract arm to far back position
		yield return this.StartSecureCoroutine(AnimationManager.MoveToPosition(stone, duration * 0.25f, downPos, AnimationManager.Pow2));
		if (stone == null)
			yield break;
		
		yield return this.StartSecureCoroutine(AnimationManager.MoveToPosition(stone, duration * 0.12f, idlePos, AnimationManager.Pow2));
	}
	
	/// <summary>
	/// Places the cloud at the negated offset raised by 100. Clouds below the origin (negative y)
	/// go behind at z 0.05, others in front at z -0.31.
	/// </summary>
	private void GenerateParticleCloud(float x, float y)
	{
		ParticleGenerator partGenerator = GetComponent<ParticleGenerator>();
		if (partGenerator != null)
		{
			partGenerator.startPosition = new Vector3(-x, -y + 100, y < 0 ? 0.05f : -0.31f);
			partGenerator.InstantiateNewParticleCloud();
		}
	}
	
	/// <summary>
	/// Zero or negative loot shows nothing; otherwise a pickup icon pops from the building.
	/// </summary>
	void OnLootStolen(int damages, int quantityLooted, BuildingStats.BuildingProductionType type)
	{
		if (quantityLooted <= 0)
			return;

		// Cash icon waiting
		this.StartSecureCoroutine(TriggerCollectAnimation(type, quantityLooted));
	}
	
	/// <summary>
	/// Traps and finished battles are ignored. A building reaching zero HP starts its explosion and
	/// is then destroyed right away. That order lets the explosion coroutine read the building
	/// before cleanup clears it.
	/// </summary>
	void OnDamageReceived()
	{
		if (building == null || building.IsTrap() || GameManager.GetBattleContext() == null || GameManager.GetBattleContext().isBattleFinished())
			return;
		
		if (!building.IsAlive())
		{
			// Trigger explosion animation
			this.StartSecureCoroutine(TriggerExplosion());
			
			DestroyBuilding();
		}
		else
		{
			UpdateHealthBar ();
		}
	}
	
	/// <summary>
	/// The bar appears on the first HP change from max and then tracks the current HP.
	/// </summary>
	void UpdateHealthBar()
	{
		// Update health bar
		if (building.GetHP() != building.GetMaxHP() && lifeBar != null)
		{
			if (!lifeBar.gameObject.activeSelf)
				lifeBar.gameObject.SetActive (true);
			lifeBar.CurrentValue = building.GetHP();
		}
	}
	
	/// <summary>
	/// Removes the building from pathfinding and notifies the battle. Star banners are checked only
	/// once the battle has started. Ends with CleanupBuilding, which nulls `building` so running
	/// coroutines stop at their next check.
	/// </summary>
	void DestroyBuilding()
	{
		GameManager.GetBattleContext().Defender.RemoveBuildingFromPathfindGrids(building);
		GameManager.GetBattleContext().OnDefenderBuildingDestroyedEvent(building);

		if (GameManager.GetBattleContext().BattleStarted)
		{
			CheckForStarEarned();
		}
		
		if (lifeBar != null && lifeBar.gameObject.activeSelf)
			lifeBar.gameObject.SetActive(false);
		
		CleanupBuilding();
	}
	
	/// <summary>
	/// Collects a line for each star earned but not yet shown, townhall, 50% and 100%, joined by
	/// newlines, and marks each as shown so it appears once. At three stars it plays the cinematic
	/// and delays this building's explosion; otherwise it plays the normal sequence.
	/// </summary>
	void CheckForStarEarned()
	{
		string huds = string.Empty;
		if ((GameManager.GetBattleContext().starTownhallEarned && !ImportantGameObjectHolder.attackUIManager.starTownhallDisplayed && building.IsTownhall()))
		{
			ImportantGameObjectHolder.attackUIManager.starTownhallDisplayed = GameManager.GetBattleContext().starTownhallEarned;
			huds = "{attack_star_th_destroyed}";
		}
		
		if ((GameManager.GetBattleContext().star50PercentEarned && !ImportantGameObjectHolder.attackUIManager.star50PercentDisplayed))
		{
			ImportantGameObjectHolder.attackUIManager.star50PercentDisplayed = GameManager.GetBattleContext().star50PercentEarned;
			huds = (huds != string.Empty ? huds + "\n" : string.Empty) + "{attack_star_50_percent}";
		}
		if ((GameManager.GetBattleContext().star100PercentEarned && !ImportantGameObjectHolder.attackUIManager.star100PercentDisplayed))
		{
			ImportantGameObjectHolder.attackUIManager.star100PercentDisplayed = GameManager.GetBattleContext().star100PercentEarned;
			huds = (huds != string.Empty ? huds + "\n" : string.Empty) + "{attack_star_100_percent}";
		}
		
		if (huds != string.Empty)
		{
			if (GameManager.GetBattleContext().GetNumberOfStarsEarned() == 3)
			{
				mapManager.StartSecureCoroutine(mapManager.StarEarnedSequenceCinematic(this, huds));
				delayBuildingExplosion = true;
			}
			else
			{
				mapManager.StartSecureCoroutine(mapManager.StarEarnedSequence(this, huds));
			}
		}
	}
	
	
	/// <summary>
	/// Only runs when the reward effect feature is available, and for nectar only once nectar is
	/// introduced. Gold uses reward prefab 0, beer 1 and any other type 3. The icon starts at the
	/// building and is sent 15 units to the right.
	/// </summary>
	private IEnumerator TriggerCollectAnimation(BuildingStats.BuildingProductionType type, float extraQuantity)
	{
		if (Device.IsFeatureInstanceAvailable(Device.GameFeature.RewardBehaviourEffect))
		{
			if (type != BuildingStats.BuildingProductionType.Nectar || GameManager.Instance.isNectarIntroduced)
			{
				int rewardIndex = type == BuildingStats.BuildingProductionType.Gold ? 0 : (type == BuildingStats.BuildingProductionType.Beer ? 1 : 3);
				
				GameObject go = GameManager.Instance.resourceManager.GetObjectFromPool(mapManager.RewardsPrefab[rewardIndex].name, mapManager.RewardsPrefab[rewardIndex], mapManager.transform, false);
				RewardBehaviour rb = go.GetComponent<RewardBehaviour>();
				
				rb.transform.localPosition = buildingPosition;
				rb.collectLifeTime = 30;
				rb.lifetime = 10;
				rb.fallOnSide = true;
				rb.Init(new Vector3(rb.transform.localPosition.x + 15, rb.transform.localPosition.y, -2), extraQuantity, true);
			}
		}
		yield break;
	}
	
	/**		
	 *	For overriding 	
	 */	
	protected virtual void TowerSpecialBehaviourUpdate() {} 
	
	/// <summary>
	/// Cleans up the building, unsubscribes from battle exit (OnDisable repeats this, which is
	/// harmless for a removed handler) and drops the map manager.
	/// </summary>
	void OnDestroy()
	{
		CleanupBuilding();
		if (ImportantGameObjectHolder.attackUIManager != null)
			ImportantGameObjectHolder.attackUIManager.OnEndBattleExitEvent -= BattleExit;
		OnDisable();
		mapManager = null;
	}
	
	/// <summary>
	/// Unsubscribes the handlers Init added and nulls `building`; calling it again is harmless
	/// because of the null check.
	/// </summary>
	private void CleanupBuilding()
	{
		if (building != null)
		{
			building.LootStolenEvent -= OnLootStolen;
			building.DamageReceivedEvent -= OnDamageReceived;
			if (building.IsTower())
				building.AbilityActivatedEvent -= abilityMarker.ShowAbility;
		}
		building = null;
	}

	/// <summary>
	/// Each enable clears the stop flag and rejoins the battle exit event that OnDisable leaves.
	/// </summary>
	private void OnEnable ()
	{
		stopUpdate = false;
		if (ImportantGameObjectHolder.attackUIManager != null)
		{
			ImportantGameObjectHolder.attackUIManager.OnEndBattleExitEvent += BattleExit;
		}
	}
	
	private void OnDisable ()
	{
		if (ImportantGameObjectHolder.attackUIManager != null)
		{
			ImportantGameObjectHolder.attackUIManager.OnEndBattleExitEvent -= BattleExit;
		}
	}
	
	/// <summary>
	/// Leaving the battle freezes both update loops and stops every coroutine on this behaviour,
	/// including trap and attack animations mid-sequence.
	/// </summary>
	void BattleExit ()
	{
		stopUpdate = true;
		this.StopAllCoroutines();
	}
}
