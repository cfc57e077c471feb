// Stand-in for the game's server: server info, logins, sessions and linked accounts
// (gsi, abd, abf, abga, abu, abi, lou, kp, rmp, mmf, sdt, scamp, cfb, agl, lga, cgl, lsa).
// An account is a record in <data>/accounts: device id, linked Facebook id and game-account logins
// with their session secrets, the current session, gems, the server-side player values and the end
// of a lock while another player attacks it.
using System;
using System.Linq;
using TD.Encryption;

namespace GameServer
{
	public partial class Server
	{
		private void RegisterAccounts()
		{
			On("gsi", ServerInfo, false);
			On("abd abf abga abu abi", Login, false);
			On("lou kp", Logout);
			On("rmp", RegisterMobilePlayer, false);
			On("mmf", LinkFacebook);
			On("sdt scamp", StoreDeviceValue);
			On("cfb", CheckFacebook, false);
			On("agl", AddGameAccount);
			On("cgl", CheckGameAccount, false);
			On("lga", ListGameAccounts);
			On("lsa", ListAccounts, false);
		}

		/// <summary>
		/// "1?env#gameServerURL#updateFlag#chatIP": this server's own address (so the game does not
		/// ask again), an update only when the game's version is below the lowest one set in the
		/// settings, and the chat server on this machine.
		/// </summary>
		private string ServerInfo(Call call)
		{
			string env = Store.Setting("environment", "local");
			string minimum = Store.Setting("minimumClientVersion", string.Empty);
			bool update = minimum.Length > 0 && CompareVersions(call.Param("v") ?? string.Empty, minimum) < 0;
			return "1?" + env + "#" + Url + "#" + (update ? 1 : 0) + "#127.0.0.1";
		}

		/// <summary>Compares versions such as "V1.2" or "1.2" by their numbers.</summary>
		private static int CompareVersions(string a, string b)
		{
			string[] x = a.TrimStart('V').Split('.');
			string[] y = b.TrimStart('V').Split('.');
			for (int i = 0; i < Math.Max(x.Length, y.Length); i++)
			{
				int p = 0;
				int q = 0;
				if (i < x.Length)
				{
					int.TryParse(x[i], out p);
				}
				if (i < y.Length)
				{
					int.TryParse(y[i], out q);
				}
				if (p != q)
				{
					return p.CompareTo(q);
				}
			}
			return 0;
		}

		private Record FindAccount(string key, string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return null;
			}
			return Store.All("accounts").FirstOrDefault(a => a.Get(key) == value);
		}

		private Record CreateAccount(string locale)
		{
			Record account = Store.Create("accounts");
			account.Set("deviceid", Secret());
			account.Set("locale", locale ?? string.Empty);
			account.Set("gender", "male");
			account.Set("created", DateTime.UtcNow.Ticks);
			string start = NewPlayerVillage();
			if (start != null)
			{
				int gems;
				int.TryParse(Header(start, HeaderGems), out gems);
				account.Set("gems", gems);
				Store.WriteText("players", account.Id, WithHeader(WithHeader(start, HeaderId, account.Id.ToString()), HeaderGems, gems.ToString()));
			}
			Store.Save("accounts", account);
			return account;
		}

		private string Secret()
		{
			byte[] bytes = new byte[12];
			random.NextBytes(bytes);
			return Convert.ToHexString(bytes).ToLowerInvariant();
		}

