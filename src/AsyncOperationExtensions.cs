using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Waits on several loads at once.
/// </summary>
public static class AsyncOperationExtensions
{
	/// <summary>
	/// Retains every resource, one after another, and ends when all are loaded.
	/// </summary>
	public static IEnumerator LoadResources(IEnumerable<ResourceObject> resources)
	{
		foreach (ResourceObject resource in resources)
		{
			yield return resource.Retain();
		}
	}
}
