/*
 * Static wrapper around Unity Cloud Analytics: Initialize starts the SDK once, and every logging
 * method returns without doing anything until Initialize has been called.
 */
using UnityEngine;
using UnityEngine.Cloud.Analytics;
using System.Collections.Generic;

public class UnityAnalyticsIntegration : MonoBehaviour 
{
	const string PROJECT_ID = "YOUR_PROJECT_ID";
	
	static bool initailized = false;
	
	public static void Initialize()
	{
        if( initailized )
            return;
		
		initailized = true;
        UnityAnalytics.StartSDK( PROJECT_ID );
	}
	
	public static void LogTransactionEventWeb( string productID, string price )
	{
        if( !initailized )
            return;
		
		decimal productPrice = 0;
		// TryParse leaves productPrice at 0 when price is not a valid decimal, so "abc" is
		// recorded as 0; the currency is always USD and no receipt or signature is sent.
		decimal.TryParse(price, out productPrice);
		
        UnityAnalytics.Transaction( productID, productPrice, "USD", null, null );
	}

	public static void LogCustomEvent( string customEventName, IDictionary<string, object> eventData ) 
	{
		if( !initailized )
			return;
		
		UnityAnalytics.CustomEvent( customEventName, eventData );
	}
	
	public static void LogGender(string genderString)
	{
		if( !initailized )
			return;
		
		SexEnum sexEnum = SexEnum.U;
		
		// Matching ignores case, so "Male" gives M, while any other text leaves U.
		switch (genderString.ToLower ()) {
		case "male":sexEnum = SexEnum.M;break;
		case "female":sexEnum = SexEnum.F;break;
		}
		
		UnityAnalytics.SetUserGender(sexEnum);
	}
	
	public static void LogTransactionEventMobile( string productID, decimal price, string currency, string receipt, string signature )
	{
        if( !initailized )
            return;
		
        UnityAnalytics.Transaction( productID, price, currency, receipt, signature );
	}
}
