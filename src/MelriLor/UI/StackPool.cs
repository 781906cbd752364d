using System.Collections.Generic;
using UnityEngine.Events;

namespace MelriLor.UI
{
	/// <summary>
	/// Pool class to avoid allocation on Stacks.
	/// </summary>
	public static class StackPool<T>
	{
		// Object pool to avoid allocations.
		private static readonly ObjectPool<Stack<T>> s_StackPool = new ObjectPool<Stack<T>>(null, l => l.Clear());

        /// <summary>
        /// The pool is built with a clear action for released stacks. Keep no reference after
        /// Release.
        /// </summary>
        public static Stack<T> Get() { return s_StackPool.Get(); }

        /// <summary>
        /// Releasing the same stack twice would let two callers share it.
        /// </summary>
        public static void Release(Stack<T> toRelease) { s_StackPool.Release(toRelease); }
	}
}
