/*
 * Posts log text to a reporting service, sending each distinct text at most once per reporter. The
 * request URL carries platform, environment, game and version as query values and is rebuilt
 * whenever the environment changes. The text goes in a content form field, and requests run as
 * coroutines on the owner MonoBehaviour. The service's address is a setting (ServiceUrl) that the
 * program points at its server.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace DalviVan
{
	public class LogReporter
	{
		public static string ServiceUrl = "https://reports.example/";
		private const float REQUEST_COOLDOWN = 0f;

		private string m_clientPlatform;
		private string m_serverEnviroment;
		private string m_gameName;
		private string m_gameVersion;

		private string m_requestUrl;

		private Dictionary<int, bool> m_sentHashes;
		private float m_lastRequestTime;

		private MonoBehaviour m_ownerBehaviour;

		public LogReporter(MonoBehaviour ownerBehaviour, string clientPlatform, string serverEnviroment, string gameName, string gameVersion)
		{
			m_clientPlatform = clientPlatform;
			m_serverEnviroment = serverEnviroment;
			m_gameName = gameName;
			m_gameVersion = gameVersion;

			RefreshUrl();

			m_sentHashes = new Dictionary<int, bool>();
			// Starting at minus the cooldown lets the first call pass the cooldown check; with a
			// cooldown of 0 the check never blocks, as elapsed time cannot be negative.
			m_lastRequestTime = -REQUEST_COOLDOWN;

			m_ownerBehaviour = ownerBehaviour;
		}

		public void SendLog(string content)
		{
			if (Time.realtimeSinceStartup - m_lastRequestTime < REQUEST_COOLDOWN)
			{
				return;
			}

			var hash = content.GetHashCode();
			if (m_sentHashes.ContainsKey(hash))
			{
				return;
			}
			// The hash is recorded before the request, so a failed send is not retried, and a
			// different text with the same hash code is skipped too.
			m_sentHashes.Add(hash, false);

			m_lastRequestTime = Time.realtimeSinceStartup;

			WWWForm form = new WWWForm();
			form.AddField("content", content);

			m_ownerBehaviour.StartCoroutine(WaitForRequestToFinish(new WWW(m_requestUrl, form)));
		}

		private void RefreshUrl()
		{
			StringBuilder sb = new StringBuilder(100);
			sb.Append(ServiceUrl);
			sb.Append("?platform=");
			sb.Append(m_clientPlatform);
			sb.Append("&env=");
			sb.Append(m_serverEnviroment);
			sb.Append("&game=");
			sb.Append(m_gameName);
			sb.Append("&version=");
			sb.Append(m_gameVersion);
			m_requestUrl = sb.ToString();
		}

		public void SetServerEnviroment(string serverEnviroment)
		{
			m_serverEnviroment = serverEnviroment;
			RefreshUrl();
		}

		private IEnumerator WaitForRequestToFinish(WWW wwwRequest)
		{
			yield return wwwRequest;
		}

	}
}
