// Stand-in for the game's server: player data (gpd, gpdbn, upd, sps, pdi, ctg, cbg, sgl, pqm, oteu)
// and the defence replays (rsv, rsas, rsar, rgd). A village is kept as the game serializes it
// (Player.SerializeToStringV01) in <data>/players/<id>.dat; the server reads and writes only the
// leading fields of that text (version|id|name|gems|xp|level|crowns|protection|...). The server
// keeps the gem count: what the game spends and collects through the requests changes it, and the
// villages it hands out carry it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GameServer
{
	public partial class Server
	{
		public const int HeaderId = 1;
		public const int HeaderName = 2;
		public const int HeaderGems = 3;
		public const int HeaderLevel = 5;
		public const int HeaderCrowns = 6;
		public const int HeaderProtection = 7;

		private void RegisterPlayers()
		{
			On("gpd gpdbn", GetPlayer);
			On("upd oteu pdi", SavePlayer);
			On("sps", SetPseudo);
			On("ctg cbg pqm", CollectGems);
			On("sgl", SetLanguage);
			On("rsv rsas rsar rgd", Replays);
		}

		public static string Header(string village, int index)
		{
			string[] fields = village.Split(new char[] { '|' }, index + 2);
			return fields.Length > index ? fields[index] : string.Empty;
		}

		public static string WithHeader(string village, int index, string value)
		{
			string[] fields = village.Split(new char[] { '|' }, index + 2);
			if (fields.Length <= index)
			{
				return village;
			}
			fields[index] = value;
			return string.Join("|", fields);
		}

		private string NewPlayerVillage()
		{
			string file = ResourceFile("NewPlayer.txt");
			return file == null ? null : System.IO.File.ReadAllText(file).Trim();
		}

		/// <summary>
		/// The stored village of a player with the server's gem count, or null; read between requests.
		/// </summary>
		public string Village(int id)
		{
			lock (gate)
			{
				string village = Store.ReadText("players", id);
				Record account = Store.Get("accounts", id);
				if (village == null || account == null)
				{
					return null;
				}
				return WithHeader(village, HeaderGems, account.GetInt("gems").ToString());
			}
		}

		public string PlayerName(int id)
		{
			string village = Store.ReadText("players", id);
			return village == null ? string.Empty : Header(village, HeaderName);
		}

		public int PlayerLevel(int id)
		{
			int level;
			string village = Store.ReadText("players", id);
			return village != null && int.TryParse(Header(village, HeaderLevel), out level) ? level : 1;
		}

		public int PlayerCrowns(int id)
		{
			int crowns;
			string village = Store.ReadText("players", id);
			return village != null && int.TryParse(Header(village, HeaderCrowns), out crowns) ? crowns : 0;
		}

		/// <summary>
		/// When the player's shield ends (Player.protectionExpirationInMilliseconds is in ticks / 10000).
		/// </summary>
		public DateTime ProtectionEnd(int id)
		{
			long ms;
			string village = Store.ReadText("players", id);
			if (village == null || !long.TryParse(Header(village, HeaderProtection), out ms) || ms <= 0)
			{
				return DateTime.MinValue;
			}
			return new DateTime(Math.Min(ms * 10000, DateTime.MaxValue.Ticks));
		}

		/// <summary>
		/// Takes the price in gems from the account, or answers that there are not enough.
		/// </summary>
		private void Spend(Record account, int price)
		{
			if (price < 0)
			{
				throw new ErrorReply(Message, "Wrong price");
			}
			if (account.GetInt("gems") < price)
			{
				throw new ErrorReply(Message, "Not enough gems");
			}
			account.Set("gems", account.GetInt("gems") - price);
			Store.Save("accounts", account);
		}

		private void Earn(Record account, int gems)
		{
			account.Set("gems", account.GetInt("gems") + Math.Max(0, gems));
			Store.Save("accounts", account);
		}

		/// <summary>
		/// Adds to one of the account's four crafting-token counts (a pack, a gift's or a chapter's
		/// tokens; -1 a craft that used one), which the replies give back (ExternalFields).
		/// </summary>
		private void AddTokens(Record account, string tokens, int amount)
		{
			account.Set(tokens, account.GetInt(tokens) + amount);
			Store.Save("accounts", account);
		}

		/// <summary>
		/// Stores the village the request carries in "data", if any; it must be the caller's own.
		/// </summary>
		private void SaveVillage(Call call)
		{
			string village = call.Post.ContainsKey("data") ? call.Post["data"] : null;
			if (string.IsNullOrEmpty(village))
			{
				return;
			}
			if (Header(village, HeaderId) != call.Account.Id.ToString())
			{
				throw new ErrorReply(Message, "Not your village");
			}
			Store.WriteText("players", call.Account.Id, WithHeader(village, HeaderGems, call.Account.GetInt("gems").ToString()));
		}

		/// <summary>
		/// The fields Player.UpdateExternalVariables reads, '#'-separated: shield end, guild id and
		/// role, -, gems, builder tokens, league id and type, creation date, league reward, name
		/// changed, gifts, war id and end, ad id, name, test group, game language, master crafting
		/// tokens (hero items, artifacts), war data, chat language, its cooldown, super crafting
		/// tokens (hero items, artifacts).
		/// </summary>
		private string ExternalFields(Record account)
		{
			int id = account.Id;
			DateTime protection = ProtectionEnd(id);
			Record guild = account.GetInt("gid") > 0 ? Store.Get("guilds", account.GetInt("gid")) : null;
			int warId = guild != null ? guild.GetInt("war") : 0;
			Record war = warId > 0 ? Store.Get("wars", warId) : null;
			string gifts = string.Join("^", Store.ReadList("gifts", id));
			string[] fields = new string[]
			{
				Date(protection > DateTime.UtcNow ? protection : DateTime.UtcNow),
				guild != null ? guild.Id.ToString() : "0",
				guild != null ? account.GetInt("role").ToString() : "0",
				PlayerCrowns(id).ToString(),
				account.GetInt("gems").ToString(),
				account.GetInt("builderToken").ToString(),
				LeagueOf(id).ToString(),
				LeagueOf(id).ToString(),
				Date(new DateTime(account.GetLong("created", DateTime.UtcNow.Ticks))),
				account.Get("leagueReward", "0"),
				account.GetInt("pseudoChanged").ToString(),
				gifts,
				warId.ToString(),
				war != null ? Date(new DateTime(war.GetLong("end"))) : Now(),
				string.Empty,
				PlayerName(id),
				account.GetInt("abGroup").ToString(),
				account.Get("gameLanguage"),
				account.GetInt("masterCraftingTokens").ToString(),
				account.GetInt("masterArtifactCraftingTokens").ToString(),
				WarDataOf(account, war),
				account.Get("chatLanguage"),
				ChatLanguageCooldown(account).ToString(),
				account.GetInt("superCraftingTokens").ToString(),
				account.GetInt("superArtifactCraftingTokens").ToString()
			};
			return string.Join("#", fields);
		}

		private string GetPlayer(Call call)
		{
			Record account;
			if (call.Method == "gpd")
			{
				account = Store.Get("accounts", call.Int("playerId"));
			}
			else
			{
				string name = call.Param("playerName");
				account = Store.All("accounts").FirstOrDefault(a => PlayerName(a.Id) == name);
			}
			string village = account == null ? null : Village(account.Id);
			if (village == null)
			{
				throw new ErrorReply(NoData, "No such player");
			}
			string missions = Store.ReadText("missions", account.Id) ?? string.Empty;
			return "1" + ExternalFields(account) + "#" + village + "#" + missions;
		}

		private string SavePlayer(Call call)
		{
			if (call.Method == "pdi")
			{
				return "1";
			}
			SaveVillage(call);
			return "1" + ExternalFields(call.Account);
		}

		/// <summary>
		/// "11" name taken, "12" name refused (empty, too long or on the list in
		/// &lt;data&gt;/offensive.txt), "10" name in use by another player.
		/// </summary>
		private string SetPseudo(Call call)
		{
			string pseudo = call.Param("pseudo") ?? string.Empty;
			string lower = pseudo.ToLowerInvariant();
			string listFile = System.IO.Path.Combine(Store.Root, "offensive.txt");
			IEnumerable<string> refused = System.IO.File.Exists(listFile) ? System.IO.File.ReadAllLines(listFile) : new string[0];
			if (pseudo.Length == 0 || pseudo.Length > 20 || Clean(pseudo) != pseudo
				|| refused.Any(w => w.Trim().Length > 0 && lower.Contains(w.Trim().ToLowerInvariant())))
			{
				return "12";
			}
			if (Store.All("accounts").Any(a => a.Id != call.Account.Id && PlayerName(a.Id).Equals(pseudo, StringComparison.OrdinalIgnoreCase)))
			{
				return "10";
			}
			string village = Store.ReadText("players", call.Account.Id);
			if (village != null)
			{
				Store.WriteText("players", call.Account.Id, WithHeader(village, HeaderName, pseudo));
			}
			call.Account.Set("pseudoChanged", 1);
			Store.Save("accounts", call.Account);
			return "11";
		}

		/// <summary>
		/// ctg: a gem tree gives a number of gems between the two sent; cbg and pqm add the gems sent
		/// (pqm with the village that holds the quest's other rewards, and its crafting tokens).
		/// </summary>
		private string CollectGems(Call call)
		{
			if (call.Method == "ctg")
			{
				int min = Math.Max(0, call.Int("collectedGemsMin"));
				int max = Math.Max(min, call.Int("collectedGemsMax"));
				int gems = random.Next(min, max + 1);
				Earn(call.Account, gems);
				SaveVillage(call);
				return "1" + gems;
			}
			if (call.Method == "pqm")
			{
				AddTokens(call.Account, "masterCraftingTokens", call.Int("collectedHeroItemTokens"));
				AddTokens(call.Account, "masterArtifactCraftingTokens", call.Int("collectedArtifactTokens"));
			}
			Earn(call.Account, call.Int("collectedGems"));
			SaveVillage(call);
			return "1";
		}

		/// <summary>
		/// The chat language may change once an hour; the reply is the end of the wait until the
		/// next change, in seconds since 1970 (0: none), as the game compares it with its clock.
		/// </summary>
		private string SetLanguage(Call call)
		{
			if (call.Param("gameLanguage") != null)
			{
				call.Account.Set("gameLanguage", call.Int("gameLanguage"));
			}
			if (call.Param("chatLanguage") != null && call.Param("chatLanguage") != call.Account.Get("chatLanguage"))
			{
				if (ChatLanguageCooldown(call.Account) > 0)
				{
					return "1" + ChatLanguageCooldown(call.Account);
				}
				call.Account.Set("chatLanguage", call.Int("chatLanguage"));
				call.Account.Set("chatLanguageChanged", DateTime.UtcNow.Ticks);
			}
			Store.Save("accounts", call.Account);
			return "1" + ChatLanguageCooldown(call.Account);
		}

		private static long ChatLanguageCooldown(Record account)
		{
			long changed = account.GetLong("chatLanguageChanged");
			if (changed == 0)
			{
				return 0;
			}
			long end = changed + TimeSpan.FromHours(1).Ticks;
			return end > DateTime.UtcNow.Ticks ? (end - DateTime.UnixEpoch.Ticks) / TimeSpan.TicksPerSecond : 0;
		}

		/// <summary>
		/// The defence replays of a player, a line each (Replay.SerializeToStringV01) in
		/// &lt;data&gt;/replays/&lt;id&gt;.lst; rgd gives them '|'-joined.
		/// </summary>
		private string Replays(Call call)
		{
			int id = call.Account.Id;
			List<string> lines = Store.ReadList("replays", id);
			if (call.Method == "rgd")
			{
				return "1" + string.Join("|", lines);
			}
			if (call.Method == "rsv")
			{
				foreach (string line in (call.Param("data") ?? string.Empty).Split('|'))
				{
					Replay sent = Replay.FromStringV01(line);
					if (line.Length > 0 && !lines.Any(l => Replay.FromStringV01(l).battleId == sent.battleId))
					{
						lines.Add(line);
					}
				}
			}
			else
			{
				long rid = call.Long("rid");
				bool found = false;
				for (int i = 0; i < lines.Count; i++)
				{
					Replay replay = Replay.FromStringV01(lines[i]);
					if (replay.battleId == rid)
					{
						found = true;
						if (call.Method == "rsas")
						{
							replay.seen = true;
						}
						else
						{
							replay.revenged = true;
						}
						StringBuilder sb = new StringBuilder();
						replay.SerializeToStringV01(sb);
						lines[i] = sb.ToString();
					}
				}
				if (!found)
				{
					throw new ErrorReply(NoData, "No such replay");
				}
			}
			Store.WriteList("replays", id, lines);
			return "1";
		}
	}
}
