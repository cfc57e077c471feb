/*
 * Shows the result popup for a finished guild war that arrives as a gift. Display sends two
 * requests that report to one handler: the war data and this player's own points. The popup is
 * filled only after both have arrived, in either order. FillData then queues OnScreenIsEmpty with
 * the notification manager to show the popup. The OK button applies the crown change, and honor
 * experience on a win, then acknowledges the gift so it is not offered again.
 */
using UnityEngine;

using SOLNOZO.Model;

public class GuildWarsEnd : GenericPopupBehaviour
{
    public SpriteText Title;
    public SpriteText Name1;
    public SpriteText Name2;
    public SpriteText Score1;
    public SpriteText Score2;
    public SpriteText GemReward;
    public SpriteText CrownsReward;
    public SpriteText HonorReward;
    public SpriteText Result;
    public PackedSprite GemIcon;
    public PackedSprite CrownsIcon;
    public PackedSprite HonorIcon;


    public GameObject VictoryPage;
    public GameObject DefeatPage;
    public UIButton OkButton;
    public UIButton ButtonShare;

    private Gift gift;
    private GuildWar war;
    /// <summary>
    /// This player's own points from the "gsmp" response; the honor reward is worked out from them.
    /// </summary>
    private int points;
    /// <summary>
    /// Kept separately because a valid points value can be 0, so points alone cannot show that the
    /// response came in.
    /// </summary>
    private bool pointsReceived;

    Color Green = new Color(0.807843137f, 0.921568627f, 0.317647059f);
    Color Red = new Color(1f, 0.227450980f, 0.047058824f);

    public void Display(Gift gift)
    {
        this.gift = gift;

        GameManager.Instance.GetNetworkManager().GetGuildWarData(gift.warId, gift.gid,
                                                                 OnGuildDataRequestCompleteHandler);
        // Both requests share one handler, which tells them apart by req.Method.
        GameManager.Instance.GetNetworkManager().GetGuildWarSinglePoints(gift.gid, gift.warId, GameManager.GetPlayerData().id, OnGuildDataRequestCompleteHandler);

    }

    public void OnGuildDataRequestCompleteHandler(GuildDataRequest req)
    {
        if (req.Result == Request.ResultType.Success)
        {
            if (req.Method == "ggw")
			{
				war = req.GuildWarData;
                // Achievements are updated as soon as the war data arrives, before the popup is
                // filled or shown.
                GameManager.GetPlayerData().UpdateGuildWarAchievements(req.playerScore.Get());
			}

			if(req.Method == "gsmp")
			{
				points = req.singleMemberPoints;
				pointsReceived = true;
			}
        }
        else
        {
			// On a failed request, the gift is acknowledged and the popup is never shown.
			EditUIManager editUIManager = ImportantGameObjectHolder.editUIManager;
            editUIManager.RewardAcknowledged(gift.giftId);
            editUIManager.UpdatePlayerData();
            GameManager.Instance.TrySendGiftsUpdate();
        }
        // Runs only after both responses have arrived: war is still null until "ggw" succeeds.
        if(war != null && pointsReceived)
		{
            FillData();
		}
    }

