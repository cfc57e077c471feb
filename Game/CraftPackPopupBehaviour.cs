/*
 * Shows a discounted crafting-pack offer from a discount event and sells it for gems. Show fills
 * the pack size, the discount and the new and old prices, and stores the event. OnBuy then buys
 * directly, asks for confirmation, or opens a gem transaction when the player has too few gems.
 * BuyPack applies the purchase to player data, sends it to the server and shows a processing
 * overlay, and FinalizeBuy reports the server's answer. Update counts down against the cached
 * discount event and closes the page once it has expired.
 */
using System.Collections.Generic;
using UnityEngine;
using SOLNOZO.Model;

public class CraftPackPopupBehaviour : Page
{
    private const string COLOR_TIME_LEFT = "[#ff8a26]";
    [SerializeField]
    SpriteText m_timeRemaining;
    [SerializeField]
    SpriteText m_offerText;
    [SerializeField]
    SpriteText m_discountValue;
    [SerializeField]
    SpriteText m_price;
    [SerializeField]
    SpriteText m_oldPrice;
    [SerializeField]
    SpriteText m_amount;

    EventData m_event;

    public void Show (EventData data)
    {
        // Null events and events of any other type are ignored, so the page is not shown and keeps
        // its previous content.
        if (data == null || data.type != EventData.Type.Discount_Item_Craft_Pack)
        {
            return;
        }
        m_amount.Text = data.packSize.ToString();
        m_discountValue.Text = data.GetDiscountProcent();
        m_price.Text = data.GetPackPrice(GameManager.GetPlayerData()) + " $ge";
        m_oldPrice.Text = data.GetPackOldPrice(GameManager.GetPlayerData()) + " $ge";

        // The new quantity is the pack size reduced by the loot multiplier and rounded. For
        // example, size 10 and multiplier 0.3 give 7.
        Dictionary<string, string> param = new Dictionary<string, string>()
        {
            { "$oldQt", data.packSize.ToString() },
            { "$newQt", Mathf.RoundToInt(data.packSize * (1 - data.lootMultiplier)).ToString() }
        };
        m_offerText.SetText("{discount_crafting_subtitle}", param);

        // OnBuy and BuyPack use this stored event; until a valid Show, OnBuy does nothing.
        m_event = data;
        base.Show();
    }

    public override void Show (bool reload = false)
    {
        base.Show(reload);
    }

    public void OnBuy()
    {
        SOLNOZO.Model.Player playerData = GameManager.GetPlayerData();
        if (m_event != null && playerData != null)
        {
            int packPrice = m_event.GetPackPrice(playerData);
            if (GameManager.Instance.ShouldDisplayGemSpendingConfirmation(packPrice))
            {
                // When confirmation is required but the price exceeds the player's gems, a gem
                // transaction is started instead of the confirmation popup.
                if (packPrice > GameManager.GetPlayerData().GetHardCurrency())
                {
                    TransactionsHelper.StartTransaction(ShopStats.Currency.Gems, m_event.GetPackPrice(playerData),
                        OnGemTransactionComeback);
                }
                else
                {
                    NewConfirmationPopupBehaviour popup = GenericPopupBehaviour.GetPopupWithoutActivation("NewConfirmationPanel").GetComponent<NewConfirmationPopupBehaviour>();
                    popup.Display("{newconfirm_title}", "{newconfirm_text}", OnBuyConfirmation, OnGemConfirmationCancel, false, new Dictionary<string, string>(){{"$amount",packPrice.ToString()}});
                }
            }
            else
            {
                BuyPack();
            }
        }
    }

    void OnGemTransactionComeback (TransactionsHelper helper)
    {
        // Same fade call as OnGemConfirmationCancel, used when the gem transaction returns.
        MapManager.FadeBlackBackground(-1f, 0.6f, 0.2f, -1.7f, -1f, 1, true, string.Empty);
    }

    void OnGemConfirmationCancel (IUIObject obj)
    {
        MapManager.FadeBlackBackground(-1f, 0.6f, 0.2f, -1.7f, -1f, 1, true, string.Empty);
    }

    public void OnBuyConfirmation(IUIObject obj)
    {
        BuyPack();
    }

    public void BuyPack()
    {
        // The page closes before the purchase is attempted.
        Parent.Close();
        SOLNOZO.Model.Player playerData = GameManager.GetPlayerData();
        // If applying the purchase locally fails, a gem transaction for the pack price is started
        // instead and nothing is sent to the server.
        if (playerData.BuyContentPack(m_event))
        {
            GameManager.Instance.GetNetworkManager().BuyContentPack(playerData, m_event, FinalizeBuy);
            // The processing overlay stays until FinalizeBuy fades the background again.
            MapManager.FadeBlackBackground(0f, 0.6f, 0.2f, -1f, -1f, 1, true, "{event_pack_processing}");
        }
        else
        {
            TransactionsHelper.StartTransaction(ShopStats.Currency.Gems, m_event.GetPackPrice(playerData));
        }
    }

    private void FinalizeBuy (BuyRequest req)
    {
        Parent.Close();
        MapManager.FadeBlackBackground(-1f, 0.6f, 0.2f, -1f, -1f, 0, false, string.Empty);
        // On failure the server's error message is shown. On success the edit UI reloads player
        // data before the thank-you message.
        if (req.Result != Request.ResultType.Success)
        {
            MessagePopupBehaviour.DisplayMessage("{Error}", req.ErrorMessage, "{ok}", null, gameObject.layer);
        }
        else
        {
            ImportantGameObjectHolder.editUIManager.UpdatePlayerData();
            MessagePopupBehaviour.DisplayMessage("{guild_player_thanks}", "{Bonus_Will_Come}", "{ok}", null, gameObject.layer);
        }
    }

    void Update()
    {
        // Remaining milliseconds are truncated to whole seconds. The countdown uses the cached
        // discount event rather than the stored m_event.
        int time = (int)((GameManager.Instance.CachedDiscountEventData.GetEndTimeInMiliseconds() - GameManager.GetTimeNowInMiliseconds()) / 1000);
        if (time < 0)
        {
            Parent.Close();
        }
        else
        {
            m_timeRemaining.Text = "$ex {time_left}: " + COLOR_TIME_LEFT + WorldStats.ConvertSecondsToString(time);
        }
    }
}
