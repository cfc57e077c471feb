// Stand-in for the game's server: guilds (ggd, ggl, cgd, ugd, jg, lg, fg, dg, ag, dong, gdt, sgm,
// spp, gmlg, gghf, gst, gls, gglog, grfw, gsw, ggr), guild wars (cgw, gaw, ggw, ggmwd, gwmp, gsmp,
// gtw); guild quests are in GuildQuests.cs. A guild is a record in <data>/guilds; its members are the
// accounts whose "gid" names it ("role": 1 master, 2 officer, 0 member, -1 asking to join); its log
// is <data>/guildlogs/<id>.lst (GuildLog.Entity lines); a war is a record in <data>/wars.
using System;
using System.Collections.Generic;
using System.Linq;
using SOLNOZO.Model;

namespace GameServer
{
	public partial class Server
	{
		private void RegisterGuilds()
		{
			On("ggd", GetGuild);
			On("ggl fg", ListGuilds);
			On("cgd", CreateGuild);
			On("ugd sgm grfw", UpdateGuild);
			On("jg", JoinGuild);
			On("lg ag spp gmlg", ChangeMember);
			On("dg", DisbandGuild);
			On("dong gdt", Donate);
			On("gglog", GuildLogText);
			On("gst gls gsw gghf ggr", Seasons);
			On("cgw gaw ggw ggmwd gwmp gsmp gtw", Wars);
			RegisterGuildQuests();
		}

		private Record Guild(int id)
		{
			Record guild = id > 0 ? Store.Get("guilds", id) : null;
			if (guild == null)
			{
				throw new ErrorReply(NoData, "No such guild");
			}
			return guild;
		}

		private List<Record> Members(int guildId, bool withPending)
		{
			return Store.All("accounts").Where(a => a.GetInt("gid") == guildId && (withPending || a.GetInt("role") >= 0)).ToList();
		}

		private int GuildCrowns(int guildId)
		{
			return Members(guildId, false).Sum(a => PlayerCrowns(a.Id));
		}

		/// <summary>
		/// The caller's guild, which the caller must lead (master, or officer when allowed).
		/// </summary>
		private Record OwnGuild(Call call, int guildId, bool officerAllowed)
		{
			Record guild = Guild(guildId);
			int role = call.Account.GetInt("role");
			if (call.Account.GetInt("gid") != guild.Id || !(role == 1 || (officerAllowed && role == 2)))
			{
				throw new ErrorReply(Message, "Not allowed");
			}
			return guild;
		}

		private void Log(int guildId, GuildLog.Entity.EventType type, Record who, params string[] arguments)
		{
			GuildLog.Entity.Gender gender = who.Get("gender") == "female" ? GuildLog.Entity.Gender.Female : GuildLog.Entity.Gender.Male;
			string[] all = new string[] { PlayerName(who.Id) }.Concat(arguments).ToArray();
			GuildLog.Entity entry = new GuildLog.Entity(type, DateTime.UtcNow, gender, all);
			List<string> lines = Store.ReadList("guildlogs", guildId);
			lines.Add(entry.SerializeToString());
			Store.WriteList("guildlogs", guildId, lines.Skip(Math.Max(0, lines.Count - 50)));
		}

		/// <summary>
		/// The '^'-separated head of a guild as Guild.FromStringV01 reads it. Its protection and cooldown
		/// ended a second ago: the game's clock runs from the login's whole second, so "now" could still be ahead of it.
		/// </summary>
		private string GuildHead(Record guild)
		{
			List<Record> members = Members(guild.Id, true);
			Record war = GuildWar(guild);
			Record run = ActiveRun(guild);
			string enemy = string.Empty;
			if (war != null)
			{
				Record other = Store.Get("guilds", war.GetInt("attacker") == guild.Id ? war.GetInt("receiver") : war.GetInt("attacker"));
				enemy = other != null ? other.Get("name") : string.Empty;
			}
			string[] fields = new string[]
			{
				guild.Id.ToString(), GuildCrowns(guild.Id).ToString(), guild.Get("name"), guild.GetInt("emblem").ToString(),
				guild.GetInt("minCrowns").ToString(), guild.GetInt("private").ToString(), MaxMembers().ToString(),
				members.Count(a => a.GetInt("role") >= 0).ToString(), members.Count(a => a.GetInt("role") < 0).ToString(),
				Date(DateTime.UtcNow.AddSeconds(-1)), Date(DateTime.UtcNow.AddSeconds(-1)),
				guild.GetLong("don.0").ToString(), guild.GetLong("don.2").ToString(), guild.GetLong("don.1").ToString(),
				Math.Max(1, guild.GetInt("donLevel.0")).ToString(), Math.Max(1, guild.GetInt("donLevel.2")).ToString(), Math.Max(1, guild.GetInt("donLevel.1")).ToString(),
				guild.Get("message"), guild.GetInt("score").ToString(), "0", GuildCrowns(guild.Id).ToString(),
				guild.GetInt("war").ToString(), GuildRank(guild.Id).ToString(), "0", "0", guild.GetInt("country").ToString(), "0", "0",
				run != null ? run.Get("quest") : "0", guild.GetLong("xp").ToString(), GuildLevel(guild.GetLong("xp")).ToString(), guild.GetInt("ready").ToString(), enemy,
				war != null ? Date(new DateTime(war.GetLong("end"))) : Now()
			};
			return string.Join("^", fields);
		}

