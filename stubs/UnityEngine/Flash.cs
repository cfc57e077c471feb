// Stand-in for the Unity engine: the Flash player's bridge to ActionScript (no Flash player here).
namespace UnityEngine.Flash
{
	public static class ActionScript
	{
		public static T Expression<T>(string expression, params object[] args) { return default(T); }
	}
}
