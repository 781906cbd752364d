/*
 * Builds and runs the battle-related server requests: entering a battle, submitting each wave and
 * the battle end, reviving to retry, and the end-of-battle capture roll. The Battle class only
 * wraps constructors, while each request class stores its inputs and does its work in
 * ProcessRequest, which first waits on MonsterMasterUser.Login and stops early if that yields no
 * player. Each then gets BattleService from OnlineServiceManager and waits on one service call,
 * some of them wrapped in AutoRetryRequest. Where the reply carries data, it is turned into local
 * definitions or into entries looked up in PlayerState, and IsSuccessful is set only when the
 * reply is usable.
 */
using UnityEngine;
using System.Collections;
using MelriLor.Core;
using MM.Online;
using MM.Online.Models;
using Definitions;

namespace MM.Online
{
	/// <summary>
	/// Static factories that pass their arguments straight into the matching request constructors;
	/// the instance constructor does nothing.
	/// </summary>
	public class Battle
	{
		public Battle(){}
		
		public static ReviveAndRetryRequest BattleRevive(int maxHealth)
		{
			return new ReviveAndRetryRequest(maxHealth);
		}
		
		public static EnterBattleRequest BattleEnter(System.Collections.Generic.List<ServerMonster> monsters, int mapNode, HelperType helperType)
		{
			return new EnterBattleRequest(monsters, mapNode, helperType);
		}
		
		public static BattleWaveSubmission BattleWaveComplete(System.Collections.Generic.List<ServerMonster> monsters, bool victory, bool isBoss)
		{
			return new BattleWaveSubmission(monsters, victory, isBoss);
		}
		
		public static BattleEndSubmission BattleEnd(System.Collections.Generic.List<ServerMonster> monsters, long eventMessageId = 0)
		{
			return new BattleEndSubmission(monsters, eventMessageId);
		}
	}
	
	/// <summary>
	/// Sends the outcome of one wave and converts the server's updated monsters into
	/// MonsterDefinitions for the caller.
	/// </summary>
	public class BattleWaveSubmission : ServiceRequest
	{
		private System.Collections.Generic.List<ServerMonster>	m_monsters;
		private bool											m_victory;
		private bool											m_isBoss;

		public BattleWaveSubmission(System.Collections.Generic.List<ServerMonster> monsters, bool victory, bool isBoss)
		{
			m_monsters = monsters;
			m_victory = victory;
			m_isBoss = isBoss;
		}
		
		/// <summary>
		/// Stays null unless the request succeeds with data; on success it holds one definition per
		/// server monster, in the order the server sent them.
		/// </summary>
		public System.Collections.Generic.List<MonsterDefinition> UpdatedWaveMonsters { get; private set; }
		
		protected override IEnumerator ProcessRequest()
		{
			LoginMMServer loginRequest = MonsterMasterUser.Login();
			yield return loginRequest;
			if (loginRequest.Player == null)
				yield break;

			// Bosses are more important, therefore we'll retry if network connectivity is iffy
			System.Func<AsyncMMOperation<WaveCompleteResult>> callFn = () => { return OnlineServiceManager.Instance.GetService<BattleService>().WaveCompleteRequest(m_monsters, m_victory, m_isBoss); };
			AsyncMMOperation<WaveCompleteResult> request;
			// Boss waves go through AutoRetryRequest with a quit option, while other waves get a
			// single attempt with no retry.
			if (m_isBoss)
			{
				var autoRetry = AutoRetryRequest.Create(callFn);
				yield return autoRetry.Execute(allowQuit:true, allowBusy:true, buttonLine:"QUIT");
				request = autoRetry.Request;
			}
			else
			{
				request = callFn();
				yield return request.Wait();
			}

			// Status is copied before the success check, so callers can inspect it even when the
			// wave submission failed.
			Status = request.Request.Status;
			if (request.IsSuccessful && request.Data != null)
			{
				UpdatedWaveMonsters = new System.Collections.Generic.List<MonsterDefinition>();
				foreach (ServerMonster monster in request.Data.UpdatedMonsters)
				{
					UpdatedWaveMonsters.Add(MonsterFactory.CreateMonsterDefinition(monster));
				}
				
				IsSuccessful = true;
			}
		}
	}
	
