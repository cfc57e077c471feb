/*
 * Tavern training popup that shows one of three pages (main, templates, template edit) and lets
 * the player step between taverns with arrow buttons. Display binds the popup to a tavern and
 * opens the main page. Pages opened on top are remembered in a stack, and Close pops that stack
 * one page at a time before it actually closes the popup. The arrows skip taverns that are
 * upgrading, being built, being deleted or training a hero. Only m_page is open at a time, because
 * DisplayPage always closes the current page first.
 */
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;

public class TrainingPopupBehaviour : GenericPopupBehaviour
{
    public SpriteText Title;

    public UIButton LeftArrow;

    public UIButton RightArrow;

    private int tavernIndex;

    private int amountOfTaverns;

    private Building building;

    /// <summary>
    /// True once any tavern is above level 5.
    /// </summary>
    public bool IsTemplateAvailable { get; private set; }

    /// <summary>
    /// Optional; null when Display is called without restrictions.
    /// </summary>
    public BattleRestrictions Restrictions { get; private set; }

    private bool isNectarTavern;

    private bool toggleBackChatPanel;

    private int m_templateId;

    private TrainingPage m_page;

    /// <summary>
    /// Pages to return to; the page currently shown is not in the stack.
    /// </summary>
    private List<TrainingPage> m_pageStack;

    [SerializeField]
    private MainTrainingPage m_mainTrainingPage;

    [SerializeField]
    private TemplatesTrainingPage m_templatesTrainingPage;

    [SerializeField]
    private TemplateEditTrainingPage m_templateEditTrainingPage;

    public int CurrentTavernId
    {
        get
        {
            return this.building.ID;
        }
    }

    public Building CurrentBuilding
    {
        get
        {
            return this.building;
        }
    }

    public int CurrentTemplateId
    {
        get
        {
            return this.m_templateId;
        }
    }

    private void Start()
    {
        LeftArrow.AddValueChangedDelegate(new EZValueChangedDelegate(PressArrow));
        // Data carries the direction that PressArrow reads: false steps back, true steps forward.
        LeftArrow.Data = false;
        RightArrow.AddValueChangedDelegate(new EZValueChangedDelegate(PressArrow));
        RightArrow.Data = true;
        base.Start();
    }

    public void Display(Building building, BattleRestrictions restriction = null)
    {
        // Does nothing while the notification manager's screen is busy, leaving the previous
        // tavern and page state unchanged.
        if (!GameManager.Instance.notificationManager.IsScreenEmpty())
        {
            return;
        }
        Player player = GameManager.GetPlayerData();
        player.UpdateArmyTemplatesList();
        this.building = building;
        // A new stack on each call, so pages opened in an earlier session are not returned to.
        this.m_pageStack = new List<TrainingPage>();
        this.tavernIndex = player.GetIndexOfTavern(building.ID);
        this.amountOfTaverns = player.GetTotalTavernCount();
        this.IsTemplateAvailable = this.HasTemplatesUnlocked();
        this.Restrictions = restriction;
        base.Display();
        this.DisplayPage(this.m_mainTrainingPage);
        int availableTavernCount = 0;
        for (int i = 0; i < this.amountOfTaverns; i++)
        {
            if (!player.GetTavern(i).IsUpgradingOrBuildingOrDeletingOrTrainingHero())
            {
                availableTavernCount++;
            }
        }
        // The arrows appear only when there is more than one tavern. They stay greyed and disabled
        // unless at least two taverns are free to train.
        if (this.amountOfTaverns > 1)
        {
            this.LeftArrow.gameObject.SetActive(true);
            this.RightArrow.gameObject.SetActive(true);
            if (availableTavernCount <= 1)
            {
                this.LeftArrow.controlIsEnabled = false;
                this.RightArrow.controlIsEnabled = false;
                this.LeftArrow.Color = new Color(0.4f, 0.4f, 0.4f, 0.8f);
                this.RightArrow.Color = this.LeftArrow.Color;
            }
            else
            {
                this.LeftArrow.controlIsEnabled = true;
                this.RightArrow.controlIsEnabled = true;
                this.LeftArrow.Color = new Color(1f, 1f, 1f, 1f);
                this.RightArrow.Color = this.LeftArrow.Color;
            }
        }
        else
        {
            this.LeftArrow.gameObject.SetActive(false);
            this.RightArrow.gameObject.SetActive(false);
        }
    }

