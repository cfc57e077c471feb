/*
 * Builds the guild bonus page, where each list entry shows one gift's sender, guild, emblem,
 * reward and timing, and lets the player collect it. AddGift queues incoming gifts after skipping
 * ids that are already listed or already queued. DisplayPage then turns the queued gifts into list
 * rows and chooses which empty-state background to show. Each row is a GuildBonusListEntity:
 * Display fills it, Update keeps its "time ago" text current, and OnCollect either finishes the
 * collect at once or asks for confirmation first.
 */
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;

internal class GuildBonusListEntity : MonoBehaviour
{
    [SerializeField]
    private SpriteText m_sender;

    [SerializeField]
    private SpriteText m_guild;

    [SerializeField]
    private GameObject m_guildEmblem;

    [SerializeField]
    private SpriteText m_timeAgo;

    [SerializeField]
    private SpriteText m_timeLeft;

    [SerializeField]
    private UIButton m_collect;

    [SerializeField]
    private QuestRewardBehaviour m_giftIcon;

    [SerializeField]
    private PackedSprite m_leftBackground;

    [SerializeField]
    private PackedSprite m_rightBackground;

    private Gift m_gift;

    /// <summary>
    /// Banner tint used when the first bonus is not a currency bonus.
    /// </summary>
    private readonly Color DEFAULT_BACKGROUND = Color.black;

    public int GiftId
    {
        get
        {
            // Returns -1 while no gift has been displayed, so the page's duplicate check only
            // matches rows that are filled.
            return (m_gift != null) ? m_gift.giftId : (-1);
        }
    }

    public void Display(Gift gift)
    {
        // Ticks are 100 ns units, so dividing by 10000 gives milliseconds and then by 1000 gives
        // seconds; the result is how many seconds have passed since the gift was sent.
        long secondsAgo = GameManager.GetTimeNowInSeconds() - gift.timestamp.Ticks / 10000 / 1000;
        string timeAgoText = LanguageDictionary.Instance.GetText("time_ago").Replace("$time", WorldStats.ConvertSecondsToShortString((int)secondsAgo));
        m_sender.Text = gift.senderName;
        m_guild.Text = gift.guildName;
        m_giftIcon.DisplayBigIcon(new List<Bonus>(gift.bonuses));
        m_gift = gift;
        // Makes the collect button call its method on this entity.
        m_collect.scriptWithMethodToInvoke = this;
        m_timeAgo.Text = timeAgoText;
        // Only the first bonus decides the banner colour, so the gift is expected to carry at
        // least one bonus.
        if (gift.bonuses[0] is CurrencyBonus)
        {
            CurrencyBonus currencyBonus = gift.bonuses[0] as CurrencyBonus;
            SaleOfferPopupBehaviour.ColorizeBanner(m_leftBackground, currencyBonus);
            SaleOfferPopupBehaviour.ColorizeBanner(m_rightBackground, currencyBonus);
        }
        else
        {
            m_leftBackground.SetColor(DEFAULT_BACKGROUND);
            m_rightBackground.SetColor(DEFAULT_BACKGROUND);
        }
        // A clone that has already been downloaded is renamed "IconHolder" in OnIconDownloaded, so
        // only the first Display registers a download; later calls just set the emblem frame.
        if (m_guildEmblem.name != "IconHolder")
        {
            GameManager.Instance.resourceManager.RegisterSpriteToUpdate(m_guildEmblem, "IconHolder", OnIconDownloaded);
        }
        else
        {
            m_guildEmblem.transform.FindChild("Icon").GetComponent<PackedSprite>().SetFrame(gift.guildEmblemId);
        }
        // Expired bonuses keep their row but lose the collect button and the time-left text.
        if (!gift.IsGuildmateBonusAvailable())
        {
            m_timeLeft.Text = string.Empty;
            m_collect.gameObject.SetActive(value: false);
            return;
        }
        string timeLeftText = LanguageDictionary.Instance.GetText("(time)_left").Replace("$time", WorldStats.ConvertSecondsToShortStringHours((int)gift.GetGuildmateBonusTimeLeftInSeconds()));
        m_timeLeft.Text = timeLeftText;
    }

