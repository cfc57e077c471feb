/*
 * Integer rectangle stored by its edges; width is right minus left, so left 2 and right 7 gives
 * width 5.
 */
namespace BinPacking {
	public struct Rect {

		public int left;
		public int top;
		public int right;
		public int bottom;

		public Rect(int left, int top, int right, int bottom) {
			this.left = left;
			this.top = top;
			this.right = right;
			this.bottom = bottom;
		}

		public int Width {
			get { return right - left; }
		}

		public int Height {
			get { return bottom - top; }
		}

	}
}
