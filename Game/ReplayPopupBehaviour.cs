/*
 * Popup page that lists the player's attack replays in two tabs, regular PvP and guild battles,
 * and turns row buttons into replay, revenge and visit actions. DisplayPage resets the guild war
 * data and requests it again, then starts a coroutine that builds one ReplayInfo row per replay,
 * spreading the work over several frames. The war data arrives through a network callback and is
 * stored in war, which revenge attacks pass on; until a successful reply arrives, war is null.
 * Every action that leaves the page hides both scroll lists first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;

public class ReplayPopupBehaviour : UberInfoPage
{
    public GameObject replayTemplatePrefab;

    public GameObject nectarReplayTemplatePrefab;

    public GameObject guildReplayTemplatePrefab;

    public UIScrollList selectableList;

    public UIScrollList guildFightList;

    private static bool showPlayersCrowns;

    public SpriteText NoMessages;

    private Replay replayToRevange;

    private GuildWar war;

    [SerializeField]
    private UIButton m_pvpReplaysButton;

    [SerializeField]
    private UIButton m_guildReplaysButton;

    public override void DisplayPage()
    {
        // Cleared so that a revenge started before the new request returns cannot use war data
        // from an earlier opening.
        this.war = null;
        this.GetWarData();
        this.selectableList.gameObject.SetActive(true);
        this.guildFightList.gameObject.SetActive(true);
        this.LoadReplayList();
        this.AddTempTransitionDelegate(new UIPanelBase.TransitionCompleteDelegate(this.PanelTransitionEnd));
    }

    public void LoadReplayList()
    {
        this.StartSecureCoroutine(this.FillReplayList());
        // Runs right after the coroutine starts, so replays are marked seen while rows are still
        // being added.
        GameManager.GetPlayerData().SetAllReplaysAsSeen();
    }

    public IEnumerator FillReplayList()
    {
        List<Replay> replays = GameManager.GetPlayerData().GetReplays();

        // Rows are built only when both lists are empty, so reopening the page keeps the rows from
        // an earlier fill instead of adding duplicates. While there are no rows, the empty-state
        // text is shown until the first row is made.
        if (this.selectableList.Count == 0 && this.guildFightList.Count == 0)
        {
            this.NoMessages.Hide(false);
        }
        if (replays != null && replays.Count > 0 && this.selectableList.Count == 0 && this.guildFightList.Count == 0)
        {
            for (int i = 0; i < replays.Count; i++)
            {
                // A missing version is written back into the replay as "V1.2". That value passes
                // the filter below and is later compared by ReplayInfo.
                if (replays[i].version == null || replays[i].version == string.Empty)
                {
                    replays[i].version = "V1.2";
                }
                // A version string must read as a prefix character, a number, a dot and a second
                // number; for example "V0.3" gives 0 and 3.
                string[] splitedReplayVersion = replays[i].version.Split(new char[] { '.' });
                int firstDigit = int.Parse(splitedReplayVersion[0].Substring(1));
                int secondDigit = int.Parse(splitedReplayVersion[1]);

                bool isGuildReplay = replays[i].type == Replay.ReplayType.GuildBattle;
                UIScrollList replayList = isGuildReplay ? this.guildFightList : this.selectableList;

                // Keeps replays whose major part is at least 1 or whose minor part is at least 3.
                // So "V0.2" is skipped while "V0.3" and "V1.0" are kept. Skipped replays still
                // advance i.
                if (firstDigit >= 1 || secondDigit >= 3)
                {
                    if (!this.NoMessages.IsHidden())
                    {
                        this.NoMessages.Hide(true);
                    }

                    UIListItemContainer newItem;
                    // Guild replays use the guild template. Other rows use the nectar template
                    // only when the player has nectar capacity, matching the extra nectar amount
                    // ReplayInfo writes.
                    if (isGuildReplay)
                    {
                        newItem = replayList.CreateItem(this.guildReplayTemplatePrefab) as UIListItemContainer;
                    }
                    else if (GameManager.GetPlayerData().GetNectarCapacity() <= 0)
                    {
                        newItem = replayList.CreateItem(this.replayTemplatePrefab) as UIListItemContainer;
                    }
                    else
                    {
                        newItem = replayList.CreateItem(this.nectarReplayTemplatePrefab) as UIListItemContainer;
                    }

                    newItem.GetComponent<ReplayInfo>().Init(replays[i], ReplayPopupBehaviour.showPlayersCrowns, new EZValueChangedDelegate(this.ReplayCallback), new EZValueChangedDelegate(this.RevengeCallback), new EZValueChangedDelegate(this.VisitCallback));

                    // Pauses after every third index, but only when the replay at that index was
                    // kept. After i = 2 it waits 0.5 s; after i = 5, 8 and so on it waits 0.05 s.
                    if ((i + 1) % 3 == 0)
                    {
                        yield return new WaitForSeconds(i > 3 ? 0.05f : 0.5f);
                    }
                }
            }
        }

        // Shows the PvP tab unless it is empty while the guild tab has rows. When both are empty,
        // PvP is shown.
        ShowReplaysList(this.selectableList.Count > 0 || this.guildFightList.Count == 0);
    }

    private void ShowReplaysList(bool showPvp)
    {
        this.selectableList.gameObject.SetActive(showPvp);
        this.guildFightList.gameObject.SetActive(!showPvp);

        // The button for the visible tab is disabled and the other is enabled, so only the hidden
        // tab can be selected.
        this.m_pvpReplaysButton.SetControlState(showPvp ? UIButton.CONTROL_STATE.DISABLED : UIButton.CONTROL_STATE.NORMAL);
        this.m_guildReplaysButton.SetControlState(showPvp ? UIButton.CONTROL_STATE.NORMAL : UIButton.CONTROL_STATE.DISABLED);
    }

    private void OnPvpAttackButton()
    {
        this.ShowReplaysList(true);
    }

    private void OnGuildFightButton()
    {
        this.ShowReplaysList(false);
    }

    private void ReplayCallback(object obj)
    {
        this.selectableList.gameObject.SetActive(false);
        this.guildFightList.gameObject.SetActive(false);
        // The button's Data holds the Replay that ReplayInfo.Init stored.
        Replay replay = (Replay)((UIButton)obj).Data;
        MapManager.FadeBlackBackground(0.6f, 1f, 0.4f, -3.5f, -1f, 1, true, "{loading} ");
        GameManager.Instance.StartSecureCoroutine(GameManager.Instance.LoadAttackModeSceneForReplayWithDelay(replay.battleId));
        base.gameObject.SetActive(false);
    }

    private void RevengeCallback(object obj)
    {
        // If no troops can fight, the popup closes and the camera is led to the tavern instead of
        // starting an attack.
        if (GameManager.GetPlayerData().GetTotalTroopsCountThatCanFight(false) == 0)
        {
            EditMapManager component = ImportantGameObjectHolder.editMapManager;
            this.Close();
            ImportantGameObjectHolder.editUIManager.IsTutoTrainTroops = true;
            GameManager.Instance.StartSecureCoroutine(component.ShowArrow(component.tavernBuilding.gameObject, 250));
            GameManager.Instance.StartSecureCoroutine(component.ZoomToPosition(component.tavernBuilding.transform.localPosition, new Vector3(0f, -100f, 0f), 0f));
        }
        else
        {
            this.selectableList.gameObject.SetActive(false);
            this.guildFightList.gameObject.SetActive(false);
            // Stored so that RemoveProtectionConfirmationCallback can start the same attack after
            // the dialog.
            this.replayToRevange = (Replay)((UIButton)obj).Data;
            this.CloseWithoutFading();
            MapManager.FadeBlackBackground(-1f, -1f, -1f, -1f, -1f, -1, true, "{fade_check_availability}");
            // A protected player must confirm first. Otherwise the attack loads at once with the
            // current war data, which may still be null.
            if (GameManager.GetPlayerData().IsProtected())
            {
                MessagePopupBehaviour.DisplayMessage("{message_activeprotection_title}", "{message_activeprotection_text}", "{yes}", new EZValueChangedDelegate(this.RemoveProtectionConfirmationCallback));
                MapManager.FadeBlackBackground(-1f, 0.6f, 0.2f, -2.8f, 0f, 1, true, string.Empty);
            }
            else
            {
                GameManager.Instance.StartSecureCoroutine(GameManager.Instance.LoadAttackModeSceneWithSpecificBattleDataWithDelay(this.replayToRevange, this.war));
            }
        }
    }

    public void VisitCallback(IUIObject obj)
    {
        this.selectableList.gameObject.SetActive(false);
        this.guildFightList.gameObject.SetActive(false);
        this.CloseWithoutFading();
        // Data is the boxed opponent id that ReplayInfo.Init put on the visit button.
        int data = (int)((IEZDragDrop)obj).Data;
        PlayerDetailsPopupBehaviour component = GenericPopupBehaviour.GetPopupWithoutActivation("Player Details Panel").GetComponent<PlayerDetailsPopupBehaviour>();
        component.Display(data, this.m_parentPanel);
    }

    private void RemoveProtectionConfirmationCallback(object obj)
    {
        MessagePopupBehaviour.Dismiss();
        GameManager.Instance.StartSecureCoroutine(GameManager.Instance.LoadAttackModeSceneWithSpecificBattleDataWithDelay(this.replayToRevange, this.war));
    }

    private void PanelTransitionEnd(UIPanelBase panel, EZTransition transition)
    {
        // Only the PvP list is used to fit the list camera.
        Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), this.selectableList);
    }

    public void GetWarData()
    {
        GameManager.Instance.GetNetworkManager().GetGuildWarData(GameManager.GetPlayerData().wid, GameManager.GetPlayerData().gid, new OnGuildDataRequestCompleteHandler(this.OnGuildDataRequestCompleteHandler));
    }

    public void OnGuildDataRequestCompleteHandler(GuildDataRequest req)
    {
        // War data is kept only on success; a failed request leaves war null.
        if (req.Result == Request.ResultType.Success)
        {
            GameManager.Instance.UpdateWarData(req.GuildWarData);
            this.war = req.GuildWarData;
            GameManager.GetPlayerData().UpdateGuildWarAchievements(req.playerScore.Get());
        }
    }

    public override void ClosePage()
    {
        this.selectableList.gameObject.SetActive(false);
        this.guildFightList.gameObject.SetActive(false);
    }

    /// <summary>
    /// Declared with new, so it runs only when called through a ReplayPopupBehaviour reference. A
    /// call through the base type skips hiding the lists.
    /// </summary>
    public new void CloseWithoutFading()
    {
        this.selectableList.gameObject.SetActive(false);
        this.guildFightList.gameObject.SetActive(false);
        base.CloseWithoutFading();
    }
}
