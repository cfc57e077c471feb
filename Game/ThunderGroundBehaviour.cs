/*
 * Sets off a line of explosions that step from the hero toward its target. Start works out the
 * spacing as the screen length of TILE_RANGE tiles divided by the explosion count, so the last
 * explosion lands TILE_RANGE tiles away. Execute waits 400 ms before each explosion, then damages
 * buildings within range on the map and troops inside a screen oval, and spawns a pooled explosion
 * effect. AnimateZone runs the ground flash and lightning at the same time.
 */
using DalviVan.SecureTypes;
using System.Collections;
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;

public class ThunderGroundBehaviour : SpecialAttackBehaviour
{
    private const int TILE_RANGE = 0;
    private const int EXPLOSIONS_AMOUNT = 1;
    private const int EXPLOSION_RANGE = 2;
    private const int DAMAGE_MULTIPLIER = 3;

    public PackedSprite zone;
    public GameObject lightningsContainer;
    public PackedSprite[] lightnings;

    private SecureFloat distBetweenExplosions;
    private SecureFloat explosionRange;
    private SecureFloat damageMultiplier;

    public ThunderGroundBehaviour() : base(0, false)
    {

    }

    public void Start()
    {
        base.Start();
        // Explosion i lands (i + 1) spacings from the hero. For example, with 4 explosions over 6
        // tiles they land at 1.5, 3, 4.5 and 6 tiles.
        distBetweenExplosions = (WorldStats.MapToScreen((int)stats.GetValue(TILE_RANGE), 0, 1) - WorldStats.MapToScreen(0, 0, 1)).magnitude / (float)stats.GetValue(EXPLOSIONS_AMOUNT);
        explosionRange = (float)stats.GetValue(EXPLOSION_RANGE);
        damageMultiplier = (float)stats.GetValue(DAMAGE_MULTIPLIER);
        // Both visuals stay hidden until AnimateZone turns them on.
        zone.gameObject.SetActive(false);
        lightningsContainer.SetActive(false);
    }

    public override bool CanActivate(AttackMapManager mapManager, TroopAttackBehaviour hero)
    {
        return (base.CanActivate(mapManager, hero) && CheckForTarget(hero));
    }

