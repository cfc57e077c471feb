// Stand-in for the game's Android native-alert plugin (the Java class below, which can't be had): the
// device's alert view. An alert is logged and shown as a "Native Alert" object holding a button per
// title, named by the title (so `tap Yes` answers it); a tap closes the alert and sends the button's
// index to the named object's method, as the plugin does through UnitySendMessage.
using UnityEngine;

namespace com.gardetia.nativealert
{
	public static class VGWAlert
	{
		public static void vgwShowAlertView(string title, string message, string objectName, string methodName, string[] buttonTitles)
		{
			Debug.Log("Alert: " + title + ": " + message + " [" + string.Join(" | ", buttonTitles) + "]");
			var alert = new GameObject("Native Alert");
			Object.DontDestroyOnLoad(alert); // the device's view stays over scene changes
			for (int i = 0; i < buttonTitles.Length; i++)
			{
				string index = i.ToString();
				UIButton button = new GameObject(buttonTitles[i]).AddComponent<UIButton>();
				button.transform.parent = alert.transform;
				button.AddValueChangedDelegate(delegate
				{
					Object.Destroy(alert);
					GameObject target = GameObject.Find(objectName);
					if (target != null)
						target.SendMessage(methodName, index);
				});
			}
		}
	}
}
