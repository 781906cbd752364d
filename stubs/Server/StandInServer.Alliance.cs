// Stand-in for the game server's alliance and raid paths (/mm/alliance/..., /mm/battle/raid/...), answered from the stand-in's state.
using System;
using System.Collections.Generic;
using System.Linq;

namespace StandIn.Server
{
	public partial class StandInServer
	{
		private static readonly string[] s_roles = { "Member", "Officer", "Elder", "SecondInCommand", "Leader" };
		private static readonly long[] s_roleMasks = { 0, 2, 7, 15, 15 };
		private const long c_memberCap = 30, c_levelExp = 1000, c_maxLevel = 3, c_leagues = 2, c_shieldHours = 8, c_week = 7 * 24 * 3600;

		private readonly long m_raidEventEnd = Now() + c_week;
		private readonly Dictionary<long, int> m_roles = new Dictionary<long, int>();
		private readonly Dictionary<long, List<object>> m_defense = new Dictionary<long, List<object>>();
		private readonly Dictionary<long, long> m_allianceExp = new Dictionary<long, long>();
		private readonly Dictionary<long, long> m_contributions = new Dictionary<long, long>();
		private readonly Dictionary<long, long> m_softContributedAt = new Dictionary<long, long>();
		private readonly Dictionary<long, long> m_shieldEnds = new Dictionary<long, long>();
		private readonly Dictionary<long, long> m_leagues = new Dictionary<long, long>();
		private readonly Dictionary<long, long> m_joinLevels = new Dictionary<long, long>();

		private object AnswerAlliance(User user, string path, Dictionary<string, object> args)
		{
			Alliance alliance = this.Alliances.Find(a => a.Id == user.AllianceId);
			switch (path)
			{
				case "alliance":
					if (args.ContainsKey("name"))
					{
						return this.CreateAlliance(user, args);
					}
					return alliance == null ? new Dictionary<string, object>() { { "alliance", null } } : this.AllianceReply(user, args.ContainsKey("with_members") && args["with_members"] is bool && (bool)args["with_members"]);
				case "alliance/search":
					string keyword = Text(args, "keyword") ?? string.Empty;
					return new Dictionary<string, object>() { { "r", this.Alliances.Where(a => a.Name.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0).Select(this.AllianceTree).ToList<object>() } };
				case "alliance/find":
					return new Dictionary<string, object>() { { "alliances", this.Alliances.Where(a => this.Open(a, user)).Select(this.AllianceTree).ToList<object>() } };
				case "alliance/join":
					return this.JoinAlliance(user, this.Alliances.Find(a => a.Id == Long(args, "alliance_id")));
				case "alliance/join/random":
					Alliance open = this.Alliances.Find(a => this.Open(a, user));
					if (open == null)
					{
						throw new Failure(400, 10008, "No alliance found");
					}
					return this.JoinAlliance(user, open);
			}

			if (path.StartsWith("battle/raid/"))
			{
				this.Member(user, alliance);
				return this.AnswerRaid(user, alliance, path.Substring("battle/raid/".Length), args);
			}
			if (!path.StartsWith("alliance/"))
			{
				return null;
			}

