/*
 * Requests for one event's map: each subclass only picks which MapEventService call to make with
 * the event id, plus a node's number where needed, while the shared ProcessRequest logs in, makes
 * that call, and copies its status, data and success onto the request. If login yields no player,
 * the login's status is kept and no call is made.
 */
using System.Collections;

using MM.Online.Models;

namespace MM.Online
{
	/// <summary>
	/// Event map requests: each logs in, then makes its MapEventService call and keeps its status.
	/// </summary>
	public abstract class MapEventRequest<T> : ServiceRequest
	{
		protected int m_eventID;

		public T Result
		{
			get;
			private set;
		}

		protected MapEventRequest(int eventID)
		{
			m_eventID = eventID;
		}

		/// <summary>
		/// Subclasses return the started service operation; it is called only after login has
		/// produced a player.
		/// </summary>
		protected abstract AsyncMMOperation<T> Call(MapEventService service);

		protected override IEnumerator ProcessRequest()
		{
			var loginRequest = MonsterMasterUser.Login();
			yield return loginRequest;

			// Login is judged by having a player, not by its IsSuccessful flag.
			if (loginRequest.Player == null)
			{
				Status = loginRequest.Status;
				yield break;
			}

			AsyncMMOperation<T> request = Call(OnlineServiceManager.Instance.GetService<MapEventService>());
			yield return request.Wait();

			// Result is copied from the operation's data whether or not the call succeeded.
			Status = request.Request.Status;
			Result = request.Data;
			IsSuccessful = request.IsSuccessful;
		}
	}

	public class MapEventEnterMap : MapEventRequest<bool>
	{
		public MapEventEnterMap(int eventID) : base(eventID) {}

		protected override AsyncMMOperation<bool> Call(MapEventService service)
		{
			return service.EnterMap(m_eventID);
		}
	}

	public class MapEventExitMap : MapEventRequest<bool>
	{
		public MapEventExitMap(int eventID) : base(eventID) {}

		protected override AsyncMMOperation<bool> Call(MapEventService service)
		{
			return service.ExitMap(m_eventID);
		}
	}

	public class MapEventNodeStart : MapEventRequest<ServerEventMap.Node>
	{
		private MapNode m_node;

		public MapEventNodeStart(int eventID, MapNode node) : base(eventID)
		{
			m_node = node;
		}

		protected override AsyncMMOperation<ServerEventMap.Node> Call(MapEventService service)
		{
			// Only the node's number is sent; the MapNode is held until the call is made.
			return service.NodeStart(m_eventID, m_node.Number);
		}
	}

	public class MapEventNodeFinish : MapEventRequest<ServerEventMap.Node>
	{
		private MapNode m_node;

		public MapEventNodeFinish(int eventID, MapNode node) : base(eventID)
		{
			m_node = node;
		}

		protected override AsyncMMOperation<ServerEventMap.Node> Call(MapEventService service)
		{
			return service.NodeFinish(m_eventID, m_node.Number);
		}
	}

	public class MapEventCollectReward : MapEventRequest<bool>
	{
		public MapEventCollectReward(int eventID) : base(eventID) {}

		protected override AsyncMMOperation<bool> Call(MapEventService service)
		{
			return service.CollectReward(m_eventID);
		}
	}

	public class MapEventPurchaseOffer : MapEventRequest<RewardResult>
	{
		public MapEventPurchaseOffer(int eventID) : base(eventID) {}

		public ServerMonster Monster
		{
			// Both properties read null while Result is null.
			get { return Result != null ? Result.Monster : null; }
		}

		public ServerArtefact Artefact
		{
			get { return Result != null ? Result.Artefact : null; }
		}

		protected override AsyncMMOperation<RewardResult> Call(MapEventService service)
		{
			return service.PurchaseOffer(m_eventID);
		}
	}
}
