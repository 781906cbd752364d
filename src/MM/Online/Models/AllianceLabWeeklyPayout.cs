/*
 * Builds one weekly lab payout snapshot from a parsed server data tree in a single static pass.
 * CreateFromDataTree reads four numeric totals, then walks a list of per-member entries into
 * Contributions. Every key is optional: a key that TryGetTypedValue does not yield leaves its
 * field at the default (zero or null), so the result cannot tell an absent key from a zero value.
 */
using System.Collections.Generic;
using MelriLor.FenbeLio;

namespace MM.Online.Models
{
	/// <summary>
	/// The weekly conversion of the alliance lab stash, with each member's contribution.
	/// </summary>
	public class AllianceLabWeeklyPayout
	{
		public class Contribution
		{
			public long FenbelioID;
			public string Alias;
			public long Material;
			public long Rank;
		}

		public double UserCut { get; private set; }
		public double ConversionRate { get; private set; }
		public double RawStashTotal { get; private set; }
		public double TotalPayout { get; private set; }

		/// <summary>
		/// Filled only by CreateFromDataTree. The getter hands out this same list, not a copy.
		/// </summary>
		private List<Contribution> m_contributions = new List<Contribution>();
		public List<Contribution> Contributions
		{
			get { return m_contributions; }
		}

		public static AllianceLabWeeklyPayout CreateFromDataTree(IDictionary<string, object> dataTree)
		{
			var payout = new AllianceLabWeeklyPayout();

			double value;
			if (Helpers.TryGetTypedValue(dataTree, "user_cut", out value))
				payout.UserCut = value;
			if (Helpers.TryGetTypedValue(dataTree, "rate", out value))
				payout.ConversionRate = value;
			if (Helpers.TryGetTypedValue(dataTree, "stash", out value))
				payout.RawStashTotal = value;
			if (Helpers.TryGetTypedValue(dataTree, "payout", out value))
				payout.TotalPayout = value;

			IList<object> contributions;
			if (Helpers.TryGetTypedValue(dataTree, "contributions", out contributions))
			{
				foreach (var c in contributions)
				{
					var entry = c as IDictionary<string, object>;
					long id;
					// Entries that are not dictionaries, or that have no "id", are skipped. Alias,
					// material and rank are optional and stay null or zero when absent.
					if (entry != null && Helpers.TryGetTypedValue(entry, "id", out id))
					{
						var contribution = new Contribution { FenbelioID = id };
						Helpers.TryGetTypedValue(entry, "alias", out contribution.Alias);
						Helpers.TryGetTypedValue(entry, "material", out contribution.Material);
						Helpers.TryGetTypedValue(entry, "rank", out contribution.Rank);
						payout.m_contributions.Add(contribution);
					}
				}
			}

			return payout;
		}
	}
}
