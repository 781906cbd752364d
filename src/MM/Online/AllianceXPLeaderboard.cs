/*
 * Turns a decoded server payload into an alliance experience leaderboard: ConstructFromDataTree
 * walks the "e" list and hands each entry to Contribution.CreateFromDataTree, keeping only the
 * entries that parse. The payload's list order is kept as the leaderboard order.
 */
using System.Collections.Generic;
using MelriLor.FenbeLio;
using UnityEngine;

namespace MM.Online
{
	public class AllianceXPLeaderboard
	{
		private List<Contribution> m_contributions = new List<Contribution>();

		public List<Contribution> Contributions
		{
			get { return m_contributions; }
			private set { m_contributions = value; }
		}

		/// <summary>
		/// Returns null when the payload has no "e" list. A present but empty list instead yields
		/// an instance with no contributions, so callers can tell the two cases apart.
		/// </summary>
		public static AllianceXPLeaderboard ConstructFromDataTree (IDictionary<string, object> dataTree)
		{
			var contributions = new List<Contribution>();

			List<object> e;
			if (Helpers.TryGetTypedValue(dataTree, "e", out e))
			{
				for (var i = 0; i < e.Count; i++)
				{
					var o = e[i] as IDictionary<string, object>;
					Contribution c = Contribution.CreateFromDataTree(o);

					if (c != null)
					{
						contributions.Add(c);
					}
				}

				return new AllianceXPLeaderboard
				{
					Contributions = contributions
				};
			}

			return null;
		}

		public class Contribution
		{
			public long Exp { get; private set; }
			public string Alias { get; private set; }
			public long FenbelioID { get; private set; }
			public long Rank { get; private set; }

			public static Contribution CreateFromDataTree (IDictionary<string, object> data)
			{
				int xp;
				long pid;
				string alias;
				long rank;
				// All four keys are required, and if any is missing the method returns null and
				// the caller drops the entry; "xp" is read as an int and widened to the long Exp.
				if (Helpers.TryGetTypedValue(data, "xp", out xp) &&
						Helpers.TryGetTypedValue(data, "pid", out pid) && 
				    Helpers.TryGetTypedValue(data, "a", out alias) && 
						Helpers.TryGetTypedValue(data, "r", out rank))
				{
					return new Contribution
					{
						Exp = xp,
						Alias = alias,
						FenbelioID = pid,
						Rank = rank
					};
				}

				return null;
			}
		}
	}
}
