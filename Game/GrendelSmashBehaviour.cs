/*
 * Has the hero grab a metal ball, spin, and roll it toward its target, setting off a line of
 * evenly spaced explosions. Start converts the map-unit distances from the stats into screen
 * lengths and hides the ball and flames. Execute places the explosions along the hero-to-target
 * direction and, every 200 ms, damages buildings and troops around the next one. Separate
 * coroutines animate the ball and the flames on the shared m_metalBall and m_flameTrail objects.
 * When RollBallAnimation hides the ball, FlameTrailAnimation's loop ends.
 */
using System.Collections;
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;
using DalviVan.SecureTypes;

public class GrendelSmashBehaviour : SpecialAttackBehaviour
{
    /// <summary>
    /// Indices into the stats; the damage polynomial coefficients start at index 5 and run to the
    /// end.
    /// </summary>
    private const int FIRST_HIT_DISTANCE = 0;
    private const int TOTAL_HITS_DISTANCE = 1;
    private const int EXPLOSIONS_AMOUNT = 2;
    private const int EXPLOSION_RANGE = 3;
    private const int WALL_DAMAGE_MULTIPLIER = 4;
    private const int DAMAGE_POLYNOMIAL_FIRST_ARGUMENT = 5;

    [SerializeField]
    private GameObject m_metalBall;
    [SerializeField]
    private GameObject[] m_flameTrail;

    private SecureInt m_explosionsTotal;
    private SecureFloat m_distFromHero;
    private SecureFloat m_distBetweenExplosions;
    private SecureFloat m_explosionRange;
    private SecureFloat m_damageMultiplier;
    /// <summary>
    /// The flame lerp rate is applied per second through Time.deltaTime; the shake and jump are in
    /// local units, and the rotation is degrees per rendered frame.
    /// </summary>
    private float m_flameLerp = 17.0f;
    private float m_shakingRange = 5.0f;
    private float m_jumpRange = 50.0f;
    private Vector3 m_rotationVector = new Vector3(0.0f, 0.0f, 15.0f);
    private double[] m_damagePolynomial;


    public GrendelSmashBehaviour() : base((int)SpecialAttackStats.Id.GRENDEL_SMASH, false) { }

    public void Start()
    {
        // Base
        base.Start();
        //Add Parameters
        m_distFromHero =                   (WorldStats.MapToScreen((int)stats.GetValue(FIRST_HIT_DISTANCE), 0, 1) - WorldStats.MapToScreen(0, 0, 1)).magnitude;
        // Map distances become screen lengths by mapping (d, 0) and the origin and taking the
        // difference's magnitude. The total span is then split into (explosions - 1) gaps; a span
        // of 8 with 5 explosions gives gaps of 2 map units, expressed in screen length.
        m_distBetweenExplosions =         ((WorldStats.MapToScreen((int)stats.GetValue(TOTAL_HITS_DISTANCE), 0, 1) - WorldStats.MapToScreen(0, 0, 1)).magnitude) / ((float)stats.GetValue(EXPLOSIONS_AMOUNT) - 1);
        m_explosionsTotal =               (int)stats.GetValue(EXPLOSIONS_AMOUNT);
        m_explosionRange =                (float)stats.GetValue(EXPLOSION_RANGE);
        m_damageMultiplier =              (float)stats.GetValue(WALL_DAMAGE_MULTIPLIER);

        m_damagePolynomial =              GetTrailingPolynomial(DAMAGE_POLYNOMIAL_FIRST_ARGUMENT);

        m_metalBall.SetActive(false);
        FlameSetActive(false);
    }

    public override bool CanActivate(AttackMapManager mapManager, TroopAttackBehaviour hero)
    {
        return (base.CanActivate(mapManager, hero) && CheckForTarget(hero));
    }

