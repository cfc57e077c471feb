/*
 * Brings in a siege cannon troop at the hero's location after a short scaffold animation. Execute
 * first looks for buildings within 0.5 map units of the hero. If it finds any, it keeps the one
 * with the largest screen y and moves the spawn point below it. It then places this object there,
 * gets a scaffold sprite if it has none yet, and starts AnimateScaffold. After 1.5 s of
 * fixed-update frames it releases a CelticSiegeCannon troop at the same point.
 */
using DalviVan.SecureTypes;
using System.Collections;
using SOLNOZO.Model;
using UnityEngine;

public class SiegeCannonBehaviour : SpecialAttackBehaviour
{
    public Transform scaffold;
    public PackedSprite cloud1;
    public PackedSprite cloud2;

    public SiegeCannonBehaviour() : base(10, true)
    {
    }

    public override IEnumerator Execute(AttackMapManager mapManager, TroopAttackBehaviour hero)
    {
        Hero heroTroop = hero.troop as Hero;
        // The this == null check uses Unity's destroyed-object comparison, so a destroyed
        // behaviour exits here.
        if (this == null || heroTroop == null || !heroTroop.IsAlive())
        {
            yield break;
        }

        Vector3 spawnPosition = hero.troop.GetScreenPosition();
        Building building = null;
        Building[,] fullMapCache = GameManager.GetBattleContext().Defender.GetFullMapCache();
        Vector2 attackMapPos = WorldStats.ScreenToMapVector(heroTroop.GetScreenPosition());
        // Replaces the candidate only when none is set yet or the new building has a strictly
        // larger screen y, so on ties the first one found is kept.
        base.ExecuteOnBuidlingsInRange(fullMapCache, attackMapPos, 0.5f, (Building tmpBuilding) =>
        {
            if (building != null && !(tmpBuilding.GetScreenPosition().y > building.GetScreenPosition().y))
            {
                return;
            }
            building = tmpBuilding;
        });

        if (building != null)
        {
            int width = building.GetWidth();
            // Half the diagonal of a width-by-width footprint, width/√2. For width 3 that is about
            // 2.12 tiles, or about 67.9 screen units once multiplied by 32.
            float dist = Mathf.Sqrt(0.5f * width * width);
            // Subtracting this also lowers z by 0.05.
            Vector3 diff = new Vector3(0, dist * 32.0f, 0.05f);
            spawnPosition = building.GetScreenPosition() - diff;
        }
        transform.localPosition = spawnPosition;

        // The scaffold is taken from a generated grass tile only once. It is reparented to this
        // object before the tile is destroyed, so it survives the Destroy.
        if (scaffold == null)
        {
            GameObject grass = mapManager.GenerateGrass(transform, (int)GroundEntityType.GroundType.TileWithHole);
            scaffold = grass.transform.FindChild("Scaffold");
            scaffold.parent = transform;
            scaffold.localScale = new Vector3(0.55f, 0.65f, 1.0f);
            scaffold.localPosition = new Vector3(0.0f, 0.0f, -0.01f);

            GameObject.Destroy(grass);
        }
        this.StartSecureCoroutine(AnimateScaffold());
        SoundManager.Instance.PlaySound(SoundManager.SOUND_BUILDING_CANON_SHOT);
        // 1.5 s counted in fixed-update frames, so the cannon appears on simulation time rather
        // than after the scaffold's WaitForSeconds timeline.
        int framesFor1500ms = WorldStats.FRAME_NUMBER_FOR_1000MS + WorldStats.FRAME_NUMBER_FOR_500MS;
        for (int i = 0; i < framesFor1500ms; i++)
        {
            yield return new WaitForFixedUpdate();
        }

        mapManager.ReleaseTroopOnGroundWithoutCheck(TroopType.CelticSiegeCannon, spawnPosition, 0);
        yield return null;
    }

    /// <summary>
    /// Timeline: fade in, wait 0.8 s, play BUILD for 0.7 s, play it in reverse for 0.5 s, fade out,
    /// then hide everything after 1 s. After each wait it checks that the objects still exist,
    /// since they can be destroyed in the meantime.
    /// </summary>
    private IEnumerator AnimateScaffold()
    {
        if (this == null || scaffold == null)
        {
            yield break;
        }

        PackedSprite scaffoldSprite = scaffold.GetComponent<PackedSprite>();
        if (scaffoldSprite == null || cloud1 == null || cloud2 == null)
        {
            yield break;
        }

        scaffoldSprite.Hide(false);
        cloud1.Hide(false);
        cloud2.Hide(false);
        scaffoldSprite.SetFrame(0, 0);
        scaffoldSprite.Hide(false);
        // The clouds' last FadeIn argument is 0.5 where the scaffold's is 1.0, and the fade-out
        // calls below begin from those same values.
        this.StartSecureCoroutine(AnimationManager.FadeIn(scaffoldSprite, 1.0f, 0.0f, 1.0f));
        this.StartSecureCoroutine(AnimationManager.FadeIn(cloud1, 1.0f, 0.0f, 0.5f));
        this.StartSecureCoroutine(AnimationManager.FadeIn(cloud2, 1.0f, 0.0f, 0.5f));
        yield return new WaitForSeconds(0.800f);

        if (this == null || scaffoldSprite == null)
        {
            yield break;
        }

        scaffoldSprite.PlayAnim((int)SiegeCannonAnimation.BUILD);
        yield return new WaitForSeconds(0.7f);

        if (this == null || scaffoldSprite == null)
        {
            yield break;
        }

        scaffoldSprite.PlayAnimInReverse((int)SiegeCannonAnimation.BUILD);
        yield return new WaitForSeconds(0.5f);

        if (this == null || scaffoldSprite == null || cloud1 == null || cloud2 == null)
        {
            yield break;
        }

        this.StartSecureCoroutine(AnimationManager.FadeIn(scaffoldSprite, 1.0f, 1.0f, 0.0f));
        this.StartSecureCoroutine(AnimationManager.FadeIn(cloud1, 0.5f, 0.5f, 0.0f));
        this.StartSecureCoroutine(AnimationManager.FadeIn(cloud2, 0.5f, 0.5f, 0.0f));

        yield return new WaitForSeconds(1.0f);
        if (this == null || scaffoldSprite == null || cloud1 == null || cloud2 == null)
        {
            yield break;
        }
        scaffoldSprite.Hide(true);
        cloud1.Hide(true);
        cloud2.Hide(true);
    }
}
