// Stand-in for UnityEngine.SceneManagement (Unity engine): scenes are empty unless the host registered their
// root objects in Engine.SceneContent; loading builds them, unloading destroys their roots.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1
	}

	public struct Scene
	{
		internal int m_handle;

		public string name
		{
			get { return SceneManager.Info(this)?.Name; }
		}

		public int buildIndex
		{
			get { return SceneManager.Info(this)?.BuildIndex ?? -1; }
		}

		public bool isLoaded
		{
			get { return SceneManager.Info(this)?.Loaded ?? false; }
		}

		public bool IsValid()
		{
			return SceneManager.Info(this) != null;
		}

		public GameObject[] GetRootGameObjects()
		{
			int h = m_handle;
			return GameObject.s_all.Where(g => g != null && g.transform.parent == null && g.m_scene.m_handle == h).ToArray();
		}

		public override bool Equals(object obj)
		{
			return obj is Scene other && other.m_handle == m_handle;
		}

		public override int GetHashCode()
		{
			return m_handle;
		}

		public static bool operator ==(Scene a, Scene b)
		{
			return a.m_handle == b.m_handle;
		}

		public static bool operator !=(Scene a, Scene b)
		{
			return a.m_handle != b.m_handle;
		}
	}

	public static class SceneManager
	{
		internal sealed class SceneInfo
		{
			public int Handle;
			public string Name;
			public int BuildIndex;
			public bool Loaded;
		}

		static readonly List<SceneInfo> s_scenes = new List<SceneInfo>();
		static readonly Dictionary<string, int> s_buildIndices = new Dictionary<string, int>();
		static readonly List<KeyValuePair<AsyncOperation, Action>> s_pending = new List<KeyValuePair<AsyncOperation, Action>>();
		static int s_nextHandle;
		static Scene s_active;
		static Scene s_dontDestroyOnLoad;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		internal static SceneInfo Info(Scene scene)
		{
			return s_scenes.FirstOrDefault(s => s.Handle == scene.m_handle);
		}

		public static Scene GetActiveScene()
		{
			if (s_active.m_handle == 0)
			{
				s_active = NewScene("Untitled");
			}
			return s_active;
		}

		public static bool SetActiveScene(Scene scene)
		{
			if (!scene.isLoaded)
			{
				return false;
			}
			s_active = scene;
			return true;
		}

		public static Scene GetSceneByName(string name)
		{
			SceneInfo info = s_scenes.LastOrDefault(s => s.Name == name && s.Loaded);
			return new Scene { m_handle = info == null ? 0 : info.Handle };
		}

		public static void LoadScene(string sceneName)
		{
			LoadScene(sceneName, LoadSceneMode.Single);
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			Load(sceneName, mode);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			return LoadSceneAsync(sceneName, LoadSceneMode.Single);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			var op = new AsyncOperation();
			op.m_progress = 0.9f;
			s_pending.Add(new KeyValuePair<AsyncOperation, Action>(op, () => Load(sceneName, mode)));
			return op;
		}

		public static bool UnloadScene(string sceneName)
		{
			return Unload(GetSceneByName(sceneName));
		}

		public static bool UnloadScene(int sceneBuildIndex)
		{
			SceneInfo info = s_scenes.LastOrDefault(s => s.BuildIndex == sceneBuildIndex && s.Loaded);
			return info != null && Unload(new Scene { m_handle = info.Handle });
		}

		public static bool UnloadScene(Scene scene)
		{
			return Unload(scene);
		}

		internal static void ProcessPending()
		{
			foreach (KeyValuePair<AsyncOperation, Action> pair in s_pending.ToList())
			{
				if (!pair.Key.allowSceneActivation)
				{
					continue;
				}
				s_pending.Remove(pair);
				pair.Value();
				pair.Key.Complete();
			}
		}

		internal static void MoveToDontDestroyOnLoad(GameObject root)
		{
			if (s_dontDestroyOnLoad.m_handle == 0)
			{
				s_dontDestroyOnLoad = NewScene("DontDestroyOnLoad");
				Info(s_dontDestroyOnLoad).BuildIndex = -1;
			}
			root.m_scene = s_dontDestroyOnLoad;
		}

		internal static void Reset()
		{
			s_scenes.Clear();
			s_pending.Clear();
			s_active = default(Scene);
			s_dontDestroyOnLoad = default(Scene);
		}

		static Scene NewScene(string name)
		{
			if (!s_buildIndices.TryGetValue(name, out int buildIndex))
			{
				buildIndex = s_buildIndices.Count;
				s_buildIndices[name] = buildIndex;
			}
			var info = new SceneInfo { Handle = ++s_nextHandle, Name = name, BuildIndex = buildIndex, Loaded = true };
			s_scenes.Add(info);
			return new Scene { m_handle = info.Handle };
		}

		static void Load(string sceneName, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
			{
				foreach (SceneInfo info in s_scenes.Where(s => s.Loaded && s.Handle != s_dontDestroyOnLoad.m_handle).ToList())
				{
					Unload(new Scene { m_handle = info.Handle });
				}
			}
			Scene scene = NewScene(sceneName);
			if (mode == LoadSceneMode.Single)
			{
				s_active = scene;
			}
			if (Engine.SceneContent.TryGetValue(sceneName, out Action<Scene> build))
			{
				Scene building = s_active;
				s_active = scene;
				try
				{
					build(scene);
				}
				finally
				{
					s_active = mode == LoadSceneMode.Single ? scene : building;
				}
			}
			if (mode == LoadSceneMode.Single)
			{
				}
			sceneLoaded?.Invoke(scene, mode);
		}

		static bool Unload(Scene scene)
		{
			SceneInfo info = Info(scene);
			if (info == null || !info.Loaded)
			{
				return false;
			}
			foreach (GameObject root in scene.GetRootGameObjects())
			{
				Object.DestroyImmediate(root);
			}
			info.Loaded = false;
			s_scenes.Remove(info);
			if (s_active.m_handle == info.Handle)
			{
				SceneInfo next = s_scenes.FirstOrDefault(s => s.Loaded && s.Handle != s_dontDestroyOnLoad.m_handle);
				s_active = next == null ? default(Scene) : new Scene { m_handle = next.Handle };
			}
			return true;
		}
	}
}
