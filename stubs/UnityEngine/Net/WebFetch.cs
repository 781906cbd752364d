// Not a Unity type: how the stand-in's WWW and UnityWebRequest fetch a URL: http(s) through HttpClient on a
// background task, file:// URLs and plain paths read from disk at once. Also UnityEngine.NetworkLogLevel.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public enum NetworkLogLevel
	{
		Off = 0,
		Informational = 1,
		Full = 3
	}

	internal sealed class WebResult
	{
		internal byte[] m_bytes = new byte[0];
		internal string m_error;
		internal long m_responseCode;
		internal string m_folder;
		internal readonly Dictionary<string, string> m_headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
	}

	internal static class WebFetch
	{
		static readonly HttpClient s_client = new HttpClient();

		internal static Task<WebResult> Get(string url)
		{
			if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
			{
				return Task.Run(() => Http(url));
			}
			return Task.FromResult(ReadFile(url));
		}

		// The cache of LoadFromCacheOrDownload and GetAssetBundle with a hash: a version once fetched is served from
		// memory after that.
		internal static Task<WebResult> GetCached(string url, Hash128 hash)
		{
			string key = url + "|" + hash;
			lock (Caching.s_cached)
			{
				if (Caching.s_cached.TryGetValue(key, out WebResult cached))
				{
					return Task.FromResult(cached);
				}
			}
			return Get(url).ContinueWith(t =>
			{
				if (t.Result.m_error == null)
				{
					lock (Caching.s_cached)
					{
						Caching.s_cached[key] = t.Result;
					}
				}
				return t.Result;
			});
		}

		// Completes the operation on the frame loop once the task has ended.
		internal static AsyncOperation Track(Task task)
		{
			var op = new AsyncOperation();
			new Coroutine(null, WaitFor(task, op), null, true);
			return op;
		}

		static IEnumerator WaitFor(Task task, AsyncOperation op)
		{
			while (!task.IsCompleted)
			{
				yield return null;
			}
			op.Complete();
		}

		static async Task<WebResult> Http(string url)
		{
			var result = new WebResult();
			try
			{
				using (HttpResponseMessage response = await s_client.GetAsync(url))
				{
					result.m_responseCode = (long)response.StatusCode;
					result.m_bytes = await response.Content.ReadAsByteArrayAsync();
					foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers.Concat(response.Content.Headers))
					{
						result.m_headers[h.Key] = string.Join(", ", h.Value);
					}
					if (!response.IsSuccessStatusCode)
					{
						result.m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			}
			catch (Exception e)
			{
				result.m_error = e.InnerException?.Message ?? e.Message;
			}
			return result;
		}

		static WebResult ReadFile(string url)
		{
			var result = new WebResult();
			string path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? Uri.UnescapeDataString(url.Substring(7)) : url;
			if (Directory.Exists(path))
			{
				result.m_folder = path;
			}
			else if (File.Exists(path))
			{
				result.m_bytes = File.ReadAllBytes(path);
			}
			else
			{
				result.m_error = "Couldn't open file " + path;
			}
			return result;
		}
	}
}
