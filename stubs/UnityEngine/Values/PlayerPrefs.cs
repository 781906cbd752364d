// Stand-in for UnityEngine.PlayerPrefs (Unity engine): a JSON file on disk, no engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	// Kept in playerprefs.json inside the folder named by UNITY_STANDIN_DATA, else in
	// standin-data beside the program. Loaded on first use in that folder and written after every Set.
	// As in Unity, a key holds one value of one type: reading it as another type gives the default.
	public static class PlayerPrefs
	{
		private sealed class Store
		{
			public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
		}

		private static readonly object s_lock = new object();
		private static Store s_store;
		private static string s_storePath;

		private static string FilePath
		{
			get
			{
				string folder = Environment.GetEnvironmentVariable("UNITY_STANDIN_DATA");
				if (string.IsNullOrEmpty(folder))
				{
					folder = Path.Combine(AppContext.BaseDirectory, "standin-data");
				}
				return Path.Combine(folder, "playerprefs.json");
			}
		}

		private static Store Data
		{
			get
			{
				string path = FilePath;
				if (s_store == null || s_storePath != path)
				{
					s_store = new Store();
					s_storePath = path;
					if (File.Exists(path))
					{
						try
						{
							Store loaded = JsonSerializer.Deserialize<Store>(File.ReadAllText(path));
							if (loaded != null)
							{
								s_store.Ints = loaded.Ints ?? s_store.Ints;
								s_store.Strings = loaded.Strings ?? s_store.Strings;
							}
						}
						catch (JsonException)
						{
							// An unreadable file starts the preferences afresh, as a lost file would.
						}
					}
				}
				return s_store;
			}
		}

		private static void Write()
		{
			string path = FilePath;
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, JsonSerializer.Serialize(s_store, new JsonSerializerOptions { WriteIndented = true }));
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			lock (s_lock)
			{
				int value;
				return Data.Ints.TryGetValue(key, out value) ? value : defaultValue;
			}
		}

		public static void SetInt(string key, int value)
		{
			lock (s_lock)
			{
				Data.Strings.Remove(key);
				Data.Ints[key] = value;
				Write();
			}
		}

		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static string GetString(string key, string defaultValue)
		{
			lock (s_lock)
			{
				string value;
				return Data.Strings.TryGetValue(key, out value) ? value : defaultValue;
			}
		}

		// Every Set is written at once, so there is nothing left to save.
		public static void Save()
		{
		}

		public static void SetString(string key, string value)
		{
			lock (s_lock)
			{
				Data.Ints.Remove(key);
				Data.Strings[key] = value ?? "";
				Write();
			}
		}
	}
}
