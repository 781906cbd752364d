/*
 * Wraps the server's map-event endpoints. Each public method builds a POST Request for the current
 * user, attaches a completion callback, posts it through the request manager and returns an
 * AsyncMMOperation that the callback completes. Start must run first: it resolves the user and
 * player services and registers OnMapReceived with the MessageDispatcher singleton for "event_map"
 * messages. On success, most callbacks hand the response to that dispatcher; Status and ExitMap do
 * not. EnterMap and ExitMap also switch PlayerState's active map, and node start and finish share
 * one handler that refreshes the node on the player's event map.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using MM.Online.Models;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;
using MelriLor.Core;

namespace MM.Online 
{
	public class MapEventService : MMService 
	{
		/// <summary>
		/// Both service references are resolved in Start and stay null until it runs, so every
		/// request method depends on Start having been called.
		/// </summary>
		private MelriLor.FenbeLio.Services.UserService m_userService;
		private PlayerService m_playerService;		

		/// <summary>
		/// Built by Status; on a failed request it is returned with an empty MapEventStatus rather
		/// than as null.
		/// </summary>
		public class MapEventStatusResult : ServerResponse
		{
			/// <summary>
			/// Status maps the server codes "l", "n", "a", "c" and "r" to Locked, New, Active,
			/// Complete and Collect, and maps any other code to Invalid; Status never assigns
			/// Unknown.
			/// </summary>
			public enum StatusType
			{
				Locked = 0,
				New,
				Active,
				Complete,
				Collect,
				Invalid,
				Unknown
			}

			/// <summary>
			/// BattleCount is read from "bc" only for New, Active, Complete and Collect; Locked and
			/// Invalid entries always carry 0.
			/// </summary>
			public struct StatusData
			{
				public StatusType Status;
				public int BattleCount;
				public bool OfferAvailable;
				public Dictionary<string, object> EventData;

				public StatusData(StatusType status, int battleCount, bool offerAvailable, Dictionary<string, object> eventData)
				{
					Status = status;
					BattleCount = battleCount;
					OfferAvailable = offerAvailable;
					EventData = eventData;
				}
			}

			/// <summary>
			/// Keyed by event id, parsed from each top-level key of the status response.
			/// </summary>
			public Dictionary<int, StatusData> MapEventStatus = new Dictionary<int, StatusData>();
			public MapEventStatusResult() : base(null)
			{ }
		}

		public MapEventService()
		{ }

		/// <summary>
		/// Registration happens here, so "event_map" messages are only routed to OnMapReceived
		/// after Start.
		/// </summary>
		public override void Start( MMRequestManager requestManager, OnlineServiceManager serviceManager )
		{
			base.Start( requestManager, serviceManager );

			m_userService = MelriLor.FenbeLio.CoreObjectManager.ServiceManager.GetService<MelriLor.FenbeLio.Services.UserService>();
			m_playerService = serviceManager.GetService<PlayerService>();
			MelriLor.Core.Singleton<MessageDispatcher>.Instance.AddMessageHandler("event_map",  OnMapReceived);
		}

		/// <summary>
		/// Sends the id list as "event_ids" and expects a response dictionary keyed by event id
		/// string, each value holding "st", "o", "ed" and optionally "bc". For example, "12":
		/// {"st":"a","bc":3,"o":true} becomes MapEventStatus[12] = (Active, 3, true, ed).
		/// </summary>
		public AsyncMMOperation<MapEventStatusResult> Status( List<int> eventIDs )
		{
			var request = new Request("/mm/map_events/status", m_userService.CurrentUser, Request.Type.POST );
			request.SetArgument("event_ids", eventIDs);
			var op = new AsyncMMOperation<MapEventStatusResult>(request);

			request.SetCompleteCallback( (r) => 
			{
				MapEventStatusResult result = new MapEventStatusResult();

				if (r.IsSuccessful)
				{
					// Build the results.
					foreach (KeyValuePair<string, object> eventResult in r.ResponseData)
					{
						// int.Parse throws FormatException for a key that is not an integer, which
						// would abort the loop before op.Complete runs.
						int id = int.Parse(eventResult.Key);
						IDictionary<string, object> entry = eventResult.Value as IDictionary<string, object>;

						string status = "i";
						bool offerAvailable = false;
						entry.TryGetTypedValue<bool>("o", out offerAvailable);
						Dictionary<string, object> eventData;
						entry.TryGetTypedValue<Dictionary<string, object>>("ed", out eventData);

						// status is an out argument, so the value tested below is whatever this
						// call assigns, not the "i" set above.
						entry.TryGetTypedValue<string>("st", out status);

						if (status == "l")
						{
							MapEventStatusResult.StatusData stateData = new MapEventStatusResult.StatusData(MapEventStatusResult.StatusType.Locked, 0, offerAvailable, eventData);
							result.MapEventStatus.Add(id, stateData);
						} else if (status == "n")
						{
							int battleCount = 0;
							entry.TryGetTypedValue<int>("bc", out battleCount);
							MapEventStatusResult.StatusData stateData = new MapEventStatusResult.StatusData(MapEventStatusResult.StatusType.New, battleCount, offerAvailable, eventData);
							result.MapEventStatus.Add(id, stateData);
						} else if (status == "a")
						{
							int battleCount = 0;
							entry.TryGetTypedValue<int>("bc", out battleCount);
							MapEventStatusResult.StatusData stateData = new MapEventStatusResult.StatusData(MapEventStatusResult.StatusType.Active, battleCount, offerAvailable, eventData);
							result.MapEventStatus.Add(id, stateData);
						} else if (status == "c")
						{
							int battleCount = 0;
							entry.TryGetTypedValue<int>("bc", out battleCount);
							MapEventStatusResult.StatusData stateData = new MapEventStatusResult.StatusData(MapEventStatusResult.StatusType.Complete, battleCount, offerAvailable, eventData);
							result.MapEventStatus.Add(id, stateData);
						} else if (status == "r")	// Collect
						{
							int battleCount = 0;
							entry.TryGetTypedValue<int>("bc", out battleCount);
							MapEventStatusResult.StatusData stateData = new MapEventStatusResult.StatusData(MapEventStatusResult.StatusType.Collect, battleCount, offerAvailable, eventData);
							result.MapEventStatus.Add(id, stateData);
						} else
						{
							MapEventStatusResult.StatusData stateData = new MapEventStatusResult.StatusData(MapEventStatusResult.StatusType.Invalid, 0, offerAvailable, eventData);
							result.MapEventStatus.Add(id, stateData);
						}
					}
				}
				// Completes whether or not the request succeeded; callers can only tell failure by
				// the empty dictionary.
				op.Complete(result);
			});

			m_requestManager.Post( request );
			return op;
		}	

		/// <summary>
		/// Requests to enter a map event.
		/// </summary>
		public AsyncMMOperation<bool> EnterMap( int eventID )
		{
			var request = new Request("/mm/map_events/enter_map",m_userService.CurrentUser, Request.Type.POST );
			request.RequestData["event_id"] = eventID;
			
			var op = new AsyncMMOperation<bool>( request );

			request.SetCompleteCallback(( r) =>
			{
				// On success this switches the active map to the event map before dispatching the
				// response.
				OnEnterMapCompleted( request, op );
			});
			
			m_requestManager.Post(request);
			return op;
		}

		/// <summary>
		/// Requests to exit a map event.
		/// </summary>
		public AsyncMMOperation<bool> ExitMap( int eventID )
		{
			var request = new Request("/mm/map_events/exit_map",m_userService.CurrentUser, Request.Type.POST );
			request.RequestData["event_id"] = eventID;
			
			var op = new AsyncMMOperation<bool>( request );
			
			request.SetCompleteCallback(( r) =>
			{
				// Exiting does not dispatch the response; it only restores the regular map as
				// active.
				OnExitMapCompleted( request, op );
			});
			
			m_requestManager.Post(request);
			return op;
		}

		/// <summary>
		/// Requests to node start a map event.
		/// </summary>
		public AsyncMMOperation<ServerEventMap.Node> NodeStart( int eventID, int nodeIndex )
		{
			var request = new Request("/mm/map_events/node_start",m_userService.CurrentUser, Request.Type.POST );
			request.RequestData["event_id"] = eventID;
			request.RequestData["node_id"] = nodeIndex;
			
			var op = new AsyncMMOperation<ServerEventMap.Node>( request );
			
			request.SetCompleteCallback(( r) =>
			{
				// NodeStart and NodeFinish differ only in endpoint and share this handler, so both
				// yield the updated node or null.
				OnNodeStartFinishCompleted( request, op );
			});
			
			m_requestManager.Post(request);
			return op;
		}

		/// <summary>
		/// Requests to node finish a map event.
		/// </summary>
		public AsyncMMOperation<ServerEventMap.Node> NodeFinish( int eventID, int nodeIndex)
		{
			var request = new Request("/mm/map_events/node_end",m_userService.CurrentUser, Request.Type.POST );
			request.RequestData["event_id"] = eventID;
			request.RequestData["node_id"] = nodeIndex;
			
			var op = new AsyncMMOperation<ServerEventMap.Node>( request );
			
			request.SetCompleteCallback(( r) =>
			{
				OnNodeStartFinishCompleted( request, op );
			});
			
			m_requestManager.Post(request);
			return op;
		}

		/// <summary>
		/// Requests to collect rewards for a map event.
		/// </summary>
		public AsyncMMOperation<bool> CollectReward( int eventID )
		{
			var request = new Request("/mm/map_events/collect",m_userService.CurrentUser, Request.Type.POST );
			request.RequestData["event_id"] = eventID;
			
			var op = new AsyncMMOperation<bool>( request );

			request.SetCompleteCallback(( r) =>
			{
				if (r.IsSuccessful)
				{
					MelriLor.Core.Singleton<MessageDispatcher>.Instance.OnMessageReceived( r );
				}

				// Completes with the request's own success flag; no response fields are read.
				op.Complete( r.IsSuccessful );
			});
			
			m_requestManager.Post(request);
			return op;
		}

		/// <summary>
		/// Requests to purchase the offer of a map event.
		/// </summary>
		public AsyncMMOperation<RewardResult> PurchaseOffer(int eventID)
		{
			var request = new Request("/mm/map_events/purchase_offer", m_userService.CurrentUser, Request.Type.POST);
			request.RequestData["event_id"] = eventID;
			var op = new AsyncMMOperation<RewardResult>(request);

			request.SetCompleteCallback((r) =>
			{
				// Failure still yields a RewardResult, whose Monster and Artefact remain null, so
				// callers should check those rather than the result itself.
				RewardResult result = new RewardResult();
				if (r.IsSuccessful && r.ResponseData != null)
				{
					MelriLor.Core.Singleton<MessageDispatcher>.Instance.OnMessageReceived(r);
					result.Populate(r);
				}
				op.Complete(result);
			});

			m_requestManager.Post(request);
			return op;
		}

		/// <summary>
		/// Applies pushed "event_map" data to the player's event map held by PlayerService.
		/// </summary>
		private void OnMapReceived( IDictionary<string, object> mapData )
		{
			m_playerService.Player.EventMap.Update( mapData );
		}

		/// <summary>
		/// Returns null when the request fails or the response lacks a "node" dictionary; otherwise
		/// it returns whatever UpdateNode gives back after merging nodeData.
		/// </summary>
		private void OnNodeStartFinishCompleted( Request request, AsyncMMOperation<ServerEventMap.Node> op )
		{
			ServerEventMap.Node node = null;
			if ( request.IsSuccessful )
			{				
 				// The response is dispatched before the "node" entry is read and applied to the
 				// event map.
 				MelriLor.Core.Singleton<MessageDispatcher>.Instance.OnMessageReceived( request );

				IDictionary<string, object> nodeData;	
				
				if ( request.ResponseData.TryGetTypedValue<IDictionary<string, object>>( "node", out nodeData ) )
				{
					node = m_playerService.Player.EventMap.UpdateNode( nodeData );
				}				
			}
			
			op.Complete( node );		
		}

		private void OnEnterMapCompleted( Request request, AsyncMMOperation<bool> op )
		{
			if ( request.IsSuccessful )
			{
				// Uses the PlayerState singleton's EventMap, not the PlayerService player that
				// node updates write to.
				MelriLor.Core.Singleton<PlayerState>.Instance.SetActiveMap( MelriLor.Core.Singleton<PlayerState>.Instance.EventMap );

				MelriLor.Core.Singleton<MessageDispatcher>.Instance.OnMessageReceived( request );	
			}
			op.Complete( request.IsSuccessful );
		}

		private void OnExitMapCompleted( Request request, AsyncMMOperation<bool> op )
		{
			if ( request.IsSuccessful )
			{
				// Exit restores PlayerState's regular Map as the active map; the response itself
				// is not dispatched.
				MelriLor.Core.Singleton<PlayerState>.Instance.SetActiveMap( MelriLor.Core.Singleton<PlayerState>.Instance.Map );
			}
			op.Complete( request.IsSuccessful );
		}
	}
}
