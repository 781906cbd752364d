/*
 * Wraps one object and converts it on demand to a bool, a number or a string through
 * System.Convert with invariant culture. Implicit operators box primitives into a Value, and
 * explicit operators read them back through To<T>. A string such as "3" can therefore be read as
 * an int, while a payload that cannot be converted makes Convert throw.
 */
using System;
using System.Globalization;

namespace MelriLor.Core.Storage
{
	/// <summary>
	/// One stored value: a bool, number or string, read back in any of those types.
	/// </summary>
	public class Value
	{
		protected object m_data;

		public Value(object data)
		{
			m_data = data;
		}

		public object Get()
		{
			return m_data;
		}

		public bool ToBoolean(IFormatProvider provider)
		{
			// A null provider falls back to invariant culture. A string payload must read "true"
			// or "false" in any case, and a number gives true when it is non-zero.
			return Convert.ToBoolean(m_data, provider ?? CultureInfo.InvariantCulture);
		}

		public override string ToString()
		{
			// A null payload gives null rather than an empty string. Numbers are formatted with
			// invariant culture, so 1.5 becomes "1.5" on any locale.
			return m_data == null ? null : Convert.ToString(m_data, CultureInfo.InvariantCulture);
		}

		internal T To<T>()
		{
			// ChangeType on a null payload cannot produce a value type, so reading a null Value as
			// int or bool throws instead of giving zero or false.
			return (T)Convert.ChangeType(m_data, typeof(T), CultureInfo.InvariantCulture);
		}

		public static implicit operator Value(bool value) { return new Value(value); }
		public static implicit operator Value(int value) { return new Value(value); }
		public static implicit operator Value(long value) { return new Value(value); }
		public static implicit operator Value(float value) { return new Value(value); }
		public static implicit operator Value(double value) { return new Value(value); }
		public static implicit operator Value(string value) { return new Value(value); }

		public static explicit operator bool(Value value) { return value.To<bool>(); }
		public static explicit operator int(Value value) { return value.To<int>(); }
		public static explicit operator long(Value value) { return value.To<long>(); }
		public static explicit operator float(Value value) { return value.To<float>(); }
		public static explicit operator double(Value value) { return value.To<double>(); }
		public static explicit operator string(Value value) { return value.ToString(); }
	}
}
