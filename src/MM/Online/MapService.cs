/*
 * Wraps the server's main-map endpoints: starting at or travelling to a city, starting and
 * finishing nodes, and starting and finishing node cleanup. Each public method posts a Request for
 * the current user and returns an AsyncMMOperation that a private completion handler resolves. On
 * success, every handler first passes the response to the MessageDispatcher singleton. Start must
 * run first: it resolves the user, player and time services and registers OnMapReceived for "map"
 * messages, which updates the player's map using the computed server time. Node handlers merge the
 * returned "node" into the same map, and cleanup finish parses the returned rewards into a
 * CleanupRewardResponse.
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
	public class MapService : MMService 
	{
		/// <summary>
		/// All three are resolved in Start; request methods and handlers dereference them without
		/// checks.
		/// </summary>
		private MelriLor.FenbeLio.Services.UserService m_userService;
		private PlayerService m_playerService;
		private TimeService m_timeService;

		public MapService()
		{ }

		public override void Start( MMRequestManager requestManager, OnlineServiceManager serviceManager )
		{
			base.Start( requestManager, serviceManager );

			m_userService = MelriLor.FenbeLio.CoreObjectManager.ServiceManager.GetService<MelriLor.FenbeLio.Services.UserService>();
			m_playerService = serviceManager.GetService<PlayerService>();
			m_timeService = serviceManager.GetService<TimeService>();

			MelriLor.Core.Singleton<MessageDispatcher>.Instance.AddMessageHandler("map",  OnMapReceived);
		}

		/// <summary>
		/// Starts the map at the given city.
		/// Should only be used by ClientMapToServerMap
		/// </summary>
		public AsyncMMOperation<bool> CityStart( int currentCity )
		{
			// Unlike CityGo, this endpoint carries a "/3/" segment in its path.
			var request = new Request("/mm/3/map/city/start",m_userService.CurrentUser, Request.Type.POST );
			request.RequestData["city"] = currentCity;
			
			var op = new AsyncMMOperation<bool>( request );

			request.SetCompleteCallback(( r) =>
            {
                // City start and city go share OnMapStartCompleted, which dispatches on success
                // and completes with the success flag.
                OnMapStartCompleted( request, op );
			});
						
			m_requestManager.Post(request);
			return op;
		}

		/// <summary>
		/// Go to a city.
		/// </summary>
		public AsyncMMOperation<bool> CityGo( int targetCity, MapDifficulty difficulty )
		{
			var request = new Request("/mm/map/city/go",m_userService.CurrentUser, Request.Type.POST );
			request.RequestData["city"] = targetCity;
            // The difficulty is sent as the enum's integer value.
            request.RequestData["difficulty"] = (int)difficulty;
            
            var op = new AsyncMMOperation<bool>( request );

			request.SetCompleteCallback(( r) =>
			{
                OnMapStartCompleted( request, op );
			});
			
			m_requestManager.Post(request);
			return op;
		}

		public AsyncMMOperation<ServerPlayerMap.Node> NodeStart( int node_index )
		{
			var request = new Request("/mm/map/node/start",m_userService.CurrentUser, Request.Type.POST );
			request.RequestData["node"] = node_index;			
			
			var op = new AsyncMMOperation<ServerPlayerMap.Node>( request );
			
			request.SetCompleteCallback(( r) =>
			{
                // NodeStart and NodeFinish share this handler; the operation yields the updated
                // map node, or null on failure or when the response has no "node".
                OnNodeStartFinishCompleted( request, op );
            });
			
			m_requestManager.Post(request);
			return op;
		}

		public AsyncMMOperation<ServerPlayerMap.Node> NodeFinish( int node_index )
		{
			var request = new Request("/mm/map/node/end",m_userService.CurrentUser, Request.Type.POST );
			request.RequestData["node"] = node_index;			
			
			var op = new AsyncMMOperation<ServerPlayerMap.Node>( request );
			
			request.SetCompleteCallback(( r) =>
            {
                OnNodeStartFinishCompleted( request, op );
			});
			
			m_requestManager.Post(request);
			return op;
		}	

		/// <summary>
		/// Start the cleanup of a cleardown node
		/// </summary>
		public AsyncMMOperation<bool> NodeStartCleanup( int node_index )
		{
			var request = new Request("/mm/map/node/cleanup/start",m_userService.CurrentUser, Request.Type.POST );
			request.RequestData["node"] = (int)node_index;
			
			var op = new AsyncMMOperation<bool>( request );
			
			request.SetCompleteCallback(( r) =>
			{
                OnNodeCleanupStartCompleted( request, op );
			});
			
			m_requestManager.Post(request);
			return op;
		}


		public AsyncMMOperation<CleanupRewardResponse> NodeFinishCleanup( List<int> node_indices )
		{
			var request = new Request("/mm/3/map/node/cleanup/finish",m_userService.CurrentUser, Request.Type.POST );
			// Indices are widened to long before being set as the "nodes" argument, e.g. [3, 7]
			// becomes [3L, 7L].
			request.SetArgument("nodes", node_indices.ConvertAll<long>( i => i) );
			
			var op = new AsyncMMOperation<CleanupRewardResponse>( request );
			
			request.SetCompleteCallback(( r) =>
			{
                OnNodeCleanupFinishCompleted( request, op );
			});
			
			m_requestManager.Post(request);
			return op;
		}	

		/// <summary>
		/// Pushed map data is applied with ComputedCurrentServerTimeRaw, while node updates below
		/// pass ComputedCurrentServerTime.
		/// </summary>
		private void OnMapReceived( IDictionary<string, object> mapData )
		{
			m_playerService.Player.Map.Update( mapData, m_timeService.ComputedCurrentServerTimeRaw );
		}

		private void OnNodeStartFinishCompleted( Request request, AsyncMMOperation<ServerPlayerMap.Node> op )
		{
			ServerPlayerMap.Node node = null;
			if ( request.IsSuccessful )
			{				
 				MelriLor.Core.Singleton<MessageDispatcher>.Instance.OnMessageReceived( request );

				IDictionary<string, object> nodeData;	
				
				if ( request.ResponseData.TryGetTypedValue<IDictionary<string, object>>( "node", out nodeData ) )
				{
					node = m_playerService.Player.Map.UpdateNode( nodeData, m_timeService.ComputedCurrentServerTime );
				}				
			}
			
			op.Complete( node );		
		}

		/// <summary>
		/// The returned node is merged into the player map, but the operation reports only whether
		/// the request succeeded.
		/// </summary>
		private void OnNodeCleanupStartCompleted( Request request, AsyncMMOperation<bool> op )
		{
			ServerPlayerMap.Node node = null;
			if ( request.IsSuccessful )
			{				
 				MelriLor.Core.Singleton<MessageDispatcher>.Instance.OnMessageReceived( request );
				
				IDictionary<string, object> nodeData;	
				
				if ( request.ResponseData.TryGetTypedValue<IDictionary<string, object>>( "node", out nodeData ) )
				{
					node = m_playerService.Player.Map.UpdateNode( nodeData, m_timeService.ComputedCurrentServerTime );
				}				
			}
			
			op.Complete( request.IsSuccessful );		
		}

		/// <summary>
		/// The response is never null; its IsSuccessful becomes true only when a "rewards" list was
		/// present, so a successful request without that list still reports false.
		/// </summary>
		private void OnNodeCleanupFinishCompleted( Request request, AsyncMMOperation<CleanupRewardResponse> op )
		{
			CleanupRewardResponse response = new CleanupRewardResponse();
			if ( request.IsSuccessful )
			{				
 				MelriLor.Core.Singleton<MessageDispatcher>.Instance.OnMessageReceived( request );
				
				IList<object> rewardsData;	
				
				if ( request.ResponseData.TryGetTypedValue<IList<object>>( "rewards", out rewardsData ) )
				{
					response.PopulateFromDataTree( rewardsData );
				}				
			}
			
			op.Complete( response );		
		}
		
		private void OnMapStartCompleted( Request request, AsyncMMOperation<bool> op )
        {
            if ( request.IsSuccessful )
            {
                MelriLor.Core.Singleton<MessageDispatcher>.Instance.OnMessageReceived( request );
            }

			op.Complete( request.IsSuccessful );				
		}

		public class CleanupNodeReward
		{
			public string RewardId = null;
			public string RandomMonsterId = null; // for monster rand nodes
			public int NodeId;
			public MM.Online.Models.MapDifficulty MapDifficulty;
		
			/// <summary>
			/// Returns null unless "rid", "nid" and "d" are all present with the expected types;
			/// "d" is cast to MapDifficulty.
			/// </summary>
			public static CleanupNodeReward CreateFromDataTree( IDictionary<string, object> dataTree )
            {
                string reward_id;
                string monster_id;
                int node_id;
                int difficulty;
                if ( dataTree.TryGetTypedValue<string>( "rid", out reward_id ) &&
                    dataTree.TryGetTypedValue<int>( "nid", out node_id ) &&
                    dataTree.TryGetTypedValue<int>( "d", out difficulty))

                {
                    // The "m" lookup's result is not checked, so a missing monster id does not
                    // reject the entry.
                    dataTree.TryGetTypedValue<string>( "m", null, out monster_id );
                    return new CleanupNodeReward
                    {
                        NodeId = node_id,
                        RewardId = reward_id,
                        RandomMonsterId = monster_id,
                        MapDifficulty = (MM.Online.Models.MapDifficulty)difficulty                   
                    };
                }
                return null;
            }
		}
		
		public class CleanupRewardResponse
		{
			public bool IsSuccessful = false;
			public List<CleanupNodeReward> NodeRewards = new List<CleanupNodeReward>();
			
			/// <summary>
			/// Clears previous rewards and sets IsSuccessful even for an empty list. Entries that
			/// fail CreateFromDataTree are skipped; for example, three entries where one lacks "d"
			/// leave two NodeRewards.
			/// </summary>
			public void PopulateFromDataTree( IList<object> rewardsData )
			{
				NodeRewards.Clear();
				IsSuccessful = true;
				for (int i = 0; i < rewardsData.Count; ++i)
                {
                    var reward_entry = rewardsData[i] as Dictionary<string, object>;
                    var node_reward  = CleanupNodeReward.CreateFromDataTree( reward_entry );
                    if ( node_reward != null )
                    {
                        NodeRewards.Add( node_reward );
                    }
                }
				
			}
		}
	}
}
