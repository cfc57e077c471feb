/*
 * Fills one army-view row for a hero the player owns: its icon and name, plus two special attack
 * slots, each greyed out with a lock shown when the restrictions block it.
 */
using UnityEngine;
using SOLNOZO.Model;

internal class HeroRestrictionItem : MonoBehaviour
{
	[SerializeField] private PackedSprite m_icon;
	[SerializeField] private SpriteText m_heroName;
	[SerializeField] private GameObject m_heroLock;

	[SerializeField] private PackedSprite m_iconSpecialAttack1;
	[SerializeField] private PackedSprite m_specialAttack1Background;
	[SerializeField] private SpriteText m_specialAttack1Text;
	[SerializeField] private GameObject m_specialAttack1Lock;

	[SerializeField] private PackedSprite m_iconSpecialAttack2;
	[SerializeField] private PackedSprite m_specialAttack2Background;
	[SerializeField] private SpriteText m_specialAttack2Text;
	[SerializeField] private GameObject m_specialAttack2Lock;

	public void Init(Hero hero, BattleRestrictions restrictions)
	{
		// The hero type doubles as the sprite frame index.
		m_icon.SetFrame(0, (int)hero.GetHeroType());
		m_heroName.Text = hero.GetName();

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

		// Slot 2 always shows the hero's default special attack.
		SpecialAttackStats attackStats = WorldStats.GetInstance().GetSpecialAttackStats(hero.GetDefaultSpecialAttackId());
		m_iconSpecialAttack2.SetFrame(0, (int)attackStats.AttackId);
		m_specialAttack2Background.Color = attackStats.GetIconColor();

		if (restrictions.IsSpecialAttackBlocked((int)attackStats.AttackId))
		{
			m_specialAttack2Lock.SetActive(true);
			m_iconSpecialAttack2.Color = Color.gray;
		}
		else
		{
			m_specialAttack2Lock.SetActive(false);
			m_iconSpecialAttack2.Color = Color.white;
		}

		m_specialAttack2Text.Text = attackStats.GetName();

		
		// Slot 1 shows the attack set on the hero. A negative id means none is set; the slot's
		// background object is then hidden and no stats are looked up.
		int secondaryAttackId = hero.GetSetSpecialAttackId();
		m_specialAttack1Background.gameObject.SetActive(secondaryAttackId >= 0);

		if (secondaryAttackId >= 0)
		{
			attackStats = WorldStats.GetInstance().GetSpecialAttackStats(secondaryAttackId);
			// Here the frame comes from the id itself, while slot 2 uses the stats' AttackId.
			m_iconSpecialAttack1.SetFrame(0, secondaryAttackId);
			m_specialAttack1Background.Color = attackStats.GetIconColor();

			if (restrictions.IsSpecialAttackBlocked((int)attackStats.AttackId))
			{
				m_specialAttack1Lock.SetActive(true);
				m_iconSpecialAttack1.Color = Color.gray;
			}
			else
			{
				m_specialAttack1Lock.SetActive(false);
				m_iconSpecialAttack1.Color = Color.white;
			}

			m_specialAttack1Text.Text = attackStats.GetName();
		}
	}
}
