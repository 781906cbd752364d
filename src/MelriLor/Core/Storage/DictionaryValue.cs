/*
 * Keeps its Dictionary<string, Value> as the base's data and casts it back for lookup and
 * enumeration.
 */
using System.Collections;
using System.Collections.Generic;

namespace MelriLor.Core.Storage
{
	/// <summary>
	/// A stored value that holds named values.
	/// </summary>
	public class DictionaryValue : Value, IEnumerable<KeyValuePair<string, Value>>
	{
		public DictionaryValue(Dictionary<string, Value> values)
			: base(values)
		{
		}

		Dictionary<string, Value> Values
		{
			get { return (Dictionary<string, Value>)m_data; }
		}

		public Value this[string key]
		{
			// A missing key throws KeyNotFoundException.
			get { return Values[key]; }
		}

		public bool TryGetValue<T>(string key, out T value)
		{
			Value stored;
			if (Values.TryGetValue(key, out stored))
			{
				// A found value is converted with To<T>; a missing key gives default(T) and false.
				value = stored.To<T>();
				return true;
			}
			value = default(T);
			return false;
		}

		public IEnumerator<KeyValuePair<string, Value>> GetEnumerator()
		{
			return Values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
