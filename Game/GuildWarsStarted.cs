/*
 * Shows a guild war gift announcing a started war and granting war horns. Display queues the popup
 * only when the gift's war and guild ids match the current player's and the game is not running in
 * the admin tool. Otherwise the gift is acknowledged and sent at once without being shown. When
 * the queue slot comes up, gifts in the player's ignore list are skipped. OK acknowledges the
 * gift, sends the update, adds the horns and closes.
 */
using UnityEngine;
using SOLNOZO.Model;

public class GuildWarsStarted : GenericPopupBehaviour {

    public SpriteText GuildName;
    public SpriteText NumberOfWarHorns;
    public SpriteText BottomLabel;
    public UIButton OkButton;

    private Gift gift;

    public void Display(Gift gift)
    {
        this.gift = gift;
        if (gift.warId == GameManager.GetPlayerData().wid && gift.gid == GameManager.GetPlayerData().gid && !GameManager.Instance.isPlayedInAdminTool)
        {
            FillData();
            // OnScreenIsEmpty runs later, when the notification queue reaches this entry, and
            // OnDestroy takes it back out.
            GameManager.Instance.notificationManager.RegisterInQueue(OnScreenIsEmpty);
        }
        else
        {
            EditUIManager editUIManager = ImportantGameObjectHolder.editUIManager;
            editUIManager.RewardAcknowledged(gift.giftId);
            GameManager.Instance.TrySendGiftsUpdate();
        }
    }

    public void FillData()
    {
        GuildName.Text = gift.guildName;
        NumberOfWarHorns.Text = "+" + gift.trumpetersCount;
        BottomLabel.Text = "{guildwar_received_warhorns}: " + gift.trumpetersCount;
    }

    public void OnScreenIsEmpty()
    {
        if (GameManager.GetPlayerData().giftsToIgnore.Contains(gift.giftId))
        {
            return;
        }
        
        Display();
        OkButton.SetValueChangedDelegate(OnButtonOk);
        SoundManager.Instance.PlaySound(104);
    }

    public void OnButtonOk(IUIObject button)
    {
        EditUIManager editUIManager = ImportantGameObjectHolder.editUIManager;
        editUIManager.RewardAcknowledged(gift.giftId);
        GameManager.Instance.TrySendGiftsUpdate();
        // The horns are credited only here, on OK. The branch in Display that acknowledges gifts
        // without showing them credits none.
        GameManager.GetPlayerData().AddWarHorns(gift.trumpetersCount);
        Close();
    }

    private void OnDestroy()
    {
        GameManager.Instance.notificationManager.UnregisterFromQueue(OnScreenIsEmpty);
    }
}
