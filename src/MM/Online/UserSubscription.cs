/*
 * Two coroutine jobs for the VIP subscription. Each logs in, stops early when no player comes
 * back, calls one player-service endpoint and copies the request status. Fetching parses the
 * reply's delivery dictionary into a SubscriptionDelivery. Collecting hands the whole reply to the
 * message dispatcher.
 */
using System.Collections;
using System.Collections.Generic;
using MelriLor.FenbeLio;
using MelriLor.Core;

namespace MM.Online
{
	/// <summary>
	/// The VIP subscription's daily deliveries: look at the one waiting, or collect every pending one.
	/// </summary>
	public static class UserSubscription
	{
		/// <summary>
		/// Each call builds a fresh request, and nothing is sent until a coroutine yields it,
		/// because ProcessRequest only starts on the first MoveNext.
		/// </summary>
		public static GetSubscriptionDelivery GetDelivery()
		{
			return new GetSubscriptionDelivery();
		}

		public static CollectPedningDeliveries CollectDeliveries()
		{
			return new CollectPedningDeliveries();
		}
	}

	/// <summary>
	/// What the pending deliveries hold together, from the "delivery" field of the reply.
	/// </summary>
	public class SubscriptionDelivery
	{
		public int DaysCovered;
		public bool IsFirstDelivery;
		public int FreeMonsterSummons;
		public int AllianceCurrency;

		public static SubscriptionDelivery Create(IDictionary<string, object> data)
		{
			SubscriptionDelivery delivery = new SubscriptionDelivery();
			// The first-delivery flag arrives as a number: 1 gives IsFirstDelivery true and 0
			// gives false.
			int first;
			data.TryGetTypedValue("days", out delivery.DaysCovered);
			data.TryGetTypedValue("first", out first);
			data.TryGetTypedValue("summons", out delivery.FreeMonsterSummons);
			data.TryGetTypedValue("alliance_currency", out delivery.AllianceCurrency);
			delivery.IsFirstDelivery = first != 0;
			return delivery;
		}
	}

	public class GetSubscriptionDelivery : ServiceRequest
	{
		public SubscriptionDelivery Delivery { get; private set; }

		protected override IEnumerator ProcessRequest()
		{
			LoginMMServer playerRequest = MonsterMasterUser.Login();
			yield return playerRequest;

			// Without a player the job ends with Status and IsSuccessful still at their defaults.
			if (playerRequest.Player == null)
			{
				yield break;
			}

			AsyncMMOperation<ServerResponse> request = OnlineServiceManager.Instance.GetService<PlayerService>().GetSubscriptionDelivery();
			yield return request.Wait();

			// Status is copied even on failure; IsSuccessful turns true only when the reply holds
			// a delivery dictionary, and otherwise Delivery stays null.
			Status = request.Request.Status;
			IDictionary<string, object> delivery;
			if (request.IsSuccessful && request.Request.ResponseData != null && request.Request.ResponseData.TryGetTypedValue("delivery", out delivery))
			{
				Delivery = SubscriptionDelivery.Create(delivery);
				IsSuccessful = true;
			}
		}
	}

	/// <summary>
	/// Collects every pending delivery; the reply's wallet and subscription go to their handlers.
	/// </summary>
	public class CollectPedningDeliveries : ServiceRequest
	{
		protected override IEnumerator ProcessRequest()
		{
			LoginMMServer playerRequest = MonsterMasterUser.Login();
			yield return playerRequest;

			if (playerRequest.Player == null)
			{
				yield break;
			}

			AsyncMMOperation<ServerResponse> request = OnlineServiceManager.Instance.GetService<PlayerService>().CollectSubscriptionDelivery();
			yield return request.Wait();

			Status = request.Request.Status;
			if (request.IsSuccessful && request.Request.ResponseData != null)
			{
				// Each key of the reply reaches the handlers registered for it, which is how the
				// wallet and subscription updates get applied.
				MelriLor.Core.Singleton<MessageDispatcher>.Instance.OnMessageReceived(request.Request);
				IsSuccessful = true;
			}
		}
	}
}
