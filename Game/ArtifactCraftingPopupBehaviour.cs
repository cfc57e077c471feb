/*
 * Runs the artifact crafting popup. Display reads the storage and player data and then sets the
 * nectar and gem prices, which basic-craft controls are visible, the preview icons for each master
 * type and a daily-rotating set of special-artifact icons, and finally shows the panel. Clicking a
 * master icon stores the chosen type, highlights the matching frame and refreshes the master
 * button. That button's label, colour and shine depend on crafting tokens and on a cached
 * craft-artifact discount event. A craft click spends currency through the player model, asks
 * GameManager to craft, and hides the panel behind a black fade until OnReceiveHashFromServer
 * shows the result in the item craft popup. When the player cannot pay, a currency transaction
 * opens instead, and its handlers redisplay the panel and retry the craft on success.
 */
using System;
using SOLNOZO.Model;
using UnityEngine;

public class ArtifactCraftingPopupBehaviour : GenericPopupBehaviour
{
    // -----------------
    // Public Properties
    // -----------------

    // Buttons
    public GameObject BasicItemBuyButton;
    public GameObject BasicItemShowButton;
    public GameObject BasicItemBuyLockedText;
    public GameObject MasterItemBuyButton;

    // Texts
    public GameObject FullStorageText;

    // Basic Artifact
    public SpriteLoader BasicPicture;

    // Item Craft Panel
    public ItemCraftPopupBehaviour ItemCraftPopup;

    // --------------------
    // Private Properties
    // --------------------

    [SerializeField]
    private UIButton m_helpButton;

    // master crafting
    [SerializeField]
    private Color masterCraftingGemColor;
    [SerializeField]
    private Color masterCraftingTokenColor;
    [SerializeField]
    private SpriteText masterCraftingSubtext;
    [SerializeField]
    private GameObject masterCraftingShine;
    [SerializeField]
    private SpriteText masterCraftingLabel;
    [SerializeField]
    private ArtifactCraftingFrameBehaviour[] masterFrames;
    [SerializeField]
    private ArtifactCraftingSpecialIconBehaviour[] masterIcons;
    [SerializeField]
    private ArtifactCraftingSpecialIconBehaviour[] specialIcons;

    [SerializeField]
    private GameObject m_masterSelectTypeLabel;
    [SerializeField]
    private GameObject m_basicDesc;
    [SerializeField]
    private GameObject m_masterDescNoDiscount;
    [SerializeField]
    private GameObject m_masterDescWithDiscount;
    [SerializeField]
    private SpriteText m_masterDescOldPrice;
    [SerializeField]
    private SpriteText m_masterDescDiscount;

    /// <summary>
    /// Set to true by a completed Display and to false by Close, ProposeToBuyCurrency or
    /// OnShowMeNectarClicked; Update only checks the discount expiry while it is set, and a special
    /// icon click only closes the panel first when it is set.
    /// </summary>
    private bool isPanelVisible;

    /// <summary>
    /// Where the popup was opened from. Close reopens the artifact storage panel only for Storage,
    /// and the field keeps its default Storage until a Display call passes a state.
    /// </summary>
    public enum From
    {
        Storage,
        Map
    };

    /// <summary>
    /// Assigned by Display and read by every fullness check, picture callback and craft method, so
    /// none of those may run before the first Display.
    /// </summary>
    private SOLNOZO.Model.ArtifactStorage storageRef;

    /// <summary>
    /// -1 means no master type is chosen; otherwise it holds the clicked icon's artifact type as an
    /// int, which is also the index of the master frame that gets highlighted.
    /// </summary>
    private int m_selectedMasterType = -1;
    /// <summary>
    /// Cached for UpdateShine, which shows the shine when either flag is set; this one only changes
    /// when AdaptMasterCraftingButton runs, that is while a type is selected and storage has room.
    /// </summary>
    private bool m_hasMasterTokens;
    private bool m_isDiscount;

    // current state of the panel
    private From state;

