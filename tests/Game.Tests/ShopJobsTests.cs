using System;
using System.IO;
using System.Linq;
using GamePlayer;
using SOLNOZO.Model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The shop's jobs (with the village's new buildings and top-bar shortcuts), from the program's start against the game-server stand-in.</summary>
	public class ShopJobsTests : GameRun
	{
		readonly GameServer.Server m_server;

		public ShopJobsTests()
		{
			m_server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), UnityEngine.Resources.Root);
		}

		/// <summary>A later login: the game restarts and enters the village the server gives back.</summary>
		static Player LogInAgain()
		{
			GameManager.RestartGame();
			return WaitForRestartIntoVillage();
		}

		static T Shown<T>() where T : UnityEngine.Object
		{
			return UnityEngine.Object.FindObjectOfType<T>();
		}

		/// <summary>The names of the buy buttons the shop's list shows.</summary>
		static string[] Items(ShopDetailPopupBehaviour shop)
		{
			return System.Linq.Enumerable.Range(0, shop.selectableList.Count)
				.Select(i => ((Component)shop.selectableList.GetItem(i)).transform.GetComponentsInChildren<UIButton>().First().name).ToArray();
		}

		/// <summary>A tap on the map at the middle of the ground of that width at the point.</summary>
		static void TapMap(int x, int y, int width)
		{
			Vector3 point = Camera.main.WorldToScreenPoint(WorldStats.MapToScreen(x + width / 2, y + width / 2, 1)
				+ ImportantGameObjectHolder.editMapManager.transform.localPosition);
			GameStart.Perform(FormattableString.Invariant($"click {point.x} {point.y}"));
		}

		/// <summary>What the game logs while the line is performed.</summary>
		internal static string Logged(string line)
		{
			TextWriter output = Console.Out;
			var log = new StringWriter();
			Console.SetOut(log);
			try
			{
				GameStart.Perform(line);
			}
			finally
			{
				Console.SetOut(output);
			}
			return log.ToString();
		}

		/// <summary>The server's small text of that folder under static/ (its Android file).</summary>
		void ServerText(string folder, string text)
		{
			string file = Path.Combine(m_dir, "server", "static", folder, folder + "_android.txt");
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, text);
		}

		/// <summary>A private serialized field of a component.</summary>
		static T Serialized<T>(Component component, string field)
		{
			return (T)component.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(component);
		}

		static int Breweries(Player player)
		{
			return player.GetBuildingQuantityOfBuildedBuildingsFromCache((int)Building.BUILDING_TYPE.RESOURCE_2, false);
		}

		/// <summary>
		/// The build button opens the shop's menu; its first option the list of resource
		/// buildings, each with its price and how many stand of how many allowed. The brewery's buy
		/// button closes the shop and puts a new brewery on the map in buy mode; a tap on free ground
		/// moves it there and the accept button builds it: its gold is paid, a builder starts on it,
		/// the autosave stores it and a later login gets it back.
		/// </summary>
		[Fact]
		public void ShopBuildsANewBreweryWhichALaterLoginGetsBack()
		{
			using (m_server)
			{
				Player player = EnterVillage(m_server);
				ShopMenuPopupBehaviour menu = Shown<ShopMenuPopupBehaviour>();
				ShopDetailPopupBehaviour shop = Shown<ShopDetailPopupBehaviour>();
				GameStart.Perform("tap BuildButton");
				Assert.True(menu.isVisible, "no shop");
				GameStart.Perform("tap option1");
				Assert.True(shop.isVisible && !menu.isVisible, "no list of resource buildings");
				Assert.Equal("{Shop_Option1}", shop.title.Text);
				Assert.Equal(new[] { "ResourcesShop0", "ResourcesShop1", "ResourcesShop2", "ResourcesShop3", "ResourcesShop4", "ResourcesShop5", "ResourcesShop6", "ResourcesShop7" }, Items(shop));
				Transform brewery = ((Component)shop.selectableList.GetItem(1)).transform;
				int breweries = Breweries(player), gold = player.GetGold(), builders = player.GetBuildersAvailable();
				int cost = (int)WorldStats.GetInstance().GetBuildingStats((int)Building.BUILDING_TYPE.RESOURCE_2, 1).GetBuildCost();
				Assert.Equal("[#FFFFFFFF]" + cost + "[#FFFFFFFF] " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Gold), brewery.Find("ResourcesShop1/Price").GetComponent<SpriteText>().Text);
				Assert.StartsWith(breweries + "/", brewery.Find("Quantity").GetComponent<SpriteText>().Text);

				GameStart.Perform("tap ResourcesShop1");
				BuildingEditBehaviour added = ImportantGameObjectHolder.editMapManager.GetSelectedBuilding();
				Assert.True(ImportantGameObjectHolder.editUIManager.IsBuyMode() && !shop.isVisible && !menu.isVisible, "not in buy mode");
				Assert.Equal((int)Building.BUILDING_TYPE.RESOURCE_2, added.GetBuildingData().GetType());
				TapMap(27, 27, 3);
				Assert.True(Run(() => added.GetBuildingData().GetMapPosition().X == 27 && added.GetBuildingData().GetMapPosition().Y == 27, 5), "the brewery was not moved");
				GameStart.Perform("tap AcceptBuyButton");
				Assert.False(ImportantGameObjectHolder.editUIManager.IsBuyMode());
				Assert.Equal(breweries + 1, Breweries(player));
				Assert.Equal(Building.BuildingState.Building, added.GetBuildingData().GetState());
				Assert.Equal(gold - cost, player.GetGold());
				Assert.Equal(builders - 1, player.GetBuildersAvailable());
				Assert.True(Run(() => Breweries(Player.FromStringV01(m_server.Village(player.id), false)) == breweries + 1, 60), "the new brewery was not saved");
				Player later = LogInAgain();
				Assert.Equal(breweries + 1, Breweries(later));
				Assert.Equal(gold - cost, later.GetGold());
			}
		}

		/// <summary>A new player enters the village; its gems on the server stand-in are set and the game logs in again.</summary>
		Player WithGems(int gems)
		{
			return WithGems(EnterVillage(m_server).id, gems);
		}

		Player WithGems(int id, int gems)
		{
			GameServer.Record account = m_server.Store.Get("accounts", id);
			account.Set("gems", gems);
			m_server.Store.Save("accounts", account);
			return LogInAgain();
		}

		int ServerGems(int id)
		{
			return m_server.Store.Get("accounts", id).GetInt("gems");
		}

		/// <summary>
		/// The top bar's protection button shows the shop's shields; the first one's buy
		/// button pays its gems (buy), which the server takes, and protects the village for a day;
		/// the shop closes. The two-day shield's gems (which the game sends as 0) are taken by the
		/// server at the shop's price, and a later login gets the gems and the protection back.
		/// </summary>
		[Fact]
		public void ShieldBoughtWithGemsProtectsTheVillage()
		{
			using (m_server)
			{
				Player player = WithGems(100);
				int id = player.id;
				ShopDetailPopupBehaviour shop = Shown<ShopDetailPopupBehaviour>();
				GameStart.Perform("tap ProtectionBar/AddCurrencyButton");
				Assert.True(shop.isVisible, "no shop");
				Assert.Equal("{Shop_Option5}", shop.title.Text);
				Assert.Equal(new[] { "ShieldsShop0", "ShieldsShop1" }, Items(shop));
				Assert.Equal("10 " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Gems), ((Component)shop.selectableList.GetItem(0)).transform.Find("Price").GetComponent<SpriteText>().Text);

				GameStart.Perform("tap ShieldsShop0");
				Assert.False(shop.isVisible, "the shop stayed");
				Assert.Equal(90, player.GetHardCurrency());
				long day = 24 * 3600 * 1000L, left = player.GetProtectionExpirationInMilliseconds() - GameManager.GetTimeNowInMiliseconds();
				Assert.InRange(left, day - 60000, day);
				Assert.True(Run(() => ServerGems(id) == 90, 10), "the server did not take the gems");
				GameStart.Perform("tap ProtectionBar/AddCurrencyButton");
				GameStart.Perform("tap ShieldsShop1");
				Assert.True(Run(() => ServerGems(id) == 70, 10), "the server did not take the two-day shield's gems");
				Player later = LogInAgain();
				Assert.Equal(70, later.GetHardCurrency());
				Assert.InRange(later.GetProtectionExpirationInMilliseconds() - GameManager.GetTimeNowInMiliseconds(), 3 * day - 120000, 3 * day);
			}
		}

		/// <summary>With fewer gems than the shield costs, its buy button says so and nothing is bought.</summary>
		[Fact]
		public void ShieldIsNotBoughtWithoutTheGems()
		{
			using (m_server)
			{
				Player player = WithGems(5);
				int id = player.id;
				long protection = player.GetProtectionExpirationInMilliseconds();
				GameStart.Perform("tap ProtectionBar/AddCurrencyButton");
				GameStart.Perform("tap ShieldsShop0");
				MessagePopupBehaviour message = Shown<MessagePopupBehaviour>();
				Assert.True(message.isVisible && message.title.Text == "{shopdetail_missing_gems}", "no message");
				Assert.Equal(5, player.GetHardCurrency());
				Assert.Equal(protection, player.GetProtectionExpirationInMilliseconds());
				Run(() => false, 1);
				Assert.Equal(5, ServerGems(id));
			}
		}

		/// <summary>
		/// Each of the top bar's add buttons shows its shop list: the gems, gold, beer and
		/// nectar buttons the currencies, with the gem packs the store (the billing stand-in) lists at
		/// the shop's own prices, the builder button the resource buildings. The store takes no money:
		/// a gem pack bought ends unpaid, with no gems and nothing sent to the server.
		/// </summary>
		[Fact]
		public void TopBarButtonsShowTheirShopLists()
		{
			using (m_server)
			{
				Player player = EnterVillage(m_server);
				int gems = player.GetHardCurrency();
				ShopDetailPopupBehaviour shop = Shown<ShopDetailPopupBehaviour>();
				foreach (var (button, title) in new[] { ("Gems", 4), ("Gold", 4), ("Beer", 4), ("Nectar", 4), ("CenteredResourcesPanel/WorkerBar", 1) })
				{
					GameStart.Perform("tap " + (button.Contains("/") ? button : button + "ProgressBar") + "/AddCurrencyButton");
					Assert.True(shop.isVisible, button + " shows no shop");
					Assert.Equal("{Shop_Option" + title + "}", shop.title.Text);
					Assert.Contains(title == 4 ? "CurrenciesShop1" : "ResourcesShop4", Items(shop));
					shop.Close();
					Assert.True(Run(() => !shop.isVisible, 5), "the shop stayed");
				}
				GameStart.Perform("tap GemsProgressBar/AddCurrencyButton");
				Assert.Equal("0.99", ((Component)shop.selectableList.GetItem(0)).transform.Find("Price").GetComponent<SpriteText>().Text);
				GameStart.Perform("tap CurrenciesShop1");
				Run(() => false, 1);
				Assert.False(shop.isVisible, "the shop stayed");
				Assert.Equal(gems, player.GetHardCurrency());
				Assert.Equal(gems, ServerGems(player.id));
				Assert.Empty(m_server.Store.ReadList("purchases", player.id));
			}
		}

		/// <summary>
		/// The top bar's gold button shows the currencies; the gold refill's buy button fills the
		/// gold stores for the gems its label gives, which the server takes (buy); the top bar shows
		/// the new gold and a later login gets the gold and the gems back.
		/// </summary>
		[Fact]
		public void GoldBoughtWithGemsFillsTheStores()
		{
			using (m_server)
			{
				Player player = WithGems(100);
				int id = player.id;
				ShopDetailPopupBehaviour shop = Shown<ShopDetailPopupBehaviour>();
				int gold = player.GetGold(), missing = player.GetGoldCapacity() - gold;
				int price = WorldStats.GetPriceForCurrencyQuantity(ShopStats.Currency.Gold, missing, player.AbGroup);
				Assert.InRange(price, 1, 99);
				GameStart.Perform("tap GoldProgressBar/AddCurrencyButton");
				Assert.Contains("CurrenciesShop5", Items(shop));
				GameStart.Perform("tap CurrenciesShop5");
				Assert.False(shop.isVisible, "the shop stayed");
				Assert.Equal(gold + missing, player.GetGold());
				Assert.Equal(100 - price, player.GetHardCurrency());
				Assert.True(Run(() => ServerGems(id) == 100 - price, 10), "the server did not take the gems");
				Assert.True(Run(() => ImportantGameObjectHolder.editUIManager.GoldProgressBar.Text.Replace(" ", "") == player.GetGold().ToString(), 10), "the top bar does not show the gold");
				Player later = LogInAgain();
				Assert.Equal(gold + missing, later.GetGold());
				Assert.Equal(100 - price, later.GetHardCurrency());
			}
		}

		/// <summary>
		/// The shop's extra option takes its text and link from the server's shop-extra file
		/// (static/shopextra), downloaded when the village opens; its tap closes the shop and opens
		/// the link.
		/// </summary>
		[Fact]
		public void ShopExtraOptionOpensTheServersLink()
		{
			using (m_server)
			{
				ServerText("shopextra", "https://example.com/extra^-1^More to build");
				EnterVillage(m_server);
				ShopMenuPopupBehaviour menu = Shown<ShopMenuPopupBehaviour>();
				Assert.True(Run(() => WorldStats.GetInstance().ShopExtraStatsInst?.Link == "https://example.com/extra", 10), "no shop extra");
				GameStart.Perform("tap BuildButton");
				Assert.True(menu.option6.controlIsEnabled);
				Assert.Equal("More to build", menu.option6.Text);
				string log = Logged("tap option6");
				Assert.False(menu.isVisible, "the shop stayed");
				Assert.Contains("OpenURL: https://example.com/extra", log);
			}
		}

		/// <summary>
		/// A player of the group that confirms gem spending gets the confirmation before the
		/// shield is paid; its "don't show again" box and OK button buy it and log the choice (cblm);
		/// the next shield is then bought at once.
		/// </summary>
		[Fact]
		public void GemSpendingIsConfirmedUntilTheBoxIsTicked()
		{
			using (m_server)
			{
				int id = EnterVillage(m_server).id;
				GameServer.Record account = m_server.Store.Get("accounts", id);
				account.Set("abGroup", (int)AbTest.Group.GemsConfirmationGroupA);
				m_server.Store.Save("accounts", account);
				Player player = WithGems(id, 100);
				NewConfirmationPopupBehaviour confirmation = Shown<NewConfirmationPopupBehaviour>();
				GameStart.Perform("tap ProtectionBar/AddCurrencyButton");
				GameStart.Perform("tap ShieldsShop0");
				Assert.True(confirmation.isVisible, "no confirmation");
				Assert.Equal(100, player.GetHardCurrency());
				GameStart.Perform("tap NewConfirmationPanel/ConfirmationButton");
				Assert.True(confirmation.Tick.activeSelf);
				GameStart.Perform("tap NewConfirmationPanel/OKButton");
				Assert.False(confirmation.isVisible, "the confirmation stayed");
				Assert.Equal(90, player.GetHardCurrency());
				Assert.True(Run(() => m_server.Store.ReadList("logs", player.id).Any(l => l.Contains("cblm")), 10), "the choice was not logged");

				GameStart.Perform("tap ProtectionBar/AddCurrencyButton");
				GameStart.Perform("tap ShieldsShop0");
				Assert.False(confirmation.isVisible, "asked again");
				Assert.Equal(80, player.GetHardCurrency());
				Assert.True(Run(() => ServerGems(player.id) == 80, 10), "the server did not take the gems");
			}
		}

		/// <summary>
		/// The top bar's builder button shows the resource buildings, where the second
		/// builder's hut is free (a hut is paid with gems): bought and placed, it gives a builder
		/// more for no gold and no gems, the autosave stores it and a later login gets it back.
		/// </summary>
		[Fact]
		public void SecondBuildersHutIsFree()
		{
			using (m_server)
			{
				Player player = EnterVillage(m_server);
				int builders = player.GetBuildersMaxCount(), gold = player.GetGold(), gems = player.GetHardCurrency();
				ShopDetailPopupBehaviour shop = Shown<ShopDetailPopupBehaviour>();
				GameStart.Perform("tap WorkerBar/AddCurrencyButton");
				Assert.Equal("{free}", ((Component)shop.selectableList.GetItem(7)).transform.Find("ResourcesShop7/Price").GetComponent<SpriteText>().Text);
				GameStart.Perform("tap ResourcesShop7");
				BuildingEditBehaviour hut = ImportantGameObjectHolder.editMapManager.GetSelectedBuilding();
				Assert.True(hut.GetBuildingData().IsBuilder(), "no hut to place");
				int width = hut.GetBuildingData().GetWidth();
				TapMap(27, 27, width);
				// a small building stands where the tap is, its corner under the finger
				Assert.True(Run(() => hut.GetBuildingData().GetMapPosition().X == 27 + width / 2 && hut.GetBuildingData().GetMapPosition().Y == 27 + width / 2, 5), "the hut was not moved");
				GameStart.Perform("tap AcceptBuyButton");
				Assert.Equal(builders + 1, player.GetBuildersMaxCount());
				Assert.Equal(gold, player.GetGold());
				Assert.Equal(gems, player.GetHardCurrency());
				Assert.True(Run(() => Player.FromStringV01(m_server.Village(player.id), false).GetBuildersMaxCount() == builders + 1, 30), "the hut was not saved");
				Assert.Equal(builders + 1, LogInAgain().GetBuildersMaxCount());
			}
		}

		/// <summary>
		/// Makes the store (the billing stand-in) pay in euros with receipts signed with the key, or
		/// not (null), and drops what a new process would not know: the store's products and the sale asked for.
		/// </summary>
		static void Store(System.Security.Cryptography.RSA key)
		{
			GooglePlay.Billing.SigningKey = key;
			GooglePlay.Billing.Currency = key == null ? string.Empty : "EUR";
			var field = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
			typeof(InAppPurchaseManager).GetField("instance", field).SetValue(null, null);
			typeof(SpecialOfferPopupBehaviour).GetField("s_saleDataRequested", field).SetValue(null, false);
			SpecialOfferPopupBehaviour.CachedSaleData = null;
		}

		/// <summary>
		/// With the store paying, a gem pack bought in the store
		/// counts only once the server has checked the store's receipt (iapac): while the server
		/// knows no store key it gives nothing, with the key its gems are the player's, on the server too.
		/// </summary>
		[Fact]
		public void GemsBoughtWithMoneyCountOnceTheServerHasCheckedTheReceipt()
		{
			using (m_server)
			using (var key = System.Security.Cryptography.RSA.Create(2048))
			{
				Store(key);
				try
				{
					Player player = EnterVillage(m_server);
					int gems = player.GetHardCurrency();
					ShopDetailPopupBehaviour shop = Shown<ShopDetailPopupBehaviour>();
					GameStart.Perform("tap GemsProgressBar/AddCurrencyButton");
					Assert.True(shop.isVisible, "no gem packs");
					ShopStats pack = WorldStats.GetInstance().GetShopStatsForCategory(ShopStats.Category.Currencies)[1];
					Assert.True(InAppPurchaseManager.IsInAppProduct(pack));
					GameStart.Perform("tap CurrenciesShop1");
					Assert.True(Run(() => m_server.Store.ReadList("purchases", player.id).Count == 1, 10), "no receipt sent");
					Run(() => false, 1);
					Assert.Equal(gems, player.GetHardCurrency());
					Assert.Equal(gems, ServerGems(player.id));

					File.AppendAllText(Path.Combine(m_server.Store.Root, "settings.txt"), "billingKey=" + Convert.ToBase64String(key.ExportSubjectPublicKeyInfo()) + "\n");
					GameStart.Perform("tap GemsProgressBar/AddCurrencyButton");
					GameStart.Perform("tap CurrenciesShop1");
					Assert.True(Run(() => player.GetHardCurrency() == gems + pack.GetItemID(), 10), "the gems were not given");
					Assert.Equal(gems + pack.GetItemID(), ServerGems(player.id));
				}
				finally
				{
					Store(null);
				}
			}
		}

		/// <summary>
		/// The server's one-time sale (sld) opens by itself in the village with its three
		/// options priced by the store; an option bought in the store is checked by the server, and
		/// its gems are the player's there.
		/// </summary>
		[Fact]
		public void OneTimeSaleOpensByItselfAndItsOptionIsBought()
		{
			using (m_server)
			using (var key = System.Security.Cryptography.RSA.Create(2048))
			{
				Directory.CreateDirectory(m_server.Store.Root);
				File.WriteAllText(Path.Combine(m_server.Store.Root, "sale.txt"), "7#1#0#4.99|9.99|19.99#100|250|600#80|200|500###Small|Medium|Large#0#-1#0#Gems sale#Sale#More gems#For a day only#0");
				File.WriteAllText(Path.Combine(m_server.Store.Root, "settings.txt"), "billingKey=" + Convert.ToBase64String(key.ExportSubjectPublicKeyInfo()) + "\n");
				Store(key);
				try
				{
					Player player = EnterVillage(m_server);
					int gems = ServerGems(player.id);
					SaleOfferPopupBehaviour sale = Shown<SaleOfferPopupBehaviour>();
					Assert.True(Run(() => sale.isVisible, 10), "no sale");
					Assert.Equal("250 " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Gems), GameObject.Find("Offer1/AmountBackground/Amount").GetComponent<SpriteText>().Text);
					GameStart.Perform("tap OfferBuyButton1");
					Assert.True(Run(() => ServerGems(player.id) == gems + 250, 10), "the option's gems were not given");
					Assert.EndsWith("quantity=250 paid", m_server.Store.ReadList("purchases", player.id).Single());
				}
				finally
				{
					Store(null);
				}
			}
		}

		/// <summary>
		/// A sale that runs until its end (not a one-time offer) shows its side button to a
		/// player of level 5; the button opens the sale, again after it is closed.
		/// </summary>
		[Fact]
		public void RunningSaleOpensFromItsSideButton()
		{
			using (m_server)
			{
				Player entered = EnterVillage(m_server);
				File.WriteAllText(Path.Combine(m_server.Store.Root, "sale.txt"), "8#1#0#4.99|9.99|19.99#100|250|600#80|200|500###Small|Medium|Large#0#-1#0#Gems sale#Sale#More gems#For a day only#"
					+ DateTimeOffset.UtcNow.AddDays(1).ToUnixTimeSeconds());
				Store(null);
				UiJobsTests.AtQuestLevel(m_server, entered, new QuestDiary(1, 0, 0, false));
				Assert.True(Run(() => UIManager.ShownWidgets("SpecialOfferButtonSale").Count == 1, 10), "no sale button");
				SaleOfferPopupBehaviour sale = Shown<SaleOfferPopupBehaviour>();
				Assert.False(sale.isVisible);
				for (int i = 0; i < 2; i++)
				{
					GameStart.Perform("tap SpecialOfferButtonSale");
					Assert.True(Run(() => sale.isVisible, 5), "the button did not open the sale");
					GameStart.Perform("tap Sale Offer Panel/CloseButton");
					Assert.True(Run(() => !sale.isVisible, 5), "the sale did not close");
				}
			}
		}

		/// <summary>
		/// A player of level 5 with two builders, whose account is a week old, gets the free
		/// builder's offer at the start (its gems, countdown and price from the shop's table); its
		/// side button opens it again, and its buy ends unpaid, with no gems and no builder token.
		/// </summary>
		[Fact]
		public void AccountAgeOfferShowsAtTheStartAndFromItsButton()
		{
			using (m_server)
			{
				Player entered = EnterVillage(m_server);
				int id = entered.id;
				Player stored = Player.FromStringV01(m_server.Village(id), false);
				Assert.NotNull(stored.InsertBuilding(new Building((int)Building.BUILDING_TYPE.ARMY_CAMP_EXTERNAL, 1, 0, 30, 30, 0, 0, 0, false)));
				m_server.Store.WriteText("players", id, stored.SerializeToStringV01());
				BattleJobsTests.StoreMissionsWon(m_server, id, 2);
				GameServer.Record account = m_server.Store.Get("accounts", id);
				account.Set("created", DateTime.UtcNow.AddDays(-7.5).Ticks);
				m_server.Store.Save("accounts", account);
				// the restarted game asks for the sale again, as a new start does
				Store(null);
				UiJobsTests.AtQuestLevel(m_server, entered, new QuestDiary(1, 0, 0, false));
				OfferPopupBehaviour offer = GameObject.Find("Offer Panel").GetComponent<OfferPopupBehaviour>();
				Assert.True(Run(() => offer.isVisible, 20), "no builder offer");
				Assert.Equal(1001, OfferPopupBehaviour.selectedOffer);
				Assert.Equal("{offer_buy_gem_pack}", offer.Text1.Text);
				// the store's product of the shop's row gives the price, and the buy button takes taps
				Assert.Equal("{offer_price_only}", offer.Price.Text);
				Assert.True(offer.BuyButton.controlIsEnabled);
				Assert.NotEmpty(offer.TextCountdown.Text);
				GameStart.Perform("tap Offer Panel/CloseButton");
				Assert.False(offer.isVisible);
				GameStart.Perform("tap SpecialOfferButton");
				Assert.True(Run(() => offer.isVisible, 10), "the side button did not open the offer");
				int gems = ServerGems(id);
				GameStart.Perform("tap Offer Panel/BuyButton");
				Run(() => false, 1);
				Assert.Equal(gems, ServerGems(id));
				Assert.Equal(0, GameManager.GetPlayerData().builderToken);
			}
		}

		/// <summary>
		/// The server's crafting pack discount (sed), given to a player with a hero, shows its button in
		/// the village (in turn with the solo quest's), which opens
		/// the discount page with the pack; its buy button pays the pack's discounted gems (bcp),
		/// which the server takes, and gives its crafting tokens, which the account keeps.
		/// </summary>
		[Fact]
		public void CraftingPackOfTheDiscountEventIsBought()
		{
			using (m_server)
			{
				Directory.CreateDirectory(m_server.Store.Root);
				File.WriteAllText(Path.Combine(m_server.Store.Root, "events.txt"), "1^" + GameServer.Server.Date(DateTime.UtcNow.AddDays(1)) + "^" + (int)EventData.Type.Discount_Item_Craft_Pack + "^10^0.5");
				int id = EnterVillage(m_server).id;
				// the pack's price goes by the best hero's level: a player with no hero (none before the first hero throne) gets none
				Assert.False(Run(() => GameManager.Instance.CachedDiscountEventData != null, 5), "a pack for a player with no hero");
				// the event buttons show once the solo quest was asked for (from level 5), its first chapter begun
				Player stored = Player.FromStringV01(m_server.Village(id), false);
				Assert.NotNull(stored.InsertBuilding(new Building((int)Building.BUILDING_TYPE.VALHALLA, 1, 0, 30, 30, 0, 0, 0, false)));
				stored.ClearBuildingsCache();
				stored.AddHeroToNewThrone(stored.GetFullMapCache()[30, 30].ID);
				stored.level = new SOLNOZO.Helpers.IntProtected(5);
				typeof(Player).GetProperty("Diary").SetValue(stored, new QuestDiary(1, 0, 0, false));
				m_server.Store.WriteText("players", id, stored.SerializeToStringV01());
				Player player = WithGems(id, 100);
				Assert.True(Run(() => GameManager.Instance.CachedDiscountEventData != null, 10), "no discount event");
				int price = GameManager.Instance.CachedDiscountEventData.GetPackPrice(player);
				Assert.InRange(price, 1, 100);
				int tokens = player.SuperCraftingTokens;
				Assert.True(Run(() => GameObject.Find("SpecialEventButtonDiscount")?.activeInHierarchy == true, 20), "no discount button");
				GameStart.Perform("tap SpecialEventButtonDiscount");
				Assert.True(Shown<TabbedPopupBehaviour>().isVisible, "no discount page");
				DiscountPage discount = Shown<DiscountPage>();
				Assert.False(UIManager.IsShown(discount.OkButton.gameObject) || UIManager.IsShown(discount.TimeRemaining.gameObject), "the discount's side shows beside the pack");
				GameStart.Perform("tap CraftPackBuyButton");
				Assert.Equal(tokens + 10, player.SuperCraftingTokens);
				Assert.Equal(100 - price, player.GetHardCurrency());
				Assert.True(Run(() => ServerGems(id) == 100 - price, 10), "the server did not take the gems");
				// the account keeps the pack's tokens, which the next login gives back
				GameManager.RestartGame();
				Assert.Equal(tokens + 10, WaitForRestartIntoVillage().SuperCraftingTokens);
			}
		}

		/// <summary>
		/// A running gold discount shows on the activities' discount tab with its percent and its
		/// ok button, which opens the gold purchase.
		/// </summary>
		[Fact]
		public void GoldDiscountTabShowsItsPercentAndOpensTheGoldPurchase()
		{
			using (m_server)
			{
				Directory.CreateDirectory(m_server.Store.Root);
				File.WriteAllText(Path.Combine(m_server.Store.Root, "events.txt"), "1^" + GameServer.Server.Date(DateTime.UtcNow.AddDays(1)) + "^" + (int)EventData.Type.Discount_Gold + "^0.5");
				UiJobsTests.AtQuestLevel(m_server, EnterVillage(m_server), new QuestDiary(1, 0, 0, false));
				Assert.True(Run(() => GameManager.Instance.CachedDiscountEventData != null && GameObject.Find("ActivitiesButtons/QuestButton")?.activeInHierarchy == true, 20), "no discount event");
				GameStart.Perform("tap ActivitiesButtons/QuestButton");
				Assert.True(Run(() => Shown<QuestPage>()?.gameObject.activeInHierarchy == true, 20), "no activities");
				GameStart.Perform("tap DiscountTab(Clone)");
				DiscountPage discount = Shown<DiscountPage>();
				Assert.True(UIManager.IsShown(discount.PercentageOff.gameObject) && discount.PercentageOff.Text == "-50%", "no discount shown");
				GameStart.Perform("tap OkButton");
				Assert.True(Shown<ShopDetailPopupBehaviour>().isVisible, "no gold purchase");
			}
		}

		/// <summary>
		/// The rating is asked for once a day has passed since the clock started, after a town
		/// hall upgrade's popup is closed; its rate button opens the store's page and the game
		/// version counts as rated.
		/// </summary>
		[Fact]
		public void RatingIsAskedAfterTheTownhallUpgradeAndOpensTheStore()
		{
			using (m_server)
			{
				int id = EnterVillage(m_server).id;
				PlayerPrefs.SetInt("RATE_POPUP_SHOW_TIME_KEY", (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds - 24 * 60 * 60 - 1);
				Player stored = Player.FromStringV01(m_server.Village(id), false);
				Assert.Equal(1, stored.UpgradeBuilding(stored.map.Cast<Building>().First(b => b != null && b.GetType() == (int)Building.BUILDING_TYPE.HABITAT_LEVEL0)));
				m_server.Store.WriteText("players", id, stored.SerializeToStringV01());
				LogInAgain();
				TownhallUpPopupBehaviour popup = Shown<TownhallUpPopupBehaviour>();
				Assert.True(Run(() => popup.isVisible, 60), "no town hall popup");
				GameStart.Perform("tap Townhall Up Panel/ButtonOk");
				Assert.True(Run(() => GameObject.Find("Native Alert") != null, 10), "no rating asked for");
				Assert.Contains("OpenURL: market://details?id=", Logged("tap Native notifications rate now"));
				Assert.Equal(WorldStats.GetInstance().GetVersion(), PlayerPrefs.GetString("RATE_POPUP_ALREADY_RATED_KEY"));
			}
		}

		/// <summary>
		/// A running cross-promotion (the server's cross-promotion text, its pictures in bundle
		/// 403) brings its button into the village with the promotion's title; the button opens the
		/// popup with the promotion's texts and its play button opens the promoted game's link.
		/// </summary>
		[Fact]
		public void CrossPromotionButtonOpensThePopupAndItsLink()
		{
			using (m_server)
			{
				ServerText("crosspromo", "2020:1:1:0:0:0^2099:1:1:0:0:0^255x255x255^0x0x0^255x0x0^New game^https://example.com/game^Play it^Go^");
				EnterVillage(m_server);
				UIButton button = ImportantGameObjectHolder.editUIManager.CrossPromoButton;
				SpriteText title = button.transform.Find("QuestLabel").GetComponent<SpriteText>();
				Assert.True(Run(() => EditUIManager.SHOW_PROMO && button.gameObject.activeInHierarchy, 20), "no cross-promotion button");
				Assert.Equal("New game", title.Text);
				GameStart.Perform("tap ButtonsRightPanel/CrossPromoButton");
				CrossPromotionPopup popup = Shown<CrossPromotionPopup>();
				Assert.True(popup.isVisible, "no cross-promotion popup");
				Assert.Equal("Go", Serialized<SpriteText>(popup, "m_buttonText").Text);
				Assert.Contains("OpenURL: https://example.com/game", Logged("tap Cross Promo Panel/PlayNowButton"));
			}
		}
	}
}
