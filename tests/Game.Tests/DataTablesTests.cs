/*
 * Zips every Stats text table into a new temporary directory, serves the zip over a loopback HTTP
 * listener and loads it back as an asset bundle. It then checks the building, troop, hero, item,
 * artifact and language data that WorldStats reads from that bundle. WorldStats.dataBundle is set
 * before ReadDataFromAssetBundle is called. The other tests check which bundle names count as data
 * bundles and the village parsed from NewPlayer.txt.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using SOLNOZO.Helpers;
using SOLNOZO.Model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class DataTablesTests
	{
		[Fact]
		public void TheGameReadsEveryTableFromTheDataBundle()
		{
			// A GUID in the directory name gives each run its own folder, which also serves as the
			// game's persistent data path.
			string temp = Path.Combine(Path.GetTempPath(), "data-tables-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(temp);
			Application.persistentDataPath = temp;
			string zip = Path.Combine(temp, "data.zip");
			// Each entry is named after its file without the extension, so a table X.txt is stored
			// as entry X.
			using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
				foreach (string file in Directory.GetFiles(Path.Combine(Resources.Root, "Stats"), "*.txt"))
					archive.CreateEntryFromFile(file, Path.GetFileNameWithoutExtension(file));

			// as LoadingBehaviour does: the bundle comes through WWW.LoadFromCacheOrDownload
			WorldStats.dataBundle = Download(File.ReadAllBytes(zip));
			WorldStats stats = WorldStats.GetInstance();
			Assert.NotNull(WorldStats.dataBundle);
			Assert.True(stats.ReadDataFromAssetBundle());

			// Each literal BuildingStats field whose name starts with TYPE_ is read as a building
			// type id, and every such type must have stats at level 1.
			foreach (FieldInfo type in typeof(BuildingStats).GetFields().Where(f => f.IsLiteral && f.Name.StartsWith("TYPE_")))
				Assert.NotNull(stats.GetBuildingStats((int)type.GetValue(null), 1));
			Assert.Equal(10, stats.GetTroopStatsPerUnlockOrder(false).Count);
			Assert.Equal(5, stats.GetTroopStatsPerUnlockOrder(true).Count);

			// Every hero type except Unknown must give this base HP and items with bonuses.
			foreach (HeroStats.Type heroType in Enum.GetValues(typeof(HeroStats.Type)).Cast<HeroStats.Type>().Where(t => t != HeroStats.Type.Unknown))
			{
				var hero = new Hero(heroType, new IntProtected(0), new IntProtected(1), new IntProtected(0));
				Assert.Equal(520, hero.GetBaseHP());
				foreach (HeroStats.ItemType itemType in Enum.GetValues(typeof(HeroStats.ItemType)))
				{
					Assert.NotEmpty(new PremadeItem(Item.Rarity.Legendary, itemType, 0, hero).GetBonuses());
					Assert.NotEmpty(new PremadeItem(Item.Rarity.Special, itemType, 1, hero).GetBonuses());
				}
				// Parsed with the player's current serialize version, this item must yield exactly
				// three bonuses.
				Item rare = Item.FromString("0123456789ABCDEF0123456789ABCDEF01:0:2:1:1:-1:-1", hero, Player.PLAYER_SERIALIZE_VERSION);
				Assert.Equal(3, rare.GetBonuses().Length);
			}

			foreach (Artifact.Type artifactType in Enum.GetValues(typeof(Artifact.Type)))
			{
				// Each artifact type must survive construction and copying: the copy keeps a
				// positive duration.
				var artifact = new Artifact("0000000000000000", Craft.CraftingType.MasterArtifact, null, Artifact.CurrentVersion, artifactType);
				Assert.Equal(artifactType, artifact.GetArtifactType());
				Assert.True(artifact.GetCopy().GetDuration() > 0);
			}

			Assert.Equal("Warrior", LanguageDictionary.Instance.GetText("Troop_Name_1"));
			// ConvertText replaces the {beer} token and keeps the rest of the line, so "5 {beer}"
			// becomes "5 Beer".
			Assert.Equal("5 Beer", LanguageDictionary.Instance.ConvertText("5 {beer}"));
		}

		/// <summary>The bundle list names the data and map bundles by their ids; only these data bundles are read again on a later start, whose texts and mission maps were otherwise never loaded.</summary>
		[Fact]
		public void TheListsDataBundleIsReadOnEveryStart()
		{
			// Bundle names are the enum ids as decimal strings, so "0" matches neither.
			Assert.True(new BundleInfo { Name = ((int)BundleNames.DataBundle).ToString() }.IsDataBundle());
			Assert.True(new BundleInfo { Name = ((int)BundleNames.MapBundle).ToString() }.IsDataBundle());
			Assert.False(new BundleInfo { Name = "0" }.IsDataBundle());
		}

		[Fact]
		public void ANewAccountGetsTheStartingVillage()
		{
			Player player = Player.FromStringV01(File.ReadAllText(Path.Combine(Resources.Root, "NewPlayer.txt")), false);

			Assert.NotNull(player);
			Assert.Equal(1, player.GetTownhallLevel());
			// Empty map cells are null and are skipped. GetType here is the game's building type
			// number, not the CLR type.
			int[] types = player.map.Cast<Building>().Where(b => b != null).Select(b => b.GetType()).ToArray();
			foreach (int type in new[] { BuildingStats.TYPE_BUILDER, BuildingStats.TYPE_GOLD_FACTORY, BuildingStats.TYPE_TRAIN_CAMP })
				Assert.Contains(type, types);
			Assert.Equal(4, types.Count(t => t == BuildingStats.TYPE_WALL));
			Assert.True(player.GetGold() > 0);
		}

		/// <summary>Serves the bytes once on 127.0.0.1 and fetches them as the game fetches a bundle.</summary>
		static AssetBundle Download(byte[] bytes)
		{
			// Binding port 0 makes the system choose a free port. The probe is stopped again so
			// the HttpListener can bind that port.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			string url = "http://127.0.0.1:" + port + "/data.unity3d";
			using (var listener = new HttpListener())
			{
				// HttpListener prefixes must end with a slash.
				listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
				listener.Start();
				// Only the first request is answered, and the response is closed once the bytes
				// are written.
				Task serve = listener.GetContextAsync().ContinueWith(t =>
				{
					t.Result.Response.OutputStream.Write(bytes, 0, bytes.Length);
					t.Result.Response.Close();
				});
				WWW www = WWW.LoadFromCacheOrDownload(url, 1);
				// Polls every 10 ms until the request finishes.
				while (!www.isDone)
					Thread.Sleep(10);
				Assert.Null(www.error);
				return www.assetBundle;
			}
		}
	}
}
