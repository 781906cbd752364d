using System;
using System.Collections.Generic;

namespace MelriLor.Core.Collections
{
	/// <summary>
	/// The items set up for one platform.
	/// </summary>
	[Serializable]
	public class SinglePlatformCollection<T>
	{
		public List<T> Items = new List<T>();
	}
}
