/*
 * Builds the server calls for spending: shop purchases, speeding up buildings or a gem tree,
 * crafting, using or selling items, buying heroes, rearming traps, town hall upgrades, refilling
 * guild quest attacks and buying content packs. Each constructor sets Method and the fields its
 * call reads. GetRequestGETParams computes the gem price on the client and logs analytics events
 * while building the query, and GetRequestPOSTData sends the serialized player. The reply handler
 * stores a crafted item or the collected gems, sets Result on success, then fires every attached
 * handler.
 */
using System;
using SOLNOZO.Model;
using UnityEngine;

public delegate void OnBuyRequestCompleteHandler(BuyRequest req);

public class BuyRequest : Request
{
    public const string BUY_ITEM_METHOD_SIGNATURE = "buy";
    public const string ACCELERATE_METHOD_SIGNATURE = "acc";
    public const string CRAFTITEM_METHOD_SIGNATURE = "cim";
    public const string SELLITEM_METHOD_SIGNATURE = "sim";
    public const string USEITEM_METHOD_SIGNATURE = "uim";
    public const string BUY_HERO_METHOD_SIGNATURE = "bhe";
    public const string BUY_TRAP_REARM_METHOD_SIGNATURE = "btr";
    public const string ACCELERATE_GEMTREE_METHOD_SIGNATURE = "agt";
    public const string TOWNHALL_UPGRADE_METHOD_SIGNATURE = "tup";
    public const string REFILL_GUILD_QUEST_ATTACKS_METHOD_SIGNATURE = "rgq";
    public const string BUY_CONTENT_PACK_SIGNATURE = "bcp";

    private Player playerData;
    private ShopStats itemToBuy;
    private int quantity;
    private int timeToAccelerate = 0;
    /// <summary>
    /// Captured from the building when the request is built: the speed-up call uses stateOnStart
    /// and the gem-tree call uses the current state. Later state changes therefore do not alter the
    /// price or the state that is sent.
    /// </summary>
    private Building.BuildingState buildingState;
    private Building building = null;
    private int buildingID;
    private int buildingType;
    public int posX;
    public int posY;
    /// <summary>
    /// Filled only from the gem-tree reply.
    /// </summary>
    public int collectedGems = 0;
    public int treeId;
    public EventData eventData = null;

    public Craft.CraftingType craftingType;
    public Artifact artifact = null;
    public Hero hero = null;
    public Item heroItem = null;
    public bool usedCraftingToken = false;
    public Artifact artifactCrafted = null;
    public HeroStats.Type heroType;
    public int price;
    public int minGems;
    public int maxGems;

    public event OnBuyRequestCompleteHandler RequestCompletedEvent;

    public BuyRequest(Player playerData, ShopStats itemToBuy, int quantity, OnBuyRequestCompleteHandler handler, OnBuyRequestCompleteHandler secondaryHandler)
    {
        Method = BUY_ITEM_METHOD_SIGNATURE;
        RequestCompletedEvent += handler;
        // Both handlers are attached and called in that order on completion.
        RequestCompletedEvent += secondaryHandler;

        this.playerData = playerData;
        this.itemToBuy = itemToBuy;
        this.quantity = quantity;

		OrderingType = Type.Essential;
    }

    public BuyRequest(Player playerData, Building building, int timeToAccelerate, OnBuyRequestCompleteHandler handler, OnBuyRequestCompleteHandler secondaryHandler)
    {
        Method = ACCELERATE_METHOD_SIGNATURE;
        RequestCompletedEvent += handler;
        RequestCompletedEvent += secondaryHandler;

        this.playerData = playerData;
        this.building = building;
        buildingID = building.ID;
        // Kept for the analytics event logged in GetRequestGETParams.
        buildingType = building.GetType();
        buildingState = building.stateOnStart;
        this.timeToAccelerate = timeToAccelerate;

		OrderingType = Type.Essential;
    }

    public BuyRequest(Player playerData, Building building, int price, int timeToAccelerate, OnBuyRequestCompleteHandler handler, OnBuyRequestCompleteHandler secondaryHandler)
    {
        Method = ACCELERATE_GEMTREE_METHOD_SIGNATURE;
        RequestCompletedEvent += handler;
        RequestCompletedEvent += secondaryHandler;

        this.playerData = playerData;
        this.treeId = building.ID;
        this.building = building;
        buildingType = building.GetType();
        buildingState = building.GetState();
        this.timeToAccelerate = timeToAccelerate;
        this.price = price;
        posX = building.GetMapPosition().X;
        posY = building.GetMapPosition().Y;
        minGems = building.GetShootingStartingHeight();
        // The gem range sent is the shooting start height up to one above the maximum height, so
        // heights 2 and 5 give 2 to 6.
        maxGems = building.GetShootingMaxHeight() + 1;

		OrderingType = Type.Essential;
    }

