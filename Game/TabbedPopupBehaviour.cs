/*
 * Builds the tabbed activities popup. On the first display it instantiates each page and tab
 * prefab, lines the tabs up in a row and parents the pages to the popup. A tab click hides every
 * page and shows the one whose PageType is stored in the button's data. Display without arguments
 * picks a recorded active page, otherwise the first page that is not Empty, otherwise the first
 * page. Display(PageType) does nothing while the notification manager reports another screen.
 */
using System;
using SOLNOZO.Model;
using UnityEngine;

public class TabbedPopupBehaviour : GenericPopupBehaviour {
    public enum PageType {
        None = -1,
        Quest = 0,
        SpecialEvent = 1, 
        War = 2,
        Expedition = 3,
        Boosts = 4,
        Discount = 5,
    }

    [System.Serializable]
    public class TabbedPage
    {
        public PageType Type;
        public GameObject Page;
        public GameObject Tab;
    }

    public float TabStretchHorizontal = 1.0f;
    private const float DEFAULT_SCALE = 0.46f;
    private const float LOWER_SCALE = 0.4f;

    public TabbedPage[] PagePrefabs;
    /// <summary>
    /// Copies of PagePrefabs made by Init; GetPage, GetTab and the hide methods read it, so Init
    /// must run before them.
    /// </summary>
    private TabbedPage[] _pages;

    public GameObject TabContainer;

    private PageType _activePage = PageType.None;
    private bool _initialized = false;

    /// <summary>
    /// The close flag is set before base.Start runs.
    /// </summary>
    public void Start() {
		desactivateOnClose = false;
		base.Start();
	}

    private void InstantiatePagePrefabs()
    {
        _pages = new TabbedPage[PagePrefabs.Length];
        for (int i = 0; i < _pages.Length; i++) {
            _pages[i] = new TabbedPage();
            _pages[i].Type = PagePrefabs[i].Type;
            _pages[i].Tab = (GameObject)Instantiate(PagePrefabs[i].Tab);
            _pages[i].Page = (GameObject)Instantiate(PagePrefabs[i].Page);

            // Each page is initialised with this popup as its parent as soon as it is
            // instantiated, so its Empty value is ready before Display checks it.
            _pages[i].Page.GetComponent<Page>().Init(this);
        }
    }

    /// <summary>
    /// Linear search returning the first entry of that type, or null when no entry has it.
    /// </summary>
    public Page GetPage(PageType pageType)
    {
        for (int i = 0; i < _pages.Length; i++) {
            if (_pages[i].Type == pageType) {
                return _pages[i].Page.GetComponent<Page>();
            }
        }

        return null;
    }

    public UIButton GetTab(PageType pageType)
    {
        for (int i = 0; i < _pages.Length; i++) {
            if (_pages[i].Type == pageType) {
                return _pages[i].Tab.GetComponent<UIButton>();
            }
        }

        return null;
    }

    private void AllignPages()
    {
        for (int i = 0; i < _pages.Length; i++) {
            Page page = GetPage(_pages[i].Type);

            Transform t = page.transform;
            t.parent = gameObject.transform;
            t.localPosition = Vector3.zero;
            // A z scale of 0.1 flattens each page's depth under the popup.
            t.localScale = new Vector3(1, 1, 0.1f);
        }
    }

	private void AllignTabs() {
        var currentX = 0f;
        for (int i = 0; i < _pages.Length; i++) {
            var button = GetTab(_pages[i].Type);

            var t = button.gameObject.transform;

            // Tabs advance by half their width minus 4, then half minus 6, so neighbours overlap
            // by 10 units. With 100-wide tabs the first lands at x=46 and the second at 136.
            currentX += (button.width / 2) - 4f;

            t.parent = TabContainer.transform;
            t.localPosition = Vector3.zero;
            t.localScale = Vector3.one;
            t.Translate(currentX, 0, 0);
            currentX += (button.width / 2) - 6f;

            // The page type stored here is what OnTabClicked casts back to find the page.
            button.data = _pages[i].Type;
            button.SetValueChangedDelegate(OnTabClicked);

        }
        // Multiplies the existing x scale, which is safe because Init runs this only once.
        TabContainer.transform.localScale = new Vector3(TabContainer.transform.localScale.x * TabStretchHorizontal,
            TabContainer.transform.localScale.y, TabContainer.transform.localScale.z);
    }

    public void OnTabClicked(IUIObject tab)
    {
        HideAllPages();
        GetPage((PageType)((UIButton)tab).data).Show();
    }

    public void AdjustScreenScale() {
        if (Device.IsWidescreen()) {
            transform.localScale = new Vector3(TabbedPopupBehaviour.DEFAULT_SCALE, TabbedPopupBehaviour.DEFAULT_SCALE, 1f);
        } else {
            transform.localScale = new Vector3(TabbedPopupBehaviour.LOWER_SCALE, TabbedPopupBehaviour.LOWER_SCALE, 1f);
        }
    }

    private void HideAllPages()
    {
        for (int i = 0; i < _pages.Length; i++) {
            Page page = GetPage(_pages[i].Type);
            page.Hide();
        }

        _activePage = PageType.None;
    }

	private void HideActivePage()
	{
        Page page = GetPage(_activePage);
        if (page != null) {
            page.Hide();
        }

        _activePage = PageType.None;
	}

	private void Init()
	{
        // The guard keeps prefabs from being instantiated again and the stretch from being applied
        // twice.
        if (!_initialized) {
            InstantiatePagePrefabs();
            AllignTabs();
            AllignPages();
            _initialized = true;
        }
	}

	public void Display()
	{
	    Init();
	    if (_activePage != PageType.None)
	    {
	        Display(_activePage);
	        return;
	    }
	    for (int i = 0; i < _pages.Length; i++)
	    {
	        Page page = GetPage(_pages[i].Type);
	        if (page != null && !page.Empty)
	        {
	            Display(_pages[i].Type);
	            return;
	        }
	    }

	    if (_pages != null && _pages.Length > 0)
	    {
	        Display(_pages[0].Type);
	    }
	}

    public void Display(PageType page)
    {
		// Returns before Init and without showing anything, so a blocked request is simply
		// dropped.
		if (!GameManager.Instance.notificationManager.IsScreenEmpty())
			return;

		Init();
        HideAllPages();

        AdjustScreenScale();
        base.Display();


        SwitchPage(page);
	}

	public void SwitchPage(PageType pageType)
	{
        _activePage = pageType;
        Page page = GetPage(_activePage);

        HideAllPages();
        if (page != null)
        {
            page.Show();
        }
	}

	public void Close()
    {
        HideActivePage();
        base.Close();
	}

    public void CloseWithoutFading()
    {
        HideActivePage();
        base.CloseWithoutFading();
    }

    public void RegisterDisplay()
	{
		QuestPage questPage = GetComponentInChildren<QuestPage>();

		// Queues a deferred Display on the popup named "ActivitiesPanel" unless this popup is
		// already the panel on screen.
		if (GameManager.Instance.notificationManager.panelOnScreen != this)
			GameManager.Instance.notificationManager.RegisterInQueue(delegate { GenericPopupBehaviour.GetPopup("ActivitiesPanel").GetComponent<TabbedPopupBehaviour>().Display(); });
	}
}
