/*
 * Parses a monster captured in battle; "l", "m" and "t" must all be present, or the method returns
 * null, which ServerBattleResult stores as its CaptureMonster.
 */
using System.Collections.Generic;
using MelriLor.FenbeLio;

namespace MM.Online.Models
{
	public class ServerCaptureMonster
	{
		public long Level;
		public string MonsterType;
		public long Tier;

		public static ServerCaptureMonster CreateFromDataTree(IDictionary<string, object>dataTree)
		{
			long level;
			string monsterType;
			long tier;
			
			if (Helpers.TryGetTypedValue(dataTree, "l", out level) && 
			    Helpers.TryGetTypedValue(dataTree, "m", out monsterType) && 
			    Helpers.TryGetTypedValue(dataTree, "t", out tier))
			{
				return new ServerCaptureMonster
				{
					Level = level,
					MonsterType = monsterType,
					Tier = tier
				};
			}
			
			return null;
		}
	}
}
