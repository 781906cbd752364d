// Stand-in for UnityEngine.AssetBundle, AssetBundleRequest, AssetBundleManifest and Caching (Unity engine): a bundle
// is a JSON file whose top-level object maps asset names to asset JSON, or a folder of <asset name>.json files; an
// asset is loaded into its real class by field name ("$type" names the class), as Resources does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		readonly Dictionary<string, string> m_assets = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, Object> m_loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		AssetBundle()
		{
		}

		internal static AssetBundle FromResult(WebResult result)
		{
			var bundle = new AssetBundle();
			if (result.m_folder != null)
			{
				foreach (string file in Directory.GetFiles(result.m_folder, "*.json", SearchOption.AllDirectories))
				{
					string relative = Path.GetRelativePath(result.m_folder, file).Replace('\\', '/');
					bundle.m_assets[relative.Substring(0, relative.Length - 5)] = File.ReadAllText(file);
				}
				bundle.name = Path.GetFileName(result.m_folder);
				return bundle;
			}
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(Encoding.UTF8.GetString(result.m_bytes), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
				{
					foreach (JsonProperty p in doc.RootElement.EnumerateObject())
					{
						bundle.m_assets[p.Name] = p.Value.GetRawText();
					}
				}
			}
			catch (Exception e) when (e is JsonException || e is InvalidOperationException)
			{
				Debug.LogError("The AssetBundle can't be loaded because it is not a valid AssetBundle: " + e.Message);
				return null;
			}
			return bundle;
		}

		// Unity finds an asset by its path in the bundle or by its file name alone.
		string Find(string name)
		{
			if (m_assets.ContainsKey(name))
			{
				return name;
			}
			return m_assets.Keys.FirstOrDefault(k => string.Equals(Path.GetFileNameWithoutExtension(k), Path.GetFileNameWithoutExtension(name), StringComparison.OrdinalIgnoreCase));
		}

		public bool Contains(string name)
		{
			return Find(name) != null;
		}

		public AssetBundleRequest LoadAssetAsync(string name)
		{
			return LoadAssetAsync(name, typeof(Object));
		}

		public AssetBundleRequest LoadAssetAsync<T>(string name)
		{
			return LoadAssetAsync(name, typeof(T));
		}

		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			var request = new AssetBundleRequest(LoadAsset(name, type));
			// The request is already complete when it is returned, so isDone is true at once;
			// Unity finishes the load on a later frame.
			request.Complete();
			return request;
		}

		Object LoadAsset(string name, Type type)
		{
			string key = Find(name);
			if (key == null)
			{
				return null;
			}
			if (m_loaded.TryGetValue(key, out Object loaded) && loaded != null && type.IsInstanceOfType(loaded))
			{
				return loaded;
			}
			Object asset = Read(m_assets[key], type, Path.GetFileNameWithoutExtension(key));
			m_loaded[key] = asset;
			return asset;
		}

		// StandInJson makes ScriptableObjects and text; other engine assets (a manifest, a blank texture, sprite or
		// material) are made here and given their fields the same way; prefabs are made by StandInJson.
		static Object Read(string json, Type type, string name)
		{
			using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
			{
				JsonElement root = doc.RootElement;
				if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty("$type", out JsonElement typeName))
				{
					Type named = StandInJson.FindType(typeName.GetString());
					if (named != null && type.IsAssignableFrom(named))
					{
						type = named;
					}
				}
				if (root.ValueKind != JsonValueKind.Object || typeof(ScriptableObject).IsAssignableFrom(type) || !typeof(Object).IsAssignableFrom(type)
					|| typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type) || type.IsAbstract
					|| type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
				{
					return StandInJson.LoadAsset(json, type, name);
				}
				var asset = (Object)Activator.CreateInstance(type, true);
				asset.name = name;
				StandInJson.Populate(asset, root);
				return asset;
			}
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
			{
				foreach (Object asset in m_loaded.Values)
				{
					if (asset != null)
					{
						DestroyImmediate(asset);
					}
				}
			}
			m_loaded.Clear();
			DestroyImmediate(this);
		}
	}

	public sealed class AssetBundleRequest : AsyncOperation
	{
		internal AssetBundleRequest(Object asset)
		{
			this.asset = asset;
		}

		public Object asset { get; private set; }
	}

	public sealed class AssetBundleManifest : Object
	{
		Dictionary<string, string> m_assetBundleHashes = new Dictionary<string, string>();

		AssetBundleManifest()
		{
		}

		public string[] GetAllAssetBundles()
		{
			return m_assetBundleHashes.Keys.ToArray();
		}

		public Hash128 GetAssetBundleHash(string assetBundleName)
		{
			return m_assetBundleHashes.TryGetValue(assetBundleName, out string hash) ? Hash128.Parse(hash) : new Hash128();
		}
	}

	public static class Caching
	{
		internal static readonly Dictionary<string, WebResult> s_cached = new Dictionary<string, WebResult>();

		/// <summary>
		/// Only versions fetched during this run count as cached here, since the cache is an
		/// in-memory dictionary; Unity keeps its cache on disk across runs.
		/// </summary>
		public static bool IsVersionCached(string url, Hash128 hash)
		{
			lock (s_cached)
			{
				return s_cached.ContainsKey(url + "|" + hash);
			}
		}
	}
}
