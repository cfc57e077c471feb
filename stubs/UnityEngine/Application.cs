// Stand-in for the Unity engine: the application (frame rate, log callbacks).
namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		static LogCallback s_logCallback;

		public static int targetFrameRate { get; set; } = -1;

		public static void RegisterLogCallback(LogCallback handler) { s_logCallback = handler; }

		internal static void Report(string condition, string stackTrace, LogType type)
		{
			s_logCallback?.Invoke(condition, stackTrace, type);
		}
	}
}
