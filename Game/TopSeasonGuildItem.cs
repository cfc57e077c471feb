/*
 * Top-ranked season row: it does the base fill, sets the reward text and tints name and points
 * cyan for the player's guild. Once the emblem loads, its Icon frame uses the guild's emblem id
 * and its IconShine takes the serialized border colour.
 */
using System;
using SOLNOZO.Model;
using UnityEngine;

public class TopSeasonGuildItem : SeasonGuildItem
{
	[SerializeField]
	private SpriteLoader m_emblem;
	[SerializeField]
	private Color m_emblemBorder;
	[SerializeField]
	private SpriteText m_reward;

	private static readonly Color m_playerGuildColor = new Color(0f, 0.99f, 1f);

	public void Fill(Guild guildData, Guild playerGuild, bool isActive, bool seasonLock, Action<int> showDetails, int reward)
	{
		this.Fill(guildData, playerGuild, isActive, seasonLock, showDetails);
		m_emblem.Load(OnEmblemLoaded);
		m_reward.Text = reward + " $ge";

		bool isPlayerGuild = (playerGuild != null) && (guildData.Id == playerGuild.Id);

		// Colours are set on every fill, so a reused row drops the player tint when it is given
		// another guild.
		m_name.SetColor(isPlayerGuild ? m_playerGuildColor : Color.white);
		m_points.SetColor(isPlayerGuild ? m_playerGuildColor : Color.white);
	}

    private void OnEmblemLoaded(GameObject emblem)
	{
		PackedSprite icon = emblem.transform.Find("Icon").GetComponent<PackedSprite>();
		icon.SetFrame(m_guildData.EmblemId, 0);
		PackedSprite shine = emblem.transform.Find("IconShine").GetComponent<PackedSprite>();
		shine.SetColor(m_emblemBorder);
	}
}
