/*
 * Base class for pages shown inside the training popup: subclasses implement DisplayPage and
 * ClosePage, while the fast variants simply toggle the page object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public abstract class TrainingPage : MonoBehaviour
{
    #region Fields
    [SerializeField]
    protected TrainingPopupBehaviour m_parentPanel;
    #endregion

    #region Properties
    protected UIPanel UIPanel
    {
        get
        {
            return m_parentPanel != null ? m_parentPanel.GetComponent<UIPanel>() : null;
        }
    }
    #endregion

    #region Abstract methods
    abstract public void DisplayPage();
    abstract public void ClosePage();
    #endregion

    #region Virtual methods
    virtual public void DisplayPageFast()
    {
        gameObject.SetActive(true);
    }

    virtual public void ClosePageFast()
    {
        gameObject.SetActive(false);
    }
    #endregion

    #region Other methods
    /// <summary>
    /// Runs del when the parent panel's transition completes, or at once with a null transition if
    /// the panel is not transitioning. m_parentPanel must be set, since it is used here without the
    /// null check done by the UIPanel property.
    /// </summary>
    public void AddTempTransitionDelegate(UIPanelBase.TransitionCompleteDelegate del)
    {
        UIPanel panel = m_parentPanel.GetComponent<UIPanel>();
        if (panel.IsTransitioning)
            panel.AddTempTransitionDelegate(del);
        else
            del(panel, null);
    }

    /// <summary>
    /// Users turns on or quits of full screen
    /// </summary>
    /// <param name="listRefreshDelay">Delay for list refreshing</param>
    virtual public IEnumerator FullScreenChangeEvent(float listRefreshDelay)
    {
        yield break;
    }
    #endregion
}
