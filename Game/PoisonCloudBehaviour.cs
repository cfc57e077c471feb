/*
 * Creates a poison cloud that follows a hero for a configured time. Start reads the stat slots,
 * converts durations in seconds into frame counts, and builds the damage polynomial from the
 * trailing slots. Execute starts four coroutines that run side by side, then returns after one
 * frame. ApplyEffects ticks once per refresh interval: on each tick it shields troops in range,
 * poisons buildings in range and poisons enemy troops in range. The other three coroutines move
 * the cloud and fade its sprites. The effect loops end early if the hero dies or the battle
 * finishes, but the last fade-out of the rotating clouds stops only when the battle ends.
 */
using SOLNOZO.Model;
using UnityEngine;
using System.Collections;
using DalviVan.SecureTypes;

public class PoisonCloudBehaviour : SpecialAttackBehaviour
{
    /// <summary>
    /// Stat slot indices. Slot 8 is the first coefficient of the damage polynomial, which runs to
    /// the end of the stats.
    /// </summary>
    private const int EFFECT_RANGE = 0;
    private const int EFFECT_DURATION = 1;
    private const int AFFECTS_WALLS = 2;
    private const int PROTECTION_DURATION = 3;
    private const int PROTECTION_VALUE = 4;
    private const int POISON_DURATION = 5;
    private const int POISON_SHOOTING_SPEED_MODIFIER = 6;
    private const int POISON_TROOP_DAMAGE_MODIFIER = 7;
    private const int POISON_DAMAGE_POLYNOMIAL_FIRST_ARGUMENT = 8;

    private SecureFloat m_effectRange;
    private SecureInt m_effectDurationInFrames;
    private bool m_affectsWalls;
    private SecureInt m_protectionDurationInFrames;
    private float m_protectionValue;
    private SecureInt m_poisonDurationInFrames;
    private SecureFloat m_poisonShootingSpeedModifier;
    private SecureFloat m_poisonTroopDamageModifier;
    private double[] m_poisonDamagePolynomial;

    [SerializeField]
    private GameObject m_firstCloud;
    [SerializeField]
    private GameObject[] m_rotatingClouds;
    [SerializeField]
    private GameObject m_sparklesContainer;

    /// <summary>
    /// Effects are reapplied once per second of battle frames.
    /// </summary>
    private int m_refreshIntervalInFrames = WorldStats.FRAME_NUMBER_FOR_1000MS;

    public PoisonCloudBehaviour() : base(14, true)
    {
    }

    public void Start()
    {
        base.Start();

        m_effectRange = (float)stats.GetValue(EFFECT_RANGE);
        // Seconds become whole frames. For example, if FRAME_NUMBER_FOR_1000MS were 20, 4.5 s
        // would become 90 frames.
        m_effectDurationInFrames = Mathf.RoundToInt((float)stats.GetValue(EFFECT_DURATION) * WorldStats.FRAME_NUMBER_FOR_1000MS);
        // Only a stored value of exactly 1 turns this flag on.
        m_affectsWalls = (int)stats.GetValue(AFFECTS_WALLS) == 1;
        m_protectionDurationInFrames = Mathf.RoundToInt((float)stats.GetValue(PROTECTION_DURATION) * WorldStats.FRAME_NUMBER_FOR_1000MS);
        m_protectionValue = (float)stats.GetValue(PROTECTION_VALUE);
        m_poisonDurationInFrames = Mathf.RoundToInt((float)stats.GetValue(POISON_DURATION) * WorldStats.FRAME_NUMBER_FOR_1000MS);
        m_poisonShootingSpeedModifier = (float)stats.GetValue(POISON_SHOOTING_SPEED_MODIFIER);
        m_poisonTroopDamageModifier = (float)stats.GetValue(POISON_TROOP_DAMAGE_MODIFIER);
        m_poisonDamagePolynomial = GetTrailingPolynomial(POISON_DAMAGE_POLYNOMIAL_FIRST_ARGUMENT);
    }

