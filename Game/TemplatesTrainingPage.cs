/*
 * Shows the current tavern's army templates in the training popup. The first display builds five
 * list rows and a grid of icon buttons. Each Refresh then binds the rows to the templates and
 * wires their buttons, whose Data carries the row index. Row buttons open the icon picker, the
 * rename popup, the template editor or the buy popup, and m_activeTemplateId remembers the row
 * between opening a picker and saving it. Purchases start a server buy, or a gem transaction when
 * the player data's buy call returns false.
 */
using UnityEngine;
using System.Collections.Generic;
using SOLNOZO.Model;

public class TemplatesTrainingPage : TrainingPage
{
    private const float ICON_SIZE = 230;

    #region Fields
    [SerializeField]
    private UIScrollList m_selectableList;

    [SerializeField]
    private GameObject m_templatePrefab;

    [SerializeField]
    private GameObject m_setIconPrefab;

    [SerializeField]
    private UIPanel m_setIconPanel;

    [SerializeField]
    private UIPanel m_buyTemplatePanel;

    [SerializeField]
    private ArmyTemplateSetNamePopupBehaviour m_setNamePanel;

    /// <summary>
    /// Guards Init so the rows and icon buttons are created only once; DisplayPage checks it.
    /// </summary>
    private bool m_initialized = false;
    /// <summary>
    /// Index into m_setIconButtons of the green-highlighted icon; it starts at 0, so the first
    /// SetIcon call turns button 0 white.
    /// </summary>
    private int m_activeIconId = 0;
    /// <summary>
    /// Row index of the template being edited, set by OpenSetIconWindow or OpenSetNameWindow and
    /// read when the change is saved.
    /// </summary>
    private int m_activeTemplateId = 0;
    private List<UIButton> m_setIconButtons = new List<UIButton>();
    #endregion

    #region Properties
    /// <summary>
    /// Indexes the template collection by the current tavern id; Refresh checks ContainsKey first,
    /// so it also works for a tavern with no templates.
    /// </summary>
    private List<ArmyTemplate> Templates
    {
        get { return GameManager.GetPlayerData().ArmyTemplates[m_parentPanel.CurrentTavernId]; }
    }
    #endregion

    #region Methods
    void Init()
    {
        for (int i = 0; i < 5; i++)
        {
            m_selectableList.CreateItem(m_templatePrefab);
        }

        m_setIconButtons = new List<UIButton>();
        Transform parent = m_setIconPanel.transform.FindChild("ButtonsHolder");
        for (int i = 0; i < ArmyTemplateButton.TROOP_ICONS.Length; i++)
        {
            // instantiate the object
            GameObject obj = Instantiate(m_setIconPrefab) as GameObject;
            obj.transform.parent = parent;
            // Lays the icons out four per row, centred on the holder: column i % 4 and row i / 4
            // are shifted by 1.5 and scaled by ICON_SIZE. For example, i = 5 gives x = (1 - 1.5) *
            // 230 = -115 and y = -(1 - 1.5) * 230 = 115; y is negated so that rows go downward.
            obj.transform.localPosition = new Vector3((i % 4 - 1.5f) * ICON_SIZE, -(i / 4 - 1.5f) * ICON_SIZE, -0.5f);
            obj.transform.localScale = new Vector3(2, 2, 0.1f);

            UIButton btn = obj.GetComponent<UIButton>();
            obj.GetComponent<ArmyTemplateButton>().Init(ArmyTemplateButton.TROOP_ICONS[i]);
            m_setIconButtons.Add(btn);

            btn.Data = i;
            btn.SetValueChangedDelegate(SetIcon);
        }

        m_initialized = true;
    }

    /// <summary>
    /// Refresh lists
    /// </summary>
    private void Refresh()
    {
        List<ArmyTemplate> templates = new List<ArmyTemplate>();
        // A tavern without an entry keeps the empty list, so every row is initialised with null.
        if(GameManager.GetPlayerData().ArmyTemplates.ContainsKey(m_parentPanel.CurrentTavernId))
        {
           templates = Templates;
        }

        for (int i = 0; i < m_selectableList.Count; i++)
        {
            // set content
            ArmyTemplateListItemBehaviour item = m_selectableList.GetItem(i).gameObject.GetComponent<ArmyTemplateListItemBehaviour>();
            // Row i gets the i-th template, or null when there are fewer templates than rows.
            item.Init(templates.Count > i ? templates[i] : null, i);

            item.UnlockButton.SetValueChangedDelegate(BuyTemplate);
            item.IconButton.SetValueChangedDelegate(OpenSetIconWindow);
            item.NameButton.SetValueChangedDelegate(OpenSetNameWindow);
            item.DetailsButton.SetValueChangedDelegate(OpenTemplatePage);

            // the unlock button is only active for the last unlocked template
            if (templates.Count > i + 1)
            {
                item.UnlockButton.controlIsEnabled = false;
                item.UnlockButton.Color = Color.gray;
            }
            else
            {
                item.UnlockButton.controlIsEnabled = true;
                item.UnlockButton.Color = new Color(0.7f, 0.8f, 0.0f);
            }
        }
    }

