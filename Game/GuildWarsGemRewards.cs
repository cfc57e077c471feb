/*
 * Popup listing guild league gem rewards, either as the full league table or as a five-row short
 * list around the guild's league, together with the player's score, the bucket average and the
 * bonus percentage. Display(Guild) stores the guild, opens the popup, requests the player's score
 * and shows the short list. The reply can arrive later and overwrites the "?" placeholders.
 * OnSwitchButton toggles between the two lists.
 */
using System.Collections.Generic;
using UnityEngine;
using SOLNOZO.Model;

public class GuildWarsGemRewards : GenericPopupBehaviour
{
    private enum State
    {
        FullList,
        ShortList
    }

    /// <summary>
    /// Tracks which list is visible so OnSwitchButton knows which one to show next.
    /// </summary>
    private State m_state = State.FullList;

    [SerializeField]
    private SpriteText MessageBannerText;

    [SerializeField]
    private Transform m_rewardsHolderFullList;
    [SerializeField]
    private Transform m_rewardsHolderShortList;
    
    [SerializeField]
    private GameObject m_holderFullList;
    [SerializeField]
    private GameObject m_holderShortList;

    [SerializeField]
    private GameObject m_rewardPrefab;

    [SerializeField]
    private SpriteText m_playerScore;
    [SerializeField]
    private SpriteText m_avarageScore;
    [SerializeField]
    private SpriteText m_totalBonus;

    /// <summary>
    /// The full list is built once and kept, while the short list is rebuilt on every display.
    /// </summary>
    private bool m_initializedElements = false;

    /// <summary>
    /// A value of -1 means the score reply has not arrived yet. While m_totalBonusVal is negative
    /// the short list shows "?".
    /// </summary>
    private int m_playerScoreVal = -1;
    private int m_avarageScoreVal = -1;
    private float m_totalBonusVal = -1;

    private Guild m_guild;

    public void Start()
    {
        base.Start();

        // Clears the button's configured method target so that presses reach OnClose through the
        // delegate only.
        CloseButton.GetComponent<UIButton>().scriptWithMethodToInvoke = null;
        CloseButton.GetComponent<UIButton>().SetValueChangedDelegate(OnClose);
    }

    public void Display(Guild guild)
    {
        // A null guild leaves the popup unopened, because the short list reads m_guild.bucketType.
        if (guild == null)
            return;

        m_guild = guild;

        Display();

        GameManager.Instance.GetGuildSeasonRewardsHelpPopup(OnResponseReceived);
    
        Display(State.ShortList);
    }

    private void Display(State state)
    {
        List<GuildLeagueStats> stats = WorldStats.GetInstance().GetGuildLeagueStats();
        m_holderFullList.SetActive(state == State.FullList);
        m_holderShortList.SetActive(state == State.ShortList);
        m_state = state;

        if (state == State.FullList && !m_initializedElements)
        {
            m_initializedElements = true;
            InstantiateList(m_rewardsHolderFullList, stats.Count - 1, 0);
        }
        else if (state == State.ShortList)
        {
            // ShortList
            int playerLeagueIndex = Mathf.Max(Mathf.Min(m_guild.bucketType, stats.Count - 3), 2);
            // The index above is clamped between 2 and stats.Count - 3 so that rows index-2 to
            // index+2 stay inside the table. With 10 leagues, bucket 0 gives rows 4 down to 0 and
            // bucket 9 gives rows 9 down to 5. Old rows are destroyed before the new ones are
            // added.
            foreach (Transform child in m_rewardsHolderShortList)
                Destroy(child.gameObject);
            InstantiateList(m_rewardsHolderShortList, playerLeagueIndex + 2, playerLeagueIndex - 2);

            if (m_totalBonusVal < 0)
            {
                m_playerScore.Text = "?";
                m_avarageScore.Text = "?";
                m_totalBonus.Text = "?";
            }
            else
            {
                m_playerScore.Text = m_playerScoreVal.ToString();
                m_avarageScore.Text = m_avarageScoreVal.ToString();
                // The bonus fraction is truncated to a whole percentage, so 0.257 shows as 25%.
                m_totalBonus.Text = (int)(m_totalBonusVal * 100) + "%";
            }
        }
    }

    private void InstantiateList(Transform listTransform, int startPos, int endPos)
    {
        List<GuildLeagueStats> stats = WorldStats.GetInstance().GetGuildLeagueStats();
        float posY = 0;
        // Builds rows from startPos down to endPos, each 80 units below the previous one, so
        // higher league indices are drawn on top. Both bounds are inclusive.
        for (int i = startPos; i >= endPos; i--)
        {
            GameObject newRewardObject = Instantiate(m_rewardPrefab) as GameObject;
            GuildSeasonRewardListItemBehaviour newReward = newRewardObject.GetComponent<GuildSeasonRewardListItemBehaviour>();            
            newReward.transform.parent = listTransform;
            newReward.transform.localPosition = new Vector3(0, posY, 0);
            newReward.transform.localScale = new Vector3(1, 1, 1);

            newReward.Init(stats[i], m_guild.bucketType);
            posY -= 80;
        }
    }

    private void OnResponseReceived(GuildGemRewardHelpRequest request)
    {
        m_playerScoreVal = request.TotalScore;
        m_avarageScoreVal = m_guild.BucketAvgScore;
        // The bonus comes from the guild's bucket average and maximum scores together with the
        // player's total score.
        m_totalBonusVal = GuildLeaguesRewardsStats.GetBonusValue(m_guild.BucketAvgScore, m_guild.BucketMaxScore, m_playerScoreVal);

        m_playerScore.Text = m_playerScoreVal.ToString();
        m_avarageScore.Text = m_avarageScoreVal.ToString();
        m_totalBonus.Text = (int)(m_totalBonusVal * 100) + "%";
    }

    public void OnSwitchButton()
    {
        if (m_state == State.ShortList)
        {
            Display(State.FullList);
        }
        else
        {
            Display(State.ShortList);
        }
    }

    public void OnHelpButton()
    {
        DetailsPopupBehaviour.DisplayDetails("{guildwars_gemrewards_help}");
    }

    public void OnClose(IUIObject obj)
    {
        Close();
    }
}
