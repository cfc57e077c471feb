/*
 * Fills one row of the guild attack list with rank, level, name and town hall level. It sets up
 * the attack button and three war-point slots, each initialised from its own stars, score and
 * enabled flag.
 */
using UnityEngine;

public class GuildAttackListItemBehaviour : MonoBehaviour {

	[SerializeField] private SpriteText m_rank;
	[SerializeField] private SpriteText m_level;
	[SerializeField] private SpriteText m_name;
	[SerializeField] private SpriteText m_townhallLvl;
	[SerializeField] private UIButton m_attackButton;
	[SerializeField] private GuildAttackListItemWarpointsBehaviour[] m_attackCircles;

	public void Init(int position, int level, string name, int thLvl, int stars1, int score1, bool enable1, int stars2, int score2, bool enable2, int stars3, int score3, bool enable3, bool isButtonEnabled, EZValueChangedDelegate delagete) {

		// position is zero-based, so the rank shown is one higher.
		m_rank.SetText((position + 1).ToString(), null, false);
		m_level.SetText(level.ToString(), null, false);
		m_name.SetText(name, null, false);
		m_townhallLvl.SetText(thLvl.ToString(), null, false);

		m_attackButton.SetValueChangedDelegate(delagete);
		// The zero-based position lets the shared delegate tell which row was pressed.
		m_attackButton.Data = position;
		m_attackButton.gameObject.SetActive(isButtonEnabled);

		m_attackCircles[0].Init(stars1, score1, enable1);
		m_attackCircles[1].Init(stars2, score2, enable2);
		m_attackCircles[2].Init(stars3, score3, enable3);
	}

	private void OnDestroy ()
	{
		// release ref
		m_attackButton.SetValueChangedDelegate(null);
	}

}
