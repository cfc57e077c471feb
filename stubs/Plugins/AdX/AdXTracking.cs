// Stand-in for the AdX tracking SDK: takes the calls, sends nothing and knows of no referral.
public static class AdXTracking
{
	public static void reportAppOpen(string clientId, string appId) { }

	public static void SendAdXEvent(string clientId, string name, string value, string currency) { }

	/// <summary>The referral the app was installed from: none.</summary>
	public static string Referall() { return string.Empty; }
}
