using System.IO;
using System.Linq;
using GamePlayer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>Quest, achievement, event, tutorial and interface jobs (K) from the village.</summary>
	public class UiJobsTests : GameRun
	{
		/// <summary>The settings' help button opens the help on its Basics page, with every page of the help table listed.</summary>
		[Fact]
		public void HelpOpensOnTheBasicsPageWithEveryPageListed()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				EnterVillage(server);
				GameStart.Perform("tap SettingsButton");
				GameStart.Perform("tap HelpButton");
				HelpPopupBehaviour help = UnityEngine.Object.FindObjectOfType<HelpPopupBehaviour>();
				Assert.True(Run(() => help.isVisible, 5), "no help");
				SpriteText[] texts = UnityEngine.Object.FindObjectsOfType<SpriteText>();
				Assert.Contains(texts, t => t.name == "m_tittle" && t.Text == "{help_title_0}");
				Assert.Contains(texts, t => t.name == "m_textPrefab(Clone)" && t.Text == "{help_text_0}");
				Assert.Equal(13, texts.Count(t => t.name == "DescriptionTitle" && t.Text.StartsWith("{help_title_")));
				// its forum button opens the forum's page
				Assert.Contains("OpenURL: https://game-community.example/forum/index.php", ShopJobsTests.Logged("tap m_ForumButton"));
			}
		}

		/// <summary>
		/// The settings' chat language button opens the choice of chat languages; the one chosen
		/// goes to the server (sgl), which keeps it and starts the wait until the next change, for which
		/// the button is locked.
		/// </summary>
		[Fact]
		public void ChatLanguageChosenReachesTheServerAndLocksItsButton()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				SOLNOZO.Model.Player player = EnterVillage(server);
				GameStart.Perform("tap SettingsButton");
				GameStart.Perform("tap Chat Language Set");
				Assert.True(UnityEngine.Object.FindObjectOfType<LanguagePopupBehaviour>().isVisible, "no chat language choice");
				// the third of the list, Turkish: the chosen language's row (the first) takes no tap, so it is the second that does
				GameStart.Perform("tap m_button 2");
				Assert.Equal(2, SOLNOZO.Model.LanguageHelper.Instance.CurrentChatLanguage);
				Assert.True(Run(() => server.Store.Get("accounts", player.id).Get("chatLanguage") == "2", 10), "the server did not keep the language");
				UIButton button = GameObject.Find("Chat Language Set").GetComponent<UIButton>();
				Assert.True(Run(() => !button.controlIsEnabled, 10), "the button was not locked");
			}
		}

		/// <summary>
		/// The achievements button lists the achievements by the table; collecting one that is
		/// done gives its gems, which the server (arm) keeps.
		/// </summary>
		[Fact]
		public void AchievementCollectedGivesItsGemsOnTheServer()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				SOLNOZO.Model.Player player = EnterVillage(server);
				Assert.True(Run(() => GameManager.Instance.notificationManager.IsScreenEmpty(), 10), "the screen did not clear");
				// an achievement fed a count that the village holds keeps it at each data update: "walls" (18)
				// stands at the walls' number, and the cannons', taverns', troop boats' and gold mines' are not done
				player.UpdateBuildingAchievements();
				player.UpdateBuildingAchievements();
				Assert.Equal(player.GetBuildingQuantityOfBuildedBuildingsFromCache(9, true) + 1, player.GetAllAchievementsProgression()[18][0]);
				Assert.All(new[] { 12, 15, 16, 51 }, a => Assert.True(player.GetAllAchievementsProgression()[a][0] > 0, "achievement " + a + " done by itself"));
				GameStart.Perform("tap AchievementButton");
				AchievementPopupBehaviour achievements = UnityEngine.Object.FindObjectOfType<AchievementPopupBehaviour>();
				Assert.True(Run(() => achievements.Counter.GetComponent<SpriteText>().Text.Contains(" / "), 10), "the achievements were not listed");
				int gems = player.GetHardCurrency();
				Assert.True(player.GetAchievementsNumberToCollect() > 0);
				// a completed row's progress label stands on its hidden bar, and a collected row's
				System.Func<bool> progressOfADoneRow = () => UnityEngine.Object.FindObjectsOfType<SpriteText>().Any(t => t.Text.StartsWith("-") && t.Text.Contains(" / ") && UIManager.IsShown(t.gameObject));
				Assert.False(progressOfADoneRow(), "a completed row shows its progress");
				int experience = player.GetExp();
				GameStart.Perform("tap CollectButton");
				Assert.True(player.GetHardCurrency() > gems, "no gems collected");
				// the reward's confirmation counts up to the gems and experience taken, and the bar shows the experience left to the next level
				AchievementRewardConfirmationPopupBehaviour reward = UnityEngine.Object.FindObjectOfType<AchievementRewardConfirmationPopupBehaviour>();
				Assert.True(reward.isVisible, "no reward confirmation");
				Assert.Equal((player.GetSubstractedExpForNextLevel() - player.GetSubstractedExp()).ToString(), ImportantGameObjectHolder.editUIManager.ExperienceProgressBar.Text);
				Assert.True(Run(() => reward.gemReward.Text == "+ " + (player.GetHardCurrency() - gems) && reward.xpReward.Text == "+ " + (player.GetExp() - experience), 10), "the rewards were not shown");
				Assert.True(Run(() => !reward.isVisible, 10), "the confirmation did not close");
				Assert.True(achievements.isVisible, "the achievements did not stay");
				Assert.True(Run(() => achievements.Counter.GetComponent<SpriteText>().Text.StartsWith("1 / "), 5), "the counter did not move");
				Assert.False(progressOfADoneRow(), "a collected row shows its progress");
				Assert.True(Run(() => server.Store.Get("accounts", player.id).GetInt("gems") == player.GetHardCurrency(), 10), "the server does not have the gems");
				// the show-me of walls (18) and of troop boats (12) opens the shop's list at the row of the building, blinking
				foreach (var (achievement, category, building) in new[] { (18, SOLNOZO.Model.ShopStats.Category.Defenses, 9), (12, SOLNOZO.Model.ShopStats.Category.Army, 7) })
				{
					if (!achievements.isVisible)
						GameStart.Perform("tap AchievementButton");
					GameStart.Perform("tap ShowMeButton " + (UIManager.ShownWidgets("ShowMeButton").FindIndex(b => (int)b.GetComponent<UIButton>().Data == achievement) + 1));
					ShopDetailPopupBehaviour shop = UnityEngine.Object.FindObjectOfType<ShopDetailPopupBehaviour>();
					Assert.True(shop.isVisible, "no shop for achievement " + achievement);
					int place = SOLNOZO.Model.WorldStats.GetInstance().GetShopStatsForCategory(category).FindIndex(s => s.GetItemID() == building);
					Assert.NotNull(((Component)shop.selectableList.GetItem(place)).transform.Find(category + "Shop" + place).GetComponent<FadingSprite>());
					GameStart.Perform("tap Shop Details Panel/CloseButton");
				}
			}
		}
	
		/// <summary>
		/// Enters the village of a level-5 player (the level at which the game asks for the solo
		/// quest), with the diary given (null: the stored one).
		/// </summary>
		SOLNOZO.Model.Player EnterAtQuestLevel(GameServer.Server server, SOLNOZO.Model.QuestDiary diary)
		{
			return AtQuestLevel(server, EnterVillage(server), diary);
		}

		/// <summary>Restarts the entered player's village at level 5 with the diary given (null: the stored one).</summary>
		internal static SOLNOZO.Model.Player AtQuestLevel(GameServer.Server server, SOLNOZO.Model.Player entered, SOLNOZO.Model.QuestDiary diary)
		{
			SOLNOZO.Model.Player stored = SOLNOZO.Model.Player.FromStringV01(server.Village(entered.id), false);
			stored.level = new SOLNOZO.Helpers.IntProtected(5);
			if (diary != null)
				typeof(SOLNOZO.Model.Player).GetProperty("Diary").SetValue(stored, diary);
			server.Store.WriteText("players", stored.id, stored.SerializeToStringV01());
			GameManager.RestartGame();
			return WaitForRestartIntoVillage();
		}

		/// <summary>
		/// At level 5 the game asks the server for its solo quest (gqm); the diary begins the
		/// quest, its introduction shows, and the activities popup opens on the quest page with the
		/// first chapter, its story and the shortcut to its goal (training).
		/// </summary>
		[Fact]
		public void SoloQuestBeginsAndShowsItsFirstChapter()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				SOLNOZO.Model.Player player = EnterAtQuestLevel(server, null);
				Assert.True(Run(() => Object.FindObjectOfType<QuestIntroPopupBehaviour>().isVisible, 20), "no quest introduction");
				Assert.Contains(Object.FindObjectsOfType<SpriteText>(), t => t.name == "Title" && t.Text == "The Frozen Fjord");
				GameStart.Perform("tap Quest Introduction Panel/m_buttonOk");
				Assert.True(Run(() => Object.FindObjectsOfType<QuestPage>().Any(page => page.gameObject.activeInHierarchy), 20), "no quest page");
				Assert.Equal(1, player.Diary.QuestId);
				Assert.Equal(0, player.Diary.ChapterId);
				SpriteText[] texts = Object.FindObjectsOfType<SpriteText>();
				Assert.Contains(texts, t => t.name == "m_titleMain" && t.Text == "The Frozen Fjord");
				Assert.Contains(texts, t => t.name == "m_chapterDescriptionMain" && t.Text == "Train your warriors for the journey north.");
				Assert.True(GameObject.Find("m_buttonTrain")?.activeInHierarchy == true, "no training shortcut");
				Assert.Null(GameObject.Find("m_buttonCollect"));
				Assert.True(Run(() => SOLNOZO.Model.Player.FromStringV01(server.Village(player.id), false).Diary.QuestId == 1, 60), "the diary was not saved");
			}
		}

		/// <summary>
		/// A chapter whose goal is reached shows its collect button on the quest page; collecting
		/// gives its reward (500 gold), the page then tells to wait for the next chapter, and the
		/// server (pqm) keeps the village with the gold and the diary with the reward taken.
		/// </summary>
		[Fact]
		public void FinishedChapterRewardIsCollectedAndKept()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				SOLNOZO.Model.Player player = EnterAtQuestLevel(server, new SOLNOZO.Model.QuestDiary(1, 2, 0, false));
				Assert.True(Run(() => GameObject.Find("m_buttonCollect")?.activeInHierarchy == true, 20), "no collect button");
				int gold = player.GetGold();
				GameStart.Perform("tap m_buttonCollect");
				Assert.True(Run(() => player.Diary.IsChapterRewardTaken(), 5), "the reward was not taken");
				Assert.Equal(gold + 500, player.GetGold());
				Assert.True(Run(() => GameObject.Find("m_chapterUnavailable/Label")?.GetComponent<SpriteText>().Text == "{Quest_Wait_For_Next_Chapter}", 5), "the page does not tell to wait for the next chapter");
				Assert.True(Run(() => SOLNOZO.Model.Player.FromStringV01(server.Village(player.id), false) is var stored
					&& stored.Diary.ChapterRewardRedeemed && stored.GetGold() == gold + 500, 60), "the server does not keep the reward");
			}
		}

		/// <summary>
		/// The last chapter's reward collected once the quest's time is over finishes the quest:
		/// its popup shows the quest's name once the activities are closed; the next start begins the
		/// next quest.
		/// </summary>
		[Fact]
		public void LastChapterCollectedShowsTheQuestFinished()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				SOLNOZO.Model.Player entered = EnterVillage(server);
				// the quest's 96 hours (its chapters' 24, 24 and 48) end in 15 seconds
				GameServer.Record account = server.Store.Get("accounts", entered.id);
				account.Set("quest", 1);
				account.Set("questStart", System.DateTime.UtcNow.AddHours(-96).AddSeconds(15).Ticks);
				server.Store.Save("accounts", account);
				SOLNOZO.Model.Player player = AtQuestLevel(server, entered, new SOLNOZO.Model.QuestDiary(1, 3, 2, false));
				Assert.True(Run(() => GameObject.Find("m_buttonCollect")?.activeInHierarchy == true, 20), "no collect button");
				Assert.True(Run(() => player.Diary.IsNextChapterAvailable(GameManager.GetTimeNowInMiliseconds()), 20), "the quest did not end");
				GameStart.Perform("tap m_buttonCollect");
				Assert.True(Run(() => player.Diary.IsQuestFinished(), 10), "the quest was not finished");
				QuestFinishPopupBehaviour popup = Object.FindObjectOfType<QuestFinishPopupBehaviour>();
				Assert.False(popup.isVisible);
				// the activities (which the quest's end shows again) closed, the popup comes
				TabbedPopupBehaviour activities = GameObject.Find("ActivitiesPanel").GetComponent<TabbedPopupBehaviour>();
				Assert.True(Run(() => (!activities.isVisible || GameStart.Perform("tap ActivitiesPanel/CloseButton")) && popup.isVisible, 15), "no quest finished");
				Assert.Contains(Object.FindObjectsOfType<SpriteText>(), t => t.name == "m_questName" && t.Text == "The Frozen Fjord");
				// the next start (of a new process, which has no quest yet) with the quest's time over begins the other quest at its first chapter
				account = server.Store.Get("accounts", entered.id);
				account.Set("questStart", System.DateTime.UtcNow.AddHours(-97).Ticks);
				server.Store.Save("accounts", account);
				SOLNOZO.Model.WorldStats.GetInstance().CurrentQuest = null;
				GameManager.RestartGame();
				player = WaitForRestartIntoVillage();
				Assert.True(Run(() => Object.FindObjectOfType<QuestIntroPopupBehaviour>().isVisible, 20), "no next quest");
				Assert.Contains(Object.FindObjectsOfType<SpriteText>(), t => t.name == "Title" && t.Text == "The Iron Coast");
				Assert.Equal(2, player.Diary.QuestId);
				Assert.Equal(0, player.Diary.ChapterId);
			}
		}

		/// <summary>
		/// L: p_progressQuest typed in the console completes the current chapter's goal, which the
		/// server keeps with the village.
		/// </summary>
		[Fact]
		public void ProgressQuestCommandCompletesTheChapter()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				SOLNOZO.Model.Player player = EnterAtQuestLevel(server, new SOLNOZO.Model.QuestDiary(1, 0, 0, false));
				Assert.True(Run(() => SOLNOZO.Model.WorldStats.GetInstance().CurrentQuest != null, 20), "no quest");
				GameStart.Perform("key F12");
				GameStart.Frame(false);
				GameStart.Perform("p_progressQuest");
				GameStart.Frame(true);
				GameStart.Perform("key Escape");
				GameStart.Frame(false);
				int goal = player.Diary.GetCurrentChapter().GetRequirements();
				Assert.True(goal > 0);
				Assert.Equal(goal, player.Diary.QuestProgress);
				Assert.True(Run(() => SOLNOZO.Model.Player.FromStringV01(server.Village(player.id), false).Diary.QuestProgress == goal, 60), "the server does not keep the progress");
			}
		}

		/// <summary>
		/// The activities popup opens on the quest page; its war tab switches to the war page,
		/// which asks the server for the player's guild (ggd) and, with none, shows the no-guild view;
		/// its discount tab shows that no discount runs.
		/// </summary>
		[Fact]
		public void ActivitiesTabSwitchesToTheWarPage()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				EnterAtQuestLevel(server, new SOLNOZO.Model.QuestDiary(1, 0, 0, false));
				Assert.True(Run(() => GameObject.Find("ActivitiesButtons/QuestButton")?.activeInHierarchy == true, 20), "no quest side button");
				GameStart.Perform("tap ActivitiesButtons/QuestButton");
				Assert.True(Run(() => Object.FindObjectOfType<QuestPage>()?.gameObject.activeInHierarchy == true, 20), "no quest page");
				QuestPage quest = Object.FindObjectOfType<QuestPage>();
				GameStart.Perform("tap WarTab(Clone)");
				Assert.False(quest.gameObject.activeInHierarchy);
				Assert.True(Run(() => Object.FindObjectOfType<ActivitiesWarPage>() != null, 10), "no war page");
				ActivitiesWarPage war = Object.FindObjectOfType<ActivitiesWarPage>();
				Assert.True(war.transform.Find("NoGuild").gameObject.activeSelf);
				Assert.False(war.transform.Find("InGuild").gameObject.activeSelf);
				// with no discount running the discount tab shows none, its crafting pack page hidden
				GameStart.Perform("tap DiscountTab(Clone)");
				DiscountPage discount = Object.FindObjectOfType<DiscountPage>();
				Assert.True(discount.NoDiscount.activeSelf && !discount.CraftPackPage.gameObject.activeSelf, "a crafting pack shown");
			}
		}

		/// <summary>
		/// An arena event the server gives (sed) shows its side button beside the quest's; it opens the activities
		/// popup on the event's page with its tiers, whose fight button goes to the attack panel, which shows the event's button.
		/// </summary>
		[Fact]
		public void ArenaEventPageShowsItsTiersAndLeadsToTheFight()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				File.WriteAllText(Path.Combine(server.Store.Root, "events.txt"), "3^" + GameServer.Server.Date(System.DateTime.UtcNow.AddDays(1)) + "^"
					+ (int)EventData.Type.Double_Loot + "^5&10|10&20|20&40^2");
				EnterAtQuestLevel(server, new SOLNOZO.Model.QuestDiary(1, 0, 0, false));
				Assert.True(Run(() => GameObject.Find("ActivitiesButtons/BattleEventButton")?.activeInHierarchy == true, 20), "no event side button");
				GameStart.Perform("tap ActivitiesButtons/BattleEventButton");
				Assert.True(Run(() => Object.FindObjectOfType<SpecialEventPage>() != null, 10), "no event page");
				SpecialEventPage page = Object.FindObjectOfType<SpecialEventPage>();
				Assert.True(page.SpecialEvent.activeSelf);
				Transform shown = page.SpecialEvent.transform;
				Assert.Equal(new[] { "5", "10", "20" }, new[] { 0, 1, 2 }.Select(i => shown.Find("Tier" + i + "/tierText1").GetComponent<SpriteText>().Text));
				Assert.StartsWith("40 ", shown.Find("TierGems2").GetComponent<SpriteText>().Text);
				GameStart.Perform("tap EventFightButton");
				Assert.False(Object.FindObjectOfType<TabbedPopupBehaviour>().isVisible, "the activities stay open");
				AttackPanelPopupBehaviour attackPanel = GameObject.Find("Attack Panel").GetComponent<AttackPanelPopupBehaviour>();
				Assert.True(Run(() => attackPanel.isVisible, 5), "no attack panel");
				Assert.True(attackPanel.specialEventButton.activeInHierarchy, "no event button on the attack panel");
				// the attack panel's event button goes back to the event's page, not the running quest's
				GameStart.Perform("tap " + attackPanel.specialEventButton.name);
				Assert.True(Run(() => page.gameObject.activeInHierarchy && page.SpecialEvent.activeSelf, 5), "no event page from the attack panel");
				Assert.DoesNotContain(Object.FindObjectsOfType<QuestPage>(), quest => quest.gameObject.activeInHierarchy);

				// a page left holding an event that has ended takes the running one again, and keeps it
				EventData ended = EventData.SpecialEventDataFromString("3^" + GameServer.Server.Date(System.DateTime.UtcNow.AddDays(-1)) + "^"
					+ (int)EventData.Type.Double_Loot + "^5&10|10&20|20&40^2")[0];
				typeof(SpecialEventPage).GetField("_eventData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(page, ended);
				Run(() => false, 1);
				Assert.False(page.Empty, "the running event was dropped again");
			}
		}

		/// <summary>The attack panel's event button opens the activities on the event's page, also before they were ever shown.</summary>
		[Fact]
		public void AttackPanelsEventButtonOpensTheEventPage()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				File.WriteAllText(Path.Combine(server.Store.Root, "events.txt"), "3^" + GameServer.Server.Date(System.DateTime.UtcNow.AddDays(1)) + "^"
					+ (int)EventData.Type.Double_Loot + "^5&10|10&20|20&40^2");
				EnterAtQuestLevel(server, new SOLNOZO.Model.QuestDiary(1, 0, 0, false));
				Assert.True(Run(() => GameObject.Find("ActivitiesButtons/BattleEventButton")?.activeInHierarchy == true, 20), "no event side button");
				GameStart.Perform("tap AttackButton");
				AttackPanelPopupBehaviour attackPanel = GameObject.Find("Attack Panel").GetComponent<AttackPanelPopupBehaviour>();
				Assert.True(Run(() => attackPanel.isVisible && attackPanel.specialEventButton.activeInHierarchy, 5), "no event button on the attack panel");
				GameStart.Perform("tap " + attackPanel.specialEventButton.name);
				Assert.True(Run(() => Object.FindObjectOfType<SpecialEventPage>()?.SpecialEvent.activeInHierarchy == true, 5), "no event page from the attack panel");
			}
		}

		/// <summary>
		/// A town hall upgrade started by a player linked to neither Facebook nor Google shows, once the
		/// screen is free, the reminder to save the village; its settings button closes it and opens the
		/// settings, whose buttons link the account.
		/// </summary>
		[Fact]
		public void TownhallUpgradeRemindsToSaveTheVillageAndLeadsToTheSettings()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				SOLNOZO.Model.Player player = EnterVillage(server);
				VillageJobsTests.TapBuilding(player.map.Cast<SOLNOZO.Model.Building>().First(b => b != null && b.IsTownhall()));
				GameStart.Perform("tap UpgradeButtonPrefab(Clone)");
				GameStart.Perform("tap UpgradeButton");
				SaveReminderPopupBehaviour reminder = Object.FindObjectOfType<SaveReminderPopupBehaviour>();
				Assert.True(Run(() => reminder.isVisible, 30), "no reminder");
				GameStart.Perform("tap Save Reminder Panel/SettingsButton");
				Assert.False(reminder.isVisible, "the reminder stays");
				Assert.True(Object.FindObjectOfType<SettingsPanel>().Settings.GetComponent<GenericPopupBehaviour>().isVisible, "no settings");
			}
		}

		/// <summary>
		/// The village's first frame lays its interface out to the screen's edges as the resize guard
		/// sees the screen: the settings at the right edge, the chat at the bottom left, the top bar at the top left.
		/// </summary>
		[Fact]
		public void VillageInterfaceIsLaidOutToTheScreensEdges()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				EnterVillage(server);
				Camera gui = Device.GetCamera(Device.Cameras.Gui);
				Vector3 bottomLeft = gui.ViewportToWorldPoint(Vector3.zero), topRight = gui.ViewportToWorldPoint(Vector3.one);
				Assert.Equal(topRight.x, GameObject.Find("SettingsPanel Container").transform.position.x);
				Assert.Equal((Vector2)bottomLeft, (Vector2)GameObject.Find("ChatPanel Container").transform.position);
				Assert.Equal(new Vector2(bottomLeft.x, topRight.y), (Vector2)GameObject.Find("Top UI Panel Container").transform.position);
			}
		}
	}
}