		private int MaxMembers()
		{
			return int.Parse(Store.Setting("guildMaxMembers", "50"));
		}

		private int GuildRank(int guildId)
		{
			List<int> order = Store.All("guilds").OrderByDescending(g => GuildCrowns(g.Id)).Select(g => g.Id).ToList();
			return order.IndexOf(guildId) + 1;
		}

		private string GetGuild(Call call)
		{
			Record guild = Guild(call.Int("guildId"));
			List<string> rows = new List<string>();
			foreach (Record member in Members(guild.Id, true))
			{
				rows.Add(member.Id + "^" + PlayerCrowns(member.Id) + "^" + PlayerName(member.Id) + "^" + member.GetInt("role") + "^"
					+ PlayerCrowns(member.Id) + "^1^" + LeagueOf(member.Id) + "^" + Date(new DateTime(member.GetLong("lastLogin", DateTime.UtcNow.Ticks)))
					+ "^" + member.GetInt("requestedTroops", -1));
			}
			return "1" + GuildHead(guild) + "#" + string.Join("%", rows);
		}

		/// <summary>
		/// ggl: the guilds open to the crowns sent (start, number); fg: those whose name holds the
		/// text sent. Both filter private/public as asked.
		/// </summary>
		private string ListGuilds(Call call)
		{
			int privacy = call.Int("privateGuild", -1);
			IEnumerable<Record> guilds = Store.All("guilds").Where(g => privacy < 0 || g.GetInt("private") == privacy);
			if (call.Method == "fg")
			{
				string text = (call.Param("guildName") ?? string.Empty).ToLowerInvariant();
				guilds = guilds.Where(g => g.Get("name").ToLowerInvariant().Contains(text));
			}
			else
			{
				int crowns = call.Int("crowns");
				int number = call.Int("number", 20);
				guilds = guilds.Where(g => g.GetInt("minCrowns") <= crowns && Members(g.Id, false).Count < MaxMembers())
					.OrderByDescending(g => GuildCrowns(g.Id)).Skip(Math.Max(0, call.Int("start"))).Take(number > 0 ? number : 20);
			}
			return "1" + string.Join("%", guilds.Select(GuildHead));
		}

		private string CreateGuild(Call call)
		{
			string name = Clean(call.Param("guildName"));
			if (call.Account.GetInt("gid") > 0 && call.Account.GetInt("role") >= 0)
			{
				throw new ErrorReply(Message, "Already in a guild");
			}
			if (name.Length == 0 || Store.All("guilds").Any(g => g.Get("name").Equals(name, StringComparison.OrdinalIgnoreCase)))
			{
				throw new ErrorReply(Message, "Guild name taken");
			}
			Record guild = Store.Create("guilds");
			guild.Set("name", name);
			guild.Set("emblem", call.Int("emblemId"));
			guild.Set("minCrowns", call.Int("minCrowns"));
			guild.Set("private", call.Int("privateGuild"));
			guild.Set("country", call.Int("country"));
			Store.Save("guilds", guild);
			call.Account.Set("gid", guild.Id);
			call.Account.Set("role", 1);
			Store.Save("accounts", call.Account);
			Log(guild.Id, GuildLog.Entity.EventType.Join, call.Account);
			return "1" + guild.Id;
		}

