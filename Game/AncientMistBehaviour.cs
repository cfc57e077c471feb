/*
 * Creates a hero-centred mist that repeatedly gives nearby troops an AncientMist effect with a
 * damage reduction and a damage bonus, and plays its visuals alongside. Execute starts two
 * coroutines. ApplyEffect re-scans the area once per refresh interval until the duration runs out.
 * AnimateMovement makes the visual follow the hero and starts AnimateMist, which fades the mist
 * in, pulses it, starts AnimateShadow, waits for the shadow to hide and then fades out. Every loop
 * stops early once the hero dies or the battle finishes, and Start must run first because it fills
 * the fields these coroutines read.
 */
using System.Collections;
using UnityEngine;
using DalviVan.SecureTypes;
using SOLNOZO.Model;

public class AncientMistBehaviour : SpecialAttackBehaviour
{
    /// <summary>
    /// Indices into stats. The reduction polynomial uses slots 2 to 5, and the bonus polynomial
    /// starts at slot 6.
    /// </summary>
    private const int EFFECT_RANGE = 0;
    private const int EFFECT_DURATION = 1;
    private const int DAMAGE_REDUCTION_POLYNOMIAL_FIRST_ARGUMENT = 2;
    private const int DAMAGE_REDUCTION_POLYNOMIAL_LAST_ARGUMENT = 5;
    private const int DAMAGE_BONUS_POLYNOMIAL_FIRST_ARGUMENT = 6;

    public GameObject mist;
    public GameObject cloud1;
    public GameObject cloud2;
    public GameObject cloud3;
    public GameObject shadow;
    /// <summary>
    /// Every mist and cloud alpha below is scaled by maxAlpha; shadowAlpha is used only for the
    /// shadow sprite's colour.
    /// </summary>
    public float maxAlpha = 0.5f;
    public float shadowAlpha = 1f;
    
    /// <summary>
    /// Doubled stat range. It is rounded to give the DetermineTarget radius and used unrounded as
    /// the size of the screen oval.
    /// </summary>
    private float effectRange;
    /// <summary>
    /// Stat duration in seconds times FRAME_NUMBER_FOR_1000MS, rounded; for example, 2.5 s becomes
    /// 2.5 × FRAME_NUMBER_FOR_1000MS frames.
    /// </summary>
    private int effectDurationInFrames;

    private double[] damageReductionPolynomial;
    private double[] damageBonusPolynomial;

    /// <summary>
    /// One second of fixed frames between area scans; each troop receives this value plus one as
    /// the first effect argument.
    /// </summary>
    private int refreshIntervalInFrames = SOLNOZO.Model.WorldStats.FRAME_NUMBER_FOR_1000MS;
    /// <summary>
    /// Length of one shadow cycle, twice the 2000 ms frame count; AnimateShadow shows at most one
    /// shadow per cycle.
    /// </summary>
    private int shadowIntervalInFrames = SOLNOZO.Model.WorldStats.FRAME_NUMBER_FOR_2000MS * 2;

    public AncientMistBehaviour() : base(8, true) { }

    /// <summary>
    /// Runs base.Start before reading stats, then precomputes range, duration and both polynomials
    /// for the coroutines.
    /// </summary>
    public void Start()
    {
        base.Start();
        effectRange = (float)stats.GetValue(EFFECT_RANGE) * 2f;
        effectDurationInFrames = Mathf.RoundToInt((float)stats.GetValue(EFFECT_DURATION) * SOLNOZO.Model.WorldStats.FRAME_NUMBER_FOR_1000MS);
        damageReductionPolynomial = GetPolynomial(DAMAGE_REDUCTION_POLYNOMIAL_FIRST_ARGUMENT, DAMAGE_REDUCTION_POLYNOMIAL_LAST_ARGUMENT);
        damageBonusPolynomial = GetTrailingPolynomial(DAMAGE_BONUS_POLYNOMIAL_FIRST_ARGUMENT);
    }

    /// <summary>
    /// Returns after one frame without waiting for the effect; the two coroutines run on their own
    /// afterwards.
    /// </summary>
    public override IEnumerator Execute(AttackMapManager mapManager, TroopAttackBehaviour hero)
    {
        Hero heroTroop = hero.troop as Hero;

        this.StartSecureCoroutine(ApplyEffect(mapManager, heroTroop), null);
        this.StartSecureCoroutine(AnimateMovement(heroTroop), null);

        yield return null;
    }