    public void FillData()
    {
        Title.Text = war.Win() ? "{guildwar_victory}" : (war.Lost() ? "{guildwar_defeat}" : "{guildwar_draw}");
        Name1.Text = war.guildName;
        Name2.Text = war.oponentGuildName;
        // The own score gets the string form of Green on a win and Red on a loss, and no prefix on
        // a draw; the opponent's score gets the opposite colour.
        Score1.Text = (war.Draw() ? string.Empty : (war.Win() ? Green : Red).ToString()) + war.guildScore;
        Score2.Text = (war.Draw() ? string.Empty : (war.Win() ? Red : Green).ToString()) + war.oponentGuildScore;
        Result.Text = (war.Win()) ? "{guildwar_you_won}:" : (war.Draw() ? "{guildwar_no_reward}" : "{guildwar_you_lost}:");
        Result.gameObject.SetActive(true);
        VictoryPage.SetActive(war.Win());
        DefeatPage.SetActive(!war.Win());
        GemIcon.gameObject.SetActive(war.Win());
        HonorIcon.gameObject.SetActive(war.Win());
        GemReward.gameObject.SetActive(war.Win());
        // Gem and honor rows show only on a win; on a draw, the last branch also hides the crowns
        // row and Result.
        HonorReward.gameObject.SetActive(war.Win());
        if (war.Win())
        {
            GemReward.Text = "+" + war.GetGemReward();
            CrownsReward.Text = "+" + war.GetCrownsReward();
            // Honor is five per point, capped at 2000: 150 points give +750, and 500 points give
            // +2000.
            HonorReward.Text = (points > 0)? "+" + (Mathf.Min(points * 5, 2000)) : "+0";

            // Rows are laid out right to left from startX. With GetLength values 3 (gems), 4
            // (honor) and 3 (crowns), width is 16.5 and startX is 217.5. The honor text then goes
            // to 182.5, the crowns icon to 32.5, the crowns text to -2.5, the gem icon to -122.5
            // and the gem text to -157.5.
            var width = GemReward.GetLength() + HonorReward.GetLength() + CrownsReward.GetLength() + 6.5f;
            var itemWidth = 30.0f;

            var startX = width * itemWidth / 2.0f - itemWidth;
            HonorIcon.transform.localPosition = new Vector3(startX, HonorIcon.transform.localPosition.y, HonorIcon.transform.localPosition.z);
            startX -= itemWidth + 5;
            HonorReward.transform.localPosition = new Vector3(startX, HonorReward.transform.localPosition.y, HonorReward.transform.localPosition.z);

            startX -= (itemWidth * HonorReward.GetLength() + itemWidth);
            CrownsIcon.transform.localPosition = new Vector3(startX, CrownsIcon.transform.localPosition.y, CrownsIcon.transform.localPosition.z);
            startX -= itemWidth + 5;
            CrownsReward.transform.localPosition = new Vector3(startX, CrownsReward.transform.localPosition.y, CrownsReward.transform.localPosition.z);

            startX -= (itemWidth * CrownsReward.GetLength() + itemWidth);
            GemIcon.transform.localPosition = new Vector3(startX, GemIcon.transform.localPosition.y, GemIcon.transform.localPosition.z);
            startX -= itemWidth + 5;
            GemReward.transform.localPosition = new Vector3(startX, GemReward.transform.localPosition.y, GemReward.transform.localPosition.z);

        }
        else if (war.Lost())
        {
            CrownsReward.Text = "-" + war.GetCrownsLost();
            // A loss shows only the crowns row, placed as a fixed pair around the centre.
            CrownsIcon.transform.localPosition = new Vector3(18.0f, CrownsIcon.transform.localPosition.y, CrownsIcon.transform.localPosition.z);
            CrownsReward.transform.localPosition = new Vector3(-18.0f, CrownsReward.transform.localPosition.y, CrownsReward.transform.localPosition.z);
        }
        else
        {
            CrownsReward.gameObject.SetActive(false);
            CrownsIcon.gameObject.SetActive(false);
            Result.gameObject.SetActive(false);
        }
		GameManager.Instance.notificationManager.RegisterInQueue(OnScreenIsEmpty);
    }

	public void OnScreenIsEmpty()
	{
		// A gift listed in giftsToIgnore is never shown, and its handlers are never attached.
		if (GameManager.GetPlayerData().giftsToIgnore.Contains(gift.giftId))
		{
			return;
		}

        if (war.Lost())
        {
            ButtonShare.gameObject.SetActive (false);
        }
        else
        {
            ButtonShare.gameObject.SetActive (true);
        }

        // Share stays hidden on a loss, and also whenever there is no Facebook login.
        if (!FB.IsLoggedIn)
        {
            ButtonShare.gameObject.SetActive(false);
        }

        Display();
        OkButton.SetValueChangedDelegate(OnButtonOk);
        ButtonShare.SetValueChangedDelegate(OnShareButton);
        SoundManager.Instance.PlaySound (SoundList.Rewards);
    }

    public void OnButtonOk(IUIObject button)
    {
		bool isHonorPopupOpened = false;
        if (war.Win())
        {
            // Only crowns and honor are added here.
            GameManager.GetPlayerData().AddCrowns(war.GetCrownsReward());

			if(points > 0)
			{
				// The level check comes first, so AddHonorExperience is not called once the
				// player's honor level is not below the count of honor stats. A true result opens
				// the level-up popup, which receives the previous level.
				if(GameManager.GetPlayerData().GetHonorLevel() < WorldStats.GetInstance().GetHonorStats().Count && GameManager.GetPlayerData().AddHonorExperience(Mathf.Min(points * 5, 2000)))
				{
                    CloseWithoutFading();
					isHonorPopupOpened=true;
					HonorLevelUpBehaviour honorLevelPopup = GenericPopupBehaviour.GetPopup("HonorLevelUp").GetComponent<HonorLevelUpBehaviour>();
					// The popup already closed without fading, so isHonorPopupOpened stops Close
					// below from running as well.
					honorLevelPopup.RegisterDisplay(GameManager.GetPlayerData().GetHonorLevel() - 1);
				}
				else
				{
					RateGamePopup.ShowDuringGameplay();
				}
			}
        }
        else if (war.Lost())
        {
            GameManager.GetPlayerData().RemoveCrowns(war.GetCrownsLost());
        }

        EditUIManager editUIManager = ImportantGameObjectHolder.editUIManager;
        editUIManager.RewardAcknowledged(gift.giftId);
        editUIManager.UpdatePlayerData();
        GameManager.Instance.TrySendGiftsUpdate();
		if(!isHonorPopupOpened)
		{
			Close();
		}
    }

    public void OnShareButton(IUIObject button)
    {
        EditUIManager editUIManager = ImportantGameObjectHolder.editUIManager;
        editUIManager.PostWarEndToWall(war.guildName, war.oponentGuildName);
    }

	void OnDestroy()
	{
		// Removes the queued callback, so it does not run after this popup is destroyed.
		GameManager.Instance.notificationManager.UnregisterFromQueue(OnScreenIsEmpty);
	}
}
