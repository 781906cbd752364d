/*
 * Builds and runs store-related server requests: claiming the reward for a purchase receipt,
 * claiming a VIP purchase receipt, and fetching a timed offer view. The static Store class only
 * constructs the request objects. Each ProcessRequest coroutine then asks the StoreService for an
 * operation, waits on it, and copies the status and results onto the request. The two claim
 * requests log in first, stop if no player comes back, and optionally cover the screen with the
 * request blocker while waiting. The offer view skips login and always shows the blocker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MM.Online.Models;
using MelriLor;
using MelriLor.FenbeLio;
using Definitions;

namespace MM.Online
{
	public static class Store
	{
		public static ClaimStorePurchaseRequest ClaimPurchase(string receipt, bool showBlocker = false)
		{
			return new ClaimStorePurchaseRequest(receipt, showBlocker);
		}

		public static ClaimVipPurchaseRequest ClaimVipPurchase(string receipt, bool showBlocker = false)
		{
			return new ClaimVipPurchaseRequest(receipt, showBlocker);
		}

		public static TimelineOfferViewRequest TimelineOfferShow(float predictedSpend28Days)
		{
			return new TimelineOfferViewRequest(predictedSpend28Days);
		}
	}

	/// <summary>
	/// Claims the reward of a store purchase.
	/// </summary>
	public class ClaimStorePurchaseRequest : ServiceRequest
	{
		private readonly string m_receipt;
		private readonly bool   m_showBlocker;
		public ServerMonster Monster;
		public ServerArtefact Artefact;

		/// <summary>
		/// Create a new claim purchase request for the given receipt.
		/// </summary>
		public ClaimStorePurchaseRequest(string receipt, bool showBlocker)
		{
			m_receipt = receipt;
			m_showBlocker = showBlocker;
		}
		
		protected override IEnumerator ProcessRequest()
		{
			LoginMMServer playerRequest = MonsterMasterUser.Login();

			yield return playerRequest;
			
			if(playerRequest.Player == null)
			{
				yield break;
			}
			
			// The blocker is shown only after login succeeds, so a failed login never leaves it on
			// screen.
			if (m_showBlocker)
			{
				SceneSingleton<RequestBlockerScreen>.Instance.Show();
			}
			
			var storeService = OnlineServiceManager.Instance.GetService<StoreService>();
			AsyncMMOperation<RewardResult> request = storeService.ClaimPurchase(m_receipt);
			
			yield return request.Wait();

			// Hidden straight after the wait, whether the claim succeeded or failed, so every Show
			// is matched by a Hide.
			if (m_showBlocker)
			{
				SceneSingleton<RequestBlockerScreen>.Instance.Hide();
			}

			Status = request.Request.Status;

			if (request.IsSuccessful)
			{
				// Monster and Artefact are filled only on success; on failure both stay null.
				Monster = request.Data.Monster;
				Artefact = request.Data.Artefact;
				IsSuccessful = true;
			}
		}
	}
	
	public class ClaimVipPurchaseRequest : ServiceRequest
	{
		private readonly string m_receipt;
		private readonly bool m_showBlocker;

		public ClaimVipPurchaseRequest(string receipt, bool showBlocker)
		{
			m_receipt = receipt;
			m_showBlocker = showBlocker;
		}

		protected override IEnumerator ProcessRequest()
		{
			LoginMMServer playerRequest = MonsterMasterUser.Login();

			yield return playerRequest;

			if (playerRequest.Player == null)
			{
				yield break;
			}

			if (m_showBlocker)
			{
				SceneSingleton<RequestBlockerScreen>.Instance.Show();
			}

			var storeService = OnlineServiceManager.Instance.GetService<StoreService>();
			AsyncMMOperation<ServerResponse> request = storeService.ClaimVipPurchase(m_receipt);
			yield return request.Wait();

			if (m_showBlocker)
			{
				SceneSingleton<RequestBlockerScreen>.Instance.Hide();
			}

			Status = request.Request.Status;

			if (request.IsSuccessful)
			{
				IsSuccessful = true;
			}
		}
	}

	public class TimelineOfferViewRequest : ServiceRequest
	{
		private string                   m_productId;
		private RewardDefinition         m_reward;
		private long                     m_expires;
		private float                    m_predictedSpend28Days;

		public string ProductId => m_productId;
		public RewardDefinition Reward => m_reward;
		/// <summary>
		/// Converts the stored epoch value to a UTC DateTime on each read.
		/// </summary>
		public DateTime Expires => m_expires.EpochTimeToUTCTime();

		public TimelineOfferViewRequest(float predictedSpend28Days)
		{
			m_predictedSpend28Days = predictedSpend28Days;
		}

		protected override IEnumerator ProcessRequest()
		{
			// The blocker is shown before the request and hidden at the end in both outcomes; no
			// login check is made here.
			SceneSingleton<RequestBlockerScreen>.Instance.Show();
			
			var storeService = OnlineServiceManager.Instance.GetService<StoreService>();
			AsyncMMOperation<ServerResponse> request = storeService.TimelineOfferView(m_predictedSpend28Days);
			yield return request.Wait();

			if (request.IsSuccessful)
			{
				// Success depends only on the operation, so it is reported even when the offer
				// data below is missing or incomplete.
				IsSuccessful = true;
				
				// The chained checks short-circuit, so Reward is built only when offer,
				// product_id, reward_data and expire are all present with the expected types;
				// otherwise Reward stays null.
				if(request.Request.ResponseData.TryGetTypedValue("offer", out IDictionary<string, object> offerData) &&
				   offerData.TryGetTypedValue("product_id", out m_productId) &&
				   offerData.TryGetTypedValue("reward_data", out IDictionary<string, object> rewardData) &&
				   offerData.TryGetTypedValue("expire", out m_expires))
				{
					m_reward = RewardDefinition.TryGetRewardFromData(rewardData);
				}
			}
			
			SceneSingleton<RequestBlockerScreen>.Instance.Hide();
		}
	}
}
