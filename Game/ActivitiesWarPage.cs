/*
 * Shows the player's guild war score and war-season standing on a tab page. Init takes the current
 * war from GameManager and derives the season window by counting SeasonLength days back from the
 * computed season end. The parameterless Show re-runs Init when asked to reload or when the cached
 * war is missing or no longer active. The three-argument Show then requests guild data over the
 * network and fills the panels in its callback before the page appears. SetupData starts further
 * asynchronous requests whose callbacks write scores later, and Update refreshes the season
 * countdown each frame.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Mathf = UnityEngine.Mathf;

using SOLNOZO.Model;

public class ActivitiesWarPage : Page
{
    private GuildWar       _currentWar;
    private DateTime       _seasonStartDate;
    private DateTime       _seasonEndDate;
    
    [SerializeField] private SpriteText SeasonTotalScore;
    [SerializeField] private SpriteText SeasonBracketAverage;
    [SerializeField] private SpriteText SeasonPerformanceBonus;
    [SerializeField] private SpriteText WarTotalScore;
    [SerializeField] private SpriteText WarGuildBestScore;
    [SerializeField] private SpriteText WarPerformanceBonus;
    [SerializeField] private SpriteText SeasonTimeLeft;
    [SerializeField] private UIProgressBar SeasonProgress;
    [SerializeField] private GameObject WarActive;
    [SerializeField] private GameObject NoWar;
    [SerializeField] private GameObject SeasonActive;
    [SerializeField] private GameObject NoSeason;
    [SerializeField] private GameObject InGuild;
    [SerializeField] private GameObject NoGuild;
    
    #region Page interface
    /// <summary>
    /// Always false, so Show always takes the network branch rather than showing an empty page.
    /// </summary>
    public override bool Empty
    {
        get { return false; }
    }

    public override Page Init(TabbedPopupBehaviour parent)
    {
        _currentWar = GameManager.Instance.currentWarData;
        _seasonEndDate = WorldStats.GetInstance().CalculateCurrentSeasonEndDateTime();
        // The start is the end minus SeasonLength whole days in ticks; a SeasonLength of 14 puts
        // the start exactly 14 days before the end.
        _seasonStartDate = new DateTime(_seasonEndDate.Ticks - TimeSpan.TicksPerDay * WorldStats.GetInstance().GetUncategorizedStats().SeasonLength);
        return base.Init(parent);
    }

    public void Show(GuildWar currentWar, DateTime seasonStartDate, DateTime seasonEndDate)
    {
        _currentWar = currentWar;
        _seasonStartDate = seasonStartDate;
        _seasonEndDate = seasonEndDate;
        if (Empty)
        {
            base.Show(false);
        }
        else
        {
            // The page only becomes visible once the guild request returns, because both SetupData
            // and base.Show run inside the callback.
            GameManager.Instance.GetNetworkManager().GetGuildData(GameManager.Instance.PlayerData.gid , delegate(GuildDataRequest req)
            { 
                SetupData(req.GuildData);
                // base.Show calls Page.Show, which only activates the game object, instead of the
                // override that could re-run Init.
                base.Show(false);
            });
        }
    }

    private void SetupData(Guild guild)
    {
        // With no guild only the NoGuild panel is switched on, and the war and season panels keep
        // whatever state they had.
        if (guild == null)
        {
            InGuild.SetActive(false);
            NoGuild.SetActive(true);
            return;
        }
        InGuild.SetActive(true);
        NoGuild.SetActive(false);
        
        // War
        if (_currentWar != null && _currentWar.IsActive(GameManager.GetTimeNowInMiliseconds()))
        {
            WarActive.SetActive(true);
            NoWar.SetActive(false);

            // The total score appears at once from player data, while the best score and bonus are
            // filled in when the war data callback arrives.
            WarTotalScore.SetText(GameManager.Instance.PlayerData.WarScore.Get().ToString());

            var wdp = new GuildWarDataProvider();
            wdp.GetWarDataAsync(_currentWar, guild, delegate(List<WarMember> warMembers)
            {
                // bestScore starts at the player's own score, so it is never below it; worstScore
                // starts at int.MaxValue and keeps that value when the member list is empty.
                var bestScore = GameManager.Instance.PlayerData.WarScore.Get();
                var worstScore = int.MaxValue;
                for (int i = 0; i < warMembers.Count; ++i)
                {
                    var currentMember = warMembers[i];
                    bestScore = Mathf.Max(currentMember.finalScore, bestScore);
                    worstScore = Mathf.Min(currentMember.finalScore, worstScore);
                }
                WarGuildBestScore.SetText(bestScore.ToString());
                // The Smoothstep value for the player's score between worst and best feeds a Lerp
                // between MinWarBonus and MaxWarBonus. The gem reward is scaled by one plus that
                // bonus and rounded up, so a reward of 100 with a bonus of 0.105 gives 110.5,
                // shown as 111.
                var currentProgress = MathUtilities.Smoothstep(worstScore, bestScore, GameManager.Instance.PlayerData.WarScore.Get());
                var gemReward = (int)Math.Ceiling(_currentWar.GetGemReward() * (1f + MathUtilities.Lerp(GameParams.MinWarBonus(), GameParams.MaxWarBonus(), currentProgress)));
                WarPerformanceBonus.SetText(gemReward.ToString());
            });
        }
        else
        {
             WarActive.SetActive(false);
             NoWar.SetActive(true);
        }
        
        // Season
        if (!(WorldStats.GetInstance().GetUncategorizedStats().IsWarSeasonLockActive()))
        {
            // The season panels show only while the war-season lock is off; Update checks the same
            // condition before touching the countdown.
            SeasonActive.SetActive(true);
            NoSeason.SetActive(false);
            
            SeasonBracketAverage.SetText(guild.BucketAvgScore.ToString());

            // One request is made per war in the season. Each callback adds the player's
            // finalScore to the shared sum and rewrites the label, so the total grows as responses
            // arrive, in whatever order they come.
            IProvideGuildWarData wdp = new GuildWarDataProvider();
            wdp.GetAllWarsInCurrentSeasonAsync(guild, delegate(List<GuildWar> wars)
            {
                int sum = 0;
                foreach (var currentWar in wars)
                {
                    wdp.GetWarDataAsync(currentWar, guild, delegate(List<WarMember> warMembers)
                    {
                        foreach (var warMember in warMembers)
                        {
                            if (warMember.id == GameManager.Instance.PlayerData.id)
                            {
                                sum += warMember.finalScore;
                                SeasonTotalScore.SetText(sum.ToString());
                            }
                        }
                    });
                }
            });
            
            // The bonus fraction is scaled by 10000 and truncated, then divided by 100 for
            // display, so 0.12345 becomes 1234 and is shown as "+12.34%".
            int bonusPercentage = (int)(GuildLeaguesRewardsStats.GetBonusValue(guild.BucketAvgScore, guild.BucketMaxScore, GameManager.Instance.PlayerData.WarScore.Get()) * 10000);
            SeasonPerformanceBonus.SetText("+" + (bonusPercentage/100f) + "%");
        }
        else
        {
            SeasonActive.SetActive(false);
            NoSeason.SetActive(true);
        }
    }

    public override void Show(bool reload = false)
    {
        // Re-initialising picks up the war now held by GameManager and recomputes the season start
        // and end dates.
        if (reload || _currentWar == null || !_currentWar.IsActive(GameManager.GetTimeNowInMiliseconds()))
        {
            // We want to Init() only if the player created a new war of the wat timeout on this one
            Init(Parent);
        }
        Show(_currentWar, _seasonStartDate, _seasonEndDate);
    }
    
    public void Update()
    {
        if (!(WorldStats.GetInstance().GetUncategorizedStats().IsWarSeasonLockActive()))
        {
            // Both values are in milliseconds; a 10-day season with 2.5 days left gives a progress
            // of 1 - 0.25 = 0.75, and the remaining time is divided by 1000 to get seconds for the
            // label.
            var totalTime = _seasonEndDate.GetTotalMiliseconds() - _seasonStartDate.GetTotalMiliseconds();
            var remainingTime = _seasonEndDate.GetTotalMiliseconds() - GameManager.GetTimeNowInMiliseconds();
            
            SeasonTimeLeft.SetText("{time_left}: " + WorldStats.ConvertSecondsToStringDHM((int)(remainingTime / 1000L)));
            SeasonProgress.Value = 1f - (remainingTime / (float) totalTime);
        }
    }

    public void OnWarDetails()
    {
        // The tabbed popup is closed before the Guild Panel opens on its War page.
        Parent.Close();
        GenericPopupBehaviour.GetPopup("Guild Panel").GetComponent<GuildPanelPopupBehaviour>().Display(GuildPanelPopupBehaviour.Page.War, true);
    }

    public void OnSeasonDetails()
    {
        // Same as the war details button, but the Guild Panel opens on its Season page.
        Parent.Close();
        GenericPopupBehaviour.GetPopup("Guild Panel").GetComponent<GuildPanelPopupBehaviour>().Display(GuildPanelPopupBehaviour.Page.Season, true);
    }
    #endregion Page Interface
}
