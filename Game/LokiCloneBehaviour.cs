/*
 * Plays a fading zone sprite at the hero and releases a stat-defined number of type-36 troops at
 * the hero's position, one every 250 ms of fixed-update frames.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using SOLNOZO.Model;
using DalviVan.SecureTypes;

class LokiCloneBehaviour : SpecialAttackBehaviour
{
	public PackedSprite zone;
	/// <summary>
	/// An index into the stat table, not a count; Start reads the count from it into m_clonesCount.
	/// </summary>
	public int CLONES_COUNT;

	public int m_clonesCount;
	
	public LokiCloneBehaviour () : base (15, true)
	{
	}
	
	public void Start()
	{
		base.Start();

		m_clonesCount = (int)stats.GetValue(CLONES_COUNT);
	}

	public override IEnumerator Execute (AttackMapManager mapManager, TroopAttackBehaviour hero)
	{
		Vector3 heroPosition = hero.troop.GetScreenPosition();
		this.StartSecureCoroutine( AnimateZone( heroPosition));

		Vector3 spawnPosition = hero.troop.GetScreenPosition();
		for( int i = 0; i < m_clonesCount; i++)
		{
			mapManager.ReleaseTroopOnGroundWithoutCheck(36, spawnPosition, 0, null);
			for( int j = 0; j < WorldStats.FRAME_NUMBER_FOR_250MS; j++)
			{
				yield return new WaitForFixedUpdate();
			}
		}
			 
		yield return null;
	}
	
	IEnumerator AnimateZone( Vector3 heroPosition)
	{
		yield return null;
		heroPosition.z -= 0.5f;
		transform.localPosition = heroPosition;
		zone.gameObject.SetActive (true);
		zone.Hide(false);
		
		Color currColor = Color.white;
		Transform zoneTransform = zone.transform;
		// Runs about 1.52 s; alpha falls as 1 − 1.32·i, reaching about 0 at the loop's end, after
		// which the zone is hidden.
		for (float i = -0.75f; i < 0.77f; i += Time.deltaTime)
		{
			currColor.a = 1.0f - i * 1.32f;
			zone.SetColor(currColor);
			yield return null;
		}
		
		zone.gameObject.SetActive(false);
	}
}
