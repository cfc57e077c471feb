/*
 * Drops a burst of sheep projectiles at random points around the hero's target. The zone, range,
 * damage and time values are read from the stats in Start, and the sheep count comes from a level
 * polynomial evaluated in Execute. Each sheep is a pooled bullet aimed at a throwaway Troop that
 * only carries a landing position. Execute passes this behaviour to each bullet as its IAttacker,
 * so Attack and GetDamageRange supply the sheep damage and range. CanActivate also requires the
 * hero to have a target.
 */
using System.Collections;
using DalviVan.SecureTypes;
using SOLNOZO.Model;
using UnityEngine;

public class SheepStormBehaviour : SpecialAttackBehaviour, IAttacker
{
    private const int STORM_ZONE = 0;
    private const int SHEEP_RANGE = 1;
    private const int SHEEP_DAMAGE = 2;
    private const int STORM_TIME = 3;
    /// <summary>
    /// The quantity polynomial's coefficients start at stat index 4 and are taken by
    /// GetTrailingPolynomial.
    /// </summary>
    private const int QUANTITY_POLYNOMIAL_FIRST_ARGUMENT = 4;

    private SecureFloat stormZone;
    private SecureInt sheepRange;
    private SecureInt sheepDamage;
    private SecureFloat stormTime;
    private double[] quantityPolynomial;

    public SheepStormBehaviour() : base(4, true)
    {
        
    }

    // Use this for initialization
    public void Start()
    {
        base.Start();
        stormZone = (float)stats.GetValue(STORM_ZONE);
        sheepRange = (int)stats.GetValue(SHEEP_RANGE);
        sheepDamage = (int)stats.GetValue(SHEEP_DAMAGE);
        stormTime = (float)stats.GetValue(STORM_TIME);
        quantityPolynomial = GetTrailingPolynomial(QUANTITY_POLYNOMIAL_FIRST_ARGUMENT);
    }

    public override bool CanActivate(AttackMapManager mapManager, TroopAttackBehaviour hero)
    {
        return (base.CanActivate(mapManager, hero) && CheckForTarget(hero));
    }

    public override IEnumerator Execute(AttackMapManager mapManager, TroopAttackBehaviour hero)
    {
        Hero heroTroop = hero.troop as Hero;
        // Rounded to a whole number of sheep. If it rounds to 0, the spawn loop never runs.
        int sheepsQuantity = Mathf.RoundToInt((float)MathUtilities.Horner(quantityPolynomial, base.GetLevel(heroTroop)));
        // The average gap in seconds. For example, a storm time of 3 with 10 sheep gives 0.3 s.
        float averageTimeBetweenSheeps = stormTime / sheepsQuantity;
        GameObject sheepPrefab = mapManager.WeaponsPrefab[ stats.GetWeaponPrefabId() ];
        string sheepPrefabName = sheepPrefab.name;
        Transform mapManagerTransform = mapManager.transform;
        ResourceManager resourceManager = GameManager.Instance.resourceManager;
        Vector3 stormOrigin = hero.GetHeroTarget().GetScreenPosition();
        for (int i = 0; i < sheepsQuantity; i++)
        {
            GameObject bullet = resourceManager.GetObjectFromPool(sheepPrefabName, sheepPrefab, mapManagerTransform, false);
            // Each sheep takes three draws from the hero's General random stream, in fixed order:
            // radius, angle, delay.
            float r = (float)stormZone * (float)heroTroop.GetNextRandom(Troop.RandType.General);
            float phi = (float)heroTroop.GetNextRandom(Troop.RandType.General) * Mathf.PI * 2;
            // The unit offset is stretched 66 across and 46 down per unit of r, so the landing
            // zone is an ellipse.
            Vector3 sheepTarget = new Vector3(stormOrigin.x + r * Mathf.Cos(phi) * 66.0f, stormOrigin.y + r * Mathf.Sin(phi) * 46.0f, stormOrigin.z);
            // The bullet starts 300 units to the right of its landing point, at the same height
            // and depth.
            bullet.transform.localPosition = new Vector3(sheepTarget.x + 300, sheepTarget.y, sheepTarget.z);
            Troop target = new Troop(1);
            target.SetScreenPosition(sheepTarget);
            BulletBehaviour bb = bullet.GetComponent<BulletBehaviour>();
            bb.Init((MapManager)mapManager, this, target);
            // The wait is (average + draw*0.30 - 0.15) seconds, turned into fixed-update frames. A
            // draw of 0.5 gives exactly the average; with an average of 0.3 s, a draw of 0 gives
            // 0.15 s.
            for (int framesToWait = Mathf.RoundToInt((averageTimeBetweenSheeps + (float)heroTroop.GetNextRandom(Troop.RandType.General) * 0.30f - 0.15f) * WorldStats.FRAME_NUMBER_FOR_1000MS), j = 0; j < framesToWait; ++j)
            {
                yield return new WaitForFixedUpdate();
            }
        }
    }

    public float GetImpactShakeTime()
    {
        return 0.0f;
    }

    /// <summary>
    /// Applies the sheep damage from the stats to the target passed in.
    /// </summary>
    public void Attack(IAttackable target)
    {
        target.ReceiveDamages(sheepDamage, true);
    }

    public int GetDamageRange()
    {
        return sheepRange;
    }

    public int GetShootingMaxHeight()
    {
        return 0;
    }

    public int GetShootingStartingHeight()
    {
        return 2000;
    }

    public float GetWeaponSpeed()
    {
        return 0;
    }

    public short GetImpactEffect()
    {
        return (short)stats.GetImpactPrefabId();
    }

    public bool IsFlying()
    {
        return false;
    }

    public bool IsBuilding()
    {
        return false;
    }

    public BuildingStats.TargetType GetIAttackerTargetType()
    {
        return BuildingStats.TargetType.GroundAndAir;
    }

    public int GetType()
    {
        return -1;
    }
}
