/*
 * Alliance operations as requests that share one shape: ProcessRequest waits on
 * MonsterMasterUser.Login, stops if no player is returned, makes a single AllianceService call and
 * waits for it. It then copies the call's Status and marks IsSuccessful when the call succeeded.
 * None of them retries, and none keeps reply data on the request object. The only local change
 * made here is KickMember telling the logged-in player's alliance about the kick after the server
 * accepts it, and the defence-team retrieval and confirmation also require a non-null reply body.
 */
using System.Collections;
using System.Collections.Generic;
using MM.Online.Models;
using Definitions;

namespace MM.Online.Requests
{
	/// <summary>
	/// Sends a JoinAlliance call for the given alliance id, and no local alliance state is touched
	/// on success.
	/// </summary>
	public class JoinApply: ServiceRequest
	{
		private long			m_allianceId;

		public JoinApply(long allianceId)
		{
			m_allianceId = allianceId;
		}
		
		protected override IEnumerator ProcessRequest()
		{
			LoginMMServer playerRequest = MonsterMasterUser.Login();
			yield return playerRequest;
			// If login produces no player, the request ends without setting Status or
			// IsSuccessful, and every request class in this file follows that rule.
			if (playerRequest.Player == null)
				yield break;
			
			AllianceService as_ = OnlineServiceManager.Instance.GetService<AllianceService>();
			AsyncMMOperation<ServerResponse> request = as_.JoinAlliance(m_allianceId);
			yield return request.Wait();
			
			Status = request.Request.Status;
			if (request.IsSuccessful)
			{
				IsSuccessful = true;
			}
		}
	}
	
	public class KickMember: ServiceRequest
	{
		private long	m_userId;
		
		public KickMember(long userId)
		{
			m_userId = userId;
		}
		
		protected override IEnumerator ProcessRequest()
		{
			LoginMMServer playerRequest = MonsterMasterUser.Login();
			yield return playerRequest;
			if (playerRequest.Player == null)
				yield break;
			
			AllianceService as_ = OnlineServiceManager.Instance.GetService<AllianceService>();
			AsyncMMOperation<ServerResponse> request = as_.KickMember(m_userId);
			yield return request.Wait();
			
			Status = request.Request.Status;
			if (request.IsSuccessful)
			{
				IsSuccessful = true;
				// OnKickUser runs only after the server confirms the kick, so a failed kick leaves
				// the local alliance object untouched.
				playerRequest.Player.Alliance.OnKickUser(m_userId);
			}
		}
	}
	
	/// <summary>
	/// Sends DemoteMember for the given user id; unlike KickMember, it makes no local change after
	/// success.
	/// </summary>
	public class DemoteMember: ServiceRequest
	{
		private long	m_userId;

		public DemoteMember(long userId)
		{
			m_userId = userId;
		}
		
		protected override IEnumerator ProcessRequest()
		{
			LoginMMServer playerRequest = MonsterMasterUser.Login();
			yield return playerRequest;
			if (playerRequest.Player == null)
				yield break;
			
			AllianceService as_ = OnlineServiceManager.Instance.GetService<AllianceService>();
			AsyncMMOperation<ServerResponse> request = as_.DemoteMember(m_userId);
			yield return request.Wait();
			
			Status = request.Request.Status;
			if (request.IsSuccessful)
			{
				IsSuccessful = true;
			}
		}
	}
	
	/// <summary>
	/// Same pattern as DemoteMember, using PromoteMember.
	/// </summary>
	public class PromoteMember: ServiceRequest
	{
		private long	m_userId;

		public PromoteMember(long userId)
		{
			m_userId = userId;
		}
		
		protected override IEnumerator ProcessRequest()
		{
			LoginMMServer playerRequest = MonsterMasterUser.Login();
			yield return playerRequest;
			if (playerRequest.Player == null)
				yield break;
			
			AllianceService as_ = OnlineServiceManager.Instance.GetService<AllianceService>();
			AsyncMMOperation<ServerResponse> request = as_.PromoteMember(m_userId);
			yield return request.Wait();
			
			Status = request.Request.Status;
			if (request.IsSuccessful)
			{
				IsSuccessful = true;
			}
		}
	}

	/// <summary>
	/// Requests the alliance defence teams; success requires a non-null reply body, and the body
	/// itself isn't kept here.
	/// </summary>
	public class RetrieveRaidDefenceTeams: ServiceRequest
	{
		public RetrieveRaidDefenceTeams()
		{
		}

		protected override IEnumerator ProcessRequest()
		{
			LoginMMServer playerRequest = MonsterMasterUser.Login();
			yield return playerRequest;
			if (playerRequest.Player == null)
				yield break;

			AllianceService as_ = OnlineServiceManager.Instance.GetService<AllianceService>();
			AsyncMMOperation<ServerResponse> request = as_.RequestDefenseTeams();
			yield return request.Wait();
			
			Status = request.Request.Status;
			if (request.IsSuccessful && request.Data!=null)
			{
				IsSuccessful = true;
			}
		}
	}

	public class ConfirmUserDefenseTeam:ServiceRequest
	{
		/// <summary>
		/// The request keeps its own list, filled once in the constructor, so adding or removing
		/// monsters in the caller's selection afterwards doesn't change what is sent.
		/// </summary>
		private List<ServerMonster>	m_selection = new List<ServerMonster>();

		public ConfirmUserDefenseTeam(List<MonsterDefinition> selection)
		{
			m_selection.AddRange(OnlineHelper.ToServerMonsterList(selection));
		}

