/*
 * Window listing subscription rewards. In the Waiting state it shows the daily amounts from
 * config, a CLOSE label and a countdown to the next delivery. In ReadyToCollect it fetches the
 * pending delivery from the server and fills in the real amounts behind a loading spinner. Collect
 * either closes the window or sends the collect request, holding the button in a loading state,
 * and then goes Back. It repopulates on enable and whenever SubscriptionOffer reports that the
 * next delivery is due.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MelriLor;
using MelriLor.Core;
using MM.Online;
using MM.Online.Models;
using MelriLor.UI;

public class SubscriptionRewardPopup : WindowScene
{
	[SerializeField]
	private Text m_daysLeft;

	[SerializeField]
	private GameObject m_firstDeliveryDoubled;

	[SerializeField]
	private Text m_monsterSummonAmount;
	[SerializeField]
	private SmartText m_rawArcAmount;

	[SerializeField]
	private TextTimer m_nextDeliveryTimer;
	[SerializeField]
	private GameObject m_nextDeliveryNode;

	[SerializeField]
	private UberButton m_collectButton;
	[SerializeField]
	private Text m_collectText;

	[SerializeField]
	private GameObject m_loadingSpinner;

	[SerializeField]
	private GameObject[] m_rewardContainers;

	[SerializeField]
	private GameObject m_timerContainer;


	private void OnEnable()
	{
		Singleton<SubscriptionOffer>.Instance.NextDeliveryAvailable += OfferStateChanged;
		OfferStateChanged();
	}

	void OfferStateChanged()
	{
		Populate();
	}

	void Populate()
	{
		PlayerStateSubscription sub = Singleton<PlayerState>.Instance.Subscription;

		// A negative DaysLeft hides the label.
		m_daysLeft.gameObject.SetActive(sub.DaysLeft >= 0);
		m_daysLeft.UpdateParameters(sub.DaysLeft);

		if (sub.DeliveryState == PlayerStateSubscription.State.Waiting)
		{
			m_firstDeliveryDoubled.SetActive(false);
			m_monsterSummonAmount.UpdateParameters(sub.Config.DailyMonsterSummons);
			// Reuses the text's current format and supplies the new amount.
			m_rawArcAmount.SetText(m_rawArcAmount.GetText(), sub.Config.DailyAllianceCurrency);
			m_collectText.SetText("CLOSE");

			m_timerContainer.SetActive(true);
			m_nextDeliveryTimer.Expires = sub.NextDelivery;
			m_nextDeliveryNode.SetActive(true);
		}
		else if (sub.DeliveryState == PlayerStateSubscription.State.ReadyToCollect)
		{
			// Fetches from the server in a coroutine; any other state leaves the fields as they
			// were.
			StartCoroutine(PopulateDelivery());
		}
	}

	/// <summary>
	/// The spinner and the reward containers are never shown together.
	/// </summary>
	void EnableLoading(bool enable)
	{
		m_loadingSpinner.SetActive(enable);

		foreach(var rewardContainer in m_rewardContainers)
		{
			rewardContainer.SetActive(!enable);
		}
	}

	IEnumerator PopulateDelivery()
	{
		EnableLoading(true);
		m_timerContainer.SetActive(false);

		PlayerStateSubscription sub = Singleton<PlayerState>.Instance.Subscription;

		GetSubscriptionDelivery request = UserSubscription.GetDelivery();
		yield return request;

		if (request.IsSuccessful)
		{
			SubscriptionDelivery delivery = request.Delivery;

			// The doubled marker appears only for a first delivery.
			m_firstDeliveryDoubled.SetActive(delivery.IsFirstDelivery && m_firstDeliveryDoubled != null);
			m_monsterSummonAmount.UpdateParameters(delivery.FreeMonsterSummons);
			m_rawArcAmount.SetText(m_rawArcAmount.GetText(), delivery.AllianceCurrency);
			m_nextDeliveryNode.SetActive(false);

			// One day or less uses the single-collect text; two or more pass the count, e.g. 3
			// days gives SUB_COLLECT_B with 3.
			if (delivery.DaysCovered < 2)
			{
				m_collectText.SetText("SUB_COLLECT_A");
			}
			else
			{
				m_collectText.SetText("SUB_COLLECT_B", delivery.DaysCovered);
			}
		}

		// Loading clears whatever the result; on failure the reward fields keep their earlier
		// values.
		EnableLoading(false);

	}

	private void OnDisable()
	{
		Singleton<SubscriptionOffer>.Instance.NextDeliveryAvailable -= OfferStateChanged;
	}


	public void OnCollectClicked()
	{
		PlayerStateSubscription sub = Singleton<PlayerState>.Instance.Subscription;

		if (sub.DeliveryState == PlayerStateSubscription.State.Waiting)
		{
			OnClose();
		}
		else if (sub.DeliveryState == PlayerStateSubscription.State.ReadyToCollect)
		{
			StartCoroutine(CollectDeliveries());
		}

		
	}

	IEnumerator CollectDeliveries()
	{
		// Saved so the button goes back to its earlier state once the request finishes, whatever
		// its result.
		ButtonType prevState = m_collectButton.ButtonState;

		m_collectButton.ButtonState = ButtonType.Loading;

		CollectPedningDeliveries request = UserSubscription.CollectDeliveries();
		yield return request;

		m_collectButton.ButtonState = prevState;


		if (request.IsSuccessful)
		{
			WindowFlow.Trigger("Back");
		}
		else
		{
			WindowFlow.Trigger("Back");
		}
	}

	public void OnClose()
	{
		WindowFlow.Trigger("Back");
	}
}
