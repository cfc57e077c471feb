/*
 * Walks a tutorial troop along a path toward a building and plays a one-time death effect when its
 * model dies. Init places the troop and computes the path. FixedUpdate then alternates between
 * preparing the next step and walking it.
 */
using UnityEngine;
using SOLNOZO.Model;
using SOLNOZO.Pathfinder;

public class TutoTroopBehaviour : TroopBehaviour
{
	private MapManager mapManager;

	public void Init(MapManager mapManager, Troop troop, BuildingEditBehaviour building, bool isPlaceholder)
	{
		Init();
		this.mapManager = mapManager;
		this.troop = troop;
		this.isPlaceholder = isPlaceholder;

		targetBuilding = null;
		// Places the transform at the model's position, and the smoother is reseeded afterwards,
		// so the troop starts there instead of at the seed set by the base Init.
		transform.localPosition = troop.GetScreenPosition();
		DeterminePathToTarget(GameManager.GetPlayerData().GetPathfindGrid(building.GetBuildingData().GetMapPosition(), false), 0, GameManager.GetPlayerData().GetFullMapCache(), false);

		m_positionSmoother.SetData(cachedTransform.localPosition, cachedTransform.localPosition);
	}
	
	void FixedUpdate()
	{
		// Actual movement management
		if (troop != null)
		{
			if (!done && !troop.IsAlive())
			{
				// done stops the death effect from running twice; the object is destroyed one
				// second later.
				done = true;
				AnimateDeath();
				Destroy(gameObject, 1);
				return;
			}
		
			if (targetBuilding != null && !done)
			{
				if (nextStepToTarget == Vector3.zero)
				{
					if (PrepareNextStepToTarget(GameManager.GetPlayerData()))
					{
						return;
					}
				}
				else if (nextStepToTarget != Vector3.zero)
				{
					WalkTroopTowardsTarget(troop);
				}
			}
		}
	}
	
	private void AnimateDeath()
	{
		PlayDeathSound(false);

		PackedSprite deathPS = (Instantiate(mapManager.DeathEffectPrefab) as GameObject).GetComponent<PackedSprite>();
		deathPS.transform.parent = transform;
		deathPS.transform.localPosition = new Vector3(0, 0, -0.1f);

		// The effect frame comes from troop.GetType() minus one; the troop's own sprite is then
		// hidden.
		deathPS.SetFrame(0, troop.GetType() - 1);
		packedSprite.Hide(true);
	}

	void OnDestroy()
	{
		mapManager = null;
		troop = null;
		packedSprite = null;
		movesToTarget = null;
	}
}
