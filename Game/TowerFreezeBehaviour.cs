/*
 * Runs a hero special attack that freezes the hero's targeted defensive building and damages it
 * over time while ice sprites animate over it. CanActivate accepts only a defense target; if the
 * target is out of range, it starts a polling coroutine that triggers activation through the map
 * manager once the hero gets close enough, or stops if the hero's target changes. Execute halts
 * the hero's own attack, and SpawnEffect then starts three coroutines together: timed damage while
 * the tower is frozen, the ice fade-in that chains into idle and fade-out, and an expanding ring.
 * They share targetBuilding, heroTroop and spellTargetBehaviour, and OnDestroy unfreezes the
 * tower.
 */
using System.Collections;
using DalviVan.SecureTypes;
using SOLNOZO.Model;
using UnityEngine;

public class TowerFreezeBehaviour : SpecialAttackBehaviour
{
    /// <summary>
    /// Indices into stats: range, freeze duration, and the first of the trailing damage polynomial
    /// coefficients.
    /// </summary>
    private const int RANGE = 0;
    private const int DURATION = 1;
    private const int DAMAGE_POLYNOMIAL_FIRST_ARGUMENT = 2;
    public GameObject ice;
    public GameObject iceRing;
    private PackedSprite iceSprite;
    private PackedSprite iceRingSprite;
    /// <summary>
    /// One damage tick per second of fixed frames.
    /// </summary>
    private SecureInt damageIntervalInFrames = (SecureInt)WorldStats.FRAME_NUMBER_FOR_1000MS;
    private SecureFloat dotDuration = (SecureFloat)5.0f;
    private SecureFloat skillRange = (SecureFloat)8.0f;
    /// <summary>
    /// Coefficients evaluated at the hero's level by Attack.
    /// </summary>
    private double[] damagePolynomial;
    private float startAnimTime = 1.0f;
    private float endAnimTime = 2.0f;
    /// <summary>
    /// Overwritten in SpawnEffect before IdleAnimation reads it.
    /// </summary>
    private float idleTimeRemaining = 5.0f;
    public float spriteAlphaFactor = 0.9f;

    private Hero heroTroop;
    private Building targetBuilding;
    private BuildingAttackBehaviour spellTargetBehaviour;
    /// <summary>
    /// Set while DelayedActivation is polling, so repeated CanActivate calls cannot start a second
    /// poller.
    /// </summary>
    private bool spellDelayed;

    public TowerFreezeBehaviour()
        : base(7, false)
    {
    }

    public void Start()
    {
        base.Start();
        skillRange = (SecureFloat)(float)stats.GetValue(RANGE);
        dotDuration = (SecureFloat)(float)stats.GetValue(DURATION);
        damagePolynomial = GetTrailingPolynomial(DAMAGE_POLYNOMIAL_FIRST_ARGUMENT);
    }

    public override bool CanActivate(AttackMapManager mapManager, TroopAttackBehaviour hero)
    {
        if (hero == null)
        {
            return false;
        }

        // Stored before the base check so the delayed path and Execute see the same target.
        targetBuilding = hero.GetHeroTargetBuilding();

        if (base.CanActivate(mapManager, hero))
        {
            if (targetBuilding == null)
            {
                return false;
            }
            if (!targetBuilding.IsDefense())
            {
                failureReason = "{HERO_SPECIAL_ATTACK-Tower Freeze Invalid Target}";
                return false;
            }
            // While a delayed activation is pending, further requests are refused with an empty
            // reason.
            if (spellDelayed)
            {
                failureReason = string.Empty;
                return false;
            }
            if (TargetInRange(hero.troop, targetBuilding, (float)skillRange))
            {
                return true;
            }
            // Out of range: poll instead, and report failure with an empty reason so no message is
            // shown.
            this.StartSecureCoroutine(DelayedActivation(mapManager, hero));
            spellDelayed = true;
            failureReason = string.Empty;
        }
        return false;
    }

