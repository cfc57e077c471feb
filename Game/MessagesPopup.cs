/*
 * Shows the player's pending friend messages (gifts received and requests for help) in a popup
 * page, but only when the Facebook user now logged in matches the Facebook ID stored for the
 * player. DisplayPage checks that connection, LoadGifts asks the network manager for the messages,
 * and OnGiftsRequestCompleted fills the scroll list through CreateItems, which merges all gifts of
 * one type into a single list item. Pressing an item's button in OnMessageButton either collects
 * the resources of every gift of that type or sends gifts back to the requesting friends, then
 * removes the item. The gifts list is shared by loading, item building and button handling, and
 * ClosePage clears it and pushes a gift update.
 */
#region

using System.Collections;
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;

#endregion

public class MessagesPopup : UberInfoPage
{
    /// <summary>
    /// MessagesPage, RequestPage and LoadingPage are switched so that one shows at a time; the
    /// Facebook connect label and button replace all three when the player is not connected.
    /// </summary>
    public GameObject MessagesPage;
    public GameObject RequestPage;
    public GameObject LoadingPage;
    public UIButton SendGoldRequest;
    public UIButton SendBeetRequest;
    public GameObject MessageItemTemplate;
    public GameObject FloatingMessagePrefab;
    public GameObject connectToFacebookLabel;
    public UIButton connectToFacebookButton;

    /// <summary>
    /// Filled from the network reply; CreateItems and OnMessageButton both read it, and ClosePage
    /// empties it.
    /// </summary>
    public List<Gift> gifts = new List<Gift>();
    public UIScrollList selectableList;

    /// <summary>
    /// Wires both request buttons and subscribes to the full-screen event, which OnDestroy removes.
    /// The connect button calls ConnectToFacebook by its name as a string, so renaming that method
    /// silently breaks the button.
    /// </summary>
    public void Start()
    {
        SendGoldRequest.SetValueChangedDelegate(OnSendGoldRequest);
        SendBeetRequest.SetValueChangedDelegate(OnSendBeerRequest);
        Device.FullScreenChangedEvent += OnFullScreenChanged;
        connectToFacebookLabel.SetActive(false);
        connectToFacebookButton.gameObject.SetActive(false);
        connectToFacebookButton.scriptWithMethodToInvoke = this;
        connectToFacebookButton.methodToInvoke = "ConnectToFacebook";
    }

    /// <summary>
    /// Gifts load only when the logged-in Facebook user equals the stored ID; a different user is
    /// logged out and shown the connect prompt. When not logged in, the check is asynchronous, so
    /// the camera adjustment and giftsCount reset at the end run before the callback does.
    /// </summary>
    public override void DisplayPage()
    {
        
        string fbid = GameManager.Instance.SocialPlatformsManager.GetFacebookID;
        
        if (!string.IsNullOrEmpty(fbid))
        {
            if (FB.IsLoggedIn)
            {
                if (FB.UserId == fbid)
                {
                    LoadGifts();
                    connectToFacebookLabel.SetActive(false);
                    connectToFacebookButton.gameObject.SetActive(false);
                }
                else
                {
                    FB.Logout();
                    ShowConnectToFacebook();
                }
            }
            else
            {
                GameManager.Instance.SocialPlatformsManager.FacebookConnector.CheckConnection(delegate(bool isConnected)
                {
                    // Unity makes a destroyed component compare equal to null; if the popup was
                    // destroyed while the check ran, the UberInfoPanel popup is switched to its
                    // changelog page instead and nothing here is touched.
                    if (this == null)
                    {
                        if (GenericPopupBehaviour.GetPopup("UberInfoPanel") != null)
                        {
                            GenericPopupBehaviour.GetPopup("UberInfoPanel")
                            .GetComponent<UberInfoPopupBehaviour>()
                            .Display(UberInfoPopupBehaviour.Page.Changelog);
                        }
                        return;
                    }
                    if (isConnected)
                    {
                        if (FB.UserId == fbid)
                        {
                            if (FB.IsLoggedIn)
                            {
                                // Friends are initialised only if the connection check left the
                                // user logged in; gifts are loaded either way once the IDs match.
                                GameManager.Instance.friendsManager.Initialize();
                            }
                            LoadGifts();
                            GameManager.Instance.SocialPlatformsManager.SaveFBLoggingData(false);
                            connectToFacebookLabel.SetActive(false);
                            connectToFacebookButton.gameObject.SetActive(false);
                        }
                        else
                        {
                            FB.Logout();
                            ShowConnectToFacebook();
                        }
                    }
                    else
                    {
                        FB.Logout();
                        ShowConnectToFacebook();
                    }
                });
            }
        }
        else
        {
            ShowConnectToFacebook();
        }
        // Uses the width-only camera fit when the page opens; the full fit is applied later, when
        // the transition ends or full-screen mode changes.
        Device.AdjustListCameraToDestinationOnlyWidth(Device.GetCamera(Device.Cameras.List), selectableList);
        // Re-fits the list camera once the panel transition finishes, when the panel has its final
        // layout.
        AddTempTransitionDelegate(PanelTransitionEnd);
        // Resets the gift counter every time the page opens, whatever the load result turns out to
        // be.
        GameManager.Instance.giftsCount = 0;
    }

