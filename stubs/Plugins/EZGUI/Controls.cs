// Stand-in for the EZ GUI toolkit: the controls (AutoSpriteControlBase, ControlBase, UIButton, UIActionBtn, UIRadioBtn, UIProgressBar).
using System.Reflection;
using UnityEngine;

/// <summary>A control that a tap can be given to (see UIManager.Tap).</summary>
internal interface ITappable
{
	/// <summary>Takes a tap; false when the control takes no input (disabled or hidden).</summary>
	bool TakeTap();

	/// <summary>Whether the control takes input (enabled and not hidden).</summary>
	bool TakesTap { get; }
}

/// <summary>What the controls share: data, enabled state, input and value-changed delegates.</summary>
internal static class EZControl
{
	/// <summary>
	/// Sends a press and a tap to the input delegates, as a finger put down and lifted on the control:
	/// the pointer's screen point is the control's position as the main camera shows it.
	/// </summary>
	internal static void SendTap(IUIObject control, EZInputDelegate input)
	{
		if (input == null)
			return;
		Vector3 screen = ScreenPoint(Camera.main, control.transform);
		var ptr = new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.PRESS, targetObj = control, active = true, devicePos = screen };
		input(ref ptr);
		ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
		ptr.isTap = true;
		ptr.active = false;
		input(ref ptr);
	}

	/// <summary>Where the camera shows the object on the screen (its position when there is no camera).</summary>
	internal static Vector3 ScreenPoint(Camera camera, Transform t)
	{
		return camera != null ? camera.WorldToScreenPoint(t.position) : t.position;
	}

	/// <summary>Calls the named method of the script as the toolkit does when a button is released.</summary>
	internal static void InvokeMethod(MonoBehaviour script, string method, float delay)
	{
		if (script == null || string.IsNullOrEmpty(method))
			return;
		if (delay > 0f)
		{
			script.Invoke(method, delay);
			return;
		}
		MethodInfo m = null;
		for (System.Type t = script.GetType(); t != null && m == null; t = t.BaseType)
			m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
		if (m == null)
		{
			Debug.LogError("Trying to Invoke method: " + script.GetType().Name + "." + method + " couldn't be called.");
			return;
		}
		m.Invoke(m.IsStatic ? null : script, null);
	}
}

/// <summary>A control drawn as an animated sprite. A tap calls its input delegates then its value-changed delegates.</summary>
public class AutoSpriteControlBase : AutoSpriteBase, IUIObject, ITappable
{
	public object data;

	protected bool m_controlIsEnabled = true;
	protected EZInputDelegate inputDelegate;
	protected EZValueChangedDelegate changeDelegate;
	string m_text = string.Empty;

	public object Data
	{
		get { return data; }
		set { data = value; }
	}

	public virtual bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set { m_controlIsEnabled = value; }
	}

	SpriteText m_spriteText;

	/// <summary>
	/// The label of the control: a SpriteText child, made with the control's text the first time
	/// it is asked for, as EZ GUI makes a control's text object.
	/// </summary>
	public SpriteText spriteText
	{
		get
		{
			if (m_spriteText == null && gameObject != null)
			{
				GameObject label = new GameObject("Text");
				label.transform.parent = transform;
				m_spriteText = label.AddComponent<SpriteText>();
				m_spriteText.Text = m_text;
			}
			return m_spriteText;
		}
		set { m_spriteText = value; }
	}

	public virtual string Text
	{
		get { return m_spriteText != null ? m_spriteText.Text : m_text; }
		set
		{
			m_text = value ?? string.Empty;
			if (m_spriteText != null)
				m_spriteText.Text = value;
		}
	}

	public override void Hide(bool tf)
	{
		base.Hide(tf);
		if (m_spriteText != null)
			m_spriteText.Hide(tf);
	}

	public void SetInputDelegate(EZInputDelegate del) { inputDelegate = del; }

	public void AddInputDelegate(EZInputDelegate del) { inputDelegate += del; }

	public void RemoveInputDelegate(EZInputDelegate del) { inputDelegate -= del; }

	public void SetValueChangedDelegate(EZValueChangedDelegate del) { changeDelegate = del; }

	public void AddValueChangedDelegate(EZValueChangedDelegate del) { changeDelegate += del; }

	public void RemoveValueChangedDelegate(EZValueChangedDelegate del) { changeDelegate -= del; }

	protected void ValueChanged() { changeDelegate?.Invoke(this); }

	bool ITappable.TakesTap { get { return controlIsEnabled && !m_hidden; } }

	bool ITappable.TakeTap()
	{
		if (!((ITappable)this).TakesTap)
			return false;
		EZControl.SendTap(this, inputDelegate);
		Tapped();
		return true;
	}

	/// <summary>What the control does when tapped, after its input delegates.</summary>
	protected virtual void Tapped() { ValueChanged(); }
}

/// <summary>A control made of other objects (list items). A tap calls its input delegates then its value-changed delegates.</summary>
public class ControlBase : MonoBehaviour, IUIObject, ITappable
{
	public object data;
	public string text = string.Empty;

	protected bool m_controlIsEnabled = true;
	protected bool m_hidden;
	protected EZInputDelegate inputDelegate;
	protected EZValueChangedDelegate changeDelegate;

