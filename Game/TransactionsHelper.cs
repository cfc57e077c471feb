/*
 * Runs one purchase check at a time, through a static instance. StartTransaction creates the
 * helper, subscribes the caller's handler, and either checks a resource cost against capacity and
 * funds or looks for a building to speed up for a free builder. When something is missing, it
 * opens a popup whose buttons call back into the On... methods. Each ending path sets Success,
 * Canceled and sometimes CancellingReason, then calls Finish. Finish raises
 * TransactionFinishedEvent with the helper itself and clears the static instance so the next
 * transaction can start.
 */
using System;
using System.Collections.Generic;
using SOLNOZO.Model;

public class TransactionsHelper
{
    /// <summary>
    /// Chooses which check StartTransaction runs.
    /// </summary>
    public enum TransactionType
    {
        Currencies,
        Builder
    }
    /// <summary>
    /// Set to CapacityExceeded only when a resource cost is larger than the player's storage.
    /// </summary>
    public enum Reason
    {
        None,
        CapacityExceeded
    }
    /// <summary>
    /// Raised once, by Finish, with this helper as the argument. The handler reads the outcome from
    /// the public fields.
    /// </summary>
    public event OnTransactionFinishedHandler TransactionFinishedEvent;

    /// <summary>
    /// While a transaction is pending, later calls are ignored and their handler is never
    /// subscribed.
    /// </summary>
    public static void StartTransaction(SOLNOZO.Model.ShopStats.Currency currency, int cost, OnTransactionFinishedHandler handler = null, object Data = null, TransactionsHelper.TransactionType type = TransactionsHelper.TransactionType.Currencies)
    {
        if (type == TransactionsHelper.TransactionType.Currencies)
        {
            if (TransactionsHelper.instance == null)
            {
                TransactionsHelper.instance = new TransactionsHelper(handler);
                TransactionsHelper.instance.TransactionsHelperForCurrencies(currency, cost, Data);
            }
            // A finished transaction has already cleared instance through Finish. This also drops
            // any instance still left over in the canceled state, so the next call can start a new
            // one.
            if (TransactionsHelper.instance != null && TransactionsHelper.instance.Canceled)
            {
                TransactionsHelper.instance = null;
            }
        }
        else if (TransactionsHelper.instance == null)
        {
            // Builder checks start only when no transaction is pending.
            TransactionsHelper.instance = new TransactionsHelper(handler);
            TransactionsHelper.instance.TransactionsHelperForBuilder(currency, cost, Data);
        }
    }

    /// <summary>
    /// Subscribes the single handler that Finish will call.
    /// </summary>
    private TransactionsHelper(OnTransactionFinishedHandler hanlder)
    {
        this.TransactionFinishedEvent = (OnTransactionFinishedHandler)Delegate.Combine(this.TransactionFinishedEvent, hanlder);
    }

