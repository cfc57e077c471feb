/*
 * Gives troops within an oval around the hero's cast-time position a one-shot BloodRage effect
 * with an attack speed bonus, a level-based damage bonus and a fixed duration in frames. Start
 * precomputes these values from stats, and Execute scans the area once, with no later refresh.
 */
using System.Collections;
using UnityEngine;
using DalviVan.SecureTypes;
using SOLNOZO.Model;

public class BloodRageBehaviour : SpecialAttackBehaviour
{
    /// <summary>
    /// Indices into stats; the damage bonus polynomial starts at slot 3.
    /// </summary>
    private const int EFFECT_RANGE = 0;
    private const int EFFECT_DURATION = 1;
    private const int ATTACK_SPEED_BONUS = 2;
    private const int DAMAGE_BONUS_POLYNOMIAL_FIRST_ARGUMENT = 3;

    /// <summary>
    /// Held as SecureFloat and cast back to float wherever they are used.
    /// </summary>
    private SecureFloat effectRange;
    private int effectDurationInFrames;
    private SecureFloat attackSpeedBonus;
    private double[] damageBonusPolynomial;

    public BloodRageBehaviour() : base(5, true) {  }

    public void Start()
    {
        base.Start();
        // The stat range is doubled, then used rounded for the target search and unrounded for the
        // oval.
        effectRange = (SecureFloat)((float)stats.GetValue(EFFECT_RANGE) * 2f);
        effectDurationInFrames = Mathf.RoundToInt((float)stats.GetValue(EFFECT_DURATION) * SOLNOZO.Model.WorldStats.FRAME_NUMBER_FOR_1000MS);
        attackSpeedBonus = (SecureFloat)(float)stats.GetValue(ATTACK_SPEED_BONUS);
        damageBonusPolynomial = GetTrailingPolynomial(DAMAGE_BONUS_POLYNOMIAL_FIRST_ARGUMENT);
    }

    public override IEnumerator Execute(AttackMapManager mapManager, TroopAttackBehaviour hero)
    {
        Hero heroTroop = hero.troop as Hero;
        // The position is captured once, so only troops near the hero at cast time are affected.
        Vector3 heroPosition = hero.troop.GetScreenPosition();
        // The end frame is the current frame plus the duration. Only the speed and damage fields
        // are read below, and Activate is given effectDurationInFrames itself.
        BloodRage bloodRageData = new BloodRage(
            (float)attackSpeedBonus,
            (float)MathUtilities.Horner(damageBonusPolynomial, GetLevel(heroTroop)),
            GameManager.GetBattleContext().frameNumber + effectDurationInFrames);

        GameManager.GetBattleContext().DetermineTarget(
            Mathf.RoundToInt((float)effectRange),
            heroTroop.GetMapPosition(),
            false,
            delegate (Troop[][] troopsStack, int[] troppStackLengths, int troopStackCount)
            {
                // Skips indices beyond the real arrays even if the reported counts are larger.
                for (int i = 0; i < troopStackCount; i++)
                {
                    if (i < troopsStack.Length)
                    {
                        Troop[] troopStack = troopsStack[i];

                        for (int j = 0; j < troppStackLengths[i]; j++)
                        {
                            if (j >= troopStack.Length)
                                break;

                            Troop affectedTroop = troopStack[j];

                            if (affectedTroop != null &&
                                WorldStats.IsInScreenOval(heroPosition, (float)effectRange, affectedTroop.GetScreenPosition()))
                            {
                                // Each troop inside the oval receives {attack speed bonus, damage
                                // bonus, duration in frames}.
                                affectedTroop.Effects.Activate(
                                    TroopEffectType.BloodRage,
                                    GameManager.GetBattleContext().frameNumber,
                                    new float[] { bloodRageData.attackSpeedBonus, bloodRageData.damageBonus, effectDurationInFrames });
                            }
                        }
                    }
                }

                return false;
            });

        yield return null;
    }
}
