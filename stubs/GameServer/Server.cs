// Stand-in for the game's server: the HTTP side. It decodes a request the way the game's
// HTTPProtocol encodes it (query "m=..&uid=..&sid=.." plain or base64 in "q"; POST form field "x",
// XOR with GameSettings.PostXorKey and base64, or "p" plain; the body "key>value&key>value") and
// hands it to the handler of its code. Replies are text, status character first, and errors are in
// the game's format (Request.HandleError): '0', the error digit, then the message.
// Files under static/ are served from <data>/static (see StaticFiles). The game's error reports
// and analytics events (posted to reports/ and analytics/, the addresses the program sets) are
// kept each post as a text in <data>/reports and <data>/analytics.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GameServer
{
	/// <summary>
	/// One decoded request: its code, query and body values and the logged-in account, if any.
	/// </summary>
	public class Call
	{
		public string Method;
		public Dictionary<string, string> Query = new Dictionary<string, string>();
		public Dictionary<string, string> Post = new Dictionary<string, string>();
		public Record Account;

		public string Param(string key)
		{
			string value;
			if (Query.TryGetValue(key, out value) || Post.TryGetValue(key, out value))
			{
				return value;
			}
			return null;
		}

		public int Int(string key, int fallback = 0)
		{
			int value;
			return int.TryParse(Param(key), out value) ? value : fallback;
		}

		public long Long(string key, long fallback = 0)
		{
			long value;
			return long.TryParse(Param(key), out value) ? value : fallback;
		}
	}

	/// <summary>
	/// A reply that is an error of the game's format.
	/// </summary>
	public class ErrorReply : Exception
	{
		public readonly int Code;

		public ErrorReply(int code, string message) : base(message)
		{
			Code = code;
		}
	}

	public partial class Server : IDisposable
	{
		public const int SessionExpired = 0;
		public const int BadLogin = 1;
		public const int Locked = 2;
		public const int Message = 3;
		public const int Maintenance = 4;
		public const int NoData = 5;

		private readonly HttpListener listener = new HttpListener();
		private readonly Dictionary<string, Func<Call, string>> handlers = new Dictionary<string, Func<Call, string>>();
		private readonly HashSet<string> withoutSession = new HashSet<string>();
		private readonly object gate = new object();
		private readonly Random random = new Random();
		private Thread thread;

		public readonly Store Store;
		public readonly string ResourcesDir;
		public readonly int Port;

		/// <summary>
		/// The address the server answers on, as the game's BaseUrl holds it.
		/// </summary>
		public string Url
		{
			get { return "http://127.0.0.1:" + Port + "/"; }
		}

		public Server(int port, string dataDir, string resourcesDir)
		{
			Port = port;
			Store = new Store(dataDir);
			ResourcesDir = resourcesDir;
			RegisterAccounts();
			RegisterPlayers();
			RegisterBattles();
			RegisterGuilds();
			RegisterSocial();
			RegisterShop();
			RegisterTables();
			listener.Prefixes.Add(Url);
		}

		private void On(string codes, Func<Call, string> handler, bool needsSession = true)
		{
			foreach (string code in codes.Split(' '))
			{
				handlers[code] = handler;
				if (!needsSession)
				{
					withoutSession.Add(code);
				}
			}
		}

		public void Start()
		{
			BuildStaticFiles();
			listener.Start();
			thread = new Thread(Listen);
			thread.IsBackground = true;
			thread.Start();
		}

		public void Dispose()
		{
			try
			{
				listener.Stop();
				listener.Close();
			}
			catch (ObjectDisposedException)
			{
			}
		}

		private void Listen()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				Task.Run(() => Serve(context));
			}
		}

		private void Serve(HttpListenerContext context)
		{
			byte[] body;
			int status = 200;
			try
			{
				string path = context.Request.Url.AbsolutePath;
				if (path.StartsWith("/static/"))
				{
					body = ReadStatic(path.Substring("/static/".Length));
					if (body == null)
					{
						status = 404;
						body = Encoding.UTF8.GetBytes("not found");
					}
				}
				else if (path.StartsWith("/reports/") || path.StartsWith("/analytics/"))
				{
					body = Encoding.UTF8.GetBytes(KeepPost(path.Split('/')[1], context.Request));
				}
				else
				{
					string form = null;
					if (context.Request.HasEntityBody)
					{
						using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
						{
							form = reader.ReadToEnd();
						}
					}
					body = Encoding.UTF8.GetBytes(Answer(context.Request.Url.Query, form));
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("GameServer: " + e);
				body = Encoding.UTF8.GetBytes("03" + e.Message);
			}
			try
			{
				context.Response.StatusCode = status;
				// each answer closes its connection: one kept open is closed by the listener when idle, which
				// races the next request sent on it (the request fails, "Connection reset by peer")
				context.Response.KeepAlive = false;
				context.Response.ContentType = "text/plain; charset=utf-8";
				context.Response.ContentLength64 = body.Length;
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Keeps a post of the game's error reports or analytics events as a text in <data>/<kind>:
		/// the query, then each posted field "key=value" on a line of its own.
		/// </summary>
		private string KeepPost(string kind, HttpListenerRequest request)
		{
			StringBuilder text = new StringBuilder(request.Url.Query.TrimStart('?'));
			using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
			{
				foreach (string pair in reader.ReadToEnd().Split('&'))
				{
					text.Append('\n').Append(WebUtility.UrlDecode(pair));
				}
			}
			lock (gate)
			{
				Store.WriteText(kind, Store.NextId(kind), text.ToString());
			}
			return "1";
		}

		/// <summary>
		/// The reply to one game request: rawQuery is the URL's query ("?..."), form the
		/// url-encoded POST body or null.
		/// </summary>
		public string Answer(string rawQuery, string form)
		{
			Call call = Decode(rawQuery, form);
			lock (gate)
			{
				try
				{
					string maintenance = MaintenanceMessage();
					if (maintenance != null)
					{
						throw new ErrorReply(Maintenance, maintenance);
					}
					Func<Call, string> handler;
					if (call.Method == null || !handlers.TryGetValue(call.Method, out handler))
					{
						throw new ErrorReply(Message, "Unknown request " + call.Method);
					}
					call.Account = FindSession(call);
					if (call.Account == null && !withoutSession.Contains(call.Method))
					{
						throw new ErrorReply(SessionExpired, "Session expired");
					}
					if (call.Account != null)
					{
						CheckLock(call.Account);
					}
					return handler(call);
				}
				catch (ErrorReply e)
				{
					return "0" + e.Code + e.Message;
				}
			}
		}

		private static Call Decode(string rawQuery, string form)
		{
			Call call = new Call();
			Dictionary<string, string> url = SplitPairs(rawQuery.TrimStart('?'), '&', '=', true);
			string query;
			if (url.TryGetValue("q", out query))
			{
				call.Query = SplitPairs(Encoding.UTF8.GetString(Convert.FromBase64String(query)), '&', '=', false);
			}
			else
			{
				call.Query = url;
			}
			call.Query.TryGetValue("m", out call.Method);

			if (form != null)
			{
				Dictionary<string, string> fields = SplitPairs(form, '&', '=', true);
				string text = null;
				string value;
				if (fields.TryGetValue("x", out value))
				{
					byte[] data = Convert.FromBase64String(value);
					byte[] key = Encoding.UTF8.GetBytes(GameSettings.PostXorKey);
					for (int i = 0; i < data.Length; i++)
					{
						data[i] = (byte)(data[i] ^ key[i % key.Length]);
					}
					text = Encoding.UTF8.GetString(data);
				}
				else if (fields.TryGetValue("p", out value))
				{
					text = value;
				}
				if (text != null)
				{
					call.Post = SplitPairs(text, '&', Request.EQUAL_REPLACEMANT[0], false);
				}
			}
			return call;
		}

		private static Dictionary<string, string> SplitPairs(string text, char pairSeparator, char keySeparator, bool unescape)
		{
			Dictionary<string, string> pairs = new Dictionary<string, string>();
			foreach (string pair in text.Split(pairSeparator))
			{
				int at = pair.IndexOf(keySeparator);
				if (at <= 0)
				{
					continue;
				}
				string key = pair.Substring(0, at);
				string value = pair.Substring(at + 1);
				if (unescape)
				{
					key = WebUtility.UrlDecode(key);
					value = WebUtility.UrlDecode(value);
				}
				pairs[key] = value;
			}
			return pairs;
		}

		/// <summary>
		/// The account whose session the request carries (uid and sid), or null.
		/// </summary>
		private Record FindSession(Call call)
		{
			int uid;
			string sid = call.Param("sid");
			if (!int.TryParse(call.Param("uid"), out uid) || string.IsNullOrEmpty(sid))
			{
				return null;
			}
			Record account = Store.Get("accounts", uid);
			if (account == null || account.Get("session") != sid)
			{
				return null;
			}
			return account;
		}

		/// <summary>
		/// While &lt;data&gt;/maintenance.txt names an end time in the future ("yyyy-MM-dd HH:mm:ss" UTC
		/// on its first line, the message on the second), every request gets the maintenance error
		/// "text#secondsLeft".
		/// </summary>
		private string MaintenanceMessage()
		{
			string file = Path.Combine(Store.Root, "maintenance.txt");
			if (!File.Exists(file))
			{
				return null;
			}
			string[] lines = File.ReadAllLines(file);
			DateTime end;
			if (lines.Length == 0 || !DateTime.TryParse(lines[0], System.Globalization.CultureInfo.InvariantCulture,
				System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out end))
			{
				return null;
			}
			double left = (end - DateTime.UtcNow).TotalSeconds;
			if (left <= 0)
			{
				return null;
			}
			return (lines.Length > 1 ? lines[1] : "Maintenance") + "#" + (int)left;
		}

		/// <summary>
		/// A date as the game's WorldStats.ParseDateTime reads it: "year:month:day:hour:minute:second".
		/// </summary>
		public static string Date(DateTime date)
		{
			return date.Year + ":" + date.Month + ":" + date.Day + ":" + date.Hour + ":" + date.Minute + ":" + date.Second;
		}

		public static string Now()
		{
			return Date(DateTime.UtcNow);
		}

		/// <summary>
		/// Removes the characters the replies use as separators from a text a player typed.
		/// </summary>
		public static string Clean(string text)
		{
			if (text == null)
			{
				return string.Empty;
			}
			StringBuilder sb = new StringBuilder();
			foreach (char c in text)
			{
				if ("#%^|*:;=&>\r\n".IndexOf(c) < 0)
				{
					sb.Append(c);
				}
			}
			return sb.ToString().Trim();
		}
	}
}
