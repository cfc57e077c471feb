/*
 * Shows a popup summarising a finished guild quest. Init stores the gift and asks the network
 * manager for that quest's details. On a matching successful reply, the callback keeps the
 * returned quest info, fills the labels and colours from it and the gift, then displays the popup.
 * Start trims both background panels.
 */
using UnityEngine;
using SOLNOZO.Model;

public class GuildQuestFinishPopupBehavior : GenericPopupBehaviour
{
	private const float HORIZONTAL_PANEL_TRUNCATE = 0.75f;
	
	[SerializeField]
	private SpriteText m_name;

	[SerializeField]
	private PackedSprite m_shineTop;

	[SerializeField]
	private PackedSprite m_shineBottom;

	[SerializeField]
	private PackedSprite m_banner;

	[SerializeField]
	private PackedSprite m_shieldCircle;

	[SerializeField]
	private PackedSprite m_backgroundLeft;

	[SerializeField]
	private PackedSprite m_backgroundRight;

	[SerializeField]
	private SpriteText m_time;

	[SerializeField]
	private SpriteText m_villages;

	[SerializeField]
	private SpriteText m_attacks;

	[SerializeField]
	private SpriteText m_difficulty;

	[SerializeField]
	private SpriteText m_reward;

	private GuildQuestInfo m_questInfo;
	private Gift m_gift;

	private void Start()
	{
		base.Start();

		// Both side panels get the same truncation factor so they stay matched.
		m_backgroundLeft.TruncateRight(HORIZONTAL_PANEL_TRUNCATE);
		m_backgroundRight.TruncateRight(HORIZONTAL_PANEL_TRUNCATE);
	}

	public void Init(Gift gift)
	{
		if (gift.type != Gift.GiftType.GuildQuestEnd && gift.win) 
		{
			return;
		}

		// The gift must be stored before the request, because FillData reads its stats when the
		// callback runs.
		m_gift = gift;
		GameManager.Instance.GetNetworkManager().GetGuildQuestsInfo(gift.questId, OnGuildQuestRequestComplete);
	}

	public override void Close()
	{
		// This override replaces the base close with CloseWithoutFading.
		CloseWithoutFading();
	}

	private void FillData()
	{
		m_name.Text = m_questInfo.m_name;
		m_banner.Color = m_questInfo.m_bannerColor;
		m_shieldCircle.Color = m_questInfo.m_circleColor;
		m_shineBottom.Color = m_questInfo.m_shineBottomColor;
		m_shineTop.Color = m_questInfo.m_shineTopColor;
		m_time.Text = WorldStats.ConvertSecondsToStringDHM(m_gift.timeInSeconds);
		m_villages.Text = m_gift.destroyedIslands.ToString() + "/" + m_gift.allIslands.ToString();
		m_attacks.Text = m_gift.attacksCount.ToString();
		// The stored difficulty is shown one-based, so 0 displays as 1.
		m_difficulty.Text = (m_gift.difficulty + 1).ToString();
		m_reward.Text = m_gift.experienceReward.ToString();
		Display();
	}

	private void OnGuildQuestRequestComplete(GuildQuestRequest req)
	{
		// Any other reply is ignored, so the popup is never filled or displayed.
		if (req.Result == Request.ResultType.Success && req.Method == "ggqi")
		{
			m_questInfo = req.m_guildQuestInfo;
			FillData();
		}
	}
}
