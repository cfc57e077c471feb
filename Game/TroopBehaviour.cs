/*
 * Moves one troop across the tile map and keeps its sprite facing and animation in step with that
 * movement. The path methods ask the pathfinder for a node list and store it in movesToTarget.
 * They usually drop the final node, which names the target's cell, and record the target building
 * or troop with its screen position. Each tick a subclass calls PrepareNextStepToTarget to pop the
 * next node into nextStepToTarget and turn the sprite, then calls WalkTroopTowardsTarget to move
 * the model and feed the position smoother that Update reads. lastNode lets later troop and target
 * searches start from the last popped node instead of the troop's current cell.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SOLNOZO.Model;
using SOLNOZO.Pathfinder;
using System;
using System.Linq;

public class TroopBehaviour : MonoBehaviour
{
	public PackedSprite packedSprite;
	public SOLNOZO.Model.Troop troop;
	protected bool done = false;
	protected bool isPlayingIdleAnimation = false;
	protected bool isPlayingAttackAnimation = false;
	public SOLNOZO.Pathfinder.Pathfinder pathfinder = new SOLNOZO.Pathfinder.Pathfinder ();
	
	//pathfinding stuff
	protected Building targetBuilding;
	protected Troop targetTroop;
	protected Point targetPoint;
	/// <summary>
	/// Scratch vector reused by PrepareNextStepToTarget to build step offsets; being static, it is
	/// shared by every instance.
	/// </summary>
	static private Vector3 sharedVector3;
	protected Vector3 targetPosition = Vector3.zero;
	protected int lastShootingFrame = 0;
	/// <summary>
	/// Remaining path nodes, with the next step first; walking pops from the front until the list
	/// is empty.
	/// </summary>
	protected List<Pathfinder.PathFinderNode> movesToTarget;
	/// <summary>
	/// Screen point of the step being walked; Vector3.zero means no step is in progress, and that
	/// is how the FixedUpdate loops decide to prepare the next one.
	/// </summary>
	protected Vector3 nextStepToTarget;
	/// <summary>
	/// Extra screen offset that PrepareNextStepToTarget adds to ordinary steps; subclasses set it.
	/// </summary>
	protected Vector3 deltaForDisplay;
	/// <summary>
	/// Animation index stored while isPlaceholder is set, replayed by UpdateAnimationAfterReinit;
	/// -1 means there is nothing to replay.
	/// </summary>
	protected int lastAnimIndex = -1;
	/// <summary>
	/// Last node popped from movesToTarget; when set, troop and target searches start from this
	/// cell rather than from the troop's screen position.
	/// </summary>
	protected Pathfinder.PathFinderNode lastNode;
	/// <summary>
	/// While true the sprite is not driven; animation choices are only stored in lastAnimIndex.
	/// </summary>
	protected bool isPlaceholder = false;

	protected Transform cachedTransform;
	protected Transform directedElements;
	/// <summary>
	/// Interpolates cachedTransform between the positions before and after each model move; Update
	/// applies the result every frame.
	/// </summary>
	protected PositionSmoother m_positionSmoother = new PositionSmoother();
	/// <summary>
	/// Makes the first wall-breaker path check use straight grid distance instead of path length;
	/// the first call clears it.
	/// </summary>
	public bool firstSpawnWallbreaker = true;
	
	public Vector3 TargetPosition
	{
		get { return targetPosition; }
	}
	
	public Point DestinationPoint
	{
		get
		{
			// Gives the final cell of the remaining path, or null when no path is pending.
			if (movesToTarget != null && movesToTarget.Count > 0)
			{ 
				Pathfinder.PathFinderNode targetNode = movesToTarget[movesToTarget.Count - 1];
				return new Point(targetNode.X, targetNode.Y);
			}
			return null;
		}
	}

	/// <summary>
	/// Must run before any movement. It caches the transform, takes the sprite from the first
	/// child, seeds the smoother at the current position so Update does not jump, and shows the
	/// optional DirectedElements child.
	/// </summary>
	public void Init()
	{
		cachedTransform = transform;
		packedSprite = cachedTransform.GetChild(0).GetComponent<PackedSprite> ();
		m_positionSmoother.SetData(cachedTransform.localPosition, cachedTransform.localPosition);

		directedElements = packedSprite.transform.FindChild("DirectedElements");
		if (directedElements != null) directedElements.gameObject.SetActive(true);
	}

	/// <summary>
	/// Reattaches to a possibly replaced first-child sprite, leaves placeholder mode and replays
	/// the animation stored while in it.
	/// </summary>
	public void ReinitVisuals()
	{
		if (cachedTransform == null || cachedTransform.GetChild(0) == null) return;

		packedSprite = cachedTransform.GetChild(0).GetComponent<PackedSprite> ();
		if (packedSprite == null) return;

		directedElements = packedSprite.transform.FindChild("DirectedElements");
		if (directedElements != null) directedElements.gameObject.SetActive(true);

		isPlaceholder = false;
		
		UpdateAnimationAfterReinit();
	}

	/// <summary>
	/// Returns troopToAttack when it stands on the troop's cell, is within the troop's own shooting
	/// range, or can be reached by a path; otherwise returns null. targetBuilding and targetTroop
	/// are cleared first, so a null result leaves no target. movesToTarget is replaced only on the
	/// path branch.
	/// </summary>
	public TroopAttackBehaviour DeterminePathToTroop(PathfindGrid pfGrid, int shootingRange, Building[,] map, TroopAttackBehaviour troopToAttack, bool usePrevNode)
	{
		Point position = lastNode == null ? WorldStats.ScreenToMapSafe(troop.GetScreenPosition()) : new Point(lastNode.X, lastNode.Y);
		targetBuilding = null;
		targetTroop = null;
		nextStepToTarget = Vector3.zero;
		
		if (troopToAttack == null || troopToAttack.troop == null || !troopToAttack.troop.IsAlive()) return null;
		
		Point troopToAttackPosition = new Point(troopToAttack.troop.GetMapPosition());
		
		// testing if we already are in the attack area
		if ((troopToAttackPosition.X == position.X && troopToAttackPosition.Y == position.Y)
			|| WorldStats.IsInMapCircle(position.X, position.Y, troop.GetShootingRange(), troopToAttackPosition.X, troopToAttackPosition.Y))
		{
			// if we encountered an enemy -> the caller will just switch to attack state and will not use these values
			targetTroop = troopToAttack.troop;
			targetPosition = targetTroop.GetScreenPosition();
			targetPoint = troopToAttackPosition;
			return troopToAttack;
		}
		else
		{
			// The grid holds the pathfinder's target cells, so earlier targets are cleared to path
			// toward this one troop only.
			pfGrid.ClearTargets();
			pfGrid.AddTarget(troopToAttackPosition);
		
			movesToTarget = pathfinder.PathfindNew(pfGrid, position, shootingRange, true);
		
			if (movesToTarget != null && movesToTarget.Count > 0)
			{
				// The last node is the target troop's own cell; dropping it keeps the walk out of
				// that cell.
				movesToTarget.RemoveAt(movesToTarget.Count-1);
				
				// if we encountered an enemy -> the caller will just switch to attack state and will not use these values
				targetTroop = troopToAttack.troop;
				targetPosition = targetTroop.GetScreenPosition();
				targetPoint = troopToAttackPosition;
				return troopToAttack;
			}
			
			return null;
		}
		
	}
	
	/// <summary>
	/// Goes through troopsToAttack in order and returns the first qualifying troop already in
	/// range, without pathing. Otherwise every qualifying troop's cell becomes a pathfinder target,
	/// and the troop standing on the path's end cell is returned. Returns null when nothing
	/// qualifies or no path is found.
	/// </summary>
	public TroopAttackBehaviour DeterminePathToClosestTroop(PathfindGrid pfGrid, int shootingRange, Building[,] map, List<TroopAttackBehaviour> troopsToAttack, bool findHostileTarget)
	{
		Point position = lastNode == null ? WorldStats.ScreenToMapSafe(troop.GetScreenPosition()) : new Point(lastNode.X, lastNode.Y);
		targetBuilding = null;
		targetTroop = null;
		nextStepToTarget = Vector3.zero;
		pfGrid.ClearTargets();

		List<TroopAttackBehaviour> checkedTroops = new List<TroopAttackBehaviour>();
		
		foreach (TroopAttackBehaviour attackTroop in troopsToAttack)
		{
			// ignores allied and untargetable troops
			if (attackTroop.troop == null) continue;
			if (!attackTroop.troop.IsAlive()) continue;
			// With findHostileTarget, skips troops whose attack flag is false or that are
			// invisible. Without it, skips troops of this troop's own type and skips pairs where
			// both troops are pacifist.
			if ((findHostileTarget && (!attackTroop.attack || attackTroop.troop.Effects.IsActive(TroopEffectType.Invisible)))
				|| !findHostileTarget && (attackTroop.troop.type == troop.type || (troop.IsPacifist() && attackTroop.troop.IsPacifist()))) 
				continue;
			
			Point position2 = new Point(attackTroop.troop.GetMapPosition());
			
			// testing if we already are in the attack area
			if ((position2.X == position.X && position2.Y == position.Y)
				|| WorldStats.IsInMapCircle(position.X, position.Y, troop.GetShootingRange(), position2.X, position2.Y))
			{
				// if we encountered an enemy -> the caller will just switch to attack state and will not use these values
				targetTroop = attackTroop.troop;
				targetPosition = targetTroop.GetScreenPosition();
				targetPoint = position2;
				return attackTroop;
			}
			else
			{
				pfGrid.AddTarget(position2);
				checkedTroops.Add(attackTroop);
			}
		}

		if(pfGrid.TargetsCount == 0) return null;

		movesToTarget = pathfinder.PathfindNew(pfGrid, position, shootingRange, true);
		
		if (movesToTarget != null && movesToTarget.Count > 0)
		{
			// The end node is kept before removal because it identifies which candidate was
			// reached.
			Pathfinder.PathFinderNode lastPoint = movesToTarget[movesToTarget.Count - 1];
			movesToTarget.RemoveAt(movesToTarget.Count - 1);
			
			// Matches by current map position; if two candidates share that cell, List.Find
			// returns the one added first.
			TroopAttackBehaviour attackTroopBehaviour = checkedTroops.Find(delegate(TroopAttackBehaviour troopBehaviourToCompare){
				return (troopBehaviourToCompare.troop.GetMapPosition().X == lastPoint.X
					&& troopBehaviourToCompare.troop.GetMapPosition().Y == lastPoint.Y);
			});
			
			if (attackTroopBehaviour != null)
			{
				// if we encountered an enemy -> the caller will just switch to attack state and will not use these values
				targetTroop = attackTroopBehaviour.troop;
				targetPosition = targetTroop.GetScreenPosition();
				targetPoint = new Point(targetTroop.GetMapPosition());
				return attackTroopBehaviour;
			}
		}
		
		return null;
	}

	/// <summary>
	/// Paths to the targets the grid already holds, or takes a random path when randomPath is set,
	/// then uses the end node's cell as the target. An empty cell gets a new Building at those
	/// coordinates only to supply a screen position. Returns false when no path exists. targetTroop
	/// is left unchanged.
	/// </summary>
	public bool DeterminePathToTarget(PathfindGrid pfGrid, int shootingRange, Building[,] map, bool randomPath = false)
	{
		Point position = lastNode == null ? WorldStats.ScreenToMapSafe(troop.GetScreenPosition()) : new Point(lastNode.X, lastNode.Y);
		targetBuilding = null;
		nextStepToTarget = Vector3.zero;
		
		if (randomPath)
		{
			movesToTarget = pathfinder.PathfindNewRandom(pfGrid, position, shootingRange, troop);
		}
		else
		{
			movesToTarget = pathfinder.PathfindNew(pfGrid, position, shootingRange);
		}
		
		if (movesToTarget != null && movesToTarget.Count > 0)
		{
			Pathfinder.PathFinderNode closestNode = movesToTarget[movesToTarget.Count - 1];
			movesToTarget.RemoveAt(movesToTarget.Count - 1);
			
			targetBuilding = map[closestNode.X, closestNode.Y];
			if (targetBuilding == null)
			{
				targetBuilding = new Building(closestNode.X, closestNode.Y);
			}
			
			targetPosition = targetBuilding.GetScreenPosition();
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Paths from the troop's current map cell, not from lastNode. The end cell becomes
	/// targetBuilding only if it holds a live building that is neither a trap nor a grave. Returns
	/// true for any non-empty path.
	/// </summary>
	public bool DeterminePathToPosition(PathfindGrid pfGrid, Point position, Building[,] map)
	{
		Point troopPosition = troop.GetMapPosition();
		movesToTarget = pathfinder.FindPathToPosition(pfGrid, troopPosition, position);
		if (movesToTarget != null && movesToTarget.Count > 0)
		{
			Pathfinder.PathFinderNode closestNode = movesToTarget[movesToTarget.Count - 1];
			Building targetBuildingTemp = map[closestNode.X, closestNode.Y];
			if (targetBuildingTemp != null && targetBuildingTemp.IsAlive() && !targetBuildingTemp.IsTrap() && !targetBuildingTemp.IsGrave())
			{
				targetBuilding = targetBuildingTemp;
			}
			
			// The end node is dropped only while targetBuilding is set, so the walk stops one step
			// short of a building cell but continues onto an open end cell.
			if (targetBuilding != null)
			{
				movesToTarget.RemoveAt(movesToTarget.Count - 1);
			}
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Follows the same rules as DeterminePathToPosition but uses the pathfinder's building search.
	/// </summary>
	public bool DeterminePathToBuilding(PathfindGrid pfGrid, Point position, Building[,] map)
	{
		Point troopPosition = troop.GetMapPosition();
		movesToTarget = pathfinder.FindPathToBuilding(pfGrid, troopPosition, position);
		if (movesToTarget != null && movesToTarget.Count > 0)
		{
			Pathfinder.PathFinderNode closestNode = movesToTarget[movesToTarget.Count - 1];
			Building targetBuildingTemp = map[closestNode.X, closestNode.Y];
			if (targetBuildingTemp != null && targetBuildingTemp.IsAlive() && !targetBuildingTemp.IsTrap() && !targetBuildingTemp.IsGrave())
			{
				targetBuilding = targetBuildingTemp;
			}
			
			if (targetBuilding != null)
			{
				movesToTarget.RemoveAt(movesToTarget.Count - 1);
			}
			return true;
		}
	
		return false;
	}

	/// <summary>
	/// Works like DeterminePathToPosition, but a path more than two steps longer than the allowed
	/// distance does not mark the end building as the target. On the first call the allowed
	/// distance is the larger axis gap between troop and position. On later calls it equals the
	/// path length, so the check cannot reject.
	/// </summary>
	public bool DeterminePathToForWallBreakerTarget(PathfindGrid pfGrid, Point position, Building[,] map)
	{
		Point troopPosition = troop.GetMapPosition();

		movesToTarget = pathfinder.FindPathToPosition(pfGrid, troopPosition, position);

		int distance = 0;
		if(movesToTarget != null)
		{
			distance = movesToTarget.Count;
		}
		if(firstSpawnWallbreaker)
		{
			// Example: troop at (2,3) and position at (7,5) give max(5,2) = 5; a path of 8 nodes
			// fails because 5+2 < 8, while a path of 7 nodes passes.
			distance = Mathf.Max(Mathf.Abs(troopPosition.X - position.X), Mathf.Abs(troopPosition.Y - position.Y));
			firstSpawnWallbreaker = false;
		}

		// The first-call flag is already consumed even when no path comes back.
		if (movesToTarget == null || movesToTarget.Count == 0) return false;

		Pathfinder.PathFinderNode closestNode = movesToTarget[movesToTarget.Count - 1];
		Building targetBuildingTemp = map[closestNode.X, closestNode.Y];
		if(distance+2 < movesToTarget.Count)
			targetBuildingTemp = null;
		if (targetBuildingTemp != null && targetBuildingTemp.IsAlive() && !targetBuildingTemp.IsTrap() && !targetBuildingTemp.IsGrave())
		{
			targetBuilding = targetBuildingTemp;
		}

		if (targetBuilding != null)
		{
			movesToTarget.RemoveAt(movesToTarget.Count - 1);
		}

		return true;
	}

	/// <summary>
	/// Pops the first node into lastNode and nextStepToTarget, then turns the sprite toward it.
	/// Returns false without changing state when no moves remain or playerAttacked is null.
	/// </summary>
	public bool PrepareNextStepToTarget(SOLNOZO.Model.Player playerAttacked)
	{
		if (movesToTarget != null && movesToTarget.Count > 0 && playerAttacked != null)
		{
			lastNode = movesToTarget[0];
			nextStepToTarget = WorldStats.MapToScreen(lastNode.X, lastNode.Y, 1);
			Building buildingInTheWay = playerAttacked.GetFullMapCache()[lastNode.X, lastNode.Y];
			// When the step lands on a live building wider than one cell and more steps follow,
			// fixed screen offsets are added. The choice depends on whether the node lies on the
			// building's first or last column and first or last row; a corner gets both shifts.
			if (buildingInTheWay != null && buildingInTheWay.GetWidth() > 1 && buildingInTheWay.IsAlive() && movesToTarget.Count > 1)
			{
				if (buildingInTheWay.GetMapPosition().X == lastNode.X)
				{
					sharedVector3.Set(-24f, -16.5f, 0);
					nextStepToTarget += sharedVector3;
				}		
				else if (buildingInTheWay.GetMapPosition().X + (buildingInTheWay.GetWidth() - 1) == lastNode.X)
				{
					sharedVector3.Set(24f, 16.5f, 0);
					nextStepToTarget += sharedVector3;
				}		
					
				if (buildingInTheWay.GetMapPosition().Y == lastNode.Y)
				{
					sharedVector3.Set(-24f, 16.5f, 0);
					nextStepToTarget += sharedVector3;
				}		
				else if (buildingInTheWay.GetMapPosition().Y + (buildingInTheWay.GetHeight() - 1) == lastNode.Y)
				{
					sharedVector3.Set(24f, -16.5f, 0);
					nextStepToTarget += sharedVector3;
				}
			}

			else if (troop != null && !troop.IsSuicidal())
			{
				// Only ordinary steps of non-suicidal troops get the per-instance display offset.
				nextStepToTarget += deltaForDisplay;
			}
			
			movesToTarget.RemoveAt(0);
			OrientateTroopSpriteTowardNextStep();
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Picks the facing from the screen vector to the next step, with 16 directions for dragons and
	/// 8 for other troops. The animation index played is derived from that direction. Plays the
	/// walk animation, or freezes its first frame while immobilized, and flips DirectedElements to
	/// match a mirrored animation.
	/// </summary>
	protected void OrientateTroopSpriteTowardNextStep()
	{
		if (troop == null) return;

		int direction;
		int oppositeDirection;
		if (troop.type == TroopType.DRAGON)
		{
			direction = ComputeDirection(nextStepToTarget.y - troop.GetScreenPosition().y, nextStepToTarget.x - troop.GetScreenPosition().x, 16);
			oppositeDirection = (16 - direction + 4) % 16;
		}
		else
		{
			direction = ComputeDirection(nextStepToTarget.y - troop.GetScreenPosition().y, nextStepToTarget.x - troop.GetScreenPosition().x, 8);
			// Example with 8 directions: a step straight to the right (diffY 0, diffX > 0) gives
			// direction 4, so the index is (8 - 4 + 2) % 8 = 6; a step straight left gives 8, so
			// the index is 2.
			oppositeDirection = (8 - direction + 2) % 8;
		}

		if (!isPlaceholder)
		{
			// The animation is not restarted when the same one is already running, so it does not
			// reset on every step.
			if (!packedSprite.IsAnimating() || oppositeDirection != packedSprite.CurAnimIndex)// no need to modify any of the displayed / idle
			{
				if(!troop.Effects.IsActive(TroopEffectType.Immobilize))
				{
					packedSprite.PlayAnim(oppositeDirection);
				}
				else
				{
					packedSprite.SetFrame(oppositeDirection, 0);
				}
				
				
				if (directedElements != null)
				{
					bool isMirrored = packedSprite.GetCurAnim().IsMirrored();
					if (isMirrored)
					{
						if (directedElements.localScale.x != -1)
						{
							directedElements.localScale = new Vector3(-1, 1, 1);
							// The flipped child is shifted by twice the sprite's x offset so it
							// lines up after mirroring.
							directedElements.localPosition = new Vector3(packedSprite.offset.x * 2, 0, 0);
						}
					}
					else if(!isMirrored)
					{
						if (directedElements.localScale.x != 1)
						{
							directedElements.localScale = Vector3.one;
							directedElements.localPosition = Vector3.zero;
						}
					}
				}
			}
		} 
		else
		{
			lastAnimIndex = oppositeDirection;
		}
	}
	
	public static int ComputeDirection(float diffY, float diffX, int directionsTotal)
	{
		// Shifts the atan2 angle from -π..π to 0..2π and scales it by directionsTotal / 2π,
		// rounding to the nearest index.
		int ret = Mathf.RoundToInt(((Mathf.PI + Mathf.Atan2(diffY, diffX)) * directionsTotal) / (2 * Mathf.PI));
		return ret;
	}

	public void Update()
	{
		if(cachedTransform != null && troop != null)
		{
			cachedTransform.localPosition = m_positionSmoother.GetSmoothedPosition();
		}
	}
	
	protected bool WalkTroopTowardsTarget(Troop troop)
	{
		return WalkTroopTowardsTarget(troop, true);
	}

	/// <summary>
	/// Moves the troop model one increment toward nextStepToTarget. The third MoveTowards argument
	/// is 5 while nodes remain and the troop's building distance on the last step. If the move
	/// fails, or stopIfTargetDead is set and the renderable target building or target troop has
	/// died, the step is zeroed so the caller prepares a new one.
	/// </summary>
	protected bool WalkTroopTowardsTarget(Troop troop, bool stopIfTargetDead)
	{
		if (cachedTransform == null || nextStepToTarget == Vector3.zero) return false;

		Vector3 oldPosition = cachedTransform.localPosition;

		BattleContext battleContext = GameManager.GetBattleContext ();

		if (!troop.MoveTowards(nextStepToTarget, battleContext == null ? 0 : battleContext.frameNumber, movesToTarget != null && movesToTarget.Count >= 1 ? 5 : troop.GetDistanceToBuilding()) ||
				(stopIfTargetDead && ((targetBuilding != null && targetBuilding.IsRenderable() && !targetBuilding.IsAlive()) ||
				(targetTroop != null && !targetTroop.IsAlive()))))
		{
			nextStepToTarget = Vector3.zero;
			return false;
		}

		// The smoother glides from the old transform position to the model's new screen position;
		// Update applies it.
		m_positionSmoother.SetData(oldPosition, troop.screenPosition);

		return true;
	}
	
	protected void PlayIdleAnimation(int curAnimIndex)
	{
		PlayIdleAnimation(curAnimIndex, false);
	}
	
	/// <summary>
	/// Plays the idle animation for direction curAnimIndex unless one in the idle range is already
	/// running, returning false in that case or without a troop. Placeholders only store the index.
	/// </summary>
	protected virtual bool PlayIdleAnimation(int curAnimIndex, bool isAttack)
	{
		if (troop == null) return false;

		int firstIdleAnimId = GetFirstIdleAnimId(isAttack);
		
		if(IsIdleAnimPlaying(isAttack)) return false;
		
		if (!isPlaceholder)
		{
			packedSprite.PlayAnim(firstIdleAnimId + curAnimIndex); 	
		}
		else
		{
			lastAnimIndex = firstIdleAnimId + curAnimIndex;
		}

		isPlayingIdleAnimation = true;	
		return true;
	}
	
	protected bool IsIdleAnimPlaying(bool isAttack)
	{
		if (troop == null) return false;

		int firstIdleAnimId = GetFirstIdleAnimId(isAttack);
		int lastIdleAnimId = firstIdleAnimId + 7; // there are only 8 directions

		return packedSprite.CurAnimIndex >= firstIdleAnimId && packedSprite.CurAnimIndex <= lastIdleAnimId;
	}

	private int GetFirstIdleAnimId(bool isAttack)
	{
		if (troop == null) return 0;
		
		// Idle animations start at 18, but attacking mummies start at 8; each block holds 8
		// directions, so direction 3 plays 21.
		return (troop.type == TroopType.MUMMY && isAttack) ? 8 : 18;
	}

	/// <summary>
	/// After a random delay of 0 to 1 second, plays animation 26, only on a live sprite with more
	/// than 26 animations and only for troops that are not dragons.
	/// </summary>
	protected IEnumerator PlayVictoryAnim()
	{
		if (!isPlaceholder && packedSprite != null && packedSprite.animations != null && 
			packedSprite.animations.Length > 26 && troop != null && troop.type != TroopType.DRAGON)
		{
			yield return new WaitForSeconds(UnityEngine.Random.value);
			packedSprite.PlayAnim(26);
		}
	}

	protected void UpdateAnimationAfterReinit()
	{
		// Indices below 18 are replayed directly; higher ones are replayed only if the current
		// sprite has that many animations, and otherwise the sprite is paused.
		if (lastAnimIndex == -1) return;
		
		if (lastAnimIndex < 18) // default anims
		{
			packedSprite.PlayAnim(lastAnimIndex);
		}
		else if (packedSprite.animations.Length > lastAnimIndex)
		{
			packedSprite.PlayAnim(lastAnimIndex);
		}
		else
		{
			packedSprite.PauseAnim();
		}
	}

	protected void PlayDeathSound(bool isHero)
	{
		// Heroes and dragons have their own sounds; other troops play a random entry of
		// deathSounds.
		if (isHero) SoundManager.Instance.PlaySound(SoundManager.SOUND_HERO_DEATH);
		else if (troop.type == TroopType.DRAGON) SoundManager.Instance.PlaySound(SoundList.Dragon_Death);
		else SoundManager.Instance.PlayRandomSound(deathSounds, false);
	}

	private readonly static int[] deathSounds =
	{
		SoundList.Soldier_Death_1, 
		SoundList.Soldier_Death_2, 
		SoundList.Soldier_Death_3, 
		SoundList.Soldier_Death_4, 
		SoundList.Soldier_Death_5, 
		SoundList.Soldier_Death_6, 
		SoundList.Soldier_Death_7, 
		SoundList.Soldier_Death_8, 
		SoundList.Soldier_Death_9, 
		SoundList.Soldier_Death_10,
		SoundList.Soldier_Death_11,
		SoundList.Soldier_Death_12,
		SoundList.Soldier_Death_13
	};

	/// <summary>
	/// True only when a path exists and its length lies between the larger axis gap and that gap
	/// plus two. Example: troop at (0,0) and target (4,1) give a gap of 4, so paths of 4 to 6 nodes
	/// pass. Replaces movesToTarget as a side effect.
	/// </summary>
	public bool CanWallBreakerReachTarget(PathfindGrid pfGrid, Point position, Building[,] map)
	{
		Point troopPosition = troop.GetMapPosition();
		movesToTarget = pathfinder.FindPathToPosition(pfGrid, troopPosition, position);
		
		int distance = Mathf.Max(Mathf.Abs(troopPosition.X - position.X), Mathf.Abs(troopPosition.Y - position.Y));
		
		if (movesToTarget == null || movesToTarget.Count == 0 || distance + 2 < movesToTarget.Count || distance > movesToTarget.Count)
		{
			return false;
		}
		
		return true;
	}

}
