/*
 * Base for tab pages: Init stores the parent popup, Show and Hide toggle the game object, and
 * Empty reports whether there is content.
 */
using UnityEngine;

public class Page : MonoBehaviour
{
    #region Page interface
    public virtual bool Empty { get; protected set; }
    protected TabbedPopupBehaviour Parent;

    public virtual Page Init(TabbedPopupBehaviour parent)
    {
        Parent = parent;
        return this;
    }

    public virtual void Show(bool reload = false)
    {
        gameObject.SetActive(true);
    }

    public virtual void Hide()
    {
        gameObject.SetActive(false);
    }
    #endregion
}
