// Stand-in for the game server's monster paths: skill choice, potions, evolution training and artefacts, answered from a small state per user.
using System;
using System.Collections.Generic;
using System.Linq;

namespace StandIn.Server
{
	public partial class StandInServer
	{
		/// <summary>
		/// One tier's evolution: the shards and coins that start training, its seconds, and the gems a minute left costs to skip.
		/// </summary>
		public class Evolution
		{
			public long Shards = 10;
			public long Cost = 100;
			public long Seconds = 3600;
			public double SkipPerMinute = 0.5;
		}

		public class Armoury
		{
			public Dictionary<string, long> Potions = new Dictionary<string, long>() { { "h", 0 }, { "xp", 0 }, { "s", 0 } };
			public List<Dictionary<string, object>> Artefacts = new List<Dictionary<string, object>>();
		}

		public const long MaxTier = 7;
		public const string StarterMonster = "DJINN_DAMAGE_FIRE_WARRIOR";
		public const long ArtefactSellPrice = 50;

		public Evolution EvolutionRule { get; } = new Evolution();

		private readonly Dictionary<long, Armoury> m_armouries = new Dictionary<long, Armoury>();

		public Armoury ArmouryOf(long userId)
		{
			lock (this.m_lock)
			{
				Armoury armoury;
				if (!this.m_armouries.TryGetValue(userId, out armoury))
				{
					armoury = new Armoury();
					this.m_armouries[userId] = armoury;
				}
				return armoury;
			}
		}

		/// <summary>
		/// A monster as the login sends it: full health, not training, no artefact.
		/// </summary>
		public Dictionary<string, object> AddMonster(long userId, string type, long tier, long shards, long maxHealth)
		{
			lock (this.m_lock)
			{
				Dictionary<string, object> monster = new Dictionary<string, object>()
				{
					{ "id", ++this.m_nextId }, { "m", type }, { "t", tier }, { "s", shards }, { "l", 1L }, { "ul", 1L }, { "h", maxHealth }, { "mh", maxHealth },
					{ "ht", Now() }, { "xp", 0L }, { "sl", 0L }, { "tr", 0L }, { "a", -1L }, { "ad", "" },
				};
				this.Users.Find(u => u.Id == userId).Monsters.Add(monster);
				return monster;
			}
		}

		public Dictionary<string, object> AddArtefact(long userId, string type)
		{
			lock (this.m_lock)
			{
				Dictionary<string, object> artefact = new Dictionary<string, object>() { { "id", ++this.m_nextId }, { "i", type }, { "m", -1L } };
				this.ArmouryOf(userId).Artefacts.Add(artefact);
				return artefact;
			}
		}

		private bool AnswerMonsters(string path, User user, Dictionary<string, object> args, out object reply)
		{
			Armoury armoury = this.ArmouryOf(user.Id);
			reply = null;
			switch (path)
			{
				case "monster/set_skill":
					this.MonsterOf(user, Long(args, "monster_id"))["sl"] = Long(args, "skill_index");
					break;
				case "monster/boost_health":
					Dictionary<string, object> healed = this.MonsterOf(user, Long(args, "monster"));
					SpendPotion(armoury, "h");
					healed["h"] = healed["mh"];
					healed["ht"] = Now();
					break;
				case "monster/boost_xp":
					Dictionary<string, object> levelled = this.MonsterOf(user, Long(args, "monster"));
					SpendPotion(armoury, "xp");
					levelled["l"] = Convert.ToInt64(levelled["l"]) + 1;
					levelled["ul"] = Convert.ToInt64(levelled["ul"]) + 1;
					levelled["xp"] = 0L;
					break;
				case "monster/train": return this.Train(user, args, out reply);
				case "monster/training/purchase":
				case "monster/finish_training": return this.FinishTraining(user, args, path == "monster/training/purchase", out reply);
				case "artefacts/list": break;
				case "monster/artefact/attach":
				case "monster/artefact/detach":
					Dictionary<string, object> holder = this.MonsterOf(user, Long(args, "monster"));
					Dictionary<string, object> artefact = ArtefactOf(armoury, Long(args, "artefact"));
					bool attach = path == "monster/artefact/attach";
					foreach (Dictionary<string, object> other in armoury.Artefacts.Where(a => Convert.ToInt64(a["m"]) == Convert.ToInt64(holder["id"])))
					{
						other["m"] = -1L;
					}
					artefact["m"] = attach ? holder["id"] : -1L;
					holder["a"] = attach ? artefact["id"] : -1L;
					holder["ad"] = attach ? artefact["i"] : "";
					reply = this.MonstersReply(user, armoury);
					((Dictionary<string, object>)reply)["artefact"] = artefact;
					return true;
				case "artefacts/sell":
					Dictionary<string, object> sold = ArtefactOf(armoury, Long(args, "artefact"));
					if (Convert.ToInt64(sold["m"]) != -1)
					{
						throw new Failure(400, 10402, "Artefact is equipped");
					}
					armoury.Artefacts.Remove(sold);
					user.Wallet["soft"] += ArtefactSellPrice;
					reply = this.MonstersReply(user, armoury);
					((Dictionary<string, object>)reply)["artefact_sold"] = sold;
					return true;
				default: return false;
			}

			reply = this.MonstersReply(user, armoury);
			return true;
		}

