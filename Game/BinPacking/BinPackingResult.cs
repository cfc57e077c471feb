/*
 * Where GuillotineRectangleBinPacking.AddRect placed a rectangle, and whether it was turned.
 */
namespace BinPacking
{
	public class BinPackingResult
	{
		public Rect rect;
		public bool isRotated;
	}
}
