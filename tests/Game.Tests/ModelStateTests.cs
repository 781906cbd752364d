/*
 * Checks that server replies reach the singleton PlayerState through the game's own message
 * parsers. A server is started for each test, and the engine is reset both before and after it.
 * The login reply is fetched from the server, stripped of its master, monster, map and inventory
 * parts, and then dispatched by hand. The alliance, raid shield and leaderboard tests build their
 * replies as data trees and hand them straight to the model parsers and the PlayerStateAlliance
 * handlers.
 */
using System;
using System.Collections.Generic;
using MelriLor.Core;
using MM.Online;
using MM.Online.Models;
using StandIn.Server;
using UnityEngine;
using Xunit;
using Alliance = MM.Online.Alliance;
using AllianceMember = MM.Online.AllianceMember;

namespace Game.Tests
{
	/// <summary>
	/// Server replies into the player state through the first commit's parsers. The master, monster and map
	/// messages need the game manifest's databases, which no data asset loads here yet, so they are left out.
	/// </summary>
	[Collection("Engine")]
	public class ModelStateTests : IDisposable
	{
		private readonly StandInServer m_server = new StandInServer();

		/// <summary>
		/// Engine.Reset runs here after the server starts and again in Dispose, so each test begins
		/// and ends on a reset engine.
		/// </summary>
		public ModelStateTests()
		{
			m_server.Start(0);
			Engine.Reset();
		}

		public void Dispose()
		{
			m_server.Stop();
			Engine.Reset();
		}

		[Fact]
		public void LoginReplyWalletReachesThePlayerStateAndRepeatsAbsolute()
		{
			PlayerState state = Singleton<PlayerState>.Instance;
			ServerPlayer player = new ServerPlayer(state);
			int updates = 0;
			state.Wallet.WalletUpdated += () => updates++;

			Request login = new GamePlayer(m_server).Call("/mm/user/login");
			Assert.True(login.IsSuccessful);
			var wallet = (IDictionary<string, object>)login.ResponseData["wallet"];
			// These four parts are removed before dispatch; the wallet stays in the reply.
			foreach (string key in new[] { "master", "monsters", "map", "inventory" })
			{
				login.ResponseData.Remove(key);
			}

			// The same reply is dispatched twice. The wallet ends at the server values rather than
			// double them, while WalletUpdated fires once per dispatch, so updates reaches 2.
			MessageDispatcher.Instance.OnMessageReceived(login);
			MessageDispatcher.Instance.OnMessageReceived(login);

			Assert.Equal(Convert.ToInt64(wallet["soft"]), state.Wallet.SoftCurrency);
			Assert.Equal(Convert.ToInt64(wallet["premium"]), state.Wallet.PremiumCurrency);
			Assert.Equal(player.Wallet.SoftCurrency, state.Wallet.SoftCurrency);
			Assert.Equal(2, updates);
		}

		[Fact]
		public void AllianceSyncTakesTheServerAllianceAndMembersKeepWhatAReplyLeavesOut()
		{
			PlayerState state = Singleton<PlayerState>.Instance;

			Alliance alliance = new Alliance();
			// Server keys map to fields: lvl to Level, xp to Exp, ilc to MemberJoinLevelCap and
			// su.lu to LeagueUnlocked. With lvl and maxlvl both 4, AtMaxLevel is true, and
			// ChannelName is "alliance_9" for id 9.
			alliance.SyncFrom(ServerAlliance.CreateFromDataTree(TestGame.Tree("id", 9L, "n", "Wolves", "mc", 3L, "c", 20L, "ilc", 12L,
				"lvl", 4L, "xp", 350L, "maxlvl", 4L, "su", TestGame.Tree("lu", 2L))));
			Assert.Equal(4, alliance.Level);
			Assert.Equal(350, alliance.Exp);
			Assert.True(alliance.AtMaxLevel);
			Assert.Equal(12, alliance.MemberJoinLevelCap);
			Assert.Equal(2, alliance.LevelUnlocks.LeagueUnlocked);
			Assert.Equal("alliance_9", alliance.ChannelName);
			alliance.UpdateMemberCount(4);
			Assert.Equal(4, alliance.MemberCount);

			// permission_mask 0xF gives the Leader role with kick_member. Mask 0 in the next tree
			// gives no kick_member, and a tree with neither mask nor alias parses to null.
			AllianceMember leader = AllianceMember.CreateFromDataTree(TestGame.Tree("name", "leader", "permission_mask", 0xFL, "user_id", 5L,
				"alias", "Ana", "master_level", 30L, "vip", true, "henchman", TestGame.Tree("id", 71L, "m", "flame_imp", "t", 2L, "s", 0L, "l", 9L, "ul", 9L, "h", 100L, "ht", 0L, "xp", 0L)));
			Assert.Equal(AllianceMember.RoleType.Leader, leader.GetRoleType());
			Assert.True(leader.MemberRole.HasPermission("kick_member"));
			Assert.Equal("flame_imp", leader.Henchman.Type);

			AllianceMember demoted = AllianceMember.CreateFromDataTree(TestGame.Tree("name", "member", "permission_mask", 0L, "user_id", 5L, "alias", "Ana"));
			Assert.False(demoted.MemberRole.HasPermission("kick_member"));
			Assert.Null(AllianceMember.CreateFromDataTree(TestGame.Tree("name", "member", "user_id", 6L)));

			// The second members reply for user 5 carries no henchman. The kept member takes that
			// reply's Member role but keeps the henchman from the first reply.
			state.Alliance.OnServerMembers(new List<AllianceMember>() { leader });
			state.Alliance.OnServerMembers(new List<AllianceMember>() { demoted });
			AllianceMember kept = state.Alliance.GetMemberWithID(5L);
			Assert.Equal(AllianceMember.RoleType.Member, kept.GetRoleType());
			Assert.Equal("flame_imp", kept.Henchman.Type);
		}

		[Fact]
		public void RaidShieldAndLeaderboardsStartEmptyAndTakeTheirReplies()
		{
			PlayerStateAlliance alliance = Singleton<PlayerState>.Instance.Alliance;
			Assert.False(alliance.RaidShield.IsPurchasedByMember);
			Assert.Empty(alliance.Leaderboards.CurrentRankings);

			// end is read as seconds since the Unix epoch, as the expected DateTime below shows; a
			// member in the reply marks the shield as bought by that member.
			alliance.OnRaidShield(RaidShield.CreateFromDataTree(TestGame.Tree("end", 2000000000L, "length_hours", 8L,
				"member", TestGame.Tree("user_id", 5L, "alias", "Ana", "vip", true))));
			Assert.Equal(8, alliance.RaidShield.ShieldLengthHour);
			Assert.True(alliance.RaidShield.IsPurchasedByMember);
			Assert.Equal(5L, alliance.RaidShield.ShieldPurchaseMember.MemberFenbelioId);
			Assert.Equal(new DateTime(2033, 5, 18, 3, 33, 20), alliance.RaidShield.ShieldPurfiyEndDate);

			// Only Current gets a rank, so Previous stays empty after OnLeaderboards.
			var result = new AllianceService.AllianceLeaderboardResult();
			result.Current.Add(ServerAllianceRank.CreateFromDataTree(TestGame.Tree("alliance_id", 9L, "alliance_name", "Wolves", "rank", 1L)));
			alliance.OnLeaderboards(result);
			Assert.Single(alliance.Leaderboards.CurrentRankings);
			Assert.Empty(alliance.Leaderboards.PreviousRankings);
		}
	}
}
