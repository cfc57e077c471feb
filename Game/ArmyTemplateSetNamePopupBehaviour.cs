using System;
using UnityEngine;

public class ArmyTemplateSetNamePopupBehaviour : MonoBehaviour
{
	// Token: 0x17000237 RID: 567
	// (get) Token: 0x06000669 RID: 1641 RVA: 0x0001ED3E File Offset: 0x0001D13E
	public string Text
	{
		get
		{
			return this.m_textField.Text;
		}
	}

	// Token: 0x0600066A RID: 1642 RVA: 0x0001ED4C File Offset: 0x0001D14C
	public void Display(string name)
	{
		this.isVisible = true;
		this.m_okButton.SetValueChangedDelegate(new EZValueChangedDelegate(this.OnButtonOk));
		this.m_okButton.controlIsEnabled = true;
		this.m_textField.SetValidationDelegate(new UITextField.ValidationDelegate(this.OnTextChanged));
		this.m_textField.Text = name;
		this.previousName = name;
		this.m_textField.SetCommitDelegate(new EZKeyboardCommitDelegate(this.ConfirmName));
		
		this.m_textField.hideInput = true;
		this.m_textField.showCaretOnMobile = true;
		base.GetComponent<UIPanel>().BringIn();
		
		Device.AdjustListCameraToDestinationOnlyWidth(Device.GetCamera(Device.Cameras.List2), this.m_textField);
	}
	
	// Token: 0x0600066C RID: 1644 RVA: 0x0001EE1F File Offset: 0x0001D21F
	public void OnButtonOk(IUIObject button)
	{
		this.ConfirmName(this.m_textField);
	}

	// Token: 0x0600066D RID: 1645 RVA: 0x0001EE2D File Offset: 0x0001D22D
	public void ConfirmName(IKeyFocusable control)
	{
		if (this.m_textField.Text.Length <= 24)
		{
			this.m_okButton.controlIsEnabled = false;
			this.m_parent.CloseSaveSetNameWindow();
		}
	}

	// Token: 0x0600066E RID: 1646 RVA: 0x0001EE58 File Offset: 0x0001D258
	public void FixedUpdate()
	{
		if (UIManager.instance.FocusObject != null && this.isVisible)
		{
			base.transform.position = new Vector3(base.transform.position.x, 136f, base.transform.position.z);
		}
		else if (this.isVisible)
		{
			base.transform.position = new Vector3(base.transform.position.x, 9.702271f, base.transform.position.z);
			
			AndroidNativeNotivication.HideAndroidNavigations();
		}
		
		if (!Device.IsMobile() && Input.anyKeyDown && UIManager.instance.FocusObject != this.m_textField)
		{
			UIManager.instance.FocusObject = this.m_textField;
		}
	}

	// Token: 0x0600066F RID: 1647 RVA: 0x0001EF38 File Offset: 0x0001D338
	private string OnTextChanged(UITextField field, string text, ref int insertionPoint)
	{
		// Valid characters
		string goodChars = "qwertyuiopasdfghjklzxcvbnmQWERTYUIOPASDFGHJKLZXCVBNM1234567890 $";

		// Loop
		for (int i = 0; i < text.Length; i++)
		{
			// If invalid
			if (goodChars.LastIndexOf(text[i]) == -1)
			{
				text = text.Remove(i, 1);
				i--;
			}
		}
		
		// If too big
		if (field.maxLength > 0 && text.Length > field.maxLength)
			text = text.Substring(0, field.maxLength);
		
		// Insertion point
		insertionPoint = text.Length;
		
		// Set text
		UIManager.instance.SetKeyboardText(text);
		
		// Return text
		return text;
	}
	
	// Token: 0x06000670 RID: 1648 RVA: 0x0001EFE5 File Offset: 0x0001D3E5
	public void Close()
	{
		// Is not visible
		this.isVisible = false;
		
		// Dismiss
		base.GetComponent<UIPanel>().Dismiss();
	}

	// Token: 0x04000451 RID: 1105
	[SerializeField]
	protected UIButton m_okButton;

	// Token: 0x04000452 RID: 1106
	[SerializeField]
	protected UITextField m_textField;

	// Token: 0x04000453 RID: 1107
	[SerializeField]
	protected TemplatesTrainingPage m_parent;
	
	// Token: 0x04000454 RID: 1108
	private bool isVisible;

	// Token: 0x04000455 RID: 1109
	private string previousName;
}
