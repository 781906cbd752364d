/*
 * Wraps alliance raid server calls as coroutine-driven ServiceRequest objects, built through the
 * static Raid factory or constructed directly. Each request logs in first and stops if no player
 * results. It then waits on a BattleService operation and, on success with non-null data, exposes
 * the payload through read-only properties. Battle submission goes through an auto-retry handler.
 * Both battle submission and the claimed attack report map each server experience record onto the
 * locally held monster with the same identifier. Finding a battle, finding opponents, attacking an
 * opponent, starting an attack and fetching the defense report each issue a single call.
 */
using System;
using System.Collections.Generic;

using Definitions;


using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;

using MM.Online.Models;
using MelriLor.Core;

namespace MM.Online
{
	public static class Raid
	{
		public static RaidTeamSelect CommitTeamSelection(List<ServerMonster> raidTeam)
		{
			return new RaidTeamSelect(raidTeam);
		}

		public static RaidTeamWithdraw LeaveRaid()
		{
			return new RaidTeamWithdraw();
		}

		public static AttackOpponent AttackOpponentStartBattle(long opponentId)
		{
			return new AttackOpponent(opponentId);
		}

		public static SubmitRaidBattle SubmitRaidBattle(List<ServerMonster> monsters, List<ServerMonster> defenderMonsters, bool outOfTime)
		{
			return new SubmitRaidBattle(monsters, defenderMonsters, outOfTime);
		}

		public static ClaimAttackReportRequest ClaimAttackReport()
		{
			return new ClaimAttackReportRequest();
		}

		public static RaidFetchLatestDefenseReport FetchLatestDefenseReport()
		{
			return new RaidFetchLatestDefenseReport();
		}

		public static RaidBuyDefenseShield BuyRaidShield()
		{
			return new RaidBuyDefenseShield();
		}
	}

	public class SubmitRaidBattle : ServiceRequest
	{
		private List<ServerMonster> m_playerMonsters;

		private List<ServerMonster> m_defenderMonsters;

		private bool m_outOfTime;

		public ServerRaidBattleResult Result
		{
			get;
			private set;
		}

		/// <summary>
		/// Holds one entry per server experience record, built after a successful submit. It is
		/// empty until then and is not null, because the constructor creates it.
		/// </summary>
		public List<BattleResults.MonsterExperience> MonstersExperience
		{
			get;
			private set;
		}

		public SubmitRaidBattle(List<ServerMonster> monsters, List<ServerMonster> defenderMonsters, bool outOfTime) : base()
		{
			m_playerMonsters = monsters;
			m_defenderMonsters = defenderMonsters;

			MonstersExperience = new List<BattleResults.MonsterExperience>();

			m_outOfTime = outOfTime;
		}

		protected override System.Collections.IEnumerator ProcessRequest()
		{
			var loginRequest = MonsterMasterUser.Login(null, null);
			yield return loginRequest;

			if (loginRequest.Player == null)
			{
				yield break;
			}

			BattleService battleService = OnlineServiceManager.Instance.GetService<BattleService>();

			// The lambda is handed to the retry handler so each attempt issues a fresh
			// SubmitRaidBattle call. It captures the stored player monsters, defender monsters and
			// out-of-time flag.
			AutoRetryRequestHandler<ServerRaidBattleResult> autoRetry = AutoRetryRequest.Create(() =>
            {
                return battleService.SubmitRaidBattle(m_playerMonsters, m_defenderMonsters, m_outOfTime);
            });

			yield return autoRetry.Execute(true, true, "QUIT", true);

			// The handler's Request is read only after Execute has been yielded through.
			AsyncMMOperation<ServerRaidBattleResult> request = autoRetry.Request;

			Status = request.Request.Status;
			if (request.IsSuccessful)
			{
				// A successful call with null data is still treated as a failure: IsSuccessful is
				// not set and Result stays null.
				if (request.Data != null)
				{
					Result = request.Data;

					for (int i = 0; i < Result.MonstersExperienceGained.Count; i++)
					{
						ServerRaidBattleResult.MonsterExperience experience = Result.MonstersExperienceGained[i];

						// Find returns null when the player's monster list has no entry whose
						// Identifier matches the server monster Id, so Monster can be null in the
						// new entry. Entries keep the server order; for example, two experience
						// records yield two entries in the same order.
						MonstersExperience.Add(new BattleResults.MonsterExperience()
						{
							Monster = Singleton<PlayerState>.Instance.Monsters.Find(m => m.Identifier == experience.Monster.Id),
							ExperienceGained = experience.ExperienceGained,
							LevelsGained = experience.LevelsGained
						});
					}

					IsSuccessful = true;
				}
			}
		}
	}

