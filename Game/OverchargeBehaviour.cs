/*
 * Deals a burst of damage to buildings and troops around a hero. Start turns two ranges of stat
 * slots into a damage polynomial and a radius polynomial, and pools the explosion prefab for the
 * configured impact id. Execute evaluates both polynomials at the hero's level and collects the
 * buildings in range straight away. It starts the shockwave, screen shake and sound, then waits
 * half of the 0.9 s effect. It then damages the surviving buildings, damages troops through the
 * battle context's target search, and waits out the other half.
 */
using SOLNOZO.Model;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DalviVan.SecureTypes;

public class OverchargeBehaviour : SpecialAttackBehaviour
{
    /// <summary>
    /// Stat slots 0–2 bound the damage coefficients and slots 3–5 bound the radius coefficients, so
    /// the two polynomials read separate parts of the stats.
    /// </summary>
    private const int BASIC_DAMAGE_POLYNOMIAL_FIRST_ARGUMENT = 0;
    private const int BASIC_DAMAGE_POLYNOMIAL_LAST_ARGUMENT = 2;
    private const int EFFECT_RADIUS_POLYNOMIAL_FIRST_ARGUMENT = 3;
    private const int EFFECT_RADIUS_POLYNOMIAL_LAST_ARGUMENT = 5;

    public SecureFloat Duration { get; private set; }
    /// <summary>
    /// Converts seconds to frames and rounds. For example, if FRAME_NUMBER_FOR_1000MS were 20, a
    /// 2.5 s duration would give 50.
    /// </summary>
    public int DurationInFlames { get { return Mathf.RoundToInt(Duration * WorldStats.FRAME_NUMBER_FOR_1000MS); } }
    public SecureInt Damage { get; private set; }
    public SecureInt ExplosionsAmount { get; private set; }
    public SecureInt BurnDamage { get; private set; }
    private double[] m_damagePolynomial;
    private double[] m_radiusPolynomial;
    private AttackMapManager m_mapManager;
    private GameObject m_explosionPrefab;

    public OverchargeBehaviour() : base(20, false)
    {
    }

    public void Start()
    {
        base.Start();
        m_damagePolynomial = GetPolynomial(BASIC_DAMAGE_POLYNOMIAL_FIRST_ARGUMENT, BASIC_DAMAGE_POLYNOMIAL_LAST_ARGUMENT);
        m_radiusPolynomial = GetPolynomial(EFFECT_RADIUS_POLYNOMIAL_FIRST_ARGUMENT, EFFECT_RADIUS_POLYNOMIAL_LAST_ARGUMENT);
        // The prefab is picked by the impact id from the stats, and a pool is created only when
        // that slot holds a prefab.
        m_explosionPrefab = ImportantGameObjectHolder.attackMapManager.ExplosionPrefab[stats.GetImpactPrefabId()];
        if (m_explosionPrefab != null)
        {
            GameManager.Instance.resourceManager.CreateObjectInPool(4, m_explosionPrefab, true);
        }
    }

    public override IEnumerator Execute(AttackMapManager mapManager, TroopAttackBehaviour hero)
    {
        Hero heroTroop = hero.troop as Hero;
        double level = GetLevel(heroTroop);
        // Horner evaluates the polynomial at the hero level. The result is the zone's diameter and
        // range is its radius, so a zone of 7 gives a range of 3.5, which DetermineTarget later
        // truncates to 3.
        float zone = (float)MathUtilities.Horner(m_radiusPolynomial, level);
        float range = zone / 2;
        Damage = Mathf.RoundToInt((float)MathUtilities.Horner(m_damagePolynomial, level));
        float time = 0.9f;

        Vector3 heroScrPos = hero.troop.GetScreenPosition();

        // The effect is drawn at a fixed offset of 24 units left and 16 units up from the hero's
        // screen position.
        transform.localPosition = new Vector3(heroScrPos.x - 24, heroScrPos.y + 16, heroScrPos.z);

        Building[,] enemyMapCache = GameManager.GetBattleContext().Defender.GetFullMapCache();
        // Buildings are gathered at cast time, before the wait, so the damage loop re-checks null
        // and IsAlive because some may be destroyed during the half-second.
        List<Building> targetBuildingsList = GetListOfTargetBuildings(enemyMapCache, hero.troop.GetMapPosition().ToVector2(), range);

        // The shockwave receives the zone diameter truncated to an int.
        GetComponent<ShockwaveWave>().AnimateShockwaveWaves(time, (int)zone);

        mapManager.StartShakingScreen(1f);
        SoundManager.Instance.PlaySound(SoundList.SID_SKILL_0B);

        // Damage is applied at the midpoint of the effect, 0.45 s in.
        yield return new WaitForSeconds(time/2);

        foreach (var building in targetBuildingsList)
        {
            if (building != null && building.IsAlive())
            {
                // Every surviving building in the list takes the same polynomial damage, rounded
                // to an int.
                building.ReceiveDamages(Damage, true);
            }
        }

        GameManager.GetBattleContext().DetermineTarget((int)range, hero.troop.GetMapPosition(), true,
            delegate (Troop[][] troopsStack, int[] troppStackLengths, int troopStackCount)
            {
                for (int i = 0; i < troopStackCount; i++)
                {
                    // Scanning stops at the first stack index that is outside either array.
                    if (i < troopsStack.Length && i < troppStackLengths.Length)
                    {
                        Troop[] troops = troopsStack[i];
                        for (int j = 0; j < troppStackLengths[i]; j++)
                        {
                            if (j >= troops.Length)
                            {
                                break;
                            }
                            Troop targetTroop = troops[j];
                            // Troops already at 0 hp are skipped so they are not hit again.
                            if (targetTroop != null && targetTroop.hp > 0 && WorldStats.IsInScreenOval(hero.troop.GetMapPosition().ToVector2(), range, targetTroop.GetScreenPosition()))
                            {
                                targetTroop.ReceiveDamages(Damage, true);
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
        );

        //wait th rest of time
        yield return new WaitForSeconds(time / 2);
    }

    /// <summary>
    /// Returns the configured impact prefab id, narrowed to a short.
    /// </summary>
    public short GetImpactEffect()
    {
        return (short)stats.GetImpactPrefabId();
    }
}
