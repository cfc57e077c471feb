/*
 * Ids of achievements the battle code updates by name.
 */
public static class Achievement
{
	public static class AchievementType
	{
		/// <summary>
		/// Troops killed by the defence in one battle.
		/// </summary>
		public const int MATCH_KILL_COUNT = 8;
	}
}
