/*
 * Sets one hero cell of the all-restrictions grid from the hero's stats, showing the lock and a
 * grey icon when the restrictions block that hero type.
 */
using UnityEngine;
using SOLNOZO.Model;

internal class MiniHeroRestrictionItem : MonoBehaviour
{
	[SerializeField] private PackedSprite m_icon;
	[SerializeField] private GameObject m_heroLock;

	public void Init(HeroStats hero, BattleRestrictions restrictions)
	{
		m_icon.SetFrame(0, (int)hero.GetHeroType());

		if (restrictions.IsHeroBlocked((int)hero.GetHeroType()))
		{
			m_heroLock.SetActive(true);
			m_icon.Color = Color.gray;
		}
		else
		{
			m_heroLock.SetActive(false);
			m_icon.Color = Color.white;
		}
	}
}
