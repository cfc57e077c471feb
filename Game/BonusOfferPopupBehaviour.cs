/*
 * Fills a bonus-offer popup from the sale data cached in the base class. The popup shows only the
 * first option: its gem amounts, a store price, one item per bonus, an A/B layout variant and the
 * offer's button set. InitPopup wires the buttons. PopulatePopup rebuilds the content, and
 * UpdateInAppProductData switches the buy button on or off depending on whether the store product
 * is known. UpdatePopup refreshes the countdown and UpdateBonuses refills the items in place.
 * UpdateBonuses relies on m_itemsInContainer lining up index for index with the first option's
 * bonuses, which PopulatePopup sets up.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SOLNOZO.Model;
using UnityEngine;

public class BonusOfferPopupBehaviour : SpecialOfferPopupBehaviour
{
    [SerializeField]
    private GameObject m_itemPrefab;

    [SerializeField]
    private VerticalLayout m_itemContainer;

    /// <summary>
    /// One entry per bonus of the first option, in bonus order. An entry is null for a hero bonus
    /// whose hero the player already owns, because no item is created for it but the slot is still
    /// kept so indices match.
    /// </summary>
    public List<GameObject> m_itemsInContainer;

    [SerializeField]
    private SpriteText m_titleLabel;

    [SerializeField]
    private SpriteText m_subtitleLabel;

    [SerializeField]
    private SpriteText m_price;

    [SerializeField]
    private SpriteText m_nowLabel;

    [SerializeField]
    private SpriteText m_wasLabel;

    [SerializeField]
    private SpriteText m_timeLabel;

    [SerializeField]
    private SpriteText m_discount;

    [SerializeField]
    private UIButton m_yesButton;

    [SerializeField]
    private UIButton m_noButton;

    [SerializeField]
    private UIButton m_buyButton;

    [SerializeField]
    private GameObject m_variantA;

    [SerializeField]
    private GameObject m_variantB;

    [SerializeField]
    private SpriteText m_totalWorth;

    [SerializeField]
    private SpriteText m_bonusesWorthA;

    [SerializeField]
    private SpriteText m_bonusesWorthB;

    /// <summary>
    /// Looked up by the child name "Special" while still null. If no such child exists, the lookup
    /// repeats on every populate.
    /// </summary>
    private GameObject m_specialCharacerSale;

    /// <summary>
    /// Looked up only in the same pass as the special object, from the child named "Character".
    /// </summary>
    private GameObject m_character;

    protected override void InitPopup()
    {
        // One slot, because only option 0 is offered. UpdateInAppProductData records here whether
        // that option's store product was found.
        this.availableOffer = new bool[1];
        // Both purchase buttons carry the data value 0, the index of the only option shown, and
        // share BuyCallback.
        m_buyButton.Data = 0;
        m_buyButton.AddValueChangedDelegate(BuyCallback);
        m_yesButton.Data = 0;
        m_yesButton.AddValueChangedDelegate(BuyCallback);
        m_noButton.AddValueChangedDelegate(DontBuyCallback);
    }

    protected override void PopulatePopup(bool displayWhenFinished)
    {
        // The comparison with null uses Unity's overloaded equality, so it is false for a
        // destroyed component and nothing is populated then.
        if (SpecialOfferPopupBehaviour.CachedSaleData != null && this != null)
        {
            Player playerData = GameManager.GetPlayerData();
            if (m_specialCharacerSale == null)
            {
                Transform specialTransform = base.transform.FindChild("Special");
                if (specialTransform != null)
                {
                    m_specialCharacerSale = specialTransform.gameObject;
                }
                Transform characterTransform = base.transform.FindChild("Character");
                if (characterTransform != null)
                {
                    m_character = characterTransform.gameObject;
                }
            }
            // During a special sale event the special art replaces the character. Otherwise the
            // character is restored only if the special art was active, which leaves the default
            // layout untouched when the special art was never shown.
            if (SpecialOffer.CheckSpecialSaleEvent())
            {
                if (m_specialCharacerSale != null)
                {
                    m_specialCharacerSale.SetActive(true);
                }
                if (m_character != null)
                {
                    m_character.SetActive(false);
                }
            }
            else if (m_specialCharacerSale != null && m_specialCharacerSale.activeSelf)
            {
                m_specialCharacerSale.SetActive(false);
                if (m_character != null)
                {
                    m_character.SetActive(true);
                }
            }
            // Replaces the "$player" placeholder in the title with the player's pseudo.
            m_titleLabel.SetText(SpecialOfferPopupBehaviour.CachedSaleData.MainTitle(), "$player", GameManager.GetPlayerData().pseudo, false);
            // The secondary text is added after the "$nl" marker only when it is non-empty. For
            // example, "A" and "B" give "A$nlB", and "A" with an empty secondary text gives "A".
            m_subtitleLabel.Text = SpecialOfferPopupBehaviour.CachedSaleData.PrimaryText() + ((!string.IsNullOrEmpty(SpecialOfferPopupBehaviour.CachedSaleData.SecondaryText())) ? ("$nl" + SpecialOfferPopupBehaviour.CachedSaleData.SecondaryText()) : string.Empty);
            if (SpecialOfferPopupBehaviour.CachedSaleData.Options != null)
            {
                SpecialOffer.Option option = SpecialOfferPopupBehaviour.CachedSaleData.Options[0];
                // Gem worth of all of this option's bonuses for this player, shown later in the
                // variant A or B worth labels.
                int gemValue = SOLNOZO.Model.Bonus.GetGemValue(option.Bonuses, playerData);
                m_wasLabel.Text = "{Was(price)} " + option.CrossedGems + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Gems);
                m_nowLabel.Text = option.OfferedGems + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Gems);
                string productID = InAppPurchaseManager.SpecialOfferIDFromPrice(option.Price);
                // The price string is parsed with the invariant culture, so "4.99" reads as 4.99
                // whatever the device locale.
                m_price.Text = InAppPurchaseManager.Instance.FormatPriceAndroid(productID, float.Parse(option.Price, CultureInfo.InvariantCulture));
                this.m_itemsInContainer = new List<GameObject>();
                // Children are walked from the end and detached before Destroy. Destroy only takes
                // effect later, so detaching keeps the old items out of the layout Refresh
                // computes below.
                for (int i = this.m_itemContainer.transform.childCount - 1; i >= 0; i--)
                {
                    Transform child = this.m_itemContainer.transform.GetChild(i);
                    child.parent = null;
                    UnityEngine.Object.Destroy(child.gameObject);
                }
                for (int j = 0; j < option.Bonuses.Length; j++)
                {
                    Bonus bonus = option.Bonuses[j];
                    GameObject bonusItem = null;
                    // A hero bonus is skipped when the player already has that hero. Null is still
                    // added below so item indices keep matching bonus indices.
                    if (!(bonus is HeroBonus) || playerData == null || playerData.GetHero(((HeroBonus)bonus).Hero) == null)
                    {
                        bonusItem = (GameObject)UnityEngine.Object.Instantiate(m_itemPrefab);
                        bonusItem.GetComponent<BonusItem>().Fill(bonus, true);
                        bonusItem.transform.parent = m_itemContainer.transform;
                        bonusItem.transform.localScale = Vector3.one;
                    }
                    this.m_itemsInContainer.Add(bonusItem);
                }
                this.m_itemContainer.Refresh();
                Transform timeLabelParent = m_timeLabel.transform.parent;
                // Players whose A/B group lacks the BonusOffer feature get the plain layout: the
                // time label moves to y -320, and the discount and both variants are hidden.
                if (!Feature.BonusOffer.IsEnabled(playerData.AbGroup))
                {
                    timeLabelParent.localPosition = new Vector3(timeLabelParent.localPosition.x, -320f, timeLabelParent.localPosition.z);
                    m_discount.transform.parent.gameObject.SetActive(false);
                    m_variantA.SetActive(false);
                    m_variantB.SetActive(false);
                }
                else
                {
                    timeLabelParent.localPosition = new Vector3(timeLabelParent.localPosition.x, -500.57f, timeLabelParent.localPosition.z);
                    // Integer percentage of extra gems. With 100 crossed and 150 offered gems,
                    // 100*50/100 gives "+50%".
                    m_discount.SetText("{val_GEMS}", "$val", "+" + (100 * (option.OfferedGems - option.CrossedGems) / option.CrossedGems) + "%$nl", false);
                    // Variant A shows the bonus worth and a total worth. For example, bonuses
                    // worth 200 plus 150 offered gems show 350. Variant B shows only the bonus
                    // worth.
                    if (!Feature.BonusOfferV2.IsEnabled(playerData.AbGroup))
                    {
                        m_variantA.SetActive(true);
                        m_variantB.SetActive(false);
                        m_bonusesWorthA.Text = gemValue + " $ge";
                        m_totalWorth.Text = (gemValue + option.OfferedGems) + " $ge";
                    }
                    else
                    {
                        m_variantA.SetActive(false);
                        m_variantB.SetActive(true);
                        m_bonusesWorthB.Text = gemValue + " $ge";
                    }
                }
            }
            if (SpecialOfferPopupBehaviour.CachedSaleData.HasGuildmateBonus())
            {
                // Uses slot 0 of the base class's guildmate bonus display, matching the single
                // option.
                this.m_guildmateBonus[0].Display(SpecialOfferPopupBehaviour.CachedSaleData.Options[0]);
            }
            else
            {
                this.m_guildmateBonus[0].Unselect();
                this.m_guildmateBonus[0].gameObject.SetActive(false);
            }
            // A one-time offer gets a fixed label and a yes/no pair. Otherwise the single buy
            // button is shown and the time label is left to UpdatePopup.
            if (SpecialOfferPopupBehaviour.CachedSaleData.IsOneTimeOffer())
            {
                m_timeLabel.Text = "[#FF9027FF]{Offer_One_Time}";
                m_yesButton.gameObject.SetActive(true);
                m_noButton.gameObject.SetActive(true);
                m_buyButton.gameObject.SetActive(false);
            }
            else
            {
                m_yesButton.gameObject.SetActive(false);
                m_noButton.gameObject.SetActive(false);
                m_buyButton.gameObject.SetActive(true);
            }
            this.FinalizePopulatePopup(displayWhenFinished);
        }
    }

    /// <summary>
    /// Asks the store for the option's product, which is keyed by its price. If the product is
    /// missing, the buy button is disabled and dimmed to 70% alpha and the price is blanked. A
    /// non-empty ID is then queued, and shouldDownloadInAppProductsData is set so the product data
    /// is fetched. If the product is present, the button is enabled and the price shows the store's
    /// formatting.
    /// </summary>
    protected override void UpdateInAppProductData(int optionId)
    {
        if (SpecialOfferPopupBehaviour.CachedSaleData == null)
        {
            return;
        }
        string productID = InAppPurchaseManager.SpecialOfferIDFromPrice(SpecialOfferPopupBehaviour.CachedSaleData.Options[optionId].Price);
        float price = float.Parse(SpecialOfferPopupBehaviour.CachedSaleData.Options[optionId].Price, CultureInfo.InvariantCulture);
        IAPProduct product = InAppPurchaseManager.Instance.GetProduct(productID);
        if (product == null)
        {
            this.m_buyButton.controlIsEnabled = false;
            this.m_buyButton.Color = new Color(1f, 1f, 1f, 0.7f);
            this.m_price.Text = string.Empty;
            if (!string.IsNullOrEmpty(productID))
            {
                InAppPurchaseManager.Instance.AddProductID(productID);
                this.shouldDownloadInAppProductsData = true;
            }
        }
        else
        {
            this.m_buyButton.controlIsEnabled = true;
            this.m_buyButton.Color = new Color(1f, 1f, 1f, 1f);
            this.m_price.Text = InAppPurchaseManager.FormatPrice(product, price);
        }
        // availableOffer has one slot, so results for higher option ids are not recorded.
        if (optionId < this.availableOffer.Length)
        {
            this.availableOffer[optionId] = (product != null);
        }
    }

    /// <summary>
    /// After the base handling, a one-time offer also calls EndSale. The popup closes in every
    /// case.
    /// </summary>
    protected override void TransactionCompletedSuccessfully(int optionId)
    {
        base.TransactionCompletedSuccessfully(optionId);
        if (SpecialOfferPopupBehaviour.CachedSaleData.IsOneTimeOffer())
        {
            this.EndSale();
        }
        this.Close();
    }

    protected override void UpdatePopup(int secondsDiff)
    {
        // A negative remaining time means the offer has expired, so the popup closes instead of
        // showing a countdown.
        if (secondsDiff < 0)
        {
            this.Close();
            return;
        }
        string timeLeftText = "{Time_Left}: [#FF9027FF]" + WorldStats.ConvertSecondsToLongString(secondsDiff);
        // The text is assigned only when it differs, so the label is not reset on every update
        // with the same second.
        if (!this.m_timeLabel.Text.Equals(timeLeftText))
        {
            this.m_timeLabel.Text = timeLeftText;
        }
    }

    /// <summary>
    /// Refills existing items without rebuilding them. Percent-currency bonuses are filled with
    /// true and artifact bonuses with false, each addressed through the bonus index in
    /// m_itemsInContainer.
    /// </summary>
    protected override void UpdateBonuses()
    {
        if (SpecialOfferPopupBehaviour.CachedSaleData != null && GameManager.GetPlayerData() != null && SpecialOfferPopupBehaviour.CachedSaleData.Options[0].Bonuses != null)
        {
            for (int i = 0; i < SpecialOfferPopupBehaviour.CachedSaleData.Options[0].Bonuses.Length; i++)
            {
                Bonus bonus = SpecialOfferPopupBehaviour.CachedSaleData.Options[0].Bonuses[i];
                if (bonus is PercentCurrencyBonus)
                {
                    PercentCurrencyBonus percentCurrencyBonus = SpecialOfferPopupBehaviour.CachedSaleData.Options[0].Bonuses[i] as PercentCurrencyBonus;
                    if (percentCurrencyBonus == null)
                    {
                        continue;
                    }
                    this.m_itemsInContainer[i].GetComponent<BonusItem>().Fill(percentCurrencyBonus, true);
                }
                else if (bonus is ArtifactBonus)
                {
                    ArtifactBonus artifactBonus = SpecialOfferPopupBehaviour.CachedSaleData.Options[0].Bonuses[i] as ArtifactBonus;
                    this.m_itemsInContainer[i].GetComponent<BonusItem>().Fill(artifactBonus, false);
                }
            }
        }
    }
}
