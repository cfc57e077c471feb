/*
 * The kinds of village map a player can have, as stored in Player.mapType: the Viking base map and
 * the Undead map. Map managers pick their prefab, terrain and effects by these values.
 */
public static class MapType
{
	public const int Viking = 0;
	public const int Undead = 1;
}
