/*
 * Checks whether a bundled resource file is current. The request sends a hash of the local
 * TextAsset, "Stats/ItemSetStats" or "Stats/HelpTextsData" by the method signature. A reply
 * starting with '1' means the file is current. A reply starting with '2' carries new content after
 * that character, which replaces the matching data in WorldStats. Any other reply goes to
 * HandleError. In every case the handler from the constructor then gets true only when Result is
 * Success.
 */
using UnityEngine;
using System;

using SOLNOZO.Network;
using SOLNOZO.Model;

public class ResourceFileCheckerRequest : Request
{
	public enum DownloadableFiles
	{
		ItemSetStats,
		HelpTexts
	}

	public const string GET_ITEM_SET_METHOD_SIGNATURE = "isr";
	public const string GET_HELP_TEXTS_METHOD_SIGNATURE = "hlt";
	public string ServerResponse;
		
	private event Action<bool> itemSetDownloadedEvent;
	public event Action<bool> ItemSetDownloadedEvent
	{
		add { itemSetDownloadedEvent += value; }
		remove { itemSetDownloadedEvent -= value; }
	}

	public ResourceFileCheckerRequest(Action<bool> handler, DownloadableFiles fileToCheck)
	{
		// Any value other than ItemSetStats selects the help texts signature.
		if(fileToCheck == DownloadableFiles.ItemSetStats)
			this.Method = GET_ITEM_SET_METHOD_SIGNATURE;
		
		else
			this.Method = GET_HELP_TEXTS_METHOD_SIGNATURE;



		this.itemSetDownloadedEvent += handler;
	}

	public override void OnDownloadCompleteHandler (HTTPProtocol req)
	{
		string response = req.GetStringResponse();
		
		if(response == null || (response[0] != '1' && response[0] != '2'))
		{
			HandleError(response);
		}
		else
		{
			this.Result = Request.ResultType.Success;

			// Only a '2' reply carries content. A '1' reply is a success with nothing to replace.
			if(response[0] == '2')
			{
				ServerResponse = response.Substring(1);

				if(Method == GET_ITEM_SET_METHOD_SIGNATURE)
					WorldStats.GetInstance().ReplaceItemSetStats(ItemSetStats.Load(ServerResponse));
				else
					WorldStats.GetInstance().ReplaceHelpTextsData(HelpTextsData.Load(ServerResponse));
			}
		}
		
		if(itemSetDownloadedEvent != null)
		{
			itemSetDownloadedEvent(Result == ResultType.Success);
		}

	}

	public override string GetRequestGETParams()
	{
		// The sha parameter is the hash of the bundled text, so the server can compare it with its
		// own copy.
		if(Method == GET_ITEM_SET_METHOD_SIGNATURE)
			return "m=" + this.Method + "&sha=" + HashManager.GetHash(GetItemSetStats("Stats/ItemSetStats"));
		else
			return "m=" + this.Method + "&sha=" + HashManager.GetHash(GetItemSetStats("Stats/HelpTextsData"));
	}

	public override string GetRequestPOSTData()
	{
		return null;
	}

	/// <summary>
	/// Despite its name, this returns the full text of any TextAsset found at path.
	/// </summary>
	public string GetItemSetStats(string path)
	{
		TextAsset stats = (Resources.Load (path)) as TextAsset;
		return stats.text;
	}	
}
