/*
 * Runs one troop on the battle map, whether an attacker, a defender that leaves a guild building,
 * or a spawned unit, by reacting to Unity's FixedUpdate and Update callbacks. Each fixed step
 * updates effects, runs type-specific hooks in FixedUpdatePartial, and then goes through a fixed
 * chain: death, forced attack, done, dragging, immobilized, falling, walking and attacking.
 * Targets are chosen in StartDetermineTarget, which branches to the defender, pacifist or attacker
 * logic; the base class then walks the resulting path one step at a time. Attacks are paced by
 * lastShootingFrame and carried out by coroutines that wait a set number of fixed frames before
 * they deal damage or fire bullets. Troops record who is fighting them through the attackers
 * lists, kept by NotifyAttackee and UnnotifyAttackee. Every cleanup path must unhook events and
 * tell those attackers to drop this troop as a target.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using SOLNOZO.Model;
using SOLNOZO.Pathfinder;
using DalviVan.SecureTypes;

public class TroopAttackBehaviour : TroopBehaviour
{
    /// <summary>
    /// Seconds that the heal frame of troopEffectMarker stays visible. Update counts
    /// healMarkerTimer down with Time.deltaTime and then goes back to showing courage or bloodrage
    /// markers.
    /// </summary>
    const float HEAL_MARKER_DISPLAY_TIME = 2.0f;

    /// <summary>
    /// Ordered queue of walls for a wall breaker, filled by SetTargetBuildingForWallBreaker. While
    /// the attacker's wallBreakerSpecialTarget flag is set, DetermineTargetWallBreaker always aims
    /// at element 0. OnBuildingDestroyed removes each fallen wall so the next one moves to the
    /// front.
    /// </summary>
    private List<Building> wallBreakerBuildings = new List<Building> ();

    /// <summary>
    /// Countdown in seconds, used by both dragon types. FixedUpdatePartial lowers it by
    /// Time.fixedDeltaTime each fixed step, and it is reset from GetShootingStartingHeight. The
    /// SecureFloat is cast to float and back for every change.
    /// </summary>
    public SecureFloat dragonCounter = (SecureFloat)0f;
    /// <summary>
    /// For the egg, stops SpawnDragon from starting twice. For the whispering dragon, marks the
    /// one-second spawn phase that ends with an egg being released.
    /// </summary>
    private bool spawningDragon;
    /// <summary>
    /// Set by FixedUpdatePartial so that FixedUpdate stops after its death check for this step. It
    /// is cleared at the start of every FixedUpdatePartial.
    /// </summary>
    private bool partialReturn = false;

    private GameObject eggCounterGO;
    private SpriteText eggCounterText;
    /// <summary>
    /// Last whole number shown on the egg counter. It starts at -1 so the first countdown value is
    /// always written.
    /// </summary>
    private int m_displayedTime = -1;

    protected AttackMapManager mapManager;
    private HealthBar lifeBar = null;
    private PackedSprite troopEffectMarker;
    private AbilityMarker abilityMarker;

    public bool attack = false;
    public bool unstoppableAttack = false;
    public bool forcedAttackStop = false;

    /// <summary>
    /// Height above startPosition during the drop-in. Falling() lowers it by a growing speed each
    /// fixed step and ends the fall once it drops below 20.
    /// </summary>
    private float fallingDistance = 100.0f;
    private float speed;
    /// <summary>
    /// Evaluated when the component is constructed. If fixedDeltaTime is 0.02, gravity is 0.6,
    /// speed after n steps is 0.6n, and the distance fallen is 0.3n(n+1). At step 16 that is 81.6,
    /// so fallingDistance goes below 20 and the troop lands.
    /// </summary>
    private float gravity = 30.0f * Time.fixedDeltaTime;
    private Vector3 startPosition;

    private bool playingVictory = false;
    /// <summary>
    /// Snapshot of the sprite animation taken by OnImmobilize, so the same animation and frame can
    /// resume when immobilization ends.
    /// </summary>
    private struct SavedAnimState
    {
        public int id;
        public int frame;
        public bool wasAnimating;
    }

    /// <summary>
    /// Building a defender belongs to. Its in-range attacker lists drive defender targeting, and
    /// its door is where an idle defender walks back to.
    /// </summary>
    public BuildingAttackBehaviour guildBuilding;
    /// <summary>
    /// True once a defender has nothing to fight and has started heading home or spreading out. It
    /// stops UpdateForIdleDefender from searching again every step unless a threat enters range.
    /// </summary>
    private bool idle;
    /// <summary>
    /// Frame counter with two users. The FixedUpdate fallback re-searches targets for pacifists
    /// only after it reaches the 3000 ms frame count, and DetermineTargetsToAffect resets it each
    /// time it applies buffs every 400 ms. Starting at the 3000 ms value lets the first pacifist
    /// search run at once.
    /// </summary>
    private int pacifistCounter = WorldStats.FRAME_NUMBER_FOR_3000MS;

    /// <summary>
    /// Troop this unit is fighting. Its attackers list holds this unit while the link lasts, so the
    /// link is always removed through UnnotifyAttackee.
    /// </summary>
    protected TroopAttackBehaviour targetTroopBehaviour;
    /// <summary>
    /// Units that have told this troop they target it, through NotifyAttackee. When this troop goes
    /// away, each of them gets OnTargetTroopDestroyed.
    /// </summary>
    public List<TroopAttackBehaviour> attackers = new List<TroopAttackBehaviour>();

    /// <summary>
    /// Building picked by the player for a hero. It wins over automatic targeting until it dies or
    /// cannot be reached.
    /// </summary>
    private Building selectedHeroTargetBuilding;
    /// <summary>
    /// Map tile picked by the player for a hero. It is kept until a path ends exactly on it, so
    /// later retargeting retries the move.
    /// </summary>
    private Point selectedHeroTargetPosition;

    /// <summary>
    /// Tile the hero was last ordered to move to. StartDetermineTarget clears it.
    /// </summary>
    public Point heroFinalDestination = null;

    /// <summary>
    /// Reports a new target or destination position. SetHeroTargetBuilding and MoveToPosition
    /// invoke it directly, so a handler must be attached before they are used.
    /// </summary>
    public event OnTargetChangedHandler TargetChangedEvent;
    /// <summary>
    /// Target captured when a Ragnar or Alviss attack starts. During an unstoppable attack,
    /// FixedUpdate compares it with the current target to decide on forcedAttackStop, and the
    /// delayed damage uses it after the live target fields have changed.
    /// </summary>
    private IAttackable storedAttackTarget;

    /// <summary>
    /// Set when Init is given a destination for a troop that is not a wall breaker. The troop then
    /// walks to that point and spawns subunits, and StartDetermineTarget does nothing for it.
    /// </summary>
    private bool hasDestination;
    /// <summary>
    /// Guards SpawnSubunits so the spawning coroutine starts only once.
    /// </summary>
    private bool spawningSubunits;

    /// <summary>
    /// Drag movement set by StartDraggingTowardsPosition. While it lasts, FixedUpdate moves the
    /// troop by dragSpeed per step and skips all targeting.
    /// </summary>
    private bool isDragging;
    private Vector3 dragTarget;
    private float dragSpeed;

    /// <summary>
    /// When set before Init, the troop skips the drop-in fall.
    /// </summary>
    public bool spawnOnGround;
    /// <summary>
    /// Animation index shown at start instead of the default landing frame; -1 means none. For the
    /// whispering dragon it also prevents the spawn notification in InitPartial.
    /// </summary>
    public int customAnimOnStart = -1;

    /// <summary>
    /// Tile where the last wall-breaker direction scan started. It is null until the first
    /// DetermineTargetWallBreaker or SetTargetBuildingForWallBreaker call.
    /// </summary>
    private Point wallBreakerStart;
    /// <summary>
    /// Direction a wall breaker keeps scanning in. The scan methods clamp it to steps of -1, 0 or 1
    /// per axis, and (0,0) turns direction scanning off.
    /// </summary>
    private Point wallBreakerDirection;

    internal PetBehaviour Pet
    {
        get;
        private set;
    }

    private bool isHero = false;

    /// <summary>
    /// Asks the resource manager for the pet prefab by name. The pet is created later in
    /// OnPetInstantiated, so Pet stays null until that callback runs.
    /// </summary>
    private void InstantiatePet()
    {
        string petRessourceName = PetBehaviour.GetPrefabName((troop as Hero).Pet);
        GameManager.Instance.resourceManager.RegisterSpriteToUpdate(gameObject, petRessourceName, OnPetInstantiated);
    }

    /// <summary>
    /// Gives the pet the same parent as the troop, so it is not a child of the troop. It follows
    /// through SetOrigin with a 35 unit offset, and it starts its own fall to match the hero's
    /// drop-in.
    /// </summary>
    private void OnPetInstantiated(GameObject hero, GameObject petPrefab)
    {
        Pet = (UnityEngine.Object.Instantiate(petPrefab) as GameObject).GetComponent<PetBehaviour>();
        Pet.transform.parent = transform.parent;
        Pet.SetOrigin(transform, 35f);
        Pet.PrepareFall();
    }

    /// <summary>
    /// Single entry point for choosing a target. It clears attack and step state and returns early
    /// for destination troops. It then dispatches by role and, after that, prepares the first
    /// walking step toward whatever was chosen.
    /// </summary>
    public void StartDetermineTarget()
    {
        attack = false;
        isPlayingIdleAnimation = false;
        troop.positionUsedNextToTarget = Vector3.zero;
        heroFinalDestination = null;

		if (hasDestination)
			return;

        if (isDefender) // defender
        {
            DetermineTargetDefender();
        }
        else if (troop.IsPacifist()) // pacifist
        {
            DetermineTargetPacifist();
        }
        else // attacker
        {
            DetermineTargetAttacker();
        }

        // A target that has already died is removed from the defender's pathfinding grids, so
        // later paths stop routing to it.
        if (targetBuilding != null && !targetBuilding.IsAlive())
        {
            GameManager.GetBattleContext().Defender.RemoveBuildingFromPathfindGrids(targetBuilding);
        }

        PrepareFirstStep();
    }

    private void DetermineTargetAttacker()
    {
        // A hero with a pending move order keeps moving there instead of looking for targets.
        if (isHero && selectedHeroTargetPosition != null)
        {
            MoveToPosition(selectedHeroTargetPosition);
            return;
        }
        else
        {
            Player defender = GameManager.GetBattleContext().Defender;

            // FindDefenderAttackingThisTroop first removes dead attackers at the front of the
            // list. It returns the index of the first attacker that is actively attacking, or -1.
            int attackerIndex = FindDefenderAttackingThisTroop();

            // When someone is attacking this troop, it fights back against the closest of its
            // attackers, unless it is a wall-targeting troop, which never turns on troops.
            if (attackerIndex >= 0 && troop.GetTargetType () != TroopStats.TargetType.Wall)
            {
                PathfindGrid pathfindGrid = defender.GetPathfindGridWithoutTarget(troop.IsFlying(), isDefender, true);
                targetTroopBehaviour = DeterminePathToClosestTroop(pathfindGrid, troop.GetShootingRange(), defender.GetFullMapCache(), attackers, true);
            }

            // Falls through to buildings when no troop target was set. A hero that still has moves
            // left on a player-given path keeps that path instead.
            if (targetTroop == null && (!isHero || movesToTarget == null || movesToTarget.Count == 0)) // No one attacking or could be reached -> go forward
            {
                if(troop.GetTargetType () == TroopStats.TargetType.Wall)
                {
                    DetermineTargetWallBreaker ();
                }
                else if (troop.GetTargetType() != TroopStats.TargetType.RandomDefense)
				{
					PathfindGrid pathfindGrid = null;
					// A live, hero-selected building gets a grid aimed only at that building.
					// Otherwise the selection is cleared and the grid is built for the troop's
					// preferred target type.
					if (selectedHeroTargetBuilding != null && selectedHeroTargetBuilding.IsAlive())
					{
						pathfindGrid = defender.GetPathfindGrid(selectedHeroTargetBuilding, troop.IsFlying(), false);
					}
					else
					{
						selectedHeroTargetBuilding = null;
						pathfindGrid = defender.GetPathfindGrid(troop.GetTargetType(), troop.IsFlying());
					}

					// Fallback chain. If the preferred type has no targets, any building is used.
					// If the grid still reports none while buildings are alive, its cached data is
					// cleared and the All grid is fetched again.
					if (pathfindGrid.TargetsCount == 0 && troop.GetTargetType() != TroopStats.TargetType.All)
					{
						pathfindGrid = defender.GetPathfindGrid(TroopStats.TargetType.All, troop.IsFlying());
					}
					if (pathfindGrid.TargetsCount == 0 && defender.HasBuildingsAlive())
					{
						pathfindGrid.ClearData();
						pathfindGrid = defender.GetPathfindGrid(TroopStats.TargetType.All, troop.IsFlying());
					}
					// When no path exists, a hero drops its selected building, and the next step's
					// fallback searches again without it. Any other troop is marked done, so
					// FixedUpdate only plays its idle animation from then on.
					if (!DeterminePathToTarget(pathfindGrid, troop.GetShootingRange(), defender.GetFullMapCache(), false))
					{
						if (isHero && selectedHeroTargetBuilding != null)
						{
							selectedHeroTargetBuilding = null;
						}
						else
						{
							done = true;
						}
					}
                }
                else
                {
                    // RandomDefense troops follow the same fallback chain but never use a
                    // hero-selected building, and they pass true as the last argument of
                    // DeterminePathToTarget.
                    selectedHeroTargetBuilding = null;
                    PathfindGrid pathfindGrid = null;
                    pathfindGrid = defender.GetPathfindGrid(troop.GetTargetType(), troop.IsFlying());

                    if (pathfindGrid.TargetsCount == 0 && troop.GetTargetType() != TroopStats.TargetType.All)
                    {
                        pathfindGrid = defender.GetPathfindGrid(TroopStats.TargetType.All, troop.IsFlying());
                    }
                    if (pathfindGrid.TargetsCount == 0 && defender.HasBuildingsAlive())
                    {
                        pathfindGrid.ClearData();
                        pathfindGrid = defender.GetPathfindGrid(TroopStats.TargetType.All, troop.IsFlying());
                    }
                    if (!DeterminePathToTarget(pathfindGrid, troop.GetShootingRange(), defender.GetFullMapCache(), true))
                    {
                        done = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Chooses a wall for a wall breaker in stages. First comes the player's queued wall list.
    /// Otherwise the first call scans the four axes around the troop for a wall junction and
    /// remembers that direction, and later calls keep scanning in the remembered direction. If none
    /// of this yields a wall, the troop aims at the town hall, and if that is dead, at the nearest
    /// wall or finally any building.
    /// </summary>
    private void DetermineTargetWallBreaker ()
    {
        Player defender = GameManager.GetBattleContext().Defender;

        // With the special-target flag set, only the head of the player-chosen queue is
        // considered.
        if (GameManager.GetBattleContext ().Attacker.wallBreakerSpecialTarget)
        {
            if (wallBreakerBuildings.Count > 0)
            {
                Building selectedTarget = wallBreakerBuildings [0];
                if (selectedTarget != null)
                {
                    PathfindGrid pathfindGrid = defender.GetPathfindForWallBreaker (selectedTarget);
                    DeterminePathToTarget (pathfindGrid, troop.GetShootingRange (), defender.GetFullMapCache (), false);

                    if (targetBuilding != null)
                    {
                        // Stores the grid used for this wall so it is kept with the wall breaker's
                        // target.
                        defender.StorePathfindGridForWallbreaker (pathfindGrid, targetBuilding);
                    }
                }
            }
        }
        else 
        {
            // Runs only on the first call for a real wall breaker, while wallBreakerStart is still
            // null.
            if(troop.GetType () == TroopType.WALL_BREAKER && wallBreakerStart == null)
            {
                PathfindGrid pathfindGrid = defender.GetPathfindForWallBreaker (defender.townHall);
                DeterminePathToTarget (pathfindGrid, troop.GetShootingRange (), defender.GetFullMapCache (), false);

                // The town hall path just computed is dropped as a target. The axis scan decides
                // which wall is attacked.
                targetBuilding = null;
                Building wallTarget = WallBreakerCash ();

                if (wallTarget != null)
                {
                    pathfindGrid = defender.GetPathfindForWallBreaker (wallTarget);
                    DeterminePathToBuilding (pathfindGrid, wallTarget.GetMapPosition (), defender.GetFullMapCache ());

                    defender.StorePathfindGridForWallbreaker (pathfindGrid, wallTarget);
                    // Remembers the offset to the chosen wall, for example troop (10,10) and wall
                    // (15,10) give (5,0). CheckWallBreakerDirection later clamps this to (1,0).
                    wallBreakerDirection = new Point (wallTarget.GetMapPosition ().X - troop.GetMapPosition ().X, wallTarget.GetMapPosition ().Y - troop.GetMapPosition ().Y);
                }
                else 
                {
                    // No junction found, so direction scanning stays off for later calls.
                    wallBreakerDirection = new Point (0, 0);
                }
            }

            // Later calls keep walking the remembered direction from the last start tile while no
            // target is set yet.
            if (targetBuilding == null && wallBreakerStart != null && wallBreakerDirection != null &&  (wallBreakerDirection.X != 0 || wallBreakerDirection.Y != 0))
            {
                Building targetBuilding = CheckWallBreakerDirection ();

                if (targetBuilding != null)
                {
                    PathfindGrid pathfindGrid = defender.GetPathfindForWallBreaker (targetBuilding);
                    DeterminePathToTarget (pathfindGrid, targetBuilding.GetShootingRange (), defender.GetFullMapCache (), false);

                    if (this.targetBuilding != null)
                    {
                        defender.StorePathfindGridForWallbreaker (pathfindGrid, this.targetBuilding);
                    }
                }
                else 
                {
                    // Nothing more in that direction, so direction scanning is turned off.
                    wallBreakerDirection = new Point (0, 0);
                }
            }
        }
        // Updated on every call, so the next direction scan starts from wherever the troop is now.
        wallBreakerStart = troop.GetMapPosition ();

        //check for closest building/s
        Point troopPos = troop.GetMapPosition ();
        List<KeyValuePair<int, Building>> list = defender.GetBuildingsListByDistance (troopPos);

        Building townHall = defender.townHall;

        //check for town hall
        if (targetBuilding == null || !targetBuilding.IsWall ())
        {
            if (townHall.IsAlive ())
            {
                PathfindGrid pathfindGrid = defender.GetPathfindGrid (townHall, troop.IsFlying (), false);

                DeterminePathToTarget (pathfindGrid, troop.GetShootingRange (), defender.GetFullMapCache (), false);
                defender.StorePathfindGridForWallbreaker (pathfindGrid, townHall);
            }
        }

        // Still no wall or town hall, for example because the town hall is dead. The troop then
        // goes for any wall, or any building once no wall is alive, using the ground grid.
        if (targetBuilding == null || (!targetBuilding.IsWall () && !targetBuilding.IsTownhall() ))
        {
            PathfindGrid pathfindGrid;

            if (defender.IsAnyWallAlive ())
            {
                pathfindGrid = defender.GetPathfindGrid (SOLNOZO.Model.TroopStats.TargetType.Wall, false);
            }
            else 
            {
                pathfindGrid = defender.GetPathfindGrid (SOLNOZO.Model.TroopStats.TargetType.All, false);
            }

            DeterminePathToTarget (pathfindGrid, troop.GetShootingRange (), defender.GetFullMapCache (), false);
        }
    }

    /// <summary>
    /// A pacifist walks to the closest troop in mapManager.releasedTroops and idles when there is
    /// none. FixedUpdate retries the search later.
    /// </summary>
    private void DetermineTargetPacifist()
    {
        PathfindGrid pathfindGrid = GameManager.GetBattleContext().Defender.GetPathfindGridWithoutTarget(troop.IsFlying(), false, false);
        targetTroopBehaviour = DeterminePathToClosestTroop(pathfindGrid, troop.GetShootingRange(), GameManager.GetBattleContext().Defender.GetFullMapCache(), mapManager.releasedTroops, false);
        if (targetTroop == null)
        {
            PlayIdleAnimation();
        }
    }

    /// <summary>
    /// A defender drops its previous victim and picks the least-attacked visible enemy among the
    /// intruders listed by its guild building. Ranged defenders use the full in-range list, and
    /// melee defenders use only the ground list. With no enemy, it walks back to the building's
    /// door, or spreads out once if the building is gone or of type 43.
    /// </summary>
    private void DetermineTargetDefender()
    {
        if (targetTroopBehaviour != null)
        {
            targetTroopBehaviour.UnnotifyAttackee(this);
            targetTroopBehaviour = null;
        }

        List<TroopAttackBehaviour> rangedEnemyTroops = (troop.GetShootingRange() > 0) ? guildBuilding.attackerTroopsInRange : guildBuilding.attackerGroundTroopsInRange;
        Player defender = GameManager.GetBattleContext().Defender;
        if (rangedEnemyTroops.Count > 0)
        {
            PathfindGrid pathfindGrid = defender.GetPathfindGridWithoutTarget(troop.IsFlying(), isDefender, true);
            TroopAttackBehaviour target = FindLeastAttackedEnemy(rangedEnemyTroops);
            if(target != null)
                targetTroopBehaviour = DeterminePathToTroop(pathfindGrid, troop.GetShootingRange(), defender.GetFullMapCache(), target, true);
        }
        if (targetTroopBehaviour != null)
        {
            // Registers this defender with its victim, so the victim can fight back and is told
            // when the defender goes away.
            targetTroopBehaviour.NotifyAttackee(this, false);
            idle = false;
        }
        else
        {
            targetTroop = null;

            // The door is a destination only while the guild building data exists, is alive, and
            // its type is not 43.
            if( guildBuilding.GetBuildingData () != null && guildBuilding.GetBuildingData().IsAlive () && guildBuilding.GetBuildingData ().GetType () != 43)
            {
                Point guildDoorPosition = guildBuilding.GetDoorPosition();
                PathfindGrid pathfindGrid = defender.GetPathfindGrid(guildDoorPosition, troop.IsFlying());
                DeterminePathToTarget(pathfindGrid, 0, defender.GetFullMapCache(), false);
                // idle stops UpdateForIdleDefender from searching again every step while no threat
                // is in range.
                idle = true;
            }
            else if (!idle)
            {
                SpreadAroundTarget();
                idle = true;
            }
        }
    }

    /// <summary>
    /// Handles a player-chosen wall target for a wall breaker. It converts the screen point to a
    /// map cell and clears all current targets. It then records the direction from the troop to the
    /// building and builds the wallBreakerBuildings queue. The cell must hold a building, because
    /// its position is read straight away.
    /// </summary>
    public void SetTargetBuildingForWallBreaker(Vector3 destination)
    {
        Point destinationPoint = WorldStats.ScreenToMap(destination);
        Building[,] mapCache = GameManager.GetBattleContext().Defender.GetFullMapCache();
        Building selectedBuilding = mapCache[destinationPoint.X, destinationPoint.Y];

        this.attack = false;
        this.movesToTarget = null;
        this.targetBuilding = null;
        this.targetTroop = null;
        this.selectedHeroTargetPosition = null;
        this.selectedHeroTargetBuilding = null;

        this.wallBreakerStart = troop.GetMapPosition ();
        this.wallBreakerDirection = new Point (selectedBuilding.GetMapPosition ().X - troop.GetMapPosition ().X, selectedBuilding.GetMapPosition ().Y - troop.GetMapPosition ().Y);

        // The grid aims at the chosen building and is used only for the reachability test below.
        PathfindGrid pathfindGrid = GameManager.GetBattleContext().Defender.GetPathfindGrid (selectedBuilding, this.troop.IsFlying(), false);

        this.wallBreakerBuildings = new List<Building> ();
        // If the chosen building can be reached, the queue holds it first, followed by the
        // junction walls beyond it in the same direction. The scan starts at the building itself,
        // and the loop begins at step 1, so the building is not found twice.
        if (CanWallBreakerReachTarget (pathfindGrid, selectedBuilding.GetMapPosition (), mapCache)) 
        {
            wallBreakerBuildings = GetWallBreakerBuildings (selectedBuilding.GetMapPosition ());
            wallBreakerBuildings.Insert (0, selectedBuilding);
        } 
        else 
        {
            // If it cannot be reached, the queue holds the junction walls between the troop and
            // the chosen building and beyond it, scanned from the troop's own tile.
            this.wallBreakerBuildings = GetWallBreakerBuildings (this.wallBreakerStart);
        }
    }

    /// <summary>
    /// Setup for specific troop types, run at the end of Init. An egg gets a countdown label just
    /// above its sprite and starts its timer. A whispering dragon starts its egg-laying timer and,
    /// unless it was given a start animation, tells the map manager it spawned. A ghost is drawn at
    /// half alpha.
    /// </summary>
    public void InitPartial(AttackMapManager mapManager, Troop troop, Vector3 deltaForDisplay, bool isPlaceholder, Vector3 destination)
    {
        if (troop.GetType() == TroopType.SPECIAL_DRAGON)
        {
            if (eggCounterGO == null)
            {
                // The label object is created once and reused if InitPartial runs again on the
                // same component.
                eggCounterGO = UnityEngine.Object.Instantiate(mapManager.DrekiTimer) as GameObject;
                eggCounterGO.transform.parent = packedSprite.transform;
                eggCounterGO.transform.localScale = Vector3.one;
                eggCounterGO.transform.localPosition = new Vector3(0f, 15f, -0.0001f);
            }

            eggCounterText = eggCounterGO.GetComponent<SpriteText>();
            EnableEggCounter(mapManager.CheckCounterVisability(this));
            // The value from GetShootingStartingHeight is used here as the hatching time in
            // seconds.
            dragonCounter = (SecureFloat)troop.GetShootingStartingHeight();
        }
        else if (troop.GetType() == TroopType.WHISPERING_DRAGON)
        {
            dragonCounter = (SecureFloat)troop.GetShootingStartingHeight();
            if (customAnimOnStart == -1)
            {
                mapManager.PlayerSpawnDragon();
            }
        }
        else if (troop.GetType() == TroopType.GHOST)
        {
            packedSprite.Color = new Color(1f, 1f, 1f, 0.5f);
            troop.Effects.SetSpriteAlphaLock(true);
        }
    }

    /// <summary>
    /// Per-step hook for special types. Returning true makes FixedUpdate return at once, which an
    /// egg does every step because eggs never walk or fight. Setting partialReturn instead lets
    /// FixedUpdate run its death check first and then return.
    /// </summary>
    private bool FixedUpdatePartial()
    {
        partialReturn = false;

        // Victorious or dead troops skip these hooks, so FixedUpdate can run the death handling.
        if (playingVictory || !troop.IsAlive())
        {
            return false;
        }

        if (troop.GetType() == TroopType.SPECIAL_DRAGON)
        {
            dragonCounter = (SecureFloat)((float)dragonCounter - Time.fixedDeltaTime);

            if ((float)dragonCounter < 0f && !spawningDragon)
            {
                // Hatching starts once, and the egg is removed from the manager's egg list at the
                // same moment.
                MonoBehaviorExt.StartSecureCoroutine(this, SpawnDragon(), null);
                mapManager.RemoveEgg(this);
                spawningDragon = true;
            }

            if ((float)dragonCounter >= 0f)
            {
                // Shows whole seconds rounded up. For example, 3.4 gives 4.4 and shows 4, and 0.2
                // shows 1. The value is capped at 50, and the text is rewritten only when the
                // number changes.
                int displayedTime = (int)Mathf.Clamp((float)dragonCounter + 1f, 0f, 50f);
                if (displayedTime != m_displayedTime)
                {
                    UpdateCounter(displayedTime);
                    m_displayedTime = displayedTime;
                }
            }

            return true;
        }

        // Whispering dragon cycle. When the countdown reaches zero and the manager allows it, the
        // dragon enters a one-second spawn phase with animation 27 and sound 154, and
        // partialReturn keeps it still. When that second runs out, an egg is released at its
        // position and the countdown restarts. If spawning was not allowed, only the countdown
        // restarts.
        if (troop.GetType() == TroopType.WHISPERING_DRAGON)
        {
            dragonCounter = (SecureFloat)((float)dragonCounter - Time.fixedDeltaTime);

            if (spawningDragon && (float)dragonCounter >= 0f)
            {
                partialReturn = true;
            }

            // Waits for a running attack animation to finish before starting or ending a spawn
            // phase.
            if ((float)dragonCounter <= 0f && !isPlayingAttackAnimation)
            {
                if (!spawningDragon && mapManager.CanSpawnDragon())
                {
                    // Sets the smoother's old and new positions to the same point, so the sprite
                    // stays put for the spawn phase.
                    m_positionSmoother.SetData(transform.localPosition, transform.localPosition);
                    spawningDragon = true;
                    dragonCounter = (SecureFloat)1f;

                    if (!isPlaceholder)
                        packedSprite.PlayAnim(27);
                    else
                        lastAnimIndex = 27;

                    partialReturn = true;
                    SoundManager.Instance.PlaySound(154);
                    // Returns false on purpose: partialReturn already makes FixedUpdate stop after
                    // its death check.
                    return false;
                }

                if (spawningDragon)
                {
                    // Releases the egg, restarts the timer, and chooses a new target, because the
                    // troop stood still for the whole phase.
                    mapManager.ReleaseTroopOnGroundWithoutCheck(TroopType.SPECIAL_DRAGON, troop.GetScreenPosition(), -1, null);
                    dragonCounter = (SecureFloat)troop.GetShootingStartingHeight();
                    spawningDragon = false;
                    ResetTarget();
                }
                else
                {
                    dragonCounter = (SecureFloat)troop.GetShootingStartingHeight();
                }
            }
        }

        // Special attack troops lose health every step, and ProcessSpecialTroop also prepares
        // their death once the hero is gone.
        if (TroopStats.IsSpecialAttackTroop(troop.GetType()))
        {
            ProcessSpecialTroop();
        }

        return false;
    }

    /// <summary>
    /// Hatches an egg. It hides the label, plays animation 16 with sound 153, and waits 800 ms in
    /// fixed frames. If the egg survived, it releases a whispering dragon at the same spot, passing
    /// 25 for the start animation, and removes itself at once.
    /// </summary>
    private IEnumerator SpawnDragon()
    {
        EnableEggCounter(false);

        if (!isPlaceholder)
            packedSprite.PlayAnim(16);

        SoundManager.Instance.PlaySound(153);

        for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_800MS; i++)
            yield return new WaitForFixedUpdate();

        // The egg can be killed during the wait, and then no dragon is released.
        if (troop != null && troop.IsAlive())
        {
            mapManager.ReleaseTroopOnGroundWithoutCheck(TroopType.WHISPERING_DRAGON, troop.GetScreenPosition(), 25, null);
            DestroyNow();
        }
    }

    public void EnableEggCounter(bool enable)
    {
        if (eggCounterGO != null)
        {
            eggCounterGO.SetActive(enable);
        }
    }

    private void UpdateCounter(int time)
    {
        if (eggCounterText != null)
        {
            eggCounterText.Text = time.ToString() + "{seconds_short}";
        }
    }

    /// <summary>
    /// Removes the troop at once, without a death animation or grave, for example after hatching.
    /// hp is set to -1 first, so anything still holding the Troop sees it as dead. The remaining
    /// steps match Destroy except that the GameObject goes immediately.
    /// </summary>
    private void DestroyNow()
    {
        troop.hp = -1;

        abilityMarker.CancelLastingEffect();

        if (troop.GetType() == TroopType.WHISPERING_DRAGON)
        {
            mapManager.DragonDead();
        }

        if (isHero)
        {
            mapManager.OnHeroDied();
        }

        BattleContext battleContext = GameManager.GetBattleContext();
        if (battleContext != null && battleContext.Defender != null)
        {
            battleContext.Defender.AnyBuildingDestroyedEvent -= OnBuildingDestroyed;
            battleContext.RemoveTroop(troop);
        }
        // mapManager and troop are cleared only after their last use here. Later coroutine steps
        // test troop for null and stop.
        mapManager.FreeReleasedTroop(this);
        mapManager = null;
        troop = null;

        if (targetTroopBehaviour != null)
        {
            targetTroopBehaviour.UnnotifyAttackee(this);
            targetTroopBehaviour = null;
        }
        if (guildBuilding != null)
            guildBuilding.FreeTroop(this);

        // Every unit still targeting this one clears its target fields, and the list is emptied
        // afterwards.
        foreach (TroopAttackBehaviour attacker in attackers)
        {
            attacker.OnTargetTroopDestroyed();
        }
        attackers.Clear();

        UnityEngine.Object.Destroy(gameObject);
    }

    /// <summary>
    /// Special attack troops exist only while the released hero lives. Without a live hero they
    /// prepare to die, and while the battle runs they lose health every fixed step.
    /// </summary>
    private void ProcessSpecialTroop()
    {
        if (mapManager.releasedHeroBehaviour == null || mapManager.releasedHeroBehaviour.troop == null || !mapManager.releasedHeroBehaviour.troop.IsAlive())
        {
            (troop as SpecialAttackTroop).PrepareToDie();
        }

        if (!GameManager.GetBattleContext().isBattleFinished())
        {
            (troop as SpecialAttackTroop).ReduceHealth();
        }
    }

    /// <summary>
    /// Searches the four map axes around a wall breaker, one distance at a time, for a wall that
    /// forms a junction. All four directions are tried at distance 1, then at distance 2, and so on
    /// up to 21, and the first wall WallCornerChecker accepts ends the search. For example, from
    /// (20,20), a junction at (20,18) is found before one at (23,20). A direction is dropped once
    /// it leaves the map, and row and column 0 are never checked.
    /// </summary>
    public Building WallBreakerCash()
    {
        Player defender = GameManager.GetBattleContext().Defender;
        Building[,] mapCache = defender.GetFullMapCache();
        Point troopPos = troop.GetMapPosition();

        Building result = null;

        //left, up, right, down
        //going trough closest grids
        bool[] goOn = { true, true, true, true };
        // Grid built for the town hall. It is handed to WallCornerChecker along with the map.
        PathfindGrid pathfindGrid = defender.GetPathfindForNewWallBreaker(defender.townHall);

        for(int x = 1; x <= 21; x++)
        {
            if(goOn[0])
            {
                //check left
                if((troopPos.X+x) < WorldStats.MAP_WIDTH)
                {
                    Building buildingX = mapCache[troopPos.X + x, troopPos.Y];
                    if (buildingX != null && buildingX.IsLiveWall ())
                    {
                        result = WallCornerChecker (buildingX, new Vector2 (1, 0), mapCache, pathfindGrid, x);
                        if (result != null)
                            break;
                    }
                }
                else
                {
                    goOn[0] = false;
                }
            }


            if(goOn[1])
            {
                //check up
                if((troopPos.Y+x)  < WorldStats.MAP_HEIGHT)
                {
                    Building buildingY = mapCache[troopPos.X, troopPos.Y+x];
                    if (buildingY != null && buildingY.IsLiveWall())
                    {
                        result = WallCornerChecker(buildingY, new Vector2(0, 1), mapCache, pathfindGrid, x);
                        if (result != null)
                            break;
                    }
                }
                else
                {
                    goOn[1] =  false;
                }
            }



            if(goOn[2])
            {
                //check right
                if((troopPos.X-x) > 0)
                {
                    Building buildingx = mapCache[troopPos.X-x, troopPos.Y];
                    if (buildingx != null && buildingx.IsLiveWall())
                    {
                        result = WallCornerChecker(buildingx, new Vector2(-1, 0), mapCache, pathfindGrid, x);
                        if (result != null)
                            break;
                    }
                }
                else
                {
                    goOn[2] =  false;
                }
            }

            if(goOn[3])
            {
                //check down
                if((troopPos.Y-x) >  0)
                {
                    Building buildingy = mapCache[troopPos.X, troopPos.Y-x];
                    if (buildingy != null && buildingy.IsLiveWall())
                    {
                        result = WallCornerChecker(buildingy, new Vector2(0, -1), mapCache, pathfindGrid, x);
                        if (result != null)
                            break;
                    }
                }
                else
                {
                    goOn[3] =  false;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Accepts a wall only if it has live wall neighbours that cut across the scan line. For a
    /// vertical scan, it needs one side neighbour plus either the other side neighbour (a straight
    /// wall crossing the line) or the next tile along the scan (a corner). Scanning up from
    /// (10,14), the wall at (10,15) is accepted if (11,15) and (9,15) are walls. It is rejected if
    /// only (10,16) is a wall, because that wall runs parallel to the scan line.
    /// </summary>
    private Building WallCornerChecker(Building building, Vector2 direction, Building[,] map, PathfindGrid pfGrid, int distance)
    {
        if(direction.x == 0)
        {
            Point position = building.GetMapPosition();

            //going out of bounds
            if((position.Y + direction.y > 41) || (position.Y + direction.y < 0))
            {
                return null;
            }


            // Checks the +X neighbour first, then either the -X neighbour or the tile one further
            // along the scan.
            if(position.X != 41 && map[position.X+1, position.Y] is Building && map[position.X+1, position.Y].IsLiveWall())
            {
                if(position.X != 0 && map[position.X-1, position.Y] is Building && map[position.X-1, position.Y].IsLiveWall())
                {
                    return building;
                }
                else if( map[position.X, position.Y + (int)direction.y] is Building && map[position.X, position.Y + (int)direction.y].IsLiveWall())
                {
                    return building;
                }
            }
            else if(position.X != 0 && map[position.X-1, position.Y] is Building && map[position.X-1, position.Y].IsLiveWall() && map[position.X, position.Y + (int)direction.y] is Building && map[position.X, position.Y + (int)direction.y].IsLiveWall())
            {
                return building;
            }
        }
        else
        {
            Point position = building.GetMapPosition();

            //going out of bounds
            if((position.X + direction.x > 41) || (position.X + direction.x < 0))
            {
                return null;
            }

            // Horizontal scan: the same test with the axes swapped, using the Y neighbours and the
            // next tile along X.
            if (position.Y != 41 && map [position.X, position.Y + 1] is Building && map [position.X, position.Y + 1].IsLiveWall ())
            {
                if (position.Y != 0 && map [position.X, position.Y - 1] is Building && map [position.X, position.Y - 1].IsLiveWall ())
                {
                    return building;
                } 
                else if (map [position.X + (int)direction.x, position.Y] is Building && map [position.X + (int)direction.x, position.Y].IsLiveWall ())
                {
                    return building;
                }
            }
            else if (position.Y != 0 && map [position.X, position.Y - 1] is Building && map [position.X, position.Y - 1].IsLiveWall () && map [position.X + (int)direction.x, position.Y] is Building && map [position.X + (int)direction.x, position.Y].IsLiveWall ())
            {
                return building;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns true when a path to position cannot be used. That is the case when there is no path,
    /// when the path needs more than 10 steps beyond distance, or when the path stops short of
    /// position. For example, distance 5 and a 16-node path give 11 &gt; 10, so the path is
    /// unusable. It returns false only for a short path that ends exactly on position.
    /// </summary>
    private bool CheckPathForWallBreaker(Point position, PathfindGrid pfGrid, int distance)
    {
        List<Pathfinder.PathFinderNode> path = pathfinder.FindPathToPosition(pfGrid, troop.GetMapPosition(), position);

        if (path == null)
            return true;

        Pathfinder.PathFinderNode lastNode = path[path.Count-1];

        // if distance between desreser and path is more than 10 patch can't be used 
        if (((path.Count - distance) > 10))
        {
            return true;
        }
        else //check if path leads to the destination
        {
            if(lastNode.X == position.X && lastNode.Y == position.Y)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }

    /// <summary>
    /// Walks from wallBreakerStart along the remembered direction, clamped to single steps, until
    /// it leaves tiles 1 to 41 on either axis. It returns the first live wall with at least two
    /// wall neighbours. For example, a direction of (5,-3) becomes (1,-1), and this clamped value
    /// is stored back into wallBreakerDirection.
    /// </summary>
    public Building CheckWallBreakerDirection()
    {
        Player defender = GameManager.GetBattleContext().Defender;
        PathfindGrid pathfindGrid = defender.GetPathfindForNewWallBreaker(defender.townHall);
        Building[,] map = defender.GetFullMapCache();

        Point startPosition = this.wallBreakerStart;

        Point normalDirect = new Point(0, 0);
        normalDirect.X = Mathf.Clamp(wallBreakerDirection.X, -1, 1);
        normalDirect.Y = Mathf.Clamp(wallBreakerDirection.Y, -1, 1);

        this.wallBreakerDirection = normalDirect;

        Building result = null;

        for(int i = 1; i <= 42; i++)
        {
            if(startPosition.Y + (wallBreakerDirection.Y * i) < WorldStats.MAP_HEIGHT && startPosition.Y + (wallBreakerDirection.Y * i) > 0 && startPosition.X + (wallBreakerDirection.X * i) < WorldStats.MAP_WIDTH && startPosition.X + (wallBreakerDirection.X * i) > 0)
            {
                Building check = map[startPosition.X + (wallBreakerDirection.X * i), startPosition.Y + (wallBreakerDirection.Y * i)];
                if(check != null && check.IsLiveWall())
                {
                    result = CheckWallContains3(check, map, pathfindGrid);
                    if(result != null)
                    {
                        break;
                    }
                }
            }
            else
            {
                break;
            }

        }

        return result;
    }

    /// <summary>
    /// Same walk as CheckWallBreakerDirection but collects every matching wall, nearest first,
    /// instead of stopping at the first. Out-of-map steps are skipped rather than ending the loop.
    /// It reads wallBreakerDirection, so callers set it before calling, and the clamped value is
    /// stored back.
    /// </summary>
    public List<Building> GetWallBreakerBuildings(Point startPos)
    {
        Player defender = GameManager.GetBattleContext().Defender;
        PathfindGrid pathfindGrid = defender.GetPathfindForNewWallBreaker(defender.townHall);
        Building[,] map = defender.GetFullMapCache();

        Point startPosition = startPos;

        Point normalDirect = new Point(0, 0);
        normalDirect.X = Mathf.Clamp(wallBreakerDirection.X, -1, 1);
        normalDirect.Y = Mathf.Clamp(wallBreakerDirection.Y, -1, 1);

        this.wallBreakerDirection = normalDirect;

        List<Building> result = new List<Building> ();

        for(int i = 1; i <= 42; i++)
        {
            if(startPosition.Y + (wallBreakerDirection.Y * i) < WorldStats.MAP_HEIGHT && startPosition.Y + (wallBreakerDirection.Y * i) > 0 && startPosition.X + (wallBreakerDirection.X * i) < WorldStats.MAP_WIDTH && startPosition.X + (wallBreakerDirection.X * i) > 0)
            {
                Building check = map[startPosition.X + (wallBreakerDirection.X * i), startPosition.Y + (wallBreakerDirection.Y * i)];
                if(check != null && check.IsLiveWall())
                {
                    Building buildingFound = null;
                    buildingFound = CheckWallContains3(check, map, pathfindGrid);
                    if(buildingFound != null)
                    {
                        result.Add (buildingFound);
                    }

                }
            }
        }

        return result;
    }

    /// <summary>
    /// Counts the wall itself plus each live wall among its four direct neighbours, and accepts it
    /// when the count is above 2. An end piece with one neighbour scores 2 and is rejected. A piece
    /// in the middle of a straight wall or at a corner scores 3 or more and is accepted.
    /// </summary>
    private Building CheckWallContains3(Building building, Building[,] map, PathfindGrid pfGrid)
    {
        int count = 1;

        Point position = building.GetMapPosition();

        if(IsInRange(0, 41, position.X+1))
        {
            if(map[position.X+1, position.Y] is Building && map[position.X+1, position.Y].IsLiveWall())
            {
                count += 1;
            }
        }
        if(IsInRange(0, 41, position.X-1))
        {
            if(map[position.X-1, position.Y] is Building && map[position.X-1, position.Y].IsLiveWall())
            {
                count += 1;
            }
        }
        if(IsInRange(0, 41, position.Y+1))
        {
            if(map[position.X, position.Y+1] is Building && map[position.X, position.Y+1].IsLiveWall())
            {
                count += 1;
            }
        }
        if(IsInRange(0, 41, position.Y-1))
        {
            if(map[position.X, position.Y-1] is Building && map[position.X, position.Y-1].IsLiveWall())
            {
                count += 1;
            }
        }

        if(count > 2)
        {
            return building;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Inclusive on both ends: start &lt;= value &lt;= end.
    /// </summary>
    private bool IsInRange(int start, int end, int value)
    {

        if(value <= end && value >= start)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Stored on the Troop. It reads as false, and writes are ignored, while no troop is assigned,
    /// so Init assigns troop before reading it.
    /// </summary>
    public bool isDefender
    {
        get { return (troop != null) ? troop.isDefender : false; }
        set { if (troop != null) { troop.isDefender = value; } }
    }

    /// <summary>
    /// Sets a freshly placed troop up for battle. It must be called once, after the component
    /// exists and before any FixedUpdate logic depends on troop. The order matters: fields first,
    /// then the life bar, which the ability and effect markers are placed against, then effects,
    /// then targeting, and finally InitPartial and one immediate FixedUpdate to place the sprite.
    /// isHero is assigned only at the very end, so targeting run from Init takes the non-hero
    /// branches.
    /// </summary>
    public void Init(AttackMapManager mapManager, Troop troop, Vector3 deltaForDisplay, bool isPlaceholder, Vector3 destination)
    {
        Init();
        // Every building destruction reaches OnBuildingDestroyed so walls and queued wall targets
        // can be updated. All cleanup paths remove this handler.
        GameManager.GetBattleContext().Defender.AnyBuildingDestroyedEvent += OnBuildingDestroyed;
        this.mapManager = mapManager;
        this.troop = troop;
        this.deltaForDisplay = deltaForDisplay;
        this.isPlaceholder = isPlaceholder;
        // Attackers drop in from above, and defenders start on the ground.
        troop.isFalling = !isDefender;

        if (spawnOnGround)
        {
            troop.isFalling = false;
        }

        if (lifeBar == null)
        {
            // Created only once; defenders use their own life bar prefab.
            GameObject lifeBarGO = (GameObject)UnityEngine.Object.Instantiate((!isDefender) ? mapManager.LifebarPrefab : mapManager.DefendersLifebarPrefab, new Vector3(0, 0, 0), new Quaternion(0, 0, 0, 0));
            lifeBar = lifeBarGO.GetComponent<HealthBar>();
            lifeBar.transform.parent = transform;
            // Vertical offset of the life bar for taller troop types; every other type uses 100.
            lifeBar.transform.localPosition = new Vector3(0, (troop.GetType() == TroopType.HREIDMAR) ? 400 : (troop.GetType() == TroopType.ATTACKING_HORSE) ? 260 : (troop.GetType() == TroopType.JOTNAR_TOWER) ? 180 : (troop.GetType() == TroopType.RAGNAR) ? 190 : (troop.GetType() == TroopType.PALADIN) ? 190 : 100, -0.1f);
            lifeBar.gameObject.SetActive(false);
            lifeBar.MaximumValue = troop.GetMaxHP();
            lifeBar.CurrentValue = lifeBar.MaximumValue;
            UpdateLifeBar();
            lifeBar.AnimateRefill = true;
        }

        // Heroes get a marker ring, raised by 55 for flyers, and their life bar is moved slightly
        // forward in z so it is drawn over the ring.
        if(troop is Hero)
        {
            GameObject heroRing = (GameObject)UnityEngine.Object.Instantiate(mapManager.HeroMarkerPrefab, new Vector3(0, 0, 0), new Quaternion(0, 0, 0, 0));
            heroRing.transform.parent = transform;
            heroRing.transform.localPosition = (!troop.IsFlying()) ? Vector3.zero : new Vector3(0f, 55f, 0f);

            if (lifeBar != null)
            {
                lifeBar.transform.localPosition = new Vector3(0, lifeBar.transform.localPosition.y, -0.2f);
            }
        }

        // The life bar and markers react to these troop events. OnDestroy removes the handlers if
        // troop is still set at that point.
        troop.DamageReceivedEvent += OnDamageReceived;
        troop.HealedEvent += OnHealed;
        troop.ImmobilizeEvent += OnImmobilize;

        // The trumpeter's "Tune" child stays hidden until the troop lands.
        if(troop.GetType() == TroopType.WAR_TRUMPETER) 
		{
			packedSprite.transform.Find("Tune").gameObject.SetActive(false);
		}
		if (troop.GetType() == TroopType.SHIELD_MAIDEN)
		{
			troop.Effects.Activate(TroopEffectType.HealthRegen, GameManager.GetBattleContext().frameNumber);
		}

        // Battle artifacts come from the defending player for defenders and from the local player
        // for attackers, picked by the server battle start time.
        BattleArtifact battleArtifact = null;
        if (troop.isDefender)
        {
            battleArtifact = GameManager.GetBattleContext().Defender.Artifacts.GetActive(Artifact.Type.Battle, GameManager.GetBattleContext().GetServerBattleStartTimeInMillisecond ()) as BattleArtifact;
        }
        else
        {
            battleArtifact = GameManager.GetPlayerData().Artifacts.GetActive(Artifact.Type.Battle, GameManager.GetBattleContext().GetServerBattleStartTimeInMillisecond ()) as BattleArtifact;
        }

        if (battleArtifact != null)
        {
            battleArtifact.ActivateEffects(troop.Effects, GameManager.GetBattleContext().frameNumber);
        }

        // Attackers in guild battles get damage modifiers for the hard and master levels. A
        // difficulty of 1 turns on the hard effect, and any other positive value turns on the
        // master effect. Guild quest maps instead scale damage by the quest multiplier.
        if (GameManager.GetBattleContext().guildBattleDifficulty > 0 && !troop.isDefender)
        {
            troop.Effects.GuildFightHardShootingDamage = WorldStats.GetInstance().GetGuildWarsStats().GetDifficultyTroopDamageMod(DefenceDifficultyLevel.HARD);
            troop.Effects.GuildFightMasterShootingDamage = WorldStats.GetInstance().GetGuildWarsStats().GetDifficultyTroopDamageMod(DefenceDifficultyLevel.MASTER);

            if (GameManager.GetBattleContext().guildBattleDifficulty == 1)
            {
                troop.Effects.Activate(TroopEffectType.GuildFightHard, GameManager.GetBattleContext().frameNumber);
            }
            else
            {
                troop.Effects.Activate(TroopEffectType.GuildFightMaster, GameManager.GetBattleContext().frameNumber);
            }
        }
        else if (GameManager.GetBattleContext().isGuildQuestMap && !troop.isDefender)
		{
			troop.Effects.GuildQuestShootingDamage = (float)GameManager.GetBattleContext().guildQuestBuildingHPMultipiler;
			troop.Effects.Activate(TroopEffectType.GuildQuestDamage, GameManager.GetBattleContext().frameNumber);
		}

        // The ability marker sits 0.5 in front of the life bar, so lifeBar must exist by this
        // point.
        GameObject abilityGO = (GameObject)UnityEngine.Object.Instantiate(mapManager.AbilityMarkerPrefab);
        abilityMarker = abilityGO.GetComponent<AbilityMarker>();
        abilityMarker.transform.parent = transform;
        Vector3 pos = lifeBar.transform.localPosition;
        abilityMarker.transform.localPosition = new Vector3(pos.x, pos.y, pos.z - 0.5f);
        troop.AbilityActivatedEvent += abilityMarker.ShowAbility;
        troop.AbilityCanceledEvent += abilityMarker.CancelAbility;

        if (customAnimOnStart != -1)
        {
            if (!isPlaceholder)
                packedSprite.SetFrame(customAnimOnStart);
            else 
                lastAnimIndex = customAnimOnStart;
        }

        if (destination != Vector3.zero)
        {
            // Wall breakers treat the destination as a player-chosen wall. The queue is built, and
            // then normal targeting starts with hasDestination false.
            if (troop.GetType() == TroopType.WALL_BREAKER)
            {
                //tutorial destination
                hasDestination = false;
                SetTargetBuildingForWallBreaker (destination);
                destination = Vector3.zero;
                targetBuilding = null;
                StartDetermineTarget ();
            }
            else 
            {
                // Other troops walk straight to the destination and take the building on that
                // tile, if any, as targetBuilding. StartDetermineTarget is never called for them,
                // because hasDestination makes it return at once.
                hasDestination = true;
                Point p = WorldStats.ScreenToMap(destination);
                targetBuilding = GameManager.GetBattleContext().Defender.GetFullMapCache()[p.X, p.Y];
                nextStepToTarget = destination;
                spawningSubunits = false;
            }
        }
        else
        {
            hasDestination = false;
            targetBuilding = null;
            StartDetermineTarget();
        }

        // Attackers briefly show a target ellipse over their first building.
        if (targetBuilding != null && !isDefender)
        {
            MonoBehaviorExt.StartSecureCoroutine(this, DisplayTarget(), null);
        }

        // Landing point for the drop-in. Falling() measures fallingDistance from here.
        startPosition = transform.localPosition;
        troop.landingPosition = startPosition;
        if (!isDefender && customAnimOnStart == -1)
        {
            if (!isPlaceholder)
                packedSprite.SetFrame(16);
            else
                lastAnimIndex = 16;
        }
        // Puts the last shot one interval in the past, so the first attack can fire almost as soon
        // as the troop is in range. For the ninja, a negative value also means it has never shot,
        // and UpdateInvisibility replaces it with the current frame.
        lastShootingFrame = -troop.GetShootingSpeed(GameManager.GetBattleContext().frameNumber);

        InitPartial(mapManager, troop, deltaForDisplay, isPlaceholder, destination);
        // One immediate step positions the troop, or starts its fall, before the first frame is
        // drawn.
        FixedUpdate();

        transform.localPosition = troop.GetScreenPosition();
        // Both ends of the smoother are set to the same point, so the sprite does not glide from
        // the origin.
        m_positionSmoother.SetData(transform.localPosition, transform.localPosition);

        isHero = troop is Hero;
        // The pet is loaded only for heroes whose data says they have one.
        if (isHero && ((Hero)troop).HasPet())
        {
            InstantiatePet();
        }
    }

    public AbilityMarker GetAbilityMarker()
    {
        return abilityMarker;
    }

    /// <summary>
    /// Seconds left on the heal marker. While it is above zero, Update does not let effect markers
    /// replace the heal frame.
    /// </summary>
    float healMarkerTimer = 0.0f;
    bool resetShamanSoundTimer = false; // starts out set false so doesn't need to be reset during ability playthroughs
    /// <summary>
    /// Runs each rendered frame and handles looks only. It updates the courage and bloodrage
    /// marker, switches the radiation effect on or off, tints the sprite and life bar border, and
    /// sets the interpolated position. Game logic runs in FixedUpdate.
    /// </summary>
    public void Update()
    {
        if (troop != null && GameManager.GetBattleContext() != null)
        {
            int frameNumber = GameManager.GetBattleContext().frameNumber;
            // Check if the troop has a courage ability (shaman) or a bloodrage ability (Berserker) equipped so we can
            //  display the little courage / bloodrage marker under the lifebar
            if (!isDefender)
            {
                bool hasCourage = troop.Effects.IsActive(TroopEffectType.Encourage, frameNumber);
                bool hasBloodRage = troop.Effects.IsActive(TroopEffectType.BloodRage, frameNumber);
                bool hasCourageOrBloodRage = hasCourage || hasBloodRage;

                // The marker is created on first need and then only shown or hidden.
                if (hasCourageOrBloodRage && troopEffectMarker == null)
                {
                    CreateTroopEffectMarker();
                }

                // set anim frame of the component based on the troop's active effects and whether or not the troop has just been healed
                if (troopEffectMarker != null && troopEffectMarker.gameObject != null)
                {
                    if (healMarkerTimer > 0.0f)
                    {
                        // After the heal timer runs out, the marker stays visible only if a
                        // courage or bloodrage effect is still active.
                        healMarkerTimer -= Time.deltaTime;
                        if (healMarkerTimer <= 0.0f)
                        {
                            troopEffectMarker.gameObject.SetActive(hasCourageOrBloodRage);
                        }
                    }
                    else
                    {
                        if (troopEffectMarker.gameObject.activeSelf != hasCourageOrBloodRage)
                            troopEffectMarker.gameObject.SetActive(hasCourageOrBloodRage);

                        troop.Effects.UpdateEffectMarker(troopEffectMarker, frameNumber);
                    }
                }
            }
			
            bool hasRadiationProtectionEffect = troop.Effects.IsActive(TroopEffectType.RadiationProtection, frameNumber);
            // Radiation is switched on each frame while the troop stands in a radiation zone
            // without protection, and switched off otherwise.
            if (troop.IsInRadiationZone(frameNumber) && !hasRadiationProtectionEffect)
            {
                troop.Effects.Activate(TroopEffectType.Radiation, frameNumber);
            }
            else
            {
                troop.Effects.Deactivate(TroopEffectType.Radiation);
            }

            // update sprite color tint and lifebar border color
            troop.Effects.RecolorSprite(packedSprite, frameNumber);
            if (lifeBar != null)
            {
                troop.Effects.UpdateLifeBarBorder(lifeBar, frameNumber);
            }

            if (cachedTransform != null && troop != null)
            {
                // The smoother interpolates between the two positions stored by the last fixed
                // step, so movement looks smooth between physics steps.
                cachedTransform.localPosition = m_positionSmoother.GetSmoothedPosition();
            }
        }
    }

    /// <summary>
    /// Landing sequence started by Falling(). It plays the landing animation and waits 300 ms. Only
    /// then is isFalling cleared, which ends Falling()'s early return in FixedUpdate, and the Roar
    /// effect is started. Aura and pacifist troops then grow their aura circle to match their
    /// range. For example, a shooting range of 3 at sprite scale 1 gives an aura scale of 3 / 3 =
    /// 1.
    /// </summary>
    private IEnumerator AnimateFallReception()
    {
        if (!isPlaceholder)
            packedSprite.PlayAnim(16);
        else
            lastAnimIndex = 16;

        if (Pet != null)
            Pet.AnimateFall();

        for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_300MS; i++)
            yield return new WaitForFixedUpdate();

        OrientateTroopSpriteTowardNextStep();

        if (troop != null)
        {
            troop.isFalling = false;

            if (GameManager.GetBattleContext() != null)
            {
                troop.Effects.Activate(TroopEffectType.Roar, GameManager.GetBattleContext().frameNumber);
            }
        }

        if (troop != null && (troop.IsPacifist() || troop.HasAura()))
        {
            if (!isPlaceholder)
            {
                if(troop.type == TroopType.WAR_TRUMPETER)
                {
                    packedSprite.transform.Find("Tune").gameObject.SetActive(true);
                }

                GameObject aura = packedSprite.transform.Find("Passive Aura/RotatingCircles").gameObject;
                aura.SetActive(true);
                Vector3 currScale = new Vector3(0f, 0f, 1f);
                aura.transform.localScale = currScale;
                // Pacifists size the circle from damage range: damage range / (4.7 × sprite
                // scale). Aura troops overwrite this below with shooting range / (3 × sprite
                // scale).
                float delta = (troop.GetDamageRange()) / (4.7f * packedSprite.transform.localScale.x);

                if (troop.HasAura())
                {
                    delta = (troop.GetShootingRange()) / (3f * packedSprite.transform.localScale.x);
                    if(troop.type == TroopType.DVERGAR_BEER_BRAWLER)
                    {
                        Vector3 scaleFrom = new Vector3(0f, 0f, 1f);
                        Vector3 scaleTo = new Vector3(1f, 1f, 1f);
                        // The beer brawler also scales in a bubble effect over 0.5 s.
                        GameObject beerBubbles = packedSprite.transform.Find("Beer Particles").gameObject;
                        beerBubbles.transform.localScale = scaleFrom;
                        beerBubbles.SetActive(true);

                        MonoBehaviorExt.StartSecureCoroutine(this, AnimationManager.SetToScale (beerBubbles, 0.5f, scaleTo), null);


                    }
                }

                currScale.Set(delta, delta, 1f);
                MonoBehaviorExt.StartSecureCoroutine(this, AnimationManager.SetToScale(aura, 0.5f, currScale), null);
            }

            // Trumpeter and shaman start looping sound coroutines that run for the rest of the
            // object's life.
            if (troop.type == TroopType.WAR_TRUMPETER)
            {
                MonoBehaviorExt.StartSecureCoroutine(this, PlayTrumpeterWalkingSound(), null);
            }
            else if (troop.type == TroopType.SHAMAN)
            {
                MonoBehaviorExt.StartSecureCoroutine(this, PlayShamanChantSound(), null);
            }
        }

        if(troop != null && isHero && !isPlaceholder)
        {
            ShowHeroRing();
        }
    }

    /// <summary>
    /// Alternates two trumpet sounds with a 20 second wait after each, forever.
    /// </summary>
    private IEnumerator PlayTrumpeterWalkingSound()
    {
        while (true)
        {
            SoundManager.Instance.PlaySound(125);
            yield return new WaitForSeconds(2f*10f);
            SoundManager.Instance.PlaySound(126);
            yield return new WaitForSeconds(2f*10f);
        }
    }

    /// <summary>
    /// Every 3000 ms of fixed frames, plays the attack sound if the shaman is in its idle
    /// animation. PlayIdleAnimation sets resetShamanSoundTimer, which breaks the wait, so the check
    /// runs again at once and the chant lines up with the new idle animation.
    /// </summary>
    private IEnumerator PlayShamanChantSound()
    {
        while (true)
        {
            if (packedSprite != null)
            {
                if (IsIdleAnimPlaying(true))
                {
                    MonoBehaviorExt.StartSecureCoroutine(this, PlayAttackSound(), null);
                }
            }

            for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_3000MS; i++)
            {
                if (resetShamanSoundTimer)
                {
                    resetShamanSoundTimer = false;
                    break;
                }
                yield return new WaitForFixedUpdate();
            }
        }
    }

    /// <summary>
    /// Main logic step. It updates effects, runs type hooks, and then takes exactly one branch:
    /// death, unstoppable attack, done, dragging, or the normal flow. In the normal flow,
    /// immobilization stops everything, falling comes first, and then the troop walks, attacks or
    /// retargets. Returning early leaves the rest for the next step.
    /// </summary>
    private void FixedUpdate()
    {
        if (troop != null && GameManager.GetBattleContext() != null)
        {
            // update troop effects before processing the troop's logic for this frame
            if (troop.IsAlive())
            {
                // Aura troops refresh their buffs every step, and the 400 ms throttle is inside
                // DetermineTargetsToAffect.
                if (troop.HasAura())
                {
                    DetermineTargetsToAffect();
                }

                int frameNumber = GameManager.GetBattleContext().frameNumber;
                troop.Effects.CheckedInFixedUpdate(frameNumber, IsFalling());
            }

            if (FixedUpdatePartial())
            {
                return;
            }

            //-- updated for----healthbar--dead--begin

            if (!done && !troop.IsAlive())
            {
                if ((!isHero) && (!TroopStats.IsSpecialAttackTroop(troop.type)))
                {
                    mapManager.TryToPutGrave(this);
                }

                if(hasDestination && !spawningSubunits)
                    SpawnSingleSubunit();
                
                AnimateDeath();


                if (troopEffectMarker != null)
                {
                    troopEffectMarker.gameObject.SetActive(false);
                }

                Destroy();
            }
                //-- updated for----healthbar--dead--end

            else if (partialReturn)
            {
                return;
            }
            else if (this.unstoppableAttack)
            {
                // Check if target died

                if (targetBuilding != null)
                {
                    IAttackable properTarget = targetBuilding;

                    if (properTarget != this.storedAttackTarget)
                    {
                        this.forcedAttackStop = true;
                    }
                }
                else if (targetTroop != null)
                {
                    IAttackable properTarget = targetTroop;

                    if (properTarget != this.storedAttackTarget)
                    {
                        this.forcedAttackStop = true;
                    }
                }
                else
                {
                    this.forcedAttackStop = true;
                }
            }
            else if (done)
            {
                // A finished troop only idles, unless its victory animation is playing.
                if (playingVictory)
                {
                    // do not play idle anim if playingVictory
                    return;
                }

                PlayIdleAnimation();
            }
            else if (isDragging)
            {
                DragTowardsPosition();
            }
            else
            {
                if (troop.Effects.IsActive(TroopEffectType.Immobilize))
                {
                    return;
                }

                // Troops with a target or destination walk and fight. Heroes without one may still
                // be following a move order, and all others look for a target.
                if (targetBuilding != null || targetTroop != null || hasDestination)
                {
                    UpdateInvisibility();

                    // No walking or attacking while dropping in or during the 300 ms landing.
                    if (Falling())
                    {
                        return;
                    }

                    if (hasDestination)
                    {
                        // Walks toward the destination. Once WalkTroopTowardsTarget returns false,
                        // subunit spawning starts once.
                        bool walkedTowardsDestination = MoveTowardsDestination();
                        if (!walkedTowardsDestination && !spawningSubunits)
                        {
                            MonoBehaviorExt.StartSecureCoroutine(this, SpawnSubunits(), null);
                        }
                        return;
                    }

                    //if this is troop with perks update targets
                    if (troop.IsPacifist())
                    {
                        // Pacifists refresh buffs every step here as well; the call is throttled
                        // to every 400 ms.
                        DetermineTargetsToAffect();
                    }

                    // Order of checks: an ongoing attack holds the troop in place; a defender
                    // heading home turns back when an enemy appears; a dead target triggers a new
                    // search; otherwise the next step is prepared and the troop walks.
                    if (AttackTarget())
                    {
                        return;
                    }

                    if (CheckTargetTroopForDefender())
                    {
                        return;
                    }

                    if (SwitchTargetIfActualIsDead())
                    {
                        return;
                    }

                    if (DetermineNextStepToTarget())
                    {
                        TryToWalkTowardTarget();
                    }
                    else
                    {
                        TryToWalkTowardTarget();
                    }
                }
                else if (isHero && movesToTarget != null && movesToTarget.Count > 0)
                {
                    if (nextStepToTarget == Vector3.zero)
                    {
                        PrepareNextStepToTarget(GameManager.GetBattleContext().Defender);
                    }

                    TryToWalkTowardTarget();
                }
                else
                {
                    if (isDefender)
                    {
                        UpdateForIdleDefender();
                    }
                    else if (!troop.IsPacifist() || (!Falling() && ++pacifistCounter >= WorldStats.FRAME_NUMBER_FOR_3000MS))
                    {
                        StartDetermineTarget();
                        pacifistCounter = 0;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Defender with no target. It searches again if it is not yet idle or an enemy is in range. If
    /// it still has a reserved spot it is not standing on, it keeps walking there. Otherwise it
    /// idles.
    /// </summary>
    void UpdateForIdleDefender()
    {
        if (!idle || ((troop.GetShootingRange() > 0 ? guildBuilding.attackerTroopsInRange.Count : guildBuilding.attackerGroundTroopsInRange.Count) > 0))
        {
            // if i am not idle or there is a threat in my range => look again if there is somebody to attack
            StartDetermineTarget();
        }
        else if (troop.positionUsedNextToTarget != Vector3.zero && nextStepToTarget != Vector3.zero && !WorldStats.IsInScreenOval(new Vector2(troop.positionUsedNextToTarget.x, troop.positionUsedNextToTarget.y), 1f, new Vector2(troop.GetScreenPosition().x, troop.GetScreenPosition().y)))
        {
            WalkTroopTowardsTarget (troop);
        }
        else
        {
            PlayIdleAnimation();
        }
    }

    /// <summary>
    /// Makes an attacking troop the new target and uses a path already computed by NotifyAttackee.
    /// The last node is the attacker's own tile or the tile next to it, and it is removed so the
    /// troop stops before it. The path must be non-empty.
    /// </summary>
    void UpdateAttackingTarget(TroopAttackBehaviour troopToAttack, List<Pathfinder.PathFinderNode> precalculatedMovesToTarget)
    {
        attack = false;
        targetBuilding = null;
        lastNode = null;
        isPlayingIdleAnimation = false;

        troop.positionUsedNextToTarget = Vector3.zero;
        targetBuilding = null;
        targetTroop = troopToAttack.troop;
        targetTroopBehaviour = troopToAttack;
        nextStepToTarget = Vector3.zero;
        targetPosition = targetTroop.GetScreenPosition();
        targetPoint = new Point(targetTroop.GetMapPosition());
        movesToTarget = precalculatedMovesToTarget;
        movesToTarget.RemoveAt(movesToTarget.Count - 1);
        PrepareFirstStep();
    }

    /// <summary>
    /// Applies this troop's buff to nearby living troops of any other type, at most once per 400 ms
    /// of frames. The counter is pacifistCounter, shared with the pacifist search throttle. A troop
    /// already under the buff is skipped. The beer brawler reaches twice its shooting range and
    /// passes the battle's looted ratio as the buff's parameter.
    /// </summary>
    void DetermineTargetsToAffect()
    {
        // Update Targets for Encouraged troops
        if (++pacifistCounter <= WorldStats.FRAME_NUMBER_FOR_400MS)
            return;

        pacifistCounter = 0;
		
        bool encourage = (troop.GetType() == TroopType.WAR_TRUMPETER);
		bool enforce = (troop.GetType() == TroopType.SHAMAN);
        bool dvergarBuff = (troop.GetType() == TroopType.DVERGAR_BEER_BRAWLER);

        int effectRange = troop.GetDamageRange();
        float effectParam = 0;
        if (dvergarBuff)
        {
            effectRange = troop.GetShootingRange () * 2;
            effectParam = GameManager.GetBattleContext ().GetTotalLootedRatio ();
        }

        BattleContext battleContext = GameManager.GetBattleContext();

        // Neighbour search on the battle context. The callback walks the troop stacks it provides
        // and checks each troop against the screen oval itself.
        GameManager.GetBattleContext().DetermineTarget(effectRange, troop.GetMapPosition(), false, delegate (Troop[][] troopsStack, int[] troppStackLengths, int troopStackCount)
        {
            for (int stackIdx = 0; stackIdx < troopStackCount; stackIdx++)
            {
                if (stackIdx < troopsStack.Length)
                {
                    Troop[] troopSubStack = troopsStack[stackIdx];

                    // Stops at the length reported for each stack and also at the real array
                    // length.
                    for (int subStackIdx = 0; subStackIdx < troppStackLengths[stackIdx]; subStackIdx++)
                    {
                        if (subStackIdx >= troopSubStack.Length)
                        {
                            break;
                        }

                        Troop t = troopSubStack[subStackIdx];

                        if (t != null && t.hp > 0 && t.type != troop.type && WorldStats.IsInScreenOval(troop.screenPosition.x, troop.screenPosition.y, effectRange, t.screenPosition.x, t.screenPosition.y))
                        {
                            if (encourage && !t.Effects.IsActive(TroopEffectType.Encourage, battleContext.frameNumber, true))
                            {
                                t.Effects.Activate(TroopEffectType.Encourage, GameManager.GetBattleContext().frameNumber);
                            }
                            else if (enforce && !t.Effects.IsActive(TroopEffectType.Enforce, battleContext.frameNumber, true))
                            {
                                t.Effects.Activate(TroopEffectType.Enforce, GameManager.GetBattleContext().frameNumber);
                            }
                            else if (dvergarBuff && !t.Effects.IsActive(TroopEffectType.DvergarBuff, battleContext.frameNumber, true))
                            {
                                t.Effects.Activate(TroopEffectType.DvergarBuff, GameManager.GetBattleContext().frameNumber, effectParam);
                            }
                        }
                    }
                }
            }
            return false;
        });
    }

    /// <summary>
    /// Ninja stealth. The ninja turns invisible when it is not attacking and more than 3000 ms of
    /// frames have passed since its last shot, unless the map manager reports that someone already
    /// targets it. Attacking makes it visible again. For example, with 3000 ms equal to N frames, a
    /// ninja that last shot at frame 100 can vanish from frame 101 + N.
    /// </summary>
    void UpdateInvisibility()
    {
        // check if is stealth
        if (troop.GetType() != TroopType.NINJA)
            return;

        if (lastShootingFrame < 0)
        {
            lastShootingFrame = GameManager.GetBattleContext ().frameNumber;
        }


        bool invisible = (!attack) && ((GameManager.GetBattleContext().frameNumber - lastShootingFrame) > WorldStats.FRAME_NUMBER_FOR_3000MS);
        if (invisible != troop.Effects.IsActive(TroopEffectType.Invisible))
        {
            if (invisible)
            { 
                invisible = !mapManager.IsTroopTargeted(troop);
            }

            if (invisible)
            {
                troop.Effects.Activate(TroopEffectType.Invisible, GameManager.GetBattleContext().frameNumber);
            }
            else
            {
                troop.Effects.Deactivate(TroopEffectType.Invisible);
            }
        }
    }

    /// <summary>
    /// Player command that points a hero at a building. It clears the current target and path and
    /// reports the building's position, and then searches again at once. An immobilized hero or one
    /// in an unstoppable attack picks the selection up on its next search instead.
    /// </summary>
    public void SetHeroTargetBuilding(Building selectedBuilding)
    {
        this.attack = false;
        this.movesToTarget = null;
        this.targetBuilding = null;
        this.targetTroop = null;
        this.selectedHeroTargetPosition = null;
        this.selectedHeroTargetBuilding = selectedBuilding;
        this.TargetChangedEvent(selectedBuilding.GetScreenPosition(), false);

        if (!troop.Effects.IsActive(TroopEffectType.Immobilize) && !unstoppableAttack)
        {
            StartDetermineTarget();
        }
    }

    /// <summary>
    /// Priority: player-selected building, then automatic building target, then troop target, which
    /// may be null.
    /// </summary>
    public IAttackable GetHeroTarget()
    {
        if (this.selectedHeroTargetBuilding != null)
        {
            return this.selectedHeroTargetBuilding;
        }

		if (this.targetBuilding != null)
		{
			return this.targetBuilding;
		}

        return this.targetTroop;
    }

    public Building GetHeroTargetBuilding()
    {
        if (this.selectedHeroTargetBuilding != null)
        {
            return this.selectedHeroTargetBuilding;
        }

		if (this.targetBuilding != null)
		{
			return this.targetBuilding;
		}

        return null;
    }

    /// <summary>
    /// Steps toward the target. When WalkTroopTowardsTarget returns false and no spot is reserved
    /// next to the target, the troop checks whether it is close enough. A defender walking to a
    /// building instead reserves the guild door as its spot. Other troops in reach spread around
    /// the target if melee, start attacking if ranged, or idle facing it if pacifist.
    /// </summary>
    private void TryToWalkTowardTarget()
    {
        if (isDefender && targetBuilding != null)
        {
            if (!WalkTroopTowardsTarget(troop))
            {
                if (troop.positionUsedNextToTarget == Vector3.zero)
                {
                    if (WorldStats.IsInScreenOval(new Vector2(targetPosition.x, targetPosition.y), targetBuilding.GetWidth(), new Vector2(troop.GetScreenPosition().x, troop.GetScreenPosition().y)) || WorldStats.IsInScreenOval(new Vector2(troop.GetScreenPosition().x, troop.GetScreenPosition().y), 0f, new Vector2(targetPosition.x, targetPosition.y)))
                    {
                        troop.positionUsedNextToTarget = guildBuilding.GetBuildingData().GetScreenPosition() + guildBuilding.GetDoorScreenPositionOffset();
                        nextStepToTarget = troop.positionUsedNextToTarget;
                        OrientateTroopSpriteTowardNextStep();
                    }
                }
            }
        }
        else if (!WalkTroopTowardsTarget(troop))
        {
            if (troop.positionUsedNextToTarget == Vector3.zero)
            {
                // Close enough means the target is within the target's width of the troop, or the
                // troop is within its shooting range of the target, both measured in screen ovals.
                if (WorldStats.IsInScreenOval (new Vector2 (targetPosition.x, targetPosition.y), targetBuilding == null ? 1 : targetBuilding.GetWidth (), new Vector2 (troop.GetScreenPosition ().x, troop.GetScreenPosition ().y)) || WorldStats.IsInScreenOval (new Vector2 (troop.GetScreenPosition ().x, troop.GetScreenPosition ().y), troop.GetShootingRange (), new Vector2 (targetPosition.x, targetPosition.y)))
                {
                    if (troop.GetShootingRange() == 0)
                    {
                        SpreadAroundTarget();
                    }
                    else if (!troop.IsPacifist())
                    {
                        PrepareAttackToTarget();
                    }
                    else
                    {
                        if (troop.type == TroopType.ARTILERY_CANNON)
                        {
                            // The cannon has 16 facings and other troops 8. The remainder keeps
                            // the current facing for the idle animation.
                            PlayIdleAnimation((packedSprite.CurAnimIndex % 16), true);
                        }
                        else
                        {
                            PlayIdleAnimation((packedSprite.CurAnimIndex % 8), true);
                        }

                        nextStepToTarget = Vector3.zero;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs only when no step is pending. If the target troop has moved to another tile, the path
    /// is rebuilt. Otherwise the next path node becomes the step. At the end of the path, a
    /// defender that reached a building hides inside, a melee troop spreads around its target, and
    /// a ranged troop starts attacking. It returns true whenever it handled the step.
    /// </summary>
    private bool DetermineNextStepToTarget()
    {
        if (nextStepToTarget == Vector3.zero)
        {
            if (IfTargetTroopChangedPosition())
            {
                targetTroopBehaviour = DeterminePathToTroop(GameManager.GetBattleContext().Defender.GetPathfindGridWithoutTarget(troop.IsFlying(), isDefender, !troop.IsPacifist()), troop.GetShootingRange(), GameManager.GetBattleContext().Defender.GetFullMapCache(), targetTroopBehaviour, false);
                return true;
            }
            else
            {
                if (PrepareNextStepToTarget(GameManager.GetBattleContext().Defender))
                {
                    return true;
                }
                else
                {
                    // A defender that reached the guild door is hidden and made invisible, with
                    // its target fields cleared.
                    if (isDefender && targetBuilding != null)
                    {
                        targetBuilding = null;
                        targetTroop = null;
                        lastNode = null;
                        gameObject.SetActive(false);
                        troop.Effects.Activate(TroopEffectType.Invisible, GameManager.GetBattleContext().frameNumber);
                        troop.positionUsedNextToTarget = Vector3.zero;
                    }
                    else if (troop.positionUsedNextToTarget == Vector3.zero && troop.GetShootingRange() == 0)
                    {
                        SpreadAroundTarget();
                    }
                    else if (!attack)
                    {
                        if (troop.IsPacifist())
                        {
                            PlayIdleAnimation((packedSprite.CurAnimIndex % 8), true);
                        }
                        else
                        {
                            PrepareAttackToTarget();
                        }
                    }

                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// A dead building target is dropped only for attackers, because a defender walking home keeps
    /// the building as its destination. Returns true if a new search ran.
    /// </summary>
    private bool SwitchTargetIfActualIsDead()
    {
        if (!isDefender && targetBuilding != null && !targetBuilding.IsAlive())
        {
            ResetTarget();
            return true;
        }
        else if (targetTroop != null && !targetTroop.IsAlive())
        {
            ResetTarget();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Clears the target and path and searches again at once. resetHeroTarget false keeps a hero's
    /// selected building, for example after a drag. Defenders also lose their last path node and
    /// idle state, so they search fully.
    /// </summary>
    private void ResetTarget(bool resetHeroTarget)
    {
        if (resetHeroTarget && targetBuilding == selectedHeroTargetBuilding)
        {
            selectedHeroTargetBuilding = null;
        }

        targetBuilding = null;
        targetTroop = null;
        movesToTarget = null;

        if (isDefender)
        {
            lastNode = null;
            idle = false;
        }

        StartDetermineTarget();
    }

    /// <summary>
    /// Also forgets the last path node and drops a selected hero building that is the current
    /// target.
    /// </summary>
    public void HardResetTarget()
    {
        lastNode = null;
        ResetTarget(true);
    }

    private void ResetTarget()
    {
        ResetTarget(true);
    }

    /// <summary>
    /// A defender heading home with no troop target turns around as soon as a visible enemy is in
    /// its building's range.
    /// </summary>
    bool CheckTargetTroopForDefender()
    {
        if (isDefender && targetBuilding != null && targetTroop == null && IsThereAnyTargetForDefender())
        {
            StartDetermineTarget();
            return true;
        }

        return false;
    }

    bool IsThereAnyTargetForDefender()
    {
        if (guildBuilding == null)
        {
            return false;
        }

        List<TroopAttackBehaviour> rangedEnemyTroops = (troop.GetShootingRange() > 0) ? guildBuilding.attackerTroopsInRange : guildBuilding.attackerGroundTroopsInRange;

        for (int i = 0; i < rangedEnemyTroops.Count; i++)
        {
            Troop attackerT = rangedEnemyTroops[i].troop;
            if (attackerT != null && attackerT.IsAlive() && !attackerT.Effects.IsActive(TroopEffectType.Invisible))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Troops without an idle animation freeze on frame 0 of their current animation. Others start
    /// idle animation 7 unless it is already playing. Placeholders only record the index the real
    /// sprite should show.
    /// </summary>
    void PlayIdleAnimation()
    {
        if (!isPlaceholder)
        {
            if(!troop.HasIdleAnimation())
            {
                packedSprite.SetFrame(packedSprite.CurAnimIndex, 0);
                packedSprite.PauseAnim();
            }
            else if (!isPlayingIdleAnimation)
                PlayIdleAnimation(7, true);
        }
        else
        {
            if(!troop.HasIdleAnimation())
            {
                lastAnimIndex = -1;
            }
            else if (!isPlayingIdleAnimation)
                lastAnimIndex = 7;
        }
    }

    /// <summary>
    /// On success, a shaman's chant timer is reset so the chant matches the new idle animation.
    /// </summary>
    protected override bool PlayIdleAnimation(int curAnimIndex, bool isAttack)
    {
        if (!base.PlayIdleAnimation(curAnimIndex, isAttack))
            return false;

        if (troop.type == TroopType.SHAMAN)
        {
            resetShamanSoundTimer = true;
        }

        return true;
    }

    /// <summary>
    /// Drop-in motion while isFalling is set. Each step the speed grows by gravity and the sprite
    /// sits fallingDistance above startPosition. Below 20 units the height snaps to 0 and the
    /// landing coroutine starts. It keeps returning true through the 300 ms landing, until that
    /// coroutine clears isFalling.
    /// </summary>
    private bool Falling()
    {
        if (troop.isFalling)
        {
            if (fallingDistance > 0.0f)
            {
                Vector3 prevPos = cachedTransform.localPosition;

                speed += gravity;
                fallingDistance -= speed;
                if (fallingDistance < 20)
                {
                    fallingDistance = 0f;
                    MonoBehaviorExt.StartSecureCoroutine(this, AnimateFallReception(), null);
                }

                troop.SetScreenPosition(startPosition + new Vector3(0f, fallingDistance, 0f));
                m_positionSmoother.SetData(prevPos, troop.screenPosition);
            }
            return true;
        }
        return false;
    }

    public bool IsFalling () 
    {
        return troop.isFalling;
    }

    /// <summary>
    /// targetPoint holds the target troop's tile from when the path was made; a different current
    /// tile means the path is out of date.
    /// </summary>
    private bool IfTargetTroopChangedPosition()
    {
        if (targetTroop == null)
            return false;

        if (targetTroop.GetMapPosition().X != targetPoint.X || targetTroop.GetMapPosition().Y != targetPoint.Y)
            return true;

        return false;
    }

    /// <summary>
    /// Called by a unit on the troop it targets. Flying attackers are ignored by troops that cannot
    /// hit flyers, and wall-targeting troops ignore everyone. The attacker is added once. If attack
    /// is true and this troop has no troop target, it paths toward the attacker. It switches to the
    /// attacker only if the path ends on the attacker's tile or within its own shooting range of
    /// it; for example, a range of 3 and a path ending 2 tiles away means it switches.
    /// </summary>
    public void NotifyAttackee(TroopAttackBehaviour attacker, bool attack)
    {
		if (attacker.troop == null || troop == null || attacker.troop.IsFlying() && !troop.CanAttackFlyingUnits() || troop.GetTargetType() == TroopStats.TargetType.Wall)
			return;

        if (!attackers.Contains(attacker))
        {
            this.attackers.Add(attacker);
        }

        if (this.targetTroop == null && attack)
        {
            // A hero following a player path ignores the provocation.
            if (!isHero || movesToTarget == null || movesToTarget.Count <= 0)
            {
                PathfindGrid pf = GameManager.GetBattleContext().Defender.GetPathfindGridWithoutTarget(troop.IsFlying(), isDefender, false);
                Point point = new Point(attacker.troop.GetMapPosition());
                // Reuses the shared grid with only the attacker's tile as its target.
                pf.ClearTargets();
                pf.AddTarget(point);
                List<Pathfinder.PathFinderNode> path = pathfinder.PathfindNew(pf, troop.GetMapPosition(), troop.GetShootingRange(), true);

                if (path != null && path.Count > 0)
                {
                    Pathfinder.PathFinderNode newTarget = path[path.Count - 1];
                    if ((attacker.troop.GetMapPosition().X == newTarget.X && attacker.troop.GetMapPosition().Y == newTarget.Y) || WorldStats.IsInMapCircle(attacker.troop.GetMapPosition().X, attacker.troop.GetMapPosition().Y, troop.GetShootingRange(), newTarget.X, newTarget.Y))
                    {
                        UpdateAttackingTarget(attacker, path);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Removes an attacker. If others are still actively attacking, this troop is alive and not
    /// done, and it had no troop target or was targeting the unit that left, it searches again so
    /// it can fight one of the others.
    /// </summary>
    public void UnnotifyAttackee(TroopAttackBehaviour attacker)
    {
        this.attackers.Remove(attacker);

		if (troop != null && attackers.Count > 0 && troop.IsAlive() && !done && (targetTroop == null || targetTroop == attacker.troop) && FindDefenderAttackingThisTroop() >= 0)
		{
			attack = false;
			targetBuilding = null;
			lastNode = null;
			StartDetermineTarget();
		}
    }

    /// <summary>
    /// Dead or removed attackers are pruned only from the front of the list, up to the first living
    /// one. The result is the index of the first attacker whose attack flag is set, or -1.
    /// </summary>
    private int FindDefenderAttackingThisTroop()
    {
        while (attackers.Count > 0 && (attackers[0].troop == null || !attackers[0].troop.IsAlive()))
        {
            attackers.RemoveAt(0);
        }

        for (int i = 0; i < attackers.Count; i++)
        {
            if (attackers[i].attack)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Player command sending a hero to a tile. An order to the tile the current path already ends
    /// on is ignored. On success the destination and any building met on the way are reported. The
    /// pending position is cleared only when the path ends exactly on it, so a blocked hero retries
    /// the same move when it next searches.
    /// </summary>
    public void MoveToPosition(Point position)
    {
        if (movesToTarget != null && movesToTarget.Count > 0)
        {
            Pathfinder.PathFinderNode lastPoint = movesToTarget[movesToTarget.Count - 1];
            if (lastPoint.X == position.X && lastPoint.Y == position.Y)
                return;
        }

        this.heroFinalDestination = position;

        this.selectedHeroTargetPosition = position;
        this.selectedHeroTargetBuilding = null;
        this.targetBuilding = null;
        this.targetTroop = null;
        this.attack = false;
        this.movesToTarget = null;
        nextStepToTarget = Vector3.zero;
        // The Building made from the tile is used only to turn the tile into a screen position.
        PathfindGrid pathfindGrid = GameManager.GetBattleContext().Defender.GetPathfindGrid(position, troop.IsFlying());

        if (DeterminePathToPosition(pathfindGrid, position, GameManager.GetBattleContext().Defender.GetFullMapCache()) && movesToTarget != null && movesToTarget.Count > 0)
        {
            Pathfinder.PathFinderNode lastPoint = movesToTarget[movesToTarget.Count - 1];
            if (lastPoint.X == selectedHeroTargetPosition.X && lastPoint.Y == selectedHeroTargetPosition.Y)
                selectedHeroTargetPosition = null;

            TargetChangedEvent(new Building(position.X, position.Y).GetScreenPosition(), true);

            if (targetBuilding != null)
            {
                TargetChangedEvent(targetBuilding.GetScreenPosition(), false);
            }
        }
        else
        {
            this.selectedHeroTargetPosition = null;
        }
    }

    /// <summary>
    /// Prepares the first path step when there is something to walk to: a target, or a hero's move
    /// path. A new automatic building target is reported through TargetChangedEvent unless the
    /// player has selected one.
    /// </summary>
    void PrepareFirstStep()
    {
        bool firstStepNeeded = false;

        if (isHero && movesToTarget != null && movesToTarget.Count > 0)
        {
            firstStepNeeded = true;
        }

        if (targetBuilding != null || targetTroop != null)
        {
            if (targetBuilding != null && TargetChangedEvent != null && selectedHeroTargetBuilding == null)
            {
                TargetChangedEvent(targetPosition, false);
            }

            firstStepNeeded = true;
        }

        if (firstStepNeeded)
        {
            PrepareNextStepToTarget(GameManager.GetBattleContext().Defender);
        }
    }

    /// <summary>
    /// Returns the living, visible enemy with the fewest attackers. On a tie the earlier one stays,
    /// so with counts 2, 1, 1 the second enemy is chosen. It returns null if every enemy is dead,
    /// missing or invisible.
    /// </summary>
    TroopAttackBehaviour FindLeastAttackedEnemy(List<TroopAttackBehaviour> enemyTroops)
    {
        TroopAttackBehaviour result = null;

        for (int i = 0; i < enemyTroops.Count; i++)
        {
            if (enemyTroops[i].troop != null && enemyTroops[i].troop.IsAlive() && !enemyTroops[i].troop.Effects.IsActive(TroopEffectType.Invisible))
            {
                if (result == null || enemyTroops[i].attackers.Count < result.attackers.Count)
                {
                    result = enemyTroops[i];
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Reserves a spot around the target for a melee troop, a defender or a ranged troop that
    /// arrived too close. Ranged attackers stand at range + 1 tiles. Melee troops stand at width -
    /// 1 tiles from wide buildings and 1 tile otherwise. The angle points from the target back
    /// toward the troop, so the spot is on the troop's side; a troop directly left of its target
    /// gets atan2 = 0, angle π, and a spot left of the target. Suicidal troops keep their own
    /// position.
    /// </summary>
    void SpreadAroundTarget()
    {
        // Tells the victim that it is being attacked, so it can respond.
        if (targetTroopBehaviour != null)
            targetTroopBehaviour.NotifyAttackee(this, true);
        
        int targetWidth = (targetBuilding == null) ? 1 : targetBuilding.GetWidth();
        Vector3 targetPosition = (targetBuilding == null) ? ((targetTroop == null) ? troop.GetScreenPosition() : targetTroop.GetScreenPosition()) : targetBuilding.GetScreenPosition();
        float buildingRadius = (troop.GetShootingRange() > 0 && !isDefender) ? troop.GetShootingRange() + 1.0f : ((targetBuilding != null && targetWidth > 1) ? ((targetWidth - 1) * 1.0f) : 1.0f);
        float angle = (float)Math.PI + Mathf.Atan2(targetPosition.y - troop.GetScreenPosition().y, targetPosition.x - troop.GetScreenPosition().x);

        movesToTarget = null;
        troop.positionUsedNextToTarget = troop.GetScreenPosition();

        if (troop != null && !troop.IsSuicidal())
        {
            troop.positionUsedNextToTarget = FindPositionNextToTarget(targetWidth, targetPosition, buildingRadius, angle);
        }

        Point p = WorldStats.ScreenToMapSafe(troop.positionUsedNextToTarget);
        Building building = GameManager.GetBattleContext().Defender.GetFullMapCache()[p.X, p.Y];

        // The spot is given up if another live building that is not a trap stands on it; no step
        // is set then.
        if (building != null && building.IsAlive() && !building.IsTrap() && building != targetBuilding)
        {
            return;
        }

        nextStepToTarget = troop.positionUsedNextToTarget;

        // The troop turns only when the spot is more than 10 units away (squared length above
        // 100).
        if ((nextStepToTarget - troop.GetScreenPosition()).sqrMagnitude > 100f)
        {
            OrientateTroopSpriteTowardNextStep();
        }

        // Writing the map position marks the tile, so other troops see it as taken when they
        // choose spots.
        troop.UpdateMapPosition(troop.positionUsedNextToTarget); // Reserve the position
    }

    /// <summary>
    /// Tries up to 21 angles around the target, alternating sides at growing offsets. The angle
    /// step is 0.4 / width, or 0.1 for width 1. The offsets run 0, 0, +s, -s, +2s, -2s and so on,
    /// with s the angle step. The radius is scaled 48 wide and 33 high on screen per tile. The
    /// first spot not near other troops is returned, and the 21st try is used without checking.
    /// </summary>
    Vector3 FindPositionNextToTarget(int targetWidth, Vector3 targetPosition, float buildingRadius, float angle)
    {
        float angleSpread = 0.4f / ((targetWidth != 1) ? targetWidth : 4);
        Vector3 pos = Vector3.zero;

        for (int i = 0; i <= 20; ++i)
        {
            float spreadAngle = (i / 2) * angleSpread * (((i & 1) == 1) ? -1 : 1);
            float x = buildingRadius * 48f * Mathf.Cos(angle + spreadAngle);
            float y = buildingRadius * 33f * Mathf.Sin(angle + spreadAngle);

            pos = WorldStats.UpdateZPosition(targetPosition + new Vector3(x, y, 0));
            bool isPositionOccupied = i < 20 && GameManager.GetBattleContext() != null && GameManager.GetBattleContext().IsCloseToOtherTroopsAtTarget(troop, pos);

            if (!isPositionOccupied)
            {
                return pos;
            }
        }

        return pos;
    }

    /// <summary>
    /// Turns the troop toward its target and enters attack mode. The facing comes from 8 directions
    /// (16 for the cannon) and becomes an attack frame, for example 8 + ((8 - dir + 2) % 8), so dir
    /// 2 gives frame 8 and dir 3 gives frame 15. The path is dropped and a troop victim is told
    /// about the attack.
    /// </summary>
    void PrepareAttackToTarget()
    {
        if (targetBuilding == null && targetTroopBehaviour == null)
        {
            return;
        }

        int direction = 0;
        int animIndex = 0;

        if (troop.type == TroopType.ARTILERY_CANNON)
        {
            direction = ComputeDirection(targetPosition.y + deltaForDisplay.y - troop.GetScreenPosition().y, targetPosition.x + deltaForDisplay.x - troop.GetScreenPosition().x, 16);
            animIndex = 16 + ((16 - direction + 4) % 16);
        }
        else
        {
            direction = ComputeDirection(targetPosition.y + deltaForDisplay.y - troop.GetScreenPosition().y, targetPosition.x + deltaForDisplay.x - troop.GetScreenPosition().x, 8);
            animIndex = 8 + ((8 - direction + 2) % 8);
        }

        if (!isPlaceholder)
            packedSprite.SetFrame(animIndex);
        else
            lastAnimIndex = animIndex;

        nextStepToTarget = Vector3.zero;
        attack = true;
        movesToTarget = null;

		if (targetTroopBehaviour != null)
			targetTroopBehaviour.NotifyAttackee(this, true);
    }

    /* ATTACK */

    private int lastShootingFrame = -1;

    /// <summary>
    /// Fires when attack mode is on and the shot interval has passed. It returns true whenever
    /// attack mode is on, so the troop neither walks nor retargets while waiting for the next shot.
    /// Inside a miner's tunnel it returns false and the rest of the chain runs.
    /// </summary>
    private bool AttackTarget()
    {
        if (!attack)
        {
            return false;
        }

		if (troop.Effects.IsActive(TroopEffectType.MinersTunnel, GameManager.GetBattleContext().frameNumber))
		{
			return false;
		}

		IAttackable target = (IAttackable)targetBuilding ?? targetTroop;
		if (target != null)
		{
			// Shots are spaced by the troop's shooting speed, but never closer than 200 ms of
			// frames.
			if ((GameManager.GetBattleContext().frameNumber - lastShootingFrame) > Mathf.Max(troop.GetShootingSpeed(GameManager.GetBattleContext().frameNumber), WorldStats.FRAME_NUMBER_FOR_200MS))
			{
				if (target.IsAlive())
				{
                    int direction;
                    if (troop.type == TroopType.ARTILERY_CANNON)
                    {
                        direction = ComputeDirection(targetPosition.y + deltaForDisplay.y - troop.GetScreenPosition().y, targetPosition.x + deltaForDisplay.x - troop.GetScreenPosition().x, 16);
                    }
                    else
                    {
                        direction = ComputeDirection(targetPosition.y + deltaForDisplay.y - troop.GetScreenPosition().y, targetPosition.x + deltaForDisplay.x - troop.GetScreenPosition().x, 8);
                    }

					// The next shot gets a random delay scaled from GetNextRandom. For example,
					// with a speed of 50 frames and a delay of 4 at frame 1000, the next shot
					// fires once frameNumber - 1004 > 50, at frame 1055.
					lastShootingFrame = GameManager.GetBattleContext().frameNumber + (int)(troop.GetNextRandom(Troop.RandType.General) * WorldStats.FRAME_NUMBER_FOR_200MS);

					MonoBehaviorExt.StartSecureCoroutine(this, PlayAttackAnim(direction), null);

					// Ranged troops and the attacking horse hit through projectiles. All others
					// deal damage directly after a delay.
					if (troop.GetShootingRange() > 0 || troop.GetType() == TroopType.ATTACKING_HORSE)
					{
						MonoBehaviorExt.StartSecureCoroutine(this, FireBullet(), null);
					}
					else
					{
						MonoBehaviorExt.StartSecureCoroutine(this, DamageTarget(), null);
					}

					MonoBehaviorExt.StartSecureCoroutine(this, PlayAttackSound(), null);

					// A hero attacking the selected building, or one with no selection, hides the
					// player's target marker.
					if (isHero 
					    && (selectedHeroTargetBuilding == targetBuilding
					    || selectedHeroTargetBuilding == null))
					{
						mapManager.HideHerosTarget();
					}
				}
				else 
				{
					ResetTarget();
				}
			}
			else if (troop.HasIdleAnimation() && !isPlayingIdleAnimation && !isPlayingAttackAnimation && packedSprite != null)
			{
                // Between shots, troops with an idle animation play it while keeping their current
                // facing.
                if (troop.type == TroopType.ARTILERY_CANNON)
                {
                    PlayIdleAnimation((packedSprite.CurAnimIndex % 16), true);
                }
                else
                {
                    PlayIdleAnimation((packedSprite.CurAnimIndex % 8), true);
                }
			}
		}


        return true;
    }

    /// <summary>
    /// Holds isPlayingAttackAnimation for 200 ms for suicidal troops, 1000 ms for the mortar and
    /// 500 ms for others, and stops early if something else clears it. The troop type is read
    /// before waiting because troop can become null during the wait. Suicidal troops destroy
    /// themselves when the animation ends.
    /// </summary>
    private IEnumerator PlayAttackAnim(int direction)
    {
        isPlayingAttackAnimation = true;

        int animIndex;

        if (troop.type == TroopType.ARTILERY_CANNON)
        {
            animIndex = 16 + ((16 - direction + 4) % 16);
        }
        else
        {
            animIndex = 8 + ((8 - direction + 2) % 8);
        }

        if (!isPlaceholder)
            packedSprite.PlayAnim(animIndex);
        else
            lastAnimIndex = animIndex;

        bool isSuicidal = (troop != null && troop.IsSuicidal());
        int troopType = troop.type;
        for (int i = 0; i < ((isSuicidal) ? WorldStats.FRAME_NUMBER_FOR_200MS : ((troopType == TroopType.MORTAR) ? WorldStats.FRAME_NUMBER_FOR_1000MS : WorldStats.FRAME_NUMBER_FOR_500MS)); i++)
        {
            if (!isPlayingAttackAnimation)
            {
                break;
            }

            yield return new WaitForFixedUpdate();
        }

        if (isSuicidal && troop != null)
        {
            Selfdestruct();
        }

        isPlayingAttackAnimation = false;
        isPlayingIdleAnimation = false;
    }

    /// <summary>
    /// Deals a melee or splash hit after a delay that lines up with the animation. Ragnar and
    /// Alviss skip the delay, because their own coroutines already waited, and keep going after
    /// attack mode ends as long as they hold a stored target. Others give up if attack mode was
    /// cleared during the wait. Afterwards the target is followed if it moved, and a voice plays if
    /// the hit destroyed it.
    /// </summary>
    private IEnumerator DamageTarget()
    {
        if (troop.type != TroopType.RAGNAR && troop.type != TroopType.ALVISS)
        {
            int waitFrames = ((troop != null && troop.IsSuicidal()) ? WorldStats.FRAME_NUMBER_FOR_200MS : WorldStats.FRAME_NUMBER_FOR_400MS);
            for (int i = 0; i < waitFrames; i++)
            {
                yield return new WaitForFixedUpdate();
            }
        }

        if (!attack)
        {
            if (troop != null && troop.type == TroopType.RAGNAR)
            {
                if (this.storedAttackTarget == null)
                    yield break;
            }
            else if (troop != null && troop.type == TroopType.ALVISS)
            {
                if (this.storedAttackTarget == null)
                    yield break;
            }
            else 
            {
                yield break;
            }
        }

        if (troop != null)
        {
            GenerateParticles();

            // Splash damage. Every tile within damage range of the target's centre is checked, and
            // each building is hit only once even if it covers several tiles. For example, a
            // width-3 building at (10,10) has its centre at (11.5,11.5). Troops are then hit
            // within a screen oval of twice the damage range, at least 2.
            if (troop.GetDamageRange() > 0)
            {
                List<Building> buildingAlreadyDamaged = new List<Building>();

                int targetWidth = 1;
                int targetHeight = 1;
                Point damageCenter;
                Vector3 damageScreenCenter;

                if (targetBuilding != null)
                {
                    damageCenter = targetBuilding.GetMapPosition();
                    damageScreenCenter = targetBuilding.GetScreenPosition();
                    targetWidth = targetBuilding.GetWidth();
                    targetHeight = targetBuilding.GetHeight();
                }
                else
                {
                    damageCenter = targetTroop.GetMapPosition();
                    damageScreenCenter = targetTroop.GetScreenPosition();
                }

                int dx = damageCenter.X;
                int dy = damageCenter.Y;
                Vector2 damageCenterVector = new Vector2(dx + targetWidth / 2.0f, dy + targetHeight / 2.0f); 
                int damageRange = troop.GetDamageRange();

                for (int i = -damageRange; i <= damageRange; i++)
                {
                    for (int j = -damageRange; j <= damageRange; j++)
                    {
                        int dxi = dx + i;
                        int dyj = dy + j;

                        if (dxi >= 0 && dxi < WorldStats.MAP_WIDTH && dyj >= 0 && dyj < WorldStats.MAP_HEIGHT)
                        {
                            Building currentBuilding = GameManager.GetBattleContext().Defender.GetFullMapCache()[dxi, dyj];

                            if (currentBuilding != null && !buildingAlreadyDamaged.Contains(currentBuilding) && currentBuilding.IsAlive() && currentBuilding.isActive && currentBuilding.IsAttackable())
                            {
                                if (GameManager.GetBattleContext() != null && !GameManager.GetBattleContext().isBattleFinished())
                                {
                                    // Circle test around the building's centre, with the damage
                                    // range squared as the limit.
                                    if (WorldStats.IsInMapCircle(damageCenterVector, damageRange * damageRange, dxi, dyj))
                                    {
                                        troop.Attack(currentBuilding);
                                        buildingAlreadyDamaged.Add(currentBuilding);
                                    }
                                }
                            }
                        }
                    }
                }

                GameManager.GetBattleContext().DetermineTarget((damageRange < 1) ? 2 : damageRange * 2, damageCenter, !troop.isDefender, delegate (Troop[][] troopsStack, int[] troppStackLengths, int troopStackCount)
                {
                    for (int stackIdx = 0; stackIdx < troopStackCount; stackIdx++)
                    {
                        if (stackIdx < troopsStack.Length)
                        {
                            Troop[] troopSubStack = troopsStack[stackIdx];

                            for (int subStackIdx = 0; subStackIdx < troppStackLengths[stackIdx]; subStackIdx++)
                            {
                                if (subStackIdx >= troopSubStack.Length)
                                {
                                    break;
                                }

                                Troop t = troopSubStack[subStackIdx];

                                if (t != null && t.hp > 0 && WorldStats.IsInScreenOval(damageScreenCenter, (damageRange < 1) ? 2 : (damageRange * 2), t.GetScreenPosition()))
                                {
                                    troop.Attack(t);
                                }
                            }
                        }
                    }
                    return false;
                });
            }
            else
            {
                if (GameManager.GetBattleContext() != null && !GameManager.GetBattleContext().isBattleFinished())
                {
                    // Ragnar and Alviss hit the target captured when their attack started, even if
                    // the live target has changed since.
                    if (troop.type == TroopType.RAGNAR && storedAttackTarget != null)
                    {
                        troop.Attack(storedAttackTarget);
                    }
                    else if (troop.type == TroopType.ALVISS && storedAttackTarget != null)
                    {
                        troop.Attack(storedAttackTarget);
                    }
                    else
                    {
                        troop.Attack(targetBuilding == null ? (IAttackable)targetTroop : (IAttackable)targetBuilding);
                    }
                }
            }

            // If the target troop moved to another tile, the troop paths after it and leaves
            // attack mode, so the next step walks instead of shooting.
            if (IfTargetTroopChangedPosition())
            {
                DeterminePathToTroop(GameManager.GetBattleContext().Defender.GetPathfindGridWithoutTarget(troop.IsFlying(), isDefender, !troop.IsPacifist()), troop.GetShootingRange(), GameManager.GetBattleContext().Defender.GetFullMapCache(), targetTroopBehaviour, true);
                if (targetBuilding != null || targetTroop != null)
                {
                    PrepareNextStepToTarget(GameManager.GetBattleContext().Defender);
                }
                attack = false;
            }

            //for playing troopdestroyed voice
            if (troop.type == TroopType.RAGNAR)
            {
                if (storedAttackTarget != null && !storedAttackTarget.IsAlive ())
                    mapManager.PlayTroopExplosionVoice (troop);

                storedAttackTarget = null;
            }
            else if (troop.type == TroopType.ALVISS)
            {
                if (storedAttackTarget != null && !storedAttackTarget.IsAlive ())
                    mapManager.PlayTroopExplosionVoice (troop);
            }
            else if(targetBuilding != null && !targetBuilding.IsAlive ())
            {
                mapManager.PlayTroopExplosionVoice(troop);
            }

        }
    }

    /// <summary>
    /// Fires the projectile after a delay that lines up with the attack animation: 300 ms, or 600
    /// ms for Grendel. It gives up if attack mode ended or the troop died during the delay. Ragnar
    /// and Alviss start their own attack coroutines. The mortar fires two volleys of four rockets,
    /// Freya fires three bolts, and others fire one pooled bullet, with the cannon and Grendel
    /// launching from muzzle offsets.
    /// </summary>
    private IEnumerator FireBullet()
    {
        int waitTime = (troop.type == TroopType.GRENDEL) ? WorldStats.FRAME_NUMBER_FOR_600MS : WorldStats.FRAME_NUMBER_FOR_300MS;

        for (int i = 0; i < waitTime; i++)
        {
            yield return new WaitForFixedUpdate();
        }

        if (!attack)
        {
            yield break;
        }

        if (troop != null && troop.IsAlive())
        {
            if (targetBuilding != null || targetTroop != null)
            {
                if (troop.type == TroopType.RAGNAR)
                {
                    if (targetBuilding != null)
                    {
                        MonoBehaviorExt.StartSecureCoroutine(this, StartRagnarAttack(targetBuilding.GetScreenPosition()), null);
                    }
                    else 
                    {
                        MonoBehaviorExt.StartSecureCoroutine(this, StartRagnarAttack(targetTroop.GetScreenPosition()), null);
                    }
                }
                else if (troop.type == TroopType.ALVISS)
                {
                    if (targetBuilding != null)
                    {
                        MonoBehaviorExt.StartSecureCoroutine(this, StartAlvissAttack(targetBuilding.GetScreenPosition()), null);
                    }
                    else 
                    {
                        MonoBehaviorExt.StartSecureCoroutine(this, StartAlvissAttack(targetTroop.GetScreenPosition()), null);
                    }
                }
                else 
                {

                    // A negative weapon sprite index means the troop has no projectile and nothing
                    // is fired.
                    int weapon = troop.GetWeaponSpriteIndex();

                    if (weapon >= 0)
                    {
                        // Mortar. The target is captured before the first volley so both volleys
                        // aim at it even if the fields change. Each rocket starts from a spot
                        // around the mortar and flies to a randomised spot around the target, with
                        // a 50 ms pause after the third rocket. The second volley follows 350 ms
                        // later only if the troop and the target still live.
                        if (troop.type == TroopType.MORTAR)
                        {
                            for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_100MS; i++)
                            {
                                yield return new WaitForFixedUpdate();
                            }

                            Building targetBuildingTemp = targetBuilding;
                            Troop targetTroopTemp = targetTroop;
                            IAttackable target = (IAttackable)targetBuildingTemp ?? targetTroopTemp;

                            for (int i = 0; i < 4; ++i)
                            {
                                if (troop != null && (targetBuildingTemp != null || targetTroopTemp != null) && target != null && target.IsAlive())
                                {
                                    GameObject bullet = GameManager.Instance.resourceManager.GetObjectFromPool(mapManager.WeaponsPrefab[weapon].name, mapManager.WeaponsPrefab[weapon], mapManager.transform, false);
                                    bullet.transform.localPosition = troop.GetScreenPosition();
                                    BulletBehaviour bb = bullet.GetComponent<BulletBehaviour>();
                                    bb.goStraight = false;
                                    bb.transform.localPosition = FindPositionNextToTarget(1, troop.GetScreenPosition(), 0.5f, 1.5f*i);
                                    bb.Init(mapManager, troop, target, FindPositionNextToTarget(3, target.GetScreenPosition(), 1f, 1.5f*i + (float)troop.GetNextRandom(Troop.RandType.General)*((3.14f*(i+1))-1.5f*i)));

                                    if (i > 0 && i % 2 == 0)
                                    {
                                        for (int k = 0; k < WorldStats.FRAME_NUMBER_FOR_50MS; k++)
                                        {
                                            yield return new WaitForFixedUpdate();
                                        }
                                    }
                                }
                            }

                            for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_150MS; i++)
                            {
                                yield return new WaitForFixedUpdate();
                            }

                            if (troop == null || !troop.IsAlive())
                            {
                                yield break;
                            }

                            // If the target troop died after the first volley, the attack
                            // animation is released and no second volley is fired.
                            if ((!troop.IsAlive() && targetBuildingTemp != null && !targetBuildingTemp.IsAlive()) || (targetTroopTemp != null && !targetTroopTemp.IsAlive()))
                            {
                                isPlayingAttackAnimation = false;
                            }
                            else
                            {
                                for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_200MS; i++)
                                {
                                    yield return new WaitForFixedUpdate();
                                }

                                if (troop == null || !troop.IsAlive())
                                {
                                    yield break;
                                }

                                for (int i = 0; i < 4; ++i)
                                {
                                    if (troop != null && (targetBuildingTemp != null || targetTroopTemp != null) && target != null && target.IsAlive())
                                    {
                                        GameObject bullet = GameManager.Instance.resourceManager.GetObjectFromPool(mapManager.WeaponsPrefab[weapon].name, mapManager.WeaponsPrefab[weapon], mapManager.transform, false);
                                        bullet.transform.localPosition = troop.GetScreenPosition();
                                        BulletBehaviour bb = bullet.GetComponent<BulletBehaviour>();
                                        bb.goStraight = false;
                                        bb.transform.localPosition = FindPositionNextToTarget(1, troop.GetScreenPosition(), 0.5f, 1.5f * i);
                                        bb.Init(mapManager, troop, target, FindPositionNextToTarget(3, target.GetScreenPosition(), 1f, 1.5f * i + (float)troop.GetNextRandom(Troop.RandType.General) * ((3.14f * (i + 1)) - 1.5f * i)));

                                        if (i > 0 && i % 2 == 0)
                                        {
                                            for (int k = 0; k < WorldStats.FRAME_NUMBER_FOR_50MS; k++)
                                            {
                                                yield return new WaitForFixedUpdate();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (troop.type == TroopType.FREYA)
                        {
                            // Freya's three bolts run in their own coroutine, and this one waits
                            // for it to finish.
                            yield return MonoBehaviorExt.StartSecureCoroutine(this, FreyaAttack(), null);
                        }
                        else 
                        {
                            GameObject bullet = GameManager.Instance.resourceManager.GetObjectFromPool(mapManager.WeaponsPrefab[weapon].name, mapManager.WeaponsPrefab[weapon], mapManager.transform, false);

                            if(troop.type == TroopType.ARTILERY_CANNON)
                            {
                                // The cannon and Grendel launch from a muzzle offset chosen by
                                // their current facing.
                                bullet.transform.localPosition = troop.GetScreenPosition() + SiegeCannonShootingPosition();
                            }
                            else if(troop.type == TroopType.GRENDEL)
                            {
                                bullet.transform.localPosition = troop.GetScreenPosition() + GrendelShootingPosition();
                            }
                            else
                            {
                                bullet.transform.localPosition = troop.GetScreenPosition();
                            }

                            BulletBehaviour bb = bullet.GetComponent<BulletBehaviour>();
                            bb.Init(mapManager, troop, (IAttackable)targetBuilding ?? targetTroop);
                        }

                        // Same rule as after a melee hit: a target troop that moved is followed,
                        // and attack mode ends.
                        if (IfTargetTroopChangedPosition())
                        {
                            DeterminePathToTroop(GameManager.GetBattleContext().Defender.GetPathfindGridWithoutTarget(troop.IsFlying(), isDefender, true), troop.GetShootingRange(), GameManager.GetBattleContext().Defender.GetFullMapCache(), targetTroopBehaviour, true);

                            if (targetBuilding != null || targetTroop != null)
                            {
                                PrepareNextStepToTarget(GameManager.GetBattleContext().Defender);
                            }

                            attack = false;
                        }
                    }
                }
            }
        }       
    }

    /// <summary>
    /// Fires one mortar volley of four rockets at once, without pauses, using the given weapon
    /// index. Rockets stop as soon as the target is dead.
    /// </summary>
    public void MortarRocketsShoot(int weapon, Building targetBuildingTemp, Troop targetTroopTemp)
    {
        IAttackable target = (IAttackable)targetBuildingTemp ?? targetTroopTemp;

        for (int i = 0; i < 4; ++i)
        {
            if (troop != null && (targetBuildingTemp != null || targetTroopTemp != null) && target != null && target.IsAlive())
            {
                GameObject bullet = GameManager.Instance.resourceManager.GetObjectFromPool(mapManager.WeaponsPrefab[weapon].name, mapManager.WeaponsPrefab[weapon], mapManager.transform, false);
                bullet.transform.localPosition = troop.GetScreenPosition();
                BulletBehaviour bb = bullet.GetComponent<BulletBehaviour>();
                bb.goStraight = false;
                bb.transform.localPosition = FindPositionNextToTarget(1, troop.GetScreenPosition(), 0.5f, 1.5f * i);
                bb.Init(mapManager, troop, target, FindPositionNextToTarget(1, target.GetScreenPosition(), 1f, 1.5f * i + (float)troop.GetNextRandom(Troop.RandType.General) * ((3.14f * (i + 1)) - 1.5f * i)));
            }
        }
    }

    /// <summary>
    /// Captures the target, waits 400 ms, then fires three bolts 100 ms apart. It stops as soon as
    /// the troop or the target dies.
    /// </summary>
    private IEnumerator FreyaAttack()
    {
        IAttackable bulletTarget = (IAttackable)targetBuilding ?? targetTroop;

        for(int i = 0; i < WorldStats.FRAME_NUMBER_FOR_400MS; i++)
        {
            yield return new WaitForFixedUpdate();
        }

        if(troop == null || !troop.IsAlive() || bulletTarget == null || !bulletTarget.IsAlive())
        {
            yield break;
        }


        int weapon = troop.GetWeaponSpriteIndex();

        for(int i = 0; i < 3; i++)
        {
            for(int j = 0; j < WorldStats.FRAME_NUMBER_FOR_100MS; j++)
            {
                yield return new WaitForFixedUpdate();
            }

            if (troop == null || !troop.IsAlive() || bulletTarget == null || !bulletTarget.IsAlive())
            {
                yield break;
            }

            FireFreyaBullet(weapon, bulletTarget);
        }
    }

    private void FireFreyaBullet(int weapon, IAttackable bulletTarget)
    {
        GameObject bullet = GameManager.Instance.resourceManager.GetObjectFromPool(mapManager.WeaponsPrefab[weapon].name, mapManager.WeaponsPrefab[weapon], mapManager.transform, false);

        bullet.transform.localPosition = troop.GetScreenPosition();
        BulletBehaviour bb = bullet.GetComponent<BulletBehaviour>();
        bb.Init(mapManager, troop, bulletTarget);
    }

    /// <summary>
    /// Muzzle offset for each of the cannon's 16 facings, taken from the current animation index
    /// modulo 16. Facings k and 16 - k mirror each other in x, for example (-16,-2) and (16,-2),
    /// and the small z values change draw order. Without a sprite, the offset is zero.
    /// </summary>
    private Vector3 SiegeCannonShootingPosition()
    {
        Vector3 pos = new Vector3();

        if (packedSprite == null)
        {
            return pos;
        }

        int direction = (packedSprite.CurAnimIndex % 16);
        switch (direction)
        {
            case 0:
                {
                    pos = new Vector3(0f, -4f, -0.01f);
                    break;
                }
            case 1:
                {
                    pos = new Vector3(-16f, -2f, -0.01f);
                    break;
                }
            case 2:
                {
                    pos = new Vector3(-30f, 6f, -0.01f);
                    break;
                }
            case 3:
                {
                    pos = new Vector3(-40f, 16f, -0.01f);
                    break;
                }
            case 4:
                {
                    pos = new Vector3(-44f, 29f, 0f);
                    break;
                }
            case 5:
                {
                    pos = new Vector3(-38f, 40f, 0.01f);
                    break;
                }
            case 6:
                {
                    pos = new Vector3(-32f, 52f, 0.01f);
                    break;
                }
            case 7:
                {
                    pos = new Vector3(-18f, 60f, 0.01f);
                    break;
                }
            case 8:
                {
                    pos = new Vector3(0f, 64f, 0.01f);
                    break;
                }
            case 9:
                {
                    pos = new Vector3(18f, 60f, 0.01f);
                    break;
                }
            case 10:
                {
                    pos = new Vector3(32f, 52f, 0.01f);
                    break;
                }
            case 11:
                {
                    pos = new Vector3(38f, 40f, 0.01f);
                    break;
                }
            case 12:
                {
                    pos = new Vector3(44f, 29f, 0f);
                    break;
                }
            case 13:
                {
                    pos = new Vector3(40f, 16f, -0.01f);
                    break;
                }
            case 14:
                {
                    pos = new Vector3(30f, 6f, -0.01f);
                    break;
                }
            case 15:
                {
                    pos = new Vector3(16f, -2f, -0.01f);
                    break;
                }
            default:
                {
                    pos = new Vector3(0f, 24f, 0f);
                    break;
                }
        }

        return pos; 
    }

    /// <summary>
    /// Muzzle offset for each of Grendel's 8 facings; only x changes.
    /// </summary>
    private Vector3 GrendelShootingPosition()
    {
        Vector3 pos = new Vector3();

        if (packedSprite == null)
        {
            return pos;
        }

        int direction = (packedSprite.CurAnimIndex % 8);
        switch(direction)
        {
            case 0:
            {
                pos = new Vector3(-40f, 0f, -0.01f);
                break;
            }
            case 1:
            {
                pos = new Vector3(-15f, 0f, -0.01f);
                break;
            }
            case 2:
            {
                pos = new Vector3(-50f, 0f, 0f);
                break;
            }
            case 3:
            {
                pos = new Vector3(-55f, 0f, 0.01f);
                break;
            }
            case 4:
            {
                pos = new Vector3(40f, 0f, 0.01f);
                break;
            }
            case 5:
            {
                pos = new Vector3(55f, 0f, 0.01f);
                break;
            }
            case 6:
            {
                pos = new Vector3(50f, 0f, 0f);
                break;
            }
            case 7:
            {
                pos = new Vector3(15f, 0f, -0.01f);
                break;
            }
            default:
            {
                pos = new Vector3(0f, 0f, 0f);
                break;
            }
        }

        return pos; 
    }

    /// <summary>
    /// Starts Ragnar's attack. It captures the target and turns the "Attack Sprites" group toward
    /// it. The angle is measured between a horizontal reference and the line from a point 80 above
    /// Ragnar to the target, in degrees (57.2957795 = 180/π), and the group turns around a point
    /// 130 above the "Aura" child. The distance decides how many effect pieces are shown: up to 340
    /// none, up to 420 two, beyond that three. After 200 ms, RagnarAttack runs if the target still
    /// lives.
    /// </summary>
    private IEnumerator StartRagnarAttack(Vector3 target)
    {
        if (troop == null || !troop.IsAlive())
        {
            yield break;
        } 

        if (targetBuilding != null)
        {
            storedAttackTarget = targetBuilding;
        } 
        else if (targetTroop != null)
        {
            storedAttackTarget = targetTroop;
        }

        if (storedAttackTarget == null || !storedAttackTarget.IsAlive())
        {
            packedSprite.StopAnim();
            yield return null;
        }

        Vector3 EffectPosition = new Vector3(troop.screenPosition.x + 230f, troop.screenPosition.y,troop.screenPosition.z);
        Vector3 toEffect = EffectPosition - troop.screenPosition;

        Vector3 toTarget = target - new Vector3(troop.screenPosition.x, troop.screenPosition.y + 80f, troop.screenPosition.z);

        float realangle = Mathf.Atan2(Vector3.Dot(new Vector3(0,0,1), Vector3.Cross(toEffect, toTarget)), Vector3.Dot(toEffect, toTarget))*57.2957795f;

        GameObject attackSprite = packedSprite.transform.FindChild ("Attack Sprites").gameObject;
        attackSprite.transform.localPosition = new Vector3 (-230f, 170f, 1f);
        attackSprite.transform.rotation = new Quaternion(0f,0f,0f,0f);
        Vector3 rotateArountThis = packedSprite.transform.FindChild ("Aura").position;
        rotateArountThis = new Vector3 (rotateArountThis.x, rotateArountThis.y + 130f, rotateArountThis.z); 
        attackSprite.transform.RotateAround (rotateArountThis, new Vector3 (0f, 0f, 1f), realangle);

        for(int i = 0; i < attackSprite.transform.childCount; i++)
        {
            (attackSprite.transform.GetChild(i)).gameObject.SetActive(false);
        }

        float distance = Vector3.Distance (target, troop.screenPosition);
        int ragnarAnimStepNeeded = 0;

        if (distance <= 340f)
        {
            ragnarAnimStepNeeded = 0;
        } 
        else if (distance <= 420f)
        {
            ragnarAnimStepNeeded = 2;
        } 
        else 
        {
            ragnarAnimStepNeeded = 3;
        }

        // Restarts the step counter so RagnarAttack runs exactly three steps.
        ragnarAttackStep = 0;
        for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_200MS; i++)
        {
            if (this.storedAttackTarget == null || !this.storedAttackTarget.IsAlive ())
            {
                packedSprite.StopAnim ();
                yield return null;
            }
            else 
            {
                yield return new WaitForFixedUpdate();
            }
        }

        if (troop != null && troop.IsAlive () && this.storedAttackTarget != null && this.storedAttackTarget.IsAlive ())
        {
            MonoBehaviorExt.StartSecureCoroutine(this, RagnarAttack (ragnarAnimStepNeeded, attackSprite), null);
        }
    }

    int ragnarAttackStep = 0;

    /// <summary>
    /// Runs three steps of 100 ms each, restarting itself for each step. Each step shows the effect
    /// pieces in a sliding window: with three needed, step 1 shows piece 0, step 2 pieces 0 and 1,
    /// and step 3 pieces 1 and 2. After step 3 all pieces are hidden and the hit is dealt.
    /// </summary>
    private IEnumerator RagnarAttack(int ragnarAnimStepNeeded, GameObject attackSprite)
    {
        ragnarAttackStep += 1;

        for(int i = 0; i < attackSprite.transform.childCount && ragnarAnimStepNeeded > 0; i++)
        {
            if(i >= ragnarAttackStep-2 && i < ragnarAttackStep && i < ragnarAnimStepNeeded)
            {
                (attackSprite.transform.GetChild(i)).gameObject.SetActive(true);
            }
            else
            {
                (attackSprite.transform.GetChild(i)).gameObject.SetActive(false);
            }
        }

        for(int j = 0; j < WorldStats.FRAME_NUMBER_FOR_100MS; j++)
        {
            yield return new WaitForFixedUpdate();
        }

        if(ragnarAttackStep < 3)
        {
            MonoBehaviorExt.StartSecureCoroutine(this, RagnarAttack(ragnarAnimStepNeeded, attackSprite), null);
        } 
        else 
        {
            for(int i = 0; i < attackSprite.transform.childCount; i++)
            {
                (attackSprite.transform.GetChild(i)).gameObject.SetActive(false);
            }
            if (troop != null) 
            {
                MonoBehaviorExt.StartSecureCoroutine(this, DamageTarget (), null);
            }
        }
    }

    /// <summary>
    /// Starts Alviss's beam attack. It sets unstoppableAttack, which also makes a second start
    /// while one is running do nothing, and captures the target. After 200 ms the damage loop and
    /// the beam animation run side by side, or the flag is cleared if the target is gone.
    /// </summary>
    private IEnumerator StartAlvissAttack(Vector3 target)
    {
        if (unstoppableAttack)
        {
            yield break;
        }

        unstoppableAttack = true;
        forcedAttackStop = false;

        if (targetBuilding != null)
        {
            storedAttackTarget = targetBuilding;
        }
        else if (targetTroop != null)
        {
            storedAttackTarget = targetTroop;
        }

        if (storedAttackTarget == null || !storedAttackTarget.IsAlive())
        {
            packedSprite.StopAnim();
            yield return null;
        }

        GameObject attackSprite = packedSprite.transform.FindChild ("Attack Sprites").gameObject;

        for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_200MS; i++)
        {
            if (this.storedAttackTarget == null || !this.storedAttackTarget.IsAlive ())
            {
                packedSprite.StopAnim ();
                yield return null;
            }
            else 
            {
                yield return new WaitForFixedUpdate();
            }
        }

        if (troop != null && troop.IsAlive() && this.storedAttackTarget != null && this.storedAttackTarget.IsAlive ())
        {
            MonoBehaviorExt.StartSecureCoroutine(this, AlvissAttackLogic (), null);
            MonoBehaviorExt.StartSecureCoroutine(this, AlvissAttackAnimation(attackSprite), null);
        }
        else 
        {
            unstoppableAttack = false;
        }
    }

    /// <summary>
    /// Up to six damage ticks spaced 500 ms apart (200 ms before each hit and 300 ms after). They
    /// stop early on forcedAttackStop, death or the end of the battle. After an early stop,
    /// lastShootingFrame is moved back by the unused ticks, so the next attack comes sooner. For
    /// example, stopping after 2 ticks moves it back by 4 × 500 ms of frames. The troop then snaps
    /// its animation to frame 0 of its current facing if the index is below 16, and searches again.
    /// </summary>
    private IEnumerator AlvissAttackLogic()
    {
        int attackStep = 0; 
        int attackStepsTotal = 6;
        int animationDelayBefore = WorldStats.FRAME_NUMBER_FOR_200MS;
        int animationDelayAfter = WorldStats.FRAME_NUMBER_FOR_300MS;
        int animationFramesTotal = animationDelayBefore + animationDelayAfter;
        while (troop != null && troop.IsAlive() && storedAttackTarget != null  && storedAttackTarget.IsAlive () && attackStep < attackStepsTotal && mapManager != null && GameManager.GetBattleContext() != null && !GameManager.GetBattleContext().isBattleFinished())
        {
            attackStep++;

            for (int i = 0; i < animationDelayBefore; i++)
            {
                yield return new WaitForFixedUpdate();
            }

            if (troop != null && troop.IsAlive () && mapManager != null && GameManager.GetBattleContext() != null && !GameManager.GetBattleContext().isBattleFinished())
            {
				MonoBehaviorExt.StartSecureCoroutine(this, DamageTarget(), null);
            }
            else 
            {
                attackStep = attackStepsTotal;
            }

            if (forcedAttackStop)
            {
                break;
            }

            for (int i = 0; i < animationDelayAfter; i++)
            {
                yield return new WaitForFixedUpdate();
            }
        }

        // Nothing is cleared if the troop was already removed.
        if (troop == null) 
        {
            yield break;
        }

        unstoppableAttack = false;
        forcedAttackStop = false;

        int framesLeft = attackStepsTotal - attackStep;
        if(framesLeft > 0 && mapManager != null && GameManager.GetBattleContext() != null && !GameManager.GetBattleContext().isBattleFinished())
        {
            lastShootingFrame -= framesLeft * animationFramesTotal;
            if (packedSprite.CurAnimIndex < 16)
            {
                packedSprite.SetFrame (packedSprite.CurAnimIndex % 8, 0);
            }
            StartDetermineTarget ();
        }
    }

	/// <summary>
	/// Draws the three beams ("Cone 01" to "Cone 03") for up to six cycles, aimed from the facing's
	/// shooting point to the target, 110 higher for flyers. Beam length scales with distance:
	/// distance × 0.0045 + 0.001i², so 400 gives 1.8, 1.801 and 1.804. Each cycle grows the beams
	/// over 0.2 s and pulses them over 0.3 s, waiting only on the last beam. The first cycle starts
	/// from zero scale, and a stop or the last cycle shrinks the thickness to 0.
	/// </summary>
	private IEnumerator AlvissAttackAnimation(GameObject attackSprite)
	{
        for(int i = 0; i < WorldStats.FRAME_NUMBER_FOR_200MS; i++)
        {
            yield return new WaitForFixedUpdate();
        }

        Transform[] targetBeams = new Transform[3];
        targetBeams[0] = attackSprite.transform.FindChild ("Cone 01");
        targetBeams[1] = attackSprite.transform.FindChild ("Cone 02");
        targetBeams[2] = attackSprite.transform.FindChild ("Cone 03");
        PackedSprite[] targetBeamSprites = new PackedSprite[3];

        for (int m = 0; m < 3; m++)
        {
            targetBeamSprites [m] = targetBeams[m].GetComponent<PackedSprite>();
        }

		float attackTime = 0.20f;
		float bigTime = 0.30f;

		int Waves = 3;
		float maxScale =  0.2f;
		float maxSize =  0.2f;
		float maxAngle = 90.0f;
		float randomBias = 0.1f;

		int ShakesNumber = 6;

        while (troop != null && troop.IsAlive () && storedAttackTarget != null&& storedAttackTarget.IsAlive () && ShakesNumber > 0 && mapManager != null && GameManager.GetBattleContext() != null && !GameManager.GetBattleContext().isBattleFinished())
        {
			ShakesNumber--;

			Vector3 localPosBeam = GetAlvissShootingPosition();
			Vector3 enemyPos = storedAttackTarget.GetScreenPosition ();

            if (storedAttackTarget.IsFlying ())
            {
                enemyPos.y += 110.0f;
            }

            for (int m = 0; m < 3; m++)
            {
                targetBeams [m].localPosition = localPosBeam + new Vector3 (0, 0, 0.01f * m);
            }

			Vector3 yUp = transform.localPosition + targetBeams[0].localPosition;

			Vector2 Comp = enemyPos - yUp;

			Vector3 beamRotate = new Vector3(0,0,(Mathf.Atan2(Comp.y, Comp.x) * 57.2957795f));

			Vector3[] scaleTOs = new Vector3[Waves];
			float distance =  Vector2.Distance(yUp, enemyPos);

            for (int i = 0; i < Waves; i++)
			{
                targetBeams [i].localEulerAngles = beamRotate;

				float ran = UnityEngine.Random.Range(-randomBias, randomBias);
				scaleTOs[i] = new Vector3(distance * 0.0045f + 0.001f*i*i, maxSize*(1.0f + ran + i*i), 1.0f);
			}

            if (ShakesNumber == 5)
            {
                for (int i = 0; i < Waves; i++)
                {
                    targetBeams [i].localScale = new Vector3(0.0f,0.0f,1.0f);
                }
            }
            else 
            {
                for (int i = 0; i < Waves; i++)
                {
                    float ran = UnityEngine.Random.Range(-randomBias, randomBias);
                    targetBeams[i].localScale = new Vector3(scaleTOs[i].x, maxScale*(1.0f + ran + i*i), 1.0f);
                }
            }

            GenerateParticles(enemyPos + new Vector3(0.0f,10.0f,0.0f));

            for (int i = 0; i < Waves; i++)
            {

                // Beams are shown only when the target is more than maxAngle (90) screen units
                // away.
                if (distance > maxAngle)
                {
					targetBeamSprites[i].gameObject.SetActive(true);
                }

                if (i == (Waves - 1))
                {
                    yield return MonoBehaviorExt.StartSecureCoroutine(this, AnimationManager.SetToScale(targetBeamSprites[i].gameObject, attackTime, scaleTOs[i]), null);
                }
                else 
                {
                    MonoBehaviorExt.StartSecureCoroutine(this, AnimationManager.SetToScale(targetBeamSprites[i].gameObject, attackTime, scaleTOs[i]), null);
                }
            }

            // Any stop condition ends the loop after this cycle, and the beams then shrink to zero
            // thickness.
            if (forcedAttackStop || unstoppableAttack == false || troop == null || !troop.IsAlive() || mapManager == null || GameManager.GetBattleContext() == null || GameManager.GetBattleContext().isBattleFinished())
            {
                ShakesNumber = 0;
            }

            if (ShakesNumber == 0)
            {
                for (int i = 0; i < Waves; i++)
                {
                    scaleTOs[i].y = 0;
                }
            }
            else
            {
                for (int i = 0; i < Waves; i++)
                {
                    float ran = UnityEngine.Random.Range(-randomBias, randomBias);
                    scaleTOs[i].y = maxScale * (1.0f + ran + i*i);
                }
            }

            for (int i = 0; i < Waves; i++)
            {
                if (distance > maxAngle)
                {
                    targetBeamSprites[i].gameObject.SetActive(true);
                }

                if (i == Waves-1)
                {
                    yield return MonoBehaviorExt.StartSecureCoroutine(this, AnimationManager.SetToScale(targetBeamSprites[i].gameObject, bigTime, scaleTOs[i]), null);
                }
                else 
                {
                    MonoBehaviorExt.StartSecureCoroutine(this, AnimationManager.SetToScale(targetBeamSprites[i].gameObject, bigTime, scaleTOs[i]), null);
                }
            }

            for (int i = 0; i < Waves; i++)
            {
                targetBeamSprites[i].gameObject.SetActive(false);
            }
		}
	}

    /// <summary>
    /// Beam start offset for each of Alviss's 8 facings. During the ALVISS_FINISHER animation,
    /// frames up to 20 jitter x by ±20 and height between 135 and 155. Later frames fix x at -5 and
    /// lower the height by 20 per frame, so frame 25 gives 135 - 100 = 35.
    /// </summary>
    private Vector3 GetAlvissShootingPosition()
    {
        Vector3 pos = new Vector3();

        int direction = (packedSprite.CurAnimIndex % 8);
        switch(direction)
        {
            case 0:
                {
                    pos = new Vector3(-45f, 45f, -0.5f);
                    break;
                }
            case 1:
                {
                    pos = new Vector3(-50f, 45f, -0.5f);
                    break;
                }
            case 2:
                {
                    pos = new Vector3(-100f, 85f, -0.5f);
                    break;
                }
            case 3:
                {
                    pos = new Vector3(-80f, 115f, -0.5f);
                    break;
                }
            case 4:
                {
                    pos = new Vector3(40f, 120f, -0.5f);
                    break;
                }
            case 5:
                {
                    pos = new Vector3(80f, 115f, -0.5f);
                    break;
                }
            case 6:
                {
                    pos = new Vector3(100f, 85f, -0.5f);
                    break;
                }
            case 7:
                {
                    pos = new Vector3(50f, 45f, -0.5f);
                    break;
                }
            default:
                {
                    pos = new Vector3(-45f, 45f, -0.5f);
                    break;
                }
        }

        if (packedSprite.CurAnimIndex == (int)SpecialAnimations.ALVISS_FINISHER)
        {
            int curFrame = packedSprite.GetCurAnim().GetCurPosition();
            float random = (curFrame <= 20) ? UnityEngine.Random.value*40 -20 : -5.0f;
            float height = 135 + ((curFrame <= 20) ? (UnityEngine.Random.value*20) : ((20 - curFrame)*20));

            pos = new Vector3(random, height, -0.5f);
        }

        return pos; 
    }

    /// <summary>
    /// Death visuals, skipped once the battle is over. A hero moves its "Death" child sprite onto a
    /// pooled hero death effect, fades its ring, and moves its pet's origin to the effect. A
    /// destination troop only bursts into impact particles. Other troops get a pooled death effect
    /// set to the frame for their type minus one. The life bar, sprite and directed elements are
    /// then hidden, and all but the two Jotnar types play a death sound.
    /// </summary>
    private void AnimateDeath()
    {
        if (GameManager.GetBattleContext().isBattleFinished()) {
            return;
        }

        if (isHero)
        {
            GameObject deathAnimGO = GameManager.Instance.resourceManager.GetObjectFromPool(mapManager.HeroDeathPrefab.name, mapManager.HeroDeathPrefab, mapManager.transform);
            if (deathAnimGO != null)
            {
                Transform deathAnimT = deathAnimGO.transform;
                deathAnimT.localPosition = cachedTransform.localPosition;

                Transform packedSpriteT = packedSprite.transform;
                Transform deathT = packedSpriteT.FindChild("Death");
                if (deathT != null)
                {
                    PackedSprite deathP = deathT.GetComponent<PackedSprite>();
                    if (deathP != null)
                    {
                        deathP.gameObject.SetActive(true);
                        deathP.transform.parent = deathAnimT.transform;
                        deathAnimT.GetComponent<HeroDeathEffect>().heroDeathAnim = deathP;
                    }
                }
            }

            //play only ring death animation
            MonoBehaviorExt.StartSecureCoroutine(this, FadeHeroRing(), null);
            if (Pet != null)
                Pet.SetOrigin(deathAnimGO.transform, 35f);
        }
        else if (hasDestination && cachedTransform)
        {
            Vector3 generatePos = cachedTransform.localPosition;
            Vector3 offset = packedSprite != null ? packedSprite.offset : Vector3.zero;
            generatePos.y += offset.y;
            GenerateParticles(generatePos);
        }
        else
        {
            GameObject deathAnimGO = GameManager.Instance.resourceManager.GetObjectFromPool(mapManager.DeathEffectPrefab.name, mapManager.DeathEffectPrefab, mapManager.transform);
            if (deathAnimGO != null)
            {
                PackedSprite deathPrefab = deathAnimGO.GetComponent<PackedSprite>();
                if (deathPrefab != null)
                {
                    deathPrefab.transform.localPosition = transform.localPosition + new Vector3(0f,0f,-0.1f);
                    deathPrefab.SetFrame(0, troop.GetType() - 1);
                }
            }
        }

        if (lifeBar != null)
        {
            lifeBar.gameObject.SetActive(false);
        }

        if (packedSprite != null)
        {
            packedSprite.Hide(true);
        }

        if (directedElements)
        {
            directedElements.gameObject.SetActive(false);
        }

        if (troop.GetType() != TroopType.JOTNAR_BARRICADE && troop.GetType() != TroopType.JOTNAR_TOWER)
        {
            PlayDeathSound(isHero);
        }
    }

    /// <summary>
    /// Grows the hero ring from zero to 0.77 divided by the sprite's x scale over 0.5 s.
    /// </summary>
    public void ShowHeroRing()
    {
        GameObject aura = packedSprite.transform.Find("Aura/RotatingCircles").gameObject;
        aura.SetActive(true);
        Vector3 currScale = new Vector3(0f, 0f, 1f);
        aura.transform.localScale = currScale;
        float delta = (0.37f + 0.4f) / packedSprite.transform.localScale.x;
        currScale.Set(delta, delta, 1f);
        MonoBehaviorExt.StartSecureCoroutine(this, AnimationManager.SetToScale(aura, 0.5f, currScale), null);
    }

    /// <summary>
    /// Shrinks the ring linearly by its starting scale per second for 0.5 s, so it is about half
    /// size by then, and then snaps it to zero. It stops if the ring object was destroyed.
    /// </summary>
    public IEnumerator FadeHeroRing()
    {
        if (troop != null && isHero)
        {
            GameObject aura = packedSprite.transform.Find("Aura/RotatingCircles").gameObject;
            aura.SetActive(true);
            Vector3 currScale = aura.transform.localScale;
            float startingScale = currScale.x;
            for (float step = 0; step < 0.5f; step += Time.deltaTime)
            {
                currScale.x = currScale.x - startingScale * Time.deltaTime;
                currScale.y = currScale.y - startingScale * Time.deltaTime;

                aura.transform.localScale = currScale;
                yield return null;
                if (aura == null)
                {
                    yield break;
                }

            }
            currScale.x = 0f;
            currScale.y = 0f;
            aura.transform.localScale = currScale;
        }
    }

    /// <summary>
    /// Ends the battle for a living troop: done stops all further logic. playingVictory is set only
    /// if the sprite has an animation at the VICTORY_DANCE index, which keeps FixedUpdate from
    /// overriding it with the idle animation. A loss stops the animation.
    /// </summary>
    public void AnimateVictory(bool win)
    {
        if (troop != null && troop.IsAlive ())
        {
            done = true;
            playingVictory = !isPlaceholder && packedSprite != null && packedSprite.animations != null && packedSprite.animations.Length > (int)SpecialAnimations.VICTORY_DANCE;
            if (win)
            {
                MonoBehaviorExt.StartSecureCoroutine(this, PlayVictoryAnim(), null);
            }
            else
            {
                packedSprite.StopAnim();
            }
        }
    }

    private bool MoveTowardsDestination()
    {
        return WalkTroopTowardsTarget(troop, false);
    }

    /// <summary>
    /// Spawns the number of subunits given by GetShootingDamages: one at once, the rest spread
    /// evenly over the shooting speed. For example, 5 subunits and a speed of 40 frames gives 10
    /// frames between spawns. With one subunit the loop never runs, so the division by count - 1 is
    /// never evaluated. The spawner then destroys itself, and it stops early if it dies.
    /// </summary>
    private IEnumerator SpawnSubunits()
    {
        spawningSubunits = true;

        int subunitsToSpawn = troop.GetShootingDamages();
        SpawnSingleSubunit();
        for (int i = 1; i < subunitsToSpawn; ++i)
        {
            for (int j = 0; j < Mathf.RoundToInt(troop.GetShootingSpeed(GameManager.GetBattleContext().frameNumber) / (float)(subunitsToSpawn - 1)); ++j)
            {
                yield return new WaitForFixedUpdate();

                if (troop == null || !troop.IsAlive())
                {
                    yield break;
                }
            }

            SpawnSingleSubunit();
        }
        Selfdestruct();
    }

    /// <summary>
    /// Places a subunit at a random angle around the building on the troop's tile, at width - 1
    /// tiles, or at the troop's own position when no live building stands there.
    /// </summary>
    private void SpawnSingleSubunit()
    {
        Vector3 subunitLocation = troop.GetScreenPosition();
        Point targetPosition = troop.GetMapPosition();
        Building targetBuildingTemp = GameManager.GetBattleContext().Defender.GetFullMapCache()[targetPosition.X, targetPosition.Y];
        if (targetBuildingTemp != null && targetBuildingTemp.IsAlive())
        {
            int targetBuildingWidth = targetBuildingTemp.GetWidth();
            Vector3 targetBuildingPosition = targetBuildingTemp.GetScreenPosition();
            float buildingRadius = targetBuildingTemp.GetWidth() - 1;
            float angle = Mathf.PI * 2 * (float)troop.GetNextRandom(Troop.RandType.General);
            subunitLocation = FindPositionNextToTarget(targetBuildingWidth, targetBuildingPosition, buildingRadius, angle);
        }

        mapManager.ReleaseTroopWithoutCheck(TroopType.SUBUNIT, subunitLocation, false);
    }

    /// <summary>
    /// Kills the troop through the normal damage path, with evasion turned off so the hit cannot be
    /// dodged.
    /// </summary>
    private void Selfdestruct()
    {
        // Activate the ignore evasion
        troop.cancelEvasion = true;
        troop.ReceiveDamages(100000, true);
    }

	/// <summary>
	/// Impact particles at the current target, or at the stored target for Ragnar. Alviss makes its
	/// own particles per beam cycle in AlvissAttackAnimation.
	/// </summary>
	private void GenerateParticles()
	{
        if (troop.type == TroopType.RAGNAR)
        {
            if (this.storedAttackTarget != null)
            {
                GenerateParticles (this.storedAttackTarget.GetScreenPosition ());
            }
        }
		else if (troop.type == TroopType.ALVISS)
		{
			// Alviss effect is handled by a different function that is called while the target is in range
		}
        else
        {
            GenerateParticles(targetBuilding == null ? targetTroop.GetScreenPosition() : targetBuilding.GetScreenPosition());
        }
    }

    /// <summary>
    /// Spawns the troop's impact effect if its index is valid, taking it from the pool when the
    /// prefab is poolable and instantiating it otherwise. The effect sits 10 above the impact point
    /// and in front in z, and the smoke effect (index 12) is resized for two types. Effects other
    /// than Ragnar's and Alviss's are scattered by up to ±40 in x and y.
    /// </summary>
    private void GenerateParticles(Vector3 impactCenter)
    {
		if (troop != null && troop.GetImpactEffect() >= 0 && mapManager.ExplosionPrefab.Length > troop.GetImpactEffect() && mapManager.ExplosionPrefab[troop.GetImpactEffect()] != null)
        {
            GameObject explosion = null;
            if (mapManager.ExplosionPrefab[troop.GetImpactEffect()].GetComponent<Poolable>() != null && mapManager.ExplosionPrefab[troop.GetImpactEffect()].GetComponent<Poolable>().IsPoolable())
            {
                explosion = GameManager.Instance.resourceManager.GetObjectFromPool(mapManager.ExplosionPrefab[troop.GetImpactEffect()].name, mapManager.ExplosionPrefab[troop.GetImpactEffect()], mapManager.transform);
            }
            else
            {
                explosion = UnityEngine.Object.Instantiate(mapManager.ExplosionPrefab[troop.GetImpactEffect()]) as GameObject;
            }

            if (explosion == null)
            {
                return;
            }

            explosion.transform.localPosition = impactCenter + new Vector3(0, 10, -0.5f);

            if (troop.GetImpactEffect() == 12) { // smoke
                if (troop.GetType() == TroopType.HIGH_EXPLOSIVE_SCOUT) {
                    if (explosion.GetComponent<SmokeParticle>() != null) {
                        explosion.GetComponent<SmokeParticle>().scaleMaxSize = 0.3f;
                    }
                } else if (troop.GetType() == TroopType.NINJA) {
                    if (explosion.GetComponent<SmokeParticle>() != null) {
                        explosion.GetComponent<SmokeParticle>().scaleMaxSize = 0.75f;
                    }
                }

            }

            //does not apply with ragnar and alviss
            if(troop.type != TroopType.RAGNAR && troop.type != TroopType.ALVISS)
            {
                explosion.transform.localPosition += new Vector3(UnityEngine.Random.value * 80 - 40, UnityEngine.Random.value * 80 - 40, -0.5f);
            }
        }
    }

    /// <summary>
    /// Reacts to any defender building being destroyed. A ground troop drops its building target
    /// when a wall falls, so it can path through the gap, and so does any troop that was targeting
    /// a wall. Wall breakers reset only when their own target fell. The destroyed building is also
    /// removed from the wall-breaker queue.
    /// </summary>
    private void OnBuildingDestroyed(Building building)
    {
        if (!done && troop != null && troop.IsAlive() && targetBuilding != null && building != null && !building.IsTrap())
        {
            if ((building.IsWall() && !troop.IsFlying()) || targetBuilding.IsWall())
            {
                if(troop.type != TroopType.WALL_BREAKER || (troop.type == TroopType.WALL_BREAKER && targetBuilding == building))
                {
                    attack = false;
                    targetBuilding = null;
                    movesToTarget = null;

                    if (isDefender)
                    {
                        lastNode = null;
                        idle = false;
                    }
                }
            }
        }

        if(wallBreakerBuildings.Count > 0)
        {
            if(wallBreakerBuildings.Contains(building))
            {
                wallBreakerBuildings.Remove(building);
            }
        }
    }

    /// <summary>
    /// Called by a victim's cleanup; clears every target field so this unit searches again on its
    /// next step.
    /// </summary>
    private void OnTargetTroopDestroyed()
    {
        attack = false;
        targetBuilding = null;
        targetTroop = null;
        targetTroopBehaviour = null;
        lastNode = null;
    }

    /// <summary>
    /// Starts the hero's special attack pause when there is a fatigue time or an animation to play,
    /// and plays the pet's special attack animation as well.
    /// </summary>
    public void OnSpecialAttackActivated(float fatigueTime, bool playAnim)
    {
        if (fatigueTime > 0 || playAnim == true)
        {
            MonoBehaviorExt.StartSecureCoroutine(this, ImmobilizeForSpecialAttack(fatigueTime, playAnim), null);

            if (Pet != null)
                Pet.AnimateSpecialAttack();
        }
    }

    /// <summary>
    /// Holds a hero still for its special attack. It sets Immobilize and the trap mark, and stops
    /// attacking. The animation time is subtracted from the fatigue, and the rest is spent idling;
    /// for example, 2 s of fatigue and a 0.5 s animation leave 1.5 s of idling. Immobilize is
    /// removed only if the hero is alive and not in its death animation. The troop must be a Hero.
    /// </summary>
    private IEnumerator ImmobilizeForSpecialAttack(float fatigueTime, bool playAnim)
    {
        if (troop == null || !troop.IsAlive())
        {
            yield break;
        }

        troop.Effects.Activate(TroopEffectType.Immobilize, GameManager.GetBattleContext().frameNumber);
        (troop as Hero).TrapMark = true;
        attack = false;

        int fatigueTimeInFrames = Mathf.RoundToInt(fatigueTime * WorldStats.FRAME_NUMBER_FOR_1000MS);
        if (playAnim && packedSprite.animations.Length > (int)SpecialAnimations.SPECIAL_ATTACK)
        {
            int animTimeInFrames = Mathf.RoundToInt(packedSprite.animations[(int)SpecialAnimations.SPECIAL_ATTACK].GetDuration() * WorldStats.FRAME_NUMBER_FOR_1000MS);
            fatigueTimeInFrames -= animTimeInFrames;

            packedSprite.PlayAnim((int)SpecialAnimations.SPECIAL_ATTACK);
            for (int i = 0; i < animTimeInFrames; ++i)
                yield return new WaitForFixedUpdate();
        }

        if (fatigueTimeInFrames > 0 && troop != null && troop.IsAlive() && packedSprite.CurAnimIndex != (int)SpecialAnimations.DEATH)
        {
            PlayIdleAnimation();
            for (int i = 0; i < fatigueTimeInFrames; ++i)
                yield return new WaitForFixedUpdate();
        }

        if (troop != null && troop.IsAlive() && packedSprite.CurAnimIndex != (int)SpecialAnimations.DEATH)
        {
            troop.Effects.Deactivate(TroopEffectType.Immobilize);
            (troop as Hero).TrapMark = false;
        }
    }

    /// <summary>
    /// Starts dragging toward a point, slightly behind it in z. The speed is set so the drag takes
    /// 300 ms of frames; for example, 150 units over 15 frames is 10 per step.
    /// </summary>
    public void StartDraggingTowardsPosition(Vector3 targetDragPos)
    {
        isDragging = true;
        dragTarget = new Vector3(targetDragPos.x, targetDragPos.y, targetDragPos.z + 0.01f);

        dragSpeed = (troop.screenPosition - dragTarget).magnitude / WorldStats.FRAME_NUMBER_FOR_300MS;
    }

    /// <summary>
    /// Moves one step of a drag. The animation pauses, and the troop snaps to the point when within
    /// one step of it. On arrival it searches again but keeps a hero's selected building.
    /// </summary>
    void DragTowardsPosition()
    {
        if (packedSprite != null && packedSprite.IsAnimating())
        {
            packedSprite.PauseAnim();
        }

        Vector3 prevPos = cachedTransform.localPosition;
        Vector3 dragDir = dragTarget - troop.screenPosition;

        if (dragDir.magnitude <= dragSpeed)
        {
            troop.SetScreenPosition(dragTarget);
            isDragging = false;
            lastNode = null;
            ResetTarget(false);
        }
        else
        {
            troop.SetScreenPosition(troop.screenPosition + Vector3.ClampMagnitude(dragDir, dragSpeed));
        }

        m_positionSmoother.SetData(prevPos, troop.screenPosition);
    }

    public void SmoothePosition(Vector3 prevPos, Vector3 currPos)
    {
        m_positionSmoother.SetData(prevPos, currPos);
    }

    /// <summary>
    /// Shows the bar only while the troop is damaged, while a refill animation is pending, or while
    /// Enforce is active. At full health without these it is hidden. Nothing changes after the
    /// battle ends.
    /// </summary>
    void UpdateLifeBar()
    {
        if (troop != null && lifeBar != null && GameManager.GetBattleContext() != null && !GameManager.GetBattleContext().isBattleFinished())
        {
            if (troop.GetHP() != troop.GetMaxHP() || lifeBar.AnimateRefill || troop.Effects.IsActive(TroopEffectType.Enforce, GameManager.GetBattleContext().frameNumber))
            {
                if (lifeBar.gameObject != null && !lifeBar.gameObject.activeSelf)
                    lifeBar.gameObject.SetActive(true);

                lifeBar.CurrentValue = troop.GetHP();
            }
            else if (lifeBar.gameObject != null && lifeBar.gameObject.activeSelf)
            {
                lifeBar.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Cleanup after death. It does the same unhooking and attacker notification as DestroyNow, but
    /// leaves the GameObject for 2 s so the death visuals can play. troop and mapManager are null
    /// afterwards, and running coroutines check this.
    /// </summary>
    void Destroy()
    {
        attack = false;
        
        abilityMarker.CancelLastingEffect();
        
        if(troop.GetType() == TroopType.WHISPERING_DRAGON)
        {
            mapManager.DragonDead ();
        }

        if(troop.GetType() == TroopType.SPECIAL_DRAGON)
        {
            EnableEggCounter (false);
            mapManager.RemoveEgg (this);
            mapManager.DragonDead ();
        }

        if (isHero)
        {
            mapManager.OnHeroDied();
        }

        BattleContext battleContext = GameManager.GetBattleContext();
        if (battleContext != null && battleContext.Defender != null)
        {
            battleContext.Defender.AnyBuildingDestroyedEvent -= OnBuildingDestroyed;
            battleContext.RemoveTroop(troop);
        }
        mapManager.FreeReleasedTroop(this);
        mapManager = null;
        troop = null;

        if (targetTroopBehaviour != null)
        {
            targetTroopBehaviour.UnnotifyAttackee(this);
            targetTroopBehaviour = null;
        }
        if(guildBuilding != null)
            guildBuilding.FreeTroop(this);

        foreach (TroopAttackBehaviour attacker in attackers)
        {
            attacker.OnTargetTroopDestroyed();
        }
        attackers.Clear();

        Destroy(gameObject, 2f);
    }

    /// <summary>
    /// Clones the scene's "Range" object onto the troop, sized to twice the tile ellipse (96 = 2 ×
    /// 48, 66 = 2 × 33) per unit of shooting range.
    /// </summary>
    void DisplayRange()
    {
        GameObject ogRange = GameObject.Find("Range");
        GameObject range = UnityEngine.Object.Instantiate(ogRange, transform.position, ogRange.transform.rotation) as GameObject;
        range.transform.parent = transform;
        range.name = "Range";
        range.transform.localScale = new Vector3(troop.GetShootingRange() * 96, 0, troop.GetShootingRange() * 66);
    }

    void OnDamageReceived()
    {
        UpdateLifeBar();
    }

    /// <summary>
    /// A heal from another unit shows the heal frame of the effect marker for
    /// HEAL_MARKER_DISPLAY_TIME. Self-healing only refreshes the bar.
    /// </summary>
    void OnHealed(bool selfHealing)
    {
        UpdateLifeBar();

        // perform heal marker tasks
        if (!selfHealing)
        {
            if (troopEffectMarker == null)
            {
                CreateTroopEffectMarker();
            }

            troopEffectMarker.gameObject.SetActive(true);
            troopEffectMarker.SetFrame(0, 1);
            healMarkerTimer = HEAL_MARKER_DISPLAY_TIME;
        }
    }

    SavedAnimState savedAnimState;
    /// <summary>
    /// When immobilized, saves the animation, its frame and whether it was playing, then pauses.
    /// When freed, resumes playing from that frame, or just shows the frame if it was paused
    /// before.
    /// </summary>
    void OnImmobilize(bool isImmobilized)
    {
        if (isImmobilized)
        {
            savedAnimState.id = packedSprite.CurAnimIndex;
            savedAnimState.wasAnimating = packedSprite.IsAnimating();
            savedAnimState.frame = packedSprite.animations[savedAnimState.id].GetCurPosition();
            packedSprite.PauseAnim();
        }
        else if (savedAnimState.wasAnimating)
        {
            packedSprite.PlayAnim(savedAnimState.id, savedAnimState.frame);
        }
        else
        {
            packedSprite.SetFrame(savedAnimState.id, savedAnimState.frame);
        }
    }

    /// <summary>
    /// Creates the marker 30 above and 0.2 in front of the life bar, so the life bar must already
    /// exist.
    /// </summary>
    void CreateTroopEffectMarker()
    {
        GameObject troopEffectMarkerPrefab = UnityEngine.Object.Instantiate(mapManager.CourageMarkerPrefab) as GameObject;
        troopEffectMarker = troopEffectMarkerPrefab.GetComponent<PackedSprite>();
        Transform t = troopEffectMarker.transform;
        t.parent = this.cachedTransform;
        Vector3 pos = lifeBar.transform.localPosition;
        pos.y += 30f;
        pos.z -= 0.2f;
        t.localPosition = pos;
    }

    /// <summary>
    /// Shows the target ellipse over the first building at most once at a time, through
    /// hasTargetShown, so many troops landing together do not stack markers. It calls BringIn
    /// twice, 600 ms apart, and clears the flag after 1200 ms.
    /// </summary>
    IEnumerator DisplayTarget()
    {
        if (targetBuilding != null && !targetBuilding.hasTargetShown)
        {
            targetBuilding.hasTargetShown = true;
            GameObject elipse = UnityEngine.Object.Instantiate(mapManager.TargetPrefab) as GameObject;
            elipse.transform.parent = mapManager.transform;
            elipse.transform.localPosition = new Vector3(targetBuilding.GetScreenPosition().x, targetBuilding.GetScreenPosition().y, 0f);
            elipse.GetComponent<UIPanel>().BringIn();
            for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_600MS; ++i)
            {
                yield return new WaitForFixedUpdate();
            }
            if (elipse != null)
            {
                elipse.GetComponent<UIPanel>().BringIn();
            }
            for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_600MS; ++i)
            {
                yield return new WaitForFixedUpdate();
            }

            if (targetBuilding != null)
            {
                targetBuilding.hasTargetShown = false;
            }
        }
    }

    /// <summary>
    /// Delays the attack sound to match the animation: 400 ms for the berserker, 200 ms for the
    /// archer, 600 ms for Freya, none for others. It then picks a random sound from the troop's
    /// list, if it has one.
    /// </summary>
    private IEnumerator PlayAttackSound()
    {
        if (troop != null)
        {
            int wait = (troop.GetType() == TroopType.BERSERKER) ? WorldStats.FRAME_NUMBER_FOR_400MS : (troop.GetType() == TroopType.ARCHER) ? WorldStats.FRAME_NUMBER_FOR_200MS : (troop.GetType() == TroopType.FREYA) ? WorldStats.FRAME_NUMBER_FOR_600MS : 0;
            for (int i = 0; i < wait; i++)
            {
                yield return new WaitForFixedUpdate();
            }

            if (troop != null)
            {
                int[] attackSounds = troop.GetAttackSoundIndexes();
                if (attackSounds != null && attackSounds.Length > 0)
                {
                    SoundManager.Instance.PlayRandomSound(attackSounds, false);
                }
            }
        }
    }

    /// <summary>
    /// Unity's final callback. It releases the victim, the guild building slot and every attacker,
    /// and removes the building-destroyed handler. Destroy and DestroyNow clear troop before the
    /// GameObject goes, so the troop event handlers are removed here only when the object is
    /// destroyed some other way.
    /// </summary>
    public void OnDestroy()
    {
        if (targetTroopBehaviour != null)
        {
            targetTroopBehaviour.UnnotifyAttackee(this);
            targetTroopBehaviour = null;
        }

		if (troop != null)
		{
			troop.DamageReceivedEvent -= OnDamageReceived;
			troop.HealedEvent -= OnHealed;
			troop.ImmobilizeEvent -= OnImmobilize;
	        troop.AbilityActivatedEvent -= abilityMarker.ShowAbility;
	        troop.AbilityCanceledEvent -= abilityMarker.CancelAbility;
		}

        if (guildBuilding != null)
            guildBuilding.FreeTroop(this);

        foreach (TroopAttackBehaviour attacker in attackers)
        {
            attacker.OnTargetTroopDestroyed();
        }
        attackers.Clear();

		if (GameManager.GetBattleContext() != null && GameManager.GetBattleContext().Defender != null)
		{
			GameManager.GetBattleContext().Defender.AnyBuildingDestroyedEvent -= OnBuildingDestroyed;
		}

        targetBuilding = null;
        mapManager = null;
    }
}