			this.Member(user, alliance);
			switch (path)
			{
				case "alliance/members": return this.AllianceReply(user, true);
				case "alliance/leave":
					alliance.Members.Remove(user.Id);
					user.AllianceId = 0;
					if (m_roles[user.Id] == 4 && alliance.Members.Count > 0)
					{
						m_roles[alliance.Members[0]] = 4;
					}
					m_roles.Remove(user.Id);
					if (alliance.Members.Count == 0)
					{
						this.Alliances.Remove(alliance);
					}
					return new Dictionary<string, object>() { { "alliance", null } };
				case "alliance/user/promote":
				case "alliance/user/demote":
				case "alliance/user/kick":
					long target = Long(args, "user_id");
					if (!alliance.Members.Contains(target))
					{
						throw new Failure(400, 10025, "Not a member");
					}
					string action = path.Substring("alliance/user/".Length);
					if (!this.Allowed(user.Id, action == "kick" ? 4 : 8) || m_roles[target] >= m_roles[user.Id])
					{
						throw new Failure(400, 10009, "Not allowed");
					}
					if (action == "kick")
					{
						alliance.Members.Remove(target);
						m_roles.Remove(target);
						this.FindUser(target).AllianceId = 0;
					}
					else
					{
						m_roles[target] = action == "promote" ? (m_roles[target] == 0 ? 1 : 3) : (m_roles[target] >= 2 ? 1 : 0);
					}
					return this.AllianceReply(user, true);
				case "alliance/edit":
					if (!this.Allowed(user.Id, 1))
					{
						throw new Failure(400, 10009, "Not allowed");
					}
					alliance.Description = Text(args, "description") ?? alliance.Description;
					alliance.InviteOn = args.ContainsKey("accept_join") ? (bool)args["accept_join"] : alliance.InviteOn;
					m_joinLevels[alliance.Id] = args.ContainsKey("min_member_level") ? Long(args, "min_member_level") : this.JoinLevel(alliance);
					if (args.ContainsKey("league"))
					{
						long league = Long(args, "league");
						if (league < 1 || league > this.LeagueUnlocked(alliance))
						{
							throw new Failure(400, 1003, "League locked");
						}
						m_leagues[alliance.Id] = league;
					}
					return this.AllianceReply(user, false);
				case "alliance/xp_costs": return new Dictionary<string, object>() { { "alliance_leveling", this.Leveling(user) } };
				case "alliance/buy_xp":
					string currency = Text(args, "currency");
					string wallet = currency == "sf" ? "soft" : currency == "ac" ? "alliance" : "premium";
					long cost = currency == "sf" ? 1000 : currency == "ac" ? 100 : 20;
					if (Long(args, "expected_cost") != cost || (currency == "sf" && this.SoftResetAt(user) > Now()))
					{
						throw new Failure(400, currency == "sf" ? 10024 : 10023, "Purchase not available");
					}
					this.Pay(user, wallet, cost);
					if (currency == "sf")
					{
						m_softContributedAt[user.Id] = Now();
					}
					long exp = currency == "sf" ? 100 : currency == "ac" ? 150 : 500;
					m_allianceExp[alliance.Id] = this.AllianceExp(alliance) + exp;
					m_contributions[user.Id] = (m_contributions.TryGetValue(user.Id, out long given) ? given : 0) + exp;
					Dictionary<string, object> bought = this.AllianceReply(user, false);
					bought["alliance_leveling"] = this.Leveling(user);
					bought["wallet"] = new Dictionary<string, object>(user.Wallet.ToDictionary(p => p.Key, p => (object)p.Value));
					return bought;
				case "alliance/xp_contributions":
					int rank = 0;
					return new Dictionary<string, object>()
					{
						{ "alliance_xp_contributions", new Dictionary<string, object>() { { "e", alliance.Members.OrderByDescending(id => m_contributions.TryGetValue(id, out long xp) ? xp : 0).Select(id => (object)new Dictionary<string, object>()
							{ { "xp", m_contributions.TryGetValue(id, out long xp) ? xp : 0 }, { "pid", id }, { "a", this.FindUser(id).Name }, { "r", (long)++rank } }).ToList() } } },
					};
				case "alliance/defense/edit":
					m_defense[user.Id] = args.TryGetValue("monsters", out object ids) && ids is List<object> ? ((List<object>)ids).Select(id => (object)user.Monsters.Find(m => Convert.ToInt64(m["id"]) == Convert.ToInt64(id))).Where(m => m != null).ToList() : new List<object>();
					Dictionary<string, object> defense = this.DefenseReply(alliance);
					defense["monsters"] = Lineup(user, m_defense[user.Id].Select(m => ((Dictionary<string, object>)m)["id"]).ToList(), "rd");
					return defense;
				case "alliance/defense/all": return this.DefenseReply(alliance);
				case "alliance/leaderboard":
					List<Alliance> ranked = this.Alliances.OrderByDescending(this.AllianceExp).ToList();
					return new Dictionary<string, object>()
					{
						{ "current", ranked.Select((a, i) => (object)this.RankTree(a, i + 1)).ToList() },
						{ "previous", new List<object>() },
						{ "alliance_current", this.RankTree(alliance, ranked.IndexOf(alliance) + 1) },
					};
			}

