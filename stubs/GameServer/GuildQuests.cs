// Stand-in for the game's server: guild quests (ggql, ggqi, ggqd, sgq, cgq, gcgqp, ggqp, ggqm,
// ggqmv, fgqm, cgqml, ggqmll, ggqcl, ggqal, ggqrt). A quest is defined in
// Resources/GuildQuests/<id>.txt: its first line as GuildQuestInfo.fromString reads it, its second
// the map as GuildQuestMap.FromString reads it (nodes "x:y:type:experience:mapIndex..." joined by
// '$', '|', the connections). A started quest (a run) is a record in <data>/guildquests: guild,
// quest, difficulty, state (GuildQuestProgress.State), start, end and, per map node n, its defender
// (a stored player outside the guild, chosen at the start), attacks, best stars, destroyed share,
// finished flag, destroyed buildings and lock (player, end). The guild's "questRun" names its
// active run, its "questBest" the highest difficulty open per quest, its "xp" the experience of
// its finished quests. The attacks on a run are the lines of <data>/guildquestattacks/<run>.lst
// (GuildQuestAttack.FromString). The members get a run's start and end as gifts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SOLNOZO.Model;

namespace GameServer
{
	public partial class Server
	{
		private void RegisterGuildQuests()
		{
			On("ggql ggqi ggqd", GuildQuestDefinitions);
			On("sgq", StartGuildQuest);
			On("cgq", CancelGuildQuest);
			On("gcgqp ggqp", GuildQuestProgressReply);
			On("ggqm ggqmv", GuildQuestMapReply);
			On("fgqm", FinishGuildQuestMap);
			On("cgqml ggqmll", GuildQuestLocks);
			On("ggqcl", GuildQuestChronicles);
			On("ggqal", GuildQuestAttacks);
			On("ggqrt", GuildQuestRanking);
		}

		/// <summary>
		/// The map line of a quest (the second line of its definition), or null.
		/// </summary>
		private string QuestMapLine(int questId)
		{
			string file = questId < 0 ? null : ResourceFile(Path.Combine("GuildQuests", questId + ".txt"));
			string[] lines = file == null ? new string[0] : File.ReadAllLines(file);
			return lines.Length < 2 ? null : lines[1].Trim();
		}

		/// <summary>
		/// The nodes of a quest's map that can be attacked (all but the entry points): node id (its
		/// place on the map line) to its ':' fields. Empty when the quest has no map.
		/// </summary>
		private Dictionary<int, string[]> QuestNodes(int questId)
		{
			Dictionary<int, string[]> nodes = new Dictionary<int, string[]>();
			string map = QuestMapLine(questId);
			string[] all = map == null ? new string[0] : map.Split('|')[0].Split('$');
			for (int n = 0; n < all.Length; n++)
			{
				string[] fields = all[n].Split(':');
				if (int.Parse(fields[2]) != (int)GuildQuestMap.Node.VillageType.entryPoint)
				{
					nodes.Add(n, fields);
				}
			}
			return nodes;
		}

		private static int BestDifficulty(Record guild, int questId)
		{
			string row = guild.Get("questBest").Split('%').FirstOrDefault(r => r.StartsWith(questId + "|"));
			return row == null ? 0 : int.Parse(row.Split('|')[1]);
		}

		private Record ActiveRun(Record guild)
		{
			Record run = guild.GetInt("questRun") > 0 ? Store.Get("guildquests", guild.GetInt("questRun")) : null;
			return run != null && run.GetInt("state") == (int)GuildQuestProgress.State.Active ? run : null;
		}

		private Record Run(int id)
		{
			Record run = id > 0 ? Store.Get("guildquests", id) : null;
			if (run == null)
			{
				throw new ErrorReply(NoData, "No such guild quest");
			}
			return run;
		}

		/// <summary>
		/// The run named by qid, which must be going on in the caller's guild.
		/// </summary>
		private Record OwnActiveRun(Call call)
		{
			Record run = Run(call.Int("qid"));
			if (call.Account.GetInt("gid") != run.GetInt("guild") || call.Account.GetInt("role") < 0)
			{
				throw new ErrorReply(Message, "Not your guild's quest");
			}
			if (run.GetInt("state") != (int)GuildQuestProgress.State.Active)
			{
				throw new ErrorReply(NoData, "The guild quest has ended");
			}
			return run;
		}

