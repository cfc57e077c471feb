/*
 * Sets one troop cell in the all-restrictions grid, greying the icon and showing the lock when
 * that troop is blocked.
 */
using UnityEngine;
using SOLNOZO.Model;

internal class MiniTroopRestrictionItem : MonoBehaviour
{
	[SerializeField] private PackedSprite m_icon;
	[SerializeField] private GameObject m_lockIcon;

	public void Init(int troopId, BattleRestrictions restrictions)
	{
		// Troop ids start at 1 for frame 0, so troopId 3 shows frame 2.
		m_icon.SetFrame(0, troopId - 1);

		TroopStats icons = WorldStats.GetInstance().GetTroopStats(troopId);

		if (restrictions.IsTroopBlocked(troopId))
		{
			m_lockIcon.SetActive(true);
			m_icon.Color = Color.gray;
		}
		else
		{
			m_lockIcon.SetActive(false);
			m_icon.Color = Color.white;
		}
	}
}
