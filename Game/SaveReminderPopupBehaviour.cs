/*
 * Queues a reminder popup for players who are past the tutorial and have linked neither a game
 * account nor Facebook, and lets them connect or disconnect either one from it. Start queues the
 * reminder at most once while the static flag stays set. CheckForVillageSave queues it whenever
 * the same check passes. Each login hides the panel behind a connecting fade and brings it back in
 * the callback, whether or not the login succeeded.
 */
using UnityEngine;

public class SaveReminderPopupBehaviour : GenericPopupBehaviour
{
	private static bool hasBeenDisplayed;

	public UIButton FBConnectButton;
	public UIButton GAConnectButton;
	public UIButton SettingsButton;
	public PackedSprite FBDisabled;

	public PackedSprite GADisabled;

	public SpriteText FBConnectionStatus;

	public SpriteText GAConnectionStatus;

	public PackedSprite GAicon;

	public void Start()
	{
		// Lets the methods named in each button's settings be invoked on this component.
		FBConnectButton.scriptWithMethodToInvoke = this;
		GAConnectButton.scriptWithMethodToInvoke = this;
		SettingsButton.scriptWithMethodToInvoke = this;

		SettingsButton.AddValueChangedDelegate(OnSettingsButton);

		if (ShouldPlayerGetAReminder() && !hasBeenDisplayed)
		{
			GameManager.Instance.notificationManager.RegisterInQueue(new OnSceenIsEmpty(Display));
			hasBeenDisplayed = true;
		}

		base.Start();
	}

	private void UpdateGameAccountButton(bool active)
	{
		GADisabled.gameObject.SetActive(!active);

		if (active)
			GAConnectionStatus.Text = "{connected}";
		else
			GAConnectionStatus.Text = "{disconnected}";
	}

	private void UpdateFacebookButton(bool active)
	{
		FBDisabled.gameObject.SetActive(!active);

		if (active)
			FBConnectionStatus.Text = "{connected}";
		else
			FBConnectionStatus.Text = "{disconnected}";
	}

	public void CheckForVillageSave()
	{
		if (ShouldPlayerGetAReminder())
		{
			GameManager.Instance.notificationManager.RegisterInQueue(new OnSceenIsEmpty(Display));
		}
	}

	private static bool ShouldPlayerGetAReminder()
	{
		// Short-circuit order checks player data for null before IsInTutorial is called on it.
		return !GameManager.Instance.SocialPlatformsManager.IsGALinked()
					&& !GameManager.Instance.SocialPlatformsManager.IsFBLinked()
					&& GameManager.GetPlayerData() != null
					&& !GameManager.GetPlayerData().IsInTutorial();
	}

	public void ConnectToFB()
	{
		if (GameManager.Instance.SocialPlatformsManager.IsFBSet())
		{
			GameManager.Instance.SocialPlatformsManager.IGFacebookLogoff();
			UpdateFacebookButton(false);
		}
		else
		{
			// The force-login key is saved as 1 before the login starts and reset to 0 in the
			// callback, whatever the result.
			PlayerPrefs.SetInt(SocialPlatformsManager.FB_FORCE_LOGIN_KEY, 1);
			PlayerPrefs.Save();

			panel.Dismiss();
			MapManager.FadeBlackBackground(0f, 0.6f, 0.2f, -1f, -1f, 1, true, "Connecting, please wait...");
			GameManager.Instance.SocialPlatformsManager.IGFacebookLogin((success) =>
				{
					PlayerPrefs.SetInt(SocialPlatformsManager.FB_FORCE_LOGIN_KEY, 0);
					PlayerPrefs.Save();

					// Only a successful login refreshes the button, from whether the player is now
					// logged in. The fade-out and BringIn run either way.
					if (success)
					{
						UpdateFacebookButton(GameManager.Instance.SocialPlatformsManager.IsFBLogged());
					}

					MapManager.FadeBlackBackground(0f, 0.6f, 0.2f, -1.7f, -1f, 1, true, string.Empty);
					panel.BringIn();
				});
		}
	}

	public void ConnectToGA()
	{
		if (GameManager.Instance.SocialPlatformsManager.IsGASet())
		{
			GameManager.Instance.SocialPlatformsManager.IGGameAccountLogoff();
			UpdateGameAccountButton(false);
		}
		else
		{
			panel.Dismiss();
			MapManager.FadeBlackBackground(0f, 0.6f, 0.2f, -1f, -1f, 1, true, "Connecting, please wait...");
			GameManager.Instance.SocialPlatformsManager.IGGameAccountLogin((success) =>
				{
					if (success)
					{
						UpdateGameAccountButton(GameManager.Instance.SocialPlatformsManager.IsGALogged());
					}

					MapManager.FadeBlackBackground(0f, 0.6f, 0.2f, -1.7f, -1f, 1, true, string.Empty);
					panel.BringIn();
				});
		}
	}

	public void Display()
	{
		base.Display();
		// The icon frame follows the device platform value.
		GAicon.SetFrame(0, (int)SocialPlatformPopupBehaviour.DevicePlatform);
	}

	public void OnSettingsButton(IUIObject obj)
	{
		Close();

		// Forwards the click to the settings panel, found by name, once this popup is closed.
		GameObject panelGo = GameObject.Find("SettingsPanel");
		panelGo.GetComponent<SettingsPanel>().OnSettingsButton(obj);
	}
}
