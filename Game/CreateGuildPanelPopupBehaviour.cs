/*
 * Runs one popup that either creates a new guild or edits an existing one, depending on which
 * Display overload opened it. Display(bool) switches to create mode and resets the controls, while
 * Display(Guild, Page) loads the guild's name, emblem, country, privacy, minimum crowns and war
 * flag into them. Both overloads fill the emblem scroll list with placeholders the first time;
 * InitEmblemsCreateGuild swaps each one for a real emblem as the resource manager delivers it. The
 * selected emblem is highlighted by scaling it to 1.25 and moving it to z -0.3. The main button
 * sends a create or update request, and OnGuildDataRequestCompleteHandler charges 20000 gold on
 * creation, shows a result message and routes back to the guild panel or this popup.
 */
using SOLNOZO.Model;
using System;
using System.Collections.Generic;
using UnityEngine;

public class CreateGuildPanelPopupBehaviour : GenericPopupBehaviour
{
    /// <summary>
    /// Upper bound for minCrownsValue, applied both by the click handler and by the held-button
    /// repeat in FixedUpdate.
    /// </summary>
    protected const int MAX_CROWNS_LIMIT = 50000;

    public UIScrollList selectableList;
    public UITextField GuildNameInputField;
    public UIButton EmblemArrowLeft, EmblemArrowRight;
    public UIButton CreateGuildButton;
    
    public UIButton ChooseCountryButton;
    public SpriteText CountryLabel;
    public int GuildCountryIndex;

    public UIButton PrivateGuildButton;

    public UIButton WarParticipationButton;

    public UIButton MinCrownsPlusButton;
    public UIButton MinCrownsMinusButton;
    public SpriteText MinCrownsLabel;
    /// <summary>
    /// Minimum crowns sent with the request, changed in steps of minCrownsStep; the +/- handlers
    /// keep it within 0..MAX_CROWNS_LIMIT, but Display(Guild) copies the guild's stored value in as
    /// is.
    /// </summary>
    public int minCrownsValue = 100;
    public int minCrownsStep = 100;

    /// <summary>
    /// Index of the highlighted item in selectableList, also sent as the emblem id; since item i
    /// shows sprite frame i, index and emblem id match.
    /// </summary>
    protected int SelectedEmlbem;

    public int NumberOfIcons;

    /// <summary>
    /// Set by both Display overloads so that Update re-fits the list cameras every frame while the
    /// panel animates in; PanelTransitionEnd clears it after a final fit.
    /// </summary>
    protected bool AdaptCameras;
    /// <summary>
    /// True after Display(true) and false after Display(Guild); it picks CreateGuild or
    /// UpdateGuild, decides whether gold is charged, and sets the page Close returns to.
    /// </summary>
    protected bool CreatingGuild;
    protected bool IsGuildPrivate;
    protected bool IsWarParticipating;

    public SpriteText CreateGuildButtonLabel;
    /// <summary>
    /// Seconds a +/- crowns button has been held, shared by both buttons and reset to 0 on each
    /// click.
    /// </summary>
    protected float buttonTimer = 0;

    protected SOLNOZO.Model.Guild m_guild;
    /// <summary>
    /// Guild panel page that Close and edit mode return to, taken from Display(Guild).
    /// </summary>
    protected GuildPanelPopupBehaviour.Page m_pageToDisplay;
    /// <summary>
    /// Enabled and disabled tints of the create button, applied by RefreshCreateButton.
    /// </summary>
    protected Color m_buttonColorNormal = new Color(100f / 255, 113f / 255, 156f / 255);
    protected Color m_buttonColorInactive = new Color(0.245f, 0.278f, 0.382f);
    

