/*
 * Turns the attacker-side raid summary tree into a read-only report. CreateFromDataTree copies
 * each scalar key that is present, then hands the experience part to
 * ServerRaidBattleResult.ReadExperience, which fills MonstersExperienceGained. The optional
 * monsters list is used only to resolve experience entries to ServerMonster objects. Passing null
 * still records the experience, but with null monsters.
 */
using System.Collections.Generic;
using MelriLor.FenbeLio;

namespace MM.Online.Models
{
	/// <summary>
	/// The outcome of a raid on another alliance, as the attacking alliance sees it.
	/// </summary>
	public class AllianceRaidAttackReport
	{
		public string EnemyName { get; private set; }
		public FactionType EnemyFaction { get; private set; }
		public long EnemyLevel { get; private set; }
		public int LeagueNum { get; private set; }
		public long EnemiesDefeated { get; private set; }
		public long TotalEnemies { get; private set; }
		public long StashStolen { get; private set; }
		public long PlayerContribution { get; private set; }
		public string TopPlayerName { get; private set; }
		public long TopPlayerContribution { get; private set; }

		/// <summary>
		/// Appended to only through ReadExperience. The property returns this same list.
		/// </summary>
		private List<ServerRaidBattleResult.MonsterExperience> m_monstersExperience = new List<ServerRaidBattleResult.MonsterExperience>();
		public List<ServerRaidBattleResult.MonsterExperience> MonstersExperienceGained
		{
			get { return m_monstersExperience; }
		}

		public static AllianceRaidAttackReport CreateFromDataTree(IDictionary<string, object> dataTree, List<ServerMonster> monsters = null)
		{
			var report = new AllianceRaidAttackReport();

			string text;
			// These out slots are shared by all the reads. A property is assigned only when its
			// read succeeds, so absent keys leave nulls and zeros.
			long value;
			if (Helpers.TryGetTypedValue(dataTree, "enemy_name", out text))
				report.EnemyName = text;
			if (Helpers.TryGetTypedValue(dataTree, "enemy_faction", out value))
				report.EnemyFaction = (FactionType)value;
			if (Helpers.TryGetTypedValue(dataTree, "enemy_level", out value))
				report.EnemyLevel = value;
			// Every numeric key is read as long, and "league" is then narrowed to int.
			if (Helpers.TryGetTypedValue(dataTree, "league", out value))
				report.LeagueNum = (int)value;
			if (Helpers.TryGetTypedValue(dataTree, "defeated", out value))
				report.EnemiesDefeated = value;
			if (Helpers.TryGetTypedValue(dataTree, "enemies", out value))
				report.TotalEnemies = value;
			if (Helpers.TryGetTypedValue(dataTree, "stolen", out value))
				report.StashStolen = value;
			if (Helpers.TryGetTypedValue(dataTree, "contribution", out value))
				report.PlayerContribution = value;
			if (Helpers.TryGetTypedValue(dataTree, "top_name", out text))
				report.TopPlayerName = text;
			if (Helpers.TryGetTypedValue(dataTree, "top_contribution", out value))
				report.TopPlayerContribution = value;

			// ReadExperience drops any experience entry that lacks "id", "l" or "xp".
			ServerRaidBattleResult.ReadExperience(dataTree, monsters, report.m_monstersExperience);
			return report;
		}
	}
}