    /// <summary>
    /// Closes this popup and opens settings through an object that must be named exactly
    /// SettingsPanel in the scene.
    /// </summary>
    public void ConnectToFacebook()
    {
        Close();
        GameObject.Find("SettingsPanel").GetComponent<SettingsPanel>().OnSettingsButton(null);
    }

    /// <summary>
    /// Shows only the loading page while waiting. The ignored IDs passed along are the same list
    /// OnMessageButton adds answered requests to.
    /// </summary>
    private void LoadGifts()
    {
        LoadingPage.SetActive(true);
        MessagesPage.SetActive(false);
        RequestPage.SetActive(false);
        GameManager.Instance.GetNetworkManager().GetPlayerFacebookMessages(GameManager.GetPlayerData().giftsToIgnore, OnGiftsRequestCompleted);
    }

    /// <summary>
    /// A reply that arrives after the popup was destroyed or hidden is dropped, and the loading
    /// page stays as it was. Success with at least one gift turns on gift mode and builds items; an
    /// empty reply or a failure shows the request page.
    /// </summary>
    public void OnGiftsRequestCompleted(GiftRequest req)
    {
        if (this == null)
        {
            return;
        }
        if (!gameObject.activeSelf || !gameObject.activeInHierarchy)
        {
            return;
        }  
        LoadingPage.SetActive(false);
        if (req.Result == Request.ResultType.Success)
        {   
            // Replaces the whole list with the reply, so gifts from an earlier load are not kept.
            gifts = req.gifts;
            if (gifts != null && gifts.Count > 0)
            {
                GameManager.Instance.giftModeEnabled = true;
                CreateItems();
                MessagesPage.SetActive(true);
            }
            else
            {
                RequestPage.SetActive(true);
            }
        }
        else
            RequestPage.SetActive(true);
    }

