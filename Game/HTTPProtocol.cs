/*
 * The transport of one server request over the engine's WWW. The request's query and body are
 * taken when the protocol is created, so they hold the game's state at the moment of the call.
 * SendRequest (a coroutine) or SendRequestSynchronously sends them to GameManager.BaseUrl and hands
 * the reply to the request's OnDownloadCompleteHandler.
 *
 * Wire format (the game server decodes the same way):
 *   GET  Q = request.GetRequestGETParams(), e.g. "m=gpd&playerId=7", followed by
 *        "&uid=<user id>&sid=<session id>" once logged in (AuthToken.GetRequestGETParams).
 *        GameManager.forceBase64GetEncoding set:   URL = BaseUrl + "?q=" + url-escape(base64(UTF-8(Q)))
 *        not set:                                  URL = BaseUrl + "?" + Q
 *   POST only when request.GetRequestPOSTData() is not null. Its text P has the form
 *        "key>value&key>value" (Request.EQUAL_REPLACEMANT stands for '='). It is sent as an
 *        application/x-www-form-urlencoded form of one field:
 *        GameManager.forcePOSTXoring set and request.encodePostEnabled:
 *            x = base64(UTF-8(P) XOR key), key = UTF-8(GameSettings.PostXorKey) repeated over the
 *            bytes (byte i XOR key[i % key length])
 *        otherwise:
 *            p = P
 *        Without a body the request is a GET.
 *   Reply: the response text, as the request's OnDownloadCompleteHandler reads it (status
 *        character first, '1' = success). On a network or HTTP error, and for an empty reply,
 *        GetStringResponse gives null, which every request takes to its HandleError.
 */
using System;
using System.Collections;
using System.Text;
using System.Threading;
using UnityEngine;

using SOLNOZO.Model;
using SOLNOZO.Network;

public class HTTPProtocol : IProtocol
{
	private readonly Request request;
	private readonly string url;
	private readonly WWWForm form;
	private WWW www;
	private bool done = false;
	private string lastResponse;

	/// <summary>
	/// Builds the address and the body of the request now. authToken is the session of the logged
	/// in player, or null before login.
	/// </summary>
	public HTTPProtocol(Request request, AuthToken authToken)
	{
		this.request = request;

		string query = request.GetRequestGETParams();
		if (authToken != null)
		{
			query += "&" + authToken.GetRequestGETParams();
		}
		url = GameManager.BaseUrl + "?" + EncodeQuery(query);

		string body = request.GetRequestPOSTData();
		if (body != null)
		{
			form = new WWWForm();
			if (GameManager.forcePOSTXoring && request.encodePostEnabled)
			{
				form.AddField("x", XorBody(body));
			}
			else
			{
				form.AddField("p", body);
			}
		}
	}

	/// <summary>
	/// Sends the request and waits for the reply over the next frames.
	/// </summary>
	public IEnumerator SendRequest()
	{
		www = CreateWWW();
		yield return www;
		Complete();
	}

	/// <summary>
	/// Sends the request and blocks until the reply is in (used when the game is paused or quits
	/// and no more frames may come).
	/// </summary>
	public void SendRequestSynchronously()
	{
		www = CreateWWW();
		while (!www.isDone)
		{
			Thread.Sleep(10);
		}
		Complete();
	}

	/// <summary>
	/// True once the reply has been handed to the request.
	/// </summary>
	public bool IsDone()
	{
		return done;
	}

	public string GetStringResponse()
	{
		return lastResponse;
	}

	private WWW CreateWWW()
	{
		return form == null ? new WWW(url) : new WWW(url, form);
	}

	private void Complete()
	{
		string error = www.error;
		lastResponse = (error == null && !string.IsNullOrEmpty(www.text)) ? www.text : null;
		www.Dispose();
		if (error != null)
		{
			Debug.LogWarning("Request " + request.Method + " failed: " + error);
		}

		try
		{
			request.OnDownloadCompleteHandler(this);
		}
		finally
		{
			done = true;
		}
	}

	private static string EncodeQuery(string query)
	{
		if (GameManager.forceBase64GetEncoding)
		{
			return "q=" + Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes(query)));
		}
		return query;
	}

	private static string XorBody(string body)
	{
		byte[] data = Encoding.UTF8.GetBytes(body);
		byte[] key = Encoding.UTF8.GetBytes(GameSettings.PostXorKey);
		for (int i = 0; i < data.Length; i++)
		{
			data[i] = (byte)(data[i] ^ key[i % key.Length]);
		}
		return Convert.ToBase64String(data);
	}
}
