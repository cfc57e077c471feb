/*
 * Drives a troop that roams empty tiles of the defender's map. Init places it on a random empty
 * tile and paths to another. FixedUpdate steps along the path, and when the path runs out, Idle
 * waits up to 15 seconds before choosing a new tile. Hide switches it to fleeing: it paths over
 * the defender's grid, or to a random empty tile if that fails, gets the Panic effect and starts a
 * 3 to 5 second countdown, fading out in the last second before the object is destroyed. Empty
 * tiles are searched near the town hall first, then over the whole map.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using SOLNOZO.Model;


using SOLNOZO.Pathfinder;

public class UndeadBehaviour : TroopBehaviour
{
	/// <summary>
	/// Set while Idle is waiting and after destruction; FixedUpdate does no movement while it is
	/// set.
	/// </summary>
	private bool idle = false;

	private Point destinationGrass;
	private bool hide = false;

	/// <summary>
	/// Seconds left after Hide; below 1 it also serves as the sprite's alpha.
	/// </summary>
	private float timeToDie;
	
	public UndeadBehaviour()
	{
	}

	public void Init(Troop troop, bool isPlaceholder)
	{
		Init();
		
		this.troop = troop;
		this.isPlaceholder = isPlaceholder;
		targetBuilding = null;


		// With no empty tile the troop is hidden and gets no position or path.
		Point point = FindRandomPieceOfGrass();
		if(point == null)
		{
			packedSprite.Hide(true);
			return;
		}

		troop.SetScreenPosition(WorldStats.MapToScreen(point.X, point.Y, 1));
		transform.localPosition = troop.GetScreenPosition();
		
		destinationGrass = FindRandomPieceOfGrass();
		DeterminePathToTarget(GameManager.GetBattleContext().Defender.GetPathfindGrid(destinationGrass), 0, GameManager.GetBattleContext().Defender.GetFullMapCache());
		
		// Starting and ending the smoother at the current position avoids a jump on the first
		// frame.
		m_positionSmoother.SetData(cachedTransform.localPosition, cachedTransform.localPosition);
	}

	private Point FindRandomPieceOfGrassNearTownhall()
	{
		Point townhallPoint = GameManager.GetBattleContext().Defender.townHall.GetMapPosition();
		Point offsetLeftBottom = new Point(0, 0);
		Point offsetRightTop = new Point(0, 0);
		
		// Town hall level 3 gives range 11, a box from X−11 to X+15 clamped to the map; the loops'
		// upper bound is exclusive.
		int range = 8 + GameManager.GetBattleContext().Defender.townHall.GetLevel();
		offsetLeftBottom.X = Mathf.Clamp(townhallPoint.X - range, 0, WorldStats.MAP_WIDTH - 1);
		offsetLeftBottom.Y = Mathf.Clamp(townhallPoint.Y - range, 0, WorldStats.MAP_WIDTH - 1);
		offsetRightTop.X = Mathf.Clamp(townhallPoint.X + range + 4, 0, WorldStats.MAP_WIDTH - 1);
		offsetRightTop.Y = Mathf.Clamp(townhallPoint.Y + range + 4, 0, WorldStats.MAP_WIDTH - 1);
		Building[,] buildingsMap = GameManager.GetBattleContext().Defender.GetFullMapCache();
		int rX = (int)(UnityEngine.Random.value * (range + range + 4));
		int rY = (int)(UnityEngine.Random.value * (range + range + 4));

		for(int posX = offsetLeftBottom.X; posX < offsetRightTop.X; ++posX)
		{
			for(int posY = offsetLeftBottom.Y; posY < offsetRightTop.Y; ++posY)
			{
				// Rotates the scan start by the random offset modulo the box width, so each cell
				// is visited once from a random start. With a box of 10 to 36 and rX 20, posX 10
				// checks 30, and posX 16 wraps to 10. A box clamped to zero width never enters the
				// loop, so the modulo never divides by zero.
				int checkX = offsetLeftBottom.X + (posX - offsetLeftBottom.X + rX) % (offsetRightTop.X - offsetLeftBottom.X);
				int checkY = offsetLeftBottom.Y + (posY - offsetLeftBottom.Y + rY) % (offsetRightTop.Y - offsetLeftBottom.Y);
				
				if (checkX < offsetLeftBottom.X)
				{
					checkX += offsetLeftBottom.X;
				}
				
				if (checkY < offsetLeftBottom.Y)
				{
					checkY += offsetLeftBottom.Y;
				} 

				// A null map entry means no building covers the tile.
				if(buildingsMap[checkX,checkY] == null)
				{
					return new Point(checkX, checkY);
				}
			}
		}
		return null;
	}
	private Point FindRandomPieceOfGrass()
	{
		Point point = FindRandomPieceOfGrassNearTownhall();
		if(point != null)
		{
			return point;
		}
		Building[,] buildingsMap = GameManager.GetBattleContext().Defender.GetFullMapCache();
		// Falls back to the whole map with the same wrap-around start and returns null only if
		// every tile is occupied.
		int rX = (int)(UnityEngine.Random.value * WorldStats.MAP_WIDTH);
		int rY = (int)(UnityEngine.Random.value * WorldStats.MAP_WIDTH);
		for(int posX = 0; posX < WorldStats.MAP_WIDTH; ++posX)
		{
			for(int posY = 0; posY < WorldStats.MAP_WIDTH; ++posY)
			{
				if(buildingsMap[(posX + rX) % WorldStats.MAP_WIDTH, (posY + rY) % WorldStats.MAP_WIDTH] == null)
				{
					return new Point((posX + rX) % WorldStats.MAP_WIDTH, (posY + rY) % WorldStats.MAP_WIDTH);
				}
			}
		}
		return null;
	}
	
	
	public void Hide()
	{
		hide = true;
		idle = false;
		
		// Tries a path over the defender's grid first and falls back to a random empty tile only
		// when no path is found.
		PathfindGrid pathfindGrid = GameManager.GetBattleContext().Defender.GetPathfindGrid(TroopStats.TargetType.All, troop.IsFlying());
		if(!DeterminePathToTarget(pathfindGrid, 0, GameManager.GetBattleContext().Defender.GetFullMapCache()))
		{
			destinationGrass = FindRandomPieceOfGrass();
			if(destinationGrass != null)
			{
				DeterminePathToTarget(GameManager.GetBattleContext().Defender.GetPathfindGrid(destinationGrass), 0, GameManager.GetBattleContext().Defender.GetFullMapCache());
			}
		}

		packedSprite.SetFramerate(24);

		troop.Effects.Activate(TroopEffectType.Panic, GameManager.GetBattleContext().frameNumber);

		// Gives a countdown between 3 and 5 seconds.
		timeToDie = UnityEngine.Random.value * 2 + 3;
	}
	
	private void FixedUpdate()
	{
		if(hide)
		{
			timeToDie -= Time.fixedDeltaTime;
			if(timeToDie <= 0)
			{
				// Setting idle stops the movement code below from running on this last frame.
				GameObject.Destroy(gameObject);
				hide = false;
				idle = true;
			}
			else if(timeToDie < 1)
			{
				// Alpha follows the remaining time, fading from 1 to 0 over the last second.
				packedSprite.Color = new Color(packedSprite.color.r, packedSprite.color.g, packedSprite.color.b, timeToDie);
			}
		}
		
		if(troop != null && GameManager.GetBattleContext() != null && targetBuilding != null)
		{			
			if(idle) return;
			
			if(nextStepToTarget == Vector3.zero)
			{
				// When this returns true, nothing else is done this frame.
				if(PrepareNextStepToTarget(GameManager.GetBattleContext().Defender))
				{ 
					return;
				}
				
				// At the end of the path, a fleeing troop is removed; any other troop starts Idle
				// once, because Idle sets idle at once.
				if(movesToTarget != null && movesToTarget.Count == 0 && !idle)
				{
					if(hide)
					{
						GameObject.Destroy(gameObject);
						idle = true;
						return;
					}
					this.StartSecureCoroutine(Idle());
				}
			}
			else
			{
				WalkTroopTowardsTarget(troop);
			}
		}
	}
	
	private IEnumerator Idle()
	{
		idle = true;
		
		if(!isPlaceholder) packedSprite.SetFrame(packedSprite.CurAnimIndex, 0);
		
		if(!isPlaceholder)
		{
			if(!troop.HasIdleAnimation())
			{
				packedSprite.PauseAnim();
			}
			else
			{
				PlayIdleAnimation(packedSprite.CurAnimIndex);
			}
		}
		
		// Waits 0 to 15 seconds; if Hide cleared idle in the meantime, it stops so the fleeing
		// path is kept.
		yield return new WaitForSeconds(UnityEngine.Random.value * 15);
		if(!idle) yield break;
		if(GameManager.GetBattleContext() != null)
		{
			destinationGrass = FindRandomPieceOfGrass();
			if(destinationGrass != null)
			{
				idle = false;
				DeterminePathToTarget(GameManager.GetBattleContext().Defender.GetPathfindGrid(destinationGrass), 0, GameManager.GetBattleContext().Defender.GetFullMapCache());
			}
		}
		yield break;
	}

	/// <summary>
	/// Drops references to the troop, sprite and path when the object is destroyed.
	/// </summary>
	private void OnDestroy()
	{
		troop = null;
		packedSprite = null;
		movesToTarget = null;
	}	
}
