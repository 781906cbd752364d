/*
 * m_free holds idle copies per prefab, and m_prefabOf remembers the prefab of each copy the pool
 * instantiated. Take reuses an idle copy or instantiates a new one, and the Spawn overloads place
 * and activate it. Despawn deactivates a copy under the pool's transform for reuse.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The scene's pool of spawned prefab copies: Despawn hides a copy and keeps it for the next Spawn of the
/// same prefab; an object the pool did not spawn is destroyed.
/// </summary>
public class ObjectPool : SceneSingleton<ObjectPool>
{
	readonly Dictionary<GameObject, Stack<GameObject>> m_free = new Dictionary<GameObject, Stack<GameObject>>();
	readonly Dictionary<GameObject, GameObject> m_prefabOf = new Dictionary<GameObject, GameObject>();

	public GameObject Spawn(GameObject prefab, Transform parent = null, bool active = true)
	{
		GameObject instance = Take(prefab);
		// Passing false keeps the copy's local position, rotation and scale relative to the new
		// parent.
		instance.transform.SetParent(parent, false);
		instance.SetActive(active);
		return instance;
	}

	public GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation, bool active = true)
	{
		GameObject instance = Take(prefab);
		// Detaches the copy from the pool's transform, where idle copies sit, before the world
		// position and rotation are set.
		instance.transform.SetParent(null, false);
		instance.transform.position = position;
		instance.transform.rotation = rotation;
		instance.SetActive(active);
		return instance;
	}

	public T SpawnByComponent<T>(T prefab, Transform parent = null, bool active = true) where T : Component
	{
		return Spawn(prefab.gameObject, parent, active).GetComponent<T>();
	}

	public void Despawn(GameObject instance, float delay = 0f)
	{
		if (delay > 0f)
		{
			StartCoroutine(DespawnLater(instance, delay));
			return;
		}
		GameObject prefab;
		if (!m_prefabOf.TryGetValue(instance, out prefab))
		{
			Destroy(instance);
			return;
		}
		instance.SetActive(false);
		instance.transform.SetParent(transform, false);
		// This stack exists because Take created it before recording the prefab.
		m_free[prefab].Push(instance);
	}

	IEnumerator DespawnLater(GameObject instance, float delay)
	{
		yield return new WaitForSeconds(delay);
		Despawn(instance);
	}

	GameObject Take(GameObject prefab)
	{
		Stack<GameObject> free;
		if (!m_free.TryGetValue(prefab, out free))
		{
			free = new Stack<GameObject>();
			m_free[prefab] = free;
		}
		while (free.Count > 0)
		{
			GameObject pooled = free.Pop();
			// Copies destroyed while idle compare equal to null in Unity and are dropped here.
			if (pooled != null)
			{
				return pooled;
			}
		}
		GameObject instance = Instantiate(prefab);
		m_prefabOf[instance] = prefab;
		return instance;
	}
}
