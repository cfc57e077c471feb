/*
 * Drives a troop wandering around its home building in the player's base. Init paths the troop
 * toward the containing building, and FixedUpdate walks that path step by step. On the first
 * arrival the troop heads straight to a random point near the building. After each later arrival
 * the Idle coroutine holds it for up to ten seconds and then picks another point, repeating for as
 * long as the object lives.
 */
using System.Collections;
using UnityEngine;
using SOLNOZO.Model;
using SOLNOZO.Pathfinder;

public class TroopEditBehaviour : TroopBehaviour 
{
	/// <summary>
	/// While true, FixedUpdate does nothing; Idle sets it and PickARandomPlaceToGoTo clears it.
	/// </summary>
	private bool idle;
	/// <summary>
	/// Makes the first arrival go straight to a random point without idling.
	/// </summary>
	private bool firstIdle = true;
	private Building containingBuilding;
	
	public void Init(SOLNOZO.Model.Troop troop, Building container, bool isPlaceholder)
	{
		Init();
		this.troop = troop;
		containingBuilding = container;
		this.isPlaceholder = isPlaceholder;

		// Random offset of -10 to 10 on x and y, added to each ordinary path step so each troop
		// walks a slightly different line.
		deltaForDisplay = new Vector3(UnityEngine.Random.value * 20f - 10f, 
		                              UnityEngine.Random.value * 20f - 10f);
		
		targetBuilding = null;
		PathfindGrid pfGrid = GameManager.GetPlayerData().GetPathfindGrid(containingBuilding, troop.IsFlying(), true);
		DeterminePathToTarget(pfGrid, 0, GameManager.GetPlayerData().GetFullMapCache(), false);
	}
	
	public void SetContainingBuilding(Building building)
	{
		containingBuilding = building;
	}

	public int GetTargetBuildingId()
	{
		return containingBuilding.ID;
	}
	
	void FixedUpdate()
	{			
		// Actual movement management
		if (!idle)
		{
			if (troop != null && targetBuilding != null)
			{
				if (nextStepToTarget == Vector3.zero)
				{
					if (PrepareNextStepToTarget(GameManager.GetPlayerData()))
					{
						WalkTroopTowardsTarget(troop);
					}
					else
					{
						// the troop has reached his target building
						if (movesToTarget != null && movesToTarget.Count == 0)
						{
							if (firstIdle)
							{
								firstIdle = false;
								PickARandomPlaceToGoTo();
							}
							else MonoBehaviorExt.StartSecureCoroutine(this, Idle(), null);
						}
					}
				}
				else WalkTroopTowardsTarget(troop);
			}
		}
	}
	
	/// <summary>
	/// Freezes the current frame, then plays the idle animation if the troop has one and pauses
	/// otherwise; placeholders only update lastAnimIndex. Waits 0 to 10 seconds before choosing the
	/// next place.
	/// </summary>
	IEnumerator Idle()
	{	
		idle = true;
		
		if (!isPlaceholder)
		{
			packedSprite.SetFrame(packedSprite.CurAnimIndex, 0);	
		}
		else
		{
			lastAnimIndex = -1;
		}
		
		if (!isPlaceholder)
		{
			if (!troop.HasIdleAnimation())
			{
				packedSprite.PauseAnim();
			}
			else
			{
				PlayIdleAnimation(packedSprite.CurAnimIndex);
			}
		}
		else if (!troop.HasIdleAnimation())
		{
			lastAnimIndex = -1;
		}
		else
		{
			lastAnimIndex = 18 + packedSprite.CurAnimIndex;
		}
		
		yield return new WaitForSeconds (Random.value * 10.0F);
		
		PickARandomPlaceToGoTo();
	}
	
	/// <summary>
	/// Sets nextStepToTarget directly to a random point up to 100 screen units from the building on
	/// each axis, so FixedUpdate walks there with no path. For buildings at the map borders (x
	/// &lt;= 0 with y &gt; 0, y &lt;= 0, x &gt;= 38, y &gt;= 38), the point is drawn again while it
	/// falls inside a 1.5-scaled oval at a fixed offset from the building.
	/// </summary>
	public void PickARandomPlaceToGoTo()
	{
		idle = false;
		
		int random_deviation_radius = 200;	
		nextStepToTarget = containingBuilding.GetScreenPosition() + new Vector3(Random.value * random_deviation_radius - random_deviation_radius / 2, Random.value * random_deviation_radius - random_deviation_radius / 2, 0);
		nextStepToTarget = WorldStats.UpdateZPosition(nextStepToTarget);
		
		if (containingBuilding.GetMapPosition().X <= 0
			&& containingBuilding.GetMapPosition().Y > 0
			&& (WorldStats.IsInScreenOval(containingBuilding.GetScreenPosition() + new Vector3(-106f, -17f, 0), 1.5f, nextStepToTarget)))
		{
			PickARandomPlaceToGoTo();
		}
		else if (containingBuilding.GetMapPosition().Y <= 0
				&& WorldStats.IsInScreenOval(containingBuilding.GetScreenPosition() + new Vector3(-21f, 87f, 0), 1.5f, nextStepToTarget))
		{
			PickARandomPlaceToGoTo();
		}
		else if (containingBuilding.GetMapPosition().X >= 38
				&& WorldStats.IsInScreenOval(containingBuilding.GetScreenPosition() + new Vector3(91f, 31.5f, 0), 1.5f, nextStepToTarget))
		{
			PickARandomPlaceToGoTo();
		}
		else if (containingBuilding.GetMapPosition().Y >= 38
				 && WorldStats.IsInScreenOval(containingBuilding.GetScreenPosition() + new Vector3(16f, -46f, 0), 1.5f, nextStepToTarget))
		{
			PickARandomPlaceToGoTo();
		}

		OrientateTroopSpriteTowardNextStep();
	}
	
	void OnDestroy()
	{
		troop = null;
		packedSprite = null;
		movesToTarget = null;
	}
}
