/*
 * Shows a paged, searchable guild list in which each page or search result arrives through the
 * same request handler. The page field tells the handler what it got. A value of 0 rebuilds the
 * first page by reusing existing rows, -1 marks search results, and higher values append a further
 * page after removing the trailing "more" row. Removed rows are kept on a stack for reuse. Each
 * row index is mapped to an emblem id, so that downloaded icon holders can be given the right
 * frame when they arrive. Changes to the list set a flag, and the next Update uses it to fit the
 * list and search-field cameras once.
 */
using System.Collections.Generic;
using UnityEngine;
using SOLNOZO.Model;

public class GuildsPage : MonoBehaviour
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
    /// Set whenever the list content or visibility changes; Update fits the cameras once and clears
    /// it.
    /// </summary>
    private bool AdaptCameras;
    private bool FilterShowAlsoPrivateGuilds = false;
    /// <summary>
    /// Sent with every list request, rounded down to hundreds and at least 100 (set in Load).
    /// </summary>
    private int playersCrowns = 0;

    private GameObject moreButton;
    private GuildDataRequest lastRequest;
    /// <summary>
    /// Set to -1 for search results, 0 for the first page and n for the nth appended page; the
    /// handler uses it to choose between rebuilding and appending.
    /// </summary>
    private int page = 0;
    public Color CreateButtonColor;

    /// <summary>
    /// Page size. A response with exactly this many guilds counts as a full page and gets the
    /// "more" row.
    /// </summary>
    private int EntriesOnPage = 20;
    /// <summary>
    /// Maps a list row index to the emblem id shown in that row; the icon-download callback reads
    /// it.
    /// </summary>
    private Dictionary<int,int> icons = new Dictionary<int, int>();
    /// <summary>
    /// Rows trimmed off the list are pushed here and popped before any new row is instantiated.
    /// </summary>
    private Stack<GameObject> listItemsCache = new Stack<GameObject>();
    private Vector3 defaultPos = new Vector3(-50,0,-1);

    public void Start()
    {
        // The list stays hidden until the first successful response arrives.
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

        // The commit delegate is added only on devices; in the editor, the Return-key check in
        // Update starts the search instead.
        if (!Application.isEditor)
            SearchInputField.AddCommitDelegate(GuidSearchCommitDelegate);

        PrivateGuildFilterButton.transform.FindChild("Select").gameObject.SetActive(FilterShowAlsoPrivateGuilds);
    }

    public void Load()
    {
        // Integer division rounds down to hundreds (1234 becomes 1200), and the check below raises
        // results under 100 (for example 50, which becomes 0) to 100.
        playersCrowns = GameManager.GetPlayerData().GetCrowns() / 100 * 100;
        CancelSearchButton.gameObject.SetActive(false);
        CreateGuildButton.gameObject.SetActive(true);

        if (GameManager.Instance.PlayerData.IsGuilded()) //butonul pt create guild
        {
            CreateGuildButton.controlIsEnabled = false;
            CreateGuildButton.SetColor(new Color(0.4f, 0.4f, 0.4f, 0.75f));
        }
        else
        {
            CreateGuildButton.controlIsEnabled = true;
            CreateGuildButton.SetColor(CreateButtonColor);
        }

        SearchInputField.Text = string.Empty;
        if (playersCrowns < 100)
            playersCrowns = 100;
        
        //disable list
        loadingMessage.SetActive(true);
        selectableList.gameObject.SetActive(false);
        AdaptCameras = true;

        // The first page is requested only once the guild panel has finished its transition.
        ActionAfterPanelTransition(() => LoadPage(0));
    }

    private void ActionAfterPanelTransition(System.Action action)
    {
        GameObject guildPanel = GenericPopupBehaviour.GetPopup("Guild Panel");
        bool isVisible = guildPanel.GetComponent<GuildPanelPopupBehaviour>().isVisible;
        bool IsTransitioning = (guildPanel.GetComponent<UIPanel>() as UIPanelBase).IsTransitioning;

        // Runs the action now if the panel is visible and settled; otherwise it runs when the
        // current transition ends.
        if (isVisible && !IsTransitioning)
            action();
        else
            guildPanel.GetComponent<UIPanel>().AddTempTransitionDelegate((panel, transition) => action());
    }

    public void Update()
    {
        if (AdaptCameras)
        {
            Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), selectableList);
            // The second camera is fitted to the search field's world rectangle: its position plus
            // offset, with its size scaled by lossyScale.
            Device.AdjustListCameraToDestination(
                Device.GetCamera(Device.Cameras.List2), 
                SearchInputField.transform.position + (Vector3)SearchInputField.offset,
                new Vector3(SearchInputField.width * SearchInputField.transform.lossyScale.x,
                    SearchInputField.height * SearchInputField.transform.lossyScale.y));
            AdaptCameras = false;
        }
        // Uses the same 3-character minimum as OnSearchGuildButton.
        if (Input.GetKeyDown(KeyCode.Return) && SearchInputField.Text.Length > 2)
        {
            OnSearchGuildButton(SearchGuildButton);
        }
    }

    void LoadPage(int page)
    {
        GuildDataRequest.PrivateGuildsFilter filter = FilterShowAlsoPrivateGuilds
                                                      ? GuildDataRequest.PrivateGuildsFilter.All
                                                      : GuildDataRequest.PrivateGuildsFilter.NotPrivate;
        this.page = page;
        // Requests entries from page * 20 onward, so page 2 asks for 20 guilds starting at 40.
        GameManager.Instance.GetNetworkManager().GetGuildList(page * EntriesOnPage, EntriesOnPage, playersCrowns, filter, OnGuildDataRequestCompleteHandler);
    }

    public void OnCreateGuildButton(IUIObject obj)
    {
        CreateGuildPanelPopupBehaviour popup = GenericPopupBehaviour.GetPopup("Create Guild Panel").GetComponent<CreateGuildPanelPopupBehaviour>();
        popup.Display(true);

        GuildPanelPopupBehaviour guildPopup = GenericPopupBehaviour.GetPopup("Guild Panel").GetComponent<GuildPanelPopupBehaviour>();
        guildPopup.CloseWithoutFading();
    }

    public void OnSearchGuildButton(IUIObject obj)
    {
        // Set before the length check, so the next response is treated as search results and never
        // gets a "more" row.
        page = -1;
        if (SearchInputField.Text.Length > 2)
        {
            GuildDataRequest.PrivateGuildsFilter filter = FilterShowAlsoPrivateGuilds
                                                          ? GuildDataRequest.PrivateGuildsFilter.All
                                                          : GuildDataRequest.PrivateGuildsFilter.NotPrivate;
            GameManager.Instance.GetNetworkManager().FindGuild(SearchInputField.Text, filter, OnGuildDataRequestCompleteHandler);
            // Stays disabled until the response handler reactivates it.
            SearchGuildButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
            SearchGuildButton.SetColor(Color.gray);
            CancelSearchButton.gameObject.SetActive(true);
        }
        else
        {
            ImportantGameObjectHolder.notificationPanel.AddText("{guild_search_at_least_3_chars}");
        }

        CustomKeyboard.SetText(string.Empty);
        CustomKeyboard.HideKeyboard();
    }

    public void OnCancelSearchButton(IUIObject obj)
    {
        SearchInputField.Text = string.Empty;
        LoadPage(0);
        CancelSearchButton.gameObject.SetActive(false);
        CustomKeyboard.SetText(string.Empty);
        CustomKeyboard.HideKeyboard();
    }

    public void OnPrivateGuildButton(IUIObject obj)
    {
        // Toggling the filter reruns the current search if there is text, and otherwise reloads
        // the first page.
        FilterShowAlsoPrivateGuilds = !FilterShowAlsoPrivateGuilds;
        PrivateGuildFilterButton.transform.FindChild("Select").gameObject.SetActive(FilterShowAlsoPrivateGuilds);

        if (SearchInputField.Text != string.Empty)
        {
            OnSearchGuildButton(obj);
        }
        else
        {
            LoadPage(0);
        }
    }

    public void OnDetailsButton(IUIObject obj)
    {
        // Data holds the Guild assigned to this row's button in FillInItem.
        DisplayGuildDetails((obj.gameObject.GetComponent<UIButton>().Data as Guild).Id);
    }

    public void DisplayGuildDetails(int guildId)
    {
        GuildJoinPanelPopupBehaviour guildPopup = GenericPopupBehaviour.GetPopupWithoutActivation("Guild Join Panel").GetComponent<GuildJoinPanelPopupBehaviour>();
        guildPopup.Display(guildId, GuildJoinPanelPopupBehaviour.From.GuildSearch);

        GuildPanelPopupBehaviour panel = GenericPopupBehaviour.GetPopup("Guild Panel").GetComponent<GuildPanelPopupBehaviour>();
        panel.CloseWithoutFading();
    }

    public void OnButtonMoreGuilds(IUIObject obj)
    {
        LoadPage(page + 1);
    }

    public void OnGuildDataRequestCompleteHandler(GuildDataRequest req)
    {
        if (req.Result == Request.ResultType.Success)
        {
            loadingMessage.SetActive(false);
            selectableList.gameObject.SetActive(true);

            // When appending, the last row is the "more" row. It is removed without being
            // destroyed, and is added again below if this page is full.
            if (page > 0 && selectableList.Count > 0)
                selectableList.RemoveItem(selectableList.Count - 1, false);

            // For the first page or search results, existing rows are refilled in place, missing
            // rows are added and extra rows trimmed, so the list ends with one row per guild.
            if (page <= 0)
            { 
                // Update existing items
                for (int i = 0; i < req.GuildList.Count && i < selectableList.Count; i++)
                {
                    Guild item = req.GuildList[i];
                    GameObject listItem = selectableList.GetItem(i).gameObject;

                    FillInItem(item, listItem, i);
                    RefreshIcon(item, listItem.transform);
                }

                // Add more items
                if (req.GuildList.Count > selectableList.Count)
                {
                    for (int i = selectableList.Count; i < req.GuildList.Count; i++)
                    {
                        // Reuses a cached row when there is one, and instantiates the prefab
                        // otherwise.
                        GameObject listItem = listItemsCache.Count > 0
                                  ? listItemsCache.Pop()
                                  : Instantiate(ListItemPrefab) as GameObject;
                                  
                        FillInItem(req.GuildList[i], listItem, i);
                        selectableList.AddItem(listItem);

                        Transform listItemTransform = listItem.transform;
                        listItemTransform.localPosition = defaultPos;

                        RefreshIcon(req.GuildList[i], listItemTransform);

                    }
                }
                // remove existing items
                else if (selectableList.Count > req.GuildList.Count)
                {
                    // Trims from the end. The "more" row is not cached, because it is kept in
                    // moreButton.
                    while (selectableList.Count > req.GuildList.Count)
                    {
                        int i = selectableList.Count - 1;
                        GameObject listItem = selectableList.GetItem(i).gameObject;

                        if (listItem != moreButton)
                            listItemsCache.Push(listItem);

                        selectableList.RemoveItem(i, false);
                    }
                }
            }
            else
            {
                // Add more items
                for (int i = 0; i < req.GuildList.Count; i++)
                {
                    GameObject listItem = listItemsCache.Count > 0
                              ? listItemsCache.Pop()
                              : Instantiate(ListItemPrefab) as GameObject;

                    // Indexes continue after earlier pages: with 20 rows and the "more" row
                    // removed, Count is 20, so the new rows get indexes 20 to 39 in icons.
                    FillInItem(req.GuildList[i], listItem, selectableList.Count);
                    selectableList.AddItem(listItem);

                    Transform listItemTransform = listItem.transform;
                    listItemTransform.localPosition = defaultPos;

                    RefreshIcon(req.GuildList[i], listItemTransform);
                }
            }

            // Mark last item
            if ((page >= 0)&&(req.GuildList.Count == EntriesOnPage))
            {
                if (moreButton == null)
                {
                    // Created once, then reused for every later full page.
                    moreButton = Instantiate(MoreGuildsItemPrefab) as GameObject;
                    moreButton.transform.localPosition = new Vector3(-50, 0, -1);
                    UIButton moreButtonUIButton = moreButton.transform.FindChild("ButtonMore").GetComponent<UIButton>();
                    moreButtonUIButton.AddValueChangedDelegate(OnButtonMoreGuilds);
                }
                selectableList.AddItem(moreButton);
                moreButton.transform.localPosition = new Vector3(-50, 0, -1);
            }
            lastRequest = req;
        }
        else //reset
        {
            // On failure, both the loading message and the list are hidden.
            loadingMessage.SetActive(false);
            selectableList.gameObject.SetActive(false);
            if (req.ErrorMessageState == GuildDataRequest.ErrorMessageType.TooManyRequests)
                ImportantGameObjectHolder.notificationPanel.AddText("{guild_search_too_many_req}");
        }
        // Reactivated on both outcomes, undoing the disable done in OnSearchGuildButton.
        SearchGuildButton.SetControlState(UIButton.CONTROL_STATE.ACTIVE);
        SearchGuildButton.SetColor(Color.white);
        AdaptCameras = true;
    }

    private void FillInItem(Guild item, GameObject listItem, int index)
    {
        Transform listItemTransform = listItem.transform;
        listItemTransform.FindChild("Name").GetComponent<SpriteText>().Text = item.Name; 
        listItemTransform.FindChild("Crowns").GetComponent<SpriteText>().Text = WorldStats.GetCurrencyCharacter(ShopStats.Currency.Crowns) + " " + item.Crowns.ToString();
       
        listItemTransform.FindChild("Members").GetComponent<SpriteText>().Text = item.MembersCount.ToString() + "/" + item.MaxMemberCount;
        
        listItemTransform.FindChild("MinCrowns").GetComponent<SpriteText>().Text = "$cr " + item.MinCrowns.ToString();
        listItemTransform.FindChild("GuildType").GetComponent<SpriteText>().Text = item.PrivateGuild ? "{private}" : "{public}";

        listItemTransform.FindChild("GuildType").GetComponent<SpriteText>().Color = item.PrivateGuild 
            ? new Color(161.0f / 255.0f, 1.0f, 1.0f) 
            : new Color(253.0f / 255.0f, 199.0f / 255.0f, 44.0f / 255.0f);

        UIButton button = listItemTransform.FindChild("Details").GetComponent<UIButton>();
        button.SetValueChangedDelegate(OnDetailsButton);
        button.Data = item;

        // Overwrites any emblem id stored earlier for this index, because reused rows and indexes
        // are refilled.
        icons[index] = item.EmblemId;
		// Recycled rows are activated again before being shown.
		if(!listItem.activeSelf)
		     listItem.SetActive(true);
    }

    private void RefreshIcon(Guild item, Transform itemTransform)
    {
        // The child named "Sprite" exists until the downloaded holder replaces it. After that, the
        // clone's Icon child is set directly.
        Transform icon = itemTransform.FindChild("Sprite");
        if (icon != null)
        {
            GameManager.Instance.resourceManager.RegisterSpriteToUpdate(icon.gameObject, "IconHolder", OnIconHolderDownloadedGuildSearch);
        }
        else
        {
            itemTransform.FindChild("IconHolder(Clone)/Icon").GetComponent<PackedSprite>().SetFrame(item.EmblemId, 0);
        }
    }

    public void OnIconHolderDownloadedGuildSearch(GameObject placeholder, GameObject iconHolder)
    {
        // Finds the row that owns this placeholder, so the new holder gets that row's emblem from
        // icons.
        for (int i = 0; i < selectableList.Count; i++)
        {
            GameObject listItem = selectableList.GetItem(i).gameObject;
            // The scan stops at the first missing row, and no icon is placed in that case.
            if (listItem == null)
                return;

            Transform listItemTransform = listItem.transform;
            Transform icon = listItemTransform.FindChild("Sprite");

            if (icon && icon.gameObject == placeholder)
            {
                var instance = Instantiate(iconHolder) as GameObject;
                Transform instanceTransform = instance.transform;
                instanceTransform.parent = listItemTransform;
                // Registering the holder with the container keeps the list item's child tracking
                // in step with the hierarchy.
                listItem.GetComponent<UIListItemContainer>().AddChild(instance);

                Transform placeholderTransform = placeholder.transform;
                instanceTransform.localPosition = placeholderTransform.localPosition;
                instanceTransform.localScale = placeholderTransform.localScale;

                if (icons.ContainsKey(i))
                {
                    instanceTransform.FindChild("Icon").GetComponent<PackedSprite>().SetFrame(icons[i], 0);
                }

                // Detaching and unregistering the placeholder stops FindChild("Sprite") from
                // finding it before the deferred Destroy runs.
                placeholderTransform.parent = null;
                listItem.GetComponent<UIListItemContainer>().RemoveChild(placeholder);
                Destroy(placeholder);
                break;
            }
        }
    }

    private string OnTextChanged(UITextField field, string text, ref int insertionPoint)
    {
        // Only ASCII letters and digits are kept; LastIndexOf returns -1 for any other character.
        string validChars = "qwertyuiopasdfghjklzxcvbnmQWERTYUIOPASDFGHJKLZXCVBNM1234567890";
        for (int i = 0; i < text.Length; i++)
            if (validChars.LastIndexOf(text[i]) == -1)
            {
                text = text.Remove(i, 1);
                // Steps back so the character that moved into position i is checked; for "ab c",
                // the space at index 2 is removed and 'c' is checked next.
                i--;
            }

        // Input is capped at 15 characters.
        if (text.Length > 15)
            text = text.Remove(15);

       return text;
    }

    private void SearchInputFieldFocused(UITextField field)
    {
        if (!SearchInputField.IsHidden())
        {
            ShowCustomKeyboard();
        }
    }

    private void ShowCustomKeyboard()
    {
        CustomKeyboard.ShowKeyboard(CustomKeyboard.ReturnKeyType.Search, SearchInputField.Content);
        // The handlers are added each time the keyboard is shown and removed in
        // CustomKeyboardWillHide, so they are never subscribed twice.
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
        if (!SearchInputField.IsHidden() && SearchInputField.Content.Length > 0)
        {
            // Trailing newline characters from the keyboard are trimmed before searching.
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

    void GuidSearchCommitDelegate(IKeyFocusable field)
    {
        // Committing the field on a device runs the same search as the search button.
        OnSearchGuildButton(null);
    }
}
