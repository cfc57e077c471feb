/*
 * Names of the mobile sign-in platforms, as the server knows them in the "platform" parameter of
 * the account requests. The connectors (GooglePlusConnector, AmazonConnector) check their logins
 * under googleID, the same tag SocialPlatformsManager registers and logs in with.
 */
public static class MobileAccount
{
	public const string googleID = SocialPlatformsManager.PLATFORM;
}
