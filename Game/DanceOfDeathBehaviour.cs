/*
 * Turns recorded dead-troop positions near the hero into spawn points, then releases a fixed troop
 * id at each one. Up to zombiesMax corpse spots within bodiesSpawnRange are taken; each taken spot
 * is removed from deadTroopsPosition and its grave is hidden. If fewer than zombiesMin are found,
 * random spots around the hero make up the difference. Each spot gets a pooled hole effect, and
 * its troop is released 100 ms later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DalviVan.SecureTypes;
using SOLNOZO.Model;

public class DanceOfDeathBehaviour : SpecialAttackBehaviour
{
    private const int ZOMBIES_MIN = 0;
    private const int ZOMBIES_MAX = 1;
    private const int GUARANTEED_SPAWN_RANGE = 2;
    private const int BODIES_SPAWN_RANGE = 3;

    private int zombiesMin;
    private int zombiesMax;
    private SecureFloat guaranteedSpawnRange;
    private SecureFloat bodiesSpawnRange;

    public DanceOfDeathBehaviour() : base((int)SpecialAttackStats.Id.DANCE_OF_DEATH, false)
    {

    }

    public void Start()
    {
        base.Start();

        zombiesMin = (int)stats.GetValue(ZOMBIES_MIN);
        zombiesMax = (int)stats.GetValue(ZOMBIES_MAX);
        guaranteedSpawnRange = (float)stats.GetValue(GUARANTEED_SPAWN_RANGE);
        bodiesSpawnRange = (float)stats.GetValue(BODIES_SPAWN_RANGE);
    }

    private bool AssertHeroAlive(TroopAttackBehaviour hero)
    {
        return this != null && ImportantGameObjectHolder.attackMapManager != null && GameManager.GetBattleContext() != null && hero != null && hero.troop != null && hero.troop.IsAlive();
    }

    public override bool CanActivate(AttackMapManager mapManager, TroopAttackBehaviour hero)
    {
        if(!AssertHeroAlive(hero))
        {
            return false;
        }
        return true;
    }

    public override IEnumerator Execute(AttackMapManager mapManager, TroopAttackBehaviour hero)
    {
        Hero heroTroop = hero.troop as Hero;
        int weaponId = SpecialAttackWeaponSpriteId;

        if (!AssertHeroAlive(hero))
        {
            yield break;
        }

        List<Vector3> spawnPositions = new List<Vector3>();

        Vector3 heroPos = hero.transform.localPosition;
        // Dividing by 96 and 66 counts those screen distances as one unit. For example, a body 192
        // right and 66 up gives (2, 1), a distance of about 2.24.
        Vector3 heroPosScaled = new Vector3(heroPos.x / 96, hero.transform.localPosition.y / 66, 0);

        // Walking backwards keeps RemoveAt from skipping entries. The loop stops once zombiesMax
        // spots are collected.
        for (int i = mapManager.deadTroopsPosition.Count - 1; i >= 0 && spawnPositions.Count < zombiesMax; --i)
        {
            Vector3 pos = mapManager.deadTroopsPosition[i];
            Vector3 posScaled = new Vector3(pos.x / 96, mapManager.deadTroopsPosition[i].y / 66, 0);
            float dist = Vector3.Distance(heroPosScaled, posScaled);
            if (dist < bodiesSpawnRange)
            {
                spawnPositions.Add(mapManager.deadTroopsPosition[i]);
                mapManager.TryToHideGrave(mapManager.deadTroopsPosition[i]);
                mapManager.deadTroopsPosition.RemoveAt(i);
            }
        }

        // This only runs when fewer than zombiesMin corpses were found. If GetNextRandom yields
        // values in 0..1, x spans ±48 × guaranteedSpawnRange; for example, a range of 2 gives ±96.
        for (int i = spawnPositions.Count; i < zombiesMin; ++i)
        {
            float x = ((float)hero.troop.GetNextRandom(Troop.RandType.General) - 0.5f);
            x *= 96 * guaranteedSpawnRange;
            float y = ((float)hero.troop.GetNextRandom(Troop.RandType.General) - 0.5f);
            y *= 66 * guaranteedSpawnRange;

            Vector3 spawn = hero.transform.localPosition + new Vector3(x, y, 0);

            spawnPositions.Add(spawn);
        }

        for (int i = 0; i < spawnPositions.Count; ++i)
        {
            SpawnHole(spawnPositions[i],weaponId);

            // Each troop follows its hole by 100 ms, and the spawns are spaced 100 ms apart.
            for (int j = 0; j < WorldStats.FRAME_NUMBER_FOR_100MS; ++j)
            {
                yield return new WaitForFixedUpdate();
            }

            mapManager.ReleaseTroopOnGroundWithoutCheck(38, spawnPositions[i], 0, null);
        }

        yield return null;
        
    }

    private void SpawnHole(Vector3 position, int holePrefabIndex)
    {
        // Takes the pooled hole object by prefab name, parented to the attack map, and Restart
        // replays it at the new spot.
        HoleDig holeDig = GameManager.Instance.resourceManager.GetObjectFromPool(ImportantGameObjectHolder.attackMapManager.WeaponsPrefab[holePrefabIndex].name, ImportantGameObjectHolder.attackMapManager.WeaponsPrefab[holePrefabIndex], ImportantGameObjectHolder.attackMapManager.transform).GetComponent<HoleDig>();
        holeDig.transform.localPosition = position;
        holeDig.Restart();
    }
}
