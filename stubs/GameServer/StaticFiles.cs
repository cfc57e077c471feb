// Stand-in for the game's server: the files under static/ (the game's CDN part). Built at start in
// <data>/static: the gateway list pointing at this server, the bundle list of the current bundle
// version and the two bundles the loader reads (a zip of the text tables in Resources/Stats and one
// of the maps in Resources/Maps, an entry per file named by the file name without extension), the
// art bundles (an empty entry per asset that Stats/AssetBundlesStats puts in the bundle: the player
// holds no art, each asset loads as its blank prefab; a solo quest's bundle has its blank pictures
// of Resources/Quests/Images, an item set's bundle its blank banner of Resources/ItemSets), the promo code's, the news' and the cross-promotion's picture bundles
// (the blank pictures of Resources/PromoCode, News and CrossPromo), and the small texts unless the folder already
// holds them: the news of Resources/Changelog.txt, empty-but-valid cross-promotion, shop extra and
// promo code texts. It also answers the
// game's checks of its built-in tables (isr, hlt) from the same Resources/Stats tables.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using SOLNOZO.Model;

namespace GameServer
{
	public partial class Server
	{
		private string StaticDir
		{
			get { return Path.Combine(Store.Root, "static"); }
		}

		/// <summary>
		/// The bundle version the game asks for (Resources/BundleVersion), "1" when there is none.
		/// </summary>
		public string BundleVersion
		{
			get
			{
				string file = ResourceFile("BundleVersion.txt");
				return file == null ? "1" : File.ReadAllText(file).Replace("\r", string.Empty).Replace("\n", string.Empty).Trim();
			}
		}

		public string ResourceFile(string relative)
		{
			if (ResourcesDir == null)
			{
				return null;
			}
			string file = Path.Combine(ResourcesDir, relative);
			return File.Exists(file) ? file : null;
		}

		/// <summary>
		/// The ids of the definitions in Resources/&lt;folder&gt; (files &lt;id&gt;.txt), lowest first.
		/// </summary>
		public List<int> DefinitionIds(string folder)
		{
			List<int> ids = new List<int>();
			string dir = ResourcesDir == null ? null : Path.Combine(ResourcesDir, folder);
			if (dir == null || !Directory.Exists(dir))
			{
				return ids;
			}
			foreach (string file in Directory.GetFiles(dir, "*.txt"))
			{
				int id;
				if (int.TryParse(Path.GetFileNameWithoutExtension(file), out id))
				{
					ids.Add(id);
				}
			}
			ids.Sort();
			return ids;
		}

		/// <summary>
		/// The first line of Resources/&lt;folder&gt;/&lt;id&gt;.txt, or null.
		/// </summary>
		public string Definition(string folder, int id)
		{
			string file = id < 0 ? null : ResourceFile(Path.Combine(folder, id + ".txt"));
			if (file == null)
			{
				return null;
			}
			string[] lines = File.ReadAllLines(file);
			return lines.Length == 0 ? null : lines[0].Trim();
		}

		private void RegisterTables()
		{
			On("isr hlt", CheckTable, false);
		}

		/// <summary>
		/// isr (Stats/ItemSetStats), hlt (Stats/HelpTextsData): "1" when sha is the table's hash as
		/// the game's HashManager computes it, else "2" and the table's text.
		/// </summary>
		private string CheckTable(Call call)
		{
			string file = ResourceFile(Path.Combine("Stats", call.Method == "isr" ? "ItemSetStats.txt" : "HelpTextsData.txt"));
			if (file == null)
			{
				throw new ErrorReply(NoData, "No such table");
			}
			string text = Encoding.UTF8.GetString(File.ReadAllBytes(file));
			return HashManager.GetHash(text) == call.Param("sha") ? "1" : "2" + text;
		}

		private void BuildStaticFiles()
		{
			WriteStatic("loader/gameadress.txt", Encoding.UTF8.GetBytes(Url));

			string version = BundleVersion;
			StringBuilder list = new StringBuilder();
			AddBundle(list, version, (int)BundleNames.DataBundle, "Stats");
			AddBundle(list, version, (int)BundleNames.MapBundle, "Maps");
			AddArtBundles(list, version);
			AddBundle(list, version, BundlesWithoutPlatfoms.PROMO_CODE, "PromoCode", "*.png");
			AddBundle(list, version, BundlesWithoutPlatfoms.NEWS_RESOURCE_BUNDLE, "News", "*.png");
			AddBundle(list, version, BundlesWithoutPlatfoms.CROSSPROMO, "CrossPromo", "*.png");
			WriteStatic("versions/" + version + "/BundlesInfo_Android_ATC.txt", Encoding.UTF8.GetBytes(list.ToString()));

			foreach (string text in new string[] { "changelog/changelog_android.txt", "crosspromo/crosspromo_android.txt",
				"shopextra/shopextra_android.txt", "promocode/promocode_android.txt" })
			{
				if (!File.Exists(Path.Combine(StaticDir, text)))
				{
					string shipped = text.StartsWith("changelog/") ? ResourceFile("Changelog.txt") : null;
					WriteStatic(text, shipped != null ? File.ReadAllBytes(shipped) : new byte[0]);
				}
			}
		}

