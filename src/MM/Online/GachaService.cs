using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using MM.Online.Models;
using MelriLor.FenbeLio;
using MelriLor.Core;

namespace MM.Online 
{
	/// <summary>
	/// Implements HTTP requests related to player gacha.
	/// </summary>
	public class GachaService : MelriLor.FenbeLio.Services.MMService 
	{
		private MelriLor.FenbeLio.Services.UserService m_userService;

		public class GachaPoolResponse
		{
			/// <summary>
			/// Returned gacha monster next free time
			/// </summary>
			public System.DateTime GachaMonsterFree
			{ get; set; }
			
			/// <summary>
			/// Returned gacha artefact next free time
			/// </summary>
			public System.DateTime GachaArtefactFree
			{ get; set; }
			
			/// <summary>
			/// Returned gacha surplus next free time
			/// </summary>
			public System.DateTime GachaSurplusFree
			{ get; set; }			
		}
		
		public class GachaMonster
		{
			/// <summary>
			/// Returned gacha monster
			/// </summary>
			public ServerMonster Monster;

			/// <summary>
			/// Returned shards earned back from gacha, if any
			/// </summary>
			public int Shards;

			/// <summary>
			/// Free gacha monster time.
			/// </summary>
			public System.DateTime NextFreePlay;
		}

		public class GachaArtefact
		{
			/// <summary>
			/// Returned gacha artefact
			/// </summary>
			public ServerArtefact Artefact;

			/// <summary>
			/// Free gacha artefact time.
			/// </summary>
			public System.DateTime NextFreePlay;
		}

		public GachaService()
		{}

		/// <summary>
		/// Start the service, we need the request manager and service manager.
		/// </summary>
		public override void Start( MMRequestManager requestManager, OnlineServiceManager serviceManager )
		{
			base.Start( requestManager, serviceManager );

			m_userService = MelriLor.FenbeLio.CoreObjectManager.ServiceManager.GetService<MelriLor.FenbeLio.Services.UserService>();
		}
		
		/// <summary>
		/// Plays a monster gacha returning a GachaMonster object.
		/// </summary>
		public AsyncMMOperation<GachaMonster> PlayMonsterGacha( bool free )
		{
			// Create the request
			var request = new Request("/mm/gacha/monsters/claim", m_userService.CurrentUser, Request.Type.POST );
			// The server reads this flag to choose between the free draw and the paid one; the
			// same key is sent by all three draw methods.
			request.RequestData["free"] = free;
			
			var op = new AsyncMMOperation<GachaMonster>( request );
			
			// Handle the request completion
			request.SetCompleteCallback( (r) => 
			{ 
				GachaMonster gacha = null;

				// On sucess dispatch an message event to process results
				if ( r.IsSuccessful )
				{	
					// Dispatching before parsing lets other handlers apply the rest of the
					// response, such as currency or inventory changes, even when the monster
					// cannot be parsed.
					MelriLor.Core.Singleton<MessageDispatcher>.Instance.OnMessageReceived( r );

					long shards;
					IList<object> monsters;
					long freePlay;
					// All three keys and at least one monster are required; if any is missing the
					// operation completes with null, even though the request itself succeeded.
					if ( request.ResponseData.TryGetTypedValue( "monsters", out monsters ) &&
						request.ResponseData.TryGetTypedValue( "free_play", out freePlay ) &&
						request.ResponseData.TryGetTypedValue( "shards", out shards ) && 
						monsters.Count > 0 )
					{
						// Only the first monster in the list is used; any further entries are
						// ignored.
						var monsterDataTree = monsters[0] as IDictionary<string, object>;
						if ( monsterDataTree != null )
						{
							// The shards value arrives as a long and is narrowed to int here;
							// free_play is an epoch value converted to UTC.
							gacha = new GachaMonster() 
							{ 
								Monster = ServerMonster.CreateFromDataTree( monsterDataTree ),
								Shards = (int)shards, 
								NextFreePlay = MelriLor.FenbeLio.Helpers.EpochTimeToUTCTime(freePlay)
							};
						}
					}
				}
				// Complete is called on every path, so callers always get a result, and it is null
				// on any failure.
				op.Complete( gacha );
			} );
			
			m_requestManager.Get(request);
			return op;
		}

		/// <summary>
		/// Plays an artefact gacha returning a GachaArtefact object.
		/// </summary>
		public AsyncMMOperation<GachaArtefact> PlayArtefactGacha( bool free )
		{
			// Create the request
			var request = new Request("/mm/gacha/artefacts/play", m_userService.CurrentUser, Request.Type.POST );
			request.RequestData["free"] = free;
			
			var op = new AsyncMMOperation<GachaArtefact>( request );
			
			// Handle the request completion
			request.SetCompleteCallback( (r) => 
			{ 
				GachaArtefact gacha = null;
				// Unlike the monster draw, this also requires non-null response data before
				// anything is dispatched or parsed.
				if (r.IsSuccessful && r.ResponseData != null) 
				{
					MelriLor.Core.Singleton<MessageDispatcher>.Instance.OnMessageReceived(r);

					IList<object> artefacts;
					long freePlay;
					if ( request.ResponseData.TryGetTypedValue( "artefacts", out artefacts ) &&
						request.ResponseData.TryGetTypedValue( "free_play", out freePlay ) && 
						artefacts.Count > 0 )
					{
						// Only the first artefact is used; a non-dictionary entry yields null.
						var artefactDataTree = artefacts[0] as IDictionary<string, object>;
						if ( artefactDataTree != null )
						{
							gacha = new GachaArtefact() 
							{ 
								Artefact = ServerArtefact.CreateFromDataTree( artefactDataTree ),
								NextFreePlay = MelriLor.FenbeLio.Helpers.EpochTimeToUTCTime(freePlay)
							};
						}
					}
				}
				op.Complete( gacha );
			} );
			
			m_requestManager.Get(request);
			return op;
		}