    public void Start()
    {
        CreateGuildButtonLabel.Text = "{guild_search_create}";        
        EmblemArrowLeft.AddValueChangedDelegate(OnEmblemLeft);
        EmblemArrowRight.AddValueChangedDelegate(OnEmblemRight);
        CreateGuildButton.AddValueChangedDelegate(OnCreateGuildButton);
        ChooseCountryButton.AddValueChangedDelegate(OnChooseCountryButton);
        GuildNameInputField.SetValidationDelegate(OnTextChanged);
        this.PrivateGuildButton.SetValueChangedDelegate(OnPrivateGuildButton);
        this.MinCrownsPlusButton.SetValueChangedDelegate(OnMinCrownsButton);
        // Data carries the direction for the shared OnMinCrownsButton handler: true adds a step,
        // false subtracts one.
        this.MinCrownsPlusButton.Data = true;
        this.MinCrownsMinusButton.SetValueChangedDelegate(OnMinCrownsButton);
        this.MinCrownsMinusButton.Data = false;

        // The "Select" child is the tick mark that shows the flag's current value.
        PrivateGuildButton.transform.FindChild("Select").gameObject.SetActive(IsGuildPrivate);
        WarParticipationButton.transform.FindChild("Select").gameObject.SetActive(IsWarParticipating);
        MinCrownsLabel.Text = minCrownsValue.ToString();

        GuildNameInputField.hideInput = true;

        // Show the caret on mobile for the GuildNameInputField
        GuildNameInputField.showCaretOnMobile = true;
        GuildNameInputField.multiline = false;

        base.Start();
    }

    /// <summary>
    /// Opens in create mode when refresh is true. With false, as OnCreateFail uses it, it reopens
    /// keeping the name, emblem, country and CreatingGuild state already set.
    /// </summary>
    public void Display(bool refresh = true)
    {
        base.Display();
        AdaptCameras = true;
        // The temporary delegate calls PanelTransitionEnd when the opening transition finishes,
        // which stops the per-frame camera fitting.
        GetComponent<UIPanel>().AddTempTransitionDelegate(PanelTransitionEnd);

        // The list is built only once, and later openings reuse its items. Each placeholder is
        // registered so that InitEmblemsCreateGuild receives the loaded "IconHolder" prefab for
        // it.
        if (selectableList.Count == 0)
        {
            for (int i = 0; i < NumberOfIcons; ++i)
            {
                GameObject entry = Instantiate(GameManager.Instance.resourceManager.GetSpritePlaceholder()) as GameObject;
                entry.AddComponent<UIListItemContainer>();
                entry.layer = selectableList.gameObject.layer;
                entry.transform.localPosition = Vector3.zero;
                selectableList.AddItem(entry);

                GameManager.Instance.resourceManager.RegisterSpriteToUpdate(entry, "IconHolder", InitEmblemsCreateGuild);
            }
        }
        selectableList.ScrollToItem(selectableList.GetItem(SelectedEmlbem), 0.1f);

        if (refresh == true)
        {
            CreatingGuild = true;     
            // The previously highlighted item is reset before SelectedEmlbem goes back to 0;
            // otherwise it would stay enlarged and pulled forward.
            selectableList.GetItem(SelectedEmlbem).transform.localScale = new Vector3(1f, 1f, 1f);
            Vector3 oldPos = selectableList.GetItem(SelectedEmlbem).transform.localPosition;
            oldPos.z = 0;
            selectableList.GetItem(SelectedEmlbem).transform.localPosition = oldPos;
            SelectedEmlbem = 0;
            // Shows the 20000 gold price, the same amount that OnCreateGuildButton checks and the
            // success handler spends.
            CreateGuildButtonLabel.Text = "{guild_search_create}\n20000" + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Gold);
            // Prompt text that OnFocus clears on the first focus, after which OnFocus unregisters
            // itself.
            GuildNameInputField.Text = "{create_guild_enter_name}";
            GuildCountryIndex = 0;
            // With SelectedEmlbem at 0, Clamp(0 - 1, 0, Count - 1) gives 0, so this call simply
            // scrolls to emblem 0 and highlights it.
            OnEmblemLeft(null);
            GuildNameInputField.AddFocusDelegate(OnFocus);
            // The button stays disabled until the name reaches 3 characters in OnTextChanged.
            CreateGuildButton.controlIsEnabled = false;
            CreateGuildButton.Color = m_buttonColorInactive;
            CreateGuildButtonLabel.Color = new Color(1,1,1,0.5f);
        }

