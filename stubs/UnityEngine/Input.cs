// Stand-in for the Unity engine: keyboard input, fed by the player (keys and typed text). There is
// no mouse or touch screen: touches are none and the pointer stays at the origin.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
	}

	public enum EventType
	{
		MouseDown = 0,
		MouseUp = 1,
		KeyDown = 4,
		KeyUp = 5,
		Repaint = 7,
		Layout = 8,
		Used = 12
	}

	public class Event
	{
		public static Event current { get; set; }

		public EventType type { get; set; }
		public KeyCode keyCode { get; set; }
		public char character { get; set; }

		public void Use() { type = EventType.Used; }
	}

	public struct Touch
	{
		public Vector2 position { get; set; }
	}

	public static class Input
	{
		static readonly object s_lock = new object();
		static readonly Queue<Event> s_pending = new Queue<Event>();
		static readonly List<Event> s_frame = new List<Event>();
		static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();

		/// <summary>Queues a key press (down and up) for the next frame.</summary>
		public static void PressKey(KeyCode key)
		{
			lock (s_lock)
				s_pending.Enqueue(new Event { type = EventType.KeyDown, keyCode = key });
		}

		/// <summary>Queues typed characters for the next frame, one key event each.</summary>
		public static void TypeText(string text)
		{
			lock (s_lock)
				foreach (char c in text)
					s_pending.Enqueue(new Event { type = EventType.KeyDown, character = c });
		}

		internal static void BeginFrame()
		{
			s_frame.Clear();
			lock (s_lock)
				while (s_pending.Count > 0)
					s_frame.Add(s_pending.Dequeue());
			s_down.Clear();
			foreach (Event e in s_frame)
				if (e.keyCode != KeyCode.None)
					s_down.Add(e.keyCode);
			inputString = new string(s_frame.Where(e => e.character != '\0').Select(e => e.character).ToArray());
		}

		internal static IEnumerable<Event> FrameEvents() { return s_frame.ToList(); }

		internal static void Clear()
		{
			lock (s_lock)
				s_pending.Clear();
			s_frame.Clear();
			s_down.Clear();
		}

		public static string inputString { get; private set; } = string.Empty;
		public static bool anyKeyDown { get { return s_frame.Count > 0; } }
		public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return s_down.Contains(key); }
		public static bool GetKey(KeyCode key) { return s_down.Contains(key); }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }
		public static float GetAxis(string axisName) { return 0f; }
		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static int touchCount { get { return 0; } }
		public static Touch[] touches { get { return new Touch[0]; } }
	}
}
