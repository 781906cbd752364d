using System.Collections.Generic;
using UnityEngine;

namespace MelriLor.Core
{
	/// <summary>
	/// Time scales applied on top of each other: the one applied last holds until it is removed; with none
	/// applied time runs at 1.
	/// </summary>
	public static class TimeScaleManager
	{
		static readonly List<KeyValuePair<int, float>> s_scales = new List<KeyValuePair<int, float>>();
		static int s_nextHandle;

		public static int ApplyTimeScale(float scale)
		{
			int handle = ++s_nextHandle;
			s_scales.Add(new KeyValuePair<int, float>(handle, scale));
			Refresh();
			return handle;
		}

		public static void RemoveTimeScale(int handle)
		{
			s_scales.RemoveAll(s => s.Key == handle);
			Refresh();
		}

		public static void Flush()
		{
			s_scales.Clear();
			Refresh();
		}

		static void Refresh()
		{
			Time.timeScale = s_scales.Count > 0 ? s_scales[s_scales.Count - 1].Value : 1f;
		}
	}
}
