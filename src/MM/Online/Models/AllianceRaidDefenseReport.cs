/*
 * Builds the defender-side report from a server data tree. CreateFromDataTree copies the optional
 * top-level keys. Only when a "team" sub-tree exists does it build a TeamReport, including the
 * monsters that beat the team, each parsed by ServerMonster.CreateFromDataTree. UserParticipated
 * is derived from whether that TeamReport exists, so it is false whenever "team" is absent.
 */
using System.Collections.Generic;
using MelriLor.FenbeLio;

namespace MM.Online.Models
{
	/// <summary>
	/// The latest raid on the player's alliance, as the defending alliance sees it.
	/// </summary>
	public class AllianceRaidDefenseReport
	{
		public class TeamReport
		{
			public bool Defeated;
			public long MonsterKills;
			public long FightsWon;
			public string KilledBy;
			/// <summary>
			/// Starts empty so callers can iterate it even when "killed_by_monsters" is missing.
			/// </summary>
			public List<ServerMonster> KilledByMonsters = new List<ServerMonster>();
		}

		public string RaidId { get; private set; }
		public string EnemyName { get; private set; }
		public FactionType EnemyFaction { get; private set; }
		public long EnemyLevel { get; private set; }
		public long StashStolen { get; private set; }
		public long SurvivingMembers { get; private set; }
		public long TotalDefenders { get; private set; }
		public string FirstToFall { get; private set; }
		public string TopMonsterKiller { get; private set; }
		/// <summary>
		/// Computed on every read, so there is no separate flag to keep in sync.
		/// </summary>
		public bool UserParticipated { get { return RaidTeamReport != null; } }
		public TeamReport RaidTeamReport { get; private set; }

		public static AllianceRaidDefenseReport CreateFromDataTree(IDictionary<string, object> dataTree)
		{
			var report = new AllianceRaidDefenseReport();

			string text;
			long value;
			if (Helpers.TryGetTypedValue(dataTree, "raid_id", out text))
				report.RaidId = text;
			if (Helpers.TryGetTypedValue(dataTree, "enemy_name", out text))
				report.EnemyName = text;
			if (Helpers.TryGetTypedValue(dataTree, "enemy_faction", out value))
				report.EnemyFaction = (FactionType)value;
			if (Helpers.TryGetTypedValue(dataTree, "enemy_level", out value))
				report.EnemyLevel = value;
			if (Helpers.TryGetTypedValue(dataTree, "stolen", out value))
				report.StashStolen = value;
			if (Helpers.TryGetTypedValue(dataTree, "surviving", out value))
				report.SurvivingMembers = value;
			if (Helpers.TryGetTypedValue(dataTree, "defenders", out value))
				report.TotalDefenders = value;
			if (Helpers.TryGetTypedValue(dataTree, "first_to_fall", out text))
				report.FirstToFall = text;
			if (Helpers.TryGetTypedValue(dataTree, "top_killer", out text))
				report.TopMonsterKiller = text;

			IDictionary<string, object> team;
			if (Helpers.TryGetTypedValue(dataTree, "team", out team))
			{
				var teamReport = new TeamReport();
				long defeated;
				// The "defeated" value is a number, not a bool. Absent or 0 gives false, and any
				// other value, such as 1 or -1, gives true.
				teamReport.Defeated = Helpers.TryGetTypedValue(team, "defeated", out defeated) && defeated != 0;
				Helpers.TryGetTypedValue(team, "kills", out teamReport.MonsterKills);
				Helpers.TryGetTypedValue(team, "wins", out teamReport.FightsWon);
				Helpers.TryGetTypedValue(team, "killed_by", out teamReport.KilledBy);

				IList<object> killers;
				if (Helpers.TryGetTypedValue(team, "killed_by_monsters", out killers))
				{
					foreach (var k in killers)
					{
						// Entries that are not dictionaries are skipped silently.
						var monster = k as IDictionary<string, object>;
						if (monster != null)
							teamReport.KilledByMonsters.Add(ServerMonster.CreateFromDataTree(monster));
					}
				}
				// Assigned only after the team has been fully read, so a non-null RaidTeamReport
				// has every team key applied.
				report.RaidTeamReport = teamReport;
			}

			return report;
		}
	}
}
