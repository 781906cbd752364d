/// <summary>
/// String helpers.
/// </summary>
public static class StringHelpers
{
	/// <summary>
	/// Cuts the text to at most maxChars characters.
	/// </summary>
	public static string Truncate(this string text, int maxChars)
	{
		return text.Length > maxChars ? text.Substring(0, maxChars) : text;
	}
}
