/*
 * Writes a reward line for a season rank: the reward colour, the label, white, then the amount
 * with the $ge suffix.
 */
using UnityEngine;

public class SeasonRanksItem : MonoBehaviour
{
	[SerializeField]
	private Color m_ranksColor;
	[SerializeField]
	private Color m_rewardColor;
	[SerializeField]
	private SpriteText m_label;

	public void Fill(int reward)
	{
		m_label.Text = m_rewardColor + " {REWARD}:" + Color.white + reward + " $ge";
	}
}
