using System;
using System.Collections.Generic;

namespace MM.Online
{
	using MelriLor.Core;
	using MelriLor.FenbeLio;
	
	using UnityEngine;

	/// <summary>
	/// Training requests use the current player from the player service, so Start must run first.
	/// </summary>
	public class TrainingService : MMService
	{
		// Service to grab specific user.
		private PlayerService m_userService;
		
		/// <summary>
		/// Constructor
		/// </summary>
		public TrainingService() : base()
		{}
		
		/// <summary>
		/// Method to start the train monster service.
		/// </summary>
		/// <param name="requestManager">The request MANAYGER for connection.</param>
		/// <param name="serviceManager">The sevice MANAYGER.</param>
		public override void Start (MMRequestManager requestManager, OnlineServiceManager serviceManager)
		{
			base.Start (requestManager, serviceManager);
			// Get the user service.
			m_userService = OnlineServiceManager.Instance.GetService<PlayerService>();
		}
		#region Training
		/// <summary>
		/// Method to init the train monster request.
		/// </summary>
		/// <returns>The async operation for this request.</returns>
		/// <param name="monster">The monster to be trained</param>
		public AsyncMMOperation<ServerMonster> TrainMonster(ServerMonster monster)
		{
			Request request 					= new Request ("/mm/monster/train", m_userService.CurrentUser, Request.Type.GET);
			request.RequestData ["monster"]		= monster.Id;
			
			AsyncMMOperation<ServerMonster> op = new AsyncMMOperation<ServerMonster> (request);
			request.SetCompleteCallback ((Request r) => {
				// The outer request is passed rather than r; both refer to the same request here.
				OnTrainMonsterComplete(request, op);
			});
			m_requestManager.SendRequest (request);
			
			return op;
		}

		/// <summary>
		/// Finishes the training procedure.
		/// </summary>
		/// <returns>The trained monster.</returns>
		/// <param name="monster">The monster to finish training.</param>
		public AsyncMMOperation<ServerMonster> FinishTrainingMonster(ServerMonster monster)
		{
			Request request 					= new Request ("/mm/monster/finish_training", m_userService.CurrentUser, Request.Type.GET);
			request.RequestData ["monster"]		= monster.Id;
			
			AsyncMMOperation<ServerMonster> op = new AsyncMMOperation<ServerMonster> (request);
			request.SetCompleteCallback ((Request r) => {
				OnFinishTrainingMonsterComplete(request, op);
			});
			m_requestManager.SendRequest (request);
			
			return op;
		}

		/// <summary>
		/// Method to init the training speed up monster request.
		/// </summary>
		/// <returns>The async operation for this request.</returns>
		public AsyncMMOperation<ServerMonster> PurchaseTrainingMonster(ServerMonster monster)
		{
			Request request 					= new Request ("/mm/monster/training/purchase", m_userService.CurrentUser, Request.Type.GET);
			request.RequestData ["monster"]		= monster.Id;
			
			AsyncMMOperation<ServerMonster> op = new AsyncMMOperation<ServerMonster> (request);
			request.SetCompleteCallback ((Request r) => {
				// A paid speed up answers like finishing, so it shares that handler and reads only
				// "trained".
				OnFinishTrainingMonsterComplete(request, op);
			});
			m_requestManager.SendRequest (request);
			
			return op;
		}
		
		/// <summary>
		/// Method to handle responce to train monster request.
		/// </summary>
		/// <param name="request">The actual train monster request.</param>
		/// <param name="op">The actual async operation for this request.</param>
		private void OnTrainMonsterComplete(Request request, AsyncMMOperation<ServerMonster> op)
		{
			ServerMonster monster = null;
			if (request.IsSuccessful)
			{
				IDictionary<string, object> results;
				// "training" is checked before "trained"; if both are present only the training
				// data is used.
				if (MelriLor.FenbeLio.Helpers.TryGetTypedValue(request.ResponseData, "training", out results))
				{
					monster = ServerMonster.CreateFromDataTree(results);
				}
				else if (MelriLor.FenbeLio.Helpers.TryGetTypedValue(request.ResponseData, "trained", out results))
				{
					monster = ServerMonster.CreateFromDataTree(results);
				}
				// Handle problems with resources. If needed.
				MelriLor.Core.MessageDispatcher.Instance.OnMessageReceived (request);	
			}
			// The operation completes with null on failure or when neither key is present, and the
			// dispatcher is only told on success.
			op.Complete (monster);
		}

		private void OnFinishTrainingMonsterComplete(Request request, AsyncMMOperation<ServerMonster> op)
		{
			ServerMonster monster = null;
			if (request.IsSuccessful)
			{
				IDictionary<string, object> results;

				if (MelriLor.FenbeLio.Helpers.TryGetTypedValue(request.ResponseData, "trained", out results))
				{
					monster = ServerMonster.CreateFromDataTree(results);
				}
				// Handle problems with resources. If needed.
				MelriLor.Core.MessageDispatcher.Instance.OnMessageReceived (request);
			}
			op.Complete (monster);
		}
		#endregion
	}
}
