/*
 * Store, gacha, black market, subscription, advert and purchase flows are checked here against a
 * StandInServer that each test starts fresh. Most tests drive game objects such as StoreManager,
 * MMStore and the screens, running engine frames until a window state or flag changes. Other tests
 * skip the client and call the server's HTTP routes directly through Call and Send. Those share
 * m_userId, m_session and m_lastStatus, and the first Call logs in lazily. Tests that need a
 * seeded user stop the default server and start another with a setup callback. Handlers for static
 * events are removed in finally blocks so they cannot leak into later tests.
 */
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
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Sharing the "Engine" collection keeps xUnit from running these tests in parallel with the
	/// other engine tests. xUnit also builds a new instance for every test, so the constructor and
	/// Dispose wrap each test on its own.
	/// </summary>
	[Collection("Engine")]
	public class StoreTests : IDisposable
	{
		/// <summary>
		/// Tests that need a differently seeded user replace this server. Dispose stops whichever
		/// server is current at the end.
		/// </summary>
		private StandInServer m_server;
		private readonly HttpClient m_http = new HttpClient();
		/// <summary>
		/// A value of 0 means no HTTP login has happened yet. Call checks for it to decide whether
		/// to log in first.
		/// </summary>
		private long m_userId;

		/// <summary>
		/// BillingClient is reset before the server starts, so billing state is put back before
		/// each test's own server and login exist.
		/// </summary>
		public StoreTests()
		{
			BillingClient.Reset();
			m_server = TestGame.Start();
		}

		/// <summary>
		/// This runs after every test. It stops the current server, including a replacement started
		/// inside the test, and then resets the engine.
		/// </summary>
		public void Dispose()
		{
			m_server.Stop();
			Engine.Reset();
		}

		/// <summary>
		/// Call logs in lazily with a new random guid identity, so each test instance talks to the
		/// server as a user of its own. The first request goes out with no session headers because
		/// m_session is still null. The id and session are stored from its reply. The second login
		/// then carries them. Every later call reuses them, and a null method defaults to POST.
		/// </summary>
		private JsonElement Call(string path, object args, HttpMethod method = null)
		{
			if (m_userId == 0)
			{
				// The "N" format gives the guid as 32 hex digits with no hyphens.
				JsonElement login = Send(HttpMethod.Post, "/user/v1/login", new { type = "guid", id = Guid.NewGuid().ToString("N"), token = "t" });
				m_userId = login.GetProperty("user").GetProperty("id").GetInt64();
				m_session = login.GetProperty("user").GetProperty("session").GetString();
				// This second login runs only after m_session is set, so it is the first request
				// sent with the mm-user and mm-session headers.
				Send(HttpMethod.Post, "/mm/user/login", new { });
			}
			return Send(method ?? HttpMethod.Post, path, args);
		}

		private string m_session;
		/// <summary>
		/// m_lastStatus holds the status of the most recent Send. Call's own login requests come
		/// before the caller's request, so after Call returns it reflects the caller's route.
		/// </summary>
		private int m_lastStatus;

		/// <summary>
		/// Send sends the request synchronously and records its status. It parses the body as JSON
		/// whatever the status, so a refused request still returns its error object, such as
		/// "code". Only POST gets a JSON body. An empty response body would make JsonDocument.Parse
		/// throw.
		/// </summary>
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
			// Clone detaches the element from the JsonDocument, so the returned value stays usable
			// after the document goes out of scope.
			return JsonDocument.Parse(response.Content.ReadAsStringAsync().Result).RootElement.Clone();
		}

		/// <summary>
		/// This reads the server's own copy of the logged-in user's wallet, not the client's
		/// PlayerState. It needs a prior Call so that m_userId is set.
		/// </summary>
		private long Wallet(string currency)
		{
			return m_server.FindUser(m_userId).Wallet[currency];
		}

		/// <summary>
		/// ReadyStore asserts that StoreManager reports StoreReady within the limit passed to
		/// Engine.RunUntil. Catalogue lookups and purchases in the tests depend on this.
		/// </summary>
		private StoreManager ReadyStore()
		{
			StoreManager store = StoreManager.Instance;
			Assert.True(Engine.RunUntil(() => store.StoreReady, 600));
			return store;
		}

		/// <summary>
		/// Run starts the request as a coroutine on the PlayerState singleton and runs frames until
		/// it completes. It returns the same object so the test can read its results.
		/// </summary>
		private static T Run<T>(T request) where T : MM.Online.ServiceRequest
		{
			Singleton<PlayerState>.Instance.StartCoroutine(request);
			TestGame.RunUntil(() => request.IsComplete);
			return request;
		}

		/// <summary>
		/// Screens that take a FlowMachine are given the one behind the test's WindowFlow, read
		/// from its private m_flowAsset field, so their triggers move that same flow.
		/// </summary>
		private static FlowMachine Machine(WindowFlow flow)
		{
			return TestGame.GetField<FlowMachine>(flow, "m_flowAsset");
		}

		[Fact]
		public void TheGachaPoolsNewMarkerShowsUntilItIsCleared()
		{
			// The marker is on when the pool first becomes active. After ClearNewThing, a disable
			// and enable cycle re-runs the enable path, and the marker must stay off.
			GachaPoolNew pool = TestGame.Make<GachaPoolNew>();
			GameObject marker = TestGame.GetField<GameObject>(pool, "m_new");
			pool.gameObject.SetActive(true);
			Assert.True(marker.activeSelf);

			pool.ClearNewThing();
			pool.gameObject.SetActive(false);
			pool.gameObject.SetActive(true);
			Assert.False(marker.activeSelf);
		}

		[Fact]
		public void MonsterPullsSpendAndAddAndAShortWalletGoesToTheStore()
		{
			// The default server is replaced by one whose user starts with a set wallet and a
			// one-entry monster pool.
			m_server.Stop();
			m_server = TestGame.Start((server, user) =>
			{
				// The wallet holds two pulls' cost plus 50. Two paid pulls leave 50, and the final
				// assertions show that 50 is short of a third pull.
				user.Wallet["premium"] = StandInServer.MonsterGachaCost + 50;
				server.ShopOf(user.Id).MonsterPool = new Dictionary<string, long>() { { "gacha_monster_01", 3 } };
			});
			PlayerState player = TestGame.Player;
			// The server's single pool entry reaches the client as exactly one gacha monster.
			Assert.Equal("gacha_monster_01", Assert.Single(player.Gacha.Monsters).Monster.Identifier);
			WindowFlow flow = TestGame.MapFlow(TestGame.Asset<Trigger>("GachaPortal"), TestGame.Asset<TriggerType<StoreScreenContext>>("Store"));
			BootLoader boot = SceneSingleton<BootLoader>.Instance;
			// The boot loader's loading screen gets a Canvas, and a LoadingVs prefab is added to
			// its spinner.
			TestGame.GetField<GameObject>(boot, "m_loadingScreen").AddComponent<Canvas>();
			boot.GetComponentInChildren<BootSpinner>(true).Prefabs.Add(new PrefabResourceObject { ResourceName = "LoadingVs" });
			GachaMonsterPopulator gacha = TestGame.Screen<GachaMonsterPopulator>(prefab =>
			{
				// The populator is given two resource loaders for portraits and two for logos.
				TestGame.SetField(prefab, "m_monsterPortraitLoaders", new[] { TestGame.Make<GameObjectResourceLoader>(), TestGame.Make<GameObjectResourceLoader>() });
				TestGame.SetField(prefab, "m_monsterLogoLoaders", new[] { TestGame.Make<GameObjectResourceLoader>(), TestGame.Make<GameObjectResourceLoader>() });
			});
			// This reads the shards from the player's client-side monster list, so it reflects
			// what the pull replies delivered.
			Func<int> naiadShards = () => player.Monsters.Find(m => m.MonsterIdentifier == "gacha_monster_01").Shards;

			// Each pull adds 10 shards. The count is 10 after the first pull and 20 after the
			// second.
			for (int pull = 1; pull <= 2; pull++)
			{
				gacha.OnSummonClicked();
				TestGame.RunUntil(() => flow.ActiveState.Name == "GachaPortal");
				Assert.Equal("gacha_monster_01", Singleton<GachaContext>.Instance.Monster.MonsterIdentifier);
				Assert.Equal(10 * pull, naiadShards());
				// The flow goes back to Map, and the populator is toggled off and on so it re-runs
				// its enable logic before the next click.
				flow.Trigger("Map");
				TestGame.RunUntil(() => flow.ActiveState.Name == "Map");
				gacha.gameObject.SetActive(false);
				gacha.gameObject.SetActive(true);
			}
			Assert.Equal(50, player.Wallet.PremiumCurrency);
			Assert.Equal(50, TestGame.ServerUser(m_server).Wallet["premium"]);

			// With 50 left the pull is refused and the flow goes to Store instead of GachaPortal,
			// so the shard count stays at 20.
			gacha.OnSummonClicked();
			TestGame.RunUntil(() => flow.ActiveState.Name == "Store");
			Assert.Equal(20, naiadShards());
		}

		[Fact]
		public void ArtefactPullsReachTheOwnedArtefactsAndAShortWalletGoesToTheStore()
		{
			m_server.Stop();
			// The wallet starts at exactly one pull's cost. It ends at 0 after two pulls, so the
			// two pulls together are charged one pull's price.
			m_server = TestGame.Start((server, user) => user.Wallet["premium"] = StandInServer.ArtefactGachaCost);
			PlayerState player = TestGame.Player;
			TriggerType<Artefact> captured = TestGame.Asset<TriggerType<Artefact>>("CapturedArtefact");
			WindowFlow flow = TestGame.MapFlow(captured, TestGame.Asset<TriggerType<StoreScreenContext>>("Store"));
			ButtonPricingPopulator price = null;
			GachaArtefactPopulator gacha = TestGame.Screen<GachaArtefactPopulator>(prefab =>
			{
				// The pricing populator is kept from the prefab setup so the loop can wait on its
				// PriceQuantity. Its PriceType is set to the artefact gacha.
				price = TestGame.GetField<ButtonPricingPopulator>(prefab, "m_gachaPricing");
				price.PriceType = "gacha_artefacts";
				GameObject summon = TestGame.GetField<GameObject>(prefab, "m_summonButton");
				// The summon button gets an Animator and an UberButton before the screen is built.
				summon.AddComponent<Animator>();
				summon.AddComponent<UberButton>();
			});
			// This is the server's live armoury list for the user. It is read again after the
			// pulls, so it counts every artefact the server stored.
			List<Dictionary<string, object>> armoury = m_server.ArmouryOf(TestGame.ServerUser(m_server).Id).Artefacts;

			for (int pull = 1; pull <= 2; pull++)
			{
				gacha.OnSummonClicked();
				TestGame.RunUntil(() => flow.ActiveState == flow.GetState("CapturedArtefact"));
				Assert.Contains(captured.Context, player.Artefacts);
				Assert.Equal("gacha_artefact_01", captured.Context.Definition.Identifier);
				Assert.Null(captured.Context.MonsterDefinition);
				// The server record's "m" is -1 for the new artefact, matching the client's null
				// MonsterDefinition.
				Assert.Equal(-1L, armoury.Find(a => Convert.ToInt64(a["id"]) == captured.Context.Identifier)["m"]);
				flow.Trigger("Map");
				// After returning to Map, the loop waits for the price button to show a quantity
				// of 1 before checking the timer container.
				TestGame.RunUntil(() => flow.ActiveState.Name == "Map" && price.PriceQuantity == 1);
				Assert.True(TestGame.GetField<GameObject>(gacha, "m_timerContainer").activeSelf);
			}
			Assert.Equal(2, player.Artefacts.Count);
			Assert.Equal(0, player.Wallet.PremiumCurrency);

			// With 0 premium the third click leads to Store, and the armoury still holds only the
			// two pulled artefacts.
			gacha.OnSummonClicked();
			TestGame.RunUntil(() => flow.ActiveState.Name == "Store");
			Assert.Equal(2, armoury.Count);
		}

		[Fact]
		public void TheSurplusGiftShowsItsRewards()
		{
			PlayerState player = TestGame.Player;
			long soft = player.Wallet.SoftCurrency;
			TriggerType<RewardContext> carousel = TestGame.Asset<TriggerType<RewardContext>>("RewardCarousel");
			WindowFlow flow = TestGame.MapFlow(carousel);
			SurplusRewardPopup popup = TestGame.Screen<SurplusRewardPopup>();
			// The popup is pointed at the test flow's machine so its trigger moves this flow to
			// RewardCarousel.
			popup.WindowFlow = Machine(flow);

			popup.Show();
			popup.OnSummonClicked();
			TestGame.RunUntil(() => flow.ActiveState.Name == "RewardCarousel");

			List<Definitions.RewardDefinition> rewards = carousel.Context.Rewards;
			Assert.Equal(250, rewards[0].SoftCurrency);
			Assert.Equal(5, rewards[1].MonsterShards);
			Assert.NotNull(rewards[1].MonsterIdentifier);
			Assert.Equal(soft + 250, player.Wallet.SoftCurrency);
			// The server-side shard sum across all monsters is 5, matching the single shard
			// reward.
			Assert.Equal(5L, TestGame.ServerUser(m_server).Monsters.Sum(m => Convert.ToInt64(m["s"])));
			// Claiming the gift pushes the next free surplus play into the future.
			Assert.True(player.Gacha.NextSurplusFreePlay > DateTime.UtcNow);
		}

		/// <summary>
		/// ReadyMMStore waits for StoreManager to be ready before the MMStore object is created and
		/// enabled.
		/// </summary>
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
			// The ?? keeps only the first purchase raised, so later updates for the same order
			// cannot overwrite it.
			Action<BillingPurchase> onLaunched = p => launched = launched ?? p;
			BillingClient.PurchasesUpdated += onLaunched;
			try
			{
				AsyncStoreOperation purchase = mmStore.Purchase(pack);
				TestGame.RunUntil(() => purchase.IsComplete);
				// The billing purchase stays Unpaid, so the store operation ends as
				// PurchaseFailed. The client and server wallets still agree.
				Assert.Equal(StorePurchaseStatus.PurchaseFailed, purchase.Status);
				Assert.Equal(PurchaseState.Unpaid, launched.State);
				Assert.Equal(0, TestGame.Player.Wallet.PremiumCurrency - TestGame.ServerUser(m_server).Wallet["premium"]);
				long premium = TestGame.Player.Wallet.PremiumCurrency;

				// Marking the order paid and running VerifyPendingPurchases claims it later. The
				// test waits until the billing client has no purchases left to query. The claim
				// then adds 100 on both client and server.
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
		public void SubscriptionWindowShowsItsContentsThenItIsClaimedAndItsDeliveryCollected()
		{
			PlayerState player = TestGame.Player;
			ReadyStore();
			// The prefab's WindowRoot is set inactive before the window is built.
			SubscriptionUpsellWindow window = TestGame.Screen<SubscriptionUpsellWindow>(prefab => prefab.WindowRoot.SetActive(false));
			Assert.Equal(StandInServer.DailySummons.ToString(), TestGame.GetField<Text>(window, "m_monsterSummonRewardAmount").text);
			Assert.Equal(StandInServer.DailyAllianceCurrency.ToString(), TestGame.GetField<Text>(window, "m_rawArcReward").text);
			Assert.StartsWith("--/", TestGame.GetField<Text>(window, "m_subscriptionPriceText").text);
			Assert.True(player.Subscription.Config.Enabled);

			// The purchase is launched directly on BillingClient and paid, bypassing StoreManager,
			// and its OriginalJson receipt is claimed through the VIP route.
			BillingPurchase purchase = BillingClient.LaunchPurchaseFlow("subscription_00");
			BillingClient.SetPaid(purchase.OrderId);

			Assert.True(Run(MM.Online.Store.ClaimVipPurchase(purchase.OriginalJson)).IsSuccessful);
			Assert.True(player.Subscription.SubscriptionActive);
			// Claiming starts the subscription with one day of reward pending.
			Assert.Equal(1, player.Subscription.DaysPendingReward);

			MM.Online.GetSubscriptionDelivery delivery = Run(MM.Online.UserSubscription.GetDelivery());
			Assert.True(delivery.Delivery.IsFirstDelivery);
			// The first delivery carries twice the daily summons, and collecting it adds exactly
			// that amount and clears the pending days.
			Assert.Equal(2 * StandInServer.DailySummons, delivery.Delivery.FreeMonsterSummons);

			long summons = player.Wallet.MonsterSummons;
			Assert.True(Run(MM.Online.UserSubscription.CollectDeliveries()).IsSuccessful);
			Assert.Equal(summons + 2 * StandInServer.DailySummons, player.Wallet.MonsterSummons);
			Assert.Equal(0, player.Subscription.DaysPendingReward);
		}

		[Fact]
		public void BlackMarketShowsRefreshesAndSellsItsSlotsAndRefusesAShortWallet()
		{
			PlayerState player = TestGame.Player;
			StandInServer.User user = TestGame.ServerUser(m_server);
			// One refresh through the service comes before the screen is built, so the market
			// already has its slots. The server wallet is then set to 350.
			Assert.True(Run(MM.Online.BlackMarket.Refresh()).IsSuccessful);
			user.Wallet["premium"] = 350;
			TriggerType<MonsterEvolutionContext> shards = TestGame.Asset<TriggerType<MonsterEvolutionContext>>("MonsterEvolutionPopup");
			TriggerType<Artefact> artefact = TestGame.Asset<TriggerType<Artefact>>("CapturedArtefact");
			WindowFlow flow = TestGame.MapFlow(shards, artefact, TestGame.Asset<TriggerType<StoreScreenContext>>("Store"));
			List<GameObject> premium = null;
			UIBlackMarket market = TestGame.Screen<UIBlackMarket>(prefab =>
			{
				// The offer prefabs are moved under an inactive holder, so they sit inactive in
				// the hierarchy. SetParent with false keeps their local transform.
				GameObject assets = new GameObject("Prefabs");
				assets.SetActive(false);
				foreach (string offer in new[] { "m_prefabShard", "m_prefabArtefact", "m_prefabCurrency" })
				{
					TestGame.GetField<UIBlackMarketOffer>(prefab, offer).transform.SetParent(assets.transform, false);
				}
				// The premium containers are named p1 and p2. The assertions show the offer under
				// the first container buys slot p1.
				premium = new List<GameObject>() { new GameObject("p1"), new GameObject("p2") };
				TestGame.SetField(prefab, "m_premiumContainers", premium);
				TestGame.SetField(prefab, "m_softContainers", new List<GameObject>() { new GameObject("n1") });
			});
			market.WindowFlow = Machine(flow);
			Text refreshes = TestGame.GetField<Text>(market, "m_refresh");
			// The back helper waits for the given state, then triggers Map and waits until the
			// flow is back there before the next buy.
			Action<string> back = state =>
			{
				TestGame.RunUntil(() => flow.ActiveState.Name == state);
				flow.Trigger("Map");
				TestGame.RunUntil(() => flow.ActiveState.Name == "Map");
			};

			market.Show();
			// The counter shows 3/3 even though the service refresh has already run. The screen's
			// own Refresh then costs 50 premium (350 to 300) and shows 2/3.
			Assert.Equal("3/3", refreshes.text);
			market.Refresh();
			TestGame.RunUntil(() => refreshes.text == "2/3" && player.Wallet.PremiumCurrency == 300);

			// The offer in p2 yields an artefact. The server stores it with "m" set to -1 as the
			// only armoury entry.
			premium[1].GetComponentInChildren<UIBlackMarketOffer>().Buy();
			back("CapturedArtefact");
			Assert.Equal("bm_artefact_01", artefact.Context.Definition.Identifier);
			Assert.Contains(artefact.Context, player.Artefacts);
			Assert.Equal(-1L, Assert.Single(m_server.ArmouryOf(user.Id).Artefacts)["m"]);

			// The offer in p1 yields 10 shards of gacha_monster_02, and the slot is marked
			// purchased. The two buys together take the wallet from 300 to 0.
			premium[0].GetComponentInChildren<UIBlackMarketOffer>().Buy();
			back("MonsterEvolutionPopup");
			Assert.Equal("gacha_monster_02", shards.Context.Monster.MonsterIdentifier);
			Assert.Equal(10L, user.Monsters.Find(m => (string)m["m"] == "gacha_monster_02")["s"]);
			Assert.True(OnlineServiceManager.Instance.GetService<PlayerService>().Player.BlackMarket.GetSlot("p1").Purchased);
			TestGame.RunUntil(() => player.Wallet.PremiumCurrency == 0);

			// With an empty wallet, Refresh goes to Store instead, and the counter and server
			// wallet are left unchanged.
			market.Refresh();
			TestGame.RunUntil(() => flow.ActiveState.Name == "Store");
			Assert.Equal("2/3", refreshes.text);
			Assert.Equal(0, user.Wallet["premium"]);
		}

		[Fact]
		public void RewardedVideoGiftWithNoAdProviderFinishesUnrewarded()
		{
			MMAdvertising ads = TestGame.Make<MMAdvertising>();
			ads.gameObject.SetActive(true);
			bool? rewarded = null;
			Action<bool, MMAdDefinition> onFinished = (r, p) => rewarded = r;
			// The handler is static, so it is removed in finally to keep later tests from seeing
			// it.
			MMAdvertising.VideoAdvertFinishedEvent += onFinished;
			try
			{
				MMAdDefinition placement = MMAdDefinition.GachaIVIAd;
				ads.CacheVideo(placement);
				Engine.RunFrames(30);
				// The test assumes no ad provider. Caching runs for 30 frames and still leaves no
				// video available.
				Assert.False(ads.IsVideoAvailable());

				ads.ShowVideo(placement);
				// No frames run between ShowVideo and this check, so the finished event must
				// already have fired with false. Assert.False also fails when the value is still
				// null.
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
			// The first free claim succeeds, and its reply sets monster_free to a future Unix time
			// in seconds.
			JsonElement first = Call("/mm/gacha/monsters/claim", new { free = true });
			Assert.Equal(200, m_lastStatus);
			Assert.True(first.GetProperty("monster_free").GetInt64() > DateTimeOffset.UtcNow.ToUnixTimeSeconds());

			// A second free claim before that time is refused with 400 and code 10041.
			JsonElement refused = Call("/mm/gacha/monsters/claim", new { free = true });
			Assert.Equal(400, m_lastStatus);
			Assert.Equal(10041, refused.GetProperty("code").GetInt32());

			// With one summon in the wallet the free claim goes through again and spends that
			// summon, leaving 0.
			m_server.FindUser(m_userId).Wallet["summons"] = 1;
			Call("/mm/gacha/monsters/claim", new { free = true });
			Assert.Equal(200, m_lastStatus);
			Assert.Equal(0, Wallet("summons"));
		}

		[Fact]
		public void PaidPullIsRefusedWhenTheWalletIsShort()
		{
			// A free artefact play is made first. The paid play that follows is refused with code
			// 10082, and the wallet stays at cost minus 1.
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
				// PurchaseProduct returns true, but the order stays unpaid. Within five frames
				// PurchaseFailed fires, PurchaseSucceeded does not, and no purchase is left to
				// query.
				Assert.True(store.PurchaseProduct(pack));
				Engine.RunFrames(5);

				Assert.NotNull(failed);
				Assert.Null(paid);
				Assert.Empty(BillingClient.QueryPurchases());

				// An unpaid receipt sent straight to the claim route is refused with 10141. The
				// wallet stays at the default user's starting 50.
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
				// PurchaseProduct reports the launched order synchronously as Unpaid. An unpaid
				// order is not returned by QueryPurchases.
				Assert.Equal(PurchaseState.Unpaid, launched.State);
				Assert.Empty(BillingClient.QueryPurchases());
				// Marking the order paid raises PurchaseSucceeded with no frames run. Its receipt
				// then claims 100 premium, taking the wallet from 50 to 150.
				BillingClient.SetPaid(launched.OrderId);

				Assert.NotNull(paid);
				Assert.Same(pack, paid.Product);
				Call("/mm/store/claim_purchase", new { receipt = paid.Receipt, os = "android" });
				Assert.Equal(200, m_lastStatus);
				Assert.Equal(150, Wallet("premium"));

				// FinishTransaction raises PurchaseFinished and leaves nothing to query. Claiming
				// the same receipt again is refused with 10140, and the wallet stays at 150.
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
			// An order launched and paid directly on the billing client is never finished.
			// RestorePurchases reports it once, under the store's "mm." product identifier.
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

			// The lower-priority sale is enabled first, yet the deal still wins. Priority, not the
			// order of enabling, picks the sale.
			store.EnableSale(lower);
			store.EnableSale(deal);
			Assert.Same(deal, pack.Sale);
			// While the deal is active the product buys through the "_shadow" platform id and has
			// no pricing.
			Assert.Equal("obsidian_02_shadow", pack.PurchaseInformation.PlatformIdentifier);
			Assert.Null(pack.PurchaseInformation.Pricing);

			store.DisableSale(deal);
			Assert.Same(lower, pack.Sale);
			Assert.Equal("obsidian_02", pack.PurchaseInformation.PlatformIdentifier);

			// Only Expires changes here, with no call to the store. The sale is dropped when it is
			// next read.
			lower.Expires = DateTime.UtcNow.AddSeconds(-1);
			Assert.Null(pack.Sale);
		}

		[Fact]
		public void ShadowDealReceiptGrantsItsPack()
		{
			// A paid receipt for the shadow pack's platform id takes the wallet from 50 to 600, so
			// it grants 550.
			BillingPurchase purchase = BillingClient.LaunchPurchaseFlow("obsidian_02_shadow");
			BillingClient.SetPaid(purchase.OrderId);

			Call("/mm/store/claim_purchase", new { receipt = purchase.OriginalJson, os = "android" });

			Assert.Equal(200, m_lastStatus);
			Assert.Equal(600, Wallet("premium"));
		}

		/// <summary>
		/// A WindowFlow entered at a blank "Map" with one trigger to the given screen's state, as the game's flow asset would hold them.
		/// </summary>
		private static WindowFlow StartFlow<TContext, TState>(string screen, StateBehaviour behaviour, out State screenState) where TState : State
		{
			// StartFlow builds a fresh machine with a blank Map state and the screen's state. A
			// trigger of the screen's name leads from Map to the screen state.
			FlowMachine machine = ScriptableObject.CreateInstance<FlowMachine>();
			State map = TestGame.AddState(machine, "Map", null);
			screenState = TestGame.AddState<TState>(machine, screen, behaviour);
			TestGame.AddTrigger(map, TestGame.Asset<TriggerType<TContext>>(screen), screen);
			WindowFlow flow = TestGame.StartFlow(machine, "Map");
			// It waits until Map is active so that the caller's trigger fires from Map.
			TestGame.RunUntil(() => flow.ActiveState == map);
			return flow;
		}

		[Fact]
		public void TheFirstTimeOfferShowsItsPack()
		{
			ReadyStore();
			WindowFlow flow = TestGame.MapFlow(TestGame.Asset<Trigger>("FirstTimeOffer"));
			// Three LocalizeText components are given for the pack's currency amounts. The test
			// reads their first parameters as 500, 200 and 0.
			UIFirstTimeOfferPopulator window = TestGame.Screen<UIFirstTimeOfferPopulator>(prefab => TestGame.SetField(prefab, "m_CurrencyText", new[] { TestGame.Make<LocalizeText>(), TestGame.Make<LocalizeText>(), TestGame.Make<LocalizeText>() }));

			Assert.True(Singleton<FirstTimeOffer>.Instance.ShowOffer());
			TestGame.RunUntil(() => flow.ActiveState.Name == "FirstTimeOffer");
			window.Show();

			LocalizeText[] currencies = TestGame.GetField<LocalizeText[]>(window, "m_CurrencyText");
			Assert.Equal(new object[] { 500, 200, 0 }, currencies.Select(c => c.Parameters[0]));
			Assert.Equal("--", TestGame.GetField<Text>(window, "m_ActualPriceText").text);
		}

		[Fact]
		public void TimelineOfferIsShownOnceDueAndAcceptedThroughTheStore()
		{
			m_server.Stop();
			// The default server is replaced by one whose shop carries the timeline offer actions.
			m_server = TestGame.Start((server, user) => server.ShopOf(user.Id).OfferActions = StandInServer.TimelineOfferActions);
			MMStore mmStore = ReadyMMStore();
			TriggerType<EventOfferContext> shown = TestGame.Asset<TriggerType<EventOfferContext>>("EventOffer");
			WindowFlow flow = TestGame.MapFlow(shown);
			TOManager offers = TestGame.Make<TOManager>();
			offers.gameObject.SetActive(true);
			// WindowEnabled is static, so it is set back to false in finally.
			CampaignAllianceButtons.WindowEnabled = true;
			BillingPurchase launched = null;
			Action<BillingPurchase> onLaunched = p => launched = launched ?? p;
			BillingClient.PurchasesUpdated += onLaunched;
			try
			{
				// Showing the offer counts one showing, and afterwards no offer is left to show.
				Assert.True(offers.ShowOffer());
				TestGame.RunUntil(() => flow.ActiveState.Name == "EventOffer");
				Assert.Equal("first_time_offer", shown.Context.OfferProduct.ProductName);
				Assert.Equal(500, shown.Context.OfferProduct.PremiumCurrency);
				Assert.Equal(1, TestGame.Player.Store.TimelineOffers.CurrentShowCount);
				Assert.False(offers.HasOfferToShow);

				// The offer's purchase stays unpaid, so it fails and the server wallet stays at
				// 50. After the order is paid and verified, the pack's 500 premium and 200
				// alliance currency reach both server and client.
				AsyncStoreOperation purchase = shown.Context.OfferProduct.Purchase(false);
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
			// Loading the "Store" scene builds the screen and a currency manager with three
			// product slots. Every UberButton under the manager gets an Animator.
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

			// The OutOfResource context opens the store. The test waits for both the state change
			// and StoreScreen.IsOpen, since the screen comes from the scene load.
			flow.Trigger("Store", new StoreScreenContext(TrackingPreviousScreen.PreviousActionEnum.OutOfResource));
			TestGame.RunUntil(() => flow.ActiveState == storeState && StoreScreen.IsOpen);

			List<UIStoreProduct> packs = TestGame.GetField<List<UIStoreProduct>>(manager, "m_basicCurrencyProducts");
			// The three slots hold the 02 to 04 packs. The 01 pack is the player's current shadow
			// deal, shown in its own prioritised slot.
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
			// The first refresh returns three slots and still reports three refreshes left.
			JsonElement market = Call("/mm/black_market/refresh", new { }).GetProperty("black_market");
			Assert.Equal(3, market.GetProperty("slots").EnumerateObject().Count());
			Assert.Equal(3, market.GetProperty("refresh_left").GetInt32());
			m_server.FindUser(m_userId).Wallet["premium"] = 300;

			// Buying slot p1 costs 200, taking the wallet from 300 to 100, and marks the slot
			// purchased. A second buy of the same slot is refused with 400.
			JsonElement bought = Call("/mm/black_market/purchase", new { slot_id = "p1" });
			Assert.Equal(200, m_lastStatus);
			Assert.Equal(100, Wallet("premium"));
			Assert.Equal(1, bought.GetProperty("monsters").GetArrayLength());
			Assert.Equal(1, bought.GetProperty("black_market").GetProperty("slots").GetProperty("p1").GetProperty("purchased").GetInt32());

			Call("/mm/black_market/purchase", new { slot_id = "p1" });
			Assert.Equal(400, m_lastStatus);

			// Another refresh costs 50, taking the wallet from 100 to 50. It leaves two refreshes
			// and resets p1's purchased flag to 0.
			JsonElement again = Call("/mm/black_market/refresh", new { }).GetProperty("black_market");
			Assert.Equal(2, again.GetProperty("refresh_left").GetInt32());
			Assert.Equal(50, Wallet("premium"));
			Assert.Equal(0, again.GetProperty("slots").GetProperty("p1").GetProperty("purchased").GetInt32());
		}
	}
}
