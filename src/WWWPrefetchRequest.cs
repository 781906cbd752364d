/*
 * Tracks an asset bundle download that is either its own UnityWebRequest or its
 * RemoteAssetBundleLoader's current request. Update must be called repeatedly: it retries its own
 * failed requests and waits on the loader's failed ones. On completion it releases both references
 * and latches IsPrefetched.
 */
using UnityEngine;
using UnityEngine.Networking;


public class WWWPrefetchRequest : ResourceObjectPrefetchRequest
{
    private bool m_isPrefetched;
    private UnityWebRequest m_request;

    public MM.Online.PayloadService.PayloadDefinition PayloadDefinition;
    public RemoteAssetBundleLoader OwningLoader;
    public bool LoadFromCache = true;

    /// <summary>
    /// Its own request takes precedence; otherwise the owning loader's current request is used, or
    /// null if there is no loader.
    /// </summary>
    public UnityWebRequest Request
    {
        get
        {
            if (m_request != null) return m_request;
            if (OwningLoader != null) return OwningLoader.CurrentRequest;
            return null;
        }
        set { m_request = value; }
    }

    public override bool IsPrefetched
    {
        get { return m_isPrefetched || (Request != null && string.IsNullOrEmpty(Request.error) && Request.isDone); }
    }

    public override float Progress
    {
        get
        {
            if (IsPrefetched) return 1;

            // A failed request reports 0 rather than its partial download progress.
            if (Request != null && !string.IsNullOrEmpty(Request.error)) return 0;

            return Request != null ? Request.downloadProgress : 0;
        }
    }

    public override void Update()
    {
        if (m_isPrefetched) return;
        // Only a request owned by this object is retried. It is replaced with a new request, using
        // the URL with hash and CRC when LoadFromCache is set, and handed to the loader in place
        // of the failed one.
        if (m_request != null && !string.IsNullOrEmpty(m_request.error))
        {
            Request.Dispose();
            Request = LoadFromCache ? UnityWebRequest.GetAssetBundle(PayloadDefinition.URL, PayloadDefinition.ParsedHash, PayloadDefinition.CRC) : UnityWebRequest.GetAssetBundle(PayloadDefinition.URL);
            Request.Send();

            MelriLor.Core.Log.Debug("** RETRY Resource Object Prefetcher initialise Prefetch {0}.", Key);

            OwningLoader.ReplacePendingDownload(Request);
        }
        else if (Request != null && !string.IsNullOrEmpty(Request.error))
        {
            return;
        }
        else if (Request != null && Request.isDone)
        {
            MelriLor.Core.Log.Debug("** FINISHED Resource Object Prefetcher initialise Prefetch {0}.", Key);

            // Only an owned download is reported to the loader as complete.
            if (m_request != null)
            {
                MelriLor.Core.Log.Debug("** COMPLETING Resource Object Prefetcher initialise Prefetch {0}.", Key);

                OwningLoader.CompletePendingDownload();
            }

            Request = null;
            OwningLoader = null;
            m_isPrefetched = true;
        }
    }

    /// <summary>
    /// Disposes only its own request, never the loader's.
    /// </summary>
    public override void Clear()
    {
        if (m_request != null)
        {
            m_request.Dispose();
            m_request = null;
        }
    }
}