    // ------------------
    // Public Methods
    // ------------------
    public void Display(ArtifactStorage storage)
    {
        // Reuses the origin stored by the previous Display, so the transaction handlers reopen the
        // panel with the same return path.
        Display(storage, this.state);
    }

    public void Display(ArtifactStorage storage, From state)
    {
        // If another notification panel is on screen, nothing changes, including storageRef and
        // state.
        if (!GameManager.Instance.notificationManager.IsScreenEmpty())
        {
            return;
        }

        this.storageRef = storage;

        // Fetched without activating it, so OnReceiveHashFromServer has a reference to show once
        // the server answers.
        ItemCraftPopup = GetPopupWithoutActivation("Item Craft Panel").GetComponent<ItemCraftPopupBehaviour>();

        // storageRef is assigned above because UpdateBasicPicture reads it when the picture is
        // delivered to the callback.
        BasicPicture.Load(UpdateBasicPicture);
        UpdateMasterArtifactIcons();
        UpdateSpecialArtifactIcons();

        this.state = state;

        // Makes this component the invocation target of each button, so the buttons' handlers run
        // here.
        BasicItemBuyButton.GetComponent<UIButton>().scriptWithMethodToInvoke = this;
        MasterItemBuyButton.GetComponent<UIButton>().scriptWithMethodToInvoke = this;
        BasicItemShowButton.GetComponent<UIButton>().scriptWithMethodToInvoke = this;
        m_helpButton.scriptWithMethodToInvoke = this;

        // The cached discount only goes into the gem price; the nectar price for the basic craft
        // takes no discount.
        EventData discount = GameManager.Instance.CachedDiscountEventData;

        BasicItemBuyButton.transform.GetChild(0).GetComponent<SpriteText>().Text =
            WorldStats.GetInstance().GetArtifactPriceStats(Artifact.CurrentVersion).GetPriceInNectar() +
            " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Nectar);

        MasterItemBuyButton.transform.GetChild(0).GetComponent<SpriteText>().Text =
            WorldStats.GetInstance().GetArtifactPriceStats(Artifact.CurrentVersion).GetPriceInGems(discount) +
            " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Gems);

        // Basic crafting is offered only when the player has some nectar capacity and the storage
        // has room; otherwise the locked text and the show-nectar button appear, but only while
        // storage is not full, so a full storage shows neither and relies on FullStorageText.
        if (GameManager.GetPlayerData().GetNectarCapacity() > 0 && !storage.IsFull())
        {
            BasicItemBuyButton.SetActive(true);
            BasicItemBuyLockedText.SetActive(false);
            BasicItemShowButton.SetActive(false);
        }
        else
        {
            BasicItemBuyButton.SetActive(false);
            BasicItemBuyLockedText.SetActive(!storage.IsFull());
            BasicItemShowButton.SetActive(!storage.IsFull());
        }

        // Check if storage is full
        FullStorageText.SetActive(storage.IsFull());
        m_basicDesc.SetActive(!storage.IsFull());

        // UpdateMasterBuyButton refreshes the description only when the button becomes newly
        // visible, so the description is refreshed again here for the other cases.
        UpdateMasterBuyButton();
        UpdateMasterDiscriptionLabel();

        this.isPanelVisible = true;

        base.Display();
    }

    private void UpdateMasterBuyButton()
    {
        // The master button needs free storage and a selected type; with no type chosen, the
        // select-type label takes its place.
        if (!storageRef.IsFull() && this.m_selectedMasterType >= 0)
        {
            // A hidden button means the description may still show the state from before a type
            // was chosen, and the discount check depends on the selection.
            if (!this.MasterItemBuyButton.activeSelf)
            {
                UpdateMasterDiscriptionLabel();
            }
            this.MasterItemBuyButton.SetActive(true);
            AdaptMasterCraftingButton();
        }
        else
        {
            this.MasterItemBuyButton.SetActive(false);
        }

        this.m_masterSelectTypeLabel.SetActive(!storageRef.IsFull() && m_selectedMasterType < 0);
    }

