// Stand-in for the game server's inbox reward, event message, weekly payout, map event and payload paths (/mm/messaging/..., /mm/map_events/..., /mm/alliance/claim_payout_rewards, /mm/payload/...).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace StandIn.Server
{
	public partial class StandInServer
	{
		public class MapEvent
		{
			public long Id;
			public string Identifier = "daily_1";
			public string Type = "daily";
			public int Nodes = 1;
			public long Ends;
			public long Reward = 100;
			public long OfferCost = 20;
			public string Bundle = "event_1";
			public string OfferPricing = "event_offer";
			public string OfferReward = "event_offer_reward";
			public Dictionary<long, string> Rewards = new Dictionary<long, string>() { { 1, "daily_1_reward" } };

			/// <summary>
			/// The week's event: two battles, a reward after each.
			/// </summary>
			public static MapEvent Weekly(long id, long ends)
			{
				return new MapEvent() { Id = id, Identifier = "weekly_1", Type = "weekly", Nodes = 2, Ends = ends, Rewards = new Dictionary<long, string>() { { 1, "weekly_1_reward_1" }, { 2, "weekly_1_reward_2" } } };
			}

			/// <summary>
			/// The event's data as the event service and the map status carry it.
			/// </summary>
			public Dictionary<string, object> Data()
			{
				return new Dictionary<string, object>()
				{
					{ "event_type", this.Type }, { "event_id", this.Identifier }, { "bundle", this.Bundle }, { "offer_pricing", this.OfferPricing }, { "offer_reward", this.OfferReward },
					{ "rewards", this.Rewards.Select(r => (object)new Dictionary<string, object>() { { "battles", r.Key }, { "reward", r.Value } }).ToList() },
				};
			}
		}

		private class EventProgress
		{
			public bool Entered;
			public byte[] Nodes;
			public bool Collected;
			public bool OfferBought;
		}

		public List<MapEvent> MapEvents { get; } = new List<MapEvent>();

		private readonly HashSet<string> m_claimed = new HashSet<string>();
		private readonly Dictionary<string, EventProgress> m_progress = new Dictionary<string, EventProgress>();
		private readonly Dictionary<long, long> m_payouts = new Dictionary<long, long>();

		/// <summary>
		/// The weekly payout the user's next claim receives, in soft currency.
		/// </summary>
		public void SetPayout(long userId, long amount)
		{
			lock (this.m_lock)
			{
				m_payouts[userId] = amount;
			}
		}

		/// <summary>
		/// The events, as background messages in the user's inbox until a day after they end (the client asks the event service for the events they name).
		/// </summary>
		private IEnumerable<Dictionary<string, object>> EventMessages()
		{
			return this.MapEvents.Select(e => new Dictionary<string, object>() { { "guid", "event-" + e.Id }, { "type", 0L }, { "recipient", "user" }, { "event_id", e.Id }, { "expires", e.Ends + 86400 } });
		}

		private List<object> LimitedTimeEvents(Dictionary<string, object> args)
		{
			List<object> ids = args.TryGetValue("ids", out object list) && list is List<object> ? (List<object>)list : new List<object>();
			return this.MapEvents.Where(e => ids.Any(id => Convert.ToInt64(id) == e.Id)).Select(e => (object)new Dictionary<string, object>() { { "id", e.Id }, { "hash", e.Identifier + e.Ends }, { "start", Now() - 60 }, { "end", e.Ends }, { "data", e.Data() } }).ToList();
		}

		private object AnswerEvents(User user, string path, Dictionary<string, object> args)
		{
			switch (path)
			{
				case "messaging/user_inbox_reward_state":
					return (args.TryGetValue("guids", out object guids) && guids is List<object> ? (List<object>)guids : new List<object>()).ToDictionary(g => g.ToString(), g => (object)m_claimed.Contains(user.Id + "/" + g));
				case "messaging/claim_user_inbox_reward":
					string guid = Text(args, "guid");
					Dictionary<string, object> message = user.Messages.Find(m => (string)m["guid"] == guid);
					if (message == null || m_claimed.Contains(user.Id + "/" + guid))
					{
						throw new Failure(400, message == null ? 10051 : 10052, "Reward not available");
					}
					m_claimed.Add(user.Id + "/" + guid);
					return this.Reward(user, message.TryGetValue("data", out object data) && data is Dictionary<string, object> && ((Dictionary<string, object>)data).TryGetValue("soft", out object soft) ? Convert.ToInt64(soft) : 0);
				case "messaging/events":
					return new Dictionary<string, object>()
					{
						{ "user", this.MapEvents.Where(e => e.Ends > Now()).Select(e => (object)new Dictionary<string, object>() { { "event_id", e.Id }, { "type", 0L }, { "id", e.Id }, { "expires", e.Ends }, { "data", e.Data() } }).ToList() },
						{ "alliance", new List<object>() }, { "app", new List<object>() },
					};
				case "messaging/event_rewards":
					return new Dictionary<string, object>() { { "rewards", this.MapEvents.Where(e => this.Progress(user, e).Collected).Select(e => (object)new Dictionary<string, object>() { { "id", e.Id }, { "expires", e.Ends } }).ToList() } };
				case "alliance/claim_payout_rewards":
					if (!m_payouts.TryGetValue(user.Id, out long payout))
					{
						throw new Failure(400, 10053, "No payout to claim");
					}
					m_payouts.Remove(user.Id);
					Dictionary<string, object> paid = this.Reward(user, payout, "alliance");
					foreach (KeyValuePair<string, object> entry in new Dictionary<string, object>() { { "user_cut", payout }, { "rate", 1L }, { "stash", payout }, { "payout", payout }, { "contributions", new List<object>() } })
					{
						paid[entry.Key] = entry.Value;
					}
					return paid;
				case "map_events/status":
					return (args.TryGetValue("event_ids", out object ids) && ids is List<object> ? (List<object>)ids : new List<object>()).ToDictionary(id => id.ToString(), id => (object)this.EventStatus(user, this.MapEvents.Find(e => e.Id == Convert.ToInt64(id))));
			}

			if (!path.StartsWith("map_events/"))
			{
				return null;
			}

			MapEvent mapEvent = this.MapEvents.Find(e => e.Id == Long(args, "event_id"));
			if (mapEvent == null || (mapEvent.Ends <= Now()) != (path == "map_events/collect"))
			{
				throw new Failure(400, 10050, "Event expired or invalid");
			}

			EventProgress progress = this.Progress(user, mapEvent);
			int node = (int)Long(args, "node_id") - 1;
			switch (path)
			{
				case "map_events/enter_map":
					progress.Entered = true;
					return this.EventMapReply(mapEvent, progress);
				case "map_events/exit_map":
					progress.Entered = false;
					return new Dictionary<string, object>();
				case "map_events/node_start":
				case "map_events/node_end":
					if (!progress.Entered || node < 0 || node >= mapEvent.Nodes || (node > 0 && (progress.Nodes[node - 1] & 0x10) == 0))
					{
						throw new Failure(400, 10031, "Node not available");
					}
					progress.Nodes[node] |= (byte)(path == "map_events/node_start" ? 0x08 : 0x10 | 0x03);
					Dictionary<string, object> reply = this.EventMapReply(mapEvent, progress);
					reply["node"] = new Dictionary<string, object>() { { "i", (long)node + 1 }, { "n", (long)progress.Nodes[node] } };
					return reply;
				case "map_events/collect":
					if (progress.Collected || progress.Nodes.All(n => (n & 0x10) == 0))
					{
						throw new Failure(400, progress.Collected ? 10052 : 10050, "Reward not available");
					}
					progress.Collected = true;
					return this.Reward(user, mapEvent.Reward);
				case "map_events/purchase_offer":
					if (progress.OfferBought)
					{
						throw new Failure(400, 10052, "Offer already bought");
					}
					this.Pay(user, "premium", mapEvent.OfferCost);
					progress.OfferBought = true;
					return this.Reward(user, mapEvent.Reward);
			}

			throw new Failure(404, 1003, "Unknown path /mm/" + path);
		}

		/// <summary>
		/// The payload lists and downloads: a named payload is the bundle folder of that name among the game's streaming assets
		/// (payload/list/{platform}/{build}/{name}), downloaded from payload/file/{name} as one object of its assets.
		/// </summary>
		private object Payload(string path)
		{
			string[] parts = path.Split('/');
			string name = parts[parts.Length - 1];
			string folder = Path.Combine(AppContext.BaseDirectory, "StreamingAssets", name);
			Dictionary<string, object> assets = Directory.Exists(folder) && (parts[1] == "file" || parts.Length > 4) ? Directory.GetFiles(folder, "*.json").ToDictionary(f => Path.GetFileNameWithoutExtension(f), f => ToTree(JsonDocument.Parse(File.ReadAllText(f)).RootElement)) : null;
			if (parts[1] == "file")
			{
				return assets ?? throw new Failure(404, 1003, "No payload " + name);
			}
			List<object> payloads = new List<object>();
			if (assets != null)
			{
				string hash = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(assets)))).ToLowerInvariant();
				payloads.Add(new Dictionary<string, object>() { { "name", name }, { "hash", hash }, { "url", this.Url + "/mm/payload/file/" + name }, { "crc", 0L } });
			}
			return new Dictionary<string, object>() { { "payloads", payloads } };
		}

		private EventProgress Progress(User user, MapEvent mapEvent)
		{
			string key = user.Id + "/" + mapEvent.Id;
			if (!m_progress.TryGetValue(key, out EventProgress progress))
			{
				progress = new EventProgress() { Nodes = new byte[mapEvent.Nodes] };
				m_progress[key] = progress;
			}
			return progress;
		}

		/// <summary>
		/// While the event runs: n new, a active, c complete (every node won); once over: r reward to collect (some node won), i invalid.
		/// </summary>
		private Dictionary<string, object> EventStatus(User user, MapEvent mapEvent)
		{
			if (mapEvent == null)
			{
				return new Dictionary<string, object>() { { "st", "i" } };
			}
			EventProgress progress = this.Progress(user, mapEvent);
			long won = progress.Nodes.Count(n => (n & 0x10) != 0);
			string status = mapEvent.Ends <= Now() ? (won > 0 && !progress.Collected ? "r" : "i") : won == mapEvent.Nodes ? "c" : progress.Nodes.Any(n => n != 0) ? "a" : "n";
			return new Dictionary<string, object>() { { "st", status }, { "bc", won }, { "o", !progress.OfferBought }, { "ed", mapEvent.Data() } };
		}

		private Dictionary<string, object> EventMapReply(MapEvent mapEvent, EventProgress progress)
		{
			long unlocked = 1;
			for (int i = 0; i < progress.Nodes.Length - 1 && (progress.Nodes[i] & 0x10) != 0; i++)
			{
				unlocked |= 1L << (i + 1);
			}
			return new Dictionary<string, object>()
			{
				{ "event_map", new Dictionary<string, object>() { { "event_id", mapEvent.Id }, { "nodes", Convert.ToBase64String(progress.Nodes) }, { "progression", unlocked } } },
			};
		}

		private Dictionary<string, object> Reward(User user, long amount, string currency = "soft")
		{
			user.Wallet[currency] += amount;
			return new Dictionary<string, object>() { { "wallet", new Dictionary<string, object>(user.Wallet.ToDictionary(p => p.Key, p => (object)p.Value)) } };
		}
	}
}
