/*
 * Loads a GameObject resource by name straight from an AssetBundle it is handed, not through
 * ResourceObjectsManager, and unloading only runs Unloaded and clears the loaded flag, without
 * telling the manager.
 */
using UnityEngine;
using System.Collections;

public class ExternalGameObjectResource : GameObjectResource
{
    private string m_name;
    private AssetBundle m_bundle;

    public ExternalGameObjectResource(string name, AssetBundle bundle)
    {
        m_name = name;
        m_bundle = bundle;
    }

    protected override IEnumerator Load()
    {
        var request = m_bundle.LoadAssetAsync(m_name);
        yield return request;

        Loaded(request.asset);
        m_loaded = true;
    }

    protected override void Unload()
    {
        Unloaded();
        m_loaded = false;
    }
}
