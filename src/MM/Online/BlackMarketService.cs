/*
 * Sends black market purchase and refresh requests for the current player and completes an
 * AsyncMMOperation with the outcome. Both methods forward a successful reply to MessageDispatcher
 * before completing. Purchase returns a RewardResult that is populated only on success, and
 * RefreshBlackMarket returns true or false.
 */
using UnityEngine;
using MelriLor;
using MelriLor.FenbeLio.Services;
using System;
using MelriLor.FenbeLio;
using MelriLor.Core;

namespace MM.Online
{
	public class BlackMarketService : MMService
	{
		/// <summary>
		/// Holds the PlayerService, whose CurrentUser is sent with each request.
		/// </summary>
		private PlayerService m_userService;

		//__________________________________________________________________________________________

		public BlackMarketService()
		:	base()
		{
		}

		//__________________________________________________________________________________________

		public override void Start(MMRequestManager requestManager, OnlineServiceManager serviceManager)
		{
			base.Start(requestManager, serviceManager);
		
			// Looked up through OnlineServiceManager.Instance rather than the serviceManager
			// passed in.
			m_userService = OnlineServiceManager.Instance.GetService<PlayerService>();
		}

		public AsyncMMOperation<RewardResult> Purchase(string slotID)
		{
			var request = new Request("/mm/black_market/purchase", m_userService.CurrentUser, Request.Type.POST);

			request.SetArgument("slot_id", slotID);

			var op = new AsyncMMOperation<RewardResult>(request);

			request.SetCompleteCallback((r) => 
			                             {
				var reward = new RewardResult();

				if (r.IsSuccessful && r.ResponseData != null)
				{
					MessageDispatcher.Instance.OnMessageReceived(r);
					// Fills the reward from the reply after dispatch. On failure the caller gets
					// an unpopulated RewardResult rather than null.
					reward.Populate(r);
				}

				op.Complete(reward);
			});

			m_requestManager.Post(request);

			return op;
		}

		public AsyncMMOperation<bool> RefreshBlackMarket()
		{
			var request = new Request("/mm/black_market/refresh", m_userService.CurrentUser, Request.Type.POST);

			var op = new AsyncMMOperation<bool>(request);
			request.SetCompleteCallback((r) => 
			                             {
				var success = false;
				// Unlike Purchase, success here needs only IsSuccessful; the reply data is not
				// checked.
				if (r.IsSuccessful)
				{
					MessageDispatcher.Instance.OnMessageReceived(r);
					success = true;	
				}

				op.Complete(success);
			});

			m_requestManager.Post(request);
			return op;
		}
	}
}
