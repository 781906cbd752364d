// Stand-in for the game server's shop paths: gacha draws, store receipts, the VIP subscription's deliveries, the timeline offer and the black market, answered from a small state per user.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace StandIn.Server
{
	public partial class StandInServer
	{
		public const long MonsterGachaCost = 150;
		public const long ArtefactGachaCost = 100;
		public const long SurplusGachaCost = 100;
		public const long MonsterFreeSeconds = 24 * 3600;
		public const long ArtefactFreeSeconds = 24 * 3600;
		public const long SurplusFreeSeconds = 4 * 3600;
		public const long DailySummons = 1;
		public const long DailyAllianceCurrency = 50;
		public const long TimelineOfferActions = 5;
		public const long TimelineOfferDailyShows = 2;

		public class Shop
		{
			public Dictionary<string, long> MonsterPool = new Dictionary<string, long>() { { "gacha_monster_01", 2 }, { "gacha_monster_02", 1 } };
			public Dictionary<string, long> ArtefactPool = new Dictionary<string, long>() { { "gacha_artefact_01", 2 } };
			public long MonsterFree;
			public long ArtefactFree;
			public long SurplusFree;
			public HashSet<string> ClaimedOrders = new HashSet<string>();
			public long SubscriptionExpires;
			public long NextDelivery;
			public long PendingDays;
			public bool Delivered;
			public Dictionary<string, Dictionary<string, object>> BlackMarket = new Dictionary<string, Dictionary<string, object>>();
			public long BlackMarketExpires;
			public long RefreshLeft = 3;
			public long OfferActions;
			public long OfferShows;
		}

		/// <summary>
		/// What each platform product grants once its receipt is claimed; a sale's product grants as the pack it discounts.
		/// </summary>
		public static readonly Dictionary<string, Dictionary<string, long>> StoreProducts = new Dictionary<string, Dictionary<string, long>>()
		{
			{ "obsidian_01", new Dictionary<string, long>() { { "premium", 100 } } },
			{ "obsidian_02", new Dictionary<string, long>() { { "premium", 550 } } },
			{ "obsidian_03", new Dictionary<string, long>() { { "premium", 1200 } } },
			{ "obsidian_04", new Dictionary<string, long>() { { "premium", 2500 } } },
			{ "obsidian_05", new Dictionary<string, long>() { { "premium", 6500 } } },
			{ "first_time_offer", new Dictionary<string, long>() { { "premium", 500 }, { "alliance", 200 } } },
		};

		/// <summary>
		/// Black market slots: the reward each gives and its price, wallet key and amount; the reward's monster and shards, artefact, or soft currency.
		/// </summary>
		private static readonly (string Slot, string Reward, string Pricing, string Currency, long Cost, string Monster, long Shards, string Artefact, long Soft)[] s_blackMarketSlots =
		{
			("p1", "bm_monster_01", "bm_premium_200", "premium", 200, "gacha_monster_02", 10, null, 0),
			("p2", "bm_artefact_01", "bm_premium_100", "premium", 100, null, 0, "bm_artefact_01", 0),
			("n1", "bm_soft_01", "bm_soft_500", "soft", 500, null, 0, null, 1000),
		};

		private readonly Dictionary<long, Shop> m_shops = new Dictionary<long, Shop>();
		private string m_method;

		public Shop ShopOf(long userId)
		{
			lock (this.m_lock)
			{
				Shop shop;
				if (!this.m_shops.TryGetValue(userId, out shop))
				{
					shop = new Shop();
					this.m_shops[userId] = shop;
				}
				return shop;
			}
		}

		private bool AnswerShop(string path, User user, Dictionary<string, object> args, out object reply)
		{
			Shop shop = this.ShopOf(user.Id);
			bool free = args.TryGetValue("free", out object f) && f is bool && (bool)f;
			switch (path)
			{
				case "gacha/monsters/claim": reply = this.MonsterGacha(user, shop, free); return true;
				case "gacha/artefacts/play": reply = this.ArtefactGacha(user, shop, free); return true;
				case "gacha/surplus/play": reply = this.SurplusGacha(user, shop, free); return true;
				case "gacha/fetch_pools": reply = new Dictionary<string, object>() { { "monster_free", shop.MonsterFree }, { "artefact_free", shop.ArtefactFree }, { "surplus_free", shop.SurplusFree } }; return true;
				case "store/claim_purchase": reply = this.ClaimPurchase(user, shop, Text(args, "receipt")); return true;
				case "store/subscription/claim_purchase": reply = this.ClaimVipPurchase(user, shop, Text(args, "receipt")); return true;
				case "subscription/delivery": reply = this.m_method == "GET" ? this.PeekDelivery(shop) : this.CollectDelivery(user, shop); return true;
				case "store/tlo_view":
					shop.OfferShows++;
					shop.OfferActions = 0;
					reply = new Dictionary<string, object>() { { "timeline_offers", this.TimelineOffers(user) }, { "offer", new Dictionary<string, object>() { { "product_id", "first_time_offer" }, { "reward_data", new Dictionary<string, object>() { { "premium_currency", 500L }, { "alliance_currency", 200L } } }, { "expire", Now() + 24 * 3600 } } } };
					return true;
				case "black_market/refresh": reply = this.RefreshBlackMarket(user, shop); return true;
				case "black_market/purchase": reply = this.PurchaseBlackMarket(user, shop, Text(args, "slot_id")); return true;
			}

			reply = null;
			return false;
		}

		/// <summary>
		/// The counters that decide when the client asks for a timeline offer: battles since the last one and today's shows.
		/// </summary>
		private Dictionary<string, object> TimelineOffers(User user)
		{
			Shop shop = this.ShopOf(user.Id);
			return new Dictionary<string, object>() { { "actions", shop.OfferActions }, { "required_actions", TimelineOfferActions }, { "shows", shop.OfferShows }, { "max_daily_shows", TimelineOfferDailyShows } };
		}

		private Dictionary<string, object> WalletReply(User user)
		{
			return new Dictionary<string, object>(user.Wallet.ToDictionary(p => p.Key, p => (object)p.Value));
		}

		private static void Spend(User user, string currency, long amount)
		{
			if (user.Wallet[currency] < amount)
			{
				throw new Failure(400, currency == "premium" ? 10082 : currency == "soft" ? 10081 : currency == "social" ? 10080 : 10006, "Not enough " + currency);
			}
			user.Wallet[currency] -= amount;
		}

		/// <summary>
		/// A free play spends a summon if the player holds one, else the free play when it is due; a paid one spends premium.
		/// </summary>
		private void SpendPlay(User user, bool free, ref long nextFree, long freeSeconds, string currency, long cost)
		{
			if (!free)
			{
				Spend(user, currency, cost);
			}
			else if (currency == "premium" && freeSeconds == MonsterFreeSeconds && user.Wallet["summons"] > 0)
			{
				user.Wallet["summons"]--;
			}
			else if (nextFree <= Now())
			{
				nextFree = Now() + freeSeconds;
			}
			else
			{
				throw new Failure(400, 10041, "Free play not available");
			}
		}

		private static string Draw(Dictionary<string, long> pool)
		{
			List<string> left = pool.Where(p => p.Value > 0).Select(p => p.Key).ToList();
			if (left.Count == 0)
			{
				throw new Failure(400, 10040, "Nothing left in the gacha");
			}
			string drawn = left[new Random().Next(left.Count)];
			pool[drawn]--;
			return drawn;
		}

		private Dictionary<string, object> NewMonster(User user, string type)
		{
			Dictionary<string, object> monster = new Dictionary<string, object>() { { "id", ++this.m_nextId }, { "m", type }, { "t", 1L }, { "s", 0L }, { "l", 1L }, { "ul", 1L }, { "h", 100L }, { "ht", 0L }, { "xp", 0L } };
			user.Monsters.Add(monster);
			return monster;
		}

		/// <summary>
		/// A monster the player already has comes back as the given shards of it.
		/// </summary>
		private Dictionary<string, object> GrantMonster(User user, string type, long shards)
		{
			Dictionary<string, object> monster = user.Monsters.Find(m => m.ContainsKey("m") && (string)m["m"] == type);
			if (monster == null)
			{
				return this.NewMonster(user, type);
			}
			monster["s"] = Convert.ToInt64(monster["s"]) + shards;
			return monster;
		}

		private object MonsterGacha(User user, Shop shop, bool free)
		{
			if (!shop.MonsterPool.Any(p => p.Value > 0))
			{
				throw new Failure(400, 10040, "Nothing left in the gacha");
			}
			this.SpendPlay(user, free, ref shop.MonsterFree, MonsterFreeSeconds, "premium", MonsterGachaCost);
			string type = Draw(shop.MonsterPool);
			bool owned = user.Monsters.Exists(m => m.ContainsKey("m") && (string)m["m"] == type);
			Dictionary<string, object> monster = this.GrantMonster(user, type, 10);
			long shards = owned ? 10 : 0;

			return new Dictionary<string, object>()
			{
				{ "monsters", new List<object>() { monster } }, { "shards", shards }, { "free_play", shop.MonsterFree },
				{ "monster_free", shop.MonsterFree }, { "wallet", this.WalletReply(user) },
				{ "gacha_monsters", new Dictionary<string, object>() { { type, shop.MonsterPool[type] } } },
			};
		}

		private object ArtefactGacha(User user, Shop shop, bool free)
		{
			if (!shop.ArtefactPool.Any(p => p.Value > 0))
			{
				throw new Failure(400, 10040, "Nothing left in the gacha");
			}
			this.SpendPlay(user, free, ref shop.ArtefactFree, ArtefactFreeSeconds, "premium", ArtefactGachaCost);
			string type = Draw(shop.ArtefactPool);
			Dictionary<string, object> artefact = this.AddArtefact(user.Id, type);

			return new Dictionary<string, object>()
			{
				{ "artefacts", new List<object>() { artefact } }, { "free_play", shop.ArtefactFree },
				{ "artefact_free", shop.ArtefactFree }, { "wallet", this.WalletReply(user) },
				{ "gacha_artefacts", new Dictionary<string, object>() { { type, shop.ArtefactPool[type] } } },
			};
		}

		/// <summary>
		/// The surplus gift: soft currency and a few random shards, paid in social currency or free when due.
		/// </summary>
		private object SurplusGacha(User user, Shop shop, bool free)
		{
			this.SpendPlay(user, free, ref shop.SurplusFree, SurplusFreeSeconds, "social", SurplusGachaCost);
			user.Wallet["soft"] += 250;
			List<object> monsters = new List<object>();
			if (user.Monsters.Count > 0)
			{
				Dictionary<string, object> monster = user.Monsters[new Random().Next(user.Monsters.Count)];
				monster["s"] = Convert.ToInt64(monster["s"]) + 5;
				monsters.Add(monster);
			}

			return new Dictionary<string, object>()
			{
				{ "rewards", new List<object>() { new Dictionary<string, object>() { { "rid", "surplus_soft_250" } }, new Dictionary<string, object>() { { "rid", "surplus_random_shards_5" } } } },
				{ "monsters", monsters }, { "free_play", shop.SurplusFree }, { "surplus_free", shop.SurplusFree }, { "wallet", this.WalletReply(user) },
			};
		}

		/// <summary>
		/// The receipt must be the billing's, paid, for a known product, and not claimed before.
		/// </summary>
		private string CheckReceipt(Shop shop, string receipt, Func<string, bool> knownProduct)
		{
			string order = null, product = null, state = null;
			try
			{
				using (JsonDocument document = JsonDocument.Parse(receipt ?? string.Empty))
				{
					JsonElement root = document.RootElement;
					order = root.TryGetProperty("orderId", out JsonElement o) ? o.GetString() : null;
					product = root.TryGetProperty("productId", out JsonElement p) ? p.GetString() : null;
					state = root.TryGetProperty("purchaseState", out JsonElement s) ? s.GetString() : null;
				}
			}
			catch (JsonException)
			{
			}

			if (string.IsNullOrEmpty(order) || product == null || state != "paid" || !knownProduct(product))
			{
				throw new Failure(400, 10141, "Receipt verification failed");
			}
			if (!shop.ClaimedOrders.Add(order))
			{
				throw new Failure(400, 10140, "Receipt already claimed");
			}
			return product;
		}

		private static string PackOf(string platformId)
		{
			string pack = platformId.EndsWith("_shadow") ? platformId.Substring(0, platformId.Length - "_shadow".Length) : platformId;
			return StoreProducts.ContainsKey(pack) ? pack : null;
		}

		private object ClaimPurchase(User user, Shop shop, string receipt)
		{
			string product = PackOf(this.CheckReceipt(shop, receipt, p => PackOf(p) != null));
			foreach (KeyValuePair<string, long> grant in StoreProducts[product])
			{
				user.Wallet[grant.Key] += grant.Value;
			}
			return new Dictionary<string, object>() { { "wallet", this.WalletReply(user) }, { "monsters", new List<object>() }, { "artefacts", new List<object>() } };
		}

		private object ClaimVipPurchase(User user, Shop shop, string receipt)
		{
			this.CheckReceipt(shop, receipt, p => p == "subscription_00");
			long now = Now();
			shop.SubscriptionExpires = Math.Max(shop.SubscriptionExpires, now) + 30 * 24 * 3600;
			if (shop.NextDelivery <= now && shop.PendingDays == 0)
			{
				shop.PendingDays = 1;
				shop.NextDelivery = now + 24 * 3600;
			}
			return new Dictionary<string, object>() { { "subscription", this.SubscriptionReply(shop) } };
		}

		/// <summary>
		/// Each day the subscription runs adds one pending delivery.
		/// </summary>
		private void AccrueDeliveries(Shop shop)
		{
			long now = Math.Min(Now(), shop.SubscriptionExpires);
			while (shop.NextDelivery > 0 && shop.NextDelivery <= now)
			{
				shop.PendingDays++;
				shop.NextDelivery += 24 * 3600;
			}
		}

		public Dictionary<string, object> SubscriptionReply(Shop shop)
		{
			this.AccrueDeliveries(shop);
			return new Dictionary<string, object>()
			{
				{ "expires", shop.SubscriptionExpires }, { "next_delivery", shop.NextDelivery }, { "pending", shop.PendingDays }, { "had", shop.SubscriptionExpires > 0 ? 1L : 0L },
				{ "config", new Dictionary<string, object>() { { "enabled", 1L }, { "map_index", 0L }, { "daily_summons", DailySummons }, { "daily_alliance_currency", DailyAllianceCurrency }, { "black_market_chance", 0.25 } } },
			};
		}

		/// <summary>
		/// The first delivery of a subscription is doubled.
		/// </summary>
		private Dictionary<string, object> Delivery(Shop shop)
		{
			this.AccrueDeliveries(shop);
			long factor = shop.Delivered ? 1 : 2;
			return new Dictionary<string, object>() { { "days", shop.PendingDays }, { "first", shop.Delivered ? 0L : 1L }, { "summons", shop.PendingDays * DailySummons * factor }, { "alliance_currency", shop.PendingDays * DailyAllianceCurrency * factor } };
		}

		private object PeekDelivery(Shop shop)
		{
			return new Dictionary<string, object>() { { "delivery", this.Delivery(shop) } };
		}

		private object CollectDelivery(User user, Shop shop)
		{
			Dictionary<string, object> delivery = this.Delivery(shop);
			if (shop.PendingDays <= 0)
			{
				throw new Failure(400, 10006, "No delivery to collect");
			}
			user.Wallet["summons"] += (long)delivery["summons"];
			user.Wallet["alliance"] += (long)delivery["alliance_currency"];
			shop.PendingDays = 0;
			shop.Delivered = true;
			return new Dictionary<string, object>() { { "delivery", delivery }, { "wallet", this.WalletReply(user) }, { "subscription", this.SubscriptionReply(shop) } };
		}

		private Dictionary<string, object> BlackMarketReply(Shop shop)
		{
			return new Dictionary<string, object>()
			{
				{ "expires", shop.BlackMarketExpires }, { "refresh_left", shop.RefreshLeft }, { "refresh_total", 3L }, { "refresh_cost", "bm_refresh" },
				{ "slots", shop.BlackMarket.ToDictionary(p => p.Key, p => (object)p.Value) },
			};
		}

		/// <summary>
		/// Restocks every slot for a day; a refresh of a market still open costs premium and uses one of the day's refreshes.
		/// </summary>
		private object RefreshBlackMarket(User user, Shop shop)
		{
			if (shop.BlackMarketExpires > Now())
			{
				if (shop.RefreshLeft <= 0)
				{
					throw new Failure(400, 10006, "No refreshes left");
				}
				Spend(user, "premium", 50);
				shop.RefreshLeft--;
			}
			shop.BlackMarketExpires = Now() + 24 * 3600;
			shop.BlackMarket = s_blackMarketSlots.ToDictionary(s => s.Slot, s => new Dictionary<string, object>() { { "reward", s.Reward }, { "pricing", s.Pricing }, { "purchased", 0L } });
			return new Dictionary<string, object>() { { "black_market", this.BlackMarketReply(shop) }, { "wallet", this.WalletReply(user) } };
		}

		private object PurchaseBlackMarket(User user, Shop shop, string slotId)
		{
			Dictionary<string, object> slot;
			if (shop.BlackMarketExpires <= Now() || slotId == null || !shop.BlackMarket.TryGetValue(slotId, out slot) || (long)slot["purchased"] != 0)
			{
				throw new Failure(400, 10006, "Slot not available");
			}
			var offer = s_blackMarketSlots.First(s => s.Slot == slotId);
			Spend(user, offer.Currency, offer.Cost);
			slot["purchased"] = 1L;

			List<object> monsters = new List<object>();
			List<object> artefacts = new List<object>();
			if (offer.Monster != null)
			{
				monsters.Add(this.GrantMonster(user, offer.Monster, offer.Shards));
			}
			if (offer.Artefact != null)
			{
				artefacts.Add(this.AddArtefact(user.Id, offer.Artefact));
			}
			user.Wallet["soft"] += offer.Soft;
			return new Dictionary<string, object>() { { "monsters", monsters }, { "artefacts", artefacts }, { "black_market", this.BlackMarketReply(shop) }, { "wallet", this.WalletReply(user) } };
		}
	}
}
