// Stand-in for UnityEngine.Audio.AudioMixer and AudioMixerSnapshot (Unity engine): keeps the exposed values; mixes nothing.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> m_values = new Dictionary<string, float>();

		public bool SetFloat(string name, float value)
		{
			m_values[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value)
		{
			return m_values.TryGetValue(name, out value);
		}
	}

	public class AudioMixerSnapshot : Object
	{
		public void TransitionTo(float timeToReach)
		{
		}
	}
}
