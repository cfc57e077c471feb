// Stand-in for the Unity engine: immediate-mode GUI. Nothing is drawn and no mouse clicks a button;
// a focused text field takes the characters typed on the keyboard.
using System;

namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight
	}

	public class GUIContent
	{
		public string text;

		public GUIContent(string text) { this.text = text; }
	}

	public class GUIStyleState
	{
		public Color textColor;
	}

	public class GUIStyle
	{
		const float LineHeight = 16f, CharWidth = 8f;

		public GUIStyle() { }

		public GUIStyle(GUIStyle other)
		{
			alignment = other.alignment;
			richText = other.richText;
			wordWrap = other.wordWrap;
			normal.textColor = other.normal.textColor;
		}

		public static GUIStyle none { get { return new GUIStyle(); } }

		public TextAnchor alignment { get; set; }
		public bool richText { get; set; }
		public bool wordWrap { get; set; }
		public GUIStyleState normal { get; } = new GUIStyleState();

		/// <summary>Height of the text in lines of a fixed-width font, wrapped at the width when wordWrap is on.</summary>
		public float CalcHeight(GUIContent content, float width)
		{
			int perLine = Math.Max(1, (int)(width / CharWidth));
			int lines = 0;
			foreach (string line in (content.text ?? string.Empty).Split('\n'))
				lines += wordWrap ? Math.Max(1, (line.Length + perLine - 1) / perLine) : 1;
			return lines * LineHeight;
		}
	}

	public class GUISkin
	{
		public GUIStyle label { get; } = new GUIStyle();
	}

	public class TextEditor
	{
		public int cursorIndex { get; set; }
		public int selectIndex { get; set; }
	}

	public static class GUIUtility
	{
		static readonly System.Collections.Generic.Dictionary<(Type, int), object> s_states = new System.Collections.Generic.Dictionary<(Type, int), object>();

		/// <summary>
		/// Gives the hash code of the focused control's name, or 0 when none is focused, unlike
		/// Unity, which gives the numeric ID of the keyboard-focused control.
		/// </summary>
		public static int keyboardControl { get { return GUI.FocusedId; } }

		public static object GetStateObject(Type t, int controlID)
		{
			if (!s_states.TryGetValue((t, controlID), out object state))
				s_states[(t, controlID)] = state = Activator.CreateInstance(t);
			return state;
		}
	}

	public static class GUI
	{
		static string s_nextControlName;
		static string s_focused;

		public static int depth { get; set; }
		public static GUISkin skin { get; set; } = new GUISkin();

		internal static int FocusedId { get { return s_focused == null ? 0 : s_focused.GetHashCode(); } }

		public static void SetNextControlName(string name) { s_nextControlName = name; }

		public static void FocusControl(string name) { s_focused = name; }

		static bool TakeFocus()
		{
			bool focused = s_nextControlName != null && s_nextControlName == s_focused;
			s_nextControlName = null;
			return focused;
		}

		/// <summary>Returns the text with the current key event applied when this field has the focus.</summary>
		public static string TextField(Rect position, string text)
		{
			// The key event is applied only at the end of the text: the cursor, the selection and
			// the arrow keys are ignored and the mouse never focuses the field, unlike Unity's
			// text field, which edits at the cursor.
			Event e = Event.current;
			if (!TakeFocus() || e == null || e.type != EventType.KeyDown)
				return text;
			if (e.keyCode == KeyCode.Backspace)
			{
				e.Use();
				return text.Length > 0 ? text.Substring(0, text.Length - 1) : text;
			}
			if (e.character == '\0' || e.character == '\n')
				return text;
			e.Use();
			return text + e.character;
		}

		/// <summary>
		/// Every Button overload returns false, unlike Unity, which returns true on the frame a
		/// click is released over the button.
		/// </summary>
		public static bool Button(Rect position, string text) { TakeFocus(); return false; }
		public static bool Button(Rect position, string text, GUIStyle style) { TakeFocus(); return false; }
		public static bool Button(Rect position, Texture image, GUIStyle style) { TakeFocus(); return false; }
		/// <summary>Called with the text of each label drawn; the player may show it (the console's log).</summary>
		public static Action<string> LabelDrawn;

		public static void Label(Rect position, string text) { LabelDrawn?.Invoke(text); }
		public static void Label(Rect position, string text, GUIStyle style) { LabelDrawn?.Invoke(text); }
		public static void DrawTexture(Rect position, Texture image) { }

		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
		{
			float maxY = Mathf.Max(0f, viewRect.height - position.height);
			return new Vector2(Mathf.Clamp(scrollPosition.x, 0f, Mathf.Max(0f, viewRect.width - position.width)), Mathf.Clamp(scrollPosition.y, 0f, maxY));
		}

		public static void EndScrollView() { }
	}

	public static class Screen
	{
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static float dpi { get; set; } = 160f;
		public static bool showCursor { get; set; } = true;
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		Color[] m_pixels;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		public void SetPixels(Color[] colors) { m_pixels = (Color[])colors.Clone(); }

		/// <summary>The pixels set, or as many clear pixels as the texture has.</summary>
		public Color[] GetPixels() { return m_pixels != null ? (Color[])m_pixels.Clone() : new Color[width * height]; }

		/// <summary>
		/// Does nothing, unlike Unity, which uploads the set pixels to the graphics card.
		/// </summary>
		public void Apply() { }
	}
}