    /// <summary>
    /// Outcomes, in order: no player data finishes with Success false; a cost above capacity
    /// cancels; enough funds succeed; otherwise popups offer the missing amount, a bundle or a
    /// friend request. The popups finish later through their button callbacks.
    /// </summary>
    private void TransactionsHelperForCurrencies(SOLNOZO.Model.ShopStats.Currency currency, int cost, object Data)
    {
        this.Currency = currency;
        this.Cost = cost;
        this.Data = Data;
        SOLNOZO.Model.Player playerData = GameManager.GetPlayerData();
        if (playerData == null)
        {
            this.Finish();
            return;
        }
        // For these three currencies, Gold is read through the gold getters. Any other
        // currency goes to the final else branch and is measured against GetHardCurrency.
        if (this.Currency == SOLNOZO.Model.ShopStats.Currency.Gold || this.Currency == SOLNOZO.Model.ShopStats.Currency.Beer || this.Currency == SOLNOZO.Model.ShopStats.Currency.Nectar)
        {
            // True only when a friend request can still be sent for this currency; for Nectar it
            // is never true.
            bool canAskFriends = this.IsRequestPossible(this.Currency);
            int currentAmount = 0;
            int capacity = 0;
            if (currency == SOLNOZO.Model.ShopStats.Currency.Gold)
            {
                currentAmount = playerData.GetGold();
                capacity = playerData.GetGoldCapacity();
            }
            else if (currency == SOLNOZO.Model.ShopStats.Currency.Beer)
            {
                currentAmount = playerData.GetBeer();
                capacity = playerData.GetBeerCapacity();
            }
            else
            {
                currentAmount = playerData.GetNectar();
                capacity = playerData.GetNectarCapacity();
            }
            // No purchase can help when the cost exceeds storage, so the transaction is canceled
            // at once.
            if (this.Cost > capacity)
            {
                // When Nectar storage is zero, the player is sent to the shop, and
                // CancellingReason stays None.
                if (currency == SOLNOZO.Model.ShopStats.Currency.Nectar && GameManager.GetPlayerData().GetNectarCapacity() == 0)
                {
                    ImportantGameObjectHolder.editUIManager.ShowItemInShop(5, SOLNOZO.Model.ShopStats.Category.Resources);
                    this.CancellingReason = TransactionsHelper.Reason.None;
                }
                else
                {
                    // Compares the cost with the largest capacity allowed for this production
                    // type. Above it, the no-capacity text is shown; otherwise the player is told
                    // to upgrade, and the map points at the matching storage building.
                    bool aboveMaxCapacity = this.Cost > BuildingStats.PRODUCTION_MAX_CAPACITY[(int)BuildingStats.CastToProductionType(currency)];
                    MapManager.FadeBlackBackground(-1f, -1f, 0.1f, -1.7f, -1f, 0, false, string.Empty);
                    ImportantGameObjectHolder.notificationPanel.AddText((!aboveMaxCapacity) ? "{notification_needtoupgrade}" : "{notification_nocapacity}", new Dictionary<string, string>
                    {
                        {
                            "$currency",
                            WorldStats.GetCurrencyText(this.Currency)
                        }
                    });
                    ImportantGameObjectHolder.editMapManager.PointAtContainer(SOLNOZO.Model.BuildingStats.GetProductionTypeBasedOnCurrency(currency), false);
                    this.CancellingReason = TransactionsHelper.Reason.CapacityExceeded;
                }
                this.Canceled = true;
                this.Success = false;
                this.Finish();
            }
            else
            {
                // Shortfall. Zero or less means the player already has enough.
                this.Needed = this.Cost - currentAmount;
                if (this.Needed <= 0)
                {
                    this.Success = true;
                    this.Finish();
                }
                else
                {
                    this.Price = WorldStats.GetPriceForCurrencyQuantity(this.Currency, this.Needed, playerData.AbGroup, null, false);
                    // Free storage space, capacity minus current amount, for the same currency.
                    // The bundle is sized from this.
                    int freeSpace = (this.Currency != SOLNOZO.Model.ShopStats.Currency.Gold) ? ((this.Currency != SOLNOZO.Model.ShopStats.Currency.Beer) ? (GameManager.GetPlayerData().GetNectarCapacity() - GameManager.GetPlayerData().GetNectar()) : (GameManager.GetPlayerData().GetBeerCapacity() - GameManager.GetPlayerData().GetBeer())) : (GameManager.GetPlayerData().GetGoldCapacity() - GameManager.GetPlayerData().GetGold());
                    this.BundlePercent = 0f;
                    // Raises the bundle share in steps of 0.05 until it reaches 5000 units or
                    // about the whole free space. Example: 20000 free stops at 0.25 with 5000
                    // units; 3000 free only stops once the share reaches about 1.
                    while (true)
                    {
                        this.BundlePercent += 0.05f;
                        this.BundleAmount = (int)(this.BundlePercent * freeSpace);
                        if (this.BundleAmount >= 5000 || this.BundlePercent >= 1f)
                        {
                            break;
                        }
                    }
                    // The bundle is offered only if it leaves at least 1.5 times the cost in
                    // stock. Example: 1000 owned, cost 3000, bundle 5000 gives 6000 against 4500,
                    // so the bundle popup is used.
                    if ((float)(this.BundleAmount + currentAmount) < (float)this.Cost * 1.5f)
                    {
                        // With no friend request possible, a plain message offers to buy the
                        // shortfall for Price gems. Otherwise the popup also offers asking
                        // friends, with zeros for the bundle fields.
                        if (!canAskFriends)
                        {
                            MessagePopupBehaviour.DisplayMessage("{message_notenough_title}", "{message_notenough_text}", this.Price.ToString() + " " + WorldStats.GetCurrencyCharacter(SOLNOZO.Model.ShopStats.Currency.Gems), new EZValueChangedDelegate(this.OnBuyWhatYouNeed), new EZValueChangedDelegate(this.OnCanceled), true, new Dictionary<string, string>
                            {
                                {
                                    "$currency",
                                    WorldStats.GetCurrencyText(this.Currency)
                                },
                                {
                                    "$needed",
                                    this.Needed.ToString()
                                }
                            }, true);
                        }
                        else
                        {
                            GenericPopupBehaviour.GetPopup("BuyMoreResources").GetComponent<BuyMoreResourcesPopupBehaviour>().Display(this.Currency, this.Needed, this.Price, 0, 0, 0, new EZValueChangedDelegate(this.OnBuyWhatYouNeed), new EZValueChangedDelegate(this.OnAsksFriends), new EZValueChangedDelegate(this.OnCanceledBuyMoreResources));
                        }
                    }
                    else
                    {
                        this.BundlePrice = WorldStats.GetPriceForCurrencyQuantity(this.Currency, this.BundleAmount, playerData.AbGroup, null, false);
                        // When friends can be asked, the popup pairs the bundle with the friend
                        // option and passes zeros for the exact shortfall; otherwise it offers the
                        // shortfall and the bundle.
                        if (canAskFriends)
                        {
                            GenericPopupBehaviour.GetPopup("BuyMoreResources").GetComponent<BuyMoreResourcesPopupBehaviour>().Display(this.Currency, 0, 0, (int)(this.BundlePercent * 100f), this.BundlePrice, this.BundleAmount, new EZValueChangedDelegate(this.OnBuyBundle), new EZValueChangedDelegate(this.OnAsksFriends), new EZValueChangedDelegate(this.OnCanceledBuyMoreResources));
                        }
                        else
                        {
                            GenericPopupBehaviour.GetPopup("BuyMoreResources").GetComponent<BuyMoreResourcesPopupBehaviour>().Display(this.Currency, this.Needed, this.Price, (int)(this.BundlePercent * 100f), this.BundlePrice, this.BundleAmount, new EZValueChangedDelegate(this.OnBuyWhatYouNeed), new EZValueChangedDelegate(this.OnBuyBundle), new EZValueChangedDelegate(this.OnCanceledBuyMoreResources));
                        }
                    }
                }
            }
        }
        else
        {
            // For every other currency, the shortfall is taken from hard currency and, when
            // positive, reported as missing gems.
            this.Needed = this.Cost - playerData.GetHardCurrency();
            if (this.Needed <= 0)
            {
                this.Success = true;
                this.Finish();
                return;
            }
            this.DisplayMissingGemMessage(this.Needed);
        }
    }

