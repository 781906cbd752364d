// Stand-in for UnityEngine.WWW (Unity engine): a real GET (HttpClient for http(s), a file read for file:// and
// plain paths), yielded on like Unity's: the coroutine waits while the request runs.
using System;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWW : CustomYieldInstruction, IDisposable
	{
		readonly Task<WebResult> m_task;
		AssetBundle m_assetBundle;

		public WWW(string url) : this(WebFetch.Get(url))
		{
		}

		WWW(Task<WebResult> task)
		{
			m_task = task;
		}

		public static WWW LoadFromCacheOrDownload(string url, Hash128 hash)
		{
			return new WWW(WebFetch.GetCached(url, hash));
		}

		public static string EscapeURL(string s)
		{
			return Uri.EscapeDataString(s).Replace("%20", "+");
		}

		public override bool keepWaiting
		{
			get { return !isDone; }
		}

		public bool isDone
		{
			get { return m_task.IsCompleted; }
		}

		public string error
		{
			get { return isDone ? m_task.Result.m_error : null; }
		}

		public byte[] bytes
		{
			get { return isDone ? m_task.Result.m_bytes : new byte[0]; }
		}

		public string text
		{
			get { return System.Text.Encoding.UTF8.GetString(bytes); }
		}

		// A blank placeholder of the picture: images are not decoded here.
		public Texture2D texture
		{
			get { return isDone && error == null ? new Texture2D(1, 1) : null; }
		}

		public AssetBundle assetBundle
		{
			get
			{
				if (m_assetBundle == null && isDone && error == null)
				{
					m_assetBundle = AssetBundle.FromResult(m_task.Result);
				}
				return m_assetBundle;
			}
		}

		public void Dispose()
		{
		}
	}
}
