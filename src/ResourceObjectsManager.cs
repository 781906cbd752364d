/*
 * Scene singleton that maps asset GUIDs to the asset bundle holding each asset. It routes load,
 * scene load, unload, prefetch and prefetch-key requests to that bundle's loader.
 * AddAssetBundleResource must register a bundle before its assets can be found, and requests for
 * unregistered GUIDs return null or do nothing. Retain runs coroutines on this manager's game
 * object.
 */
using MelriLor.Core;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ResourceObjectsManager : SceneSingleton<ResourceObjectsManager>
{
    private AssetDatabaseLoader m_assetDatabaseLoader;

    /// <summary>
    /// Keyed by asset GUID; a later bundle that lists the same GUID replaces the earlier entry.
    /// </summary>
    private Dictionary<string, ResourceLoader> m_resourceLoaders = new Dictionary<string, ResourceLoader>();

    private void Awake()
    {
        
    }
    #region Loading

    public static ResourceObjectRequest LoadAsync(ResourceObject resource)
    {
        ResourceObjectsManager mgr = SceneSingleton<ResourceObjectsManager>.Instance;
        ResourceLoader location;
        if (mgr.m_resourceLoaders.TryGetValue(resource.AssetGuid, out location))
        {
            return location.Loader.LoadAsync(location.Location, resource);
        }
        // An unknown GUID gives a null request, so callers must handle null.
        return null;
    }

    public static ResourceObjectRequest LoadSceneAsync(ResourceObject resource)
    {
        ResourceObjectsManager mgr = SceneSingleton<ResourceObjectsManager>.Instance;
        ResourceLoader location;
        if (mgr.m_resourceLoaders.TryGetValue(resource.AssetGuid, out location))
        {
            return location.Loader.LoadSceneAsync(location.Location, resource);
        }
        return null;
    }

    /// <summary>
    /// Unlike the other operations, this does not use the GUID table; it unloads by the name of the
    /// Scene stored on the resource once its scene load finished.
    /// </summary>
    public static void UnloadScene(SceneResource resource)
    {
        SceneManager.UnloadScene(resource.Scene.name);
    }

    public static void UnloadResource(ResourceObject resource)
    {
        ResourceObjectsManager mgr = SceneSingleton<ResourceObjectsManager>.Instance;
        ResourceLoader location;
        if (mgr.m_resourceLoaders.TryGetValue(resource.AssetGuid, out location))
        {
            location.Loader.Unload(resource);
        }
    }

    public static void AddAssetBundleResource(PayloadsManifest.PayloadAssetBundleDefinition assetBundle)
    {
        ResourceObjectsManager mgr = SceneSingleton<ResourceObjectsManager>.Instance;
        // Registration is the only operation that checks for a missing manager; it logs a warning
        // and skips the bundle.
        if (mgr == null)
        {
            Debug.LogWarning("Manager is null!");
            return;
        }

        for (int assetIndex = 0; assetIndex < assetBundle.Resources.Count; ++assetIndex)
        {
            ResourceObjectAssetBundlePath assetLocation = assetBundle.Resources[assetIndex];
            mgr.m_resourceLoaders[assetLocation.AssetGuid] = new ResourceLoader()
            {
                Location = assetLocation,
                Loader = assetBundle.Location
            };
        }
    }

    /// <summary>
    /// The coroutine belongs to the manager, so it stops if the manager's game object is disabled
    /// or destroyed.
    /// </summary>
    public static Coroutine Retain(System.Collections.IEnumerator retainer)
    {
        return SceneSingleton<ResourceObjectsManager>.Instance.StartCoroutine(retainer);
    }

    public static string GetPrefetchKey(ResourceObject resource)
    {
        ResourceObjectsManager mgr = SceneSingleton<ResourceObjectsManager>.Instance;
        ResourceLoader location;
        if (mgr.m_resourceLoaders.TryGetValue(resource.AssetGuid, out location))
        {
            return location.Loader.PrefetchKey;
        }
        return null;
    }

    public static ResourceObjectPrefetchRequest Prefetch(ResourceObject resource, float priority)
    {
        ResourceObjectsManager mgr = SceneSingleton<ResourceObjectsManager>.Instance;
        ResourceLoader location;
        if (mgr.m_resourceLoaders.TryGetValue(resource.AssetGuid, out location))
        {
            return location.Loader.Prefetch(priority);
        }
        return null;
    }
    #endregion

    #region Helpers

    /// <summary>
    /// Pairs an asset's path inside a bundle with the loader for that bundle.
    /// </summary>
    private struct ResourceLoader
    {
        public ResourceObjectAssetBundlePath Location;
        public AssetBundleLoader Loader;
    }

    #endregion
}
