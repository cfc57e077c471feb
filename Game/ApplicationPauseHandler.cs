/*
 * Restarts the game when it comes back after a long time in the background, or after a long stall
 * between frames. OnApplicationPause sends pauses to GamePaused, which pushes player data to the
 * server when online, stores the wall-clock time in seconds and stops chat. Resumes go to
 * GameResumed, which either restarts through GameRestart or reconnects chat. Update separately
 * checks, every 5 seconds of frame time, whether wall-clock time moved by maximumPauseTime or
 * more. The static flags isBuyingGems and isShowingNativeWindow, set elsewhere, keep one resume
 * from restarting and are cleared after it.
 */
using UnityEngine;
using System;
using Facebook;
using ZaltaRix;

/** Class needed to check if application was in background for a long time and then do the restart. */
public class ApplicationPauseHandler : MonoBehaviour 
{
	private const float checkGameRunningInterval = 5.0f;
	private float timePassedSinceTimeStore = 0.0f;
	private int timestamp;
	private bool periodicCheckEnabled = true;
	
	/// <summary>
	/// Stays -1 until the first pause, so a resume with no recorded pause fails the &gt; 15 test in
	/// GameResumed.
	/// </summary>
	private static int applicationPauseTime = -1;
	private static int maximumPauseTime = 60;
	
	/** Use for window that are shown because gem purchase to prevent full restart. */
	public static bool isBuyingGems = false;
	public static bool isShowingNativeWindow = false;
	
	void  Start()
	{
		DontDestroyOnLoad(this);
    	timestamp = Timestamp();
	}
	
	/** Singleton instance. */
	private static ApplicationPauseHandler instance;
	/** Activates instance of ApplicationPauseHanlder */
	public static void Initialize()
	{
		if (instance == null)
			instance = new GameObject("PauseHandler").AddComponent<ApplicationPauseHandler>();
	}
	
	protected void OnApplicationPause(bool paused)
	{
		Debug.Log("Application paused: " + paused);
		if (paused)
			GamePaused();
		else
			GameResumed();
	}
	
	private void GamePaused()
	{
		PlayerDataPrototype playerData = GameManager.GetPlayerData(); 
		if (playerData != null && GameManager.Instance.GetNetworkManager() != null && GameManager.Instance.internetConnectionMonitor.Available == InternetConnectionMonitor.Availability.Connected)
			GameManager.Instance.GetNetworkManager().UpdatePlayerDataSynchronously(playerData);
		
		applicationPauseTime = Timestamp();
		ChatPanel chatPanel = ChatPanel.FindChatPanel();
		if (chatPanel != null)
			chatPanel.StopChat();
	}
	
	private void GameResumed()
	{
		// Outside level index 2, with player data present and no tutorial running, GameRestart is
		// called before the duration is checked. Otherwise the gap decides: paused at 1000 and
		// resumed at 1045 gives 45 < 60, so chat reconnects; resumed at 1070 gives 70 >= 60, so
		// the game restarts.
		if (applicationPauseTime > 15 && !isBuyingGems && !isShowingNativeWindow)
		{
			if (Application.loadedLevel != 2 && GameManager.GetPlayerData() != null && !GameManager.GetPlayerData().IsInTutorial())
				GameRestart();
			
			AndroidNativeNotivication.RequestToken();
			
			int timestamp = Timestamp();
			Debug.Log("Application pause time: " + (timestamp - applicationPauseTime));
			if (timestamp - applicationPauseTime >= maximumPauseTime)
				GameRestart();
			else
			{
				ChatPanel chatPanel = ChatPanel.FindChatPanel();
				if (chatPanel != null)
					chatPanel.ReconnectChat();
			}
		}
		else if (applicationPauseTime > 0)
		{
			if (isBuyingGems || isShowingNativeWindow)
			{
				ChatPanel chatPanel = ChatPanel.FindChatPanel();
				if (chatPanel != null)
					chatPanel.ReconnectChat();
			}
		}
		AndroidNativeNotivication.HideAndroidNavigations();
		isBuyingGems = false;
		isShowingNativeWindow = false;
	}
	
	protected void OnApplicationQuit()
	{
	}
	
	private void GameRestart()
	{
		EventsManager.Instance.LogApplicationResumed();
		// Nothing happens at level index 0. Resetting timestamp makes Update measure from the
		// restart instead of from the older check.
		if (Application.loadedLevel != 0)
		{
			timestamp = Timestamp();
			CustomKeyboard.Reset(); //no buttons should be active at the moment
			LoadingBehaviour.autoLogin = true;
			GameManager.RestartGame();
		}
	}

	void Update()
	{
		if (periodicCheckEnabled)
		{
			timePassedSinceTimeStore += Time.deltaTime;
			if(timePassedSinceTimeStore >= checkGameRunningInterval)
			{
				timePassedSinceTimeStore = 0;
				int timestep = Timestamp();
				int timeDiff = timestep - timestamp;
				
				timestamp = timestep;
				
				if (timeDiff >= maximumPauseTime)
					GameRestart();
			}
		}
	}

	private static int Timestamp() 
	{
	    return (int)DateTime.Now.Subtract(new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
	}
}