    /// <summary>
    /// Offers to speed up the building whose current action is cheapest to finish, which frees its
    /// builder. The result comes later through the button callbacks.
    /// </summary>
    private void TransactionsHelperForBuilder(SOLNOZO.Model.ShopStats.Currency currency, int cost, object Data)
    {
        this.Currency = currency;
        this.Cost = cost;
        this.Data = Data;
        Data = null;
        Player playerData = GameManager.GetPlayerData();
        Building cheapestAcceleration = playerData.GetCheapestAcceleration();
        if (cheapestAcceleration != null)
        {
            this.BuildingToAccelerate = cheapestAcceleration;
            this.Price = WorldStats.GetPriceForAccelerationInSeconds(cheapestAcceleration, cheapestAcceleration.GetCurrentActionTimeLeftInSeconds(), null, false);
            // When the builder count equals the limit GetBuildingMaxQuantityAtTownhallLevel
            // returns for 8 at the town-hall level, only the speed-up message is shown. Otherwise
            // the popup also shows GetNextBuilderHousePrice and a route to the shop.
            if (playerData.GetBuildersMaxCount() == WorldStats.GetInstance().GetBuildingMaxQuantityAtTownhallLevel(8, playerData.townHall.level.Get()))
            {
                string buildingName = WorldStats.GetInstance().GetBuildingStats(cheapestAcceleration.GetType(), cheapestAcceleration.GetLevel()).GetName();
                buildingName = LanguageDictionary.Instance.GetText(buildingName);
                MessagePopupBehaviour.DisplayMessage("{message_buildersbusy_title}", "{message_buildersbusy_text}", this.Price.ToString() + " " + WorldStats.GetCurrencyCharacter(SOLNOZO.Model.ShopStats.Currency.Gems), new EZValueChangedDelegate(this.OnAccelerateBuilding), new EZValueChangedDelegate(this.OnCanceled), true, new Dictionary<string, string>
                {
                    {
                        "$building",
                        buildingName
                    }
                }, true);
            }
            else
            {
                GenericPopupBehaviour.GetPopup("BuyMoreResources").GetComponent<BuyMoreResourcesPopupBehaviour>().Display(WorldStats.GetNextBuilderHousePrice(playerData, WorldStats.GetInstance().GetShopStatsByShopId(4)), this.Price, WorldStats.GetInstance().GetBuildingStats(cheapestAcceleration.GetType(), cheapestAcceleration.GetLevel()).GetName(), new EZValueChangedDelegate(this.OnDirectToTheShopForBuilder), new EZValueChangedDelegate(this.OnAccelerateBuilding), new EZValueChangedDelegate(this.OnCanceled));
            }
        }
        else
        {
            // With nothing to speed up, both buttons cancel.
            MessagePopupBehaviour.DisplayMessage("{Error}", "{sorry}\n{message_error_text}", "{ok}", new EZValueChangedDelegate(this.OnCanceled), new EZValueChangedDelegate(this.OnCanceled), null);
        }
    }

