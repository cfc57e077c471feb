/*
 * Tests the string parsing helpers through both SFVariationHelper, which wraps one raw string, and
 * the static SFUtils methods. Colours, floats, bools and plain text are covered, along with
 * overriding and resetting the SFDateTime clock.
 */
using UnityEngine;
using UnityGardeFen;
using Xunit;

namespace Game.Tests
{
	public class SFUtilsTests
	{
		[Fact]
		public void HexColorBecomesOpaqueColourAndBadTextBlack()
		{
			// The hex pairs give r 255, g 0x80 = 128 and b 0, and alpha is set to 255.
			Color32 c = new SFVariationHelper("#FF8000").DataToColor32();
			Assert.Equal(new byte[] { 255, 128, 0, 255 }, new[] { c.r, c.g, c.b, c.a });

			// Covers null, empty, a missing '#', four or eight hex digits and a non-hex pair; each
			// gives three zero bytes.
			foreach (string bad in new[] { null, "", "FF8000", "#FF80", "#GG0000", "#FF800000" })
				Assert.Equal(new byte[] { 0, 0, 0 }, SFUtils.StringToBytes(bad).ToArray());
		}

		[Fact]
		public void FloatsParseInvariantlyElseTheDefault()
		{
			// The comma is read as a group separator, so "1,000.5" parses to 1000.5.
			Assert.Equal(1000.5f, new SFVariationHelper("1,000.5").DataToFloat(-1f));
			Assert.Equal(2.5f, SFUtils.DataToFloat(" 2.5 ", -1f));
			Assert.Equal(-1f, SFUtils.DataToFloat("abc", -1f));
			Assert.Equal(7f, new SFVariationHelper(null).DataToFloat(7f));
		}

		[Fact]
		public void OnlyTrueOrOneIsTrue()
		{
			// The value is trimmed and compared without case, so " TRUE " counts as true.
			Assert.True(new SFVariationHelper(" TRUE ").DataToBool());
			Assert.True(SFUtils.DataToBool("1"));
			foreach (string no in new[] { null, "yes", "2", "false", "" })
				Assert.False(SFUtils.DataToBool(no));
			Assert.Equal("raw", new SFVariationHelper("raw").DataToString());
		}

		[Fact]
		public void ClockCanBeFixedAndReset()
		{
			var fixedTime = new System.DateTime(2020, 1, 2, 3, 4, 5, System.DateTimeKind.Utc);
			SFDateTime.SetDateTime(fixedTime);
			Assert.Equal(fixedTime, SFDateTime.UtcNow);
			SFDateTime.ResetDateTime();
			// After the reset the clock must be within five seconds of the system UTC time.
			Assert.True((System.DateTime.UtcNow - SFDateTime.UtcNow).Duration().TotalSeconds < 5);
		}
	}
}
