/*
 * Drives the PvP page of the attack panel by switching between the attack button, the no-PvP text
 * and the league sections, showing the player's crowns and league reward, and counting down to the
 * end of the current sprint. EnableAttackButton(true) pulls crowns and league data from the
 * player. SetLeagueInfo then asks the network manager for the league list. When that request
 * succeeds, OnLeagueDataRequestCompleteHandler fills the next-league text and sets the sprint end
 * time that Update counts down every frame. UpdateState separately decides which section the
 * popup's state shows.
 */
using UnityEngine;
using System;
using SOLNOZO.Model;
using SOLNOZO.Helpers;
public class AttackPanelPvpPageBehaviour : MonoBehaviour
{
    [SerializeField]
	private GameObject m_noPvpText;
    [SerializeField]
	private GameObject m_attackButton;
	
    [SerializeField]
	private SpriteText m_crownsAmount;

    [SerializeField]
	private GameObject m_noGuildHall;
    [SerializeField]
	private GameObject m_leaguePage;
	
    [SerializeField]
	private SpriteText m_leagueTimer;
    [SerializeField]
	private GameObject m_leagueIconHolder;
    [SerializeField]
	private GameObject m_leagueNotAvailableHolder;
    [SerializeField]
	private SpriteText m_leagueReward;
    [SerializeField]
	private SpriteText m_crownsForNextLeague;
    [SerializeField]
	private PackedSprite m_leagueRewardIcon;
	
	/// <summary>
	/// Holds the default DateTime until a league request succeeds. Its ticks are then 0, so Update
	/// sees a negative time left and recomputes it once player data exists.
	/// </summary>
	private DateTime m_sprintEndDateTime;
	private void Start()
	{
		// This is the starting label text only; SetPlayerCrowns replaces it with text chosen from
		// the crown count.
		m_leagueNotAvailableHolder.transform.FindChild( "Label" ).GetComponent<SpriteText>().Text = "{attack_panel_get_crowns}";
	}
   	public void EnableAttackButton(bool tf)
   	{
   		m_attackButton.SetActive( tf );
		m_noPvpText.SetActive( !tf );
		if (tf)
		{
			// Without player data the buttons still toggle, but crowns and league info are left as
			// they were.
			if (GameManager.GetPlayerData() != null)
            {
                SetPlayerCrowns(GameManager.GetPlayerData().GetCrowns());
				SetLeagueInfo();
            }
		}
   	}
	
	public void UpdateState( AttackPanelPopupBehaviour.AttackPanelState state)
	{
		// Each of these four sections compares against a different state, so at most one is
		// visible. The crowns box is hidden only in the NoPvp state.
		m_noPvpText.SetActive( state == AttackPanelPopupBehaviour.AttackPanelState.NoPvp );
		m_noGuildHall.SetActive( state == AttackPanelPopupBehaviour.AttackPanelState.NoGuildHouse);
		m_leagueNotAvailableHolder.SetActive(state == AttackPanelPopupBehaviour.AttackPanelState.NoLeague);
		m_leaguePage.SetActive( state == AttackPanelPopupBehaviour.AttackPanelState.NoWar);
		m_crownsAmount.transform.parent.gameObject.SetActive(  state != AttackPanelPopupBehaviour.AttackPanelState.NoPvp);
	}
	
   	public void SetPlayerCrowns(int crowns){
   		
   		m_crownsAmount.Text = WorldStats.AddSpacesForBigNumbers(crowns.ToString()) + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Crowns);

        // Below 100 crowns the label asks the player to earn crowns; at 100 or more it reports
        // that the season has ended.
        if (crowns < 100)
        {
            m_leagueNotAvailableHolder.transform.FindChild("Label").GetComponent<SpriteText>().Text = "{attack_panel_get_crowns}";
        }
        else
        {
            m_leagueNotAvailableHolder.transform.FindChild("Label").GetComponent<SpriteText>().Text = "{attack_panel_season_ended}";
        }

        // The stamp on the fight button appears only when the player has exactly zero crowns.
        m_attackButton.transform.FindChild("ButtonFight").FindChild("ButtonStamp").gameObject.SetActive(crowns == 0);
   	}

    public void SetLeagueInfo()
    {
        // League info is filled only for a non-negative league id and a league type of 1 or more;
        // otherwise the league widgets keep their previous content.
        if (GameManager.GetPlayerData().leagueID >= 0 && GameManager.GetPlayerData().serverLeagueType > 0)
        {
            // The icon frame runs opposite to the league type: type 1 picks frame 5 and type 5
            // picks frame 1.
            m_leagueIconHolder.transform.FindChild("LeagueIcon").GetComponent<PackedSprite>().SetFrame(0, 6 - GameManager.GetPlayerData().serverLeagueType);
            GameManager.Instance.GetNetworkManager().GetLeagueList(GameManager.GetPlayerData().leagueID, OnLeagueDataRequestCompleteHandler);
            // League stats are zero-based, so type 1 reads index 0, and only the first reward
            // entry is shown.
            m_leagueReward.Text = "{attack_panel_top_reward} " + WorldStats.GetInstance().GetLeagueStats()[GameManager.GetPlayerData().serverLeagueType - 1].GetRewards()[0];
            m_leagueRewardIcon.SetFrame(0, 1);
            m_leagueRewardIcon.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
        }
    }

    public void OnLeagueDataRequestCompleteHandler(LeagueRequest req)
    {
        // Unity reports a destroyed component as equal to null, so a reply that arrives after this
        // page is destroyed is ignored.
        if (GameManager.GetPlayerData() != null && req.Result == Request.ResultType.Success &&
            this != null && gameObject != null)
        {
            int serverLeagueType = GameManager.GetPlayerData().serverLeagueType;
            m_sprintEndDateTime = WorldStats.GetInstance().CalculateCurrentSprintEndDateTime();
            // League types 3 and above show the crowns needed to leave the league; types 1 and 2
            // show the top-20 text instead.
            if (serverLeagueType > 2)
            {
                m_crownsForNextLeague.Text = "{attack_panel_next_league}: " + WorldStats.GetInstance().GetLeagueStats()[serverLeagueType - 1].GetMinCrownsToLeave() + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Crowns);
            }
            else
            {
                m_crownsForNextLeague.Text = "{attack_panel_top_20}";
            }
        }
    }

	void Update()
	{
        // Converts the end time to milliseconds, subtracts the current time and divides by 1000 to
        // get whole seconds; 90,500 ms remaining gives 90.
        int timeLeft = (int)((m_sprintEndDateTime.Ticks / TimeSpan.TicksPerMillisecond - GameManager.GetTimeNowInMiliseconds()) / 1000);
        if (timeLeft < 0 && GameManager.GetPlayerData() != null)
        {
            m_sprintEndDateTime = WorldStats.GetInstance().CalculateCurrentSprintEndDateTime();
            timeLeft = (int)((m_sprintEndDateTime.Ticks / TimeSpan.TicksPerMillisecond - GameManager.GetTimeNowInMiliseconds()) / 1000);
        }
        m_leagueTimer.Text = WorldStats.ConvertSecondsToStringDHM(timeLeft);
		
	}
}
