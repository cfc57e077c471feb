using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Linq;
using GamePlayer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>Chat jobs (J) from the village, against the chat server on this machine.</summary>
	public class ChatJobsTests : GameRun
	{
		/// <summary>
		/// Enters the village as a player with a chosen nickname whose account is that many days
		/// old, the master of a guild if asked, kept so on the server before a restart.
		/// </summary>
		SOLNOZO.Model.Player EnterVillageWithNickname(GameServer.Server server, string pseudo, int daysOld, bool inGuild = false)
		{
			SOLNOZO.Model.Player player = EnterVillage(server);
			GameServer.Record account = server.Store.Get("accounts", player.id);
			account.Set("created", DateTime.UtcNow.AddDays(-daysOld).Ticks);
			account.Set("pseudoChanged", 1);
			if (inGuild)
			{
				GameServer.Record guild = server.Store.Create("guilds");
				guild.Set("name", "Northmen");
				server.Store.Save("guilds", guild);
				account.Set("gid", guild.Id);
				account.Set("role", 1);
			}
			server.Store.Save("accounts", account);
			SOLNOZO.Model.Player stored = SOLNOZO.Model.Player.FromStringV01(server.Village(player.id), false);
			stored.pseudo = pseudo;
			server.Store.WriteText("players", player.id, stored.SerializeToStringV01());
			GameManager.RestartGame();
			return WaitForRestartIntoVillage();
		}

		/// <summary>
		/// The village connects the chat and joins its world room; a line typed in the open
		/// chat goes to the room and comes back from it into the world output, under the nickname.
		/// The game sent to the background logs the chat out and clears it.
		/// </summary>
		[Fact]
		public void WorldChatLineComesBackFromTheRoomIntoTheOutput()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				EnterVillageWithNickname(server, "Olafson", 11);
				// the chat joins its rooms in the background; a line sent before that is lost, as on a phone
				Run(() => false, 3);
				Assert.True(Run(() => GameManager.Instance.notificationManager.IsScreenEmpty(), 10), "the screen did not clear");
				GameStart.Perform("tap ArrowButton");
				Assert.True(ChatPanel.FindChatPanel().IsChatVisible(), "the chat did not open");
				GameStart.Perform("tap InputField");
				GameStart.Perform("hello north");
				Assert.True(Run(() => UnityEngine.Object.FindObjectsOfType<SpriteText>()
					.Any(t => t.name == "WorldOutput" && t.Text.Contains("Olafson") && t.Text.Contains("hello north")), 20), "the line did not come back");
				GameStart.Perform("pause");
				Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<SpriteText>(), t => t.name == "WorldOutput" && t.Text.Contains("hello north"));
			}
		}

		/// <summary>A guild's member joins its guild room, which the chat opens on; a line typed there comes back into the guild output.</summary>
		[Fact]
		public void GuildChatLineComesBackFromTheGuildRoom()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				EnterVillageWithNickname(server, "Olafson", 11, true);
				Run(() => false, 3);
				Assert.True(Run(() => GameManager.Instance.notificationManager.IsScreenEmpty(), 10), "the screen did not clear");
				GameStart.Perform("tap ArrowButton");
				GameStart.Perform("tap InputField");
				GameStart.Perform("skål");
				Assert.True(Run(() => UnityEngine.Object.FindObjectsOfType<SpriteText>()
					.Any(t => t.name == "GuildOutput" && t.Text.Contains("Olafson") && t.Text.Contains("skål")), 20), "the line did not come back");
			}
		}

		/// <summary>An account younger than ten days may not write: opening the chat shows the lock's countdown instead, which its close button closes.</summary>
		[Fact]
		public void NewAccountsChatShowsTheWriteLockCountdown()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				EnterVillageWithNickname(server, "Olafson", 2);
				Assert.True(Run(() => GameManager.Instance.notificationManager.IsScreenEmpty(), 10), "the screen did not clear");
				GameStart.Perform("tap ArrowButton");
				ChatLockBehaviour chatLock = null;
				Assert.True(Run(() => (chatLock = UnityEngine.Object.FindObjectOfType<ChatLockBehaviour>())?.isVisible == true, 10), "no chat lock");
				Assert.True(Run(() => chatLock.bodyText.Text.StartsWith("You need to wait\n7"), 5), chatLock.bodyText.Text);
				GameStart.Perform("tap Chat Lock Info Panel/CloseButton");
				Assert.False(chatLock.isVisible, "the close button does not close the lock");
			}
		}
	
		/// <summary>
		/// Enters the village as Olafson and opens the chat; another player, Sigrid, enters the
		/// game's world room (as the game's chat client names it) and writes a line, which shows.
		/// </summary>
		SOLNOZO.Model.Player OpenChatWithLineFromSigrid(GameServer.Server server)
		{
			SOLNOZO.Model.Player player = EnterVillageWithNickname(server, "Olafson", 11);
			Run(() => false, 3);
			Assert.True(Run(() => GameManager.Instance.notificationManager.IsScreenEmpty(), 10), "the screen did not clear");
			GameStart.Perform("tap ArrowButton");
			object chatClient = typeof(ChatPanel).GetField("CC", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ChatPanel.FindChatPanel());
			var room = (ZenbeRio.JId)typeof(ChatClient).GetField("globalJid", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(chatClient);
			var joined = new ManualResetEventSlim();
			var configuration = new ZenbeRio.XMPPClientConfiguration { Host = "127.0.0.1", VirtualHost = "chat.example", MucVirtualHost = room.Domain, UseAnonymousAuthorization = true };
			configuration.Connected += (c, jid) => c.EnterRoom(room.Node, "ROOM_PASSWORD", "Sigrid");
			configuration.PresenceReceived += (c, from, to, type) => { if (from.ToString().EndsWith("/Sigrid")) joined.Set(); };
			var other = new ZenbeRio.XMPPClient(configuration);
			try
			{
				Assert.True(joined.Wait(10000), "the other player did not enter the room");
				// the game's XMPP client may keep the last stanza it got until more data comes: the line is written again until it shows
				bool shown = false;
				for (int i = 0; i < 4 && !shown; i++)
				{
					other.SendRoomChatMessage(room.Node, "skål");
					shown = Run(() => UnityEngine.Object.FindObjectsOfType<SpriteText>().Any(t => t.name == "WorldOutput" && t.Text.Contains("skål")), 5);
				}
				Assert.True(shown, "the line did not come");
			}
			finally
			{
				other.Close();
			}
			return player;
		}

		/// <summary>
		/// A line of another player in the world room, tapped in the open chat, opens the context
		/// menu on its sender; muting them (confirmed) puts them in the player's muted list.
		/// </summary>
		[Fact]
		public void TappedLinesSenderIsMuted()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				SOLNOZO.Model.Player player = OpenChatWithLineFromSigrid(server);
				GameStart.Perform("tap ChatPanel Container/ChatPanel/ScrollList");
				Assert.Equal("Sigrid", ChatPanel.FindChatPanel().contextMenuName.Text);
				GameStart.Perform("tap contextMenuMuteButton");
				GameStart.Perform("tap ConfirmationPanel/OKButton");
				Assert.Contains("Sigrid", player.ignoredOnChat);
			}
		}

		/// <summary>
		/// The context menu's details button of another player's line opens his card, loaded
		/// by his name (gpdbn) with his place in his league (llm).
		/// </summary>
		[Fact]
		public void TappedLinesSenderDetailsShowHisCard()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				// Sigrid is kept on the server as a copy of the player's village
				SOLNOZO.Model.Player sigrid = SOLNOZO.Model.Player.FromStringV01(server.Village(OpenChatWithLineFromSigrid(server).id), false);
				sigrid.id = server.Store.Create("accounts").Id;
				sigrid.pseudo = "Sigrid";
				server.Store.WriteText("players", sigrid.id, sigrid.SerializeToStringV01());
				GameStart.Perform("tap ChatPanel Container/ChatPanel/ScrollList");
				GameStart.Perform("tap contextMenuDetailsButton");
				PlayerDetailsPopupBehaviour card = UnityEngine.Object.FindObjectOfType<PlayerDetailsPopupBehaviour>();
				Assert.True(Run(() => card.isVisible && card.PlayerName.Text == "Sigrid" && card.Rank.Text.StartsWith("#"), 10),
					"the card does not show the other player: " + card.PlayerName.Text + ", " + card.Rank.Text);
				Assert.False(ChatPanel.FindChatPanel().IsChatVisible());
			}
		}

		/// <summary>
		/// `look` lists as `tap NAME` only the widgets that a tap takes: the open chat's language
		/// button, which the game disables while the chat has no second channel, is shown but not listed.
		/// </summary>
		[Fact]
		public void LookListsOnlyTheWidgetsATapTakes()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				EnterVillageWithNickname(server, "Olafson", 11);
				Assert.True(Run(() => GameManager.Instance.notificationManager.IsScreenEmpty(), 10), "the screen did not clear");
				GameStart.Perform("tap ArrowButton");
				Assert.True(ChatPanel.FindChatPanel().IsChatVisible(), "the chat did not open");
				Assert.False(ChatPanel.FindChatPanel().LanguageButton.controlIsEnabled);
				string screen = ShopJobsTests.Logged("look");
				Assert.Contains("  tap SendButton", screen);
				Assert.DoesNotContain("  tap LanguageButton", screen);
			}
		}
	}
}
