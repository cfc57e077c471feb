/*
 * Fills one army-view row for a troop type the player has: its icon, name, owned count and blocked
 * state.
 */
using UnityEngine;
using SOLNOZO.Model;

internal class TroopRestrictionItem : MonoBehaviour
{
	[SerializeField] private PackedSprite m_icon;
	[SerializeField] private SpriteText m_name;
	[SerializeField] private SpriteText m_amount;
	[SerializeField] private GameObject m_lockIcon;

	public void Init(int troopId, BattleRestrictions restrictions)
	{
		m_icon.SetFrame(0, troopId - 1);

		TroopStats icons = WorldStats.GetInstance().GetTroopStats(troopId);
		m_name.Text = icons.GetName();

		// The dictionary indexer throws if troopId is not a key; the panel passes ids taken from
		// this same dictionary's keys.
		m_amount.Text = GameManager.GetPlayerData().GetTroopsCountPerType()[troopId].ToString();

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
