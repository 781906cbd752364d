// Stand-in for UnityEngine.UI.Slider (Unity UI): value clamped to minValue..maxValue, normalizedValue, onValueChanged raised on change.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		[SerializeField]
		float m_MinValue;
		[SerializeField]
		float m_MaxValue = 1f;
		[SerializeField]
		protected float m_Value;
		[SerializeField]
		SliderEvent m_OnValueChanged = new SliderEvent();

		public SliderEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}

		public float minValue
		{
			get { return m_MinValue; }
			set
			{
				m_MinValue = value;
				Set(m_Value);
			}
		}

		public float maxValue
		{
			get { return m_MaxValue; }
			set
			{
				m_MaxValue = value;
				Set(m_Value);
			}
		}

		public virtual float value
		{
			get { return m_Value; }
			set { Set(value); }
		}

		public float normalizedValue
		{
			get { return Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.Clamp01((value - m_MinValue) / (m_MaxValue - m_MinValue)); }
			set { this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value); }
		}

		void Set(float input)
		{
			// Bounds are ordered here, so with min 1 and max 0 an input of 0.5 stays 0.5; Unity's
			// Slider clamps in the given order, giving 1.
			float newValue = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
			if (m_Value == newValue)
			{
				return;
			}
			m_Value = newValue;
			m_OnValueChanged.Invoke(newValue);
		}
	}
}
