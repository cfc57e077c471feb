/*
 * Holds a static button reference and static and instance hooks for fullscreen clicks, window-mode
 * changes and EZ GUI transitions; every method body is empty, so calls have no effect.
 */
using UnityEngine;
using UnityEngine.Flash;

public class FullscreenSwitcher : MonoBehaviour
{
    public static UIButton button;

    #region Unity3D
    static FullscreenSwitcher()
    {
    }

    public void Start()
    {
    }

    [NotRenamed]
    public static void HandleMouseClickOnFullscreenArea()
    {
    }

    [NotRenamed]
    public static void HandleWindowModeChange()
    {
    }
    
    public void OnTransitionEnd(EZTransition transition)
    {
    }

    public void OnTransitionStart(EZTransition transition)
    {
    }

    private void OnDestroy()
    {
    }

    #endregion
}