		/// <summary>
		/// The node the request names: qmid is its id, mid its map index.
		/// </summary>
		private int RunNode(Record run, Call call)
		{
			int node = call.Int("qmid", -1);
			string[] fields;
			if (!QuestNodes(run.GetInt("quest")).TryGetValue(node, out fields) || fields[4] != call.Param("mid"))
			{
				throw new ErrorReply(NoData, "No such map");
			}
			return node;
		}

		private static bool LockedByOther(Record run, int node, int playerId)
		{
			return run.GetLong("lock." + node) > DateTime.UtcNow.Ticks && run.GetInt("locker." + node) != playerId;
		}

		/// <summary>
		/// Ends a run as finished or canceled; a finished one opens the next difficulty of its quest
		/// and gives the guild the quest's experience. Every member gets the end as a gift.
		/// </summary>
		private void EndRun(Record guild, Record run, GuildQuestProgress.State state)
		{
			run.Set("state", (int)state);
			run.Set("end", DateTime.UtcNow.Ticks);
			Store.Save("guildquests", run);
			guild.Set("questRun", 0);
			int questId = run.GetInt("quest");
			bool win = state == GuildQuestProgress.State.Finished;
			int experience = win ? GuildQuest.GetExperienceForQuest(int.Parse(Definition("GuildQuests", questId).Split('|')[4]), run.GetInt("difficulty")) : 0;
			guild.Set("xp", guild.GetLong("xp") + experience);
			if (win && BestDifficulty(guild, questId) <= run.GetInt("difficulty"))
			{
				IEnumerable<string> rows = guild.Get("questBest").Split('%').Where(r => r.Length > 0 && !r.StartsWith(questId + "|"));
				guild.Set("questBest", string.Join("%", rows.Concat(new string[] { questId + "|" + (run.GetInt("difficulty") + 1) })));
			}
			Store.Save("guilds", guild);
			List<int> nodes = QuestNodes(questId).Keys.ToList();
			string end = Gift.SerializeGuildQuestEndString(questId, RunSeconds(run), nodes.Count(n => run.GetInt("done." + n) == 1), nodes.Count,
				nodes.Sum(n => run.GetInt("att." + n)), experience, win, run.GetInt("difficulty"));
			foreach (Record member in Members(guild.Id, false))
			{
				AddGift(member.Id, 0, Gift.GiftType.GuildQuestEnd, end);
			}
		}

		private static int RunSeconds(Record run)
		{
			return (int)TimeSpan.FromTicks(run.GetLong("end") - run.GetLong("start")).TotalSeconds;
		}

		/// <summary>
		/// The level a guild's experience reaches, by the game's own experience per level.
		/// </summary>
		private static int GuildLevel(long experience)
		{
			int level = 1;
			while (WorldStats.GetGuildXpNeededForLevel(level + 1) <= experience)
			{
				level++;
			}
			return level;
		}

		/// <summary>
		/// ggql: all quests for a guild with the highest difficulty open per quest ("id|difficulty"
		/// rows); ggqi: one quest's info; ggqd: one quest with its map as GuildQuest.FromString
		/// reads it (id%name%category%experience%minLvl%map).
		/// </summary>
		private string GuildQuestDefinitions(Call call)
		{
			if (call.Method == "ggql")
			{
				Record guild = Guild(call.Int("gid"));
				List<string> quests = DefinitionIds("GuildQuests").Select(id => Definition("GuildQuests", id)).Where(q => !string.IsNullOrEmpty(q)).ToList();
				if (quests.Count == 0)
				{
					throw new ErrorReply(NoData, "No guild quest");
				}
				return "1" + string.Join("%", quests) + "#" + guild.Get("questBest");
			}
			int questId = call.Int("qid", -1);
			string quest = Definition("GuildQuests", questId);
			if (string.IsNullOrEmpty(quest) || (call.Method == "ggqd" && QuestNodes(questId).Count == 0))
			{
				throw new ErrorReply(NoData, "No such guild quest");
			}
			if (call.Method == "ggqi")
			{
				return "1" + quest;
			}
			string[] f = quest.Split('|');
			return "1" + f[0] + "%" + f[1] + "%" + f[2] + "%" + f[4] + "%" + f[3] + "%" + QuestMapLine(questId);
		}

