/*
 * Wraps a Unity Toggle and rebroadcasts its value changes as callbacks that carry this button, so
 * listeners can tell buttons apart by Identifier. Each change raises ToggleChanged first, then
 * OnToggled or OnUntoggled for the new state. The Toggle listener is attached only while enabled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIToggleButton : MonoBehaviour
{
	public Action<UIToggleButton> ToggleChanged;
	public Action<UIToggleButton> OnToggled;
	public Action<UIToggleButton> OnUntoggled;

	public string Identifier;

	public bool Toggled
	{
		get
		{
			return m_toggle.isOn;
		}
		set
		{
			// Setting isOn to a different value makes the Toggle fire onValueChanged, so code that
			// sets this also gets the callbacks.
			m_toggle.isOn = value;
		}
	}

	[SerializeField]
	private Toggle m_toggle;
	[SerializeField]
	private LocalizeText m_buttonText;

	private void OnEnable()
	{
		m_toggle.onValueChanged.AddListener( OnValueChanged );
	}

	private void OnDisable()
	{
		m_toggle.onValueChanged.RemoveListener( OnValueChanged );
	}

	public void OnValueChanged(bool toggled)
	{
		if (ToggleChanged != null)
		{
			ToggleChanged(this);
		}

		if (toggled)
		{
			if(OnToggled != null)
			{
				OnToggled(this);
			}
		}
		else
		{
			if(OnUntoggled != null)
			{
				OnUntoggled(this);
			}
		}
	}

	/// <summary>
	/// Flips the state through Toggled, so the change raises the same callbacks as a click.
	/// </summary>
	public void Invoke()
	{
		Toggled = !Toggled;
	}
}
