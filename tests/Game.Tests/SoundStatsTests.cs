/*
 * Checks that SoundStats maps a sound index to its file and volume, from the game's own table and
 * from tab-separated text with Index, File and Volume columns.
 */
using SOLNOZO.Model;
using Xunit;

namespace Game.Tests
{
	public class SoundStatsTests
	{
		[Fact]
		public void ReadsTheGamesTable()
		{
			SoundStats stats = SoundStats.LoadFromResource("SoundStats");

			Assert.EndsWith(".ogg", stats.GetFilename(SoundManagerIds.UiClick));
			Assert.Equal(1f, stats.GetVolume(SoundManagerIds.UiClick));
		}

		[Fact]
		public void AnIndexWithNoRowGivesTheDefaults()
		{
			// One row, index 3; index 4 has no row, so it falls back to a null file and volume 1.
			SoundStats stats = SoundStats.Load("Index\tFile\tVolume\n3\tSounds/a.ogg\t0.5\n\n");

			Assert.Equal("Sounds/a.ogg", stats.GetFilename(3));
			Assert.Equal(0.5f, stats.GetVolume(3));
			Assert.Null(stats.GetFilename(4));
			Assert.Equal(1f, stats.GetVolume(4));
		}

		static class SoundManagerIds
		{
			// SoundManager.SOUND_UI_CLICK; SoundManager is not in the build yet
			public const int UiClick = 72;
		}
	}
}
