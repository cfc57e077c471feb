/*
 * Fills a scroll list with one item per troop type and count. Each item shows the troop's icon
 * frame and an "x" count. Show lists everything as-is. ShowForInstantRecruit grays out
 * nectar-tavern units when nectar isn't available, marking them with dimmed colours and a
 * no-nectar label. After each fill, or after a panel transition, the list camera's width is
 * refitted to the list.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Resources;
using SOLNOZO.Model;

public class TroopListBehaviour:MonoBehaviour
{
    public GameObject troopItemTemplatePrefab;
    public UIScrollList selectableList;

    /// <summary>
    /// Tints used instead of sprite alpha, so grayed items keep their instanced materials. The icon
    /// tint is mid-gray at about 63% opacity.
    /// </summary>
    private static Color GRAYED_ICON = new Color(120f / 255.0f, 120f / 255.0f, 120f / 255.0f, 160f / 255.0f);
    private static Color GRAYED_EGG = new Color(130f / 255.0f, 130f / 255.0f, 130f / 255.0f, 190f / 255.0f);
    private static Color GRAYED_AMOUNT = new Color(1f, 1f, 1f, 200f / 255.0f);

    public void Show(Dictionary<int,int> troops)
    {
        // Clears items from any earlier call, so repeated calls never stack entries.
        selectableList.ClearList(true);

        // Fill the list
        foreach (var kvp in troops)
            AddTroopToList(kvp.Key, kvp.Value);

        AdjustListToCamera();
    }

    public void ShowForInstantRecruit(Dictionary<int, int> troops, bool isNectarAvailable)
    {
        selectableList.ClearList(true);

        // Fill the list
        foreach (var kvp in troops)
        {
            TroopStats troopStats = WorldStats.GetInstance().GetTroopStats(kvp.Key);
            // Grays only when both hold: the troop is a nectar-tavern unit and nectar is
            // unavailable.
            AddTroopToList(kvp.Key, kvp.Value, troopStats.IsNectarTavernUnit() && !isNectarAvailable);
        }

        AdjustListToCamera();
    }

    public void AdjustListToCamera()
    {
        Device.AdjustListCameraToDestinationOnlyWidth(Device.GetCamera(Device.Cameras.List), selectableList);
    }

    /// <summary>
    /// A panel transition callback; it refits the list once the camera is active.
    /// </summary>
    public void TransitionEnd(UIPanelBase panel, EZTransition transitio)
    {
        AdjustListToCamera();
    }

    public void Hide()
    {
        selectableList.ClearList(true);
    }

    private void AddTroopToList(int troopType, int count, bool grayed = false)
    {
        // Zero counts add no item, so the list may be shorter than the dictionary.
        if (count == 0) return;
        UIListItemContainer uiContainer = (UIListItemContainer)selectableList.CreateItem(troopItemTemplatePrefab);
        uiContainer.gameObject.SetActive(true);
        PackedSprite troopSprite = uiContainer.GetComponent<PackedSprite>();

        // SpriteRoot cannot be found on avatar help popup. Seek manually.
        if (troopSprite != null)
        {
            // Troop types start at 1 and frames at 0: type 1 uses frame 0.
            troopSprite.GetComponent<PackedSprite>().SetFrame(0, (troopType - 1));
        }
        else
        {
            // Childs have the material instanciated. Never apply alpha directly on sprite, use color.
            Transform thumb = uiContainer.transform.FindChild("Thumb");
            thumb.GetComponent<PackedSprite>().SetFrame(0, (troopType - 1));
            if (grayed)
                thumb.GetComponent<PackedSprite>().SetColor(GRAYED_ICON);
        }

        Transform amount = uiContainer.transform.FindChild("Amount");
        // A count of 3 reads "x3".
        amount.GetComponent<SpriteText>().Text = "x"+count;

        if (grayed)
        {
            Transform nectarLblTf = uiContainer.transform.Find("NoNectarText");
            // These children are optional in the template, so each one is null-checked before use.
            if (nectarLblTf != null)
                nectarLblTf.renderer.enabled = true;

            Transform amountBgTf = uiContainer.transform.Find("AmountBackground");
            if (amountBgTf != null)
                amountBgTf.GetComponent<PackedSprite>().SetColor(GRAYED_EGG);
            amount.GetComponent<SpriteText>().SetColor(GRAYED_AMOUNT);
        }

        // Pins each item to y -20 and z -0.1 within its container.
        uiContainer.transform.localPosition = new Vector3(uiContainer.transform.localPosition.x, -20.0f, -.1f);
    }
}
