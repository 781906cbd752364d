/*
 * An embedded bundle loader for on-demand resources, where Construct records the bundle name and
 * the lower-cased name also serves as the prefetch key. Its load requests wrap a coroutine that
 * ends at once, so the returned request finishes without ever setting Resource. Prefetch always
 * returns null. Unloading passes on to the serialized AssetBundle when one is assigned, and
 * UnloadAll also drops that reference.
 */
using System;
using System.Collections;

using Definitions;

using UnityEngine;


/// <summary>
/// Bundle loader for on-demand resources.  Loading through this loader currently yields no asset.
/// </summary>
public class ODRAssetBundleLoader : EmbeddedAssetBundleLoader
{
    /// <summary>
    /// Returns the name (including extension) of the bundle asset associated with this loader.
    /// </summary>
    public string BundleName
    {
        get
        {
            return m_bundleName;
        }
    }

    public override string PrefetchKey
    {
        get
        {
            // Lower-casing lets bundle names that differ only in case produce the same key.
            return m_bundleName.ToLower();
        }
    }

    public override ResourceObjectRequest LoadAsync(ResourceObjectAssetBundlePath location, ResourceObject resource)
    {
        return new ResourceObjectRequest(LoadAsyncCoroutine(resource, location.AssetPath), resource.Type);
    }

    public override ResourceObjectRequest LoadSceneAsync(ResourceObjectAssetBundlePath location, ResourceObject resource)
    {
        return new ResourceObjectRequest(LoadAsyncCoroutine(resource, location.AssetPath, true), resource.Type);
    }

    public override AssetBundleLoader Construct(PayloadAssetBundle bundle)
    {
        m_bundleName = bundle.Name;
        return this;
    }

    private IEnumerator LoadAsyncCoroutine(ResourceObject resource, string path, bool scene = false)
    {
        yield break;
    }

    public override string ToString()
    {
        return base.ToString();
    }

    public override bool Equals(object o)
    {
        return base.Equals(o);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    public override void Unload(bool unloadAllLoadedObjects)
    {
        // Unity's implicit bool check skips a bundle that is missing or already destroyed.
        if (m_bundle)
        {
            m_bundle.Unload(unloadAllLoadedObjects);
        }
    }

    public override void UnloadAll()
    {
        // Passing true also destroys any objects already loaded from the bundle, and clearing the
        // field afterwards means later Unload calls do nothing.
        Unload(true);
        
        m_bundle = null;
    }

    /// <summary>
    /// Does nothing
    /// </summary>
    /// <returns>Null</returns>
    public override ResourceObjectPrefetchRequest Prefetch(float priority)
    {
        return null;
    }

    [SerializeField]
    private AssetBundle m_bundle;
    
    [SerializeField]
    private string m_bundleName;

    private bool m_loading;
}
