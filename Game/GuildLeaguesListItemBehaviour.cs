/*
 * Fills and tints one row of a guild league list: rank, league name, icon and, in one overload,
 * the share of guilds the league covers as a percentage band. League type 10 is treated as the top
 * league, showing a shine and a blue tint that MakeLighter restores, while MakeDarker tints every
 * rect black.
 */
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;

public class GuildLeaguesListItemBehaviour : MonoBehaviour
{
    [SerializeField] private PackedSprite m_leagueIcon;
    [SerializeField] private SpriteText m_leagueName;
    [SerializeField] private SpriteText m_rank;
    [SerializeField] private SpriteText m_percentage;
    [SerializeField] private GameObject m_shine;
    [SerializeField] private List<SolidRect> m_rects;
    private bool m_isMaster = false;
    /// <summary>
    /// Row tints with alpha 100 of 255 (71 for black), applied to every rect in m_rects.
    /// </summary>
    private Color blueColor = new Color32(80, 197, 255, 100);
    private Color whiteColor = new Color32(255, 255, 255, 100);
    private Color blackColor = new Color32(0, 0, 0, 71);

    public void Init(GuildLeagueStats stats, int rank, float prevPercent, float weightSum)
    {
        // prevPercent is the running total of earlier leagues, and 0 marks the first band, which
        // is labelled as a top value. Example: prevPercent 10 and a share of 0.15 give 15, shown
        // as "11 % - 25 %".
        float percentage = stats.GetPercentageOfGuilds(weightSum) * 100;
        m_rank.SetText(rank.ToString());
        if (prevPercent == 0.0f)
        {
            m_percentage.SetText( "{league_top_1}" ,new Dictionary<string, string>() { { "$value", percentage.ToString("0") } });
        }
        else
        {
            m_percentage.SetText( (prevPercent + 1.0f).ToString("0") + " % - " + (prevPercent + percentage).ToString("0")+ " %");            
        }
        m_leagueName.SetText(stats.GetName());
        // The frame is the league type minus one, so type 10 uses frame 9.
        m_leagueIcon.SetFrame(0, stats.GetLeagueType()-1);
        if (stats.GetLeagueType() == 10)
        {
            m_shine.SetActive(true);
            m_isMaster = true;
            SetRectColor(blueColor);
        }
        else
        {
            m_isMaster = false;
        }
    }


    /// <summary>
    /// Same as the other overload but without setting the percentage text.
    /// </summary>
    public void Init(GuildLeagueStats stats, int rank)
    {
        m_rank.SetText(rank.ToString());
        m_leagueName.SetText(stats.GetName());
        m_leagueIcon.SetFrame(0, stats.GetLeagueType()-1);
        if (stats.GetLeagueType() == 10)
        {
            m_shine.SetActive(true);
            m_isMaster = true;
            SetRectColor(blueColor);
        }
        else
        {
            m_isMaster = false;
        }
    }

    /// <summary>
    /// Restores the row's normal tint after MakeDarker: blue for the top league, white otherwise.
    /// </summary>
    public void MakeLighter()
    {
        if (m_isMaster)
        {
            SetRectColor(blueColor);
        }
        else
        {
            SetRectColor(whiteColor);
        }
    }

    public void MakeDarker()
    {
        SetRectColor(blackColor);
    }

    private void SetRectColor(Color color)
    {
        for (int i = 0; i < m_rects.Count;++i )
        {
            m_rects[i].SetColor(color);
        }
    }
}
