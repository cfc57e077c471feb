/*
 * Shows the previous season's top guilds and their gem rewards. Update polls once a minute, and
 * once a cooldown after the season start has passed, it asks the network for winners with
 * RegisterDisplay as the callback. RegisterDisplay fills the rows and queues the display for when
 * the screen is free. OnScreenIsEmpty then shows the popup and plays a sound, and OnDestroy
 * removes that queued callback.
 */
using System;

public class GuildSeasonRewardsPanelBehaviour : GenericPopupBehaviour {
	public SpriteText[] names;
	public SpriteText[] rewards;

    private const int COOLDOWN_MINUTES_AFTER_START_NEW_SEASON = 15;

    private void Awake()
    {
        // Set before base.Awake runs.
        this.desactivateOnClose = false;
        base.Awake();
    }

    public void RegisterDisplay(GuildDataRequest request)
    {
        // The season id is recorded before the reply is checked, so even a short reply marks this
        // season.
        GameManager.GetPlayerData().lastParticipatedSeasonID = SOLNOZO.Model.WorldStats.GetInstance().GetCurrentSeasonID();

        string[] data = request.SeasonRewardValues;
        // The data is a flat list of name/reward pairs. With fewer than 3 entries the texts stay
        // untouched and nothing is queued.
        if (data.Length < 3)
        {
            return;
        }

        for (int i = 0; i < names.Length; i++)
        {
            // Row i needs both data[2i] and data[2i+1]; a length of 5 fills rows 0 and 1 and
            // clears the rest.
            if (data.Length > 2 * i + 1)
            {
                names[i].Text = (i + 1).ToString() + ". " + data[2 * i];
                rewards[i].Text = data[2 * i + 1] + " " + SOLNOZO.Model.WorldStats.GetCurrencyCharacter(SOLNOZO.Model.ShopStats.Currency.Gems);
            }
            else
            {
                names[i].Text = String.Empty;
                rewards[i].Text = String.Empty;
            }
        }

        GameManager.Instance.notificationManager.RegisterInQueue(new OnSceenIsEmpty(OnScreenIsEmpty));
    }

    public void OnScreenIsEmpty()
    {
        Display();
        SoundManager.Instance.PlaySound(104);
    }

    /// <summary>
    /// Starts at 0, so the first Update runs the check at once.
    /// </summary>
    long timeStamp;
    public void Update()
    {
        if (GameManager.GetTimeNowInMiliseconds() - timeStamp > 60000)
        {
            if (GameManager.GetPlayerData() != null && !GameManager.GetPlayerData().HasSeenSeasonSummary() && !GameManager.Instance.isPlayedInAdminTool)
            {
                // Ticks / 10000 turns 100 ns ticks into milliseconds. Season length minus minutes
                // remaining gives minutes elapsed: with 7 days (10080), 10070 remaining means 10
                // elapsed and no fetch, while 10060 remaining means 20 elapsed and a fetch.
                DateTime endDate = SOLNOZO.Model.WorldStats.GetInstance().CalculateCurrentSeasonEndDateTime();
                //Get number of minutes between now and next season start
                int minutesPerSeason = (int)((endDate.Ticks / 10000 - GameManager.GetTimeNowInMiliseconds()) / 60000);
                //season length in minutes
                int currentSeasonLength = (SOLNOZO.Model.WorldStats.GetInstance().GetUncategorizedStats().SeasonLength * 24 * 60);
                //Tries to retrieve the winners only after last cooldown period
                if (currentSeasonLength - minutesPerSeason > COOLDOWN_MINUTES_AFTER_START_NEW_SEASON)
                {
                    if (GameManager.GetPlayerData().IsEligableToSeeSeasonSummary())
                    {
                        // This request repeats every minute for as long as these conditions hold.
                        GameManager.Instance.GetNetworkManager().GetSeasonWinners(GameManager.GetPlayerData().gid, this.RegisterDisplay);
                    }
                    else
                    {
                        // A player who is not eligible gets this season's id recorded instead of a
                        // fetch.
                        GameManager.GetPlayerData().lastParticipatedSeasonID = SOLNOZO.Model.WorldStats.GetInstance().GetCurrentSeasonID();
                    }
                }
            }
            timeStamp = GameManager.GetTimeNowInMiliseconds();
        }
        base.Update();
    }

    public override void Close()
    {
        base.Close();
    }

	public void OnDestroy()
	{
		// Removes the queued callback that RegisterDisplay added.
		GameManager.Instance.notificationManager.UnregisterFromQueue (OnScreenIsEmpty);
	}
}
