// Stand-in for the Unity engine: web requests, done for real over HTTP, with the bundle cache.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) { m_fields.Add(new KeyValuePair<string, string>(fieldName, value)); }

		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

		/// <summary>The fields, url-encoded.</summary>
		public byte[] data
		{
			get
			{
				return Encoding.UTF8.GetBytes(string.Join("&", m_fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value ?? string.Empty))));
			}
		}

		public Dictionary<string, string> headers
		{
			get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
		}
	}

	public sealed class WWW : IDisposable
	{
		static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

		readonly Task m_task;
		byte[] m_bytes = new byte[0];
		string m_error;
		string m_cacheFile;
		AssetBundle m_assetBundle;
		bool m_assetBundleOpened;

		public WWW(string url) : this(url, null, null) { }

		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

		public WWW(string url, byte[] postData) : this(url, postData, null) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
			if (postData != null)
			{
				request.Content = new ByteArrayContent(postData);
				request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
			}
			if (headers != null)
				foreach (var h in headers)
					if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
					{
						request.Content.Headers.Remove(h.Key);
						request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
			m_task = Send(request);
		}

		/// <summary>Reads a cached download, or downloads it and keeps it in the cache file.</summary>
		WWW(string url, string cacheFile)
		{
			this.url = url;
			m_cacheFile = cacheFile;
			if (Caching.IsCached(cacheFile))
				m_task = Task.Run(() => m_bytes = File.ReadAllBytes(cacheFile));
			else
				m_task = Send(new HttpRequestMessage(HttpMethod.Get, url));
		}

		/// <summary>
		/// Gets the bundle of this address and version from the cache (Caching), downloading it when
		/// the cache does not hold it.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			return new WWW(url, Caching.PathFor(url, version));
		}

		async Task Send(HttpRequestMessage request)
		{
			try
			{
				using (HttpResponseMessage response = await s_client.SendAsync(request).ConfigureAwait(false))
				{
					m_bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					if (!response.IsSuccessStatusCode)
						m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
					else if (m_cacheFile != null)
					{
						File.WriteAllBytes(m_cacheFile + ".tmp", m_bytes);
						File.Move(m_cacheFile + ".tmp", m_cacheFile, true);
					}
				}
			}
			catch (Exception e)
			{
				m_error = e.InnerException?.Message ?? e.Message;
			}
		}

		public string url { get; private set; }
		public bool isDone { get { return m_task.IsCompleted; } }
		public float progress { get { return isDone ? 1f : 0f; } }
		public string error { get { return isDone ? m_error : null; } }
		public byte[] bytes { get { return isDone ? m_bytes : new byte[0]; } }
		public string text { get { return isDone ? Encoding.UTF8.GetString(m_bytes) : string.Empty; } }

		/// <summary>The downloaded bundle (the same object each time), or null before it is done, on an error, or when the data is not a bundle.</summary>
		public AssetBundle assetBundle
		{
			get
			{
				if (!isDone || m_error != null)
					return null;
				if (!m_assetBundleOpened)
				{
					m_assetBundleOpened = true;
					m_assetBundle = AssetBundle.FromBytes(m_bytes, url);
				}
				return m_assetBundle;
			}
		}

		/// <summary>A blank texture of the size of the downloaded PNG image; 8 by 8 when the data is not one.</summary>
		public Texture2D texture
		{
			get
			{
				return Png(bytes) ?? new Texture2D(8, 8);
			}
		}

		/// <summary>A blank texture of the PNG image's size; null when the data is not one.</summary>
		internal static Texture2D Png(byte[] b)
		{
			// PNG: the signature, then the IHDR chunk whose data starts with width and height (big-endian)
			if (b.Length >= 24 && b[0] == 0x89 && b[1] == (byte)'P' && b[2] == (byte)'N' && b[3] == (byte)'G')
				return new Texture2D(ReadInt32BE(b, 16), ReadInt32BE(b, 20));
			return null;
		}

		static int ReadInt32BE(byte[] b, int at) { return (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3]; }

		public void Dispose() { }
	}
}
