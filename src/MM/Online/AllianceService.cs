/*
 * Wraps the alliance, alliance XP, leader-setting and raid-related server calls for the current
 * user. Most public methods build a Request against the user service's current user, wrap it in an
 * AsyncMMOperation, attach a completion callback and hand it to the request manager. On success
 * those callbacks forward the whole request to MessageDispatcher, which routes its messages to the
 * handlers registered in Start. The handlers parse data trees and push the results into
 * PlayerState's alliance state, while the service keeps the last parsed alliance and raid user
 * context. Start must run before any request, because it resolves the user service every request
 * reads and registers the handlers.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;
using MelriLor.Core;
using MM.Online.Models;


namespace MM.Online
{
	public class AllianceService : MMService
	{
		/// <summary>
		/// Collects alliances parsed from a search response; AddAlliance drops any entry that
		/// ServerAlliance.CreateFromDataTree returns null for, so the list holds only parsed
		/// alliances.
		/// </summary>
		public class AllianceSearchResult : ServerResponse
		{
			public List< ServerAlliance > Alliances = new List< ServerAlliance > ();
		
			/// <summary>
			/// Passes null to the base response; the search callbacks fill Alliances and, in
			/// OnAllianceFindCallback, RequestStatus afterwards.
			/// </summary>
			public AllianceSearchResult() : base(null) {}
		
			public void AddAlliance(IDictionary< string , object > data) 
		    {
		    	ServerAlliance alliance = ServerAlliance.CreateFromDataTree( data );
		    	if( alliance != null )
		    	{
		    		Alliances.Add( alliance );
		    	}
		    }
		}


		/// <summary>
		/// Current and Previous start as empty lists, while AllianceCurrent and AlliancePrevious
		/// stay null when the response lacks their keys.
		/// </summary>
		public class AllianceLeaderboardResult : ServerResponse
		{
			public List< ServerAllianceRank > Current = new List< ServerAllianceRank >();
			public List< ServerAllianceRank > Previous = new List< ServerAllianceRank >();
			public ServerAllianceRank AllianceCurrent;
			public ServerAllianceRank AlliancePrevious;
		}

		public AllianceService()
		{

		}

		/// <summary>
		/// Assigned in Start; every request in this class reads CurrentUser from it, so no request
		/// method may run before Start.
		/// </summary>
		private MelriLor.FenbeLio.Services.UserService m_userService = null;

		/// <summary>
		/// Replaced on every "alliance" message and set to null when that message carries no
		/// alliance tree.
		/// </summary>
		private ServerAlliance m_currentAlliance;
		public ServerAlliance CurrentAlliance
		{
			get{ return m_currentAlliance;	}										
		}

		/// <summary>
		/// Holds the user part of the latest "raid" message, or null when that message had no
		/// "user" entry.
		/// </summary>
		private RaidUserAttackContext m_raidBattleState;
        

		/// <summary>
		/// Registers one handler per message name; the lambdas read the Alliance property each time
		/// they run, so they reach whatever PlayerState instance exists at that moment.
		/// </summary>
		public override void Start(MMRequestManager requestManager, OnlineServiceManager serviceManager)
		{
			base.Start( requestManager , serviceManager );
			m_userService = CoreObjectManager.ServiceManager.GetService<UserService>();

			MessageDispatcher dispatcher = MessageDispatcher.Instance;
			dispatcher.AddMessageObjectHandler( "alliance" , OnAllianceReceived );
			// ReadList skips list entries that are not dictionaries or fail to parse, so members
			// receives only parsed members, or an empty list when "list" is missing.
			dispatcher.AddMessageHandler( "alliance_members" , data => Alliance.OnServerMembers( ReadList( data , "list" , AllianceMember.CreateFromDataTree ) ) );
			// A missing "name" gives a null role name and a missing "permission_mask" gives 0,
			// meaning no permission bits set.
			dispatcher.AddMessageHandler( "alliance_role" , data => Alliance.OnServerPlayerRole( new AllianceMember.Role() { Name = data.TryGetTypedValue( "name" , out string name ) ? name : null , Permission = data.TryGetTypedValue( "permission_mask" , out long mask ) ? mask : 0 } ) );
			dispatcher.AddMessageHandler( "alliance_defense" , OnDefenseTeamsReceived );
			dispatcher.AddMessageHandler( "alliance_leveling" , data => Alliance.OnLeveling( AllianceLevelingState.CreateFromDataTree( data ) ) );
			dispatcher.AddMessageHandler( "alliance_xp_contributions" , data => Alliance.OnXPLeaderboardReceived( AllianceXPLeaderboard.ConstructFromDataTree( data ) ) );
			dispatcher.AddMessageHandler( "alliance_lab" , data => Alliance.OnServerLab( AllianceLab.CreateFromDataTree( data ) ) );
			dispatcher.AddMessageHandler( "alliance_attack_costs" , data => Alliance.OnInitiateCosts( AllianceAttackCosts.CreateFromDataTree( data ) ) );
			dispatcher.AddMessageHandler( "raid_costs" , data => Alliance.OnRaidCostsReceived( RaidCostVariables.CreateFromDataTree( data ) ) );
			dispatcher.AddMessageHandler( "raid_shield" , data => Alliance.OnRaidShield( RaidShield.CreateFromDataTree( data ) ) );
			dispatcher.AddMessageHandler( "raid" , OnRaidReceived );
		}

		/// <summary>
		/// Looked up on every access rather than cached, so handlers never hold on to an older
		/// PlayerState.
		/// </summary>
		private PlayerStateAlliance Alliance
		{
			get { return Singleton<PlayerState>.Instance.Alliance; }
		}

		#region Load/create Alliance Info Methods
		/// <summary>
		/// The operation completes true only when the request succeeded; the response goes through
		/// the dispatcher first, so registered handlers such as OnAllianceReceived are invoked
		/// before Complete is called.
		/// </summary>
		public AsyncMMOperation< bool > RequestUserAlliance(bool withMembers)
	    {			
	     	Request r = new Request("/mm/alliance" , m_userService.CurrentUser , Request.Type.POST );
			AsyncMMOperation< bool > op = new AsyncMMOperation< bool >( r );
			r.SetArgument( "with_members" , withMembers );
	     	r.SetCompleteCallback( (Request callbackRequest) => {
	     		bool call_result = false;
				 if(callbackRequest.IsSuccessful)
			    	 {
					     call_result = true;
					     MessageDispatcher.Instance.OnMessageReceived(callbackRequest);
			     	 }
	     		op.Complete( call_result );
	     	} );
		     
		     m_requestManager.Get( r );
	     return op;     
	    }
		
		/// <summary>
		/// On success only RequestStatus is copied into the result; Success is not set here, so
		/// callers should judge the outcome from RequestStatus.
		/// </summary>
		public AsyncMMOperation< ServerResponse > GetAllianceMembers()
	    {			
	     	Request r = new Request("/mm/alliance/members" , m_userService.CurrentUser , Request.Type.POST );
			AsyncMMOperation< ServerResponse > op = new AsyncMMOperation< ServerResponse >( r );
			
			r.SetCompleteCallback( (Request callbackRequest) => 
			{
				ServerResponse call_result = new ServerResponse(null);
				if(callbackRequest.IsSuccessful)
				{
					call_result.RequestStatus = callbackRequest.Status;
					MessageDispatcher.Instance.OnMessageReceived(callbackRequest);
				}
				op.Complete( call_result );
	     	} );
		     
		    m_requestManager.Get( r );
	     return op;     
	    }

		/// <summary>
		/// Same shape as GetAllianceMembers: the dispatched response is what updates member
		/// lineups, while the operation carries only the status.
		/// </summary>
		public AsyncMMOperation< ServerResponse > RequestDefenseTeams()
	    {			
	     	Request r = new Request("/mm/alliance/defense/all" , m_userService.CurrentUser , Request.Type.POST );
			AsyncMMOperation< ServerResponse > op = new AsyncMMOperation< ServerResponse >( r );
			r.SetCompleteCallback( (Request callbackRequest) => 
			{
				ServerResponse call_result = new ServerResponse(null);
				if(callbackRequest.IsSuccessful)
				{
					call_result.RequestStatus = callbackRequest.Status;
					MessageDispatcher.Instance.OnMessageReceived(callbackRequest);
				}
				op.Complete( call_result );
	     	} );
		     
		    m_requestManager.Get( r );
	     return op;     
	    }

		/// <summary>
		/// The faction enum is sent as its integer value, and language and region are fixed values
		/// sent no matter what the caller passes. Success needs both a successful request and
		/// non-null response data.
		/// </summary>
		public AsyncMMOperation< ServerResponse > CreateAlliance(string name, FactionType factionType, string description, bool inviteOn = true, bool freeCreate = false)
	    {			
	     	Request r = new Request("/mm/alliance" , m_userService.CurrentUser , Request.Type.POST );
			AsyncMMOperation< ServerResponse > op = new AsyncMMOperation< ServerResponse >( r );
			r.SetArgument( "ft" , (int)factionType );

			r.SetArgument( "language" , "english");
			r.SetArgument( "region" , "nz" );
			r.SetArgument( "name" , name );
			r.SetArgument( "description" , description );
			r.SetArgument( "invite" , inviteOn );
			r.SetArgument( "free" , freeCreate);

		     r.SetCompleteCallback( (Request callbackRequest) => {
				ServerResponse cres = new ServerResponse(null);
				if(callbackRequest.IsSuccessful && (callbackRequest.ResponseData != null))
			    {
					cres.Success = true;
					MessageDispatcher.Instance.OnMessageReceived(callbackRequest);
			     }
				 op.Complete(cres);
		     } );
		     
		     m_requestManager.Post( r );
	     return op;     
	 }
		#endregion

		/// <summary>
		/// The result is null unless the request succeeded with response data, so callers must
		/// check for null before reading its lists.
		/// </summary>
		public AsyncMMOperation< AllianceLeaderboardResult > GetAllianceLeaderboardForUser()
		{
			Request r = new Request("/mm/alliance/leaderboard" , m_userService.CurrentUser , Request.Type.POST );
			AsyncMMOperation< AllianceLeaderboardResult > op = new AsyncMMOperation< AllianceLeaderboardResult >( r );
			r.SetCompleteCallback( (Request callbackRequest) => {
				AllianceLeaderboardResult result = null;
				if(callbackRequest.IsSuccessful && (callbackRequest.ResponseData != null))
				{
					IDictionary< string , object > current, previous;
					result = new AllianceLeaderboardResult() { Success = true , RequestStatus = callbackRequest.Status };
					result.Current = ReadList( callbackRequest.ResponseData , "current" , ServerAllianceRank.CreateFromDataTree );
					result.Previous = ReadList( callbackRequest.ResponseData , "previous" , ServerAllianceRank.CreateFromDataTree );
					// When "alliance_current" holds a dictionary it is parsed into a rank; when
					// the key is absent the field stays null. For example, a response with only
					// "current" and "previous" lists yields two filled lists and two null ranks.
					result.AllianceCurrent = callbackRequest.ResponseData.TryGetTypedValue( "alliance_current" , out current ) ? ServerAllianceRank.CreateFromDataTree( current ) : null;
					result.AlliancePrevious = callbackRequest.ResponseData.TryGetTypedValue( "alliance_previous" , out previous ) ? ServerAllianceRank.CreateFromDataTree( previous ) : null;
				}
				op.Complete( result );
			} );
			m_requestManager.Post( r );
			return op;
		}

		#region AllianceJoin/Leave/Promote/Demote etc
		/// <summary>
		/// Success is set on a successful request with data, but RequestStatus is not copied for
		/// join, random join or leave.
		/// </summary>
		public AsyncMMOperation< ServerResponse > JoinAlliance(long allianceId)
        {
            Request r = new Request("/mm/alliance/join" , m_userService.CurrentUser , Request.Type.POST );
			AsyncMMOperation< ServerResponse > op = new AsyncMMOperation< ServerResponse >( r );
            r.SetArgument("alliance_id", allianceId);
            r.SetCompleteCallback((Request callbackRequest) =>
            {
                ServerResponse cres = new ServerResponse(null);
                if (callbackRequest.IsSuccessful && (callbackRequest.ResponseData != null))
                {
					cres.Success = true;
                    MessageDispatcher.Instance.OnMessageReceived(callbackRequest);
                }
                op.Complete(cres);
            });
            m_requestManager.Post(r);
            return op;
        }

		public AsyncMMOperation< ServerResponse > JoinRandomAlliance()
        {
            Request r = new Request("/mm/alliance/join/random" , m_userService.CurrentUser , Request.Type.POST );
			AsyncMMOperation< ServerResponse > op = new AsyncMMOperation< ServerResponse >( r );
            r.SetCompleteCallback((Request callbackRequest) =>
            {
                ServerResponse cres = new ServerResponse(null);
                if (callbackRequest.IsSuccessful && (callbackRequest.ResponseData != null))
                {
					cres.Success = true;
                    MessageDispatcher.Instance.OnMessageReceived(callbackRequest);
                }
                op.Complete(cres);
            });
            m_requestManager.Post(r);
            return op;
        }

		public AsyncMMOperation< ServerResponse > LeaveAlliance()
        {
            Request r = new Request("/mm/alliance/leave" , m_userService.CurrentUser , Request.Type.POST );
			AsyncMMOperation< ServerResponse > op = new AsyncMMOperation< ServerResponse >( r );

            r.SetCompleteCallback((Request callbackRequest) =>
            {
                ServerResponse cres = new ServerResponse(null);
                if (callbackRequest.IsSuccessful && (callbackRequest.ResponseData != null))
                {
					cres.Success = true;
                    MessageDispatcher.Instance.OnMessageReceived(callbackRequest);
                }
                op.Complete(cres);
            });
            m_requestManager.Post(r);
            return op;
        }

		/// <summary>
		/// A null location is what SearchRandomAlliance passes; parsing and completion happen in
		/// OnAllianceFindCallback.
		/// </summary>
		public AsyncMMOperation< AllianceSearchResult > FindAlliance(string location)
        {
            Request r = new Request("/mm/alliance/find" , m_userService.CurrentUser , Request.Type.POST );
			AsyncMMOperation< AllianceSearchResult > op = new AsyncMMOperation< AllianceSearchResult >( r );
			r.SetArgument("location", location);
			r.SetCompleteCallback((Request callbackRequest) =>
            {
				OnAllianceFindCallback(callbackRequest, op);
            });
            m_requestManager.Get(r);
            return op;
        }

		public AsyncMMOperation< AllianceSearchResult > SearchRandomAlliance()
		{
			return FindAlliance( null );
		}

		/// <summary>
		/// Results are read from the "r" key of the response; the operation completes with an empty
		/// result when the request did not succeed.
		/// </summary>
		public AsyncMMOperation< AllianceSearchResult > SearchAllianceByName(string keyword)
        {
            Request r = new Request("/mm/alliance/search" , m_userService.CurrentUser , Request.Type.POST );
			AsyncMMOperation< AllianceSearchResult > op = new AsyncMMOperation< AllianceSearchResult >( r );
			r.SetArgument("keyword", keyword);
	        r.SetCompleteCallback((Request callbackRequest) =>
	        {
		        AllianceSearchResult searchResult = new AllianceSearchResult();
		        if (r.IsSuccessful)
		        {
			        object items;
			        r.ResponseData.TryGetTypedValue( "r" , out items );
					
					foreach (var item in (List< object>)items) {
						searchResult.AddAlliance( item as Dictionary<string, object> );
					}
		        }
				op.Complete(searchResult);
	        });
            m_requestManager.Post(r);
            return op;
        }

		/// <summary>
		/// Promote, demote and kick send only the target user_id and set both Success and
		/// RequestStatus when the request succeeds with data.
		/// </summary>
		public AsyncMMOperation< ServerResponse > PromoteMember(long userId)
        {
            Request r = new Request("/mm/alliance/user/promote" , m_userService.CurrentUser , Request.Type.POST );
			AsyncMMOperation< ServerResponse > op = new AsyncMMOperation< ServerResponse >( r );
			r.SetArgument( "user_id" , userId );


             r.SetCompleteCallback((Request callbackRequest) =>
                {
                ServerResponse cres = new ServerResponse(null);
                 if (callbackRequest.IsSuccessful && (callbackRequest.ResponseData != null))
                 {
                    MessageDispatcher.Instance.OnMessageReceived(callbackRequest);
					cres.Success = true;
					cres.RequestStatus = callbackRequest.Status;
                 }
				 op.Complete(cres);
             });
            m_requestManager.Post(r);
            return op;
        }

		public AsyncMMOperation< ServerResponse > DemoteMember(long userId)
        {
            Request r = new Request("/mm/alliance/user/demote" , m_userService.CurrentUser , Request.Type.POST );
			AsyncMMOperation< ServerResponse > op = new AsyncMMOperation< ServerResponse >( r );
			r.SetArgument( "user_id" , userId );

             r.SetCompleteCallback((Request callbackRequest) =>
                {
                ServerResponse cres = new ServerResponse(null);
                 if (callbackRequest.IsSuccessful && (callbackRequest.ResponseData != null))
                 {
                    MessageDispatcher.Instance.OnMessageReceived(callbackRequest);
					cres.Success = true;
					cres.RequestStatus = callbackRequest.Status;
                 }
				 op.Complete(cres);
             });
            m_requestManager.Post(r);
            return op;
        }

		public AsyncMMOperation< ServerResponse > KickMember(long userId)
        {
            Request r = new Request("/mm/alliance/user/kick" , m_userService.CurrentUser , Request.Type.POST );
			AsyncMMOperation< ServerResponse > op = new AsyncMMOperation< ServerResponse >( r );
			r.SetArgument( "user_id" , userId );

             r.SetCompleteCallback((Request callbackRequest) =>
                {
                ServerResponse cres = new ServerResponse(null);
                 if (callbackRequest.IsSuccessful && (callbackRequest.ResponseData != null))
                 {
                    MessageDispatcher.Instance.OnMessageReceived(callbackRequest);
					cres.Success = true;
					cres.RequestStatus = callbackRequest.Status;
                 }
				 op.Complete(cres);

             });
            m_requestManager.Post(r);
            return op;
        }

		/// <summary>
		/// The monsters are sent as an id list produced by ToMonsterIdList rather than as full
		/// monster objects.
		/// </summary>
		public AsyncMMOperation< ServerResponse > ConfirmUserDefenseTeam(List<ServerMonster> monsters)
        {
            Request r = new Request("/mm/alliance/defense/edit" , m_userService.CurrentUser , Request.Type.POST );
			AsyncMMOperation< ServerResponse > op = new AsyncMMOperation< ServerResponse >( r );
			r.SetArgument( "monsters" , monsters.ToMonsterIdList());

             r.SetCompleteCallback( (Request callbackRequest) => {
				ServerResponse cres = new ServerResponse(null);
                 if(callbackRequest.IsSuccessful && (callbackRequest.ResponseData != null) )
                 {
					 MessageDispatcher.Instance.OnMessageReceived(callbackRequest);
					 cres.Success = true;
					 cres.RequestStatus = callbackRequest.Status;
                 }
				 op.Complete(cres);
             } );
		     
		    m_requestManager.Post( r );  
            return op;
        }
		#endregion

		#region AllianceRewards
		/// <summary>
		/// The onCompleteCallback is not put on the request. OnClaimEventRewardComplete
		/// has an empty body, so the returned operation is never completed.
		/// </summary>
		public AsyncMMOperation< ServerResponse > ClaimEventReward(string guid, Action< ServerResponse > onCompleteCallback = null)
        {
            Request r = new Request("/mm/messaging/alliance/claim_event_reward" , m_userService.CurrentUser , Request.Type.GET );
			r.SetArgument( "guid" , guid );
			AsyncMMOperation< ServerResponse > op = new AsyncMMOperation< ServerResponse >( r );

             r.SetCompleteCallback((Request callbackRequest) =>
             {
                 OnClaimEventRewardComplete(callbackRequest, op, onCompleteCallback);
             });
             
             m_requestManager.Get(r);    
            return op;
        }
		#endregion

		#region Alliance XP

		/// <summary>
		/// Sent with Get; on success the response is dispatched and the result carries Success and
		/// RequestStatus.
		/// </summary>
		public AsyncMMOperation< ServerResponse > FetchAllianceXPCosts()
    	{			
	     	Request r = new Request("/mm/alliance/xp_costs" , m_userService.CurrentUser , Request.Type.POST );
			AsyncMMOperation< ServerResponse > op = new AsyncMMOperation< ServerResponse >( r );

	     	r.SetCompleteCallback( (Request callbackRequest) => {
				ServerResponse cres = new ServerResponse(null);
	     		if(callbackRequest.IsSuccessful && (callbackRequest.RequestData != null))
			    {
	     			
	     			MessageDispatcher.Instance.OnMessageReceived(callbackRequest);
					cres.Success = true;
					cres.RequestStatus = callbackRequest.Status;
                 }
				 op.Complete(cres);
			} );
		     
		    m_requestManager.Get( r );  
            return op;
     	}	

		/// <summary>
		/// Maps the currency to its short request code, for example Premium to "pc". Any other
		/// currency returns null instead of an operation, so callers must check for null.
		/// </summary>
		public AsyncMMOperation< ServerResponse > BuyAllianceXP(Definitions.CurrencyType currencyType, int expectedCost)
    	{
			string resourceName;
			switch( currencyType )
			{
				case Definitions.CurrencyType.Alliance:
		     		resourceName = "ac";
					break;

				case Definitions.CurrencyType.Soft:
		     		resourceName = "sf";
					break;

				case Definitions.CurrencyType.Premium:
		     		resourceName = "pc";
					break;

				default:
					return null;
			}
	     	Request r = new Request("/mm/alliance/buy_xp" , m_userService.CurrentUser , Request.Type.POST );
			AsyncMMOperation< ServerResponse > op = new AsyncMMOperation< ServerResponse >( r );
			r.SetArgument( "currency" , resourceName );
			r.SetArgument( "expected_cost" , expectedCost );

	     	r.SetCompleteCallback( (Request callbackRequest) => {
				ServerResponse cres = new ServerResponse(null);
				// The two leveling-purchase errors are handled like success when response data is
				// present: the response is still dispatched and Success is set, so callers tell
				// them apart through RequestStatus.MMServerError.
				if( callbackRequest.IsSuccessful || 
					callbackRequest.Status.MMServerError == Error.AllianceLevelingPurchaseMismatch ||
					callbackRequest.Status.MMServerError == Error.AllianceLevelingPurchaseUnavailable )
			    {
					if(callbackRequest.ResponseData != null)
					{
						MessageDispatcher.Instance.OnMessageReceived(callbackRequest);
						cres.Success = true;
						cres.RequestStatus = callbackRequest.Status;
					}
				 }
				 op.Complete(cres);
			} );
		     
		    m_requestManager.Post( r );  
            return op;
     	}

		public AsyncMMOperation< ServerResponse > AllianceXPLeaderboardRequest()
    	{			
	     	Request r = new Request("/mm/alliance/xp_contributions" , m_userService.CurrentUser , Request.Type.POST );
			AsyncMMOperation< ServerResponse > op = new AsyncMMOperation< ServerResponse >( r );

	     	r.SetCompleteCallback( (Request callbackRequest) => {
				ServerResponse cres = new ServerResponse(null);
	     		if(callbackRequest.IsSuccessful && (callbackRequest.ResponseData != null))
			    {
	     			MessageDispatcher.Instance.OnMessageReceived(callbackRequest);
					cres.Success = true;
					cres.RequestStatus = callbackRequest.Status;
                 }
				 op.Complete(cres);
			} );
		     
		    m_requestManager.Get( r );  
            return op;
     	}
		#endregion

		#region Leader settings

		/// <summary>
		/// ApplyAllianceSettings, SetAllianceDescription and SetAllianceLeague all post to the same
		/// edit endpoint, each sending only the fields it changes.
		/// </summary>
		public AsyncMMOperation< ServerResponse > ApplyAllianceSettings(string newAnnouncement, int newMemberLevelCap, bool acceptMembers)
    	{			
	     	Request r = new Request("/mm/alliance/edit" , m_userService.CurrentUser , Request.Type.POST );
			r.SetArgument( "description" , newAnnouncement );
			r.SetArgument( "min_member_level" , newMemberLevelCap);
			r.SetArgument( "accept_join" , acceptMembers);
			AsyncMMOperation< ServerResponse > op = new AsyncMMOperation< ServerResponse >( r );

	     	r.SetCompleteCallback( (Request callbackRequest) => {
				ServerResponse cres = new ServerResponse(null);
	     		if(callbackRequest.IsSuccessful && (callbackRequest.ResponseData != null))
			    {
	     			MessageDispatcher.Instance.OnMessageReceived(callbackRequest);
					cres.Success = true;
					cres.RequestStatus = callbackRequest.Status;
                 }
				 op.Complete(cres);
			} );
		     
		    m_requestManager.Post( r );  
            return op;
     	}

		public AsyncMMOperation< ServerResponse > SetAllianceDescription(string newAnnouncement)
    	{			
	     	Request r = new Request("/mm/alliance/edit" , m_userService.CurrentUser , Request.Type.POST );
			r.SetArgument( "description" , newAnnouncement );
			AsyncMMOperation< ServerResponse > op = new AsyncMMOperation< ServerResponse >( r );

	     	r.SetCompleteCallback( (Request callbackRequest) => {
				ServerResponse cres = new ServerResponse(null);
	     		if(callbackRequest.IsSuccessful && (callbackRequest.ResponseData != null))
			    {
	     			MessageDispatcher.Instance.OnMessageReceived(callbackRequest);
					cres.Success = true;
					cres.RequestStatus = callbackRequest.Status;
                 }
				 op.Complete(cres);
			} );
		     
		    m_requestManager.Post( r );  
            return op;
     	}

		public AsyncMMOperation< ServerResponse > SetAllianceLeague(int league)
    	{			
	     	Request r = new Request("/mm/alliance/edit" , m_userService.CurrentUser , Request.Type.POST );
			r.SetArgument( "league" , league);
			AsyncMMOperation< ServerResponse > op = new AsyncMMOperation< ServerResponse >( r );

	     	r.SetCompleteCallback( (Request callbackRequest) => {
				ServerResponse cres = new ServerResponse(null);
	     		if(callbackRequest.IsSuccessful && (callbackRequest.ResponseData != null))
			    {
	     			MessageDispatcher.Instance.OnMessageReceived(callbackRequest);
					cres.Success = true;
					cres.RequestStatus = callbackRequest.Status;
                 }
				 op.Complete(cres);
			} );
		     
		    m_requestManager.Post( r );  
            return op;
     	}
		#endregion

		/// <summary>
		/// Sends the given alliance id together with the current user's FenbeLio id, uses
		/// SendRequest rather than Get or Post, and returns no operation; completion is routed to
		/// OnSubmitComplete.
		/// </summary>
		public void GetUserRole(string alliance_id, Action onCompleteCallback = null)
		{
			Request r = new Request("/role/user" , m_userService.CurrentUser , Request.Type.POST );
			r.SetArgument( "alliance_id" , alliance_id);
			r.SetArgument( "user_id" , m_userService.CurrentUser.FenbeLioID);
            r.SetCompleteCallback( (Request callbackRequest) => {
				OnSubmitComplete(callbackRequest , onCompleteCallback);
				
			} );
		    
		    m_requestManager.SendRequest( r );  
		}

		//private methods
		private void OnAllianceFindCallback(Request r , AsyncMMOperation< AllianceSearchResult > op)
		{
			// Reads the "alliances" list, skips entries that are not dictionaries and sets
			// RequestStatus whether or not the request succeeded before completing.
			AllianceSearchResult searchResult = new AllianceSearchResult();;
			if (r.IsSuccessful)
	        {
				IList< object > alliances;
				if( r.ResponseData.TryGetTypedValue( "alliances" , out alliances ) )
				{
					foreach (var item in alliances) {
						IDictionary< string , object > itemData = item as IDictionary<string, object>;
						if( itemData != null )
						{
							searchResult.AddAlliance( itemData );
						}
						
					}
				}
			}
	        searchResult.RequestStatus = r.Status;
			op.Complete(searchResult);
		}
        
		/// <summary>
		/// Returns a new list and never null: a missing key gives an empty list. For example, a
		/// list of [dictA, 5, dictB] becomes [parsedA, parsedB] when both dictionaries parse.
		/// </summary>
		private static List< T > ReadList< T >( IDictionary< string , object > data , string key , Func< IDictionary< string , object > , T > create ) where T : class
		{
			List< T > items = new List< T >();
			IList< object > list;
			if( data.TryGetTypedValue( key , out list ) )
			{
				foreach( var item in list )
				{
					T parsed = item is IDictionary< string , object > ? create( (IDictionary< string , object >)item ) : null;
					if( parsed != null )
					{
						items.Add( parsed );
					}
				}
			}
			return items;
		}

		/// <summary>
		/// An alliance message without an alliance means the player is in none.
		/// </summary>
		private void OnAllianceReceived( object data )
		{
			IDictionary< string , object > tree = data as IDictionary< string , object >;
			m_currentAlliance = tree != null ? ServerAlliance.CreateFromDataTree( tree ) : null;
			// The membership flag is reported first, then the alliance itself, which is null when
			// the player is in none.
			Alliance.OnPlayerLoginCheckAlliance( m_currentAlliance != null );
			Alliance.OnServerAlliance( m_currentAlliance );
		}

		/// <summary>
		/// Each member's defence crew comes under their user id.
		/// </summary>
		private void OnDefenseTeamsReceived( IDictionary< string , object > data )
		{
			// Keys are user ids as strings; for example "12345" selects the member with id 12345.
			// Non-numeric keys, unknown members and values that are not lists are skipped.
			foreach( var entry in data )
			{
				long userId;
				AllianceMember member = long.TryParse( entry.Key , out userId ) ? Alliance.GetMemberWithID( userId ) : null;
				if( member != null && entry.Value is List< object > )
				{
					member.Lineup = AllianceMember.DefenceTeam.CreateFromDataTree( (List< object >)entry.Value );
				}
			}
			// Called once after the loop, even when no member was updated.
			Alliance.AllianceInfoUpdated();
		}

		private void OnRaidReceived( IDictionary< string , object > data )
		{
			IDictionary< string , object > eventTree, battleTree, userTree;
			// Each of the three sections is parsed on its own; a missing "event", "battle" or
			// "user" key passes null for that part.
			m_raidBattleState = data.TryGetTypedValue( "user" , out userTree ) ? RaidUserAttackContext.CreateFromDataTree( userTree ) : null;
			Alliance.OnRaidStateReceived(
				data.TryGetTypedValue( "event" , out eventTree ) ? RaidEventContext.LoadFromDataTree( eventTree ) : null ,
				data.TryGetTypedValue( "battle" , out battleTree ) ? RaidBattleContext.LoadFromDataTree( battleTree ) : null ,
				m_raidBattleState );
		}

		private void OnClaimEventRewardComplete( Request r , AsyncMMOperation< ServerResponse > op , Action< ServerResponse > onCompleteCallback )
		{
		}

		private void OnSubmitComplete( Request r , Action onCompleteCallback)
		{
			Debug.Log ("Alliance role");
		}
	}

}
