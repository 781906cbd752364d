/*
 * Entry step returned as an IEnumerator, so callers can run it as a coroutine.
 */
using System.Collections;

public interface IEnterable
{
	IEnumerator Enter();
}
