/*
 * Claims alliance event payouts and fetches event messages and event rewards for the current user,
 * returning each as a typed result on an AsyncMMOperation. Only the payout claim forwards its
 * reply to MessageDispatcher; the two messaging calls just parse lists out of the reply through
 * ReadList. On failure each result is completed without being filled.
 */
using UnityEngine;
using MelriLor;
using MelriLor.FenbeLio.Services;
using System;
using System.Collections.Generic;
using MelriLor.FenbeLio;
using MM.Online;
using MM.Online.Models;
using MelriLor.Core;

namespace MM.Online
{
	public class EventService : MMService
	{
		private UserService m_userService;

		public EventService ()
		{
		}

		//__________________________________________________________________________________________

		public override void Start(MMRequestManager requestManager, OnlineServiceManager serviceManager)
		{
			base.Start(requestManager, serviceManager);
			// Start must run before any request, because it supplies the user sent with each one.
			m_userService = CoreObjectManager.ServiceManager.GetService<UserService>();
		}

		//__________________________________________________________________________________________
		public AsyncMMOperation<PayoutRewardResponse> ClaimEventReward(List<int> eventIds)
		{
			// The claim goes to an alliance endpoint, with eventIds sent as the list given.
			var request = new Request("/mm/alliance/claim_payout_rewards", m_userService.CurrentUser, Request.Type.POST);
			request.SetArgument("event_ids", eventIds);
			var op = new AsyncMMOperation<PayoutRewardResponse>(request);

			request.SetCompleteCallback(r => 
				{
					var result = new PayoutRewardResponse();
					if (r.IsSuccessful && r.ResponseData != null)
					{
						MessageDispatcher.Instance.OnMessageReceived(request);
						result.Success = true;
						result.RequestStatus = r.Status;
						// The payout summary is built from the whole reply tree.
						result.Summary = AllianceLabWeeklyPayout.CreateFromDataTree(request.ResponseData);
					}

					op.Complete(result);
				});

			m_requestManager.Post(request);

			return op;
		}

		public AsyncMMOperation<UserEventMessages> RequestEventUserMessages()
		{
			var request = new Request("/mm/messaging/events", m_userService.CurrentUser, Request.Type.POST);
			var op = new AsyncMMOperation<UserEventMessages>(request);

			request.SetCompleteCallback(r =>
				{
					var result = new UserEventMessages();
					if (r.IsSuccessful && r.ResponseData != null)
					{
						result.Success = true;
						result.RequestStatus = r.Status;
						// Each of the three lists is optional. A missing key leaves that
						// collection as the result object created it.
						ReadList(r.ResponseData, "user", tree => result.UserEvents.Add(EventMessage.LoadFromDataTree(tree)));
						ReadList(r.ResponseData, "alliance", tree => result.AllianceEvents.Add(EventMessage.LoadFromDataTree(tree)));
						ReadList(r.ResponseData, "app", tree => result.AppEvents.Add(EventMessage.LoadFromDataTree(tree)));
					}

					op.Complete(result);
				});

			m_requestManager.Post(request);

			return op;
		}

		public AsyncMMOperation<UserEventRewards> RequestEventRewards()
		{
			var request = new Request("/mm/messaging/event_rewards", m_userService.CurrentUser, Request.Type.POST);
			var op = new AsyncMMOperation<UserEventRewards>(request);

			request.SetCompleteCallback(r =>
				{
					var result = new UserEventRewards();
					if (r.IsSuccessful && r.ResponseData != null)
					{
						result.Success = true;
						result.RequestStatus = r.Status;
						// Each reward entry becomes a plain Message rather than an EventMessage.
						ReadList(r.ResponseData, "rewards", tree => result.RewardMessages.Add(Message.LoadFromDataTree(tree)));
					}

					op.Complete(result);
				});

			m_requestManager.Post(request);

			return op;
		}

		/// <summary>
		/// Calls read once for each list entry that is a Dictionary. A missing key, or a value of
		/// another type, does nothing, and non-dictionary entries are skipped; for example, a list
		/// holding a tree, the number 5 and another tree invokes read twice.
		/// </summary>
		private static void ReadList(IDictionary<string, object> data, string key, Action<Dictionary<string, object>> read)
		{
			List<object> items;
			if (Helpers.TryGetTypedValue(data, key, out items))
			{
				foreach (var item in items)
				{
					var tree = item as Dictionary<string, object>;
					if (tree != null)
					{
						read(tree);
					}
				}
			}
		}
	}

	public class PayoutRewardResponse : ServerResponse
	{
		/// <summary>
		/// Built without a request; ClaimEventReward fills Success, RequestStatus and Summary
		/// afterwards.
		/// </summary>
		public PayoutRewardResponse() : base(null){}

		public AllianceLabWeeklyPayout Summary;
	}
}
