using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using GamePlayer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// A test of the program as the README runs it, against the game-server stand-in, in this process:
	/// each test starts a new game and ends it.
	/// </summary>
	public abstract class GameRun : IDisposable
	{
		protected readonly string m_dir = Path.Combine(Path.GetTempPath(), "player-boot-" + Guid.NewGuid().ToString("N"));

		protected GameRun()
		{
			StopGame();
		}

		/// <summary>
		/// Ends the game another test of this process may have left, as quitting the program does: the
		/// game's manager (a lazy singleton) is destroyed the way the game's restart destroys it, the
		/// objects and the player's scenes go and the first server address is forgotten.
		/// </summary>
		static void StopGame()
		{
			// the chat is closed first, as the quit's destruction of its panel closes it: a room's presence coming in later would make a game manager on the chat's thread
			foreach (ChatPanel panel in Resources.FindObjectsOfTypeAll(typeof(ChatPanel)))
				UnityEngine.Object.DestroyImmediate(panel.gameObject);
			FieldInfo instanceField = typeof(GameManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
			var instance = (GameManager)instanceField.GetValue(null);
			if (instance != null)
				typeof(GameManager).GetMethod("DestroyInstance", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(instance, null);
			EngineLoop.Reset();
			// a manager left dead or half made (by another thread) is forgotten, as a new process has none; one that the objects' ends made lives on
			if ((GameManager)instanceField.GetValue(null) == null)
			{
				instanceField.SetValue(null, null);
				typeof(GameManager).GetField("instanceExists", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			}
			EngineLoop.SceneLoader = null;
			EngineLoop.SceneNames.Clear();
			GameManager.InitialBaseUrl = null;
			// what a new process starts without: a shown alert, the nickname asked for, an error to show, quitting, a push token, the analytics hub, a waiting transaction, the solo quest, the account-age offer, the shop's extra option and the cross-promotion
			typeof(SystemAlertPopup).GetField("isShowed", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			typeof(AndroidNativeNotivication).GetField("tokenData", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, string.Empty);
			typeof(EventsManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			typeof(TransactionsHelper).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			SOLNOZO.Model.WorldStats.GetInstance().CurrentQuest = null;
			SOLNOZO.Model.WorldStats.GetInstance().ShopExtraStatsInst = null;
			SOLNOZO.Model.WorldStats.GetInstance().CrossPromoStats = null;
			EditUIManager.SHOW_PROMO = false;
			QuestIntroPopupBehaviour.QuestRequestFinished = false;
			OfferPopupBehaviour.selectedOffer = 0;
			OfferPopupBehaviour.shownAtStart = false;
			CreateNicknamePopupBehaviour.pseudoPopupDisplayed = false;
			// the popups the village opens by itself once a run (the uber info, the save reminder) count as seen: their own tests open them
			typeof(EditUIManager).GetField("joinedPopupShownAtStart", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
			typeof(SaveReminderPopupBehaviour).GetField("hasBeenDisplayed", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
			// nor has it shown the rearm dialog of the traps gone off
			typeof(RearmTrapsDialogBehaviour).GetField("wasAlreadyShown", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			GameManager.lastError = string.Empty;
			GameManager.isQuitting = false;
			// nor the certificate check every game manager adds (which would keep each ended game and its player)
			ServicePointManager.ServerCertificateValidationCallback = null;
		}

		public void Dispose()
		{
			StopGame();
			try
			{
				Directory.Delete(m_dir, true);
			}
			catch (IOException)
			{
			}
		}

		protected static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		protected static bool Run(Func<bool> until, double seconds)
		{
			return EngineLoop.Run(until, seconds, false);
		}

		/// <summary>Starts the server and the program against it, which shows its sign-in choice.</summary>
		protected void BootToSignInChoice(GameServer.Server server)
		{
			server.Start();
			Application.persistentDataPath = Path.Combine(m_dir, "player");
			GameStart.Boot(server.Url);
			Assert.True(Run(() => UnityEngine.Object.FindObjectOfType<AuthenticationChoicePopupBehaviour>()?.isVisible == true, 60), "no sign-in choice");
		}

		/// <summary>Boots; the sign-in choice is answered as a guest, and the new player loads.</summary>
		protected SOLNOZO.Model.Player SignInAsGuest(GameServer.Server server)
		{
			BootToSignInChoice(server);
			GameStart.Perform("tap LocalButton");
			Assert.True(Run(() => GameManager.GetPlayerData() != null && Application.loadedLevel != GameManager.LOADING_SCENE, 60), "the new player was not loaded");
			return GameManager.GetPlayerData();
		}

		/// <summary>
		/// Signs in as a guest and enters the village: the new player is kept past the tutorial on
		/// the server and the game restarted.
		/// </summary>
		protected SOLNOZO.Model.Player EnterVillage(GameServer.Server server)
		{
			SOLNOZO.Model.Player stored = SOLNOZO.Model.Player.FromStringV01(server.Village(SignInAsGuest(server).id), false);
			stored.tutorialStep = -1;
			server.Store.WriteText("players", stored.id, stored.SerializeToStringV01());
			GameManager.RestartGame();
			return WaitForRestartIntoVillage();
		}

		/// <summary>Waits for the game's restart (the loading scene) and its entry into the village again.</summary>
		protected static SOLNOZO.Model.Player WaitForRestartIntoVillage()
		{
			Assert.True(Run(() => Application.loadedLevel == GameManager.LOADING_SCENE, 10), "no restart");
			Assert.True(Run(() => Application.loadedLevel == GameManager.EDIT_SCENE
				&& UnityEngine.Object.FindObjectsOfType<BuildingEditBehaviour>().Length > 0, 60), "the village was not entered again");
			return GameManager.GetPlayerData();
		}
	}
}
