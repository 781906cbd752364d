/*
 * Runs game features against a StandInServer. EventTests starts its own server in the constructor
 * and stops it in Dispose, while InboxGameTests gets its server from TestGame.Start inside each
 * test and stops it in Dispose. The alliance payout and notification tests call the server and the
 * notifications platform directly. The inbox and map-event tests build a FlowMachine of states
 * whose scenes are filled by handlers in Engine.SceneContent, drive it through button methods and
 * triggers, and poll with TestGame.RunUntil until the expected windows, wallet values and map
 * state appear. Both classes are in the "Engine" collection, so xUnit runs them one test at a
 * time, as they share statics such as TestGame.Player.
 */
using System;
using System.Collections.Generic;
using MelriLor.Notifications;
using MelriLor.Notifications.Platform;
using MM.Online;
using StandIn.Server;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	[Collection("Engine")]
	public class EventTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets a fresh server.
		/// </summary>
		private readonly StandInServer m_server = new StandInServer();

		public EventTests()
		{
			m_server.Start(0);
		}

		public void Dispose()
		{
			m_server.Stop();
		}

		[Fact]
		public void WeeklyPayoutIsPaidOnce()
		{
			GamePlayer player = new GamePlayer(m_server);
			// The player is owed 300; the claim passes an empty event_ids list and reads the
			// summary from the response data tree.
			m_server.SetPayout(player.Id, 300);
			var summary = MM.Online.Models.AllianceLabWeeklyPayout.CreateFromDataTree(player.Call("/mm/alliance/claim_payout_rewards", "event_ids", new List<int>()).ResponseData);
			Assert.Equal(300, summary.TotalPayout);
			Assert.Equal(300L, m_server.FindUser(player.Id).Wallet["alliance"]);
			// A second claim must not pay again: the alliance wallet stays at 300, not 600.
			player.Call("/mm/alliance/claim_payout_rewards", "event_ids", new List<int>());
			Assert.Equal(300L, m_server.FindUser(player.Id).Wallet["alliance"]);
		}

		[Fact]
		public void RemindersReplaceTheirIdAndAllAreCancelledTogether()
		{
			StandaloneLocalNotificationsPlatform platform = new StandaloneLocalNotificationsPlatform();
			LocalNotifications notifications = new LocalNotifications(platform);
			// The second notification with ID 10000 replaces the first ("first", with badge 1)
			// instead of being added, so the platform ends with ["again", "retention"] in that
			// order.
			notifications.ScheduleNotification(new LocalNotification.Builder().SetID(10000).SetTitle("first").SetScheduledTime(DateTime.Now.AddMinutes(3)).SetBadgeNumber(1).Build());
			notifications.ScheduleNotification(new LocalNotification.Builder().SetID(10000).SetTitle("again").Build());
			notifications.ScheduleNotification(new LocalNotification.Builder().SetID(20000).SetTitle("retention").Build());

			Assert.Equal(new[] { "again", "retention" }, platform.Scheduled.ConvertAll(n => n.Title));
			// Cancelling by ID removes only that entry; cancelling all empties the list and sets
			// the badge back to 0.
			notifications.CancelNotification(20000);
			Assert.Equal("again", Assert.Single(platform.Scheduled).Title);
			notifications.CancelAllNotifications();
			Assert.Empty(platform.Scheduled);
			Assert.Equal(0, platform.BadgeNumber);
		}
	}

	/// <summary>
	/// The inbox, events and reminders through the game's screens and requests, logged in through the real boot path.
	/// </summary>
	[Collection("Engine")]
	public class InboxGameTests : IDisposable
	{
		/// <summary>
		/// Assigned by each test from TestGame.Start; there is no constructor starting it.
		/// </summary>
		private StandInServer m_server;

		public void Dispose()
		{
			m_server.Stop();
		}

		/// <summary>
		/// Callers pass expires in Unix seconds; data carries fields such as title, reward and
		/// soft.
		/// </summary>
		private static Dictionary<string, object> Message(string guid, int type, string recipient, long expires, Dictionary<string, object> data)
		{
			return new Dictionary<string, object>() { { "guid", guid }, { "type", type }, { "recipient", recipient }, { "expires", expires }, { "data", data } };
		}

		/// <summary>
		/// The map's events window with its tabs, over a flow at "Map" holding the event screens, as the map scene holds them:
		/// the "Map" state loads the map scene (Resources/Scenes/Map.json here) with the events window, and leads to "Game",
		/// where a battle is played. The Boot scene's loader has the host's loading screen placeholders.
		/// </summary>
		private static UIEvents StartEvents(out FlowMachine machine)
		{
			TestGame.Make<WindowManager>().gameObject.SetActive(true);
			TestGame.Make<ResourceObjectPrefetcher>().gameObject.SetActive(true);
			TestGame.Make<MMAdvertising>().gameObject.SetActive(true);
			FramePlayerState frame = Art(TestGame.Make<FramePlayerState>());
			frame.ChatButton.gameObject.SetActive(false);
			frame.gameObject.SetActive(true);
			BootLoader boot = SceneSingleton<BootLoader>.Instance;
			// Left and Entered assert that this loading screen is active right after an event is
			// left or entered.
			boot.LoadingScreen.AddComponent<Canvas>();
			boot.GetComponentInChildren<BootSpinner>(true).Prefabs.Add(new PrefabResourceObject { ResourceName = "LoadingScreen" });
			machine = TestGame.Asset<FlowMachine>("Flow");
			// C# does not let a lambda capture an out parameter, so the scene handler below uses
			// this copy.
			FlowMachine flowAsset = machine;
			SceneStateBehaviour mapScene = TestGame.Asset<SceneStateBehaviour>("Map");
			TestGame.SetField(mapScene, "m_sceneName", "Map");
			// Runs on every load of the map scene, so each return to Map builds a new events
			// window; Play therefore returns the UIEvents found after the reload.
			Engine.SceneContent["Map"] = scene =>
			{
				UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Scenes/Map"));
				EventsWindow(flowAsset);
			};
			State map = TestGame.AddState(machine, "Map", mapScene, "Game");
			TestGame.AddState(machine, "Game", null, "Map");
			// Each event screen sits over Map and goes back to it; the collect window takes the
			// tab button it was opened from as its context.
			Screen<UIDailyEventEnter, MapEvent>(machine, map, "EventDailyEnterPopup", TestGame.Asset<MapEventStateBehaviour>("EventDailyEnterPopup"), "Map");
			Screen<UIWeeklyEventEnter, MapEvent>(machine, map, "EventWeeklyEnterPopup", TestGame.Asset<MapEventStateBehaviour>("EventWeeklyEnterPopup"), "Map");
			Screen<UIRewardEventWindow, UIRewardEventWindow.Context>(machine, map, "EventRewardQualified", TestGame.Asset<EventRewardQualifiedStateBehaviour>("EventRewardQualified"), "Map");
			Screen<UIEventCollectRewardWindow, UIEventButton>(machine, map, "EventRewardCollect", TestGame.Asset<EventRewardCollectStateBehaviour>("EventRewardCollect"), "Map",
				w => TestGame.SetField(w, "m_rewardPrefab", Prefab<RewardPopulator>()));
			Screen<EventOfferPopup, EventOfferContext>(machine, map, "EventOffer", TestGame.Asset<EventOfferStateBehaviour>("EventOffer"), "Map");
			// Store has no scene; a StoreScreenContext trigger from Map leads there, which is
			// where the offer test's short wallet sends the flow.
			TestGame.AddState(machine, "Store", null);
			TestGame.AddTrigger(map, TestGame.Asset<TriggerType<StoreScreenContext>>("Store"), "Store");
			WindowFlow flow = TestGame.StartFlow(machine, "Map");
			TestGame.RunUntil(() => flow.ActiveState == map && Shows(TestGame.Player.Map.City));
			return UnityEngine.Object.FindObjectOfType<UIEvents>();
		}

		/// <summary>
		/// The events window, as each load of the map scene makes it.
		/// </summary>
		private static UIEvents EventsWindow(FlowMachine machine)
		{
			UIEvents events = Art(TestGame.Make<UIEvents>(depth: 3));
			events.TabsContainer = new GameObject("Tabs").transform;
			events.TabsContainer.SetParent(events.transform, false);
			events.PrefabTab = Art(TestGame.Make<UIEventButton>());
			// The UIEvents the overlay's m_context held is destroyed at once and replaced by this
			// window, so the overlay works with the window the test drives and no second UIEvents
			// is left for FindObjectOfType to return.
			UnityEngine.Object.DestroyImmediate(TestGame.GetField<UIEvents>(events.EventMapOverlayUI, "m_context").gameObject);
			TestGame.SetField(events.EventMapOverlayUI, "m_context", events);
			events.WindowFlow = machine;
			events.gameObject.SetActive(true);
			return events;
		}

		/// <summary>
		/// The map scene shows the city: its map manager has loaded it, each of its nodes has its view, and the loading
		/// screen is hidden.
		/// </summary>
		private static bool Shows(MapCity city)
		{
			MapNodeView[] views = UnityEngine.Object.FindObjectsOfType<MapNodeView>();
			// TrueForAll is true for a city with no nodes, so for one the check rests on the
			// manager's city and the hidden loading screen.
			return SceneSingleton<MapManager>.Exists && SceneSingleton<MapManager>.Instance.City == city && city.Nodes.TrueForAll(node => Array.Exists(views, view => view.MapNode == node))
				&& !SceneSingleton<BootLoader>.Instance.LoadingScreen.activeSelf;
		}

		private static UIEventButton Tab(UIEvents events, Definitions.EventDefinition.EventType type)
		{
			UIEventButton tab = null;
			// Polls until a tab for an event of the given type exists; the assignment inside the
			// lambda keeps the found tab for the return.
			TestGame.RunUntil(() => (tab = Array.Find(events.TabsContainer.GetComponentsInChildren<UIEventButton>(), t => t.Event.Definition.Type == type)) != null);
			return tab;
		}

		private static T Shown<T>(FlowMachine machine, string state) where T : Window
		{
			T window = null;
			// The && order means FindObjectOfType only runs once the named state is active; the
			// window must also be Showing, not merely exist.
			TestGame.RunUntil(() => machine.ActiveState == machine.GetState(state) && (window = UnityEngine.Object.FindObjectOfType<T>()) != null && window.Showing);
			return window;
		}

		/// <summary>
		/// Wins the event map's nodes from the first, each in a battle: the flow leaves the map for "Game", where the event
		/// map reports the node as a battle on it does, and comes back, the map scene (and its events window) loaded again.
		/// </summary>
		private static UIEvents Play(FlowMachine machine, int count)
		{
			List<MapNode> nodes = TestGame.Player.EventMap.City.Nodes;
			for (int i = 0; i < count; ++i)
			{
				// Wins go from the first node onwards, and each node must already be unlocked when
				// its turn comes.
				Assert.True(nodes[i].Unlocked);
				machine.Trigger("Game");
				// Leaving for Game unloads the map scene, shown by MapManager no longer existing;
				// NodeStarted and NodeFinished are each awaited before the next step.
				TestGame.RunUntil(() => machine.ActiveState == machine.GetState("Game") && !SceneSingleton<MapManager>.Exists);
				TestGame.Player.EventMap.NodeStarted(nodes[i]);
				TestGame.RunUntil(() => nodes[i].Started);
				TestGame.Player.EventMap.NodeFinished(nodes[i]);
				TestGame.RunUntil(() => nodes[i].Finished);
				machine.Trigger("Map");
				TestGame.RunUntil(() => Shows(TestGame.Player.EventMap.City));
			}
			return UnityEngine.Object.FindObjectOfType<UIEvents>();
		}

		/// <summary>
		/// Waits until the event is left for the main map, which the map scene shows again, and the tabs are shown again.
		/// </summary>
		private static void Left(UIEvents events)
		{
			// Call this straight after the action that leaves the event, before waiting, while the
			// loading screen it raises is still up.
			Assert.True(SceneSingleton<BootLoader>.Instance.LoadingScreen.activeSelf);
			TestGame.RunUntil(() => EventsService.Instance.Selected == null && !TestGame.Player.IsInEventMap && events.TabsContainer.gameObject.activeSelf && Shows(TestGame.Player.Map.City));
		}

		/// <summary>
		/// Waits until the event is entered and the map scene shows its city, after the loading screen that entering shows.
		/// </summary>
		private static void Entered(UIEvents events, string city)
		{
			Assert.True(SceneSingleton<BootLoader>.Instance.LoadingScreen.activeSelf);
			TestGame.RunUntil(() => TestGame.Player.IsInEventMap && events.EventMapOverlayUI.gameObject.activeSelf && Shows(TestGame.Player.EventMap.City));
			Assert.Equal(city, SceneSingleton<MapManager>.Instance.City.Definition.Identifier);
		}

		[Fact]
		public void DailyAndWeeklyEventsEnteredFromTheirTabsPlayedLeftAndTheRewardCollected()
		{
			// Unix seconds one hour ahead: daily event 5 ends then and weekly event 6 a day later,
			// so both run while tabs load.
			long hour = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3600;
			StandInServer.MapEvent daily = new StandInServer.MapEvent() { Id = 5, Ends = hour };
			m_server = TestGame.Start((server, user) =>
			{
				server.MapEvents.Add(daily);
				server.MapEvents.Add(StandInServer.MapEvent.Weekly(6, hour + 86400));
			});
			new GameObject("UpsellManager").AddComponent<UpsellManager>();
			PlayerState player = TestGame.Player;
			TestGame.Run(MM.Online.Inbox.RefreshFenbeLioMessages());
			UIEvents events = StartEvents(out FlowMachine machine);
			EventsService service = EventsService.Instance;

			UIEventButton tab = Tab(events, Definitions.EventDefinition.EventType.Daily);
			Assert.Equal(MapEventService.MapEventStatusResult.StatusType.New, tab.Event.StatusData.Status);
			tab.UIClick();
			Shown<UIDailyEventEnter>(machine, "EventDailyEnterPopup").EnterEvent();
			Entered(events, "event_daily_1");
			// One won node finishes the daily event: the qualified window shows a daily reward of
			// 100 and the status becomes Complete.
			events = Play(machine, 1);
			UIRewardEventWindow qualified = Shown<UIRewardEventWindow>(machine, "EventRewardQualified");
			Assert.Equal("100", TestGame.GetField<UnityEngine.UI.Text>(qualified, "m_dailyRewardValue").text);
			Assert.Equal(MapEventService.MapEventStatusResult.StatusType.Complete, service.Selected.StatusData.Status);
			// Dismissing the daily reward leaves the event by itself, so Left is called at once.
			qualified.Dismiss();
			Left(events);

			tab = Tab(events, Definitions.EventDefinition.EventType.Weekly);
			tab.UIClick();
			Shown<UIWeeklyEventEnter>(machine, "EventWeeklyEnterPopup").EnterEvent();
			Entered(events, "event_weekly_1");
			events = Play(machine, 1);
			qualified = Shown<UIRewardEventWindow>(machine, "EventRewardQualified");
			Assert.Equal("Reward: 5 x Dark Shards", qualified.m_rewardName.text);
			// One win leaves the weekly event Active; dismissing keeps the player in the event
			// map, and only closing the overlay leaves it.
			Assert.Equal(MapEventService.MapEventStatusResult.StatusType.Active, service.Selected.StatusData.Status);
			qualified.Dismiss();
			TestGame.RunUntil(() => machine.ActiveState == machine.GetState("Map"));
			Assert.True(player.IsInEventMap);
			events.EventMapOverlayUI.UIClose();
			Left(events);

			// Ending the daily event one second ago and refreshing turns its tab to Collect.
			daily.Ends = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 1;
			events.RefreshEvents();
			TestGame.RunUntil(() => events.TabsContainer.gameObject.activeSelf);
			Assert.Equal(MapEventService.MapEventStatusResult.StatusType.Collect, Tab(events, Definitions.EventDefinition.EventType.Daily).Event.StatusData.Status);
			long soft = player.Wallet.SoftCurrency;
			Tab(events, Definitions.EventDefinition.EventType.Daily).UIClick();
			Shown<UIEventCollectRewardWindow>(machine, "EventRewardCollect").CollectReward();
			TestGame.RunUntil(() => player.Wallet.SoftCurrency == soft + 100 && machine.ActiveState == machine.GetState("Map"));
			// Collecting paid 100 soft currency; a second claim for event 5, sent straight to the
			// server, fails with EventRewardAlreadyClaimed.
			MapEventCollectReward again = Events.CollectReward(5);
			TestGame.Run(again);
			Assert.Equal(MM.Online.Error.EventRewardAlreadyClaimed, again.Status.MMServerError);
		}

		[Fact]
		public void EventOfferOpenedFromItsTabBoughtForItsPriceAndRefusedForAShortWallet()
		{
			long hour = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3600;
			m_server = TestGame.Start((server, user) =>
			{
				server.MapEvents.Add(new StandInServer.MapEvent() { Id = 7, Ends = hour });
				server.MapEvents.Add(StandInServer.MapEvent.Weekly(8, hour));
				// Event 7 is daily and event 8 weekly; the user starts with 30 premium currency.
				user.Wallet["premium"] = 30;
			});
			new GameObject("UpsellManager").AddComponent<UpsellManager>();
			TestGame.Run(MM.Online.Inbox.RefreshFenbeLioMessages());
			UIEvents events = StartEvents(out FlowMachine machine);
			// Lets EventOffer return to Map after a purchase, as the daily offer does below.
			TestGame.AddTrigger(machine.GetState("EventOffer"), TestGame.Asset<Trigger>("Map"), "Map");
			PlayerState player = TestGame.Player;
			long soft = player.Wallet.SoftCurrency;

			Tab(events, Definitions.EventDefinition.EventType.Daily).OfferClick();
			EventOfferPopup popup = Shown<EventOfferPopup>(machine, "EventOffer");
			Assert.Equal("Event Offer", TestGame.GetField<UnityEngine.UI.Text>(popup, "m_title").text);
			Assert.Equal("100\nCoins", TestGame.GetField<UnityEngine.UI.Text>(popup, "m_primaryItemText").text);
			popup.Purchase();
			TestGame.RunUntil(() => machine.ActiveState == machine.GetState("Map"));
			// Buying the daily offer takes premium from 30 to 10 (a price of 20) and adds the 100
			// coins it shows.
			Assert.Equal(10, player.Wallet.PremiumCurrency);
			Assert.Equal(soft + 100, player.Wallet.SoftCurrency);

			Tab(events, Definitions.EventDefinition.EventType.Weekly).OfferClick();
			Shown<EventOfferPopup>(machine, "EventOffer").Purchase();
			// With 10 left the weekly offer sends the flow to Store instead, premium stays 10, and
			// the server logged only the daily purchase_offer call.
			TestGame.RunUntil(() => machine.ActiveState == machine.GetState("Store"));
			Assert.Equal(10, player.Wallet.PremiumCurrency);
			Assert.Single(m_server.Calls, "mm/map_events/purchase_offer");
		}

		[Fact]
		public void RemindersScheduledOnPauseAndCancelledOnResume()
		{
			m_server = TestGame.Start();
			MMNotificationsManager notifications = MMNotificationsManager.Instance;
			StandaloneLocalNotificationsPlatform platform = (StandaloneLocalNotificationsPlatform)LocalNotifications.Instance.Platform;
			// Clearing first leaves only what the pause schedules.
			LocalNotifications.Instance.CancelAllNotifications();

			UnityEngine.Engine.SendApplicationPause(true);
			// Among IDs from 20000 up the pause schedules exactly 20000 and 20001; 20000 is due in
			// three days (within 0.01 day, about 14 minutes) with badge 1.
			Assert.Equal(new[] { 20000, 20001 }, platform.Scheduled.ConvertAll(n => n.ID).FindAll(id => id >= 20000));
			LocalNotification threeDays = platform.Scheduled.Find(n => n.ID == 20000);
			Assert.InRange((threeDays.ScheduledTime - DateTime.Now).TotalDays, 2.99, 3.01);
			Assert.Equal(1, threeDays.BadgeNumber);

			UnityEngine.Engine.SendApplicationPause(false);
			// Resuming cancels every reminder and clears the badge; the test polls rather than
			// checking at once.
			TestGame.RunUntil(() => platform.Scheduled.Count == 0);
			Assert.Equal(0, platform.BadgeNumber);
		}

		/// <summary>
		/// A screen of the map's flow in a scene of its own, the window with blank placeholders for its art (its root its own
		/// object, as the screens are built), over the given state, entered from it by a trigger with a context and left by Back.
		/// </summary>
		private static Func<TWindow> Screen<TWindow, TContext>(FlowMachine machine, State from, string name, SceneStateBehaviour behaviour, string back, Action<TWindow> art = null) where TWindow : Window
		{
			TestGame.SetField(behaviour, "m_sceneName", name);
			// A WindowStateBehaviour gets a plain state, any other behaviour a SubState; either
			// way its parent is from.
			State state = behaviour is WindowStateBehaviour ? TestGame.AddState(machine, name, behaviour) : TestGame.AddState<SubState>(machine, name, behaviour);
			TestGame.SetField(state, "m_parent", from);
			// A TContext of object picks a plain Trigger asset, any other type a
			// TriggerType<TContext>; InboxScreen uses object, its message popup
			// InboxMessageContext.
			TestGame.AddTrigger(from, typeof(TContext) == typeof(object) ? TestGame.Asset<Trigger>(name) : TestGame.Asset<TriggerType<TContext>>(name), name);
			Trigger backTrigger = TestGame.Asset<Trigger>("Back");
			TestGame.AddTrigger(state, backTrigger, back);
			backTrigger.name = "Back";
			TWindow window = null;
			// Each scene load makes a new window named after the screen at depth 3, its m_window
			// its own object; art fills screen fields such as reward prefabs before activation.
			Engine.SceneContent[name] = scene =>
			{
				window = Art(TestGame.Make<TWindow>(name, 3));
				TestGame.SetField(window, "m_name", name);
				TestGame.SetField(window, "m_window", window.gameObject);
				art?.Invoke(window);
				window.gameObject.SetActive(true);
			};
			// Reads the latest window, null until the scene first loads, which is why callers
			// check it for null while polling.
			return () => window;
		}

		/// <summary>
		/// A prefab a screen instantiates, blank placeholders for its art.
		/// </summary>
		private static T Prefab<T>() where T : Component
		{
			T prefab = Art(TestGame.Make<T>());
			prefab.gameObject.SetActive(true);
			return prefab;
		}

		/// <summary>
		/// The buttons' animators and the elemental colourings' (empty) element objects, as the placeholders for art lack them.
		/// </summary>
		private static T Art<T>(T screen) where T : Component
		{
			// Inactive children are included, so buttons and colourings under hidden objects get
			// their placeholders too.
			foreach (UberButton button in screen.GetComponentsInChildren<UberButton>(true))
			{
				button.gameObject.AddComponent<Animator>();
			}
			foreach (ElementalColouring colouring in screen.GetComponentsInChildren<ElementalColouring>(true))
			{
				TestGame.SetField(colouring, "m_elementalGameObjects", new ElementalColouring.GameObjectElementToggle
				{
					Red = new GameObject[0], Blue = new GameObject[0], Green = new GameObject[0], Yellow = new GameObject[0], Purple = new GameObject[0]
				});
			}
			return screen;
		}

		[Fact]
		public void InboxGiftCollectedFromItsMessageOnce()
		{
			// Unix seconds ten minutes ahead: the gift expires in 20 minutes, the news in 10.
			long soon = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 600;
			m_server = TestGame.Start((server, user) =>
			{
				user.Messages.Add(Message("gift", 1, "user", soon + 600, new Dictionary<string, object>() { { "title", "A gift" }, { "reward", "inbox_gift" }, { "soft", 25L } }));
				user.Messages.Add(Message("news", 0, "game", soon, new Dictionary<string, object>() { { "title", "News" } }));
				user.Messages.Add(Message("odd", 7, "user", soon, new Dictionary<string, object>()));
			});
			new GameObject("UpsellManager").AddComponent<UpsellManager>();
			PlayerStateInbox inbox = TestGame.Player.Inbox;
			TestGame.Run(MM.Online.Inbox.RefreshFenbeLioMessages());
			// The type 7 message is dropped by the refresh; news comes before gift, and both are
			// unread.
			Assert.Equal(new[] { "news", "gift" }, inbox.Messages.ConvertAll(m => m.GUID));
			Assert.Equal(2, inbox.GetUnreadMessages());

			TestGame.Make<WindowManager>().gameObject.SetActive(true);
			TestGame.Make<SwipePagingSingleton>().gameObject.SetActive(true);
			FlowMachine machine = TestGame.Asset<FlowMachine>("Flow");
			State map = TestGame.AddState(machine, "Map", null);
			Func<InboxScreen> screen = Screen<InboxScreen, object>(machine, map, "Inbox", TestGame.Asset<WindowStateBehaviour>("Inbox"), "Map",
				w => TestGame.SetField(w, "m_inboxItemPrefab", Prefab<InboxItem>().gameObject));
			Func<InboxMessagePopup> popup = Screen<InboxMessagePopup, InboxMessageContext>(machine, machine.GetState("Inbox"), "InboxMessage", TestGame.Asset<InboxMessageStateBehaviour>("InboxMessage"), "Inbox",
				w => TestGame.SetField(w, "m_rewardPrefab", Prefab<RewardPopulator>().gameObject));
			WindowFlow flow = TestGame.StartFlow(machine, "Map");
			TestGame.RunUntil(() => flow.ActiveState == map);

			TestGame.Make<HamburgerButtons>().OnInboxMenuSelect();
			TestGame.RunUntil(() => screen() != null && screen().GetComponentsInChildren<InboxItem>().Length == 2);
			InboxItem item = Assert.Single(screen().GetComponentsInChildren<InboxItem>(), i => i.Message.GUID == "gift");
			// The gift, type 1, arrives as CustomerSupport with the title from its data.
			Assert.Equal(Inbox.GameMessageType.CustomerSupport, item.Message.MessageType);
			Assert.Equal("A gift", item.Message.Title);

			item.OpenMessage();
			TestGame.RunUntil(() => popup() != null && popup().Showing);
			GameObject collect = TestGame.GetField<UberButton>(popup(), "m_collectButton").gameObject;
			Assert.True(collect.activeSelf);
			long soft = TestGame.Player.Wallet.SoftCurrency;
			popup().OnCollect();
			TestGame.RunUntil(() => item.Message.RewardClaimed);
			Assert.Equal(soft + 25, TestGame.Player.Wallet.SoftCurrency);
			// Collecting adds the data's 25 soft currency and hides the collect button; the opened
			// gift no longer counts, leaving one unread message.
			Assert.False(collect.activeSelf);
			Assert.Equal(1, inbox.GetUnreadMessages());
			popup().OnClose();
			TestGame.RunUntil(() => flow.ActiveState == machine.GetState("Inbox"));

			// A new refresh keeps the gift read and claimed, and a direct second claim fails
			// without changing the wallet.
			TestGame.Run(MM.Online.Inbox.RefreshFenbeLioMessages());
			GameMessage gift = inbox.Messages.Find(m => m.GUID == "gift");
			Assert.True(gift.IsRead);
			Assert.True(gift.RewardClaimed);
			ClaimInboxRewardRequest again = MM.Online.Inbox.ClaimInboxReward("gift");
			TestGame.Run(again);
			Assert.False(again.IsSuccessful);
			Assert.Equal(soft + 25, TestGame.Player.Wallet.SoftCurrency);
		}
	}
}