		private string Decrypted(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return null;
			}
			try
			{
				return TripleDESCoder.Decrypt(text);
			}
			catch (Exception)
			{
				throw new ErrorReply(Message, "Bad encrypted value");
			}
		}

		/// <summary>
		/// abd finds the account of the device id or creates it with the starting village; abf and
		/// abga need a linked Facebook id or game-account login and its session secret; abu and abi
		/// (user name and password) match no account, as none is ever given one. A game below the
		/// version the settings require is refused, and a locked account gets the lock error.
		/// </summary>
		private string Login(Call call)
		{
			string required = Store.Setting("requiredClientVersion", string.Empty);
			if (required.Length > 0 && CompareVersions(call.Param("v") ?? string.Empty, required) < 0)
			{
				throw new ErrorReply(Message, "Wrong game version");
			}
			Record account = null;
			if (call.Method == "abd")
			{
				string device = call.Param("deviceid");
				if (string.IsNullOrEmpty(device) || device == "null")
				{
					throw new ErrorReply(BadLogin, "No device id");
				}
				account = FindAccount("deviceid", device);
				if (account == null)
				{
					account = CreateAccount(call.Param("locale"));
					account.Set("deviceid", device);
				}
				string fbid = call.Param("fbid");
				if (!string.IsNullOrEmpty(fbid) && fbid != "-1" && account.Get("fbid").Length == 0 && FindAccount("fbid", fbid) == null)
				{
					account.Set("fbid", fbid);
				}
			}
			else if (call.Method == "abf")
			{
				account = FindAccount("fbid", call.Param("fbid"));
				if (account == null || account.Get("fbsession") != (call.Param("session") ?? string.Empty))
				{
					throw new ErrorReply(BadLogin, "Unknown Facebook account");
				}
			}
			else if (call.Method == "abga")
			{
				account = FindAccount("ga." + call.Param("platform"), Decrypted(call.Param("login")));
				if (account == null || account.Get("gasession") != (call.Param("session") ?? string.Empty))
				{
					throw new ErrorReply(BadLogin, "Unknown game account");
				}
			}
			else
			{
				throw new ErrorReply(BadLogin, "Wrong user name or password");
			}

			CheckLock(account);
			if (call.Param("locale") != null)
			{
				account.Set("locale", call.Param("locale"));
			}
			account.Set("session", Secret());
			account.Set("lastLogin", DateTime.UtcNow.Ticks);
			// the game's version, which the replays of the player's attacks carry
			account.Set("version", call.Param("v") ?? string.Empty);
			Store.Save("accounts", account);

			int gifts = Store.ReadList("gifts", account.Id).Count;
			return "1" + account.Id + "#" + account.Get("session") + "#" + Now() + "#" + account.Get("gender") + "#"
				+ account.GetInt("chatBan") + "#" + account.GetInt("buys") + "#" + gifts + "#" + account.Get("locale") + "#"
				+ Date(SeasonEnd()) + "#" + GameParams();
		}

		/// <summary>
		/// A player is locked while another attacks it: the attack's start (ubd in state Attacking,
		/// sent again every 30 s of the battle) locks the defender for the seconds set in the
		/// settings, its end lets go.
		/// </summary>
		private void LockDefender(int id, bool attacking)
		{
			Record defender = Store.Get("accounts", id);
			if (defender != null)
			{
				defender.Set("lockedUntil", attacking ? DateTime.UtcNow.AddSeconds(int.Parse(Store.Setting("attackLockSeconds", "60"))).Ticks : 0);
				Store.Save("accounts", defender);
			}
		}

		/// <summary>
		/// Until the lock's end, the account's logins and requests get the lock error "serverTime#expiry".
		/// </summary>
		private void CheckLock(Record account)
		{
			DateTime until = new DateTime(account.GetLong("lockedUntil"), DateTimeKind.Utc);
			if (until > DateTime.UtcNow)
			{
				throw new ErrorReply(Locked, Now() + "#" + Date(until));
			}
		}

		/// <summary>
		/// Seasons run back to back from 2014-01-01 for the number of days set in the settings.
		/// </summary>
		private DateTime SeasonEnd()
		{
			int days = int.Parse(Store.Setting("seasonDays", "14"));
			DateTime start = new DateTime(2014, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			long seasons = (DateTime.UtcNow - start).Ticks / TimeSpan.FromDays(days).Ticks + 1;
			return start.AddDays(seasons * days);
		}

		/// <summary>
		/// GameParams.FromString: war bonus min and max, season bonus min and max, the level
		/// difference of an even fight and the lowest level worth gold, from the settings.
		/// </summary>
		private string GameParams()
		{
			return Store.Setting("gameParams", "0.5^1.5^0.5^1.5^5^3");
		}

		private string Logout(Call call)
		{
			call.Account.Set("session", string.Empty);
			Store.Save("accounts", call.Account);
			return "1";
		}

		/// <summary>
		/// "1#deviceId#playerId#sessionFB#sessionGA": a new account, its Facebook id and game-account
		/// login linked when given, each with a new session secret.
		/// </summary>
		private string RegisterMobilePlayer(Call call)
		{
			string fbid = Decrypted(call.Param("fbid"));
			string login = Decrypted(call.Param("gaid"));
			string platform = call.Param("platform");
			if (fbid != null && FindAccount("fbid", fbid) != null)
			{
				throw new ErrorReply(Message, "Facebook account already registered");
			}
			if (login != null && FindAccount("ga." + platform, login) != null)
			{
				throw new ErrorReply(Message, "Game account already registered");
			}
			Record account = CreateAccount(call.Param("locale"));
			if (fbid != null)
			{
				account.Set("fbid", fbid);
				account.Set("fbsession", Secret());
			}
			if (login != null)
			{
				account.Set("ga." + platform, login);
				account.Set("gasession", Secret());
			}
			Store.Save("accounts", account);
			return "1#" + account.Get("deviceid") + "#" + account.Id + "#" + account.Get("fbsession") + "#" + account.Get("gasession");
		}

		private string LinkFacebook(Call call)
		{
			string fbid = Decrypted(call.Param("fbid"));
			Record owner = FindAccount("fbid", fbid);
			if (fbid == null || (owner != null && owner.Id != call.Account.Id))
			{
				throw new ErrorReply(Message, "Facebook account in use");
			}
			call.Account.Set("fbid", fbid);
			if (call.Account.Get("fbsession").Length == 0)
			{
				call.Account.Set("fbsession", Secret());
			}
			Store.Save("accounts", call.Account);
			return "1#" + call.Account.Get("fbsession");
		}

		private string StoreDeviceValue(Call call)
		{
			if (call.Method == "sdt")
			{
				call.Account.Set("deviceToken", call.Param("data"));
			}
			else
			{
				call.Account.Set("campaign", call.Param("campaign") + " " + call.Param("data"));
			}
			Store.Save("accounts", call.Account);
			return "1";
		}

		private string OwnerLine(Record account)
		{
			if (account == null)
			{
				throw new ErrorReply(NoData, "No account");
			}
			return "1#" + account.Id + "#" + PlayerName(account.Id) + "#" + PlayerLevel(account.Id);
		}

		private string CheckFacebook(Call call)
		{
			return OwnerLine(FindAccount("fbid", Decrypted(call.Param("fbid"))));
		}

		private string CheckGameAccount(Call call)
		{
			return OwnerLine(FindAccount("ga." + call.Param("platform"), Decrypted(call.Param("login"))));
		}

		private string AddGameAccount(Call call)
		{
			string key = "ga." + call.Param("platform");
			string login = Decrypted(call.Param("login"));
			Record owner = FindAccount(key, login);
			if (login == null || (owner != null && owner.Id != call.Account.Id))
			{
				throw new ErrorReply(Message, "Game account in use");
			}
			call.Account.Set(key, login);
			if (call.Account.Get("gasession").Length == 0)
			{
				call.Account.Set("gasession", Secret());
			}
			Store.Save("accounts", call.Account);
			return "1";
		}

		/// <summary>
		/// "1#enc(fbid or -1)#platform#enc(login)...".
		/// </summary>
		private string ListGameAccounts(Call call)
		{
			Record account = call.Account;
			string reply = "1#" + TripleDESCoder.Encrypt(account.Get("fbid").Length > 0 ? account.Get("fbid") : "-1");
			foreach (string key in account.Keys.Where(k => k.StartsWith("ga.")).ToList())
			{
				reply += "#" + key.Substring(3) + "#" + TripleDESCoder.Encrypt(account.Get(key));
			}
			return reply;
		}

		/// <summary>
		/// "1#count#facebookPlayerId#devicePlayerId#mobileFacebookId#session" for a device id and a
		/// Facebook id.
		/// </summary>
		private string ListAccounts(Call call)
		{
			Record byFacebook = FindAccount("fbid", call.Param("fbid"));
			Record byDevice = FindAccount("deviceid", call.Param("deviceid"));
			int count = (byFacebook != null ? 1 : 0) + (byDevice != null && byDevice != byFacebook ? 1 : 0);
			return "1#" + count + "#" + (byFacebook != null ? byFacebook.Id : 0) + "#" + (byDevice != null ? byDevice.Id.ToString() : "0")
				+ "#" + (byDevice != null ? byDevice.Get("fbid") : string.Empty) + "#" + (byFacebook != null ? byFacebook.Get("fbsession") : string.Empty);
		}
	}
}
