// Stand-in for the Google Play billing plugin: the store the game's InAppPurchaseManager asks for
// its products and buys from. It lists every product asked for, in its currency (none unless a test
// sets one) at the game's own prices, and takes no money: a purchase ends unpaid. Only code among
// the tests may open it (SigningKey): then it answers a purchase with its receipt, the purchase data
// (JSON: orderId, productId, purchaseToken) and the data's signature (RSA, PKCS#1 v1.5 over SHA-1,
// base64) made with that key, which the game's server checks.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

[assembly: InternalsVisibleTo("Game.Tests")]

namespace GooglePlay
{
	public static class Billing
	{
		/// <summary>The key the store signs its receipts with; none (nothing is paid) unless a test sets it.</summary>
		internal static RSA SigningKey;

		/// <summary>The currency of the store's prices.</summary>
		internal static string Currency = string.Empty;

		static int s_orders;

		/// <summary>The store's products among the ids asked for, each with its currency.</summary>
		public static List<KeyValuePair<string, string>> QueryProducts(IEnumerable<string> productIds)
		{
			var products = new List<KeyValuePair<string, string>>();
			foreach (string id in productIds)
				products.Add(new KeyValuePair<string, string>(id, Currency));
			return products;
		}

		/// <summary>Buys the product: purchased gets the receipt (its data and signature), failed the reason.</summary>
		public static void Purchase(string productId, Action<string, string> purchased, Action<string> failed)
		{
			RSA key = SigningKey;
			if (key == null || string.IsNullOrEmpty(productId))
			{
				failed("unpaid");
				return;
			}
			string data = "{\"orderId\":\"GPA." + (++s_orders) + "\",\"productId\":\"" + productId + "\",\"purchaseToken\":\"" + Guid.NewGuid().ToString("N") + "\"}";
			purchased(data, Convert.ToBase64String(key.SignData(Encoding.UTF8.GetBytes(data), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1)));
		}
	}
}