    /// <summary>
    /// Beer checks only the beer request flag. Every other currency needs the gold request flag to
    /// be clear and the currency not to be Nectar. Both also need at least one friend for the
    /// matching request type.
    /// </summary>
    private bool IsRequestPossible(SOLNOZO.Model.ShopStats.Currency currency)
    {
        return ((this.Currency != SOLNOZO.Model.ShopStats.Currency.Beer) ? (!GameManager.Instance.friendsManager.goldRequestSent && currency != SOLNOZO.Model.ShopStats.Currency.Nectar) : (!GameManager.Instance.friendsManager.beerRequestSent)) && GameManager.Instance.friendsManager.GetFriendsForRequest((this.Currency != SOLNOZO.Model.ShopStats.Currency.Beer) ? FriendsManager.RequestType.GoldRequest : FriendsManager.RequestType.BeerRequest, false).Count > 0;
    }

    /// <summary>
    /// Buys exactly Needed units. The popup is closed only if visible, because this may come from
    /// the plain message instead.
    /// </summary>
    public void OnBuyWhatYouNeed(IUIObject button)
    {
        BuyMoreResourcesPopupBehaviour component = GenericPopupBehaviour.GetPopupWithoutActivation("BuyMoreResources").GetComponent<BuyMoreResourcesPopupBehaviour>();
        if (component.isVisible)
        {
            component.Close();
        }
        if (this.Currency == SOLNOZO.Model.ShopStats.Currency.Gold || this.Currency == SOLNOZO.Model.ShopStats.Currency.Beer || this.Currency == SOLNOZO.Model.ShopStats.Currency.Nectar)
        {
            // BuyCurrency decides whether the purchase goes through. Only then is the shop item
            // recorded and the transaction finished as a success.
            if (GameManager.GetPlayerData().BuyCurrency((this.Currency != SOLNOZO.Model.ShopStats.Currency.Gold) ? ((this.Currency != SOLNOZO.Model.ShopStats.Currency.Beer) ? SOLNOZO.Model.BuildingStats.BuildingProductionType.Nectar : SOLNOZO.Model.BuildingStats.BuildingProductionType.Beer) : SOLNOZO.Model.BuildingStats.BuildingProductionType.Gold, this.Needed))
            {
                GameManager.Instance.BuyItem((this.Currency != SOLNOZO.Model.ShopStats.Currency.Gold) ? ((this.Currency != SOLNOZO.Model.ShopStats.Currency.Beer) ? WorldStats.GetInstance().GetShopStatsByShopId(47) : WorldStats.GetInstance().GetShopStatsByShopId(21)) : WorldStats.GetInstance().GetShopStatsByShopId(18), this.Needed, null);
                MessagePopupBehaviour.Dismiss();
                this.Success = true;
                this.Finish();
                EditUIManager editUIManager = ImportantGameObjectHolder.editUIManager;
                editUIManager.UpdatePlayerData();
            }
            else
            {
                // When the purchase fails, the gem shortfall is shown and the transaction stays
                // open until that message's buttons finish it.
                MessagePopupBehaviour.Dismiss();
                int amount = this.Price - GameManager.GetPlayerData().GetHardCurrency();
                this.DisplayMissingGemMessage(amount);
            }
        }
    }

