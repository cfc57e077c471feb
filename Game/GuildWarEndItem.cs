/*
 * Shows the result of a finished guild war as a reward item and applies its rewards or penalty.
 * SetGift sends two network requests that both report to OnGuildDataRequestCompleteHandler, which
 * keeps the war data from the "ggw" reply and the player's own points from the "gsmp" reply.
 * FillData runs once both have arrived, in whichever order. On a win or draw the rewards are
 * granted only when OnButtonOk is pressed, which also plays staggered icon fountains for gems,
 * crowns and honor. On a loss the crown penalty is applied and the gift acknowledged inside
 * FillData itself, and a failed request acknowledges the gift at once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using SOLNOZO.Model;

public class GuildWarEndItem : MonoBehaviour
{
public SpriteText GuildName;
    public SpriteText GuildPoints;
    public SpriteText OpponentGuildName;
    public SpriteText OpponentGuildPoints;
    public SpriteText TimeLabel;
    public PackedSprite HonorIcon;
    public SpriteText NumberOfHonor;
    /// <summary>
    /// The honor, crowns and gems amounts are computed in FillData only for a win or draw, and
    /// OnButtonOk reads them again to size the fountain animations.
    /// </summary>
    int honor;
    public PackedSprite CrownsIcon;
    public SpriteText NumberOfCrowns;
    int crowns;
    public PackedSprite GemIcon;
    public SpriteText NumberOfGems;
    int gems;
    public PackedSprite LeftFrame;
    public SpriteText LeftFrameLabel;

    public UIButton OkButton;
    public UIButton ShareButton;
    public SpriteText CollectedLabel;

    public UIPanel backgroundShine;
    public UIPanel viking;
    public Gift gift;
    public GuildWar war;   
    /// <summary>
    /// The player's own war points from the "gsmp" reply. pointsReceived records that this reply
    /// arrived, because 0 is a valid point count and cannot act as the signal.
    /// </summary>
    int points;
    bool pointsReceived;
    /// <summary>
    /// Set true only when a win or draw reward is collected, and reset by SetGift.
    /// </summary>
    public bool seen = false;

    /// <summary>
    /// The winning side's score is tinted Green and the losing side's Red. Both stay white on a
    /// draw.
    /// </summary>
    Color Green = new Color(0.541176471f, 0.68627451f, 0.2f);
    Color Red = new Color(0.764705882f, 0.211764706f, 0.117647059f);

    public void SetGift(Gift gift)
    {
        this.gift = gift;      
        seen = false;
        // Both requests share one handler, which tells the replies apart by req.Method.
        GameManager.Instance.GetNetworkManager().GetGuildWarData(gift.warId, gift.gid, OnGuildDataRequestCompleteHandler);
        GameManager.Instance.GetNetworkManager().GetGuildWarSinglePoints(gift.gid, gift.warId, GameManager.GetPlayerData().id, OnGuildDataRequestCompleteHandler);
    }

    public void OnGuildDataRequestCompleteHandler(GuildDataRequest req)
    {
        if (req.Result == Request.ResultType.Success)
        {
            if (req.Method == "ggw")
            {
                war = req.GuildWarData;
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
			// Any failed reply acknowledges the gift, refreshes player data and pushes the gift
			// update. Nothing here retries the request.
			EditUIManager editUIManager = ImportantGameObjectHolder.editUIManager;
            if (editUIManager != null && gift != null)
            {
                editUIManager.RewardAcknowledged(gift.giftId);
                editUIManager.UpdatePlayerData();
            }
            GameManager.Instance.TrySendGiftsUpdate();
        }
        // The two replies can come back in either order, so filling waits until both have been
        // stored.
        if(war != null && pointsReceived)
		{
            FillData();
			if(ImportantGameObjectHolder.editUIManager)
			{
                ImportantGameObjectHolder.editUIManager.UpdateNotificationStamp();
			}
		}
    }

    public void FillData()
    {
        LeftFrameLabel.Text = (war.Win()) ? "{guildwar_victory}" : (war.Lost()? "{guildwar_defeat}" : "{guildwar_draw}");
        GuildName.Text = war.guildName;
        OpponentGuildName.Text = war.oponentGuildName;
        GuildPoints.Color = (war.Win()) ? Green : (war.Lost() ? Red : Color.white);
        GuildPoints.Text = war.guildScore.ToString();
        OpponentGuildPoints.Color = (war.Win()) ? Red : (war.Lost() ? Green : Color.white);
        OpponentGuildPoints.Text = war.oponentGuildScore.ToString();
		// Gets the seconds since the war ended by dividing the tick difference by TicksPerSecond,
		// which is 10,000,000. For a war that ended 90 minutes ago: 54,000,000,000 ticks /
		// 10,000,000 = 5400 seconds.
		int time = (int)((System.DateTime.UtcNow.Ticks - war.endTimeStamp.Ticks) / System.TimeSpan.TicksPerSecond);
        TimeLabel.gameObject.SetActive(true);
		TimeLabel.SetText("{time_ago}", "$time", WorldStats.ConvertSecondsToString(time));

        if (!war.Lost())
        {
            gems = war.GetGemReward();
            NumberOfGems.Text = "+" + gems;
            crowns = war.GetCrownsReward();
            NumberOfCrowns.Text = "+" + crowns;
            // Honor is 5 per point, capped at 2000. For example, 120 points give 600 and 500
            // points give 2500, capped to 2000. Zero or negative points give 0. OnButtonOk grants
            // honor with the same formula.
            honor = (points > 0) ? Mathf.Min(points * 5, 2000) : 0;
            NumberOfHonor.Text = "+" + honor;
            ShareButton.SetValueChangedDelegate(OnShareButton);

            // The share button stays visible only while the player is logged in to Facebook.
            if (!FB.IsLoggedIn)
            {
                ShareButton.gameObject.SetActive(false);
            }
        }
        else
        {
            // For a lost war the crown penalty is taken and the gift acknowledged here, because
            // the Ok button is hidden below and OnButtonOk cannot be reached.
            GameManager.GetPlayerData().RemoveCrowns(war.GetCrownsLost());

            EditUIManager editUIManager = ImportantGameObjectHolder.editUIManager;
            editUIManager.RewardAcknowledged(gift.giftId);
            editUIManager.UpdatePlayerData();
            GameManager.Instance.TrySendGiftsUpdate();

            NumberOfGems.gameObject.SetActive(false);
            GemIcon.gameObject.SetActive(false);
            NumberOfHonor.gameObject.SetActive(false);
            HonorIcon.gameObject.SetActive(false);
            OkButton.gameObject.SetActive(false);
            CollectedLabel.gameObject.SetActive(false);
            ShareButton.gameObject.SetActive(false);

            NumberOfCrowns.Text = "-" + war.GetCrownsLost();
            // The crowns icon and count move to fixed local positions, since they are the only
            // reward row left visible.
            CrownsIcon.transform.localPosition = new Vector3(115, -100, CrownsIcon.transform.localPosition.z);
            NumberOfCrowns.transform.localPosition = new Vector3(80, -100, NumberOfCrowns.transform.localPosition.z);
            LeftFrame.Color = Red;

            
        }

        OkButton.SetValueChangedDelegate(OnButtonOk);
        SoundManager.Instance.PlaySound(SoundList.Rewards);
    }

    public bool giftIsIgnored()
    {
        return GameManager.GetPlayerData().giftsToIgnore.Contains(gift.giftId);
    }

    public void OnButtonOk(IUIObject button)
    {
        EditUIManager editUIManager = ImportantGameObjectHolder.editUIManager;
        // Crowns and honor are granted only for a win or draw. The acknowledgement further down
        // runs in every case.
        if (!war.Lost())
        {
            seen = true;
            editUIManager.UpdateNotificationStamp();
            GameManager.GetPlayerData().AddCrowns(war.GetCrownsReward());

            if (points > 0)
            {
                // Honor is added only while the honor level is below the number of honor stat
                // entries. A true result from AddHonorExperience opens the level-up popup with the
                // current level minus one. Otherwise, including at the top level, the rate-game
                // popup is offered.
                if (GameManager.GetPlayerData().GetHonorLevel() < WorldStats.GetInstance().GetHonorStats().Count && GameManager.GetPlayerData().AddHonorExperience(Mathf.Min(points * 5, 2000)))
                {
                    HonorLevelUpBehaviour honorLevelPopup = GenericPopupBehaviour.GetPopup("HonorLevelUp").GetComponent<HonorLevelUpBehaviour>();
                    honorLevelPopup.RegisterDisplay(GameManager.GetPlayerData().GetHonorLevel() - 1);
                }
                else
                {
                    RateGamePopup.ShowDuringGameplay();
                }
            }
        }

        // The three fountains start 0, 0.8 and 1.6 seconds apart, using reward prefabs 4, 6 and 5
        // for gems, crowns and honor.
        this.StartSecureCoroutine(GemsFountainAnimation(NumberOfGems, gems, ImportantGameObjectHolder.editMapManager.RewardsPrefab[4], 0f));
        this.StartSecureCoroutine(GemsFountainAnimation(NumberOfCrowns, crowns, ImportantGameObjectHolder.editMapManager.RewardsPrefab[6], 0.8f));
        this.StartSecureCoroutine(GemsFountainAnimation(NumberOfHonor, honor, ImportantGameObjectHolder.editMapManager.RewardsPrefab[5], 1.6f));
        LeftFrameLabel.GetComponent<UIPanel>().BringIn();
        backgroundShine.BringIn();
        viking.BringIn();

        editUIManager.RewardAcknowledged(gift.giftId);
        GameManager.Instance.TrySendGiftsUpdate();
        editUIManager.UpdatePlayerData();

        // Hiding Ok and showing Collected means the reward cannot be collected twice from this
        // item.
        OkButton.gameObject.SetActive(false);
        CollectedLabel.gameObject.SetActive(true);
    }

    public IEnumerator GemsFountainAnimation(SpriteText targetText, int value, GameObject icon, float delay)
    {
        // Splits value across at most 10 icons. For value 23: 10 icons with ceil(2.3) = 3 each, so
        // seven icons reach 21, the eighth carries 2, and the loop stops with 8 icons. A value of
        // 0 spawns none.
        float numberOfLootIcons = Mathf.Min(value, 10);
        int currentValue = value;
        var valuePerIcon = Mathf.CeilToInt(value / numberOfLootIcons);
        List<RewardBehaviour> rewards = new List<RewardBehaviour>();
        yield return new WaitForSeconds(delay);
        for (var i = 0; i < numberOfLootIcons && currentValue > 0; i++)
        {
            var rb = ((GameObject)Instantiate(icon)).GetComponent<RewardBehaviour>();
            rb.transform.parent = transform;
            rb.transform.localPosition = targetText.transform.localPosition;
            rb.transform.localScale = new Vector3(0.5f, 0.5f, 1f);

            rb.fallOnSide = true;
            MapManager.ChangeLayer(rb.gameObject, LayerMask.NameToLayer("Top"));
            rb.lifetime = 3.0f;
            rb.targetObject = targetText.transform;

            var iconValue = Mathf.Min(valuePerIcon, currentValue);
            rb.Init(new Vector3(rb.transform.localPosition.x + 15.0f, rb.transform.localPosition.y, -1.0f), iconValue, true);
            rewards.Add(rb);
            currentValue -= iconValue;
            // The label counts down as icons fly out and is reset to the full value after one
            // second.
            targetText.Text = "+" + currentValue;
            yield return new WaitForSeconds(0.06f);
        }

        yield return new WaitForSeconds(1);
        targetText.Text = "+" + value;
        // Walks the list backwards so RemoveAt never shifts an element that is still to be
        // visited.
        for (int i= rewards.Count -1; i >= 0; --i)
        {
            DestroyImmediate(rewards[i].gameObject);
            rewards.RemoveAt(i);
        }
    }

    public void OnShareButton(IUIObject button)
    {
        EditUIManager editUIManager = ImportantGameObjectHolder.editUIManager;
        editUIManager.PostWarEndToWall(war.guildName, war.oponentGuildName);
    }
}
