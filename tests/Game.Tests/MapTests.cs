using System;
using System.Collections;
using System.Collections.Generic;
using Definitions;
using MM.Online;
using MM.Online.Models;
using StandIn.Server;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The campaign map through the client: the online services logged in to the stand-in server, the game
	/// manifest's map database, and a window flow whose map states record what they were given.
	/// </summary>
	[Collection("Engine")]
	public class MapTests : IDisposable
	{
		public class Recorder<T> : StateBehaviour, IEnterable<T>
		{
			public T Received;

			public IEnumerator Enter(T context)
			{
				Received = context;
				yield break;
			}
		}

		public class MapNodeRecorder : Recorder<MapNode> { }
		public class StoryRecorder : Recorder<StoryScreenContext> { }
		public class CleanupRecorder : Recorder<MapService.CleanupRewardResponse> { }

		private StandInServer m_server;
		private WindowFlow m_flow;
		private MapNodeRecorder m_nodeState;
		private CleanupRecorder m_cleanupState;

		public void Dispose()
		{
			m_server?.Stop();
			Engine.Reset();
		}

		/// <summary>
		/// What the Boot scene and the loader give the map: the online services and the player state, the game
		/// manifest with the databases the map reads, the window flow on "Map", and the player logged in.
		/// </summary>
		private PlayerState StartGame()
		{
			m_server = TestGame.Start();
			FlowMachine machine = TestGame.Asset<FlowMachine>("Flow");
			State map = TestGame.AddState(machine, "Map", null);
			m_nodeState = TestGame.Asset<MapNodeRecorder>("MapNode");
			m_cleanupState = TestGame.Asset<CleanupRecorder>("CleanupReward");
			TestGame.AddState(machine, "MapNode", m_nodeState);
			TestGame.AddState(machine, "Story", TestGame.Asset<StoryRecorder>("Story"));
			TestGame.AddState(machine, "CleanupReward", m_cleanupState);
			TestGame.AddTrigger(map, TestGame.Asset<TriggerType<MapNode>>("MapNode"), "MapNode");
			TestGame.AddTrigger(map, TestGame.Asset<TriggerType<StoryScreenContext>>("Story"), "Story");
			TestGame.AddTrigger(map, TestGame.Asset<TriggerType<MapService.CleanupRewardResponse>>("CleanupReward"), "CleanupReward");
			m_flow = TestGame.StartFlow(machine, "Map");

			Assert.True(Engine.RunUntil(() => m_flow.ActiveState == map, 100));
			Engine.Exceptions.Clear();
			return TestGame.Player;
		}

		private StandInServer.MapProgress ServerMap(PlayerState player)
		{
			return m_server.MapOf(player.Identifier);
		}

		private static void Complete(ServiceRequest request)
		{
			TestGame.Run(Wait(request));
		}

		private static IEnumerator Wait(ServiceRequest request)
		{
			yield return request;
		}

		[Fact]
		public void OpeningANodeStartsItOnTheServerAndEntersItsBattleState()
		{
			PlayerState player = StartGame();
			MapCity city = player.Map.City;
			Assert.Equal(1, city.Definition.CityIndex);
			Assert.True(city.Nodes[0].Unlocked);
			Assert.False(city.Nodes[1].Unlocked);

			MapNode node = city.Nodes[0];
			node.Start();
			Assert.True(Engine.RunUntil(() => m_nodeState.Received == node, 600));
			Assert.True(Engine.RunUntil(() => m_server.Calls.Contains("mm/map/node/start"), 600));
			Assert.Equal(0x08, ServerMap(player).Nodes["0:1"]);
			Assert.True(node.Started);
			Assert.Equal(BattleType.Campaign, node.BattleType);
			Assert.Empty(Engine.Exceptions);
		}

		private void WinOnServer(PlayerState player, int first, int last)
		{
			for (int node = first; node <= last; ++node)
			{
				ServerMap(player).Nodes["0:" + node] = 0x08 | 0x10 | 3;
			}
		}

		[Fact]
		public void ACleanupRunsItsTimeThenItsRewardIsCollectedIntoTheRewardState()
		{
			PlayerState player = StartGame();
			m_server.CleanupRewards[1] = "REWARD_CLEANUP_1";
			WinOnServer(player, 1, 1);
			MapNode node = player.Map.City.Nodes[0];

			Complete(MM.Online.Requests.Map.NodeStartCleanup(node));
			Assert.True(node.CleanupStarted);
			Assert.True(node.Cleaning);
			Assert.False(node.CleanupReady);
			Assert.InRange((node.CleanupTime - DateTime.UtcNow).TotalSeconds, m_server.CleanupSeconds - 60, m_server.CleanupSeconds + 60);
			Assert.Empty(player.Map.ReadyCleanups);
			Assert.Equal(1000 - m_server.CleanupPrice, player.Wallet.SoftCurrency);

			ServerMap(player).CleanupEnds["0:1"] = 0;
			Complete(MM.Online.Requests.Map.NodeStart(player.Map.City.Nodes[1]));
			Assert.True(node.CleanupReady);
			player.Map.NodeFinishCleanup(player.Map.ReadyCleanups);
			Assert.True(Engine.RunUntil(() => m_cleanupState.Received != null, 600));

			MapService.CleanupNodeReward reward = Assert.Single(m_cleanupState.Received.NodeRewards);
			Assert.Equal("REWARD_CLEANUP_1", reward.RewardId);
			Assert.Equal(1, reward.NodeId);
			Assert.True(node.CleanupFinished);
			Assert.False(node.CleanupReady);
			Assert.Equal(1000 + m_server.CleanupPrice, player.Wallet.SoftCurrency);
			Assert.Empty(Engine.Exceptions);
		}

		[Fact]
		public void TravellingToTheNextCityBringsItsMapOnceTheLastNodeIsPlayed()
		{
			PlayerState player = StartGame();
			MapAreaDefinition first = MapDatabase.Instance.GetCity(1);
			MapAreaDefinition second = new MapAreaDefinition() { CityIndex = 2, Identifier = "city_2", Zones = first.Zones };
			MapDatabase.Instance.Init(new MapDifficultyDefinition() { Difficulty = MapDifficulty.Normal, Cities = new List<MapAreaDefinition>() { first, second } });

			MM.Online.Requests.Map.MapCityGo refused = MM.Online.Requests.Map.GoToCity(2, MapDifficulty.Normal);
			Complete(refused);
			Assert.False(refused.IsSuccessful);
			Assert.Equal(1, player.Map.City.Definition.CityIndex);

			WinOnServer(player, 1, 5);
			Complete(MM.Online.Requests.Map.GoToCity(2, MapDifficulty.Normal));
			Assert.Same(second, player.Map.City.Definition);
			Assert.Equal(2, ServerMap(player).City);
			Assert.True(player.Map.City.Nodes[0].Unlocked);
			PlayerCityMapProgress progress;
			Assert.True(player.Map.GetProgressForCity(MapDifficulty.Normal, 1, out progress));
			Assert.Equal(15, progress.Stars);
			Assert.True(progress.LastNodePlayed);
			Assert.Same(second, player.Map.HighestUnlockedCity(MapDifficulty.Normal));
		}

		[Fact]
		public void NodesOpenInOrderAndOnlyThreeStarsOpenACleanup()
		{
			PlayerState player = StartGame();
			MapCity city = player.Map.City;
			Assert.Same(city.Nodes[0], city.CurrentNode);
			Assert.False(city.Nodes[1].Unlocked);

			WinOnServer(player, 1, 1);
			ServerMap(player).Nodes["0:2"] = 0x08 | 0x10 | 2;
			Complete(MM.Online.Requests.Map.NodeStart(city.Nodes[2]));
			Assert.Same(city.Nodes[2], city.CurrentNode);
			Assert.False(city.Nodes[3].Unlocked);
			Assert.Equal(5, city.Stars);
			Assert.True(city.Nodes[0].CanCleanup);
			Assert.False(city.Nodes[1].CanCleanup);
			Assert.Equal(4, city.Nodes[1].RewardsMask);
			Assert.False(city.CanProceedToNextCity);
			Assert.False(city.FullyComplete);
		}
	}

	/// <summary>
	/// The tutorial as the Boot scene starts it and the map scene holds it: the step on the first node's summary
	/// lets only its enter button through until enter is pressed, which ends the step and goes on to the battle.
	/// </summary>
	[Collection("Engine")]
	public class TutorialTests : IDisposable
	{
		private StandInServer m_server;

		public void Dispose()
		{
			m_server?.Stop();
			Engine.Reset();
		}

		private static bool PressReachesOverlay(TutorialView view)
		{
			List<UnityEngine.EventSystems.RaycastResult> hits = new List<UnityEngine.EventSystems.RaycastResult>();
			view.Raycaster.Raycast(new UnityEngine.EventSystems.PointerEventData { position = Vector2.zero }, hits);
			return hits.Count > 0;
		}

		[Fact]
		public void TheFirstNodesStepLetsOnlyEnterThroughAndEnterEndsItAndStartsTheBattle()
		{
			m_server = TestGame.Start();
			MelriLor.Core.Singleton<TutorialManager>.Instance.Init();
			FlowMachine machine = TestGame.Asset<FlowMachine>("Flow");
			State map = TestGame.AddState(machine, "Map", null);
			State crew = TestGame.AddState(machine, "PlayerMonster", null);
			TestGame.AddTrigger(map, TestGame.Asset<Trigger>("PlayerMonster"), "PlayerMonster");
			WindowFlow flow = TestGame.StartFlow(machine, "Map");
			TestGame.Make<WindowManager>().gameObject.SetActive(true);
			TutorialView view = TestGame.Make<TutorialView>();
			view.Darkenator.transform.SetParent(view.Raycaster.transform, false);
			view.gameObject.SetActive(true);
			TestGame.RunUntil(() => flow.ActiveState == map);

			MapNodeSummaryPopup popup = TestGame.Make<MapNodeSummaryPopup>();
			foreach (ElementalColouring colouring in popup.GetComponentsInChildren<ElementalColouring>(true))
			{
				TestGame.SetField(colouring, "m_elementalGameObjects", new ElementalColouring.GameObjectElementToggle
				{
					Red = new GameObject[0], Blue = new GameObject[0], Green = new GameObject[0], Yellow = new GameObject[0], Purple = new GameObject[0]
				});
			}
			popup.WindowFlow = machine;
			GameObject enter = TestGame.GetField<GameObject>(popup, "m_enterButton");
			TutorialObject target = enter.AddComponent<TutorialObject>();
			target.RectTransform = (RectTransform)enter.transform;
			TutorialStep step = TestGame.Asset<TutorialStep>("NodeSummaryEnter");
			step.DialogueKeys = new List<string> { "TUTORIAL_ENTER" };
			GameObject tutorial = new GameObject("Tutorial");
			tutorial.SetActive(false);
			tutorial.transform.SetParent(popup.transform, false);
			TutorialTriggerNodeSummaryEnter trigger = tutorial.AddComponent<TutorialTriggerNodeSummaryEnter>();
			TestGame.SetField(trigger, "m_popup", popup);
			TestGame.SetField(trigger, "m_step", step);
			TestGame.SetField(trigger, "m_object", target);
			tutorial.SetActive(true);
			popup.gameObject.SetActive(true);

			MapNode node = TestGame.Player.Map.City.Nodes[0];
			node.BossMonster.Payload.TierGraphics.Add(new MonsterManifest.MonsterGraphics());
			for (int star = 1; star <= 3; ++star)
			{
				node.Definition.StarRewardIdentifiers.Add("star_" + star);
				MonstersDatabase.Instance.Rewards.Add(new RewardDefinition { RewardIdentifier = "star_" + star, SoftCurrency = 10 * star });
			}
			Assert.True(NUF.FirstBattle());
			popup.Show(node);
			Assert.True(view.Viewing);
			Assert.True(MelriLor.Core.Singleton<BackButtonHandler>.Instance.ModalLock);
			TestGame.RunUntil(() => !view.DelayPanel.activeSelf);
			Assert.True(view.NextButton.activeSelf);
			view.Click();
			Assert.True(view.Raycaster.CanBlock);
			enter.transform.position = new Vector3(1000f, 1000f, 0f);
			Assert.True(PressReachesOverlay(view));
			enter.transform.position = Vector3.zero;
			Assert.False(PressReachesOverlay(view));
			Assert.Same(map, flow.ActiveState);

			popup.UIOnAcceptClicked();
			Assert.False(view.Viewing);
			Assert.True(step.Executed);
			Assert.False(MelriLor.Core.Singleton<BackButtonHandler>.Instance.ModalLock);
			Assert.Same(node, MelriLor.Core.Singleton<BattleContext>.Instance.BattleState);
			TestGame.RunUntil(() => flow.ActiveState == crew);
		}

		[Fact]
		public void TheEnteredNameIsKeptInThePrivateUserStateAndReachesTheServer()
		{
			m_server = TestGame.Start();
			Assert.False(NameEntry.HasAliasBeenEntered());
			TestGame.Run(NameEntry.UpdateAlias("Ember"));
			Assert.True(NameEntry.HasAliasBeenEntered());
			Assert.Equal("Ember", TestGame.ServerUser(m_server).PrivateState["alias"]);
		}
	}
}
