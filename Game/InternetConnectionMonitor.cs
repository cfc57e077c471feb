/*
 * Holds one connected flag, starting true, and raises a static event for every listener only when
 * SetConnected flips it, so repeated reports of the same state do nothing.
 */
using UnityEngine;

public class InternetConnectionMonitor : MonoBehaviour
{
	public enum Availability
	{
		NotConnected = 0,
		Connected = 1
	}

	public delegate void AvailabilityChanged(bool connected);
	public static event AvailabilityChanged AvailabilityChangedEvent;

	bool isConnected = true;

	public Availability Available
	{
		get { return isConnected ? Availability.Connected : Availability.NotConnected; }
	}

	public void SetConnected(bool connected)
	{
		if (connected != isConnected)
		{
			isConnected = connected;
			// Null means no listener has subscribed.
			if (AvailabilityChangedEvent != null)
			{
				AvailabilityChangedEvent(isConnected);
			}
			Debug.Log("internet availability changed: connected=" + isConnected);
		}
	}
}
