/*
 * Handles artefact listing, selling, attaching and detaching as requests that first wait on
 * MonsterMasterUser.Login. Listing copies the logged-in player's artefacts into a list owned by
 * the caller and makes no service call. The other three set ArtefactsInventory.ActiveRequest when
 * constructed, convert their inputs to server models, call ArtefactsService once, and take success
 * from the bool the service returns.
 */
using UnityEngine;
using System.Collections;
using MelriLor.Core;
using MM.Online;
using MM.Online.Models;

namespace MM.Online.Requests
{
	public static class Artefacts
	{
		public static ArtefactsListRequest List(System.Collections.Generic.List<Artefact> artefacts)
		{
			return new ArtefactsListRequest(artefacts);
		}
		
		public static ArtefactSellRequest Sell(Artefact artefact)
		{
			return new ArtefactSellRequest(artefact);
		}
		
		public static ArtefactAttachRequest Attach(Artefact artefact, Definitions.MonsterDefinition monster)
		{
			return new ArtefactAttachRequest(artefact,monster);
		}
		
		public static ArtefactDetachRequest Detach(Artefact artefact, Definitions.MonsterDefinition monster)
		{
			return new ArtefactDetachRequest(artefact,monster);
		}
	}
	
	public class ArtefactsListRequest : ServiceRequest
	{
		private System.Collections.Generic.List<Artefact> m_artefacts;
		
		/// <summary>
		/// The caller keeps this list reference and reads the artefacts from it after the request
		/// runs, because the list's contents are replaced rather than the list being reassigned.
		/// </summary>
		public ArtefactsListRequest(System.Collections.Generic.List<Artefact> artefacts)
		{
			m_artefacts = artefacts;
		}
		
		protected override IEnumerator ProcessRequest()
		{
			LoginMMServer request = MonsterMasterUser.Login();
			yield return request;
			if (request.Player == null)
				yield break;
			
			// Fills in the list passed to the constructor with the player's artefacts.
			m_artefacts.Clear();
			m_artefacts.AddRange(request.Player.Artefacts);
			IsSuccessful = true;
		}
	}
	
	public class ArtefactSellRequest : ServiceRequest
	{
		private Artefact m_artefact;
		
		public ArtefactSellRequest(Artefact artefact)
		{
			// The inventory flag is raised as soon as the request is built, before it is
			// processed.
			Singleton<ArtefactsInventory>.Instance.ActiveRequest=true;
			m_artefact=artefact;
		}
		
		protected override IEnumerator ProcessRequest()
		{
			LoginMMServer loginRequest = MonsterMasterUser.Login();
			yield return loginRequest;
			if (loginRequest.Player == null)
			{
				// Cleared here when login yields no player, since no service call will follow for
				// this request.
				Singleton<ArtefactsInventory>.Instance.ActiveRequest=false;
				yield break;
			}
			
			ArtefactsService artefactsService = OnlineServiceManager.Instance.GetService<ArtefactsService>();
			// The artefact is converted to a ServerArtefact when the request runs, so its state at
			// that moment is what gets sent.
			AsyncMMOperation<bool> request = artefactsService.SellArtefact(ServerArtefact.CreateFromArtefact(m_artefact));
			yield return request.Wait();
			
			Status = request.Request.Status;
			// Success is the bool the service returned rather than the operation's IsSuccessful,
			// so a completed call that reports false counts as failure.
			IsSuccessful = request.Data;
		}
	}
	
	public class ArtefactAttachRequest : ServiceRequest
	{
		private Artefact 					m_artefact;
		private Definitions.MonsterDefinition	m_monster;
		
		public ArtefactAttachRequest(Artefact artefact, Definitions.MonsterDefinition monster)
		{
			Singleton<ArtefactsInventory>.Instance.ActiveRequest=true;
			m_artefact = artefact;
			m_monster = monster;
		}
		
		protected override IEnumerator ProcessRequest()
		{
			LoginMMServer loginRequest = MonsterMasterUser.Login();
			yield return loginRequest;
			if (loginRequest.Player == null)
			{
				Singleton<ArtefactsInventory>.Instance.ActiveRequest=false;
				yield break;
			}
			
			ArtefactsService artefactsService = OnlineServiceManager.Instance.GetService<ArtefactsService>();
			// Both the artefact and the monster are converted at processing time, as in the sell
			// request.
			AsyncMMOperation<bool> request = artefactsService.AttachArtefactMonster(ServerArtefact.CreateFromArtefact(m_artefact), ServerMonster.CreateFromDefinition(m_monster));
			yield return request.Wait();
			
			Status = request.Request.Status;
			IsSuccessful = request.Data;
		}
	}
	
	public class ArtefactDetachRequest : ServiceRequest
	{
		private Artefact 					m_artefact;
		private Definitions.MonsterDefinition	m_monster;
		
		public ArtefactDetachRequest(Artefact artefact, Definitions.MonsterDefinition monster)
		{
			Singleton<ArtefactsInventory>.Instance.ActiveRequest=true;
			m_artefact = artefact;
			m_monster = monster;
		}
		
		protected override IEnumerator ProcessRequest()
		{
			LoginMMServer loginRequest = MonsterMasterUser.Login();
			yield return loginRequest;
			if (loginRequest.Player == null)
			{
				Singleton<ArtefactsInventory>.Instance.ActiveRequest=false;
				yield break;
			}
			
			ArtefactsService artefactsService = OnlineServiceManager.Instance.GetService<ArtefactsService>();
			// Mirrors ArtefactAttachRequest, calling DetachArtefactMonster with the same
			// conversions and the same flag handling.
			AsyncMMOperation<bool> request = artefactsService.DetachArtefactMonster(ServerArtefact.CreateFromArtefact(m_artefact), ServerMonster.CreateFromDefinition(m_monster));
			yield return request.Wait();
			
			Status = request.Request.Status;
			IsSuccessful = request.Data;
		}
	}
}