		/// <summary>
		/// Zips the .txt files (or those of the pattern) of a Resources folder as a bundle and adds its
		/// line "name,url,version" to the list; the version is taken from the content, so a changed
		/// table is downloaded again.
		/// </summary>
		private void AddBundle(StringBuilder list, string version, int name, string folder, string pattern = "*.txt")
		{
			string dir = ResourcesDir == null ? null : Path.Combine(ResourcesDir, folder);
			List<string> files = dir != null && Directory.Exists(dir) ? new List<string>(Directory.GetFiles(dir, pattern)) : new List<string>();
			files.Sort(StringComparer.Ordinal);
			AddZip(list, version, name, files, File.ReadAllBytes);
		}

		/// <summary>
		/// Writes versions/&lt;version&gt;/&lt;name&gt;.zip with an entry per item (named by the item's
		/// file name, content from the function) and adds its line
		/// "name,url,version" to the list; the version is taken from the content, so a changed
		/// bundle is downloaded again.
		/// </summary>
		private void AddZip(StringBuilder list, string version, int name, List<string> items, Func<string, byte[]> content)
		{
			MemoryStream zipped = new MemoryStream();
			using (ZipArchive zip = new ZipArchive(zipped, ZipArchiveMode.Create, true))
			{
				foreach (string item in items)
				{
					ZipArchiveEntry entry = zip.CreateEntry(Path.GetFileName(item));
					entry.LastWriteTime = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);
					using (Stream s = entry.Open())
					{
						byte[] data = content(item);
						s.Write(data, 0, data.Length);
					}
				}
			}
			byte[] bytes = zipped.ToArray();
			string url = version + "/" + name + ".zip";
			WriteStatic("versions/" + url, bytes);
			int contentVersion = BitConverter.ToInt32(SHA1.HashData(bytes), 0) & 0x7fffffff;
			list.Append(name).Append(',').Append(url).Append(',').Append(contentVersion).Append('\n');
		}

		/// <summary>
		/// The bundles ResourceManager.PreloadBundlesForTutorial downloads whether or not an asset
		/// of the table lies in them.
		/// </summary>
		private static readonly int[] TutorialBundles = { 0, 1, 2, 3, 5, 7, 18, 23, 100 };

		/// <summary>
		/// Adds the art bundles: those the asset table names and those the tutorial preloads, each a
		/// zip with an empty entry per asset of the table in it, per solo quest its intro, main
		/// and icon pictures (Quest.FromString's fields) in the quest's bundle, and per item set its
		/// banner (ItemSetStats' picture, blank in Resources/ItemSets) in the set's bundle.
		/// </summary>
		private void AddArtBundles(StringBuilder list, string version)
		{
			string table = ResourceFile(Path.Combine("Stats", "AssetBundlesStats.txt"));
			AssetBundlesStats stats = AssetBundlesStats.Load(table == null ? string.Empty : File.ReadAllText(table));
			Dictionary<int, List<string>> images = new Dictionary<int, List<string>>();
			foreach (int quest in DefinitionIds("Quests"))
			{
				string[] fields = Definition("Quests", quest).Split('|');
				int bundle = int.Parse(fields[2]);
				if (!images.ContainsKey(bundle))
				{
					images[bundle] = new List<string>();
				}
				images[bundle].AddRange(new[] { fields[3], fields[4], fields[5] }.Select(image => Path.Combine(ResourcesDir, "Quests", "Images", image + ".png")));
			}
			string sets = ResourceFile(Path.Combine("Stats", "ItemSetStats.txt"));
			foreach (ItemSetStats set in ItemSetStats.Load(sets == null ? string.Empty : File.ReadAllText(sets)))
			{
				images.TryAdd(set.GetBundleID(), new List<string>());
				images[set.GetBundleID()].Add(Path.Combine(ResourcesDir, "ItemSets", set.GetPictureFileName() + ".png"));
			}
			for (int id = 0; id <= AssetBundlesStats.MAX_ID; id++)
			{
				List<string> assets = stats.GetAssetsForBundleId(id);
				if (images.ContainsKey(id))
				{
					assets.AddRange(images[id]);
				}
				if (assets.Count == 0 && Array.IndexOf(TutorialBundles, id) < 0)
				{
					continue;
				}
				assets.Sort(StringComparer.Ordinal);
				AddZip(list, version, id, assets, delegate(string asset) { return File.Exists(asset) ? File.ReadAllBytes(asset) : new byte[0]; });
			}
		}

		private void WriteStatic(string relative, byte[] data)
		{
			string file = Path.Combine(StaticDir, relative);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllBytes(file, data);
		}

		private byte[] ReadStatic(string relative)
		{
			relative = Uri.UnescapeDataString(relative);
			if (relative.Contains(".."))
			{
				return null;
			}
			string file = Path.Combine(StaticDir, relative);
			return File.Exists(file) ? File.ReadAllBytes(file) : null;
		}
	}
}
