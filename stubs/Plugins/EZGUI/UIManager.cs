// Stand-in for the EZ GUI toolkit: UIManager, which holds the keyboard focus; and the tap the player program gives a widget.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the control that has the keyboard focus and hands it the text typed on the keyboard
/// (Input.inputString; Backspace deletes, Enter commits a single-line field). There is no on-screen
/// keyboard. UIManager.Tap gives a tap to a widget by the name of its game object.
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
				s_instance = (UIManager)FindObjectOfType(typeof(UIManager));
				if (s_instance == null)
				{
					var go = new GameObject("UIManager");
					DontDestroyOnLoad(go);
					s_instance = go.AddComponent<UIManager>();
				}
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
	/// Taps the widget on the active game object of that name (or path, "Parent/Child"), as a finger
	/// put down and lifted on it: its input delegates, its value-changed delegates and, for a button,
	/// the method it names are called. False when no active widget of that name takes the tap (none
	/// found, or each one disabled or hidden).
	/// </summary>
	public static bool Tap(string gameObjectName)
	{
		if (string.IsNullOrEmpty(gameObjectName))
			return false;
		foreach (ITappable widget in FindWidgets(gameObjectName))
			if (widget.TakeTap())
				return true;
		return false;
	}

	static IEnumerable<ITappable> FindWidgets(string name)
	{
		var found = new List<ITappable>();
		if (name.Contains("/"))
		{
			GameObject go = GameObject.Find(name);
			if (go != null)
				foreach (Component c in go.GetComponents(typeof(Component)))
					if (c is ITappable w && (!(c is Behaviour b) || b.enabled))
						found.Add(w);
			return found;
		}
		foreach (Object o in FindObjectsOfType(typeof(MonoBehaviour)))
			if (o is ITappable w && o.name == name && ((Behaviour)o).enabled)
				found.Add(w);
		return found;
	}
}
