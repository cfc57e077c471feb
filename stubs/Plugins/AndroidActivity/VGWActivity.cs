// Stand-in for the game's Android activity plugin (the Java class below, which can't be had): of its
// calls only the push registration is answered. The device's push service gives the game a new
// registration id, which the activity hands to the "PushNotificationAndroid" object's ReceiveRegID,
// as the plugin does through UnitySendMessage. The Google sign-in calls find no method here, so that
// sign-in stays not connected.
using System;
using UnityEngine;

namespace com.gardetia.vikings
{
	public static class VGWActivity
	{
		public static void Create()
		{
			GameObject target = GameObject.Find("PushNotificationAndroid");
			if (target != null)
				target.SendMessage("ReceiveRegID", Guid.NewGuid().ToString("N"));
		}
	}
}