			throw new Failure(404, 1003, "Unknown path /mm/" + path);
		}

		private void Member(User user, Alliance alliance)
		{
			if (alliance == null)
			{
				throw new Failure(400, 10004, "Not in an alliance");
			}
		}

		private bool Allowed(long userId, long permission)
		{
			return (s_roleMasks[m_roles[userId]] & permission) != 0;
		}

		private void Pay(User user, string wallet, long cost)
		{
			if (user.Wallet[wallet] < cost)
			{
				throw new Failure(400, 10006, "Insufficient currency");
			}
			user.Wallet[wallet] -= cost;
		}

		private object CreateAlliance(User user, Dictionary<string, object> args)
		{
			if (user.AllianceId != 0)
			{
				throw new Failure(400, 10005, "Already in an alliance");
			}
			string name = Text(args, "name");
			if (string.IsNullOrEmpty(name))
			{
				throw new Failure(400, 10003, "Alliance name missing");
			}
			if (this.Alliances.Exists(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase)))
			{
				throw new Failure(400, 10002, "Alliance name in use");
			}
			if (!(args.TryGetValue("free", out object free) && free is bool && (bool)free))
			{
				this.Pay(user, "premium", 50);
			}

			Alliance alliance = new Alliance() { Id = ++this.m_nextId, Name = name, Description = Text(args, "description"), Faction = Long(args, "ft"), InviteOn = !(args.TryGetValue("invite", out object invite) && invite is bool && !(bool)invite) };
			this.Alliances.Add(alliance);
			Dictionary<string, object> created = (Dictionary<string, object>)this.JoinAlliance(user, alliance, 4);
			created["wallet"] = new Dictionary<string, object>(user.Wallet.ToDictionary(p => p.Key, p => (object)p.Value));
			return created;
		}

		private bool Open(Alliance alliance, User user)
		{
			return alliance.InviteOn && alliance.Members.Count < c_memberCap && user.Level >= this.JoinLevel(alliance);
		}

		private long JoinLevel(Alliance alliance)
		{
			return m_joinLevels.TryGetValue(alliance.Id, out long level) ? level : 0;
		}

		private long League(Alliance alliance)
		{
			return m_leagues.TryGetValue(alliance.Id, out long league) ? league : 1;
		}

		/// <summary>
		/// League n opens at alliance level n.
		/// </summary>
		private long LeagueUnlocked(Alliance alliance)
		{
			return Math.Min(this.Level(alliance), c_leagues);
		}

		private long Level(Alliance alliance)
		{
			return Math.Min(1 + this.AllianceExp(alliance) / c_levelExp, c_maxLevel);
		}

		private object JoinAlliance(User user, Alliance alliance, int role = 0)
		{
			if (alliance == null)
			{
				throw new Failure(400, 10008, "No alliance found");
			}
			if (user.AllianceId != 0)
			{
				throw new Failure(400, 10005, "Already in an alliance");
			}
			if (alliance.Members.Count >= c_memberCap || (role == 0 && !alliance.InviteOn))
			{
				throw new Failure(400, 10007, "Alliance full");
			}
			alliance.Members.Add(user.Id);
			user.AllianceId = alliance.Id;
			m_roles[user.Id] = role;
			return this.AllianceReply(user, true);
		}

		private long AllianceExp(Alliance alliance)
		{
			return m_allianceExp.TryGetValue(alliance.Id, out long exp) ? exp : 0;
		}

		private long SoftResetAt(User user)
		{
			return m_softContributedAt.TryGetValue(user.Id, out long at) ? at + 24 * 3600 : 0;
		}

