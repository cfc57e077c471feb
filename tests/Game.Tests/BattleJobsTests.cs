using System.IO;
using System.Linq;
using GamePlayer;
using SOLNOZO.Model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>Area F, battles: the attack panel, campaign missions and PvP, from the village's attack button.</summary>
	public class BattleJobsTests : GameRun
	{
		/// <summary>
		/// Enters the village as a new player past the tutorial who has won the first missions with
		/// three stars each; with an opponent, another stored player with a copy of that village and 100 crowns.
		/// Returns the opponent's id, or 0.
		/// </summary>
		int EnterVillageAfterMissions(GameServer.Server server, int missionsWon, bool opponent)
		{
			Player me = Player.FromStringV01(server.Village(SignInAsGuest(server).id), false);
			me.tutorialStep = -1;
			server.Store.WriteText("players", me.id, me.SerializeToStringV01());
			StoreMissionsWon(server, me.id, missionsWon);
			int opponentId = 0;
			if (opponent)
			{
				opponentId = server.Store.Create("accounts").Id;
				me.id = opponentId;
				me.pseudo = "Sigrid";
				me.AddCrowns(100);
				server.Store.WriteText("players", opponentId, me.SerializeToStringV01());
			}
			GameManager.RestartGame();
			Assert.True(Run(() => Application.loadedLevel == GameManager.EDIT_SCENE
				&& Object.FindObjectsOfType<BuildingEditBehaviour>().Length > 0, 60), "the village was not built");
			return opponentId;
		}

		/// <summary>Stores the player's first missions as won with three stars each.</summary>
		internal static void StoreMissionsWon(GameServer.Server server, int playerId, int missionsWon)
		{
			var missions = new Missions();
			for (int level = 1; level <= missionsWon; level++)
				missions.AddLevelInfo(new Missions.LevelInfo { stars = 3 });
			missions.SetLastLevel(missionsWon);
			server.Store.WriteText("missions", playerId, missions.SerializeToStringV01());
		}

		internal static AttackPanelPopupBehaviour OpenAttackPanel()
		{
			GameStart.Perform("tap ButtonsRightPanel/AttackButton");
			AttackPanelPopupBehaviour panel = GameObject.Find("Attack Panel").GetComponent<AttackPanelPopupBehaviour>();
			Assert.True(Run(() => panel.isVisible, 5), "no attack panel");
			return panel;
		}

		/// <summary>Types b_selfattack in the console, which starts a battle against a copy of the own village.</summary>
		internal static void SelfAttackFromTheConsole()
		{
			GameStart.Perform("key F12");
			GameStart.Frame(false);
			GameStart.Perform("b_selfattack");
			GameStart.Perform("key Escape");
		}

		/// <summary>Releases a troop at a point outside the village once the battle's map takes taps, which starts the battle.</summary>
		static BattleContext ReleaseATroop()
		{
			Assert.True(Run(() => Application.loadedLevel == GameManager.FIGHT_SCENE && ImportantGameObjectHolder.attackMapManager != null, 30), "no battle");
			// the map takes taps once its intro has scrolled it into place
			BattleContext battle = GameManager.GetBattleContext();
			Assert.True(Run(() =>
			{
				GameStart.Perform("click 40 40");
				return battle.State == BattleContext.BattleState.Attacking;
			}, 10), "no troop was released");
			return battle;
		}

		/// <summary>Releases troops at points outside the village until the battle ends and its summary shows.</summary>
		internal static BattleContext FightToTheSummary()
		{
			BattleContext battle = ReleaseATroop();
			foreach (int x in new[] { 60, 80, 100, 120 })
				GameStart.Perform("click " + x + " 40");
			Assert.True(Run(() => GameObject.Find("LeaveBattleButton")?.activeInHierarchy == true, 90), "no battle summary");
			return battle;
		}

		/// <summary>
		/// The village's attack button opens the attack panel. A player who has won no mission
		/// yet sees the campaign with its first level's flag open, the later ones hidden behind
		/// skulls, and PvP locked.
		/// </summary>
		[Fact]
		public void AttackButtonOpensTheCampaignWithTheFirstLevelOpen()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				EnterVillage(server);
				AttackPanelPopupBehaviour panel = OpenAttackPanel();
				Assert.Equal(AttackPanelPopupBehaviour.AttackPanelState.NoPvp, panel.state);
				UIButton first = GameObject.Find("LevelFlag1").GetComponent<UIButton>();
				UIButton second = GameObject.Find("LevelFlag2").GetComponent<UIButton>();
				Assert.False(first.IsHidden());
				Assert.True(second.IsHidden());
				Assert.False(GameObject.Find("LevelOnMap1").transform.Find("Skull").gameObject.activeSelf);
				Assert.True(GameObject.Find("LevelOnMap2").transform.Find("Skull").gameObject.activeSelf);
				Assert.False(GameObject.Find("ButtonFight") != null);

				// the picked level's flag is open again once the back key has let it go
				GameStart.Perform("tap LevelFlag1");
				Assert.False(first.controlIsEnabled);
				GameStart.Perform("key Escape");
				Assert.True(Run(() => first.controlIsEnabled, 5), "the first level can no longer be picked");
				Assert.True(panel.isVisible);

				// with the missions not loaded the panel still closes and opens, without PvP
				GameManager.Instance.MissionsData = null;
				panel.Close();
				panel.Display();
				Assert.True(panel.isVisible);
				Assert.Equal(AttackPanelPopupBehaviour.AttackPanelState.NoPvp, panel.state);
			}
		}

		/// <summary>
		/// The first level's flag shows the mission's details; its attack button loads the
		/// mission's map from the server. Troops released on the map (the first showing the ellipse
		/// over its target) destroy it; the summary leads
		/// home, and the mission's three stars are the player's, kept on the server, and open the
		/// second level on the attack panel.
		/// </summary>
		[Fact]
		public void CampaignMissionWonIsStoredWithItsStars()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				Player player = EnterVillage(server);
				OpenAttackPanel();
				GameStart.Perform("tap LevelFlag1");
				Assert.Equal("1", GameObject.Find("QuestNumberLabel").GetComponent<SpriteText>().Text);
				GameStart.Perform("tap QButton");
				BattleContext battle = FightToTheSummary();
				Assert.True(battle.isMission);
				// the first troop showed the ellipse over its target
				AttackMapManager map = ImportantGameObjectHolder.attackMapManager;
				Assert.Contains(map.GetComponentsInChildren<UIPanel>(), p => p.name == map.TargetPrefab.name + "(Clone)");
				Assert.Equal(3, battle.GetNumberOfStarsEarned());
				// the mission's village holds no nectar: its loot bar stays empty
				Assert.Equal(0f, Object.FindObjectOfType<AttackUIManager>().NectarProgressBar.Value);
				// the stars show, and the grass of a destroyed building its burn
				Transform stars = Object.FindObjectOfType<AttackUIManager>().StarEarnedPanel.transform;
				Assert.True(Run(() => !stars.Find("Star3").GetComponent<PackedSprite>().IsHidden(), 5), "no third star");
				Assert.Contains(map.GetComponentsInChildren<PackedSprite>(), s => s.name == "Explosion" && !s.IsHidden());
				GameStart.Perform("tap LeaveBattleButton");
				Assert.True(Run(() => Application.loadedLevel == GameManager.EDIT_SCENE, 30), "not back in the village");
				Assert.Equal(3, GameManager.Instance.MissionsData.GetLevelInfo(1).stars);
				Missions stored = Missions.FromStringV01(server.Store.ReadText("missions", player.id));
				Assert.Equal(1, stored.GetLastLevel());
				Assert.Equal(3, stored.GetLevelInfo(1).stars);
				Assert.True(Run(() => Object.FindObjectsOfType<BuildingEditBehaviour>().Length > 0, 30), "the village was not built");
				AttackPanelPopupBehaviour panel = GameObject.Find("Attack Panel").GetComponent<AttackPanelPopupBehaviour>();
				Assert.False(panel.selectableList.GetItem(0).transform.Find("Levels/LevelOnMap2/LevelFlag2").GetComponent<UIButton>().IsHidden());
			}
		}

		/// <summary>
		/// After two missions PvP opens; its fight button finds another stored player by the
		/// game's own request. Troops released on that village destroy it: the summary shows the
		/// crowns the player wins, and the server keeps the battle, takes the defender's lost crowns and
		/// gives it its replay line.
		/// </summary>
		[Fact]
		public void RandomOpponentAttackedGivesCrownsAndTheDefenderItsReplay()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				int opponent = EnterVillageAfterMissions(server, 2, true);
				OpenAttackPanel();
				GameStart.Perform("tap ButtonFight");
				BattleContext battle = FightToTheSummary();
				Assert.Equal(opponent, battle.Defender.id);
				Assert.False(battle.isMission);
				Assert.True(battle.GetNumberOfStarsEarned() > 0);
				int crowns = battle.GetAttackerTotalCrownsWon();
				Assert.True(crowns > 0);
				Assert.Equal(crowns.ToString(), GameObject.Find("Crowns").GetComponent<SpriteText>().Text);
				Assert.Equal(crowns, GameManager.GetPlayerData().GetCrowns());
				Assert.True(Run(() => server.Store.ReadList("replays", opponent).Count == 1, 10), "no replay for the defender");
				Replay replay = Replay.FromStringV01(server.Store.ReadList("replays", opponent).Single());
				Assert.Equal(GameManager.GetPlayerData().id, replay.opponentId);
				Assert.Equal(battle.GetNumberOfStarsEarned(), replay.starsEarned);
				Assert.NotNull(server.Store.ReadText("battles", replay.battleId));
				Assert.True(battle.defenderCrownsDiff.Get() < 0);
				Assert.Equal(100 + battle.defenderCrownsDiff.Get(), server.PlayerCrowns(opponent));
			}
		}
			/// <summary>
		/// Before the first troop is released, the battle's next button pays the town hall's
		/// price in gold and the game's request finds an opponent again, whose village is loaded.
		/// </summary>
		[Fact]
		public void NextOpponentCostsGoldAndLoadsAnotherBattle()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				EnterVillageAfterMissions(server, 2, true);
				OpenAttackPanel();
				GameStart.Perform("tap ButtonFight");
				Assert.True(Run(() => ImportantGameObjectHolder.attackMapManager != null, 30), "no battle");
				BattleContext first = GameManager.GetBattleContext();
				Player player = GameManager.GetPlayerData();
				int gold = player.GetGold();
				int price = WorldStats.GetPriceForNextOpponent(player.GetTownhallLevel());
				Assert.True(price > 0 && price <= gold);
				GameStart.Perform("tap NextButton");
				Assert.Equal(gold - price, player.GetGold());
				Assert.Equal(BattleContext.BattleState.Canceled, first.State);
				Assert.True(Run(() => GameManager.GetBattleContext() != first && ImportantGameObjectHolder.attackMapManager != null
					&& Application.loadedLevel == GameManager.FIGHT_SCENE, 30), "no next battle");
				Assert.Equal(1, player.ConsecutiveNextBattles);
			}
		}

		/// <summary>
		/// The console's b_selfattack fights a copy of the player's own village (the copy's id
		/// negated, as the game marks it), its hidden graveyard and its buildings on the map's edge
		/// included. The next button goes with the first troop; the finish button, once confirmed,
		/// ends the battle early with its summary, and a test battle gives no one a replay.
		/// </summary>
		[Fact]
		public void SelfAttackFromTheConsoleFightsACopyOfTheOwnVillage()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				Player player = Player.FromStringV01(server.Village(EnterVillage(server).id), false);
				foreach (var (type, x) in new[] { (Building.BUILDING_TYPE.GRAVEYARD, 20), (Building.BUILDING_TYPE.ARTIFACT_FACTORY, 6), (Building.BUILDING_TYPE.TOMB_OF_RESURRECTION, 34) })
					Assert.NotNull(player.InsertBuilding(new Building((int)type, 1, 0, x, 6, 0, 0, 0, false)));
				server.Store.WriteText("players", player.id, player.SerializeToStringV01());
				GameManager.RestartGame();
				WaitForRestartIntoVillage();
				SelfAttackFromTheConsole();
				BattleContext battle = ReleaseATroop();
				Assert.False(Object.FindObjectOfType<AttackUIManager>().NextButton.gameObject.activeSelf);
				GameStart.Perform("tap FinishBattleButton");
				Assert.True(Object.FindObjectOfType<ConfirmationPopupBehaviour>().isVisible, "no confirmation");
				GameStart.Perform("tap OKButton");
				Assert.True(Run(() => GameObject.Find("LeaveBattleButton")?.activeInHierarchy == true, 30), "no battle summary");
				Assert.True(battle.isTestBattle);
				Assert.Equal(-player.id, battle.Defender.id);
				Assert.Empty(server.Store.ReadList("replays", player.id));
			}
		}
			/// <summary>
		/// A tap on the village itself releases no troop; the battle shows the zone where troops
		/// may not be dropped instead, and a tap outside it then releases the hero on the throne, who
		/// is chosen first; his special attack goes off.
		/// </summary>
		[Fact]
		public void TapOnTheVillageShowsTheForbiddenZoneAndReleasesNothing()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				Player stored = Player.FromStringV01(server.Village(EnterVillage(server).id), false);
				Assert.NotNull(stored.InsertBuilding(new Building((int)Building.BUILDING_TYPE.VALHALLA, 1, 0, 30, 30, 0, 0, 0, false)));
				stored.ClearBuildingsCache();
				stored.AddHero(HeroStats.Type.Fenrir);
				stored.AddHeroToNewThrone(stored.GetFullMapCache()[30, 30].ID);
				server.Store.WriteText("players", stored.id, stored.SerializeToStringV01());
				GameManager.RestartGame();
				WaitForRestartIntoVillage();
				OpenAttackPanel();
				GameStart.Perform("tap LevelFlag1");
				GameStart.Perform("tap QButton");
				Assert.True(Run(() => Application.loadedLevel == GameManager.FIGHT_SCENE && ImportantGameObjectHolder.attackMapManager != null, 30), "no battle");
				Run(() => false, 1);
				BattleContext battle = GameManager.GetBattleContext();
				GameStart.Perform("click 700 300");
				Run(() => false, 0.2);
				Assert.Equal(BattleContext.BattleState.Scooting, battle.State);
				Assert.Empty(battle.attackerMoves);
				Assert.NotEmpty(GameObject.FindGameObjectsWithTag("att"));
				GameStart.Perform("click 40 40");
				Assert.True(Run(() => battle.State == BattleContext.BattleState.Attacking, 5), "no troop was released");
				AttackMapManager map = ImportantGameObjectHolder.attackMapManager;
				Assert.True(Run(() => map.releasedHeroBehaviour?.troop.IsAlive() == true && !map.releasedHeroBehaviour.IsFalling(), 5), "no hero");
				GameStart.Perform("tap specialAttackButton");
				Assert.Equal(2, battle.attackerMoves.Count);
				Run(() => false, 2);
				Assert.DoesNotContain(Directory.GetFiles(Path.Combine(server.Store.Root, "reports")).Select(File.ReadAllText), r => r.Contains("Exception"));
			}
		}
			/// <summary>
		/// In a battle the report button opens the report form once the server allows one; a
		/// title and a description typed in it are sent as typed and kept, and the form closes. The
		/// form's fields hide the phone keyboard's own input line, which once showed their text as stars.
		/// </summary>
		[Fact]
		public void BattleReportTypedInTheBattleIsKept()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				Player player = EnterVillage(server);
				SelfAttackFromTheConsole();
				Assert.True(Run(() => ImportantGameObjectHolder.attackMapManager != null, 30), "no battle");
				GameStart.Perform("tap ReportBattleButton");
				ReportBattlePopupBehaviour report = Object.FindObjectOfType<ReportBattlePopupBehaviour>();
				Assert.True(Run(() => report.isVisible, 10), "no report form");
				GameStart.Perform("tap titleTextField");
				GameStart.Perform("Troops walk through walls");
				GameStart.Frame(false);
				GameStart.Perform("tap descriptionTextField");
				GameStart.Perform("The warriors passed the wall without breaking it");
				GameStart.Frame(false);
				GameStart.Frame(false);
				GameStart.Perform("tap SendButton");
				Assert.True(Run(() => server.Store.ReadList("reports", player.id).Count == 1 && !report.isVisible, 10), "the report was not kept");
				Assert.EndsWith("report Troops walk through walls The warriors passed the wall without breaking it", server.Store.ReadList("reports", player.id)[0]);
			}
		}

		/// <summary>Enters the village and fights the first campaign mission to its summary, the server rolling the given regain chance.</summary>
		BattleContext MissionToTheSummary(GameServer.Server server, int regainRoll)
		{
			Directory.CreateDirectory(server.Store.Root);
			File.AppendAllText(Path.Combine(server.Store.Root, "settings.txt"), "regainRoll=" + regainRoll + "\n");
			EnterVillage(server);
			OpenAttackPanel();
			GameStart.Perform("tap LevelFlag1");
			GameStart.Perform("tap QButton");
			return FightToTheSummary();
		}

		/// <summary>
		/// After a mission whose end the server answers with a good roll, leaving the battle shows
		/// the troops won back (the game's share of those used, each in a row copied from the hidden
		/// template); collecting them tells the server,
		/// adds them to the camps and goes home.
		/// </summary>
		[Fact]
		public void TroopsRegainedAfterABattleAreCollected()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				BattleContext battle = MissionToTheSummary(server, 90);
				Player player = GameManager.GetPlayerData();
				Assert.True(Run(() => battle.randomChance == 90, 10), "no roll from the server");
				int troops = player.GetTotalTroopsCountThatCanFight();
				GameStart.Perform("tap LeaveBattleButton");
				RegainTroopsPopupBehaviour popup = Object.FindObjectOfType<RegainTroopsPopupBehaviour>();
				Assert.True(Run(() => popup.isVisible, 10), "no regained troops");
				// the popup's orange star flies to its place, where it makes its particles
				Run(() => false, 1);
				Assert.DoesNotContain(Directory.GetFiles(Path.Combine(server.Store.Root, "reports")).Select(File.ReadAllText), r => r.Contains("RegainTroopsPopupBehaviour"));
				Assert.False(UIManager.IsShown(popup.regainedTroopsListObjectPrefab));
				int regained = battle.regainedTroops.Values.Sum();
				Assert.True(regained > 0);
				GameStart.Perform("tap collectButton");
				Assert.Equal(troops + regained, player.GetTotalTroopsCountThatCanFight());
				Assert.True(Run(() => Application.loadedLevel == GameManager.EDIT_SCENE, 30), "not back in the village");
				Assert.Equal(0, server.Store.Get("accounts", player.id).GetInt("regainOffered"));
			}
		}

		/// <summary>
		/// The summary's instant battle button offers the troops used again for gems; buying
		/// them pays the server (irt), puts them back in the camps and starts the next mission, which
		/// the finish button leaves before the first troop.
		/// </summary>
		[Fact]
		public void InstantBattleRecruitsTheTroopsUsedAndStartsTheNextMission()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				BattleContext battle = MissionToTheSummary(server, 0);
				Player player = GameManager.GetPlayerData();
				int gems = player.GetHardCurrency();
				int troops = player.GetTotalTroopsCountThatCanFight();
				GameStart.Perform("tap InstantBattleButton");
				InstantBattlePopupBehaviour popup = Object.FindObjectOfType<InstantBattlePopupBehaviour>();
				Assert.True(Run(() => popup.isVisible, 10), "no instant battle offer");
				int beer = 0, nectar = 0;
				int price = player.GetInstantBattleCostInGems(battle.GetRerecruitableTroopsList(), ref beer, ref nectar);
				GameStart.Perform("tap Instant Battle Panel/buyButton");
				Assert.Equal(troops + battle.GetRerecruitableTroopsList().Values.Sum(), player.GetTotalTroopsCountThatCanFight());
				Assert.True(Run(() => GameManager.GetBattleContext() != battle && ImportantGameObjectHolder.attackMapManager != null
					&& Application.loadedLevel == GameManager.FIGHT_SCENE, 30), "no next battle");
				Assert.True(GameManager.GetBattleContext().isMission);
				Assert.Equal(2, GameManager.GetBattleContext().Defender.id);
				Assert.Equal(gems - price, server.Store.Get("accounts", player.id).GetInt("gems"));
				GameStart.Perform("tap FinishBattleButton");
				Assert.True(Run(() => Application.loadedLevel == GameManager.EDIT_SCENE, 30), "not back home before the first troop");
			}
		}

		/// <summary>
		/// The solo quest's adventure chapter shows the fight button on the quest page; it
		/// loads the chapter's map (gmm) into a battle whose stars progress the diary, which the
		/// server keeps.
		/// </summary>
		[Fact]
		public void QuestMapBattleProgressesTheAdventureChapter()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				Player player = UiJobsTests.AtQuestLevel(server, EnterVillage(server), new QuestDiary(1, 0, 2, false));
				Assert.True(Run(() => GameObject.Find("ActivitiesButtons/QuestButton")?.activeInHierarchy == true, 20), "no quest side button");
				GameStart.Perform("tap ActivitiesButtons/QuestButton");
				Assert.True(Run(() => GameObject.Find("m_buttonFight")?.activeInHierarchy == true, 20), "no fight button");
				GameStart.Perform("tap m_buttonFight");
				BattleContext battle = FightToTheSummary();
				Assert.True(battle.isQuestMap);
				Assert.Equal(1, battle.Defender.id);
				Assert.Equal(3, player.Diary.QuestProgress);
				GameStart.Perform("tap LeaveBattleButton");
				Assert.True(Run(() => Application.loadedLevel == GameManager.EDIT_SCENE, 30), "not back in the village");
				Assert.True(Run(() => Player.FromStringV01(server.Village(player.id), false).Diary.QuestProgress == 3, 60), "the server does not keep the progress");
			}
		}

		/// <summary>
		/// On the guild quest's page, the attack button of an island with battle restrictions
		/// (the second quest's island bars the warriors, a new player's only troops) opens the
		/// restrictions panel, which shows them locked (its all-restrictions view the small icons instead); its attack button starts the battle, where
		/// their button is locked and a tap on the map releases nothing.
		/// </summary>
		[Fact]
		public void RestrictionsPanelBeforeAGuildQuestBattleLocksTheBarredTroops()
		{
			using (var guilds = new GuildJobsTests())
			using (guilds.NewServer())
			{
				guilds.AttackTheGuildQuestsFirstIsland(2);
				BattleRestrictionsPanel panel = Object.FindObjectOfType<BattleRestrictionsPanel>();
				Assert.True(Run(() => panel.isVisible, 5), "no restrictions panel");
				Assert.NotNull(GameObject.Find("m_troopItemPrefab(Clone)/m_lockIcon"));
				// the army view lists the troops' rows, the all-restrictions view the small icons alone
				Assert.Empty(UIManager.ShownWidgets("m_miniTroopItemPrefab(Clone)"));
				GameStart.Perform("tap m_allRestrictionsButton");
				Assert.NotEmpty(UIManager.ShownWidgets("m_miniHeroItemPrefab(Clone)"));
				Assert.Empty(UIManager.ShownWidgets("m_troopItemPrefab(Clone)"));
				GameStart.Perform("tap m_armyRestrictionsButton");
				GameStart.Perform("tap BattleRestricionsPanel/m_attackButton");
				Assert.True(Run(() => Application.loadedLevel == GameManager.FIGHT_SCENE && ImportantGameObjectHolder.attackMapManager != null, 30), "no battle");
				Assert.NotNull(GameObject.Find("Button0/Locked"));
				Run(() => false, 1);
				GameStart.Perform("click 40 40");
				Run(() => false, 0.5);
				Assert.Empty(GameManager.GetBattleContext().attackerMoves);
			}
		}

		/// <summary>
		/// Recording a battle is switched off in the game's own code: even in the tutorial's
		/// battle, where it would be offered, neither the record button nor the share button shows.
		/// </summary>
		[Fact]
		public void TutorialBattleOffersNoRecording()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				Assert.True(SignInAsGuest(server).IsInTutorial());
				Assert.True(Run(() => ImportantGameObjectHolder.attackMapManager != null, 30), "no battle");
				Assert.Null(GameObject.Find("ReplayRecording/m_recordBattleButton"));
				Assert.Null(GameObject.Find("ReplayRecording/m_shareReplayButton"));
			}
		}
	}
}
