// Stand-in for the Unity engine: asset bundles (a bundle is a zip whose entries load as text assets,
// pictures or the player's prefabs) and their cache.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// A bundle file is a zip archive; each entry is a text asset or a picture (PNG) named like the
	/// entry's file name without its folder and extension (names compare case-insensitively).
	/// </summary>
	public sealed class AssetBundle : Object
	{
		readonly Dictionary<string, byte[]> m_entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
		readonly List<Object> m_loaded = new List<Object>();

		AssetBundle() { }

		/// <summary>Opens a bundle from the bytes of a zip; null (and an error logged) when they are not one.</summary>
		internal static AssetBundle FromBytes(byte[] bytes, string url)
		{
			var bundle = new AssetBundle { name = url ?? string.Empty };
			try
			{
				using (var zip = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read))
				{
					foreach (ZipArchiveEntry entry in zip.Entries)
					{
						if (entry.FullName.EndsWith("/"))
							continue;
						using (Stream s = entry.Open())
						using (var data = new MemoryStream())
						{
							s.CopyTo(data);
							bundle.m_entries[Path.GetFileNameWithoutExtension(entry.Name)] = data.ToArray();
						}
					}
				}
			}
			catch (InvalidDataException)
			{
				Debug.LogError("The asset bundle '" + url + "' can't be loaded: it is not a bundle.");
				return null;
			}
			return bundle;
		}

		public bool Contains(string name) { return this && name != null && m_entries.ContainsKey(name); }

		/// <summary>
		/// The named asset: a picture (a PNG) as a Texture2D of its size, else a TextAsset; null if the
		/// bundle does not hold it.
		/// </summary>
		public Object Load(string name)
		{
			Texture2D texture = Contains(name) ? WWW.Png(m_entries[name]) : null;
			if (texture == null)
				return Load(name, typeof(TextAsset));
			texture.name = name;
			m_loaded.Add(texture);
			return texture;
		}

		/// <summary>
		/// The named asset: asked as a GameObject, the prefab the player holds under Prefab/name (a
		/// blank one, as the player holds no art); else as a
		/// TextAsset when that is of the type asked for; null otherwise.
		/// </summary>
		public Object Load(string name, Type type)
		{
			if (Contains(name) && type == typeof(GameObject))
				return Resources.Load("Prefab/" + name);
			if (!Contains(name) || (type != null && !type.IsAssignableFrom(typeof(TextAsset))))
				return null;
			var asset = new TextAsset(name, m_entries[name]);
			m_loaded.Add(asset);
			return asset;
		}

		/// <summary>Frees the bundle; with true, the assets loaded from it are destroyed too.</summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
				foreach (Object o in m_loaded)
					o.m_destroyed = true;
			m_loaded.Clear();
			m_entries.Clear();
			m_destroyed = true;
		}
	}

	/// <summary>
	/// The download cache of WWW.LoadFromCacheOrDownload: a file for each address and version in
	/// the folder Cache under Application.persistentDataPath. A file not used for expirationDelay
	/// seconds is downloaded again.
	/// </summary>
	public static class Caching
	{
		/// <summary>Seconds a cached bundle is kept unused (150 days unless set).</summary>
		public static int expirationDelay { get; set; } = 150 * 24 * 3600;

		internal static string PathFor(string url, int version)
		{
			byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(url ?? string.Empty));
			string dir = Path.Combine(Application.persistentDataPath, "Cache");
			Directory.CreateDirectory(dir);
			return Path.Combine(dir, Convert.ToHexString(hash).ToLowerInvariant() + "-" + version);
		}

		/// <summary>True, and the file counted as used now, when the version of the address is cached and not expired.</summary>
		internal static bool IsCached(string path)
		{
			if (!File.Exists(path))
				return false;
			if ((DateTime.UtcNow - File.GetLastWriteTimeUtc(path)).TotalSeconds > expirationDelay)
			{
				File.Delete(path);
				return false;
			}
			return true;
		}

		/// <summary>Counts the cached version of the address as used now; false if it is not cached.</summary>
		public static bool MarkAsUsed(string url, int version)
		{
			string path = PathFor(url, version);
			if (!IsCached(path))
				return false;
			File.SetLastWriteTimeUtc(path, DateTime.UtcNow);
			return true;
		}
	}
}
