// Stand-in for UnityEngine.Resources (Unity engine): an asset is the JSON file Resources/<path>.json shipped with the
// game, loaded into its real class by field name; a path with no file loads nothing, as in Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();

		static string Root
		{
			get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			string file = Path.Combine(Root, path + ".json");
			if (!File.Exists(file))
			{
				return null;
			}
			string key = file + "|" + systemTypeInstance.FullName;
			if (s_loaded.TryGetValue(key, out Object cached) && cached != null)
			{
				return cached;
			}
			Object asset = StandInJson.LoadAsset(File.ReadAllText(file), systemTypeInstance, Path.GetFileName(path));
			s_loaded[key] = asset;
			return asset;
		}

		public static Object[] LoadAll(string path)
		{
			return LoadAll(path, typeof(Object));
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			return LoadAll(path, typeof(T)).Cast<T>().ToArray();
		}

		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			string folder = Path.Combine(Root, path);
			var assets = new List<Object>();
			if (Directory.Exists(folder))
			{
				foreach (string file in Directory.GetFiles(folder, "*.json").OrderBy(f => f, StringComparer.Ordinal))
				{
					Object asset = Load(Path.Combine(path, Path.GetFileNameWithoutExtension(file)), systemTypeInstance);
					if (asset != null)
					{
						assets.Add(asset);
					}
				}
			}
			Object single = Load(path, systemTypeInstance);
			if (single != null)
			{
				assets.Add(single);
			}
			return assets.ToArray();
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			var op = new AsyncOperation();
			op.Complete();
			return op;
		}

		public static void UnloadAsset(Object assetToUnload)
		{
		}
	}
}