		/// <summary>
		/// A master or officer starts a quest at a difficulty open to the guild; each node of its map
		/// gets a defender. The reply is the quest's id.
		/// </summary>
		private string StartGuildQuest(Call call)
		{
			Record guild = OwnGuild(call, call.Int("gid"), true);
			if (ActiveRun(guild) != null)
			{
				throw new ErrorReply(Message, "The guild already has a quest");
			}
			int questId = call.Int("qid", -1);
			Dictionary<int, string[]> nodes = QuestNodes(questId);
			if (Definition("GuildQuests", questId) == null || nodes.Count == 0)
			{
				throw new ErrorReply(NoData, "No such guild quest");
			}
			int difficulty = call.Int("diff", -1);
			if (difficulty < 0 || difficulty > BestDifficulty(guild, questId))
			{
				throw new ErrorReply(Message, "Difficulty not open");
			}
			List<int> defenders = Store.All("accounts").Where(a => a.GetInt("gid") != guild.Id && Store.ReadText("players", a.Id) != null).Select(a => a.Id).ToList();
			if (defenders.Count == 0)
			{
				throw new ErrorReply(NoData, "No opponent found");
			}
			Record run = Store.Create("guildquests");
			run.Set("guild", guild.Id);
			run.Set("quest", questId);
			run.Set("difficulty", difficulty);
			run.Set("state", (int)GuildQuestProgress.State.Active);
			run.Set("start", DateTime.UtcNow.Ticks);
			foreach (int node in nodes.Keys)
			{
				run.Set("def." + node, defenders[random.Next(defenders.Count)]);
			}
			Store.Save("guildquests", run);
			guild.Set("questRun", run.Id);
			Store.Save("guilds", guild);
			foreach (Record member in Members(guild.Id, false))
			{
				AddGift(member.Id, call.Account.Id, Gift.GiftType.GuildQuestStart, Gift.SerializeGuildQuestStartString(questId, guild.Id));
			}
			return "1" + questId;
		}

		private string CancelGuildQuest(Call call)
		{
			Record guild = OwnGuild(call, call.Int("gid"), true);
			Record run = ActiveRun(guild);
			if (run == null || run.GetInt("quest") != call.Int("qid", -1))
			{
				throw new ErrorReply(NoData, "No guild quest started");
			}
			EndRun(guild, run, GuildQuestProgress.State.Canceled);
			return "1";
		}

		/// <summary>
		/// gcgqp: the guild's latest run (one ended too, which the game then shows as no quest going); ggqp: the run qid. As GuildQuestProgress.FromString reads
		/// it: id#quest#difficulty#state#start#maps, a map "node|finished|percentage|stars|attacks".
		/// </summary>
		private string GuildQuestProgressReply(Call call)
		{
			Record run = call.Method == "ggqp" ? Run(call.Int("qid"))
				: Store.All("guildquests").Where(r => r.GetInt("guild") == Guild(call.Int("gid")).Id).OrderByDescending(r => r.Id).FirstOrDefault();
			if (run == null)
			{
				throw new ErrorReply(NoData, "No guild quest started");
			}
			string maps = string.Join("%", QuestNodes(run.GetInt("quest")).Keys.Select(n => n + "|" + run.GetInt("done." + n) + "|"
				+ run.GetInt("pct." + n) + "|" + run.GetInt("stars." + n) + "|" + run.GetInt("att." + n)));
			return "1" + run.Id + "#" + run.GetInt("quest") + "#" + run.GetInt("difficulty") + "#" + run.GetInt("state") + "#"
				+ Date(new DateTime(run.GetLong("start"))) + "#" + maps;
		}