		/// <summary>
		/// Training needs the tier's shards and coins and a tier below the top; the shards are spent and the clock starts.
		/// </summary>
		private bool Train(User user, Dictionary<string, object> args, out object reply)
		{
			Dictionary<string, object> monster = this.MonsterOf(user, Long(args, "monster"));
			if (Convert.ToInt64(monster["t"]) >= MaxTier)
			{
				throw new Failure(400, 10401, "Monster at max tier");
			}
			if (Convert.ToInt64(monster["tr"]) != 0)
			{
				throw new Failure(400, 10403, "Monster already training");
			}
			if (Convert.ToInt64(monster["s"]) < this.EvolutionRule.Shards)
			{
				throw new Failure(400, 10404, "Not enough shards");
			}
			Spend(user, "soft", this.EvolutionRule.Cost);

			monster["s"] = Convert.ToInt64(monster["s"]) - this.EvolutionRule.Shards;
			monster["tr"] = Now() + this.EvolutionRule.Seconds;
			Dictionary<string, object> answer = this.MonstersReply(user, this.ArmouryOf(user.Id));
			answer["training"] = monster;
			reply = answer;
			return true;
		}

		/// <summary>
		/// Finishing needs the clock run out; a purchase finishes early for the gems the minutes left cost. Either way the tier goes up.
		/// </summary>
		private bool FinishTraining(User user, Dictionary<string, object> args, bool purchase, out object reply)
		{
			Dictionary<string, object> monster = this.MonsterOf(user, Long(args, "monster"));
			long finish = Convert.ToInt64(monster["tr"]);
			if (finish == 0)
			{
				throw new Failure(400, 10405, "Monster not training");
			}
			if (purchase)
			{
				Spend(user, "premium", SkipCost(this.EvolutionRule, finish - Now()));
			}
			else if (finish > Now())
			{
				throw new Failure(400, 10406, "Training not finished");
			}

			monster["t"] = Convert.ToInt64(monster["t"]) + 1;
			monster["tr"] = 0L;
			Dictionary<string, object> answer = this.MonstersReply(user, this.ArmouryOf(user.Id));
			answer["trained"] = monster;
			reply = answer;
			return true;
		}

		public static long SkipCost(Evolution rule, long secondsLeft)
		{
			return (long)Math.Ceiling(Math.Max(1.0, secondsLeft / 60.0) * rule.SkipPerMinute);
		}

		private static void SpendPotion(Armoury armoury, string potion)
		{
			if (armoury.Potions[potion] <= 0)
			{
				throw new Failure(400, 10407, "No potions left");
			}
			armoury.Potions[potion]--;
		}

		private Dictionary<string, object> MonsterOf(User user, long id)
		{
			Dictionary<string, object> monster = user.Monsters.Find(m => Convert.ToInt64(m["id"]) == id);
			if (monster == null)
			{
				throw new Failure(400, 10400, "Unknown monster");
			}
			return monster;
		}

		private static Dictionary<string, object> ArtefactOf(Armoury armoury, long id)
		{
			Dictionary<string, object> artefact = armoury.Artefacts.Find(a => Convert.ToInt64(a["id"]) == id);
			if (artefact == null)
			{
				throw new Failure(400, 10408, "Unknown artefact");
			}
			return artefact;
		}

		/// <summary>
		/// Potions and the friend helper the player has set; a new player is given the starter monster so there is one.
		/// </summary>
		private Dictionary<string, object> Inventory(User user)
		{
			if (user.Monsters.Count == 0)
			{
				this.AddMonster(user.Id, StarterMonster, 1, 0, 100);
			}
			return new Dictionary<string, object>() { { "potions", this.ArmouryOf(user.Id).Potions.ToDictionary(p => p.Key, p => (object)p.Value) }, { "helper", this.HelperOf(user) } };
		}

		private Dictionary<string, object> MonstersReply(User user, Armoury armoury)
		{
			return new Dictionary<string, object>()
			{
				{ "monsters", new Dictionary<string, object>() { { "list", user.Monsters } } },
				{ "inventory", this.Inventory(user) },
				{ "wallet", new Dictionary<string, object>(user.Wallet.ToDictionary(p => p.Key, p => (object)p.Value)) },
				{ "artefacts", armoury.Artefacts.Cast<object>().ToList() },
			};
		}
	}
}
