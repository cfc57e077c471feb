/*
 * Shows a guild's war history for the current and previous season. Once the guild panel is visible
 * and not transitioning, it fetches each season's wars asynchronously, sorts them by end time,
 * builds one coloured button per war and selects the latest. Selecting a war fills the two guild
 * frames and the outcome label, then fetches that war's members and fills a scroll list from a
 * coroutine in paced batches. The fields selectedWar, warButtons and activeUIButton and the two
 * war lists carry state between these steps. Awake resolves the child objects every later step
 * uses, so it must run before Load; the previous-season request starts only inside the
 * current-season callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SOLNOZO.Model;
using UnityEngine;

/// <summary>
/// A WarPageVariant that overrides Load and both tab handlers; the wars tab returns to the page's
/// previous variant.
/// </summary>
public class DetailsVariant : WarPageVariant
{
    /// <summary>
    /// Can be assigned before Awake to swap the data source; if it is still null, Awake creates a
    /// default GuildWarDataProvider.
    /// </summary>
    public IProvideGuildWarData GuildWarDataProvider;

    [SerializeField]
    public WarPage warPage;
    public GameObject listItemPrefab;
    public GameObject warButtonPrefab;

    /// <summary>
    /// Indexed by GetWarStatus: 0 lost, 1 draw, 2 won, 3 ongoing. This array, activeWarButtonColors
    /// and warStatusText must all keep four entries in that order.
    /// </summary>
    public Color[] warButtonColors = {new Color(0.47058824f, 0.12156863f, 0.02745098f), new Color(0.8901961f, 0.6901961f, 0.20392157f), new Color(0.47058824f, 0.5647059f, 0f), new Color(0.15294118f, 0.34509805f, 0.32941177f) };
    /// <summary>
    /// Brighter colours for the highlighted war button, the per-button status label and the war
    /// status label.
    /// </summary>
    public Color[] activeWarButtonColors = { new Color(0.6431373f, 0.12941177f, 0.039215688f), new Color(1, 0.76862746f, 0.22745098f), new Color(0.62352943f, 0.7529412f, 0f), new Color(0.22745098f, 0.5176471f, 0.49411765f) };

    /// <summary>
    /// Localization keys in the same status order as the colour arrays.
    /// </summary>
    public string[] warStatusText = { "{war_lost}", "{war_draw}", "{war_won}", "{war_ongoing}" };

    private Guild guild;

    /// <summary>
    /// Starts as an empty GameObject so the resource manager has a registration target; Load's
    /// callback replaces it with the loaded IconHolder, which LoadEmblem then clones.
    /// </summary>
    private GameObject iconHolderPrefab;

    private GameObject loading;
    private GameObject nothingHere;

    private GameObject seasonInfo;
    private GameObject playerInfo;
    private GameObject warInfo;
    private GameObject currentSeasonButtonInactive;
    private GameObject previousSeasonButtonInactive;
    private GameObject currentSeasonButton;
    private GameObject previousSeasonButton;
    private GameObject warList;

    private GameObject warStatusLabel;

    private GameObject opponentGuildFrame;
    private GameObject opponentGuildName;
    private GameObject opponentGuildScore;

    private GameObject playerGuildFrame;
    private GameObject playerGuildName;
    private GameObject playerGuildScore;

    public UIScrollList selectableList;

    private List<WarMember> warMembers;
    private List<GuildWar> currentSeasonWars;
    private List<GuildWar> previousSeasonWars;

    /// <summary>
    /// Survives reloads; LoadPanelAsync picks a default war only while this is null.
    /// </summary>
    private GuildWar selectedWar;

    /// <summary>
    /// Buttons for the season currently on screen, in list order; ShowWarsForSeason destroys and
    /// rebuilds them on every season switch.
    /// </summary>
    private List<GameObject> warButtons = new List<GameObject>();

    /// <summary>
    /// The highlighted war button, restored to its normal colour and unshined when another war is
    /// selected.
    /// </summary>
    private UIButton activeUIButton;

    /// <summary>
    /// Children are found by exact name, so renaming any of them in the hierarchy makes Find return
    /// null and the .gameObject access throw.
    /// </summary>
    public void Awake()
    {
        if (GuildWarDataProvider == null) GuildWarDataProvider = new GuildWarDataProvider();
        iconHolderPrefab = new GameObject();
        loading = transform.Find("Loading").gameObject;
        nothingHere = transform.Find("NothingToShow").gameObject;
        warInfo = transform.Find("WarInfo").gameObject;
        playerInfo = transform.Find("PlayerInfo").gameObject;
        seasonInfo = transform.Find("SeasonInfo").gameObject;

        currentSeasonButtonInactive = seasonInfo.transform.Find("CurrentSeasonButtonInactive").gameObject;
        previousSeasonButtonInactive = seasonInfo.transform.Find("PreviousSeasonButtonInactive").gameObject;
        currentSeasonButton = seasonInfo.transform.Find("CurrentSeasonButton").gameObject;
        previousSeasonButton = seasonInfo.transform.Find("PreviousSeasonButton").gameObject;
        warList = seasonInfo.transform.Find("WarList").gameObject;

        opponentGuildFrame = warInfo.transform.Find("OpponentGuildFrame").gameObject;
        playerGuildFrame = warInfo.transform.Find("PlayerGuildFrame").gameObject;

        opponentGuildScore = opponentGuildFrame.transform.Find("Score").gameObject;
        playerGuildScore = playerGuildFrame.transform.Find("Score").gameObject;

        opponentGuildName = opponentGuildFrame.transform.Find("Banner").Find("Label").gameObject;
        playerGuildName = playerGuildFrame.transform.Find("Banner").Find("Label").gameObject;

        warStatusLabel = warInfo.transform.Find("WarStatus").Find("Label").gameObject;
    }

    /// <summary>
    /// Data loading starts only inside the sprite callback, so no war button can clone
    /// iconHolderPrefab before the real IconHolder has replaced the placeholder. The spinner is
    /// shown and the member list hidden until data arrives.
    /// </summary>
    public override void Load(Guild guild)
    {
        this.guild = guild;
        GameManager.Instance.resourceManager.RegisterSpriteToUpdate(iconHolderPrefab, "IconHolder", (prefab, iconHolder) =>
        {
            iconHolderPrefab = iconHolder;

            ActionAfterPanelTransition(LoadPanelAsync);
        });

        loading.SetActive(true);
        selectableList.gameObject.SetActive(false);
    }

    #region Tab Tooggles

    public override void OnWarDetails()
    {
        warPage.ShowPreviousVariant();
    }

    public override void OnWarParticipations()
    {
        // The participations tab is not expected to reach this variant, so this only logs.
        Debug.Log("Nothing should call DetailsVariant.OnWarParticipation()");
    }

    #endregion
    #region Data Manipulation

    /// <summary>
    /// Chains two requests: the current season is sorted, shown and used for the default selection
    /// first, then the previous season is fetched. If both lists are empty or null, the empty-state
    /// panel is shown.
    /// </summary>
    private void LoadPanelAsync()
    {
        GuildWarDataProvider.GetAllWarsInCurrentSeasonAsync(guild, (List<GuildWar> currentWars) =>
        {
            currentSeasonWars = currentWars;
            if (currentSeasonWars != null)
            {
                // Ascending by end time with explicit -1/0/1 results, so the last element is the
                // war that ends latest and becomes the default selection.
                currentSeasonWars.Sort((war1, war2) =>
                {
                    var firstWarTime = war1.endTimeStamp.GetTotalMiliseconds();
                    var secondWarTime = war2.endTimeStamp.GetTotalMiliseconds();
                    if (firstWarTime < secondWarTime) return -1;
                    if (firstWarTime > secondWarTime) return 1;
                    return 0;
                });
            }

            if (selectedWar == null && currentSeasonWars != null && currentSeasonWars.Count > 0)
            {
                selectedWar = currentSeasonWars[currentSeasonWars.Count - 1];
            }
            FillCurrentSeason();

            GuildWarDataProvider.GetAllWarsInPreviousSeasonAsync(guild, (List<GuildWar> previousWars) =>
            {

                previousSeasonWars = previousWars;
                if (previousSeasonWars != null)
                {
                    previousSeasonWars.Sort((war1, war2) =>
                    {
                        var firstWarTime = war1.endTimeStamp.GetTotalMiliseconds();
                        var secondWarTime = war2.endTimeStamp.GetTotalMiliseconds();
                        if (firstWarTime < secondWarTime) return -1;
                        if (firstWarTime > secondWarTime) return 1;
                        return 0;
                    });
                }

                // The previous season supplies the default only when the current season had no
                // wars.
                if (selectedWar == null && previousSeasonWars != null && previousSeasonWars.Count > 0)
                {
                    selectedWar = previousSeasonWars[previousSeasonWars.Count - 1];
                }
                FillPreviousSeason();

                if (!(CurrentSeasonWarsExist() || PreviousSeasonWarsExist()))
                {
                    FallbackIfNoWars();
                }
            });
        });
    }

    /// <summary>
    /// Shows the season panel with the empty message instead of the spinner.
    /// </summary>
    private void FallbackIfNoWars()
    {
        seasonInfo.SetActive(true);
        nothingHere.SetActive(true);
        loading.SetActive(false);
    }

    /// <summary>
    /// Runs the action at once if the guild panel is visible and not transitioning; otherwise it
    /// registers the action as a transition delegate on the panel's UIPanel, so the action runs
    /// when that panel transitions.
    /// </summary>
    private void ActionAfterPanelTransition(Action action)
    {
        GameObject guildPanel = GenericPopupBehaviour.GetPopup("Guild Panel");
        bool isPanelActive = guildPanel.GetComponent<GuildPanelPopupBehaviour>().isVisible;
        bool isPanelTransitioning = guildPanel.GetComponent<UIPanel>().IsTransitioning;

        if (isPanelActive && !isPanelTransitioning)
        {
            action();
        }
        else
        {
            guildPanel.GetComponent<UIPanel>().AddTempTransitionDelegate((panel, transition) =>
            {
                action();
            });
        }
    }

    private bool CurrentSeasonWarsExist()
    {
        return (currentSeasonWars != null) && (currentSeasonWars.Count != 0);
    }

    private bool PreviousSeasonWarsExist()
    {
        return (previousSeasonWars != null) && (previousSeasonWars.Count != 0);
    }

    /// <summary>
    /// Does nothing when the current season is empty; when it has wars, the current season is shown
    /// in preference to the previous one.
    /// </summary>
    private void FillCurrentSeason()
    {
        if (CurrentSeasonWarsExist())
        {
            seasonInfo.SetActive(true);
            OnCurrentSeasonSelected();
        }
    }

    /// <summary>
    /// Loading(false) shows the spinner and hides the war and player panels until the member
    /// request for the auto-selected war returns. Clicking the last button selects the
    /// latest-ending war.
    /// </summary>
    private void OnCurrentSeasonSelected()
    {
        Loading(false);
        ShowWarsForSeason(currentSeasonWars);
        if (CurrentSeasonWarsExist())
        {
            // warButtons has one entry per non-null war, in sorted order, so the last entry is the
            // latest war.
            OnWarButtonClicked(warButtons[warButtons.Count - 1].GetComponent<UIButton>());
        }
        else
        {
            FallbackIfNoWars();
        }
        SwitchSeasonButtons(true);
    }

    private void OnPreviousSeasonSelected()
    {
        Loading(false);
        ShowWarsForSeason(previousSeasonWars);
        if (PreviousSeasonWarsExist())
        {
            OnWarButtonClicked(warButtons[warButtons.Count - 1].GetComponent<UIButton>());
        }
        else
        {
            FallbackIfNoWars();
        }
        SwitchSeasonButtons(false);
    }

    /// <summary>
    /// Exactly one object of each active/inactive pair is visible, and the two seasons always show
    /// opposite states.
    /// </summary>
    private void SwitchSeasonButtons(bool showCurrent)
    {
        currentSeasonButton.SetActive(showCurrent);
        currentSeasonButtonInactive.SetActive(!showCurrent);
        previousSeasonButton.SetActive(!showCurrent);
        previousSeasonButtonInactive.SetActive(showCurrent);
    }

    /// <summary>
    /// Shows the season panel, but switches to the previous season only when the current season has
    /// nothing to show.
    /// </summary>
    private void FillPreviousSeason()
    {
        if (PreviousSeasonWarsExist())
        {
            seasonInfo.SetActive(true);
            if (!CurrentSeasonWarsExist())
            {
                OnPreviousSeasonSelected();
            }
        }
    }

    /// <summary>
    /// Old buttons are destroyed before the new ones are built. With an empty or null list, only
    /// the empty message is shown.
    /// </summary>
    private void ShowWarsForSeason(List<GuildWar> guildWars)
    {
        foreach (GameObject guildWar in warButtons)
        {
            Destroy(guildWar);
        }
        warButtons.Clear();

        if (guildWars == null || guildWars.Count == 0)
        {
            NothingToShow();
            return;
        }

        nothingHere.SetActive(false);
        loading.SetActive(false);
        warList.SetActive(true);

        for (var index = 0; index < guildWars.Count; index++)
        {
            var guildWar = guildWars[index];
            // A null war is skipped but still uses its index, so it leaves a positional gap and
            // the following labels keep counting from their list position.
            if (guildWar == null) continue;

            var instance = Instantiate(warButtonPrefab) as GameObject;
            var warButton = instance.GetComponent<UIButton>();
            warButton.Data = guildWar;
            warButton.SetValueChangedDelegate(OnWarButtonClicked);
            warButton.SetColor(warButtonColors[GetWarStatus(guildWar)]);

            // Buttons stack downward at three quarters of their height: with a height of 40, index
            // 2 sits at y = -60.
            var yPosition = warButton.height;

            instance.transform.parent = warList.transform;
            instance.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
            instance.transform.localPosition = new Vector3(0, -index * yPosition * 0.75f, -0.2f);

            // The emblem takes the placeholder's position; the placeholder is destroyed
            // afterwards, so only the IconHolder remains on the button.
            var iconHolder = LoadEmblem(guildWar.oponentGuildEmblem, instance, instance.transform.Find("EmblemPlaceholder").gameObject);
            var label = instance.transform.Find("ButtonLabel").GetComponent<SpriteText>();
            label.Text = "{war} " + (index+1);

            var statusLabel = instance.transform.Find("StatusLabel").GetComponent<SpriteText>();
            statusLabel.Text = warStatusText[GetWarStatus(guildWar)];
            statusLabel.Color = activeWarButtonColors[GetWarStatus(guildWar)];

            Destroy(instance.transform.Find("EmblemPlaceholder").gameObject);
            warButtons.Add(instance);
        }
    }

    /// <summary>
    /// Clones the IconHolder, places it at the placeholder's local position, sets the emblem frame
    /// and copies the parent's layer onto both the holder and its Icon child so they render with
    /// the parent. The name "IconHolder" lets OnWarButtonClicked find it later. The caller must
    /// destroy the placeholder.
    /// </summary>
    private GameObject LoadEmblem(int emblemId, GameObject parent, GameObject childToReplace)
    {
        var iconHolder = Instantiate(iconHolderPrefab) as GameObject;
        iconHolder.transform.parent = parent.transform;
        iconHolder.transform.localPosition = childToReplace.transform.localPosition;
        var icon = iconHolder.transform.Find("Icon").GetComponent<PackedSprite>();
        icon.SetFrame(emblemId, 0);
        iconHolder.layer = parent.layer;
        iconHolder.transform.Find("Icon").gameObject.layer = parent.layer;
        iconHolder.transform.localScale = new Vector3(0.55f, 0.55f, 1);
        iconHolder.name = "IconHolder";
        return iconHolder;
    }

    /// <summary>
    /// Maps a war to an index into the colour and text arrays. Scores 120 to 90 give CompareTo 1,
    /// so 2 (won); equal scores give 1 (draw). A war whose end time, converted from ticks to
    /// milliseconds, is still later than now overrides this to 3 (ongoing). A null war yields 0.
    /// </summary>
    private int GetWarStatus(GuildWar guildWar)
    {
        if (guildWar == null) return 0;
        int warResult = (guildWar.guildScore.CompareTo(guildWar.oponentGuildScore) + 1);
        if (guildWar.endTimeStamp.Ticks / TimeSpan.TicksPerMillisecond > GameManager.GetTimeNowInMiliseconds())
        {
            warResult = 3;
        }
        return warResult;
    }

    /// <summary>
    /// Fired by button clicks and called directly by the season methods for the latest war. It
    /// moves the highlight, fills both guild frames, then requests the war's members; the spinner
    /// stays up until that request returns.
    /// </summary>
    private void OnWarButtonClicked(IUIObject uiObject)
    {
        Loading(false);
        selectedWar = ((IEZDragDrop)uiObject).Data as GuildWar;
        if (selectedWar == null) return;

        if (activeUIButton != null)
        {
            activeUIButton.Color = warButtonColors[GetWarStatus(activeUIButton.Data as GuildWar)];
            activeUIButton.transform.Find("Shine").gameObject.SetActive(false);
        }

        activeUIButton = uiObject as UIButton;
        activeUIButton.Color = activeWarButtonColors[GetWarStatus(activeUIButton.Data as GuildWar)];
        activeUIButton.transform.Find("Shine").gameObject.SetActive(true);

        // Runs only on the first selection: once icon holders replace the frame placeholders,
        // Find("IconHolder") succeeds and this is skipped. The emblems are set to their real
        // frames just below.
        if (playerGuildFrame.transform.Find("IconHolder") == null)
        {
            LoadEmblem(0, playerGuildFrame, playerGuildFrame.transform.Find("EmblemPlaceholder").gameObject);
            LoadEmblem(0, opponentGuildFrame, opponentGuildFrame.transform.Find("EmblemPlaceholder").gameObject);
            Destroy(playerGuildFrame.transform.Find("EmblemPlaceholder").gameObject);
            Destroy(opponentGuildFrame.transform.Find("EmblemPlaceholder").gameObject);
        }

        // When attacker is false, the guild* fields go to the opponent frame and the oponent*
        // fields go to the player frame; when it is true, they are swapped.
        if (!selectedWar.attacker)
        {
            opponentGuildName.GetComponent<SpriteText>().Text = selectedWar.guildName;
            opponentGuildScore.GetComponent<SpriteText>().Text = selectedWar.guildScore.ToString();
            opponentGuildFrame.transform.Find("IconHolder").FindChild("Icon").GetComponent<PackedSprite>().SetFrame(selectedWar.guildEmblem, 0);

            playerGuildName.GetComponent<SpriteText>().Text = selectedWar.oponentGuildName;
            playerGuildScore.GetComponent<SpriteText>().Text = selectedWar.oponentGuildScore.ToString();
            playerGuildFrame.transform.Find("IconHolder").FindChild("Icon").GetComponent<PackedSprite>().SetFrame(selectedWar.oponentGuildEmblem, 0);
        }
        else
        {
            opponentGuildName.GetComponent<SpriteText>().Text = selectedWar.oponentGuildName;
            opponentGuildScore.GetComponent<SpriteText>().Text = selectedWar.oponentGuildScore.ToString();
            opponentGuildFrame.transform.Find("IconHolder").FindChild("Icon").GetComponent<PackedSprite>().SetFrame(selectedWar.oponentGuildEmblem, 0);

            playerGuildName.GetComponent<SpriteText>().Text = selectedWar.guildName;
            playerGuildScore.GetComponent<SpriteText>().Text = selectedWar.guildScore.ToString();
            playerGuildFrame.transform.Find("IconHolder").FindChild("Icon").GetComponent<PackedSprite>().SetFrame(selectedWar.guildEmblem, 0);
        }

        var warStatus = GetWarStatus(selectedWar);
        warStatusLabel.GetComponent<SpriteText>().Text = warStatusText[warStatus];
        warStatusLabel.GetComponent<SpriteText>().Color = activeWarButtonColors[warStatus];

        GuildWarDataProvider.GetWarDataAsync(selectedWar, guild, (List<WarMember> members) =>
        {
            warMembers = members;
            FillSelectedWarMemberData();
            Loading(true);
        });
    }

    /// <summary>
    /// true shows the war and player panels and hides the spinner; false, the default, does the
    /// reverse.
    /// </summary>
    private void Loading(bool ended = false)
    {
        playerInfo.SetActive(ended);
        warInfo.SetActive(ended);
        loading.SetActive(!ended);
    }

    private void FillSelectedWarMemberData()
    {
        AdjustListCamera();
        UpdateGuildMembersScores();
    }

    #endregion

    #region - View Manipulation -

    private void NothingToShow()
    {
        loading.SetActive(false);
        nothingHere.SetActive(true);
    }

    private void AdjustListCamera()
    {
        Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), selectableList);
    }

    /// <summary>
    /// Matches the row count to the member count, adding prefab rows at the end or removing from
    /// index 0. For example, 5 rows and 3 members remove two rows.
    /// </summary>
    private void AdjustListElements()
    {
        while (selectableList.Count < warMembers.Count)
        {
            GameObject prefab = Instantiate(listItemPrefab) as GameObject;
            selectableList.AddItem(prefab);
        }

        while (selectableList.Count > warMembers.Count)
        {
            selectableList.RemoveItem(0, true);
        }
    }

    /// <summary>
    /// Shows the empty message if any input is missing or this object is inactive. The this != null
    /// test uses Unity's equality, which is false once the component is destroyed.
    /// </summary>
    private void UpdateGuildMembersScores()
    {
        if (guild == null || selectedWar == null || warMembers == null || !gameObject.activeSelf)
        {
            NothingToShow();
            return;
        }

        if (this != null)
            MonoBehaviorExt.StartSecureCoroutine(this, FillList(), null);
    }

    #endregion

    #region - Coroutine Based Methods -
    /// <summary>
    /// Stops at once if the object was deactivated before the coroutine started.
    /// </summary>
    private IEnumerator FillList()
    {
        if (!gameObject.activeSelf)
        {
            yield break;
        }

        loading.SetActive(false);
        AdjustListElements();

        ((Component)selectableList).gameObject.SetActive(true);

        // Ranks members by finalScore, then honor, then crowns, all descending; row i shows the
        // member at position i after this sort.
        warMembers.Sort((a, b) =>
        {
            int result = b.finalScore.CompareTo(a.finalScore);
            if (result == 0) result = b.honor.CompareTo(a.honor);
            if (result == 0) result = b.crowns.CompareTo(a.crowns);
            return result;
        });

        for (int i = 0; i < warMembers.Count; i++)
        {
            SetWarMemberDetails(i);
            // Pauses after every ninth row: after the ninth row (i = 8), i > 9 is false, so it
            // waits 0.5 s; after rows 18, 27 and later it waits 0.05 s.
            if ((i + 1) % 9 == 0)
            {
                yield return new WaitForSeconds(i > 9 ? 0.05f : 0.5f);
            }
        }
    }

    /// <summary>
    /// Fills row i from warMembers[i] and returns early if the list has no item at that index.
    /// </summary>
    private void SetWarMemberDetails(int i)
    {
        if (selectableList.GetItem(i) == null)
        {
            return;
        }

        GameObject listItem = selectableList.GetItem(i).gameObject;

        if (listItem == null) return;

        listItem.transform.Find("Rank").GetComponent<SpriteText>().Text = (i + 1).ToString();

        // An honor of -1 hides the rank icon and title. Otherwise both the frame and the honor
        // stats entry use honor - 1 as a zero-based index.
        if (warMembers[i].honor != -1)
        {
            listItem.transform.Find("RankIcon").GetComponent<PackedSprite>().SetFrame(0, warMembers[i].honor - 1);
            listItem.transform.Find("RankIcon").Find("HonorTitle").GetComponent<SpriteText>().Text = "{honor_" + WorldStats.GetInstance().GetHonorStats()[warMembers[i].honor - 1].GetName() + "}";
            listItem.transform.Find("RankIcon").gameObject.SetActive(true);
            listItem.transform.Find("RankIcon").Find("HonorTitle").gameObject.SetActive(true);
        }
        else
        {
            listItem.transform.Find("RankIcon").gameObject.SetActive(false);
            listItem.transform.Find("RankIcon").Find("HonorTitle").gameObject.SetActive(false);
        }

        listItem.transform.Find("Name").GetComponent<SpriteText>().Text = warMembers[i].username;
        // Members with guildRole 1 get a yellow name; everyone else is white.
        if (warMembers[i].guildRole == 1)
        {
            listItem.transform.Find("Name").GetComponent<SpriteText>().SetColor(new Color(1, 0.9607843f, 0.40784314f, 1));
        }
        else
        {
            listItem.transform.Find("Name").GetComponent<SpriteText>().SetColor(Color.white);
        }
        listItem.transform.Find("Compasses").GetComponent<SpriteText>().Text = warMembers[i].compassesLeft + "/" + warMembers[i].compassesAll;
        listItem.transform.Find("WarPoints").GetComponent<SpriteText>().Text = warMembers[i].finalScore.ToString();

        // The local player's row is tinted green, and its honor icon and title come from the
        // player's own honor level, replacing the member record's values.
        if (warMembers[i].id == GameManager.GetPlayerData().id)
        {
            listItem.GetComponent<PackedSprite>().Color = new Color(0.5f, 1f, 0.5f);
            listItem.transform.Find("RankIcon").Find("HonorTitle").GetComponent<SpriteText>().Text = "{honor_" + WorldStats.GetInstance().GetHonorStats()[GameManager.GetPlayerData().GetHonorLevel() - 1].GetName() + "}";
            listItem.transform.Find("RankIcon").GetComponent<PackedSprite>().SetFrame(0, GameManager.GetPlayerData().GetHonorLevel() - 1);
        }
        else
        {
            listItem.GetComponent<PackedSprite>().Color = Color.white;
        }
        listItem.transform.Find("Details").GetComponent<UIButton>().SetValueChangedDelegate(OnDetailsButton);
        // The member id rides on the button's data so OnDetailsButton can open that member's
        // details.
        listItem.transform.Find("Details").GetComponent<UIButton>().Data = warMembers[i].id;

        listItem.SetActive(true);
    }

    /// <summary>
    /// Clears the list and closes the guild panel without fading, then opens the player details
    /// panel for the member id stored on the pressed button, passing it the guild panel behaviour.
    /// </summary>
    public void OnDetailsButton(IUIObject obj)
    {
        GuildPanelPopupBehaviour guildPanelBehaviour = GenericPopupBehaviour.GetPopup("Guild Panel").GetComponent<GuildPanelPopupBehaviour>();

        // Close the summary popup
        selectableList.ClearList(true);
        guildPanelBehaviour.CloseWithoutFading();

        // Display the details popup and set its close delegate
        PlayerDetailsPopupBehaviour detailsPanelBehaviour = GenericPopupBehaviour.GetPopupWithoutActivation("Player Details Panel").GetComponent<PlayerDetailsPopupBehaviour>();
        detailsPanelBehaviour.Display((int)obj.gameObject.GetComponent<UIButton>().data, guildPanelBehaviour);
    }

    /// <summary>
    /// Empties the list whenever this object is disabled; FillList recreates the rows on the next
    /// selection.
    /// </summary>
    public void OnDisable()
    {
        selectableList.ClearList(true);
    }
    #endregion
}
