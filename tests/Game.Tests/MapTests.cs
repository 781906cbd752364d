using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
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
	[CollectionDefinition("EngineAlone", DisableParallelization = true)]
	public class EngineAloneCollection { }

	[Collection("EngineAlone")]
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

		private readonly StandInServer m_server = new StandInServer();
		private WindowFlow m_flow;
		private MapNodeRecorder m_nodeState;
		private CleanupRecorder m_cleanupState;

		public MapTests()
		{
			Engine.Reset();
			m_server.Start(0);
			Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "maptests-" + Guid.NewGuid().ToString("N")));
			Set(typeof(OnlineServiceManager), null, "s_instance", null);
			Set(typeof(OnlineServiceManager), null, "s_gameObject", null);
		}

		public void Dispose()
		{
			m_server.Stop();
			Engine.Reset();
		}

		private static void Set(Type type, object target, string field, object value)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (f != null)
				{
					f.SetValue(target, value);
					return;
				}
			}
			throw new MissingFieldException(type.Name, field);
		}

		private static void Set(object target, string field, object value)
		{
			Set(target.GetType(), target, field, value);
		}

		private static T Asset<T>(string name) where T : ScriptableObject
		{
			T asset = ScriptableObject.CreateInstance<T>();
			asset.name = name;
			return asset;
		}

		private static void Run(IEnumerator routine)
		{
			bool done = false;
			new GameObject("runner").AddComponent<Runner>().StartCoroutine(Then(routine, () => done = true));
			Assert.True(Engine.RunUntil(() => done, 3000), "the coroutine did not end");
		}

		private static IEnumerator Then(IEnumerator routine, Action done)
		{
			yield return routine;
			done();
		}

		public class Runner : MonoBehaviour { }

		private static State AddState(FlowMachine machine, string name, StateBehaviour behaviour)
		{
			State state = Asset<State>(name);
			Set(state, "m_parent", machine);
			Set(state, "m_behaviour", behaviour);
			machine.AddState(state);
			return state;
		}

		private static void AddTrigger(State from, Trigger trigger, string destination)
		{
			trigger.Construct(from, destination);
			((List<Trigger>)typeof(State).GetField("m_triggers", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(from)).Add(trigger);
		}

		/// <summary>
		/// What the Boot scene and the loader give the map: the online services and the player state, the game
		/// manifest with the databases the map reads, the window flow on "Map", and the player logged in.
		/// </summary>
		private PlayerState StartGame()
		{
			GameObject online = new GameObject("Online");
			online.SetActive(false);
			OnlineServiceManager services = online.AddComponent<OnlineServiceManager>();
			MelriLor.FenbeLio.ConnectionConfig backend = Asset<MelriLor.FenbeLio.ConnectionConfig>("Backend");
			backend.ServerURL = m_server.Url;
			Set(services, "m_requestErrorHandler", online.GetComponent<RequestErrorHandler>());
			MelriLor.FenbeLio.FenbeLioManager fenbeLio = online.AddComponent<MelriLor.FenbeLio.FenbeLioManager>();
			Set(fenbeLio, "m_connectionConfig", backend);
			Set(services, "m_fenbelioManager", fenbeLio);
			new GameObject("Resources").AddComponent<ResourceObjectsManager>();
			MelriLor.Core.Singleton<PlatformServices>.Instance.Initialise();
			Environment.SetEnvironmentVariable("MM_SERVER_URL", m_server.Url);
			online.SetActive(true);
			Environment.SetEnvironmentVariable("MM_SERVER_URL", null);

			WWW request = new WWW("file://" + Application.streamingAssetsPath + "/game");
			Assert.True(Engine.RunUntil(() => request.isDone, 600));
			GameManifest manifest = (GameManifest)request.assetBundle.LoadAssetAsync("Game", typeof(GameManifest)).asset;
			Set(typeof(GameManifest), null, "s_instance", manifest);
			manifest.Payloads.Initialise();
			Run(manifest.Database.Retain());
			Set(typeof(MonsterFactory), null, "m_loaded", false);
			Run(MelriLor.Core.Singleton<MonsterFactory>.Instance.Load());
			Run(manifest.Map.Retain());
			Run(manifest.Pricing.Retain());
			Run(manifest.StoryDatabase.Retain());

			FlowMachine machine = Asset<FlowMachine>("Flow");
			State map = AddState(machine, "Map", null);
			m_nodeState = Asset<MapNodeRecorder>("MapNode");
			m_cleanupState = Asset<CleanupRecorder>("CleanupReward");
			AddState(machine, "MapNode", m_nodeState);
			AddState(machine, "Story", Asset<StoryRecorder>("Story"));
			AddState(machine, "CleanupReward", m_cleanupState);
			AddTrigger(map, Asset<TriggerType<MapNode>>("MapNode"), "MapNode");
			AddTrigger(map, Asset<TriggerType<StoryScreenContext>>("Story"), "Story");
			AddTrigger(map, Asset<TriggerType<MapService.CleanupRewardResponse>>("CleanupReward"), "CleanupReward");
			GameObject flowObject = new GameObject("WindowFlow");
			flowObject.SetActive(false);
			m_flow = flowObject.AddComponent<WindowFlow>();
			Set(m_flow, "m_flowAsset", machine);
			Set(m_flow, "m_defaultState", "Map");
			flowObject.SetActive(true);

			LoginMMServer login = MonsterMasterUser.Login();
			m_flow.StartCoroutine(login);
			Assert.True(Engine.RunUntil(() => login.IsComplete, 3000), "no login");
			Assert.True(login.IsSuccessful);
			Assert.True(Engine.RunUntil(() => m_flow.ActiveState == map, 100));
			Engine.Exceptions.Clear();
			return login.Player;
		}

		private StandInServer.MapProgress ServerMap(PlayerState player)
		{
			return m_server.MapOf(player.Identifier);
		}

		private static void Complete(ServiceRequest request)
		{
			Run(Wait(request));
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
	}
}
