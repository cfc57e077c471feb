/*
 * Shows a confirmation popup with a title, a body, OK and close buttons, and a tick toggle whose
 * state is kept in PlayerPrefs under "GemsConfim". Display sets the texts and wires both buttons
 * to OnClose, then adds the caller's delegates. OnClose logs the toggle state through the network
 * manager, closes the popup with or without fading, and restores the black background if other
 * panels are still on screen.
 */
using UnityEngine;
using System.Collections.Generic;

public class NewConfirmationPopupBehaviour : GenericPopupBehaviour
{
	public UIButton OKButton;
	public UIButton ConfirmationButton;
	public GameObject Tick;
	public SpriteText Title;
	public SpriteText Body;

	private bool confirm;

	private bool closeWithoutFadeing;


	public void Display(string title, string body, EZValueChangedDelegate okDelegate, EZValueChangedDelegate cancelDelegate, bool closeWithoutFadeing, Dictionary<string, string> tags = null)
	{
		this.closeWithoutFadeing = closeWithoutFadeing;

		CloseButton.GetComponent<UIButton>().scriptWithMethodToInvoke = null;

		// A stored 0, or no stored value, makes confirm true and hides the tick. Any other stored
		// value shows the tick.
		confirm = PlayerPrefs.GetInt("GemsConfim", 0) == 0;
		Tick.SetActive(!confirm);

		Title.SetText(title, tags, false);
		Body.SetText(body, tags, false);

		// OnClose is set first on each button, and the caller's delegates are added on top of it
		// on the lines below.
		OKButton.SetValueChangedDelegate(OnClose);
		CloseButton.GetComponent<UIButton>().SetValueChangedDelegate(OnClose);

		OKButton.AddValueChangedDelegate(okDelegate);
		CloseButton.GetComponent<UIButton>().AddValueChangedDelegate(cancelDelegate);

		ConfirmationButton.SetValueChangedDelegate(OnDontShowAgainButton);

		Display();
	}

	public void OnDontShowAgainButton(IUIObject obj)
	{
		confirm = !confirm;
		// Stores the inverse of confirm (0 when on, 1 when off) so that the read in Display gets
		// the same state back.
		PlayerPrefs.SetInt("GemsConfim", confirm ? 0 : 1);
		Tick.SetActive(!confirm);
	}

	public void OnClose(IUIObject button)
	{
		GameManager.Instance.GetNetworkManager().SendConfirmationBoxLogRequest(confirm);

		if(closeWithoutFadeing)
		{
			CloseWithoutFading();
		}
		else
		{
			Close();
		}

		// Closing may clear the shared backdrop, so it is faded back in while other panels remain.
		if(!GameManager.Instance.notificationManager.IsScreenEmpty())
		{
			MapManager.FadeBlackBackground(-1, 0.6f, 0.2f, -1.7f, -1, 1, true);
		}
	}
}
