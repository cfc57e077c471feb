/*
 * Announces that a guild war has started and grants the gift's war horns. SetGift requests the war
 * data, and only a successful "ggw" reply fills the texts and wires the Ok button. Pressing Ok
 * grants the horns, acknowledges the gift and marks the item seen.
 */
using UnityEngine;
using SOLNOZO.Model;

public class GuildWarStartedItem : MonoBehaviour
{
    public SpriteText GuildName;
    public SpriteText NumberOfWarHorns;
    public SpriteText BottomLabel;
    public SpriteText TimeLabel;
    public UIButton OkButton;
    public SpriteText CollectedLabel;

    public Gift gift;
    public GuildWar war;

    public bool seen = false;

    public void SetGift(Gift gift)
    {
        seen = false;
        this.gift = gift;
        GameManager.Instance.GetNetworkManager().GetGuildWarData(gift.warId, gift.gid, OnGuildDataRequestCompleteHandler);
    }

    public void OnGuildDataRequestCompleteHandler(GuildDataRequest req)
    {
        // On a failed reply nothing is filled and the Ok delegate is never set.
        if (req.Result == Request.ResultType.Success && req.Method == "ggw")
        {
            war = req.GuildWarData;
            FillData();
        }
    }

    public void FillData()
    {
        // The texts come from the gift's fields, and the fetched war is only stored.
        GuildName.Text = gift.guildName;
        NumberOfWarHorns.Text = "+" + gift.trumpetersCount;
        BottomLabel.Text = "{guildwar_warhorns}: " + gift.trumpetersCount;
        TimeLabel.gameObject.SetActive(false);

        OkButton.SetValueChangedDelegate(OnButtonOk);
        if (ImportantGameObjectHolder.editUIManager != null)
        {
            ImportantGameObjectHolder.editUIManager.UpdateNotificationStamp();
        }
    }

    public void OnButtonOk(IUIObject button)
    {
        seen = true;
        EditUIManager editUIManager = ImportantGameObjectHolder.editUIManager;
        editUIManager.UpdateNotificationStamp();
        editUIManager.RewardAcknowledged(gift.giftId);
        GameManager.Instance.TrySendGiftsUpdate();
        // The horns are added once, because the Ok button is hidden straight after.
        GameManager.GetPlayerData().AddWarHorns(gift.trumpetersCount);
        OkButton.gameObject.SetActive(false);
        CollectedLabel.gameObject.SetActive(true);
    }
}
