/*
 * Constants of the game shared by screens that have no stats table for them: the seconds in an
 * hour, used to turn the hour durations of the tables into seconds, and the pause between two
 * troops appearing in the regained troops popup, which is as long as the scale animation of one
 * troop entry (a quarter of a second).
 */
public static class GameConstants
{
	public const int SECONDS_IN_HOUR = 60 * 60;

	public const float TIME_BETWEEN_TROOPS_IN_ANIM_POPUP = 0.25f;
}
