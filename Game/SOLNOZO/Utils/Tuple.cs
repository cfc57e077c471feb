/*
 * A pair of values kept together, such as the two map coordinates of a building.
 */
namespace SOLNOZO.Utils
{
	public class Tuple<T1, T2>
	{
		public readonly T1 Item1;
		public readonly T2 Item2;

		public Tuple(T1 item1, T2 item2)
		{
			Item1 = item1;
			Item2 = item2;
		}
	}
}
