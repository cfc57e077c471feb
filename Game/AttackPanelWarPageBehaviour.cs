/*
 * Shows the guild-war page of the attack panel. Display fills crowns, ticket count and star
 * progress, and puts the page into its loading look with the PvP button hidden. FillWarData then
 * stores the war, reveals the war info and colours both guild scores. After that, Update redraws
 * the remaining war time every frame. Calling Display again returns the page to the loading look,
 * but the stored war is kept.
 */
using System;
using UnityEngine;
using SOLNOZO.Model;

public class AttackPanelWarPageBehaviour : MonoBehaviour
{
	/// <summary>
	/// Stays null until FillWarData gets a war, and while it is null Update writes no timer text.
	/// </summary>
	GuildWar m_war;
    [SerializeField]
    private GameObject m_pvpButton;
    [SerializeField]
    private GameObject m_guildFightButton;
    [SerializeField]
    private GameObject m_warLoading;
    [SerializeField]
    private GameObject m_warInfo;
    [SerializeField]
    private SpriteText m_guildName1;
    [SerializeField]
    private SpriteText m_guildName2;
    [SerializeField]
    private SpriteText m_score1;
    [SerializeField]
    private SpriteText m_score2;
    [SerializeField]
    private SpriteText m_warEndTimer;
    [SerializeField]
    private UIProgressBar m_compassBar;
    [SerializeField]
    private SpriteText m_compassAmount;
    [SerializeField]
    private SpriteText m_crownsAmount;

    /// <summary>
    /// The string forms of these colours are put in front of score text, so the leading score is
    /// shown green and the trailing one red.
    /// </summary>
    Color Green = new Color(206f / 255f, 235f / 255f, 81f / 255f, 255f/ 255f);
    Color Red = new Color(1f, 58f / 255f, 12f/ 255f, 255f/ 255f);

   	public void Display(Player playerData){
   		if (playerData == null)
   			return ;
   		
        int starsEarned = playerData.War.StarsEarned;
        int starsNeeded =  playerData.War.StarsToNextLevel;
		m_warInfo.SetActive(false);
		m_warLoading.SetActive(true);
   		m_pvpButton.SetActive(false);
        // The guild fight button appears only while at least one ticket remains.
        m_guildFightButton.SetActive((playerData.War.TicketsCurrent > 0));
   		m_crownsAmount.Text = WorldStats.AddSpacesForBigNumbers(playerData.GetCrowns().ToString()) + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Crowns);
   		
   		m_compassAmount.Text = playerData.War.TicketsCurrent + "$co";
   	  	
   		// Float division gives the bar fraction, so 3 stars of 10 gives 0.3. With zero stars
   		// needed the result is Infinity or NaN rather than an exception.
   		m_compassBar.Value = (float)starsEarned/starsNeeded;
   		m_compassBar.Text = starsEarned + "/" + starsNeeded + "$st";
   		
   	}

   	public void FillWarData(GuildWar war)
   	{
   		// A null war leaves the page in its loading look.
   		if (war == null)
   			return;
   		m_war = war;
   		m_pvpButton.SetActive(true);
   		m_warLoading.SetActive(false);
   		m_warInfo.SetActive(true);
   		m_guildName1.Text = war.guildName;
   		m_guildName2.Text = war.oponentGuildName;
   		// Each score is prefixed by its own comparison: with 5 against 3 the first is green and
   		// the second red, and a tie gets no colour prefix.
   		m_score1.Text = (war.guildScore > war.oponentGuildScore ? Green.ToString() : 
   		                                                  (war.guildScore < war.oponentGuildScore ? Red.ToString() : "")) + 
								war.guildScore.ToString();
   		m_score2.Text = (war.oponentGuildScore > war.guildScore ? Green.ToString() : 
   		                                                  (war.oponentGuildScore < war.guildScore ? Red.ToString() : "")) + 
								war.oponentGuildScore.ToString();
   		
   		
   	}
	
	void Update()
	{
        if (m_war != null)
        {
            // The remaining seconds are computed like the PvP sprint timer, from end-time ticks in
            // milliseconds minus the current time, divided by 1000.
            m_warEndTimer.Text = WorldStats.STANDARD_ORANGE + "{attack_panel_war_time}: " + Color.white +
                                WorldStats.ConvertSecondsToString((int)((m_war.endTimeStamp.Ticks / TimeSpan.TicksPerMillisecond - GameManager.GetTimeNowInMiliseconds()) / 1000));
        }
	}
}
