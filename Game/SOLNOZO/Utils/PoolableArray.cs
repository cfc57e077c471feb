/*
 * A fixed array of values made from the values given when it is created, such as the map
 * positions of the buildings taken out of the architect's stash (a single (-1, -1) when there are
 * none).
 */
namespace SOLNOZO.Utils
{
	public class PoolableArray<T>
	{
		private readonly T[] items;

		public PoolableArray(params T[] items)
		{
			this.items = items;
		}
	}
}
