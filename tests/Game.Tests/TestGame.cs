using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using Definitions;
using MelriLor.Core;
using MelriLor.FenbeLio;
using MM.Online;
using StandIn.Server;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The shared set-up: a stand-in server, the game's online objects as the Boot scene holds them, and a player logged in
	/// through the real path. Tests that use it or the engine belong in [Collection("Engine")].
	/// </summary>
	internal static class TestGame
	{
		/// <summary>
		/// Starts a stand-in server on a free port.
		/// </summary>
		internal static StandInServer StartServer()
		{
			StandInServer server = new StandInServer();
			server.Start(0);
			return server;
		}

		/// <summary>
		/// Pumps the given request managers (no engine frames) until done, at most ten seconds.
		/// </summary>
		internal static void Pump(Func<bool> done, params Action[] update)
		{
			Stopwatch clock = Stopwatch.StartNew();
			while (!done())
			{
				Assert.True(clock.Elapsed.TotalSeconds < 10, "no reply from the stand-in server");
				foreach (Action step in update)
				{
					step();
				}
				System.Threading.Thread.Sleep(5);
			}
		}

		/// <summary>
		/// Runs engine frames until done, at most ten seconds, and fails on any exception the game threw in the loop.
		/// </summary>
		internal static void RunUntil(Func<bool> done)
		{
			Stopwatch clock = Stopwatch.StartNew();
			Engine.RunUntil(() => done() || clock.Elapsed.TotalSeconds > 10 || Engine.Exceptions.Count > 0);
			Assert.Empty(Engine.Exceptions);
			Assert.True(done(), "timed out");
		}

		private static FieldInfo Field(Type type, string name)
		{
			for (; type != null; type = type.BaseType)
			{
				FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (field != null)
				{
					return field;
				}
			}
			throw new MissingFieldException(name);
		}

		/// <summary>
		/// Sets a serialized (or any) field as a scene would.
		/// </summary>
		internal static void SetField(object target, string name, object value)
		{
			Field(target.GetType(), name).SetValue(target, value);
		}

		internal static T GetField<T>(object target, string name)
		{
			return (T)Field(target.GetType(), name).GetValue(target);
		}

		/// <summary>
		/// A scene's object, inactive until the test activates it: the component with every empty serialized reference
		/// given a blank placeholder (child objects with the component the field asks for, empty lists, blank assets).
		/// </summary>
		internal static T Make<T>(string name = null, int depth = 2) where T : Component
		{
			GameObject go = new GameObject(name ?? typeof(T).Name);
			go.SetActive(false);
			T component = go.AddComponent<T>();
			Fill(component, depth);
			return component;
		}

		internal static void Fill(Component component, int depth)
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
					if (type == typeof(GameObject) && depth > 0)
					{
						f.SetValue(component, Child(component, f.Name, null, depth));
					}
					else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && (depth > 0 || component.GetComponent(type) != null))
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
					else if (typeof(IList).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface)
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

		private static GameObject Child(Component owner, string name, Type component, int depth)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(owner.transform, false);
			if (component != null)
			{
				Component added = go.AddComponent(component);
				Fill(added, depth - 1);
			}
			return go;
		}

		/// <summary>
		/// The Boot scene's online object: FenbeLioManager, RequestErrorHandler and OnlineServiceManager with their
		/// serialized fields joined, both connection configs pointing at the server; runs frames until the services
		/// are ready. The configs are used rather than the MM_SERVER_URL/FENBELIO_SERVER_URL settings: those are the
		/// whole process's and would send tests running beside these to this server.
		/// </summary>
		internal static OnlineServiceManager StartOnline(StandInServer server)
		{
			GameObject go = new GameObject("OnlineServiceManager");
			go.SetActive(false);
			FenbeLioManager fenbeLio = go.AddComponent<FenbeLioManager>();
			RequestErrorHandler errors = go.AddComponent<RequestErrorHandler>();
			OnlineServiceManager online = go.AddComponent<OnlineServiceManager>();
			SetField(online, "m_fenbelioManager", fenbeLio);
			SetField(online, "m_requestErrorHandler", errors);
			ConnectionConfig backend = ScriptableObject.CreateInstance<ConnectionConfig>();
			backend.ServerURL = server.Url;
			SetField(fenbeLio, "m_connectionConfig", backend);
			ConfigManager.Instance.GetConfig<MMConnectionConfig>().ServerURL = server.Url;
			go.SetActive(true);
			RunUntil(() => online.Ready);
			return online;
		}

		/// <summary>
		/// The Boot scene's objects the loads and the login reach (placeholders for their art) and PlatformServices.
		/// </summary>
		internal static void StartPlatform()
		{
			Make<BootLoader>().gameObject.SetActive(true);
			Make<RequestBlockerScreen>().gameObject.SetActive(true);
			Make<ResourceObjectsManager>().gameObject.SetActive(true);
			Singleton<PlatformServices>.Instance.Initialise();
		}

		/// <summary>
		/// What BootLoader does before the player can play, without its screens: Engine.Reset, a new server (a fresh data folder, so no stored user), a placeholder BootLoader, PlatformServices, the online
		/// objects, the game manifest, the monster factory, localization, then the player logged in through
		/// LoginMMServer until PlayerState holds them. setUp, if given, runs on the server's new user between the backend
		/// login and the game login, so the game login brings what it adds.
		/// </summary>
		internal static StandInServer Start(Action<StandInServer, StandInServer.User> setUp = null)
		{
			if (GameManifest.Instance != null)
			{
				GameManifest.Reset();
			}
			Field(typeof(MonsterFactory), "m_loaded").SetValue(null, false);
			Engine.Reset();
			StandInServer server = StartServer();
			Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
			OnlineServiceManager.DeleteStoredUser();
			StartPlatform();
			StartOnline(server);
			LoginMMServer login = MonsterMasterUser.Login();
			bool done = false;
			Singleton<PlayerState>.Instance.StartCoroutine(Boot(server, setUp, login, () => done = true));
			RunUntil(() => done);
			Assert.True(login.IsSuccessful, "login failed");
			Assert.Same(Singleton<PlayerState>.Instance, login.Player);
			return server;
		}

		private static IEnumerator Boot(StandInServer server, Action<StandInServer, StandInServer.User> setUp, LoginMMServer login, Action done)
		{
			yield return GameManifest.Load();
			yield return Singleton<MonsterFactory>.Instance.Load();
			yield return Singleton<Localization>.Instance.InitialiseAsync();
			FenbeLioLogin backend = MonsterMasterUser.FenbeLioLogin();
			yield return backend;
			if (setUp != null && backend.IsSuccessful)
			{
				setUp(server, server.FindUser(backend.User.FenbeLioID));
			}
			yield return login;
			done();
		}

		/// <summary>
		/// A named asset, as the project holds it.
		/// </summary>
		internal static T Asset<T>(string name) where T : ScriptableObject
		{
			T asset = ScriptableObject.CreateInstance<T>();
			asset.name = name;
			return asset;
		}

		/// <summary>
		/// A state of the flow asset, as the game's asset holds it: in the machine, with its behaviour and a plain
		/// trigger to each state named in next.
		/// </summary>
		internal static T AddState<T>(FlowMachine machine, string name, StateBehaviour behaviour, params string[] next) where T : State
		{
			T state = Asset<T>(name);
			SetField(state, "m_parent", machine);
			SetField(state, "m_behaviour", behaviour);
			machine.AddState(state);
			foreach (string to in next)
			{
				AddTrigger(state, Asset<Trigger>(to), to);
			}
			return state;
		}

		internal static State AddState(FlowMachine machine, string name, StateBehaviour behaviour, params string[] next)
		{
			return AddState<State>(machine, name, behaviour, next);
		}

		internal static void AddTrigger(State from, Trigger trigger, string destination)
		{
			trigger.Construct(from, destination);
			GetField<List<Trigger>>(from, "m_triggers").Add(trigger);
		}

		/// <summary>
		/// The scene's WindowFlow on the flow asset; its Awake enters the first state.
		/// </summary>
		internal static WindowFlow StartFlow(FlowMachine machine, string first)
		{
			WindowFlow windows = Make<WindowFlow>();
			SetField(windows, "m_flowAsset", machine);
			SetField(windows, "m_defaultState", first);
			windows.gameObject.SetActive(true);
			return windows;
		}

		/// <summary>
		/// A reply's data tree from key, value pairs.
		/// </summary>
		internal static Dictionary<string, object> Tree(params object[] pairs)
		{
			var tree = new Dictionary<string, object>();
			for (int i = 0; i < pairs.Length; i += 2)
			{
				tree[(string)pairs[i]] = pairs[i + 1];
			}
			return tree;
		}

		internal static PlayerState Player
		{
			get { return Singleton<PlayerState>.Instance; }
		}

		internal static StandInServer.User ServerUser(StandInServer server)
		{
			return server.Users.Find(u => u.LoggedInToGame);
		}

		/// <summary>
		/// Runs one of the game's requests (or any coroutine) on the player's object until it ends.
		/// </summary>
		internal static void Run(IEnumerator routine)
		{
			bool done = false;
			Player.StartCoroutine(Wrap(routine, () => done = true));
			RunUntil(() => done);
		}

		private static IEnumerator Wrap(IEnumerator routine, Action done)
		{
			yield return routine;
			done();
		}

		/// <summary>
		/// The host's scenes as the program lays them out, run until the boot has loaded and its decision has left the
		/// Boot state (a new player is in the first battle). With no server: a new server
		/// and a fresh data folder, so a new player; with one: the same device started again after Engine.Reset.
		/// </summary>
		internal static StandInServer StartHost(StandInServer server = null)
		{
			if (GameManifest.Instance != null)
			{
				GameManifest.Reset();
			}
			Field(typeof(MonsterFactory), "m_loaded").SetValue(null, false);
			Engine.Reset();
			if (server == null)
			{
				server = StartServer();
				Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
				OnlineServiceManager.DeleteStoredUser();
			}
			Program.LoadScenes(server.Url);
			RunUntil(() => SceneSingleton<BootLoader>.Exists && SceneSingleton<BootLoader>.Instance.IsLoaded);
			RunUntil(() => WindowFlow.Instance.ActiveState.Name != "Boot");
			return server;
		}

		/// <summary>
		/// A screen as its prefab holds it, active: Make's placeholders five levels deep, each UberButton on its Button and
		/// Animator, each ElementalColouring with no objects to toggle, and what prefab sets before it wakes (hidden panels,
		/// list entries) done by prefab; the scene's
		/// WindowManager, AudioTriggerManager, TutorialView and SwipePagingSingleton beside it.
		/// </summary>
		internal static T Screen<T>(Action<T> prefab = null) where T : Component
		{
			if (!SceneSingleton<WindowManager>.Exists)
			{
				Make<WindowManager>().gameObject.SetActive(true);
				Make<AudioTriggerManager>().gameObject.SetActive(true);
				Make<TutorialView>().gameObject.SetActive(true);
				Make<SwipePagingSingleton>().gameObject.SetActive(true);
			}
			T screen = Make<T>(null, 5);
			foreach (UberButton button in screen.GetComponentsInChildren<UberButton>(true))
			{
				button.gameObject.AddComponent<Animator>();
				button.gameObject.AddComponent<UnityEngine.UI.Button>();
			}
			foreach (ElementalColouring colouring in screen.GetComponentsInChildren<ElementalColouring>(true))
			{
				SetField(colouring, "m_elementalGameObjects", new ElementalColouring.GameObjectElementToggle
				{
					Red = new GameObject[0], Blue = new GameObject[0], Green = new GameObject[0], Yellow = new GameObject[0], Purple = new GameObject[0]
				});
			}
			prefab?.Invoke(screen);
			screen.gameObject.SetActive(true);
			return screen;
		}

		/// <summary>
		/// A WindowFlow entered at a blank "Map" with a trigger to each screen's blank state (a TriggerType asset for a
		/// screen entered with a context), each with a plain trigger back to "Map".
		/// </summary>
		internal static WindowFlow MapFlow(params Trigger[] screens)
		{
			FlowMachine machine = ScriptableObject.CreateInstance<FlowMachine>();
			State map = AddState(machine, "Map", null);
			foreach (Trigger screen in screens)
			{
				AddState(machine, screen.name, null, "Map");
				AddTrigger(map, screen, screen.name);
			}
			WindowFlow flow = StartFlow(machine, "Map");
			RunUntil(() => flow.ActiveState == map);
			return flow;
		}
	}
}
