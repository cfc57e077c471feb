/*
 * Drives a special-event popup that shows a battle event's tiers, gem rewards, progress bar and
 * countdown. On Start it uses the cached event data or polls until player data exists and then
 * requests it over the network. The response handler picks the first battle event, resets the
 * battle count when the event changes, fills the popup through SetPopup and caches the event.
 * Display, Update and Close share endOfOfferInMillis, isPanelVisible and backToWarPanel: Update
 * runs the countdown only while visible and closes the popup once the end time has passed.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class SpecialEventPopupBehaviour : GenericPopupBehaviour
{
	private const float DEFAULT_SCALE = 0.46f;
	private const float LOWER_SCALE = 0.4f;
	public SpriteText eventTitle;
	public SpriteText timeText;
	public SpriteText victoriesText;
	
	public UIProgressBar progressBar;
	public PackedSprite[] tiers;
	public SpriteText[] tiersGemsText;
	
	public GameObject noSpecialEventLabel;
	
	/// <summary>
	/// Set by DisplayAndBackToWarPanel; makes Close go to attack mode through Fight instead of a
	/// plain close.
	/// </summary>
	private bool backToWarPanel;
	
	/// <summary>
	/// Switched on when a battle event is found and off otherwise; noSpecialEventLabel always takes
	/// the opposite state.
	/// </summary>
	public List<GameObject> hideIfNoEvent;
	private long endOfOfferInMillis;
	
	/// <summary>
	/// Gates the countdown in Update, so the time text and expiry check run only while the popup is
	/// shown.
	/// </summary>
	private bool isPanelVisible;
	
	
	public bool IsRequestCompleted
	{
		get
		{
			// Also returns false after the cache is cleared, which happens on expiry or when no
			// battle event is found.
			return GameManager.Instance.CachedEventData != null;
		}
	}
	
	public long EndOfOfferInMillis
	{
		get
		{
			return endOfOfferInMillis;
		}
	}

	void Awake()
	{
		desactivateOnClose = false;
		base.Awake();
	}
	
	void Start() 
	{
		base.Start();
		
		if (GameManager.Instance.CachedEventData == null)
		{
			// The coroutine only issues the request; the cache fills later in the handler, so the
			// check below still sees null in that case.
			MonoBehaviorExt.StartSecureCoroutine(this, GetSpecialEventData());
		}
		
		if (GameManager.Instance.CachedEventData != null)
		{
			SetPopup(GameManager.Instance.CachedEventData, false);
		}
		
		isPanelVisible = false;
	}
	
	IEnumerator GetSpecialEventData() 
	{
		// Polls every three seconds because the handler and SetPopup read PlayerData.
		while(GameManager.Instance.PlayerData == null)
		{
			yield return new WaitForSeconds(3);
		}
		
		GameManager.Instance.GetNetworkManager().GetSpecialEventData(new OnSpecialEventRequestCompleteHandler(this.OnSpecialEventDataRequestCompleteHandler));
	}
	
	public void Display()
	{
		if(Device.IsWidescreen())
		{
			transform.localScale = new Vector3(DEFAULT_SCALE, DEFAULT_SCALE, 1f);
		}
		else
		{
			transform.localScale = new Vector3(LOWER_SCALE, LOWER_SCALE, 1f);
		}
		backToWarPanel = false;
		
		// Integer division truncates toward zero, so from 1 to 999 ms past the end gives 0 and
		// counts as still running.
		int secondsToEvenEnd = (int)((endOfOfferInMillis - GameManager.GetTimeNowInMiliseconds()) / 1000);
		if (secondsToEvenEnd < 0)
		{
			Close();
			GameObject.Find("Attack Panel").GetComponent<AttackPanelPopupBehaviour>().EnableSpecialEventButton(false);
		}
		else
		{
			isPanelVisible = true;
			// Called directly so the time text is filled before the popup first appears.
			Update();
		
			PlayerPrefs.SetInt("SawEvent" + GameManager.Instance.currentEventId, 1);
		
			transform.FindChild("PopupLeftMenuPrefab").GetComponent<PopupLeftMenuBehaviour>().ShowStamps();
			base.Display();
			if (GameManager.Instance.PlayerData.gemsToAnimateOnStart > 0)
			{
				MonoBehaviorExt.StartSecureCoroutine(this, ShowGemsAnimation());
			}
			if (GameManager.Instance.CachedEventData != null && noSpecialEventLabel != null)
			{
				noSpecialEventLabel.SetActive(false);
			}
		}
	}
	
	public void DisplayAndBackToWarPanel()
	{
		this.Display();
		// Set after Display because Display resets the flag to false. If the event has already
		// ended, Display closes before the flag is set.
		this.backToWarPanel = true;
	}
	
	/// <summary>
	/// Hides the base Close rather than overriding it, so a call through a GenericPopupBehaviour
	/// reference skips this check.
	/// </summary>
	public new void Close()
	{
		if (this.backToWarPanel)
		{
			this.Fight();
		}
		else
		{
			isPanelVisible = false;
			base.Close();
		}
	}
	
	public void OnSpecialEventDataRequestCompleteHandler(SpecialEventRequest req)
	{
		if (req.Result == Request.ResultType.Success)
		{
			EventData[] events = EventData.SpecialEventDataFromString(req.ServerResponse);
			EventData eventData = events == null ? null : System.Array.Find(events, e => e != null && e.IsBattleEvent());
			if (eventData != null && GameManager.Instance.PlayerData != null)
			{
				SetCurrentEvent(true);
				// A different end timestamp means a new event, so the stored battle count starts
				// again from zero.
				if (GameManager.Instance.PlayerData.currentEventIDTimestamp != eventData.endTimestamp)
				{
					GameManager.Instance.PlayerData.currentEventIDTimestamp = eventData.endTimestamp;
					GameManager.Instance.PlayerData.numOfBattlesInSpecialEvent.Set(0);
				}
				SetPopup(eventData, false);
				GameManager.Instance.CachedEventData = eventData;
				
				if (Application.loadedLevel == 1 && ImportantGameObjectHolder.editUIManager != null)
				{
					ImportantGameObjectHolder.editUIManager.Invoke("UpdateNotificationStamp", 0.5f);
				}
			}
			else
			{
				if (GameManager.Instance.PlayerData != null)
				{
					SetCurrentEvent(false);
					GameManager.Instance.PlayerData.numOfBattlesInSpecialEvent.Set(0);
					GameManager.Instance.CachedEventData = null;
				}
			}
		}
	}
	
	private void SetPopup(EventData eventData, bool displayWhenFinished)
	{
		GameManager.Instance.currentEventId = eventData.endTimestamp.ToString() + "#" + eventData.type.ToString();
		victoriesText.SetText("{Special_event_Victories}", "$amount", GameManager.Instance.PlayerData.numOfBattlesInSpecialEvent.Get().ToString());
		bool completedTier = true;
		eventTitle.Text = "{Event_Popup_Text_" + (int)eventData.type + "}";
		// A null tier sprite stops the method here, so the progress bar, end time and attack-panel
		// button are left unset. The first tier the player has not yet reached stays opaque; every
		// tier after it is faded to alpha 0.47.
		for (int index = 0; index < eventData.tiers.Count; index++)
		{
			if (tiers[index] == null)
			{
				return;
			}
			tiersGemsText[index].gameObject.SetActive(true);
			SpriteText battlesText = tiers[index].transform.FindChild("tierText1").GetComponent<SpriteText>();
			SpriteText gemsText = tiersGemsText[index];
			battlesText.Text = eventData.tiers[index].battleNum.Get().ToString();
			gemsText.Text = eventData.tiers[index].gemsNum.Get() + " [#ffffff]" + SOLNOZO.Model.WorldStats.GetCurrencyCharacter(SOLNOZO.Model.ShopStats.Currency.Gems);
			
			if (GameManager.Instance.PlayerData.numOfBattlesInSpecialEvent.Get() < eventData.tiers[index].battleNum.Get() && completedTier != false)
			{
				completedTier = false;
			}
			else if (completedTier == false)
			{
				battlesText.Color = new Color(battlesText.Color.r, battlesText.Color.g, battlesText.Color.b, 0.47f);
				gemsText.Color = new Color(gemsText.Color.r, gemsText.Color.g, gemsText.Color.b, 0.47f);
			}
		}

		// The bar has three segments: 0 to 0.55 up to tier 0, 0.55 to 0.77 up to tier 1, and 0.77
		// to 1 up to tier 2. With tiers 5, 10 and 20 and 7 battles, (7-5)/(10-5) = 0.4, and 0.4 ×
		// 0.22 + 0.55 = 0.638. Tiers 0, 1 and 2 are read directly, so at least three are needed.
		float value = 0.0f;

		if (eventData.tiers[0].battleNum.Get() >= GameManager.Instance.PlayerData.numOfBattlesInSpecialEvent.Get())
		{
			value = GameManager.Instance.PlayerData.numOfBattlesInSpecialEvent.Get() / (float)eventData.tiers[0].battleNum.Get();
			value = Mathf.Lerp(0, 0.55f, value);
			// A reached tier's gem text stays visible while gems are pending, so ShowGemsAnimation
			// can hide it and start the animation from its position.
			if ((GameManager.Instance.PlayerData.gemsToAnimateOnStart == 0) && (eventData.tiers[0].battleNum.Get() == GameManager.Instance.PlayerData.numOfBattlesInSpecialEvent.Get()))
			{
				tiersGemsText[0].gameObject.SetActive(false);
			}
		}
		else if (eventData.tiers[1].battleNum.Get() >= GameManager.Instance.PlayerData.numOfBattlesInSpecialEvent.Get())
		{
			value = (float)(GameManager.Instance.PlayerData.numOfBattlesInSpecialEvent.Get() - eventData.tiers[0].battleNum.Get()) / (eventData.tiers[1].battleNum.Get() - eventData.tiers[0].battleNum.Get());
			value = Mathf.Lerp(0, 0.22f, value) + 0.55f;
			tiersGemsText[0].gameObject.SetActive(false);
			if ((GameManager.Instance.PlayerData.gemsToAnimateOnStart == 0) && (eventData.tiers[1].battleNum.Get() == GameManager.Instance.PlayerData.numOfBattlesInSpecialEvent.Get()))
			{
				tiersGemsText[1].gameObject.SetActive(false);
			}
		}
		else
		{
			value = (float)(GameManager.Instance.PlayerData.numOfBattlesInSpecialEvent.Get() - eventData.tiers[1].battleNum.Get()) / (eventData.tiers[2].battleNum.Get() - eventData.tiers[1].battleNum.Get());
			// Mathf.Lerp clamps its fraction, so 25 battles against tiers of 10 and 20 gives
			// (25-10)/10 = 1.5, which fills the bar to exactly 1.
			value = Mathf.Lerp(0, 0.23f, value) + 0.77f;
			tiersGemsText[0].gameObject.SetActive(false);
			tiersGemsText[1].gameObject.SetActive(false);
			
			if (eventData.tiers[2].battleNum.Get() < GameManager.Instance.PlayerData.numOfBattlesInSpecialEvent.Get()) //non need to keep second guy just finished
			{
				tiersGemsText[2].gameObject.SetActive(false);
			}
		}

		progressBar.Value = value;
		// Converts the end timestamp's ticks to milliseconds, the same unit Display and Update
		// compare against.
		endOfOfferInMillis = eventData.endTimestamp.Ticks / System.TimeSpan.TicksPerMillisecond;
		GameObject.Find("Attack Panel").GetComponent<AttackPanelPopupBehaviour>().endEventInMillis = eventData.endTimestamp.Ticks / System.TimeSpan.TicksPerMillisecond;
		GameObject.Find("Attack Panel").GetComponent<AttackPanelPopupBehaviour>().EnableSpecialEventButton(true);
		
		int secondsToEvenEnd = (int)((endOfOfferInMillis - GameManager.GetTimeNowInMiliseconds()) / 1000);
		if (GameManager.Instance.PlayerData != null
			&& !GameManager.Instance.PlayerData.IsInTutorial() && !GameManager.Instance.isPlayedInAdminTool && secondsToEvenEnd > 0)
		{
			// Both calls in this class pass false, so in practice the popup is queued only when
			// gems are waiting to be animated.
			if (displayWhenFinished)
			{
				GameManager.Instance.notificationManager.RegisterInQueue(new OnSceenIsEmpty(this.Display));
			}
			else
			{
				if (GameManager.Instance.PlayerData.gemsToAnimateOnStart > 0)
				{
					GameManager.Instance.notificationManager.RegisterInQueue(new OnSceenIsEmpty(this.Display));
				}
			}
		}
		
		if (secondsToEvenEnd < 0)
		{
			GameManager.Instance.CachedEventData = null;
		}
	}
	
	private void SetCurrentEvent(bool active)
	{
		for (int i = 0; i < this.hideIfNoEvent.Count; i++)
		{
			if (this.hideIfNoEvent[i] != null)
			{
				this.hideIfNoEvent[i].SetActive(active);
			}
		}
		
		if (noSpecialEventLabel != null)
		{
			noSpecialEventLabel.SetActive(!active);
		}
	}
	
	void Update() 
	{
		if (this.isPanelVisible)
		{
			int secondsToEvenEnd = (int)((endOfOfferInMillis - GameManager.GetTimeNowInMiliseconds()) / 1000);
			if (secondsToEvenEnd < 0)
			{
				// Close may take the Fight path when the popup was opened with
				// DisplayAndBackToWarPanel.
				this.Close();
				GameManager.Instance.CachedEventData = null;
			}
			else
			{
				timeText.SetText("{(time)_left}", "$time", SOLNOZO.Model.WorldStats.ConvertSecondsToStringDHM(secondsToEvenEnd));
			}
		}
		
		base.Update();
	}
	
	public void Fight()
	{
		this.isPanelVisible = false;
		// Calls base.Close directly because the class's own Close calls Fight when backToWarPanel
		// is set and would loop.
		base.Close();
		ImportantGameObjectHolder.editMapManager.GoToAttackMode();
	}
	
	private IEnumerator ShowGemsAnimation()
	{
		// Waits a second before picking the tier to animate from.
		yield return new WaitForSeconds(1.0f);
		
		if (GameManager.Instance.CachedEventData != null)
		{
			EventData eventData = GameManager.Instance.CachedEventData;
			Vector3 tierPos;
			// Picks the highest tier the player has reached and falls back to tier 0 when none is
			// reached, then hides that tier's gem text.
			if (eventData.tiers[2].battleNum.Get() <= GameManager.Instance.PlayerData.numOfBattlesInSpecialEvent.Get())
			{
				tiersGemsText[2].gameObject.SetActive(false);
				tierPos = tiersGemsText[2].transform.position;
			}
			else if (eventData.tiers[1].battleNum.Get() <= GameManager.Instance.PlayerData.numOfBattlesInSpecialEvent.Get())
			{
				tiersGemsText[1].gameObject.SetActive(false);
				tierPos = tiersGemsText[1].transform.position;
			}
			else
			{
				tiersGemsText[0].gameObject.SetActive(false);
				tierPos = tiersGemsText[0].transform.position;
			}
			
			EditMapManager editMapManager = ImportantGameObjectHolder.editMapManager;
			// The position is made relative to the map manager, and z is moved by -2 for the
			// animation.
			tierPos -= editMapManager.transform.position;
			GameObject gemTreeAnim = editMapManager.AddGemAnimation(new Vector3(tierPos.x, tierPos.y, tierPos.z - 2), "GUI");
			gemTreeAnim.GetComponent<GemTreeAnimationBehaviour>().DisplayForEvent(GameManager.Instance.PlayerData.gemsToAnimateOnStart, 1);
			editMapManager.GetUIManager().addGemTreeAnimation(1, gemTreeAnim.GetComponent<GemTreeAnimationBehaviour>());
			// Cleared here so the animation runs once and the later SetPopup and Display checks
			// treat no gems as pending.
			GameManager.Instance.PlayerData.gemsToAnimateOnStart = 0;
		}
	}
}