    private bool TargetInRange(Troop heroTroop, Building building, float range)
    {
        if (heroTroop == null || building == null)
        {
            return false;
        }
        // Euclidean map distance; a target exactly at the range still counts as in range.
        float distanceBetween = Mathf.Sqrt(Point.SquaredDistance(heroTroop.GetMapPosition(), building.GetMapPosition()));

        if (distanceBetween > range)
        {
            return false;
        }

        return true;
    }

    private IEnumerator DelayedActivation(AttackMapManager mapManager, TroopAttackBehaviour hero)
    {
        Troop heroTroop = hero.troop;
        targetBuilding = hero.GetHeroTargetBuilding();
        // Checks every FRAME_NUMBER_FOR_200MS fixed updates and exits only when the target changes
        // or comes into range.
        while (true)
        {
            Building currentTargetBuilding = hero.GetHeroTargetBuilding();
            if (targetBuilding != currentTargetBuilding)
            {
                spellDelayed = false;
                break;
            }

            if (TargetInRange(heroTroop, targetBuilding, (float)skillRange))
            {
                spellDelayed = false;
                // Activation goes back through the map manager rather than calling Execute
                // directly.
                mapManager.ActivateSpecialAttack();
                break;
            }

            for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_200MS; ++i)
            {
                yield return new WaitForFixedUpdate();
            }
        }
        yield return null;
    }

    public override IEnumerator Execute(AttackMapManager mapManager, TroopAttackBehaviour hero)
    {
        if (hero != null)
        {
            heroTroop = hero.troop as Hero;

            // Stops the hero's normal attack while the spell plays.
            hero.forcedAttackStop = true;
            targetBuilding = hero.GetHeroTargetBuilding();
            SpawnEffect(mapManager, hero);
        }

        yield return new WaitForFixedUpdate();
    }

    private void SpawnEffect(AttackMapManager mapManager, TroopAttackBehaviour hero)
    {
        Building newTargetBuilding = hero.GetHeroTargetBuilding();
        // If the target has no behaviour on the map, neither damage nor animation starts.
        spellTargetBehaviour = mapManager.FindBuilding(newTargetBuilding);
        if (spellTargetBehaviour == null)
        {
            return;
        }
        iceSprite = ice.GetComponent<PackedSprite>();
        iceRingSprite = iceRing.GetComponent<PackedSprite>();

        mapManager.HideHerosTarget();
        // Idle time plus the fade-in roughly equals the freeze duration, for example 5 s minus 1 s
        // gives 4 s of idle.
        idleTimeRemaining = (float)dotDuration - startAnimTime;
        this.StartSecureCoroutine(ConstantDamage());
        this.StartSecureCoroutine(StartAnimation());
        this.StartSecureCoroutine(RingAnimation());
    }

    private IEnumerator ConstantDamage()
    {
        FreezeTarget(true);
        // Damage lands before each wait, so with a 5 s duration and a one-second interval the
        // building is hit 5 times, with the first hit immediate.
        int framesLeft = (int)((float)dotDuration * WorldStats.FRAME_NUMBER_FOR_1000MS);
        BattleContext battleContext = GameManager.GetBattleContext();
        // Damage stops early if the building dies, the battle ends or the hero dies.
        while (targetBuilding != null && targetBuilding.IsAlive() && battleContext != null && !battleContext.isBattleFinished() && framesLeft > 0 
            && IsHeroAlive())
        {
            Attack(targetBuilding);
            for (int i = 0; i < (int)damageIntervalInFrames; ++i)
            {
                yield return new WaitForFixedUpdate();
            }
            framesLeft -= (int)damageIntervalInFrames;
        }
        // Always unfreezes on exit, however the loop ended.
        FreezeTarget(false);
    }
	
    private IEnumerator StartAnimation()
    {
        float time = 0f;
        iceSprite.Color = new Color(1f, 1f, 1f, 0f);
        ice.transform.position = new Vector3(spellTargetBehaviour.transform.position.x, spellTargetBehaviour.transform.position.y, spellTargetBehaviour.transform.position.z - 0.1f);
        ice.SetActive(true);
        iceSprite.Animating = true;
        while (time <= 1f)
        {
            time += Time.deltaTime / startAnimTime;
            // Alpha reaches spriteAlphaFactor halfway through the fade-in because time is doubled
            // before clamping.
            iceSprite.Color = new Color(1f, 1f, 1f, Mathf.Clamp01(time * 2f) * spriteAlphaFactor);
            yield return null;
        }

        // Chains into the idle phase, which in turn chains into the fade-out.
        this.StartSecureCoroutine(IdleAnimation());
    }

    private IEnumerator RingAnimation()
    {
        float time = 0f;
        iceRingSprite.Color = new Color(1f, 1f, 1f, 0f);
        iceRing.transform.position = new Vector3(spellTargetBehaviour.transform.position.x, spellTargetBehaviour.transform.position.y, spellTargetBehaviour.transform.position.z + 0.1f);
        iceRing.SetActive(true);
        while (time <= 3f)
        {
            time += Time.deltaTime;
            // Factor reaches 1 at 2 s; at 1 s it is 0.5, giving scale 1.25 by 0.75 and alpha
            // 0.875, and the final second holds the ring fully transparent.
            float factor = Mathf.Clamp01(time * 0.5f);
            iceRingSprite.Color = new Color(1.0f, 1.0f, 1.0f, 1 - factor * factor * factor);
            iceRing.transform.localScale = new Vector3(2.5f * factor, 1.5f * factor, 1f);
            yield return null;
        }

        time = 0f;
        iceRing.SetActive(false);
    }

    private IEnumerator IdleAnimation()
    {
        BattleContext battleContext = GameManager.GetBattleContext();
        // The same stop conditions as ConstantDamage, so the ice fades out early when the damage
        // stops early.
        while (targetBuilding != null && targetBuilding.IsAlive() && idleTimeRemaining > 0 && IsHeroAlive() && battleContext != null && !battleContext.isBattleFinished())
        {
            idleTimeRemaining -= Time.deltaTime;
            yield return null;
        }

        this.StartSecureCoroutine(EndAnimation());
    }

    private IEnumerator EndAnimation()
    {
        float time = 0f;
        while (time < 1f)
        {
            time += Time.deltaTime / endAnimTime;
            // Alpha hits zero after endAnimTime / 2 seconds, so the ice stays invisible for the
            // second half before deactivating.
            iceSprite.Color = new Color(1f, 1f, 1f, Mathf.Clamp01(1f - time * 2f) * spriteAlphaFactor);
            yield return null;
        }

        ice.SetActive(false);
        // Restores full alpha only after the object is inactive.
        iceSprite.Color = new Color(1f, 1f, 1f, 1f);
    }

    public bool IsHeroAlive()
    {
        return heroTroop != null && heroTroop.IsAlive();
    }

    public void FreezeTarget(bool freeze)
    {
        if (spellTargetBehaviour != null)
        {
            spellTargetBehaviour.FreezeTower(freeze);
        }
    }

    public void OnDestroy()
    {
        // Unfreezes the tower if this object is destroyed while the freeze is still running.
        FreezeTarget(false);
        heroTroop = null;
        spellTargetBehaviour = null;
    }

    public float GetImpactShakeTime()
    {
        return 0.0f;
    }

    public void Attack(IAttackable target)
    {
        // Damage per tick is the polynomial evaluated at the hero's level and rounded to the
        // nearest integer.
        target.ReceiveDamages(Mathf.RoundToInt((float)MathUtilities.Horner(damagePolynomial, GetLevel(heroTroop))), true);
    }

    /// <summary>
    /// Weapon geometry getters return fixed zeros, and only the impact effect reads from stats.
    /// </summary>
    public int GetDamageRange()
    {
        return 0;
    }

    public int GetShootingMaxHeight()
    {
        return 0;
    }

    public int GetShootingStartingHeight()
    {
        return 0;
    }

    public float GetWeaponSpeed()
    {
        return 0f;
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