		private string UpdateGuild(Call call)
		{
			int guildId = call.Method == "grfw" ? call.Int("guildID") : call.Int("guildId");
			Record guild = OwnGuild(call, guildId, call.Method == "sgm");
			if (call.Method == "sgm")
			{
				guild.Set("message", Clean(call.Param("message")));
				Log(guild.Id, GuildLog.Entity.EventType.WriteMessage, call.Account);
			}
			else if (call.Method == "grfw")
			{
				guild.Set("ready", call.Int("status"));
			}
			else
			{
				string name = Clean(call.Param("guildName"));
				if (name.Length > 0 && Store.All("guilds").Any(g => g.Id != guild.Id && g.Get("name").Equals(name, StringComparison.OrdinalIgnoreCase)))
				{
					throw new ErrorReply(Message, "Guild name taken");
				}
				if (name.Length > 0)
				{
					guild.Set("name", name);
				}
				guild.Set("emblem", call.Int("emblemId"));
				guild.Set("minCrowns", call.Int("minCrowns"));
				guild.Set("private", call.Int("privateGuild"));
				guild.Set("country", call.Int("country"));
				guild.Set("ready", call.Int("wars"));
				Log(guild.Id, GuildLog.Entity.EventType.Update, call.Account, guild.Get("name"), guild.Get("emblem"), guild.Get("minCrowns"), guild.Get("private"));
			}
			Store.Save("guilds", guild);
			return "1";
		}

		/// <summary>
		/// A public guild takes the player at once, a private one as asking to join (role -1); the
		/// player needs the guild's least crowns and a free place.
		/// </summary>
		private string JoinGuild(Call call)
		{
			Record guild = Guild(call.Int("guildId"));
			if (call.Account.GetInt("gid") > 0 && call.Account.GetInt("role") >= 0)
			{
				throw new ErrorReply(Message, "Already in a guild");
			}
			if (PlayerCrowns(call.Account.Id) < guild.GetInt("minCrowns"))
			{
				throw new ErrorReply(Message, "Not enough crowns");
			}
			if (Members(guild.Id, false).Count >= MaxMembers())
			{
				throw new ErrorReply(Message, "Guild full");
			}
			bool asking = guild.GetInt("private") == 1;
			call.Account.Set("gid", guild.Id);
			call.Account.Set("role", asking ? -1 : 0);
			Store.Save("accounts", call.Account);
			if (!asking)
			{
				Log(guild.Id, GuildLog.Entity.EventType.Join, call.Account);
			}
			return "1";
		}

		private void Drop(Record member)
		{
			member.Set("gid", 0);
			member.Set("role", 0);
			member.Set("requestedTroops", -1);
			Store.Save("accounts", member);
		}

		/// <summary>
		/// lg: leave (own id), or kick / deny (officer); ag: accept one asking (officer); spp: set a
		/// member's role (master; giving the lead makes the master an officer); gmlg: the master (playerId) leaves and an officer takes the guild.
		/// </summary>
		private string ChangeMember(Call call)
		{
			Record guild = Guild(call.Int("guildId"));
			Record member = Store.Get("accounts", call.Int("playerId"));
			if (member == null || member.GetInt("gid") != guild.Id)
			{
				throw new ErrorReply(Message, "Not a member");
			}
			bool self = member.Id == call.Account.Id;
			if (call.Method == "lg" && self)
			{
				if (member.GetInt("role") == 1 && Members(guild.Id, false).Count > 1)
				{
					throw new ErrorReply(Message, "Hand the guild over first");
				}
				Drop(member);
				Log(guild.Id, GuildLog.Entity.EventType.Leave, member);
				if (Members(guild.Id, false).Count == 0)
				{
					DisbandGuild(guild);
				}
				return "1";
			}
			if (call.Method == "gmlg")
			{
				OwnGuild(call, guild.Id, false);
				// the game sends the master's own id; an officer (the game lets no master leave without one) takes the guild
				Record heir = Members(guild.Id, false).FirstOrDefault(a => a.GetInt("role") == 2);
				if (!self || heir == null)
				{
					throw new ErrorReply(Message, "Name an officer first");
				}
				heir.Set("role", 1);
				Store.Save("accounts", heir);
				Drop(call.Account);
				Log(guild.Id, GuildLog.Entity.EventType.LeaderLeave, call.Account, PlayerName(heir.Id));
				return "1";
			}
			if (call.Method == "spp")
			{
				OwnGuild(call, guild.Id, false);
				int role = call.Int("promotion");
				if (self || member.GetInt("role") < 0 || role < 0 || role > 2)
				{
					throw new ErrorReply(Message, "Not allowed");
				}
				member.Set("role", role);
				Store.Save("accounts", member);
				if (role == 1)
				{
					call.Account.Set("role", 2);
					Store.Save("accounts", call.Account);
				}
				Log(guild.Id, GuildLog.Entity.EventType.Promote, call.Account, PlayerName(member.Id), role.ToString());
				return "1";
			}
			OwnGuild(call, guild.Id, true);
			if (member.GetInt("role") == 1 || (member.GetInt("role") == 2 && call.Account.GetInt("role") != 1))
			{
				throw new ErrorReply(Message, "Not allowed");
			}
			if (call.Method == "ag")
			{
				if (member.GetInt("role") >= 0)
				{
					throw new ErrorReply(Message, "Already a member");
				}
				member.Set("role", 0);
				Store.Save("accounts", member);
				Log(guild.Id, GuildLog.Entity.EventType.Accept, call.Account, PlayerName(member.Id));
				return "1";
			}
			bool asking = member.GetInt("role") < 0;
			Drop(member);
			Log(guild.Id, asking ? GuildLog.Entity.EventType.Deny : GuildLog.Entity.EventType.Kick, call.Account, PlayerName(member.Id));
			return "1";
		}