    private IEnumerator ApplyEffect(AttackMapManager mapManager, Hero heroTroop)
    {
        // Both values are polynomials in the hero's level, evaluated once, so they stay fixed for
        // the whole mist.
        float damageReduction = (float)MathUtilities.Horner(damageReductionPolynomial, GetLevel(heroTroop));
        float damageBonus = (float)MathUtilities.Horner(damageBonusPolynomial, GetLevel(heroTroop));

        int durationLeft = effectDurationInFrames;
        BattleContext battleContext = GameManager.GetBattleContext();
        Vector3 effectCenterPosition;

        while (heroTroop != null && heroTroop.IsAlive() && durationLeft > 0 && battleContext != null && !battleContext.isBattleFinished())
        {
            // The centre is re-read on every pass so the area follows the hero as it moves.
            effectCenterPosition = heroTroop.GetScreenPosition();

            // DetermineTarget gathers candidates by the rounded radius; the delegate then keeps
            // only troops inside the exact screen oval.
            battleContext.DetermineTarget(
                Mathf.RoundToInt(effectRange),
                heroTroop.GetMapPosition(),
                false,
                delegate (SOLNOZO.Model.Troop[][] troopsStack, int[] troppStackLengths, int troopStackCount)
                {
                    for (int i = 0; i < troopStackCount; i++)
                    {
                        // The stack count and per-stack lengths are checked against the real array
                        // sizes, so entries outside the arrays are skipped.
                        if (i < troopsStack.Length)
                        {
                            Troop[] troopStack = troopsStack[i];

                            for (int j = 0; j < troppStackLengths[i]; j++)
                            {
                                if (j >= troopStack.Length)
                                    break;

                                Troop affectedTroop = troopStack[j];

                                if (affectedTroop != null &&
                                    WorldStats.IsInScreenOval(effectCenterPosition, effectRange, affectedTroop.GetScreenPosition()))
                                {
                                    // Activated with the current frame number and the values
                                    // {interval + 1, reduction, bonus}.
                                    affectedTroop.Effects.Activate(
                                        TroopEffectType.AncientMist,
                                        battleContext.frameNumber,
                                        new float[] { refreshIntervalInFrames + 1, damageReduction, damageBonus });
                                }
                            }
                        }
                    }

                    return false;
                });

            // Waits one full interval of fixed steps before the next scan. A duration of 2.5
            // intervals gives scans at 2.5, 1.5 and 0.5 intervals left, which is three scans.
            for (int i = 0; i < refreshIntervalInFrames; i++)
            {
                yield return new WaitForFixedUpdate();
            }

            durationLeft -= refreshIntervalInFrames;
        }

        yield return null;
    }

    /// <summary>
    /// Snaps the visual to the hero and clears the cloud rotations. Each frame it moves 4% of the
    /// remaining distance toward the hero and sways the three clouds with sine amplitudes of 60, 45
    /// and 30 degrees.
    /// </summary>
    private IEnumerator AnimateMovement(SOLNOZO.Model.Hero heroTroop)
    {
        transform.localPosition = heroTroop.screenPosition;

        cloud1.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
        cloud2.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
        cloud3.transform.localEulerAngles = new Vector3(0f, 0f, 0f);

        this.StartSecureCoroutine(AnimateMist(heroTroop), null);

        // Stat duration plus 2 s covers AnimateMist's 1.6 s fade-in, its main phase of duration −
        // 1.6 s and its 1 s fade-out, leaving one second for the shadow wait.
        float durationTotal = (float)stats.GetValue(EFFECT_DURATION) + 2f;
        float time = 0f;
        BattleContext battleContext = GameManager.GetBattleContext();

        while (heroTroop != null && heroTroop.IsAlive() && time < durationTotal && battleContext != null && !battleContext.isBattleFinished())
        {
            transform.localPosition = Vector3.Lerp(transform.localPosition, heroTroop.screenPosition, 0.04f);
            // At time = durationTotal, cloud1 reaches 60 × sin(0.8π), about 35 degrees.
            cloud1.transform.localEulerAngles = new Vector3(0f, 0f, 60f * Mathf.Sin(time * Mathf.PI * 0.8f / durationTotal));
            cloud2.transform.localEulerAngles = new Vector3(0f, 0f, 45f * Mathf.Sin(time * Mathf.PI * 1.2f / durationTotal));
            cloud3.transform.localEulerAngles = new Vector3(0f, 0f, 30f * Mathf.Sin(time * Mathf.PI * 1.6f / durationTotal));

            time += Time.deltaTime;
            yield return null;
        }

        yield return null;
    }

