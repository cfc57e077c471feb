/*
 * A player's role in his guild, as Player.guildRole and the server's promotion requests store it:
 * a plain member, the guild master who leads the guild, and an officer who helps him. A player who
 * left his guild has the role -1.
 */
namespace SOLNOZO
{
	public enum ROLE
	{
		MEMBER = 0,
		GUILD_MASTER = 1,
		OFFICER = 2
	}
}
