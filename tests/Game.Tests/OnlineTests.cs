using System;
using System.Diagnostics;
using MelriLor.Core;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;
using MM.Online;
using StandIn.Server;
using UnityEngine;
using Xunit;
using Error = MelriLor.FenbeLio.Error;
using Request = MelriLor.FenbeLio.Request;

namespace Game.Tests
{
	/// <summary>
	/// Each test gets a fresh server and request manager from the constructor, and Dispose stops
	/// the server, so no user or queued failure carries over between tests.
	/// </summary>
	public class OnlineTests : IDisposable
	{
		private readonly StandInServer m_server = new StandInServer();
		private readonly RequestManager m_requests;

		public OnlineTests()
		{
			m_server.Start(0);
			m_requests = new RequestManager(m_server.Url, null);
		}

		public void Dispose()
		{
			m_server.Stop();
		}

		/// <summary>
		/// Requests only advance when UpdateRequests is called, so each test waits through this
		/// loop rather than blocking on the request.
		/// </summary>
		private void RunUntil(Func<bool> done)
		{
			Stopwatch clock = Stopwatch.StartNew();
			while (!done())
			{
				// Fails the test after 10 seconds, so a reply that never comes ends the run
				// instead of hanging it.
				Assert.True(clock.Elapsed.TotalSeconds < 10, "no reply from the stand-in server");
				m_requests.UpdateRequests();
				System.Threading.Thread.Sleep(5);
			}
		}

		private UserService StartUserService()
		{
			// A new service per call gives a client with no current user, which is how the tests
			// stand for a second device or a fresh start.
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

			// Logs in on a second service with the first user's id and token; the same FenbeLioID
			// and a single server user show that the login found the existing account rather than
			// making another.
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

			// Same id as the real account but a different token, so the server knows the user and
			// still turns the login down.
			var wrong = StartUserService().Login(new User(AuthType.Guid, users.CurrentUser.PrimaryAuthService.ID, "not-the-token"), AuthType.Guid, null);
			RunUntil(() => wrong.IsComplete);

			Assert.False(wrong.IsSuccessful);
			Assert.Equal(Error.LoginFailed, wrong.Request.Status.FenbeLioError);
			Assert.Equal(401, wrong.Request.Status.HttpStatusCode);
		}

		[Fact]
		public void FailedRequestCarriesTheServersStatus()
		{
			// Only the next call on this path fails, so the single request below receives the 503.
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
			// Two failures followed by one success: the assertion below expects three calls, so
			// the service retries on its own without the test sending anything again.
			m_server.FailNext("config/v1/get", 2);
			RemoteConfigService config = new RemoteConfigService();
			config.Start(m_requests, null);
			RunUntil(() => config.ConfigLoadedFromServer);

			Assert.Equal(3, m_server.Calls.FindAll(c => c == "config/v1/get").Count);
			// The requested key is absent from the loaded resource, so the lookup falls back to
			// the given default.
			Assert.Equal("fallback", config.GetResource("ClientConfig").GetResourceValue("missing", "fallback"));
		}

		[Fact]
		public void InboxRefreshReadsTheUsersMessages()
		{
			UserService users = StartUserService();
			var login = users.Login(null, AuthType.Guid, null);
			RunUntil(() => login.IsComplete);
			// The message is placed on the server after login, so it can only reach the client
			// through the refresh below.
			m_server.FindUser(users.CurrentUser.FenbeLioID).Messages.Add(new System.Collections.Generic.Dictionary<string, object>() { { "guid", "m1" }, { "type", 1 }, { "recipient", "user" } });

			MessagingService messaging = new MessagingService();
			// MessagingService reads the current user through the service manager it is given;
			// this wrapper supplies the logged-in UserService.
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
				// Returns the user service for UserService and null for any other service type.
				return m_users as T;
			}

