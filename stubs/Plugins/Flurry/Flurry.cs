// Stand-in for the Flurry analytics plugin: takes the calls and sends nothing.
using System.Collections.Generic;

public static class Flurry
{
	public static void StartSession() { }

	public static void StopSession() { }

	public static void SetUserId(string userId) { }

	public static void SetPushToken(string token) { }

	public static void LogEvent(string eventName) { }

	public static void LogEvent(string eventName, Dictionary<string, string> parameters) { }
}
