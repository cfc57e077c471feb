// What the Unity player does for the game: the server address set before anything runs, the scenes
// registered by index and name, the first scene loaded, frames run, and the keyboard and taps of
// standard input given to the game.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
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
			// the game's popups stay active when closed (Scenes): one not displayed is off the screen
			UIManager.OffScreen = go => go.GetComponents<GenericPopupBehaviour>().Any(p => !p.isVisible);
			EngineLoop.LoadFirstScene(GameManager.LOADING_SCENE);
		}

		/// <summary>
		/// Gives one line of standard input to the game: "key NAME" presses a key (KeyCode name, e.g.
		/// F12), "tap NAME" taps the shown widget of that object name ("tap NAME N" the N-th of them in
		/// screen order), "look" prints what the screen shows, "click X Y" taps the screen at that
		/// point (pixels from the bottom left; the map and other colliders take it), "drag X1 Y1 X2 Y2"
		/// touches the first point, rests there and moves the finger to the second, "pinch X Y D1 D2"
		/// puts two fingers D1 pixels apart either side of the point and moves them to D2 apart,
		/// "pause" and "resume" send the game to the background and back, anything else is typed as
		/// text followed by Return. True if the line was typed. An exception of the game's code that a
		/// tap calls is logged, as the engine logs a script's exception (the game reports it), and the
		/// game goes on.
		/// </summary>
		public static bool Perform(string line)
		{
			try
			{
				return Give(line);
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
				return false;
			}
		}

		static bool Give(string line)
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
				int place = 0, space = name.LastIndexOf(' ');
				if (space > 0 && int.TryParse(name.Substring(space + 1), NumberStyles.None, CultureInfo.InvariantCulture, out place))
					name = name.Substring(0, space).Trim();
				if (!UIManager.Tap(name, place))
					Console.Out.WriteLine("no active widget named " + name + (place > 0 ? " at place " + place : string.Empty));
				return false;
			}
			if (line.Trim() == "look")
			{
				Look.Print();
				return false;
			}
			float[] xy;
			if (line.StartsWith("click "))
			{
				if (Numbers(line.Substring(6), 2, out xy))
					Input.Click(new Vector2(xy[0], xy[1]));
				else
					Console.Out.WriteLine("click takes a screen point: click X Y");
				return false;
			}
			if (line.StartsWith("drag "))
			{
				if (Numbers(line.Substring(5), 4, out xy))
					Input.Drag(new Vector2(xy[0], xy[1]), new Vector2(xy[2], xy[3]), DragSteps, DragSteps);
				else
					Console.Out.WriteLine("drag takes two screen points: drag X1 Y1 X2 Y2");
				return false;
			}
			if (line.StartsWith("pinch "))
			{
				if (Numbers(line.Substring(6), 4, out xy))
					Input.Pinch(new Vector2(xy[0], xy[1]), xy[2], xy[3], DragSteps);
				else
					Console.Out.WriteLine("pinch takes a screen point and two distances: pinch X Y D1 D2");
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

		/// <summary>
		/// The frames a drag or a pinch takes to move from its first points to its last; a drag's
		/// finger rests as long on its first point before it moves, as a finger picking up a
		/// building in the architect mode does (the game selects it after a moment's hold).
		/// </summary>
		const int DragSteps = 10;

		/// <summary>The given count of numbers, separated by spaces, in the text.</summary>
		static bool Numbers(string text, int count, out float[] numbers)
		{
			string[] parts = text.Trim().Split(' ');
			numbers = new float[parts.Length];
			for (int i = 0; i < parts.Length; i++)
				if (!float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i]))
					return false;
			return parts.Length == count;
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
