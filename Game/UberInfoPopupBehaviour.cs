/*
 * Hosts six info pages in one popup and shows one at a time. Display refuses to open while other
 * notifications are on screen. Otherwise it hides every page, scales the popup for the screen
 * shape and switches to the requested page. Assigning the private State property is what selects
 * the active page in m_page, and every page operation goes through that field and does nothing
 * when it is null. The close methods hide the current page and reset State to None before the base
 * popup closes.
 */
using UnityEngine;

public class UberInfoPopupBehaviour : GenericPopupBehaviour
{
    #region Constants
    private const float DEFAULT_SCALE = 0.46f;
    private const float LOWER_SCALE = 0.4f;
    #endregion

    #region Fields
    private Page m_state;

    /// <summary>
    /// The page picked by the State setter, or null for None.
    /// </summary>
    private UberInfoPage m_page = null;

    [SerializeField]
    private MessagesPopup m_messagePopup;
    
    [SerializeField]
    private PromoCodePopupBehaviour m_promoCodePopup;

    [SerializeField]
    private ChangelogPopupBehaviour m_whatsNewPopup;

    [SerializeField]
    private ReplayPopupBehaviour m_battlePopup;

    [SerializeField]
    private WarLogPopupBehaviour m_warLogPopup;

    [SerializeField]
    private GuildBonusPopupBehaviour m_guildBonusPopup;
    #endregion

    #region Properties
    private Page State
    {
        // Write-only: assigning maps each Page value to its component, and None or any unlisted
        // value clears m_page.
        set
        {
            m_state = value;

            switch (m_state)
            {
                case Page.Gifts:
                    m_page = m_messagePopup;
                    break;
                case Page.Changelog:
                    m_page = m_whatsNewPopup;
                    break;
                case Page.Replays:
                    m_page = m_battlePopup;
                    break;
                case Page.Wars:
                    m_page = m_warLogPopup;
                    break;
                case Page.GuildBonus:
                    m_page = m_guildBonusPopup;
                    break;
                case Page.PromoCode:
                    m_page = m_promoCodePopup;
                    break;
                default:
                    m_page = null;
                    break;
            }
        }
    }

    public MessagesPopup MessagesPopup
    {
        get { return m_messagePopup; }
    }
    
    public PromoCodePopupBehaviour PromoCodePopup
    {
        get { return m_promoCodePopup; }
    }

    public ChangelogPopupBehaviour ChangelogPopup
    {
        get { return m_whatsNewPopup; }
    }

    public ReplayPopupBehaviour ReplayPopup
    {
        get { return m_battlePopup; }
    }

    public WarLogPopupBehaviour WarLogPopup
    {
        get { return m_warLogPopup; }
    }

    public GuildBonusPopupBehaviour GuildBonusPopup
    {
        get { return m_guildBonusPopup; }
    }
    #endregion

    #region Methods
    public void Awake()
    {
        // Assigned before base.Awake is called, so the value is already in place when the base
        // method runs.
        desactivateOnClose = false;
        base.Awake();
    }

    /// <summary>
    /// Displays the log book
    /// </summary>
    public void Display()
    {
        Display(Page.Replays);
    }

    public void Display(Page page)
    {
        if( !GameManager.Instance.notificationManager.IsScreenEmpty())
        {
            // do not open the popup while other notifications are on screen
            return;
        }

        // Hides all six pages, not only m_page, so that only the page chosen by SwitchPage ends up
        // active.
        HideAllPages();
        if (Device.IsWidescreen())
        {
            transform.localScale = new Vector3(DEFAULT_SCALE, DEFAULT_SCALE, 1);
        }
        else
        {
            transform.localScale = new Vector3(LOWER_SCALE, LOWER_SCALE, 1);
        }
        
        base.Display();

        // SwitchPage runs after base.Display, so the page is set up once the popup itself is
        // shown.
        SwitchPage(page);
    }

    /// <summary>
    /// Hide the panel
    /// </summary>
    public void Close()
    {
        // Unlike CloseImmedietely, this first lets the current page run its own ClosePage.
        ClosePage();
        CloseImmedietely();
    }

    public void CloseImmedietely()
    {
        HidePage();
        // Resetting State to None clears m_page, so later page calls do nothing until SwitchPage
        // sets a page.
        State = Page.None;
        base.Close();
    }

    public void CloseWithoutFading()
    {
        ClosePage();
        CloseImmedietelyWithoutFading();
    }

    public void CloseImmedietelyWithoutFading()
    {
        HidePage();
        State = Page.None;
        base.CloseWithoutFading();
    }

    /// <summary>
    /// Check if all data exists to start displaying the popup
    /// </summary>
    public bool IsReady()
    {
        // True only when all six pages report Ready; any page still Preparing makes it false.
        return
            m_messagePopup.IsReady()
            && m_whatsNewPopup.IsReady()
            && m_battlePopup.IsReady()
            && m_warLogPopup.IsReady()
            && m_guildBonusPopup.IsReady()
            && m_promoCodePopup.IsReady();
    }

    public void SwitchPage(Page page)
    {
        // Order matters: the old page is closed and hidden while m_page still points to it, and
        // the new page is shown and displayed only after State is reassigned.
        ClosePage();
        HidePage();
        State = page;
        ShowPage();
        DisplayPage();
        ImportantGameObjectHolder.editUIManager.UpdateNotificationStamp();
    }

    private void DisplayPage()
    {
        if (m_page != null)
        {
            m_page.DisplayPage();
            // Requires a child named PopupLeftMenuPrefab with a PopupLeftMenuBehaviour; stamps are
            // shown only when a page exists.
            transform.FindChild("PopupLeftMenuPrefab").GetComponent<PopupLeftMenuBehaviour>().ShowStamps();
        }
    }

    private void ClosePage()
    {
        if (m_page != null)
            m_page.ClosePage();
    }

    private void ShowPage()
    {
        if (m_page != null)
            m_page.gameObject.SetActive(true);
    }

    private void HidePage()
    {
        if (m_page != null)
            m_page.gameObject.SetActive(false);
    }

    private void HideAllPages()
    {
        m_messagePopup.gameObject.SetActive(false);
        m_whatsNewPopup.gameObject.SetActive(false);
        m_battlePopup.gameObject.SetActive(false);
        m_warLogPopup.gameObject.SetActive(false);
        m_guildBonusPopup.gameObject.SetActive(false);
        m_promoCodePopup.gameObject.SetActive(false);
    }
    public void UnlockPromoCode(bool enable)
    {
        PopupLeftMenuBehaviour popup = transform.GetComponentInChildren<PopupLeftMenuBehaviour> ();
        // Unlike DisplayPage, this finds the left menu by component search and tolerates a missing
        // menu.
        if (popup != null)
        {
            popup.UnlockPromoCode(enable);
        }
    }
    #endregion

    #region Enumerations
    public enum Page
    {
        None,
        Gifts,
        Changelog,
        Replays,
        Wars,
        GuildBonus,
        PromoCode
    }
    #endregion
}
