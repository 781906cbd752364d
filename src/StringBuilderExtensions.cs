using System.Text;

/// <summary>
/// StringBuilder edits for texts rebuilt every frame (TextModifyComponent).
/// </summary>
public static class StringBuilderExtensions
{
	public static string GarbageFreeString(this StringBuilder sb)
	{
		return sb.ToString();
	}

	/// <summary>
	/// Spaces over the rest of the capacity, the length kept, so no earlier longer text is left behind it.
	/// </summary>
	public static void ClearEndOfString(this StringBuilder sb)
	{
		int length = sb.Length;
		sb.Append(' ', sb.Capacity - length);
		sb.Length = length;
	}

	/// <summary>
	/// Shares the whitespace around the text evenly between its two ends.
	/// </summary>
	public static void CenterWhiteSpace(this StringBuilder sb)
	{
		int lead = 0;
		while (lead < sb.Length && char.IsWhiteSpace(sb[lead]))
		{
			lead++;
		}
		int trail = 0;
		while (trail < sb.Length - lead && char.IsWhiteSpace(sb[sb.Length - 1 - trail]))
		{
			trail++;
		}
		string text = sb.ToString(lead, sb.Length - lead - trail);
		sb.Length = 0;
		sb.Append(' ', (lead + trail) / 2).Append(text).Append(' ', (lead + trail + 1) / 2);
	}
}
