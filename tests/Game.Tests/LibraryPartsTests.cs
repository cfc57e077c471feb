using System.IO;
using System.Linq;
using GamePlayer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The library parts (M) where the running game uses them.</summary>
	public class LibraryPartsTests : GameRun
	{
		/// <summary>An error the running game logs goes through its log reporter to the reports address, this machine's server.</summary>
		[Fact]
		public void ErrorLoggedInTheGameIsReportedToTheServer()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				EnterVillage(server);
				UnityEngine.Debug.LogError("the longship sank");
				string reports = Path.Combine(server.Store.Root, "reports");
				Assert.True(Run(() => Directory.Exists(reports) && Directory.GetFiles(reports).Any(f => File.ReadAllText(f).Contains("the longship sank")), 10), "no report stored");
				Assert.Contains(Directory.GetFiles(reports).Select(File.ReadAllText), r => r.StartsWith("platform=") && r.Contains("&game="));
			}
		}

		/// <summary>
		/// The analytics hub tracks the login through HoneyTracks; its Transport posts the
		/// event, with the player as the customer, to the tracker's address, this machine's server.
		/// </summary>
		[Fact]
		public void LoginIsTrackedToTheAnalyticsAddress()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				SOLNOZO.Model.Player player = EnterVillage(server);
				string posts = Path.Combine(server.Store.Root, "analytics");
				Assert.True(Run(() => Directory.Exists(posts) && Directory.GetFiles(posts).Select(File.ReadAllText)
					.Any(p => p.Contains("][Action]=Login") && p.Contains("][UniqueCustomerIdentifier]=" + player.id)), 10), "no login event stored");
			}
		}

		static bool Playing(string clip)
		{
			return UnityEngine.Object.FindObjectsOfType<AudioSource>().Any(s => s.isPlaying && s.clip.name == clip);
		}

		/// <summary>
		/// The village's music plays through the sound manager (its clip by the sound
		/// table); the settings' Music button turns it off, and it fades out, also on the next start.
		/// </summary>
		[Fact]
		public void VillageMusicPlaysUntilTheMusicSettingTurnsItOff()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				EnterVillage(server);
				Assert.True(Run(() => Playing("music_edit_mode"), 10), "no village music");
				GameStart.Perform("tap SettingsButton");
				GameStart.Perform("tap MusicButton");
				Assert.True(Run(() => !Playing("music_edit_mode"), 10), "the music went on");
				// The game language's button opens the choice of languages
				GameStart.Perform("tap Game Language Set");
				Assert.True(UnityEngine.Object.FindObjectOfType<LanguagePopupBehaviour>().isVisible, "no language choice");
				// The setting is kept; the next start plays no music
				GameManager.RestartGame();
				WaitForRestartIntoVillage();
				Assert.False(Run(() => Playing("music_edit_mode"), 3), "the music played again");
			}
		}
	}
}
