/*
 * Runs a multi-step fire blast at the hero's target, or at the hero's destination point when there
 * is no target. Start reads the stats into range, per-step damage fraction, step count and step
 * timing, so it must run before Execute or AnimateRing. Execute works out one step's damage from a
 * level polynomial, plays the opening visuals, then repeats the damage step. Each step hits living
 * buildings and troops inside a screen oval, and the oval shrinks between steps. AnimateRing
 * spawns one ring sprite per step, sized to the radius about to be used, and its grow and fade
 * times follow the step interval.
 */
using System.Collections;
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;
using DalviVan.SecureTypes;

public class FireBlastBehaviour : SpecialAttackBehaviour
{
    /// <summary>
    /// Indices into the stats passed to stats.GetValue; the damage polynomial's coefficients start
    /// at index 4 and run to the end.
    /// </summary>
    private const int EXPLOSION_RANGE = 0;
    private const int STEPS_DAMAGE_PERCENTAGE = 1;
    private const int NUMBER_OF_STEPS = 2;
    private const int STEPS_EXECUTION_TIME = 3;
    private const int DAMAGE_POLYNOMIAL_FIRST_ARGUMENT = 4;

    public GameObject Lightning = null;
    public GameObject Ring1 = null;
    public GameObject Ring2 = null;
    public GameObject Wave = null;
    public GameObject Fire1 = null;
    public GameObject Fire2 = null;
    public GameObject Flash = null;

    private SecureFloat explosionRange;
    private double stepDamagePercentage;
    private SecureInt numberOfSteps;
    private SecureInt framesBetweenSteps;
    private SecureFloat secondsBetweenSteps;
    private double[] damagePolynomial;

    public FireBlastBehaviour() : base((int)SpecialAttackStats.Id.VOLCANO, false) { }

    public void Start()
    {
        // Base
        base.Start();

        // Add parameters
        explosionRange = (float)stats.GetValue(EXPLOSION_RANGE);
        stepDamagePercentage = stats.GetValue(STEPS_DAMAGE_PERCENTAGE);
        numberOfSteps = (int)stats.GetValue(NUMBER_OF_STEPS);

        // The total execution time is spread over (steps - 1) gaps, because the first step has no
        // wait before it; for example 2.0 s over 5 steps gives 0.5 s between steps.
        secondsBetweenSteps = (float)(stats.GetValue(STEPS_EXECUTION_TIME) / (stats.GetValue(NUMBER_OF_STEPS) - 1));
        // Converts the interval into fixed-update frames; if FRAME_NUMBER_FOR_1000MS were 50, 0.5
        // s would give 25 frames.
        framesBetweenSteps = Mathf.RoundToInt((float)secondsBetweenSteps * WorldStats.FRAME_NUMBER_FOR_1000MS);

        // Polynomial
        damagePolynomial = GetTrailingPolynomial(DAMAGE_POLYNOMIAL_FIRST_ARGUMENT);
    }

    /// <summary>
    /// Activation needs the base checks plus either a target building or a destination point, since
    /// Execute centres the blast on one of them; otherwise failureReason is set for display.
    /// </summary>
    public override bool CanActivate(AttackMapManager mapManager, TroopAttackBehaviour hero)
    {
        Building targetBuilding = hero.GetHeroTargetBuilding();
        if (base.CanActivate(mapManager, hero))
        {
            if ((targetBuilding != null) || (hero.DestinationPoint != null))
                return true;
            else
                failureReason = "{special_fail_needtarget}";
        }

        return false;
    }

