/*
 * Builds and runs the scrollable shop popup for one category, and handles buying from it.
 * DisplayCategory fills the list through LoadSelectableList, which creates one row per shop entry
 * and wires each buy button to BuyCallback with the entry stored in the button's Data. BuyCallback
 * sends buildings to the map manager, resource refills and shields through an optional
 * gem-spending confirmation, and gem packs to the store purchase flow. Refill and shield choices
 * are kept in fields so the confirmation callbacks, which get only the button, know what to buy.
 * Store prices that are not loaded yet are queued and filled in when product data arrives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;



public class ShopDetailPopupBehaviour : GenericPopupBehaviour
{
	/// <summary>
	/// Row template for entries of building type; LoadSelectableList picks one of the three
	/// templates from each entry's item type.
	/// </summary>
	public UnityEngine.GameObject buildingTemplatePrefab;

	public UnityEngine.GameObject currencyTemplatePrefab;

	/// <summary>
	/// Row template for any entry that is neither a building nor a currency.
	/// </summary>
	public UnityEngine.GameObject shieldTemplatePrefab;

	public UIScrollList selectableList;

	/// <summary>
	/// Refill entry chosen in BuyCallback, read later by BuyCurrencyWithoutConfirm, because the
	/// confirmation callback passes only the button.
	/// </summary>
	private SOLNOZO.Model.ShopStats currencyStat;

	/// <summary>
	/// Shield entry chosen in BuyCallback, read later by BuyProtectionWithoutConfirm for the same
	/// reason as currencyStat.
	/// </summary>
	private SOLNOZO.Model.ShopStats protectionStat;

	public SpriteText title;

	/// <summary>
	/// Counts only currency entries hidden because their store product is not loaded; entries
	/// skipped for the other reasons in LoadSelectableList are not counted. Reset on every list
	/// load.
	/// </summary>
	public int itemsSkipped;

	/// <summary>
	/// Chooses what Close does: true returns to the shop menu, false closes normally. Set on each
	/// DisplayCategory call.
	/// </summary>
	private bool m_calledFromShop = true;

	/// <summary>
	/// Rows whose store price was not available when the list was built;
	/// OnInAppProductsDataReceived fills in their price and enables their buy button. Cleared on
	/// each list load.
	/// </summary>
	private List<ShopDetailPopupBehaviour.InAppDataUpdateHelper> inAppUpdateData = new List<ShopDetailPopupBehaviour.InAppDataUpdateHelper>();

	/// <summary>
	/// Vertical offset of the image and shine effects for money-priced rows, indexed by the row's
	/// position in the category list, so positions 0 to 6.
	/// </summary>
	private int[] gemsItemsYPosition = new int[]
	{
		45,
		42,
		30,
		65,
		55,
		80,
		80
	};

	/// <summary>
	/// Scale of the shine effects for money-priced rows, indexed by list position like
	/// gemsItemsYPosition.
	/// </summary>
	private float[] gemsItemsScale = new float[]
	{
		1.3f,
		1.4f,
		1.5f,
		1.6f,
		1.7f,
		1.8f,
		1.9f
	};

	/// <summary>
	/// Scale of the item image for money-priced rows, indexed by list position like
	/// gemsItemsYPosition.
	/// </summary>
	private float[] gemsImageScale = new float[]
	{
		1.7f,
		1.4f,
		1.4f,
		1.5f,
		1.5f,
		1.5f,
		1.6f
	};

	/// <summary>
	/// Half-transparent tint applied to the parts of a building row that is locked.
	/// </summary>
	public UnityEngine.Color lockedColor = new UnityEngine.Color(1f, 1f, 1f, 0.5f);

	public UnityEngine.Color lockedBannerColor = new UnityEngine.Color(1f, 1f, 1f, 0.5f);

	/// <summary>
	/// List position of this pack; the same value is written as the literal 5 in the first-purchase
	/// check in LoadSelectableList.
	/// </summary>
	private const int HUNDRED_DOLLAR_PACK = 5;

	/// <summary>
	/// List position of this pack; matches the literal 6 in the first-purchase check in
	/// LoadSelectableList.
	/// </summary>
	private const int TWO_HUNDRED_DOLLAR_PACK = 6;

	/// <summary>
	/// List positions 13 to 15 in the Currencies category are hidden while the player has no nectar
	/// capacity.
	/// </summary>
	private const int NECTAR_25_PACK = 13;

	private const int NECTAR_50_PACK = 14;

	private const int NECTAR_100_PACK = 15;

	/// <summary>
	/// Matches the item ID 0 that BuyCallback sends to the mobile payments panel instead of the
	/// store purchase.
	/// </summary>
	private const int MOBILE_GEMS = 0;

	/// <summary>
	/// Links a row's price label and buy button to the store product ID, so the row can be updated
	/// once product data arrives. defaultPrice is passed to FormatPrice along with the product.
	/// </summary>
	private struct InAppDataUpdateHelper
	{
		public string productId;

		public SpriteText priceText;

		public UIButton buyButton;

		public float defaultPrice;

		public InAppDataUpdateHelper(string productId, SpriteText priceText, UIButton buyButton, float defaultPrice)
		{
			this.productId = productId;
			this.priceText = priceText;
			this.buyButton = buyButton;
			this.defaultPrice = defaultPrice;
		}
	}

	private void Awake()
	{
		// Keeps the popup object active when it closes. It is assigned before base.Awake is
		// called, so any use of it during base setup already sees false.
		this.desactivateOnClose = false;
		base.Awake();
	}

	/// <summary>
	/// Shows the popup for one category. showBackground picks Display or DisplayWithoutAppearing,
	/// and calledFromShop decides whether Close returns to the shop menu.
	/// </summary>
	public void DisplayCategory(ShopStats.Category category, bool showBackground, bool calledFromShop = true)
	{
		// Does nothing while the notification manager reports a non-empty screen, so the popup
		// never opens over a notification.
		if (!GameManager.Instance.notificationManager.IsScreenEmpty())
		{
			return;
		}
		this.m_calledFromShop = calledFromShop;
		// The localization key uses the category's enum value plus one; a category with value 0
		// gives "{Shop_Option1}".
		this.title.Text = "{Shop_Option" + ((int)(category + 1)) + "}";
		// The list is filled before the popup is shown, so it appears with its rows already in
		// place.
		this.LoadSelectableList(category);
		if (showBackground)
		{
			this.Display();
		}
		else
		{
			this.DisplayWithoutAppearing();
		}
		// Touch scrolling is off during the tutorial and is switched back on otherwise, because
		// the same popup instance is reused.
		if (GameManager.GetPlayerData().IsInTutorial())
		{
			this.selectableList.touchScroll = false;
		}
		else
		{
			this.selectableList.touchScroll = true;
		}
	}

	/// <summary>
	/// Clears and rebuilds the rows for a category. Each entry is hidden, or gets a building row,
	/// or gets a currency or shield row that shows price, discount and store data. The loop index i
	/// is the entry's position in the category list and also indexes the gem layout arrays.
	/// </summary>
	private void LoadSelectableList(ShopStats.Category category)
	{
		// Activates the object before the list is cleared and filled.
		base.gameObject.SetActive(true);
		this.selectableList.ClearList(true);
		List<ShopStats> shopStatsForCategory = WorldStats.GetInstance().GetShopStatsForCategory(category);
		Device.AdjustListCameraToDestinationOnlyWidth(Device.GetCamera(Device.Cameras.List), this.selectableList);
		// Starts a store product request, unless one is already running, before the pending-row
		// list is reset. Rows added later in this load are filled in when the data arrives.
		this.RequestInAppData();
		this.inAppUpdateData.Clear();
		this.itemsSkipped = 0;
		if (shopStatsForCategory != null)
		{
			for (int i = 0; i < shopStatsForCategory.Count; i++)
			{
				// The first Currencies entry is never shown.
				if (category != ShopStats.Category.Currencies || i != 0)
				{
					ShopStats shopStats = shopStatsForCategory[i];
					// In-app currency products that the store has not returned are left out and
					// counted in itemsSkipped.
					if (category == ShopStats.Category.Currencies && InAppPurchaseManager.IsInAppProduct(shopStats) && InAppPurchaseManager.Instance.GetProduct(shopStats.GetShopId()) == null)
					{
						this.itemsSkipped++;
					}
					else
					{
						if (shopStats != null)
						{
							// Money packs at positions 5 and 6 stay hidden until the player has
							// made a first purchase. totalBuys is raised in
							// TransactionCompletedSuccessfully.
							if (GameManager.Instance.totalBuys == 0 && shopStats.GetPriceCurrency() == ShopStats.Currency.Money && (i == 5 || i == 6))
							{
								continue;
							}
							if (GameManager.GetPlayerData().GetNectarCapacity() == 0 && category == ShopStats.Category.Currencies && (i == NECTAR_25_PACK || i == NECTAR_50_PACK || i == NECTAR_100_PACK))
							{
								continue;
							}
							// In Special, item 42 is hidden when the player data has
							// BoardGameContent set to false.
							if (category == ShopStats.Category.Special && shopStats.GetItemID() == 42 && GameManager.GetPlayerData() != null && !GameManager.GetPlayerData().BoardGameContent)
							{
								continue;
							}
							UnityEngine.GameObject prefab;
							if (shopStats.GetType() == ShopStats.ItemType.Building)
							{
								prefab = this.buildingTemplatePrefab;
							}
							else if (shopStats.GetType() == ShopStats.ItemType.Currency)
							{
								prefab = this.currencyTemplatePrefab;
							}
							else
							{
								prefab = this.shieldTemplatePrefab;
							}
							// Every row's buy button holds its ShopStats in Data and calls
							// BuyCallback. The button is renamed from category and position, for
							// example "BuildingsShop3" for a category named Buildings at position
							// 3.
							UIListItemContainer listItem = (UIListItemContainer)this.selectableList.CreateItem(prefab);
							Transform buyButtonTransform = listItem.gameObject.transform.FindChild("ButtonBuy");
							buyButtonTransform.GetComponent<UIButton>().AddValueChangedDelegate(new EZValueChangedDelegate(this.BuyCallback));
							buyButtonTransform.GetComponent<UIButton>().Data = shopStats;
							buyButtonTransform.name = category + "Shop" + i;
							Transform nameTransform = listItem.gameObject.transform.FindChild("Name");
							nameTransform.GetComponent<SpriteText>().Text = "{Shop_Names" + shopStats.GetShopId() + "}";
							if (shopStats.GetType() == ShopStats.ItemType.Building)
							{
								listItem.gameObject.SetActive(true);
								Transform imageTransform = listItem.gameObject.transform.FindChild("Image");
								listItem.gameObject.SetActive(true);
								// The building image frame comes from the entry's image ID; shop
								// ID 12 is drawn at 1.5 scale, every other building at 2.
								imageTransform.GetComponent<PackedSprite>().SetFrame(0, shopStats.GetImageID());
								if (shopStats.GetShopId() == 12)
								{
									imageTransform.transform.localScale = new Vector3(1.5f, 1.5f, 1f);
								}
								else
								{
									imageTransform.transform.localScale = new Vector3(2f, 2f, 1f);
								}
								// Limits use the level 1 building stats and the max quantity at
								// the player's required level for that building type.
								BuildingStats buildingStats = WorldStats.GetInstance().GetBuildingStats(shopStats.GetItemID(), 1);
								int buildingMaxQuantityAtTownhallLevel = WorldStats.GetInstance().GetBuildingMaxQuantityAtTownhallLevel(buildingStats.GetType(), GameManager.GetPlayerData().GetRequiredBuildingLevel(buildingStats.GetType()));
								// A building is locked when it is a nectar factory or hall of
								// ancestors and the player has no nectar capacity, or when the
								// player already owns the max count for the current level.
								bool isLocked = (buildingStats.GetType() == BuildingStats.TYPE_NECTAR_FACTORY || buildingStats.IsHallOfAncestors()) && GameManager.GetPlayerData().GetNectarCapacity() == 0;
								if (!isLocked)
								{
									isLocked = (GameManager.GetPlayerData().GetBuildingQuantity(buildingStats.GetType()) >= buildingMaxQuantityAtTownhallLevel);
								}
								Transform priceTransform = buyButtonTransform.FindChild("Price");
								int price;
								// Gem-priced buildings use the shop price and all others use the
								// build cost. A builder item overrides both with the next builder
								// house price.
								if (shopStats.GetPriceCurrency() == ShopStats.Currency.Gems)
								{
									price = (int)shopStats.GetPrice(null, false);
								}
								else
								{
									price = buildingStats.GetBuildCost();
								}
								if (shopStats.GetItemID() == BuildingStats.TYPE_BUILDER)
								{
									price = WorldStats.GetNextBuilderHousePrice(GameManager.GetPlayerData(), shopStats);
								}
								bool cannotAfford;
								// An item is marked unaffordable only when its price currency is
								// gold, beer, nectar or gems and the price is above the player's
								// balance of that currency; other currencies always count as
								// affordable.
								if ((shopStats.GetPriceCurrency() == ShopStats.Currency.Gold && price > GameManager.GetPlayerData().GetGold()) || (shopStats.GetPriceCurrency() == ShopStats.Currency.Beer && price > GameManager.GetPlayerData().GetBeer()) || (shopStats.GetPriceCurrency() == ShopStats.Currency.Nectar && price > GameManager.GetPlayerData().GetNectar()) || (shopStats.GetPriceCurrency() == ShopStats.Currency.Gems && price > GameManager.GetPlayerData().GetHardCurrency()))
								{
									cannotAfford = true;
								}
								else
								{
									cannotAfford = false;
								}
								// A price of 0 shows "{free}". Otherwise the number is coloured
								// red if unaffordable and white if not, for example
								// "[#D12F1FFF]500[#FFFFFFFF] " plus the gold character when 500
								// gold is needed and 300 is held.
								if (price == 0)
								{
									priceTransform.GetComponent<SpriteText>().Text = "{free}";
								}
								else
								{
									priceTransform.GetComponent<SpriteText>().Text = string.Concat(new object[]
									{
										(!cannotAfford) ? "[#FFFFFFFF]" : "[#D12F1FFF]",
										price,
										"[#FFFFFFFF] ",
										WorldStats.GetCurrencyCharacter(shopStats.GetPriceCurrency())
									});
								}
								Transform timeTransform = listItem.gameObject.transform.FindChild("Time");
								AccelerationArtifact activeAcceleration = GameManager.GetPlayerData().Artifacts.GetActiveAcceleration();
								// Build time text takes any active acceleration artifact into
								// account.
								timeTransform.GetComponent<SpriteText>().Text = AccelerationArtifact.GetTimeText(AccelerationArtifact.AccType.Build, activeAcceleration, buildingStats.GetBuildTimeInSeconds());
								Transform quantityTransform = listItem.gameObject.transform.FindChild("Quantity");
								// Shows built count over max, for example "1/3". The stamp then
								// shows the remaining 2 and is hidden when nothing is left.
								int buildingQuantityOfBuildedBuildingsFromCache = GameManager.GetPlayerData().GetBuildingQuantityOfBuildedBuildingsFromCache(buildingStats.GetType(), false);
								int maxQuantity = WorldStats.GetInstance().GetBuildingMaxQuantityAtTownhallLevel(buildingStats.GetType(), GameManager.GetPlayerData().GetRequiredBuildingLevel(buildingStats.GetType()));
								quantityTransform.GetComponent<SpriteText>().Text = buildingQuantityOfBuildedBuildingsFromCache + "/" + maxQuantity;
								// Lowering maxQuantity after the text is written hides the stamp
								// for a nectar factory without nectar capacity, while the "x/y"
								// text keeps the real max.
								if (buildingStats.GetType() == BuildingStats.TYPE_NECTAR_FACTORY && GameManager.GetPlayerData().GetNectarCapacity() == 0)
								{
									maxQuantity = 0;
								}
								// Builder rows never show the remaining-count stamp.
								if (shopStats.GetItemID() != BuildingStats.TYPE_BUILDER)
								{
									listItem.transform.Find("Stamp").gameObject.SetActive(maxQuantity > buildingQuantityOfBuildedBuildingsFromCache);
									listItem.transform.Find("Stamp").Find("Label").GetComponent<SpriteText>().Text = (maxQuantity - buildingQuantityOfBuildedBuildingsFromCache).ToString();
								}
								else
								{
									listItem.transform.Find("Stamp").gameObject.SetActive(false);
								}
								UIButton infoButton = listItem.gameObject.transform.FindChild("InfoButtonContainer").FindChild("InfoButton").GetComponent<UIButton>();
								// The info button holds the item ID as an int, which OnInfoButton
								// casts back.
								infoButton.Data = shopStats.GetItemID();
								infoButton.AddValueChangedDelegate(new EZValueChangedDelegate(this.OnInfoButton));
								// On mobile devices other than iPad the info button and its
								// collider are enlarged by 1.5.
								if (Device.IsMobile() && !Device.IsIPad())
								{
									infoButton.transform.parent.localScale = new Vector3(1.5f, 1.5f, 1f);
									infoButton.colliderScale = new Vector2(1.5f, 1.5f);
								}
								// Locked rows tint every visible part with lockedColor and the
								// banner with lockedBannerColor, then explain why in the "Locked"
								// label.
								if (isLocked)
								{
									imageTransform.GetComponent<PackedSprite>().Color = this.lockedColor;
									priceTransform.GetComponent<SpriteText>().Color = this.lockedColor;
									// A time label whose colour equals Artifact.TEXT_COLOR is
									// switched to Artifact.TEXT_COLOR_INACTIVE; any other colour
									// becomes lockedColor.
									timeTransform.GetComponent<SpriteText>().Color = ((!(timeTransform.GetComponent<SpriteText>().Color == SOLNOZO.Model.Artifact.TEXT_COLOR)) ? this.lockedColor : SOLNOZO.Model.Artifact.TEXT_COLOR_INACTIVE);
									quantityTransform.GetComponent<SpriteText>().Color = this.lockedColor;
									buyButtonTransform.GetComponent<UIButton>().Color = this.lockedColor;
									nameTransform.GetComponent<SpriteText>().Color = this.lockedColor;
									listItem.GetComponent<PackedSprite>().Color = this.lockedColor;
									Transform bannerTransform = listItem.gameObject.transform.FindChild("Banner");
									bannerTransform.GetComponent<PackedSprite>().Color = this.lockedBannerColor;
									Transform lockedTransform = listItem.gameObject.transform.FindChild("Locked");
									int unlockLevel = 0;
									int townhallLevel = GameManager.GetPlayerData().GetRequiredBuildingLevel(buildingStats.GetType());
									// Finds the first level, from the current required level up to
									// MAX_TOWNHALL_LEVEL, at which the max quantity exceeds the
									// owned count. It stays 0 if no level does. Example: owning 2,
									// with max 2 at level 3 and 3 at level 4, gives 4.
									while (townhallLevel <= WorldStats.MAX_TOWNHALL_LEVEL)
									{
										if (WorldStats.GetInstance().GetBuildingMaxQuantityAtTownhallLevel(buildingStats.GetType(), townhallLevel) > GameManager.GetPlayerData().GetBuildingQuantity(buildingStats.GetType()))
										{
											unlockLevel = townhallLevel;
											break;
										}
										townhallLevel++;
									}
									// Bunker messages show unlockLevel minus one and use the
									// guildhouse texts, so the example above would show 3.
									if (buildingStats.GetType() == BuildingStats.TYPE_BUNKER)
									{
										if (buildingMaxQuantityAtTownhallLevel == 0)
										{
											lockedTransform.GetComponent<SpriteText>().SetText("{shopdetail_unlock_at_guildhouse}", "$level", (unlockLevel - 1).ToString(), false);
										}
										else if (unlockLevel > 0)
										{
											lockedTransform.GetComponent<SpriteText>().SetText("{shopdetail_more_at_guildhouse}", "$level", (unlockLevel - 1).ToString(), false);
										}
										else
										{
											lockedTransform.GetComponent<SpriteText>().Text = string.Empty;
										}
									}
									else if (buildingStats.GetType() == BuildingStats.TYPE_NECTAR_FACTORY || buildingStats.IsHallOfAncestors())
									{
										if (GameManager.GetPlayerData().GetNectarCapacity() == 0)
										{
											lockedTransform.GetComponent<SpriteText>().Text = "{shopdetail_unlock_at_nectar}";
										}
										else if (buildingMaxQuantityAtTownhallLevel == 0)
										{
											lockedTransform.GetComponent<SpriteText>().SetText("{shopdetail_unlock_at_townhall}", "$level", unlockLevel.ToString(), false);
										}
										else if (unlockLevel > 0)
										{
											lockedTransform.GetComponent<SpriteText>().SetText("{shopdetail_more_at_townhall}", "$level", unlockLevel.ToString(), false);
										}
										else
										{
											lockedTransform.GetComponent<SpriteText>().Text = string.Empty;
										}
									}
									else if (buildingMaxQuantityAtTownhallLevel == 0)
									{
										lockedTransform.GetComponent<SpriteText>().SetText("{shopdetail_unlock_at_townhall}", "$level", unlockLevel.ToString(), false);
									}
									else if (unlockLevel > 0)
									{
										lockedTransform.GetComponent<SpriteText>().SetText("{shopdetail_more_at_townhall}", "$level", unlockLevel.ToString(), false);
									}
									else
									{
										lockedTransform.GetComponent<SpriteText>().Text = string.Empty;
									}
								}
							}
							else
							{
								Transform imageTransform = listItem.gameObject.transform.FindChild("Image");
								listItem.gameObject.SetActive(true);
								imageTransform.GetComponent<PackedSprite>().SetFrame(0, shopStats.GetImageID());
								// Shield images are moved 20 units down.
								if (shopStats.GetCategory() == ShopStats.Category.Shields)
								{
									imageTransform.transform.localPosition -= new Vector3(0f, 20f, 0f);
								}
								Transform descriptionTransform = listItem.gameObject.transform.FindChild("Label");
								Dictionary<string, string> parameters = null;
								// For a refill item, ShopStats.GetPrice is used below as the share
								// of free storage to refill; the price shown is then recalculated
								// in gems.
								float price = shopStats.GetPrice(null, false);
								bool isDiscounted = false;
								int originalPrice = 0;
								string discountPercent = string.Empty;
								EventData cachedDiscountEventData = GameManager.Instance.CachedDiscountEventData;
								// Item IDs 1, 2 and 3 are gold, beer and nectar refills. Free
								// space is capacity minus current amount, and the refill is
								// GetPrice times that. Example: share 0.5, capacity 10000, held
								// 4000 gives 3000.
								if (shopStats.GetType() == ShopStats.ItemType.Currency && (shopStats.GetItemID() == 1 || shopStats.GetItemID() == 2 || shopStats.GetItemID() == 3))
								{
									int freeCapacity = (shopStats.GetItemID() != 1) ? ((shopStats.GetItemID() != 2) ? (GameManager.GetPlayerData().GetNectarCapacity() - GameManager.GetPlayerData().GetNectar()) : (GameManager.GetPlayerData().GetBeerCapacity() - GameManager.GetPlayerData().GetBeer())) : (GameManager.GetPlayerData().GetGoldCapacity() - GameManager.GetPlayerData().GetGold());
									int refillAmount = (int)(shopStats.GetPrice(null, false) * freeCapacity);
									parameters = new Dictionary<string, string>();
									parameters.Add("$q", refillAmount.ToString());
									ShopStats.Currency currency = (shopStats.GetItemID() != 1) ? ((shopStats.GetItemID() != 2) ? ShopStats.Currency.Nectar : ShopStats.Currency.Beer) : ShopStats.Currency.Gold;
									// The displayed price becomes the cost of refillAmount in that
									// currency for the player's AbGroup.
									price = WorldStats.GetPriceForCurrencyQuantity(currency, refillAmount, GameManager.GetPlayerData().AbGroup, null, false);
									// A cached discount event of the matching resource type marks
									// a non-zero refill price as discounted. The same price call
									// with its last argument true gives the original price to
									// show.
									if (price > 0f && cachedDiscountEventData != null && ((currency == ShopStats.Currency.Gold && cachedDiscountEventData.type == EventData.Type.Discount_Gold) || (currency == ShopStats.Currency.Beer && cachedDiscountEventData.type == EventData.Type.Discount_Beer) || (currency == ShopStats.Currency.Nectar && cachedDiscountEventData.type == EventData.Type.Discount_Nectar)))
									{
										isDiscounted = true;
										originalPrice = WorldStats.GetPriceForCurrencyQuantity(currency, refillAmount, GameManager.GetPlayerData().AbGroup, null, true);
										discountPercent = cachedDiscountEventData.GetDiscountProcent();
									}
								}
								// Shields are marked discounted when the cached event is a
								// protection discount; their original price comes from GetPrice
								// with true.
								if (shopStats.GetType() == ShopStats.ItemType.Shield && cachedDiscountEventData != null && cachedDiscountEventData.type == EventData.Type.Discount_Protection)
								{
									isDiscounted = true;
									originalPrice = (int)shopStats.GetPrice(null, true);
									discountPercent = cachedDiscountEventData.GetDiscountProcent();
								}
								// The description key uses the image ID. Refill rows pass "$q"
								// with the refill amount, and other rows pass null parameters.
								descriptionTransform.GetComponent<SpriteText>().SetText("{Shop_Desc" + shopStats.GetImageID() + "}", parameters, false);
								Transform priceTransform = listItem.gameObject.transform.FindChild("Price");
								// Money-priced rows get the gem pack layout: scale and position
								// from the arrays at index i, the store price, gem amount, old
								// amount, bonus resources, shine effects and a "best value" label.
								if (shopStats.GetPriceCurrency() == ShopStats.Currency.Money)
								{
									imageTransform.transform.localScale = new Vector3(this.gemsImageScale[i], this.gemsImageScale[i], 1f);
									if (i == 0)
									{
										priceTransform.GetComponent<SpriteText>().Text = "{Shop_DescR" + shopStats.GetImageID() + "}";
									}
									else
									{
										SpriteText priceLabel = priceTransform.GetComponent<SpriteText>();
										string productId = InAppPurchaseManager.InAppProductId(shopStats.GetShopId());
										// Uses the store's formatted price when the product is
										// known. Known IDs without product data get "..." and are
										// queued, and entries with no store ID show the local
										// money price.
										if (productId != null)
										{
											IAPProduct product = InAppPurchaseManager.Instance.GetProduct(productId);
											if (product != null)
											{
												priceLabel.Text = InAppPurchaseManager.FormatPrice(product, price);
											}
											else
											{
												this.AddInAppProduct(new ShopDetailPopupBehaviour.InAppDataUpdateHelper(productId, priceLabel, buyButtonTransform.GetComponent<UIButton>(), price));
											}
										}
										else
										{
											priceLabel.Text = WorldStats.GetCurrencyCharacterAndPrice(ShopStats.Currency.Money, price);
										}
										if (i >= 1)
										{
											listItem.gameObject.transform.FindChild("GemBackground").renderer.enabled = true;
											listItem.gameObject.transform.FindChild("GemAmount").renderer.enabled = true;
											listItem.gameObject.transform.FindChild("GemAmount").GetComponent<SpriteText>().Text = "{Shop_Names" + shopStats.GetShopId() + "}";
											listItem.gameObject.transform.FindChild("Name").renderer.enabled = false;
										}
										// From list position 2 the row also shows an old amount
										// with a strike line.
										if (i >= 2)
										{
											listItem.gameObject.transform.FindChild("OldAmountLine").renderer.enabled = true;
											listItem.gameObject.transform.FindChild("OldAmount").renderer.enabled = true;
											listItem.gameObject.transform.FindChild("OldAmount").GetComponent<SpriteText>().Text = "{Shop_Was" + shopStats.GetShopId() + "}";
										}
										// From list position 3 the bonus gold and beer amounts are
										// computed and stored on the ShopStats.
										// TransactionCompletedSuccessfully later reads BeerAmount
										// from it.
										if (i >= 3)
										{
											listItem.gameObject.transform.FindChild("ExtraText").renderer.enabled = true;
											listItem.gameObject.transform.FindChild("ExtraBack").renderer.enabled = true;
											shopStats.GoldAmount = ShopStats.GetBonusFreeResource(GameManager.GetPlayerData(), ShopStats.Currency.Gold, shopStats.GetShopId());
											shopStats.BeerAmount = ShopStats.GetBonusFreeResource(GameManager.GetPlayerData(), ShopStats.Currency.Beer, shopStats.GetShopId());
											// The space in the formats is a literal separator.
											// Under a million, "### ##0" turns 12345 into "12
											// 345". From a million, "# ### ##0" is needed to give
											// "1 234 567", because the short format would give
											// "1234 567".
											listItem.gameObject.transform.FindChild("ExtraText").GetComponent<SpriteText>().Text = string.Concat(new string[]
											{
												"[#FFF9C2FF]+",
												(shopStats.GoldAmount < 1000000) ? shopStats.GoldAmount.ToString("### ##0") : shopStats.GoldAmount.ToString("# ### ##0"),
												" ",
												WorldStats.GetCurrencyCharacter(ShopStats.Currency.Gold),
												"\n+",
												(shopStats.BeerAmount < 1000000) ? shopStats.BeerAmount.ToString("### ##0") : shopStats.BeerAmount.ToString("# ### ##0"),
												" ",
												WorldStats.GetCurrencyCharacter(ShopStats.Currency.Beer)
											});
										}
									}
									listItem.gameObject.transform.FindChild("Blink1").renderer.enabled = true;
									listItem.gameObject.transform.FindChild("Blink2").renderer.enabled = true;
									listItem.gameObject.transform.FindChild("Blink3").renderer.enabled = true;
									listItem.gameObject.transform.FindChild("Shine").renderer.enabled = true;
									// Both shine layers sit at the row's offset, 20 units lower
									// when the item ID is 0, and at slightly different depths to
									// control draw order.
									listItem.gameObject.transform.FindChild("Shine").transform.localPosition = new Vector3(0f, this.gemsItemsYPosition[i] - ((shopStats.GetItemID() != 0) ? 0f : 20f), 0.02f);
									listItem.gameObject.transform.FindChild("Shine").transform.localScale = new Vector3(this.gemsItemsScale[i], this.gemsItemsScale[i], 1f);
									listItem.gameObject.transform.FindChild("Shine2").renderer.enabled = true;
									listItem.gameObject.transform.FindChild("Shine2").transform.localPosition = new Vector3(0f, this.gemsItemsYPosition[i] - ((shopStats.GetItemID() != 0) ? 0f : 20f), 0.021f);
									listItem.gameObject.transform.FindChild("Shine2").transform.localScale = new Vector3(this.gemsItemsScale[i], this.gemsItemsScale[i], 1f);
									imageTransform.transform.localPosition = new Vector3(0f, this.gemsItemsYPosition[i], -0.05f);
									// The red dot and "best value" label appear from list position
									// 2.
									if (i > 1)
									{
										listItem.gameObject.transform.FindChild("RedDotLabel").renderer.enabled = true;
										listItem.gameObject.transform.FindChild("TextBestValue").renderer.enabled = true;
										listItem.gameObject.transform.FindChild("TextBestValue").GetComponent<SpriteText>().Text = "{Shop_DescR" + shopStats.GetImageID() + "}";
									}
									listItem.GetComponent<PackedSprite>().SetFrame(0, 0);
								}
								else
								{
									// Gem-priced refills and shields show the amount with the
									// currency character. The discount helper then lays out the
									// old price and percent when isDiscounted is set.
									priceTransform.GetComponent<SpriteText>().Text = string.Concat(new object[]
									{
										price,
										" ",
										WorldStats.GetCurrencyCharacter(shopStats.GetPriceCurrency())
									});
									EditUIManager.AlignDiscountedPriceButton(priceTransform.gameObject, isDiscounted, discountPercent, originalPrice);
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Shows "..." as a placeholder price and queues the row for OnInAppProductsDataReceived. The
	/// buy button is disabled only when the store has no products loaded.
	/// </summary>
	private void AddInAppProduct(ShopDetailPopupBehaviour.InAppDataUpdateHelper inAppData)
	{
		inAppData.priceText.Text = "...";
		if (InAppPurchaseManager.Instance.ProductsCount <= 0)
		{
			inAppData.buyButton.controlIsEnabled = false;
		}
		this.inAppUpdateData.Add(inAppData);
	}

	/// <summary>
	/// Subscribes and requests only when no request is running, so a handler is not added a second
	/// time while a request is pending.
	/// </summary>
	private void RequestInAppData()
	{
		if (!InAppPurchaseManager.Instance.IsProductsRequestInProgress())
		{
			InAppPurchaseManager.Instance.productsDataReceived += this.OnInAppProductsDataReceived;
			InAppPurchaseManager.Instance.RequestProductData();
		}
	}

	/// <summary>
	/// Unsubscribes itself first, so each request updates the rows once. Queued rows whose product
	/// is now known get a formatted price and an enabled buy button, and rows without product data
	/// are left as they are.
	/// </summary>
	public void OnInAppProductsDataReceived()
	{
		InAppPurchaseManager.Instance.productsDataReceived -= this.OnInAppProductsDataReceived;
		foreach (ShopDetailPopupBehaviour.InAppDataUpdateHelper inAppDataUpdateHelper in this.inAppUpdateData)
		{
			IAPProduct product = InAppPurchaseManager.Instance.GetProduct(inAppDataUpdateHelper.productId);
			if (product != null)
			{
				inAppDataUpdateHelper.priceText.Text = InAppPurchaseManager.FormatPrice(product, inAppDataUpdateHelper.defaultPrice);
				inAppDataUpdateHelper.buyButton.controlIsEnabled = true;
			}
		}
	}

	/// <summary>
	/// Handles a buy button press, reading the entry from the button's Data. It branches on item
	/// type: building, currency (refill, gem pack or mobile payment) or shield.
	/// </summary>
	private void BuyCallback(object obj)
	{
		UIButton uibutton = obj as UIButton;
		ShopStats shopStats = uibutton.Data as ShopStats;
		if (shopStats.GetType() == ShopStats.ItemType.Building)
		{
			BuildingStats buildingStats = WorldStats.GetInstance().GetBuildingStats(shopStats.GetItemID(), 1);
			// Repeats the lock check from the list, so a locked row opens an explanation instead
			// of a purchase. The message depends on bunker type, townhall level 14, and whether
			// the level 14 max is already reached.
			if (GameManager.GetPlayerData().GetBuildingQuantity(buildingStats.GetType()) >= WorldStats.GetInstance().GetBuildingMaxQuantityAtTownhallLevel(buildingStats.GetType(), GameManager.GetPlayerData().GetRequiredBuildingLevel(buildingStats.GetType())))
			{
				string message;
				if (buildingStats.GetType() == BuildingStats.TYPE_BUNKER)
				{
					message = "{shopdetail_msg_upgrade_guildhouse}";
				}
				else if (GameManager.GetPlayerData().GetTownhallLevel() == 14)
				{
					message = "{shopdetail_msg_cant_buy}";
				}
				else if (GameManager.GetPlayerData().GetBuildingQuantity(buildingStats.GetType()) >= WorldStats.GetInstance().GetBuildingMaxQuantityAtTownhallLevel(buildingStats.GetType(), 14))
				{
					message = "{shopdetail_msg_cant_buy}";
				}
				else
				{
					message = "{shopdetail_msg_upgrade_townhall}";
				}
				MessagePopupBehaviour.DisplayMessageAndDismiss("{shopdetail_locked}", message, "{OK}", LayerMask.NameToLayer("Message"), false, false, null);
			}
			else if (buildingStats.GetType() == BuildingStats.TYPE_NECTAR_FACTORY && GameManager.GetPlayerData().GetBuildingQuantity(BuildingStats.TYPE_NECTAR_CONTAINER) == 0)
			{
				MessagePopupBehaviour.DisplayMessageAndDismiss("{shopdetail_locked}", "{shopdetail_msg_build_nectar}", "{OK}", LayerMask.NameToLayer("Message"), false, false, null);
			}
			else
			{
				// This calls the base Close directly, which skips the override below, so the shop
				// menu is not brought back before placement starts.
				base.Close();
				ImportantGameObjectHolder.editMapManager.TryToBuyNewBuilding(shopStats);
			}
		}
		else if (shopStats.GetType() == ShopStats.ItemType.Currency)
		{
			if (shopStats.GetItemID() == 1 || shopStats.GetItemID() == 2 || shopStats.GetItemID() == 3)
			{
				// Same refill calculation as in the list, done again from current player data.
				// Example: share 0.5 and 6000 free gold gives 3000 gold.
				int num = (shopStats.GetItemID() != 1) ? ((shopStats.GetItemID() != 2) ? (GameManager.GetPlayerData().GetNectarCapacity() - GameManager.GetPlayerData().GetNectar()) : (GameManager.GetPlayerData().GetBeerCapacity() - GameManager.GetPlayerData().GetBeer())) : (GameManager.GetPlayerData().GetGoldCapacity() - GameManager.GetPlayerData().GetGold());
				int num2 = (int)(shopStats.GetPrice(null, false) * num);
				BuildingStats.BuildingProductionType type = (shopStats.GetItemID() != 1) ? ((shopStats.GetItemID() != 2) ? BuildingStats.BuildingProductionType.Nectar : BuildingStats.BuildingProductionType.Beer) : BuildingStats.BuildingProductionType.Gold;
				int priceForCurrencyQuantity = WorldStats.GetPriceForCurrencyQuantity(type.ToCurrency(), num2, GameManager.GetPlayerData().AbGroup, null, false);
				// Stored before either branch, because BuyCurrencyWithoutConfirm reads the entry
				// from this field.
				this.currencyStat = shopStats;
				// When the game asks for a spending confirmation, the gem balance is checked
				// first. The confirmation then shows the gem cost, refill amount and currency, and
				// Yes leads to OnBuyCurrencyConfirm.
				if (GameManager.Instance.ShouldDisplayGemSpendingConfirmation(priceForCurrencyQuantity))
				{
					if (priceForCurrencyQuantity > GameManager.GetPlayerData().GetHardCurrency())
					{
						MessagePopupBehaviour.DisplayMessageAndDismiss("{shopdetail_missing_gems}", "{shopdetail_not_enough_gems}", "{OK}", LayerMask.NameToLayer("Message"), false, false, null);
					}
					else
					{
						ShopStats.Currency currencyToBuy = (shopStats.GetItemID() != 1) ? ((shopStats.GetItemID() != 2) ? ShopStats.Currency.Nectar : ShopStats.Currency.Beer) : ShopStats.Currency.Gold;
						NewConfirmationPopupBehaviour confirmationPopup = GenericPopupBehaviour.GetPopupWithoutActivation("NewConfirmationPanel").GetComponent<NewConfirmationPopupBehaviour>();
						string topMessage = "{newconfirm_title}";
						string mainMessage = "{newconfirm_refill_text}";
						EZValueChangedDelegate onYesCallback = new EZValueChangedDelegate(this.OnBuyCurrencyConfirm);
						bool shrinkPanel = true;
						Dictionary<string, string> dictionary = new Dictionary<string, string>();
						dictionary.Add("$amount", priceForCurrencyQuantity.ToString());
						dictionary.Add("$refill", num2.ToString());
						dictionary.Add("$currency", WorldStats.GetCurrencyCharacter(currencyToBuy));
						confirmationPopup.Display(topMessage, mainMessage, onYesCallback, null, shrinkPanel, dictionary);
					}
				}
				else
				{
					this.BuyCurrencyWithoutConfirm();
				}
			}
			else if (!GameManager.GetPlayerData().IsInTutorial())
			{
				// Gem packs can't be bought during the tutorial. Item ID 0 opens the mobile
				// payments panel, and any other ID starts the BuyGems routine, stopping any one
				// already running.
				if (shopStats.GetItemID() != 0)
				{
					this.StopCoroutine("BuyGems");
					base.StartCoroutine("BuyGems", shopStats);
				}
				else
				{
					GenericPopupBehaviour.GetPopup("Mobile Payments Panel").GetComponent<MobilePaymentsPopupBehaviour>().Display();
				}
			}
			else
			{
				MessagePopupBehaviour.DisplayMessageAndDismiss("{shopdetail_not_available}", "{shopdetail_not_available_message}", "{OK}", LayerMask.NameToLayer("Message"), false, false, null);
			}
		}
		else if (shopStats.GetType() == ShopStats.ItemType.Shield)
		{
			// Stored for BuyProtectionWithoutConfirm. Purchase goes ahead only when the gem
			// balance covers the shield price.
			this.protectionStat = shopStats;
			if (GameManager.GetPlayerData().GetHardCurrency() >= shopStats.GetPrice(null, false))
			{
				this.ProcessBuyProtection(shopStats);
			}
			else
			{
				MessagePopupBehaviour.DisplayMessageAndDismiss("{shopdetail_missing_gems}", "{shopdetail_not_enough_gems}", "{OK}", LayerMask.NameToLayer("Message"), false, false, null);
			}
		}
	}

	/// <summary>
	/// Asks for confirmation when the game requires it for this gem amount; otherwise it buys
	/// straight away. Yes leads to OnBuyProtectionConfirm.
	/// </summary>
	private void ProcessBuyProtection(ShopStats stat)
	{
		int num = (int)stat.GetPrice(null, false);
		if (GameManager.Instance.ShouldDisplayGemSpendingConfirmation(num))
		{
			if (num > GameManager.GetPlayerData().GetHardCurrency())
			{
				MessagePopupBehaviour.DisplayMessageAndDismiss("{shopdetail_missing_gems}", "{shopdetail_not_enough_gems}", "{OK}", LayerMask.NameToLayer("Message"), false, false, null);
			}
			else
			{
				NewConfirmationPopupBehaviour confirmationPopup = GenericPopupBehaviour.GetPopupWithoutActivation("NewConfirmationPanel").GetComponent<NewConfirmationPopupBehaviour>();
				string topMessage = "{newconfirm_title}";
				string mainMessage = "{newconfirm_buy_text}";
				EZValueChangedDelegate onYesCallback = new EZValueChangedDelegate(this.OnBuyProtectionConfirm);
				bool shrinkPanel = true;
				Dictionary<string, string> dictionary = new Dictionary<string, string>();
				dictionary.Add("$amount", num.ToString());
				dictionary.Add("$item", stat.GetName());
				confirmationPopup.Display(topMessage, mainMessage, onYesCallback, null, shrinkPanel, dictionary);
			}
		}
		else
		{
			this.BuyProtectionWithoutConfirm();
		}
	}

	public void OnBuyCurrencyConfirm(IUIObject obj)
	{
		this.BuyCurrencyWithoutConfirm();
	}

	/// <summary>
	/// Recomputes the refill amount from current player data instead of reusing the number shown,
	/// then buys it. On success it records the purchase, refreshes the player UI and closes through
	/// the base Close, which skips the shop-menu return in the override.
	/// </summary>
	public void BuyCurrencyWithoutConfirm()
	{
		ShopStats shopStats = this.currencyStat;
		int num = (shopStats.GetItemID() != 1) ? ((shopStats.GetItemID() != 2) ? (GameManager.GetPlayerData().GetNectarCapacity() - GameManager.GetPlayerData().GetNectar()) : (GameManager.GetPlayerData().GetBeerCapacity() - GameManager.GetPlayerData().GetBeer())) : (GameManager.GetPlayerData().GetGoldCapacity() - GameManager.GetPlayerData().GetGold());
		int num2 = (int)(shopStats.GetPrice(null, false) * num);
		if (GameManager.GetPlayerData().BuyCurrency((shopStats.GetItemID() != 1) ? ((shopStats.GetItemID() != 2) ? BuildingStats.BuildingProductionType.Nectar : BuildingStats.BuildingProductionType.Beer) : BuildingStats.BuildingProductionType.Gold, num2))
		{
			GameManager.Instance.BuyItem(shopStats, num2, null);
			ImportantGameObjectHolder.editUIManager.UpdatePlayerData();
			base.Close();
		}
		else
		{
			MessagePopupBehaviour.DisplayMessageAndDismiss("{shopdetail_missing_gems}", "{shopdetail_not_enough_gems}", "{OK}", LayerMask.NameToLayer("Message"), false, false, null);
		}
	}

	public void OnBuyProtectionConfirm(IUIObject obj)
	{
		this.BuyProtectionWithoutConfirm();
	}

	/// <summary>
	/// Buys the stored shield. On success it records one unit, refreshes the UI and closes through
	/// the base Close; otherwise it shows the not-enough-gems message.
	/// </summary>
	public void BuyProtectionWithoutConfirm()
	{
		ShopStats stat = this.protectionStat;
		if (GameManager.GetPlayerData().BuyProtection(stat))
		{
			GameManager.Instance.BuyItem(stat, 1, null);
			ImportantGameObjectHolder.editUIManager.UpdatePlayerData();
			base.Close();
		}
		else
		{
			MessagePopupBehaviour.DisplayMessageAndDismiss("{shopdetail_missing_gems}", "{shopdetail_not_enough_gems}", "{OK}", LayerMask.NameToLayer("Message"), false, false, null);
		}
	}

	/// <summary>
	/// Closes without fading and opens the info panel for a new level 1 building built from the
	/// item ID in the button's Data.
	/// </summary>
	private void OnInfoButton(IUIObject obj)
	{
		this.CloseWithoutFading();
		Building building = new Building((int)obj.Data, 1, 0, 0, 0, 0, 0L, 0L, false);
		InfoPopupBehaviour infoPopup = GenericPopupBehaviour.GetPopup("Info Panel").GetComponent<InfoPopupBehaviour>();
		infoPopup.Display(building, true);
	}

	/// <summary>
	/// Stops any running BuyGems before closing. When opened from the shop, it closes without
	/// fading and brings the shop menu back instead of closing normally.
	/// </summary>
	public override void Close()
	{
		base.StopCoroutine("BuyGems");
		if (this.m_calledFromShop)
		{
			this.CloseWithoutFading();
			this.DisplayShopPopup();
		}
		else
		{
			base.Close();
		}
	}

	private void DisplayShopPopup()
	{
		ShopMenuPopupBehaviour shopMenu = GenericPopupBehaviour.GetPopup("Shop Menu Panel").GetComponent<ShopMenuPopupBehaviour>();
		shopMenu.BringBack();
	}

	/// <summary>
	/// Marks a gem purchase as running in ApplicationPauseHandler, hides this popup and shows a
	/// waiting overlay. It then starts the store purchase, whose callback either completes the
	/// transaction or clears the overlay.
	/// </summary>
	private IEnumerator BuyGems(ShopStats item)
	{
		ApplicationPauseHandler.isBuyingGems = true;
		this.CloseWithoutFading();
		MapManager.FadeBlackBackground(-1f, 0.6f, 0.2f, -1.7f, -1f, 1, true, "{Transaction_Waiting_For_Confirmation}...");
		InAppPurchaseManager.Instance.PurchaseConsumableProduct(item, delegate(bool didSucceed)
		{
			if (didSucceed)
			{
				this.TransactionCompletedSuccessfully(item);
				MapManager.FadeBlackBackground(-1f, 0.6f, 0f, -1.7f, -1f, 1, true, string.Empty);
			}
			else
			{
				MapManager.FadeBlackBackground(-1f, 0.6f, 0.2f, -1.7f, -1f, 0, false, string.Empty);
			}
		});
		return null;
	}

	private void TransactionCompletedSuccessfully(ShopStats item)
	{
		// Raising totalBuys makes the packs at positions 5 and 6 show on the next list load.
		GameManager.Instance.totalBuys++;
		bool flag = true;
		// The extra beer-and-gold note is added only when the pack's BeerAmount, set while the
		// list was built, is above 0.
		string arg = (item.BeerAmount <= 0) ? string.Empty : "\n{Resource_Beer_And_Gold_Will_Come}";
		string topMessage = "{mobilepay_congrats_title}";
		string bottomMessage = "{mobilepay_congrats_message}" + arg;
		string okString = "{mobilepay_congrats_button}";
		int layer = this.selectableList.gameObject.layer;
		bool shouldAutoClose = flag;
		bool shrinkPanel = flag;
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		// "$amount" is filled with the pack's item ID.
		dictionary.Add("$amount", item.GetItemID().ToString());
		MessagePopupBehaviour.DisplayMessageAndDismiss(topMessage, bottomMessage, okString, layer, shouldAutoClose, shrinkPanel, dictionary);
		GameManager.Instance.FinalizeSuccessfulGemTransaction(item);
	}
}
