/*
 * Gives the hero a timed Reflection effect and plays its shield visuals. The strength grows with
 * the hero's level: two polynomials are read from the base stats in Start and evaluated with
 * Horner in Execute. Start must run before Execute, because until then both coefficient arrays are
 * null. Execute activates the effect and then starts three kinds of coroutine that run on their
 * own: one keeps this object on the hero, one scales the shield holder in and out with an elastic
 * curve, and one per shield moves it around an ellipse. Each animation loop stops early if the
 * hero dies or the battle ends.
 */
using System.Collections;
using DalviVan.SecureTypes;
using SOLNOZO.Model;
using UnityEngine;

public class ReflectionBehaviour : SpecialAttackBehaviour
{
    /// <summary>
    /// Index pairs passed to GetPolynomial: the duration polynomial uses arguments 0 and 1, the
    /// reflected-damage polynomial uses 2 and 3.
    /// </summary>
    private const int EFFECT_DURATION_POLYNOMIAL_FIRST_ARGUMENT = 0;
    private const int EFFECT_DURATION_POLYNOMIAL_LAST_ARGUMENT = 1;
    private const int REFLECTED_DAMAGE_POLYNOMIAL_FIRST_ARGUMENT = 2;
    private const int REFLECTED_DAMAGE_POLYNOMIAL_LAST_ARGUMENT = 3;
    /// <summary>
    /// Each Execute call overwrites this value; it is the duration in frames handed to the effect.
    /// </summary>
    private SecureInt m_effectDurationInFrames;
    private SecureFloat m_reflectedDamageMultiplier;
    private double[] m_effectDurationPolynomial;
    private double[] m_reflectedDamagePolynomial;
    [SerializeField] private GameObject m_shieldsHolder;
    [SerializeField] private GameObject[] m_shields;
    /// <summary>
    /// Scales time in AnimateShield. The orbit angle advances by PI times the scaled time, so at
    /// 0.8 one full turn takes 2 / 0.8 = 2.5 seconds.
    /// </summary>
    [SerializeField] private float m_animSpeed = 0.8f;
    /// <summary>
    /// Fraction of the remaining gap to the hero that is closed on each rendered frame, so how fast
    /// this object follows depends on frame rate.
    /// </summary>
    [SerializeField] private float m_lerpFactor = 0.3f;

    public ReflectionBehaviour() : base(18, true)
    {

    }

    public void Start()
    {
        base.Start();
        m_effectDurationPolynomial = base.GetPolynomial(EFFECT_DURATION_POLYNOMIAL_FIRST_ARGUMENT, EFFECT_DURATION_POLYNOMIAL_LAST_ARGUMENT);
        m_reflectedDamagePolynomial = base.GetPolynomial(REFLECTED_DAMAGE_POLYNOMIAL_FIRST_ARGUMENT, REFLECTED_DAMAGE_POLYNOMIAL_LAST_ARGUMENT);
    }

    public override IEnumerator Execute(AttackMapManager mapManager, TroopAttackBehaviour hero)
    {
        Hero heroTroop = hero.troop as Hero;
        float duration = 0.0f;
        if (heroTroop != null && heroTroop.IsAlive() 
            && GameManager.GetBattleContext() != null && !GameManager.GetBattleContext().isBattleFinished())
        {
            // The polynomial gives seconds, which are turned into simulation frames. For example,
            // at 30 frames per 1000 ms, 2.5 s becomes 75 frames.
            duration = (float)MathUtilities.Horner(m_effectDurationPolynomial, base.GetLevel(heroTroop));
            m_effectDurationInFrames = Mathf.RoundToInt(duration * WorldStats.FRAME_NUMBER_FOR_1000MS);
            // The polynomial gives a percentage, so a result of 25 becomes 0.25.
            float reflected = (float)MathUtilities.Horner(m_reflectedDamagePolynomial, base.GetLevel(heroTroop)) / 100.0f;
            int frameNumber = GameManager.GetBattleContext().frameNumber;
            // The effect is given the current battle frame as its start, and a two-value array
            // holding the frame count and the reflected fraction.
            heroTroop.Effects.Activate(TroopEffectType.Reflection, frameNumber, new float[ 2 ]{ m_effectDurationInFrames, reflected });
        }

        // Even when the effect was not activated and duration is 0, the visuals still start, and
        // the follow animation lasts 2 seconds longer than the shields.
        this.StartSecureCoroutine(AnimateMovement(heroTroop, duration + 2));
        this.StartSecureCoroutine(AnimateBump(heroTroop, duration));
        for (int i = 0; i < m_shields.Length; ++i)
        {
            // Spaces the shields evenly around the orbit. With 3 shields the phase offsets are 0,
            // 2PI/3 and 4PI/3.
            this.StartSecureCoroutine(AnimateShield(heroTroop, m_shields[ i ], duration, 2 * Mathf.PI * i / m_shields.Length));
        }
        // Execute ends after one frame and leaves the started coroutines running.
        yield return null;
    }

