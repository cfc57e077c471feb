using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using SOLNOZO.Model;
using TD.Session;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The game's own requests, sent through its NetworkManager and HTTPProtocol to the server
	/// stand-in started in this process on a free loopback port.
	/// </summary>
	public class GameServerTests : IDisposable
	{
		private readonly string data = Path.Combine(Path.GetTempPath(), "gs-test-" + Guid.NewGuid().ToString("N"));
		private readonly string resources;
		private readonly GameServer.Server server;
		private readonly NetworkManager network;

		public GameServerTests()
		{
			resources = Path.Combine(data, "resources");
			Directory.CreateDirectory(resources);
			EnsureWorldStats();
			// The village's leading fields in the game's format (version|id|name|gems|xp|level|crowns|
			// shield|map version|map width|map height|...), read back by the game's own Player.
			Player start = Player.FromStringV01("V0.1|0|Newcomer|250|0|1|0|0|V0.21|0|0|0|0|0|0|0|", false);
			File.WriteAllText(Path.Combine(resources, "NewPlayer.txt"), start.SerializeToStringV01());

			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			server = new GameServer.Server(port, Path.Combine(data, "state"), resources);
			server.Start();
			GameManager.BaseUrl = server.Url;
			network = GameManager.Instance.GetNetworkManager();
		}

		public void Dispose()
		{
			// the game's own objects (GameManager and its NetworkManager) stay, as they do in the game
			server.Dispose();
			Directory.Delete(data, true);
		}

		/// <summary>
		/// The requests read the game's version from WorldStats; while the tables are not in
		/// Resources, an empty WorldStats with a version stands in.
		/// </summary>
		private static void EnsureWorldStats()
		{
			FieldInfo instance = typeof(WorldStats).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
			if (instance.GetValue(null) != null || UnityEngine.Resources.Load("Stats/TroopStats") != null)
			{
				return;
			}
			WorldStats stats = (WorldStats)RuntimeHelpers.GetUninitializedObject(typeof(WorldStats));
			typeof(WorldStats).GetField("version", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(stats, "1.0");
			instance.SetValue(null, stats);
		}

		private static void Wait(Func<bool> done)
		{
			Assert.True(EngineLoop.Run(done, 20), "no reply in time");
		}

		private AuthRequest Login(string device)
		{
			AuthRequest reply = null;
			network.LoginUserByDeviceId(device, null, "t", r => reply = r);
			Wait(() => reply != null);
			Assert.Equal(Request.ResultType.Success, reply.Result);
			return reply;
		}

		[Fact]
		public void ServerInfoNamesTheServerItselfAndTheLocalChat()
		{
			ServerInfoRequest reply = null;
			network.GetServerInfo(r => reply = r);
			Wait(() => reply != null);
			Assert.Equal(Request.ResultType.Success, reply.Result);
			Assert.Equal(server.Url, reply.GameServerURL);
			Assert.Equal("127.0.0.1", reply.ChatServerIP);
			Assert.NotEqual("prod", reply.ServerEnvironment);
		}

		[Fact]
		public void DeviceLoginCreatesTheAccountOnceAndANewSessionEachTime()
		{
			AuthRequest first = Login("device-a");
			AuthRequest second = Login("device-a");
			AuthRequest other = Login("device-b");
			Assert.Equal(first.Token.UserID, second.Token.UserID);
			Assert.NotEqual(first.Token.SessionID, second.Token.SessionID);
			Assert.NotEqual(first.Token.UserID, other.Token.UserID);
		}

		[Fact]
		public void SavedVillageComesBackWithTheServersGems()
		{
			int id = Login("device-a").Token.UserID;
			PlayerDataRequest loaded = null;
			network.GetPlayerData(id, r => loaded = r);
			Wait(() => loaded != null);
			Assert.Equal(Request.ResultType.Success, loaded.Result);
			Assert.Equal(id, loaded.PlayerData.id);
			Assert.Equal(250, loaded.PlayerData.GetHardCurrency());

			Player village = loaded.PlayerData;
			village.pseudo = "Builder";
			village.StoreHardCurrency(99999);
			PlayerDataRequest saved = null;
			network.UpdatePlayerData(village, r => saved = r);
			Wait(() => saved != null);
			Assert.Equal(Request.ResultType.Success, saved.Result);

			PlayerDataRequest again = null;
			network.GetPlayerData("Builder", r => again = r);
			Wait(() => again != null);
			Assert.Equal(id, again.PlayerData.id);
			Assert.Equal(250, again.PlayerData.GetHardCurrency());
		}

		[Fact]
		public void CreatedGuildHasItsFounderAsMaster()
		{
			int id = Login("device-a").Token.UserID;
			GuildDataRequest created = null;
			network.CreateGuild("Northmen", 3, 0, false, 0, r => created = r);
			Wait(() => created != null);
			Assert.Equal(Request.ResultType.Success, created.Result);

			GuildDataRequest loaded = null;
			network.GetGuildData(created.GuildId, r => loaded = r);
			Wait(() => loaded != null);
			Assert.Equal("Northmen", loaded.GuildData.Name);
			Assert.Single(loaded.GuildData.Members);
			Assert.Equal(id, loaded.GuildData.Members[0].id);
			Assert.Equal(Guild.GUILD_MASTER, loaded.GuildData.Members[0].guildRole);
		}

		[Fact]
		public void RandomOpponentIsAnotherStoredPlayer()
		{
			int defender = Login("device-b").Token.UserID;
			Login("device-a");
			BattleDataRequest battle = null;
			network.GetRandomBattleData(0, 1, 1, r => battle = r);
			Wait(() => battle != null);
			Assert.Equal(Request.ResultType.Success, battle.Result);
			Assert.Equal(defender, battle.Battle.Defender.id);
		}

		[Fact]
		public void RandomOpponentWithNobodyElseIsNoData()
		{
			Login("device-a");
			BattleDataRequest battle = null;
			network.GetRandomBattleData(0, 1, 1, r => battle = r);
			Wait(() => battle != null);
			Assert.Equal(Request.ResultType.Error, battle.Result);
			Assert.Equal(Request.ERROR_NO_DATA, battle.ErrorCode);
		}

		/// <summary>
		/// Gives the server the game's own definitions of these Resources folders.
		/// </summary>
		private void CopyResources(params string[] folders)
		{
			foreach (string folder in folders)
			{
				Directory.CreateDirectory(Path.Combine(resources, folder));
				foreach (string file in Directory.GetFiles(Path.Combine(Resources.Root, folder), "*.txt"))
				{
					File.Copy(file, Path.Combine(resources, folder, Path.GetFileName(file)));
				}
			}
		}

		[Fact]
		public void CurrentQuestIsReadByTheGamesQuestWithItsChaptersAndItsMap()
		{
			CopyResources("Quests", "Maps");
			Login("device-a");
			QuestRequest first = null;
			network.GetQuest(r => first = r);
			Wait(() => first != null);
			Assert.Equal(Request.ResultType.Success, first.Result);
			Quest quest = first.RecievedData;
			Assert.Equal(1, quest.Id);
			Assert.Equal(3, quest.Chapters.Count);
			Assert.Equal(Chapter.Type.Training, quest.Chapters[0].GetChapter(0).GetChapterType());
			Assert.Equal(2, quest.Chapters[0].GetChapter(0).GetRequirements());
			Assert.Equal(4, quest.Chapters[0].GetChapter(5).GetRequirements());
			Assert.Equal(Chapter.Type.PvpStar, quest.Chapters[1].GetChapter(0).GetChapterType());
			Assert.Equal(24, quest.Chapters[1].TimeToEnter);
			Assert.Equal(TimeSpan.FromHours(96), quest.EndDate - quest.StartDate);
			Assert.False(quest.HasEnded());

			QuestRequest again = null;
			network.GetQuest(r => again = r);
			Wait(() => again != null);
			Assert.Equal(quest.StartDate, again.RecievedData.StartDate);

			AdventureChapter adventure = (AdventureChapter)quest.Chapters[2].GetChapter(0);
			QuestRequest map = null;
			network.GetMap(adventure.GetMapId(), r => map = r);
			Wait(() => map != null);
			Assert.Equal(Request.ResultType.Success, map.Result);
			Assert.True(map.ReceivedBattle.isQuestMap);
			Assert.Equal(adventure.GetMapId(), map.ReceivedBattle.Defender.id);
		}

		[Fact]
		public void WrongSessionIsSessionExpired()
		{
			AuthRequest login = Login("device-a");
			login.Token.SessionID = "not-the-session";
			PlayerDataRequest loaded = null;
			network.GetPlayerData(login.Token.UserID, r => loaded = r);
			Wait(() => loaded != null);
			Assert.Equal(Request.ResultType.Error, loaded.Result);
			Assert.True(loaded.SessionExpired);
		}
		private GuildQuestRequest GuildQuest(Action<OnGuildQuestRequestCompleteHandler> send)
		{
			GuildQuestRequest reply = null;
			send(r => reply = r);
			Wait(() => reply != null);
			return reply;
		}

		private int CreateGuild()
		{
			GuildDataRequest created = null;
			network.CreateGuild("Northmen", 3, 0, false, 0, r => created = r);
			Wait(() => created != null);
			return created.GuildId;
		}

		/// <summary>
		/// Attacks a node of the run and ends the battle as the map gave it (the defender's village
		/// unchanged); the reply of the map names its defender.
		/// </summary>
		private int WinGuildQuestMap(GuildQuestProgress progress, GuildQuestMap.Node node, int guild, int attacker)
		{
			GuildQuestRequest battle = GuildQuest(r => network.GetGuildQuestsMap(progress.m_id, node.m_mapIndex, node.m_id, r));
			Assert.Equal(Request.ResultType.Success, battle.Result);
			PlayerDataRequest own = null;
			network.GetPlayerData(attacker, r => own = r);
			Wait(() => own != null);
			battle.m_BattleContext.Attacker = own.PlayerData;
			GuildQuestRequest finished = GuildQuest(r => network.FinishGuildQuestsMap(progress.m_id, node.m_mapIndex, node.m_id, guild, 0, battle.m_BattleContext, r));
			Assert.Equal(Request.ResultType.Success, finished.Result);
			return battle.m_BattleContext.Defender.id;
		}

		[Fact]
		public void GuildQuestMapWonInBattleIsFinishedInTheQuestsProgress()
		{
			CopyResources("GuildQuests");
			int defender = Login("device-b").Token.UserID;
			int attacker = Login("device-a").Token.UserID;
			int guild = CreateGuild();
			Assert.Equal(1, GuildQuest(r => network.StartGuildQuests(guild, 1, 0, r)).m_questId);
			GuildQuestProgress progress = GuildQuest(r => network.GetCurrentGuildQuestsProgress(guild, null, r)).m_questProgress;
			GuildQuestMap map = GuildQuest(r => network.GetGuildQuestsData(progress.m_questId, r)).m_guildQuest.m_map;
			GuildQuestMap.Node node = map.m_nodes[map.GetListOfAttackableMapIds(progress)[0]];

			Assert.Equal(defender, WinGuildQuestMap(progress, node, guild, attacker));

			GuildQuestProgress after = GuildQuest(r => network.GetGuildQuestsProgress(progress.m_id, null, r)).m_questProgress;
			Assert.True(after.m_mapsProgresses[node.m_id].IsFinished());
			Assert.Equal(1, after.CountMapsAttacks());
			Assert.Single(GuildQuest(r => network.GetGuildQuestsAttacks(progress.m_id, r)).m_attacksDictionary[node.m_id]);
		}

		[Fact]
		public void GuildQuestWonGivesTheGuildExperienceTheMembersItsGiftsAndAPlaceInTheRanking()
		{
			CopyResources("GuildQuests");
			Login("device-b");
			int attacker = Login("device-a").Token.UserID;
			int guild = CreateGuild();
			GuildQuest(r => network.StartGuildQuests(guild, 1, 0, r));
			GuildQuestProgress progress = GuildQuest(r => network.GetCurrentGuildQuestsProgress(guild, null, r)).m_questProgress;
			GuildQuest quest = GuildQuest(r => network.GetGuildQuestsData(progress.m_questId, r)).m_guildQuest;
			foreach (GuildQuestMap.Node node in quest.m_map.m_nodes.Where(n => n.m_type == GuildQuestMap.Node.VillageType.stronghold))
			{
				WinGuildQuestMap(progress, node, guild, attacker);
			}

			GuildDataRequest head = null;
			network.GetGuildData(guild, r => head = r);
			Wait(() => head != null);
			Assert.Equal(quest.GetExperienceForQuest(0), head.GuildData.experience);
			PlayerDataRequest member = null;
			network.GetPlayerData(attacker, r => member = r);
			Wait(() => member != null);
			Assert.Contains(member.PlayerData.gifts, g => g.type == Gift.GiftType.GuildQuestStart && g.gid == guild);
			Assert.Contains(member.PlayerData.gifts, g => g.type == Gift.GiftType.GuildQuestEnd && g.win && g.questId == 1);

			GuildDataRequest ranking = null;
			network.GetGuildQuestRankTable(r => ranking = r);
			Wait(() => ranking != null);
			Assert.Equal(guild, Assert.Single(ranking.ExpeditionRanking).GuildID);
		}

		[Fact]
		public void GuildQuestProgressWithNoQuestStartedIsNoData()
		{
			CopyResources("GuildQuests");
			Login("device-a");
			int guild = CreateGuild();
			GuildQuestRequest progress = GuildQuest(r => network.GetCurrentGuildQuestsProgress(guild, null, r));
			Assert.Equal(Request.ResultType.Error, progress.Result);
			Assert.Equal(Request.ERROR_NO_DATA, progress.ErrorCode);
		}

		[Fact]
		public void HelpTextsCheckSendsTheServersTextOnlyWhenTheGamesDiffers()
		{
			string table = Path.Combine(resources, "Stats", "HelpTextsData.txt");
			Directory.CreateDirectory(Path.GetDirectoryName(table));
			File.Copy(Path.Combine(Resources.Root, "Stats", "HelpTextsData.txt"), table);
			ResourceFileCheckerRequest same = CheckTable();
			Assert.Equal(Request.ResultType.Success, same.Result);
			Assert.Null(same.ServerResponse);

			File.AppendAllText(table, "99\t0\thelp_title_99\thelp_text_99\n");
			ResourceFileCheckerRequest other = CheckTable();
			Assert.Equal(Request.ResultType.Success, other.Result);
			Assert.Equal(File.ReadAllText(table), other.ServerResponse);
		}

		private ResourceFileCheckerRequest CheckTable()
		{
			bool done = false;
			ResourceFileCheckerRequest request = new ResourceFileCheckerRequest(ok => done = true, ResourceFileCheckerRequest.DownloadableFiles.HelpTexts);
			network.StartCoroutine(new HTTPProtocol(request, null).SendRequest());
			Wait(() => done);
			return request;
		}
	}
}
