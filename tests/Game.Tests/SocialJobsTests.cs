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
		/// H3: the hall-of-fame button opens the league panel, which lists the league's stored
		/// players with their crowns and rewards. H2: its general tab opens the hall of fame, whose
		/// global ranking lists every stored player.
		/// </summary>
		[Fact]
		public void LeaguePanelListsTheLeaguesPlayers()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				EnterVillage(server);
				RegisterOther(server, "Ragnar");

				Assert.True(Run(() => GameManager.Instance.notificationManager.IsScreenEmpty(), 10), "the screen did not clear");
				GameStart.Perform("tap HallOfFameButton");
				Assert.True(Run(() => UnityEngine.Object.FindObjectsOfType<UIListItemContainer>()
					.Count(row => row.transform.Find("Rank")?.GetComponent<SpriteText>().Text.Length > 0) == 2, 10), "the league's two players are not listed");
				Assert.Contains(UnityEngine.Object.FindObjectsOfType<SpriteText>(), t => t.name == "Name" && t.Text == "Ragnar");
				Assert.True(UnityEngine.Object.FindObjectOfType<LeaguesPopupBehaviour>().isVisible);

				GameStart.Perform("tap ButtonGeneral");
				Assert.True(Run(() => UnityEngine.Object.FindObjectsOfType<SpriteText>().Any(t => t.name == "PlayerName" && t.Text == "Ragnar"), 10), "the hall of fame does not list the other player");
				Assert.True(UnityEngine.Object.FindObjectOfType<HallOfFamePanelPopupBehaviour>().isVisible);
			}
		}

		/// <summary>
		/// H1, F9: the hall of fame's details button of the other player (first, with more crowns)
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
				GameStart.Perform("tap FinishBattleButton");
				Assert.True(Run(() => Application.loadedLevel == GameManager.EDIT_SCENE, 30), "not back home");
			}
		}

		/// <summary>
		/// H5: the uber info popup's gifts page lists the gifts of a player's Facebook friends from the server
		/// only when the player's linked Facebook account is connected
		/// (ggm); a guest has none linked, so the page asks to connect and lists nothing.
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
				Assert.Empty(gifts.gifts);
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