    /// <summary>
    /// OK opens the gem shop; the other button cancels.
    /// </summary>
    private void DisplayMissingGemMessage(int amount)
    {
        UnityEngine.Debug.LogWarning("amount " + amount);
        MessagePopupBehaviour.DisplayMessage("{shopdetail_missing_gems}", "{message_nogems_text}", "{OK}", new EZValueChangedDelegate(this.OnDirectToTheShopForGems), new EZValueChangedDelegate(this.OnCanceled), new Dictionary<string, string>
        {
            {
                "$needed",
                amount.ToString()
            }
        });
    }

    public void OnAccelerateBuilding(IUIObject button)
    {
        // Read before accelerating, because the acceleration changes the time left.
        int currentActionTimeLeftInSeconds = this.BuildingToAccelerate.GetCurrentActionTimeLeftInSeconds();
        if (GameManager.GetPlayerData().AccelerateCurrentAction(this.BuildingToAccelerate))
        {
            EditUIManager editUIManager = ImportantGameObjectHolder.editUIManager;
            if (SOLNOZO.Model.Building.IsTreeWithGems(this.BuildingToAccelerate))
            {
                if (editUIManager != null)
                {
                    editUIManager.initGemTreeAnimation(this.BuildingToAccelerate);
                    GameManager.Instance.AccelerateGemTree(this.BuildingToAccelerate, currentActionTimeLeftInSeconds);
                }
            }
            else
            {
                GameManager.Instance.AccelerateBuilding(this.BuildingToAccelerate, currentActionTimeLeftInSeconds);
            }
            MessagePopupBehaviour.Dismiss();
            GenericPopupBehaviour.GetPopup("BuyMoreResources").GetComponent<BuyMoreResourcesPopupBehaviour>().CloseWithoutFading();
            editUIManager.UpdatePlayerData();
            // After a successful speed-up, the currency check runs again with the stored Currency,
            // Cost and Data. That check may finish the transaction or show new popups.
            this.TransactionsHelperForCurrencies(this.Currency, this.Cost, this.Data);
        }
        else
        {
            MessagePopupBehaviour.Dismiss();
            GenericPopupBehaviour.GetPopup("BuyMoreResources").GetComponent<BuyMoreResourcesPopupBehaviour>().CloseWithoutFading();
            int amount = this.Price - GameManager.GetPlayerData().GetHardCurrency();
            this.DisplayMissingGemMessage(amount);
        }
    }

    /// <summary>
    /// Same flow as OnBuyWhatYouNeed, but it buys BundleAmount, and a failure shows the shortfall
    /// against BundlePrice.
    /// </summary>
    public void OnBuyBundle(IUIObject button)
    {
        GenericPopupBehaviour.GetPopup("BuyMoreResources").GetComponent<BuyMoreResourcesPopupBehaviour>().Close();
        if (this.Currency == SOLNOZO.Model.ShopStats.Currency.Gold || this.Currency == SOLNOZO.Model.ShopStats.Currency.Beer || this.Currency == SOLNOZO.Model.ShopStats.Currency.Nectar)
        {
            if (GameManager.GetPlayerData().BuyCurrency((this.Currency != SOLNOZO.Model.ShopStats.Currency.Gold) ? ((this.Currency != SOLNOZO.Model.ShopStats.Currency.Beer) ? SOLNOZO.Model.BuildingStats.BuildingProductionType.Nectar : SOLNOZO.Model.BuildingStats.BuildingProductionType.Beer) : SOLNOZO.Model.BuildingStats.BuildingProductionType.Gold, this.BundleAmount))
            {
                GameManager.Instance.BuyItem((this.Currency != SOLNOZO.Model.ShopStats.Currency.Gold) ? ((this.Currency != SOLNOZO.Model.ShopStats.Currency.Beer) ? WorldStats.GetInstance().GetShopStatsByShopId(47) : WorldStats.GetInstance().GetShopStatsByShopId(21)) : WorldStats.GetInstance().GetShopStatsByShopId(18), this.BundleAmount, null);
                MessagePopupBehaviour.Dismiss();
                this.Success = true;
                this.Finish();
                EditUIManager editUIManager = ImportantGameObjectHolder.editUIManager;
                editUIManager.UpdatePlayerData();
            }
            else
            {
                MessagePopupBehaviour.Dismiss();
                int amount = this.BundlePrice - GameManager.GetPlayerData().GetHardCurrency();
                this.DisplayMissingGemMessage(amount);
            }
        }
    }

