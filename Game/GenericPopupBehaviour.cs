/*
 * Base behaviour for popup panels: each popup registers its GameObject by name in a static
 * registry in Start, where other code can fetch it, and OnLevelLoaded empties that registry.
 * Display and DisplayWithoutAppearing activate the object, bring the panel in and mark it visible.
 * Close and CloseWithoutFading dismiss it, fire the one-shot OnCloseEvent and, if
 * desactivateOnClose is set, deactivate it. While a popup is visible, Update turns an Escape press
 * into a close unless a keyboard was just open, and some panels are routed to their own
 * back-button handling. Popups on the Top layer pull the shared black background onto their layer
 * while shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GenericPopupBehaviour : MonoBehaviour
{
	protected UIPanel		panel;
	public GameObject		CloseButton;
	
	public bool				isVisible = false;
	
	public float			listRefreshDelay = 0.1f;
	
	public Action			OnCloseEvent;
	
	public bool 			desactivateOnClose = true;
	
	protected static ChatPanel chatPanel = null;
	
    /// <summary>
    /// Keyed by GameObject name; only the first object registered under a name is kept.
    /// </summary>
    private static Dictionary<string, GameObject> popups = new Dictionary<string, GameObject>();
	
	public static void OnLevelLoaded()
	{
		popups.Clear();
	}
	
    /// <summary>
    /// Returns null for an unregistered name, and re-activates a registered popup that is inactive
    /// before returning it.
    /// </summary>
    public static GameObject GetPopup(string name)
    {
	    if (popups.ContainsKey(name))
	    {
			if(!popups[name].activeSelf)
				popups[name].SetActive(true);
	        return popups[name];
	    }
	
	    return null;
    }

    public static GameObject GetPopupWithoutActivation(string name)
    {
        if (popups.ContainsKey(name))
        {
            return popups[name];
        }

        return null;
    }
	
	public void Awake()
	{
		panel = GetComponent<UIPanel>();
		
		if (CloseButton != null)
		{
			UIButton btn = CloseButton.GetComponent<UIButton>();
			// Points the close button's invoke target at this popup.
			btn.scriptWithMethodToInvoke	= this;
		}
	}
	
	public void Start ()
	{
        // Registration runs before the optional self-deactivation below, so a popup that starts
        // hidden can still be found through GetPopup.
        if (!popups.ContainsKey(name))
        {
            popups.Add(name, gameObject);
        }

		if(desactivateOnClose)
			this.gameObject.SetActive(false);
	}

    private bool keyboardWasOpened = false;
    private int updateSinceKeyboardClose = 0;
    public void Update()
    {
        // The flag latches true while UIManager's keyboard exists and is cleared only at the end
        // of Update once the keyboard is gone.
        if (!keyboardWasOpened)
        {
            if(UIManager.instance.iKeyboard != null)
            {
                keyboardWasOpened = true;
                updateSinceKeyboardClose = 0;
            }
        }

        if (isVisible)
        {
            if (Application.loadedLevel == 0 || !GameManager.GetPlayerData().IsInTutorial())
            {
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    // An Escape press while the keyboard is open, or in the frame it has just
                    // closed, is ignored; this early return also skips the reset at the end of
                    // Update, so the flag clears in a later frame.
                    if (keyboardWasOpened)
                    {
                        return;
                    }

                    Debug.Log("Closing popup because of BackButton : " + gameObject.transform.name);
                    // The lookup does not activate the donate panel, so checking it has no side
                    // effect; the guild panel ignores Escape while the donate panel is visible.
                    if (gameObject.transform.name == "Guild Panel" && GetPopupWithoutActivation("DonateToGuildPanel").GetComponent<DonateToGuildPanelBehaviour>().isVisible)
                    {
                        return;
                    }
                    else if (gameObject.transform.name == "Attack Panel")
                    {
                        gameObject.GetComponent<AttackPanelPopupBehaviour>().CloseWithBackButton();
                    }
                    else if (gameObject.transform.name == "Authentication Choice Panel")
                    {
                        gameObject.GetComponent<AuthenticationChoicePopupBehaviour>().CloseWithBackButton();
                    }
                    else if (gameObject.transform.name == "Player Details Panel")
                    {
                        gameObject.GetComponent<PlayerDetailsPopupBehaviour>().CloseWithBackButton();
                    }
                    else if (gameObject.transform.name == "DonateToGuildPanel")
                    {
                        gameObject.GetComponent<DonateToGuildPanelBehaviour>().CloseWithBackButton();
                    }
                    else if (gameObject.transform.name == "Social Platform Panel")
                    {
                        // This panel never closes on Escape.
                        return;
                    }
                    else
                    {
                        Close();
                    }
                }
            }
        }

        if (UIManager.instance.iKeyboard == null)
        {
            keyboardWasOpened = false;
        }
    }

	public virtual void Close()
	{
        // Unity's overloaded comparison makes this true once the component is destroyed.
        if (this == null)
        {
            return;
        }
        MapManager.FadeBlackBackground(-1f, 0.6f, 0.2f, -1.0f, -1.0f, 0, false, string.Empty);
        
		SoundManager.Instance.PlaySound(77);

		GameManager.Instance.notificationManager.SetPanelOffScreen(gameObject);
			
		if (panel != null)
			panel.Dismiss();

		SwitchBlackBackgrounLayerIfNeeded(false);

		isVisible = false;
		// Deactivation is deferred to the coroutine so the dismiss transition can run first.
		if (desactivateOnClose)
			this.StartSecureCoroutine(SetInactiveAfterTransitionIsFinished(), null);
		
		AndroidNativeNotivication.HideAndroidNavigations();
		
		if(OnCloseEvent != null)
		{
			OnCloseEvent();
			// Cleared after one call, so each assigned callback fires once.
			OnCloseEvent = null;
		}
	}

	public bool	IsTransitioning
	{
		get	{ return panel != null && panel.IsTransitioning; }
	}
	
	/// <summary>
	/// Waits at least one fixed-update step, then keeps waiting until the panel stops
	/// transitioning, the panel is missing, or about 10 seconds of accumulated time have passed.
	/// </summary>
	private IEnumerator	SetInactiveAfterTransitionIsFinished()
	{
		UIPanel uiPanel = GetComponent<UIPanel>();
		
		float time = 0.0f;
		do
		{
			yield return new WaitForFixedUpdate();
			time += Time.deltaTime;
		}
		while (time < 10.0f && uiPanel != null && uiPanel.IsTransitioning);

		// Skips deactivation if the popup was destroyed while waiting.
		if (this != null && gameObject != null)
			gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Like Close but without the background fade, and it deactivates at once instead of waiting
	/// for the transition.
	/// </summary>
	public void CloseWithoutFading()
	{
		SoundManager.Instance.PlaySound(77);
		if (panel != null)
			panel.Dismiss();

        GameManager.Instance.notificationManager.SetPanelOffScreen(gameObject);
			
		SwitchBlackBackgrounLayerIfNeeded(false);
			
		isVisible = false;
		if (desactivateOnClose)
			gameObject.SetActive(false);
		
		AndroidNativeNotivication.HideAndroidNavigations();
		
		if(OnCloseEvent != null)
		{
			OnCloseEvent();
			OnCloseEvent = null;
		}
	}
	
	public virtual void Display()
	{
        // Without a UIPanel nothing is shown and isVisible stays false.
        if (panel == null)
            return;

		if (!gameObject.activeSelf)
			gameObject.SetActive(true);
		
        SoundManager.Instance.PlaySound(84);
		
		panel.BringIn();
		
		if(GameManager.Instance.notificationManager != null)
			GameManager.Instance.notificationManager.SetPanelOnScreen(gameObject);
		
		SwitchBlackBackgrounLayerIfNeeded(true);
		
		isVisible = true;
		
        MapManager.FadeBlackBackground(-1f, 0.6f, 0.2f, -1.7f, -1.0f, 1, true, string.Empty);

        // Hides the chat if it is visible when a popup opens.
        ChatPanel chatPanel = GetChatPanel();
        if (chatPanel != null)
        {
            if (chatPanel.IsChatVisible())
                chatPanel.Hide();
        }
		
		AndroidNativeNotivication.HideAndroidNavigations();
	}
	
	/// <summary>
	/// Like Display but without the background fade or chat hiding, and it does not null-check the
	/// notification manager.
	/// </summary>
	public void DisplayWithoutAppearing()
	{ 
		if (panel == null)
			return;
		
		if (!gameObject.activeSelf)
			gameObject.SetActive(true);

        SoundManager.Instance.PlaySound(84);
		
		panel.BringIn();
		
        GameManager.Instance.notificationManager.SetPanelOnScreen(gameObject);
		
		SwitchBlackBackgrounLayerIfNeeded(true);
			
		isVisible = true;
		
		AndroidNativeNotivication.HideAndroidNavigations();
	}

    /// <summary>
    /// The static cache is shared by all popups; the lookup is retried on every call until a chat
    /// panel is found.
    /// </summary>
    public static ChatPanel GetChatPanel()
    {
        if (chatPanel == null)
        {
            ChatPanel panel = ChatPanel.FindChatPanel();
            if (panel != null)
            {
                chatPanel = panel;
            }
        }
        return chatPanel;
    }

    /// <summary>
    /// Popups are allowed unless the feature is enabled for the player's A/B group.
    /// </summary>
    public static bool CanShowPopup()
    {
		return (Feature.ShowNoPopups.IsEnabled(GameManager.GetPlayerData().AbGroup) == false);
    }
	
    public static bool CanShowSalesPopup()
    {
		return (Feature.ShowNoSalesPopups.IsEnabled(GameManager.GetPlayerData().AbGroup) == false);
    }

	
	/// <summary>
	/// Applies only to popups on the Top layer: showing moves the BlackBackground object and its
	/// children to Top, and hiding moves them to GUI Chat.
	/// </summary>
	private void SwitchBlackBackgrounLayerIfNeeded(bool show)
	{
		if (this.gameObject.layer == LayerMask.NameToLayer("Top"))
		{
			FadingSprite fs = GameObject.Find("BlackBackground").GetComponent<FadingSprite>();
			
			ChangeLayer(fs.gameObject, (show==false) ? LayerMask.NameToLayer("GUI Chat") : LayerMask.NameToLayer("Top"));
		}
	}
	
    /// <summary>
    /// Recurses depth-first so every descendant gets the same layer.
    /// </summary>
    private void ChangeLayer(GameObject obj, int layer)
    {
		obj.layer = layer;

		for (int i = 0; i < obj.transform.childCount; i++)
        {
            ChangeLayer(obj.transform.GetChild(i).gameObject, layer);
        }
    }

    /// <summary>
    /// Lowers the music, plays a sound, waits two seconds, then raises the music again; it must be
    /// run as a coroutine.
    /// </summary>
    public IEnumerator PlayBigRewardMusicSequence()
    {
        SoundManager.Instance.FadeMusic(0.2f, 0.2f);
        SoundManager.Instance.PlaySound(102);
        yield return new WaitForSeconds(2.0f);
        SoundManager.Instance.FadeMusic(0.5f, 0.2f);
    }

    void OnDisable()
    {
    }
}
