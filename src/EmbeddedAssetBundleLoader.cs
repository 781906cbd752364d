/*
 * Removing a resource from the loaded set lowers IsInUse, and once no resources remain the loader
 * calls UnloadAll, so the last Unload call frees the bundle itself.
 */
using MelriLor.Core;
using UnityEngine;

public abstract class EmbeddedAssetBundleLoader : AssetBundleLoader
{
    public override void UnloadBundle()
    {
        Unload(false);
    }

    public override void Unload(ResourceObject resource)
    {
        m_loadedResources.Remove(resource);

        Log.Debug("Bundle {0} unloading {1}. In use {2}", name, resource.name, m_loadedResources.Count);

        if (!IsInUse)
        {
            UnloadAll();
        }
    }

    public abstract void Unload(bool unloadAllLoadedObjects);
}
