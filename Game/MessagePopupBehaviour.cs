using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Behaviour attached to the message panel popup. Shows message panel with title, message text and button.
/// Title, message text and button information is passed into the behaviour by using the DisplayMessage method.
/// </summary>
public class MessagePopupBehaviour : GenericPopupBehaviour
{	
	public SpriteText title;
	public SpriteText bodyText;
	public UIButton OkButton;
	public UIButton buyButton;
	public BoxCollider blocker;
	private bool fadeOutBackgroundOnClose = true;
	private bool fadeOutBackgroundOnDismiss;
	private EZValueChangedDelegate clickDelegate = null;
	private EZValueChangedDelegate cancelDelegate = null;
	
	// Awake function from Unity's MonoBehaviour
	private void Awake()
	{		
		desactivateOnClose = false;
		base.Awake();
	}
	/// <summary>
	/// Displays the message. We have four things to do here:
	/// 1. Show the popup message panel.
	/// 2. Show the message title string that is passed to this function.
	/// 3. Show the message body string that is passed to this function.
	/// 4. Show the message button string that is passed to this fucntion.
	/// </summary>
	/// <param name='title'>
	/// Title of the popup.
	/// </param>
	/// <param name='body'>
	/// Body of the message displayed in the popup.
	/// </param>
	/// <param name='button'>
	/// Text of the ok button.
	/// </param>
	private void Display(string title, string body, string button, EZValueChangedDelegate clickDelegate, EZValueChangedDelegate cancelDelegate, bool displayBuyButton, Dictionary<string, string> tags = null)
	{
		//Show the popup message panel
		Display();
		
		//Show the message title string
		this.title.SetText(title, tags, false);
		
		//Show the message body string
		this.bodyText.Text = body;
		this.bodyText.SetText (body, tags, false);
		
		//Show the message button
		OkButton.Text = button;
			
		this.clickDelegate = clickDelegate;
		this.cancelDelegate = cancelDelegate;
		
		if(displayBuyButton)
		{
			buyButton.gameObject.SetActive(true);
			OkButton.gameObject.SetActive(false);
			buyButton.SetValueChangedDelegate(clickDelegate == null ? OnCloseClick : (EZValueChangedDelegate)OnAccept);
		}
		else
		{
			OkButton.gameObject.SetActive(true);
			buyButton.gameObject.SetActive(false);
			OkButton.SetValueChangedDelegate(clickDelegate == null ? OnCloseClick : (EZValueChangedDelegate)OnAccept);
		}
		// Set the close button to call OnCancel.
		CloseButton.GetComponent<UIButton>().SetValueChangedDelegate(OnCancel);
	}

	private void OnAccept (IUIObject obj)
	{
		if (clickDelegate != null) {
			blocker.gameObject.SetActive(false);
			clickDelegate(obj);
		} else {
			OnCloseClick(obj);
		}
	}

	private void OnCancel (IUIObject obj)
	{
		if (cancelDelegate != null) {
			blocker.gameObject.SetActive(false);
			cancelDelegate(obj);
		} else {
			OnCloseClick(obj);
		}
	}

	public void Close()
	{
		if(isVisible)
		{
			blocker.gameObject.SetActive(false);
			if (fadeOutBackgroundOnClose) {
				base.Close();
			}
			else {
				CloseWithoutFading();
			}
		}
		AdaptToLayer(LayerMask.NameToLayer("GUI"), this);
	}
	
	public void CloseWithoutFading()
	{
		if(isVisible)
		{
			blocker.gameObject.SetActive(false);
			base.CloseWithoutFading();
		}
	}
	
	private void OnCloseClick(IUIObject obj)
	{
		blocker.gameObject.SetActive(false);
		Close();
	}
	
	private void OnDismissClick(IUIObject obj)
	{
		blocker.gameObject.SetActive(false);
		if (fadeOutBackgroundOnDismiss)
		{
			Close();
		}
		else
		{
			panel.Dismiss();
			GameManager.Instance.notificationManager.SetPanelOffScreen(gameObject);
		}
	}
	
	public static void DisplayMessageAndDismiss(string title, string body, string button)
	{
		DisplayMessageAndDismiss(title, body, button, 8, (Dictionary<string, string>)null);
	}
	
	public static void DisplayMessageAndDismiss(string title, string body, string button, int layer, bool fadeOutBackgroundOnDismiss, bool fadeOutBackgroundOnClose, Dictionary<string, string> tags = null)
	{
		MessagePopupBehaviour messagePanel = GetPopup();
		if (messagePanel == null)
		{
			return;
		}
		
		messagePanel.fadeOutBackgroundOnDismiss = fadeOutBackgroundOnDismiss;
		messagePanel.fadeOutBackgroundOnClose = fadeOutBackgroundOnClose;
		messagePanel.blocker.gameObject.SetActive(true);
		AdaptToLayer(layer, messagePanel);
			
		messagePanel.Display(title, body, button, messagePanel.OnDismissClick, null, false, tags);
	}
	public static void DisplayMessageAndDismiss(string title, string body, string button, int layer, Dictionary<string, string> tags = null)
	{
		DisplayMessageAndDismiss(title, body, button, layer, false, true, tags);
	}
	
