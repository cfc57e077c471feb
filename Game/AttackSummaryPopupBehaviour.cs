/*
 * Shows a popup listing the attacks whose replays the player has not yet seen, with the crowns
 * each one gained or lost and their sum. Start queues DisplayIfNecessary with the notification
 * manager, but only when player data exists, resources are ready and the player is neither in the
 * tutorial nor in the admin tool. When the queue runs it, it either builds the list, fits the list
 * camera and shows the popup, or hands the notification panel back off screen. Building the list
 * ends by asking player data to mark every replay as seen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SOLNOZO.Model;

public class AttackSummaryPopupBehaviour : GenericPopupBehaviour {
	public GameObject summaryTemplatePrefab;
	public UIScrollList selectableList;
	public UIButton OKButton;
	public SpriteText TotalText;

    /// <summary>
    /// Set to true whenever the popup is shown; nothing in this class sets it back to false.
    /// </summary>
    public static bool wasDisplayedAndReplayHasNotBeenWatched = false;

	// Use this for initialization
	public void Start () {
        // Assigned before base.Start so the base start-up already sees it.
        desactivateOnClose = false;
		base.Start();
        if (GameManager.GetPlayerData() != null && GameManager.Instance.resourceManager.IsReady() && !GameManager.GetPlayerData().IsInTutorial() && !GameManager.Instance.isPlayedInAdminTool)
        {
            GameManager.Instance.notificationManager.RegisterInQueue(DisplayIfNecessary);
        }
	}

    public void DisplayIfNecessary()
    {
        if (GameManager.GetPlayerData().HasUnseenReplays())
        {
            wasDisplayedAndReplayHasNotBeenWatched = true;
            LoadSummaryList();
            // The camera is fitted in two passes: width only at once, then fully after half a
            // second (see AdaptListCamera).
            this.StartSecureCoroutine(AdaptListCamera(), null);
            Display();
        }
        else
        {
            // With nothing unseen, the popup stays hidden and the queue is told to move its panel
            // off screen.
            GameManager.Instance.notificationManager.SetPanelOffScreen(null);
        }
    }
	
	public void LoadSummaryList () {
        List<Replay> replayList = GameManager.GetPlayerData().GetReplays();
        selectableList.ClearList(true);
        OKButton.scriptWithMethodToInvoke = this;
        int totalCrowns = 0;
        if (replayList != null && replayList.Count > 0)
        {
            for (int i = 0; i < replayList.Count; ++i)
            {
                // Only unseen replays become rows and count toward the total; seen ones are
                // skipped.
                if (replayList[i].seen == false)
                {
                    totalCrowns += replayList[i].crowns;
                    UIListItemContainer item = (UIListItemContainer)selectableList.CreateItem(summaryTemplatePrefab);
                    
                    // Set info d'attaque
                    Transform t = item.gameObject.transform.FindChild("Name");
                    // ToString already gives negatives their minus sign, so "+" is added only for
                    // zero or more: 5 gives "+5", -3 gives "-3", 0 gives "+0".
                    t.GetComponent<SpriteText>().Text = replayList[i].name + "\n " + (replayList[i].crowns < 0 ? string.Empty : "+") + replayList[i].crowns.ToString() + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Crowns);
                    Transform time = item.gameObject.transform.FindChild("Time");
                    // Elapsed milliseconds divided by 1000 and truncated to whole seconds, e.g.
                    // 90500 ms becomes 90.
                    int diff = (int)((GameManager.GetTimeNowInMiliseconds() - replayList[i].timeOfAttackInMilliseconds) / 1000);
                    time.GetComponent<SpriteText>().SetText("{time_ago}","$time",WorldStats.ConvertSecondsToString(diff));
                }
            }
        }

        TotalText.Text = "{Total(sum)} : " + (totalCrowns < 0 ? string.Empty : "+") + totalCrowns.ToString() + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Crowns);
        // Must follow the loop: marking first would make every replay count as seen, leaving the
        // list empty and the total zero.
        GameManager.GetPlayerData().SetAllReplaysAsSeen();
	}

    public void Close()
    {
        selectableList.ClearList(true);
        base.Close();
    }

    private IEnumerator AdaptListCamera()
    {
        Device.AdjustListCameraToDestinationOnlyWidth(Device.GetCamera(Device.Cameras.List),selectableList);
        yield return new WaitForSeconds(0.5f);
        Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), selectableList);
    }
}
