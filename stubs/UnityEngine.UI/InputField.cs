// Stand-in for UnityEngine.UI.InputField (Unity UI): text cut to characterLimit, raising onValueChanged on change.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		[Serializable]
		public class OnChangeEvent : UnityEvent<string>
		{
		}

		[SerializeField]
		protected string m_Text = string.Empty;
		[SerializeField]
		int m_CharacterLimit;
		[SerializeField]
		OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		bool m_Focused;

		public OnChangeEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}

		public string text
		{
			get { return m_Text; }
			set
			{
				string newText = value ?? string.Empty;
				if (m_CharacterLimit > 0 && newText.Length > m_CharacterLimit)
				{
					newText = newText.Substring(0, m_CharacterLimit);
				}
				if (m_Text == newText)
				{
					return;
				}
				m_Text = newText;
				m_OnValueChanged.Invoke(m_Text);
			}
		}

		public int characterLimit
		{
			get { return m_CharacterLimit; }
			set
			{
				m_CharacterLimit = Math.Max(0, value);
				text = m_Text;
			}
		}

		public bool isFocused
		{
			get { return m_Focused; }
		}

		public void ActivateInputField()
		{
			// Focus is set at once here, while Unity's InputField only marks itself to activate,
			// so its isFocused turns true on the next LateUpdate.
			m_Focused = IsActive() && IsInteractable();
		}
	}
}
