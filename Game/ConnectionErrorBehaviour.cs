/*
 * Shows connectionErrorIcon whenever the game's internet monitor does not report Connected; on
 * non-iPad devices, Awake first moves the icon to a fixed height.
 */
using UnityEngine;

public class ConnectionErrorBehaviour : MonoBehaviour
{			
	private void Awake()
	{
        if (!Device.IsIPad())
        {
            connectionErrorIcon.transform.localPosition = new Vector3(connectionErrorIcon.transform.localPosition.x, -186f, connectionErrorIcon.transform.localPosition.z);
        }
	}

    void Update()
    {
        if (connectionErrorIcon != null)
        {
            bool currentConnection = GameManager.Instance.internetConnectionMonitor.Available == InternetConnectionMonitor.Availability.Connected;
            connectionErrorIcon.SetActive(!currentConnection);
        }   
    }

    public GameObject connectionErrorIcon;
}