    public void OnIconDownloaded(GameObject placeholder, GameObject iconHolder)
    {
        // Unity reports a destroyed component as equal to null, so a download that finishes after
        // this row has been destroyed is ignored.
        if (!(this == null))
        {
            GameObject emblem = Object.Instantiate(iconHolder) as GameObject;
            emblem.transform.parent = placeholder.transform.parent;
            emblem.transform.localPosition = placeholder.transform.localPosition;
            // A negative emblem id falls back to frame 0.
            emblem.transform.FindChild("Icon").GetComponent<PackedSprite>().SetFrame((m_gift.guildEmblemId >= 0) ? m_gift.guildEmblemId : 0);
            emblem.layer = placeholder.layer;
            emblem.transform.FindChild("Icon").gameObject.layer = placeholder.layer;
            emblem.transform.localScale = new Vector3(0.4f, 0.4f, 1f);
            emblem.name = "IconHolder";
            // The placeholder is detached first because Destroy only takes effect later in the
            // frame.
            placeholder.transform.parent = null;
            Object.Destroy(placeholder);
            m_guildEmblem = emblem;
        }
    }

    public void OnCollect()
    {
        Player playerData = GameManager.GetPlayerData();
        if (playerData != null)
        {
            // If the whole bonus can be claimed, it is collected at once. Otherwise the info panel
            // closes and a yes/no confirmation opens: yes calls FinalizeCollect, and no calls
            // CancelCollect, which reopens the guild bonus page. Nothing happens when there is no
            // player data.
            if (playerData.IsAbleToClaimWholeBonus(m_gift.bonuses))
            {
                FinalizeCollect(null);
            }
            else
            {
                GenericPopupBehaviour.GetPopup("UberInfoPanel").GetComponent<UberInfoPopupBehaviour>().Close();
                GenericPopupBehaviour.GetPopupWithoutActivation("ConfirmationPanel").GetComponent<ConfirmationPopupBehaviour>().Display("{newconfirm_title}", "{online_bonus_confirmation}", "{yes}", "{no}", FinalizeCollect, CancelCollect);
            }
        }
    }

    private void CancelCollect(IUIObject obj)
    {
        GenericPopupBehaviour.GetPopup("UberInfoPanel").GetComponent<UberInfoPopupBehaviour>().Display(UberInfoPopupBehaviour.Page.GuildBonus);
    }

    private void FinalizeCollect(IUIObject obj)
    {
        // Marks the button as collected, fades it to half alpha and disables it so the gift cannot
        // be collected twice from this row.
        m_collect.Text = "{War_Log_Collected!}";
        m_collect.SetColor(new Color(m_collect.Color.r, m_collect.Color.g, m_collect.Color.b, 0.5f));
        m_collect.controlIsEnabled = false;
        // The collect animation only starts while the row is active in the hierarchy; the
        // acknowledgement and the page refresh below run either way.
        if (base.gameObject.activeInHierarchy)
        {
            // Non-currency bonuses are animated as gems; currency bonuses use their own currency.
            this.StartSecureCoroutine(ImportantGameObjectHolder.editUIManager.TriggerCollectAnimationWithUpdateData(m_collect.transform.position, BuildingStats.CastToProductionType((!(m_gift.bonuses[0] is CurrencyBonus)) ? ShopStats.Currency.Gems : ((CurrencyBonus)m_gift.bonuses[0]).Currency), m_gift.bonuses[0].GetDisplayedAmount(), "GUI"));
        }
        ImportantGameObjectHolder.editUIManager.FreeGiftAcknowledged(m_gift.giftId);
        GenericPopupBehaviour.GetPopup("UberInfoPanel").GetComponent<UberInfoPopupBehaviour>().Display(UberInfoPopupBehaviour.Page.GuildBonus);
    }

