/*
 * Shows the bonuses of one gift, lets the player untick any of them, and records which ones to
 * claim. Display builds one BonusItem row per shown bonus in a hidden vertical container, then
 * queues OnScreenIsEmpty with the notification manager. When that callback runs, the popup appears
 * in a layout chosen by the row count. Close checks the ticked troop bonuses: if there are any, it
 * opens the troop choice popup, whose four handlers call FinalizeCollectGift with a TroopChoice;
 * otherwise it finalizes with Discard. FinalizeCollectGift saves the claim flags under the gift
 * id, calls the callback, destroys the rows and closes.
 */
using System.Collections.Generic;
using UnityEngine;

using SOLNOZO.Model;

class BonusConfirmationPanelBehaviour : GenericPopupBehaviour
{
    /// <summary>
    /// These are local positions and a scale multiplier for the icon and the item container in each
    /// layout.
    /// </summary>
    private const float ICON_SINGLE_BONUS_HEIGHT = 55.0f;
    private const float ICON_SINGLE_BONUS_SCALE = 3.2f;
    private const float CONTAINER_SINGLE_BONUS_HEIGHT = -220.0f;
    private const float CONTAINER_DOUBLE_BONUS_HEIGHT = 0.0f;
    private const float CONTAINER_MULTI_BONUS_HEIGHT = -80.0f;

    [SerializeField]
    private GameObject m_singleItemPrefab = null;
    [SerializeField]
    private GameObject m_itemPrefab = null;
    [SerializeField]
    private VerticalLayout m_itemContainer = null;
    
    [SerializeField]
    private GameObject m_smallPanel = null;
    [SerializeField]
    private GameObject m_bigPanel = null;
    [SerializeField]
    private SpriteText m_smallPanelTitle = null;
    [SerializeField]
    private SpriteText m_bigPanelTitle = null;
    [SerializeField]
    private SpriteText m_smallPanelDescription = null;

    private int m_giftId;
    private System.Action<int> m_confirmationCallback;
    private string m_title;
    private bool m_showWaitInfo;
    private List<GameObject> bonusItemsList;
    /// <summary>
    /// This is set to false only when the troop choice popup takes over. Close has already run
    /// CloseWithoutFading in that case, so FinalizeCollectGift must not close again.
    /// </summary>
    private bool m_closeOnFinalize = true;

    /// <summary>Whether the bonus gets no row: a hero bonus without player data, or for a hero already owned.</summary>
    private static bool IsSkipped(Bonus bonus)
    {
        var player = GameManager.GetPlayerData();
        return (bonus as HeroBonus != null) && ((player == null) || (player.GetHero((bonus as HeroBonus).Hero) != null));
    }

    public void Display(Bonus[] bonuses, int giftId, System.Action<int> confirmationCallback, string title = null)
    {
        m_giftId = giftId;
        m_confirmationCallback = confirmationCallback;
        m_title = title;

        // Rows are walked backwards and detached before Destroy, because Destroy is deferred to
        // the end of the frame; a detached row no longer counts as a child when Refresh lays out
        // the new ones.
        for(int i = m_itemContainer.transform.childCount - 1; i >= 0; i--)
        {
            var child = m_itemContainer.transform.GetChild(i);
            child.parent = null;
            Destroy(child.gameObject);
        }

        // This is computed from the full bonus array, so a gem bonus counts even if its row were
        // skipped.
        m_showWaitInfo = Bonus.IsGemBonusPresent(bonuses);

        int shownCount = 0;
        foreach(Bonus bonus in bonuses)
        {
            if(!IsSkipped(bonus))
            {
                shownCount++;
            }
        }

        bonusItemsList = new List<GameObject>();
        foreach(Bonus bonus in bonuses)
        {
            // A hero bonus is skipped when there is no player data or the player already owns that
            // hero, so bonusItemsList can be shorter than bonuses. The prefab and fill mode follow
            // the number of shown rows, so they match the layout.
            if(IsSkipped(bonus))
            {
                continue;
            }
            GameObject newItem = Instantiate(shownCount <= 1 ? m_singleItemPrefab : m_itemPrefab) as GameObject;
            newItem.transform.parent = m_itemContainer.transform;
            // Setting the parent keeps the object's world scale, so the local scale is reset to
            // match the container.
            newItem.transform.localScale = Vector3.one;
            newItem.GetComponent<BonusItem>().Fill(bonus, shownCount > 1);
            bonusItemsList.Add(newItem);
        }
        m_itemContainer.Refresh();
        m_itemContainer.gameObject.SetActive(false);

        // OnScreenIsEmpty runs when the notification queue reaches this popup, and OnDestroy
        // unregisters it.
        GameManager.Instance.notificationManager.RegisterInQueue(OnScreenIsEmpty);
    }