		private Dictionary<string, object> AllianceTree(Alliance alliance)
		{
			long exp = this.AllianceExp(alliance);
			return new Dictionary<string, object>()
			{
				{ "id", alliance.Id }, { "n", alliance.Name }, { "d", alliance.Description }, { "f", alliance.Faction }, { "i", alliance.InviteOn },
				{ "mc", (long)alliance.Members.Count }, { "lvl", this.Level(alliance) }, { "xp", exp - (this.Level(alliance) - 1) * c_levelExp }, { "lg", this.League(alliance) }, { "l", "english" }, { "r", "nz" }, { "c", c_memberCap },
				{ "ilc", this.JoinLevel(alliance) }, { "maxlvl", c_maxLevel }, { "su", new Dictionary<string, object>() { { "lu", this.LeagueUnlocked(alliance) } } },
			};
		}

		private Dictionary<string, object> MemberTree(long userId)
		{
			User member = this.FindUser(userId);
			return new Dictionary<string, object>()
			{
				{ "name", s_roles[m_roles[userId]] }, { "permission_mask", s_roleMasks[m_roles[userId]] }, { "user_id", userId }, { "alias", member.Name }, { "master_level", member.Level }, { "vip", false },
			};
		}

		private Dictionary<string, object> AllianceReply(User user, bool withMembers)
		{
			Alliance alliance = this.Alliances.Find(a => a.Id == user.AllianceId);
			Dictionary<string, object> role = this.MemberTree(user.Id);
			Dictionary<string, object> reply = new Dictionary<string, object>()
			{
				{ "alliance", this.AllianceTree(alliance) },
				{ "alliance_role", new Dictionary<string, object>() { { "name", role["name"] }, { "permission_mask", role["permission_mask"] } } },
				{ "raid_shield", this.ShieldTree(alliance) },
				{ "alliance_lab", this.Keys(alliance).Select((k, i) => new { k, i }).ToDictionary(p => s_factions[p.i], p => (object)p.k) },
				{ "alliance_attack_costs", s_factions.ToDictionary(f => f, f => (object)c_keyCost) },
				{ "raid_costs", new Dictionary<string, object>() { { "rfk_ratio", 0.5 } } },
				{ "raid", this.RaidTree(user, alliance) },
				{ "alliance_leveling", this.Leveling(user) },
			};
			if (withMembers)
			{
				reply["alliance_members"] = new Dictionary<string, object>() { { "list", alliance.Members.Select(id => (object)this.MemberTree(id)).ToList() } };
			}
			return reply;
		}

		private Dictionary<string, object> DefenseReply(Alliance alliance)
		{
			return new Dictionary<string, object>()
			{
				{ "alliance_defense", alliance.Members.ToDictionary(id => id.ToString(), id => (object)(m_defense.TryGetValue(id, out List<object> crew) ? crew : new List<object>())) },
			};
		}

		private Dictionary<string, object> Leveling(User user)
		{
			return new Dictionary<string, object>()
			{
				{ "costs", new Dictionary<string, object>() { { "reset", this.SoftResetAt(user) }, { "soft_cost", 1000L }, { "alliance_cost", 100L }, { "premium_cost", 20L }, { "soft_value", 100L }, { "alliance_value", 150L }, { "premium_value", 500L } } },
				{ "rewards", new Dictionary<string, object>() { { "soft_rate", 1.0 }, { "alliance_rate", 1.0 }, { "premium_rate", 1.0 } } },
			};
		}

		private Dictionary<string, object> RankTree(Alliance alliance, int rank)
		{
			return new Dictionary<string, object>()
			{
				{ "rank", (long)rank }, { "alliance_id", alliance.Id }, { "alliance_name", alliance.Name }, { "alliance_level", this.Level(alliance) }, { "score", this.AllianceExp(alliance) }, { "faction_type", alliance.Faction }, { "league", this.League(alliance) },
			};
		}

