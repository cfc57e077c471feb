// What the Unity player does for the game: the server address set before anything runs, the scenes
// registered by index and name, the first scene loaded, frames run, and the keyboard and taps of
// standard input given to the game.
using System;
using System.Globalization;
using UnityEngine;

namespace GamePlayer
{
	public static class GameStart
	{
		/// <summary>Sets the server address (the error reports and analytics events go there too), registers the scenes and loads scene 0 (Loading).</summary>
		public static void Boot(string serverUrl)
		{
			if (!serverUrl.EndsWith("/"))
				serverUrl += "/";
			GameManager.BaseUrl = serverUrl;
			DalviVan.LogReporter.ServiceUrl = serverUrl + "reports/";
			HoneyTracks.Config.DefaultTrackerUrl = serverUrl + "analytics/";
			Scenes.Register();
			GUI.LabelDrawn = ConsoleEcho.LabelDrawn;
			EngineLoop.LoadFirstScene(GameManager.LOADING_SCENE);
		}

		/// <summary>
		/// Gives one line of standard input to the game: "key NAME" presses a key (KeyCode name, e.g.
		/// F12), "tap NAME" taps the active widget of that object name, "click X Y" taps the screen at
		/// that point (pixels from the bottom left; the map and other colliders take it), "pause" and
		/// "resume" send the game to the background and back, anything else is typed as text followed
		/// by Return. True if the line was typed.
		/// </summary>
		public static bool Perform(string line)
		{
			if (line.StartsWith("key "))
			{
				KeyCode key;
				if (Enum.TryParse(line.Substring(4).Trim(), true, out key))
					Input.PressKey(key);
				else
					Console.Out.WriteLine("no such key: " + line.Substring(4).Trim());
				return false;
			}
			if (line.StartsWith("tap "))
			{
				string name = line.Substring(4).Trim();
				if (!UIManager.Tap(name))
					Console.Out.WriteLine("no active widget named " + name);
				return false;
			}
			if (line.StartsWith("click "))
			{
				string[] xy = line.Substring(6).Trim().Split(' ');
				float x, y;
				if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
					Input.Click(new Vector2(x, y));
				else
					Console.Out.WriteLine("click takes a screen point: click X Y");
				return false;
			}
			if (line == "pause" || line == "resume")
			{
				EngineLoop.Broadcast("OnApplicationPause", line == "pause");
				return false;
			}
			Input.TypeText(line);
			Input.PressKey(KeyCode.Return);
			return true;
		}

		/// <summary>Set when the village scene loads, until its village is reported.</summary>
		internal static bool VillageToReport;

		/// <summary>
		/// Runs one frame; after a typed line, prints what the console added to its log. Once the
		/// village scene has built the village, logs what it holds.
		/// </summary>
		public static void Frame(bool typed)
		{
			string before = ConsoleEcho.Text;
			EngineLoop.Step();
			if (typed)
				ConsoleEcho.PrintAdded(before);
			if (VillageToReport && Application.loadedLevel == GameManager.EDIT_SCENE && GameManager.GetPlayerData() != null)
			{
				BuildingEditBehaviour[] buildings = UnityEngine.Object.FindObjectsOfType<BuildingEditBehaviour>();
				if (buildings.Length > 0)
				{
					VillageToReport = false;
					Debug.Log("Village of player " + GameManager.GetPlayerData().id + " built: " + buildings.Length + " buildings");
				}
			}
		}
	}
}
