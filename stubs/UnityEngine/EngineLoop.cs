// Stand-in for the Unity engine: the frame loop that the player runs. It calls the scripts'
// lifecycle messages (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnGUI, OnDisable,
// OnDestroy), resumes coroutines and invokes, ends destroyed objects, loads scenes through the
// player's scene loader and takes the quit request. An exception in a script is logged and the loop
// goes on, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class EngineLoop
	{
		internal sealed class Invocation
		{
			public string method;
			public float at;
			public float rate;
		}

		// linked in the order made, each object and script keeps its node: an end costs the same whatever their number
		static readonly LinkedList<GameObject> s_objects = new LinkedList<GameObject>();
		static readonly LinkedList<MonoBehaviour> s_behaviours = new LinkedList<MonoBehaviour>();
		static readonly List<Object> s_destroyAtEndOfFrame = new List<Object>();
		static readonly List<KeyValuePair<float, Object>> s_destroyLater = new List<KeyValuePair<float, Object>>();
		static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();
		static readonly Queue<Action> s_endOfFrame = new Queue<Action>();
		static readonly List<PendingLoad> s_pendingLoads = new List<PendingLoad>();
		static int s_phase = -1, s_passes;
		internal static readonly Stopwatch s_clock = Stopwatch.StartNew();

		/// <summary>Seconds of game time that one frame lasts: one over the target frame rate.</summary>
		public static float FrameTime
		{
			get { return 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30); }
		}

		sealed class PendingLoad
		{
			public int index;
			public bool done;
		}

		/// <summary>
		/// Creates the objects of a scene, given its index and name; registered by the player. Called
		/// when a scene loads, after the objects of the scene before are gone.
		/// </summary>
		public static Action<int, string> SceneLoader;

		/// <summary>The names of the scenes by index, as in the build settings; registered by the player.</summary>
		public static readonly List<string> SceneNames = new List<string>();

		/// <summary>
		/// Names of the assemblies of the engine and plug-in stand-ins. Their components may be made as
		/// placeholders for a new component's empty fields; those of any other assembly (the game's
		/// own scripts) never are.
		/// </summary>
		public static readonly HashSet<string> StandInAssemblies = new HashSet<string> { "UnityEngine", "Plugins" };

		/// <summary>The scripts' Update order by type, as in the project settings; registered by the player. Lower runs first, a type not listed at 0, else in the order made.</summary>
		public static readonly Dictionary<Type, int> ExecutionOrder = new Dictionary<Type, int>();

		/// <summary>Set once Application.Quit was called: the player stops.</summary>
		public static bool QuitRequested { get; private set; }

		internal static int SceneIndex(string name) { return name == null ? -1 : SceneNames.IndexOf(name); }

		/// <summary>Loads the first scene at once, as the player does when it starts (no OnLevelWasLoaded).</summary>
		public static void LoadFirstScene(int index)
		{
			LoadScene(index);
		}

		internal static AsyncOperation RequestLoad(int index, string name)
		{
			if (index < 0 || index >= SceneNames.Count)
			{
				Debug.LogError("Level '" + (name ?? index.ToString()) + "' couldn't be loaded because it has not been added to the build settings.");
				return null;
			}
			var load = new PendingLoad { index = index };
			s_pendingLoads.Add(load);
			var op = new AsyncOperation();
			op.doneWhen = () => load.done;
			return op;
		}

		/// <summary>Ends the objects of the scene before (all roots not kept by DontDestroyOnLoad) and builds the new one.</summary>
		static void LoadScene(int index)
		{
			foreach (GameObject go in AllGameObjects())
				if (go.transform.parent == null && !go.m_keepOnLoad && !go.m_destroyed)
					Object.DestroyImmediate(go);
			Application.loadedLevel = index;
			Application.loadedLevelName = index >= 0 && index < SceneNames.Count ? SceneNames[index] : string.Empty;
			Time.LevelLoaded();
			try
			{
				SceneLoader?.Invoke(index, Application.loadedLevelName);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		/// <summary>Loads the scenes asked for this frame, in order; one asked for meanwhile waits for the next frame.</summary>
		static void LoadPendingScenes()
		{
			List<PendingLoad> loads = s_pendingLoads.ToList();
			s_pendingLoads.Clear();
			foreach (PendingLoad load in loads)
			{
				LoadScene(load.index);
				load.done = true;
				Broadcast("OnLevelWasLoaded", load.index);
			}
		}

		/// <summary>Sends OnApplicationQuit once, saves the PlayerPrefs and raises QuitRequested.</summary>
		internal static void Quit()
		{
			if (QuitRequested)
				return;
			QuitRequested = true;
			Broadcast("OnApplicationQuit");
			PlayerPrefs.Save();
		}

		internal static IEnumerable<GameObject> AllGameObjects() { return s_objects.ToList(); }

		internal static void Register(GameObject go) { go.m_node = s_objects.AddLast(go); }

		internal static void Unregister(GameObject go) { s_objects.Remove(go.m_node); }

		/// <summary>Runs once at the end of the current frame (after OnGUI and the end-of-frame waits).</summary>
		internal static void AtEndOfFrame(Action action) { s_endOfFrame.Enqueue(action); }

		internal static void DestroyAtEndOfFrame(Object o)
		{
			if (!s_destroyAtEndOfFrame.Contains(o))
				s_destroyAtEndOfFrame.Add(o);
		}

		internal static void DestroyLater(Object o, float t) { s_destroyLater.Add(new KeyValuePair<float, Object>(Time.time + t, o)); }

		internal static void ComponentAdded(Component c)
		{
			var mb = c as MonoBehaviour;
			if (mb == null)
				return;
			mb.m_node = s_behaviours.AddLast(mb);
			if (c.gameObject.activeInHierarchy)
				Activate(mb);
		}

		static void Activate(MonoBehaviour mb)
		{
			if (!mb.m_awoken)
			{
				mb.m_awoken = true;
				Call(mb, "Awake");
			}
			if (mb.enabled && !mb.m_onEnableCalled && !mb.m_destroyed)
			{
				mb.m_onEnableCalled = true;
				Call(mb, "OnEnable");
			}
		}

		static void Deactivate(MonoBehaviour mb)
		{
			if (mb.m_onEnableCalled)
			{
				mb.m_onEnableCalled = false;
				Call(mb, "OnDisable");
			}
		}

		internal static void ActiveChanged(GameObject go, bool nowActive)
		{
			// the children that leave the active hierarchy with it, taken before its OnDisable: one that an OnDisable switches off on the way still gets its own
			List<Transform> leaving = nowActive ? null : go.transform.Children.Where(t => t.gameObject.m_activeSelf).ToList();
			foreach (Component c in go.m_components.ToList())
			{
				if (!(c is MonoBehaviour mb) || mb.m_destroyed)
					continue;
				if (nowActive)
				{
					Activate(mb);
				}
				else
				{
					mb.StopAllCoroutines();
					Deactivate(mb);
				}
			}
			foreach (Transform child in leaving ?? go.transform.Children.ToList())
				if (leaving != null || child.gameObject.m_activeSelf)
					ActiveChanged(child.gameObject, nowActive);
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (!(b is MonoBehaviour mb) || b.gameObject == null || !b.gameObject.activeInHierarchy)
				return;
			if (mb.enabled)
				Activate(mb);
			else
				Deactivate(mb);
		}

		internal static void ComponentDestroyed(Component c, bool wasActive)
		{
			var mb = c as MonoBehaviour;
			if (mb == null)
				return;
			mb.StopAllCoroutines();
			mb.CancelInvoke();
			if (wasActive)
				Deactivate(mb);
			if (mb.m_awoken)
				Call(mb, "OnDestroy");
			// (a clone ended before it was added still holds its original's node)
			if (mb.m_node?.List != null && mb.m_node.Value == mb)
				s_behaviours.Remove(mb.m_node);
		}

		internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
		{
			var key = (type, name, parameterCount);
			if (s_methods.TryGetValue(key, out MethodInfo found))
				return found;
			for (Type t = type; t != null && found == null; t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameterCount);
			s_methods[key] = found;
			return found;
		}

		/// <summary>Calls a lifecycle or message method if the script has it; a coroutine method is started.</summary>
		static bool Call(MonoBehaviour mb, string name, params object[] args)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, args.Length);
			if (m == null)
				return false;
			try
			{
				object result = m.Invoke(mb, args.Length == 0 ? null : args);
				if (result is IEnumerator routine)
					mb.StartCoroutine(routine);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (ArgumentException e)
			{
				Debug.LogException(e);
			}
			return true;
		}

		internal static bool CallMessage(MonoBehaviour mb, string name, object value)
		{
			return (value != null && Call(mb, name, value)) || Call(mb, name);
		}

		/// <summary>Sends a message to every live script (OnApplicationPause, OnLevelWasLoaded, ...).</summary>
		public static void Broadcast(string message, params object[] args)
		{
			foreach (MonoBehaviour mb in s_behaviours.ToList())
				if (!mb.m_destroyed && mb.gameObject.activeInHierarchy)
					Call(mb, message, args);
		}

		static IEnumerable<MonoBehaviour> Running(bool inOrder = false)
		{
			IEnumerable<MonoBehaviour> live = s_behaviours.Where(Live);
			return (inOrder ? live.OrderBy(mb => ExecutionOrder.TryGetValue(mb.GetType(), out int order) ? order : 0) : live).ToList();
		}

		/// <summary>Not destroyed, disabled or deactivated, also by an earlier call of the same frame.</summary>
		static bool Live(MonoBehaviour mb)
		{
			return !mb.m_destroyed && mb.enabled && mb.gameObject.activeInHierarchy;
		}

		/// <summary>Runs the coroutine until it waits on something; finished coroutines are dropped.</summary>
		internal static void Advance(Coroutine co)
		{
			while (!co.done)
			{
				if (co.stack.Count == 0)
				{
					co.done = true;
					break;
				}
				IEnumerator top = co.stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					co.Stop();
					break;
				}
				// a coroutine may have been stopped by its own step (StopAllCoroutines, StopCoroutine)
				if (co.done)
					break;
				if (!more)
				{
					co.stack.Pop();
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested)
				{
					co.stack.Push(nested);
					continue;
				}
				co.waitingFor = y;
				co.yieldFrame = Time.frameCount;
				co.yieldPhase = s_phase;
				co.yieldPass = s_passes;
				if (y is WaitForSeconds w)
					co.resumeAt = Time.time + w.seconds;
				return;
			}
			co.owner.m_coroutines.Remove(co);
		}

		static bool Ready(Coroutine co, int phase)
		{
			switch (co.waitingFor)
			{
				case WaitForFixedUpdate _: return phase == 0;
				case WaitForEndOfFrame _: return phase == 2;
				case WaitForSeconds _: return phase == 1 && Time.time >= co.resumeAt;
				case WWW www: return phase == 1 && www.isDone;
				case AsyncOperation op: return phase == 1 && op.isDone;
				case Coroutine other: return phase == 1 && other.done;
				default: return phase == 1;
			}
		}

		/// <summary>
		/// Whether the coroutine yielded before this pass: a wait for the fixed step, before this step's
		/// pass (a frame may run several); any other wait, in an earlier frame or an earlier phase of this one.
		/// </summary>
		static bool Waited(Coroutine co, int phase)
		{
			if (co.waitingFor is WaitForFixedUpdate)
				return co.yieldPass < s_passes;
			return co.yieldFrame < Time.frameCount || (co.yieldPhase >= 0 && co.yieldPhase < phase);
		}

		/// <summary>Phase 0 after FixedUpdate, 1 after Update, 2 at the end of the frame.</summary>
		static void ResumeCoroutines(int phase)
		{
			s_phase = phase;
			s_passes++;
			foreach (MonoBehaviour mb in s_behaviours.ToList())
			{
				if (mb.m_destroyed || !mb.gameObject.activeInHierarchy)
					continue;
				foreach (Coroutine co in mb.m_coroutines.ToList())
					if (!co.done && Waited(co, phase) && Ready(co, phase))
						Advance(co);
			}
			s_phase = -1;
		}

		static void RunInvokes()
		{
			foreach (MonoBehaviour mb in s_behaviours.ToList())
			{
				if (mb.m_destroyed || !mb.gameObject.activeInHierarchy)
					continue;
				foreach (Invocation inv in mb.m_invokes.ToList())
				{
					if (Time.time < inv.at || !mb.m_invokes.Contains(inv))
						continue;
					if (inv.rate > 0f)
						inv.at += inv.rate;
					else
						mb.m_invokes.Remove(inv);
					Call(mb, inv.method);
				}
			}
		}

		static void StartNew()
		{
			foreach (MonoBehaviour mb in Running())
			{
				if (mb.m_started || !Live(mb))
					continue;
				mb.m_started = true;
				Call(mb, "Start");
			}
		}

		/// <summary>Runs one frame.</summary>
		public static void Step()
		{
			Time.Advance(FrameTime);
			Input.BeginFrame();

			StartNew();

			Pointer();

			// as many fixed steps as the scaled time of the frame holds, each followed by the coroutines waiting for it
			while (Time.NextFixedStep())
			{
				foreach (MonoBehaviour mb in Running())
					if (mb.m_started && Live(mb))
						Call(mb, "FixedUpdate");
				ResumeCoroutines(0);
			}

			foreach (MonoBehaviour mb in Running(true))
				if (mb.m_started && Live(mb))
					Call(mb, "Update");
			ResumeCoroutines(1);
			RunInvokes();
			StartNew(); // behaviours made during Update start before LateUpdate, as in Unity

			foreach (MonoBehaviour mb in Running())
				if (mb.m_started && Live(mb))
					Call(mb, "LateUpdate");

			foreach (Event e in Input.FrameEvents())
			{
				Event.current = e;
				foreach (MonoBehaviour mb in Running())
					if (mb.m_started && e.type != EventType.Used)
						Call(mb, "OnGUI");
			}
			Event.current = new Event { type = EventType.Repaint };
			foreach (MonoBehaviour mb in Running())
				if (mb.m_started)
					Call(mb, "OnGUI");

			ResumeCoroutines(2);
			EndFrame();
		}

		static GameObject s_pressed;

		/// <summary>
		/// Sends the mouse messages of a tap to the collider under it: OnMouseDown when the finger
		/// touches, OnMouseDrag while it moves, OnMouseUp (and OnMouseUpAsButton) when it lifts.
		/// </summary>
		static void Pointer()
		{
			if (Input.PointerDown)
			{
				s_pressed = ColliderUnder(Input.mousePosition);
				if (s_pressed != null)
					s_pressed.SendMessage("OnMouseDown", null, SendMessageOptions.DontRequireReceiver);
			}
			else if (Input.PointerMoved && s_pressed != null)
				s_pressed.SendMessage("OnMouseDrag", null, SendMessageOptions.DontRequireReceiver);
			else if (Input.PointerUp && s_pressed != null)
			{
				GameObject pressed = s_pressed;
				s_pressed = null;
				if (pressed)
				{
					pressed.SendMessage("OnMouseUp", null, SendMessageOptions.DontRequireReceiver);
					if (pressed && ColliderUnder(Input.mousePosition) == pressed)
						pressed.SendMessage("OnMouseUpAsButton", null, SendMessageOptions.DontRequireReceiver);
				}
			}
		}

		/// <summary>
		/// The object of the enabled box collider that holds the screen point as the main camera
		/// sees it, the nearest to the camera (lowest z) when several do; null when none does.
		/// </summary>
		static GameObject ColliderUnder(Vector3 screen)
		{
			Camera camera = Camera.main;
			if (camera == null)
				return null;
			Vector3 point = camera.ScreenToWorldPoint(screen);
			GameObject found = null;
			float nearest = float.MaxValue;
			foreach (BoxCollider box in Object.AllOfType(typeof(BoxCollider)))
			{
				if (!box.enabled || !box.gameObject.activeInHierarchy)
					continue;
				Vector3 centre = box.transform.position;
				Vector3 scale = box.transform.lossyScale;
				if (Mathf.Abs(point.x - centre.x) * 2f > Mathf.Abs(box.size.x * scale.x) || Mathf.Abs(point.y - centre.y) * 2f > Mathf.Abs(box.size.y * scale.y))
					continue;
				if (centre.z < nearest)
				{
					nearest = centre.z;
					found = box.gameObject;
				}
			}
			return found;
		}

		static void EndFrame()
		{
			foreach (var pair in s_destroyLater.ToList())
			{
				if (Time.time < pair.Key)
					continue;
				s_destroyLater.Remove(pair);
				DestroyAtEndOfFrame(pair.Value);
			}
			foreach (Object o in s_destroyAtEndOfFrame.ToList())
				Object.DestroyImmediate(o);
			s_destroyAtEndOfFrame.Clear();
			while (s_endOfFrame.Count > 0)
				s_endOfFrame.Dequeue()();
			LoadPendingScenes();
		}

		/// <summary>
		/// Runs frames until the condition holds or the timeout passes, both in real seconds and in
		/// the frames' game time (FrameTime each), so slow frames stretch it (up to three times): in
		/// real time each frame lasts FrameTime, otherwise frames follow each other at once. True if
		/// the condition held.
		/// </summary>
		public static bool Run(Func<bool> until, double timeoutSeconds, bool realtime = true)
		{
			var watch = Stopwatch.StartNew();
			double gameSeconds = 0;
			while (!until())
			{
				if (watch.Elapsed.TotalSeconds > timeoutSeconds && (gameSeconds > timeoutSeconds || watch.Elapsed.TotalSeconds > 3 * timeoutSeconds))
					return false;
				double frameStart = watch.Elapsed.TotalSeconds;
				Step();
				gameSeconds += FrameTime;
				if (realtime)
				{
					int sleep = (int)((FrameTime - (watch.Elapsed.TotalSeconds - frameStart)) * 1000);
					if (sleep > 0)
						Thread.Sleep(sleep);
				}
			}
			return true;
		}

		/// <summary>Destroys every object, as when the player stops.</summary>
		public static void Reset()
		{
			foreach (GameObject go in AllGameObjects())
				if (go.transform.parent == null)
					Object.DestroyImmediate(go);
			s_destroyAtEndOfFrame.Clear();
			s_destroyLater.Clear();
			s_endOfFrame.Clear();
			s_pendingLoads.Clear();
			QuitRequested = false;
			Input.Clear();
		}
	}
}
