/*
 * Builds and shows the achievement list popup. GenerateAchievementOrder walks the configured
 * achievement order against the player's progression. It picks each achievement's current level,
 * hides rows whose unlock conditions fail, and returns {ID, level, status} rows in display order,
 * unlocking Google Play achievements for completed levels as it goes. LoadAchievementList sizes
 * the scroll list to those rows, fills them in batches and writes the completed/total counter;
 * allAchievements and achievementsCompleted are running totals shared by both methods. Row buttons
 * call CollectCallback, which grants rewards and then reloads or closes, and OnShowMeButton, which
 * closes and points at a related shop item or building.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;

public class AchievementPopupBehaviour : GenericPopupBehaviour
{
    private const int ORDER_ID = 0;
    private const int ORDER_LEVEL = 1;
    private const int ORDER_STATUS = 2;
    public GameObject achievementTemplatePrefab;
    public UIScrollList selectableList;
    public GameObject Counter;
    public GameObject googleAchievementsButton;
    /// <summary>
    /// Sum of level counts gathered by GenerateAchievementOrder, shown on the right of the counter
    /// after six is subtracted.
    /// </summary>
    private int allAchievements = 0;
    /// <summary>
    /// Incremented by GenerateAchievementOrder for lower completed levels of multi-level
    /// achievements and by LoadAchievementList for rows whose shown status is -2.
    /// </summary>
    private int achievementsCompleted = 0;
    /// <summary>
    /// Bumped by each LoadAchievementList run; an older run stops once a newer one has started.
    /// </summary>
    private int loadVersion = 0;
    /// <summary>
    /// Set by Display; nothing in this class clears it.
    /// </summary>
    public static bool displayed = false;

    public void Start()
    {
        desactivateOnClose = false;
        // The placeholder stays until LoadAchievementList has filled every row and writes the real
        // count.
        Counter.GetComponent<SpriteText>().Text = "{loading} ..";
        base.Start();
        // Runs order generation once at start, so Google Play unlocks happen without waiting for
        // Display.
        InitializeAchievements();
    }

    public void OnScreenIsEmpty()
    {
        Display();
    }

    public void Display()
    {
        // Display does nothing while other notifications occupy the screen;
        // DisplayWhenScreenIsEmpty queues OnScreenIsEmpty to retry once the screen clears.
        if(!GameManager.Instance.notificationManager.IsScreenEmpty())
        {
            return;
        }

        if(googleAchievementsButton != null)
        {
            // The Google button is visible only when the social manager exists and reports a
            // linked account; it is rewired to ShowGoogleAchievements on every Display.
            if(GameManager.Instance.SocialPlatformsManager != null && GameManager.Instance.SocialPlatformsManager.IsGALinked())
            {
                googleAchievementsButton.SetActive(true);
            }
            else
            {
                googleAchievementsButton.SetActive(false);
            }

            UIButton comp = googleAchievementsButton.GetComponent<UIButton>();
            if(comp)
            {
                comp.methodToInvoke = "ShowGoogleAchievements";
                comp.scriptWithMethodToInvoke = this;
            }
        }

        displayed = true;

        // The counters are reset here and again in LoadAchievementList, because
        // GenerateAchievementOrder adds to them on every run and they would otherwise pile up
        // across openings.
        allAchievements = 0;
        achievementsCompleted = 0;
        // Close deactivates the list, so it is switched back on before the coroutine fills it.
        selectableList.gameObject.SetActive(true);
        this.StartSecureCoroutine(LoadAchievementList());
        base.Display();
    }

    public void DisplayWhenScreenIsEmpty()
    {
        GameManager.Instance.notificationManager.RegisterInQueue(new OnSceenIsEmpty(OnScreenIsEmpty));
    }

    /// <summary>
    /// Row IDs are zero-based indexes into achievements and progression. Rows with status -1 come
    /// first. Next comes the first status&gt;0 row of each achievement type 1 to 4, then the
    /// remaining status&gt;0 rows grouped by level, then all others in encounter order.
    /// </summary>
    public List<int[]> GenerateAchievementOrder(List<List<AchievementStats>> achievements, List<List<int>> progression, List<short> achievementsUnlocked)
    {
        // Generate the list of achievements to show in the right order.
        List<int> achievementOrder = WorldStats.GetInstance().GetAchievementOrder();
        List<int[]> achievementToDisplay = new List<int[]>();
        int buildings = 0;
        int soldier = 0;
        int economy = 0;
        int[] achievementPerType = new int[3];
        int addedReadyToCollect = 0;
        int addedCompleted = 0;

        // Go through all achievements and add the right ones to the list.
        for(int i = 0; i < achievementOrder.Count; i++)
        {
            // Order entries are one-based, so entry 7 reads achievements[6] and progression[6].
            int ID = achievementOrder[i] - 1;
            int level = 0;
            int status = 0;

            // Achievements above the player's achievement type are skipped entirely and add
            // nothing to allAchievements.
            if(achievements[ID][level].GetAchievementPlayerType() > GameManager.GetPlayerData().GetPlayerAchievementType())
            {
                continue;
            }

            // A single-level achievement stays at level 0; its completion is counted later in
            // LoadAchievementList when the row shows status -2.
            if(achievements[ID].Count == 1)
            {
                status = progression[ID][level];
                allAchievements++;
                CheckGoogleAchievements(achievements,ID,level,status);
            }
            else
            {
                status = progression[ID][level];

                // Advances past each level at status -2, counting it and unlocking its Google
                // achievement, and stops at the first other status; the last level is never
                // advanced past. Example: [-2, -2, 5] gives level 2, status 5,
                // achievementsCompleted += 2, allAchievements += 3.
                for(int j = 0; j < progression[ID].Count-1; j++)
                {
                    // Accumulate to reach last (=highest) level. The actual achievementstatus needs to be in "status"
                    if(status == -2)
                    {
                        CheckGoogleAchievements(achievements,ID,level,status);
                        achievementsCompleted++;
                        status = progression[ID][++level];
                    }
                }
                //Level has been given, so add which one is highest's "maxlevel"
                allAchievements += progression[ID].Count;
            }

            // Decide if it's appropriate to show this achievement
            bool hide = false;

            // The town hall condition hides only a first-level achievement whose status is neither
            // -2 nor -1.
            if( (GameManager.GetPlayerData().GetTownhallLevel() < achievements[ID][level].GetUnlockLevelCondition()) && status != -2 && status != -1 && level == 0)
            {
                hide = true;
            }
            else // Show the achievement only if at least one of the needed achievements is represented in the list.
                if(status != -2 && status != -1)
                {
                    // Parents are one-based IDs, positive for regular achievements and negative
                    // for daily ones; the first failing parent hides the row and ends the scan.
                    int[] parentsID = achievements[ID][level].GetUnlockParentCondition();

                    for(int parentIndex=0; parentIndex < parentsID.Length; parentIndex++)
                    {
                        // A parent equal to the achievement itself hides the row, and so does any
                        // parent at all while status is 0.
                        if(parentsID[parentIndex] == ID + 1 || status == 0)
                        {
                            hide = true;
                            break;
                        }
                        if(parentsID[parentIndex] > 0) // Non-daily achievements
                        {
                            // The required parent level is one-based too: parent 3 at level 2
                            // checks progression[2][1] for -2.
                            if(progression[parentsID[parentIndex]-1][achievements[ID][level].GetUnlockParentLevelCondition()[parentIndex]-1] != -2)
                            {
                                // An unfinished parent level hides the row only if the player's
                                // newAchievements flag is set or the parent ID is below 51;
                                // otherwise the next parent is checked.
                                if(GameManager.GetPlayerData().newAchievements || parentsID[parentIndex] < 51 )
                                {
                                    hide = true;
                                    break;
                                }
                            }
                        }
                        // Parent -3 maps to index -(-3 - 1) = 4; the row stays hidden unless the
                        // last level of progression[4] is -2.
                        if(parentsID[parentIndex] < 0) // Daily achievements
                        {
                            // Allow all achievements to give preview if "completed" daily repeater achievement
                            if(progression[-(parentsID[parentIndex]-1)][progression[-(parentsID[parentIndex]-1)].Count-1] != -2)
                            {
                                hide = true;
                                break;
                            }
                        }

                    }
                }

            // If not hidden, we must decide index order to show
            if(!hide)
            {
                int addIndexAt = 0;
                if(achievementsUnlocked[ID] > 0)
                {
                    addedReadyToCollect++;
                }
                // Rows with status -1 form the front block; buildings counts them and marks where
                // the later groups start.
                if( status == -1)
                {
                    addIndexAt = buildings++;
                }
                else if( status > 0)
                {
                    // A status>0 row goes to the end of its level's group. Example: buildings 2,
                    // achievementPerType {1, 1, 0}, level 1 gives index 2 + 1 + 1 = 4, then
                    // achievementPerType[1] becomes 2.
                    addIndexAt =  buildings;

                    for(int k = 0; k <= level; k++)
                    {
                        addIndexAt += achievementPerType[k];
                    }

                    achievementPerType[level]++;
                    addedCompleted++;
                }
                else
                {
                    // Any other status lands at the current end, because buildings +
                    // addedCompleted + economy equals the number of rows inserted so far, with
                    // soldier staying 0.
                    addIndexAt = buildings + addedCompleted + soldier + economy;
                    economy++;
                }
                achievementToDisplay.Insert(addIndexAt, new int[] { ID, level, status });
            }
        }

        // Make sure the achievements available to claim are always first.
        allAchievements -= 6;

        // One slot per achievement type 1 to 4; an ID of -1 marks a slot that is still empty.
        List<int[]> readyAchievementID = new List<int[]>();
        readyAchievementID.Add(new int[]{-1,0,0});
        readyAchievementID.Add(new int[]{-1,0,0});
        readyAchievementID.Add(new int[]{-1,0,0});
        readyAchievementID.Add(new int[]{-1,0,0});

        for(int i=0; i<achievementToDisplay.Count;i++)
        {
            // Type 0 never fills a slot, and the scan stops once all four slots are filled.
            int type = WorldStats.GetInstance().GetAchievementType(achievementToDisplay[i][0]);
            if(type >0)
            {
                if(achievementToDisplay[i][2]>0 && readyAchievementID[type-1][0]==-1)
                {
                    readyAchievementID[type-1] = achievementToDisplay[i];
                }
            }
            if(readyAchievementID[0][0]>=0 && readyAchievementID[1][0]>=0 && readyAchievementID[2][0]>=0 && readyAchievementID[3][0]>=0)
            {
                break;
            }
        }
        // Going from type 4 down to 1 and inserting each at index buildings leaves them in order
        // 1, 2, 3, 4 right after the -1 block. Remove finds each row because the slot holds the
        // same array instance that is in the list.
        for(int i=3; i>=0; i--)
        {
            if(readyAchievementID[i][0]>=0 && achievementToDisplay.Count>buildings)
            {

                achievementToDisplay.Remove(readyAchievementID[i]);
                achievementToDisplay.Insert(buildings, readyAchievementID[i]);
            }
        }
        return achievementToDisplay;
    }

    private static void CheckGoogleAchievements(List<List<AchievementStats>> achievements, int ID, int level,
        int status)
    {
        // Unlock google achievements
        if( status == -2 && !String.IsNullOrEmpty(achievements[ID][level].GetGooogleAchievementID()))
        {
            GooglePlayGameServices.UnlockAchievement(achievements[ID][level].GetGooogleAchievementID());
        }
    }

    /// <summary>
    /// Regenerates the order, matches the scroll list's item count to it, then fills the rows,
    /// yielding after every fifth row.
    /// </summary>
    private IEnumerator LoadAchievementList()
    {
        int version = ++loadVersion;
        allAchievements = 0;
        achievementsCompleted = 0;

        // Obtain achievements
        List<List<AchievementStats>> achievementsStats = WorldStats.GetInstance().GetAchievementStats();

        // Declare and obtain indexed achievements based on existing achievements
        List<List<int> > currentAchievementProgression = GameManager.GetPlayerData().GetAllAchievementsProgression();

        // Declare and obtain indexed achievements based on existing achievements
        List<short> achievementsUnlocked = GameManager.GetPlayerData().GetNewUnlockedAchievements();

        // Generate the order achievements will be shown
        List<int[]> order = GenerateAchievementOrder(achievementsStats, currentAchievementProgression, achievementsUnlocked);

        // Prepare the list to have the right number of elements
        Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List),selectableList);
        // Items are created from the template or removed from the front until the counts match;
        // the remaining items are reused and displayed again.
        while (order.Count > selectableList.Count)
        {
            selectableList.CreateItem(achievementTemplatePrefab);
        }
        while (order.Count < selectableList.Count)
        {
            selectableList.RemoveItem(0, true);
        }

        if(selectableList.Count > 2)
        {
            selectableList.ScrollToItem(1,0);
        }

        if(achievementsStats != null)
        {
            for(int i = 0; i < order.Count; i++)
            {
                int ID = order[i][0];
                int level = order[i][1];
                int status = order[i][2];

                // A status 0 row keeps its slot but is neither filled nor counted.
                if(status == 0)
                    continue;

                selectableList.GetItem(i).gameObject.GetComponent<AchievementItemBahaviour>().Display
                    (
                        ID,
                        level,
                        status,
                        achievementsStats,
                        currentAchievementProgression,
                        achievementsUnlocked,
                        OnShowMeButton,
                        CollectCallback
                    );

                if(status == -2)
                {
                    achievementsCompleted++;
                }
                // Pauses 0.5 s after the first five rows (i = 4), then 0.05 s after each later
                // batch (i = 9, 14, ...).
                if((i+1)%5 == 0)
                {
                    yield return new WaitForSeconds((i > 5 ? 0.05f : 0.5f));
                    if(version != loadVersion)
                    {
                        yield break;
                    }
                }
            }
            // Written only after every row is filled; the left side also includes the lower levels
            // counted during generation.
            Counter.GetComponent<SpriteText>().Text = achievementsCompleted + " / " + allAchievements;
        }

        // Realigned again because the list content changed during filling.
        Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List),selectableList);
    }

    /// <summary>
    /// The button's Data holds the achievement ID, which is passed to CollectReward.
    /// </summary>
    private void CollectCallback(object obj)
    {
        UIActionBtn btn = obj as UIActionBtn;
        int id = (int)btn.Data;
        // Hiding the button first stops the same row from being collected again while the list
        // reloads.
        btn.gameObject.SetActive(false);
        // rewards[0] is passed on as gems, rewards[1] as experience and rewards[2] as the popup's
        // level; a negative rewards[2] skips all granting and UI updates.
        int[] rewards = GameManager.GetPlayerData().CollectReward(id);
        if(rewards[2] >= 0) // Won't collect anything form the server if the first achievement is not newly completed and poped up
        {
            // Collect Rewards
            GameManager.Instance.RewardGemsAfterAchievement(id, rewards[2],rewards[0],null);
            GameManager.GetPlayerData().AddExperience(rewards[1]);

            // Update UI
            if(ImportantGameObjectHolder.editUIManager)
            {
                ImportantGameObjectHolder.editUIManager.UpdatePlayerData();
            }

            // Load new achievement or disappear if none is availalable
            if(GameManager.GetPlayerData().GetAchievementsNumberToCollect() > 0)
            {
                this.StartSecureCoroutine(LoadAchievementList());
            }
            else
            {
                Close();
            }
            // Confirm with a graphical image
            if(FeatureExtensions.IsEnabled(Feature.SimpleAchievementAnim, GameManager.GetPlayerData().AbGroup))
            {
                this.StartSecureCoroutine(ImportantGameObjectHolder.editUIManager.TriggerCollectAnimation(btn.transform.position, BuildingStats.BuildingProductionType.Nothing, rewards[0], "Top", false, 0.0f));
                this.StartSecureCoroutine(ImportantGameObjectHolder.editUIManager.TriggerCollectAnimation(btn.transform.position, BuildingStats.BuildingProductionType.Experience, rewards[1], "Top", false, 1f));
            }
            else if (GetPopupWithoutActivation("AchievementRewardConfirmationPanel")) //Confirm if the popup exists(if disabled on the client end.)
            {
                AchievementRewardConfirmationPopupBehaviour popup = GetPopupWithoutActivation("AchievementRewardConfirmationPanel").GetComponent<AchievementRewardConfirmationPopupBehaviour>();
                // Passes id -1 and the completed count plus one, which keeps the popup's Log10
                // timing argument at 1 or more.
                popup.Display(rewards[0], rewards[1], -1, rewards[2], achievementsCompleted + 1);
                ImportantGameObjectHolder.editUIManager.UpdateExperienceProgressBar();
            }
        }
    }

    // show buildings that make achievement possible
    public void OnShowMeButton(object obj)
    {

        // The popup closes first. Each case then blinks a shop slot in a category or points the
        // map at a building, and IDs without a case only close.
        UIActionBtn btn = obj as UIActionBtn;
        int id = (int)btn.Data;
        EditUIManager mngr = ImportantGameObjectHolder.editUIManager;
        Close();
        switch(id)
        {
            // Achievement Missions
        case 12:
            mngr.ShowItemInShopAndMakeButtonBlink(5, ShopStats.Category.Army);
            break;
        case 15:
            mngr.ShowItemInShopAndMakeButtonBlink(2, ShopStats.Category.Army);
            break;
        case 14:
            ImportantGameObjectHolder.editMapManager.PointAtForge(false);
            break;
        case 17:
            mngr.ShowItemInShopAndMakeButtonBlink(1, ShopStats.Category.Resources);
            break;
        case 16:
            mngr.ShowItemInShopAndMakeButtonBlink(0, ShopStats.Category.Resources);
            break;
        case 13:
            mngr.ShowItemInShopAndMakeButtonBlink(7, ShopStats.Category.Resources);
            break;
        case 18:
            mngr.ShowItemInShopAndMakeButtonBlink(1, ShopStats.Category.Defenses);
            break;
        case 11:
            ImportantGameObjectHolder.editMapManager.PointAtTownhall();
            break;
        case 37:
            ImportantGameObjectHolder.editMapManager.PointAtGuildHouse();
            break;
        case 55:
                 mngr.ShowItemInShopAndMakeButtonBlink(1, ShopStats.Category.Resources);
                break;
        case 54:
                 mngr.ShowItemInShopAndMakeButtonBlink(0, ShopStats.Category.Resources);
                break;

        case 51:
                mngr.ShowItemInShopAndMakeButtonBlink(0, ShopStats.Category.Defenses);
                break;

        case 62:
                mngr.ShowItemInShopAndMakeButtonBlink(3, ShopStats.Category.Defenses);
                break;

        case 63:
                mngr.ShowItemInShopAndMakeButtonBlink(2, ShopStats.Category.Defenses);
                break;

        case 65:
                mngr.ShowItemInShopAndMakeButtonBlink(4, ShopStats.Category.Defenses);
                break;

        case 66:
                 mngr.ShowItemInShopAndMakeButtonBlink(1, ShopStats.Category.Army);
                break;

        case 68:
                mngr.ShowItemInShopAndMakeButtonBlink(3, ShopStats.Category.Resources);
                break;

        case 69:
                mngr.ShowItemInShopAndMakeButtonBlink(5, ShopStats.Category.Defenses);
                break;

        case 71:
                 mngr.ShowItemInShopAndMakeButtonBlink(5, ShopStats.Category.Resources);
                break;

        case 72:
                mngr.ShowItemInShopAndMakeButtonBlink(2, ShopStats.Category.Resources);
                break;

        case 75:
                mngr.ShowItemInShopAndMakeButtonBlink(3, ShopStats.Category.Army);
                break;

        case 76:
            ImportantGameObjectHolder.editMapManager.PointAtBuilding(34);
            break;
        case 52:
            ImportantGameObjectHolder.editMapManager.PointAtBuilding(6);
            break;
        case 56:
            ImportantGameObjectHolder.editMapManager.PointAtBuilding(2);
            break;
        case 57:
            ImportantGameObjectHolder.editMapManager.PointAtBuilding(3);
            break;
        case 58:
            ImportantGameObjectHolder.editMapManager.PointAtBuilding(6);
            break;
        case 59:
            ImportantGameObjectHolder.editMapManager.PointAtBuilding(6);
            break;
        case 60:
            ImportantGameObjectHolder.editMapManager.PointAtBuilding(4);
            break;
        case 61:
            ImportantGameObjectHolder.editMapManager.PointAtBuilding(6);
            break;
        case 64:
            ImportantGameObjectHolder.editMapManager.PointAtTownhall();
            break;
        case 70:
            ImportantGameObjectHolder.editMapManager.PointAtBuilding(5);
            break;
        case 73:
            ImportantGameObjectHolder.editMapManager.PointAtBuilding(31);
            break;
        case 74:
            ImportantGameObjectHolder.editMapManager.PointAtBuilding(33);
            break;
        default: break;
        }
    }

    /// <summary>
    /// Also deactivates the list, which Display switches back on.
    /// </summary>
    public override void Close()
    {
        base.Close();
        selectableList.gameObject.SetActive(false);
    }

    /// <summary>
    /// While the popup is visible, the list camera is realigned every frame.
    /// </summary>
    void Update ()
    {
        if(isVisible)
        {
            Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List),selectableList);
        }

        base.Update();
    }

    /// <summary>
    /// Shows the native Google Achievements pop up
    /// </summary>
    public void ShowGoogleAchievements()
    {
        // Display wires the button to this method by name, so renaming it breaks the button.
        GooglePlayGameServices.ShowAchievements();
    }

    /// <summary>
    /// Runs the order generation only for its side effects, the Google Play unlocks and counter
    /// updates; the returned order is not kept.
    /// </summary>
    void InitializeAchievements()
    {
        // Only do the following when player is initialized
        if(GameManager.GetPlayerData()!=null)
        {
            // Obtain achievements
            List<List<AchievementStats>> achievementsStats = WorldStats.GetInstance().GetAchievementStats();

            // Declare and obtain indexed achievements based on existing achievements
            List<List<int> > currentAchievementProgression = GameManager.GetPlayerData().GetAllAchievementsProgression();

            // Declare and obtain indexed achievements based on existing achievements
            List<short> achievementsUnlocked = GameManager.GetPlayerData().GetNewUnlockedAchievements();

            // Generate the order achievements will be shown
            List<int[]> order = GenerateAchievementOrder(achievementsStats, currentAchievementProgression,
                achievementsUnlocked);
        }
    }
}
