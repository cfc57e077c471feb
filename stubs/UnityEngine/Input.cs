// Stand-in for the Unity engine: keyboard and touch input, fed by the player (keys, typed text, taps
// drags and pinches at screen points; a tap is one finger that touches on a frame and lifts on the
// next, a drag one that may rest a while and then moves a step a frame in between, a pinch two
// fingers that move so together).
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

		// the points of each queued touch: where its fingers land, then where they move, a frame each
		static readonly Queue<Queue<Vector3[]>> s_clicks = new Queue<Queue<Vector3[]>>();
		static Queue<Vector3[]> s_moves = new Queue<Vector3[]>();
		static int s_touchPhase; // 0 none, 1 began this frame, 2 ends this frame, 3 moved this frame
		static Vector3[] s_fingers = { Vector3.zero };

		/// <summary>
		/// Queues a tap at a screen point (pixels from the bottom left): the finger touches it on
		/// the next frame and lifts on the frame after.
		/// </summary>
		public static void Click(Vector2 position)
		{
			Drag(position, position, 0, 0);
		}

		/// <summary>
		/// Queues a drag between two screen points: the finger touches the first on the next frame,
		/// rests there for the frames to hold, moves a step toward the second on each of the
		/// following frames and lifts there.
		/// </summary>
		public static void Drag(Vector2 from, Vector2 to, int hold, int steps)
		{
			Move(new[] { from }, new[] { to }, hold, steps);
		}

		/// <summary>
		/// Queues a pinch: two fingers touch either side of a screen point, a distance apart
		/// (pixels, side by side), move apart or together to the second distance over the steps and
		/// lift there.
		/// </summary>
		public static void Pinch(Vector2 at, float from, float to, int steps)
		{
			Vector2 a = new Vector2(from / 2, 0f), b = new Vector2(to / 2, 0f);
			Move(new[] { at - a, at + a }, new[] { at - b, at + b }, 0, steps);
		}

		static void Move(Vector2[] from, Vector2[] to, int hold, int steps)
		{
			var points = new Queue<Vector3[]>();
			for (int i = -hold; i <= steps; i++)
			{
				float t = steps == 0 || i <= 0 ? 0f : (float)i / steps;
				points.Enqueue(from.Select((f, n) => new Vector3(f.x + (to[n].x - f.x) * t, f.y + (to[n].y - f.y) * t, 0f)).ToArray());
			}
			lock (s_lock)
				s_clicks.Enqueue(points);
		}

		internal static bool PointerDown { get { return s_touchPhase == 1; } }
		internal static bool PointerUp { get { return s_touchPhase == 2; } }
		internal static bool PointerMoved { get { return s_touchPhase == 3; } }

		internal static void BeginFrame()
		{
			if ((s_touchPhase == 1 || s_touchPhase == 3) && s_moves.Count > 0)
			{
				s_fingers = s_moves.Dequeue();
				s_touchPhase = 3;
			}
			else if (s_touchPhase == 1 || s_touchPhase == 3)
				s_touchPhase = 2;
			else
			{
				s_touchPhase = 0;
				lock (s_lock)
					if (s_clicks.Count > 0)
					{
						s_moves = s_clicks.Dequeue();
						s_fingers = s_moves.Dequeue();
						s_touchPhase = 1;
					}
			}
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
			lock (s_lock)
				s_clicks.Clear();
			s_moves.Clear();
			s_touchPhase = 0;
		}

		public static string inputString { get; private set; } = string.Empty;
		public static bool anyKeyDown { get { return s_frame.Count > 0; } }
		public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return s_down.Contains(key); }
		public static bool GetKey(KeyCode key) { return s_down.Contains(key); }
		public static bool GetMouseButtonDown(int button) { return button == 0 && PointerDown; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && PointerUp; }
		public static float GetAxis(string axisName) { return 0f; }
		public static Vector3 mousePosition { get { return s_fingers[0]; } }
		/// <summary>The touch's fingers while it lasts (its last frame included), else none.</summary>
		public static int touchCount { get { return s_touchPhase == 0 ? 0 : s_fingers.Length; } }
		public static Touch[] touches { get { return s_touchPhase == 0 ? new Touch[0] : s_fingers.Select(f => new Touch { position = f }).ToArray(); } }
	}
}
