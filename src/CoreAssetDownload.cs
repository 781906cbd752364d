using System.Collections;
using System.Collections.Generic;
using MelriLor.Core;

/// <summary>
/// Boot's download of the assets every session needs: the blocking and non-blocking preload lists are prefetched at
/// once, the city-linked ones with the player's city. Yielding it waits until the blocking assets are prefetched.
/// </summary>
public class CoreAssetDownload : IEnumerator
{
	private readonly BootLoader m_boot;
	private readonly PreloadedAssetDownloadList m_assets;
	private readonly List<ResourceObjectPrefetchRequest> m_blocking = new List<ResourceObjectPrefetchRequest>();
	private bool m_started;

	public CoreAssetDownload(BootLoader boot, PreloadedAssetDownloadList assets)
	{
		m_boot = boot;
		m_assets = assets;
	}

	public bool DownloadFinished { get; private set; }

	public bool TrackProgress { get; set; }

	public object Current
	{
		get { return null; }
	}

	public bool MoveNext()
	{
		if (!m_started)
		{
			m_started = true;
			m_blocking.AddRange(Prefetch(m_assets.BlockingDownloadAssets));
			Prefetch(m_assets.NonBlockingDownloadAssets);
		}
		int done = m_blocking.FindAll(r => r == null || r.IsPrefetched).Count;
		if (TrackProgress && m_blocking.Count > 0)
		{
			m_boot.SlideProgress(0.9f + 0.1f * done / m_blocking.Count, 0.5f);
		}
		DownloadFinished = done == m_blocking.Count;
		return !DownloadFinished;
	}

	public void Reset()
	{
	}

	/// <summary>
	/// Queues the player's city (up to the nodes the connection allows) and the assets linked to it.
	/// </summary>
	public void PrefetchCity(PlayerState player)
	{
		ResourceObjectPrefetcher prefetcher = Singleton<ResourceObjectPrefetcher>.Instance;
		MapCity city = player.ActiveMap.City;
		if (city != null)
		{
			prefetcher.PrefetchCity(city.Definition, prefetcher.NodesToPrefetch);
		}
		Prefetch(m_assets.HackCityLinkedDownloadAssets);
	}

	private List<ResourceObjectPrefetchRequest> Prefetch(PreloadedAssetDownloadList.PreloadedAsset[] assets)
	{
		var requests = new List<ResourceObjectPrefetchRequest>();
		if (assets != null)
		{
			foreach (PreloadedAssetDownloadList.PreloadedAsset asset in assets)
			{
				requests.Add(Singleton<ResourceObjectPrefetcher>.Instance.PrefetchResource(asset.Resource, asset.AlwaysRetain));
			}
		}
		return requests;
	}
}
