// Stand-in for the game's server: battles (grbd, gsbd, gwbd, ubd, gbr), missions and quest maps
// (gmb, umd, gqm, gmm) and battle reports (sbr, cbr, sbl). An opponent is another stored player,
// locked while the attack goes on; a finished battle (BattleContext.SerializeToStringV02) is kept
// in <data>/battles/<id>.dat and becomes a line of the defender's replays; mission and quest maps
// are the texts of Resources/Maps, solo quests the lines of Resources/Quests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GameServer
{
	public partial class Server
	{
		private void RegisterBattles()
		{
			On("grbd", RandomOpponent);
			On("gsbd gwbd", SpecificOpponent);
			On("ubd", SaveBattle);
			On("gbr", BattleReplay);
			On("gmb gmm", MissionMap);
			On("umd", SaveMission);
			On("gqm", Quest);
			On("sbr cbr sbl", BattleReport);
		}

		/// <summary>
		/// "1" + fake flag + "time#village#guildId".
		/// </summary>
		private string OpponentReply(int id)
		{
			string village = Village(id);
			if (village == null)
			{
				throw new ErrorReply(NoData, "No such player");
			}
			Record account = Store.Get("accounts", id);
			return "10" + Now() + "#" + village + "#" + account.GetInt("gid");
		}

		/// <summary>
		/// The stored player nearest in crowns to the ones sent, among the others who have a
		/// village, are not shielded and are not in the attacker's guild; ties go by chance.
		/// </summary>
		private string RandomOpponent(Call call)
		{
			int crowns = call.Int("crowns");
			int ownGuild = call.Account.GetInt("gid");
			List<Record> candidates = Store.All("accounts")
				.Where(a => a.Id != call.Account.Id && Store.ReadText("players", a.Id) != null)
				.Where(a => ProtectionEnd(a.Id) <= DateTime.UtcNow)
				.Where(a => ownGuild == 0 || a.GetInt("gid") != ownGuild)
				.ToList();
			if (candidates.Count == 0)
			{
				throw new ErrorReply(NoData, "No opponent found");
			}
			int best = candidates.Min(a => Math.Abs(PlayerCrowns(a.Id) - crowns));
			List<Record> nearest = candidates.Where(a => Math.Abs(PlayerCrowns(a.Id) - crowns) == best).ToList();
			return OpponentReply(nearest[random.Next(nearest.Count)].Id);
		}

		private string SpecificOpponent(Call call)
		{
			int id = call.Int("pid");
			if (id == call.Account.Id)
			{
				throw new ErrorReply(Message, "You cannot attack yourself");
			}
			if (call.Method == "gwbd")
			{
				Record war = CurrentWar(call.Account);
				Record defender = Store.Get("accounts", id);
				if (war == null || defender == null || defender.GetInt("gid") == call.Account.GetInt("gid")
					|| (defender.GetInt("gid") != war.GetInt("attacker") && defender.GetInt("gid") != war.GetInt("receiver")))
				{
					throw new ErrorReply(Message, "Not an opponent of your war");
				}
			}
			return OpponentReply(id);
		}

		/// <summary>
		/// The '='-separated groups of a battle (BattleContext.SerializeToStringV02) that the caller
		/// fought.
		/// </summary>
		private string[] OwnBattle(Call call, string data)
		{
			string[] groups = data.Split('=');
			if (groups.Length < 13 || Header(groups[4], HeaderId) != call.Account.Id.ToString())
			{
				throw new ErrorReply(Message, "Bad battle data");
			}
			return groups;
		}

		/// <summary>
		/// Where a battle's results (gold, beer, nectar, then the three stars) begin: after its moves.
		/// </summary>
		private static int ResultsAt(string[] groups)
		{
			return 7 + int.Parse(groups[6]);
		}

		private static int Stars(string[] groups)
		{
			int at = ResultsAt(groups);
			return int.Parse(groups[at + 3]) + int.Parse(groups[at + 4]) + int.Parse(groups[at + 5]);
		}

		/// <summary>
		/// Locks the defender while the battle goes on (LockDefender); keeps the battle, changes the
		/// defender's crowns, writes the defender's replay line and, in a guild war, adds the stars to
		/// the attacker's guild and member scores. "1" + "0" + "time#chance#unitsType" (RegainRoll).
		/// </summary>
		private string SaveBattle(Call call)
		{
			int defenderId = call.Int("pid");
			LockDefender(defenderId, call.Int("state") == (int)SOLNOZO.Model.BattleContext.BattleState.Attacking);
			string data = call.Param("data") ?? string.Empty;
			if (data.Length == 0)
			{
				return "10" + Now() + "#0#0";
			}
			string[] groups = OwnBattle(call, data);
			int at = ResultsAt(groups);
			int gold = int.Parse(groups[at]);
			int beer = int.Parse(groups[at + 1]);
			int nectar = int.Parse(groups[at + 2]);
			int stars = Stars(groups);

			long battleId = Store.NextId("battles");
			Store.WriteText("battles", battleId, data);

			Record attackerGuild = call.Account.GetInt("gid") > 0 ? Store.Get("guilds", call.Account.GetInt("gid")) : null;
			Record war = CurrentWar(call.Account);
			Record defender = Store.Get("accounts", defenderId);
			bool warBattle = war != null && defender != null && defender.GetInt("gid") > 0 && defender.GetInt("gid") != call.Account.GetInt("gid")
				&& (defender.GetInt("gid") == war.GetInt("attacker") || defender.GetInt("gid") == war.GetInt("receiver"));
			if (warBattle)
			{
				string side = call.Account.GetInt("gid") == war.GetInt("attacker") ? "attacker" : "receiver";
				war.Set(side + "Score", war.GetInt(side + "Score") + stars);
				war.Set("att." + call.Account.Id, war.GetInt("att." + call.Account.Id) + stars);
				war.Set("used." + call.Account.Id, war.GetInt("used." + call.Account.Id) + 1);
				Store.Save("wars", war);
			}
			// the defender's crowns change by the battle's difference for it (lost when the attacker wins)
			string defenderVillage = Store.ReadText("players", defenderId);
			if (defenderVillage != null)
			{
				int crowns = Math.Max(0, PlayerCrowns(defenderId) + int.Parse(groups[at + 7]));
				Store.WriteText("players", defenderId, WithHeader(defenderVillage, HeaderCrowns, crowns.ToString()));
			}
			if (defender != null)
			{
				Replay replay = new Replay(battleId, call.Account.Id, stars == 0, DateTime.UtcNow.Ticks / 10000, gold, beer, nectar, stars,
					PlayerName(call.Account.Id), PlayerCrowns(call.Account.Id), call.Account.Get("version"), LeagueOf(call.Account.Id), PlayerCrowns(defenderId),
					0, PlayerLevel(call.Account.Id), warBattle ? Replay.ReplayType.GuildBattle : Replay.ReplayType.Normal,
					attackerGuild != null ? attackerGuild.Get("name") : string.Empty, attackerGuild != null ? attackerGuild.GetInt("emblem") : 0, 0);
				replay.replayAvailable = true;
				StringBuilder sb = new StringBuilder();
				replay.SerializeToStringV01(sb);
				List<string> lines = Store.ReadList("replays", defenderId);
				lines.Add(sb.ToString());
				int keep = int.Parse(Store.Setting("replaysKept", "20"));
				Store.WriteList("replays", defenderId, lines.Skip(Math.Max(0, lines.Count - keep)));
			}
			return "10" + Now() + "#" + RegainRoll(call);
		}

		/// <summary>
		/// "chance#unitsType" of a finished battle: the roll (1-99) that decides whether and how many
		/// of the troops used come back (the game's RegainTroopsStats), and how many of the troop
		/// types used (unitUsed) they are of. The roll is settings.txt's regainRoll: 0 (never, the
		/// default), a number, or "random". The offer is kept on the account until ret takes it.
		/// </summary>
		private string RegainRoll(Call call)
		{
			string setting = Store.Setting("regainRoll", "0");
			int types = call.Int("unitUsed");
			int roll = setting == "random" ? random.Next(1, 100) : int.Parse(setting);
			if (call.Int("state") != (int)SOLNOZO.Model.BattleContext.BattleState.Finished || types <= 0 || roll <= 0)
			{
				return "0#0";
			}
			call.Account.Set("regainOffered", roll);
			Store.Save("accounts", call.Account);
			return roll + "#" + random.Next(1, types + 1);
		}

		private string BattleReplay(Call call)
		{
			string data = Store.ReadText("battles", call.Long("bid"));
			if (data == null)
			{
				throw new ErrorReply(NoData, "Replay not available");
			}
			return "10" + data;
		}

		/// <summary>
		/// "1time#village": the map of a mission (mid) or of a quest (mapId), the text
		/// Resources/Maps/&lt;id&gt;.txt.
		/// </summary>
		private string MissionMap(Call call)
		{
			string id = call.Method == "gmb" ? call.Param("mid") : call.Param("mapId");
			string file = id == null || Clean(id) != id || id.Contains(".") ? null : ResourceFile(System.IO.Path.Combine("Maps", id + ".txt"));
			if (file == null)
			{
				throw new ErrorReply(NoData, "No such map");
			}
			return "1" + Now() + "#" + System.IO.File.ReadAllText(file).Trim();
		}

		/// <summary>
		/// Keeps the missions progress (Missions.SerializeToStringV01) the game sends with a mission
		/// battle's end; "1time#chance#unitsType" (RegainRoll).
		/// </summary>
		private string SaveMission(Call call)
		{
			string missions = call.Param("missionData");
			if (missions != null)
			{
				Store.WriteText("missions", call.Account.Id, missions);
			}
			return "1" + Now() + "#" + RegainRoll(call);
		}

		/// <summary>
		/// "1start#end#now#quest": the player's solo quest, the line of Resources/Quests/&lt;id&gt;.txt
		/// in the game's format (Quest.FromString). A quest runs for the hours of its chapters from
		/// the time the player first got it (account fields quest and questStart); once it has
		/// ended, the definition with the next id follows, after the last one the first again.
		/// </summary>
		private string Quest(Call call)
		{
			Record account = call.Account;
			int id = account.GetInt("quest", -1);
			string quest = Definition("Quests", id);
			DateTime start = new DateTime(account.GetLong("questStart"), DateTimeKind.Utc);
			if (quest == null || start.AddHours(QuestHours(quest)) <= DateTime.UtcNow)
			{
				List<int> ids = DefinitionIds("Quests");
				if (ids.Count == 0)
				{
					throw new ErrorReply(NoData, "No quest");
				}
				id = ids.FirstOrDefault(i => i > id, ids[0]);
				quest = Definition("Quests", id);
				start = DateTime.UtcNow;
				account.Set("quest", id);
				account.Set("questStart", start.Ticks);
				Store.Save("accounts", account);
			}
			return "1" + Date(start) + "#" + Date(start.AddHours(QuestHours(quest))) + "#" + Now() + "#" + quest;
		}

		/// <summary>
		/// The hours of a quest: the durations of its chapters (the first '^' field of each).
		/// </summary>
		private static int QuestHours(string quest)
		{
			string[] fields = quest.Split('|');
			int count = int.Parse(fields[15]);
			int hours = 0;
			for (int i = 0; i < count; i++)
			{
				hours += int.Parse(fields[16 + i].Split('^')[0]);
			}
			return hours;
		}

		/// <summary>
		/// sbr and sbl keep the report or log in &lt;data&gt;/reports; cbr answers "10" (may send)
		/// unless the player sent one in the last ten minutes ("11").
		/// </summary>
		private string BattleReport(Call call)
		{
			long last = call.Account.GetLong("lastReport");
			if (call.Method == "cbr")
			{
				return DateTime.UtcNow.Ticks - last < TimeSpan.FromMinutes(10).Ticks ? "11" : "10";
			}
			string line = call.Method == "sbr"
				? "report " + Clean(call.Param("title")) + " " + Clean(call.Param("desc"))
				: "log " + call.Param("bid") + " " + Clean(call.Param("log"));
			Store.AppendLine("reports", call.Account.Id, DateTime.UtcNow.ToString("o") + " " + line);
			call.Account.Set("lastReport", DateTime.UtcNow.Ticks);
			Store.Save("accounts", call.Account);
			return "1";
		}
	}
}
