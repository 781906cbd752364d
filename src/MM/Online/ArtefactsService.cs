/*
 * Sends the current user's artefact requests: listing, selling, and attaching an artefact to or
 * detaching it from a monster. Each call puts its arguments into RequestData, sends the request
 * with Get, and completes the returned bool operation. On success the response is first dispatched
 * through MessageDispatcher and the operation completes true; otherwise it completes false. Start
 * must run first so the user service is available to build requests.
 */
using System;
using MM.Online.Models;
using MelriLor.Core;
using MelriLor.FenbeLio.Services;

namespace MM.Online
{	
	public class ArtefactsService : MMService
	{
		private PlayerService m_playerService 		= null;
		private UserService	  m_userService = null;

		public ArtefactsService()
		{

		}

		public override void Start(MMRequestManager requestManager, OnlineServiceManager serviceManager)
		{
			base.Start( requestManager , serviceManager );
			// The user service comes from the core object manager, while the player service is
			// taken from the service manager passed to Start.
			m_userService = MelriLor.FenbeLio.CoreObjectManager.ServiceManager.GetService<UserService>();
			m_playerService = serviceManager.GetService<PlayerService>();
		}

		public AsyncMMOperation< bool > ListArtefacts()
		{
			Request r = new Request("/mm/artefacts/list" , m_userService.CurrentUser , Request.Type.POST );

			AsyncMMOperation< bool > op = new AsyncMMOperation< bool >( r );

			r.SetCompleteCallback( (Request callbackRequest) => {
				OnArtefactsListComplete(r , op );
			} );

			m_requestManager.Get( r );

			return op;
		}

		public AsyncMMOperation< bool > SellArtefact( ServerArtefact artefact )
		{
			Request r = new Request("/mm/artefacts/sell" , m_userService.CurrentUser , Request.Type.POST );
			// The artefact is identified only by its Identifier value.
			r.RequestData[ "artefact" ] = artefact.Identifier;

			AsyncMMOperation< bool > op = new AsyncMMOperation< bool >( r );

			r.SetCompleteCallback( (Request callbackRequest) => {
				OnArtefactSellComplete( r , op );
			} );

			m_requestManager.Get( r );

			return op;
		}

		public AsyncMMOperation< bool > AttachArtefactMonster( ServerArtefact artefact , ServerMonster monster )
		{
			Request r = new Request("/mm/monster/artefact/attach" , m_userService.CurrentUser , Request.Type.POST );
			// Both the monster id and the artefact identifier are sent, so the server knows which
			// pairing to change.
			r.RequestData[ "monster" ] = monster.Id;
			r.RequestData[ "artefact" ] = artefact.Identifier;

			AsyncMMOperation< bool > op = new AsyncMMOperation< bool >( r );

			r.SetCompleteCallback( (Request callbackRequest) => {
				// Attach and detach share one completion handler, since both only dispatch the
				// response and report success.
				OnArtefactAttachDetachComplete( r, op );
			} );

			m_requestManager.Get( r );
			return op;
		}

		public AsyncMMOperation< bool > DetachArtefactMonster( ServerArtefact artefact , ServerMonster monster )
		{
			Request r = new Request("/mm/monster/artefact/detach" , m_userService.CurrentUser , Request.Type.POST );
			r.RequestData[ "monster" ] = monster.Id;
			r.RequestData[ "artefact" ] = artefact.Identifier;

			AsyncMMOperation< bool > op = new AsyncMMOperation< bool >( r );

			r.SetCompleteCallback( (Request callbackRequest) => {
				OnArtefactAttachDetachComplete( r, op );
			} );

			m_requestManager.Get( r );

			return op;
		}

		private void OnArtefactSellComplete( Request request , AsyncMMOperation< bool > op)
		{
			if( request.IsSuccessful )
			{
				MessageDispatcher.Instance.OnMessageReceived( request );
				op.Complete( true );
			}
			else
			{
				op.Complete( false );
			}
		}

		private void OnArtefactAttachDetachComplete( Request request , AsyncMMOperation< bool > op)
		{
			if( request.IsSuccessful )
			{
				MessageDispatcher.Instance.OnMessageReceived( request );
				op.Complete( true );
			}
			else
			{
				op.Complete( false );
			}
		}

		private void OnArtefactsListComplete( Request request , AsyncMMOperation<bool> op )
		{
			if( request.IsSuccessful )
			{
                MessageDispatcher.Instance.OnMessageReceived(request);
                op.Complete(true);
			}
			else
			{
                op.Complete(false);
			}
		}
	}
}
