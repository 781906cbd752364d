using System;
using System.Collections.Generic;
using MelriLor.Notifications;
using MelriLor.Notifications.Platform;
using MM.Online;
using StandIn.Server;
using Xunit;

namespace Game.Tests
{
	[Collection("Engine")]
	public class EventTests : IDisposable
	{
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
			m_server.SetPayout(player.Id, 300);
			var summary = MM.Online.Models.AllianceLabWeeklyPayout.CreateFromDataTree(player.Call("/mm/alliance/claim_payout_rewards", "event_ids", new List<int>()).ResponseData);
			Assert.Equal(300, summary.TotalPayout);
			Assert.Equal(1300L, m_server.FindUser(player.Id).Wallet["soft"]);
			player.Call("/mm/alliance/claim_payout_rewards", "event_ids", new List<int>());
			Assert.Equal(1300L, m_server.FindUser(player.Id).Wallet["soft"]);
		}

		[Fact]
		public void RemindersReplaceTheirIdAndAllAreCancelledTogether()
		{
			StandaloneLocalNotificationsPlatform platform = new StandaloneLocalNotificationsPlatform();
			LocalNotifications notifications = new LocalNotifications(platform);
			notifications.ScheduleNotification(new LocalNotification.Builder().SetID(10000).SetTitle("first").SetScheduledTime(DateTime.Now.AddMinutes(3)).SetBadgeNumber(1).Build());
			notifications.ScheduleNotification(new LocalNotification.Builder().SetID(10000).SetTitle("again").Build());
			notifications.ScheduleNotification(new LocalNotification.Builder().SetID(20000).SetTitle("retention").Build());

			Assert.Equal(new[] { "again", "retention" }, platform.Scheduled.ConvertAll(n => n.Title));
			notifications.CancelNotification(20000);
			Assert.Equal("again", Assert.Single(platform.Scheduled).Title);
			notifications.CancelAllNotifications();
			Assert.Empty(platform.Scheduled);
			Assert.Equal(0, platform.BadgeNumber);
		}
	}

	/// <summary>
	/// The inbox, events and reminders through the game's requests, logged in through the real boot path.
	/// </summary>
	[Collection("Engine")]
	public class InboxGameTests : IDisposable
	{
		private StandInServer m_server;

		public void Dispose()
		{
			m_server.Stop();
		}

		private static Dictionary<string, object> Message(string guid, int type, string recipient, long expires, Dictionary<string, object> data)
		{
			return new Dictionary<string, object>() { { "guid", guid }, { "type", type }, { "recipient", recipient }, { "expires", expires }, { "data", data } };
		}

		[Fact]
		public void DailyEventEnteredPlayedLeftAndItsRewardCollected()
		{
			StandInServer.MapEvent daily = new StandInServer.MapEvent() { Id = 5, Nodes = 2, Ends = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3600, Rewards = { { 2, "daily_1_reward" } } };
			m_server = TestGame.Start((server, user) => server.MapEvents.Add(daily));
			Definitions.MonstersDatabase.Instance.Rewards.Add(new Definitions.RewardDefinition() { RewardIdentifier = "daily_1_reward", SoftCurrency = 100 });
			new UnityEngine.GameObject("UpsellManager").AddComponent<UpsellManager>();
			EventsService service = EventsService.Instance;
			PlayerState player = TestGame.Player;
			TestGame.Run(MM.Online.Inbox.RefreshFenbeLioMessages());
			TestGame.Run(service.Load());
			MapEvent mapEvent = Assert.Single(service.CurrentEvents);
			Assert.Equal(5, mapEvent.EventID);
			Assert.Equal(Definitions.EventDefinition.EventType.Daily, mapEvent.Definition.Type);
			Assert.Equal(MapEventService.MapEventStatusResult.StatusType.New, mapEvent.StatusData.Status);
			Assert.Same(mapEvent, service.GetCurrentEvent());

			MapEvent entered = null;
			service.EventEntered += e => entered = e;
			TestGame.Run(service.OpenEvent(mapEvent, null));
			service.EnterCurrentEvent();
			TestGame.RunUntil(() => entered != null);
			Assert.True(player.IsInEventMap);
			Assert.Equal("event_daily_1", player.EventMap.City.Definition.Identifier);
			List<MapNode> nodes = player.EventMap.City.Nodes;
			Assert.True(nodes[0].Unlocked);
			Assert.False(nodes[1].Unlocked);

			player.EventMap.NodeStarted(nodes[0]);
			TestGame.RunUntil(() => nodes[0].Started);
			player.EventMap.NodeFinished(nodes[0]);
			TestGame.RunUntil(() => nodes[0].Finished);
			Assert.True(nodes[1].Unlocked);
			player.EventMap.NodeStarted(nodes[1]);
			player.EventMap.NodeFinished(nodes[1]);
			TestGame.RunUntil(() => nodes[1].Finished);

			bool completed = false;
			service.QualifiedForReward += (battles, reward, exit) => completed = battles == 2 && reward.RewardIdentifier == "daily_1_reward" && exit;
			service.UpdateEventStatus();
			TestGame.RunUntil(() => completed);
			Assert.Equal(MapEventService.MapEventStatusResult.StatusType.Complete, mapEvent.StatusData.Status);

			MapEvent exited = null;
			service.EventExited += e => exited = e;
			service.ExitCurrentEvent();
			TestGame.RunUntil(() => exited == mapEvent);
			Assert.Null(service.Selected);
			Assert.False(player.IsInEventMap);

			daily.Ends = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 1;
			TestGame.Run(service.Load());
			mapEvent = Assert.Single(service.CurrentEvents);
			Assert.Equal(MapEventService.MapEventStatusResult.StatusType.Collect, mapEvent.StatusData.Status);
			Assert.Equal("daily_1_reward", mapEvent.GetBestQualifiedReward().RewardIdentifier);
			long soft = player.Wallet.SoftCurrency;
			MapEventCollectReward collect = Events.CollectReward(5);
			TestGame.Run(collect);
			Assert.True(collect.IsSuccessful);
			Assert.Equal(soft + 100, player.Wallet.SoftCurrency);

			TestGame.Run(service.Load());
			Assert.Empty(service.CurrentEvents);
			collect = Events.CollectReward(5);
			TestGame.Run(collect);
			Assert.Equal(MM.Online.Error.EventRewardAlreadyClaimed, collect.Status.MMServerError);
		}

		[Fact]
		public void EventOfferBoughtOnceForGameCurrency()
		{
			m_server = TestGame.Start((server, user) => server.MapEvents.Add(new StandInServer.MapEvent() { Id = 7, Ends = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3600 }));
			PlayerState player = TestGame.Player;
			long premium = player.Wallet.PremiumCurrency;
			long soft = player.Wallet.SoftCurrency;
			MapEventPurchaseOffer offer = Events.PurchaseOffer(7);
			TestGame.Run(offer);
			Assert.True(offer.IsSuccessful);
			Assert.Equal(premium - 20, player.Wallet.PremiumCurrency);
			Assert.Equal(soft + 100, player.Wallet.SoftCurrency);

			offer = Events.PurchaseOffer(7);
			TestGame.Run(offer);
			Assert.False(offer.IsSuccessful);
			Assert.Equal(premium - 20, player.Wallet.PremiumCurrency);
		}

		[Fact]
		public void RemindersScheduledOnPauseAndCancelledOnResume()
		{
			m_server = TestGame.Start();
			MMNotificationsManager notifications = MMNotificationsManager.Instance;
			StandaloneLocalNotificationsPlatform platform = (StandaloneLocalNotificationsPlatform)LocalNotifications.Instance.Platform;
			LocalNotifications.Instance.CancelAllNotifications();

			UnityEngine.Engine.SendApplicationPause(true);
			Assert.Equal(new[] { 20000, 20001 }, platform.Scheduled.ConvertAll(n => n.ID).FindAll(id => id >= 20000));
			LocalNotification threeDays = platform.Scheduled.Find(n => n.ID == 20000);
			Assert.InRange((threeDays.ScheduledTime - DateTime.Now).TotalDays, 2.99, 3.01);
			Assert.Equal(1, threeDays.BadgeNumber);

			UnityEngine.Engine.SendApplicationPause(false);
			TestGame.RunUntil(() => platform.Scheduled.Count == 0);
			Assert.Equal(0, platform.BadgeNumber);
		}

		[Fact]
		public void MessagesFetchedOneReadAndItsRewardClaimed()
		{
			long soon = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 600;
			m_server = TestGame.Start((server, user) =>
			{
				user.Messages.Add(Message("gift", 1, "user", soon + 600, new Dictionary<string, object>() { { "title", "A gift" }, { "reward", "inbox_gift" }, { "soft", 25L } }));
				user.Messages.Add(Message("news", 0, "game", soon, new Dictionary<string, object>() { { "title", "News" } }));
				user.Messages.Add(Message("odd", 7, "user", soon, new Dictionary<string, object>()));
			});
			Definitions.MonstersDatabase.Instance.Rewards.Add(new Definitions.RewardDefinition() { RewardIdentifier = "inbox_gift", SoftCurrency = 25 });
			new UnityEngine.GameObject("UpsellManager").AddComponent<UpsellManager>();
			PlayerStateInbox inbox = TestGame.Player.Inbox;

			TestGame.Run(MM.Online.Inbox.RefreshFenbeLioMessages());
			Assert.Equal(new[] { "news", "gift" }, inbox.Messages.ConvertAll(m => m.GUID));
			Assert.Equal(2, inbox.GetUnreadMessages());
			GameMessage gift = inbox.Messages[1];
			Assert.Equal(Inbox.GameMessageType.CustomerSupport, gift.MessageType);
			Assert.Equal("A gift", gift.Title);
			Assert.False(gift.RewardClaimed);

			gift.FlagMessageAsRead();
			Assert.Equal(1, inbox.GetUnreadMessages());
			long soft = TestGame.Player.Wallet.SoftCurrency;
			ClaimInboxRewardRequest claim = MM.Online.Inbox.ClaimInboxReward("gift");
			TestGame.Run(claim);
			Assert.True(claim.IsSuccessful);
			Assert.Equal(soft + 25, TestGame.Player.Wallet.SoftCurrency);

			TestGame.Run(MM.Online.Inbox.RefreshFenbeLioMessages());
			gift = inbox.Messages.Find(m => m.GUID == "gift");
			Assert.True(gift.IsRead);
			Assert.True(gift.RewardClaimed);
			Assert.Equal(1, inbox.GetUnreadMessages());
			ClaimInboxRewardRequest again = MM.Online.Inbox.ClaimInboxReward("gift");
			TestGame.Run(again);
			Assert.False(again.IsSuccessful);
		}
	}
}
