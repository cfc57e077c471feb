// Stand-in for the game's server: gifts and requests (dtm, rtm, ugm, rrm, ggm, grm), leagues (llm,
// cls, spm, glm) and halls of fame (ghf, ggh), all computed from the stored players and guilds.
// A player's gifts are lines of <data>/gifts/<id>.lst (Gift.SerializeToStringV01); they reach the
// game as a field of the player data. Leagues come from crowns: a league every "leagueCrowns"
// crowns (setting), numbered from 1.
using System;
using System.Collections.Generic;
using System.Linq;
using SOLNOZO.Model;

namespace GameServer
{
	public partial class Server
	{
		private void RegisterSocial()
		{
			On("dtm rtm ugm rrm ggm grm", Gifts);
			On("llm cls spm glm", Leagues);
			On("ghf ggh", HallOfFame);
		}

		public int LeagueOf(int playerId)
		{
			int size = int.Parse(Store.Setting("leagueCrowns", "500"));
			return PlayerCrowns(playerId) / Math.Max(1, size) + 1;
		}

		private void AddGift(int recipient, int sender, Gift.GiftType type, string content)
		{
			int id = Store.NextId("gifts");
			Store.AppendLine("gifts", recipient, id + "|" + sender + "|" + recipient + "|" + (int)type + "|" + content + "|");
		}

		private string Gifts(Call call)
		{
			Record me = call.Account;
			switch (call.Method)
			{
				case "rtm":
				{
					if (me.GetInt("gid") <= 0 || me.GetInt("role") < 0)
					{
						return "10#0";
					}
					me.Set("requestedTroops", Math.Max(0, call.Int("troopsAmount")));
					Store.Save("accounts", me);
					return "11";
				}
				case "dtm":
				{
					Record recipient = Store.Get("accounts", call.Int("recipientId"));
					int amount = call.Int("troopsAmount");
					if (recipient == null || recipient.Id == me.Id || me.GetInt("gid") <= 0 || recipient.GetInt("gid") != me.GetInt("gid") || me.GetInt("role") < 0)
					{
						return "10#0";
					}
					int asked = recipient.GetInt("requestedTroops");
					if (amount <= 0 || amount > asked)
					{
						return "10#" + asked;
					}
					Gift gift = Gift.FromStringV01(call.Param("gifts"));
					AddGift(recipient.Id, me.Id, Gift.GiftType.TroopsDonation, gift.gift);
					recipient.Set("requestedTroops", asked - amount);
					Store.Save("accounts", recipient);
					me.Set("gaveUnits", me.GetInt("gaveUnits") + amount);
					Store.Save("accounts", me);
					SaveVillage(call);
					return "11";
				}
				case "ugm":
				{
					HashSet<string> accepted = new HashSet<string>((call.Param("gifts") ?? string.Empty).Split('^').Where(s => s.Length > 0));
					// an accepted bonus's gems and crafting tokens (a guildmate's bonus) are the account's, as the village saved below holds them
					foreach (Gift gift in Store.ReadList("gifts", me.Id).Where(l => accepted.Contains(l.Split('|')[0])).Select(Gift.FromStringV01).Where(g => g.bonuses != null))
					{
						Earn(me, gift.bonuses.OfType<FixedCurrencyBonus>().Where(b => b.Currency == ShopStats.Currency.Gems).Sum(b => b.Amount));
						AddTokens(me, "superCraftingTokens", gift.bonuses.OfType<SuperHeroItemCraftBonus>().Sum(b => b.Amount));
						AddTokens(me, "masterCraftingTokens", gift.bonuses.OfType<FreeHeroItemCraftBonus>().Sum(b => b.Amount));
						AddTokens(me, "superArtifactCraftingTokens", gift.bonuses.OfType<SuperArtifactCraftBonus>().Sum(b => b.Amount));
						AddTokens(me, "masterArtifactCraftingTokens", gift.bonuses.OfType<FreeArtifactCraftBonus>().Sum(b => b.Amount));
					}
					Store.WriteList("gifts", me.Id, Store.ReadList("gifts", me.Id).Where(l => !accepted.Contains(l.Split('|')[0])));
					SaveVillage(call);
					return "1";
				}
				case "rrm":
				{
					Gift.GiftType type = (Gift.GiftType)call.Int("type");
					if (type != Gift.GiftType.BeerRequest && type != Gift.GiftType.GoldRequest)
					{
						throw new ErrorReply(Message, "Not a request");
					}
					foreach (string fbid in (call.Param("playersRequested") ?? string.Empty).Split('|').Where(s => s.Length > 0))
					{
						Record friend = FindAccount("fbid", fbid);
						if (friend != null)
						{
							AddGift(friend.Id, me.Id, type, Gift.SerializeResourceRequestString(call.Int("amount"), me.GetLong("fbid"), long.Parse(fbid)));
						}
					}
					return "1";
				}
				default:
				{
					Gift.GiftType[] kinds = { Gift.GiftType.BeerGift, Gift.GiftType.GoldGift, Gift.GiftType.BeerRequest, Gift.GiftType.GoldRequest };
					IEnumerable<string> lines = call.Method == "ggm"
						? Store.ReadList("gifts", me.Id)
						: Store.All("accounts").SelectMany(a => Store.ReadList("gifts", a.Id)).Where(l => l.Split('|')[1] == me.Id.ToString());
					return "1" + string.Join("^", lines.Where(l => kinds.Contains((Gift.GiftType)int.Parse(l.Split('|')[3]))));
				}
			}
		}

