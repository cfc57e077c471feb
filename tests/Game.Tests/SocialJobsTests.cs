using System.IO;
using System.Linq;
using GamePlayer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>Social and ranking jobs (H) from the village.</summary>
	public class SocialJobsTests : GameRun
	{
		/// <summary>
		/// A league reward in the player's reply is shown (30 beer) and claimed (cls); the
		/// hall-of-fame button opens the league panel, which lists the league's stored players with
		/// their crowns and rewards, and whose info button lists the leagues. Its general tab
		/// opens the hall of fame, whose global ranking lists every stored player.
		/// </summary>
		[Fact]
		public void LeaguePanelListsTheLeaguesPlayers()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				SOLNOZO.Model.Player player = EnterVillage(server);
				RegisterOther(server, "Ragnar");
				GameServer.Record account = server.Store.Get("accounts", player.id);
				account.Set("leagueReward", "6_0");
				server.Store.Save("accounts", account);
				GameManager.RestartGame();
				player = WaitForRestartIntoVillage();
				LeagueRewardPopupPanel reward = UnityEngine.Object.FindObjectOfType<LeagueRewardPopupPanel>();
				Assert.True(Run(() => reward.isVisible, 10), "no league reward");
				Assert.StartsWith("30 ", reward.reward.Text);
				Assert.True(Run(() => server.Store.Get("accounts", player.id).Get("leagueReward") == "0", 10), "the reward was not claimed (cls)");
				GameStart.Perform("tap League Reward Panel/CloseButton");

				Assert.True(Run(() => GameManager.Instance.notificationManager.IsScreenEmpty(), 10), "the screen did not clear");
				GameStart.Perform("tap HallOfFameButton");
				Assert.True(Run(() => UnityEngine.Object.FindObjectsOfType<UIListItemContainer>()
					.Count(row => row.transform.Find("Rank")?.GetComponent<SpriteText>().Text.Length > 0) == 2, 10), "the league's two players are not listed");
				Assert.Contains(UnityEngine.Object.FindObjectsOfType<SpriteText>(), t => t.name == "Name" && t.Text == "Ragnar");
				Assert.True(UnityEngine.Object.FindObjectOfType<LeaguesPopupBehaviour>().isVisible);
				GameStart.Perform("tap InfoButton");
				Assert.True(UnityEngine.Object.FindObjectOfType<LeaguesListPopupBehaviour>().isVisible, "no leagues list");
				GameStart.Perform("tap Leagues List Panel/CloseButton");

				GameStart.Perform("tap ButtonGeneral");
				Assert.True(Run(() => UnityEngine.Object.FindObjectsOfType<SpriteText>().Any(t => t.name == "PlayerName" && t.Text == "Ragnar"), 10), "the hall of fame does not list the other player");
				Assert.True(UnityEngine.Object.FindObjectOfType<HallOfFamePanelPopupBehaviour>().isVisible);
			}
		}

		/// <summary>
		/// The hall of fame's details button of the other player (first, with more crowns)
		/// opens his card with his guild and league rank; its visit button shows his village in the fight scene without a battle,
		/// and returning brings the player home.
		/// </summary>
		[Fact]
		public void HallOfFameDetailsVisitTheOtherVillage()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				EnterVillage(server);
				SOLNOZO.Model.Player stored = RegisterOther(server, "Ragnar");
				GameServer.Record guild = server.Store.Create("guilds");
				guild.Set("name", "Northmen");
				server.Store.Save("guilds", guild);
				GameServer.Record account = server.Store.Get("accounts", stored.id);
				account.Set("gid", guild.Id);
				server.Store.Save("accounts", account);
				Assert.True(Run(() => GameManager.Instance.notificationManager.IsScreenEmpty(), 10), "the screen did not clear");
				GameStart.Perform("tap HallOfFameButton");
				Assert.True(Run(() => UnityEngine.Object.FindObjectOfType<LeaguesPopupBehaviour>().isVisible, 10), "no league panel");
				GameStart.Perform("tap ButtonGeneral");
				Assert.True(Run(() => UnityEngine.Object.FindObjectsOfType<SpriteText>().Any(t => t.name == "PlayerName" && t.Text == "Ragnar"), 10), "the hall of fame does not list the other player");
				GameStart.Perform("tap DetailsButton");
				PlayerDetailsPopupBehaviour card = UnityEngine.Object.FindObjectOfType<PlayerDetailsPopupBehaviour>();
				// gpd, then his guild (ggd) and his place in his league (llm)
				Assert.True(Run(() => card.isVisible && card.PlayerName.Text == "Ragnar" && card.GuildName.Text == "Northmen" && card.Rank.Text == "#1", 10),
					"the card does not show the other player: " + card.PlayerName.Text + ", " + card.GuildName.Text + ", " + card.Rank.Text);
				GameStart.Perform("tap ButtonVisit");
				Assert.True(Run(() => Application.loadedLevel == GameManager.FIGHT_SCENE, 30), "no visit");
				Assert.True(GameManager.GetBattleContext().isVisit);
				Assert.Equal(stored.id, GameManager.GetBattleContext().Defender.id);
				Assert.False(GameManager.GetBattleContext().BattleStarted);
				Assert.True(Run(() => UnityEngine.Object.FindObjectsOfType<BuildingAttackBehaviour>().Length > 0
					&& UnityEngine.Object.FindObjectOfType<AttackUIManager>().FinishBattleButton.methodToInvoke == "LeaveBattleButtonPress", 30), "the other village is not shown");
				Assert.False(GameObject.Find("Top Panel") != null || GameObject.Find("Top Right Container") != null, "the battle's top bar shows");
				GameStart.Perform("tap FinishBattleButton");
				Assert.True(Run(() => Application.loadedLevel == GameManager.EDIT_SCENE, 30), "not back home");
			}
		}

		/// <summary>
		/// The uber info popup's gifts page lists the gifts of a player's Facebook friends from the server
		/// only when the player's linked Facebook account is connected
		/// (ggm); a guest has none linked, so the page asks to connect and lists nothing, and offers no requests to friends.
		/// </summary>
		[Fact]
		public void GiftsPageAsksToConnectFacebook()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				EnterVillage(server);
				UberInfoPopupBehaviour popup = ImportantGameObjectHolder.editUIManager.uberInfoPopup;
				Assert.True(Run(() =>
				{
					GameStart.Perform("tap ButtonsLeftPanel/EventsButton");
					return popup.isVisible;
				}, 20), "no uber info popup");
				GameStart.Perform("tap GiftsButton");
				MessagesPopup gifts = UnityEngine.Object.FindObjectOfType<MessagesPopup>();
				Assert.True(Run(() => gifts.connectToFacebookButton.gameObject.activeSelf, 10), "the page does not ask to connect Facebook");
				Assert.False(gifts.MessagesPage.activeSelf);
				Assert.False(gifts.SendGoldRequest.gameObject.activeInHierarchy, "the gold request is offered");
				Assert.Empty(gifts.gifts);
			}
		}

		/// <summary>
		/// Facebook is not logged in, so no friends are loaded after login; gold missing for the
		/// town hall's upgrade is offered for gems and as a fill-up, but asking friends (the friend
		/// selector) is not.
		/// </summary>
		[Fact]
		public void MissingGoldIsNotAskedOfFacebookFriends()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				SOLNOZO.Model.Player player = EnterVillage(server);
				player.SpendCurrency(SOLNOZO.Model.BuildingStats.BuildingProductionType.Gold, player.GetGold());
				VillageJobsTests.TapBuilding(player.townHall);
				GameStart.Perform("tap UpgradeButtonPrefab(Clone)");
				GameStart.Perform("tap UpgradeButton");
				BuyMoreResourcesPopupBehaviour offer = UnityEngine.Object.FindObjectOfType<BuyMoreResourcesPopupBehaviour>();
				Assert.True(offer.isVisible, "nothing offered");
				Assert.True(offer.Frames[0].activeSelf && offer.Frames[1].activeSelf, "the gems and the fill-up are not offered");
				Assert.False(offer.Frames[2].activeSelf, "asking friends is offered");
				Assert.Empty(GameManager.Instance.friendsManager.GetFriends());
			}
		}

		/// <summary>
		/// A won war's end row of the war log has no share button while Facebook is not logged in.
		/// </summary>
		[Fact]
		public void WarEndRowOffersNoShareWithoutFacebook()
		{
			using (var guilds = new GuildJobsTests())
			using (guilds.NewServer())
			{
				GuildWarEndItem row = guilds.ShowWonWarEndRow();
				Assert.True(row.war.Win());
				Assert.False(row.ShareButton.gameObject.activeSelf, "a share button is shown");
			}
		}

		/// <summary>
		/// An account linked to a Google game account shows the achievements' Google button; its
		/// tap finds no Google Play plugin (the activity has no such method), so no native window opens.
		/// </summary>
		[Fact]
		public void GoogleAchievementsButtonOpensNothingWithoutThePlugin()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				int id = EnterVillage(server).id;
				GameServer.Record account = server.Store.Get("accounts", id);
				account.Set("ga." + SocialPlatformsManager.PLATFORM, "player@example.com");
				server.Store.Save("accounts", account);
				GameManager.RestartGame();
				WaitForRestartIntoVillage();
				Assert.True(Run(() => GameManager.Instance.SocialPlatformsManager.IsGALinked() && GameManager.Instance.notificationManager.IsScreenEmpty(), 10), "the linked account is not listed");
				GameStart.Perform("tap AchievementButton");
				AchievementPopupBehaviour achievements = UnityEngine.Object.FindObjectOfType<AchievementPopupBehaviour>();
				Assert.True(achievements.isVisible && achievements.googleAchievementsButton.activeSelf, "no Google button");
				Assert.Equal("ShowGoogleAchievements", achievements.googleAchievementsButton.GetComponent<UIButton>().methodToInvoke);
				GameStart.Perform("tap googleAchievementsButton");
				Assert.False(ApplicationPauseHandler.isShowingNativeWindow, "a native window is shown");
				Assert.True(achievements.isVisible);
			}
		}

		/// <summary>Registers another player by the game's own request and gives him a nickname and crowns on the server.</summary>
		static SOLNOZO.Model.Player RegisterOther(GameServer.Server server, string pseudo)
		{
			var other = new GameObject("Other player").AddComponent<TD.Session.NetworkManager>();
			AuthRequest login = null;
			other.LoginUserByDeviceId("other-device", null, "t", r => login = r);
			Assert.True(Run(() => login != null, 10), "the other player was not registered");
			SOLNOZO.Model.Player stored = SOLNOZO.Model.Player.FromStringV01(server.Village(login.Token.UserID), false);
			stored.pseudo = pseudo;
			// more crowns than the player: first in the rankings
			server.Store.WriteText("players", stored.id, GameServer.Server.WithHeader(stored.SerializeToStringV01(), GameServer.Server.HeaderCrowns, "100"));
			return stored;
		}
	}
}