    private void DisplaySmallPanel()
    {
        m_smallPanel.SetActive(true);
        m_bigPanel.SetActive(false);

        if(!string.IsNullOrEmpty(m_title))
        {
            m_smallPanelTitle.SetText(m_title, null, false);
        }
        else
        {
            m_smallPanelTitle.SetText("{bonus}", null, false);
        }
    }
    
    private void DisplaySingleBonusPopup()
    {
        DisplaySmallPanel();

        //containers
        m_itemContainer.transform.localPosition = new Vector3(
            m_itemContainer.transform.localPosition.x, 
            CONTAINER_SINGLE_BONUS_HEIGHT,
            m_itemContainer.transform.localPosition.z);

        m_smallPanelDescription.gameObject.SetActive(false);

        // The first row's main icon is moved out of the row into this popup, placed at y 55 and
        // enlarged, so a scale of 1 becomes 3.2.
        Transform iconTransform = bonusItemsList[0].GetComponent<BonusItem>().MainIcon.transform;
        iconTransform.parent = transform;
        iconTransform.localPosition = new Vector3(0.0f, ICON_SINGLE_BONUS_HEIGHT, iconTransform.localPosition.z);
        iconTransform.localScale *= ICON_SINGLE_BONUS_SCALE;
    }

    private void DisplayDoubleBonusPopup()
    {
        DisplaySmallPanel();

        m_itemContainer.transform.localPosition = new Vector3(
            m_itemContainer.transform.localPosition.x, 
            CONTAINER_DOUBLE_BONUS_HEIGHT,
            m_itemContainer.transform.localPosition.z);

        m_smallPanelDescription.gameObject.SetActive(true);
    }

    private void DisplayMultipleBonusPopup()
    {
        m_smallPanel.SetActive(false);
        m_bigPanel.SetActive(true);

        if(!string.IsNullOrEmpty(m_title))
        {
            m_bigPanelTitle.Text = m_title;
        }
        else
        {
            m_bigPanelTitle.Text = "{bonus}";
        }

        m_itemContainer.transform.localPosition = new Vector3(
            m_itemContainer.transform.localPosition.x, 
            CONTAINER_MULTI_BONUS_HEIGHT,
            m_itemContainer.transform.localPosition.z);
    }

    public void OnScreenIsEmpty()
    {
        // A gift listed in giftsToIgnore is never shown, and the prepared rows stay hidden.
        if(GameManager.GetPlayerData().giftsToIgnore.Contains(m_giftId))
        {
            return;
        }

        Display();
        m_itemContainer.gameObject.SetActive(true);

        // The layout depends on the row count: 1 uses the single layout, 2 the double, and any
        // other count, including 0 when every bonus was a skipped hero, uses the big panel.
        switch(bonusItemsList.Count)
        {
            case 1:
                DisplaySingleBonusPopup();
                break;
            case 2:
                DisplayDoubleBonusPopup();
                break;
            default:
                DisplayMultipleBonusPopup();
                break;
        }

        SoundManager.Instance.PlaySound(104);
    }