    /// <summary>
    /// Only the "time ago" text is refreshed every frame; the time-left text stays as Display set
    /// it.
    /// </summary>
    private void Update()
    {
        if (base.gameObject.activeSelf && m_gift != null)
        {
            long secondsAgo = GameManager.GetTimeNowInSeconds() - m_gift.timestamp.Ticks / 10000 / 1000;
            string timeAgoText = LanguageDictionary.Instance.GetText("time_ago").Replace("$time", WorldStats.ConvertSecondsToShortString((int)secondsAgo));
            m_timeAgo.Text = timeAgoText;
        }
    }
}
public class GuildBonusPopupBehaviour : UberInfoPage
{
    public UIScrollList selectableList;

    public GameObject GuildBonusPrefab;

    public SpriteText noLogs;

    [SerializeField]
    private GameObject m_guildImage;

    [SerializeField]
    private UIButton m_noGuildButton;

    /// <summary>
    /// Gifts accepted by AddGift that have not yet been placed in the list; their count is the
    /// number of new gifts.
    /// </summary>
    private List<Gift> giftsPending = new List<Gift>();

    public override void DisplayPage()
    {
        selectableList.gameObject.SetActive(value: true);
        // Once the panel transition ends, the list camera is fitted to the list.
        AddTempTransitionDelegate(PanelTransitionEnd);
        foreach (Gift pendingGift in giftsPending)
        {
            // Each pending gift is checked again for availability here, so a gift that expired
            // while queued gets no row.
            InsertGiftIntoSelectableList(pendingGift);
        }
        giftsPending.Clear();
        AdjustBackground();
    }

    private void PanelTransitionEnd(UIPanelBase panel, EZTransition transition)
    {
        Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), selectableList);
    }

    public override void ClosePage()
    {
        selectableList.gameObject.SetActive(value: false);
    }

    private void InsertGiftIntoSelectableList(Gift gift)
    {
        if (gift.IsGuildmateBonusAvailable())
        {
            UIListItemContainer listItem = (UIListItemContainer)selectableList.CreateItem(GuildBonusPrefab);
            listItem.GetComponent<GuildBonusListEntity>().Display(gift);
        }
    }

    private void AdjustBackground()
    {
        // Chooses one of three states. With rows, both the "no logs" text and the guild image are
        // hidden. With no guild (gid 0 or guild role -1), the guild image shows and its button is
        // wired to this page. In any other case, the "no logs" text shows.
        if (selectableList.Count > 0)
        {
            noLogs.gameObject.SetActive(value: false);
            m_guildImage.SetActive(value: false);
        }
        else if (GameManager.GetPlayerData() != null && (GameManager.GetPlayerData().gid == 0 || GameManager.GetPlayerData().guildRole == -1))
        {
            noLogs.gameObject.SetActive(value: false);
            m_guildImage.SetActive(value: true);
            m_noGuildButton.scriptWithMethodToInvoke = this;
        }
        else
        {
            noLogs.gameObject.SetActive(value: true);
            m_guildImage.SetActive(value: false);
        }
    }

    public void AddGift(Gift gift)
    {
        // Duplicate ids are dropped whether they are already on screen or still waiting in the
        // queue.
        for (int i = 0; i < selectableList.Count; i++)
        {
            GuildBonusListEntity listEntity = selectableList.GetItem(i).gameObject.GetComponent<GuildBonusListEntity>();
            if (listEntity != null && listEntity.GiftId == gift.giftId)
            {
                return;
            }
        }
        foreach (Gift pendingGift in giftsPending)
        {
            if (pendingGift != null && pendingGift.giftId == gift.giftId)
            {
                return;
            }
        }
        // Guildmate bonus gifts are only queued while they are still available; other gift types
        // are always queued.
        if (gift.type != Gift.GiftType.GuildmateBonusGift || gift.IsGuildmateBonusAvailable())
        {
            giftsPending.Add(gift);
        }
    }

    public int GetNewGiftsNumber()
    {
        return giftsPending.Count;
    }

    private void OnNoGuildButton()
    {
        // Closes this page, then opens the guild popup for players who have no guild.
        Close();
        ImportantGameObjectHolder.editUIManager.DisplayGuildPopup();
    }
}