	/// <summary>
	/// Displays the message on screen with a delegate that is invoked
	/// when the ok button of the popup is pressed.
	/// 
	/// Title, body and button must not be null; pass string.Empty for empty texts.
	/// 
	/// Example:
	/// MessagePopupBehaviour.DisplayMessage("title", "body", "button", delegate(IUIObject obj) { /* do something */ } );
	/// 
	/// When clickDelegate is null, the ok button just closes the popup.
	/// </summary>
	/// <param name="title">
	/// Title of the popup
	/// </param>
	/// <param name="body">
	/// Body of the message displayed in the popup
	/// </param>
	/// <param name="button">
	/// Button text on the popup to show how to react to the popup
	/// </param>
	/// <param name="clickDelegate">
	/// Callback function to do something when ok button is pressed
	/// </param>
	public static void DisplayMessage(string title, string body, string button, EZValueChangedDelegate clickDelegate = null)
	{
		DisplayMessage(title, body, button, clickDelegate, 8, true);
	}

	public static void DisplayMessage(string title, string body, string button, EZValueChangedDelegate clickDelegate, int layer)
	{
		DisplayMessage(title, body, button, clickDelegate, layer, true);
	}

	public static void DisplayMessage(string title, string body, string button, EZValueChangedDelegate clickDelegate, bool fadeOutBackgroundOnClose)
	{
		DisplayMessage(title, body, button, clickDelegate, 8, fadeOutBackgroundOnClose);
	}

	public static void DisplayMessage(string title, string body, string button, EZValueChangedDelegate clickDelegate, int layer, bool fadeOutBackgroundOnClose)
	{
		GameObject popup = GetPopup("Message Panel");


		if(title == null || body == null || button == null)
		{
			return;
		}

		// Display the message popup.
		if(popup != null)
		{
			MessagePopupBehaviour messagePanel = popup.GetComponent<MessagePopupBehaviour>();

			if(messagePanel != null)
			{
				messagePanel.fadeOutBackgroundOnDismiss = false;
				messagePanel.fadeOutBackgroundOnClose = fadeOutBackgroundOnClose;
				messagePanel.blocker.gameObject.SetActive(true);
				messagePanel.Display(title, body, button, clickDelegate, null, false);
				AdaptToLayer(layer, messagePanel);
			}
		}
	}

	public static void DisplayMessage(string title, string body, string button, EZValueChangedDelegate clickDelegate, EZValueChangedDelegate closeDelegate, Dictionary<string, string> tags = null)
	{
		DisplayMessage(title, body, button, clickDelegate, closeDelegate, false, tags, true);
	}

	public static void DisplayMessage(string title, string body, string button, EZValueChangedDelegate clickDelegate, EZValueChangedDelegate closeDelegate, int layer)
	{
		DisplayMessage(title, body, button, clickDelegate, closeDelegate, false, layer);
	}
	
	public static void DisplayMessage(string title, string body, string button, EZValueChangedDelegate clickDelegate, EZValueChangedDelegate closeDelegate, bool buyButton, Dictionary<string, string> tags = null, bool fadeOutBackgroundOnClose = true)
	{
		MessagePopupBehaviour messagePanel = GetPopup();
		if (messagePanel == null)
		{
			return;
		}
		
		messagePanel.fadeOutBackgroundOnDismiss = false;
		messagePanel.fadeOutBackgroundOnClose = fadeOutBackgroundOnClose;
		messagePanel.blocker.gameObject.SetActive(true);
		messagePanel.Display(title, body, button, clickDelegate, closeDelegate, buyButton, tags);	

		AdaptToLayer(8, messagePanel);
	}

	public static void DisplayMessage(string title, string body, string button, EZValueChangedDelegate clickDelegate, EZValueChangedDelegate closeDelegate, bool buyButton, int layer)
	{
		MessagePopupBehaviour messagePanel = GetPopup();
		if (messagePanel == null)
		{
			return;
		}
		
		messagePanel.fadeOutBackgroundOnDismiss = false;
		messagePanel.fadeOutBackgroundOnClose = true;
		messagePanel.blocker.gameObject.SetActive(true);
		messagePanel.Display(title, body, button, clickDelegate, closeDelegate, buyButton, null);	

		AdaptToLayer(layer, messagePanel);
	}
	
	public static void DisplayMessageWithoutFading(string title, string body, string button)
	{
		DisplayMessageAndDismiss(title, body, button, LayerMask.NameToLayer("GUI"), false, false);
	}
	
	private static void AdaptToLayer(int layer, MessagePopupBehaviour messagePanel)
	{
		if(layer > 0)
		{
			messagePanel.gameObject.layer = layer;
			messagePanel.OkButton.spriteText.gameObject.layer = layer;
			for(int i = 0; i < messagePanel.transform.childCount; ++i)
			{
				messagePanel.transform.GetChild(i).gameObject.layer = layer;
			}
		}
	}

	public static void Dismiss()
	{
		MessagePopupBehaviour messagePanel = GetPopup();
		if (messagePanel == null)
		{
			return;
		}
		
		if(messagePanel.isVisible)
		{
			messagePanel.Close();
		}
	}

	public static void DismissWithoutFading()
	{
		MessagePopupBehaviour messagePanel = GetPopup();
		if (messagePanel == null)
		{
			return;
		}
		
		if(messagePanel.isVisible)
		{
			messagePanel.CloseWithoutFading();
		}
	}
	
	private static MessagePopupBehaviour GetPopup()
	{
		GameObject popup = GetPopup ("Message Panel");
		MessagePopupBehaviour behaviour = null;
		if(popup != null)
		{
			behaviour = popup.GetComponent<MessagePopupBehaviour>();
		}
		return behaviour;
	}
}
