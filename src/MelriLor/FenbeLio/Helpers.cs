/*
 * Extension methods that read typed values out of parsed JSON dictionaries and turn Unix seconds
 * into UTC DateTime values. Each Try method returns false and leaves the default in value when the
 * dictionary or entry is missing or null, or when the entry cannot be converted.
 */
using System;
using System.Collections.Generic;

namespace MelriLor.FenbeLio
{
	public static class Helpers
	{
		public static readonly DateTime EpochTimeStamp = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// Counts seconds from 1970-01-01 UTC, so 86400 gives 2 January 1970. Values outside
		/// DateTime's range make AddSeconds throw.
		/// </summary>
		public static DateTime EpochTimeToUTCTime(this long epochTime)
		{
			return EpochTimeStamp.AddSeconds(epochTime);
		}

		public static bool TryGetTypedValue<T>(this IDictionary<string, object> data, string key, out T value)
		{
			return TryGetTypedValue(data, key, default(T), out value);
		}

		/// <summary>
		/// Numbers are converted to the asked type, since the JSON reader gives whole numbers as long.
		/// </summary>
		public static bool TryGetTypedValue<T>(this IDictionary<string, object> data, string key, T defaultValue, out T value)
		{
			value = defaultValue;
			object raw;
			if (data == null || key == null || !data.TryGetValue(key, out raw) || raw == null)
			{
				return false;
			}

			if (raw is T)
			{
				value = (T)raw;
				return true;
			}

			// Number-to-number conversion goes through Convert.ChangeType. For integer targets it
			// rounds to the nearest even value (2.5 gives 2), and it throws on overflow, for
			// example a long above int.MaxValue read as int.
			if (IsNumber(raw) && IsNumber(typeof(T)))
			{
				value = (T)Convert.ChangeType(raw, typeof(T));
				return true;
			}

			// Only an exact Dictionary<string, object> target gets a copy of another dictionary
			// type. Asking for IDictionary is served by the "raw is T" test above.
			if (typeof(T) == typeof(Dictionary<string, object>) && raw is IDictionary<string, object>)
			{
				value = (T)(object)new Dictionary<string, object>((IDictionary<string, object>)raw);
				return true;
			}

			return false;
		}

		public static bool TryGetNumericValue<T>(this IDictionary<string, object> data, string key, T defaultValue, out T value)
		{
			value = defaultValue;
			object raw;
			if (data == null || !data.TryGetValue(key, out raw) || raw == null)
			{
				return false;
			}

			double number;
			if (IsNumber(raw))
			{
				value = (T)Convert.ChangeType(raw, typeof(T));
				return true;
			}
			else if (raw is string && double.TryParse((string)raw, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number))
			{
				value = (T)Convert.ChangeType(number, typeof(T));
				return true;
			}

			return false;
		}

		private static bool IsNumber(object o)
		{
			return o is long || o is int || o is double || o is float || o is short || o is byte || o is uint || o is ulong || o is decimal;
		}

		private static bool IsNumber(Type t)
		{
			return t == typeof(long) || t == typeof(int) || t == typeof(double) || t == typeof(float) || t == typeof(short) || t == typeof(byte) || t == typeof(uint) || t == typeof(ulong) || t == typeof(decimal);
		}
	}
}
