using System.Collections.Generic;
using Definitions;
using MelriLor.Core;
using MM.Online.Models;
using StandIn.Server;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The new-user-flow gates as their callers read them, with the map progress the login reply brings.
	/// </summary>
	[Collection("Engine")]
	public class NufTests
	{
		static StandInServer LogIn(int nodesWon, long difficulty = 0)
		{
			return TestGame.Start((server, user) =>
			{
				StandInServer.MapProgress map = server.MapOf(user.Id);
				map.Difficulty = map.HighestDifficulty = difficulty;
				for (long node = 1; node <= nodesWon; ++node)
				{
					user.MapStars[node] = 3;
					map.Nodes["0:" + node] = 0x08 | 0x10 | 3;
				}
			});
		}

		/// <summary>
		/// The Boot state with its decision, as the boot reaches it once loaded, and the two states it leads to.
		/// </summary>
		static WindowFlow Boot()
		{
			BootLoader boot = SceneSingleton<BootLoader>.Instance;
			typeof(BootLoader).GetProperty("IsLoaded").SetValue(boot, true);
			boot.LoadingScreen.AddComponent<Canvas>();
			boot.GetComponentInChildren<BootSpinner>(true).Prefabs.Add(new PrefabResourceObject { ResourceName = "LoadingScreen" });
			BootDecisionStateBehaviour decision = ScriptableObject.CreateInstance<BootDecisionStateBehaviour>();
			decision.FirstTime = "Game";
			decision.OtherTime = "Map";
			FlowMachine flow = ScriptableObject.CreateInstance<FlowMachine>();
			TestGame.AddState(flow, "Boot", decision, "Map", "Game");
			TestGame.AddState(flow, "Map", null);
			TestGame.AddState(flow, "Game", null);
			return TestGame.StartFlow(flow, "Boot");
		}

		/// <summary>
		/// The decision starts node 1 behind the first battle's loading screen (the versus intro's blank placeholder) and
		/// the flow enters Game.
		/// </summary>
		[Fact]
		public void ANewPlayerIsSentIntoTheFirstBattleOnNodeOne()
		{
			StandInServer server = LogIn(0);
			Assert.True(NUF.FirstBattle() && NUF.ImmortalEnabled() && NUF.EasyModeBoard());
			Assert.False(NUF.SecondBattle() || NUF.TurnCounterEnabled());
			StandInServer.User user = TestGame.ServerUser(server);
			StandInServer.MapProgress map = server.MapOf(user.Id);

			SceneSingleton<BootLoader>.Instance.GetComponentInChildren<BootSpinner>(true).LoadingVsPrefab = new PrefabResourceObject { ResourceName = "LoadingVs" };
			TestGame.Make<WindowManager>().gameObject.SetActive(true);
			WindowFlow windows = Boot();
			TestGame.RunUntil(() => windows.ActiveState != null && windows.ActiveState.Name == "Game");

			Assert.Equal(0x08, map.Nodes["0:1"]);
			Assert.Same(PlayerState.Instance.Map.City.Nodes[0], BattleContext.Instance.BattleState);
			Assert.Equal(PlayerState.Instance.Monsters, BattleContext.Instance.PlayerMonsterDefinitions);
			server.Stop();
		}

		[Fact]
		public void OnceNodeOneIsWonTheBootGoesToTheMapAndTheSecondBattleIsNext()
		{
			StandInServer server = LogIn(1);
			WindowFlow windows = Boot();
			TestGame.RunUntil(() => windows.ActiveState != null && windows.ActiveState.Name == "Map");

			Assert.Null(TestGame.ServerUser(server).Battle);
			Assert.True(NUF.SecondBattle() && NUF.TurnCounterEnabled());
			Assert.False(NUF.FirstBattle() || NUF.ImmortalEnabled() || NUF.ThirdBattle() || NUF.SkillChargeEnabled());
			server.Stop();
		}

		/// <summary>
		/// A harder difficulty opens only once every node of the normal one is won; its own nodes start unplayed.
		/// </summary>
		[Fact]
		public void APlayerOnAHarderDifficultyIsPastEveryGate()
		{
			MapDatabase database = null;
			StandInServer server = TestGame.Start((s, user) =>
			{
				database = MapDatabase.Instance;
				TestGame.GetField<List<MapDifficultyDefinition>>(database, "m_difficulties").Add(new MapDifficultyDefinition { Difficulty = MapDifficulty.Hard, Cities = { database.GetCity(1) } });
				StandInServer.MapProgress map = s.MapOf(user.Id);
				map.Difficulty = map.HighestDifficulty = 1;
			});
			Assert.Equal(MapDifficulty.Hard, PlayerState.Instance.Map.CurrentDifficulty);
			Assert.False(PlayerState.Instance.Map.City.Nodes[0].Finished);

			WindowFlow windows = Boot();
			TestGame.RunUntil(() => windows.ActiveState != null && windows.ActiveState.Name == "Map");
			Assert.Null(TestGame.ServerUser(server).Battle);
			Assert.False(NUF.FirstBattle() || NUF.EasyModeBoard() || NUF.ShowFreeGatcha());
			Assert.True(NUF.PortalEnabled() && NUF.AllianceEnabled());
			server.Stop();
		}

		/// <summary>
		/// The master's name, entered through the name popup's OK handler, is kept in the private user state: after a
		/// restart the boot's backend login gives it back as the user's name, which the screens show.
		/// </summary>
		[Fact]
		public void TheEnteredNameIsTheMastersNameAfterARestart()
		{
			StandInServer server = TestGame.StartHost();
			var users = MelriLor.FenbeLio.CoreObjectManager.ServiceManager.GetService<MelriLor.FenbeLio.Services.UserService>();
			long id = users.CurrentUser.FenbeLioID;
			TestGame.Run(NameEntry.UpdateAlias("Ember"));

			TestGame.StartHost(server);
			users = MelriLor.FenbeLio.CoreObjectManager.ServiceManager.GetService<MelriLor.FenbeLio.Services.UserService>();
			Assert.Equal(id, users.CurrentUser.FenbeLioID);
			Assert.Equal("Ember", users.CurrentUser.Name);
			server.Stop();
		}

		/// <summary>
		/// The element chart is taught in the third battle, the portal opens after the fifth: the monster select
		/// popup and the failed-capture screen show them from then on.
		/// </summary>
		[Theory]
		[InlineData(1, false, false)]
		[InlineData(2, true, false)]
		[InlineData(5, true, true)]
		public void ScreensShowTheFeaturesOpenedByTheNodesWon(int nodesWon, bool chart, bool portal)
		{
			StandInServer server = LogIn(nodesWon);
			SelectMonsterScreen select = TestGame.Make<SelectMonsterScreen>();
			Assert.True(select.Open());
			Assert.Equal(chart, TestGame.GetField<GameObject>(select, "m_chart").activeSelf);

			CaptureMonsterFailed failed = TestGame.Make<CaptureMonsterFailed>();
			failed.gameObject.SetActive(true);
			Assert.Equal(portal, TestGame.GetField<GameObject>(failed, "m_portalButton").activeSelf);
			Assert.Empty(Engine.Exceptions);
			server.Stop();
		}
	}
}