    public BuyRequest(Player playerData, Hero currentHero, Craft.CraftingType type, bool usedCraftingToken, OnBuyRequestCompleteHandler handler)
    {
        Method = CRAFTITEM_METHOD_SIGNATURE;
        RequestCompletedEvent += handler;

        this.playerData = playerData;
        hero = currentHero;
        craftingType = type;
        this.usedCraftingToken = usedCraftingToken;

		OrderingType = Type.Essential;
    }
      
    public BuyRequest(Player playerData, Hero currentHero, Item item, OnBuyRequestCompleteHandler handler)
    {
        Method = USEITEM_METHOD_SIGNATURE;
        RequestCompletedEvent += handler;

        this.playerData = playerData;
        hero = currentHero;
        // The artifact overload below shares this method code and differs only in which field it
        // sets.
        heroItem = item;
    }

    public BuyRequest(Player playerData, Artifact artifact, OnBuyRequestCompleteHandler handler)
    {
        Method = USEITEM_METHOD_SIGNATURE;
        this.artifact = artifact;
        RequestCompletedEvent += handler;

        this.playerData = playerData;
    }

    public BuyRequest(Player playerData, HeroStats.Type heroType, OnBuyRequestCompleteHandler handler)
    {
        Method = BUY_HERO_METHOD_SIGNATURE;
        RequestCompletedEvent += handler;

        this.playerData = playerData;
        this.heroType = heroType;

		OrderingType = Type.Essential;
    }

    public BuyRequest(Player playerData, OnBuyRequestCompleteHandler handler, BuyRequestType type)
    {
        // Only SellItem is marked Essential among these three types.
        if (type == BuyRequestType.TownhallUpgrade)
        {
            Method = TOWNHALL_UPGRADE_METHOD_SIGNATURE;
        }
        else if (type == BuyRequestType.SellItem)
        {
            Method = SELLITEM_METHOD_SIGNATURE;
            OrderingType = Type.Essential;
        }
        else if(type == BuyRequestType.RefillGuildQuestAttacks)
        {
            Method = REFILL_GUILD_QUEST_ATTACKS_METHOD_SIGNATURE;
        }

        RequestCompletedEvent += handler;

        this.playerData = playerData;
    }

    public BuyRequest(Player playerData, int price, OnBuyRequestCompleteHandler handler)
    {
        Method = BUY_TRAP_REARM_METHOD_SIGNATURE;
        RequestCompletedEvent += handler;

        this.playerData = playerData;
        this.price = price;

		OrderingType = Type.Essential;
    }

    public BuyRequest(Player playerData, EventData eventData, OnBuyRequestCompleteHandler handler)
    {
        Method = BUY_CONTENT_PACK_SIGNATURE;
        RequestCompletedEvent += handler;

        this.playerData = playerData;
        this.eventData = eventData;

        OrderingType = Type.Essential;
    }

    public int GetContentPackPrice()
    {
        if(eventData == null || playerData == null)
        {
            return 0;
        }
        // Returns 0 when the event or the player is missing. Otherwise it returns the event's pack
        // price for this player.
        return eventData.GetPackPrice(playerData);
    }

    public override void OnDownloadCompleteHandler(HTTPProtocol req)
    {
        string responseString = req.GetStringResponse();
        if (responseString == null || responseString[0] != SUCCESS)
        {
            HandleError(responseString);
        }
        else
        {
            if (Method == CRAFTITEM_METHOD_SIGNATURE)
            {
                // The text after the status character is a hash. It becomes a hero item built with
                // the chosen set offer, or an artifact checked against the player's existing
                // artifacts.
                string hash = responseString.Substring(1);
                if (Craft.IsHeroItemCrafting(craftingType))
                {
                    heroItem = Item.generateFromHash(hash, craftingType, hero, WorldStats.GetInstance().ChosenSetOfferId);
                }
                else
                {
                    artifactCrafted = Artifact.GenerateFromHash(hash, playerData.Artifacts);
                }
            }
            else if(Method == ACCELERATE_GEMTREE_METHOD_SIGNATURE)
            {
                // int.Parse throws if the remaining text is not a number.
                collectedGems = int.Parse(responseString.Substring(1));
            }
            Result = ResultType.Success;
        }

        if (RequestCompletedEvent != null)
        {
            RequestCompletedEvent(this);
        }
    }