			/// <summary>
			/// Intentionally empty: the messaging test registers nothing here.
			/// </summary>
			public void AddService<T>(T service) where T : OnlineService
			{
			}
		}
	}

	/// <summary>
	/// Engine tests share the engine's statics: they run on their own.
	/// </summary>
	[CollectionDefinition("Engine", DisableParallelization = true)]
	public class EngineCollection
	{
	}

	/// <summary>
	/// The game's own path: the Online object's OnlineServiceManager, its MMRequestManager and the stand-in.
	/// </summary>
	[Collection("Engine")]
	public class OnlineServiceManagerTests : IDisposable
	{
		private StandInServer m_server;
		private OnlineServiceManager m_manager;

		public OnlineServiceManagerTests()
		{
			// The engine's statics are reset before and after each test, which is why the class
			// runs in the Engine collection.
			Engine.Reset();
			m_server = TestGame.StartServer();
			// Clears any user stored by an earlier run, so the login below starts from a new guest
			// account.
			OnlineServiceManager.DeleteStoredUser();
			TestGame.StartPlatform();
			m_manager = TestGame.StartOnline(m_server);
		}

		public void Dispose()
		{
			Engine.Reset();
			m_server.Stop();
		}

		/// <summary>
		/// Runs a coroutine on the manager and steps the engine until the condition holds or 10
		/// seconds pass; the second check repeats the condition and lists the server's calls and
		/// the engine's exceptions to show where it stopped.
		/// </summary>
		private void Run(System.Collections.IEnumerator job, Func<bool> done)
		{
			m_manager.StartCoroutine(job);
			Stopwatch clock = Stopwatch.StartNew();
			Assert.True(Engine.RunUntil(() => done() || clock.Elapsed.TotalSeconds > 10), "no reply from the stand-in server");
			Assert.True(done(), "no reply from the stand-in server: " + string.Join(", ", m_server.Calls) + " / " + string.Join(" | ", Engine.Exceptions));
		}

		private LoginMMServer LogIn()
		{
			LoginMMServer login = MonsterMasterUser.Login();
			Run(login, () => login.IsComplete);
			return login;
		}

		[Fact]
		public void LoginReachesThePlayerState()
		{
			// The constructor's server is replaced by a full game start, and the manager is reread
			// because that start creates the instance in use.
			m_server.Stop();
			m_server = TestGame.Start();
			m_manager = OnlineServiceManager.Instance;

			PlayerService players = m_manager.GetService<PlayerService>();
			Assert.True(players.IsloggedIn);
			StandInServer.User user = m_server.FindUser(players.CurrentUser.FenbeLioID);
			Assert.True(user.LoggedInToGame);
			Assert.Equal(m_server.Url, m_manager.MMRequestManager.ServerURL);

			PlayerState state = Singleton<PlayerState>.Instance;
			Assert.Equal(user.Id, state.Identifier);
			Assert.Equal(user.Wallet["soft"], state.Wallet.SoftCurrency);
			Assert.Equal(user.Wallet["premium"], state.Wallet.PremiumCurrency);
			Assert.Equal(user.Level, state.Levelling.MasterLevel);
			Assert.Contains("mm/user/login", m_server.Calls);
		}

		[Fact]
		public void FailedLoginKeepsTheServersStatus()
		{
			Assert.True(Engine.RunUntil(() => m_manager.Ready, 2000));
			// The manager is ready before the failure is queued, so only the login below is hit by
			// it.
			m_server.FailNext("mm/user/login", 1);

			LoginMMServer login = LogIn();

			Assert.False(login.IsSuccessful);
			Assert.Null(login.Player);
			Assert.Equal(503, login.Status.HttpStatusCode);
			Assert.Equal(MM.Online.Error.UnknownError, login.Status.MMServerError);
			Assert.False(m_manager.GetService<PlayerService>().IsloggedIn);
		}

		[Fact]
		public void AutoRetryRequestRetriesUntilTheCallSucceeds()
		{
			Assert.True(Engine.RunUntil(() => m_manager.Ready, 2000));
			// Two failed time calls and then a success: three attempts and three calls to mm/time
			// are expected.
			m_server.FailNext("mm/time", 2);

			AutoRetryRequestHandler<ServerResponse> retry = AutoRetryRequest.Create(() => Services.TimeService.Synchronise(true));
			bool done = false;
			// Finish sets the flag only after the retry coroutine has run to its end, so Run waits
			// for every attempt.
			Run(Finish(retry.Execute(false, false, null, true), () => done = true), () => done);

			Assert.Equal(3, retry.Attempts);
			Assert.True(retry.Request.IsSuccessful);
			Assert.Equal(3, m_server.Calls.FindAll(c => c == "mm/time").Count);
			Assert.True(Services.TimeService.SynchroniseSuccessfull);
		}

		[Fact]
		public void AutoRetryRequestStopsAtAnErrorItDoesNotHandle()
		{
			Assert.True(Engine.RunUntil(() => m_manager.Ready, 2000));
			m_server.FailNext("mm/time", 2);

			AutoRetryRequestHandler<ServerResponse> retry = AutoRetryRequest.Create(() => Services.TimeService.Synchronise(true));
			bool done = false;
			// The last argument lists only TimeOut; the 503 arrives as UnknownError, which that
			// list does not name, so the first failure ends the run after a single attempt.
			Run(Finish(retry.Execute(false, false, null, true, null, new[] { MM.Online.Error.TimeOut }), () => done = true), () => done);

			Assert.Equal(1, retry.Attempts);
			Assert.False(retry.Request.IsSuccessful);
			Assert.Equal(MM.Online.Error.UnknownError, retry.Request.Request.Status.MMServerError);
		}

		/// <summary>
		/// Where the backend login completes, the A/B test director is given the user's id, which sets its group number.
		/// </summary>
		[Fact]
		public void TheBackendLoginHandsTheUsersIdToTheTestDirector()
		{
			m_server.Stop();
			m_server = TestGame.StartHost();
			m_manager = OnlineServiceManager.Instance;
			TestDirector director = TestGame.Make<TestDirector>();
			director.gameObject.SetActive(true);
			BootLoader first = SceneSingleton<BootLoader>.Instance;

			// Resetting the window flow unloads Boot and loads it again; the old BootLoader
			// compares false once destroyed, so the wait holds until a new one has loaded.
			WindowFlow.Instance.Reset();
			TestGame.RunUntil(() => !first && SceneSingleton<BootLoader>.Exists && SceneSingleton<BootLoader>.Instance.IsLoaded);

			long id = m_manager.GetService<PlayerService>().CurrentUser.FenbeLioID;
			Assert.Equal(id, director.FenbelioID);
			// The id must be a multiple of the director's prime, and the prime must not be 1,
			// which every id would divide by.
			Assert.Equal(0, id % director.MyPrimeNumber);
			Assert.NotEqual(1, director.MyPrimeNumber);
		}

		/// <summary>
		/// Nests the job so its completion can be observed: the callback runs only after the inner
		/// enumerator has finished.
		/// </summary>
		private static System.Collections.IEnumerator Finish(System.Collections.IEnumerator job, Action done)
		{
			yield return job;
			done();
		}
	}
}
