using UnityEngine;

/// <summary>
/// A behaviour that a scene holds once: Instance finds the scene's object and never creates one.
/// </summary>
public class SceneSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	protected static T s_instance;

	public static T Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = FindObjectOfType<T>();
			}
			return s_instance;
		}
	}

	public static bool Exists
	{
		get { return Instance != null; }
	}

	protected virtual void Awake()
	{
		if (s_instance == null)
		{
			s_instance = this as T;
		}
	}
}
