/*
 * Loads and unloads a scene through coroutines returned as IEnumerator values.
 */
using System.Collections;

public interface ISceneLoader
{
	IEnumerator Load();

	IEnumerator Unload();
}
