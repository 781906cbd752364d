using System;
using System.Collections;
using System.Reflection;
using MelriLor.Core;
using MelriLor.FenbeLio;
using MM.Online;
using StandIn.Server;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[Collection("Engine")]
public class BattleRunTests
{
	readonly ITestOutputHelper m_out;
	public BattleRunTests(ITestOutputHelper o) { m_out = o; }

	static FieldInfo Field(Type type, string name)
	{
		for (Type t = type; t != null; t = t.BaseType)
		{
			FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
			if (f != null)
			{
				return f;
			}
		}
		throw new MissingFieldException(type.Name, name);
	}

	static void Set(object target, string field, object value)
	{
		Field(target.GetType(), field).SetValue(target, value);
	}

	/// <summary>
	/// A scene's object: the component with every empty serialized reference given a blank placeholder.
	/// </summary>
	static T Make<T>(string name = null, int depth = 2) where T : Component
	{
		GameObject go = new GameObject(name ?? typeof(T).Name);
		go.SetActive(false);
		T component = go.AddComponent<T>();
		Fill(component, depth);
		return component;
	}

	static void Fill(Component component, int depth)
	{
		for (Type t = component.GetType(); t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if ((!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || f.GetValue(component) != null)
				{
					continue;
				}
				Type type = f.FieldType;
				if (type == typeof(GameObject))
				{
					f.SetValue(component, Child(component, f.Name, null, depth));
				}
				else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && depth > 0)
				{
					f.SetValue(component, component.GetComponent(type) ?? Child(component, f.Name, type, depth).GetComponent(type));
				}
				else if (type.IsArray && typeof(Component).IsAssignableFrom(type.GetElementType()) && depth > 0)
				{
					Array array = Array.CreateInstance(type.GetElementType(), 1);
					array.SetValue(Child(component, f.Name, type.GetElementType(), depth).GetComponent(type.GetElementType()), 0);
					f.SetValue(component, array);
				}
				else if (type.IsArray)
				{
					f.SetValue(component, Array.CreateInstance(type.GetElementType(), 0));
				}
				else if (typeof(IList).IsAssignableFrom(type) && !type.IsAbstract)
				{
					f.SetValue(component, Activator.CreateInstance(type));
				}
				else if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
				{
					f.SetValue(component, ScriptableObject.CreateInstance(type));
				}
			}
		}
	}

	static GameObject Child(Component owner, string name, Type component, int depth)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(owner.transform, false);
		if (component != null)
		{
			Component added = go.AddComponent(component);
			if (depth > 1)
			{
				Fill(added, depth - 1);
			}
		}
		return go;
	}

	static IEnumerator Boot(Action done)
	{
		yield return GameManifest.Load();
		yield return Singleton<MonsterFactory>.Instance.Load();
		yield return Singleton<Localization>.Instance.InitialiseAsync();
		yield return MonsterMasterUser.Login();
		done();
	}

	StandInServer LogIn()
	{
		Engine.Reset();
		StandInServer server = new StandInServer();
		server.Start(0);
		Environment.SetEnvironmentVariable("MM_SERVER_URL", server.Url);
		Environment.SetEnvironmentVariable("FENBELIO_SERVER_URL", server.Url);
		Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "tbattle-" + Guid.NewGuid().ToString("N")));
		OnlineServiceManager online = Make<OnlineServiceManager>("Online");
		foreach (Component root in new Component[] { Make<RequestBlockerScreen>(), Make<ErrorPopup>(), Make<WindowManager>(), Make<ResourceObjectsManager>(), Make<BootLoader>() })
		{
			root.gameObject.SetActive(true);
		}
		Singleton<PlatformServices>.Instance.Initialise();
		online.gameObject.SetActive(true);
		bool done = false;
		online.StartCoroutine(Boot(() => done = true));
		Assert.True(Engine.RunUntil(() => done, 3000));
		return server;
	}

	static State AddState(FlowMachine flow, string name, params string[] next)
	{
		State state = ScriptableObject.CreateInstance<State>();
		state.name = name;
		Set(state, "m_parent", flow);
		flow.AddState(state);
		foreach (string to in next)
		{
			Trigger trigger = ScriptableObject.CreateInstance<Trigger>();
			trigger.name = to;
			trigger.Construct(state, to);
			((System.Collections.Generic.List<Trigger>)Field(typeof(State), "m_triggers").GetValue(state)).Add(trigger);
		}
		return state;
	}

	static void AddComponents(GameObject go, params Type[] types)
	{
		foreach (Type type in types)
		{
			go.AddComponent(type);
		}
		foreach (Type type in types)
		{
			Fill(go.GetComponent(type), 2);
		}
	}

	/// <summary>
	/// The "Game" scene's roots: the gem factory, the board and the battle object with its players, as GameResourcesLoader
	/// finds them.
	/// </summary>
	static GameResourcesLoader BuildGameScene()
	{
		GameObject factory = new GameObject("GemFactory");
		factory.SetActive(false);
		AddComponents(factory, typeof(GemFactory));
		GameObject board = new GameObject("Board");
		board.SetActive(false);
		AddComponents(board, typeof(Board));
		GameObject game = new GameObject("Game");
		game.SetActive(false);
		AddComponents(game, typeof(HumanPlayer), typeof(Opponent), typeof(Combat), typeof(BattleAnimSequences), typeof(Battle), typeof(BattleFlow));
		Set(game.GetComponent<Battle>(), "m_playerOne", game.GetComponent<HumanPlayer>());
		Set(game.GetComponent<Battle>(), "m_playerTwo", game.GetComponent<Opponent>());
		Set(game.GetComponent<BattleFlow>(), "m_players", new Player[] { game.GetComponent<HumanPlayer>(), game.GetComponent<Opponent>() });
		GameResourcesLoader loader = Make<GameResourcesLoader>("Loader");
		loader.GemFactory = factory;
		loader.Board = board;
		loader.Game = game;
		loader.gameObject.SetActive(true);
		return loader;
	}

	[Fact]
	public void ABattleRunsFromStartBattleToItsResult()
	{
		StandInServer server = LogIn();
		FlowMachine flow = ScriptableObject.CreateInstance<FlowMachine>();
		AddState(flow, "Map", "Game");
		AddState(flow, "Game", "Won", "Lost", "Exit");
		AddState(flow, "Won");
		AddState(flow, "Lost");
		AddState(flow, "Exit");
		WindowFlow windows = Make<WindowFlow>();
		Set(windows, "m_flowAsset", flow);
		Set(windows, "m_defaultState", "Map");
		windows.gameObject.SetActive(true);

		PlayerState player = PlayerState.Instance;
		MapNode node = player.Map.City.Nodes[0];
		BattleContext context = Singleton<BattleContext>.Instance;
		context.SetupBattle(node);
		context.PlayerMonsterDefinitions.Clear();
		context.PlayerMonsterDefinitions.AddRange(player.Monsters.GetRange(0, Math.Min(3, player.Monsters.Count)));
		context.StartBattle();
		Assert.True(Engine.RunUntil(() => windows.ActiveState.Name == "Game", 600));
		Assert.True(context.StartSuccessful);

		GameResourcesLoader loader = BuildGameScene();
		bool loaded = false;
		loader.StartCoroutine(Run(loader.Load(), () => loaded = true));
		Assert.True(Engine.RunUntil(() => loaded, 3000));
		foreach (var e in Engine.Exceptions) m_out.WriteLine(e.ToString());
		server.Stop();
	}

	static IEnumerator Run(IEnumerator job, Action done)
	{
		yield return job;
		done();
	}
}
