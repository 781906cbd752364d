/*
 * Parses the result of a raid battle. Create reads the outcome and the material and currency
 * amounts, then the shared static ReadExperience appends per-monster experience, resolved against
 * a list the caller supplies. AllianceRaidAttackReport also uses ReadExperience, so a change to
 * its key layout affects both reports.
 */
using System.Collections.Generic;
using MelriLor.FenbeLio;

namespace MM.Online.Models
{
	public class ServerRaidBattleResult
	{
		/// <summary>
		/// Numbered from 0, so a missing "win" key leaves WinResult at None. Values map by
		/// position, so 2 is Loss.
		/// </summary>
		public enum WinState
		{
			None,
			Won,
			Loss,
			OutOfTime
		}

		/// <summary>
		/// A struct, so a copy taken out of the list is independent, and changing it does not
		/// change the list entry.
		/// </summary>
		public struct MonsterExperience
		{
			public ServerMonster Monster;
			public long ExperienceGained;
			public long LevelsGained;
		}

		public WinState WinResult { get; private set; }
		public long MaterialStolen { get; private set; }
		public long MaterialContributed { get; private set; }
		public long MaterialBonus { get; private set; }
		public long SoftCurrencyRewarded { get; private set; }
		public long PremiumCurrencyRewarded { get; private set; }

		private List<MonsterExperience> m_monstersExperience = new List<MonsterExperience>();
		public List<MonsterExperience> MonstersExperienceGained
		{
			get { return m_monstersExperience; }
		}

		public static ServerRaidBattleResult Create(IDictionary<string, object> data, List<ServerMonster> monsters)
		{
			var result = new ServerRaidBattleResult();

			long value;
			if (Helpers.TryGetTypedValue(data, "win", out value))
				result.WinResult = (WinState)value;
			if (Helpers.TryGetTypedValue(data, "stolen", out value))
				result.MaterialStolen = value;
			if (Helpers.TryGetTypedValue(data, "contributed", out value))
				result.MaterialContributed = value;
			if (Helpers.TryGetTypedValue(data, "bonus", out value))
				result.MaterialBonus = value;
			if (Helpers.TryGetTypedValue(data, "soft", out value))
				result.SoftCurrencyRewarded = value;
			if (Helpers.TryGetTypedValue(data, "premium", out value))
				result.PremiumCurrencyRewarded = value;

			ReadExperience(data, monsters, result.m_monstersExperience);
			return result;
		}

		/// <summary>
		/// Reads "exp"."monsters" entries of "id", "l" and "xp", as a normal battle result does; the
		/// monster is looked up in the given list and stays null when it is not there.
		/// </summary>
		public static void ReadExperience(IDictionary<string, object> data, List<ServerMonster> monsters, List<MonsterExperience> experience)
		{
			IDictionary<string, object> exp;
			IList<object> expMons;
			// Returns without touching the list when either "exp" or its "monsters" list is
			// missing.
			if (!Helpers.TryGetTypedValue(data, "exp", out exp) || !Helpers.TryGetTypedValue(exp, "monsters", out expMons))
				return;

			foreach (var m in expMons)
			{
				var expMon = m as IDictionary<string, object>;
				long id, levels, xp;
				// All three keys are required. An entry that lacks any of them, or is not a
				// dictionary, is dropped.
				if (expMon != null &&
				    Helpers.TryGetTypedValue(expMon, "id", out id) &&
				    Helpers.TryGetTypedValue(expMon, "l", out levels) &&
				    Helpers.TryGetTypedValue(expMon, "xp", out xp))
				{
					// Only the first monster with a matching Id is used.
					experience.Add(new MonsterExperience
					{
						Monster = monsters != null ? monsters.Find(monster => monster.Id == id) : null,
						LevelsGained = levels,
						ExperienceGained = xp
					});
				}
			}
		}
	}
}