	/// <summary>
	/// Starts a battle on the server for the given team, map node and helper, always through
	/// AutoRetryRequest; nothing from the reply is kept beyond Status and success.
	/// </summary>
	public class EnterBattleRequest : ServiceRequest
	{
		private System.Collections.Generic.List<ServerMonster>	m_monsters;
		private int													m_mapNode;
		private HelperType											m_helperType;
		
		public EnterBattleRequest(System.Collections.Generic.List<ServerMonster> monsters, int mapNode, HelperType helperMonsterType)
		{
			m_monsters = monsters;
			m_mapNode = mapNode;
			m_helperType = helperMonsterType;
		}
		
		protected override IEnumerator ProcessRequest()
		{
			LoginMMServer loginRequest = MonsterMasterUser.Login();
			yield return loginRequest;
			if (loginRequest.Player == null)
				yield break;
			
			BattleService bs = OnlineServiceManager.Instance.GetService<BattleService>();
			var autoRetry = AutoRetryRequest.Create(() => { return bs.StartBattleRequest(m_monsters, m_mapNode, m_helperType); } );
			yield return autoRetry.Execute(allowQuit:true, allowBusy:true, buttonLine:"QUIT", silent:false);
			AsyncMMOperation<StartBattle> request = autoRetry.Request;
			
			Status = request.Request.Status;
			if(request.IsSuccessful)
			{
				IsSuccessful = true;
			}
		}
	}
	
	/// <summary>
	/// Submits the player's team at battle end and turns the reply into experience, stars, an
	/// optional capture and the reward list.
	/// </summary>
	public class BattleEndSubmission : ServiceRequest
	{
		private System.Collections.Generic.List<ServerMonster>	m_playerMonsters;
		private long											m_eventMessageId;
		
		private MM.Online.Models.ServerBattleResult				m_result;
		
		public long												MasterExperience	{ get; private set; }
		public long												Stars				{ get; private set; }
		/// <summary>
		/// Created in the constructor, so it is an empty list rather than null when the submission
		/// fails, whereas Rewards stays null until success.
		/// </summary>
		public System.Collections.Generic.List<BattleResults.MonsterExperience>	MonstersExperience	{ get; private set; }
		public MonsterDefinition								CaptureMonster 		{ get; private set; }
		public ArtefactDefinition								CaptureArtefact 	{ get; private set; }
		public System.Collections.Generic.List<RewardDefinition>				Rewards				{ get; private set; }

		public BattleEndSubmission(System.Collections.Generic.List<ServerMonster> monsters, long eventMessageId = 0)
		{
			m_playerMonsters = monsters;
			m_eventMessageId = eventMessageId;
			MonstersExperience = new System.Collections.Generic.List<BattleResults.MonsterExperience>();
		}
		
		protected override IEnumerator ProcessRequest()
		{		
			LoginMMServer loginRequest = MonsterMasterUser.Login();
			yield return loginRequest;
			if (loginRequest.Player == null)
				yield break;
				
			BattleService bs = OnlineServiceManager.Instance.GetService<BattleService>();
			var autoRetry = AutoRetryRequest.Create(() => { return bs.SubmitBattleResult(m_playerMonsters, m_eventMessageId); });
			yield return autoRetry.Execute(allowQuit:true, allowBusy:true, buttonLine:"QUIT");
			AsyncMMOperation<MM.Online.Models.ServerBattleResult> request = autoRetry.Request;
			
			Status = request.Request.Status;
			if(request.IsSuccessful && request.Data != null)
			{
				m_result = request.Data;

				// Calculate all BattleResult details
				MasterExperience = request.Data.MasterExperienceGained;
				Stars = request.Data.Stars;
				// Each server experience entry is matched to the player's local monster where
				// Identifier equals the server monster Id; if none matches, List.Find yields null
				// for Monster, while the experience and levels gained are still recorded.
				for (int i=0;i<m_result.MonstersExperienceGained.Count;++i)
				{
					MM.Online.Models.ServerBattleResult.MonsterExperience experience = m_result.MonstersExperienceGained[i];
					MonstersExperience.Add(new BattleResults.MonsterExperience
					{
						Monster = PlayerState.Instance.Monsters.Find(m => m.Identifier == experience.Monster.Id),
						ExperienceGained = experience.ExperienceGained,
						LevelsGained = experience.LevelsGained
					});
				}
				
				MonstersDatabase database = MonstersDatabase.Instance;
				// A capture monster takes precedence: when the reply carries both, only
				// CaptureMonster is set and CaptureArtefact stays null.
				if (request.Data.CaptureMonster != null)
				{
					MM.Online.Models.ServerCaptureMonster monsterData = request.Data.CaptureMonster;
					// Tier and level are cast to int for the factory, and the third argument is
					// fixed at 0.
					CaptureMonster = MonsterFactory.CreateMonsterDefinition(monsterData.MonsterType, (int)monsterData.Tier, 0, (int)monsterData.Level);
				}
				else if (request.Data.CaptureArtefact != null)
				{
					MM.Online.Models.ServerCaptureArtefact artefactData = request.Data.CaptureArtefact;
					CaptureArtefact = database.GetArtefact(artefactData.ArtefactIdentifier);
				}
				
				// Capacity matches the server's reward count, but identifiers the database doesn't
				// know are dropped, so with three server rewards and one unknown identifier the
				// list ends up with two.
				Rewards = new System.Collections.Generic.List<RewardDefinition>(request.Data.Rewards.Count);
				for (int i=0; i<request.Data.Rewards.Count; ++i)
				{
					RewardDefinition r = database.GetReward(request.Data.Rewards[i].RewardIdentifier);
					if (r != null)
					{
						Rewards.Add(r);
					}
				}
				
				IsSuccessful = true;
			}
		}		
	}
	
