// Stand-in for the game's server: spending and earning gems (buy, acc, agt, cim, sim, bhe, btr,
// rgq, bcp, irt, ret, arm, ala), purchase checks (iapac, iapc, iapkc: a store's signed receipt,
// unpaid without one), logs (nlm, clm, cblm, cir: an instant recruitment offered and declined; uim
// an item used and tup a town hall upgrade, whose village is not kept: the game sends them beside
// its ordered saves, an artifact's use and the upgrade with the village from before the change,
// which would undo the save that follows when it comes in after it),
// events and offers (sed, sld, spo, cso), promo codes (rcm) and the defence score table (gdss).
// A shield's price is the shop's own (Stats/ShopStats.txt); the other prices are taken from the
// requests. Each is checked against the server's gem count.
// Events, sales and promo codes are plain files under <data> an operator may fill: events.txt and
// sale.txt (the texts EventData.SpecialEventDataFromString and SaleData read, empty = none) and
// promocodes.txt (a line "code giftType" each; a code works once per player).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace GameServer
{
	public partial class Server
	{
		private void RegisterShop()
		{
			On("buy acc bhe btr rgq bcp irt", Buy);
			On("agt", AccelerateGemTree);
			On("cim", Craft);
			On("sim ala", KeepVillage);
			On("ret", RegainTroops);
			On("arm", AchievementReward);
			On("iapac iapc iapkc", Purchase);
			On("nlm clm cblm cir uim tup", KeepLog);
			On("sed sld spo cso", Offers);
			On("rcm", RedeemCode);
			On("gdss", DefenceScoreTable);
		}

		private string Buy(Call call)
		{
			Spend(call.Account, call.Method == "buy" ? ShopPrice(call) : call.Int("price"));
			if (call.Method == "buy" && call.Param("builderToken") != null)
			{
				call.Account.Set("builderToken", call.Int("builderToken"));
				Store.Save("accounts", call.Account);
			}
			if (call.Method == "bcp")
			{
				AddTokens(call.Account, "superCraftingTokens", call.Int("amount"));
			}
			SaveVillage(call);
			return "1";
		}

		/// <summary>
		/// The gems of a shop item bought (buy): a shield's are its price in the shop's table, less the
		/// running protection discount of events.txt, as the game prices it (ShopStats.GetPrice); the
		/// others' go by their amount and the player (a refill's, an army template's) and come from the request.
		/// </summary>
		private int ShopPrice(Call call)
		{
			string table = ResourceFile(Path.Combine("Stats", "ShopStats.txt"));
			// Name, ShopId, ItemType (2: shield), Category, ImageId, ItemId, Currency, Price
			string[] item = table == null ? null : File.ReadAllLines(table).Select(l => l.Split('\t')).FirstOrDefault(l => l.Length > 7 && l[1] == call.Param("shopId"));
			if (item == null || item[2] != "2")
			{
				return call.Int("price");
			}
			EventData discount = (EventData.SpecialEventDataFromString(DataFile("events.txt")) ?? new EventData[0]).LastOrDefault(e => e.IsDiscountEvent());
			bool running = discount != null && discount.type == EventData.Type.Discount_Protection && discount.endTimestamp > DateTime.UtcNow;
			return (int)((running ? 1f - discount.lootMultiplier : 1f) * float.Parse(item[7], CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Pays for the gem tree's time and gives its gems at once: a number between the two sent.
		/// </summary>
		private string AccelerateGemTree(Call call)
		{
			Spend(call.Account, call.Int("price"));
			int min = Math.Max(0, call.Int("collectedGemsMin"));
			int gems = random.Next(min, Math.Max(min, call.Int("collectedGemsMax")) + 1);
			Earn(call.Account, gems);
			SaveVillage(call);
			return "1" + gems;
		}

		/// <summary>
		/// Crafting: pays the gem price and answers a random hash, which the game turns into the
		/// item or artifact (Item.generateFromHash / Artifact.GenerateFromHash). A master craft sent
		/// without a price took a token, as Player.CraftItem and CraftArtifact take it: a super
		/// token first, then a master one, for a hero item; a master one for an artifact.
		/// </summary>
		private string Craft(Call call)
		{
			Spend(call.Account, call.Int("gprice"));
			if (call.Int("gprice") == 0 && call.Int("ctype") == (int)SOLNOZO.Model.Craft.CraftingType.MasterHeroItem)
			{
				AddTokens(call.Account, call.Account.GetInt("superCraftingTokens") > 0 ? "superCraftingTokens" : "masterCraftingTokens", -1);
			}
			else if (call.Int("gprice") == 0 && call.Int("ctype") == (int)SOLNOZO.Model.Craft.CraftingType.MasterArtifact)
			{
				AddTokens(call.Account, "masterArtifactCraftingTokens", -1);
			}
			SaveVillage(call);
			byte[] hash = new byte[16];
			random.NextBytes(hash);
			return "1" + Convert.ToHexString(hash);
		}

		private string KeepVillage(Call call)
		{
			SaveVillage(call);
			return "1";
		}

		/// <summary>
		/// Takes the troops a finished battle offered back (RegainRoll), once.
		/// </summary>
		private string RegainTroops(Call call)
		{
			if (call.Account.GetInt("regainOffered") <= 0)
			{
				throw new ErrorReply(Message, "Nothing to regain");
			}
			call.Account.Set("regainOffered", 0);
			Store.Save("accounts", call.Account);
			return "1";
		}

		/// <summary>
		/// The gems of an achievement level, once per achievement and level.
		/// </summary>
		private string AchievementReward(Call call)
		{
			string key = "achievement." + call.Int("achId") + "." + call.Int("achLevel");
			if (call.Account.GetInt(key) == 1)
			{
				throw new ErrorReply(Message, "Reward already taken");
			}
			call.Account.Set(key, 1);
			Earn(call.Account, call.Int("reward"));
			SaveVillage(call);
			return "1";
		}

		/// <summary>
		/// A purchase counts only with a receipt of the store: its data signed with the store's key
		/// (RSA, SHA-1), whose public half is settings.txt's billingKey (base64; none by default, so
		/// nothing is ever paid), and a purchase token not taken before. Then its gems (quantity) are
		/// the player's: "1#1#gems"; else "1#0". Each attempt is kept in the log.
		/// </summary>
		private string Purchase(Call call)
		{
			string token = Receipt(call.Param("data"), call.Param("signature"));
			bool paid = token != null && !Store.ReadList("receipts", 0).Contains(token);
			Store.AppendLine("purchases", call.Account.Id, DateTime.UtcNow.ToString("o") + " " + call.Method + " price=" + call.Param("price")
				+ " currency=" + call.Param("currency") + " quantity=" + call.Param("quantity") + (paid ? " paid" : " unpaid"));
			if (paid)
			{
				Store.AppendLine("receipts", 0, token);
				Earn(call.Account, call.Int("quantity"));
			}
			return paid ? "1#1#" + call.Int("quantity") : "1#0";
		}

		/// <summary>
		/// The purchase token of a receipt whose signature the store's key verifies, else null.
		/// </summary>
		private string Receipt(string data, string signature)
		{
			string key = Store.Setting("billingKey", string.Empty);
			if (key.Length == 0 || string.IsNullOrEmpty(data) || string.IsNullOrEmpty(signature))
			{
				return null;
			}
			try
			{
				using (RSA rsa = RSA.Create())
				{
					rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(key), out _);
					if (!rsa.VerifyData(Encoding.UTF8.GetBytes(data), Convert.FromBase64String(signature), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1))
					{
						return null;
					}
				}
				return JsonDocument.Parse(data).RootElement.GetProperty("purchaseToken").GetString();
			}
			catch (Exception e) when (e is FormatException || e is CryptographicException || e is JsonException || e is KeyNotFoundException)
			{
				return null;
			}
		}

		private string KeepLog(Call call)
		{
			string line = call.Method + " " + string.Join(" ", call.Query.Where(p => p.Key != "sid" && p.Key != "m").Select(p => p.Key + "=" + p.Value));
			Store.AppendLine("logs", call.Account.Id, DateTime.UtcNow.ToString("o") + " " + line);
			return "1";
		}

		private string DataFile(string name)
		{
			string file = Path.Combine(Store.Root, name);
			return File.Exists(file) ? File.ReadAllText(file).Trim() : string.Empty;
		}

		/// <summary>
		/// sed and sld: the operator's events.txt (a crafting pack only for a player with a hero) and sale.txt; spo: no special offer unless
		/// offer.txt holds one; cso: the closed offer is remembered.
		/// </summary>
		private string Offers(Call call)
		{
			switch (call.Method)
			{
				case "sed":
					// a crafting pack is priced by the best hero's level (EventData.GetPackPrice): it goes only to a player
					// with a hero, who has one from the first hero throne on (Player.AddHeroToNewThrone)
					bool hero = (Village(call.Account.Id) ?? string.Empty).Split('|').Any(f => f.StartsWith((int)SOLNOZO.Model.Building.BUILDING_TYPE.VALHALLA + "*"));
					return "1" + string.Join("#", DataFile("events.txt").Split('#').Where(e => hero || e.Split('^').ElementAtOrDefault(2) != ((int)EventData.Type.Discount_Item_Craft_Pack).ToString()));
				case "sld":
					return "1" + DataFile("sale.txt");
				case "spo":
					string offer = DataFile("offer.txt");
					if (offer.Length == 0)
					{
						throw new ErrorReply(NoData, "No special offer");
					}
					return "1" + offer;
				default:
					call.Account.Set("closedOffer." + call.Int("offerId"), 1);
					Store.Save("accounts", call.Account);
					return "1";
			}
		}

		/// <summary>
		/// "1code#giftType" for a code of promocodes.txt not yet used by the player, else
		/// "1code#-1" (wrong code).
		/// </summary>
		private string RedeemCode(Call call)
		{
			string code = Clean(call.Param("code"));
			string[] line = DataFile("promocodes.txt").Split('\n').Select(l => l.Trim().Split(' ')).FirstOrDefault(l => l.Length == 2 && l[0] == code);
			if (code.Length == 0 || line == null || call.Account.GetInt("code." + code) == 1)
			{
				return "1" + code + "#-1";
			}
			call.Account.Set("code." + code, 1);
			Store.Save("accounts", call.Account);
			return "1" + code + "#" + line[1];
		}

		/// <summary>
		/// The defence score table (DefScoreMMStats) from Resources/Stats/DefScoreMMStats.txt.
		/// </summary>
		private string DefenceScoreTable(Call call)
		{
			string file = ResourceFile(Path.Combine("Stats", "DefScoreMMStats.txt"));
			if (file == null)
			{
				throw new ErrorReply(NoData, "No defence score table");
			}
			return "1" + File.ReadAllText(file);
		}
	}
}
