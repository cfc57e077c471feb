/*
 * Holds the Android push registration id and keeps sending it to the game server until the server
 * accepts it. RequestToken creates a hidden persistent object and asks the Java activity class to
 * start registration. ReceiveRegID stores the id with a prefix in the static tokenData, hands it
 * to Flurry and tries a first send. Update then retries every 20 seconds, but only once player
 * data, an auth token and a live connection exist. A successful reply destroys the object, which
 * stops the retries.
 */
using UnityEngine;
using System;


public class AndroidNativeNotivication : MonoBehaviour
{
	
	private const string ANDROID_CLASS_PATH = "com.gardetia.vikings.VGWActivity";
	private const float TIME_INTERVAL = 20f;
	
	private float elapsedTime = 0f;
	private static AndroidNativeNotivication instance;
	
	public static AndroidNativeNotivication GetInstance() {
		if(instance == null) {
			instance = new GameObject("PushNotificationAndroid").AddComponent<AndroidNativeNotivication>();
		} 
		return instance;
	}
	
	private static string tokenData = string.Empty;
	private void ReceiveRegID(string regID) 
	{
		if(instance != null)
		{
			GetInstance();
		}
		
		// The prefix keeps tokenData non-empty even for an empty regID, and that starts the resend
		// timer in Update.
		tokenData = "AND@" + regID;

		if (tokenData != null && tokenData != "")
		{
			Flurry.SetPushToken(tokenData);
			SendDeviceToken();	
		}

	}
	
	private static void DestroyInstance() {
		if(instance != null) {
			Destroy(instance.gameObject);
			instance = null;
		}
	}
	
	private void Start() {
		DontDestroyOnLoad(this);
	}
	
	private void Update()
	{
		if (string.IsNullOrEmpty(tokenData))
		{
			return;
		}
		// Adds up real frame times, so at 60 fps about 1200 frames reach 20 seconds before the
		// counter resets and a send is tried.
		elapsedTime += Time.deltaTime;
		if (elapsedTime >= TIME_INTERVAL)
		{
			elapsedTime = 0f;
			SendDeviceToken();
		}
	}
	
    public static void RequestToken()
	{
        // Asks only while no token is held, so a call after ReceiveRegID does nothing.
        if (tokenData == null || tokenData == string.Empty)
		{
			if (instance == null)
			{
				GetInstance();
			}
			try
			{
				using (AndroidJavaClass playerClass = new AndroidJavaClass(ANDROID_CLASS_PATH))
				{
					playerClass.CallStatic("Create");
				}
			}
			catch (Exception e) 
			{ 
				Debug.Log("PUSHTAG Android Requesting device token Exception: " + e.Message);
			}

		}
	}
	
	public static void HideAndroidNavigations()
	{	
	}
	
	public static void StopTokenRequest()
	{
		if(instance != null)
		{
			GetInstance();
		}
	}
	
	private bool IsAbleToSendTokenData()
	{
		// If any condition fails, the send is skipped without a message and Update tries again
		// after the next interval.
		return (GameManager.GetPlayerData() != null && GameManager.Instance.GetNetworkManager().GetAuthToken() != null && GameManager.Instance.internetConnectionMonitor.Available == InternetConnectionMonitor.Availability.Connected && tokenData != null);
	}
	
	private void SendDeviceToken()
	{
		if (IsAbleToSendTokenData())
		{
			GameManager.Instance.GetNetworkManager().StoreDeviceToken(GameManager.DeviceID, tokenData, new OnMobileAccountModificationRequestCompleteHandler(OnDeviceTokenRequestCompletedHander));
		}
	}

	public void OnDeviceTokenRequestCompletedHander(MobileAccountModificationRequest request)
	{
		if (request.Result == Request.ResultType.Success)
		{
			// Destroying the object here ends the periodic sends from Update.
			DestroyInstance();
		}
	}
	
	public void RequestUserDeviceID()
	{
		SaveNewDeviceID(string.Empty);
	}
	
	private void SaveNewDeviceID(string newDeviceToken)
	{
		if (instance != null)
		{
			GetInstance();
		}

		// An empty string is never stored, so RequestUserDeviceID leaves DEVID_PK as it was.
		if (newDeviceToken != string.Empty)
		{
			PlayerPrefs.SetString("DEVID_PK", newDeviceToken);
			PlayerPrefs.Save();
		}
	}
	
}