    public override IEnumerator Execute(AttackMapManager mapManager, TroopAttackBehaviour hero)
    {
        Hero heroTroop = hero.troop as Hero;
        // The four coroutines are independent and do not wait for each other. Execute yields once,
        // so its caller resumes on the next frame while they keep running.
        this.StartSecureCoroutine(ApplyEffects(mapManager, heroTroop));
        this.StartSecureCoroutine(AnimateMovement(heroTroop));
        this.StartSecureCoroutine(AnimateFirstCloud(heroTroop));
        this.StartSecureCoroutine(AnimateRotatingClouds(heroTroop));
        yield return null;
    }

    private IEnumerator ApplyEffects(AttackMapManager mapManager, Hero heroTroop)
    {
        int durationLeft = m_effectDurationInFrames;
        // Damage is fixed from the hero level when the cast starts. The troop share is truncated,
        // so 45 × 0.5 = 22.5 becomes 22.
        int damagePerTick = Mathf.RoundToInt((float)MathUtilities.Horner(m_poisonDamagePolynomial, GetLevel(heroTroop)));
        int troopDamagePerTick = (int)(damagePerTick * m_poisonTroopDamageModifier);
        // Ticking stops as soon as the hero dies, the duration runs out, or the battle ends or no
        // longer exists.
        while (heroTroop != null && heroTroop.IsAlive() && durationLeft > 0 && GameManager.GetBattleContext() != null && !GameManager.GetBattleContext().isBattleFinished())
        {
            // The centre is read again on every tick, so the area follows the moving hero.
            Vector3 effectCenterPosition = heroTroop.GetScreenPosition();
            Vector2 attackMapPos = WorldStats.ScreenToMapVector(effectCenterPosition);
            // The current battle frame is passed to each effect as its start frame.
            int frameNumber = GameManager.GetBattleContext().frameNumber;
            ApplyProtection(heroTroop, effectCenterPosition, frameNumber);
            ApplyBuildingPoison(mapManager, attackMapPos, frameNumber, damagePerTick);
            ApplyTroopPoison(attackMapPos, effectCenterPosition, frameNumber, troopDamagePerTick);
            // Waits refresh-interval fixed steps between ticks. A duration of 90 frames with an
            // interval of 20 ticks with 90, 70, 50, 30 and 10 frames left, so there are 5 ticks.
            // The last tick still applies full-length effects.
            for (int i = 0; i < m_refreshIntervalInFrames; i++)
            {
                yield return new WaitForFixedUpdate();
            }
            durationLeft -= m_refreshIntervalInFrames;
        }
    }

    /// <summary>
    /// Gives the radiation-protection effect to troops found by the target search (the false flag)
    /// whose screen position lies inside the oval of diameter 2 × range around the cloud. The
    /// search uses the hero's map cell, and the oval uses the screen position.
    /// </summary>
    private void ApplyProtection(Hero heroTroop, Vector3 effectCenterPosition, int frameNumber)
    {
        GameManager.GetBattleContext().DetermineTarget(Mathf.RoundToInt(m_effectRange * 2), heroTroop.GetMapPosition(), false,
                delegate (Troop[][] troopsStack, int[] troppStackLengths, int troopStackCount)
				{
                    for (int i = 0; i < troopStackCount; i++)
                    {
                        if (i < troopsStack.Length)
                        {
                            Troop[] troops = troopsStack[i];
                            for (int j = 0; j < troppStackLengths[i]; j++)
                            {
                                if (j >= troops.Length)
                                {
                                    break;
                                }
                                Troop targetTroop = troops[j];
                                if (targetTroop != null && targetTroop.hp > 0 && WorldStats.IsInScreenOval(effectCenterPosition, m_effectRange * 2f, targetTroop.GetScreenPosition()))
                                {
                                    // Each tick activates the effect again for the protection
                                    // duration, starting at the current frame, so troops that stay
                                    // inside keep being covered.
                                    targetTroop.Effects.Activate(TroopEffectType.RadiationProtection, frameNumber, m_protectionDurationInFrames);
                                }
                            }
                        }
                    }
                    return false;
                }
            );
    }

