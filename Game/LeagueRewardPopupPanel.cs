/*
 * Shows a one-off popup announcing the league reward the player earned when a sprint or a season
 * ended. Update polls the player data each frame; when a reward is pending it reads the league and
 * rank, acknowledges the reward, claims it over the network, and picks the sprint or season
 * wording. RegisterDisplay then fills the labels and queues OnScreenIsEmpty with the notification
 * manager, so the popup only appears once the screen has no other notification. OnDestroy removes
 * that queued callback again.
 */
using SOLNOZO.Model;
using UnityEngine;

public class LeagueRewardPopupPanel : GenericPopupBehaviour
{
   public SpriteText rankLabel;
   public SpriteText reward;

   public SpriteText title;
   private int league, rank;
   private bool endOfSeason;
   public GameObject seasonEnd, sprintEnd;
   public UIPanel titlePanel;

	public LeagueRewardPopupPanel()
	{
	}

   private new void Awake()
   {
      // Set before base.Awake is called.
      this.desactivateOnClose = false;
      base.Awake();
   }

   public void RegisterDisplay()
   {
      GameManager.Instance.notificationManager.RegisterInQueue(OnScreenIsEmpty);

      if(endOfSeason)
      { 
         title.Text = "{league_reward_season_finished}";
         titlePanel.Dismiss();
      }
      else
      {
         title.Text = "{league_reward_sprint_finished}";
         titlePanel.BringIn();
      }

      seasonEnd.SetActive(endOfSeason);
      sprintEnd.SetActive(!endOfSeason);

      // rank is zero-based, so the top player (rank 0) is shown as 1.
      rankLabel.Text = (rank + 1).ToString();
      reward.Text = WorldStats.GetInstance().GetLeagueReward(league, rank) + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Beer);
   }

   public void OnScreenIsEmpty()
   {
      Display();
      SoundManager.Instance.PlaySound(104);
   }

   public new void Update()
   {
		// Skipped when the game runs inside the admin tool, so no reward is claimed there.
		if (GameManager.GetPlayerData() != null && GameManager.GetPlayerData().HasLeagueReward() &&!GameManager.Instance.isPlayedInAdminTool)
      {
         league = GameManager.GetPlayerData().rewardLeagueType;
         rank = GameManager.GetPlayerData().rewardLeagueRank;

         // Autosave is paused while the reward is acknowledged and claimed. The call after the
         // catch resumes it on every path, including when a step throws.
         GameManager.Instance.CancelPlayerDataAutoSave();
         try
         {
            int gems = WorldStats.GetInstance().GetLeagueReward(league, rank);
            // The reward is acknowledged even when it is worth zero gems. Only a positive amount
            // is claimed and shown.
            GameManager.GetPlayerData().AcknowledgeReward();

            if (gems > 0)
            {
               GameManager.Instance.GetNetworkManager().ClaimLeagueReward(GameManager.GetPlayerData(), 0, null);
               GameManager.Instance.ResumePlayerDataAutosave();

               if (ImportantGameObjectHolder.editUIManager != null)
               {
                   ImportantGameObjectHolder.editUIManager.UpdatePlayerData();
               }

               // A season has ended when the client still has a league but the server no longer
               // assigns one (type 0).
               endOfSeason = GameManager.GetPlayerData().clientLeagueType != 0 && GameManager.GetPlayerData().serverLeagueType == 0;
               RegisterDisplay();
            }
         }
         catch
         {
         }
         GameManager.Instance.ResumePlayerDataAutosave();
      }

      base.Update();
   }

   public override void Close()
   {
      base.Close();
   }

   public void OnDestroy()
   {
      GameManager.Instance.notificationManager.UnregisterFromQueue(OnScreenIsEmpty);
   }
}
