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
		private const long c_memberCap = 30, c_levelExp = 1000, c_shieldHours = 8;

		private readonly Dictionary<long, int> m_roles = new Dictionary<long, int>();
		private readonly Dictionary<long, List<object>> m_defense = new Dictionary<long, List<object>>();
		private readonly Dictionary<long, long> m_allianceExp = new Dictionary<long, long>();
		private readonly Dictionary<long, long> m_contributions = new Dictionary<long, long>();
		private readonly Dictionary<long, long> m_softContributedAt = new Dictionary<long, long>();
		private readonly Dictionary<long, long> m_shieldEnds = new Dictionary<long, long>();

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
					return new Dictionary<string, object>() { { "alliances", this.Alliances.Where(a => a.InviteOn && a.Members.Count < c_memberCap).Select(this.AllianceTree).ToList<object>() } };
				case "alliance/join":
					return this.JoinAlliance(user, this.Alliances.Find(a => a.Id == Long(args, "alliance_id")));
				case "alliance/join/random":
					Alliance open = this.Alliances.Find(a => a.InviteOn && a.Members.Count < c_memberCap);
					if (open == null)
					{
						throw new Failure(400, 10008, "No alliance found");
					}
					return this.JoinAlliance(user, open);
				case "battle/raid/buy_shield":
					this.Member(user, alliance);
					this.Pay(user, "premium", 50);
					m_shieldEnds[alliance.Id] = Now() + c_shieldHours * 3600;
					return this.AllianceReply(user, false);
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
					return this.DefenseReply(alliance);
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
			if (string.IsNullOrEmpty(name) || this.Alliances.Exists(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase)))
			{
				throw new Failure(400, 10002, "Alliance name in use");
			}
			if (!(args.TryGetValue("free", out object free) && free is bool && (bool)free))
			{
				this.Pay(user, "premium", 50);
			}

			Alliance alliance = new Alliance() { Id = ++this.m_nextId, Name = name, Description = Text(args, "description"), Faction = Long(args, "ft"), InviteOn = !(args.TryGetValue("invite", out object invite) && invite is bool && !(bool)invite) };
			this.Alliances.Add(alliance);
			return this.JoinAlliance(user, alliance, 4);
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
				{ "mc", (long)alliance.Members.Count }, { "lvl", 1 + exp / c_levelExp }, { "xp", exp % c_levelExp }, { "lg", 1L }, { "l", "english" }, { "r", "nz" }, { "c", c_memberCap }, { "ilc", 0L }, { "maxlvl", 10L },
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
				{ "raid_shield", new Dictionary<string, object>() { { "ends", m_shieldEnds.TryGetValue(alliance.Id, out long ends) && ends > Now() ? ends : 0L }, { "hours", c_shieldHours } } },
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
				{ "rank", (long)rank }, { "alliance_id", alliance.Id }, { "alliance_name", alliance.Name }, { "alliance_level", 1 + this.AllianceExp(alliance) / c_levelExp }, { "score", this.AllianceExp(alliance) }, { "faction_type", alliance.Faction }, { "league", 1L },
			};
		}
	}
}
