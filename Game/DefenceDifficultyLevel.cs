/*
 * Difficulty levels of a defended village in guild fights, as BattleContext.guildBattleDifficulty
 * holds them: 1 is hard and 2 is master. GuildWarsStats reads its damage modifiers by these values.
 */
public static class DefenceDifficultyLevel
{
	public const int HARD = 1;
	public const int MASTER = 2;
}
