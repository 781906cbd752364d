using System.Collections.Generic;
using System.Collections.ObjectModel;


using MelriLor.Core;

using UnityEngine;

/// <summary>
/// A baseclass to use when deriving custom AssetBundleLoader solutions - these can be
/// on-disk, streamed, engine-only or dynamically downloaded.
/// 
/// ResourceObjectsManager makes use of these to load assets out of dynamic asset bundles.
/// 
/// Once derived the loaders act as a VM for ResourceObject methods Load, LoadAsync, Unload with
/// VM code being the bundle loading logic itself.
/// </summary>
public abstract class AssetBundleLoader : ScriptableObject
{
    /// <summary>
    /// Test loaded resource object paths.
    /// </summary>
    public ReadOnlyCollection<ResourceObjectPath> ResourceObjects
    {
        get
        {
            return m_resources.AsReadOnly();
        }
    }
    
    /// <summary>
    /// May return an empty string if the loader is not suitable for prefetching (if it is already local for example)
    /// </summary>
    public virtual string PrefetchKey
    {
        get { return string.Empty; }
    }
    
    /// <summary>
    /// May return null if an instance of the bundle is being downloaded already or the loader is not suitable for prefetching.
    /// </summary>
    public virtual ResourceObjectPrefetchRequest Prefetch(float priority)
    {
        return null;
    }

    /// <summary>
    /// The base does nothing; embedded loaders override it to unload the bundle while keeping
    /// objects already loaded from it.
    /// </summary>
    public virtual void UnloadBundle()
    {
        // Noop
    }

    /// <summary>
    /// A bundle counts as in use while at least one ResourceObject loaded through it has not been
    /// unloaded.
    /// </summary>
    public virtual bool IsInUse
    {
        get { return m_loadedResources.Count > 0; }
    }
    
    /// <summary>
    /// A set, so retaining the same resource twice counts once, and a single Unload removes it.
    /// </summary>
    protected HashSet<ResourceObject> m_loadedResources = new HashSet<ResourceObject>();

    protected List<ResourceObjectPath> m_resources = new List<ResourceObjectPath>();

    /// <summary>
    /// Factories may return this same instance after configuring it, rather than a new one.
    /// </summary>
    public abstract AssetBundleLoader Construct(PayloadAssetBundle bundle);

    public abstract ResourceObjectRequest LoadAsync(ResourceObjectAssetBundlePath location, ResourceObject resource);
    public abstract ResourceObjectRequest LoadSceneAsync(ResourceObjectAssetBundlePath location, ResourceObject resource);

    public abstract void UnloadAll();
    public abstract void Unload(ResourceObject resource);
}
