/*
 * Configures a text entry popup; OnOKCoroutine takes a string and returns a coroutine enumerator.
 */
using System;
using System.Collections;

public struct TextEntryDefinition
{
	public TextEntryPopup.LayoutType type;

	public string title;

	public string defaultText;

	public int characterLimit;

	public bool hasCancelButton;

	public Func<string, IEnumerator> OnOKCoroutine;
}
