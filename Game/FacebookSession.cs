/*
 * Builds identifiers by appending a Facebook or GA id to a player id and hashing the combined
 * string through HashManager.GetHash.
 */
using Facebook;

public class FacebookSession
{
    public FacebookSession()
    {
    }

    public static string GenerateID(string playerId, string facebookId)
    {
        return HashManager.GetHash(playerId + facebookId);
    }

    public static string GenerateIDForGA(string playerId, string gaId)
    {
        return HashManager.GetHash(playerId + gaId);
    }
}
