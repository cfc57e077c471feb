/*
 * Shows one guild quest attack: the attacker's name, the time elapsed since its timestamp (ticks
 * divided by 10000 to get milliseconds, then by 1000 to get seconds) and the percentage.
 */
using SOLNOZO.Model;
using UnityEngine;

class GuildQuestAttackItems : MonoBehaviour
{
	[SerializeField]
	private SpriteText m_name;
	[SerializeField]
	private SpriteText m_date;
	[SerializeField]
	private SpriteText m_percentage;

	public void Init(GuildQuestAttack data)
	{
		this.m_name.Text = data.m_name;
		this.m_date.Text = WorldStats.ConvertSecondsToString((int)((GameManager.GetTimeNowInMiliseconds() - data.m_timestamp.Ticks / 10000L) / 1000L));
		this.m_percentage.Text = data.m_percentage + "%";
    }
}
