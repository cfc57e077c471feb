/*
 * Popup telling the player the guild castle is not built. Display registers each flag object for
 * an icon holder download, and the callback swaps the background panel's placeholder sprite for a
 * cloned icon holder whose icon frame comes from a fixed emblem id list. The show-me button points
 * the map at the guild house and closes the popup, doing nothing when the player has none.
 */
using UnityEngine;

public class GuildCastleIsNotBuiltBehaviour : GenericPopupBehaviour
{
    public UIButton ShowMeButton;
    public GameObject[] GuildFlagsForRepairGuildCastlePage;
    private int[] emblemsId;
    private int emblemCounter;

    public void Start()
    {
        emblemsId = new int[] { 17, 02, 12, 14, 10 };
        ShowMeButton.AddValueChangedDelegate(OnShowMeButton);
        base.Start();
    }

    public void Display()
    {
        base.Display();

        // Each accepted download takes the next emblem id, so the counter restarts at every
        // display.
        emblemCounter = 0;

        for (int i = 0; i < GuildFlagsForRepairGuildCastlePage.Length; ++i)
        {
            if (GuildFlagsForRepairGuildCastlePage[i]!=null)
                GameManager.Instance.resourceManager.RegisterSpriteToUpdate(GuildFlagsForRepairGuildCastlePage[i], "IconHolder",
 OnCastleDestroyedIconHolderDownloaded);
        }

    }


    public void OnShowMeButton(IUIObject obj)
    {
        if (GameManager.GetPlayerData().guildHouse != null)
        {
            ImportantGameObjectHolder.editMapManager.PointAtGuildHouse();
            Close();
        }
    }



    /// <summary>
    /// Acts only while visible and only when the placeholder is the BackgroundPanel's Sprite child;
    /// other downloads are ignored. The clone copies placement and layer, and the placeholder is
    /// detached before Destroy so it leaves the hierarchy at once.
    /// </summary>
    public void OnCastleDestroyedIconHolderDownloaded(GameObject placeholder, GameObject iconHolder)
    {
        if (!isVisible)
            return;

        Transform backgroundPanel = transform.FindChild("BackgroundPanel");
        if (backgroundPanel != null && backgroundPanel.FindChild("Sprite")
            && backgroundPanel.FindChild("Sprite").gameObject == placeholder)
        {
            GameObject newSprite = Instantiate(iconHolder) as GameObject;
            newSprite.transform.parent = backgroundPanel;
            newSprite.transform.localPosition = placeholder.transform.localPosition;
            newSprite.transform.localScale = placeholder.transform.localScale;
            newSprite.transform.localRotation = placeholder.transform.localRotation;

            ((PackedSprite)(newSprite.transform.FindChild("Icon")).GetComponent<PackedSprite>()).SetFrame(emblemsId[emblemCounter++]);
            newSprite.layer = placeholder.layer;
            newSprite.transform.FindChild("Icon").gameObject.layer = placeholder.layer;

            placeholder.transform.parent = null;
            Destroy(placeholder);

        }
    }
}