		private static readonly string[] s_factions = { "red", "blue", "green", "dark", "light" };
		private const long c_keyCost = 1, c_raidSeconds = 3600, c_battleSeconds = 300;
		private const int c_start = 0, c_pickTeam = 1, c_pickOpponent = 2, c_ended = 4;

		private class Raid
		{
			public string Id;
			public Alliance Attacker, Defender;
			public long Ends;
			public List<long> Defenders = new List<long>();
			public Dictionary<long, int> Phase = new Dictionary<long, int>();
			public Dictionary<long, long> Battling = new Dictionary<long, long>(), DefeatedBy = new Dictionary<long, long>(), Kills = new Dictionary<long, long>(), Wins = new Dictionary<long, long>(), Stolen = new Dictionary<long, long>();
			public Dictionary<long, List<object>> Killers = new Dictionary<long, List<object>>();
			public List<long> Fallen = new List<long>();
		}

		private readonly Dictionary<long, Raid> m_raids = new Dictionary<long, Raid>();
		private readonly Dictionary<long, Raid> m_raidedBy = new Dictionary<long, Raid>();
		private readonly Dictionary<long, long[]> m_keys = new Dictionary<long, long[]>();
		private readonly Dictionary<long, long> m_stash = new Dictionary<long, long>();
		private readonly Dictionary<long, long> m_shieldBuyer = new Dictionary<long, long>();

		private object AnswerRaid(User user, Alliance alliance, string path, Dictionary<string, object> args)
		{
			Raid raid = m_raids.TryGetValue(alliance.Id, out Raid running) ? running : null;
			if (path == "buy_shield")
			{
				this.Pay(user, "premium", 50);
				m_shieldEnds[alliance.Id] = Now() + c_shieldHours * 3600;
				m_shieldBuyer[alliance.Id] = user.Id;
				Dictionary<string, object> shielded = this.AllianceReply(user, false);
				shielded["wallet"] = new Dictionary<string, object>(user.Wallet.ToDictionary(p => p.Key, p => (object)p.Value));
				return shielded;
			}
			if (path == "report/defense")
			{
				return m_raidedBy.TryGetValue(alliance.Id, out Raid on) ? this.DefenseReport(on, user.Id) : new Dictionary<string, object>();
			}
			if (path == "find" || path == "start")
			{
				if (!this.Allowed(user.Id, 2))
				{
					throw new Failure(400, 10009, "Not allowed");
				}
				if (raid != null && Running(raid))
				{
					throw new Failure(400, 10011, "Already attacking");
				}
			}
			else if (raid == null || !raid.Phase.ContainsKey(user.Id))
			{
				throw new Failure(400, 10154, "Raid expired or invalid");
			}

