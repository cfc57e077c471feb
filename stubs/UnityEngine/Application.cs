// Stand-in for the Unity engine: the application (scenes, quit, platform, data folder, log callbacks).
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		Android = 11
	}

	/// <summary>The languages the game tells apart, and the rest as Unknown.</summary>
	public enum SystemLanguage
	{
		Arabic,
		Bulgarian,
		Chinese,
		Czech,
		Dutch,
		English,
		French,
		German,
		Greek,
		Indonesian,
		Italian,
		Lithuanian,
		Polish,
		Portuguese,
		Romanian,
		Spanish,
		Thai,
		Turkish,
		Vietnamese,
		Unknown
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		static LogCallback s_logCallback;
		static string s_persistentDataPath;

		public static int targetFrameRate { get; set; } = -1;

		/// <summary>The game is built for Android, so that is the platform it runs on.</summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

		public static bool isEditor { get { return false; } }

		/// <summary>The page of a web player: there is none.</summary>
		public static string srcValue { get { return string.Empty; } }

		/// <summary>
		/// From the locale setting of the environment (LC_ALL, LC_MESSAGES or LANG): fr_FR.UTF-8 is
		/// French; no setting, C or POSIX is English.
		/// </summary>
		public static SystemLanguage systemLanguage
		{
			get
			{
				string lang = Environment.GetEnvironmentVariable("LC_ALL");
				if (string.IsNullOrEmpty(lang))
					lang = Environment.GetEnvironmentVariable("LC_MESSAGES");
				if (string.IsNullOrEmpty(lang))
					lang = Environment.GetEnvironmentVariable("LANG");
				if (string.IsNullOrEmpty(lang) || lang == "C" || lang.StartsWith("C.") || lang == "POSIX")
					return SystemLanguage.English;
				string code = lang.Length < 2 ? lang : lang.Substring(0, 2).ToLowerInvariant();
				switch (code)
				{
					case "ar": return SystemLanguage.Arabic;
					case "bg": return SystemLanguage.Bulgarian;
					case "zh": return SystemLanguage.Chinese;
					case "cs": return SystemLanguage.Czech;
					case "nl": return SystemLanguage.Dutch;
					case "en": return SystemLanguage.English;
					case "fr": return SystemLanguage.French;
					case "de": return SystemLanguage.German;
					case "el": return SystemLanguage.Greek;
					case "id": return SystemLanguage.Indonesian;
					case "it": return SystemLanguage.Italian;
					case "lt": return SystemLanguage.Lithuanian;
					case "pl": return SystemLanguage.Polish;
					case "pt": return SystemLanguage.Portuguese;
					case "ro": return SystemLanguage.Romanian;
					case "es": return SystemLanguage.Spanish;
					case "th": return SystemLanguage.Thai;
					case "tr": return SystemLanguage.Turkish;
					case "vi": return SystemLanguage.Vietnamese;
					default: return SystemLanguage.Unknown;
				}
			}
		}

		/// <summary>
		/// The folder of the saved data (PlayerPrefs, cached bundles): UNITY_DATA if set, else a folder
		/// under the temp folder. Created when first asked for; the player may set it.
		/// </summary>
		public static string persistentDataPath
		{
			get
			{
				if (s_persistentDataPath == null)
				{
					string path = Environment.GetEnvironmentVariable("UNITY_DATA");
					if (string.IsNullOrEmpty(path))
						path = Path.Combine(Path.GetTempPath(), "UnityPlayerData");
					s_persistentDataPath = path;
				}
				Directory.CreateDirectory(s_persistentDataPath);
				return s_persistentDataPath;
			}
			set
			{
				s_persistentDataPath = value;
				PlayerPrefs.Unload();
			}
		}

		/// <summary>Index of the scene loaded last, -1 before any.</summary>
		public static int loadedLevel { get; internal set; } = -1;

		public static string loadedLevelName { get; internal set; } = string.Empty;

		/// <summary>Loads the scene at the end of the frame (see EngineLoop.SceneLoader).</summary>
		public static void LoadLevel(int index) { EngineLoop.RequestLoad(index, null); }

		public static void LoadLevel(string name) { EngineLoop.RequestLoad(EngineLoop.SceneIndex(name), name); }

		/// <summary>Loads the scene at the end of the frame; the operation is done once it is loaded.</summary>
		public static AsyncOperation LoadLevelAsync(int index) { return EngineLoop.RequestLoad(index, null); }

		public static AsyncOperation LoadLevelAsync(string name) { return EngineLoop.RequestLoad(EngineLoop.SceneIndex(name), name); }

		/// <summary>True for a scene registered in EngineLoop.SceneNames: all of them are at hand at once.</summary>
		public static bool CanStreamedLevelBeLoaded(int index) { return index >= 0 && index < EngineLoop.SceneNames.Count; }

		public static bool CanStreamedLevelBeLoaded(string name) { return EngineLoop.SceneIndex(name) >= 0; }

		public static float GetStreamProgressForLevel(int index) { return CanStreamedLevelBeLoaded(index) ? 1f : 0f; }

		/// <summary>Sends OnApplicationQuit and asks the player to stop (EngineLoop.QuitRequested).</summary>
		public static void Quit() { EngineLoop.Quit(); }

		/// <summary>No browser to open pages in: the address is logged.</summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

		/// <summary>No web page hosts the player: nothing is called.</summary>
		public static void ExternalCall(string functionName, params object[] args) { }

		public static void RegisterLogCallback(LogCallback handler) { s_logCallback = handler; }

		internal static void Report(string condition, string stackTrace, LogType type)
		{
			s_logCallback?.Invoke(condition, stackTrace, type);
		}
	}
}
