using MelriLor.Core;
using UnityEngine;

public abstract class LocalizeTextBase : MonoBehaviour 
{
	public string Key;
    private bool m_started;
	
	public abstract string Value
	{
		set;
	}

	public object[] Parameters { get; set; }

	/// <summary>
	/// Subscribes here on first start; OnDisable unsubscribes and OnEnable subscribes again, so a
	/// re-enabled label refreshes and keeps following language changes.
	/// </summary>
	public void Start()
	{
		m_started = true;
		Localization.OnLanguageChangedEvent += OnLocalize;
		OnLocalize();
	}

	/// <summary>
	/// Skipped before Start so the first translation happens once, in Start.
	/// </summary>
	public void OnEnable()
	{
        if (m_started)
        {
            Localization.OnLanguageChangedEvent += OnLocalize;
            OnLocalize();
        }
	}

	public void OnDisable()
	{
		Localization.OnLanguageChangedEvent -= OnLocalize;
	}

	public abstract void SetDefaultKey();

	public void OnLocalize()
	{
		if (string.IsNullOrEmpty(Key))
		{
			SetDefaultKey();
		}

		if (!string.IsNullOrEmpty(Key))
		{
			if (Parameters == null)
			{
				// A null Parameters array selects plain translation; an empty array still goes
				// through formatting.
				Value = Singleton<Localization>.Instance.Translate(Key);
			}
			else
			{
				Value = Singleton<Localization>.Instance.TranslateWithParameter(Key, Parameters);
			}
		}
	}

	public void SetKey(string value)
	{
		Key = value;
		OnLocalize();
	}
}