    public override IEnumerator Execute(AttackMapManager mapManager, TroopAttackBehaviour hero)
    {
        // Stops at once for missing inputs or a dead hero, before any state or visuals change.
        if (mapManager == null || hero == null || hero.troop == null || hero.troop.IsAlive() == false)
            yield break;

        Vector3 heroPosition = hero.troop.GetScreenPosition();
        Building[,] fullMapCache = GameManager.GetBattleContext().Defender.GetFullMapCache();

        // Moves this object onto the hero, so the animation coroutines can use hero-relative local
        // positions.
        transform.localPosition = heroPosition;
        int basicDamage = Mathf.RoundToInt((float)MathUtilities.Horner(m_damagePolynomial, GetLevel(hero.troop as Hero)));

        // Unit direction from the hero to its target; every explosion lies on this line.
        Vector3 explosionDelta = hero.GetHeroTarget().GetScreenPosition() - heroPosition;
        explosionDelta.Normalize();

        Vector3 firstDelta = explosionDelta * (float)m_distFromHero;
        explosionDelta *= (float)m_distBetweenExplosions;

        Vector3 nextExplosionPos = heroPosition + firstDelta;
        // With 5 explosions the last one sits at the first position plus 4 gaps, and
        // RollBallAnimation rolls toward it.
        Vector3 finalExplosionPos = heroPosition + firstDelta + explosionDelta * (m_explosionsTotal - 1);

        // The impact prefab may be missing; its name is cached because the pool lookup uses it as
        // the key.
        GameObject explosionPrefab = mapManager.ExplosionPrefab[stats.GetImpactPrefabId()];
        string explosionPrefabName = string.Empty;
        if (explosionPrefab != null)
        {
            explosionPrefabName = explosionPrefab.name;
        }

        #region AnimatedStuffz

        MonoBehaviorExt.StartSecureCoroutine(this, GrabBallAnimation(heroPosition, 0.3f), null);

        MonoBehaviorExt.StartSecureCoroutine(this, FlameSpinAnimation(), null);
        // Three spin sounds, each after 500 ms of fixed frames, give about 1.5 s of spin before
        // the roll starts.
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < WorldStats.FRAME_NUMBER_FOR_500MS; j++)
                yield return new WaitForFixedUpdate();