    private void UpdateMasterDiscriptionLabel()
    {
        EventData discount = GameManager.Instance.CachedDiscountEventData;
        // True only when the player has neither master nor super crafting tokens, a
        // Discount_Craft_Artifact event is cached and a master type is selected. Example: one
        // master token plus an active discount gives false, so the plain description shows.
        this.m_isDiscount = !(GameManager.GetPlayerData().MasterArtifactCraftingTokens > 0
                              || GameManager.GetPlayerData().SuperArtifactCraftingTokens > 0
                              || discount == null
                              || discount.type != EventData.Type.Discount_Craft_Artifact
                              || this.m_selectedMasterType < 0);
        if (!this.m_isDiscount)
        {
            this.m_masterDescNoDiscount.SetActive(!storageRef.IsFull());
            this.m_masterDescWithDiscount.SetActive(false);
        }
        else
        {
            this.m_masterDescNoDiscount.SetActive(false);
            this.m_masterDescWithDiscount.SetActive(!storageRef.IsFull());
            // A null discount yields the undiscounted gem price, shown as the old price next to
            // the discount percentage.
            this.m_masterDescOldPrice.Text = WorldStats.GetInstance().GetArtifactPriceStats(Artifact.CurrentVersion).GetPriceInGems(null) +
                " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Gems);
            this.m_masterDescDiscount.Text = discount.GetDiscountProcent();
        }
        // The shine also depends on m_hasMasterTokens, which keeps the value from the last
        // AdaptMasterCraftingButton call.
        UpdateShine();
    }

    private void UpdateSpecialArtifactIcons()
    {
        // count must be positive, since both the modulo and the spacing divide by it.
        int count = WorldStats.GetInstance().GetArtifactSpecialCount();
        int start = GameManager.GetTimeNowInDays() % count;

        for (int i = 0; i < this.specialIcons.Length; i++)
        {
            // Spreads the icons evenly across the special types, rotating by one each day.
            // Example: count 12, three icons, day 40 gives start 4 and step 4, so indices 4, 8 and
            // 0. If count is smaller than the icon count, the step is 0 and every icon shows the
            // same entry.
            int current = (start + i * (count / this.specialIcons.Length)) % count;
            ArtifactSpecialStats stats = WorldStats.GetInstance().GetArtifactSpecialStats(current);
            // ReplaceHex combines the fixed template with the special index into the id of a
            // display-only artifact built from the string below.
            string adaptedId = SOLNOZO.Model.Craft.ReplaceHex("ffffffffffffffff", current, 8, 4);

            Artifact artifact = Artifact.FromString("1:" + adaptedId + ":3:0:0:1:-1", null);
            this.specialIcons[i].Display(artifact, true);

            // Subscribes only while the event is empty, so repeated Display calls do not add the
            // handler again.
            if (this.specialIcons[i].OnArtifactIconClicked == null)
            {
                this.specialIcons[i].OnArtifactIconClicked += this.OnSpecialArtifactIconClicked;
            }
        }
    }

    private void UpdateMasterArtifactIcons()
    {
        // Icon i gets a preview artifact built with i in its id. The click handler uses that
        // artifact's type as the frame index, so icon order and frame order must match the type
        // values.
        for (int i = 0; i < this.masterIcons.Length; i++)
        {
            string adaptedId = SOLNOZO.Model.Craft.ReplaceHex("ffffffffff123456", i, 7, 1);
            Artifact artifact = Artifact.FromString("1:" + adaptedId + ":2:0:0:1:-1", null);
            // false hides the effect sprites on the master previews.
            this.masterIcons[i].Display(artifact, false);

            if (this.masterIcons[i].OnArtifactIconClicked == null)
            {
                this.masterIcons[i].OnArtifactIconClicked += this.OnMasterArtifactIconClicked;
            }
        }
    }

