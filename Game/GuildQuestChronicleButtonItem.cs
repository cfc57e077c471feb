/*
 * Sets up one chronicle button with the shared delegate, its list index as Data, the banner colour
 * and the name; the stored difficulty is zero-based, so it is displayed plus one.
 */
using SOLNOZO.Model;
using UnityEngine;

class GuildQuestChronicleButtonItem : MonoBehaviour
{
	[SerializeField]
	private SpriteText m_name;
	[SerializeField]
	private SpriteText m_difficulty;
	[SerializeField]
	private UIButton m_button;

	public void Init(GuildQuestChronicle data, int index, EZValueChangedDelegate del)
	{
		this.m_button.SetValueChangedDelegate(del);
		this.m_button.Data = index;
		this.m_button.Color = data.m_bannerColor;

		this.m_name.Text = data.m_name;

		this.m_difficulty.Text = (data.m_difficulty + 1).ToString();
	}
}