    /// <summary>
    /// Starts every part at zero scale and zero alpha before activating them, so nothing pops in at
    /// full size.
    /// </summary>
    private IEnumerator AnimateMist(SOLNOZO.Model.Hero heroTroop)
    {
        PackedSprite mistSprite = mist.GetComponent<PackedSprite>();
        PackedSprite cloud1Sprite = cloud1.GetComponent<PackedSprite>();
        PackedSprite cloud2Sprite = cloud2.GetComponent<PackedSprite>();
        PackedSprite cloud3Sprite = cloud3.GetComponent<PackedSprite>();
        Color blendingColor = new Color(1f, 1f, 1f, 0f);
        Vector3 blendingScale = new Vector3(0f, 0f, 1f);

        mist.transform.localScale = blendingScale;
        cloud1.transform.localScale = blendingScale;
        cloud2.transform.localScale = blendingScale;
        cloud3.transform.localScale = blendingScale;

        mistSprite.Color = blendingColor;
        cloud1Sprite.Color = blendingColor;
        cloud2Sprite.Color = blendingColor;
        cloud3Sprite.Color = blendingColor;

        cloud1.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
        cloud2.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
        cloud3.transform.localEulerAngles = new Vector3(0f, 0f, 0f);

        mist.SetActive(true);
        cloud1.SetActive(true);
        cloud2.SetActive(true);
        cloud3.SetActive(true);

        BattleContext battleContext = GameManager.GetBattleContext();
        float time = 0f;

        // The fade-in does not check whether the hero is alive; it only stops if the battle ends.
        while (time < 1.6f && battleContext != null && !battleContext.isBattleFinished())
        {
            time += Time.deltaTime;
            // 2.56 is 1.6², so mist alpha rises quadratically and reaches maxAlpha at 1.6 s, while
            // its scale grows linearly to 1.1.
            blendingColor.a = Mathf.Clamp01(time * time / 2.56f) * maxAlpha;
            mistSprite.Color = blendingColor;
            blendingScale.x = Mathf.Clamp01(time / 1.6f) * 1.1f;
            blendingScale.y = Mathf.Clamp01(time / 1.6f) * 1.1f;
            mist.transform.localScale = blendingScale;

            // Clouds are staggered: cloud1 fades in over 0 to 1 s, cloud2 over 0.4 to 1.4 s and
            // cloud3 over 0.6 to 1.6 s. At 0.8 s, cloud2 is at 0.4 × maxAlpha.
            blendingColor.a = Mathf.Clamp01(time) * maxAlpha;
            cloud1Sprite.Color = blendingColor;
            blendingScale.x = Mathf.Clamp01(time) * 1.1f;
            blendingScale.y = Mathf.Clamp01(time) * 1.1f;
            cloud1.transform.localScale = blendingScale;

            blendingColor.a = Mathf.Clamp01(time - 0.4f) * maxAlpha;
            cloud2Sprite.Color = blendingColor;
            blendingScale.x = Mathf.Clamp01(time - 0.4f) * 1.1f;
            blendingScale.y = Mathf.Clamp01(time - 0.4f) * 1.1f;
            cloud2.transform.localScale = blendingScale;

            blendingColor.a = Mathf.Clamp01(time - 0.6f) * maxAlpha;
            cloud3Sprite.Color = blendingColor;
            blendingScale.x = Mathf.Clamp01(time - 0.6f) * 1.1f;
            blendingScale.y = Mathf.Clamp01(time - 0.6f) * 1.1f;
            cloud3.transform.localScale = blendingScale;

            yield return null;
        }

        // The shadow coroutine starts only after the fade-in ends.
        this.StartSecureCoroutine(AnimateShadow(heroTroop), null);

        // If the stat duration is 1.6 s or less, this phase is skipped.
        float durationTotal = (float)stats.GetValue(EFFECT_DURATION) - 1.6f;
        time = 0f;

        while (heroTroop != null && heroTroop.IsAlive() && time < durationTotal && battleContext != null && !battleContext.isBattleFinished())
        {
            // Both axes start at 1.1 (sin 0 = 0, cos 0 = 1), which matches the end of the fade-in.
            // X then swings between 0.9 and 1.3 and y between 0.7 and 1.1, while mist alpha stays
            // between 0.6 and 1.0 of maxAlpha.
            blendingScale.x = 1.1f + 0.2f * Mathf.Sin(time * Mathf.PI * 4 / durationTotal);
            blendingScale.y = 0.9f + 0.2f * Mathf.Cos(time * Mathf.PI * 6 / durationTotal);
            blendingColor.a = (0.8f + 0.2f * Mathf.Cos(time * Mathf.PI * 4 / durationTotal)) * maxAlpha;
            mistSprite.Color = blendingColor;
            mist.transform.localScale = blendingScale;

            // Cloud alphas range from 0.4 to 1.0 of maxAlpha and complete one, two and three
            // cycles over the phase.
            blendingColor.a = (0.7f + 0.3f * Mathf.Cos(time * Mathf.PI * 2 / durationTotal)) * maxAlpha;
            cloud1Sprite.Color = blendingColor;

            blendingColor.a = (0.7f + 0.3f * Mathf.Cos(time * Mathf.PI * 4 / durationTotal)) * maxAlpha;
            cloud2Sprite.Color = blendingColor;

            blendingColor.a = (0.7f + 0.3f * Mathf.Cos(time * Mathf.PI * 6 / durationTotal)) * maxAlpha;
            cloud3Sprite.Color = blendingColor;

            cloud1.transform.localEulerAngles = new Vector3(0f, 0f, 50f * Mathf.Sin(time * Mathf.PI * 0.8f / durationTotal));
            cloud2.transform.localEulerAngles = new Vector3(0f, 0f, 40f * Mathf.Sin(time * Mathf.PI * 1.0f / durationTotal));
            cloud3.transform.localEulerAngles = new Vector3(0f, 0f, 30f * Mathf.Sin(time * Mathf.PI * 1.2f / durationTotal));

            time += Time.deltaTime;
            yield return null;
        }

        // AnimateShadow hides the shadow when it finishes, which releases this wait so the
        // fade-out never overlaps a visible shadow.
        while (shadow.activeSelf)
        {
            yield return new WaitForFixedUpdate();
        }

        time = 0f;

        // Over 1 s, alpha drops as 1 − t² from maxAlpha while every part grows from 1.1 to 3.1.
        while (time < 1f)
        {
            time += Time.deltaTime;
            blendingColor.a = Mathf.Clamp01(1f - time * time) * maxAlpha;
            mistSprite.Color = blendingColor;
            cloud1Sprite.Color = blendingColor;
            cloud2Sprite.Color = blendingColor;
            cloud3Sprite.Color = blendingColor;

            blendingScale.x = Mathf.Clamp01(time * time) * 2f + 1.1f;
            blendingScale.y = Mathf.Clamp01(time * time) * 2f + 1.1f;
            mist.transform.localScale = blendingScale;
            cloud1.transform.localScale = blendingScale;
            cloud2.transform.localScale = blendingScale;
            cloud3.transform.localScale = blendingScale;

            yield return null;
        }

        mist.SetActive(false);
        cloud1.SetActive(false);
        cloud2.SetActive(false);
        cloud3.SetActive(false);

        yield return null;
    }

