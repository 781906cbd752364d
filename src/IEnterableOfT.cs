/*
 * Coroutine entry step that receives a context value of type T.
 */
using System.Collections;

public interface IEnterable<T>
{
	IEnumerator Enter(T context);
}