    /// <summary>
    /// Display this panel
    /// </summary>
    public override void DisplayPage()
    {
        if (!m_initialized)
        {
            Init();
        }

        // refresh table contents without transition effects
        Refresh();

        // set the title
        m_parentPanel.Title.Text = "{armytemplates}";

        // wait for the panel to be displayed
        AddTempTransitionDelegate(PanelTransitionEnd);
    }
    /// <summary>
    /// Called through AddTempTransitionDelegate, with a null transition when the panel was not
    /// animating; both arguments are ignored.
    /// </summary>
    private void PanelTransitionEnd(UIPanelBase panel, EZTransition transition)
    {
        // adjust list camera to item just before this point
        Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), m_selectableList);
    }
    private void BuyArmyTemplate()
    {
        EditMapManager emm = ImportantGameObjectHolder.editMapManager;
        Building template = m_parentPanel.CurrentBuilding;

        // The price is read before the purchase so that it can be passed to the gem transaction if
        // the purchase fails.
        int price = WorldStats.GetInstance().GetPriceForArmyTemplate(GameManager.GetPlayerData().ArmyTemplates[template.ID], false);

        m_buyTemplatePanel.Dismiss();

        // A false return from BuyTemplate leads to a gem transaction for that price instead of the
        // server purchase; OnTransactionGemsFinishedHandler redisplays the training popup
        // afterwards.
        if (!GameManager.GetPlayerData().BuyTemplate(template))
        {
            m_parentPanel.CloseFast();
            TransactionsHelper.StartTransaction(ShopStats.Currency.Gems, price, OnTransactionGemsFinishedHandler, null, TransactionsHelper.TransactionType.Currencies);
        }
        else
        {
            MapManager.FadeBlackBackground(-1f, 0.6f, 0.2f, -3.7f, -1f, 1, true, "{loading}");

            // Autosave stays paused until OnBuyTemplateFinished sees a successful result.
            GameManager.Instance.CancelPlayerDataAutoSave();
            GameManager.Instance.BuyItem(WorldStats.GetInstance().GetShopStatsByShopId(60), template.ID, OnBuyTemplateFinished);
        }
    }
    private void BuyArmyTemplatesPack()
    {
        EditMapManager emm = ImportantGameObjectHolder.editMapManager;
        Building template = m_parentPanel.CurrentBuilding;

        int price = WorldStats.GetInstance().GetPriceForArmyTemplate(GameManager.GetPlayerData().ArmyTemplates, false);

        m_buyTemplatePanel.Dismiss();

        // Same fallback as BuyArmyTemplate: a false return opens a gem transaction for the pack
        // price.
        if (!GameManager.GetPlayerData().BuyTemplatesPack())
        {
            m_parentPanel.CloseFast();
            TransactionsHelper.StartTransaction(ShopStats.Currency.Gems, price, OnTransactionGemsFinishedHandler, null, TransactionsHelper.TransactionType.Currencies);
        }
        else
        {
            MapManager.FadeBlackBackground(-1f, 0.6f, 0.2f, -3.7f, -1f, 1, true, "{loading}");

            GameManager.Instance.BuyItem(WorldStats.GetInstance().GetShopStatsByShopId(61), template.ID, OnBuyTemplateFinished);
        }
    }
    public void OnTransactionGemsFinishedHandler(TransactionsHelper helper)
    {
        m_parentPanel.Display();
    }

    private void OnBuyTemplateFinished(BuyRequest req)
    {
        // On failure the screen stays faded with a server error message, and autosave is not
        // resumed.
        if (req.Result != Request.ResultType.Success)
        {
            MapManager.FadeBlackBackground(-1f, 0.6f, 0.2f, -3.7f, -1f, 1, true, "{error_serverside}");
        }
        else
        {
            // enable autosave
            GameManager.Instance.ResumePlayerDataAutosave();

            // refresh
            m_parentPanel.Display();
            // Rebinds the rows so that the newly bought template and the unlock button states
            // appear.
            Refresh();
        }
    }

    private void BuyTemplate(IUIObject obj)
    {
        int id = (int)((IEZDragDrop)obj).Data;
        OpenBuyTemplateWindow();
    }

    /// <summary>
    /// Set an icon
    /// </summary>
    /// <param name="obj"></param>
    private void SetIcon(IUIObject obj)
    {
        // save changes
        SetIcon((int)((IEZDragDrop)obj).Data);
    }

    /// <summary>
    /// Set an icon
    /// </summary>
    /// <param name="id"></param>
    private void SetIcon(int id)
    {
        // set old icon to white color
        m_setIconButtons[m_activeIconId].SetColor(Color.white);

        // set new icon
        m_activeIconId = id;

        // set new icon to green color
        m_setIconButtons[m_activeIconId].SetColor(Color.green);
    }
    #endregion

    #region Button events
    private void OpenSetIconWindow(IUIObject obj)
    {
        // Data holds the row index, which is used directly as an index into Templates, so the row
        // must have a template.
        m_activeTemplateId = (int)((IEZDragDrop)obj).Data;
        // Highlights the template's current image before the picker shows, so m_activeIconId
        // starts from the saved value.
        SetIcon(Templates[m_activeTemplateId].ImageId);

        m_setIconPanel.BringIn();
        m_selectableList.gameObject.SetActive(false);

        // close the dimmed background and darken it
        MapManager.FadeBlackBackground(-1f, 0.6f, 0.2f, -3.7f, -1f, 1, true, string.Empty);
    }

    private void OpenTemplatePage(IUIObject obj)
    {
        int i = (int)((IEZDragDrop)obj).Data;
        m_parentPanel.DisplayTemplateEdit(i);
    }

    private void SaveSetIcon()
    {
        // Stores the highlighted icon on the template chosen in OpenSetIconWindow; closing through
        // CloseSetIconWindow alone leaves ImageId unchanged.
        Templates[m_activeTemplateId].ImageId = m_activeIconId;
        CloseSetIconWindow();
        Refresh();
    }

    private void CloseSetIconWindow()
    {
        m_setIconPanel.Dismiss();
        m_selectableList.gameObject.SetActive(true);

        // close the dimmed background and darken it
        MapManager.FadeBlackBackground(-1f, 0.6f, 0.2f, -1.7f, -1f, 1, true, string.Empty);
    }

    private void OpenBuyTemplateWindow()
    {
        // The training popup is closed quickly before the buy popup appears;
        // CloseBuyTemplateWindow shows it again with DisplayFast.
        m_parentPanel.CloseFast();

        //Update content
        m_buyTemplatePanel.GetComponent<BuyArmyTemplatePopupBehaviour>().Init(GameManager.GetPlayerData(), m_parentPanel.CurrentTavernId);

        m_buyTemplatePanel.BringIn();
        // close the dimmed background and darken it
        MapManager.FadeBlackBackground(-1f, 0.6f, 0.2f, -3.7f, -1f, 1, true, string.Empty);
    }

    private void CloseBuyTemplateWindow()
    {
        m_buyTemplatePanel.Dismiss();
        m_parentPanel.DisplayFast();
        // close the dimmed background and darken it
        MapManager.FadeBlackBackground(-1f, 0.6f, 0.2f, -1.7f, -1f, 1, true, string.Empty);
    }

    private void OpenSetNameWindow(IUIObject obj)
    {
        // save template id
        m_activeTemplateId = (int)((IEZDragDrop)obj).Data;

        m_parentPanel.CloseFast();
        m_setNamePanel.Display(Templates[m_activeTemplateId].Name);

        // close the dimmed background and darken it
        MapManager.FadeBlackBackground(-1f, 0.6f, 0.2f, -3.7f, -1f, 1, true, string.Empty);
    }

    public void ShowTemplateInfo()
    {
        DetailsPopupBehaviour.DisplayDetails("{tavern_template_help_list}", false);
    }

    public void CloseSaveSetNameWindow()
    {
        // Writes the entered name to the template picked in OpenSetNameWindow, then takes the same
        // closing path as cancel.
        GameManager.GetPlayerData().ArmyTemplates[m_parentPanel.CurrentTavernId][m_activeTemplateId].Name = m_setNamePanel.Text;
        CloseSetNameWindow();
    }
    public void CloseSetNameWindow()
    {
        m_setNamePanel.Close();
        m_parentPanel.DisplayFast();
        // refresh names
        Refresh();
        // close the dimmed background and darken it
        MapManager.FadeBlackBackground(-1f, 0.6f, 0.2f, -1.7f, -1f, 1, true, string.Empty);
    }
    #endregion

    #region Overrides
    public override void ClosePage()
    {
        // Only deactivates the page object; the icon and name popups are not closed here.
        gameObject.SetActive(false);
    }
    #endregion
}
