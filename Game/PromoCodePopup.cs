/*
 * A promo code popup. CheckPromoCodeButtonEnabled is true only for a player whose creation time
 * falls inside the window set in Start and who has no redemption key stored on this device. On
 * entry the text is lowercased and compared with the fixed code. A match sends the redemption,
 * stores the key, shows a processing message and closes the popup. A mismatch shows an error
 * notification. Start must run before the checks. Until then both bounds hold the default
 * DateTime, so the window test is always false.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

using SOLNOZO.Network;
using SOLNOZO.Model;

public class PromoCodePopup : GenericPopupBehaviour
{	
	private const string code = "paco1";
	
	[SerializeField] private UIButton m_okButton;
	[SerializeField] private UITextField m_textField;

	DateTime startTime;
	DateTime endTime;
	
	public PromoCodePopup()
	{
	}
	
	public void Start()
	{
		startTime = new DateTime(2015, 3, 3);
		endTime = new DateTime(2015, 3, 6);

		m_okButton.scriptWithMethodToInvoke = this;
	}

	private bool CheckPromoCodeUsed()
	{
		// The key joins the code with the player id, so each player on the device is tracked on
		// their own.
		return PlayerPrefs.HasKey("PromoCode_" + code + GameManager.Instance.PlayerData.id);
	}

	public bool CheckPromoCodeButtonEnabled()
	{
		return CheckCodeButtonEnable() && !CheckPromoCodeUsed();

	}

	private bool CheckCodeButtonEnable()
	{
		Player player = GameManager.Instance.PlayerData;
		// The window is half-open: it includes the start and excludes the end.
		if(player.creationDateTime >= startTime && player.creationDateTime < endTime)
		{
			return true;
		}
		return false;
	}


	public new void Display()
	{
		m_textField.Text = string.Empty;
		base.Display();
		// Fits the List2 camera to the text field after a short delay, once the popup is
		// displayed.
		MonoBehaviorExt.StartSecureCoroutine(this, AdjustCameras());
	}
	
	private IEnumerator AdjustCameras()
	{
		yield return new WaitForSeconds(0.6f);		
		// The target rectangle is the field's position plus its offset, with width and height
		// scaled by the field's world scale.
		Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List2), m_textField.transform.position + m_textField.offset,
		                                     new Vector3(m_textField.width * m_textField.transform.lossyScale.x,
		            m_textField.height * m_textField.transform.lossyScale.y, 0));
	}

	public void CheckPromoCode()
	{
		// Lowercasing the input makes the match ignore case, since the stored code is all
		// lowercase.
		if(m_textField.text.ToLower() == code)
		{
			RedeemCode();
		}
		else
		{			
			GameObject.Find("Notification").GetComponent<NotificationPanel>().AddText("{notification_WrongCode}",NotificationPanel.NotificationType.Error,false, null);
		}
	}

	private void RedeemCode()
	{
		GameManager.Instance.GetNetworkManager().RedeemSpecialCode(code);
		// Saving the key right after the request makes CheckPromoCodeUsed true from now on for
		// this player on this device.
		PlayerPrefs.SetString("PromoCode_" + code + GameManager.Instance.PlayerData.id, code);
		PlayerPrefs.Save();
		// Running Start again only reassigns the same window bounds and the button's target
		// script.
		Start();

		DetailsPopupBehaviour.DisplayDetails("{PROCESSING_PROMO_CODE}$nl{GEMS_WILL_COME_SHORTLY}", true, 45, 1.1f, 1.1f,"{PromoCode}");
		CloseWithoutFading();
	}
}
