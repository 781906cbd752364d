/*
 * Scene-wide factory that clones prefabs looked up by name in its assigned PrefabsDatabase.
 */
using UnityEngine;
using MelriLor.FenbeLio;

public class PrefabFactory : SceneSingleton<PrefabFactory> {

    [SerializeField]
    Definitions.PrefabsDatabase m_prefabsDatabase;

    public GameObject CreateGameObject(string prefabName)
    {
        var cpd = GetPrefab(prefabName);
        if (cpd)
        {
            var client = Instantiate(cpd);
            return client;
        }
        return null;
    }

    /// <summary>
    /// Returns the requested component of a fresh clone, or default when no prefab has that name;
    /// if the clone lacks the component it is still created while the result is null.
    /// </summary>
    public Type CreateGameObject<Type>(string prefabName)
    {
        var cpd = GetPrefab(prefabName);
        if (cpd)
        {
            var client = Instantiate(cpd) as GameObject;
            Type component = client.GetComponent<Type>();
            return component;
        }

        return default(Type);
    }
    
    public GameObject GetPrefab(string prefabName)
    {
        return m_prefabsDatabase.GetEffect(prefabName);
    }
}
