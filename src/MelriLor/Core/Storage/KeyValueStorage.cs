/*
 * Holds all values in one dictionary loaded lazily from storage.json on first access. Each change
 * rewrites the whole file with sorted keys and pretty printing. ToValue and ToData convert between
 * JSON data and Value trees, where string-keyed object dictionaries become DictionaryValue at any
 * depth.
 */
using System.Collections.Generic;
using System.IO;

namespace MelriLor.Core.Storage
{
	/// <summary>
	/// The player's stored values by key, kept in a JSON file under the persistent data path and written
	/// after each change.
	/// </summary>
	public static class KeyValueStorage
	{
		static Dictionary<string, Value> s_values;

		static string FilePath
		{
			get { return Path.Combine(UnityEngine.Application.persistentDataPath, "storage.json"); }
		}

		static Dictionary<string, Value> Values
		{
			get
			{
				if (s_values == null)
				{
					s_values = new Dictionary<string, Value>();
					// Without a file the store starts empty; the file is read at most once per
					// run, because s_values is then set.
					if (File.Exists(FilePath))
					{
						var stored = JSON.Deserialise(File.ReadAllText(FilePath)) as Dictionary<string, object>;
						foreach (KeyValuePair<string, object> entry in stored)
						{
							s_values[entry.Key] = ToValue(entry.Value);
						}
					}
				}
				return s_values;
			}
		}

		public static bool Contains(string key)
		{
			return Values.ContainsKey(key);
		}

		public static Value GetValue(string key, Value defaultValue)
		{
			Value value;
			return Values.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static Value SetValue(string key, Value value)
		{
			Values[key] = value;
			TempForceSave();
			return value;
		}

		public static bool TryGetValue<T>(string key, out T value)
		{
			Value stored;
			// Dictionary entries are refused here, so a key holding one gives default(T) and
			// false; TryGetKeyValue returns them instead.
			if (Values.TryGetValue(key, out stored) && !(stored is DictionaryValue))
			{
				value = stored.To<T>();
				return true;
			}
			value = default(T);
			return false;
		}

		public static bool TryGetKeyValue<T>(string key, out T value) where T : Value
		{
			Value stored;
			Values.TryGetValue(key, out stored);
			// The as cast gives false both for a missing key and for a value of another Value
			// type.
			value = stored as T;
			return value != null;
		}

		public static void SetDictionary(string key)
		{
			SetDictionary(key, new Dictionary<string, Value>());
		}

		public static void SetDictionary<T>(string key, Dictionary<string, T> values)
		{
			var stored = new Dictionary<string, Value>();
			foreach (KeyValuePair<string, T> entry in values)
			{
				// Each entry goes through ToValue, so a Value stays as it is and a
				// Dictionary<string, object> becomes a nested DictionaryValue.
				stored[entry.Key] = ToValue(entry.Value);
			}
			SetValue(key, new DictionaryValue(stored));
		}

		public static void Remove(string key)
		{
			Values.Remove(key);
			TempForceSave();
		}

		public static void Clear()
		{
			Values.Clear();
			TempForceSave();
		}

		public static void TempForceSave()
		{
			var data = new Dictionary<string, object>();
			foreach (KeyValuePair<string, Value> entry in Values)
			{
				data[entry.Key] = ToData(entry.Value);
			}
			File.WriteAllText(FilePath, JSON.Serialise(data, true, true));
		}

		static Value ToValue(object data)
		{
			var value = data as Value;
			if (value != null)
			{
				return value;
			}
			// Only Dictionary<string, object> nests; any other object, including other dictionary
			// types, is wrapped as a single Value. For example, {"coins": 5, "flags": {"a": true}}
			// gives a Value wrapping the number and a DictionaryValue holding a Value wrapping
			// true.
			var dictionary = data as Dictionary<string, object>;
			if (dictionary != null)
			{
				var values = new Dictionary<string, Value>();
				foreach (KeyValuePair<string, object> entry in dictionary)
				{
					values[entry.Key] = ToValue(entry.Value);
				}
				return new DictionaryValue(values);
			}
			return new Value(data);
		}

		static object ToData(Value value)
		{
			var dictionary = value as DictionaryValue;
			if (dictionary == null)
			{
				// A non-dictionary value gives back its data through Get, the reverse of ToValue
				// wrapping it.
				return value.Get();
			}
			var data = new Dictionary<string, object>();
			foreach (KeyValuePair<string, Value> entry in dictionary)
			{
				data[entry.Key] = ToData(entry.Value);
			}
			return data;
		}
	}
}