			Dictionary<string, object> reply = new Dictionary<string, object>();
			switch (path)
			{
				case "find":
					long faction = Long(args, "ft");
					Alliance defender = this.Alliances.Find(a => a.Faction == faction && a != alliance && !this.UnderAttack(a) && !(m_shieldEnds.TryGetValue(a.Id, out long ends) && ends > Now()));
					if (defender == null)
					{
						throw new Failure(400, 10163, "No alliances found");
					}
					long[] keys = this.Keys(alliance);
					if (keys[faction] < c_keyCost)
					{
						throw new Failure(400, 10006, "Insufficient currency");
					}
					keys[faction] -= c_keyCost;
					reply = this.AllianceReply(user, false);
					reply["defender"] = this.AllianceTree(defender);
					reply["a"] = this.Stash(defender);
					return reply;
				case "start":
					Alliance target = this.Alliances.Find(a => a.Id == Long(args, "opponent_id"));
					if (target == null || this.UnderAttack(target))
					{
						throw new Failure(400, 10010, "Alliance already under attack");
					}
					raid = new Raid() { Id = "raid-" + (++this.m_nextId), Attacker = alliance, Defender = target, Ends = Now() + c_raidSeconds };
					raid.Defenders.AddRange(target.Members.Where(id => m_defense.TryGetValue(id, out List<object> crew) && crew.Count > 0));
					if (raid.Defenders.Count == 0)
					{
						reply["report"] = this.AttackReport(raid, user.Id);
						return reply;
					}
					m_raids[alliance.Id] = raid;
					m_raidedBy[target.Id] = raid;
					alliance.Members.ForEach(id => raid.Phase[id] = c_pickTeam);
					break;
				case "team_select":
					if (raid.Phase.TryGetValue(user.Id, out int phase) && phase != c_pickTeam)
					{
						throw new Failure(400, 10150, "Team already set");
					}
					raid.Phase[user.Id] = c_pickOpponent;
					reply["monsters"] = Lineup(user, args.TryGetValue("team", out object team) && team is List<object> ? (List<object>)team : new List<object>(), "ri");
					break;
				case "opponent_find":
					reply["o"] = raid.Defenders.Select(id => (object)new Dictionary<string, object>()
					{
						{ "id", id }, { "m", m_defense[id] }, { "l", this.FindUser(id).Level }, { "a", this.FindUser(id).Name }, { "bt", raid.Battling.TryGetValue(id, out long by) ? by : 0L },
						{ "d", raid.DefeatedBy.ContainsKey(id) ? 1L : 0L }, { "db", raid.DefeatedBy.TryGetValue(id, out long winner) ? this.FindUser(winner).Name : null }, { "sc", false }, { "vip", false },
					}).ToList();
					return reply;
				case "opponent_select":
					long opponent = Long(args, "opponent_id");
					if (raid.DefeatedBy.ContainsKey(opponent))
					{
						throw new Failure(400, 10161, "Opponent already defeated");
					}
					if (raid.Battling.TryGetValue(opponent, out long other) && other != user.Id)
					{
						throw new Failure(400, 10162, "Opponent under attack");
					}
					raid.Battling[opponent] = user.Id;
					reply["et"] = Now() + c_battleSeconds;
					return reply;
				case "submit":
					this.SubmitRaid(user, raid, args, reply);
					break;
				case "team_withdraw":
					raid.Phase[user.Id] = c_ended;
					reply["exp"] = new Dictionary<string, object>() { { "user", 0L }, { "monsters", new List<object>() } };
					break;
				case "report/end_report":
					reply = this.AttackReport(raid, user.Id);
					raid.Phase.Remove(user.Id);
					if (raid.Phase.Count == 0)
					{
						m_raids.Remove(alliance.Id);
					}
					break;
				default:
					throw new Failure(404, 1003, "Unknown path /mm/battle/raid/" + path);
			}
			reply["raid"] = this.RaidTree(user, alliance);
			return reply;
		}

		/// <summary>
		/// The defender the user fights falls when every one of its monsters is sent back with no health; the attacker then takes the
		/// defender's share of its alliance's stash. The raid ends when every defender has fallen.
		/// </summary>
		private void SubmitRaid(User user, Raid raid, Dictionary<string, object> args, Dictionary<string, object> reply)
		{
			long defender = raid.Battling.FirstOrDefault(b => b.Value == user.Id).Key;
			if (defender == 0)
			{
				throw new Failure(400, 10154, "Raid expired or invalid");
			}
			raid.Battling.Remove(defender);
			List<Dictionary<string, object>> mine = Pairs(args, "player_monsters"), theirs = Pairs(args, "opponent_monsters");
			bool won = theirs.All(m => Long(m, "h") <= 0) && !(args.TryGetValue("out_of_time", out object late) && late is bool && (bool)late);
			long killed = mine.Count(m => Long(m, "h") <= 0), stolen = 0;
			raid.Kills[defender] = (raid.Kills.TryGetValue(defender, out long kills) ? kills : 0) + killed;
			if (won)
			{
				stolen = this.Stash(raid.Defender) / (raid.Defenders.Count - raid.DefeatedBy.Count);
				m_stash[raid.Defender.Id] = this.Stash(raid.Defender) - stolen;
				m_stash[raid.Attacker.Id] = this.Stash(raid.Attacker) + stolen;
				raid.Stolen[user.Id] = (raid.Stolen.TryGetValue(user.Id, out long taken) ? taken : 0) + stolen;
				raid.DefeatedBy[defender] = user.Id;
				raid.Fallen.Add(defender);
				raid.Killers[defender] = mine.Select(m => (object)user.Monsters.Find(o => Convert.ToInt64(o["id"]) == Long(m, "id"))).Where(m => m != null).ToList();
				user.Wallet["soft"] += 100;
			}
			else
			{
				raid.Wins[defender] = (raid.Wins.TryGetValue(defender, out long wins) ? wins : 0) + 1;
			}
			if (raid.DefeatedBy.Count == raid.Defenders.Count)
			{
				raid.Phase.Keys.ToList().ForEach(id => raid.Phase[id] = c_ended);
			}
			reply["win"] = won ? 1L : theirs.All(m => Long(m, "h") <= 0) || killed < mine.Count ? 3L : 2L;
			reply["stolen"] = stolen;
			reply["contributed"] = stolen;
			reply["soft"] = won ? 100L : 0L;
			reply["exp"] = new Dictionary<string, object>() { { "user", 0L }, { "monsters", mine.Select(m => (object)new Dictionary<string, object>() { { "id", Long(m, "id") }, { "l", 0L }, { "xp", 0L } }).ToList() } };
			reply["wallet"] = new Dictionary<string, object>(user.Wallet.ToDictionary(p => p.Key, p => (object)p.Value));
		}

