using System.Collections.Generic;
using UnityEngine.Events;

namespace MelriLor.UI
{
	/// <summary>
	/// Pool class to avoid allocation on Lists.
	/// </summary>
	public static class ListPool<T>
	{
		// Object pool to avoid allocations.
		private static readonly ObjectPool<List<T>> s_ListPool = new ObjectPool<List<T>>(null, l => l.Clear());

        /// <summary>
        /// The pool is built with a clear action for released lists. Keep no reference after
        /// Release.
        /// </summary>
        public static List<T> Get() { return s_ListPool.Get(); }

        /// <summary>
        /// Releasing the same list twice would let two callers share it.
        /// </summary>
        public static void Release(List<T> toRelease) { s_ListPool.Release(toRelease); }
	}
}
