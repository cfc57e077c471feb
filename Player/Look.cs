// What the screen shows, printed for the input line "look": each shown panel and popup by name with
// its texts as displayed and the names of its tappable widgets, and in the village or a battle each
// building on the screen with the point where a tap ("click X Y") selects it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SOLNOZO.Model;
using UnityEngine;

namespace GamePlayer
{
	public static class Look
	{
		public static void Print()
		{
			var shown = new Dictionary<Transform, List<string>>();
			// a displayed popup is named even when it shows nothing to read or tap
			foreach (GenericPopupBehaviour popup in UnityEngine.Object.FindObjectsOfType<GenericPopupBehaviour>())
				if (UIManager.IsShown(popup.gameObject) && popup.GetComponent<UIPanelBase>() != null)
					shown[popup.transform] = new List<string>();
			// a control's label is shown with the control
			SpriteText[] texts = UnityEngine.Object.FindObjectsOfType<SpriteText>().Where(t => t.PlainText.Trim().Length > 0 && UIManager.IsShown(t.gameObject)
				&& !(t.transform.parent != null && Label(t.transform.parent.gameObject) == t.PlainText)).ToArray();
			foreach (GameObject go in UIManager.InScreenOrder(texts.Select(t => t.gameObject)))
				Add(shown, go.transform, "  text \"" + OneLine(go.GetComponent<SpriteText>().PlainText) + "\"");
			foreach (GameObject go in UIManager.ShownWidgets(null))
			{
				string label = Label(go);
				Add(shown, go.transform, "  tap " + go.name + (string.IsNullOrEmpty(label) ? string.Empty : " \"" + OneLine(label) + "\""));
			}
			// the popups on top first, then the panels, then what stands on no panel
			foreach (Transform group in shown.Keys.OrderBy(g => g.GetComponent<GenericPopupBehaviour>() != null ? 0 : g.GetComponent<UIPanelBase>() != null ? 1 : 2))
			{
				Console.Out.WriteLine((group.GetComponent<GenericPopupBehaviour>() != null ? "popup " : group.GetComponent<UIPanelBase>() != null ? "panel " : string.Empty) + group.name);
				foreach (string line in shown[group])
					Console.Out.WriteLine(line);
			}
			Buildings();
			Console.Out.Flush();
		}

		static void Add(Dictionary<Transform, List<string>> shown, Transform t, string line)
		{
			Transform group = t;
			while (group.parent != null && group.GetComponent<UIPanelBase>() == null)
				group = group.parent;
			if (!shown.ContainsKey(group))
				shown[group] = new List<string>();
			shown[group].Add(line);
		}

		/// <summary>The text a control shows on itself, without colour tags.</summary>
		static string Label(GameObject go)
		{
			string text = go.GetComponent<AutoSpriteControlBase>()?.Text ?? go.GetComponent<ControlBase>()?.Text;
			return text == null ? null : Regex.Replace(text, @"\[#[0-9A-Fa-f]*\]", string.Empty);
		}

		static string OneLine(string text)
		{
			return text.Trim().Replace("\n", " / ");
		}

		/// <summary>Each building of the village or the battle shown on the screen, with its screen point.</summary>
		static void Buildings()
		{
			Camera camera = Camera.main;
			if (camera == null || (Application.loadedLevel != GameManager.EDIT_SCENE && Application.loadedLevel != GameManager.FIGHT_SCENE))
				return;
			foreach (BuildingBehaviour shown in UnityEngine.Object.FindObjectsOfType<BuildingBehaviour>())
			{
				Building building = shown.GetBuildingData();
				if (building == null)
					continue;
				// the middle of the ground it stands on
				Point place = building.GetMapPosition();
				int width = building.GetWidth();
				Vector3 at = camera.WorldToScreenPoint(shown.transform.position - WorldStats.MapToScreen(place.X, place.Y, width)
					+ WorldStats.MapToScreen(place.X + width / 2, place.Y + width / 2, 1));
				if (at.x < 0 || at.y < 0 || at.x >= Screen.width || at.y >= Screen.height)
					continue;
				Console.Out.WriteLine("building " + (Building.BUILDING_TYPE)building.GetType() + " " + building.ID + " (" + place.X + "," + place.Y
					+ "): click " + Mathf.RoundToInt(at.x) + " " + Mathf.RoundToInt(at.y));
			}
		}
	}
}