	public class ClaimAttackReportRequest : ServiceRequest
	{
		/// <summary>
		/// Assigned only when the claim succeeds and returns data.
		/// </summary>
		public AllianceRaidAttackReport Report
		{
			get;
			private set;
		}

		public List<BattleResults.MonsterExperience> MonstersExperience
		{
			get;
			private set;
		}

		public ClaimAttackReportRequest() : base() 
		{
			MonstersExperience = new List<BattleResults.MonsterExperience>();
		}

		protected override System.Collections.IEnumerator ProcessRequest()
		{
			var loginRequest = MonsterMasterUser.Login(null, null);
			yield return loginRequest;

			if (loginRequest.Player == null)
			{
				yield break;
			}

			BattleService bs = OnlineServiceManager.Instance.GetService<BattleService>();
			AsyncMMOperation<AllianceRaidAttackReport> request = bs.ClaimRaidAttackReport();
			yield return request.Wait();

			Status = request.Request.Status;
			if (request.IsSuccessful)
			{
				if (request.Data != null)
				{
					Report = request.Data;

					// This uses the same mapping as the battle submit: each report record becomes
					// one local experience entry, with Monster looked up by identifier and
					// possibly null.
					for (int i = 0; i < Report.MonstersExperienceGained.Count; i++)
					{
						ServerRaidBattleResult.MonsterExperience experience = Report.MonstersExperienceGained[i];

						MonstersExperience.Add(new BattleResults.MonsterExperience()
						{
							Monster = Singleton<PlayerState>.Instance.Monsters.Find(m => m.Identifier == experience.Monster.Id),
							ExperienceGained = experience.ExperienceGained,
							LevelsGained = experience.LevelsGained
						});
					}

					IsSuccessful = true;
				}
			}
		}
	}

	public class RaidFetchLatestDefenseReport : ServiceRequest
	{
		/// <summary>
		/// Stays null unless the fetch succeeds with data.
		/// </summary>
		public AllianceRaidDefenseReport Report
		{
			get;
			private set;
		}

		public RaidFetchLatestDefenseReport() : base() 
		{
		}

		protected override System.Collections.IEnumerator ProcessRequest()
		{
			var loginRequest = MonsterMasterUser.Login(null, null);
			yield return loginRequest;

			if (loginRequest.Player == null)
			{
				yield break;
			}

			BattleService bs = OnlineServiceManager.Instance.GetService<BattleService>();
			AsyncMMOperation<AllianceRaidDefenseReport> request = bs.RaidGetLatestDefenseReport();
			yield return request.Wait();

			Status = request.Request.Status;
			if (request.IsSuccessful)
			{
				if (request.Data != null)
				{
					Report = request.Data;
					IsSuccessful = true;
				}
			}
		}
	}

	public class FindAllianceBattle : ServiceRequest
	{
		private FactionType m_factionType;

		public ServerAlliance DefenderAlliance
		{
			get;
			private set;
		}

		public RaidBattlePhase BattlePhase
		{
			get;
			private set;
		}

		/// <summary>
		/// Copied verbatim from the find result, and only when a defender alliance is present.
		/// </summary>
		public long RawArc
		{
			get;
			private set;
		}

		public FindAllianceBattle(FactionType factionType) : base() 
		{
			m_factionType = factionType;
		}