    public void Update()
    {
        // While the panel is shown, each frame checks whether a cached craft-artifact discount has
        // ended; if so, it clears the cache and closes the panel so no stale discounted price
        // stays visible.
        if (this.isPanelVisible && GameManager.Instance.CachedDiscountEventData != null &&
            GameManager.Instance.CachedDiscountEventData.type == EventData.Type.Discount_Craft_Artifact)
        {
            // Integer division truncates toward zero, so a difference of -500 ms gives 0 and the
            // panel stays; it closes once the end time is at least one full second past, for
            // example -1500 ms gives -1.
            int timeleft = (int)((GameManager.Instance.CachedDiscountEventData.GetEndTimeInMiliseconds() - GameManager.GetTimeNowInMiliseconds()) / 1000);
            if (timeleft < 0)
            {
                GameManager.Instance.CachedDiscountEventData = null;
                Close();
            }
        }

        base.Update();
    }

    private void OnSpecialArtifactIconClicked(Artifact artifact)
    {
        if (isPanelVisible)
        {
            // The details popup opened with Origin.CraftingPopup redisplays this crafting panel
            // when it closes.
            CloseWithoutFading();
        }

        GameObject popup = GetPopup("Artifact Details Panel");
        ArtifactDetailsPopupBehaviour details = popup.GetComponent<ArtifactDetailsPopupBehaviour>();
        details.Display(artifact, ArtifactDetailsPopupBehaviour.Origin.CraftingPopup);
    }

    private void OnMasterArtifactIconClicked(Artifact artifact)
    {
        // Highlights the frame at the selected type's index and clears all others.
        this.m_selectedMasterType = (int) artifact.GetArtifactType();
        for (int i = 0; i < this.masterFrames.Length; i++)
        {
            this.masterFrames[i].SetState(i == this.m_selectedMasterType);
        }

        UpdateMasterBuyButton();
    }

    private void UpdateBasicPicture(GameObject picture)
    {
        // Uses the same condition as the basic buy button: full colour when basic crafting is
        // possible, grey at 0.44 otherwise, for the picture and its first child.
        if (GameManager.GetPlayerData().GetNectarCapacity() > 0 && !storageRef.IsFull())
        {
            picture.GetComponent<PackedSprite>().SetColor(new Color(1f, 1f, 1f));
            picture.transform.GetChild(0).GetComponent<PackedSprite>().SetColor(new Color(1f, 1f, 1f));
        }
        else
        {
            picture.GetComponent<PackedSprite>().SetColor(new Color(0.44f, 0.44f, 0.44f));
            picture.transform.GetChild(0).GetComponent<PackedSprite>().SetColor(new Color(0.44f, 0.44f, 0.44f));
        }
    }

    private void UpdateMasterPicture(GameObject picture)
    {
        // Dims the picture and its child named Front to 0.44 grey when storage is full.
        if (!storageRef.IsFull())
        {
            picture.GetComponent<PackedSprite>().SetColor(new Color(1f, 1f, 1f));
            picture.transform.FindChild("Front").GetComponent<PackedSprite>().SetColor(new Color(1f, 1f, 1f));
        }
        else
        {
            picture.GetComponent<PackedSprite>().SetColor(new Color(0.44f, 0.44f, 0.44f));
            picture.transform.FindChild("Front").GetComponent<PackedSprite>().SetColor(new Color(0.44f, 0.44f, 0.44f));
        }
    }

    /// <summary>
    /// Adapts the colors and label of the master artifact crafting button.
    /// </summary>
    private void AdaptMasterCraftingButton()
    {
        // Only master tokens are counted here; any positive count switches the button to the free,
        // token-coloured variant.
        int tokens = GameManager.GetPlayerData().MasterArtifactCraftingTokens;
        m_hasMasterTokens = tokens > 0;

        if (!m_hasMasterTokens)
        {
            EventData discount = GameManager.Instance.CachedDiscountEventData;
            int priceInGem = WorldStats.GetInstance().GetArtifactPriceStats(Artifact.CurrentVersion).GetPriceInGems(discount);

            // show gems
            this.masterCraftingLabel.Text = priceInGem + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Gems);
            this.masterCraftingSubtext.gameObject.SetActive(false);

            // colorize the gem button
            MasterItemBuyButton.GetComponent<UIButton>().SetColor(masterCraftingGemColor);
        }
        else
        {
            this.masterCraftingLabel.Text = "{FREE}";
            this.masterCraftingSubtext.gameObject.SetActive(true);
            // Passes the token count in for the $qt placeholder of the free-crafting text.
            this.masterCraftingSubtext.SetText("{free_crafting}", "$qt", tokens.ToString(), false);

            // colorize the token button
            MasterItemBuyButton.GetComponent<UIButton>().SetColor(masterCraftingTokenColor);
        }

