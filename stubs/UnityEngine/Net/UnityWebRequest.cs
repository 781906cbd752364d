// Stand-in for UnityEngine.Networking.UnityWebRequest, DownloadHandler and DownloadHandlerAssetBundle (Unity engine):
// a real GET through the stand-in's fetch (HttpClient or a file read); Send's operation completes on the frame loop
// when the request has ended.
using System;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class UnityWebRequest : IDisposable
	{
		readonly string m_url;
		readonly bool m_cached;
		readonly Hash128 m_hash;
		Task<WebResult> m_task;

		UnityWebRequest(string url, DownloadHandler handler, bool cached, Hash128 hash)
		{
			m_url = url;
			downloadHandler = handler;
			handler.m_request = this;
			m_cached = cached;
			m_hash = hash;
		}

		public static UnityWebRequest GetAssetBundle(string uri)
		{
			return new UnityWebRequest(uri, new DownloadHandlerAssetBundle(), false, new Hash128());
		}

		/// <summary>
		/// The crc is ignored in this stub; Unity checks the downloaded bundle against it when it
		/// is nonzero.
		/// </summary>
		public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc)
		{
			return new UnityWebRequest(uri, new DownloadHandlerAssetBundle(), true, hash);
		}

		public DownloadHandler downloadHandler { get; private set; }

		internal WebResult Result
		{
			get { return isDone ? m_task.Result : null; }
		}

		public bool isDone
		{
			get { return m_task != null && m_task.IsCompleted; }
		}

		/// <summary>
		/// Jumps straight from 0 to 1; Unity reports fractions while the download runs.
		/// </summary>
		public float downloadProgress
		{
			get { return isDone ? 1f : 0f; }
		}

		public string error
		{
			get { return Result?.m_error; }
		}

		public AsyncOperation Send()
		{
			if (m_task == null)
			{
				m_task = m_cached ? WebFetch.GetCached(m_url, m_hash) : WebFetch.Get(m_url);
			}
			return WebFetch.Track(m_task);
		}

		public void Dispose()
		{
		}
	}

	public class DownloadHandler
	{
		internal UnityWebRequest m_request;
	}

	public sealed class DownloadHandlerAssetBundle : DownloadHandler
	{
		AssetBundle m_assetBundle;

		public AssetBundle assetBundle
		{
			get
			{
				if (m_assetBundle == null && m_request.Result != null && m_request.Result.m_error == null)
				{
					m_assetBundle = AssetBundle.FromResult(m_request.Result);
				}
				return m_assetBundle;
			}
		}

		public static AssetBundle GetContent(UnityWebRequest www)
		{
			return (www.downloadHandler as DownloadHandlerAssetBundle)?.assetBundle;
		}
	}
}