		/// <summary>
		/// "1time%village%damage": the node's defender and the ids of its buildings destroyed so far.
		/// ggqm (to attack) needs a live node no one else holds and locks it for the caller, who
		/// lets go of any other; ggqmv (a visit) takes any node of any run.
		/// </summary>
		private string GuildQuestMapReply(Call call)
		{
			Record run = call.Method == "ggqm" ? OwnActiveRun(call) : Run(call.Int("qid"));
			int node = RunNode(run, call);
			if (call.Method == "ggqm")
			{
				if (run.GetInt("done." + node) == 1 || LockedByOther(run, node, call.Account.Id))
				{
					throw new ErrorReply(Message, "The map is locked");
				}
				foreach (int other in QuestNodes(run.GetInt("quest")).Keys.Where(n => run.GetInt("locker." + n) == call.Account.Id))
				{
					run.Set("lock." + other, 0);
				}
				run.Set("locker." + node, call.Account.Id);
				run.Set("lock." + node, DateTime.UtcNow.AddMinutes(int.Parse(Store.Setting("guildQuestLockMinutes", "5"))).Ticks);
				Store.Save("guildquests", run);
			}
			string village = Village(run.GetInt("def." + node));
			if (village == null)
			{
				throw new ErrorReply(NoData, "No such player");
			}
			return "1" + Now() + "%" + village + "%" + run.Get("dmg." + node);
		}

		/// <summary>
		/// The end of an attack on a node (the battle, BattleContext.SerializeToStringV02, in data):
		/// the node keeps its best stars, the destroyed buildings and their share of the defender's
		/// village as the battle left it (walls left out; an empty village counts as all destroyed),
		/// and is finished at three stars or all destroyed; the lock is let go and the attack listed.
		/// Once every stronghold is finished the quest is. "1time#chance#unitsType", no reward.
		/// </summary>
		private string FinishGuildQuestMap(Call call)
		{
			Record run = OwnActiveRun(call);
			int node = RunNode(run, call);
			if (LockedByOther(run, node, call.Account.Id))
			{
				throw new ErrorReply(Message, "The map is locked");
			}
			string[] groups = OwnBattle(call, call.Param("data") ?? string.Empty);
			int stars = Stars(groups);
			List<string> destroyed = new List<string>();
			int share = DestroyedShare(groups[3], destroyed);
			int before = run.GetInt("pct." + node);
			run.Set("pct." + node, Math.Max(before, share));
			run.Set("stars." + node, Math.Max(run.GetInt("stars." + node), stars));
			run.Set("dmg." + node, string.Join("|", destroyed));
			run.Set("done." + node, stars == 3 || share == 100 ? 1 : run.GetInt("done." + node));
			run.Set("att." + node, run.GetInt("att." + node) + 1);
			run.Set("lock." + node, 0);
			Store.Save("guildquests", run);
			Store.AppendLine("guildquestattacks", run.Id, call.Account.Id + "|" + node + "|" + Now() + "|" + Math.Max(0, share - before) + "|" + PlayerName(call.Account.Id));
			if (QuestNodes(run.GetInt("quest")).All(n => int.Parse(n.Value[2]) != (int)GuildQuestMap.Node.VillageType.stronghold || run.GetInt("done." + n.Key) == 1))
			{
				EndRun(Guild(run.GetInt("guild")), run, GuildQuestProgress.State.Finished);
			}
			return "1" + Now() + "#0#0";
		}

		/// <summary>
		/// The share (percent) of the buildings on the map of a village text (Player.SerializeToStringV01:
		/// the map's width and height in fields 9 and 10, then a cell each, a building "type*level*
		/// quantity*state*collected*started*destroyed*queue count*queue (two fields each)*stored
		/// count*stored*upgrade type*upgrade id*id*...") that are destroyed, walls left out and an
		/// empty village all destroyed; the ids of the destroyed ones, walls too, go to the list.
		/// </summary>
		private static int DestroyedShare(string village, List<string> destroyed)
		{
			int buildings = 0;
			int down = 0;
			string[] fields = village.Split('|');
			foreach (string field in fields.Skip(11).Take(int.Parse(fields[9]) * int.Parse(fields[10])))
			{
				string[] b = field.Split('*');
				int type;
				if (b.Length < 12 || !int.TryParse(b[0], out type) || type <= 0)
				{
					continue;
				}
				int at = 8 + 2 * int.Parse(b[7]);
				at += 1 + int.Parse(b[at]) + 2;
				bool wall = type == 9;
				buildings += wall ? 0 : 1;
				if (b[6] == "1")
				{
					destroyed.Add(b[at]);
					down += wall ? 0 : 1;
				}
			}
			return buildings == 0 ? 100 : 100 * down / buildings;
		}

