/*
 * Wraps the player-related server calls: login, monster and gacha queries, helper and mercenary
 * setup, potion spending, subscription delivery and account metadata. Each public method builds a
 * Request that carries the current user from the user service looked up in Start, wraps it in an
 * AsyncMMOperation, registers a completion callback and hands it to the request manager, returning
 * the operation at once. Most callbacks forward a successful request to the MessageDispatcher
 * singleton, then complete the operation with a flag or a ServerResponse; failures still complete
 * it. Login allows one request in flight. On success it stores the player state and creates the
 * ServerPlayer that Logout later resets.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

using MelriLor.Core;
using Definitions;
using MM.Online.Models;

using FenbeLio = MelriLor.FenbeLio;

namespace MM.Online
{
	public class PlayerService : MMService
	{
		public delegate void UserServiceCallback( bool success );

		/// <summary>
		/// Starts as an empty handler, so subscribers can add to it and invoking it needs no null
		/// check.
		/// </summary>
		public static Action<PlayerState> PlayerLoggedIn = (a) => { };

		/// <summary>
		/// Set to true only by a successful login and to false by Logout.
		/// </summary>
		public bool IsloggedIn { get; private set; }

		private FenbeLio.Services.UserService m_userService;
		private ServerPlayer m_player;

		/// <summary>
		/// Non-null while a login request is pending; Login returns it instead of sending a second
		/// request.
		/// </summary>
		private AsyncMMOperation<PlayerState> m_loginOperation;
		private PlayerState m_playerState;

		public ServerPlayer	Player			{ get { return m_player; } }
		public PlayerState	PlayerState		{ get { return m_playerState; } }
		public FenbeLio.User	CurrentUser		{ get { return m_userService.CurrentUser; } }

		public override void Start(MMRequestManager requestManager, OnlineServiceManager serviceManager)
		{
			base.Start(requestManager, serviceManager);
			m_userService = FenbeLio.CoreObjectManager.ServiceManager.GetService<FenbeLio.Services.UserService>();
		}

		/// <summary>
		/// While a login is pending, a second call returns the pending operation and its own
		/// playerState is ignored. The operation completes with the first call's playerState even
		/// when login fails, so callers must check IsloggedIn.
		/// </summary>
		public AsyncMMOperation<PlayerState> Login(PlayerState playerState)
		{
			if( m_loginOperation == null )
			{
				Request request = new Request( "/mm/user/login", m_userService.CurrentUser, Request.Type.POST );

				AsyncMMOperation<PlayerState> op = new AsyncMMOperation<PlayerState>( request );
				request.SetCompleteCallback( (r) => { OnLoginComplete( request, op, playerState ); } );

				m_requestManager.Post( request );

				m_loginOperation = op;
			}
			
			return m_loginOperation;
		}


		public AsyncMMOperation<bool> RequestPlayerMonsters()
		{
			Request request = new Request( "/mm/monsters", m_userService.CurrentUser, Request.Type.POST );

			AsyncMMOperation<bool> op = new AsyncMMOperation<bool>( request );
			request.SetCompleteCallback( r => { OnGetMonstersComplete( request, op ); } );

			m_requestManager.Get( request );

			return op;
        }

        /// <summary>
        /// The optional onCompleted receives the same list as the operation, and is called after
        /// the operation completes.
        /// </summary>
        public AsyncMMOperation<List<ServerCaptureMonster>> GetGachaPoolList(Action<List<ServerCaptureMonster>> onCompleted = null)
        {
            Request request = new Request("/mm/gacha/monsters/list", m_userService.CurrentUser, Request.Type.POST);

            AsyncMMOperation<List<ServerCaptureMonster>> op = new AsyncMMOperation<List<ServerCaptureMonster>>(request);
            request.SetCompleteCallback(r => { OnGetGachaListComplete(request, op, onCompleted); });

            m_requestManager.Get(request);

            return op;
        }

        /// <summary>
        /// Completes with null when the claim fails or the response has no "gacha_monster" object;
        /// onCompleted receives the same value.
        /// </summary>
        public AsyncMMOperation<ServerCaptureMonster> ClaimGachaMonster(Action<ServerCaptureMonster> onCompleted = null)
        {
            Request request = new Request("/mm/gacha/monsters/claim", m_userService.CurrentUser, Request.Type.POST);

            AsyncMMOperation<ServerCaptureMonster> op = new AsyncMMOperation<ServerCaptureMonster>(request);
            request.SetCompleteCallback(r => { OnClaimPremiumGachaComplete(request, op, onCompleted); });

            m_requestManager.Get(request);

            return op;
        }

        public AsyncMMOperation<bool> SetFriendHelper(long monsterId)
        {
            Request request = new Request("/mm/friend/helper", m_userService.CurrentUser, Request.Type.POST);
            AsyncMMOperation<bool> op = new AsyncMMOperation<bool>( request );
            // The monster is sent as "monster_id". Success needs both a successful request and
            // non-null response data, and the request is forwarded to the MessageDispatcher before
            // op completes.
            request.SetArgument("monster_id", monsterId);

            request.SetCompleteCallback((r) =>
            {
                bool success = false;
                if(r.IsSuccessful && r.ResponseData != null)
                {
                    Singleton<MessageDispatcher>.Instance.OnMessageReceived(r);
                    success = true;
                }

                op.Complete( success );
            });

            m_requestManager.Post(request);
            return op;
        }

        public AsyncMMOperation<bool> SyncAllHelpers()
        {
            Request request = new Request("/mm/mercenary/get_current", m_userService.CurrentUser, Request.Type.POST);
            AsyncMMOperation<bool> op = new AsyncMMOperation<bool>(request);

            //  Friends.
            List<long> friendIds = new List<long>();
            // Collects the FenbeLio ID of every friend of the current user. With no friends, the
            // "friends" argument is left out rather than sent empty.
            for (int i = 0; i < m_userService.CurrentUserFriends.Count; ++i)
            {
                friendIds.Add(m_userService.CurrentUserFriends[i].FenbeLioID);
            }
            if(friendIds.Count > 0)
            {
                request.SetArgument("friends", friendIds);
            }

            request.SetCompleteCallback((r) =>
            {
                bool success = false;
                if (r.IsSuccessful && r.ResponseData != null)
                {
                    Singleton<MessageDispatcher>.Instance.OnMessageReceived(r);
                    success = true;
                }

                op.Complete(success);
            });

            m_requestManager.Post(request);
            return op;
        }

        public AsyncMMOperation<ServerResponse> PaidMercenaryRefresh()
        {
            Request request = new Request("/mm/mercenary/refresh", m_userService.CurrentUser, Request.Type.POST);
            AsyncMMOperation<ServerResponse> op = new AsyncMMOperation<ServerResponse>(request);

            request.SetCompleteCallback((r) =>
            {
                // RequestStatus is copied only on success; on failure the response keeps Success
                // false and the default status.
                ServerResponse response = new ServerResponse();
                if (r.IsSuccessful && r.ResponseData != null)
                {
                    Singleton<MessageDispatcher>.Instance.OnMessageReceived(r);
                    response.Success = true;
                    response.RequestStatus = r.Status;
                }

                op.Complete(response);
            });

            m_requestManager.Get(request);
            return op;
        }

        public AsyncMMOperation<ServerResponse> ApplyMonsterSkillPreference(int monsterId, int skillPreference)
        {
            Request request = new Request("/mm/monster/set_skill", m_userService.CurrentUser, Request.Type.POST);
            AsyncMMOperation<ServerResponse> op = new AsyncMMOperation<ServerResponse>(request);

            request.SetArgument("monster_id", monsterId);
            request.SetArgument("skill_index", skillPreference);

            request.SetCompleteCallback((r) =>
            {
                // Only Success is set here; RequestStatus stays at its default even when the call
                // succeeds.
                var response = new ServerResponse();
                if (r.IsSuccessful && r.ResponseData != null)
                {
                    Singleton<MessageDispatcher>.Instance.OnMessageReceived(r);
                    response.Success = true;
                }

                op.Complete(response);
            });
            
            m_requestManager.Post(request);
            return op;
        }

		public AsyncMMOperation<bool> SpendMonsterHealthPotion(int monsterId)
		{
			Request request = new Request( "/mm/monster/boost_health", m_userService.CurrentUser, Request.Type.POST );
			AsyncMMOperation<bool> op = new AsyncMMOperation<bool>( request );

			// The target goes under "monster", not the "monster_id" key that SetFriendHelper and
			// ApplyMonsterSkillPreference use.
			request.SetArgument( "monster", monsterId );

			request.SetCompleteCallback( (r) => 
				{
					bool success = false;

					if( r.IsSuccessful && r.ResponseData != null )
					{
						Singleton<MessageDispatcher>.Instance.OnMessageReceived(r);
						success = true;
					}
					
					op.Complete( success ); 
				} );

            m_requestManager.Get(request);

			return op;
		}

		public AsyncMMOperation<bool> SpendTeamBoostPotion(int boostLevel)
		{
			Request request = new Request( "/mm/monster/boost_stats", m_userService.CurrentUser, Request.Type.POST );
			AsyncMMOperation<bool> op = new AsyncMMOperation<bool>( request );

            // Levels outside 1 to 4 are clamped before sending: 0 becomes 1 and 7 becomes 4.
            boostLevel = Mathf.Clamp(boostLevel, 1, 4);
            request.SetArgument( "lvl", boostLevel );

			request.SetCompleteCallback( (r) => 
				{
					bool success = false;

					if( r.IsSuccessful && r.ResponseData != null )
					{
						Singleton<MessageDispatcher>.Instance.OnMessageReceived(r);
						success = true;
					}
					
					op.Complete( success ); 
				} );

            m_requestManager.Get(request);

			return op;
		}

		public AsyncMMOperation<bool> SpendMonsterExpPotion(int monsterId)
		{
			Request request = new Request( "/mm/monster/boost_xp", m_userService.CurrentUser, Request.Type.POST );
			AsyncMMOperation<bool> op = new AsyncMMOperation<bool>( request );

			request.SetArgument( "monster", monsterId );

			request.SetCompleteCallback( (r) => 
				{
					bool success = false;

					if( r.IsSuccessful && r.ResponseData != null )
					{
						Singleton<MessageDispatcher>.Instance.OnMessageReceived(r);
						success = true;
					}

					op.Complete( success ); 
				} );

            m_requestManager.Get(request);

			return op;
		}

        // Subscription
        public AsyncMMOperation<ServerResponse> GetSubscriptionDelivery()
        {
            Request request = new Request("/mm/subscription/delivery", m_userService.CurrentUser, Request.Type.POST);
            AsyncMMOperation<ServerResponse> op = new AsyncMMOperation<ServerResponse>(request);

            request.SetCompleteCallback((r) =>
            {
                // Built straight from the request, so Success and RequestStatus reflect the
                // request whether or not response data came back.
                var response = new ServerResponse(r);
                op.Complete(response);
            });

            m_requestManager.Get(request);

            return op;
        }

        /// <summary>
        /// Uses the same endpoint as GetSubscriptionDelivery; it differs only in going to the
        /// request manager's Post instead of Get.
        /// </summary>
        public AsyncMMOperation<ServerResponse> CollectSubscriptionDelivery()
        {
            Request request = new Request("/mm/subscription/delivery", m_userService.CurrentUser, Request.Type.POST);
            AsyncMMOperation<ServerResponse> op = new AsyncMMOperation<ServerResponse>(request);

            request.SetCompleteCallback((r) =>
            {
                var response = new ServerResponse(r);
                op.Complete(response);
            });

            m_requestManager.Post(request);

            return op;
        }

        public AsyncMMOperation<IDictionary<string, object>> GetUserMetaData(List<long> fenbelioIDs, Action<IDictionary<string, object>> onComplete = null)
        {
            Request request = new Request("/mm/account/meta", m_userService.CurrentUser, Request.Type.POST);
            AsyncMMOperation<IDictionary<string, object>> op = new AsyncMMOperation<IDictionary<string, object>>(request);

            // IDs are sent as one comma-separated string, so [12, 34] becomes "12,34" and an empty
            // list sends an empty string.
            request.SetArgument("user_ids", string.Join(",", fenbelioIDs.ConvertAll(id => id.ToString()).ToArray()));

            request.SetCompleteCallback((r) =>
            {
                IDictionary<string, object> response = null;
                // The caller gets the raw response dictionary, or null on failure. onComplete
                // receives the same value after op completes.
                if (r.IsSuccessful && r.ResponseData != null)
                {
                    response = r.ResponseData;
                }

                op.Complete(response);
                if (onComplete != null)
                {
                    onComplete(response);
                }
            });

            m_requestManager.Get(request);
            return op;
        }

		/// <summary>
		/// Success depends only on IsSuccessful; response data is not checked before the request
		/// goes to the MessageDispatcher.
		/// </summary>
		private void OnGetMonstersComplete(Request request, AsyncMMOperation<bool> op)
		{
			bool success = false;
			if( request.IsSuccessful )
			{
				success = true;
				Singleton<MessageDispatcher>.Instance.OnMessageReceived(request);
			}

			op.Complete( success );
		}

        private void OnGetGachaListComplete(Request request, AsyncMMOperation<List<ServerCaptureMonster>> op, Action<List<ServerCaptureMonster>> callback)
        {
            // The result is never null. On failure it is an empty list, and entries for which
            // ServerCaptureMonster.CreateFromDataTree returns null are skipped.
            List<ServerCaptureMonster> result = new List<ServerCaptureMonster>();

            IList<object> monstersArray;
            if (request.IsSuccessful && request.RequestData != null && FenbeLio.Helpers.TryGetTypedValue<IList<object>>(request.ResponseData, "monsters", out monstersArray))
            {
                for (int i = 0; i < monstersArray.Count; ++i)
                {
                    // Entries that are not Dictionary<string, object> are passed on as null by the
                    // as-cast.
                    ServerCaptureMonster serverMonster = ServerCaptureMonster.CreateFromDataTree(monstersArray[i] as Dictionary<string, object>);
                    if (serverMonster != null)
                    {
                        result.Add(serverMonster);
                    }
                }
            }

            op.Complete(result);

            if (callback != null)
            {
                callback(result);
            }

        }

        private void OnClaimPremiumGachaComplete(Request request, AsyncMMOperation<ServerCaptureMonster> op, Action<ServerCaptureMonster> callback)
        {
            ServerCaptureMonster serverMonster = null;
            Dictionary<string, object> monster;
            if (request.IsSuccessful && request.RequestData != null && FenbeLio.Helpers.TryGetTypedValue<Dictionary<string, object>>(request.ResponseData, "gacha_monster", out monster))
            {
                serverMonster = ServerCaptureMonster.CreateFromDataTree(monster);
            }

            op.Complete(serverMonster);

            if (callback != null)
            {
                callback(serverMonster);
            }
        }

		private void OnLoginComplete(Request request, AsyncMMOperation<PlayerState> op, PlayerState playerState)
		{
			ServerPlayer localPlayer = null;
			IDictionary<string, object> user;
			// Login counts as successful only when the response contains a "login" object; the
			// fields inside it are not read.
			if( request != null && request.IsSuccessful && FenbeLio.Helpers.TryGetTypedValue<IDictionary<string, object>>( request.ResponseData, "login", out user ) )
			{
				m_playerState = playerState;

				// The ServerPlayer is created only on the first successful login. Later logins
				// update m_playerState but keep the existing player.
				if( m_player == null )
				{
					localPlayer = new ServerPlayer( playerState );
					m_player = localPlayer;
				}

				IsloggedIn = true;
			}

			op.Complete( playerState );
			// Cleared after completion so the next Login call sends a fresh request.
			m_loginOperation = null;
		}

		/// <summary>
		/// Expects a prior successful login, since m_player and m_playerState are only assigned in
		/// OnLoginComplete. Both are reset before the user service logs out.
		/// </summary>
		public void Logout()
		{
			IsloggedIn = false;

			m_player.Reset();
			m_playerState.Reset();

			m_userService.Logout();
		}
	}
}
