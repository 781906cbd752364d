using System;
using UnityEngine;

/// <summary>
/// Creates instances through PrefabFactory by ResourceName; ResourceGuid is not used here.
/// </summary>
[Serializable]
public class PrefabResourceObject
{
	public string ResourceName;
	public string ResourceGuid;

	// We shouldn't really use this - just caches a resource from ResourceManager - for internal use only when the object is locked.
	private UnityEngine.Object m_loadedObject;

	/// <summary>
	/// Instantiates a new GameObject via the PrefabFactory.
	/// </summary>
	/// <typeparam name="T">The component you wish to instantiate and return.</typeparam>
	/// <returns>Null, or the instantiated object T component.</returns>
	public T InstantiateAndGetComponent<T>()
	{
		// Check only logs; the Instance access below still runs when the factory is missing.
		Check();

		var instance = SceneSingleton<PrefabFactory>.Instance.CreateGameObject(ResourceName);

		if (instance)
		{
			var retVal = instance.GetComponent<T>();
			
			return retVal;
		}

		// default(T) is null for reference types, including when the instance lacks the component.
		return default(T);
	}

	public GameObject Instantiate()
	{
		Check();

		var instance = SceneSingleton<PrefabFactory>.Instance.CreateGameObject(ResourceName);

		return instance;
	}

	public GameObject GetPrefab()
	{
		Check();

		return SceneSingleton<PrefabFactory>.Instance.GetPrefab(ResourceName);
	}

	private void Check()
	{
		if (SceneSingleton<PrefabFactory>.Instance == null)
		{
			MelriLor.Core.Log.Error("PrefabFactory instance does not exist!  This is needed to create GameObjects");
		}
	}
}
