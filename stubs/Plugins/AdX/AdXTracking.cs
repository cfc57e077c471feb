// Stand-in for the AdX tracking SDK: takes the calls and sends nothing; the install referral is the
// one the program is started with (the environment variable INSTALL_REFERRAL, none by default).
public static class AdXTracking
{
	public static void reportAppOpen(string clientId, string appId) { }

	public static void SendAdXEvent(string clientId, string name, string value, string currency) { }

	/// <summary>The referral the app was installed from: INSTALL_REFERRAL, else none.</summary>
	public static string Referall() { return System.Environment.GetEnvironmentVariable("INSTALL_REFERRAL") ?? string.Empty; }
}
