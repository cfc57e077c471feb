/*
 * Base class for the pages of the info popup. It mirrors TrainingPage and adds a Ready or
 * Preparing state, which the popup's IsReady combines across all pages, plus close methods that
 * delegate to the parent popup.
 */
using UnityEngine;
using System.Collections;

public abstract class UberInfoPage : MonoBehaviour
{
    #region Fields
    [SerializeField]
    protected UberInfoPopupBehaviour m_parentPanel;
    #endregion

    #region Properties
    /// <summary>
    /// Defaults to Ready, the first enum member, until a subclass sets Preparing.
    /// </summary>
    protected State CurrentState { get; set; } 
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

    public void AddTempTransitionDelegate(UIPanelBase.TransitionCompleteDelegate del)
    {
        UIPanel panel = m_parentPanel.GetComponent<UIPanel>();
        if (panel.IsTransitioning)
            panel.AddTempTransitionDelegate(del);
        else
            del(panel, null);
    }

    public bool IsReady()
    {
        return CurrentState == State.Ready;
    }

    /// <summary>
    /// Closes the whole parent popup, not just this page, without calling this page's own
    /// ClosePage.
    /// </summary>
    public void Close()
    {
        m_parentPanel.CloseImmedietely();
    }

    public void CloseWithoutFading()
    {
        m_parentPanel.CloseImmedietelyWithoutFading();
    }

    /// <summary>
    /// Users turns on or quits of full screen
    /// </summary>
    /// <param name="listRefreshDelay">Delay for list refreshing</param>
    virtual public IEnumerator FullScreenChangeEvent(float listRefreshDelay)
    {
        yield break;
    }

    protected enum State
    {
        Ready,
        Preparing
    }
}
