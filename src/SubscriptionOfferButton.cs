/*
 * Map button for the subscription. It mirrors the delivery state into four Animator flags, a
 * countdown and a collect badge. Clicks go either to the purchase popup or to the rewards window.
 * It redraws on enable, on each subscription refresh, and when SubscriptionOffer reports the next
 * delivery is due.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using MelriLor;
using MelriLor.Core;

public class SubscriptionOfferButton : OfferButtonGraphic
{
	[SerializeField]
	private TextTimer m_textTimer;

	[SerializeField]
	private Text m_timerText;

	[SerializeField]
	private Text m_collectText;

	[SerializeField]
	private GameObject m_collectBadge;
	[SerializeField]
	private Text m_collectBadgeText;

	private Func<bool,bool> m_onShowOffer;
	private PlayerStateSubscription m_subsState;


	private void Awake()
	{
		m_subsState = Singleton<PlayerState>.Instance.Subscription;
		// Subscribed in Awake and removed in OnDestroy, so redraws also happen while the object is
		// inactive.
		m_subsState.StateRefreshed += OfferStateChanged;
	}

	public void Init(DateTime nextDelivery, Func<bool,bool> onShowOffer)
	{
		m_onShowOffer = onShowOffer;

		Singleton<SubscriptionOffer>.Instance.NextDeliveryAvailable += OfferStateChanged;
	}

	void OnEnable()
	{
		OfferStateChanged();
	}

	private void OnDestroy()
	{
		m_subsState.StateRefreshed -= OfferStateChanged;
		Singleton<SubscriptionOffer>.Instance.NextDeliveryAvailable -= OfferStateChanged;
	}

	public void OfferStateChanged()
	{
		bool showTimer = false;
		bool isCollect = false;

		// All four flags are cleared first, so each of the four listed states ends with exactly
		// one flag set; any other state leaves all false and hides the timer and badge.
		m_animator.SetBool("Buy", false);
		m_animator.SetBool("Renew", false);
		m_animator.SetBool("Collect", false);
		m_animator.SetBool("NonePending", false);

		switch(m_subsState.DeliveryState)
		{
			case PlayerStateSubscription.State.Buy:
				m_animator.SetBool("Buy", true);
				break;
			case PlayerStateSubscription.State.Renew:
				m_animator.SetBool("Renew", true);
				break;
			case PlayerStateSubscription.State.ReadyToCollect:
				isCollect = true;
				showTimer = false;
				m_animator.SetBool("Collect", true);
				break;
			case PlayerStateSubscription.State.Waiting:
				showTimer = true;
				isCollect = false;
				m_animator.SetBool("NonePending", true);
				break;
		}

		if (showTimer)
		{
			m_textTimer.Expires = m_subsState.NextDelivery;
		}

		m_textTimer.gameObject.SetActive(showTimer);
		m_timerText.gameObject.SetActive(showTimer);

		m_collectText.gameObject.SetActive(isCollect);

		m_collectBadge.SetActive(isCollect);
		if (isCollect)
		{
			// The badge shows the pending day count as plain text, e.g. "3".
			m_collectBadgeText.text = string.Format("{0}", m_subsState.DaysPendingReward);
		}
	}

	public void ShowOffer()
	{
		switch (Singleton<PlayerState>.Instance.Subscription.DeliveryState)
		{
			case PlayerStateSubscription.State.Buy:
			case PlayerStateSubscription.State.Renew:
				// Calls the callback stored by Init, so Init must run before a click; false marks
				// the open as not system-initiated.
				m_onShowOffer.Invoke(false); //this will activate the popup
				break;
			case PlayerStateSubscription.State.ReadyToCollect:
			case PlayerStateSubscription.State.Waiting:
				Singleton<WindowFlow>.Instance.Trigger("SubscriptionRewards");
				break;
		}
	}
}
