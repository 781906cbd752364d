/*
 * Builds the inbox service requests. A static factory hands out request objects. Each object's
 * ProcessRequest coroutine first logs in through MonsterMasterUser.Login and stops if no player
 * comes back. It then waits on one service call and copies that call's results into public
 * members. Refreshing pulls messaging-service messages, runs store message processing and then
 * rebuilds the player state's inbox. Claiming event rewards first gathers the ids of raid-type
 * events. The last two requests check or claim rewards for individual messages. Callers should
 * read results only after the coroutine has finished and IsSuccessful is true.
 */
using System.Collections.Generic;

using MelriLor.Core;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;
using MelriLor.Store;

namespace MM.Online
{
	public static class Inbox
	{
		public static RefreshInboxMessages RefreshFenbeLioMessages()
		{
			return new RefreshInboxMessages();
		}

		public static ClaimEventRewardRequest ClaimAllianceEventRewards()
		{
			return new ClaimEventRewardRequest();
		}

		public static GetInboxRewardStatusRequest GetInboxRewardStatus(List<string> messageGUIDs)
		{
			return new GetInboxRewardStatusRequest(messageGUIDs);
		}

		public static ClaimInboxRewardRequest ClaimInboxReward(string messageGUID)
		{
			return new ClaimInboxRewardRequest(messageGUID);
		}
	}

	public class RefreshInboxMessages : ServiceRequest
	{
		public List<MelriLor.FenbeLio.Message> FenbeLioMessages
		{
			get;
			private set;
		}

		public RefreshInboxMessages() : base()
		{

		}

		/// <summary>
		/// The order matters here. FenbeLioMessages is set and store messages are processed before
		/// the game inbox is rebuilt from the same AllMessages list. IsSuccessful is set only after
		/// that inbox refresh coroutine has been yielded through. If the messaging refresh fails,
		/// FenbeLioMessages stays null.
		/// </summary>
		protected override System.Collections.IEnumerator ProcessRequest()
		{
			var loginRequest = MonsterMasterUser.Login(null, null);
			yield return loginRequest;

			// A null player means login produced no player, so the request ends without touching
			// any result member.
			if (loginRequest.Player == null)
			{
				yield break;
			}

			var service = CoreObjectManager.ServiceManager.GetService<MessagingService>();
			var request = service.RefreshMessages(null);

			yield return request.Wait();

			if (request.IsSuccessful)
			{
				FenbeLioMessages = service.AllMessages;

				Singleton<StoreMessaging>.Instance.ProcessStoreMessages();

				var inbox = Singleton<PlayerState>.Instance.Inbox;

				yield return inbox.RefreshGameMessages(service.AllMessages);

				IsSuccessful = true;
			}
		}
	}

	public class ClaimEventRewardRequest : ServiceRequest
	{
		public MM.Online.Models.AllianceLabWeeklyPayout PayoutSummary
		{
			get;
			private set;
		}

		/// <summary>
		/// This is true only when a successful claim returned a summary. It stays false after a
		/// failed claim or a failed login, because PayoutSummary is never assigned on those paths.
		/// </summary>
		public bool RewardAvailable
		{
			get
			{
				return PayoutSummary != null;
			}
		}

		public ClaimEventRewardRequest() : base()
		{
		}

		protected override System.Collections.IEnumerator ProcessRequest()
		{
			var loginRequest = MonsterMasterUser.Login(null, null);
			yield return loginRequest;

			if (loginRequest.Player == null)
			{
				yield break;
			}

			var service = CoreObjectManager.ServiceManager.GetService<LimitedTimeEventService>();

			service.PurgeAllExpiredEvents(8, null);

			var request = service.RefreshInboxEvents(false, null);
			yield return request.Wait();

			if (request.IsSuccessful)
			{
				// Only events whose Data has an event_type entry equal to the string raid are
				// collected. Entries without the key are skipped, and so are entries whose value
				// is not a string, because the as cast yields null for them. An empty list is
				// still sent to ClaimEventReward.
				List<int> raidEventIds = new List<int>();
				foreach (var item in service.CurrentEvents)
				{
					var data = item.Value.Data;

					if (data.ContainsKey("event_type"))
					{
						var type = data["event_type"] as string;

						if (type == "raid")
						{
							raidEventIds.Add(item.Key);
						}
					}
				}

				var es = OnlineServiceManager.Instance.GetService<EventService>();
				var eventRequest = es.ClaimEventReward(raidEventIds);
				yield return eventRequest.Wait();

				// Status is copied from the claim call whether it succeeds or fails. If
				// RefreshInboxEvents fails, the claim is never made and Status is left as it was.
				Status = eventRequest.Request.Status;
				if (eventRequest.IsSuccessful)
				{
					IsSuccessful = true;
					PayoutSummary = eventRequest.Data.Summary;
				}
			}
		}
	}

	public class GetInboxRewardStatusRequest : ServiceRequest
	{
		private List<string> m_messageGUIDs;

		/// <summary>
		/// This is assigned from the server response only on success; otherwise it stays null.
		/// </summary>
		public Dictionary<string, bool> MessageRewardStatus;

		public GetInboxRewardStatusRequest(List<string> messageGUIDs) : base()
		{
			m_messageGUIDs = messageGUIDs;
		}

		protected override System.Collections.IEnumerator ProcessRequest()
		{
			var loginRequest = MonsterMasterUser.Login(null, null);
			yield return loginRequest;

			if (loginRequest.Player == null)
			{
				yield break;
			}

			var inboxService = OnlineServiceManager.Instance.GetService<InboxService>();
			var request = inboxService.GetInboxRewardStatus(m_messageGUIDs);
			yield return request.Wait();

			Status = request.Request.Status;
			if (request.IsSuccessful)
			{
				IsSuccessful = true;
				MessageRewardStatus = request.Data.MessageRewardStatus;
			}
		}
	}

	public class ClaimInboxRewardRequest : ServiceRequest
	{
		private string m_messageGUID;

		/// <summary>
		/// Monster and Artefact are assigned only after a successful claim and keep their previous
		/// values otherwise.
		/// </summary>
		public ServerMonster Monster;
		public MM.Online.Models.ServerArtefact Artefact;

		public ClaimInboxRewardRequest(string messageGUID) : base()
		{
			m_messageGUID = messageGUID;
		}

		protected override System.Collections.IEnumerator ProcessRequest()
		{
			var loginRequest = MonsterMasterUser.Login(null, null);
			yield return loginRequest;

			if (loginRequest.Player == null)
			{
				yield break;
			}

			var inboxService = OnlineServiceManager.Instance.GetService<InboxService>();
			var request = inboxService.ClaimInboxReward(m_messageGUID);
			yield return request.Wait();

			if (request.IsSuccessful)
			{
				IsSuccessful = true;
				this.Monster = request.Data.Monster;
				this.Artefact = request.Data.Artefact;
			}
		}
	}
}