		/// <summary>
		/// cgqml: the caller lets go of the node of the run qid whose map index is qmid (the battle
		/// sends its map index there); ggqmll: "node*end|..." for the nodes posted ("id:id:...", all
		/// when none) that another player holds.
		/// </summary>
		private string GuildQuestLocks(Call call)
		{
			Record run = Run(call.Int("qid"));
			Dictionary<int, string[]> nodes = QuestNodes(run.GetInt("quest"));
			if (call.Method == "cgqml")
			{
				foreach (int node in nodes.Keys.Where(n => nodes[n][4] == call.Param("qmid") && run.GetInt("locker." + n) == call.Account.Id))
				{
					run.Set("lock." + node, 0);
				}
				Store.Save("guildquests", run);
				return "1";
			}
			string posted = call.Param("data");
			IEnumerable<int> asked = string.IsNullOrEmpty(posted) ? nodes.Keys : posted.Split(':').Select(int.Parse);
			return "1" + string.Join("|", asked.Where(n => LockedByOther(run, n, call.Account.Id))
				.Select(n => n + "*" + Date(new DateTime(run.GetLong("lock." + n)))));
		}

		/// <summary>
		/// The guild's ended runs, latest first, as GuildQuestChronicle.fromString reads them:
		/// run|quest|name|experience|colours|difficulty|finished|start|end|destroyed|villages|attacks.
		/// </summary>
		private string GuildQuestChronicles(Call call)
		{
			Record guild = Guild(call.Int("gid"));
			IEnumerable<Record> runs = Store.All("guildquests").Where(r => r.GetInt("guild") == guild.Id && r.GetInt("state") != (int)GuildQuestProgress.State.Active)
				.OrderByDescending(r => r.GetLong("end"));
			return "1" + string.Join("%", runs.Select(r =>
			{
				string[] f = Definition("GuildQuests", r.GetInt("quest")).Split('|');
				List<int> nodes = QuestNodes(r.GetInt("quest")).Keys.ToList();
				return r.Id + "|" + f[0] + "|" + f[1] + "|" + f[4] + "|" + f[5] + "|" + r.GetInt("difficulty") + "|"
					+ (r.GetInt("state") == (int)GuildQuestProgress.State.Finished ? 1 : 0) + "|" + Date(new DateTime(r.GetLong("start"))) + "|"
					+ Date(new DateTime(r.GetLong("end"))) + "|" + nodes.Count(n => r.GetInt("done." + n) == 1) + "|" + nodes.Count + "|"
					+ nodes.Sum(n => r.GetInt("att." + n));
			}));
		}

		/// <summary>
		/// The attacks on the run qid: "player|node|time|percentage|name" rows.
		/// </summary>
		private string GuildQuestAttacks(Call call)
		{
			return "1" + string.Join("%", Store.ReadList("guildquestattacks", Run(call.Int("qid")).Id));
		}

		/// <summary>
		/// ggqrt: the guilds that finished a quest, best first (highest difficulty, then shortest
		/// time), as "bucket#" and rows "guild^name^emblem^rank^difficulty^seconds" joined by '%'.
		/// </summary>
		private string GuildQuestRanking(Call call)
		{
			var best = Store.All("guildquests").Where(r => r.GetInt("state") == (int)GuildQuestProgress.State.Finished)
				.GroupBy(r => r.GetInt("guild")).Select(g => g.OrderByDescending(r => r.GetInt("difficulty")).ThenBy(RunSeconds).First())
				.Where(r => Store.Get("guilds", r.GetInt("guild")) != null)
				.OrderByDescending(r => r.GetInt("difficulty")).ThenBy(RunSeconds).ToList();
			return "10#" + string.Join("%", best.Select((r, rank) =>
			{
				Record guild = Store.Get("guilds", r.GetInt("guild"));
				return guild.Id + "^" + guild.Get("name") + "^" + guild.GetInt("emblem") + "^" + rank + "^" + r.GetInt("difficulty") + "^" + RunSeconds(r);
			}));
		}
	}
}
