using System;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;
using StandIn.Server;
using Xunit;

namespace Game.Tests
{
	public class OnlineTests : IDisposable
	{
		private readonly StandInServer m_server = TestGame.StartServer(false);
		private readonly RequestManager m_requests;

		public OnlineTests()
		{
			m_requests = new RequestManager(m_server.Url, null);
		}

		public void Dispose()
		{
			m_server.Stop();
		}

		private void RunUntil(Func<bool> done)
		{
			TestGame.Pump(done, m_requests.UpdateRequests);
		}

		private UserService StartUserService()
		{
			UserService users = new UserService();
			users.Start(m_requests, null);
			return users;
		}

		[Fact]
		public void GuidLoginMakesTheUserThenFindsIt()
		{
			UserService users = StartUserService();
			var first = users.Login(null, AuthType.Guid, null);
			RunUntil(() => first.IsComplete);

			Assert.True(first.IsSuccessful);
			User user = users.CurrentUser;
			Assert.True(user.IsAuthenticated);
			Assert.NotNull(m_server.FindUser(user.FenbeLioID));

			var again = StartUserService().Login(new User(AuthType.Guid, user.PrimaryAuthService.ID, user.PrimaryAuthService.Token), AuthType.Guid, null);
			RunUntil(() => again.IsComplete);
			Assert.Equal(user.FenbeLioID, again.Data.User.FenbeLioID);
			Assert.Single(m_server.Users);
		}

		[Fact]
		public void WrongTokenFailsWithLoginFailed()
		{
			UserService users = StartUserService();
			var first = users.Login(null, AuthType.Guid, null);
			RunUntil(() => first.IsComplete);

			var wrong = StartUserService().Login(new User(AuthType.Guid, users.CurrentUser.PrimaryAuthService.ID, "not-the-token"), AuthType.Guid, null);
			RunUntil(() => wrong.IsComplete);

			Assert.False(wrong.IsSuccessful);
			Assert.Equal(Error.LoginFailed, wrong.Request.Status.FenbeLioError);
			Assert.Equal(401, wrong.Request.Status.HttpStatusCode);
		}

		[Fact]
		public void FailedRequestCarriesTheServersStatus()
		{
			m_server.FailNext("messaging/v1/inbox", 1);
			Request request = new Request("messaging/v1/inbox", null);
			m_requests.SendRequest(request);
			RunUntil(() => request.IsComplete);

			Assert.False(request.IsSuccessful);
			Assert.Equal(503, request.Status.HttpStatusCode);
			Assert.Equal(Error.ServiceUnavailable, request.Status.FenbeLioError);
		}

		[Fact]
		public void RemoteConfigRetriesUntilItLoads()
		{
			m_server.FailNext("config/v1/get", 2);
			RemoteConfigService config = new RemoteConfigService();
			config.Start(m_requests, null);
			RunUntil(() => config.ConfigLoadedFromServer);

			Assert.Equal(3, m_server.Calls.FindAll(c => c == "config/v1/get").Count);
			Assert.Equal("fallback", config.GetResource("ClientConfig").GetResourceValue("missing", "fallback"));
		}

		[Fact]
		public void InboxRefreshReadsTheUsersMessages()
		{
			UserService users = StartUserService();
			var login = users.Login(null, AuthType.Guid, null);
			RunUntil(() => login.IsComplete);
			m_server.FindUser(users.CurrentUser.FenbeLioID).Messages.Add(new System.Collections.Generic.Dictionary<string, object>() { { "guid", "m1" }, { "type", 1 }, { "recipient", "user" } });

			MessagingService messaging = new MessagingService();
			messaging.Start(m_requests, new Services(users));
			var refresh = messaging.RefreshMessages(null);
			RunUntil(() => refresh.IsComplete);

			Assert.True(refresh.IsSuccessful);
			Assert.Equal("m1", Assert.Single(messaging.AllMessages).GUID);
		}

		private class Services : IOnlineServiceManager
		{
			private readonly UserService m_users;

			public Services(UserService users)
			{
				m_users = users;
			}

			public T GetService<T>() where T : OnlineService
			{
				return m_users as T;
			}

			public void AddService<T>(T service) where T : OnlineService
			{
			}
		}
	}
}
