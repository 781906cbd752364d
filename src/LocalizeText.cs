/*
 * Binds a UI Text to a localization key: translations are written into its text. The extension
 * methods set, read or re-parameterise that key when the component is present and fall back to the
 * raw text otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class LocalizeText : LocalizeTextBase
{
    public override string Value
    {
        set
        {
            if (!string.IsNullOrEmpty(value))
            {
                var textComponent = GetComponent<Text>();
                if (textComponent != null)
                {
                    textComponent.text = value;
                }
            }
        }
    }

	public override void SetDefaultKey()
	{
		var textComponent = GetComponent<Text>();
		if (textComponent != null)
		{
			Key = textComponent.text;
		}
	}
}

public static class LocalizeTextExtensions
{
	public static void SetText(this Text textField, string text, params object[] parameters)
	{
		var localizeTextComponenet = textField.GetComponent<LocalizeText>();
		if (localizeTextComponenet != null)
		{
			// Text supplied from code becomes the key. When no arguments are passed, params gives
			// an empty array rather than null, so OnLocalize still takes the parameter-formatting
			// path.
			localizeTextComponenet.Key = text;
			localizeTextComponenet.Parameters = parameters;
			localizeTextComponenet.OnLocalize();
		}
		else
		{
			// Without the component the text is shown as given and the parameters are unused.
			textField.text = text;
		}
	}

	public static string GetText(this Text textField)
	{
		var localizeTextComponenet = textField.GetComponent<LocalizeText>();
		if (localizeTextComponenet != null)
		{
			// This returns the key, not the translated text on screen.
			return localizeTextComponenet.Key;
		}
		return textField.text;
	}

	public static void UpdateParameters(this Text textField, params object[] parameters)
	{
		var localizeTextComponenet = textField.GetComponent<LocalizeText>();
		if (localizeTextComponenet != null)
		{
			localizeTextComponenet.Parameters = parameters;
			localizeTextComponenet.OnLocalize();
		}
	}
}