    //we want to prompt for the troops type if at least one troop bonus has been selected
    public override void Close()
    {
        bool popupTroopsChoice = false;
        List<Bonus> bonuses = new List<Bonus>();
        for(int i = 0; i < bonusItemsList.Count; i++)
        {
            var bonusItem = bonusItemsList[i].GetComponent<BonusItem>();
            // Only ticked troop bonuses are passed on; unticked ones are already marked as
            // unclaimed by the saved flags.
            if((bonusItem != null) && (bonusItem.ShouldClaim) && (bonusItem.DisplayedBonus is TroopBonus))
            {
                popupTroopsChoice = true;
                bonuses.Add(bonusItem.DisplayedBonus);
            }
        }
        if(popupTroopsChoice)
        {
            m_closeOnFinalize = false;
            CloseWithoutFading();
            // Each of the four handlers finalizes the gift with its own TroopChoice.
            GenericPopupBehaviour.GetPopupWithoutActivation("Bonus Troops Panel").GetComponent<BonusTroopChoicePanel>().Display(bonuses, GiftTroopBonusBoats, GiftTroopBonusTaverns, GiftTroopBonusResources, GiftTroopBonusDiscard);
        }
        else
        {
            FinalizeCollectGift(Bonus.TroopChoice.Discard);
        }
    }

    /// <summary>
    /// The claim flags are saved before the callback runs, so the callback sees this gift's choices
    /// already stored under its id.
    /// </summary>
    private void FinalizeCollectGift(Bonus.TroopChoice troopChoice)
    {
        //saving gifts we don't want to claim
        SaveBonusesToIgnore(troopChoice);

        if(m_confirmationCallback != null)
        {
            m_confirmationCallback(m_giftId);
        }
        
        //removing the items in memory
        for(int i = 0; i < bonusItemsList.Count; i++)
        {
            // Each row's BonusItem.OnDestroy also destroys its main icon, which includes an icon
            // moved into this popup by the single layout.
            Destroy(bonusItemsList[i]);
        }

        // When a gem bonus is present, a delay notice is shown and the popup closes without
        // fading. Otherwise base.Close fades out, skipping the troop-choice override above.
        if(m_showWaitInfo)
        {
            DetailsPopupBehaviour.DisplayDetails("{GEMS_WILL_COME_SHORTLY}", true, 45, 1.1f, 1.1f, "{PromoCode}");
            if(m_closeOnFinalize)
            {
                CloseWithoutFading();
            }
        }
        else if(m_closeOnFinalize)
        {
            base.Close();
        }
    }
    
    //saves the gifts that we don't want to collect.
    private void SaveBonusesToIgnore(Bonus.TroopChoice troopCHoice)
    {
        List<bool> claimFlags = new List<bool>();
        for(int i = 0; i < bonusItemsList.Count; i++)
        {
            // The null check skips rows that are already destroyed. Entries follow the shown rows
            // in order, so a skipped hero bonus has no entry.
            if(bonusItemsList[i] != null)
            {
                claimFlags.Add(bonusItemsList[i].GetComponent<BonusItem>().ShouldClaim);
            }
        }

        GiftBonusInfo info = new GiftBonusInfo(claimFlags, troopCHoice);
        GameManager.GetPlayerData().BonusGiftsToIgnore.Add(m_giftId, info);
    }

    void OnDestroy()
    {
        // This uses Unity's object truth test, which fails once the manager has been destroyed,
        // for example during teardown.
        if(GameManager.Instance.notificationManager)
        {
            GameManager.Instance.notificationManager.UnregisterFromQueue(OnScreenIsEmpty);
        }
    }

    private void GiftTroopBonusBoats(IUIObject obj)
    {
        FinalizeCollectGift(Bonus.TroopChoice.Boats);
    }

    private void GiftTroopBonusTaverns(IUIObject obj)
    {
        FinalizeCollectGift(Bonus.TroopChoice.Taverns);
    }

    private void GiftTroopBonusResources(IUIObject obj)
    {
        FinalizeCollectGift(Bonus.TroopChoice.Resources);
    }

    private void GiftTroopBonusDiscard(IUIObject obj)
    {
        FinalizeCollectGift(Bonus.TroopChoice.Discard);
    }
}
