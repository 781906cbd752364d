/*
 * Shows a text-entry popup in one of several serialized layouts, selected by the definition's
 * type. Open configures the chosen layout and resets Valid. The OK button stays inactive while the
 * input is empty. Pressing OK marks the entry Valid, runs the optional OK coroutine with the typed
 * text, and closes the popup once that coroutine finishes.
 */
using System.Collections;
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;

public class TextEntryPopup : Popup<TextEntryDefinition>
{
	public enum LayoutType
	{
		Small,
		Big
	}

	[SerializeField] List<TextEntryLayout> layouts = new List<TextEntryLayout>();

	TextEntryLayout m_currentLayout;
	System.Func<string, IEnumerator> m_onOKCoroutine;

	public bool Valid { get; private set; }

	public string GetText()
	{
		return m_currentLayout != null ? m_currentLayout.TextInput.text : null;
	}

	public override bool Open(TextEntryDefinition defaults)
	{
		Valid = false;

		// If several layouts share the requested type, the last one becomes current; every
		// non-matching layout is hidden.
		foreach (TextEntryLayout l in layouts)
		{
			if(l.Type == defaults.type)
			{
				m_currentLayout = l;
				l.Root.SetActive(true);
			}
			else
			{
				l.Root.SetActive(false);
			}
		}

		m_currentLayout.TextInput.text = defaults.defaultText;
		m_currentLayout.TitleText.SetText(defaults.title);
		m_currentLayout.TextInput.characterLimit = defaults.characterLimit;

		m_currentLayout.CancelButton.SetActive(defaults.hasCancelButton);

		m_onOKCoroutine = defaults.OnOKCoroutine;

		OnTextChanged();

		m_animator.SetBool("Open", true);
		m_currentLayout.TextInput.ActivateInputField();
		// Without a cancel button, the back button is locked, so the popup can only be left
		// through OK.
		Singleton<BackButtonHandler>.Instance.ModalLock = !defaults.hasCancelButton;

		return true;
	}

	void OnDisable()
	{
		Singleton<BackButtonHandler>.Instance.ModalLock = false;
		// Takes the OK button out of the Loading state set when OK was pressed.
		m_currentLayout.OKButton.ButtonState = ButtonType.CTP;
	}

	public void OnTextChanged()
	{
		m_currentLayout.OKButton.ButtonState = (m_currentLayout.TextInput.text.Length == 0 ? ButtonType.Inactive : ButtonType.CTP);
	}

	public void OnOKClicked()
	{
		StartCoroutine(OnOKClickedCoroutine());
	}

	IEnumerator OnOKClickedCoroutine()
	{
		m_currentLayout.OKButton.ButtonState = ButtonType.Loading;

		Valid = true;

		if(m_onOKCoroutine != null)
		{
			yield return m_onOKCoroutine(GetText());
		}

		Close();
	}

	public void OnCancelClicked()
	{
		Close();
	}

	[System.Serializable]
	class TextEntryLayout
	{
		public LayoutType Type;
		public GameObject Root;
		public InputField TextInput;
		public Text TitleText;
		public UberButton OKButton;
		public GameObject CancelButton;
	}
}
