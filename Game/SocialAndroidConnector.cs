/*
 * Wraps static calls into a Java activity class for social sign-in, sign-out and reading the user
 * ID, and catches any Java failure so it is only logged. Connect stores one callback and sets a
 * waiting flag. The result later arrives as a string at TryConnectResponse on the persistent
 * singleton object that GetInstance creates, which reports success or failure to that callback.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class SocialAndroidConnector : MonoBehaviour {
	private const String ANDROID_CLASS_PATH = "com.gardetia.vikings.VGWActivity";
	private static bool waitingForResponse;
	private static SocialAndroidConnector instance;
	private static OnConnectionFinished requestComplete;

	private static SocialAndroidConnector GetInstance() {
		if (instance == null) {
			instance = new GameObject("AndroidSocialConnector").AddComponent<SocialAndroidConnector>();
		}
		return instance;
	}

	void Start() {
		DontDestroyOnLoad(this);
	}

	public static String GetUserID() {
		GetInstance();
		try {
			using (var pluginClass = new AndroidJavaClass(ANDROID_CLASS_PATH)) {
				return pluginClass.CallStatic<String>("GetUserID");
			}
		} catch (Exception e) {
			Debug.LogError("SOCIALTAG Android GetGoogleUserName: "+e.Message);
			// Null also stands for "no user ID yet" in TryConnectResponse and TryGetUserID.
			return null;
		}
	}

	public static void Connect(OnConnectionFinished onRequestComplete) {
		// The flag and callback are set before the Java call, so a response that arrives during it
		// is still accepted.
		waitingForResponse = true;
		requestComplete = onRequestComplete;
		GetInstance();
		try {
			using (var pluginClass = new AndroidJavaClass(ANDROID_CLASS_PATH)) {
				pluginClass.CallStatic("ConnectGoogle");
			}
		} catch (Exception e) {
			Debug.LogError("SOCIALTAG Android ConnectGoogle: "+e.Message);
			// No plugin to answer: the connection failed.
			GetInstance().TryConnectResponse("0");
		}
	}
	
	public static void Disconnect() {
		if (instance == null) {
			GetInstance();
		}
		
		try {
			using (var pluginClass = new AndroidJavaClass(ANDROID_CLASS_PATH)) {
				pluginClass.CallStatic("DisconnectGoogle");
			}
		} catch (Exception e) {
			Debug.LogError("SOCIALTAG Android DisconnectGooglePlus: "+e.Message);
		}
	}

	public void TryConnectResponse(String response) {
		// Responses with no pending Connect, including a repeated one, are dropped.
		if (!waitingForResponse)
			return;
		waitingForResponse = false;
		
		ApplicationPauseHandler.isBuyingGems = false;
		
		GetInstance();
		// "1" means signed in; "0" and any other string end the request with false.
		if (response.Equals("1")) {
			if (requestComplete != null && GetUserID() != null) {
				requestComplete(true);
				requestComplete = null;
			} else if (requestComplete != null && GetUserID() == null) {
				// Signed in but the ID is not readable yet: the coroutine checks once per frame
				// and reports true once it is.
				this.StartSecureCoroutine(TryGetUserID(requestComplete), null);
			} else if (requestComplete != null) {
				requestComplete(false);
				requestComplete = null;
			}
		} else if (response.Equals("0")) {
			if (requestComplete != null) {
				requestComplete(false);
			}
			requestComplete = null;
		} else {
			if (requestComplete != null) {
				requestComplete(false);
			}
			requestComplete = null;
		}
	}

	private IEnumerator TryGetUserID(OnConnectionFinished requestCompleteEnum) {
		while(GetUserID() == null) {
			yield return null;
		}
		
		if (requestCompleteEnum != null) {
			requestCompleteEnum(true);
		}
		
		requestCompleteEnum = null;
	}
}
