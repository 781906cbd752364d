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

		private string Status(GamePlayer player, long eventId)
		{
			var status = (IDictionary<string, object>)player.Call("/mm/map_events/status", "event_ids", new List<long>() { eventId }).ResponseData[eventId.ToString()];
			return (string)status["st"];
		}

		[Fact]
		public void EventEnteredPlayedCollectedAndLeft()
		{
			m_server.MapEvents.Add(new StandInServer.MapEvent() { Id = 5, Nodes = 2, Ends = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3600 });
			GamePlayer player = new GamePlayer(m_server);
			Assert.Equal("n", Status(player, 5));

			Assert.Equal(MM.Online.Error.InvalidBattleState, player.Call("/mm/map_events/node_start", "event_id", 5, "node_id", 0).Status.MMServerError);
			Request entered = player.Call("/mm/map_events/enter_map", "event_id", 5);
			Assert.Equal(1L, ((IDictionary<string, object>)entered.ResponseData["event_map"])["progression"]);
			Assert.Equal(MM.Online.Error.InvalidBattleState, player.Call("/mm/map_events/node_start", "event_id", 5, "node_id", 1).Status.MMServerError);

			for (int node = 0; node < 2; node++)
			{
				Assert.True(player.Call("/mm/map_events/node_start", "event_id", 5, "node_id", node).IsSuccessful);
				Request finished = player.Call("/mm/map_events/node_end", "event_id", 5, "node_id", node);
				Assert.Equal((long)(0x08 | 0x10 | 0x03), ((IDictionary<string, object>)finished.ResponseData["node"])["n"]);
			}
			Assert.Equal("r", Status(player, 5));

			Assert.True(player.Call("/mm/map_events/collect", "event_id", 5).IsSuccessful);
			Assert.Equal(1100L, m_server.FindUser(player.Id).Wallet["soft"]);
			Assert.Equal(MM.Online.Error.EventRewardAlreadyClaimed, player.Call("/mm/map_events/collect", "event_id", 5).Status.MMServerError);
			Assert.Equal("c", Status(player, 5));
			Assert.True(player.Call("/mm/map_events/exit_map", "event_id", 5).IsSuccessful);
		}

		[Fact]
		public void ExpiredEventIsLockedAndRefused()
		{
			m_server.MapEvents.Add(new StandInServer.MapEvent() { Id = 6, Ends = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 1 });
			GamePlayer player = new GamePlayer(m_server);
			Assert.Equal("l", Status(player, 6));
			Assert.Equal(MM.Online.Error.EventRewardExpiredOrInvalid, player.Call("/mm/map_events/enter_map", "event_id", 6).Status.MMServerError);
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
