/*
 * Keeps three buttons in one container in step with the first-time offer, the subscription offer
 * and the event upsell. On enable it subscribes to each source's availability event and applies
 * the current state at once; on disable it unsubscribes. Each Setup method creates its button
 * hidden on the first call, then shows or hides it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Core;

/// <summary>
/// Controls which offer (if any) is enabled in the map scene
/// </summary>
public class OfferButtonHandler : MonoBehaviour
{
	
	[SerializeField]
	private OfferButton m_offerButtonPrefab;

	[SerializeField]
	private SubscriptionOfferButton m_subscriptionButtonPrefab;

	[SerializeField]
	private Transform m_offerButtonContainer;

	[SerializeField]
	private Sprite m_firstTimeOfferIcon;

	private OfferButton m_firstTimeOffer;

	private OfferButton m_eventOffer;

	private SubscriptionOfferButton m_subscriptionUpsell;

	private void OnEnable()
	{
		SubscriptionOffer.OfferAvailableChanged += SetupSubOffer;
		FirstTimeOffer.OfferAvailableChanged += SetupFirstTimeOffer;
		UpsellManager.OnUpsellOfferChanged += SetupEventOffer;

		//start with state of world at time of opening
		SetupSubOffer(Singleton<SubscriptionOffer>.Instance.OfferAvailable);
		// Uses OfferRunning rather than the initiation rule, so the button starts visible only for
		// an offer already stored as running.
		SetupFirstTimeOffer(Singleton<FirstTimeOffer>.Instance.OfferRunning);
		SetupEventOffer(SceneSingleton<UpsellManager>.Instance.HasUpsellOffer);

	}

	private void OnDisable()
	{

		SubscriptionOffer.OfferAvailableChanged -= SetupSubOffer;
		FirstTimeOffer.OfferAvailableChanged -= SetupFirstTimeOffer;
		UpsellManager.OnUpsellOfferChanged -= SetupEventOffer;
	}

	private void SetupFirstTimeOffer(bool show)
	{
		if (m_firstTimeOffer == null)
		{
			m_firstTimeOffer = Instantiate(m_offerButtonPrefab);
			// Passing false keeps the prefab's local layout instead of preserving its world
			// position under the container.
			m_firstTimeOffer.transform.SetParent(m_offerButtonContainer, false);
			m_firstTimeOffer.gameObject.SetActive(false);
		}

		if (show)
		{
			// Init runs on every show, so a newly stored OfferEnd reaches the countdown; ShowOffer
			// becomes the click callback.
			m_firstTimeOffer.Init(m_firstTimeOfferIcon, Singleton<FirstTimeOffer>.Instance.OfferEnd, Singleton<FirstTimeOffer>.Instance.ShowOffer);
			m_firstTimeOffer.gameObject.SetActive(true);
		}
		else
		{
			m_firstTimeOffer.gameObject.SetActive(false);
		}

	}

	private void SetupSubOffer(bool show)
	{
		if (m_subscriptionUpsell == null)
		{
			m_subscriptionUpsell = Instantiate(m_subscriptionButtonPrefab);
			m_subscriptionUpsell.transform.SetParent(m_offerButtonContainer, false);
			m_subscriptionUpsell.gameObject.SetActive(false);
		}

		if (show)
		{
			// SubscriptionOfferButton.Init does not use the date argument, because it reads
			// delivery times from the subscription state.
			m_subscriptionUpsell.Init(DateTime.MaxValue, Singleton<SubscriptionOffer>.Instance.ShowOffer);
			m_subscriptionUpsell.gameObject.SetActive(true);
		}
		else
		{
			m_subscriptionUpsell.gameObject.SetActive(false);
		}
	}

	private void SetupEventOffer(bool show)
	{
		if (m_eventOffer == null)
		{
			m_eventOffer = Instantiate(m_offerButtonPrefab);
			m_eventOffer.transform.SetParent(m_offerButtonContainer, false);
			m_eventOffer.gameObject.SetActive(false);
		}

		if (show)
		{
			// Showing is handed to UpsellManager.SetupOfferButton, run as a coroutine on this
			// component; hiding happens at once.
			StartCoroutine(SceneSingleton<UpsellManager>.Instance.SetupOfferButton(m_eventOffer));
		}
		else
		{
			m_eventOffer.gameObject.SetActive(false);
		}
	}
}
