/*
 * Fills one entry of a quest-choice list from a GuildQuestInfo: name, experience, difficulty cap,
 * village and stronghold counts, tinted banner sprites and a localized subtitle. The single action
 * button's role depends on the current quest id: start when no quest runs, retreat on the running
 * quest, and preview on any other quest.
 */
using SOLNOZO.Model;
using UnityEngine;

class ChooseQuestItem : MonoBehaviour
{
	[SerializeField]
	private SpriteText m_experience;
	[SerializeField]
	private SpriteText m_name;
	[SerializeField]
	private SpriteText m_subtitle;
	[SerializeField]
	private PackedSprite m_shineTop;
	[SerializeField]
	private PackedSprite m_shineBottom;
	[SerializeField]
	private PackedSprite m_banner;
	[SerializeField]
	private PackedSprite m_shieldCircle;
	[SerializeField]
	private SpriteText m_maxDifficulty;
	[SerializeField]
	private UIButton m_startButton;
	[SerializeField]
	private SpriteText m_villages;
	[SerializeField]
	private SpriteText m_strongholds;

    private Color m_buttonGreen = new Color32(163, 200, 0, 255);
    private Color m_buttonRed = new Color32(204, 48, 48, 255);
    private Color m_buttonblue = new Color32(0, 175, 232, 255);

    public void Init(int index, GuildQuestInfo questData, int maxDifficulty, int currentQuestId, bool showButton, EZValueChangedDelegate startDelegate, EZValueChangedDelegate cancelDelegate, EZValueChangedDelegate previewDelegate)
	{
		m_name.SetText(questData.m_name);
		m_experience.SetText(questData.m_experience.ToString());

		m_maxDifficulty.Text = maxDifficulty.ToString();

		m_shineTop.SetColor(questData.m_shineTopColor);
		m_shineBottom.SetColor(questData.m_shineBottomColor);
		m_banner.SetColor(questData.m_bannerColor);
		m_shieldCircle.SetColor(questData.m_circleColor);

		m_villages.Text = questData.m_villages.ToString();
		m_strongholds.Text = questData.m_strongholds.ToString();

		// The list index is stored on the button, so whichever shared delegate fires can tell
		// which entry was pressed.
		m_startButton.Data = index;

		m_subtitle.Text = "[#ffc800]{level} " + questData.m_minLvl + questData.m_textColor + " {guild_quest_category_" + questData.m_category + "}";

		// A current id of 0 means no quest is active; with quest 12 running, entry 12 gets the red
		// retreat button and every other entry gets the blue preview button.
		if (currentQuestId == 0)
		{
			m_startButton.SetValueChangedDelegate(startDelegate);
			m_startButton.Color = m_buttonGreen;
			m_startButton.Text = "{start}";
		}
		else if (currentQuestId == questData.m_id)
		{
			m_startButton.SetValueChangedDelegate(cancelDelegate);
			m_startButton.Color = m_buttonRed;
			m_startButton.Text = "{retreat}";
		}
		else
		{
			m_startButton.SetValueChangedDelegate(previewDelegate);
			m_startButton.Color = m_buttonblue;
			m_startButton.Text = "{preview}";
		}

		// Visibility is set last, so the button keeps its delegate and colour even when it is
		// hidden.
		m_startButton.gameObject.SetActive(showButton);
	}
}
