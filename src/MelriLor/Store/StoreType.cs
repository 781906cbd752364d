/*
 * Serializable app-store list; Unknown is first, so it is the default value zero.
 */
using System;

namespace MelriLor.Store
{
	[Serializable]
	public enum StoreType
	{
		Unknown,
		iTunesConnect,
		GooglePlay,
		Amazon
	}
}
