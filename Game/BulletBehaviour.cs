/*
 * Flies a projectile sprite from an attacker to an attacked target and applies damage on arrival.
 * Init records both parties and converts the screen start and aim point into world coordinates in
 * ComputeTrajectory. It may also spawn a shadow sprite. After that, each FixedUpdate calls
 * MoveToTarget, which advances a life counter and passes the old and new positions to
 * PositionSmoother objects. Update reads those smoothers on every rendered frame. When the impact
 * test passes, DetermineImpact damages one target or everything in range, starts sound and
 * explosion effects, and returns the object to the pool after a delay. A zero target vector marks
 * the bullet as idle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BulletBehaviour : MonoBehaviour
{
	private MapManager mapManager;

	internal PackedSprite packedSprite;

	public float proximity = 10f;

	public bool followCurve = true;

	public float lifeTime = 1f;

	public bool goStraight;

	public bool reachMiddleOfBuilding;

	public bool alwaysOnTop;

	public bool addShadow;

	public bool verticalLaunch;

	public float shadowMaxSize = 0.6f;

	public float shadowMinSize = 0.1f;

	public int extraRotation;

	public int impactSoundIndex;

	public float shakingTime;

	private SOLNOZO.Model.IAttacker attacker;

	private SOLNOZO.Model.IAttackable attacked;

	private float life;

	private float maxHeight;

	private bool comeFromBehind;

	private GameObject shadow;

	private float currentHeight;

	private Vector3 attackedPos = Vector3.zero;

	private Vector3 target = Vector3.zero;

	private Vector3 start = Vector3.zero;

	private Vector3 startWorld = Vector3.zero;

	private Vector3 startShadowWorld = Vector3.zero;

	private Vector3 targetWorld = Vector3.zero;

	private Vector3 targetShadowWorld = Vector3.zero;

	private Vector3 sharedVector = default(Vector3);

	private Vector3 position = Vector3.zero;

	private Vector3 shadowPosition = Vector3.zero;

	protected PositionSmoother m_positionSmoother = new PositionSmoother();

	protected PositionSmoother m_shadowPositionSmoother = new PositionSmoother();

	private Transform cachedTransform;

	private void Awake()
	{
		// On devices without the bullet smoke feature, every child particle generator is stopped,
		// disabled and removed, so none of them runs while the bullet flies.
		if (!Device.IsFeatureEnabled(Device.GameFeature.BulletSmoke))
		{
			ParticleGenerator[] componentsInChildren = base.gameObject.GetComponentsInChildren<ParticleGenerator>();
			foreach (ParticleGenerator particleGenerator in componentsInChildren)
			{
				particleGenerator.Stop();
				particleGenerator.enabled = false;
				UnityEngine.Object.Destroy(particleGenerator);
			}
		}
		cachedTransform = base.transform;
	}

	/// <summary>
	/// ComputeTrajectory uses the transform's current local position as the launch point, so the
	/// bullet must be placed at the firing point before this call.
	/// </summary>
	public void Init(MapManager mapManager, SOLNOZO.Model.IAttacker attacker, SOLNOZO.Model.IAttackable attacked)
	{
		packedSprite = GetComponent<PackedSprite>();
		this.mapManager = mapManager;
		this.attacker = attacker;
		this.attacked = attacked;
		ComputeTrajectory();
		if (addShadow)
		{
			// The shadow is a fresh instance of the weapon shadow prefab, tinted translucent
			// black. Its particle generator and its own BulletBehaviour are destroyed, so it is
			// only a sprite that this bullet moves.
			shadow = UnityEngine.Object.Instantiate(mapManager.WeaponShadowPrefab) as GameObject;
			if (shadow != null)
			{
				shadow.transform.parent = cachedTransform.parent;
				shadow.transform.position = cachedTransform.position;
				((SpriteRoot)shadow.GetComponent<PackedSprite>()).Color = new Color(0f, 0f, 0f, 0.4f);
				if (shadow.GetComponent<ParticleGenerator>() != null)
				{
					UnityEngine.Object.Destroy(shadow.GetComponent<ParticleGenerator>());
				}
				if (shadow.GetComponent<BulletBehaviour>() != null)
				{
					UnityEngine.Object.Destroy(shadow.GetComponent<BulletBehaviour>());
				}
			}
		}
		// Life starts at 0.1 and not at 0, and MoveToTarget runs once at once. With a fixed step
		// of 0.02 the first frame is therefore drawn at life 0.15.
		life = 0.1f;
		MoveToTarget();
	}

	/// <summary>
	/// A non-zero attackedPos replaces attacked.GetScreenPosition() as the aim point. Vector3.zero
	/// means "aim at the target itself".
	/// </summary>
	public void Init(MapManager mapManager, SOLNOZO.Model.IAttacker attacker, SOLNOZO.Model.IAttackable attacked, Vector3 attackedPos)
	{
		this.attackedPos = attackedPos;
		Init(mapManager, attacker, attacked);
	}

	/// <summary>
	/// Copies the tuned fields back from the prefab when a pooled bullet is reused. Zeroing target
	/// keeps MoveToTarget idle until Init runs again.
	/// </summary>
	public void Restart(BulletBehaviour originalPrefab)
	{
		proximity = originalPrefab.proximity;
		followCurve = originalPrefab.followCurve;
		goStraight = originalPrefab.goStraight;
		reachMiddleOfBuilding = originalPrefab.reachMiddleOfBuilding;
		lifeTime = originalPrefab.lifeTime;
		alwaysOnTop = originalPrefab.alwaysOnTop;
		addShadow = originalPrefab.addShadow;
		shadowMaxSize = originalPrefab.shadowMaxSize;
		shadowMinSize = originalPrefab.shadowMinSize;
		extraRotation = originalPrefab.extraRotation;
		impactSoundIndex = originalPrefab.impactSoundIndex;
		shakingTime = originalPrefab.shakingTime;
		attackedPos = Vector3.zero;
		target = Vector3.zero;
		start = Vector3.zero;
		startWorld = Vector3.zero;
		startShadowWorld = Vector3.zero;
		targetWorld = Vector3.zero;
		targetShadowWorld = Vector3.zero;
		life = 0f;
	}

	private void ComputeTrajectory()
	{
		startWorld = SOLNOZO.Model.WorldStats.ScreenToWorld(cachedTransform.localPosition);
		startShadowWorld = SOLNOZO.Model.WorldStats.ScreenToWorld(cachedTransform.localPosition);
		targetWorld = SOLNOZO.Model.WorldStats.ScreenToWorld((!(attackedPos != Vector3.zero)) ? attacked.GetScreenPosition() : attackedPos);
		targetShadowWorld = SOLNOZO.Model.WorldStats.ScreenToWorld((!(attackedPos != Vector3.zero)) ? attacked.GetScreenPosition() : attackedPos);
		// In this world frame a smaller z is higher up. Flying targets are therefore aimed 250
		// units above ground, while targetShadowWorld stays on the ground.
		targetWorld.z -= ((!attacked.IsFlying()) ? 0f : 250f);
		startWorld.z -= attacker.GetShootingStartingHeight();
		// The apex of the arc is the higher of the two endpoints raised by the shooting max
		// height. Example: start z -40, target z 0 and max height 100 give maxHeight -140.
		maxHeight = Mathf.Min(startWorld.z, targetWorld.z) - attacker.GetShootingMaxHeight();
		cachedTransform.localPosition = (start = SOLNOZO.Model.WorldStats.WorldToScreen(startWorld));
		position = cachedTransform.localPosition;
		if (reachMiddleOfBuilding)
		{
			// Aims at half the shooting height below the apex. With the numbers above, the target
			// z becomes -140 + 50 = -90.
			targetWorld.z = maxHeight + attacker.GetShootingMaxHeight() / 2;
		}
		target = SOLNOZO.Model.WorldStats.WorldToScreen(targetWorld);
		// Records whether the target sits lower in screen y than the start. MoveToTarget uses this
		// to decide whether the bullet gets the -0.5 depth offset.
		comeFromBehind = target.y < start.y;
	}

	/// <summary>
	/// Runs once per rendered frame and only applies interpolated positions. The trajectory itself
	/// advances in FixedUpdate.
	/// </summary>
	private void Update()
	{
		Vector3 smoothedPositionForBullet = m_positionSmoother.GetSmoothedPositionForBullet();
		cachedTransform.localPosition = smoothedPositionForBullet;
		if (shadow != null)
		{
			shadow.transform.localPosition = m_shadowPositionSmoother.GetSmoothedPositionForBullet();
			// The shadow shrinks as the bullet rises. The blend factor is |ground z| /
			// |currentHeight|, which Mathf.Lerp clamps to 0..1. Example: ground -20 and height -80
			// give 0.25, so the scale is 0.1 + 0.25 × 0.5 = 0.225.
			float shadowScale = Mathf.Lerp(shadowMinSize, shadowMaxSize, Mathf.Abs(Mathf.Min(startShadowWorld.z, targetShadowWorld.z)) / Mathf.Abs(currentHeight));
			shadow.transform.localScale = new Vector3(shadowScale, shadowScale, 1f);
		}
		// The bullet faces along the vector to a point 0.001 life units ahead. This sampling is
		// skipped at the very end so the look-ahead does not pass lifeTime. The call also
		// overwrites currentHeight and, for vertical launches, sharedVector.
		if (followCurve && life + 0.001f < lifeTime)
		{
			Vector3 nextScreenPosition = SOLNOZO.Model.WorldStats.UpdateZPosition(GetCurrentScreenPosition(0.001f));
			// Atan2 returns radians. They are converted to whole degrees, then extraRotation is
			// added to align the sprite's artwork.
			int angle = Mathf.RoundToInt(Mathf.Atan2(nextScreenPosition.y - smoothedPositionForBullet.y, nextScreenPosition.x - smoothedPositionForBullet.x) * 180f / (float)Math.PI);
			cachedTransform.rotation = Quaternion.Euler(0f, 0f, angle + extraRotation);
		}
	}

	private void FixedUpdate()
	{
		MoveToTarget();
	}

	private void MoveToTarget()
	{
		// Nothing moves before Init or after impact, since DetermineImpact resets target to zero.
		if (!(target != Vector3.zero))
		{
			return;
		}
		// Life grows 2.5 times faster than fixed time. With a 0.02 s step that is 0.05 per step,
		// so a lifeTime of 1 is reached in about 20 steps.
		life += 2.5f * Time.fixedDeltaTime;
		Vector3 previousPosition = cachedTransform.localPosition;
		sharedVector.Set(0f, 0f, -0.5f);
		// Bullets coming from behind keep the raw depth from UpdateZPosition and can be drawn
		// behind the target. All others, and any bullet with alwaysOnTop, get the -0.5 z offset.
		position = ((!comeFromBehind || alwaysOnTop) ? (SOLNOZO.Model.WorldStats.UpdateZPosition(GetCurrentScreenPosition(0f)) + sharedVector) : SOLNOZO.Model.WorldStats.UpdateZPosition(GetCurrentScreenPosition(0f)));
		m_positionSmoother.SetData(previousPosition, position);
		if (shadow != null)
		{
			Vector3 previousShadowPosition = shadow.transform.localPosition;
			// The shadow follows a near-flat arc whose apex is only one unit above the lower
			// ground endpoint. It uses the same life and lifeTime as the bullet, so both arrive
			// together.
			shadowPosition = SOLNOZO.Model.WorldStats.WorldToScreen(SOLNOZO.Model.WorldStats.WorldFlyTowards(startShadowWorld, targetShadowWorld, Mathf.Min(startShadowWorld.z, targetShadowWorld.z) - 1f, lifeTime, life));
			m_shadowPositionSmoother.SetData(previousShadowPosition, shadowPosition);
		}
		float stepSqrDistance = (position - previousPosition).sqrMagnitude;
		float previousSqrDistanceToTarget = (target - previousPosition).sqrMagnitude;
		float sqrDistanceToTarget = (target - position).sqrMagnitude;
		// With damage range 0, the bullet hits when it is within proximity of the target. It also
		// hits when the previous and current distances to the target are both shorter than the
		// last step, which catches a step that jumped over the target. With range above 0, it
		// explodes once life reaches lifeTime - 0.05, wherever it is. A proximity of 10 means a
		// squared distance under 100.
		if ((attacker.GetDamageRange() == 0 && (sqrDistanceToTarget < proximity * proximity || (previousSqrDistanceToTarget < stepSqrDistance && sqrDistanceToTarget < stepSqrDistance))) || (attacker.GetDamageRange() > 0 && life >= lifeTime - 0.05f))
		{
			DetermineImpact();
		}
	}

	/// <summary>
	/// Returns the screen position at life + lifeDelta. As a side effect it sets currentHeight,
	/// which the shadow scale reads.
	/// </summary>
	private Vector3 GetCurrentScreenPosition(float lifeDelta)
	{
		if (goStraight)
		{
			if (verticalLaunch)
			{
				// For vertical launches, screen x eases in with a cube while y and z ease out with
				// a square root, so the bullet rises first and sweeps sideways late. At half life,
				// x has covered 0.125 of the way and y about 0.707.
				currentHeight = Mathf.Lerp(maxHeight, Mathf.Min(startShadowWorld.z, targetShadowWorld.z), life / lifeTime);
				sharedVector = Vector3.zero;
				sharedVector.x = Mathf.Lerp(start.x, target.x, Mathf.Pow((life + lifeDelta) / lifeTime, 3f));
				sharedVector.y = Mathf.Lerp(start.y, target.y, Mathf.Sqrt((life + lifeDelta) / lifeTime));
				sharedVector.z = Mathf.Lerp(start.z, target.z, Mathf.Sqrt((life + lifeDelta) / lifeTime));
				return sharedVector;
			}
			currentHeight = Mathf.Lerp(maxHeight, Mathf.Min(startShadowWorld.z, targetShadowWorld.z), life / lifeTime);
			return Vector3.Lerp(start, target, (life + lifeDelta) / lifeTime);
		}
		// Curved shots follow the world-space arc with apex maxHeight. The arc's z becomes the
		// current height before projection to the screen.
		Vector3 worldPosition = SOLNOZO.Model.WorldStats.WorldFlyTowards(startWorld, targetWorld, maxHeight, lifeTime, life + lifeDelta);
		currentHeight = worldPosition.z;
		return SOLNOZO.Model.WorldStats.WorldToScreen(worldPosition);
	}

	private void DetermineImpact()
	{
		// This returns before target is cleared, so MoveToTarget repeats the impact check on the
		// next fixed step.
		if (attacker == null || GameManager.GetBattleContext() == null)
		{
			return;
		}
		if (attacker.GetDamageRange() == 0 && !GameManager.GetBattleContext().isBattleFinished())
		{
			// For single-target shots, damage goes only to the attacked object. The else branch
			// handles area damage, and it is also reached at range 0 once the battle has finished.
			attacker.Attack(attacked);
		}
		else
		{
			// With a shadow, the shadow's ground position is the impact point. Otherwise the
			// bullet's own position is used.
			Vector3 currentBulletPosition = ((!(shadow != null)) ? position : shadow.transform.localPosition);
			if (attacker.IsBuilding())
			{
				int killedCounter = 0;
				SOLNOZO.Model.Point impactPoint = SOLNOZO.Model.WorldStats.ScreenToMap(currentBulletPosition);
				int attackerDamageRange = attacker.GetDamageRange();
				SOLNOZO.Model.BuildingStats.TargetType attackerTargetType = attacker.GetIAttackerTargetType();
				// The callback receives arrays of troop stacks plus a valid length for each stack.
				// The bounds checks skip counts that exceed the real arrays.
				GameManager.GetBattleContext().DetermineTarget(attackerDamageRange, impactPoint, false, delegate(SOLNOZO.Model.Troop[][] troopsStack, int[] troppStackLengths, int troopStackCount)
				{
					for (int i = 0; i < troopStackCount; i++)
					{
						if (i >= troopsStack.Length)
						{
							continue;
						}
						SOLNOZO.Model.Troop[] troops = troopsStack[i];
						for (int j = 0; j < troppStackLengths[i]; j++)
						{
							if (j >= troops.Length)
							{
								break;
							}
							SOLNOZO.Model.Troop troop = troops[j];
							if (troop == null || troop.hp <= 0 || !SOLNOZO.Model.WorldStats.IsInScreenOval(currentBulletPosition.x, currentBulletPosition.y, attackerDamageRange, troop.screenPosition.x, troop.screenPosition.y))
							{
								continue;
							}
							// Troops inside the oval are damaged only if the tower's target type
							// allows their flying state.
							if (attackerTargetType == SOLNOZO.Model.BuildingStats.TargetType.GroundAndAir || (troop.isFlying && attackerTargetType == SOLNOZO.Model.BuildingStats.TargetType.AirOnly) || (!troop.isFlying && attackerTargetType == SOLNOZO.Model.BuildingStats.TargetType.GroundOnly))
							{
								if (!GameManager.GetBattleContext().isBattleFinished())
								{
									attacker.Attack(troop);
								}
							}
							// Counts troops that were alive, were in range and are at 0 hp or less
							// after this impact. Live replays excluded, the sheep canon reports
							// this count below.
							if (troop.hp <= 0)
							{
								killedCounter++;
							}
						}
					}
					return false;
				});
				if (!GameManager.GetBattleContext().isReplay && attacker.GetType() == SOLNOZO.Model.BuildingStats.TYPE_SHEEP_CANON)
				{
					GameManager.GetBattleContext().Defender.UpdateSpecificAchievement(8, killedCounter, true);
				}
			}
			else
			{
				// Troop shots scan a square of (2 × range + 1)² map cells around the target cell,
				// which is 25 cells for range 2. The circle test and the hitBuildings list make
				// sure a building found in several cells is attacked once.
				List<SOLNOZO.Model.Building> hitBuildings = new List<SOLNOZO.Model.Building>();
				Vector2 targetMapPosition = SOLNOZO.Model.WorldStats.ScreenToMapVector(target);
				int targetX = Mathf.RoundToInt(targetMapPosition.x);
				int targetY = Mathf.RoundToInt(targetMapPosition.y);
				int damageRange = attacker.GetDamageRange();
				SOLNOZO.Model.Building[,] fullMapCache = GameManager.GetBattleContext().Defender.GetFullMapCache();
				for (int i = -damageRange; i <= damageRange; i++)
				{
					for (int j = -damageRange; j <= damageRange; j++)
					{
						int cellX = targetX + i;
						int cellY = targetY + j;
						if (cellX < 0 || cellX >= SOLNOZO.Model.WorldStats.MAP_WIDTH || cellY < 0 || cellY >= SOLNOZO.Model.WorldStats.MAP_HEIGHT)
						{
							continue;
						}
						SOLNOZO.Model.Building building = fullMapCache[cellX, cellY];
						if (building != null && !hitBuildings.Contains(building) && building.IsAlive() && building.isActive && building.IsAttackable() && !GameManager.GetBattleContext().isBattleFinished() && SOLNOZO.Model.WorldStats.IsInMapCircle(targetMapPosition, damageRange * damageRange, cellX, cellY, false))
						{
							attacker.Attack(building);
							hitBuildings.Add(building);
						}
					}
				}
				// Troops are also hit, within a screen oval of twice the damage range. A falling
				// troop is measured at its landing point.
				GameManager.GetBattleContext().DetermineTarget(damageRange * 2, new SOLNOZO.Model.Point(targetX, targetY), true, delegate(SOLNOZO.Model.Troop[][] troopsStack, int[] troppStackLengths, int troopStackCount)
				{
					for (int k = 0; k < troopStackCount; k++)
					{
						if (k >= troopsStack.Length)
						{
							continue;
						}
						SOLNOZO.Model.Troop[] troops = troopsStack[k];
						for (int l = 0; l < troppStackLengths[k]; l++)
						{
							if (l >= troops.Length)
							{
								break;
							}
							SOLNOZO.Model.Troop troop = troops[l];
							if (troop != null && troop.hp > 0)
							{
								Vector2 screenPosition = ((!troop.isFalling) ? troop.GetScreenPosition() : troop.landingPosition);
								if (SOLNOZO.Model.WorldStats.IsInScreenOval(target, damageRange * 2f, screenPosition))
								{
									attacker.Attack(troop);
								}
							}
						}
					}
					return false;
				});
			}
		}
		// A troop whose target died plays its explosion voice. Otherwise impactSoundIndex 0 means
		// no impact sound.
		if (!attacker.IsBuilding() && !attacked.IsAlive())
		{
			mapManager.PlayTroopExplosionVoice((SOLNOZO.Model.Troop)attacker);
		}
		else if (impactSoundIndex > 0)
		{
			SoundManager.Instance.PlaySound(impactSoundIndex);
		}
		// The three-explosion sequence schedules its own pool return. When effects are off for
		// this attacker, the bullet is returned after one fixed step instead.
		if (attacker.GetImpactEffect() == SOLNOZO.Model.AttackerStats.ImpactEffect.ThreeExplosions)
		{
			if (ShouldStartImpactEffect())
			{
				MonoBehaviorExt.StartSecureCoroutine(this, StartThreeImpactSequence(), null);
			}
			else
			{
				DestroyWithDelay(1);
			}
		}
		else
		{
			if (ShouldStartImpactEffect())
			{
				StartImpactEffect(target);
			}
			DestroyWithDelay(1);
		}
		if (GetComponent<ParticleGenerator>() != null)
		{
			GetComponent<ParticleGenerator>().enabled = false;
		}
		// Clearing target makes MoveToTarget idle, so this impact runs only once.
		target = Vector3.zero;
	}

	/// <summary>
	/// Cannon, Grendel tower and chicken tower effects depend on device feature flags. Every other
	/// attacker always shows its impact effect.
	/// </summary>
	private bool ShouldStartImpactEffect()
	{
		if (attacker.GetType() == SOLNOZO.Model.BuildingStats.TYPE_CANON || attacker.GetType() == SOLNOZO.Model.BuildingStats.TYPE_GRENDEL_TOWER)
		{
			return Device.IsFeatureEnabled(Device.GameFeature.CannonBulletImpactEffect);
		}
		if (attacker.GetType() == SOLNOZO.Model.BuildingStats.TYPE_CHICKEN_TOWER)
		{
			return Device.IsFeatureEnabled(Device.GameFeature.ChickenBulletImpactEffect);
		}
		return true;
	}

	private IEnumerator StartThreeImpactSequence()
	{
		// The impact point is copied into a local because DetermineImpact zeroes target. The later
		// explosions must not read that field.
		Vector3 impactPosition = target + Vector3.zero;
		StartImpactEffect(impactPosition);
		for (int i = 0; i < 2; i++)
		{
			for (int j = 0; j < SOLNOZO.Model.WorldStats.FRAME_NUMBER_FOR_100MS; j++)
			{
				yield return new WaitForFixedUpdate();
			}
			// The second and third explosions come FRAME_NUMBER_FOR_100MS fixed steps apart. Each
			// is offset by a random whole number from -40 to 39 in x and y.
			sharedVector.Set(UnityEngine.Random.Range(-40, 40), UnityEngine.Random.Range(-40, 40), 0f);
			StartImpactEffect(impactPosition + sharedVector);
		}
		DestroyWithDelay(SOLNOZO.Model.WorldStats.FRAME_NUMBER_FOR_1000MS);
	}

	/// <summary>
	/// Returns false for a null prefab or one without a Poolable component. Otherwise the component
	/// itself decides.
	/// </summary>
	public bool IsPoolable(GameObject prefab)
	{
		if (prefab != null && prefab.GetComponent<Poolable>() != null)
		{
			return prefab.GetComponent<Poolable>().IsPoolable();
		}
		return false;
	}

	private void StartImpactEffect(Vector3 impactCenter)
	{
		// A negative impact effect shows nothing. Otherwise the bullet's renderer is hidden and
		// the effect value selects an entry in ExplosionPrefab, if that index exists and is not
		// null.
		if (attacker.GetImpactEffect() >= 0)
		{
			if ((bool)base.renderer)
			{
				base.renderer.enabled = false;
			}
			if (mapManager.ExplosionPrefab.Length > attacker.GetImpactEffect() && mapManager.ExplosionPrefab[attacker.GetImpactEffect()] != null)
			{
				GameObject explosion = null;
				// Poolable explosion prefabs are taken from the resource pool under the map
				// transform. Other prefabs are instantiated directly.
				explosion = ((!IsPoolable(mapManager.ExplosionPrefab[(int)attacker.GetImpactEffect()])) ? (UnityEngine.Object.Instantiate(mapManager.ExplosionPrefab[(int)attacker.GetImpactEffect()]) as GameObject) : GameManager.Instance.resourceManager.GetObjectFromPool(mapManager.ExplosionPrefab[(int)attacker.GetImpactEffect()].name, mapManager.ExplosionPrefab[(int)attacker.GetImpactEffect()], mapManager.transform, false));
				sharedVector.Set(0f, 0f, -0.5f);
				explosion.transform.localPosition = impactCenter + sharedVector;
				if (attacker.GetImpactEffect() == SOLNOZO.Model.AttackerStats.ImpactEffect.Scattered)
				{
					// Scattered impacts move the explosion by up to ±30 in x and y on top of the
					// -0.5 depth offset.
					sharedVector.Set(UnityEngine.Random.value * 60f - 30f, UnityEngine.Random.value * 60f - 30f, -0.5f);
					explosion.transform.localPosition += sharedVector;
				}
				ExplosionGenerator explosionGenerator = explosion.GetComponent<ExplosionGenerator>();
				if (explosionGenerator != null)
				{
					explosionGenerator.transform.parent = mapManager.transform;
					// The explosion generator is moved under the map and receives the world
					// target, not impactCenter.
					explosionGenerator.Explode(targetWorld);
				}
				ParticleGenerator particleGenerator = explosion.GetComponent<ParticleGenerator>();
				if (particleGenerator != null)
				{
					if (Device.IsFeatureEnabled(Device.GameFeature.BulletImpactParticles))
					{
						particleGenerator.InstantiateNewParticleCloud();
					}
					else
					{
						particleGenerator.Stop();
						particleGenerator.enabled = false;
					}
				}
			}
			// The screen shakes only when the attacker reports a positive shake time and the map
			// manager has an AttackMapManager.
			if (attacker.GetImpactShakeTime() > 0f && (bool)mapManager.GetComponent<AttackMapManager>())
			{
				mapManager.GetComponent<AttackMapManager>().StartShakingScreen(attacker.GetImpactShakeTime());
			}
		}
	}

	private void DestroyWithDelay(int frameDelay)
	{
		MonoBehaviorExt.StartSecureCoroutine(this, GetBackToThePool(frameDelay), null);
	}

	/// <summary>
	/// Waits frameDelay fixed steps, then puts the bullet back in the pool. It destroys the shadow
	/// and drops the map manager reference, which Init sets again on reuse.
	/// </summary>
	private IEnumerator GetBackToThePool(int frameDelay)
	{
		for (int i = 0; i < frameDelay; i++)
		{
			yield return new WaitForFixedUpdate();
		}
		GameManager.Instance.resourceManager.AddToObjectPool(base.gameObject.name, base.gameObject, mapManager.transform);
		if (shadow != null)
		{
			UnityEngine.Object.Destroy(shadow.gameObject);
		}
		shadow = null;
		mapManager = null;
	}
}
