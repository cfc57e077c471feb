/*
 * The game's side of in-app purchases. It gathers the store product ids the shop and the special
 * offers need (a shop item paid with money is "shop_item_<shopId>", a special offer option is
 * "special_offer_<price>" with the price's point turned into an underscore), asks the store for their
 * data and keeps the products the store answers with, formats their prices, and buys one. The store
 * is Google Play's billing; a purchase it answers with a receipt counts only once the server has
 * checked the receipt (InAppPurchaseRequest, iapac). While a special offer is
 * being bought, its offer, option and guildmate bonus are kept for the purchase confirmation
 * (GetSpecialOfferId and the like answer -1 for any other product).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SOLNOZO.Model;

public class InAppPurchaseManager
{
	private const string SHOP_ITEM_PRODUCT_PREFIX = "shop_item_";
	private const string SPECIAL_OFFER_PRODUCT_PREFIX = "special_offer_";

	private class SpecialOfferPurchase
	{
		public string productId;
		public int offerId;
		public int optionId;
		public int guildBonusClaimed;
	}

	private static InAppPurchaseManager instance;
	private static SpecialOfferPurchase s_specialOfferPurchase;

	private List<string> m_productIds = new List<string>();
	private Dictionary<string, IAPProduct> m_products = new Dictionary<string, IAPProduct>();
	private bool m_productsRequestInProgress;

	/// <summary>
	/// Called when an answer to RequestProductData has come from the store.
	/// </summary>
	public event Action productsDataReceived;

	public static InAppPurchaseManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new InAppPurchaseManager();
			}
			return instance;
		}
	}

	private InAppPurchaseManager()
	{
	}

	/// <summary>
	/// The currency of the store's prices; empty until the store has sent a product.
	/// </summary>
	public string CurrencyCode
	{
		get
		{
			foreach (IAPProduct product in m_products.Values)
			{
				return product.CurrencyCode;
			}
			return string.Empty;
		}
	}

	public int ProductsCount
	{
		get { return m_products.Count; }
	}

	public bool IsProductsRequestInProgress()
	{
		return m_productsRequestInProgress;
	}

	public void AddProductID(string productId)
	{
		if (!string.IsNullOrEmpty(productId) && !m_productIds.Contains(productId))
		{
			m_productIds.Add(productId);
		}
	}

	public void AddShopID(int shopId)
	{
		AddProductID(InAppProductId(shopId));
	}

	/// <summary>
	/// Asks the store for the shop's money-priced items: the currencies' and the special ones (the
	/// account-age offers', whose popup shows its price as soon as it opens).
	/// </summary>
	public void RequestStandardProducts()
	{
		foreach (ShopStats.Category category in new[] { ShopStats.Category.Currencies, ShopStats.Category.Special })
		{
			foreach (ShopStats shopStats in WorldStats.GetInstance().GetShopStatsForCategory(category))
			{
				if (IsInAppProduct(shopStats))
				{
					AddShopID(shopStats.GetShopId());
				}
			}
		}
		RequestProductData();
	}

	/// <summary>
	/// Asks the store for the data of the gathered product ids.
	/// </summary>
	public void RequestProductData()
	{
		if (m_productsRequestInProgress)
		{
			return;
		}
		m_productsRequestInProgress = true;
		List<IAPProduct> products = new List<IAPProduct>();
		foreach (KeyValuePair<string, string> product in GooglePlay.Billing.QueryProducts(m_productIds))
		{
			products.Add(new IAPProduct(product.Key, string.Empty, product.Value));
		}
		OnProductsReceived(products);
	}

	private void OnProductsReceived(List<IAPProduct> products)
	{
		foreach (IAPProduct product in products)
		{
			m_products[product.ProductId] = product;
		}
		m_productsRequestInProgress = false;
		if (productsDataReceived != null)
		{
			productsDataReceived();
		}
	}

	public IAPProduct GetProduct(string productId)
	{
		IAPProduct product;
		if (productId != null && m_products.TryGetValue(productId, out product))
		{
			return product;
		}
		return null;
	}

	public IAPProduct GetProduct(int shopId)
	{
		return GetProduct(InAppProductId(shopId));
	}

	/// <summary>
	/// Buys a shop item with money (its gems); the callback is told whether the purchase went through.
	/// </summary>
	public void PurchaseConsumableProduct(ShopStats item, Action<bool> callback)
	{
		Purchase(InAppProductId(item.GetShopId()), item.GetPrice().ToString("0.00", CultureInfo.InvariantCulture), item.GetItemID(), callback);
	}

	/// <summary>
	/// Buys one option of a special offer, keeping the offer details for the confirmation while
	/// the purchase runs.
	/// </summary>
	public void PurchaseSpecialOffer(SpecialOffer offer, int optionId, bool guildBonusClaimed, Action<bool> callback)
	{
		SpecialOfferPurchase purchase = new SpecialOfferPurchase();
		purchase.productId = SpecialOfferIDFromPrice(offer.Options[optionId].Price);
		purchase.offerId = offer.Id;
		purchase.optionId = optionId;
		purchase.guildBonusClaimed = guildBonusClaimed ? 1 : 0;
		s_specialOfferPurchase = purchase;
		Purchase(purchase.productId, offer.Options[optionId].Price, offer.Options[optionId].OfferedGems, delegate(bool didSucceed)
		{
			s_specialOfferPurchase = null;
			if (callback != null)
			{
				callback(didSucceed);
			}
		});
	}

	/// <summary>
	/// Buys the product in the store; the store's receipt is sent to the server, whose check decides
	/// whether the purchase went through.
	/// </summary>
	private void Purchase(string productId, string price, int hcQuantity, Action<bool> callback)
	{
		GooglePlay.Billing.Purchase(productId, delegate(string purchaseData, string signature)
		{
			InAppPurchaseRequest request = InAppPurchaseRequest.VerifyTransaction(GameManager.GetPlayerData().id, price, CurrencyCode,
				new GoogleTransaction(purchaseData, signature), hcQuantity, false);
			GameManager.Instance.GetNetworkManager().VerifyInAppPurchase(request, delegate(InAppPurchaseRequest req)
			{
				if (callback != null)
				{
					callback(req.Result == Request.ResultType.Success && req.transactionSuccessfull);
				}
			});
		}, delegate(string reason)
		{
			if (callback != null)
			{
				callback(false);
			}
		});
	}

	public static string FormatPrice(IAPProduct product, float price)
	{
		if (!string.IsNullOrEmpty(product.FormattedPrice))
		{
			return product.FormattedPrice;
		}
		return (price.ToString("0.00", CultureInfo.InvariantCulture) + " " + product.CurrencyCode).Trim();
	}

	public string FormatPriceAndroid(string productId, float price)
	{
		IAPProduct product = GetProduct(productId);
		if (product != null)
		{
			return FormatPrice(product, price);
		}
		return (price.ToString("0.00", CultureInfo.InvariantCulture) + " " + CurrencyCode).Trim();
	}

	public static bool IsInAppProduct(ShopStats shopStats)
	{
		return shopStats != null && shopStats.GetPriceCurrency() == ShopStats.Currency.Money;
	}

	/// <summary>
	/// The store product id of a shop item, or null when the item is not paid with money.
	/// </summary>
	public static string InAppProductId(int shopId)
	{
		ShopStats shopStats = WorldStats.GetInstance().GetShopStatsByShopId(shopId);
		return IsInAppProduct(shopStats) ? SHOP_ITEM_PRODUCT_PREFIX + shopId : null;
	}

	public static string SpecialOfferIDFromPrice(string price)
	{
		if (string.IsNullOrEmpty(price))
		{
			return null;
		}
		return SPECIAL_OFFER_PRODUCT_PREFIX + price.Trim().Replace('.', '_').Replace(',', '_');
	}

	public static int GetSpecialOfferId(string productId)
	{
		return IsSpecialOfferPurchase(productId) ? s_specialOfferPurchase.offerId : -1;
	}

	public static int GetSpecialOfferOptionId(string productId)
	{
		return IsSpecialOfferPurchase(productId) ? s_specialOfferPurchase.optionId : -1;
	}

	public static int GetSpecialOfferGuildBonusClaimed(string productId)
	{
		return IsSpecialOfferPurchase(productId) ? s_specialOfferPurchase.guildBonusClaimed : -1;
	}

	private static bool IsSpecialOfferPurchase(string productId)
	{
		return s_specialOfferPurchase != null && productId == s_specialOfferPurchase.productId;
	}
}
