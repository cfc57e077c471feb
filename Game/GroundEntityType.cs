/*
 * Kinds of ground an entity dropped on the battle map stands on. The value is the width in tiles of
 * the grass patch the map manager generates under it.
 */
public static class GroundEntityType
{
	public enum GroundType
	{
		TileWithHole = 2
	}
}