        // Warning: Country indexes are different from WorldStats Ranking order indexes.
        CountryLabel.Text = WorldStats.GetInstance().GetCountryName(GetCountryOrderIndex());

        // Highlights the current emblem in both modes, including after Display(false), where
        // SelectedEmlbem is kept.
        selectableList.GetItem(SelectedEmlbem).transform.localScale = new Vector3(1.25f, 1.25f, 1f);
        Vector3 pos = selectableList.GetItem(SelectedEmlbem).transform.localPosition;
        pos.z = -0.3f;
        selectableList.GetItem(SelectedEmlbem).transform.localPosition = pos;
    }

    /// <summary>
    /// Opens in edit mode. When guild is null, it reuses the m_guild stored by an earlier call,
    /// which must already be set because its Name and other fields are read below.
    /// </summary>
    public void Display(SOLNOZO.Model.Guild guild, GuildPanelPopupBehaviour.Page callbackPage = GuildPanelPopupBehaviour.Page.Lobby)
    {       
        if (guild != null)
        {
            this.m_guild = guild;
            this.GuildCountryIndex = this.m_guild.Country;
            this.SelectedEmlbem = this.m_guild.EmblemId;          
        }

        this.CreatingGuild = false;
        this.m_pageToDisplay = callbackPage;

        base.Display();
        AdaptCameras = true;
        GetComponent<UIPanel>().AddTempTransitionDelegate(PanelTransitionEnd);

        if (selectableList.Count == 0)
        {
            for (int i = 0; i < NumberOfIcons; ++i)
            {
                GameObject entry = Instantiate(GameManager.Instance.resourceManager.GetSpritePlaceholder()) as GameObject;
                entry.AddComponent<UIListItemContainer>();
                entry.layer = selectableList.gameObject.layer;
                entry.transform.localPosition = Vector3.zero;
                selectableList.AddItem(entry);

                GameManager.Instance.resourceManager.RegisterSpriteToUpdate(entry, "IconHolder", InitEmblemsCreateGuild);
            }
        }
        selectableList.ScrollToItem(selectableList.GetItem(SelectedEmlbem), 0.1f);

        GuildNameInputField.Text = this.m_guild.Name;
        // Removing OnFocus keeps the field from wiping the existing name when the user taps it.
        GuildNameInputField.RemoveFocusDelegate(OnFocus);
        // Warning: Country indexes are different from WorldStats Ranking order indexes.
        CountryLabel.Text = WorldStats.GetInstance().GetCountryName(GetCountryOrderIndex());
        CreateGuildButtonLabel.Text = "{update}";
        this.IsGuildPrivate = this.m_guild.PrivateGuild;
        this.PrivateGuildButton.transform.FindChild("Select").gameObject.SetActive(IsGuildPrivate);

        this.minCrownsValue = this.m_guild.MinCrowns;
        this.MinCrownsLabel.Text = this.minCrownsValue.ToString();

        this.IsWarParticipating = this.m_guild.IsParticipatingInWars;
        this.WarParticipationButton.transform.FindChild("Select").gameObject.SetActive(IsWarParticipating);

        selectableList.GetItem(SelectedEmlbem).transform.localScale = new Vector3(1.25f, 1.25f, 1f);
        Vector3 pos = selectableList.GetItem(SelectedEmlbem).transform.localPosition;
        pos.z = -0.3f;
        selectableList.GetItem(SelectedEmlbem).transform.localPosition = pos;

        // The empty string has length 0, so the update button starts disabled. It becomes enabled
        // once the name is edited or a toggle or crowns change calls RefreshCreateButton(null),
        // which reads the filled field.
        RefreshCreateButton(string.Empty);
    }

    /// <summary>
    /// Hides this popup and reopens the guild panel: on the Guilds page after create mode,
    /// otherwise on the page given to Display(Guild).
    /// </summary>
    public override void Close()
    {
        CloseWithoutFading();
        if (CreatingGuild)
        {
            GuildPanelPopupBehaviour guildPanel = GetPopupWithoutActivation("Guild Panel").GetComponent<GuildPanelPopupBehaviour>();
            guildPanel.Display(GuildPanelPopupBehaviour.Page.Guilds, true);
        }
        else
        {
            GuildPanelPopupBehaviour guildPanel = GetPopupWithoutActivation("Guild Panel").GetComponent<GuildPanelPopupBehaviour>();
            guildPanel.Display(this.m_pageToDisplay, true);
        }
    }

    // Update is called once per frame
    public void Update()
    {
        // Fits the List camera to the emblem list and the List2 camera to the name field's world
        // rectangle, whose size is width and height scaled by lossyScale.
        if (AdaptCameras)
        {
            Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), selectableList);
            Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List2), GuildNameInputField.transform.position + GuildNameInputField.offset,
                                                new Vector3(GuildNameInputField.width * GuildNameInputField.transform.lossyScale.x, GuildNameInputField.height * GuildNameInputField.transform.lossyScale.y, 0));
        }
        base.Update();
    }

    public void FixedUpdate()
    {
        // Auto-repeat while a button is held: after the click resets the timer, the first extra
        // step comes once it passes 0.6 s. Resetting it to 0.58 then adds another step each time
        // about 0.02 s more accumulates. Unlike a click, this does not call RefreshCreateButton.
        if (this.MinCrownsPlusButton.controlState == UIButton.CONTROL_STATE.ACTIVE)
        {
            buttonTimer += Time.deltaTime;
            if (buttonTimer > 0.6f)
            {
                buttonTimer = 0.58f;

                this.minCrownsValue += this.minCrownsStep;

                if (this.minCrownsValue > MAX_CROWNS_LIMIT)
                {
                    this.minCrownsValue = MAX_CROWNS_LIMIT;
                }
                MinCrownsLabel.Text = this.minCrownsValue.ToString();
            }
        }
        if (this.MinCrownsMinusButton.controlState == UIButton.CONTROL_STATE.ACTIVE)
        {
            buttonTimer += Time.deltaTime;
            if (buttonTimer > 0.6f)
            {
                buttonTimer = 0.58f;

                this.minCrownsValue -= this.minCrownsStep;

                if (this.minCrownsValue < 0)
                {
                    this.minCrownsValue = 0;
                }
                MinCrownsLabel.Text = this.minCrownsValue.ToString();
            }
        }
    }

    /// <summary>
    /// A null text means the field's current text is read. The button is enabled for 3 or more
    /// characters; only the length is checked.
    /// </summary>
    private void RefreshCreateButton(string text = null)
    {
        if (text == null)
            text = GuildNameInputField.text;

        if (text.Length >= 3)
        {
            CreateGuildButton.controlIsEnabled = true;
            CreateGuildButton.Color = m_buttonColorNormal; 
            CreateGuildButtonLabel.Color = new Color(1, 1, 1, 1);
        }
        else
        {
            CreateGuildButton.controlIsEnabled = false;
            CreateGuildButton.Color = m_buttonColorInactive;
            CreateGuildButtonLabel.Color = new Color(1, 1, 1, 0.5f);
        }
    }

    /// <summary>
    /// Callback from the resource manager with a loaded emblem holder. It does nothing while the
    /// popup is hidden, leaving that placeholder in place.
    /// </summary>
    public void InitEmblemsCreateGuild(GameObject placeholder, GameObject iconHolder)
    {
        if(!isVisible)
            return;

        for (int i = 0; i < selectableList.Count; i++)
        {
            GameObject temp = selectableList.GetItem(i).gameObject;
            // Finds the list slot that holds this placeholder and replaces it at the same index,
            // copying its position and scale. Frame i on the emblem's first child makes the
            // picture match the index used as the emblem id.
            if (temp != null && temp == placeholder)
            {
                GameObject actualEmblemHolder = Instantiate(iconHolder) as GameObject;
                actualEmblemHolder.transform.localPosition = placeholder.transform.localPosition;
                actualEmblemHolder.transform.localScale = placeholder.transform.localScale;
                selectableList.RemoveItem(i, true);
                selectableList.InsertItem(actualEmblemHolder.GetComponent<UIListItemContainer>(), i);

                PackedSprite emblemImage = actualEmblemHolder.transform.GetChild(0).GetComponent<PackedSprite>();
                emblemImage.SetFrame(i, 0);
                break;
            }
        }
    }

    /// <summary>
    /// Removes every character that is not an ASCII letter or digit and cuts the result to 15. For
    /// example, "ab c!" becomes "abc", which enables the button. The i-- re-checks the position a
    /// removed character left to the next one.
    /// </summary>
    private string OnTextChanged(UITextField field, string text, ref int insertionPoint)
    {
        string ValidCharacters = "qwertyuiopasdfghjklzxcvbnmQWERTYUIOPASDFGHJKLZXCVBNM1234567890";

        for (int i = 0; i < text.Length; i++)
        {
            if (ValidCharacters.LastIndexOf(text[i]) == -1)
            {
                text = text.Remove(i, 1);
                i--;
            }
        }

        if (text.Length > 15)
        {
            text = text.Remove(15);
        }

        RefreshCreateButton(text);

        return text;
    }

    private void OnFocus(UITextField field)
    {
        GuildNameInputField.Text = "";
        GuildNameInputField.RemoveFocusDelegate(OnFocus);
    }

    public void PanelTransitionEnd(UIPanelBase panel, EZTransition transition)
    {
        AdaptCameras = false;
        Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), selectableList);
        Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List2), GuildNameInputField.transform.position + GuildNameInputField.offset,
                                                new Vector3(GuildNameInputField.width * GuildNameInputField.transform.lossyScale.x, GuildNameInputField.height * GuildNameInputField.transform.lossyScale.y, 0));
    }

    /// <summary>
    /// In create mode with at least 20000 gold, it sends CreateGuild directly. With less gold, it
    /// hides the popup and starts a 20000 gold purchase that ends in OnTransactionFinishedHandler.
    /// </summary>
    public void OnCreateGuildButton(IUIObject obj)
    {            
        if (CreatingGuild)
        {
            if (GameManager.GetPlayerData().GetGold() >= 20000)
            {
                GameManager.Instance.GetNetworkManager().CreateGuild(GuildNameInputField.Text, this.SelectedEmlbem, minCrownsValue, this.IsGuildPrivate, this.GuildCountryIndex, OnGuildDataRequestCompleteHandler);
            }
            else
            {
                base.Close();
                TransactionsHelper.StartTransaction(ShopStats.Currency.Gold, 20000, OnTransactionFinishedHandler, null, TransactionsHelper.TransactionType.Currencies);  
            }
        }
        else
        {
            // An update sends both the stored country and the newly chosen GuildCountryIndex, plus
            // the war flag, which the create request does not carry.
            GameManager.Instance.GetNetworkManager().UpdateGuild(GuildNameInputField.Text, this.m_guild.Id, this.SelectedEmlbem, minCrownsValue, this.IsGuildPrivate, this.m_guild.Country, this.GuildCountryIndex, IsWarParticipating, OnGuildDataRequestCompleteHandler);
        }
    }

    public void OnChooseCountryButton(IUIObject obj)
    {
        // The base Close only hides this popup, without the override's reopening of the guild
        // panel, so the country popup can be shown in its place and is handed this instance.
        base.Close();
        // Guild Country Popup goes on top of Create Guild Popup
        GuildCountryPopupBehaviour popup = GetPopupWithoutActivation("Guild Country Popup").GetComponent<GuildCountryPopupBehaviour>();
        popup.Display(this);
    }

    /// <summary>
    /// Stores the chosen index and re-checks the button against the field text; the country label
    /// is not updated here.
    /// </summary>
    public void SetCountryIndex(int index)
    {
        GuildCountryIndex = index;
        RefreshCreateButton(null);
    }

    /// <summary>
    /// Converts GuildCountryIndex into the WorldStats order id that GetCountryName expects, since
    /// the two numberings differ.
    /// </summary>
    public int GetCountryOrderIndex()
    {
        return WorldStats.GetInstance().GetCountryOrderId(GuildCountryIndex);
    }

    public void OnPrivateGuildButton(IUIObject obj)
    {
        this.IsGuildPrivate = !this.IsGuildPrivate;
        PrivateGuildButton.transform.FindChild("Select").gameObject.SetActive(IsGuildPrivate);
        RefreshCreateButton(null);
    }

    public void OnWarParticipationButton()
    {
        this.IsWarParticipating = !this.IsWarParticipating;
        WarParticipationButton.transform.FindChild("Select").gameObject.SetActive(IsWarParticipating);
        RefreshCreateButton(null);
    }

    public void OnMinCrownsButton(IUIObject obj)
    {
        this.buttonTimer = 0;
        bool up = (bool)obj.Data;

        // One step per click, clamped at both ends. With a step of 100, 100 goes to 0, a further
        // minus gives -100 and clamps to 0, and 49950 plus a step clamps to 50000.
        this.minCrownsValue += up ? this.minCrownsStep : -this.minCrownsStep;
        if (this.minCrownsValue < 0)
        {
            this.minCrownsValue = 0;
        }

        if (this.minCrownsValue > MAX_CROWNS_LIMIT)
        {
            this.minCrownsValue = MAX_CROWNS_LIMIT;
        }
        MinCrownsLabel.Text = this.minCrownsValue.ToString();
        RefreshCreateButton(null);
    }

    /// <summary>
    /// After the purchase flow the gold is checked again. If there is enough, the guild is created
    /// without another click; otherwise Display(true) reopens in create mode, which resets the
    /// name, emblem and country.
    /// </summary>
    void OnTransactionFinishedHandler(TransactionsHelper helper)
    {
        if (GameManager.GetPlayerData().GetGold() >= 20000)
        {            
            GameManager.Instance.GetNetworkManager().CreateGuild(GuildNameInputField.Text, this.SelectedEmlbem, minCrownsValue, this.IsGuildPrivate, this.GuildCountryIndex, OnGuildDataRequestCompleteHandler);
        }
        else
        {            
            // show again
            Display(true);
        }
    }


    /// <summary>
    /// Un-highlights the current emblem, moves one step left clamped to the first item, scrolls
    /// there and highlights the new item.
    /// </summary>
    public void OnEmblemLeft(IUIObject obj)
    {
        Vector3 backItem = selectableList.GetItem(SelectedEmlbem).transform.localPosition;
        backItem.z = 0;
        selectableList.GetItem(SelectedEmlbem).transform.localPosition = backItem;

        selectableList.GetItem(SelectedEmlbem).transform.localScale = new Vector3(1f, 1f, 1f);

        SelectedEmlbem = Mathf.Clamp(SelectedEmlbem - 1, 0, selectableList.Count - 1);
        selectableList.ScrollToItem(selectableList.GetItem(SelectedEmlbem), 0.1f);

        backItem = selectableList.GetItem(SelectedEmlbem).transform.localPosition;
        backItem.z = -0.3f;
        selectableList.GetItem(SelectedEmlbem).transform.localPosition = backItem;

        selectableList.GetItem(SelectedEmlbem).transform.localScale = new Vector3(1.25f, 1.25f, 1f);
    }

    /// <summary>
    /// Same as OnEmblemLeft but moves right, clamped to the last item, and it also re-checks the
    /// create button.
    /// </summary>
    public void OnEmblemRight(IUIObject obj)
    {
        Vector3 backItem = selectableList.GetItem(SelectedEmlbem).transform.localPosition;
        backItem.z = 0;
        selectableList.GetItem(SelectedEmlbem).transform.localPosition = backItem;

        selectableList.GetItem(SelectedEmlbem).transform.localScale = new Vector3(1f, 1f, 1f);

        SelectedEmlbem = Mathf.Clamp(SelectedEmlbem + 1, 0, selectableList.Count - 1);
        selectableList.ScrollToItem(selectableList.GetItem(SelectedEmlbem), 0.1f);

        backItem = selectableList.GetItem(SelectedEmlbem).transform.localPosition;
        backItem.z = -0.3f;
        selectableList.GetItem(SelectedEmlbem).transform.localPosition = backItem;

        selectableList.GetItem(SelectedEmlbem).transform.localScale = new Vector3(1.25f, 1.25f, 1f);

        RefreshCreateButton(null);
    }
    /// <summary>
    /// On success in create mode, it takes the 20000 gold locally, refreshes the edit UI's player
    /// data if that exists, and makes the player guild master of the returned guild id before the
    /// chat panel reconnects to the guild.
    /// </summary>
    public void OnGuildDataRequestCompleteHandler(GuildDataRequest req)
    {
        if (req.Result == Request.ResultType.Success)
        {
            if (CreatingGuild)
            {
                GameManager.GetPlayerData().SpendCurrency(BuildingStats.BuildingProductionType.Gold, 20000);
                if (ImportantGameObjectHolder.editUIManager)
                {
                    ImportantGameObjectHolder.editUIManager.UpdatePlayerData();
                }
                GameManager.GetPlayerData().gid = req.GuildId;
                GameManager.GetPlayerData().guildRole = (int)SOLNOZO.ROLE.GUILD_MASTER;
            }

            ChatPanel panel = ChatPanel.FindChatPanel();
            if (panel != null)
            {
                panel.ConnectGuild();
            }

            CloseWithoutFading();
            // Both the confirm and the cancel callbacks go to OnMessageConfirmed.
            if(CreatingGuild)
                MessagePopupBehaviour.DisplayMessage("{success}", "{message_guildcreated_text}\n" + req.GuildName, "{ok}",  OnMessageConfirmed , OnMessageConfirmed, null);
            else
                MessagePopupBehaviour.DisplayMessage("{success}", "{message_guildupdated_text}\n" + req.GuildName, "{ok}", OnMessageConfirmed, OnMessageConfirmed, null);
        }
        else
        {
            HandleError(req);
        }
    }
    /// <summary>
    /// Every failed request shows the guild-exists message; the request's details are not
    /// inspected.
    /// </summary>
    private void HandleError(GuildDataRequest req)
    {
        base.Close();
        MessagePopupBehaviour.DisplayMessage("{failure}", "{message_guildexists_text}", "{ok}", OnCreateFail, OnCreateFail, null);
    }

    /// <summary>
    /// Closes the message and returns to the guild panel's Lobby page.
    /// </summary>
    public void OnMessageConfirmed(IUIObject obj)
    {
        MessagePopupBehaviour.Dismiss();
        GuildPanelPopupBehaviour guildPanel = GetPopupWithoutActivation("Guild Panel").GetComponent<GuildPanelPopupBehaviour>();
        guildPanel.Display(GuildPanelPopupBehaviour.Page.Lobby, true);
    }

    /// <summary>
    /// In edit mode it reopens from m_guild, so unsaved edits are reloaded from the stored guild.
    /// In create mode Display(false) keeps what was entered.
    /// </summary>
    public void OnCreateFail(IUIObject obj)
    {
        MessagePopupBehaviour.Dismiss();
        if (!CreatingGuild)
        {
            Display(m_guild, GuildPanelPopupBehaviour.Page.Lobby);
        }
        else
        {
            Display(false);
        }
    }
}
