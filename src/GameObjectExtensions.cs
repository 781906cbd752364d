/*
 * Removes every child of a GameObject, either deferred to the end of the frame or at once.
 */
using UnityEngine;

public static class GameObjectExtensions
{
	public static void DestroyChildren(this GameObject parent)
	{
		for (int i = parent.transform.childCount - 1; i >= 0; --i)
		{
			Object.Destroy(parent.transform.GetChild(i).gameObject);
		}
	}

	public static void DestroyChildrenImmediate(this GameObject parent)
	{
		// Counting down keeps the remaining indices valid while immediate destruction removes
		// children.
		for (int i = parent.transform.childCount - 1; i >= 0; --i)
		{
			Object.DestroyImmediate(parent.transform.GetChild(i).gameObject);
		}
	}
}
