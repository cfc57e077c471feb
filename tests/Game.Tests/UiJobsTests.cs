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
		/// <summary>K10: the settings' help button opens the help on its Basics page, with every page of the help table listed.</summary>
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
			}
		}

		/// <summary>
		/// K3: the achievements button lists the achievements by the table; collecting one that is
		/// done gives its gems, which the server (arm) keeps.
		/// </summary>
		[Fact]
		public void AchievementCollectedGivesItsGemsOnTheServer()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				SOLNOZO.Model.Player player = EnterVillage(server);
				Assert.True(Run(() => GameManager.Instance.notificationManager.IsScreenEmpty(), 10), "the screen did not clear");
				GameStart.Perform("tap AchievementButton");
				AchievementPopupBehaviour achievements = UnityEngine.Object.FindObjectOfType<AchievementPopupBehaviour>();
				Assert.True(Run(() => achievements.Counter.GetComponent<SpriteText>().Text.Contains(" / "), 10), "the achievements were not listed");
				int gems = player.GetHardCurrency();
				Assert.True(player.GetAchievementsNumberToCollect() > 0);
				GameStart.Perform("tap CollectButton");
				Assert.True(player.GetHardCurrency() > gems, "no gems collected");
				Assert.True(Run(() => server.Store.Get("accounts", player.id).GetInt("gems") == player.GetHardCurrency(), 10), "the server does not have the gems");
			}
		}
	}
}
