using System;
using System.Collections;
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
	/// through the real path. Tests that use the engine or the server settings belong in [Collection("Engine")].
	/// </summary>
	internal static class TestGame
	{
		/// <summary>
		/// Starts a stand-in server on a free port; with pointGameAtIt, the game's settings send both clients to it.
		/// </summary>
		internal static StandInServer StartServer(bool pointGameAtIt = true)
		{
			StandInServer server = new StandInServer();
			server.Start(0);
			if (pointGameAtIt)
			{
				Environment.SetEnvironmentVariable(MMRequestManager.c_serverUrlSetting, server.Url);
				Environment.SetEnvironmentVariable(ConnectionConfig.c_serverUrlSetting, server.Url);
			}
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
				if (depth > 1)
				{
					Fill(added, depth - 1);
				}
			}
			return go;
		}

		/// <summary>
		/// The Boot scene's online object: FenbeLioManager, RequestErrorHandler and OnlineServiceManager with their
		/// serialized fields joined; runs frames until the services are ready.
		/// </summary>
		internal static OnlineServiceManager StartOnline()
		{
			GameObject go = new GameObject("OnlineServiceManager");
			go.SetActive(false);
			FenbeLioManager fenbeLio = go.AddComponent<FenbeLioManager>();
			RequestErrorHandler errors = go.AddComponent<RequestErrorHandler>();
			OnlineServiceManager online = go.AddComponent<OnlineServiceManager>();
			SetField(online, "m_fenbelioManager", fenbeLio);
			SetField(online, "m_requestErrorHandler", errors);
			SetField(online, "m_monsterMastersConnConfig", ScriptableObject.CreateInstance<MMConnectionConfig>());
			go.SetActive(true);
			RunUntil(() => online.Ready);
			return online;
		}

		/// <summary>
		/// What BootLoader does before the player can play, without its screens: Engine.Reset, a new server the game
		/// points at (a fresh data folder, so no stored user), a placeholder BootLoader, PlatformServices, the online
		/// objects, the game manifest, the monster factory, localization, then the player logged in through
		/// LoginMMServer until PlayerState holds them.
		/// </summary>
		internal static StandInServer Start()
		{
			Engine.Reset();
			StandInServer server = StartServer();
			Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
			OnlineServiceManager.DeleteStoredUser();
			Make<BootLoader>().gameObject.SetActive(true);
			Make<RequestBlockerScreen>().gameObject.SetActive(true);
			Make<ResourceObjectsManager>().gameObject.SetActive(true);
			Singleton<PlatformServices>.Instance.Initialise();
			StartOnline();
			LoginMMServer login = MonsterMasterUser.Login();
			bool done = false;
			Singleton<PlayerState>.Instance.StartCoroutine(Boot(login, () => done = true));
			RunUntil(() => done);
			Assert.True(login.IsSuccessful, "login failed");
			Assert.Same(Singleton<PlayerState>.Instance, login.Player);
			return server;
		}

		private static IEnumerator Boot(LoginMMServer login, Action done)
		{
			yield return GameManifest.Load();
			yield return Singleton<MonsterFactory>.Instance.Load();
			yield return Singleton<Localization>.Instance.InitialiseAsync();
			yield return login;
			done();
		}

		internal static PlayerState Player
		{
			get { return Singleton<PlayerState>.Instance; }
		}

		internal static StandInServer.User ServerUser(StandInServer server)
		{
			return server.Users.Find(u => u.LoggedInToGame) ?? server.Users[0];
		}
	}
}
