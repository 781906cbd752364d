/*
 * Parses the alliance leveling tree into two holders. Costs has nullable fields, so a missing key
 * stays distinct from zero, while Rewards rates default to zero. The "costs" and "rewards"
 * sub-trees are read independently. When either is absent, its holder is still created with
 * nothing set, so Costs and Rewards are never null on the returned state.
 */
using System;
using System.Collections.Generic;
using MelriLor.FenbeLio;

namespace MM.Online
{
	/// <summary>
	/// What a member may donate towards the alliance level today and the experience each currency
	/// gives.
	/// </summary>
	public class AllianceLevelingState
	{
		public class AllianceLevelingCosts
		{
			public DateTime? ResetDateTime;
			public int? SoftCurrencyCost;
			public int? AllianceCurrencyCost;
			public int? PremiumCurrencyCost;
			public int? SoftCurrencyValue;
			public int? AllianceCurrencyValue;
			public int? PremiumCurrencyValue;
		}

		public class AllianceLevelingRewards
		{
			public float SoftXPRate;
			public float AllianceXPRate;
			public float PremiumXPRate;
		}

		public AllianceLevelingCosts Costs { get; private set; }
		public AllianceLevelingRewards Rewards { get; private set; }

		public static AllianceLevelingState CreateFromDataTree(IDictionary<string, object> dataTree)
		{
			var costs = new AllianceLevelingCosts();
			var rewards = new AllianceLevelingRewards();

			IDictionary<string, object> costData;
			if (Helpers.TryGetTypedValue(dataTree, "costs", out costData))
			{
				long reset;
				// The "reset" value is converted by EpochTimeToUTCTime. Without it, ResetDateTime
				// stays null.
				if (Helpers.TryGetTypedValue(costData, "reset", out reset))
					costs.ResetDateTime = Helpers.EpochTimeToUTCTime(reset);
				costs.SoftCurrencyCost = ReadInt(costData, "soft_cost");
				costs.AllianceCurrencyCost = ReadInt(costData, "alliance_cost");
				costs.PremiumCurrencyCost = ReadInt(costData, "premium_cost");
				costs.SoftCurrencyValue = ReadInt(costData, "soft_value");
				costs.AllianceCurrencyValue = ReadInt(costData, "alliance_value");
				costs.PremiumCurrencyValue = ReadInt(costData, "premium_value");
			}

			IDictionary<string, object> rewardData;
			if (Helpers.TryGetTypedValue(dataTree, "rewards", out rewardData))
			{
				// Rates that are missing are left at 0f.
				Helpers.TryGetTypedValue(rewardData, "soft_rate", out rewards.SoftXPRate);
				Helpers.TryGetTypedValue(rewardData, "alliance_rate", out rewards.AllianceXPRate);
				Helpers.TryGetTypedValue(rewardData, "premium_rate", out rewards.PremiumXPRate);
			}

			return new AllianceLevelingState { Costs = costs, Rewards = rewards };
		}

		/// <summary>
		/// Wraps TryGetTypedValue so that an absent int key becomes null rather than 0. For
		/// example, a costs tree without "premium_cost" gives PremiumCurrencyCost == null.
		/// </summary>
		private static int? ReadInt(IDictionary<string, object> dataTree, string key)
		{
			int value;
			if (Helpers.TryGetTypedValue(dataTree, key, out value))
				return value;
			return null;
		}
	}
}