		protected override System.Collections.IEnumerator ProcessRequest()
		{
			var loginRequest = MonsterMasterUser.Login(null, null);
			yield return loginRequest;

			if (loginRequest.Player == null)
			{
				yield break;
			}

			BattleService bs = OnlineServiceManager.Instance.GetService<BattleService>();
			AsyncMMOperation<BattleFindResult> request = bs.FindAllianceBattle(m_factionType);
			yield return request.Wait();

			Status = request.Request.Status;
			if (request.IsSuccessful)
			{
				if (request.Data != null)
				{
					// BattlePhase is recorded whenever data came back, even when no defender
					// alliance was found. A caller can therefore read the phase while IsSuccessful
					// remains unset.
					BattlePhase = request.Data.Phase;

					if (request.Data.DefenderAlliance != null)
					{
						IsSuccessful = true;
						DefenderAlliance = request.Data.DefenderAlliance;
						RawArc = request.Data.RawArc;
					}
				}
			}
		}
	}

	public class RaidFindOpponent : ServiceRequest
	{
		/// <summary>
		/// Starts as an empty list so callers can iterate it after a failed request. On success the
		/// whole list is replaced by the server's list.
		/// </summary>
		public List<RaidOpponent> Opponents = new List<RaidOpponent>();

		public RaidFindOpponent() : base() 
		{
		}

		protected override System.Collections.IEnumerator ProcessRequest()
		{
			var loginRequest = MonsterMasterUser.Login(null, null);
			yield return loginRequest;

			if (loginRequest.Player == null)
			{
				yield break;
			}

			BattleService bs = OnlineServiceManager.Instance.GetService<BattleService>();
			AsyncMMOperation<RaidOpponentsResult> request = bs.RaidOpponentFind();
			yield return request.Wait();

			Status = request.Request.Status;
			if (request.IsSuccessful)
			{
				if (request.Data != null)
				{
					Opponents = request.Data.Opponents;

					IsSuccessful = true;
				}
			}
		}
	}

	public class AttackOpponent : ServiceRequest
	{
		private long m_opponentId;

		public DateTime BattleEndTime
		{
			get;
			private set;
		}

		public AttackOpponent(long opponentId) : base() 
		{
			m_opponentId = opponentId;
		}

		protected override System.Collections.IEnumerator ProcessRequest()
		{
			var loginRequest = MonsterMasterUser.Login(null, null);
			yield return loginRequest;

			if (loginRequest.Player == null)
			{
				yield break;
			}

			BattleService bs = OnlineServiceManager.Instance.GetService<BattleService>();
			AsyncMMOperation<RaidAttackOpponent> request = bs.RaidOpponentAttack(m_opponentId);
			yield return request.Wait();

			Status = request.Request.Status;
			if (request.IsSuccessful)
			{
				if (request.Data != null)
				{
					IsSuccessful = true;
					// BattleEndTime keeps its default DateTime value unless the attack succeeds
					// with data.
					BattleEndTime = request.Data.BattleEndTime.EpochTimeToUTCTime();
				}
			}
		}
	}

	public class RaidAttackStart : ServiceRequest
	{
		private long m_defenderId;

		public AllianceRaidAttackReport Report
		{
			get;
			private set;
		}

		/// <summary>
		/// True whenever Report is null. That includes a failed request or a failed login, not only
		/// a response without defenders.
		/// </summary>
		public bool NoDefenders
		{
			get
			{
				return Report == null;
			}
		}

		public RaidAttackStart(long defenderId) : base() 
		{
			m_defenderId = defenderId;
		}

		protected override System.Collections.IEnumerator ProcessRequest()
		{
			var loginRequest = MonsterMasterUser.Login(null, null);
			yield return loginRequest;

			if (loginRequest.Player == null)
			{
				yield break;
			}

			BattleService bs = OnlineServiceManager.Instance.GetService<BattleService>();
			AsyncMMOperation<RaidAttackAlliance> request = bs.RaidAttackStart(m_defenderId);
			yield return request.Wait();

			if (request.IsSuccessful)
			{
				if (request.Data != null)
				{
					IsSuccessful = true;
					Report = request.Data.Report;
				}
			}
		}
	}
}
