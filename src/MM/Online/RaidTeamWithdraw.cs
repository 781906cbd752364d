using System.Collections;
using System.Collections.Generic;
using MM.Online;
using MM.Online.Models;
using MelriLor;
using MelriLor.Core;
using MelriLor.FenbeLio;
using Definitions;
using UnityEngine;



namespace MM.Online
{
	/// <summary>
	/// Request to withdraw the raid team and collect its results
	/// </summary>
	public class RaidTeamWithdraw : ServiceRequest
	{
		//Result returned by the server
		private MM.Online.Models.ServerBattleResult m_result = null;
		
		//Constructor
		public RaidTeamWithdraw()
		{
			// Created empty up front so callers can iterate it even when the request fails.
			MonstersExperience = new List<BattleResults.MonsterExperience>();
		}

		/// <summary>
		/// The exp that this player gained
		/// </summary>
		public long MasterExperience { get; private set; }

		/// <summary>
		/// The monster exp results
		/// </summary>
		public List<BattleResults.MonsterExperience> MonstersExperience { get; private set; }

	
		protected override IEnumerator ProcessRequest()
		{
			LoginMMServer loginRequest = MonsterMasterUser.Login();
			
			yield return loginRequest;
			
			if (loginRequest.Player == null)
			{
				yield break;
			}
		
			BattleService bs = OnlineServiceManager.Instance.GetService<BattleService>();
		
			AsyncMMOperation<ServerBattleResult> request = bs.RaidTeamWithdraw();
		
			yield return request.Wait();
		
			
			// Status is never set here, unlike the other requests, so it keeps its default even on
			// failure.
			if (request.IsSuccessful && request.Data != null)
			{
				m_result = request.Data;
				
				//work out the exp gains
				MasterExperience = request.Data.MasterExperienceGained;
		
				for (int i = 0; i < m_result.MonstersExperienceGained.Count; i++)
				{
					ServerBattleResult.MonsterExperience experience = m_result.MonstersExperienceGained[i];
		
					//get the def for the monsters
					var monDef = PlayerState.Instance.Monsters.Find(m=>m.Identifier == experience.Monster.Id);
					
					// One entry per server result, in server order, so the list length always
					// equals MonstersExperienceGained.Count.
					MonstersExperience.Add(new BattleResults.MonsterExperience()
					{
						Monster = monDef,
						ExperienceGained = experience.ExperienceGained,
						LevelsGained = experience.LevelsGained
					});
				}
				
				IsSuccessful = true;
			}
		}

	}
}