    private IEnumerator AnimateMovement(Hero hero, float duration)
    {
        Vector3 to = hero.screenPosition;
        if (hero.IsFlying())
        {
            to.y += 70;
        }
        float time = 0.0f;
        // Snaps to the hero first, so the lerp below starts from the right place and doesn't slide
        // in from an old position.
        transform.localPosition = to;
        // The battle context is fetched once, and every iteration checks that same object.
        BattleContext m_cachedBattleContext = GameManager.GetBattleContext();
        while (hero != null && hero.IsAlive() 
            && time < duration && m_cachedBattleContext != null && !m_cachedBattleContext.isBattleFinished())
        {
            to = hero.screenPosition;
            if (hero.IsFlying())
            {
                to.y += 70;
            }
            transform.localPosition = Vector3.Lerp(transform.localPosition, to, m_lerpFactor);
            // Visual time comes from Time.deltaTime, while the effect itself was given a fixed
            // frame count.
            time += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        yield return null;
    }

    /// <summary>
    /// Elastic ease-out over value in [0,1], clamped at both ends. Because tempP starts at 0, the
    /// first branch sets the amplitude to end - start and s to 0.075, a quarter of the 0.3 period.
    /// For 0..1 at value 0.15 the sine term is 1 and 2^-1.5 ≈ 0.354, so the result overshoots to
    /// about 1.35 before settling to 1.
    /// </summary>
    public static float EaseOutElastic (float start, float end, float value)
    {
        end -= start;
        float tempA = 0.3f;
        float s;
        float tempP = 0;
        if (value <= 0.0f) {
            return start;
        }
        
        if (value >= 1.0f) {
            return start + end;
        }

        if (tempP == 0.0f || tempP < Mathf.Abs(end)){
            tempP = end;
            s = tempA*0.25f;
        } else {
            s = tempA / (2*Mathf.PI) * Mathf.Asin (end/tempP);
        }

        return (tempP*Mathf.Pow(2,-10*value) * Mathf.Sin( (value-s)*(2*Mathf.PI)/tempA) + end + start);
    }

    /// <summary>
    /// Runs three phases: a 0.7 s elastic grow, a hold until time reaches duration - 0.7, and a 0.7
    /// s shrink, after which the holder is hidden. time is not reset after the grow, so the whole
    /// run lasts about duration, or 1.4 s when duration is below 1.4 (including 0).
    /// </summary>
    private IEnumerator AnimateBump(Hero hero, float duration)
    {
        if (m_shieldsHolder == null)
        {
            yield break;
        }

        // Resets rotation and scale, because an earlier run may have stopped partway through its
        // shrink.
        m_shieldsHolder.transform.localRotation = Quaternion.identity;
        m_shieldsHolder.transform.localScale = Vector3.one;
        m_shieldsHolder.SetActive(true);
        float time = 0.0f;
        BattleContext m_cachedBattleContext = GameManager.GetBattleContext();
        while (hero != null && hero.IsAlive() 
            && time < 0.7f && m_cachedBattleContext != null && !m_cachedBattleContext.isBattleFinished())
        {
            float s = EaseOutElastic(0.0f, 1.0f, time / 0.7f);
            m_shieldsHolder.transform.localScale = new Vector3(s, s, 0.6f);
            time += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        while (hero != null && hero.IsAlive() 
            && time < duration - 0.7f && m_cachedBattleContext != null && !m_cachedBattleContext.isBattleFinished())
        {
            time += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        time = 0.0f;
        while (hero != null && hero.IsAlive() 
            && time < 0.7f && m_cachedBattleContext != null && !m_cachedBattleContext.isBattleFinished())
        {
            // Feeds 1 - t into the same curve, so the shrink plays the grow backwards, wobble
            // included.
            float s = EaseOutElastic(0.0f, 1.0f, 1 - (time / 0.7f));
            m_shieldsHolder.transform.localScale = new Vector3(s, s, 0.6f);
            time += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        // Reached even if a loop ended early because the hero died or the battle finished, so the
        // holder is always hidden afterwards.
        m_shieldsHolder.SetActive(false);
        yield return null;
    }

    /// <summary>
    /// Moves one shield around an ellipse with angle PI*scaledTime + offset. x = 45 sin, and y runs
    /// from 0 to 20. z flips between -1 and +1 where the angle crosses PI/2 + kPI, the points where
    /// x reaches ±45. On the -1 half the width is multiplied by 1.2, on the +1 half by 0.8. The
    /// width drops to 0 at the sides, where cos is 0, and height follows width within 0.6..1.0.
    /// </summary>
    private IEnumerator AnimateShield(Hero hero, GameObject shield, float duration, float offset)
    {
        if (shield == null)
        {
            yield break;
        }
        shield.transform.localPosition = Vector3.zero;
        shield.transform.localScale = Vector3.one;
        shield.SetActive(true);
        float time = 0.0f;
        BattleContext m_cachedBattleContext = GameManager.GetBattleContext();
        while (hero != null && hero.IsAlive() 
            && time < duration && m_cachedBattleContext != null && !m_cachedBattleContext.isBattleFinished())
        {
            float scaledTime = time * m_animSpeed;
            float posX = (float)Mathf.Sin(Mathf.PI * scaledTime + offset) * 45.0f;
            float posY = (float)Mathf.Cos(Mathf.PI * scaledTime + offset) * -10.0f + 10.0f;
            // The parity of the integer part of angle/PI + 0.5 picks the half of the orbit. For
            // angles from -PI/2 to PI/2 it is 0, which is even, so z is -1.
            float posZ = (((int)(scaledTime + 0.5f + offset / Mathf.PI)) % 2 != 0) ? 1 : -1;
            float scaleX = (float)Mathf.Abs(Mathf.Cos(Mathf.PI * scaledTime + offset)) * (1.0f - posZ * 0.2f);
            float scaleY = 0.6f + scaleX * 0.4f;
            shield.transform.localPosition = new Vector3(posX, posY, posZ);
            shield.transform.localScale = new Vector3(scaleX, scaleY, 1.0f);
            time += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        shield.SetActive(false);
        yield return null;
    }
}
