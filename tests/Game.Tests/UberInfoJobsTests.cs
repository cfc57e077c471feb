using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using GamePlayer;
using SOLNOZO.Model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The jobs that run through the village's uber info popup (news, replays, war log,
	/// guild bonus, promo code), the defence replays listed there (watched, revenged) and the promo
	/// code redeemed on its page; the console's replay of a finished battle.
	/// </summary>
	public class UberInfoJobsTests : GameRun
	{
		GameServer.Server NewServer()
		{
			return new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), UnityEngine.Resources.Root);
		}

		/// <summary>
		/// Whether the village's start may still open the popup by itself: once per run of the game
		/// (a static of EditUIManager), so a test sets it.
		/// </summary>
		static void PopupAtStart(bool shows)
		{
			typeof(EditUIManager).GetField("joinedPopupShownAtStart", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, !shows);
		}

		static UberInfoPopupBehaviour Popup
		{
			get { return ImportantGameObjectHolder.editUIManager.uberInfoPopup; }
		}

		/// <summary>The village's notification button, once the popup has its pages ready: the popup opens.</summary>
		static void TapNotificationButton()
		{
			Assert.True(Run(() =>
			{
				GameStart.Perform("tap ButtonsLeftPanel/EventsButton");
				return Popup.isVisible;
			}, 20), "no uber info popup");
		}

		/// <summary>
		/// Signs in as a guest past the tutorial whom another stored player, Sigrid (a copy of the
		/// village), has attacked: the server holds that attack's replay line for the player, with
		/// no battle to watch. Enters the village; returns Sigrid's id.
		/// </summary>
		int EnterVillageAttackedBySigrid(GameServer.Server server)
		{
			Player me = Player.FromStringV01(server.Village(SignInAsGuest(server).id), false);
			int id = me.id;
			me.tutorialStep = -1;
			server.Store.WriteText("players", id, me.SerializeToStringV01());
			me.id = server.Store.Create("accounts").Id;
			me.pseudo = "Sigrid";
			server.Store.WriteText("players", me.id, me.SerializeToStringV01());
			var attack = new Replay(0, me.id, false, GameManager.GetTimeNowInMiliseconds() - 60000, 100, 200, 0, 2, "Sigrid", 10,
				WorldStats.GetInstance().GetVersion(), 0, 0, 60, 1, Replay.ReplayType.Normal, string.Empty, 0, 0);
			var line = new StringBuilder();
			attack.SerializeToStringV01(line);
			server.Store.WriteList("replays", id, new[] { line.ToString() });
			GameManager.RestartGame();
			WaitForRestartIntoVillage();
			return me.id;
		}

		/// <summary>The notification button opens the popup; its menu shows the replays page, where the replay lines come.</summary>
		static ReplayPopupBehaviour OpenReplays(int lines)
		{
			TapNotificationButton();
			GameStart.Perform("tap ReplaysButton");
			ReplayPopupBehaviour replays = Popup.ReplayPopup;
			Assert.True(Run(() => replays.selectableList.Count == lines, 10), "no replay lines");
			return replays;
		}

		/// <summary>Revenge on Sigrid from her replay line: the battle against her village is fought to its summary.</summary>
		static BattleContext Revenge()
		{
			OpenReplays(1);
			GameStart.Perform("tap m_buttonRevenge");
			return BattleJobsTests.FightToTheSummary();
		}

		/// <summary>
		/// At the village's start the popup opens by itself on the news (the server's changelog);
		/// its menu switches to the replays page, which says there are none. Closed, the notification
		/// button opens it again on the replays, the news being seen. The start reports no exception.
		/// </summary>
		[Fact]
		public void VillageStartShowsTheNewsAndTheMenuSwitchesPages()
		{
			using (var server = NewServer())
			{
				PopupAtStart(true);
				EnterVillage(server);
				Assert.True(Run(() => Popup.isVisible, 20), "the popup did not open at the start");
				Assert.True(Popup.ChangelogPopup.gameObject.activeSelf);
				Assert.Equal("News", Popup.ChangelogPopup.m_pageTitle.Text);
				GameStart.Perform("tap ReplaysButton");
				Assert.True(Popup.ReplayPopup.gameObject.activeSelf && !Popup.ChangelogPopup.gameObject.activeSelf);
				Assert.False(Popup.ReplayPopup.NoMessages.IsHidden());
				GameStart.Perform("tap UberInfoPanel/CloseButton");
				Assert.False(Popup.isVisible);
				TapNotificationButton();
				Assert.True(Popup.ReplayPopup.gameObject.activeSelf);
				string reports = Path.Combine(server.Store.Root, "reports");
				Assert.DoesNotContain(Directory.GetFiles(reports).Select(File.ReadAllText), r => r.Contains("Exception"));
			}
		}

		/// <summary>
		/// With three news in the server's changelog the popup opens on the first; its arrows and
		/// page dots turn the pages, each page seen told to the server (clm), and the third's show-me
		/// button opens the achievements.
		/// </summary>
		[Fact]
		public void ThreeNewsTurnByArrowsAndDotsAndShowMeOpensTheirPlace()
		{
			using (var server = NewServer())
			{
				string news = "1.0\nid\ttype\tpositionInShop\tcooldownHours\torder\tpicture\tlanguages\ttitleSize\ttitle\ttextSize\ttext\n";
				for (int i = 1; i <= 3; i++)
					news += i + "\t" + (i == 3 ? 9 : -1) + "\t0\t24\t" + i + "\tnews.png\t1\t1\tNews" + i + "\t1\tWhat is new.\n";
				Directory.CreateDirectory(Path.Combine(server.Store.Root, "static", "changelog"));
				File.WriteAllText(Path.Combine(server.Store.Root, "static", "changelog", "changelog_android.txt"), news);
				PopupAtStart(true);
				int me = EnterVillage(server).id;
				ChangelogPopupBehaviour changelog = Popup.ChangelogPopup;
				Assert.True(Run(() => Popup.isVisible && changelog.m_pageTitle.Text == "News1", 20), "the news did not open");
				GameStart.Perform("tap m_RightArrow");
				Assert.Equal("News2", changelog.m_pageTitle.Text);
				GameStart.Perform("tap m_pageDotPrefab(Clone) 3");
				Assert.Equal("News3", changelog.m_pageTitle.Text);
				GameStart.Perform("tap m_LeftArrow");
				GameStart.Perform("tap m_pageDotPrefab(Clone) 3");
				GameStart.Perform("tap m_showMe");
				Assert.True(Run(() => UnityEngine.Object.FindObjectOfType<AchievementPopupBehaviour>().isVisible, 10), "no achievements shown");
				Assert.True(Run(() => server.Store.ReadList("logs", me).Count(l => l.Contains("clm newsId=3")) == 2, 10), "the server was not told of the news seen");
			}
		}

		/// <summary>
		/// An attack's replay line offers revenge; it attacks the attacker's village (the battle
		/// is a revenge, against Sigrid), the server marks the line revenged and, the battle saved,
		/// gives Sigrid its replay line.
		/// </summary>
		[Fact]
		public void RevengeFromAReplayLineAttacksTheAttacker()
		{
			using (var server = NewServer())
			{
				PopupAtStart(false);
				int sigrid = EnterVillageAttackedBySigrid(server);
				int me = GameManager.GetPlayerData().id;
				Assert.Equal("2", ImportantGameObjectHolder.editUIManager.NotificationStamp.transform.Find("Label").GetComponent<SpriteText>().Text);
				BattleContext battle = Revenge();
				Assert.True(battle.isRevenge);
				Assert.Equal(sigrid, battle.Defender.id);
				Assert.True(Replay.FromStringV01(server.Store.ReadList("replays", me).Single()).revenged);
				Assert.True(Run(() => server.Store.ReadList("replays", sigrid).Count == 1, 10), "no replay for Sigrid");
				Assert.Equal(me, Replay.FromStringV01(server.Store.ReadList("replays", sigrid)[0]).opponentId);
			}
		}
		/// <summary>
		/// The player's revenge on Sigrid is fought; back home, the phone becomes Sigrid's
		/// (her account takes the device) and the game logs in again. Her replays list the attack,
		/// and the guild tab the same battle as a guild battle's; that row's replay button loads the
		/// battle from the server and plays it: the attacker's troops
		/// are released again where they were, until it ends with its label and the home button
		/// brings her back to her village.
		/// </summary>
		[Fact]
		public void DefenderWatchesTheReplayOfTheAttack()
		{
			using (var server = NewServer())
			{
				PopupAtStart(false);
				int sigrid = EnterVillageAttackedBySigrid(server);
				int me = GameManager.GetPlayerData().id;
				string name = GameManager.GetPlayerData().pseudo;
				BattleContext attack = Revenge();
				GameStart.Perform("tap LeaveBattleButton");
				Assert.True(Run(() => server.Store.ReadList("replays", sigrid).Count == 1, 10), "no replay for Sigrid");
				// the same battle as a guild battle's replay, listed on the guild tab
				Replay guildBattle = Replay.FromStringV01(server.Store.ReadList("replays", sigrid).Single());
				guildBattle.type = Replay.ReplayType.GuildBattle;
				var line = new StringBuilder();
				guildBattle.SerializeToStringV01(line);
				server.Store.AppendLine("replays", sigrid, line.ToString());
				GameServer.Record mine = server.Store.Get("accounts", me), hers = server.Store.Get("accounts", sigrid);
				hers.Set("deviceid", mine.Get("deviceid"));
				mine.Set("deviceid", "another phone");
				server.Store.Save("accounts", hers);
				server.Store.Save("accounts", mine);
				GameManager.RestartGame();
				Assert.Equal(sigrid, WaitForRestartIntoVillage().id);
				ReplayPopupBehaviour replays = OpenReplays(1);
				Assert.Equal(name, replays.selectableList.GetItem(0).transform.Find("m_playerName").GetComponent<SpriteText>().Text);
				// the tabs switch the lists; the guild battle's row plays its replay
				GameStart.Perform("tap m_guildReplaysButton");
				Assert.True(replays.guildFightList.gameObject.activeInHierarchy && replays.guildFightList.Count == 1 && !replays.selectableList.gameObject.activeInHierarchy, "no guild battles' list");
				GameStart.Perform("tap m_pvpReplaysButton");
				Assert.True(replays.selectableList.gameObject.activeInHierarchy && !replays.guildFightList.gameObject.activeInHierarchy, "no PvP list");
				GameStart.Perform("tap m_guildReplaysButton");
				GameStart.Perform("tap m_buttonReplay");
				Assert.True(Run(() => Application.loadedLevel == GameManager.FIGHT_SCENE && ImportantGameObjectHolder.attackMapManager != null, 30), "no replay");
				BattleContext replay = GameManager.GetBattleContext();
				Assert.True(replay.isReplay);
				Assert.Equal(me, replay.Attacker.id);

				Assert.True(Run(() => replay.GetReleasedTroops().Count == attack.GetReleasedTroops().Count, 30), "the troops were not released");
				Assert.True(Run(() => ImportantGameObjectHolder.attackUIManager.TimeLeftLabel.Text == "{attack_ui_replay_finished}", 90), "the replay did not end");
				GameStart.Perform("tap FinishBattleButton");
				Assert.True(Run(() => Application.loadedLevel == GameManager.EDIT_SCENE, 30), "not back home");
			}
		}
		/// <summary>
		/// L (b_replay): after a battle has ended (the console's test battle against the own
		/// village), the console's b_replay plays it again: a replay of the same defender whose
		/// troops are released again, which ends where the battle ended.
		/// </summary>
		[Fact]
		public void ConsoleReplaysTheBattleJustFinished()
		{
			using (var server = NewServer())
			{
				PopupAtStart(false);
				EnterVillage(server);
				BattleJobsTests.SelfAttackFromTheConsole();
				BattleContext battle = BattleJobsTests.FightToTheSummary();
				Assert.Equal(BattleContext.BattleState.Finished, battle.State);
				int defender = battle.Defender.id, released = battle.GetReleasedTroops().Count;
				GameStart.Perform("key F12");
				GameStart.Frame(false);
				GameStart.Perform("b_replay");
				GameStart.Perform("key Escape");
				Assert.True(Run(() => GameManager.GetBattleContext() != battle && ImportantGameObjectHolder.attackMapManager != null, 30), "no replay");
				BattleContext replay = GameManager.GetBattleContext();
				Assert.True(replay.isReplay);
				Assert.Equal(defender, replay.Defender.id);
				Assert.True(Run(() => replay.GetReleasedTroops().Count == released, 30), "the troops were not released");
				// its stars are won again as the buildings fall, and it ends where the battle did
				SpriteText timeLeft = ImportantGameObjectHolder.attackUIManager.TimeLeftLabel;
				Assert.NotEqual("{attack_ui_replay_finished}", timeLeft.Text);
				Assert.True(Run(() => timeLeft.Text == "{attack_ui_replay_finished}", 60), "the replay did not end");
				Assert.Equal(battle.GetNumberOfStarsEarned(), replay.GetNumberOfStarsEarned());
				Assert.InRange(replay.frameNumber, battle.clientEndBattleFrame - WorldStats.FRAME_NUMBER_FOR_1000MS, battle.clientEndBattleFrame + 4);
			}
		}
		/// <summary>
		/// Where the server offers a promo code (its environment "ha", the promo text switched
		/// on), the village's redeem button opens the popup's promo code page; the code typed there
		/// is redeemed by the server once, and its gift, the exclusive board game building, is the
		/// player's to place; the redeem button goes.
		/// </summary>
		[Fact]
		public void PromoCodeRedeemedOnItsPageGivesTheExclusiveBuilding()
		{
			using (var server = NewServer())
			{
				Directory.CreateDirectory(Path.Combine(server.Store.Root, "static", "promocode"));
				File.WriteAllText(Path.Combine(server.Store.Root, "static", "promocode", "promocode_android.txt"), "1|{Promo_code_content_text}|promocode_Main");
				File.WriteAllText(Path.Combine(server.Store.Root, "settings.txt"), "environment=ha\n");
				File.WriteAllText(Path.Combine(server.Store.Root, "promocodes.txt"), "boardgame 0\n");
				PopupAtStart(false);
				Player player = EnterVillage(server);
				UIButton redeem = ImportantGameObjectHolder.editUIManager.RedeemCodeButton;
				Assert.True(Run(() => redeem.gameObject.activeInHierarchy, 20), "no redeem button");
				GameStart.Perform("tap ButtonsRightPanel/RedeemCodeButton");
				Assert.True(Run(() => Popup.isVisible && Popup.PromoCodePopup.gameObject.activeSelf, 10), "no promo code page");
				GameStart.Perform("tap PromoCodePopupBehaviour/InputField");
				GameStart.Perform("BoardGame");
				GameStart.Frame(false);
				GameStart.Perform("tap PromoCodePopupBehaviour/m_okButton");
				Assert.True(Run(() => player.BoardGameContent, 10), "the code was not redeemed");
				Assert.Equal(1, server.Store.Get("accounts", player.id).GetInt("code.boardgame"));
				Assert.True(ImportantGameObjectHolder.editUIManager.IsBuyMode());
				Assert.Equal(42, ImportantGameObjectHolder.editMapManager.GetSelectedBuilding().GetBuildingData().GetType());
				Assert.False(redeem.gameObject.activeSelf);
			}
		}
	}
}
