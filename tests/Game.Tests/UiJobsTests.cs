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
	}
}