    private bool HasTemplatesUnlocked()
    {
        List<Building> taverns = GameManager.GetPlayerData().GetTaverns();
        foreach (Building tavern in taverns)
        {
            // Level 6 or more in any tavern unlocks templates.
            if (tavern.GetLevel() > 5)
            {
                return true;
            }
        }
        return false;
    }

    public void ClearHoldMouseInfo()
    {
        this.m_mainTrainingPage.ClearHoldMouseInfo();
    }

    public void Display()
    {
        base.Display();
        this.DisplayFast();
    }

    public void DisplayFast()
    {
        // With no page open there is nothing to refresh, so the popup closes instead.
        if (this.m_page == null)
        {
            this.Close();
            return;
        }

        this.m_page.DisplayPageFast();
        this.m_mainTrainingPage.RefreshWallBreakerIcon();
        this.m_templateEditTrainingPage.RefreshWallBreakerIcon();
    }

    private void DisplayPage(TrainingPage page)
    {
        this.ClosePage();
        this.m_page = page;
        page.gameObject.SetActive(true);
        page.DisplayPage();
    }

    private void ClosePage()
    {
        if (this.m_page != null)
        {
            this.m_page.ClosePage();
            this.m_page.gameObject.SetActive(false);
        }
        this.m_page = null;
    }

    private void DisplayOnTop(TrainingPage page)
    {
        // Pushes the current page before switching, so that Close can return to it.
        this.m_pageStack.Add(this.m_page);
        this.DisplayPage(page);
    }

    private void DisplayTemplates()
    {
        this.DisplayOnTop(this.m_templatesTrainingPage);
    }

    public void DisplayTemplateEdit(int id)
    {
        this.m_templateId = id;
        this.DisplayOnTop(this.m_templateEditTrainingPage);
    }

    public void ApplyTemplate(IUIObject obj)
    {
        // When not on the main page, Close steps back one page through the stack, and then the
        // template is applied on the main page.
        if (this.m_page != this.m_mainTrainingPage)
        {
            this.Close();
        }
        this.m_mainTrainingPage.OnApplyTemplateButton(obj);
    }

    private void PressArrow(IUIObject obj)
    {

        bool forward = (bool)obj.Data;

        ClosePage();
        // Switching tavern discards the page history.
        this.m_pageStack.Clear();
        // Tries at most amountOfTaverns steps; if every tavern is busy, the last one tried is
        // kept. With 3 taverns, stepping back from index 0 gives -1 % 3 = -1, which is reset to 2;
        // stepping forward from 2 gives 0.
        for (int i = 0; i < this.amountOfTaverns; i++)
        {
            tavernIndex = (this.tavernIndex + (forward ? 1 : -1)) % this.amountOfTaverns;
            if (this.tavernIndex < 0)
            {
                this.tavernIndex = this.amountOfTaverns - 1;
            }
            this.building = GameManager.GetPlayerData().GetTavern(this.tavernIndex);
            if (!this.building.IsUpgradingOrBuildingOrDeletingOrTrainingHero())
            {
                break;
            }
        }

        this.panel.StartTransition(UIPanelManager.SHOW_MODE.BringInBack);

        DisplayPage(m_mainTrainingPage);
    }

    public override void Close()
    {
        // Shows the last stacked page and drops it from the stack. The popup itself closes only
        // once the stack is empty.
        if (this.m_pageStack.Count > 0)
        {
            this.DisplayPage(this.m_pageStack[this.m_pageStack.Count - 1]);
            this.m_pageStack.RemoveAt(this.m_pageStack.Count - 1);
            return;
        }
        this.ClosePage();
        if (this.toggleBackChatPanel)
        {
            GenericPopupBehaviour.chatPanel.ToggleChatWindow(null);
        }
        ImportantGameObjectHolder.editUIManager.UpdatePlayerData();
        base.Close();
    }

    public void CloseFast()
    {
        // Requires an open page.
        this.m_page.ClosePageFast();
    }

    public void CloseWithoutResetting()
    {
        // Closes without clearing m_page or the stack, so a later Display() can show the same page
        // again.
        base.Close();
        this.CloseFast();
    }

    private void OnDestroy()
    {
        this.ClosePage();
        this.building = null;
    }
}
