/*
 * Lists guilds near the player's crown count, one page at a time, or finds them by name. Every
 * result, whether fresh or replayed, goes through OnGuildDataRequestCompleteHandler. That handler
 * reuses list items through a cache stack and appends a "more" item after a full page. The page
 * field steers it: -1 marks name-search results, 0 a fresh first page, and higher values pages
 * appended below the earlier ones. Guild icons arrive later as downloaded holders that replace
 * each item's placeholder sprite.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using SOLNOZO.Network;
using SOLNOZO.Model;

public class GuildSearchPanelPopupBehaviour : GenericPopupBehaviour
{
	public UIScrollList selectableList;
	public UITextField SearchInputField;
	public UIButton CreateGuildButton;
	public UIButton SearchGuildButton;
	public UIButton CancelSearchButton;
	public GameObject ListItemPrefab;
	public GameObject MoreGuildsItemPrefab;
	public GameObject loadingMessage;
	public UIButton PrivateGuildFilterButton;
	public SpriteText PrivateGuildDescText;
	
	/// <summary>
	/// Set by Display and Close, and cleared in PanelTransitionEnd. While it is true, Update fits
	/// both cameras every frame during the panel transition.
	/// </summary>
	bool AdaptCameras = false;
	/// <summary>
	/// Maps a list position to an emblem id. FillInItem writes it, and the icon download callback
	/// reads it, since the holder arrives later.
	/// </summary>
	Dictionary<int, int> icons = new Dictionary<int, int>();
	/// <summary>
	/// Guild items removed from the list wait here for reuse instead of being destroyed. The more
	/// button is never pushed.
	/// </summary>
	Stack<GameObject> listItemsCache = new Stack<GameObject>();
	Vector3 defaultPos = new Vector3(-50, 0, -1);	
	private bool FilterShowAlsoPrivateGuilds;
	/// <summary>
	/// The crown value sent with page requests, rounded down to hundreds and never below 100.
	/// </summary>
	private int playersCrowns;
	/// <summary>
	/// Created once, then re-added at the end of the list after every full page.
	/// </summary>
	private GameObject moreButton;
	/// <summary>
	/// The last successful result. It is replayed when the panel is shown again, in place of a new
	/// network load.
	/// </summary>
	private GuildDataRequest lastRequest;
	private int page;
	/// <summary>
	/// Page size. A result with exactly this many guilds is taken to mean more pages may follow.
	/// </summary>
	private int EntriesOnPage = 20;
	
	public void Start()
	{
		// The list stays hidden until the first results arrive.
		selectableList.gameObject.SetActive(false);
		selectableList.repositionOnEnable = false;
		
		CreateGuildButton.AddValueChangedDelegate(OnCreateGuildButton);
		SearchGuildButton.AddValueChangedDelegate(OnSearchGuildButton);
		CancelSearchButton.AddValueChangedDelegate(OnCancelSearchButton);
		PrivateGuildFilterButton.SetValueChangedDelegate(OnPrivateGuildButton);

		
		
		SearchInputField.SetValidationDelegate(OnTextChanged);
		SearchInputField.hideInput = true;
		SearchInputField.showCaretOnMobile = true;
		SearchInputField.multiline = false;

		// Outside the editor, a commit on the field also starts a search. Update's Return-key
		// check runs everywhere.
		if(!Application.isEditor)
		{
			SearchInputField.AddCommitDelegate(GuidSearchCommitDelegate);
		}

		// Set selected sign on private filter
		PrivateGuildFilterButton.transform.FindChild("Select").gameObject.SetActive(FilterShowAlsoPrivateGuilds);
		
		base.Start();
	}
	
	/// <summary>
	/// When an earlier result exists, only the old-state display runs.
	/// </summary>
	public new void Display()
	{
		if(lastRequest != null)
		{
			DisplayWithOldState();
			return;
		}
		if(!GameManager.Instance.notificationManager.IsScreenEmpty())
			return;
		// Integer division rounds down to hundreds. For example, 1234 crowns gives 1200, and 57
		// gives 0, which is then raised to 100.
		playersCrowns = (GameManager.Instance.PlayerData.GetCrowns() / 100) * 100;
		
		CancelSearchButton.gameObject.SetActive(false);
		SearchInputField.Text = "";

		if(playersCrowns < 100)
		{
			playersCrowns = 100;
		}

		loadingMessage.SetActive(true);
		selectableList.gameObject.SetActive(false);
		
		AdaptCameras = true;
		// The temporary delegate calls PanelTransitionEnd once this show transition finishes. That
		// call loads page 0 or replays lastRequest.
		GetComponent<UIPanel>().AddTempTransitionDelegate(PanelTransitionEnd);
		
		base.Display();
	}

	public void DisplayWithOldState()
	{
		if(!GameManager.Instance.notificationManager.IsScreenEmpty())
			return;
		GetComponent<UIPanel>().AddTempTransitionDelegate(PanelTransitionEnd);
		base.Display();
	}
	
	/// <summary>
	/// Unsubscribes the keyboard handlers before hiding the keyboard, so a later ShowCustomKeyboard
	/// does not add them twice.
	/// </summary>
	public override void Close()
	{
		AdaptCameras = true;
		GetComponent<UIPanel>().AddTempTransitionDelegate(PanelTransitionEnd);
		selectableList.gameObject.SetActive(false);
		base.Close();
		CustomKeyboardWillHide();
		CustomKeyboard.HideKeyboard();
	}
	
	public void Update()
	{
		if(AdaptCameras)
		{
			Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), selectableList);
			Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List2), SearchInputField.transform.position + SearchInputField.offset,
			                                     new Vector3(SearchInputField.width * SearchInputField.transform.lossyScale.x, 
		            SearchInputField.height * SearchInputField.transform.lossyScale.y, 0));
		}
		// Return starts a search only with at least three characters, the same minimum
		// OnSearchGuildButton checks.
		if(Input.GetKeyDown(KeyCode.Return) && SearchInputField.Text.Length > 2)
		{
			OnSearchGuildButton(SearchGuildButton);
		}
		base.Update();
		
	}
	
	/// <summary>
	/// The offset is the page times the page size. For example, page 2 asks for 20 guilds starting
	/// at 40.
	/// </summary>
	private void LoadPage(int page)
	{
		// With the filter off, the server is asked to hide private guilds or show only joinable
		// ones.
		GuildDataRequest.PrivateGuildsFilter privateFilter = (FilterShowAlsoPrivateGuilds) ? GuildDataRequest.PrivateGuildsFilter.All : GuildDataRequest.PrivateGuildsFilter.NotPrivate;
		this.page = page;
		GameManager.Instance.GetNetworkManager().GetGuildList(page * EntriesOnPage, EntriesOnPage, playersCrowns, privateFilter, OnGuildDataRequestCompleteHandler);
	}
	
	/// <summary>
	/// Runs at the end of both show and close transitions. Both fit the cameras, but only the
	/// BringInForward show transition loads data.
	/// </summary>
	public void PanelTransitionEnd(UIPanelBase panel, EZTransition transition)
	{
		AdaptCameras = false;
		Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), selectableList);
		Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List2), SearchInputField.transform.position + SearchInputField.offset,
		                                     new Vector3(SearchInputField.width * SearchInputField.transform.lossyScale.x, 
		            SearchInputField.height * SearchInputField.transform.lossyScale.y, 0));

		// When show
		if(transition == panel.GetTransition(UIPanelManager.SHOW_MODE.BringInForward))
		{
			// If there is last request
			if(lastRequest != null)
			{
				if(page > 0)
				{
					loadingMessage.SetActive(false);
					selectableList.gameObject.SetActive(true);
				}
				else
					OnGuildDataRequestCompleteHandler(lastRequest);
			}
			else
			{
				LoadPage(0);
			}
		}
	}
	
	public void OnCreateGuildButton(IUIObject obj)
	{
		Close();
		GameObject panel = GetPopup("Create Guild Panel");
		CreateGuildPanelPopupBehaviour panelScript = panel.GetComponent<CreateGuildPanelPopupBehaviour>();
		panelScript.Display();
	}
	
	public void OnSearchGuildButton(IUIObject obj)
	{
		// Setting -1 before the request makes the handler rebuild the list from the top and skip
		// the more item, since search results are not paged.
		if(SearchInputField.Text.Length > 2)
		{
			page = -1;
			GuildDataRequest.PrivateGuildsFilter privateFilter = (FilterShowAlsoPrivateGuilds) ? GuildDataRequest.PrivateGuildsFilter.All : GuildDataRequest.PrivateGuildsFilter.NotPrivate;
			GameManager.Instance.GetNetworkManager().FindGuild(SearchInputField.Text, privateFilter, OnGuildDataRequestCompleteHandler);
			
			// The button stays disabled until OnGuildDataRequestCompleteHandler runs and enables
			// it again on either outcome.
			SearchGuildButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
			SearchGuildButton.SetColor(Color.gray);
			
			CancelSearchButton.gameObject.SetActive(true);
		}
		else
		{
			GameObject.Find("Notification").GetComponent<NotificationPanel>().AddText("{guild_search_at_least_3_chars}", null);
		}

		// The custom keyboard is cleared and hidden in both branches, even when the text was too
		// short.
		CustomKeyboard.SetText(string.Empty);
		CustomKeyboard.HideKeyboard();
	}
	
	public void OnCancelSearchButton(IUIObject obj)
	{
		SearchInputField.Text = "";
		LoadPage(0);
		CancelSearchButton.gameObject.SetActive(false);

		CustomKeyboard.SetText(string.Empty);
		CustomKeyboard.HideKeyboard();
	}

	/// <summary>
	/// Toggling the filter reruns the current query: a name search when text is present, otherwise
	/// page 0.
	/// </summary>
	public void OnPrivateGuildButton(IUIObject obj)
	{
		FilterShowAlsoPrivateGuilds = !FilterShowAlsoPrivateGuilds;

		PrivateGuildFilterButton.transform.FindChild("Select").gameObject.SetActive(FilterShowAlsoPrivateGuilds);

		if(SearchInputField.Text != string.Empty)
		{
			OnSearchGuildButton(obj);
		}
		else
		{
			LoadPage(0);
		}
	}
	
	public void OnDetailsButton (IUIObject obj)
	{
		Close();
		// The Data on the details button is the Guild that FillInItem stored on it.
		DisplayGuildDetails((((UIButton)(obj.gameObject.GetComponent<UIButton>())).Data as Guild).Id);
	}

	public void DisplayGuildDetails(int guildId)
	{
		GameObject panel = GetPopupWithoutActivation("Guild Join Panel");
		GuildJoinPanelPopupBehaviour panelScript = panel.GetComponent<GuildJoinPanelPopupBehaviour>();
		panelScript.Display(guildId, GuildJoinPanelPopupBehaviour.From.GuildSearch);
	}
	
	public void OnButtonMoreGuilds(IUIObject obj)
	{
		LoadPage(page+1);
	}
	
	/// <summary>
	/// Fills the list from a result. Page -1 or 0 rewrites the list in place, and a higher page
	/// appends below it.
	/// </summary>
	public void OnGuildDataRequestCompleteHandler(GuildDataRequest req)
	{
		if(req.Result == Request.ResultType.Success)
		{
			loadingMessage.SetActive(false);
			selectableList.gameObject.SetActive(true);

			// An appended page follows a full page, so the last item is the more button. It is
			// removed here without being cached, then re-added at the bottom if this page is full
			// too.
			if(page > 0 && selectableList.Count > 0)
			{
				selectableList.RemoveItem(selectableList.Count-1, false);
			}

			if(page <= 0) // If search or refresh
			{
				// Items already in the list are refilled in place at their own positions.
				for(int i = 0; i < req.GuildList.Count && i < selectableList.Count; i++)
				{
					// Fill in already having listitems
					var g = req.GuildList[i];
					var listItem = selectableList.GetItem(i).gameObject;
					FillInItem(g, listItem, i);
					RefreshIcon(g, listItem.transform);
				}
				
				if(req.GuildList.Count > selectableList.Count)
				{
					// Add more items to selectable list
					for(int i = selectableList.Count; i < req.GuildList.Count; i++)
					{
						GameObject listItem;
						// The cache is used before making new items, so repeated searches do not
						// keep instantiating the prefab.
						if(listItemsCache.Count > 0)
						{
							listItem = listItemsCache.Pop();	
						}
						else
						{
							listItem = GameObject.Instantiate(ListItemPrefab) as GameObject;
						}
						FillInItem(req.GuildList[i], listItem, i);
						selectableList.AddItem(listItem);
						
						Transform newPrefabTransform = listItem.transform;
						
						newPrefabTransform.localPosition = defaultPos;
	
						RefreshIcon(req.GuildList[i], newPrefabTransform);
					}
				}
				else if(selectableList.Count > req.GuildList.Count)
				{
					// Remove items from end of selectable list
					while(selectableList.Count > req.GuildList.Count)
					{
						int index = selectableList.Count-1;
						GameObject listItem = selectableList.GetItem(index).gameObject;
						if(listItem != moreButton)
							listItemsCache.Push(listItem);
						selectableList.RemoveItem(index, false);
					}
				}
			}
			else
			{
				for(int i = 0;i < req.GuildList.Count; i++)
				{
					GameObject listItem;
					if(listItemsCache.Count > 0)
					{
						listItem = listItemsCache.Pop();
						
					}
					else
					{
						listItem = GameObject.Instantiate( ListItemPrefab ) as GameObject;
					}
					// The index passed is the list count before adding, so the icons key matches
					// the item's final position.
					FillInItem(req.GuildList[i], listItem, selectableList.Count);
					selectableList.AddItem(listItem);
					
					Transform newPrefabTransform = listItem.transform;
					
					newPrefabTransform.localPosition = defaultPos;
					
					RefreshIcon(req.GuildList[i], newPrefabTransform);
				}
			}

			// If guild count equals entries on page and page is not last searched
			if(page >= 0 && req.GuildList.Count == EntriesOnPage)
			{
				// Add more button
				if(moreButton == null)
				{
					moreButton = GameObject.Instantiate(MoreGuildsItemPrefab) as GameObject;
					moreButton.transform.localPosition = new Vector3(-50, 0, -1);
					UIButton but = moreButton.transform.FindChild("ButtonMore").GetComponent<UIButton>();
					but.AddValueChangedDelegate(OnButtonMoreGuilds);
				}
				selectableList.AddItem(moreButton);
				moreButton.transform.localPosition = new Vector3(-50, 0, -1);
			}
			// Stored only on success, so a failed request leaves the earlier result to be
			// replayed.
			lastRequest = req;

		}
		else
		{
			loadingMessage.SetActive(false);
			selectableList.gameObject.SetActive(false);
			if(page > 0)
				page--;
			if(req.ErrorMessageState == GuildDataRequest.ErrorMessageType.TooManyRequests)
			{
				GameObject.Find("Notification").GetComponent<NotificationPanel>().AddText("{guild_search_too_many_req}", null);
			}
		}
		
		// Enabled again on both outcomes, undoing the disabled state set in OnSearchGuildButton.
		SearchGuildButton.SetControlState(UIButton.CONTROL_STATE.ACTIVE);
		SearchGuildButton.SetColor(Color.white);
	}

	private void	FillInItem(Guild item, GameObject listItem, int index)
	{
		Transform itemTransform = listItem.transform;
		itemTransform.FindChild("Name").GetComponent<SpriteText>().Text = item.Name;
		itemTransform.FindChild("Crowns").GetComponent<SpriteText>().Text = WorldStats.GetCurrencyCharacter(ShopStats.Currency.Crowns) + " " + item.Crowns;
		itemTransform.FindChild("Members").GetComponent<SpriteText>().Text = item.MembersCount + "/" + item.MaxMemberCount;
		
		UIButton but = itemTransform.FindChild("Details").GetComponent<UIButton>();
		but.SetValueChangedDelegate(OnDetailsButton);		
		but.Data = item;
		
		// The icon callback reads this later to set the frame on the downloaded holder.
		icons[index] = item.EmblemId;
		
		// Cached items may be inactive, so an item is activated when it is filled.
		if(! listItem.activeSelf)listItem.SetActive(true);		
	}

	private void RefreshIcon(Guild item, Transform itemTransform)
	{
		// The "Sprite" placeholder is still present until the icon callback replaces it. A reused
		// item that already holds a holder just gets its frame set directly.
		Transform ph = itemTransform.FindChild("Sprite");
		if(ph != null)
		{
			GameManager.Instance.resourceManager.RegisterSpriteToUpdate(ph.gameObject, "IconHolder", OnIconHolderDownloadedGuildSearch);
		}
		else
		{
			itemTransform.FindChild("IconHolder(Clone)/Icon").GetComponent<PackedSprite>().SetFrame(item.EmblemId);
		}
	}
	
	public void OnIconHolderDownloadedGuildSearch(GameObject placeholder, GameObject iconHolder)
	{
		// Does nothing when the panel is not visible. The loop stops at the first missing item.
		if(!isVisible || selectableList == null)
			return;
		for(int i=0; i<selectableList.Count; i++)
		{
			GameObject g = selectableList.GetItem(i).gameObject;
			
			if(g == null)
				return;
			
			Transform li = g.transform;			
			Transform ph = li.FindChild("Sprite");
			// Only the item whose placeholder matches gets the holder. The holder copies the
			// placeholder's local position and scale, and the placeholder is then destroyed.
			if(ph && ph.gameObject == placeholder)
			{
				GameObject iconInstance = GameObject.Instantiate(iconHolder) as GameObject;
				Transform iiTransform = iconInstance.transform;
				iiTransform.parent = li;
				g.GetComponent<UIListItemContainer>().AddChild(iconInstance);				
				var phTransform = placeholder.transform;
				iiTransform.localPosition = phTransform.localPosition;
				iiTransform.localScale = phTransform.localScale;
			
				// Fill in sprite if exists
				if(icons.ContainsKey(i)) iiTransform.FindChild("Icon").GetComponent<PackedSprite>().SetFrame(icons[i]);
				
				// Remove placeholder				
				phTransform.parent = null;
				g.GetComponent<UIListItemContainer>().RemoveChild(placeholder);
				GameObject.Destroy(placeholder);
				break;
			}
		}
	}

	/// <summary>
	/// Keeps only ASCII letters and digits, then cuts the text to 15 characters. For example, "ab-c
	/// d!" becomes "abcd". The insertion point is not changed.
	/// </summary>
	private string OnTextChanged(UITextField field, string text, ref int insertionPoint)
	{
		const string legalCharacters = "qwertyuiopasdfghjklzxcvbnmQWERTYUIOPASDFGHJKLZXCVBNM1234567890";
		
		for(int i=0; i<text.Length; i++)
		{
			if(legalCharacters.LastIndexOf(text[i]) == -1)
			{
				text = text.Remove(i, 1);
				// Stepping back keeps the index on the character that moved into the removed slot.
				i--;
			}
		}


		if(text.Length > 15)
		{
			text = text.Remove(15);
		}
		
		return text;
		
	}

	private void SearchInputFieldFocused(UITextField field)
	{
		if(!SearchInputField.IsHidden())
		{
			ShowCustomKeyboard();
		}
	}

	/// <summary>
	/// Each call adds the three handlers again. CustomKeyboardWillHide removes them, and Close
	/// calls it.
	/// </summary>
	private void ShowCustomKeyboard()
	{
		CustomKeyboard.ShowKeyboard(CustomKeyboard.ReturnKeyType.Search, SearchInputField.Content);
		CustomKeyboard.TextChangedHandler += CustomKeyboardTextChanged;
		CustomKeyboard.ReturnKeyPressedHandler += CustomKeyboardReturnKeyPressed;
		CustomKeyboard.KeyboardWillHideHandler += CustomKeyboardWillHide;

	}

	public void CustomKeyboardTextChanged(string text)
	{  
		SearchInputField.Text = text;
	}

	public void CustomKeyboardReturnKeyPressed()
	{
		// Trailing newline characters are trimmed before searching, and the search is skipped when
		// the field is hidden or empty.
		if(!SearchInputField.IsHidden() && SearchInputField.Content.Length > 0)
		{
			// remove new line from text if it exists
			SearchInputField.Text = SearchInputField.Text.ToString().TrimEnd(System.Environment.NewLine.ToCharArray());
			
			OnSearchGuildButton(null);
		}
	}

	public void CustomKeyboardWillHide()
	{
		CustomKeyboard.TextChangedHandler -= CustomKeyboardTextChanged;
		CustomKeyboard.ReturnKeyPressedHandler -= CustomKeyboardReturnKeyPressed;
		CustomKeyboard.KeyboardWillHideHandler -= CustomKeyboardWillHide;
	}

	/// <summary>
	/// Passes null, which OnSearchGuildButton ignores because it reads only the text field.
	/// </summary>
	void GuidSearchCommitDelegate (IKeyFocusable field)
	{
		OnSearchGuildButton (null);
	}
}
