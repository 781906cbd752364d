using System;
using System.Collections;

using Definitions;
using static MM.Online.PayloadService;

using MelriLor.Core;

using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Loads the ResourceObject from a remote bundle downloaded as a UnityEngine.AssetBundle.
/// </summary>
public class RemoteAssetBundleLoader : EmbeddedAssetBundleLoader
{
    public override string PrefetchKey
    {
        get
        {
            return m_bundleName.ToLower();
        }
    }

    /// <summary>
    /// A download in progress counts as use, so the bundle is not unloaded in the middle of
    /// fetching it.
    /// </summary>
    public override bool IsInUse
    {
        get
        {
            return base.IsInUse || m_loading;
        }
    }

    /// <summary>
    /// SplashDownload requires direct access to the download to handle pausing and resuming the download request.
    /// </summary>
    public UnityWebRequest CurrentRequest
    {
        get
        {
            return m_downloadingRequest;
        }
    }
    
    /// <summary>
    /// Copies the resource paths of another loader but not its bundle name, so PrefetchKey needs
    /// m_bundleName set separately before it is used.
    /// </summary>
    public static RemoteAssetBundleLoader CreateFromBundleLoader(AssetBundleLoader streamingLoader, PayloadDefinition payload)
    {
        RemoteAssetBundleLoader loader = ScriptableObject.CreateInstance<RemoteAssetBundleLoader>();
        loader.m_resources = new System.Collections.Generic.List<ResourceObjectPath>(streamingLoader.ResourceObjects);
        loader.m_payload = payload;
        
        return loader;
    }
    
    /// <summary>
    /// With a cached version, the CRC check is skipped at load time; see LoadAsyncCoroutine.
    /// </summary>
    public AssetBundleLoader Construct(string bundleName, string url, uint crc, string hash)
    {
        m_bundleName = bundleName;
        m_payload = new PayloadDefinition()
                        {
                            CRC = crc,
                            Hash = hash,
                            URL = url,
                            Name = bundleName
                        };
        return this;
    }

    public override AssetBundleLoader Construct(PayloadAssetBundle bundle)
    {
        throw new NotSupportedException();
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
        // The resource is registered before any wait, so IsInUse is true for the whole load.
        m_loadedResources.Add(resource);

        // Waits for a prefetch download or another load to clear m_downloadingRequest before
        // deciding whether to download.
        if (m_downloadingRequest != null)
        {
            yield return new WaitUntil(() => m_downloadingRequest == null);
        }

        // Check if someone else is already loading us and wait until then.
        if (m_bundle == null && !m_loading)
        {
            // Retries forever until a request succeeds. m_loading stays true across failures, so
            // other callers keep waiting in the branch below.
            do
            {
                bool isCached = Caching.IsVersionCached(m_payload.URL, m_payload.ParsedHash);

                // A CRC of 0 skips the check; it is only skipped when the hashed version is
                // already cached.
                using (UnityWebRequest request = UnityWebRequest.GetAssetBundle(m_payload.URL, m_payload.ParsedHash, isCached ? 0 : m_payload.CRC))
                {
                    m_downloadingRequest = request;
                    m_loading = true;

                    yield return request.Send();

                    if(string.IsNullOrEmpty(request.error))
                    {
                        m_loading = false;
                        m_bundle = DownloadHandlerAssetBundle.GetContent(request);
                        m_downloadingRequest = null;
                    }
                    else
                    {
                        MM.Log.Info("request.error {0}", request.error);
                        
                        // Noop will wait until connection
                    }
                }

                // m_loading is still true here only after a failed request, so this is the retry
                // path.
                if (m_loading)
                {
                    // Wait a little before retrying, unless we are offline
                    if (NetworkState.CurrentState == NetworkState.Status.Offline)
                    {
                        // While offline, waits for a state change rather than polling every 10 ms.
                        yield return new WaitWhile(() => NetworkState.CurrentState == NetworkState.Status.Offline);
                    }
                    else yield return new WaitForSeconds(0.01f);
                }
            } while (m_loading);
        }

        // Loading locally (another called invoked an asset which will have loaded this bundle already) wait until it loads
        else if (m_loading)
        {
            yield return new WaitWhile(() => m_loading);
        }

        // m_bundle is assumed to be set once loading ends; the scene flag is ignored here, so
        // scenes load as plain assets.
        AssetBundleRequest assetRequest = m_bundle.LoadAssetAsync(path, resource.Type);
        assetRequest.allowSceneActivation = false;
        yield return assetRequest;

        // The asset is yielded last so that ResourceObjectRequest can capture it as Resource.
        yield return assetRequest.asset;
    }
    
    public override void Unload(bool unloadAllLoadedObjects)
    {
        if (m_bundle)
        {
            m_bundle.Unload(unloadAllLoadedObjects);
        }
    }

    public override void UnloadAll()
    {
        Unload(true);
    }

    /// <summary>
    /// May return null if the asset bundle is already prefetched, or a request is currently being downloaded.
    /// </summary>
    /// <param name="priority">The priority this download request should have when downloaded.</param>
    /// <returns>Null if not needed, an instance of a prefetch request if a download is required.</returns>
    public override ResourceObjectPrefetchRequest Prefetch(float priority)
    {
        // Returns null when the bundle is cached. m_hasBeenFetched is never set in the shown code.
        if (m_hasBeenFetched || Caching.IsVersionCached(m_payload.URL, m_payload.ParsedHash))
        {
            return null;
        }

        // While a download is already pending, no new request is made, and the returned request
        // carries a null Request.
        UnityWebRequest webRequest = m_downloadingRequest != null ? null : UnityWebRequest.GetAssetBundle(m_payload.URL, m_payload.ParsedHash, m_payload.CRC);

        if(webRequest != null)
        {
            webRequest.Send();
        }
        
        var request =  new WWWPrefetchRequest()
                            {
                                Key = m_bundleName.ToLower(),
                                PayloadDefinition = m_payload,
                                Request = webRequest,
                                OwningLoader = this,
                                LoadFromCache = true
                            };

        // Records this request as pending; an already pending request is kept as it is.
        if (webRequest != null)
        {
            m_downloadingRequest = request.Request;
        }

        return request;
    }

    /// <summary>
    /// Lets the prefetch owner swap in a restarted request so that loads keep waiting on the right
    /// one.
    /// </summary>
    public void ReplacePendingDownload(UnityWebRequest newDownloadRequest)
    {
        m_downloadingRequest = newDownloadRequest;
    }

    public void CompletePendingDownload()
    {
        // While a load owns the request, that load's using block disposes it, so it is not
        // disposed here.
        if(!m_loading)
        {
            m_downloadingRequest.Dispose();
        }

        m_downloadingRequest = null;
    }

    [SerializeField]
    private AssetBundle m_bundle;
    
    [SerializeField]
    private string m_bundleName;

    [SerializeField]
    private PayloadDefinition m_payload;

    private bool m_loading;

    /// <summary>
    /// This won't get cleared if the criteria in the Prefetch function fails, so take care to use this only for
    /// preventing multiple loads in the same session.  Not suitable for controlling the download lifecycle.
    /// </summary>
    private UnityWebRequest m_downloadingRequest;
    private bool m_hasBeenFetched;
}
