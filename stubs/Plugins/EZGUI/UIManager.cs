// Stand-in for the EZ GUI toolkit: UIManager, which holds the keyboard focus; and the tap the player program gives a widget.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Holds the control that has the keyboard focus and hands it the text typed on the keyboard
/// (Input.inputString; Backspace deletes, Enter commits a single-line field) until a tap on another control
/// or the field's own end takes the focus. There is no on-screen keyboard. UIManager.Tap gives a tap to a widget by the name of its game object.
/// </summary>
public class UIManager : MonoBehaviour
{
	static UIManager s_instance;

	IUIObject m_focus;

	public static UIManager instance
	{
		get
		{
			if (s_instance == null)
			{
				// the scene's manager; without one, a manager of this scene (what is put under it goes with the scene)
				s_instance = (UIManager)FindObjectOfType(typeof(UIManager));
				if (s_instance == null)
					s_instance = new GameObject("UIManager").AddComponent<UIManager>();
			}
			return s_instance;
		}
	}

	/// <summary>The on-screen keyboard: there is none.</summary>
	public object iKeyboard { get { return null; } }

	public IUIObject FocusObject
	{
		get { return m_focus; }
		set
		{
			if (ReferenceEquals(m_focus, value))
				return;
			IUIObject old = m_focus;
			m_focus = value;
			if (old is IKeyFocusable lost)
				lost.LostFocus();
			if (value is UITextField textField)
				textField.GotFocus();
		}
	}

	/// <summary>
	/// Sets the text of the on-screen keyboard, which the validation delegates call with the text they
	/// return to the field. There is no on-screen keyboard here (typed text comes from
	/// Input.inputString), so there is nothing to set.
	/// </summary>
	public void SetKeyboardText(string text)
	{
	}

	void Awake()
	{
		if (s_instance == null)
			s_instance = this;
	}

	void OnDestroy()
	{
		if (s_instance == this)
			s_instance = null;
	}

	void Update()
	{
		var focused = m_focus as IKeyFocusable;
		if (focused == null || (m_focus as Object) == null)
			return;
		if (m_focus is Component field && !field.gameObject.activeInHierarchy)
		{
			// the field went with its panel: so does the keyboard, and a tap on the field gives it the focus again
			FocusObject = null;
			return;
		}
		string content = focused.Content ?? string.Empty;
		bool changed = false, commit = false;
		foreach (char c in Input.inputString)
		{
			if (c == '\b')
			{
				if (content.Length > 0)
					content = content.Substring(0, content.Length - 1);
				changed = true;
			}
			else if (c == '\n' || c == '\r')
			{
				if (m_focus is UITextField t && t.multiline)
				{
					content += "\n";
					changed = true;
				}
				else
				{
					commit = true;
				}
			}
			else if (!char.IsControl(c))
			{
				content += c;
				changed = true;
			}
		}
		if (Input.GetKeyDown(KeyCode.Backspace) && !Input.inputString.Contains("\b") && content.Length > 0)
		{
			content = content.Substring(0, content.Length - 1);
			changed = true;
		}
		if (Input.GetKeyDown(KeyCode.Return) && !Input.inputString.Contains("\n") && !Input.inputString.Contains("\r"))
			commit = true;
		if (changed)
		{
			int insertion = content.Length;
			focused.SetInputText(content, ref insertion);
		}
		if (commit)
			focused.Commit();
	}

	/// <summary>
	/// Whether an active object is off the screen by the game's own account (the player program
	/// sets it: the game's closed popups stay active); null when none is.
	/// </summary>
	public static System.Predicate<GameObject> OffScreen;

