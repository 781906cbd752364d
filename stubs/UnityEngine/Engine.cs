// Not a Unity type: the stand-in's own frame loop (what the Unity player does each frame), which the host and the
// tests drive: Start, Update, Invoke, coroutines, LateUpdate, end of frame, then deferred destroys. Also UnityEngine.Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<Behaviour> s_behaviours = new List<Behaviour>();
		internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> s_destroyLater = new List<KeyValuePair<Object, float>>();
		static readonly List<Object> s_destroyAtEndOfFrame = new List<Object>();
		static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();

		/// <summary>Simulated seconds per frame.</summary>
		public static float FrameTime = 1f / 60f;

		/// <summary>Real milliseconds each frame sleeps, so that simulated time does not outrun real I/O by too much.</summary>
		public static int FrameSleepMilliseconds = 1;

		/// <summary>Exceptions thrown by the game's code inside the loop (logged, as Unity does, and kept here).</summary>
		public static readonly List<Exception> Exceptions = new List<Exception>();

		/// <summary>What a scene holds: the host (or a test) adds the root objects of a scene by its name.</summary>
		public static readonly Dictionary<string, Action<SceneManagement.Scene>> SceneContent = new Dictionary<string, Action<SceneManagement.Scene>>();

		public static bool InFrame { get; private set; }

		public static bool QuitRequested { get; internal set; }

		/// <summary>The folder that holds this run's PlayerPrefs, persistent data and cache.</summary>
		public static string DataFolder
		{
			get
			{
				string folder = Environment.GetEnvironmentVariable("UNITY_STANDIN_DATA");
				if (string.IsNullOrEmpty(folder))
				{
					folder = Path.Combine(AppContext.BaseDirectory, "standin-data");
				}
				Directory.CreateDirectory(folder);
				return folder;
			}
		}

		public static void RunFrames(int frames)
		{
			for (int i = 0; i < frames; i++)
			{
				Frame();
			}
		}

		/// <summary>Runs frames until the condition holds; false when maxFrames pass first.</summary>
		public static bool RunUntil(Func<bool> condition, int maxFrames = 60000)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (condition())
				{
					return true;
				}
				Frame();
			}
			return condition();
		}

		public static void Frame()
		{
			if (FrameSleepMilliseconds > 0)
			{
				Thread.Sleep(FrameSleepMilliseconds);
			}
			InFrame = true;
			try
			{
				Time.Advance(FrameTime);
				SceneManagement.SceneManager.ProcessPending();
				foreach (Behaviour b in s_behaviours.ToList())
				{
					if (!b.m_started && !b.m_destroyed && b.isActiveAndEnabled)
					{
						b.m_started = true;
						object result = Message(b, "Start");
						if (result is IEnumerator routine && b is MonoBehaviour mb)
						{
							mb.StartCoroutine(routine);
						}
					}
				}
				foreach (Behaviour b in Ready())
				{
					Message(b, "FixedUpdate");
				}
				foreach (Behaviour b in Ready())
				{
					Message(b, "Update");
				}
				foreach (Behaviour b in Ready())
				{
					(b as MonoBehaviour)?.RunInvocations();
				}
				ResumeCoroutines(endOfFrame: false);
				foreach (Behaviour b in Ready())
				{
					Message(b, "LateUpdate");
				}
				ResumeCoroutines(endOfFrame: true);
				foreach (KeyValuePair<Object, float> pair in s_destroyLater.ToList())
				{
					if (pair.Value <= Time.time)
					{
						s_destroyLater.Remove(pair);
						s_destroyAtEndOfFrame.Add(pair.Key);
					}
				}
			}
			finally
			{
				InFrame = false;
			}
			foreach (Object o in s_destroyAtEndOfFrame.ToList())
			{
				Object.DestroyImmediate(o);
			}
			s_destroyAtEndOfFrame.Clear();
		}

		static List<Behaviour> Ready()
		{
			return s_behaviours.Where(b => b.m_started && !b.m_destroyed && b.isActiveAndEnabled).ToList();
		}

		static void ResumeCoroutines(bool endOfFrame)
		{
			s_coroutines.RemoveAll(c => c.m_done);
			foreach (Coroutine c in s_coroutines.ToList())
			{
				if (c.Ready(endOfFrame))
				{
					c.Step();
				}
			}
		}

		/// <summary>Destroys every object and clears the loop, the time and the scenes: a fresh start for a test.</summary>
		public static void Reset()
		{
			while (GameObject.s_all.Any(go => go != null && go.transform.parent == null))
			{
				foreach (GameObject go in GameObject.s_all.ToList())
				{
					if (go != null && go.transform.parent == null)
					{
						Object.DestroyImmediate(go);
					}
				}
			}
			GameObject.s_all.Clear();
			s_behaviours.Clear();
			s_coroutines.Clear();
			s_destroyLater.Clear();
			s_destroyAtEndOfFrame.Clear();
			Exceptions.Clear();
			SceneContent.Clear();
			QuitRequested = false;
			Time.Reset();
			SceneManagement.SceneManager.Reset();
		}

		/// <summary>Calls OnApplicationPause on every live behaviour, as the player does when the app goes to the background.</summary>
		public static void SendApplicationPause(bool paused)
		{
			foreach (Behaviour b in s_behaviours.Where(b => !b.m_destroyed && b.isActiveAndEnabled).ToList())
			{
				MethodInfo m = FindMethod(b.GetType(), "OnApplicationPause");
				if (m != null && m.GetParameters().Length == 1)
				{
					Call(b, m, new object[] { paused });
				}
			}
		}

		internal static void Register(Behaviour b)
		{
			if (!s_behaviours.Contains(b))
			{
				s_behaviours.Add(b);
			}
		}

		internal static void Unregister(Behaviour b)
		{
			s_behaviours.Remove(b);
		}

		internal static void DestroyLater(Object obj, float when)
		{
			s_destroyLater.Add(new KeyValuePair<Object, float>(obj, when));
		}

		internal static void DestroyAtEndOfFrame(Object obj)
		{
			if (!s_destroyAtEndOfFrame.Contains(obj))
			{
				s_destroyAtEndOfFrame.Add(obj);
			}
		}

		internal static void ReportException(Exception e)
		{
			if (e is TargetInvocationException tie && tie.InnerException != null)
			{
				e = tie.InnerException;
			}
			Exceptions.Add(e);
			Debug.LogError(e.ToString());
		}

		/// <summary>Calls a parameterless Unity message (Awake, Start, Update, ...) if the behaviour's class declares it.</summary>
		internal static object Message(object b, string name)
		{
			MethodInfo m = FindMethod(b.GetType(), name);
			if (m == null || m.GetParameters().Length != 0)
			{
				return null;
			}
			return Call(b, m, null);
		}

		internal static object Call(object target, MethodInfo m, object[] args)
		{
			try
			{
				return m.Invoke(target, args);
			}
			catch (Exception e)
			{
				ReportException(e);
				return null;
			}
		}

		internal static MethodInfo FindMethod(Type type, string name)
		{
			string key = type.AssemblyQualifiedName + "::" + name;
			if (s_methods.TryGetValue(key, out MethodInfo found))
			{
				return found;
			}
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(ScriptableObject); t = t.BaseType)
			{
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1)
					.OrderBy(m => m.GetParameters().Length)
					.FirstOrDefault();
				if (found != null)
				{
					break;
				}
			}
			s_methods[key] = found;
			return found;
		}

		internal sealed class Invocation
		{
			public readonly MonoBehaviour Owner;
			public readonly string Method;
			public float Due;
			public readonly float Repeat;

			public Invocation(MonoBehaviour owner, string method, float due, float repeat)
			{
				Owner = owner;
				Method = method;
				Due = due;
				Repeat = repeat;
			}
		}
	}

	public static class Time
	{
		static readonly Stopwatch s_clock = Stopwatch.StartNew();
		public static float time { get; private set; }

		public static float deltaTime { get; private set; }

		public static float unscaledTime { get; private set; }

		public static float timeScale { get; set; } = 1f;

		public static int frameCount { get; private set; }

		public static float realtimeSinceStartup
		{
			get { return (float)s_clock.Elapsed.TotalSeconds; }
		}

		internal static void Advance(float frameTime)
		{
			frameCount++;
			unscaledTime += frameTime;
			deltaTime = frameTime * timeScale;
			time += deltaTime;
		}

		internal static void Reset()
		{
			time = 0f;
			deltaTime = 0f;
			unscaledTime = 0f;
			timeScale = 1f;
		}
	}
}
