// Stand-in for the game server's paths around a battle: the team boost (/mm/monster/boost_stats), the helpers
// (/mm/mercenary/get_current, /mm/mercenary/refresh, /mm/fyber/slot/refresh_mercenary, /mm/friend/helper) and the
// capture roll (/mm/battle/roll_gacha). Mercenaries and a battle's opponents come from the game data the client
// ships (StreamingAssets/game beside the program), as the real server shares that data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace StandIn.Server
{
	public partial class StandInServer
	{
		public long BoostSubstitutePrice = 10;
		public long MercenaryRefreshPrice = 5;
		public long CapturePrice = 20;
		public double LowCaptureChance = 0.25;
		public double HighCaptureChance = 0.75;

		private readonly Dictionary<long, Dictionary<string, object>> m_mercenaries = new Dictionary<long, Dictionary<string, object>>();
		private readonly Dictionary<long, long> m_helpers = new Dictionary<long, long>();
		private readonly Dictionary<long, Dictionary<string, object>> m_captures = new Dictionary<long, Dictionary<string, object>>();
		private readonly Random m_random = new Random();

		/// <summary>
		/// A boost spends a stat potion, else premium currency; a refresh (paid, or after a video) draws another mercenary;
		/// the current helpers are the mercenary, the monster the first known friend lends and an alliance member's.
		/// </summary>
		private object AnswerHelpers(User user, string path, Dictionary<string, object> args)
		{
			Dictionary<string, object> reply = new Dictionary<string, object>();
			switch (path)
			{
				case "monster/boost_stats":
					if (Long(args, "lvl") < 1 || Long(args, "lvl") > 4)
					{
						throw new Failure(400, 10409, "Boost level out of range");
					}
					Armoury armoury = this.ArmouryOf(user.Id);
					if (armoury.Potions["s"] > 0)
					{
						armoury.Potions["s"]--;
					}
					else
					{
						Spend(user, "premium", this.BoostSubstitutePrice);
					}
					break;
				case "mercenary/get_current":
					if (!this.m_mercenaries.ContainsKey(user.Id))
					{
						this.DrawMercenary(user);
					}
					User friend = args.TryGetValue("friends", out object friends) && friends is List<object> ? ((List<object>)friends).Select(id => this.Users.Find(u => u.Id == Convert.ToInt64(id))).FirstOrDefault(u => u != null && u.Monsters.Count > 0) : null;
					if (friend != null)
					{
						reply["friend_helper"] = new Dictionary<string, object>() { { "m", this.HelperOf(friend) }, { "fid", friend.Id } };
					}
					Alliance alliance = this.Alliances.Find(a => a.Id == user.AllianceId);
					User member = alliance == null ? null : alliance.Members.Where(id => id != user.Id).Select(id => this.Users.Find(u => u.Id == id)).FirstOrDefault(u => u != null && u.Monsters.Count > 0);
					reply["alliance_helper"] = member == null ? new Dictionary<string, object>() { { "t", 0L } } : new Dictionary<string, object>() { { "m", this.HelperOf(member) }, { "fid", member.Id } };
					break;
				case "mercenary/refresh":
					Spend(user, "premium", this.MercenaryRefreshPrice);
					this.DrawMercenary(user);
					break;
				case "fyber/slot/refresh_mercenary":
					this.DrawMercenary(user);
					break;
				case "friend/helper":
					this.m_helpers[user.Id] = Convert.ToInt64(this.MonsterOf(user, Long(args, "monster_id"))["id"]);
					reply["inventory"] = this.Inventory(user);
					return reply;
				case "battle/roll_gacha": return this.RollCapture(user, args);
				default: return null;
			}

			if (this.m_mercenaries.ContainsKey(user.Id))
			{
				reply["mercenary_helper"] = this.m_mercenaries[user.Id];
			}
			reply["inventory"] = this.Inventory(user);
			reply["wallet"] = new Dictionary<string, object>(user.Wallet.ToDictionary(p => p.Key, p => (object)p.Value));
			return reply;
		}

		/// <summary>
		/// The monster a user lends to friends and alliance members: the one set through /mm/friend/helper, else the first.
		/// </summary>
		private Dictionary<string, object> HelperOf(User user)
		{
			long id;
			return this.m_helpers.TryGetValue(user.Id, out id) ? user.Monsters.Find(m => Convert.ToInt64(m["id"]) == id) ?? user.Monsters[0] : user.Monsters[0];
		}

		/// <summary>
		/// A mercenary from the pool the user's level unlocks, another than the current one where the pool allows, at a
		/// tier and level in the ranges of the user's level (the last row's above the table).
		/// </summary>
		private void DrawMercenary(User user)
		{
			JsonElement data;
			if (!GameData("MercenaryUnlockDatabase", out data))
			{
				return;
			}
			Dictionary<string, object> current;
			this.m_mercenaries.TryGetValue(user.Id, out current);
			List<string> pool = data.GetProperty("m_unlock").EnumerateArray()
				.Where(u => u.GetProperty("UseAsMercenary").GetBoolean() && u.GetProperty("MinLevelUnlocked").GetInt64() <= user.Level)
				.Select(u => u.GetProperty("MercenaryUnlock").GetString()).ToList();
			if (pool.Count > 1 && current != null)
			{
				pool.Remove((string)current["m"]);
			}
			List<JsonElement> tiers = data.GetProperty("m_levelTier").EnumerateArray().ToList();
			if (pool.Count == 0 || tiers.Count == 0)
			{
				return;
			}
			JsonElement row = tiers.FirstOrDefault(t => t.GetProperty("PlayerLevel").GetInt64() == user.Level);
			row = row.ValueKind == JsonValueKind.Undefined ? tiers[tiers.Count - 1] : row;
			this.m_mercenaries[user.Id] = new Dictionary<string, object>()
			{
				{ "m", pool[this.m_random.Next(pool.Count)] },
				{ "t", (long)this.m_random.Next(row.GetProperty("MercenaryTierMin").GetInt32(), row.GetProperty("MercenaryTierMax").GetInt32() + 1) },
				{ "l", (long)this.m_random.Next(row.GetProperty("MercenaryLevelMin").GetInt32(), row.GetProperty("MercenaryLevelMax").GetInt32() + 1) },
			};
		}

		/// <summary>
		/// The monster a won battle offers to capture: one of its node's opponents (waves and boss) in the difficulty played.
		/// </summary>
		private Dictionary<string, object> OfferCapture(User user, long node)
		{
			JsonElement map;
			if (!GameData("MapDatabase", out map))
			{
				return null;
			}
			List<JsonElement> difficulties = map.GetProperty("m_difficulties").EnumerateArray().ToList();
			JsonElement difficulty = difficulties[(int)Math.Min(this.MapOf(user.Id).Difficulty, difficulties.Count - 1)];
			List<JsonElement> opponents = new List<JsonElement>();
			foreach (JsonElement found in difficulty.GetProperty("Cities").EnumerateArray().SelectMany(c => c.GetProperty("Zones").EnumerateArray()).SelectMany(z => z.GetProperty("Nodes").EnumerateArray()).Where(n => n.GetProperty("Number").GetInt64() == node))
			{
				opponents.AddRange(found.GetProperty("BattleWaves").EnumerateArray().SelectMany(w => w.GetProperty("Monsters").EnumerateArray()));
				if (found.TryGetProperty("Boss", out JsonElement boss) && boss.ValueKind == JsonValueKind.Object)
				{
					opponents.Add(boss);
				}
			}
			if (opponents.Count == 0)
			{
				return null;
			}
			JsonElement offered = opponents[this.m_random.Next(opponents.Count)];
			Dictionary<string, object> capture = new Dictionary<string, object>() { { "m", offered.GetProperty("Identifier").GetString() }, { "t", offered.GetProperty("Tier").GetInt64() }, { "l", offered.GetProperty("Level").GetInt64() } };
			this.m_captures[user.Id] = capture;
			return capture;
		}

		/// <summary>
		/// Rolls the capture the last won battle offered, once: the high chance costs premium currency. A captured monster
		/// the player already has comes as shards of it.
		/// </summary>
		private object RollCapture(User user, Dictionary<string, object> args)
		{
			Dictionary<string, object> capture;
			if (!this.m_captures.TryGetValue(user.Id, out capture))
			{
				throw new Failure(400, 10032, "Nothing to capture");
			}
			bool high = args.TryGetValue("is_high_chance", out object chance) && chance is bool && (bool)chance;
			if (high)
			{
				Spend(user, "premium", this.CapturePrice);
			}
			this.m_captures.Remove(user.Id);

			List<object> monsters = new List<object>();
			long shards = 0;
			if (this.m_random.NextDouble() < (high ? this.HighCaptureChance : this.LowCaptureChance))
			{
				Dictionary<string, object> monster = user.Monsters.Find(m => (string)m["m"] == (string)capture["m"]);
				if (monster == null)
				{
					monster = this.AddMonster(user.Id, (string)capture["m"], (long)capture["t"], 0, 100);
					monster["l"] = capture["l"];
				}
				else
				{
					shards = 10;
					monster["s"] = Convert.ToInt64(monster["s"]) + shards;
				}
				monsters.Add(monster);
			}
			return new Dictionary<string, object>()
			{
				{ "monsters", monsters }, { "shards", shards },
				{ "wallet", new Dictionary<string, object>(user.Wallet.ToDictionary(p => p.Key, p => (object)p.Value)) },
			};
		}

		private static bool GameData(string name, out JsonElement data)
		{
			string file = Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "game", name + ".json");
			data = File.Exists(file) ? JsonDocument.Parse(File.ReadAllText(file)).RootElement : default(JsonElement);
			return data.ValueKind == JsonValueKind.Object;
		}
	}
}