	/// <summary>
	/// Whether the object is shown: it and its parents are active, it isn't hidden, and none of
	/// them is a panel dismissed last or off the screen (OffScreen).
	/// </summary>
	public static bool IsShown(GameObject go)
	{
		if (go == null || !go.activeInHierarchy)
			return false;
		foreach (Component c in go.GetComponents(typeof(Component)))
			if ((c is SpriteRoot sprite && sprite.IsHidden()) || (c is ControlBase control && control.IsHidden()) || (c is SpriteText text && text.IsHidden()))
				return false;
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			UIPanelBase panel = t.GetComponent<UIPanelBase>();
			if ((panel != null && panel.Dismissed) || (OffScreen != null && OffScreen(t.gameObject)))
				return false;
		}
		return true;
	}

	/// <summary>
	/// Taps the first shown widget of that game object name (or path, "Parent/Child") that takes the
	/// tap, as a finger put down and lifted on it: its input delegates, its value-changed delegates
	/// and, for a button, the method it names are called. False when no shown widget of that name
	/// takes the tap (none found, or each one disabled).
	/// </summary>
	public static bool Tap(string gameObjectName) { return Tap(gameObjectName, 0); }

	/// <summary>Taps the shown widget of that name at a place (from 1) in screen order; 0 taps the first that takes the tap.</summary>
	public static bool Tap(string gameObjectName, int place)
	{
		if (string.IsNullOrEmpty(gameObjectName))
			return false;
		List<GameObject> shown = ShownWidgets(gameObjectName);
		if (place > 0)
			return place <= shown.Count && TakeTap(shown[place - 1]);
		foreach (GameObject go in shown)
			if (TakeTap(go))
				return true;
		return false;
	}

	static bool TakeTap(GameObject go)
	{
		foreach (Component c in go.GetComponents(typeof(Component)))
			if (c is ITappable w && (!(c is Behaviour b) || b.enabled) && w.TakesTap)
			{
				// a touch on another control takes the keyboard's focus from the field that had it
				if (s_instance != null && !ReferenceEquals(s_instance.m_focus, c))
					s_instance.FocusObject = null;
				if (w.TakeTap())
					return true;
			}
		return false;
	}

	/// <summary>The shown objects that hold a widget that takes a tap, of that name or path (all when null), in screen order.</summary>
	public static List<GameObject> ShownWidgets(string name)
	{
		var found = new List<GameObject>();
		foreach (Object o in FindObjectsOfType(typeof(MonoBehaviour)))
		{
			GameObject go = ((Component)o).gameObject;
			if (o is ITappable w && w.TakesTap && ((Behaviour)o).enabled && (name == null || Named(go.transform, name)) && !found.Contains(go) && IsShown(go))
				found.Add(go);
		}
		return InScreenOrder(found);
	}

	/// <summary>
	/// The objects in screen order: top to bottom, left to right as the main camera shows them. A
	/// list's items (which the list shows one after another) come in the list's order at the list's
	/// place; objects shown at one point come in their order in the scene.
	/// </summary>
	public static List<GameObject> InScreenOrder(IEnumerable<GameObject> objects)
	{
		Camera camera = Camera.main;
		return objects.Select(go => new { go, key = ScreenKey(camera, go.transform), place = Place(go.transform) })
			.OrderBy(w => w.key, Comparer<List<Vector2>>.Create((a, b) => Compare(a, b, (u, v) => u.x != v.x ? u.x.CompareTo(v.x) : u.y.CompareTo(v.y))))
			.ThenBy(w => w.place, Comparer<List<int>>.Create((a, b) => Compare(a, b, (u, v) => u.CompareTo(v)))).Select(w => w.go).ToList();
	}

	/// <summary>
	/// Where the object is shown, as a sequence to sort by: for each list it is an item of (from the
	/// outermost), the list's screen point and the item's index; then its own screen point. A point
	/// is (-y, x) in whole pixels.
	/// </summary>
	static List<Vector2> ScreenKey(Camera camera, Transform t)
	{
		var key = new List<Vector2> { ScreenPlace(camera, t) };
		for (; t.parent != null; t = t.parent)
		{
			UIListItemContainer item = t.GetComponent<UIListItemContainer>();
			if (item != null && item.GetScrollList() != null && item.GetScrollList().transform == t.parent)
				key.InsertRange(0, new[] { ScreenPlace(camera, t.parent), new Vector2(item.Index, 0f) });
		}
		return key;
	}

	static Vector2 ScreenPlace(Camera camera, Transform t)
	{
		Vector3 at = EZControl.ScreenPoint(camera, t);
		return new Vector2(-Mathf.Round(at.y), Mathf.Round(at.x));
	}

	/// <summary>The object's place in the scene: its index under each parent from the root down.</summary>
	static List<int> Place(Transform t)
	{
		var place = new List<int>();
		for (; t.parent != null; t = t.parent)
		{
			int index = 0;
			while (t.parent.GetChild(index) != t)
				index++;
			place.Insert(0, index);
		}
		return place;
	}

	/// <summary>Compares two sequences element by element; a sequence that begins the other comes first.</summary>
	static int Compare<T>(List<T> a, List<T> b, System.Comparison<T> compare)
	{
		for (int i = 0; i < a.Count && i < b.Count; i++)
		{
			int c = compare(a[i], b[i]);
			if (c != 0)
				return c;
		}
		return a.Count.CompareTo(b.Count);
	}

	/// <summary>Whether the object has that name, or the path's names from it up its parents ("/A/B": A a root).</summary>
	static bool Named(Transform t, string path)
	{
		string[] names = path.TrimStart('/').Split('/');
		for (int i = names.Length - 1; i >= 0; i--, t = t.parent)
			if (t == null || t.name != names[i])
				return false;
		return !path.StartsWith("/") || t == null;
	}
}
