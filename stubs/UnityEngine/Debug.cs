// Stand-in for the Unity engine: the log, written to standard output, and the time of the loop.
using System;

namespace UnityEngine
{
	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception
	}

	public static class Debug
	{
		static readonly object s_lock = new object();

		public static bool isDebugBuild { get { return true; } }

		public static void Log(object message) { Write(message, LogType.Log, null); }
		public static void Log(object message, Object context) { Write(message, LogType.Log, null); }
		public static void LogWarning(object message) { Write(message, LogType.Warning, null); }
		public static void LogWarning(object message, Object context) { Write(message, LogType.Warning, null); }
		public static void LogError(object message) { Write(message, LogType.Error, null); }
		public static void LogError(object message, Object context) { Write(message, LogType.Error, null); }
		public static void LogException(Exception exception) { Write(exception.GetType().Name + ": " + exception.Message, LogType.Exception, exception.StackTrace); }

		static void Write(object message, LogType type, string stackTrace)
		{
			string text = message == null ? "Null" : message.ToString();
			lock (s_lock)
			{
				Console.Out.WriteLine(type == LogType.Log ? text : type + ": " + text);
				// as in Unity's log, an exception comes with its stack trace
				if (type == LogType.Exception && !string.IsNullOrEmpty(stackTrace))
					Console.Out.WriteLine(stackTrace);
				Console.Out.Flush();
			}
			Application.Report(text, stackTrace ?? string.Empty, type);
		}
	}

	public static class Time
	{
		// in a fixed step (FixedUpdate and the coroutines waiting for it), time and deltaTime are the step's, as in Unity
		public static float time { get { return (float)(s_inFixedStep ? s_fixedTime : s_time); } }
		public static float deltaTime { get { return s_inFixedStep ? fixedDeltaTime : s_deltaTime; } }
		public static float unscaledDeltaTime { get; private set; }
		public static float smoothDeltaTime { get { return deltaTime; } }
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static int frameCount { get; private set; }
		public static float timeSinceLevelLoad { get { return time - s_levelLoadTime; } }
		public static float realtimeSinceStartup { get { return (float)EngineLoop.s_clock.Elapsed.TotalSeconds; } }

		static float s_levelLoadTime, s_deltaTime;
		static double s_time, s_fixedTime;
		static bool s_inFixedStep;

		internal static void Advance(float frameTime)
		{
			frameCount++;
			unscaledDeltaTime = frameTime;
			s_deltaTime = frameTime * timeScale;
			s_time += s_deltaTime;
		}

		/// <summary>
		/// Starts the next fixed step if the time of the frame holds it (true), else ends the frame's
		/// fixed steps (false): so many steps of fixedDeltaTime run as the scaled time that passed holds.
		/// </summary>
		internal static bool NextFixedStep()
		{
			s_inFixedStep = s_fixedTime + fixedDeltaTime <= s_time;
			if (s_inFixedStep)
				s_fixedTime += fixedDeltaTime;
			return s_inFixedStep;
		}

		internal static void LevelLoaded() { s_levelLoadTime = time; }
	}
}
