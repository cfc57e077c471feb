// Stand-in for the Facebook SDK for Unity: FB and its results. Nobody is logged in; a login ends as cancelled, other calls with an error.
using System.Collections.Generic;
using Facebook;

/// <summary>
/// The Facebook SDK's entry point. Init completes at once; nobody is ever logged in: Login calls
/// back with a cancelled result, and API, AppRequest and Feed call back with an error result.
/// </summary>
public static class FB
{
	const string NotLoggedIn = "Not logged in to Facebook.";

	public static bool isInitCalled { get; set; }

	public static bool IsLoggedIn { get { return false; } }

	public static string UserId { get { return string.Empty; } }

	public static void Init(InitDelegate onInitComplete)
	{
		isInitCalled = true;
		onInitComplete?.Invoke();
	}

	public static void Login(string scope, FacebookDelegate callback)
	{
		callback?.Invoke(new FBResult("{\"is_logged_in\":false,\"cancelled\":true}", "Login cancelled by the user."));
	}

	public static void Logout() { }

	public static void ActivateApp() { }

	public static void API(string query, HttpMethod method, FacebookDelegate callback)
	{
		callback?.Invoke(new FBResult(string.Empty, NotLoggedIn));
	}

	public static void AppRequest(string message, string[] to, List<object> filters, string[] excludeIds, int? maxRecipients, string data, string title, FacebookDelegate callback)
	{
		callback?.Invoke(new FBResult(string.Empty, NotLoggedIn));
	}

	public static void Feed(string toId, string link, string linkName, string linkCaption, string linkDescription, string picture, string mediaSource, string actionName, string actionLink, string reference, Dictionary<string, string[]> properties, FacebookDelegate callback)
	{
		callback?.Invoke(new FBResult(string.Empty, NotLoggedIn));
	}
}

/// <summary>The answer to a Facebook call: its text, or an error.</summary>
public class FBResult
{
	public FBResult(string text, string error)
	{
		Text = text;
		Error = error;
	}

	public string Text { get; private set; }

	public string Error { get; private set; }
}
