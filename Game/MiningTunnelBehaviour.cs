/*
 * Runs a special attack in which the hero digs into the ground, stays hidden for a stat-defined
 * burrow time, and reappears at its target, where the second hole shakes the screen and damages
 * nearby buildings and troops. CanActivate and Execute cache the map manager and hero in fields,
 * which the coroutines PlaceHole, AnimateParticles, SingleExplosion and DamageArea then read.
 * These coroutines run over many fixed-update frames, so AssertHeroExists or
 * AssertHoleObjectsExist is checked again after waits, and a failed check ends that coroutine
 * early.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using SOLNOZO.Model;
using System;
using Object = UnityEngine.Object;
using DalviVan.SecureTypes;

public class MiningTunnelBehaviour : SpecialAttackBehaviour
{
    /// <summary>
    /// Stat indices read by Start; the damage polynomial takes every stat from index 3 onward via
    /// GetTrailingPolynomial.
    /// </summary>
    private const int TUNNEL_RANGE = 0;
    private const int BURROW_DURATION = 1;
    private const int DAMAGE_RANGE = 2;

    private const int DAMAGE_POLYNOMIAL_FIRST_ARGUMENT = 3;

    private SecureFloat tunnelRange;
    /// <summary>
    /// Burrow time, converted in Start from seconds to fixed-update frames and rounded.
    /// </summary>
    private SecureInt burrowDurationInFrames;
    private SecureFloat damageRange;
    private double[] damagePolynomial;
    private AttackMapManager cachedMapManager = null;
    private TroopAttackBehaviour cachedHero = null;

    public GameObject hole1;
    public GameObject hole2;

    public MiningTunnelBehaviour()
        : base(9, false)
    {
    }

    /// <summary>
    /// Hides the base Start with new and calls it before reading the stats.
    /// </summary>
    public new void Start()
    {
        base.Start();
        tunnelRange = (float)stats.GetValue(TUNNEL_RANGE);
        burrowDurationInFrames = Mathf.RoundToInt((float)stats.GetValue(BURROW_DURATION) * WorldStats.FRAME_NUMBER_FOR_1000MS);
        damageRange = (float)stats.GetValue(DAMAGE_RANGE);
        damagePolynomial = GetTrailingPolynomial(DAMAGE_POLYNOMIAL_FIRST_ARGUMENT);
    }

    bool AssertHoleObjectsExist()
    {
        // Comparing this to null is Unity's check that the component has not been destroyed; both
        // holes plus a live hero in a running battle are required.
        return (this != null && hole1 != null && hole2 != null && AssertHeroExists());
    }

    bool AssertHeroExists()
    {
        return (this != null && cachedMapManager != null && GameManager.GetBattleContext () != null && cachedHero != null && cachedHero.troop != null && cachedHero.troop.IsAlive());
    }

    public override bool CanActivate(AttackMapManager mapManager, TroopAttackBehaviour hero)
    {
        // Caches the pair first because AssertHeroExists reads the fields, not the parameters.
        cachedMapManager = mapManager;
        cachedHero = hero;

        if (!AssertHeroExists())
            return false;

        // Destination priority is the targeted building, else the targeted unit, else the hero's
        // destination point; Execute repeats the same choice.
        Point targetPosition = hero.GetHeroTargetBuilding() == null ?
            (hero.GetHeroTarget() == null ? hero.DestinationPoint : hero.GetHeroTarget().GetMapPosition()) : 
                hero.GetHeroTargetBuilding().GetMapPosition();

        if (base.CanActivate(mapManager, hero))
        {
            // A wall target is refused unless the hero has a final destination; Execute then
            // tunnels to that destination instead of to the wall.
            if (hero.heroFinalDestination == null && hero.GetHeroTargetBuilding() != null && hero.GetHeroTargetBuilding().GetType() == BuildingStats.TYPE_WALL)
            {
                failureReason = "{HERO_SPECIAL_ATTACK-Mining Tunnel Incorrect Target}";
                return false;
            }

            // Out-of-range is reported only after the base checks pass; when the base check fails,
            // failureReason is not touched here.
            if (TargetInRange(hero.troop, targetPosition, tunnelRange))
            {
                return true;
            }
            else
            {
                failureReason = "{HERO_SPECIAL_ATTACK-Mining Tunnel Out Of Range}";
            }
        }
        return false;
    }

    private bool TargetInRange(Troop heroTroop, Point targetPosition, float range)
    {
        if (heroTroop == null || targetPosition == null)
            return false;

        // Straight-line map distance, inclusive: a hero at (0,0) and a target at (3,4) are 5
        // apart, which passes with a range of 5.
        float distance = Mathf.Sqrt(Point.SquaredDistance(heroTroop.GetMapPosition(), targetPosition));
        return (distance <= range);
    }

    public override IEnumerator Execute(AttackMapManager mapManager, TroopAttackBehaviour hero)
    {
        cachedMapManager = mapManager;
        cachedHero = hero;

        if (!AssertHeroExists())
        {
            yield break;
        }
        Vector3 startingPosition = hero.troop.screenPosition;
        
        //first find proper target position
        Point finalPoint = hero.GetHeroTargetBuilding() == null ?
            (hero.GetHeroTarget() == null ? hero.DestinationPoint : hero.GetHeroTarget().GetMapPosition()) :
                hero.GetHeroTargetBuilding().GetMapPosition();
        // The screen position follows the same priority; a bare destination point is converted
        // with MapToScreen.
        Vector3 finalPosition = hero.GetHeroTargetBuilding() == null ?
                (hero.GetHeroTarget() == null ? WorldStats.MapToScreen( finalPoint.X, finalPoint.Y, 1 ) : hero.GetHeroTarget().GetScreenPosition()) : 
                    hero.GetHeroTargetBuilding().GetScreenPosition();

        if (hero.heroFinalDestination != null && hero.GetHeroTargetBuilding() != null && hero.GetHeroTargetBuilding().GetType() == BuildingStats.TYPE_WALL)
        {
            finalPoint = hero.heroFinalDestination;
            finalPosition = WorldStats.MapToScreen(finalPoint.X, finalPoint.Y, 1);
        }

        // For a building target more than 50 screen units away, the exit point's y is reduced by
        // 32 times sqrt(w²/2), half the building's diagonal, and z by 0.05; a width-2 building
        // gives about 1.41, so y drops by about 45.
        if (hero.GetHeroTarget() != null && hero.GetHeroTarget() is Building)
        {
            Vector3 diff = finalPosition - startingPosition;
            if (diff.magnitude > 50f)
            {
                int width = (hero.GetHeroTarget() as Building).GetWidth();
                float dist = Mathf.Sqrt(width * width / 2.0f);
                diff = new Vector3(0, dist * 32f, 0.05f);
                finalPosition -= diff;
            }
        }

        bool isDvergar = hero.troop.type == TroopStats.TROOP_TYPE_DVERGAR;

        // Timeline: 1.75 s for the first hole, then the MinersTunnel effect for the burrow time,
        // then the move and the second hole, followed by 1 s more. The sprite alpha lock is set
        // during each hole phase and released after it.
        hero.troop.Effects.SetSpriteAlphaLock(true);
        this.StartSecureCoroutine(PlaceHole(true, isDvergar));
        for (int framesFor1750ms = WorldStats.FRAME_NUMBER_FOR_1000MS +
                                   WorldStats.FRAME_NUMBER_FOR_500MS +
                                   WorldStats.FRAME_NUMBER_FOR_250MS,
            index = 0; index < framesFor1750ms; index++)
        {
            yield return new WaitForFixedUpdate();
        }

        if( !AssertHeroExists())
        {
            yield break;
        }
        hero.troop.Effects.Activate ( TroopEffectType.MinersTunnel, GameManager.GetBattleContext ().frameNumber);
        hero.troop.Effects.SetSpriteAlphaLock(false);

        for (int index = 0; index < burrowDurationInFrames; index++)
        {
            yield return new WaitForFixedUpdate();
        }

        if (!AssertHeroExists())
        {
            yield break;
        }

        // Moves the hero in one step: the screen position, the derived map position and the
        // smoothing are all set to the exit point, then the target is reset and the activation is
        // reported.
        hero.troop.screenPosition = finalPosition;
        hero.troop.UpdateMapPosition(hero.troop.screenPosition);
        hero.SmoothePosition(hero.troop.screenPosition, hero.troop.screenPosition);
        hero.HardResetTarget();
        hero.OnSpecialAttackActivated(0, true);

        hero.troop.Effects.SetSpriteAlphaLock(true);
        this.StartSecureCoroutine(PlaceHole(false, isDvergar));

        for (int index = 0; index < WorldStats.FRAME_NUMBER_FOR_1000MS; index++)
        {
            yield return new WaitForFixedUpdate();
        }

        if (!AssertHeroExists())
        {
            yield break;
        }
        hero.troop.Effects.SetSpriteAlphaLock(false);

        yield return null;
    }

    private IEnumerator PlaceHole(bool firstHole, bool isDvergar)
    {
        if (!AssertHoleObjectsExist())
        {
            yield break;
        }

        // Assumes the hero sprite has an Aura child; the Dvergar also has Passive Aura and Beer
        // Particles children.
        GameObject heroAura = cachedHero.packedSprite.transform.Find("Aura").gameObject;
        GameObject passiveAura = null;
        GameObject beerBubbles = null;
        if (isDvergar)
        {
            passiveAura =  cachedHero.packedSprite.transform.Find("Passive Aura").gameObject;
            beerBubbles = cachedHero.packedSprite.transform.Find("Beer Particles").gameObject;
        }
        // Two separate hole objects let the first hole's sequence, about 3.75 s of waits, overlap
        // the second when the burrow is short.
        GameObject hole = firstHole ? hole1 : hole2;
        PackedSprite holeSprite = hole.GetComponent<PackedSprite>();
        Vector3 scaleFrom = new Vector3(0, 0, 1);
        Vector3 scaleTo = new Vector3(1, 1, 1);
        Vector3 scaleAurasTo = new Vector3(1.2f, 0.84f, 1);

        // The first hole clears MinersTunnel as digging starts; the second hole starts particles,
        // screen shake and damage at once at the exit point.
        if (firstHole)
        {
            cachedHero.troop.Effects.Deactivate(TroopEffectType.MinersTunnel);
        }
        else
        {
            this.StartSecureCoroutine(AnimateParticles());
            cachedMapManager.StartShakingScreen(1.0f);
            this.StartSecureCoroutine(DamageArea());
        }

        transform.localPosition = new Vector3(0, 0, 0);
        // The hole sits 35 units above the hero in y and 0.1 higher in z, and grows from zero to
        // full size over 1 s.
        hole.transform.localPosition = cachedHero.troop.screenPosition + new Vector3(0, 35f, 0.1f);
        hole.transform.localScale = scaleFrom;
        holeSprite.SetColor(new Color(1, 1, 1, 1));

        hole.SetActive(true);
        this.StartSecureCoroutine(AnimationManager.SetToScale(hole, 1.0f, scaleTo));

        for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_500MS; i++)
        {
            yield return new WaitForFixedUpdate();
        }

        if (!AssertHoleObjectsExist())
        {
            yield break;
        }
        if (firstHole)
        {
            this.StartSecureCoroutine(AnimateParticles());
        }

        for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_250MS; i++)
        {
            yield return new WaitForFixedUpdate();
        }

        if (!AssertHoleObjectsExist())
        {
            yield break;
        }
        // After 0.75 s, the first hole fades the hero out, shrinks the auras and bubbles to zero
        // and fades the pet. The second hole fades the hero back in, scales the auras to 1.2 by
        // 0.84 and the bubbles to 1, and makes the pet reappear.
        if (firstHole)
        {
            this.StartSecureCoroutine(AnimationManager.FadeIn(cachedHero.packedSprite, 1.0f, 1, 0));
            this.StartSecureCoroutine(AnimationManager.SetToScale(heroAura, 1, scaleFrom));
            if( passiveAura != null)
            {
                this.StartSecureCoroutine(AnimationManager.SetToScale(passiveAura, 1, scaleFrom));
            }
            if( beerBubbles != null)
            {
                this.StartSecureCoroutine(AnimationManager.SetToScale(beerBubbles, 1.0f, scaleFrom));
            }
            if( cachedHero.Pet != null)
            {
                cachedHero.Pet.Fade();
            }
        }
        else
        {
            cachedHero.troop.Effects.Deactivate(TroopEffectType.MinersTunnel);
            this.StartSecureCoroutine(AnimationManager.FadeIn(cachedHero.packedSprite, 1.0f, 0, 1));
            this.StartSecureCoroutine(AnimationManager.SetToScale(heroAura, 1, scaleAurasTo));
            if( passiveAura != null)
            {
                this.StartSecureCoroutine(AnimationManager.SetToScale(passiveAura, 1, scaleAurasTo));
            }
            if( beerBubbles != null)
            {
                this.StartSecureCoroutine(AnimationManager.SetToScale(beerBubbles, 1.0f, scaleTo));
            }
            if( cachedHero.Pet != null)
            {
                cachedHero.Pet.Appear();
            }
        }

        for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_1000MS; i++)
        {
            yield return new WaitForFixedUpdate();
        }

        if (!AssertHoleObjectsExist())
        {
            yield break;
        }
        // The hole fades over 2 s and is deactivated once that time has passed.
        this.StartSecureCoroutine(AnimationManager.FadeIn(holeSprite, 2.0f, 1, 0));

        for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_2000MS; i++)
        {
            yield return new WaitForFixedUpdate();
        }
        if (!AssertHoleObjectsExist())
        {
            yield break;
        }
        hole.SetActive(false);

        yield return null;
    }

    private IEnumerator AnimateParticles()
    {
        // Three pooled explosions half a second apart, each started in its own coroutine.
        for (int j = 0; j < 3; j++)
        {
            this.StartSecureCoroutine(SingleExplosion());
            for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_500MS; i++)
            {
                yield return new WaitForFixedUpdate();
            }
        }
    }

    private IEnumerator SingleExplosion()
    {
        if (!AssertHeroExists())
        {
            yield break;
        }
        // The position is taken before the 100 ms wait, so the blast goes off where the hero stood
        // when it was spawned, converted to world space.
        Vector3 heroPosition = cachedHero.troop.screenPosition;
        ExplosionGenerator explosion = GameManager.Instance.resourceManager.GetObjectFromPool(
            cachedMapManager.ExplosionPrefab[0].name, cachedMapManager.ExplosionPrefab[0], cachedMapManager.transform).GetComponent<ExplosionGenerator>();
        explosion.transform.localPosition = cachedHero.troop.screenPosition;
        explosion.transform.localScale = new Vector3(explosion.transform.localScale.x * 0.5f, explosion.transform.localScale.y * 0.5f, 1);
        for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_100MS; i++)
        {
            yield return new WaitForFixedUpdate();
        }
        explosion.Explode(WorldStats.ScreenToWorld(heroPosition));
    }

    private IEnumerator DamageArea()
    {
        if (!AssertHeroExists())
        {
            yield break;
        }

        Vector3 heroPosition = cachedHero.troop.screenPosition;
        // Damage is the level polynomial rounded to an integer; buildings receive it through
        // ExecuteOnBuidlingsInRange with damageRange around the exit's map position.
        int dealtDamage = Mathf.RoundToInt((float)MathUtilities.Horner(damagePolynomial, GetLevel((Hero)cachedHero.troop)));
        Building[,] buildings = GameManager.GetBattleContext().Defender.GetFullMapCache();
        Vector2 attackMapPos = WorldStats.ScreenToMapVector(heroPosition);
        
        ExecuteOnBuidlingsInRange(buildings, attackMapPos, damageRange, (Building building) => building.ReceiveDamages(dealtDamage, true));
        // Troops are gathered with twice damageRange around the rounded map point, and each living
        // one whose screen position lies in the oval of size damageRange·2 around the hero takes
        // the same damage. The bounds checks skip counts that exceed the arrays, and the callback
        // returns false on every call.
        GameManager.GetBattleContext().DetermineTarget(Mathf.RoundToInt(damageRange * 2), 
            new Point(Mathf.RoundToInt(attackMapPos.x), Mathf.RoundToInt(attackMapPos.y)), true, (Troop[][] troopsStack, int[] troppStackLengths, int troopStackCount) =>
            {
                for (int j = 0; j < troopStackCount; j++)
                {
                    if (j >= troopsStack.Length) continue;
                    Troop[] troopRow = troopsStack[j];
                    for (int i = 0; i < troppStackLengths[j]; i++)
                    {
                        if (i >= troopRow.Length) break;
                        Troop leadTroop = troopRow[i];
                        if (leadTroop != null && leadTroop.hp > 0 && WorldStats.IsInScreenOval(heroPosition, damageRange * 2, leadTroop.GetScreenPosition()))
                        {
                            leadTroop.ReceiveDamages(dealtDamage, true);
                        }
                    }
                }
                return false;
            });
        yield return null;
    }
    void OnDestroy()
    {
        // Drops the cached references when the component is destroyed.
        cachedMapManager = null;
        cachedHero = null;
    }
}
