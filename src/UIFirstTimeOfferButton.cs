/*
 * Shows the first-time offer through an Animator flag and a countdown label. The flag starts from
 * OfferRunning and then follows OfferAvailableChanged. Each frame the remaining time is read, but
 * the label is redrawn only when the whole-second value changes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using MelriLor;
using MelriLor.Core;

public class UIFirstTimeOfferButton : MonoBehaviour
{
	[SerializeField]
	private Text m_timerText;

	[SerializeField]
	private Animator m_Animator;

	private int m_currentTimeRemaining;

	private void OnEnable()
	{
		FirstTimeOffer.OfferAvailableChanged += OnOfferAvailableChanged;

		EnableButton(Singleton<FirstTimeOffer>.Instance.OfferRunning);
	}

	private void OnDisable()
	{
		FirstTimeOffer.OfferAvailableChanged -= OnOfferAvailableChanged;
	}

	void EnableButton(bool enable)
	{
		if (m_Animator != null)
		{
			m_Animator.SetBool("FirstTimeOffer", enable);
		}
	}

	private void OnOfferAvailableChanged(bool offerAvailable)
	{
		EnableButton(offerAvailable);
	}

	private void Update()
	{
		UpdateTimer();
	}

	private void UpdateTimer()
	{
		if (m_timerText != null)
		{
			TimeSpan timeRemaining = Singleton<FirstTimeOffer>.Instance.OfferTimeRemaining;
			// An expired offer gives a negative span, which is clamped to 0 for the change check.
			int timeRemainingSeconds = Mathf.Max(0, (int)timeRemaining.TotalSeconds);

			if (m_currentTimeRemaining != timeRemainingSeconds)
			{
				m_currentTimeRemaining = timeRemainingSeconds;

				// The text is formatted from the unclamped span.
				m_timerText.SetText(timeRemaining.ToReadableString(true, 2).ToString());
			}
		}
	}

	/// <summary>
	/// Passing false keeps opens from this button out of the impression count.
	/// </summary>
	public void OnOfferClicked()
	{
		//Show offer screen
		Singleton<FirstTimeOffer>.Instance.ShowOffer(false);
	}
}