    /// <summary>
    /// Finishes with both Canceled and Success false before opening the friend selector. The caller
    /// can tell this outcome apart from a cancel.
    /// </summary>
    public void OnAsksFriends(IUIObject button)
    {
        GenericPopupBehaviour.GetPopup("BuyMoreResources").GetComponent<BuyMoreResourcesPopupBehaviour>().CloseWithoutFading();
        this.Canceled = false;
        this.Success = false;
        this.Finish();
        FriendSelectorPopup component = GenericPopupBehaviour.GetPopup("FriendSelectorPopup").GetComponent<FriendSelectorPopup>();
        FriendsManager.RequestType type;
        // Any currency other than Gold asks for beer.
        if (this.Currency == SOLNOZO.Model.ShopStats.Currency.Gold)
        {
            type = FriendsManager.RequestType.GoldRequest;
        }
        else
        {
            type = FriendsManager.RequestType.BeerRequest;
        }
        component.Display(type);
    }

    public void OnDirectToTheShopForGems(IUIObject button)
    {
        MessagePopupBehaviour.Dismiss();
        EditUIManager editUIManager = ImportantGameObjectHolder.editUIManager;
        // Opens shop item 3 for a player with no purchases yet (totalBuys 0), and 4 otherwise.
        editUIManager.ShowItemInShop(3 + ((GameManager.Instance.totalBuys <= 0) ? 0 : 1), SOLNOZO.Model.ShopStats.Category.Currencies);
        this.Success = false;
        this.Finish();
    }

    /// <summary>
    /// Opens the shop with its button blinking and finishes without success.
    /// </summary>
    public void OnDirectToTheShopForBuilder(IUIObject button)
    {
        GenericPopupBehaviour.GetPopup("BuyMoreResources").GetComponent<BuyMoreResourcesPopupBehaviour>().CloseWithoutFading();
        EditUIManager editUIManager = ImportantGameObjectHolder.editUIManager;
        editUIManager.ShowItemInShopAndMakeButtonBlink(7, SOLNOZO.Model.ShopStats.Category.Resources);
        this.Success = false;
        this.Finish();
    }

    /// <summary>
    /// Both cancel handlers set Canceled to true and Success to false before finishing.
    /// </summary>
    public void OnCanceledBuyMoreResources(IUIObject button)
    {
        GenericPopupBehaviour.GetPopupWithoutActivation("BuyMoreResources").GetComponent<BuyMoreResourcesPopupBehaviour>().Close();
        this.Canceled = true;
        this.Success = false;
        this.Finish();
    }

    public void OnCanceled(IUIObject button)
    {
        MessagePopupBehaviour.Dismiss();
        this.Canceled = true;
        this.Success = false;
        this.Finish();
    }

    /// <summary>
    /// The handler runs while instance still refers to this helper, so a StartTransaction made from
    /// inside the handler starts nothing.
    /// </summary>
    private void Finish()
    {
        if (this.TransactionFinishedEvent != null)
        {
            this.TransactionFinishedEvent(this);
        }
        TransactionsHelper.instance = null;
    }

    public bool Success;

    public bool Canceled;

    public TransactionsHelper.Reason CancellingReason;

    public SOLNOZO.Model.ShopStats.Currency Currency;

    public Building BuildingToAccelerate;

    public int Cost;

    public int Needed;

    public int Price;

    private int BundlePrice;

    private int BundleAmount;

    /// <summary>
    /// Reset to 0 before the bundle loop, so this starting value is never used for a bundle.
    /// </summary>
    private float BundlePercent = 0.1f;

    /// <summary>
    /// Non-null while a transaction is pending. Finish clears it.
    /// </summary>
    private static TransactionsHelper instance;

    /// <summary>
    /// Passed through unchanged for the handler to read back.
    /// </summary>
    public object Data;
}
