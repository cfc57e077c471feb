/*
 * Fills one row of a league reward table from league stats: the war prize range, the rewards for
 * places 1 to 3, a range for the remaining places, and the league name and icon. It also tints the
 * row's rectangles for league type 10 or for the player's active bucket.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuildSeasonRewardListItemBehaviour : MonoBehaviour {
    [SerializeField]
    private PackedSprite m_leagueIcon;

    [SerializeField]
    private SpriteText m_leagueName;

    [SerializeField]
    private SpriteText m_perWar;

    [SerializeField]
    private SpriteText m_1st;

    [SerializeField]
    private SpriteText m_2nd;

    [SerializeField]
    private SpriteText m_3rd;

    [SerializeField]
    private SpriteText m_other;

    [SerializeField]
    private GameObject m_shine;

    [SerializeField]
    private List<SolidRect> m_rects;

    private Color blueColor = new Color32(0x50, 0xc5, 0xff, 100);
    private Color lighterWhiteColor = new Color32(0xFF, 0xFF, 0xFF, 185);

    public void Init(SOLNOZO.Model.GuildLeagueStats stats, int activeBucketId) {
        m_perWar.SetText(stats.GetMinWarPrize().ToString() + "-" + stats.GetMaxWarPrize().ToString() + " $ge");

        // maxIndex is the last rewarded place, 5 plus the bonus places; 3 bonus places give 8, so
        // the "other" text shows place 4 to place 8.
        int maxIndex = stats.GetBonusPlacesCount() + 5;

        m_1st.SetText(stats.GetReward(1, maxIndex).ToString() + " $ge");
        m_2nd.SetText(stats.GetReward(2, maxIndex).ToString() + " $ge");
        m_3rd.SetText(stats.GetReward(3, maxIndex).ToString() + " $ge");
        m_other.SetText(stats.GetReward(4, maxIndex).ToString() + "-" + stats.GetReward(maxIndex, maxIndex).ToString() + " $ge");

        m_leagueName.SetText(stats.GetName());
        // League types count from 1, so the frame index is one lower.
        m_leagueIcon.SetFrame(0, stats.GetLeagueType() - 1);

        // Type 10 takes precedence over an activeBucketId match. A row matching neither keeps
        // whatever colours its rects already have, because none are reset here.
        if(stats.GetLeagueType() == 10) {
            m_shine.SetActive(true);
            for(int i = 0; i < m_rects.Count; i++) {
                m_rects[i].SetColor(blueColor);
            }
        } else if(stats.GetLeagueType() == activeBucketId) {
            for(int i = 0; i < m_rects.Count; i++) {
                m_rects[i].SetColor(lighterWhiteColor);
            }
        }
    }
}
