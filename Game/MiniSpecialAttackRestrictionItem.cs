/*
 * Sets one special attack cell in the all-restrictions grid from its stats and shows whether it is
 * blocked.
 */
using UnityEngine;
using SOLNOZO.Model;

internal class MiniSpecialAttackRestrictionItem : MonoBehaviour
{
	[SerializeField] private PackedSprite m_iconSpecialAttack;
	[SerializeField] private PackedSprite m_specialAttackBackground;
	[SerializeField] private GameObject m_specialAttackLock;


	public void Init(int specialAttackId, BattleRestrictions restrictions)
	{
		SpecialAttackStats attackStats = WorldStats.GetInstance().GetSpecialAttackStats(specialAttackId);
		m_iconSpecialAttack.SetFrame(0, (int)attackStats.AttackId);

		// Null restrictions count as nothing blocked. When the attack is blocked, the background
		// takes the linear-space version of the icon colour, which darkens its channels compared
		// with the normal colour.
		if (restrictions != null && restrictions.IsSpecialAttackBlocked((int)attackStats.AttackId))
		{
			m_specialAttackLock.SetActive(true);
			m_iconSpecialAttack.Color = Color.gray;
			m_specialAttackBackground.Color = attackStats.GetIconColor().linear;
		}
		else
		{
			m_specialAttackLock.SetActive(false);
			m_iconSpecialAttack.Color = Color.white;
			m_specialAttackBackground.Color = attackStats.GetIconColor();
		}
	}
}