		private string DisbandGuild(Call call)
		{
			DisbandGuild(OwnGuild(call, call.Int("guildId"), false));
			return "1";
		}

		private void DisbandGuild(Record guild)
		{
			foreach (Record member in Members(guild.Id, true))
			{
				Drop(member);
			}
			Store.Delete("guilds", guild.Id);
		}

		/// <summary>
		/// dong: a member gives resources to one of the three donation kinds (the village with the
		/// resources taken comes along); one donation a day. The reply is empty, or the time of the
		/// next one when the day's is given already. gdt: the next donation times of the three kinds.
		/// </summary>
		private string Donate(Call call)
		{
			if (call.Method == "gdt")
			{
				return "1" + NextDonation(call.Account, 0) + "^" + NextDonation(call.Account, 1) + "^" + NextDonation(call.Account, 2);
			}
			Record guild = Guild(call.Int("guildId"));
			int kind = call.Int("donationtType");
			if (call.Account.GetInt("gid") != guild.Id || call.Account.GetInt("role") < 0 || kind < 0 || kind > 2)
			{
				throw new ErrorReply(Message, "Not allowed");
			}
			if (NextDonation(call.Account, kind) != "0")
			{
				return "1" + NextDonation(call.Account, kind);
			}
			SaveVillage(call);
			guild.Set("don." + kind, guild.GetLong("don." + kind) + Math.Max(0, call.Long("donationValue")));
			guild.Set("donLevel." + kind, Math.Max(guild.GetInt("donLevel." + kind), call.Int("donationLevel")));
			Store.Save("guilds", guild);
			call.Account.Set("donated." + kind, DateTime.UtcNow.Ticks);
			call.Account.Set("gave." + kind, call.Account.GetLong("gave." + kind) + Math.Max(0, call.Long("donationValue")));
			Store.Save("accounts", call.Account);
			return "1";
		}

		/// <summary>When the account may give to the guild again, "0" if now.</summary>
		private static string NextDonation(Record account, int kind)
		{
			DateTime next = new DateTime(account.GetLong("donated." + kind)).AddDays(1);
			return next > DateTime.UtcNow ? Date(next) : "0";
		}

		private string GuildLogText(Call call)
		{
			int guildId = call.Account.GetInt("gid");
			if (guildId <= 0 || call.Account.GetInt("role") < 0)
			{
				throw new ErrorReply(NoData, "No guild");
			}
			return "1" + string.Join("*", Store.ReadList("guildlogs", guildId));
		}

