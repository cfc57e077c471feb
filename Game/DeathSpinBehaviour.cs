/*
 * Deals an area hit around the hero, equal to the hero's shooting damage times damageMultiplier.
 * After a 200 ms delay it damages buildings within attackRange and each live troop inside the
 * screen oval, while the zone sprite expands and fades and the screen shakes. Every hit spawns
 * four pooled impact effects. Start reads both stats and hides the zone until it is used.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DalviVan.SecureTypes;
using SOLNOZO.Model;

public class DeathSpinBehaviour : SpecialAttackBehaviour
{
    //! Game designers defined parameters
    private const int ATTACK_RANGE = 0;
    private const int DAMAGE_MULTIPLIER = 1;

    private SecureFloat attackRange;
    private SecureFloat damageMultiplier;

    public PackedSprite zone;

    public DeathSpinBehaviour() : base((int)SpecialAttackStats.Id.DEATH_SPIN, false)
    {

    }

    public void Start()
    {
        base.Start();
        attackRange = (float)stats.GetValue(ATTACK_RANGE);
        damageMultiplier = (float)stats.GetValue(DAMAGE_MULTIPLIER);

        zone.gameObject.SetActive(false);
    }


    public override IEnumerator Execute(AttackMapManager mapManager, TroopAttackBehaviour hero)
    {
        Vector3 heroPosition = hero.troop.GetScreenPosition();
        // The damage is computed once for every target. For example, shooting damage 40 × 2.5
        // rounds to 100.
        int dealtDamage = Mathf.RoundToInt(hero.troop.GetShootingDamages() * damageMultiplier);
        // The map cache and impact prefab are captured before the wait and shared by the damage
        // callbacks.
        Building[,] fullMapCache = GameManager.GetBattleContext().Defender.GetFullMapCache();

        GameObject impactPrefab = mapManager.ExplosionPrefab[stats.GetImpactPrefabId()];
        string impactPrefabName = impactPrefab.name;
        Transform mapManagerTranform = mapManager.transform;

        MonoBehaviorExt.StartSecureCoroutine(this, AnimateZone(heroPosition), null);

        SoundManager.Instance.PlaySound(135);

        for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_200MS; i++)
        {
            yield return new WaitForFixedUpdate();
        }

        mapManager.StartShakingScreen(1f);

        Vector2 attackMapPos = WorldStats.ScreenToMapVector(heroPosition);
        // The hero's screen position is converted to map coordinates; buildings are matched
        // against attackRange, while troops use the doubled range below.
        ExecuteOnBuidlingsInRange(fullMapCache, attackMapPos, attackRange, delegate (Building building)
        {
            building.ReceiveDamages(dealtDamage, true);
            MonoBehaviorExt.StartSecureCoroutine(this, AnimateImpact(impactPrefabName, impactPrefab, mapManagerTranform, building.GetScreenPosition()), null);
        });

        GameManager.GetBattleContext().DetermineTarget(Mathf.RoundToInt(attackRange * 2), new Point(Mathf.RoundToInt(attackMapPos.x), Mathf.RoundToInt(attackMapPos.y)), true,
        delegate(SOLNOZO.Model.Troop[][] troopsStack, int[] troppStackLengths, int troopStackCount)
        {
            for (int stackIndex = 0; stackIndex < troopStackCount; ++stackIndex)
            {
                if (stackIndex < troopsStack.Length)
                {
                    SOLNOZO.Model.Troop[] troopsInStack = troopsStack[stackIndex];
                    for (int troopIndex = 0; troopIndex < troppStackLengths[stackIndex]; ++troopIndex)
                    {
                        if (troopIndex < troopsInStack.Length)
                        {
                            SOLNOZO.Model.Troop troop = troopsInStack[troopIndex];
                            // The troop check uses the same doubled range as a screen oval centred
                            // on the hero.
                            if (troop != null && troop.hp > 0 && WorldStats.IsInScreenOval(heroPosition, attackRange * 2, troop.GetScreenPosition()))
                            {
                                troop.ReceiveDamages(dealtDamage, true);
                                MonoBehaviorExt.StartSecureCoroutine(this, AnimateImpact(impactPrefabName, impactPrefab, mapManagerTranform, troop.GetScreenPosition()), null);
                            }
                        }
                    }
                }
            }
            return false;
        });
    }

    private IEnumerator AnimateImpact(string impactPrefabName, GameObject impactPrefab, Transform parent, Vector3 impactPos)
    {
        // Four bursts, 50 ms apart. Random.value gives x offsets in −40..40 and y offsets in
        // −30..50, so the bursts lean upward.
        for (int i = 0; i < 4; i++)
        {
            GameObject impactObj = GameManager.Instance.resourceManager.GetObjectFromPool(impactPrefabName, impactPrefab, parent);
            impactObj.transform.localPosition = (impactPos + new Vector3(Random.value * 80f - 40f, Random.value * 80f - 30f, -1)); //! Randomize dieout position a bit
            yield return new WaitForSeconds(0.05f);
        }
    }
    

    private IEnumerator AnimateZone(Vector3 heroPosition)
    {
        // Waits one frame before moving this object and showing the zone.
        yield return null;
        heroPosition.z += 0.5f; // correct z position
        transform.localPosition = heroPosition;

        zone.gameObject.SetActive(true);
        zone.Hide(false);
        Color currColor = Color.white;
        Vector3 startScale = Vector3.one;
        Vector3 targetScale = new Vector3(3, 3, 1);
        Vector3 currScale = startScale;
        Transform zoneTransfrom = zone.transform;

        for (float currentTime = 0; currentTime < 0.52f; currentTime += Time.deltaTime)
        {
            // 1.92 is about 1/0.52, so over 0.52 s the alpha goes from 1 toward 0 and the scale
            // from 1 toward 3. At 0.26 s they are about 0.5 and 2.
            currColor.a = 1 - currentTime * 1.92f;
            currScale = Vector3.Lerp(startScale, targetScale, currentTime * 1.92f);
            zone.SetColor(currColor);
            zoneTransfrom.localScale = currScale;
            yield return null;
        }

        zone.gameObject.SetActive(false);
    }

}
