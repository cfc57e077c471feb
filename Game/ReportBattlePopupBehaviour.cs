/*
 * Runs a battle-report form: Display first asks the network manager whether a report may be sent,
 * and only a successful check that allows it leads to Show, which resets both text fields, hooks
 * their focus, validation and send delegates, and opens the popup. Each frame Update enables the
 * send button, in its normal colour, only while the title has at least 10 characters, the
 * description at least 20, and no report is pending. The reportSent flag also disables the close
 * button. Sending sets that flag before the request goes out, and the completion handler then
 * either closes the popup or clears the flag so the player can retry.
 */
using UnityEngine;
using System.Collections.Generic;
using SOLNOZO.Model;

public class ReportBattlePopupBehaviour : GenericPopupBehaviour
{
	public UIButton SendButton;
	public UITextField titleTextField;
	public UITextField descriptionTextField;
	public bool reportSent = false;
	
	private bool titleOk = false;
	private bool descOk = false;
	
	private Color m_buttonColorNormal = new Color(0.875f, 0.714f, 0.549f);
	private Color m_buttonColorInactive = new Color(0.547f, 0.446f, 0.343f);
	
    public void Awake() {
		// Set before base.Awake runs, so the base setup sees the value.
		desactivateOnClose = false;
        base.Awake();
    }
	
	public void Start() {
		descriptionTextField.spriteText.maxWidth = 560f;
		titleTextField.spriteText.maxWidth = 560f;
		
		descriptionTextField.hideInput = true;
		descriptionTextField.showCaretOnMobile = true;
		descriptionTextField.multiline = false;
		titleTextField.hideInput = true;
		titleTextField.showCaretOnMobile = true;
		titleTextField.multiline = false;
		
		base.Start();
	}
	
	public void Display()
	{
		if (reportSent)
		{
			ImportantGameObjectHolder.notificationPanel.AddText("{notification_reportalreadysent}", NotificationPanel.NotificationType.Error);
			return;
		}
		GameManager.Instance.GetNetworkManager().CheckBattleReportRequest(OnBattleReportCheckRequestCompleteHandler);
	}
	
	private void Show()
	{
		titleTextField.Text = "{title}";
		descriptionTextField.Text = "{description}";
		
		titleTextField.SetFocusDelegate(OnFocus);
		descriptionTextField.SetFocusDelegate(OnFocus);
		
		descriptionTextField.spriteText.maxWidth = 560f;
		titleTextField.spriteText.maxWidth = 560f;
		
		this.SendButton.SetValueChangedDelegate(OnButtonSend);
		
		descriptionTextField.SetValidationDelegate(OnTextChanged);
		titleTextField.SetValidationDelegate(OnTextChanged);
		
		this.SendButton.SetColor(m_buttonColorInactive);
		
		base.Display();
	}
	
	/// <summary>
	/// Clears the placeholder on the first focus and then unhooks itself, so focusing the field
	/// again keeps what the player typed; Show hooks it again each time the popup opens.
	/// </summary>
	private void OnFocus(UITextField field)
	{
		field.Text = "";
		field.RemoveFocusDelegate(OnFocus);
	}
	
	public void Update() {
		this.titleOk = titleTextField.Text.Length >= 10;
		this.descOk = descriptionTextField.Text.Length >= 20;
		
		if (titleOk && descOk && !reportSent)
		{
			if (SendButton.Color != m_buttonColorNormal)
				SendButton.SetColor(m_buttonColorNormal);
		}
		else
		{
			if (SendButton.Color != m_buttonColorInactive)
				SendButton.SetColor(m_buttonColorInactive);
		}
		SendButton.controlIsEnabled = titleOk && descOk && !reportSent;
		CloseButton.GetComponent<UIButton>().controlIsEnabled = !reportSent;
		
		base.Update();
	}
	
	public void OnButtonSend(IUIObject button)
	{
		// Set before the request, so Update disables the button at once and a second press cannot
		// send a duplicate while the reply is pending.
		reportSent = true;
		GameManager.Instance.GetNetworkManager().SendBattleReportRequest(titleTextField.spriteText.Text, descriptionTextField.spriteText.Text, OnBattleReportRequestCompleteHandler);
	}
	
	public void OnBattleReportRequestCompleteHandler(BattleReportRequest req)
	{
		if (req.Result == Request.ResultType.Success)
		{
			ImportantGameObjectHolder.notificationPanel.AddText("{notification_reportsent}", NotificationPanel.NotificationType.Information);
			Close();
		}
		else
		{
			string errorText;
			if (req.errorOutput == 2)
				errorText = "{notification_requestcooldownexceeded}";
			else if (req.errorOutput == 1)
				errorText = "{notification_requestexpired}";
			else
				errorText = "{notification_reporterror}";
			
			ImportantGameObjectHolder.notificationPanel.AddText(errorText, NotificationPanel.NotificationType.Error);
			
			// On cooldown (2) or expiry (1) the popup closes with reportSent left true; on any
			// other failure the flag is cleared so the player can send again.
			if (req.errorOutput == 2 || req.errorOutput == 1)
				Close();
			else
				reportSent = false;
		}
	}
	
	public void OnBattleReportCheckRequestCompleteHandler(BattleReportRequest req)
	{
		if (req.Result == Request.ResultType.Success && req.canSendReport)
		{
			Show();
		}
		else
		{
			// A successful check that refuses sending marks the report as sent, so the next
			// Display shows the already-sent notice without another request.
			if (req.Result == Request.ResultType.Success)
				reportSent = true;
			ImportantGameObjectHolder.notificationPanel.AddText(req.Result == Request.ResultType.Success ? "{notification_requestcooldownexceeded}" : "{notification_reporterror}", NotificationPanel.NotificationType.Error);
		}
	}
	
	/// <summary>
	/// Removes every character that is not in the allowed set, stepping i back after each removal
	/// so the character shifted into slot i is also checked; for example "ab#c" becomes "abc". The
	/// caret position is left as it is.
	/// </summary>
	private string OnTextChanged(UITextField field, string text, ref int insertionPoint) {
		string checkText = "qwertyuiopasdfghjklzxcvbnmQWERTYUIOPASDFGHJKLZXCVBNM1234567890 ,./?;:'[]{}-_+|()!@";
		
		for (int i = 0; i < text.Length; i++) {
			if (checkText.LastIndexOf(text[i]) == -1) {
				text = text.Remove(i, 1);
				i--;
			}
		}
			
		return text;
	}
}
