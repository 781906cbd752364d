// Stand-in for UnityEngine.UI.Dropdown (Unity UI): the option list and the chosen index, raising onValueChanged on change.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			[SerializeField]
			string m_Text;

			public OptionData()
			{
			}

			public OptionData(string text)
			{
				m_Text = text;
			}

			public string text
			{
				get { return m_Text; }
				set { m_Text = value; }
			}
		}

		[Serializable]
		public class DropdownEvent : UnityEvent<int>
		{
		}

		[SerializeField]
		List<OptionData> m_Options = new List<OptionData>();
		[SerializeField]
		int m_Value;
		[SerializeField]
		DropdownEvent m_OnValueChanged = new DropdownEvent();

		public List<OptionData> options
		{
			get { return m_Options; }
			set { m_Options = value; }
		}

		public DropdownEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}

		public int value
		{
			get { return m_Value; }
			set
			{
				if (m_Value == value || m_Options.Count == 0)
				{
					return;
				}
				m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
				m_OnValueChanged.Invoke(m_Value);
			}
		}

		public void AddOptions(List<string> options)
		{
			foreach (string option in options)
			{
				m_Options.Add(new OptionData(option));
			}
		}

		public void ClearOptions()
		{
			m_Options.Clear();
			m_Value = 0;
		}
	}
}