        UpdateShine();
    }

    private void UpdateShine()
    {
        this.masterCraftingShine.SetActive(m_hasMasterTokens || m_isDiscount);
    }

    public override void Close()
    {
        // Cleared before closing so Update stops its discount check.
        this.isPanelVisible = false;
        base.Close();

        // Only a popup opened from storage returns to the storage panel.
        if (this.state == From.Storage)
        {
            GameObject machoo = GetPopup("ArtifactStoragePanel");
            ArtifactStoragePopupBehaviour storage = machoo.GetComponent<ArtifactStoragePopupBehaviour>();
            storage.Display();
        }
    }

    public void ProposeToBuyCurrency(bool forMaster)
    {
        this.isPanelVisible = false;

        // base.Close is used so this class's Close does not reopen the storage panel before the
        // transaction.
        base.Close();
        Player player = GameManager.GetPlayerData();

        EventData discount = GameManager.Instance.CachedDiscountEventData;
        // Starts a purchase of the crafting currency for the full price. Gems (with the cached
        // discount) are used for a master craft and nectar for a basic one; the matching handler
        // retries the craft.
        TransactionsHelper.StartTransaction(
                forMaster ? ShopStats.Currency.Gems : ShopStats.Currency.Nectar,
                forMaster ? WorldStats.GetInstance().GetArtifactPriceStats(Artifact.CurrentVersion).GetPriceInGems(discount)
                          : WorldStats.GetInstance().GetArtifactPriceStats(Artifact.CurrentVersion).GetPriceInNectar(),
                forMaster ? new OnTransactionFinishedHandler(OnTransactionCurrencyForMasterFinishedHandler)
                          : new OnTransactionFinishedHandler(OnTransactionCurrencyForBasicFinishedHandler),
                null,
                TransactionsHelper.TransactionType.Currencies);
    }

    public void OnTransactionCurrencyForBasicFinishedHandler(TransactionsHelper helper)
    {
        // After a cancel or success, the panel is redisplayed with its previous origin, unless the
        // cancel was for exceeded capacity.
        if (helper.Canceled || helper.Success)
        {
            if (helper.CancellingReason != TransactionsHelper.Reason.CapacityExceeded)
            {
                Display();
            }
        }

        // On success, the craft is retried; this runs even when the redisplay above returned
        // early, in which case storageRef is the previous storage.
        if (helper.Success)
        {
            OnCraftClicked();
        }
    }

    public void OnTransactionCurrencyForMasterFinishedHandler(TransactionsHelper helper)
    {
        if (helper.Canceled || helper.Success)
        {
            if (helper.CancellingReason != TransactionsHelper.Reason.CapacityExceeded)
            {
                Display();
            }
        }

        if (helper.Success)
        {
            OnGemCraftClicked();
        }
    }

    public void OnCraftClicked()
    {
        // Checked before spending, so a full storage never consumes currency.
        if (storageRef.IsFull())
        {
            DetailsPopupBehaviour.DisplayDetails("{Item_Craft_InventoryFull}", false);
            return;
        }

        // The basic craft passes -1 as its type. A false result from the player model is answered
        // by offering a currency purchase.
        if (GameManager.GetPlayerData().CraftArtifact(Craft.CraftingType.BasicArtifact, -1))
        {
            // The server reply comes back through OnReceiveHashFromServer, which shows the crafted
            // item.
            GameManager.Instance.CraftArtifact(Craft.CraftingType.BasicArtifact, false, this.OnReceiveHashFromServer);
            CloseWithoutFading();
            // Registers this panel as on screen so other notification panels are held back while
            // crafting is pending; OnReceiveHashFromServer takes it off again.
            if (GameManager.Instance.notificationManager != null)
            {
                GameManager.Instance.notificationManager.SetPanelOnScreen(this.gameObject);
            }
            MapManager.FadeBlackBackground(0.0f, 0.6f, 0.2f, -1f, -1f, 1, true, "{item_craft_preparing}");
        }
        else
        {
            ProposeToBuyCurrency(false);
        }
    }

    public void OnGemCraftClicked()
    {
        if (storageRef.IsFull())
        {
            MessagePopupBehaviour.DisplayMessage("{message_inventoryfull_title}", "{message_inventoryfull_text}", "{ok}", null);
            return;
        }

        // A master craft needs a chosen type; this guard matters because the method is also
        // reached from the transaction handler.
        if (m_selectedMasterType < 0)
        {
            MessagePopupBehaviour.DisplayMessage("{message_selectartifact_title}", "{message_selectartifact_text}", "{ok}", null);
            return;
        }

        SOLNOZO.Model.Player player = GameManager.Instance.PlayerData;
        int tokens = player.MasterArtifactCraftingTokens;
        if (player.CraftArtifact(Craft.CraftingType.MasterArtifact, m_selectedMasterType))
        {
            // Compares token counts from before and after the craft. Example: 2 tokens before and
            // 1 after means a free token craft; a gem craft leaves the count unchanged and gives
            // false.
            bool freeCraft = tokens != player.MasterArtifactCraftingTokens;
            GameManager.Instance.CraftArtifact(Craft.CraftingType.MasterArtifact, freeCraft, this.OnReceiveHashFromServer);
            CloseWithoutFading();
            if (GameManager.Instance.notificationManager != null)
            {
                GameManager.Instance.notificationManager.SetPanelOnScreen(this.gameObject);
            }
            MapManager.FadeBlackBackground(0.0f, 0.6f, 0.2f, -1f, -1f, 1, true, "{item_craft_preparing}");
        }
        else
        {
            ProposeToBuyCurrency(true);
        }
    }

    public void OnReceiveHashFromServer(BuyRequest request)
    {
        // The reply can arrive after this object is destroyed; Unity's overloaded null comparison
        // catches that case before the notification manager is touched.
        if (this != null && this.gameObject != null)
        {
            if (GameManager.Instance.notificationManager != null)
            {
                GameManager.Instance.notificationManager.SetPanelOffScreen(this.gameObject);
            }
        }

        MapManager.FadeBlackBackground(0.0f, 0.6f, 0.2f, -1.7f, -1f, 1, true, string.Empty);

        // The result popup appears only for a successful request that carries an artifact; player
        // data refresh and autosave resume happen in every case.
        if (request.Result == Request.ResultType.Success && request.artifactCrafted != null)
        {
            this.ItemCraftPopup.Display(request.craftingType == Craft.CraftingType.MasterArtifact, request.artifactCrafted);
        }

        ImportantGameObjectHolder.editUIManager.UpdatePlayerData();
        GameManager.Instance.ResumePlayerDataAutosave();
    }

    public void OnShowMeNectarClicked()
    {
        // Switching to Map keeps a later Close from reopening the storage panel, and base.Close
        // skips that redirect now.
        this.state = From.Map;
        this.isPanelVisible = false;
        base.Close();

        // go to the Shop and show the nectar item
        ImportantGameObjectHolder.editUIManager.ShowItemInShop((int)ShopStats.Currency.Nectar, ShopStats.Category.Resources);
    }

    private void OnHelpButton()
    {
        // Closes this panel without fading before the help panel opens on its artifacts page.
        CloseWithoutFading();
        GetPopup("Help Panel").GetComponent<HelpPopupBehaviour>().Display(HelpPopupBehaviour.Page.Artifacts);
    }
}