	public object Data
	{
		get { return data; }
		set { data = value; }
	}

	public virtual bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set { m_controlIsEnabled = value; }
	}

	public virtual string Text
	{
		get { return text; }
		set { text = value ?? string.Empty; }
	}

	public virtual void Hide(bool tf) { m_hidden = tf; }

	public bool IsHidden() { return m_hidden; }

	public void SetInputDelegate(EZInputDelegate del) { inputDelegate = del; }

	public void AddInputDelegate(EZInputDelegate del) { inputDelegate += del; }

	public void RemoveInputDelegate(EZInputDelegate del) { inputDelegate -= del; }

	public void SetValueChangedDelegate(EZValueChangedDelegate del) { changeDelegate = del; }

	public void AddValueChangedDelegate(EZValueChangedDelegate del) { changeDelegate += del; }

	public void RemoveValueChangedDelegate(EZValueChangedDelegate del) { changeDelegate -= del; }

	bool ITappable.TakesTap { get { return controlIsEnabled && !m_hidden; } }

	bool ITappable.TakeTap()
	{
		if (!((ITappable)this).TakesTap)
			return false;
		EZControl.SendTap(this, inputDelegate);
		Tapped();
		return true;
	}

	protected virtual void Tapped() { changeDelegate?.Invoke(this); }
}

/// <summary>
/// A button. A tap calls its input delegates, its value-changed delegates and then the method
/// methodToInvoke of scriptWithMethodToInvoke, as a button released under the finger does.
/// </summary>
public class UIButton : AutoSpriteControlBase
{
	public enum CONTROL_STATE
	{
		NORMAL,
		OVER,
		ACTIVE,
		DISABLED,
		PRESSED
	}

	public string methodToInvoke = string.Empty;
	public float delay;
	public POINTER_INFO.INPUT_EVENT whenToInvoke = POINTER_INFO.INPUT_EVENT.TAP;
	public Vector2 colliderScale = new Vector2(1f, 1f);

	CONTROL_STATE m_state = CONTROL_STATE.NORMAL;

	public MonoBehaviour scriptWithMethodToInvoke { get; set; }

	public CONTROL_STATE controlState { get { return m_state; } }

	public override bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set
		{
			m_controlIsEnabled = value;
			m_state = value ? CONTROL_STATE.NORMAL : CONTROL_STATE.DISABLED;
		}
	}

	public void SetControlState(CONTROL_STATE s) { SetControlState(s, false); }

	public void SetControlState(CONTROL_STATE s, bool suppressTransitions) { m_state = s; }

	/// <summary>Shows the look of one state (a CONTROL_STATE by its number).</summary>
	public void SetState(int s) { m_state = (CONTROL_STATE)s; }

	protected override void Tapped()
	{
		ValueChanged();
		EZControl.InvokeMethod(scriptWithMethodToInvoke, methodToInvoke, delay);
	}
}

public class UIActionBtn : UIButton
{
}

/// <summary>
/// A radio button: a tap sets it on and the others of its group (the radio buttons under the same
/// parent with the same radioGroup) off; a change of Value calls the value-changed delegates.
/// </summary>
public class UIRadioBtn : AutoSpriteControlBase
{
	public int radioGroup;
	public string methodToInvoke = string.Empty;
	public float delay;

	bool m_value;

	public MonoBehaviour scriptWithMethodToInvoke { get; set; }

	public bool Value
	{
		get { return m_value; }
		set
		{
			if (m_value == value)
				return;
			m_value = value;
			if (value)
				foreach (UIRadioBtn other in Group())
					if (other != this)
						other.Value = false;
			ValueChanged();
		}
	}

	UIRadioBtn[] Group()
	{
		Transform parent = transform.parent;
		if (parent == null)
			return new UIRadioBtn[0];
		return System.Array.FindAll(parent.GetComponentsInChildren<UIRadioBtn>(true), b => b.radioGroup == radioGroup && b.transform.parent == parent);
	}

	protected override void Tapped()
	{
		if (!m_value)
			Value = true;
		EZControl.InvokeMethod(scriptWithMethodToInvoke, methodToInvoke, delay);
	}
}

/// <summary>A progress bar: keeps its value (0 to 1) and its label.</summary>
public class UIProgressBar : AutoSpriteControlBase
{
	float m_value;

	public float Value
	{
		get { return m_value; }
		set { m_value = Mathf.Clamp01(value); }
	}

	public void SetText(string newText) { Text = newText; }

	public void SetText(string newText, string token, string value)
	{
		Text = string.IsNullOrEmpty(token) ? newText : (newText ?? string.Empty).Replace(token, value ?? string.Empty);
	}

	/// <summary>Sets the label with each token replaced by its value.</summary>
	public void SetText(string newText, System.Collections.Generic.Dictionary<string, string> tokens, bool convert)
	{
		string s = newText ?? string.Empty;
		if (tokens != null)
			foreach (System.Collections.Generic.KeyValuePair<string, string> t in tokens)
				s = s.Replace(t.Key, t.Value ?? string.Empty);
		Text = s;
	}
}
