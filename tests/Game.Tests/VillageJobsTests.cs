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
	/// <summary>The village's jobs (area B), from the program's start against the game-server stand-in.</summary>
	public class VillageJobsTests : GameRun
	{
		GameServer.Server m_server;

		GameServer.Server NewServer()
		{
			return m_server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), UnityEngine.Resources.Root);
		}

		/// <summary>The village the server stand-in holds for the player.</summary>
		Player Stored(int id)
		{
			return Player.FromStringV01(m_server.Village(id), false);
		}

		/// <summary>The server's gem count of the player's account.</summary>
		void SetGems(int id, int gems)
		{
			GameServer.Record account = m_server.Store.Get("accounts", id);
			account.Set("gems", gems);
			m_server.Store.Save("accounts", account);
		}

		/// <summary>The server's village of the player changed as given; the game then logs in again.</summary>
		Player StoreAndLogIn(int id, Action<Player> change)
		{
			Player stored = Stored(id);
			change(stored);
			m_server.Store.WriteText("players", id, stored.SerializeToStringV01());
			return LogInAgain();
		}

		/// <summary>A later login: the game restarts and enters the village the server gives back.</summary>
		static Player LogInAgain()
		{
			GameManager.RestartGame();
			Assert.True(Run(() => Application.loadedLevel == GameManager.LOADING_SCENE, 10), "no restart");
			Assert.True(Run(() => Application.loadedLevel == GameManager.EDIT_SCENE
				&& UnityEngine.Object.FindObjectsOfType<BuildingEditBehaviour>().Length > 0, 60), "the village was not built again");
			return GameManager.GetPlayerData();
		}

		static Building First(Player player, Building.BUILDING_TYPE type)
		{
			return player.map.Cast<Building>().First(b => b != null && b.GetType() == (int)type);
		}

		static Building ById(Player player, int id)
		{
			return player.map.Cast<Building>().FirstOrDefault(b => b != null && b.ID == id);
		}

		/// <summary>A tap on the building where the screen shows it: the map selects it and its buttons come in.</summary>
		internal static void TapBuilding(Building building)
		{
			BuildingEditBehaviour shown = UnityEngine.Object.FindObjectsOfType<BuildingEditBehaviour>().First(b => b.GetBuildingData() == building);
			// the middle of the ground it stands on
			Point at = building.GetMapPosition();
			Click(at.X + building.GetWidth() / 2, at.Y + building.GetWidth() / 2);
			Assert.True(Run(() => ImportantGameObjectHolder.editMapManager.GetSelectedBuilding() == shown, 5), "the building was not selected");
		}

		/// <summary>A tap on the screen where it shows the village's map square.</summary>
		static void Click(int x, int y)
		{
			Vector3 point = OnScreen(x, y);
			GameStart.Perform(FormattableString.Invariant($"click {point.x} {point.y}"));
		}

		/// <summary>A drag on the screen from where it shows one map square to where it shows another.</summary>
		static void Drag(int x1, int y1, int x2, int y2)
		{
			Vector3 from = OnScreen(x1, y1), to = OnScreen(x2, y2);
			GameStart.Perform(FormattableString.Invariant($"drag {from.x} {from.y} {to.x} {to.y}"));
		}

		static Vector3 OnScreen(int x, int y)
		{
			return Camera.main.WorldToScreenPoint(WorldStats.MapToScreen(x, y, 1) + ImportantGameObjectHolder.editMapManager.transform.localPosition);
		}

		/// <summary>The autosave's next village on the server stand-in.</summary>
		bool Saved(Func<Player, bool> holds, int id)
		{
			return Run(() => holds(Stored(id)), 60);
		}

		/// <summary>
		/// A gold mine that has produced for two hours (full) is tapped, which collects it
		/// (EditUIManager.Collect, as its collect button does): what it made is added to the player's
		/// gold, the top bar counts up to it, the autosave stores it and a later login gets it back.
		/// </summary>
		[Fact]
		public void CollectAddsTheMinesGoldWhichALaterLoginGetsBack()
		{
			using (NewServer())
			{
				int id = EnterVillage(m_server).id;
				Player player = StoreAndLogIn(id, v => typeof(Building).GetField("lastCollectedTimestampInMilliseconds", BindingFlags.NonPublic | BindingFlags.Instance)
					.SetValue(First(v, Building.BUILDING_TYPE.RESOURCE_1), GameManager.GetTimeNowInMiliseconds() - 2 * 3600000));
				Building mine = First(player, Building.BUILDING_TYPE.RESOURCE_1);
				int gold = player.GetGold(), made = mine.GetCurrentProductionQuantity(null);
				Assert.Equal(mine.GetCapacity(), made);
				TapBuilding(mine);
				Assert.True(Run(() => player.GetGold() >= gold + made, 5), "no gold collected");
				Assert.Equal(0, mine.GetCurrentProductionQuantity(null));
				Assert.True(Run(() => UnityEngine.Object.FindObjectOfType<EditUIManager>().GoldProgressBar.Text.Replace(" ", "") == player.GetGold().ToString(), 10), "the top bar does not show the gold");
				Assert.True(Saved(v => v.GetGold() == player.GetGold(), id), "the gold was not saved");
				Assert.Equal(gold + made, LogInAgain().GetGold());
			}
		}

		/// <summary>
		/// A gem tree beside the village (moved on screen in the stored village) is tapped;
		/// its remove button takes its cost and a builder, and once its time is up the tree is gone
		/// from the map and the scene and its gems come in; the architect mode opens after it.
		/// The saved village has it no more at the next login.
		/// </summary>
		[Fact]
		public void RemovedGemTreeGivesGemsAndIsGoneAtTheNextLogin()
		{
			using (NewServer())
			{
				int id = EnterVillage(m_server).id;
				Player player = StoreAndLogIn(id, v => Assert.True(v.MoveBuilding(ById(v, 13).GetMapPosition(), new Point(27, 27))));
				Building tree = ById(player, 13);
				int gold = player.GetGold(), builders = player.GetBuildersAvailable();
				TapBuilding(tree);
				GameStart.Perform("tap DeleteButtonPrefab(Clone)");
				Assert.Equal(Building.BuildingState.Deleting, tree.GetState());
				Assert.Equal(gold - WorldStats.GetInstance().GetBuildingStats(tree.GetType(), tree.GetLevel()).GetDeleteCost(), player.GetGold());
				Assert.Equal(builders - 1, player.GetBuildersAvailable());
				Assert.True(Run(() => ById(player, 13) == null && !UnityEngine.Object.FindObjectsOfType<BuildingEditBehaviour>().Any(b => b.GetBuildingData() == tree), 30), "the tree was not removed");
				// A gem tree cut down gives the gems the server drew (ctg), which the account keeps
				Assert.True(Run(() => player.GetHardCurrency() > 0 && m_server.Store.Get("accounts", id).GetInt("gems") == player.GetHardCurrency(), 20), "the tree gave no gems");
				Assert.True(Saved(v => ById(v, 13) == null, id), "the village without the tree was not saved");
				// The architect mode opens without the removed tree
				GameStart.Perform("tap OrganizeButton");
				Assert.True(UnityEngine.Object.FindObjectOfType<EditUIManager>().IsArchitectMode(), "no architect mode");
				Assert.Null(ById(LogInAgain(), 13));
			}
		}

		/// <summary>
		/// A gold mine at the town hall's highest level for it shows in the upgrade popup that
		/// it can't go further, with no upgrade button. The town hall's upgrade button pays the next
		/// level's cost and starts its upgrade with a builder, which the server is told of (tup). The
		/// speed-up button it then shows ends it at once (acc; under a quarter of an hour it costs no
		/// gems): the town hall is at its new level, which is saved, and a later login gets that level.
		/// (The upgrade lasts 20 s on the clock, the autosave comes 30 s of game time after the login:
		/// which comes first depends on the frames' speed, so no save of the upgrade under way is awaited.)
		/// </summary>
		[Fact]
		public void UpgradeThenSpeedUpEndsTheUpgradeAtOnce()
		{
			using (NewServer())
			{
				int id = EnterVillage(m_server).id;
				SetGems(id, 100);
				Player player = LogInAgain();
				UpgradePopupBehaviour popup = UnityEngine.Object.FindObjectOfType<UpgradePopupBehaviour>();
				TapBuilding(First(player, Building.BUILDING_TYPE.RESOURCE_1));
				GameStart.Perform("tap UpgradeButtonPrefab(Clone)");
				Assert.True(popup.isVisible && popup.NotAvailableFrame.activeSelf && !popup.UpgradeButton.gameObject.activeSelf, "the mine's upgrade was offered");
				popup.Close();
				Assert.True(Run(() => !popup.isVisible, 5), "the popup stayed");

				Building hall = First(player, Building.BUILDING_TYPE.HABITAT_LEVEL0);
				BuildingStats next = WorldStats.GetInstance().GetBuildingStats(hall.GetType(), 2);
				int gold = player.GetGold(), builders = player.GetBuildersAvailable();
				TapBuilding(hall);
				GameStart.Perform("tap UpgradeButtonPrefab(Clone)");
				Assert.True(popup.isVisible && popup.UpgradeButton.gameObject.activeSelf, "no upgrade offered");
				GameStart.Perform("tap UpgradeButton");
				Assert.Equal(Building.BuildingState.Upgrading, hall.GetState());
				Assert.Equal(gold - next.GetBuildCost(), player.GetGold());
				Assert.Equal(builders - 1, player.GetBuildersAvailable());
				Assert.True(Run(() => m_server.Store.ReadList("logs", id).Any(l => l.Contains(" tup ")), 5), "the upgrade was not sent");
				// With the builder busy, another upgrade offers the builders' popup, whose close button closes it and spends nothing
				BuyMoreResourcesPopupBehaviour noBuilder = UnityEngine.Object.FindObjectOfType<BuyMoreResourcesPopupBehaviour>();
				void UpgradeTheCamp()
				{
					TapBuilding(First(player, Building.BUILDING_TYPE.ARMY_CAMP));
					GameStart.Perform("tap UpgradeButtonPrefab(Clone)");
					GameStart.Perform("tap UpgradeButton");
					Assert.True(Run(() => noBuilder.isVisible && noBuilder.Title.Text == "{buymore_no_builder}", 5), "no builders' popup");
				}
				UpgradeTheCamp();
				GameStart.Perform("tap BuyMoreResources/CloseButton");
				Assert.True(Run(() => !noBuilder.isVisible, 5), "the builders' popup stayed");
				// its buy-a-builder button shows the builder's hut in the shop, its buy button blinking; the transaction ends, so the next one opens the popup again
				UpgradeTheCamp();
				GameStart.Perform("tap Button 1");
				ShopDetailPopupBehaviour shop = UnityEngine.Object.FindObjectOfType<ShopDetailPopupBehaviour>();
				Assert.True(Run(() => shop.isVisible && !noBuilder.isVisible, 5), "no shop for a builder");
				Assert.NotNull(((Component)shop.selectableList.GetItem(7)).transform.Find("ResourcesShop7").GetComponent<FadingSprite>());
				shop.Close();
				Assert.True(Run(() => !shop.isVisible, 5), "the shop stayed");
				UpgradeTheCamp();
				GameStart.Perform("tap BuyMoreResources/CloseButton");
				TapBuilding(hall);

				// what is left of a building's time under a quarter of an hour is sped up for free
				Assert.Equal(0, WorldStats.GetPriceForAccelerationInSeconds(hall, hall.GetCurrentActionTimeLeftInSeconds(), null));
				Assert.True(Run(() => UnityEngine.Object.FindObjectsOfType<UIButton>().Any(b => b.name == "AccelerateButtonPrefab(Clone)"), 5), "no speed-up button");
				GameStart.Perform("tap AccelerateButtonPrefab(Clone)");
				Assert.True(Run(() => hall.GetLevel() == 2 && hall.GetState() == Building.BuildingState.Normal, 5), "the upgrade did not end");
				Assert.Equal(100, player.GetHardCurrency());
				Assert.True(Saved(v => First(v, Building.BUILDING_TYPE.HABITAT_LEVEL0).GetLevel() == 2, id), "the new level was not saved");
				Assert.Equal(2, First(LogInAgain(), Building.BUILDING_TYPE.HABITAT_LEVEL0).GetLevel());
			}
		}

		/// <summary>
		/// A wall's row button selects its row; the upgrade popup's button upgrades the three walls
		/// at once for the price of all, and the server's village keeps them at the new level.
		/// </summary>
		[Fact]
		public void RowOfWallsIsUpgradedAtOnce()
		{
			using (NewServer())
			{
				int id = EnterVillage(m_server).id;
				Player player = StoreAndLogIn(id, v =>
				{
					First(v, Building.BUILDING_TYPE.HABITAT_LEVEL0).level.Set(2);
					v.StoreCurrency(BuildingStats.BuildingProductionType.Beer, 1000);
					for (int x = 30; x < 33; x++)
						Assert.NotNull(v.InsertBuilding(new Building((int)Building.BUILDING_TYPE.WALL, 1, 0, x, 30, 0, 0, 0, false)));
				});
				Building[] walls = new[] { 30, 31, 32 }.Select(x => player.map[x, 30]).ToArray();
				int beer = player.GetBeer();
				TapBuilding(walls[0]);
				GameStart.Perform("tap SelectRowOfWallPrefab(Clone)");
				GameStart.Perform("tap UpgradeButtonPrefab(Clone)");
				GameStart.Perform("tap UpgradeButton");
				Assert.Equal(beer - 3 * WorldStats.GetInstance().GetBuildingStats(walls[0].GetType(), 2).GetBuildCost(), player.GetBeer());
				Assert.True(Run(() => walls.All(w => w.GetLevel() == 2), 5), "the walls were not upgraded");
				Assert.True(Saved(v => new[] { 30, 31, 32 }.All(x => v.map[x, 30].GetLevel() == 2), id), "the new levels were not saved");
			}
		}

		/// <summary>
		/// A building's info button shows the info popup with the building's bars: a mine its
		/// production per hour, its capacity and its health.
		/// </summary>
		[Fact]
		public void InfoButtonShowsTheBuildingsFigures()
		{
			using (NewServer())
			{
				Player player = EnterVillage(m_server);
				InfoPopupBehaviour popup = UnityEngine.Object.FindObjectOfType<InfoPopupBehaviour>();
				Building mine = First(player, Building.BUILDING_TYPE.RESOURCE_1);
				TapBuilding(mine);
				GameStart.Perform("tap InfoButtonPrefab(Clone)");
				Assert.True(popup.isVisible, "no info popup");
				Assert.Contains(mine.GetProductionRatePerHour().ToString(), popup.ProgressBars[0].Text);
				Assert.Equal("{info_building_cap} (" + mine.GetCapacity() + ")", popup.ProgressBars[1].Text);
				Assert.StartsWith("{info_building_hp} (", popup.ProgressBars[2].Text);
				Assert.False(popup.troopList.gameObject.activeSelf);
			}
		}

		/// <summary>
		/// With less gold than a tree's removal costs, its remove button leaves the tree, the gold and the
		/// builders as they were and offers the missing gold; bought with gems, the removal starts with it.
		/// </summary>
		[Fact]
		public void TreeRemovalWaitsForTheMissingGoldBoughtWithGems()
		{
			using (NewServer())
			{
				int id = EnterVillage(m_server).id;
				SetGems(id, 100);
				Player player = StoreAndLogIn(id, v =>
				{
					Assert.True(v.MoveBuilding(ById(v, 13).GetMapPosition(), new Point(27, 27)));
					v.SpendCurrency(BuildingStats.BuildingProductionType.Gold, v.GetGold() - 5);
				});
				Building tree = ById(player, 13);
				int builders = player.GetBuildersAvailable();
				Assert.True(WorldStats.GetInstance().GetBuildingStats(tree.GetType(), tree.GetLevel()).GetDeleteCost() > 5);
				TapBuilding(tree);
				GameStart.Perform("tap DeleteButtonPrefab(Clone)");
				Run(() => false, 1);
				Assert.Equal(Building.BuildingState.Normal, tree.GetState());
				Assert.Equal(5, player.GetGold());
				Assert.Equal(builders, player.GetBuildersAvailable());
				GameStart.Perform("tap BuyMoreResources/Frame0/Button");
				Assert.Equal(Building.BuildingState.Deleting, tree.GetState());
				Assert.Equal(0, player.GetGold());
				Assert.True(player.GetHardCurrency() < 100, "no gems paid");
			}
		}

		/// <summary>
		/// The online bonus button shows the day's next bonus (the gems of the table's first
		/// one, whose wait is over), whose claim toggle shows its mark; its collect button gives them: the server adds them to the
		/// account (cbg) and the saved village is at the day's next bonus. A bonus of troops (a
		/// table's row given them, with no wait) opens the choice where they go, with their icon:
		/// the boats take them, and the saved village holds them.
		/// </summary>
		[Fact]
		public void OnlineBonusGivesItsGemsAndMovesToTheNextBonus()
		{
			using (NewServer())
			{
				int id = EnterVillage(m_server).id;
				OnlineBonusStats first = WorldStats.GetInstance().GetOnlineBonusStats(0, 1, false);
				Player player = StoreAndLogIn(id, v => typeof(Player).GetProperty("BonusTimestampInMiliseconds").SetValue(v, GameManager.GetTimeNowInMiliseconds() - first.GetCooldownInMilis()));
				int gems = player.GetHardCurrency();
				typeof(WorldStats).GetField("onlineBonusStats", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(WorldStats.GetInstance(),
					OnlineBonusStats.Load("Id\tTownhallLevel\tCooldown\tBonusType\tField1\tField2\tField3\tField4\n0\t0\t0\t2\t2\t5\t0\t0\n1\t0\t0\t1\t1\t5\t0\t0"));
				GameStart.Perform("tap BonusButton");
				OnlineBonusPopupBehaviour popup = UnityEngine.Object.FindObjectOfType<OnlineBonusPopupBehaviour>();
				Assert.True(popup.isVisible, "no bonus popup");
				// the row's claim toggle puts its mark on and takes it off
				Transform mark = UIManager.ShownWidgets("m_claimButton").Single().transform.Find("Select");
				bool marked = mark.gameObject.activeSelf;
				GameStart.Perform("tap m_claimButton");
				Assert.NotEqual(marked, mark.gameObject.activeSelf);
				GameStart.Perform("tap m_claimButton");
				Assert.Equal(marked, mark.gameObject.activeSelf);
				GameStart.Perform("tap m_collectButton");
				Assert.Equal(gems + 5, player.GetHardCurrency());
				Assert.Equal(1, player.BonusCurrent);
				Assert.True(Run(() => m_server.Store.Get("accounts", id).GetInt("gems") == gems + 5, 10), "the server did not add the gems");
				Assert.True(Saved(v => v.BonusCurrent == 1, id), "the next bonus was not saved");
				int troops = player.GetTotalStoredTroopsSpaceUsage();
				GameStart.Perform("tap BonusButton");
				GameStart.Perform("tap m_collectButton");
				Assert.True(UnityEngine.Object.FindObjectOfType<BonusTroopChoicePanel>().isVisible, "no choice for the troops");
				Assert.Equal(new[] { "TroopIcon0" }, UnityEngine.Object.FindObjectsOfType<BonusTroopIcon>().Where(i => UIManager.IsShown(i.gameObject)).Select(i => i.name));
				GameStart.Perform("tap m_buttonBoats");
				Assert.Equal(troops + 5, player.GetTotalStoredTroopsSpaceUsage());
				Assert.True(Saved(v => v.BonusCurrent == 2 && v.GetTotalStoredTroopsSpaceUsage() == troops + 5, id), "the troops were not saved in the boats");
			}
		}

		/// <summary>
		/// A boost tower's boost button shows its three boosts; the critical one, confirmed,
		/// starts the first switch (free, and over at once): the tower gives the critical boost, its
		/// builder is free again and the autosave stores the boost.
		/// </summary>
		[Fact]
		public void BoostTowerSwitchesToTheChosenBoost()
		{
			using (NewServer())
			{
				int id = EnterVillage(m_server).id;
				Player player = StoreAndLogIn(id, v => Assert.NotNull(v.InsertBuilding(new Building((int)Building.BUILDING_TYPE.CRYSTALARIUM, 1, 0, 27, 27, 0, 0, 0, false))));
				Building tower = First(player, Building.BUILDING_TYPE.CRYSTALARIUM);
				int builders = player.GetBuildersAvailable();
				TapBuilding(tower);
				GameStart.Perform("tap BoostButtonPrefab(Clone)");
				GameStart.Perform("tap BoostCritButtonPrefab(Clone)");
				GameStart.Perform("tap ConfirmationPanel/OKButton");
				Assert.Equal(Building.BuildingState.SwitchingBoost, tower.GetState());
				Assert.True(Run(() => tower.GetBoostType() == Building.BoostType.Critical, 10), "the boost did not switch");
				Assert.Equal(builders, player.GetBuildersAvailable());
				Assert.True(Saved(v => First(v, Building.BUILDING_TYPE.CRYSTALARIUM).GetBoostType() == Building.BoostType.Critical, id), "the boost was not saved");
			}
		}

		/// <summary>
		/// The organize button starts the architect mode; a building dragged there to a free
		/// square (the finger rests on it a moment, which picks it up) moves there; the save button
		/// keeps the new map and ends the mode, and the autosave (organizing=1) stores the moved building.
		/// </summary>
		[Fact]
		public void ArchitectModeMovesABuildingWhichTheSaveKeeps()
		{
			using (NewServer())
			{
				Player player = EnterVillage(m_server);
				Building mine = First(player, Building.BUILDING_TYPE.RESOURCE_1);
				GameStart.Perform("tap OrganizeButton");
				EditUIManager ui = UnityEngine.Object.FindObjectOfType<EditUIManager>();
				Assert.True(ui.IsArchitectMode(), "no architect mode");
				// the finger lands once the village's intro has zoomed in (on a phone a hundred wider than its closest zoom)
				Assert.True(Run(() => Camera.main.orthographicSize == GameSettings.Get<float>(GameSettings.Type.ZoomIn) + 100, 10), "the intro zoom did not end");
				Point at = mine.GetMapPosition();
				Drag(at.X + mine.GetWidth() / 2, at.Y + mine.GetWidth() / 2, 27 + mine.GetWidth() / 2, 27 + mine.GetWidth() / 2);
				Assert.True(Run(() => mine.GetMapPosition().X == 27 && mine.GetMapPosition().Y == 27, 5), "the mine was not moved");
				GameStart.Perform("tap AMSaveButton");
				Assert.False(ui.IsArchitectMode(), "the architect mode did not end");
				Assert.True(Saved(v => First(v, Building.BUILDING_TYPE.RESOURCE_1).GetMapPosition().X == 27, player.id), "the moved mine was not saved");
			}
		}

		/// <summary>
		/// In the architect mode the remove mode stashes the gold mine, whose row in the stash puts
		/// it back to be placed on a free square and accepted; a wall's row (four walls in a line) is
		/// selected and flipped; the save keeps the new places. A second visit stashes everything, puts
		/// the town hall back and leaves without saving: the village is as saved.
		/// </summary>
		[Fact]
		public void ArchitectModeStashesFlipsAndSavesOrLeavesWithoutSaving()
		{
			using (NewServer())
			{
				int id = EnterVillage(m_server).id;
				Player player = StoreAndLogIn(id, v =>
				{
					for (int y = 20; y < 24; y++)
						Assert.NotNull(v.InsertBuilding(new Building((int)Building.BUILDING_TYPE.WALL, 1, 0, 30, y, 0, 0, 0, false)));
				});
				Building mine = First(player, Building.BUILDING_TYPE.RESOURCE_1);
				Func<Player, bool> newPlaces = v => First(v, Building.BUILDING_TYPE.RESOURCE_1).GetMapPosition().X == 27
					&& v.map.Cast<Building>().Count(b => b != null && b.IsWall() && b.GetMapPosition().Y == 22 && b.GetMapPosition().X >= 29) == 4;
				GameStart.Perform("tap OrganizeButton");
				Assert.True(Run(() => Camera.main.orthographicSize == GameSettings.Get<float>(GameSettings.Type.ZoomIn) + 100, 10), "the intro zoom did not end");
				GameStart.Perform("tap AMRemoveModeButton");
				TapMapAt(mine, mine.GetMapPosition().X, mine.GetMapPosition().Y);
				GameStart.Perform("tap AMRemoveModeButton");
				Assert.False(UnityEngine.Object.FindObjectsOfType<BuildingEditBehaviour>().Any(b => b.gameObject.activeInHierarchy && b.GetBuildingData() == mine), "the mine was not stashed");
				GameStart.Perform("tap button");
				TapMapAt(mine, 27, 27);
				GameStart.Perform("tap AMAcceptButton");
				Assert.Equal(27, mine.GetMapPosition().X);
				TapMapAt(player.map[30, 20], 30, 20);
				GameStart.Perform("tap AMSelectRowButton");
				GameStart.Perform("tap AMFlipRowButton");
				Assert.True(newPlaces(player), "the walls were not flipped");
				GameStart.Perform("tap AMSaveButton");
				Assert.True(Saved(newPlaces, id), "the new places were not saved");
				// the second visit
				GameStart.Perform("tap OrganizeButton");
				GameStart.Perform("tap AMRemoveAllButton");
				Assert.True(Run(() => !UnityEngine.Object.FindObjectsOfType<BuildingEditBehaviour>().Any(b => b.gameObject.activeInHierarchy && b.GetBuildingData().IsWall()), 5), "nothing was stashed");
				GameStart.Perform("tap button 1");
				GameStart.Perform("tap AMAcceptButton");
				GameStart.Perform("tap AMExitButton");
				GameStart.Perform("tap ConfirmationPanel/OKButton");
				Assert.True(Run(() => newPlaces(GameManager.GetPlayerData()) && UnityEngine.Object.FindObjectsOfType<BuildingEditBehaviour>().Count(b => b.gameObject.activeInHierarchy && b.GetBuildingData().IsWall()) == 8, 5), "the village did not come back");
				Run(() => false, 10);
				Assert.True(newPlaces(Stored(id)), "the stored village changed");
			}
		}

		/// <summary>A tap on the map at the middle of the building's ground put at that square (the finger comes up before the hold that would pick it up), and the frames that take it.</summary>
		static void TapMapAt(Building building, int x, int y)
		{
			Click(x + building.GetWidth() / 2, y + building.GetWidth() / 2);
			Run(() => false, 1);
		}

		/// <summary>
		/// A town hall whose upgrade ends shows, once the screen is free, the town hall popup
		/// with its new level and the list of what the level unlocks; its OK button closes it.
		/// </summary>
		[Fact]
		public void EndedTownhallUpgradeShowsTheNewLevelAndItsUnlocks()
		{
			using (NewServer())
			{
				int id = EnterVillage(m_server).id;
				StoreAndLogIn(id, v => Assert.Equal(1, v.UpgradeBuilding(First(v, Building.BUILDING_TYPE.HABITAT_LEVEL0))));
				TownhallUpPopupBehaviour popup = UnityEngine.Object.FindObjectOfType<TownhallUpPopupBehaviour>();
				Assert.True(Run(() => popup.isVisible, 60), "no town hall popup");
				Assert.Equal("2", popup.Level.Text);
				Assert.True(popup.UnlockList.selectableList.Count > 0, "no unlocks listed");
				GameStart.Perform("tap Townhall Up Panel/ButtonOk");
				Assert.True(Run(() => !popup.isVisible, 5), "the popup stayed");
			}
		}

		/// <summary>
		/// A town hall upgrade without the gold for it offers to buy what is missing; its button
		/// buys the gold for gems, which the server takes (buy, the gold refill's shop id), and the
		/// upgrade starts with that gold.
		/// </summary>
		[Fact]
		public void MissingGoldIsBoughtWithGemsAndTheUpgradeStarts()
		{
			using (NewServer())
			{
				int id = EnterVillage(m_server).id;
				SetGems(id, 100);
				Player player = StoreAndLogIn(id, v => v.SpendCurrency(BuildingStats.BuildingProductionType.Gold, v.GetGold()));
				Building hall = First(player, Building.BUILDING_TYPE.HABITAT_LEVEL0);
				int cost = WorldStats.GetInstance().GetBuildingStats(hall.GetType(), 2).GetBuildCost();
				int price = WorldStats.GetPriceForCurrencyQuantity(ShopStats.Currency.Gold, cost, player.AbGroup);
				TapBuilding(hall);
				GameStart.Perform("tap UpgradeButtonPrefab(Clone)");
				GameStart.Perform("tap UpgradeButton");
				BuyMoreResourcesPopupBehaviour offer = UnityEngine.Object.FindObjectOfType<BuyMoreResourcesPopupBehaviour>();
				Assert.True(offer.isVisible, "nothing offered");
				Assert.Equal(Building.BuildingState.Normal, hall.GetState());
				GameStart.Perform("tap BuyMoreResources/Frame0/Button");
				Assert.Equal(Building.BuildingState.Upgrading, hall.GetState());
				Assert.Equal(0, player.GetGold());
				Assert.Equal(100 - price, player.GetHardCurrency());
				Assert.True(Run(() => m_server.Store.Get("accounts", id).GetInt("gems") == 100 - price, 10), "the server did not take the gems");
			}
		}

		/// <summary>
		/// A trap that has gone off (a hammer trap put in the stored village unarmed) shows its
		/// rearm buttons; the rearm button pays its gold and arms it, which the autosave stores.
		/// </summary>
		[Fact]
		public void RearmButtonPaysTheGoldAndArmsTheTrap()
		{
			using (NewServer())
			{
				int id = EnterVillage(m_server).id;
				Player player = StoreAndLogIn(id, v => Assert.NotNull(v.InsertBuilding(new Building((int)Building.BUILDING_TYPE.BLACK_SMITH, 1, 0, 27, 27, 0, 0, 0, false) { LivesCounter = -1 })));
				Building trap = First(player, Building.BUILDING_TYPE.BLACK_SMITH);
				int gold = player.GetGold();
				TapBuilding(trap);
				GameStart.Perform("tap RearmMenuButtonPrefab(Clone)");
				GameStart.Perform("tap RearmButtonPrefab(Clone)");
				Assert.Equal(0, trap.LivesCounter);
				Assert.Equal(gold - WorldStats.GetInstance().GetRearmBuildingStats(trap.GetType()).GetBuildCost(), player.GetGold());
				Assert.True(Saved(v => First(v, Building.BUILDING_TYPE.BLACK_SMITH).LivesCounter == 0, id), "the armed trap was not saved");
			}
		}

		/// <summary>Two traps that have gone off (a hammer and an ice trap, unarmed), put in the stored village.</summary>
		static void GoneOffTraps(Player village)
		{
			foreach (var type in new[] { Building.BUILDING_TYPE.BLACK_SMITH, Building.BUILDING_TYPE.COMMANDCENTER })
				Assert.NotNull(village.InsertBuilding(new Building((int)type, 1, 0, type == Building.BUILDING_TYPE.BLACK_SMITH ? 27 : 29, 27, 0, 0, 0, false) { LivesCounter = -1 }));
		}

		/// <summary>The lives of the two traps GoneOffTraps put in the village.</summary>
		static int[] GoneOffLives(Player village)
		{
			return new[] { Building.BUILDING_TYPE.BLACK_SMITH, Building.BUILDING_TYPE.COMMANDCENTER }.Select(t => First(village, t).LivesCounter).ToArray();
		}

		/// <summary>
		/// Two traps gone off show the rearm dialog at login; closed, it comes again from a trap's
		/// rearm-all button, whose instant rearm pays the traps' gold and arms both, which the autosave stores.
		/// </summary>
		[Fact]
		public void RearmDialogAtLoginAndFromTheRearmAllButtonArmsTheTraps()
		{
			using (NewServer())
			{
				int id = EnterVillage(m_server).id;
				Player player = StoreAndLogIn(id, GoneOffTraps);
				RearmTrapsDialogBehaviour dialog = UnityEngine.Object.FindObjectOfType<RearmTrapsDialogBehaviour>();
				Assert.True(Run(() => dialog.isVisible, 30), "no rearm dialog at login");
				GameStart.Perform("tap RearmTrapsDialog/CloseButton");
				Assert.True(Run(() => !dialog.isVisible, 5), "the dialog stayed");
				int gold = player.GetGold();
				TapBuilding(First(player, Building.BUILDING_TYPE.BLACK_SMITH));
				GameStart.Perform("tap RearmMenuButtonPrefab(Clone)");
				GameStart.Perform("tap RearmAllButtonPrefab(Clone)");
				Assert.True(dialog.isVisible, "the rearm-all button showed no dialog");
				GameStart.Perform("tap InstantRearmAllButton");
				Assert.Equal(new[] { 0, 0 }, GoneOffLives(player));
				Assert.Equal(gold - 2 * WorldStats.GetInstance().GetRearmBuildingStats((int)Building.BUILDING_TYPE.BLACK_SMITH).GetBuildCost(), player.GetGold());
				Assert.True(Saved(v => GoneOffLives(v).All(l => l == 0), id), "the armed traps were not saved");
			}
		}

		/// <summary>
		/// The rearm dialog's automatic rearm takes the gems it shows and gives the traps gone
		/// off their full lives; the server takes the gems and stores the lives.
		/// </summary>
		[Fact]
		public void AutoRearmTakesTheGemsShownAndArmsTheTraps()
		{
			using (NewServer())
			{
				int id = EnterVillage(m_server).id;
				SetGems(id, 500);
				Player player = StoreAndLogIn(id, GoneOffTraps);
				RearmTrapsDialogBehaviour dialog = UnityEngine.Object.FindObjectOfType<RearmTrapsDialogBehaviour>();
				Assert.True(Run(() => dialog.isVisible, 30), "no rearm dialog at login");
				int price = player.GetTrapsRearmCostInGems(Building.TRAPS_AUTO_REARM_MAX);
				Assert.StartsWith(price + " ", dialog.AutoRearmAllButton.transform.Find("Label").GetComponent<SpriteText>().Text);
				GameStart.Perform("tap AutoRearmAllButton");
				Assert.Equal(500 - price, player.GetHardCurrency());
				Assert.Equal(new[] { Building.TRAPS_AUTO_REARM_MAX, Building.TRAPS_AUTO_REARM_MAX }, GoneOffLives(player));
				Assert.True(Run(() => m_server.Store.Get("accounts", id).GetInt("gems") == 500 - price, 10), "the server did not take the gems");
				Assert.True(Saved(v => GoneOffLives(v).All(l => l == Building.TRAPS_AUTO_REARM_MAX), id), "the lives were not saved");
			}
		}

		/// <summary>
		/// A finger dragged across the village scrolls it: the map moves with the finger (at
		/// least as far, as it glides on once let go) and the tap selects nothing.
		/// </summary>
		[Fact]
		public void DragScrollsTheVillage()
		{
			using (NewServer())
			{
				EnterVillage(m_server);
				Transform map = ImportantGameObjectHolder.editMapManager.transform;
				Vector3 before = map.position;
				float moved = (Camera.main.ScreenToWorldPoint(new Vector3(600, 300, 0)) - Camera.main.ScreenToWorldPoint(new Vector3(500, 300, 0))).x;
				GameStart.Perform("drag 600 300 500 300");
				Assert.True(Run(() => before.x - map.position.x >= moved, 5), "the village did not scroll");
				Assert.Null(ImportantGameObjectHolder.editMapManager.GetSelectedBuilding());
			}
		}

		/// <summary>
		/// A town hall upgrade that ends with the XP the player lacked for the next level
		/// shows the level-up popup with the new level; its OK button closes it.
		/// </summary>
		[Fact]
		public void XpOfAnEndedUpgradeShowsTheLevelUpPopup()
		{
			using (NewServer())
			{
				int id = EnterVillage(m_server).id;
				Player player = StoreAndLogIn(id, v =>
				{
					v.AddExperience(v.GetExpForLevel(v.GetLevel()) - v.GetExp() - 1);
					Assert.Equal(1, v.UpgradeBuilding(First(v, Building.BUILDING_TYPE.HABITAT_LEVEL0)));
				});
				LevelUpPopupBehaviour popup = UnityEngine.Object.FindObjectOfType<LevelUpPopupBehaviour>();
				Assert.True(Run(() => popup.isVisible, 60), "no level-up popup");
				Assert.Equal(2, player.GetLevel());
				Assert.Equal("2", popup.Level.Text);
				GameStart.Perform("tap Level Up Panel/ButtonOk");
				Assert.True(Run(() => !popup.isVisible, 5), "the popup stayed");
			}
		}

		/// <summary>
		/// Two fingers spread apart on the village zoom it in (the camera shows less of it) as
		/// far as the game's closest zoom; pinched together they zoom it out again.
		/// </summary>
		[Fact]
		public void PinchZoomsTheVillage()
		{
			using (NewServer())
			{
				EnterVillage(m_server);
				float before = Camera.main.orthographicSize;
				GameStart.Perform("pinch 640 360 100 600");
				Assert.True(Run(() => Camera.main.orthographicSize == GameSettings.Get<float>(GameSettings.Type.ZoomIn), 5), "the village was not zoomed in");
				GameStart.Perform("pinch 640 360 600 100");
				Assert.True(Run(() => Camera.main.orthographicSize >= before, 5), "the village was not zoomed out");
				Assert.Null(ImportantGameObjectHolder.editMapManager.GetSelectedBuilding());
			}
		}

		/// <summary>
		/// A new player's tutorial, once its battle is won and the village entered, plays the
		/// fake attack: four zombies come at the village's cannon, which shoots them down; then the
		/// tutorial ends.
		/// </summary>
		[Fact]
		public void TutorialDefendsTheVillageAgainstZombies()
		{
			using (NewServer())
			{
				SignInAsGuest(m_server);
				Assert.True(Run(() => UnityEngine.Object.FindObjectOfType<Cutscene>()?.button.GetComponent<FadingSprite>() != null, 60), "no tutorial cutscene");
				GameStart.Perform("tap button");
				Assert.True(Run(() => GameManager.Instance.GetTutorialCommandNumber() == 3, 30), "the tutorial did not reach its battle");
				GameStart.Perform("click 40 40");
				Assert.True(Run(() => GameObject.Find("LeaveBattleButton")?.activeInHierarchy == true, 60), "no battle summary");
				GameStart.Perform("tap LeaveBattleButton");
				Assert.True(Run(() => UnityEngine.Object.FindObjectsOfType<TutoTroopBehaviour>().Length == 4, 60), "no zombies came");
				Assert.True(Run(() => ImportantGameObjectHolder.editMapManager.canonBuilding.attackMode, 5), "the cannon does not defend");
				Assert.True(GameManager.GetPlayerData().IsInTutorial());
				Assert.True(Run(() => !GameManager.GetPlayerData().IsInTutorial(), 60), "the tutorial did not end");
				Assert.Empty(UnityEngine.Object.FindObjectsOfType<TutoTroopBehaviour>());
			}
		}

		/// <summary>
		/// A new player whose village is on the undead map (map type 1): its ground (MapUndead)
		/// loads into the village, where the tutorial's zombies then come at the cannon.
		/// </summary>
		[Fact]
		public void UndeadMapLoadsAndTheZombiesComeOnIt()
		{
			using (NewServer())
			{
				SignInAsGuest(m_server);
				Assert.True(Run(() => UnityEngine.Object.FindObjectOfType<Cutscene>()?.button.GetComponent<FadingSprite>() != null, 60), "no tutorial cutscene");
				GameStart.Perform("tap button");
				Assert.True(Run(() => GameManager.Instance.GetTutorialCommandNumber() == 3, 30), "the tutorial did not reach its battle");
				GameManager.GetPlayerData().mapType = 1;
				GameStart.Perform("click 40 40");
				Assert.True(Run(() => GameObject.Find("LeaveBattleButton")?.activeInHierarchy == true, 60), "no battle summary");
				GameStart.Perform("tap LeaveBattleButton");
				Assert.True(Run(() => ImportantGameObjectHolder.editMapManager?.transform.Find("MapUndead(Clone)") != null, 60), "no undead ground");
				Assert.True(Run(() => UnityEngine.Object.FindObjectsOfType<TutoTroopBehaviour>().Length == 4, 60), "no zombies came");
			}
		}

		/// <summary>
		/// A player who has won the first mission wins the second from the attack panel; back
		/// in the village the popup that PvP is open shows, and its OK button closes it.
		/// </summary>
		[Fact]
		public void SecondMissionWonShowsThatPvpIsOpen()
		{
			using (NewServer())
			{
				int id = EnterVillage(m_server).id;
				var missions = new Missions();
				missions.AddLevelInfo(new Missions.LevelInfo { stars = 3 });
				missions.SetLastLevel(1);
				m_server.Store.WriteText("missions", id, missions.SerializeToStringV01());
				LogInAgain();
				GameStart.Perform("tap ButtonsRightPanel/AttackButton");
				GameStart.Perform("tap LevelFlag2");
				GameStart.Perform("tap QButton");
				BattleJobsTests.FightToTheSummary();
				GameStart.Perform("tap LeaveBattleButton");
				Assert.True(Run(() => UnityEngine.Object.FindObjectOfType<PvpUnlockPopupBehaviour>()?.isVisible == true, 60), "no PvP popup");
				PvpUnlockPopupBehaviour popup = UnityEngine.Object.FindObjectOfType<PvpUnlockPopupBehaviour>();
				GameStart.Perform("tap Pvp Unlock Panel/ButtonOk");
				Assert.True(Run(() => !popup.isVisible, 5), "the popup stayed");
			}
		}

		/// <summary>
		/// A forge whose troop improvement ended while the player was away shows at the next
		/// login the popup of the improved troop, with the improvement and its XP, which the player
		/// gets.
		/// </summary>
		[Fact]
		public void EndedTroopImprovementShowsItsPopupAndGivesItsXp()
		{
			using (NewServer())
			{
				int id = EnterVillage(m_server).id;
				UpgradeStats upgrade = WorldStats.GetInstance().GetTroopUpgradeStats(1)[1];
				int xp = 0;
				Player player = StoreAndLogIn(id, v =>
				{
					// a forge (type 16) improving the warriors since an hour ago
					Building forge = v.InsertBuilding(new Building(16, 1, 0, 27, 27, 0, 0, 0, false));
					v.StoreCurrency(BuildingStats.BuildingProductionType.Beer, upgrade.GetUpgradeCost());
					Assert.Equal(1, v.UpgradeTroopStats(forge, upgrade));
					typeof(Building).GetField("actionStartedTimestampInMilliseconds", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(forge, GameManager.GetTimeNowInMiliseconds() - 3600000);
					xp = v.GetExp();
				});
				UnitImprovedBahaviour popup = UnityEngine.Object.FindObjectOfType<UnitImprovedBahaviour>();
				Assert.True(Run(() => popup.isVisible, 10), "no improvement popup");
				Assert.Equal("+" + upgrade.GetXpForUpgrade() + " {xp}", popup.xpTekst.Text);
				Assert.Equal(xp + upgrade.GetXpForUpgrade(), player.GetExp());
			}
		}
	}
}
