/*
 * Starts, finishes and buys out monster training on the server. The static Training class
 * constructs a request for a MonsterDefinition. Each request's coroutine logs in and stops if no
 * player is returned. It then converts the definition to a ServerMonster, calls the
 * TrainingService and waits. When the server returns a monster, that ServerMonster is synced with
 * the same MonsterDefinition instance the caller passed, which is then exposed as TrainingMonster
 * or TrainedMonster. Status and IsSuccessful are copied from the operation, and the null check on
 * the returned data is separate from that flag, so data can be synced even when the operation is
 * not marked successful.
 */
using System.Collections;
using MM.Online;
using MM.Online.Models;
using MelriLor;
using MelriLor.FenbeLio;
using Definitions;

namespace MM.Online
{
	public static class Training
	{
		public static TrainMonsterRequest TrainMonster(MonsterDefinition definition)
		{
			return new TrainMonsterRequest(definition);
		}
		
		public static FinishTrainingMonster FinishTrainingMonster(MonsterDefinition definition)
		{
			return new FinishTrainingMonster(definition);
		}

		public static PurchaseTrainingMonster PurchaseTrainingMonster(MonsterDefinition definition)
		{
			return new PurchaseTrainingMonster(definition);
		}
	}
	
	/// <summary>
	/// Begin the training of a monster.
	/// </summary>
	public class TrainMonsterRequest : ServiceRequest
	{
		private readonly MonsterDefinition  m_trainMonster;
		/// <summary>
		/// At most one of these two is set per run, chosen by the TrainingTimeEpoch the server
		/// returns; both point at the caller's definition, not a copy.
		/// </summary>
		private MonsterDefinition       		m_trainingMonster;
		private	MonsterDefinition        		m_trainedMonster;
		
		/// <summary>
		/// Create a new train monster request.
		/// </summary>
		public TrainMonsterRequest(MonsterDefinition monsterDefinition)
		{
			m_trainMonster = monsterDefinition;
		}

		public MonsterDefinition TrainingMonster => m_trainingMonster;
		public MonsterDefinition TrainedMonster => m_trainedMonster;


		protected override IEnumerator ProcessRequest()
		{
			LoginMMServer playerRequest = MonsterMasterUser.Login();

			yield return playerRequest;
			
			if(playerRequest.Player == null)
			{
				yield break;
			}

			var trainingService = OnlineServiceManager.Instance.GetService<TrainingService>();
			var serverMonster = ServerMonster.CreateFromDefinition( m_trainMonster );
			AsyncMMOperation<ServerMonster> trainRequest = trainingService.TrainMonster(serverMonster);
			
			// Unlike the finish and purchase requests, this one covers the screen with the blocker
			// during the server wait.
			SceneSingleton<RequestBlockerScreen>.Instance.Show();
			yield return trainRequest.Wait();
			SceneSingleton<RequestBlockerScreen>.Instance.Hide();

			Status = trainRequest.Request.Status;

			if (trainRequest.Data != null)
			{
				// A TrainingTimeEpoch of -1 routes the definition to TrainedMonster; any other
				// value routes it to TrainingMonster.
				if( trainRequest.Data.TrainingTimeEpoch == -1 )
				{
					m_trainedMonster	= m_trainMonster;
					trainRequest.Data.Sync(m_trainedMonster);
				}
				else
				{
					m_trainingMonster	= m_trainMonster;
					trainRequest.Data.Sync(m_trainingMonster);
				}
			}
			
			Status = trainRequest.Request.Status;
			IsSuccessful = trainRequest.IsSuccessful;
		}
	}

	/// <summary>
	/// Finish training the monster.
	/// </summary>
	public class FinishTrainingMonster : ServiceRequest
	{
		private MonsterDefinition        m_trainingMonster;
		private MonsterDefinition        m_trainedMonster;

		public MonsterDefinition TrainedMonster => m_trainedMonster;

		public FinishTrainingMonster(MonsterDefinition monsterDefinition)
		{
			m_trainingMonster = monsterDefinition;
		}


		protected override IEnumerator ProcessRequest()
		{
			LoginMMServer playerRequest = MonsterMasterUser.Login();

			yield return playerRequest;
			
			if(playerRequest.Player == null)
			{
				yield break;
			}

			var trainingService = OnlineServiceManager.Instance.GetService<TrainingService>();
			var serverMonster = ServerMonster.CreateFromDefinition( m_trainingMonster );
			AsyncMMOperation<ServerMonster> trainRequest = trainingService.FinishTrainingMonster(serverMonster);
			yield return trainRequest.Wait();

			Status = trainRequest.Request.Status;

			if (trainRequest.Data != null)
			{
				// TrainedMonster is the caller's own definition, set only when the server returns
				// a monster; otherwise it stays null.
				m_trainedMonster = m_trainingMonster;
				trainRequest.Data.Sync(m_trainingMonster);
			}
			
			Status = trainRequest.Request.Status;
			IsSuccessful = trainRequest.IsSuccessful;
		}
	}
	
	/// <summary>
	/// Purchase the completion of the monster's training.
	/// </summary>
	public class PurchaseTrainingMonster : ServiceRequest
	{
		private MonsterDefinition m_trainingMonster;
		private MonsterDefinition m_trainedMonster;

		public MonsterDefinition TrainedMonster => m_trainedMonster;

		public PurchaseTrainingMonster(MonsterDefinition monsterDefinition)
		{
			m_trainingMonster = monsterDefinition;
		}


		protected override IEnumerator ProcessRequest()
		{
			LoginMMServer playerRequest = MonsterMasterUser.Login();

			yield return playerRequest;
			
			if(playerRequest.Player == null)
			{
				yield break;
			}

			var trainingService = OnlineServiceManager.Instance.GetService<TrainingService>();
			var serverMonster = ServerMonster.CreateFromDefinition( m_trainingMonster );
			AsyncMMOperation<ServerMonster> trainRequest = trainingService.PurchaseTrainingMonster(serverMonster);
			yield return trainRequest.Wait();

			Status = trainRequest.Request.Status;

			if (trainRequest.Data != null)
			{
				// Same flow as finishing training, but through the purchase endpoint;
				// TrainedMonster stays null when no monster comes back.
				m_trainedMonster = m_trainingMonster;
				trainRequest.Data.Sync(m_trainingMonster);
			}
			
			Status = trainRequest.Request.Status;
			IsSuccessful = trainRequest.IsSuccessful;
		}
	}
}
