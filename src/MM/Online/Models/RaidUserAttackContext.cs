/*
 * Builds a user's raid attack state from a server payload. The "p" number is cast to
 * RaidBattlePhase, and an attack report is parsed only when "attack_report" is present.
 */
using System;
using System.Collections.Generic;
using MelriLor.FenbeLio;
using UnityEngine;

namespace MM.Online.Models
{
	public class RaidUserAttackContext
	{
		public RaidBattlePhase Phase { get; private set; }
		public AllianceRaidAttackReport AttackReport { get; private set; }
		public DateTime Ends { get; private set; }

		/// <summary>
		/// Stays false until a payload carrying "attack_report" is parsed; the report is built with
		/// null as its second argument.
		/// </summary>
		public bool AttackReportReady
		{
			get { return AttackReport != null; }
		}

		public static RaidUserAttackContext CreateFromDataTree(IDictionary<string, object> dataTree)
		{
			long phase;

			Helpers.TryGetTypedValue(dataTree, "p", out phase);

			AllianceRaidAttackReport attackReport = null;
			IDictionary<string, object> ar;
			if (Helpers.TryGetTypedValue(dataTree, "attack_report", out ar))
			{
				attackReport = AllianceRaidAttackReport.CreateFromDataTree(ar, null);
			}
			
			return new RaidUserAttackContext
			{
				Phase = (RaidBattlePhase)phase,
				AttackReport = attackReport
			};
		}
	}
}
