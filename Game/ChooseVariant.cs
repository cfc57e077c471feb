/*
 * Shows a set of opponent guilds for a guild war and counts down to the offer's expiry. Fill sets
 * the caption by whether attacking is allowed, fills each frame from the same index of the
 * opponents list, and stores the seconds left. Update ticks the countdown every frame and switches
 * the guild panel back to the war page once it runs out. Load must set the player's guild before
 * an attack is pressed, since OnAttackPressed reads its protection time.
 */
using System;
using System.Collections.Generic;

using SOLNOZO.Model;

using UnityEngine;

public class ChooseVariant : WarPageVariant {
	[SerializeField]
	private VariantItem[] m_opponentFrames = new VariantItem[3];

	[SerializeField]
	private WarPage m_warPage;

	[SerializeField]
	private SpriteText m_caption;

	[SerializeField]
	private SpriteText m_timeLabel;

	[SerializeField]
	private Color m_iconHighlightColor;

	private float m_guildPlaceInBucketSize;
	private float m_secondsLeft;

	private Guild guild;

	public void Fill(List<Guild> opponents, bool canAttack, float guildPlaceInBucketSize, DateTime expirationTime) {
		m_guildPlaceInBucketSize = guildPlaceInBucketSize;

		if(canAttack) {
			m_caption.Text = "{guild_opponent_choose_msg}";
		} else {
			m_caption.Text = "{guild_opponent_check_msg}";
		}

		// The opponents list needs at least as many entries as there are frames.
		for(int i = 0; i < m_opponentFrames.Length; i++)
			m_opponentFrames[i].Fill(opponents[i], canAttack, m_iconHighlightColor, OnAttackPressed, OnDetailsPressed);

		// Converts ticks to whole seconds before subtracting the current time, so an expiry 90
		// seconds ahead gives 90.
		m_secondsLeft = expirationTime.Ticks / TimeSpan.TicksPerMillisecond / 1000L - GameManager.GetTimeNowInSeconds();
	}

	private void SetGuildIcon(GameObject guildIcon, int emblemId) {
		guildIcon.transform.FindChild("Icon").GetComponent<PackedSprite>().SetFrame(emblemId, 0);
		guildIcon.transform.FindChild("IconShine").GetComponent<PackedSprite>().SetColor(m_iconHighlightColor);
	}

	private void OnDetailsPressed(IUIObject obj) {
		Guild opponent = ((IEZDragDrop) obj).Data as Guild;

		GenericPopupBehaviour.GetPopupWithoutActivation("Guild Panel").GetComponent<GuildPanelPopupBehaviour>().CloseWithoutFading();
		GenericPopupBehaviour.GetPopupWithoutActivation("Guild Join Panel").GetComponent<GuildJoinPanelPopupBehaviour>().Display(opponent.Id, GuildJoinPanelPopupBehaviour.From.GuildWars);
	}

	private void OnAttackPressed(IUIObject obj) {
		Guild opponent = ((IEZDragDrop) obj).Data as Guild;

		// A positive span means the guild's protection has not yet ended, and that flag is passed
		// to the war start popup.
		long timeSpan = guild.ProtectionTimeStamp.Ticks / TimeSpan.TicksPerMillisecond - GameManager.GetTimeNowInMiliseconds();
		GenericPopupBehaviour.GetPopup("Guild War Start").GetComponent<GuildWarsStart>().Display(guild, timeSpan > 0, m_guildPlaceInBucketSize, opponent.Name, opponent.EmblemId, opponent.Id, opponent.Score, m_warPage.OnWarStarting);
	}

	/// <summary>
	/// 0.25 gives CeilToInt(2.5) - 1 = 2, and 1.0 gives 9.
	/// </summary>
	public int RoundUpBucketFactor(float factor) { return Mathf.CeilToInt(factor * 10) - 1; }
	private void Update() {
		int oldTimeLeft = Mathf.RoundToInt(m_secondsLeft);
		m_secondsLeft -= Time.deltaTime;
		int timeLeft = Mathf.RoundToInt(m_secondsLeft);

		// The label is only rewritten when the rounded second changes, so it is set about once per
		// second instead of every frame.
		if(m_secondsLeft < 0) GenericPopupBehaviour.GetPopupWithoutActivation("Guild Panel").GetComponent<GuildPanelPopupBehaviour>().ShowPage(GuildPanelPopupBehaviour.Page.War, true);
		else if(oldTimeLeft != timeLeft) m_timeLabel.Text = "{finish_upgrade_remaining}: [#01e0f9]" + WorldStats.ConvertSecondsToString(timeLeft);
	}

	public override void Load(Guild guild) {
		this.guild = guild;
	}

	public override void OnWarDetails() {
		m_warPage.ShowDetailsVariant();
	}

	public override void OnWarParticipations() {
		m_warPage.ShowParticipationVariant();
	}
}
