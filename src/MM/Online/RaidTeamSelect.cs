/*
 * Coroutine request that first makes sure a player is logged in, then sends the given monster list
 * to the battle service's raid team selection and records the resulting status and success.
 */
using System.Collections;
using System.Collections.Generic;
using MM.Online;
using MM.Online.Models;
using MelriLor;
using MelriLor.FenbeLio;
using MelriLor.Core;
using Definitions;
using UnityEngine;



namespace MM.Online
{
	/// <summary>
	/// Request to select the team used for a raid
	/// </summary>
	public class RaidTeamSelect : ServiceRequest
	{
		private List<ServerMonster> m_team = new List<ServerMonster>();

		//constructor
		public RaidTeamSelect( List<ServerMonster> raidTeam)
		{
			// The caller's list reference is stored as is, so later changes the caller makes to
			// that list are seen when the request runs.
			m_team = raidTeam;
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

			AsyncMMOperation<ServerResponse> request = bs.RaidTeamSelect( m_team );

			yield return request.Wait();

			Status = request.Request.Status;

			// Success needs both a successful operation and non-null response data; a failed login
			// exits before Status is set.
			if (request.IsSuccessful && request.Data != null)
			{
				IsSuccessful = true;
			}
		}
	}
}
