using UnityEngine;
using System.Collections.Generic;
using System;

using MM.Online.Models;
using MelriLor.FenbeLio.Services;
using MelriLor.Core;

namespace MM.Online 
{
	/// <summary>
	/// Implements HTTP requests related to player inbox messages.
	/// </summary>
	public class InboxService : MelriLor.FenbeLio.Services.MMService 
	{
		/// <summary>
		/// Enumeration used to define different value operators.
		/// </summary>
        public enum ValueOperation
        {
            /// <summary>
            /// The explicit values suggest these may be sent as integers, so changing them would
            /// change their meaning.
            /// </summary>
            Add = 0,
            Subtract = 1,
            Set = 2
        }

        public class MessageRewardStatusResult
        {
            public Dictionary<string, bool> MessageRewardStatus = new Dictionary<string, bool>();
        }

		private PlayerService m_userService;

		public InboxService()
		{}

		/// <summary>
		/// Start the service, we need the request manager and service manager.
		/// </summary>
		public override void Start( MMRequestManager requestManager, OnlineServiceManager serviceManager )
		{
			base.Start( requestManager, serviceManager );

			m_userService = OnlineServiceManager.Instance.GetService<PlayerService>();
		}
		
		/// <summary>
		/// Gets the inbox reward status of all given messages in the message guid array.
		/// </summary>
		public AsyncMMOperation<MessageRewardStatusResult> GetInboxRewardStatus( List<string> messageGUIDs )
		{
			// Create the request
			var request = new Request("/mm/messaging/user_inbox_reward_state", m_userService.CurrentUser, Request.Type.POST);
			var op = new AsyncMMOperation<MessageRewardStatusResult>( request );
			
			// The whole list of ids is sent in one request; an empty list still sends a request.
			request.SetArgument( "guids", messageGUIDs );

			// Handle the request completion
			request.SetCompleteCallback( (r) => 
			{ 
				var rewardStatus = new MessageRewardStatusResult();

				if ( r.IsSuccessful )
				{
					// Each response key is taken as a message guid, and the cast to bool throws if
					// a value is not a boolean.
					foreach ( var entry in r.ResponseData )
					{
						// Add throws if a key appears twice; on failure the dictionary is returned
						// empty rather than null.
						rewardStatus.MessageRewardStatus.Add( entry.Key, (bool)entry.Value );
					}
				}
				op.Complete( rewardStatus ); 
			});
			
			m_requestManager.SendRequest(request);
			return op;
		}

		/// <summary>
		/// Claims the reward attached to the given message guid.
		/// </summary>
		public AsyncMMOperation<RewardResult> ClaimInboxReward( string messageGUID )
		{
			// Create the request
			var request = new Request("/mm/messaging/claim_user_inbox_reward", m_userService.CurrentUser, Request.Type.POST);
			
			var op = new AsyncMMOperation<RewardResult>( request );
			
			request.SetArgument( "guid", messageGUID );

			// Handle the request completion
			request.SetCompleteCallback( ( r ) => 
			{
                // A RewardResult is always returned, so callers have to check its Monster and
                // Artefact for null rather than the result itself.
                var rewardData = new RewardResult();
				
				if ( r.IsSuccessful && r.ResponseData != null ) 
				{
					MelriLor.Core.Singleton<MessageDispatcher>.Instance.OnMessageReceived( r );
                    rewardData.Populate( r );
				}
				op.Complete( rewardData ); 
			});
			
			m_requestManager.SendRequest(request);
			return op;
		}
	}
}
