// Stand-in for the game's server: its stored state, plain text files under the data folder.
//   <data>/<kind>/<id>.txt  a record: one "key=value" line each (accounts, guilds, wars)
//   <data>/<kind>/<id>.dat  a text kept whole (villages, missions, battles)
//   <data>/<kind>/<id>.lst  lines of a list (replays, gifts, guild logs)
//   <data>/counters.txt     the last id given out of each kind
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace GameServer
{
	/// <summary>
	/// A set of named text values, kept in a file of "key=value" lines.
	/// </summary>
	public class Record
	{
		public readonly int Id;
		private readonly Dictionary<string, string> values = new Dictionary<string, string>();

		public Record(int id)
		{
			Id = id;
		}

		public string Get(string key, string fallback = "")
		{
			string value;
			return values.TryGetValue(key, out value) ? value : fallback;
		}

		public int GetInt(string key, int fallback = 0)
		{
			int value;
			return int.TryParse(Get(key), out value) ? value : fallback;
		}

		public long GetLong(string key, long fallback = 0)
		{
			long value;
			return long.TryParse(Get(key), out value) ? value : fallback;
		}

		public void Set(string key, object value)
		{
			string text = value == null ? string.Empty : value.ToString();
			values[key] = text.Replace("\r", string.Empty).Replace("\n", " ");
		}

		public IEnumerable<string> Keys
		{
			get { return values.Keys; }
		}

		public string Serialize()
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, string> pair in values)
			{
				sb.Append(pair.Key).Append('=').Append(pair.Value).Append('\n');
			}
			return sb.ToString();
		}

		public static Record Parse(int id, string text)
		{
			Record record = new Record(id);
			foreach (string line in text.Split('\n'))
			{
				int eq = line.IndexOf('=');
				if (eq > 0)
				{
					record.values[line.Substring(0, eq)] = line.Substring(eq + 1);
				}
			}
			return record;
		}
	}

	/// <summary>
	/// Reads and writes the state. Records are cached in memory and written through on Save.
	/// </summary>
	public class Store
	{
		private readonly string root;
		private readonly Dictionary<string, Dictionary<int, Record>> records = new Dictionary<string, Dictionary<int, Record>>();

		public Store(string root)
		{
			this.root = root;
			Directory.CreateDirectory(root);
		}

		public string Root
		{
			get { return root; }
		}

		private string PathOf(string kind, int id, string ext)
		{
			string dir = Path.Combine(root, kind);
			Directory.CreateDirectory(dir);
			return Path.Combine(dir, id + ext);
		}

		private Dictionary<int, Record> Kind(string kind)
		{
			Dictionary<int, Record> all;
			if (records.TryGetValue(kind, out all))
			{
				return all;
			}
			all = new Dictionary<int, Record>();
			string dir = Path.Combine(root, kind);
			if (Directory.Exists(dir))
			{
				foreach (string file in Directory.GetFiles(dir, "*.txt"))
				{
					int id;
					if (int.TryParse(Path.GetFileNameWithoutExtension(file), out id))
					{
						all[id] = Record.Parse(id, File.ReadAllText(file));
					}
				}
			}
			records[kind] = all;
			return all;
		}

		public Record Get(string kind, int id)
		{
			Record record;
			return Kind(kind).TryGetValue(id, out record) ? record : null;
		}

		public IEnumerable<Record> All(string kind)
		{
			return Kind(kind).Values.OrderBy(r => r.Id).ToList();
		}

		public Record Create(string kind)
		{
			Record record = new Record(NextId(kind));
			Kind(kind)[record.Id] = record;
			Save(kind, record);
			return record;
		}

		public void Save(string kind, Record record)
		{
			Kind(kind)[record.Id] = record;
			File.WriteAllText(PathOf(kind, record.Id, ".txt"), record.Serialize());
		}

		public void Delete(string kind, int id)
		{
			Kind(kind).Remove(id);
			File.Delete(PathOf(kind, id, ".txt"));
		}

		public int NextId(string kind)
		{
			string file = Path.Combine(root, "counters.txt");
			Record counters = File.Exists(file) ? Record.Parse(0, File.ReadAllText(file)) : new Record(0);
			int next = counters.GetInt(kind) + 1;
			counters.Set(kind, next);
			File.WriteAllText(file, counters.Serialize());
			return next;
		}

		public string ReadText(string kind, long id)
		{
			string file = Path.Combine(root, kind, id + ".dat");
			return File.Exists(file) ? File.ReadAllText(file) : null;
		}

		public void WriteText(string kind, long id, string text)
		{
			Directory.CreateDirectory(Path.Combine(root, kind));
			File.WriteAllText(Path.Combine(root, kind, id + ".dat"), text);
		}

		public List<string> ReadList(string kind, long id)
		{
			string file = Path.Combine(root, kind, id + ".lst");
			if (!File.Exists(file))
			{
				return new List<string>();
			}
			return File.ReadAllLines(file).Where(l => l.Length > 0).ToList();
		}

		public void WriteList(string kind, long id, IEnumerable<string> lines)
		{
			Directory.CreateDirectory(Path.Combine(root, kind));
			File.WriteAllLines(Path.Combine(root, kind, id + ".lst"), lines);
		}

		public void AppendLine(string kind, long id, string line)
		{
			Directory.CreateDirectory(Path.Combine(root, kind));
			File.AppendAllText(Path.Combine(root, kind, id + ".lst"), line.Replace("\n", " ") + "\n");
		}

		/// <summary>
		/// A setting of the server from &lt;data&gt;/settings.txt, written there with its default the
		/// first time it is read, so it can be changed between runs.
		/// </summary>
		public string Setting(string key, string fallback)
		{
			string file = Path.Combine(root, "settings.txt");
			Record settings = File.Exists(file) ? Record.Parse(0, File.ReadAllText(file)) : new Record(0);
			if (!settings.Keys.Contains(key))
			{
				settings.Set(key, fallback);
				File.WriteAllText(file, settings.Serialize());
			}
			return settings.Get(key);
		}
	}
}
