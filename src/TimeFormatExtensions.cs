using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Time spans as text for timers.
/// </summary>
public static class TimeFormatExtensions
{
	/// <summary>
	/// The largest units of the span, at most maxUnits of them: "1d 4h" abbreviated, else "1 day 4 hours".
	/// A span of less than a second, or a negative one, reads as 0 seconds.
	/// </summary>
	public static string ToReadableString(this TimeSpan span, bool abbreviated = false, int maxUnits = 2)
	{
		var counts = new[] { span.Days, span.Hours, span.Minutes, span.Seconds };
		var shortNames = new[] { "d", "h", "m", "s" };
		var longNames = new[] { "day", "hour", "minute", "second" };
		var parts = new List<string>();
		for (int i = 0; i < counts.Length && parts.Count < maxUnits; i++)
		{
			if (counts[i] > 0 || (parts.Count > 0))
			{
				parts.Add(abbreviated ? counts[i] + shortNames[i] : counts[i] + " " + longNames[i] + (counts[i] == 1 ? "" : "s"));
			}
		}
		if (parts.Count == 0)
		{
			parts.Add(abbreviated ? "0s" : "0 seconds");
		}
		return string.Join(" ", parts);
	}

	public static void ToReadableString(this TimeSpan span, ref StringBuilder sb, bool abbreviated)
	{
		sb.Append(span.ToReadableString(abbreviated));
	}
}
