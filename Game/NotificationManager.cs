/*
 * Tracks which popup panel is shown and queues callbacks for popups waiting to appear. Panels
 * report themselves through SetPanelOnScreen and SetPanelOffScreen, which keep a stack of covered
 * panels. When the last panel closes, the MoveQueue coroutine waits until the screen has been
 * quiet for a full period: no panel changes, resources ready and loading panel hidden. It then
 * runs the oldest waiting callback. Callbacks join at the back through RegisterInQueue or at the
 * front through ForceInQueue, and are dropped when a level other than the game stage loads. Start
 * subscribes to loading-panel events and OnDestroy unsubscribes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SOLNOZO.Model;

/// <summary>
/// Notification manager. Calls an action to let other widgets know that the
/// level queue is empty, so they can work.
/// </summary>
public class NotificationManager : MonoBehaviour 
{
	#region private variables
	
	/// <summary>
	/// Mirrors the loading panel's visibility and holds MoveQueue while it is shown.
	/// </summary>
	private bool waitForLoading;
	
	#endregion
	
	#region public variables

	/// <summary>
	/// The panel which is on screen now.
	/// </summary>
	public GameObject panelOnScreen;

	/// <summary>
	/// Set by SetActivePanelToBackground and cleared by SetPanelBackToForeground.
	/// </summary>
	public GameObject panelOnBackground;
    
	#endregion	
	
	#region private vars

	/// <summary>
	/// Set by any panel change or by the loading panel hiding; makes MoveQueue wait one more full
	/// period.
	/// </summary>
	private bool m_resetWait;
	
	/// <summary>
	/// Stops a second MoveQueue coroutine from starting while one is already waiting.
	/// </summary>
	private bool m_moveQueInProgress;
	
    /// <summary>
	/// The delegates to add a panel on the top level
	/// </summary>
    private List<OnSceenIsEmpty> delegates = new List<OnSceenIsEmpty>();
    
    /// <summary>
    /// The panel list to add in the queue.
    /// We save previous panel to this when new panel is asking to
    /// display. when the new panel closed we auto set previous
    /// panel on the top.
    /// </summary>
    private List<GameObject> panelsQueue = new List<GameObject>();
    
	#endregion
	
	#region public functions

	public void Start()
	{
		LoadingPanel.OnLoadingPanelEvent += OnLoadingPanelVisibilityChanged;	
	}

    /// <summary>
    /// Sets the panel on screen.
    /// </summary>
    /// <param name="panel">The panel now on top.</param>
	public void SetPanelOnScreen(GameObject panel)
	{
		m_resetWait = true;
		// If there was another panel
		if (panelOnScreen != null)
		{
            // add previous panel in the queue so we can ask it to open latter.
            panelsQueue.Remove(panelOnScreen);
            // Remove-then-Add keeps each panel once and moves it to the end, which is the top of
            // the stack. Example: with [A,B] stacked and C on screen, showing D gives [A,B,C];
            // closing D then restores C.
            panelsQueue.Add(panelOnScreen);
		}
		
		// assign last
		panelOnScreen = panel;
	}

    /// <summary>
    /// Sets the panel off the screen
    /// </summary>
    /// <param name="panel">The panel that we close</param>
	public void SetPanelOffScreen(GameObject panel)
	{
		m_resetWait = true;

        // A covered panel that closes is simply dropped from the stack.
        panelsQueue.Remove(panel);
		
		if(panel == panelOnScreen)
		{
			// If the queue is empty
			panelOnScreen = null;
            if (panelsQueue.Count > 0)
			{
                // The most recently covered panel comes back instead of the callback queue
                // running.
                panelOnScreen = panelsQueue[panelsQueue.Count - 1];
                panelsQueue.RemoveAt(panelsQueue.Count - 1);
			}
			else
			{
				// Queued callbacks get a chance only once no covered panel remains.
				MonoBehaviorExt.StartSecureCoroutine(this, MoveQueue(), null);
			}
		}
	}
	
	/// <summary>
	/// Method to close panel, using this method is relevant as PanelGeneric can
	/// be called with Close method.
	/// </summary>
	public void ClosePanel(bool onlyVisible = false)
	{
		if (panelOnScreen != null)
		{
		    // Panels with a GenericPopupBehaviour close through it, and panelOnScreen changes only
		    // when SetPanelOffScreen is called. Other panels are cleared directly, without popping
		    // the stack or starting the queue.
		    GenericPopupBehaviour behaviour = panelOnScreen.GetComponent<GenericPopupBehaviour>();
		    if(behaviour != null)
		    {
		        // With onlyVisible, a panel that is mid-transition is left open.
		        if (!onlyVisible || !behaviour.IsTransitioning)
		        {
		            behaviour.Close();
		        }
		    }
		    else
		    {
                panelOnScreen = null;
		    }
		}
	}

	/// <summary>
    /// Try to proceed the notification queue from the top to bottom.
	/// </summary>
	/// <returns></returns>
	public IEnumerator MoveQueue()
	{
		if (m_moveQueInProgress)
        {
			yield break;
        }
		
        // Callbacks run only in the game stage; OnLevelLoaded restarts the queue when that stage
        // loads.
        if (Application.loadedLevel != (int)GameManager.eGameScreens.GameStage)
        {
			yield break;
        }
		
        m_resetWait = false;
		m_moveQueInProgress = true;
		
		// At least one full period of FRAME_NUMBER_FOR_1000MS fixed-update steps always passes
		// first.
		for (int num = 0; num < WorldStats.FRAME_NUMBER_FOR_1000MS; num++)
			yield return new WaitForFixedUpdate();
		
        // Repeats the full period while a panel change or loading-panel hide happened during the
        // last wait, resources are not ready, or loading is shown.
        while(m_resetWait || GameManager.Instance.resourceManager.IsReady() == false || waitForLoading)
		{
			m_resetWait = false;
			for (int num = 0; num < WorldStats.FRAME_NUMBER_FOR_1000MS; num++)
				yield return new WaitForFixedUpdate();
        }
		
		// Cleared before the architect-mode check, so a later start can run the wait again.
		m_moveQueInProgress = false; 
		
		//Checking if the user isn't in architect mode. If so, notifications must wait untill users go back back from it.
		if (ImportantGameObjectHolder.editUIManager && ImportantGameObjectHolder.editUIManager.IsArchitectMode())
		{
			yield break;
		}
		
		// Exactly one callback runs per pass. If it shows a panel, the next callback waits until
		// that panel closes and the queue is restarted.
		if (delegates.Count > 0 && panelOnScreen == null)
        {
			OnSceenIsEmpty next = delegates[0];
            delegates.RemoveAt(0);
			next();
        }
	}

	/// <summary>
	/// Register in this queue when a panel is willing to appear, and the
	/// queue will be cleared automatically on level load.
	/// </summary>
	/// <param name="handler">Callback to handle when the queue is free.</param>
    public void RegisterInQueue(OnSceenIsEmpty handler)
	{
		if (handler != null)
		{
			// Registering the same handler again moves it to the back instead of adding a
			// duplicate.
			UnregisterFromQueue(handler);
			delegates.Add(handler);
			if (panelOnScreen == null)
            {
			    MonoBehaviorExt.StartSecureCoroutine(this, MoveQueue(), null);
            }
		}
	}
	
    public void ForceInQueue(OnSceenIsEmpty handler)
	{
		if (handler != null)
		{
			UnregisterFromQueue(handler);
			// Goes to the front so it runs before every handler already waiting.
			delegates.Insert(0, handler);
			if (panelOnScreen == null)
            {
			    MonoBehaviorExt.StartSecureCoroutine(this, MoveQueue(), null);
            }
		}
	}
	
	public void UnregisterFromQueue(OnSceenIsEmpty handler)
	{
		if (delegates.Contains(handler))
        {
			delegates.Remove(handler);
        }
	}
	
	public void SetActivePanelToBackground()
	{
		if (panelOnScreen != null)
		{
			// Moves the panel back by one unit along z; SetPanelBackToForeground undoes exactly
			// one such step.
			panelOnScreen.transform.localPosition = new Vector3(panelOnScreen.transform.localPosition.x, 
				panelOnScreen.transform.localPosition.y, panelOnScreen.transform.localPosition.z + 1);
			panelOnBackground = panelOnScreen;
		}
	}
	
	public void SetPanelBackToForeground()
	{
		if (panelOnBackground != null)
		{
			panelOnBackground.transform.localPosition = new Vector3(panelOnBackground.transform.localPosition.x, 
				panelOnBackground.transform.localPosition.y, panelOnBackground.transform.localPosition.z - 1);
			panelOnBackground = null;
		}
	}
	
	/// <summary>
	/// Calls when a new level is loaded. If it's the game stage, the wait
	/// queue is triggered.
	/// </summary>
	/// <param name="level"></param>
	public void OnLevelLoaded(int level)
	{
        if (level == (int)GameManager.eGameScreens.GameStage)
        {
			MonoBehaviorExt.StartSecureCoroutine(this, MoveQueue(), null);
        }
        else
        {
			// Leaving the game stage drops every waiting callback, as the RegisterInQueue summary
			// promises.
			delegates.Clear();
        }
	}
	
	public bool IsScreenEmpty()
	{
		return (panelOnScreen == null);
	}

    public bool IsQueueEmpty()
    {
        return (delegates.Count == 0);
    }

	public void OnLoadingPanelVisibilityChanged(bool show)
	{
		// The loading panel hiding after being shown counts as a change, so MoveQueue waits one
		// more full period.
		if (waitForLoading && !show)
			m_resetWait = true;
		waitForLoading = show;
	}
	public void OnDestroy()
	{
		LoadingPanel.OnLoadingPanelEvent -= OnLoadingPanelVisibilityChanged;
	}
	#endregion
}
