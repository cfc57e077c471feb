// Stand-in for the AppsFlyer plugin: keeps the player id and sends nothing.
public static class AppsFlyer
{
	public static string playerID { get; set; }

	public static void SetAppsFlyer() { }
}