    public override IEnumerator Execute(AttackMapManager mapManager, TroopAttackBehaviour hero)
    {
        if (mapManager == null)
        {
            yield break;
        }
        Vector3 heroPosition = hero.troop.GetScreenPosition();
        // Damage is worked out once per cast and truncated. For example, 100 shooting damage with
        // a 1.5 multiplier gives 150 per hit.
        int dealtDamage = (int)(hero.troop.GetShootingDamages() * (float)damageMultiplier);
        Building[,] fullMapCache = GameManager.GetBattleContext().Defender.GetFullMapCache();

        Vector3 explosionDelta = hero.GetHeroTarget().GetScreenPosition() - heroPosition;
        // Only the direction is kept. If the target sits exactly on the hero, Unity's Normalize
        // gives a zero vector and every explosion lands at the hero.
        explosionDelta.Normalize();
        explosionDelta *= distBetweenExplosions;
        Vector3 nextExplosionPos = heroPosition + explosionDelta;
        GameObject explosionPrefab = mapManager.ExplosionPrefab[stats.GetImpactPrefabId()];
        // Stays empty when there is no prefab, and the pooled spawn below is skipped in that case.
        string explosionPrefabName = string.Empty;
        if (explosionPrefab != null)
        {
            explosionPrefabName = explosionPrefab.name;
        }
        this.StartSecureCoroutine(AnimateZone(heroPosition));
        for (int i = 0; i < (int)stats.GetValue(EXPLOSIONS_AMOUNT); ++i)
        {
            // The 400 ms wait also comes before the first explosion.
            for (int j = 0; j < WorldStats.FRAME_NUMBER_FOR_400MS; ++j)
            {
                yield return new WaitForFixedUpdate();
            }
            // Stops the sequence without further damage if the battle was canceled or has finished
            // during the wait.
            if (mapManager == null || (GameManager.GetBattleContext() != null && (GameManager.GetBattleContext().State == BattleContext.BattleState.Canceled || GameManager.GetBattleContext().isBattleFinished())))
            {
                yield break;
            }
            if (i == 0)
            {
                // The screen shakes once, on the first explosion only.
                mapManager.StartShakingScreen(1.0f);
            }
            SoundManager.Instance.PlaySound(SoundManager.SOUND_SPECIAL_ATTACK_THOR_1);
            Vector2 explosionMapPos = WorldStats.ScreenToMapVector(nextExplosionPos);
            base.ExecuteOnBuidlingsInRange(fullMapCache, explosionMapPos, explosionRange, (Building building) =>
            {
                if (building != null)
                {
                    building.ReceiveDamages(dealtDamage, true);
                }
            });
            // Troops are looked up by a truncated radius of explosionRange*2 around the integer
            // map point. Each troop is then checked against a screen oval of the same size around
            // the explosion. The checks on array lengths stop the loop at the shortest of the
            // count and the two arrays.
            GameManager.GetBattleContext().DetermineTarget((int)(explosionRange * 2), new Point((int)explosionMapPos.x, (int)explosionMapPos.y), true, (Troop[][] troopsStack, int[] troppStackLengths, int troopStackCount) =>
            {
                for (int j = 0; j < troopStackCount; j++)
                {
                    if (troopsStack != null && troppStackLengths != null && j < troopsStack.Length && j < troppStackLengths.Length)
                    {
                        Troop[] stack = troopsStack[ j ];
                        for (int k = 0; k < troppStackLengths[ j ]; k++)
                        {
                            if (k >= stack.Length)
                            {
                                break;
                            }
                            Troop troop = stack[ k ];

                            if (troop != null && troop.hp > 0 && WorldStats.IsInScreenOval(nextExplosionPos, (float)explosionRange * 2, troop.GetScreenPosition()))
                            {
                                troop.ReceiveDamages(dealtDamage, true);
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                return false;
            });
            if (explosionPrefab != null)
            {
                GameObject explosionObj = GameManager.Instance.resourceManager.GetObjectFromPool(explosionPrefabName, explosionPrefab, mapManager.transform);
                explosionObj.transform.localPosition = nextExplosionPos;
            }
            // Moves forward by one spacing along the fixed direction, ready for the next
            // explosion.
            nextExplosionPos += explosionDelta;
        }
    }

    /// <summary>
    /// Raised by 0.5 in z, then a 0.66 s delay between the first sound and the flash. Over 0.52 s
    /// the zone's alpha drops from 1 toward 0 and its scale grows from 1 toward 3. The factor 1.92
    /// is about 1/0.52, so at i = 0.52 the progress reaches about 0.998.
    /// </summary>
    private IEnumerator AnimateZone(Vector3 heroPosition)
    {
        heroPosition.z += 0.5f;
        transform.localPosition = heroPosition;
        zone.gameObject.SetActive(true);
        zone.Hide(true);
        lightningsContainer.SetActive(false);
        SoundManager.Instance.PlaySound(SoundManager.SOUND_SPECIAL_ATTACK_THOR_2);
        yield return new WaitForSeconds(0.66f);
        lightningsContainer.SetActive(true);
        zone.Hide(false);
        foreach (PackedSprite lightning in lightnings)
        {
            lightning.PlayAnim(0);
        }
        Color currColor = Color.white;
        Vector3 startScale = Vector3.one;
        Vector3 targetScale = new Vector3(3.0f, 3.0f, 1.0f);
        Vector3 currScale = startScale;
        Transform zoneTransform = zone.transform;
        // Steps once per rendered frame with Time.deltaTime, so the number of steps depends on
        // frame rate.
        for (float i = 0.0f; i < 0.52f; i += Time.deltaTime)
        {
            currColor.a = 1.0f - i * 1.92f;
            currScale = Vector3.Lerp(startScale, targetScale, i * 1.92f);
            zone.SetColor(currColor);
            zoneTransform.localScale = currScale;
            yield return null;
        }
        zone.gameObject.SetActive(false);
        lightningsContainer.SetActive(false);
    }
}