    private void ApplyBuildingPoison(AttackMapManager mapManager, Vector2 attackMapPos, int frameNumber, int damagePerTick)
    {
        // Buildings come from the defender's full map cache, and only those within m_effectRange
        // of the cloud's map position are visited.
        Building[,] buildings = GameManager.GetBattleContext().Defender.GetFullMapCache();
        ExecuteOnBuidlingsInRange(buildings, attackMapPos, m_effectRange, building =>
        {
            // Buildings without an effect manager cannot hold the poison effect, so they are
            // skipped.
            if (building.HasEffectManager())
            {
                // Buildings take the full damage per tick together with the shooting-speed
                // modifier.
                building.Effects.Activate(BuildingEffectType.PoisonCloud, frameNumber, m_poisonDurationInFrames, damagePerTick, m_poisonShootingSpeedModifier);
            }
        });
    }

    private void ApplyTroopPoison(Vector2 attackMapPos, Vector3 effectCenterPosition, int frameNumber, int troopDamagePerTick)
    {
        // The search centre is the cloud's map position rounded to a cell, so (10.6, 3.2) becomes
        // (11, 3). The true flag picks a different set of troops from the protection search.
        GameManager.GetBattleContext().DetermineTarget(Mathf.RoundToInt(m_effectRange * 2), new Point(Mathf.RoundToInt(attackMapPos.x), Mathf.RoundToInt(attackMapPos.y)), true,
                delegate (Troop[][] troopsStack, int[] troppStackLengths, int troopStackCount)
                {
                    for (int i = 0; i < troopStackCount; i++)
                    {
                        if (i < troopsStack.Length)
                        {
                            Troop[] troops = troopsStack[i];
                            for (int j = 0; j < troppStackLengths[i]; j++)
                            {
                                if (j >= troops.Length)
                                {
                                    break;
                                }
                                Troop targetTroop = troops[j];
                                if (targetTroop != null && targetTroop.hp > 0 && WorldStats.IsInScreenOval(effectCenterPosition, m_effectRange * 2f, targetTroop.GetScreenPosition()))
                                {
                                    // Troops take the reduced troop damage but the same
                                    // shooting-speed modifier as buildings.
                                    targetTroop.Effects.Activate(TroopEffectType.PoisonCloud, frameNumber, m_poisonDurationInFrames, troopDamagePerTick, (float)m_poisonShootingSpeedModifier);
                                }
                            }
                        }
                    }
                    return false;
                }
            );
    }

