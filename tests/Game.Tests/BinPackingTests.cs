/*
 * Tests a guillotine rectangle packer. Each placed rectangle must stay inside the sheet, keep its
 * requested size (swapped when reported rotated) and not overlap earlier placements, with the
 * merge flag off and on. Other tests check a rectangle that fits only turned, rejection of
 * requests that don't fit, and that Undo returns the space taken since PrepareUndo.
 */
using System.Collections.Generic;
using BinPacking;
using Xunit;

namespace Game.Tests
{
	public class BinPackingTests
	{
		static bool Overlap(Rect a, Rect b)
		{
			// Comparisons are strict, so rectangles that only share an edge (a.right == b.left)
			// don't count as overlapping.
			return a.left < b.right && b.left < a.right && a.top < b.bottom && b.top < a.bottom;
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void PlacesRectanglesInsideTheSheetWithoutOverlap(bool merge)
		{
			var packer = new GuillotineRectangleBinPacking(64, 64, merge);
			var placed = new List<Rect>();
			int[][] sizes = { new[] { 32, 16 }, new[] { 16, 32 }, new[] { 20, 20 }, new[] { 8, 8 }, new[] { 30, 10 }, new[] { 12, 12 }, new[] { 4, 40 } };
			foreach (int[] size in sizes)
			{
				Assert.True(packer.AddRect(size[0], size[1], out BinPackingResult result));
				Rect r = result.rect;
				// A rotated placement swaps the sides, so a 4x40 request placed turned comes back
				// 40 wide and 4 high.
				Assert.Equal(result.isRotated ? new[] { size[1], size[0] } : size, new[] { r.Width, r.Height });
				Assert.True(r.left >= 0 && r.top >= 0 && r.right <= 64 && r.bottom <= 64);
				foreach (Rect other in placed)
					Assert.False(Overlap(r, other), r.left + "," + r.top + " overlaps " + other.left + "," + other.top);
				placed.Add(r);
			}
		}

		[Fact]
		public void TurnsARectangleThatFitsOnlyTurned()
		{
			var packer = new GuillotineRectangleBinPacking(10, 4, false);
			// Upright, 3x8 is too tall for a sheet 4 high; turned to 8x3 it fits within 10x4.
			Assert.True(packer.AddRect(3, 8, out BinPackingResult result));
			Assert.True(result.isRotated);
			Assert.Equal(8, result.rect.Width);
			Assert.Equal(3, result.rect.Height);
		}

		[Fact]
		public void ReportsWhatDoesNotFitAndUndoFreesTheSpace()
		{
			var packer = new GuillotineRectangleBinPacking(16, 16, true);
			Assert.False(packer.AddRect(17, 2, out _));

			packer.PrepareUndo();
			Assert.True(packer.AddRect(16, 16, out _));
			// The 16x16 rectangle fills the whole sheet, so even 1x1 is refused until Undo.
			Assert.False(packer.AddRect(1, 1, out _));
			packer.Undo();
			Assert.True(packer.AddRect(16, 16, out _));

			Assert.False(new GuillotineRectangleBinPacking().AddRect(1, 1, out _));
		}
	}
}
