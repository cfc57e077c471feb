using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GamePlayer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The start as the README runs it: the program against the game-server stand-in, in this process.</summary>
	public class PlayerBootTests : GameRun
	{
		/// <summary>The ids of the buildings of a village map that the village scene shows.</summary>
		static List<int> Shown(SOLNOZO.Model.Building[,] map)
		{
			var ids = new HashSet<int>();
			foreach (SOLNOZO.Model.Building b in map)
				if (b != null && b.IsRenderable() && !b.IsGrave())
					ids.Add(b.ID);
			return ids.OrderBy(id => id).ToList();
		}

		/// <summary>
		/// First start: the sign-in choice is answered as a guest (a new device account) and the new
		/// player's data loads. The new player begins with the tutorial battle, whose cutscene is
		/// tapped away; a tap on the map releases one of its ten warriors, which destroys the village, and
		/// the summary's button leads to the player's village, where the tutorial ends. A restart logs
		/// the account in again and builds the village. The console then answers a typed command.
		/// </summary>
		[Fact]
		public void BootEntersTheVillageOfTheStoredPlayerAndTheConsoleAnswers()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				SOLNOZO.Model.Player player = SignInAsGuest(server);
				if (player.IsInTutorial())
				{
					// the tutorial's cutscene comes from its art bundle once the battle's loading panel closes; its button blinks when
					// its text is shown, and a tap on it then lets the battle begin
					Assert.True(Run(() => UnityEngine.Object.FindObjectOfType<Cutscene>()?.button.GetComponent<FadingSprite>() != null, 60), "no tutorial cutscene");
					GameStart.Perform("tap button");
					Assert.True(Run(() => GameManager.Instance.GetTutorialCommandNumber() == 3, 30), "the tutorial did not reach its battle");
					// a tap on the map outside the village releases the selected troop (the first), which starts the battle
					GameStart.Perform("click 40 40");
					float released = Time.time;
					Assert.True(Run(() => GameManager.GetBattleContext().State == SOLNOZO.Model.BattleContext.BattleState.Attacking, 5), "no troop was released");
					Assert.Equal(9, GameManager.GetBattleContext().GetAttackerTroopsCountLeftPerType()[1]);
					// the warrior destroys the tutorial's village, its 1300 hit points at 6 a second (and its walks), in as many
					// seconds of game time; the summary's button leads home, where the tutorial ends and is saved
					Assert.True(Run(() => GameObject.Find("LeaveBattleButton")?.activeInHierarchy == true, 60), "no battle summary");
					Assert.InRange(Time.time - released, 1300f / 6f, 300f);
					GameStart.Perform("tap LeaveBattleButton");
					Assert.True(Run(() => Application.loadedLevel == GameManager.EDIT_SCENE && GameManager.GetPlayerData()?.IsInTutorial() == false, 60), "the tutorial did not end in the village");
					Assert.True(Run(() => SOLNOZO.Model.Player.FromStringV01(server.Village(player.id), false).tutorialStep == -1, 30), "the end of the tutorial was not saved");
					GameManager.RestartGame();
					Assert.True(Run(() => Application.loadedLevel == GameManager.LOADING_SCENE, 10), "no restart");
				}

				Assert.True(Run(() => Application.loadedLevel == GameManager.EDIT_SCENE
					&& UnityEngine.Object.FindObjectsOfType<BuildingEditBehaviour>().Length > 0, 60), "the village was not built");
				player = GameManager.GetPlayerData();
				List<int> shown = UnityEngine.Object.FindObjectsOfType<BuildingEditBehaviour>()
					.Where(b => !b.GetBuildingData().IsGrave())
					.Select(b => b.GetBuildingData().ID).OrderBy(id => id).ToList();
				Assert.NotEmpty(shown);
				Assert.Equal(Shown(player.map), shown);
				Assert.Equal(Shown(SOLNOZO.Model.Player.FromStringV01(server.Village(player.id), false).map), shown);

				GameStart.Perform("key F12");
				GameStart.Frame(false);
				string before = ConsoleEcho.Text;
				Assert.True(GameStart.Perform("help"));
				GameStart.Frame(true);
				string answer = ConsoleEcho.Added(before);
				Assert.Contains("Commands List:", answer);
				Assert.Contains("getserverinfo", answer);
				GameStart.Perform("key Escape");
				GameStart.Frame(false);
			}
		}

		/// <summary>The chat's arrow asks a player without a nickname for one; the typed name is sent and kept.</summary>
		[Fact]
		public void NicknameTypedInTheVillageIsStored()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				SOLNOZO.Model.Player player = EnterVillage(server);
				GameStart.Perform("tap ArrowButton");
				Assert.True(Run(() => UnityEngine.Object.FindObjectOfType<CreateNicknamePopupBehaviour>().isVisible && UIManager.instance.FocusObject is UITextField, 10), "no nickname popup");
				GameStart.Perform("olafson");
				Assert.True(Run(() => GameManager.GetPlayerData().pseudoChanged && SOLNOZO.Model.Player.FromStringV01(server.Village(player.id), false).pseudo == "Olafson", 30), "the nickname was not stored");
			}
		}

		/// <summary>
		/// The server goes into maintenance; the next save is refused, the game restarts to its
		/// loading screen and the device's alert gives the message with the time left. Once the
		/// maintenance ends, reconnect enters the village again.
		/// </summary>
		[Fact]
		public void MaintenanceStopsTheGameWithItsEndUntilReconnect()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				EnterVillage(server);
				string maintenance = Path.Combine(server.Store.Root, "maintenance.txt");
				File.WriteAllLines(maintenance, new[] { DateTime.UtcNow.AddHours(2).ToString("u", System.Globalization.CultureInfo.InvariantCulture), "Back soon" });
				Assert.True(Run(() => GameObject.Find("Native Alert") != null && Application.loadedLevel == GameManager.LOADING_SCENE, 60), "no maintenance alert");
				Assert.StartsWith("Back soon#", GameManager.lastError);
				Assert.StartsWith("Back soon 1", LoadingBehaviour.CalculateMaintenenceEnd(GameManager.lastError));
				File.Delete(maintenance);
				GameStart.Perform("tap Native notifications reconnect");
				Assert.True(Run(() => Application.loadedLevel == GameManager.EDIT_SCENE && UnityEngine.Object.FindObjectsOfType<BuildingEditBehaviour>().Length > 0, 60), "the village was not entered again");
			}
		}

		/// <summary>Facebook is not connected here (its sign-in ends cancelled); the game's branch for that registers a device account instead.</summary>
		[Fact]
		public void FacebookNotConnectedRegistersADeviceAccount()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				BootToSignInChoice(server);
				GameStart.Perform("tap FacebookButton");
				Assert.True(Run(() => GameManager.GetPlayerData() != null && Application.loadedLevel != GameManager.LOADING_SCENE, 60), "no player was loaded");
				GameServer.Record account = server.Store.All("accounts").Single();
				Assert.Equal(GameManager.GetPlayerData().id, account.Id);
				Assert.True(string.IsNullOrEmpty(account.Get("fbid")));
			}
		}

		/// <summary>The settings' logout asks in the device's alert; its yes quits the game, which ends the session on the server.</summary>
		[Fact]
		public void LogoutConfirmedQuitsAndEndsTheSession()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				SOLNOZO.Model.Player player = EnterVillage(server);
				GameStart.Perform("tap SettingsButton");
				GameStart.Perform("tap LogoutButton");
				Assert.True(Run(() => GameObject.Find("Native Alert") != null, 5), "no logout alert");
				GameStart.Perform("tap Yes");
				Assert.True(Run(() => EngineLoop.QuitRequested, 5), "the game did not quit");
				Assert.True(Run(() => server.Store.Get("accounts", player.id).Get("session") == string.Empty, 10), "the session was not ended");
			}
		}

		/// <summary>
		/// The session ends on the server; the next save is refused, the game restarts and the
		/// device's alert offers to reconnect, which logs the account in again with a new session.
		/// </summary>
		[Fact]
		public void ExpiredSessionRestartsAndReconnectLogsInAgain()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				SOLNOZO.Model.Player player = EnterVillage(server);
				GameServer.Record account = server.Store.Get("accounts", player.id);
				account.Set("session", "ended");
				server.Store.Save("accounts", account);
				Assert.True(Run(() => GameObject.Find("Native Alert") != null, 60), "no reconnect alert");
				GameStart.Perform("tap Native notifications reconnect");
				Assert.True(Run(() => Application.loadedLevel == GameManager.EDIT_SCENE && UnityEngine.Object.FindObjectsOfType<BuildingEditBehaviour>().Length > 0
					&& GameObject.Find("Native Alert") == null, 60), "the village was not entered again");
				Assert.NotEqual("ended", account.Get("session"));
			}
		}

		/// <summary>
		/// The game sent to the background saves the player; brought back to the village it
		/// restarts and logs the account in again with a new session.
		/// </summary>
		[Fact]
		public void ResumeInTheVillageRestartsAndLogsInAgain()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				SOLNOZO.Model.Player player = EnterVillage(server);
				GameServer.Record account = server.Store.Get("accounts", player.id);
				string session = account.Get("session");
				GameStart.Perform("pause");
				GameStart.Perform("resume");
				WaitForRestartIntoVillage();
				Assert.NotEqual(session, server.Store.Get("accounts", player.id).Get("session"));
			}
		}

		/// <summary>
		/// The settings' Facebook button starts a Facebook login; the Facebook stand-in is never
		/// connected, so the account stays unlinked and the settings open again showing it disconnected.
		/// </summary>
		[Fact]
		public void FacebookLinkInTheSettingsEndsNotConnected()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				SOLNOZO.Model.Player player = EnterVillage(server);
				GameStart.Perform("tap SettingsButton");
				SpriteText label = GameObject.Find("FBLabel").GetComponent<SpriteText>();
				label.Text = string.Empty;
				GameStart.Perform("tap FBConnectionButton");
				Assert.True(Run(() => label.Text == "{settings_disconnected}", 10), "the settings did not show the login's end");
				Assert.True(UnityEngine.Object.FindObjectOfType<SettingsPanel>().Settings.GetComponent<GenericPopupBehaviour>().isVisible);
				Assert.Equal(0, PlayerPrefs.GetInt(SocialPlatformsManager.FB_FORCE_LOGIN_KEY));
				Assert.Equal(string.Empty, server.Store.Get("accounts", player.id).Get("fbid"));
			}
		}

		/// <summary>
		/// Once the player is loaded, the device's push registration reaches the server as the
		/// account's token, and the install referral the program was started with (its AdX parameters) as its campaign.
		/// </summary>
		[Fact]
		public void PushRegistrationAndInstallReferralAreStoredWithTheAccount()
		{
			Environment.SetEnvironmentVariable("INSTALL_REFERRAL", "ch=ads&x=1&src=promo");
			try
			{
				using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
				{
					SOLNOZO.Model.Player player = EnterVillage(server);
					Assert.True(Run(() => server.Store.Get("accounts", player.id).Get("deviceToken").StartsWith("AND@"), 10), "no device token stored");
					Assert.True(Run(() => server.Store.Get("accounts", player.id).Get("campaign").Length > 0, 120), "no campaign stored");
					Assert.Equal("ad-x ch=ads__next_param__src=promo", server.Store.Get("accounts", player.id).Get("campaign"));
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("INSTALL_REFERRAL", null);
			}
		}

		/// <summary>
		/// Another player's attack (its start as the game sends it) locks the player for a few
		/// seconds; the game started again as that player, logged in minutes before, shows the lock with the time left and, once it
		/// ends, logs in again by itself and enters the village.
		/// </summary>
		[Fact]
		public void AccountLockedByAnAttackWaitsForItsEndThenEntersTheVillage()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				SOLNOZO.Model.Player player = EnterVillage(server);
				File.AppendAllText(Path.Combine(server.Store.Root, "settings.txt"), "attackLockSeconds=10\n");
				var attacker = new GameObject("Attacker").AddComponent<TD.Session.NetworkManager>();
				AuthRequest login = null;
				attacker.LoginUserByDeviceId("attacker-device", null, "t", r => login = r);
				Assert.True(Run(() => login != null, 10), "the attacker was not logged in");
				BattleDataRequest found = null;
				attacker.GetRandomBattleData(0, 1, 1, r => found = r);
				Assert.True(Run(() => found != null, 10), "no opponent");
				Assert.Equal(player.id, found.Battle.Defender.id);
				found.Battle.State = SOLNOZO.Model.BattleContext.BattleState.Attacking;
				BattleDataRequest started = null;
				attacker.UpdateBattleData(found.Battle, false, 0, null, r => started = r);
				Assert.True(Run(() => started?.Result == Request.ResultType.Success, 10), "the attack did not start");

				// as if the login had been twelve minutes ago (the game's clock reads the same)
				foreach (string name in new[] { "millisecondsOnServerAtLogin", "millisecondsFromApplicationStart" })
				{
					System.Reflection.FieldInfo field = typeof(GameManager).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
					field.SetValue(null, (long)field.GetValue(null) - 12 * 60 * 1000);
				}
				// in real time from here, as the game's wait for the lock's end is timed by its own clock
				GameManager.RestartGame();
				Assert.True(EngineLoop.Run(() => GameObject.Find("PreviousErrorLabel")?.GetComponent<SpriteText>().Text == "{loading_under_attack}", 30), "no lock shown");
				Assert.Matches("^([1-9]|10)[^0-9]", GameObject.Find("LoadingLabel").GetComponent<SpriteText>().Text);
				Assert.True(EngineLoop.Run(() => Application.loadedLevel == GameManager.EDIT_SCENE && UnityEngine.Object.FindObjectsOfType<BuildingEditBehaviour>().Length > 0, 30), "the village was not entered after the lock");
			}
		}

		/// <summary>A server that requires a newer game refuses its login as a wrong version; the update popup shows.</summary>
		[Fact]
		public void WrongGameVersionShowsTheUpdatePopup()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				File.WriteAllText(Path.Combine(server.Store.Root, "settings.txt"), "requiredClientVersion=99\n");
				BootToSignInChoice(server);
				GameStart.Perform("tap LocalButton");
				Assert.True(Run(() => GameObject.Find("Native Alert") != null, 60), "no alert");
				Assert.NotNull(GameObject.Find("Native notifications update"));
				Assert.Null(GameManager.GetPlayerData());
			}
		}

		/// <summary>Assets are in no bundle here (id -1): asking for that bundle's address gave KeyNotFoundException and stopped the village's start.</summary>
		[Fact]
		public void BundleOfNoAssetHasNoAddress()
		{
			Application.persistentDataPath = Path.Combine(m_dir, "player");
			Assert.Equal(string.Empty, SOLNOZO.Model.WorldStats.GetInstance().GetBundleInfoURL("-1"));
		}

		/// <summary>Without the Java plugin no answer came and the first sign-in waited for ever; now it ends as not connected.</summary>
		[Fact]
		public void GoogleSignInWithoutThePluginEndsNotConnected()
		{
			bool? connected = null;
			SocialAndroidConnector.Connect(ok => connected = ok);
			Assert.False(connected);
		}
	}
}
