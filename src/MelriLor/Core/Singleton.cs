using UnityEngine;

namespace MelriLor.Core
{
	/// <summary>
	/// A behaviour that lives once for the whole game: Instance finds it, or creates it on first use on an object
	/// of its own that survives scene loads.
	/// </summary>
	public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		private static T s_instance;

		public static T Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = FindObjectOfType<T>();
					if (s_instance == null)
					{
						GameObject go = new GameObject(typeof(T).Name);
						DontDestroyOnLoad(go);
						s_instance = go.AddComponent<T>();
					}
				}
				return s_instance;
			}
		}

		public static bool Exists
		{
			get { return s_instance != null || FindObjectOfType<T>() != null; }
		}
	}
}
