using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GamePlayer;
using SOLNOZO.Model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The jobs of heroes, items and artifacts (areas D, E), from the program's start against the game-server stand-in.</summary>
	public class HeroJobsTests : GameRun
	{
		GameServer.Server m_server;

		/// <summary>
		/// Enters the village with the buildings of the given types and levels added to the stored
		/// village beside it (a new village has none of them), and the gems and nectar given.
		/// </summary>
		Player EnterWith(int gems, string artifact, params (int type, int level, int quantity, int x, int y)[] buildings)
		{
			return EnterChanged(gems, stored =>
			{
				if (artifact != null)
				{
					// a crafted artifact, as the server's hash makes it
					stored.Artifacts.Add(new Artifact(Craft.CraftingType.BasicArtifact, -1));
					Artifact.GenerateFromHash(artifact, stored.Artifacts);
				}
			}, buildings);
		}

		/// <summary>As above; the stored village is changed as given once the buildings are in.</summary>
		Player EnterChanged(int gems, Action<Player> change, params (int type, int level, int quantity, int x, int y)[] buildings)
		{
			m_server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), UnityEngine.Resources.Root);
			int id = EnterVillage(m_server).id;
			Player stored = Player.FromStringV01(m_server.Village(id), false);
			foreach (var b in buildings)
				Assert.NotNull(stored.InsertBuilding(new Building(b.type, b.level, b.quantity, b.x, b.y, 0, 0, 0, false)));
			stored.ClearBuildingsCache();
			stored.ClearGridCache();
			change(stored);
			m_server.Store.WriteText("players", id, stored.SerializeToStringV01());
			GameServer.Record account = m_server.Store.Get("accounts", id);
			account.Set("gems", gems);
			m_server.Store.Save("accounts", account);
			GameManager.RestartGame();
			return WaitForRestartIntoVillage();
		}

		/// <summary>The village the server stand-in holds for the player.</summary>
		Player Stored()
		{
			return Player.FromStringV01(m_server.Village(GameManager.GetPlayerData().id), false);
		}

		/// <summary>
		/// A craft by the crafting's button: its hammer popup shows, a tap on the screen a second strikes
		/// the stones, until the fourth stage ends the crafting with the artifact's details.
		/// </summary>
		static void CraftUntilTheDetails(string button)
		{
			ItemCraftPopupBehaviour hammer = UnityEngine.Object.FindObjectOfType<ItemCraftPopupBehaviour>();
			GameStart.Perform("tap " + button);
			Assert.True(Run(() => hammer.isVisible, 10), "the crafting did not show");
			int frames = 0;
			Assert.True(Run(() => (frames++ % 30 != 0 || !GameStart.Perform("click 640 360")) && !hammer.isVisible, 60), "the crafting did not end");
			Assert.True(UnityEngine.Object.FindObjectOfType<ArtifactDetailsPopupBehaviour>().isVisible, "no artifact details");
		}

		/// <summary>A tap on the building where the screen shows it: the map selects it and its buttons come in.</summary>
		static void Tap(Building building)
		{
			Point at = building.GetMapPosition();
			Vector3 point = Camera.main.WorldToScreenPoint(WorldStats.MapToScreen(at.X + building.GetWidth() / 2, at.Y + building.GetWidth() / 2, 1)
				+ ImportantGameObjectHolder.editMapManager.transform.localPosition);
			GameStart.Perform(FormattableString.Invariant($"click {point.x} {point.y}"));
			Assert.True(Run(() => ImportantGameObjectHolder.editMapManager.GetSelectedBuilding()?.GetBuildingData() == building, 5), "the building was not selected");
		}

		/// <summary>
		/// The hall of ancestors' craft button opens the artifact crafting; its basic craft pays
		/// the nectar and asks the server (cim) for the artifact's hash, from which the artifact is
		/// made and put in the storage; the crafting's hammer popup shows it (its icon from the art
		/// bundle, with no fault reported), taps break its stones until its details show, the
		/// autosave stores it on the server and the details' store button shows it in the storage.
		/// The storage's craft button opens the crafting again: a master artifact's type picked, its
		/// craft takes the account's token first (the button reads free), then the gems, then offers
		/// the gems it lacks; a special artifact's icon shows its details.
		/// </summary>
		[Fact]
		public void CraftedArtifactIsMadeFromTheServersHashAndStored()
		{
			Player player = EnterChanged(10, stored =>
			{
				GameServer.Record account = m_server.Store.Get("accounts", stored.id);
				account.Set("masterArtifactCraftingTokens", 1);
				m_server.Store.Save("accounts", account);
			}, (40, 1, 0, 30, 30), (31, 1, 100, 25, 30));
			using (m_server)
			{
				Tap(player.hallOfAncestors);
				GameStart.Perform("tap CraftButtonPrefab(Clone)");
				ArtifactCraftingPopupBehaviour popup = UnityEngine.Object.FindObjectOfType<ArtifactCraftingPopupBehaviour>();
				Assert.True(popup.isVisible, "no artifact crafting");
				Assert.Empty(UIManager.ShownWidgets("MasterItemBuyButton"));
				void Craft(string button)
				{
					CraftUntilTheDetails(button);
					Assert.Equal((string)player.Artifacts.GetList().Last().GetName(), ArtifactName("Artifact Details Panel"));
					// the details' store button puts it in the storage, whose craft button opens the crafting again
					GameStart.Perform("tap Artifact Details Panel/okButton");
					Assert.True(Run(() => UnityEngine.Object.FindObjectOfType<ArtifactStoragePopupBehaviour>().isVisible, 5), "no artifact storage");
				}
				// the name an artifact's details show: the popup's own
				string ArtifactName(string popup)
				{
					return ((SpriteText)typeof(ArtifactInfoBehaviour).GetField("m_artifactName", BindingFlags.NonPublic | BindingFlags.Instance)
						.GetValue(GameObject.Find(popup).GetComponentInChildren<ArtifactInfoBehaviour>())).Text;
				}
				Craft("BasicItemBuyButton");
				Assert.Equal(0, player.GetNectar());
				Artifact crafted = player.Artifacts.GetList().Single();
				Assert.Equal(32, crafted.Hash.Length);
				Assert.True(Run(() => Stored().Artifacts.GetList().Any(a => a.Hash == crafted.Hash), 60), "the artifact was not saved");
				Assert.DoesNotContain(Directory.GetFiles(Path.Combine(m_server.Store.Root, "reports")).Select(File.ReadAllText), r => r.Contains("Exception"));
				Assert.Single(UIManager.ShownWidgets("m_artifactFramePrefab(Clone)0"));
				Assert.Equal((string)crafted.GetName(), ArtifactName("ArtifactStoragePanel"));
				// the save's reply, which gives the account's token count, comes in before the master craft
				Run(() => false, 1);
				SpriteText label = (SpriteText)typeof(ArtifactCraftingPopupBehaviour).GetField("masterCraftingLabel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(popup);
				foreach (var (type, price) in new[] { (Artifact.Type.Loot, "{FREE}"), (Artifact.Type.Battle, "10 " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Gems)) })
				{
					GameStart.Perform("tap m_craftButton");
					GameStart.Perform("tap MasterIcon" + (int)type);
					Assert.Equal(price, label.Text);
					Craft("MasterItemBuyButton");
					Assert.Equal(type, player.Artifacts.GetList().Last().GetArtifactType());
				}
				Assert.Equal(0, player.GetHardCurrency());
				Assert.True(Run(() => m_server.Store.Get("accounts", player.id) is var account && account.GetInt("gems") == 0 && account.GetInt("masterArtifactCraftingTokens") == 0, 10), "the server did not take the token and the gems");
				// a special artifact's icon shows its details
				GameStart.Perform("tap m_craftButton");
				GameStart.Perform("tap SpecialIcon");
				Assert.True(UnityEngine.Object.FindObjectOfType<ArtifactDetailsPopupBehaviour>().isVisible, "no special artifact's details");
				Assert.StartsWith("Special artifact", ArtifactName("Artifact Details Panel"));
				Assert.Contains(ArtifactName("ArtifactStoragePanel"), player.Artifacts.GetList().Select(a => (string)a.GetName()));
				// with neither token nor gems the gems are offered, and no artifact made
				GameStart.Perform("tap Artifact Details Panel/okButton");
				GameStart.Perform("tap MasterIcon0");
				GameStart.Perform("tap MasterItemBuyButton");
				Assert.False(popup.isVisible);
				Assert.Equal(3, player.Artifacts.GetList().Count);
			}
		}

		/// <summary>
		/// With less nectar than the basic artifact costs, its craft keeps the nectar, makes
		/// no artifact and offers to buy the nectar; the offer closed, the next craft shows its details.
		/// </summary>
		[Fact]
		public void ArtifactIsNotCraftedWithoutTheNectar()
		{
			Player player = EnterWith(10, null, (40, 1, 0, 30, 30), (31, 1, 50, 25, 30));
			using (m_server)
			{
				Tap(player.hallOfAncestors);
				GameStart.Perform("tap CraftButtonPrefab(Clone)");
				ArtifactCraftingPopupBehaviour popup = UnityEngine.Object.FindObjectOfType<ArtifactCraftingPopupBehaviour>();
				Assert.True(popup.isVisible, "no artifact crafting");
				GameStart.Perform("tap BasicItemBuyButton");
				Run(() => false, 1);
				// the crafting gives way to the offer to buy what is missing
				Assert.False(popup.isVisible);
				Assert.Equal(50, player.GetNectar());
				Assert.Empty(player.Artifacts.GetList());
				Assert.False(UnityEngine.Object.FindObjectOfType<ItemCraftPopupBehaviour>().isVisible);
				GameStart.Perform("tap Message Panel/CloseButton");
				Assert.Empty(UIManager.ShownWidgets("Message Panel/CloseButton"));
				Assert.Equal(50, player.GetNectar());
				Assert.Equal(10, player.GetHardCurrency());
				Assert.True(popup.isVisible, "the crafting did not come back");
				GameStart.Perform("tap MasterIcon0");
				CraftUntilTheDetails("MasterItemBuyButton");
			}
		}

		/// <summary>
		/// The hall of ancestors' artifacts button shows the storage with its artifact selected;
		/// its activate button activates it (saved, upd), its deactivate button asks and on yes
		/// deactivates it, and its sell button asks and on yes takes it out of the storage for its
		/// nectar; the server's village follows each step.
		/// </summary>
		[Fact]
		public void StoredArtifactIsActivatedDeactivatedAndSold()
		{
			Player player = EnterWith(0, "0AE01991001C9472625928C1175A407D", (40, 1, 0, 30, 30), (31, 1, 0, 25, 30));
			using (m_server)
			{
				Artifact artifact = player.Artifacts.GetList().Single();
				Assert.False(artifact.IsSpecial());
				Tap(player.hallOfAncestors);
				GameStart.Perform("tap ArtifactsButtonPrefab(Clone)");
				ArtifactStoragePopupBehaviour popup = UnityEngine.Object.FindObjectOfType<ArtifactStoragePopupBehaviour>();
				Assert.True(popup.isVisible, "no artifact storage");
				GameStart.Perform("tap m_activateButton");
				Assert.True(artifact.IsActive(GameManager.GetTimeNowInMiliseconds()));
				Assert.True(Run(() => Stored().Artifacts.GetSpecific(artifact.StorageID).IsActive(GameManager.GetTimeNowInMiliseconds()), 20), "the activation was not saved");
				GameStart.Perform("tap m_deactivateButton");
				GameStart.Perform("tap ArtifactConfirmationPanel/OKButton");
				Assert.False(artifact.IsActive(GameManager.GetTimeNowInMiliseconds()));
				Assert.True(Run(() => !Stored().Artifacts.GetSpecific(artifact.StorageID).IsActive(GameManager.GetTimeNowInMiliseconds()), 20), "the deactivation was not saved");
				int price = WorldStats.GetInstance().GetArtifactSellPriceInNectar(artifact);
				GameStart.Perform("tap m_sellButton");
				GameStart.Perform("tap ArtifactConfirmationPanel/OKButton");
				Assert.Empty(player.Artifacts.GetList());
				Assert.Equal(price, player.GetNectar());
				Assert.True(Run(() => Stored().Artifacts.GetList().Count == 0 && Stored().GetNectar() == price, 60), "the sale was not saved");
			}
		}

		/// <summary>
		/// The Asgard gate's button shows the heroes with the first selected; its unlock button
		/// pays the hero's gems and the hero is the player's (bhe), which the server's village keeps.
		/// </summary>
		[Fact]
		public void UnlockedHeroIsBoughtAndKept()
		{
			Player player = EnterWith(100, null, (33, 1, 0, 30, 30));
			using (m_server)
			{
				HeroStats.Type type = HeroStats.HeroOrder[0];
				int price = HeroStats.GetPriceForHero(type, null);
				Assert.Equal(ShopStats.Currency.Gems, WorldStats.GetInstance().GetHeroStats(type).GetCurrType());
				Tap(player.asgardGate);
				GameStart.Perform("tap AsgardButtonPrefab(Clone)");
				HeroHotelPopupBehaviour popup = UnityEngine.Object.FindObjectOfType<HeroHotelPopupBehaviour>();
				Assert.True(popup.isVisible, "no heroes");
				Assert.True(Run(() => popup.heroName.Text == "{Troop_Name_" + WorldStats.GetInstance().GetHeroStats(type).GetTroopType() + "}", 5), "the first hero was not selected");
				Assert.True(popup.unlockButton.gameObject.activeSelf, "no unlock offered");
				GameStart.Perform("tap unlockButton");
				Assert.NotNull(player.GetHero(type));
				Assert.Equal(100 - price, player.GetHardCurrency());
				Assert.True(Run(() => m_server.Store.Get("accounts", player.id).GetInt("gems") == 100 - price && Stored().GetHero(type) != null, 60), "the hero was not saved");
			}
		}

		/// <summary>With fewer gems than the hero costs, the unlock button buys nothing and gives way to the offer to buy gems.</summary>
		[Fact]
		public void HeroIsNotBoughtWithoutTheGems()
		{
			Player player = EnterWith(10, null, (33, 1, 0, 30, 30));
			using (m_server)
			{
				HeroStats.Type type = HeroStats.HeroOrder[0];
				Tap(player.asgardGate);
				GameStart.Perform("tap AsgardButtonPrefab(Clone)");
				HeroHotelPopupBehaviour popup = UnityEngine.Object.FindObjectOfType<HeroHotelPopupBehaviour>();
				Assert.True(Run(() => popup.heroName.Text.Length > 0, 5), "no hero selected");
				GameStart.Perform("tap unlockButton");
				Assert.Null(player.GetHero(type));
				Assert.Equal(10, player.GetHardCurrency());
				Assert.False(popup.isVisible);
			}
		}

		/// <summary>A basic common belt of level 1, crafted from a hash as the server's.</summary>
		const string BasicBelt = "0AE01991001C9472625928C1175A407D:0:0:0:1:-1:-1";

		/// <summary>
		/// Enters the village with a hero throne holding Thor, an Asgard gate, a nectar container with
		/// the nectar given, and the heroes given unlocked beside (on no throne).
		/// </summary>
		Player EnterWithThrone(int gems, int nectar, params HeroStats.Type[] heroes)
		{
			return EnterWithThrone(gems, nectar, null, false, heroes);
		}

		/// <summary>
		/// As above, with an item in Thor's inventory (given as the village stores it: hash,
		/// crafting type, rarity, type, level, set and premade index), which Thor has seen or not.
		/// </summary>
		Player EnterWithThrone(int gems, int nectar, string item, bool seen, params HeroStats.Type[] heroes)
		{
			return EnterChanged(gems, stored =>
			{
				stored.AddHeroToNewThrone(stored.GetFullMapCache()[30, 30].ID);
				foreach (HeroStats.Type type in heroes)
					stored.AddHero(type);
				if (item != null)
				{
					Hero thor = stored.GetHero(HeroStats.Type.Thor);
					thor.InsertItemInInventory(Item.FromString(item, thor, null));
					if (seen)
						thor.PeekOnNewItem();
				}
			}, (32, 1, 0, 30, 30), (33, 1, 0, 24, 30), (31, 1, nectar, 30, 24));
		}

		/// <summary>
		/// The throne's hero button shows Thor's info; its switch button shows the heroes on no
		/// throne; the one tapped is summoned on the throne in Thor's place, which the server's
		/// village keeps.
		/// </summary>
		[Fact]
		public void HeroIsSummonedOnTheThrone()
		{
			Player player = EnterWithThrone(0, 0, HeroStats.Type.Fenrir);
			using (m_server)
			{
				Building throne = player.GetHeroThroneById(player.GetHero(HeroStats.Type.Thor).GetThroneId());
				Tap(throne);
				GameStart.Perform("tap HeroButtonPrefab(Clone)");
				Assert.True(UnityEngine.Object.FindObjectOfType<HeroInfoPopupBehaviour>().isVisible, "no hero info");
				GameStart.Perform("tap switchHeroButton");
				SummonHeroPopupBehaviour summon = UnityEngine.Object.FindObjectOfType<SummonHeroPopupBehaviour>();
				Assert.True(summon.isVisible, "no heroes to summon");
				Assert.True(Run(() => summon.selectableList.Count == 1, 5), "Fenrir is not offered");
				GameStart.Perform("tap heroIconPrefab(Clone)");
				Assert.True(Run(() => summon.summonButton.controlIsEnabled, 5), "Fenrir was not chosen");
				GameStart.Perform("tap summonButton");
				Assert.Equal(HeroStats.Type.Fenrir, throne.hero.GetHeroType());
				Assert.Equal(-1, player.GetHero(HeroStats.Type.Thor).GetThroneId());
				Assert.True(Run(() => Stored().GetHero(HeroStats.Type.Fenrir).GetThroneId() == throne.ID, 60), "the summon was not saved");
			}
		}

		/// <summary>With every hero on a throne, the hero's info offers no switch.</summary>
		[Fact]
		public void NoSwitchIsOfferedWithoutAHeroOffTheThrone()
		{
			Player player = EnterWithThrone(0, 0);
			using (m_server)
			{
				Tap(player.GetHeroThroneById(player.GetHero(HeroStats.Type.Thor).GetThroneId()));
				GameStart.Perform("tap HeroButtonPrefab(Clone)");
				HeroInfoPopupBehaviour info = UnityEngine.Object.FindObjectOfType<HeroInfoPopupBehaviour>();
				Assert.True(info.isVisible, "no hero info");
				Assert.False(info.switchHeroButton.gameObject.activeSelf);
			}
		}

		/// <summary>
		/// The throne's train button shows the hero's training; its basic training starts on the
		/// throne with a builder (saved); the speed-up button ends it at once (acc) and the hero's
		/// level cap rises, which the server's village keeps. With a hero of a higher level beside,
		/// the master training, sped up, raises the hero's level and its health.
		/// </summary>
		[Fact]
		public void HeroIsTrainedAndTheTrainingSpedUp()
		{
			Player player = EnterWithThrone(0, 0, HeroStats.Type.Fenrir);
			using (m_server)
			{
				Hero thor = player.GetHero(HeroStats.Type.Thor);
				Building throne = player.GetHeroThroneById(thor.GetThroneId());
				int builders = player.GetBuildersAvailable();
				Tap(throne);
				GameStart.Perform("tap TrainHeroButtonPrefab(Clone)");
				Assert.True(UnityEngine.Object.FindObjectOfType<HeroTrainPopupBehaviour>().isVisible, "no hero training");
				GameStart.Perform("tap trainButtonBasic");
				Assert.Equal(Building.BuildingState.TrainingHeroBasic, throne.GetState());
				Assert.Equal(builders - 1, player.GetBuildersAvailable());
				Assert.True(Run(() => Stored().GetHeroThroneById(throne.ID).GetState() == Building.BuildingState.TrainingHeroBasic, 60), "the training was not saved");
				Assert.True(Run(() => UnityEngine.Object.FindObjectsOfType<UIButton>().Any(b => b.name == "AccelerateButtonPrefab(Clone)"), 5), "no speed-up button");
				GameStart.Perform("tap AccelerateButtonPrefab(Clone)");
				Assert.True(Run(() => throne.GetState() == Building.BuildingState.Normal, 5), "the training did not end");
				Assert.Equal(1, thor.GetHeroLevelCapIndex());
				Assert.True(Run(() => Stored().GetHero(HeroStats.Type.Thor).GetHeroLevelCapIndex() == 1, 60), "the trained hero was not saved");
				// the master training, with a hero of a higher level beside, raises the hero's level and its stats
				player.GetHero(HeroStats.Type.Fenrir).SetSpecificLevel(3);
				int hp = thor.GetMaxHP();
				Tap(throne);
				GameStart.Perform("tap TrainHeroButtonPrefab(Clone)");
				GameStart.Perform("tap trainButtonMaster");
				Assert.Equal(Building.BuildingState.TrainingHeroMaster, throne.GetState());
				Assert.True(Run(() => UnityEngine.Object.FindObjectsOfType<UIButton>().Any(b => b.name == "AccelerateButtonPrefab(Clone)"), 5), "no speed-up button");
				GameStart.Perform("tap AccelerateButtonPrefab(Clone)");
				Assert.True(Run(() => throne.GetState() == Building.BuildingState.Normal, 5), "the master training did not end");
				Assert.Equal(3, thor.GetLevel());
				Assert.True(thor.GetMaxHP() > hp, "the hero's health stayed at its old level's");
			}
		}

		/// <summary>
		/// A restart while the builder works on the training throne's scaffold ends the village
		/// with no fault reported (the throne's end frees no builder of a map already ended).
		/// </summary>
		[Fact]
		public void RestartWhileTheBuilderWorksOnTheThroneReportsNoFault()
		{
			Player player = EnterWithThrone(0, 0);
			using (m_server)
			{
				Tap(player.GetHeroThroneById(player.GetHero(HeroStats.Type.Thor).GetThroneId()));
				GameStart.Perform("tap TrainHeroButtonPrefab(Clone)");
				GameStart.Perform("tap trainButtonBasic");
				FieldInfo atWork = typeof(BuilderBehaviour).GetField("isAtWork", BindingFlags.NonPublic | BindingFlags.Instance);
				Assert.True(Run(() => UnityEngine.Object.FindObjectsOfType<BuilderBehaviour>().Any(b => (bool)atWork.GetValue(b)), 40), "no builder at work");
				GameManager.RestartGame();
				WaitForRestartIntoVillage();
				string reports = Path.Combine(m_server.Store.Root, "reports");
				Assert.False(Run(() => Directory.GetFiles(reports).Any(f => File.ReadAllText(f).Contains("BuilderBehaviour")), 5), "a fault was reported");
			}
		}

		/// <summary>
		/// The throne's craft button shows the item crafting for its hero; the basic craft pays
		/// the nectar (logged, nlm) and asks the server (cim) for the item's hash, from which the item
		/// is made in the hero's inventory; the crafting popup shows it and the autosave keeps it.
		/// </summary>
		[Fact]
		public void CraftedItemIsMadeFromTheServersHashAndKept()
		{
			int price = WorldStats.GetInstance().GetItemPriceStatsByHeroLevel(1).GetPriceInNectar();
			Player player = EnterWithThrone(0, price);
			using (m_server)
			{
				Hero thor = player.GetHero(HeroStats.Type.Thor);
				Tap(player.GetHeroThroneById(thor.GetThroneId()));
				GameStart.Perform("tap CraftButtonPrefab(Clone)");
				Assert.True(UnityEngine.Object.FindObjectOfType<ItemCraftMenuPopupBehaviour>().isVisible, "no item crafting");
				GameStart.Perform("tap Item Craft Menu Panel/BasicItemBuyButton");
				Assert.Equal(0, player.GetNectar());
				Assert.True(Run(() => UnityEngine.Object.FindObjectOfType<ItemCraftPopupBehaviour>().isVisible, 10), "the crafting did not show");
				Item crafted = thor.GetInventory().Single();
				Assert.Equal(32, crafted.hash.Length);
				Assert.True(Run(() => Stored().GetHero(HeroStats.Type.Thor).GetInventory().Any(i => i.hash == crafted.hash), 60), "the item was not saved");
				Assert.True(Run(() => m_server.Store.ReadList("logs", player.id).Any(l => l.Contains(" nlm ")), 10), "the nectar was not logged");
			}
		}

		/// <summary>
		/// The master craft: it pays the chosen set's price in gems, which the server takes (cim),
		/// and the item is made from the server's hash.
		/// </summary>
		[Fact]
		public void MasterCraftedItemIsPaidInGems()
		{
			Player player = EnterWithThrone(1000, 0);
			using (m_server)
			{
				Hero thor = player.GetHero(HeroStats.Type.Thor);
				Tap(player.GetHeroThroneById(thor.GetThroneId()));
				GameStart.Perform("tap CraftButtonPrefab(Clone)");
				Assert.True(UnityEngine.Object.FindObjectOfType<ItemCraftMenuPopupBehaviour>().isVisible, "no item crafting");
				WorldStats stats = WorldStats.GetInstance();
				int price = stats.GetItemPriceStatsByHeroLevel(1).GetPriceInGems(null, stats.IsItemSetFeatured(stats.ChosenSetOfferId));
				Assert.True(price > 0);
				GameStart.Perform("tap Item Craft Menu Panel/MasterItemBuyButton");
				Assert.Equal(1000 - price, player.GetHardCurrency());
				Assert.True(Run(() => thor.GetInventory().SingleOrDefault()?.hash.Length == 32, 10), "the item was not made");
				Assert.True(Run(() => m_server.Store.Get("accounts", player.id).GetInt("gems") == 1000 - price, 10), "the server did not take the gems");
			}
		}

		/// <summary>
		/// The master craft with a crafting token that the account keeps (given at the login): it
		/// is free, and the server takes the token (cim with no price).
		/// </summary>
		[Fact]
		public void MasterCraftWithATokenTakesTheAccountsToken()
		{
			Player player = EnterWithThrone(1000, 0);
			using (m_server)
			{
				GameServer.Record account = m_server.Store.Get("accounts", player.id);
				account.Set("superCraftingTokens", 2);
				m_server.Store.Save("accounts", account);
				GameManager.RestartGame();
				player = WaitForRestartIntoVillage();
				Assert.Equal(2, player.SuperCraftingTokens);
				Tap(player.GetHeroThroneById(player.GetHero(HeroStats.Type.Thor).GetThroneId()));
				GameStart.Perform("tap CraftButtonPrefab(Clone)");
				GameStart.Perform("tap Item Craft Menu Panel/MasterItemBuyButton");
				Assert.Equal(1000, player.GetHardCurrency());
				Assert.True(Run(() => m_server.Store.Get("accounts", player.id).GetInt("superCraftingTokens") == 1, 10), "the server did not take the token");
			}
		}

		/// <summary>
		/// The throne's hero button shows the hero's stats; the equipment tab shows the hero's
		/// item in the inventory's first frame, and a tap on it shows the item's details.
		/// </summary>
		[Fact]
		public void HeroInfoShowsTheStatsAndTheInventorysItem()
		{
			Player player = EnterWithThrone(0, 0, BasicBelt, true);
			using (m_server)
			{
				Hero thor = player.GetHero(HeroStats.Type.Thor);
				Tap(player.GetHeroThroneById(thor.GetThroneId()));
				GameStart.Perform("tap HeroButtonPrefab(Clone)");
				HeroInfoPopupBehaviour info = UnityEngine.Object.FindObjectOfType<HeroInfoPopupBehaviour>();
				Assert.True(info.isVisible, "no hero info");
				Assert.Equal("{Troop_Name_" + thor.type + "}", info.heroNameLabel.Text);
				Assert.True(info.statsPage.activeSelf && !info.equipmentPage.activeSelf, "the stats were not shown first");
				GameStart.Perform("tap equipmentButton");
				Assert.True(info.equipmentPage.activeSelf, "no equipment shown");
				Item item = thor.GetInventory().Single();
				Assert.True(Run(() => UnityEngine.Object.FindObjectsOfType<UIButton>().Any(b => b.name == "itemFramePrefab(Clone)0" && b.Data == item), 5), "the item is not in the inventory");
				GameStart.Perform("tap itemFramePrefab(Clone)0");
				ItemDetailsPopupBehaviour details = UnityEngine.Object.FindObjectOfType<ItemDetailsPopupBehaviour>();
				Assert.True(details.isVisible, "no item details");
				Assert.Equal("{level} " + item.Level, details.ItemLevel.Text);
			}
		}

		/// <summary>
		/// A new item shows its details when the hero's info is asked for; its equip button
		/// equips it (uim) and the hero's equipment shows it, which the server keeps; tapped there,
		/// its details' sell button takes it from the hero for its nectar, which the server keeps.
		/// </summary>
		[Fact]
		public void ItemIsEquippedThenSold()
		{
			Player player = EnterWithThrone(0, 0, BasicBelt, false);
			using (m_server)
			{
				Hero thor = player.GetHero(HeroStats.Type.Thor);
				Item item = thor.GetInventory().Single();
				Tap(player.GetHeroThroneById(thor.GetThroneId()));
				GameStart.Perform("tap HeroButtonPrefab(Clone)");
				ItemDetailsPopupBehaviour details = UnityEngine.Object.FindObjectOfType<ItemDetailsPopupBehaviour>();
				Assert.True(details.isVisible, "the new item was not shown");
				GameStart.Perform("tap Item Details Panel/equipButton");
				Assert.True(thor.IsItemEquiped(item));
				Assert.True(UnityEngine.Object.FindObjectOfType<HeroInfoPopupBehaviour>().equipmentPage.activeSelf, "the equipment was not shown");
				Assert.True(Run(() => Stored().GetHero(HeroStats.Type.Thor).GetEquippedItems().Any(i => i.hash == item.hash), 60), "the equipped item was not saved");
				Assert.True(Run(() => UnityEngine.Object.FindObjectsOfType<UIButton>().Any(b => b.Data == item && b.controlIsEnabled), 5), "the equipped item is not shown");
				GameStart.Perform("tap " + UnityEngine.Object.FindObjectsOfType<UIButton>().First(b => b.Data == item).name);
				Assert.True(details.isVisible, "no item details");
				int price = item.GetSellPrice(true);
				GameStart.Perform("tap Item Details Panel/sellButton");
				Assert.Empty(thor.GetInventory());
				Assert.Equal(price, player.GetNectar());
				Assert.True(Run(() => Stored().GetHero(HeroStats.Type.Thor).GetInventory().Count == 0 && Stored().GetNectar() == price, 60), "the sale was not saved");
			}
		}

		/// <summary>
		/// With the nectar containers full, the sale asks first; only on yes is the item
		/// taken from the hero.
		/// </summary>
		[Fact]
		public void ItemSaleWithFullContainersAsksFirst()
		{
			Player player = EnterWithThrone(0, WorldStats.GetInstance().GetBuildingStats(31, 1).GetCapacity(), BasicBelt, false);
			using (m_server)
			{
				Assert.Equal(player.GetNectarCapacity(), player.GetNectar());
				Hero thor = player.GetHero(HeroStats.Type.Thor);
				Tap(player.GetHeroThroneById(thor.GetThroneId()));
				GameStart.Perform("tap HeroButtonPrefab(Clone)");
				Assert.True(UnityEngine.Object.FindObjectOfType<ItemDetailsPopupBehaviour>().isVisible, "the new item was not shown");
				GameStart.Perform("tap Item Details Panel/sellButton");
				Assert.Single(thor.GetInventory());
				Assert.Equal("{message_containersfull_title}", UnityEngine.Object.FindObjectOfType<MessagePopupBehaviour>().title.Text);
				GameStart.Perform("tap Message Panel/OkButton");
				Assert.Empty(thor.GetInventory());
			}
		}

		/// <summary>A set item's sale is sent to the server (sim), whose village no longer holds it.</summary>
		[Fact]
		public void SetItemSaleIsSentToTheServer()
		{
			Player player = EnterWithThrone(0, 0, "0AE01991001C9472625928C1175A407D:1:4:0:1:0:-1", false);
			using (m_server)
			{
				Hero thor = player.GetHero(HeroStats.Type.Thor);
				Assert.Equal(Item.Rarity.Special, thor.GetInventory().Single().ItemRarity);
				Tap(player.GetHeroThroneById(thor.GetThroneId()));
				GameStart.Perform("tap HeroButtonPrefab(Clone)");
				Assert.True(UnityEngine.Object.FindObjectOfType<ItemDetailsPopupBehaviour>().isVisible, "the new item was not shown");
				GameStart.Perform("tap Item Details Panel/sellButton");
				Assert.Empty(thor.GetInventory());
				Assert.True(Run(() => Stored().GetHero(HeroStats.Type.Thor).GetInventory().Count == 0, 10), "the sale was not sent");
			}
		}

		/// <summary>
		/// The forge's improve button shows its troops and the first troop's upgrade tree; the
		/// first upgrade's leaf shows its details, whose buy button pays its beer and starts the
		/// upgrade in the forge (its smith at work), which the server's village keeps. The busy
		/// forge shows the upgrade under way, and another bought meanwhile follows its speed-up;
		/// in a new village it shows it only once no other popup is on screen.
		/// </summary>
		[Fact]
		public void TroopUpgradeIsBoughtAtTheForge()
		{
			Player player = EnterChanged(0, stored => stored.StoreCurrency(BuildingStats.BuildingProductionType.Beer, 1000), (16, 1, 0, 30, 30), ((int)Building.BUILDING_TYPE.ARMY_CAMP, 4, 0, 34, 34));
			using (m_server)
			{
				Building forge = player.forges.Single();
				int beer = player.GetBeer();
				Tap(forge);
				GameStart.Perform("tap ImproveButtonPrefab(Clone)");
				Assert.True(UnityEngine.Object.FindObjectOfType<ImprovePopupBehaviour>().isVisible, "no improvements");
				GameStart.Perform("tap leafTemplatePrefab(Clone)");
				UpgradeStats upgrade = WorldStats.GetInstance().GetTroopUpgradeStats(1)[1];
				GameStart.Perform("tap Improve Panel/DetailPanel/m_buyButton");
				Assert.Equal(Building.BuildingState.UpgradingTroop, forge.GetState());
				Assert.Same(upgrade, forge.GetCurrentUpgradeStat());
				Assert.Equal(beer - upgrade.GetUpgradeCost(), player.GetBeer());
				Assert.True(Run(() => Stored().GetForgeWithId(forge.ID).GetState() == Building.BuildingState.UpgradingTroop, 60), "the upgrade was not saved");
				// the busy forge's button shows the upgrade under way, its time left and its speed-up's gems
				GameStart.Perform("tap ShowImprovesButtonPrefab(Clone)");
				FinishUpgradePopupBehaviour finish = UnityEngine.Object.FindObjectOfType<FinishUpgradePopupBehaviour>();
				Assert.True(finish.isVisible, "no upgrade under way");
				Assert.StartsWith("[#fcffe5ff]{finish_upgrade_remaining} : ", finish.TrainingTime.Text);
				Assert.Equal(WorldStats.GetPriceForAccelerationInSeconds(forge, forge.GetCurrentActionTimeLeftInSeconds()).ToString(), finish.GemsLabel.Text);
				// its close shows the upgrades; the archers' first, bought meanwhile, waits for it, and is bought once it is sped up and its end shown
				GameStart.Perform("tap Finish Upgrade Panel/CloseButton");
				// (the lists made again take the place of the old at the frame's end)
				GameStart.Frame(false);
				GameStart.Perform("tap RadioButton " + (UIManager.ShownWidgets("RadioButton").FindIndex(b => ((TroopStats)b.GetComponent<UIRadioBtn>().Data).GetType() == 2) + 1));
				GameStart.Frame(false);
				GameStart.Perform("tap leafTemplatePrefab(Clone) 1");
				GameStart.Perform("tap Improve Panel/DetailPanel/m_buyButton");
				Assert.True(finish.isVisible, "the upgrade under way was not shown");
				GameStart.Perform("tap accelerateButton");
				Assert.True(Run(() => UnityEngine.Object.FindObjectOfType<UnitImprovedBahaviour>().isVisible, 5), "no end of the upgrade");
				GameStart.Perform("tap Unit Improved Panel/CloseButton");
				Assert.True(Run(() => forge.GetState() == Building.BuildingState.UpgradingTroop && forge.GetCurrentUpgradeStat().GetTroopType() == 2, 5), "the waiting upgrade was not bought");
				// in a new village the busy forge's upgrade under way closes to that forge's upgrades, and its speed-up ends it
				Assert.True(Run(() => Stored().GetForgeWithId(forge.ID).GetCurrentUpgradeStat()?.GetTroopType() == 2, 60), "the waiting upgrade was not saved");
				GameManager.RestartGame();
				player = WaitForRestartIntoVillage();
				forge = player.forges.Single();
				Tap(forge);
				// while another popup is on screen the forge's list does not open, nor its upgrade under way
				GameStart.Perform("tap SettingsButton");
				GameStart.Perform("tap ShowImprovesButtonPrefab(Clone)");
				Assert.False(UnityEngine.Object.FindObjectOfType<FinishUpgradePopupBehaviour>()?.isVisible == true, "an upgrade under way without its forge");
				GameStart.Perform("tap Settings/CloseButton");
				GameStart.Perform("tap ShowImprovesButtonPrefab(Clone)");
				Assert.True(UnityEngine.Object.FindObjectOfType<FinishUpgradePopupBehaviour>().isVisible, "no upgrade under way in the new village");
				GameStart.Perform("tap Finish Upgrade Panel/CloseButton");
				Assert.True(UnityEngine.Object.FindObjectOfType<ImprovePopupBehaviour>().isVisible, "no upgrades of the forge");
				GameStart.Perform("tap Improve Panel/CloseButton");
				Tap(forge);
				GameStart.Perform("tap ShowImprovesButtonPrefab(Clone)");
				GameStart.Perform("tap accelerateButton");
				Assert.True(Run(() => UnityEngine.Object.FindObjectOfType<UnitImprovedBahaviour>().isVisible, 5), "no end of the upgrade in the new village");
				Assert.NotEqual(Building.BuildingState.UpgradingTroop, forge.GetState());
			}
		}

		/// <summary>
		/// The forge's first upgrade shows its gain and the training price it adds; bought and sped
		/// up, the warrior's damage grows by that gain (as its troop info shows) and its training takes the price shown.
		/// </summary>
		[Fact]
		public void TroopUpgradeGivesTheGainAndPriceItShows()
		{
			Player player = EnterChanged(0, stored => stored.StoreCurrency(BuildingStats.BuildingProductionType.Beer, 1000), (16, 1, 0, 30, 30));
			using (m_server)
			{
				TroopUpgrade warrior = player.GetTroopUpgrade(1);
				int damage = warrior.GetDamageWithUpgrade(), price = warrior.GetTrainingCost();
				Tap(player.forges.Single());
				GameStart.Perform("tap ImproveButtonPrefab(Clone)");
				GameStart.Perform("tap leafTemplatePrefab(Clone)");
				Func<string, string> label = name => ((SpriteText)typeof(ImproveDetailsBehaviour).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
					.GetValue(UnityEngine.Object.FindObjectOfType<ImproveDetailsBehaviour>())).Text;
				Assert.Contains("(+50%)", label("m_upgradeLabel"));
				int added = int.Parse(System.Text.RegularExpressions.Regex.Match(label("m_trainingLabel"), @"\+(\d+) ").Groups[1].Value);
				GameStart.Perform("tap Improve Panel/DetailPanel/m_buyButton");
				GameStart.Perform("tap Improve Panel/CloseButton");
				Assert.True(Run(() => UnityEngine.Object.FindObjectsOfType<UIButton>().Any(b => b.name == "AccelerateButtonPrefab(Clone)"), 5), "no speed-up button");
				GameStart.Perform("tap AccelerateButtonPrefab(Clone)");
				Assert.True(Run(() => warrior.GetDamageWithUpgrade() == damage * 3 / 2, 10), "the damage did not grow");
				Assert.Equal(price + added, warrior.GetTrainingCost());
				// the training's troop info shows the grown damage
				ArmyJobsTests.ShowTraining();
				GameStart.Perform("tap InfoButton");
				Assert.StartsWith("{DAM}: " + damage * 3 / 2, UnityEngine.Object.FindObjectOfType<TroopInfoPopupBehaviour>().ProgressBars[2].Text);
			}
		}

		/// <summary>
		/// D: a hero one point of experience short of his next level wins a mission; back in the
		/// village the level-up popup shows him at his new level with the stats it raised, and its ok
		/// opens his info.
		/// </summary>
		[Fact]
		public void HeroLevelUpIsShownAfterTheBattle()
		{
			Player player = EnterChanged(0, stored =>
			{
				stored.AddHero(HeroStats.Type.Thor);
				stored.AddHeroToNewThrone(stored.GetFullMapCache()[30, 30].ID);
				Hero hero = stored.GetHero(HeroStats.Type.Thor);
				hero.AddXp(WorldStats.GetInstance().GetHeroStats(HeroStats.Type.Thor).GetXpForLevel(hero.GetLevel() + 1) - 1);
			}, ((int)Building.BUILDING_TYPE.VALHALLA, 1, 0, 30, 30));
			using (m_server)
			{
				Hero thor = player.GetHero(HeroStats.Type.Thor);
				Assert.Equal(1, thor.GetLevel());
				BattleJobsTests.OpenAttackPanel();
				GameStart.Perform("tap LevelFlag1");
				GameStart.Perform("tap QButton");
				BattleJobsTests.FightToTheSummary();
				GameStart.Perform("tap LeaveBattleButton");
				Assert.True(Run(() => Application.loadedLevel == GameManager.EDIT_SCENE && UnityEngine.Object.FindObjectsOfType<BuildingEditBehaviour>().Length > 0, 60), "no village");
				HeroLevelUpPopupBehaviour popup = UnityEngine.Object.FindObjectOfType<HeroLevelUpPopupBehaviour>();
				Assert.True(Run(() => popup.isVisible, 10), "no level-up popup");
				thor = GameManager.GetPlayerData().GetHero(HeroStats.Type.Thor);
				Assert.Equal("{" + thor.GetName() + "_leveled_up}", popup.infoText.Text);
				Assert.Equal(thor.GetLevel().ToString(), popup.levelNumber.Text);
				Assert.True(thor.GetLevel() > 1);
				Assert.Contains(UnityEngine.Object.FindObjectsOfType<SpriteText>(), t => t.name == "Value Label" && t.transform.parent.parent == popup.heroStatHolder.transform && t.Text.Contains("+"));
				GameStart.Perform("tap Hero LevelUp Popup/okButton");
				Assert.False(popup.isVisible);
				Assert.True(UnityEngine.Object.FindObjectOfType<HeroInfoPopupBehaviour>().isVisible, "no hero info");
			}
		}

		/// <summary>
		/// With a battle artifact active, the battle shows the artifact's bonus (its description)
		/// once the first troop is released, not before.
		/// </summary>
		[Fact]
		public void ActiveBattleArtifactsBonusIsShownWhenTheBattleStarts()
		{
			Player player = EnterChanged(0, stored =>
			{
				stored.Artifacts.Add(new Artifact(Craft.CraftingType.MasterArtifact, (int)Artifact.Type.Battle));
				stored.Artifacts.Activate(stored, Artifact.GenerateFromHash("0AE01991001C9472625928C1175A407D", stored.Artifacts));
			});
			using (m_server)
			{
				BattleArtifact artifact = player.Artifacts.GetActiveBattle();
				Assert.NotNull(artifact);
				GameStart.Perform("key F12");
				GameStart.Frame(false);
				GameStart.Perform("b_selfattack");
				GameStart.Perform("key Escape");
				Assert.True(Run(() => Application.loadedLevel == GameManager.FIGHT_SCENE && ImportantGameObjectHolder.attackMapManager != null, 30), "no battle");
				AttackUIManager ui = UnityEngine.Object.FindObjectOfType<AttackUIManager>();
				Assert.False(ui.NextOponentButton.gameObject.activeSelf || ui.PrevOponentButton.gameObject.activeSelf, "a guild war's opponent buttons show");
				Assert.False(ui.BattleArtifactInfo.GetComponent<UIPanel>().gameObject.activeSelf && ui.BattleArtifactInfo.Text.Length > 0, "the bonus was shown before the battle");
				Assert.True(Run(() =>
				{
					GameStart.Perform("click 40 40");
					return GameManager.GetBattleContext().State == BattleContext.BattleState.Attacking;
				}, 10), "no troop was released");
				Assert.True(Run(() => ui.BattleArtifactInfo.Text.Contains("{Loot_Artifact_Bonus}"), 5), "no bonus shown");
				Assert.Contains(artifact.GetDescription(), ui.BattleArtifactInfo.Text);
			}
		}
	}
}
