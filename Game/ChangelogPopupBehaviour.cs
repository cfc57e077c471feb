/*
 * Runs a paged news popup. On Start it downloads the changelog text and the matching pictures in
 * two coroutines, and ShowChangelog polls their busy flags until both finish before it builds the
 * page controls. m_newsStatsOrdered and m_listOfTextures are filled in the same order, so one page
 * index selects both an entry's text and its picture. Each page shown is recorded in the player
 * data as seen, as the last position and with its cooldown, and the next opening starts on the
 * first unseen entry. The "show me" button closes the popup and sends the player to the game
 * screen that the current entry's type selects.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using UnityEngine;
using SOLNOZO.Model;
using System.Linq;

public class ChangelogPopupBehaviour : UberInfoPage
{
    /// <summary>
    /// Starting value only; SetPage overwrites it with the number of ordered entries, which
    /// ShowPage and PressArrow then read.
    /// </summary>
    private int m_amountOfPages = 3;
    private int m_currentPage = 0;
    public SpriteText m_pageText;
    public SpriteText m_pageTitle;
    public PackedSprite m_downloadedPicture;
    public GameObject m_backgroundForDots;
    public GameObject m_pageDotPrefab;
    public UIButton[] m_pageDotButtons;
    public UIButton m_showMe;
    public GameObject m_2buttonShowMe;
    public UIButton m_LeftArrow;
    public UIButton m_RightArrow;

    /// <summary>
    /// Holds only entries with a non-negative order, sorted ascending. It stays null if the
    /// download failed, which ShowChangelog treats as nothing to show.
    /// </summary>
    private List<NewsStats> m_newsStatsOrdered;
    /// <summary>
    /// Busy flags raised by the download coroutines while they run; ShowChangelog and the picture
    /// loader wait for them to clear.
    /// </summary>
    private bool m_statsDownloading;
    private bool m_picsDownloading;
    /// <summary>
    /// Holds one texture per entry of m_newsStatsOrdered at the same index; an 8x8 texture marks a
    /// missing picture.
    /// </summary>
    private List<Texture2D> m_listOfTextures;

    private EditUIManager m_editUIManager;

    void Awake()
    {
        // The state stays Preparing until SetPage or ShowChangelog sets it to Ready;
        // LanguageChange checks this before touching the texts.
        CurrentState = State.Preparing;
        LanguageHelper.Instance.AddLanguageChangeCallback(this.LanguageChange);
    }

    void Start()
    {
        // A download starts only when its data is absent and it is not already under way, so a
        // load in progress is not started twice.
        if ((m_newsStatsOrdered == null && m_statsDownloading == false) || (m_listOfTextures == null && m_picsDownloading == false))
        {
            DownloadStatsAndImages();
        }
        // The waiting coroutine runs on the parent panel and idles until both busy flags clear.
        m_parentPanel.StartSecureCoroutine(ShowChangelog());
    }

    public void SetPage(int page)
    {
        if (m_editUIManager == null)
        {
            m_editUIManager = ImportantGameObjectHolder.editUIManager;
        }
        // The page count follows the downloaded entries, and the dot array is recreated at that
        // size so ShowPageDots can fill one button per page.
        m_amountOfPages = m_newsStatsOrdered.Count;
        m_pageDotButtons = new UIButton[m_amountOfPages];
        m_currentPage = page;
        if (m_amountOfPages > 1)
        {
            // Both arrows share PressArrow; their Data flag gives the direction, false for left
            // and true for right.
            m_LeftArrow.AddValueChangedDelegate(PressArrow);
            m_LeftArrow.Data = false;
            m_RightArrow.AddValueChangedDelegate(PressArrow);
            m_RightArrow.Data = true;
            ShowPageDots(m_amountOfPages, m_backgroundForDots);
            // The current page's dot is disabled to mark it as selected; ShowPage sets it back to
            // normal when the page changes.
            m_pageDotButtons[m_currentPage].SetControlState(UIButton.CONTROL_STATE.DISABLED);
        }
        else
        {
            // A single page has nothing to navigate, so the arrows and dots are hidden; ShowPage
            // skips the dot buttons whenever there is at most one page.
            m_LeftArrow.gameObject.SetActive(false);
            m_RightArrow.gameObject.SetActive(false);
            m_backgroundForDots.SetActive(false);
        }
        m_showMe.SetValueChangedDelegate(PressShowMe);
        CurrentState = State.Ready;
    }

    /// <summary>
    /// Starts only the loads whose results are missing. The picture loader itself waits for the
    /// stats loader, so the two can be started together.
    /// </summary>
    public void DownloadStatsAndImages()
    {
        if (m_newsStatsOrdered == null)
        {
            m_parentPanel.StartSecureCoroutine(LoadChangelogStats());
        }
        if (m_listOfTextures == null)
        {
            m_parentPanel.StartSecureCoroutine(LoadPicturesFromAssetsBunde());
            if (m_editUIManager == null)
            {
                m_editUIManager = ImportantGameObjectHolder.editUIManager;
            }
            m_editUIManager.UpdateNotificationStamp();
        }
    }

    public override void DisplayPage()
    {
        // Shows the remembered page again, which also records it in the player data again.
        ShowPage(m_currentPage);
        SoundManager.Instance.PlaySound(104);
    }

    public IEnumerator ShowChangelog()
    {
        // Waits at least one 0.1 s step before it checks the flags, then keeps polling until
        // neither download is busy.
        do
        {
            yield return new WaitForSeconds(0.1f);
        }
        while (m_statsDownloading || m_picsDownloading);
        if (m_editUIManager == null)
        {
            m_editUIManager = ImportantGameObjectHolder.editUIManager;
        }
        // With no entries, from a failed or empty download, the popup is still marked Ready, but
        // no page is set up.
        if (m_newsStatsOrdered != null && m_newsStatsOrdered.Count > 0)
        {
            SetPage(GetNextNewsToDisplay());
        }
        else
        {
            CurrentState = State.Ready;
        }
    }

    /// <summary>
    /// Fetches the changelog text, may replace it with a skill-specific file, parses it and stores
    /// the ordered entries. m_statsDownloading is cleared on the success path and on both failure
    /// paths, so code waiting on it is released.
    /// </summary>
    private IEnumerator LoadChangelogStats()
    {
        m_statsDownloading = true;
        // The cb query value is the current time in milliseconds, which makes each request URL
        // distinct so no cached copy is returned.
        WWW www = new WWW(GetBaseUrl(false) + "static/changelog/changelog_android.txt?cb=" + GameManager.GetTimeNowInMiliseconds().ToString());

        yield return www;

        if (string.IsNullOrEmpty(www.error))
        {
            string rawString = www.text;

            // A body of just <SKILL> redirects to a second file chosen by the special attack ID of
            // the current item set; the end of the set is recalculated before that set is read.
            if (www.text.Trim() == "<SKILL>")
            {
                WorldStats.GetInstance().CalculateCurrentEndOfSet();
                ItemSetStats currentSet = WorldStats.GetInstance().GetCurrentItemSetStats();
                int specialAttackID = currentSet.GetSpecialAttackID();
                www.Dispose();
                www = new WWW(GetBaseUrl(false) + "static/changelog/skill_" + specialAttackID + "_changelog.txt");
                yield return www;
                if ((www.error == null) || (www.error == string.Empty))
                {
                    rawString = www.text;
                }
                else
                {
                    www.Dispose();
                    m_statsDownloading = false;
                    yield break;
                }
            }

            // Parsing and ordering happen only after a successful download. If the second request
            // fails, the method exits and m_newsStatsOrdered keeps its previous value.
            List<NewsStats> newsStats = NewsStats.Load(rawString);

            m_newsStatsOrdered = OrderNews(newsStats);
            if (GameManager.GetPlayerData() != null)
            {
                GameManager.GetPlayerData().UpdateNewsVersion(NewsStats.VERSION);
            }
        }
        else
        {
            Debug.LogWarning("Failed to download changelog");
            www.Dispose();
            m_statsDownloading = false;
            yield break;
        }
        m_statsDownloading = false;
        www.Dispose();
    }

    /// <summary>
    /// Downloads each entry's picture from the picture base URL one at a time and appends it in
    /// entry order; a failed request repeats the same index.
    /// </summary>
    private IEnumerator LoadPictures()
    {
        m_picsDownloading = true;
        while (m_statsDownloading)
        {
            yield return new WaitForSeconds(0.1f);
        }

        if (m_newsStatsOrdered != null)
        {
            int amountOfPages = m_newsStatsOrdered.Count;
            m_listOfTextures = new List<Texture2D>();

            for (int i = 0; i < amountOfPages; i++)
            {
                WWW www = new WWW(GetBaseUrl(true) + "changelog/" + m_newsStatsOrdered[i].GetPictureName());

                yield return www;

                if (string.IsNullOrEmpty(www.error))
                {
                    m_listOfTextures.Add(www.texture);
                }
                else
                {
                    i--;
                    continue;
                }
            }
        }

        m_picsDownloading = false;
    }

    /// <summary>
    /// Loads every entry's picture from the news asset bundle and retries the bundle download once
    /// per second until a bundle arrives. Pictures are looked up by file name without the .png
    /// suffix. An entry whose picture is not in the bundle gets a blank 8x8 texture, so the texture
    /// indices stay aligned with the entries.
    /// </summary>
    IEnumerator LoadPicturesFromAssetsBunde()
    {
        m_picsDownloading = true;
        while(m_statsDownloading == true)
        {
            yield return new WaitForSeconds(0.1f);
        }

        if (m_newsStatsOrdered != null)
        {
            int amountOfPages = m_newsStatsOrdered.Count;
            m_listOfTextures = new List<Texture2D>();

            bool downloaded = false;
            while(!downloaded)
            {
                BundleInfo bundle = WorldStats.GetInstance().GetBundleInfo(BundlesWithoutPlatfoms.NEWS_RESOURCE_BUNDLE.ToString());
                // The cache is keyed by the bundle version from WorldStats, so a new version
                // number causes a fresh download.
                WWW www = WWW.LoadFromCacheOrDownload(GameManager.Instance.resourceManager.ConcatBundleName(BundlesWithoutPlatfoms.NEWS_RESOURCE_BUNDLE), bundle.Version);
                yield return www;

                string imageName = string.Empty;
                if (www.error != null || www.assetBundle == null)
                {
                    www.Dispose();
                    www = null;
                    yield return new WaitForSeconds(1);
                    continue;
                }
                else
                {
                    for (int i = 0; i < amountOfPages; i++)
                    {
                        imageName = m_newsStatsOrdered[i].GetPictureName().Replace(".png", string.Empty);
                        if (www.assetBundle.Contains(imageName))
                        {
                            m_listOfTextures.Add(www.assetBundle.Load(imageName) as Texture2D);
                        }
                        else
                        {
                            m_listOfTextures.Add(new Texture2D(8, 8));
                        }
                    }
                    // Unload(false) releases the bundle but keeps the textures already loaded from
                    // it, which the pages still display.
                    www.assetBundle.Unload(false);
                    www.Dispose();
                    www = null;
                    downloaded = true;
                }
            }
        }

        m_picsDownloading = false;
    }

    /// <summary>
    /// Pictures (cdnFile true) come from the CDN only in the prod environment and otherwise from
    /// the static folder under the base URL; text files always use the base URL.
    /// </summary>
    private string GetBaseUrl(bool cdnFile)
    {
        if (cdnFile)
        {
            return ((GameManager.Instance.ServerEnviroment == "prod") ? GameManager.GetCDNUrl() : GameManager.BaseUrl + "static/");
        }
        return GameManager.BaseUrl;
    }

    /// <summary>
    /// Relies on SetPage having set the page count and dot buttons, and on a texture existing at
    /// index page.
    /// </summary>
    public void ShowPage(int page)
    {
        if (m_amountOfPages > 1)
        {
            // Moves the selected marker by setting the old page's dot back to normal and disabling
            // the new one.
            m_pageDotButtons[m_currentPage].SetControlState(UIButton.CONTROL_STATE.NORMAL);
            m_pageDotButtons[page].SetControlState(UIButton.CONTROL_STATE.DISABLED);
        }
        this.m_currentPage = page;
        this.m_downloadedPicture.renderer.material.mainTexture = this.m_listOfTextures[page];

        // An 8x8 size marks a picture that was missing from the bundle, so the sprite is hidden
        // instead of showing a blank texture.
        if (this.m_listOfTextures[page].width == 8 && this.m_listOfTextures[page].height == 8)
        {
            this.m_downloadedPicture.Hide(true);
        }
        else
        {
            this.m_downloadedPicture.Hide(false);
        }

        SetChangeLogTexts();
        UpdateShowMeButtons(m_newsStatsOrdered[m_currentPage]);
        // Each display marks the entry as seen, stores its index for GetNextNewsToDisplay and
        // applies the entry's cooldown.
        GameManager.GetPlayerData().AcknowledgeNews(m_newsStatsOrdered[m_currentPage].GetId());
        GameManager.GetPlayerData().NewsOrder = page;
        GameManager.GetPlayerData().SetNewsCooldown(m_newsStatsOrdered[page].GetCooldown());
    }

    /// <summary>
    /// A SHOW_ME_DOUBLE entry shows the two-button group and hides the single button. Any other
    /// type shows the single button unless the type is SHOW_ME_NONE, or SHOW_ME_QUEST while no
    /// quest is active. GetType here is the entry's int type code.
    /// </summary>
    private void UpdateShowMeButtons(NewsStats news)
    {
        this.m_2buttonShowMe.SetActive(news.GetType() == (int)NewsStats.EnumOptions.SHOW_ME_DOUBLE);
        this.m_showMe.gameObject.SetActive(news.GetType() != (int)NewsStats.EnumOptions.SHOW_ME_DOUBLE);
        if (news.GetType() != (int)NewsStats.EnumOptions.SHOW_ME_DOUBLE)
        {
            this.m_showMe.gameObject.SetActive(news.GetType() != (int)NewsStats.EnumOptions.SHOW_ME_NONE);
            if (news.GetType() == (int)NewsStats.EnumOptions.SHOW_ME_QUEST && WorldStats.GetInstance().CurrentQuest == null)
            {
                this.m_showMe.gameObject.SetActive(false);
            }
        }
    }

    private void PressArrow(IUIObject obj)
    {
        bool right = (bool)obj.Data;

        // C# % keeps the sign of the left operand. With 3 pages, going right from page 2 gives 3 %
        // 3 = 0, and going left from page 0 gives -1 % 3 = -1, which the check below turns into
        // the last page, 2.
        int newPage = (m_currentPage + (right ? 1 : -1)) % m_amountOfPages;
        if (newPage < 0)
        {
            newPage = m_amountOfPages - 1;
        }
        ShowPage(newPage);
        UIPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInBack);
    }

    /// <summary>
    /// Lays out one dot button per page, centred on the container, and sizes the background to fit
    /// them.
    /// </summary>
    public void ShowPageDots(int amount, GameObject listOfDotsContainer)
    {
        float space = 100f;
        // Example with 3 dots: start = 100 * 3 * -0.5 + 50 = -100, so the dots sit at x = -100, 0
        // and 100, and the background is 300 wide.
        float start = space * amount * -0.5f + space * 0.5f;
        this.m_backgroundForDots.GetComponent<PackedSprite>().SetSize(space * amount, 70f);
        // If the child count already matches, the existing dots are reused and only their handlers
        // and page indices are refreshed; otherwise every child is destroyed and the dots are
        // rebuilt.
        if (listOfDotsContainer.transform.childCount != amount)
        {
            for (int i = 0; i < listOfDotsContainer.transform.childCount; i++)
            {
                GameObject.Destroy(listOfDotsContainer.transform.GetChild(i).gameObject);
            }
            for (int i = 0; i < amount; i++)
            {
                GameObject dot = GameObject.Instantiate(m_pageDotPrefab, Vector3.zero, Quaternion.identity) as GameObject;
                dot.transform.parent = listOfDotsContainer.transform;
                dot.transform.localPosition = new Vector3(start + space * i, 0, -0.1f);
                dot.transform.localScale = m_pageDotPrefab.transform.localScale;
                m_pageDotButtons[i] = dot.GetComponent<UIButton>();
                m_pageDotButtons[i].AddValueChangedDelegate(PressPageDot);
                // Data holds the page index that PressPageDot reads back.
                m_pageDotButtons[i].Data = i;
            }
        }
        else
        {
            for (int i = 0; i < amount; i++)
            {
                m_pageDotButtons[i] = listOfDotsContainer.transform.GetChild(i).GetComponent<UIButton>();
                // Reused dots get their handler through Set rather than Add, so repeated setups
                // keep one handler per dot.
                m_pageDotButtons[i].SetValueChangedDelegate(PressPageDot);
                m_pageDotButtons[i].Data = i;
            }
        }
    }

    private void ShowMeSecond()
    {
        Close();
        EditUIManager editUIManager = ImportantGameObjectHolder.editUIManager;
        editUIManager.DisplayItemCraftingPopup();
    }

    private void ShowMeFirst()
    {
        Close();
        EditUIManager editUIManager = ImportantGameObjectHolder.editUIManager;
        editUIManager.DisplayArtifactCraftingPopup();
    }

    /// <summary>
    /// Reads the entry type before Close, then dispatches to the screen for that type; a type with
    /// no case here only closes the popup.
    /// </summary>
    private void PressShowMe(IUIObject obj)
    {
        int newsType = m_newsStatsOrdered[m_currentPage].GetType();
        Close();
        EditUIManager editUIManager = ImportantGameObjectHolder.editUIManager;
        switch (newsType)
        {
            case ((int)NewsStats.EnumOptions.SHOW_ME_TOWNHALL):
                ImportantGameObjectHolder.editMapManager.PointAtTownhall();
                break;
            case ((int)NewsStats.EnumOptions.SHOW_ME_DEFENSE):
                editUIManager.ShowItemInShop(m_newsStatsOrdered[m_currentPage].GetPositionInShop(), ShopStats.Category.Defenses);
                break;
            case ((int)NewsStats.EnumOptions.SHOW_ME_BARRACK):
                editUIManager.ShowItemInShop(m_newsStatsOrdered[m_currentPage].GetPositionInShop(), ShopStats.Category.Army);
                break;
            case ((int)NewsStats.EnumOptions.SHOW_ME_TAVERN):
                editUIManager.DisplayAnyTavern(false);
                break;
            case ((int)NewsStats.EnumOptions.SHOW_ME_GUILD):
                editUIManager.DisplayGuildPopup();
                break;
            case ((int)NewsStats.EnumOptions.SHOW_ME_ARMY):
                editUIManager.ShowItemInShop(m_newsStatsOrdered[m_currentPage].GetPositionInShop(), ShopStats.Category.Army);
                break;
            case ((int)NewsStats.EnumOptions.SHOW_ME_ASGARD):
                // If the Asgard gate popup is not shown, the shop's Army category opens at the
                // entry's position instead.
                if (editUIManager.DisplayAsgardGatePopup() == false)
                {
                    editUIManager.ShowItemInShop(m_newsStatsOrdered[m_currentPage].GetPositionInShop(), ShopStats.Category.Army);
                }
                break;
            case ((int)NewsStats.EnumOptions.SHOW_ME_CRAFTING):
                editUIManager.DisplayItemCraftingPopup();
                break;
            case ((int)NewsStats.EnumOptions.SHOW_ME_WEB):
                GameManager.Instance.browserCommunicator.callFromUnity("openExternalURL", "http://ad-x.co.uk/API/click/YOUR_CAMPAIGN_ID/YOUR_CLICK_ID", 0);
                break;
            case ((int)NewsStats.EnumOptions.SHOW_ME_ACHIEVEMENT):
                editUIManager.DisplayAchievementPopup();
                break;
            case ((int)NewsStats.EnumOptions.SHOW_ME_GVG):
                editUIManager.DisplayAnyTavern(true);
                break;
            case ((int)NewsStats.EnumOptions.SHOW_ME_CAMP):
                editUIManager.PointAtOrganize();
                break;
            case ((int)NewsStats.EnumOptions.SHOW_ME_ONLINE_BONUS):
                editUIManager.PointAtOnlineBonus();
                break;
            case ((int)NewsStats.EnumOptions.SHOW_ME_ATTACK):
                ImportantGameObjectHolder.editMapManager.GoToAttackMode();
                break;
            case ((int)NewsStats.EnumOptions.SHOW_ME_QUEST):
                ShowQuest();
                break;
            case ((int)NewsStats.EnumOptions.SHOW_ME_SECOND_FORGE):
                ShowSecondForge();
                break;
            case ((int)NewsStats.EnumOptions.SHOW_ME_WALLBREAKER_TARGET_MODE):
                ShowWallBreakerSpecialTargetMode();
                break;
            case ((int)NewsStats.EnumOptions.SHOW_ME_GUILD_CAMPAIGN):
                ShowGuildPanel(GuildPanelPopupBehaviour.Page.Season);
                break;
            case ((int)NewsStats.EnumOptions.SHOW_ME_ARTIFACTS):
                editUIManager.DisplayArtifactCraftingPopup();
                break;
            case ((int)NewsStats.EnumOptions.SHOW_ME_RESOURCE_SHOP):
                editUIManager.ShowItemInShop(m_newsStatsOrdered[m_currentPage].GetPositionInShop(), ShopStats.Category.Resources);
                break;
            case ((int)NewsStats.EnumOptions.SHOW_ME_WEBSITE):
                // The URL comes from the entry's parameter field.
                Application.OpenURL(m_newsStatsOrdered[m_currentPage].GetParam());
                break;
            case ((int)NewsStats.EnumOptions.SHOW_ME_HERO_TRAINING):
                Close();
                editUIManager.DisplayHeroTraining();
                break;
            case ((int)NewsStats.EnumOptions.SHOW_ME_ACTIVITES):
                Close();
                editUIManager.DisplayActivitiesPopup();
                break;
            case ((int)NewsStats.EnumOptions.SHOW_ME_FORGE):
                ShowForge();
                break;
            case ((int)NewsStats.EnumOptions.SHOW_ME_GUILD_WARS):
                ShowGuildPanel(GuildPanelPopupBehaviour.Page.War);
                break;
        }
    }

    public override void ClosePage()
    {
    }

    /// <summary> Check the news the player did not view and selects the first, if there is any. </summary>
    private int GetNextNewsToDisplay()
    {
        List<int> viewed = GameManager.GetPlayerData().NewsSeen;
        int next = 0;
        for (next = 0; next < m_newsStatsOrdered.Count; next++)
        {
            if (viewed.Contains(m_newsStatsOrdered[next].GetId()) == false)
            {
                break;
            }
        }
        // When every entry has been seen, the page after the last one shown is used. Example: with
        // 4 entries all seen and NewsOrder 3, (3 + 1) % 4 = 0, so the pages rotate one step per
        // opening.
        if (next >= m_newsStatsOrdered.Count)
        {
            next = (GameManager.GetPlayerData().NewsOrder + 1) % m_newsStatsOrdered.Count;
        }
        return next;
    }

    /// <summary>
    /// Drops entries with a negative order and sorts the rest by ascending order. List.Sort is not
    /// stable, so entries with equal order may come out in either sequence.
    /// </summary>
    private List<NewsStats> OrderNews(List<NewsStats> newsUnordered)
    {
        List<NewsStats> newsOrdered = new List<NewsStats>();

        foreach (var item in newsUnordered)
        {
            if (item.GetOrder() >= 0)
            {
                newsOrdered.Add(item);
            }
        }

        newsOrdered.Sort((news1, news2) => news1.GetOrder().CompareTo(news2.GetOrder()));

        return newsOrdered;
    }

    private void PressPageDot(IUIObject obj)
    {
        int newPage = (int)obj.Data;
        ShowPage(newPage);
        UIPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInBack);
    }

    /// <summary>
    /// Drops the texture references, then asks Unity to unload assets that are no longer
    /// referenced.
    /// </summary>
    private void ClearImages()
    {
        if (m_listOfTextures != null)
        {
            m_listOfTextures.Clear();
            Resources.UnloadUnusedAssets();
        }
    }

    /// <summary>
    /// Unregisters the download request from the notification queue and removes the language
    /// callback added in Awake, so neither one calls into a destroyed object.
    /// </summary>
    public void OnDestroy()
    {
        this.ClearImages();
        GameManager.Instance.notificationManager.UnregisterFromQueue(DownloadStatsAndImages);
        LanguageHelper.Instance.RemoveLanguageChangeCallback(this.LanguageChange);
    }

    private void LanguageChange()
    {
        // Before Ready the entries and current page may not exist, so the texts are refreshed only
        // after setup.
        if (IsReady())
        {
            SetChangeLogTexts();
        }
    }

    private void SetChangeLogTexts()
    {
        m_pageText.SetCharacterSize(m_newsStatsOrdered[m_currentPage].GetTextSize());
        // In the downloaded text, $n stands for a line break.
        m_pageText.SetText(m_newsStatsOrdered[m_currentPage].GetText().Replace("$n", "\n"));
        m_pageTitle.SetCharacterSize(m_newsStatsOrdered[m_currentPage].GetTitleSize());
        m_pageTitle.SetText(m_newsStatsOrdered[m_currentPage].GetTitle());
    }

    private void ShowQuest()
    {
        // Opens the quest popup only while a quest is active and the diary says it is not
        // finished; otherwise nothing happens.
        if (WorldStats.GetInstance().CurrentQuest != null)
        {
            if (GameManager.GetPlayerData().Diary.IsQuestFinished() == false)
            {
                ImportantGameObjectHolder.editUIManager.DisplayQuestPopup();
            }
        }
    }

    private void ShowForge()
    {
        Close();
        ImportantGameObjectHolder.editMapManager.PointAtForge(false);
    }

    private void ShowSecondForge()
    {
        // With fewer than two forges, the shop's Army category opens at fixed position 4; with two
        // or more, PointAtForge is called with true.
        if (ImportantGameObjectHolder.editMapManager.forgeBuildings.Count < 2)
        {
            ImportantGameObjectHolder.editUIManager.ShowItemInShop(4, ShopStats.Category.Army);
        }
        else
        {
            ImportantGameObjectHolder.editMapManager.PointAtForge(true);
        }
    }

    private void ShowWallBreakerSpecialTargetMode()
    {
        // Looks for any wall breaker upgrade of type TAR that the player already owns. Without
        // one, the player is sent to the shop if there is no forge, or else to a forge; with one,
        // the tavern opens.
        Dictionary<int, UpgradeStats> wallBreakerUpgrades = WorldStats.GetInstance().GetTroopUpgradeStats(TroopStats.TROOP_TYPE_WALL_BREAKER);
        TroopUpgrade playerUpgrades = GameManager.GetPlayerData().GetTroopUpgrade(TroopStats.TROOP_TYPE_WALL_BREAKER);
        bool hasTargetModeUpgrade = false;
        foreach (var upgradeId in wallBreakerUpgrades.Keys)
        {
            if ((wallBreakerUpgrades[upgradeId].GetUpgradeType() == "TAR") && (playerUpgrades != null) && (playerUpgrades.HasUpgrade(wallBreakerUpgrades[upgradeId].GetID())))
            {
                hasTargetModeUpgrade = true;
            }
        }
        if (hasTargetModeUpgrade == false)
        {
            if (ImportantGameObjectHolder.editMapManager.forgeBuildings.Count == 0)
            {
                ImportantGameObjectHolder.editUIManager.ShowItemInShop(4, ShopStats.Category.Army);
            }
            else
            {
                ImportantGameObjectHolder.editMapManager.PointAtForge(true);
            }
        }
        else
        {
            ImportantGameObjectHolder.editUIManager.DisplayAnyTavern(false);
        }
    }

    private void ShowGuildPanel(GuildPanelPopupBehaviour.Page page = GuildPanelPopupBehaviour.Page.Lobby)
    {
        Player player = GameManager.GetPlayerData();
        if(player == null)
        {
            return;
        }

        // Players in a guild (gid above 0) get the requested page and all others get the Guilds
        // page; without player data nothing opens.
        if(player.gid > 0)
        {
            GuildPanelPopupBehaviour guildPanel = GenericPopupBehaviour.GetPopupWithoutActivation("Guild Panel").GetComponent<GuildPanelPopupBehaviour>();
            guildPanel.Display(page, true);
        }
        else
        {
            GuildPanelPopupBehaviour guildPanel = GenericPopupBehaviour.GetPopupWithoutActivation("Guild Panel").GetComponent<GuildPanelPopupBehaviour>();
            guildPanel.Display(GuildPanelPopupBehaviour.Page.Guilds, true);
        }
    }
}
