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
				var other = new GameObject("Other player").AddComponent<TD.Session.NetworkManager>();
				AuthRequest login = null;
				other.LoginUserByDeviceId("other-device", null, "t", r => login = r);
				Assert.True(Run(() => login != null, 10), "the other player was not registered");
				SOLNOZO.Model.Player stored = SOLNOZO.Model.Player.FromStringV01(server.Village(login.Token.UserID), false);
				stored.pseudo = "Ragnar";
				server.Store.WriteText("players", stored.id, stored.SerializeToStringV01());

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
	}
}
