// Stand-in for UnityEngine.AnimationCurve, Keyframe, Gradient, GradientColorKey and GradientAlphaKey (Unity engine): linear interpolation, no engine.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Keyframe
	{
		public float time;
		public float value;

		public Keyframe(float time, float value)
		{
			this.time = time;
			this.value = value;
		}
	}

	// Evaluate interpolates linearly between keys (Unity uses the keys' tangents) and holds the
	// first and last values outside the keyed range. No keys evaluate to 0.
	[Serializable]
	public class AnimationCurve
	{
		private Keyframe[] m_keys;

		public AnimationCurve() : this(new Keyframe[0])
		{
		}

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		public Keyframe[] keys
		{
			get { return (Keyframe[])m_keys.Clone(); }
			set
			{
				m_keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
				Array.Sort(m_keys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public float Evaluate(float time)
		{
			int count = m_keys.Length;
			if (count == 0)
			{
				return 0f;
			}
			if (time <= m_keys[0].time)
			{
				return m_keys[0].value;
			}
			if (time >= m_keys[count - 1].time)
			{
				return m_keys[count - 1].value;
			}
			for (int i = 1; i < count; i++)
			{
				Keyframe right = m_keys[i];
				if (time <= right.time)
				{
					Keyframe left = m_keys[i - 1];
					float span = right.time - left.time;
					float t = span > 0f ? (time - left.time) / span : 1f;
					return left.value + (right.value - left.value) * t;
				}
			}
			return m_keys[count - 1].value;
		}
	}

	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time)
		{
			color = col;
			this.time = time;
		}
	}

	[Serializable]
	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time)
		{
			this.alpha = alpha;
			this.time = time;
		}
	}

	// Blend mode only: colour and alpha keys are interpolated linearly and separately, held
	// flat before the first and after the last key. A new gradient is opaque white.
	[Serializable]
	public class Gradient
	{
		private GradientColorKey[] m_colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		private GradientAlphaKey[] m_alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		// Get and set both copy: editing a returned array does not change the gradient.
		public GradientColorKey[] colorKeys
		{
			get { return (GradientColorKey[])m_colorKeys.Clone(); }
			set
			{
				m_colorKeys = value == null ? new GradientColorKey[0] : (GradientColorKey[])value.Clone();
				Array.Sort(m_colorKeys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public GradientAlphaKey[] alphaKeys
		{
			get { return (GradientAlphaKey[])m_alphaKeys.Clone(); }
			set
			{
				m_alphaKeys = value == null ? new GradientAlphaKey[0] : (GradientAlphaKey[])value.Clone();
				Array.Sort(m_alphaKeys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public Color Evaluate(float time)
		{
			Color colour = Color.white;
			int count = m_colorKeys.Length;
			if (count > 0)
			{
				colour = m_colorKeys[count - 1].color;
				if (time <= m_colorKeys[0].time)
				{
					colour = m_colorKeys[0].color;
				}
				else
				{
					for (int i = 1; i < count; i++)
					{
						if (time <= m_colorKeys[i].time)
						{
							GradientColorKey left = m_colorKeys[i - 1];
							GradientColorKey right = m_colorKeys[i];
							float span = right.time - left.time;
							colour = Color.Lerp(left.color, right.color, span > 0f ? (time - left.time) / span : 1f);
							break;
						}
					}
				}
			}

			float alpha = 1f;
			count = m_alphaKeys.Length;
			if (count > 0)
			{
				alpha = m_alphaKeys[count - 1].alpha;
				if (time <= m_alphaKeys[0].time)
				{
					alpha = m_alphaKeys[0].alpha;
				}
				else
				{
					for (int i = 1; i < count; i++)
					{
						if (time <= m_alphaKeys[i].time)
						{
							GradientAlphaKey left = m_alphaKeys[i - 1];
							GradientAlphaKey right = m_alphaKeys[i];
							float span = right.time - left.time;
							alpha = Mathf.Lerp(left.alpha, right.alpha, span > 0f ? (time - left.time) / span : 1f);
							break;
						}
					}
				}
			}

			colour.a = alpha;
			return colour;
		}
	}
}
