/*
 * Three Open overloads take a T argument, optionally with a plain or T-typed callback.
 */
using System;

public interface IPopupOpener<T>
{
	bool Open(T arg0);

	bool Open(T arg0, Action callback);

	bool Open(T arg0, Action<T> callback);
}
