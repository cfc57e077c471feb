/*
 * Lists guild war start and end gifts as rows on the info popup's war page. AddGift adds one row
 * per gift id, ignoring repeats and other gift types, and GetNewWarLogNumber counts rows not yet
 * seen. Showing the page marks lost wars as seen. When the list is empty, it shows either a
 * no-guild or a no-war banner, whose button is wired by method name to one of the handlers.
 */
using UnityEngine;
using System.Collections.Generic;

public class WarLogPopupBehaviour : UberInfoPage
{
    #region public variables

    public UIScrollList selectableList = null;

    public GameObject WarStartedPrefab = null;

    public GameObject WarEndedPrefab = null;

    public GameObject GuildBanner = null;
    public GameObject NoGuildLabel = null;
    public GameObject NoGuildButton = null;
    public GameObject NoWarLabel = null;
    public GameObject NoWarButton = null;
    public SpriteText noLogs = null;

    public List<bool> seen = new List<bool>();
    #endregion

    #region overriden methods
    public override void DisplayPage()
    {
        selectableList.gameObject.SetActive(true);
        // The list camera is adjusted once the popup finishes its transition, or immediately if it
        // is not moving.
        AddTempTransitionDelegate(PanelTransitionEnd);

        // mark lost wars as seen
        for (int i = 0; i < selectableList.Count; i++)
        {
            // Only end rows whose war is set and not won are marked seen here, so won wars keep
            // counting in GetNewWarLogNumber.
            if (selectableList.GetItem(i).gameObject.GetComponent<GuildWarEndItem>() != null && selectableList.GetItem(i).gameObject.GetComponent<GuildWarEndItem>().war != null && !selectableList.GetItem(i).gameObject.GetComponent<GuildWarEndItem>().war.Win())
            {
                selectableList.GetItem(i).gameObject.GetComponent<GuildWarEndItem>().seen = true;
            }
            if (selectableList.GetItem(i) != null)
            {
                if (!selectableList.GetItem(i).gameObject.activeSelf)
                {
                    // Rows left inactive are switched back on each time the page is shown.
                    selectableList.GetItem(i).gameObject.SetActive(true);
                }
            }
        }

        // A gid of 0 is treated as no guild: with no rows, the banner gets the no-guild label and
        // button.
        if (selectableList.Count == 0 && GameManager.GetPlayerData().gid == 0)
        {
            GuildBanner.SetActive(true);
            NoGuildLabel.SetActive(true);
            NoGuildButton.SetActive(true);
            NoWarLabel.SetActive(false);
            NoWarButton.SetActive(false);
            noLogs.gameObject.SetActive(false);
            // The button calls back by method name, so renaming OnNoGuildButton breaks it.
            NoGuildButton.GetComponent<UIButton>().scriptWithMethodToInvoke = this;
            NoGuildButton.GetComponent<UIButton>().methodToInvoke = "OnNoGuildButton";
        }
        else if (selectableList.Count == 0 && !GameManager.GetPlayerData().IsAtWar(GameManager.GetTimeNowInMiliseconds()))
        {
            // Second case: there are no rows and no war is running at the current time in
            // milliseconds, so the no-war label and button are shown instead.
            GuildBanner.SetActive(true);
            NoWarLabel.SetActive(true);
            NoWarButton.SetActive(true);
            NoGuildLabel.SetActive(false);
            NoGuildButton.SetActive(false);
            noLogs.gameObject.SetActive(false);
            NoWarButton.GetComponent<UIButton>().scriptWithMethodToInvoke = this;
            NoWarButton.GetComponent<UIButton>().methodToInvoke = "OnNoWarButton";

        }
        else
        {
            GuildBanner.SetActive(false);
            NoGuildLabel.SetActive(false);
            NoGuildButton.SetActive(false);
            NoWarLabel.SetActive(false);
            NoWarButton.SetActive(false);
            // Reached with rows, or with no rows while a war is on; noLogs shows only in the
            // latter case.
            noLogs.gameObject.SetActive(selectableList.Count == 0);
        }
    }
    private void PanelTransitionEnd(UIPanelBase panel, EZTransition transition)
    {
        // adjust list camera to item just before this point
        Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), selectableList);
    }
    /// <summary>
    /// Only hides the list; the banner and labels keep their state until the next DisplayPage.
    /// </summary>
    public override void ClosePage()
    {
        selectableList.gameObject.SetActive(false);
    }
    #endregion

    #region public methods
    public void AddGift(SOLNOZO.Model.Gift gift)
    {
        for (int i = 0; i < selectableList.Count; i++)
        {
            // Duplicate check: any existing start or end row with the same giftId makes the call
            // return without adding anything.
            if (selectableList.GetItem(i).gameObject.GetComponent<GuildWarEndItem>() != null)
            {
                if (selectableList.GetItem(i).gameObject.GetComponent<GuildWarEndItem>().gift.giftId == gift.giftId)
                {
                    return;
                }
            }
            else if (selectableList.GetItem(i).gameObject.GetComponent<GuildWarStartedItem>() != null)
            {
                if (selectableList.GetItem(i).gameObject.GetComponent<GuildWarStartedItem>().gift.giftId == gift.giftId)
                {
                    return;
                }
            }
        }

        UIListItemContainer obj;
        // Gifts of other types create no row.
        if (gift.type == SOLNOZO.Model.Gift.GiftType.GuildWarStart)
        {
            obj = (UIListItemContainer)selectableList.CreateItem(WarStartedPrefab);
            obj.GetComponent<GuildWarStartedItem>().SetGift(gift);
            obj.transform.localScale = new Vector3(0.95f, 1, 1);
        }

        else if (gift.type == SOLNOZO.Model.Gift.GiftType.GuildWarEnd)
        {
            obj = (UIListItemContainer)selectableList.CreateItem(WarEndedPrefab);
            obj.GetComponent<GuildWarEndItem>().SetGift(gift);
            obj.transform.localScale = new Vector3(0.95f, 1, 1);
        }

        // Hides the empty-list label once any row exists.
        if (selectableList.Count > 0)
        {
            noLogs.gameObject.SetActive(false);
        }
    }

    public int GetNewWarLogNumber()
    {
        // Counts start and end rows that are unseen and have a war set; rows with neither
        // component are skipped.
        int count = 0;
        for (int i = 0; i < selectableList.Count; i++)
        {
            if (selectableList.GetItem(i).gameObject.GetComponent<GuildWarEndItem>() != null)
            {
                if (!selectableList.GetItem(i).gameObject.GetComponent<GuildWarEndItem>().seen)
                {
                    if (selectableList.GetItem(i).gameObject.GetComponent<GuildWarEndItem>().war != null)
                    {
                        count++;
                    }
                }
            }
            else if (selectableList.GetItem(i).gameObject.GetComponent<GuildWarStartedItem>() != null)
            {
                if (!selectableList.GetItem(i).gameObject.GetComponent<GuildWarStartedItem>().seen)
                {
                    if (selectableList.GetItem(i).gameObject.GetComponent<GuildWarStartedItem>().war != null)
                    {
                        count++;
                    }
                }
            }
        }

        return count;
    }
    #endregion

    #region Button handlers

    public void OnNoWarButton()
    {
        // Close is UberInfoPage.Close, which closes the whole info popup before the guild panel
        // opens on its war page.
        Close();
        GameObject panel = GenericPopupBehaviour.GetPopup("Guild Panel");
        panel.GetComponent<GuildPanelPopupBehaviour>().Display(GuildPanelPopupBehaviour.Page.War, true);
    }

    public void OnNoGuildButton()
    {
        // Closes the info popup, then opens the guild popup.
        Close ();
        ImportantGameObjectHolder.editUIManager.DisplayGuildPopup ();
    }

    #endregion
}
