using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;
using MM.Online;
using MM.Online.Models;
using StandIn.Server;
using Request = MM.Online.Request;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// A player of the stand-in server, logged in to the backend and the game server, calling /mm paths through
	/// the game's request manager.
	/// </summary>
	public class GamePlayer
	{
		private readonly MMRequestManager m_requests;
		public readonly UserService Users = new UserService();

		public GamePlayer(StandInServer server)
		{
			RequestManager backend = new RequestManager(server.Url, null);
			Users.Start(backend, null);
			var login = Users.Login(null, AuthType.Guid, null);
			Wait(() => login.IsComplete, backend.UpdateRequests);

			MMConnectionConfig config = UnityEngine.ScriptableObject.CreateInstance<MMConnectionConfig>();
			config.ServerURL = server.Url;
			m_requests = new MMRequestManager(config, new HMACSHA1(new byte[] { 1 }), new HMACSHA1(new byte[] { 2 }), null);
			Assert.True(Call("/mm/user/login").IsSuccessful);
		}

		public long Id { get { return Users.CurrentUser.FenbeLioID; } }

		public MMRequestManager Requests { get { return m_requests; } }

		public Request Call(string path, params object[] args)
		{
			Request request = new Request(path, Users.CurrentUser, Request.Type.POST);
			for (int i = 0; i < args.Length; i += 2)
			{
				request.SetArgument((string)args[i], args[i + 1]);
			}
			m_requests.Post(request);
			Wait(() => request.IsComplete, m_requests.UpdateRequests);
			return request;
		}

		public static void Wait(Func<bool> done, Action update)
		{
			Stopwatch clock = Stopwatch.StartNew();
			while (!done())
			{
				Assert.True(clock.Elapsed.TotalSeconds < 10, "no reply from the stand-in server");
				update();
				System.Threading.Thread.Sleep(5);
			}
		}
	}

	public class AllianceTests : IDisposable
	{
		private readonly StandInServer m_server = new StandInServer();

		public AllianceTests()
		{
			m_server.Start(0);
		}

		public void Dispose()
		{
			m_server.Stop();
		}

		private static IDictionary<string, object> Tree(Request request, string key)
		{
			Assert.True(request.IsSuccessful, request.Status != null ? request.Status.Description : null);
			return (IDictionary<string, object>)request.ResponseData[key];
		}

		private static List<IDictionary<string, object>> Members(Request request)
		{
			return ((List<object>)Tree(request, "alliance_members")["list"]).ConvertAll(m => (IDictionary<string, object>)m);
		}

		private GamePlayer Leader(string name = "Wolves")
		{
			GamePlayer leader = new GamePlayer(m_server);
			Assert.True(leader.Call("/mm/alliance", "name", name, "ft", 1, "description", "hi", "invite", true, "free", true).IsSuccessful);
			return leader;
		}

		[Fact]
		public void CreateMakesTheCreatorLeaderAndTheNameIsTaken()
		{
			GamePlayer leader = Leader();
			ServerAlliance alliance = ServerAlliance.CreateFromDataTree(Tree(leader.Call("/mm/alliance"), "alliance"));
			Assert.Equal("Wolves", alliance.Name);
			Assert.Equal(FactionType.Blue, alliance.FactionType);
			Assert.Equal(1, alliance.MemberCount);
			Assert.Equal("Leader", Tree(leader.Call("/mm/alliance"), "alliance_role")["name"]);

			Request again = new GamePlayer(m_server).Call("/mm/alliance", "name", "wolves", "ft", 0, "description", "", "invite", true, "free", true);
			Assert.Equal(MM.Online.Error.AllianceNameInUse, again.Status.MMServerError);
		}

		[Fact]
		public void JoinSearchAndLeave()
		{
			GamePlayer leader = Leader();
			GamePlayer player = new GamePlayer(m_server);
			Assert.Equal(MM.Online.Error.UserNotInAlliance, player.Call("/mm/alliance/members").Status.MMServerError);

			List<object> found = (List<object>)player.Call("/mm/alliance/search", "keyword", "wol").ResponseData["r"];
			ServerAlliance result = ServerAlliance.CreateFromDataTree((IDictionary<string, object>)Assert.Single(found));
			Assert.Equal(2, Members(player.Call("/mm/alliance/join", "alliance_id", result.Id)).Count);

			Assert.True(player.Call("/mm/alliance/leave").IsSuccessful);
			Assert.Null(player.Call("/mm/alliance").ResponseData["alliance"]);
			Assert.Single(Members(leader.Call("/mm/alliance/members")));

			Assert.True(player.Call("/mm/alliance/join/random").IsSuccessful);
			Assert.Equal(MM.Online.Error.UserAlreadyInAlliance, player.Call("/mm/alliance/join/random").Status.MMServerError);
		}

		[Fact]
		public void RandomJoinWithNoAllianceOffersNone()
		{
			Assert.Equal(MM.Online.Error.AllianceNoneFound, new GamePlayer(m_server).Call("/mm/alliance/join/random").Status.MMServerError);
		}

		[Fact]
		public void LeaderPromotesAndKicksButMembersCannot()
		{
			GamePlayer leader = Leader();
			GamePlayer player = new GamePlayer(m_server);
			GamePlayer other = new GamePlayer(m_server);
			player.Call("/mm/alliance/join/random");
			other.Call("/mm/alliance/join/random");

			Assert.Equal(MM.Online.Error.AlliancePermissionFail, player.Call("/mm/alliance/user/kick", "user_id", other.Id).Status.MMServerError);

			List<IDictionary<string, object>> members = Members(leader.Call("/mm/alliance/user/promote", "user_id", player.Id));
			Assert.Equal("Officer", members.Find(m => (long)m["user_id"] == player.Id)["name"]);
			Assert.Equal("SecondInCommand", Members(leader.Call("/mm/alliance/user/promote", "user_id", player.Id)).Find(m => (long)m["user_id"] == player.Id)["name"]);

			Assert.Equal(2, Members(player.Call("/mm/alliance/user/kick", "user_id", other.Id)).Count);
			Assert.Null(other.Call("/mm/alliance").ResponseData["alliance"]);
			Assert.Equal(MM.Online.Error.AlliancePermissionFail, player.Call("/mm/alliance/user/demote", "user_id", leader.Id).Status.MMServerError);
		}

		[Fact]
		public void BuyingXPRaisesTheAllianceAndTheFreeContributionWaitsADay()
		{
			GamePlayer leader = Leader();
			AllianceLevelingState costs = AllianceLevelingState.CreateFromDataTree(Tree(leader.Call("/mm/alliance/xp_costs"), "alliance_leveling"));
			Assert.Equal(1000, costs.Costs.SoftCurrencyCost);

			Request bought = leader.Call("/mm/alliance/buy_xp", "currency", "sf", "expected_cost", costs.Costs.SoftCurrencyCost.Value);
			Assert.Equal(100, ServerAlliance.CreateFromDataTree(Tree(bought, "alliance")).Exp);
			Assert.Equal(0L, Tree(bought, "wallet")["soft"]);
			Assert.True(AllianceLevelingState.CreateFromDataTree(Tree(bought, "alliance_leveling")).Costs.ResetDateTime > DateTime.UtcNow.AddHours(23));

			Assert.Equal(MM.Online.Error.AllianceLevelingPurchaseUnavailable, leader.Call("/mm/alliance/buy_xp", "currency", "sf", "expected_cost", 1000).Status.MMServerError);
			Assert.Equal(MM.Online.Error.AllianceLevelingPurchaseMismatch, leader.Call("/mm/alliance/buy_xp", "currency", "pc", "expected_cost", 1).Status.MMServerError);

			AllianceXPLeaderboard board = AllianceXPLeaderboard.ConstructFromDataTree(Tree(leader.Call("/mm/alliance/xp_contributions"), "alliance_xp_contributions"));
			Assert.Equal(100, Assert.Single(board.Contributions).Exp);
		}

		[Fact]
		public void DefenceCrewIsKeptPerMember()
		{
			GamePlayer leader = Leader();
			m_server.FindUser(leader.Id).Monsters.Add(new Dictionary<string, object>() { { "id", 7L }, { "t", "m1" } });
			IDictionary<string, object> crews = Tree(leader.Call("/mm/alliance/defense/edit", "monsters", new List<long>() { 7, 8 }), "alliance_defense");
			Assert.Single((List<object>)crews[leader.Id.ToString()]);
		}

		[Fact]
		public void LeaderboardRanksAlliancesByExperience()
		{
			GamePlayer first = Leader("A");
			GamePlayer second = Leader("B");
			second.Call("/mm/alliance/buy_xp", "currency", "sf", "expected_cost", 1000);

			Request board = first.Call("/mm/alliance/leaderboard");
			Assert.Equal(2, ServerAllianceRank.CreateFromDataTree(Tree(board, "alliance_current")).Rank);
			Assert.Equal("B", ServerAllianceRank.CreateFromDataTree((IDictionary<string, object>)((List<object>)board.ResponseData["current"])[0]).AllianceName);
		}

		[Fact]
		public void ShieldCostsPremiumCurrency()
		{
			GamePlayer leader = Leader();
			Assert.True(leader.Call("/mm/battle/raid/buy_shield").IsSuccessful);
			Assert.Equal(0L, m_server.FindUser(leader.Id).Wallet["premium"]);
			Assert.Equal(MM.Online.Error.InsufficientCurrency, leader.Call("/mm/battle/raid/buy_shield").Status.MMServerError);
		}
	}

	/// <summary>
	/// The backend's service manager as the game sees it once logged in: it holds the player's UserService.
	/// </summary>
	public class LoggedInServices : IOnlineServiceManager
	{
		private readonly UserService m_users;

		public LoggedInServices(UserService users)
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

	[Collection("Engine")]
	public class AllianceServiceTests : IDisposable
	{
		private readonly StandInServer m_server = new StandInServer();

		public AllianceServiceTests()
		{
			UnityEngine.Engine.Reset();
			m_server.Start(0);
		}

		public void Dispose()
		{
			m_server.Stop();
			CoreObjectManager.ServiceManager = null;
		}

		[Fact]
		public void CreateThroughTheServiceFillsThePlayersAllianceState()
		{
			GamePlayer leader = new GamePlayer(m_server);
			CoreObjectManager.ServiceManager = new LoggedInServices(leader.Users);
			AllianceService service = new AllianceService();
			service.Start(leader.Requests, null);

			AsyncMMOperation<ServerResponse> create = service.CreateAlliance("Wolves", FactionType.Red, "hi", true, true);
			GamePlayer.Wait(() => create.IsComplete, leader.Requests.UpdateRequests);

			Assert.True(create.Data.Success);
			PlayerStateAlliance state = MelriLor.Core.Singleton<PlayerState>.Instance.Alliance;
			Assert.True(state.IsAlliance);
			Assert.True(state.IsLoggedIn);
			Assert.Equal("Wolves", state.Alliance.Name);
			Assert.Equal(FactionType.Red, state.Alliance.FactionType);
			Assert.Equal("alliance_" + state.Alliance.Id, state.Alliance.ChannelName);
			Assert.Equal(AllianceMember.RoleType.Leader, state.PlayerRole.GetRoleType());
			Assert.Equal(service.CurrentAlliance.Id, state.Alliance.Id);
		}
	}

	public class AllianceMemberRuleTests
	{
		private static AllianceMember Member(long id, string role, long mask, long level)
		{
			return AllianceMember.CreateFromDataTree(new Dictionary<string, object>() { { "name", role }, { "permission_mask", mask }, { "user_id", id }, { "alias", "p" + id }, { "master_level", level } });
		}

		[Fact]
		public void MembersSortByRoleThenLevelThenId()
		{
			List<AllianceMember> members = new List<AllianceMember>()
			{
				Member(5, "Member", 0, 30), Member(4, "Member", 0, 40), Member(3, "Officer", 2, 10), Member(2, "Leader", 15, 1), Member(1, "Member", 0, 40),
			};
			members.Sort(AllianceMemberSorting.s_SortMembers);
			Assert.Equal(new long[] { 2, 3, 1, 4, 5 }, members.ConvertAll(m => m.UserId));
		}

		[Fact]
		public void PermissionsComeFromTheMaskAndActOnlyDownwards()
		{
			AllianceMember leader = Member(1, "Leader", 15, 1);
			AllianceMember second = Member(2, "SecondInCommand", 15, 1);
			AllianceMember officer = Member(3, "Officer", 2, 1);
			AllianceMember member = Member(4, "Member", 0, 1);

			Assert.True(officer.MemberRole.HasPermission("start_raid"));
			Assert.False(officer.MemberRole.HasPermission("kick_member"));
			Assert.False(member.MemberRole.HasPermission("edit_alliance"));

			Assert.True(AllianceMemberEntry.CanPromote(leader, member));
			Assert.True(AllianceMemberEntry.CanPromote(leader, officer));
			Assert.False(AllianceMemberEntry.CanPromote(leader, second));
			Assert.True(AllianceMemberEntry.CanDemote(leader, second));
			Assert.False(AllianceMemberEntry.CanDemote(leader, member));
			Assert.True(AllianceMemberEntry.CanKick(second, officer));
			Assert.False(AllianceMemberEntry.CanKick(second, leader));
			Assert.False(AllianceMemberEntry.CanKick(officer, member));
			Assert.False(AllianceMemberEntry.CanKick(leader, leader));
			Assert.Equal(AllianceMember.RoleType.Member, Member(6, "Stranger", 0, 1).GetRoleType());
		}
	}
}