		/// <summary>
		/// Marks the user's monsters in the raid line-up (key "ri" attackers, "rd" defenders) with their order in it, and gives the monster list.
		/// </summary>
		private static Dictionary<string, object> Lineup(User user, List<object> ids, string key)
		{
			foreach (Dictionary<string, object> monster in user.Monsters)
			{
				int order = ids.FindIndex(id => Convert.ToInt64(id) == Convert.ToInt64(monster["id"]));
				if (order < 0)
				{
					monster.Remove(key);
				}
				else
				{
					monster[key] = (long)order;
				}
			}
			return new Dictionary<string, object>() { { "list", user.Monsters } };
		}

		private static List<Dictionary<string, object>> Pairs(Dictionary<string, object> args, string key)
		{
			return args.TryGetValue(key, out object list) && list is List<object> ? ((List<object>)list).OfType<Dictionary<string, object>>().ToList() : new List<Dictionary<string, object>>();
		}

		/// <summary>
		/// The latest raid on each alliance stays for its defence report; the alliance is under attack until it ends.
		/// </summary>
		private bool UnderAttack(Alliance alliance)
		{
			return m_raidedBy.TryGetValue(alliance.Id, out Raid raid) && Running(raid);
		}

		private static bool Running(Raid raid)
		{
			return raid.DefeatedBy.Count < raid.Defenders.Count && raid.Ends > Now();
		}

		private long[] Keys(Alliance alliance)
		{
			if (!m_keys.ContainsKey(alliance.Id))
			{
				m_keys[alliance.Id] = new long[] { 3, 3, 3, 3, 3 };
			}
			return m_keys[alliance.Id];
		}

		private long Stash(Alliance alliance)
		{
			return m_stash.TryGetValue(alliance.Id, out long stash) ? stash : 1000;
		}

		private Dictionary<string, object> ShieldTree(Alliance alliance)
		{
			Dictionary<string, object> shield = new Dictionary<string, object>() { { "end", m_shieldEnds.TryGetValue(alliance.Id, out long ends) && ends > Now() ? ends : 0L }, { "length_hours", c_shieldHours } };
			if (m_shieldBuyer.TryGetValue(alliance.Id, out long buyer) && (long)shield["end"] > 0)
			{
				shield["member"] = new Dictionary<string, object>() { { "user_id", buyer }, { "alias", this.FindUser(buyer).Name }, { "vip", false } };
			}
			return shield;
		}

