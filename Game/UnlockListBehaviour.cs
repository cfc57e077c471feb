/*
 * Builds the list of what the next townhall level unlocks for building types 1 to 43. For each
 * type, it subtracts the maximum quantity allowed at the given townhall level from the maximum at
 * the next level, and adds an item for any increase. From level 12 upward it also adds items for
 * increases in maximum building level, so one type can show twice. Each item shows the type's
 * level-1 image and a count or level label, and the list camera is refitted to width afterwards.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Resources;
using SOLNOZO.Model;

public class UnlockListBehaviour:MonoBehaviour
{
    /// <summary>
    /// Despite its name, reaching this level adds level-cap items alongside the new-building items;
    /// it does not stop them.
    /// </summary>
    private const int TOWNHALL_LVL_TO_STOP_SHOWING_NEW_BUILDINGS = 12;

    public GameObject unlockItemTemplatePrefab;
    public UIScrollList selectableList;

    /// <summary>
    /// Remembered so ReinitVisuals can rebuild the same list.
    /// </summary>
    private int level;

    public void Show(int level)
    {
        selectableList.ClearList(true);
        this.level = level;

        // List 43 types of buildings
        for (int i = 1; i < 44; i++)
        {
            // Count number of buildings of this type availables for the (player)townhall level
            int countActual = WorldStats.GetInstance().GetBuildingMaxQuantityAtTownhallLevel(i, level);

            // Count number of buildings of this type availables for next (player)townhall level
            int countNext = WorldStats.GetInstance().GetBuildingMaxQuantityAtTownhallLevel(i, level + 1);

            // Example: a maximum of 2 now and 3 next gives 1, labelled "+1"; a maximum of 0 now
            // and 1 next is labelled "New".
            int countUnlocked = countNext - countActual;
            
            if (countUnlocked > 0)
            {
                // The stamp frame shows only when the player already had this type, which excludes
                // the "New" items.
                AddBuildingToList(i, GetCountText(countUnlocked, countActual, false),countActual>0,false);
            }
        }

        // Compared with the level passed in, which the townhall popup sets to its new level minus
        // one; level-cap items therefore start at townhall level 13.
        if (level >= TOWNHALL_LVL_TO_STOP_SHOWING_NEW_BUILDINGS)
        {

            for (int i = 1; i < 44; i++)
            {
                // Max level of this type of building for the (player)townhall level
                int countActual = WorldStats.GetInstance().GetBuildingMaxLevelAtTownhallLevel(i, level);

                // Max level of this type of building for next (player)townhall level
                int countNext = WorldStats.GetInstance().GetBuildingMaxLevelAtTownhallLevel(i, level + 1);

                int countUnlocked = countNext - countActual;

                if (countUnlocked > 0)
                {
                    AddBuildingToList(i, GetCountText(countUnlocked, countActual, true), countActual>0, true);
                }
            }
        }
        AdjustListToCamera();
    }

    private string GetCountText(int countUnlocked, int countActual, bool isLevelVersion)
    {
        if (isLevelVersion)
            return countUnlocked+"$nl{lvl}";

        return (countActual == 0) ? "New" : "+"+countUnlocked;
    }

    public void AdjustListToCamera()
    {
        Device.AdjustListCameraToDestinationOnlyWidth(Device.GetCamera(Device.Cameras.List), selectableList);
    }

    public void TransitionEnd(UIPanelBase panel, EZTransition transitio)
    {
        AdjustListToCamera();
    }

    public void Hide()
    {
        selectableList.ClearList(true);
    }

    private void AddBuildingToList(int buildingType, string count, bool showStamp, bool isLevelVersion)
    {
        UIListItemContainer uiContainer = (UIListItemContainer)selectableList.CreateItem(unlockItemTemplatePrefab);
        uiContainer.gameObject.SetActive(true);

        // The image always comes from level-1 stats, whatever level is unlocked.
        GameObjectExt.InstanciateBuildingImage(uiContainer.gameObject, null, WorldStats.GetInstance().GetBuildingStats(buildingType,1), null, false);
        

        Transform amount = uiContainer.gameObject.transform.FindChild("Amount");
        Transform frame = uiContainer.gameObject.transform.FindChild("TitleFrame");
        Transform level = uiContainer.gameObject.transform.FindChild("Level");
        amount.GetComponent<SpriteText>().Text = count;
        // Both labels get the same text; the flags below decide which one is visible.
        level.GetComponent<SpriteText>().Text = count;
        frame.gameObject.SetActive(showStamp && !isLevelVersion);
        level.gameObject.SetActive(isLevelVersion);
        amount.gameObject.SetActive(!isLevelVersion);

        uiContainer.transform.localPosition = new Vector3(uiContainer.transform.localPosition.x, 30.0f, -.1f);
    }

    private void ReinitVisuals(GameObject obj)
    {
        // Rebuilds from scratch, because Show clears the list first.
        Show(level);
    }

}
