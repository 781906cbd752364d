/*
 * Maps a server alliance payload of short keys onto named properties, one lookup per field, and
 * attaches level unlocks when an "su" dictionary is present.
 */
using System.Collections.Generic;
using MelriLor.FenbeLio;

namespace MM.Online.Models
{
	public class ServerAlliance
	{
		public long Id { get; private set; }
		public string Name { get; private set; }
		public string Description { get; private set; }
		public string Language { get; private set; }
		public string Region { get; private set; }
		public long MemberCount { get; private set; }
		public long MemberCap { get; private set; }
		public bool InviteOn { get; private set; }
		public int MemberJoinLevelCap { get; private set; }
		public long League { get; private set; }
		public long Lvl { get; private set; }
		public FactionType FactionType { get; private set; }
		public long Level { get; private set; }
		public long Exp { get; private set; }
		public long MaxLevel { get; private set; }
		public AllianceLevelUnlocks AllianceLevelUnlocks { get; private set; }
		
		/// <summary>
		/// Every helper result except the "su" lookup is ignored, so each property is set from its
		/// out value whether or not the key was in the payload, and a partial payload still
		/// produces an instance.
		/// </summary>
		public static ServerAlliance CreateFromDataTree(IDictionary<string, object>dataTree)
		{
			long id;
			Helpers.TryGetTypedValue(dataTree, "id", out id);

			string n;
			Helpers.TryGetTypedValue(dataTree, "n", out n);

			string d;
			Helpers.TryGetTypedValue(dataTree, "d", out d);

			string l;
			Helpers.TryGetTypedValue(dataTree, "l", out l);

			string r;
			Helpers.TryGetTypedValue(dataTree, "r", out r);

			int league;
			// League is read as an int here and widened when assigned to the long League property.
			Helpers.TryGetTypedValue(dataTree, "lg", out league);
			
			long mc;
			Helpers.TryGetTypedValue(dataTree, "mc", out mc);
			
			long c;
			Helpers.TryGetTypedValue(dataTree, "c", out c);

			bool i;
			Helpers.TryGetTypedValue(dataTree, "i", out i);

			int ilc;
			Helpers.TryGetTypedValue(dataTree, "ilc", out ilc);
			
			long lvl;
			Helpers.TryGetTypedValue(dataTree, "lvl", out lvl);

			long xp;
			Helpers.TryGetTypedValue(dataTree, "xp", out xp);

			// The number is cast straight to FactionType with no range check, so a value outside
			// the enum's named members still produces a FactionType.
			long f;
			Helpers.TryGetTypedValue(dataTree, "f", out f);

			long maxlvl;
			Helpers.TryGetTypedValue(dataTree, "maxlvl", out maxlvl);

			IDictionary<string, object> su;
			// Stays null when "su" is absent, so readers of AllianceLevelUnlocks must handle null.
			AllianceLevelUnlocks unlocks = null;
			if (Helpers.TryGetTypedValue(dataTree, "su", out su))
			{
				unlocks = AllianceLevelUnlocks.CreateFromDataTree(su);
			}
			
			return new ServerAlliance
			{
				Id = id,
				Name = n,
				Description = d,
				Language = l,
				Region = r,
				MemberCount = mc,
				MemberCap = c,
				InviteOn = i,
				MemberJoinLevelCap = ilc,
				Level = lvl,
				Exp = xp,
				FactionType = (FactionType)f,
				MaxLevel = maxlvl,
				League = league,
				AllianceLevelUnlocks = unlocks
			};
		}
	}
}
