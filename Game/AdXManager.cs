/*
 * Reports the app open to AdX tracking and forwards the install referral to the game server as a
 * campaign. Initialize must run first. Update is then polled, and every 600 counted calls it
 * checks for a referral or tries to send the prepared one. The two flags step from checking to
 * sending to done, and failures set them back so the step is retried. A PlayerPrefs key records a
 * successful send, so later launches skip the check.
 */
using SOLNOZO;
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class AdXManager
{
	/// <summary>
	/// Counts Update calls only while a check or a send is pending; reset to 0 when it reaches 600.
	/// </summary>
	private static int adxTrackingCounter = 0;
	
	private static bool isInitialized = false;
	
	private static bool shouldCheckForReferral = false;
	
	private static bool shouldSendReferral = false;
		
	private static string referralToSend = null;
	
	private const string ADX_TRACKING_REFERRAL_KEY = "ADXTR_KEY";
	
	private const string ADX_CAMPAIGN_NAME = "ad-x";
	
	/// <summary>
	/// If Update runs once per frame at 60 frames per second, 600 calls is about ten seconds
	/// between attempts.
	/// </summary>
	private const int ADX_TRACKING_UPDATE_COUNT = 600;
			
	private const char PARAM_SEPARATOR_SIGN = '&';
	
	private const char PARAM_EQUAL_SIGN = '=';
		
	private const char PARAM_START_SIGN = '?'; 
		
	/// <summary>
	/// Only these keys survive parsing, and they are written in this order.
	/// </summary>
	private static string[] requiredParametersToSend = new string[] {"ch", "src", "crt", "cmp", "afp"};
		
	public static void Initialize()
	{
		if(!isInitialized)
		{
		
			// The key is written only after the server accepts the referral, so its presence means
			// there is nothing left to check.
			shouldCheckForReferral = !PlayerPrefs.HasKey(ADX_TRACKING_REFERRAL_KEY);
			
			AdXTracking.reportAppOpen(GameSettings.AdXClientID, GameSettings.AdXAppId);
			
			isInitialized = true;
		}
	}
	
	public static void Update()
	{
		if(isInitialized && (shouldCheckForReferral || shouldSendReferral))
		{
			adxTrackingCounter++;
		}
		
		if(adxTrackingCounter >= ADX_TRACKING_UPDATE_COUNT)
		{
			
			adxTrackingCounter = 0;
			
			if(shouldCheckForReferral)
			{
				CheckForReferral();
			}
			
			if(shouldSendReferral)
			{
				SendReferralToServer();
			}
		}
	}
	
	public static void LogEvent(string name, string value, string currency)
	{
		if(isInitialized)
		{
			Debug.Log("Log AdX Event: "+name + " price=" + value + " currency=" + currency);
			AdXTracking.SendAdXEvent(GameSettings.AdXClientID, name, value, currency);
		}
	}
	
	/// <summary>
	/// An empty referral from the tracker leaves both flags as they are, so checking continues next
	/// interval. A referral that prepares to nothing also keeps checking. Exceptions are logged
	/// without changing the flags.
	/// </summary>
	private static void CheckForReferral()
	{
		try
		{
			string referral = AdXTracking.Referall ();
			
			if(string.IsNullOrEmpty(referral))
			{
				Debug.Log("AdX referral missing");
			}
			else
			{
				
				Debug.Log("AdX referral received: " + referral);
				
				string referralToSendTmp = PrepareReferralToSend(referral);
				
				if(string.IsNullOrEmpty(referralToSendTmp))
				{
					shouldCheckForReferral = true;
					shouldSendReferral = false;
					
				}
				else
				{
					referralToSend = string.Copy(referralToSendTmp);
					
					shouldCheckForReferral = false;
					shouldSendReferral = true;
				}
			}
		}
		catch(Exception ex)
		{
			EventsManager.Instance.LogAdXTrackingError(ex.Message);
		}
	}
	
	private static void SendReferralToServer()
	{
		// Cleared first so no retry happens unless a branch below sets it again; a missing
		// prepared referral returns to checking.
		shouldSendReferral = false;
		try
		{
		
			if(string.IsNullOrEmpty(referralToSend))
			{
				shouldCheckForReferral = true;
			}
			else
			{			
				shouldCheckForReferral = false;
				
				/*Retrying to send campaign source when user is logged-in after every relaunch.
				Only if campaign source is not already set.*/														
				if(IsAbleToSendReferral())
				{					       
					// The outcome is handled in OnSetReferralCompleteHandler, which stores the
					// referral or sets the retry flag.
					GameManager.Instance.GetNetworkManager().SetCampaign(ADX_CAMPAIGN_NAME, referralToSend, OnSetReferralCompleteHandler);
				}
				else
				{
					// Not logged in or offline yet, so the send is retried on a later interval.
					shouldSendReferral = true;
				}
			}
		}
		catch(Exception ex)
		{
			EventsManager.Instance.LogAdXTrackingError(ex.Message);
			shouldSendReferral = true;
		}
	}
	
	private static bool IsAbleToSendReferral()
	{
		// Needs player data, an auth token, a connected network and a non-empty prepared referral.
		return GameManager.GetPlayerData() != null && 
			   GameManager.Instance.GetNetworkManager().GetAuthToken() != null && 
						   GameManager.Instance.internetConnectionMonitor.Available == InternetConnectionMonitor.Availability.Connected &&
						   !string.IsNullOrEmpty(referralToSend);
	}
	
	/// <summary>
	/// A referral with no usable key=value pairs is sent as it is; otherwise it is reduced to the
	/// required keys. Example: "ch=a&amp;x=1&amp;src=b" gives "ch=a&amp;src=b", while "x=1" gives
	/// an empty string, which keeps checking active.
	/// </summary>
	private static string PrepareReferralToSend(string referral)
	{
		if(string.IsNullOrEmpty(referral))
		{
			return null;
		}
		
		Dictionary<string, string> parameters = ParseRawReferralString(referral);
		
		string referralToSendTmp = null;
		
		if(parameters.Count == 0)
		{
			referralToSendTmp = referral;
		}
		else if(parameters.Count > 0)
		{
			referralToSendTmp = MergeReferralParamsToSend(parameters);
		}
		
		return referralToSendTmp;
	}
	
	private static string MergeReferralParamsToSend(Dictionary<string, string> parameters)
	{
		StringBuilder output = new StringBuilder();
		
		for(int i = 0; i < requiredParametersToSend.Length; i++)
		{
			string paramName = requiredParametersToSend[i];
			string paramValue = string.Empty;
			
			bool hasParam = parameters.TryGetValue(paramName, out paramValue);
			
			if(hasParam)
			{
				if(output.Length > 0)
				{
					output.Append(PARAM_SEPARATOR_SIGN);
				}
				
				output.Append(paramName);
				output.Append(PARAM_EQUAL_SIGN);
				output.Append(paramValue);
			}
		}
		
		return output.ToString();
	}	
	
	/// <summary>
	/// Splits on '&amp;', then each piece on '='. Pieces without exactly one '=', or with an empty
	/// key or value, are dropped, and a repeated key keeps its last value.
	/// </summary>
	private static Dictionary<string, string> ParseRawReferralString(string referral)
	{
		string[] arrayOfParameters = null;
		
		arrayOfParameters = Regex.Split(GetParametersFromRawReferralString(referral), PARAM_SEPARATOR_SIGN.ToString());
		
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		foreach (string param in arrayOfParameters) 
		{
			string[] keyValue = Regex.Split(param, PARAM_EQUAL_SIGN.ToString());
			bool hasProperValues = keyValue != null && keyValue.Length == 2 && keyValue[0] != null && keyValue[1] != null;
			
			if(hasProperValues)
			{
				string key = keyValue[0];
				string value = keyValue[1];
				
				if(key.Length > 0 && value.Length > 0)
				{
					parameters[key] = value;
				}
			}
		}	
		
		return parameters;					
	}
	
	/// <summary>
	/// Drops everything up to '?' only when '?' comes before the first '='. For example,
	/// "page?ch=a" becomes "ch=a", while "ch=a?b" and any string without '=' are returned whole.
	/// </summary>
	private static string GetParametersFromRawReferralString(string url)
	{
		int paramsIndex = url.IndexOf(PARAM_START_SIGN);
		int valuesIndex = url.IndexOf(PARAM_EQUAL_SIGN);
		
		bool paramsExists= paramsIndex > -1 && paramsIndex < valuesIndex;
		
		if(paramsExists)
		{
			return url.Substring(paramsIndex + 1);
		}
		
		return url;
	}
	
	/// <summary>
	/// On success, the referral is stored under the key so that Initialize skips checking on later
	/// launches; any other result sets the retry flag.
	/// </summary>
	public static void OnSetReferralCompleteHandler(MobileAccountModificationRequest req)
	{
		if (req.Result == Request.ResultType.Success) 
		{
			PlayerPrefs.SetString(ADX_TRACKING_REFERRAL_KEY, referralToSend);
			PlayerPrefs.Save();
		}
		else
		{
			shouldSendReferral = true;
		}
	}
		
	/// <summary>
	/// Runs PrepareReferralToSend on each line of a text resource and logs one result per line,
	/// writing "&lt;empty&gt;" where nothing would be sent.
	/// </summary>
	public static void TestParsingReferrals(string fileName)
	{
		TextAsset bindata= UnityEngine.Resources.Load(fileName, typeof(TextAsset)) as TextAsset;
							
		StringBuilder builder = new StringBuilder();
		
		StringReader reader = new StringReader(bindata.text);
		
		while(true)
		{
			string line = reader.ReadLine();

			if (line != null) 
			{
				string test = PrepareReferralToSend(line);
				
				if(string.IsNullOrEmpty(test))
				{
					builder.Append("<empty>");
				}
				else
				{
					builder.Append(test);
				}
				
				builder.Append("\n");
			}
			else
			{
				break;
			}				
		}
		
		Debug.Log(builder.ToString());
	}
		
}