	/// <summary>
	/// Asks the server to revive for a retry with the given max health in a single attempt without
	/// AutoRetryRequest; success follows the operation's IsSuccessful, and the returned bool isn't
	/// read.
	/// </summary>
	public class ReviveAndRetryRequest : ServiceRequest
	{
		private int m_maxHealth;
		
		public ReviveAndRetryRequest(int maxHealth)
		{
			m_maxHealth = maxHealth;
		}
		
		protected override IEnumerator ProcessRequest()
		{
			LoginMMServer loginRequest = MonsterMasterUser.Login();
			yield return loginRequest;
			if (loginRequest.Player == null)
			{
				yield break;
			}
			
			BattleService bs = OnlineServiceManager.Instance.GetService<BattleService>();
			AsyncMMOperation<bool> request = bs.ReviveRetryBattle(m_maxHealth);
			yield return request.Wait();
			
			Status = request.Request.Status;
			if(request.IsSuccessful)
			{
				IsSuccessful = true;
			}
		}
	}
	
	/// <summary>
	/// Runs the end-of-battle capture roll, passing m_highChance to EndBattleGacha, and resolves
	/// the result against the player's local collections.
	/// </summary>
	public class CaptureMonsterOrArtefactRequest : ServiceRequest
	{
		private bool m_highChance;
		
		public long Shards { get; set; }
		
		public MonsterDefinition CapturedMonster { get; private set; }

		public Artefact CapturedArtefact { get; private set; }
		
		
		public CaptureMonsterOrArtefactRequest(bool high)
		{
			m_highChance = high;
		}
		
		protected override IEnumerator ProcessRequest()
		{
			LoginMMServer loginRequest = MonsterMasterUser.Login();
			yield return loginRequest;
			if (loginRequest.Player == null)
				yield break;

			AsyncMMOperation<CaptureResult> request = OnlineServiceManager.Instance.GetService<BattleService>().EndBattleGacha(m_highChance, null);
			yield return request.Wait();
			
			if (request.IsSuccessful && request.Data != null)
			{
				// Monster and artefact results are exclusive here, with the monster checked first,
				// and Shards is only updated for a monster result.
				if (request.Data.Monster != null)
				{
					Shards = request.Data.Shards;
					// The captured item is taken from PlayerState by identifier rather than built
					// from the reply, so it is null if the local collection doesn't hold it; the
					// same reference is also stored on BattleResults.Instance.
					CapturedMonster = PlayerState.Instance.Monsters.Find(m => m.Identifier==request.Data.Monster.Id);
					BattleResults.Instance.CapturedMonster = CapturedMonster;
				}
				else if (request.Data.Artefact != null)
				{
					CapturedArtefact = PlayerState.Instance.Artefacts.Find(a => a.Identifier==request.Data.Artefact.Identifier);
					BattleResults.Instance.CapturedArtefact = CapturedArtefact;
				}
				// IsSuccessful is set once data is present, even when neither a monster nor an
				// artefact was returned.
				IsSuccessful = true;
			}
		}
	}
}
