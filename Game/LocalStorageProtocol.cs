/*
 * A protocol that sends nothing. SendRequest raises the completion event at once, before its
 * single yield, and IsDone always reports true. The url is ignored, and the response field is
 * never assigned here, so handlers get null from GetStringResponse.
 */
using System.Collections;

using SOLNOZO.Network;
using SOLNOZO.Model;

public class LocalStorageProtocol : IProtocol
{

	string lastResponse;
	private event OnDownloadCompleteHandler downloadCompletedEvent;
	public event OnDownloadCompleteHandler DownloadCompletedEvent
	{
		add { downloadCompletedEvent += value; }
		remove { downloadCompletedEvent -= value; }
	}

	public LocalStorageProtocol (string url)
	{

	}

	public IEnumerator SendRequest()
	{
		if(downloadCompletedEvent != null)
		{
			downloadCompletedEvent(this);
		}
		yield return null;
	}
	
	public bool IsDone()
	{
		return true;
	}

	public string GetStringResponse()
	{
		return lastResponse;
	}


}
