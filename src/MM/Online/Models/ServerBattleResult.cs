/*
 * Assembles a battle outcome from a server payload: user and per-monster experience, stars,
 * rewards and at most one capture. Monster experience entries are matched to the caller's monster
 * list by Id, so that list should hold the monsters that fought.
 */
using System.Collections.Generic;
using UnityEngine;
using MelriLor.FenbeLio;

namespace MM.Online.Models
{
	public class ServerBattleResult
	{
		public long MasterExperienceGained { get; private set; }
		public long Stars { get; private set; }
		public ServerCaptureMonster CaptureMonster { get; private set; }
		public ServerCaptureArtefact CaptureArtefact { get; private set; }

		private List<ServerReward> m_rewards = new List<ServerReward>();
		public List<ServerReward> Rewards {
			get { return m_rewards;}
		}

		private List<MonsterExperience> m_monstersExperience = new List<MonsterExperience>();
		public List<MonsterExperience> MonstersExperienceGained
		{
			get { return m_monstersExperience;}
		}

		/// <summary>
		/// Monster is null when no monster in the supplied list has the entry's id, since List.Find
		/// returns the type's default on no match.
		/// </summary>
		public struct MonsterExperience
		{
			public ServerMonster Monster;
			public long ExperienceGained;
			public long LevelsGained;
		}

		/// <summary>
		/// Every section is optional: missing keys leave the numbers at zero, the lists empty and
		/// the captures null, and a result is always returned.
		/// </summary>
		public static ServerBattleResult Create(IDictionary<string, object> data, List<ServerMonster> monsters)
		{
			var result = new ServerBattleResult();

			IDictionary<string, object> exp;
			if (Helpers.TryGetTypedValue(data, "exp", out exp))
			{
				IList<object> expMons;
				if (Helpers.TryGetTypedValue(exp, "monsters", out expMons))
				{
					foreach (var m in expMons)
					{
						var expMon = m as IDictionary<string, object>;

						if (expMon != null)
						{
							long monsterIdentifier;
							long monsterLevelsGained;
							long monsterExpGained;

							// An entry missing any of "id", "l" or "xp" is skipped entirely rather
							// than recorded with partial values.
							if (Helpers.TryGetTypedValue(expMon, "id", out monsterIdentifier) && 
							    Helpers.TryGetTypedValue(expMon, "l", out monsterLevelsGained) &&
							    Helpers.TryGetTypedValue(expMon, "xp", out monsterExpGained))
							{
								result.m_monstersExperience.Add(new MonsterExperience
								{
									Monster = monsters.Find((monster)=>{return monster.Id == monsterIdentifier;}),
									LevelsGained = monsterLevelsGained,
									ExperienceGained = monsterExpGained
								});
							}
						}
					}
				}

				long userExperience;
				if (Helpers.TryGetTypedValue(exp, "user", out userExperience))
				{
					result.MasterExperienceGained = userExperience;
				}
			}

			long stars;
			if (Helpers.TryGetTypedValue(data, "stars", out stars))
			{
				result.Stars = stars;
			}

			IList<object> rewards;
			if (Helpers.TryGetTypedValue(data, "rewards", out rewards))
			{
				for (var i=0; i<rewards.Count; i++)
				{
					var r = rewards[i];

					// Null entries are skipped, and each other entry is passed as it is to
					// ServerReward.CreateFromDataTree.
					if (r != null)
					{
						result.m_rewards.Add(ServerReward.CreateFromDataTree(r));
					}
				}
			}

			// A monster capture takes precedence: "capture_artefact" is read only when
			// "capture_monster" is absent, so at most one capture property is set.
			IDictionary<string, object> cM;
			if (Helpers.TryGetTypedValue(data, "capture_monster", out cM))
			{
				result.CaptureMonster = ServerCaptureMonster.CreateFromDataTree(cM);
			}
			else
			{
				IDictionary<string, object> cA;
				if (Helpers.TryGetTypedValue(data, "capture_artefact", out cA))
				{
					result.CaptureArtefact = ServerCaptureArtefact.CreateFromDataTree(cA);
				}
			}

			return result;
		}
	}
}