		/// <summary>
		/// The raid state the alliance message carries: the event (stash, attacker), the raid the alliance is fighting and the user's part in it.
		/// </summary>
		private Dictionary<string, object> RaidTree(User user, Alliance alliance)
		{
			Dictionary<string, object> eventTree = new Dictionary<string, object>() { { "m", this.Stash(alliance) }, { "lg", this.League(alliance) }, { "ac", 0L }, { "et", this.m_raidEventEnd } };
			if (this.UnderAttack(alliance))
			{
				Raid on = m_raidedBy[alliance.Id];
				eventTree["attacker"] = new Dictionary<string, object>() { { "n", on.Attacker.Name }, { "ft", on.Attacker.Faction }, { "et", on.Ends } };
			}
			Dictionary<string, object> tree = new Dictionary<string, object>() { { "event", eventTree } };
			if (m_raids.TryGetValue(alliance.Id, out Raid raid) && raid.Phase.TryGetValue(user.Id, out int phase))
			{
				tree["battle"] = new Dictionary<string, object>()
				{
					{ "uid", raid.Id }, { "aid", raid.Defender.Id }, { "et", raid.Ends }, { "bl", (double)c_battleSeconds }, { "a", raid.Defender.Name }, { "ft", raid.Defender.Faction }, { "dc", (long)(raid.Defenders.Count - raid.DefeatedBy.Count) },
				};
				tree["user"] = new Dictionary<string, object>() { { "p", (long)phase } };
				if (phase == c_ended)
				{
					((Dictionary<string, object>)tree["user"])["attack_report"] = this.AttackReport(raid, user.Id);
				}
			}
			else
			{
				tree["user"] = new Dictionary<string, object>() { { "p", (long)c_start } };
			}
			return tree;
		}

		private Dictionary<string, object> AttackReport(Raid raid, long userId)
		{
			KeyValuePair<long, long> top = raid.Stolen.OrderByDescending(s => s.Value).FirstOrDefault();
			return new Dictionary<string, object>()
			{
				{ "enemy_name", raid.Defender.Name }, { "enemy_faction", raid.Defender.Faction }, { "enemy_level", this.Level(raid.Defender) }, { "league", this.League(raid.Defender) },
				{ "defeated", (long)raid.DefeatedBy.Count }, { "enemies", (long)raid.Defenders.Count }, { "stolen", raid.Stolen.Values.Sum() }, { "contribution", raid.Stolen.TryGetValue(userId, out long mine) ? mine : 0L },
				{ "top_name", top.Key != 0 ? this.FindUser(top.Key).Name : null }, { "top_contribution", top.Value },
			};
		}

		private Dictionary<string, object> DefenseReport(Raid raid, long userId)
		{
			long killer = raid.Kills.OrderByDescending(k => k.Value).FirstOrDefault().Key;
			Dictionary<string, object> report = new Dictionary<string, object>()
			{
				{ "raid_id", raid.Id }, { "enemy_name", raid.Attacker.Name }, { "enemy_faction", raid.Attacker.Faction }, { "enemy_level", this.Level(raid.Attacker) },
				{ "stolen", raid.Stolen.Values.Sum() }, { "surviving", (long)(raid.Defenders.Count - raid.DefeatedBy.Count) }, { "defenders", (long)raid.Defenders.Count },
				{ "first_to_fall", raid.Fallen.Count > 0 ? this.FindUser(raid.Fallen[0]).Name : null }, { "top_killer", killer != 0 ? this.FindUser(killer).Name : null },
			};
			if (raid.Defenders.Contains(userId))
			{
				report["team"] = new Dictionary<string, object>()
				{
					{ "defeated", raid.DefeatedBy.ContainsKey(userId) ? 1L : 0L }, { "kills", raid.Kills.TryGetValue(userId, out long kills) ? kills : 0L }, { "wins", raid.Wins.TryGetValue(userId, out long wins) ? wins : 0L },
					{ "killed_by", raid.DefeatedBy.TryGetValue(userId, out long by) ? this.FindUser(by).Name : null }, { "killed_by_monsters", raid.Killers.TryGetValue(userId, out List<object> monsters) ? monsters : new List<object>() },
				};
			}
			return report;
		}
	}
}