		private IEnumerable<Record> Ranked(IEnumerable<Record> accounts)
		{
			return accounts.Where(a => Store.ReadText("players", a.Id) != null).OrderByDescending(a => PlayerCrowns(a.Id)).ThenBy(a => a.Id);
		}

		private string GuildColumns(Record account)
		{
			Record guild = account.GetInt("gid") > 0 && account.GetInt("role") >= 0 ? Store.Get("guilds", account.GetInt("gid")) : null;
			return guild == null ? "-1^-" : guild.GetInt("emblem") + "^" + guild.Get("name");
		}

		/// <summary>
		/// llm: the first players of a league, as many as its MaxPlayers (LeagueStats, a reward each), "id^name^crowns^progress^level^emblem^guild", progress being
		/// the crowns won since the league was last claimed; glm: "leagueType^count"; cls: the
		/// reward gems (with the village); spm: adds to a player's progress.
		/// </summary>
		private string Leagues(Call call)
		{
			switch (call.Method)
			{
				case "llm":
				{
					int league = call.Int("leagueID");
					List<LeaguesStats> stats = LeaguesStats.Load(System.IO.File.ReadAllText(ResourceFile("Stats/LeagueStats.txt")));
					return "1" + string.Join("%", Ranked(Store.All("accounts")).Where(a => LeagueOf(a.Id) == league).Take(stats[Math.Min(league, stats.Count) - 1].GetMaxNumberOfPLayers()).Select(a =>
						a.Id + "^" + PlayerName(a.Id) + "^" + PlayerCrowns(a.Id) + "^" + (PlayerCrowns(a.Id) - a.GetInt("leagueStart") + a.GetInt("progress"))
						+ "^" + PlayerLevel(a.Id) + "^" + GuildColumns(a)));
				}
				case "glm":
				{
					int league = call.Int("leagueID");
					return "1" + league + "^" + Store.All("accounts").Count(a => Store.ReadText("players", a.Id) != null && LeagueOf(a.Id) == league);
				}
				case "spm":
				{
					Record player = Store.Get("accounts", call.Int("playerId"));
					if (player == null)
					{
						throw new ErrorReply(NoData, "No such player");
					}
					player.Set("progress", player.GetInt("progress") + call.Int("difference"));
					Store.Save("accounts", player);
					return "1";
				}
				default:
				{
					if (call.Account.Get("leagueReward", "0") == "0" && call.Int("reward") > 0)
					{
						throw new ErrorReply(Message, "No league reward");
					}
					Earn(call.Account, call.Int("reward"));
					call.Account.Set("leagueReward", "0");
					call.Account.Set("leagueStart", PlayerCrowns(call.Account.Id));
					call.Account.Set("progress", 0);
					Store.Save("accounts", call.Account);
					SaveVillage(call);
					return "1";
				}
			}
		}

		/// <summary>
		/// ghf: the best 100 players (all, of the caller's locale, or of the caller's Facebook
		/// friends, who are not known here: only the caller), then the caller's own row with rank;
		/// ggh: the guilds by crowns or war score, then the caller's guild's row.
		/// </summary>
		private string HallOfFame(Call call)
		{
			if (call.Method == "ghf")
			{
				int type = call.Int("rType");
				IEnumerable<Record> accounts = Store.All("accounts");
				if (type == 1)
				{
					string locale = call.Param("rLocale") ?? call.Account.Get("locale");
					accounts = accounts.Where(a => a.Get("locale") == locale);
				}
				else if (type == 2)
				{
					accounts = accounts.Where(a => a.Id == call.Account.Id);
				}
				List<Record> ranked = Ranked(accounts).ToList();
				List<Record> rows = ranked.Take(100).ToList();
				rows.Add(call.Account);
				return "1" + string.Join("%", rows.Select(a =>
					a.Id + "^" + PlayerName(a.Id) + "^" + PlayerCrowns(a.Id) + "^" + LeagueOf(a.Id) + "^" + PlayerLevel(a.Id) + "^0^"
					+ GuildColumns(a) + "^" + (ranked.IndexOf(a) + 1)));
			}
			bool byWar = call.Int("rOrder") == 0;
			IEnumerable<Record> guilds = Store.All("guilds");
			if (call.Int("rType") == 1)
			{
				guilds = guilds.Where(g => g.GetInt("country") == call.Int("countryId"));
			}
			List<Record> order = guilds.OrderByDescending(g => byWar ? g.GetInt("score") : GuildCrowns(g.Id)).ToList();
			List<Record> list = order.Take(100).ToList();
			Record own = Store.Get("guilds", call.Int("guildId"));
			if (own != null)
			{
				list.Add(own);
			}
			return "1" + string.Join("%", list.Select(g =>
				g.Id + "^" + g.Get("name") + "^" + g.GetInt("emblem") + "^" + GuildCrowns(g.Id) + "^0^" + Members(g.Id, false).Count + "^" + MaxMembers()
				+ "^" + g.GetInt("score") + "^0^" + g.GetInt("country") + "^1^" + order.IndexOf(g)));
		}
	}
}
