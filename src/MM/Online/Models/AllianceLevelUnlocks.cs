/*
 * Reads the league an alliance level unlocks from the "lu" key of a server payload; ServerAlliance
 * builds it from its "su" entry.
 */
using System.Collections.Generic;
using MelriLor.FenbeLio;

namespace MM.Online.Models
{
	public class AllianceLevelUnlocks
	{
		public int LeagueUnlocked { get; private set; }
		
		public static AllianceLevelUnlocks CreateFromDataTree(IDictionary<string, object>dataTree)
		{
			int league;
			Helpers.TryGetTypedValue(dataTree, "lu", out league);

			return new AllianceLevelUnlocks
			{
				LeagueUnlocked = league
			};
		}
		
	}	
}
