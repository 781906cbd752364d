/*
 * Shows a countdown to the Expires time, measured against the computed server time. Setting
 * Expires starts polling in Update. Each poll sets RemainingTime, which redraws the text only when
 * the whole-second count changes, and polling stops once that count reaches zero.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using static MM.Online.Services;
using MelriLor.Core;

public class TextTimer : MonoBehaviour
{
	[SerializeField] private Text m_textValue;
	[SerializeField] private bool m_useTimerIcon;

	[SerializeField] private bool m_includeEndsIn;

	private TimeSpan m_timeSpan;
	private DateTime m_expires;
	private Boolean m_waiting;
	private Int32 m_secondsRemaining = -1;

	public TimeSpan RemainingTime
	{ 
		get
		{
			return m_timeSpan;
		}
		set 
		{
			var time = value;
			// Truncated to whole seconds and clamped at zero. For example, 5.9 s and 5.2 s both
			// give 5, so the second value causes no redraw, and any negative span gives 0.
			var seconds = Mathf.Max(0, (Int32)time.TotalSeconds);

			if (seconds != m_secondsRemaining)
			{
				m_timeSpan = time;
				m_secondsRemaining = seconds;
				UpdateText ();

				if (seconds <= 0 && m_waiting) 
				{
					m_waiting = false;
				}
			}
		}
	}

	public DateTime Expires { 
		get
		{
			return m_expires;
		}
		set
		{
			m_expires = value;
			m_waiting = true;
			// Resetting to -1 makes sure the first update after a new expiry redraws the text.
			m_secondsRemaining = -1;
			UpdateTimeRemaining(m_expires);
		}
	}

	public bool UseTimerIcon { 
		get
		{
			return m_useTimerIcon;
		}
		set
		{
			m_useTimerIcon = value;
		}
	} 

	public bool IncludeEndsIn { 
		get
		{
			return m_includeEndsIn;
		}
		set
		{
			m_includeEndsIn = value;
		}
	} 

	public Boolean Finished
	{ 
		get
		{
			return m_secondsRemaining == 0;
		}
	} 

	private void UpdateText()
	{ 
		if (IncludeEndsIn) 
		{
			m_textValue.text = Localization.Instance.TranslateWithParameter ("ENDS_IN", m_timeSpan.ToReadableString(m_useTimerIcon));
		}
		else 
		{
			m_textValue.text = m_timeSpan.ToReadableString (m_useTimerIcon);
		}
	}

	public void UpdateTimeRemaining(DateTime expiration)
	{
		RemainingTime = expiration.Subtract (TimeService.ComputedCurrentServerTime );
	}

	private void Update()
	{
		if(m_waiting)
		{
			UpdateTimeRemaining(m_expires);
		}
	}
}
