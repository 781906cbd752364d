using System.Collections;

using Definitions;

using UnityEngine.SceneManagement;

#if UNITY_EDITOR
using UnityEditor;
#endif

/// <summary>
/// Used in place of embedded or remote asset loaders.
/// </summary>
public class AssetDatabaseLoader : AssetBundleLoader
{
    /// <summary>
    /// Factory method - simply returns itself.
    /// </summary>
    /// <param name="bundle">The payload asset bundle used to construct the loader</param>
    /// <returns>Returns itself</returns>
    public override AssetBundleLoader Construct(PayloadAssetBundle bundle)
    {
        return this;
    }

    /// <summary>
    /// See AssetBundleLoader for more information
    /// </summary>
    /// <param name="location">See AssetDatabaseLoader</param>
    /// <param name="resource">The ResourceObject to load into.</param>
    /// <returns>A request for the resource.</returns>
    public override ResourceObjectRequest LoadAsync(ResourceObjectAssetBundlePath location, ResourceObject resource)
    {
        return new ResourceObjectRequest(LoadCoroutine(resource), resource.Type);
    }

    public override ResourceObjectRequest LoadSceneAsync(ResourceObjectAssetBundlePath location, ResourceObject resource)
    {
        return new ResourceObjectRequest(LoadCoroutine(resource, true), resource.Type);
    }

    /// <summary>
    /// Waits a single frame without loading anything.
    /// </summary>
    /// <param name="resource">The ResourceObject to load into.</param>
    private IEnumerator LoadCoroutine(ResourceObject resource, bool loadScene = false)
    {
        yield return null;
    }

    public override void UnloadAll()
    {
    }

    public override void Unload(ResourceObject resource)
    {
    }
}