		/// <summary>
		/// Claims an IVI gacha gift.
		/// </summary>
		public AsyncMMOperation<ServerGachaGift> ClaimIVIGachaGift()
		{
			// Create the request
			var request = new Request( "/mm/fyber/claim", m_userService.CurrentUser, Request.Type.POST );
			
			var op = new AsyncMMOperation<ServerGachaGift>( request );
			
			// Handle the request completion
			request.SetCompleteCallback( (r) => 
			{ 
				ServerGachaGift gacha = null;
				
				// On sucess dispatch an message event to process results
				if ( request.IsSuccessful )
				{
					MelriLor.Core.Singleton<MessageDispatcher>.Instance.OnMessageReceived( request );
					// Parsing of the gift is left to ServerGachaGift.Create; its result is passed
					// to the caller as is.
					gacha = ServerGachaGift.Create( request.ResponseData );
					
				}
				op.Complete( gacha );
			});
			
			m_requestManager.Get(request);
			return op;
		}

		/// <summary>
		/// Claims a refresh of the mercenary slot through IVI.
		/// </summary>
		public AsyncMMOperation<bool> ClaimIVIRefreshMercenarySlot ()
		{
			// Create the request
			var request = new Request( "/mm/fyber/slot/refresh_mercenary", m_userService.CurrentUser, Request.Type.POST );
			
			var op = new AsyncMMOperation<bool>( request );
			
			// Handle the request completion
			request.SetCompleteCallback( (r) => 
			{ 
				// The result is true only if the request succeeded; the response body is not read
				// here.
				bool success = false;				
				// On sucess dispatch an message event to process results
				if ( request.IsSuccessful )
				{
					MelriLor.Core.Singleton<MessageDispatcher>.Instance.OnMessageReceived( request );		
					success = true;
				}
				op.Complete( success );
			});
			
			m_requestManager.Get(request);
			return op;
		}

		/// <summary>
		/// Plays a surplus gacha, both paid and free version and return gift information
		/// </summary>
		public AsyncMMOperation<MM.Online.Models.ServerGachaGift> PlaySurplusGacha( bool free )
		{
			// Create the request
			var request = new Request("/mm/gacha/surplus/play", m_userService.CurrentUser, Request.Type.POST );
			request.RequestData["free"] = free;			
			var op = new AsyncMMOperation<MM.Online.Models.ServerGachaGift>( request );
			
			// Handle the request completion
			request.SetCompleteCallback( (r) => 
			{ 
				MM.Online.Models.ServerGachaGift gacha = null;
				
				// On sucess dispatch an message event to process results
				if ( request.IsSuccessful )
				{
					MelriLor.Core.Singleton<MessageDispatcher>.Instance.OnMessageReceived( request );
					// The surplus draw returns the same gift model as the gift claim, not a
					// dedicated type.
					gacha = MM.Online.Models.ServerGachaGift.Create( request.ResponseData );
					
				}
				op.Complete( gacha );
			});
			
			m_requestManager.Get(request);
			return op;
		}

		/// <summary>
		/// Fetch the next time info for the three gacha pools
		/// </summary>
		public AsyncMMOperation<GachaPoolResponse> FetchGachaPools(  )
		{
			var request = new Request("/mm/gacha/fetch_pools", m_userService.CurrentUser, Request.Type.POST );			
			var op = new AsyncMMOperation<GachaPoolResponse>( request );
			
			// Handle the request completion
			request.SetCompleteCallback( (r) => 
			{ 
				GachaPoolResponse gacha = null;
				
				// On sucess dispatch a message event to process results
				if ( r.IsSuccessful && r.ResponseData != null ) 
				{
					MelriLor.Core.Singleton<MessageDispatcher>.Instance.OnMessageReceived(r);

					long m_gachaMonsterFree, m_gachaArtefactFree, m_gachaSurplusFree;					
					// All three times are required; if one is missing the whole result is null,
					// with no partial values.
					if ( r.ResponseData.TryGetTypedValue( "monster_free", out m_gachaMonsterFree ) && 
					     r.ResponseData.TryGetTypedValue( "artefact_free", out m_gachaArtefactFree ) &&
					     r.ResponseData.TryGetTypedValue( "surplus_free", out m_gachaSurplusFree ) )
					{
						gacha = new GachaPoolResponse() 
						{ 
							GachaMonsterFree = MelriLor.FenbeLio.Helpers.EpochTimeToUTCTime(m_gachaMonsterFree), 
							GachaArtefactFree = MelriLor.FenbeLio.Helpers.EpochTimeToUTCTime(m_gachaArtefactFree),
							GachaSurplusFree = MelriLor.FenbeLio.Helpers.EpochTimeToUTCTime(m_gachaSurplusFree)
						};
					}
				}
				op.Complete( gacha );
			} );
			
			m_requestManager.Get(request);
			return op;
		}
	}
}
