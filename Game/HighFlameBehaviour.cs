/*
 * Drops a series of flame explosions around the hero's current target as a special attack, waiting
 * half a second of fixed-update frames after each one. Start reads the stats once, and Execute
 * evaluates the resulting polynomials at the hero's level. Each pooled bullet carries a
 * HighFlameAttacker whose index selects its damage through GetExplosionDamage, and which also sets
 * buildings burning. Each explosion point also gets a pooled impact sprite, which VolcanoAnim
 * animates and then returns to the pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using SOLNOZO.Model;
using DalviVan.SecureTypes;


public class HighFlameBehaviour : SpecialAttackBehaviour
{
	//*******************************************
	// data
	private const int DURATION_POLYNOMIAL_FIRST_ARGUMENT = 0;
	private const int DURATION_POLYNOMIAL_LAST_ARGUMENT = 1;
	private const int BASIC_DAMAGE_POLYNOMIAL_FIRST_ARGUMENT = 2;
	private const int BASIC_DAMAGE_POLYNOMIAL_LAST_ARGUMENT = 3;
	private const int EFFECT_RADIUS_POLYNOMIAL_FIRST_ARGUMENT = 4;
	private const int EFFECT_RADIUS_POLYNOMIAL_LAST_ARGUMENT = 5;
	private const int EXPLOSION_RADIUS = 6;
	private const int EXPLOSIONS_AMOUNT_POLYNOMIAL_FIRST_ARGUMENT = 7;
	private const int EXPLOSIONS_AMOUNT_POLYNOMIAL_LAST_ARGUMENT = 8;
	private const int LAST_DAMAGE_MULTIPLIER = 9;
	private const int DAMAGE_PER_SECOND_POLYNOMIAL_FIRST_ARGUMENT = 10; 
	private const int DAMAGE_PER_SECOND_POLYNOMIAL_LAST_ARGUMENT = 11;
	
	private double[] m_durationPolynomial;
	private double[] m_damagePolynomial;
	private double[] m_radiusPolynomial;
	private SecureInt m_explosionRadius;
	private double[] m_explosionsAmountPolynomial;
	private SecureFloat m_lastDamageMultiplier;
	private double[] m_dpsPolynomial;
	/// <summary>
	/// Set by Execute; SpawnImpactEffect does nothing while it is null, and VolcanoAnim uses its
	/// transform as the pool parent.
	/// </summary>
	private AttackMapManager m_mapManager;
	private GameObject m_explosionPrefab;

	public int ExplosionRadius { get { return m_explosionRadius; } }
	/// <summary>
	/// Recomputed on every Execute; HighFlameAttacker reads these when it hits, so they hold the
	/// latest activation's values.
	/// </summary>
	public SecureFloat Duration { get; private set; }
	public int DurationInFlames 
	{
		// Converts seconds to fixed-update frames, rounded to the nearest frame.
		get { return Mathf.RoundToInt( Duration * WorldStats.FRAME_NUMBER_FOR_1000MS); }
	}
	public SecureInt Damage { get; private set; }
	public SecureInt ExplosionsAmount { get; private set; }
	public SecureInt BurnDamage { get; private set; }

	//*******************************************
	// methods
	public HighFlameBehaviour () : base (19, false)
	{
	}
	
	public void Start()
	{
		base.Start();
		m_durationPolynomial = GetPolynomial (DURATION_POLYNOMIAL_FIRST_ARGUMENT, DURATION_POLYNOMIAL_LAST_ARGUMENT);
		m_damagePolynomial = GetPolynomial (BASIC_DAMAGE_POLYNOMIAL_FIRST_ARGUMENT, BASIC_DAMAGE_POLYNOMIAL_LAST_ARGUMENT);
		m_radiusPolynomial = GetPolynomial (EFFECT_RADIUS_POLYNOMIAL_FIRST_ARGUMENT, EFFECT_RADIUS_POLYNOMIAL_LAST_ARGUMENT);
		m_explosionRadius = (int)stats.GetValue (EXPLOSION_RADIUS);
		m_explosionsAmountPolynomial = GetPolynomial (EXPLOSIONS_AMOUNT_POLYNOMIAL_FIRST_ARGUMENT, EXPLOSIONS_AMOUNT_POLYNOMIAL_LAST_ARGUMENT);
		m_lastDamageMultiplier = (float)stats.GetValue (LAST_DAMAGE_MULTIPLIER);
		m_dpsPolynomial = GetPolynomial (DAMAGE_PER_SECOND_POLYNOMIAL_FIRST_ARGUMENT, DAMAGE_PER_SECOND_POLYNOMIAL_LAST_ARGUMENT);
		// Impact sprite from the stat's impact prefab id; when it is null, no pool is prepared and
		// no impact effects appear.
		m_explosionPrefab = ImportantGameObjectHolder.attackMapManager.ExplosionPrefab[stats.GetImpactPrefabId()];
		if( m_explosionPrefab != null)
		{
			GameManager.Instance.resourceManager.CreateObjectInPool( 4, m_explosionPrefab, true);
		}
	}

	public override bool CanActivate (AttackMapManager mapManager, TroopAttackBehaviour hero)
	{
		// Both the base checks and CheckForTarget must pass; CheckForTarget is skipped when the
		// base check fails.
		return base.CanActivate(mapManager, hero) && CheckForTarget(hero);
	}
	
	public override IEnumerator Execute (AttackMapManager mapManager, TroopAttackBehaviour hero)
	{
		Hero heroTroop = hero.troop as SOLNOZO.Model.Hero;
		double level = GetLevel(heroTroop);
		
		float zone = (float)MathUtilities.Horner( m_radiusPolynomial, level);
		Duration = (float)MathUtilities.Horner( m_durationPolynomial, level);
		Damage = Mathf.RoundToInt((float)MathUtilities.Horner( m_damagePolynomial, level));
		ExplosionsAmount = Mathf.RoundToInt((float)MathUtilities.Horner( m_explosionsAmountPolynomial, level));
		BurnDamage = Mathf.RoundToInt( (float)MathUtilities.Horner( m_dpsPolynomial, level));
		float averageTimeBetweenExplosions = 0.5f;

		// Bullets use the weapon prefab, while m_explosionPrefab is used only for the impact
		// sprites.
		GameObject explosionPrefab = mapManager.WeaponsPrefab[stats.GetWeaponPrefabId()];
		string explosionPrefabName = explosionPrefab.name;
		Transform mapManagerTransform = mapManager.transform;
		ResourceManager resourceManager = GameManager.Instance.resourceManager;
		m_mapManager = mapManager;

		// Captured once, so all explosions stay placed around where the target was at activation.
		Vector3 stormOrigin = hero.GetHeroTarget().GetScreenPosition();

		for( int i = 0; i < ExplosionsAmount; i++)
		{
			GameObject bullet = resourceManager.GetObjectFromPool( explosionPrefabName, explosionPrefab, mapManagerTransform, false);
			// Two draws from the hero's General random stream per explosion: r scales one by the
			// zone radius, and phi turns the other into an angle in radians.
			float r = zone * (float)heroTroop.GetNextRandom( SOLNOZO.Model.Troop.RandType.General);
			float phi = (float)heroTroop.GetNextRandom( SOLNOZO.Model.Troop.RandType.General) * 2 * Mathf.PI;
			Vector3 explosionTarget;
			// The last explosion lands on the target itself with a stronger shake; the rest
			// scatter with x offsets scaled by 66 and y offsets by 46, so the spread is wider than
			// it is tall.
			if( i == (ExplosionsAmount - 1))
			{
				mapManager.StartShakingScreen(1.0f);
				explosionTarget = stormOrigin;
			}
			else
			{
				mapManager.StartShakingScreen(0.8f);
				explosionTarget = new Vector3(
				                              stormOrigin.x + r * Mathf.Cos( phi) * 66f,
				                              stormOrigin.y + r * Mathf.Sin( phi) * 46f,
				                              stormOrigin.z
				                              );
			}

			// Round-trips through map coordinates to snap the point to its map cell's screen
			// position.
			Point p = WorldStats.ScreenToMap( explosionTarget);
			explosionTarget = WorldStats.MapToScreen( p.X, p.Y, 0, true);
			bullet.transform.localPosition = new Vector3( explosionTarget.x, explosionTarget.y, explosionTarget.z);
			
			Troop target = new Troop(1);
			target.SetScreenPosition(explosionTarget);
			
			// Scattered explosions get indices 1..n-1 and the last one gets 0; with 5 explosions
			// the order is 1,2,3,4,0, so the explosion on the target deals full Damage.
			int bulletIndex = (i + 1) % ExplosionsAmount;
			HighFlameAttacker attacker =  new HighFlameAttacker(this, bulletIndex);
			
			// Bullet scale grows with index while impact scale shrinks: with 5 explosions, index 4
			// gives a 1.3 bullet and a 1.0 impact, and index 0 gives 0.5 and 1.8.
			float s = 0.5f + (float)bulletIndex / ExplosionsAmount;
			bullet.transform.localScale = new Vector3( s, s, 1f);
			
			BulletBehaviour bb = bullet.GetComponent<BulletBehaviour>();
			bb.Init (mapManager, attacker, target);

			explosionTarget.z -= 0.5f;
			float scale = 0.8f + 1.0f * (1f - (float)bulletIndex / ExplosionsAmount);
			SpawnImpactEffect(explosionTarget, scale);
			
			for( int framesToWait = Mathf.RoundToInt( averageTimeBetweenExplosions * WorldStats.FRAME_NUMBER_FOR_1000MS), j = 0; j < framesToWait; j++)
			{
				yield return new WaitForFixedUpdate();
			}
		}
	}

	public int GetExplosionDamage( int index)
	{
		// Interpolates linearly from Damage at index 0 to Damage times the multiplier at the last
		// index. With Damage 100, five explosions and multiplier 2, index 0 gives 100, index 2
		// gives 150 and index 4 gives 200. A single explosion returns Damage directly, avoiding a
		// divide by zero.
		int last = (int)ExplosionsAmount - 1;
		if( last == 0)
		{
			return (int)Damage;
		}
		return Mathf.RoundToInt((int)Damage * ((float)m_lastDamageMultiplier + (1f - (float)m_lastDamageMultiplier) * (last - index) / last));
	}

	public short GetImpactEffect()
	{
		return (short)stats.GetImpactPrefabId();
	}

	public class HighFlameAttacker : IAttacker
	{
		private HighFlameBehaviour m_parent;
		private int m_index;

		public HighFlameAttacker( HighFlameBehaviour parent, int index)
		{
			m_parent = parent;
			m_index = index;
		}

		public float GetImpactShakeTime () { return 0f; }
		
		/// <summary>
		/// Buildings with an effect manager also start a HighFlameBurn effect at the current battle
		/// frame, given the duration in frames and the burn damage; every target then takes its
		/// indexed explosion damage.
		/// </summary>
		public void Attack(IAttackable target)
		{
			Building building = target as Building;
			if( building != null && building.HasEffectManager() && GameManager.GetBattleContext() != null)
			{
				building.Effects.Activate( BuildingEffectType.HighFlameBurn, GameManager.GetBattleContext().frameNumber,
				                          new float[] {m_parent.DurationInFlames, (int)m_parent.BurnDamage});
			}
			target.ReceiveDamages( m_parent.GetExplosionDamage( m_index), true);
		}
		public int GetDamageRange() { return m_parent.ExplosionRadius; }
		public int GetShootingMaxHeight() { return 0; }
		public int GetShootingStartingHeight() { return 0; }
		public float GetWeaponSpeed() { return 0f; }
		public short GetImpactEffect() { return -1; }
		public bool IsFlying () { return false; }
		public bool IsBuilding () { return false; }
		public BuildingStats.TargetType GetIAttackerTargetType() { return SOLNOZO.Model.BuildingStats.TargetType.GroundAndAir; }
		public int GetType() { return -1; }
	}

	private void SpawnImpactEffect( Vector3 position, float scale)
	{
		// Skipped before any activation, outside a battle or after it ends, or when there is no
		// impact prefab.
		if( m_mapManager == null || GameManager.GetBattleContext () == null || GameManager.GetBattleContext().isBattleFinished() || m_explosionPrefab == null)
		{
			return;
		}

		string prefabName = m_explosionPrefab.name;
		GameObject clone = GameManager.Instance.resourceManager.GetObjectFromPool(prefabName, m_explosionPrefab, m_mapManager.transform);
		if(clone != null)
		{
			clone.transform.localPosition = position;
			clone.transform.localScale = new Vector3( scale, scale, 1f);
			this.StartSecureCoroutine(VolcanoAnim(clone, 0.2f, 0.5f, prefabName));
		}
	}

	/// <summary>
	/// Needs a root PackedSprite and two children with PackedSprites, using child 0 as zone and
	/// child 1 as glow; otherwise it exits without animating.
	/// </summary>
	private IEnumerator VolcanoAnim( GameObject effect, float fadeIn, float fadeOut, string prefabName)
	{
		if( effect == null)
		{
			yield break;
		}

		PackedSprite sprite = effect.GetComponent<PackedSprite>();
		if( sprite == null || effect.transform.childCount < 2)
		{
			yield break;
		}

		PackedSprite zone = effect.transform.GetChild(0).GetComponent<PackedSprite>();
		PackedSprite glow = effect.transform.GetChild(1).GetComponent<PackedSprite>();
		
		if( zone == null || glow == null)
		{
			yield break;
		}

		// Root and glow start transparent and the zone opaque; over fadeIn the root fades in as
		// the zone fades out.
		Color color = new Color(1f, 1f, 1f, 0f);
		
		sprite.SetColor(color);
		glow.SetColor(color);
		sprite.PlayAnim(0);
		color.a = 1f;
		zone.SetColor (color);
		
		for (float t = 0f; t < fadeIn; t += Time.deltaTime)
		{
			color.a = t / fadeIn;
			sprite.SetColor(color);
			color.a = 1f - t / fadeIn;
			zone.SetColor( color);
			yield return new WaitForEndOfFrame();
		}
		
		color.a = 1f;
		sprite.SetColor(color);
		glow.SetColor(color);
		color.a = 0f;
		zone.SetColor (color);
		// The glow pulses over two 0.5 s phases: x goes 1.5 to 0.5 to 1.5, and y goes 0.5 to 1.5
		// to 1.0.
		for (float t = 0f; t < 0.5f; t += Time.deltaTime)
		{
			float scaleX = 0.5f + (1f - (t / 0.5f));
			float scaleY = 0.5f + t / 0.5f;
			
			glow.transform.localScale = new Vector3(scaleX, scaleY, 1f);
			yield return new WaitForEndOfFrame();
		}
		
		for (float t = 0f; t < 0.5f; t += Time.deltaTime)
		{
			float scaleX = 0.5f + t / 0.5f;
			float scaleY = 1.5f - 0.5f * (t / 0.5f);
			
			glow.transform.localScale = new Vector3(scaleX, scaleY, 1f);
			yield return new WaitForEndOfFrame();
		}
		// The glow is hidden and the root fades out over fadeOut, then the object goes back to the
		// pool.
		color.a = 0f;
		glow.SetColor(color);
		
		for (float t = 0f; t < fadeOut; t += Time.deltaTime)
		{
			color.a =  1f - t / fadeOut;
			sprite.SetColor(color);
			yield return new WaitForEndOfFrame();
		}
		
		GameManager.Instance.resourceManager.AddToObjectPool( prefabName, effect, m_mapManager.transform);
	}
}