    /// <summary>
    /// Counts down from the effect frames minus two seconds, showing one randomly rotated shadow
    /// animation per cycle and hiding it when the animation ends.
    /// </summary>
    private IEnumerator AnimateShadow(SOLNOZO.Model.Hero heroTroop)
    {
        PackedSprite shadowSprite = shadow.GetComponent<PackedSprite>();
        Color blendingColor = new Color(1f, 1f, 1f, shadowAlpha);
        int durationLeft = effectDurationInFrames - SOLNOZO.Model.WorldStats.FRAME_NUMBER_FOR_2000MS;
        // Random.Range with ints excludes the upper bound, so the offset lies in 0 to interval −
        // 2.
        int appearanceFrame = Random.Range(0, shadowIntervalInFrames - 1);
        BattleContext battleContext = GameManager.GetBattleContext();

        shadowSprite.Color = blendingColor;
        while (heroTroop != null && heroTroop.IsAlive() && durationLeft > 0 && battleContext != null && !battleContext.isBattleFinished())
        {
            // The shadow fires whenever the countdown modulo the interval equals the offset. With
            // an interval of 100 and an offset of 37, it fires at 237, 137 and 37 frames left.
            if (durationLeft % shadowIntervalInFrames == appearanceFrame)
            {
                shadow.transform.localEulerAngles = new Vector3(0f, 0f, Random.Range(0, 359));
                shadow.SetActive(true);
                shadowSprite.PlayAnim(0);
            }
            if (shadow.activeSelf && !shadowSprite.IsAnimating())
            {
                shadow.SetActive(false);
            }

            yield return new WaitForFixedUpdate();
            durationLeft--;
        }

        // Lets a shadow that is still playing finish, then hides it; if the countdown starts at
        // zero or less, it is hidden at once.
        while (shadow.activeSelf && shadowSprite.IsAnimating())
        {
            yield return new WaitForFixedUpdate();
        }
        shadow.SetActive(false);

        yield return null;
    }
}