            SoundManager.Instance.PlaySound(SoundManager.SOUND_SPECIAL_ATTACK_GRENDEL_SPIN);
        }

        // The roll moves 0.2 s per hit, matching the 200 ms wait per explosion in the loop below.
        MonoBehaviorExt.StartSecureCoroutine(this, RollBallAnimation(heroPosition, nextExplosionPos, finalExplosionPos, 0.2f), null);

        MonoBehaviorExt.StartSecureCoroutine(this, FlameTrailAnimation(), null);

        #endregion
        for (int i = 0; i < m_explosionsTotal; i++)
        {
            for (int j = 0; j < WorldStats.FRAME_NUMBER_FOR_200MS; j++)
                yield return new WaitForFixedUpdate();

            // Stops dealing damage once the battle is cancelled or finished, even with explosions
            // left.
            if (GameManager.GetBattleContext() != null && (GameManager.GetBattleContext().State == SOLNOZO.Model.BattleContext.BattleState.Canceled || GameManager.GetBattleContext().isBattleFinished()))
            {
                yield break;
            }
            // The screen shakes only on the first impact.
            if (i == 0)
            {
                mapManager.StartShakingScreen(1.0f);
            }

            SoundManager.Instance.PlaySound(SoundManager.SOUND_SPECIAL_ATTACK_GRENDEL_HIT);

            Vector2 explosionMapPos = WorldStats.ScreenToMapVector(nextExplosionPos);

            #region ExecuteOnBuidlingsInRangeDelegate
            // Non-walls take the full damage, while walls take damage × multiplier × clamp01(1 −
            // distance / range). With damage 100, multiplier 2, range 4 and the wall at distance
            // 1, that is 100 × 2 × 0.75 = 150. At or beyond the range it is 0.
            void giveDamageFunction(Building building)
            {
                if (building != null)
                {
                    int damage = basicDamage;
                    if (building.IsWall())
                    {
                        Vector2 position = new Vector2(building.GetMapPosition().X, building.GetMapPosition().Y);
                        float modifier = Mathf.Clamp01(1 - (((position - explosionMapPos).magnitude) / (float)m_explosionRange));
                        damage = (int)(basicDamage * (float)m_damageMultiplier * modifier);
                    }
                    building.ReceiveDamages(damage, true);
                }
            }
            #endregion
            ExecuteOnBuidlingsInRange(fullMapCache, explosionMapPos, (float)m_explosionRange, giveDamageFunction);

            #region DetermineTargetPredDelegate
            // Hits troops with hp above zero inside a screen oval of doubled range around this
            // explosion, with bounds checks on both stack arrays.
            bool giveDamageFunction2(Troop[][] troopsStack, int[] troppStackLengths, int troopStackCount)
            {
                for (int type = 0; type < troopStackCount; type++)
                {
                    if (type < troopsStack.Length && type < troppStackLengths.Length)
                    {
                        Troop[] troopPack = troopsStack[type];
                        for (int index = 0; index < troppStackLengths[type]; index++)
                        {
                            if (index >= troopPack.Length)
                                break;

                            Troop troop = troopPack[index];
                            if (troop != null && troop.hp > 0 && WorldStats.IsInScreenOval((Vector2)nextExplosionPos, (float)m_explosionRange * 2, troop.GetScreenPosition()))
                            {
                                troop.ReceiveDamages(basicDamage, true);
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

            // The doubled range is truncated to int, to match the oval size used by
            // giveDamageFunction2.
            GameManager.GetBattleContext().DetermineTarget((int)((float)m_explosionRange * 2), new Point((int)explosionMapPos.x, (int)explosionMapPos.y), true, giveDamageFunction2);

            if (explosionPrefab != null)
            {
                // The explosion visual is taken from the pool, parented to the map, and placed at
                // this impact.
                GameObject explosionObj = GameManager.Instance.resourceManager.GetObjectFromPool(explosionPrefabName, explosionPrefab, mapManager.transform);
                explosionObj.transform.localPosition = nextExplosionPos;
            }
            // Advances by one gap; the delegates above have already used this iteration's
            // position.
            nextExplosionPos += explosionDelta;
        }
    }
    /// <summary>
    /// Drops the ball from 200 units above its rest point at (30, 70) to that point, linearly over
    /// totalTime of frame time, then hides it.
    /// </summary>
    private IEnumerator GrabBallAnimation(Vector3 heroPosition, float totalTime)
    {
        Vector3 startPosition = new Vector3(0, 200, -1), finalPosition = new Vector3(30, 70, -0.01f);

        m_metalBall.transform.localPosition = finalPosition + startPosition;
        m_metalBall.SetActive(true);
        float time = 0;
        while (time < totalTime)
        {
            time += Time.deltaTime;
            m_metalBall.transform.localPosition = finalPosition + (1 - time / totalTime) * startPosition;
            yield return new WaitForEndOfFrame();
        }
        m_metalBall.SetActive(false);
    }
    /// <summary>
    /// Positions are taken relative to the hero by subtracting heroPosition. The ball first moves
    /// from the hand point (0, 60) to the first hit in one interval. It then travels linearly to
    /// the final hit over (explosions - 1) intervals. Its spin flips when the roll goes right.
    /// </summary>
    private IEnumerator RollBallAnimation(Vector3 heroPosition, Vector3 startPosition, Vector3 endPosition, float timeBetweenHits)
    {
        Vector3 firstHitPosition = startPosition - heroPosition;
        Vector3 finalPosition = endPosition - heroPosition;
        Vector3 positionDiff = new Vector3(0, 60, -0.01f);
        Vector3 rotationVector = m_rotationVector;
        if (finalPosition.x > 0)
        {
            rotationVector *= -1;
        }
        m_metalBall.transform.localPosition = positionDiff;
        m_metalBall.SetActive(true);
        float time = 0;
        float totalTime = timeBetweenHits;
        while (time < totalTime)
        {
            time += Time.deltaTime;
            m_metalBall.transform.localPosition = positionDiff * (1 - time / totalTime) + (time / totalTime) * firstHitPosition;

            m_metalBall.transform.Rotate(rotationVector);
            yield return new WaitForEndOfFrame();
        }
        time = 0;
        totalTime = timeBetweenHits * ((int)m_explosionsTotal - 1);
        while (time < totalTime)
        {
            time += Time.deltaTime;

            float shakeX = (UnityEngine.Random.value * m_shakingRange) - m_shakingRange / 2;
            float shakeY = (UnityEngine.Random.value * m_shakingRange) - m_shakingRange / 2;
            // time / totalTime × totalTime reduces to time, so each bounce arch lasts 1 /
            // (explosions - 1) seconds, 0.25 s for 5 explosions. The height is up to 50 and fades
            // linearly to zero by the end.
            float jumpY = Mathf.Abs(Mathf.Sin(time / totalTime * (totalTime) * ((int)m_explosionsTotal - 1) * Mathf.PI) * m_jumpRange);
            Vector3 shake = new Vector3(shakeX, shakeY, 0);
            Vector3 jump = new Vector3(0, jumpY, 0) * (1 - time / totalTime);
            m_metalBall.transform.localPosition = firstHitPosition + time / totalTime * (finalPosition - firstHitPosition) + shake + jump;

            m_metalBall.transform.Rotate(rotationVector);
            yield return new WaitForEndOfFrame();
        }
        // Hiding the ball is what ends FlameTrailAnimation's loop.
        FlameSetActive(false);
        m_metalBall.SetActive(false);
    }
    /// <summary>
    /// Starts the flames just behind the ball, then each frame pulls the first flame toward the
    /// ball and each later flame toward the one before it. This forms a trail that ends when the
    /// ball is hidden.
    /// </summary>
    private IEnumerator FlameTrailAnimation()
    {
        for (int i = 0; i < m_flameTrail.Length; i++)
        {
            m_flameTrail[i].transform.localPosition = m_metalBall.transform.localPosition - new Vector3(0, 0, 0.05f);
        }
        FlameSetActive(true);
        while (m_metalBall.activeSelf)
        {
            // The z offset keeps the first flame drawn 0.05 behind the ball.
            m_flameTrail[0].transform.localPosition = Vector3.Lerp(m_flameTrail[0].transform.localPosition, m_metalBall.transform.localPosition, Time.deltaTime * m_flameLerp) - new Vector3(0, 0, 0.05f);
            for (int i = 1; i < m_flameTrail.Length; i++)
            {
                m_flameTrail[i].transform.localPosition = Vector3.Lerp(m_flameTrail[i].transform.localPosition, m_flameTrail[i - 1].transform.localPosition, Time.deltaTime * m_flameLerp);
            }
            yield return new WaitForEndOfFrame();
        }
    }
    /// <summary>
    /// Stacks the flames above the hero and waits 500 ms, then pulses their scale for 0.8 s. The
    /// scale is sin(time·π)·2 + (time/0.8)²; at 0.4 s that is about 1.90 + 0.25 = 2.15. The scale
    /// is finally reset to 1.
    /// </summary>
    private IEnumerator FlameSpinAnimation()
    {
        Vector3 heroCenter = new Vector3(0, 40, 0.05f);
        Vector3 zDiff = new Vector3(0, 10, 0.01f);
        for (int i = 0; i < m_flameTrail.Length; i++)
        {
            m_flameTrail[i].transform.localPosition = heroCenter + zDiff * i;
        }
        for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_500MS; i++)
            yield return new WaitForFixedUpdate();
        FlameSetActive(true);
        float time = 0.0f;
        float totalTime = 0.8f;
        while (time < totalTime)
        {
            time += Time.deltaTime;
            float newScale = Mathf.Sin(time * Mathf.PI) * 2 + (time / totalTime) * (time / totalTime);
            Vector3 flameScale = new Vector3(newScale, newScale, newScale);
            for (int i = 0; i < m_flameTrail.Length; i++)
            {
                m_flameTrail[i].transform.localScale = flameScale;
            }
            yield return new WaitForEndOfFrame();
        }
        for (int i = 0; i < m_flameTrail.Length; i++)
        {
            m_flameTrail[i].transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Shows or hides every flame together, used at setup and when the roll ends.
    /// </summary>
    private void FlameSetActive(bool tf)
    {
        for (int i = 0; i < m_flameTrail.Length; i++)
        {
            m_flameTrail[i].SetActive(tf);
        }
    }
}
