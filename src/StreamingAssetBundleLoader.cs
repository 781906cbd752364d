using System;
using System.Collections;
using System.IO;

using Definitions;

using UnityEngine;
using UnityEngine.SceneManagement;

#if UNITY_EDITOR
using UnityEditor;
#endif

/// <summary>
/// Loads the ResourceObject from an embedded bundle packaged as a UnityEngine.AssetBundle.
/// 
/// This loader also support aggregation so that multiple embedded resource bundles can be
/// merged into one game with a defined base bundle.
/// </summary>
public class StreamingAssetBundleLoader : EmbeddedAssetBundleLoader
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

    public override AssetBundleLoader Construct(PayloadAssetBundle bundle)
    {
        m_bundleName = bundle.Name;
        return this;
    }

    public override ResourceObjectRequest LoadAsync(ResourceObjectAssetBundlePath location, ResourceObject resource)
    {
        return new ResourceObjectRequest(LoadAsyncCoroutine(resource, location.AssetPath), resource.Type);
    }

    public override ResourceObjectRequest LoadSceneAsync(ResourceObjectAssetBundlePath location, ResourceObject resource)
    {
        return new ResourceObjectRequest(LoadAsyncCoroutine(resource, location.AssetPath, true), resource.Type);
    }

    private IEnumerator LoadAsyncCoroutine(ResourceObject resource, string path, bool scene = false)
    {
        m_loadedResources.Add(resource);
        
        // Check if someone else is already loading us and wait until then.
        if (m_bundle == null && !m_loading)
        {
            string streamingPath = Application.streamingAssetsPath + "/" + m_bundleName.ToLower();
            streamingPath = streamingPath.Contains("://") ? streamingPath : "file://" + streamingPath;
            using (WWW request = new WWW(streamingPath))
            {
                m_loading = true;
                yield return request;
                m_loading = false;
                m_bundle = request.assetBundle;
            }
        }

        // Someone else is loading us - wait until they have done so.
        else if (m_loading)
        {
            yield return new WaitWhile(() => m_loading);
        }

        if (scene)
        {
            var sceneName = Path.GetFileNameWithoutExtension(path);
            AsyncOperation request = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
            yield return request;
            
            yield return SceneManager.GetSceneByName(sceneName);
        }
        else
        {
            AssetBundleRequest assetRequest = m_bundle.LoadAssetAsync(path, resource.Type);
            assetRequest.allowSceneActivation = false;
            yield return assetRequest;
            
            yield return assetRequest.asset;
        }
    }

    public override void Unload(bool unloadAllLoadedObjects)
    {
        if (m_bundle)
        {
            MM.Log.DebugRed("Unloading {0}", m_bundleName);
            m_bundle.Unload(unloadAllLoadedObjects);
        }
    }

    public override void UnloadAll()
    {
        Unload(true);
    }

    [SerializeField]
    private AssetBundle m_bundle;
    
    [SerializeField]
    private string m_bundleName;

    private bool m_loading;

}
