/*
 * Lets the player choose friends from FriendsManager for a gold request, a beer request or a
 * mystery gift. A fixed 6×8 grid of item buttons is built once from a template and reused for
 * every page. ShowPage fills the grid from FriendsManager's filtered list, stores each friend's id
 * in the button's Data, and loads pictures by coroutine. Selection is kept in two places that are
 * updated together: friendsSelected, keyed by grid item for the current page, and FriendsManager's
 * per-friend flag. UpdateAllVisuals derives the send button, the select-all tick, the arrows and
 * the progress bar from them. Sending marks friends as requested, and OnRequestsSent then either
 * asks the network for resources or rolls that back.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class FriendSelectorPopup: GenericPopupBehaviour
{
    public SpriteText Title;
    public SpriteText BannerTitle;
    public UIProgressBar SentRequestsProgress;
    public PackedSprite GiftIcon;
    public UIButton LeftArrow;
    public UIButton RightArrow;
    public UIButton SendButton;
    public GameObject NoMoreFriends;
    public UIButton PlayingFriendsOnlyButton;
    public UIButton SelectAllButton;
    public GameObject Loading;

    public GameObject FriendItemTemplate;
    public GameObject friendsItemsHolder;

    /// <summary>
    /// The current filtered list; it is fetched again on every ShowPage call.
    /// </summary>
    private List<FriendsManager.Friend> friends;
    private FriendsManager.RequestType requestType;
    private int page;
    /// <summary>
    /// Holds the selection state of each grid item for the current page only; ShowPage overwrites
    /// every entry.
    /// </summary>
    private Dictionary<GameObject, bool> friendsSelected = new Dictionary<GameObject, bool>();
    private List<GameObject> friendsItems = new List<GameObject>();
    /// <summary>
    /// Remembers the last texture loaded into each picture sprite, so a reload can destroy the old
    /// one.
    /// </summary>
    private Dictionary<PackedSprite, Texture2D> loadedPictures = new Dictionary<PackedSprite, Texture2D>();
    /// <summary>
    /// 6 rows × 8 columns = 48 items per page. These counts drive the layout, the page offsets and
    /// the select-all checks.
    /// </summary>
    private int friendItemsRows = 6;
    private int friendItemscolumns = 8;

    private bool playingFriendsOnly;

    private Color TickActiveColor = Color.white;
    private Color TickInactiveColor = new Color(0, 0, 0, 0.4f);
    private Color ButtonActiveColor = Color.white;
    private Color ButtonInactiveColor = new Color(0.4f, 0.4f, 0.4f, 0.8f);

    /// <summary>
    /// The "playing friends only" filter starts off, with a faint tick, and the progress bar starts
    /// at 0 with both template values set to "0".
    /// </summary>
    public void Start()
    {
        base.Start();

        LeftArrow.AddValueChangedDelegate(OnLeftButton);
        RightArrow.AddValueChangedDelegate(OnRightButton);
        SendButton.AddValueChangedDelegate(OnSendRequests);
        PlayingFriendsOnlyButton.AddValueChangedDelegate(OnPlayingFriendsOnly);
        SelectAllButton.AddValueChangedDelegate(OnSelectAll);
        playingFriendsOnly = false;
        PlayingFriendsOnlyButton.transform.FindChild("Select").GetComponent<PackedSprite>().SetColor(TickInactiveColor);
        SentRequestsProgress.Value = 0;
        SentRequestsProgress.SetText("{friend_min_from_max}", new Dictionary<string, string> { { "$min", "0" }, { "$max", "0" } }, false);
    }

    /// <summary>
    /// The order matters: the grid must exist and the loading state must be shown before
    /// OnFriendsLoaded runs. When the manager is already ready, that call happens at once, before
    /// the popup is displayed.
    /// </summary>
    public void Display(FriendsManager.RequestType type)
    {
        this.requestType = type;

        CreateAllItemsIfNeeded();
        SetTitlesAndIcons();
        ShowLoading();

        if (GameManager.Instance.friendsManager.IsReady())
        {
            OnFriendsLoaded();
        }
        else
        {
            GameManager.Instance.friendsManager.LoadRequestsFromServer(new FriendsManager.OnFriendsLoaded(OnFriendsLoaded));
        }

        DisplayWithoutAppearing();
    }

    /// <summary>
    /// The grid is built only on the first call. Items are added in row-major order, so index = row
    /// × 8 + col. Positions step 175 across from -615 and 125 down from 280; for example, row 1,
    /// col 2 sits at (-265, 155).
    /// </summary>
    private void CreateAllItemsIfNeeded()
    {
        if (friendsItems.Count == 0)
        {
            for (int row = 0; row < friendItemsRows; row++)
                for (int col = 0; col < friendItemscolumns; col++)
                {
                    GameObject friendItem = Instantiate(FriendItemTemplate) as GameObject;

                    friendItem.transform.parent = friendsItemsHolder.transform;
                    friendItem.transform.localPosition = new Vector3(-615 + col * 175, 280 - row * 125, -0.1f);
                    friendItem.transform.localScale = new Vector3(1, 1, 1);
                    friendItem.GetComponent<UIButton>().AddValueChangedDelegate(OnFriendButton);
                    friendsItems.Add(friendItem);
                    friendsSelected[friendItem] = false;
                }
        }
    }

    /// <summary>
    /// The arrows and the send button stay disabled until ShowPage reaches UpdateAllVisuals.
    /// </summary>
    private void ShowLoading()
    {
        Loading.SetActive(true);
        friendsItemsHolder.SetActive(false);
        NoMoreFriends.SetActive(false);
        LeftArrow.Color = ButtonInactiveColor;
        LeftArrow.controlIsEnabled = false;
        RightArrow.Color = ButtonInactiveColor;
        RightArrow.controlIsEnabled = false;
        SendButton.Color = ButtonInactiveColor;
        SendButton.controlIsEnabled = false;
    }

    /// <summary>
    /// The icon frame index is the enum value itself. The mystery gift icon uses a smaller scale,
    /// and any other type leaves the titles and icon unchanged.
    /// </summary>
    private void SetTitlesAndIcons()
    {
        switch (requestType)
        {
            case FriendsManager.RequestType.GoldRequest:
                {
                    BannerTitle.Text = "{friend_ask_for_gold}";
                    Title.Text = "{friend_gold_request}";
                    GiftIcon.SetFrame(0, (int)requestType);
                    GiftIcon.transform.localScale = new Vector3(0.735f, 0.735f, 0.735f);
                    break;
                }
            case FriendsManager.RequestType.BeerRequest:
                {
                    BannerTitle.Text = "{friend_ask_for_beer}";
                    Title.Text = "{friend_beer_request}";
                    GiftIcon.SetFrame(0, (int)requestType);
                    GiftIcon.transform.localScale = new Vector3(0.735f, 0.735f, 0.735f);
                    break;
                }
            case FriendsManager.RequestType.MysteryGift:
                {
                    BannerTitle.Text = "{friend_send_mystery_gift}";
                    Title.Text = "{frient_mystery_gifts}"; ;
                    GiftIcon.SetFrame(0, (int)requestType);
                    GiftIcon.transform.localScale = new Vector3(0.535f, 0.535f, 0.535f);
                    break;
                }
        }
    }

    /// <summary>
    /// Flips the item's tick and sends the new state to FriendsManager, using the long id that
    /// ShowPage stored in the button's Data.
    /// </summary>
    private void OnFriendButton(IUIObject obj)
    {
        GameObject friendItem = obj.gameObject;

        bool selected = friendsSelected[friendItem];

        if (selected)
        {
            friendItem.transform.FindChild("Select").GetComponent<PackedSprite>().SetColor(TickInactiveColor);
        }
        else
        {
            friendItem.transform.FindChild("Select").GetComponent<PackedSprite>().SetColor(TickActiveColor);
        }

        friendsSelected[friendItem] = !selected;

        GameManager.Instance.friendsManager.SetFriendSelected((long)friendItem.GetComponent<UIButton>().Data, friendsSelected[friendItem]);

        UpdateAllVisuals();
    }

    /// <summary>
    /// Counts only the 48 items of the current page, not every selected friend.
    /// </summary>
    private int CountSelected()
    {
        int count = 0;
        foreach (KeyValuePair<GameObject, bool> pair in friendsSelected)
            if (pair.Value)
                count++;
        return count;
    }

    public void OnFriendsLoaded()
    {
        ShowPage(0);
    }

    /// <summary>
    /// StopAllCoroutines cancels picture downloads from the previous page, so a late download
    /// cannot overwrite a reused item; it also stops any other coroutine on this behaviour. The
    /// page is not range-checked here; the arrows are enabled only within the valid range.
    /// </summary>
    public void ShowPage(int page)
    {
        Loading.SetActive(false);
        friendsItemsHolder.SetActive(true);
        this.page = page;

        StopAllCoroutines();

        this.friends = GameManager.Instance.friendsManager.GetFriendsForRequest(this.requestType, playingFriendsOnly);

        // The first friend index on the page; for example, page 2 starts at 96.
        int startoffset = ((friendItemscolumns * friendItemsRows) * page);

        // If the manager is not ready, every item is hidden and deselected.
        bool isReady = GameManager.Instance.friendsManager.IsReady();
        for (int i = 0; i < friendItemscolumns * friendItemsRows; ++i)
        {
            FriendsManager.Friend friend = (startoffset + i >= friends.Count) ? null : friends[startoffset + i];
            if (isReady && friend != null)
            {
                friendsSelected[friendsItems[i]] = friend.selected;

                friendsItems[i].SetActive(true);
                friendsItems[i].GetComponent<UIButton>().Data = friend.fbid;
                friendsItems[i].transform.FindChild("Select").GetComponent<PackedSprite>().SetColor((!friend.selected) ? TickInactiveColor : TickActiveColor);
                // Names longer than 12 characters are cut to their first 12.
                friendsItems[i].transform.FindChild("Name").GetComponent<SpriteText>().Text = (friend.name.Length <= 12) ? friend.name : friend.name.Substring(0, 12);

                // Pictures are requested only while the popup object is active.
                if (this.gameObject.activeSelf)
                {
                    MonoBehaviorExt.StartSecureCoroutine(this, LoadPicture(friendsItems[i].transform.FindChild("Picture").GetComponent<PackedSprite>(), friend.pictureURL), null);
                }
            }
            else
            {
                friendsSelected[friendsItems[i]] = false;
                friendsItems[i].SetActive(false);
            }
        }

        UpdateAllVisuals();
    }

    /// <summary>
    /// The select-all tick lights when all 48 items are selected, or when the selected count equals
    /// the friends left from this page on. For example, with 50 friends on page 1, 50 - 48 = 2, so
    /// two selections light it.
    /// </summary>
    private void UpdateAllVisuals()
    {
        int selectedCount = CountSelected();

        int maxFriends = (!playingFriendsOnly) ? GameManager.Instance.friendsManager.friendsCount : GameManager.Instance.friendsManager.playingFriendsCount;

        SendButton.controlIsEnabled = selectedCount > 0;
        SendButton.Color = (!SendButton.controlIsEnabled) ? ButtonInactiveColor : ButtonActiveColor;

        if (selectedCount == friendItemscolumns * friendItemsRows || CountSelected() == friends.Count - (friendItemscolumns * friendItemsRows * page))
        {
            SelectAllButton.transform.FindChild("Select").GetComponent<PackedSprite>().SetColor(TickActiveColor);
        }
        else
        {
            SelectAllButton.transform.FindChild("Select").GetComponent<PackedSprite>().SetColor(TickInactiveColor);
        }

        // The fraction is (max - remaining) / max. For example, a max of 40 with 30 friends
        // remaining gives 0.25, and the text gets $min = 10 and $max = 40. A max of 0 shows 0.
        SentRequestsProgress.Value = (maxFriends > 0) ? (maxFriends - friends.Count) / (float)maxFriends : 0f;
        SentRequestsProgress.SetText("{friend_min_from_max}", new Dictionary<string, string> { { "$min", (maxFriends - friends.Count).ToString() }, { "$max", maxFriends.ToString() } }, false);

        if (friends.Count == 0)
        {
            NoMoreFriends.SetActive(true);
        }
        else
        {
            NoMoreFriends.SetActive(false);
        }

        if (page > 0)
        {
            LeftArrow.Color = ButtonActiveColor;
            LeftArrow.controlIsEnabled = true;
        }
        else
        {
            LeftArrow.Color = ButtonInactiveColor;
            LeftArrow.controlIsEnabled = false;
        }

        // For example, 50 friends on page 0 is more than 48, so the right arrow is enabled.
        if (friends.Count > friendItemscolumns * friendItemsRows * (page + 1))
        {
            RightArrow.Color = ButtonActiveColor;
            RightArrow.controlIsEnabled = true;
        }
        else
        {
            RightArrow.Color = ButtonInactiveColor;
            RightArrow.controlIsEnabled = false;
        }
    }

    /// <summary>
    /// The sprite stays hidden while the download runs. Any earlier texture loaded into the same
    /// sprite is destroyed before the new one replaces it, and the WWW is disposed once its texture
    /// has been taken.
    /// </summary>
    private IEnumerator LoadPicture(PackedSprite picture, string pictureURL)
    {
        picture.gameObject.SetActive(false);
        var www = new WWW(pictureURL);
        yield return www;

        Texture2D previous;
        if (loadedPictures.TryGetValue(picture, out previous) && previous != null)
            Destroy(previous);
        Texture2D loaded = www.texture;
        loadedPictures[picture] = loaded;
        picture.renderer.material.mainTexture = loaded;
        www.Dispose();
        picture.gameObject.SetActive(true);
    }

    private void OnLeftButton(IUIObject obj)
    {
        ShowPage(page - 1);
    }

    private void OnRightButton(IUIObject obj)
    {
        ShowPage(page + 1);
    }

    /// <summary>
    /// Flips the filter and returns to page 0, because the filtered list and its page count change.
    /// </summary>
    private void OnPlayingFriendsOnly(IUIObject obj)
    {
        playingFriendsOnly = !playingFriendsOnly;

        obj.transform.FindChild("Select").GetComponent<PackedSprite>().SetColor((!playingFriendsOnly) ? new Color(0, 0, 0, 0.45f) : Color.white);

        ShowPage(0);
    }

    /// <summary>
    /// Uses the same "whole page selected" test as UpdateAllVisuals. If it holds, everything is
    /// cleared; otherwise everything is selected, both in FriendsManager and on the active grid
    /// items. The send button is set directly here, and it is enabled only when at least one item
    /// is active.
    /// </summary>
    private void OnSelectAll(IUIObject obj)
    {
        if (CountSelected() == friendItemscolumns * friendItemsRows || CountSelected() == friends.Count - (friendItemscolumns * friendItemsRows * page))
        {
            GameManager.Instance.friendsManager.SetSelectedAll(false);

            obj.transform.FindChild("Select").GetComponent<PackedSprite>().SetColor(new Color(0, 0, 0, 0.45f));
            for (int i = 0; i < friendItemscolumns * friendItemsRows; ++i)
            {
                if (friendsItems[i].activeSelf)
                {
                    friendsSelected[friendsItems[i]] = false;
                    friendsItems[i].transform.FindChild("Select").GetComponent<PackedSprite>().SetColor(TickInactiveColor);
                }
            }

            SendButton.controlIsEnabled = false;
            SendButton.Color = (!SendButton.controlIsEnabled) ? ButtonInactiveColor : ButtonActiveColor;
        }
        else
        {
            GameManager.Instance.friendsManager.SetSelectedAll(true);

            obj.transform.FindChild("Select").GetComponent<PackedSprite>().SetColor(Color.white);

            for (int i = 0; i < friendItemscolumns * friendItemsRows; ++i)
            {
                if (friendsItems[i].activeSelf)
                {
                    friendsSelected[friendsItems[i]] = true;
                    friendsItems[i].transform.FindChild("Select").GetComponent<PackedSprite>().SetColor(Color.white);
                    SendButton.controlIsEnabled = true;
                    SendButton.Color = (!SendButton.controlIsEnabled) ? ButtonInactiveColor : ButtonActiveColor;
                }
            }
        }
    }

    /// <summary>
    /// Each selected friend is marked as requested before sending, so a cancelled send can clear
    /// those marks again in OnRequestsSent. The loading state stays up until that callback arrives.
    /// </summary>
    private void OnSendRequests(IUIObject obj)
    {
        List<long> idsList = new List<long>();

        foreach (KeyValuePair<GameObject, bool> pair in friendsSelected)
        {
            if (pair.Value)
            {
                long friendFBID = (long)pair.Key.GetComponent<UIButton>().Data;
                GameManager.Instance.friendsManager.SetFriendRequested(friendFBID, requestType, true);
                idsList.Add(friendFBID);
            }
        }

        ShowLoading();
        GameManager.Instance.friendsManager.SendRequestsToFriends(idsList, requestType, new FriendsManager.OnRequestsSentDelegate(OnRequestsSent), null);
    }

    /// <summary>
    /// The amount per friend comes from the build cost of building type 1 at the next town hall
    /// level, clamped to 1..8. f = (playingFriends / 2000)^0.25, want = min(50000 + 0.05·cost,
    /// 0.4·cost), total = want·f + (want / 10)·(1 - f). For example, a cost of 200000 gives want =
    /// 60000, and 125 playing friends gives f = 0.5. That makes the total 33000, or 264 per friend,
    /// clamped to 1..50000. A beer request sends a BeerRequest gift, and every other type sends
    /// GoldRequest.
    /// </summary>
    public void OnRequestsSent(bool cancelled, List<long> idsList, FriendsManager.RequestType requestType, object obj)
    {
        if (!cancelled)
        {
            int buildCost = SOLNOZO.Model.WorldStats.GetInstance().GetBuildingStats(1, Mathf.Clamp(GameManager.GetPlayerData().townHall.GetLevel() + 1, 1, 8)).GetBuildCost();
            float speedUsersCountFactor = Mathf.Pow(GameManager.Instance.friendsManager.playingFriendsCount / 2000f, 0.25f);
            float maxWantedResourcesCount = Mathf.Min(50000.0f + (0.05f * buildCost), buildCost * 0.4f);
            float totalResourcesGuessed = (maxWantedResourcesCount * speedUsersCountFactor) + (maxWantedResourcesCount / 10.0f) * (1.0f - speedUsersCountFactor);

            int resAmount = Mathf.Clamp((int)(totalResourcesGuessed / GameManager.Instance.friendsManager.playingFriendsCount), 1, 50000);

            GameManager.Instance.GetNetworkManager().RequestResources(idsList, requestType == FriendsManager.RequestType.BeerRequest ? SOLNOZO.Model.Gift.GiftType.BeerRequest : SOLNOZO.Model.Gift.GiftType.GoldRequest, resAmount, null);
        }
        else
        {
            // A cancelled send clears the requested marks set in OnSendRequests.
            foreach (long friendID in idsList)
            {
                GameManager.Instance.friendsManager.SetFriendRequested(friendID, requestType, false);
            }
        }

        // The list is fetched again after the requested marks have changed. The popup closes when
        // no friends are left; otherwise it shows page 0.
        if (GameManager.Instance.friendsManager.GetFriendsForRequest(this.requestType, playingFriendsOnly).Count == 0)
        {
            this.Close();
        }
        else
        {
            ShowPage(0);
        }
    }
}
