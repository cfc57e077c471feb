/*
 * Row views for guild expedition listings. The base class shows a record's name, one-based
 * difficulty and duration, and makes its details button call back with the record's guild ID.
 * RankedExpeditionGuildItem adds an emblem, a rank and background tints that mark the player's
 * guild. TopExpeditionGuildItem adds an emblem with a tinted border, a reward and player-guild
 * text colouring. Both subclasses call the base Fill before loading the emblem, so m_record is set
 * before the emblem callback reads EmblemId.
 */
using System;
using UnityEngine;
using SOLNOZO.Model;


public class ExpeditionGuildItem : MonoBehaviour
{
    [SerializeField]
    protected SpriteText m_name;
    [SerializeField]
    protected SpriteText m_difficulty;
    [SerializeField]
    protected SpriteText m_duration;
    [SerializeField]
    UIButton m_details;

    Action<int> m_showDetails;
    protected GuildDataRequest.ExpeditionRecord m_record;

    void Start()
    {
        // The button finds its handler by name, so OnDetails must keep that name.
        m_details.scriptWithMethodToInvoke = this;
        m_details.methodToInvoke = "OnDetails";
    }

    protected void Fill(GuildDataRequest.ExpeditionRecord record, Action<int> showDetails)
    {
        m_record = record;
        m_showDetails = showDetails;
        m_name.Text = record.Name;
        // Difficulty is stored zero-based, so 0 shows as 1.
        m_difficulty.Text = (record.Difficulty + 1).ToString();
        m_duration.Text = WorldStats.ConvertSecondsToShortString(record.Time);
    }

    void OnDetails()
    {
        // Clicks before any Fill do nothing.
        if (m_record != null)
            m_showDetails(m_record.GuildID);
    }
}


public class RankedExpeditionGuildItem : ExpeditionGuildItem
{
    [SerializeField]
    SpriteLoader m_emblem;
    [SerializeField]
    SpriteText m_rank;
    [SerializeField]
    SpriteText m_reward;
    [SerializeField]
    SolidRect[] m_bgElements = new SolidRect[5];

    readonly Color m_regularBgColor = new Color(1.0f, 1.0f, 1.0f, 0.2f);
    readonly Color m_rewardedBgColor = new Color(0.8f, 1.0f, 0.8f, 0.35f);
    readonly Color m_playerBgColor = new Color(0.36f, 0.59f, 0.56f, 0.78f);

    public void Fill(GuildDataRequest.ExpeditionRecord guildData, Guild playerGuild, Action<int> showDetails, int rank, int reward)
    {
        // This overload is for rows that earn a reward: rows outside the player's guild get
        // m_rewardedBgColor instead of the plain tint.
        m_reward.Text = reward + "$ge";

        GenericFill(guildData, playerGuild, showDetails, rank);

        // Rows match the player's guild by ID; with no player guild, no row is highlighted.
        bool belongsToPlayerGuild = playerGuild != null && guildData.GuildID == playerGuild.Id;

        foreach (SolidRect bg in m_bgElements)
        {
            bg.SetColor(belongsToPlayerGuild ? m_playerBgColor : m_rewardedBgColor);
        }
    }

    public void Fill(GuildDataRequest.ExpeditionRecord guildData, Guild playerGuild, Action<int> showDetails, int rank)
    {
        GenericFill(guildData, playerGuild, showDetails, rank);

        bool belongsToPlayerGuild = playerGuild != null && guildData.GuildID == playerGuild.Id;

        foreach (SolidRect bg in m_bgElements)
        {
            bg.SetColor(belongsToPlayerGuild ? m_playerBgColor : m_regularBgColor);
        }
    }

    private void GenericFill(GuildDataRequest.ExpeditionRecord guildData, Guild playerGuild, Action<int> showDetails, int rank)
    {
        Fill(guildData, showDetails);
        m_emblem.Load(OnEmblemLoaded, false);
        // Rank is zero-based (0 shows as 1), and a negative rank leaves the field blank.
        m_rank.Text = (rank < 0) ? String.Empty : (rank + 1).ToString();
    }

    void OnEmblemLoaded(GameObject emblem)
    {
        // The loaded emblem needs an "Icon" child with a PackedSprite, whose frame is chosen by
        // the record's EmblemId.
        PackedSprite icon = emblem.transform.Find("Icon").GetComponent<PackedSprite>();
        icon.SetFrame(m_record.EmblemId, 0);
    }
}


public class TopExpeditionGuildItem : ExpeditionGuildItem
{
    [SerializeField]
    SpriteLoader m_emblem;
    [SerializeField]
    Color m_emblemBorder;
    [SerializeField]
    SpriteText m_reward;

    readonly Color m_playerGuildColor = new Color(0.0f, 0.99f, 1.0f, 1.0f);

    public void Fill(GuildDataRequest.ExpeditionRecord guildData, Guild playerGuild, Action<int> showDetails, int reward)
    {
        Fill(guildData, showDetails);
        m_emblem.Load(OnEmblemLoaded, false);
        m_reward.Text = reward + " $ge";

        bool belongsToPlayerGuild = playerGuild != null && guildData.GuildID == playerGuild.Id;
        // Name, difficulty and duration take m_playerGuildColor for the player's own guild and
        // white for every other row.
        m_name.SetColor(belongsToPlayerGuild ? m_playerGuildColor : Color.white);
        m_difficulty.SetColor(belongsToPlayerGuild ? m_playerGuildColor : Color.white);
        m_duration.SetColor(belongsToPlayerGuild ? m_playerGuildColor : Color.white);
    }

    void OnEmblemLoaded(GameObject emblem)
    {
        PackedSprite icon = emblem.transform.Find("Icon").GetComponent<PackedSprite>();
        icon.SetFrame(m_record.EmblemId, 0);

        // The "IconShine" child takes the border colour set in the inspector.
        PackedSprite border = emblem.transform.Find("IconShine").GetComponent<PackedSprite>();
        border.SetColor(m_emblemBorder);
    }
}
