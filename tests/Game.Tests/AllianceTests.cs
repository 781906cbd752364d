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

	[Collection("Engine")]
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
	/// The game logged in through the real boot path; the alliance jobs through AllianceService and ChatManager.
	/// </summary>
	[Collection("Engine")]
	public class AllianceGameTests : IDisposable
	{
		private readonly StandInServer m_server;
		private readonly AllianceService m_service;

		public AllianceGameTests()
		{
			m_server = TestGame.Start();
			m_service = OnlineServiceManager.Instance.GetService<AllianceService>();
		}

		public void Dispose()
		{
			m_server.Stop();
		}

		private static PlayerStateAlliance State
		{
			get { return TestGame.Player.Alliance; }
		}

		private static T Done<T>(AsyncMMOperation<T> op)
		{
			TestGame.RunUntil(() => op.IsComplete);
			return op.Data;
		}

		private long Me
		{
			get { return TestGame.ServerUser(m_server).Id; }
		}

		private static T Run<T>(T request) where T : ServiceRequest
		{
			TestGame.Run(request);
			return request;
		}

		private void Create()
		{
			Assert.True(Run(MM.Online.Requests.AllianceRequest.CreateNewAlliance("Wolves", FactionType.Red, "hi", true, true)).IsSuccessful);
		}

		[Fact]
		public void CreateFillsThePlayersAllianceState()
		{
			Create();
			Assert.True(State.IsAlliance);
			Assert.True(State.IsLoggedIn);
			Assert.Equal("Wolves", State.Alliance.Name);
			Assert.Equal(FactionType.Red, State.Alliance.FactionType);
			Assert.Equal(AllianceMember.RoleType.Leader, State.PlayerRole.GetRoleType());
			Assert.Equal(Me, Assert.Single(m_server.Alliances).Members[0]);
			Assert.False(Run(MM.Online.Requests.AllianceRequest.CreateNewAlliance("Bears", FactionType.Blue, "", true, true)).IsSuccessful);
			Assert.Single(m_server.Alliances);
		}

		[Fact]
		public void ChatMessageReachesTheOtherMember()
		{
			Create();
			GamePlayer other = new GamePlayer(m_server);
			Assert.True(other.Call("/mm/alliance/join", "alliance_id", State.Alliance.Id).IsSuccessful);
			ChatManager chat = ChatManager.Instance;
			TestGame.RunUntil(() => chat.ConnectionState == ChatManager.State.Connected);

			ChatListener listener = new ChatListener();
			ExitGames.Client.Photon.Chat.ChatClient client = new ExitGames.Client.Photon.Chat.ChatClient(listener);
			client.Connect("app", "1.0", new ExitGames.Client.Photon.Chat.AuthenticationValues(other.Id.ToString()));
			client.Service();
			client.Subscribe(new[] { State.Alliance.ChannelName }, 0);
			client.AddFriends(new[] { Me.ToString() });
			client.Service();

			chat.SendTextMessage("hello");
			client.Service();
			Dictionary<string, object> received = Assert.Single(listener.Messages);
			Assert.Equal("hello", received[ChatTextMessage.KeyMessage]);
			Assert.Equal("Leader", received[ChatTextMessage.KeyAllianceRank]);

			ChatTextMessage reply = new ChatTextMessage(other.Id, "Other", "Member", TestGame.Player.Inventory.HelperMonster.MonsterIdentifier, 1, "hi back");
			client.PublishMessage(State.Alliance.ChannelName, reply.GetJson());
			TestGame.RunUntil(() => chat.AllMessages.Count == 2);
			ChatTextMessage mine = (ChatTextMessage)chat.AllMessages[0];
			ChatTextMessage theirs = (ChatTextMessage)chat.AllMessages[1];
			Assert.Equal("hello", mine.Message);
			Assert.True(mine.IsMine);
			Assert.Equal("hi back", theirs.Message);
			Assert.False(theirs.IsMine);
			Assert.Contains(Me.ToString(), listener.Online);
			client.Disconnect();
		}

		[Fact]
		public void FindJoinAndLeave()
		{
			GamePlayer leader = new GamePlayer(m_server);
			Assert.True(leader.Call("/mm/alliance", "name", "Wolves", "ft", 1, "description", "hi", "invite", true, "free", true).IsSuccessful);
			ServerAlliance wolves = Assert.Single(Run(MM.Online.Requests.AllianceRequest.SearchAllianceByKeyword("wol")).Alliances);

			Assert.True(Run(MM.Online.Requests.AllianceRequest.ApplyToJoin(wolves.Id)).IsSuccessful);
			Assert.True(State.IsLoggedIn);
			Assert.Equal("Wolves", State.Alliance.Name);
			Assert.Equal(2, State.AllianceMembers.Count);
			Assert.Equal(AllianceMember.RoleType.Member, State.PlayerRole.GetRoleType());

			bool left = false;
			State.AllianceLeave += () => left = true;
			Assert.True(Run(MM.Online.Requests.AllianceRequest.LeaveAlliance()).IsSuccessful);
			Assert.True(left);
			Assert.False(State.IsAlliance);
			Assert.Null(State.Alliance);
			Assert.Single(m_server.Alliances.Find(a => a.Id == wolves.Id).Members);
		}

		[Fact]
		public void LeaderPromotesAMember()
		{
			Create();
			GamePlayer player = new GamePlayer(m_server);
			player.Call("/mm/alliance/join/random");

			Assert.True(Run(MM.Online.Requests.AllianceRequest.PromoteMember(player.Id)).IsSuccessful);
			Assert.Equal(AllianceMember.RoleType.Officer, State.GetMemberWithID(player.Id).GetRoleType());
			Assert.Equal(MM.Online.Error.AlliancePermissionFail, Run(MM.Online.Requests.AllianceRequest.DemoteMember(Me)).Status.MMServerError);
		}

		[Fact]
		public void BuyingXPRaisesTheAllianceAndTakesTheCurrency()
		{
			Create();
			Assert.True(Run(MM.Online.Requests.AllianceRequest.FetchXPLevelingCosts()).IsSuccessful);
			int cost = State.AllianceLeveling.Costs.SoftCurrencyCost.Value;
			long soft = TestGame.Player.Wallet.SoftCurrency;

			Assert.True(Run(MM.Online.Requests.AllianceRequest.BuyAllianceXP(Definitions.CurrencyType.Soft, cost)).IsSuccessful);
			Assert.Equal(100, State.Alliance.Exp);
			Assert.Equal(soft - cost, TestGame.Player.Wallet.SoftCurrency);
			Assert.True(State.AllianceLeveling.Costs.ResetDateTime > DateTime.UtcNow.AddHours(23));

			Assert.Equal(MM.Online.Error.AllianceLevelingPurchaseUnavailable, Run(MM.Online.Requests.AllianceRequest.BuyAllianceXP(Definitions.CurrencyType.Soft, cost)).Status.MMServerError);
			Assert.True(Run(MM.Online.Requests.AllianceRequest.AllianceXPLeaderboardFetch()).IsSuccessful);
			Assert.Equal(100, Assert.Single(State.AllianceXPLeaderboard.Contributions).Exp);
		}

		[Fact]
		public void DefenceCrewIsSetFromThePlayersMonsters()
		{
			Create();
			List<Definitions.MonsterDefinition> crew = TestGame.Player.Monsters.GetRange(0, 2);
			Assert.True(Run(MM.Online.Requests.AllianceRequest.ConfirmDefenseSelection(crew)).IsSuccessful);
			Assert.True(Run(MM.Online.Requests.AllianceRequest.RetrieveRaidDefenceTeams()).IsSuccessful);
			Assert.Equal(crew.ConvertAll(m => m.ToServerMonster().Id), State.GetMemberWithID(Me).Lineup.Monsters.ConvertAll(m => m.Id));
		}

		private GamePlayer Rival(string name, FactionType faction)
		{
			GamePlayer rival = new GamePlayer(m_server);
			Assert.True(rival.Call("/mm/alliance", "name", name, "ft", (int)faction, "description", "", "invite", true, "free", true).IsSuccessful);
			Assert.True(rival.Call("/mm/alliance/defense/edit", "monsters", new List<object>() { m_server.FindUser(rival.Id).Monsters[0]["id"] }).IsSuccessful);
			return rival;
		}

		[Fact]
		public void RaidFromFindToSubmit()
		{
			Create();
			GamePlayer bear = Rival("Bears", FactionType.Blue);
			Assert.True(RaidBadges.CanOpenRaid());

			FindAllianceBattle find = Run(new FindAllianceBattle(FactionType.Blue));
			Assert.True(find.IsSuccessful);
			Assert.Equal("Bears", find.DefenderAlliance.Name);
			Assert.Equal(1000, find.RawArc);
			Assert.Equal(2, State.Lab.FactionKeysBlue);

			RaidAttackStart start = Run(new RaidAttackStart(find.DefenderAlliance.Id));
			Assert.True(start.IsSuccessful);
			Assert.True(State.InBattle);
			Assert.Equal("Bears", State.RaidBattleContext.OpponentName);
			Assert.True(RaidBadges.HasToJoinRaid());
			Assert.False(RaidBadges.CanOpenRaid());

			List<Definitions.MonsterDefinition> team = TestGame.Player.Monsters.GetRange(0, 2);
			Assert.True(Run(Raid.CommitTeamSelection(OnlineHelper.ToServerMonsterList(team))).IsSuccessful);
			Assert.Equal(RaidBattlePhase.PickOpponent, State.RaidUserAttackContext.Phase);
			RaidOpponent opponent = Assert.Single(Run(new RaidFindOpponent()).Opponents);
			Assert.Equal(bear.Id, opponent.Id);
			Assert.Equal(Convert.ToInt64(m_server.FindUser(bear.Id).Monsters[0]["id"]), Assert.Single(opponent.Monsters).Id);
			Assert.True(Run(Raid.AttackOpponentStartBattle(opponent.Id)).BattleEndTime > DateTime.UtcNow);

			opponent.Monsters.ForEach(m => m.Health = 0);
			SubmitRaidBattle submit = Run(Raid.SubmitRaidBattle(OnlineHelper.ToServerMonsterList(team), opponent.Monsters, false));
			Assert.Equal(ServerRaidBattleResult.WinState.Won, submit.Result.WinResult);
			Assert.Equal(1000, submit.Result.MaterialStolen);
			Assert.Equal(team, submit.MonstersExperience.ConvertAll(e => e.Monster));
			Assert.Equal(2000, State.RaidEventContext.Material);
			Assert.Equal(0, State.RaidBattleContext.OpponentsRemaining);
			Assert.Equal(RaidBattlePhase.Ended, State.RaidUserAttackContext.Phase);
			Assert.Equal(1000, State.RaidUserAttackContext.AttackReport.StashStolen);

			ClaimAttackReportRequest claim = Run(Raid.ClaimAttackReport());
			Assert.Equal(1, claim.Report.EnemiesDefeated);
			Assert.Equal(m_server.FindUser(Me).Name, claim.Report.TopPlayerName);
			Assert.False(State.InBattle);
		}

		[Fact]
		public void DefenceReportAndShield()
		{
			Create();
			Assert.True(Run(MM.Online.Requests.AllianceRequest.ConfirmDefenseSelection(TestGame.Player.Monsters.GetRange(0, 1))).IsSuccessful);
			GamePlayer bear = Rival("Bears", FactionType.Blue);
			long wolves = State.Alliance.Id;
			Assert.True(bear.Call("/mm/battle/raid/find", "ft", (int)FactionType.Red).IsSuccessful);
			Assert.True(bear.Call("/mm/battle/raid/start", "opponent_id", wolves).IsSuccessful);
			Assert.True(Run(MM.Online.Requests.AllianceRequest.GetUserAlliance()).IsSuccessful);
			Assert.True(State.IsUnderAttack);
			Assert.Equal("Bears", State.RaidEventContext.Attacker.AttackerName);

			bear.Call("/mm/battle/raid/team_select", "team", new List<object>());
			bear.Call("/mm/battle/raid/opponent_select", "opponent_id", Me);
			object monster = m_server.FindUser(bear.Id).Monsters[0]["id"];
			Assert.True(bear.Call("/mm/battle/raid/submit", "player_monsters", new List<object>() { new Dictionary<string, object>() { { "id", monster }, { "h", 50 } } },
				"opponent_monsters", new List<object>() { new Dictionary<string, object>() { { "id", 1 }, { "h", 0 } } }, "out_of_time", false).IsSuccessful);

			AllianceRaidDefenseReport report = Run(Raid.FetchLatestDefenseReport()).Report;
			Assert.Equal("Bears", report.EnemyName);
			Assert.Equal(1000, report.StashStolen);
			Assert.Equal(0, report.SurvivingMembers);
			Assert.True(report.RaidTeamReport.Defeated);
			Assert.Equal(m_server.FindUser(bear.Id).Name, report.RaidTeamReport.KilledBy);
			Assert.Equal(Convert.ToInt64(monster), Assert.Single(report.RaidTeamReport.KilledByMonsters).Id);

			Assert.True(Run(Raid.BuyRaidShield()).IsSuccessful);
			Assert.True(State.RaidShield.ShieldActive);
			Assert.Equal(Me, State.RaidShield.ShieldPurchaseMember.MemberFenbelioId);
			Assert.Equal(0, TestGame.Player.Wallet.PremiumCurrency);
			Assert.Equal(MM.Online.Error.RaidNoAlliancesFound, bear.Call("/mm/battle/raid/find", "ft", (int)FactionType.Red).Status.MMServerError);
		}

		[Fact]
		public void WeeklyPayoutIsClaimed()
		{
			Create();
			m_server.SetPayout(Me, 300);
			long soft = TestGame.Player.Wallet.SoftCurrency;
			ClaimEventRewardRequest claim = Run(MM.Online.Inbox.ClaimAllianceEventRewards());
			Assert.True(claim.RewardAvailable);
			Assert.Equal(300, claim.PayoutSummary.UserCut);
			Assert.Equal(soft + 300, TestGame.Player.Wallet.SoftCurrency);
		}

		private class ChatListener : ExitGames.Client.Photon.Chat.IChatClientListener
		{
			public readonly List<Dictionary<string, object>> Messages = new List<Dictionary<string, object>>();
			public readonly List<string> Online = new List<string>();

			public void DebugReturn(ExitGames.Client.Photon.DebugLevel level, string message) { }
			public void OnDisconnected() { }
			public void OnConnected() { }
			public void OnChatStateChange(ExitGames.Client.Photon.Chat.ChatState state) { }
			public void OnGetMessages(string channelName, string[] senders, object[] messages)
			{
				foreach (object message in messages)
				{
					Messages.Add((Dictionary<string, object>)message);
				}
			}
			public void OnPrivateMessage(string sender, object message, string channelName) { }
			public void OnSubscribed(string[] channels, bool[] results) { }
			public void OnUnsubscribed(string[] channels) { }
			public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
			{
				Online.Add(user);
			}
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
