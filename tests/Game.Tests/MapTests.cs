/*
 * Drives the campaign map end to end against a logged-in server. StartGame builds a flow machine
 * whose "Map" state loads the map scene and whose window states (node summary, story, clean-up
 * reward, travel) each build their own scene, then starts the flow on "Map". It returns only once
 * every node of the player's city has a view. The tests press the game's own buttons or fire flow
 * triggers, wait with TestGame.RunUntil for the flow or the model to change, and then check the
 * client model, the widgets' text fields and the server's map progress together. Win writes won
 * nodes straight into the server's map, either in the login set-up or after it. A second class
 * runs the tutorial step on the node summary and the name entry against the same kind of server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Definitions;
using MM.Online;
using MM.Online.Models;
using StandIn.Server;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The campaign map as the player runs it: the online services logged in to the stand-in server, the game data that
	/// src/ ships, and a window flow whose "Map" state loads the map scene (Resources/Scenes/Map.json here), with the
	/// node summary, story, clean-up reward and travel windows over it, each in its own scene.
	/// </summary>
	[Collection("Engine")]
	public class MapTests : IDisposable
	{
		/// <summary>
		/// Set by StartGame; Dispose stops it only if it was set.
		/// </summary>
		private StandInServer m_server;
		/// <summary>
		/// The running flow whose ActiveState the tests wait on.
		/// </summary>
		private WindowFlow m_flow;
		private FlowMachine m_machine;
		/// <summary>
		/// The "Map" state. It is the parent of each window state and the state that closing a
		/// window returns to.
		/// </summary>
		private State m_map;

		/// <summary>
		/// xUnit runs the tests of one collection one at a time, and each test here ends by
		/// stopping its server and calling Engine.Reset.
		/// </summary>
		public void Dispose()
		{
			m_server?.Stop();
			Engine.Reset();
		}

		/// <summary>
		/// The player logged in (setUp first runs on the server's user), then the flow on "Map" until the map scene shows
		/// the player's city.
		/// </summary>
		private PlayerState StartGame(Action<StandInServer, StandInServer.User> setUp = null)
		{
			// setUp runs inside TestGame.Start with the server and its user, so whatever it writes
			// to the server is there at login.
			m_server = TestGame.Start(setUp);
			TestGame.Make<WindowManager>().gameObject.SetActive(true);
			m_machine = TestGame.Asset<FlowMachine>("Flow");
			// The Map state's scene content instantiates the Resources prefab at Scenes/Map, and
			// Scene registers it under "Map" so the prefab is built when the flow enters the
			// state.
			m_map = TestGame.AddState(m_machine, "Map", Scene<SceneStateBehaviour>("Map", () => UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Scenes/Map"))));
			AddWindow<MapNodeStateBehaviour, MapNodeSummaryPopup, MapNode>("MapNode", "Map");
			State story = AddWindow<StoryStateBehaviour, StoryScreen, StoryScreenContext>("Story", "Map");
			// The story state gets a MapNode trigger to the "MapNode" state. This is how the first
			// test moves from the story screen to the node summary after the second Continue.
			TestGame.AddTrigger(story, TestGame.Asset<TriggerType<MapNode>>("MapNode"), "MapNode");
			// The clean-up reward popup goes back through the "Back" trigger asset rather than
			// "Map".
			AddWindow<CleanUpRewardStateBehaviour, CleanupRewardPopup, MapService.CleanupRewardResponse>("CleanupReward", "Back");
			// Travel is added as a plain state rather than through AddWindow, so the map gets no
			// context-typed trigger for it; the next line adds the context-free Travel trigger
			// instead.
			AddState("Travel", Scene<WindowStateBehaviour>("Travel", () => TravelWindow()), "Back");
			TestGame.AddTrigger(m_map, TestGame.Asset<Trigger>("Travel"), "Travel");
			m_flow = TestGame.StartFlow(m_machine, "Map");
			// View returns null until a node's view exists, so this waits until the map scene has
			// built a view for every node of the current city.
			TestGame.RunUntil(() => TestGame.Player.Map.City.Nodes.TrueForAll(node => View(node) != null));
			return TestGame.Player;
		}

		/// <summary>
		/// Gets the state behaviour asset, points its m_sceneName at name, and registers build as
		/// the content of the scene with that name. The window or map is therefore built only when
		/// the flow loads that scene.
		/// </summary>
		private static T Scene<T>(string name, Action build) where T : SceneStateBehaviour
		{
			T behaviour = TestGame.Asset<T>(name);
			TestGame.SetField(behaviour, "m_sceneName", name);
			Engine.SceneContent[name] = scene => build();
			return behaviour;
		}

		/// <summary>
		/// A window's state over the map, entered from the map with the window's context, its scene holding the window.
		/// </summary>
		private State AddWindow<TBehaviour, TWindow, TContext>(string name, string back) where TBehaviour : SceneStateBehaviour where TWindow : Window
		{
			State state = AddState(name, Scene<TBehaviour>(name, () => Window<TWindow>()), back);
			// The map's trigger is the asset named like the state and typed by TContext. Firing it
			// with a context, as in m_flow.Trigger("MapNode", node), enters this state with that
			// context.
			TestGame.AddTrigger(m_map, TestGame.Asset<TriggerType<TContext>>(name), name);
			return state;
		}

		/// <summary>
		/// Adds a state under the map. m_parent ties it to the map state, and the trigger asset
		/// named back leads from it to "Map"; the tests rely on this when they wait for ActiveState
		/// == m_map after closing a window.
		/// </summary>
		private State AddState(string name, StateBehaviour behaviour, string back)
		{
			State state = TestGame.AddState(m_machine, name, behaviour);
			TestGame.SetField(state, "m_parent", m_map);
			Trigger trigger = TestGame.Asset<Trigger>(back);
			TestGame.AddTrigger(state, trigger, "Map");
			trigger.name = back;
			return state;
		}

		/// <summary>
		/// A window as its scene holds it: placeholders for its parts, each button with its animator and clickable part, each colouring
		/// with its element groups.
		/// </summary>
		private static T Window<T>(Action<T> before = null) where T : Window
		{
			T window = TestGame.Make<T>(null, 3);
			// Each UberButton gets an Animator and a Button. The tests reach the Button through
			// UberButton.Button to read interactable or to invoke onClick.
			foreach (UberButton button in window.GetComponentsInChildren<UberButton>(true))
			{
				button.gameObject.AddComponent<Animator>();
				button.gameObject.AddComponent<Button>();
			}
			foreach (ElementalColouring colouring in window.GetComponentsInChildren<ElementalColouring>(true))
			{
				// Every ElementalColouring is given an empty array, not null, for each of the five
				// colours.
				TestGame.SetField(colouring, "m_elementalGameObjects", new ElementalColouring.GameObjectElementToggle
				{
					Red = new GameObject[0], Blue = new GameObject[0], Green = new GameObject[0], Yellow = new GameObject[0], Purple = new GameObject[0]
				});
			}
			// before runs ahead of SetActive(true), so its changes are in place when the window
			// becomes active.
			before?.Invoke(window);
			window.gameObject.SetActive(true);
			return window;
		}

		/// <summary>
		/// The travel window: each difficulty tab is a button, the scroll view scrolls the list of cities.
		/// </summary>
		private static TravelWindow TravelWindow()
		{
			// Each difficulty tab gets a Button, which the travel test checks is enabled on the
			// hard tab. The ScrollRect's content is pointed at the window's m_content transform.
			return Window<TravelWindow>(window =>
			{
				foreach (TravelDifficultyTab tab in window.GetComponentsInChildren<TravelDifficultyTab>(true))
				{
					tab.gameObject.AddComponent<Button>();
				}
				window.GetComponentInChildren<ScrollRect>(true).content = TestGame.GetField<RectTransform>(window, "m_content");
			});
		}

		private static MapNodeView View(MapNode node)
		{
			// Scans every MapNodeView in the scene for the one showing node, and gives null when
			// none does; StartGame and the travel test wait on that.
			return UnityEngine.Object.FindObjectsOfType<MapNodeView>().FirstOrDefault(view => view.MapNode == node);
		}

		private static Button NodeButton(MapNode node)
		{
			// Returns the Button that Window added under the view's UberButton; its interactable
			// flag shows whether the node can be entered.
			return TestGame.GetField<UberButton>(View(node), "m_button").Button;
		}

		/// <summary>
		/// Runs until the flow is in the named state, and gives its window.
		/// </summary>
		private T Shown<T>(string state) where T : Window
		{
			// Waiting on the state name alone could return before the state's scene has built its
			// window, so the window is waited for too.
			TestGame.RunUntil(() => m_flow.ActiveState.Name == state && UnityEngine.Object.FindObjectOfType<T>() != null);
			return UnityEngine.Object.FindObjectOfType<T>();
		}

		private static string Text(object owner, string field)
		{
			return TestGame.GetField<Text>(owner, field).text;
		}

		private StandInServer.MapProgress ServerMap(PlayerState player)
		{
			// Gets the server-side map progress for the player, keyed by the player's Identifier;
			// the tests read and write it directly.
			return m_server.MapOf(player.Identifier);
		}

		private static void Complete(ServiceRequest request)
		{
			// Runs a request made straight from the test, not from a button, through Wait, a
			// one-step coroutine that yields the request.
			TestGame.Run(Wait(request));
		}

		private static IEnumerator Wait(ServiceRequest request)
		{
			yield return request;
		}

		/// <summary>
		/// Writes the same value under "0:" plus each node number from first to last inclusive, so
		/// Win(server, user, 1, 2) writes "0:1" and "0:2". The numbers are 1-based as the views
		/// show them: "0:2" belongs to city.Nodes[1], whose view shows "2".
		/// </summary>
		private static void Win(StandInServer server, StandInServer.User user, int first, int last)
		{
			for (int node = first; node <= last; ++node)
			{
				server.MapOf(user.Id).Nodes["0:" + node] = 0x08 | 0x10 | 3;
			}
		}

		/// <summary>
		/// With only node 1 won, city.Nodes[1] (shown as "2") can be entered and city.Nodes[2]
		/// cannot. Entering it plays the story, then the summary with three unclaimed coin rewards,
		/// and the server records the entry under "0:2".
		/// </summary>
		[Fact]
		public void TheMapShowsTheCitysNodesAndANodeTellsItsStoryBeforeItsSummaryWithItsStarRewards()
		{
			PlayerState player = StartGame((server, user) => Win(server, user, 1, 1));
			MapCity city = player.Map.City;
			Assert.Equal("city_1", city.Definition.Identifier);
			Assert.Equal("2", Text(View(city.Nodes[1]), "m_nodeNumber"));
			Assert.True(NodeButton(city.Nodes[1]).interactable);
			Assert.False(NodeButton(city.Nodes[2]).interactable);

			NodeButton(city.Nodes[1]).onClick.Invoke();
			StoryScreen story = Shown<StoryScreen>("Story");
			TestGame.RunUntil(() => story.SpeakerName.text == "Imp");
			Assert.StartsWith("No one crosses the market", story.SpeakerText.text);
			story.Continue();
			TestGame.RunUntil(() => story.SpeakerText.text == "Then we go through.");
			story.Continue();

			MapNodeSummaryPopup summary = Shown<MapNodeSummaryPopup>("MapNode");
			Assert.Equal("NODE_2", Text(summary, "m_title"));
			MapNodeRewardPopulator[] rewards = TestGame.GetField<GameObject>(summary, "m_rewardsContainer").GetComponentsInChildren<MapNodeRewardPopulator>(true);
			Assert.Equal(3, rewards.Length);
			Assert.All(rewards, reward => Assert.Equal("Coins", Text(reward, "m_unclaimedText")));
			Assert.All(rewards, reward => Assert.True(TestGame.GetField<GameObject>(reward, "m_unclaimedContainer").activeSelf));
			// The key may appear after the summary shows, so the test waits for it before reading
			// its value.
			TestGame.RunUntil(() => ServerMap(player).Nodes.ContainsKey("0:2"));
			Assert.Equal(0x08, ServerMap(player).Nodes["0:2"]);
		}

		/// <summary>
		/// Node 2's clean-up starts from its map node and ends from its summary; node 1's starts from its summary and is
		/// collected from the map into the reward popup.
		/// </summary>
		[Fact]
		public void ACleanupStartedFromTheSummaryRefreshesItAndIsCollectedIntoTheRewardPopup()
		{
			PlayerState player = StartGame((server, user) => Win(server, user, 1, 2));
			MapNode node = player.Map.City.Nodes[0];
			MapNode second = player.Map.City.Nodes[1];
			// Clicking the second node, already won, starts its clean-up from the map; the test
			// waits until the client reports it as Cleaning.
			NodeButton(second).onClick.Invoke();
			TestGame.RunUntil(() => second.Cleaning);

			// Firing "MapNode" from the map with the first node opens its summary directly, with
			// no story in between.
			m_flow.Trigger("MapNode", node);
			MapNodeSummaryPopup summary = Shown<MapNodeSummaryPopup>("MapNode");
			GameObject cleanup = TestGame.GetField<GameObject>(summary, "m_cleanupButton");
			Assert.True(cleanup.activeSelf);
			summary.OnCleanupClicked();
			TestGame.RunUntil(() => !cleanup.activeSelf);
			Assert.NotEqual("?", Text(summary, "m_cleanupTime"));
			Assert.True(node.Cleaning);
			Assert.False(node.CleanupReady);
			// The end time must fall within a minute either side of CleanupSeconds from now.
			Assert.InRange((node.CleanupTime - DateTime.UtcNow).TotalSeconds, m_server.CleanupSeconds - 60, m_server.CleanupSeconds + 60);
			Assert.Empty(player.Map.ReadyCleanups);
			// Two clean-up starts have been paid by now, the second node's from the map and the
			// first node's from the summary: 1000 less twice CleanupPrice.
			Assert.Equal(1000 - 2 * m_server.CleanupPrice, player.Wallet.SoftCurrency);
			summary.UIOnClose();
			TestGame.RunUntil(() => m_flow.ActiveState == m_map);

			// Both clean-up end times are set to 0 on the server. The test then clicks the third
			// node and waits until both nodes turn CleanupReady on the client.
			ServerMap(player).CleanupEnds["0:1"] = 0;
			ServerMap(player).CleanupEnds["0:2"] = 0;
			NodeButton(player.Map.City.Nodes[2]).onClick.Invoke();
			TestGame.RunUntil(() => node.CleanupReady && second.CleanupReady);
			m_flow.Trigger("MapNode", second);
			// An earlier summary may still be found, so the wait also requires the summary to show
			// node number "2" before it is used.
			TestGame.RunUntil(() => (summary = UnityEngine.Object.FindObjectOfType<MapNodeSummaryPopup>()) != null && Text(summary, "m_nodeNumber") == "2");
			cleanup = TestGame.GetField<GameObject>(summary, "m_cleanupButton");
			Assert.True(cleanup.activeSelf);
			Assert.Equal("CLEANUP_READY", Text(summary, "m_cleanupTime"));
			summary.OnCleanupClicked();
			TestGame.RunUntil(() => !cleanup.activeSelf);
			Assert.True(second.CleanupFinished);
			Assert.Equal(string.Empty, Text(summary, "m_cleanupTime"));

			// Collecting from the map's hamburger takes the first node's ready clean-up and opens
			// the reward popup for it.
			UnityEngine.Object.FindObjectOfType<HamburgerCleanupCollect>().OnCollectClicked();
			CleanupRewardPopup popup = Shown<CleanupRewardPopup>("CleanupReward");
			Assert.Equal("NODE_1", Text(popup, "m_nodeName"));
			RewardPopulator reward = Assert.Single(TestGame.GetField<GameObject>(popup, "m_rewardsContainer").GetComponentsInChildren<RewardPopulator>(true));
			Assert.Equal("200", Text(reward, "m_value"));
			Assert.True(node.CleanupFinished);
			// The wallet goes from 1000 − 2 × CleanupPrice after the two starts to 1000 + 2 ×
			// CleanupPrice, a rise of 4 × CleanupPrice over the finish and the collection.
			Assert.Equal(1000 + 2 * m_server.CleanupPrice, player.Wallet.SoftCurrency);
			popup.OnCloseClicked();
			TestGame.RunUntil(() => m_flow.ActiveState == m_map);
		}

		[Fact]
		public void TravelBringsTheNextCityThenAnotherDifficultyOnClientAndServer()
		{
			// The server set-up is level 3, highest difficulty 1 and nodes 1 to 5 won. The first
			// travel moves to city 2 on the same difficulty, and the second opens the hard tab and
			// goes to its first city.
			PlayerState player = StartGame((server, user) =>
			{
				user.Level = 3;
				server.MapOf(user.Id).HighestDifficulty = 1;
				Win(server, user, 1, 5);
			});
			MapZonePopulator zone = UnityEngine.Object.FindObjectOfType<MapZonePopulator>();
			Assert.True(zone.NextCityContainer.gameObject.activeSelf);
			zone.NextCityButton.Button.onClick.Invoke();
			TravelWindow travel = Shown<TravelWindow>("Travel");
			// Entry index 1 is the second city in the list.
			TravelLocationEntry second = TestGame.GetField<List<TravelLocationEntry>>(travel, "m_locationEntries")[1];
			Assert.True(TestGame.GetField<UberButton>(second, "m_travelButton").Button.interactable);
			second.OnTravelClicked();
			TestGame.RunUntil(() => m_flow.ActiveState == m_map && player.Map.City.Definition.CityIndex == 2 && player.Map.City.Nodes.TrueForAll(node => View(node) != null));
			// Node numbers run on across cities: city 2's first node shows "6", after the five
			// nodes won in city 1.
			Assert.Equal("6", Text(View(player.Map.City.Nodes[0]), "m_nodeNumber"));
			Assert.True(player.Map.City.Nodes[0].Unlocked);
			Assert.Equal(2, ServerMap(player).City);
			PlayerCityMapProgress progress;
			Assert.True(player.Map.GetProgressForCity(MapDifficulty.Normal, 1, out progress));
			// The 15 stars equal the five won nodes times the low value 3 that Win writes for
			// each.
			Assert.Equal(15, progress.Stars);
			Assert.True(progress.LastNodePlayed);
			Assert.Same(player.Map.City.Definition, player.Map.HighestUnlockedCity(MapDifficulty.Normal));

			m_flow.Trigger("Travel");
			travel = Shown<TravelWindow>("Travel");
			TravelDifficultyTab hard = TestGame.GetField<TravelDifficultyTab>(travel, "m_hardTab");
			Assert.True(hard.GetComponent<Button>().enabled);
			hard.OnTabClicked();
			TravelLocationEntry first = TestGame.GetField<List<TravelLocationEntry>>(travel, "m_locationEntries")[0];
			// Once the hard tab is clicked, entry 0 of m_locationEntries is the first city of the
			// hard list.
			Assert.Equal(MapDifficulty.Hard, first.Difficulty);
			first.OnTravelClicked();
			TestGame.RunUntil(() => m_flow.ActiveState == m_map && player.Map.CurrentDifficulty == MapDifficulty.Hard && player.Map.City.Nodes.TrueForAll(node => View(node) != null));
			Assert.Equal("hard_node_1", player.Map.City.Nodes[0].Definition.Identifier);
			// On hard the numbering starts again at "1", and the server's City and Difficulty both
			// read 1.
			Assert.Equal("1", Text(View(player.Map.City.Nodes[0]), "m_nodeNumber"));
			Assert.Equal(1, ServerMap(player).City);
			Assert.Equal(1, ServerMap(player).Difficulty);
		}

		[Fact]
		public void NodesOpenInOrderAndOnlyThreeStarsOpenACleanup()
		{
			// Logs in with no nodes won. It then writes node 1 with low value 3 and node 2 with
			// low value 2 on the server, and takes the map back through a NodeStart request for
			// the third node.
			PlayerState player = StartGame();
			MapCity city = player.Map.City;
			Assert.Same(city.Nodes[0], city.CurrentNode);
			Assert.False(city.Nodes[1].Unlocked);

			Win(m_server, TestGame.ServerUser(m_server), 1, 1);
			ServerMap(player).Nodes["0:2"] = 0x08 | 0x10 | 2;
			// The request is made directly, so the flow takes no part in it.
			Complete(MM.Online.Requests.Map.NodeStart(city.Nodes[2]));
			Assert.Same(city.Nodes[2], city.CurrentNode);
			Assert.False(city.Nodes[3].Unlocked);
			// Stars are 5 = 3 + 2 from the two nodes' low values. Only the node written with 3 can
			// start a clean-up, and node 2's rewards mask reads 4.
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

		/// <summary>
		/// Raycasts the view's raycaster at screen point (0, 0) and returns true when anything is
		/// hit, that is, when the overlay catches the press instead of letting it through.
		/// </summary>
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
			// The tutorial manager is initialised after login and before the flow starts.
			MelriLor.Core.Singleton<TutorialManager>.Instance.Init();
			FlowMachine machine = TestGame.Asset<FlowMachine>("Flow");
			// The Map and PlayerMonster states have no behaviour. Entering the node from the popup
			// is expected to reach the PlayerMonster state through the trigger added from Map.
			State map = TestGame.AddState(machine, "Map", null);
			State crew = TestGame.AddState(machine, "PlayerMonster", null);
			TestGame.AddTrigger(map, TestGame.Asset<Trigger>("PlayerMonster"), "PlayerMonster");
			WindowFlow flow = TestGame.StartFlow(machine, "Map");
			TestGame.Make<WindowManager>().gameObject.SetActive(true);
			TutorialView view = TestGame.Make<TutorialView>();
			view.Darkenator.transform.SetParent(view.Raycaster.transform, false);
			view.gameObject.SetActive(true);
			TestGame.RunUntil(() => flow.ActiveState == map);

			// The summary popup is built by hand with the same empty colour groups as
			// MapTests.Window uses, but no Button is added to its UberButtons.
			MapNodeSummaryPopup popup = TestGame.Make<MapNodeSummaryPopup>(null, 3);
			foreach (ElementalColouring colouring in popup.GetComponentsInChildren<ElementalColouring>(true))
			{
				TestGame.SetField(colouring, "m_elementalGameObjects", new ElementalColouring.GameObjectElementToggle
				{
					Red = new GameObject[0], Blue = new GameObject[0], Green = new GameObject[0], Yellow = new GameObject[0], Purple = new GameObject[0]
				});
			}
			// The popup's WindowFlow is set to the machine whose PlayerMonster state the test
			// waits for after accepting.
			popup.WindowFlow = machine;
			GameObject enter = TestGame.GetField<GameObject>(popup, "m_enterButton");
			// The enter button becomes the step's TutorialObject, using its own RectTransform, and
			// the step's dialogue is cut down to one key.
			TutorialObject target = enter.AddComponent<TutorialObject>();
			target.RectTransform = (RectTransform)enter.transform;
			TutorialStep step = TestGame.Asset<TutorialStep>("NodeSummaryEnter");
			step.DialogueKeys = new List<string> { "TUTORIAL_ENTER" };
			// The object stays inactive while the trigger's popup, step and target fields are set.
			// Unity does not run Awake or OnEnable on an inactive object, so the component first
			// wakes with its fields in place.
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
			Assert.True(NUF.FirstBattle());
			popup.Show(node);
			Assert.True(view.Viewing);
			Assert.True(MelriLor.Core.Singleton<BackButtonHandler>.Instance.ModalLock);
			// The next button is checked only after the delay panel has hidden.
			TestGame.RunUntil(() => !view.DelayPanel.activeSelf);
			Assert.True(view.NextButton.activeSelf);
			view.Click();
			// With the dialogue clicked away the raycaster can block. A press at (0, 0) hits the
			// overlay when enter is moved to (1000, 1000), and hits nothing when enter is back at
			// the origin, so only presses over enter get through.
			Assert.True(view.Raycaster.CanBlock);
			enter.transform.position = new Vector3(1000f, 1000f, 0f);
			Assert.True(PressReachesOverlay(view));
			enter.transform.position = Vector3.zero;
			Assert.False(PressReachesOverlay(view));
			// Blocked presses leave the flow on the map.
			Assert.Same(map, flow.ActiveState);

			// Accepting closes the tutorial view, marks the step executed, releases the back
			// button's modal lock, puts the node into BattleContext, and moves the flow to the
			// PlayerMonster state.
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
			// The alias goes through NameEntry.UpdateAlias into the server user's private state
			// under "alias", after which HasAliasBeenEntered turns true.
			TestGame.Run(NameEntry.UpdateAlias("Ember"));
			Assert.True(NameEntry.HasAliasBeenEntered());
			Assert.Equal("Ember", TestGame.ServerUser(m_server).PrivateState["alias"]);
		}
	}
}
