/*
 * Writes data trees as JSON by hand and reads JSON through MiniJSON. Write picks a form by the
 * value's type and recurses into dictionaries and lists. It wraps each child in an action so that
 * WriteItems can put a comma and, when pretty, a newline and tab indent before it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace MelriLor.Core
{
	/// <summary>
	/// JSON text to and from data trees: dictionaries of string keys, lists, strings, bools, longs and doubles.
	/// </summary>
	public static class JSON
	{
		public static string Serialise(object data, bool prettyPrint, bool sortKeys)
		{
			var builder = new StringBuilder();
			Write(builder, data, prettyPrint, sortKeys, 0);
			return builder.ToString();
		}

		public static object Deserialise(string json)
		{
			return MiniJSON.Json.Deserialize(json);
		}

		static void Write(StringBuilder builder, object value, bool pretty, bool sortKeys, int depth)
		{
			if (value == null)
			{
				builder.Append("null");
			}
			else if (value is string || value is char || value is Enum)
			{
				// Strings, chars and enums become JSON strings of their text; strings are tested
				// before IEnumerable, which they also implement.
				builder.Append(JsonSerializer.Serialize(value.ToString()));
			}
			else if (value is bool)
			{
				// Tested before IConvertible, which would write True and False.
				builder.Append((bool)value ? "true" : "false");
			}
			else if (value is IDictionary)
			{
				var dictionary = (IDictionary)value;
				IEnumerable<object> keys = dictionary.Keys.Cast<object>();
				if (sortKeys)
				{
					// The ordinal sort makes the output independent of dictionary order.
					keys = keys.OrderBy(k => k.ToString(), StringComparer.Ordinal);
				}
				WriteItems(builder, '{', '}', keys.Select(k => (Action)(() =>
				{
					builder.Append(JsonSerializer.Serialize(k.ToString())).Append(pretty ? ": " : ":");
					Write(builder, dictionary[k], pretty, sortKeys, depth + 1);
				})).ToList(), pretty, depth);
			}
			else if (value is IEnumerable)
			{
				WriteItems(builder, '[', ']', ((IEnumerable)value).Cast<object>().Select(item => (Action)(() => Write(builder, item, pretty, sortKeys, depth + 1))).ToList(), pretty, depth);
			}
			else if (value is IConvertible)
			{
				// Invariant culture keeps a decimal point, so 1.5 writes as 1.5 in any locale.
				builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
			}
			else
			{
				builder.Append(JsonSerializer.Serialize(value.ToString()));
			}
		}

		static void WriteItems(StringBuilder builder, char open, char close, List<Action> items, bool pretty, int depth)
		{
			builder.Append(open);
			for (int i = 0; i < items.Count; i++)
			{
				if (i > 0)
				{
					builder.Append(',');
				}
				if (pretty)
				{
					builder.Append('\n').Append('\t', depth + 1);
				}
				items[i]();
			}
			// Pretty {"a":1,"b":[]} at depth 0 writes {, newline, tab, "a": 1, comma, newline,
			// tab, "b": [], newline, }; the empty list stays [] with no newline.
			if (pretty && items.Count > 0)
			{
				builder.Append('\n').Append('\t', depth);
			}
			builder.Append(close);
		}
	}
}
