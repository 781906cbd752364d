using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using Billing;
using MelriLor.Core;
using MelriLor.Store;
using MM.Online;
using MM.Online.Requests;
using StandIn.Server;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	[Collection("Engine")]
	public class StoreTests : IDisposable
	{
		private StandInServer m_server;
		private readonly HttpClient m_http = new HttpClient();
		private long m_userId;

		public StoreTests()
		{
			BillingClient.Reset();
			m_server = TestGame.Start();
		}

		public void Dispose()
		{
			m_server.Stop();
			Engine.Reset();
		}

		private JsonElement Call(string path, object args, HttpMethod method = null)
		{
			if (m_userId == 0)
			{
				JsonElement login = Send(HttpMethod.Post, "/user/v1/login", new { type = "guid", id = Guid.NewGuid().ToString("N"), token = "t" });
				m_userId = login.GetProperty("user").GetProperty("id").GetInt64();
				m_session = login.GetProperty("user").GetProperty("session").GetString();
				Send(HttpMethod.Post, "/mm/user/login", new { });
			}
			return Send(method ?? HttpMethod.Post, path, args);
		}

		private string m_session;
		private int m_lastStatus;

		private JsonElement Send(HttpMethod method, string path, object args)
		{
			HttpRequestMessage request = new HttpRequestMessage(method, m_server.Url + path);
			if (method == HttpMethod.Post)
			{
				request.Content = new StringContent(JsonSerializer.Serialize(args), Encoding.UTF8, "application/json");
			}
			if (m_session != null)
			{
				request.Headers.Add("mm-user", m_userId.ToString());
				request.Headers.Add("mm-session", m_session);
			}
			HttpResponseMessage response = m_http.Send(request);
			m_lastStatus = (int)response.StatusCode;
			return JsonDocument.Parse(response.Content.ReadAsStringAsync().Result).RootElement.Clone();
		}

		private long Wallet(string currency)
		{
			return m_server.FindUser(m_userId).Wallet[currency];
		}

		private StoreManager ReadyStore()
		{
			StoreManager store = StoreManager.Instance;
			Assert.True(Engine.RunUntil(() => store.StoreReady, 600));
			return store;
		}

		private static T Run<T>(T request) where T : MM.Online.ServiceRequest
		{
			Singleton<PlayerState>.Instance.StartCoroutine(request);
			TestGame.RunUntil(() => request.IsComplete);
			return request;
		}

		[Fact]
		public void MonsterPullThroughTheClientSpendsAndAddsTheMonster()
		{
			PlayerState player = TestGame.Player;
			Run(Gacha.MonsterGacha(true));
			TestGame.ServerUser(m_server).Wallet["premium"] = 500;
			int owned = player.Monsters.Count;

			Gacha.PlayPremiumRequest pull = Run(Gacha.MonsterGacha(false));

			Assert.True(pull.IsSuccessful);
			Assert.NotNull(pull.Monster);
			Assert.Equal(500 - StandInServer.MonsterGachaCost, player.Wallet.PremiumCurrency);
			Assert.True(player.Gacha.NextMonsterFreePlay > DateTime.UtcNow);
			Assert.Contains(pull.Monster, player.Monsters);
		}

		[Fact]
		public void SurplusPullThroughTheClientGivesItsRewards()
		{
			PlayerState player = TestGame.Player;
			long soft = player.Wallet.SoftCurrency;

			Gacha.PlaySocialRequest pull = Run(Gacha.SurplusGacha(true));

			Assert.True(pull.IsSuccessful);
			Assert.Equal(soft + 250, player.Wallet.SoftCurrency);
			Assert.True(player.Gacha.NextSurplusFreePlay > DateTime.UtcNow);
		}

		private MMStore ReadyMMStore()
		{
			ReadyStore();
			MMStore mmStore = TestGame.Make<MMStore>();
			mmStore.gameObject.SetActive(true);
			return mmStore;
		}

		[Fact]
		public void StorePurchaseEndsUnpaidThenIsClaimedOnceTheTestPaysIt()
		{
			MMStore mmStore = ReadyMMStore();
			StoreProduct pack;
			Assert.True(StoreManager.Instance.Catalogue.TryGetProduct("mm.obsidian_01", out pack));
			BillingPurchase launched = null;
			Action<BillingPurchase> onLaunched = p => launched = launched ?? p;
			BillingClient.PurchasesUpdated += onLaunched;
			try
			{
				AsyncStoreOperation purchase = mmStore.Purchase(pack);
				TestGame.RunUntil(() => purchase.IsComplete);
				Assert.Equal(StorePurchaseStatus.PurchaseFailed, purchase.Status);
				Assert.Equal(PurchaseState.Unpaid, launched.State);
				Assert.Equal(0, TestGame.Player.Wallet.PremiumCurrency - TestGame.ServerUser(m_server).Wallet["premium"]);
				long premium = TestGame.Player.Wallet.PremiumCurrency;

				BillingClient.SetPaid(launched.OrderId);
				IEnumerator verify = mmStore.VerifyPendingPurchases();
				mmStore.StartCoroutine(verify);
				TestGame.RunUntil(() => BillingClient.QueryPurchases().Count == 0);

				Assert.Equal(premium + 100, TestGame.Player.Wallet.PremiumCurrency);
				Assert.Equal(premium + 100, TestGame.ServerUser(m_server).Wallet["premium"]);
			}
			finally
			{
				BillingClient.PurchasesUpdated -= onLaunched;
			}
		}

		[Fact]
		public void SubscriptionIsClaimedAndItsDeliveryCollected()
		{
			PlayerState player = TestGame.Player;
			BillingPurchase purchase = BillingClient.LaunchPurchaseFlow("subscription_00");
			BillingClient.SetPaid(purchase.OrderId);

			Assert.True(Run(MM.Online.Store.ClaimVipPurchase(purchase.OriginalJson)).IsSuccessful);
			Assert.True(player.Subscription.SubscriptionActive);
			Assert.Equal(1, player.Subscription.DaysPendingReward);

			MM.Online.GetSubscriptionDelivery delivery = Run(MM.Online.UserSubscription.GetDelivery());
			Assert.True(delivery.Delivery.IsFirstDelivery);
			Assert.Equal(2 * StandInServer.DailySummons, delivery.Delivery.FreeMonsterSummons);

			long summons = player.Wallet.MonsterSummons;
			Assert.True(Run(MM.Online.UserSubscription.CollectDeliveries()).IsSuccessful);
			Assert.Equal(summons + 2 * StandInServer.DailySummons, player.Wallet.MonsterSummons);
			Assert.Equal(0, player.Subscription.DaysPendingReward);
		}

		[Fact]
		public void BlackMarketRefreshAndPurchaseThroughTheClient()
		{
			PlayerState player = TestGame.Player;
			Assert.True(Run(MM.Online.BlackMarket.Refresh()).IsSuccessful);
			MM.Online.Models.ServerBlackMarket market = OnlineServiceManager.Instance.GetService<PlayerService>().Player.BlackMarket;
			Assert.True(market.IsAvailable);
			Assert.False(market.GetSlot("p1").Purchased);
			TestGame.ServerUser(m_server).Wallet["premium"] = 300;
			int owned = player.Monsters.Count;

			MM.Online.BlackMarketPurchaseRequest bought = Run(MM.Online.BlackMarket.Purchase("p1"));

			Assert.True(bought.IsSuccessful);
			Assert.True(market.GetSlot("p1").Purchased);
			Assert.Equal(100, player.Wallet.PremiumCurrency);
			Assert.Equal(owned + 1, player.Monsters.Count);
		}

		[Fact]
		public void RewardedVideoGiftWithNoAdProviderFinishesUnrewarded()
		{
			MMAdvertising ads = TestGame.Make<MMAdvertising>();
			ads.gameObject.SetActive(true);
			bool? rewarded = null;
			Action<bool, MMAdDefinition> onFinished = (r, p) => rewarded = r;
			MMAdvertising.VideoAdvertFinishedEvent += onFinished;
			try
			{
				MMAdDefinition placement = MMAdDefinition.GachaIVIAd;
				ads.CacheVideo(placement);
				Engine.RunFrames(30);
				Assert.False(ads.IsVideoAvailable());

				ads.ShowVideo(placement);
				Assert.False(rewarded);
			}
			finally
			{
				MMAdvertising.VideoAdvertFinishedEvent -= onFinished;
			}
		}

		[Fact]
		public void FreePlayWaitsForItsTimerUnlessASummonIsHeld()
		{
			JsonElement first = Call("/mm/gacha/monsters/claim", new { free = true });
			Assert.Equal(200, m_lastStatus);
			Assert.True(first.GetProperty("monster_free").GetInt64() > DateTimeOffset.UtcNow.ToUnixTimeSeconds());

			JsonElement refused = Call("/mm/gacha/monsters/claim", new { free = true });
			Assert.Equal(400, m_lastStatus);
			Assert.Equal(10041, refused.GetProperty("code").GetInt32());

			m_server.FindUser(m_userId).Wallet["summons"] = 1;
			Call("/mm/gacha/monsters/claim", new { free = true });
			Assert.Equal(200, m_lastStatus);
			Assert.Equal(0, Wallet("summons"));
		}

		[Fact]
		public void PaidPullIsRefusedWhenTheWalletIsShort()
		{
			Call("/mm/gacha/artefacts/play", new { free = true });
			m_server.FindUser(m_userId).Wallet["premium"] = StandInServer.ArtefactGachaCost - 1;

			JsonElement refused = Call("/mm/gacha/artefacts/play", new { free = false });

			Assert.Equal(10082, refused.GetProperty("code").GetInt32());
			Assert.Equal(StandInServer.ArtefactGachaCost - 1, Wallet("premium"));
		}

		[Fact]
		public void PurchaseStaysUnpaidAndIsNotClaimed()
		{
			StoreManager store = ReadyStore();
			StoreProduct pack;
			Assert.True(store.Catalogue.TryGetProduct("mm.obsidian_02", out pack));
			string failed = null;
			Transaction paid = null;
			Action<string> onFailed = e => failed = e;
			Action<Transaction> onPaid = t => paid = t;
			StoreManager.PurchaseFailed += onFailed;
			StoreManager.PurchaseSucceeded += onPaid;
			try
			{
				Assert.True(store.PurchaseProduct(pack));
				Engine.RunFrames(5);

				Assert.NotNull(failed);
				Assert.Null(paid);
				Assert.Empty(BillingClient.QueryPurchases());

				JsonElement refused = Call("/mm/store/claim_purchase", new { receipt = "{\"orderId\":\"GPA.forged\",\"productId\":\"obsidian_02\",\"purchaseState\":\"unpaid\"}", os = "android" });
				Assert.Equal(10141, refused.GetProperty("code").GetInt32());
				Assert.Equal(50, Wallet("premium"));
			}
			finally
			{
				StoreManager.PurchaseFailed -= onFailed;
				StoreManager.PurchaseSucceeded -= onPaid;
			}
		}

		[Fact]
		public void PurchaseSetPaidByTheTestIsClaimedOnce()
		{
			StoreManager store = ReadyStore();
			StoreProduct pack;
			Assert.True(store.Catalogue.TryGetProduct("mm.obsidian_01", out pack));
			Transaction paid = null;
			Transaction finished = null;
			Action<Transaction> onPaid = t => paid = t;
			Action<Transaction> onFinished = t => finished = t;
			BillingPurchase launched = null;
			Action<BillingPurchase> onLaunched = p => launched = p;
			BillingClient.PurchasesUpdated += onLaunched;
			StoreManager.PurchaseSucceeded += onPaid;
			StoreManager.PurchaseFinished += onFinished;
			try
			{
				Assert.True(store.PurchaseProduct(pack));
				Assert.Equal(PurchaseState.Unpaid, launched.State);
				Assert.Empty(BillingClient.QueryPurchases());
				BillingClient.SetPaid(launched.OrderId);

				Assert.NotNull(paid);
				Assert.Same(pack, paid.Product);
				Call("/mm/store/claim_purchase", new { receipt = paid.Receipt, os = "android" });
				Assert.Equal(200, m_lastStatus);
				Assert.Equal(150, Wallet("premium"));

				store.FinishTransaction(paid);
				Assert.Same(paid, finished);
				Assert.Empty(BillingClient.QueryPurchases());

				JsonElement again = Call("/mm/store/claim_purchase", new { receipt = paid.Receipt, os = "android" });
				Assert.Equal(10140, again.GetProperty("code").GetInt32());
				Assert.Equal(150, Wallet("premium"));
			}
			finally
			{
				BillingClient.PurchasesUpdated -= onLaunched;
				StoreManager.PurchaseSucceeded -= onPaid;
				StoreManager.PurchaseFinished -= onFinished;
			}
		}

		[Fact]
		public void PaidPurchaseNotFinishedComesBackOnRestore()
		{
			StoreManager store = ReadyStore();
			BillingPurchase purchase = BillingClient.LaunchPurchaseFlow("obsidian_03");
			BillingClient.SetPaid(purchase.OrderId);
			List<Transaction> restored = new List<Transaction>();
			Action<Transaction> onPaid = t => restored.Add(t);
			StoreManager.PurchaseSucceeded += onPaid;
			try
			{
				store.RestorePurchases();
				Assert.Equal("mm.obsidian_03", Assert.Single(restored).ProductIdentifier);
			}
			finally
			{
				StoreManager.PurchaseSucceeded -= onPaid;
			}
		}

		[Fact]
		public void ShadowDealPutsTheHighestSaleOnItsProductUntilItExpires()
		{
			StoreManager store = ReadyStore();
			StoreProduct pack;
			store.Catalogue.TryGetProduct("mm.obsidian_02", out pack);
			SaleInformation deal = new SaleInformation() { Name = "shadow_deal", Priority = 1, Expires = DateTime.UtcNow.AddDays(1) };
			deal.ProductsIdentifiers.Add(pack.Identifier);
			SaleInformation lower = new SaleInformation() { Name = "spring", Priority = 0, Expires = DateTime.UtcNow.AddDays(1) };
			lower.ProductsIdentifiers.Add(pack.Identifier);

			store.EnableSale(lower);
			store.EnableSale(deal);
			Assert.Same(deal, pack.Sale);
			Assert.Equal("obsidian_02_shadow", pack.PurchaseInformation.PlatformIdentifier);
			Assert.Null(pack.PurchaseInformation.Pricing);

			store.DisableSale(deal);
			Assert.Same(lower, pack.Sale);
			Assert.Equal("obsidian_02", pack.PurchaseInformation.PlatformIdentifier);

			lower.Expires = DateTime.UtcNow.AddSeconds(-1);
			Assert.Null(pack.Sale);
		}

		[Fact]
		public void ShadowDealReceiptGrantsItsPack()
		{
			BillingPurchase purchase = BillingClient.LaunchPurchaseFlow("obsidian_02_shadow");
			BillingClient.SetPaid(purchase.OrderId);

			Call("/mm/store/claim_purchase", new { receipt = purchase.OriginalJson, os = "android" });

			Assert.Equal(200, m_lastStatus);
			Assert.Equal(600, Wallet("premium"));
		}

		public class OfferScreen : StateBehaviour, IEnterable<EventOfferContext>
		{
			public EventOfferContext Shown;

			public IEnumerator Enter(EventOfferContext context)
			{
				Shown = context;
				yield break;
			}
		}

		/// <summary>
		/// A WindowFlow entered at a blank "Map" with one trigger to the given screen's state, as the game's flow asset would hold them.
		/// </summary>
		private static WindowFlow StartFlow<TContext, TState>(string screen, StateBehaviour behaviour, out State screenState) where TState : State
		{
			FlowMachine machine = ScriptableObject.CreateInstance<FlowMachine>();
			State map = TestGame.AddState(machine, "Map", ScriptableObject.CreateInstance<OfferScreen>());
			screenState = TestGame.AddState<TState>(machine, screen, behaviour);
			TestGame.AddTrigger(map, TestGame.Asset<TriggerType<TContext>>(screen), screen);
			WindowFlow flow = TestGame.StartFlow(machine, "Map");
			TestGame.RunUntil(() => flow.ActiveState == map);
			return flow;
		}

		[Fact]
		public void TimelineOfferIsShownOnceDueAndAcceptedThroughTheStore()
		{
			m_server.Stop();
			m_server = TestGame.Start((server, user) => server.ShopOf(user.Id).OfferActions = StandInServer.TimelineOfferActions);
			MMStore mmStore = ReadyMMStore();
			OfferScreen screen = ScriptableObject.CreateInstance<OfferScreen>();
			State offerState;
			WindowFlow flow = StartFlow<EventOfferContext, SubState>("EventOffer", screen, out offerState);
			TOManager offers = TestGame.Make<TOManager>();
			offers.gameObject.SetActive(true);
			CampaignAllianceButtons.WindowEnabled = true;
			BillingPurchase launched = null;
			Action<BillingPurchase> onLaunched = p => launched = launched ?? p;
			BillingClient.PurchasesUpdated += onLaunched;
			try
			{
				Assert.True(offers.ShowOffer());
				TestGame.RunUntil(() => flow.ActiveState == offerState);
				Assert.Equal("first_time_offer", screen.Shown.OfferProduct.ProductName);
				Assert.Equal(500, screen.Shown.OfferProduct.PremiumCurrency);
				Assert.Equal(1, TestGame.Player.Store.TimelineOffers.CurrentShowCount);
				Assert.False(offers.HasOfferToShow);

				AsyncStoreOperation purchase = screen.Shown.OfferProduct.Purchase(false);
				TestGame.RunUntil(() => purchase.IsComplete);
				Assert.Equal(StorePurchaseStatus.PurchaseFailed, purchase.Status);
				Assert.Equal(50, TestGame.ServerUser(m_server).Wallet["premium"]);

				BillingClient.SetPaid(launched.OrderId);
				mmStore.StartCoroutine(mmStore.VerifyPendingPurchases());
				TestGame.RunUntil(() => BillingClient.QueryPurchases().Count == 0);
				Assert.Equal(550, TestGame.ServerUser(m_server).Wallet["premium"]);
				Assert.Equal(200, TestGame.ServerUser(m_server).Wallet["alliance"]);
				Assert.Equal(550, TestGame.Player.Wallet.PremiumCurrency);
			}
			finally
			{
				BillingClient.PurchasesUpdated -= onLaunched;
				CampaignAllianceButtons.WindowEnabled = false;
			}
		}

		[Fact]
		public void StoreScreenListsTheCataloguePacksBehindTheShadowDeal()
		{
			ReadyStore();
			TestGame.Make<WindowManager>().gameObject.SetActive(true);
			StoreScreen window = null;
			CurrencyIAPManager manager = null;
			Engine.SceneContent["Store"] = scene =>
			{
				window = TestGame.Make<StoreScreen>();
				manager = TestGame.Make<CurrencyIAPManager>();
				List<UIStoreProduct> slots = new List<UIStoreProduct>() { TestGame.Make<UIStoreProduct>(), TestGame.Make<UIStoreProduct>(), TestGame.Make<UIStoreProduct>() };
				slots.ForEach(slot => slot.transform.SetParent(manager.transform, false));
				TestGame.SetField(manager, "m_basicCurrencyProducts", slots);
				foreach (UberButton button in manager.GetComponentsInChildren<UberButton>(true))
				{
					button.gameObject.AddComponent<Animator>();
				}
				window.gameObject.SetActive(true);
				manager.gameObject.SetActive(true);
			};
			StoreStateBehaviour store = ScriptableObject.CreateInstance<StoreStateBehaviour>();
			TestGame.SetField(store, "m_sceneName", "Store");
			State storeState;
			WindowFlow flow = StartFlow<StoreScreenContext, State>("Store", store, out storeState);

			flow.Trigger("Store", new StoreScreenContext(TrackingPreviousScreen.PreviousActionEnum.OutOfResource));
			TestGame.RunUntil(() => flow.ActiveState == storeState && StoreScreen.IsOpen);

			List<UIStoreProduct> packs = TestGame.GetField<List<UIStoreProduct>>(manager, "m_basicCurrencyProducts");
			Assert.Equal(new[] { "mm.obsidian_02", "mm.obsidian_03", "mm.obsidian_04" }, packs.Select(p => p.ProductId));
			Assert.All(packs, p => Assert.True(p.gameObject.activeSelf));
			UIShadowDealProduct deal = TestGame.GetField<UIShadowDealProduct>(manager, "m_shadowDealProduct");
			Assert.Equal("mm.obsidian_01", deal.ProductId);
			Assert.True(manager.ShadowDealAvailable);
			Assert.True(deal.PrioritiseButton);
			Assert.Equal("mm.obsidian_01", TestGame.Player.Store.CurrentShadowDeal);
			window.Hide();
			Assert.False(StoreScreen.IsOpen);
		}

		[Fact]
		public void BlackMarketRefreshesAndSellsEachSlotOnce()
		{
			JsonElement market = Call("/mm/black_market/refresh", new { }).GetProperty("black_market");
			Assert.Equal(3, market.GetProperty("slots").EnumerateObject().Count());
			Assert.Equal(3, market.GetProperty("refresh_left").GetInt32());
			m_server.FindUser(m_userId).Wallet["premium"] = 300;

			JsonElement bought = Call("/mm/black_market/purchase", new { slot_id = "p1" });
			Assert.Equal(200, m_lastStatus);
			Assert.Equal(100, Wallet("premium"));
			Assert.Equal(1, bought.GetProperty("monsters").GetArrayLength());
			Assert.Equal(1, bought.GetProperty("black_market").GetProperty("slots").GetProperty("p1").GetProperty("purchased").GetInt32());

			Call("/mm/black_market/purchase", new { slot_id = "p1" });
			Assert.Equal(400, m_lastStatus);

			JsonElement again = Call("/mm/black_market/refresh", new { }).GetProperty("black_market");
			Assert.Equal(2, again.GetProperty("refresh_left").GetInt32());
			Assert.Equal(50, Wallet("premium"));
			Assert.Equal(0, again.GetProperty("slots").GetProperty("p1").GetProperty("purchased").GetInt32());
		}
	}
}
