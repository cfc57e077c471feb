// Stand-in for the Unity Cloud Analytics plugin (UnityEngine.Cloud.Analytics): takes the calls and sends nothing.
using System.Collections.Generic;

namespace UnityEngine.Cloud.Analytics
{
	public enum SexEnum
	{
		M,
		F,
		U
	}

	public static class UnityAnalytics
	{
		public static void StartSDK(string projectId) { }

		public static void Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature) { }

		public static void CustomEvent(string customEventName, IDictionary<string, object> eventData) { }

		public static void SetUserGender(SexEnum gender) { }
	}
}