    /// <summary>
    /// Pairs with the subscription in Start and the removal in OnDestroy.
    /// </summary>
    void OnFullScreenChanged(bool isFullScreen)
    {
        Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), selectableList);
    }

    private void PanelTransitionEnd(UIPanelBase panel, EZTransition transition)
    {
        Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), selectableList);     
    }

    /// <summary>
    /// The list is cleared and the parent panel closed at once, before the friend selector opens
    /// for a gold request.
    /// </summary>
    private void OnSendGoldRequest(IUIObject obj)
    {
        selectableList.ClearList();
        m_parentPanel.CloseImmedietely();
        GenericPopupBehaviour.GetPopup("FriendSelectorPopup").GetComponent<FriendSelectorPopup>().Display(FriendsManager.RequestType.GoldRequest);
    }

    /// <summary>
    /// Same flow as OnSendGoldRequest but opens the selector for a beer request.
    /// </summary>
    private void OnSendBeerRequest(IUIObject obj)
    {
        selectableList.ClearList();
        m_parentPanel.CloseImmedietely();
        GenericPopupBehaviour.GetPopup("FriendSelectorPopup").GetComponent<FriendSelectorPopup>().Display(FriendsManager.RequestType.BeerRequest);
    }

    /// <summary>
    /// Clearing gifts here means a later button press works only on what the next load fills in.
    /// </summary>
    public override void ClosePage()
    {
        gifts.Clear();
        selectableList.ClearList();
        GameManager.Instance.TrySendGiftsUpdate();
        GameManager.Instance.giftModeEnabled = false;
    }

    /// <summary>
    /// Walks gift types by their integer values from GoldGift to MysteryGift, so the enum must keep
    /// those types contiguous. For each type the first gift sets the shown name and picture; each
    /// later gift from a new sender raises count and adds a picture. Example: GoldGift gifts from
    /// senders A, B, A give name A, ids [A, B], count 1 and two pictures.
    /// </summary>
    private void CreateItems()
    {
        selectableList.ClearList();
        for(int i = (int)Gift.GiftType.GoldGift; i <= (int)Gift.GiftType.MysteryGift; i++)
        {
            string name = string.Empty;
            int count = 0;
            List<string> pictures = new List<string>();
            List<long> ids = new List<long>();
            Gift.GiftType type = (Gift.GiftType)i;
            foreach(Gift gift in gifts)
            {
                if((int)gift.type == i)
                {
                    if(name.Length == 0)
                    {
                        FriendsManager.Friend givenSender = GameManager.Instance.friendsManager.GetFriend(gift.senderFBID);
                        ids.Add(gift.senderFBID);
                        if(givenSender != null)
                        {
                            // Names longer than 12 characters are cut to their first 12; an empty
                            // name, or a sender not found among friends, shows as Anonymous.
                            name = (givenSender.name.Length > 12) 
                                   ? givenSender.name.Substring(0, 12) 
                                   : (givenSender.name.Length > 0) 
                                       ? givenSender.name
                                       : "Anonymous";
                            pictures.Add(givenSender.pictureURL);
                        }
                        else
                        {
                            pictures.Add(string.Empty);
                            name = "Anonymous";
                        }
                    }
                    else
                    {
                        if(!ids.Contains(gift.senderFBID))
                        {   
                            count++;
                            ids.Add(gift.senderFBID);
                            // At most four picture URLs are kept; the frame loop below shows up to
                            // three.
                            if(pictures.Count < 4)
                            {           
                                FriendsManager.Friend sender = GameManager.Instance.friendsManager.GetFriend(gift.senderFBID);
                                if(sender != null) pictures.Add(sender.pictureURL);
                                else pictures.Add(string.Empty);                                
                            }                         
                        }
                    }
                }
            }
            // An item is built only for types that had at least one gift, since name is set by the
            // first match.
            if(name.Length != 0)
            {      
                GameObject item = Instantiate(MessageItemTemplate) as GameObject;
                // The type is stored on the item container so OnMessageButton can read it back
                // from the pressed button's parent.
                item.GetComponent<UIListItemContainer>().Data = type;
                SetMessageText(item.transform.FindChild("Message").GetComponent<SpriteText>(), type, count, name);      
                item.transform.FindChild("Title").GetComponent<SpriteText>().Text = GetTitleFor(type);
                // Request titles keep the template colour; the other types get a green tint.
                if(type != Gift.GiftType.BeerRequest && type != Gift.GiftType.GoldRequest)
                    item.transform.FindChild("Title").GetComponent<SpriteText>().Color = new Color(206/255f,235/255f,81/255f,1);
                item.transform.FindChild("Title").GetComponent<SpriteText>().Text = GetTitleFor(type);
                // Gift items use SendButton and hide CollectButton; request items use
                // CollectButton, with icon frame 0 for beer and 1 for gold, and hide SendButton. A
                // MysteryGift item gets no button handler here.
                if(i == (int)Gift.GiftType.BeerGift || i == (int)Gift.GiftType.GoldGift)
                {               
                    item.transform.FindChild("SendButton").GetComponent<UIButton>().AddValueChangedDelegate(OnMessageButton);
                    item.transform.FindChild("CollectButton").gameObject.SetActive(false);
                }
                else if(i == (int)Gift.GiftType.BeerRequest || i == (int)Gift.GiftType.GoldRequest)
                {
                    item.transform.FindChild("CollectButton").GetComponent<UIButton>().AddValueChangedDelegate(OnMessageButton);
                    PackedSprite sprite = item.transform.FindChild("CollectButton").FindChild("Icon").GetComponent<PackedSprite>();
                    int frame = 0;
                    int getframe;
                    if (i == (int) Gift.GiftType.BeerRequest)
                    {
                        getframe = 0;
                    } else
                    {
                        getframe = 1;
                    }
                    sprite.SetFrame(frame, getframe); 
                    item.transform.FindChild("SendButton").gameObject.SetActive(false);
                }
                // Picks the image frame from the raw type integer: 2 gives frame 0, 3 gives frame
                // 1, anything else frame 2, which also enlarges the image to 1.5 and blacks the
                // item sprite.
                int frameNum = (i == 2) ? 0 : (i == 3) ? 1 : 2; 
                item.transform.FindChild("Image").GetComponent<PackedSprite>().SetFrame(0, frameNum);
                if (frameNum == 2)
                {
                    item.transform.FindChild("Image").localScale = new Vector3(1.5f, 1.5f, 1.5f);
                    Vector3 localVector = item.transform.FindChild("Image").localPosition;
                    item.transform.FindChild("Image").localPosition = localVector;
                    item.GetComponent<PackedSprite>().SetColor(Color.black);
                }
                // Frame1 to Frame3 are shown only when a picture exists for that slot, and each
                // picture downloads in its own coroutine.
                for(int j = 0; j < 3; j++)
                {
                    if(pictures.Count > j)
                    {
                        item.transform.FindChild("Frame" + (j+1).ToString()).gameObject.SetActive(true);
                        this.StartSecureCoroutine(LoadPicture(item.transform.FindChild("Frame" + (j+1).ToString()).FindChild("Picture").GetComponent<PackedSprite>(), pictures[j]), null);
                    }
                    else
                        item.transform.FindChild("Frame" + (j+1).ToString()).gameObject.SetActive(false);
                }
                selectableList.AddItem(item);
                item.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Request items reply to every distinct sender and mark each answered gift as ignored so a
    /// later load can exclude it; gift items collect all gifts of their type. The pressed item is
    /// then removed, and an empty list switches to the request page.
    /// </summary>
    private void OnMessageButton(IUIObject obj)
    {
        Gift.GiftType type = (Gift.GiftType)obj.transform.parent.GetComponent<UIListItemContainer>().Data;
        EditUIManager editManager = ImportantGameObjectHolder.editUIManager;    
        if(type == Gift.GiftType.BeerRequest || type == Gift.GiftType.GoldRequest)
        {    
            List<Gift> giftsToRespond = new List<Gift>();
            foreach(Gift gift in gifts)
            {
                if(gift.type == type)
                {
                    giftsToRespond.Add(gift);
                    GameManager.GetPlayerData().AddGiftToIgnored(gift.giftId);                 
                }           
            }

            List<long> idsList = new List<long>();
            for(int i = 0; i < giftsToRespond.Count; i++)
            {  
                if(!idsList.Contains(giftsToRespond[i].senderFBID)) idsList.Add(giftsToRespond[i].senderFBID);
            }

            // Sender IDs go out in batches of 50. With 120 IDs there are 3 batches: 50, 50, then
            // 120 % 50 = 20. With 100 IDs the second batch is 50, because the modulo branch is
            // taken only when the batch end passes the count.
            int requestsNum = Mathf.CeilToInt(idsList.Count / 50.0f);
            for(int i = 0; i < requestsNum; i++)
            {
                int count = (idsList.Count < ((i*50)+50)) ? (idsList.Count % 50) : 50;

                // Every batch receives the full giftsToRespond list as its data, not just the
                // gifts of that batch's senders.
                GameManager.Instance.friendsManager.SendRequestsToFriends(
                    idsList.GetRange((i*50), count), 
                    (type == Gift.GiftType.BeerRequest) ? FriendsManager.RequestType.BeerGift : FriendsManager.RequestType.GoldGift, 
                    OnRequestsSent,
                    giftsToRespond);
            }
            // Amount 0 with a request type makes the floating text the sent message rather than a
            // currency amount.
            ShowFloatingMessage(0, type, obj.transform);
        }
        else if(type == Gift.GiftType.BeerGift || type == Gift.GiftType.GoldGift)
        {
            // Example: two GoldGift gifts of 10 and 25 accept both and store 35 gold in one call.
            int amount = 0;
            foreach(Gift gift in gifts)
            {
                if(gift.type == type)
                {
                    GameManager.GetPlayerData().AcceptGiftFromMessageBox(gift);
                    amount += gift.resourceAmount;        
                }
            }  
            ShowFloatingMessage(amount, type, obj.transform);
            GameManager.GetPlayerData().StoreCurrency((type == Gift.GiftType.BeerGift) 
                                                        ? BuildingStats.BuildingProductionType.Beer 
                                                        : BuildingStats.BuildingProductionType.Gold, 
                                                        amount);
            if(editManager != null) editManager.UpdatePlayerData();   
        }
        selectableList.RemoveItem(obj.transform.parent.GetComponent<UIListItemContainer>(), true, true);
        // The last item removed ends gift mode and sends the gift update at once, without waiting
        // for ClosePage.
        if(selectableList.Count == 0)
        {
            MessagesPage.SetActive(false);
            RequestPage.SetActive(true);
            GameManager.Instance.giftModeEnabled = false;
            GameManager.Instance.TrySendGiftsUpdate();
        }
    }

    /// <summary>
    /// Does nothing if no prefab is set. The text is centred over the target by shifting it left by
    /// half its width, raised 40 units and moved 0.1 toward the camera, and destroyed after one
    /// second.
    /// </summary>
    public void ShowFloatingMessage(int resourceAmount, Gift.GiftType type, Transform transform)
    {
        if(FloatingMessagePrefab != null)
        {
            GameObject goldMessage = Instantiate(FloatingMessagePrefab) as GameObject;
            goldMessage.transform.parent = base.transform;
            string text = (type == Gift.GiftType.GoldGift) 
                            ? ("+" + resourceAmount + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Gold)) 
                            : (type == Gift.GiftType.BeerGift) 
                                ? ("+" + resourceAmount + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Beer))
                                : "{message_sent}";
            goldMessage.GetComponent<SpriteText>().Text = text;
            Vector3 textOffset = new Vector3(-goldMessage.GetComponent<SpriteText>().GetWidth(goldMessage.GetComponent<SpriteText>().Text)* 0.5f, 40, -0.1f);
            goldMessage.transform.position = transform.position + textOffset;
            goldMessage.GetComponent<UIPanel>().BringIn();
            Destroy(goldMessage, 1);
        }
    }

    /// <summary>
    /// Fills the $count and $name placeholders. Count is the number of distinct senders besides the
    /// named one, so any count above zero picks the others variant of the text; mystery gifts use
    /// one text whatever the count, and unknown types get empty text.
    /// </summary>
    private void SetMessageText(SpriteText message, Gift.GiftType type, int count, string name)
    {
        Dictionary<string, string> replaceWords;
        replaceWords = new Dictionary<string, string>()
        {
            {"$count", count.ToString()},
            {"$name", name}
        };
        switch(type)
        {
            case Gift.GiftType.BeerGift:                
                if(count > 0)
                    message.SetText("{message_got_beer_others}", replaceWords);
                else
                    message.SetText("{message_got_beer}", replaceWords);
                break;            
            case Gift.GiftType.GoldGift:
                if(count > 0)
                    message.SetText("{message_got_gold_others}", replaceWords);
                else
                    message.SetText("{message_got_gold}", replaceWords);
                break;            
            case Gift.GiftType.BeerRequest:
                if(count > 0)
                    message.SetText("{message_others_out_of_beer}", replaceWords);
                else
                    message.SetText("{message_is_out_of_beer}", replaceWords);
                break;            
            case Gift.GiftType.GoldRequest:
                if(count > 0)
                    message.SetText("{message_others_out_of_gold}", replaceWords);
                else
                    message.SetText("{message_is_out_of_gold}", replaceWords);
                break;
            case Gift.GiftType.MysteryGift:
                   message.SetText("{message_received_mystery_gift}", replaceWords);
                break;    
            default: message.Text = string.Empty; break;
        }
    }

    /// <summary>
    /// Both request types share the same title key.
    /// </summary>
    private string GetTitleFor(Gift.GiftType type)
    {
        switch(type)
        {
            case Gift.GiftType.BeerGift: return "{message_beer_from_friends}";
            case Gift.GiftType.GoldGift: return "{message_gold_from_friends}";
            case Gift.GiftType.BeerRequest: return "{message_help_your_friends}";
            case Gift.GiftType.GoldRequest: return "{message_help_your_friends}";
            case Gift.GiftType.MysteryGift: return "{message_mystery_gift}";
            default: return string.Empty;
        }
    }

    /// <summary>
    /// The sprite stays hidden while downloading and is shown only if it still exists and a texture
    /// arrived; otherwise it stays hidden. The download is disposed in both cases.
    /// </summary>
    private IEnumerator LoadPicture(PackedSprite picture, string pictureURL)
    {
        picture.gameObject.SetActive(false);
        WWW www = new WWW(pictureURL);
        yield return www;
        if(picture != null && picture.renderer != null && picture.gameObject != null && www.texture != null)
        {
            picture.renderer.material.mainTexture = www.texture;
            picture.gameObject.SetActive(true);
        }
        www.Dispose();
    }

    /// <summary>
    /// Accepts every gift passed in as data. Called from OnMessageButton, the request type is
    /// always BeerGift or GoldGift, so the update is always attempted; other types send it only
    /// outside gift mode.
    /// </summary>
    private void OnRequestsSent(bool cancelled, List<long> idsList, FriendsManager.RequestType requestType, object data)
    {
        List<Gift> gifts = (List<Gift>)data;
        foreach(Gift gift in gifts)
        {
            GameManager.GetPlayerData().AcceptGiftFromMessageBox(gift);
        }
        if(!GameManager.Instance.giftModeEnabled || requestType == FriendsManager.RequestType.BeerGift || requestType == FriendsManager.RequestType.GoldGift)
            GameManager.Instance.TrySendGiftsUpdate();
    }

    private void OnDestroy()
    {
        Device.FullScreenChangedEvent -= OnFullScreenChanged;
    }

    /// <summary>
    /// Hides every content page, loading included, so only the connect prompt is left visible.
    /// </summary>
    void ShowConnectToFacebook()
    {
        LoadingPage.SetActive(false);
        MessagesPage.SetActive(false);
        RequestPage.SetActive(false);
        connectToFacebookLabel.SetActive(true);
        connectToFacebookButton.gameObject.SetActive(true);
    }
}
