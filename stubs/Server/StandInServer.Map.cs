// Stand-in for the game server's campaign map paths (/mm/map/..., /mm/3/map/...): the city and difficulty played, node progress and clean-ups.
using System;
using System.Collections.Generic;
using System.Linq;

namespace StandIn.Server
{
	public partial class StandInServer
	{
		private const long c_stars = 0x03, c_started = 0x08, c_finished = 0x10, c_cleanupStarted = 0x20, c_cleanupFinished = 0x40;

		public class MapProgress
		{
			public long City = 1;
			public long Difficulty;
			public long HighestDifficulty;
			public Dictionary<string, long> Nodes = new Dictionary<string, long>();
			public Dictionary<string, long> CleanupEnds = new Dictionary<string, long>();
		}

		private readonly Dictionary<long, MapProgress> m_maps = new Dictionary<long, MapProgress>();

		/// <summary>
		/// Nodes in each city, alike in every difficulty; node numbers run on across the cities of a difficulty.
		/// </summary>
		public List<long> CityNodes { get; } = new List<long>() { 5, 5 };
		public long CleanupSeconds { get; set; } = 4 * 3600;
		public long CleanupPrice { get; set; } = 100;
		public Dictionary<long, string> CleanupRewards { get; } = new Dictionary<long, string>();

		public MapProgress MapOf(long userId)
		{
			lock (this.m_lock)
			{
				MapProgress map;
				if (!this.m_maps.TryGetValue(userId, out map))
				{
					map = new MapProgress();
					this.m_maps[userId] = map;
				}
				return map;
			}
		}

		private object AnswerMap(User user, string path, Dictionary<string, object> args)
		{
			MapProgress map = this.MapOf(user.Id);
			long node = Long(args, "node");
			Dictionary<string, object> reply = this.PlayerState(user);
			switch (path)
			{
				case "map/node/start":
					this.CheckUnlocked(map, node);
					this.SetNode(map, node, this.NodeState(map, node) | c_started);
					reply["node"] = this.NodeReply(map, node);
					break;
				case "map/node/end":
					this.CheckUnlocked(map, node);
					long won;
					user.MapStars.TryGetValue(node, out won);
					long state = this.NodeState(map, node);
					this.SetNode(map, node, (state & ~c_stars) | Math.Max(state & c_stars, Math.Min(won, 3)) | c_started | c_finished);
					map.HighestDifficulty = node == this.CityNodes.Sum() && map.Difficulty == map.HighestDifficulty ? Math.Min(2, map.HighestDifficulty + 1) : map.HighestDifficulty;
					reply["node"] = this.NodeReply(map, node);
					break;
				case "3/map/city/start":
					map.City = Math.Max(1, Long(args, "city", 1));
					break;
				case "map/city/go":
					this.GoToCity(map, Long(args, "city"), Long(args, "difficulty"));
					break;
				case "map/node/cleanup/start":
					this.StartCleanup(user, map, node);
					reply = this.PlayerState(user);
					reply["node"] = this.NodeReply(map, node);
					break;
				case "3/map/node/cleanup/finish":
					reply["rewards"] = this.FinishCleanups(user, map, args);
					reply["wallet"] = this.PlayerState(user)["wallet"];
					break;
			}

			reply["map"] = this.MapMessage(user);
			return reply;
		}

		private Dictionary<string, object> MapMessage(User user)
		{
			MapProgress map = this.MapOf(user.Id);
			long first = this.FirstNode(map.City);
			long count = this.CityNodes[(int)map.City - 1];
			byte[] nodes = new byte[count];
			long progression = 0;
			List<object> cleanups = new List<object>();
			for (long i = 0; i < count; ++i)
			{
				nodes[i] = (byte)this.NodeState(map, first + i);
				progression |= this.Unlocked(map, map.Difficulty, first + i) ? 1L << (int)i : 0;
				cleanups.Add(this.CleanupLeft(map, map.Difficulty, first + i));
			}

			List<object> cities = new List<object>();
			for (long d = 0; d <= map.HighestDifficulty; ++d)
			{
				for (long c = 1; c <= this.CityNodes.Count && this.Unlocked(map, d, this.FirstNode(c)); ++c)
				{
					long last = this.FirstNode(c) + this.CityNodes[(int)c - 1] - 1;
					long stars = 0;
					bool done = true;
					for (long n = this.FirstNode(c); n <= last; ++n)
					{
						stars += this.NodeState(map, d, n) & c_stars;
						done &= (this.NodeState(map, d, n) & c_cleanupStarted) != 0;
					}
					cities.Add(new Dictionary<string, object>() { { "c", c }, { "d", d }, { "id", "city_" + c }, { "s", stars }, { "done", done }, { "last", (this.NodeState(map, d, last) & c_finished) != 0 } });
				}
			}

			return new Dictionary<string, object>()
			{
				{ "city", map.City }, { "difficulty", map.Difficulty }, { "highest_difficulty", map.HighestDifficulty },
				{ "nodes", Convert.ToBase64String(nodes) }, { "progression", progression }, { "ct", cleanups }, { "cities", cities },
			};
		}