		/// <summary>
		/// All guilds are in one bucket (1; the game takes 0 for none), of the first league. gst: the bucket's guilds as Guild.FromStringForSeason
		/// reads them; gls: the bucket list; gsw: no season winners kept; gghf: the members' hall of
		/// fame (their wars fought and stars won, gold, beer and troops given, crowns); ggr: the war
		/// score of the caller's guild.
		/// </summary>
		private string Seasons(Call call)
		{
			switch (call.Method)
			{
				case "gst":
					return "1" + string.Join("%", Store.All("guilds").OrderByDescending(g => g.GetInt("score")).Select(g =>
						g.GetInt("emblem") + "^" + g.Id + "^" + g.Get("name") + "^" + g.GetInt("score") + "^" + g.GetInt("war") + "^" + Now() + "^" + Now()
						+ "^^" + g.GetInt("ready")));
				case "gls":
					return "11^1^0^" + Store.All("guilds").Count();
				case "gghf":
					int guildId = call.Int("guildId");
					return "1" + string.Join("%", Members(guildId, false).Select(m =>
					{
						List<Record> wars = Store.All("wars").Where(w => w.GetInt("used." + m.Id) > 0).ToList();
						return m.Id + "^" + PlayerName(m.Id) + "^1^" + guildId + ":0:" + wars.Count + ":" + (m.GetLong("gave.0") + m.GetLong("gave.1")) + ":" + m.GetLong("gave.2")
							+ ":" + m.GetInt("gaveUnits") + "^" + wars.Sum(w => w.GetInt("att." + m.Id)) + ":0:0:" + PlayerCrowns(m.Id);
					}));
				case "ggr":
					Record guild = call.Account.GetInt("gid") > 0 ? Store.Get("guilds", call.Account.GetInt("gid")) : null;
					return "1" + (guild != null ? guild.GetInt("score") : 0);
				default:
					return "1";
			}
		}

		private Record CurrentWar(Record account)
		{
			Record guild = account.GetInt("gid") > 0 && account.GetInt("role") >= 0 ? Store.Get("guilds", account.GetInt("gid")) : null;
			return guild != null ? GuildWar(guild) : null;
		}

		/// <summary>The guild's war going on; one over is ended first (EndWar).</summary>
		private Record GuildWar(Record guild)
		{
			Record war = guild.GetInt("war") > 0 ? Store.Get("wars", guild.GetInt("war")) : null;
			if (war != null && new DateTime(war.GetLong("end")) <= DateTime.UtcNow)
			{
				EndWar(war);
				return null;
			}
			return war;
		}

		private void EndWar(Record war)
		{
			foreach (string side in new string[] { "attacker", "receiver" })
			{
				Record guild = Store.Get("guilds", war.GetInt(side));
				if (guild != null && guild.GetInt("war") == war.Id)
				{
					guild.Set("war", 0);
					guild.Set("score", guild.GetInt("score") + war.GetInt(side + "Score"));
					Store.Save("guilds", guild);
					WarGifts(guild, Gift.GiftType.GuildWarEnd, Gift.SerializeGiftWarEnd(war.Id, guild.Id, 0));
				}
			}
		}

		/// <summary>The news of a war's start (its war horns) or end, a gift from the server to each member.</summary>
		private void WarGifts(Record guild, Gift.GiftType type, string content)
		{
			foreach (Record member in Members(guild.Id, false))
			{
				AddGift(member.Id, 0, type, content);
			}
		}

		/// <summary>
		/// A member's war data as WarData.FromString reads it: attacks left|attacks in all|attacks|
		/// stars|town hall level.
		/// </summary>
		private string WarDataOf(Record account, Record war)
		{
			int all = int.Parse(Store.Setting("warAttacks", "3"));
			int used = war != null ? war.GetInt("used." + account.Id) : 0;
			int stars = war != null ? war.GetInt("att." + account.Id) : 0;
			return Math.Max(0, all - used) + "|" + all + "||" + stars + "|" + PlayerLevel(account.Id);
		}

		private string WarText(Record war)
		{
			Record a = Store.Get("guilds", war.GetInt("attacker"));
			Record r = Store.Get("guilds", war.GetInt("receiver"));
			string[] fields = new string[]
			{
				war.Id.ToString(), war.GetInt("attacker").ToString(), war.GetInt("receiver").ToString(),
				a != null ? a.Get("name") : string.Empty, r != null ? r.Get("name") : string.Empty,
				war.GetInt("attackerScore").ToString(), war.GetInt("receiverScore").ToString(), "0", "0", "0", "0",
				a != null ? a.GetInt("emblem").ToString() : "0", r != null ? r.GetInt("emblem").ToString() : "0", "0", "0",
				Date(new DateTime(war.GetLong("end"))), string.Empty
			};
			return string.Join("|", fields);
		}

