/*
 * Chooses which of the guild war page's variant screens is visible and drives the requests behind
 * them. Load picks a variant from the guild's war, cooldown and protection timestamps, the season
 * lock and the RunOldWars feature flag. SetActiveVariant shows that variant, loads it with
 * PlayerGuild and records the current and previous variants. When old wars run, an opponent list
 * is requested, and the response shows the choose variant, the info variant or a failure popup, or
 * polls again.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using SOLNOZO.Model;

public class WarPage : MonoBehaviour{
    [SerializeField] private LoadingVariant 	m_loadingVariant;
    [SerializeField] private InfoVariant 		m_infoVariant;
    [SerializeField] private ChooseVariant 		m_chooseVariant;
    [SerializeField] private DetailsVariant 	m_detailsVariant;
    [SerializeField] private TicketsVariant 	m_ticketsVariant;
    [SerializeField] private ParticipationVariant	m_participationVariant;
	[SerializeField] private InfoVariantAutomatedWars m_infoVariantAutomatedWars;


    /// <summary>
    /// Changes only through SetActiveVariant, when a non-null variant differs from the current one.
    /// The old current variant then becomes the previous one.
    /// </summary>
    private WarPageVariant m_currentActiveVariant;
    private WarPageVariant m_lastActiveVariant; //useful for returning to the last variant from the Participation page

    public Guild PlayerGuild{
        get; private set;
    }

    private List<Guild> m_opponents;


    public void Load(Guild guild, bool refresh = true){

        PlayerGuild = guild;
        if(guild == null){
            // If there is no player info, close the guild panel.
            var popup = GenericPopupBehaviour.GetPopup("Guild Panel");
            var guildPanel = popup.GetComponent<GuildPanelPopupBehaviour>();
            guildPanel.Close();
            return;
        }
		
		// Each flag compares a stored timestamp with the current time in milliseconds. A timestamp
		// still in the future means that state is active.
		bool IsInOngoingWar = guild.WarEndTimeStamp.GetTotalMiliseconds() > GameManager.GetTimeNowInMiliseconds();
		bool IsInGuildCooldown = guild.CooldownTimeStamp.GetTotalMiliseconds() > GameManager.GetTimeNowInMiliseconds();
        bool IsInGuildProtection = guild.ProtectionTimeStamp.GetTotalMiliseconds() > GameManager.GetTimeNowInMiliseconds();
		// If the guild is just too small to have war, show the Infovariant.
        if((guild.currentWarId > 0) && (IsInOngoingWar != false) && (refresh != false)){
            SetActiveVariant(m_ticketsVariant);
        }
        else if((guild.currentWarId > 0) && (IsInOngoingWar != false) && (refresh == false)){
            // Without refresh, the current variant is loaded again with the new guild instead of
            // switching to tickets.
            SetActiveVariant(m_currentActiveVariant);
		}
        else if((guild.IsTooSmallForWars() == true) || (WorldStats.GetInstance().GetUncategorizedStats().IsWarSeasonLockActive() == true) || ((guild.currentWarId > 0) && (IsInOngoingWar == false)) || (IsInGuildCooldown != false) || (IsInGuildProtection != false)){
			SetActiveVariant(m_infoVariant);
        }
		else if(FeatureExtensions.IsEnabled(Feature.RunOldWars, GameManager.Instance.PlayerData.AbGroup))
		{
			// Hides every variant while the opponent request runs. The response decides what to
			// show.
			SetActiveVariant(null);
			GetOpponents(false);
		}
		else
		{
			// RunOldWars is off on this path, so SetActiveVariant replaces this with the
			// automated-wars info variant.
			SetActiveVariant(m_infoVariant);
		}
    }

    public void OnWarStarting()
    {
        SetActiveVariant(m_loadingVariant);
    }

    private void SetActiveVariant(WarPageVariant variant){
		// With old wars off, every request for the info variant is redirected. In that case
		// m_currentActiveVariant holds the automated variant.
		if(!FeatureExtensions.IsEnabled(Feature.RunOldWars, GameManager.Instance.PlayerData.AbGroup))
		{
			if(variant == m_infoVariant)
				variant = m_infoVariantAutomatedWars;
		}

        // Variants are compared by reference, so at most one object stays active, and null
        // deactivates all of them.
        m_loadingVariant.gameObject.SetActive(variant == m_loadingVariant);
        m_infoVariant.gameObject.SetActive(variant == m_infoVariant);
		m_infoVariantAutomatedWars.gameObject.SetActive(variant == m_infoVariantAutomatedWars);
        m_chooseVariant.gameObject.SetActive(variant == m_chooseVariant);
        m_detailsVariant.gameObject.SetActive(variant == m_detailsVariant);
        m_ticketsVariant.gameObject.SetActive(variant == m_ticketsVariant);
        m_participationVariant.gameObject.SetActive(variant == m_participationVariant);

        if(variant != null){
            variant.Load(PlayerGuild);
            // Loading the current variant again leaves the history unchanged. For example, showing
            // Tickets and then Participation gives last Tickets and current Participation, and
            // ShowPreviousVariant swaps them back.
            if(variant != m_currentActiveVariant){
                m_lastActiveVariant = m_currentActiveVariant;
                m_currentActiveVariant = variant;
            }
        }
    }

    public void ShowPreviousVariant(){
        // With no previous variant recorded, this hides every variant and loads nothing.
        SetActiveVariant(m_lastActiveVariant);
    }

    // To be called by the choose variant button
	public void ShowDetailsVariant()
    {	
        SetActiveVariant(m_detailsVariant);
    }

    public void ShowParticipationVariant(){
        SetActiveVariant(m_participationVariant);
    }


    // To be called by the choose variant; fills the variant screen with opponents
    private void GetOpponents(bool search = false)
    {
        if (GameManager.Instance != null && GameManager.GetPlayerData() != null)
        {
            // FindOpponents sets the search flag. Load and the poll leave it false.
            GameManager.Instance.GetNetworkManager().GetListOfGuildsForWars(GameManager.GetPlayerData().gid, search, OnGetOpponentsRequestComplete);
        }
    }

    // Parameterless wrapper so the opponents request can be scheduled with Invoke
    private void PollOpponents(){
        GetOpponents(false);
    }

    // Find opponents button listener
    private void FindOpponents(){
        // The loading variant stays up until OnGetOpponentsRequestComplete picks the next variant.
        SetActiveVariant(m_loadingVariant);
        GetOpponents(true);
    }

    //called when the request for getting the opponents is complete
    private void OnGetOpponentsRequestComplete(GuildDataRequest req)
    {
        // A failed request leaves the screen as it is.
        if(req.Result == Request.ResultType.Success)
        {
			Debug.LogWarning("GuildDataRequest " + req.searchForGuildResponse);
		
            switch (req.searchForGuildResponse)
            {
                case GuildDataRequest.SearchGuildResponse.GuildsListReceived:
                GuildsListReceived(req.GuildList, req.guildPlaceInBucketSize, req.guildsWarSearchExpTime);
                    break;
                case GuildDataRequest.SearchGuildResponse.WarGuildListEmpty:
                    SetActiveVariant(m_infoVariant);
                    break;
                case GuildDataRequest.SearchGuildResponse.NoGuildsFound:
                    ShowFailPanel(GuildWarFailedPopupBehaviour.FailureReason.NoGuildsFoundForWar);
                    break;
                case GuildDataRequest.SearchGuildResponse.SearchInProgress:
                    // While the server is still searching, the request is repeated after 0.1
                    // seconds through PollOpponents, which Invoke calls by name.
                    Invoke("PollOpponents", 0.1f);
                    break;
                default:
                    // Any other response is shown as the at-war failure.
                    ShowFailPanel(GuildWarFailedPopupBehaviour.FailureReason.YouAtWar);
                    break;
            }
        }
    }
    private void GuildsListReceived(List<Guild> opponents, float guildPlaceInBucketSize, DateTime expirationTime){
        m_opponents = opponents;
        // The choose variant is activated and loaded before Fill gives it the opponents. Any guild
        // role above zero is passed as allowed to act.
        SetActiveVariant(m_chooseVariant);
        m_chooseVariant.Fill(m_opponents, GameManager.GetPlayerData().guildRole > 0, guildPlaceInBucketSize, expirationTime);
    }

    private void ShowFailPanel(GuildWarFailedPopupBehaviour.FailureReason reason)
    {
        var popup = GenericPopupBehaviour.GetPopup("GuildWarFailedPanel");
        popup.GetComponent<GuildWarFailedPopupBehaviour>().Display(reason);
    }

    void OnDisable(){
        SetActiveVariant(null);//When WarPage is closed, set currentShownVariant to null so on next load it does the correct flow.
    }

    private void MakeReadyForWar()
    {
        if(GameManager.Instance != null && GameManager.GetPlayerData() != null)
        {
            GameManager.Instance.MakeReadyForWar(this.PlayerGuild, OnChangeGuildWarStatusRequestComplete);
        }
    }

    private void OnChangeGuildWarStatusRequestComplete(GuildDataRequest req)
    {
        if(req.Result == Request.ResultType.Success)
        {
            // On success the status flips sign: 1 or more becomes -2, and anything lower becomes
            // 2. For example, 2 gives -2 and -2 gives 2.
            PlayerGuild.readyForWarStatus = (PlayerGuild.readyForWarStatus >= 1) ? -2 : 2;
        }
        else
        {
            // On failure, the server-side error key is sent to the scene object named
            // Notification.
            var notification = GameObject.Find("Notification").GetComponent<NotificationPanel>();
            notification.AddText("{error_serverside}");
        }

        // The info variant is shown whatever the result.
        this.SetActiveVariant(this.m_infoVariant);
    }
}
