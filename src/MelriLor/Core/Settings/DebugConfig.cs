using System;
using System.Collections.Generic;
using UnityEngine;

namespace MelriLor.Core.Settings
{
	/// <summary>
	/// Debug settings, laid out as screens of groups of values.
	/// </summary>
	public class DebugConfig : ScriptableObject
	{
		public List<Screen> Screens = new List<Screen>();

		[Serializable]
		public class Screen
		{
			public string Name;
			public List<Group> Groups = new List<Group>();
		}

		[Serializable]
		public class Group
		{
			public string Name;
			public List<Value> Values = new List<Value>();
		}

		[Serializable]
		public class Value
		{
			public string Name;
		}
	}
}
