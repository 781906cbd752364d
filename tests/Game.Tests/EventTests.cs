using System;
using System.Collections.Generic;
using MelriLor.Notifications;
using MelriLor.Notifications.Platform;
using MM.Online;
using StandIn.Server;
using Xunit;

namespace Game.Tests
{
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
		public void InboxRewardIsClaimedOnce()
		{
			GamePlayer player = new GamePlayer(m_server);
			m_server.FindUser(player.Id).Messages.Add(new Dictionary<string, object>() { { "guid", "g1" }, { "data", new Dictionary<string, object>() { { "soft", 25L } } } });

			Assert.False((bool)player.Call("/mm/messaging/user_inbox_reward_state", "guids", new List<string>() { "g1" }).ResponseData["g1"]);
			Assert.True(player.Call("/mm/messaging/claim_user_inbox_reward", "guid", "g1").IsSuccessful);
			Assert.Equal(1025L, m_server.FindUser(player.Id).Wallet["soft"]);
			Assert.True((bool)player.Call("/mm/messaging/user_inbox_reward_state", "guids", new List<string>() { "g1" }).ResponseData["g1"]);
			Assert.Equal(MM.Online.Error.EventRewardAlreadyClaimed, player.Call("/mm/messaging/claim_user_inbox_reward", "guid", "g1").Status.MMServerError);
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
}
