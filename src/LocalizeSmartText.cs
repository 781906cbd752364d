/*
 * Lets a SmartText label be driven by a localization key. The component writes translations into
 * the text, and the extension methods route text set from code through that key when the component
 * is present.
 */
using UnityEngine;
using MelriLor.UI;

[RequireComponent(typeof(SmartText))]
public class LocalizeSmartText : LocalizeTextBase
{
	public override string Value
	{
		set
		{
			// A null or empty translation leaves the displayed text as it was.
			if (!string.IsNullOrEmpty(value))
			{
				var textComponent = GetComponent<SmartText>();
                if (textComponent != null)
				{
					textComponent.text = value;
				}
			}
		}
	}

	public override void SetDefaultKey()
	{
		var textComponent = GetComponent<SmartText>();
		if (textComponent != null)
		{
			// When no key was set, the text authored on the component becomes the key.
			Key = textComponent.text;
		}
	}
}

public static class LocalizeSmartTextExtensions
{
	public static void SetText(this SmartText textField, string text, params object[] parameters)
	{
		var localizeTextComponenet = textField.GetComponent<LocalizeSmartText>();
		if (localizeTextComponenet != null)
		{
			localizeTextComponenet.Key = text;
			localizeTextComponenet.Parameters = parameters;
			localizeTextComponenet.OnLocalize();
		}
		else
		{
			textField.text = text;
		}
	}

	public static string GetText(this SmartText textField)
	{
		var localizeTextComponenet = textField.GetComponent<LocalizeSmartText>();
		if (localizeTextComponenet != null)
		{
			return localizeTextComponenet.Key;
		}
		return textField.text;
	}
}