    public override string GetRequestGETParams()
    {
        if (Method == BUY_ITEM_METHOD_SIGNATURE)
        {
            // The price starts at the item's listed price and is then overridden. Shop id 40 costs
            // 0. Currency items 1, 2 and 3 are priced as Gold, Beer or Nectar for the quantity and
            // the player's AbGroup. Shop 60 prices the single army template at index quantity, and
            // shop 61 prices all templates.
            int neededGems = (int)itemToBuy.GetPrice();

            if (itemToBuy.GetShopId() == 40)
            {
                neededGems = 0;
            }
            else
            {
                if (itemToBuy.GetType() == ShopStats.ItemType.Currency && (itemToBuy.GetItemID() == 1 || itemToBuy.GetItemID() == 2 || itemToBuy.GetItemID() == 3))
                {
                    ShopStats.Currency typeToBy = (itemToBuy.GetItemID() == 1 ? ShopStats.Currency.Gold
                                            : (itemToBuy.GetItemID() == 2 ? ShopStats.Currency.Beer : ShopStats.Currency.Nectar));
                    neededGems = WorldStats.GetPriceForCurrencyQuantity(typeToBy, quantity, playerData.AbGroup);
                }
                else if (itemToBuy.GetShopId() == 60)
                {
                    neededGems = WorldStats.GetInstance().GetPriceForArmyTemplate(playerData.ArmyTemplates[quantity], true);
                }
                else if (itemToBuy.GetShopId() == 61)
                {
                    neededGems = WorldStats.GetInstance().GetPriceForArmyTemplate(playerData.ArmyTemplates);
                }
            }

            // Item id 8 overrides every earlier price with the builder house price. It also clears
            // builderToken before the token is written into the query, so this call sends
            // builderToken=0. Because this method changes the player and logs events, calling it
            // twice repeats both effects.
            if (itemToBuy.GetItemID() == 8) //if builder worker - hardcode!
            {
                neededGems = WorldStats.GetPreviousBuilderHousePrice(playerData, itemToBuy);
                playerData.builderToken = 0;
            }

            string buyItemGetParams = "m=" + Method + 
                                    "&shopId=" + itemToBuy.GetShopId() +
                                    "&price=" + neededGems +
                                    "&amount=" + quantity +
                                    "&builderToken=" + playerData.builderToken;
            
            if (itemToBuy.GetType() == ShopStats.ItemType.Shield)
            {
                // The protection expiry is multiplied by 10000, which turns a millisecond count
                // into .NET 100-nanosecond ticks.
                buyItemGetParams += "&protection=" + playerData.GetProtectionExpirationInMilliseconds() * 10000;
            }

            // Every purchase is logged. After that, at most one extra event is logged: protection,
            // builder, or a currency purchase with a positive price.
            EventsManager.Instance.LogBuyRequest(itemToBuy);
            if (itemToBuy.GetType() == ShopStats.ItemType.Shield)
            {
                EventsManager.Instance.LogBuyProtection(itemToBuy.GetItemID(), neededGems);
            }
            else if (itemToBuy.GetItemID() == 8) //if builder worker
            {
                EventsManager.Instance.LogBuyBuilder(neededGems);
            }
            else if (itemToBuy.GetType() == ShopStats.ItemType.Currency && itemToBuy.GetItemID() >= 0  && neededGems > 0)
            {
                EventsManager.Instance.LogBuyCurrency(itemToBuy, neededGems);
            }
            return buyItemGetParams;
        }
        else if (Method == CRAFTITEM_METHOD_SIGNATURE)
        {
            EventData speEvent = null;
            bool isSpecialSetFeatured = WorldStats.GetInstance().IsItemSetFeatured(WorldStats.GetInstance().ChosenSetOfferId);
            speEvent = GameManager.Instance.CachedDiscountEventData;

            // Only master crafting without a token costs gems. MasterHeroItem is priced by hero
            // level, taking the discount event and a featured set into account. MasterArtifact is
            // priced by the current artifact version. Every other type costs 0.
            int gemRequest = (craftingType == Craft.CraftingType.MasterHeroItem ?
                            (usedCraftingToken ? 0 : WorldStats.GetInstance().GetItemPriceStatsByHeroLevel(hero.GetLevel()).GetPriceInGems(speEvent, isSpecialSetFeatured))
                            : (craftingType == Craft.CraftingType.MasterArtifact ? 
                                (usedCraftingToken ? 0 : WorldStats.GetInstance().GetArtifactPriceStats(Artifact.CurrentVersion).GetPriceInGems(speEvent))
                                : 0));

            if (Craft.IsHeroItemCrafting(craftingType))
            {
                EventsManager.Instance.LogCraftingItem(craftingType, hero.GetLevel(), isSpecialSetFeatured);
            }

            // heroid is left out when no hero is set.
            return "m=" + Method + "&ctype=" + ((int)craftingType) +
                (hero == null ? string.Empty : "&heroid=" + playerData.GetHeroID(hero)) +
                "&gprice=" + gemRequest;
        }
        else if (Method == SELLITEM_METHOD_SIGNATURE)
        {
            return "m=" + Method;
        }
        else if(Method == REFILL_GUILD_QUEST_ATTACKS_METHOD_SIGNATURE)
        {
            return "m=" + Method + "&price=" + price;
        }
        else if (Method == USEITEM_METHOD_SIGNATURE)
        {
            // Missing values are sent as -1. A hero item's SpecialSetID is used ahead of an
            // artifact's special id.
            return "m=" + Method + "&heroId=" + (hero == null ? "-1" : playerData.GetHeroID(hero).ToString())
                + "&itemId=" + (heroItem == null ?  (artifact == null ? "-1" : artifact.GetSpecialID().ToString()) : heroItem.SpecialSetID.ToString());
        }
        else if(Method == BUY_HERO_METHOD_SIGNATURE)
        {
            EventData discountEvent = null;
            
            discountEvent = GameManager.Instance.CachedDiscountEventData;
			int neededGems = HeroStats.GetPriceForHero(heroType, discountEvent);

			// Heroes not priced in gems send a price of 0.
			if(WorldStats.GetInstance().GetHeroStats(heroType).GetCurrType() != ShopStats.Currency.Gems)
			{
				neededGems = 0;
			}

            EventsManager.Instance.LogBuyHero(heroType, neededGems);
            return "m=" + Method + "&htype=" + ((int)heroType)
                + "&price=" + neededGems;
        }
        else if (Method == BUY_TRAP_REARM_METHOD_SIGNATURE)
        {
            return "m=" + Method+"&price="+price;
        }
        else if (Method == ACCELERATE_GEMTREE_METHOD_SIGNATURE)
        {
            return "m=" + Method + "&time=" + timeToAccelerate +
                                "&bid=" + treeId +
                                "&price=" + price +
                                "&collectedGemsMin=" + minGems +
                                "&collectedGemsMax=" + maxGems +
                                "&posX=" + posX +
                                "&posY=" + posY;
        }
        else if(Method == TOWNHALL_UPGRADE_METHOD_SIGNATURE)
        {
            return "m=" + Method;
        }
        else if (Method == BUY_CONTENT_PACK_SIGNATURE)
        {
            return "m=" + Method + "&amount=" + eventData.packSize + "&price=" + GetContentPackPrice();
        }
        else
        {
            // Reached by the building speed-up call. It uses the building-aware price unless there
            // is no building or the building was training, in which case it uses the time-only
            // price.
            int neededGems = 0;

            if (building != null && buildingState != Building.BuildingState.Training)
            {
                neededGems = WorldStats.GetPriceForAccelerationInSeconds(building, timeToAccelerate);
            }
            else
            {
                neededGems = WorldStats.GetPriceForAccelerationInSeconds(timeToAccelerate);
            }

            EventsManager.Instance.LogAccelerateBuilding(buildingType, (int)buildingState, neededGems);

            // The state is sent negated, so a state value of 3 becomes "&state=-3".
            return "m=" + Method + "&time=" + timeToAccelerate +
                                "&bid=" + buildingID +
                                "&state=" + (-(int)buildingState) +
                                "&price=" + neededGems;

        }
    }

    public override string GetRequestPOSTData()
    {
        if (playerData != null)
        {
            // Every call that has a player sends the full serialized player.
            return "data>" + playerData.SerializeToStringV01();
        }

        return null;
    }

    /// <summary>
    /// Selects which of three methods the shared constructor sets.
    /// </summary>
    public enum BuyRequestType
    {
        TownhallUpgrade = 0,
        SellItem = 1,
        RefillGuildQuestAttacks = 2,
    }
}