    public override IEnumerator Execute(AttackMapManager mapManager, TroopAttackBehaviour hero)
    {
        // DECLARE
        Hero heroTroop;
        double rawImpactDamage;
        int stepDamage;
        int framesForTriggerVisuals;

        IAttackable targetTroop;
        Vector3 explosionPos;
        Vector2 explosionMapPos;
        List<Building> targetBuildingsList;

        // COMPUTE
        heroTroop = hero.troop as Hero;

        // Step damage is the level polynomial (evaluated by Horner) times the per-step fraction,
        // rounded once and reused for every hit of every step.
        rawImpactDamage = MathUtilities.Horner(damagePolynomial, GetLevel(heroTroop));
        stepDamage = Mathf.RoundToInt((float)(rawImpactDamage * stepDamagePercentage));
        // About 0.2 s of fixed frames passes between the flash visuals and the first ring.
        framesForTriggerVisuals = Mathf.RoundToInt(0.2f * WorldStats.FRAME_NUMBER_FOR_1000MS);

        targetTroop = hero.GetHeroTarget();
        // Without a target troop the destination point is converted from map to screen space, so
        // both cases yield a screen position.
        explosionPos = (targetTroop != null) ? targetTroop.GetScreenPosition() : WorldStats.MapToScreen(hero.DestinationPoint.X, hero.DestinationPoint.Y, 1);
        explosionMapPos = WorldStats.ScreenToMapVector(explosionPos);
        // Buildings are gathered once with the full range; later steps only filter this list by
        // the shrinking oval.
        targetBuildingsList = GetListOfTargetBuildings(GameManager.GetBattleContext().Defender.GetFullMapCache(), explosionMapPos, (float)explosionRange);

        // TRIGGER VISUALS
        transform.localPosition = explosionPos;

        Lightning.GetComponent<UIPanel>().BringIn();
        Ring1.GetComponent<UIPanel>().BringIn();
        Fire1.GetComponent<UIPanel>().BringIn();
        Fire2.GetComponent<UIPanel>().BringIn();
        Wave.GetComponent<UIPanel>().BringIn();
        Flash.GetComponent<UIPanel>().BringIn();

        // The oval test uses twice the range as its screen size, and the first step uses this full
        // size.
        float currExplosionRange = (float)explosionRange * 2;
        SoundManager.Instance.PlaySound(SoundList.FIREBLAST);
        for (int i = 0; i < framesForTriggerVisuals; i++)
            yield return new WaitForFixedUpdate();

        // TRIGGER RING
        MonoBehaviorExt.StartSecureCoroutine(this, AnimateRing(currExplosionRange), null);

        //TRIGGER STEPS
        for (int i = 0; i < (int)framesBetweenSteps / 2; i++)
            yield return new WaitForFixedUpdate();

        mapManager.StartShakingScreen(1.5f);

        for (int step = 0; step < numberOfSteps; step++)
        {
            //DEAL DAMAGE TO BUILDINGS
            for (int index = 0; index < targetBuildingsList.Count; index++)
            {
                Building building = targetBuildingsList[index];
                if (building != null && building.IsAlive() && WorldStats.IsInScreenOval((Vector2)explosionPos, currExplosionRange, building.GetScreenPosition()))
                {
                    building.ReceiveDamages(stepDamage, true);
                }
                else
                {
                    // Dead or out-of-oval buildings are nulled so every later step skips them; the
                    // oval never grows again, because currExplosionRange only decreases.
                    targetBuildingsList[index] = null;
                }
            }

            // DEAL TROOPS
            #region DetermineTargetPredDelegate
            bool giveDamageFunction(Troop[][] troopsStack, int[] troppStackLengths, int troopStackCount)
            {
                for (int type = 0; type < troopStackCount; type++)
                {
                    if (type < troopsStack.Length && type < troppStackLengths.Length )
                    { 
                        Troop[] troopPack = troopsStack[type];
                        for (int i = 0; i < troppStackLengths[type]; i++)
                        {
                            if (i >= troopPack.Length)
                                break;

                            Troop troop = troopPack[i];
                            if (troop != null && troop.hp > 0 && WorldStats.IsInScreenOval((Vector2)explosionPos, currExplosionRange, troop.GetScreenPosition()))
                            {
                                troop.ReceiveDamages(stepDamage, true);
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                return false;
            }
            #endregion

            // The oval size is passed truncated to int, together with the blast's map cell, and
            // DetermineTarget feeds troop stacks to giveDamageFunction.
            GameManager.GetBattleContext().DetermineTarget((int)currExplosionRange, new Point((int)explosionMapPos.x, (int)explosionMapPos.y), true, giveDamageFunction);
            
            // WAIT UNTIL NEXT EXPLOSION
            if (step + 1 != numberOfSteps)
            {
                for (int i = 0; i < framesBetweenSteps; i++)
                {
                    // TRIGGER NEXT RING
                    if (i == (int)framesBetweenSteps / 2)
                    {
                        // Shrinks linearly toward zero; with range 4 and 4 steps the doubled size
                        // goes 8, 6, 4, 2 across the steps.
                        currExplosionRange = (((float)explosionRange - ((step + 1) * (float)explosionRange / (int)numberOfSteps))) * 2;
                        MonoBehaviorExt.StartSecureCoroutine(this, AnimateRing(currExplosionRange), null);
                    }

                    yield return new WaitForFixedUpdate();
                }
            }
        }
    }

    /// <summary>
    /// Spawns a Ring2 copy under this object at z 5 and scales it from the sprite width to 0.85 ×
    /// radius × 96. It grows over 1.5 intervals and fades in to 0.8 within 0.01 s. After 0.9 of an
    /// interval it fades toward 0 over 0.6 of an interval.
    /// </summary>
    IEnumerator AnimateRing(float radius)
    {
        GameObject ring = Instantiate(Ring2) as GameObject;
        ring.transform.parent = transform;
        ring.transform.localPosition = new Vector3(0, 0, 5);
        float newScale = 0.85f * radius / ring.GetComponent<PackedSprite>().spriteMesh.sprite.width * 96;
        MonoBehaviorExt.StartSecureCoroutine(this, AnimationManager.SetToScale(ring, 1.5f * (float)secondsBetweenSteps, new Vector3(newScale, newScale, 1)), null);
        MonoBehaviorExt.StartSecureCoroutine(this, AnimationManager.FadeIn(ring, 0.01f, 0.8f), null);
        yield return new WaitForSeconds(0.9f * (float)secondsBetweenSteps);
        MonoBehaviorExt.StartSecureCoroutine(this, AnimationManager.FadeIn(ring, 0.6f * (float)secondsBetweenSteps, 0), null);

    }
}
