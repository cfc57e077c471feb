using System.IO;
using System.Linq;
using GamePlayer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The developer console's commands typed into the running game (key F12 opens it, a typed
	/// line runs), each doing what its help says to the village, the battle and the server.
	/// </summary>
	public class ConsoleJobsTests : GameRun, System.IDisposable
	{
		/// <summary>Closes the console (its state outlives the game) before the game ends.</summary>
		void System.IDisposable.Dispose()
		{
			GameStart.Perform("key Escape");
			GameStart.Frame(false);
			Dispose();
		}

		GameServer.Server NewServer()
		{
			return new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root);
		}

		/// <summary>Enters the village and opens the console (Escape first closes one left open).</summary>
		SOLNOZO.Model.Player ConsoleInVillage(GameServer.Server server)
		{
			SOLNOZO.Model.Player player = EnterVillage(server);
			GameStart.Perform("key Escape");
			GameStart.Frame(false);
			GameStart.Perform("key F12");
			GameStart.Frame(false);
			return player;
		}

		/// <summary>Types the line and returns what the console's log gained.</summary>
		static string Type(string line)
		{
			string before = ConsoleEcho.Text;
			Assert.True(GameStart.Perform(line));
			GameStart.Frame(true);
			return ConsoleEcho.Added(before);
		}

		static SOLNOZO.Model.Player Stored(GameServer.Server server, int id)
		{
			return SOLNOZO.Model.Player.FromStringV01(server.Village(id), false);
		}

		static int Count(SOLNOZO.Model.Player player, int type)
		{
			int n;
			return player.GetTroopsCountPerType().TryGetValue(type, out n) ? n : 0;
		}

		static int Buildings(SOLNOZO.Model.Player player, int type)
		{
			return player.map.Cast<SOLNOZO.Model.Building>().Count(b => b != null && b.GetType() == type && b.GetState() != SOLNOZO.Model.Building.BuildingState.Deleted);
		}

		/// <summary>
		/// The console's own commands and those that only print: the textures in memory, the debug
		/// log switch, memory numbers, a polynomial's values (asked for when missing), the editor-only
		/// item stats, a quest step while no quest is loaded; clear empties the log.
		/// </summary>
		[Fact]
		public void PrintingCommandsAnswerInTheConsole()
		{
			using (var server = NewServer())
			{
				ConsoleInVillage(server);
				Assert.Contains("Total: ", Type("r_dumpTextures"));
				bool debugLog = Debug.isDebugBuild;
				Assert.Contains("debug log : " + !debugLog, Type("toggledebuglog"));
				Assert.Equal(!debugLog, Debug.isDebugBuild);
				Assert.Contains("debug log : " + debugLog, Type("toggledebuglog"));
				Assert.Contains("mono heap size: ", Type("memstats"));
				// 2x + 1 at 1..3
				string values = Type("m_printpolyval 2;1 1 3");
				Assert.Contains("Value for x = 1 is 3", values);
				Assert.Contains("Value for x = 3 is 7", values);
				Assert.Contains("Insufficient arguments", Type("m_printpolyval"));
				Assert.Contains("This is avaliable only in Unity Editor", Type("h_showItem"));
				Assert.Contains("No active quest", Type("p_progressQuest"));
				Type("clear");
				Assert.Equal(string.Empty, ConsoleEcho.Text);
			}
		}

		/// <summary>
		/// p_addhero unlocks a hero once; h_setlevel sets one hero's level or all heroes'; a set item
		/// for the unlocked hero is printed serialized. The heroes reach the server with the next save.
		/// </summary>
		[Fact]
		public void HeroCommandsUnlockAndLevelHeroes()
		{
			using (var server = NewServer())
			{
				SOLNOZO.Model.Player player = ConsoleInVillage(server);
				Assert.Contains("You've unlocked hero: Fenrir", Type("p_addhero 1"));
				Assert.Contains("Hero already unlocked", Type("p_addhero 1"));
				Assert.Contains("Level set for a hero", Type("h_setlevel 7 1"));
				Assert.Equal(7, player.GetHero(SOLNOZO.Model.HeroStats.Type.Fenrir).GetLevel());
				Assert.Contains("You don't have a hero of this type", Type("h_setlevel 7 2"));
				Assert.Contains("Level set for all heroes", Type("h_setlevel 4"));
				Assert.All(player.heroes, h => Assert.Equal(4, h.GetLevel()));
				Assert.Contains("Syntax error", Type("h_setlevel"));
				Assert.Contains("Belt for Fenrir hashed = \"", Type("p_getsetitem 0 1"));
				Assert.True(Run(() => Stored(server, player.id).GetHero(SOLNOZO.Model.HeroStats.Type.Fenrir)?.GetLevel() == 4, 60), "the hero was not saved");
			}
		}

		/// <summary>
		/// p_addtroop stores troops in the taverns and shows them in the village; the guild house
		/// takes p_addguildtroop's troops; p_updatetemplates sets a
		/// tavern's army template. All of it reaches the server with the next save.
		/// </summary>
		[Fact]
		public void TroopCommandsFillTheTavernsAndTheGuildHouse()
		{
			using (var server = NewServer())
			{
				SOLNOZO.Model.Player player = ConsoleInVillage(server);
				int warriors = Count(player, 1);
				int shown = Object.FindObjectsOfType<TroopEditBehaviour>().Length;
				Assert.Contains("Troop succesfully added", Type("p_addtroop 1 2"));
				Assert.Equal(warriors + 2, Count(player, 1));
				Assert.Equal(shown + 2, Object.FindObjectsOfType<TroopEditBehaviour>().Length);
				Assert.Contains("Troop ID unsupported", Type("p_addtroop 99"));
				Assert.Contains("Syntax error", Type("p_addtroop"));

				// the new village has a guild house
				Assert.Contains("Troop succesfully added to guildhouse", Type("p_addguildtroop 1"));
				Assert.Equal(1, player.GetGuildTroopsCountPerType()[1]);

				Assert.Contains("Insufficient arguments", Type("p_updatetemplates 1 0"));
				int tavern = player.GetTaverns()[0].ID;
				Assert.Contains("Template updated", Type("p_updatetemplates " + tavern + " 0 Raid%2%1;5$2;3"));
				Assert.Equal(5, player.ArmyTemplates[tavern][0].Troops[0].Amount);

				Assert.True(Run(() =>
				{
					SOLNOZO.Model.Player stored = Stored(server, player.id);
					return Count(stored, 1) == warriors + 2 && stored.GetGuildTroopsCountPerType().ContainsKey(1) && stored.ArmyTemplates[tavern].Count == 1;
				}, 60), "the troops were not saved");
			}
		}

		/// <summary>
		/// p_addbuilding and p_addgrave put buildings and graves on free ground of the village, shown
		/// there and saved on the server; g_drawgrid 1 draws the map's grid and g_drawgrid 0 takes it away.
		/// </summary>
		[Fact]
		public void MapCommandsAddBuildingsAndGravesAndDrawTheGrid()
		{
			using (var server = NewServer())
			{
				SOLNOZO.Model.Player player = ConsoleInVillage(server);
				int mills = Buildings(player, 5);
				int graves = Buildings(player, 23);
				Assert.Contains("Building added!", Type("p_addbuilding 5"));
				Assert.Contains("2 graves added!", Type("p_addgrave 2"));
				Assert.Contains("Wrong number of arguments", Type("p_addgrave"));
				Assert.Equal(mills + 1, Buildings(player, 5));
				Assert.Equal(graves + 2, Buildings(player, 23));
				Assert.Equal(mills + 1, Object.FindObjectsOfType<BuildingEditBehaviour>().Count(b => b.GetBuildingData().GetType() == 5));

				var grid = typeof(MapManager).GetField("architectGridContainer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
				Type("g_drawgrid 1");
				Assert.NotNull(grid.GetValue(ImportantGameObjectHolder.editMapManager));
				Type("g_drawgrid 0");
				Assert.Null(grid.GetValue(ImportantGameObjectHolder.editMapManager));
				Assert.Contains("Syntax error", Type("g_drawgrid"));

				Assert.True(Run(() => Buildings(Stored(server, player.id), 5) == mills + 1 && Buildings(Stored(server, player.id), 23) == graves + 2, 60), "the buildings were not saved");
			}
		}

		/// <summary>
		/// getserverinfo asks the server for its information again and takes its answer (here a new
		/// environment); changeurl quits the game and points it at the given server.
		/// </summary>
		[Fact]
		public void ServerCommandsAskTheServerAndChangeIt()
		{
			using (var server = NewServer())
			{
				ConsoleInVillage(server);
				File.AppendAllText(Path.Combine(server.Store.Root, "settings.txt"), "environment=staging\n");
				Type("getserverinfo");
				Assert.True(Run(() => GameManager.Instance.ServerEnviroment == "staging", 10), "the server's information was not taken");
				Assert.True(GameManager.IsServerInfoAvailable);

				string other = "http://127.0.0.1:" + FreePort() + "/";
				Type("changeurl " + other);
				Assert.True(EngineLoop.QuitRequested);
				Assert.Equal(other, GameManager.BaseUrl);
			}
		}

		/// <summary>
		/// b_selfattack starts a test battle against a copy of the player's own village; b_replay
		/// answers that no battle is stored or that it is not finished, and b_replay -id asks the
		/// server for a battle: a stored one is replayed, a missing one gives the server's message.
		/// </summary>
		[Fact]
		public void BattleCommandsAttackTheOwnVillageAndReplayStoredBattles()
		{
			using (var server = NewServer())
			{
				SOLNOZO.Model.Player player = ConsoleInVillage(server);
				Assert.Contains("No battle stored currently.", Type("b_replay"));
				Type("b_selfattack 1");
				Assert.True(Run(() => Application.loadedLevel == GameManager.FIGHT_SCENE, 10), "no battle");
				SOLNOZO.Model.BattleContext battle = GameManager.GetBattleContext();
				Assert.True(battle.isTestBattle && battle.isFakeBattle);
				Assert.Equal(1, battle.guildBattleDifficulty);
				Assert.Equal(-player.id, battle.Defender.id);
				Assert.Equal(Buildings(player, 1), Buildings(battle.Defender, 1));
				Assert.Contains("Current battle is not finished.", Type("b_replay"));
				Assert.Contains("Wrong arguments", Type("b_replay x"));
				Assert.Contains("This is avaliable only in Unity Editor", Type("b_replay -f"));

				Type("b_replay -id 404");
				MessagePopupBehaviour message = GameObject.Find("Message Panel").GetComponent<MessagePopupBehaviour>();
				Assert.True(Run(() => message.isVisible, 10), "no message");
				Assert.Equal("Replay not available", message.bodyText.Text);

				long id = server.Store.NextId("battles");
				server.Store.WriteText("battles", id, battle.SerializeToStringV02());
				Type("b_replay -id " + id);
				Assert.True(Run(() => GameManager.GetBattleContext() != battle && GameManager.GetBattleContext().isReplay, 10), "no replay");
				Assert.Equal(-player.id, GameManager.GetBattleContext().Defender.id);
				Assert.True(Run(() => Application.loadedLevel == GameManager.FIGHT_SCENE && ImportantGameObjectHolder.attackMapManager != null, 10), "the replay did not load");
			}
		}

		/// <summary>
		/// o_getpackoffer asks the server for the offer (sld) and the game keeps what it answers as
		/// the current sale; a bonus offer shows in its own popup, a row per bonus, whose artifact's
		/// details button (the only one) shows its details.
		/// </summary>
		[Fact]
		public void PackOfferCommandFetchesTheServersOffer()
		{
			using (var server = NewServer())
			{
				ConsoleInVillage(server);
				File.WriteAllText(Path.Combine(server.Store.Root, "sale.txt"), "9#1#1#4.99#500#400#2;0;500%1;1;5%7;0123456789ABCDEF;3;1;2##Pack#0#-1#0#Pack#Pack#Gems#Now#0");
				try
				{
					Type("o_getpackoffer 101");
					Assert.True(Run(() => SpecialOfferPopupBehaviour.CachedSaleData?.Id == 9, 10), "no offer");
					Assert.Equal(SpecialOffer.OfferType.BonusOffer, SpecialOfferPopupBehaviour.CachedSaleData.Type);
					Assert.Equal(500, SpecialOfferPopupBehaviour.CachedSaleData.Options[0].OfferedGems);
					BonusOfferPopupBehaviour popup = UnityEngine.Object.FindObjectOfType<BonusOfferPopupBehaviour>();
					Assert.True(Run(() => popup.isVisible, 10), "no bonus offer");
					Assert.Equal(3, popup.m_itemsInContainer.Count(row => row != null && row.GetComponent<BonusItem>() != null));
					Assert.False(UnityEngine.Object.FindObjectOfType<SaleOfferPopupBehaviour>().isVisible);
					Assert.Single(UIManager.ShownWidgets("m_infoButton"));
					GameStart.Perform("tap m_infoButton");
					Assert.True(UnityEngine.Object.FindObjectOfType<ArtifactDetailsPopupBehaviour>().isVisible, "no artifact details");
					// an offer without its end time keeps its one language's titles
					File.WriteAllText(Path.Combine(server.Store.Root, "sale.txt"), "10#1#1#4.99#500#400#2;0;500##Pack#0#-1#0#Pack#Pack#Gems#Now");
					Type("o_getpackoffer 101");
					Assert.True(Run(() => SpecialOfferPopupBehaviour.CachedSaleData?.Id == 10, 10), "no second offer");
					Assert.Equal("Pack", SpecialOfferPopupBehaviour.CachedSaleData.MainTitle());
				}
				finally
				{
					SpecialOfferPopupBehaviour.CachedSaleData = null;
				}
			}
		}

		/// <summary>
		/// o_boardgamecontent puts the exclusive board game building in the player's hand to place and
		/// takes the redeem button away.
		/// </summary>
		[Fact]
		public void BoardgameContentCommandGivesTheExclusiveBuilding()
		{
			using (var server = NewServer())
			{
				ConsoleInVillage(server);
				Type("o_boardgamecontent");
				Assert.True(ImportantGameObjectHolder.editUIManager.IsBuyMode());
				Assert.Equal(42, ImportantGameObjectHolder.editMapManager.GetSelectedBuilding().GetBuildingData().GetType());
				Assert.False(ImportantGameObjectHolder.editUIManager.RedeemCodeButton.gameObject.activeSelf);
			}
		}
	}
}