		/// <summary>
		/// cgw: a 48-hour war between two guilds ("1" + GuildCreationResult digit), whose members get the
		/// news of its start, and of its end once over (EndWar); gaw and ggw: the
		/// wars of a guild (GuildWar.FromStringV01); ggmwd, gwmp, gsmp: members' war data and
		/// points; gtw: three guilds ready for war, the choice the game shows, or none when fewer are
		/// ("1" + SearchGuildResponse digit + ...).
		/// </summary>
		private string Wars(Call call)
		{
			switch (call.Method)
			{
				case "cgw":
				{
					Record own = Store.Get("guilds", call.Int("gid1"));
					Record other = Store.Get("guilds", call.Int("gid2"));
					if (own == null || own.Id != call.Account.GetInt("gid") || call.Account.GetInt("role") < 1)
					{
						return "11";
					}
					if (other == null || other.Id == own.Id)
					{
						return "12";
					}
					if (CurrentWar(call.Account) != null)
					{
						return "13";
					}
					Record otherMember = Members(other.Id, false).FirstOrDefault();
					if (otherMember != null && CurrentWar(otherMember) != null)
					{
						return "14";
					}
					Record war = Store.Create("wars");
					war.Set("attacker", own.Id);
					war.Set("receiver", other.Id);
					war.Set("start", DateTime.UtcNow.Ticks);
					war.Set("end", DateTime.UtcNow.AddHours(48).Ticks);
					Store.Save("wars", war);
					own.Set("war", war.Id);
					other.Set("war", war.Id);
					Store.Save("guilds", own);
					Store.Save("guilds", other);
					foreach (Record side in new Record[] { own, other })
					{
						WarGifts(side, Gift.GiftType.GuildWarStart, Gift.SerializeGiftGuildWarStart(war.Id, side.Id.ToString(), int.Parse(Store.Setting("warAttacks", "3")), side.Get("name")));
					}
					return "10";
				}
				case "gaw":
				{
					int guildId = call.Int("guildId");
					List<Record> wars = Store.All("wars").Where(w => w.GetInt("attacker") == guildId || w.GetInt("receiver") == guildId).ToList();
					if (wars.Count == 0)
					{
						throw new ErrorReply(NoData, "No wars");
					}
					return "1" + string.Join("#", wars.Select(WarText));
				}
				case "ggw":
				{
					Record war = Store.Get("wars", call.Int("warId"));
					if (war == null)
					{
						throw new ErrorReply(NoData, "No such war");
					}
					return "1" + WarText(war) + "^" + war.GetInt("att." + call.Account.Id);
				}
				case "ggmwd":
				{
					Record war = CurrentWar(call.Account);
					return "1" + string.Join("%", Members(call.Int("guildId"), false).Select(m =>
					{
						string[] w = WarDataOf(m, war).Split('|');
						return m.Id + "^" + w[3] + "^" + w[0] + "^" + w[1] + "^" + w[4] + "^" + PlayerName(m.Id) + "^" + PlayerLevel(m.Id);
					}));
				}
				case "gwmp":
				{
					Record war = Store.Get("wars", call.Int("warId"));
					int all = int.Parse(Store.Setting("warAttacks", "3"));
					return "1" + string.Join("%", Members(call.Int("guildId"), false).Select(m =>
						m.Id + "^" + (war != null ? war.GetInt("att." + m.Id) : 0) + "^0^" + PlayerName(m.Id) + "^"
						+ Math.Max(0, all - (war != null ? war.GetInt("used." + m.Id) : 0)) + ";" + all));
				}
				case "gsmp":
				{
					Record war = Store.Get("wars", call.Int("warId"));
					return "1" + (war != null ? war.GetInt("att." + call.Int("playerId")) : 0);
				}
				default:
				{
					Record own = Guild(call.Int("guildID"));
					if (CurrentWar(call.Account) != null)
					{
						return "13";
					}
					List<Record> ready = Store.All("guilds").Where(g => g.Id != own.Id && g.GetInt("ready") >= 1 && g.GetInt("war") == 0).ToList();
					if (ready.Count < 3)
					{
						return "11";
					}
					return "10" + "0.5|" + Date(DateTime.UtcNow.AddMinutes(10)) + "|" + string.Join("%", ready.Take(3).Select(g =>
						g.GetInt("emblem") + "^" + g.Id + "^" + g.Get("name") + "^" + g.GetInt("score") + "^0^0^0^" + Members(g.Id, false).Count
						+ "^" + MaxMembers() + "^" + Members(g.Id, true).Count(m => m.GetInt("role") < 0) + "^" + GuildRank(g.Id)));
				}
			}
		}
	}
}