    private IEnumerator AnimateMovement(Hero hero)
    {
        // The cloud first snaps to the hero, then each frame moves 10% of the remaining distance,
        // so it trails slightly behind a moving hero. This runs for the effect duration plus 2 s.
        transform.localPosition = hero.screenPosition;
        float durationTotal = (float)stats.GetValue(EFFECT_DURATION) + 2f;
        float time = 0f;
        BattleContext m_cachedBattleContext = GameManager.GetBattleContext();
        while (hero != null && hero.IsAlive() && time < durationTotal && m_cachedBattleContext != null && !m_cachedBattleContext.isBattleFinished())
        {
            transform.localPosition = Vector3.Lerp(transform.localPosition, hero.screenPosition, 0.1f);
            time += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        yield return null;
    }

    private IEnumerator AnimateFirstCloud(Hero hero)
    {
        // Rotation and scale are reset because the previous cast leaves the cloud shrunk to almost
        // nothing.
        m_firstCloud.transform.localRotation = Quaternion.identity;
        m_firstCloud.transform.localScale = Vector3.one;
        m_firstCloud.SetActive(true);
        float durationTotal = 1.5f;
        float time = 0f;
        BattleContext m_cachedBattleContext = GameManager.GetBattleContext();
        while (hero != null && hero.IsAlive() && time < durationTotal && m_cachedBattleContext != null && !m_cachedBattleContext.isBattleFinished())
        {
            // Scale falls off quadratically: 1 at 0 s, 0.75 at 0.75 s and 0 at 1.5 s. The cloud
            // also spins 360° per second.
            float scaleFactor = 1f - (time / durationTotal) * (time / durationTotal);
            m_firstCloud.transform.localEulerAngles = new Vector3(0, 0, time * 360);
            m_firstCloud.transform.localScale = new Vector3(scaleFactor, scaleFactor, 1f);
            time += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        m_firstCloud.SetActive(false);
        yield return null;
    }

    private IEnumerator AnimateRotatingClouds(Hero hero)
    {
        // First pass counts the sprites so the flat arrays can be sized. Passing true includes
        // inactive children, which matters because the clouds are switched on only later.
        int spritesCount = 0;
        BattleContext m_cachedBattleContext = GameManager.GetBattleContext();
        for (int i = 0; i < m_rotatingClouds.Length; i++)
        {
            spritesCount += m_rotatingClouds[i].transform.GetComponentsInChildren<PackedSprite>(true).Length;
        }
        PackedSprite[] sprites = new PackedSprite[spritesCount];
        Color[] colors = new Color[spritesCount];
        float[] alphas = new float[spritesCount];
        int currentLength = 0;
        for (int i = 0; i < m_rotatingClouds.Length; i++)
        {
            // Second pass copies each cloud's sprites one after another into the shared array.
            // currentLength is the write offset.
            spritesCount = m_rotatingClouds[i].transform.GetComponentsInChildren<PackedSprite>(true).Length;
            System.Array.Copy(m_rotatingClouds[i].transform.GetComponentsInChildren<PackedSprite>(true), 0, sprites, currentLength, spritesCount);
            currentLength += spritesCount;
        }
        for (int i = 0; i < sprites.Length; i++)
        {
            // The original alpha is saved before the sprite is set to zero alpha. This stops the
            // clouds flashing at full opacity when they are activated.
            colors[i] = sprites[i].Color;
            alphas[i] = colors[i].a;
            colors[i].a = 0;
            sprites[i].SetColor(colors[i]);
        }
        for (int i = 0; i < m_rotatingClouds.Length; i++)
        {
            m_rotatingClouds[i].SetActive(true);
        }
        m_sparklesContainer.SetActive(true);
        float durationTotal = 1;
        float time = 0f;
        // Fade-in over 1 s: each sprite's alpha rises linearly from 0 to its saved value.
        while (hero != null && hero.IsAlive() && time < durationTotal && m_cachedBattleContext != null && !m_cachedBattleContext.isBattleFinished())
        {
            float alphaPercent = time / durationTotal;
            for (int i = 0; i < sprites.Length; i++)
            {
                colors[i].a = alphas[i] * alphaPercent;
                sprites[i].SetColor(colors[i]);
            }
            time += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        // Holds for the effect duration minus 1 s. With a 5 s effect, the 1 s fade-in, 4 s hold
        // and 1 s fade-out total 6 s.
        durationTotal = (float)stats.GetValue(EFFECT_DURATION) - 1;
        time = 0f;
        while (hero != null && hero.IsAlive() && time < durationTotal && m_cachedBattleContext != null && !m_cachedBattleContext.isBattleFinished())
        {
            time += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        m_sparklesContainer.SetActive(false);
        durationTotal = 1;
        time = 0f;
        // The fade-out does not check whether the hero is alive, so the clouds still fade away
        // after the hero dies.
        while (time < durationTotal && m_cachedBattleContext != null && !m_cachedBattleContext.isBattleFinished())
        {
            float alphaPercent = 1f - time / durationTotal;
            for (int i = 0; i < sprites.Length; i++)
            {
                colors[i].a = alphas[i] * alphaPercent;
                sprites[i].SetColor(colors[i]);
            }
            time += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        for (int i = 0; i < m_rotatingClouds.Length; i++)
        {
            m_rotatingClouds[i].SetActive(false);
        }
        // Saved alphas are restored after deactivation because the next cast reads each sprite's
        // current colour as its original.
        for (int i = 0; i < sprites.Length; i++)
        {
            colors[i].a = alphas[i];
            sprites[i].SetColor(colors[i]);
        }
        yield return null;
    }
}
