/*
 * Shows a grid of all six league tiers, each with its entry requirement, its first reward and its
 * short name, plus a countdown to the end of the season. The cards are built once, on the first
 * Display, and kept for later openings. Update refreshes the countdown each frame while the panel
 * is visible. Close returns either to the attack panel or to the League Panel, depending on the
 * flag passed to Display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLNOZO.Model;
using UnityEngine;

/// <summary>
/// Class to hold everything having to do with the Leagues List Panel.
/// It is opened from the Leagues Panel and displays all the leagues and details that go along with it.
/// </summary>
public class LeaguesListPopupBehaviour : GenericPopupBehaviour
{
    public bool isPanelVisible;
    /// <summary>
    /// Set by Display and read by Close to choose which panel to reopen.
    /// </summary>
    private bool returnToAttackPanel;
    /// <summary>
    /// Guards the card building, so reopening the panel doesn't add a second set of six cards.
    /// </summary>
    private bool itemsWereAdded;
    public GameObject leagueDetailsPrefab;
    public SpriteText seasonEnd;
    public DateTime seasonEndTime;

    /// <summary>
    /// Opens the panel and fills it with all the info it will display.
    /// </summary>
    public void Display(bool returnToAttackPanel)
    {
        isPanelVisible = true;
        seasonEndTime = WorldStats.GetInstance().CalculateCurrentSeasonEndDateTime();
        base.Display();
        if (!itemsWereAdded)
        {
            itemsWereAdded = true;
            List<LeaguesStats> LeagueStats = WorldStats.GetInstance().GetLeagueStats();

            // Cards fill a 3x2 grid: i 0-2 form the top row (y 240) and i 3-5 the bottom row (y
            // -220). i%3 gives the column: 0 → x -420, 1 → x 0, 2 → x 420. For example, i=4 lands
            // at (0, -220).
            for (int i = 0; i < 6; i++)
            {
                GameObject leagueDetailsInstance = Instantiate(leagueDetailsPrefab, Vector3.zero, Quaternion.identity) as GameObject;
                leagueDetailsInstance.transform.parent = transform;
                float x = 0;
                float y = 0;
                if (i < 3)
                {
                    y = 240; // i.e. 1 - 3, the top row
                }
                else
                {
                    y = -220;
                }

                if (i % 3 == 0)
                {
                    x = -420;
                } // column 2 is where x = 0;
                else if (i % 3 == 2)
                {
                    x = 420;
                }
                leagueDetailsInstance.transform.localPosition = new Vector3(x, y, -0.1f);

                LeagueDetailsBehaviour leagueDetailsBehaviour = leagueDetailsInstance.GetComponent<LeagueDetailsBehaviour>();
                // The stats list is read in reverse (5 - i), so card i=0 uses LeagueStats[5] and
                // card i=5 uses LeagueStats[0].
                leagueDetailsBehaviour.SetLeague(i + 1);

                // Only true for i=5, the last card. It shows the top-20 text instead of a minimum
                // crown count.
                if (6 - i == 1)
                {
                    leagueDetailsBehaviour.requiredValue.Text = "{leagues_top_20_crowns}";
                } // i.e. top league
                else
                    leagueDetailsBehaviour.requiredValue.Text = " + " + LeagueStats[5 - i].GetMinCrownsToEnter() + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Crowns);
                // Only the first entry of each league's reward list is shown.
                leagueDetailsBehaviour.rewardValue.Text = LeagueStats[5 - i].GetRewards()[0] + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Beer);
                leagueDetailsBehaviour.leagueName.Text = "{League_" + LeagueStats[5 - i].GetLeagueType() + "_Short}";
            }

        }
        this.returnToAttackPanel = returnToAttackPanel;
    }

	private new void Update()
	{
		if (isPanelVisible && seasonEnd != null)
		{
			// DateTime ticks are 100 ns, so dividing by 10000 gives milliseconds. Subtracting the
			// current time and dividing by 1000 gives whole seconds left. For example, an end
			// 90,000 ms ahead shows 90 seconds.
			int time = (int)(((seasonEndTime.Ticks / 10000) - GameManager.GetTimeNowInMiliseconds()) / 1000);
			// Once the stored end has passed, the next season's end is calculated, so the
			// countdown never shows a negative time.
			if (time < 0)
			{
				seasonEndTime = WorldStats.GetInstance().CalculateCurrentSeasonEndDateTime();
				time = (int)((seasonEndTime.Ticks / 10000L - GameManager.GetTimeNowInMiliseconds()) / 1000L);
			}

			seasonEnd.Text = WorldStats.ConvertSecondsToStringDHM(time);
		}
		base.Update();
	}

   public void Close()
   {
      isPanelVisible = false;
      if (returnToAttackPanel)
      {
         base.Close();
         AttackPanelPopupBehaviour attackPanel = GameObject.Find("Attack Panel").GetComponent<AttackPanelPopupBehaviour>();
         attackPanel.Display();
      }
      else
      {
         CloseWithoutFading();
         LeaguesPopupBehaviour leaguePanel = GetPopupWithoutActivation("League Panel").GetComponent<LeaguesPopupBehaviour>();
         leaguePanel.Display();
      }
   }
}
