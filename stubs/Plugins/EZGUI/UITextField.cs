// Stand-in for the EZ GUI toolkit: UITextField, a text input that takes keyboard text while it has the focus.
using UnityEngine;

/// <summary>
/// A text input. A tap gives it the focus (UIManager.FocusObject); then UIManager hands it the typed
/// text: each change goes through the validation delegates and calls the value-changed delegates,
/// and Enter (in a single-line field) calls the commit delegates.
/// </summary>
public class UITextField : AutoSpriteControlBase, IKeyFocusable
{
	public delegate string ValidationDelegate(UITextField field, string text, ref int insertionPoint);

	public delegate void FocusDelegate(UITextField field);

	public int maxLength;
	public bool multiline;
	public bool hideInput;
	public bool showCaretOnMobile;

	string m_text = string.Empty;
	int m_insertion;
	ValidationDelegate m_validate;
	EZKeyboardCommitDelegate m_commit;
	FocusDelegate m_focus;

	public override string Text
	{
		get { return m_text; }
		set
		{
			m_text = value ?? string.Empty;
			if (maxLength > 0 && m_text.Length > maxLength)
				m_text = m_text.Substring(0, maxLength);
			m_insertion = m_text.Length;
			if (spriteText != null)
				spriteText.Text = m_text;
		}
	}

	public string text
	{
		get { return Text; }
		set { Text = value; }
	}

	public string Content { get { return m_text; } }

	public void SetValidationDelegate(ValidationDelegate del) { m_validate = del; }

	public void AddValidationDelegate(ValidationDelegate del) { m_validate += del; }

	public void RemoveValidationDelegate(ValidationDelegate del) { m_validate -= del; }

	public void SetCommitDelegate(EZKeyboardCommitDelegate del) { m_commit = del; }

	public void AddCommitDelegate(EZKeyboardCommitDelegate del) { m_commit += del; }

	public void RemoveCommitDelegate(EZKeyboardCommitDelegate del) { m_commit -= del; }

	public void SetFocusDelegate(FocusDelegate del) { m_focus = del; }

	public void AddFocusDelegate(FocusDelegate del) { m_focus += del; }

	public void RemoveFocusDelegate(FocusDelegate del) { m_focus -= del; }

	/// <summary>Takes new text from the keyboard: validated, then kept, then reported.</summary>
	public string SetInputText(string newText, ref int insertion)
	{
		string s = newText ?? string.Empty;
		if (maxLength > 0 && s.Length > maxLength)
			s = s.Substring(0, maxLength);
		if (m_validate != null)
			foreach (ValidationDelegate v in m_validate.GetInvocationList())
				s = v(this, s, ref insertion) ?? string.Empty;
		Text = s;
		m_insertion = Mathf.Clamp(insertion, 0, m_text.Length);
		insertion = m_insertion;
		ValueChanged();
		return m_text;
	}

	public void Commit() { m_commit?.Invoke(this); }

	public void LostFocus() { }

	internal void GotFocus() { m_focus?.Invoke(this); }

	protected override void Tapped() { UIManager.instance.FocusObject = this; }
}