		/// <summary>
		/// The first city of a difficulty reached opens at once; a later city opens once the last node before it is played.
		/// </summary>
		private void GoToCity(MapProgress map, long city, long difficulty)
		{
			if (city < 1 || city > this.CityNodes.Count || difficulty < 0 || difficulty > map.HighestDifficulty || !this.Unlocked(map, difficulty, this.FirstNode(city)))
			{
				throw new Failure(400, 10116, "City not unlocked");
			}

			map.City = city;
			map.Difficulty = difficulty;
		}

		private void StartCleanup(User user, MapProgress map, long node)
		{
			long state = this.NodeState(map, node);
			if ((state & c_stars) != 3 || (state & c_cleanupStarted) != 0)
			{
				throw new Failure(400, 10117, "Node can not be cleaned up");
			}
			if (user.Wallet["soft"] < this.CleanupPrice)
			{
				throw new Failure(400, 10020, "Not enough currency");
			}

			user.Wallet["soft"] -= this.CleanupPrice;
			this.SetNode(map, node, state | c_cleanupStarted);
			map.CleanupEnds[Key(map.Difficulty, node)] = Now() + this.CleanupSeconds;
		}

		/// <summary>
		/// Collects every listed node whose clean-up has run its time; each pays its reward and a sum of coins.
		/// </summary>
		private List<object> FinishCleanups(User user, MapProgress map, Dictionary<string, object> args)
		{
			List<object> rewards = new List<object>();
			object listed;
			foreach (object entry in args.TryGetValue("nodes", out listed) && listed is List<object> ? (List<object>)listed : new List<object>())
			{
				long node = Convert.ToInt64(entry);
				long state = this.NodeState(map, node);
				if ((state & c_cleanupStarted) == 0 || (state & c_cleanupFinished) != 0 || this.CleanupLeft(map, map.Difficulty, node) > 0)
				{
					continue;
				}

				this.SetNode(map, node, state | c_cleanupFinished);
				user.Wallet["soft"] += this.CleanupPrice * 2;
				string reward;
				rewards.Add(new Dictionary<string, object>() { { "rid", this.CleanupRewards.TryGetValue(node, out reward) ? reward : "cleanup_" + node }, { "nid", node }, { "d", map.Difficulty } });
			}

			return rewards;
		}

		private void CheckUnlocked(MapProgress map, long node)
		{
			if (!this.Unlocked(map, map.Difficulty, node))
			{
				throw new Failure(400, 10115, "Map node not unlocked");
			}
		}

		/// <summary>
		/// Node 1 is open; any other node once the one before it has stars.
		/// </summary>
		private bool Unlocked(MapProgress map, long difficulty, long node)
		{
			long total = this.CityNodes.Sum();
			return node >= 1 && node <= total && (node == 1 || (this.NodeState(map, difficulty, node - 1) & c_stars) > 0);
		}

		private Dictionary<string, object> NodeReply(MapProgress map, long node)
		{
			return new Dictionary<string, object>() { { "i", node - this.FirstNode(map.City) + 1 }, { "n", this.NodeState(map, node) }, { "ct", this.CleanupLeft(map, map.Difficulty, node) } };
		}

		private long CleanupLeft(MapProgress map, long difficulty, long node)
		{
			long end;
			return map.CleanupEnds.TryGetValue(Key(difficulty, node), out end) && (this.NodeState(map, difficulty, node) & c_cleanupFinished) == 0 ? Math.Max(0, end - Now()) : 0;
		}

		private long FirstNode(long city)
		{
			return this.CityNodes.Take((int)city - 1).Sum() + 1;
		}

		private long NodeState(MapProgress map, long node)
		{
			return this.NodeState(map, map.Difficulty, node);
		}

		private long NodeState(MapProgress map, long difficulty, long node)
		{
			long state;
			return map.Nodes.TryGetValue(Key(difficulty, node), out state) ? state : 0;
		}

		private void SetNode(MapProgress map, long node, long state)
		{
			map.Nodes[Key(map.Difficulty, node)] = state;
		}

		private static string Key(long difficulty, long node)
		{
			return difficulty + ":" + node;
		}
	}
}
