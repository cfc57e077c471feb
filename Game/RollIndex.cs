/*
 * Positions in the list of random rolls Hel's tower draws for one summon: the horizontal and the
 * vertical offset of the spawned zombie around the tower.
 */
public enum RollIndex
{
	TARGET_X = 0,
	TARGET_Y = 1
}
