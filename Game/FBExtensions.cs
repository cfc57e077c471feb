/*
 * Static holder for a Facebook SDK access token; UserId reads from it, so AccessToken must be
 * assigned first.
 */
using Facebook.Unity;

public static class FBExtensions
{
    public static AccessToken AccessToken { get; set; }

    public static string UserId
    {
        get { return AccessToken.UserId; }
    }
}