		protected override IEnumerator ProcessRequest()
		{
			LoginMMServer playerRequest = MonsterMasterUser.Login();
			yield return playerRequest;
			if (playerRequest.Player == null)
				yield break;

			AllianceService as_ = OnlineServiceManager.Instance.GetService<AllianceService>();
			AsyncMMOperation<ServerResponse> request = as_.ConfirmUserDefenseTeam(m_selection);
			yield return request.Wait();
			
			Status = request.Request.Status;
			// As with RetrieveRaidDefenceTeams, a successful operation with a null body is not
			// counted as success.
			if (request.IsSuccessful && request.Data!=null)
			{
				IsSuccessful = true;
			}
		}
	}

	/// <summary>
	/// Fetches the XP costs; the response data isn't read here, so this request reports only
	/// success and Status.
	/// </summary>
	public class FetchAllianceXPCostsRequest : ServiceRequest
	{
		public FetchAllianceXPCostsRequest()
		{
		}

		protected override IEnumerator ProcessRequest()
		{
			LoginMMServer playerRequest = MonsterMasterUser.Login();
			yield return playerRequest;
			if (playerRequest.Player == null)
				yield break;

			AllianceService as_ = OnlineServiceManager.Instance.GetService<AllianceService>();
			AsyncMMOperation<ServerResponse> request = as_.FetchAllianceXPCosts();
			yield return request.Wait();
			
			Status = request.Request.Status;
			if (request.IsSuccessful)
			{
				IsSuccessful = true;
			}
		}
	}

	public class BuyAllianceXPRequest : ServiceRequest
	{
		private CurrencyType	m_currencyType;
		private int				m_expectedCost;

		/// <summary>
		/// The caller's expected cost is sent along with the currency type, and this class does no
		/// local check of it.
		/// </summary>
		public BuyAllianceXPRequest(CurrencyType currencyType, int expectedCost)
		{
			m_currencyType = currencyType;
			m_expectedCost = expectedCost;
		}

		protected override IEnumerator ProcessRequest()
		{
			LoginMMServer playerRequest = MonsterMasterUser.Login();
			yield return playerRequest;
			if (playerRequest.Player == null)
				yield break;

			AllianceService as_ = OnlineServiceManager.Instance.GetService<AllianceService>();
			AsyncMMOperation<ServerResponse> request = as_.BuyAllianceXP(m_currencyType, m_expectedCost);
			yield return request.Wait();
			
			Status = request.Request.Status;
			if (request.IsSuccessful)
			{
				IsSuccessful = true;
			}
		}
	}

	/// <summary>
	/// Leaderboard fetch; like the cost fetch, nothing from the reply is stored on this object.
	/// </summary>
	public class AllianceXPLeaderboardRequest : ServiceRequest
	{
		public AllianceXPLeaderboardRequest()
		{
		}

		protected override IEnumerator ProcessRequest()
		{
			LoginMMServer playerRequest = MonsterMasterUser.Login();
			yield return playerRequest;
			if (playerRequest.Player == null)
				yield break;

			AllianceService as_ = OnlineServiceManager.Instance.GetService<AllianceService>();
			AsyncMMOperation<ServerResponse> request = as_.AllianceXPLeaderboardRequest();
			yield return request.Wait();
			
			Status = request.Request.Status;
			if (request.IsSuccessful)
			{
				IsSuccessful = true;
			}
		}
	}

	public class SaveAllianceSettings : ServiceRequest
	{
		private string		m_announcement;
		private int			m_memberLevelCap;
		private bool		m_acceptMembers;

		/// <summary>
		/// The announcement, member level cap and accept flag are sent together in one
		/// ApplyAllianceSettings call.
		/// </summary>
		public SaveAllianceSettings(string announcement, int memberLevelCap, bool acceptMembers)
		{
			m_announcement = announcement;
			m_memberLevelCap = memberLevelCap;
			m_acceptMembers = acceptMembers;
		}

		protected override IEnumerator ProcessRequest()
		{
			LoginMMServer playerRequest = MonsterMasterUser.Login();
			yield return playerRequest;
			if (playerRequest.Player == null)
				yield break;

			AllianceService as_ = OnlineServiceManager.Instance.GetService<AllianceService>();
			AsyncMMOperation<ServerResponse> request = as_.ApplyAllianceSettings(m_announcement, m_memberLevelCap, m_acceptMembers);
			yield return request.Wait();
			
			Status = request.Request.Status;
			if(request.IsSuccessful)
			{
				IsSuccessful = true;
			}

		}
	}

	/// <summary>
	/// Sends the league value unchanged to SetAllianceLeague, with no range check made here.
	/// </summary>
	public class SetAllianceLeague : ServiceRequest
	{
		private int 		m_league;

		public SetAllianceLeague(int league)
		{
			m_league = league;
		}

		protected override IEnumerator ProcessRequest()
		{
			LoginMMServer playerRequest = MonsterMasterUser.Login();
			yield return playerRequest;
			if (playerRequest.Player == null)
				yield break;

			AllianceService as_ = OnlineServiceManager.Instance.GetService<AllianceService>();
			AsyncMMOperation<ServerResponse> request = as_.SetAllianceLeague(m_league);
			yield return request.Wait();
			
			Status = request.Request.Status;
			if(request.IsSuccessful)
			{
				IsSuccessful = true;
			}
		}
	}
}
