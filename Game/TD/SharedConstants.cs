/*
 * Holder of the constants the client shares with the game server. QuestRequest and
 * ServerInfoRequest name it through a using alias; neither reads a constant from it yet, so it
 * holds none.
 */
namespace TD
{
	public static class SharedConstants
	{
	}
}
