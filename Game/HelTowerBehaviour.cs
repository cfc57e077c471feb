/*
 * Tower attack behaviour that delays each shot and summons zombie troops around itself. The attack
 * animation starts at once, while a coroutine fires the base shot a set number of fixed frames
 * later. Separately, a frame-count timer spawns a zombie at each interval as long as the tracked
 * living zombies stay under the building's spawn cap.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SOLNOZO.Model;
using DalviVan.SecureTypes;

public class HelTowerBehaviour : BuildingAttackBehaviour 
{
	private SecureFloat m_lastZombieSpawn = 0f;
	private List<Troop> m_spawnedZombies = new List<Troop>();

    protected override void FireBullet(int index)
    {
        if (CanPlayAttackAnim()) 
		{
			// The animation index comes from the target orientation; for example, orientation 30
			// gives 8 + 30 / 6 = 13.
			packedSprite.PlayAnim(8 + targetOrientations[index] / 6);
        }
        this.StartSecureCoroutine(FireBulletWithDelay(index));
    }

	private IEnumerator FireBulletWithDelay(int index)
	{
		for (int i = 0; i < WorldStats.FRAME_NUMBER_FOR_300MS; ++i)
		{
			yield return new UnityEngine.WaitForFixedUpdate();
		}

		// The tower may be destroyed or killed during the wait, and in that case the shot is
		// dropped.
		if (this == null || gameObject == null || building == null || !building.IsAlive())
		{
			yield break;
		}

		CallBaseFireBullet(index);
		yield break;
	}

	private void CallBaseFireBullet(int index)
	{
		base.FireBullet(index);
	}

    protected override void RotateToTargetSmooth(int index)
    {
		if (CanPlayAttackAnim() && !packedSprite.IsAnimating()) 
		{
			packedSprite.SetFrame(8 + targetOrientations[index] / 6, (int)AnimIndex.WALK);
		}
    }

    private bool CanPlayAttackAnim()
    {
        return packedSprite != null && packedSprite.animations.Length >= (int)AnimIndex.INVOKE;
    }

    private bool CanPlayInvokeAnim()
    {
		return packedSprite != null && packedSprite.animations.Length >= (int)AnimIndex.INVOKE && !packedSprite.IsAnimating();
    }

    public override void FreezeTower(bool freeze)
    {
        if (isTowerFrozen && !freeze)
        {
            // Restarting the timer on unfreeze makes the next spawn wait a full interval instead
            // of firing straight away.
            m_lastZombieSpawn = GameManager.GetBattleContext().frameNumber;
        }
        base.FreezeTower(freeze);
    }

	protected override void TowerSpecialBehaviourUpdate()
	{
        BattleContext battleContext = GameManager.GetBattleContext();
        int frameNumber = battleContext.frameNumber;
        // The interval is capacity times FRAME_NUMBER_FOR_100MS frames, so capacity 30 waits 30 *
        // FRAME_NUMBER_FOR_100MS frames after the last reset.
        if (m_lastZombieSpawn + building.stats.GetCapacity() * WorldStats.FRAME_NUMBER_FOR_100MS < frameNumber)
        {
            // The timer resets even when the cap blocks a spawn, so the next attempt comes a full
            // interval later.
            m_lastZombieSpawn = frameNumber;
			if (!CheckIfCanSpawnMore()) { return; }
            if (CanPlayInvokeAnim())
            {
                    packedSprite.PlayAnim((int)AnimIndex.INVOKE, 0);
            }
            List<double> randomList = battleContext.GetRandomList(2);
            // A roll r maps to 96 * width * (r - 0.5); width 3 and r 0.75 give 72, so rolls
            // between 0 and 1 span ±48 per width unit around the tower.
            float xOffset = 96 * building.stats.GetWidth() * ((float)randomList[(int)RollIndex.TARGET_X] - 0.5f);
            float yOffset = 66 * building.stats.GetHeight() * ((float)randomList[(int)RollIndex.TARGET_Y] - 0.5f);
            Vector3 pos = transform.localPosition + new Vector3(xOffset, yOffset, 0);
            Troop zombie = ImportantGameObjectHolder.attackMapManager.ReleaseTroopOnGroundWithoutCheck(TroopType.ZOMBIE, pos, 0, this);
            m_spawnedZombies.Add(zombie);
        }
	}

	private bool CheckIfCanSpawnMore()
	{
		int numAlive = 0;
		for (int i = 0; i < m_spawnedZombies.Count; ++i)
		{
			Troop zombie = m_spawnedZombies[i];
			// Null or dead entries are pruned, and stepping i back re-reads the element that
			// shifted into this slot.
			if (zombie == null || !zombie.IsAlive())
			{
				m_spawnedZombies.RemoveAt(i);
				--i;
			}
			else { ++numAlive; }
		}
		return building.GetSpawnCap() > numAlive;
	}
}
