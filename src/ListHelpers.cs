using System.Collections.Generic;

/// <summary>
/// List helpers.
/// </summary>
public static class ListHelpers
{
	/// <summary>
	/// Puts the items in a random order (Fisher-Yates, with UnityEngine.Random).
	/// </summary>
	public static void Shuffle<T>(this List<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T item = list[i];
			list[i] = list[j];
			list[j] = item;
		}
	}

	/// <summary>
	/// Takes out every item that matches and returns them, in their order.
	/// </summary>
	public static List<T> RemoveIf<T>(this List<T> list, System.Predicate<T> match)
	{
		List<T> removed = list.FindAll(match);
		list.RemoveAll(match);
		return removed;
	}
}
