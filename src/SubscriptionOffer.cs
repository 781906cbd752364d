/*
 * Tracks whether the subscription upsell is unlocked, saved as a single flag, and opens its window
 * once when it first becomes available. CheckOffer counts the offer as available if the flag is
 * set or the configured node condition holds. It raises OfferAvailableChanged only on a change
 * while the subscription config is enabled. On first availability it sets the flag and shows the
 * window. A separate coroutine, restarted on every subscription refresh, polls until the next
 * delivery time and then raises NextDeliveryAvailable.
 */
using MelriLor;
using MelriLor.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;

public class SubscriptionOffer : Singleton<SubscriptionOffer>
{
	/// <summary>
	/// Raised once the next delivery time has passed; SubscriptionOfferButton and
	/// SubscriptionRewardPopup redraw on it.
	/// </summary>
	public event Action NextDeliveryAvailable;

	private const string KeySubAvailable = "SubOfferAvailable";


	#region events
	public static Action<bool> OfferAvailableChanged = delegate { };
	#endregion

	private bool m_lastOfferAvailable;
	private MelriLor.FenbeLio.Services.PrivateUserStateService m_privateUserState;
	private Coroutine m_nextDeliveryCoroutine;
	private PlayerStateSubscription m_subscriptionState;
	/// <summary>
	/// Set for the whole of ShowOfferScreen, so ShowOffer ignores repeat calls until the offer
	/// window exits.
	/// </summary>
	private bool m_showingOffer = false;

	#region properties
	private MelriLor.FenbeLio.Services.PrivateUserStateService PrivateUserState
	{
		get
		{
			if (m_privateUserState == null)
			{
				m_privateUserState = MelriLor.FenbeLio.CoreObjectManager.ServiceManager.GetService<MelriLor.FenbeLio.Services.PrivateUserStateService>();
			}

			return m_privateUserState;
		}
	}

	public bool OfferAvailable
	{
		get
		{
			// An unset key reads as false, i.e. not yet unlocked.
			bool offered = PrivateUserState.GetUserStateData(KeySubAvailable) == null ? false : Convert.ToBoolean(PrivateUserState.GetUserStateData(KeySubAvailable));
			return offered;
		}
		set
		{
			PrivateUserState.SetUserStateData(KeySubAvailable, value);
		}
	}
	#endregion

	private void Awake()
	{
		m_subscriptionState = Singleton<PlayerState>.Instance.Subscription;
		m_subscriptionState.StateRefreshed += ResetDeliveryTimer;
		m_lastOfferAvailable = OfferAvailable;
	}

	private void OnDestroy()
	{
		// Unsubscribes only while the PlayerState singleton still exists.
		if (Singleton<PlayerState>.Exists)
		{
			m_subscriptionState.StateRefreshed -= ResetDeliveryTimer;
		}
	}

	public bool CheckOffer(bool showOfferIfValid = true)
	{
		bool offerAvailable = OfferAvailable || ShouldInitiateOffer();

		// While the config is disabled, neither the event nor m_lastOfferAvailable changes, so the
		// change is reported after the config is enabled.
		if (offerAvailable != m_lastOfferAvailable && m_subscriptionState.Config.Enabled)
		{
			OfferAvailableChanged(offerAvailable);
			m_lastOfferAvailable = offerAvailable;

			if (offerAvailable && showOfferIfValid) //if applicable, show the offer screen
			{
				// The saved flag makes availability permanent, so later checks skip the node test.
				OfferAvailable = true;

				ShowOffer(true);

				return true;
			}
		}

		return false;
	}

	bool ShouldInitiateOffer()
	{
		// Returns false once the flag is set, since CheckOffer already counts the flag.
		bool accepted = OfferAvailable;
		if (!accepted)
		{
			int mapIndex = m_subscriptionState.Config.MapIndexAvailable;
			// True while the configured node has started and the next one has not, or once the
			// configured node is completed; e.g. MapIndexAvailable 5 checks nodes 5 and 6.
			bool mapNodeStarted = NUF.NodeStarted(mapIndex) && !NUF.NodeStarted(mapIndex + 1);
			bool mapNodeCompleted = NUF.NodeCompleted(mapIndex);

			return mapNodeStarted || mapNodeCompleted;
		}

		return false;
	}

	public bool ShowOffer(bool systemInitiated = false)
	{
		if (m_showingOffer) return true;

		StartCoroutine(ShowOfferScreen());

		return true;
	}

	private IEnumerator ShowOfferScreen()
	{
		m_showingOffer = true;

		// Captured once, so the wait compares the active state against this same object.
		State mapState = Singleton<WindowFlow>.Instance.GetState("Map");

		//wait for map to be active state
		yield return new WaitUntil(() => Singleton<WindowFlow>.Instance.ActiveState == mapState);

		//trigger subscription offer
		State offerState = Singleton<WindowFlow>.Instance.Trigger("SubscriptionUpsell");

		//wait for window flow to exit
		//NB: the offer state won't be exited through WindowFlow
		yield return new WaitUntil(() => offerState.StateHasExited);

		m_showingOffer = false;
	}

	#region refresh delivery


	/// <summary>
	/// Replaces any running wait, and starts a new one only if the next delivery is now or later; a
	/// past delivery time leaves no timer.
	/// </summary>
	private void ResetDeliveryTimer()
	{
		if (m_nextDeliveryCoroutine != null)
		{
			StopCoroutine(m_nextDeliveryCoroutine);
		}

		if (Singleton<PlayerState>.Instance.Subscription.NextDelivery >= MM.Online.Services.TimeService.ComputedCurrentServerTime)
		{
			m_nextDeliveryCoroutine = StartCoroutine(WaitNextDelivery());
		}
	}

	IEnumerator WaitNextDelivery()
	{
		while (m_subscriptionState.NextDelivery >= MM.Online.Services.TimeService.ComputedCurrentServerTime)
		{
			TimeSpan until = m_subscriptionState.NextDelivery.Subtract(MM.Online.Services.TimeService.ComputedCurrentServerTime);
			// Each sleep is capped at 5 seconds, so a NextDelivery changed mid-wait is noticed
			// within 5 s; e.g. 12 s left sleeps 5, 5, then about 2.
			float waitTime = Mathf.Min((float)until.TotalSeconds, 5);
			yield return new WaitForSecondsRealtime(waitTime);
		}

		if (NextDeliveryAvailable != null)
		{
			NextDeliveryAvailable();
		}
		m_nextDeliveryCoroutine = null;
	}
	#endregion
}
