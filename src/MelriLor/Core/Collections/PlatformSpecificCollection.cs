using System;

namespace MelriLor.Core.Collections
{
	/// <summary>
	/// One collection of items for each platform the game ships on.
	/// </summary>
	[Serializable]
	public class PlatformSpecificCollection<TSingle, T> where TSingle : SinglePlatformCollection<T>
	{
		public TSingle Android;
		public TSingle iOS;
	}
}
