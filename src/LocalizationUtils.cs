/*
 * Provides number and string formatting helpers that all format through one static StringBuilder.
 */
using UnityEngine;
using System.Globalization;
using System.Text;

public static class LocalizationUtils
{
	static StringBuilder s_sharedStringBuilder = new StringBuilder();

	/// <summary>
	/// Each access empties the shared builder, so a caller must take ToString from it before
	/// anything else reads this property.
	/// </summary>
	public static StringBuilder SharedStringBuilder
	{
		get
		{
			s_sharedStringBuilder.Length = 0;
			return s_sharedStringBuilder;
		}
	}

	public static string FormatNumber(float value, string format = "n0")
	{
		// A fresh NumberFormatInfo is culture-independent apart from the comma set here, so
		// 1234567.8f with "n0" gives "1,234,568" whatever the current culture.
		var formatInfo = new System.Globalization.NumberFormatInfo();
		formatInfo.NumberGroupSeparator = ",";
		return value.ToString(format, formatInfo);
	}

	public static string FormatThousandSeperator(long value)
	{
		return SharedStringBuilder.AppendFormat("{0:#,0}", value).ToString();
	}

	public static string Format(string format, object arg1)
	{
		return SharedStringBuilder.AppendFormat(format, arg1).ToString();
	}

	public static string Format(string format, object arg1, object arg2)
	{
		return SharedStringBuilder.AppendFormat(format, arg1, arg2).ToString();
	}

	public static string Format(string format, object arg1, object arg2, object arg3)
	{
		return SharedStringBuilder.AppendFormat(format, arg1, arg2, arg3).ToString();
	}

	public static string Format(string format, params object[] parameters)
	{
		return SharedStringBuilder.AppendFormat(format, parameters).ToString();
	}
}
