/*
 * Holds a server session id and user id and renders them as GET query parameters.
 */
namespace SOLNOZO.Model
{
	public class AuthToken
	{
		public AuthToken ()
		{
		}

		public string SessionID;
		public int UserID;
		public long TicksOnServerTimeAtLogin;

		public string GetRequestGETParams()
		{
			return "uid=" + UserID + "&sid=" + SessionID;
		}

	}
}
