/*
 * Shows a full-screen loading panel while the resource manager downloads. It displays overall
 * progress as a bar and a percentage, and changes the tip every seven seconds. Display and Close
 * tell listeners of the static OnLoadingPanelEvent when the panel shows and hides. They also fade
 * the black background and set GameManager's loadinScreenDone flag. Update only works while
 * isWorking is set and downloads are not yet ready.
 */
using System;

/// <summary>
/// isShowing is true when the panel is displayed and false when it closes.
/// </summary>
public delegate void OnLoadingPanel(bool isShowing);

/// <summary>
/// This is how the loading panel looks like.
/// </summary>
public class LoadingPanel : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Progress bar.
    /// </summary>
    public UIProgressBar MainProgressBar;

    /// <summary>
    /// Label to show the precetang of loading.
    /// </summary>
    public SpriteText MainLabel;

    /// <summary>
    /// Tip. Lets hope, it really will be usefull.
    /// </summary>
    public SpriteText Tip;

    /// <summary>
    /// Flag if it is working.
    /// </summary>
    public bool isWorking;

    /// <summary>
    /// The tip show timer, so we will know when to show another
    /// </summary>
    private float tipTimer;

    /// <summary>
    /// Event of loaging panel. To notify any one who registered about this.
    /// I usefuul event, because it is nececery e.g. for camera script.
    /// If it is dark already, than not to activate camera. All good things saves the battery.
    /// </summary>
    public static event OnLoadingPanel OnLoadingPanelEvent;
    
    /// <summary>
    /// Dispaly the panel.
    /// Notify, that it is displayed.
    /// </summary>
    public void Display()
    {
        // Nothing is shown when resources are already ready.
        if (GameManager.Instance.resourceManager != null && GameManager.Instance.resourceManager.IsReady())
            return;
        // Reseeds Unity's global random generator from the current time in milliseconds.
        UnityEngine.Random.seed = (int)GameManager.GetTimeNowInMiliseconds();
        Tip.Text = GameTip.GetNext();
        if (OnLoadingPanelEvent != null)
        {
            OnLoadingPanelEvent(true);
        }

        MapManager.FadeBlackBackground(-1f, 1f, 0.2f, -1f, -1f, 1, true, string.Empty);
        MainProgressBar.Value = 0;
        isWorking = true;

        transform.localScale = new UnityEngine.Vector3(1, 1, 1);
        // Close sets this back to true.
        GameManager.Instance.loadinScreenDone = false;
    }
    
    /// <summary>
    /// Close the loading panel.
    /// Notifies observers.
    /// </summary>
    public void Close()
    {
        // The flag is set even when the panel was never shown, because the isWorking check comes
        // after it.
        GameManager.Instance.loadinScreenDone = true;
        if (!isWorking)
            return;

        if (OnLoadingPanelEvent != null)
        {
            OnLoadingPanelEvent(false);   
        }

        MapManager.FadeBlackBackground(-1f, 1f, 1f, -1f, 1f, 0, false, string.Empty);
        isWorking = false;
        gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Update loading percentages every frame.
    /// </summary>
    private void Update()
    {
        if (!isWorking)
            return;
        if (GameManager.Instance.resourceManager == null || GameManager.Instance.resourceManager.IsReady())
            return;

        float progress = GameManager.Instance.resourceManager.GetProgressOfOverallDownloading();
        // Progress runs from 0 to 1 and is truncated to a whole percent, so 0.456 shows "45%".
        MainLabel.Text = (int)(progress * 100) + "%";
        MainProgressBar.Value = progress;
        tipTimer += UnityEngine.Time.deltaTime;
        // tipTimer sums frame times, so a new tip appears after just over 7 seconds, and the count
        // then starts again from zero.
        if (tipTimer > 7f)
        {
            Tip.Text = GameTip.GetNext();
            tipTimer = 0; 
        }
    }

}
