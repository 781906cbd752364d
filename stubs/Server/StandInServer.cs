// Stand-in for the game's servers: the game server (/mm/...) and the backend ({service}/v1/...), answering from a small in-memory state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace StandIn.Server
{
	public partial class StandInServer
	{
		public class User
		{
			public long Id;
			public string AuthType;
			public string AuthId;
			public string Token;
			public string Session;
			public string Name;
			public long Level = 1;
			public long Exp;
			public Dictionary<string, long> Wallet = new Dictionary<string, long>() { { "soft", 1000 }, { "social", 0 }, { "premium", 50 }, { "alliance", 0 }, { "summons", 0 } };
			public List<Dictionary<string, object>> Monsters = new List<Dictionary<string, object>>();
			public Dictionary<long, long> MapStars = new Dictionary<long, long>();
			public Dictionary<string, object> Battle;
			public long AllianceId;
			public List<Dictionary<string, object>> Messages = new List<Dictionary<string, object>>();
			public Dictionary<string, object> PrivateState = new Dictionary<string, object>();
			public bool LoggedInToGame;
		}

		public class Alliance
		{
			public long Id;
			public string Name;
			public string Description;
			public long Faction;
			public bool InviteOn;
			public List<long> Members = new List<long>();
		}

		private class Failure : Exception
		{
			public int Http;
			public int Code;

			public Failure(int http, int code, string message) : base(message)
			{
				this.Http = http;
				this.Code = code;
			}
		}

		private readonly object m_lock = new object();
		private HttpListener m_listener;
		private Dictionary<string, int> m_failNext = new Dictionary<string, int>();
		private long m_nextId = 1000;

		public List<User> Users { get; } = new List<User>();
		public List<Alliance> Alliances { get; } = new List<Alliance>();
		public List<string> Calls { get; } = new List<string>();
		public string Url { get; private set; }

		/// <summary>
		/// Port 0 takes any free port.
		/// </summary>
		public void Start(int port)
		{
			if (port == 0)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}

			this.Url = "http://127.0.0.1:" + port;
			this.m_listener = new HttpListener();
			this.m_listener.Prefixes.Add(this.Url + "/");
			this.m_listener.Start();
			Task.Run(this.Listen);
		}

		public void Stop()
		{
			if (this.m_listener != null)
			{
				this.m_listener.Close();
				this.m_listener = null;
			}
		}

		/// <summary>
		/// The next count calls to the path are answered 503, as an overloaded server would.
		/// </summary>
		public void FailNext(string path, int count)
		{
			lock (this.m_lock)
			{
				this.m_failNext[path.Trim('/')] = count;
			}
		}

		public User FindUser(long id)
		{
			lock (this.m_lock)
			{
				return this.Users.Find(u => u.Id == id);
			}
		}

		private async Task Listen()
		{
			while (this.m_listener != null && this.m_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await this.m_listener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}

				_ = Task.Run(() => this.Answer(context));
			}
		}

		private void Answer(HttpListenerContext context)
		{
			int status = 200;
			object reply;
			try
			{
				string path = context.Request.Url.AbsolutePath.Trim('/');
				Dictionary<string, object> args = ReadArguments(context.Request);
				lock (this.m_lock)
				{
					this.Calls.Add(path);
					this.m_method = context.Request.HttpMethod;
					int fail;
					if (this.m_failNext.TryGetValue(path, out fail) && fail > 0)
					{
						this.m_failNext[path] = fail - 1;
						throw new Failure(503, 503, "Service unavailable");
					}

					reply = path.StartsWith("mm/") ? this.AnswerGame(path.Substring(3), args, context.Request.Headers) : this.AnswerBackend(path, args, context.Request.Headers);
				}
			}
			catch (Failure failure)
			{
				status = failure.Http;
				reply = new Dictionary<string, object>() { { "code", failure.Code }, { "message", failure.Message } };
			}

			byte[] body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(reply));
			context.Response.StatusCode = status;
			context.Response.ContentType = "application/json";
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}

		private static Dictionary<string, object> ReadArguments(HttpListenerRequest request)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			if (request.HasEntityBody)
			{
				using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
				{
					args = ToTree(JsonDocument.Parse(reader.ReadToEnd()).RootElement) as Dictionary<string, object> ?? args;
				}
			}

			foreach (string key in request.QueryString.AllKeys)
			{
				string value = request.QueryString[key];
				try
				{
					args[key] = ToTree(JsonDocument.Parse(value).RootElement);
				}
				catch (JsonException)
				{
					args[key] = value;
				}
			}

			return args;
		}

		private static object ToTree(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => ToTree(p.Value));
				case JsonValueKind.Array: return e.EnumerateArray().Select(ToTree).ToList();
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number: return e.TryGetInt64(out long l) ? l : (object)e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}

		private static long Long(Dictionary<string, object> args, string key, long fallback = 0)
		{
			object value;
			return args.TryGetValue(key, out value) && value != null ? Convert.ToInt64(value) : fallback;
		}

		private static string Text(Dictionary<string, object> args, string key)
		{
			object value;
			return args.TryGetValue(key, out value) ? value as string : null;
		}

		private static long Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}

		// ---- backend: user, config, messaging, private state, events ----

		private object AnswerBackend(string path, Dictionary<string, object> args, System.Collections.Specialized.NameValueCollection headers)
		{
			switch (path)
			{
				case "user/v1/login": return this.BackendLogin(args);
				case "user/v1/upgrade": throw new Failure(401, 1201, "Sign-in services are not available");
				case "config/v1/get": return new Dictionary<string, object>() { { "resources", new Dictionary<string, object>() { { "ClientConfig", new Dictionary<string, object>() } } } };
			}

			User user = this.Users.Find(u => u.Session != null && u.Session == headers["fl-session"]);
			if (user == null)
			{
				throw new Failure(401, 1100, "Invalid session");
			}

			switch (path)
			{
				case "messaging/v1/inbox": return new Dictionary<string, object>() { { "messages", user.Messages.Concat(this.EventMessages()).ToList() } };
				case "messaging/v1/read":
					user.Messages.RemoveAll(m => (string)m["guid"] == Text(args, "guid"));
					return new Dictionary<string, object>();
				case "state/v1/sync":
					if (!(args.TryGetValue("take_server", out object take) && take is bool && (bool)take) && args.TryGetValue("data", out object data) && data is Dictionary<string, object>)
					{
						user.PrivateState = (Dictionary<string, object>)data;
					}
					return new Dictionary<string, object>() { { "data", user.PrivateState } };
				case "event/v1/hashes/valid": return new Dictionary<string, object>() { { "changed_hashes", new List<object>() } };
				case "event/v1/ids/get": return new Dictionary<string, object>() { { "events", this.LimitedTimeEvents(args) } };
			}

			throw new Failure(404, 1000, "Unknown path " + path);
		}

		/// <summary>
		/// A guid login makes the user the first time and finds it after; other sign-in services are refused.
		/// </summary>
		private object BackendLogin(Dictionary<string, object> args)
		{
			string type = Text(args, "type");
			string id = Text(args, "id");
			string token = Text(args, "token");
			if (type != "guid" || string.IsNullOrEmpty(id))
			{
				throw new Failure(401, type == "google" ? 1210 : 1201, "Sign-in services are not available");
			}

			User user = this.Users.Find(u => u.AuthType == type && u.AuthId == id);
			if (user == null)
			{
				user = new User() { Id = ++this.m_nextId, AuthType = type, AuthId = id, Token = token };
				user.Name = "Player" + user.Id;
				this.Users.Add(user);
				foreach (string starter in new[] { "DJINN_DAMAGE_FIRE_WARRIOR", "gacha_monster_01", "gacha_monster_02" })
				{
					this.AddMonster(user.Id, starter, 1, 0, 100);
				}
			}
			else if (user.Token != token)
			{
				throw new Failure(401, 50001, "Login failed");
			}

			user.Session = Guid.NewGuid().ToString("N");
			return new Dictionary<string, object>()
			{
				{ "user", new Dictionary<string, object>() { { "id", user.Id }, { "name", user.Name }, { "session", user.Session }, { "auth_id", user.AuthId }, { "friends", new List<object>() } } }
			};
		}

		// ---- game server ----

		private object AnswerGame(string path, Dictionary<string, object> args, System.Collections.Specialized.NameValueCollection headers)
		{
			if (path.StartsWith("payload/"))
			{
				return this.Payload(path);
			}

			if (path == "time")
			{
				return new Dictionary<string, object>() { { "utc", Now() } };
			}

			long userId;
			long.TryParse(headers["mm-user"], out userId);
			User user = this.Users.Find(u => u.Id == userId && u.Session != null && u.Session == headers["mm-session"]);
			if (user == null)
			{
				throw new Failure(401, 1004, "Expired session");
			}

			if (path == "user/login")
			{
				user.LoggedInToGame = true;
				Dictionary<string, object> reply = this.PlayerState(user);
				reply["login"] = new Dictionary<string, object>() { { "id", user.Id }, { "name", user.Name }, { "time", Now() } };
				reply["gacha_monsters"] = this.ShopOf(user.Id).MonsterPool.ToDictionary(p => p.Key, p => (object)p.Value);
				reply["gacha_artefacts"] = this.ShopOf(user.Id).ArtefactPool.ToDictionary(p => p.Key, p => (object)p.Value);
				return reply;
			}

			if (!user.LoggedInToGame)
			{
				throw new Failure(401, 1004, "Not logged in");
			}

			object answer = this.AnswerEvents(user, path, args) ?? this.AnswerAlliance(user, path, args) ?? this.AnswerBattle(user, path, args) ?? this.AnswerRevive(user, path, args)
				?? this.AnswerAccount(user, path, args) ?? this.AnswerHelpers(user, path, args);
			if (answer != null)
			{
				return answer;
			}

			switch (path)
			{
				case "map/node/start":
				case "map/node/end":
				case "3/map/city/start":
				case "map/city/go":
				case "map/node/cleanup/start":
				case "3/map/node/cleanup/finish": return this.AnswerMap(user, path, args);
				case "battle/begin": return this.BattleBegin(user, args);
				case "battle/submit": return this.BattleSubmit(user, args);
			}

			if (this.AnswerShop(path, user, args, out object shop))
			{
				return shop;
			}

			if (this.AnswerMonsters(path, user, args, out object monsters))
			{
				return monsters;
			}

			throw new Failure(404, 1003, "Unknown path /mm/" + path);
		}

		private Dictionary<string, object> PlayerState(User user)
		{
			return new Dictionary<string, object>()
			{
				{ "master", new Dictionary<string, object>() { { "level", user.Level }, { "exp", user.Exp } } },
				{ "wallet", new Dictionary<string, object>(user.Wallet.ToDictionary(p => p.Key, p => (object)p.Value)) },
				{ "monsters", new Dictionary<string, object>() { { "list", user.Monsters } } },
				{ "inventory", this.Inventory(user) },
				{ "artefacts", this.ArmouryOf(user.Id).Artefacts.Cast<object>().ToList() },
				{ "map", this.Map(user) },
				{ "timeline_offers", this.TimelineOffers(user) },
				{ "subscription", this.SubscriptionReply(this.ShopOf(user.Id)) },
			};
		}

		private Dictionary<string, object> Map(User user)
		{
			return this.MapMessage(user);
		}

		/// <summary>
		/// A node can be played when it is the first or the one before it has been won.
		/// </summary>
		private object BattleBegin(User user, Dictionary<string, object> args)
		{
			long node = Long(args, "node");
			if (node > 1 && !user.MapStars.ContainsKey(node - 1))
			{
				throw new Failure(400, 10115, "Map node not unlocked");
			}

			user.Battle = new Dictionary<string, object>() { { "s", 1L }, { "node", node }, { "monsters", args.ContainsKey("player_monster_ids") ? args["player_monster_ids"] : new List<object>() }, { "start", Now() } };
			return new Dictionary<string, object>() { { "battle", user.Battle } };
		}

		/// <summary>
		/// Wins the battle begun last: the node gets its stars, the player experience and coins, each monster experience.
		/// </summary>
		private object BattleSubmit(User user, Dictionary<string, object> args)
		{
			if (user.Battle == null)
			{
				throw new Failure(400, 10031, "No battle in progress");
			}

			long node = (long)user.Battle["node"];
			user.Battle = null;
			user.MapStars[node] = Math.Max(user.MapStars.ContainsKey(node) ? user.MapStars[node] : 0, 3);
			const long userExp = 10, monsterExp = 5;
			user.Exp += userExp;
			if (user.Exp >= user.Level * 100)
			{
				user.Exp -= user.Level * 100;
				user.Level++;
			}
			user.Wallet["soft"] += 50;
			this.ShopOf(user.Id).OfferActions++;

			List<object> monsters = new List<object>();
			if (args.TryGetValue("player_monsters", out object sent) && sent is List<object>)
			{
				foreach (object entry in (List<object>)sent)
				{
					Dictionary<string, object> pair = entry as Dictionary<string, object>;
					long id = pair != null && pair.ContainsKey("id") ? Convert.ToInt64(pair["id"]) : Convert.ToInt64(entry);
					monsters.Add(new Dictionary<string, object>() { { "id", id }, { "l", 0L }, { "xp", monsterExp } });
					Dictionary<string, object> owned = user.Monsters.Find(m => Convert.ToInt64(m["id"]) == id);
					if (owned != null)
					{
						owned["xp"] = Convert.ToInt64(owned["xp"]) + monsterExp;
					}
				}
			}

			Dictionary<string, object> reply = this.PlayerState(user);
			reply["exp"] = new Dictionary<string, object>() { { "user", userExp }, { "monsters", monsters } };
			return reply;
		}
	}
}
