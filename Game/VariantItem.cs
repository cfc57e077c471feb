/*
 * Fills one opponent-guild row with its name, league, rank, war points and member count, wires the
 * fight and details buttons, and loads a guild banner that is then given the emblem and highlight
 * colour.
 */
using SOLNOZO.Model;
using UnityEngine;

public class VariantItem : MonoBehaviour
{
    [SerializeField]
    private UIButton m_ButtonFight;

    [SerializeField]
    private UIButton m_Details;

    [SerializeField]
    private SpriteText m_GuildNameLabel;

    [SerializeField]
    private PackedSprite m_LeagueIcon;

    [SerializeField]
    private SpriteText m_LeagueLabel;

    [SerializeField]
    private SpriteText m_LeagueSubname;

    [SerializeField]
    private SpriteText m_RankLabel;

    [SerializeField]
    private SpriteText m_WarPointsLabel;

    [SerializeField]
    private SpriteText m_MembersLabel;

    [SerializeField]
    private SpriteLoader m_GuildBaner;

    public void Fill(Guild opponentDetails, bool canAttack, Color m_iconHighlightColor, EZValueChangedDelegate OnAttackPressed, EZValueChangedDelegate OnDetailsPressed)
    {
        // The fight button is only wired when an attack is allowed and is hidden otherwise. Both
        // buttons carry the guild in Data, so the shared delegates can tell which row was pressed.
        if (canAttack)
        {
            m_ButtonFight.Data = opponentDetails;
            m_ButtonFight.SetValueChangedDelegate(OnAttackPressed);
        }
        else
        {
            m_ButtonFight.gameObject.SetActive(value: false);
        }
        m_Details.Data = opponentDetails;
        m_Details.SetValueChangedDelegate(OnDetailsPressed);
        m_GuildNameLabel.Text = opponentDetails.Name;
        // A BucketID of 0 means the guild has no league: the icon is hidden and a grey "none"
        // label is shown instead.
        m_LeagueIcon.gameObject.SetActive(opponentDetails.BucketID > 0);
        if (opponentDetails.BucketID == 0)
        {
            m_LeagueLabel.Text = "[#888888]{none}";
            m_LeagueSubname.Text = string.Empty;
        }
        else
        {
            GuildLeagueStats guildLeagueStatsByType = WorldStats.GetInstance().GetGuildLeagueStatsByType(opponentDetails.bucketType);
            m_LeagueLabel.Text = guildLeagueStatsByType.GetName();
            m_LeagueSubname.Text = guildLeagueStatsByType.GetSubName(opponentDetails.bucketSubname);
            // League icon frames count from 0, while bucket types count from 1.
            m_LeagueIcon.SetFrame(0, opponentDetails.bucketType - 1);
        }
        m_RankLabel.Text = opponentDetails.Rank.ToString();
        m_WarPointsLabel.Text = opponentDetails.Score.ToString();
        m_MembersLabel.Text = opponentDetails.MembersCount + "/" + opponentDetails.MaxMemberCount;
        // The banner loads asynchronously; the closure keeps the emblem id and the colour to use
        // once the banner arrives.
        m_GuildBaner.Load(delegate (GameObject guildIcon)
        {
            SetGuildIcon(guildIcon, opponentDetails.EmblemId, m_iconHighlightColor);
        });
    }

    private void SetGuildIcon(GameObject guildIcon, int emblemId, Color m_iconHighlightColor)
    {
        guildIcon.transform.FindChild("Icon").GetComponent<PackedSprite>().SetFrame(emblemId);
        // Tints the shine layer with the highlight colour passed in by the caller.
        guildIcon.transform.FindChild("IconShine").GetComponent<PackedSprite>().SetColor(m_iconHighlightColor);
    }
}
